/*
 * Drives an editor tab where the user places a measuring ruler on 3D objects and stores it in the
 * current animation group. Picking is a state machine polled in Update: a first click on a point,
 * face, circle, line or curve edge; a second click for point-to-point rulers; then a mouse drag
 * that offsets the ruler until a final release saves it. A circle pick finishes on the first
 * click, with no drag. SaveRulerBaseParameters and SaveShift write the picked objects, local
 * positions, orientation and distance into CurrentGroup, while a RulerPreview prefab shows the
 * ruler during the drag. Stop and EndRuler reset picking and also run when the tab is disabled or
 * cleaned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class RulerAnimationTabViewEditor : AbstractSelectLineAnimationTabViewEditor
{
    [SerializeField] private Button ArrowUpDuration;
    [SerializeField] private Button ArrowDownDuration;
    [SerializeField] private TMP_Text ObjectLinkedText;
    [SerializeField] private Toggle LineChooserToggle;
    [SerializeField] private TMP_Text LineChooserText;
    [SerializeField] private Toggle LastWholeStepToggle;
    [SerializeField] private Toggle FadeToggle;
    [SerializeField] private Button CenterCameraButton;
    [SerializeField] private TMP_Text ShowHideEdgeText;
    [SerializeField] private TMP_Text UnitRulerText;

    /// <summary>
    /// Picking phase flags, set and cleared in order by OnClickButtonPickLine or StartNewRuler,
    /// SetFirstPoint, SetSecondPoint and Stop; Update does nothing while all three are false.
    /// </summary>
    private bool _isSelectingFirstPoint;
    private bool _isSelectingSecondPoint;
    private bool _isSettingRulerPoint;

    /// <summary>
    /// Picked objects and their points, kept both relative to the object's transform (what gets
    /// saved) and in world space (used for midpoints and drag math).
    /// </summary>
    protected GameObject _firstGameObjectLinked;
    protected Vector3 _firstPointLocalPosition;
    protected Vector3 _firstPointGlobalPosition;
    protected GameObject _secondGameObjectLinked;
    protected Vector3 _secondPointLocalPosition;
    protected Vector3 _secondPointGlobalPosition;

    /// <summary>
    /// Drag offset from the ruler's reference point to the projected mouse point; SaveShift stores
    /// it as the line end point.
    /// </summary>
    private Vector3 _shiftGlobalPosition;
    /// <summary>
    /// Direction stored with circle rulers and used as the drag axis for line rulers; null when no
    /// edge is picked, and SaveRulerBaseParameters and UpdateRulerShift read .Value, which throws
    /// while it is null.
    /// </summary>
    private Vector3? _orientationNormal = null;
    /// <summary>
    /// Curve edge points in the linked object's local space, passed to the preview and saved for
    /// curve rulers.
    /// </summary>
    private List<Vector3> _curvePointsLocal;

    /// <summary>
    /// Preview ruler that exists only during the drag phase; EndRuler destroys it only when that
    /// phase is active.
    /// </summary>
    private RulerPreview _tempRuler;

    #region MonoBehaviour
    /// <summary>
    /// The label is synced right away because the edge state may have changed while the tab was
    /// disabled and no message was received.
    /// </summary>
    private void OnEnable()
    {
        Messenger.AddListener<bool>("_ON_SHOW_HIDE_EDGE_", UpdateShowHideEdgeButton);
        UpdateShowHideEdgeButton(ControlerEditor.Instance.IsShowEgde());
    }

    private void OnDisable()
    {
        // Ends any pick in progress first, so a hidden tab leaves no preview, line renderer or
        // edge highlight behind.
        EndRuler();
        Messenger.RemoveListener<bool>("_ON_SHOW_HIDE_EDGE_", UpdateShowHideEdgeButton);
    }
    #endregion

    #region AbstractTabView
    public override bool HasValueSet()
    {
        return CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty;
    }

    public override void UpdateUI()
    {
        base.UpdateUI();
        SetDurationInteractable();
        LastWholeStepToggle.Set(CurrentGroup.m_infos.m_lastTheWholeStep, false);
        FadeToggle.Set(CurrentGroup.m_infos.m_fade, false);
        // The label reads as a reposition once a ruler start point exists, and as a first
        // placement otherwise.
        LineChooserText.text = InternalLangManager.Instance.GetString(CurrentGroup.m_infos.m_lineStartPoint != null ? "INTERNALM3PVMIRORIA_RulerReposition" : "INTERNALM3PVMIRORIA_RulerPosition");
        _animationPanel.UpdatePlayAnimationButtonInteractable();
        CenterCameraButton.interactable = CameraManager.Instance.HasCameraPosition();
        UpdateObjectsName();
        // The unit text key is the shared prefix plus the current unit name returned by the
        // controller.
        UnitRulerText.text = InternalLangManager.Instance.GetString("INTERNALM3PVMIRORIA_" + ControlerEditor.Instance.GetCurrentUnitMeasure());
    }

    private void UpdateObjectsName()
    {
        // Shows the last segment of each linked object's slash-separated path, e.g.
        // "Root/Arm/Bolt" shows "Bolt"; a name with no slash is shown whole.
        if (CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty)
        {
            string[] chars = CurrentGroup.m_editorsAxe.m_gameObjectLinked.Split('/');
            string textToDisplay = chars[chars.Length > 1 ? chars.Length - 1 : 0];
            // The second name is added on its own line only when it is set and differs from the
            // first, so rulers built on one object list it once.
            if (!string.IsNullOrEmpty(CurrentGroup.m_editorsAxe.m_secondGameObjectLinked) &&
                CurrentGroup.m_editorsAxe.m_secondGameObjectLinked != CurrentGroup.m_editorsAxe.m_gameObjectLinked)
            {
                string[] chars2 = CurrentGroup.m_editorsAxe.m_secondGameObjectLinked.Split('/');
                textToDisplay += "\n" + chars2[chars2.Length > 1 ? chars2.Length - 1 : 0];
            }
            ObjectLinkedText.text = textToDisplay;
        }
        else
        {
            ObjectLinkedText.text = string.Empty;
        }
    }

    private void UpdateShowHideEdgeButton(bool showEdge)
    {
        ShowHideEdgeText.text = showEdge ? InternalLangManager.Instance.GetString("INTERNALM3PVMIRORIA_ToggleButtonHideEdge") : InternalLangManager.Instance.GetString("INTERNALM3PVMIRORIA_ToggleButtonShowEdge");
    }

    public override void CleanTab()
    {
        base.CleanTab();
        // Clears the group's editor elements and ends any pick before redrawing, so the refreshed
        // UI shows an empty ruler state.
        CurrentGroup.m_editorsElements.Clear();
        EndRuler();
        UpdateUI();
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        FadeToggle.interactable = freeze;
        LastWholeStepToggle.interactable = freeze;
        LineChooserToggle.interactable = freeze;
        SetDurationInteractable();
    }

    protected override void UpdateMainValue() { }
    #endregion

    public void OnClickShowHideEdge()
    {
        ControlerEditor.Instance.ShowHideEdges();
    }

    #region Camera
    public void OnClickCameraCenter()
    {
        CameraManager.Instance.RecenterView(false);
    }
    #endregion

    #region ForceInitStep
    public void OnClickToggleFade(bool fade)
    {
        ModifyPanel();
        CurrentGroup.m_infos.m_fade = fade;
        // The group is moved to its end so the scene shows the result of the changed fade setting.
        _animationPanel.SetCurrentGroupToEnd();
    }
    #endregion

    #region AllTimeStep
    public void OnClickToggleLastWholeGroup(bool last)
    {
        ModifyPanel();
        CurrentGroup.m_infos.m_lastTheWholeStep = last;
        // Turning the option off restores a 2 second duration; turning it on leaves
        // SetDurationInteractable to set the duration to 0.
        if (!last)
        {
            CurrentGroup.m_duration = 2.0f;
            UpdateDurationValue();
        }
        _animationPanel.UpdatePlayAnimationButtonInteractable();
        SetDurationInteractable();
        _animationPanel.SetCurrentGroupToEnd();
    }

    /// <summary>
    /// Besides toggling the duration controls, this forces the duration to 0 whenever the group
    /// lasts the whole step, so the two settings cannot disagree.
    /// </summary>
    public void SetDurationInteractable()
    {
        _inputFieldDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;
        ArrowUpDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;
        ArrowDownDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;

        if (CurrentGroup.m_infos.m_lastTheWholeStep)
        {
            CurrentGroup.m_duration = 0.0f;
            UpdateDurationValue();
        }
    }
    #endregion

    #region PickLine
    public void OnClickButtonPickLine(bool isOn)
    {
        // A false value does nothing here; a pick is ended only through Stop, which also resets
        // the toggle.
        if (isOn)
        {
            // Locks other 3D selection, clears the saved start and end points and disables the
            // toggle, so the user cannot start a second pick until Stop re-enables it.
            _lock3DSelection = true;
            CurrentGroup.m_infos.m_lineStartPoint = null;
            CurrentGroup.m_infos.m_lineEndPoint = null;
            _animationPanel.SetCurrentGroupToEnd();
            _isSelectingFirstPoint = true;
            LineChooserToggle.interactable = false;
        }
    }

    /// <summary>
    /// Writes the picked data into CurrentGroup by ruler type; distance defaults to -1 when the
    /// caller gives none. Start points and the first object's path are saved for every type.
    /// </summary>
    private void SaveRulerBaseParameters(float distance = -1)
    {
        Debug.Log("Set ruler base position " + CurrentGroup.m_infos.m_rulerType);
        CurrentGroup.m_editorsAxe.m_gameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(_firstGameObjectLinked);
        CurrentGroup.m_infos.m_lineStartPoint = _firstPointLocalPosition;
        CurrentGroup.m_infos.m_secondLineStartPoint = _secondPointLocalPosition;
        switch (CurrentGroup.m_infos.m_rulerType)
        {
            // Point and straight-edge rulers keep a second object path, which equals the first for
            // a line edge.
            case RulerPreview.RulerType.BetweenPoints:
            case RulerPreview.RulerType.LineEdge:
                CurrentGroup.m_editorsAxe.m_secondGameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(_secondGameObjectLinked);
                break;
            // Circle rulers have no second object and store the orientation and the distance
            // passed in (the circle's radius from SetFirstPoint); _orientationNormal must be set
            // before this runs.
            case RulerPreview.RulerType.CircleEdge:
            case RulerPreview.RulerType.CircleDiameterEdge:
                CurrentGroup.m_editorsAxe.m_secondGameObjectLinked = string.Empty;
                CurrentGroup.m_editorsAxe.m_LocalOrientation = _orientationNormal.Value;
                CurrentGroup.m_editorsAxe.m_distance = distance;
                _animationPanel.SetCurrentGroupToEnd();
                ModifyPanel();
                break;

            // The curve point list is stored by reference, so it is the same list the preview
            // received.
            case RulerPreview.RulerType.CurveEdge:
                CurrentGroup.m_editorsAxe.m_secondGameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(_secondGameObjectLinked);
                CurrentGroup.m_infos.m_curvePoints = _curvePointsLocal;
                CurrentGroup.m_editorsAxe.m_distance = distance;
                break;
            case RulerPreview.RulerType.AngleEdge:
                break;
        }
    }

    /// <summary>
    /// The shift is saved as the line end point, which marks the ruler as fully placed.
    /// </summary>
    private void SaveShift(Vector3 shift)
    {
        Debug.Log("Save ruler shift position " + CurrentGroup.m_infos.m_rulerType);
        CurrentGroup.m_infos.m_lineEndPoint = shift;
        _animationPanel.SetCurrentGroupToEnd();
        ModifyPanel();
    }

    public void StartNewRuler()
    {
        // Wipes the saved ruler first so a new pick starts from the None type with no linked
        // objects.
        CleanCurrentRuler();
        _isSelectingFirstPoint = true;
    }

    /// <summary>
    /// Freezes camera rendering, then creates the preview from the Resources prefab and hands it
    /// every picked value; distance is -1 unless the caller supplies a curve length.
    /// </summary>
    private void AddTempRuler(float distance = -1)
    {
        CameraManager.Instance.FreezeCamRender();
        GameObject ruler = Instantiate(Resources.Load("Interface/Prefabs/Common/Ruler")) as GameObject;
        _tempRuler = ruler.GetComponent<RulerPreview>();
        _tempRuler.SetRulerBasePositions(_firstGameObjectLinked, _firstPointLocalPosition, _secondGameObjectLinked, _secondPointLocalPosition, _orientationNormal, CurrentGroup.m_infos.m_rulerType, distance, _curvePointsLocal);
    }

    public void EndRuler()
    {
        // The preview exists only in the drag phase, so it is destroyed only then, before Stop
        // clears the flags.
        if (_isSettingRulerPoint)
            Destroy(_tempRuler.gameObject);

        Stop();
    }

    private void CleanCurrentRuler()
    {
        // Resets every saved ruler field on the group back to its empty state, with the ruler type
        // set to None.
        CurrentGroup.m_editorsAxe.m_gameObjectLinked = string.Empty;
        CurrentGroup.m_editorsAxe.m_secondGameObjectLinked = string.Empty;
        CurrentGroup.m_infos.m_curvePoints = null;
        CurrentGroup.m_infos.m_lineStartPoint = null;
        CurrentGroup.m_infos.m_secondLineStartPoint = null;
        CurrentGroup.m_infos.m_rulerType = RulerPreview.RulerType.None;
        CurrentGroup.m_infos.m_curvePoints = null;
        CurrentGroup.m_editorsAxe.m_LocalOrientation = Vector3.zero;
        CurrentGroup.m_editorsAxe.m_distance = 0;
    }

    protected virtual void Update()
    {
        if (_isSelectingFirstPoint || _isSelectingSecondPoint || _isSettingRulerPoint)
        {
            // Input over UI windows or popups, or during manual camera rotation, is ignored so
            // those clicks never pick or commit ruler points.
            if (!AbstractView.AbstractInstance.IsInsideAnyWindow() && !AbstractView.AbstractInstance.IsPopupVisible() && !CameraManager.Instance.IsCameraManualyRotating())
            {
                if (_isSelectingFirstPoint)
                {
                    RaycastHit hit;
                    // Raycasts up to 1,000,000 units against the layers the main camera renders;
                    // on a miss nothing happens this frame.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000000f, Camera.main.cullingMask))
                    {
                        // When no edge is under the cursor, the hit becomes a Point entity at the
                        // hit position with a rounded normal, so plain surface points can still be
                        // picked.
                        if (!AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true))
                        {
                            AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal), EntityType.Point);
                        }

                        // The pick commits on mouse button release; otherwise the temporary
                        // crosshair follows the hovered object.
                        if (Input.GetMouseButtonUp(0))
                        {
                            SetFirstPoint(hit);
                            DestroyCrossDotted();
                            return;
                        }

                        CreateTemporyDynamicCrossDotted(hit.collider.gameObject);
                        return;
                    }
                }
                else if (_isSelectingSecondPoint)
                {
                    // The rubber-band line end is placed at the cursor at the same camera distance
                    // as the first point, so it follows the mouse even when the raycast misses.
                    float distFromCamera = Vector3.Distance(_firstPointGlobalPosition, Camera.main.transform.position);
                    Vector3 screenTo3DPoint = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distFromCamera));
                    SetLineRendererBetweenPoints(screenTo3DPoint);
                    RaycastHit hit;
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000000f, Camera.main.cullingMask))
                    {
                        // For point-to-point rulers the hit is registered as a point directly,
                        // without checking for edge hover.
                        if (CurrentGroup.m_infos.m_rulerType == RulerPreview.RulerType.BetweenPoints || !AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true))
                        {
                            AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal), EntityType.Point);
                        }

                        if (Input.GetMouseButtonUp(0))
                        {
                            SetSecondPoint(hit);
                            DestroyCrossDotted();
                            return;
                        }

                        CreateTemporyDynamicCrossDotted(hit.collider.gameObject);
                        return;
                    }
                }
                else if (_isSettingRulerPoint)
                {
                    // During the drag the preview is moved every frame, and the release saves the
                    // current offset, destroys the preview and refreshes the tab.
                    UpdateRulerShift();
                    if (Input.GetMouseButtonUp(0))
                    {
                        SaveShift(_shiftGlobalPosition);
                        EndRuler();
                        UpdateUI();
                    }
                }
            }
        }
    }

    public void Stop()
    {
        // Returns the tab to its idle state: clears every phase flag and the picked objects,
        // removes helper visuals and highlights, and unlocks and resets the pick toggle.
        _lock3DSelection = false;
        _isSelectingFirstPoint = false;
        _isSelectingSecondPoint = false;
        _isSettingRulerPoint = false;
        _orientationNormal = null;
        DestroyLineRenderer();
        DestroyCrossDotted();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        _firstGameObjectLinked = null;
        _secondGameObjectLinked = null;
        LineChooserToggle.isOn = false;
        LineChooserToggle.interactable = true;
    }

    /// <summary>
    /// The edge entity type decides the ruler: point or face waits for a second click, a circle
    /// finishes at once, and a line or curve goes straight to the drag phase.
    /// </summary>
    protected void SetFirstPoint(RaycastHit hit)
    {
        _isSelectingFirstPoint = false;
        _firstGameObjectLinked = hit.collider.gameObject;
        ObjectLinkedText.text = _firstGameObjectLinked.name;

        if (GetEdgeEntityParameter().type == EntityType.Point || GetEdgeEntityParameter().type == EntityType.Face)
        {
            CurrentGroup.m_infos.m_rulerType = RulerPreview.RulerType.BetweenPoints;
            _isSelectingSecondPoint = true;
            // The world point feeds the rubber-band line and midpoint math; the local point,
            // relative to the hit object's transform, is what gets saved.
            _firstPointGlobalPosition = hit.point;
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(hit.point);
            CreateLineRenderer(hit.collider.gameObject, hit.point);
            Debug.Log("Select first point");
        }
        else if (GetEdgeEntityParameter().type == EntityType.Circle)
        {
            CurrentGroup.m_infos.m_rulerType = RulerPreview.RulerType.CircleEdge;
            _secondGameObjectLinked = _firstGameObjectLinked;
            // The entity's position and the value Utils.ClosestPoints returns for the local hit
            // point over the circle's points become the two saved points, both local to the picked
            // object.
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(GetEdgeEntityParameter().position);
            Vector3 circlePoint = Utils.ClosestPoints(_secondGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
            _secondPointLocalPosition = circlePoint;
            _orientationNormal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);

            Debug.Log("Select circle point");
            // A circle ruler is saved with its radius as the distance and picking stops here, with
            // no preview or drag phase.
            SaveRulerBaseParameters(GetEdgeEntityParameter().GetRadius());
            AbstractControler.AbstractInstance.DestroyEdgeHighlight();
            Stop();
            UpdateUI();
        }
        else if (GetEdgeEntityParameter().type == EntityType.Line)
        {
            CurrentGroup.m_infos.m_rulerType = RulerPreview.RulerType.LineEdge;
            _secondGameObjectLinked = _firstGameObjectLinked;
            // Line entity points are already local to the object, so they are used as they are and
            // transformed once to world space.
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[0]);
            _secondPointLocalPosition = GetEdgeEntityParameter().points[1];
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[1]);
            _orientationNormal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);
            // The cross product of the edge vector and the entity orientation is perpendicular to
            // both, and UpdateRulerShift drags the ruler along it.
            _orientationNormal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormal.Value).normalized;

            AddTempRuler();
            SaveRulerBaseParameters();
            AbstractControler.AbstractInstance.DestroyEdgeHighlight();
            _isSettingRulerPoint = true;
        }
        else if (GetEdgeEntityParameter().type == EntityType.Curve)
        {
            CurrentGroup.m_infos.m_rulerType = RulerPreview.RulerType.CurveEdge;
            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_firstPointLocalPosition);
            Vector3 circlePoint = Utils.ClosestPoints(_secondGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
            _secondPointLocalPosition = circlePoint;
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_secondPointLocalPosition);
            _orientationNormal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);
            _orientationNormal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormal.Value).normalized;
            _curvePointsLocal = GetEdgeEntityParameter().points;

            // The curve's approximate length is given to both the preview and the saved group as
            // the ruler distance.
            float distance = GetEdgeEntityParameter().GetApproximateCurveDistance();
            AddTempRuler(distance);
            SaveRulerBaseParameters(distance);
            AbstractControler.AbstractInstance.DestroyEdgeHighlight();
            _isSettingRulerPoint = true;
        }
    }

    protected void SetSecondPoint(RaycastHit hit)
    {
        _isSelectingSecondPoint = false;
        _isSettingRulerPoint = true;
        _secondGameObjectLinked = hit.collider.gameObject;
        // Both points are now known, so the rubber-band line is replaced by the ruler preview, the
        // base data is saved and the drag phase starts.
        _secondPointLocalPosition = _secondGameObjectLinked.transform.InverseTransformPoint(hit.point);
        _secondPointGlobalPosition = hit.point;
        DestroyLineRenderer();
        AddTempRuler();
        SaveRulerBaseParameters();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        UpdateObjectsName();
    }

    /// <summary>
    /// Projects the mouse onto an axis through the ruler's reference point and keeps the offset
    /// from that point. Example: points (0,0,0) and (2,0,0) give midpoint (1,0,0); a projection at
    /// (1,0.5,0) gives shift (0,0.5,0).
    /// </summary>
    protected virtual void UpdateRulerShift()
    {
        Vector3 shiftPosition = Vector3.zero;
        Vector3 middlePoint = Vector3.zero;
        if (CurrentGroup.m_infos.m_rulerType == RulerPreview.RulerType.BetweenPoints)
        {
            middlePoint = (_firstPointGlobalPosition + _secondPointGlobalPosition) / 2;
            // Point-to-point rulers drag along camera up or camera left, chosen by the result of
            // Utils.IsVerticalBiggerBetweenPoints for the two points.
            bool raySideVertical = Utils.IsVerticalBiggerBetweenPoints(_firstPointGlobalPosition, _secondPointGlobalPosition);
            shiftPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(middlePoint, raySideVertical ? Camera.main.transform.up : -Camera.main.transform.right);
        }
        else if (CurrentGroup.m_infos.m_rulerType == RulerPreview.RulerType.LineEdge)
        {
            middlePoint = (_firstPointGlobalPosition + _secondPointGlobalPosition) / 2;
            shiftPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(middlePoint, _orientationNormal.Value);
        }
        else if (CurrentGroup.m_infos.m_rulerType == RulerPreview.RulerType.CurveEdge)
        {
            // Curve rulers use the second point rather than a midpoint as the drag reference.
            middlePoint = _secondPointGlobalPosition;
            bool raySideVertical = Utils.IsVerticalBiggerBetweenPoints(_firstPointGlobalPosition, _secondPointGlobalPosition);
            shiftPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(middlePoint, raySideVertical ? Camera.main.transform.up : -Camera.main.transform.right);
        }

        // For any other ruler type both values stay zero, so the shift is zero.
        _shiftGlobalPosition = shiftPosition - middlePoint;
        _tempRuler.SetShiftAndUpdatePositions(_shiftGlobalPosition);
    }

    protected virtual void CreateLineRenderer(GameObject gameobjectSource, Vector3 position)
    {
        Material material = Resources.Load<Material>("Materials/Common/GUIOverlay");
        // The line is parented under the picked object and starts with both ends at the hit point,
        // so it has zero length until the cursor moves.
        _lineRenderer = Utils.CreateLineRenderer(gameobjectSource.transform, material, "LineRenderer", Color.white, LineAlignment.View);
        _lineRenderer.transform.localRotation = Quaternion.Euler(0, 90, 0);
        _lineRenderer.SetPositions(new Vector3[] { position, position });
    }

    protected void SetLineRendererBetweenPoints(Vector3 position)
    {
        // Called every frame during the second-point phase, so it skips work when no line exists.
        if (_lineRenderer != null)
        {
            float sizeLine = GetSizeLineRenderer(position);
            _lineRenderer.startWidth = sizeLine;
            _lineRenderer.endWidth = sizeLine;
            _lineRenderer.SetPosition(1, position);
        }
    }

    protected override float GetSizeLineRenderer(Vector3 position)
    {
        // Width grows with camera distance, e.g. 10 units away gives 10 / 500 = 0.02.
        return Utils.GetDistanceFromCamera(position) / 500;
    }
    protected override float GetSizeCrossDotted()
    {
        // The crosshair scales with the hovered entity's distance from the camera, e.g. 10 units
        // gives 10 / 200 = 0.05.
        return Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position) / 200;
    }
    #endregion
}
