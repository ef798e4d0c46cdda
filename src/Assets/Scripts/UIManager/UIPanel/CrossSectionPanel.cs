/*
 * Drives a panel that sets up one or two cutting planes on the loaded model, each taken from a
 * fixed axis plane, a face clicked in the scene, or a gizmo drag. Plane choice, base position and
 * picked normal live in fields, while angles and offsets live in input-field text mirrored by
 * float fields. UpdateCrossSection turns this state into normals and positions, rejects parallel
 * pairs, passes everything to the animation manager and places a lazily created gizmo. Face
 * picking runs as a per-frame coroutine that highlights the coplanar triangles under the cursor
 * and, on a click, stores the hit point and normal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Depends on the GlobalModelManager, ControlerExternalViewer, ViewExternalViewer,
/// AbstractControler, AbstractView, InternalLangManager and CameraManager instances being available
/// whenever its handlers run.
/// </summary>
public class CrossSectionPanel : MonoBehaviour
{
    #region Serialize Fields
    /// <summary>
    /// _section1GO and _section2GO are the collapsible bodies for plane 1 and plane 2;
    /// _extendSection2GO is shown and hidden together with _section2GO by the section 2 handlers.
    /// </summary>
    [SerializeField] GameObject _section1GO;
    [SerializeField] GameObject _section2GO;
    [SerializeField] GameObject _extendSection2GO;

    /// <summary>
    /// Toggle states are read live by UpdateCrossSection on each call, so changing one and then
    /// calling an update is enough to apply it.
    /// </summary>
    [SerializeField] Toggle _inverseCrossSectionToggle;
    [SerializeField] Toggle _inverseCrossSection2Toggle;
    [SerializeField] Toggle _sliceOnlyToggle;
    [SerializeField] Toggle _useColorCrossSectionSliceToggle;
    [SerializeField] Button _sectionColorButton;
    /// <summary>
    /// Its isOn value is the only source of _secondCuttingActive; no field in this class stores
    /// whether the second plane is in use.
    /// </summary>
    [SerializeField] Toggle _secondCuttingToggle;
    [SerializeField] GameObject _sectionColorGameObject;

    /// <summary>
    /// Selection markers: one per axis choice for each plane, plus one per plane for a picked face
    /// (_plan1 and _plan2); the selection code switches one of a plane's four on and the other
    /// three off.
    /// </summary>
    [SerializeField] GameObject _planXYBackgroundHighlightGO;
    [SerializeField] GameObject _planXZBackgroundHighlightGO;
    [SerializeField] GameObject _planYZBackgroundHighlightGO;
    [SerializeField] GameObject _plan1BackgroundHighlightGO;
    [SerializeField] GameObject _planXY2BackgroundHighlightGO;
    [SerializeField] GameObject _planXZ2BackgroundHighlightGO;
    [SerializeField] GameObject _planYZ2BackgroundHighlightGO;
    [SerializeField] GameObject _plan2BackgroundHighlightGO;
    /// <summary>
    /// Orientation and offset input fields; their text is the value sent to the animation, read
    /// through the parsing properties below, so it must stay numeric text.
    /// </summary>
    [SerializeField] TMP_InputField _inputFieldOrientationX;
    [SerializeField] Button _buttonDownOrientationX;
    [SerializeField] Button _buttonUpOrientationX;
    [SerializeField] TMP_InputField _inputFieldOrientationY;
    [SerializeField] Button _buttonDownOrientationY;
    [SerializeField] Button _buttonUpOrientationY;

    [SerializeField] TMP_InputField _inputFieldOrientation2X;
    [SerializeField] Button _buttonDownOrientation2X;
    [SerializeField] Button _buttonUpOrientation2X;
    [SerializeField] TMP_InputField _inputFieldOrientation2Y;
    [SerializeField] Button _buttonDownOrientation2Y;
    [SerializeField] Button _buttonUpOrientation2Y;
    /// <summary>
    /// Offset of each plane along its own normal; UpdateCrossSection multiplies the normal by this
    /// value.
    /// </summary>
    [SerializeField] TMP_InputField _InputFieldMoveSection;
    [SerializeField] TMP_InputField _InputFieldMoveSection2;

    /// <summary>
    /// Labels of the face-pick buttons, switched between localized strings by the pick handlers and
    /// by the picking coroutine after a click.
    /// </summary>
    [SerializeField] TextMeshProUGUI _plan1TextMeshPro;
    [SerializeField] TextMeshProUGUI _plan2TextMeshPro;

    /// <summary>
    /// Instantiated once, on the first UpdateCrossSection call that reaches the gizmo step.
    /// </summary>
    [SerializeField] GameObject _crossSectionGizmoPrefab;
    #endregion

    #region Private Fields
    /// <summary>
    /// Reads the toggle each time instead of caching, so changes made by Set or by the user count
    /// immediately.
    /// </summary>
    private bool _secondCuttingActive
    {
        get
        {
            return _secondCuttingToggle.isOn;
        }
    }
    /// <summary>
    /// Parses the field text on every read with float.Parse, which throws FormatException on text
    /// that is not a number and follows the current culture; the handlers keep the text numeric by
    /// writing back float.ToString results or "0".
    /// </summary>
    private float _orientationX
    {
        get
        {
            return float.Parse(_inputFieldOrientationX.text);
        }
    }
    private float _orientationY
    {
        get
        {
            return float.Parse(_inputFieldOrientationY.text);
        }
    }
    private float _orientationX2
    {
        get
        {
            return float.Parse(_inputFieldOrientation2X.text);
        }
    }
    private float _orientationY2
    {
        get
        {
            return float.Parse(_inputFieldOrientation2Y.text);
        }
    }
    /// <summary>
    /// Distance each plane is pushed along its normal from its base position, read fresh from the
    /// field on each UpdateCrossSection call.
    /// </summary>
    private float _moveSection
    {
        get
        {
            return float.Parse(_InputFieldMoveSection.text);
        }
    }
    private float _moveSection2
    {
        get
        {
            return float.Parse(_InputFieldMoveSection2.text);
        }
    }
    /// <summary>
    /// The plane applied for each cut; Custom means a picked or dragged face whose normal is in
    /// _plan1SelectedNormal or _plan2SelectedNormal, and None, set on cancel, matches no normal
    /// case and leaves the normal at zero.
    /// </summary>
    private UtilsVariables.Plans _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
    private UtilsVariables.Plans _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
    /// <summary>
    /// Last axis choice per plane, restored by the pick buttons when face picking is turned off
    /// again; it is the raw int given to the axis handlers cast to the enum, so whatever value came
    /// in is stored.
    /// </summary>
    private UtilsVariables.Plans _lastSelectedPlan = UtilsVariables.Plans.PlanXY;
    private UtilsVariables.Plans _lastSelectedPlan2 = UtilsVariables.Plans.PlanXY;

    /// <summary>
    /// Base point of each plane before the offset is added: the midpoint of the model's extreme
    /// points along the axis for axis planes, or the clicked hit point for picked faces.
    /// </summary>
    private Vector3 _currentPositionSection1 = Vector3.zero;
    private Vector3 _currentPositionSection2 = Vector3.zero;
    /// <summary>
    /// Float mirrors of the orientation and offset fields; the step buttons add to these and write
    /// them back to the fields, so they must match the field text whenever the text is set
    /// elsewhere.
    /// </summary>
    private float _currentCrossSectionOrientationX = 0f;
    private float _currentCrossSectionOrientationY = 0f;
    private float _currentCrossSectionOrientation2X = 0f;
    private float _currentCrossSectionOrientation2Y = 0f;
    private float _currentMoveSection = 0;
    private float _currentMoveSection2 = 0;
    /// <summary>
    /// Which plane the face-picking coroutine writes into; the pick buttons set one true and the
    /// other false, and the coroutine clears both when it finishes.
    /// </summary>
    private bool _isPlan1IsSelecting = false;
    private bool _isPlan2IsSelecting = false;

    private Color _backupColor = Color.red;
    /// <summary>
    /// Slice color passed to the animation only while the color toggle is on; otherwise null is
    /// passed.
    /// </summary>
    private Color _currentColor = Color.red;

    /// <summary>
    /// Faces listed here, matched by hit object and triangle index, are not highlighted by
    /// FaceHighlightOnMouseOver, so clicks on them are ignored.
    /// </summary>
    private List<RulerToolFaceStruct> _facesList = new List<RulerToolFaceStruct>();
    /// <summary>
    /// Single reusable hover-highlight object, created on the first highlight and afterwards only
    /// shown, hidden and refilled.
    /// </summary>
    private GameObject _tempCreatedMesh;

    /// <summary>
    /// Hover material set from FaceMaterials; it must be built, which OnEnable does, before the
    /// picking coroutine assigns it to _tempCreatedMesh.
    /// </summary>
    Material[] _materialsToApplyToHighlightMesh;
    /// <summary>
    /// Handle of the running picking coroutine; both pick buttons share it, so starting picking for
    /// one plane first stops the other's.
    /// </summary>
    Coroutine _faceHighLightCoroutine;

    private Vector2 _previousMousePosition = Vector2.zero;

    /// <summary>
    /// Select-state material set built by FaceMaterials alongside the hover set.
    /// </summary>
    Material[] _materialsToApplyToCreatedMesh;

    /// <summary>
    /// Surface normals from the last face click or gizmo drag; every method that reads them negates
    /// them before using them as a cutting normal.
    /// </summary>
    Vector3 _plan1SelectedNormal = Vector3.zero;
    Vector3 _plan2SelectedNormal = Vector3.zero;

    /// <summary>
    /// Null until UpdateCrossSection instantiates the prefab, which is why several methods reach it
    /// through ?.
    /// </summary>
    private CrossSectionGizmo _crossSectionGizmo = null;

    /// <summary>
    /// Validate and modify buttons swap visibility; the validated state hides the gizmo, and any
    /// UpdateCrossSection call switches back to the validate button.
    /// </summary>
    [SerializeField] GameObject _validateCrossSectionGameObject;

    [SerializeField] GameObject _modifyCrossSectionGameObject;

    /// <summary>
    /// Container of the validate, modify and cancel controls; shown by each UpdateCrossSection call
    /// and hidden at the end of a cancel.
    /// </summary>
    [SerializeField] GameObject _validateOrModifyOrCancelCrossSectionGameObject;

    /// <summary>
    /// True when the gizmo shows and drags plane 1, false for plane 2; set by the axis, inverse and
    /// second-cut handlers before they force the gizmo to re-place.
    /// </summary>
    bool section1CrossSectionGizmoActive = true;

    #endregion

    #region Methods

    private void OnEnable()
    {
        // Without a logged user the XY marker is lit unconditionally; with one, the previous
        // selection is kept unless no axis marker is lit, and only then is plane 1 forced back to
        // XY.
        if (!GlobalModelManager.Instance.IsUserLog())
        {
            _planXYBackgroundHighlightGO.SetActive(true);
        }
        else if (!_planXYBackgroundHighlightGO.activeSelf && !_planXZBackgroundHighlightGO.activeSelf && !_planYZBackgroundHighlightGO.activeSelf)
        {
            _planXYBackgroundHighlightGO.SetActive(true);
            _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
        }
        ControlerExternalViewer.Instance.SetCrossSectionModuleActive(true);
        // Runs before the subscription below because on first enable this is the call that
        // instantiates _crossSectionGizmo; setCrossSectionGizmo is false, so an existing visible
        // gizmo keeps its pose.
        UpdateCrossSection(false, false, true, false);
        // Rebuilt on each enable; the face-picking coroutine depends on the hover set this
        // creates.
        FaceMaterials();
        _crossSectionGizmo.SubscribeCallbackMoveMouseOnGameObjectSelected(MoveSelectedPlanWithoutGizmo, true);
        _crossSectionGizmo?.gameObject.SetActive(true);

        _validateOrModifyOrCancelCrossSectionGameObject.SetActive(true);
        _validateCrossSectionGameObject.SetActive(true);
        _modifyCrossSectionGameObject.SetActive(false);
    }

    private void OnDisable()
    {
        // A logged user's cross-section is re-applied and kept when the panel closes; otherwise
        // everything is reset. In both cases the gizmo is then hidden and its drag callback
        // removed.
        if (GlobalModelManager.Instance.IsUserLog())
        {
            UpdateCrossSection(false, false, true, false);
        }
        else
        {
            ResetCrossSection();
        }
        _crossSectionGizmo.gameObject.SetActive(false);
        _crossSectionGizmo?.SubscribeCallbackMoveMouseOnGameObjectSelected(MoveSelectedPlanWithoutGizmo, false);
        ControlerExternalViewer.Instance.SetCrossSectionModuleActive(false);
    }

    /// <summary>
    /// Flips between editing, with the gizmo visible, and validated, with it hidden; the validate
    /// button's visibility is the state being tested.
    /// </summary>
    public void OnClickValidateOrModifyCrossSection()
    {
        if(_validateCrossSectionGameObject.activeSelf)
        {
            _validateCrossSectionGameObject.SetActive(false);
            _modifyCrossSectionGameObject.SetActive(true);
            _crossSectionGizmo?.gameObject.SetActive(false);
        }
        else
        {
            _validateCrossSectionGameObject.SetActive(true);
            _modifyCrossSectionGameObject.SetActive(false);
            _crossSectionGizmo?.gameObject.SetActive(true);
        }
    }

    public void OnClickCancelCrossSection()
    {
        CancelCrossSectionUI();
    }

    /// <summary>
    /// Each extend toggle only shows or hides its section body; plane values are untouched.
    /// </summary>
    public void OnClickExtendSection1Toggle(bool extend)
    {
        _section1GO.SetActive(extend);
    }

    public void OnClickExtendSection2Toggle(bool extend)
    {
        _section2GO.SetActive(extend);
    }

    /// <summary>
    /// Shows or hides both the second section's body and its extend control; ForceCloseSection2
    /// below has the same body.
    /// </summary>
    public void OnClickActiveSection2Toggle(bool active)
    {
        _section2GO.SetActive(active);
        _extendSection2GO.SetActive(active);
    }

    public void ForceCloseSection2(bool active)
    {
        _section2GO.SetActive(active);
        _extendSection2GO.SetActive(active);
    }

    /// <summary>
    /// Sets plane 1 to an axis: 0 is XY, 1 is XZ, 2 is YZ, and any other value keeps the previous
    /// _currentSelectedPlan but disables plane 1's orientation controls. The base position becomes
    /// the midpoint of the model's extreme points along the axis normal, angles and offset return
    /// to 0, any slicer is stopped and the gizmo is forced onto plane 1.
    /// </summary>
    public void OnSelectAxisCrossSectionValue(int plan)
    {
        _lastSelectedPlan = (UtilsVariables.Plans)plan;
        // The pick-button label goes back to its prompt, since choosing an axis replaces any
        // picked face.
        _plan1TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_SelectFace");
        // Re-enabled first because face picking and gizmo drags disable them; the default case
        // turns them off again.
        _buttonDownOrientationX.interactable = true;
        _buttonUpOrientationX.interactable = true;
        _buttonDownOrientationY.interactable = true;
        _buttonUpOrientationY.interactable = true;
        _inputFieldOrientationX.interactable = true;
        _inputFieldOrientationY.interactable = true;
        switch (plan)
        {
            case 0:
                _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
                _planXYBackgroundHighlightGO.SetActive(true);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            case 1:
                _currentSelectedPlan = UtilsVariables.Plans.PlanXZ;
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(true);
                _planYZBackgroundHighlightGO.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            case 2:
                _currentSelectedPlan = UtilsVariables.Plans.PlanYZ;
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(true);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            default:
                _buttonDownOrientationX.interactable = false;
                _buttonUpOrientationX.interactable = false;
                _buttonDownOrientationY.interactable = false;
                _buttonUpOrientationY.interactable = false;
                _inputFieldOrientationX.interactable = false;
                _inputFieldOrientationY.interactable = false;
                break;
        }

        // Same normals UpdateCrossSection uses for these axes, so the midpoint lies on the axis
        // the plane cuts along; for example plan 1 gives (0,-1,0).
        Vector3 direction = Vector3.zero;
        switch (plan)
        {
            case 0:
                direction = new Vector3(0, 0, -1f);
                break;
            case 1:
                direction = new Vector3(0f, -1f, 0f);
                break;
            case 2:
                direction = new Vector3(1f, 0f, 0f);
                break;
        }

        List<Vector3> extremesPointsFromAxis = Utils.GetExtremePointsLimitFromAxis(direction);
        // Halfway between the first two extreme points; the list must hold at least two entries.
        _currentPositionSection1 = Vector3.Lerp(extremesPointsFromAxis[0], extremesPointsFromAxis[1], 0.5f);
        // Written without notification so the fields' change events do not fire while the panel
        // sets them itself.
        _inputFieldOrientationX.SetTextWithoutNotify("0");
        _inputFieldOrientationY.SetTextWithoutNotify("0");
        _InputFieldMoveSection.SetTextWithoutNotify("0");
        _currentMoveSection = 0f;
        _currentCrossSectionOrientationX = 0f;
        _currentCrossSectionOrientationY = 0f;
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        section1CrossSectionGizmoActive = true;
        // endSlider is forwarded to the animation manager, and setCrossSectionGizmo forces the
        // gizmo onto the new plane even when it is already visible.
        UpdateCrossSection(true, false, false, true);
    }

    /// <summary>
    /// Plane 2 counterpart of OnSelectAxisCrossSectionValue, writing plane 2's fields and markers
    /// and moving the gizmo to plane 2.
    /// </summary>
    public void OnSelectAxisCrossSection2Value(int plan)
    {
        _lastSelectedPlan2 = (UtilsVariables.Plans)plan;
        _plan2TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_SelectFace");
        _buttonDownOrientation2X.interactable = true;
        _buttonUpOrientation2X.interactable = true;
        _buttonDownOrientation2Y.interactable = true;
        _buttonUpOrientation2Y.interactable = true;
        _inputFieldOrientation2X.interactable = true;
        _inputFieldOrientation2Y.interactable = true;
        switch (plan)
        {
            case 0:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
                _planXY2BackgroundHighlightGO.SetActive(true);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            case 1:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(true);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            case 2:
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanYZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(true);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            default:
                _buttonDownOrientation2X.interactable = false;
                _buttonUpOrientation2X.interactable = false;
                _buttonDownOrientation2Y.interactable = false;
                _buttonUpOrientation2Y.interactable = false;
                _inputFieldOrientation2X.interactable = false;
                _inputFieldOrientation2Y.interactable = false;
                break;
        }

        Vector3 direction = Vector3.zero;
        switch (plan)
        {
            case 0:
                direction = new Vector3(0, 0, -1f);
                break;
            case 1:
                direction = new Vector3(0, -1f, 0f);
                break;
            case 2:
                direction = new Vector3(1f, 0f, 0f);
                break;
        }
        List<Vector3> extremesPointsFromAxis = Utils.GetExtremePointsLimitFromAxis(direction);
        _currentPositionSection2 = Vector3.Lerp(extremesPointsFromAxis[0], extremesPointsFromAxis[1], 0.5f);
        _inputFieldOrientation2X.SetTextWithoutNotify("0");
        _inputFieldOrientation2Y.SetTextWithoutNotify("0");
        _InputFieldMoveSection2.SetTextWithoutNotify("0");
        _currentMoveSection2 = 0f;
        _currentCrossSectionOrientation2X = 0f;
        _currentCrossSectionOrientation2Y = 0f;
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        // The gizmo now follows plane 2, so its drags report into plane 2's offset and normal.
        section1CrossSectionGizmoActive = false;
        UpdateCrossSection(true, false, false, true);
    }

    /// <summary>
    /// Central apply step: derives each plane's cutting normal, refuses a parallel pair when the
    /// second cut is on, offsets each base position along its normal, sends both planes and the
    /// toggle states to GenerateAndPlayCrossSectionAnimation, then places the gizmo. endSlider and
    /// resetLimits are only forwarded; setCrossSectionGizmo forces the gizmo onto the active plane.
    /// </summary>
    void UpdateCrossSection(bool endSlider = false, bool resetLimits = false, bool setHasModified = true, bool setCrossSectionGizmo = false)
    {
        // Shown first so the controls appear even when the parallel-plane check below returns
        // early.
        _validateOrModifyOrCancelCrossSectionGameObject.SetActive(true);
        Vector3 normalNormalized = Vector3.zero;
        // Axis planes use fixed normals and Custom uses the negated picked normal; None leaves the
        // normal at zero.
        switch (_currentSelectedPlan)
        {
            case UtilsVariables.Plans.PlanXY:
                normalNormalized = new Vector3(0, 0, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                normalNormalized = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                normalNormalized = new Vector3(1f, 0f, 0f);
                break;
            case UtilsVariables.Plans.Custom:
                normalNormalized = -_plan1SelectedNormal;
                break;
        }

        Vector3 normalNormalized2 = Vector3.zero;
        switch (_currentSelectedPlan2)
        {
            case UtilsVariables.Plans.PlanXY:
                normalNormalized2 = new Vector3(0, 0, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                normalNormalized2 = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                normalNormalized2 = new Vector3(1f, 0f, 0f);
                break;
            case UtilsVariables.Plans.Custom:
                normalNormalized2 = -_plan2SelectedNormal;
                break;
        }

        if (_secondCuttingActive)
        {
            // Unity's Vector3 equality tolerates tiny differences, so near-identical normals count
            // as parallel. Example: plane 1 on XY gives (0,0,-1), and a picked plane-2 face with
            // normal (0,0,-1) gives (0,0,1); the second test matches, a popup is shown and nothing
            // is applied or moved.
            if (normalNormalized == normalNormalized2 || normalNormalized == -normalNormalized2)
            {
                AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_CuttingIssue", "INTERNALM3PSYSAZA_ImpossibleToCutOn2ParallelPlanes", null, "INTERNALM3PSYSAZA_Close");
                return;
            }
        }

        // Example: base (0,0,2), XY normal (0,0,-1) and an offset of 3 give (0,0,-1). Plane 2's
        // position is computed even when the second cut is off, and the flag tells the animation
        // manager whether to use it.
        Vector3 newSection1Position = _currentPositionSection1 + normalNormalized * _moveSection;
        Vector3 newSection2Position = _currentPositionSection2 + normalNormalized2 * _moveSection2;

        ViewExternalViewer.Instance.SetHasModificationInstantBar();
        // Angles and offsets are read here through the parsing properties, so field text that is
        // not a number throws at this call; the nullable color is null while the color toggle is
        // off.
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayCrossSectionAnimation(_secondCuttingActive,
                                                                                           normalNormalized, _orientationX, _orientationY,
                                                                                           normalNormalized2, _orientationX2, _orientationY2,
                                                                                           newSection1Position, newSection2Position,
                                                                                           _inverseCrossSectionToggle.isOn, _inverseCrossSection2Toggle.isOn,
                            _useColorCrossSectionSliceToggle.isOn ? (Color?)_currentColor : null, _sliceOnlyToggle.isOn, endSlider, resetLimits, _currentSelectedPlan, _currentSelectedPlan2, _moveSection, _moveSection2);

        if (_crossSectionGizmo==null)
        {
            // The first call creates the gizmo and hooks its drag callback; it is placed on the
            // plane named by section1CrossSectionGizmoActive, facing the flipped normal when that
            // plane's inverse toggle is on, at a fixed size of 5 on each axis.
            _crossSectionGizmo = Instantiate(_crossSectionGizmoPrefab).GetComponent<CrossSectionGizmo>();
            _crossSectionGizmo.SubscribeCallbackMoveMouseOnGameObjectSelected(MoveSelectedPlanWithoutGizmo, true);
            if (section1CrossSectionGizmoActive)
            {
                _crossSectionGizmo.SetSemiTransparentBackground(newSection1Position, _inverseCrossSectionToggle.isOn ? -normalNormalized : normalNormalized, new Vector3(5, 5, 5));
            }
            else
            {
                _crossSectionGizmo.SetSemiTransparentBackground(newSection2Position, _inverseCrossSection2Toggle.isOn ? -normalNormalized2 : normalNormalized2, new Vector3(5, 5, 5));
            }
        }
        else if (!_crossSectionGizmo.gameObject.activeSelf || setCrossSectionGizmo)
        {
            // An existing gizmo is moved only when it was hidden or the caller asked; with
            // setCrossSectionGizmo false and the gizmo visible, as after a drag through
            // MoveSelectedPlanWithoutGizmo, it stays where the user left it.
            _crossSectionGizmo.gameObject.SetActive(true);
            if (section1CrossSectionGizmoActive)
            {
                _crossSectionGizmo.SetSemiTransparentBackground(newSection1Position, _inverseCrossSectionToggle.isOn ? -normalNormalized : normalNormalized, new Vector3(5, 5, 5));
            }
            else
            {
                _crossSectionGizmo.SetSemiTransparentBackground(newSection2Position, _inverseCrossSection2Toggle.isOn ? -normalNormalized2 : normalNormalized2, new Vector3(5, 5, 5));
            }
        }

        // Any applied change leaves the validated state and brings back the validate button.
        if(!_validateCrossSectionGameObject.activeSelf)
        {
            _validateCrossSectionGameObject.SetActive(true);
            _modifyCrossSectionGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns 0 until the gizmo exists; otherwise the gizmo computes the height.
    /// </summary>
    public float GetGizmoCrossSectionSizeHeight()
    {
        if(_crossSectionGizmo != null)
        {
            return _crossSectionGizmo.CalculSizeHeightGizmoCrossSection();
        }

        return 0;
    }

    /// <summary>
    /// Does nothing before the gizmo is created.
    /// </summary>
    public void ShowHideGizmoCrossSection(bool hideGizmoCrossSection)
    {
        _crossSectionGizmo?.ShowHideGizmoCrossSection(hideGizmoCrossSection);
    }

    /// <summary>
    /// Applies only the plane that is not being re-picked, as a single cut, while the user picks a
    /// face for the other one, and hides the gizmo meanwhile. With isFirstPlanChanging true the
    /// plan and picked normal of plane 2 are used, otherwise those of plane 1.
    /// </summary>
    void UpdateCrossSectionWhenSelectingPlanOnSecondCuttingActive(bool isFirstPlanChanging, bool endSlider = false, bool resetLimits = false, bool setHasModified = true)
    {
        _crossSectionGizmo?.gameObject.SetActive(false);

        Vector3 normalNormalized = Vector3.zero;
        switch (isFirstPlanChanging ? _currentSelectedPlan2 : _currentSelectedPlan)
        {
            case UtilsVariables.Plans.PlanXY:
                normalNormalized = new Vector3(0, 0, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                normalNormalized = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                normalNormalized = new Vector3(1f, 0f, 0f);
                break;
            case UtilsVariables.Plans.Custom:
                normalNormalized = -(isFirstPlanChanging ? _plan2SelectedNormal : _plan1SelectedNormal);
                break;
        }

        float orientationX = isFirstPlanChanging ? _orientationX2 : _orientationX;
        float orientationY = isFirstPlanChanging ? _orientationY2 : _orientationY;

        // The base is the kept plane's stored position when _currentSelectedPlan is Custom,
        // otherwise the midpoint along the kept normal. From OnClickSelectPlan1Button
        // _currentSelectedPlan was just set to Custom, so _currentPositionSection2 is used; from
        // the plane 2 button, plane 1's own plan decides.
        Vector3 currentSectionPosition = _currentSelectedPlan == UtilsVariables.Plans.Custom ? (isFirstPlanChanging ? _currentPositionSection2 : _currentPositionSection1) : Vector3.Lerp(Utils.GetExtremePointsLimitFromAxis(normalNormalized)[0], Utils.GetExtremePointsLimitFromAxis(normalNormalized)[1], 0.5f);
        // The offset comes from plane 1's move field whichever plane is kept.
        Vector3 newSectionPosition = currentSectionPosition + normalNormalized * _moveSection;

        // false turns off the second cut, so the second-plane slots only carry the same normal and
        // a zero position.
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayCrossSectionAnimation(false,
                                                                                           normalNormalized, _orientationX, _orientationY, normalNormalized,
                                                                                           _orientationX2, _orientationY2, newSectionPosition, Vector3.zero,
                                                                                           _inverseCrossSectionToggle.isOn, _inverseCrossSection2Toggle.isOn,
                            _useColorCrossSectionSliceToggle.isOn ? (Color?)_currentColor : null, _sliceOnlyToggle.isOn, endSlider, resetLimits,
                            _currentSelectedPlan, _currentSelectedPlan2,
                           _moveSection, _moveSection2);
    }

    /// <summary>
    /// Flips plane 1's side: the slicer is removed, the gizmo is assigned to plane 1 and forced to
    /// re-place, so it faces the inverted normal read from the toggle.
    /// </summary>
    public void OnClickOnInverseCrossSection()
    {          
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        section1CrossSectionGizmoActive = true;
        UpdateCrossSection(true, false, false, true);
    }
    
    /// <summary>
    /// Plane 2 version: same steps with the gizmo assigned to plane 2.
    /// </summary>
    public void OnClickOnInverseCrossSection2()
    {
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        section1CrossSectionGizmoActive = false;
        UpdateCrossSection(true, false, false, true);
    }

    /// <summary>
    /// Reads the typed angle; TryParse yields 0 on text that is not a number, and the field is
    /// rewritten with the result. Angles of 360 or more take the remainder (725 becomes 5); angles
    /// below -360 take the remainder and add 360 (-400 becomes -40, then 320); values between -360
    /// and 360 are kept, including negatives such as -90.
    /// </summary>
    public void OnEndEditInputFieldCrossSectionOrientationX()
    {
        float.TryParse(_inputFieldOrientationX.text, out _currentCrossSectionOrientationX);
        if (_currentCrossSectionOrientationX >= 360)
            _currentCrossSectionOrientationX = _currentCrossSectionOrientationX % 360;
        else if (_currentCrossSectionOrientationX < -360)
        {
            _currentCrossSectionOrientationX = _currentCrossSectionOrientationX % 360;
            _currentCrossSectionOrientationX += 360;
        }
        _inputFieldOrientationX.SetTextWithoutNotify(_currentCrossSectionOrientationX.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Same parse as the X handler, but below -360 only the remainder is taken: -400 becomes -40
    /// and stays negative.
    /// </summary>
    public void OnEndEditInputFieldCrossSectionOrientationY()
    {
        float.TryParse(_inputFieldOrientationY.text, out _currentCrossSectionOrientationY);
        if (_currentCrossSectionOrientationY >= 360)
            _currentCrossSectionOrientationY = _currentCrossSectionOrientationY % 360;
        else if (_currentCrossSectionOrientationY < -360)
            _currentCrossSectionOrientationY = _currentCrossSectionOrientationY % 360;
        _inputFieldOrientationY.SetTextWithoutNotify(_currentCrossSectionOrientationY.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Text that is not a number sets the offset to 0 and rewrites the field as "0"; any number is
    /// accepted without bounds.
    /// </summary>
    public void OnEndEditInputFieldMoveSection()
    {
        if (!float.TryParse(_InputFieldMoveSection.text, out _currentMoveSection))
            _InputFieldMoveSection.SetTextWithoutNotify("0");
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Plane 2 copy of the X angle rule: 725 gives 5 and -400 gives 320.
    /// </summary>
    public void OnEndEditInputFieldCrossSectionOrientationX2()
    {
        float.TryParse(_inputFieldOrientation2X.text, out _currentCrossSectionOrientation2X);
        if (_currentCrossSectionOrientation2X >= 360)
            _currentCrossSectionOrientation2X = _currentCrossSectionOrientation2X % 360;
        else if (_currentCrossSectionOrientation2X < -360)
        {
            _currentCrossSectionOrientation2X = _currentCrossSectionOrientation2X % 360;
            _currentCrossSectionOrientation2X += 360;
        }
        _inputFieldOrientation2X.SetTextWithoutNotify(_currentCrossSectionOrientation2X.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Plane 2 copy of the Y angle rule: -400 gives -40.
    /// </summary>
    public void OnEndEditInputFieldCrossSectionOrientationY2()
    {
        float.TryParse(_inputFieldOrientation2Y.text, out _currentCrossSectionOrientation2Y);
        if (_currentCrossSectionOrientation2Y >= 360)
            _currentCrossSectionOrientation2Y = _currentCrossSectionOrientation2Y % 360;
        else if (_currentCrossSectionOrientation2Y < -360)
            _currentCrossSectionOrientation2Y = _currentCrossSectionOrientation2Y % 360;
        _inputFieldOrientation2Y.SetTextWithoutNotify(_currentCrossSectionOrientation2Y.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Plane 2 copy of the offset rule, falling back to "0" on text that is not a number.
    /// </summary>
    public void OnEndEditInputFieldMoveSection2()
    {
        if (!float.TryParse(_InputFieldMoveSection2.text, out _currentMoveSection2))
            _InputFieldMoveSection2.SetTextWithoutNotify("0");
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Common tail of every angle and offset edit; the update runs with endSlider and resetLimits
    /// true.
    /// </summary>
    void UpdateModelLimitsAndGetUpdatedSliderPosition()
    {
        //Get Parameters from Animation
        if (ControlerExternalViewer.Instance.AnimationManager.GetCrossSectionParametersFromAnimation() == null)
        {
            // When the animation manager holds no cross-section parameters, the whole panel
            // returns to defaults first, which also sets the just-edited field back to 0; the
            // gizmo this hides is shown again by the update below because it finds it hidden.
            ResetCrossSectionUI();
        }
        UpdateCrossSection(true, true);
    }

    /// <summary>
    /// Puts every control back to defaults: XY marked for both planes, all toggles off, second
    /// section and color button hidden, all angles and offsets 0 in both fields and mirrors, gizmo
    /// hidden. It leaves _currentSelectedPlan and _currentSelectedPlan2 as they are; callers set
    /// the plan themselves.
    /// </summary>
    void ResetCrossSectionUI()
    {
        _planXYBackgroundHighlightGO.SetActive(true);
        _planXZBackgroundHighlightGO.SetActive(false);
        _planYZBackgroundHighlightGO.SetActive(false);
        _planXY2BackgroundHighlightGO.SetActive(true);
        _planXZ2BackgroundHighlightGO.SetActive(false);
        _planYZ2BackgroundHighlightGO.SetActive(false);

        _plan1BackgroundHighlightGO.SetActive(false);
        _plan2BackgroundHighlightGO.SetActive(false);
        _inverseCrossSectionToggle.Set(false, false);
        _inverseCrossSection2Toggle.Set(false, false);
        _secondCuttingToggle.Set(false, false);
        _sliceOnlyToggle.Set(false, false);
        _useColorCrossSectionSliceToggle.Set(false, false);

        _sectionColorButton.gameObject.SetActive(false);
        _section2GO.SetActive(false);
        _sectionColorGameObject.SetActive(true);
        _inputFieldOrientationX.SetTextWithoutNotify("0");
        _inputFieldOrientationY.SetTextWithoutNotify("0");
        _inputFieldOrientation2X.SetTextWithoutNotify("0");
        _inputFieldOrientation2Y.SetTextWithoutNotify("0");
        _InputFieldMoveSection.SetTextWithoutNotify("0");
        _InputFieldMoveSection2.SetTextWithoutNotify("0");
        _currentCrossSectionOrientationX = 0f;
        _currentCrossSectionOrientationY = 0f;
        _currentCrossSectionOrientation2X = 0f;
        _currentCrossSectionOrientation2Y = 0f;
        _currentMoveSection = 0f;
        _currentMoveSection2 = 0f;

        // Dereferenced directly, so the gizmo must exist by the time this runs.
        _crossSectionGizmo.gameObject.SetActive(false);

        // Plane 1's orientation controls are re-enabled in case a picked face or gizmo drag had
        // disabled them.
        _buttonDownOrientationX.interactable = true;
        _buttonUpOrientationX.interactable = true;
        _buttonDownOrientationY.interactable = true;
        _buttonUpOrientationY.interactable = true;
        _inputFieldOrientationX.interactable = true;
        _inputFieldOrientationY.interactable = true;
    }

    /// <summary>
    /// Removes the cut entirely: no axis marked for either plane, toggles off, values zeroed,
    /// cross-section animations removed, global clip keywords disabled and plane 1 set to None.
    /// </summary>
    void CancelCrossSectionUI()
    {
        _planXYBackgroundHighlightGO.SetActive(false);
        _planXZBackgroundHighlightGO.SetActive(false);
        _planYZBackgroundHighlightGO.SetActive(false);
        _planXY2BackgroundHighlightGO.SetActive(false);
        _planXZ2BackgroundHighlightGO.SetActive(false);
        _planYZ2BackgroundHighlightGO.SetActive(false);

        _plan1BackgroundHighlightGO.SetActive(false);
        _plan2BackgroundHighlightGO.SetActive(false);
        _inverseCrossSectionToggle.Set(false, false);
        _inverseCrossSection2Toggle.Set(false, false);
        // With this toggle off, the UpdateCrossSection call below skips the parallel check and
        // cannot stop at the popup.
        _secondCuttingToggle.Set(false, false);
        _sliceOnlyToggle.Set(false, false);
        _useColorCrossSectionSliceToggle.Set(false, false);

        _sectionColorButton.gameObject.SetActive(false);
        _section2GO.SetActive(false);
        _sectionColorGameObject.SetActive(true);
        _inputFieldOrientationX.SetTextWithoutNotify("0");
        _inputFieldOrientationY.SetTextWithoutNotify("0");
        _inputFieldOrientation2X.SetTextWithoutNotify("0");
        _inputFieldOrientation2Y.SetTextWithoutNotify("0");
        _InputFieldMoveSection.SetTextWithoutNotify("0");
        _InputFieldMoveSection2.SetTextWithoutNotify("0");
        _currentCrossSectionOrientationX = 0f;
        _currentCrossSectionOrientationY = 0f;
        _currentCrossSectionOrientation2X = 0f;
        _currentCrossSectionOrientation2Y = 0f;
        _currentMoveSection = 0f;
        _currentMoveSection2 = 0f;

        _buttonDownOrientationX.interactable = true;
        _buttonUpOrientationX.interactable = true;
        _buttonDownOrientationY.interactable = true;
        _buttonUpOrientationY.interactable = true;
        _inputFieldOrientationX.interactable = true;
        _inputFieldOrientationY.interactable = true;

        // Cross-section animations on the current page are removed through the controller.
        ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);

        // The global CLIP_PLANE and CLIP_TWO_PLANES shader keywords are each turned off only if
        // currently enabled.
        if (Shader.IsKeywordEnabled("CLIP_PLANE"))
        {
            Shader.DisableKeyword("CLIP_PLANE");
        }
        if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
        {
            Shader.DisableKeyword("CLIP_TWO_PLANES");
        }

        // None matches no normal case, so the update below sends a zero normal for plane 1.
        _currentSelectedPlan = UtilsVariables.Plans.None;
        UpdateCrossSection(false, false, true, false);
        // These hides come after UpdateCrossSection because that call shows the controls container
        // and can show the gizmo again.
        _crossSectionGizmo?.gameObject.SetActive(false);
        _validateOrModifyOrCancelCrossSectionGameObject.SetActive(false);
    }

    /// <summary>
    /// Step buttons pass the increment as value. The sum is wrapped once into the range 0 to 360:
    /// 350 + 15 gives 5 and 0 - 15 gives 345.
    /// </summary>
    public void OnClickButtonOrientationX(int value)
    {
        _currentCrossSectionOrientationX += value;

        if (_currentCrossSectionOrientationX >= 360)
            _currentCrossSectionOrientationX = _currentCrossSectionOrientationX - 360;
        else if(_currentCrossSectionOrientationX < 0)
            _currentCrossSectionOrientationX = _currentCrossSectionOrientationX + 360;
        _inputFieldOrientationX.SetTextWithoutNotify(_currentCrossSectionOrientationX.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Same single wrap as the X button.
    /// </summary>
    public void OnClickButtonOrientationY(int value)
    {
        _currentCrossSectionOrientationY += value;

        if (_currentCrossSectionOrientationY >= 360)
            _currentCrossSectionOrientationY = _currentCrossSectionOrientationY - 360;
        else if (_currentCrossSectionOrientationY < 0)
            _currentCrossSectionOrientationY = _currentCrossSectionOrientationY + 360;
        _inputFieldOrientationY.SetTextWithoutNotify(_currentCrossSectionOrientationY.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Offset steps are added without wrap or limit, so repeated clicks keep growing the value.
    /// </summary>
    public void OnClickButtonMoveSection(int value)
    {
        _currentMoveSection += value;
        _InputFieldMoveSection.SetTextWithoutNotify(_currentMoveSection.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }
    
    /// <summary>
    /// Plane 2 copy of the X step with the same single wrap.
    /// </summary>
    public void OnClickButtonOrientationX2(int value)
    {
        _currentCrossSectionOrientation2X += value;

        if (_currentCrossSectionOrientation2X >= 360)
            _currentCrossSectionOrientation2X = _currentCrossSectionOrientation2X - 360;
        else if (_currentCrossSectionOrientation2X < 0)
            _currentCrossSectionOrientation2X = _currentCrossSectionOrientation2X + 360;
        _inputFieldOrientation2X.SetTextWithoutNotify(_currentCrossSectionOrientation2X.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Plane 2 copy of the Y step with the same single wrap.
    /// </summary>
    public void OnClickButtonOrientationY2(int value)
    {
        _currentCrossSectionOrientation2Y += value;

        if (_currentCrossSectionOrientation2Y >= 360)
            _currentCrossSectionOrientation2Y = _currentCrossSectionOrientation2Y - 360;
        else if (_currentCrossSectionOrientation2Y < 0)
            _currentCrossSectionOrientation2Y = _currentCrossSectionOrientation2Y + 360;
        _inputFieldOrientation2Y.SetTextWithoutNotify(_currentCrossSectionOrientation2Y.ToString());
        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Plane 2 offset step, unbounded like plane 1's.
    /// </summary>
    public void OnClickButtonMoveSection2(int value)
    {
        _currentMoveSection2 += value;

        _InputFieldMoveSection2.SetTextWithoutNotify(_currentMoveSection2.ToString());

        UpdateModelLimitsAndGetUpdatedSliderPosition();
    }

    /// <summary>
    /// Turns the second cut on or off. When on, plane 2 starts on an axis other than plane 1's (XY
    /// gives XZ, XZ gives XY; for YZ or Custom plane 2 keeps its plan), its angles and offset
    /// return to 0, and color and slice-only are switched off and hidden. When off, the color
    /// options are shown again. The gizmo then follows plane 2 when on and plane 1 when off.
    /// </summary>
    public void OnClickSecondCrossSection(bool active)
    {
        _plan2TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_SelectFace");

        if (active)
        {
            if (_currentSelectedPlan == UtilsVariables.Plans.PlanXY)
            {
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXZ;
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(true);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
            }
            else if (_currentSelectedPlan == UtilsVariables.Plans.PlanXZ)
            {
                _currentSelectedPlan2 = UtilsVariables.Plans.PlanXY;
                _planXY2BackgroundHighlightGO.SetActive(true);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
            }

            // Recorded as the axis to restore if face picking for plane 2 is later turned off
            // again.
            _lastSelectedPlan2 = _currentSelectedPlan2;
            _inputFieldOrientation2X.SetTextWithoutNotify("0");
            _inputFieldOrientation2Y.SetTextWithoutNotify("0");
            _InputFieldMoveSection2.SetTextWithoutNotify("0");
            _currentMoveSection2 = 0f;
            _currentCrossSectionOrientation2X = 0f;
            _currentCrossSectionOrientation2Y = 0f;
            AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
            // This call already applies an update while the second-cut toggle is on; the update at
            // the end of the method applies again with the gizmo re-placed.
            CloseCrossSectionColorAndSlicePanelAndDisable();
        }
        else
        {
            // Only the color panel is re-shown; plane 2's values stay as they are.
            _sectionColorGameObject.SetActive(true);
        }
        section1CrossSectionGizmoActive = !active;
        UpdateCrossSection(true, false, false, true);
    }

    /// <summary>
    /// Clears color and slice-only, hides their panel, stops the slicer and applies the change.
    /// </summary>
    private void CloseCrossSectionColorAndSlicePanelAndDisable()
    {
        _useColorCrossSectionSliceToggle.Set(false, false);
        _sliceOnlyToggle.Set(false, false);
        _sectionColorGameObject.SetActive(false);
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        UpdateCrossSection(true, false, true);
    }

    /// <summary>
    /// Resets to defaults, removes animations, clears the clip keywords, puts plane 1 back on XY,
    /// re-applies and flags a modification. ResetCrossSectionUI hides the gizmo, so
    /// UpdateCrossSection shows it again on the plane chosen by section1CrossSectionGizmoActive.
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

        _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
        UpdateCrossSection(false, false, true, false);
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }

    /// <summary>
    /// Same clearing as OnClickOnResetCrossSection without re-applying or flagging a modification;
    /// OnDisable uses it so nothing is re-applied while the panel closes.
    /// </summary>
    void ResetCrossSection()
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

        _currentSelectedPlan = UtilsVariables.Plans.PlanXY;
    }

    public void OnClickUseColorCrossSection()
    {
        // The color button is visible only while the color toggle is on; the update then sends the
        // color or null to match.
        _sectionColorButton.gameObject.SetActive(_useColorCrossSectionSliceToggle.isOn);
        UpdateCrossSection(true, false, true);
    }

    public void OnClickShowSliceOnlyCrossSection()
    {
        // Stops any slicer before applying the slice-only state.
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        UpdateCrossSection(true, false, true);
    }

    /// <summary>
    /// Toggles face picking for plane 1. A second press while picking stops the coroutine, hides
    /// the hover mesh and custom marker, and reselects the last axis. A first press clears the
    /// global clip keywords, keeps plane 2 applied alone if the second cut is on, stops plane 2's
    /// picking if it was running, starts the picking coroutine and disables plane 1's axis markers
    /// and orientation controls.
    /// </summary>
    public void OnClickSelectPlan1Button()
    {
        _crossSectionGizmo.gameObject.SetActive(false);

        // Set before either branch; UpdateCrossSectionWhenSelectingPlanOnSecondCuttingActive
        // relies on it being Custom to take plane 2's stored position, and the reselect path
        // replaces it again.
        _currentSelectedPlan = UtilsVariables.Plans.Custom;
        _plan1TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_SelectFace");
        if (_isPlan1IsSelecting)
        {
            _isPlan1IsSelecting = false;
            _isPlan2IsSelecting = false;
            if (_faceHighLightCoroutine != null)
            {
                StopCoroutine(_faceHighLightCoroutine);
                _faceHighLightCoroutine = null;
            }
            if (_tempCreatedMesh != null)
            {
                _tempCreatedMesh.SetActive(false);
            }
            _plan1BackgroundHighlightGO.SetActive(false);
            // Re-applies the last axis through the normal selection path, which also resets plane
            // 1's angles and offset.
            OnSelectAxisCrossSectionValue((int)_lastSelectedPlan);
        }
        else
        {
            if (Shader.IsKeywordEnabled("CLIP_PLANE"))
            {
                Shader.DisableKeyword("CLIP_PLANE");
            }
            if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
            {
                Shader.DisableKeyword("CLIP_TWO_PLANES");
            }
            if (_secondCuttingActive)
            {
                UpdateCrossSectionWhenSelectingPlanOnSecondCuttingActive(true);
            }

            if (_isPlan2IsSelecting)
            {
                if (_faceHighLightCoroutine != null)
                {
                    StopCoroutine(_faceHighLightCoroutine);
                    _faceHighLightCoroutine = null;
                }

                if (_tempCreatedMesh != null)
                    _tempCreatedMesh.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
            }
            _plan1BackgroundHighlightGO.SetActive(true);
            // The handle is kept so a later press, or the other plane's button, can stop this
            // coroutine.
            _faceHighLightCoroutine = StartCoroutine(FaceHighlightOnMouseOver());

            _crossSectionGizmo?.gameObject.SetActive(false);

            _isPlan1IsSelecting = true;
            _isPlan2IsSelecting = false;
            _planXYBackgroundHighlightGO.SetActive(false);
            _planXZBackgroundHighlightGO.SetActive(false);
            _planYZBackgroundHighlightGO.SetActive(false);
            _buttonDownOrientationX.interactable = false;
            _buttonUpOrientationX.interactable = false;
            _buttonDownOrientationY.interactable = false;
            _buttonUpOrientationY.interactable = false;
            _inputFieldOrientationX.interactable = false;
            _inputFieldOrientationY.interactable = false;
        }
    }

    /// <summary>
    /// Plane 2 counterpart of OnClickSelectPlan1Button. _currentSelectedPlan2 is not changed here;
    /// it becomes Custom when the coroutine registers a click.
    /// </summary>
    public void OnClickSelectPlan2Button()
    {
        _crossSectionGizmo.gameObject.SetActive(false);

        _plan2TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_SelectFace");
        if (_isPlan2IsSelecting)
        {
            _isPlan1IsSelecting = false;
            _isPlan2IsSelecting = false;
            if (_faceHighLightCoroutine != null)
            {
                StopCoroutine(_faceHighLightCoroutine);
                _faceHighLightCoroutine = null;
            }
            if (_tempCreatedMesh != null)
            {
                _tempCreatedMesh.SetActive(false);
            }
            _plan2BackgroundHighlightGO.SetActive(false);
            // Re-applies plane 2's last axis, resetting its angles and offset.
            OnSelectAxisCrossSection2Value((int)_lastSelectedPlan2);
        }
        else
        {
            if (Shader.IsKeywordEnabled("CLIP_PLANE"))
            {
                Shader.DisableKeyword("CLIP_PLANE");
            }
            if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
            {
                Shader.DisableKeyword("CLIP_TWO_PLANES");
            }
            if (_secondCuttingActive)
            {
                // Keeps plane 1 applied alone; resetLimits is false and the trailing true is
                // setHasModified.
                UpdateCrossSectionWhenSelectingPlanOnSecondCuttingActive(false, false, false, true);
            }

            if (_isPlan1IsSelecting)
            {
                if (_faceHighLightCoroutine != null)
                {
                    StopCoroutine(_faceHighLightCoroutine);
                    _faceHighLightCoroutine = null;
                }

                if (_tempCreatedMesh != null)
                    _tempCreatedMesh.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(false);
            }
            _plan2BackgroundHighlightGO.SetActive(true);
            _planXY2BackgroundHighlightGO.SetActive(false);
            _planXZ2BackgroundHighlightGO.SetActive(false);
            _planYZ2BackgroundHighlightGO.SetActive(false);
            _faceHighLightCoroutine = StartCoroutine(FaceHighlightOnMouseOver());

            _crossSectionGizmo?.gameObject.SetActive(false);

            _isPlan1IsSelecting = false;
            _isPlan2IsSelecting = true;
            _buttonDownOrientation2X.interactable = false;
            _buttonUpOrientation2X.interactable = false;
            _buttonDownOrientation2Y.interactable = false;
            _buttonUpOrientation2Y.interactable = false;
            _inputFieldOrientation2X.interactable = false;
            _inputFieldOrientation2Y.interactable = false;
        }
    }

    /// <summary>
    /// Runs once per frame until a highlighted face is clicked. Each frame it raycasts from the
    /// main camera through the mouse, using the camera's culling mask as the layer mask. A hit on a
    /// highlightable face plus a left-button release outside every UI window stores the hit normal
    /// and a Custom plan on the plane being picked, zeroes the parameter fields, recalculates model
    /// limits, uses the hit point as the base position, relabels the button and applies the cut.
    /// </summary>
    IEnumerator FaceHighlightOnMouseOver()
    {
        bool clickOnFaceHighlighted = false;
        while (!clickOnFaceHighlighted)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 1000000f, Camera.main.cullingMask))
            {
                if (FaceHighlightOnMouseOver(hit))
                {
                    // GetMouseButtonUp is true only in the frame the button is released, so a
                    // click counts only if the face is still highlighted in that frame.
                    if (Input.GetMouseButtonUp(0) && !AbstractView.AbstractInstance.IsInsideAnyWindow())
                    {
                        if (_isPlan1IsSelecting)
                        {
                            _currentSelectedPlan = UtilsVariables.Plans.Custom;
                            _plan1SelectedNormal = hit.normal;
                        }
                        else if (_isPlan2IsSelecting)
                        {
                            _currentSelectedPlan2 = UtilsVariables.Plans.Custom;
                            _plan2SelectedNormal = hit.normal;
                        }

                        // Reset before the update below so the new face starts with zero angles,
                        // zero offset and no inversion.
                        ResetParameters();
                        ModelLimits.RecalculateLimits();

                        List<Vector3> extremesPointsFromAxis = Utils.GetExtremePointsLimitFromAxis(hit.normal);
                        Vector3 projectedIntersection = Vector3.Project(hit.point - extremesPointsFromAxis[1], extremesPointsFromAxis[0] - extremesPointsFromAxis[1]) + extremesPointsFromAxis[1];
                        float distance = 0;
                        for (int i = 0; i < extremesPointsFromAxis.Count; i++)
                        {
                            float distanceOfProjectedPointFromLimitPoint = Vector3.Distance(projectedIntersection, extremesPointsFromAxis[i]);
                            if (distance < distanceOfProjectedPointFromLimitPoint)
                            {
                                distance = distanceOfProjectedPointFromLimitPoint;
                            }
                        }
                   

                        if(_isPlan1IsSelecting)
                        {
                            // The raw hit point becomes the base, so with offset 0 the cut passes
                            // through the clicked spot.
                            _currentPositionSection1 = hit.point;
                            _plan1TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Plan1");
                        }
                        else if (_isPlan2IsSelecting)
                        {
                            _currentPositionSection2 = hit.point;
                            _plan2TextMeshPro.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Plan2");
                        }

                        UpdateCrossSection(false, false, true, false);

                        clickOnFaceHighlighted = true;
                    }
                }
            }
            else
            {
                // A miss hides the hover mesh and the loop carries on.
                if (_tempCreatedMesh != null)
                    _tempCreatedMesh.SetActive(false);
            }
            // Yields one frame so input and the scene update between raycasts.
            yield return null;
        }

        // The loop exits on a click; the pick buttons can also stop the coroutine from outside.
        _isPlan1IsSelecting = false;
        _isPlan2IsSelecting = false;
        if (_tempCreatedMesh != null)
            _tempCreatedMesh.SetActive(false);
        StopCoroutine(_faceHighLightCoroutine);
        _faceHighLightCoroutine = null;
    }

    /// <summary>
    /// Highlights the flat face under the cursor and returns whether one was found; only
    /// MeshCollider hits are handled. From the hit triangle it walks the index buffer backward,
    /// then forward, while each triangle's three vertex normals equal the hit triangle's third
    /// normal, keeping the outermost triangles whose first vertex lies exactly on the hit
    /// triangle's plane. That range is copied into an overlay mesh drawn with the hover materials.
    /// </summary>
    bool FaceHighlightOnMouseOver(RaycastHit hit)
    {
        MeshCollider meshCollider = hit.collider as MeshCollider;

        int indexStart, indexEnd;
        int horizontalIndex, horizontalIndexEnd;
        RaycastHit hitHorizontal;
        Plane planeFromHitPoint = new Plane();

        Vector3 normalToSearch = Vector3.positiveInfinity;

        List<int> horizontalTrianglesIndexesList = new List<int>();

        bool found = false;

        // A frozen camera render is unfrozen on each call before any highlighting.
        if (CameraManager.Instance.IsCamFreeze)
        {
            CameraManager.Instance.UnFreezeCamRender();
        }

        if (meshCollider != null)
        {
            // The collider's shared mesh is only read here; the overlay is built in a separate
            // mesh.
            Mesh mesh = meshCollider.sharedMesh;
            int idx = hit.triangleIndex;
            int[] triangles = mesh.triangles;
            List<int> trianglesList = new List<int>();

            Vector3[] meshNormals = mesh.normals;

            int triangleCount = triangles.Length / 3;

            indexStart = 0;
            indexEnd = 0;
            horizontalIndex = 0;
            horizontalIndexEnd = 0;

            // Backward walk: because i decreases, the last assignment below wins, leaving
            // indexStart and horizontalIndex at the lowest matching triangle. Example: hit
            // triangle 10 with triangles 7 to 10 matching and 6 not gives horizontalIndex 7 and
            // indexStart 22.
            for (int i = idx; i >= 0; i--)
            {
                Vector3 normal1 = meshNormals[triangles[i * 3]];
                Vector3 normal2 = meshNormals[triangles[i * 3 + 1]];
                Vector3 normal3 = meshNormals[triangles[i * 3 + 2]];

                // The first iteration is the hit triangle itself; it fixes the normal to match and
                // the plane through its first vertex.
                if (i == idx)
                {
                    normalToSearch = normal3;
                    planeFromHitPoint = new Plane(normal3, mesh.vertices[triangles[i * 3]]);
                }
                // Stops at the first triangle whose vertex normals differ from each other or from
                // the hit's, so only a run that is contiguous in buffer order is taken.
                if (normal1 != normal2 || normal1 != normal3 || normal3 != normalToSearch)
                {
                    break;
                }

                // Exact comparison with zero: a vertex off the plane by any rounding amount is not
                // counted, though the walk continues past it.
                if (planeFromHitPoint.GetDistanceToPoint(mesh.vertices[triangles[i * 3]]) == 0)
                {
                    indexStart = i * 3 + 1;
                    horizontalIndex = i;
                }
            }

            // Forward walk; here the last match is the highest triangle. Continuing the example,
            // matches up to triangle 12 give horizontalIndexEnd 12 and indexEnd 38.
            for (int i = idx; i < triangleCount; i++)
            {
                Vector3 normal1 = meshNormals[triangles[i * 3]];
                Vector3 normal2 = meshNormals[triangles[i * 3 + 1]];
                Vector3 normal3 = meshNormals[triangles[i * 3 + 2]];

                if (normal1 != normal2 || normal1 != normal3 || normal1 != normalToSearch)
                {
                    break;
                }

                if (planeFromHitPoint.GetDistanceToPoint(mesh.vertices[triangles[i * 3]]) == 0)
                {
                    indexEnd = i * 3 + 2;
                    horizontalIndexEnd = i;
                }
            }

            // Both still 0 means no triangle on the plane was recorded, and nothing is
            // highlighted.
            if (indexEnd != 0 || indexStart != 0)
            {
                // A side without a match falls back to the hit triangle's first index.
                indexStart = indexStart == 0 ? idx * 3 : indexStart;
                indexEnd = indexEnd == 0 ? idx * 3 : indexEnd;

                // Rounded outward to triangle boundaries: 22 becomes 21 and 38 becomes 39; an end
                // already on a boundary gains 3, so 30 becomes 33.
                indexStart = indexStart - (indexStart % 3);
                indexEnd = indexEnd + (3 - (indexEnd % 3));

                // Triangle numbers of the face, checked against _facesList below.
                for (int i = horizontalIndex; i <= horizontalIndexEnd; i++)
                {
                    horizontalTrianglesIndexesList.Add(i);
                }

                // Inclusive range, so it collects one index past the last triangle; indices past
                // the end of the buffer are skipped.
                for (int i = indexStart; i <= indexEnd; i++)
                {
                    if (i < triangles.Length)
                        trianglesList.Add(triangles[i]);
                }

                // Drops the trailing partial triangle: in the example 21 to 39 yields 19 indices,
                // 19 % 3 is 1, one is removed and 18 indices, triangles 7 to 12, remain.
                int triangleCountMod = trianglesList.Count % 3;
                if (triangleCountMod != 0)
                {
                    for (int i = 0; i < triangleCountMod; i++)
                    {
                        trianglesList.RemoveAt(trianglesList.Count - 1);
                    }
                }
                if (_tempCreatedMesh != null)
                    _tempCreatedMesh.SetActive(false);

                if (_facesList.Count != 0)
                {
                    for (int i = _facesList.Count - 1; i >= 0; i--)
                    {
                        // A stored face on the same object whose triangle falls inside this face's
                        // range suppresses the highlight and makes the method return false.
                        if (_facesList[i].HitGameObject == hit.collider.gameObject && horizontalTrianglesIndexesList.Contains(_facesList[i].TriangleIndexHit))
                        {
                            if (_tempCreatedMesh != null)
                                _tempCreatedMesh.SetActive(false);

                            return false;
                        }
                    }
                }

                // Created once with a filter and a renderer; later calls reactivate it.
                if (_tempCreatedMesh == null)
                {
                    _tempCreatedMesh = new GameObject("TempCreatedMesh");
                    _tempCreatedMesh.AddComponent<MeshFilter>();
                    _tempCreatedMesh.AddComponent<MeshRenderer>();
                }
                else
                {
                    _tempCreatedMesh.SetActive(true);
                }

                // Copying the collider's transform lets the source mesh's local vertices be reused
                // unchanged.
                _tempCreatedMesh.transform.position = hit.collider.transform.position;
                _tempCreatedMesh.transform.rotation = hit.collider.transform.rotation;
                _tempCreatedMesh.transform.localScale = hit.collider.transform.localScale;

                // Translate works in the object's local axes by default, moving the overlay 0.1
                // along the face normal so it lies just off the surface.
                _tempCreatedMesh.transform.Translate(normalToSearch * 0.1f);



                _tempCreatedMesh.GetComponent<MeshRenderer>().materials = _materialsToApplyToHighlightMesh;

                Mesh lMesh = _tempCreatedMesh.GetComponent<MeshFilter>().mesh;
                // Cleared before assigning vertices so the previous triangles cannot refer to
                // vertices outside the new array; all vertices are copied but only the face's
                // triangles are drawn.
                lMesh.Clear();
                lMesh.vertices = mesh.vertices;
                lMesh.triangles = trianglesList.ToArray();

                found = true;
            }
            else
            {
                if (_tempCreatedMesh != null)
                    _tempCreatedMesh.SetActive(false);
                found = false;
            }
        }
        else
        {
            if (_tempCreatedMesh != null)
                _tempCreatedMesh.SetActive(false);
            found = false;
        }

        return found;
    }

    /// <summary>
    /// Builds two three-material sets, each a base material plus outline mask and fill, colored
    /// #00ff00 for the select set and #ff0000 for the hover set. The outline materials are
    /// instantiated copies, but the base materials are the loaded assets themselves, so their color
    /// change applies to every user of those assets.
    /// </summary>
    void FaceMaterials()
    {
        //Select
        var outlineMaterial1 = Instantiate(Resources.Load<Material>("Materials/" + "OutlineMask"));
        var outlineMaterial2 = Instantiate(Resources.Load<Material>("Materials/" + "OutlineFill"));
        var copyMaterial = Resources.Load<Material>("Materials/Common/" + "CreatedMeshMaterial");
        ColorUtility.TryParseHtmlString("#00ff00", out var infoColor);
        copyMaterial.color = infoColor;
        outlineMaterial1.color = infoColor;
        outlineMaterial2.color = infoColor;
        outlineMaterial2.SetColor("_OutlineColor", infoColor);
        _materialsToApplyToCreatedMesh = new Material[] { copyMaterial, outlineMaterial1, outlineMaterial2 };

        //Hover
        var outlineMaterial1Over = Instantiate(Resources.Load<Material>("Materials/" + "OutlineMask"));
        var outlineMaterial2Over = Instantiate(Resources.Load<Material>("Materials/" + "OutlineFill"));
        var copyMaterialOver = Resources.Load<Material>("Materials/Common/" + "TempCreatedMeshMaterial");
        ColorUtility.TryParseHtmlString("#ff0000", out var infoColorOver);
        copyMaterialOver.color = infoColorOver;
        outlineMaterial1Over.color = infoColorOver;
        outlineMaterial2Over.color = infoColorOver;
        outlineMaterial2Over.SetColor("_OutlineColor", infoColorOver);
        _materialsToApplyToHighlightMesh = new Material[] { copyMaterialOver, outlineMaterial1Over, outlineMaterial2Over };
    }

    /// <summary>
    /// Gizmo drag callback: turns the dragged plane's position and normal into the active plane's
    /// offset and a Custom plan, then applies. The offset is the signed distance from the old base
    /// position to the new position along the old cutting normal. Example: plane 1 on XY, normal
    /// (0,0,-1), base (0,0,0) and gizmo at (0,0,-2) give 2; if the gizmo reports normal (0,0,1),
    /// the next update uses (0,0,-1) and places the cut at (0,0,-2).
    /// </summary>
    void MoveSelectedPlanWithoutGizmo(Vector3 sectionPosition, Vector3 sectionNormal)
    {
        Vector3 normalNormalized = Vector3.zero;
        switch (section1CrossSectionGizmoActive ? _currentSelectedPlan : _currentSelectedPlan2)
        {
            case UtilsVariables.Plans.PlanXY:
                normalNormalized = new Vector3(0, 0, -1f);
                break;
            case UtilsVariables.Plans.PlanXZ:
                normalNormalized = new Vector3(0f, -1f, 0f);
                break;
            case UtilsVariables.Plans.PlanYZ:
                normalNormalized = new Vector3(1f, 0f, 0f);
                break;
            case UtilsVariables.Plans.Custom:
                normalNormalized = -(section1CrossSectionGizmoActive ?  _plan1SelectedNormal: _plan2SelectedNormal);
                break;
        }

        if (section1CrossSectionGizmoActive)
        {
            float distance = new Plane(normalNormalized, _currentPositionSection1).GetDistanceToPoint(sectionPosition);

            // Written without notification and mirrored, so the field and _currentMoveSection
            // agree.
            _InputFieldMoveSection.SetTextWithoutNotify(distance.ToString());
            _currentMoveSection = distance;

            _currentSelectedPlan = UtilsVariables.Plans.Custom;
            _plan1SelectedNormal = sectionNormal;

            // Orientation controls are disabled, as they are while a face is being picked.
            _buttonDownOrientationX.interactable = false;
            _buttonUpOrientationX.interactable = false;
            _buttonDownOrientationY.interactable = false;
            _buttonUpOrientationY.interactable = false;
            _inputFieldOrientationX.interactable = false;
            _inputFieldOrientationY.interactable = false;
        }
        else
        {
            float distance = new Plane(normalNormalized, _currentPositionSection2).GetDistanceToPoint(sectionPosition);

            _InputFieldMoveSection2.SetTextWithoutNotify(distance.ToString());
            _currentMoveSection2 = distance;

            _currentSelectedPlan2 = UtilsVariables.Plans.Custom;
            _plan2SelectedNormal = sectionNormal;

            _buttonDownOrientation2X.interactable = false;
            _buttonUpOrientation2X.interactable = false;
            _buttonDownOrientation2Y.interactable = false;
            _buttonUpOrientation2Y.interactable = false;
            _inputFieldOrientation2X.interactable = false;
            _inputFieldOrientation2Y.interactable = false;
        }

        // Default arguments leave setCrossSectionGizmo false, so a visible gizmo is not pulled
        // back while it is being dragged.
        UpdateCrossSection();
    }

    /// <summary>
    /// These assignments use the normal setters, so change listeners on the fields and toggles
    /// fire; the _current mirror floats are not touched here.
    /// </summary>
    void ResetParameters()
    {
        _inputFieldOrientationX.text = "0";
        _inputFieldOrientation2X.text = "0";
        _inputFieldOrientationY.text = "0";
        _inputFieldOrientation2Y.text = "0";
        _InputFieldMoveSection.text = "0";
        _InputFieldMoveSection2.text = "0";
        _inverseCrossSectionToggle.isOn = false;
        _inverseCrossSection2Toggle.isOn = false;
    }

    /// <summary>
    /// Loads plane 1's state from the given values without firing UI events: marks the plan, sets
    /// the inverse toggle and writes offset and angles into the fields. A Custom plan starts the
    /// face-picking coroutine and flags plane 1 as picking. Only the fields change; the mirror
    /// floats used by the step buttons keep their old values, and no update is applied.
    /// </summary>
    public void UpdateInfotWithoutNotifificationCrossSectionPart_1(int selectedPlan, bool isInvertedSection, float moveSection, float orientationX, float orientationY)
    {
        var plan = (UtilsVariables.Plans)selectedPlan;

        switch (plan)
        {
            case UtilsVariables.Plans.PlanXY:
                _planXYBackgroundHighlightGO.SetActive(true);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.PlanXZ:
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(true);
                _planYZBackgroundHighlightGO.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.PlanYZ:
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(true);
                _plan1BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.Custom:
                _planXYBackgroundHighlightGO.SetActive(false);
                _planXZBackgroundHighlightGO.SetActive(false);
                _planYZBackgroundHighlightGO.SetActive(false);
                _plan1BackgroundHighlightGO.SetActive(true);
                _faceHighLightCoroutine = StartCoroutine(FaceHighlightOnMouseOver());

                _isPlan1IsSelecting = true;
                break;
        }

        // Assigned even for values outside the switch, which leave every marker as it was.
        _currentSelectedPlan = plan;
        _inverseCrossSectionToggle.SetIsOnWithoutNotify(isInvertedSection);
        _InputFieldMoveSection.SetTextWithoutNotify(moveSection.ToString());
        _inputFieldOrientationX.SetTextWithoutNotify(orientationX.ToString());
        _inputFieldOrientationY.SetTextWithoutNotify(orientationY.ToString());
    }

    /// <summary>
    /// Plane 2 counterpart of the part-1 loader, with the same Custom handling and the same effect
    /// on plane 2's fields only.
    /// </summary>
    public void UpdateInfotWithoutNotifificationCrossSectionPart_2(int selectedPlan2, bool isInvertedSection2, float moveSection2, float orientationX2, float orientationY2)
    {
        var plan2 = (UtilsVariables.Plans)selectedPlan2;

        switch (plan2)
        {
            case UtilsVariables.Plans.PlanXY:
                _planXY2BackgroundHighlightGO.SetActive(true);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.PlanXZ:
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(true);
                _planYZ2BackgroundHighlightGO.SetActive(false);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.PlanYZ:
                _planXY2BackgroundHighlightGO.SetActive(false);
                _planXZ2BackgroundHighlightGO.SetActive(false);
                _planYZ2BackgroundHighlightGO.SetActive(true);
                _plan2BackgroundHighlightGO.SetActive(false);
                break;
            case UtilsVariables.Plans.Custom:
                {
                    _planXY2BackgroundHighlightGO.SetActive(false);
                    _planXZ2BackgroundHighlightGO.SetActive(false);
                    _planYZ2BackgroundHighlightGO.SetActive(false);
                    _plan2BackgroundHighlightGO.SetActive(true);
                    _faceHighLightCoroutine = StartCoroutine(FaceHighlightOnMouseOver());

                    _isPlan2IsSelecting = true;
                    break;
                }
        }

        _currentSelectedPlan2 = plan2;
        _inverseCrossSection2Toggle.SetIsOnWithoutNotify(isInvertedSection2);
        _InputFieldMoveSection2.SetTextWithoutNotify(moveSection2.ToString());
        _inputFieldOrientation2X.SetTextWithoutNotify(orientationX2.ToString());
        _inputFieldOrientation2Y.SetTextWithoutNotify(orientationY2.ToString());
    }
    #endregion
}
