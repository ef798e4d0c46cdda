// my3DplayerGlobal: log in (button, Return, stay connected and the next start's auto-login, wrong password, forgotten password), log out and the lost session.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test starts the stub servers and drives the login page, either through Play.LogIn or by
    /// focusing fields, typing and pressing keys through EngineHost. The outcome is read from the
    /// page ViewGlobal reports as current and from the user held by GlobalModelManager. The tests
    /// cover a successful login, a stay-connected login replayed after a restart, a refused
    /// password with the forgotten password link, log out from the header, and a session whose
    /// token the backend no longer accepts.
    /// </summary>
    public class LoginTests {
        /// <summary>
        /// Current asks ViewGlobal on each access, so polling conditions see page changes as they
        /// happen.
        /// </summary>
        static ViewGlobal.GlobalPageView Current => ViewGlobal.Instance.GetCurrentPage();

        [Fact]
        public void LogInShowsTheUsersPlayersAndHisName() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Assert.Equal("demo@example.com", GlobalModelManager.Instance.CurrentUser.email);
            Assert.Equal("Demo User", Play.Get<TextMeshProUGUI>(Play.Page<HeaderViewGlobal>("_headerView"), "_nameProfile").text);
            Assert.Contains(GlobalModelManager.Instance.CurrentUserPlayers.players, p => p.name == "Sample cube");
            // LoggedExceptions collects the exceptions the engine logged during the run, so an
            // empty list means the login raised none.
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void TabThenReturnWithStayConnectedLogsInAgainAtTheNextStart() {
            using var s = new Servers();
            Play.GlobalScene();
            // The test waits for idle without asserting, because the login page must be loaded
            // before Page can find it.
            Play.Until(() => Play.Idle);
            var login = Play.Page<LoginPageViewGlobal>("_loginPageView");
            // Stay connected is turned on before logging in, so that the restart below can log in
            // on its own.
            login.OnStayConnectedClick(true);
            var mail = Play.Get<TMP_InputField>(login, "_mailInputField");
            mail.ActivateInputField();
            // ActivateInputField takes effect over later frames, so focus is awaited (limit 5)
            // before typing; the Tab below must start from the mail field.
            Play.Until(() => mail.isFocused, 5);
            Play.Type(login, "_mailInputField", Play.DemoMail);
            EngineHost.PressKey(KeyCode.Tab);
            // The handler runs between PressKey and ReleaseKey, so Tab counts as held while it
            // runs; this is expected to move focus to the password field, as awaited below.
            login.OnUpdateSelected(null);
            EngineHost.ReleaseKey(KeyCode.Tab);
            Assert.True(Play.Until(() => Play.Get<TMP_InputField>(login, "_passwordInputField").isFocused, 5));
            Play.Type(login, "_passwordInputField", Play.DemoPassword);
            EngineHost.PressKey(KeyCode.Return);
            // The same pattern with Return submits the form from the password field.
            login.OnUpdateSelected(null);
            EngineHost.ReleaseKey(KeyCode.Return);
            Assert.True(Play.Until(() => Play.Idle && Current == ViewGlobal.GlobalPageView.Players), Play.Problems());

            // The restart reloads the Global scene with no further LogIn call; reaching Players
            // with the seed user's email shows that the stay-connected session was used.
            Play.Restart("my3DplayerGlobal");
            Assert.True(Play.Until(() => Play.Idle && Current == ViewGlobal.GlobalPageView.Players), Play.Problems());
            Assert.Equal("demo@example.com", GlobalModelManager.Instance.CurrentUser.email);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheForgottenPasswordLinkOpens() {
            using var s = new Servers();
            // LogIn returns false on a refusal rather than throwing, so the page's state can still
            // be checked afterwards.
            Assert.False(Play.LogIn(Play.DemoMail, "wrong"));
            var login = Play.Page<LoginPageViewGlobal>("_loginPageView");
            Assert.True(Play.Get<GameObject>(login, "_wrongPasswordGameObject").activeSelf);
            Assert.Equal(ViewGlobal.GlobalPageView.Login, Current);
            Assert.Null(GlobalModelManager.Instance.CurrentUser);

            login.OnForgetPasswordClick();
            // Only a substring is checked, so the host part of the opened URL is not fixed by the
            // test.
            Assert.Contains("forgot-password", EngineHost.OpenedURLs.Last());
        }

        [Fact]
        public void LogOutFromTheHeaderReturnsToTheLoginPage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Play.Page<HeaderViewGlobal>("_headerView").OnDeconnectButtonClick();
            Assert.True(Play.Until(() => Play.Idle && Current == ViewGlobal.GlobalPageView.Login), Play.Problems());
            // Exactly two requests for the Global scene are expected over the whole test, logging
            // in and logging out included.
            Assert.Equal(2, EngineHost.SceneRequests.Count(n => n == "my3DplayerGlobal"));
            Assert.False(GlobalModelManager.Instance.IsUserLog());
        }

        [Fact]
        public void ASessionRefusedWith401ReturnsToTheLoginPage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            // The token is replaced by one the backend does not accept, so the request made by the
            // profile click is refused with 401.
            ResourcesManager.backendCommunicator.SetToken("expired");
            Play.Page<HeaderViewGlobal>("_headerView").OnProfileButtonClick();
            // The app is expected to drop the session and return to the login page because of that
            // refusal.
            Assert.True(Play.Until(() => Play.Idle && Current == ViewGlobal.GlobalPageView.Login), Play.Problems());
            Assert.False(GlobalModelManager.Instance.IsUserLog());
        }
    }
}
