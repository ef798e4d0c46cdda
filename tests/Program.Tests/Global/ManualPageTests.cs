// my3DplayerGlobal: a manual made from the players page; sequences added, reordered, removed, edited; duplicated, deleted, opened in the preview; its localisation CSV.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test builds a manual from the players page that holds both of the sample cube's
    /// sequences. It then acts on the manual page through its handlers and checks both the titles
    /// the page shows, read from private fields through Play.Get, and the manual stored on the
    /// backend, whose order comes from sequencesContainer sorted by order_id. The tests cover
    /// reordering, removing, copying, deleting and previewing the manual, the localisation CSV
    /// round trip in ISO-8859-1, and editing a sequence either in place or as a copy that takes its
    /// place in the manual.
    /// </summary>
    public class ManualPageTests {
        static ManuelSequencesPageViewGlobal ManualPage => Play.Page<ManuelSequencesPageViewGlobal>("_manuelSequencesPageView");
        /// <summary>
        /// Addable lists the sequence entries the page offers for the manual; each entry adds its
        /// sequence through OnClickOnAdd.
        /// </summary>
        static List<ManuelSequenceAddViewGlobal> Addable => Play.Get<List<ManuelSequenceAddViewGlobal>>(ManualPage, "_sequencesAdd");
        /// <summary>
        /// Titles reads each shown sequence's title in list order, so comparing it with an array
        /// checks the order the page shows.
        /// </summary>
        static string[] Titles => Play.Get<List<SequenceViewGlobal>>(ManualPage, "_sequences").Select(q => Play.Get<TMPro.TextMeshProUGUI>(q, "_titleSequenceText").text).ToArray();
        static SequenceViewGlobal Sequence(int i) => Play.Get<List<SequenceViewGlobal>>(ManualPage, "_sequences")[i];

        // The sample cube gets a second sequence; then, logged in, a manual made from the players page takes both: true once its page lists them.
        static bool NewManualWithTwoSequences(Servers s) {
            // The sample endpoint returns an array; its first element's id is taken as raw JSON
            // text, which is then used in URLs.
            string cube = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("id").ToString();
            // Adding "Second" gives the cube two sequences: the seeded "Discover the cube" and
            // this one.
            Play.Api(s, HttpMethod.Post, "players/" + cube + "/sequences", "{\"name\":\"Second\",\"description\":\"\"}");
            if (!Play.LogIn()) return false;
            var players = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            // The Manuel filter is chosen first, so the new player button below leads to the
            // manual page, as awaited next.
            Play.ClickFilter(players, PlayersPageViewGlobal.FilterPlayer.Manuel);
            players.OnClickNewPlayerButton();
            if (!Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences))) return false;
            foreach (string name in new[] { "Discover the cube", "Second" }) {
                // The count is read before each add so the wait can see the list grow by exactly
                // one before the next sequence is added.
                int count = Titles.Length;
                // Single throws unless exactly one entry's label ends with the name, so each name
                // must match one entry only; EndsWith allows text before the name in the label.
                Addable.Single(a => Play.Get<TMPro.TMP_Text>(a, "_name").text.EndsWith(name)).OnClickOnAdd();
                if (!Play.Until(() => Titles.Length == count + 1)) return false;
            }
            return true;
        }

        /// <summary>
        /// The backend's container list is sorted by order_id to get the manual's order; for
        /// example, entries (order_id 1, B) and (order_id 0, A) give [A, B].
        /// </summary>
        static string[] StoredSequenceIds(Servers s, string manual) =>
            JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "manuels/" + manual)).RootElement.GetProperty("sequencesContainer").EnumerateArray()
                .OrderBy(c => c.GetProperty("order_id").GetInt32()).Select(c => c.GetProperty("sequence_id").GetString()).ToArray();

        [Fact]
        public void ManualGetsSequencesInOrderIsDuplicatedDeletedAndPreviewed() {
            using var s = new Servers();
            Assert.True(NewManualWithTwoSequences(s), Play.Problems());
            string manual = GlobalModelManager.Instance.CurrentManuel.id.ToString();
            Assert.Equal(new[] { "Discover the cube", "Second" }, Titles);
            // Moving the first sequence down swaps the two titles, as awaited next.
            Sequence(0).OnClickOnDownArrow();
            Assert.True(Play.Until(() => Titles.SequenceEqual(new[] { "Second", "Discover the cube" })), Play.Problems());
            Sequence(0).OnClickOnDelete();
            Assert.True(Play.Until(() => Titles.SequenceEqual(new[] { "Discover the cube" })), Play.Problems());
            // Only one container entry remains on the backend after the delete.
            Assert.Single(JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "manuels/" + manual)).RootElement.GetProperty("sequencesContainer").EnumerateArray());

            ManualPage.OnClickOnCopyManual();
            // The copy becomes the current manual, so a changed id shows that the copy is open.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences) && GlobalModelManager.Instance.CurrentManuel.id.ToString() != manual), Play.Problems());
            ManualPage.OnClickOnDeleteManual();
            // Deleting asks for confirmation in a message popup, and validating it deletes the
            // copy.
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            // One manual remains on the backend: the original.
            Assert.Single(JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/")).RootElement.GetProperty("manuels").EnumerateArray());

            // Single both picks the remaining manual and checks that only one is listed.
            Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_manuels").Single().OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences)), Play.Problems());
            ManualPage.OnClickOnPreviewManual();
            // The preview is observed as a request for the preview scene.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerPreview"), Play.Problems());
        }

        [Fact]
        public void ManualsLocalisationCsvIsSavedToAFileAndLoadedBack() {
            using var s = new Servers();
            Assert.True(NewManualWithTwoSequences(s), Play.Problems());
            string manual = GlobalModelManager.Instance.CurrentManuel.id.ToString();
            string name = GlobalModelManager.Instance.CurrentManuel.name;
            string path = Path.Combine(EngineHost.PersistentDataPath, "manual.csv");
            EngineHost.SetFileDialogAnswer(path);
            ManualPage.ShowSaveCSVDialogCoroutine();
            Assert.True(Play.Until(() => File.Exists(path)), Play.Problems());
            string csv = File.ReadAllText(path);
            // The manual's name appears as a field between semicolons, the CSV's separator.
            Assert.Contains(";" + name + ";", csv);

            // The name is replaced by one with an accented letter and written in ISO-8859-1, so
            // loading the file back must read that encoding for the name to match.
            File.WriteAllText(path, csv.Replace(";" + name + ";", ";Notice de réglage;"), System.Text.Encoding.GetEncoding("iso-8859-1"));
            EngineHost.SetFileDialogAnswer(path);
            ManualPage.ShowOpenCsvDialogCoroutine();
            // The ?. keeps the condition false instead of throwing while CurrentManuel is null
            // during the reload.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences) && GlobalModelManager.Instance.CurrentManuel?.name == "Notice de réglage"), Play.Problems());
            Assert.Equal("Notice de réglage", JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "manuels/" + manual)).RootElement.GetProperty("name").GetString());
            // Loading the CSV changes the name only; the sequences and their order stay as they
            // were.
            Assert.Equal(new[] { "Discover the cube", "Second" }, Titles);
        }

        [Fact]
        public void AManualsSequenceIsEditedInItsPlayerOrAsACopyTakingItsPlace() {
            using var s = new Servers();
            Assert.True(NewManualWithTwoSequences(s), Play.Problems());
            string manual = GlobalModelManager.Instance.CurrentManuel.id.ToString();
            // ids holds the stored sequence ids in manual order, read before any edit.
            string[] ids = StoredSequenceIds(s, manual);
            Sequence(0).OnClickOnEditSequence();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();   // edit the sequence itself
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerStepsEditor"), Play.Problems());
            // The steps editor opens on the first stored sequence itself.
            Assert.Equal(ids[0], GlobalModelManager.Instance.SequenceId);
            Assert.True(My3DplayerManager.Instance.IsManual);   // the way back leads to the manual

            // Opening the steps editor left the Global scene, so the test logs in again to return
            // to the players page before reopening the manual.
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_manuels").Single().OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences)), Play.Problems());
            Sequence(0).OnClickOnEditSequence();
            Object.FindObjectOfType<MessagePopupView>().OnClickThirdButtonPopup();   // edit a copy
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerStepsEditor"), Play.Problems());
            string copy = GlobalModelManager.Instance.SequenceId;
            Assert.DoesNotContain(copy, ids);
            // The copy takes the first sequence's place in the stored manual and the second one
            // stays; for example, [A, B] becomes [copy, B].
            Assert.Equal(new[] { copy, ids[1] }, StoredSequenceIds(s, manual));
        }
    }
}
