// Helpers of the login/projects and generate tests: a page's serialized parts, the seed user's login through the login page and the program's next start.
using System.Reflection;
using TMPro;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public const string DemoMail = "demo@example.com", DemoPassword = "demo1234";

        // A (serialized, often private) field, as the scene file sets it.
        public static T Get<T>(object target, string field) => (T)EngineHost.GetField(target, field);

        // The page ViewGlobal instantiated for that field (_loginPageView, _playersPageView ...).
        public static T Page<T>(string field) => Get<T>(ViewGlobal.Instance, field);

        /// <summary>
        /// A page behind a loading screen does not count as shown.
        /// </summary>
        public static bool Idle => !ViewGlobal.Instance.IsLoadingScreen;
        public static bool On(ViewGlobal.GlobalPageView page) => Idle && ViewGlobal.Instance.GetCurrentPage() == page;

        // Typing in an input field: the text and its onValueChanged.
        public static void Type(object page, string field, string text) => Get<TMP_InputField>(page, field).text = text;

        // my3DplayerGlobal as a fresh program opens it, or in the mode a generate scene left (AbstractControler keeps it across scenes).
        // nextStart: the same persistent folder (PlayerPrefs) as the run before.
        public static void GlobalScene(UserMode mode = UserMode.Global, bool nextStart = false) {
            // The static flag outlives the previous test's scene, so it is set back to false here;
            // every start then sees it as a fresh process does.
            typeof(ControlerGlobal).GetField("_newsPopupShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            if (nextStart) Restart("my3DplayerGlobal", mode); else Scene("my3DplayerGlobal", mode);
        }

        // Opens my3DplayerGlobal, types the e-mail and password and clicks connect; true once the players page is shown.
        public static bool LogIn(string mail = DemoMail, string password = DemoPassword, UserMode mode = UserMode.Global, bool nextStart = false) {
            GlobalScene(mode, nextStart);
            // The fields are filled only once the login page is current and no loading screen is
            // up.
            Until(() => On(ViewGlobal.GlobalPageView.Login));
            var login = Page<LoginPageViewGlobal>("_loginPageView");
            Type(login, "_mailInputField", mail);
            Type(login, "_passwordInputField", password);
            login.OnConnectButtonClick();
            return Until(() => On(ViewGlobal.GlobalPageView.Players));
        }

        // Logs in and clicks the tile of that player: true once its page is shown. nextStart: as LogIn.
        public static bool OpenPlayer(string name = "Sample cube", bool nextStart = false) {
            if (!LogIn(nextStart: nextStart)) return false;
            var tiles = Get<System.Collections.Generic.List<PlayerViewGlobal>>(Page<PlayersPageViewGlobal>("_playersPageView"), "_players");
            // Find gives null when no tile has that title, so an unknown name throws here rather
            // than returning false.
            tiles.Find(t => Get<TextMeshProUGUI>(t, "_titlePlayer").text == name).OnClickOnPlayer();
            return Until(() => On(ViewGlobal.GlobalPageView.PlayerSequences));
        }

        // A click on a button of the players filter list: its selection, then the page's handler (the button's persistent call).
        public static void ClickFilter(PlayersPageViewGlobal page, PlayersPageViewGlobal.FilterPlayer filter) {
            Transform list = Get<Transform>(Get<GenericListView>(page, "_playersFilters"), "_container");
            // The filter's enum value is the child index, so the buttons under the container must
            // stay in the enum's order.
            list.GetChild((int)filter).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            page.OnClickPlayersFilter((int)filter);
        }

        // The program's next start: a fresh engine and scene, the same persistent folder (PlayerPrefs).
        public static void Restart(string name, UserMode mode = default) {
            // Read before Fresh resets the engine and set back after it, so the restarted program
            // finds the previous run's PlayerPrefs; Scene makes a new folder instead.
            string data = EngineHost.PersistentDataPath;
            Fresh(mode);
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(name);
        }
    }
}
