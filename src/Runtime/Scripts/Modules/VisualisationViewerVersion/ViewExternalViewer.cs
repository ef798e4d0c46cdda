/*
 * Runs the external viewer's user interface as a lazily found or created singleton: it
 * instantiates UI prefabs under the inherited canvas, keeps references to them, and passes
 * requests between them and the ControlerExternalViewer controller.
 * InstantiateAndUpdateUIWithObjects3D builds most panels once the 3D objects are known. The footer
 * controls reference comes from the header menu, so calls that dereference footer, settings, tools
 * or header members without a null check expect that setup to have run. The open states of the
 * panels feed ResizeCamera and the render-size helpers, which fit the main camera viewport around
 * the tree view, tools menu and instant bar. It also tracks unsaved page changes, holds the
 * current thumbnail texture and sprite with their callbacks, and passes rendering, gizmo, ground
 * and advanced-mode settings on to the controller and header menu.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ViewExternalViewer : AbstractView
{
    /// <summary>
    /// Cached singleton reference; Unity's bool conversion makes a destroyed component count as
    /// missing, so the getter searches again after destruction.
    /// </summary>
    private static ViewExternalViewer instance = null;
    public static ViewExternalViewer Instance
    {
        get
        {
            // Lookup goes by the scene object named "View"; a fresh object is created only when no
            // object with that name exists.
            if (!instance)
            {
                // Find an existing instance in the scene
                GameObject viewGameObj = GameObject.Find("View");
                if (!viewGameObj)
                {
                    // No existing instance found, create a new GameObject and add the component
                    viewGameObj = new GameObject("View");
                    instance = viewGameObj.AddComponent<ViewExternalViewer>();
                }
                else
                {
                    // If a "View" object exists without this component, GetComponent yields no
                    // instance and Init is skipped, so the getter returns null in that case.
                    instance = viewGameObj.GetComponent<ViewExternalViewer>();
                }
                Debug.Log("Instance " + instance);
                // Init runs only on the call that resolves the instance, so prefab instantiation
                // in InstantiateCommonPrefab happens once per resolved instance.
                instance?.Init();
            }
            return instance;
        }
    }

    /// <summary>
    /// Serialized prefab references assigned in the inspector; the instantiate methods below clone
    /// them under _canvasTransform or at scene root.
    /// </summary>
    [SerializeField] private GameObject _HeaderPrefab;
    [SerializeField] private GameObject _FooterControlsExternalViewerPrefab;
    [SerializeField] private GameObject _ExitIsolationUiPrefab;
    [SerializeField] private GameObject _SettingsMenuPrefab;
    [SerializeField] private GameObject _SettingsMenuMinimalPrefab;
    [SerializeField] private GameObject _HeaderMenuExternalViewerPrefab;
    [SerializeField] private GameObject _toolsMenuExternalViewerPrefab;
    [SerializeField] private GameObject _instanceBarExternalViewerPrefab;
    [SerializeField] private GameObject _animationPanelExternalPrefab;
    [SerializeField] private GameObject _mobileWelcomePopupPrefab;

    /// <summary>
    /// References to the spawned UI instances; each one stays null until its instantiate method
    /// runs, which is why most callers guard with null checks.
    /// </summary>
    private MobileWelcomePopupViewExternalViewer _mobileWelcomePopup;

    private HeaderViewExternalViewer _header;
    private SettingsMenuExternalView _settingsMenu;
    private SettingsMenuMinimalExternalView _settingsMenuMinimal;
    /// <summary>
    /// Not created from a prefab here: it is taken from the header menu instance when that menu is
    /// instantiated.
    /// </summary>
    private FooterControlsViewExternalViewer _footerControls;
    private RectTransform _ExitIsolationUiInstanceRectTransfrom;
    private HeaderMenuExternalViewer _headerMenuExternalViewer;
    private ToolsMenuViewExternalViewer _toolsMenuViewExternalViewer;
    private InstantBarViewExternalViewer _instanceBarViewExternalViewer;
    private AnimationPanelExternalViewer _animationPanelExternalViewer;

    /// <summary>
    /// Horizontal gap, in canvas units, added when placing the exit-isolation button to the right
    /// of the tree view.
    /// </summary>
    private float _margeBetweenUi = 10f;

    /// <summary>
    /// Unsaved-change flag for the current page; only SetHasModificationCurrentPage writes it, and
    /// that method also keeps the save button colour in step.
    /// </summary>
    private bool _hasCurrentPageModification = false;
    public bool HasCurrentPageModification { get { return _hasCurrentPageModification; } }

    [SerializeField] private GameObject _flatCylinderGroundPrefab;
    private GameObject _flatCylinderGroundInstance;

    private Texture2D _currentThumbnail = null;
    public Texture2D GetCurrentThumbnail { get { return _currentThumbnail; } }
    /// <summary>
    /// Write-only property: assigning a texture also fires the single update callback registered by
    /// TakeNewScreenShot, including when null is assigned.
    /// </summary>
    public Texture2D SetCurrentThumbnail { set 
    {
            _currentThumbnail = value;
            onThumbnailUpdatedCallback?.Invoke();
        } 
    }

    private Sprite _currentThumbnailSprite = null;
    public Sprite GetCurrentThumbnailSprite { get { return _currentThumbnailSprite; } }
    public Sprite SetCurrentThumbnailSprite { set {_currentThumbnailSprite = value;} }

    /// <summary>
    /// Holds one callback at a time, replaced on each TakeNewScreenShot; the changed callback below
    /// is multicast and accumulates subscribers.
    /// </summary>
    private Callback onThumbnailUpdatedCallback;
    private Callback<Texture2D> onThumbnailChangedCallback;

    #region initialisation

    /// <summary>
    /// The base initialisation runs before the common prefabs are instantiated.
    /// </summary>
    public override void Init()
    {
        base.Init();
        Debug.Log("Init view external viewer");
        InstantiateCommonPrefab();
    }

    /// <summary>
    /// 3D clicks stay disabled until the header exists, then are allowed only when the pointer is
    /// over no window and the base class agrees.
    /// </summary>
    public override bool Is3DClickable()
    {
        if (_header != null)
            return !IsInsideAnyWindow() && base.Is3DClickable();
        else
            return false;
    }

    /// <summary>
    /// Checks each spawned panel in turn and returns true at the first one reporting the pointer
    /// inside it; missing panels count as false, and the base class decides when none match.
    /// </summary>
    public override bool IsInsideAnyWindow()
    {
        if ((_header != null) ? _header.IsInsideWindow : false)
            return true;
        else if ((_footerControls != null) ? _footerControls.IsInsideWindow : false)
            return true;
        else if ((_TreeView != null) ? _TreeView.IsInsideWindow : false)
            return true;
        else if ((_settingsMenu != null) ? _settingsMenu.IsInsideWindow : false)
            return true;
        else if ((_instanceBarViewExternalViewer != null) ? _instanceBarViewExternalViewer.IsInsideWindow : false)
            return true;
        else if ((_settingsMenuMinimal != null) ? _settingsMenuMinimal.IsInsideWindow : false)
            return true;
        else if ((_headerMenuExternalViewer != null) ? _headerMenuExternalViewer.IsInsideWindow : false)
            return true;
        else if ((_toolsMenuViewExternalViewer != null) ? _toolsMenuViewExternalViewer.IsInsideWindow : false)
            return true;
        else if ((_instanceBarViewExternalViewer != null) ? _instanceBarViewExternalViewer.IsInsideWindow : false)
            return true;
        return base.IsInsideAnyWindow();
    }

    /// <summary>
    /// Passes the tree view width when it is open and 0 otherwise; _TreeView is dereferenced
    /// without a check, so the tree view must exist.
    /// </summary>
    public void MoveMinimalMenuWithTreeView()
    {
        _settingsMenuMinimal?.MoveMinimalMenuWithTreeView( _TreeView.IsOpen ? _TreeView.WidthWindow : 0f );
    }
    /// <summary>
    /// Builds the viewer UI after loading: the tree view only if it is not hidden by the manager
    /// and not yet made, and the right-click popup once. The order matters, because
    /// InstantiateHeaderMenu sets _footerControls before the HideTools branch hides the footer.
    /// </summary>
    public void InstantiateAndUpdateUIWithObjects3D(Object3DList Objects3D)
    {
        if (_TreeView == null && !My3DplayerManager.Instance.HideTreeView)
        {
            InstantiateTreeView();
            _TreeView.InitTreevView();
            InitTreeView(Objects3D);
        }

        if (_rightClickPopup == null)
        {
            InstantiateRightClickPopup();
            _rightClickPopup.Init();
        }

        // The settings and minimal menus appear only in advanced mode; each instantiate method
        // returns early when its panel already exists.
        InstantiateSettingMenu();
        CheckIfViewerHasThumbnail();
        InstantiateMinimalMenu();
        InstantiateToolsMenu();
        InstantiateHeaderMenu();
        if (My3DplayerManager.Instance.HideTools)
        {
            ShowHideHeaderMenu(false);
            ShowHideFooterControls(false);
        }

        InstantiateInstanceBar();

        // The header is created last and only once; later calls find it present and leave it
        // untouched.
        ShowHideHeader(true);
    }
    #endregion 

    #region camera

    /// <summary>
    /// Converts the pixel widths of the open panels to normalised viewport fractions. Example: a
    /// canvas ratio of 1 on a 1920x1080 screen, a 384-wide tree view, a 192-wide tools menu and a
    /// 108-high instant bar give rect (0.2, 0.1, 0.7, 0.9).
    /// </summary>
    public override void ResizeCamera()
    {
        float ratioCanvasScale = GetRatioCanvasScale();
        float currentWidhtResized = 0.0f;
        // The starting values are the full viewport; the offsets stay at zero unless a left or
        // bottom panel is open.
        float newWidth = 1.0f - currentWidhtResized;

        float currentHeightResized = 0.0f;
        float newHeight = 1.0f - currentHeightResized;

        if (_TreeView != null && _TreeView.IsOpen)
        {
            // The tree view sits on the left, so its fraction moves the viewport's x origin as
            // well as reducing the width.
            currentWidhtResized = _TreeView.WidthWindow * ratioCanvasScale / Screen.width;
            newWidth = newWidth - currentWidhtResized;
        }

        if (_toolsMenuViewExternalViewer != null && _toolsMenuViewExternalViewer.IsOpen)
        {
            // The tools menu only reduces the width and leaves the origin alone, so the viewport
            // gives up space on the right side.
            newWidth = newWidth - _toolsMenuViewExternalViewer.WidthWindow * ratioCanvasScale / Screen.width;
        }

        if(_instanceBarViewExternalViewer != null && _instanceBarViewExternalViewer.IsOpen)
        {
            // The instant bar takes space at the bottom, so its fraction raises the y origin and
            // reduces the height.
            currentHeightResized = _instanceBarViewExternalViewer.HeightWindow * ratioCanvasScale / Screen.height;
            newHeight = newHeight - currentHeightResized;
        }

        Camera.main.rect = new Rect(currentWidhtResized, currentHeightResized, newWidth, newHeight);
    }
    /// <summary>
    /// Pixel width left for rendering after the open tree view window and tools menu are
    /// subtracted; the canvas ratio is not applied here.
    /// </summary>
    public float CalculCurrentWidthCameraRender()
    {
        float newWidth = Screen.width;
        newWidth = IsTreeViewNodeOpen() ? newWidth - GetTreeViewNodeRectWindow().width : newWidth;
        newWidth = IsToolMenuOpen() ? newWidth - ToolMenuWidthSize() : newWidth;
        
        return newWidth;
    }

    /// <summary>
    /// Pixel height after the instant bar, which counts as 1.5 times its window height (see
    /// InstantBarHeighthSize). Example: 1080 with a 100-high bar gives 930.
    /// </summary>
    public float CalculCurrentHeightCameraRender()
    {
        float newHeight = Screen.height;
        newHeight = IsInstantBarOpen() ? newHeight - InstantBarHeighthSize() : newHeight;
        newHeight = Mathf.RoundToInt(newHeight);
        return newHeight;
    }

    #endregion

    #region header

    /// <summary>
    /// Only creates the header; passing false, or calling again after it exists, does nothing.
    /// </summary>
    private void ShowHideHeader( bool show )
    {
        if (_header == null && show)
        {
            _header = Instantiate(_HeaderPrefab).GetComponent<HeaderViewExternalViewer>();
            // Runs right after each UI instantiation so the loading screen keeps drawing above the
            // newly added element.
            SetLoadingScreenShowingOverEverything();
            _header.Initialisation();
        }
    }

    public void ShowReturnButton( bool isShow)
    {
        _header?.ShowHideReturnButton(isShow);
    }

    public void LoadBackWelcomePageMobile()
    {
        ControlerExternalViewer.Instance.LoadBackWelcomePageMobile();
    }

    public void MoveReturnButtonWithTreeView()
    {
        _header?.MoveReturnButtonWithTreeView(_TreeView.IsOpen ? _TreeView.WidthWindow : 0f);
    }

    /// <summary>
    /// Fires the shared header-notification callback even when no header exists to display the
    /// text.
    /// </summary>
    public void SendNotification( string textnotif)
    {
        CommonCallbacks.HeaderNotificationSend();
        _header?.ShowNotification(textnotif);
    }

    public void ShowMobileWelcomePopup()
    {
        _mobileWelcomePopup = Instantiate(_mobileWelcomePopupPrefab).GetComponent<MobileWelcomePopupViewExternalViewer>();
    }

    public void DestroyMobileWelcomePopUp()
    {
        _mobileWelcomePopup?.DestroyGameObject();
    }

    /// <summary>
    /// Only the Canvas components are switched off and the GameObjects stay active, so
    /// EnableActiveCanvases can find and re-enable the same ones through their activeSelf checks.
    /// </summary>
    public void DisableActiveCanvases()
    {
        if(_canvasTransform != null && _canvasTransform.gameObject.activeSelf)
        {
            _canvasTransform.GetComponent<Canvas>().enabled = false;
        }
        if( _header != null && _header.gameObject.activeSelf)
        {
            _header.GetComponent<Canvas>().enabled = false;
        }
    }

    public void EnableActiveCanvases()
    {
        if( _canvasTransform != null && _canvasTransform.gameObject.activeSelf)
        {
            _canvasTransform.GetComponent<Canvas>().enabled = true;
        }
        if( _header != null && _header.gameObject.activeSelf)
        {
            _header.GetComponent<Canvas>().enabled = true;
        }
    }

    #endregion

    #region footerControls

    /// <summary>
    /// The save button colour is updated only when the flag actually changes, so repeated calls
    /// with the same value do not touch the menu.
    /// </summary>
    public void SetHasModificationCurrentPage(bool hasModification = true)
    {
        if(_hasCurrentPageModification != hasModification)
        {
            UpdateSettingMenuSaveButtonColor(hasModification);
        }
        _hasCurrentPageModification = hasModification;
    }

    public void SetHasModificationInstantBar()
    {
        _instanceBarViewExternalViewer?.SetCurrentPageAsModified();
    }

    /// <summary>
    /// The footer controls come from the header menu, so showing them when missing creates the
    /// header menu. Hiding them also resets the sandbox controls.
    /// </summary>
    private void ShowHideFooterControls(bool show)
    {
        if (_footerControls == null && show)
        {
            InstantiateHeaderMenu();
        }
        _footerControls?.gameObject.SetActive(show);
        if (!show)
        {
            _footerControls?.ResetControlSandbox();
        }
    }

    /// <summary>
    /// Assumes the footer controls exist; no null check is made.
    /// </summary>
    public void ForceToggleRulerToFalse()
    {
        _footerControls.OnClickCancelRuler();
    }

    public bool IsFooterControlsActive()
    {
        if (_footerControls == null) { return false; }
        return _footerControls.IsActive;
    }
    public void UpdateFooterRulerNbTexts()
    {
        // Passes -1 on to the footer control's counter update, the same value used by the
        // annotation counter below.
        _footerControls?.UpdateRulerNbTexts(-1);
    }

    public void UpdateFooterAnnotationNbTexts()
    {
        _footerControls?.UpdateAnnotationNbTexts(-1);
    }

    /// <summary>
    /// Enables annotation mode when it is off, then checks the mode again so the index is updated
    /// only if the click handler really switched it on.
    /// </summary>
    public void SelectAnnotationIndexForFooterAnnotation()
    {
        if (!_footerControls.IsAnnotationMode)
        {
            _footerControls.OnClickAnnotationButton(true);
        }

        if (_footerControls.IsAnnotationMode)
        {
            _footerControls?.UpdateSelectedAnnotationIndex();
        }
    }

    public void ResetFooterControl()
    {
        _footerControls?.ResetControlSandbox();
    }

    #endregion

    #region minimal menu

    /// <summary>
    /// Advanced mode only; the menu is created under the canvas and placed before the loading
    /// screen in sibling order, so the loading screen renders over it.
    /// </summary>
    private void InstantiateMinimalMenu()
    {
        if (_settingsMenuMinimal == null && My3DplayerManager.Instance.ExternalViewerAdvancedMode)
        {
            _settingsMenuMinimal = Instantiate(_SettingsMenuMinimalPrefab, _canvasTransform).GetComponent<SettingsMenuMinimalExternalView>();
            _settingsMenuMinimal.transform.SetSiblingIndex(_loadingScreenViewer.transform.GetSiblingIndex()-1);
            SetLoadingScreenShowingOverEverything();
            _settingsMenuMinimal.SetTranformpositionSettingMenuMinimal();
        }
    }

    /// <summary>
    /// Requires that the minimal menu was instantiated.
    /// </summary>
    public void DestroyMinimalMenuGameObject()
    {
        Destroy(_settingsMenuMinimal.gameObject);
    }

    public void ShowHideSettingsMenuMinimal(bool show)
    {
        _settingsMenuMinimal?.gameObject.SetActive(show);
        // The page selection panel is closed on every call, whether the menu is being shown or
        // hidden.
        _settingsMenuMinimal?.DisplayPageSelectionPanel(false);
    }

    public bool IsMinimalMenuActive()
    {
        if( _settingsMenuMinimal == null)
        {
            return false;
        }
        return _settingsMenuMinimal.gameObject.activeSelf;
    }

    public Vector2 GetMinimalMenuSize()
    {
        return _settingsMenuMinimal.gameObject.GetComponent<RectTransform>().sizeDelta;
    }

    /// <summary>
    /// Switches between the full settings menu and the compact one. With forceSubPanelChoose the
    /// given sub-panel opens; otherwise the menu's remembered sub-panel is reopened. _settingsMenu,
    /// _header and _footerControls must all exist, because they are dereferenced directly.
    /// </summary>
    public void SwitchBetweenGlobalMenuAndMinimalMenu(bool switchToGlobalSettingMenu, SettingsMenuExternalView.ExternalSettingPagePanel subPanelDefaultOpen = SettingsMenuExternalView.ExternalSettingPagePanel.None, bool forceSubPanelChoose = false)
    {
        if (switchToGlobalSettingMenu)
        {
            // When switching to the global menu, the minimal menu is made interactable and opaque
            // again before it is hidden.
            MinimalMenuInteractable(true);
            MinimalMenuOpacity(true);
            ShowHideSettingsMenu(true);
            ShowHideSettingsMenuMinimal(false);
            _settingsMenu.OnClickOpenWindow();
            // Example: with forceSubPanelChoose false, a subPanelDefaultOpen argument is ignored
            // and _externalSettingPagePanel decides which panel opens.
            _settingsMenu.ForceOpenSubPanel((forceSubPanelChoose ? subPanelDefaultOpen : _settingsMenu._externalSettingPagePanel), true);
            _header.MovePositionButtonHeader(false);
            _footerControls.MovePositionContainerToolTips(false);
            _footerControls.MovePositionRawImageGizmo(false);
            // Scrolls the page list to the controller's current page index once the window is
            // open.
            _settingsMenu.ForceScrollViewPageToCurentElement(ControlerExternalViewer.Instance.GetCurrentPageIndex(), false);
        }
        else
        {
            _settingsMenu.OnClickCloseWindow();

            // Before the global menu is hidden it is reset to the page management sub-panel, so it
            // reopens there unless a sub-panel is forced.
            _settingsMenu.ShowSubPanelGlobalSettings(SettingsMenuExternalView.ExternalSettingGlobalPanel.PagesManagements);
            ShowHideSettingsMenu(false);
            ShowHideSettingsMenuMinimal(true);
            _header.MovePositionButtonHeader(true);
            _header.ShowHidePlusButtonSettingMenuMenu(true);
            _footerControls.MovePositionContainerToolTips(true);
            _footerControls.MovePositionRawImageGizmo(true);
        }
    }
    public void MinimalMenuInteractable( bool isInteractable)
    {
        _settingsMenuMinimal?.RaycastReceiverUIHandler(isInteractable);
    }
    public bool IsMinimalMenuInteractable()
    {
        if (_settingsMenuMinimal == null)
        {
            return false;
        }
        return _settingsMenuMinimal.IsInteractable;
    }

    public void MinimalMenuOpacity(bool isOpaque)
    {
        _settingsMenuMinimal?.OpacityHandler(isOpaque);
    }

    /// <summary>
    /// Shows exactly one of the two menus, the minimal one when the argument is true.
    /// </summary>
    public void ShowHideMinimaMenuAndGlobalMenuSetting(bool isMinimalShow)
    {
        ShowHideSettingsMenuMinimal(isMinimalShow);
        ShowHideSettingsMenu(!isMinimalShow);
    }

    #endregion

    #region SettingMenu

    /// <summary>
    /// Created only in advanced mode and left inactive; it stays hidden until ShowHideSettingsMenu
    /// or the menu switch makes it visible.
    /// </summary>
    private void InstantiateSettingMenu()
    {
        if(_settingsMenu == null && My3DplayerManager.Instance.ExternalViewerAdvancedMode)
        {
            _settingsMenu = Instantiate(_SettingsMenuPrefab, _canvasTransform).GetComponent<SettingsMenuExternalView>();
            SetLoadingScreenShowingOverEverything();
            _settingsMenu.gameObject.SetActive(false);
        }
    }

    private void InstantiateToolsMenu()
    {
        if (_toolsMenuViewExternalViewer == null)
        {
            _toolsMenuViewExternalViewer = Instantiate(_toolsMenuExternalViewerPrefab, _canvasTransform).GetComponent<ToolsMenuViewExternalViewer>();
        }
    }

    public void ShowHideSettingsMenu(bool show)
    {
        _settingsMenu?.ShowHideSettingMenuGameObject(show);
    }

    /// <summary>
    /// Refreshes the instant bar, then the page, camera, ruler, position and annotation panels,
    /// each read again from the controller and its animation manager.
    /// </summary>
    public void UpdateAllSettingsPanels()
    {
        UpdateInstantBarPanel();

        UpdateSettingsMenuPagePanel();

        UpdateSettingsMenuCamerasPanel();

        UpdateSettingsMenuRulersPanel();

        UpdateSettingsMenuPositionsPanel();

        UpdateSettingsMenuAnnotationsPanel();
    }

    public void UpdateInstantBarPanel()
    {
        _instanceBarViewExternalViewer?.SetInstantList( ControlerExternalViewer.Instance.GetAllInstantThumbnailAndNames(), ControlerExternalViewer.Instance.GetCurrentPageIndex() );
    }


    public void UpdateSettingsMenuPagePanel()
    {
        // The minimal and full menus are filled with the same page names and current index, so
        // they always show the same selection.
        _settingsMenuMinimal?.SetPageMinimal(ControlerExternalViewer.Instance.GetAllPagesNames(),ControlerExternalViewer.Instance.GetCurrentPageIndex() );
        _settingsMenu?.SetPageList(ControlerExternalViewer.Instance.GetAllPagesNames(), ControlerExternalViewer.Instance.GetCurrentPageIndex());
    }

    public void UpdateSettingsMenuCamerasPanel()
    {
        // The camera index comes from the static ModelSceneCamera field, not from the controller.
        _settingsMenuMinimal?.SetCameraMinimal(ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage(), ModelSceneCamera.m_cameraPositionIndex);
        _settingsMenu?.SetCameras(ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage(), ModelSceneCamera.m_cameraPositionIndex);
    }

    public void UpdateSettingsMenuPositionsPanel()
    {
        _settingsMenu?.SetPositions( ControlerExternalViewer.Instance.AnimationManager.GetTransformSettersNameList());
    }

    /// <summary>
    /// The footer ruler counter is also refreshed, so the menu list and the footer count are
    /// updated together.
    /// </summary>
    public void UpdateSettingsMenuRulersPanel()
    {
        _settingsMenu?.SetRulers( ControlerExternalViewer.Instance.AnimationManager.GetRulersParametersFromAnimations());
        UpdateFooterRulerNbTexts();
    }

    public void UpdateSettingsMenuAnnotationsPanel()
    {
        _settingsMenu?.SetAnnotations( ControlerExternalViewer.Instance.AnimationManager.GetAnnotationsNameList());
        UpdateFooterAnnotationNbTexts();
    }

    /// <summary>
    /// When the settings menu is hidden, this goes through the full menu switch with a forced
    /// sub-panel; otherwise it only opens the sub-panel. Either way _settingsMenu must exist,
    /// because activeSelf is read before any null check.
    /// </summary>
    public void OpenSettingsMenuPageSubPanel( SettingsMenuExternalView.ExternalSettingPagePanel subpanel)
    {
        if (!_settingsMenu.gameObject.activeSelf)
        {
            SwitchBetweenGlobalMenuAndMinimalMenu(true, subpanel, true);
        }
        else
        {
            _settingsMenu?.ForceOpenSubPanel(subpanel, false);
        }      
    }

    public void OpenModuleSandboxMode( SandboxMode sandbox)
    {
        _footerControls?.ForceOpenModulePanel(sandbox);
    }

    public void CloseSettingsMenuSelectionPagePanel()
    {
        _settingsMenu?.ForceCloseSelectionPanel();
    }

    public void UpdateSettingMenuWithCurrentSelection()
    {
        _settingsMenu?.UpdateAllPanel();
    }

    public void UpdateSettingMenuSaveButtonColor(bool hasModification)
    {
        _settingsMenu?.UpdateSettingMenuSaveButtonColor(hasModification);
    }

    public void ForceSelectAnnotationIndex(int index)
    {
        _settingsMenu?.ForceSelectAnnotationIndex(index);
    }

    /// <summary>
    /// Returns -1 when no settings menu exists, as well as whatever the menu itself returns.
    /// </summary>
    public int GetSelectedAnnotationIndex()
    {
        if(_settingsMenu != null)
        {
            return _settingsMenu.GetSelectedAnnotationIndex();
        }
        return -1;
    }

    public bool SettingMenuIsOpen()
    {
        return _settingsMenu.gameObject.activeSelf;
    }

    public float SettingMenuWidthSize()
    {
        return _settingsMenu.WidthWindow;
    }

    public RectTransform GetSettingMenuRectransform()
    {
        return _settingsMenu.GetComponent<RectTransform>();
    }

    #endregion

    #region GlobalmethodForCheckModificationBeforeOpenSandboxMode

    /// <summary>
    /// Shows a warning popup whose message defaults to the save warning when no id is given, with
    /// Cancel and OK labels; the callback is handed to the popup and is not run here.
    /// </summary>
    private void AskUserValidationPopup(Callback callback, string messageId = null)
    {
        AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning",
            messageId == null ? "INTERNALM3PSYSAZA_SaveWarningPopUpExternal": messageId,
            callback,
            null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    /// <summary>
    /// The reset is passed as a delegate bound to the current footer controls instance, so the
    /// footer controls must exist when this is called.
    /// </summary>
    public void FooterControlsResetAnnotation()
    {
        AskUserValidationPopup(_footerControls.ResetAnnotation, "INTERNALM3PSYSAZA_ResetAnnotationWarningPopUpExternal");
    }

    public void FooterControlsResetRuler()
    {
        AskUserValidationPopup(_footerControls.ResetRuler, "INTERNALM3PSYSAZA_ResetRulerWarningPopUpExternal");
    }

    public void FooterControlsResetTransform()
    {
        AskUserValidationPopup(_footerControls.ResetTransform, "INTERNALM3PSYSAZA_ResetPositionWarningPopUpExternal");
    }
    #endregion

    #region screenShootThumbnail

    /// <summary>
    /// Asks the communicator whether "thumbnail.png" exists and hands the resulting texture to
    /// TakeFirstDefaultScreenShoot.
    /// </summary>
    private void CheckIfViewerHasThumbnail()
    {
        ResourcesManager.GltfCommunicator.IsViewerHasThumbnail("", "thumbnail.png", this.TakeFirstDefaultScreenShoot);
    }
    /// <summary>
    /// A texture that is already present is kept and nothing is captured. Only when none came back
    /// are the current thumbnail cleared and a screenshot sent to the converter server, after which
    /// the stored thumbnail is fetched into SetImageWithTexture.
    /// </summary>
    private void TakeFirstDefaultScreenShoot(Texture2D thumbnailTexture = null)
    {
        if(thumbnailTexture != null)
        {
            return;
        }
        SetCurrentThumbnail = thumbnailTexture;
        ControlerExternalViewer.Instance.TakeScreenShotForConverterServer((string result) =>
        {
            ResourcesManager.GltfCommunicator.GetThumbnail("", "thumbnail.png", SetImageWithTexture);
        }
        );
    }

    /// <summary>
    /// Same capture-then-fetch path as the first screenshot, but it first stores callback so the
    /// thumbnail setter calls it when the new texture arrives.
    /// </summary>
    public void TakeNewScreenShot(Callback callback)
    {
        // Assignment replaces any earlier callback; UnsubscribeCallbackUpdateThumbnail clears it.
        onThumbnailUpdatedCallback = callback;
        ControlerExternalViewer.Instance.TakeScreenShotForConverterServer((string result) =>
            {
                ResourcesManager.GltfCommunicator.GetThumbnail("", "thumbnail.png", SetImageWithTexture);
            }
        );
    }
    public void UnsubscribeCallbackUpdateThumbnail()
    {
        onThumbnailUpdatedCallback = null;
    }

    public void TakeScreenShotAndDownloadOnUserDisk()
    {
        ControlerExternalViewer.Instance.TakeScreenShotAndDownloadOnUserDisk();
    }

    /// <summary>
    /// Adds or removes a subscriber from the multicast changed callback; removing one that was
    /// never added leaves the list as it was.
    /// </summary>
    public void SubscribeCallbackOnThumbnailChanged(Callback<Texture2D> callback, bool subscribe)
    {
        if(subscribe)
        {
            onThumbnailChangedCallback += callback;
        }
        else
        {
            onThumbnailChangedCallback -= callback;
        }
    }

    /// <summary>
    /// Order of notification: assigning the texture fires the update callback before the sprite is
    /// rebuilt, and the changed callback runs last, once texture and sprite are both current.
    /// </summary>
    protected void SetImageWithTexture(Texture2D texture)
    {
        SetCurrentThumbnail = texture;
        SetCurrentThumbnailSprite = Utils.CreateSpriteFromTexture2D(texture);
        onThumbnailChangedCallback?.Invoke(texture);
    }
    #endregion

    /// <summary>
    /// Passes straight on to the settings menu, which must exist.
    /// </summary>
    public void CheckOpenPopUpModification(Callback callback, string messageId = null)
    {
        _settingsMenu.CheckOpenPopUpModification(callback, messageId);
    }

    #region ExitIsolationUi
    /// <summary>
    /// The button is created and wired once; on each show it is placed again relative to the tree
    /// view before being activated. Hiding when it was never created does nothing.
    /// </summary>
    public void ShowIsolationButton(bool show = true)
    {
        if (show)
        {
            if (_ExitIsolationUiInstanceRectTransfrom == null)
            {
                _ExitIsolationUiInstanceRectTransfrom = Instantiate(_ExitIsolationUiPrefab, _canvasTransform).GetComponent<RectTransform>();
                SetLoadingScreenShowingOverEverything();
                AddListenerButtonIsolation();
            }
            MoveExitIsolationButtonWithTreeView();
            _ExitIsolationUiInstanceRectTransfrom.gameObject.SetActive(true);
        }
        else
        {
            _ExitIsolationUiInstanceRectTransfrom?.gameObject.SetActive(false);
        }

    }
    /// <summary>
    /// Listeners are added only at creation, so the tree view reset is wired only if the tree view
    /// existed at that moment.
    /// </summary>
    private void AddListenerButtonIsolation()
    {
        _ExitIsolationUiInstanceRectTransfrom.gameObject.GetComponent<Button>().onClick.AddListener(ControlerExternalViewer.Instance.StopIsolation);

        if (_TreeView != null)
        {
            _ExitIsolationUiInstanceRectTransfrom.gameObject.GetComponent<Button>().onClick.AddListener(_TreeView.ResetInputFieldIsolation);
        }
    }

    /// <summary>
    /// Only x changes and y is kept. Example: tree view open at 300 wide with a 40-wide toggle and
    /// the 10 margin gives x = 350; closed gives 50; without a tree view it is 10.
    /// </summary>
    public void MoveExitIsolationButtonWithTreeView()
    {
        if( _ExitIsolationUiInstanceRectTransfrom != null)
        {
            Vector2 newPos = _ExitIsolationUiInstanceRectTransfrom.anchoredPosition;
            if (_TreeView != null)
            {
                newPos = _TreeView.IsOpen ? new Vector2(_TreeView.WidthWindow + _TreeView.WidthDeplierReplier + _margeBetweenUi, newPos.y) : new Vector2(_TreeView.WidthDeplierReplier + _margeBetweenUi, newPos.y);
            }
            else
            {
                newPos = new Vector2(_margeBetweenUi, newPos.y);
            }
            _ExitIsolationUiInstanceRectTransfrom.anchoredPosition = newPos;
        }

    }
    #endregion

    #region Transform
    /// <summary>
    /// Registers a move-done callback that records the gizmo targets into the current page's
    /// transform setters and marks the instant bar page modified, then starts the move module.
    /// </summary>
    public void SwitchToTransformMode()
    {
        SubscribeCallbackMoveDone(() => 
            {
                ControlerExternalViewer.Instance.AddOrUpdateGameobjectsInTransformSettersInCurrentPageFromGizmoTargets();
                this.SetHasModificationInstantBar();
            });
        ControlerExternalViewer.Instance.StartNewMoveComponentModule();
    }

    public void EnableGizmoMode()
    {
        EnableGizmoForCurrentSelectedComponents();
    }

    public void DisableGizmoMode()
    {
        DisableGizmo();
    }

    /// <summary>
    /// Undoes SwitchToTransformMode: gizmo off, callback removed, then the controller's move module
    /// stopped.
    /// </summary>
    public void StopTransformMode()
    {
        DisableGizmo();
        UnsubscribeCallbackMoveDone();
        ControlerExternalViewer.Instance.StopMoveComponentModule();
    }
    
    public void SwitchGlobalLocalTransform(bool local)
    {
        UpdateGizmoGlobalLocalTransform(local);
    }

    public bool IsTransformModeEnable()
    {
        return IsGizmoEnable();
    }

    /// <summary>
    /// The gizmo is enabled before targets are added; with an empty selection it stays enabled with
    /// no targets.
    /// </summary>
    protected void EnableGizmoForCurrentSelectedComponents()
    {
        EnableGizmo();
        List<Object3DElement> currentSelectedObj = AbstractControler.AbstractInstance.GetSelectionList();
        if (currentSelectedObj.Count > 0)
        {
            foreach (var component in currentSelectedObj)
            {
                AddTargetToGizmo(component.GetGameObject());
            }
        }
    }

    /// <summary>
    /// The first argument is true when the instant bar is absent or closed; the tree view state is
    /// read without a check, so the tree view must exist.
    /// </summary>
    public void UpdateGizmoPosition()
    {
        if (_instanceBarViewExternalViewer != null)
        {
            _footerControls?.MovePositionDownRawImageGizmo(!_instanceBarViewExternalViewer.IsOpen , _TreeView.IsOpen);
        }
        else
        {
            _footerControls?.MovePositionDownRawImageGizmo(true, _TreeView.IsOpen);
        }
    }
    #endregion

    #region headerMenu

    /// <summary>
    /// Created once under the canvas and moved to childCount - 2, just below the last child.
    /// Example: with 8 children the new menu goes from index 7 to 6, so the previous last child
    /// draws over it.
    /// </summary>
    private void InstantiateHeaderMenu()
    {
        if (_headerMenuExternalViewer == null)
        {
            _headerMenuExternalViewer = Instantiate(_HeaderMenuExternalViewerPrefab, _canvasTransform).GetComponent<HeaderMenuExternalViewer>();
            _headerMenuExternalViewer.transform.SetSiblingIndex(_headerMenuExternalViewer.transform.parent.childCount - 2);
            SetLoadingScreenShowingOverEverything();
            // This is the only place in this class that sets _footerControls, so footer calls
            // depend on the header menu having been created.
            _footerControls = _headerMenuExternalViewer.FooterControlsViewExternalViewerLinkToViewer;
        }
    }

    public void MovePositionContainerGuideWithTreeView()
    {
        // The guide container is positioned for the closed state (true) only when the tree view is
        // closed.
        _footerControls?.MovePositionContainerGuide(_TreeView.IsOpen ? false : true);
    }

    public void HeaderMenuInteractable(bool isInteractable)
    {
        _headerMenuExternalViewer.RaycastReceiverUIHandler(isInteractable);
    }

    public bool IsHeaderInteractable()
    {
        return _headerMenuExternalViewer.IsInteractable;
    }

    public void ShowHideHeaderMenu(bool isShow)
    {
    }

    public void ShowHidePanelTabWanted( int tab)
    {
    }
    #endregion

    #region groundStyling

    /// <summary>
    /// Created once, placed at the model's x/z centre just 0.01 below its lowest point, and left
    /// inactive. Example: limits x -1..3, y 0..2, z -2..2 give position (1, -0.01, 0).
    /// </summary>
    public void InstantiateFlatCylinderGround()
    {
        if(_flatCylinderGroundInstance == null)
        {
            _flatCylinderGroundInstance = Instantiate(_flatCylinderGroundPrefab);
            _flatCylinderGroundInstance.transform.position = new Vector3((ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointX() + ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointX()) / 2,
                ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointY() - .01f,
                (ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointZ() + ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointZ()) / 2);

            // The x and z scale both take the largest extent over all three axes, so the ground is
            // round even for a long model, while y keeps the prefab's own thickness. With the
            // example limits the extents are 4, 2 and 4, so x and z scale become 4.
            _flatCylinderGroundInstance.transform.localScale = new Vector3(Mathf.Max(new float[] { ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointX() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointX(),
            ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointY() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointY(),
            ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointZ() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointZ()}),
            _flatCylinderGroundInstance.transform.localScale.y,
            Mathf.Max(new float[] { ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointX() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointX(),
            ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointY() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointY(),
            ControlerExternalViewer.Instance.GetCurrentModelLimits().GetHighestPointZ() - ControlerExternalViewer.Instance.GetCurrentModelLimits().GetLowestPointZ()}));

            _flatCylinderGroundInstance.SetActive(false);
        }
        
    }

    /// <summary>
    /// Does nothing before InstantiateFlatCylinderGround has run.
    /// </summary>
    public void ShowHideFlatGroundCylinder(bool isShow)
    {
        if (_flatCylinderGroundInstance != null)
        {
            _flatCylinderGroundInstance.SetActive(isShow);
        }
    }

    /// <summary>
    /// Visibility is changed on the Renderer, not the GameObject, so the object keeps its active
    /// state; NoGround leaves the renderer as it was. The ground must already exist.
    /// </summary>
    public void SetMatCylinder( GroundStyling groundStyling)
    {
        switch (groundStyling)
        {
            case GroundStyling.GroundVisible:
                _flatCylinderGroundInstance.GetComponent<Renderer>().enabled = true;
                break;
            case GroundStyling.GroundInvisible:
                _flatCylinderGroundInstance.GetComponent<Renderer>().enabled = false;
                break;
            case GroundStyling.NoGround:

                break;
        }
    }

    #endregion

    #region render

    public void SwitchOrthoPerpective(bool perspective)
    {
        ControlerExternalViewer.Instance.SwitchOrthoPerpective(perspective);
    }
    public void RenderHandler(DisplayStyling displayStyling)
    {
        ControlerExternalViewer.Instance.RenderHandler(displayStyling);
    }

    /// <summary>
    /// Returns the manager's display styling only once the header menu exists, and RenderShadowOnly
    /// before that.
    /// </summary>
    public DisplayStyling GetCurrentDisplayStyling()
    {
        if( _headerMenuExternalViewer != null)
        {
            return My3DplayerManager.Instance.DisplayStyling;
        }
        return DisplayStyling.RenderShadowOnly;
    }

    /// <summary>
    /// With forceChange the active flag sets On or Off directly; without it the current state is
    /// flipped. Example: before the header menu exists the current state reads On, so a plain call
    /// asks for Off.
    /// </summary>
    public void ShadowHandler(bool forceChange = false, bool active = false)
    {
        ShadowStyling newShadowStyling;
        if (forceChange)
        {
            if(active)
                newShadowStyling = ShadowStyling.On;
            else
                newShadowStyling = ShadowStyling.Off;
        }
        else
        {
            newShadowStyling = GetCurrentShadowStyling() == ShadowStyling.On ? ShadowStyling.Off : ShadowStyling.On;
        }
        
        ControlerExternalViewer.Instance.ShadowHandler(newShadowStyling);
    }

    public ShadowStyling GetCurrentShadowStyling()
    {
        if( _headerMenuExternalViewer != null)
        {
            return _headerMenuExternalViewer.CurrentShadowStyling;
        }
        return ShadowStyling.On;
    }

    public void GroundHandler(GroundStyling groundStyling)
    {
        ControlerExternalViewer.Instance.GroundHandler(groundStyling);
    }

    /// <summary>
    /// Each getter falls back to a fixed default when the header menu is absent: NoGround here,
    /// ReflectionProbeNone for reflection probes.
    /// </summary>
    public GroundStyling GetCurrentGroundStyling()
    {
        if( _headerMenuExternalViewer != null)
        {
            return _headerMenuExternalViewer.CurrentGroundStyling;
        }
        return GroundStyling.NoGround;
    }

    /// <summary>
    /// The setters write into the header menu without checking, so it must exist.
    /// </summary>
    public void SetCurrentGroundStyling( GroundStyling setGroundStyling)
    {
        _headerMenuExternalViewer.CurrentGroundStyling = setGroundStyling;
    }

    public void ReflectionProbeHandler( ReflectionProbeStyling reflectionProbeStyling)
    {
        ControlerExternalViewer.Instance.ReflectionProbeHandler(reflectionProbeStyling);
    }

    public ReflectionProbeStyling GetCurrentReflectionProbeStyling()
    {
        if (_headerMenuExternalViewer != null)
        {
            return _headerMenuExternalViewer.CurrentReflectionProbeStyling;
        }
        return ReflectionProbeStyling.ReflectionProbeNone;
    }

    public void SetCurrentReflectionProbeStyling(ReflectionProbeStyling setReflectionProbeStyling)
    {
        _headerMenuExternalViewer.CurrentReflectionProbeStyling = setReflectionProbeStyling;
    }

    public void SetWiredRendererStyle()
    {
        ControlerExternalViewer.Instance.SetWiredRendererStyle();
    }

    public void SetConceptionRendererStyle()
    {
        ControlerExternalViewer.Instance.SetConceptionRendererStyle();
    }

    public void SetRealisticRendererStyle()
    {
        ControlerExternalViewer.Instance.SetRealisticRendererStyle();
    }

    #endregion

    #region Freenavigation

    public void ShowHideSliderFovPanelCamera()
    {
        _settingsMenu?.ShowHideSliderFovPanelCamera();
    }

    /// <summary>
    /// Only 0, 2, 4 and 8 are accepted; any other level is logged as an error and returns with no
    /// change to the controller or the frozen texture.
    /// </summary>
    public void ChangeAntiAliasingLevel(int level)
    {
        switch (level)
        {
            case 0: break;
            case 2: break;
            case 4: break;
            case 8: break;
            default:
                Debug.LogError("The level of anti-aliasing is not valid");
                return;
        }

        ControlerExternalViewer.Instance.ChangeAntiAliasingLevel(level);
        // Runs after the controller has applied the new level.
        AntiAliasingChangedFreezeTexture();
    }
    #endregion

    #region IconsColors
    public void BackgroundColorHasBeenChanged()
    {
        _headerMenuExternalViewer.ChangeIconsColor();
    }

    public void ToolbarColorSettingHasBeenChanged()
    {
        _headerMenuExternalViewer.ChangeIconsColor();
    }

    #endregion

    #region Advanced_Mode

    /// <summary>
    /// The advanced flag is set first because both instantiate methods create their menu only while
    /// it is true. An existing minimal menu is reactivated, while an existing settings menu stays
    /// hidden; all panels are then refreshed.
    /// </summary>
    public void ActiveAdvanceMode()
    {
        My3DplayerManager.Instance.ExternalViewerAdvancedMode = true;
        if (_settingsMenu == null)
        {
            InstantiateSettingMenu();
        }
        // Runs after the settings menu exists; the header must exist here.
        _header.SwitchAdvancedMode();

        if (_settingsMenuMinimal == null)
        {
            InstantiateMinimalMenu();
        }
        else
        {
            _settingsMenuMinimal.gameObject.SetActive(true);
        }
        UpdateAllSettingsPanels();
    }

    /// <summary>
    /// Clears the flag and hides both menus without destroying them, so a later ActiveAdvanceMode
    /// reuses the same instances.
    /// </summary>
    public void DeactiveAdvancedMode()
    {
        My3DplayerManager.Instance.ExternalViewerAdvancedMode = false;
        if (_settingsMenu != null)
        {
            _settingsMenu.gameObject.SetActive(false);
        }

        if(_settingsMenuMinimal != null)
        {
            _settingsMenuMinimal.gameObject.SetActive(false);
        }
        _header.SwitchAdvancedMode();
    }
    #endregion

    #region measure

    public void AddRulerFilter( RulerFilter rulerFilter)
    {
        ControlerExternalViewer.Instance.AddRulerFilter(rulerFilter);
    }

    public void RemoveRulerFilter( RulerFilter rulerFilter)
    {
        ControlerExternalViewer.Instance.RemoveRulerFilter(rulerFilter);
    }

    /// <summary>
    /// Dereferences the tools menu directly, as do most tools-menu methods below; only
    /// UpdateExplodedToolValueOnly checks for null.
    /// </summary>
    public void SendRulerResultsToRulerMenu( string results)
    {
        _toolsMenuViewExternalViewer.SendRulerResultsToRulerMenu(results);
    }

    public void ForceOpenToolsMenu( SandboxMode sandbox)
    {
        _toolsMenuViewExternalViewer.ForceOpenToolsMenu(sandbox);
    }

    public void ForceCloseToolsMenu()
    {
        _toolsMenuViewExternalViewer.ForceCloseToolsMenu();
    }

    public void ShowHidePlusButtonToolMenu( bool isShow)
    {
        _toolsMenuViewExternalViewer.SHowHidePlusButtonToolMenu( isShow );
    }

    public void OnForceCloseToolMenuHeader()
    {
        _headerMenuExternalViewer.OnForceCloseToolMenuHeader();
    }

    public void OnDisabledToolMenuHeader()
    {
        _headerMenuExternalViewer.OnDisabledToolMenuHeader();
    }

    public void OnEnabledToolMenuHeader()
    {
        _headerMenuExternalViewer.OnEnabledToolMenuHeader();
    }

    /// <summary>
    /// Reaches the footer controls through the header menu link rather than the cached
    /// _footerControls field.
    /// </summary>
    public void OnClosingToolsMenu()
    {
        _headerMenuExternalViewer.FooterControlsViewExternalViewerLinkToViewer.OnClickOnCloseParametersPanel();
    }

    public void OnUsedToolsChanged( HeaderMenuExternalViewer.ToolsEnum tool)
    {
        _headerMenuExternalViewer.OnUsedToolsChanged(tool);
    }

    public bool IsToolMenuOpen()
    {
        return _toolsMenuViewExternalViewer.IsOpen;
    }

    public float ToolMenuWidthSize()
    {
        return _toolsMenuViewExternalViewer.WidthWindow;
    }

    public void UpdateExplodedToolValueOnly(float valueSliderDistance, float valueSliderLevelImpact, string textLevelImpact)
    {
        _toolsMenuViewExternalViewer?.UpdateValueExplodedViewPanelWithoutNotify(valueSliderDistance, valueSliderLevelImpact, textLevelImpact);
    }

    public void UpdateValueCrossSectionPanelPart_1_WithoutNotify( int selectedPlan, bool isInvertedSection, float moveSection, float orientationX, float orientationY)
    {
        _toolsMenuViewExternalViewer.UpdateValueCrossSectionPanelPart_1_WithoutNotify(selectedPlan, isInvertedSection, moveSection, orientationX, orientationY);
    }

    public void UpdateValueCrossSectionPanelPart_2_WithoutNotify(int selectedPlan2, bool isInvertedSection2, float moveSection2, float orientationX2, float orientationY2)
    {
        _toolsMenuViewExternalViewer.UpdateValueCrossSectionPanelPart_2_WithoutNotify(selectedPlan2, isInvertedSection2, moveSection2, orientationX2, orientationY2);
    }

    /// <summary>
    /// Maps an index to a tool: 1 cross section, 2 exploded view, 3 ruler, 4 annotation, 5
    /// transform. 0 and any other value do nothing. For each tool the header toggle and footer
    /// button are set, and the tools menu is forced open only if it is closed.
    /// </summary>
    public void ForceOpenCorrespondingTabInToolMenu( int panelToOpen)
    {
        switch (panelToOpen)
        {
            case 0:
                break;
            case 1:
                _headerMenuExternalViewer.OnClickToolsToggle(1);
                _footerControls.OnClickCrossSectionButton(true);
                if (!_toolsMenuViewExternalViewer.IsOpen)
                {
                    ForceOpenToolsMenu(SandboxMode.CrossSection);
                }
                break;
            case 2:
                _headerMenuExternalViewer.OnClickToolsToggle(2);
                _footerControls.OnClickExplodedViewButton(true);
                if (!_toolsMenuViewExternalViewer.IsOpen)
                {
                    ForceOpenToolsMenu(SandboxMode.ExplodedView);
                }
                break;
            case 3:
                _headerMenuExternalViewer.OnClickToolsToggle(3);
                _footerControls.OnClickMeasureButton(true);
                if (!_toolsMenuViewExternalViewer.IsOpen)
                {
                    ForceOpenToolsMenu(SandboxMode.Ruler);
                }
                break;
            case 4:
                _headerMenuExternalViewer.OnClickToolsToggle(4);
                _footerControls.OnClickAnnotationButton(true);
                if (!_toolsMenuViewExternalViewer.IsOpen)
                {
                    ForceOpenToolsMenu(SandboxMode.Annotation);
                }
                break;
            case 5:
                _headerMenuExternalViewer.OnClickToolsToggle(5);
                _footerControls.OnClickTranformButton(true);
                if (!_toolsMenuViewExternalViewer.IsOpen)
                {
                    ForceOpenToolsMenu(SandboxMode.Transform);
                }
                break;
            
        }
    }

    public void ResetToggleMenu()
    {
        _headerMenuExternalViewer?.ResetToggMenuTools();
    }

    public void UnitOrDecimalsNumberHasChanged()
    {
        ControlerExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }
    #endregion

    #region InstanceBar

    /// <summary>
    /// No bar when there is at most one instant and the user is not logged in; otherwise it is
    /// created once and opened at once.
    /// </summary>
    private void InstantiateInstanceBar()
    {
        if(ControlerExternalViewer.Instance.GetAllInstantThumbnailAndNames().Count <=1 && !GlobalModelManager.Instance.IsUserLog())
        {
            return;
        }

        if (_instanceBarViewExternalViewer == null)
        {
            _instanceBarViewExternalViewer = Instantiate(_instanceBarExternalViewerPrefab, _canvasTransform).GetComponent<InstantBarViewExternalViewer>();
            _instanceBarViewExternalViewer.OnClickOpenWindow();
            SetLoadingScreenShowingOverEverything();
        }
    }

    public void ResetCrossSection()
    {
        _footerControls.OnClickOnResetCrossSection();
    }

    public bool IsGameObjectActifInstantBar()
    {
        return _instanceBarViewExternalViewer != null && _instanceBarViewExternalViewer.gameObject.activeSelf;
    }
    public bool IsInstantBarOpen()
    {
        if (_instanceBarViewExternalViewer == null)
            return false;
        return _instanceBarViewExternalViewer.IsOpen;
    }

    /// <summary>
    /// Reports 1.5 times the window height. Example: a 100-high window gives 150, which is
    /// subtracted in CalculCurrentHeightCameraRender.
    /// </summary>
    public float InstantBarHeighthSize()
    {
        return _instanceBarViewExternalViewer.HeightWindow + _instanceBarViewExternalViewer.HeightWindow * .5f;
    }
    #endregion

    #region Animation

    /// <summary>
    /// Created once under the canvas, like the other panels, with the loading screen kept on top.
    /// </summary>
    private void InstantiateAnimationPanel()
    {
       
        if (_animationPanelExternalViewer == null)
        {
            _animationPanelExternalViewer = Instantiate(_animationPanelExternalPrefab, _canvasTransform).GetComponent<AnimationPanelExternalViewer>();
            SetLoadingScreenShowingOverEverything();
        }
    }
    #endregion

    /// <summary>
    /// Updates the header menu's degraded-mode button only in the external viewer build, and only
    /// if the header menu exists.
    /// </summary>
    public void SetDegradedModeButton()
    {
        if(My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            _headerMenuExternalViewer?.SetDegradedModeButton();
        }
    }

    /// <summary>
    /// Both gizmo cross-section methods forward to the tools menu, which must exist.
    /// </summary>
    public float GetGizmoCrossSectionSizeHeight()
    {
        return _toolsMenuViewExternalViewer.GetGizmoCrossSectionSizeHeight();
    }
    public void ShowHideGizmoCrossSection(bool hideGizmoCrossSection)
    {
        _toolsMenuViewExternalViewer.ShowHideGizmoCrossSection(hideGizmoCrossSection);
    }
}
