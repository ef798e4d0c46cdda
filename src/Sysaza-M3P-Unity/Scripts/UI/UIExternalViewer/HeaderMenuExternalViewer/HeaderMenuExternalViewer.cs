/*
 * Runs the external viewer's header toolbar, keeping its custom toggles in step with settings held
 * in My3DplayerManager and passing clicks on to ControlerExternalViewer, ViewExternalViewer and
 * CameraManager. Start applies the stored render settings to the scene, then sets every toggle
 * from those same settings, subscribes to the rotation callback (removed again in OnDestroy), and
 * adjusts the tools panel for logged-in users. Camera tools, dropdown menus and tools each keep a
 * current enum value. A click stores the value, forces the toggles so only the matching one is on,
 * and falls back to None when nothing ends up on.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HeaderMenuExternalViewer : AbstractWindowView
{
    #region Enum

    /// <summary>
    /// Starts at 1 because OnClickGenericToggle casts the button's inspector index straight to this
    /// enum, so buttons pass 1 to 5; an index of 0 matches no member, which leaves every camera
    /// tool toggle off.
    /// </summary>
    private enum GenericToolsEnum
    {
        MultiTools = 1,
        Pan,
        Rotation,
        Zoom,
        SelectionZoom
    }

    /// <summary>
    /// Values are the indexes passed to OnClickMainTab; None (0) means no dropdown is open.
    /// </summary>
    private enum MenuEnum
    {
        None = 0,
        DisplayMode,
        Orientation,
        ViewStyle,
        Tools
    }

    /// <summary>
    /// Public because OnUsedToolsChanged takes it from outside; the indexes passed to
    /// OnClickToolsToggle must match these values.
    /// </summary>
    public enum ToolsEnum
    {
        None = 0,
        Cutting,
        Exploded,
        Measurement,
        Annotation,
        MoveComponent
    }

    #endregion Enum

    #region Field and Properties

    /// <summary>
    /// Held so OnClosingToolsPanel can close the footer's parameters panel; it may be left
    /// unassigned.
    /// </summary>
    [SerializeField]
    private FooterControlsViewExternalViewer _footerControlsViewExternalViewerLinkToViewer;
    public FooterControlsViewExternalViewer FooterControlsViewExternalViewerLinkToViewer { get { return _footerControlsViewExternalViewerLinkToViewer; } }

    [Header("Generic Custom Toggle")]
    [SerializeField]
    private CustomToggle _multiToolCustomToggle;
    [SerializeField]
    private CustomToggle _panCustomToggle;
    [SerializeField]
    private CustomToggle _rotationCustomToggle;
    [SerializeField]
    private CustomToggle _zoomCustomToggle;
    [SerializeField]
    private CustomToggle _zoomSelectionCustomToggle;

    /// <summary>
    /// Matches the toggle that InitButton turns on, so the field and the toolbar agree from the
    /// start.
    /// </summary>
    private GenericToolsEnum _currentGenericTool = GenericToolsEnum.MultiTools;

    [Header("Display Mode Custom Toggle")]
    [SerializeField]
    private CustomToggle _displayModeCustomToggle;
    [SerializeField]
    private CustomToggle _perspectiveCustomToggle;
    [SerializeField]
    private CustomToggle _ambientOcclusionCustomToggle;

    private DisplayStyling _currentDisplayStyling = DisplayStyling.RenderShadowAndEdge;
    public DisplayStyling CurrentDisplayStyling
    {
        get { return _currentDisplayStyling; }
        set { _currentDisplayStyling = value; }
    }

    private ShadowStyling _currentShadowStyling = ShadowStyling.On;
    public ShadowStyling CurrentShadowStyling
    {
        get { return _currentShadowStyling; }
        set { _currentShadowStyling = value; }
    }

    private GroundStyling _currentGroundStyling = GroundStyling.NoGround;
    public GroundStyling CurrentGroundStyling
    {
        get { return _currentGroundStyling; }
        set { _currentGroundStyling = value; }
    }

    private ReflectionProbeStyling _currentReflectionProbeStyling = ReflectionProbeStyling.ReflectionProbeNone;
    public ReflectionProbeStyling CurrentReflectionProbeStyling
    {
        get { return _currentReflectionProbeStyling; }
        set { _currentReflectionProbeStyling = value; }
    }

    [Header("Orientation Custom Toggle")]
    [SerializeField]
    private CustomToggle _orientationCustomToggle;
    [SerializeField]
    private CustomToggle _topCustomToggle;
    [SerializeField]
    private CustomToggle _leftCustomToggle;
    [SerializeField]
    private CustomToggle _frontCustomToggle;
    [SerializeField]
    private CustomToggle _rightCustomToggle;
    [SerializeField]
    private CustomToggle _backCustomToggle;
    [SerializeField]
    private CustomToggle _bottomCustomToggle;
    [SerializeField]
    private CustomToggle _isometricCustomToggle;

    [Header("View Style Custom Toggle")]
    [SerializeField]
    private CustomToggle _viewStyleCustomToggle;
    [SerializeField]
    private CustomToggle _ShadedWithEdgesCustomToggle;
    [SerializeField]
    private CustomToggle _shadedCustomToggle;
    [SerializeField]
    private CustomToggle _wiredCustomToggle;

    [Header("Tools Custom Toggle")]
    [SerializeField]
    private CustomToggle _toolsCustomToggle;
    [SerializeField]
    private CustomToggle _cuttingCustomToggle;
    [SerializeField]
    private CustomToggle _explodedCustomToggle;
    [SerializeField]
    private CustomToggle _measurementCustomToggle;
    [SerializeField]
    private CustomToggle _annotationCustomToggle;
    [SerializeField]
    private CustomToggle _moveComponentCustomToggle;

    [Header("Buttons")]
    [SerializeField]
    private GameObject _betterZoomGameObject;
    [SerializeField]
    private GameObject _settingsGameObject;
    [SerializeField]
    private GameObject _degradeModeGameObject;
    [SerializeField]
    private GameObject _screenshotModeGameObject;

    /// <summary>
    /// Which dropdown tab is open; ShowHidePanelTab resets it to None once all four tab toggles are
    /// off.
    /// </summary>
    private MenuEnum _currentMenu = MenuEnum.None;
    /// <summary>
    /// Selected tool; ChangeToolsToggleWithCurrentTool resets it to None whenever no tool toggle is
    /// on afterwards.
    /// </summary>
    private ToolsEnum _currentTool = ToolsEnum.None;

    private Callback _onRotationActivated;

    #endregion Field and Properties

    protected override void Start()
    {
        base.Start();

        // Applies the stored styles to the scene before InitButton reads the same manager values,
        // so the view and the toggles show the same state.
        ApplyRenderPrefStyling();

        InitButton();
        // The true flag adds the handler and the false flag in OnDestroy removes it. C# delegates
        // are equal when they share a target and method, so the fresh Callback created there
        // refers to this same handler.
        CommonCallbacks.SubscribeRotationActivated(new Callback(OnRotationActivated), true);
        _degradeModeGameObject.SetActive(My3DplayerManager.Instance.IsWebglDegradedMode);

        InitPanelToolMenu();
    }

    void OnDestroy()
    {
        CommonCallbacks.SubscribeRotationActivated(new Callback(OnRotationActivated), false);
    }

    /// <summary>
    /// Sets the starting toolbar state: multi-tool on, all four dropdowns closed, tool and face
    /// toggles off. The view style, perspective and ambient occlusion toggles copy the manager's
    /// current settings, so exactly one of the three view style toggles is on when DisplayStyling
    /// is one of those three values.
    /// </summary>
    private void InitButton()
    {
        _multiToolCustomToggle.ForceChangeToggle(true);
        _panCustomToggle.ForceChangeToggle(false);
        _rotationCustomToggle.ForceChangeToggle(false);
        _zoomCustomToggle.ForceChangeToggle(false);
        _zoomSelectionCustomToggle.ForceChangeToggle(false);

        _viewStyleCustomToggle.ForceChangeToggle(false);
        _ShadedWithEdgesCustomToggle.ForceChangeToggle(My3DplayerManager.Instance.DisplayStyling == DisplayStyling.RenderShadowAndEdge);
        _shadedCustomToggle.ForceChangeToggle(My3DplayerManager.Instance.DisplayStyling == DisplayStyling.RenderShadowOnly);
        _wiredCustomToggle.ForceChangeToggle(My3DplayerManager.Instance.DisplayStyling == DisplayStyling.EdgeOnly);

        _displayModeCustomToggle.ForceChangeToggle(false);
        _perspectiveCustomToggle.ForceChangeToggle(My3DplayerManager.Instance.Perspective);
        _ambientOcclusionCustomToggle.ForceChangeToggle(My3DplayerManager.Instance.ShadowStyling == ShadowStyling.On);

        _toolsCustomToggle.ForceChangeToggle(false);
        _cuttingCustomToggle.ForceChangeToggle(false);
        _explodedCustomToggle.ForceChangeToggle(false);
        _measurementCustomToggle.ForceChangeToggle(false);
        _moveComponentCustomToggle.ForceChangeToggle(false);

        _orientationCustomToggle.ForceChangeToggle(false);
        _topCustomToggle.ForceChangeToggle(false);
        _leftCustomToggle.ForceChangeToggle(false);
        _frontCustomToggle.ForceChangeToggle(false);
        _rightCustomToggle.ForceChangeToggle(false);
        _backCustomToggle.ForceChangeToggle(false);
        _bottomCustomToggle.ForceChangeToggle(false);
        _isometricCustomToggle.ForceChangeToggle(false);

        ChangeIconsColor();
    }

    /// <summary>
    /// Picks dark or light icons for the toolbar's colour setting, then swaps the icon objects on
    /// each listed toggle and button. Each of them needs a SwapGameObject component, because
    /// GetComponent returns null otherwise and the call throws.
    /// </summary>
    public void ChangeIconsColor()
    {
        bool useDarkIcons = false;

        // Auto uses dark icons when the second gradient background colour is not dark, so icons
        // contrast with the backdrop. White always gives dark icons and black gives light ones.
        // Any other value keeps the default of false, which means light icons.
        switch ((ToolbarColor)My3DplayerManager.Instance.ToolbarColor)
        {
            case ToolbarColor.backGroundAuto:
                useDarkIcons = !Utils.ColorIsDark(My3DplayerManager.Instance.GradientBackgroundColor[1]);
                break;
            case ToolbarColor.white:
                useDarkIcons = true;
                break;
            case ToolbarColor.black:
                useDarkIcons = false;
                break;
            default:
                break;
        }

        _multiToolCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _panCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _rotationCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _zoomCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _zoomSelectionCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _viewStyleCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _ShadedWithEdgesCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _shadedCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _wiredCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _displayModeCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _perspectiveCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _ambientOcclusionCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _toolsCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _cuttingCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _explodedCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _measurementCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _moveComponentCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _orientationCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _topCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _leftCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _frontCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _rightCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _backCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _bottomCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _isometricCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _bottomCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _isometricCustomToggle.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);

        _betterZoomGameObject.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _settingsGameObject.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _degradeModeGameObject.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
        _screenshotModeGameObject.GetComponent<SwapGameObject>().SwapGameObjects(useDarkIcons);
    }

    #region Main Menu

    /// <summary>
    /// Opening a tab also clears face-to-face mode and re-syncs the tool toggles. That re-sync can
    /// reset _currentTool to None, and after ResetToggMenuTools it turns every tool toggle off.
    /// </summary>
    public void OnClickMainTab(int index)
    {
        _currentMenu = (MenuEnum)index;
        ShowHidePanelTab();
        My3DplayerManager.Instance.IsFaceToFaceModeActive = false;

        ChangeToolsToggleWithCurrentTool();
    }

    /// <summary>
    /// A tab toggle stays on only if it is already on and is the chosen tab, so opening one tab
    /// closes the others. For example, with DisplayMode open and Orientation (2) clicked,
    /// DisplayMode is forced off and Orientation keeps its own state. If every tab then reads off,
    /// the menu is recorded as None.
    /// </summary>
    private void ShowHidePanelTab()
    {
        _displayModeCustomToggle.ForceChangeToggle(_displayModeCustomToggle.ToggleState && _currentMenu == MenuEnum.DisplayMode);
        _orientationCustomToggle.ForceChangeToggle(_orientationCustomToggle.ToggleState && _currentMenu == MenuEnum.Orientation);
        _viewStyleCustomToggle.ForceChangeToggle(_viewStyleCustomToggle.ToggleState && _currentMenu == MenuEnum.ViewStyle);
        _toolsCustomToggle.ForceChangeToggle(_toolsCustomToggle.ToggleState && _currentMenu == MenuEnum.Tools);

        if (!_displayModeCustomToggle.ToggleState && !_orientationCustomToggle.ToggleState && !_viewStyleCustomToggle.ToggleState && !_toolsCustomToggle.ToggleState)
        {
            _currentMenu = MenuEnum.None;
        }
    }

    public void OnForceCloseToolMenuHeader()
    {
        _toolsCustomToggle.ForceChangeToggle(false);
    }

    /// <summary>
    /// Only blocks clicks on the tools tab; its open or closed state is left unchanged.
    /// </summary>
    public void OnDisabledToolMenuHeader()
    {
        _toolsCustomToggle.ToggleInteractable(false);
    }

    public void OnEnabledToolMenuHeader()
    {
        _toolsCustomToggle.ToggleInteractable(true);
    }

    #endregion Main Menu

    #region Generic Panel

    public void OnClickGenericToggle(int index)
    {
        _currentGenericTool = (GenericToolsEnum)index;
        GenericToolsSelection();
    }

    /// <summary>
    /// Toggles act like radio buttons: only the one equal to _currentGenericTool stays on. The
    /// matching camera mode is then handed to the controller. A value outside the enum turns every
    /// toggle off and leaves the camera mode as it was.
    /// </summary>
    private void GenericToolsSelection()
    {
        _multiToolCustomToggle.ForceChangeToggle(_currentGenericTool == GenericToolsEnum.MultiTools);
        _panCustomToggle.ForceChangeToggle(_currentGenericTool == GenericToolsEnum.Pan);
        _rotationCustomToggle.ForceChangeToggle(_currentGenericTool == GenericToolsEnum.Rotation);
        _zoomCustomToggle.ForceChangeToggle(_currentGenericTool == GenericToolsEnum.Zoom);
        _zoomSelectionCustomToggle.ForceChangeToggle(_currentGenericTool == GenericToolsEnum.SelectionZoom);

        switch (_currentGenericTool)
        {
            case GenericToolsEnum.MultiTools:
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.MultiTools;
                break;
            case GenericToolsEnum.Pan:
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Pan;
                break;
            case GenericToolsEnum.Rotation:
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Rotation;
                break;
            case GenericToolsEnum.Zoom:
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Zoom;
                break;
            case GenericToolsEnum.SelectionZoom:
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.SelectionZoom;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows a popup with two actions. The first opens the desktop client download link from
    /// version control. The second starts the installed client through a custom URL scheme so it
    /// can open the same publication.
    /// </summary>
    public void OnClickOnDegradedModeButton()
    {
        AbstractView.AbstractInstance.ShowMessagePopupStartWithGrayAndGreenAndCloseButton("INTERNALM3PSYSAZA_my3Dviewer", "INTERNALM3PSYSAZA_DegradedModePopupMessage", delegate ()
        {
            Application.OpenURL(My3DplayerManager.Instance.GetDownloadLinkFromVersionControl(AppVersionControl.My3DViewerPC));
        },
        "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerDownloadClientButton", delegate ()
        {
            //Open appuri client
            var scheme = "my3dviewer:";

            // An empty or null override falls back to the built-in server constant.
            var serverUrl = string.IsNullOrEmpty(My3DplayerManager.Instance.OverrideServerUrl)
                ? EditorConfigConst.DATAKITURL
                : My3DplayerManager.Instance.OverrideServerUrl;

            CustomSchemeParameters parameters = new CustomSchemeParameters();
            parameters.type = "externalViewer";
            parameters.publicationId = My3DplayerManager.Instance.PublicationId;
            parameters.server = serverUrl;
            parameters.hideTreeView = My3DplayerManager.Instance.HideTreeView;
            parameters.hideTools = My3DplayerManager.Instance.HideTools;

            // The JSON text is appended directly after the scheme, giving a URL shaped like
            // scheme:{"type":"externalViewer",...}, with the publication id, server and hide flags
            // the client needs.
            var url = scheme + JsonUtility.ToJson(parameters);

            Debug.Log("Open custom url " + url);

            Application.OpenURL(url);
        }, "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerOpenClientButton", true, true);
    }

    public void OnClickOnTakeScreenshotButton()
    {
        ViewExternalViewer.Instance.TakeScreenShotAndDownloadOnUserDisk();
    }

    #endregion Generic Panel

    #region Tools Panel

    /// <summary>
    /// Entry point for tool changes made elsewhere. Unlike OnClickToolsToggle, it only re-syncs the
    /// toggles and does not close the tools dropdown or hide tooltips.
    /// </summary>
    public void OnUsedToolsChanged(ToolsEnum tool)
    {
        _currentTool = tool;
        ChangeToolsToggleWithCurrentTool();
    }

    /// <summary>
    /// The order matters: selection first, because ChangeToolsToggleWithCurrentTool may reset
    /// _currentTool to None, and the tooltip step then acts on the value left after the sync.
    /// </summary>
    public void OnClickToolsToggle(int index)
    {
        _currentTool = (ToolsEnum)index;
        ToolsSelection();
        CloseToolsTooltips();
    }

    private void ToolsSelection()
    {
        ChangeToolsToggleWithCurrentTool();
        _toolsCustomToggle.ForceChangeToggle(false);
    }

    /// <summary>
    /// Lights only the toggle for _currentTool. If no tool toggle reports on afterwards, for
    /// example after an out-of-range index such as 0 or 9, the field goes back to None, so it never
    /// names a tool whose toggle is off.
    /// </summary>
    private void ChangeToolsToggleWithCurrentTool()
    {
        _cuttingCustomToggle.ForceChangeToggle(_currentTool == ToolsEnum.Cutting);
        _explodedCustomToggle.ForceChangeToggle(_currentTool == ToolsEnum.Exploded);
        _measurementCustomToggle.ForceChangeToggle(_currentTool == ToolsEnum.Measurement);
        _annotationCustomToggle.ForceChangeToggle(_currentTool == ToolsEnum.Annotation);
        _moveComponentCustomToggle.ForceChangeToggle(_currentTool == ToolsEnum.MoveComponent);

        if (!_cuttingCustomToggle.ToggleState && !_explodedCustomToggle.ToggleState && !_measurementCustomToggle.ToggleState && !_annotationCustomToggle.ToggleState && !_moveComponentCustomToggle.ToggleState)
        {
            _currentTool = ToolsEnum.None;
        }
    }

    /// <summary>
    /// Hides only the selected tool's tooltip, and only when its toggle carries a
    /// ShowHideUIOnMouseOver component. With None selected, nothing is hidden.
    /// </summary>
    private void CloseToolsTooltips()
    {
        if(_currentTool == ToolsEnum.Cutting && _cuttingCustomToggle.GetComponent<ShowHideUIOnMouseOver>())
        {
            _cuttingCustomToggle.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }

        if (_currentTool == ToolsEnum.Exploded && _explodedCustomToggle.GetComponent<ShowHideUIOnMouseOver>())
        {
            _explodedCustomToggle.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }

        if (_currentTool == ToolsEnum.Measurement && _measurementCustomToggle.GetComponent<ShowHideUIOnMouseOver>())
        {
            _measurementCustomToggle.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }

        if (_currentTool == ToolsEnum.Annotation && _annotationCustomToggle.GetComponent<ShowHideUIOnMouseOver>())
        {
            _annotationCustomToggle.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }

        if (_currentTool == ToolsEnum.MoveComponent && _moveComponentCustomToggle.GetComponent<ShowHideUIOnMouseOver>())
        {
            _moveComponentCustomToggle.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
    }

    /// <summary>
    /// For logged-in users, shows the annotation toggle and moves the second object in the tools
    /// toggle's show/hide list up or down by half the annotation toggle's anchored y. For example,
    /// with the annotation toggle at y = -40 and the panel at y = 100, the panel moves to 80. The
    /// list needs at least two entries, or the index throws.
    /// </summary>
    private void InitPanelToolMenu()
    {
        if (GlobalModelManager.Instance.IsUserLog())
        {
            _annotationCustomToggle.gameObject.SetActive(true);
            _toolsCustomToggle.GameObjectToShowHideList[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(_toolsCustomToggle.GameObjectToShowHideList[1].GetComponent<RectTransform>().anchoredPosition.x,
                                                                                                                        _toolsCustomToggle.GameObjectToShowHideList[1].GetComponent<RectTransform>().anchoredPosition.y
                                                                                                                        + _annotationCustomToggle.gameObject.GetComponent<RectTransform>().anchoredPosition.y / 2);
        }
    }

    /// <summary>
    /// Clears only the field, and only for logged-in users; the tool toggles change on the next
    /// sync, such as OnClickMainTab.
    /// </summary>
    public void ResetToggMenuTools()
    {
        if (GlobalModelManager.Instance.IsUserLog())
        {
           _currentTool = ToolsEnum.None;
        }
    }

    #endregion Tools Panel

    #region Settings Panel

    public void OnClickOnBetterZoom()
    {
        CameraManager.Instance.BetterZoomView();
    }

    #region Orientation Panel

    /// <summary>
    /// Turns off every face toggle, so at most one is on after OnClickSubPanelFace.
    /// </summary>
    private void ResetSubPanelFaces()
    {
        _topCustomToggle.ForceChangeToggle(false);
        _leftCustomToggle.ForceChangeToggle(false);
        _frontCustomToggle.ForceChangeToggle(false);
        _rightCustomToggle.ForceChangeToggle(false);
        _backCustomToggle.ForceChangeToggle(false);
        _bottomCustomToggle.ForceChangeToggle(false);
        _isometricCustomToggle.ForceChangeToggle(false);
    }

    /// <summary>
    /// Each case passes its own view code to CameraManager.SideView and then lights the matching
    /// face toggle. Cases 1, 8 and 10 light none, so every face toggle stays off. Cases 3 and 8
    /// send the same code, but only case 3 lights the isometric toggle. Numbers outside 1 to 10
    /// just clear the faces.
    /// </summary>
    public void OnClickSubPanelFace(int faceNumber)
    {
        ResetSubPanelFaces();

        switch (faceNumber)
        {
            case 1:
                CameraManager.Instance.SideView("8");
                break;
            case 2:
                CameraManager.Instance.SideView("5");
                _topCustomToggle.ForceChangeToggle(true);
                break;
            case 3:
                CameraManager.Instance.SideView("0");
                _isometricCustomToggle.ForceChangeToggle(true);
                break;
            case 4:
                CameraManager.Instance.SideView("4");
                _leftCustomToggle.ForceChangeToggle(true);
                break;
            case 5:
                CameraManager.Instance.SideView("2");
                _frontCustomToggle.ForceChangeToggle(true);
                break;
            case 6:
                CameraManager.Instance.SideView("3");
                _rightCustomToggle.ForceChangeToggle(true);
                break;
            case 7:
                CameraManager.Instance.SideView("1");
                _backCustomToggle.ForceChangeToggle(true);
                break;
            case 8:
                CameraManager.Instance.SideView("0");
                break;
            case 9:
                CameraManager.Instance.SideView("6");
                _bottomCustomToggle.ForceChangeToggle(true);
                break;
            case 10:
                CameraManager.Instance.SideView("9");
                break;
            default:
                break;
        }
    }

    #endregion Orientation Panel

    #region Display Mode Panel

    /// <summary>
    /// Switches the camera projection and then saves the choice in the manager, where InitButton
    /// reads it on the next start.
    /// </summary>
    public void OnClickOnPerspectiveToggle(bool active)
    {
        ControlerExternalViewer.Instance.SwitchOrthoPerpective(active);
        My3DplayerManager.Instance.Perspective = active;
    }

    public void OnClickOnAmbientOcclusionToggle(bool active)
    {
        ViewExternalViewer.Instance.ShadowHandler(true, active);
    }

    #endregion Display Mode Panel

    #region ViewStyle Panel

    /// <summary>
    /// The three view style handlers act as a radio group: each applies its render style and forces
    /// the other two toggles off, leaving the clicked toggle's own state to the toggle.
    /// </summary>
    public void OnClickOnShadedWithEdgeToggle()
    {
        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowAndEdge);
        _shadedCustomToggle.ForceChangeToggle(false);
        _wiredCustomToggle.ForceChangeToggle(false);
    }

    public void OnClickOnShadedTOggle()
    {
        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowOnly);
        _ShadedWithEdgesCustomToggle.ForceChangeToggle(false);
        _wiredCustomToggle.ForceChangeToggle(false);
    }

    public void OnClickOnWiredToggle()
    {
        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.EdgeOnly);
        _shadedCustomToggle.ForceChangeToggle(false);
        _ShadedWithEdgesCustomToggle.ForceChangeToggle(false);
    }

    #endregion ViewStyle Panel

    #region Settings

    public void OnClickOnSettingsMenuButton()
    {
        AbstractView.AbstractInstance.ShowOptionsPopup();
    }

    /// <summary>
    /// Display and shadow styles come from the manager. Ground and reflection probe are always set
    /// to their none values, whatever the Current properties of this class hold.
    /// </summary>
    private void ApplyRenderPrefStyling()
    {
        ViewExternalViewer.Instance.RenderHandler(My3DplayerManager.Instance.DisplayStyling);
        ControlerExternalViewer.Instance.ShadowHandler(My3DplayerManager.Instance.ShadowStyling);
        ViewExternalViewer.Instance.GroundHandler(GroundStyling.NoGround);
        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeNone);
    }

    #endregion Settings

    #endregion Settings Panel

    #region Public Func

    public void OnClosingToolsPanel()
    {
        // Does nothing when no footer is assigned.
        _footerControlsViewExternalViewerLinkToViewer?.OnClickOnCloseParametersPanel();
    }

    /// <summary>
    /// Shows the degraded mode button at runtime, whatever the manager flag was when Start ran.
    /// </summary>
    public void SetDegradedModeButton()
    {
        _degradeModeGameObject.SetActive(true);
    }

    #endregion Public Func

    /// <summary>
    /// Clears the face toggles once the camera is rotated, so no preset face stays lit for a view
    /// that no longer matches it.
    /// </summary>
    private void OnRotationActivated()
    {
        ResetSubPanelFaces();
    }
}
