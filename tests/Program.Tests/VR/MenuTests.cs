// The radial menu of the secondary hand on a sequence's 3D scene: the steps, home, and the panels of the step (medias, steps list, options).
using UnityEngine;
using Xunit;
using Button = AbstractVRController.ButtonTypes;

namespace Program.Tests.VR {
    /// <summary>
    /// Each test starts its own VR scene; the servers are shared by the tests of this class.
    /// </summary>
    public class MenuTests : IClassFixture<Servers> {
        [Fact]
        public void RadialMenuGoesToNextAndPreviousStepThenHome() {
            Play.VRScene();
            Play.VRSequence3D();
            Assert.Equal(0, ModelPreview.Instance.Scene.GetCurrentPOIindex());
            Play.Radial(5);   // next
            // The step change is not immediate, so wait for the index before asserting on it.
            Play.Until(() => ModelPreview.Instance.Scene.GetCurrentPOIindex() == 1, 120);
            Assert.Equal(1, ModelPreview.Instance.Scene.GetCurrentPOIindex());
            // The index is 0-based and the text is 1-based, so index 1 reads "Step 2/". Only the
            // start is compared, so the step count does not matter.
            Assert.StartsWith(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " 2/", Play.Field<TMPro.TextMeshProUGUI>(Play.Find<CurrentPOIVR>(), "_stepText").text);
            Play.Radial(1);   // previous
            Play.Until(() => ModelPreview.Instance.Scene.GetCurrentPOIindex() == 0, 120);
            Assert.Equal(0, ModelPreview.Instance.Scene.GetCurrentPOIindex());
            Play.Radial(7);   // home: the sequences list
            // Home counts as reached only once the list is shown and the loading screen has gone.
            Play.Until(() => Play.Find<SequenceViewPreview>() != null && !AbstractView.AbstractInstance.IsLoadingScreen);
            Assert.Equal(GlobalPlayerState.Menu, AbstractControler.CurrentPlayerState);
            Assert.NotNull(Play.Find<SequenceViewPreview>());
        }

        // A model opened from its card's viewer button: the external viewer's menu, its pages and cameras (one page here), home.
        [Fact]
        public void ModelFromItsCardHasThePagesAndCamerasMenuAndHomeReloadsTheViewer() {
            Play.VRScene();
            Play.VRViewerModel();
            Assert.True(AbstractControler.IsPreviewSandBoxVRMode);   // the parts can be grabbed at once
            Assert.Null(Play.Find<CurrentPOIVR>());
            Play.Radial(5);   // pages and cameras
            CurrentPageAndCameraVR panel = Play.Find<CurrentPageAndCameraVR>();
            string first = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Page") + " 1 - " + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Camera") + " 1";
            Assert.Equal(first, Play.Field<TMPro.TextMeshProUGUI>(panel, "_text").text);
            // The text is unchanged, so the press on the only page is ignored.
            Play.Radial(4);   // next page: there is none
            Assert.Equal(first, Play.Field<TMPro.TextMeshProUGUI>(panel, "_text").text);
            // Sector 7 is pressed twice: the first press leaves the pages panel and only the
            // second is home.
            Play.Radial(7);   // back to the viewer's menu
            Play.Radial(7);   // home: the scene again, in the external viewer mode
            Assert.Equal("my3DplayerPreviewVR", EngineHost.SceneRequests[^1]);
            Assert.Equal(UserMode.ExternalViewer, My3DplayerManager.Instance.PreviousMode);
        }

        [Fact]
        public void RadialMenuOpensTheStepsMediasAndOptionsPanels() {
            Play.VRScene();
            Play.VRSequence3D();
            UI3DVR panels = Play.Find<UI3DVR>();
            Play.Radial(3);   // the steps
            Assert.True(Play.Field<GameObject>(panels, "_menuPois").activeSelf);
            Assert.Equal(ModelPreview.Instance.GetPOICount(), Play.Field<Transform>(panels, "_poiListContainer").GetComponentsInChildren<PoiElementViewPreview>().Length);
            Play.Press(Button.ButtonA, AbstractVRController.HandType.SecondaryHand);   // back
            Assert.False(Play.Field<GameObject>(panels, "_menuPois").activeSelf);
            Play.Radial(2);   // the medias of the step
            Assert.True(Play.Field<GameObject>(panels, "_menuMedias").activeSelf);
            Assert.NotEmpty(Play.Field<Transform>(panels, "_mediaContainer").GetComponentsInChildren<MediaViewElement>());
            // Back first, so that sector 4 is taken on the main page.
            Play.Press(Button.ButtonA, AbstractVRController.HandType.SecondaryHand);
            Play.Radial(4);   // the options
            Assert.True(Play.Field<GameObject>(panels, "_menuOptions").activeSelf);
            // Opening the options must leave the medias panel closed.
            Assert.False(Play.Field<GameObject>(panels, "_menuMedias").activeSelf);
        }
    }
}
