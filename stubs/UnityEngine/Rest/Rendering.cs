// Stand-in for Unity's rendering objects (Renderer and its kinds, Material, Shader, Texture, Sprite, Mesh, MeshFilter):
// materials, meshes and renderer settings are kept and read back; bounds come from the mesh and the transform.
// Nothing is drawn: the GPU is not used.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // The same id for the same name for the whole run, as in Unity.
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from a PNG or JPEG header; false for other data. The pixels are not decoded: nothing is drawn.
        public bool LoadImage(byte[] data)
        {
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            // JPEG: walk the segments to the frame header (SOF0 to SOF15 but DHT, JPG and DAC).
            for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3]))
            {
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }

        public Vector2 pivot { get; set; }

        public Texture2D texture { get; set; }

        public Rect rect { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return (Texture)Get("_MainTex", null); } set { properties[Shader.PropertyToID("_MainTex")] = value; } }

        object Get(string name, object fallback) { return properties.TryGetValue(Shader.PropertyToID(name), out var v) ? v : fallback; }

        // A property never set reads as the zero value: the shader's own defaults are not known here.
        public float GetFloat(int nameID) { return properties.TryGetValue(nameID, out var v) ? (float)v : 0f; }

        public void SetFloat(int nameID, float value) { properties[nameID] = value; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }

        // Whether the property was given a value: the shader's own property list is not known here.
        public bool HasProperty(int nameID) { return properties.ContainsKey(nameID); }

        public void SetVector(string name, Vector4 value) { properties[Shader.PropertyToID(name)] = value; }

        public Color GetColor(int nameID) { return properties.TryGetValue(nameID, out var v) ? (Color)v : new Color(0f, 0f, 0f, 0f); }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public void SetColor(int nameID, Color value) { properties[nameID] = value; }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verticesField = new Vector3[0];
        Vector3[] normalsField = new Vector3[0];
        Color[] colorsField = new Color[0];
        Vector2[] uvField = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        readonly List<string> blendShapes = new List<string>();

        public Bounds bounds { get; set; }

        // The arrays are copies both ways, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])verticesField.Clone(); } set { verticesField = (Vector3[])value.Clone(); } }

        public Vector3[] normals { get { return (Vector3[])normalsField.Clone(); } set { normalsField = (Vector3[])value.Clone(); } }

        public Color[] colors { get { return (Color[])colorsField.Clone(); } set { colorsField = (Color[])value.Clone(); } }

        public Vector2[] uv { get { return (Vector2[])uvField.Clone(); } set { uvField = (Vector2[])value.Clone(); } }

        public int vertexCount { get { return verticesField.Length; } }

        public int blendShapeCount { get { return blendShapes.Count; } }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set { subMeshes = Enumerable.Range(0, value).Select(i => i < subMeshes.Count ? subMeshes[i] : new int[0]).ToList(); }
        }

        // All submeshes' triangles in order; setting them makes one submesh and recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get { return subMeshes.SelectMany(t => t).ToArray(); }
            set
            {
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public void SetColors(List<Color> inColors) { colorsField = inColors.ToArray(); }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }

        public void RecalculateBounds()
        {
            if (verticesField.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verticesField[0], Vector3.zero);
            foreach (var v in verticesField) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear()
        {
            verticesField = new Vector3[0];
            normalsField = new Vector3[0];
            colorsField = new Color[0];
            uvField = new Vector2[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = new Bounds();
        }

        // Appends each instance's submesh (moved by its matrix when useMatrices), as one submesh or one each.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var vs = new List<Vector3>();
            var ns = new List<Vector3>();
            var cs = new List<Color>();
            var uvs = new List<Vector2>();
            var subs = new List<int[]>();
            foreach (var c in combine)
            {
                var m = c.mesh;
                int offset = vs.Count;
                vs.AddRange(useMatrices ? m.verticesField.Select(v => c.transform.MultiplyPoint3x4(v)) : m.verticesField);
                ns.AddRange(useMatrices ? m.normalsField.Select(n => c.transform.MultiplyVector(n).normalized) : m.normalsField);
                cs.AddRange(m.colorsField);
                uvs.AddRange(m.uvField);
                subs.Add(m.subMeshes[c.subMeshIndex].Select(i => i + offset).ToArray());
            }
            Clear();
            verticesField = vs.ToArray();
            normalsField = ns.Count == vs.Count ? ns.ToArray() : new Vector3[0];
            colorsField = cs.Count == vs.Count ? cs.ToArray() : new Color[0];
            uvField = uvs.Count == vs.Count ? uvs.ToArray() : new Vector2[0];
            subMeshes = mergeSubMeshes || subs.Count == 0 ? new List<int[]> { subs.SelectMany(t => t).ToArray() } : subs;
            RecalculateBounds();
        }

        internal void CopyTo(Mesh mesh)
        {
            mesh.verticesField = verticesField;
            mesh.normalsField = normalsField;
            mesh.colorsField = colorsField;
            mesh.uvField = uvField;
            mesh.subMeshes = subMeshes.ToList();
            mesh.bounds = bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        bool instanced;

        public Mesh sharedMesh { get; set; }

        // The first read makes the filter's own copy of the shared mesh, as in Unity.
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh != null)
                {
                    var copy = new Mesh { name = sharedMesh.name + " Instance" };
                    sharedMesh.CopyTo(copy);
                    sharedMesh = copy;
                }
                instanced = true;
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public class Renderer : Component
    {
        Material[] sharedMaterialsField = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return sharedMaterialsField.Length > 0 ? sharedMaterialsField[0] : null; }
            set { sharedMaterialsField = new[] { value }; }
        }

        public Material[] sharedMaterials { get { return (Material[])sharedMaterialsField.Clone(); } set { sharedMaterialsField = (Material[])value.Clone(); } }

        // The first read makes the renderer's own copies of the shared materials, as in Unity.
        public Material[] materials
        {
            get
            {
                if (!instanced) sharedMaterialsField = sharedMaterialsField.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                instanced = true;
                return sharedMaterials;
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public Material material { get { return materials.FirstOrDefault(); } set { materials = new[] { value }; } }

        // The box of what is drawn, in the renderer's own space.
        protected virtual Bounds LocalBounds { get { return new Bounds(); } }

        public Bounds bounds { get { return transform.ToWorld(LocalBounds); } }

        // Seen by an enabled camera whose culling mask has the renderer's layer; nothing is drawn.
        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy && Camera.allCameras.Any(c => (c.cullingMask & (1 << gameObject.layer)) != 0 && c.Sees(bounds)); }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public Transform rootBone { get; set; }

        protected override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }

        public float GetBlendShapeWeight(int index) { return weights.TryGetValue(index, out float w) ? w : 0f; }

        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }

        // No skinning is done: the baked mesh is the shared mesh as it stands.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) sharedMesh.CopyTo(mesh); else mesh.Clear();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }
}
