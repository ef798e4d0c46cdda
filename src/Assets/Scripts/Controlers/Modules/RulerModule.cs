/*
 * Turns mouse clicks in a Unity scene into measurements. Each frame Update raycasts from the mouse
 * through the main camera, finds the point, face, line, curve or circle under the cursor, and
 * turns clicks into RulerPreview objects kept in _rulers under one shared container.
 * My3DplayerManager.Instance.IsExternalViewerVersion picks one of two input paths. UpdateRuler and
 * SetFirstPoint build a measurement from single clicks and can also select flat mesh faces.
 * UpdateRulerOld, SetFirstPointOld and SetSecondPoint walk through first point, second point and
 * shift stages, driven by the three selection flags, and SelectPointNumber reports each stage to a
 * subscribed callback. When enough rulers or faces exist, SendResultsToMeasureMenu builds a
 * localized text result with distances, angles and per-axis deltas, draws helper lines, and sends
 * the text to the ruler menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs as a Unity component: Start prepares the face materials once, and Update drives selection
/// every frame. The Stop, ResetRuler and StopEverything methods tear down previews, faces and
/// helper lines, each clearing more state than the one before.
/// </summary>
public class RulerModule : AbstractLineSelectionModule
{
    /// <summary>
    /// Kind of measurement for the ruler being built. It goes to the click callback and to each new
    /// RulerPreview, and Stop resets it to Default or BetweenPoints depending on the viewer
    /// version.
    /// </summary>
    protected RulerPreview.RulerType _rulerType = RulerPreview.RulerType.BetweenPoints;
    /// <summary>
    /// -1 means no precomputed distance. AddNewRulerAndSetBasePositions overwrites it only when its
    /// argument is not -1, and the stop methods put it back to -1.
    /// </summary>
    protected float _distance = -1f;
    /// <summary>
    /// Stage flags for the selection flow. UpdateRulerOld checks them in the order first point,
    /// second point, shift, and IsActive reports true while any one of them is set.
    /// </summary>
    protected bool _isSelectingFirstPoint;
    protected bool _isSelectingSecondPoint;
    protected bool _isSettingRulerPoint;

    /// <summary>
    /// Every placed ruler in creation order. The last entry is the one being shifted or cancelled,
    /// and SendResultsToMeasureMenu reads entries 0 and 1 to combine two measurements.
    /// </summary>
    protected List<RulerPreview> _rulers = new List<RulerPreview>();
    /// <summary>
    /// Parent of every ruler, created lazily in AddNewRulerAndSetBasePositions and destroyed by
    /// DeleteAllRulers. Once destroyed, Unity's null check reports it missing, so the next ruler
    /// creates a new one.
    /// </summary>
    private Transform _rulersContainer;

    /// <summary>
    /// Set from outside through SetToolMode. It decides which entity types a click accepts and
    /// which edge selection type the hover test uses.
    /// </summary>
    protected RulerToolMode _currentToolMode;

    /// <summary>
    /// When true and the tool mode is BetweenPoints, two-point rulers use BetweenPoints3Axis
    /// instead of BetweenPoints.
    /// </summary>
    private bool _3AxisOptionEnable;

    /// <summary>
    /// The anchor objects and points of the ruler being built. Local positions are in the linked
    /// object's space and go into RulerPreview, while the global copies feed the shift and plane
    /// math.
    /// </summary>
    protected GameObject _firstGameObjectLinked;
    protected Vector3 _firstPointLocalPosition;
    protected Vector3 _firstPointGlobalPosition;
    protected GameObject _secondGameObjectLinked;
    protected Vector3 _secondPointLocalPosition;
    protected Vector3 _secondPointGlobalPosition;
    protected Vector3 _shiftGlobalPosition;
    /// <summary>
    /// Null for point measurements. Circle, line and curve picks set it to a direction, which
    /// UpdateRulerShift uses as the offset axis for LineEdge rulers.
    /// </summary>
    protected Vector3? _orientationNormalLocal;

    /// <summary>
    /// Set when the mouse is pressed in UpdateRuler. A release counts as a scene click only if the
    /// press did not start over a window.
    /// </summary>
    private bool clickDownOnUI;

    /// <summary>
    /// Sampled edge points, in the linked object's local space, kept for circle angle snapping and
    /// curve rulers.
    /// </summary>
    private List<Vector3> _pointsLocalList;
    /// <summary>
    /// World normal of the selected circle. When the raycast misses in the angle stage,
    /// UpdateRulerOld builds a fallback plane from it.
    /// </summary>
    private Vector3 _orientationNormalGlobal;
    private Callback<int, RulerPreview.RulerType> _clickCallback;

    /// <summary>
    /// True while the pick position should come from the snapped entity position in the next field
    /// rather than from hit.point.
    /// </summary>
    private bool _isCenterInBetweenPoints = false;
    private Vector3 _isCenterInBetweenPointsTempVector = Vector3.zero;

    private GameObject _tempHighlightMesh;

    /// <summary>
    /// Filled by FaceMaterials: green materials for confirmed faces and red ones for the hover
    /// face.
    /// </summary>
    private Material[] _materialsToApplyToCreatedMesh;
    private Material[] _materialsToApplyToHighlightMesh;

    /// <summary>
    /// The single hover highlight mesh, reused across frames. It is hidden whenever the mouse moves
    /// or points at something that is not a selectable face.
    /// </summary>
    private GameObject _tempCreatedMesh;

    /// <summary>
    /// Confirmed face selections. Clicking the same face again removes it, so this list toggles
    /// entries.
    /// </summary>
    private List<RulerToolFaceStruct> _facesList = new List<RulerToolFaceStruct>();

    /// <summary>
    /// Helper lines drawn by DrawLineBetweenTwoVerticesWithDecomposition. Each call overwrites
    /// these fields, and DestroyLineBetweenTwoVertices removes them along with the endpoint
    /// spheres.
    /// </summary>
    private GameObject _lineBetweenTwoVertices;
    private GameObject _lineBetweenTwoVerticesXAxe;
    private GameObject _lineBetweenTwoVerticesYAxe;
    private GameObject _lineBetweenTwoVerticesZAxe;
    private List<GameObject> _lineEndSpheres = new List<GameObject>();
    /// <summary>
    /// Starts at positive infinity, so the first frame always counts as mouse movement and resets
    /// the stillness counter.
    /// </summary>
    private Vector3 _previousMousePosition = Vector2.positiveInfinity;
    /// <summary>
    /// Counts consecutive frames with no mouse movement and no scroll. UpdateRuler does its hover
    /// and click work only once this reaches 2.
    /// </summary>
    private int _currentFrameSinceNotMoving = 0;

    /// <summary>
    /// Running sum of line lengths and approximate curve lengths added by the first-point methods.
    /// Only DeleteAllRulers resets it to 0.
    /// </summary>
    private float _totalLength;

    private RulerFilter _rulerFilter;

    public bool HasRulers { get { return _rulers.Count > 0; } }
    public int RulersNumber { get { return _rulers.Count; } }
    /// <summary>
    /// Mirrors the stage flags, so it reads false after Stop only if StartNewRuler has not been
    /// called since. Stop leaves the first-point flag set.
    /// </summary>
    public bool IsActive { get { return _isSelectingFirstPoint || _isSelectingSecondPoint || _isSettingRulerPoint; } }

    /// <summary>
    /// Builds the face highlight materials before any face can be hovered, because
    /// FaceHighlightOnMouseOverAndCreateOnClick assigns them without checking them.
    /// </summary>
    private void Start()
    {
        FaceMaterials();
        Debug.Log("On rejoue l'applie");
    }

    /// <summary>
    /// Arms the first-point stage and notifies the callback with 1 and the current ruler type.
    /// </summary>
    public virtual void StartNewRuler()
    {
        SelectPointNumber(1);
    }

    /// <summary>
    /// Only a ruler still in the shift stage counts as unfinished, so only then is the last ruler
    /// destroyed and removed. Completed rulers stay.
    /// </summary>
    public void CancelRuler()
    {
        if (_isSettingRulerPoint && _rulers.Count > 0)
        {
            Destroy(_rulers[_rulers.Count - 1].gameObject);
            _rulers.RemoveAt(_rulers.Count - 1);
        }

        Stop();
    }

    /// <summary>
    /// Full reset for the old flow. It clears every stage flag, so nothing is picked until
    /// StartNewRuler runs again, and it also removes the edge highlight.
    /// </summary>
    public virtual void StopOld()
    {
        _isSelectingFirstPoint = false;
        _isSelectingSecondPoint = false;
        _isSettingRulerPoint = false;
        _orientationNormalLocal = null;
        _distance = -1f;

        DestroyLineRenderer();
        DestroyCrossDotted();

        _rulerType = RulerPreview.RulerType.BetweenPoints;

        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
    }

    /// <summary>
    /// Unlike StopOld, this leaves _isSelectingFirstPoint set, so the tool stays armed for the next
    /// click, and it leaves _isSelectingSecondPoint as it was. The rulers themselves survive.
    /// </summary>
    public virtual void Stop()
    {
        _isSettingRulerPoint = false;
        _isSelectingFirstPoint = true;
        _orientationNormalLocal = null;
        _distance = -1f;

        DestroyLineRenderer();
        DestroyCrossDotted();

        if(My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            _rulerType = RulerPreview.RulerType.Default;
        }
        else
        {
            _rulerType = RulerPreview.RulerType.BetweenPoints;
        }

        // With exactly one ruler its renderer stays. With two or more, every ruler's renderer is
        // removed through DestroyRenderer.
        if (RulersNumber > 1)
        {
            for (int i = 0; i < RulersNumber; i++)
            {
                _rulers[i].DestroyRenderer();
            }
        }
    }

    /// <summary>
    /// Does everything Stop does, then deletes all rulers, faces and helper lines and finally
    /// destroys this component. Nothing on this instance should be called afterwards.
    /// </summary>
    public virtual void StopEverything()
    {
        _isSettingRulerPoint = false;
        _isSelectingFirstPoint = true;
        _orientationNormalLocal = null;
        _distance = -1f;

        DestroyLineRenderer();
        DestroyCrossDotted();

        if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            _rulerType = RulerPreview.RulerType.Default;
        }
        else
        {
            _rulerType = RulerPreview.RulerType.BetweenPoints;
        }

        if (RulersNumber > 1)
        {
            for (int i = 0; i < RulersNumber; i++)
            {
                _rulers[i].DestroyRenderer();
            }
        }


        DeleteAllRulers();
        CleanCreatedFacesList();
        DestroyLineBetweenTwoVertices();
        clickDownOnUI = false;
        // Destroy(this) removes only this component from its GameObject, at the end of the frame.
        Destroy(this);
    }

    /// <summary>
    /// Runs Stop before sending results because Stop keeps the rulers, so SendResultsToMeasureMenu
    /// still sees them. SelectPointNumber with no argument sets no flag and passes -1 to the
    /// callback, marking the measurement as complete.
    /// </summary>
    protected void EndRuler()
    {
        if (AbstractControler.IsPreviewSandBoxVRMode)
        {
            ViewPreview.Instance.ForceToggleRulerToFalse();
        }

        Stop();
        SelectPointNumber();
        SendResultsToMeasureMenu();
    }

    /// <summary>
    /// In external viewer mode outside sandbox VR, replays the finished ruler as an animation and
    /// then deletes the rulers. For AngleEdge it uses the ruler's circle center and circle point
    /// instead of the stored point positions.
    /// </summary>
    protected void EndRulerOld()
    {
        Debug.Log("Voila meme");
        ViewPreview.Instance.ForceToggleRulerToFalse();

        if (!AbstractControler.IsPreviewSandBoxVRMode && AbstractControler.IsExternalViewerMode)
        {
            if (_rulerType == RulerPreview.RulerType.AngleEdge)
            {
                ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayRulerAnimation(_firstGameObjectLinked, _rulers[_rulers.Count - 1].CenterCircleLocal, _secondGameObjectLinked, _rulers[_rulers.Count - 1].PointCircleLocal, _orientationNormalLocal, _rulerType, _distance, _shiftGlobalPosition, _pointsLocalList);
            }
            else
            {
                ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayRulerAnimation(_firstGameObjectLinked, _firstPointLocalPosition, _secondGameObjectLinked, _secondPointLocalPosition, _orientationNormalLocal, _rulerType, _distance, _shiftGlobalPosition, _pointsLocalList);
            }
            DeleteAllRulers();
            ViewExternalViewer.Instance.ForceToggleRulerToFalse();
            ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
        }

        StopOld();
        SelectPointNumberOld();
    }

    /// <summary>
    /// Faces are left alone here; CleanCreatedFacesList handles them. The running length goes back
    /// to 0 so the next measurement starts a new total.
    /// </summary>
    public void DeleteAllRulers()
    {
        foreach (RulerPreview ruler in _rulers)
        {
            Destroy(ruler.gameObject);
        }

        _rulers.Clear();

        if (_rulersContainer != null)
        {
            Destroy(_rulersContainer.gameObject);
        }

        _totalLength = 0;
        AbstractControler.AbstractInstance.DestroySelectedEdgesHighlightList();
    }

    /// <summary>
    /// Instantiates the Ruler prefab from Resources under the container and passes it the current
    /// anchors, type and points. Two rulers, or one ruler plus any face, end the measurement at
    /// once. For example, clicking one line adds ruler 1 and waits; clicking a second line adds
    /// ruler 2 and EndRuler reports both.
    /// </summary>
    protected void AddNewRulerAndSetBasePositions(float distance = -1)
    {
        if (_rulersContainer == null)
        {
            _rulersContainer = new GameObject("RulersContainer").transform;
        }

        if (distance != -1)
        {
            // SetRulerBasePositions is given the distance argument itself, so a call with no
            // argument passes -1 even if _distance already holds a value.
            _distance = distance;
        }

        // The frozen camera render is undone in FaceHighlightOnMouseOverAndCreateOnClick, which
        // unfreezes it when IsCamFreeze is set.
        CameraManager.Instance.FreezeCamRender();

        // The base surface color goes only to a lone first measurement: no earlier ruler, no face,
        // and not a Point ruler.
        bool hasSingleRulerBaseSurfaceColor = RulersNumber == 0 && _facesList.Count == 0 && _rulerType != RulerPreview.RulerType.Point;

        GameObject rulerGameObject = Instantiate(Resources.Load("Interface/Prefabs/Common/Ruler"), _rulersContainer) as GameObject;
        RulerPreview rulerPreview = rulerGameObject.GetComponent<RulerPreview>();

        rulerPreview.SetRulerBasePositions(_firstGameObjectLinked, _firstPointLocalPosition, _secondGameObjectLinked, _secondPointLocalPosition, _orientationNormalLocal, _rulerType, distance, _pointsLocalList, hasSingleRulerBaseSurfaceColor);

        _rulers.Add(rulerPreview);
        if (RulersNumber > 1 || _facesList.Count > 0)
        {
            EndRuler();
        }
    }

    /// <summary>
    /// Stores the offset and applies it to the most recent ruler only. With no rulers the offset is
    /// just stored.
    /// </summary>
    protected void SetShiftAndUpdatePositionsRuler(Vector3 shiftGlobalPosition)
    {
        _shiftGlobalPosition = shiftGlobalPosition;

        if (_rulers.Count > 0)
        {
            _rulers[_rulers.Count - 1].SetShiftAndUpdatePositions(shiftGlobalPosition);
        }
    }

    /// <summary>
    /// Only one callback is kept; subscribing again replaces the previous one.
    /// </summary>
    public void SubscribeClickCallback(Callback<int, RulerPreview.RulerType> callback)
    {
        _clickCallback = callback;
    }

    public void ClearSubscribeClickCallback()
    {
        _clickCallback = null;
    }

    public void SetToolMode(RulerToolMode toolMode)
    {
        _currentToolMode = toolMode;
    }

    /// <summary>
    /// While the second point is being chosen in BetweenPoints mode, the ruler in progress is
    /// retyped at once, so toggling the option takes effect before the click.
    /// </summary>
    public void SetRuler3AxisOption(bool enable)
    {
        _3AxisOptionEnable = enable;

        if (_isSelectingSecondPoint && _currentToolMode == RulerToolMode.BetweenPoints)
        {
            _rulerType = _3AxisOptionEnable == false ? RulerPreview.RulerType.BetweenPoints : RulerPreview.RulerType.BetweenPoints3Axis;
        }
    }

    /// <summary>
    /// Decides whether the entity the controller currently reports fits the tool mode. Default and
    /// unlisted modes accept anything and None rejects everything. For example, Diameter mode with
    /// a Line entity returns false, so the release is ignored.
    /// </summary>
    private bool IsCurrentEdgeTypeComputingWithCurrentToolMode()
    {
        EntityType entityType = GetEdgeEntityParameter().type;

        switch (_currentToolMode)
        {
            case RulerToolMode.Default:
                return true;

            case RulerToolMode.Radius:
            case RulerToolMode.Diameter:
            case RulerToolMode.Angle:
                return entityType == EntityType.Circle;

            case RulerToolMode.Line:
                return entityType == EntityType.Line;

            case RulerToolMode.BetweenPoints:
                return entityType == EntityType.Point;

            case RulerToolMode.Curve:
                return entityType == EntityType.Curve;
            case RulerToolMode.None:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Maps the tool mode to the edge filter passed to EdgeOnMouseOver. None and unlisted modes
    /// fall back to Default.
    /// </summary>
    private EdgeSelectionType GetEdgeSelectionTypeForCurrentToolMode()
    {
        switch (_currentToolMode)
        {
            case RulerToolMode.Default:
                return EdgeSelectionType.Default;

            case RulerToolMode.Radius:
            case RulerToolMode.Diameter:
            case RulerToolMode.Angle:
                return EdgeSelectionType.Circle;

            case RulerToolMode.Line:
                return EdgeSelectionType.StraightLine;

            case RulerToolMode.BetweenPoints:
                return EdgeSelectionType.BetweenPoints;

            case RulerToolMode.Curve:
                return EdgeSelectionType.NonStraightLine;
        }

        return EdgeSelectionType.Default;
    }

    /// <summary>
    /// Values 1, 2 and 3 set the matching flag, and any other value sets none. No flag is ever
    /// cleared here, and the callback receives the number whenever one is subscribed.
    /// </summary>
    private void SelectPointNumberOld(int number = -1)
    {
        if (number == 1)
        {
            _isSelectingFirstPoint = true;
        }
        else if (number == 2)
        {
            _isSelectingSecondPoint = true;
        }
        else if (number == 3)
        {
            _isSettingRulerPoint = true;
        }

        if (_clickCallback != null)
        {
            _clickCallback(number, _rulerType);
        }
    }

    /// <summary>
    /// Unlike SelectPointNumberOld, 3 sets no flag here and only reaches the callback. UpdateRuler
    /// sets _isSettingRulerPoint directly.
    /// </summary>
    private void SelectPointNumber(int number = -1)
    {
        if (number == 1)
        {
            _isSelectingFirstPoint = true;
        }
        else if (number == 2)
        {
            _isSelectingSecondPoint = true;
        }

        if (_clickCallback != null)
        {
            _clickCallback(number, _rulerType);
        }
    }

    /// <summary>
    /// Chooses the input path every frame from the viewer version, so switching versions at runtime
    /// changes which flow handles the next frame.
    /// </summary>
    protected virtual void Update()
    {
         if (My3DplayerManager.Instance.IsExternalViewerVersion)
         {
             UpdateRuler();
         }
        else
        {
            UpdateRulerOld();
        }
    }

    /// <summary>
    /// Does nothing unless a stage flag is set, the cursor is outside every window and popup, and
    /// the camera is not being rotated by hand.
    /// </summary>
    private void UpdateRulerOld()
    {
        if (_isSelectingFirstPoint || _isSelectingSecondPoint || _isSettingRulerPoint)
        {
            if (!AbstractView.AbstractInstance.IsInsideAnyWindow() && !AbstractView.AbstractInstance.IsPopupVisible() && !CameraManager.Instance.IsCameraManualyRotating())
            {
                if (AbstractControler.IsExternalViewerMode && Input.GetKeyDown(KeyCode.Escape))
                {
                    CancelRuler();
                    ViewExternalViewer.Instance.ForceToggleRulerToFalse();
                }

                if (_isSelectingFirstPoint)
                {
                    // Raycasts up to 1,000,000 units against the layers the main camera renders.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000000, Camera.main.cullingMask))
                    {
                        // In BetweenPoints mode this block always runs. In other modes it runs
                        // only when EdgeOnMouseOver finds no edge of the mode's type under the
                        // cursor, so a plain surface point or a circle center is offered instead.
                        if (GetEdgeSelectionTypeForCurrentToolMode() == EdgeSelectionType.BetweenPoints || AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true, GetEdgeSelectionTypeForCurrentToolMode()) == false)
                        {
                            // Without a circle under the cursor, the raw hit point becomes a Point
                            // entity, with its normal rounded to 0.00001 so nearly identical
                            // normals compare equal.
                            if (AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true, EdgeSelectionType.Circle) == false)
                            {
                                AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal, 0.00001), EntityType.Point);
                            }
                            else
                            {
                                // A circle under the cursor snaps the pick to the entity position.
                                // The snapped position is kept so a release places the point there
                                // rather than at hit.point.
                                _isCenterInBetweenPoints = true;
                                CreateTemporyDynamicCrossDotted(hit.collider.gameObject, GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation);
                                _isCenterInBetweenPointsTempVector = GetEdgeEntityParameter().position;

                                if (Input.GetMouseButtonUp(0) == true)
                                {
                                    AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, _isCenterInBetweenPointsTempVector, GetEdgeEntityParameter().orientation, EntityType.Point);
                                    SetFirstPointOld(hit);
                                    DestroyCrossDotted();
                                }
                            }
                        }

                        // An ordinary release is accepted only when the entity fits the tool mode.
                        // Otherwise the dotted cross follows the current entity position as hover
                        // feedback.
                        if (Input.GetMouseButtonUp(0) == true && IsCurrentEdgeTypeComputingWithCurrentToolMode())
                        {
                            SetFirstPointOld(hit);
                            DestroyCrossDotted();
                        }
                        else
                        {
                            _isCenterInBetweenPoints = false;
                            CreateTemporyDynamicCrossDotted(hit.collider.gameObject, GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation);
                        }
                    }
                }
                else if (_isSelectingSecondPoint)
                {
                    // The rubber-band line's far end is the cursor unprojected to the depth of
                    // Vector3.Distance between _firstPointLocalPosition and the camera.
                    if (_rulerType == RulerPreview.RulerType.BetweenPoints || _rulerType == RulerPreview.RulerType.BetweenPoints3Axis)
                    {
                        float distanceInView = Vector3.Distance(_firstPointLocalPosition, Camera.main.transform.position);
                        Vector3 mousePosInView = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distanceInView));
                        SetLineRendererBetweenPoints(mousePosInView);

                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000000, Camera.main.cullingMask))
                        {
                            // Same snapping as in the first stage: a raw surface point unless a
                            // circle is under the cursor, in which case its entity position is
                            // used.
                            if (AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true, EdgeSelectionType.Circle) == false)
                            {
                                AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal, 0.00001), EntityType.Point);
                            }
                            else
                            {
                                _isCenterInBetweenPoints = true;
                                CreateTemporyDynamicCrossDotted(hit.collider.gameObject, GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation);
                                _isCenterInBetweenPointsTempVector = GetEdgeEntityParameter().position;

                                if (Input.GetMouseButtonUp(0) == true)
                                {
                                    AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, _isCenterInBetweenPointsTempVector, GetEdgeEntityParameter().orientation, EntityType.Point);
                                    SetSecondPoint(hit);
                                    DestroyCrossDotted();
                                }
                            }

                            // A release away from any circle takes the raw point. The circle case
                            // is handled by the snapped branch above.
                            if (Input.GetMouseButtonUp(0) == true && AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true, EdgeSelectionType.Circle) == false)
                            {
                                SetSecondPoint(hit);
                                DestroyCrossDotted();
                            }
                            else
                            {
                                _isCenterInBetweenPoints = false;
                                CreateTemporyDynamicCrossDotted(hit.collider.gameObject, GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation);
                            }
                        }
                    }
                    else if (_rulerType == RulerPreview.RulerType.AngleEdge)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        if (Physics.Raycast(ray, out RaycastHit hit, 1000000, Camera.main.cullingMask))
                        {
                            UpdateAngleSecondPoint(hit.point);

                            if (Input.GetMouseButtonUp(0) == true)
                            {
                                EndRulerOld();
                                DestroyCrossDotted();
                            }
                        }
                        else
                        {
                            // When the ray hits nothing, the cursor is projected onto the plane of
                            // the circle through the first point. If the ray is parallel to that
                            // plane or points away from it, Raycast returns false and nothing
                            // updates this frame.
                            Plane orientationPlane = new Plane(_orientationNormalGlobal, _firstPointGlobalPosition);
                            if (orientationPlane.Raycast(ray, out float distance))
                            {
                                Vector3 projectedMouse = ray.GetPoint(distance);
                                UpdateAngleSecondPoint(projectedMouse);

                                if (Input.GetMouseButtonUp(0) == true)
                                {
                                    EndRulerOld();
                                    DestroyCrossDotted();
                                }
                            }
                        }
                    }
                }
                else if (_isSettingRulerPoint)
                {
                    UpdateRulerShift();

                    if (Input.GetMouseButtonUp(0) == true)
                    {
                        EndRulerOld();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The one-click flow. Picks happen only when the mouse has been still for at least two frames,
    /// and the hover face mesh is hidden as soon as it moves. For example, movement on frame 10
    /// resets the counter to 0, frames 11 and 12 raise it to 1 and 2, and hover work runs on frame
    /// 12. A release on a frame with movement is not treated as a pick.
    /// </summary>
    private void UpdateRuler()
    {
        // On retient le début du clique seulement car Unity bug temporairement lors du launch (via la page intro) sur le généra donc
        // si on utilise instantRuler à la fin du launch et qu'on relache le clique le raycast UI ne fonctionne pas et nous gache tout
        if (Input.GetMouseButtonDown(0))
        {
            clickDownOnUI = AbstractView.AbstractInstance.IsInsideAnyWindow();
        }

        // Escape ends the measurement and then clears rulers, faces, helper lines and the hover
        // mesh.
        if (AbstractControler.IsExternalViewerMode && Input.GetKeyDown(KeyCode.Escape))
        {
            EndRuler();
            CancelRuler();
            DestroyLineBetweenTwoVertices();
            ResetRuler();
            clickDownOnUI = false;
        }

        if (Input.mousePosition != _previousMousePosition || Input.mouseScrollDelta.y != 0)
        {
            _currentFrameSinceNotMoving = 0;
            _tempCreatedMesh?.SetActive(false);
        }
        else
        {
            _currentFrameSinceNotMoving += 1;
        }

        _previousMousePosition = Input.mousePosition;

        // Hover and pick work is also skipped while the cursor is over a window or popup or the
        // camera is being rotated by hand.
        if (_currentFrameSinceNotMoving >= 2 && !AbstractView.AbstractInstance.IsInsideAnyWindow() && !AbstractView.AbstractInstance.IsPopupVisible() && !CameraManager.Instance.IsCameraManualyRotating())
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000000, Camera.main.cullingMask))
            {
                bool hasCreatedMeshFace = false;

                // Only hits on objects with a MeshRenderer can be measured. Any other collider
                // just hides the hover mesh.
                if (hit.collider.gameObject.GetComponent<MeshRenderer>() != null)
                {
                    // No edge under the cursor, so the surface itself is handled. The entity
                    // position is copied before the face test so a later pick can use it.
                    if (AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true, EdgeSelectionType.Default) == false)
                    {
                        _isCenterInBetweenPoints = true;
                        if (GetEdgeEntityParameter() != null)
                        {
                            _isCenterInBetweenPointsTempVector = GetEdgeEntityParameter().position;
                        }

                        // Face highlighting runs only when the filter is All or contains Face. It
                        // returns true when a click created or removed a face this frame, which
                        // blocks the pick below.
                        if ((My3DplayerManager.Instance.RulerFilter == RulerFilter.All) || My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Face))
                        {
                            hasCreatedMeshFace = FaceHighlightOnMouseOverAndCreateOnClick(hit);
                        }


                        // A release that started outside the UI and did not toggle a face is
                        // checked against RulerFilter. A Face needs the Face flag, a Point needs
                        // Vertex, and Line, Curve and Circle need Edge, while All skips every
                        // check. Other entity types pass, and a rejected release leaves the frame
                        // with no pick.
                        if (Input.GetMouseButtonUp(0) == true && !clickDownOnUI && !hasCreatedMeshFace)
                        {
                            clickDownOnUI = false;
                            EntityType entityType = GetEdgeEntityParameter().type;

                            if (entityType == EntityType.Face && My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Face) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                            {
                                return;
                            }

                            if (entityType == EntityType.Point && My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Vertex) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                            {
                                return;
                            }

                            if (entityType == EntityType.Line || entityType == EntityType.Curve || entityType == EntityType.Circle)
                            {
                                if (My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Edge) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                                {
                                    return;
                                }
                            }

                            // The entity is re-set at the copied position before SetFirstPoint
                            // reads it, so the ruler anchors where the hover placed it.
                            AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, _isCenterInBetweenPointsTempVector, GetEdgeEntityParameter().orientation, entityType);
                            SetFirstPoint(hit);
                            return;
                        }
                        else
                        {
                            _isCenterInBetweenPoints = false;
                        }
                    }
                    else
                    {
                        // An edge is under the cursor, so any hover face is hidden, since edges
                        // take priority.
                        if (_tempCreatedMesh != null && !hasCreatedMeshFace)
                        {
                            _tempCreatedMesh.SetActive(false);
                        }
                    }


                    // edge
                    if (!hasCreatedMeshFace && ((My3DplayerManager.Instance.RulerFilter == RulerFilter.All) || My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Edge) || My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Vertex)))
                    {
                        if (Input.GetMouseButtonUp(0) == true && !clickDownOnUI && IsCurrentEdgeTypeComputingWithCurrentToolMode())
                        {
                            clickDownOnUI = false;
                            EntityType entityType = GetEdgeEntityParameter().type;
                            if (entityType == EntityType.Face && My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Face) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                            {
                                return;
                            }

                            if (entityType == EntityType.Point && My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Vertex) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                            {
                                return;
                            }

                            if (entityType == EntityType.Line || entityType == EntityType.Curve || entityType == EntityType.Circle)
                            {
                                if (My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Edge) == false && My3DplayerManager.Instance.RulerFilter != RulerFilter.All)
                                {
                                    return;
                                }
                            }

                            // Read before SetFirstPoint adds a ruler, so the shift stage is armed
                            // only for the first measurement of a set.
                            _isSettingRulerPoint = RulersNumber == 0 ? true : false;
                            SetFirstPoint(hit);
                            // Here SetFirstPoint reads the entity as the hover reported it, and
                            // the entity is re-set with the copied position only afterwards.
                            AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, _isCenterInBetweenPointsTempVector, GetEdgeEntityParameter().orientation, entityType);
                            return;
                        }
                        else
                        {
                            _isCenterInBetweenPoints = false;
                        }
                    }

                }
                else
                {
                    // we raycast something that is not a mesh
                    if (_tempCreatedMesh != null && !hasCreatedMeshFace)
                    {
                        _tempCreatedMesh.SetActive(false);
                    }
                }
            }
            else
            {
                // Nothing hit, so the edge highlight is removed.
                AbstractControler.AbstractInstance.DestroyEdgeHighlight();
            }

            // Clears the press-over-UI mark on any release inside the still-mouse block, so the
            // next press is judged fresh.
            if (Input.GetMouseButtonUp(0))
            {
                clickDownOnUI = false;
            }

            // Shift stage in this flow applies only while exactly one ruler exists. Once a second
            // ruler is added the pair has already been reported.
            if (_isSettingRulerPoint && RulersNumber == 1)
            {
                UpdateRulerShift();
                if (Input.GetMouseButtonUp(0) == true && !clickDownOnUI)
                {
                    EndRuler();
                    clickDownOnUI = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets the ruler type and anchors from the entity type. A Point or Face starts the
    /// second-point stage with a rubber-band line. A Circle gives an angle ruler that keeps
    /// tracking, or a finished diameter ruler. A Line uses its two end points, and a Curve runs
    /// from its first sample to the sample nearest the hit.
    /// </summary>
    protected void SetFirstPointOld(RaycastHit hit)
    {
        _isSelectingFirstPoint = false;

        // update rulerType, depend of pointEntityType like Radius, Diameter or etc
        _firstGameObjectLinked = hit.collider.gameObject;
        EntityType edgeGameObjectLinked = GetEdgeEntityParameter().type;


        if (edgeGameObjectLinked == EntityType.Point || edgeGameObjectLinked == EntityType.Face)
        {
            if (_currentToolMode == RulerToolMode.BetweenPoints)
            {
                _rulerType = _3AxisOptionEnable == false ? RulerPreview.RulerType.BetweenPoints : RulerPreview.RulerType.BetweenPoints3Axis;
            }
            else
            {
                _rulerType = RulerPreview.RulerType.BetweenPoints;
            }

            SelectPointNumber(2);

            // The snapped circle center wins over the raw hit point when the snap flag is set.
            _firstPointGlobalPosition = _isCenterInBetweenPoints ? _isCenterInBetweenPointsTempVector : hit.point;
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(_isCenterInBetweenPoints ? _isCenterInBetweenPointsTempVector : hit.point);

            CreateLineRenderer(hit.collider.gameObject, _isCenterInBetweenPoints ? _isCenterInBetweenPointsTempVector : hit.point);
        }
        else if (edgeGameObjectLinked == EntityType.Circle)
        {
            // Circle, line and curve rulers anchor both ends on the same object.
            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(GetEdgeEntityParameter().position);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);

            if (_currentToolMode == RulerToolMode.Angle)
            {
                _rulerType = RulerPreview.RulerType.AngleEdge;
                _pointsLocalList = GetEdgeEntityParameter().points;
                _orientationNormalGlobal = GetEdgeEntityParameter().orientation.normalized;
                // The angle ruler's second point starts on the outline nearest the click, and
                // SelectPointNumber(2) then lets UpdateRulerOld move it.
                Vector3 pointOnCircleLine = GetClosestPointOnCircleLine(_firstGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
                _secondPointLocalPosition = pointOnCircleLine;
                _firstPointGlobalPosition = GetEdgeEntityParameter().position;

                AddNewRulerAndSetBasePositions();
                AbstractControler.AbstractInstance.DestroyEdgeHighlight();
                SelectPointNumber(2);
            }
            else
            {
                _rulerType = RulerPreview.RulerType.CircleDiameterEdge;

                Vector3 closestPointsToHit = Utils.ClosestPoints(_firstGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
                _secondPointLocalPosition = closestPointsToHit;

                // The entity's radius is doubled; for example, radius 2.5 gives a diameter ruler
                // of 5.
                float distance = GetEdgeEntityParameter().GetRadius();
                distance *= 2;

                AddNewRulerAndSetBasePositions(distance);
                EndRuler();
            }
        }
        else if (edgeGameObjectLinked == EntityType.Line)
        {
            _rulerType = RulerPreview.RulerType.LineEdge;

            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[0]);
            _secondPointLocalPosition = GetEdgeEntityParameter().points[1];
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[1]);
            // Length is taken between local-space points, so it is in the linked object's local
            // units.
            _totalLength += Vector3.Distance(_firstPointLocalPosition, _secondPointLocalPosition);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);

            // Replaced by the normalized cross product of the segment vector and the edge
            // orientation. This direction is perpendicular to both and is used by UpdateRulerShift
            // as the offset axis of a LineEdge ruler.
            _orientationNormalLocal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormalLocal.Value).normalized;

            AddNewRulerAndSetBasePositions();
            SelectPointNumber();
        }
        else if (edgeGameObjectLinked == EntityType.Curve)
        {
            _rulerType = RulerPreview.RulerType.CurveEdge;

            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_firstPointLocalPosition);
            // Utils.ClosestPoints picks the sampled curve point nearest the click in local space,
            // which becomes the end of the measured stretch.
            Vector3 closestPointsLocal = Utils.ClosestPoints(_secondGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
            _secondPointLocalPosition = closestPointsLocal;
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_secondPointLocalPosition);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);
            _orientationNormalLocal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormalLocal.Value).normalized;
            _pointsLocalList = GetEdgeEntityParameter().points;
            float approxCurveDistance = GetEdgeEntityParameter().GetApproximateCurveDistance();
            _totalLength += approxCurveDistance;

            AddNewRulerAndSetBasePositions(approxCurveDistance);
            // Number 3 only notifies the callback here; it sets no flag in SelectPointNumber.
            SelectPointNumber(3);
        }
    }

    /// <summary>
    /// Removes everything measured so far. With both lists empty, SendResultsToMeasureMenu matches
    /// no branch and sends string.Empty. The hover mesh is destroyed rather than hidden, so
    /// FaceHighlightOnMouseOverAndCreateOnClick builds a new one next time.
    /// </summary>
    public void ResetRuler(bool sendResults = true)
    {
        DeleteAllRulers();
        CleanCreatedFacesList();

        AbstractControler.AbstractInstance.DestroyEdgeHighlight();

        if (sendResults)
        {
            SendResultsToMeasureMenu();
        }

        Destroy(_tempCreatedMesh);
        _tempCreatedMesh = null;
    }

    /// <summary>
    /// One-click version of SetFirstPointOld: each pick becomes a complete ruler at once. Point and
    /// Face picks produce a Point ruler, or a between-points ruler in BetweenPoints mode, at the
    /// entity position and end immediately. Circles, lines and curves follow the same rules as the
    /// older method.
    /// </summary>
    protected void SetFirstPoint(RaycastHit hit)
    {
        _isSelectingFirstPoint = false;

        // update rulerType, depend of pointEntityType like Radius, Diameter or etc
        _firstGameObjectLinked = hit.collider.gameObject;
        EntityType edgeGameObjectLinked = GetEdgeEntityParameter().type;

        // Keeps the picked edge highlighted while further picks are made. DeleteAllRulers clears
        // these highlights.
        AbstractControler.AbstractInstance.AddSelectedEdgeHighlight();
        if (edgeGameObjectLinked == EntityType.Point || edgeGameObjectLinked == EntityType.Face)
        {
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(GetEdgeEntityParameter().position);

            if (_currentToolMode == RulerToolMode.BetweenPoints)
            {
                _rulerType = _3AxisOptionEnable == false ? RulerPreview.RulerType.BetweenPoints : RulerPreview.RulerType.BetweenPoints3Axis;
            }
            else
            {
                _rulerType = RulerPreview.RulerType.Point;
            }

            AddNewRulerAndSetBasePositions();
            EndRuler();
        }
        else if (edgeGameObjectLinked == EntityType.Circle)
        {
            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = _firstGameObjectLinked.transform.InverseTransformPoint(GetEdgeEntityParameter().position);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);

            if (_currentToolMode == RulerToolMode.Angle)
            {
                _rulerType = RulerPreview.RulerType.AngleEdge;
                _pointsLocalList = GetEdgeEntityParameter().points;
                _orientationNormalGlobal = GetEdgeEntityParameter().orientation.normalized;
                Vector3 pointOnCircleLine = GetClosestPointOnCircleLine(_firstGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
                _secondPointLocalPosition = pointOnCircleLine;
                _firstPointGlobalPosition = GetEdgeEntityParameter().position;

                AddNewRulerAndSetBasePositions();
                AbstractControler.AbstractInstance.DestroyEdgeHighlight();
                SelectPointNumber(2);
            }
            else
            {
                _rulerType = RulerPreview.RulerType.CircleDiameterEdge;

                Vector3 closestPointsToHit = Utils.ClosestPoints(_firstGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
                _secondPointLocalPosition = closestPointsToHit;

                // A GetRadius result of 0 falls back to the entity's stored radius field. For
                // example, GetRadius 0 and radius 1.5 give a diameter of 3.
                float distance = GetEdgeEntityParameter().GetRadius() == 0 ? GetEdgeEntityParameter().radius : GetEdgeEntityParameter().GetRadius();
                distance *= 2;

                AddNewRulerAndSetBasePositions(distance);
                EndRuler();
            }
        }
        else if (edgeGameObjectLinked == EntityType.Line)
        {
            // An edge with no points yields no ruler. Otherwise indices 0 and 1 are read as the
            // segment's two ends.
            if (GetEdgeEntityParameter().points.Count == 0)
            {
                return;
            }

            _rulerType = RulerPreview.RulerType.LineEdge;

            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[0]);
            _secondPointLocalPosition = GetEdgeEntityParameter().points[1];
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(GetEdgeEntityParameter().points[1]);
            // Accumulated across picks, so two line picks of lengths 3 and 4 leave _totalLength at
            // 7, which becomes the reported total.
            _totalLength += Vector3.Distance(_firstPointLocalPosition, _secondPointLocalPosition);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);

            _orientationNormalLocal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormalLocal.Value).normalized;

            AddNewRulerAndSetBasePositions();
            SelectPointNumber();
        }
        else if (edgeGameObjectLinked == EntityType.Curve)
        {
            _rulerType = RulerPreview.RulerType.CurveEdge;

            _secondGameObjectLinked = _firstGameObjectLinked;
            _firstPointLocalPosition = GetEdgeEntityParameter().points[0];
            _firstPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_firstPointLocalPosition);
            Vector3 closestPointsLocal = Utils.ClosestPoints(_secondGameObjectLinked.transform.InverseTransformPoint(hit.point), GetEdgeEntityParameter().points);
            _secondPointLocalPosition = closestPointsLocal;
            _secondPointGlobalPosition = _firstGameObjectLinked.transform.TransformPoint(_secondPointLocalPosition);
            _orientationNormalLocal = _firstGameObjectLinked.transform.InverseTransformDirection(GetEdgeEntityParameter().orientation.normalized);
            _orientationNormalLocal = Vector3.Cross(_firstPointGlobalPosition - _secondPointGlobalPosition, _orientationNormalLocal.Value).normalized;
            _pointsLocalList = GetEdgeEntityParameter().points;
            float approxCurveDistance = GetEdgeEntityParameter().GetApproximateCurveDistance();
            _totalLength += approxCurveDistance;

            AddNewRulerAndSetBasePositions(approxCurveDistance);
            SelectPointNumber(3);
        }
    }

    /// <summary>
    /// Moves the angle ruler only when the snapped outline point actually changes, which avoids
    /// updating the ruler every frame while the cursor is still.
    /// </summary>
    private void UpdateAngleSecondPoint(Vector3 point)
    {
        Vector3 pointOnCircleLine = GetClosestPointOnCircleLine(_firstGameObjectLinked.transform.InverseTransformPoint(point), _pointsLocalList);
        if (_secondPointLocalPosition != pointOnCircleLine)
        {
            _secondPointLocalPosition = pointOnCircleLine;
            SetShiftAndUpdatePositionsRuler(pointOnCircleLine);
        }
    }

    /// <summary>
    /// Finishes a two-point ruler. The 3-axis variant ends at once; the plain variant reports stage
    /// 3 so the ruler can then be offset.
    /// </summary>
    protected void SetSecondPoint(RaycastHit hit)
    {
        _isSelectingSecondPoint = false;
        if (_rulerType != RulerPreview.RulerType.BetweenPoints3Axis)
        {
            SelectPointNumber(3);
        }

        _secondGameObjectLinked = hit.collider.gameObject;
        // The snapped position replaces hit.point when the snap flag is set, stored both in the
        // second object's local space and in world space.
        _secondPointLocalPosition = _secondGameObjectLinked.transform.InverseTransformPoint(_isCenterInBetweenPoints ? _isCenterInBetweenPointsTempVector : hit.point);
        _secondPointGlobalPosition = _isCenterInBetweenPoints ? _isCenterInBetweenPointsTempVector : hit.point;
        DestroyLineRenderer();

        AddNewRulerAndSetBasePositions();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();

        if (_rulerType == RulerPreview.RulerType.BetweenPoints3Axis)
        {
            EndRuler();
        }
    }

    /// <summary>
    /// The offset is the mouse's projection onto an axis through the origin, minus the origin. For
    /// example, points (0,0,0) and (2,0,0) give origin (1,0,0); a projection at (1,0.5,0) gives
    /// shift (0,0.5,0). Any other ruler type leaves both vectors zero, so the shift is zero.
    /// </summary>
    protected virtual void UpdateRulerShift()
    {
        Vector3 pointPosition = Vector3.zero;
        Vector3 originShiftPosition = Vector3.zero;

        if (_rulerType == RulerPreview.RulerType.BetweenPoints)
        {
            originShiftPosition = (_firstPointGlobalPosition + _secondPointGlobalPosition) / 2f;

            // The axis is camera up when Utils.IsVerticalBiggerBetweenPoints reports true for the
            // two points, and otherwise negative camera right.
            bool shiftVerticalBetweenPoints = Utils.IsVerticalBiggerBetweenPoints(_firstPointGlobalPosition, _secondPointGlobalPosition);

            pointPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(originShiftPosition, shiftVerticalBetweenPoints == true ? Camera.main.transform.up : -Camera.main.transform.right);
        }
        else if (_rulerType == RulerPreview.RulerType.LineEdge)
        {
            originShiftPosition = (_firstPointGlobalPosition + _secondPointGlobalPosition) / 2f;

            pointPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(originShiftPosition, _orientationNormalLocal.Value);
        }
        else if (_rulerType == RulerPreview.RulerType.CurveEdge)
        {
            originShiftPosition = _secondPointGlobalPosition;
            bool shiftVerticalBetweenPoints = Utils.IsVerticalBiggerBetweenPoints(_firstPointGlobalPosition, _secondPointGlobalPosition);
            pointPosition = Utils.GetProjectionPointOnOrientationFromMousePosition(originShiftPosition, shiftVerticalBetweenPoints == true ? Camera.main.transform.up : -Camera.main.transform.right);
        }

        Vector3 shiftGlobalPosition = pointPosition - originShiftPosition;
        SetShiftAndUpdatePositionsRuler(shiftGlobalPosition);
    }

    protected override float GetSizeLineRenderer(Vector3 position)
    {
        // Line width grows with distance from the camera; a point 10 units away gets width 0.02.
        return Utils.GetDistanceFromCamera(position) / 500f;
    }

    protected override float GetSizeCrossDotted()
    {
        // The cross size follows the entity's distance from the camera; 10 units gives 0.05.
        return Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position) / 200f;
    }

    /// <summary>
    /// Snaps a local point onto the polyline through the circle samples. Duplicates are removed,
    /// the nearest sample is found, and the point is projected onto both neighbouring segments with
    /// wrap-around, keeping the closer projection. For example, with 8 samples and nearest index 7,
    /// the neighbours are 0 and 6. With fewer than 3 distinct samples, or no nearest index, the
    /// input point is returned unchanged.
    /// </summary>
    private Vector3 GetClosestPointOnCircleLine(Vector3 point, List<Vector3> pointsCircle)
    {
        Vector3 closestPointOnCircleLine = point;
        List<Vector3> pointsCircleNonRedondant = pointsCircle.Distinct().ToList();
        int indexClosestPoint = Utils.ClosestPointsIndex(point, pointsCircleNonRedondant);
        if (indexClosestPoint > -1 && pointsCircleNonRedondant.Count > 2)
        {
            int indexPlus = indexClosestPoint + 1 > pointsCircleNonRedondant.Count - 1 ? 0 : indexClosestPoint + 1;
            int indexMinus = indexClosestPoint - 1 < 0 ? pointsCircleNonRedondant.Count - 1 : indexClosestPoint - 1;
            Vector3 projectionPlus = Utils.ProjectPointOnLineSegment(pointsCircleNonRedondant[indexClosestPoint], pointsCircleNonRedondant[indexPlus], point);
            Vector3 projectionMinus = Utils.ProjectPointOnLineSegment(pointsCircleNonRedondant[indexMinus], pointsCircleNonRedondant[indexClosestPoint], point);
            if (Vector3.Distance(point, projectionPlus) > Vector3.Distance(point, projectionMinus))
            {
                closestPointOnCircleLine = projectionMinus;
            }
            else
            {
                closestPointOnCircleLine = projectionPlus;
            }
        }

        return closestPointOnCircleLine;
    }

    /// <summary>
    /// The outline materials are instantiated copies, so changing their color leaves the project
    /// assets untouched, while the base materials are used as loaded. The three-material arrays
    /// stack base, outline mask and outline fill on the created meshes.
    /// </summary>
    private void FaceMaterials()
    {
        // created mesh materials
        Material outlineMask = Instantiate(Resources.Load<Material>("Materials/OutlineMask"));
        Material outlineFill = Instantiate(Resources.Load<Material>("Materials/OutlineFill"));
        Material createdMeshMat = Resources.Load<Material>("Materials/Common/CreatedMeshMaterial");

        Color green;
        ColorUtility.TryParseHtmlString("#00ff00", out green);
        createdMeshMat.color = green;
        outlineMask.color = green;
        outlineFill.color = green;
        // The outline fill shader also reads its own color property, so it is set in addition to
        // the main color.
        outlineFill.SetColor("_OutlineColor", green);
        _materialsToApplyToCreatedMesh = new Material[] { createdMeshMat, outlineMask, outlineFill };

        // highlight mesh materials
        Material outlineMaskHighlight = Instantiate(Resources.Load<Material>("Materials/OutlineMask"));
        Material outlineFillHighlight = Instantiate(Resources.Load<Material>("Materials/OutlineFill"));
        Material highlightMeshMat = Resources.Load<Material>("Materials/Common/TempCreatedMeshMaterial");

        Color red;
        ColorUtility.TryParseHtmlString("#ff0000", out red);
        highlightMeshMat.color = red;
        outlineMaskHighlight.color = red;
        outlineFillHighlight.color = red;
        outlineFillHighlight.SetColor("_OutlineColor", red);
        _materialsToApplyToHighlightMesh = new Material[] { highlightMeshMat, outlineMaskHighlight, outlineFillHighlight };
    }

    /// <summary>
    /// Finds the flat region around the hit triangle by walking the triangle index order backward
    /// and forward. The walk continues while a triangle's three vertex normals equal each other and
    /// the hit triangle's first normal. It shows the region as a red hover mesh, or on release
    /// creates or removes a green face. It returns true only when a release created or removed a
    /// face.
    /// </summary>
    private bool FaceHighlightOnMouseOverAndCreateOnClick(RaycastHit hit)
    {
        bool hasCreatedMeshFace = false;
        int trianglesFirstVertexIndex = 0;
        int trianglesLastVertexIndex = 0;
        int verticesFirstIndex = 0;
        int verticesLastIndex = 0;
        Plane plane = new Plane();
        Vector3 normalHit = Vector3.positiveInfinity;

        List<int> verticesIndexList = new List<int>();
        // The camera render frozen in AddNewRulerAndSetBasePositions is released here so the
        // highlight meshes become visible.
        if (CameraManager.Instance.IsCamFreeze)
        {
            CameraManager.Instance.UnFreezeCamRender();
        }

        // Only MeshCollider hits can be analysed, because the triangle data comes from the
        // collider's shared mesh.
        if (hit.collider is MeshCollider meshCollider)
        {
            // fill triangleList from all subMesh from type mesh topology triangle
            List<int> trianglesList = new List<int>();
            Mesh mesh = meshCollider.sharedMesh;
            for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
            {
                if (mesh.GetTopology(subMeshIndex) == MeshTopology.Triangles)
                {
                    trianglesList.AddRange(mesh.GetTriangles(subMeshIndex));
                }
            }

            // set first index raycasted
            int firstIndex = hit.triangleIndex;

            // convert to array for optimize
            int[] triangles = trianglesList.ToArray();

            // global list of vertex ids
            List<int> vertexSelectionMesh = new List<int>();

            // global array of all normals
            Vector3[] normals = mesh.normals;

            // calculate total triangle
            int totalTriangle = triangles.Length / 3;

            // backward
            for (int i = firstIndex; i >= 0; i--)
            {
                // store for optimize
                Vector3 normalZ = normals[triangles[i * 3 + 2]];
                Vector3 normalY = normals[triangles[i * 3 + 1]];
                Vector3 normalX = normals[triangles[i * 3]];
                // normal hit should be equal to all other raycasted stored

                if (i == firstIndex)
                {
                    normalHit = normalX;
                    // The plane through the hit triangle's first vertex, using its normal, decides
                    // which matching triangles move the bounds.
                    plane = new Plane(normalX, mesh.vertices[triangles[i * 3]]);
                }

                // The walk stops at the first triangle with differing normals. If the hit triangle
                // itself has differing vertex normals, both walks stop at once, both bounds stay 0
                // and no face is shown.
                if (normalZ != normalY || normalZ != normalX || normalX != normalHit)
                {
                    break;
                }

                // Only triangles whose first vertex lies exactly on the plane, with the distance
                // comparing equal to 0, move the bound. Others with matching normals are passed
                // over without stopping the walk.
                if (plane.GetDistanceToPoint(mesh.vertices[triangles[i * 3]]) == 0)
                {
                    trianglesFirstVertexIndex = i * 3 + 1;
                    verticesFirstIndex = i;
                }
            }

            // forward
            for (int i = firstIndex; i < totalTriangle; i++)
            {
                // store for optimize
                Vector3 normalX = normals[triangles[i * 3]];
                Vector3 normalY = normals[triangles[i * 3 + 1]];
                Vector3 normalZ = normals[triangles[i * 3 + 2]];

                // normal hit should be equal to all other raycasted stored
                if (normalX != normalY || normalX != normalZ || normalX != normalHit)
                {
                    break;
                }

                if (plane.GetDistanceToPoint(mesh.vertices[triangles[i * 3]]) == 0)
                {
                    trianglesLastVertexIndex = (i * 3 + 2);
                    verticesLastIndex = i;
                }
            }

            // check if created mesh
            if (trianglesLastVertexIndex != 0 || trianglesFirstVertexIndex != 0) // si on a trouve logique : si jamais en arriere/avant == 0 or == total tri - 1
            {
                // A side that recorded nothing falls back to the hit triangle's first index. Both
                // bounds are then widened to whole triangles. For example, a backward bound of 13
                // (triangle 4) becomes 12, and a forward bound of 20 (triangle 6) becomes 21. The
                // loop below then collects 10 indices, and the modulo trim drops one, leaving
                // triangles 4 to 6.
                trianglesFirstVertexIndex = trianglesFirstVertexIndex == 0 ? firstIndex * 3 : trianglesFirstVertexIndex;
                trianglesLastVertexIndex = trianglesLastVertexIndex == 0 ? firstIndex * 3 : trianglesLastVertexIndex;

                trianglesFirstVertexIndex = trianglesFirstVertexIndex - (trianglesFirstVertexIndex % 3);
                trianglesLastVertexIndex = trianglesLastVertexIndex + (3 - (trianglesLastVertexIndex % 3));

                // fill hit list vertices ids
                for (int i = verticesFirstIndex; i <= verticesLastIndex; i++)
                {
                    verticesIndexList.Add(i);
                }

                // set final mesh selection vertexSelectionMesh
                for (int i = trianglesFirstVertexIndex; i <= trianglesLastVertexIndex; i++)
                {
                    // The widened upper bound can run one past the array, so indices beyond the
                    // triangle list are skipped.
                    if (i < triangles.Length)
                    {
                        vertexSelectionMesh.Add(triangles[i]);
                    }
                }

                // check if it's valid triangle (if equal != 0) : means we have no equal triangle
                int modulo = vertexSelectionMesh.Count % 3;
                if (modulo != 0)
                {
                    for (int i = 0; i < modulo; i++)
                    {
                        vertexSelectionMesh.RemoveAt(vertexSelectionMesh.Count - 1);
                    }
                }

                // set selected mesh
                if (_tempCreatedMesh != null)
                {
                    _tempCreatedMesh.SetActive(false);
                }

                // A release first looks for a stored face on the same object whose hit triangle is
                // in this region; if found, it is removed, which makes a second click a toggle.
                if (Input.GetMouseButtonUp(0))
                {
                    clickDownOnUI = false;

                    // check the list to find if we already create it to destroy it (toggle)
                    if (_facesList.Count != 0)
                    {
                        for (int i = _facesList.Count - 1; i >= 0; i--)
                        {
                            if (_facesList[i].HitGameObject == hit.collider.gameObject && verticesIndexList.Contains(_facesList[i].TriangleIndexHit))
                            {
                                Destroy(_facesList[i].CreatedMeshFace);
                                _facesList.RemoveAt(i);

                                if (_tempCreatedMesh != null)
                                {
                                    _tempCreatedMesh.SetActive(false);
                                }

                                return true;
                            }
                        }
                    }

                    if (_tempCreatedMesh != null)
                    {
                        _tempCreatedMesh.SetActive(false);
                    }

                    // create new selection mesh
                    GameObject selectionMesh = new GameObject("CreatedMesh");
                    selectionMesh.AddComponent<MeshFilter>();
                    selectionMesh.AddComponent<MeshRenderer>();

                    selectionMesh.transform.position = hit.collider.transform.position;
                    selectionMesh.transform.rotation = hit.collider.transform.rotation;
                    selectionMesh.transform.localScale = hit.collider.transform.localScale;
                    // Translate uses the object's own axes by default, matching the mesh-space
                    // normal. This lifts the copy 0.1 local units off the surface so it draws over
                    // the original.
                    selectionMesh.transform.Translate(normalHit * 0.1f);

                    selectionMesh.GetComponent<MeshRenderer>().materials = _materialsToApplyToCreatedMesh;

                    Mesh selectionMeshMesh = new Mesh();
                    selectionMesh.GetComponent<MeshFilter>().mesh = selectionMeshMesh;
                    // The full vertex array is copied, and only the region's triangles reference
                    // it.
                    selectionMeshMesh.vertices = mesh.vertices;
                    selectionMeshMesh.triangles = vertexSelectionMesh.ToArray();

                    // Stores the world hit normal and point, which SendResultsToMeasureMenu uses
                    // for the face-to-face angle or distance.
                    RulerToolFaceStruct rulerFaceStruct = new RulerToolFaceStruct(hit.collider.gameObject, selectionMesh, hit.triangleIndex, hit.normal, hit.point);
                    _facesList.Add(rulerFaceStruct);

                    SendResultsToMeasureMenu();
                    hasCreatedMeshFace = true;
                }
                else
                {
                    // check the list to see if we already select a face to destroy the temp mesh
                    if (_facesList.Count != 0)
                    {
                        for (int i = _facesList.Count - 1; i >= 0; i--)
                        {
                            // Hovering an already selected face shows no red preview over the
                            // green one.
                            if (_facesList[i].HitGameObject == hit.collider.gameObject && verticesIndexList.Contains(_facesList[i].TriangleIndexHit))
                            {
                                if (_tempCreatedMesh != null)
                                {
                                    _tempCreatedMesh.SetActive(false);
                                }

                                return false;
                            }
                        }
                    }

                    // create temp highlight mesh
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

                    _tempCreatedMesh.transform.position = hit.collider.transform.position;
                    _tempCreatedMesh.transform.rotation = hit.collider.transform.rotation;
                    _tempCreatedMesh.transform.localScale = hit.collider.transform.localScale;
                    _tempCreatedMesh.transform.Translate(normalHit * 0.1f);

                    _tempCreatedMesh.GetComponent<MeshRenderer>().materials = _materialsToApplyToHighlightMesh;

                    // Meshes created at runtime stay alive until destroyed, so the previous hover
                    // mesh is released before a new one is assigned.
                    Mesh previousTempMesh = _tempCreatedMesh.GetComponent<MeshFilter>().sharedMesh;
                    if (previousTempMesh != null)
                    {
                        Destroy(previousTempMesh);
                    }
                    Mesh tempCreatedMeshMesh = new Mesh();
                    _tempCreatedMesh.GetComponent<MeshFilter>().mesh = tempCreatedMeshMesh;
                    tempCreatedMeshMesh.vertices = mesh.vertices;
                    tempCreatedMeshMesh.triangles = vertexSelectionMesh.ToArray();
                    AbstractControler.AbstractInstance.DestroyEdgeHighlight();
                }
            }
            else
            {
                if (_tempCreatedMesh != null)
                {
                    _tempCreatedMesh.SetActive(false);
                }
            }
        }
        else if (_tempCreatedMesh != null)
        {
            _tempCreatedMesh.SetActive(false);
        }

        return hasCreatedMeshFace;
    }

    /// <summary>
    /// Destroys every created face mesh and empties the list, so the next face click starts a new
    /// pair.
    /// </summary>
    private void CleanCreatedFacesList()
    {
        for (int i = 0; i < _facesList.Count; i++)
        {
            Destroy(_facesList[i].CreatedMeshFace);
        }
        _facesList.Clear();
    }

    /// <summary>
    /// Builds one localized message from what is stored. Rulers mixed with faces, or more than two
    /// faces, are an invalid combination. One face asks for a second, and two faces give an angle
    /// or a parallel distance. Otherwise the ruler types decide the message. Lengths are divided by
    /// the viewer's unit factor and rounded to RulerDecimalNumber, so 2.5 with factor 0.01 shows
    /// 250.
    /// </summary>
    private void SendResultsToMeasureMenu()
    {
        // Earlier helper lines are removed first, since several branches below draw new ones.
        DestroyLineBetweenTwoVertices();

        string message = string.Empty;

        if ((_rulers.Count > 0 && _facesList.Count > 0) || _facesList.Count > 2)
        {
            message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_InvalidCombination");
        }

        else if ((_facesList.Count == 1) && (_rulers.Count == 0))
        {
            message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelectSecond");
        }
        else if ((_facesList.Count == 2) && (_rulers.Count == 0))
        {
            if (Utils.CheckIfTwoNormalsAreParallels(_facesList[1].FaceNormal, _facesList[0].FaceNormal) == false)
            {
                // For non-parallel faces the angle between their normals is shown in degrees, or
                // converted when the unit is radians; 90 degrees at 2 decimals shows 1.57 rad.
                float angle = Utils.CalculateAngleBetweenTwoVector3(_facesList[1].FaceNormal, _facesList[0].FaceNormal, true);
                angle = (float)System.Math.Round(My3DplayerManager.Instance.AngleUnit == AngleUnit.radians ? Mathf.Deg2Rad * angle : angle, My3DplayerManager.Instance.RulerDecimalNumber);
                string unit = My3DplayerManager.Instance.AngleUnit == AngleUnit.degrees ? "°" : "rad";
                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceNotParallelAngle") + "\n" + angle.ToString() + " " + unit;
            }
            else
            {
                // Parallel faces report the distance between their planes, measured with the hit
                // points and the second face's normal.
                float distance = (float)System.Math.Round(Utils.CalculateDistanceBetweenTwoFlatParallelSurfaces(_facesList[0].HitPoint, _facesList[1].HitPoint, _facesList[1].FaceNormal) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber);
                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceParallelDistance") + "\n" + distance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
            }
        }
        else if (_facesList.Count == 0 && RulersNumber > 0)
        {
            if (RulersNumber == 1)
            {
                // A single circle reports its diameter and its world center per axis. The label
                // names a circle diameter for CircleDiameterEdge and an arc diameter for
                // CircleEdge.
                if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleDiameterEdge || _rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleEdge)
                {
                    string rulerType = _rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleDiameterEdge ? InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_CircleDiameter") : InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ArcDiameter");
                    float distance = _rulers[0].Distance;
                    message = rulerType + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure;
                    Vector3 position = _rulers[0].CenterCircleWorld;
                    message += "\n" + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_CenterPosition") + "\nX: " + System.Math.Round(position.x / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\nY: " + System.Math.Round(position.y / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\nZ: " + System.Math.Round(position.z / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                }
                else if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.Point)
                {
                    Vector3 position = _rulers[0].PointPositionWorld;
                    message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_VertexPosition") + "\nX: " + System.Math.Round(position.x / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\nY: " + System.Math.Round(position.y / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\nZ: " + System.Math.Round(position.z / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                }
                else if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CurveEdge || _rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.LineEdge)
                {
                    // Single line and curve rulers report the running _totalLength, not the
                    // ruler's own Distance.
                    float distance = (float)System.Math.Round(_totalLength / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber);

                    if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.LineEdge)
                    {
                        message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_StraightEdgeLength") + "\n" + distance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                    }
                    else if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CurveEdge)
                    {
                        message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_CurvedEdgeLength") + "\n" + distance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                    }
                }
            }
            else
            {
                List<RulerPreview.RulerType> rulerPreviewTypes = new List<RulerPreview.RulerType>();
                if (RulersNumber > 1)
                {
                    for (int i = 0; i < _rulers.Count; i++)
                    {
                        rulerPreviewTypes.Add(_rulers[i].GetRulerPreviewType());
                    }
                }

                // Two circles are combined according to the RulerCircleDistance setting. Center to
                // center also lists per-axis deltas and draws the decomposed path between the
                // centers.
                if (RulersNumber == 2 && rulerPreviewTypes.All(x => x == RulerPreview.RulerType.CircleDiameterEdge || x == RulerPreview.RulerType.CircleEdge) == true)
                {
                    string distanceLabel = string.Empty;
                    float distance = 0;

                    switch (My3DplayerManager.Instance.RulerCircleDistance)
                    {
                        case RulerCircleDistance.CenterToCenter:
                            // Circles whose world normals are exactly equal get the plain distance
                            // label; any other pair is labelled as an interaxial distance.
                            if (_rulers[0].NormalDirectionWorld == _rulers[1].NormalDirectionWorld)
                            {
                                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Distance") + " :\n";
                                message += System.Math.Round((Vector3.Distance(_rulers[0].CenterCircleWorld, _rulers[1].CenterCircleWorld) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure()), My3DplayerManager.Instance.RulerDecimalNumber).ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                            }
                            else
                            {
                                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Interaxial") + " \n";
                                distance = Vector3.Distance(_rulers[0].CenterCircleWorld, _rulers[1].CenterCircleWorld);
                                message += distanceLabel + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure + "\n";
                            }

                            // Each delta is the absolute difference on one axis, taken as a
                            // distance between points that differ only on that axis. Centers
                            // (1,2,3) and (4,6,3) give 3, 4 and 0.
                            message += "Delta X: " + System.Math.Round(Vector3.Distance(_rulers[0].CenterCircleWorld, new Vector3(_rulers[1].CenterCircleWorld.x, _rulers[0].CenterCircleWorld.y, _rulers[0].CenterCircleWorld.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                            message += "Delta Y: " + System.Math.Round(Vector3.Distance(new Vector3(_rulers[1].CenterCircleWorld.x, _rulers[0].CenterCircleWorld.y, _rulers[1].CenterCircleWorld.z), new Vector3(_rulers[1].CenterCircleWorld.x, _rulers[1].CenterCircleWorld.y, _rulers[1].CenterCircleWorld.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                            message += "Delta Z: " + System.Math.Round(Vector3.Distance(new Vector3(_rulers[1].CenterCircleWorld.x, _rulers[0].CenterCircleWorld.y, _rulers[0].CenterCircleWorld.z), new Vector3(_rulers[1].CenterCircleWorld.x, _rulers[0].CenterCircleWorld.y, _rulers[1].CenterCircleWorld.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                            DrawLineBetweenTwoVerticesWithDecomposition(_rulers[0].CenterCircleWorld, _rulers[1].CenterCircleWorld);
                            break;

                        case RulerCircleDistance.MinimumDistance:
                            distanceLabel = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MinimumDistance") + " :";
                            distance = CalculateMinDistanceBetweenTwoCircles(_rulers[0], _rulers[1]);
                            message = distanceLabel + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure;
                            break;

                        case RulerCircleDistance.MaximumDistance:
                            distanceLabel = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MaximumDistance") + " :";
                            distance = CalculateMaxDistanceBetweenTwoCircles(_rulers[0], _rulers[1]);
                            message = distanceLabel + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure;
                            break;

                        default:
                            distanceLabel = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Interaxial");
                            distance = Vector3.Distance(_rulers[0].CenterCircleWorld, _rulers[1].CenterCircleWorld);
                            message = distanceLabel + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure;
                            break;
                    }
                }
                else if (_totalLength > 0 && rulerPreviewTypes.All(x => x == RulerPreview.RulerType.LineEdge) == true)
                {
                    float distance = (float)System.Math.Round(_totalLength / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber);
                    message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_TotalLength") + "\n" + distance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";

                    if (_rulers.Count == 2)
                    {
                        var lineInformationFirst = _rulers[0].GetLinePointsPositions();
                        var lineInformationSecond = _rulers[1].GetLinePointsPositions();

                        GameObject t;
                        t = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        t.transform.position = lineInformationFirst.Item1;
                        _lineEndSpheres.Add(t);
                        t = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        t.transform.position = lineInformationFirst.Item2;
                        _lineEndSpheres.Add(t);
                        t = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        t.transform.position = lineInformationSecond.Item1;
                        _lineEndSpheres.Add(t);
                        t = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        t.transform.position = lineInformationSecond.Item2;
                        _lineEndSpheres.Add(t);


                        var closestPointLine = Utils.ClosestLineSegLineSeg(lineInformationFirst, lineInformationSecond);
                        DrawLineBetweenTwoVerticesWithDecomposition(closestPointLine.Item1, closestPointLine.Item2);

                        float minimumDistance = (float)System.Math.Round(Vector3.Distance(closestPointLine.Item1, closestPointLine.Item2) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber);
                        message += InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Distance") + ": ";
                        message += minimumDistance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                        message += "Delta X: " + System.Math.Round(Vector3.Distance(closestPointLine.Item1, new Vector3(closestPointLine.Item2.x, closestPointLine.Item1.y, closestPointLine.Item1.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                        message += "Delta Y: " + System.Math.Round(Vector3.Distance(new Vector3(closestPointLine.Item2.x, closestPointLine.Item1.y, closestPointLine.Item2.z), new Vector3(closestPointLine.Item2.x, closestPointLine.Item2.y, closestPointLine.Item2.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                        message += "Delta Z: " + System.Math.Round(Vector3.Distance(new Vector3(closestPointLine.Item2.x, closestPointLine.Item1.y, closestPointLine.Item1.z), new Vector3(closestPointLine.Item2.x, closestPointLine.Item1.y, closestPointLine.Item2.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                    }
                }
                else if (RulersNumber == 2 && rulerPreviewTypes.All(x => x == RulerPreview.RulerType.LineEdge || x == RulerPreview.RulerType.CircleDiameterEdge || x == RulerPreview.RulerType.CircleEdge) == true)
                {
                    string distanceLabel = string.Empty;
                    float distance = 0;
                    Vector3 circlePosition = Vector3.zero;
                    Tuple<Vector3, Vector3> linePosition = new Tuple<Vector3, Vector3>(Vector3.zero, Vector3.zero);
                    if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleEdge || _rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleDiameterEdge)
                    {
                        if (_rulers[1].GetRulerPreviewType() == RulerPreview.RulerType.LineEdge)
                        {
                            circlePosition = _rulers[0].CenterCircleWorld;
                            linePosition = _rulers[1].GetLinePointsPositions();
                        }
                        else
                        {
                            message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_InvalidCombination");
                        }
                    }
                    else if (_rulers[1].GetRulerPreviewType() == RulerPreview.RulerType.CircleEdge || _rulers[1].GetRulerPreviewType() == RulerPreview.RulerType.CircleDiameterEdge)
                    {
                        if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.LineEdge)
                        {
                            circlePosition = _rulers[1].CenterCircleWorld;
                            linePosition = _rulers[0].GetLinePointsPositions();
                        }
                        else
                        {
                            message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_InvalidCombination");
                        }
                    }
                    else
                    {
                        message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_InvalidCombination");
                    }

                    Vector3 projectedPointOnLine = Utils.ProjectPointOnLineSegment(linePosition.Item1, linePosition.Item2, circlePosition);
                    DrawLineBetweenTwoVerticesWithDecomposition(circlePosition, projectedPointOnLine);
                    distanceLabel = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Distance");
                    distance = Vector3.Distance(circlePosition, projectedPointOnLine);
                    message = distanceLabel + "\n" + ((float)System.Math.Round(distance / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)).ToString() + My3DplayerManager.Instance.UnitMeasure;

                    message += "\nDelta X: " + System.Math.Round(Vector3.Distance(circlePosition, new Vector3(projectedPointOnLine.x, circlePosition.y, circlePosition.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                    message += "Delta Y: " + System.Math.Round(Vector3.Distance(new Vector3(projectedPointOnLine.x, circlePosition.y, projectedPointOnLine.z), new Vector3(projectedPointOnLine.x, projectedPointOnLine.y, projectedPointOnLine.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                    message += "Delta Z: " + System.Math.Round(Vector3.Distance(new Vector3(projectedPointOnLine.x, circlePosition.y, circlePosition.z), new Vector3(projectedPointOnLine.x, circlePosition.y, projectedPointOnLine.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                }
                else if (_totalLength > 0 && rulerPreviewTypes.All(x => x == RulerPreview.RulerType.CurveEdge) == true)
                {
                    float distance = (float)System.Math.Round(_totalLength / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber);
                    message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_TotalLength") + "\n" + distance.ToString() + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                }
                else if (RulersNumber == 2 && rulerPreviewTypes.All(x => x == RulerPreview.RulerType.Point) == true)
                {
                    Vector3 positionVertice1 = _rulers[0].PointPositionWorld;
                    Vector3 positionVertice2 = _rulers[1].PointPositionWorld;
                    DrawLineBetweenTwoVerticesWithDecomposition(positionVertice1, positionVertice2);

                    message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DistanceTwoVertice") + "\n" + System.Math.Round(Vector3.Distance(positionVertice1, positionVertice2) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                    message += "Delta X: " + System.Math.Round(Vector3.Distance(positionVertice1, new Vector3(positionVertice2.x, positionVertice1.y, positionVertice1.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                    message += "Delta Y: " + System.Math.Round(Vector3.Distance(new Vector3(positionVertice2.x, positionVertice1.y, positionVertice2.z), new Vector3(positionVertice2.x, positionVertice2.y, positionVertice2.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent() + "\n";
                    message += "Delta Z: " + System.Math.Round(Vector3.Distance(new Vector3(positionVertice2.x, positionVertice1.y, positionVertice1.z), new Vector3(positionVertice2.x, positionVertice1.y, positionVertice2.z)) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
                }
                else
                {
                    message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_InvalidCombination");
                }
            }
        }

        // For a logged-in user with no faces, the message is sent, the first ruler is replayed as
        // an animation and everything is deleted, so each measurement starts fresh. With faces,
        // the selection is kept, and the modification mark is raised only once two faces exist.
        if (GlobalModelManager.Instance.IsUserLog())
        {
            if (_facesList.Count == 0)
            {
                ControlerExternalViewer.Instance.SendRulerResultsToRulerMenu(message);

                if (_rulers != null && _rulers.Count > 0)
                {
                    if (_rulers[0].GetRulerPreviewType() == RulerPreview.RulerType.CircleDiameterEdge)
                    {
                        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayRulerAnimation(_rulers[0].FirstObject, _rulers[_rulers.Count - 1].CenterCircleLocal, _rulers[0].SecondObject, _rulers[_rulers.Count - 1].PointCircleLocal, _orientationNormalLocal, _rulers[0].GetRulerPreviewType(), _rulers[0].Distance, _rulers[0].ShiftWorldLine, _pointsLocalList);
                    }
                    else
                    {
                        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayRulerAnimation(_rulers[0].FirstObject, _rulers[0].FirstLineLocalPosition, _rulers[0].SecondObject, _rulers[0].SecondLineLocalPosition, _orientationNormalLocal, _rulers[0].GetRulerPreviewType(), _rulers[0].Distance, _rulers[0].ShiftWorldLine, _pointsLocalList);
                    }
                }

                ViewExternalViewer.Instance.SetHasModificationInstantBar();

                ControlerExternalViewer.Instance.SendRulerResultsToRulerMenu(message);
                _tempCreatedMesh?.SetActive(false);

                DeleteAllRulers();
                CleanCreatedFacesList();
            }
            else
            {
                ControlerExternalViewer.Instance.SendRulerResultsToRulerMenu(message);
                if (_facesList.Count > 1)
                {
                    ViewExternalViewer.Instance.SetHasModificationInstantBar();
                }
            }
        }
        else
        {
            ControlerExternalViewer.Instance.SendRulerResultsToRulerMenu(message);
        }
    }

    /// <summary>
    /// Rebuilds the message from whatever rulers and faces are still stored, using the current unit
    /// and rounding settings.
    /// </summary>
    public void UnitOrDecimalsNumberHasChanged()
    {
        SendResultsToMeasureMenu();
    }

    /// <summary>
    /// Treats each ruler's Distance as a diameter and steps half of it from each center toward the
    /// other, then measures between those rim points. Centers 10 apart with diameters 4 and 6 give
    /// 10 - 2 - 3 = 5. With equal centers, Vector3.Normalize returns zero, so the result is 0.
    /// </summary>
    private float CalculateMinDistanceBetweenTwoCircles(RulerPreview rulerPreview1, RulerPreview rulerPreview2)
    {
        Vector3 vector1 = Vector3.Normalize(rulerPreview2.CenterCircleWorld - rulerPreview1.CenterCircleWorld);
        Vector3 point1 = rulerPreview1.CenterCircleWorld + (vector1 * (rulerPreview1.Distance / 2f));
        Vector3 vector2 = Vector3.Normalize(rulerPreview1.CenterCircleWorld - rulerPreview2.CenterCircleWorld);
        Vector3 point2 = rulerPreview2.CenterCircleWorld + (vector2 * (rulerPreview2.Distance / 2f));
        return Vector3.Distance(point1, point2);
    }

    /// <summary>
    /// Steps half of each diameter away from the other center instead. The example above gives 10 +
    /// 2 + 3 = 15.
    /// </summary>
    private float CalculateMaxDistanceBetweenTwoCircles(RulerPreview rulerPreview1, RulerPreview rulerPreview2)
    {
        Vector3 vector1 = Vector3.Normalize(rulerPreview2.CenterCircleWorld - rulerPreview1.CenterCircleWorld);
        Vector3 point1 = rulerPreview1.CenterCircleWorld - (vector1 * (rulerPreview1.Distance / 2f));
        Vector3 vector2 = Vector3.Normalize(rulerPreview1.CenterCircleWorld - rulerPreview2.CenterCircleWorld);
        Vector3 point2 = rulerPreview2.CenterCircleWorld - (vector2 * (rulerPreview2.Distance / 2f));
        return Vector3.Distance(point1, point2);
    }

    /// <summary>
    /// Draws four lines: a white direct line, a red X leg from the first point to (x2,y1,z1), a
    /// blue Z leg on to (x2,y1,z2), and a green Y leg up to the second point. Together the legs
    /// form an axis-aligned path. Line width comes from the camera distance of the first ruler's
    /// point position, so at least one ruler must exist.
    /// </summary>
    private void DrawLineBetweenTwoVerticesWithDecomposition(Vector3 firstPoint, Vector3 secondPoint)
    {
        // ------------------------------------------------------------ Global Line
        _lineBetweenTwoVertices = new GameObject();
        _lineBetweenTwoVertices.transform.localPosition = new Vector3(0, 0, 0);
        _lineBetweenTwoVertices.transform.localRotation = new UnityEngine.Quaternion(0, 0, 0, 0);
        _lineBetweenTwoVertices.transform.localScale = Vector3.one;
        _lineBetweenTwoVertices.name = "LineBetweenTwoVertices";
        LineRenderer lineRendererGlobalLine = _lineBetweenTwoVertices.AddComponent<LineRenderer>();

        Material highlightMaterial = Resources.Load<Material>("Materials/Editor/HighlightLineRender");
        lineRendererGlobalLine.material = highlightMaterial;

        Color col = Color.white;
        lineRendererGlobalLine.startColor = col;
        lineRendererGlobalLine.endColor = col;

        // A point 10 units from the camera gives width 0.01, half the rubber-band line's width.
        float lineSize = Utils.GetDistanceFromCamera(_rulers[0].PointPositionWorld) / 1000f;

        lineRendererGlobalLine.startWidth = lineSize;
        lineRendererGlobalLine.endWidth = lineSize;

        // Positions are local to each new root object, which is created at the origin with unit
        // scale.
        lineRendererGlobalLine.useWorldSpace = false;
        lineRendererGlobalLine.positionCount = 2;

        List<Vector3> positionsGlobalLine = new List<Vector3>();
        positionsGlobalLine.Add(firstPoint);
        positionsGlobalLine.Add(secondPoint);

        lineRendererGlobalLine.SetPositions(positionsGlobalLine.ToArray());

        lineRendererGlobalLine.enabled = true;

        // ------------------------------------------------------------ X Axe
        _lineBetweenTwoVerticesXAxe = new GameObject();
        _lineBetweenTwoVerticesXAxe.transform.localPosition = new Vector3(0, 0, 0);
        _lineBetweenTwoVerticesXAxe.transform.localRotation = new UnityEngine.Quaternion(0, 0, 0, 0);
        _lineBetweenTwoVerticesXAxe.transform.localScale = Vector3.one;
        _lineBetweenTwoVerticesXAxe.name = "LineBetweenTwoVertices";
        LineRenderer lineRendererXAxe = _lineBetweenTwoVerticesXAxe.AddComponent<LineRenderer>();

        lineRendererXAxe.material = highlightMaterial;

        Color colorX = Color.red;
        lineRendererXAxe.startColor = colorX;
        lineRendererXAxe.endColor = colorX;

        lineRendererXAxe.startWidth = lineSize;
        lineRendererXAxe.endWidth = lineSize;

        lineRendererXAxe.useWorldSpace = false;
        lineRendererXAxe.positionCount = 2;

        List<Vector3> positionsXAxe = new List<Vector3>();
        positionsXAxe.Add(firstPoint);
        positionsXAxe.Add(new Vector3(secondPoint.x, firstPoint.y, firstPoint.z));

        lineRendererXAxe.SetPositions(positionsXAxe.ToArray());

        lineRendererXAxe.enabled = true;

        // ------------------------------------------------------------ Y Axe

        _lineBetweenTwoVerticesYAxe = new GameObject();
        _lineBetweenTwoVerticesYAxe.transform.localPosition = new Vector3(0, 0, 0);
        _lineBetweenTwoVerticesYAxe.transform.localRotation = new UnityEngine.Quaternion(0, 0, 0, 0);
        _lineBetweenTwoVerticesYAxe.transform.localScale = Vector3.one;
        _lineBetweenTwoVerticesYAxe.name = "LineBetweenTwoVertices";
        LineRenderer lineRendererYAxe = _lineBetweenTwoVerticesYAxe.AddComponent<LineRenderer>();

        lineRendererYAxe.material = highlightMaterial;

        Color colorY = Color.green;
        lineRendererYAxe.startColor = colorY;
        lineRendererYAxe.endColor = colorY;

        lineRendererYAxe.startWidth = lineSize;
        lineRendererYAxe.endWidth = lineSize;

        lineRendererYAxe.useWorldSpace = false;
        lineRendererYAxe.positionCount = 2;

        List<Vector3> positionsYAxe = new List<Vector3>();
        positionsYAxe.Add(new Vector3(secondPoint.x, firstPoint.y, secondPoint.z));
        positionsYAxe.Add(new Vector3(secondPoint.x, secondPoint.y, secondPoint.z));

        lineRendererYAxe.SetPositions(positionsYAxe.ToArray());

        lineRendererYAxe.enabled = true;

        // ------------------------------------------------------------ Z Axe

        _lineBetweenTwoVerticesZAxe = new GameObject();
        _lineBetweenTwoVerticesZAxe.transform.localPosition = new Vector3(0, 0, 0);
        _lineBetweenTwoVerticesZAxe.transform.localRotation = new UnityEngine.Quaternion(0, 0, 0, 0);
        _lineBetweenTwoVerticesZAxe.transform.localScale = Vector3.one;
        _lineBetweenTwoVerticesZAxe.name = "LineBetweenTwoVertices";
        LineRenderer lineRendererZAxe = _lineBetweenTwoVerticesZAxe.AddComponent<LineRenderer>();

        lineRendererZAxe.material = highlightMaterial;

        Color colorZ = Color.blue;
        lineRendererZAxe.startColor = colorZ;
        lineRendererZAxe.endColor = colorZ;

        lineRendererZAxe.startWidth = lineSize;
        lineRendererZAxe.endWidth = lineSize;

        lineRendererZAxe.useWorldSpace = false;
        lineRendererZAxe.positionCount = 2;

        List<Vector3> positionsZAxe = new List<Vector3>();
        positionsZAxe.Add(new Vector3(secondPoint.x, firstPoint.y, firstPoint.z));
        positionsZAxe.Add(new Vector3(secondPoint.x, firstPoint.y, secondPoint.z));

        lineRendererZAxe.SetPositions(positionsZAxe.ToArray());

        lineRendererZAxe.enabled = true;
    }

    /// <summary>
    /// Each object is destroyed only if it still exists. The sphere list is emptied so the next
    /// two-line result starts with new spheres.
    /// </summary>
    private void DestroyLineBetweenTwoVertices()
    {
        if (_lineBetweenTwoVertices != null)
        {
            Destroy(_lineBetweenTwoVertices);
        }

        if (_lineBetweenTwoVerticesXAxe != null)
        {
            Destroy(_lineBetweenTwoVerticesXAxe);
        }
        if (_lineBetweenTwoVerticesYAxe != null)
        {
            Destroy(_lineBetweenTwoVerticesYAxe);
        }
        if (_lineBetweenTwoVerticesZAxe != null)
        {
            Destroy(_lineBetweenTwoVerticesZAxe);
        }
        foreach (GameObject sphere in _lineEndSpheres)
        {
            if (sphere != null)
            {
                Destroy(sphere);
            }
        }
        _lineEndSpheres.Clear();
    }
}
