// The host-facing side of the engine stand-in (not in Unity): run frames, register scene builders and prefabs, fill unset references, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static partial class EngineHost {
        // ---- settings and records the host and tests read ----
        public static string RepoRoot { get; set; }
        public static string PersistentDataPath { get; set; }
        public static bool LogToConsole { get; set; } = true;
        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }
        public static float FrameStep { get { return Time.s_step; } set { Time.s_step = value; } }
        public static readonly List<Exception> LoggedExceptions = new List<Exception>();
        public static readonly List<string> LoggedErrors = new List<string>();     // LogError, LogException and failed Asserts
        public static readonly List<string> OpenedURLs = new List<string>();
        public static readonly List<(string function, object[] args)> ExternalCalls = new List<(string, object[])>();
        public static readonly List<string> SceneRequests = new List<string>();   // every scene name asked for, in order
        public static readonly List<string> MissingScenes = new List<string>();   // names asked for without a builder

        // ---- objects ----
        static readonly List<GameObject> s_all = new List<GameObject>();
        internal static int s_suppress;   // > 0 while a scene or a copy is being built: no Awake/OnEnable yet
        static long s_seq;
        internal static long NextSeq() => ++s_seq;

        internal static void Register(GameObject go) {
            go.m_sceneHandle = SceneManager.GetActiveScene().handle;
            s_all.Add(go);
        }

        // Every GameObject of the loaded scenes (not prefab templates), roots in order then depth first.
        internal static IEnumerable<GameObject> SceneObjects() {
            foreach (GameObject root in SceneRoots())
                foreach (Transform t in root.transform.SelfAndDescendants()) yield return t.m_gameObject;
        }
        internal static List<GameObject> SceneRoots() =>
            s_all.Where(go => !go.m_destroyed && !go.m_isTemplate && go.m_transform.m_parent == null).ToList();
        internal static IEnumerable<GameObject> RootsOf(GameObject go) => SceneRoots().Where(r => r.scene == go.scene);

        internal static void SetRootSiblingIndex(Transform t, int index) {
            List<GameObject> roots = RootsOf(t.m_gameObject).ToList();
            roots.Remove(t.m_gameObject);
            index = Math.Max(0, Math.Min(index, roots.Count));
            s_all.Remove(t.m_gameObject);
            int at = index < roots.Count ? s_all.IndexOf(roots[index]) : (roots.Count > 0 ? s_all.IndexOf(roots[roots.Count - 1]) + 1 : s_all.Count);
            s_all.Insert(at, t.m_gameObject);
        }

        // Creates a component instance bound to its GameObject before its field initialisers run.
        internal static Component NewComponent(Type type, GameObject go) {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("Can't add component of type " + type);
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.m_gameObject = go;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) throw new ArgumentException(type + " has no parameterless constructor");
            try {
                ctor.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
                // A field initialiser of the script threw before the engine's own ones ran: the component still exists.
                if (c is MonoBehaviour mb && mb.m_coroutines == null) typeof(MonoBehaviour).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
            }
            return c;
        }

        // ---- life cycle ----
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo LifeMethod(Type type, string name) {
            if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_methods[(type, name)] = m;
        }

        static void Call(MonoBehaviour mb, string name) {
            MethodInfo m = LifeMethod(mb.GetType(), name);
            if (m == null) return;
            object result = Invoke(m, mb, null);
            // Any life-cycle method that returns an IEnumerator is started as a coroutine here,
            // whatever its name, while Unity allows this for Start but refuses Awake, Update and
            // LateUpdate as coroutines.
            if (result is IEnumerator routine && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(routine);
        }

        static object Invoke(MethodInfo m, object target, object[] args) {
            try {
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        // SendMessage / Invoke: the named method with no parameter or one; true if found.
        internal static bool CallMessage(object target, string name, object arg) {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name != name) continue;
                    int n = m.GetParameters().Length;
                    if (n > 1 || (n == 1 && arg != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) continue;
                    object result = Invoke(m, target, n == 0 ? null : new[] { arg });
                    if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
                    return true;
                }
            }
            return false;
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state.
        internal static void Sync(Component c) {
            if (s_suppress > 0 || !(c is MonoBehaviour mb) || mb.m_destroyed) return;
            GameObject go = mb.m_gameObject;
            if (go.activeInHierarchy && !mb.m_awoken) {
                mb.m_awoken = true;
                Call(mb, "Awake");
                if (mb.m_destroyed) return;
            }
            bool want = mb.enabled && go.activeInHierarchy && mb.m_awoken;
            if (want && !mb.m_enableCalled) {
                mb.m_enableCalled = true;
                Call(mb, "OnEnable");
            } else if (!want && mb.m_enableCalled) {
                mb.m_enableCalled = false;
                Call(mb, "OnDisable");
            }
            if (!go.activeInHierarchy && mb.m_coroutines.Count > 0) mb.StopAllCoroutines();
        }

        internal static void SyncTree(Transform root) {
            foreach (MonoBehaviour mb in Behaviours(root)) Sync(mb);
        }

        static List<MonoBehaviour> Behaviours(Transform root) =>
            root.SelfAndDescendants().SelectMany(t => t.m_gameObject.m_components).OfType<MonoBehaviour>().ToList();

        // Runs a change of active state or parent, then the OnEnable/OnDisable it causes.
        internal static void ChangeActivation(Transform root, Action change) {
            List<MonoBehaviour> affected = s_suppress > 0 ? null : Behaviours(root);
            change();
            if (affected != null) foreach (MonoBehaviour mb in affected) Sync(mb);
        }

        // ---- destroying ----
        static readonly List<(Object obj, float time)> s_pendingDestroys = new List<(Object, float)>();

        internal static void ScheduleDestroy(Object obj, float delay) { s_pendingDestroys.Add((obj, Time.time + delay)); }

        internal static void DestroyNow(Object obj) {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) {
                List<MonoBehaviour> mbs = Behaviours(go.transform);
                foreach (MonoBehaviour mb in mbs) if (mb.m_enableCalled && !mb.m_destroyed) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
                foreach (MonoBehaviour mb in mbs) if (mb.m_awoken && !mb.m_destroyed) { mb.m_awoken = false; Call(mb, "OnDestroy"); }
                if (go.m_destroyed) return;
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                foreach (Transform t in go.transform.SelfAndDescendants().ToList()) {
                    foreach (Component c in t.m_gameObject.m_components) Kill(c);
                    t.m_gameObject.OnDestroyedByEngine();
                }
                s_all.RemoveAll(g => g.m_destroyed);
            } else if (obj is Transform) {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            } else if (obj is Component comp) {
                if (comp is MonoBehaviour mb) {
                    if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
                    if (mb.m_awoken) { mb.m_awoken = false; Call(mb, "OnDestroy"); }
                }
                comp.m_gameObject?.m_components.Remove(comp);
                Kill(comp);
            } else {
                obj.OnDestroyedByEngine();
            }
        }

        static void Kill(Component c) {
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.m_invokes.Clear(); }
            c.OnDestroyedByEngine();
        }

        // ---- scenes ----
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        internal static readonly List<string> SceneNames = new List<string>();
        static (string name, LoadSceneMode mode, AsyncOperation op)? s_pendingLoad;

        public static void RegisterScene(string name, Action build) {
            s_builders[name] = build;
            if (!SceneNames.Contains(name)) SceneNames.Add(name);
        }
        public static bool HasScene(string name) => s_builders.ContainsKey(name);

        // Loads a scene now (as the first scene, or from a test).
        public static void LoadFirstScene(string name) { LoadSceneNow(name, LoadSceneMode.Single, null); }
        public static void LoadScene(string name) { LoadSceneNow(name, LoadSceneMode.Single, null); }

        internal static void RequestSceneLoad(string name, LoadSceneMode mode, AsyncOperation op) {
            Debug.Log("SceneManager.LoadScene(\"" + name + "\")");
            s_pendingLoad = (name, mode, op);
        }

        static void LoadSceneNow(string name, LoadSceneMode mode, AsyncOperation op) {
            SceneRequests.Add(name);
            if (!s_builders.TryGetValue(name, out Action build)) {
                MissingScenes.Add(name);
                Debug.LogError("Scene '" + name + "' couldn't be loaded: the host has no builder for it.");
                op?.Complete();
                return;
            }
            if (mode == LoadSceneMode.Single) {
                foreach (GameObject root in SceneRoots())
                    if (!root.m_dontDestroyOnLoad) DestroyNow(root);
                foreach (int h in new[] { SceneManager.ActiveHandle }) if (h > 0) SceneManager.UnloadScene(h);
            }
            int handle = SceneManager.NewScene(name, SceneNames.IndexOf(name));
            SceneManager.SetActiveHandle(handle);
            s_suppress++;
            try {
                build();
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                s_suppress--;
            }
            foreach (GameObject root in SceneRoots()) SyncTree(root.transform);
            Time.s_levelLoadTime = Time.time;
            try {
                op?.Complete();
                SceneManager.RaiseLoaded(new Scene(handle), mode);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        // ---- prefabs ----
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

        // A new template object: not in any scene, never active, so adding components doesn't wake them.
        public static GameObject NewPrefab(string name, params Type[] components) {
            s_suppress++;
            try {
                var go = new GameObject(name, components);
                go.m_isTemplate = true;
                return go;
            } finally {
                s_suppress--;
            }
        }
        public static void RegisterPrefab(string resourcesPath, GameObject template) {
            template.m_isTemplate = true;
            template.transform.SetParent(null, false);
            SyncTree(template.transform);
            s_prefabs[resourcesPath.Replace('\\', '/').Trim('/')] = template;
        }
        internal static GameObject PrefabAt(string path) => s_prefabs.TryGetValue(path, out GameObject go) && !go.m_destroyed ? go : null;
        internal static IEnumerable<string> PrefabPaths() => s_prefabs.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();

        // ---- the frame ----
        public static void RunFrames(int n) {
            for (int i = 0; i < n && !QuitRequested; i++) RunFrame();
        }

        // Runs frames until the condition holds (checked before each frame); false if it still doesn't after maxFrames.
        public static bool RunFramesUntil(Func<bool> condition, int maxFrames = 1000) {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        // Whether a frame is running (else the host, or a test, acts between two frames).
        internal static bool InFrame { get; private set; }

        public static void RunFrame() {
            InFrame = true;
            try { RunFrameNow(); } finally { InFrame = false; }
        }

        static void RunFrameNow() {
            if (s_pendingLoad.HasValue) {
                var (name, mode, op) = s_pendingLoad.Value;
                if (op == null || op.allowSceneActivation) {
                    s_pendingLoad = null;
                    LoadSceneNow(name, mode, op);
                } else {
                    op.progress = 0.9f;
                }
            }
            for (int pass = 0; pass < 8; pass++) {
                List<MonoBehaviour> toStart = AllBehaviours().Where(mb => !mb.m_started && mb.m_enableCalled && mb.isActiveAndEnabled).ToList();
                if (toStart.Count == 0) break;
                foreach (MonoBehaviour mb in toStart) {
                    if (mb.m_started || !mb.isActiveAndEnabled) continue;
                    mb.m_started = true;
                    Call(mb, "Start");
                }
            }
            List<MonoBehaviour> all = AllBehaviours();
            // FixedUpdate runs exactly once per frame here, just before Update, unlike Unity,
            // which runs it zero or more times per frame depending on the fixed time step.
            Each(all, "FixedUpdate");
            Each(all, "Update");
            RunCoroutines(false);
            foreach (MonoBehaviour mb in AllBehaviours()) if (mb.m_invokes.Count > 0 && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) mb.RunInvokes();
            // Every active Animator advances by Time.deltaTime once per frame, after the
            // Update-phase coroutines, unlike Unity, whose Animator update modes can step it with
            // physics or with unscaled time instead.
            foreach (Animator a in SceneObjects().SelectMany(go => go.m_components).OfType<Animator>().ToList()) if (a.isActiveAndEnabled) a.Advance(Time.deltaTime);
            Each(AllBehaviours(), "LateUpdate");
            RunCoroutines(true);
            foreach (var d in s_pendingDestroys.ToList()) {
                if (d.time > Time.time + 1e-5f) continue;
                s_pendingDestroys.Remove(d);
                DestroyNow(d.obj);
            }
            Screen.ApplyPending();
            Time.Advance();
        }

        static List<MonoBehaviour> AllBehaviours() => SceneObjects().SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList();

        static void Each(List<MonoBehaviour> list, string method) {
            foreach (MonoBehaviour mb in list) {
                if (!mb.m_started || !mb.isActiveAndEnabled || LifeMethod(mb.GetType(), method) == null) continue;
                Call(mb, method);
            }
        }

        static void RunCoroutines(bool endOfFrame) {
            long stamp = NextSeq();
            foreach (MonoBehaviour mb in AllBehaviours()) {
                if (mb.m_coroutines.Count == 0) continue;
                foreach (Coroutine co in mb.m_coroutines.ToArray()) {
                    if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) break;
                    if (co.Ready(endOfFrame, stamp)) co.Step();
                }
            }
        }

        // ---- tests ----
        // Forgets everything: objects (unloaded with their OnDisable/OnDestroy, then dropped), scenes, builders, prefabs, time and records.
        public static void Reset() {
            // the scene unloaded first, as a scene change does: its scripts' OnDisable and OnDestroy (their unsubscriptions)
            foreach (MonoBehaviour mb in s_all.ToList().SelectMany(go => go.m_components.OfType<MonoBehaviour>().ToList())) {
                if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
                if (mb.m_awoken) { mb.m_awoken = false; Call(mb, "OnDestroy"); }
            }
            foreach (GameObject go in s_all.ToList()) {
                foreach (Component c in go.m_components) Kill(c);
                go.OnDestroyedByEngine();
            }
            s_all.Clear();
            s_pendingDestroys.Clear();
            s_pendingLoad = null;
            s_builders.Clear();
            SceneNames.Clear();
            s_prefabs.Clear();
            s_suppress = 0;
            SceneManager.ResetAll();
            Resources.ClearCache();
            Application.ClearEvents();
            Time.ResetClock();
            QuitRequested = false;
            ExitCode = 0;
            LoggedExceptions.Clear();
            LoggedErrors.Clear();
            OpenedURLs.Clear();
            ExternalCalls.Clear();
            SceneRequests.Clear();
            MissingScenes.Clear();
            GUIUtility.systemCopyBuffer = "";
            ResetIO();
            ResetRendering();
            ResetUI();
            ResetPlugins();
        }
        // Each area may implement its own in its EngineHost.<Area>.cs (e.g. `static partial void ResetIO() { ... }`).
        static partial void ResetIO();
        static partial void ResetRendering();
        static partial void ResetUI();
        static partial void ResetPlugins();
    }
}
