// Stand-in for the Unity engine (UnityEngine): Shader and Material as plain data; a material keeps the values its Set* calls store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // A shader is a name, and the property names of its source when one was found in the
    // resources folder; a shader without source is a placeholder that is taken to have every property.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        internal HashSet<string> m_Properties;

        internal Shader(string name)
        {
            m_Name = name ?? string.Empty;
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, where a shader that cannot run on the current
        /// graphics hardware reports false.
        /// </summary>
        public bool isSupported { get { return true; } }

        public int renderQueue { get; internal set; } = 2000;

        internal bool Declares(string property)
        {
            return m_Properties == null || m_Properties.Contains(property);
        }

        // The shader of that name: one loaded from the resources folder (by its "Shader" line) or a placeholder.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader s;
            if (s_Found.TryGetValue(name, out s) && IsAlive(s))
            {
                return s;
            }
            string file;
            if (SourceIndex().TryGetValue(name, out file))
            {
                s = FromSource(File.ReadAllText(file), name);
            }
            else
            {
                // A name with no matching source gives a placeholder shader here, unlike Unity's
                // Shader.Find, which returns null for a shader it cannot find. Callers that test
                // the result for null therefore never take that branch in this stub.
                s = new Shader(name);
            }
            s_Found[name] = s;
            return s;
        }

        static Dictionary<string, string> s_Index;

        // The .shader files under the resources folder by the name their source declares; read once.
        static Dictionary<string, string> SourceIndex()
        {
            if (s_Index != null)
            {
                return s_Index;
            }
            s_Index = new Dictionary<string, string>();
            string folder = Resources.Folder;
            if (!Directory.Exists(folder))
            {
                return s_Index;
            }
            foreach (string file in Directory.GetFiles(folder, "*.shader", SearchOption.AllDirectories))
            {
                try
                {
                    using (StreamReader r = new StreamReader(file))
                    {
                        char[] buffer = new char[4096];
                        int n = r.Read(buffer, 0, buffer.Length);
                        Match m = s_NameLine.Match(new string(buffer, 0, n));
                        if (m.Success && !s_Index.ContainsKey(m.Groups[1].Value))
                        {
                            s_Index[m.Groups[1].Value] = file;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
            return s_Index;
        }

        static readonly Regex s_NameLine = new Regex("^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
        static readonly Regex s_PropertyLine = new Regex("^\\s*(?:\\[[^\\]]*\\]\\s*)*(_?[A-Za-z_][A-Za-z0-9_]*)\\s*\\(\\s*\"", RegexOptions.Multiline);

        // A shader from ShaderLab source: its name and the names in its Properties block.
        internal static Shader FromSource(string source, string fallbackName)
        {
            Match m = s_NameLine.Match(source);
            string name = m.Success ? m.Groups[1].Value : fallbackName;
            Shader s = new Shader(name);
            s.m_Properties = new HashSet<string>();
            int start = source.IndexOf("Properties", StringComparison.Ordinal);
            int end = start >= 0 ? source.IndexOf("SubShader", start, StringComparison.Ordinal) : -1;
            if (start >= 0)
            {
                string block = end > start ? source.Substring(start, end - start) : source.Substring(start);
                foreach (Match p in s_PropertyLine.Matches(block))
                {
                    s.m_Properties.Add(p.Groups[1].Value);
                }
            }
            Match q = Regex.Match(source, "\"Queue\"\\s*=\\s*\"(\\w+)([+-]\\d+)?\"");
            if (q.Success)
            {
                int baseQueue;
                switch (q.Groups[1].Value)
                {
                    case "Background": baseQueue = 1000; break;
                    case "AlphaTest": baseQueue = 2450; break;
                    case "Transparent": baseQueue = 3000; break;
                    case "Overlay": baseQueue = 4000; break;
                    default: baseQueue = 2000; break;
                }
                int offset = 0;
                if (q.Groups[2].Success)
                {
                    int.TryParse(q.Groups[2].Value, out offset);
                }
                s.renderQueue = baseQueue + offset;
            }
            if (!s_Found.ContainsKey(name))
            {
                s_Found[name] = s;
            }
            return s;
        }

        public static void EnableKeyword(string keyword)
        {
            s_Keywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_Keywords.Remove(keyword);
        }

        public static void SetGlobalColor(string name, Color value)
        {
            s_Globals[name] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            s_Globals[name] = value;
        }

        public static void SetGlobalMatrix(string name, Matrix4x4 value)
        {
            s_Globals[name] = value;
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            s_Globals[name] = value;
        }

        internal static void ResetState()
        {
            s_Found.Clear();
            s_Index = null;
            s_Globals.Clear();
            s_Keywords.Clear();
        }
    }

    // Values by property name; Get* gives what Set* stored, or the type's default.
    public class Material : Object
    {
        Shader m_Shader;
        int m_RenderQueue = -1;
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            m_Name = shader != null ? shader.name : string.Empty;
        }

        // A copy of the other material's shader and values.
        public Material(Material source)
        {
            if ((object)source == null)
            {
                throw new ArgumentNullException("source");
            }
            m_Name = source.m_Name;
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        // -1 (the default) means the shader's queue.
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        // True for a stored value and for what the shader declares (every name, for a placeholder shader).
        public bool HasProperty(string name)
        {
            if (name == null)
            {
                return false;
            }
            if (m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name)
                || m_Matrices.ContainsKey(name) || m_Textures.ContainsKey(name))
            {
                return true;
            }
            return m_Shader == null || m_Shader.Declares(name);
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
            m_Vectors.Remove(name);
        }

        public Color GetColor(string name)
        {
            Color c;
            if (m_Colors.TryGetValue(name, out c))
            {
                return c;
            }
            Vector4 v;
            if (m_Vectors.TryGetValue(name, out v))
            {
                return new Color(v.x, v.y, v.z, v.w);
            }
            return name == "_Color" || name == "_TintColor" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Vectors[name] = value;
            m_Colors.Remove(name);
        }

        public Vector4 GetVector(string name)
        {
            Vector4 v;
            if (m_Vectors.TryGetValue(name, out v))
            {
                return v;
            }
            Color c;
            if (m_Colors.TryGetValue(name, out c))
            {
                return new Vector4(c.r, c.g, c.b, c.a);
            }
            return Vector4.zero;
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return Stored(m_Floats, name, 0f);
        }

        // Integers are kept as floats, as the engine does.
        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            m_Matrices[name] = value;
        }

        public Matrix4x4 GetMatrix(string name)
        {
            return Stored(m_Matrices, name, Matrix4x4.identity);
        }

        public void SetTexture(string name, Texture value)
        {
            m_Textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) && IsAlive(t) ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_Offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return Stored(m_Offsets, name, Vector2.zero);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            m_Scales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            return Stored(m_Scales, name, Vector2.one);
        }

        // The value Set* stored under that name, else the fallback.
        static T Stored<T>(Dictionary<string, T> values, string name, T fallback)
        {
            T v;
            return values.TryGetValue(name, out v) ? v : fallback;
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        // Nothing is drawn: the pass is always ready.
        public bool SetPass(int pass)
        {
            // Unity can return false here when the pass should not be rendered; this stub never
            // does.
            return true;
        }

        internal void CopyPropertiesFromMaterial(Material mat)
        {
            m_Colors = new Dictionary<string, Color>(mat.m_Colors);
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
            m_Matrices = new Dictionary<string, Matrix4x4>(mat.m_Matrices);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(mat.m_Scales);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
        }

        internal override Object CloneAsset()
        {
            Material copy = (Material)base.CloneAsset();
            copy.CopyPropertiesFromMaterial(this);
            return copy;
        }

        // A material file in the resources folder (<path>.mat.json): {"shader": "Name", "renderQueue": n,
        // "colors": {"_Color": [r,g,b,a]}, "floats": {...}, "vectors": {...}, "textures": {"_MainTex": "Resources/path"}}.
        internal static Material FromJson(System.Text.Json.JsonElement root, string fallbackName)
        {
            System.Text.Json.JsonElement e;
            Shader shader = root.TryGetProperty("shader", out e) && e.ValueKind == System.Text.Json.JsonValueKind.String
                ? Shader.Find(e.GetString()) : Shader.Find("Standard");
            Material m = new Material(shader);
            m.m_Name = fallbackName;
            if (root.TryGetProperty("renderQueue", out e) && e.ValueKind == System.Text.Json.JsonValueKind.Number)
            {
                m.m_RenderQueue = e.GetInt32();
            }
            if (root.TryGetProperty("colors", out e) && e.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                foreach (System.Text.Json.JsonProperty p in e.EnumerateObject())
                {
                    float[] f = PrefabLoader.Floats(p.Value);
                    m.SetColor(p.Name, new Color(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 1f)));
                }
            }
            if (root.TryGetProperty("vectors", out e) && e.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                foreach (System.Text.Json.JsonProperty p in e.EnumerateObject())
                {
                    float[] f = PrefabLoader.Floats(p.Value);
                    m.SetVector(p.Name, new Vector4(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 0f)));
                }
            }
            if (root.TryGetProperty("floats", out e) && e.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                foreach (System.Text.Json.JsonProperty p in e.EnumerateObject())
                {
                    if (p.Value.ValueKind == System.Text.Json.JsonValueKind.Number)
                    {
                        m.SetFloat(p.Name, p.Value.GetSingle());
                    }
                }
            }
            if (root.TryGetProperty("textures", out e) && e.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                foreach (System.Text.Json.JsonProperty p in e.EnumerateObject())
                {
                    if (p.Value.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        m.SetTexture(p.Name, Resources.Load<Texture2D>(p.Value.GetString()));
                    }
                }
            }
            return m;
        }

        static float At(float[] f, int i, float fallback)
        {
            return f != null && i < f.Length ? f[i] : fallback;
        }
    }
}
