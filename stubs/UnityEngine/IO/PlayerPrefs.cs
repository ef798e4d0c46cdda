// Stand-in for Unity's PlayerPrefs: typed key/values kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public partial class PlayerPrefsException : Exception {
        /// <summary>
        /// Unity throws this when setting a value would push the web player's preference storage
        /// over its limit; nothing in this stub throws it.
        /// </summary>
        public PlayerPrefsException(string error) : base(error) { }
    }

    public partial class PlayerPrefs {
        const string FileName = "PlayerPrefs.json";
        static readonly object s_lock = new object();
        static Dictionary<string, object> s_values;   // int, float or string
        static string s_path;

        // Loads the file lazily, and again when persistentDataPath changes.
        static Dictionary<string, object> Values {
            get {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (s_values == null || s_path != path) {
                    s_path = path;
                    s_values = Load(path);
                }
                return s_values;
            }
        }

        static Dictionary<string, object> Load(string path) {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            try {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path))) {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
                        string type = p.Value.GetProperty("type").GetString();
                        JsonElement v = p.Value.GetProperty("value");
                        if (type == "int") values[p.Name] = v.GetInt32();
                        else if (type == "float") values[p.Name] = v.GetSingle();
                        else values[p.Name] = v.GetString();
                    }
                }
            } catch (Exception e) {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return values;
        }

        static void Write() {
            using (var stream = new MemoryStream()) {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
                    w.WriteStartObject();
                    foreach (var kv in s_values) {
                        w.WriteStartObject(kv.Key);
                        switch (kv.Value) {
                            case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
                            case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
                            default: w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); break;
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(s_path));
                File.WriteAllBytes(s_path, stream.ToArray());
            }
        }

        static void Set(string key, object value) {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (s_lock) {
                Values[key] = value;
                // Every change is written to the file at once, while Unity keeps changes in memory
                // and writes them on Save or when the application quits.
                Write();
            }
        }

        static T Get<T>(string key, T defaultValue) {
            lock (s_lock) {
                return key != null && Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        // Drops what was read, so the next call reads the file again.
        internal static void ForgetCache() {
            lock (s_lock) s_values = null;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static bool HasKey(string key) {
            lock (s_lock) return key != null && Values.ContainsKey(key);
        }
        public static void DeleteKey(string key) {
            lock (s_lock) {
                if (key != null && Values.Remove(key)) Write();
            }
        }
        public static void DeleteAll() {
            lock (s_lock) {
                Values.Clear();
                Write();
            }
        }
        public static void Save() {
            lock (s_lock) {
                Dictionary<string, object> unused = Values;
                Write();
            }
        }
    }
}
