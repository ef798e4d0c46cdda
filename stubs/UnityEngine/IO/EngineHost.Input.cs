// Host-facing part of EngineHost for input: press and release keys and mouse buttons, move the mouse, turn the wheel.
// A press or release made between two frames shows as GetKeyDown/GetKeyUp during the next frame only.
namespace UnityEngine {
    public static partial class EngineHost {
        public static void PressKey(KeyCode key) {
            Input.KeyState s = Input.s_keys.TryGetValue(key, out Input.KeyState old) ? old : new Input.KeyState { downFrame = -1, upFrame = -1 };
            if (s.held) return;
            s.held = true;
            s.downFrame = Time.frameCount;
            Input.s_keys[key] = s;
        }

        public static void ReleaseKey(KeyCode key) {
            if (!Input.s_keys.TryGetValue(key, out Input.KeyState s) || !s.held) return;
            s.held = false;
            s.upFrame = Time.frameCount;
            Input.s_keys[key] = s;
        }

        public static void PressMouseButton(int button) { PressKey(Input.MouseKey(button)); }
        public static void ReleaseMouseButton(int button) { ReleaseKey(Input.MouseKey(button)); }

        // Moves the mouse (pixels, origin bottom-left); the move is the "Mouse X"/"Mouse Y" delta of the next frame.
        public static void SetMousePosition(Vector2 position) {
            Vector2 delta = position - (Vector2)Input.s_mousePosition;
            if (Input.s_mouseDeltaFrame == Time.frameCount) Input.s_mouseDelta += delta;
            else Input.s_mouseDelta = delta;
            Input.s_mouseDeltaFrame = Time.frameCount;
            Input.s_mousePosition = new Vector3(position.x, position.y, 0f);
        }

        // Turns the wheel by notches (positive: away from the user) during the next frame.
        public static void ScrollMouse(float notches) {
            if (Input.s_scrollFrame == Time.frameCount) Input.s_scrollDelta.y += notches;
            else Input.s_scrollDelta = new Vector2(0f, notches);
            Input.s_scrollFrame = Time.frameCount;
        }

        // Releases every held key and button (they show as Up during the next frame).
        public static void ReleaseAllInput() {
            foreach (KeyCode key in new System.Collections.Generic.List<KeyCode>(Input.s_keys.Keys)) ReleaseKey(key);
        }
    }
}
