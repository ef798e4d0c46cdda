// External viewer: launch on a published model (download, scene datas, UI, version check) and its error paths.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    public class LaunchTests : IClassFixture<Servers> {
        [Fact]
        public void OpensThePublishedModelWithItsTreeViewToolsAndFirstPage() {
            Assert.True(Play.Viewer());
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests.Last());
            var cube = GameObject.Find("SceneObjects").GetComponentsInChildren<MeshCollider>().Single();
            Assert.Equal("Cube", cube.name);
            Assert.NotNull(ModelExternalViewer.Instance.GetObject3DList().GetModelOf(cube.gameObject));
            Assert.NotNull(Play.Ui<TreeView>("_TreeView"));
            Assert.NotNull(Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer"));
            Assert.Equal(1, ModelExternalViewer.Instance.GetNumberPOI());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void UnknownPublicationShowsTheMissingFilePopup() {
            Assert.False(Play.Viewer(id: "no-such-document"));
            Assert.Equal("INTERNALM3PSYSAZA_LoadingFailedMissingFile", Play.ShownPopupMessageId());
            Assert.Equal(0, GameObject.Find("SceneObjects")?.transform.childCount ?? 0);
        }
    }
}
