// The preview player's local players list (my3DplayerPreview): listing, adding by publication code, the sample players, a card's actions.
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Preview {
    public class PreviewPlayersTests {
        static GameObject Go(object page, string field) => Play.Field<GameObject>(page, field);

        [Fact]
        public void PlayersListShowsFirstTimePopupThenCardsThatFilterSearchPageAndRefresh() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            Assert.True(Go(list, "_firstTimePopup").activeSelf);
            Assert.Empty(Play.Cards(list));

            var card = Play.AddByCode(list, Play.NewPublicationCode(s));
            Assert.False(Go(list, "_firstTimePopup").activeSelf);
            Assert.Equal("Sample cube", card.Name);
            Assert.NotNull(Play.Field<Image>(card, "_imagePlayer").sprite);

            // The pagination bar's calls: filter, search, page
            int shown = -1;
            My3DplayerManager.Instance.FilterPaginationFatclient = "MANUALS";
            list.ApplyPaginationToPlayers(1, null, n => shown = n);
            Assert.Equal(0, shown);
            Assert.False(card.gameObject.activeSelf);
            My3DplayerManager.Instance.FilterPaginationFatclient = "PLAYER";
            list.ApplyPaginationToPlayers(1, "cube", n => shown = n);
            Assert.Equal(1, shown);
            Assert.True(card.gameObject.activeSelf);
            list.ApplyPaginationToPlayers(1, "manual", n => shown = n);
            Assert.Equal(0, shown);
            list.ApplyPaginationToPlayers(2, null, n => shown = n);
            Assert.False(card.gameObject.activeSelf);

            // The publication ends on the server: the refresh button marks the card expired
            Play.Api(s, HttpMethod.Delete, "publications/" + card.projectModel.GetId() + "/delete");
            Play.Field<Button>(list, "_forceUpdateViewerFatClientButton").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Cards(list).Length == 1 && Go(Play.Cards(list)[0], "_expired").activeSelf));
        }

        [Fact]
        public void PlayerAddedByPastedCodeIsDownloadedAndListed() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            string code = Play.NewPublicationCode(s);
            GUIUtility.systemCopyBuffer = code;
            list.OnClickAddPlayerMenu();
            list.OnPastePublicationNumber();
            Assert.Equal(code, Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithoutPlayerVR").text);
            Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithoutPlayerVR").onEndEdit.Invoke(code);
            Play.Field<Button>(list, "_addPlayerCodeValidationButton").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Cards(list).Any(c => c.projectModel.pubCode == code), 3000));

            string id = Play.Cards(list)[0].projectModel.GetId();
            string data = EngineHost.PersistentDataPath;
            Assert.Contains(code, File.ReadAllText(Path.Combine(data, "PROJECT_SELECTION", "ProjectList.json")));
            Assert.Contains("DefaultProjectPage", File.ReadAllText(Path.Combine(data, id, "XMLs", "SequenceSelection.xml")));
            Assert.True(File.Exists(Path.Combine(data, id, "Models3D", "Assembly.zip")));
            Assert.Contains("Sample cube", File.ReadAllText(Path.Combine(data, id, id + "_texts.csv")));
        }

        [Fact]
        public void CodeOfWrongLengthIsRefusedAndUnknownCodeShowsAnError() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var field = Play.Field<TMPro.TMP_InputField>(list, "_InputFieldWithoutPlayerVR");
            var validate = Play.Field<Button>(list, "_addPlayerCodeValidationButton");
            list.OnClickAddPlayerMenu();
            field.text = "12345678";
            Assert.False(validate.interactable);
            field.text = "999999999";
            Assert.True(validate.interactable);
            field.onEndEdit.Invoke(field.text);
            validate.onClick.Invoke();
            Assert.True(Play.Until(() => Play.Find<MessagePopupView>() != null && !AbstractView.AbstractInstance.IsLoadingScreen, 3000));
            Assert.Empty(Play.Cards(list));
            Assert.DoesNotContain("999999999", File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "PROJECT_SELECTION", "ProjectList.json")));
        }

        [Fact]
        public void SamplePlayerListedFromServerIsAddedAndOpenedByAClick() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            list.DisplaySamplePlayers();
            Assert.True(Go(list, "_samplePlayersPanel").activeSelf);
            var samples = Go(list, "_samplePlayersContainer");
            Assert.True(Play.Until(() => samples.GetComponentsInChildren<PlayerViewPreview>().Length == 1));
            var sample = samples.GetComponentInChildren<PlayerViewPreview>();
            Assert.Equal("Sample cube", Play.Field<TMPro.TextMeshProUGUI>(sample, "_titlePlayer").text);
            Assert.True(Play.Until(() => Play.Field<Image>(sample, "_imagePlayer").sprite != null));

            sample.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && !AbstractView.AbstractInstance.IsLoadingScreen, 3000));
            Assert.Equal("SAMPLE01", LocalProjectsManager.Instance.GetMergedList().m_Projects.Single().pubCode);
            Assert.Equal(LocalProjectsManager.Instance.GetMergedList().m_Projects[0].GetId(), ModelPreview.Instance.ProjectName);
        }

        [Fact]
        public void LocalPlayerIsUpdatedPlayedAndOpenedInTheExternalViewer() {
            using var s = new Servers();
            Play.Preview();
            var list = Play.PlayersList();
            var card = Play.AddByCode(list, Play.NewPublicationCode(s));
            string id = card.projectModel.GetId();

            Play.Api(s, HttpMethod.Put, "players/", "{\"id\":" + id + ",\"name\":\"Renamed cube\"}");
            card.OnClickOnUpdateButton();
            Assert.True(Play.Until(() => Play.Cards(list).Any(c => c.Name == "Renamed cube") && !AbstractView.AbstractInstance.IsLoadingScreen));

            Play.Cards(list)[0].OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && !AbstractView.AbstractInstance.IsLoadingScreen));
            Assert.Equal(id, ModelPreview.Instance.ProjectName);
            Play.Find<SequencesSelectionViewPreview>().OnClickOnHome();
            list = Play.PlayersList();
            Assert.True(Play.Until(() => Play.Cards(list).Length == 1));

            Play.Cards(list)[0].OnClickOnViewer();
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

            card.OnClickOnDeletePlayer();
            Play.Find<MessagePopupView>().OnClickCancelPopup();
            EngineHost.RunFrames(5);
            Assert.True(Directory.Exists(folder));
            Assert.Single(Play.Cards(list));

            card.OnClickOnDeletePlayer();
            Play.Find<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Go(list, "_firstTimePopup").activeSelf && !Go(list, "_playersPanelGO").activeSelf));
            Assert.False(Directory.Exists(folder));
            Assert.Empty(LocalProjectsManager.Instance.GetMergedList().m_Projects);
        }
    }
}
