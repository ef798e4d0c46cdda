/*
 * Drives the options popup of the 3D player: Awake copies current settings from the
 * My3DplayerManager singleton into private fields, then shows or hides sections according to the
 * active mode (editor, preview, model viewer, external viewer) and fills the lists and toggles.
 * Some controls (edges, performance, anti-aliasing toggle, auto demo, language, definition,
 * decimals, unit, contextual help) write to the manager or controllers at once. Others, mostly in
 * external viewer mode, only change the staged fields until ApplyParameters pushes them to the
 * manager and views. Validate and Cancel both go through CloseWindow, which runs the base close
 * and destroys the popup. Messenger listeners and the reset callback are added in Awake and
 * removed in OnDestroy under the same conditions.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPopupView : AbstractWindowView
{
    /// <summary>
    /// Values start at 1 and match the ints that the panel buttons pass to the OnClick...Button
    /// handlers, which cast them straight to this enum; an int outside 1..6 matches no member, so
    /// SwitchPanel hides all six panels.
    /// </summary>
    private enum PanelToDisplay
    {
        User = 1,
        Display = 2,
        Control = 3,
        Personalisation = 4,
        Help = 5,
        Reset = 6
    }

    /// <summary>
    /// Last panel shown by SwitchPanel, which keeps this field in step on every call.
    /// </summary>
    private PanelToDisplay _currentPanelToDisplay;
    /// <summary>
    /// Starts from Screen.fullScreen in Awake and is flipped on each OnClickOnFullScreen call.
    /// </summary>
    private bool _isFullscreen;
    [Header("Toggles")]
    [SerializeField] private Toggle _performanceToggle;
    [SerializeField] private Toggle _showEdgeToggle;
    [SerializeField] private Toggle _autoDemoToggle;
    [SerializeField] private Toggle _fullScreenToggle;
    [SerializeField] private Toggle _contextualHelpToggle;
    [SerializeField] private Toggle _antiAliasingToggle;
    [SerializeField] private Toggle _displayViewerManagementPanelToggle;

    /// <summary>
    /// Staged anti-aliasing sample count; InitAntiAliasingDropDown has labels only for 0, 2, 4 and
    /// 8, and ApplyParameters skips the value -1.
    /// </summary>
    private int _antiAliasingLevel;
    [Header("TextMeshPro")]
    [SerializeField] private TextMeshProUGUI _antiAliasingTMP;
    [SerializeField] private TextMeshProUGUI _toolbarColorTMP;
    [SerializeField] private TextMeshProUGUI _shortcutsText;
    [SerializeField] private TextMeshProUGUI _unitMeasureTMP;
    /// <summary>
    /// Upper bound for ruler decimals; InitOrUpdateDecimals disables the plus button when the
    /// stored count equals it.
    /// </summary>
    private int _maxDecimalNumber = 5;

    [Header("Others")]
    [SerializeField] private GameObject _playerPanel;
    [SerializeField] private GameObject _optionPanel;
    [SerializeField] private GameObject _line;
    [SerializeField] private GenericListView _lengthGenericListView;
    [SerializeField] private GenericListView _languagesList;
    [SerializeField] private GameObject _playerOneLanguageOnly;
    [SerializeField] private GameObject _demoModeButton;
    [SerializeField] private GameObject _titleAutoDemo;
    [SerializeField] private GenericListView _definitionsList;
    [SerializeField] private GameObject _generalSettingsTitle;
    [SerializeField] private GameObject _playerSettingsTitle;
    [SerializeField] private GameObject _autoDemo;
    [SerializeField] private GameObject _parentFilterOption;
    [SerializeField] private TMP_InputField _filterOptionInputField;
    [SerializeField] private GameObject _parentUserName;
    [SerializeField] private TMP_InputField _userNameInputField;
    [SerializeField] private GameObject _refreshButtonGameObject;

    [Header("Decimals")]
    [SerializeField] private Button _minusDecimalButton;
    [SerializeField] private Button _plusDecimalButton;
    [SerializeField] private TMP_InputField _decimalsTMP;

    [Header("Highlight Color")]
    [SerializeField] private Image _hightlightColorOpenPanelButton;
    [SerializeField] private GameObject _highlightColorPickerPanel;
    [SerializeField] private UIColorPanel _uiColorPanel;
    private Color _currentHighlightColor;

    [SerializeField] private Button _wiredPresetButtonDropDown;
    [SerializeField] private UILightPanel _UILightPanel;

    #region Parameters to export from options popup
    [SerializeField] private ColorPickerEnvironment _colorPickerEnvironment;
    [SerializeField] private CameraAndManipulationControlsView _cameraAndManipulation;
    /// <summary>
    /// Staged toolbar color index: 0 automatic, 1 black, 2 white per InitToolbarColorDropDown;
    /// ApplyParameters skips -1.
    /// </summary>
    private int _toolbarColor;
    private string _userName;
    private string _filtersTreeView;
    /// <summary>
    /// Staged highlight color as an HTML hex string such as "#4896CD", built by
    /// OnClickValidateHighlightColor and written to the manager only by ApplyParameters.
    /// </summary>
    private string _highlightColor;
    /// <summary>
    /// Staged advanced-mode flag; ApplyParameters and ResetAllParameters turn the external viewer's
    /// advanced mode on or off from it.
    /// </summary>
    private bool _displayViewerSettings;

    private My3DplayerManager.CameraControlTypes _cameraControleType;
    private bool _isReverseZoom;
    private bool _isZoomOnCenter;
    private float _translationSpeed;
    private float _rotationSpeed;
    private float _zoomSpeed;
    private bool _fixedLight;
    private float _lightIntensity;
    private float _lightHorizontalOrientation;
    private float _lightVerticalOrientation;
    private float _lightHUE;
    private float _lightSaturation;
    private float _lightBrightness;
    #endregion

    /// <summary>
    /// Inspector switch that ConditionalHide uses to show the six panel references below; Awake
    /// also opens the Display panel only when it is set in external viewer mode.
    /// </summary>
    [SerializeField] private bool _isNeedvariableForSeetingPopUp;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _panelUser;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _paneDisplay;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _panelControl;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _panelPersonalisazion;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _panelHelp;
    [ConditionalHide("_isNeedvariableForSeetingPopUp", true)]
    [SerializeField] private GameObject _panelResetParameters;

    [Header("Content to hide regarding build platform")]
    [SerializeField] private List<GameObject> _contentToHideInMobile;

    [SerializeField] private Image _updateThumbnailImage;

    #region Callback and Awake stuff
    /// <summary>
    /// Takes the snapshot of manager values first, because the Init* methods called later
    /// (anti-aliasing, toolbar color, user name, filter) read these fields rather than the manager.
    /// </summary>
    void Awake()
    {
        _antiAliasingLevel = My3DplayerManager.Instance.AntiAliasingLevel;
        _toolbarColor = My3DplayerManager.Instance.ToolbarColor;
        _userName = My3DplayerManager.Instance.UserName;
        _filtersTreeView = My3DplayerManager.Instance.FilterTreeView;
        _highlightColor = My3DplayerManager.Instance.HightlightColor;
        _displayViewerSettings = My3DplayerManager.Instance.ExternalViewerAdvancedMode;

        _cameraControleType = My3DplayerManager.Instance.CameraControlType;
        _isReverseZoom = My3DplayerManager.Instance.IsReverseZoom;
        _isZoomOnCenter = My3DplayerManager.Instance.IsZoomOnCenter;
        _translationSpeed = My3DplayerManager.Instance.TranslationSpeed;
        _rotationSpeed = My3DplayerManager.Instance.RotationSpeed;
        _zoomSpeed = My3DplayerManager.Instance.ZoomSpeed;
        _isFullscreen = Screen.fullScreen;
        // Keeps the edge toggle in step when edges are shown or hidden elsewhere; OnDestroy
        // removes the same delegate.
        Messenger.AddListener<bool>("_ON_SHOW_HIDE_EDGE_", UpdateEdgeCheckbox);

        // Each section is shown only in its mode: performance in editor, auto demo and demo
        // controls in preview, user name in external viewer.
        _performanceToggle.transform.parent.gameObject.SetActive(AbstractControler.IsEditorMode);
        _autoDemoToggle.transform.parent.gameObject.SetActive(AbstractControler.IsPreviewMode);
        _demoModeButton.SetActive(AbstractControler.IsPreviewMode);
        _titleAutoDemo.SetActive(AbstractControler.IsPreviewMode);
        _parentUserName.SetActive(AbstractControler.IsExternalViewerMode);

        if (AbstractControler.IsEditorMode)
        {
            // Registered only in editor mode; OnDestroy checks the same condition before removing
            // it.
            Messenger.AddListener("_ON_CHANGE_QUALITY_SETTING_", UpdateQualitySettingButtonCheckbox);
        }

        InitToggle();

        if (AbstractControler.IsModelViewerMode)
        {
            _playerPanel.SetActive(false);
            _line.SetActive(false);
        }

        // Language, length unit and decimal controls are built only outside the external viewer;
        // that mode gets user name, anti-aliasing, toolbar color and thumbnail instead.
        if (!AbstractControler.IsExternalViewerMode)
        {
            InitLanguageList();
            InitLengthList();
            InitOrUpdateDecimals();
        }

        if (AbstractControler.IsExternalViewerMode)
        {
            _generalSettingsTitle.SetActive(false);
            _playerSettingsTitle.SetActive(false);
            _autoDemo.SetActive(false);

            _languagesList.transform.parent.gameObject.SetActive(false);
            _playerOneLanguageOnly.SetActive(false);

            InitUserName();
            InitAntiAliasingDropDown();
            InitToolbarColorDropDown();
            InitThumbnail();
            // The wired renderer preset needs model edges, so its button is disabled when the
            // model has none.
            _wiredPresetButtonDropDown.interactable = AbstractControler.AbstractInstance.HasModelEdges;
        }

        DisplayShortcutsForCurrentMode();
        // Registered so the shortcut text is rebuilt in the new language whenever the language
        // changes.
        InternalLangManager.Instance.AddLanguageChangeDelegate(DisplayShortcutsForCurrentMode);

        InitDefinitionList();
        // Puts the "#name#" default into the filter field when the stored filter is null or empty.
        CheckInputField();
        // The button swatch takes the manager's stored highlight color; the result of the parse is
        // not checked.
        ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColor, out _currentHighlightColor);
        _hightlightColorOpenPanelButton.color = _currentHighlightColor;

        if (AbstractControler.IsExternalViewerMode && _isNeedvariableForSeetingPopUp)
        {
            SwitchPanel(PanelToDisplay.Display);
            _currentPanelToDisplay = PanelToDisplay.Display;
        }

        // Registers the reset callback built in CallBackSubscribe.
        CallBackSubscribe();

        if (AbstractControler.IsExternalViewerMode)
        {
            // Loads the light panel with the light settings of the current page.
            _UILightPanel.SetPanel(ControlerExternalViewer.Instance.GetModelLightInCurrentPage());
        }
    }

    /// <summary>
    /// Undoes each subscription made in Awake, with the same mode checks.
    /// </summary>
    void OnDestroy()
    {
        Messenger.RemoveListener<bool>("_ON_SHOW_HIDE_EDGE_", UpdateEdgeCheckbox);

        if (AbstractControler.IsEditorMode)
        {
            Messenger.RemoveListener("_ON_CHANGE_QUALITY_SETTING_", UpdateQualitySettingButtonCheckbox);
        }
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(DisplayShortcutsForCurrentMode);

        DisplayShortcutsForCurrentMode();

        // Passing false makes CommonCallbacks.SubscribePlayerPrefAndUIReset take its unsubscribe
        // path.
        CallBackSubscribe(false);
    }

    /// <summary>
    /// Builds one callback that re-reads the manager's settings into the toggles, definition list,
    /// filter, user name, contextual help and highlight swatch, then subscribes or unsubscribes it
    /// for the player-pref and UI reset event according to isSubscribe.
    /// </summary>
    private void CallBackSubscribe(bool isSubscribe = true)
    {
        //create a local method to call a lot of methods sequencialy
        Callback resetParamsCallback = () =>
        {
            UpdateQualitySettingButtonCheckbox();
            UpdateAutoDemoCheckbox(My3DplayerManager.Instance.AutoDemo);
            UpdateAntiAliasingSettingButtonCheckbox();
            // This writes definition 0 into the manager as well as refreshing the list title, so a
            // reset also sets the model definition to its first value.
            OnClickOnDefinition(0);
            CheckInputField();
            // InitUserName shows the staged _userName, not a fresh manager value.
            InitUserName();
            _contextualHelpToggle.Set(My3DplayerManager.Instance.ContextualHelpDisplay);
            ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColor, out _currentHighlightColor);
            _hightlightColorOpenPanelButton.color = _currentHighlightColor;
        };

        CommonCallbacks.SubscribePlayerPrefAndUIReset(resetParamsCallback, isSubscribe);
    }
    #endregion

    // Close window with validation
    public void OnClickOnValidate()
    {
        // Validate only closes; it does not call ApplyParameters, so staged external-viewer values
        // are discarded and only settings applied at click time remain.
        CloseWindow();
    }

    // close window
    private void CloseWindow()
    {
        //cascading calls methods like "Cancel"
        OnClickCloseWindow();

        // Deactivated before Destroy so the popup disappears this frame, since Destroy takes
        // effect at the end of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    #region Decimals
    /// <summary>
    /// Init or update the different TMPro regarding the number of decimals to display on the rulers
    /// </summary>
    private void InitOrUpdateDecimals()
    {
        // Example: a stored count of 5 disables plus and leaves minus active; 0 disables minus and
        // leaves plus active.
        int iterator = My3DplayerManager.Instance.RulerDecimalNumber;
        _minusDecimalButton.interactable = (iterator == 0) ? false : true;
        _plusDecimalButton.interactable = (iterator == _maxDecimalNumber) ? false : true;
        _decimalsTMP.text = My3DplayerManager.Instance.RulerDecimalNumber.ToString();
        Debug.Log(My3DplayerManager.Instance.RulerDecimalNumber.ToString());
    }
    #endregion

    #region Length
    /// <summary>
    /// Init the list of available length possibilities
    /// </summary>
    private void InitLengthList()
    {
        // The counter advances for every enum value, none included, so skipping none does not
        // shift the indexes given to later units; OnClickOnUnitMeasure casts that index back to
        // MeasureUnit.
        int iterator = 0;
        Array values = Enum.GetValues(typeof(MeasureUnit));
        foreach (MeasureUnit unit in values)
        {
            if (unit != MeasureUnit.none)
            {
                // Copied into a fresh local each pass so every button lambda captures its own
                // index rather than the shared counter.
                int index = iterator;
                _lengthGenericListView.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_" + unit.ToString(),
                    () => OnClickOnUnitMeasure(index));
            }
            iterator++;
        }
        // The list title shows the unit already stored in the manager.
        _lengthGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.UnitMeasure.ToString());
    }

    private void InitUnitMeasure()
    {
        _unitMeasureTMP.text = My3DplayerManager.Instance.UnitMeasure.ToString();
    }
    #endregion

    #region Performance & edges
    // Initialize the different toggles
    private void InitToggle()
    {
        // Fills each toggle from the manager; the performance and auto demo toggles are only
        // touched in the modes where Awake makes them visible.
        UpdateEdgeCheckbox(My3DplayerManager.Instance.ShowEdge);
        UpdateAntiAliasingSettingButtonCheckbox();

        if (AbstractControler.IsEditorMode)
        {
            UpdateQualitySettingButtonCheckbox();
        }
        else if (AbstractControler.IsPreviewMode)
        {
            UpdateAutoDemoCheckbox(My3DplayerManager.Instance.AutoDemo);
        }
        // The null-conditional call skips the contextual help toggle when it is not assigned.
        _contextualHelpToggle?.Set(My3DplayerManager.Instance.ContextualHelpDisplay);


        // Edges can only be toggled when the current model has edges.
        _showEdgeToggle.interactable = AbstractControler.AbstractInstance.HasModelEdges;

        if (AbstractControler.IsExternalViewerMode)
        {
            _displayViewerManagementPanelToggle.Set(My3DplayerManager.Instance.ExternalViewerAdvancedMode);
        }
    }

    // When the autoPlay is click
    public void OnClickOnAutoPlay()
    {
        // Starts the slideshow through the messenger, then closes the popup.
        Messenger.Broadcast("_ON_CLICK_SLIDESHOW_BUTTON_");
        OnClickOnValidate();
    }

    // When the player click on performance setting
    public void OnClickPerformanceSetting(bool value)
    {
        // Applied at once through the editor controller; this toggle is only visible in editor
        // mode.
        ControlerEditor.Instance.SetPerformanceSetting(value);
    }

    // Update the Checkbox of the quality setting button
    private void UpdateQualitySettingButtonCheckbox()
    {
        _performanceToggle.Set(My3DplayerManager.Instance.PerformanceSettings);
    }

    // Change the visibility of the model's edge
    public void OnClickShowHideEdges(bool value)
    {
        AbstractControler.AbstractInstance.ShowHideEdge(value);
    }

    // Update the Checkbox of this button
    public void UpdateEdgeCheckbox(bool show)
    {
        _showEdgeToggle.Set(show);
    }
    #endregion

    #region AutoDemo
    public void OnClickOnAutoDemoMode(bool value)
    {
        // Applied at once: the preview controller switches auto demo and the manager keeps the
        // flag.
        ControlerPreview.Instance.SetAutoDemoActive(value);
        My3DplayerManager.Instance.AutoDemo = value;
    }

    public void UpdateAutoDemoCheckbox(bool show)
    {
        _autoDemoToggle.Set(show);
    }
    #endregion

    #region Current Shortcuts
    /// <summary>
    /// Default code for Shortcuts, create a list of shortcuts if needed 
    /// </summary>
    private void DisplayShortcutsForCurrentMode()
    {
        // The localized shortcut list has its link replaced by the localized link URL before it is
        // shown.
        _shortcutsText.SetText(Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ShortcutsList"),
            InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ShortcutsLink")), true);
    }
    #endregion

    #region FullScreen
    public void OnClickOnFullScreen()
    {
        // The local flag and the view's FullScreen call are flipped together on each click.
        _isFullscreen = !_isFullscreen;
        AbstractView.AbstractInstance.FullScreen();
    }
    #endregion

    // ANTI ALIASING part
    #region Anti Aliasing
    // Initialize anti_aliasing dropdown component
    private void InitAntiAliasingDropDown()
    {
        // Only the sample counts 0, 2, 4 and 8 have a label; for example 4 shows the HighQuality
        // string, while any other value logs an error and leaves the text as it was.
        if (_antiAliasingLevel == 0 || _antiAliasingLevel == 2 || _antiAliasingLevel == 4 || _antiAliasingLevel == 8)
        {
            string currentValue = string.Empty;

            switch (_antiAliasingLevel)
            {
                case 0:
                    currentValue = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_LowQuality");
                    break;
                case 2:
                    currentValue = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_StandardQuality");
                    break;
                case 4:
                    currentValue = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_HighQuality");
                    break;
                case 8:
                    currentValue = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_VeryHighQuality");
                    break;
            }
            _antiAliasingTMP.text = currentValue;
        }
        else
        {
            Debug.LogError("Anti Aliasing value is not valid");
        }
    }

    // When the player click on anti aliasing setting
    public void OnClickAntiAliasingSetting(bool value)
    {
        // Unlike the anti-aliasing level dropdown, which is only staged, this toggle is applied at
        // once through the controller.
        AbstractControler.AbstractInstance.SetAntiAliasingSetting(value);
    }

    // Update the Checkbox of the antialiasing setting button
    private void UpdateAntiAliasingSettingButtonCheckbox()
    {
        _antiAliasingToggle.Set(My3DplayerManager.Instance.AntiAliasinSettings);
    }
    #endregion

    // TOOLBAR COLOR part
    #region Tool bar
    // Initialize the dropdown toolbar color
    private void InitToolbarColorDropDown()
    {
        // Only indexes 0, 1 and 2 have a label; any other value logs an error and leaves the text
        // unchanged.
        if (_toolbarColor == 0 || _toolbarColor == 1 || _toolbarColor == 2)
        {
            switch (_toolbarColor)
            {
                case 0:
                    _toolbarColorTMP.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Automatique");
                    break;
                case 1:
                    _toolbarColorTMP.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_BlackF");
                    break;
                case 2:
                    _toolbarColorTMP.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_WhiteF");
                    break;
            }
        }
        else
        {
            Debug.LogError("Toolbar Color value is not valid");
        }
    }

    public void OnClickToolbarColorDropdown(int index)
    {
        // Staged only; ApplyParameters writes it to the manager and tells the external viewer that
        // the toolbar color changed.
        _toolbarColor = index;
    }
    #endregion

    // LANGUAGE part
    #region Language
    // Initialize the list of available languages
    private void InitLanguageList()
    {
        // Two parallel lists matched by index: language names and whether each one may be offered.
        // The step editor offers all internal languages. Preview reads names from LangManager and
        // flags from the project dictionary "PTex" plus the project name. In other modes both stay
        // empty, so no buttons are added.
        List<bool> languageAvailable = new List<bool>();
        List<string> availableLanguage = new List<string>();
        if (AbstractControler.IsStepEditorMode)
        {
            availableLanguage = InternalLangManager.Instance.GetLangNames();
            foreach (string language in availableLanguage)
            {
                languageAvailable.Add(true);
            }
        }
        else if (AbstractControler.IsPreviewMode)
        {
            availableLanguage = LangManager.Instance.GetLangNames();
            languageAvailable = LangManager.Instance.GetCurrentDictionnarieLanguageAvailable("PTex" + ModelPreview.Instance.ProjectName);
        }
        _languagesList.transform.parent.gameObject.SetActive(true);

        int iterator = 0; // We can't use 'i' in for statement because every callback will call the same value '5' because 'i' is existing in our variable outside the callback (a variable cannot be incremented in a callBack)
        foreach (string language in availableLanguage)
        {
            int indexLang = iterator;
            // A name without a matching flag, because the flag list is shorter, counts as
            // unavailable.
            if (languageAvailable.Count > iterator && languageAvailable[iterator])
            {
                _languagesList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_Language" + language,
                    () => OnClickOnLanguage(indexLang));
            }
            iterator++;
        }

        if (AbstractControler.IsStepEditorMode)
        {
            _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + GlobalModelManager.Instance.CurrentProject.language);
        }
        else if (AbstractControler.IsPreviewMode)
        {
            _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + LangManager.Instance.GetCurrentLanguageName());
        }
        // The list stays usable only when more than one language is available; with one or none it
        // is disabled and the one-language notice is shown.
        if (languageAvailable.FindAll((bool available) =>
                                    {
                                        return available;
                                    }).Count > 1)
        {
            _playerOneLanguageOnly.SetActive(false);
        }
        else
        {
            _languagesList.DisableList();
            _playerOneLanguageOnly.SetActive(true);
        }
    }

    //Init the thumbnail
    private void InitThumbnail()
    {
        // Leaves the image unchanged when the external viewer has no thumbnail yet.
        if (ViewExternalViewer.Instance.GetCurrentThumbnail == null)
        {
            return;
        }
        _updateThumbnailImage.sprite = Utils.CreateSpriteFromTexture2D(ViewExternalViewer.Instance.GetCurrentThumbnail);
    }

    // When the player click on a specific language
    public void OnClickOnLanguage(int indexLanguage)
    {
        // The button index is turned back into a name by its position in InternalLangManager's
        // list.
        string _currentLanguage = InternalLangManager.Instance.GetLangNameByIndex(indexLanguage);

        _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + _currentLanguage);

        if (AbstractControler.IsEditorMode)
        {

            // In editor mode, unsaved edits in the property manager panel must be handled first.
            // The popup closes and shows a message whose callback saves the current POI, changes
            // the project language only after saving calls back, and hides the validate button.
            if (!ViewEditor.Instance.HasAPropertyManagerPanelModifiedByUser())
            {
                AbstractControler.AbstractInstance.UpdateLanguageCurrentProject(_currentLanguage);
            }
            else
            {
                OnClickOnValidate();
                ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Step_Title", "INTERNALM3PSYSAZA_Message_Popup_Step_Message",
                    () =>
                    {
                        ControlerEditor.Instance.SaveCurrentPOI((ModelBackEndSequence sequence) =>
                        {
                            AbstractControler.AbstractInstance.UpdateLanguageCurrentProject(_currentLanguage);
                        });
                        ViewEditor.Instance.HideValidateButton();
                    }, null, "INTERNALM3PSYSAZA_CancelModifications", "INTERNALM3PSYSAZA_OKValider");
            }
        }
        else
        {
            AbstractControler.AbstractInstance.UpdateLanguageCurrentProject(_currentLanguage);
        }
    }
    #endregion

    #region Thumbnail
    /// <summary>
    /// Ask the full screenshot manager to take a new screenshot to replace the current one
    /// </summary>
    public void OnClickOnUpdateThumbnailButton()
    {
        // The screenshot call receives a callback that refreshes the thumbnail once the new
        // capture exists.
        ViewExternalViewer.Instance.TakeNewScreenShot(UpdateThumbnailOnThumbnailChange);
    }

    /// <summary>
    /// Waiting for one frame tot be sure the screenshot is finished to update image as done
    /// </summary>
    private void UpdateThumbnailOnThumbnailChange()
    {
        // The coroutine runs on this popup, so closing or destroying the window before it ends
        // stops the image update.
        StartCoroutine(Utils.TempoCoroutine(UpdateAfterWaiting));
    }

    /// <summary>
    /// Update the image in the current interface to setup the new thumbnail
    /// it create a sprite from the texture to display the exact new thumbnail
    /// </summary>
    private void UpdateAfterWaiting()
    {
        if (ViewExternalViewer.Instance.GetCurrentThumbnail == null)
        {
            return;
        }
        _updateThumbnailImage.sprite = Utils.CreateSpriteFromTexture2D(ViewExternalViewer.Instance.GetCurrentThumbnail);
        // Unsubscribes the thumbnail callback only after a successful update; the early return on
        // a null thumbnail leaves it subscribed.
        ViewExternalViewer.Instance.UnsubscribeCallbackUpdateThumbnail();
    }
    #endregion

    //USER NAME part
    #region User Name
    /// <summary>
    /// Init field of the name of the user
    /// </summary>
    private void InitUserName()
    {
        // Shows the staged name, which ApplyParameters later writes to the manager.
        _userNameInputField.Set(_userName);
    }

    // When the value changed (during edit)
    public void OnValueChangedUserName(string userName)
    {
        // Staged only; the manager receives it in ApplyParameters.
        _userName = userName;
    }
    #endregion

    //DEFINITION part
    #region Definition
    private void InitDefinitionList()
    {
        // Button indexes 0, 1 and 2 are cast to My3DplayerManager.Definition; the title key is
        // built from the enum name with the same prefix and the "Definition" suffix as the button
        // keys.
        _definitionsList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_LowDefinition",
            () => OnClickOnDefinition(0));
        _definitionsList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_MediumDefinition",
            () => OnClickOnDefinition(1));
        _definitionsList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_HighDefinition",
            () =>OnClickOnDefinition(2));

        _definitionsList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.ModelDefinitionSettings.ToString() + "Definition");
    }

    private void OnClickOnDefinition(int unitIndex)
    {
        // Written to the manager at once, not staged.
        My3DplayerManager.Instance.ModelDefinitionSettings = (My3DplayerManager.Definition)unitIndex;
        _definitionsList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.ModelDefinitionSettings.ToString() + "Definition");
    }
    #endregion

    //FILTERS OPTION PART
    #region filters options
    public void OnEndEditFilters(string filtersTreeView)
    {
        // Ending the edit also runs CheckInputField, so an emptied field falls back to "#name#";
        // value changes while typing only stage the text.
        _filtersTreeView = filtersTreeView;
        CheckInputField();
    }

    public void OnValueChangedFilters(string filtersTreeView)
    {
        _filtersTreeView = filtersTreeView;
    }

    //Apply current filters from the input field
    private void ApplyFilterToTreeView()
    {
        // Renames tree view nodes with the filter and stores it in the manager.
        AbstractView.AbstractInstance.UpdateTreeViewNodeNameWithFilter(_filtersTreeView);
        My3DplayerManager.Instance.FilterTreeView = _filtersTreeView;
    }

    //Check the field is not empty, the filter set is default if it's the case
    private void CheckInputField()
    {
        // Null or empty becomes "#name#" in both the field and the staged value, so the tree view
        // never gets an empty filter from this path.
        if (string.IsNullOrEmpty(_filtersTreeView))
        {
            _filterOptionInputField.text = "#name#";
            _filtersTreeView = "#name#";
        }
    }

    /// <summary>
    /// Call when the user want ask help about filters options
    /// </summary>
    public void OnClickFilterHelp()
    {
        // Records the help statistic, then opens the options documentation URL in a new tab.
        My3DplayerManager.Instance.SendStatistic("Open help");
        Utils.OpenURLInNewTab(My3DplayerManager.Instance.my3DviewerOptionQuestionsDocumentation);
    }
    #endregion

    /// <summary>
    /// When the refresh button is clicked, reload the external viewer scene after checking pending modifications
    /// </summary>
    public void OnClickRefreshPage()
    {
        // The scene reload runs only through the callback, after pending page modifications have
        // been checked.
        ViewExternalViewer.Instance.CheckOpenPopUpModification(() => { My3DplayerManager.Instance.OpenExternalViewerScene(); });
    }

    #region Highlight Color
    public void OnClickOpenHighlightColorPickerPanel()
    {
        _highlightColorPickerPanel.SetActive(true);
    }

    public void OnClickValidateHighlightColor()
    {
        // ToHtmlStringRGBA returns eight hex digits with alpha last; for example "4896CDFF"
        // becomes "4896CD" after dropping the last two, giving "#4896CD".
        string colorHex = ColorUtility.ToHtmlStringRGBA(_uiColorPanel.ActualColor);
        colorHex = colorHex.Length == 6 ? colorHex : colorHex.Substring(0, colorHex.Length - 2);
        _highlightColor = "#" + colorHex;
        // Only the swatch changes now; the manager receives the color in ApplyParameters.
        ColorUtility.TryParseHtmlString(_highlightColor, out _currentHighlightColor);
        _hightlightColorOpenPanelButton.color = _currentHighlightColor;
    }
    #endregion

    #region Panel Visualisation
    /// <summary>
    /// Each panel is active only when it matches the argument, so at most one of the six is visible
    /// after the call.
    /// </summary>
    private void SwitchPanel(PanelToDisplay panelToDisplay)
    {
        _panelUser.SetActive(panelToDisplay == PanelToDisplay.User);
        _paneDisplay.SetActive(panelToDisplay == PanelToDisplay.Display);
        _panelControl.SetActive(panelToDisplay == PanelToDisplay.Control);
        _panelPersonalisazion.SetActive(panelToDisplay == PanelToDisplay.Personalisation);
        _panelHelp.SetActive(panelToDisplay == PanelToDisplay.Help);
        _panelResetParameters.SetActive(panelToDisplay == PanelToDisplay.Reset);
        _currentPanelToDisplay = panelToDisplay;
    }
    #endregion

    #region Decimals
    public void OnClickMinusDecimalButton()
    {
        // Changes the manager value at once, then refreshes the buttons; minus is disabled at 0,
        // so the button cannot take the count lower.
        My3DplayerManager.Instance.RulerDecimalNumber -= 1;
        InitOrUpdateDecimals();
    }

    public void OnClickPlusDecimalButton()
    {
        My3DplayerManager.Instance.RulerDecimalNumber += 1;
        InitOrUpdateDecimals();
    }

    public void OnEndEditDecimal()
    {
        int decimalNumber;
        // Text that does not parse leaves the manager value as it was, and the refresh after it
        // puts that value back into the field.
        if (int.TryParse(_decimalsTMP.text, out decimalNumber))
        {
            My3DplayerManager.Instance.RulerDecimalNumber = decimalNumber;
        }
        InitOrUpdateDecimals();
    }
    #endregion

    #region Length

    private void OnClickOnUnitMeasure(int index)
    {
        // The index is the unit's position from Enum.GetValues in InitLengthList.
        My3DplayerManager.Instance.UnitMeasure = (MeasureUnit)index;
        _lengthGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.UnitMeasure.ToString());
    }

    #endregion

    #region OnClick on switch panel methods
    /// <summary>
    /// All six handlers do the same thing; the panel comes from the int set on each button, for
    /// example 3 opens Control.
    /// </summary>
    public void OnClickUserButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickDisplayButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickControlButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickPersonalisationButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickHelpButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickResetButton(int display)
    {
        SwitchPanel((PanelToDisplay)display);
    }

    public void OnClickShowHeaderMenu()
    {
        ViewExternalViewer.Instance.ShowHideHeaderMenu(true);
    }

    public void OnClickCancelButton()
    {
        CloseWindow();
    }

    public void OnClickApplyButton()
    {
        // Pushes every staged value and closes the window.
        ApplyParameters(true);
    }

    public void OnClickResetAllParameter()
    {
        // Asks for confirmation first; ResetAllParameters is passed as the popup's callback.
        AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_ResetParameters", "INTERNALM3PSYSAZA_ResetParametersConfirmation",
                                                     ResetAllParameters, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }
    #endregion

    /// <summary>
    /// Puts defaults into every staged field, refreshes the controls, the environment colors,
    /// camera controls and light panel, then pushes everything through ApplyParameters(false) so
    /// the window stays open.
    /// </summary>
    private void ResetAllParameters()
    {
        _antiAliasingLevel = My3DplayerManager.ANTIALIASINGLEVELDEFAULT;
        _toolbarColor = My3DplayerManager.TOOLBARCOLORDEFAULT;
        _userName = "";
        _filtersTreeView = "#name#";
        _highlightColor = "#4896CD";
        _displayViewerSettings = false;
        _cameraControleType = My3DplayerManager.CameraControlTypes.SOLIDWORKS;
        _isReverseZoom = false;
        _isZoomOnCenter = false;
        _translationSpeed = My3DplayerManager.TRANSLATIONSPEEDDEFAULT;
        _rotationSpeed = My3DplayerManager.ROTATIONSPEEDDEFAULT;
        _zoomSpeed = My3DplayerManager.ZOOMSPEEDDEFAULT;

        // This checkbox is read from the manager, while the level label below uses the staged
        // default just assigned.
        UpdateAntiAliasingSettingButtonCheckbox();
        InitAntiAliasingDropDown();
        _colorPickerEnvironment.RestoreDefaultParameters();
        InitToolbarColorDropDown();
        InitUserName();
        CheckInputField();
        _displayViewerManagementPanelToggle.Set(My3DplayerManager.Instance.ExternalViewerAdvancedMode);
        _cameraAndManipulation.OnClickResetAllControlParameters();
        ColorUtility.TryParseHtmlString("#4896CD", out _currentHighlightColor);
        _hightlightColorOpenPanelButton.color = _currentHighlightColor;
        _UILightPanel.OnClickReinitializeLight();
        // _displayViewerSettings was set to false above, so this takes the deactivate branch.
        if (_displayViewerSettings)
        {
            ViewExternalViewer.Instance.ActiveAdvanceMode();
        }
        else
        {
            ViewExternalViewer.Instance.DeactiveAdvancedMode();
        }
        ApplyParameters(false);
    }

    /// <summary>
    /// This method apply all parameters from the options popup to the My3DConfigurator
    /// </summary>
    /// <param name="closeWindow"> If this parameter is valued on false, don't close the current window optionpopup </param>
    private void ApplyParameters(bool closeWindow = false)
    {
        // -1 means no level is selected, so the current level is left as it is.
        if (_antiAliasingLevel != -1)
        {
            ViewExternalViewer.Instance.ChangeAntiAliasingLevel(_antiAliasingLevel);
        }
        if (_toolbarColor != -1)
        {
            My3DplayerManager.Instance.ToolbarColor = _toolbarColor;
            ViewExternalViewer.Instance.ToolbarColorSettingHasBeenChanged();
        }
        // Each setting is pushed in turn; user name, filter and highlight color go to the manager,
        // and the highlight change is broadcast through CommonCallbacks.
        _colorPickerEnvironment.ApplyColorEnvironment();
        My3DplayerManager.Instance.UserName = _userName;
        ApplyFilterToTreeView();

        My3DplayerManager.Instance.HightlightColor = _highlightColor;
        CommonCallbacks.HighlightColorHasBeenChanged();
        //////////////////////////////////////////////////////
        //Internal Viewer
        if (_displayViewerSettings)
        {
            ViewExternalViewer.Instance.ActiveAdvanceMode();
        }
        else
        {
            ViewExternalViewer.Instance.DeactiveAdvancedMode();
        }
        // Camera and light values are kept by their own panels, so applying is delegated to them.
        _cameraAndManipulation.ApplyCameraControlType();
        _UILightPanel.ApplyLightParameters();
        //////////////////////////////////////////////////////

        if (closeWindow)
        {
            CloseWindow();
        }
    }

    #region Restore paramters methods
    /// <summary>
    /// Restore display parameters
    /// </summary>
    private void RestoreDisplayParameters()
    {
        // The manager restores its own display defaults first, so the refreshes below read the
        // restored values.
        My3DplayerManager.Instance.RestoreDisplayParametersExternalViewer();

        UpdateAntiAliasingSettingButtonCheckbox();
        InitAntiAliasingDropDown();
        ViewExternalViewer.Instance.BackgroundColorHasBeenChanged();
        _colorPickerEnvironment.RestoreDefaultParameters();
        InitToolbarColorDropDown();
    }

    /// <summary>
    /// Restore personalization parameters
    /// </summary>
    private void RestorePersonalizationParameters()
    {
        // Manager defaults are restored first, then the user name, filter, advanced mode toggle,
        // camera controls and highlight swatch are refreshed from them.
        My3DplayerManager.Instance.RestorePersonalizationParametersExternalViewer();

        InitUserName();
        CheckInputField();
        _displayViewerManagementPanelToggle.Set(My3DplayerManager.Instance.ExternalViewerAdvancedMode);
        _cameraAndManipulation.Init();
        ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColor, out _currentHighlightColor);
        _hightlightColorOpenPanelButton.color = _currentHighlightColor;
    }
    #endregion

    #region Helps
    public void OnClickContextualHelpDisplaying(bool displaying)
    {
        // Applied at once and announced through CommonCallbacks.
        My3DplayerManager.Instance.ContextualHelpDisplay = displaying;
        CommonCallbacks.ContextualHelpDisplayChanged();
    }
    #region Personalization renderer preset buttons
    /// <summary>
    /// Called on drop down switch preset
    /// </summary>
    /// <param name="preset">preset 0 : wired, 1: conception, 2:realisitic, all other : wired</param>
    public void OnClickRendererPreset(int preset)
    {
        // Each preset applies its renderer style at once, then asks whether to save the page; any
        // value other than 0, 1 or 2 uses the wired style.
        switch (preset)
        {
            case 0:
                ViewExternalViewer.Instance.SetWiredRendererStyle();
                AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_WiredModeTitle", "INTERNALM3PSYSAZA_RendererModeMessage",
                SavePageWithNewRenderer, CancelSavePageWithNewRenderer, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
                break;
            case 1:
                ViewExternalViewer.Instance.SetConceptionRendererStyle();
                AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_ConceptionModeTitle", "INTERNALM3PSYSAZA_RendererModeMessage",
                SavePageWithNewRenderer, CancelSavePageWithNewRenderer, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
                break;
            case 2:
                ViewExternalViewer.Instance.SetRealisticRendererStyle();
                AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_RealisticModeTitle", "INTERNALM3PSYSAZA_RendererModeMessage",
                SavePageWithNewRenderer, CancelSavePageWithNewRenderer, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
                break;
            default:
                ViewExternalViewer.Instance.SetWiredRendererStyle();
                AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_WiredModeTitle", "INTERNALM3PSYSAZA_RendererModeMessage",
                SavePageWithNewRenderer, CancelSavePageWithNewRenderer, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
                break;
        }
    }
    #endregion
    #region Personalization window change Anti-Aliasing level
    /// <summary>
    /// Called When a new antialiasing level is clicked
    /// </summary>
    /// <param name="level"> the new level to apply</param>
    public void OnClickChangeAntiAliasingLevel(int level)
    {
        // Staged only; ApplyParameters passes it to the external viewer unless it is -1.
        _antiAliasingLevel = level;
    }
    #endregion

    #region External-Viewer mode save new data during option customization renderer
    /// <summary>
    /// impossible hack to call function with a bool as parameter
    /// </summary>
    private void SavePageWithNewRenderer()
    {
        // Clears the page's modified flag before saving it with the new renderer.
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
        ControlerExternalViewer.Instance.SaveCurrentPage();
    }
    /// <summary>
    /// impossible hack to call function with a bool as parameter
    /// </summary>
    private void CancelSavePageWithNewRenderer()
    {
        // Keeps the new style but marks the page as modified, so it still counts as unsaved.
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
    }

    #endregion
    #endregion
    #region Personalization Managemnt Panel
    public void OnClickDisplayViewerManagementPanel(bool display)
    {
        // Staged only; ApplyParameters turns advanced mode on or off from it.
        _displayViewerSettings = display;
    }
    #endregion
}
