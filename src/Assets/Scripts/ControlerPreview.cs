// Controller of the preview scenes (my3DplayerPreview, my3DplayerPreviewVR): players list, a player's sequences and a sequence through ModelPreview, the preview UI's Messenger events, deep link, slideshow, sharing and the sequence edits of the player page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public partial class ControlerPreview : AbstractControler
{
    #region const and static

    // ModelPreview's first project and sequence: the local players list (persistentDataPath/PROJECT_SELECTION/XMLs/SequenceSelection.xml),
    // and the name of a project's sequences list (<project>/XMLs/SequenceSelection.xml).
    public const string PROJECTSELECTIONNAME = "PROJECT_SELECTION";
    /// <summary>
    /// Used both as the sequence name of the players list (BackToPlayersList, with
    /// PROJECTSELECTIONNAME) and as the sequence name of each local project's sequences list
    /// (OpenLocalProject).
    /// </summary>
    public const string SEQUENCESELECTIONNAME = "SequenceSelection";

    /// <summary>
    /// Awake compares the active scene's name with this to set _isVR, which then picks the deep
    /// link scheme, the VR init and the two-click opening of a player.
    /// </summary>
    public const string VRSCENENAME = "my3DplayerPreviewVR";
    /// <summary>
    /// The scheme searched for outside VR; the JSON parameters begin right after its first
    /// occurrence in the link.
    /// </summary>
    private const string DEEPLINKSCHEME = "my3dviewer:";
    private const string DEEPLINKSCHEMEVR = "myvrviewer:";
    /// <summary>
    /// Ends with a slash so that it can prefix a project id: "AssociatedModels/" + "42" gives
    /// persistentDataPath/AssociatedModels/42 in DeleteLocalProject. GetLocalPath also passes it as
    /// the local path of an associated model.
    /// </summary>
    private const string ASSOCIATEDMODELSFOLDER = "AssociatedModels/";

    private static ControlerPreview instance = null;

    /// <summary>
    /// Lazy lookup that needs an object named ControlerPreview carrying this component in the
    /// scene. After a scene reload, the destroyed instance compares equal to null under Unity's ==
    /// operator, so the new one is found again.
    /// </summary>
    public static ControlerPreview Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.Find("ControlerPreview").GetComponent<ControlerPreview>();
            }
            return instance;
        }
    }

    // The deep link already acted on (command line or Application.deepLinkActivated), kept across the scene's reloads.
    private static string _handledDeepLink = null;
    /// <summary>
    /// Set by OnDeepLinkActivated and cleared by PreviewCheckAndStartDeepLinkUrl once read; while
    /// it is null, that method reads the process command line instead.
    /// </summary>
    private static string _pendingDeepLink = null;
    #endregion

    #region members
    /// <summary>
    /// Assigned in Awake. Most handlers check it for null before use.
    /// </summary>
    private ModelPreview _modelPreview = null;
    /// <summary>
    /// Returns ModelPreview.Instance rather than _modelPreview, so the base class gets the model
    /// even before Awake has assigned the field.
    /// </summary>
    protected override AbstractModel AbstractModel { get { return ModelPreview.Instance; } }

    /// <summary>
    /// Set once in Awake; it never changes for the life of the scene.
    /// </summary>
    private bool _isVR = false;
    /// <summary>
    /// Set to true only in VR, by OnClickPlayExternalViewerProject, and cleared by
    /// BackToPlayersList. While it is set, ModelLoaded builds the sandbox, EndCurrentProjectRead
    /// lets the steps wrap, and auto demo stays off.
    /// </summary>
    private bool _isOpeningExternalViewer = false;
    public bool IsOpeningExternalViewer { get { return _isOpeningExternalViewer; } }

    // The local project being read, the publication code typed (or the sample's), the VR side panel's project.
    private ProjectModel _currentLocalProject = null;
    /// <summary>
    /// Filled by OnEndEditPlayerInfo and read by both download buttons.
    /// </summary>
    private string _publicationCode = string.Empty;
    /// <summary>
    /// Together with _sidePanelProjectId, this drives the VR two-click flow: the first click
    /// selects a card and the side panel opens it, then a second click on the same project plays
    /// it.
    /// </summary>
    private string _selectedProjectId = null;
    private string _sidePanelProjectId = null;
    /// <summary>
    /// Set when a sequence loads or by SetAutoDemoActive while no step is current yet.
    /// UpdateSlideshow consumes it on the first frame that has a current POI.
    /// </summary>
    private bool _isAutoDemoPending = false;
    #endregion

    #region init functions
    protected override void Awake()
    {
        // The base Awake runs before anything here reads the scene or the managers.
        base.Awake();
        _isVR = SceneManager.GetActiveScene().name == VRSCENENAME;
        // ModelPreview first: LangManager reads its project name when it wakes up
        _modelPreview = ModelPreview.Instance;

        // Only the preview version checks its version with the server and sends a launch
        // statistic, tagged VR or not.
        if (My3DplayerManager.Instance.IsPreviewVersion)
        {
            LoadAndCheckVersionNumberWithServer();
            My3DplayerManager.Instance.SendStatistic(_isVR ? "VR Viewer Launched" : "Preview Launched");
        }

        // Init needs the languages. If they are not ready, it is registered to run once they are;
        // otherwise it runs right away.
        if (!InternalLangManager.Instance.IsInitialized())
        {
            InternalLangManager.Instance.AddLanguageAddDelegate(Init);
        }
        else
        {
            Init();
        }
    }

    private void Init()
    {
        // The value is discarded: only the access to LocalProjectsManager.Instance matters here,
        // before the languages and the deep link are set up.
        LocalProjectsManager _ = LocalProjectsManager.Instance;
        LangManager.Instance.Init();

        // Removed again in OnDestroy. Removing a handler from a C# event that never received it
        // does nothing, so a teardown before Init is harmless.
        Application.deepLinkActivated += OnDeepLinkActivated;

        if (_isVR)
        {
            // VR is set up before the first load starts, so the loading screen's VR update has a
            // ready VRManager.
            VRManager.Instance.Init(this);
            StartCoroutine(WaitVRInitThenUpdate());
        }

        // The first load. ModelLoaded then runs through the _MODEL_LOADED_ message.
        StartWithCurrentParameters();
    }

    private void StartWithCurrentParameters()
    {
        // Hidden by HideLoadingScreen once the model is loaded (see ModelLoaded and
        // WaitLocalProjectsThenShowPlayers).
        ShowLoadingScreen("");
        if (My3DplayerManager.Instance.IsGlobalVersion)
        {
            // From the Global pages: the current player (or manual) of GlobalModelManager, its sequences list or the sequence chosen
            if (GlobalModelManager.Instance.CurrentProjectType == ProjectType.Manuel)
            {
                // The manual has to be set on ModelPreview before the init call that follows.
                _modelPreview.SetManual(GlobalModelManager.Instance.CurrentProjectId);
            }
            // The chosen sequence is passed only when the page was opened straight from a
            // sequences list and ModelPreview has a SequenceId. For example, true and "7" gives
            // "7", while false or an empty id gives "-1".
            string sequenceId = My3DplayerManager.Instance.DirectFromSequencesList && !string.IsNullOrEmpty(_modelPreview.SequenceId) ? _modelPreview.SequenceId : "-1";
            _modelPreview.InitModelForProjectAndSequenceId(_modelPreview.PlayerId, sequenceId);
        }
        else
        {
            // The local players list
            _modelPreview.LoadScene();
        }
    }

    /// <summary>
    /// Application.deepLinkActivated is static, so without this a destroyed controller would still
    /// be called on the next link.
    /// </summary>
    protected override void OnDestroy()
    {
        Application.deepLinkActivated -= OnDeepLinkActivated;
        base.OnDestroy();
    }

    /// <summary>
    /// The slideshow timer advances once per frame, after the base update.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        UpdateSlideshow();
    }

    // Outside the VR sandbox there is no part selection: only the view (F) and edges (E) shortcuts, on a 3D scene
    protected override void ParsShortcutKey()
    {
        // When a component selection module exists, the base class handles every shortcut.
        if (_componentSelectionModule != null)
        {
            base.ParsShortcutKey();
            return;
        }
        // No shortcut fires while typing in an input field, while a UI object is selected, or
        // outside a 3D scene.
        if (_modelPreview == null || _modelPreview.Scene == null || !_modelPreview.Scene.IsScene3D()
            || AbstractView.AbstractInstance.IsInsideInputField || EventSystem.current.currentSelectedGameObject != null)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            CenterViewOnModelLimits();
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            ShowHideEdges();
        }
    }

    /// <summary>
    /// The base class handles the dial first; only the launch mode is read here.
    /// </summary>
    protected override void GlobalInformationsReceived(ModelExternDial globalInfo)
    {
        base.GlobalInformationsReceived(globalInfo);
        // The host page tells how the player is launched (publication page, from the Global pages, ...)
        if (globalInfo.mode != null && Enum.TryParse(globalInfo.mode.LaunchMode, true, out FirstModeLaunch launchMode))
        {
            My3DplayerManager.Instance.FirstModeLaunch = launchMode;
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// Each AddListener here has its RemoveListener, with the same event name and the same type
    /// arguments, in DestroyEvents; keep the two lists in step when adding an event.
    /// </summary>
    protected override void InitEvents()
    {
        base.InitEvents();
        Messenger.AddListener("_MODEL_LOADED_", ModelLoaded);
        Messenger.AddListener("_ON_CAMERA_END_MOUVEMENT_", OnCameraEndMouvement);
        Messenger.AddListener<string>("_ON_SHOW_LOADING_SCREEN_", ShowLoadingScreen);
        Messenger.AddListener("_ON_HIDE_LOADING_SCREEN_", HideLoadingScreen);

        // The argument is the POI's id as a string.
        Messenger.AddListener<string>("_ON_CLICK_POI_BUTTON_", OnClickPoi);
        // The string is "player/sequence" or "sequence", and the int is the sequence's index for a
        // manual (see OnClickSceneMenu).
        Messenger.AddListener<string, int>("_ON_CLICK_SCENEMENU_BUTTON_", OnClickSceneMenu);
        Messenger.AddListener("_ON_CLICK_PREVIOUSPOI_BUTTON_", OnClickPreviousPoi);
        Messenger.AddListener("_ON_CLICK_NEXTPOI_BUTTON_", OnClickNextPoi);
        Messenger.AddListener("_ON_CLICK_PAUSE_ANIMATION_BUTTON_", OnClickPauseAnimation);
        Messenger.AddListener("_ON_CLICK_PLAY_ANIMATION_BUTTON_", OnClickPlayAnimation);
        Messenger.AddListener("_ON_CLICK_SLIDESHOW_BUTTON_", OnClickSlideshow);
        Messenger.AddListener("_ON_CLICK_HOME_BUTTON_", OnClickHome);
        Messenger.AddListener("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE", OnClickHomeViewPreviewPage);
        Messenger.AddListener("_ON_CLICK_START_STOP_SANDBOX_BUTTON_", OnClickStartStopSandbox);

        Messenger.AddListener<string>("_ON_CLICK_PLAY_PROJECT_BUTTON_", OnClickPlayProject);
        Messenger.AddListener<string>("_ON_CLICK_PLAY_EXTERNALVIEWER_PROJECT_BUTTON_", OnClickPlayExternalViewerProject);
        Messenger.AddListener<string>("_ON_CLICK_UPDATE_PROJECT_BUTTON_", OnClickUpdateProject);
        Messenger.AddListener<string>("_ON_CLICK_DELETE_PROJECT_BUTTON_", OnClickDeleteProject);
        Messenger.AddListener<string>(EventNameList._ON_END_EDIT_PLAYER_INFO_, OnEndEditPlayerInfo);
        Messenger.AddListener(EventNameList._ON_CLICK_DOWNLOAD_PLAYER_, OnClickDownloadPlayer);
        // The bool says whether the player opens once its download is done.
        Messenger.AddListener<bool>("_ON_CLICK_DOWNLOAD_SAMPLE_PLAYER_", OnClickDownloadSamplePlayer);
        Messenger.AddListener("_LOCAL_PROJECTS_UPDATED_", OnLocalProjectsUpdated);
    }

    /// <summary>
    /// Mirrors InitEvents entry by entry.
    /// </summary>
    protected override void DestroyEvents()
    {
        base.DestroyEvents();
        Messenger.RemoveListener("_MODEL_LOADED_", ModelLoaded);
        Messenger.RemoveListener("_ON_CAMERA_END_MOUVEMENT_", OnCameraEndMouvement);
        Messenger.RemoveListener<string>("_ON_SHOW_LOADING_SCREEN_", ShowLoadingScreen);
        Messenger.RemoveListener("_ON_HIDE_LOADING_SCREEN_", HideLoadingScreen);

        Messenger.RemoveListener<string>("_ON_CLICK_POI_BUTTON_", OnClickPoi);
        Messenger.RemoveListener<string, int>("_ON_CLICK_SCENEMENU_BUTTON_", OnClickSceneMenu);
        Messenger.RemoveListener("_ON_CLICK_PREVIOUSPOI_BUTTON_", OnClickPreviousPoi);
        Messenger.RemoveListener("_ON_CLICK_NEXTPOI_BUTTON_", OnClickNextPoi);
        Messenger.RemoveListener("_ON_CLICK_PAUSE_ANIMATION_BUTTON_", OnClickPauseAnimation);
        Messenger.RemoveListener("_ON_CLICK_PLAY_ANIMATION_BUTTON_", OnClickPlayAnimation);
        Messenger.RemoveListener("_ON_CLICK_SLIDESHOW_BUTTON_", OnClickSlideshow);
        Messenger.RemoveListener("_ON_CLICK_HOME_BUTTON_", OnClickHome);
        Messenger.RemoveListener("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE", OnClickHomeViewPreviewPage);
        Messenger.RemoveListener("_ON_CLICK_START_STOP_SANDBOX_BUTTON_", OnClickStartStopSandbox);

        Messenger.RemoveListener<string>("_ON_CLICK_PLAY_PROJECT_BUTTON_", OnClickPlayProject);
        Messenger.RemoveListener<string>("_ON_CLICK_PLAY_EXTERNALVIEWER_PROJECT_BUTTON_", OnClickPlayExternalViewerProject);
        Messenger.RemoveListener<string>("_ON_CLICK_UPDATE_PROJECT_BUTTON_", OnClickUpdateProject);
        Messenger.RemoveListener<string>("_ON_CLICK_DELETE_PROJECT_BUTTON_", OnClickDeleteProject);
        Messenger.RemoveListener<string>(EventNameList._ON_END_EDIT_PLAYER_INFO_, OnEndEditPlayerInfo);
        Messenger.RemoveListener(EventNameList._ON_CLICK_DOWNLOAD_PLAYER_, OnClickDownloadPlayer);
        Messenger.RemoveListener<bool>("_ON_CLICK_DOWNLOAD_SAMPLE_PLAYER_", OnClickDownloadSamplePlayer);
        Messenger.RemoveListener("_LOCAL_PROJECTS_UPDATED_", OnLocalProjectsUpdated);
    }

    /// <summary>
    /// The base, the view and VR all follow the loading screen. VR gets false for a screen being
    /// shown.
    /// </summary>
    public override void ShowLoadingScreen(string infoId = "")
    {
        base.ShowLoadingScreen(infoId);
        ViewPreview.Instance.ShowLoadingScreen(infoId);
        UpdateVRFromState(false);
    }

    /// <summary>
    /// The player state is set from the scene first (a 3D scene or a menu), so that
    /// base.HideLoadingScreen and UpdateVRFromState run with the new state.
    /// </summary>
    public override void HideLoadingScreen()
    {
        if (_modelPreview != null && _modelPreview.Scene != null && _modelPreview.Scene.IsScene3D())
        {
            _currentPlayerState = GlobalPlayerState.Scene3D;
        }
        else
        {
            _currentPlayerState = GlobalPlayerState.Menu;
        }
        base.HideLoadingScreen();
        ViewPreview.Instance.HideLoadingScreen();
        UpdateVRFromState(true);
    }

    // The model (or a scene without 3D: players list, sequences list) is loaded
    private void ModelLoaded()
    {
        // With no scene, nothing is set up and the loading screen stays.
        if (_modelPreview.Scene == null)
        {
            return;
        }

        // A viewer opened in VR has no steps of its own: it gets the sandbox, the default state's
        // parameters and the scene built from them.
        if (_isOpeningExternalViewer)
        {
            // A model shown as pages and cameras
            _modelPreview.InitSandboxMode();
            _modelPreview.InitObject3DElementsParametersWithDefaultState();
            _modelPreview.InitScene();
        }
        else
        {
            _modelPreview.Model3DLoaded();
        }

        // Players lists and sequences lists stop here, before the reflection probe and the edges.
        if (!_modelPreview.Scene.IsScene3D())
        {
            // A players list loaded before the local projects are ready waits for them in a
            // coroutine.
            if (_modelPreview.Scene.GetSceneType() == ModelScene.SceneType.PlayersSelection && !LocalProjectsManager.Instance.IsInit)
            {
                StartCoroutine(WaitLocalProjectsThenShowPlayers());
            }
            return;
        }

        // Only 3D scenes get the reflection probe and the edge setting.
        InitReflectionProb();
        ShowHideEdge(My3DplayerManager.Instance.ShowEdge, true);

        // The auto demo starts once the first step is set (UpdateSlideshow)
        _isAutoDemoPending = My3DplayerManager.Instance.AutoDemo && !_isOpeningExternalViewer && !_modelPreview.IsSlideshowing();
        if (_modelPreview.IsSlideshowing() || My3DplayerManager.Instance.RecordCurrentSequence)
        {
            // The first step of a slideshow or recording lasts 10 seconds; UpdateSlideshow counts
            // this down.
            _modelPreview.SetPOISlideshowTime(10f);
        }

        // While the edges are still loading, the loading screen is not hidden here.
        if (!IsEdgeLoading)
        {
            HideLoadingScreen();
        }
    }

    // The players list waits for the local projects: shown again once LocalProjectsManager is ready
    private IEnumerator WaitLocalProjectsThenShowPlayers()
    {
        // Checks once per frame.
        while (!LocalProjectsManager.Instance.IsInit)
        {
            yield return null;
        }
        // The scene may have changed during the wait, so the list is shown only if a players list
        // is still on screen.
        if (_modelPreview.Scene != null && _modelPreview.Scene.GetSceneType() == ModelScene.SceneType.PlayersSelection)
        {
            ViewPreview.Instance.SetPlayerSelectionView();
            HideLoadingScreen();
        }
    }
    #endregion

    #region 3D player UI
    // A step's animations start once the camera has reached its view (in VR, VRManager starts them once the avatar is there)
    private void OnCameraEndMouvement()
    {
        // Only outside VR and on a 3D scene.
        if (!_isVR && _modelPreview.Scene != null && _modelPreview.Scene.IsScene3D())
        {
            _modelPreview.PlayAnimationIfNotAllreadyPlayed();
        }
    }

    private void OnClickPoi(string poiId)
    {
        // The POI is chosen by its id, with false and null as the other arguments.
        _modelPreview.ChangePOIWithId(poiId, false, null);
        // Each of the three POI handlers updates VR after the change.
        UpdateVRAfterPoiChange();
    }

    private void OnClickPreviousPoi()
    {
        // Moves one step back from the current step; the next handler moves +1.
        _modelPreview.ChangePOIWithAdding(-1);
        UpdateVRAfterPoiChange();
    }

    private void OnClickNextPoi()
    {
        _modelPreview.ChangePOIWithAdding(1);
        UpdateVRAfterPoiChange();
    }

    private void OnClickPauseAnimation()
    {
        _modelPreview.PauseAnimation();
    }

    // Play after a pause, or replay the step once done
    private void OnClickPlayAnimation()
    {
        // A paused step resumes where it was. Otherwise the step starts over and the footer's
        // play/pause button is refreshed.
        if (_modelPreview.IsPausedScene())
        {
            _modelPreview.UnPauseAnimation();
        }
        else
        {
            _modelPreview.RestartAnimation();
            _modelPreview.UpdatePlayPauseButtonFooter();
        }
    }

    // Home of the 3D page: back to the sequences list (or the players list, the Global pages)
    private void OnClickHomeViewPreviewPage()
    {
        // A running VR sandbox is stopped before leaving the page.
        if (IsPreviewSandBoxVRMode)
        {
            StopSandbox();
        }
        // A viewer opened in VR has no sequences list, so it goes straight back to the players
        // list.
        if (_isOpeningExternalViewer)
        {
            BackToPlayersList();
            return;
        }
        ShowLoadingScreen("");
        // Goes back one level, passing whether the current project has an associated model.
        _modelPreview.LoadBack(false, _modelPreview.HasAssociatedModel);
    }

    // Home of the sequences page (and the end of a recording)
    private void OnClickHome()
    {
        // The sequences page's home behaves the same as the 3D page's home.
        OnClickHomeViewPreviewPage();
    }

    private void BackToPlayersList()
    {
        // Cleared before the load, so that ModelLoaded takes the Model3DLoaded path rather than
        // the sandbox.
        _isOpeningExternalViewer = false;
        _currentLocalProject = null;
        ShowLoadingScreen("");
        _modelPreview.ResetAll(false);
        // Reloads the players list under the same project and sequence names the first load used.
        _modelPreview.LoadSceneForProjectAndSequenceName(PROJECTSELECTIONNAME, SEQUENCESELECTIONNAME);
    }

    // A sequence of the sequences page: "player/sequence" or "sequence"
    private void OnClickSceneMenu(string param, int index)
    {
        // "12/34" gives project "12" and sequence "34"; "34" gives project "" and sequence "34".
        // With more slashes, only the first and last parts are used.
        string[] ids = param.Split('/');
        string projectId = ids.Length > 1 ? ids[0] : "";
        string sequenceId = ids[ids.Length - 1];
        if (_modelPreview.IsManual())
        {
            // For a manual, the clicked index becomes the current sequence before the load.
            _modelPreview.SetCurrentSequenceIndexManuel(index);
        }
        ShowLoadingScreen("");
        // When no project is given, the local path comes from the current project's name.
        _modelPreview.LoadSceneForProjectAndSequenceName(projectId, sequenceId, GetLocalPath(projectId != "" ? projectId : _modelPreview.ProjectName));
    }

    // Past the last step: the next sequence of a manual, the loop of a slideshow, or the end popup. True stops the wrap to the first step.
    public bool EndCurrentProjectRead()
    {
        // In the external viewer, false lets the steps wrap to the first one.
        if (_isOpeningExternalViewer)
        {
            return false;
        }
        // A manual with sequences left goes on to its next sequence.
        if (_modelPreview.IsManual() && !_modelPreview.IsLastSequenceManual())
        {
            _modelPreview.OpenNextSequenceManual();
            return true;
        }
        // A slideshow loops back to the first step.
        if (_modelPreview.IsSlideshowing())
        {
            return false;
        }
        // Otherwise the end popup shows, and the wrap is stopped.
        ViewPreview.Instance.ShowPublicatePlayerPopup();
        return true;
    }
    #endregion

    #region Slideshow and auto demo
    public void SetAutoDemoActive(bool active)
    {
        // Without a sequence on screen, the setting (My3DplayerManager.AutoDemo) starts it when one loads
        _isAutoDemoPending = false;
        if (_modelPreview == null || _modelPreview.Scene == null || !_modelPreview.Scene.IsScene3D() || _isOpeningExternalViewer)
        {
            return;
        }
        // No step is current yet, so the wish is kept for UpdateSlideshow to act on.
        if (_modelPreview.Scene.GetCurrentPOIindex() < 0)
        {
            _isAutoDemoPending = active;
            return;
        }
        // The slideshow switches only if its state differs from the one asked for.
        if (active != _modelPreview.IsSlideshowing())
        {
            _modelPreview.SwitchSlideShow(active, false);
        }
    }

    // Autoplay: starts on the next step, stops on the current one
    private void OnClickSlideshow()
    {
        if (_modelPreview != null && _modelPreview.Scene != null && _modelPreview.Scene.IsScene3D())
        {
            bool start = !_modelPreview.IsSlideshowing();
            // When starting, the second argument is true; when stopping, it is false.
            _modelPreview.SwitchSlideShow(start, start);
        }
    }

    // Each step stays its slideshow time, then the next one (the next sequence at the end of a manual's sequence).
    // A recording plays its steps so, without the slideshow, and ends past the last one, its video kept.
    private void UpdateSlideshow()
    {
        // Nothing counts while a loading screen is up or outside a 3D scene.
        if (_modelPreview == null || _modelPreview.Scene == null || !_modelPreview.Scene.IsScene3D() || AbstractView.AbstractInstance.IsLoadingScreen)
        {
            return;
        }
        // A pending auto demo starts on the first frame that has a current POI.
        if (_isAutoDemoPending && _modelPreview.Scene.GetCurrentPOIindex() >= 0)
        {
            _isAutoDemoPending = false;
            _modelPreview.SwitchSlideShow(true, false);
        }
        bool recording = My3DplayerManager.Instance.RecordCurrentSequence;
        // The timer stands still when neither a slideshow nor a recording runs, or while the scene
        // is paused.
        if ((!_modelPreview.IsSlideshowing() && !recording) || _modelPreview.Scene.IsPaused)
        {
            return;
        }
        // A 10 second step at 60 frames per second loses 1/60 per frame, so it ends after about
        // 600 frames.
        float time = _modelPreview.GetSlideshowTimer() - Time.deltaTime;
        _modelPreview.SetPOISlideshowTime(time);
        if (time > 0)
        {
            return;
        }
        // A recording ends after its last step, rather than looping.
        if (recording && _modelPreview.IsLastPOI())
        {
            ViewPreview.Instance.EndRecordSession(false);
        }
        else if (_modelPreview.IsLastPOI() && _modelPreview.IsManual() && !_modelPreview.IsLastSequenceManual())
        {
            // The next sequence of a manual gets a fresh 10 seconds before it opens.
            _modelPreview.SetPOISlideshowTime(10f);
            _modelPreview.OpenNextSequenceManual();
        }
        else
        {
            // The current slideshow state is passed back unchanged, then the timer is set again
            // from the current POI.
            _modelPreview.SwitchSlideShow(_modelPreview.IsSlideshowing());
            _modelPreview.SetSlideshowTimerFromCurrentPoi();
        }
    }
    #endregion

    #region Deep link
    private void OnDeepLinkActivated(string url)
    {
        // The link is stored. It is acted on at once only on the players list; otherwise it waits
        // for the next call to PreviewCheckAndStartDeepLinkUrl.
        _pendingDeepLink = url;
        if (_modelPreview != null && _modelPreview.Scene != null && _modelPreview.Scene.GetSceneType() == ModelScene.SceneType.PlayersSelection)
        {
            PreviewCheckAndStartDeepLinkUrl();
        }
    }

    // my3dviewer:{json} (myvrviewer: in VR) on the command line or from the OS: the player of that publication code is added and opened, once
    public void PreviewCheckAndStartDeepLinkUrl()
    {
        string scheme = _isVR ? DEEPLINKSCHEMEVR : DEEPLINKSCHEME;
        // A pending link comes first, and the whole command line is used otherwise. Clearing the
        // pending link makes sure it is read only once.
        string url = Utils.CorrectURLFromWeb(_pendingDeepLink ?? Environment.CommandLine);
        _pendingDeepLink = null;
        // A link without this scene's scheme is ignored, and so is the same link a second time,
        // including after a reload, because the field is static.
        if (string.IsNullOrEmpty(url) || !url.Contains(scheme) || url == _handledDeepLink)
        {
            return;
        }
        // Recorded before parsing, so a link that fails to parse is not tried again.
        _handledDeepLink = url;

        // Only what follows the scheme is parsed. For example, "my3dviewer:{...}" parses from "{".
        CustomSchemeParameters parameters = JsonUtility.FromJson<CustomSchemeParameters>(url.Remove(0, url.IndexOf(scheme) + scheme.Length));
        if (parameters == null || string.IsNullOrEmpty(parameters.publicationId))
        {
            return;
        }
        // The server is overridden only when the link names one.
        if (!string.IsNullOrEmpty(parameters.server))
        {
            My3DplayerManager.Instance.OverrideServerUrl = parameters.server;
        }
        // Both flags are set from the link every time, even when the JSON lacks them; the parsed
        // object's defaults then apply.
        My3DplayerManager.Instance.HideTreeView = parameters.hideTreeView;
        My3DplayerManager.Instance.HideTools = parameters.hideTools;
        // True: the player opens once its download is done.
        DownloadPlayerWithPublicationCode(parameters.publicationId, true);
    }
    #endregion

    #region Local projects (players list)
    private void OnEndEditPlayerInfo(string publicationCode)
    {
        // Only stored here; nothing is checked until a download button is clicked.
        _publicationCode = publicationCode;
    }

    private void OnClickDownloadPlayer()
    {
        // Adds the player without opening it.
        DownloadPlayerWithPublicationCode(_publicationCode, false);
    }

    private void OnClickDownloadSamplePlayer(bool openWhenDone)
    {
        // Reads the same stored code as the other button; the flag decides whether the player
        // opens.
        DownloadPlayerWithPublicationCode(_publicationCode, openWhenDone);
    }

    // The publication code joins the local list, LocalProjectsManager downloads it with the others, then the list is shown again (and the player opened)
    private void DownloadPlayerWithPublicationCode(string publicationCode, bool openWhenDone)
    {
        // An empty code does nothing: no refresh and no loading screen.
        if (string.IsNullOrEmpty(publicationCode))
        {
            return;
        }
        ProjectListModel list = LocalProjectsManager.Instance.GetMergedList();
        if (list != null)
        {
            // The list is created on first use, so the new entry has somewhere to go.
            if (list.m_Projects == null)
            {
                list.m_Projects = new List<ProjectModel>();
            }
            // A code already in the list is not added a second time. The refresh still runs either
            // way.
            if (!list.m_Projects.Exists(p => p.pubCode == publicationCode))
            {
                list.m_Projects.Add(new ProjectModel { pubCode = publicationCode });
            }
        }
        // Once the refresh is done, the project counts as downloaded only if it has an id.
        // Otherwise an error message shows.
        RefreshLocalProjects(() =>
        {
            ProjectListModel merged = LocalProjectsManager.Instance.GetMergedList();
            ProjectModel project = merged != null && merged.m_Projects != null ? merged.m_Projects.Find(p => p.pubCode == publicationCode && !string.IsNullOrEmpty(p.GetId())) : null;
            if (project == null)
            {
                AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_ErrorMessage");
            }
            else if (openWhenDone)
            {
                OpenLocalProject(project.GetId());
            }
        });
    }

    // After an update with the server (this controller's or the list's refresh button), the players list shows it
    private void OnLocalProjectsUpdated()
    {
        // Other pages ignore the update.
        if (_modelPreview.Scene != null && _modelPreview.Scene.GetSceneType() == ModelScene.SceneType.PlayersSelection)
        {
            ViewPreview.Instance.SetPlayerSelectionView();
        }
    }

    private void OnClickUpdateProject(string projectId)
    {
        // The whole local list refreshes, whichever project's button was clicked.
        RefreshLocalProjects(null);
    }

    private void OnClickDeleteProject(string projectId)
    {
        // The deletion runs only when the popup is confirmed.
        AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_PlayerDelete", "INTERNALM3PSYSAZA_DeletePlayerConfirmation", () => DeleteLocalProject(projectId));
    }

    // The project leaves the local list and its files go
    private void DeleteLocalProject(string projectId)
    {
        ProjectListModel list = LocalProjectsManager.Instance.GetMergedList();
        if (list != null && list.m_Projects != null)
        {
            // Removes every entry with that id.
            list.m_Projects.RemoveAll(p => p.GetId() == projectId);
        }
        foreach (string directory in new string[] { projectId, ASSOCIATEDMODELSFOLDER + projectId })
        {
            string path = Path.Combine(Application.persistentDataPath, directory);
            // An empty id is skipped, since it would point at persistentDataPath itself or at the
            // whole AssociatedModels folder. Deletion is recursive.
            if (!string.IsNullOrEmpty(projectId) && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        RefreshLocalProjects(null);
    }

    // LocalProjectsManager's update with the server (as the list's refresh button), then the players list again
    private void RefreshLocalProjects(Callback onDone)
    {
        ShowLoadingScreen("");
        // Fake offline is turned off around LocalProjectsManager's initialization and turned back
        // on once it ends. Only then is the loading screen hidden and the callback run.
        StartCoroutine(Utils.CoroutineWithBeforeAndAfterCallbacks(LocalProjectsManager.Instance.SetFakeOfflineInternetToFalse, LocalProjectsManager.Instance.Initialization(), () =>
        {
            LocalProjectsManager.Instance.SetFakeOfflineInternetToTrue();
            HideLoadingScreen();
            onDone?.Invoke();
        }));
    }

    private void OnClickPlayProject(string projectId)
    {
        // Always remembered, so that OnClickOpenPlayerOnVR knows which card was clicked.
        _selectedProjectId = projectId;
        // In VR the card first opens the side panel (OnClickOpenPlayerOnVR), its launch button plays it
        if (!_isVR || _sidePanelProjectId == projectId)
        {
            OpenLocalProject(projectId);
        }
    }

    public void OnClickOpenPlayerOnVR()
    {
        // Does nothing outside VR, with no card selected, or when the panel already shows the
        // selected card.
        if (!_isVR || _selectedProjectId == null || _sidePanelProjectId == _selectedProjectId)
        {
            return;
        }
        ProjectModel project = GetLocalProject(_selectedProjectId);
        if (project != null)
        {
            _sidePanelProjectId = _selectedProjectId;
            ViewPreview.Instance.OpenPlayerInSidePanelVR(project);
        }
    }

    // A local project's sequences list (a viewer, without sequences, opens as a model)
    private void OpenLocalProject(string projectId)
    {
        // Any VR selection ends once a project opens.
        _selectedProjectId = null;
        _sidePanelProjectId = null;
        ProjectModel project = GetLocalProject(projectId);
        // A viewer project goes through the external viewer path instead of a sequences list.
        if (project != null && project.IsViewer())
        {
            OnClickPlayExternalViewerProject(projectId);
            return;
        }
        _currentLocalProject = project;
        _modelPreview.CleanPreviousMenu();
        // The manual state is set or cleared on every opening, so a previous manual does not leak
        // into the next project.
        if (project != null && project.IsManual())
        {
            _modelPreview.SetManual(projectId);
        }
        else
        {
            _modelPreview.ClearManuel();
        }
        ShowLoadingScreen("");
        _modelPreview.LoadSceneForProjectAndSequenceName(projectId, SEQUENCESELECTIONNAME, GetLocalPath(projectId));
    }

    // The model of a local project: in VR inside this scene as pages and cameras, otherwise in the external viewer scene
    private void OnClickPlayExternalViewerProject(string projectId)
    {
        ProjectModel project = GetLocalProject(projectId);
        // Falls back to the project id when the project is unknown or has no documentId.
        string documentId = project != null && !string.IsNullOrEmpty(project.documentId) ? project.documentId : projectId;
        _currentLocalProject = project;
        // Outside VR, the model opens in the external viewer scene and this scene is left.
        if (!_isVR)
        {
            ForceOpenCurrentModelInExternal(documentId, UserMode.ExternalViewer);
            return;
        }
        _selectedProjectId = null;
        _sidePanelProjectId = null;
        // Set before the download, so that the coming _MODEL_LOADED_ builds the sandbox.
        _isOpeningExternalViewer = true;
        ShowLoadingScreen("");
        // The viewer starts only after the models are downloaded.
        LocalProjectsManager.Instance.DownloadModelsForId(documentId, () => _modelPreview.StartExternalViewerForId(documentId));
    }

    private ProjectModel GetLocalProject(string projectId)
    {
        ProjectListModel list = LocalProjectsManager.Instance.GetMergedList();
        // Null when there is no merged list or no projects in it.
        return list != null && list.m_Projects != null ? list.GetProjectModelByProjectId(projectId) : null;
    }

    private string GetLocalPath(string projectId)
    {
        // Null, meaning the default place, for projects that are not associated models.
        return !string.IsNullOrEmpty(projectId) && LocalProjectsManager.Instance.IsAssociatedModel(projectId) ? ASSOCIATEDMODELSFOLDER : null;
    }
    #endregion

    #region Scene change
    public override void ForceOpenCurrentModelInExternal(string pubCode = "", UserMode setUserMode = UserMode.ExternalViewer)
    {
        // The base runs first with the code as given.
        base.ForceOpenCurrentModelInExternal(pubCode, setUserMode);
        // An empty code takes the local project's documentId, or else the associated model of
        // GlobalModelManager's current project. It can still be empty after this.
        if (string.IsNullOrEmpty(pubCode))
        {
            if (_currentLocalProject != null && !string.IsNullOrEmpty(_currentLocalProject.documentId))
            {
                pubCode = _currentLocalProject.documentId;
            }
            else if (GlobalModelManager.Instance.CurrentProjectAssociatedModel != null)
            {
                pubCode = GlobalModelManager.Instance.CurrentProjectAssociatedModel.documentId;
            }
        }
        My3DplayerManager.Instance.PublicationId = pubCode;
        My3DplayerManager.Instance.ForceChangeCurrentVersion(My3DplayerManager.My3DPlayerVersion.ExternalViewer);
        My3DplayerManager.Instance.OpenExternalViewerScene();
    }

    public void OpenModelViewerSceneForPlayer(string playerId)
    {
        // The sequence is cleared so that the model viewer opens the whole player.
        GlobalModelManager.Instance.SetPlayerId(playerId);
        GlobalModelManager.Instance.SetSequenceId(string.Empty);
        if (My3DplayerManager.Instance.IsPreviewVersion)
        {
            // the model viewer starts in the preview version only with this launch mode
            My3DplayerManager.Instance.FirstModeLaunch = FirstModeLaunch.ModelViewer;
        }
        My3DplayerManager.Instance.OpenModelViewerScene();
    }

    // The sharing options are on the player's publication page of the Global pages
    public void OnClickSharingOptionsButton()
    {
        // The flag tells the Global scene to open the publication page once it loads.
        My3DplayerManager.Instance.OpenPublicationPage = true;
        My3DplayerManager.Instance.OpenGlobalScene();
    }

    public override void BackToMainMenu()
    {
        // The base runs first, then the Global scene opens.
        base.BackToMainMenu();
        My3DplayerManager.Instance.OpenGlobalScene();
    }
    #endregion

    #region Player page edits (sequences page in publication mode)
    private PlayerSequencesPageViewGlobal PlayerPage
    {
        // Null when the view has no sequences page or the page has no player page script.
        get
        {
            SequencesSelectionViewPreview page = ViewPreview.Instance.SequencesSelectionViewPreview;
            return page != null ? page.PlayerSequencesPageViewGlobalScript : null;
        }
    }

    private void RefreshPlayerPage()
    {
        PlayerSequencesPageViewGlobal page = PlayerPage;
        if (page != null)
        {
            // Rebuilt from GlobalModelManager's associated model of the current project.
            page.Createsequences(GlobalModelManager.Instance.CurrentProjectAssociatedModel);
        }
    }

    public void UpdateThumbnailCurrentProject(string imagePath)
    {
        // The image is uploaded first; ReplaceThumbnailCurrentProject gets the result.
        GlobalModelManager.Instance.CreateMedia(imagePath, ReplaceThumbnailCurrentProject);
    }

    private void ReplaceThumbnailCurrentProject(ModelBackEndAttachments thumbnail)
    {
        // A failed upload, or a missing current project, shows the upload error.
        if (thumbnail == null || GlobalModelManager.Instance.CurrentProject == null)
        {
            AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
            return;
        }
        GlobalModelManager.Instance.CurrentProject.thumbnail = thumbnail;
        // Saved, and the page is rebuilt once the save is done.
        GlobalModelManager.Instance.UpdateCurrentProject(RefreshPlayerPage);
    }

    public void UpdateDescriptionCurrentProject(string description)
    {
        ModelBackEndAbstractPlayerManuel project = GlobalModelManager.Instance.CurrentProject;
        // An unchanged description is not saved.
        if (project == null || project.description == description)
        {
            return;
        }
        project.description = description;
        GlobalModelManager.Instance.UpdateCurrentProject();
    }

    public void CreateSequenceForCurrentPlayer(string name)
    {
        if (GlobalModelManager.Instance.CurrentPlayer == null)
        {
            return;
        }
        // The page is updated only if the sequence was created and the page still exists; it then
        // scrolls down to the new sequence.
        GlobalModelManager.Instance.CreateSequenceForCurrentPlayer(name, "", (ModelBackEndSequence sequence) =>
        {
            PlayerSequencesPageViewGlobal page = PlayerPage;
            if (sequence != null && page != null)
            {
                page.AddSequence(sequence);
                page.MoveDownScrollBarSequenceContainer();
            }
        });
    }

    /// <summary>
    /// Changes GlobalModelManager's current sequence as a side effect. It returns true only if the
    /// id matched a sequence of the current player.
    /// </summary>
    private bool SetCurrentSequenceOfCurrentPlayer(int sequenceId)
    {
        if (GlobalModelManager.Instance.CurrentPlayer == null)
        {
            return false;
        }
        GlobalModelManager.Instance.SetSequenceId(sequenceId);
        return GlobalModelManager.Instance.CurrentSequence != null;
    }

    public void UpdateTitleSequence(int sequenceId, string title)
    {
        // Thanks to the short-circuit, CurrentSequence is not null when its name is compared. An
        // unchanged title is not saved.
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId) || GlobalModelManager.Instance.CurrentSequence.name == title)
        {
            return;
        }
        GlobalModelManager.Instance.CurrentSequence.name = title;
        GlobalModelManager.Instance.UpdateCurrentSequence();
    }

    public void UpdateDescriptionSequence(int sequenceId, string description)
    {
        // Same rule for the description.
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId) || GlobalModelManager.Instance.CurrentSequence.description == description)
        {
            return;
        }
        GlobalModelManager.Instance.CurrentSequence.description = description;
        GlobalModelManager.Instance.UpdateCurrentSequence();
    }

    public void UpdateThumbnailSequence(int sequenceId, string imagePath)
    {
        // The sequence id is captured by the callback, for when the upload returns.
        GlobalModelManager.Instance.CreateMedia(imagePath, (ModelBackEndAttachments thumbnail) => ReplaceThumbnailCurrentSequence(sequenceId, thumbnail));
    }

    public void ReplaceThumbnailCurrentSequence(int sequenceId, ModelBackEndAttachments thumbnail)
    {
        // The upload result is checked before the sequence is selected, so a failed upload changes
        // nothing.
        if (thumbnail == null)
        {
            AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
            return;
        }
        if (!SetCurrentSequenceOfCurrentPlayer(sequenceId))
        {
            return;
        }
        GlobalModelManager.Instance.CurrentSequence.thumbnail = thumbnail;
        // The page is rebuilt once the sequence is saved.
        GlobalModelManager.Instance.UpdateCurrentSequence((ModelBackEndSequence sequence) => RefreshPlayerPage());
    }

    public void OpenStepEditorSceneForCurrentPlayerAndSequence(string sequenceId)
    {
        // The step editor opens on this sequence of the current player.
        GlobalModelManager.Instance.SetSequenceId(sequenceId);
        My3DplayerManager.Instance.OpenStepEditorScene();
    }

    // The sequence is read in this scene again, as from the Global pages
    public void OpenPreviewSceneForCurrentPlayerAndSequence(string sequenceId)
    {
        GlobalModelManager.Instance.SetSequenceId(sequenceId);
        // Makes StartWithCurrentParameters load this sequence rather than the sequences list.
        My3DplayerManager.Instance.DirectFromSequencesList = true;
        My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
    }

    public void DuplicateSequenceForCurrentPlayer(string sequenceId)
    {
        if (GlobalModelManager.Instance.CurrentPlayer == null)
        {
            return;
        }
        // Handled like creation: the copy is added at the end of the page and the page scrolls
        // down.
        GlobalModelManager.Instance.DuplicateSequence(sequenceId, (ModelBackEndSequence sequence) =>
        {
            PlayerSequencesPageViewGlobal page = PlayerPage;
            if (sequence != null && page != null)
            {
                page.AddSequence(sequence);
                page.MoveDownScrollBarSequenceContainer();
            }
        });
    }

    public void DeleteSequenceForCurrentProject(string sequenceId)
    {
        if (GlobalModelManager.Instance.CurrentPlayer == null)
        {
            return;
        }
        // The entry leaves the page right after the call, without waiting for a result.
        GlobalModelManager.Instance.DeleteSequence(sequenceId);
        PlayerSequencesPageViewGlobal page = PlayerPage;
        if (page != null)
        {
            page.RemoveSequence(sequenceId);
        }
    }

    // The step editor plays the sequence backwards and saves it as a new one
    public void InverseSequence(string sequenceId)
    {
        GlobalModelManager.Instance.SetSequenceId(sequenceId);
        // The flag is set before the scene change, so the step editor reads it when it opens.
        My3DplayerManager.Instance.InverseCurrentSequence = true;
        My3DplayerManager.Instance.OpenStepEditorScene();
    }
    #endregion
}
