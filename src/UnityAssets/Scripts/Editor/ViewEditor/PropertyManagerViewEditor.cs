/*
 * Drives a side window that shows one of three panels (animation, description, media) for the
 * scene's current POI, held by ModelEditor. OpenPanel switches which panel is active and updates
 * the toggles. UpdateCurrentPanel then rebuilds that panel only when it reports it has not yet
 * loaded the current POI index, or when the rebuild is forced. Modified flags from the three
 * panels, plus a camera flag set here, feed HasAPanelModifiedByUser, and ResetModified clears all
 * of them. Most animation queries and commands are forwarded to the animation panel, and several
 * act only in step editor mode while that panel is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class PropertyManagerViewEditor : AbstractWindowView
{
    [SerializeField]
    private GameObject _deplierFooter;
    [SerializeField]
    private GameObject _replierFooter;
    [SerializeField]
    public AnimationPanelViewEditor _AnimationPanel;
    [SerializeField]
    private DescriptionPanelViewEditor _DescriptionPanel;
    [SerializeField]
    private MediaPanelViewEditor _MediaPanel;
    [SerializeField]
    private Button _ButtonPositionCamera;
    [SerializeField]
    private Toggle _ToggleAnimation;
    [SerializeField]
    private Toggle _ToggleDescription;
    [SerializeField]
    private Toggle _ToggleMedia;

    /// <summary>
    /// Panel opened from Start; if it is set to None, OpenPanel returns early and the three panel
    /// objects keep whatever active state the scene gave them.
    /// </summary>
    [SerializeField]
    private Panel _defaultPanel = Panel.Description;
    /// <summary>
    /// Starts as None so the first OpenPanel call from Start is not swallowed by the same-panel
    /// early return.
    /// </summary>
    private Panel _currentPanelOpen = Panel.None;
    private bool _isCameraModified;
    private ColorBlock _defaultBlock;

    public Panel CurrentPanelOpen { get => _currentPanelOpen; }
    public AnimationPanelViewEditor AnimationPanel { get => _AnimationPanel; }

    /// <summary>
    /// The numeric values match the int passed to OnClickOpenPanel: 0 opens Animation, 1
    /// Description, 2 Media.
    /// </summary>
    public enum Panel
    {
        Animation = 0,
        Description = 1,
        Media = 2,
        None = 3
    }

    /// <summary>
    /// Order matters: the camera button's default colors and the animation panel references are set
    /// up before OpenPanel triggers the first panel refresh.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Init();
        InitCameraButtonColor();
        _AnimationPanel.InitReference();
        OpenPanel(_defaultPanel);
        SetCameraButtonColor();
    }

    /// <summary>
    /// Opening shifts the window 400 units left and swaps the footers. The camera is resized and
    /// the validate button repositioned only after the move.
    /// </summary>
    public override void OnClickOpenWindow()
    {
        base.OnClickOpenWindow();
        _deplierFooter.SetActive(false);
        _replierFooter.SetActive(true);
        this.GetComponent<RectTransform>().localPosition -= new Vector3(400, 0, 0);
        ViewEditor.Instance.ResizeCamera();
        ViewEditor.Instance.UpdateValidateButtonPosition();
        ViewEditor.Instance.ShowHidePanelScreenShotEditor(true);
    }
    /// <summary>
    /// Reverses the 400-unit shift of OnClickOpenWindow, so the window returns to its start only
    /// when open and close calls alternate.
    /// </summary>
    public override void OnClickCloseWindow()
    {
        base.OnClickCloseWindow();
        _deplierFooter.SetActive(true);
        _replierFooter.SetActive(false);
        this.GetComponent<RectTransform>().localPosition += new Vector3(400, 0, 0);
        ViewEditor.Instance.ResizeCamera();
        ViewEditor.Instance.UpdateValidateButtonPosition();
    }

    /// <summary>
    /// Clears every modified flag, then forces a rebuild even if the open panel already has the
    /// current POI loaded.
    /// </summary>
    public void ResetPropertyManager()
    {
        ResetModified();
        UpdateCurrentPanel(true);
    }
    #region camera
    /// <summary>
    /// Captures the button's ColorBlock, a struct copy, so it can be reapplied later.
    /// </summary>
    private void InitCameraButtonColor()
    {
        _defaultBlock = _ButtonPositionCamera.colors;
    }
    private void SetCameraButtonColor()
    {
        if (CameraManager.Instance.HasCameraPosition())
        {
            _ButtonPositionCamera.colors = _defaultBlock;
        }
        else
        {
            ColorBlock colorBlock = _defaultBlock;
            _ButtonPositionCamera.colors = colorBlock;
        }
    }
    /// <summary>
    /// Saves the camera position and sets _isCameraModified, which alone makes
    /// HasAPanelModifiedByUser true in step editor mode.
    /// </summary>
    public void OnClickPoisitionCameraButton()
    {
        ControlerEditor.Instance.SaveCurrentCamPos();
        _isCameraModified = true;
        ViewEditor.Instance.DisplayFlash();
        ViewEditor.Instance.ShowValidateButton();
        SetCameraButtonColor();
    }
    #endregion camera
    #region modification
    public void ResetModified()
    {
        _AnimationPanel.ResetPanelModified();
        _DescriptionPanel.ResetPanelModified();
        _MediaPanel.ResetPanelModified();
        _isCameraModified = false;
    }
    #endregion modification
    #region navigation
    public void ResetPanelsCurrentIndex()
    {
        _AnimationPanel.ResetCurrentPoiLoaded();
        _DescriptionPanel.ResetCurrentPoiLoaded();
        _MediaPanel.ResetCurrentPoiLoaded();
    }

    /// <summary>
    /// The int is cast without a range check, so a value above 3 leaves every panel inactive and
    /// GetCurrentPanel returns null.
    /// </summary>
    public void OnClickOpenPanel(int indexPanel)
    {
        OpenPanel((Panel)indexPanel);
    }
    public void OpenPanel(Panel panel)
    {
        // Reopening the panel that is already open does nothing, not even a refresh; use
        // UpdateCurrentPanel(true) for that.
        if (_currentPanelOpen == panel)
            return;
        // OnExitPanel runs only when leaving Animation for another panel, and before
        // _currentPanelOpen changes.
        if (panel != Panel.Animation && _currentPanelOpen == Panel.Animation)
            _AnimationPanel.OnExitPanel();

        _currentPanelOpen = panel;

        // At most one panel object stays active; None deactivates all three.
        _AnimationPanel.gameObject.SetActive(panel == Panel.Animation);
        _DescriptionPanel.gameObject.SetActive(panel == Panel.Description);
        _MediaPanel.gameObject.SetActive(panel == Panel.Media);

        UpdateToggle();
        UpdateCurrentPanel();
    }
    /// <summary>
    /// Returns null for None or any value outside the enum, which makes UpdateCurrentPanel return
    /// without doing anything.
    /// </summary>
    private AbstractPanelViewEditor GetCurrentPanel()
    {
        switch (_currentPanelOpen)
        {
            case Panel.Animation:
                return _AnimationPanel;
            case Panel.Description:
                return _DescriptionPanel;
            case Panel.Media:
                return _MediaPanel;
        }

        return null;
    }
    #endregion navigation
    #region updateUIPanels
    /// <summary>
    /// Bails out when there is no scene, no current POI or no open panel.
    /// </summary>
    public void UpdateCurrentPanel(bool forceUpdate = false)
    {
        if (ModelEditor.Instance.Scene == null || ModelEditor.Instance.Scene.CurrentPOI == null || GetCurrentPanel() == null)
            return;

        // IsPOILoadedAndSetIt is evaluated on every call before forceUpdate is checked. A false
        // result (new POI) or a forced call rebuilds the open panel and refreshes the camera
        // button.
        if (!GetCurrentPanel().IsPOILoadedAndSetIt(ModelEditor.Instance.Scene.GetCurrentPOIindex()) || forceUpdate)
        {
            switch (_currentPanelOpen)
            {
                case Panel.Animation:
                    UpdateAnimationPanelUI();
                    break;
                case Panel.Description:
                    UpdateDescriptionPanel();
                    break;
                case Panel.Media:
                    UpdateMediaPanel();
                    break;
            }
            SetCameraButtonColor();
        }
        else
        {
            // When the panel already holds this POI, only the animation panel does any work: it
            // refreshes its current group.
            if (_currentPanelOpen == Panel.Animation)
            {
                _AnimationPanel.UpdateUIAndAnimationsForCurrentGroup();
            }
        }
    }
    private void UpdateToggle()
    {
        _ToggleAnimation.Set(_currentPanelOpen == Panel.Animation, false);
        _ToggleDescription.Set(_currentPanelOpen == Panel.Description, false);
        _ToggleMedia.Set(_currentPanelOpen == Panel.Media, false);
    }
    #region updateAnimationPanelUIe
    /// <summary>
    /// Outside step editor mode this returns false even if flags are still set.
    /// </summary>
    public bool HasAPanelModifiedByUser()
    {
        return AbstractControler.IsStepEditorMode && (_AnimationPanel.IsPanelModified || _DescriptionPanel.IsPanelModified || _MediaPanel.IsPanelModified || _isCameraModified);
    }
    public bool IsInAnimationPanel()
    {
        return AbstractControler.IsStepEditorMode && _currentPanelOpen == Panel.Animation;
    }
    public AnimationType GetCurrentAnimationTab()
    {
        return _AnimationPanel.CurrentMode;
    }
    public bool IsLock3DSelectionCurrentAnimationTab()
    {
        return _AnimationPanel.IsCurrentTabLockSelectionEnable;
    }
    public void PlayModeCheckEndAnimation()
    {
        if (AbstractControler.IsStepEditorMode && _currentPanelOpen == Panel.Animation)
        {
            _AnimationPanel.CheckEndAnimation();
        }
    }
    public void ForceCurrentGroupToEnd()
    {
        _AnimationPanel.SetCurrentGroupToEnd();
    }
    public void UpdateAnimationPanelWithCurrentSelection()
    {
        if (AbstractControler.IsStepEditorMode && _currentPanelOpen == Panel.Animation)
        {
            _AnimationPanel.UpdateSelectionToAnimationButtons();
        }
    }
    public void UpdateAnimationPanelAnimationSelectedObject()
    {
        if (AbstractControler.IsStepEditorMode && _currentPanelOpen == Panel.Animation)
        {
            _AnimationPanel.UpdateAnimationsStep(ControlerEditor.Instance.AnimationSelectedObjects);
            _AnimationPanel.UpdateSelectionToAnimationButtons();
        }
    }
    /// <summary>
    /// The animation is stopped and a virtual selected object is created before SelectedObjects is
    /// read for the step setup. Metadata popups are removed last.
    /// </summary>
    public void UpdateAnimationPanelUI()
    {
        ModelEditor.Instance.StopAnimation();
        ControlerEditor.Instance.CreateVirtualSelectedObject();
        _AnimationPanel.SetAnimsStep(ControlerEditor.Instance.SelectedObjects, ControlerEditor.Instance.GetCurrentEditorAnimationInfo());
        _AnimationPanel.UpdateUIAndAnimationsForCurrentGroup();
        ViewEditor.Instance.DestroyAllMetadataPopups();
    }
    public void ResetGizmoAnimationPanel()
    {
        _AnimationPanel.ResetGizmo(false);
    }
    #endregion updateAnimationPanelUIe
    #region updateDescriptionPanelUI
    private void UpdateDescriptionPanel()
    {
        // Repeats the guard of UpdateCurrentPanel, so this method can be called on its own.
        if (ModelEditor.Instance.Scene != null && ModelEditor.Instance.Scene.CurrentPOI != null)
        {
            _DescriptionPanel.UpdateTitleAndDescription(ModelEditor.Instance.Scene.CurrentPOI._name, ModelEditor.Instance.Scene.CurrentPOI._complementaryInformation);
        }
    }
    public bool HasDescriptionPanelBeenUpdated()
    {
        return _DescriptionPanel.IsPanelModified;
    }
    #endregion updateDescriptionPanelUI
    #region updateMediaPanelUI
    /// <summary>
    /// Public entry point with the same null guard, so the media list can be refreshed without
    /// going through UpdateCurrentPanel.
    /// </summary>
    public void UpdateMediaPanel()
    {
        if (ModelEditor.Instance.Scene != null && ModelEditor.Instance.Scene.CurrentPOI != null)
        {
            _MediaPanel.UpdateMediaList(ModelEditor.Instance.Scene.CurrentPOI._medias);
        }
    }
    #endregion updateMediaPanelUI
    #endregion  updateUIPanels
}
