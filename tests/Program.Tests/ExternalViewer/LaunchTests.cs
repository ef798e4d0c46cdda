// External viewer: launch on a published model (download, scene datas, UI, version check) and its error paths.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// The shared Servers fixture is requested but not stored, because these tests only need the
    /// servers running.
    /// </summary>
    public class LaunchTests : IClassFixture<Servers> {
        [Fact]
        public void OpensThePublishedModelWithItsTreeViewToolsAndFirstPage() {
            Assert.True(Play.Viewer());
            // The last scene requested must be the external viewer's scene.
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests.Last());
            // Single checks that exactly one mesh collider was loaded under SceneObjects.
            var cube = GameObject.Find("SceneObjects").GetComponentsInChildren<MeshCollider>().Single();
            Assert.Equal("Cube", cube.name);
            // The model list must map the loaded scene object back to a model entry.
            Assert.NotNull(ModelExternalViewer.Instance.GetObject3DList().GetModelOf(cube.gameObject));
            Assert.NotNull(Play.Ui<TreeView>("_TreeView"));
            Assert.NotNull(Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer"));
            Assert.Equal(1, ModelExternalViewer.Instance.GetNumberPOI());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void MobileWelcomePopupOpensAnExamplePlayerWithTheReturnButton() {
            Assert.True(Play.Viewer());
            ViewExternalViewer.Instance.LoadBackWelcomePageMobile();   // the header's "back to the examples"
            EngineHost.RunFrames(2);
            GameObject ret = Play.Get<GameObject>(Play.Ui<HeaderViewExternalViewer>("_header"), "_returnButton");
            // Two frames after going back to the welcome page, the return button is hidden and the
            // cube is unloaded.
            Assert.False(ret.activeSelf);
            Assert.Null(GameObject.Find("Cube"));

            Object.FindObjectOfType<MobileWelcomePopupViewExternalViewer>().OnClickExamplePlayer(2);
            // Polls, with a limit of 1500, until the example is fully loaded: the return button
            // shown, the model list initialised and the loading screen gone.
            Assert.True(Play.Until(() => ret.activeSelf && ModelExternalViewer.Instance.IsObject3DListInit() && !AbstractView.AbstractInstance.IsLoadingScreen, 1500));
            // The example's models are stored in a folder named by this id under the persistent
            // data path.
            Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(EngineHost.PersistentDataPath, "fc2255cd5e4c6f1cdd92b5d352a424d3559e4afe1c164", "Models3D")));
            Assert.Equal("Cube", GameObject.Find("SceneObjects").GetComponentsInChildren<MeshCollider>().Single().name);
            // The welcome popup is gone once the example has opened.
            Assert.Null(Object.FindObjectOfType<MobileWelcomePopupViewExternalViewer>());
        }

        [Fact]
        public void UnknownPublicationShowsTheMissingFilePopup() {
            // Play.Viewer returns false when the publication cannot be loaded.
            Assert.False(Play.Viewer(id: "no-such-document"));
            Assert.Equal("INTERNALM3PSYSAZA_LoadingFailedMissingFile", Play.ShownPopupMessageId());
            // The null-conditional operator and ?? 0 let this pass whether SceneObjects is missing
            // or simply has no children.
            Assert.Equal(0, GameObject.Find("SceneObjects")?.transform.childCount ?? 0);
        }
    }
}
