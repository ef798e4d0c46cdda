// Job 7 of my3DplayerGlobal: a new player from a model file (the file dialog, the upload and conversion through GltfCommunicator,
// the model viewer opened with the converted document), updating a player's assembly, and a file that can't be converted.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class NewPlayerTests {
        static NewPlayerPageViewGlobal NewPage => Play.Page<NewPlayerPageViewGlobal>("_newPlayerPageView");
        static string Cube => Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "cube.glb");

        static string DocumentStatus(Servers s, string id) {
            using var http = new HttpClient();
            return JsonDocument.Parse(http.GetStringAsync(EditorConfigConst.DATAKITURL + "documents/" + id).Result).RootElement.GetProperty("status").GetString();
        }

        [Fact]
        public void ModelFileIsConvertedThenOpensTheModelViewerAsANewPlayer() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Dbg.Dump());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
            EngineHost.SetFileDialogAnswer(Cube);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Dbg.Dump());
            Assert.Equal("cube", My3DplayerManager.Instance.GetNewPlayerName());
            Assert.Equal("done", DocumentStatus(s, My3DplayerManager.Instance.GetNewPlayerModelId()));
        }

        [Fact]
        public void PlayersAssemblyIsReplacedByANewModelFile() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Dbg.Dump());
            string before = GlobalModelManager.Instance.CurrentPlayer.documentId;
            Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickChangeCAOFile();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
            Assert.False(Play.Get<TMPro.TMP_InputField>(NewPage, "_playerNameInputField").interactable);
            EngineHost.SetFileDialogAnswer(Cube);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Dbg.Dump());
            string stored = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("documentId").GetString();
            Assert.NotEqual(before, stored);
            Assert.Equal("done", DocumentStatus(s, stored));
        }

        [Fact]
        public void AFileThatCantBeConvertedShowsTheErrorAndReturnsHome() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Dbg.Dump());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            string step = Path.Combine(EngineHost.PersistentDataPath, "part.step");
            File.WriteAllText(step, "ISO-10303-21;");
            EngineHost.SetFileDialogAnswer(step);
            NewPage.OnModelDownloadButtonClick();
            var popup = Object.FindObjectOfType<MessagePopupView>(true);
            Assert.True(Play.Until(() => popup.gameObject.activeSelf), Dbg.Dump());
            popup.OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Dbg.Dump());
            Assert.DoesNotContain("my3DplayerModelViewer", EngineHost.SceneRequests);
        }
    }
}
