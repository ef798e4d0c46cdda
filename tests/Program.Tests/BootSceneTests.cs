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
    }
}
