// Stand-in for Unity's Resources: TextAssets from src/Assets/Resources files, prefabs the host registered, blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
    public partial class TextAsset : Object {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }
        public string text {
            get {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
        public byte[] bytes => m_bytes;
        public long dataSize => m_bytes.Length;
        public override string ToString() => text;
    }

    public partial class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            EngineHost.CallMessage(so, "Awake", null);
            EngineHost.CallMessage(so, "OnEnable", null);
            return so;
        }
    }

    public static partial class Resources {
        static readonly string[] s_textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        internal static string Folder => Path.Combine(Application.dataPath, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance) {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (s_cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null) return cached;
            Object found = Find(path, systemTypeInstance);
            if (found != null) s_cache[(path, systemTypeInstance)] = found;
            return found;
        }

        static Object Find(string path, Type type) {
            GameObject prefab = EngineHost.PrefabAt(path);
            if (prefab != null) {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset))) {
                string file = TextFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            }
            if (type == typeof(Object) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite)) {
                string image = FileWith(path, ".png", ".jpg", ".jpeg");
                if (image != null) {
                    var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(image) };
                    tex.LoadImage(File.ReadAllBytes(image));
                    if (type != typeof(Sprite)) return tex;
                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    sprite.name = tex.name;
                    return sprite;
                }
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset)) {
                if (type != typeof(TextAsset)) Debug.LogWarning("Resources.Load: nothing at '" + path + "'");
                return null;
            }
            // When nothing is found at the path, any other type gets a blank placeholder from the
            // host instead of null. Unity's Resources.Load returns null for a missing asset.
            Object blank = EngineHost.BlankAsset(type, Path.GetFileName(path));
            if (blank == null) Debug.LogWarning("Resources.Load: nothing at '" + path + "' (" + type.Name + ")");
            return blank;
        }

        static string TextFile(string path) => FileWith(path, s_textExtensions);
        static string FileWith(string path, params string[] extensions) {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string ext in extensions) {
                string f = Path.Combine(dir, name + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance) {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var result = new List<Object>();
            foreach (string p in EngineHost.PrefabPaths())
                if (p.StartsWith(path, StringComparison.Ordinal) && !p.Substring(path.Length).TrimStart('/').Contains('/')) {
                    Object o = Load(p, systemTypeInstance);
                    if (o != null) result.Add(o);
                }
            string dir = Path.Combine(Folder, path);
            // Only text files are listed from disk, so images that Load would find in this folder
            // are left out. Unity's LoadAll returns every matching asset in the folder.
            if (Directory.Exists(dir) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    if (s_textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        result.Add(Load((path.Length > 0 ? path + "/" : "") + Path.GetFileNameWithoutExtension(f), typeof(TextAsset)));
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// The asset is loaded synchronously and the request completes before it is returned. Unity
        /// loads in the background and finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) {
            var req = new ResourceRequest { m_asset = Load(path, type) };
            req.Complete();
            return req;
        }

        /// <summary>
        /// Nothing is freed here and the operation is complete at once. Unity unloads unreferenced
        /// assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        /// <summary>
        /// The body is empty in this stub, while Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        internal static void ClearCache() { s_cache.Clear(); }
    }
}
