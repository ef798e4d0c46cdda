// The VR rig of my3DplayerPreviewVR: brought up by ControlerPreview on the emulator avatar, scaled on the model, kept in step with the player state.
using UnityEngine;
using Xunit;

namespace Program.Tests.VR {
    /// <summary>
    /// Both facts start their own VR preview scene through Play.VRScene, so they share only the
    /// servers fixture, not a rig.
    /// </summary>
    public class RigTests : IClassFixture<Servers> {
        [Fact]
        public void RigComesUpAndIsPlacedOnTheModel() {
            Play.VRScene();
            VRManager vr = VRManager.Instance;
            Assert.True(vr.IsInit);
            // The test's controller is a direct child of the VRManager, so the scale and position
            // checked below carry the hands and head with it.
            Assert.Same(vr.transform, vr.VrController.transform.parent);
            Assert.NotNull(Play.Find<PrimaryHandInputVR>());
            Assert.Same(vr.VrController.GetControllerRightHand().transform, Play.Find<LaserPointerMy3dPlayer>().transform.parent);
            // The laser pointer hangs on the right-hand controller, the radial menu on the
            // secondary hand.
            Assert.Same(vr.VrController.GetSecondaryHand().transform, Play.Find<UISecondaryHandMenu>().transform.parent);
            Assert.Equal(10000f, Camera.main.farClipPlane);

            Play.VRSequence3D();
            ModelLimits limits = ModelPreview.Instance.Scene.GetCurrentModelLimits();
            float width = limits.GetPanXmax() - limits.GetPanXmin();
            // The centre sits at the model's lowest Y, midway in X and Z: for X from -2 to 4, the
            // width is 6 and the centre's x is -2 + 3 = 1.
            Vector3 center = new Vector3(limits.GetPanXmin() + width / 2, limits.GetPanYmin(), (limits.GetPanZmin() + limits.GetPanZmax()) / 2);
            Assert.Equal(Vector3.one * 1000f, vr.transform.localScale);
            // With that width of 6 and centre x of 1, the rig stands at x = 1 - 6 = -5, one full
            // width away.
            Assert.Equal(center - new Vector3(width, 0, 0), vr.transform.position);   // to the left of the model
            VREnvironment env = Play.Find<VREnvironment>();
            Assert.Equal(center, env.transform.position);
            // The half width is floored at 1000 before the factor: a half width of 3 gives max(3,
            // 1000) * 7.5 = 7500.
            Assert.Equal(Mathf.Max(width / 2, 1000f) * 7.5f, env.SizeX);
            VRZonePoi zone = Play.Find<VRZonePoi>();
            Assert.True(zone.gameObject.activeInHierarchy);
            Assert.Equal(env.FloorY, zone.transform.position.y);
            // under the step's view (the sample's steps have no camera: the default state's), where the player's camera goes, facing the model
            CameraManager player = Play.Find<CameraManager>();
            // Drops Y, so the zone on the floor and the camera above it are compared only by
            // horizontal position.
            Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
            // Until waits over frames until the zone reaches the camera; the message reports both
            // positions if it never does.
            Assert.True(Play.Until(() => Vector3.Distance(Flat(player.GetCamPos()), Flat(zone.transform.position)) < 1e-4f), "zone at " + zone.transform.position + ", camera at " + player.GetCamPos());
            Assert.True(Vector3.Angle(zone.transform.forward, Flat(center - zone.transform.position)) < 1f, "facing " + zone.transform.forward);
        }

        [Fact]
        public void HandsEnvironmentAndStepPanelFollowThePlayerState() {
            Play.VRScene();
            Play.PlayersList();
            Assert.Equal(GlobalPlayerState.Menu, AbstractControler.CurrentPlayerState);
            Assert.True(VRGazePointer.instance.IsShown);   // the UI pointer on the primary hand
            VREnvironment env = Play.Find<VREnvironment>();
            // In the menu state the floor is hidden and the 3D menu is shown; the sequence swaps
            // both below.
            Assert.False(Play.Field<MeshRenderer>(env, "_floor").gameObject.activeSelf);
            Assert.True(Play.Field<GameObject>(env, "_menu3D").activeSelf);

            Play.VRSequence3D();
            Assert.False(VRGazePointer.instance.IsShown);
            Assert.Equal(HandState.Mover, Play.Field<HandState>(Play.Find<PrimaryHandInputVR>(), "_currentHandState"));
            Assert.True(Play.Field<MeshRenderer>(env, "_floor").gameObject.activeSelf);
            Assert.False(Play.Field<GameObject>(env, "_menu3D").activeSelf);
            CurrentPOIVR panel = Play.Find<CurrentPOIVR>();
            Assert.True(panel.gameObject.activeInHierarchy);
            // The expected text is the localized step word, then 1 over the model's POI count.
            Assert.Equal(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " 1/" + ModelPreview.Instance.GetPOICount(),
                Play.Field<TMPro.TextMeshProUGUI>(panel, "_stepText").text);
            Assert.Equal(1f, Play.Field<UnityEngine.UI.Image>(panel, "_progressBar").fillAmount);   // the step played to its end

            Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE");   // back to the sequences list
            // Both the menu state and the end of the loading screen are awaited before the checks.
            Play.Until(() => AbstractControler.CurrentPlayerState == GlobalPlayerState.Menu && !AbstractView.AbstractInstance.IsLoadingScreen);
            Assert.True(VRGazePointer.instance.IsShown);
            Assert.Null(Play.Find<VRZonePoi>());   // the POI zone is hidden
            // The panel found during the sequence is deactivated, not destroyed, since its
            // gameObject is still reachable.
            Assert.False(panel.gameObject.activeSelf);
        }
    }
}
