// Moving in VR on a sequence's 3D scene: laser teleport, teleport to the POI zone, walk and fly with the thumbstick, the elevator, the VR options.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Button = AbstractVRController.ButtonTypes;

namespace Program.Tests.VR {
    /// <summary>
    /// Through IClassFixture, xUnit creates one Servers for all tests of this class and disposes it
    /// after the last one. Each test still loads the VR scene and a sequence anew.
    /// </summary>
    public class MoveTests : IClassFixture<Servers> {
        /// <summary>
        /// Sets the primary hand's position and rotation in its parent's space and returns it so
        /// that callers can cast rays from it. A pitch of 45 tilts the hand's forward axis
        /// downward.
        /// </summary>
        static Transform PointHand(Vector3 localPosition, Vector3 localEuler) {
            Transform hand = Play.Hands.GetPrimaryHand().transform;
            hand.localPosition = localPosition;
            hand.localRotation = Quaternion.Euler(localEuler);
            return hand;
        }

        [Fact]
        public void LaserRayTeleportsOnTheFloorWhereItPoints() {
            Play.VRScene();
            Play.VRSequence3D();
            // Ray mode replaces the default arc, which makes the landing point a straight-line hit
            // that the test can compute.
            Play.Field<Toggle>(Play.Find<UI3DVR>(), "_rayLaserToggle").isOn = true;   // option: ray instead of parabola
            Transform hand = PointHand(new Vector3(0, 1.2f, 0), new Vector3(45, 0, 0));
            // The expected landing point is where the hand's forward ray meets a horizontal plane
            // at the environment's floor height. If the hand were 1.2 above that floor and pitched
            // 45°, the point would be 1.2 ahead.
            Plane floor = new Plane(Vector3.up, new Vector3(0, Play.Find<VREnvironment>().FloorY, 0));
            floor.Raycast(new Ray(hand.position, hand.forward), out float d);
            Vector3 target = new Ray(hand.position, hand.forward).GetPoint(d);

            // The trigger is held for three frames to show the laser, and releasing it starts the
            // teleport.
            Play.Hands.Hold(Button.IndexTrigger);
            EngineHost.RunFrames(3);
            Play.Hands.Release(Button.IndexTrigger);
            EngineHost.RunFrames(40);   // the fade, then the jump
            // A tolerance of 0.5 allows for the avatar's placement around the hit point.
            Assert.True(Vector3.Distance(target, VRManager.Instance.transform.position) < 0.5f, "at " + VRManager.Instance.transform.position);
            // Choosing ray mode is stored as 1 under LaserModeVR.
            Assert.Equal(1, PlayerPrefs.GetInt("LaserModeVR"));
        }

        // The default laser: an arc from the hand; where it meets the POI zone, the avatar lands on the zone's spot, not on the arc's end.
        [Fact]
        public void LaserParabolaOnThePoiZoneTeleportsOntoTheZone() {
            Play.VRScene();
            Play.VRSequence3D();
            VRZonePoi zone = Play.Find<VRZonePoi>();
            // The avatar starts 1000 back along the zone's forward axis and turned the same way as
            // the zone.
            VRManager.Instance.Teleport(zone.transform.position - zone.transform.forward * 1000, zone.transform.eulerAngles);
            PointHand(new Vector3(0, 1.2f, 0), new Vector3(45, 0, 0));   // towards the zone, 1 m ahead
            Play.Hands.Hold(Button.IndexTrigger);
            EngineHost.RunFrames(3);
            Play.Hands.Release(Button.IndexTrigger);
            EngineHost.RunFrames(40);
            // Exact equality shows that the avatar is put on the zone's own position rather than
            // on the arc's end point.
            Assert.Equal(zone.transform.position, VRManager.Instance.transform.position);
        }

