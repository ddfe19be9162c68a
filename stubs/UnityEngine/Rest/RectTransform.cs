// Stand-in for Unity's RectTransform, Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility: anchors, pivot,
// size and the rect kept and worked out from the parent rect as in Unity; canvas settings and colours kept. Nothing
// is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f), pivotField = new Vector2(0.5f, 0.5f);

        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // Changing anchors or pivot keeps anchoredPosition, as in Unity.
        public Vector2 anchorMin { get { return anchorMinField; } set { var a = anchoredPosition; anchorMinField = value; anchoredPosition = a; } }

        public Vector2 anchorMax { get { return anchorMaxField; } set { var a = anchoredPosition; anchorMaxField = value; anchoredPosition = a; } }

        public Vector2 pivot { get { return pivotField; } set { var a = anchoredPosition; pivotField = value; anchoredPosition = a; } }

        /// <summary>
        /// With no RectTransform parent, the parent rect is empty, so a root rect is just
        /// sizeDelta; in Unity, a screen-space canvas sizes its root rect to the screen.
        /// </summary>
        Rect ParentRect { get { var p = parent as RectTransform; return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        // The point of the parent rect that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                return p.position + Vector2.Scale(p.size, anchorMinField + Vector2.Scale(anchorMaxField - anchorMinField, pivotField));
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, anchorMaxField - anchorMinField) + sizeDelta;
                return new Rect(-pivotField.x * size.x, -pivotField.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivotField); }
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivotField);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivotField); }
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivotField);
            }
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        // The bounds of the rects under trans (itself included), in trans's local space.
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            var rects = trans.GetComponentsInChildren<RectTransform>();
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            var bounds = new Bounds(trans.InverseTransformPoint(rects[0].position), Vector3.zero);
            foreach (var r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (var c in corners) bounds.Encapsulate(trans.InverseTransformPoint(c));
            }
            return bounds;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        // Layout and drawing are not simulated: there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;

        public Color GetColor() { return color; }

        public void SetColor(Color color) { this.color = color; }

        public void SetAlpha(float alpha) { color.a = alpha; }
    }
}
