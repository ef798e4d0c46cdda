// The controller of scene my3DplayerGlobal (GameObject "ControlerGlobal", _mode Global): session, pages and popups, projects, sequences, manuals, publication and organisation, through GlobalModelManager, ViewGlobal and My3DplayerManager.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ControlerGlobal : AbstractControler {
    /// <summary>
    /// Choices from the Global pages' download popup. OpenDownloadLinkForVersion maps them onto
    /// Utils' installers: EditorPremium to PCEditorInstaller, EditorPremiumPortable to
    /// PCEditorPortable.
    /// </summary>
    public enum DownloadVersion {
        EditorPremium,
        EditorPremiumPortable
    }

    /// <summary>
    /// Cached by Instance. Unity's overloaded == makes a destroyed controller compare equal to
    /// null, so after a scene change the getter searches again.
    /// </summary>
    private static ControlerGlobal instance;

    /// <summary>
    /// Looks up the scene object by name. When no object with that name exists, it builds one, so
    /// callers always get a ControlerGlobal rather than null from the lookup.
    /// </summary>
    public static ControlerGlobal Instance {
        get {
            if (instance == null) {
                GameObject controler = GameObject.Find("ControlerGlobal");
                if (controler == null) {   // myGenerate has none: its header's account menu calls one that never runs and opens the pages in my3DplayerGlobal
                    controler = new GameObject("ControlerGlobal");
                    // Deactivating the object before AddComponent means Unity does not run the new
                    // component's Awake or Start, so no page or login flow starts in that scene.
                    controler.SetActive(false);
                    controler.AddComponent<ControlerGlobal>();
                }
                // If a found "ControlerGlobal" object has no ControlerGlobal component, instance
                // stays null and the next get searches again.
                instance = controler.GetComponent<ControlerGlobal>();
            }
            return instance;
        }
    }

    // The Global pages have no 3D model.
    protected override AbstractModel AbstractModel {
        // Returns null on every call; nothing in this class reads it.
        get { return null; }
    }

    // PlayerPrefs keys of the login page.
    private const string SAVEDLOGINKEY = "GlobalSavedLogin";
    private const string SAVEDPASSWORDKEY = "GlobalSavedPassword";
    private const string STAYCONNECTEDKEY = "GlobalStayConnected";
    /// <summary>
    /// Holds, as a string, the timestamp of the latest news at the moment "do not show again" was
    /// ticked. NewsReceived compares new news against it.
    /// </summary>
    private const string STOPSHOWNEWSKEY = "lastCheckStopShowNews";

    // The password GlobalModelManager reads as "no password" (its default value).
    private const string NOPASSWORD = "W4NfE9yCvh";
    // The placeholder the old publication page sends for "no password".
    private const string DEFAULTPUBLICATIONPASSWORD = "<DEFAULT_PUBLICATION_PASSWORD>";

    // Publication lifetimes in ms: the "1" choice of the pages is one minute (a test delay), the others are days; the free plan ends after 4 days.
    private const long MINUTEINMS = 60L * 1000L;
    /// <summary>
    /// 24 × 60 × 60 × 1000 = 86,400,000, computed in long so that multiplying by a number of days
    /// cannot overflow.
    /// </summary>
    private const long DAYINMS = 24L * 60L * 60L * 1000L;
    /// <summary>
    /// Applied by SendPublicationParameters to every non-premium user, whatever they chose: 4 ×
    /// 86,400,000 = 345,600,000 ms.
    /// </summary>
    private const int FREEPUBLICATIONDAYS = 4;

    /// <summary>
    /// Chosen by OpenForgetPasswordUrl when isM3PAccount is true; the constant below is used
    /// otherwise.
    /// </summary>
    private const string FORGETPASSWORDURLM3P = "https://m3p.product.example/forgot-password";
    private const string FORGETPASSWORDURLPORTAL = "https://portal.product.example/forgot-password";

    // A page asked from myGenerate, opened once my3DplayerGlobal has reloaded the user's data.
    private static Action<ControlerGlobal> _openAfterSceneChange = null;

    // The news popup shows once per run.
    private static bool _newsPopupShown = false;

    // Global mode lists the players once per scene: the page keeps its tiles, so a changed list reloads the scene.
    private bool _isPlayersListSet = false;
    /// <summary>
    /// Set by OnProjectsChanged and ReloadAllBackEndDataThenStart, and cleared when a players list
    /// has been drawn. OpenHomePage reads it to choose between reusing the tiles and reloading the
    /// scene.
    /// </summary>
    private bool _isPlayersListChanged = false;

    /// <summary>
    /// Read through the singleton on each access, so the view of the current scene is used after a
    /// scene change.
    /// </summary>
    private ViewGlobal View {
        get { return ViewGlobal.Instance; }
    }

    private GlobalModelManager Model {
        get { return GlobalModelManager.Instance; }
    }

    private static bool IsGenerateMode {
        // True for both generate modes. In these modes the home page fetches paginated players,
        // skips the news, and sends some flows to the publication page.
        get { return Mode == UserMode.Generate3D || Mode == UserMode.GenerateVR; }
    }

    #region MonoBehaviour
    protected override void Awake() {
        base.Awake();
        // Runs in Awake, after the base setup, so translated strings are ready before Start opens
        // any page. CreateNewManuel, for example, reads one.
        InternalLangManager.Instance.Init();
    }

    protected override void Start() {
        base.Start();

        // A user already logged in when the scene starts skips the login page. The header name is
        // set and the project kept in the model is reopened.
        if (Model.IsUserLog()) {
            View.SetNameProfileHeader();
            ReloadAndOpenCurrentProjectPage();
        } else {
            // The login page's Start logs in with the saved values, or hides the loading screen; it does neither for a known user.
            View.OpenPage(ViewGlobal.GlobalPageView.Login);
            if (Model.CurrentUser != null) {
                View.HideLoadingScreen();
            }
        }
    }
    #endregion MonoBehaviour

    #region Session
    public void TryLogin(string login, string password) {
        // Login can be called from other pages, for example with saved values. The login page is
        // shown first so that a failure message has somewhere to appear.
        if (View.GetCurrentPage() != ViewGlobal.GlobalPageView.Login) {
            View.OpenPage(ViewGlobal.GlobalPageView.Login);
        }
        View.ShowLoadingScreen();

        // On success the loading screen stays up. The home page flow started after the user data
        // arrives is what hides it.
        Model.CheckLoginWithLoginAndPassword(login, password, (bool success) => {
            if (!success) {
                // A failed check clears the model's login info, so no half-set credentials remain
                // for later calls.
                Model.SetLoginInfo(string.Empty, string.Empty);
                View.HideLoadingScreen();
                View.ShowLoginFailedLoginPage();
                return;
            }

            // Saves only after the backend accepts the credentials. The stay-connected preference
            // is read at this moment, so SaveStayConnected must run before TryLogin for the
            // password to be kept.
            SaveLoginAndPassword(login, password);
            Model.GetUserForLoginAndPassword(() => {
                View.SetNameProfileHeader();
                OpenHomePage();
            });
        });
    }

    // [login, password] when a login was saved, else an empty list.
    public List<string> GetSavedLoginAndPassword() {
        // The list has two items only when a login key exists. The second item is "" when stay
        // connected was off, so callers must check Count and not just the password.
        List<string> loginInfo = new List<string>();
        if (PlayerPrefs.HasKey(SAVEDLOGINKEY)) {
            loginInfo.Add(PlayerPrefs.GetString(SAVEDLOGINKEY, ""));
            loginInfo.Add(PlayerPrefs.GetString(SAVEDPASSWORDKEY, ""));
        }
        return loginInfo;
    }

    public bool GetSavedStayConnectedValue() {
        // PlayerPrefs has no bool, so 1 means true; a missing key reads as 0, which is false.
        return PlayerPrefs.GetInt(STAYCONNECTEDKEY, 0) == 1;
    }

    public void SaveStayConnected(bool stayConnected) {
        PlayerPrefs.SetInt(STAYCONNECTEDKEY, stayConnected ? 1 : 0);
        // Unticking wipes the stored password at once; the login itself is kept.
        if (!stayConnected) {
            PlayerPrefs.SetString(SAVEDPASSWORDKEY, "");
        }
        PlayerPrefs.Save();
    }

    // The password is kept only for "stay connected".
    private void SaveLoginAndPassword(string login, string password) {
        PlayerPrefs.SetString(SAVEDLOGINKEY, login);
        // With stay connected off, an empty string is stored, so GetSavedLoginAndPassword returns
        // [login, ""].
        PlayerPrefs.SetString(SAVEDPASSWORDKEY, GetSavedStayConnectedValue() ? password : "");
        PlayerPrefs.Save();
    }

    public void OpenForgetPasswordUrl(bool isM3PAccount) {
        Utils.OpenURLInNewTab(isM3PAccount ? FORGETPASSWORDURLM3P : FORGETPASSWORDURLPORTAL);
    }

    // Log out (the header's button, or a 401 from the backend): forget the session and show the login page on a fresh scene.
    public void OnDeconnectHeader() {
        // The token is dropped first, then the model's login info and local data. A new scene then
        // finds no logged-in user, and its Start opens the login page.
        ResourcesManager.backendCommunicator.ClearToken();
        Model.SetLoginInfo(string.Empty, string.Empty);
        Model.CleanLocalDataVariable();
        // No scene load is requested while one is already in progress.
        if (!My3DplayerManager.Instance.IsLoadingScene) {
            My3DplayerManager.Instance.OpenGlobalScene();
        }
    }

    // Reload all the user's data from the backend, then show the home page.
    public void ReloadAllBackEndDataThenStart() {
        View.ShowLoadingScreen();
        // The current project is cleared before the reload, so the home page comes up with no
        // project selected.
        Model.EmptyCurrentProjectAndSequence();
        // Marking the list as changed makes OpenHomePage reload the scene when tiles were already
        // drawn, instead of showing stale ones.
        _isPlayersListChanged = true;
        Model.ForceCleanUpdateAll(OpenHomePage);
    }

    // On entering the scene with a user: reload the lists, then show the page of the project kept by the model (or the home page).
    private void ReloadAndOpenCurrentProjectPage() {
        View.ShowLoadingScreen();
        // Only the project's id survives: the lists, the sequence and the associated viewer/player are read again.
        string projectId = Model.CurrentProject != null ? Model.CurrentProjectId : Model.ProjectId;
        // Clearing the local data also clears the current project. That is why its id was captured
        // just above.
        Model.CleanLocalDataVariable();

        // Rights are fetched first and the players list second. Only once both have arrived is the
        // saved id looked up again in the fresh lists.
        Model.GetOrganisationRightsForCurrentUser((ModelBackEndOrganisationRights rights) => {
            Model.GetAllPlayerForCurrentUser((ModelBackEndPlayers players) => {
                if (string.IsNullOrEmpty(projectId)) {
                    Model.EmptyCurrentProjectAndSequence();
                } else {
                    Model.SetProjectId(projectId);
                    // The id may match nothing in the new lists, for example a project deleted
                    // elsewhere. The selection is then emptied and the home page opens instead.
                    if (Model.CurrentProject == null) {
                        Model.EmptyCurrentProjectAndSequence();
                    }
                }
                OpenPageForCurrentProject();
            });
        });
    }

    private void OpenPageForCurrentProject() {
        // A page requested from myGenerate wins over the normal choice. It is taken and cleared
        // before it runs, so a later entry into the scene does not repeat it.
        if (_openAfterSceneChange != null) {
            Action<ControlerGlobal> open = _openAfterSceneChange;
            _openAfterSceneChange = null;
            // Hidden here because some requested pages, such as the profile page, never hide the
            // loading screen themselves.
            View.HideLoadingScreen();
            open(this);
            return;
        }
        bool openPublication = My3DplayerManager.Instance.OpenPublicationPage;
        // The flag is consumed on this entry, so only the scene load that asked for the
        // publication page opens it.
        My3DplayerManager.Instance.OpenPublicationPage = false;

        if (Model.CurrentProject == null) {
            OpenHomePage();
        } else if (openPublication || IsGenerateMode) {
            OpenPublicationPageForCurrentProject();
        } else {
            OpenSequencesPageForCurrentProject();
        }
    }

    private void OnProjectsChanged() {
        // Only marks the list as stale. The backend is not called again until OpenHomePage reloads
        // the scene.
        _isPlayersListChanged = true;
    }
    #endregion Session

    #region Pages and popups
    public void OpenHomePage() {
        // Every path to the home page starts by dropping the current project and sequence.
        Model.EmptyCurrentProjectAndSequence();

        // In Global mode, tiles already on the page are reused when nothing changed. A changed
        // list reloads the whole scene, because the page keeps its tiles.
        if (!IsGenerateMode && _isPlayersListSet) {
            if (_isPlayersListChanged) {
                View.ShowLoadingScreen();
                My3DplayerManager.Instance.OpenGlobalScene();
                return;
            }
            View.OpenPage(ViewGlobal.GlobalPageView.Players);
            View.HideLoadingScreen();
            return;
        }

        // Reached on the first visit in a scene, and on every visit in a generate mode.
        View.ShowLoadingScreen();
        Model.GetOrganisationRightsForCurrentUser((ModelBackEndOrganisationRights rights) => {
            View.OpenPage(ViewGlobal.GlobalPageView.Players);
            // The page is opened and limited by the user's rights before the players list arrives.
            View.UpdatePlayerUIWithOrganisationRigthsPlayersPage();

            // The same handler serves both kinds of list fetch. It marks the list as set and
            // current, then hides the loading screen.
            Callback<ModelBackEndPlayers> playersReceived = (ModelBackEndPlayers players) => {
                View.UpdatePlayers(players);
                _isPlayersListSet = true;
                _isPlayersListChanged = false;
                View.HideLoadingScreen();
            };
            if (IsGenerateMode) {
                Model.GetPaginationInfoForCurrentUser(playersReceived);
            } else {
                Model.GetAllPlayerForCurrentUser(playersReceived);
            }

            // These requests start right away and do not wait for the players list.
            LoadSamplePlayersIfNeeded();
            if (!IsGenerateMode) {
                Model.GetNews(NewsReceived);
            }
        });
    }

    private void LoadSamplePlayersIfNeeded() {
        // Samples are fetched once per view. Later calls, including DisplayPopUpSamplePlayer,
        // reuse what the view holds.
        if (!View.HasSamplePlayersBeenLoaded()) {
            Model.GetAllSamplePlayer(View.UpdateSamplePlayers);
        }
    }

    private void NewsReceived(NewsList news) {
        // The panel is refreshed on every call. Only the popup below is limited.
        View.UpdateNewsPanel(news);

        News latest = GetLatestNews(news);
        // At most one automatic popup per run, and none when there is no news.
        if (latest == null || _newsPopupShown) {
            return;
        }
        long stopTimestamp;
        long latestTimestamp;
        if (PlayerPrefs.HasKey(STOPSHOWNEWSKEY)) {
            // Both values must parse as long, and the latest must be strictly newer. For example,
            // with key "100", a latest timestamp of "120" pops up, while "100" or an unparsable
            // value does not.
            bool isNewer = long.TryParse(latest.timestamp, out latestTimestamp) && long.TryParse(PlayerPrefs.GetString(STOPSHOWNEWSKEY), out stopTimestamp) && latestTimestamp > stopTimestamp;
            if (!isNewer) {
                return;
            }
            // A newer news item clears the stop key, so "do not show again" applies only to news
            // up to the one seen when it was ticked.
            PlayerPrefs.DeleteKey(STOPSHOWNEWSKEY);
        }
        _newsPopupShown = true;
        View.OpenNewsPopup(latest, true);
    }

    private static News GetLatestNews(NewsList news) {
        News latest = null;
        // Starts below every value, so the first item is always taken.
        long latestTimestamp = long.MinValue;
        if (news == null || news.news == null) {
            return null;
        }
        foreach (News item in news.news) {
            long timestamp;
            if (!long.TryParse(item.timestamp, out timestamp)) {
                // Unparsable timestamps rank below every parsed one. When all are unparsable, the
                // first item is returned, since later equal values are not strictly greater.
                timestamp = long.MinValue + 1;
            }
            // Strictly greater, so among equal timestamps the earliest item in the list is kept.
            // An empty list returns null.
            if (latest == null || timestamp > latestTimestamp) {
                latest = item;
                latestTimestamp = timestamp;
            }
        }
        return latest;
    }

    public void OpenNewsPopup(News news) {
        // Opened from the news panel, with false where NewsReceived's automatic popup passes true.
        View.OpenNewsPopup(news, false);
    }

    // The "do not show again" box: ticked, the news seen so far stop popping up; ticked again, they come back.
    public void OnDoNotShowAgainNewsPopup() {
        // Acts as a toggle on the key's presence. A second click deletes it, and the next
        // NewsReceived then shows the latest news again, if this run has not already shown a
        // popup.
        if (PlayerPrefs.HasKey(STOPSHOWNEWSKEY)) {
            PlayerPrefs.DeleteKey(STOPSHOWNEWSKEY);
        } else {
            News latest = GetLatestNews(Model.News);
            // Without news or a timestamp, it stores DateTime.Now.ToFileTime(), a count of
            // 100-nanosecond intervals since 1601.
            PlayerPrefs.SetString(STOPSHOWNEWSKEY, latest != null && !string.IsNullOrEmpty(latest.timestamp) ? latest.timestamp : DateTime.Now.ToFileTime().ToString());
        }
        PlayerPrefs.Save();
    }

    // From myGenerate: the page is opened in my3DplayerGlobal.
    private bool OpenInGlobalScene(Action<ControlerGlobal> open) {
        // Returns false outside myGenerate, so the caller opens its page in the current scene.
        if (!Utils.IsOnSceneWanted(ScenesNames.myGenerate)) return false;
        // Stored in a static field so that it survives the scene load. The new scene's controller
        // runs it from OpenPageForCurrentProject once the user's data is back.
        _openAfterSceneChange = open;
        My3DplayerManager.Instance.OpenGlobalScene();
        return true;
    }

    public void OpenProfilePage() {
        // The stored action calls the same method on the Global scene's controller. There
        // OpenInGlobalScene returns false and the page opens normally.
        if (OpenInGlobalScene(c => c.OpenProfilePage())) return;
        View.OpenPage(ViewGlobal.GlobalPageView.Profile);
        // The page opens at once and is filled in when the rights arrive.
        Model.GetOrganisationRightsForCurrentUser((ModelBackEndOrganisationRights rights) => {
            View.UpdateProfile(Model.CurrentUser, rights);
        });
    }

    public void OpenOptionsPopupGlobal() {
        if (OpenInGlobalScene(c => c.OpenOptionsPopupGlobal())) return;
        View.ShowOptionsPopupGlobal();
    }

    public void OpenPcEditorDownloadPopup() {
        // The popup is told whether the user is premium.
        View.OpenPcEditorDownloadPopup(Model.IsPremiumUser);
    }

    public void OpenDownloadLinkForVersion(DownloadVersion version) {
        // Any other value opens nothing.
        switch (version) {
            case DownloadVersion.EditorPremium:
                Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.PCEditorInstaller);
                break;
            case DownloadVersion.EditorPremiumPortable:
                Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.PCEditorPortable);
                break;
        }
    }

    public void DisplayPopUpSamplePlayer(bool isNeedOutSideMainParent, Transform parentWanted) {
        // Starts the sample fetch if needed; the popup is shown immediately, without waiting for
        // it.
        LoadSamplePlayersIfNeeded();
        View.DisplaySamplePlayersPopUp(isNeedOutSideMainParent, parentWanted);
    }

    public void OpenNewPlayerPage() {
        View.OpenPage(ViewGlobal.GlobalPageView.NewPlayer);
    }

    public void OpenNewPlayerPageToUpdateAssembly() {
        ModelBackEndPlayer player = Model.CurrentPlayer;
        // Nothing happens without a current player.
        if (player == null) {
            return;
        }
        // Samples cannot have their assembly changed; an error message is shown instead.
        if (player.sample) {
            View.ShowErrorMessage("INTERNALM3PSYSAZA_PlayerAssemblyExampleLock");
            return;
        }
        View.OpenPage(ViewGlobal.GlobalPageView.NewPlayer);
        View.SetNewPlayerPageToUpdateAssemblyOnly(player);
    }

    public void OpenSequencesPageForPlayerId(string playerId) {
        Model.SetPlayerId(playerId);
        OpenSequencesPageForCurrentProject();
    }

    public void OpenSequencesPageForManuelId(string manuelId) {
        Model.SetManuelId(manuelId);
        OpenSequencesPageForCurrentProject();
    }

    public void OpenSequencesPageForCurrentProject() {
        // A current manual takes precedence: its page opens with the user's players, so each
        // sequence's owner can be found.
        if (Model.CurrentManuel != null) {
            View.OpenPage(ViewGlobal.GlobalPageView.ManuelSequences);
            View.UpdateManuelSequences(Model.CurrentManuel, GetUserPlayers());
            View.HideLoadingScreen();
            return;
        }
        // With no project id there is nothing to show, so the home page opens.
        if (string.IsNullOrEmpty(Model.ProjectId)) {
            OpenHomePage();
            return;
        }
        // The player is read from the model before its sequences page is drawn.
        Model.GetCurrentPlayer((ModelBackEndPlayer player) => {
            View.OpenPage(ViewGlobal.GlobalPageView.PlayerSequences);
            View.UpdatePlayerSequences(player);
            View.HideLoadingScreen();
        });
    }

    // Also a handler of CommonCallbacks.OpenPublicationPageForCurrentPlayer: from another scene it comes back to this one first.
    public void OpenPublicationPageForPlayerId(string playerId) {
        if (!Utils.IsOnSceneWanted(ScenesNames.my3DplayerGlobal)) {
            // Set on the model singleton before the scene changes. The new scene's
            // ReloadAndOpenCurrentProjectPage keeps this id, and the flag sends it to the
            // publication page.
            GlobalModelManager.Instance.SetPlayerId(playerId);
            My3DplayerManager.Instance.OpenPublicationPage = true;
            My3DplayerManager.Instance.OpenGlobalScene();
            return;
        }
        Model.SetPlayerId(playerId);
        OpenPublicationPageForCurrentProject();
    }

    public void OpenPublicationPageForCurrentProject() {
        if (Model.CurrentProject == null) {
            // A project known only by its id is read first. The method then runs once more with it
            // loaded.
            if (!string.IsNullOrEmpty(Model.ProjectId)) {
                Model.GetCurrentPlayer((ModelBackEndPlayer player) => {
                    if (player != null) {
                        OpenPublicationPageForCurrentProject();
                    }
                });
            }
            // Without a project or an id, no page is opened.
            return;
        }
        View.OpenPage(ViewGlobal.GlobalPageView.Publication);
        // Redrawn with the unlimited-organisation flag, which is also recomputed on each refresh.
        View.UpdatePublication(Model.CurrentProject, IsUnlimitedOrganisation());
        View.HideLoadingScreen();
    }

    private void RefreshPublicationPage() {
        // Only redraws while the publication page is showing, so a backend reply that arrives
        // after navigation does not redraw another page.
        if (Model.CurrentProject != null && View.GetCurrentPage() == ViewGlobal.GlobalPageView.Publication) {
            View.UpdatePublication(Model.CurrentProject, IsUnlimitedOrganisation());
        }
    }

    private bool IsUnlimitedOrganisation() {
        ModelBackEndOrganisationRights rights = Model.GetOrganisationRightsForCurrentUser();
        // Uses the synchronous overload. A negative maximum counts as unlimited: -1 gives true, 10
        // gives false, and no rights give false.
        return rights != null && rights.playerMaxAllowed < 0;
    }

    private List<ModelBackEndPlayer> GetUserPlayers() {
        // Never null: an empty list stands in when the user's projects are not loaded.
        return Model.CurrentUserPlayers != null ? Model.CurrentUserPlayers.players : new List<ModelBackEndPlayer>();
    }
    #endregion Pages and popups

    #region Scenes
    public void OpenPreviewSceneForPlayer(string playerId) {
        Model.SetPlayerId(playerId);
        // The sequence is cleared, so the preview opens on the player as a whole.
        Model.SetSequenceId(string.Empty);
        // False for a whole player or manual; OpenPreviewSceneForCurrentPlayerAndSequence sets it
        // true for a chosen sequence.
        My3DplayerManager.Instance.DirectFromSequencesList = false;
        My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
    }

    public void OpenPreviewSceneForManual(string manuelId) {
        Model.SetManuelId(manuelId);
        Model.SetSequenceId(string.Empty);
        My3DplayerManager.Instance.DirectFromSequencesList = false;
        My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
    }

    public void OpenPreviewSceneForCurrentPlayerAndSequence(string sequenceId) {
        // The preview opens only when the sequence could be made current.
        if (!SelectSequence(sequenceId)) {
            return;
        }
        My3DplayerManager.Instance.DirectFromSequencesList = true;
        My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
    }

    public void OpenStepEditorSceneForCurrentPlayerAndSequence(string sequenceId) {
        if (SelectSequence(sequenceId)) {
            LocalProjectsManager.Instance.CheckUpdateGlobalMode(My3DplayerManager.Instance.OpenStepEditorScene, true);   // the player's model stored first, as for the preview
        }
    }

    // A sequence of the current manual: edit it in its player, and come back to the manual (My3DplayerManager.OpenGlobalScene restores it).
    public void OpenStepEditorForSequenceFromManuel(string sequenceId) {
        if (SelectSequence(sequenceId)) {
            LocalProjectsManager.Instance.CheckUpdateGlobalMode(My3DplayerManager.Instance.OpenStepEditorScene, true);   // the player's model stored first, as for the preview
        }
    }

    public void OpenModelViewerSceneForPlayer(string playerId) {
        Model.SetPlayerId(playerId);
        Model.SetSequenceId(string.Empty);
        // Wrapped in a lambda to match the callback that CheckUpdateGlobalMode runs once the
        // player's model is stored.
        LocalProjectsManager.Instance.CheckUpdateGlobalMode(() => My3DplayerManager.Instance.OpenModelViewerScene(), true);   // the player's model stored first
    }

    // Open the published model in the external viewer (or the mode given), keeping the mode we come from.
    public override void ForceOpenCurrentModelInExternal(string pubCode = "", UserMode setUserMode = UserMode.ExternalViewer) {
        // Captured before Mode is changed below, then handed to My3DplayerManager.
        UserMode previousMode = Mode;
        // The publication code and the version are set before the scene is opened.
        My3DplayerManager.Instance.PublicationId = pubCode;
        My3DplayerManager.Instance.ForceChangeCurrentVersion(My3DplayerManager.My3DPlayerVersion.ExternalViewer);
        Mode = setUserMode;
        My3DplayerManager.Instance.OpenExternalViewerScene();
        My3DplayerManager.Instance.PreviousMode = previousMode;
    }

    // Makes the sequence current: in a manual, its player becomes the current project and the manual is kept for the way back.
    private bool SelectSequence(string sequenceId) {
        ModelBackEndManuel manual = Model.CurrentManuel;
        if (manual != null) {
            // Within a manual, the sequence's player is found among the user's players. An unknown
            // sequence shows an error and selects nothing.
            ModelBackEndPlayer owner = FindSequenceOwner(sequenceId);
            if (owner == null) {
                View.ShowErrorMessage();
                return false;
            }
            // The manual id goes to My3DplayerManager before the owner player replaces the current
            // project in the model.
            My3DplayerManager.Instance.SetManuel(manual.id.ToString());
            Model.SetPlayerId(owner.id);
        }
        // Also covers a player id that resolved to nothing.
        if (Model.CurrentPlayer == null) {
            return false;
        }
        // Set last, once the player it belongs to is current.
        Model.SetSequenceId(sequenceId);
        return true;
    }

    private ModelBackEndPlayer FindSequenceOwner(string sequenceId) {
        // A linear search over every player and its sequences, comparing ids as strings; the first
        // player holding the id is returned.
        foreach (ModelBackEndPlayer player in GetUserPlayers()) {
            if (player.sequences != null && player.sequences.Exists(s => s.id.ToString() == sequenceId)) {
                return player;
            }
        }
        return null;
    }

    private ModelBackEndSequence FindSequence(string sequenceId) {
        ModelBackEndPlayer owner = FindSequenceOwner(sequenceId);
        // Returns null when no player holds the sequence.
        return owner?.sequences.Find(s => s.id.ToString() == sequenceId);
    }
    #endregion Scenes

    #region Projects
    public void CreateNewManuel() {
        // Counts the user's manuals, or 0 when none are loaded. With 2 manuals the new one is
        // named with the translated label followed by " #3".
        int count = Model.CurrentUserPlayers != null && Model.CurrentUserPlayers.manuels != null ? Model.CurrentUserPlayers.manuels.Count : 0;
        string name = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Manual") + " #" + (count + 1);
        View.ShowLoadingScreen();
        Model.CreateNewManuel(name, (ModelBackEndManuel manual) => {
            OnProjectsChanged();
            // The new manual opens at once on its sequences page.
            OpenSequencesPageForManuelId(manual.id.ToString());
        });
    }

    public void DuplicatePlayer(string playerId) {
        View.ShowLoadingScreen();
        // Opens the copy's sequences page, not the original's.
        Model.CopyPlayer(playerId, (ModelBackEndPlayer player) => {
            OnProjectsChanged();
            OpenSequencesPageForPlayerId(player.id.ToString());
        });
    }

    // A sample becomes one of the user's projects.
    public void DuplicateExemplePlayer(string playerId) {
        View.ShowLoadingScreen();
        // The samples popup is closed before the copy is requested.
        View.CloseGlobalSamplePlayersPopup();
        Model.CopyPlayer(playerId, (ModelBackEndPlayer player) => {
            OnProjectsChanged();
            // Generate modes go on to the copy's publication page, while Global mode opens its
            // sequences.
            if (IsGenerateMode) {
                OpenPublicationPageForPlayerId(player.id.ToString());
            } else {
                OpenSequencesPageForPlayerId(player.id.ToString());
            }
        });
    }

    public void DuplicateManuel(string manuelId) {
        View.ShowLoadingScreen();
        Model.CopyManuel(manuelId, (ModelBackEndManuel manual) => {
            OnProjectsChanged();
            OpenSequencesPageForManuelId(manual.id.ToString());
        });
    }

    public void DeletePlayer(string playerId) {
        DeletePlayers(new List<string> { playerId });
    }

    // Deletes one after the other, then shows the refreshed list.
    public void DeletePlayers(List<string> playerIds) {
        View.ShowLoadingScreen();
        // Works on a copy of the ids, so the caller's list can change without affecting the chain
        // of deletions.
        DeleteNextPlayer(new List<string>(playerIds), 0);
    }

    private void DeleteNextPlayer(List<string> playerIds, int index) {
        // The end of the chain, also reached at once for an empty list.
        if (index >= playerIds.Count) {
            OnProjectsChanged();
            // On the generate players page, the rights and tiles are updated in place; every other
            // case goes back to the home page.
            if (IsGenerateMode && View.GetCurrentPage() == ViewGlobal.GlobalPageView.Players) {
                Model.UpdateOrganisationRightsForCurrentUser(View.UpdatePlayerUIWithOrganisationRigthsPlayersPage);
                View.UpdatePageOnDeletingPlayer();
                View.HideLoadingScreen();
            } else {
                OpenHomePage();
            }
            return;
        }

        string playerId = playerIds[index];
        // Each deletion starts in the callback of the one before. For [a, b]: a is deleted, then
        // b, and index 2 reaches the count and ends the chain.
        Model.DeletePlayer(playerId, () => {
            if (Model.CurrentUserPlayers != null && Model.CurrentUserPlayers.players != null) {
                // The deleted player is removed from the local list, so the page can be redrawn
                // without fetching the list again.
                Model.CurrentUserPlayers.players.RemoveAll(p => p.id.ToString() == playerId);
            }
            // Deleting the open project also clears the selection.
            if (Model.CurrentProject != null && Model.CurrentProjectId == playerId) {
                Model.EmptyCurrentProjectAndSequence();
            }
            DeleteNextPlayer(playerIds, index + 1);
        });
    }

    public void DeleteManuel(string manuelId) {
        View.ShowLoadingScreen();
        Model.DeleteManuel(manuelId, () => {
            OnProjectsChanged();
            OpenHomePage();
        });
    }

    public void UpdateTitleCurrentProject(string title) {
        // An unchanged title sends nothing to the backend.
        if (Model.CurrentProject == null || Model.CurrentProject.name == title) {
            return;
        }
        // The name is set on the current project before UpdateCurrentProject sends it.
        Model.CurrentProject.name = title;
        Model.UpdateCurrentProject(OnProjectsChanged);
    }

    public void UpdateDescriptionCurrentProject(string description) {
        // An unchanged description sends nothing to the backend.
        if (Model.CurrentProject == null || Model.CurrentProject.description == description) {
            return;
        }
        Model.CurrentProject.description = description;
        Model.UpdateCurrentProject(OnProjectsChanged);
    }

    public override void UpdateLanguageCurrentProject(string language) {
        // The same language does nothing; otherwise the sequences page is reopened once the change
        // is done.
        if (Model.CurrentProject == null || Model.CurrentProject.language == language) {
            return;
        }
        View.ShowLoadingScreen();
        Model.ChangeLanguageProject(language, () => {
            OnProjectsChanged();
            OpenSequencesPageForCurrentProject();
        });
    }

    public void UpdateThumbnailCurrentProject(string path) {
        // Uploads the file first; the resulting attachment, or null, is passed to
        // ReplaceThumbnailCurrentProject.
        Model.CreateMedia(path, ReplaceThumbnailCurrentProject);
    }

    public void ReplaceThumbnailCurrentProject(ModelBackEndAttachments thumbnail) {
        // A null attachment means the upload produced nothing; an error popup is shown.
        if (thumbnail == null || Model.CurrentProject == null) {
            View.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
            return;
        }
        // The attachment is set on the project before UpdateCurrentProject sends it.
        Model.CurrentProject.thumbnail = thumbnail;
        Model.UpdateCurrentProject(() => {
            OnProjectsChanged();
            OpenSequencesPageForCurrentProject();
        });
    }

    // The translations file of the current project: sent, then the project is read again.
    public void UpdateCSVFile(byte[] csv) {
        if (Model.CurrentProject == null) {
            return;
        }
        View.ShowLoadingScreen();
        // Both values are captured before the call, because the current project is cleared just
        // below for a manual.
        bool isManual = Model.CurrentManuel != null;
        string projectId = Model.CurrentProjectId;
        Model.UpdateCSVForCurrentProject(csv, () => {
            if (isManual) {
                // Restores the manual as current from the captured id, so the manual's page
                // reopens.
                Model.SetManuelId(projectId);
            }
            OnProjectsChanged();
            OpenSequencesPageForCurrentProject();
        });
        // Runs right after the request is issued, without waiting for its callback.
        if (isManual) {
            // GlobalModelManager reloads a manual through ForceCleanUpdateAll, which reads the current project as a player: keep only its id.
            Model.SetProjectIdOnly(projectId);
            Model.SetCurrentProject(null);
        }
    }
    #endregion Projects

    #region Sequences
    public void CreateSequenceForCurrentPlayer(string name) {
        // Nothing happens without a current player.
        if (Model.CurrentPlayer == null) {
            return;
        }
        // The new sequence is appended to the list on screen and the list scrolls to the end, so
        // the page is not reloaded. A null result changes nothing.
        Model.CreateSequenceForCurrentPlayer(name, "", (ModelBackEndSequence sequence) => {
            if (sequence != null) {
                OnProjectsChanged();
                View.AddSequenceToPlayerSequencessList(sequence);
                View.SetPlayerSequencesListToTheEnd();
            }
        });
    }

    public void UpdateTitleSequence(int sequenceId, string title) {
        // Short-circuits, so CurrentSequence is read only after it has been made current. An
        // unknown id or an unchanged title sends nothing.
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId) || Model.CurrentSequence.name == title) {
            return;
        }
        Model.CurrentSequence.name = title;
        Model.UpdateCurrentSequence();
    }

    public void UpdateDescriptionSequence(int sequenceId, string description) {
        // Same selection rule as the title: an unknown id or an unchanged description sends
        // nothing.
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId) || Model.CurrentSequence.description == description) {
            return;
        }
        Model.CurrentSequence.description = description;
        Model.UpdateCurrentSequence();
    }

    public void UpdateThumbnailSequence(int sequenceId, string path) {
        // The lambda carries the sequence id through to ReplaceThumbnailCurrentSequence.
        Model.CreateMedia(path, (ModelBackEndAttachments thumbnail) => { ReplaceThumbnailCurrentSequence(sequenceId, thumbnail); });
    }

    public void ReplaceThumbnailCurrentSequence(int sequenceId, ModelBackEndAttachments thumbnail) {
        // Checked before the sequence is selected, so a failed upload leaves the current sequence
        // as it was.
        if (thumbnail == null) {
            View.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
            return;
        }
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId)) {
            return;
        }
        Model.CurrentSequence.thumbnail = thumbnail;
        // The player's sequences are redrawn once the backend has the new thumbnail.
        Model.UpdateCurrentSequence((ModelBackEndSequence sequence) => {
            View.UpdatePlayerSequences(Model.CurrentPlayer);
        });
    }

    private bool SetCurrentSequenceOfCurrentPlayer(int sequenceId) {
        // Needs a current player with a sequence list.
        if (Model.CurrentPlayer == null || Model.CurrentPlayer.sequences == null) {
            return false;
        }
        Model.SetSequenceId(sequenceId);
        // True only when the id matched a sequence.
        return Model.CurrentSequence != null;
    }

    public void DuplicateSequenceForCurrentPlayer(string sequenceId) {
        if (Model.CurrentPlayer == null) {
            return;
        }
        // Same handling as CreateSequenceForCurrentPlayer: appended and scrolled to, or ignored if
        // null.
        Model.DuplicateSequence(sequenceId, (ModelBackEndSequence sequence) => {
            if (sequence != null) {
                OnProjectsChanged();
                View.AddSequenceToPlayerSequencessList(sequence);
                View.SetPlayerSequencesListToTheEnd();
            }
        });
    }

    // Edit a copy of a manual's sequence: the copy takes the original's place in the manual, then opens in the step editor.
    public void DuplicateSequenceAndUpdateManuelWithDuplicatedSequence(string sequenceId) {
        ModelBackEndManuel manual = Model.CurrentManuel;
        ModelBackEndPlayer owner = FindSequenceOwner(sequenceId);
        // Needs a current manual with containers and a player that holds the sequence; otherwise
        // nothing happens.
        if (manual == null || owner == null || manual.sequencesContainer == null) {
            return;
        }
        string manualId = manual.id.ToString();
        View.ShowLoadingScreen();
        // The owner becomes current, so DuplicateSequence copies within that player.
        Model.SetPlayerId(owner.id);
        Model.DuplicateSequence(sequenceId, (ModelBackEndSequence copy) => {
            // Restores the manual as current, because SetPlayerId above replaced it.
            Model.SetManuelId(manualId);
            if (copy == null || Model.CurrentManuel == null) {
                View.HideLoadingScreen();
                return;
            }
            OnProjectsChanged();
            Model.AddSequenceToCurrentManuel(copy.id.ToString(), (ModelBackEndManuel updated) => {
                List<ModelBackEndManuelSequenceContainer> containers = updated.sequencesContainer;
                // Both lookups compare as strings. The original container is removed, and the
                // copy's container is moved into the original's position.
                int oldIndex = containers.FindIndex(c => c.sequence_id == sequenceId);
                int newIndex = containers.FindIndex(c => c.sequence_id == copy.id.ToString());
                if (oldIndex >= 0 && newIndex >= 0) {
                    ModelBackEndManuelSequenceContainer added = containers[newIndex];
                    Model.DeleteSequenceInCurrentManuel(containers[oldIndex].id.ToString());
                    containers.Remove(added);
                    // Mathf.Min caps the position at the list's length, so Insert cannot throw.
                    // Renumbering then makes order_id match the positions.
                    containers.Insert(Mathf.Min(oldIndex, containers.Count), added);
                    RenumberManualSequences(updated);
                }
                // The new order is saved before the step editor opens on the copy.
                Model.UpdateCurrentManuel((ModelBackEndManuel reordered) => {
                    OpenStepEditorForSequenceFromManuel(copy.id.ToString());
                });
            });
        });
    }

    // id is the sequence's in a player, the container's in a manual.
    public void DeleteSequenceForCurrentProject(string id) {
        // Marked as changed first, whichever kind of project is current.
        OnProjectsChanged();
        if (Model.CurrentManuel != null) {
            // In a manual only the container is removed. The positions are renumbered so order_id
            // stays 0 to n-1, then the page is redrawn.
            Model.DeleteSequenceInCurrentManuel(id);
            RenumberManualSequences(Model.CurrentManuel);
            View.UpdateManuelSequences(Model.CurrentManuel, GetUserPlayers());
            return;
        }
        if (Model.CurrentPlayer == null) {
            return;
        }
        // In a player, the sequence is deleted and its row is taken off the list.
        Model.DeleteSequence(id);
        View.RemoveSequenceFromPlayerSequencesList(id);
    }

    // The step editor plays the sequence backwards and saves it as a new one.
    public void InverseSequence(string sequenceId) {
        if (SelectSequence(sequenceId)) {
            // Set before the scene opens, so the step editor sees it when it loads.
            My3DplayerManager.Instance.InverseCurrentSequence = true;
            LocalProjectsManager.Instance.CheckUpdateGlobalMode(My3DplayerManager.Instance.OpenStepEditorScene, true);   // the player's model stored first, as for the preview
        }
    }

    public void AddSequenceToCurrentManuel(string sequenceId) {
        // Nothing happens outside a manual.
        if (Model.CurrentManuel == null) {
            return;
        }
        // The returned manual is redrawn and the list scrolls to the new sequence at its end.
        Model.AddSequenceToCurrentManuel(sequenceId, (ModelBackEndManuel manual) => {
            OnProjectsChanged();
            View.UpdateManuelSequences(manual, GetUserPlayers());
            View.SetManuelSequencesListToTheEnd();
        });
    }

    // Moves the manual's sequence of that order up (to the start) or down.
    public void ChangeSequenceManuelOrder(int orderId, bool up) {
        ModelBackEndManuel manual = Model.CurrentManuel;
        if (manual == null || manual.sequencesContainer == null) {
            return;
        }
        List<ModelBackEndManuelSequenceContainer> containers = manual.sequencesContainer;
        // Sorted by order_id first, so that a list position matches the order.
        containers.Sort((a, b) => a.order_id.CompareTo(b.order_id));
        int index = containers.FindIndex(c => c.order_id == orderId);
        int other = up ? index - 1 : index + 1;
        // Nothing moves when the order is not found or the neighbour falls outside the list. For
        // orders [0, 1, 2], moving 0 up or 2 down does nothing.
        if (index < 0 || other < 0 || other >= containers.Count) {
            return;
        }
        // Swaps the sequence with its neighbour. For example, moving order 2 up swaps positions 2
        // and 1, and renumbering then gives the swapped pair orders 1 and 2.
        ModelBackEndManuelSequenceContainer moved = containers[index];
        containers[index] = containers[other];
        containers[other] = moved;
        RenumberManualSequences(manual);

        // The new order is sent, and the page is redrawn from the manual the backend returns.
        Model.UpdateCurrentManuel((ModelBackEndManuel updated) => {
            View.UpdateManuelSequences(updated, GetUserPlayers());
        });
    }

    private static void RenumberManualSequences(ModelBackEndManuel manual) {
        if (manual.sequencesContainer == null) {
            return;
        }
        // Each order_id is set to its position. For example, [0, 2, 3] left after a deletion
        // becomes [0, 1, 2].
        for (int i = 0; i < manual.sequencesContainer.Count; i++) {
            manual.sequencesContainer[i].order_id = i;
        }
    }

    public string GetSequenceNameForManuelSequence(string sequenceId) {
        // Looks first in the user's players, then falls back to the name in the manual's
        // container, and finally to "".
        ModelBackEndSequence sequence = FindSequence(sequenceId);
        if (sequence != null) {
            return sequence.name;
        }
        ModelBackEndManuelSequenceContainer container = Model.CurrentManuel?.sequencesContainer?.Find(c => c.sequence_id == sequenceId);
        return container != null ? container.name : "";
    }

    public string GetPlayerNameForManuelSequence(string sequenceId) {
        ModelBackEndPlayer owner = FindSequenceOwner(sequenceId);
        // Returns "" when no player of the user holds the sequence.
        return owner != null ? owner.name : "";
    }
    #endregion Sequences

    #region Publication
    public void PublicateCurrentPlayer() {
        if (Model.CurrentProject == null) {
            return;
        }
        // The page is redrawn after the backend replies.
        Model.PublicateCurrentProject(() => {
            OnProjectsChanged();
            RefreshPublicationPage();
        });
    }

    public void UnPublicateCurrentPlayer() {
        if (Model.CurrentProject == null) {
            return;
        }
        // No callback is passed, so the page is redrawn right away with whatever CurrentProject
        // holds at that moment.
        Model.UnPublicateCurrentProject();
        OnProjectsChanged();
        RefreshPublicationPage();
    }

    public void UpdatePublicationCodeForCurrentPlayer() {
        if (Model.CurrentProject == null) {
            return;
        }
        // Redrawn when the new code is back.
        Model.UpdatePublicationCodeForCurrentProject(RefreshPublicationPage);
    }

    // days: 1 = one minute, else a number of days; 0 or less = no end. password: "" or the default placeholder = none.
    public void UpdatePublicationWithParameters(int days, string password) {
        // Empty or placeholder passwords are sent as NOPASSWORD, the value the model reads as
        // none.
        if (string.IsNullOrEmpty(password) || password == DEFAULTPUBLICATIONPASSWORD) {
            password = NOPASSWORD;
        }
        SendPublicationParameters(days, password);
    }

    // Keeps the publication's password (its crypted form, which the backend recognises) unless noPassword.
    public void UpdatePublicationWithParameters(int days, bool noPassword, ModelBackEndPublication publication) {
        // The crypted password is reused only when noPassword is false and the publication has
        // one; every other case sends NOPASSWORD.
        string password = !noPassword && publication != null && !string.IsNullOrEmpty(publication.cryptedPassword) ? publication.cryptedPassword : NOPASSWORD;
        SendPublicationParameters(days, password);
    }

    private void SendPublicationParameters(int days, string password) {
        // A project must have a publication before its parameters can be sent.
        if (Model.CurrentProject == null || Model.CurrentProject.publication == null) {
            return;
        }
        if (!Model.IsPremiumUser) {
            days = FREEPUBLICATIONDAYS;
        }
        // The lifetime goes in a publication's timeout (a long in ms), the overload of GlobalModelManager that takes more than an int.
        ModelBackEndPublication lifetime = new ModelBackEndPublication();
        // Sent as a string in milliseconds. For example, 30 days gives "2592000000".
        lifetime.timeout = GetPublicationLifetimeInMs(days).ToString();
        Model.UpdatePublicationWithParametersForCurrentProject(password, () => {
            OnProjectsChanged();
            RefreshPublicationPage();
        }, lifetime);
    }

    private static long GetPublicationLifetimeInMs(int days) {
        if (days <= 0) {
            return 0;
        }
        // Examples: 0 or less gives 0, 1 gives 60,000, and 30 gives 2,592,000,000. That last value
        // is above int.MaxValue, so the int days is promoted to long by DAYINMS.
        return days == 1 ? MINUTEINMS : days * DAYINMS;
    }

    public void SendPublicationMailForCurrentProject(string recipients) {
        if (Model.CurrentProject == null || Model.CurrentProject.publication == null) {
            return;
        }
        // The current interface language name goes with the recipients.
        Model.SendPublicationMailForCurrentProject(recipients, InternalLangManager.Instance.GetCurrentLanguageName());
    }

    // The mail with a title and a message exists for the generate modes; the Global mode sends the plain one.
    public void SendPublicationMailForCurrentProjectV2(string recipients, string title, string message) {
        if (Model.CurrentProject == null || Model.CurrentProject.publication == null) {
            return;
        }
        // Generate modes send the title and message; Global mode drops them.
        if (IsGenerateMode) {
            Model.SendPublicationMailForCurrentProjectV2(recipients, title, message, InternalLangManager.Instance.GetCurrentLanguageName());
        } else {
            Model.SendPublicationMailForCurrentProject(recipients, InternalLangManager.Instance.GetCurrentLanguageName());
        }
    }
    #endregion Publication

    #region Organisation
    public void GetOrganisationRightsForCurrentUser(Callback<ModelBackEndOrganisationRights> callback) {
        // Passes the callback straight through to the model.
        Model.GetOrganisationRightsForCurrentUser(callback);
    }

    public void UpdateImageLoadingOrganisation(string path) {
        // Uploads first; the resulting attachment, or null, is passed to
        // ReplaceImageLoadingOrganisation.
        Model.CreateMedia(path, ReplaceImageLoadingOrganisation);
    }

    public void ReplaceImageLoadingOrganisation(ModelBackEndAttachments image) {
        if (image == null) {
            View.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
            return;
        }
        // Sent to the model. The user's local organisation copy is then updated, so the profile
        // can be redrawn without reading the user again.
        Model.SetOrganisationLoadingImageForCurrentUser(image);
        if (Model.CurrentUser != null && Model.CurrentUser.organisation != null) {
            Model.CurrentUser.organisation.image = image;
            View.UpdateProfile(Model.CurrentUser, Model.GetOrganisationRightsForCurrentUser());
        }
    }

    public void ResetImageLoadingOrganisation() {
        // The user's local copy is set to null so the profile shows no image, without reading the
        // user again.
        Model.ResetOrganisationLoadingImageForCurrentUser();
        if (Model.CurrentUser != null && Model.CurrentUser.organisation != null) {
            Model.CurrentUser.organisation.image = null;
            View.UpdateProfile(Model.CurrentUser, Model.GetOrganisationRightsForCurrentUser());
        }
    }
    #endregion Organisation
}
