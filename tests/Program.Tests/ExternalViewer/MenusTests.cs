// External viewer: the header (return to the preview, help) and the management panel's minimal and full menus.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    public class MenusTests : IClassFixture<Servers> {
        static HeaderViewExternalViewer Header => Play.Ui<HeaderViewExternalViewer>("_header");

        [Fact]
        public void ReturnButtonGoesBackToThePreview() {
            Assert.True(Play.Viewer());
            Play.Get<GameObject>(Header, "_returnButton").GetComponent<ReturnButtonExternalViewer>().OnClickOnReturnButton();
            EngineHost.RunFrames(5);
            Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests.Last());
        }

        [Fact]
        public void HelpOpensTheViewerDocumentation() {
            Assert.True(Play.Viewer());
            Header.OnClickOnHelpButton();
            Assert.Contains(EngineHost.OpenedURLs, u => u.StartsWith("https://help.product.example/my3dviewer/") && u.EndsWith("/my3Dviewer1.html"));
        }

        [Fact]
        public void ManagementPanelKeptForTheNextStartSwitchesBetweenMinimalAndFullMenus() {
            Assert.True(Play.Viewer());
            Play.ShowManagementPanel();
            Assert.True(Play.Viewer(nextStart: true));
            var minimal = Play.Ui<SettingsMenuMinimalExternalView>("_settingsMenuMinimal");
            var full = Play.Ui<SettingsMenuExternalView>("_settingsMenu");
            Assert.True(minimal.gameObject.activeSelf);
            Assert.False(full.gameObject.activeSelf);

            minimal.OnClickOpenNextCamera();   // fills the full menu's camera list too: opening the full menu scrolls it
            Header.OnClickSwitchMinimalToGlobal();
            Assert.True(full.gameObject.activeSelf);
            Assert.False(minimal.gameObject.activeSelf);

            full.OnClickSwitchGlobalToMinimalPanel();
            Assert.True(minimal.gameObject.activeSelf);
            Assert.False(full.gameObject.activeSelf);
        }
    }
}
