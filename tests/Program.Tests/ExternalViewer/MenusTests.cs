// External viewer: the header (return to the preview, help, notifications), the management panel's minimal and full menus with the
// page's sub-panels (appearance of the selection, transform, light), the options popup and the tools menu.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// The class shares one Servers fixture, and the constructor keeps it so tests can reach the
    /// server's Url.
    /// </summary>
    public class MenusTests : IClassFixture<Servers> {
        readonly Servers _s;
        public MenusTests(Servers s) { _s = s; }

        static HeaderViewExternalViewer Header => Play.Ui<HeaderViewExternalViewer>("_header");
        static SettingsMenuExternalView Full => Play.Ui<SettingsMenuExternalView>("_settingsMenu");
        static ToolsMenuViewExternalViewer Tools => Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");
        /// <summary>
        /// Reads the language ID of the header's notification rather than its shown text, so the
        /// check does not depend on the current language.
        /// </summary>
        static string Notification => Play.Get<LanguageText>(Header, "_notificationLanguageText").LanguageID;

        [Fact]
        public void ReturnButtonGoesBackToThePreview() {
            Assert.True(Play.Viewer());
            Play.Get<GameObject>(Header, "_returnButton").GetComponent<ReturnButtonExternalViewer>().OnClickOnReturnButton();
            // Five frames are run before the scene request is checked.
            EngineHost.RunFrames(5);
            Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests.Last());
        }

        [Fact]
        public void HelpOpensTheViewerDocumentation() {
            Assert.True(Play.Viewer());
            Header.OnClickOnHelpButton();
            // Only the start and the end of the opened help address are fixed; the part between
            // them may vary.
            Assert.Contains(EngineHost.OpenedURLs, u => u.StartsWith("https://help.product.example/my3dviewer/") && u.EndsWith("/my3Dviewer1.html"));
        }

        [Fact]
        public void ManagementPanelKeptForTheNextStartSwitchesBetweenMinimalAndFullMenus() {
            Assert.True(Play.Viewer());
            Play.ShowManagementPanel();
            // The panel shown in the previous run must come back at the next start as the minimal
            // menu, with the full menu hidden.
            Assert.True(Play.Viewer(nextStart: true));
            var minimal = Play.Ui<SettingsMenuMinimalExternalView>("_settingsMenuMinimal");
            var full = Play.Ui<SettingsMenuExternalView>("_settingsMenu");
            Assert.True(minimal.gameObject.activeSelf);
            Assert.False(full.gameObject.activeSelf);

            // The header's switch and the full menu's switch each show one menu and hide the
            // other.
            Header.OnClickSwitchMinimalToGlobal();
            Assert.True(full.gameObject.activeSelf);
            Assert.False(minimal.gameObject.activeSelf);

            full.OnClickSwitchGlobalToMinimalPanel();
            Assert.True(minimal.gameObject.activeSelf);
            Assert.False(full.gameObject.activeSelf);
        }

        [Fact]
        public void ManagementPanelListsThePagesAndCamerasAndItsMinimalMenuAddsACamera() {
            Assert.True(Play.Viewer());
            Play.ShowManagementPanel();
            var minimal = Play.Ui<SettingsMenuMinimalExternalView>("_settingsMenuMinimal");
            // On the first page, both counters read 1.
            Assert.Equal("1", Play.Get<TMPro.TextMeshProUGUI>(minimal, "_currentPage").text);
            Assert.Equal("1", Play.Get<TMPro.TextMeshProUGUI>(minimal, "_currentCamera").text);
            // The management panel's rows must list the same page names as the controller reports,
            // in the same order.
            Assert.Equal(ControlerExternalViewer.Instance.GetAllPagesNames(), Play.RowNames(Play.Get<UIPageManagementPanelExternalViewer>(Full, "_pageManagementPanel")));

            // Going to the full menu and back returns to the minimal menu, from which the camera
            // is added.
            Header.OnClickSwitchMinimalToGlobal();
            Full.OnClickSwitchGlobalToMinimalPanel();
            minimal.OnClickAddCamera();
            // Adding a camera takes the current page from one camera position to two, and the full
            // menu's camera panel then has two rows.
            Assert.Equal(2, ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage());
            Assert.Equal(2, Play.Rows(Play.Get<UICamerasPanelExternalViewer>(Full, "_cameraPanel")).Count);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void FullMenuSubPanelsColourMoveAndLightThePageSavedOnTheDocumentServer() {
            // A cube is published for this test and the viewer opens on it logged in, because the
            // page is saved to the document server at the end.
            string id = Play.PublishMillimetreCube(_s);
            Assert.True(Play.Viewer(logIn: true, id: id));
            Play.ShowManagementPanel();
            Header.OnClickSwitchMinimalToGlobal();

            // The click at the world origin hits the published cube, which sits at the origin.
            Play.ClickOn(Vector3.zero);   // the selection opens its appearance panel
            var colour = Play.Get<UIColorPanel>(Full, "_colorPanel");
            Assert.True(colour.gameObject.activeInHierarchy);
            colour.OnClickColorPresetButton(7);   // the blue preset
            // Preset index 7 must give the cube's material exactly Color.blue.
            Assert.Equal(Color.blue, GameObject.Find("Cube").GetComponent<Renderer>().material.color);

            Full.ShowSubPanelPageSetting((int)SettingsMenuExternalView.ExternalSettingPagePanel.Transform);
            EngineHost.RunFrames(2);
            // The value 2 on the Y arrow ends up as a local y position of 2 on the child named "0"
            // once the sub-panel is left.
            Play.Get<UITransformPanel>(Full, "_transformPanel").OnPositionYArrow(2);
            Full.ShowSubPanelPageSetting((int)SettingsMenuExternalView.ExternalSettingPagePanel.Light);   // leaving the transform applies it
            Assert.Equal(2f, GameObject.Find("SceneObjects/0").transform.localPosition.y, 3);
            var light = Play.Get<UILightPanel>(Full, "_lightPanel");
            light.OnValueChangedIntensityLightValue(0.7f);   // the slider moved,
            light.ApplyLightParameters();                    // then released
            // The check passes if any light in the scene has an intensity within 0.001 of 0.7.
            Assert.Contains(Object.FindObjectsOfType<Light>(), l => System.Math.Abs(l.intensity - 0.7f) < 1e-3);

            Full.ShowSubPanelPageSetting((int)SettingsMenuExternalView.ExternalSettingPagePanel.Cameras);
            Play.Get<UICamerasPanelExternalViewer>(Full, "_cameraPanel").OnClickNewCameraButton();
            Assert.Equal("INTERNALM3PSYSAZA_NOTIFCamPos", Notification);   // the header tells of the new camera

            // Saving sends the page to the document server, then the test polls the document's
            // datas until they hold the blue colour as r 0, g 0, b 1, a 1.
            Play.Get<UIInformationsPanelExternalViewer>(Full, "_informationPanel").OnClickSavePageButton();
            using var http = new System.Net.Http.HttpClient();
            string Saved() => http.GetStringAsync(_s.Url + "datakit/documents/" + id + "/datas").GetAwaiter().GetResult();
            Assert.True(Play.Until(() => Saved().Contains("<AC><r>0</r><g>0</g><b>1</b><a>1</a></AC>")));
            // The same saved XML must also hold the moved position, with y at 2, and the light
            // intensity of 0.7.
            Assert.Contains("<Position><x>0</x><y>2</y><z>0</z></Position>", Saved());
            Assert.Contains("<Intensity>0.7</Intensity>", Saved());
        }

        [Fact]
        public void LightSetInTheOptionsPopupIsAppliedAndKeptForTheNextStart() {
            Assert.True(Play.Viewer());
            var options = Play.Options();
            // The options popup has its own light panel, and the value is applied to the scene
            // lights by the Apply button.
            Play.Get<UILightPanel>(options, "_UILightPanel").OnValueChangedIntensityLightValue(0.4f);
            options.OnClickApplyButton();
            Assert.Contains(Object.FindObjectsOfType<Light>(), l => System.Math.Abs(l.intensity - 0.4f) < 1e-3);

            // After the restart, the intensity is read back from the settings and a scene light
            // carries it again.
            Assert.True(Play.Viewer(nextStart: true));
            Assert.Equal(0.4f, My3DplayerManager.Instance.LightIntensity, 3);
            Assert.Contains(Object.FindObjectsOfType<Light>(), l => System.Math.Abs(l.intensity - 0.4f) < 1e-3);
        }

        [Fact]
        public void ToolsMenuShowsOneToolAtATimeAndNoAnnotationTabToAVisitor() {
            Assert.True(Play.Viewer());
            // The menu must be opened before one of its tabs is chosen.
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            Assert.True(ControlerExternalViewer.Instance.IsRulerModuleActive());
            Assert.True(Play.Get<GameObject>(Tools, "_measureBodyGO").activeSelf);
            // The annotation tab toggle is hidden because the viewer was opened without logging
            // in.
            Assert.False(Play.Get<UnityEngine.UI.Toggle>(Tools, "_annotationTabsToggle").gameObject.activeSelf);

            // Choosing the explode tab hides the measure body and shows the explode body, so only
            // one tool is shown at a time.
            Tools.OnClickOnExplodeTab();
            Assert.False(Play.Get<GameObject>(Tools, "_measureBodyGO").activeSelf);
            Assert.True(Play.Get<GameObject>(Tools, "_explodeBoyGO").activeSelf);

            // Closing the menu hides its content and shows the plus button again.
            Tools.OnCLickOnCloseMenuButton();
            Assert.False(Play.Get<GameObject>(Tools, "_toolsMenuContentGO").activeSelf);
            Assert.True(Play.Get<GameObject>(Tools, "_plusButtonGO").activeSelf);
        }
    }
}
