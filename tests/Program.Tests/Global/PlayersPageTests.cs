// Jobs 4 and 6 of my3DplayerGlobal: the players page (tiles, filter kept in PlayerPrefs, open a player, the premium popup when the organisation is full) and the news.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

namespace Program.Tests.Global {
    public class PlayersPageTests {
        static List<PlayerViewGlobal> Tiles => Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_players");

        [Fact]
        public void PlayersPageFiltersAndOpensAPlayer() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Dbg.Dump());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            PlayerViewGlobal cube = Tiles.Single(t => Play.Get<TMPro.TextMeshProUGUI>(t, "_titlePlayer").text == "Sample cube");

            page.OnClickPlayersFilter(3);
            Assert.Equal(3, PlayerPrefs.GetInt("PlayerFilterPlayersPage"));
            Assert.False(cube.gameObject.activeSelf);
            page.OnClickPlayersFilter(2);
            Assert.True(cube.gameObject.activeSelf);

            cube.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Dbg.Dump());
            Assert.Equal("Sample cube", GlobalModelManager.Instance.CurrentPlayer.name);
        }

        [Fact]
        public void NewPlayerIsRefusedWithThePremiumPopupWhenTheOrganisationIsFull() {
            using var s = new Servers();
            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"playerMaxAllowed\": 0}");
            Assert.True(Play.LogIn(), Dbg.Dump());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.True(ViewGlobal.Instance.GetCurrentPage() == ViewGlobal.GlobalPageView.Players);
            var popup = Object.FindObjectOfType<MessagePopupView>();
            Assert.NotNull(popup);
            popup.OnClickCustomButtonPopup();
            Assert.Equal("https://premium.example/", EngineHost.OpenedURLs.Last());

            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"playerMaxAllowed\": 3}");
            Assert.True(Play.LogIn(), Dbg.Dump());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer));
        }

        static NewsViewGlobal[] NewsPopups => Object.FindObjectsOfType<NewsViewGlobal>().Where(n => n.transform.parent.name == "Canvas").ToArray();

        [Fact]
        public void NewsPopUpUntilDoNotShowAgainAndOpenFromThePanel() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Dbg.Dump());
            var panel = Play.Get<NewsPanelViewGlobal>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_newsPanel");
            Assert.True(Play.Until(() => NewsPopups.Length == 1));
            NewsViewGlobal popup = NewsPopups.Single();
            Assert.Equal("New version", Play.Get<TMPro.TextMeshProUGUI>(popup, "_title").text);
            popup.OnClickOnDoNotShowAgain(true);
            popup.OnCloseNews();

            Assert.True(Play.LogIn(nextStart: true), Dbg.Dump());
            panel = Play.Get<NewsPanelViewGlobal>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_newsPanel");
            Transform items = Play.Get<Transform>(panel, "_newsContainer");
            Assert.True(Play.Until(() => items.childCount == 2));
            Assert.Empty(NewsPopups);
            items.GetChild(1).GetComponent<NewsViewGlobal>().OnClickOnNews();
            Assert.Equal("Welcome", Play.Get<TMPro.TextMeshProUGUI>(NewsPopups.Single(), "_title").text);
            panel.OnClickOnOpenOnlineDoc();
            Assert.Equal(My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot, EngineHost.OpenedURLs.Last());
        }
    }
}