        // The model has colliders in the sandbox: with the collision option the ray stops on it, without it goes through to the floor.
        [Fact]
        public void CollisionOptionLandsOnTheModelInsteadOfTheFloorUnderIt() {
            Play.VRScene();
            Play.VRSequence3D();
            Play.Radial(0);   // the sandbox
            UI3DVR menu = Play.Find<UI3DVR>();
            Play.Field<Toggle>(menu, "_rayLaserToggle").isOn = true;
            // The model's bounds give the expected landing height when the ray stops on the model.
            Bounds model = ModelPreview.Instance.Scene.GetCurrentModelLimits().GetBoundsLimits();
            // The same downward shot runs twice. With collision, the avatar must land at the
            // model's top (max.y); without it, the avatar lands at the floor height, to 4
            // decimals.
            foreach (bool collide in new[] { true, false }) {
                Play.Field<Toggle>(menu, "_collideToggle").isOn = collide;
                Transform hand = Play.Hands.GetPrimaryHand().transform;
                // The hand is placed one unit above the model's centre and pointed straight down,
                // so the ray crosses the model before it reaches the floor.
                hand.position = model.center + Vector3.up;
                hand.rotation = Quaternion.LookRotation(Vector3.down);
                Play.Hands.Hold(Button.IndexTrigger);
                EngineHost.RunFrames(3);
                Play.Hands.Release(Button.IndexTrigger);
                EngineHost.RunFrames(40);
                Assert.Equal(collide ? model.max.y : Play.Find<VREnvironment>().FloorY, VRManager.Instance.transform.position.y, 4);
            }
        }

