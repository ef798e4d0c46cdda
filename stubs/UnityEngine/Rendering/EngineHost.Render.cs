// The host-facing calls of the rendering part: screen size, and the reset of rendering and physics settings between runs.
namespace UnityEngine {
    public static partial class EngineHost {
        // The window size the app sees (Screen.width/height, and every camera's pixel rectangle).
        public static void SetScreenSize(int width, int height) { Screen.SetResolution(width, height, Screen.fullScreenMode); Screen.ApplyPending(); }

        // Whether a trigger was set on the animator and not reset (no controller consumes triggers here).
        public static bool IsAnimatorTriggerSet(Animator animator, string name) => animator != null && animator.IsTriggerSet(name);

        // Called by Reset: back to the start values (screen, shader globals, render and quality settings, primitives, physics flags).
        static partial void ResetRendering() {
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            Screen.ApplyPending();
            Screen.dpi = 96f;
            Shader.ResetGlobals();
            RenderSettings.ResetAll();
            QualitySettings.ResetAll();
            RenderTexture.active = null;
            GameObject.ResetPrimitives();
            Physics.queriesHitTriggers = true;
            Physics.queriesHitBackfaces = false;
        }
    }
}
