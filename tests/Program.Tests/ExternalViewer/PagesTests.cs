// External viewer: the pages (instants) of a model and their cameras, kept on the document server.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// Every fact publishes a model on the shared Servers fixture, opens the viewer on it and calls
    /// the viewer's UI handlers directly, then checks both the page the viewer has open and the
    /// page list that Play.SavedPages reads back from the server.
    /// </summary>
    public class PagesTests : IClassFixture<Servers> {
        readonly Servers _s;
        public PagesTests(Servers s) { _s = s; }

        static SettingsMenuExternalView Menu => Play.Ui<SettingsMenuExternalView>("_settingsMenu");
        /// <summary>
        /// Zero-based index of the open page; a newly opened model shows its default page 0, so the
        /// first added page is 1.
        /// </summary>
        static int Page => ControlerExternalViewer.Instance.GetCurrentPageIndex();

        // The page bar's element of a page, and one of its buttons.
        static UnityEngine.UI.Button BarButton(int page, string button) =>
            Play.Get<UnityEngine.UI.Button>(Play.Get<List<BasicInstantElementExternalViewer>>(Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer"), "_listBasicInstantElement")[page], button);

        [Fact]
        public void LoggedInUserAddsRenamesOpensAndDeletesPagesSavedOnTheDocumentServer() {
            // PublishThreeParts returns the id the model was published under, and every later
            // server check reads the pages saved for that id.
            string id = Play.PublishThreeParts(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            var bar = Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer");
            bar.OnClickAdd();
            // Adding a page both opens it and saves it, so the server list grows from the default
            // page alone to two entries; the null-conditional covers polls made before the list
            // can be read.
            Assert.True(Play.Until(() => Page == 1 && Play.SavedPages(_s, id)?.Count == 2));
            EngineHost.RunFrames(60);   // the new page's opening ends

            bar.OnPointerEnter(null);   // the pointer in the page bar
            // The main button of a bar element opens that page; element 0 is the default page.
            BarButton(0, "_mainButton").onClick.Invoke();
            Assert.True(Play.Until(() => Page == 0));
            EngineHost.RunFrames(30);
            // Going back to the default page must still leave the model in view.
            Assert.True(Play.ModelInView());
            BarButton(1, "_mainButton").onClick.Invoke();
            Assert.True(Play.Until(() => Page == 1));

            // The information panel's handlers act on the open page, here page 1.
            Play.ShowManagementPanel();
            var info = Play.Get<UIInformationsPanelExternalViewer>(Menu, "_informationPanel");
            info.EditTextInputField("Front view");
            info.OnClickSavePageButton();
            // The new name reaches the server only through the save button, and shows at index 1
            // of the saved list.
            Assert.True(Play.Until(() => Play.SavedPages(_s, id)[1] == "Front view"));

            // Removing asks for confirmation first; after the yes, the viewer falls back to page 0
            // and the server keeps one page.
            BarButton(1, "_buttonRemove").onClick.Invoke();
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.Until(() => Page == 0 && Play.SavedPages(_s, id)?.Count == 1));
        }

        [Fact]
        public void PageDraggedInThePageBarKeepsItsNewPlaceWhenSaved() {
            string id = Play.PublishMillimetreCube(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            var bar = Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer");
            bar.OnClickAdd();
            Assert.True(Play.Until(() => Page == 1 && Play.SavedPages(_s, id)?.Count == 2));
            EngineHost.RunFrames(10);   // the add button comes back after a few frames
            bar.OnClickAdd();
            // The second add opens page 2, so three pages are saved, in the order kept in before.
            Assert.True(Play.Until(() => Page == 2 && Play.SavedPages(_s, id)?.Count == 3));
            List<string> before = Play.SavedPages(_s, id);

            // The drag waits until the bar shows one element per page.
            Assert.True(Play.Until(() => Play.Get<List<BasicInstantElementExternalViewer>>(bar, "_listBasicInstantElement").Count == 3));
            var dragged = Play.Get<DraggableInstant>(Play.Get<List<BasicInstantElementExternalViewer>>(bar, "_listBasicInstantElement")[2], "_draggableInstant");
            var pointer = new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(-1, 0) };   // left of the page before it
            // The three drag calls with the same pointer make a whole drop in one step, with no
            // frames between them.
            dragged.OnBeginDrag(pointer);
            dragged.OnDrag(pointer);
            dragged.OnEndDrag(pointer);
            // The dragged page was the open one, at index 2; after the drop it sits at index 1 and
            // stays open.
            Assert.Equal(1, Page);
            // The new order reaches the server only when the open page is saved: with pages A, B,
            // C saved before, the server must then hold A, C, B.
            bar.OnClickSaveCurrentInstant();
            Assert.True(Play.Until(() => Play.SavedPages(_s, id).SequenceEqual(new[] { before[0], before[2], before[1] })));
        }

        [Fact]
        public void ReloadConfirmedInThePopupDropsTheUnsavedNameOfThePage() {
            string id = Play.PublishMillimetreCube(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            Play.ShowManagementPanel();
            Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer").OnClickAdd();
            Assert.True(Play.Until(() => Page == 1 && Play.SavedPages(_s, id)?.Count == 2));
            var info = Play.Get<UIInformationsPanelExternalViewer>(Menu, "_informationPanel");
            info.OnClickSavePageButton();   // the state a reload goes back to
            // The name page 1 has once saved, read back from the viewer.
            string saved = ControlerExternalViewer.Instance.GetAllPagesNames()[1];

            info.EditTextInputField("Draft");
            // Editing the field renames the page in the viewer at once, before any save.
            Assert.Equal("Draft", ControlerExternalViewer.Instance.GetAllPagesNames()[1]);
            // Reload first asks for confirmation in the message popup; validating it brings back
            // the last saved name.
            info.OnClickReloadPage();
            Play.Get<MessagePopupView>(AbstractView.AbstractInstance, "_messagePopupView").OnClickValidatePopup();
            Assert.True(Play.Until(() => ControlerExternalViewer.Instance.GetAllPagesNames()[1] == saved));
        }

        [Fact]
        public void PageDuplicatedWithItsAnimationIsSavedAndResetConfirmedInThePopupEmptiesIt() {
            string id = Play.PublishMillimetreCube(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            Play.ShowManagementPanel();
            var pages = Play.Get<UIPageManagementPanelExternalViewer>(Menu, "_pageManagementPanel");
            // The management panel's new-page button acts like the bar's add button: page 1 opens
            // and is saved.
            pages.OnClickNewPageButton();
            Assert.True(Play.Until(() => Page == 1 && Play.SavedPages(_s, id)?.Count == 2));

            var tools = Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");
            tools.OnClickOnOpenMenuButton();
            tools.OnClickOnExplodeTab();
            var exploded = Play.Get<ExplodedToolPanelViewExternalViewer>(tools, "_explodedToolPanelViewExternalViewer");
            // Setting the slider and calling UpdateExplodedView gives page 1 an exploded animation
            // at factor 0.5; the 60 frames let it settle before the save.
            Play.Get<UnityEngine.UI.Slider>(exploded, "_explodedViewSlider").value = 0.5f;
            exploded.UpdateExplodedView();
            EngineHost.RunFrames(60);
            Play.Get<UIInformationsPanelExternalViewer>(Menu, "_informationPanel").OnClickSavePageButton();

            // Duplicating copies the open page, its exploded animation included, into a new page 2
            // that is saved at once under a name different from its source's.
            pages.OnClickDuplicateButton();
            Assert.True(Play.Until(() => Page == 2 && Play.SavedPages(_s, id)?.Count == 3));
            Assert.True(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.Exploded));
            var names = ControlerExternalViewer.Instance.GetAllPagesNames();
            Assert.NotEqual(names[1], names[2]);

            // Reset asks for confirmation; once accepted and a few frames run, the duplicate no
            // longer holds the exploded animation.
            Play.Get<UIInformationsPanelExternalViewer>(Menu, "_informationPanel").OnClickResetPageButton();
            Assert.True(Play.AnswerPopup(true));
            EngineHost.RunFrames(10);
            Assert.False(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.Exploded));
        }

        [Fact]
        public void PageAddedInThePageBarGetsAThumbnailOfTheViewSavedWithIt() {
            string id = Play.PublishMillimetreCube(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer").OnClickAdd();
            Assert.True(Play.Until(() => Page == 1 && Play.SavedPages(_s, id)?.Count == 2));
            Assert.NotNull(ControlerExternalViewer.Instance.GetThumbnailCurrentPOI());
            // SavedPageElements gives the saved pages as XML elements; the thumbnail is the base64
            // text of the single Thumbnail element under page 1.
            string saved = (string)Play.SavedPageElements(_s, id)[1].Descendants("Thumbnail").Single();
            // The first four decoded bytes must be the PNG file signature, so the saved thumbnail
            // is a PNG image.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.Convert.FromBase64String(saved)[..4]);
        }

        [Fact]
        public void VisitorGetsNeitherThePageBarNorTheAnnotationTool() {
            // Without logIn the viewer opens as a visitor on its default model.
            Assert.True(Play.Viewer());
            // For a visitor the page bar is not created at all, so the lookup gives null.
            Assert.Null(Play.Ui<InstantBarViewExternalViewer>("_instanceBarViewExternalViewer"));
            var tools = Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");
            tools.OnClickOnOpenMenuButton();
            // The annotation tab's toggle stays inactive once the tools menu is open.
            Assert.False(Play.Get<UnityEngine.UI.Toggle>(tools, "_annotationTabsToggle").gameObject.activeSelf);
        }

        [Fact]
        public void CamerasOfAPageAreAddedSelectedWithTheirFieldOfViewAndRemoved() {
            // Logged in on the default model; no page is added, so the cameras belong to page 0.
            Assert.True(Play.Viewer(logIn: true));
            Play.ShowManagementPanel();
            var cameras = Play.Get<UICamerasPanelExternalViewer>(Menu, "_cameraPanel");
            // before counts the cameras the page already holds; the previous-camera step below
            // only reaches a camera at index before - 1 if before is at least 1.
            int before = ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage();
            cameras.OnClickNewCameraButton();
            // A new camera is appended and selected: with before = 2, the page ends with 3 cameras
            // and index 2 selected.
            Assert.Equal(before + 1, ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage());
            Assert.Equal(before, ModelSceneCamera.m_cameraPositionIndex);

            // Moving the FOV slider changes the main camera at once and writes the value into the
            // selected camera's stored entry.
            Play.Get<UnityEngine.UI.Slider>(cameras, "_sliderFov").value = 30;
            Assert.Equal(30, Camera.main.fieldOfView);
            // stored is the new camera's entry, at index before.
            var stored = ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().m_cameraPositions[before];
            Assert.Equal(30, stored.m_fovValue);

            // Face 2 is the top view; 200 frames let the camera reach it before the position is
            // saved.
            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickSubPanelFace(2);
            EngineHost.RunFrames(200);
            // Saving writes the camera's current position, relative as CameraManager gives it,
            // into the selected entry.
            cameras.OnClickSaveCameraButton();
            Assert.True(Vector3.Distance(stored.m_cameraPosition, CameraManager.Instance.GetCamRelativePos()) < 1e-3f);

            // The minimal settings menu's previous-camera button moves the selection back by one.
            Play.Ui<SettingsMenuMinimalExternalView>("_settingsMenuMinimal").OnClikcOpenPreviousCamera();
            Assert.Equal(before - 1, ModelSceneCamera.m_cameraPositionIndex);

            // Removing the new camera's row brings both the page's camera count and the panel's
            // rows back to before.
            Play.Get<UnityEngine.UI.Button>(Play.Rows(cameras)[before], "_buttonRemove").onClick.Invoke();
            Assert.Equal(before, ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage());
            Assert.Equal(before, Play.Rows(cameras).Count);
            Assert.Equal(before - 1, ModelSceneCamera.m_cameraPositionIndex);   // the selected camera, before the removed one, stays selected
        }
    }
}