        [Fact]
        public void ButtonBTeleportsToThePoiZone() {
            Play.VRScene();
            Play.VRSequence3D();
            // A far-off spot makes any later match with the zone's position come from the teleport
            // alone.
            VRManager.Instance.Teleport(new Vector3(2000, 0, 2000), Vector3.zero);
            VRZonePoi zone = Play.Find<VRZonePoi>();
            Play.Hands.Hold(Button.ButtonB);
            EngineHost.RunFrames(2);
            Play.Hands.Release(Button.ButtonB);
            EngineHost.RunFrames(40);
            Assert.Equal(zone.transform.position, VRManager.Instance.transform.position);
            // Button B also turns the avatar to the zone's heading, so the yaw is compared to 3
            // decimals.
            Assert.Equal(zone.transform.eulerAngles.y, VRManager.Instance.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void ThumbstickWalksAlongTheFloorAndFliesWhereTheHeadLooks() {
            Play.VRScene();
            Play.VRSequence3D();
            UI3DVR menu = Play.Find<UI3DVR>();
            // The move mode is chosen through the toggle at the MoveMode value's index, and 40
            // frames let the switch take effect.
            Play.Field<System.Collections.Generic.List<Toggle>>(menu, "_moveModeToggles")[(int)MoveMode.Walkthrough].isOn = true;
            EngineHost.RunFrames(40);
            Transform avatar = VRManager.Instance.transform;
            Vector3 start = avatar.position;
            // The stick is pushed forward for ten frames and then released. Walking must move the
            // avatar more than one unit along the base's forward axis without changing its height.
            Play.Hands.Stick(Vector2.up);
            EngineHost.RunFrames(10);
            Play.Hands.Stick(Vector2.zero);
            Vector3 walked = avatar.position - start;
            Assert.True(Vector3.Dot(walked, VRManager.Instance.VrController.Base.transform.forward) > 1f, "walked " + walked);
            Assert.Equal(start.y, avatar.position.y, 3);

            Play.Field<System.Collections.Generic.List<Toggle>>(menu, "_moveModeToggles")[(int)MoveMode.Flythrough].isOn = true;
            EngineHost.RunFrames(40);
            // Flying follows the head. With the head pitched to -60 (looking up), the same push
            // must raise the avatar by more than one unit, and the mode is stored under
            // MoveModeVR.
            VRManager.Instance.VrController.Head.transform.localRotation = Quaternion.Euler(-60, 0, 0);   // looking up
            start = avatar.position;
            Play.Hands.Stick(Vector2.up);
            EngineHost.RunFrames(10);
            Assert.True(avatar.position.y > start.y + 1f, "flew to " + avatar.position);
            Assert.Equal((int)MoveMode.Flythrough, PlayerPrefs.GetInt("MoveModeVR"));
        }

        [Fact]
        public void ElevatorRaisesAvatarAndRoomAndTheFloorTurnsTransparent() {
            Play.VRScene();
            Play.VRSequence3D();
            VREnvironment env = Play.Find<VREnvironment>();
            float avatarY = VRManager.Instance.transform.position.y, floorY = env.FloorY;
            Assert.False(env.IsFloorTransparent);
            Play.Hands.Hold(Button.ButtonA);   // A held: the elevator
            EngineHost.RunFrames(2);
            PointHand(Vector3.zero, new Vector3(45, 0, 0));   // the hand's pitch sets the height
            EngineHost.RunFrames(3);
            // The expected rise is 0.5 × PlayerSize × 1.5. With a PlayerSize of 1.8 this gives
            // 1.35, and the avatar and the floor must both go up by it to 2 decimals.
            float rise = 0.5f * VRManager.Instance.PlayerSize * 1.5f;
            Assert.Equal(avatarY + rise, VRManager.Instance.transform.position.y, 2);
            Assert.Equal(floorY + rise, env.FloorY, 2);
            Assert.True(env.IsFloorTransparent);   // the model's bottom is under the floor now

            Play.Hands.Release(Button.ButtonA);
            EngineHost.RunFrames(2);
            // Once A is released, the primary hand must be back in the Mover state.
            Assert.Equal(HandState.Mover, Play.Field<HandState>(Play.Find<PrimaryHandInputVR>(), "_currentHandState"));
        }

        // On by default: choosing another step takes the avatar onto that step's POI zone; off, the avatar stays where it is.
        [Fact]
        public void ForcedTeleportTakesTheAvatarToTheZoneOfTheChosenStep() {
            Play.VRScene();
            Play.VRSequence3D();
            Transform avatar = VRManager.Instance.transform;
            // The same far-off point is used twice, so the second check can compare the avatar's
            // position with it exactly.
            Vector3 away = new Vector3(2000, 0, 2000);
            VRManager.Instance.Teleport(away, Vector3.zero);
            Play.Radial(5);   // next step
            EngineHost.RunFrames(40);
            Assert.Equal(Play.Find<VRZonePoi>().transform.position, avatar.position);

            // Radial 4 opens the options. The force toggle starts on, is switched off, and the
            // panel is closed with the secondary hand's A button.
            Play.Radial(4);   // the options
            Toggle force = Play.Field<Toggle>(Play.Find<UI3DVR>(), "_forceTeleportToggle");
            Assert.True(force.isOn);
            force.isOn = false;
            Play.Press(Button.ButtonA, AbstractVRController.HandType.SecondaryHand);   // back
            VRManager.Instance.Teleport(away, Vector3.zero);
            Play.Radial(1);   // previous step
            EngineHost.RunFrames(40);
            // With the option off, choosing the previous step leaves the avatar exactly at the far
            // point, and ForceTeleportVR is stored as 0.
            Assert.Equal(away, avatar.position);
            Assert.Equal(0, PlayerPrefs.GetInt("ForceTeleportVR"));
        }

        [Fact]
        public void OptionsAreSavedAndAppliedAtTheNextStart() {
            Play.VRScene();
            Play.VRSequence3D();
            UI3DVR menu = Play.Find<UI3DVR>();
            // The left-hand toggle swaps the hands at once: the primary hand becomes the left one,
            // and the secondary hand's menu moves under the right controller.
            Play.Field<Toggle>(menu, "_leftHandToggle").isOn = true;
            Assert.Equal(AbstractVRController.ControllerHand.Left, Play.Hands.PrimaryHand);
            Assert.Same(Play.Hands.GetControllerRightHand().transform, Play.Find<UISecondaryHandMenu>().transform.parent);
            Play.Field<Toggle>(menu, "_rayLaserToggle").isOn = true;

            // Reloading the VR scene creates a new VRManager, which must read back the left hand
            // and the ray laser mode from the stored settings. The test waits for IsInit before it
            // checks them.
            SceneManager.LoadScene("my3DplayerPreviewVR");
            Play.Until(() => VRManager.Instance.IsInit);
            Assert.Equal(AbstractVRController.ControllerHand.Left, VRManager.Instance.VrController.PrimaryHand);
            Assert.Equal(LaserPointerMode.Ray, Play.Field<LaserPointerMode>(Play.Find<LaserPointerMy3dPlayer>(), "_currentLaserMode"));
        }
    }
}
