/*
 * Drives the external viewer scene: it checks connectivity and the server version on start-up,
 * waits for the language manager, then reads a publication id from a deep link or the command
 * line. It then asks the local projects manager to download that publication's models and has the
 * model load the scene. When the "_MODEL_LOADED_" message arrives, it builds the tree view,
 * ground, reflection probe and edges. Most public methods forward a UI action to
 * ModelExternalViewer and then refresh the matching settings panel in ViewExternalViewer. Tool
 * modules are added lazily as components on this GameObject. Render, shadow, ground, probe and
 * anti-aliasing choices are kept on My3DplayerManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Overrides the AbstractControler hooks (Awake, InitEvents/DestroyEvents, shortcut parsing,
/// loading screen) and adds the page, animation, camera and styling entry points that the external
/// viewer UI calls. Most members dereference _modelExternalViewer, so they can run only after
/// AwakeModelAndProjectLists has set it.
/// </summary>
public class ControlerExternalViewer : AbstractControler
{
    #region singleton part 

    /// <summary>
    /// Only stored and returned through the CameraOption property; no code in this class branches
    /// on its value.
    /// </summary>
    public enum CameraOptions
    {
        MultiTools,
        Pan,
        Rotation,
        Zoom,
        SelectionZoom,
        FocusZoom
    }

    /// <summary>
    /// Set only by the three Set*RendererStyle presets; None stays the value until one of them
    /// runs.
    /// </summary>
    public enum RendererStyle
    {
        Wired,
        Conception,
        Realistic,
        None
    }
    #endregion

    #region const and static

    /// <summary>
    /// The `new` modifier hides the base Instance getter. The first access looks the controller up
    /// by GameObject name and caches it in the static field. If no object with that name exists,
    /// Find returns null and the GetComponent call throws. Because UnityEngine.Object overloads ==,
    /// a destroyed cached instance compares equal to null, so the lookup runs again after a scene
    /// reload.
    /// </summary>
    public static new ControlerExternalViewer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.Find("ControlerExternalViewer").GetComponent<ControlerExternalViewer>();
            }
            return instance;
        }
    }
    #endregion

    #region events

    #endregion

    #region members
    // Attributes
    private static ControlerExternalViewer instance = null;
    //modele de la Vue
    private ModelExternalViewer _modelExternalViewer = null;
    /// <summary>
    /// Gives the base class this viewer's model. It is null until AwakeModelAndProjectLists or Init
    /// assigns ModelExternalViewer.Instance.
    /// </summary>
    protected override AbstractModel AbstractModel { get { return _modelExternalViewer; } }

    private ViewExternalViewer _viewExternalViewer;

    //global instance
    private CameraManager _camManager;

    //Variable attached with mutex buttons
    private RendererStyle _currentRendererStyle = RendererStyle.None;
    /// <summary>
    /// Remembers which mutually exclusive renderer preset button was used last. Setting it alone
    /// changes no rendering.
    /// </summary>
    public RendererStyle CurrentRendererStyle { get => _currentRendererStyle; set => _currentRendererStyle = value; }

    /// <summary>
    /// Isolation and ruler modules are created on demand with AddComponent and then reused. They
    /// stay null until the first Start call.
    /// </summary>
    private IsolationViewModule _isolationViewModule;
    private RulerModule _rulerModule;
    /// <summary>
    /// Exposed through IsFaceMeasurementActive; this class only stores the flag and never reads it
    /// itself.
    /// </summary>
    private bool _isFaceMeasurementActive = false;

    public bool IsFaceMeasurementActive { get => _isFaceMeasurementActive; set => _isFaceMeasurementActive = value; }

    /// <summary>
    /// Created when the field is initialised, so AnimationManager is never null, even before Awake.
    /// </summary>
    private AnimationExternalViewerManager _animationManager = new AnimationExternalViewerManager();
    public AnimationExternalViewerManager AnimationManager { get => _animationManager; }

    /// <summary>
    /// Recomputed from the current page index each time IsInstantModeUse is called.
    /// </summary>
    private bool _isInstantModeUse = false;

    private MoveComponentModule _moveComponentModule;

    private AnnotationModule _annotationModule;

    private Callback _deleteUiMouseOver;

    /// <summary>
    /// Empty until OnDeepLinkActivated stores a URL. While it is empty, the start-up check parses
    /// Environment.CommandLine instead.
    /// </summary>
    private string _deepLinkUrl = "";

    /// <summary>
    /// Becomes true in ModelLoaded only when no edge loading is pending at that moment.
    /// </summary>
    private bool _isModelLoaded = false;
    public bool IsModelLoaded { get => _isModelLoaded; }

    /// <summary>
    /// Written only through SetCrossSectionModuleActive. It is one of the flags IsAnyModuleActive
    /// combines.
    /// </summary>
    private bool _isCrossSectionModuleActive = false;
    public bool IsCrossSectionModuleActive { get => _isCrossSectionModuleActive; }

    private CameraOptions _cameraOption;
    public CameraOptions CameraOption { get => _cameraOption; set => _cameraOption = value; }

    #endregion

    #region init functions
    /// <summary>
    /// The base Awake runs first, then the viewer set-up, and the component selection module is
    /// created last. AwakeControler can return early when offline, but the selection module is
    /// still created.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        AwakeControler();
        InstantiateComponentSelectionModule();
    }

    //Done First
    private void AwakeControler()
    {
        // Cached before the connectivity test, so the view reference exists even when the method
        // returns early.
        _viewExternalViewer = ViewExternalViewer.Instance;

        // With no connection, only the error dialog is shown; its callback exits the application.
        // The version check, statistics, language wait and camera, shadow and anti-aliasing set-up
        // are all skipped.
        if (!ResourcesManager.Instance.IsInternetConnected())
        {
            AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_NoInternetMobileTitle",()=> { ExitApplication(); });
            return;
        }
        LoadAndCheckVersionNumberWithServer();
        My3DplayerManager.Instance.SendStatistic("Viewer Launched");

        // If the language manager is not ready, AwakeModelAndProjectLists is registered as a
        // delegate and runs later. Init, and with it the model download, can therefore happen
        // after Awake has returned.
        if (!InternalLangManager.Instance.IsInitialized())
        {
            InternalLangManager.Instance.AddLanguageAddDelegate(AwakeModelAndProjectLists);
        }
        else
        {
            AwakeModelAndProjectLists();
        }

        // The stored perspective, shadow and anti-aliasing settings are applied right away,
        // independent of whether the language-dependent initialisation has run yet. ShadowHandler
        // goes through ModelExternalViewer.Instance rather than the cached field, because that
        // field may still be null here.
        SwitchOrthoPerpective(My3DplayerManager.Instance.Perspective);
        ShadowHandler(My3DplayerManager.Instance.ShadowStyling);
        InitAntiAliasingLevel();
    }

    /// <summary>
    /// Repeats the language-gated part of AwakeControler without the connectivity or version
    /// checks. The yield break ends the coroutine on its first step.
    /// </summary>
    private IEnumerator EndAwakeControlerVRCoroutine()
    {
        _viewExternalViewer = ViewExternalViewer.Instance;

        if (!InternalLangManager.Instance.IsInitialized())
        {
            InternalLangManager.Instance.AddLanguageAddDelegate(AwakeModelAndProjectLists);
        }
        else
        {
            AwakeModelAndProjectLists();
        }
        yield break;
    }

    /// <summary>
    /// Sets the model reference, then reads LocalProjectsManager.Instance into a discard only to
    /// run its getter. The comment in Init depends on that manager having been instantiated first.
    /// Viewer initialisation continues only in the external viewer version.
    /// </summary>
    private void AwakeModelAndProjectLists()
    {
        _modelExternalViewer = ModelExternalViewer.Instance;
        LocalProjectsManager _ = LocalProjectsManager.Instance;

        if(My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            Init();
        }
    }

    /// <summary>
    /// Subscribes to Application.deepLinkActivated, so a link opened while the app runs restarts
    /// loading through OnDeepLinkActivated. The language pack is initialised last, after the local
    /// projects manager exists.
    /// </summary>
    private void Init()
    {
        _modelExternalViewer = ModelExternalViewer.Instance;
        _camManager = CameraManager.Instance;

        Application.deepLinkActivated += OnDeepLinkActivated;

        StartWithCurrentParameters();

        //Load language pack after the local project manager have instancied (for update language key)
        LangManager.Instance.Init();
    }

    #endregion

    #region Callback


    protected override void Update()
    {
        base.Update();
    }

    protected override void GlobalInformationsReceived(ModelExternDial globalInfo)
    {
        base.GlobalInformationsReceived(globalInfo);
    }

    #region 3d obj View Init
    /// <summary>
    /// Runs at Init and again for every deep link. If a 3D scene is already loaded, it shows the
    /// loading screen, resets the model and destroys the edge module before the new download
    /// starts.
    /// </summary>
    private void StartWithCurrentParameters()
    {
        // The && short-circuits, so the deep-link check runs only in the external viewer version.
        // That check has side effects: it writes PublicationId, the server override and the hide
        // flags.
        if(My3DplayerManager.Instance.IsExternalViewerVersion && ExternalViewCheckAndStartDeepLinkUrl())
        {
            if(_modelExternalViewer != null && _modelExternalViewer.Scene != null && _modelExternalViewer.Scene.IsScene3D())
            {
                ShowLoadingScreen("");
                _modelExternalViewer.ResetAll(false);
                DestroyEdgeModule();
            }

            Debug.Log("(My3DplayerManager.Instance.PublicationId " + My3DplayerManager.Instance.PublicationId);
            // The lambda reads PublicationId when the download callback fires, not when
            // DownloadModelsForId is called.
            LocalProjectsManager.Instance.DownloadModelsForId(My3DplayerManager.Instance.PublicationId, () => StartExternalViewerForId(My3DplayerManager.Instance.PublicationId));
        }
    }

    /// <summary>
    /// Starts loading data and scene for the given id. The scene build continues in ModelLoaded
    /// when the "_MODEL_LOADED_" message is broadcast.
    /// </summary>
    public void StartExternalViewerForId(string id)
    {
        Debug.Log("StartExternalViewerForId "+id);
        _modelExternalViewer.LoadDatasAndModelSceneFromModelId(id);
    }

    /// <summary>
    /// The object list is built and given its default parameters before the scene is initialised.
    /// The tree view and ground are then built from that list. Camera.main must carry a
    /// HighlightingEffect, or enabling it throws.
    /// </summary>
    private void ModelLoaded()
    {
        _modelExternalViewer.InitScene3DObjectsList();
        _modelExternalViewer.InitObject3DElementsParametersWithDefaultState();
        _modelExternalViewer.InitScene();

        // Instanciate tree view
        ViewExternalViewer.Instance.InstantiateAndUpdateUIWithObjects3D(_modelExternalViewer.GetObject3DList());
        ViewExternalViewer.Instance.InstantiateFlatCylinderGround();

        InitReflectionProb();

        // Edge display follows the stored ShowEdge preference.
        ShowHideEdge(My3DplayerManager.Instance.ShowEdge, true);
        Camera.main.GetComponent<HighlightingEffect>().enabled = true;

        // While edges are still loading, the loading screen stays up and IsModelLoaded stays
        // false.
        if(!IsEdgeLoading)
        {
            AbstractView.AbstractInstance.HideLoadingScreen();
            _isModelLoaded = true;
        }
    }
    #endregion

    #region shortcut Key control

    protected override void ParsShortcutKey()
    {
        base.ParsShortcutKey();

        if(EventSystem.current.currentSelectedGameObject == null)
        {
            if (Input.GetKeyDown(KeyCode.I))
            {
                if (GetSelectionList().Count > 0)
                {
                    if (IsActiveIsolation())
                    {
                        StopIsolation();
                    }
                    else
                    {
                        StartIsolation();
                    }
                }
                else
                {
                    if (GetSelectionList().Count == 0 && IsActiveIsolation())
                    {
                        StopIsolation();
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.R))
            {
                ResetAssemblyNoPOIUpdate();
            }
        }

    }

    #endregion

    #region DeepLink
    /// <summary>
    /// The stored URL takes precedence over the command line in every later check, and loading
    /// restarts with it.
    /// </summary>
    private void OnDeepLinkActivated(string url)
    {
        _deepLinkUrl = url;
        StartWithCurrentParameters();
    }

    /// <summary>
    /// Returns true when loading may start. A URL without the scheme is still accepted if a
    /// PublicationId is already set. Otherwise it shows an error whose callback exits, and returns
    /// false.
    /// </summary>
    private bool ExternalViewCheckAndStartDeepLinkUrl()
    {
        string schemeName = "my3dviewer:";
        string urlToCheck = "";
        // Both sources pass through Utils.CorrectURLFromWeb before the scheme test.
        urlToCheck = Utils.CorrectURLFromWeb(string.IsNullOrEmpty(_deepLinkUrl) ? Environment.CommandLine : _deepLinkUrl);

        if (!urlToCheck.Contains(schemeName))
        {
            if(My3DplayerManager.Instance.PublicationId != null && My3DplayerManager.Instance.PublicationId != "")
            {
                return true;
            }

            Debug.LogWarning("Start App without command line argument my3dviewer, show error");
            AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_CanNotLaunchExternalViewerWithoutParam",()=> { ExitApplication(); });

            return false;
        }
        // Everything after the first "my3dviewer:" is parsed as JSON. For "viewer.exe
        // my3dviewer:{...}", IndexOf finds the scheme start and adding its 11 characters skips
        // past the colon, leaving only "{...}". JSON fields that are absent keep the default
        // values of CustomSchemeParameters.
        CustomSchemeParameters parameters = JsonUtility.FromJson<CustomSchemeParameters>(urlToCheck.Remove(0, urlToCheck.IndexOf(schemeName) + schemeName.Length));
        My3DplayerManager.Instance.PublicationId = parameters.publicationId;
        My3DplayerManager.Instance.OverrideServerUrl = parameters.server;
        // A launch from a link hides the mobile welcome popup and the return button.
        _viewExternalViewer.DestroyMobileWelcomePopUp();
        _viewExternalViewer.ShowReturnButton(false);
        My3DplayerManager.Instance.HideTreeView = parameters.hideTreeView;
        My3DplayerManager.Instance.HideTools = parameters.hideTools;
        return true;
    }
    #endregion
    #endregion

    #region Events

    /// <summary>
    /// Pairs with DestroyEvents. Each listener added here has a matching removal there.
    /// </summary>
    protected override void InitEvents()
    {
        base.InitEvents();
        Messenger.AddListener("_MODEL_LOADED_", ModelLoaded);
        Messenger.AddListener<string>("_ON_SHOW_LOADING_SCREEN_", ShowLoadingScreen);
        Messenger.AddListener("_ON_HIDE_LOADING_SCREEN_", HideLoadingScreen);
        Messenger.AddListener("_M3P_TAKE_SCREENSHOT_", TakeScreenShotForConverterServerWebglExternDial);
    }

    /// <summary>
    /// Only the "_MODEL_LOADED_" removal is guarded by an eventTable lookup. Messenger.Cleanup runs
    /// after the removals, and ruler click callbacks are cleared last.
    /// </summary>
    protected override void DestroyEvents()
    {
        base.DestroyEvents();
        if (Messenger.eventTable.ContainsKey("_MODEL_LOADED_"))
        {
            Messenger.RemoveListener("_MODEL_LOADED_", ModelLoaded);
        }
        Messenger.RemoveListener<string>("_ON_SHOW_LOADING_SCREEN_", ShowLoadingScreen);
        Messenger.RemoveListener("_ON_HIDE_LOADING_SCREEN_", HideLoadingScreen);
        Messenger.RemoveListener("_M3P_TAKE_SCREENSHOT_", TakeScreenShotForConverterServerWebglExternDial);
        Messenger.Cleanup();
        UnsubscribeRulerClickCallback();
    }

    /// <summary>
    /// The base controller is notified first, then the view displays the screen with the given info
    /// key.
    /// </summary>
    public override void ShowLoadingScreen(string infoId = "")
    {
        base.ShowLoadingScreen(infoId);
        _viewExternalViewer.ShowLoadingScreen(infoId);
    }

    /// <summary>
    /// Sets the player state before the base call: Scene3D when the model holds a 3D scene,
    /// otherwise Menu. A null model or scene falls into Menu.
    /// </summary>
    public override void HideLoadingScreen()
    {
        if(_modelExternalViewer != null && _modelExternalViewer.Scene != null && _modelExternalViewer.Scene.IsScene3D())
        {
            _currentPlayerState = GlobalPlayerState.Scene3D;
        }
        else
        {
            _currentPlayerState = GlobalPlayerState.Menu;
        }
        base.HideLoadingScreen();
        _viewExternalViewer.HideLoadingScreen();
    }

    #endregion

    #region Save ScreenShot callback
    public void TakeScreenShotAndDownloadOnUserDisk()
    {
        StartCoroutine(TakeScreenShotAndDownloadOnUserDiskCoroutine());
    }

    /// <summary>
    /// Passes a null callback, so the coroutine falls back to
    /// ExternDialControler.Instance.ScreenShotSendDone.
    /// </summary>
    public void TakeScreenShotForConverterServerWebglExternDial()
    {
        StartCoroutine(TakeScreenShotForConverterServerCoroutine(null));
    }

    public void TakeScreenShotForConverterServer(Callback<string> callback)
    {
        StartCoroutine(TakeScreenShotForConverterServerCoroutine(callback));
    }

    /// <summary>
    /// Hides the canvases and sets a plain white background, then waits for the end of the frame so
    /// the captured frame contains neither. The capture uses the current camera render width and
    /// height. Afterwards the background is set to My3DplayerManager's gradient, not to whatever
    /// colours were active before.
    /// </summary>
    public IEnumerator TakeScreenShotForConverterServerCoroutine(Callback<string> callback = null)
    {
        ViewExternalViewer.Instance.DisableActiveCanvases();
        GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(new Color[] { Color.white, Color.white });
        yield return new WaitForEndOfFrame();
        CameraManager.Instance.UnFreezeCamRender();
        ResourcesManager.GltfCommunicator.SendThumbnail("thumbnail.png", Utils.GetScreenshot((int)ViewExternalViewer.Instance.CalculCurrentWidthCameraRender(), (int)ViewExternalViewer.Instance.CalculCurrentHeightCameraRender(), "thumbnail"), "", callback != null ? callback : ExternDialControler.Instance.ScreenShotSendDone);
        GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(My3DplayerManager.Instance.GradientBackgroundColor);
        ViewExternalViewer.Instance.EnableActiveCanvases();
    }

    /// <summary>
    /// Same hide, wait and capture sequence, but the height is the full Screen.height and the image
    /// is named after the assembly. global:: is needed because this class has a property named
    /// AbstractModel that hides the type.
    /// </summary>
    public IEnumerator TakeScreenShotAndDownloadOnUserDiskCoroutine()
    {
        ViewExternalViewer.Instance.DisableActiveCanvases();
        yield return new WaitForEndOfFrame();
        CameraManager.Instance.UnFreezeCamRender();
        Utils.DownloadImage(Utils.GetScreenshot((int)ViewExternalViewer.Instance.CalculCurrentWidthCameraRender(), Screen.height, global::AbstractModel.AssemblyName), global::AbstractModel.AssemblyName);
        ViewExternalViewer.Instance.EnableActiveCanvases();
    }
    #endregion

    #region IsolationView

    /// <summary>
    /// Isolation is not counted here. The move module counts as active whenever its component
    /// exists.
    /// </summary>
    public override bool IsAnyModuleActive()
    {
        return IsAnnotationModuleActive() || IsRulerModuleActive() || IsMoveComponentModuleActive() || IsCrossSectionModuleActive;
    }

    //Reset Button
    public void ResetAssemblyNoPOIUpdate()
    {
        // Stops isolation first, then restores transforms, masks, ruler and slicer, and resets
        // object parameters to their default state. None of the page (POI) save or send methods
        // are called.
        StopIsolation();
        ResetTransformAssembly();
        ResetMaskedComponents();
        StopRulerModule();
        StopSlicerModuleAndRemoveExistingSlicer();
        _modelExternalViewer.InitObject3DElementsParametersWithDefaultState();
    }
    /// <summary>
    /// Same resets as above, except the ruler can be kept running, and isolation is stopped after
    /// the other resets instead of first.
    /// </summary>
    public void ResetAssemblyNoPOIUpdateWithParam(bool isRulerStop = true)
    {
        ResetTransformAssembly();
        ResetMaskedComponents();
        if (isRulerStop)
        {
            StopRulerModule();
        }
        StopSlicerModuleAndRemoveExistingSlicer();
        StopIsolation();
        _modelExternalViewer.InitObject3DElementsParametersWithDefaultState();
    }

    public void ResetTransformAssembly()
    {
        _modelExternalViewer.GetObject3DList().LoadBackElementTransform();
    }

    public void ResetMaskedComponents()
    {
        _modelExternalViewer.GetObject3DList().ResetMaskForAllObjects(false);
    }

    public void InverseMaskedComponents()
    {
        // The tree view is refreshed afterwards so its visibility icons match the new state.
        _modelExternalViewer.GetObject3DList().InverseShowHideAllComponents(true);
        AbstractView.AbstractInstance.UpdateTreeView();

    }

    public void UnhideAllComponents()
    {
        _modelExternalViewer.GetObject3DList().UnHideAllComponents(true);
        AbstractView.AbstractInstance.UpdateTreeView();
    }

    /// <summary>
    /// Adds the isolation component on first use, shows the isolation button and centres the camera
    /// on the current selection's bounds before entering isolation mode. The shortcut calls this
    /// only when the selection is non-empty.
    /// </summary>
    public void StartIsolation()
    {
        if (_isolationViewModule == null)
        {
            _isolationViewModule = this.gameObject.AddComponent<IsolationViewModule>();
        }
        ViewExternalViewer.Instance.ShowIsolationButton(true);
        CameraManager.Instance.CenterViewOnSelection(GetBoundsForCurrentSelection());
        _isolationViewModule.InIsolationMode();
    }

    /// <summary>
    /// Does nothing unless isolation is active, so it can be called from every reset path without
    /// checking first.
    /// </summary>
    public void StopIsolation()
    {
        if (IsActiveIsolation())
        {
            _isolationViewModule?.OutIsolationMode();
            ViewExternalViewer.Instance.ShowIsolationButton(false);
        }
    }

    /// <summary>
    /// False when the module was never added or isolation is off.
    /// </summary>
    public bool IsActiveIsolation()
    {
        if (_isolationViewModule == null || !_isolationViewModule.IsolationIsActive)
            return false;
        else
            return true;
    }

    #endregion

    #region Ruler Module
    public bool IsRulerModuleActive()
    {
        return _rulerModule != null && _rulerModule.IsActive;
    }

    /// <summary>
    /// A single RulerModule component is created once and reused for every new ruler.
    /// </summary>
    public void StartNewRulerModule()
    {
        if (_rulerModule == null)
        {
            _rulerModule = this.gameObject.AddComponent<RulerModule>();
        }
        _rulerModule?.StartNewRuler();
    }

    public void CancelRulerModule()
    {
        _rulerModule?.CancelRuler();
    }

    public void StopRulerModule()
    {
        // The implicit bool conversion of a Unity object is false for null and for destroyed
        // components, so these ruler calls are skipped until the module exists.
        if (_rulerModule)
        {
            _rulerModule.StopEverything();
        }
    }

    public void ResetRulerModule()
    {
        if (_rulerModule)
        {
            _rulerModule.ResetRuler(true);
        }
    }

    public void SubscribeRulerClickCallback(Callback<int, RulerPreview.RulerType> callback)
    {
        if (_rulerModule)
        {
            _rulerModule.SubscribeClickCallback(callback);
        }
    }

    public void UnsubscribeRulerClickCallback()
    {
        if (_rulerModule)
        {
            _rulerModule.ClearSubscribeClickCallback();
        }
    }

    public void SetRulerModuleToolMode(RulerToolMode toolMode)
    {
        if (_rulerModule != null)
        {
            _rulerModule.SetToolMode(toolMode);
        }
    }

    public void SetRulerModule3AxisOption(bool enable)
    {
        if (_rulerModule != null)
        {
            _rulerModule.SetRuler3AxisOption(enable);
        }
    }

    /// <summary>
    /// Bitwise flag update on the shared filter. If the mask holds 0b01 and the filter is 0b10,
    /// adding gives 0b11; removing 0b01 from that leaves 0b10.
    /// </summary>
    public void AddRulerFilter(RulerFilter rulerFilter)
    {
        My3DplayerManager.Instance.RulerFilter |= rulerFilter;
    }

    public void RemoveRulerFilter(RulerFilter rulerFilter)
    {
        My3DplayerManager.Instance.RulerFilter &= ~rulerFilter;
    }

    public void SendRulerResultsToRulerMenu(string results)
    {
        ViewExternalViewer.Instance.SendRulerResultsToRulerMenu(results);
    }

    /// <summary>
    /// Requires StartNewRulerModule to have created the module; this method has no null check.
    /// </summary>
    public void UnitOrDecimalsNumberHasChanged()
    {
        _rulerModule.UnitOrDecimalsNumberHasChanged();
    }
    #endregion

    #region MoveModule

    /// <summary>
    /// Reports only whether the component exists, not whether it is currently moving anything.
    /// </summary>
    public override bool IsMoveComponentModuleActive()
    {
        if (_moveComponentModule == null)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Adds the component only once. StopMoveComponentModule does not clear the field, so the
    /// module still counts as active after a stop.
    /// </summary>
    public void StartNewMoveComponentModule()
    {
        
        if (_moveComponentModule == null)
        {
            _moveComponentModule = this.gameObject.AddComponent<MoveComponentModule>();
        }
        
    }

    public void StopMoveComponentModule()
    {
        _moveComponentModule?.StopModule();
    }

    public MoveComponentModule GetMoveComponentModule()
    {
        return _moveComponentModule;
    }
    #endregion

    #region Annotaions
    public bool IsAnnotationModuleActive()
    {
        return _annotationModule != null && _annotationModule.IsActive;
    }

    /// <summary>
    /// Adds the annotation component on first use and starts a new annotation each call.
    /// </summary>
    public void StartNewAnnotationModule()
    {
        if (_annotationModule == null)
        {
            _annotationModule = this.gameObject.AddComponent<AnnotationModule>();
        }
        _annotationModule?.StartNewAnnotation();
    }

    public void StopAnnotationModule()
    {
        if (_annotationModule)
        {
            _annotationModule.StopCurrentAnnotation();
        }
    }

    public void SubscribeAnnotationEndCallback(Callback<GameObject, Vector3, Vector3> callback)
    {
        if (_annotationModule)
        {
            _annotationModule.SubscribeEndCallback(callback);
        }
    }

    public void UpdateNameCurrentInstant(string name)
    {
        _modelExternalViewer.UpdateNameCurrentPoi(name);
    }
    #endregion

    #region Instant POI management

    #region INSTANT
    /// <summary>
    /// Adds a page, opens it with all flags false, forces the annotation index to -1 and pushes the
    /// serialized scene to the server.
    /// </summary>
    public void AddAndOpenNewPage()
    {
        _modelExternalViewer.AddNewPoi();
        _modelExternalViewer.OpenLastPoi(false, false, false);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
    }

    public void DuplicateCurrentPage()
    {
        _modelExternalViewer.DuplicateCurrentPoi(false, false);
        _modelExternalViewer.OpenLastPoi(false, false, false);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
    }

    /// <summary>
    /// Unlike AddAndOpenNewPage, the flags go through to OpenLastPoi and nothing is sent to the
    /// server here.
    /// </summary>
    public void AddAndOpenNewInstant(bool addDefaultCamera = false, bool addThumbnail = false, bool forceSendData = false)
    {
        _modelExternalViewer.AddNewPoi();
        _modelExternalViewer.OpenLastPoi(addDefaultCamera, addThumbnail, forceSendData);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
    }

    /// <summary>
    /// After the duplicate is opened, the live camera position is written into it before the scene
    /// is sent.
    /// </summary>
    public void DuplicateCurrentInstantWithDefaultCamera(bool withNewThumbnail = false, bool forceRestoreCurrent = false)
    {
        _modelExternalViewer.DuplicateCurrentPoi(withNewThumbnail, forceRestoreCurrent);
        _modelExternalViewer.OpenLastPoi(false, false, false);
        ModelExternalViewer.Instance.UpdateCurrentCameraPositionInCurrentPOI(true);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
    }

    /// <summary>
    /// Deletes the page and sends the scene before refreshing the page panel, so the panel reflects
    /// the updated list.
    /// </summary>
    public void DeletePageIndex(int pageId)
    {
        _modelExternalViewer.DeletePoi(pageId);
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
        UpdatePagePanelUI();
    }

    public void OpenPageIndex(int pageId)
    {
        _modelExternalViewer.ChangePOIWithId(pageId, false, null);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
    }

    public void OpenPageWithAdding(int toAdd)
    {
        _modelExternalViewer.ChangePOIWithAdding(toAdd);
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
    }

    /// <summary>
    /// Updates the page backup before sending. The debug line dereferences the current POI's
    /// animation list, so a null anywhere on that path throws before the send.
    /// </summary>
    public void SaveCurrentPage()
    {
        _modelExternalViewer.UpdateBackUpPoi();
        Debug.Log("_modelExternalViewer.Scene.CurrentPOI.m_scene3DModel.m_animations.Count " + _modelExternalViewer.Scene.CurrentPOI.m_scene3DModel.m_animations.Count);
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
    }

    public void SaveAllInstant()
    {
        _modelExternalViewer.SendSerializedSceneOnDatakitServer();
    }
    
    public void RestoreCurrentPage(Callback endCallback = null)
    {
        _modelExternalViewer.RestoreCurrentPoi(endCallback);
    }

    /// <summary>
    /// The page is reverted and its animations and transform setters removed before the objects and
    /// camera are reset. This method always resets the camera.
    /// </summary>
    public void ResetAllCurrentPage()
    {
        Debug.Log("Restore Current page");
        _modelExternalViewer.RevertCurrentPoi();
        _modelExternalViewer.RemoveAllAnimationsInCurrentPoi();
        _modelExternalViewer.RemoveAllTransformSettersInCurrentPoi();
        _modelExternalViewer.ResetAllModelScene3DObjects();
        _modelExternalViewer.ResetCameraCurrentPoi();
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
    }

    public void ResetAllCurrentPageWithOption(bool resetCamera = true)
    {
        Debug.Log("Restore Current page");
        _modelExternalViewer.RevertCurrentPoi();
        _modelExternalViewer.RemoveAllAnimationsInCurrentPoi();
        _modelExternalViewer.RemoveAllTransformSettersInCurrentPoi();
        _modelExternalViewer.ResetAllModelScene3DObjects();
        if (resetCamera)
        {
            _modelExternalViewer.ResetCameraCurrentPoi();
        }
        ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
    }

    /// <summary>
    /// Beyond the page reset, it removes cross-section, ruler and annotation animations, which
    /// refreshes the ruler and annotation panels, then resets the cross-section panel.
    /// </summary>
    public void ResetAllCurrentInstantWithToolPanel()
    {
        ResetAllCurrentPage();

        RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);
        RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Ruler);
        RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Annotation);
        ViewExternalViewer.Instance.ResetCrossSection();
    }

    /// <summary>
    /// Each step of ResetAllCurrentInstantWithToolPanel can be skipped; with all flags true it
    /// performs the same steps in the same order.
    /// </summary>
    public void ResetAllCurrentInstantWithToolPanelWithOption(bool resetCamera = true, 
        bool resetCrossSectionAnim = true, 
        bool resetRulerAnim = true,
        bool resetAnnotationAnim = true,
        bool resetCrossSectionPanel = true)
    {
        ResetAllCurrentPageWithOption(resetCamera);
        if (resetCrossSectionAnim)
        {
            RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);
        }
        if (resetRulerAnim)
        {
            RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Ruler);
        }
        if (resetAnnotationAnim)
        {
            RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Annotation);
        }
        if (resetCrossSectionPanel)
        {
            ViewExternalViewer.Instance.ResetCrossSection();
        }
    }

    public List<string> GetAllPagesNames()
    {
        return _modelExternalViewer.GetAllPOINames();
    }

    public List<Tuple<string, Sprite>> GetAllInstantThumbnailAndNames()
    {
        return _modelExternalViewer.GetAllPOIThumbnailAndName();
    }

    public int GetCurrentPageIndex()
    {
        return _modelExternalViewer.Scene.GetCurrentPOIindex();
    }

    public void UpdateCurrentIndexInstant(int index)
    {
        _modelExternalViewer.UpdateCurrentIndexInstant(index);
    }

    /// <summary>
    /// Index 0 counts as not using instant mode. An index of 0 gives false and 2 gives true. The
    /// field is overwritten on every call.
    /// </summary>
    public bool IsInstantModeUse()
    {
        _isInstantModeUse = _modelExternalViewer.Scene.GetCurrentPOIindex() != 0;
        return _isInstantModeUse;
    }

    public void UpdatePlacementInstantInList(int oldIndex, int newIndex)
    {
        _modelExternalViewer.UpdatePlacementInstantInList(oldIndex, newIndex);
    }
    #endregion

    #region ANIMATIONS
    /// <summary>
    /// Only ruler and annotation animations trigger a panel refresh; other animation types are
    /// added and played without one.
    /// </summary>
    public void AddAnimationsAndPlayCurrentPage(ModelScene3DAnimation anim)
    {
        _modelExternalViewer.AddAnimationAndPlayCurrentPoi(anim, true);

        if (anim is ModelScene3DRulerAnimation)
        {
            UpdateRulersPanelUI();
        }
        else if(anim is ModelScene3DAnnotationAnimation)
        {
            UpdateAnnotationsPanelUI();
        }
    }

    /// <summary>
    /// No panel is refreshed here, whatever the animation type.
    /// </summary>
    public void ReplaceAndPlayExistingAnimationInCurrentPage(ModelScene3DAnimation anim, bool revertCurrentAnimations = true)
    {
        _modelExternalViewer.ReplaceAndPlayExistingAnimationInCurrentPoi(anim, revertCurrentAnimations, true);
    }

    public void ReplaceAtIndexAndPlayExistingAnimationInCurrentPage(ModelScene3DAnimation anim, int indexAnimationToReplace, bool revertCurrentAnimations = true)
    {
        _modelExternalViewer.ReplaceAtIndexAndPlayExistingAnimationInCurrentPage(anim, indexAnimationToReplace, revertCurrentAnimations, true);

        if (anim is ModelScene3DAnnotationAnimation)
        {
            UpdateAnnotationsPanelUI();
        }
    }

    /// <summary>
    /// Cross-section removals refresh no panel; ruler and annotation removals refresh their own
    /// panel.
    /// </summary>
    public void RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType type)
    {
        _modelExternalViewer.RemoveAllAnimationsOfTypeInCurrentPoi(type, true);
        if(type == AnimationType.Ruler)
        {
            UpdateRulersPanelUI();
        }
        else if(type == AnimationType.Annotation)
        {
            UpdateAnnotationsPanelUI();
        }
    }

    public void RemoveAnimationOfTypeWithIndexInCurrentPage(AnimationType type, int indexAnimToRemove)
    {
        _modelExternalViewer.RemoveAnimationOfTypeWithIndexInCurrentPoi(type, indexAnimToRemove, true, true);
        if (type == AnimationType.Ruler)
        {
            UpdateRulersPanelUI();
        }
        else if (type == AnimationType.Annotation)
        {
            UpdateAnnotationsPanelUI();
        }
    }

    public List<ModelScene3DAnimation> GetAllAnimationsOfTypeInCurrentPage(AnimationType type)
    {
        return _modelExternalViewer.GetAllAnimationsOfTypeInCurrentPoi(type);
    }

    public bool ExistsAnimationsOfTypeInCurrentPage(AnimationType type)
    {
        return _modelExternalViewer.ExistsAnimationsOfTypeInCurrentPoi(type);
    }

    public void RevertAnimationsOfTypeInCurrentPage(AnimationType type)
    {
        _modelExternalViewer.ReverseAllAnimationsOfTypeInCurrentPoi(type);
    }
    #endregion


    #region TRANSFORMSETTER
    /// <summary>
    /// Does nothing for a null or empty target list. Each target is saved on its own, so the
    /// transform panel is refreshed once per target.
    /// </summary>
    public void AddOrUpdateGameobjectsInTransformSettersInCurrentPageFromGizmoTargets()
    {
        List<Transform> gizmoTargets = AbstractView.AbstractInstance.GetTransformGizmoCurrentTragets();
        if (gizmoTargets != null && gizmoTargets.Count > 0)
        {
            foreach (Transform element in gizmoTargets)
            {
                AddOrUpdateGameObjectInTransformSetterInCurrentPage(element.gameObject);
            }
        }    
    }

    private void AddOrUpdateGameObjectInTransformSetterInCurrentPage(GameObject element)
    {
        _modelExternalViewer.SaveTransformSetterForGameobject(element);
        UpdateTransformPanelUI();
    }

    public void RemoveTransformSetterForIndexInCurrentPage(int index)
    {
        _modelExternalViewer.RemoveTransformSetterForIndexInCurrentPoi(index);
        UpdateTransformPanelUI();
    }

    public void RemoveAllTransformSettersInCurrentPage()
    {
        _modelExternalViewer.RemoveAllTransformSettersInCurrentPoi();
        UpdateTransformPanelUI();
    }

    public List<TransformSetter> GetAllTransfromSettersInCurrentPage()
    {
        return _modelExternalViewer.GetAllTransfromSettersInCurrentPoi();
    }
    #endregion


    #region CAMERAS
    /// <summary>
    /// After adding the position, the camera panel is refreshed and a notification with a localized
    /// key is shown.
    /// </summary>
    public void AddNewCameraInCurrentPage()
    {
        _modelExternalViewer.AddNewCameraPositionInCurrentPOI();
        UpdateCameraPanelUI();
        ViewExternalViewer.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFCamPos");
    }

    public void UpdateCurrentCameraPositionInCurrentPage()
    {
        _modelExternalViewer.UpdateCurrentCameraPositionInCurrentPOI(true);
    }

    /// <summary>
    /// The main camera's field of view is set first, then the model's current-page FOV is updated,
    /// then the camera panel is refreshed.
    /// </summary>
    public void UpdateCurrentCameraFovInCurrentPage(float fov)
    {
        CameraManager.Instance.GetMainCameraComponentCamera().fieldOfView = fov;
        _modelExternalViewer.UpdateCurrentCameraFovInCurrentPOI();
        UpdateCameraPanelUI();
    }

    public void ChangeCameraWithIndexInCurrentPage(int indexCamera)
    {
        _modelExternalViewer.SelectCameraPositionWithIndexInCurrentPOI(indexCamera);
        UpdateCameraPanelUI();
    }

    public void ChangeCameraWithAddingInCurrentPage(int toAdd)
    {
        _modelExternalViewer.SelectCameraPositionWithAddingInCurrentPOI(toAdd);
        UpdateCameraPanelUI();
    }

    /// <summary>
    /// Re-selects the index held in the static ModelSceneCamera.m_cameraPositionIndex, which
    /// reapplies the current position. No panel refresh follows.
    /// </summary>
    public void ForceCurrentCameraPosition()
    {
        _modelExternalViewer.SelectCameraPositionWithIndexInCurrentPOI(ModelSceneCamera.m_cameraPositionIndex);
    }

    public void RemoveCameraWithIndexInCurrentPage(int indexCamera)
    {
        _modelExternalViewer.RemoveCameraPositionWithIndexInCurrentPOI(indexCamera);
        UpdateCameraPanelUI();
    }

    /// <summary>
    /// Returns 0 when the position list is null. The current POI itself must be non-null.
    /// </summary>
    public int GetCameraPositionsNbInCurrentPage()
    {
        if(_modelExternalViewer.Scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null)
        {
            return _modelExternalViewer.Scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count;
        }
        return 0;
    }

    public void UpdateThumbnailCurrentPOI()
    {
        _modelExternalViewer.UpdateThumbnailCurrentPOI();
    }

    public Sprite GetThumbnailCurrentPOI()
    {
        return _modelExternalViewer.GetThumbnailCurrentPOI();
    }
    #endregion

    #region TRANSFORM ASSEMBLY

    public void SetTransformAssemblyInCurrentPage(Vector3 position, Vector3 orientation, Vector3 scale)
    {
        _modelExternalViewer.SetTransformAssemblyInCurrentPOI(position, orientation, scale);
    }
    #endregion

    #region LIGHT

    public ModelScene3DLight GetModelLightInCurrentPage()
    {
        return _modelExternalViewer.GetModelLightInCurrentPoi();
    }
    #endregion

    #region BACKGROUND

    public ModelSceneCamera GetModelCameraInCurrentPage()
    {
        return _modelExternalViewer.GetModelCameraInCurrentPoi();
    }
    #endregion
    #endregion

    #region UpdatePanel

    private void UpdatePagePanelUI()
    {
        ViewExternalViewer.Instance.UpdateSettingsMenuPagePanel();
    }

    private void UpdateCameraPanelUI()
    {
        ViewExternalViewer.Instance.UpdateSettingsMenuCamerasPanel();
    }

    private void UpdateRulersPanelUI()
    {
        ViewExternalViewer.Instance.UpdateSettingsMenuRulersPanel();
    }

    private void UpdateTransformPanelUI()
    {
        ViewExternalViewer.Instance.UpdateSettingsMenuPositionsPanel();
    }

    private void UpdateAnnotationsPanelUI()
    {
        ViewExternalViewer.Instance.UpdateSettingsMenuAnnotationsPanel();
    }

    #endregion

    #region Mobile welcome page

    /// <summary>
    /// Polls once per frame, with no timeout, until the object list is initialised. Only then are
    /// the limits recalculated and the view recentred, before the return button appears.
    /// </summary>
    private IEnumerator WaitBeforeShowReturnButton()
    {
        while (!AbstractControler.AbstractInstance.IsObject3DListInit())
        {
            yield return null;
        }

        ModelLimits.RecalculateLimits();
        CameraManager.Instance.ResetOnClickRotationTarget();
        CameraManager.Instance.RecenterView(false);
        _viewExternalViewer.ShowReturnButton(true);
    }

    public void LaunchCoroutineShowReturnButton()
    {
        StartCoroutine(WaitBeforeShowReturnButton());
    }

    /// <summary>
    /// Clearing _isInit after ResetAll makes a later WaitBeforeShowReturnButton wait for the next
    /// model to initialise.
    /// </summary>
    public void LoadBackWelcomePageMobile()
    {
        _viewExternalViewer.ShowReturnButton(false);
        ModelExternalViewer.Instance.ResetAll(true);
        ModelExternalViewer.Instance.GetObject3DList()._isInit = false;
        _viewExternalViewer.ShowMobileWelcomePopup();
    }

    #endregion


    #region Minimal Menu

    public void MinimalMenuInteractable(bool isInteractable)
    {
        ViewExternalViewer.Instance.MinimalMenuInteractable(isInteractable);
    }

    public bool IsMinimalMenuInteractable()
    {
        return ViewExternalViewer.Instance.IsMinimalMenuInteractable();
    }

    public void MinimalMenuOpacity(bool isOpaque)
    {
        ViewExternalViewer.Instance.MinimalMenuOpacity(isOpaque);
    }

    public bool IsMinimalMenuActive()
    {
        return ViewExternalViewer.Instance.IsMinimalMenuActive();
    }

    #endregion

    /// <summary>
    /// The version is forced before the scene loads. LoadScene in its default single mode replaces
    /// the open scenes.
    /// </summary>
    public void LoadSceneAndSwitchVersion(string sceneToLoad, My3DplayerManager.My3DPlayerVersion version)
    {
        My3DplayerManager.Instance.ForceChangeCurrentVersion(version);
        SceneManager.LoadScene(sceneToLoad);
    }

    /// <summary>
    /// Only sets the ids and the flag; no scene is loaded here.
    /// </summary>
    public void OpenPreviewSceneForPlayer(string id)
    {
        GlobalModelManager.Instance.SetPlayerId(id);
        GlobalModelManager.Instance.SetSequenceId(String.Empty);
        My3DplayerManager.Instance.DirectFromSequencesList = false;
    }

    #region Header

    public void HeaderMenuInteractable(bool isInteractable)
    {
        ViewExternalViewer.Instance.HeaderMenuInteractable(isInteractable);
    }

    public bool IsHeaderInteractable()
    {
        return ViewExternalViewer.Instance.IsHeaderInteractable();
    }

    public void SwitchOrthoPerpective(bool perspective)
    {
        if (perspective)
            CameraManager.Instance.SwitchPerspective();
        else
            CameraManager.Instance.SwitchOrtho();
    }

    /// <summary>
    /// The styling is stored before it is applied. Shadow-only hides edges and shadow-and-edge
    /// shows them. Edge-only shows edges and calls ShowHideRendererAll3DObject with "Edge" and
    /// false only when the model has edges. Values without a case are stored and nothing else
    /// changes.
    /// </summary>
    public void RenderHandler(DisplayStyling displayStyling)
    {
        Debug.Log("Display Styling : " + displayStyling);
        My3DplayerManager.Instance.DisplayStyling = displayStyling;
        switch (displayStyling)
        {
            case DisplayStyling.RenderShadowOnly:
                ShowHideEdge(false);
                ModelExternalViewer.Instance.GetObject3DList().ShowHideRendererAll3DObject(null, true);
                break;
            case DisplayStyling.RenderShadowAndEdge:
                ShowHideEdge(true);
                ModelExternalViewer.Instance.GetObject3DList().ShowHideRendererAll3DObject(null, true);
                break;
            case DisplayStyling.EdgeOnly:
                ShowHideEdge(true);
                if (AbstractControler.AbstractInstance.HasModelEdges)
                {
                    ModelExternalViewer.Instance.GetObject3DList().ShowHideRendererAll3DObject("Edge", false);
                }
                break;

        }
    }

    /// <summary>
    /// On and ShadowOnly both make objects receive shadows; Off disables it. The value is stored
    /// after the switch, including values with no case.
    /// </summary>
    public void ShadowHandler(ShadowStyling shadowStyling)
    {
        switch (shadowStyling)
        {
            case ShadowStyling.On:
                ModelExternalViewer.Instance.GetObject3DList().IsReceivingShadowAll3DObject(true);
                break;
            case ShadowStyling.ShadowOnly:
                ModelExternalViewer.Instance.GetObject3DList().IsReceivingShadowAll3DObject(true);
                break;
            case ShadowStyling.Off:
                ModelExternalViewer.Instance.GetObject3DList().IsReceivingShadowAll3DObject(false);
                break;
        }
        My3DplayerManager.Instance.ShadowStyling = shadowStyling;
    }

    public void GroundHandler(GroundStyling groundStyling)
    {
        switch (groundStyling)
        {
            case GroundStyling.NoGround:
                // With no ground, shadow distance is three times the largest bounds dimension.
                // Bounds of size (2, 5, 1) give max 5, so 15.
                ModelLimits.SetShadowDistance(Mathf.Max(new float[] { GetCurrentModelLimits().GetBoundsLimits().size.x, GetCurrentModelLimits().GetBoundsLimits().size.y, GetCurrentModelLimits().GetBoundsLimits().size.z }) * 3);
                ViewExternalViewer.Instance.ShowHideFlatGroundCylinder(false);               
                break;
            case GroundStyling.GroundVisible:
                ModelLimits.SetShadowDistance(Camera.main.farClipPlane);
                ViewExternalViewer.Instance.ShowHideFlatGroundCylinder(true);
                break;
            // Visible and invisible ground make the same shadow and cylinder calls here; they
            // differ only through SetCurrentGroundStyling and SetMatCylinder below.
            case GroundStyling.GroundInvisible:
                ModelLimits.SetShadowDistance(Camera.main.farClipPlane);
                ViewExternalViewer.Instance.ShowHideFlatGroundCylinder(true);
                break;
        }
        ViewExternalViewer.Instance.SetCurrentGroundStyling(groundStyling);
        ViewExternalViewer.Instance.SetMatCylinder(groundStyling);
    }

    /// <summary>
    /// Each probe option loads a named cube map and passes it to the callback that puts it on the
    /// render settings skybox. None uses the no-probe skybox path instead. The choice is stored
    /// after the switch.
    /// </summary>
    public void ReflectionProbeHandler(ReflectionProbeStyling reflectionProbeStyling)
    {
        switch (reflectionProbeStyling)
        {
            case ReflectionProbeStyling.ReflectionProbeOne:
                ResourcesManager.Instance.LoadCubeMap("ReflectionProbe5v2", UtilsRenderLight.SetCubeMapToRenderSettingSkyBox);
                break;
            case ReflectionProbeStyling.ReflectionProbeTwo:
                ResourcesManager.Instance.LoadCubeMap("env12", UtilsRenderLight.SetCubeMapToRenderSettingSkyBox);
                break;
            case ReflectionProbeStyling.ReflectionProbeThree:
                ResourcesManager.Instance.LoadCubeMap("ReflectionProbe7v2", UtilsRenderLight.SetCubeMapToRenderSettingSkyBox);
                break;
            case ReflectionProbeStyling.ReflectionProbeFour:
                ResourcesManager.Instance.LoadCubeMap("ReflectionProbe8v2", UtilsRenderLight.SetCubeMapToRenderSettingSkyBox);
                break;
            case ReflectionProbeStyling.ReflectionProbeFive:
                ResourcesManager.Instance.LoadCubeMap("env10", UtilsRenderLight.SetCubeMapToRenderSettingSkyBox);
                break;
            case ReflectionProbeStyling.ReflectionProbeNone:
                UtilsRenderLight.NoRenderProbeWithSkybox();
                break;
        }
        My3DplayerManager.Instance.ReflectionProbeStyling = reflectionProbeStyling;
    }

    /// <summary>
    /// Presets go through the static Instance rather than this. Wired is edge-only rendering, no
    /// ground, perspective camera, view shadow flags (true, false) and no reflection probe.
    /// </summary>
    public void SetWiredRendererStyle()
    {
        Instance.CurrentRendererStyle = RendererStyle.Wired;
        Instance.RenderHandler(DisplayStyling.EdgeOnly);
        Instance.GroundHandler(GroundStyling.NoGround);
        CameraManager.Instance.SwitchPerspective();
        ViewExternalViewer.Instance.ShadowHandler(true, false);
        Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeNone);
    }

    /// <summary>
    /// Conception shows rendering with edges, has no probe and no ground, and uses the orthographic
    /// camera. Ground is applied last here, whereas Wired applies it before the camera switch.
    /// </summary>
    public void SetConceptionRendererStyle()
    {
        Instance.CurrentRendererStyle = RendererStyle.Conception;
        Instance.RenderHandler(DisplayStyling.RenderShadowAndEdge);
        ViewExternalViewer.Instance.ShadowHandler(true, false);
        Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeNone);
        CameraManager.Instance.SwitchOrtho();
        Instance.GroundHandler(GroundStyling.NoGround);
    }

    /// <summary>
    /// Realistic is shadow-only rendering, with view shadow flags (true, true), the first
    /// reflection probe, a perspective camera and a visible ground.
    /// </summary>
    public void SetRealisticRendererStyle()
    {
        Instance.CurrentRendererStyle = RendererStyle.Realistic;
        Instance.RenderHandler(DisplayStyling.RenderShadowOnly);
        ViewExternalViewer.Instance.ShadowHandler(true,true);
        Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeOne);
        CameraManager.Instance.SwitchPerspective();
        Instance.GroundHandler(GroundStyling.GroundVisible);
    }

    /// <summary>
    /// Accepts only 0, 2, 4 or 8. Any other level, such as 3, logs an error and leaves both
    /// QualitySettings and the stored level unchanged.
    /// </summary>
    public void ChangeAntiAliasingLevel(int level)
    {
        switch (level)
        {
            case 0:
            case 2:
            case 4:
            case 8:
                QualitySettings.antiAliasing = level;
                My3DplayerManager.Instance.AntiAliasingLevel = level;
                break;
            default:
                Debug.LogError("The level of anti-aliasing is not valid");
                break;
        }
    }

    /// <summary>
    /// Applies the stored level only if it is one of 0, 2, 4 or 8; otherwise QualitySettings keeps
    /// its current value and an error is logged.
    /// </summary>
    public void InitAntiAliasingLevel()
    {
        if(My3DplayerManager.Instance.AntiAliasingLevel == 0 || My3DplayerManager.Instance.AntiAliasingLevel == 2 || My3DplayerManager.Instance.AntiAliasingLevel == 4 || My3DplayerManager.Instance.AntiAliasingLevel == 8)
        {
            QualitySettings.antiAliasing = My3DplayerManager.Instance.AntiAliasingLevel;
        }
        else
        {
            Debug.LogError("The level of anti-aliasing is not valid");
        }
    }

    #endregion

    #region Slicer Module

    public void SetCrossSectionModuleActive(bool active)
    {
        _isCrossSectionModuleActive = active;
    }

    #endregion

    #region Omodal selectionManagement

    /// <summary>
    /// Casts the selection module to ComponentSelectionExternalViewerModule, as do all the
    /// animation-selection methods below. A module of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public Object3DElement AnimationSelectedObjects
    {
        get { return ((ComponentSelectionExternalViewerModule)this._componentSelectionModule).VirtualAnimatedObject; }
    }

    /// <summary>
    /// Clears the animation selection, adds each object, then mirrors the result in the tree view.
    /// </summary>
    public void ChangeAnimationSelectedObject(List<GameObject> gol)
    {
        DeselectAllAnimationSelectedObjects();
        foreach (GameObject go in gol)
        {
            ((ComponentSelectionExternalViewerModule)_componentSelectionModule).AddToAnimationSelected(go);
        }
        AnimationSelectItemInTreeView();
    }

    /// <summary>
    /// Each selected element is unhighlighted and moved into the animation selection. The normal
    /// selection is then cleared and the virtual animated object rebuilt. Each selection entry must
    /// be an Object3DElementEditor, or the cast throws.
    /// </summary>
    public void AddAllSelectObjectsToAnimationSelectedObjects()
    {
        if (this.SelectedObjects != null && this.SelectedObjects.GetSelections().Count > 0)
        {
            foreach (Object3DElement selectedObject in this.SelectedObjects.GetSelections())
            {
                ((Object3DElementEditor)selectedObject).SetHighlighted(false, true, false);
                ((ComponentSelectionExternalViewerModule)_componentSelectionModule).AddToAnimationSelected(selectedObject);
            }
        }
        DeselectAllSelectedObjects(true);
        ReloadVirtualAnimationSelectedObject();
    }


    public void ReloadVirtualAnimationSelectedObject()
    {
        ((ComponentSelectionExternalViewerModule)_componentSelectionModule).ReloadVirtualAnimatedObject();
    }

    /// <summary>
    /// Replaces the whole animation selection with the single element.
    /// </summary>
    public void DeselectAllAnimationSelectedAndSelectObjects(Object3DElement mdl)
    {
        DeselectAllAnimationSelectedObjects();
        SetAnimationSelectedObject(mdl);
    }

    /// <summary>
    /// The tree view nodes are cleared before the module's own animation selection.
    /// </summary>
    public void DeselectAllAnimationSelectedObjects()
    {
        AbstractView.AbstractInstance.DeselectAnimationAllTreeViewNode();
        ((ComponentSelectionExternalViewerModule)_componentSelectionModule).DeselectAnimationSelected();
    }

    public void SetAnimationSelectedObject(Object3DElement mdl)
    {
        ((ComponentSelectionExternalViewerModule)_componentSelectionModule).SetAnimationSelected(mdl);
    }

    /// <summary>
    /// Rebuilds tree view highlighting from scratch: clear all nodes, then select one node per
    /// animation-selected object.
    /// </summary>
    public void AnimationSelectItemInTreeView()
    {
        AbstractView.AbstractInstance.DeselectAnimationAllTreeViewNode();
        if (((ComponentSelectionExternalViewerModule)_componentSelectionModule).GetAnimationSelectedList().Count > 0)
        {
            foreach (Object3DElement obj in ((ComponentSelectionExternalViewerModule)_componentSelectionModule).GetAnimationSelectedList())
            {
                AbstractView.AbstractInstance.SelectAnimationTreeViewNode(obj);
            }
        }
    }

    //Pour retirer uniquement la pièce concernée
    public void RemoveThisPartFromAnimation(GameObject partname)
    {
        ((ComponentSelectionExternalViewerModule)_componentSelectionModule).AddToAnimationSelected(partname);
        // The virtual animated object is rebuilt after the module's animation selection changes.
        ReloadVirtualAnimationSelectedObject();
    }

    //Pour retirer tous les items selectionnés
    public void RemoveSelectedItemFromAnimation()
    {
        // Walks the normal selection list and removes each element from the animation selection,
        // then rebuilds the virtual object once.
        foreach (Object3DElement mdl in _componentSelectionModule.GetSelectionList())
        {
            ((ComponentSelectionExternalViewerModule)_componentSelectionModule).RemoveToAnimationSelected(mdl);
        }
        ReloadVirtualAnimationSelectedObject();
    }

    /// <summary>
    /// Clears the selection in three steps: module deselect, module list clear, then the base
    /// deselect.
    /// </summary>
    public void EmptySelectedObject()
    {
        _componentSelectionModule.Deselect(true);
        _componentSelectionModule.ClearSelection();
        DeselectAllSelectedObjects(true);
    }

    /// <summary>
    /// Replaces the selection: deselect all, add each object, then sync the tree view.
    /// </summary>
    public void ChangeSelectedObject(List<GameObject> gol)
    {
        DeselectAllSelectedObjects(true);
        foreach (GameObject go in gol)
        {
            _componentSelectionModule.AddToSelection(go, true);
        }
        SelectItemInTreeView();
    }
    #endregion

    #region Animation Manager
    public ModelScene3DExternalViewerInstantAnimationInfo GetCurrentEditorAnimationInfo()
    {
        return _modelExternalViewer.GetCurrentEditorAnimationInfo();
    }
    /// <summary>
    /// The fast-mode flag and the target time are passed to the model unchanged; the target time is
    /// -1 unless a caller supplies one.
    /// </summary>
    public void PlayAnimationCurrentPoi(bool isFastMode = false, float timeToPlayTo = -1)
    {
        _modelExternalViewer.PlayAnimation(isFastMode, timeToPlayTo);
    }
    #endregion
}
