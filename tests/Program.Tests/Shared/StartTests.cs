// The checks every start makes against the download site: the version check (update popup, forced update) and the service status screen.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class StartTests {
        /// <summary>
        /// This is the path, inside the copied download site, of the version file the preview build
        /// checks at start. SiteServers overwrites it with the JSON from Versions.
        /// </summary>
        const string PreviewVersions = "VersionControl/VersionControlPreviewPC.json";

        // The build's own version (Resources/VersionControlPreviewPC.json), then a newer one on the server.
        internal static string Versions(bool newer, bool force) =>
            "{\"_appVersions\":[{\"_timestamp\":\"133867296000000000\",\"_forceUpdate\":false}" +
            (newer ? ",{\"_timestamp\":\"133967296000000000\",\"_forceUpdate\":" + (force ? "true" : "false") + "}" : "") + "]}";

        [Fact]
        public void ANewerBuildOnTheServerOffersTheUpdateWhichOpensTheInstallerAndQuits() {
            // With newer true and force false, the file lists two entries, the build's own and a
            // later one, so the start finds an optional update.
            using var s = new SiteServers((PreviewVersions, Versions(newer: true, force: false)));
            Play.Scene(Host.Scenes.Boot);
            Assert.True(Play.Until(() => Play.ShownPopupMessageId() == "INTERNALM3PSYSAZA_UpdateVersionPopupMessage"), Play.Problems());
            // An optional update keeps the popup's second button active.
            Assert.True(Play.Get<GameObject>(Play.Popup(), "_secondButton").activeSelf);   // "cancel" is offered
            Play.Popup().OnClickValidatePopup();
            // Validating opens the installer's URL under the download root and then asks the
            // engine to quit. OpenedURLs.Last() is the most recently opened URL.
            Assert.Equal(EditorConfigConst.M3PURLDL + "Installer/my3DviewerSetup.exe", EngineHost.OpenedURLs.Last());
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void AForcedUpdateHasNoCancelAndAnUpToDateBuildGoesOn() {
            // The two cases run in separate blocks, so each SiteServers is disposed before the
            // next one copies its own site.
            using (new SiteServers((PreviewVersions, Versions(newer: true, force: true)))) {
                Play.Scene(Host.Scenes.Boot);
                Assert.True(Play.Until(() => Play.ShownPopupMessageId() == "INTERNALM3PSYSAZA_ForceUpdateVersionPopupMessage"), Play.Problems());
                Assert.False(Play.Get<GameObject>(Play.Popup(), "_secondButton").activeSelf);
            }
            using (new SiteServers((PreviewVersions, Versions(newer: false, force: false)))) {
                Play.Scene(Host.Scenes.Boot);
                // With no newer entry, the start goes on to the preview controller. Sixty more
                // frames give a late popup, URL or status screen time to appear before the checks.
                Play.Until(() => GameObject.Find("ControlerPreview") != null);
                EngineHost.RunFrames(60);
                Assert.Null(Play.ShownPopupMessageId());
                Assert.Empty(EngineHost.OpenedURLs);
                Assert.Null(Object.FindObjectOfType<ServiceStatusScreen>());
            }
        }

        [Fact]
        public void ServiceDownShowsTheStatusScreenInTheInterfaceLanguage() {
            // The status file marks the service as unavailable and gives five entries each for
            // title and description. The screen must show the second entry of each, which is the
            // one for the interface language in use.
            using var s = new SiteServers(("ServiceStatus/ServiceStatus.json",
                "{\"serviceAvailable\":\"false\",\"title\":[\"Maintenance\",\"Down for maintenance\",\"-\",\"-\",\"-\"],\"description\":[\"Revenez\",\"Back at noon\",\"-\",\"-\",\"-\"]}"));
            Play.GlobalScene();
            Assert.True(Play.Until(() => Object.FindObjectOfType<ServiceStatusScreen>() != null), Play.Problems());
            var screen = Object.FindObjectOfType<ServiceStatusScreen>();
            Assert.Equal("Down for maintenance", Play.Get<TextMeshProUGUI>(screen, "_titleText").text);
            Assert.Equal("Back at noon", Play.Get<TextMeshProUGUI>(screen, "_descriptionText").text);
            Assert.True(screen.gameObject.activeInHierarchy);
        }
    }
}
