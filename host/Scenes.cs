// The scene builders: each creates a scene's root objects under the names the code finds them by, with the project's components.
// The project's component types are named as strings and found in the build by reflection, so the host compiles while
// parts of src/ are still left out of the build (a type not in the build is reported once and skipped).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        public const string Boot = "my3DviewerFatClient";
        public static bool VR;   // --vr: the boot scene of the myVRviewer build

        /// <summary>
        /// RegisterResourcePrefabs builds its templates at once, so the first type lookup, with its
        /// one-time scan of the assemblies, happens here rather than when a scene loads.
        /// </summary>
        public static void RegisterAll() {
            EngineHost.RegisterScene(Boot, BuildBoot);
            EngineHost.RegisterScene("my3DplayerGlobal", BuildGlobal);
            EngineHost.RegisterScene("myGenerate", BuildGenerate);
            EngineHost.RegisterScene("my3DplayerPreview", () => BuildPreview(false));
            EngineHost.RegisterScene("my3DplayerPreviewVR", () => BuildPreview(true));
            EngineHost.RegisterScene("my3DplayerExternalViewer", () => BuildExternalViewer(false));
            EngineHost.RegisterScene("my3DplayerExternalViewerVR", () => BuildExternalViewer(true));
            EngineHost.RegisterScene("my3DplayerStepsEditor", () => BuildEditor("StepEditor"));
            EngineHost.RegisterScene("my3DplayerModelViewer", () => BuildEditor("ModelViewer"));
            RegisterResourcePrefabs();
        }

        // The desktop launcher: ControllerFatClientSceneSwitcher reads the deep link and loads the preview or external viewer.
        static void BuildBoot() {
            var go = new GameObject("ControllerFatClientSceneSwitcher");
            var switcher = go.AddComponent<ControllerFatClientSceneSwitcher>();
            // Only in the VR build; otherwise _viewerMode keeps its declared value. It is set
            // before FillUnsetReferences runs on the object.
            if (VR) EngineHost.SetField(switcher, "_viewerMode", "MyVRViewer");
            EngineHost.FillUnsetReferences(go);
        }

        // ---- the pieces every scene has ----

        // The controller first: its Awake sets the mode that everything else reads.
        static Component Controller(string name, string type, string mode) {
            var go = new GameObject(name);
            Component c = Add(go, type);
            // A null mode leaves _mode as declared.
            if (c != null && mode != null) EngineHost.SetField(c, "_mode", mode);
            return c;
        }

        // "View" with the scene's view class, its prefabs as templates, the rest filled with blank objects.
        static Component View(string type, Action<Component> before = null) {
            var go = new GameObject("View", typeof(RectTransform));
            Component view = Add(go, type);
            // before runs ahead of Complete, so the prefab fields it sets are kept, since
            // SetPrefabFields skips a field already set. It does not run when the view type is not
            // found.
            if (view != null) before?.Invoke(view);
            Complete(go);
            return view;
        }

        static GameObject Canvas() {
            var go = new GameObject("Canvas", typeof(RectTransform));
            go.layer = LayerMask.NameToLayer("UI");
            Add(go, "Canvas");
            Add(go, "CanvasScaler");
            return go;
        }

        // Camera.main with what the code gets from it: the gizmos, the highlighting effect, the skybox.
        static GameObject MainCamera(params string[] extra) {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            // A camera looks along +z, so an object at the origin is 5 units in front of it.
            go.transform.position = new Vector3(0, 0, -5);
            Add(go, "Camera");
            Add(go, "AudioListener");
            Add(go, "Skybox");
            Add(go, "TransformGizmo");
            foreach (string t in extra) Add(go, t);
            return go;
        }

        static GameObject EventSystem() {
            var go = new GameObject("EventSystem");
            Add(go, "EventSystem");
            return go;
        }

        static GameObject Light() {
            var go = new GameObject("Directional Light");
            go.transform.rotation = Quaternion.Euler(50, -30, 0);
            Add(go, "Light");
            return go;
        }

        // ---- types by name ----
        static Dictionary<string, Type> s_types;
        /// <summary>
        /// Names already reported, so each one is logged and listed once.
        /// </summary>
        static readonly HashSet<string> s_reported = new HashSet<string>();
        public static readonly List<string> MissingTypes = new List<string>();
        // Where the code reads an abstract type, the concrete one its objects carry.
        static readonly Dictionary<string, string> s_concrete = new Dictionary<string, string> {
            ["TMP_Text"] = "TextMeshProUGUI", ["Renderer"] = "MeshRenderer", ["Graphic"] = "Image", ["Collider"] = "BoxCollider",
            ["RuntimeGizmos.TransformGizmo"] = "TransformGizmo", ["RuntimeGizmos.PersonalizedOldTransformGizmo"] = "PersonalizedOldTransformGizmo",
            ["UnityEngine.UI.CanvasScaler"] = "CanvasScaler",
        };

        public static Type TypeNamed(string name) {
            // Built on the first call and never rebuilt, so a type loaded afterwards is not found.
            if (s_types == null) {
                s_types = new Dictionary<string, Type>();
                // The project's assembly, GameObject's, and the assemblies the project references
                // directly (not their own references).
                Assembly project = typeof(ControllerFatClientSceneSwitcher).Assembly;
                var asms = new List<Assembly> { project, typeof(GameObject).Assembly };
                foreach (AssemblyName an in project.GetReferencedAssemblies()) {
                    try { asms.Add(Assembly.Load(an)); } catch (Exception) { }
                }
                // Distinct, as GameObject's assembly can also be among the project's references.
                foreach (Assembly a in asms.Distinct()) {
                    Type[] types;
                    // With ReflectionTypeLoadException the types that did load are kept; the array
                    // holds null in place of the others.
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types) {
                        // Enums are kept too: RegisterResourcePrefabs reads the names of HelpPage.
                        if (!typeof(Component).IsAssignableFrom(t) && !t.IsEnum) continue;
                        // On a clash of short names the first one wins, so a project type hides a
                        // library type of the same name; the full names still reach both.
                        if (!s_types.ContainsKey(t.Name)) s_types[t.Name] = t;
                        if (t.FullName != null && !s_types.ContainsKey(t.FullName)) s_types[t.FullName] = t;
                    }
                }
            }
            // One mapping step, not chained: "TMP_Text" becomes "TextMeshProUGUI", which is then
            // looked up.
            if (s_concrete.TryGetValue(name, out string concrete)) name = concrete;
            if (s_types.TryGetValue(name, out Type found)) return found;
            if (s_reported.Add(name)) {
                MissingTypes.Add(name);
                Console.Error.WriteLine("host: type " + name + " is not in the build; left out");
            }
            return null;
        }

        // Adds the named component (once); null if its type is not in the build or is abstract.
        public static Component Add(GameObject go, string type) {
            Type t = TypeNamed(type);
            // AddComponent cannot take an abstract type, so that gives null as well.
            if (t == null || t.IsAbstract) return null;
            // GetComponent also matches a subclass, so a derived component already there is
            // returned. A second Add returns the first component and does not run its tweak again.
            Component c = go.GetComponent(t);
            if (c != null) return c;
            c = go.AddComponent(t);
            // Keyed by the short type name; runs only on a newly added component.
            if (s_componentTweaks.TryGetValue(t.Name, out Action<GameObject> tweak)) tweak(go);
            return c;
        }

        // ---- templates ----
        static readonly Dictionary<string, GameObject> s_templates = new Dictionary<string, GameObject>();

        // A prefab template carrying the named components, its prefab fields and serialized references filled.
        public static GameObject Template(string name, params string[] types) {
            GameObject go = EngineHost.NewPrefab(name, typeof(RectTransform));
            List<Type> resolved = types.Select(TypeNamed).Where(t => t != null).ToList();
            // A type is skipped when another listed type derives from it. With ("A", "B") and B
            // deriving from A, only B is added, and it also serves as A. Added by full name so a
            // short-name clash cannot pick another type.
            foreach (Type t in resolved)
                if (!resolved.Any(o => o != t && t.IsAssignableFrom(o))) Add(go, t.FullName);
            // The template's own tweak runs before Complete, so what it adds is completed too.
            if (s_tweaks.TryGetValue(name, out Action<GameObject> tweak)) tweak(go);
            Complete(go);
            // HOST_DUMP set to a template's name prints that template's hierarchy, once completed,
            // to standard error.
            if (Environment.GetEnvironmentVariable("HOST_DUMP") == name) Dump(go.transform, "");
            return go;
        }

        static void Dump(Transform t, string indent) {
            Console.Error.WriteLine(indent + t.name + " [" + string.Join(", ", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
            foreach (Transform child in t) Dump(child, indent + "  ");
        }

        // The template for a (class.field) prefab field, made once.
        static GameObject TemplateFor(string key, string[] types) {
            // A destroyed template compares equal to null and is built again.
            if (s_templates.TryGetValue(key, out GameObject t) && t != null) return t;
            t = Template(key, types);
            s_templates[key] = t;
            return t;
        }

        // For every component of the hierarchy, a few levels deep: the components it gets from its own object,
        // its prefab fields as templates, then blank objects for what is still unset.
        public static void Complete(GameObject root) {
            var done = new HashSet<Component>();
            // Each pass handles the components the previous one created. There are four passes at
            // most, so objects made in the last pass are left as made; the loop stops early once a
            // pass finds nothing new.
            for (int level = 0; level < 4; level++) {
                // Inactive children count too; null entries are left out.
                List<Component> todo = root.GetComponentsInChildren<Component>(true).Where(c => c != null && !done.Contains(c)).ToList();
                if (todo.Count == 0) break;
                foreach (Component c in todo) {
                    done.Add(c);
                    // The base classes are walked too, so an s_self entry for a base class serves
                    // its subclasses.
                    for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        if (s_self.TryGetValue(t.Name, out string[] selfTypes))
                            foreach (string s in selfTypes) Add(c.gameObject, s);
                    // Keyed by the exact type name; it runs here also for components that Add did
                    // not create.
                    if (s_componentTweaks.TryGetValue(c.GetType().Name, out Action<GameObject> tweak)) tweak(c.gameObject);
                }
                // This loop runs only after every component of the pass has its own-object
                // components. Prefab fields and labels are set before FillUnsetReferences and
                // runtime fields are taken back after it. Abstract references, blank-child
                // components and numeric inputs come last, once the children exist.
                foreach (Component c in todo) {
                    // Also skips a component destroyed earlier in this loop by
                    // UnfillRuntimeFields.
                    if (c == null || !(c is MonoBehaviour)) continue;
                    SetPrefabFields(c);
                    LabelLanguageTexts(c);
                    EngineHost.FillUnsetReferences(c, 1);
                    UnfillRuntimeFields(c);
                    FillAbstractReferences(c);
                    EquipBlankChildren(c);
                    SetNumericInputs(c);
                }
            }
        }

        // A serialized LanguageText: a child with its label first, as in the scenes (LanguageText reads the label from its Awake).
        static void LabelLanguageTexts(Component c) {
            // DeclaredOnly, with the walk up the base classes, reaches each class's private fields
            // once. Serialized means public or marked SerializeField.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.FieldType != typeof(LanguageText) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    // Unity's != catches a destroyed object that the is pattern still matches.
                    if (f.GetValue(c) is LanguageText set && set != null) continue;
                    f.SetValue(c, Add(Child(c.gameObject, f.Name, "TextMeshProUGUI"), "LanguageText"));
                }
        }

        static void SetPrefabFields(Component c) {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    // Keys are "DeclaringClass.field", so a base class's entry serves every
                    // subclass.
                    if (f.FieldType != typeof(GameObject) || !s_prefabFields.TryGetValue(t.Name + "." + f.Name, out string[] types)) continue;
                    // A field already set, by a View callback or SetPrefab, is kept.
                    if (f.GetValue(c) is GameObject set && set != null) continue;
                    f.SetValue(c, TemplateFor(t.Name + "." + f.Name, types));
                }
        }

        static void SetNumericInputs(Component c) {
            if (!s_numericInputs.TryGetValue(c.GetType().Name, out string[] fields)) return;
            foreach (string f in fields) {
                object input = EngineHost.GetField(c, f);
                // Called through reflection; a component without SetTextWithoutNotify(string) is
                // left as is. That method sets the text without raising the input's change event.
                if (input is Component comp && comp != null) input.GetType().GetMethod("SetTextWithoutNotify", new[] { typeof(string) })?.Invoke(input, new object[] { "0" });
            }
        }

        // Fields the code sets itself at run time (a blank live component there would run beside the real one).
        static void UnfillRuntimeFields(Component c) {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!s_runtimeFields.Contains(t.Name + "." + f.Name) || !(f.GetValue(c) is Component blank) || blank == null) continue;
                    // Only a blank made by the fill, one named after the field and a direct child,
                    // is removed. Any other reference is kept.
                    if (blank.gameObject.name != f.Name || blank.transform.parent != c.transform) continue;
                    // DestroyImmediate, so the rest of this pass and the next
                    // GetComponentsInChildren no longer see it; Destroy would wait until the end
                    // of the frame.
                    UnityEngine.Object.DestroyImmediate(blank.gameObject);
                    f.SetValue(c, null);
                }
        }

        // Serialized references of an abstract type (TMP_Text, Graphic, Renderer...), which the stand-in leaves unset:
        // a blank child carrying the concrete type the scene's object would have.
        static void FillAbstractReferences(Component c) {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!f.FieldType.IsAbstract || !typeof(Component).IsAssignableFrom(f.FieldType) || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetValue(c) is Component set && set != null) continue;
                    // The field type's name goes through s_concrete, so TMP_Text gives
                    // TextMeshProUGUI. Without a mapping the abstract type itself is found and
                    // skipped below.
                    Type concrete = TypeNamed(f.FieldType.Name);
                    if (concrete == null || concrete.IsAbstract || !f.FieldType.IsAssignableFrom(concrete)) continue;
                    // The child gets the same transform type as its parent: a RectTransform under
                    // UI, a Transform otherwise. It takes the field's name, which
                    // UnfillRuntimeFields and EquipBlankChildren go by.
                    var go = new GameObject(f.Name, c.transform.GetType());
                    // false keeps the local values, so the child sits at its parent's origin.
                    go.transform.SetParent(c.transform, false);
                    f.SetValue(c, go.AddComponent(concrete));
                }
        }

        // The blank children made for serialized references get the components the code reads from them.
        static void EquipBlankChildren(Component c) {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!s_childFields.TryGetValue(t.Name + "." + f.Name, out string[] types)) continue;
                    GameObject go = f.GetValue(c) is GameObject g ? g : (f.GetValue(c) as Component)?.gameObject;
                    // Only the blank children made by the fill; any other object is left alone.
                    if (go == null || go.name != f.Name || go.transform.parent != c.transform) continue;
                    foreach (string type in types) Add(go, type);
                }
        }

        // Sets a prefab field of a component to a template carrying the named components (before Complete).
        static void SetPrefab(Component c, string field, params string[] types) {
            // The key adds the type list, as in "Class.field:A,B". Two calls on one field with
            // different lists get separate templates, and neither shares the "Class.field"
            // template of SetPrefabFields. A null component, as View returns when its type is not
            // found, is skipped.
            if (c != null) EngineHost.SetField(c, field, TemplateFor(c.GetType().Name + "." + field + ":" + string.Join(",", types), types));
        }

        // ---- prefabs loaded by Resources path ----
        static void RegisterResourcePrefabs() {
            // Each path must equal, letter for letter, the string the code loads it by.
            EngineHost.RegisterPrefab("Interface/Prefabs/Common/Ruler", Template3D("Ruler", "RulerPreview"));
            EngineHost.RegisterPrefab("Interface/Prefabs/Common/RulerFoatingLineCanvas", Template("RulerFoatingLineCanvas", "Canvas", "RulerFacingFloatingPanel"));
            EngineHost.RegisterPrefab("Interface/Prefabs/Common/Annotation", Template3D("Annotation", "AnnotationAnimation"));
            EngineHost.RegisterPrefab("Interface/Prefabs/Preview/AccessWriteNotAvailableMessage", Template("AccessWriteNotAvailableMessage", "Canvas"));
            EngineHost.RegisterPrefab("Interface/Prefabs/Common/Help/HelpPopupEnd", Template("HelpPopupEnd", "HelpPageView"));
            Type pages = TypeNamed("HelpPage");
            // Without HelpPage no help popup is registered. Each name N gives "HelpN" with its
            // first page "HelpNPage1" as a child.
            if (pages != null)
                foreach (string page in Enum.GetNames(pages)) {
                    GameObject help = Template("Help" + page, "HelpPopupView");
                    GameObject first = Template("Help" + page + "Page1", "HelpPageView");
                    // Attached after both are built, so each was completed alone and the popup's
                    // Complete never saw the page.
                    first.transform.SetParent(help.transform, false);
                    EngineHost.RegisterPrefab("Interface/Prefabs/Common/Help/Help" + page, help);
                }
            EngineHost.RegisterPrefab("Interface/Prefabs/VR/Laser", Template3D("Laser", "LineRenderer", "LaserPointerMy3dPlayer"));
            EngineHost.RegisterPrefab("Interface/Prefabs/VR/VRCompleteAvatar", Template3D("VRCompleteAvatar", "VRManager", "VRGazePointer"));
        }

        // A 3D template: a plain Transform rather than a RectTransform.
        static GameObject Template3D(string name, params string[] types) {
            // No RectTransform here. Types are added in the given order, without the base-class
            // skipping that Template does.
            GameObject go = EngineHost.NewPrefab(name);
            foreach (string t in types) Add(go, t);
            if (s_tweaks.TryGetValue(name, out Action<GameObject> tweak)) tweak(go);
            Complete(go);
            return go;
        }
    }
}
