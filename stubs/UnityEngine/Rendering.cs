// Stand-in for Unity's rendering objects (RenderTexture, Shader, Material, Graphics, Mesh), which no
// registry serves. A renderer is not rebuilt, no pixel is drawn: these keep what the code sets, so
// that it can be read back. Shader keeps the global values and keywords; a Material keeps its
// shader, values and keywords; RenderTexture.GetTemporary/ReleaseTemporary pool textures and keep
// count of those in use; Graphics.Blit records each blit. Called members only, with the Unity
// read-back members (GetFloat, IsKeywordEnabled, ...) that a test uses to see what was set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        Default = 7,
        DefaultHDR = 9,
        RGB111110Float = 22
    }

    /// <summary>
    /// A render target. An asset or view names it as {"$type": "RenderTexture", "width": ...,
    /// "height": ..., "depth": 24, "format": "Default"}.
    /// </summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _inUse = new List<RenderTexture>();
        private static readonly List<RenderTexture> _free = new List<RenderTexture>();

        [SerializeField]
        private int m_Depth;
        [SerializeField]
        private RenderTextureFormat m_Format = RenderTextureFormat.Default;
        private bool _created;

        private RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        internal RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            SetSize(width, height);
            m_Depth = depth;
            m_Format = format;
        }

        /// <summary>The render target that drawing and ReadPixels use; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        /// <summary>Temporaries got by GetTemporary and not yet released (a stand-in read-back).</summary>
        public static int temporariesInUse
        {
            get { return _inUse.Count; }
        }

        public override int width
        {
            get { return base.width; }
            set { Resize(value, height); }
        }

        public override int height
        {
            get { return base.height; }
            set { Resize(width, value); }
        }

        public int depth
        {
            get { return m_Depth; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
        }

        private void Resize(int w, int h)
        {
            if (_created)
            {
                Debug.LogError("Setting the size of an already created RenderTexture is not supported");
                return;
            }
            SetSize(w, h);
        }

        public bool Create()
        {
            _created = true;
            return true;
        }

        public bool IsCreated()
        {
            return _created;
        }

        /// <summary>
        /// A created render texture of that size and format: a released one that matches, as Unity
        /// pools them, or a new one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture rt = _free.FirstOrDefault(t => t.width == width && t.height == height && t.m_Depth == depthBuffer && t.m_Format == format);
            if (rt != null)
            {
                _free.Remove(rt);
            }
            else
            {
                rt = new RenderTexture(width, height, depthBuffer, format);
                rt.name = "TempBuffer " + width + "x" + height;
                rt.Create();
            }
            _inUse.Add(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (ReferenceEquals(temp, null))
            {
                return;
            }
            if (!_inUse.Remove(temp))
            {
                Debug.LogError("Attempting to release a RenderTexture that was not gotten as a temporary or was already released");
                return;
            }
            _free.Add(temp);
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private static readonly HashSet<string> _keywords = new HashSet<string>();

        private Shader()
        {
        }

        /// <summary>
        /// The shader of that name. No shader is compiled here, so every name finds one (the same
        /// object each time); an empty name finds none.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!_shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                _shaders[name] = shader;
            }
            return shader;
        }

        public static void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        public static void SetGlobalFloat(string name, float value) { _floats[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { _vectors[name] = value; }

        public static float GetGlobalFloat(string name)
        {
            float value;
            return _floats.TryGetValue(name, out value) ? value : 0f;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            Vector4 value;
            return _vectors.TryGetValue(name, out value) ? value : default(Vector4);
        }
    }

    /// <summary>
    /// A shader with its values and keywords. An asset names its shader: {"$type": "Material",
    /// "shader": "Hidden/DOF"}, found through Shader.Find.
    /// </summary>
    public class Material : Object
    {
        [SerializeField]
        private string m_Shader;
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private HashSet<string> _keywords = new HashSet<string>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            if (ReferenceEquals(shader, null))
            {
                throw new ArgumentNullException("shader");
            }
            m_Shader = shader.name;
        }

        public Shader shader
        {
            get { return Shader.Find(m_Shader); }
            set { m_Shader = value == null ? null : value.name; }
        }

        /// <summary>A copy with the same shader, values and keywords.</summary>
        internal Material Copy()
        {
            var copy = new Material();
            copy.name = name;
            copy.m_Shader = m_Shader;
            copy._floats = new Dictionary<string, float>(_floats);
            copy._vectors = new Dictionary<string, Vector4>(_vectors);
            copy._textures = new Dictionary<string, Texture>(_textures);
            copy._offsets = new Dictionary<string, Vector2>(_offsets);
            copy._keywords = new HashSet<string>(_keywords);
            return copy;
        }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public void SetVector(string name, Vector4 value) { _vectors[name] = value; }
        public void SetTexture(string name, Texture value) { _textures[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { _offsets[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return _floats.TryGetValue(name, out value) ? value : 0f;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return _vectors.TryGetValue(name, out value) ? value : default(Vector4);
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return _textures.TryGetValue(name, out value) ? value : null;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return _offsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public static class Graphics
    {
        /// <summary>One Graphics.Blit: its textures (null: the screen), material and pass.</summary>
        public sealed class BlitCall
        {
            public Texture source;
            public RenderTexture dest;
            public Material material;
            public int pass;

            /// <summary>A copy of the material's values and keywords as they were at the blit.</summary>
            public Material materialState;
        }

        /// <summary>Every blit so far, in order (a stand-in read-back; a test may clear it).</summary>
        public static readonly List<BlitCall> blits = new List<BlitCall>();

        /// <summary>Draws source into dest through a pass of the material, which leaves dest active.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (ReferenceEquals(mat, null))
            {
                throw new ArgumentNullException("mat");
            }
            blits.Add(new BlitCall { source = source, dest = dest, material = mat, pass = pass, materialState = mat.Copy() });
            RenderTexture.active = dest;
        }
    }

    public class Mesh : Object
    {
        [SerializeField]
        private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField]
        private int[] m_Triangles = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); }
        }

        /// <summary>Vertex indices, three to a triangle; each must name a vertex.</summary>
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= m_Vertices.Length))
                {
                    Debug.LogError("Mesh.triangles: the array length must be a multiple of 3 and its indices must name vertices");
                    return;
                }
                m_Triangles = (int[])value.Clone();
            }
        }
    }
}
