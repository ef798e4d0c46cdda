// Stand-in for Unity's Material and Shader: a property dictionary, shader keywords, and Shader's global values kept in statics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public partial class Material : Object {
        Shader m_shader;
        Dictionary<string, object> m_props = new Dictionary<string, object>();
        List<string> m_keywords = new List<string>();
        int m_renderQueue = -1;
        internal Renderer m_instanceOwner;   // set when a renderer made this copy for its `material`

        // A blank material (an unset reference, a missing asset) uses the Standard shader, as Unity's default material does.
        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) {
            m_shader = shader;
            name = "";
        }
        public Material(Material source) {
            if (IsNull(source)) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyAll(source);
        }

        void CopyAll(Material source) {
            m_shader = source.m_shader;
            m_props = new Dictionary<string, object>(source.Props);
            m_keywords = new List<string>(source.Keywords);
            m_renderQueue = source.m_renderQueue;
        }
        Dictionary<string, object> Props => m_props ??= new Dictionary<string, object>();
        List<string> Keywords => m_keywords ??= new List<string>();

        public Shader shader { get { return m_shader; } set { m_shader = value; } }
        public int renderQueue {
            get { return m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : 2000); }
            set { m_renderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// A name counts here once any Set call has stored it, even if the shader does not declare
        /// it; Unity's HasProperty looks only at the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => Props.ContainsKey(name) || (m_shader != null && m_shader.Declares(name));
        public bool HasProperty(int nameID) => HasProperty(Shader.IDToName(nameID));

        T Get<T>(string name, T fallback) {
            if (Props.TryGetValue(name, out object v) && v is T t) return t;
            if (m_shader != null && m_shader.TryGetDefault(name, out object d) && d is T td) return td;
            return fallback;
        }

        public void SetColor(string name, Color value) { Props[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) => Props.TryGetValue(name, out object v) && v is Vector4 v4 ? (Color)v4 : Get(name, new Color(0f, 0f, 0f, 0f));
        public Color GetColor(int nameID) => GetColor(Shader.IDToName(nameID));
        public void SetVector(string name, Vector4 value) { Props[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
        public Vector4 GetVector(string name) => Props.TryGetValue(name, out object v) && v is Color c ? (Vector4)c : Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.IDToName(nameID));
        public void SetFloat(string name, float value) { Props[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.IDToName(nameID));
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetTexture(string name, Texture value) { Props[name] = new TexRef(value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) => Props.TryGetValue(name, out object v) && v is TexRef r ? r.texture : null;
        public Texture GetTexture(int nameID) => GetTexture(Shader.IDToName(nameID));

        // Texture scale and offset live in "<name>_ST" as (scale.x, scale.y, offset.x, offset.y), as in Unity.
        Vector4 GetST(string name) => Props.TryGetValue(name + "_ST", out object v) && v is Vector4 st ? st : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = GetST(name); Props[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = GetST(name); Props[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureScale(string name) { Vector4 st = GetST(name); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = GetST(name); return new Vector2(st.z, st.w); }

        public void EnableKeyword(string keyword) { if (!Keywords.Contains(keyword)) Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
        public string[] shaderKeywords {
            get { return Keywords.ToArray(); }
            set { m_keywords = value == null ? new List<string>() : value.Distinct().ToList(); }
        }

        public void CopyPropertiesFromMaterial(Material mat) {
            if (IsNull(mat)) throw new ArgumentNullException(nameof(mat));
            m_props = new Dictionary<string, object>(mat.Props);
            m_keywords = new List<string>(mat.Keywords);
        }

        sealed class TexRef { public readonly Texture texture; public TexRef(Texture t) { texture = t; } }
    }

    public sealed partial class Shader : Object {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_idNames = new List<string>();
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
        static readonly HashSet<string> s_globalKeywords = new HashSet<string>();

        readonly Dictionary<string, object> m_defaults = new Dictionary<string, object>();

        Shader() { }

        internal int renderQueue = 2000;

        // The built-in Standard shader's properties, with their defaults (HasProperty and unset reads look here).
        static readonly (string name, object value)[] s_standard = {
            ("_Color", Color.white), ("_MainTex", null), ("_Cutoff", 0.5f), ("_Glossiness", 0.5f), ("_GlossMapScale", 1f),
            ("_SmoothnessTextureChannel", 0f), ("_Metallic", 0f), ("_MetallicGlossMap", null), ("_SpecularHighlights", 1f),
            ("_GlossyReflections", 1f), ("_BumpScale", 1f), ("_BumpMap", null), ("_Parallax", 0.02f), ("_ParallaxMap", null),
            ("_OcclusionStrength", 1f), ("_OcclusionMap", null), ("_EmissionColor", Color.black), ("_EmissionMap", null),
            ("_DetailMask", null), ("_DetailAlbedoMap", null), ("_DetailNormalMapScale", 1f), ("_DetailNormalMap", null),
            ("_UVSec", 0f), ("_Mode", 0f), ("_SrcBlend", 1f), ("_DstBlend", 0f), ("_ZWrite", 1f),
        };

        public static Shader Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_shaders.TryGetValue(name, out Shader s) && !IsNull(s)) return s;
            // Any other non-empty name gives a new shader with no declared properties, cached
            // under that name, so Find never returns null for it; Unity returns null for a shader
            // it cannot find.
            s = new Shader { name = name };
            if (name == "Standard" || name.EndsWith("/Standard") || name == "Standard (Specular setup)") {
                foreach (var p in s_standard) s.m_defaults[p.name] = p.value;
                if (name.StartsWith("CrossSection")) s.m_defaults["_SectionColor"] = Color.white;
            }
            s_shaders[name] = s;
            return s;
        }

        internal bool Declares(string property) => m_defaults.ContainsKey(property);
        internal bool TryGetDefault(string property, out object value) => m_defaults.TryGetValue(property, out value) && value != null;

        public static int PropertyToID(string name) {
            if (!s_ids.TryGetValue(name, out int id)) { id = s_idNames.Count; s_idNames.Add(name); s_ids[name] = id; }
            return id;
        }
        internal static string IDToName(int id) => id >= 0 && id < s_idNames.Count ? s_idNames[id] : "";

        public static void SetGlobalFloat(string name, float value) { s_globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_globals[name] = (Vector4)value; }
        public static float GetGlobalFloat(string name) => s_globals.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public static Vector4 GetGlobalVector(string name) => s_globals.TryGetValue(name, out object v) && v is Vector4 x ? x : Vector4.zero;
        public static Color GetGlobalColor(string name) => GetGlobalVector(name);

        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) => s_globalKeywords.Contains(keyword);

        internal static void ResetGlobals() { s_globals.Clear(); s_globalKeywords.Clear(); }
    }
}
