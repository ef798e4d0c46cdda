/*
 * Draws a measurement ruler on one or two scene objects and keeps its on-screen label in step with
 * it. The caller picks a RulerType, then SetRulerAnimation or a SetRulerBasePositions overload
 * reparents up to three LineRenderers under the measured objects and builds one or more
 * RulerFacingFloatingPanel labels. SetShiftAndUpdatePositions later offsets the drawing. The
 * measured value lives in _distance, a length or degrees for angles, and ComputeText turns it into
 * text using the unit factor and decimal count from the controller and player manager. A static
 * counter shared by every instance shows the unit display when the first ruler appears in preview
 * mode and hides it when the last is destroyed.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RulerPreview : MonoBehaviour
{
    /// <summary>
    /// Selects the drawing and text branch that each switch in the class takes; Default and Point
    /// get no line setup, and ComputeText returns "-1" for them just as for None.
    /// </summary>
    public enum RulerType
    {
        None,
        BetweenPoints,
        LineEdge,
        CircleEdge,
        CircleDiameterEdge,
        CurveEdge,
        AngleEdge,
        BetweenPoints3Axis,
        Default,
        Point
    }

    // Renderers of the rulers
    [SerializeField] private LineRenderer _firstLine;
    /// <summary>
    /// The second line marks the second point, the diameter's opposite end or the moving angle arm;
    /// the third is only enabled by the angle ruler, which draws its arc on it.
    /// </summary>
    [SerializeField] private LineRenderer _secondLine;
    [SerializeField] private LineRenderer _thirdLine;

    // Facing panels
    private RulerFacingFloatingPanel _floatingPanel;
    /// <summary>
    /// Extra labels used only by BetweenPoints3Axis, one per world-axis leg; each is created on
    /// first need and reused if setup runs again.
    /// </summary>
    private RulerFacingFloatingPanel _xAxisFloatingPanel;
    private RulerFacingFloatingPanel _yAxisFloatingPanel;
    private RulerFacingFloatingPanel _zAxisFloatingPanel;

    // Ruler datas 
    private GameObject _firstObject;
    private GameObject _secondObject;
    /// <summary>
    /// World-space offset applied to the drawn line ends, not to the measured points; for AngleEdge
    /// the shift argument is used as the second arm point instead.
    /// </summary>
    private Vector3 _shiftWorldLine;
    /// <summary>
    /// Stays -1 until a setup computes it; holds a length in the measured objects' units, or the
    /// angle in degrees for AngleEdge, and is the value ComputeText formats for the main label.
    /// </summary>
    private float _distance = -1;
    private RulerType _rulerType = RulerType.BetweenPoints;

    // privates one for point
    private Vector3 _normalLocalDirection;
    private Vector3 _normalWorldDirection;
    /// <summary>
    /// Circle and angle data kept in the first object's local space; the world copies of the center
    /// and normal are only filled by the circle setup, for the public getters.
    /// </summary>
    private Vector3 _centerCircleLocal;
    private Vector3 _centerCircleWorld;
    private Vector3 _pointCircleLocal;
    private Vector3 _pointPositionWorld;
    /// <summary>
    /// Shared by every instance: incremented on each OnEnable and decremented in OnDestroy, so the
    /// unit display follows the first and the last ruler.
    /// </summary>
    static private int _nbRuler;

    // public get /set
    public Vector3 PointPositionWorld => _pointPositionWorld;
    public Vector3 CenterCircleWorld => _centerCircleWorld;
    public Vector3 NormalDirectionWorld => _normalWorldDirection;
    public Vector3 CenterCircleLocal
    {
        get => _centerCircleLocal;
        set => _centerCircleLocal = value;
    }
    public Vector3 PointCircleLocal
    {
        get => _pointCircleLocal;
        set => _pointCircleLocal = value;
    }

    public float Distance => _distance;

    /// <summary>
    /// Reads the label's canvas alpha, so it needs a panel built by a setup call first.
    /// </summary>
    public float AlphaValue => _floatingPanel.CanvasGroupAlpha;

    static public int NbRuler => _nbRuler;

    public GameObject FirstObject
    {
        get => _firstObject;
        set => _firstObject = value;
    }
    public GameObject SecondObject
    {
        get => _secondObject;
        set => _secondObject = value;
    }

    /// <summary>
    /// These hold whatever positions the last setup stored: the raw arguments for SetRulerAnimation
    /// and the eight-argument overload, but world points for the overload that takes displayValue.
    /// </summary>
    private Vector3 _firstObjectLocalPosition;
    private Vector3 _secondObjectLocalPosition;

    public Vector3 FirstObjectLocalPosition
    {
        get
        {
            return _firstObjectLocalPosition;

        }
        set
        {
            _firstObjectLocalPosition = value;
        }
    }
    public Vector3 SecondObjectLocalPosition
    {
        get
        {
            return _secondObjectLocalPosition;

        }
        set
        {
            _secondObjectLocalPosition = value;
        }
    }

    public Vector3 ShiftWorldLine
    {
        get => _shiftWorldLine;
        set => _shiftWorldLine = value;
    }

    /// <summary>
    /// The line's offset inside the object that SetLineAsChildAtPosition parented it to, which is
    /// the measured point in that object's local space.
    /// </summary>
    public Vector3 FirstLineLocalPosition => _firstLine.transform.localPosition;

    public Vector3 SecondLineLocalPosition => _secondLine.transform.localPosition;

    /// <summary>
    /// Counts this ruler and, in preview mode, turns the unit display on only for the first one; it
    /// also subscribes UpdateText so that a unit change rewrites the label.
    /// </summary>
    void OnEnable()
    {
        _nbRuler++;
        if (AbstractControler.IsPreviewMode && _nbRuler == 1)
        {
            ViewPreview.Instance.ShowHideUnitMesure(true);
        }
        Messenger.AddListener("_UPDATE_MEASURE_UNIT_", UpdateText);
    }

    /// <summary>
    /// Reverses OnEnable: the last ruler in preview mode hides the unit display, otherwise the
    /// external viewer refreshes its footer ruler counts. The lines are destroyed explicitly
    /// because SetLineAsChildAtPosition moved them under the measured objects, so they would not go
    /// away with this object.
    /// </summary>
    public void OnDestroy()
    {
        _nbRuler--;
        if (AbstractControler.IsPreviewMode && _nbRuler == 0)
        {
            ViewPreview.Instance.ShowHideUnitMesure(false);
        }
        else if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            ViewExternalViewer.Instance.UpdateFooterRulerNbTexts();
        }
        Messenger.RemoveListener("_UPDATE_MEASURE_UNIT_", UpdateText);
        DestroyRenderer();
    }

    #region Set Ruler
    // called at the creation of the ruler
    public void SetRulerAnimation(GameObject firstObject, Vector3 firstObjectWorldPosition, GameObject secondObject, Vector3 secondObjectWorldPosition, Vector3 shift, Vector3? orientation = null, RulerType rulerType = RulerType.BetweenPoints, float distance = -1, List<Vector3> curvePointsLocalPosition = null)
    {
        Debug.Log("We are setting the ruler anim");
        _firstObjectLocalPosition = firstObjectWorldPosition;
        _secondObjectLocalPosition = secondObjectWorldPosition;

        // Outside the circle types the camera render is frozen here and is only unfrozen by
        // WaitForCanvasInitAndSetShift once the label is ready, so the type and mode conditions
        // here and there must stay matched or the freeze is never lifted.
        if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
        {
            if (rulerType != RulerType.CircleDiameterEdge && rulerType != RulerType.CircleEdge)
            {
                CameraManager.Instance.FreezeCamRender();
            }
        }

        // With eight arguments this binds to the first SetRulerBasePositions overload, which needs
        // no default filled in; the positions given are used there as points local to each object.
        SetRulerBasePositions(firstObject, firstObjectWorldPosition, secondObject, secondObjectWorldPosition, orientation, rulerType, distance, curvePointsLocalPosition);

        // Circle rulers get no shift: their marks sit on the measured points, and
        // SetShiftAndUpdatePositions has no circle branch anyway.
        if (rulerType != RulerType.CircleDiameterEdge && rulerType != RulerType.CircleEdge)
            StartCoroutine(WaitForCanvasInitAndSetShift(shift));

    }

    /// <summary>
    /// Polls once per frame end until the label reports IsInit, because the shift update moves
    /// panel positions that Init must have set first; until then the camera stays frozen.
    /// </summary>
    IEnumerator WaitForCanvasInitAndSetShift(Vector3 shift)
    {
        while (!_floatingPanel.IsInit)
        {
            yield return new WaitForEndOfFrame();
        }
        SetShiftAndUpdatePositions(shift);
        if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
        {
            CameraManager.Instance.UnFreezeCamRender();
        }
        yield break;
    }

    /// <summary>
    /// Builds the ruler from points taken as local to each object. For a single object the distance
    /// is measured in its local space, so that object's scale is not applied; for two objects both
    /// points go to world space first. Example: points (0,0,0) and (3,4,0) on one object give 5
    /// whatever its scale. AngleEdge leaves _distance to UpdateAngle.
    /// </summary>
    public void SetRulerBasePositions(GameObject firstObject, Vector3 firstObjectLocalPosition, GameObject secondObject, Vector3 secondObjectLocalPosition, Vector3? orientationLocal = null, RulerType rulerType = RulerType.BetweenPoints, float distance = -1, List<Vector3> curvePointsLocalPosition = null)
    {
        _rulerType = rulerType;
        _firstObject = firstObject;
        _secondObject = secondObject;

        _firstObjectLocalPosition = firstObjectLocalPosition;
        _secondObjectLocalPosition = secondObjectLocalPosition;
        switch (_rulerType)
        {
            case RulerType.BetweenPoints:
            case RulerType.LineEdge:
                if (firstObject == secondObject)
                    _distance = Vector3.Distance(firstObjectLocalPosition, secondObjectLocalPosition);
                else
                    _distance = Vector3.Distance(firstObject.transform.TransformPoint(firstObjectLocalPosition), secondObject.transform.TransformPoint(secondObjectLocalPosition));
                SetClassicPointsPosition(firstObjectLocalPosition, secondObjectLocalPosition);
                break;
            case RulerType.BetweenPoints3Axis:
                if (firstObject == secondObject)
                    _distance = Vector3.Distance(firstObjectLocalPosition, secondObjectLocalPosition);
                else
                    _distance = Vector3.Distance(firstObject.transform.TransformPoint(firstObjectLocalPosition), secondObject.transform.TransformPoint(secondObjectLocalPosition));
                SetBetweenPoints3AxisPosition(firstObjectLocalPosition, secondObjectLocalPosition);
                break;
            case RulerType.CurveEdge:
                // The curve length is taken from the caller's distance argument; nothing here
                // measures the curve itself.
                _distance = distance;
                SetCurvePointsPosition(firstObjectLocalPosition, secondObjectLocalPosition, curvePointsLocalPosition);
                break;
            case RulerType.CircleEdge:
            case RulerType.CircleDiameterEdge:
                _distance = distance;
                // orientationLocal must be given for the circle and angle types, since .Value on a
                // null Nullable throws InvalidOperationException.
                SetRulerCircle(firstObjectLocalPosition, secondObjectLocalPosition, orientationLocal.Value);
                break;
            case RulerType.AngleEdge:
                SetRulerAngle(firstObjectLocalPosition, secondObjectLocalPosition, orientationLocal.Value);
                break;
        }
        // Subscribed after the switch because the branches are what create the panel through
        // CheckFloatingPanelInstantiate; the panel then drives the width of all three lines.
        _floatingPanel.SubscribeUpdateWidthCallback(UpdateLineRendererWidth);
    }

    /// <summary>
    /// Same switch as the overload above, but it first stores world positions in the position
    /// fields (the first point's again if secondObject is null) and adds Point. With displayValue
    /// false, the lines and panels are destroyed right after setup, leaving only the stored data.
    /// </summary>
    public void SetRulerBasePositions(GameObject firstObject, Vector3 firstObjectLocalPosition, GameObject secondObject, Vector3 secondObjectLocalPosition, Vector3? orientationLocal = null, RulerType rulerType = RulerType.BetweenPoints, float distance = -1, List<Vector3> curvePointsLocalPosition = null, bool displayValue = true)
    {
        _rulerType = rulerType;
        _firstObject = firstObject;
        _secondObject = secondObject;

        // From here the position fields hold world points, and GetLinePointsPositions returns
        // these.
        _firstObjectLocalPosition = firstObject.transform.TransformPoint(firstObjectLocalPosition);
        if (secondObject != null)
            _secondObjectLocalPosition = secondObject.transform.TransformPoint(secondObjectLocalPosition);
        else
            _secondObjectLocalPosition = _firstObjectLocalPosition;

        switch (_rulerType)
        {
            case RulerType.BetweenPoints:
            case RulerType.LineEdge:
                // The distances in this switch are still measured from the local arguments, not
                // from the world values stored above.
                if (firstObject == secondObject)
                    _distance = Vector3.Distance(firstObjectLocalPosition, secondObjectLocalPosition);
                else
                    _distance = Vector3.Distance(firstObject.transform.TransformPoint(firstObjectLocalPosition), secondObject.transform.TransformPoint(secondObjectLocalPosition));
                SetClassicPointsPosition(firstObjectLocalPosition, secondObjectLocalPosition);
                break;
            case RulerType.BetweenPoints3Axis:
                if (firstObject == secondObject)
                    _distance = Vector3.Distance(firstObjectLocalPosition, secondObjectLocalPosition);
                else
                    _distance = Vector3.Distance(firstObject.transform.TransformPoint(firstObjectLocalPosition), secondObject.transform.TransformPoint(secondObjectLocalPosition));
                SetBetweenPoints3AxisPosition(firstObjectLocalPosition, secondObjectLocalPosition);
                break;
            case RulerType.CurveEdge:
                _distance = distance;
                SetCurvePointsPosition(firstObjectLocalPosition, secondObjectLocalPosition, curvePointsLocalPosition);
                break;
            case RulerType.CircleEdge:
            case RulerType.CircleDiameterEdge:
                _distance = distance;
                SetRulerCircle(firstObjectLocalPosition, secondObjectLocalPosition, orientationLocal.Value);
                break;
            case RulerType.AngleEdge:
                SetRulerAngle(firstObjectLocalPosition, secondObjectLocalPosition, orientationLocal.Value);
                break;
            case RulerType.Point:
                // Point only records the world position behind PointPositionWorld; it builds no
                // line or label.
                _pointPositionWorld = firstObject.transform.TransformPoint(firstObjectLocalPosition);
                break;
        }
        if (displayValue)
            _floatingPanel.SubscribeUpdateWidthCallback(UpdateLineRendererWidth);
        else
            DestroyRenderer();
    }

    // the shift is added to the line renderers world position, not to the object position
    public void SetShiftAndUpdatePositions(Vector3 shift)
    {
        _shiftWorldLine = shift;
        // Only line, between-points, curve and angle rulers react; 3-axis and circle rulers just
        // keep the stored shift. For AngleEdge the value is passed on as the second arm point in
        // the first object's local space rather than as an offset.
        if (_rulerType == RulerType.LineEdge || _rulerType == RulerType.BetweenPoints)
        {
            UpdateLineAndBetweenpointsRuler();

        }
        else if (_rulerType == RulerType.CurveEdge)
        {
            UpdateCurveRuler();
        }
        else if (_rulerType == RulerType.AngleEdge)
        {
            UpdateAngle(shift);
        }
    }
    #endregion

    /// <summary>
    /// Returns the two stored position fields, which are world or local depending on which setup
    /// filled them.
    /// </summary>
    public Tuple<Vector3, Vector3> GetLinePointsPositions()
    {
        return new Tuple<Vector3, Vector3>(_firstObjectLocalPosition, _secondObjectLocalPosition);
    }

    #region Private Funcs
    /// <summary>
    /// Loads the label prefab from Resources once and parents it under this ruler; later setups
    /// reuse the same panel.
    /// </summary>
    private void CheckFloatingPanelInstantiate()
    {
        if (_floatingPanel == null)
        {
            _floatingPanel = ((GameObject)Instantiate(Resources.Load("Interface/Prefabs/Common/RulerFoatingLineCanvas"), transform)).GetComponent<RulerFacingFloatingPanel>();

        }
    }
    /// <summary>
    /// Label tied to one object only, attached by its left/right middle, as the curve and circle
    /// rulers use.
    /// </summary>
    private void InitFacingFloatingPanelCurveAndCircle(GameObject objectLinked, Vector3 startLineLocal, Vector3 endlineLocal)
    {
        CheckFloatingPanelInstantiate();
        _floatingPanel.Init(objectLinked, startLineLocal, endlineLocal, ComputeText(), AttachPanelPoint.LeftRightMiddle);
    }

    /// <summary>
    /// Both updates recompute the text from the current _distance; the second-position variant
    /// keeps the start where Init put it.
    /// </summary>
    private void UpdateFacingFloatingPanelPositions(Vector3 startLineLocal, Vector3 endlineLocal)
    {
        _floatingPanel.UpdateWithNewPositions(startLineLocal, endlineLocal, ComputeText());
    }
    private void UpdateFacingFloatingPanelSecondPosition(Vector3 endlineLocal)
    {
        _floatingPanel.UpdateWithNewSecondPosition(endlineLocal, ComputeText());
    }

    // For the classical ruler
    private void SetClassicPointsPosition(Vector3 firstObjectlocalPosition, Vector3 secondObjectLocalPosition)
    {
        // Each line becomes a child of its own object at its point, so the marks follow the
        // objects as they move.
        SetLineAsChildAtPosition(_firstLine, _firstObject, firstObjectlocalPosition);
        SetLineAsChildAtPosition(_secondLine, _secondObject, secondObjectLocalPosition);
        InitFacingFloatingPanelLineAndPoints(_firstObject, _secondObject, firstObjectlocalPosition, secondObjectLocalPosition);


    }
    private void InitFacingFloatingPanelLineAndPoints(GameObject objectLinked, GameObject secondObjectLinked, Vector3 startLineLocal, Vector3 endlineLocal)
    {
        CheckFloatingPanelInstantiate();
        _floatingPanel.Init(objectLinked, startLineLocal, secondObjectLinked, endlineLocal, ComputeText(), AttachPanelPoint.TopBottomMiddle);
        // Only BetweenPoints re-measures when the objects move; LineEdge keeps the length computed
        // at setup.
        if (_rulerType == RulerType.BetweenPoints)
            _floatingPanel.SubscribeObjectsPositionsUpdatedCallback(UpdateDistanceTextBetweenPoints);
    }
    private void UpdateDistanceTextBetweenPoints()
    {
        // Uses the lines' world positions, which after SetLineAsChildAtPosition are the measured
        // points, so this update always gives a world-space distance, even for two points on one
        // object.
        _distance = Vector3.Distance(_firstLine.transform.position, _secondLine.transform.position);
        UpdateText();
    }

    /// <summary>
    /// Draws each line from its own origin to that origin plus the world shift. The origin's world
    /// point is rebuilt from the line's local position, shifted, then brought back into the line's
    /// space, so the offset respects the object's rotation and scale. Example: shift (0,0.1,0) on
    /// an unrotated object of scale 2 gives a line end of (0,0.05,0). Because the line has identity
    /// local rotation and unit scale, adding that end to its localPosition gives the label end in
    /// the parent object's space.
    /// </summary>
    private void UpdateLineAndBetweenpointsRuler()
    {
        var cachedPositon = _firstObject.transform.TransformPoint(_firstLine.transform.localPosition);
        var cachedPositon2 = _secondObject.transform.TransformPoint(_secondLine.transform.localPosition);
        var newPosition = cachedPositon + _shiftWorldLine;
        var newPosition2 = cachedPositon2 + _shiftWorldLine;

        var positiondiff = _firstLine.transform.InverseTransformPoint(newPosition);
        var positiondiff2 = _secondLine.transform.InverseTransformPoint(newPosition2);

        _firstLine.SetPositions(new Vector3[] { Vector3.zero, positiondiff });
        _secondLine.SetPositions(new Vector3[] { Vector3.zero, positiondiff2 });

        var newPositionStart = (_firstLine.transform.localPosition) + positiondiff;
        var newPositionEnd = (_secondLine.transform.localPosition) + positiondiff2;
        UpdateFacingFloatingPanelPositions(newPositionStart, newPositionEnd);

    }

    // For the 3 axis rulers
    private void SetBetweenPoints3AxisPosition(Vector3 firstObjectlocalPosition, Vector3 secondObjectLocalPosition)
    {
        SetLineAsChildAtPosition(_firstLine, _firstObject, firstObjectlocalPosition);
        SetLineAsChildAtPosition(_secondLine, _secondObject, secondObjectLocalPosition);
        // The two point lines stay parented to track positions but are hidden; the four labels
        // draw this ruler instead.
        _firstLine.enabled = false;
        _secondLine.enabled = false;
        InitFacingFloatingPanels3AxisBetweenPoints(_firstObject, _secondObject, firstObjectlocalPosition, secondObjectLocalPosition);


    }
    /// <summary>
    /// Builds the total-distance label plus three axis labels that walk from the first point to the
    /// second along world Z, then Y, then X. Leg starts are in the first object's space and leg
    /// ends in the second's. Example: world points (0,0,0) and (1,2,3) give Z from (0,0,0) to
    /// (0,0,3) labelled 3, Y to (0,2,3) labelled 2, and X to (1,2,3) labelled 1, ending on the
    /// second point. Axis labels show no unit suffix.
    /// </summary>
    private void InitFacingFloatingPanels3AxisBetweenPoints(GameObject objectLinked, GameObject secondObjectLinked, Vector3 startLineLocal, Vector3 endlineLocal)
    {
        CheckFloatingPanelInstantiate();
        _floatingPanel.Init(objectLinked, startLineLocal, secondObjectLinked, endlineLocal, ComputeText(), AttachPanelPoint.TopBottomMiddle);
        _floatingPanel.SubscribeObjectsPositionsUpdatedCallback(UpdateBetweenPoint3AxisPositionPanels);

        if (_zAxisFloatingPanel == null)
        {
            _zAxisFloatingPanel = ((GameObject)Instantiate(Resources.Load("Interface/Prefabs/Common/RulerFoatingLineCanvas"), transform)).GetComponent<RulerFacingFloatingPanel>();
        }
        // World-space difference; its signed components set the length of each leg.
        var posDiff = secondObjectLinked.transform.TransformPoint(endlineLocal) - objectLinked.transform.TransformPoint(startLineLocal);
        Vector3 posEndZ = objectLinked.transform.TransformPoint(startLineLocal) + new Vector3(0, 0, posDiff.z);
        Vector3 posEndZAsset = secondObjectLinked.transform.InverseTransformPoint(posEndZ);
        float unitaryDistanceZ = posDiff.z;
        _zAxisFloatingPanel.Init(objectLinked, startLineLocal, secondObjectLinked, posEndZAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceZ), AttachPanelPoint.TopBottomMiddle, Color.blue);

        if (_yAxisFloatingPanel == null)
        {
            _yAxisFloatingPanel = ((GameObject)Instantiate(Resources.Load("Interface/Prefabs/Common/RulerFoatingLineCanvas"), transform)).GetComponent<RulerFacingFloatingPanel>();
        }
        Vector3 posStart = _firstObject.transform.InverseTransformPoint(posEndZ);
        Vector3 posEndY = posEndZ + new Vector3(0, posDiff.y, 0);
        Vector3 posEndYAsset = secondObjectLinked.transform.InverseTransformPoint(posEndY);
        float unitaryDistanceY = posDiff.y;
        _yAxisFloatingPanel.Init(objectLinked, posStart, secondObjectLinked, posEndYAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceY), AttachPanelPoint.TopBottomMiddle, Color.green);

        if (_xAxisFloatingPanel == null)
        {
            _xAxisFloatingPanel = ((GameObject)Instantiate(Resources.Load("Interface/Prefabs/Common/RulerFoatingLineCanvas"), transform)).GetComponent<RulerFacingFloatingPanel>();
        }
        Vector3 posStartX = _firstObject.transform.InverseTransformPoint(posEndY);
        Vector3 posEndX = posEndY + new Vector3(posDiff.x, 0, 0);
        Vector3 posEndXAsset = secondObjectLinked.transform.InverseTransformPoint(posEndX);
        float unitaryDistanceX = posDiff.x;
        _xAxisFloatingPanel.Init(objectLinked, posStartX, secondObjectLinked, posEndXAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceX), AttachPanelPoint.TopBottomMiddle, Color.red);
    }
    /// <summary>
    /// Runs when either object moves: reads the points back from the hidden lines and recomputes
    /// the total and the same Z, Y, X staircase as at setup. The single-object case measures in
    /// local space, as SetRulerBasePositions does.
    /// </summary>
    private void UpdateBetweenPoint3AxisPositionPanels()
    {
        var posA = _firstLine.transform.localPosition;
        var posB = _secondLine.transform.localPosition;

        if (_firstObject == _secondObject)
            _distance = Vector3.Distance(posA, posB);
        else
            _distance = Vector3.Distance(_firstObject.transform.TransformPoint(posA), _secondObject.transform.TransformPoint(posB));
        _floatingPanel.UpdateWithNewPositions(posA, posB, ComputeText());
        var posDiff = _secondObject.transform.TransformPoint(posB) - _firstObject.transform.TransformPoint(posA);
        Vector3 posEndZ = _firstObject.transform.TransformPoint(posA) + new Vector3(0, 0, posDiff.z);
        Vector3 posEndZAsset = _secondObject.transform.InverseTransformPoint(posEndZ);
        float unitaryDistanceZ = posDiff.z;
        _zAxisFloatingPanel.UpdateWithNewPositions(posA, posEndZAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceZ));

        Vector3 posStart = _firstObject.transform.InverseTransformPoint(posEndZ);
        Vector3 posEndY = posEndZ + new Vector3(0, posDiff.y, 0);
        Vector3 posEndYAsset = _secondObject.transform.InverseTransformPoint(posEndY);
        float unitaryDistanceY = posDiff.y;
        _yAxisFloatingPanel.UpdateWithNewPositions(posStart, posEndYAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceY));

        Vector3 posStartX = _firstObject.transform.InverseTransformPoint(posEndY);
        Vector3 posEndX = posEndY + new Vector3(posDiff.x, 0, 0);
        Vector3 posEndXAsset = _secondObject.transform.InverseTransformPoint(posEndX);
        float unitaryDistanceX = posDiff.x;
        _xAxisFloatingPanel.UpdateWithNewPositions(posStartX, posEndXAsset, ComputeDistanceWithUnitMeasureAndDecimalNumber(unitaryDistanceX));

    }



    // For the curve

    private void SetCurvePointsPosition(Vector3 firstObjectlocalPosition, Vector3 secondObjectLocalPosition, List<Vector3> curvePointsLocal)
    {
        SetLineAsChildAtPosition(_firstLine, _firstObject, firstObjectlocalPosition);
        // A null list becomes a single point, so the line collapses to one vertex at the first
        // point.
        if (curvePointsLocal == null)
        {
            curvePointsLocal = new List<Vector3>();
            curvePointsLocal.Add(Vector3.zero);
        }
        // Rewrites the caller's list in place as offsets from its first point. Index 0 is zeroed
        // only after the loop because each subtraction needs its original value. Example:
        // (1,0,0),(2,0,0),(3,1,0) become (0,0,0),(1,0,0),(2,1,0).
        for (int i = 1; i < curvePointsLocal.Count; i++)
        {
            curvePointsLocal[i] = curvePointsLocal[i] - curvePointsLocal[0];

        }
        curvePointsLocal[0] = Vector3.zero;
        // positionCount is set before SetPositions so that every offset in the array is drawn.
        _firstLine.positionCount = curvePointsLocal.Count;
        _firstLine.SetPositions(curvePointsLocal.ToArray());

        // The second line is only an anchor at the curve's second point: zero length and disabled,
        // with the label starting and ending on it until a shift is applied.
        SetLineAsChildAtPosition(_secondLine, _secondObject, secondObjectLocalPosition);
        _secondLine.SetPosition(0, Vector3.zero);
        _secondLine.SetPosition(1, Vector3.zero);
        _secondLine.enabled = false;
        InitFacingFloatingPanelCurveAndCircle(_firstObject, _secondLine.transform.localPosition, _secondLine.transform.localPosition);
    }

    private void UpdateCurveRuler()
    {
        // Stretches the label from the second point by the world shift, converted with
        // InverseTransformVector so the first object's rotation and scale apply but its
        // translation does not.
        UpdateFacingFloatingPanelPositions(_secondLine.transform.localPosition, _secondLine.transform.localPosition + _firstObject.transform.InverseTransformVector(_shiftWorldLine));

    }

    // For the circle
    private void SetRulerCircle(Vector3 centerLocalPosition, Vector3 pointLocalPosition, Vector3 orientation)
    {
        _normalLocalDirection = orientation;
        _centerCircleLocal = centerLocalPosition;
        _pointCircleLocal = pointLocalPosition;
        // direcLocal points from the center to the measured point, and endLocal is the
        // diametrically opposite point. Example: center (0,0,0) and point (2,0,0) give direcLocal
        // (1,0,0) and endLocal (-2,0,0).
        var direcLocal = Vector3.Normalize((_pointCircleLocal - _centerCircleLocal));
        var endLocal = _centerCircleLocal - direcLocal * Vector3.Distance(_pointCircleLocal, _centerCircleLocal);

        var centerPosWorld = _firstObject.transform.TransformPoint(_centerCircleLocal);
        _centerCircleWorld = centerPosWorld;
        _normalWorldDirection = _firstObject.transform.TransformDirection(_normalLocalDirection);

        // Marker sizes grow with camera distance so they keep a steady screen size: at a distance
        // of 350 the scale is 2, the label reaches 20 units past the center along direcLocal, and
        // each cross arm reaches 2 units along the radius.
        float scale = Utils.GetDistanceFromCamera(centerPosWorld) / 175f;
        float lineOffSetFromCenter = 10 * scale;
        float size = scale;
        var facingFollowElementEnd = _centerCircleLocal + (lineOffSetFromCenter) * direcLocal;
        // A radius label starts at the center and a diameter label at the opposite point; both end
        // at the offset point beyond the center.
        InitFacingFloatingPanelCurveAndCircle(_firstObject, _rulerType == RulerType.CircleEdge ? _centerCircleLocal : endLocal, facingFollowElementEnd);

        SetLineAsChildAtPosition(_firstLine, _firstObject, _pointCircleLocal);

        // Perpendicular to the radius within the plane whose normal is the given orientation; a
        // normal parallel to the radius gives a zero vector and a cross with no width.
        var normalDir = Vector3.Cross(direcLocal, _normalLocalDirection).normalized;

        var lineCrossEnd = (size) * direcLocal + normalDir * (size);
        var lineCrossEnd2 = (size) * direcLocal - normalDir * (size);
        // the effective cross
        _firstLine.positionCount = 3;
        // The three vertices make a V at the measured point, with its tip at the line origin and
        // its arms opening away from the center along direcLocal.
        _firstLine.SetPositions(new Vector3[] { lineCrossEnd, Vector3.zero, lineCrossEnd2 });

        if (_rulerType == RulerType.CircleEdge)
        {
            _secondLine.enabled = false;
        }
        else if (_rulerType == RulerType.CircleDiameterEdge)
        {
            // The diameter also marks the opposite point with the mirrored V, whose arms open away
            // from the center on that side.
            SetLineAsChildAtPosition(_secondLine, _firstObject, endLocal);
            lineCrossEnd = -(size) * direcLocal + normalDir * (size);
            lineCrossEnd2 = -(size) * direcLocal - normalDir * (size);
            // the effective cross
            _secondLine.positionCount = 3;
            _secondLine.SetPositions(new Vector3[] { lineCrossEnd, Vector3.zero, lineCrossEnd2 });
        }

    }
    // For angle
    private void SetRulerAngle(Vector3 centerLocalPosition, Vector3 pointLocalPosition, Vector3 orientation)
    {
        _normalLocalDirection = orientation;
        _centerCircleLocal = centerLocalPosition;
        _pointCircleLocal = pointLocalPosition;
        var direcLocal = Vector3.Normalize((_pointCircleLocal - _centerCircleLocal));

        // Sized like the circle cross (camera distance / 175); UpdateAngle divides by 100, so the
        // moving arm's cross is drawn larger.
        float scale = Utils.GetDistanceFromCamera(_firstObject.transform.TransformPoint(_centerCircleLocal)) / 175f;
        float size = scale;

        // The first line starts at the center; its five vertices run out to the point, around the
        // cross and back, so vertex 1 holds the point offset that UpdateAngle reads for the arc.
        SetLineAsChildAtPosition(_firstLine, _firstObject, centerLocalPosition);

        var normalDir = Vector3.Cross(direcLocal, _normalLocalDirection).normalized;

        var effectivePositionLocalDiff = pointLocalPosition - centerLocalPosition;
        var lineCrossEnd = effectivePositionLocalDiff + (size) * direcLocal + normalDir * (size);
        var lineCrossEnd2 = effectivePositionLocalDiff + (size) * direcLocal - normalDir * (size);
        // the effective cross
        _firstLine.positionCount = 5;
        _firstLine.SetPositions(new Vector3[] { lineCrossEnd, effectivePositionLocalDiff, Vector3.zero, effectivePositionLocalDiff, lineCrossEnd2 });



        // The second line also sits at the center; UpdateAngle fills in its vertices for the
        // second arm.
        SetLineAsChildAtPosition(_secondLine, _firstObject, _centerCircleLocal);

        _thirdLine.enabled = true;
        _thirdLine.gameObject.SetActive(true);
        // The arc line sits at the object origin with identity rotation and unit scale, so arc
        // points computed in the first object's local space can be used as its positions directly.
        SetLineAsChildAtPosition(_thirdLine, _firstObject, Vector3.zero);

        // The label first sits on the first point; UpdateAngle with that same point gives 0
        // degrees and overlapping arms until a shift supplies the second point.
        InitFacingFloatingPanelAngle(_firstObject, pointLocalPosition);
        UpdateAngle(pointLocalPosition);
    }

    private void InitFacingFloatingPanelAngle(GameObject objectLinked, Vector3 canvasPositionLocal)
    {

        CheckFloatingPanelInstantiate();

        _floatingPanel.Init(objectLinked, canvasPositionLocal, canvasPositionLocal, ComputeText(), AttachPanelPoint.TopBottomMiddle);


    }


    /// <summary>
    /// Sets _distance to the unsigned angle from Vector3.Angle, 0 to 180 degrees, between
    /// center→first point and center→angleSecondPoint, all in the first object's local space.
    /// Example: arms (1,0,0) and (0,1,0) give 90. It then redraws the second arm and its cross,
    /// draws an arc between the arms, and moves the label end to the arc's middle.
    /// </summary>
    private void UpdateAngle(Vector3 angleSecondPoint)
    {
        Vector3 vecLeft = (_pointCircleLocal - _centerCircleLocal);
        Vector3 vecRight = (angleSecondPoint - _centerCircleLocal);
        _distance = Vector3.Angle(vecLeft, vecRight);

        var direc = Vector3.Normalize((angleSecondPoint - _centerCircleLocal));
        float scale = Utils.GetDistanceFromCamera(_firstObject.transform.TransformPoint(_centerCircleLocal)) / 100f;

        var normalDir = Vector3.Cross(direc, _normalLocalDirection).normalized;

        var effectivePositionLocalDiff = (angleSecondPoint) - _centerCircleLocal;
        var lineCrossEnd = effectivePositionLocalDiff + (scale) * direc + normalDir * (scale);
        var lineCrossEnd2 = effectivePositionLocalDiff + (scale) * direc - normalDir * (scale);
        // the effective cross
        _secondLine.positionCount = 5;
        _secondLine.SetPositions(new Vector3[] { lineCrossEnd, effectivePositionLocalDiff, Vector3.zero, effectivePositionLocalDiff, lineCrossEnd2 });

        // Bézier
        Vector3 startPosition = _firstLine.GetPosition(1) + _firstLine.transform.localPosition;
        Vector3 endPosition = _secondLine.GetPosition(1) + _secondLine.transform.localPosition;
        // Start and end are the arm tips in object space: each line's origin, the center, plus its
        // vertex 1.
        List<Vector3> curvePoints = BezierCurve(startPosition, endPosition, _centerCircleLocal);

        _thirdLine.positionCount = curvePoints.Count;
        _thirdLine.SetPositions(curvePoints.ToArray());

        // The middle sample of the arc; count/2 rounded stays a valid index for any non-empty
        // list, and BezierCurve always returns at least its t = 0 sample.
        int middlePointIndex = Mathf.RoundToInt(curvePoints.Count / 2f);
        // Arc points are local to the third line, so they pass through its world transform and
        // back into the first object's space for the label.
        UpdateFacingFloatingPanelSecondPosition(_firstObject.transform.InverseTransformPoint(_thirdLine.transform.TransformPoint(curvePoints[middlePointIndex])));

    }


    /// <summary>
    /// Builds points along an arc from pointA toward pointB about _normalLocalDirection, in steps
    /// of about 2 degrees. The step is 2 plus the fractional part of the start/end angle gap
    /// divided by that gap; for a 30.5 degree gap that is 2 + 0.5/30.5, about 2.016. Each point is
    /// pointA rotated by the running angle about an axis through the local origin. If no step fits,
    /// pointA alone is returned.
    /// </summary>
    private List<Vector3> GeneratePointsForCircleBetweenPoints(Vector3 pointA, Vector3 pointB, Vector3 centerCircle)
    {
        List<Vector3> pointsToReturn = new List<Vector3>();
        float lineCachedPointsAngle = 2f; // The number of angle in degree between each points to cache


        var dis = Vector3.Distance(pointA, centerCircle) / 2f;
        float signedAngleBetweenPoints = Vector3.SignedAngle(pointA - centerCircle, pointB - centerCircle, _normalLocalDirection);

        float localAngleStart = Utils.SignedAngleBetweenVector3(_firstObject.transform.up, pointA - centerCircle, _normalLocalDirection);
        float localAngleEnd = Utils.SignedAngleBetweenVector3(_firstObject.transform.up, pointB - centerCircle, _normalLocalDirection);

        if (signedAngleBetweenPoints < 0) // invert the angle if clockwise
        {
            var temp = localAngleStart;
            localAngleStart = localAngleEnd;
            localAngleEnd = temp;
        }


        float stepAngleCachedArray = Mathf.Abs(localAngleEnd - localAngleStart);// difference of angle between end and start
        // we want a correct division when dividing by lineCached +/- 1 so that the float part since the last division is added to lineCached
        float correctLinesNumber = lineCachedPointsAngle + ((stepAngleCachedArray - (int)stepAngleCachedArray) / stepAngleCachedArray);


        if (signedAngleBetweenPoints < 0)
        {
            for (float i = 0; i > signedAngleBetweenPoints; i -= (correctLinesNumber)) // all the points of the circle
            {
                pointsToReturn.Add(GeneratePointFromAngleAndStartPoint(i, pointA));
            }
        }
        else
        {
            for (float i = 0; i < signedAngleBetweenPoints; i += (correctLinesNumber)) // all the points of the circle
            {
                pointsToReturn.Add(GeneratePointFromAngleAndStartPoint(i, pointA));
            }
        }

        if (pointsToReturn.Count == 0)
        {
            pointsToReturn.Add(pointA);
        }
        return pointsToReturn;
    }

    /// <summary>
    /// Quadratic Bézier from the midpoint of start and the common point to the midpoint of end and
    /// the common point, with the midpoint of start and end as control. t advances by
    /// 1/smoothMinCurveVertex while it stays at most 1; float accumulation decides whether t = 1
    /// itself is sampled. Example: start (2,0,0), end (0,2,0) and common (0,0,0) run from (1,0,0)
    /// to (0,1,0) through (0.75,0.75,0) at t = 0.5.
    /// </summary>
    private List<Vector3> BezierCurve(Vector3 startPos, Vector3 endPos, Vector3 commonPoint, int smoothMinCurveVertex = 50)
    {
        Vector3 pos0 = (startPos + endPos) / 2;
        List<Vector3> points = new List<Vector3>();

        for (float i = 0f; i <= 1; i += 1f / smoothMinCurveVertex)
        {
            Vector3 pos1 = Vector3.Lerp((startPos + commonPoint) / 2, pos0, i);
            Vector3 pos2 = Vector3.Lerp(pos0, (endPos + commonPoint) / 2, i);
            Vector3 point = Vector3.Lerp(pos1, pos2, i);
            points.Add(point);
        }
        return points;
    }

    private Vector3 GeneratePointFromAngleAndStartPoint(float angle, Vector3 startingPoint)
    {
        return Quaternion.AngleAxis(angle, _normalLocalDirection) * startingPoint;
    }
    #endregion


    #region ruler text
    /// <summary>
    /// Refreshes only the label text from the stored _distance; the unit-change message calls this,
    /// so values are reformatted without re-measuring.
    /// </summary>
    private void UpdateText()
    {
        _floatingPanel.SetTextMessage(ComputeText(), false);
    }
    /// <summary>
    /// External-viewer builds format separately. Otherwise lengths are divided by the current unit
    /// factor, rounded to RulerDecimalNumber places and followed by the unit; angles are rounded
    /// degrees with a degree sign. Types with no branch give "-1".
    /// </summary>
    private string ComputeText()
    {
        if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            return ComputeTextExternalViewer();
        }
        switch (_rulerType)
        {
            case RulerType.BetweenPoints:
            case RulerType.LineEdge:
            case RulerType.BetweenPoints3Axis:
                return ComputeDistanceWithUnitMeasureAndDecimalNumber(_distance) + AbstractControler.AbstractInstance.GetCurrentUnitMeasure();
            case RulerType.CurveEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumber(_distance) + AbstractControler.AbstractInstance.GetCurrentUnitMeasure();
            case RulerType.CircleEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumber(_distance) + AbstractControler.AbstractInstance.GetCurrentUnitMeasure();
            case RulerType.CircleDiameterEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumber(_distance) + AbstractControler.AbstractInstance.GetCurrentUnitMeasure();
            case RulerType.AngleEdge:
                return System.Math.Round(_distance, My3DplayerManager.Instance.RulerDecimalNumber) + "°";
            case RulerType.None:
            default:
                return "-1";
        }
    }
    /// <summary>
    /// Same layout with the external viewer's factor and unit name; angles switch to radians unless
    /// the unit is degrees. Example: 90 degrees with 3 decimals gives "1.571rad".
    /// </summary>
    private string ComputeTextExternalViewer()
    {
        switch (_rulerType)
        {
            case RulerType.BetweenPoints:
            case RulerType.LineEdge:
            case RulerType.BetweenPoints3Axis:
                return ComputeDistanceWithUnitMeasureAndDecimalNumberExternalViewer(_distance) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
            case RulerType.CurveEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumberExternalViewer(_distance) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
            case RulerType.CircleEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumberExternalViewer(_distance) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
            case RulerType.CircleDiameterEdge:
                return ComputeDistanceWithUnitMeasureAndDecimalNumberExternalViewer(_distance) + My3DplayerManager.Instance.GetMeasureUnitEquivalent();
            case RulerType.AngleEdge:
                if (My3DplayerManager.Instance.AngleUnit != AngleUnit.degrees)
                {
                    return System.Math.Round(_distance * Mathf.Deg2Rad, My3DplayerManager.Instance.RulerDecimalNumber) + "rad";
                }
                return System.Math.Round(_distance, My3DplayerManager.Instance.RulerDecimalNumber) + "°";
            case RulerType.None:
            default:
                return "-1";
        }
    }
    /// <summary>
    /// Absolute value over the unit factor, then rounded. Example: 0.1234 with factor 0.01 and 2
    /// decimals gives "12.34", and an axis leg of -0.05 shows as positive. No unit is appended
    /// here.
    /// </summary>
    private string ComputeDistanceWithUnitMeasureAndDecimalNumber(float distance)
    {
        return System.Math.Round((Mathf.Abs(distance) / AbstractControler.AbstractInstance.GetFactorCurrentUnitMeasure()), My3DplayerManager.Instance.RulerDecimalNumber) + "";
    }

    private string ComputeDistanceWithUnitMeasureAndDecimalNumberExternalViewer(float distance)
    {
        return System.Math.Round((Mathf.Abs(distance) / AbstractControler.AbstractInstance.GetExternalViewerRulerFactorCurrentUnitMeasure()), My3DplayerManager.Instance.RulerDecimalNumber) + "";
    }
    #endregion



    /// <summary>
    /// Fades the two point lines and the main label; the arc line and the axis labels keep their
    /// alpha.
    /// </summary>
    public void SetAlphaValue(float alphaValue)
    {
        Utils.UpdateLineRendererAlphaColor(_firstLine, alphaValue);
        Utils.UpdateLineRendererAlphaColor(_secondLine, alphaValue);
        _floatingPanel.SetCanvasAndLineAlpha(alphaValue);
    }




    #region utils
    /// <summary>
    /// Width callback from the main label; all three lines get one uniform width.
    /// </summary>
    private void UpdateLineRendererWidth(float size)
    {
        _firstLine.startWidth = size;
        _firstLine.endWidth = size;
        _secondLine.startWidth = size;
        _secondLine.endWidth = size;
        _thirdLine.startWidth = size;
        _thirdLine.endWidth = size;
    }

    /// <summary>
    /// Reparents the line under the object and resets its local scale and rotation, so vertex
    /// offsets set later use the object's own axes and scale; the local position then puts the line
    /// origin on the measured point.
    /// </summary>
    private void SetLineAsChildAtPosition(LineRenderer line, GameObject Object, Vector3 localPosition)
    {
        line.transform.parent = Object.transform;
        line.transform.localScale = Vector3.one;
        line.transform.localRotation = Quaternion.identity;
        line.transform.localPosition = localPosition;
    }

    public RulerType GetRulerPreviewType()
    {
        return _rulerType;
    }

    /// <summary>
    /// Destroys the line objects and labels this ruler created; Unity's overloaded null checks make
    /// a later call, such as OnDestroy after a hidden setup, skip objects destroyed in an earlier
    /// frame. The first check alone guards all three lines, and for the axis labels the component
    /// itself is passed to Destroy rather than its GameObject.
    /// </summary>
    public void DestroyRenderer()
    {
        if (_firstLine != null)
        {
            Destroy(_firstLine.gameObject);
            Destroy(_secondLine.gameObject);
            Destroy(_thirdLine.gameObject);
        }
        if (_floatingPanel != null)
        {
            Destroy(_floatingPanel.gameObject);
        }
        if (_xAxisFloatingPanel != null)
        {
            Destroy(_xAxisFloatingPanel);
        }
        if (_yAxisFloatingPanel != null)
        {
            Destroy(_yAxisFloatingPanel);
        }
        if (_zAxisFloatingPanel != null)
        {
            Destroy(_zAxisFloatingPanel);
        }
    }
    #endregion
}
