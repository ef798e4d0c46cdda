// External viewer: camera navigation with the mouse (SolidWorks controls, the default) and the keys, on the sample cube
// (published in millimetres: 100 wide, at the origin).
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    public class NavigationTests : IClassFixture<Servers> {
        readonly Servers _s;
        public NavigationTests(Servers s) { _s = s; }
        bool Open() => Play.Viewer(id: Play.PublishMillimetreCube(_s));

        static Transform Cam => Camera.main.transform;
        static Vector3 Target => CameraManager.Instance.GetTgtPos();
        static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
        /// <summary>
        /// A tenth of the screen in from the corner; a drag started on the cube could act on the
        /// part instead of the view.
        /// </summary>
        static Vector2 Beside => new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);   // off the model

        static void Hold(int frames, params KeyCode[] keys) {
            foreach (KeyCode k in keys) EngineHost.PressKey(k);
            EngineHost.RunFrames(frames);
            foreach (KeyCode k in keys) EngineHost.ReleaseKey(k);
            // After the release, 60 more frames let the motion ease out before the test reads the
            // camera.
            EngineHost.RunFrames(60);
        }

        [Fact]
        public void MouseOrbitsPansRollsFocusesAndZooms() {
            Assert.True(Open());
            float distance = Cam.position.magnitude;
            Vector3 forward = Cam.forward;
            Play.Drag(Beside, Beside + new Vector2(100, 0));   // left drag: orbit around the model
            EngineHost.RunFrames(60);
            Assert.True(Vector3.Angle(forward, Cam.forward) > 10);
            // The target sits at the origin here, so an orbit keeps the camera's distance from the
            // origin; the 0 means equal after rounding to a whole millimetre.
            Assert.Equal(distance, Cam.position.magnitude, 0);

            forward = Cam.forward;
            float cubeX = OnScreen(Vector3.zero).x;
            Play.Drag(Beside, Beside + new Vector2(100, 0), 0, KeyCode.LeftControl);   // Ctrl + left drag: pan, the model follows the mouse
            EngineHost.RunFrames(60);
            // The cube's centre has to move at least 10 pixels the way of the drag, while the view
            // direction holds within 0.1 degree.
            Assert.True(OnScreen(Vector3.zero).x > cubeX + 10);
            Assert.True(Vector3.Angle(forward, Cam.forward) < 0.1f);

            Vector3 up = Cam.up;
            Vector2 centre = OnScreen(Vector3.zero);
            Play.Drag(centre, centre + new Vector2(100, 0), 0, KeyCode.LeftAlt);   // Alt + left drag: roll around the view axis
            EngineHost.RunFrames(60);
            Assert.True(Vector3.Angle(up, Cam.up) > 5);
            // A roll turns the camera's up by more than 5 degrees but leaves the view axis within
            // 1 degree.
            Assert.True(Vector3.Angle(forward, Cam.forward) < 1);

            Play.ClickOn(Vector3.zero, 2, KeyCode.LeftAlt);   // Alt + middle click on the part: centred on it
            EngineHost.RunFrames(60);
            Assert.True(Target.magnitude < 0.1f);

            Vector3 before = Cam.position;
            forward = Cam.forward;
            centre = OnScreen(Vector3.zero);
            Play.Drag(centre, centre + new Vector2(0, 20), 2);   // middle drag upwards: towards the pointed place
            EngineHost.RunFrames(60);
            // A positive offset along the old forward means the camera came closer; the direction
            // is unchanged, so this is a zoom, not a turn.
            Assert.True(Vector3.Dot(Cam.position - before, forward) > 1);
            Assert.True(Vector3.Angle(forward, Cam.forward) < 0.1f);
        }

        [Fact]
        public void HeaderPanAndZoomToolsPutTheirMoveOnTheLeftDrag() {
            Assert.True(Open());
            var header = Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer");
            header.OnClickGenericToggle(2);   // pan: a left drag moves the view, the model follows the mouse
            Vector3 forward = Cam.forward;
            float cubeX = OnScreen(Vector3.zero).x;
            Play.Drag(Beside, Beside + new Vector2(100, 0));
            EngineHost.RunFrames(60);
            Assert.True(OnScreen(Vector3.zero).x > cubeX + 10);
            Assert.True(Vector3.Angle(forward, Cam.forward) < 0.1f);

            // Forward was read before the pan and the pan kept it, so it still serves as the
            // zoom's direction.
            header.OnClickGenericToggle(4);   // zoom: a left drag upwards comes closer
            Vector3 before = Cam.position;
            Vector2 centre = OnScreen(Vector3.zero);
            Play.Drag(centre, centre + new Vector2(0, 20));
            EngineHost.RunFrames(60);
            Assert.True(Vector3.Dot(Cam.position - before, forward) > 1);
            Assert.True(Vector3.Angle(forward, Cam.forward) < 0.1f);
        }

        // The cube published off the origin (200 across, 100 up): a side view centres on it, not between it and the origin.
        [Fact]
        public void SideViewCentresOnAModelOffTheOrigin() {
            Assert.True(Play.Viewer(id: Play.PublishMillimetreCube(_s, 200, 100)));
            // The bounds centre of the cube's renderer, the point the side view has to aim at.
            Vector3 centre = ModelScene3D.GetAllGameObjectFromModel()[0].GetComponent<Renderer>().bounds.center;
            Play.Key(KeyCode.Alpha1);
            EngineHost.RunFrames(40);
            Assert.True(Vector3.Distance(centre, Target) < 0.1f, centre + " expected, " + Target);
        }

        [Fact]
        public void KeysMoveTheCameraAndShowTheTenSideViewsWithTheAxisGizmo() {
            Assert.True(Open());
            Vector3 target = Target;
            // Forward flattened onto the ground plane: Shift + Z has to move the target along it
            // with no height change.
            Vector3 ahead = new Vector3(Cam.forward.x, 0, Cam.forward.z);
            Hold(20, KeyCode.LeftShift, KeyCode.Z);   // Shift + Z: forwards, level
            Assert.True(Vector3.Dot(Target - target, ahead) > 1);
            Assert.Equal(target.y, Target.y, 3);

            target = Target;
            Vector3 up = Cam.up;
            Hold(20, KeyCode.LeftControl, KeyCode.UpArrow);   // Ctrl + arrow: moves up
            Assert.True(Vector3.Dot(Target - target, up) > 1);

            target = Target;
            Vector3 forward = Cam.forward;
            Hold(20, KeyCode.LeftArrow);   // arrow: turns around the target
            Assert.True(Vector3.Angle(forward, Cam.forward) > 5);
            // Turning around the target leaves the target itself exactly where it was.
            Assert.Equal(target, Target);

            // keys 1 to 0: front, back, the sides, top, bottom, the four diagonals and the isometric view, each on the model's centre
            var views = new (KeyCode key, Vector3 angles)[] {
                (KeyCode.Alpha1, new Vector3(0, 0, 0)), (KeyCode.Alpha2, new Vector3(0, 180, 0)), (KeyCode.Alpha3, new Vector3(0, -90, 0)),
                (KeyCode.Alpha4, new Vector3(0, 90, 0)), (KeyCode.Alpha5, new Vector3(90, 0, 0)), (KeyCode.Alpha6, new Vector3(-90, 0, 0)),
                (KeyCode.Alpha7, new Vector3(0, -45, 0)), (KeyCode.Alpha8, new Vector3(0, 45, 0)), (KeyCode.Alpha9, new Vector3(0, -135, 0)),
                (KeyCode.Alpha0, new Vector3(30, 135, 0)) };
            Transform gizmo = Object.FindObjectOfType<GizmoOrthonormalCoordinateSystemExternalViewer>().transform;
            foreach (var (key, angles) in views) {
                Play.Key(key);
                EngineHost.RunFrames(40);
                // Each view key aims the camera along its Euler angles applied to world forward;
                // isometric (30, 135, 0) looks down 30 degrees.
                Assert.True(Vector3.Angle(Quaternion.Euler(angles) * Vector3.forward, Cam.forward) < 0.5f, key.ToString());
                Assert.True(Target.magnitude < 0.1f, key.ToString());
                // The axis gizmo shows each view's angles with a quarter turn added about Z; front
                // (0, 0, 0) gives (0, 0, 90).
                Assert.True(Quaternion.Angle(Quaternion.Euler(angles + new Vector3(0, 0, 90)), gizmo.rotation) < 0.5f, key.ToString());
            }
        }

        [Fact]
        public void RightDragSelectsThePartsItCrossesAndBetterZoomAndRectangleZoomComeCloser() {
            Assert.True(Open());
            Vector2 centre = OnScreen(Vector3.zero), corner = new Vector2(50, 50);
            // Dragged from the upper right to the lower left of the cube's centre, 100 pixels
            // across: right to left takes the parts the rectangle crosses, here the single cube.
            Play.Drag(centre + corner, centre - corner, 1);   // right drag leftwards: the parts the rectangle crosses
            Assert.Single(ControlerExternalViewer.Instance.GetSelectionList());

            float Distance() => Vector3.Distance(Cam.position, Vector3.zero);
            EngineHost.SetMousePosition(OnScreen(Vector3.zero));
            // Scrolling away first, so the fitted view afterwards is nearer than the zoomed-out
            // one.
            EngineHost.ScrollMouse(3);
            EngineHost.RunFrames(30);
            float away = Distance();
            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickOnBetterZoom();
            EngineHost.RunFrames(60);
            float fitted = Distance();
            Assert.True(fitted < away);

            Vector2 middle = OnScreen(Target), half = new Vector2(100, 100);
            // A 200 by 200 pixel rectangle around the target: its zoom has to land nearer than the
            // fitted view.
            Play.Drag(middle - half, middle + half, 1, KeyCode.LeftAlt);   // Alt + right drag: zoom on the rectangle
            EngineHost.RunFrames(60);
            Assert.True(Distance() < fitted);
        }
    }
}
