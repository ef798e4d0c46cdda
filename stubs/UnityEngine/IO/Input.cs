// Stand-in for Unity's Input: keys, mouse buttons, mouse position and wheel, read from the state the host sets (EngineHost.Input.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static partial class Input {
        // A key or button: held now, and the frames at which it last went down and up ("Down"/"Up" are true during that frame only).
        internal struct KeyState {
            public bool held;
            public int downFrame;
            public int upFrame;
        }

        internal static readonly Dictionary<KeyCode, KeyState> s_keys = new Dictionary<KeyCode, KeyState>();
        internal static Vector3 s_mousePosition;
        internal static Vector2 s_mouseDelta;
        internal static int s_mouseDeltaFrame = -1;
        internal static Vector2 s_scrollDelta;
        internal static int s_scrollFrame = -1;

        static KeyState State(KeyCode key) => s_keys.TryGetValue(key, out KeyState s) ? s : new KeyState { downFrame = -1, upFrame = -1 };

        public static bool GetKey(KeyCode key) => State(key).held;
        public static bool GetKeyDown(KeyCode key) => State(key).downFrame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => State(key).upFrame == Time.frameCount;
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        public static Vector3 mousePosition => s_mousePosition;
        public static Vector2 mouseScrollDelta => s_scrollFrame == Time.frameCount ? s_scrollDelta : Vector2.zero;

        // Unity's default axes: mouse movement in pixels and wheel notches, times their sensitivity 0.1.
        public static float GetAxis(string axisName) {
            switch (axisName) {
                case "Mouse X": return s_mouseDeltaFrame == Time.frameCount ? s_mouseDelta.x * 0.1f : 0f;
                case "Mouse Y": return s_mouseDeltaFrame == Time.frameCount ? s_mouseDelta.y * 0.1f : 0f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
                // Only these three axes exist here; axes that Unity's default Input Manager also
                // defines, such as Horizontal, Vertical, Fire1 and Jump, throw an
                // ArgumentException here instead of giving a value.
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static KeyCode MouseKey(int button) {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index " + button);
            return KeyCode.Mouse0 + button;
        }

        // Unity's key names ("a", "1", "left shift", "[1]", "f1", ...).
        internal static KeyCode KeyFromName(string name) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            string n = name.ToLowerInvariant();
            if (n.Length == 1) {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            }
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
            if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            switch (n) {
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
                case "return": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "delete": return KeyCode.Delete;
                case "enter": return KeyCode.KeypadEnter;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "right": return KeyCode.RightArrow;
                case "left": return KeyCode.LeftArrow;
                case "insert": return KeyCode.Insert;
                case "home": return KeyCode.Home;
                case "end": return KeyCode.End;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "right shift": return KeyCode.RightShift;
                case "left shift": return KeyCode.LeftShift;
                case "right ctrl": return KeyCode.RightControl;
                case "left ctrl": return KeyCode.LeftControl;
                case "right alt": return KeyCode.RightAlt;
                case "left alt": return KeyCode.LeftAlt;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
            }
            // Names that the checks above don't match, such as "[+]" on the keypad or "left cmd",
            // throw here, though Unity accepts them.
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    // Stand-in for Unity's Cursor: the state is kept, nothing is drawn.
    public static partial class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D s_texture;
        internal static Vector2 s_hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) {
            s_texture = texture;
            s_hotspot = hotspot;
        }
    }
}
