// Stand-in for Unity's SceneManagement: scenes are built by the builders the host registers (EngineHost.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene : IEquatable<Scene> {
        internal int m_handle;
        internal Scene(int handle) { m_handle = handle; }

        internal SceneManager.SceneInfo Info => SceneManager.InfoOf(m_handle);
        public int handle => m_handle;
        public string name => Info?.name;
        /// <summary>
        /// The path is always built from a fixed Assets/Scenes folder and the name. Unity reports
        /// the scene asset's real project path.
        /// </summary>
        public string path => Info == null ? null : "Assets/Scenes/" + Info.name + ".unity";
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info != null && Info.loaded;
        public bool IsValid() => Info != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() {
            int h = m_handle;
            // This returns matching roots even for a scene that is not loaded, while Unity throws
            // an ArgumentException in that case.
            return EngineHost.SceneRoots().Where(go => go.scene.m_handle == h).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => m_handle == other.m_handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
    }

    public static partial class SceneManager {
        internal class SceneInfo { public string name; public int buildIndex; public bool loaded; }
        static readonly Dictionary<int, SceneInfo> s_scenes = new Dictionary<int, SceneInfo>();
        static int s_nextHandle = 1;
        internal static int ActiveHandle { get; private set; }
        internal const int DontDestroyHandle = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_scenes.Values.Count(s => s.loaded && s.buildIndex != -2);
        public static int sceneCountInBuildSettings => EngineHost.SceneNames.Count;

        internal static SceneInfo InfoOf(int handle) => s_scenes.TryGetValue(handle, out SceneInfo i) ? i : null;
        internal static Scene SceneByHandle(int handle) => new Scene(handle);
        internal static Scene DontDestroyOnLoadScene {
            get {
                if (!s_scenes.ContainsKey(DontDestroyHandle)) s_scenes[DontDestroyHandle] = new SceneInfo { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
                return new Scene(DontDestroyHandle);
            }
        }

        public static Scene GetActiveScene() {
            if (ActiveHandle == 0) ActiveHandle = NewScene("", -1);
            return new Scene(ActiveHandle);
        }
        public static bool SetActiveScene(Scene scene) {
            if (!scene.isLoaded) return false;
            Scene old = GetActiveScene();
            ActiveHandle = scene.m_handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) {
            foreach (var kv in s_scenes) if (kv.Value.loaded && kv.Value.name == name) return new Scene(kv.Key);
            return new Scene(0);
        }
        public static Scene GetSceneAt(int index) => new Scene(s_scenes.Where(kv => kv.Value.loaded && kv.Key > 0).ElementAt(index).Key);

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineHost.RequestSceneLoad(sceneName, mode, null); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { EngineHost.RequestSceneLoad(NameOfIndex(sceneBuildIndex), mode, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation();
            EngineHost.RequestSceneLoad(sceneName, mode, op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOfIndex(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOfIndex(sceneBuildIndex), mode);
        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            var op = new AsyncOperation();
            Scene s = GetSceneByName(sceneName);
            // The scene is unloaded at once and the operation completes before it is returned.
            // Unity unloads over later frames.
            if (s.IsValid()) UnloadScene(s.m_handle);
            op.Complete();
            return op;
        }
        static string NameOfIndex(int index) => index >= 0 && index < EngineHost.SceneNames.Count ? EngineHost.SceneNames[index] : "#" + index;

        internal static int NewScene(string name, int buildIndex) {
            int h = s_nextHandle++;
            s_scenes[h] = new SceneInfo { name = name, buildIndex = buildIndex, loaded = true };
            return h;
        }
        internal static void SetActiveHandle(int handle) { ActiveHandle = handle; }
        internal static void UnloadScene(int handle) {
            foreach (GameObject go in new Scene(handle).GetRootGameObjects()) EngineHost.DestroyNow(go);
            if (!s_scenes.TryGetValue(handle, out SceneInfo info)) return;
            info.loaded = false;
            sceneUnloaded?.Invoke(new Scene(handle));
            s_scenes.Remove(handle);
        }
        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
        internal static void ResetAll() {
            s_scenes.Clear();
            ActiveHandle = 0;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
