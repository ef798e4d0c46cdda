// my3DplayerGlobal: the player page (title, description, language, thumbnail; sequences; the other scenes; duplicate and delete) and its localisation CSV.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test opens the sample player through Play.OpenPlayer and calls the handlers of the
    /// player page and its sequence entries directly. It checks both the player held by
    /// GlobalModelManager and the copy the backend stores, which Stored fetches fresh each time.
    /// Edits are awaited with Play.Until because they reach the backend after the handler returns.
    /// The tests cover the page's fields, a sequence from creation to deletion, the scene each
    /// button requests, duplication and deletion of the player, the localisation CSV round trip and
    /// the recorder's settings.
    /// </summary>
    public class PlayerPageTests {
        static PlayerSequencesPageViewGlobal PlayerPage => Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView");
        /// <summary>
        /// Each access copies the page's private list, so an entry the page has replaced shows up
        /// as a different object on the next read.
        /// </summary>
        static SequenceViewGlobal[] Sequences => Play.Get<System.Collections.Generic.List<SequenceViewGlobal>>(PlayerPage, "_sequences").ToArray();
        static string Png => Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "thumbnail.png");

        /// <summary>
        /// The player is fetched on each call, so every assertion sees the backend's current copy
        /// of the current player.
        /// </summary>
        static JsonElement Stored(Servers s) =>
            JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + GlobalModelManager.Instance.CurrentPlayer.id)).RootElement;

        [Fact]
        public void PlayerPageSavesTitleDescriptionLanguageAndThumbnail() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            PlayerPage.OnPlayerNameEndEdit("Cube v2");
            Assert.True(Play.Until(() => Stored(s).GetProperty("name").GetString() == "Cube v2"), Play.Problems());   // saved before the user types the description
            PlayerPage.OnPlayerDescriptionEndEdit("A renamed cube");
            Assert.True(Play.Until(() => Stored(s).GetProperty("description").GetString() == "A renamed cube"), Play.Problems());
            // Saving the description keeps the name that was saved just before.
            Assert.Equal("Cube v2", Stored(s).GetProperty("name").GetString());

            // The language handler takes an index into the list of language names, so the index of
            // "EN" is looked up rather than written as a number.
            PlayerPage.OnClickOnLanguage(InternalLangManager.Instance.GetLangNames().IndexOf("EN"));
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentPlayer.language == "EN" && Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Play.Problems());
            Assert.Equal("EN", Stored(s).GetProperty("language").GetString());
            // The field is cleared first, as a user would clear it, so the restored text shows
            // that the page wrote the saved title back.
            PlayerPage._projectName.text = "";
            PlayerPage.OnPlayerNameEndEdit("");   // an empty title is refused: the page shows the saved one again
            Assert.Equal("Cube v2", PlayerPage._projectName.text);

            EngineHost.SetFileDialogAnswer(Png);
            PlayerPage.OnThumbnailButtonClick();
            // The thumbnail stays null until the upload has finished.
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentPlayer.thumbnail != null), Play.Problems());
            // The storage id held by the app must equal the one the backend stores.
            Assert.Equal(GlobalModelManager.Instance.CurrentPlayer.thumbnail.storageId, Stored(s).GetProperty("thumbnail").GetProperty("storageId").GetString());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// Each sequence is turned into "name|description", so one string checks both; a sequence
        /// with no description gives, for example, "Intro|".
        /// </summary>
        static string[] StoredSequences(Servers s) =>
            Stored(s).GetProperty("sequences").EnumerateArray().Select(q => q.GetProperty("name").GetString() + "|" + q.GetProperty("description").GetString()).ToArray();

        [Fact]
        public void SequencesAreCreatedRenamedDescribedDuplicatedAndDeleted() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            PlayerPage.OnClickNewSequenceButton();
            // The seeded player has one sequence, so the new one makes two and sits at index 1.
            Assert.True(Play.Until(() => Sequences.Length == 2), Play.Problems());
            SequenceViewGlobal added = Sequences[1];
            added.OnSequenceNameEndEdit("Intro");
            Assert.True(Play.Until(() => StoredSequences(s).Contains("Intro|")), Play.Problems());   // saved before the user types the description
            added.OnSequenceDescriptionEndEdit("First look");
            // The description is awaited in the app's model before the backend copy is checked.
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentPlayer.sequences[1].description == "First look"), Play.Problems());
            Assert.Contains("Intro|First look", StoredSequences(s));

            EngineHost.SetFileDialogAnswer(Png);
            added.OnThumbnailButtonClick();
            // After the thumbnail upload the entry at index 1 is a new object, so the copy below
            // uses the fresh entry rather than the older added.
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentPlayer.sequences[1].thumbnail != null && Sequences[1] != added), Play.Problems());
            Assert.Equal(JsonValueKind.Object, Stored(s).GetProperty("sequences")[1].GetProperty("thumbnail").ValueKind);

            Sequences[1].OnClickOnCopy();
            // Both the backend and the page must show three sequences before the delete.
            Assert.True(Play.Until(() => StoredSequences(s).Length == 3 && Sequences.Length == 3), Play.Problems());
            Sequences[0].OnClickOnDelete();
            Assert.True(Play.Until(() => StoredSequences(s).Length == 2 && Sequences.Length == 2), Play.Problems());
            // Deleting index 0 removes the seeded sequence, matched here by its seeded name and
            // description.
            Assert.DoesNotContain("Discover the cube|Two steps around the cube", StoredSequences(s));
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// LastOrDefault gives null while no scene has been requested, which keeps the condition
        /// false instead of throwing.
        /// </summary>
        static bool Asked(string scene) => Play.Until(() => EngineHost.SceneRequests.LastOrDefault() == scene);

        [Fact]
        public void PlayerPageOpensThePreviewTheStepEditorStraightOrInvertedAndTheModelViewer() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            // The id is kept so each scene can be checked to open on this sequence.
            string sequence = Sequences[0].Id;
            Sequences[0].OnClickOnPreview();
            Assert.True(Asked("my3DplayerPreview"), Play.Problems());
            Assert.Equal(sequence, GlobalModelManager.Instance.SequenceId);

            // Each scene request leaves the page, so the player is opened again before the next
            // button.
            Assert.True(Play.OpenPlayer(), Play.Problems());
            Sequences[0].OnClickOnEditSequence();
            Assert.True(Asked("my3DplayerStepsEditor"), Play.Problems());
            Assert.Equal(sequence, GlobalModelManager.Instance.SequenceId);
            // A plain edit leaves InverseCurrentSequence false; the inverse button below sets it
            // to true.
            Assert.False(My3DplayerManager.Instance.InverseCurrentSequence);

            Assert.True(Play.OpenPlayer(), Play.Problems());
            Sequences[0].OnClickOnInverseSequence();
            Assert.True(Asked("my3DplayerStepsEditor"), Play.Problems());
            Assert.True(My3DplayerManager.Instance.InverseCurrentSequence);

            Assert.True(Play.OpenPlayer(), Play.Problems());
            PlayerPage.OnClickOnEditPlayerPlayer();
            Assert.True(Asked("my3DplayerModelViewer"), Play.Problems());
        }

        [Fact]
        public void PlayerIsDuplicatedThenDeletedAfterConfirmation() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            // The id is kept as text so it can be matched against the raw JSON below.
            string original = GlobalModelManager.Instance.CurrentPlayer.id.ToString();
            PlayerPage.OnClickOnCopyPlayer();
            // The copy becomes the current player; ?. keeps the condition false while
            // CurrentPlayer is null during the reload.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences) && GlobalModelManager.Instance.CurrentPlayer?.id.ToString() != original), Play.Problems());
            string copy = GlobalModelManager.Instance.CurrentPlayer.id.ToString();

            PlayerPage.OnClickOnDeletePlayer();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            string stored = Play.Api(s, HttpMethod.Get, "players/");
            // Matching the text "id":N followed by a comma keeps one id from matching inside a
            // longer one; for example, "id":12, is not found in "id":123,.
            Assert.Contains("\"id\":" + original + ",", stored);
            Assert.DoesNotContain("\"id\":" + copy + ",", stored);
        }

        [Fact]
        public void LocalisationCsvIsSavedToAFileAndLoadedBack() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            string path = Path.Combine(EngineHost.PersistentDataPath, "texts.csv");
            EngineHost.SetFileDialogAnswer(path);
            PlayerPage.ShowSaveCSVDialogCoroutine();
            Assert.True(Play.Until(() => File.Exists(path)), Play.Problems());
            string csv = File.ReadAllText(path);
            // CSV fields are separated by semicolons, and the seeded sequence name appears as one
            // field.
            Assert.Contains(";Discover the cube;", csv);

            var latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            // The file is rewritten in ISO-8859-1 with an accented name, so loading it must read
            // that encoding for the name to arrive intact.
            File.WriteAllText(path, csv.Replace(";Discover the cube;", ";Découvrir le cube;"), latin1);
            EngineHost.SetFileDialogAnswer(path);
            PlayerPage.ShowOpenCsvDialogCoroutine();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences) && Stored(s).GetProperty("sequences")[0].GetProperty("name").GetString() == "Découvrir le cube"), Play.Problems());
            Assert.Equal("Découvrir le cube", GlobalModelManager.Instance.CurrentPlayer.sequences[0].name);
        }

        [Fact]
        public void LocalisationCsvSavedByTheProgramIsLoadedBackUnchanged() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            // Here the accented name is set in the app before saving, so the file that gets loaded
            // back is the one the app itself wrote.
            Sequences[0].OnSequenceNameEndEdit("Découvrir le cube");
            Assert.True(Play.Until(() => Stored(s).GetProperty("sequences")[0].GetProperty("name").GetString() == "Découvrir le cube"), Play.Problems());
            string path = Path.Combine(EngineHost.PersistentDataPath, "texts.csv");
            EngineHost.SetFileDialogAnswer(path);
            PlayerPage.ShowSaveCSVDialogCoroutine();
            Assert.True(Play.Until(() => File.Exists(path) && File.ReadAllText(path).Contains(";Découvrir le cube;")), Play.Problems());

            // A changed lastUpdated shows that loading the file saved the player again, even
            // though the name stays the same.
            string saved = Stored(s).GetProperty("lastUpdated").ToString();
            EngineHost.SetFileDialogAnswer(path);
            PlayerPage.ShowOpenCsvDialogCoroutine();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences) && Stored(s).GetProperty("lastUpdated").ToString() != saved), Play.Problems());
            Assert.Equal("Découvrir le cube", Stored(s).GetProperty("sequences")[0].GetProperty("name").GetString());
        }

        [Fact]
        public void RecorderSettingsTakeTheFolderAndResolutionThenStartTheSequencesRecording() {
            using var s = new Servers();
            Assert.True(Play.OpenPlayer(), Play.Problems());
            // This opens the recorder settings popup for the first sequence.
            Sequences[0].OnClickOnLauchRecorder();
            var recorder = Object.FindObjectOfType<RecorderSettingsPopupViewGlobal>();
            EngineHost.SetFileDialogAnswer("/tmp/records");
            recorder.SelectPath();
            Play.Type(recorder, "resolutionWidthText", "1281");
            recorder.LauchRecord();
            Assert.True(Object.FindObjectOfType<MessagePopupView>().gameObject.activeSelf);   // an odd width is refused
            Assert.False(My3DplayerManager.Instance.RecordCurrentSequence);
            // Both values are now even but under 100.
            Play.Type(recorder, "resolutionWidthText", "64");
            Play.Type(recorder, "resolutionHeightText", "48");
            recorder.LauchRecord();
            Assert.False(My3DplayerManager.Instance.RecordCurrentSequence);   // under 100 is refused

            Play.Type(recorder, "resolutionWidthText", "1280");
            Play.Type(recorder, "resolutionHeightText", "720");
            // The frame rate is chosen by index; index 1 gives the 30 checked below.
            recorder.SelectFPS(1);
            recorder.LauchRecord();
            Assert.True(Asked("my3DplayerPreview"), Play.Problems());
            Assert.True(My3DplayerManager.Instance.RecordCurrentSequence);
            // The chosen "/tmp/records" is stored with each slash turned into two backslashes; the
            // C# literal reads \\tmp\\records.
            Assert.Equal("\\\\tmp\\\\records", My3DplayerManager.Instance.PathChoose);
            Assert.Equal(1280, My3DplayerManager.Instance.ResolutionChooseWidth);
            Assert.Equal(720, My3DplayerManager.Instance.ResolutionChooseHeight);
            Assert.Equal(30, My3DplayerManager.Instance.ResolutionChooseFPS);
        }
    }
}
