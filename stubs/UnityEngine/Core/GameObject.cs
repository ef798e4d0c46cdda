// Stand-in for Unity's GameObject: components, active state, tags, layers, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public sealed partial class GameObject : Object {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal bool m_isTemplate;      // a registered prefab: never active, not in any scene
        internal int m_sceneHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) {
            this.name = name;
            Type tType = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_transform = (Transform)EngineHost.NewComponent(tType, this);
            m_components.Add(m_transform);
            EngineHost.Register(this);
            if (components != null)
                foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string can be assigned here, and the stub does not check it, unlike Unity, which
        /// throws when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene {
            get {
                GameObject r = m_transform.root.m_gameObject;
                return r.m_dontDestroyOnLoad ? SceneManager.DontDestroyOnLoadScene : SceneManager.SceneByHandle(r.m_sceneHandle);
            }
        }

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy {
            get {
                if (m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent) {
                    GameObject go = t.m_gameObject;
                    if (!go.m_activeSelf || go.m_isTemplate) return false;
                }
                return true;
            }
        }
        // Active in its hierarchy, counting a prefab template as active (for lookups inside templates).
        internal bool ActiveIgnoringTemplate {
            get {
                for (Transform t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        public void SetActive(bool value) {
            if (m_activeSelf == value) return;
            EngineHost.ChangeActivation(m_transform, () => m_activeSelf = value);
        }

        internal void SetActiveSilently(bool value) { m_activeSelf = value; }

        public bool CompareTag(string tag) => this.tag == tag;

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) {
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType.IsInstanceOfType(m_transform)) return m_transform;
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            Component c = EngineHost.NewComponent(componentType, this);
            m_components.Add(c);
            EngineHost.Sync(c);
            return c;
        }

        // Swaps the Transform for a subclass (RectTransform), keeping its place in the hierarchy.
        Transform ReplaceTransform(Type type) {
            Transform old = m_transform;
            Transform t = (Transform)EngineHost.NewComponent(type, this);
            t.CopyTransformFrom(old);
            m_components[0] = t;
            m_transform = t;
            old.m_destroyed = true;
            return t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            ComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).ToArray();

        // As Unity: the object itself is searched whatever its active state; without includeInactive the children inactive in the
        // hierarchy (all of them when the object is) are skipped.
        IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive) {
            foreach (Transform t in m_transform.SelfAndDescendants()) {
                if (!includeInactive && t != m_transform && !t.m_gameObject.ActiveIgnoringTemplate) continue;
                foreach (Component c in t.m_gameObject.GetComponents(type)) yield return c;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => ComponentsInParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => ComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive) {
            for (Transform t = m_transform; t != null; t = t.m_parent) {
                if (!includeInactive && !t.m_gameObject.ActiveIgnoringTemplate) continue;
                foreach (Component c in t.m_gameObject.GetComponents(type)) yield return c;
            }
        }

        // Messages: calls the named method on every MonoBehaviour of the object (and children for Broadcast).
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = false;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) received |= EngineHost.CallMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            // The options argument is ignored. Each object in the hierarchy gets the message with
            // DontRequireReceiver, so nothing is ever logged when no receiver exists. Unity, by
            // contrast, logs an error under RequireReceiver when no object in the hierarchy has
            // the method.
            foreach (Transform t in m_transform.SelfAndDescendants()) t.m_gameObject.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        // Finding objects in the loaded scenes.
        public static GameObject Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/')) {
                bool rooted = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject go in EngineHost.SceneRoots()) {
                    if (!go.activeInHierarchy || go.name != parts[0]) continue;
                    Transform found = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                if (rooted) return null;
                foreach (GameObject go in EngineHost.SceneObjects()) {
                    if (!go.activeInHierarchy || go.name != parts[0]) continue;
                    Transform found = go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineHost.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag no object carries, including one that is not defined, gives an empty array here.
        /// Unity instead throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        internal override void OnDestroyedByEngine() { base.OnDestroyedByEngine(); }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
