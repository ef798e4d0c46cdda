// The boot scene: ControllerFatClientSceneSwitcher copies StreamingAssets, reads the deep link and opens the preview or the external viewer.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests {
    public class BootSceneTests {
        // The boot scene started again and the OS's link sent to it: the scene it opens.
        static string Boot(string link) {
            EngineHost.LoadFirstScene(Host.Scenes.Boot);
            EngineHost.ActivateDeepLink(link);
            EngineHost.RunFrames(2);
            return EngineHost.SceneRequests[^1];
        }

        [Fact]
        public void BootCopiesStreamingAssetsAndOpensThePreviewOrTheExternalViewerOfTheLink() {
            Play.Scene(Host.Scenes.Boot);
            Assert.True(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "settings.json")));
            EngineHost.RunFrames(2);
            Assert.Equal("my3DplayerPreview", EngineHost.SceneRequests[^1]);   // no link on the command line
            Assert.Equal("my3DplayerExternalViewer", Boot("my3dviewer:{%22type%22:%22externalViewer%22}"));
            Assert.Equal("my3DplayerPreview", Boot("my3dviewer:{%22type%22:%22preview%22}"));
        }

        // A link the switcher can't use opens the preview: one without its build's prefix, or a type it doesn't know.
        // The myVRviewer build (the host's --vr) reads myvrviewer: links and opens the VR scenes.
        [Fact]
        public void ALinkWithoutTheBuildsPrefixOrWithAnUnknownTypeOpensThePreview() {
            Play.Scene(Host.Scenes.Boot);
            Assert.Equal("my3DplayerPreview", Boot("myvrviewer:{%22type%22:%22externalViewer%22}"));
            Assert.Equal("my3DplayerPreview", Boot("my3dviewer:{%22type%22:%22viewer%22}"));
            Assert.Empty(EngineHost.LoggedExceptions);

            Host.Scenes.VR = true;
            try {
                Play.Scene(Host.Scenes.Boot);
                Assert.Equal("my3DplayerExternalViewerVR", Boot("myvrviewer:{%22type%22:%22externalViewer%22}"));
                Assert.Equal("my3DplayerPreviewVR", Boot("my3dviewer:{%22type%22:%22externalViewer%22}"));
            } finally {
                Host.Scenes.VR = false;
            }
        }
    }
}
