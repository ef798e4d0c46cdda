// The preview player's local players list (my3DplayerPreview): listing, adding by publication code, the sample players, a card's actions.
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Preview {
    public class PreviewPlayersTests {
        /// <summary>
        /// A serialized GameObject field of a page or a card, read by its name.
        /// </summary>
        static GameObject Go(object page, string field) => Play.Field<GameObject>(page, field);

        [Fact]
        public void PlayersListShowsFirstTimePopupThenTheAddedCardsAndTheirStateAfterARefresh() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            // Preview starts in a new data folder, so no local player exists and the first-time
            // popup is shown.
            Assert.True(Go(list, "_firstTimePopup").activeSelf);
            Assert.Empty(Play.Cards(list));

            var card = Play.AddByCode(list, "123456789");   // the seed's code (README)
            Assert.False(Go(list, "_firstTimePopup").activeSelf);
            Assert.Equal("Sample cube", card.Name);
            Assert.NotNull(Play.Field<Image>(card, "_imagePlayer").sprite);
            Assert.False(Go(card, "_expired").activeSelf);

            // The publication ends on the server: the refresh button marks the card expired
            Play.Api(s, HttpMethod.Delete, "publications/" + card.projectModel.GetId() + "/delete");
            // The refresh button's handler is invoked directly. The card stays listed and is only
            // marked expired.
            Play.Field<Button>(list, "_forceUpdateViewerFatClientButton").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Cards(list).Length == 1 && Go(Play.Cards(list)[0], "_expired").activeSelf));
        }

        // The list's pagination bar: filter, search typed in its field, sort by name and pages of one card.
        [Fact]
        public void PaginationFiltersSearchesSortsAndPagesTheCards() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            // Two players: a published copy named with the "-2" suffix, added first, and the
            // sample under a new code.
            Play.AddByCode(list, Play.PublishCopy(s, "-2"));
            Play.AddByCode(list, Play.NewPublicationCode(s));
            var cards = Play.Cards(list);
            Assert.Equal(2, cards.Length);
            var bar = list.GetComponentInChildren<PaginationSystemGenerate>();
            // Works on the cards captured above, keeps the active ones and orders them by their
            // place under their parent, which is the order on screen.
            string[] Shown() => cards.Where(c => c.gameObject.activeSelf).OrderBy(c => c.transform.GetSiblingIndex()).Select(c => c.Name).ToArray();
            // Mimics a user: the text set, its end-edit event raised, then the search button
            // clicked.
            void Search(string text) {
                var field = Play.Field<TMPro.TMP_InputField>(bar, "_currentResearchInputFieldTextMeshPro");
                field.text = text;
                field.onEndEdit.Invoke(field.text);
                Play.Field<Button>(bar, "_researchButton").onClick.Invoke();
            }

            // Both cards are players, so the MANUALS filter shows none of them.
            bar.OnClickChangeFilterShowOnList("MANUALS");
            Assert.Empty(Shown());
            bar.OnClickChangeFilterShowOnList("PLAYER");
            // Before any sort, the copy, added first, comes before the sample.
            Assert.Equal(new[] { "Sample cube-2", "Sample cube" }, Shown());
            Search("-2");
            Assert.Equal(new[] { "Sample cube-2" }, Shown());
            Search("manual");
            Assert.Empty(Shown());
            // "cube" matches both names again, so the sort below works on both cards.
            Search("cube");
            // Sorter 0 orders by name, and "Sample cube" comes first because it is a prefix of
            // "Sample cube-2".
            bar.OnClickSorterBy(0);
            Assert.Equal(new[] { "Sample cube", "Sample cube-2" }, Shown());

            // With one card per page, the first page shows only the first card, and the next
            // button is enabled until the last page.
            bar.OnClickChangeNumberPlayerViewerMaxPerPageShowOnList(1);
            Assert.Equal(new[] { "Sample cube" }, Shown());
            var next = Play.Field<Button>(Play.Field<UINavigationButton>(bar, "_navigationButtonPageViewer"), "_nextButton");
            Assert.True(next.interactable);
            next.onClick.Invoke();
            Assert.Equal(new[] { "Sample cube-2" }, Shown());
            Assert.False(next.interactable);
        }

        [Fact]
        public void PlayerAddedByTypedOrPastedCodeIsDownloadedAndListed() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var card = Play.AddByCode(list, Play.NewPublicationCode(s));
            string id = card.projectModel.GetId();
            string data = EngineHost.PersistentDataPath;
            // Adding a player writes its publication code to the local project list and downloads
            // its texts, its sequence XML and its 3D model archive into a folder named after its
            // id.
            Assert.Contains(card.projectModel.pubCode, File.ReadAllText(Path.Combine(data, "PROJECT_SELECTION", "ProjectList.json")));
            Assert.Contains("Sample cube", File.ReadAllText(Path.Combine(data, id, id + "_texts.csv")));
            Assert.True(File.Exists(Path.Combine(data, id, "XMLs", "SequenceSelection.xml")));
            Assert.True(File.Exists(Path.Combine(data, id, "Models3D", "Assembly.zip")));

            // Pasted from the clipboard into both code fields, then validated
            string code = Play.PublishCopy(s, "-2");
            // The clipboard is set first; the paste handler copies its text into both code fields,
            // the one with and the one without the VR player.
            GUIUtility.systemCopyBuffer = code;
            list.OnClickAddPlayerMenu();
            list.OnPastePublicationNumber();
            var field = Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithoutPlayerVR");
            Assert.Equal(code, field.text);
            Assert.Equal(code, Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithPlayerVR").text);
            // As TypeCode, but without reopening the add menu, which is already open.
            field.onEndEdit.Invoke(field.text);
            Play.Field<Button>(list, "_addPlayerCodeValidationButton").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Loaded() && Play.Cards(list).Any(c => c.Name == "Sample cube-2"), 3000));
            Assert.Equal(2, Play.Cards(list).Length);
        }

        [Fact]
        public void ShortCodeCannotBeValidatedTextIsNotPastedAndAnUnknownCodeIsRefused() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var field = Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithoutPlayerVR");
            var validate = Play.Field<Button>(list, "_addPlayerCodeValidationButton");
            list.OnClickAddPlayerMenu();
            // An eight-character code leaves the validate button disabled.
            field.text = "12345678";
            Assert.False(validate.interactable);
            // Clipboard text with letters is refused, so the paste leaves the field's text as it
            // was.
            GUIUtility.systemCopyBuffer = "SAMPLE01X";
            list.OnPastePublicationNumber();
            Assert.Equal("12345678", field.text);

            // A nine-digit code enables the button, but the servers know no such publication: a
            // message popup is shown, nothing is added to the local list, and ProjectList.json
            // does not record the code.
            Play.TypeCode(list, "999999999");
            Assert.True(validate.interactable);
            Assert.True(Play.Until(() => Play.Find<MessagePopupView>() is MessagePopupView p && p.gameObject.activeInHierarchy && Play.Loaded(), 3000));
            Assert.True(Go(list, "_firstTimePopup").activeSelf);
            Assert.False(Go(list, "_playersPanelGO").activeSelf);
            Assert.Empty(LocalProjectsManager.Instance.GetMergedList().m_Projects);
            Assert.DoesNotContain("999999999", File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "PROJECT_SELECTION", "ProjectList.json")));
        }

        [Fact]
        public void SamplePlayerListedFromServerIsAddedAndOpenedByAClick() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            // The sample players come from the servers; the seed has only one.
            list.DisplaySamplePlayers();
            Assert.True(Go(list, "_samplePlayersPanel").activeSelf);
            var samples = Go(list, "_samplePlayersContainer");
            Assert.True(Play.Until(() => samples.GetComponentsInChildren<PlayerViewPreview>().Length == 1));
            var sample = samples.GetComponentInChildren<PlayerViewPreview>();
            Assert.Equal("Sample cube", Play.Field<TMPro.TextMeshProUGUI>(sample, "_titlePlayer").text);
            // The card's image arrives after the card itself, hence the wait.
            Assert.True(Play.Until(() => Play.Field<Image>(sample, "_imagePlayer").sprite != null));

            // A click on a sample adds it to the local list under the seed's code and opens its
            // sequences; the opened project name is that local player's id.
            sample.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && !AbstractView.AbstractInstance.IsLoadingScreen, 3000));
            Assert.Equal("123456789", LocalProjectsManager.Instance.GetMergedList().m_Projects.Single().pubCode);
            Assert.Equal(LocalProjectsManager.Instance.GetMergedList().m_Projects[0].GetId(), ModelPreview.Instance.ProjectName);
        }

        [Fact]
        public void LocalPlayerIsUpdatedPlayedAndOpenedInTheExternalViewer() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var card = Play.AddByCode(list, Play.NewPublicationCode(s));
            string id = card.projectModel.GetId();

            // The player is renamed on the servers; the refresh button then brings the new name
            // onto the local card.
            Play.Api(s, HttpMethod.Put, "players/", "{\"id\":" + id + ",\"name\":\"Renamed cube\"}");
            Play.Field<Button>(list, "_forceUpdateViewerFatClientButton").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Cards(list).Any(c => c.Name == "Renamed cube") && !AbstractView.AbstractInstance.IsLoadingScreen));

            Play.Cards(list)[0].OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && !AbstractView.AbstractInstance.IsLoadingScreen));
            Assert.Equal(id, ModelPreview.Instance.ProjectName);
            // Home goes back to the list; PlayersList waits again for it to be rebuilt, and the
            // local card must still be there.
            Play.Find<SequencesSelectionViewPreview>().OnClickOnHome();
            list = Play.PlayersList();
            Assert.True(Play.Until(() => Play.Cards(list).Length == 1));

            Play.Cards(list)[0].OnClickOnViewer();
            // Only a wait of at most 10 frames for a new scene request; the assertions below check
            // which scene was requested last.
            Play.Until(() => EngineHost.SceneRequests.Count > 1, 10);
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests[^1]);
            Assert.Equal("sample-cube", My3DplayerManager.Instance.PublicationId);
        }

        [Fact]
        public void DeletingALocalPlayerAsksFirstThenRemovesItsFiles() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var card = Play.AddByCode(list, Play.NewPublicationCode(s));
            string folder = Path.Combine(EngineHost.PersistentDataPath, card.projectModel.GetId());

            // Delete asks first; the frames after Cancel would let a deletion run, yet the folder
            // and the card are still there.
            card.OnClickOnDeletePlayer();
            Play.Find<MessagePopupView>().OnClickCancelPopup();
            EngineHost.RunFrames(5);
            Assert.True(Directory.Exists(folder));
            Assert.Single(Play.Cards(list));

            card.OnClickOnDeletePlayer();
            Play.Find<MessagePopupView>().OnClickValidatePopup();
            // Once confirmed, the list falls back to the first-time popup because no player is
            // left, and the player's folder is removed from the data folder.
            Assert.True(Play.Until(() => Go(list, "_firstTimePopup").activeSelf && !Go(list, "_playersPanelGO").activeSelf));
            Assert.False(Directory.Exists(folder));
            Assert.Empty(LocalProjectsManager.Instance.GetMergedList().m_Projects);
        }
    }
}
