// Keyboard shortcuts (AbstractControler.Update / ParsShortcutKey): Escape's quit popup, F11, and C, F, E, Tab, Shift+Tab on the selection.
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class ShortcutTests {
        /// <summary>
        /// The held key goes down first and up last, so it is down during the frame the main key is
        /// seen. One frame pressed and one frame released give Update both a down and an up.
        /// </summary>
        static void Press(KeyCode key, KeyCode held = KeyCode.None) {
            if (held != KeyCode.None) EngineHost.PressKey(held);
            EngineHost.PressKey(key);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(key);
            if (held != KeyCode.None) EngineHost.ReleaseKey(held);
            EngineHost.RunFrames(1);
        }

        [Fact]
        public void EscapeAsksBeforeQuittingAndF11SwitchesFullScreen() {
            Play.GlobalScene();
            Play.Until(() => Play.Idle);
            Press(KeyCode.Escape);
            Assert.Equal("INTERNALM3PSYSAZA_QuitMessagemy3Dviewer", Play.ShownPopupMessageId());
            Play.Popup().OnClickCancelPopup();
            Assert.Null(Play.Popup());
            Assert.False(EngineHost.QuitRequested);

            // The check compares with the state before the press, so it holds whichever mode the
            // screen starts in.
            bool full = Screen.fullScreen;
            Press(KeyCode.F11);
            Assert.Equal(!full, Screen.fullScreen);

            Press(KeyCode.Escape);
            Play.Popup().OnClickValidatePopup();
            Assert.True(EngineHost.QuitRequested);
        }
        // In the step editor, on the part selected in the tree: C centres on it, F brings the whole model into view, E shows or hides the edges,
        // Tab hides the part and Shift+Tab shows it again.
        [Fact]
        public void EditorShortcutsActOnTheSelection() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.ClickNode(Play.Cube);
            var shown = Play.Cube.GetComponent<Renderer>();
            var camera = CameraManager.Instance;
            float Distance() => Vector3.Distance(camera.GetCamPos(), camera.GetTgtPos());
            // The expected distance for a 0.1-wide cube. With a 60° field of view: 0.08 / tan 30°
            // ≈ 0.08 / 0.577 ≈ 0.139.
            float centred = 0.1f * 0.8f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);   // the cube is 0.1 wide

            Press(KeyCode.C);
            // Forty frames let the camera's move to the part finish.
            EngineHost.RunFrames(40);
            Assert.Equal(centred, Distance(), 3);
            Assert.Equal(Play.Cube.GetComponent<Renderer>().bounds.center, camera.GetTgtPos());

            Press(KeyCode.F);
            EngineHost.RunFrames(40);
            Bounds model = shown.bounds;   // framed: every corner within the camera's view (to its hundredth)
            for (int corner = 0; corner < 8; corner++) {
                // The corner index's bits 0, 1 and 2 pick x, y and z, and ×2−1 maps each bit to −1
                // or +1. For example, corner 5 = (1,0,1) gives (+x, −y, +z).
                Vector3 p = Camera.main.WorldToViewportPoint(model.center + Vector3.Scale(model.extents, new Vector3(corner & 1, corner >> 1 & 1, corner >> 2) * 2 - Vector3.one));
                // z > 0 puts the corner in front of the camera; the 0.51 bound lets a corner sit
                // up to a hundredth past the edge of the view.
                Assert.True(p.z > 0 && Mathf.Abs(p.x - 0.5f) <= 0.51f && Mathf.Abs(p.y - 0.5f) <= 0.51f, "corner " + corner + " at " + p);
            }

            bool edges = My3DplayerManager.Instance.ShowEdge;
            Press(KeyCode.E);
            Assert.Equal(!edges, My3DplayerManager.Instance.ShowEdge);

            Press(KeyCode.Tab);
            Assert.False(shown.enabled);
            // Shift is held around Tab, which turns hiding into showing.
            Press(KeyCode.Tab, KeyCode.LeftShift);
            Assert.True(shown.enabled);
        }

        // In the external viewer, E steps through the render styles: from shaded to edges only, shaded with edges, and back.
        [Fact]
        public void EInTheExternalViewerStepsThroughTheRenderStyles() {
            using var s = new Servers();
            Assert.True(Play.Viewer(), Play.Problems());
            var cube = GameObject.Find("Cube").GetComponent<MeshRenderer>();
            Assert.True(cube.enabled && !My3DplayerManager.Instance.ShowEdge);
            // The three presses go through the full cycle and end where they started.
            Press(KeyCode.E);
            Assert.True(!cube.enabled && My3DplayerManager.Instance.ShowEdge);
            Press(KeyCode.E);
            Assert.True(cube.enabled && My3DplayerManager.Instance.ShowEdge);
            Press(KeyCode.E);
            Assert.True(cube.enabled && !My3DplayerManager.Instance.ShowEdge);
        }
    }
}
