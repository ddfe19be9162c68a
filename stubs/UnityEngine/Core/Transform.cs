// Stand-in for Unity's UnityEngine.Transform: hierarchy and local/world pose kept for real; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        internal SceneData scene;   // the scene of a root
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentField == null ? lp : parentField.TransformPoint(lp);
            set => lp = parentField == null ? value : parentField.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentField == null ? lr : parentField.rotation * lr;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied axis by axis and rotation is ignored, so under a rotated parent
        /// with non-uniform scale this differs from Unity, whose value comes from the world matrix.
        /// </summary>
        public Vector3 lossyScale => parentField == null ? ls : Vector3.Scale(parentField.lossyScale, ls);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentField == null ? v : parentField.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(lr) * ((parentField == null ? p : parentField.InverseTransformPoint(p)) - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Turn(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) =>
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.parentField) if (t == parent) return true; return false; }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        List<Transform> Siblings => parentField != null ? parentField.children : root.scene.roots;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count);
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null, true); }

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// No check here keeps a transform from being placed under itself or one of its own
        /// descendants, a parent Unity refuses with an error.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var oldScene = root.scene;
            bool wasActive = gameObject.activeInHierarchy;
            Siblings.Remove(this);
            parentField = null;
            scene = oldScene;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                // The kept scale is divided by the new parent's lossy scale axis by axis, so it
                // shares lossyScale's neglect of rotation.
                ls = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) gameObject.RefreshTree();
        }

        internal void Attach(Transform p)
        {
            parentField = p;
            if (p != null) { scene = null; p.children.Add(this); }
            else { scene ??= SceneManager.ActiveScene; scene.roots.Add(this); }
        }
        internal void Replace(Transform old)
        {
            (parentField, scene, lp, lr, ls) = (old.parentField, old.scene, old.lp, old.lr, old.ls);
            var siblings = Siblings;
            siblings[siblings.IndexOf(old)] = this;
            foreach (var c in old.children) { c.parentField = this; children.Add(c); }
            gameObject.components[0] = this;
            old.destroyed = true;
        }
        internal void MoveToScene(SceneData s)
        {
            scene.roots.Remove(this);
            scene = s;
            s.roots.Add(this);
        }
        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));
    }
}
