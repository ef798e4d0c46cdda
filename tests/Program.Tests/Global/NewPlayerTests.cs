// my3DplayerGlobal: a new player from a model file (the file dialog, the upload and conversion through GltfCommunicator,
// the model viewer opened with the converted document), a file the model refers to sent, ignored or left, updating a player's assembly,
// an empty name and a file that can't be converted.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test opens the new player page, answers the file dialog stub with a model path and
    /// presses the download button, then waits for the model viewer scene to be requested. It
    /// checks the conversion on the document server through DocumentStatus. A model whose texture
    /// lies in another folder makes the page list the missing file, which is then given, ignored or
    /// abandoned by leaving the page. Other tests replace an existing player's model, refuse that
    /// for a sample's copy, refuse an empty name, and show an error and return home for a file that
    /// can't be converted.
    /// </summary>
    public class NewPlayerTests {
        static NewPlayerPageViewGlobal NewPage => Play.Page<NewPlayerPageViewGlobal>("_newPlayerPageView");
        /// <summary>
        /// Cube is the seeded model file itself; a test copies it when the folder around it
        /// matters.
        /// </summary>
        static string Cube => Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "cube.glb");

        /// <summary>
        /// DocumentStatus asks the document server directly rather than through Servers; a
        /// successful answer gives the document's status field, and any failed answer is reported
        /// as "deleted".
        /// </summary>
        static string DocumentStatus(Servers s, string id) {
            using var http = new HttpClient();
            var answer = http.GetAsync(EditorConfigConst.DATAKITURL + "documents/" + id).Result;
            return answer.IsSuccessStatusCode ? JsonDocument.Parse(answer.Content.ReadAsStringAsync().Result).RootElement.GetProperty("status").GetString() : "deleted";
        }

        /// <summary>
        /// This is the panel the new player page shows when the model names a file that is not
        /// beside it.
        /// </summary>
        static GameObject MissingPart => Play.Get<GameObject>(NewPage, "_missingPartPage");

        // A plain .glb (no Assembly.xml beside it): converted, then shown in the model viewer with its part.
        [Fact]
        public void ModelFileIsConvertedThenOpensTheModelViewerAsANewPlayer() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
            // The cube is copied into a folder of its own, so no Assembly.xml sits beside it as it
            // does in the seed folder.
            string plain = Path.Combine(EngineHost.PersistentDataPath, "plain", "cube.glb");
            Directory.CreateDirectory(Path.GetDirectoryName(plain));
            File.Copy(Cube, plain);
            EngineHost.SetFileDialogAnswer(plain);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            // Without a typed name, the player takes the file's name without its extension:
            // cube.glb gives "cube".
            Assert.Equal("cube", My3DplayerManager.Instance.GetNewPlayerName());
            Assert.Equal("done", DocumentStatus(s, My3DplayerManager.Instance.GetNewPlayerModelId()));
            // Loading the converted model can take long, hence the limit of 3000 given to Until.
            Assert.True(Play.Until(() => Play.EditorLoaded && Play.Cube != null, 3000), Play.Problems());
        }

        // Logs in, opens the new player page, types the name (if any) and gives it a model whose texture file is elsewhere: true once the page lists the file missing.
        static bool NewPlayerMissingATexture(string name = null) {
            if (!Play.LogIn()) return false;
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            // A given name is both typed into the field and applied through OnSetTitle before the
            // model is chosen.
            if (name != null) {
                Play.Type(NewPage, "_playerNameInputField", name);
                NewPage.OnSetTitle(name);
            }
            EngineHost.SetFileDialogAnswer(Play.ModelReferringToAnImage("crate.glb", "steel.png"));
            NewPage.OnModelDownloadButtonClick();
            // Only the texture's file name is shown, for example "steel.png".
            return Play.Until(() => MissingPart.activeInHierarchy) && Play.Get<TMPro.TextMeshProUGUI>(NewPage, "_missingPartText").text == "steel.png";
        }

        [Fact]
        public void TypedNameAndTheMissingTextureChosenInTheDialogMakeTheNewPlayer() {
            using var s = new Servers();
            Assert.True(NewPlayerMissingATexture("Crate"), Play.Problems());
            // ModelReferringToAnImage placed the image at PersistentDataPath/steel.png, so the
            // same download button is now given that path as the missing file.
            EngineHost.SetFileDialogAnswer(Path.Combine(EngineHost.PersistentDataPath, "steel.png"));
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            Assert.Equal("Crate", My3DplayerManager.Instance.GetNewPlayerName());
            Assert.Equal("done", DocumentStatus(s, My3DplayerManager.Instance.GetNewPlayerModelId()));
        }

        [Fact]
        public void AMissingTextureIgnoredIsConvertedWithout() {
            using var s = new Servers();
            Assert.True(NewPlayerMissingATexture(), Play.Problems());
            // Ignoring the missing file lets the conversion go on without it.
            NewPage.OnIgnoreMissingPart();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            Assert.Equal("done", DocumentStatus(s, My3DplayerManager.Instance.GetNewPlayerModelId()));
        }

        [Fact]
        public void LeavingThePageWhileATextureIsMissingDeletesTheDocumentAndAnotherModelIsConvertedOnReturn() {
            using var s = new Servers();
            Assert.True(NewPlayerMissingATexture(), Play.Problems());
            // The conversion id is read from the communicator's private field before leaving, so
            // the document can still be checked afterwards.
            string left = Play.Get<string>(ResourcesManager.GltfCommunicator, "_conversionId");
            Play.Page<HeaderViewGlobal>("_headerView").OnHomeButtonClick();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            // Deleting the document can take a while, so the test polls with a limit of 60 until
            // the server no longer answers for it.
            Assert.True(Play.Until(() => DocumentStatus(s, left) == "deleted", 60), Play.Problems());

            // After the abandoned conversion, a new model must still convert through the same
            // page.
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            EngineHost.SetFileDialogAnswer(Cube);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            Assert.Equal("done", DocumentStatus(s, My3DplayerManager.Instance.GetNewPlayerModelId()));
        }

        [Fact]
        public void PlayersAssemblyIsReplacedByANewModelFile() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            string before = GlobalModelManager.Instance.CurrentPlayer.documentId;
            Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickChangeCAOFile();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
            // When a player's model is being replaced, the name field is locked.
            Assert.False(Play.Get<TMPro.TMP_InputField>(NewPage, "_playerNameInputField").interactable);
            EngineHost.SetFileDialogAnswer(Cube);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            // The document id stored after the viewer opens must differ from the one held before
            // the change.
            string stored = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("documentId").GetString();
            Assert.NotEqual(before, stored);
            Assert.Equal("done", DocumentStatus(s, stored));
        }

        [Fact]
        public void ACopyOfASampleKeepsItsAssembly() {
            using var s = new Servers();
            string sample = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("id").ToString();
            // The duplicate endpoint takes the title suffix in its path, where %20 is an encoded
            // space, so the copy is named "Sample cube copy".
            Play.Api(s, HttpMethod.Post, "players/" + sample + "/duplicate/tittlesuffix/%20copy", "{}");
            Assert.True(Play.OpenPlayer("Sample cube copy"), Play.Problems());
            Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickChangeCAOFile();
            // For this copy a message popup appears and the page stays on the player, so no new
            // model is asked for.
            Assert.True(Object.FindObjectOfType<MessagePopupView>().gameObject.activeSelf);
            Assert.True(Play.On(ViewGlobal.GlobalPageView.PlayerSequences));
        }

        [Fact]
        public void AnEmptyNameIsRefusedAndAFileThatCantBeConvertedShowsTheErrorAndReturnsHome() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            var name = Play.Get<TMPro.TMP_InputField>(NewPage, "_playerNameInputField");
            // proposed is the name the page filled in, which the refusal below is expected to
            // restore.
            string proposed = name.text;
            name.text = "";
            NewPage.OnSetTitle("");   // an empty name is refused: the proposed one comes back
            // FindObjectOfType(true) also finds inactive objects, so the popup is found while
            // hidden; it is reused below for the conversion error.
            var popup = Object.FindObjectOfType<MessagePopupView>(true);
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(proposed, name.text);
            popup.OnClickValidatePopup();

            string step = Path.Combine(EngineHost.PersistentDataPath, "part.step");
            // The file holds only the STEP header line, so it can't be converted into a model.
            File.WriteAllText(step, "ISO-10303-21;");
            EngineHost.SetFileDialogAnswer(step);
            NewPage.OnModelDownloadButtonClick();
            Assert.True(Play.Until(() => popup.gameObject.activeSelf), Play.Problems());
            popup.OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            // No request for the model viewer was made at any point in the test.
            Assert.DoesNotContain("my3DplayerModelViewer", EngineHost.SceneRequests);
        }
    }
}
