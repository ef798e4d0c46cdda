// Jobs 4-6 of my3DplayerGlobal: the players page (filter kept in PlayerPrefs, open a player, a sample duplicated, the premium popup when the organisation is full),
// the premium list's pages, search and deletion, and the news.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class PlayersPageTests {
        static List<PlayerViewGlobal> Tiles => Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_players");

        static PlayerViewGlobal Cube => Tiles.Single(t => Title(t) == "Sample cube");
        static string Title(PlayerViewGlobal tile) => Play.Get<TextMeshProUGUI>(tile, "_titlePlayer").text;

        [Fact]
        public void PlayersPageFilterIsKeptForTheNextStartAndAPlayerOpens() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Play.ClickFilter(Play.Page<PlayersPageViewGlobal>("_playersPageView"), PlayersPageViewGlobal.FilterPlayer.Unpublished);
            Assert.False(Cube.gameObject.activeSelf);

            Assert.True(Play.LogIn(nextStart: true), Play.Problems());
            Assert.False(Cube.gameObject.activeSelf);
            Play.ClickFilter(Play.Page<PlayersPageViewGlobal>("_playersPageView"), PlayersPageViewGlobal.FilterPlayer.Published);
            Assert.True(Cube.gameObject.activeSelf);
            Cube.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Play.Problems());
            Assert.Equal("Sample cube", GlobalModelManager.Instance.CurrentPlayer.name);
        }

        [Fact]
        public void NewPlayerIsRefusedWithThePremiumPopupWhenTheOrganisationIsFull() {
            using var s = new Servers();
            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"playerMaxAllowed\": 0}");
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.Equal(ViewGlobal.GlobalPageView.Players, ViewGlobal.Instance.GetCurrentPage());
            var popup = Object.FindObjectOfType<MessagePopupView>();
            Assert.NotNull(popup);
            popup.OnClickCustomButtonPopup();
            Assert.Equal("https://premium.example/", EngineHost.OpenedURLs.Last());

            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"playerMaxAllowed\": 3}");
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
        }

        [Fact]
        public void ASampleIsDuplicatedForACoworkerAndOpensAsHisPlayer() {
            using var s = new Servers();
            Assert.True(Play.LogIn("preview@example.com", "preview1234"), Play.Problems());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            Play.ClickFilter(page, PlayersPageViewGlobal.FilterPlayer.PlayersExample);
            Assert.True(Play.Get<GameObject>(page, "_panelPlayersExemple").activeInHierarchy);
            PlayerViewGlobal sample = Play.Get<GameObject>(page, "_samplePlayersContainer").GetComponentInChildren<PlayerViewGlobal>();
            sample.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Play.Problems());
            ModelBackEndPlayer copy = GlobalModelManager.Instance.CurrentPlayer;
            Assert.Equal("Sample cube", copy.name);
            Assert.NotEqual(sample.Id, copy.id.ToString());
            Assert.Equal(GlobalModelManager.Instance.UserId, copy.ownerId);
        }

        static string NewViewer(Servers s, string name) =>
            JsonDocument.Parse(Play.Api(s, HttpMethod.Post, "players/", "{\"name\":\"" + name + "\",\"documentId\":\"sample-cube\"}")).RootElement.GetProperty("id").ToString();

        static int StoredPlayers(Servers s) => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/")).RootElement.GetProperty("players").GetArrayLength();

        // Job 5: the premium list comes from the server a page at a time (8, newest first); the bar moves through the pages;
        // the search typed in the bar and the page shown are asked again of the server once a viewer is deleted (after its confirmation).
        [Fact]
        public void PremiumListIsPagedSearchedAndAskedAgainAfterADeletion() {
            using var s = new Servers();
            for (int i = 1; i <= 9; i++) NewViewer(s, "Viewer " + i);
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Play.Problems());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            var bar = Play.Get<GameObject>(page, "_paginationSytemContainer").GetComponent<PaginationSystemGenerate>();
            PlayerViewGlobal[] shown = Tiles.Where(t => t.gameObject.activeSelf).ToArray();
            Assert.Equal(8, shown.Length);
            Assert.Equal("Viewer 9", Title(shown[0]));
            var navigation = Play.Get<UINavigationButton>(bar, "_navigationButtonPageViewer");
            Button next = Play.Get<Button>(navigation, "_nextButton"), previous = Play.Get<Button>(navigation, "_previousButton");
            Assert.True(Play.Until(() => next.interactable && !previous.interactable), Play.Problems());
            next.onClick.Invoke();
            Assert.True(previous.interactable);
            Assert.False(next.interactable);
            bar.OnClickFirstNumberPage();
            Assert.True(next.interactable);

            bar.OnEndEditResearchText("Viewer 1");
            EngineHost.PressKey(KeyCode.Return);
            bar.OnUpdateSelected(null);
            EngineHost.ReleaseKey(KeyCode.Return);

            var viewer5 = (PlayerViewGeneratePremium)Tiles.Single(t => Title(t) == "Viewer 5");
            viewer5.OnClickDeleteButton();
            Object.FindObjectOfType<MessagePopupView>().OnClickCancelPopup();
            Play.Until(() => false, 10);
            Assert.Equal(10, StoredPlayers(s));
            viewer5.OnClickDeleteButton();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.Idle && Tiles.Count(t => t.gameObject.activeSelf) == 1), Play.Problems());
            Assert.Equal("Viewer 1", Title(Tiles.Single(t => t.gameObject.activeSelf)));
            Assert.Equal(9, StoredPlayers(s));
            Assert.EndsWith("1 - 1/1", Play.Get<TextMeshProUGUI>(bar, "_containerTextNavigation").text);
        }

        static NewsViewGlobal[] NewsPopups => Object.FindObjectsOfType<NewsViewGlobal>().Where(n => n.transform.parent.name == "Canvas").ToArray();

        [Fact]
        public void NewsPopUpUntilDoNotShowAgainAndOpenFromThePanel() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Assert.True(Play.Until(() => NewsPopups.Length == 1));
            NewsViewGlobal popup = NewsPopups.Single();
            Assert.Equal("New version", Play.Get<TextMeshProUGUI>(popup, "_title").text);
            popup.OnClickOnDoNotShowAgain(true);
            popup.OnCloseNews();

            Assert.True(Play.LogIn(nextStart: true), Play.Problems());
            var panel = Play.Get<NewsPanelViewGlobal>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_newsPanel");
            Transform items = Play.Get<Transform>(panel, "_newsContainer");
            Assert.True(Play.Until(() => items.childCount == 2));
            Assert.Empty(NewsPopups);
            items.GetChild(1).GetComponent<NewsViewGlobal>().OnClickOnNews();
            Assert.Equal("Welcome", Play.Get<TextMeshProUGUI>(NewsPopups.Single(), "_title").text);
            panel.OnClickOnOpenOnlineDoc();
            Assert.Equal(My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot, EngineHost.OpenedURLs.Last());
        }
    }
}
