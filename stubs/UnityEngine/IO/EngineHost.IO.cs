// Host-facing part of EngineHost for the IO and Math areas: Reset() clears input, the cursor, the PlayerPrefs cache and reseeds Random.
namespace UnityEngine {
    public static partial class EngineHost {
        static partial void ResetIO() {
            Input.s_keys.Clear();
            Input.s_mousePosition = Vector3.zero;
            Input.s_mouseDelta = Vector2.zero;
            Input.s_mouseDeltaFrame = -1;
            Input.s_scrollDelta = Vector2.zero;
            Input.s_scrollFrame = -1;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.s_texture = null;
            PlayerPrefs.ForgetCache();
            Random.InitState(0);
        }
    }
}
