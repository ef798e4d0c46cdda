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

        public static bool Idle => !ViewGlobal.Instance.IsLoadingScreen;
        public static bool On(ViewGlobal.GlobalPageView page) => Idle && ViewGlobal.Instance.GetCurrentPage() == page;

        // Typing in an input field: the text and its onValueChanged.
        public static void Type(object page, string field, string text) => Get<TMP_InputField>(page, field).text = text;

        // my3DplayerGlobal as a fresh program opens it, or in the mode a generate scene left (AbstractControler keeps it across scenes).
        public static void GlobalScene(UserMode mode = UserMode.Global) {
            AbstractControler.Mode = mode;
            typeof(ControlerGlobal).GetField("_newsPopupShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Scene("my3DplayerGlobal");
        }

        // Opens my3DplayerGlobal, types the e-mail and password and clicks connect; true once the players page is shown.
        public static bool LogIn(string mail = DemoMail, string password = DemoPassword, UserMode mode = UserMode.Global) {
            GlobalScene(mode);
            Program.Tests.Global.TempPatch.Global();
            Until(() => On(ViewGlobal.GlobalPageView.Login));
            var login = Page<LoginPageViewGlobal>("_loginPageView");
            Type(login, "_mailInputField", mail);
            Type(login, "_passwordInputField", password);
            login.OnConnectButtonClick();
            return Until(() => On(ViewGlobal.GlobalPageView.Players));
        }

        // The program's next start: a fresh engine and scene, the same persistent folder (PlayerPrefs).
        public static void Restart(string name) {
            string data = EngineHost.PersistentDataPath;
            EngineHost.Reset();
            Messenger.Cleanup();
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(name);
        }
    }
}
