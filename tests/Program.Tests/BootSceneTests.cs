// The boot scene: ControllerFatClientSceneSwitcher reads the deep link and asks for the preview or the external viewer.
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests {
    public class BootSceneTests {
        [Fact]
        public void BootOpensPreviewThenExternalViewerOnDeepLink() {
            EngineHost.Reset();
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(Host.Scenes.Boot);
            EngineHost.RunFrames(2);
            Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests[^1]);

            EngineHost.LoadFirstScene(Host.Scenes.Boot);
            EngineHost.ActivateDeepLink("my3dviewer:{%22type%22:%22externalViewer%22}");
            EngineHost.RunFrames(2);
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests[^1]);
        }

        // The boot copies StreamingAssets to the persistent folder; a link it can't read opens the preview.
        [Fact]
        public void BootCopiesStreamingAssetsAndAMalformedDeepLinkFallsBackToThePreview() {
            Play.Scene(Host.Scenes.Boot);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(EngineHost.PersistentDataPath, "settings.json")));
            foreach (string link in new[] { "my3dviewer:{%22type%22:", "my3dviewer:", "my3dviewer:{%22type%22:%22other%22}" }) {
                EngineHost.LoadFirstScene(Host.Scenes.Boot);
                EngineHost.ActivateDeepLink(link);
                EngineHost.RunFrames(2);
                Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests[^1]);
            }
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
