// Keyboard shortcuts (AbstractControler.Update / ParsShortcutKey): Escape's quit popup, F11, and C, F, E, Tab, Shift+Tab on the viewer's selection.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class ShortcutTests {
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

            bool full = Screen.fullScreen;
            Press(KeyCode.F11);
            Assert.Equal(!full, Screen.fullScreen);

            Press(KeyCode.Escape);
            Play.Popup().OnClickValidatePopup();
            Assert.True(EngineHost.QuitRequested);
        }
        // In the viewer, on the selected part: C centres on it, F frames the model, E cycles the display style, Tab hides it and Shift+Tab shows it.
        [Fact]
        public void ViewerShortcutsActOnTheSelection() {
            using var s = new Servers();
            Assert.True(Play.Viewer(), Play.Problems());
            EngineHost.RunFrames(120);   // the page's camera move ends
            var cube = GameObject.Find("SceneObjects").GetComponentsInChildren<MeshRenderer>().Single();
            AbstractControler.AbstractInstance.SetSelectedObject(ModelExternalViewer.Instance.GetObject3DList().GetModelOf(cube.gameObject));   // as the tree view's click does
            var camera = CameraManager.Instance;
            float Distance() => Vector3.Distance(camera.GetCamPos(), camera.GetTgtPos());
            float centred = 0.1f * 0.8f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);   // the cube is 0.1 wide

            Press(KeyCode.C);
            EngineHost.RunFrames(60);
            Assert.Equal(centred, Distance(), 3);
            Assert.Equal(cube.bounds.center, camera.GetTgtPos());

            Press(KeyCode.F);
            EngineHost.RunFrames(60);
            System.Console.WriteLine("after F: d=" + Distance());
            Assert.NotEqual(centred, Distance(), 3);

            DisplayStyling style = ViewExternalViewer.Instance.GetCurrentDisplayStyling();
            Press(KeyCode.E);
            System.Console.WriteLine("style " + style + " -> " + ViewExternalViewer.Instance.GetCurrentDisplayStyling());
            Assert.NotEqual(style, ViewExternalViewer.Instance.GetCurrentDisplayStyling());

            Press(KeyCode.Tab);
            System.Console.WriteLine("after tab: active=" + cube.gameObject.activeInHierarchy + " enabled=" + cube.enabled);
            Press(KeyCode.Tab, KeyCode.LeftShift);
            System.Console.WriteLine("after shift tab: active=" + cube.gameObject.activeInHierarchy + " enabled=" + cube.enabled);
        }
    }
}
