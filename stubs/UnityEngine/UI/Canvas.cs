// Stand-in for Unity's Canvas (render mode, sorting, scale; a root screen-space canvas spans the screen) and CanvasGroup.
namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    // A MonoBehaviour here (Unity's is a Behaviour) so that it can place itself over the screen when enabled and each frame.
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : MonoBehaviour {
        private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        private float _scaleFactor = 1f;

        public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; Drive(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public float scaleFactor { get { return _scaleFactor; } set { _scaleFactor = value > 0f ? value : 1f; Drive(); } }

        public bool isRootCanvas {
            get {
                for (Transform t = transform.parent; t != null; t = t.parent) {
                    if (t.GetComponent<Canvas>() != null) return false;
                }
                return true;
            }
        }

        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases() { }

        // As in Unity, a root overlay canvas sits at the screen's centre, scaled by its scale factor: world units are screen pixels.
        private void Drive() {
            if (!isActiveAndEnabled || _renderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas) return;
            transform.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            transform.localRotation = Quaternion.identity;
            transform.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
        }
        private void OnEnable() { Drive(); }
        private void Update() {
            Drive();
            RectTransform rt = transform as RectTransform;
            if (rt != null && isRootCanvas) { rt.Sync(); rt.SyncDescendants(); }
        }

        // A root canvas in screen space is as big as the screen (divided by its scale factor).
        internal static bool ScreenSizeOf(RectTransform rt, out Vector2 size) {
            size = Vector2.zero;
            Canvas c = rt.GetComponent<Canvas>();
            if (c == null || c.renderMode == RenderMode.WorldSpace || !c.isRootCanvas) return false;
            size = new Vector2(Screen.width, Screen.height) / c.scaleFactor;
            return true;
        }
    }

    public partial class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Whether the CanvasGroups on the object and its parents allow interaction (Selectable.IsInteractable).
        internal static bool AllowsInteraction(Transform t) {
            for (; t != null; t = t.parent) {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }
}
