// my3DplayerGlobal: the players page (filter kept in PlayerPrefs, open a player, a sample duplicated, the premium popup when the organisation is full),
// the premium list's pages, search and deletion, and the news.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class PlayersPageTests {
        /// <summary>
        /// A property rather than a stored list, so every use reads the page's "_players" field
        /// again; after a new log-in or a reload it gives the tiles now on screen, not those of an
        /// earlier page.
        /// </summary>
        static List<PlayerViewGlobal> Tiles => Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_players");

        /// <summary>
        /// Single throws when no tile or more than one is titled "Sample cube", so each use also
        /// checks there is exactly one. Hidden tiles stay in the list, which is how the filter
        /// checks can find the cube and see that it is inactive.
        /// </summary>
        static PlayerViewGlobal Cube => Tiles.Single(t => Title(t) == "Sample cube");
        /// <summary>
        /// The title text is the only key these tests use to find a tile.
        /// </summary>
        static string Title(PlayerViewGlobal tile) => Play.Get<TextMeshProUGUI>(tile, "_titlePlayer").text;

        /// <summary>
        /// Unpublished hides the cube, which is published. After the next start the cube is still
        /// hidden, so the filter came back from the first run. Published shows it again, and a
        /// click on it makes it the current player.
        /// </summary>
        [Fact]
        public void PlayersPageFilterIsKeptForTheNextStartAndAPlayerOpens() {
            // Each test starts its own servers and disposes of them when it ends, so the changes
            // made through the API don't carry over to other tests.
            using var s = new Servers();
            // Problems() is the assert's message, so a failed log-in reports what went wrong.
            Assert.True(Play.LogIn(), Play.Problems());
            Play.ClickFilter(Play.Page<PlayersPageViewGlobal>("_playersPageView"), PlayersPageViewGlobal.FilterPlayer.Unpublished);
            Assert.False(Cube.gameObject.activeSelf);

            // With nextStart the program starts again and keeps only what the first run saved.
            Assert.True(Play.LogIn(nextStart: true), Play.Problems());
            Assert.False(Cube.gameObject.activeSelf);
            Play.ClickFilter(Play.Page<PlayersPageViewGlobal>("_playersPageView"), PlayersPageViewGlobal.FilterPlayer.Published);
            Assert.True(Cube.gameObject.activeSelf);
            Cube.OnClickOnPlayer();
            // The page change is waited for with Until and not checked straight after the click.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Play.Problems());
            Assert.Equal("Sample cube", GlobalModelManager.Instance.CurrentPlayer.name);
        }

        /// <summary>
        /// With playerMaxAllowed at 0 the click leaves the page on Players and brings up a message
        /// popup. Its custom button makes the program open a URL, which EngineHost records. After
        /// the limit is raised to 3 and the user logs in again, the same button reaches NewPlayer.
        /// </summary>
        [Fact]
        public void NewPlayerIsRefusedWithThePremiumPopupWhenTheOrganisationIsFull() {
            using var s = new Servers();
            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"playerMaxAllowed\": 0}");
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            // This is checked straight after the click, with no waiting.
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

        /// <summary>
        /// Logs in as another account and shows the examples panel. Opening a sample must give a
        /// copy: the same name, an id other than the sample's, and the logged-in user as owner.
        /// </summary>
        [Fact]
        public void ASampleIsDuplicatedForACoworkerAndOpensAsHisPlayer() {
            using var s = new Servers();
            Assert.True(Play.LogIn("preview@example.com", "preview1234"), Play.Problems());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            Play.ClickFilter(page, PlayersPageViewGlobal.FilterPlayer.PlayersExample);
            Assert.True(Play.Get<GameObject>(page, "_panelPlayersExemple").activeInHierarchy);
            // GetComponentInChildren returns the first tile under the container, and the test
            // expects that tile to be the cube.
            PlayerViewGlobal sample = Play.Get<GameObject>(page, "_samplePlayersContainer").GetComponentInChildren<PlayerViewGlobal>();
            sample.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)), Play.Problems());
            ModelBackEndPlayer copy = GlobalModelManager.Instance.CurrentPlayer;
            Assert.Equal("Sample cube", copy.name);
            // The sample's Id is a string, so the copy's id is turned into one before they are
            // compared.
            Assert.NotEqual(sample.Id, copy.id.ToString());
            Assert.Equal(GlobalModelManager.Instance.UserId, copy.ownerId);
        }

        /// <summary>
        /// Tiles that are kept but deactivated don't count, so the arrays compared here are the
        /// visible titles in the list's order.
        /// </summary>
        static string[] Shown => Tiles.Where(t => t.gameObject.activeSelf).Select(Title).ToArray();

        // Global mode: a player ticked on its tile is deleted once confirmed; the page shows the others.
        [Fact]
        public void ATickedPlayerIsDeletedOnceConfirmed() {
            using var s = new Servers();
            Play.Api(s, HttpMethod.Post, "players/", "{\"name\":\"Second\",\"documentId\":\"sample-cube\",\"defaultState\":\"state\"}");
            int stored = Play.StoredPlayers(s);
            Assert.True(Play.LogIn(), Play.Problems());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            // Unity's isOn setter fires the toggle's onValueChanged listeners, the same as a click
            // would.
            Play.Get<Toggle>(Tiles.Single(t => Title(t) == "Second"), "_deleteToggle").isOn = true;
            Assert.True(Play.Get<Button>(page, "_deleteButton").interactable, Play.Problems());
            page.OnClickDeleteButton();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            // The page and its list are polled together until both have settled.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players) && Shown.SequenceEqual(new[] { "Sample cube" })), Play.Problems());
            Assert.Equal(stored - 1, Play.StoredPlayers(s));
        }

        // The premium list comes from the server a page at a time (8); the bar's pages, sort, per-page limit and search
        // ask the server again and the page shown stays the one chosen; after a deletion (once confirmed) the search and page are asked again.
        [Fact]
        public void PremiumListIsPagedSearchedAndAskedAgainAfterADeletion() {
            using var s = new Servers();
            // With 8 a page, the first page holds eight of the 10 and the second page holds Viewer
            // 2 and Viewer 1.
            for (int i = 9; i >= 1; i--) Play.NewViewer(s, "Viewer " + i);
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Play.Problems());
            var page = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            var bar = Play.Get<GameObject>(page, "_paginationSytemContainer").GetComponent<PaginationSystemGenerate>();
            Assert.Equal(new[] { "Sample cube", "Viewer 9", "Viewer 8", "Viewer 7", "Viewer 6", "Viewer 5", "Viewer 4", "Viewer 3" }, Shown);
            var navigation = Play.Get<UINavigationButton>(bar, "_navigationButtonPageViewer");
            Button next = Play.Get<Button>(navigation, "_nextButton"), previous = Play.Get<Button>(navigation, "_previousButton");
            // The arrows are polled because they change with the server's answer. On page one of
            // two, only next is enabled.
            Assert.True(Play.Until(() => next.interactable && !previous.interactable), Play.Problems());
            next.onClick.Invoke();
            Assert.True(Play.Until(() => Shown.SequenceEqual(new[] { "Viewer 2", "Viewer 1" })), Play.Problems());
            Assert.True(previous.interactable && !next.interactable);
            // The page stays the second one. With sorter 0 the 10 names come in order, so that
            // page becomes Viewer 8 and Viewer 9, and previous stays enabled.
            bar.OnClickSorterBy(0);
            Assert.True(Play.Until(() => Shown.SequenceEqual(new[] { "Viewer 8", "Viewer 9" })), Play.Problems());
            Assert.True(previous.interactable);
            // A limit of 16 fits all 10 players on one page, so both arrows are off.
            bar.OnClickChangeNumberPlayerViewerMaxPerPageShowOnList(16);
            Assert.True(Play.Until(() => Shown.Length == 10), Play.Problems());
            Assert.False(previous.interactable || next.interactable);

            // Return is held down only around the OnUpdateSelected call, the point where the
            // search text is expected to be sent. The nine viewers match and "Sample cube"
            // doesn't.
            bar.OnEndEditResearchText("Viewer");
            EngineHost.PressKey(KeyCode.Return);
            bar.OnUpdateSelected(null);
            EngineHost.ReleaseKey(KeyCode.Return);
            Assert.True(Play.Until(() => Shown.Length == 9 && Shown[0] == "Viewer 1"), Play.Problems());

            // The cast fails the test if the premium list doesn't use the premium tile type.
            var viewer5 = (PlayerViewGeneratePremium)Tiles.Single(t => Title(t) == "Viewer 5");
            viewer5.OnClickDeleteButton();
            // Cancelling has nothing to wait for. An Until that is never true just runs for a
            // while, so a request sent by mistake would have time to land before the count is
            // checked.
            Object.FindObjectOfType<MessagePopupView>().OnClickCancelPopup();
            Play.Until(() => false, 10);
            Assert.Equal(10, Play.StoredPlayers(s));
            viewer5.OnClickDeleteButton();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            // After confirming, the kept search and limit are asked again. That gives 8 viewers
            // with no cube, 9 stored players, and a bar reading "1 - 8/8".
            Assert.True(Play.Until(() => Play.Idle && Shown.Length == 8), Play.Problems());
            Assert.DoesNotContain("Viewer 5", Shown);
            Assert.DoesNotContain("Sample cube", Shown);
            Assert.Equal(9, Play.StoredPlayers(s));
            Assert.EndsWith("1 - 8/8", Play.Get<TextMeshProUGUI>(bar, "_containerTextNavigation").text);
        }

        /// <summary>
        /// Only news views placed straight under the object named "Canvas" count as popups; the
        /// panel's items sit under another parent.
        /// </summary>
        static NewsViewGlobal[] NewsPopups => Object.FindObjectsOfType<NewsViewGlobal>().Where(n => n.transform.parent.name == "Canvas").ToArray();

        /// <summary>
        /// "Do not show again" on the first popup means no popup at the next start. The panel still
        /// lists two items, and clicking the second opens it as a popup.
        /// </summary>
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
            // GetChild(1) is the second item in the container's order.
            Assert.True(Play.Until(() => items.childCount == 2));
            Assert.Empty(NewsPopups);
            items.GetChild(1).GetComponent<NewsViewGlobal>().OnClickOnNews();
            Assert.Equal("Welcome", Play.Get<TextMeshProUGUI>(NewsPopups.Single(), "_title").text);
            panel.OnClickOnOpenOnlineDoc();
            Assert.Equal(My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot, EngineHost.OpenedURLs.Last());
        }
    }
}
