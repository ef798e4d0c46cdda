/*
 * Creates the editor's UI panels on the canvas, lays out the main camera around them, and forwards
 * UI requests from elsewhere to those panels. In step editor mode Init builds a validate button,
 * property manager, step footer and screenshot panel. In other modes it builds the settings menu
 * and a model viewer footer. Both modes get the tree view, header and right-click popup. Many
 * methods dereference panel fields that exist in only one mode, so they must run only in that mode
 * and only after Init has run.
 */
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ViewEditor : AbstractView
{
    /// <summary>
    /// Cached singleton; filled on first read of Instance and never reset here.
    /// </summary>
    private static ViewEditor instance;
    /// <summary>
    /// Lazily finds the GameObject named "View" or creates it, takes its ViewEditor, and runs Init
    /// only when the cache is filled, so each cached instance is initialised once.
    /// </summary>
    public static ViewEditor Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject view = GameObject.Find("View");
                if (view == null)
                {
                    view = new GameObject("View");
                    instance = view.AddComponent<ViewEditor>();
                }
                else
                {
                    instance = view.GetComponent<ViewEditor>();
                }
                instance.Init();
            }

            return instance;
        }
    }

    /// <summary>
    /// Inspector-assigned prefabs; Init instantiates most of them under the canvas, and
    /// DisplayFlash instantiates the flash prefab on each call.
    /// </summary>
    [SerializeField]
    private GameObject _HeaderViewPrefab = null;
    [SerializeField]
    private GameObject _FooterViewPrefab = null;
    [SerializeField]
    private GameObject _PropertyManagerPrefab = null;
    [SerializeField]
    private GameObject _ValidateButtonEditorPrefab = null;
    [SerializeField]
    private GameObject _FlashEditorPrefab = null;
    [SerializeField]
    private GameObject _SettingsMenuModelViewerPrefab = null;
    [SerializeField]
    private GameObject _UIPrintScreenPanelEditorPrefab = null;

    /// <summary>
    /// Panel instances created by Init; which of them are set depends on the mode, and the rest
    /// stay null.
    /// </summary>
    private PropertyManagerViewEditor _PropertyManagerViewEditor;
    private StepFooterViewEditor _StepFooterViewEditor;
    private HeaderViewEditor _headerViewEditor;
    private ValidateButtonEditor _ValidateButtonEditor;
    private UIPrintScreenPanel _UIPrintScreenPanelEditor;
    private FooterModelViewerViewEditor _footerModelViewerViewEditor;
    private SettingsMenuViewEditor _settingsMenuModelViewerViewEditor;

    /// <summary>
    /// Remembers whether the property manager was open when the screenshot panel was shown, so
    /// closing the screenshot panel can reopen it.
    /// </summary>
    private bool _isPropertyManagerWasOpen;
    /// <summary>
    /// True while ShowHidePanelScreenShotEditor has the screenshot panel shown;
    /// UpdateScreenShotSettings refreshes the preview only then.
    /// </summary>
    private bool _isUIPrintScreenPanelWasOpen;
    private bool _isInsideAnnotation = false;
    public bool IsInsideAnnotation
    {
        get { return _isInsideAnnotation; }
    }
    /// <summary>
    /// Instantiation order here is also sibling order under the canvas, so later panels draw above
    /// earlier ones.
    /// </summary>
    public override void Init()
    {
        base.Init();
        // Step editor mode needs the property manager and step footer before
        // UpdateValidateButtonPosition reads them below.
        if (AbstractControler.IsStepEditorMode)
        {
            _ValidateButtonEditor = Instantiate(_ValidateButtonEditorPrefab, _canvasTransform).GetComponent<ValidateButtonEditor>();
            _PropertyManagerViewEditor = Instantiate(_PropertyManagerPrefab, _canvasTransform).GetComponent<PropertyManagerViewEditor>();
            _StepFooterViewEditor = Instantiate(_FooterViewPrefab, _canvasTransform).GetComponent<StepFooterViewEditor>();
            _UIPrintScreenPanelEditor = Instantiate(_UIPrintScreenPanelEditorPrefab, _canvasTransform).GetComponent<UIPrintScreenPanel>();
        }
        else
        {
            InstantiateRightClickPopup();
            _settingsMenuModelViewerViewEditor = Instantiate(_SettingsMenuModelViewerPrefab, _canvasTransform).GetComponent<SettingsMenuViewEditor>(); //settings before footer
            _footerModelViewerViewEditor = Instantiate(_FooterViewPrefab, _canvasTransform).GetComponent<FooterModelViewerViewEditor>(); //footer after settings
        }
        // The tree view and header are shared by both modes.
        InstantiateTreeView();
        _headerViewEditor = Instantiate(_HeaderViewPrefab, _canvasTransform).GetComponent<HeaderViewEditor>();
        // Positioning the validate button reads the property manager width and step footer height,
        // so it runs only after both exist; the button then starts hidden.
        if (AbstractControler.IsStepEditorMode)
        {
            UpdateValidateButtonPosition();
            HideValidateButton();
            InstantiateRightClickPopup();
        }
        // Both the tree view and the popup exist in both modes by now, so their setup can run
        // unconditionally.
        _TreeView.InitTreevView();
        _rightClickPopup.Init();
        // Resets the viewport to full screen before ResizeCamera carves out space for the panels.
        Camera.main.rect = new Rect(0, 0, 1, 1);
        InstantiateCommonPrefab();
        ResizeCamera();
    }

    /// <summary>
    /// Fills the tree from the loaded objects and sets up the header; the step footer is built only
    /// in step editor mode, where it exists.
    /// </summary>
    public void InitModel(Object3DList object3DList)
    {
        InitTreeView(object3DList);
        _headerViewEditor.InitHeader();
        if (AbstractControler.IsStepEditorMode)
        {
            InitStepFooter();
        }
    }

    /// <summary>
    /// Check if the mouse click is in an UI or on 3D object
    /// </summary>
    /// <returns>true if clicking on a 3D object</returns>
    public override bool Is3DClickable()
    {
        // Short-circuits left to right, so the cheaper UI checks skip the base test when the
        // pointer is over a panel or the popup is shown.
        return !IsInsideAnyWindow() && !IsPopupVisible() && !IsLock3DSelectionTab() && base.Is3DClickable();
    }

    /// <summary>
    /// Each mode checks only the panels it created, so null fields from the other mode are never
    /// touched.
    /// </summary>
    public override bool IsInsideAnyWindow()
    {
        if (AbstractControler.IsStepEditorMode)
        {
            return _headerViewEditor.IsInsideWindow
            || _PropertyManagerViewEditor.IsInsideWindow
            || _StepFooterViewEditor.IsInsideWindow
            || _TreeView.IsInsideWindow
            || _rightClickPopup.IsInPopUp()
            || IsMouseInsideMetaDataPopups()
            || base.IsInsideAnyWindow();
        }
        else
        {
            return _rightClickPopup.IsInPopUp()
            || _TreeView.IsInsideWindow
            || IsMouseInsideMetaDataPopups()
            || _headerViewEditor.IsInsideWindow
            || _settingsMenuModelViewerViewEditor.IsInsideWindow
            || base.IsInsideAnyWindow();
        }
    }

    public void InitInterfaceModel()
    {
        HideLoadingScreen();
    }

    /// <summary>
    /// Does nothing outside step editor mode.
    /// </summary>
    public void ResetView()
    {
        if (AbstractControler.IsStepEditorMode)
        {
            _PropertyManagerViewEditor.ResetGizmoAnimationPanel();
            _PropertyManagerViewEditor.ResetPropertyManager();
            HideValidateButton();
        }
    }

    /// <summary>
    /// Hides only the shared panels and the step editor panels; the settings menu and model viewer
    /// footer are left as they are.
    /// </summary>
    public void HideAll()
    {
        HideLoadingScreen();
        _TreeView.gameObject.SetActive(false);
        _headerViewEditor.gameObject.SetActive(false);
        if (AbstractControler.IsStepEditorMode)
        {
            _ValidateButtonEditor.gameObject.SetActive(false);
            _PropertyManagerViewEditor.gameObject.SetActive(false);
            _StepFooterViewEditor.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Computes the camera viewport in normalised screen units. coefCanvas converts canvas units to
    /// pixels. Example at 1920x1080 with coef 1: a 384 tree gives cursorx 0.2 and width 0.8. A 384
    /// property manager leaves width 0.6. A 108 footer gives cursory 0.1, and a 54 header leaves
    /// height 0.85. The result is Rect(0.2, 0.1, 0.6, 0.85).
    /// </summary>
    public override void ResizeCamera()
    {
        float coefCanvas = GetRatioCanvasScale();
        float cursorx = 0;
        float widthcam = 1f;
        float cursory = 0;
        float heightcam = 1f;
        if (_TreeView.IsOpen)
        {
            cursorx = (_TreeView.WidthWindow * coefCanvas) / Screen.width;
            widthcam -= cursorx;
        }
        if (AbstractControler.IsStepEditorMode)
        {
            // The property manager sits on the right, so it narrows the width without moving x.
            if (_PropertyManagerViewEditor.IsOpen)
            {
                widthcam -= (_PropertyManagerViewEditor.WidthWindow * coefCanvas) / Screen.width;
            }

            if (_StepFooterViewEditor.IsOpen)
            {
                cursory = (_StepFooterViewEditor.HeightWindow * coefCanvas) / Screen.height;
            }
        }
        // In model viewer mode the footer's HeightWindow is subtracted without checking IsOpen,
        // unlike GetFooterModelViewerHeightOnScreen.
        if (AbstractControler.IsModelViewerMode)
        {
            cursory = (_footerModelViewerViewEditor.HeightWindow * coefCanvas) / Screen.height;
        }

        heightcam -= cursory;
        // The header is at the top, so it shortens the height without moving y.
        heightcam -= (_headerViewEditor.HeightWindow * coefCanvas) / Screen.height;
        Camera.main.rect = new Rect(cursorx, cursory, widthcam, heightcam);
        UpdateScreenShotSettings();
    }

    public void ResizeAllWindows()
    {
        ResizePropertyManager();
        ResizeTreeView();
    }

    /// <summary>
    /// After the base handles the new screen ratio, the screenshot preview is refreshed for the new
    /// size.
    /// </summary>
    protected override void OnChangeRatioScreen()
    {
        base.OnChangeRatioScreen();
        UpdateScreenShotSettings();
    }

    public bool IsInsidePropertyManagerWindow()
    {
        return _PropertyManagerViewEditor.IsInsideWindow;
    }

    /// <summary>
    /// Raises the bottom edge of the property manager to the step footer's height, or to 0 when the
    /// footer is closed, and keeps the left offset.
    /// </summary>
    private void ResizePropertyManager()
    {
        _PropertyManagerViewEditor.gameObject.GetComponent<RectTransform>().offsetMin
                = new Vector2(_PropertyManagerViewEditor.gameObject.GetComponent<RectTransform>().offsetMin.x, GetStepFooterHeightOnScreen());
        // Only the animation panel is refreshed after the resize.
        if (_PropertyManagerViewEditor.CurrentPanelOpen == PropertyManagerViewEditor.Panel.Animation)
        {
            _PropertyManagerViewEditor.UpdateAnimationPanelUI();
        }
    }

    /// <summary>
    /// The mode test comes first, so the property manager is never read outside step editor mode.
    /// </summary>
    public bool IsAnimationPanelOpen()
    {
        return AbstractControler.IsStepEditorMode && _PropertyManagerViewEditor.IsInAnimationPanel();
    }
    public bool IsLock3DSelectionTab()
    {
        return AbstractControler.IsStepEditorMode && IsAnimationPanelOpen() && _PropertyManagerViewEditor.IsLock3DSelectionCurrentAnimationTab();
    }

    /// <summary>
    /// Opens the window only when it is closed, so OnClickOpenWindow is not called on a window that
    /// is already open.
    /// </summary>
    public void OpenPropertyManager()
    {
        if (!_PropertyManagerViewEditor.IsOpen)
        {
            _PropertyManagerViewEditor.OnClickOpenWindow();
        }
    }
    /// <summary>
    /// This and the following property manager forwarders rely on the property manager, which
    /// exists only in step editor mode.
    /// </summary>
    public void OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel panel)
    {
        _PropertyManagerViewEditor.OpenPanel(panel);
    }

    public bool HasAPropertyManagerPanelModifiedByUser()
    {
        return _PropertyManagerViewEditor.HasAPanelModifiedByUser();
    }

    public void PropertyManagerPlayEndAnimation()
    {
        _PropertyManagerViewEditor.PlayModeCheckEndAnimation();
    }

    public bool HasDescriptionPanelBeenUpdated()
    {
        return _PropertyManagerViewEditor.HasDescriptionPanelBeenUpdated();
    }

    public void ResetPropertyManagerPanel()
    {
        _PropertyManagerViewEditor.ResetModified();
    }

    public void UpdateAnimationPanelWithCurrentSelection()
    {
        _PropertyManagerViewEditor.UpdateAnimationPanelWithCurrentSelection();
    }

    public void UpdateAnimationPanelAnimationSelectedObject()
    {
        _PropertyManagerViewEditor.UpdateAnimationPanelAnimationSelectedObject();
    }

    public void UpdateCurrentPanel(bool forceUpdate = false)
    {
        _PropertyManagerViewEditor.UpdateCurrentPanel(forceUpdate);
    }

    public void UpdateMediaPanel()
    {
        _PropertyManagerViewEditor.UpdateMediaPanel();
    }

    public PropertyManagerViewEditor.Panel GetCurrentPanelOpen()
    {
        return _PropertyManagerViewEditor.CurrentPanelOpen;
    }

    public void SetAnimationPanelToModified()
    {
        _PropertyManagerViewEditor.AnimationPanel.PanelSetToModified();
    }

    public void ForceEndAnimation()
    {
        _PropertyManagerViewEditor.ForceCurrentGroupToEnd();
    }

    public void ResetPanelsCurrentIndex()
    {
        _PropertyManagerViewEditor.ResetPanelsCurrentIndex();
    }

    /// <summary>
    /// Shows the text as a notification in the header.
    /// </summary>
    public void SendNotification(string textnotif)
    {
        _headerViewEditor.ShowNotification(textnotif);
    }

    /// <summary>
    /// Lifts the bottom of the tree's scroll view above whichever footer the current mode uses, or
    /// to 0 when that footer is closed.
    /// </summary>
    public override void ResizeTreeView()
    {
        base.ResizeTreeView();
        if (AbstractControler.IsStepEditorMode)
        {
            _TreeView._ScrollView.GetComponent<RectTransform>().offsetMin = new Vector2(0, GetStepFooterHeightOnScreen());
        }
        else if(AbstractControler.IsModelViewerMode)
        {
            _TreeView._ScrollView.GetComponent<RectTransform>().offsetMin = new Vector2(0, GetFooterModelViewerHeightOnScreen());
        }
    }

    /// <summary>
    /// Shifts the step footer's unfold control by the tree width, or by 0 when the tree is closed.
    /// </summary>
    public void ResizeFooter()
    {
        if (AbstractControler.IsStepEditorMode)
        {
            _StepFooterViewEditor.MoveDeplierFooterWithTreeView(_TreeView.IsOpen ? _TreeView.WidthWindow : 0);
        }
    }

    public void InitStepFooter()
    {
        _StepFooterViewEditor.InitStepFooter();
    }

    public void OpenStepFooter()
    {
        if (!_StepFooterViewEditor.IsOpen)
        {
            _StepFooterViewEditor.OnClickOpenWindow();
        }
    }

    /// <summary>
    /// Rebuilds the step list before selecting id, so the selection applies to the rebuilt list.
    /// </summary>
    public void UpdateFooterStepsAndSetCurrentStep(int id)
    {
        _StepFooterViewEditor.InitStepFooter();
        _StepFooterViewEditor.ChangeCurrentStep(id);
    }

    /// <summary>
    /// Returns 0 when the footer is closed, so callers can add it directly as an offset.
    /// </summary>
    public float GetStepFooterHeightOnScreen()
    {
        return _StepFooterViewEditor.IsOpen ? _StepFooterViewEditor.HeightWindow : 0;
    }

    public float GetFooterModelViewerHeightOnScreen()
    {
        return _footerModelViewerViewEditor.IsOpen ? _footerModelViewerViewEditor.HeightWindow : 0;
    }

    public Rect GetHeaderRectWindow()
    {
        return _headerViewEditor.GetRectWindow();
    }

    public void ShowValidateButton()
    {
        _ValidateButtonEditor.ShowValidateButton();
    }

    public void HideValidateButton()
    {
        _ValidateButtonEditor.HideValidateButton();
    }

    /// <summary>
    /// Example: with a 300-wide property manager open and a 100-high footer open, the position is
    /// (-310, 110). With both closed it is (-10, 10).
    /// </summary>
    public void UpdateValidateButtonPosition()
    {
        float x = _PropertyManagerViewEditor.IsOpen ? -_PropertyManagerViewEditor.WidthWindow - 10 : -10;
        float y = GetStepFooterHeightOnScreen() + 10;
        _ValidateButtonEditor.UpdatePosition(new Vector2(x, y));
    }

    /// <summary>
    /// Keeps the flash 50 units clear of the open side panels and the footer, and directly below
    /// the header. Example: a 300 tree gives a left margin of 350. The parent is the object found
    /// by the name "Canvas", not _canvasTransform.
    /// </summary>
    public void DisplayFlash()
    {
        FlashViewEditor flashObject = Instantiate(_FlashEditorPrefab, GameObject.Find("Canvas").transform).GetComponent<FlashViewEditor>();
        float leftmargin = _TreeView.IsOpen ? _TreeView.WidthWindow + 50 : 50;
        float rightmargin = _PropertyManagerViewEditor.IsOpen ? _PropertyManagerViewEditor.WidthWindow + 50 : 50;
        float bottommargin = GetStepFooterHeightOnScreen() + 50;
        float topmargin = _headerViewEditor.HeightWindow;
        flashObject.Init(leftmargin, rightmargin, bottommargin, topmargin);
    }

    public void SetInsideAnnotation(bool inside = true)
    {
        _isInsideAnnotation = inside;
    }

    /// <summary>
    /// A right-button release within 10 pixels of _mousePos counts as a click. If the popup is
    /// visible and the pointer is outside it and it is not pinned, ShowPopupWindow() is called
    /// again. If the popup is hidden, it is shown only when the selection is non-empty.
    /// </summary>
    public override void UpdateClickPopup()
    {
        if (Input.GetMouseButtonUp(1) && Vector2.Distance(_mousePos, Input.mousePosition) < 10)
        {
            if (IsPopupVisible())
            {
                if (!IsInPopUp() && !IsPopupPingled())
                {
                    ShowPopupWindow();
                }
                return;
            }
            else if (AbstractControler.AbstractInstance.GetSelectionList().Count > 0)
            {
                ShowPopupWindow();
                return;
            }
        }

        // Releasing the left button outside a visible, unpinned popup hides it.
        if (Input.GetMouseButtonUp(0) && IsPopupVisible())
        {
            if (!IsPopupPingled() && !IsInPopUp())
            {
                ShowPopupWindow(false);
                return;
            }
        }

        // Dragging either button more than 10 pixels while outside an unpinned popup hides it. A
        // distance of exactly 10 neither counts as a click above nor as a drag here.
        if (IsPopupVisible() && !IsPopupPingled() && !IsInPopUp())
        {
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
            {
                if (Vector2.Distance(_mousePos, Input.mousePosition) > 10)
                {
                    ShowPopupWindow(false);
                }
            }
        }
    }

    /// <summary>
    /// Uses the settings menu, which exists only outside step editor mode; with the flag set, the
    /// Appearance tab is also shown.
    /// </summary>
    public void ChangeMaterialObjectSelection(ModelEditorMaterial mem, bool updateMaterialTabUI = false)
    {
        _settingsMenuModelViewerViewEditor.ChangeMaterialObjectSelection(mem);
        if(updateMaterialTabUI)
        {
            _settingsMenuModelViewerViewEditor.ShowSelectionPanel(SettingsMenuViewEditor.SelectionSettingsPanel.Appearance);
        }
    }

    public void UpdateSettingMenuWithCurrentSelection()
    {
        _settingsMenuModelViewerViewEditor.UpdatePanelsWithCurrentSelection();
    }

    /// <summary>
    /// The null-conditional calls tolerate a panel that this mode did not create. The editor
    /// preview is refreshed only while the screenshot panel is open.
    /// </summary>
    private void UpdateScreenShotSettings()
    {
        if (AbstractControler.IsModelViewerMode) 
        {
            _settingsMenuModelViewerViewEditor?.UpdateScreenShotWithScreenSize();
        }
        else if(AbstractControler.IsEditorMode && _isUIPrintScreenPanelWasOpen)
        {
            _UIPrintScreenPanelEditor?.InitScreenShotPreview();
        }
    }
    /// <summary>
    /// These three settings menu switches show the Global, Selection or no main panel; None closes
    /// the menu.
    /// </summary>
    public void OpenGlobalPanelSettingsMenu()
    {
        _settingsMenuModelViewerViewEditor.ShowMainPanel(SettingsMenuViewEditor.MainSettingsPanel.Global);
    }

    public void OpenSelectionPanelSettingsMenu()
    {
        _settingsMenuModelViewerViewEditor.ShowMainPanel(SettingsMenuViewEditor.MainSettingsPanel.Selection);
    }

    public void CloseSettingsMenu()
    {
        _settingsMenuModelViewerViewEditor.ShowMainPanel(SettingsMenuViewEditor.MainSettingsPanel.None);
    }
    /// <summary>
    /// With hide false, toggles the screenshot panel. Opening it records the property manager's
    /// state and closes the property manager. Closing it reopens the property manager if it was
    /// open before. With hide true, the panel is closed only if it was shown through this method,
    /// and the property manager is not reopened.
    /// </summary>
    public void ShowHidePanelScreenShotEditor(bool hide = false)
    {
        if (!hide)
        {
            bool isScreenShotModePanelOpen = _UIPrintScreenPanelEditor.gameObject.activeSelf;
            if (isScreenShotModePanelOpen == false)
            {
                _isPropertyManagerWasOpen = _PropertyManagerViewEditor.IsOpen;
                if (_isPropertyManagerWasOpen)
                {
                    _PropertyManagerViewEditor.OnClickCloseWindow();
                }
            }
            else
            {
                if (_isPropertyManagerWasOpen)
                {
                    _isPropertyManagerWasOpen = false;
                    _PropertyManagerViewEditor.OnClickOpenWindow();
                }
            }
            _UIPrintScreenPanelEditor.gameObject.SetActive(!isScreenShotModePanelOpen);
            _isUIPrintScreenPanelWasOpen = !isScreenShotModePanelOpen;
        }
        else
        {
            if(_isUIPrintScreenPanelWasOpen)
            {
                _UIPrintScreenPanelEditor.gameObject.SetActive(!hide);
                _isUIPrintScreenPanelWasOpen = false;
            }
        }
    }
}
