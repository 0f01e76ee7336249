// Stand-in for the Unity engine (UnityEngine), not the real engine: Camera, Light, renderers, Material,
// Shader, textures and meshes. Nothing is drawn: they keep the values set on them; Camera maps points
// between world and viewport with its real projection.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public Camera()
        {
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            orthographicSize = 5f;
            cullingMask = -1;
            clearFlags = CameraClearFlags.Skybox;
        }

        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float orthographicSize { get; set; }
        public bool isOrthoGraphic { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        /// <summary>
        /// Read-only here and taken from the whole screen; Unity's aspect can be set and otherwise
        /// follows the camera's own viewport.
        /// </summary>
        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (isOrthoGraphic)
            {
                return new Vector3(v.x / (2f * orthographicSize * aspect) + 0.5f, v.y / (2f * orthographicSize) + 0.5f, v.z);
            }
            if (Mathf.Abs(v.z) < 1e-6f) return new Vector3(0.5f, 0.5f, v.z);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(v.x / (v.z * tan * aspect) * 0.5f + 0.5f, v.y / (v.z * tan) * 0.5f + 0.5f, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x = (position.x - 0.5f) * 2f, y = (position.y - 0.5f) * 2f, z = position.z;
            Vector3 local;
            if (isOrthoGraphic)
            {
                local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, z);
            }
            else
            {
                float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                local = new Vector3(x * z * tan * aspect, y * z * tan, z);
            }
            return transform.rotation * local + transform.position;
        }
    }

    public sealed class Light : Behaviour
    {
        public Light()
        {
            type = LightType.Point;
            color = Color.white;
            intensity = 1f;
            cullingMask = -1;
            shadowStrength = 1f;
            shadowBias = 0.05f;
        }

        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public int cullingMask { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; }
        public float shadowBias { get; set; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;

        public bool enabled { get; set; }

        public Renderer() { enabled = true; }

        /// <summary>The shared material; renderer.material copies it for this renderer on first use, as Unity does.</summary>
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                if (!m_Instanced && (object)m_Materials[0] != null)
                {
                    Material copy = new Material(m_Materials[0]);
                    copy.name = m_Materials[0].name + " (Instance)";
                    m_Materials[0] = copy;
                    m_Instanced = true;
                }
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_Instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                // Only the first entry is copied for this renderer; Unity's materials getter makes
                // an instance of every material in the array.
                if (m_Materials.Length > 0) { Material first = material; }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = true; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        /// <summary>The filter's own mesh (made on first use).</summary>
        public Mesh mesh
        {
            get
            {
                // With no mesh set this makes an empty one; Unity's mesh getter instead copies the
                // filter's shared mesh on first use.
                if ((object)m_Mesh == null) m_Mesh = new Mesh();
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        public Mesh() { Clear(); }

        /// <summary>
        /// These arrays are handed out as stored, so changing a returned array changes the mesh;
        /// Unity returns a fresh copy on every get.
        /// </summary>
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Color32[] colors32 { get; set; }
        public int[] triangles { get; set; }
        public int subMeshCount { get; set; }
        public BoneWeight[] boneWeights { get; set; }
        public Matrix4x4[] bindposes { get; set; }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            // keepVertexLayout is ignored here; both overloads reset the same arrays.
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors32 = new Color32[0];
            triangles = new int[0];
            subMeshCount = 1;
            boneWeights = new BoneWeight[0];
            bindposes = new Matrix4x4[0];
        }

        /// <summary>Appends each instance's vertices, uvs and triangles (moved past the vertices already
        /// taken); one sub-mesh per instance unless mergeSubMeshes. Matrices are not applied.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> allVertices = new List<Vector3>();
            List<Vector2> allUv = new List<Vector2>();
            List<int> allTriangles = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                int offset = allVertices.Count;
                allVertices.AddRange(ci.mesh.vertices);
                allUv.AddRange(ci.mesh.uv);
                foreach (int t in ci.mesh.triangles) allTriangles.Add(t + offset);
            }
            // colors32 keeps whatever the mesh held before, while Unity combines the sources'
            // colours along with vertices and uvs.
            vertices = allVertices.ToArray();
            uv = allUv.ToArray();
            triangles = allTriangles.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }

        public void MarkDynamic() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>Every name is found: the stand-in has no shader code.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            if ((object)shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.m_Properties) m_Properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { object v; return m_Properties.TryGetValue("_MainTex_Offset", out v) ? (Vector2)v : Vector2.zero; } set { m_Properties["_MainTex_Offset"] = value; } }
        public Vector2 mainTextureScale { get { object v; return m_Properties.TryGetValue("_MainTex_Scale", out v) ? (Vector2)v : Vector2.one; } set { m_Properties["_MainTex_Scale"] = value; } }

        /// <summary>Without shader code a property exists once set (and _Color and _MainTex always).</summary>
        public bool HasProperty(string propertyName)
        {
            return m_Properties.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
        }

        public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }

        public Color GetColor(string propertyName)
        {
            object v;
            return m_Properties.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.white;
        }

        public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }

        public Texture GetTexture(string propertyName)
        {
            object v;
            return m_Properties.TryGetValue(propertyName, out v) ? v as Texture : null;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        byte[] m_Encoded;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Keeps the encoded bytes; a PNG's size is read from its header.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            m_Encoded = data;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            // Any non-null bytes count as success, even bytes that are no image; Unity's LoadImage
            // decodes PNG or JPG data, resizes to it, and returns false when it cannot.
            return true;
        }

        /// <summary>Nothing is rendered: reading the screen forgets any loaded image.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { m_Encoded = null; }

        public void Apply() { }

        /// <summary>The loaded bytes when the texture came from a PNG; else a PNG signature and header with the size.</summary>
        public byte[] EncodeToPNG()
        {
            if (m_Encoded != null) return (byte[])m_Encoded.Clone();
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 0, 0, 0, 0, 0 };
            png[16] = (byte)(width >> 24); png[17] = (byte)(width >> 16); png[18] = (byte)(width >> 8); png[19] = (byte)width;
            png[20] = (byte)(height >> 24); png[21] = (byte)(height >> 16); png[22] = (byte)(height >> 8); png[23] = (byte)height;
            return png;
        }
    }
}
