// The boot scene: ControllerFatClientSceneSwitcher copies StreamingAssets, reads the deep link on the command line and opens the
// preview or the external viewer, which opens the link's publication.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests {
    /// <summary>
    /// The tests read and reset EngineHost's shared state (scene requests, persistent data path,
    /// Host.Scenes.VR), which is why the assembly turns off parallel test runs.
    /// </summary>
    public class BootSceneTests {
        // The program started with the link on its command line: the scene the boot scene opens.
        static string Boot(string link) {
            Play.Scene(Host.Scenes.Boot, link: link);
            // Two frames let the switcher act; the test reads the scene it requests, without
            // waiting for that scene to load.
            EngineHost.RunFrames(2);
            // Index 1 holds for every call only because each Play.Scene starts the request list
            // afresh: the first test's two Boot calls expect different scenes.
            return EngineHost.SceneRequests[1];
        }

        [Fact]
        public void BootCopiesStreamingAssetsAndOpensThePreviewOrTheExternalViewerOfTheLink() {
            Play.Scene(Host.Scenes.Boot);
            // This is checked before any frame runs, so the copy is done as the scene starts.
            Assert.True(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "settings.json")));
            EngineHost.RunFrames(2);
            Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests[^1]);   // no link on the command line
            Assert.Equal("my3DplayerExternalViewer", Boot("my3dviewer:{\"type\":\"externalViewer\"}"));
            Assert.Equal("my3DplayerPreview", Boot("my3dviewer:{\"type\":\"preview\"}"));
        }

        // A link the switcher can't use opens the preview: one without its build's prefix, or a type it doesn't know.
        // The myVRviewer build (the host's --vr) reads myvrviewer: links and opens the VR scenes.
        [Fact]
        public void ALinkWithoutTheBuildsPrefixOrWithAnUnknownTypeOpensThePreview() {
            Assert.Equal("my3DplayerPreview", Boot("myvrviewer:{\"type\":\"externalViewer\"}"));
            Assert.Equal("my3DplayerPreview", Boot("my3dviewer:{\"type\":\"viewer\"}"));
            Assert.Empty(EngineHost.LoggedExceptions);

            // This is a static build switch; the finally puts it back so later tests boot the
            // my3Dviewer build.
            Host.Scenes.VR = true;
            try {
                Assert.Equal("my3DplayerExternalViewerVR", Boot("myvrviewer:{\"type\":\"externalViewer\"}"));
                Assert.Equal("my3DplayerPreviewVR", Boot("my3dviewer:{\"type\":\"externalViewer\"}"));
            } finally {
                Host.Scenes.VR = false;
            }
        }

        // The web page's "open in my3Dviewer": the program started with the publication's link checks its version (a newer build is
        // offered, the user goes on without it), downloads the publication and shows its model in the external viewer.
        [Fact]
        public void ALinkOpensItsPublicationInTheExternalViewerAfterTheVersionCheck() {
            using var s = new SiteServers(("VersionControl/VersionControlExternalViewerPC.json", Shared.StartTests.Versions(newer: true, force: false)));
            Play.Scene(Host.Scenes.Boot, link: "my3dviewer:{\"type\":\"externalViewer\",\"publicationId\":\"" + Play.SampleDocument + "\"}");
            Assert.True(Play.Until(() => Play.ShownPopupMessageId() == "INTERNALM3PSYSAZA_UpdateVersionPopupMessage"), Play.Problems());
            Play.Popup().OnClickCancelPopup();
            Assert.True(Play.Until(() => ControlerExternalViewer.Instance.IsModelLoaded && !AbstractView.AbstractInstance.IsLoadingScreen, 1500), Play.Problems());
            Assert.True(Directory.Exists(Path.Combine(EngineHost.PersistentDataPath, Play.SampleDocument, "Models3D")));
            Assert.Equal("Cube", GameObject.Find("SceneObjects").GetComponentsInChildren<MeshCollider>().Single().name);
        }
    }
}
