/*
 * Drives the full settings menu of the external viewer. It keeps three independent selections: a
 * toggled global panel, a page panel with one active tab, and a toggled selection sub-panel. Every
 * public entry point changes one of these enums and then calls the matching Update method, which
 * shows or hides the child panels from that enum. Changing the page panel also switches the
 * viewer's sandbox mode, camera side view and tab strip. The selection section follows the
 * controller's current selection, and it shares the black cover object with the print-screen
 * panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuExternalView : AbstractWindowView
{
    [Header("ExternalViewer parameter")]

    #region Global Panel

    [Header("Global Setting")]
    [SerializeField] GameObject _globalSettingContainer;

    [Header("Children Global Setting")]
    [SerializeField] private UIPageManagementPanelExternalViewer _pageManagementPanel;
    [SerializeField] protected UIPrintScreenExternalViewerPanel _printScreenPanel;
    #endregion

    #region page setting
    [Space(3)]

    [Header("Page Setting")]
    [SerializeField] GameObject _pageSettingContainer;
    LayoutElement _pageSettingContainerLayoutElement;
    RectTransform _pageSettingContainerRectTransform;

    [Header("Children Page Setting")]

    [SerializeField] private UIInformationsPanelExternalViewer _informationPanel;
    [SerializeField] private UICamerasPanelExternalViewer _cameraPanel;
    [SerializeField] private UIPositionManagementPanelExternalViewer _positionManagementgPanel;
    [SerializeField] private UIMesureManagementPanelExternalViewer _mesureManagementgPanel;
    [SerializeField] private UIAnnotationManagementPanelExternalViewer _annotationManagementgPanel;
    [SerializeField] protected UILightPanel _lightPanel;
    [SerializeField] protected UITransformPanel _transformPanel;
    [Header("Tab Button")]
    [SerializeField] GameObject _cameraTab;
    [SerializeField] GameObject _positionManagementgTab;
    [SerializeField] GameObject _mesureManagementgTab;
    [SerializeField] GameObject _annotationManagementgTab;
    [SerializeField] GameObject _lightTab;
    [SerializeField] GameObject _environmentTab;
    [SerializeField] GameObject _transformTab;

    [Header("Tool Tips Button")]
    [SerializeField] GameObject _cameraToolTips;
    [SerializeField] GameObject _transformToolTips;
    [SerializeField] GameObject _lightToolTips;
    [SerializeField] GameObject _environmentToolTips;
    [SerializeField] GameObject _positionToolTips;
    [SerializeField] GameObject _mesureToolTips;
    [SerializeField] GameObject _annotationToolTips;

    #endregion
    #region selection change
    [Space(3)]

    [Header("Selection Change")]

    [SerializeField] GameObject _selectionContainer;

    [Header("Children Selection Change")]

    [SerializeField] UISelectionPanel _selectionPanel;
    [SerializeField] UIColorPanel _colorPanel;
    [SerializeField] private Button _apperanceHeader;

    #endregion

    [SerializeField] GameObject _blackScreenCoverSettingMenu;


    #region Enum to expose


    public enum ExternalSettingGlobalPanel
    {
        None,
        PagesManagements,
        PrintScreenPanel
    }

    public enum ExternalSettingPagePanel
    {
        None,
        Cameras,
        Transform,
        Light,
        Environment,
        PositionsManagements,
        MesuresManagements,
        Annotation
    }

    public enum ExternalSelectionChangePanel
    {
        None,
        Appearance
    }

    #endregion
    #region fields
    /// <summary>
    /// Starts on Cameras, so the first UpdateAllPanel from Start opens the camera panel and its
    /// tab.
    /// </summary>
    public ExternalSettingPagePanel _externalSettingPagePanel = ExternalSettingPagePanel.Cameras;
    /// <summary>
    /// Remembers whether the information panel is open, so that each UpdateSubPanelSettingPage call
    /// restores the panel to the state set by ShowSubPanelSettingInformation.
    /// </summary>
    bool _informationExternalSettingPagePanelIsOpen = true;

    public ExternalSettingGlobalPanel _externalSettingGlobalPanel;
    public ExternalSelectionChangePanel _externalSelectionChangePanel;
    #endregion

    #region awake and overide functions
    /// <summary>
    /// Caches the container's components in Awake, before Start or any caller reaches
    /// UpdateSizeParentSettingPagePanel, which reads _pageSettingContainerRectTransform.
    /// </summary>
    private void Awake()
    {
        _pageSettingContainerLayoutElement = _pageSettingContainer.GetComponent<LayoutElement>();
        _pageSettingContainerRectTransform = _pageSettingContainer.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Refreshes all panels from the default enum values before the base Init runs.
    /// </summary>
    protected override void Start()
    {
        UpdateAllPanel();
        Init();
    }
    #endregion

    #region genreal ui update

    /// <summary>
    /// Global runs before selection, so when both touch _blackScreenCoverSettingMenu the selection
    /// state decides whether it stays visible.
    /// </summary>
    public void UpdateAllPanel()
    {
        UpdateSubPanelSettingGlobal();
        UpdateSubPanelSettingPage();
        UpdateSelectionPanel();
    }

    /// <summary>
    /// Resizes the main camera after the base class opens or closes the window, so the viewport
    /// follows the new menu layout.
    /// </summary>
    public override void OnClickOpenWindow()
    {
        base.OnClickOpenWindow();
        AbstractView.AbstractInstance.ResizeCamera();
    }
    public override void OnClickCloseWindow()
    {
        base.OnClickCloseWindow();
        AbstractView.AbstractInstance.ResizeCamera();
    }

    public void ShowHideSettingMenuGameObject(bool isShow)
    {
        gameObject.SetActive(isShow);
    }
    /// <summary>
    /// The page management panel is shown whatever the state. The print-screen panel and the black
    /// cover appear together only while PrintScreenPanel is selected.
    /// </summary>
    void UpdateSubPanelSettingGlobal()
    {
        _pageManagementPanel.gameObject.SetActive(true);
        _printScreenPanel.gameObject.SetActive(_externalSettingGlobalPanel == ExternalSettingGlobalPanel.PrintScreenPanel);
        _blackScreenCoverSettingMenu.SetActive(_externalSettingGlobalPanel == ExternalSettingGlobalPanel.PrintScreenPanel);
    }

    /// <summary>
    /// Activates only the child panel matching _externalSettingPagePanel. It then syncs the tabs
    /// and tooltips and applies the per-panel viewer mode. Environment and None have no child panel
    /// of their own, so for those every listed panel except information is hidden.
    /// </summary>
    void UpdateSubPanelSettingPage()
    {

        _informationPanel.gameObject.SetActive(_informationExternalSettingPagePanelIsOpen);
        _cameraPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Cameras);
        _positionManagementgPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.PositionsManagements);
        _mesureManagementgPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.MesuresManagements);
        _annotationManagementgPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Annotation);
        _lightPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Light);
        _transformPanel.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Transform);
        ShowHideTab();
        TooltipShowHide();
        switch (_externalSettingPagePanel)
        {
            case ExternalSettingPagePanel.Cameras:
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.None);
                // Scrolls the camera list to the current camera index only when the current page
                // has at least one camera position.
                if (ControlerExternalViewer.Instance.GetCameraPositionsNbInCurrentPage() > 0)
                {
                    ForceScrollViewCameraToCurentElement(ModelSceneCamera.m_cameraPositionIndex, true);
                }
                break;
            case ExternalSettingPagePanel.Light:
                // Light, Environment and Transform switch to the model viewer side view with
                // sandbox off. Positions, Mesures and Annotation each open their own sandbox mode
                // instead.
                CameraManager.Instance.SideView("modelViewerView");
                _lightPanel.SetPanel(ControlerExternalViewer.Instance.GetModelLightInCurrentPage());
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.None);
                break;
            case ExternalSettingPagePanel.Environment:
                CameraManager.Instance.SideView("modelViewerView");
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.None);
                break;
            case ExternalSettingPagePanel.Transform:
                CameraManager.Instance.SideView("modelViewerView");
                _transformPanel.InitPanel();
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.None);
                ViewExternalViewer.Instance.ShowHidePanelTabWanted(2);
                break;
            case ExternalSettingPagePanel.PositionsManagements:
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.Transform);
                ViewExternalViewer.Instance.ShowHidePanelTabWanted(2);
                break;
            case ExternalSettingPagePanel.MesuresManagements:
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.Ruler);
                ViewExternalViewer.Instance.ShowHidePanelTabWanted(2);
                break;
            case ExternalSettingPagePanel.Annotation:
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.Annotation);
                ViewExternalViewer.Instance.ShowHidePanelTabWanted(2);
                break;
            case ExternalSettingPagePanel.None:
                ViewExternalViewer.Instance.OpenModuleSandboxMode(SandboxMode.None);
                break;
            // An enum value outside the declared ones lands here and changes no sandbox mode.
            default:
                break;
        }
    }

    void UpdateSubPanelSelectionChange()
    {
        _colorPanel.gameObject.SetActive(_externalSelectionChangePanel == ExternalSelectionChangePanel.Appearance);
    }
    /// <summary>
    /// Runs OnExitTransformPanel only when leaving Transform for a different panel. Reopening
    /// Transform therefore does not exit it, which differs from ShowSubPanelPageSetting.
    /// </summary>
    public void ForceOpenSubPanel(ExternalSettingPagePanel externalSubPanelSetting, bool forceOpenPage = false)
    {
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Transform && externalSubPanelSetting != ExternalSettingPagePanel.Transform)
        {
            _transformPanel.OnExitTransformPanel();
        }
        _externalSettingPagePanel = externalSubPanelSetting;
        UpdateSubPanelSettingPage();
    }
    public void UpdateSettingMenuSaveButtonColor(bool hasModification)
    {
        _informationPanel.ChangeColorButtonSave(hasModification);
    }

    /// <summary>
    /// Toggles the selection: picking the already open panel sets None. For example, choosing
    /// PrintScreenPanel twice opens it and then closes it, together with the black cover.
    /// </summary>
    public void ShowSubPanelGlobalSettings(ExternalSettingGlobalPanel subPanel)
    {
        _externalSettingGlobalPanel = _externalSettingGlobalPanel == subPanel ? ExternalSettingGlobalPanel.None : subPanel;
        UpdateSubPanelSettingGlobal();
    }

    /// <summary>
    /// Calls OnExitTransformPanel whenever Transform is current, even when Transform is chosen
    /// again, before switching and refreshing.
    /// </summary>
    public void ShowSubPanelPageSetting(ExternalSettingPagePanel subPanel)
    {
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Transform)
        {
            _transformPanel.OnExitTransformPanel();
        }
        _externalSettingPagePanel = subPanel;
        UpdateSubPanelSettingPage();
    }

    /// <summary>
    /// Toggles the same way as the global panel. Choosing Appearance while it is open sets None and
    /// hides the color panel.
    /// </summary>
    public void ShowSubPanelSelection(ExternalSelectionChangePanel subPanel)
    {
        _externalSelectionChangePanel = _externalSelectionChangePanel == subPanel ? ExternalSelectionChangePanel.None : subPanel;
        UpdateSubPanelSelectionChange();
    }

    /// <summary>
    /// Iterating a Transform enumerates its direct children. The container's own RectTransform is
    /// found first, so this loop walks the container's direct children. Each active child is set to
    /// its LayoutElement preferred height, and the container height becomes their sum. For example,
    /// two active children with preferred heights 120 and 80 give a container height of 200. Each
    /// active child must carry a LayoutElement.
    /// </summary>
    public void UpdateSizeParentSettingPagePanel()
    {
        float newVSize = 0;
        foreach (RectTransform Rtransform in _pageSettingContainer.GetComponentInChildren<RectTransform>())
        {
            if (Rtransform.gameObject.activeSelf)
            {
                newVSize += Rtransform.GetComponent<LayoutElement>().preferredHeight;
                Rtransform.sizeDelta = new Vector2(Rtransform.rect.width, Rtransform.GetComponent<LayoutElement>().preferredHeight);
            }
        }
        _pageSettingContainerRectTransform.sizeDelta = new Vector2(_pageSettingContainerRectTransform.rect.width, newVSize);
    }

    /// <summary>
    /// Each tab object is active only when its panel is the current page panel, so exactly one tab
    /// shows, or none for None.
    /// </summary>
    void ShowHideTab()
    {
        _cameraTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Cameras);
        _positionManagementgTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.PositionsManagements);
        _mesureManagementgTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.MesuresManagements);
        _annotationManagementgTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Annotation);
        _lightTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Light);
        _environmentTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Environment);
        _transformTab.gameObject.SetActive(_externalSettingPagePanel == ExternalSettingPagePanel.Transform);
    }

    /// <summary>
    /// For each tab, showOnlyWhenToggleDisable is true only when that tab is the current one, and
    /// that tooltip is force-hidden right away. This keeps a tooltip from staying on screen over
    /// the tab that was just selected.
    /// </summary>
    void TooltipShowHide()
    {
        _cameraToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.Cameras;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Cameras)
        {
            _cameraToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _positionToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.PositionsManagements;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.PositionsManagements)
        {
            _positionToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _mesureToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.MesuresManagements;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.MesuresManagements)
        {
            _mesureToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _annotationToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.Annotation;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Annotation)
        {
            _annotationToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _lightToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.Light;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Light)
        {
            _lightToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _environmentToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.Environment;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Environment)
        {
            _environmentToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        _transformToolTips.GetComponent<ShowHideUIOnMouseOver>().showOnlyWhenToggleDisable = _externalSettingPagePanel == ExternalSettingPagePanel.Transform;
        if (_externalSettingPagePanel == ExternalSettingPagePanel.Transform)
        {
            _transformToolTips.GetComponent<ShowHideUIOnMouseOver>().ForceToHideToolTip();
        }
        
        
    }

    #endregion

    #region CallBacks
    public void OnClickOnResetAnnotation()
    {
        ViewExternalViewer.Instance.FooterControlsResetAnnotation();
    }
    public void OnClickOnResetTransform()
    {
        ViewExternalViewer.Instance.FooterControlsResetTransform();
    }
    public void OnClickOnResetRuler()
    {
        ViewExternalViewer.Instance.FooterControlsResetRuler();
    }
    /// <summary>
    /// The int overloads cast the index straight to the enum without a range check. For the global
    /// panel 0 is None, 1 is PagesManagements and 2 is PrintScreenPanel.
    /// </summary>
    public void ShowSubPanelGlobalSetting(int indexPanel)
    {
        ShowSubPanelGlobalSettings((ExternalSettingGlobalPanel)indexPanel);
    }

    /// <summary>
    /// Index order follows ExternalSettingPagePanel: 1 is Cameras, 2 is Transform, 3 is Light, and
    /// so on up to 7 for Annotation.
    /// </summary>
    public void ShowSubPanelPageSetting(int indexPanel)
    {
        ShowSubPanelPageSetting((ExternalSettingPagePanel)indexPanel);
    }




    /// <summary>
    /// Flips the information panel and stores the resulting state, so later page panel switches
    /// keep it open or closed.
    /// </summary>
    public void ShowSubPanelSettingInformation()
    {

        _informationPanel.gameObject.SetActive(!_informationPanel.gameObject.activeSelf);
        _informationExternalSettingPagePanelIsOpen = _informationPanel.gameObject.activeSelf;
    }

    public void ShowSubPanelSelection(int indexPanel)
    {
        ShowSubPanelSelection((ExternalSelectionChangePanel)indexPanel);
    }

    public void OnClickSwitchGlobalToMinimalPanel()
    {
        ViewExternalViewer.Instance.SwitchBetweenGlobalMenuAndMinimalMenu(false, ExternalSettingPagePanel.None, false);
    }

    #endregion
    public void ShowChangeSelectionPanel()
    {
        _selectionPanel.gameObject.SetActive(!_selectionPanel.gameObject.activeSelf);
    }
    public void OnclickCloseSelectionPanel()
    {
        CommonCallbacks.HighlightForceChangeState(true);
        ForceCloseSelectionPanel();
    }
    /// <summary>
    /// The page name is written only when the list is non-empty and the selected index is below the
    /// count. For example, with 3 pages, an index of 3 updates the list but leaves the name field
    /// unchanged.
    /// </summary>
    public void SetPageList(List<string> pages, int currentPageSelected)
    {
        _pageManagementPanel.SetPageList(pages, currentPageSelected);
        if(pages.Count > 0 && currentPageSelected < pages.Count)
        {
            _informationPanel.SetTextInputFieldNamePage(pages[currentPageSelected]);
        }
    }

    public void SetCameras(int nbCamera, int indexCameraSelected)
    {
        _cameraPanel.SetCameras(nbCamera, indexCameraSelected);
        // The FOV slider is enabled only when the main camera is not orthographic.
        _cameraPanel.SetSliderFov(CameraManager.Instance.GetMainCameraComponentCamera().fieldOfView, !CameraManager.Instance.GetMainCameraComponentCamera().orthographic);
    }

    public void ShowHideSliderFovPanelCamera()
    {
        _cameraPanel.HandleSliderState(!CameraManager.Instance.GetMainCameraComponentCamera().orthographic);
    }

    public void SetPositions(List<string> positionsName)
    {
        _positionManagementgPanel.SetPositions(positionsName);
    }

    public void SetRulers(List<RulerParameters> rulers)
    {
        _mesureManagementgPanel.SetRulers(rulers);
    }

    public void CheckAndSetHasScreenShot()
    {
        _printScreenPanel.CheckHasScreenShot();
    }

    public void SetAnnotations(List<List<string>> annotations)
    {
        _annotationManagementgPanel.SetAnnotations(annotations);
    }
    public void ForceSelectAnnotationIndex(int index)
    {
        _annotationManagementgPanel.ForceSelectAnnotationIndex(index);
    }
    public int GetSelectedAnnotationIndex()
    {
        return _annotationManagementgPanel.AnnotationSelected;
    }




    #region Selection Panel
    /// <summary>
    /// With a non-empty selection it shows the selection panel and the black cover, and it fills
    /// the title and appearance data. With no selection it resets the sub-panel to None and hides
    /// the container, the color panel and the cover.
    /// </summary>
    public void UpdateSelectionPanel()
    {

        if (AbstractControler.AbstractInstance.SelectedObjects != null && AbstractControler.AbstractInstance.SelectedObjects.GetSelections().Count > 0)
        {
            // The first time the container is shown, this branch selects Appearance and calls
            // itself once. The container is active by then, so the second pass skips this branch
            // and fills the panel. Because ShowSubPanelSelection toggles, this opens Appearance
            // only when the state was not already Appearance.
            if (!_selectionContainer.activeSelf)
            {
                _selectionContainer.SetActive(true);

                ShowSubPanelSelection(ExternalSelectionChangePanel.Appearance);
                UpdateSubPanelSelectionChange();
                UpdateSelectionPanel();
                return;
            }
            _selectionPanel.gameObject.SetActive(true);
            _blackScreenCoverSettingMenu.SetActive(true);

            string name = AbstractControler.AbstractInstance.SelectedObjects.GetRecursiveName();
            string shortName = AbstractControler.AbstractInstance.SelectedObjects.GetName();
            // A recursive name containing "/" uses the selected object's own name, for example
            // "Root/Wheel" gives the short name. Otherwise the assembly name is shown.
            _selectionPanel.SetTitleSelection(name.Contains("/") ? shortName : AbstractModel.AssemblyName);
            _selectionPanel.UpdateDeleteButton();

            // Textured Collada objects get no appearance editing. The color panel is hidden, the
            // header is disabled, and the method returns before the color panel is filled.
            if (AbstractControler.AbstractInstance.SelectedObjects.IsColladaTextured())
            {
                _colorPanel.gameObject.SetActive(false);
                _apperanceHeader.interactable = false;
                return;
            }

            _apperanceHeader.interactable = true;
            _colorPanel.gameObject.SetActive(_externalSelectionChangePanel == ExternalSelectionChangePanel.Appearance);

            if (_externalSelectionChangePanel == ExternalSelectionChangePanel.Appearance)
            {
                // Reads the selection as Object3DElementEditor. The cast throws if the selection
                // is another type. The reinitialize button is shown according to IsMaterialed.
                _colorPanel.SetPanel(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects));
                _colorPanel.ShowHideRenitializeButton(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).IsMaterialed());
            }

        }
        else
        {
            _externalSelectionChangePanel = ExternalSelectionChangePanel.None;
            _selectionContainer.SetActive(false);
            _colorPanel.gameObject.SetActive(false);
            _blackScreenCoverSettingMenu.SetActive(false);
        }
    }
    /// <summary>
    /// Resets the sub-panel to None along with hiding the container. The next selection therefore
    /// goes through the first-show branch and opens Appearance again.
    /// </summary>
    public void ForceCloseSelectionPanel()
    {
        _selectionContainer.SetActive(false);
        _externalSelectionChangePanel = ExternalSelectionChangePanel.None;
        _blackScreenCoverSettingMenu.SetActive(false);
    }


    #endregion
    public void ForceScrollViewPageToCurentElement(int index, bool isTempNeed = false)
    {
        _pageManagementPanel.ForceScrollToCurentElement(index, isTempNeed);

    }

    private void ForceScrollViewCameraToCurentElement(int index, bool isTempNeed = false)
    {
        _cameraPanel.ForceScrollToCurentElement(index, isTempNeed);

    }

    public void CheckOpenPopUpModification(Callback callback, string messageId = null)
    {
        _pageManagementPanel.CheckOpenPopUpModification(callback, messageId);
    }
}
