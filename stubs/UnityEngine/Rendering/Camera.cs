// Stand-in for Unity's Camera: real perspective/orthographic projections from the transform, field of view and Screen size (screen origin bottom-left, z = distance along forward); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        // The viewport rectangle, normalised (0..1) on the screen or target texture.
        Rect m_rect = new Rect(0f, 0f, 1f, 1f);
        public Rect rect {
            get { return m_rect; }
            set {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin), x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                m_rect = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
            }
        }
        Vector2 TargetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        public Rect pixelRect {
            get { Vector2 s = TargetSize; return new Rect(m_rect.x * s.x, m_rect.y * s.y, m_rect.width * s.x, m_rect.height * s.y); }
            set { Vector2 s = TargetSize; rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
        }
        public int pixelWidth => (int)Math.Round(pixelRect.width);
        public int pixelHeight => (int)Math.Round(pixelRect.height);
        /// <summary>
        /// No dynamic resolution scaling happens here, so these equal pixelWidth and pixelHeight,
        /// while Unity applies the scale.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        float? m_aspect;
        public float aspect {
            get {
                if (m_aspect.HasValue) return m_aspect.Value;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_aspect = value; }
        }

        // Matrices: OpenGL convention, camera space looks down -z.
        Matrix4x4? m_projection, m_worldToCamera;
        public Matrix4x4 projectionMatrix {
            get {
                if (m_projection.HasValue) return m_projection.Value;
                if (orthographic) {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_projection = value; }
        }
        public Matrix4x4 worldToCameraMatrix {
            get {
                if (m_worldToCamera.HasValue) return m_worldToCamera.Value;
                Transform t = transform;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
            }
            set { m_worldToCamera = value; }
        }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        // ---- projections ----
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 c = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            float w = clip.w == 0f ? 1e-20f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -c.z);
        }
        /// <summary>
        /// The eye is ignored here and in the other eye overloads, while Unity uses that eye's
        /// stereo matrices when stereo rendering is on.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToViewportPoint(position);
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);

        public Vector3 ViewportToScreenPoint(Vector3 position) {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        // The camera-space line through a viewport point, from the near to the far plane.
        void ViewportLine(Vector3 vp, out Vector3 nearC, out Vector3 farC) {
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = vp.x * 2f - 1f, y = vp.y * 2f - 1f;
            nearC = Unproject(inv, new Vector4(x, y, -1f, 1f));
            farC = Unproject(inv, new Vector4(x, y, 1f, 1f));
        }
        static Vector3 Unproject(Matrix4x4 inv, Vector4 ndc) {
            Vector4 p = inv * ndc;
            float w = p.w == 0f ? 1e-20f : p.w;
            return new Vector3(p.x / w, p.y / w, p.z / w);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            ViewportLine(position, out Vector3 n, out Vector3 f);
            float dz = f.z - n.z;
            float s = dz != 0f ? (-position.z - n.z) / dz : 0f;
            Vector3 c = n + (f - n) * s;
            return cameraToWorldMatrix.MultiplyPoint(c);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ViewportToWorldPoint(position);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ScreenToWorldPoint(position);

        public Ray ViewportPointToRay(Vector3 position) {
            ViewportLine(position, out Vector3 n, out Vector3 f);
            Matrix4x4 c2w = cameraToWorldMatrix;
            Vector3 wn = c2w.MultiplyPoint(n), wf = c2w.MultiplyPoint(f);
            return new Ray(wn, wf - wn);
        }
        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye) => ViewportPointToRay(position);
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye) => ScreenPointToRay(position);

        // Corners of the viewport area at distance z, in camera local space (bottom-left, top-left, top-right, bottom-right).
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners) {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners minimum size is 4");
            Vector2[] vp = { new Vector2(viewport.xMin, viewport.yMin), new Vector2(viewport.xMin, viewport.yMax), new Vector2(viewport.xMax, viewport.yMax), new Vector2(viewport.xMax, viewport.yMin) };
            for (int i = 0; i < 4; i++) {
                ViewportLine(vp[i], out Vector3 n, out Vector3 f);
                float dz = f.z - n.z;
                float s = dz != 0f ? (-z - n.z) / dz : 0f;
                Vector3 c = n + (f - n) * s;
                outCorners[i] = new Vector3(c.x, c.y, -c.z);
            }
        }

        // ---- rendering: nothing is drawn ----
        Shader m_replacementShader;
        string m_replacementTag;
        public void SetReplacementShader(Shader shader, string replacementTag) { m_replacementShader = shader; m_replacementTag = replacementTag; }
        public void ResetReplacementShader() { m_replacementShader = null; m_replacementTag = null; }
        /// <summary>
        /// Does nothing here, while Unity's Render draws the camera's view into its target; the
        /// replacement shader is only stored.
        /// </summary>
        public void Render() { }

        // ---- lookups ----
        static IEnumerable<Camera> Enabled() {
            foreach (GameObject go in EngineHost.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (c is Camera cam && !cam.m_destroyed && cam.enabled) yield return cam;
            }
        }
        // The first enabled camera tagged MainCamera.
        public static Camera main => Enabled().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
    }

    public static partial class GeometryUtility {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) { CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes); }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public partial struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    // The window; the host sets its size (EngineHost.SetScreenSize), the app may change it with SetResolution.
    public static partial class Screen {
        internal static int s_width = 1920, s_height = 1080;
        internal static Resolution s_display = new Resolution { width = 1920, height = 1080 };
        static FullScreenMode s_mode = FullScreenMode.Windowed;

        public static int width => s_width;
        public static int height => s_height;
        /// <summary>
        /// Stays at 96 unless the host sets it, while Unity reports the display's DPI, or 0 when it
        /// cannot be determined.
        /// </summary>
        public static float dpi { get; internal set; } = 96f;
        public static Resolution currentResolution => s_display;
        // The display's modes, smallest first, the display's own last.
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 }, s_display }
            .Where(r => r.width <= s_display.width && r.height <= s_display.height).Distinct().ToArray();
        // As in Unity, a change of size or full-screen mode takes effect when the current frame ends.
        static (int width, int height, FullScreenMode mode)? s_pending;
        static (int width, int height, FullScreenMode mode) Next => s_pending ?? (s_width, s_height, s_mode);
        internal static void ApplyPending() {
            if (s_pending.HasValue) (s_width, s_height, s_mode) = s_pending.Value;
            s_pending = null;
        }

        public static bool fullScreen {
            get { return s_mode != FullScreenMode.Windowed; }
            set { s_pending = (Next.width, Next.height, value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
        }
        public static FullScreenMode fullScreenMode { get { return s_mode; } set { s_pending = (Next.width, Next.height, value); } }

        public static void SetResolution(int width, int height, bool fullscreen) {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            if (width <= 0 || height <= 0) return;
            s_pending = (width, height, fullscreenMode);
        }
    }
}
