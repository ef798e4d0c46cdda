/*
 * Runs the viewer's footer tool bar and its parameters panel for five sandbox modes: transform,
 * ruler, exploded view, cross section and annotation. Footer toggles call the OnClick handlers,
 * which go through StartMode so that one mode is active at a time and the previous mode is stopped
 * first. Each handler then passes the UI state on to the controller, view and animation manager
 * singletons. Cross-section and annotation edits are rebuilt from the whole current UI state on
 * every change and replayed as animations, and most edits mark the instant bar as modified. The
 * colour panel is shared by cross section and annotation, so _currentColor and _backupColor are
 * read according to _currentMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RuntimeGizmos;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Exploded view, cross-section and annotation results are stored as animations through the
/// animation manager, and their panels are filled back in from those stored animations when they
/// reopen.
/// </summary>
public class FooterControlsViewExternalViewer : AbstractWindowView
{
	/// <summary>
	/// Footer toggles, one per sandbox mode; StartMode forces each one on or off to match
	/// _currentMode, so they always show the same state as the view.
	/// </summary>
	[Header("Toggles footer")]
	[SerializeField]
	private CustomToggle _transformCustomToggle;

	[SerializeField]
	private CustomToggle _rulerCustomToggle;

	[SerializeField]
	private CustomToggle _explodedViewCustomToggle;

	[SerializeField]
	private CustomToggle _crossSectionCustomToggle;

	[SerializeField]
	private CustomToggle _annotationCustomToggle;

	[Header("Toggles text")]
	[SerializeField]
	private List<TextMeshProUGUI> _rulerCounterText;

	/// <summary>
	/// Labels that display the annotation count; UpdateAnnotationNbTexts writes the count into
	/// every entry, or an empty string when the count is zero.
	/// </summary>
	[SerializeField]
	private List<TextMeshProUGUI> _annotationCounterText;

	[SerializeField]
	private Color _colorExplodedAndCrossSectionActive;

	[Header("Parameters Panel")]
	[SerializeField]
	private LanguageText _titleParametersPanel;

	[SerializeField]
	private GameObject _parametersPanel;

	[SerializeField]
	private GameObject _crossSectionParametersSubPanel;

	[SerializeField]
	private GameObject _explodedViewParametersSubPanel;

	[SerializeField]
	private GameObject _transformSubPanel;

	[SerializeField]
	private GameObject _rulerSubPanel;

	[SerializeField]
	private GameObject _colorSubPanel;

	[SerializeField]
	private GameObject _annotationParametersSubPanel;

	/// <summary>
	/// Colour picker used by both the cross-section slice colour and the annotation background; the
	/// callback assigned to OnUpdateColor decides which of the two receives the picked colour.
	/// </summary>
	[SerializeField]
	private UIColorPanel _colorPanel;

	[Header("Transform Panel")]
	[SerializeField]
	private Toggle _globalToggle;

	[SerializeField]
	private Toggle _localToggle;

	[SerializeField]
	private RectTransform _containerTool;

	[SerializeField]
	private RectTransform _containerGuide;

	[SerializeField]
	private RectTransform _containerToolTipName;

	[Header("ExplodedView Panel")]
	[SerializeField]
	private Slider _explodedViewSlider;

	[SerializeField]
	private Slider _explodedViewLevelSlider;

	[SerializeField]
	private TextMeshProUGUI _explodedViewLevelMaxText;

	[SerializeField]
	private Toggle _isUsingCenterGravityForExplose;

	[Header("Cross section Panel")]
	[SerializeField]
	private Slider _crossSectionSlider;

	[SerializeField]
    private Slider _crossSection2Slider;

	[SerializeField]
	private Toggle _inverseCrossSectionToggle;

    [SerializeField]
    private Toggle _inverseCrossSection2Toggle;

	[SerializeField]
	private Toggle _sliceOnlyToggle;

	[SerializeField]
	private Toggle _useColorCrossSectionSliceToggle;

	[SerializeField]
	private Button _sectionColorButton;

	[SerializeField]
	private Toggle _secondCuttingToggle;

	[SerializeField]
	private GameObject _sectionColorGameObject;

	/// <summary>
	/// Background highlights for the plane buttons; every plane selection handler leaves exactly
	/// one of each trio active, matching _currentSelectedPlan or _currentSelectedPlan2.
	/// </summary>
	[SerializeField]
	private GameObject _planXYBackgroundHighlightGO;

	[SerializeField]
	private GameObject _planXZBackgroundHighlightGO;

	[SerializeField]
	private GameObject _planYZBackgroundHighlightGO;

	[SerializeField]
	private GameObject _planXY2BackgroundHighlightGO;

	[SerializeField]
	private GameObject _planXZ2BackgroundHighlightGO;

	[SerializeField]
	private GameObject _planYZ2BackgroundHighlightGO;

	/// <summary>
	/// Angle fields in degrees for each cutting plane; they are written back through
	/// SetTextWithoutNotify after each edit so that they show the wrapped value.
	/// </summary>
	[SerializeField]
	private TMP_InputField _inputFieldOrientationX;

	[SerializeField]
	private TMP_InputField _inputFieldOrientationY;


	[SerializeField]
	private TMP_InputField _inputFieldOrientation2X;

	[SerializeField]
	private TMP_InputField _inputFieldOrientation2Y;

    [SerializeField]
    private CrossSectionPanel _crossSectionPanel;

    /// <summary>
    /// Read live from the toggle, so any code that sets the toggle also changes whether a second
    /// plane is sent to the cross-section animation.
    /// </summary>
    private bool _secondCuttingActive { get { return _secondCuttingToggle.isOn; } }

    /// <summary>
    /// These parse the field text each time they are read, so UpdateCrossSection uses whatever the
    /// fields show rather than the _currentCrossSectionOrientation fields; the edit and button
    /// handlers keep the two in step by writing the stored value back into the field.
    /// </summary>
    private float _orientationX { get { return float.Parse(_inputFieldOrientationX.text); } }
    private float _orientationY { get { return float.Parse(_inputFieldOrientationY.text); } }
    private float _orientationX2 { get { return float.Parse(_inputFieldOrientation2X.text); } }
    private float _orientationY2 { get { return float.Parse(_inputFieldOrientation2Y.text); } }


    /// <summary>
    /// Only used when it is not null: OnEnable then caches the size of its parent and subscribes
    /// UpdateMesureUnit to the measure unit message.
    /// </summary>
    private TextMeshProUGUI _mesureUnitText;

	[SerializeField]
	private TextMeshProUGUI _rulerNoEdgesModelWarningText;

	[SerializeField]
	private LanguageText _rulerDescriptionText;

	/// <summary>
	/// Ruler tool mode toggles; IsOnRulerModeToggle maps a RulerToolMode to the toggle that stands
	/// for it.
	/// </summary>
	[SerializeField]
	private Toggle _defaultModeRuler;

	[SerializeField]
	private Toggle _radiusModeRuler;

	[SerializeField]
	private Toggle _lineModeRuler;

	[SerializeField]
	private Toggle _betweenPointsModeRuler;

	[SerializeField]
	private Toggle _curveModeRuler;

	[SerializeField]
	private Toggle _diameterModeRuler;

	[SerializeField]
	private Toggle _angleModeRuler;

	[SerializeField]
	private Toggle _3AxisModeRuler;

	[SerializeField]
	private Toggle _faceToFaceModeRuler;

	/// <summary>
	/// Ruler sub-containers and buttons; the tooltip container's vertical position is set by
	/// WaitAndSetTooltipPositionCoroutine relative to the mode toggle group.
	/// </summary>
	[SerializeField]
	private GameObject _3AxisModeContainer;

	[SerializeField]
	private GameObject _faceToFaceModeContainer;

	[SerializeField]
	private GameObject _toolTipContainer;

	[SerializeField]
	private GameObject _cancelRulerButton;

	[Header("Annotation Panel")]
	[SerializeField]
	private GameObject _annotationUserNamePanel;

	[SerializeField]
	private GameObject _annotationParametersPanel;

	[SerializeField]
	private GameObject _newannotationButton;

	[SerializeField]
	private TMP_InputField _annotationUserNameInputField;

	[SerializeField]
	private TMP_InputField _annotationMessageInputField;

	[SerializeField]
	private Toggle _positionAnnotationToggle;

	[SerializeField]
	private TextMeshProUGUI _positionButtonText;

	[SerializeField]
	private TextMeshProUGUI _targetName;

	[SerializeField]
	private TextMeshProUGUI _creation;

	[SerializeField]
	private TextMeshProUGUI _lastUpdate;

	[SerializeField]
	private GameObject _metadataInsertButton;

	[SerializeField]
	private Toggle _useColorAnnotationToggle;

	[SerializeField]
	private Button _annotationColorButton;

	/// <summary>
	/// Prefabs instantiated once in Start; the raw image gizmo is re-parented under the enclosing
	/// canvas and then positioned by MovePositionDownRawImageGizmo.
	/// </summary>
	[SerializeField]
	private GameObject _cameraTransformGizmoPrefab;

	[SerializeField]
	private GameObject _rawImageGizmoPrefab;

	private RectTransform _rawImageGizmoRectransorm;

	/// <summary>
	/// Size of the measure unit label's parent, captured in OnEnable.
	/// </summary>
	private Vector2 _mesureSize = Vector2.zero;

	/// <summary>
	/// Colour saved when a colour panel opens, so that OnClickCancelColor can put it back.
	/// </summary>
	private Color _backupColor = Color.red;

	/// <summary>
	/// Working colour shared by the cross-section slice and the annotation background; whichever
	/// panel last set it owns its value.
	/// </summary>
	private Color _currentColor = Color.red;

	/// <summary>
	/// Annotation background that means "no custom colour": an annotation whose colour differs from
	/// it is shown with the colour toggle on.
	/// </summary>
	private Color _annotationDefaultColor = new Color(0.94f, 0.94f, 0.94f, 1f);

	/// <summary>
	/// Fallback slice colour used when stored cross-section parameters carry no colour.
	/// </summary>
	private Color _rulerDefaultColor = Color.red;

	/// <summary>
	/// Set after the first ComputeLevelMaxForGameObject call, so the level maximum is computed only
	/// once for this component.
	/// </summary>
	private bool _maxLevelExplodedViewInit;

	/// <summary>
	/// Creation time of the annotation being edited, as a Windows file time held in a double; -1
	/// marks a new annotation. _creationNameBack holds its creator in the same way.
	/// </summary>
	private double _creationDateBack = -1.0;

	private string _creationNameBack = "";

	/// <summary>
	/// Target object of the annotation being edited; UpdateAnnotation does nothing while it is
	/// null.
	/// </summary>
	private GameObject _gameObjectAnnotation;

	private string _gameObjectRecursiveNameAnnotation;

	/// <summary>
	/// World-space start and end of the annotation leader line, taken from the stored animation or
	/// from the placement callback.
	/// </summary>
	private Vector3 _startline;

	private Vector3 _endline;

	/// <summary>
	/// Anchored positions for the tool and guide containers in their default and shifted layouts,
	/// chosen by MovePositionContainerToolTips and MovePositionContainerGuide.
	/// </summary>
	private Vector2 _defaultPosContainerParameterTool = new Vector2(13f, 37f);

	private Vector2 _shifDownPosContainerParameterTool = new Vector2(-35f, -55f);

	private Vector2 _defaultPosContainerGuide = new Vector2(-6f, 37f);

	private Vector2 _shifDownPosContainerGuide = new Vector2(35f, -55f);

	/// <summary>
	/// Raw image gizmo positions: (150,150) by default; the shifted-down value only supplies y = 0
	/// and the shifted-right value only supplies x = 450 in MovePositionDownRawImageGizmo.
	/// </summary>
	private Vector2 _defaultPositionRawImageGizmo = Vector2.one * 150f;

	private Vector2 _shiftDownPositionRawImageGizmo = Vector2.right * 150f;

	private Vector2 _shiftRightPositionRawImageGizmo = Vector2.right * 450f;

	private float _basicDistanceBetweenSettingMenuAndContainer = 786.6555f;

	[HideInInspector]
	private SandboxMode _currentMode = SandboxMode.None;

	/// <summary>
	/// Ruler tool currently chosen; None means no measuring module is running.
	/// </summary>
	private RulerToolMode _currentRulerToolMode = RulerToolMode.None;

	/// <summary>
	/// Plane positions passed as they are into every cross-section animation call.
	/// </summary>
	private Vector3 _currentPositionSection1 = Vector3.zero;
    private Vector3 _currentPositionSection2 = Vector3.zero;

    /// <summary>
    /// Selected cutting planes; UpdateCrossSection turns each one into the normal vector it sends
    /// to the animation manager.
    /// </summary>
    private UtilsVariables.Plans _currentSelectedPlan;
    private UtilsVariables.Plans _currentSelectedPlan2;

    /// <summary>
    /// Stored plane angles in degrees, kept in step with the text fields by the edit and button
    /// handlers.
    /// </summary>
    private float _currentCrossSectionOrientationX = 0f;
    private float _currentCrossSectionOrientationY = 0f;
    private float _currentCrossSectionOrientation2X = 0f;
    private float _currentCrossSectionOrientation2Y = 0f;

    /// <summary>
    /// True while any sandbox mode is open.
    /// </summary>
    public bool IsActive => _currentMode != SandboxMode.None;

	public bool IsAnnotationMode => _currentMode == SandboxMode.Annotation;

	private void OnEnable()
	{
		// The listener is added only when the label exists, because UpdateMesureUnit dereferences
		// the label.
		if (_mesureUnitText != null)
		{
			_mesureSize = _mesureUnitText.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta;
			Messenger.AddListener("_UPDATE_MEASURE_UNIT_", UpdateMesureUnit);
		}
	}

	protected override void Start()
	{
		base.Start();
		// Both gizmos are created here, after base.Start, and before the contextual help
		// subscription, which may toggle the guide container at once.
		InstantiateCameraGizmo();
		InstantiateRawImageGizmo();
		CommonCallbacks.SubscribeContextualHelpDisplayChange(OnChangeContextualHelpDisplay, true);
	}

	private void OnDestroy()
	{
		// Removes the listener and the ruler click callback so the singletons do not keep calling
		// a destroyed component.
		Messenger.RemoveListener("_UPDATE_MEASURE_UNIT_", UpdateMesureUnit);
		ControlerExternalViewer.Instance.UnsubscribeRulerClickCallback();
	}

	public void ResetControlSandbox()
	{
		// The distance slider is reset silently; StartMode(None) then stops whichever mode was
		// running before the cross-section limits are reset.
		_explodedViewSlider.SetValueWithoutNotify(1f);
		StartMode(SandboxMode.None);
		UpdateCrossSectionAndExplodedViewToggleIfActive();
		ControlerExternalViewer.Instance.AnimationManager.ResetCrossSectionLimits();
	}

	public void MovePositionContainerToolTips(bool isDefaultPosition = true)
	{
		// Switches between (13,37) and (-35,-55) when the surrounding layout changes.
		_containerTool.anchoredPosition = (isDefaultPosition ? _defaultPosContainerParameterTool : _shifDownPosContainerParameterTool);
	}

	public void MovePositionContainerGuide(bool isDefaultPosition = true)
	{
		_containerGuide.anchoredPosition = (isDefaultPosition ? _defaultPosContainerGuide : _shifDownPosContainerGuide);
	}

	/// <summary>
	/// Behaves as a toggle: the current mode is always stopped first, then asking for the mode that
	/// is already current closes the tools menu and leaves None. For example, with Ruler active,
	/// StartMode(Ruler) stops the ruler module, finds _currentMode still Ruler and sets it to None.
	/// Asking for a different mode opens that mode's tools menu. The footer toggles and the ruler
	/// guide are synced at the end in every case.
	/// </summary>
	private void StartMode(SandboxMode mode)
	{
		StopCurrentMode();
		if (mode != SandboxMode.None)
		{
			if (_currentMode == mode)
			{
				ViewExternalViewer.Instance.ForceCloseToolsMenu();
				_currentMode = SandboxMode.None;
			}
			else
			{
				_currentMode = mode;
				ViewExternalViewer.Instance.ForceOpenToolsMenu(_currentMode);
			}
		}
		else
		{
			_currentMode = SandboxMode.None;
		}
		_explodedViewCustomToggle.ForceChangeToggle(_currentMode == SandboxMode.ExplodedView);
		_transformCustomToggle.ForceChangeToggle(_currentMode == SandboxMode.Transform);
		_rulerCustomToggle.ForceChangeToggle(_currentMode == SandboxMode.Ruler);
		_annotationCustomToggle.ForceChangeToggle(_currentMode == SandboxMode.Annotation);
		_crossSectionCustomToggle.ForceChangeToggle(_currentMode == SandboxMode.CrossSection);
		_containerGuide.gameObject.SetActive(_currentMode == SandboxMode.Ruler && My3DplayerManager.Instance.ContextualHelpDisplay);
	}

	private void StopCurrentMode()
	{
		// StopCurrentMode does not change _currentMode; StartMode depends on that to detect a
		// repeated request for the same mode.
		switch (_currentMode)
		{
		case SandboxMode.Transform:
			ViewExternalViewer.Instance.StopTransformMode();
			break;
		case SandboxMode.Ruler:
			// The click callback is removed as well as the module stopped, so ruler clicks no
			// longer reach this view after leaving the mode.
			ControlerExternalViewer.Instance.StopRulerModule();
			ControlerExternalViewer.Instance.UnsubscribeRulerClickCallback();
			break;
		case SandboxMode.ExplodedView:
			UpdateCrossSectionAndExplodedViewToggleIfActive();
			break;
		case SandboxMode.CrossSection:
			UpdateCrossSectionAndExplodedViewToggleIfActive();
			break;
		case SandboxMode.Annotation:
			ControlerExternalViewer.Instance.StopAnnotationModule();
			break;
		}
	}

	public SandboxMode GetCurrentMode()
	{
		return _currentMode;
	}

	private void UpdateCrossSectionAndExplodedViewToggleIfActive()
	{
	}

	public void ForceOpenModulePanel(SandboxMode mode)
	{
		// Only turns footer toggles on or off; exploded view and cross section have no case here,
		// so those modes leave every toggle untouched.
		switch (mode)
		{
		case SandboxMode.None:
			_rulerCustomToggle.ForceChangeToggle(false);
			_annotationCustomToggle.ForceChangeToggle(false);
			_transformCustomToggle.ForceChangeToggle(false);
			break;
		case SandboxMode.Transform:
			_transformCustomToggle.ForceChangeToggle(true);
			break;
		case SandboxMode.Ruler:
			_rulerCustomToggle.ForceChangeToggle(true);
			break;
		case SandboxMode.Annotation:
			_annotationCustomToggle.ForceChangeToggle(true);
			break;
		}
	}

	public void OnChangeContextualHelpDisplay()
	{
		// The guide is shown only in ruler mode and only while contextual help display is enabled.
		_containerGuide.gameObject.SetActive(_currentMode == SandboxMode.Ruler && My3DplayerManager.Instance.ContextualHelpDisplay);
	}

	/// <summary>
	/// The value argument is not read; StartMode toggles, so clicking while ruler mode is open
	/// closes it. The no-edges warning is filled with a localized message whose documentation link
	/// is turned into a coloured link before the label is shown.
	/// </summary>
	public void OnClickMeasureButton(bool value)
	{
		ControlerExternalViewer.Instance.DeselectAllSelectedObjects(true);
		if (!AbstractControler.AbstractInstance.HasModelEdges)
		{
			_rulerNoEdgesModelWarningText.text = Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_NoEdgesModelSandboxRulerMessage"), InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DocumentationLink"), "", "#0645AD");
			_rulerNoEdgesModelWarningText.gameObject.SetActive(true);
		}
		StartMode(SandboxMode.Ruler);
	}

	/// <summary>
	/// Clears any edge highlight, starts or stops the module, and only then passes the tool mode to
	/// it, so that the edge display refresh at the end sees the new mode.
	/// </summary>
	private void OnChangeRulerToolMode(RulerToolMode toolMode)
	{
		_currentRulerToolMode = toolMode;
		AbstractControler.AbstractInstance.DestroyEdgeHighlight();
		if (toolMode != RulerToolMode.None)
		{
			ControlerExternalViewer.Instance.StartNewRulerModule();
		}
		else
		{
			ControlerExternalViewer.Instance.StopRulerModule();
		}
		ControlerExternalViewer.Instance.SetRulerModuleToolMode(_currentRulerToolMode);
		AbstractControler.AbstractInstance.ShowHideEdgesForMeasureTool();
	}

	/// <summary>
	/// Waits for the end of the frame so the toggle group's layout is final, then places the
	/// tooltip 25 units above the top edge of that group.
	/// </summary>
	private IEnumerator WaitAndSetTooltipPositionCoroutine()
	{
		yield return new WaitForEndOfFrame();
		_toolTipContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(_toolTipContainer.GetComponent<RectTransform>().anchoredPosition.x, _defaultModeRuler.transform.parent.GetComponent<RectTransform>().offsetMax.y + 25f);
	}

	/// <summary>
	/// Any mode without a case here, including Default and None, reads the default toggle.
	/// </summary>
	private bool IsOnRulerModeToggle(RulerToolMode mode)
	{
		switch (mode)
		{
		case RulerToolMode.Angle:
			return _angleModeRuler.isOn;
		case RulerToolMode.BetweenPoints:
			return _betweenPointsModeRuler.isOn;
		case RulerToolMode.Curve:
			return _curveModeRuler.isOn;
		case RulerToolMode.Diameter:
			return _diameterModeRuler.isOn;
		case RulerToolMode.Radius:
			return _radiusModeRuler.isOn;
		case RulerToolMode.Line:
			return _lineModeRuler.isOn;
		case RulerToolMode.FaceToFace:
			return _faceToFaceModeRuler.isOn;
		default:
			return _defaultModeRuler.isOn;
		}
	}

	/// <summary>
	/// currentClick picks the instruction step: 0 shows the intro text for the current tool, 2 and
	/// 3 show the follow-up step for the ruler type reported by the preview. Circle types at step 3
	/// and any other click count leave the text as it is.
	/// </summary>
	private void UpdateTextRulerForCurrentMode(int currentClick = 0, RulerPreview.RulerType rulerType = RulerPreview.RulerType.None)
	{
		if (currentClick == 0)
		{
			switch (_currentRulerToolMode)
			{
			case RulerToolMode.None:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerEndDescription");
				break;
			case RulerToolMode.Default:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerAutomaticDescription");
				break;
			case RulerToolMode.Radius:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerRadiusDescription");
				break;
			case RulerToolMode.Line:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerLineDescription1");
				break;
			case RulerToolMode.BetweenPoints:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_Ruler2PointsDescription1");
				break;
			case RulerToolMode.Curve:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerCurveDescription1");
				break;
			case RulerToolMode.Diameter:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerDiameterDescription");
				break;
			case RulerToolMode.Angle:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerAngleDescription1");
				break;
			case RulerToolMode.FaceToFace:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerFaceToFaceDescription");
				break;
			}
		}
		else if (currentClick == 2)
		{
			switch (rulerType)
			{
			case RulerPreview.RulerType.BetweenPoints:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_Ruler2PointsDescription2");
				break;
			case RulerPreview.RulerType.AngleEdge:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerAngleDescription2");
				break;
			}
		}
		else
		{
			if (currentClick != 3)
			{
				return;
			}
			switch (rulerType)
			{
			case RulerPreview.RulerType.LineEdge:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerLineDescription2");
				break;
			case RulerPreview.RulerType.CurveEdge:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_RulerCurveDescription2");
				break;
			case RulerPreview.RulerType.CircleEdge:
			case RulerPreview.RulerType.CircleDiameterEdge:
				break;
			case RulerPreview.RulerType.BetweenPoints:
				_rulerDescriptionText.ChangeLanguageText("INTERNALM3PSYSAZA_Ruler2PointsDescription3");
				break;
			}
		}
	}

	public void StopRulerMode()
	{
		_rulerCustomToggle.ForceChangeToggle(false);
	}

	public void ResetRuler()
	{
		// Removes the ruler animations of the current page, then goes through
		// OnChangeRulerToolMode(None) so the module is stopped and edge display is refreshed, and
		// forces the counters to 0.
		ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Ruler);
		_currentRulerToolMode = RulerToolMode.None;
		OnChangeRulerToolMode(RulerToolMode.None);
		UISetExtensions.Set(_3AxisModeRuler, false, false);
		UpdateRulerNbTexts(0);
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
	}

	/// <summary>
	/// Clears face-to-face mode, cancels the measurement in progress and stops the module before
	/// the tool mode is reset to None.
	/// </summary>
	public void OnClickCancelRuler()
	{
		My3DplayerManager.Instance.IsFaceToFaceModeActive = false;
		ControlerExternalViewer.Instance.CancelRulerModule();
		ControlerExternalViewer.Instance.StopRulerModule();
		OnChangeRulerToolMode(RulerToolMode.None);
	}

	public void OnClickOn3AxisMode(bool value)
	{
		ControlerExternalViewer.Instance.SetRulerModule3AxisOption(value);
	}

	public void UpdateRulerNbTexts(int forceValue = -1)
	{
		if (forceValue == -1)
		{
			_ = RulerPreview.NbRuler;
		}
		foreach (TextMeshProUGUI item in _rulerCounterText)
		{
		}
	}

	public void UpdateMesureUnit()
	{
		// Writes the unit only while the label's parent is active in the hierarchy.
		if (_mesureUnitText.transform.parent.gameObject.activeInHierarchy)
		{
			_mesureUnitText.text = AbstractControler.AbstractInstance.GetCurrentUnitMeasure().ToString();
		}
	}

	/// <summary>
	/// The guards ignore calls whose value already matches the mode. Leaving transform lets the
	/// controller reapply a slice if one is needed; entering it applies the global/local choice
	/// from the toggle and removes any existing slicer.
	/// </summary>
	public void OnClickTranformButton(bool value)
	{
		if (!value && _currentMode == SandboxMode.Transform)
		{
			StartMode(SandboxMode.None);
			ControlerExternalViewer.Instance.CheckAndApplySliceIfNeeded();
		}
		else if (value && _currentMode != SandboxMode.Transform)
		{
			StartMode(SandboxMode.Transform);
			ViewExternalViewer.Instance.SwitchToTransformMode();
			ViewExternalViewer.Instance.SwitchGlobalLocalTransform(_localToggle.isOn);
			ControlerExternalViewer.Instance.StopSlicerModuleAndRemoveExistingSlicer();
		}
	}

	public void OnUpdateToggleAxisGlobalLocalTransform()
	{
		ViewExternalViewer.Instance.SwitchGlobalLocalTransform(_localToggle.isOn);
	}

	/// <summary>
	/// Puts the axis toggles back to global, closes the panel through StartMode(None), then resets
	/// the assembly and removes the transform setters of the current page.
	/// </summary>
	public void ResetTransform()
	{
		UISetExtensions.Set(_globalToggle, true, false);
		UISetExtensions.Set(_localToggle, false, false);
		OnClickOnCloseParametersPanel();
		ControlerExternalViewer.Instance.ResetTransformAssembly();
		ControlerExternalViewer.Instance.RemoveAllTransformSettersInCurrentPage();
	}

	/// <summary>
	/// Like the transform handler, entering removes the slicer and leaving reapplies it if needed.
	/// The level maximum is computed on the first entry only, from the first child of the scene
	/// objects, before the UI is loaded from any stored exploded animation.
	/// </summary>
	public void OnClickExplodedViewButton(bool value)
	{
		My3DplayerManager.Instance.IsFaceToFaceModeActive = false;
		if (!value && _currentMode == SandboxMode.ExplodedView)
		{
			StartMode(SandboxMode.None);
			ControlerExternalViewer.Instance.CheckAndApplySliceIfNeeded();
		}
		else if (value && _currentMode != SandboxMode.ExplodedView)
		{
			StartMode(SandboxMode.ExplodedView);
			if (!_maxLevelExplodedViewInit)
			{
				ComputeLevelMaxForGameObject(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject);
			}
			UpdateExplodedViewUiFromStoredAnimation();
			ControlerExternalViewer.Instance.StopSlicerModuleAndRemoveExistingSlicer();
		}
	}

	public void OnUpdateToggleUseCenterGravity()
	{
	}

	/// <summary>
	/// Loads the sliders from the stored exploded animation, or resets them when there is none, and
	/// then replays the explode animation from the resulting slider values.
	/// </summary>
	private void UpdateExplodedViewUiFromStoredAnimation()
	{
		ExplodedViewParameters explodedViewParametersFromAnimation = ControlerExternalViewer.Instance.AnimationManager.GetExplodedViewParametersFromAnimation();
		if (explodedViewParametersFromAnimation != null)
		{
			SetExplodedViewUIFromParameters(explodedViewParametersFromAnimation);
		}
		else
		{
			ResetExplodedViewUI();
		}
		UpdateExplodedView();
	}

	/// <summary>
	/// Marks the bar modified and regenerates the explode animation on the first scene child from
	/// the distance slider, the level slider truncated to an int, and the centre-of-gravity toggle.
	/// </summary>
	public void UpdateExplodedView()
	{
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
		ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayExplodedViewAnimation(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject, Vector3.one, _explodedViewSlider.value, (int)_explodedViewLevelSlider.value, _isUsingCenterGravityForExplose.isOn);
	}

	public void StopExplodedMode()
	{
		_explodedViewCustomToggle.ForceChangeToggle(false);
	}

	/// <summary>
	/// A depth of -1 is shown as "1" in the label, while the slider maximum is set to -1 itself.
	/// The slider is moved to its new maximum only when the maximum changes.
	/// </summary>
	private void ComputeLevelMaxForGameObject(GameObject gameobject)
	{
		int maxChildrenForGameObject = AbstractControler.AbstractInstance.GetMaxChildrenForGameObject(gameobject);
		if (_explodedViewLevelSlider.maxValue != (float)maxChildrenForGameObject)
		{
			_explodedViewLevelMaxText.text = ((maxChildrenForGameObject == -1) ? "1" : maxChildrenForGameObject.ToString());
			_explodedViewLevelSlider.maxValue = maxChildrenForGameObject;
			UISetExtensions.Set(_explodedViewLevelSlider, _explodedViewLevelSlider.maxValue, false);
		}
		_maxLevelExplodedViewInit = true;
	}

	public void OnClickOnResetExplodedView()
	{
		// The UI is reset before the exploded animations are removed and the panel is closed.
		ResetExplodedViewUI();
		ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Exploded);
		OnClickOnCloseParametersPanel();
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
	}

	private void ResetExplodedViewUI()
	{
		_explodedViewSlider.SetValueWithoutNotify(1f);
		UISetExtensions.Set(_explodedViewLevelSlider, _explodedViewLevelSlider.maxValue, false);
	}

	private void SetExplodedViewUIFromParameters(ExplodedViewParameters parameters)
	{
		UISetExtensions.Set(_explodedViewSlider, parameters._distance, false);
		UISetExtensions.Set(_explodedViewLevelSlider, parameters._levelImpacted, false);
	}

	public void OnClickCrossSectionButton(bool value)
	{
		My3DplayerManager.Instance.IsFaceToFaceModeActive = false;
		if (!value && _currentMode == SandboxMode.CrossSection)
		{
			StartMode(SandboxMode.None);
		}
		else if (value && _currentMode != SandboxMode.CrossSection)
		{
			StartMode(SandboxMode.CrossSection);
			UpdateModelLimitsAndGetUpdatedSliderPosition();
		}
	}

	/// <summary>
	/// The slicer is removed before the cross section is rebuilt, so the inverse state is applied
	/// to a fresh cut; the change is marked as modified.
	/// </summary>
	public void OnClickOnInverseCrossSection()
    {
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
		UpdateCrossSection(endSlider: true, resetLimits: false, setHasModified: true);
	}

	public void OnClickShowSliceOnlyCrossSection()
    {
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        UpdateCrossSection(endSlider: true, resetLimits: false, setHasModified: true);
	}

	/// <summary>
	/// Called while a slider moves: endSlider is false, so nothing is marked as modified until
	/// OnEndCrossSectionSlider runs.
	/// </summary>
	public void OnChangeSlidersCrossSectionValue()
	{
		UpdateCrossSection(endSlider: false, resetLimits: false);
	}


    /// <summary>
    /// plan 0, 1 and 2 select XY, XZ and YZ; any other value keeps the current plane but still runs
    /// the reset below. A new plane always starts at 0° on both angles with its slider in the
    /// middle.
    /// </summary>
    public void OnSelectAxisCrossSectionValue(int plan)
    {
        switch (plan)
        {
            case 0:
                _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
                _planXYBackgroundHighlightGO.SetActive(true);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(false);
                break;
            case 1:
                _currentSelectedPlan = UtilsVariables.Plans.PlanXZ;
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(true);
                _planYZBackgroundHighlightGO.SetActive(false);
                break;
            case 2:
                _currentSelectedPlan = UtilsVariables.Plans.PlanYZ;
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(true);
                break;
        }

        _inputFieldOrientationX.SetTextWithoutNotify("0");
        _inputFieldOrientationY.SetTextWithoutNotify("0");
        _currentCrossSectionOrientationX = 0f;
        _currentCrossSectionOrientationY = 0f;
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        UISetExtensions.Set(_crossSectionSlider, 0.5f, false);
        UpdateCrossSection(true, false, true);
    }

    public void OnSelectAxisCrossSection2Value(int plan)
    {
        switch (plan)
        {
            case 0:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
                _planXY2BackgroundHighlightGO.SetActive(true);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                break;
            case 1:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(true);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                break;
            case 2:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanYZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(true);
                break;
        }

        _inputFieldOrientation2X.SetTextWithoutNotify("0");
        _inputFieldOrientation2Y.SetTextWithoutNotify("0");
        _currentCrossSectionOrientation2X = 0f;
        _currentCrossSectionOrientation2Y = 0f;
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        UISetExtensions.Set(_crossSection2Slider, 0.5f, false);
        UpdateCrossSection(true, false, true);
    }

    /// <summary>
    /// On activation the second plane is chosen to differ from the first: XY gives XZ and XZ gives
    /// XY, while YZ leaves plane 2 as it was. Its angles and slider are reset, and colour and
    /// slice-only are turned off, since they are disabled while two planes cut. On deactivation the
    /// section colour options are shown again. endSlider is false at the end, so this last rebuild
    /// does not mark the bar modified.
    /// </summary>
    public void OnClickSecondCrossSection(bool active)
    {
        if (active)
        {
            //We chose the second cross section axis
            if (_currentSelectedPlan == UtilsVariables.Plans.PlanXY)
            {
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(true);
                _planYZ2BackgroundHighlightGO.SetActive(false);
            }
            else if (_currentSelectedPlan == UtilsVariables.Plans.PlanXZ)
            {
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
                _planXY2BackgroundHighlightGO.SetActive(true);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(false);
            }
            _inputFieldOrientation2X.SetTextWithoutNotify("0");
            _inputFieldOrientation2Y.SetTextWithoutNotify("0");
            _currentCrossSectionOrientation2X = 0f;
            _currentCrossSectionOrientation2Y = 0f;
            AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
			UISetExtensions.Set(_crossSection2Slider, 0.5f, false);
			CloseCrossSectionColorAndSlicePanelAndDisable();
        }
        else
        {
            _sectionColorGameObject.SetActive(true);
        }
        UpdateCrossSection(false, false, true);
    }

	public void OnEndEditInputFieldCrossSectionOrientationX()
	{
        // Unparsable text keeps the previous angle. Values of 360 or more take the remainder, and
        // values below -360 are brought back through the remainder plus 360, for example -400 %
        // 360 = -40, then +40... giving 320. Values between -360 and 360 are kept as typed.
        _currentCrossSectionOrientationX = float.TryParse(_inputFieldOrientationX.text, out float parsedOrientationX) ? parsedOrientationX : _currentCrossSectionOrientationX;
        if (_currentCrossSectionOrientationX >= 360)
        {
            _currentCrossSectionOrientationX %= 360;
        }
        else if (_currentCrossSectionOrientationX < -360)
        {
            _currentCrossSectionOrientationX = (_currentCrossSectionOrientationX % 360) + 360;
        }
        _inputFieldOrientationX.SetTextWithoutNotify(_currentCrossSectionOrientationX.ToString());
		UpdateModelLimitsAndGetUpdatedSliderPosition();
	}

	public void OnEndEditInputFieldCrossSectionOrientationY()
	{
        // Unparsable text keeps the previous angle, and values of 360 or more are reduced by the
        // remainder, for example 400 becomes 40.
        _currentCrossSectionOrientationY = float.TryParse(_inputFieldOrientationY.text, out float parsedOrientationY) ? parsedOrientationY : _currentCrossSectionOrientationY;
        if (_currentCrossSectionOrientationY >= 360)
        {
            _currentCrossSectionOrientationY %= 360;
        }
        else if (_currentCrossSectionOrientationY < -360)
        {
            _currentCrossSectionOrientationY %= 360;
        }
        _inputFieldOrientationY.SetTextWithoutNotify(_currentCrossSectionOrientationY.ToString());
		UpdateModelLimitsAndGetUpdatedSliderPosition();
	}

    public void OnEndEditInputFieldCrossSectionOrientationX2()
    {
        // Same wrapping as the first plane's X angle: -400 gives -40 + 360 = 320 and 725 gives 5.
        _currentCrossSectionOrientation2X = float.TryParse(_inputFieldOrientation2X.text, out float parsedOrientation2X) ? parsedOrientation2X : _currentCrossSectionOrientation2X;
        if (_currentCrossSectionOrientation2X >= 360)
        {
            _currentCrossSectionOrientation2X %= 360;
        }
        else if (_currentCrossSectionOrientation2X < -360)
        {
            _currentCrossSectionOrientation2X = (_currentCrossSectionOrientation2X % 360) + 360;
        }
        _inputFieldOrientation2X.SetTextWithoutNotify(_currentCrossSectionOrientation2X.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    public void OnEndEditInputFieldCrossSectionOrientationY2()
    {
        _currentCrossSectionOrientation2Y = float.TryParse(_inputFieldOrientation2Y.text, out float parsedOrientation2Y) ? parsedOrientation2Y : _currentCrossSectionOrientation2Y;
        if (_currentCrossSectionOrientation2Y >= 360)
        {
            _currentCrossSectionOrientation2Y %= 360;
        }
        else if (_currentCrossSectionOrientation2Y < -360)
        {
            _currentCrossSectionOrientation2Y %= 360;
        }
        _inputFieldOrientation2Y.SetTextWithoutNotify(_currentCrossSectionOrientation2Y.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Adds a step and wraps once into the range 0 to 360, which is enough for steps smaller than a
    /// full turn: 350 + 15 = 365 becomes 5, and 0 - 15 = -15 becomes 345.
    /// </summary>
    public void OnClickButtonOrientationX(int value)
	{
        _currentCrossSectionOrientationX += value;
        if (_currentCrossSectionOrientationX >= 360)
        {
            _currentCrossSectionOrientationX -= 360;
        }
        else if (_currentCrossSectionOrientationX < 0)
        {
            _currentCrossSectionOrientationX += 360;
        }
        _inputFieldOrientationX.SetTextWithoutNotify(_currentCrossSectionOrientationX.ToString());
		UpdateModelLimitsAndGetUpdatedSliderPosition();
	}

	public void OnClickButtonOrientationY(int value)
	{
        _currentCrossSectionOrientationY += value;
        if (_currentCrossSectionOrientationY >= 360)
        {
            _currentCrossSectionOrientationY -= 360;
        }
        else if (_currentCrossSectionOrientationY < 0)
        {
            _currentCrossSectionOrientationY += 360;
        }
        _inputFieldOrientationY.SetTextWithoutNotify(_currentCrossSectionOrientationY.ToString());
		UpdateModelLimitsAndGetUpdatedSliderPosition();
	}

    public void OnClickButtonOrientationX2(int value)
    {
        _currentCrossSectionOrientation2X += value;
        if (_currentCrossSectionOrientation2X >= 360)
        {
            _currentCrossSectionOrientation2X -= 360;
        }
        else if (_currentCrossSectionOrientation2X < 0)
        {
            _currentCrossSectionOrientation2X += 360;
        }
        _inputFieldOrientation2X.SetTextWithoutNotify(_currentCrossSectionOrientation2X.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    public void OnClickButtonOrientationY2(int value)
    {
        _currentCrossSectionOrientation2Y += value;
        if (_currentCrossSectionOrientation2Y >= 360)
        {
            _currentCrossSectionOrientation2Y -= 360;
        }
        else if (_currentCrossSectionOrientation2Y < 0)
        {
            _currentCrossSectionOrientation2Y += 360;
        }
        _inputFieldOrientation2Y.SetTextWithoutNotify(_currentCrossSectionOrientation2Y.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// When there is no stored cross-section animation the UI starts from its defaults. The rebuild
    /// asks for the limits to be reset but does not mark the bar modified.
    /// </summary>
    private void UpdateModelLimitsAndGetUpdatedSliderPosition()
	{
		if (ControlerExternalViewer.Instance.AnimationManager.GetCrossSectionParametersFromAnimation() == null)
		{
			ResetCrossSectionUI();
		}
		UpdateCrossSection(endSlider: true, resetLimits: true, setHasModified: false);
	}

	/// <summary>
	/// The modified flag is raised only when both setHasModified and endSlider are set. Each plane
	/// maps to a normal: XY to (0,0,-1), XZ to (0,-1,0) and YZ to (1,0,0), with a zero vector when
	/// no case matches. The slice colour is passed only while the colour toggle is on, and null
	/// otherwise.
	/// </summary>
	private void UpdateCrossSection(bool endSlider = false, bool resetLimits = false, bool setHasModified = true)
	{
		if (setHasModified && endSlider)
		{
			ViewExternalViewer.Instance.SetHasModificationInstantBar();
		}
        Vector3 vector;
        vector = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan)
        {
            case UtilsVariables.Plans.PlanXY:
                vector = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector = new Vector3(1f, 0f, 0f);
                break;
        }

        Vector3 vector2;
        vector2 = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan2)
        {
            case UtilsVariables.Plans.PlanXY:
                vector2 = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector2 = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector2 = new Vector3(1f, 0f, 0f);
                break;
        }
        Debug.Log("1111");
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayCrossSectionAnimation(_secondCuttingActive, vector, _orientationX, _orientationY, vector2, _orientationX2, _orientationY2, 
            _currentPositionSection1, _currentPositionSection2, _inverseCrossSectionToggle.isOn, _inverseCrossSection2Toggle.isOn, (_useColorCrossSectionSliceToggle.isOn ? new Color?(_currentColor) : null), _sliceOnlyToggle.isOn, 
            endSlider, resetLimits, _currentSelectedPlan, _currentSelectedPlan2, 0f, 0f);
	}

	/// <summary>
	/// Sends the same cross-section call as UpdateCrossSection with endSlider true and resetLimits
	/// false, and always marks the bar modified first.
	/// </summary>
	public void OnEndCrossSectionSlider(float value)
	{
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
        Vector3 vector;
        vector = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan)
        {
            case UtilsVariables.Plans.PlanXY:
                vector = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector = new Vector3(1f, 0f, 0f);
                break;
        }

        Vector3 vector2;
        vector2 = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan2)
        {
            case UtilsVariables.Plans.PlanXY:
                vector2 = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector2 = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector2 = new Vector3(1f, 0f, 0f);
                break;
        }
        Debug.Log("22222");
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayCrossSectionAnimation(_secondCuttingActive, vector, _orientationX, _orientationY, vector2, _orientationX2, _orientationY2,
            _currentPositionSection1, _currentPositionSection2, _inverseCrossSectionToggle.isOn, _inverseCrossSection2Toggle.isOn, (_useColorCrossSectionSliceToggle.isOn ? new Color?(_currentColor) : null), _sliceOnlyToggle.isOn,
            true, false, _currentSelectedPlan, _currentSelectedPlan2, 0f, 0f);
    }

    public void OnEndCrossSectionSlider2(float value)
	{
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
        Vector3 vector;
        vector = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan)
        {
            case UtilsVariables.Plans.PlanXY:
                vector = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector = new Vector3(1f, 0f, 0f);
                break;
        }

        Vector3 vector2;
        vector2 = new Vector3(0f, 0f, 0f);
        switch (_currentSelectedPlan2)
        {
            case UtilsVariables.Plans.PlanXY:
                vector2 = new Vector3(0f, 0f, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                vector2 = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                vector2 = new Vector3(1f, 0f, 0f);
                break;
        }
        Debug.Log("3333");
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayCrossSectionAnimation(_secondCuttingActive, vector, _orientationX, _orientationY, vector2, _orientationX2, _orientationY2,
            _currentPositionSection1, _currentPositionSection2, _inverseCrossSectionToggle.isOn, _inverseCrossSection2Toggle.isOn, (_useColorCrossSectionSliceToggle.isOn ? new Color?(_currentColor) : null), _sliceOnlyToggle.isOn,
            true, false, _currentSelectedPlan, _currentSelectedPlan2, 0f, 0f);
    }

    public void StopCrossSectionMode()
	{
		_crossSectionCustomToggle.ForceChangeToggle(false);
	}

	/// <summary>
	/// Besides removing the cross-section animations, this turns off the global clip shader
	/// keywords so materials stop clipping, then closes the panel.
	/// </summary>
	public void OnClickOnResetCrossSection()
	{
		ResetCrossSectionUI();
		ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);
		if (Shader.IsKeywordEnabled("CLIP_PLANE"))
		{
			Shader.DisableKeyword("CLIP_PLANE");
        }
		if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
		{
			Shader.DisableKeyword("CLIP_TWO_PLANES");
		}
		OnClickOnCloseParametersPanel();
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
	}

	/// <summary>
	/// Both planes go back to XY at the middle slider position with 0° angles; inverse, second
	/// plane, slice-only and colour are cleared, and the second section panel is closed.
	/// </summary>
	public void ResetCrossSectionUI()
	{
		UISetExtensions.Set(_crossSectionSlider, 0.5f, false);
        UISetExtensions.Set(_crossSection2Slider, 0.5f, false);
        _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
        _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
        _inputFieldOrientationX.SetTextWithoutNotify("0");
        _inputFieldOrientationY.SetTextWithoutNotify("0");
        _inputFieldOrientation2X.SetTextWithoutNotify("0");
        _inputFieldOrientation2Y.SetTextWithoutNotify("0");
        _currentCrossSectionOrientationX = 0f;
        _currentCrossSectionOrientationY = 0f;
        _currentCrossSectionOrientation2X = 0f;
        _currentCrossSectionOrientation2Y = 0f;
        _planXYBackgroundHighlightGO.SetActive(true);
        _planXZBackgroundHighlightGO.SetActive(false);
        _planYZBackgroundHighlightGO.SetActive(false);
        _planXY2BackgroundHighlightGO.SetActive(true);
        _planXZ2BackgroundHighlightGO.SetActive(false);
        _planYZ2BackgroundHighlightGO.SetActive(false);
        UISetExtensions.Set(_inverseCrossSectionToggle, false, false);
        UISetExtensions.Set(_inverseCrossSection2Toggle, false, false);
		UISetExtensions.Set(_secondCuttingToggle, false, false);
		UISetExtensions.Set(_sliceOnlyToggle, false, false);
		UISetExtensions.Set(_useColorCrossSectionSliceToggle, false, false);
		_sectionColorButton.gameObject.SetActive(value: false);
		_crossSectionPanel.ForceCloseSection2(false);
    }

	/// <summary>
	/// When several plane flags are set, YZ wins over XZ and XZ over XY; when none is set, the
	/// previous plane is kept. The angle fields are set through text, which unlike
	/// SetTextWithoutNotify raises their value-changed events. A second plane turns colour and
	/// slice-only off before the final rebuild.
	/// </summary>
	private void SetCrossSectionUIFromParameters(CrossSectionParameters parameters)
	{
		UISetExtensions.Set(_crossSectionSlider, parameters._positionSlider, false);
        UISetExtensions.Set(_crossSection2Slider, parameters._positionSlider2, false);
        if (parameters._planYZ)
        {
            _currentSelectedPlan = UtilsVariables.Plans.PlanYZ;
            _planXYBackgroundHighlightGO.SetActive(false);
            _planXZBackgroundHighlightGO.SetActive(false);
            _planYZBackgroundHighlightGO.SetActive(true);
        }
        else if (parameters._planXZ)
        {
            _currentSelectedPlan = UtilsVariables.Plans.PlanXZ;
            _planXYBackgroundHighlightGO.SetActive(false);
            _planXZBackgroundHighlightGO.SetActive(true);
            _planYZBackgroundHighlightGO.SetActive(false);
        }
        else if (parameters._planXY)
        {
            _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
            _planXYBackgroundHighlightGO.SetActive(true);
            _planXZBackgroundHighlightGO.SetActive(false);
            _planYZBackgroundHighlightGO.SetActive(false);
        }

        if (parameters._planYZ2)
        {
            _currentSelectedPlan2 = UtilsVariables.Plans.PlanYZ;
            _planXY2BackgroundHighlightGO.SetActive(false);
            _planXZ2BackgroundHighlightGO.SetActive(false);
            _planYZ2BackgroundHighlightGO.SetActive(true);
        }
        else if (parameters._planXZ2)
        {
            _currentSelectedPlan2 = UtilsVariables.Plans.PlanXZ;
            _planXY2BackgroundHighlightGO.SetActive(false);
            _planXZ2BackgroundHighlightGO.SetActive(true);
            _planYZ2BackgroundHighlightGO.SetActive(false);
        }
        else if (parameters._planXY2)
        {
            _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
            _planXY2BackgroundHighlightGO.SetActive(true);
            _planXZ2BackgroundHighlightGO.SetActive(false);
            _planYZ2BackgroundHighlightGO.SetActive(false);
        }

        UISetExtensions.Set(_inverseCrossSectionToggle, parameters._isInversed, false);
        UISetExtensions.Set(_inverseCrossSection2Toggle, parameters._isInversed2, false);
        UISetExtensions.Set(_sliceOnlyToggle, parameters._sectionOnly, false);
		UISetExtensions.Set(_useColorCrossSectionSliceToggle, parameters._colorSection.HasValue, false);
		_sectionColorButton.gameObject.SetActive(parameters._colorSection.HasValue);
		_currentColor = (parameters._colorSection.HasValue ? parameters._colorSection.Value : _rulerDefaultColor);
		UISetExtensions.Set(_secondCuttingToggle, parameters._secondCuttingPlan, false);
        _crossSectionPanel.ForceCloseSection2(parameters._secondCuttingPlan);
		_inputFieldOrientationX.text = parameters._orientationX.ToString();
		_inputFieldOrientationY.text = parameters._orientationY.ToString();

        _inputFieldOrientation2X.text = parameters._orientationX2.ToString();
        _inputFieldOrientation2Y.text = parameters._orientationY2.ToString();

        if (parameters._secondCuttingPlan)
        {
            CloseCrossSectionColorAndSlicePanelAndDisable();
        }

		UpdateCrossSection(endSlider: true);
	}

	public void OnClickUseColorCrossSection()
	{
		// The colour button follows the toggle, and the rebuild sends the colour only while the
		// toggle is on.
		_sectionColorButton.gameObject.SetActive(_useColorCrossSectionSliceToggle.isOn);
		UpdateCrossSection(endSlider: true);
	}

	private void OnValidateCrossSectionColor(Color color)
	{
		_currentColor = new Color(color.r, color.g, color.b, color.a);
		_sectionColorButton.targetGraphic.color = _currentColor;
		UpdateCrossSection(endSlider: true);
	}

	/// <summary>
	/// Saves the current colour for cancel and sends each colour panel update to the cross-section
	/// slice colour.
	/// </summary>
	public void OnClickColorCrossSectionButton()
	{
		_backupColor = _currentColor;
		_colorPanel.SetPanel(_backupColor, false);
		_colorPanel.OnUpdateColor = UpdateColor;
	}

	public void UpdateColor(bool notUsed)
	{
		OnValidateCrossSectionColor(_colorPanel.ActualColor);
	}

	/// <summary>
	/// Turns colour and slice-only off, hides their options and removes the slicer before
	/// rebuilding, so no slice from a single-plane cut is kept.
	/// </summary>
	private void CloseCrossSectionColorAndSlicePanelAndDisable()
	{
		UISetExtensions.Set(_useColorCrossSectionSliceToggle, false, false);
		UISetExtensions.Set(_sliceOnlyToggle, false, false);
		_sectionColorGameObject.SetActive(value: false);
		AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
		UpdateCrossSection(endSlider: true);
	}

	/// <summary>
	/// Leaving stops the annotation module before StartMode(None), which would also stop it through
	/// StopCurrentMode; entering fills the panel from the selected annotation.
	/// </summary>
	public void OnClickAnnotationButton(bool value)
	{
		My3DplayerManager.Instance.IsFaceToFaceModeActive = false;
		if (!value && _currentMode == SandboxMode.Annotation)
		{
			ControlerExternalViewer.Instance.StopAnnotationModule();
			StartMode(SandboxMode.None);
		}
		else if (value && _currentMode != SandboxMode.Annotation)
		{
			StartMode(SandboxMode.Annotation);
			UpateAnnotationPanel();
		}
	}

	public void UpdateSelectedAnnotationIndex()
	{
		UpateAnnotationPanel();
	}

	/// <summary>
	/// Without a user name only the name prompt is shown. An index of -1 means a new annotation and
	/// clears the form. An index at or past the number of annotations on the page logs an error,
	/// clears the form and forces the selection back to -1.
	/// </summary>
	private void UpateAnnotationPanel()
	{
		if (string.IsNullOrEmpty(My3DplayerManager.Instance.UserName))
		{
			DisplayAskUserNameAnnotationPanel(show: true);
			return;
		}
		DisplayAskUserNameAnnotationPanel(show: false);
		_gameObjectAnnotation = null;
		int selectedAnnotationIndex = ViewExternalViewer.Instance.GetSelectedAnnotationIndex();
		if (selectedAnnotationIndex == -1)
		{
			ResetAnnotationUI();
		}
		else
		{
			List<ModelScene3DAnimation> allAnimationsOfTypeInCurrentPage = ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation);
			if (selectedAnnotationIndex < allAnimationsOfTypeInCurrentPage.Count)
			{
				SetAnnotationParametersForAnnotationAnimation((ModelScene3DAnnotationAnimation)allAnimationsOfTypeInCurrentPage[selectedAnnotationIndex]);
			}
			else
			{
				Debug.LogError("Out of range for the annotation selected, create new annotation");
				ResetAnnotationUI();
				ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
			}
		}
		OnOpeningAnnotationPanel();
	}

	/// <summary>
	/// Copies the stored annotation into the fields used by UpdateAnnotation. The dates are file
	/// times held as doubles, cast to long and shown as dd/MM/yy HH:mm followed by the user's name.
	/// The colour toggle is on only when the background differs from the default grey.
	/// </summary>
	private void SetAnnotationParametersForAnnotationAnimation(ModelScene3DAnnotationAnimation animation)
	{
		_gameObjectAnnotation = animation.m_GameObject;
		_startline = animation.m_lineStartPoint;
		_endline = animation.m_lineEndPoint;
		_gameObjectRecursiveNameAnnotation = animation.m_fullNameGameObject;
		_targetName.SetText(animation.m_GameObject.name);
		_creationNameBack = animation.m_creatorName;
		_creation.SetText(DateTime.FromFileTime((long)animation.m_creationDate).ToString("dd/MM/yy HH:mm") + " - " + animation.m_creatorName);
		_creationDateBack = animation.m_creationDate;
		_lastUpdate.SetText(DateTime.FromFileTime((long)animation.m_lastUpdateDate).ToString("dd/MM/yy HH:mm") + " - " + animation.m_lastUpdateName);
		_annotationMessageInputField.SetTextWithoutNotify(animation.m_message);
		_metadataInsertButton.SetActive(AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(_gameObjectRecursiveNameAnnotation));
		_positionButtonText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AnnotationReposition"), true);
		_newannotationButton.SetActive(true);
		_useColorAnnotationToggle.SetIsOnWithoutNotify(animation.m_backgroundColor != _annotationDefaultColor);
		_annotationColorButton.gameObject.SetActive(_useColorAnnotationToggle.isOn);
		_annotationColorButton.targetGraphic.color = animation.m_backgroundColor;
		_currentColor = animation.m_backgroundColor;
	}

	/// <summary>
	/// Does nothing until a target object is set. With no selection a new annotation is created
	/// with the current user and time as both creator and editor; otherwise the selected one is
	/// rewritten with its original creator and creation time kept and the current user as last
	/// editor.
	/// </summary>
	private void UpdateAnnotation()
	{
		if (_gameObjectAnnotation != null)
		{
			_lastUpdate.SetText(DateTime.FromFileTime(DateTime.Now.ToFileTime()).ToString("dd/MM/yy HH:mm") + " - " + My3DplayerManager.Instance.UserName);
			int selectedAnnotationIndex = ViewExternalViewer.Instance.GetSelectedAnnotationIndex();
			if (selectedAnnotationIndex == -1)
			{
				ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayAnnotationAnimation(_gameObjectAnnotation, _startline, _endline, _annotationMessageInputField.text, _useColorAnnotationToggle.isOn ? _currentColor : _annotationDefaultColor, My3DplayerManager.Instance.UserName, DateTime.Now.ToFileTime());
			}
			else
			{
				ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayAnnotationAnimation(_gameObjectAnnotation, _startline, _endline, _annotationMessageInputField.text, _useColorAnnotationToggle.isOn ? _currentColor : _annotationDefaultColor, _creationNameBack, _creationDateBack, My3DplayerManager.Instance.UserName, DateTime.Now.ToFileTime(), selectedAnnotationIndex);
			}
			ViewExternalViewer.Instance.UpdateSettingsMenuAnnotationsPanel();
			ViewExternalViewer.Instance.SetHasModificationInstantBar();
		}
	}

	/// <summary>
	/// Clears every field for a blank form, turns the colour and position toggles off and deselects
	/// any annotation.
	/// </summary>
	private void ResetAnnotationUI()
	{
		ControlerExternalViewer.Instance.StopAnnotationModule();
		_newannotationButton.SetActive(false);
		_gameObjectRecursiveNameAnnotation = null;
		_gameObjectAnnotation = null;
		_creationDateBack = -1.0;
		_creationNameBack = "";
		_annotationMessageInputField.SetTextWithoutNotify("");
		UISetExtensions.Set(_useColorAnnotationToggle, false, false);
		_targetName.SetText("");
		_creation.SetText("");
		_lastUpdate.SetText("");
		_annotationColorButton.targetGraphic.color = _annotationDefaultColor;
		_annotationColorButton.gameObject.SetActive(value: false);
		_metadataInsertButton.SetActive(value: false);
		UISetExtensions.Set(_positionAnnotationToggle, false, false);
		_positionButtonText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AnnotationPosition"), true);
		ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
	}

	/// <summary>
	/// Unlike ResetAnnotationUI, this keeps the colour choice and turns the position toggle on
	/// through isOn, which raises its value-changed event so placement can start straight away.
	/// </summary>
	private void SetAnnotationUIOnNew()
	{
		ControlerExternalViewer.Instance.StopAnnotationModule();
		_newannotationButton.SetActive(false);
		_gameObjectRecursiveNameAnnotation = null;
		_gameObjectAnnotation = null;
		_creationDateBack = -1.0;
		_creationNameBack = "";
		_annotationMessageInputField.SetTextWithoutNotify("");
		_targetName.SetText("");
		_creation.SetText("");
		_lastUpdate.SetText("");
		_metadataInsertButton.SetActive(value: false);
		_positionAnnotationToggle.isOn = true;
		_positionButtonText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AnnotationPosition"), true);
		ViewExternalViewer.Instance.ForceSelectAnnotationIndex(-1);
	}

	public void OnClickOnNewAnnotation()
	{
		SetAnnotationUIOnNew();
	}

	/// <summary>
	/// On, starts the placement module and registers the callback that receives the picked object
	/// and line; off, stops the module.
	/// </summary>
	public void OnClickPositionAnnotationButton(bool isOn)
	{
		if (isOn)
		{
			ControlerExternalViewer.Instance.StartNewAnnotationModule();
			ControlerExternalViewer.Instance.SubscribeAnnotationEndCallback(SetCurrentAnnotationTargetStartAndEndLine);
		}
		else
		{
			ControlerExternalViewer.Instance.StopAnnotationModule();
		}
	}

	/// <summary>
	/// Placement callback: turns the position toggle off, stores the target, its path and its line
	/// ends, shows the metadata button when the path has metadata, and saves the annotation.
	/// </summary>
	private void SetCurrentAnnotationTargetStartAndEndLine(GameObject gameobject, Vector3 startPosition, Vector3 endposition)
	{
		UISetExtensions.Set(_positionAnnotationToggle, false, false);
		_gameObjectAnnotation = gameobject;
		_gameObjectRecursiveNameAnnotation = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(gameobject);
		_startline = startPosition;
		_endline = endposition;
		_targetName.SetText(gameobject.name);
		_metadataInsertButton.SetActive(AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(_gameObjectRecursiveNameAnnotation));
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
		UpdateAnnotation();
	}

	public void OnClickOnInsertMetadataButton()
	{
		// Appends the formatted metadata after a space, then saves.
		UISetExtensions.Set(_annotationMessageInputField, _annotationMessageInputField.text + " " + GetFormattedMetadata(_gameObjectRecursiveNameAnnotation));
		UpdateAnnotation();
	}

	/// <summary>
	/// Stored messages use &lt;br&gt; for line breaks; editing switches them to newlines, and
	/// OnEndEditingMessageAnnotation turns them back, so "a&lt;br&gt;b" is edited as two lines.
	/// </summary>
	public void OnSelectEditingMessageAnnotation()
	{
		UISetExtensions.Set(_annotationMessageInputField, _annotationMessageInputField.text.Replace("<br>", "\n"));
	}

	public void OnChangeMessageAnnotation()
	{
		UpdateAnnotation();
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
	}

	public void OnEndEditingMessageAnnotation()
	{
		UISetExtensions.Set(_annotationMessageInputField, _annotationMessageInputField.text.Replace("\n", "<br>"));
		UpdateAnnotation();
	}

	public void ResetAnnotation()
	{
		UpdateAnnotationNbTexts(0);
		ResetAnnotationUI();
		ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Annotation);
		OnClickOnCloseParametersPanel();
		ViewExternalViewer.Instance.SetHasModificationInstantBar();
	}

	/// <summary>
	/// Builds one line per metadata entry as "[Type] Title : Value", leaving out the bracket part
	/// when Type is empty, and removes the trailing newline. A null or empty path, or a path
	/// without metadata, returns an empty string.
	/// </summary>
	private string GetFormattedMetadata(string recursiveNameObject)
	{
		string text = "";
		if (!string.IsNullOrEmpty(recursiveNameObject) && AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(recursiveNameObject))
		{
			List<Metadata> metadataForObject = AbstractControler.AbstractInstance.GetMetadataForObject(recursiveNameObject);
			if (metadataForObject != null)
			{
				foreach (Metadata item in metadataForObject)
				{
					text = text + ((item.Type != string.Empty) ? ("[" + item.Type + "] ") : "") + item.Title + " : " + item.Value + "\n";
				}
				if (text != "")
				{
					text = text.Remove(text.Length - 1, 1);
				}
			}
		}
		return text;
	}

	/// <summary>
	/// -1 counts the annotations of the current page; any other value is shown as is, and zero
	/// shows as an empty label.
	/// </summary>
	public void UpdateAnnotationNbTexts(int forceValue = -1)
	{
		int annotationCount = ((forceValue != -1) ? forceValue : ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation).Count);
		foreach (TextMeshProUGUI item in _annotationCounterText)
		{
			item.SetText((annotationCount == 0) ? "" : annotationCount.ToString());
		}
	}

	/// <summary>
	/// Saves the annotation with or without its custom colour, then shows or hides the colour
	/// button to match the toggle.
	/// </summary>
	public void OnClickUseColorAnnotation()
	{
		UpdateAnnotation();
		OnOpeningAnnotationPanel();
	}

	private void OnValidateAnnotationColor(Color color)
	{
		_currentColor = new Color(color.r, color.g, color.b, color.a);
		_annotationColorButton.targetGraphic.color = _currentColor;
		UpdateAnnotation();
	}

	/// <summary>
	/// Saves the current colour for cancel and sends each colour panel update to the annotation
	/// background.
	/// </summary>
	public void OnClickColorAnnotationButton()
	{
		_backupColor = _currentColor;
		_colorPanel.SetPanel(_backupColor, false);
		_colorPanel.OnUpdateColor = UpdateAnnotationColor;
	}

	public void UpdateAnnotationColor(bool notUsed)
	{
		OnValidateAnnotationColor(_colorPanel.ActualColor);
	}

	private void OnOpeningAnnotationPanel()
	{
		_annotationColorButton.gameObject.SetActive(_useColorAnnotationToggle.isOn);
	}

	public void DisplayAskUserNameAnnotationPanel(bool show)
	{
		_annotationUserNamePanel.SetActive(show);
		_annotationParametersPanel.SetActive(!show);
	}

	/// <summary>
	/// A non-empty name is stored globally and the panel is rebuilt; an empty one only logs a
	/// warning and keeps the prompt.
	/// </summary>
	public void OnClickValidateUserName()
	{
		if (!string.IsNullOrEmpty(_annotationUserNameInputField.text))
		{
			My3DplayerManager.Instance.UserName = _annotationUserNameInputField.text;
			DisplayAskUserNameAnnotationPanel(show: false);
			UpateAnnotationPanel();
		}
		else
		{
			Debug.LogWarning("Empty user name");
		}
	}

	public void OnClickValidateColor()
	{
		UpdateColorFromColorPanel(_colorPanel.ActualColor);
	}

	public void OnClickCancelColor()
	{
		UpdateColorFromColorPanel(_backupColor);
	}

	/// <summary>
	/// Applies the colour according to the open mode and shows that mode's sub panel again; in
	/// other modes nothing happens.
	/// </summary>
	private void UpdateColorFromColorPanel(Color color)
	{
		if (_currentMode == SandboxMode.Annotation)
		{
			OnValidateAnnotationColor(color);
			_annotationParametersSubPanel.SetActive(value: true);
		}
		else if (_currentMode == SandboxMode.CrossSection)
		{
			OnValidateCrossSectionColor(color);
			_crossSectionParametersSubPanel.SetActive(value: true);
		}
	}

	private void UpdateParametersPanelForCurrentMode()
	{
		if (_currentMode != SandboxMode.None)
		{
			// Picks the title key from the current mode, with transform as the fallback for any
			// mode not listed.
			_titleParametersPanel.ChangeLanguageText((_currentMode == SandboxMode.CrossSection) ? "INTERNALM3PSYSAZA_CrossSectionParameters" : ((_currentMode == SandboxMode.ExplodedView) ? "INTERNALM3PSYSAZA_ExplodedViewParameters" : ((_currentMode == SandboxMode.Ruler) ? "INTERNALM3PSYSAZA_RulerParameters" : ((_currentMode == SandboxMode.Annotation) ? "INTERNALM3PSYSAZA_AnnotationsTools" : "INTERNALM3PSYSAZA_TransformParameters"))));
			_crossSectionParametersSubPanel.SetActive(_currentMode == SandboxMode.CrossSection);
			// In cross-section mode the controls are loaded from the stored animation when there
			// is one, which also replays it through UpdateCrossSection.
			if (_currentMode == SandboxMode.CrossSection)
			{
				CrossSectionParameters crossSectionParametersFromAnimation = ControlerExternalViewer.Instance.AnimationManager.GetCrossSectionParametersFromAnimation();
				if (crossSectionParametersFromAnimation != null)
				{
					SetCrossSectionUIFromParameters(crossSectionParametersFromAnimation);
				}
			}
			_explodedViewParametersSubPanel.SetActive(_currentMode == SandboxMode.ExplodedView);
			_transformSubPanel.SetActive(_currentMode == SandboxMode.Transform);
			_rulerSubPanel.SetActive(_currentMode == SandboxMode.Ruler);
			_annotationParametersSubPanel.SetActive(_currentMode == SandboxMode.Annotation);
			_colorSubPanel.SetActive(value: false);
			ViewExternalViewer.Instance.CloseSettingsMenuSelectionPagePanel();
		}
		_parametersPanel.SetActive(_currentMode != SandboxMode.None);
	}

	public void OnClickOnCloseParametersPanel()
	{
		// Exploded view and transform remove the slicer when they open, so closing from them lets
		// the controller reapply it before the mode is cleared.
		if (_currentMode == SandboxMode.ExplodedView || _currentMode == SandboxMode.Transform)
		{
			ControlerExternalViewer.Instance.CheckAndApplySliceIfNeeded();
		}
		StartMode(SandboxMode.None);
	}

	public bool IsContainerToolsIsActive()
	{
		return _parametersPanel.activeSelf;
	}

	private void InstantiateCameraGizmo()
	{
		UnityEngine.Object.Instantiate(_cameraTransformGizmoPrefab).GetComponent<TransformGizmo>();
	}

	private void InstantiateRawImageGizmo()
	{
		// The instance is parented to the enclosing canvas with worldPositionStays false, so it
		// keeps its local layout values. Moving it last and then one index back places it just
		// before the canvas's previously last child. Its position then depends on whether the
		// instant bar is shown.
		_rawImageGizmoRectransorm = UnityEngine.Object.Instantiate(_rawImageGizmoPrefab).GetComponent<RectTransform>();
		Debug.Log("_rawImageGizmoRectransorm " + _rawImageGizmoRectransorm.anchoredPosition.ToString());
		_rawImageGizmoRectransorm.SetParent(GetComponentInParent<Canvas>().transform, worldPositionStays: false);
		_rawImageGizmoRectransorm.transform.SetAsLastSibling();
		_rawImageGizmoRectransorm.transform.SetSiblingIndex(_rawImageGizmoRectransorm.transform.GetSiblingIndex() - 1);
		MovePositionDownRawImageGizmo(!ViewExternalViewer.Instance.IsGameObjectActifInstantBar(), false);
	}

	public void MovePositionRawImageGizmo(bool isDefaultPosition = true)
	{
		_rawImageGizmoRectransorm.anchoredPosition = (isDefaultPosition ? _defaultPositionRawImageGizmo : _shiftDownPositionRawImageGizmo);
	}

	/// <summary>
	/// y is 0 when the instant bar is closed and 150 otherwise; x is 450 when the tree view is open
	/// and 150 otherwise. For example, bar closed and tree open gives (450, 0). The null check
	/// allows calls before the gizmo has been created.
	/// </summary>
	public void MovePositionDownRawImageGizmo(bool isInstantBarClose, bool isTreeViewOpen)
	{
		Vector3 vector = _defaultPositionRawImageGizmo;
		vector = ((!isInstantBarClose) ? new Vector3(vector.x, _defaultPositionRawImageGizmo.y) : new Vector3(vector.x, _shiftDownPositionRawImageGizmo.y));
		vector = ((!isTreeViewOpen) ? new Vector3(_defaultPositionRawImageGizmo.x, vector.y) : new Vector3(_shiftRightPositionRawImageGizmo.x, vector.y));
		if (_rawImageGizmoRectransorm != null)
		{
			_rawImageGizmoRectransorm.anchoredPosition = vector;
		}
    }
}
