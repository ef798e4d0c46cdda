/*
 * Edits a cross-section animation group by choosing a cutting plane, either along a world axis or
 * through a plane gizmo the user moves. Enabling the tab reads the current model bounds, places
 * the plane at the bounds center when needed, and rebuilds the two end points the slider
 * interpolates between, so slider values map linearly to plane positions. For the personalized
 * axis, a semi-transparent cube is created and registered with the transform gizmo, and Update
 * copies its pose into the group whenever it moves. Edits push the group to its end state through
 * the animation panel and mark the panel modified.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrossSectionAnimationViewEditor : AbstractAnimationTabViewEditor
{
    [SerializeField]
    private Toggle XAxis;
    [SerializeField]
    private Toggle YAxis;
    [SerializeField]
    private Toggle ZAxis;
    [SerializeField]
    private Toggle PersonalizedAxis;
    [SerializeField]
    private Slider ValueSlider;
    [SerializeField]
    private Toggle InverseToggle;
    [SerializeField]
    private Material PlaneMaterial;

    /// <summary>
    /// Holds two points once SetExtremePointsLimitFromAxisAndPoint has run: index 0 is the slider's
    /// 0 end and index 1 its 1 end. Both slider conversions need it filled first.
    /// </summary>
    private List<Vector3> _minMaxPointOnLimits = new List<Vector3>();

    private Bounds _boundsLimit;
    private GameObject _persoPointAndAxisGameObject;

    private bool _isSelectingPersonalizedPoint;
    /// <summary>
    /// _persoPosition and _persoForward cache the gizmo pose last copied into the group; Update
    /// compares against them so it copies only on change, and ShowGizmo zeroes them before its
    /// first copy.
    /// </summary>
    private Vector3 _persoPosition = Vector3.zero;
    private Vector3 _persoForward = Vector3.zero;

    //***** Unity Method

    private void OnEnable()
    {
        // Setup is skipped while no panel is assigned.
        if (_animationPanel != null)
        {
            //Init value and Axis
            _boundsLimit = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBoundsLimits();
            _isSelectingPersonalizedPoint = false;
            // A stored position equal to (-1, -2, -3) is replaced by the center of the current
            // bounds, e.g. bounds centered at (0, 1, 0) put the plane through (0, 1, 0).
            if (CurrentGroup.m_editorsAxe.m_LocalPosition == new Vector3(-1, -2, -3))
            {
                CurrentGroup.m_editorsAxe.m_LocalPosition = new Vector3(_boundsLimit.center.x, _boundsLimit.center.y, _boundsLimit.center.z);
            }

            // A non-local axis means the personalized plane, so the gizmo is recreated on each
            // enable; OnDisable destroys it again.
            if (!CurrentGroup.m_editorsAxe.m_isLocalAxis)
            {
                ShowGizmo();
            }

            // The end points are rebuilt before UpdateMainValue, which divides by the distance
            // between them.
            SetExtremePointsLimitFromAxisAndPoint();
            UpdateMainValue();
        }
    }

    private void OnDisable()
    {
        _isSelectingPersonalizedPoint = false;
        DestroyGizmo();
    }

    public override void UpdateUI()
    {
        base.UpdateUI();
        // Each axis toggle is on only when the axis is local and the orientation is exactly that
        // unit vector; a personalized axis turns all three off.
        XAxis.Set(CurrentGroup.m_editorsAxe.m_isLocalAxis && CurrentGroup.m_editorsAxe.m_LocalOrientation == new Vector3(1, 0, 0));
        YAxis.Set(CurrentGroup.m_editorsAxe.m_isLocalAxis && CurrentGroup.m_editorsAxe.m_LocalOrientation == new Vector3(0, 1, 0));
        ZAxis.Set(CurrentGroup.m_editorsAxe.m_isLocalAxis && CurrentGroup.m_editorsAxe.m_LocalOrientation == new Vector3(0, 0, 1));
        PersonalizedAxis.Set(!CurrentGroup.m_editorsAxe.m_isLocalAxis);
        InverseToggle.Set(CurrentGroup.m_editorsAxe.m_isInversedWay);
    }

    public override void CleanTab()
    {
        base.CleanTab();
        CurrentGroup.m_editorsElements.Clear();
        _isSelectingPersonalizedPoint = false;
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        XAxis.interactable = freeze;
        YAxis.interactable = freeze;
        ZAxis.interactable = freeze;
        PersonalizedAxis.interactable = freeze;
        ValueSlider.interactable = freeze;
        InverseToggle.interactable = freeze;
    }

    //***** Value Set Methods

    protected override void UpdateMainValue()
    {
        ValueSlider.Set(ComputeSliderValuePosition());
    }

    /// <summary>
    /// Slider callback: moves the plane to the point at that fraction between the two end points,
    /// then shows the group's end state.
    /// </summary>
    public void SetSliderValue(float value)
    {
        ComputePositionFromSliderValue(value);
        _animationPanel.SetCurrentGroupToEnd();
        ModifyPanel();
    }
    
    public void OnClickInverse(bool isInversed)
    {
        // Changing direction clears the reset-at-end flag; ComputePositionFromSliderValue sets it
        // again only when the slider sits at the far end for the chosen direction.
        CurrentGroup.m_infos.m_resetAtEnd = false;
        CurrentGroup.m_editorsAxe.m_isInversedWay = isInversed;
        _animationPanel.SetCurrentGroupToEnd();
        ModifyPanel();
    }

    public void OnClickXAxis()
    {
        // Acts only when the toggle is switched on; switching it off does nothing here.
        if (XAxis.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = true;
            CurrentGroup.m_editorsAxe.m_LocalOrientation = new Vector3(1, 0, 0);
            ResetDefaultPosition();
            _animationPanel.SetCurrentGroupToEnd();
        }
    }

    public void OnClickYAxis()
    {
        if (YAxis.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = true;
            CurrentGroup.m_editorsAxe.m_LocalOrientation = new Vector3(0, 1, 0);
            ResetDefaultPosition();
            _animationPanel.SetCurrentGroupToEnd();
        }
    }

    public void OnClickZAxis()
    {
        if (ZAxis.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = true;
            CurrentGroup.m_editorsAxe.m_LocalOrientation = new Vector3(0, 0, 1);
            ResetDefaultPosition();
            _animationPanel.SetCurrentGroupToEnd();
        }
    }

    public void OnClickOnPersoAxis()
    {
        if (PersonalizedAxis.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = false;
            // The orientation is seeded with the X axis before the gizmo is shown, so the cube
            // starts facing along X at the bounds center.
            CurrentGroup.m_editorsAxe.m_LocalOrientation = new Vector3(1, 0, 0);
            ResetDefaultPosition();
            _animationPanel.SetCurrentGroupToEnd();
            ShowGizmo();
        }
    }
    
    /// <summary>
    /// Order matters: the gizmo is dropped and the slider state set first, the plane moves to the
    /// bounds center, and only then are the end points rebuilt. For example, on the X axis with pan
    /// limits -3 and 5 and a bounds center at x = 1, the end points are x = -5 and x = 7 and the
    /// slider shows 6 / 12 = 0.5.
    /// </summary>
    private void ResetDefaultPosition()
    {
        CurrentGroup.m_infos.m_resetAtEnd = false;
        CheckStopSelectingPersonalized();
        DisplaySlider();
        CurrentGroup.m_editorsAxe.m_LocalPosition = new Vector3(_boundsLimit.center.x, _boundsLimit.center.y, _boundsLimit.center.z);
        SetExtremePointsLimitFromAxisAndPoint();
        if (CurrentGroup.m_editorsAxe.m_isLocalAxis)
        {
            UpdateMainValue();
        }
        ModifyPanel();
    }

    private void DisplaySlider()
    {
        // The slider positions only axis-aligned planes; for the personalized plane it is locked
        // and parked at 1.
        ValueSlider.interactable = CurrentGroup.m_editorsAxe.m_isLocalAxis;
        if (!CurrentGroup.m_editorsAxe.m_isLocalAxis)
        {
            ValueSlider.Set(1);
        }
    }

    //***** Personalized Gizmo

    private void Update()
    {
        // Copies the gizmo pose into the group only while the personalized plane is being edited
        // and only when the cube has moved or turned.
        if (ViewEditor.Instance != null && _isSelectingPersonalizedPoint && _persoPointAndAxisGameObject != null)
        {
            if (_persoPointAndAxisGameObject.transform.localPosition != _persoPosition || _persoPointAndAxisGameObject.transform.forward != _persoForward)
            {
                SetCrossSectionFromGizmo();
            }
        }
    }

    private void ShowGizmo()
    {
        if (_persoPointAndAxisGameObject == null)
        {
            // The cube is scaled to twice the bounds width and height with depth 1, then turned to
            // face the stored orientation at the stored position.
            _persoPointAndAxisGameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _persoPointAndAxisGameObject.name = "persoPointAndAxisGameObject";
            _persoPointAndAxisGameObject.GetComponent<Renderer>().material = PlaneMaterial;
            Color c = _persoPointAndAxisGameObject.GetComponent<Renderer>().material.color;
            _persoPointAndAxisGameObject.GetComponent<Renderer>().material.color = new Color(c.r, c.g, c.b, 0.2f);
            _persoPointAndAxisGameObject.transform.localScale = new Vector3(_boundsLimit.size.x * 2, _boundsLimit.size.y * 2, 1);
            _persoPointAndAxisGameObject.transform.forward = CurrentGroup.m_editorsAxe.m_LocalOrientation;
            _persoPointAndAxisGameObject.transform.localPosition = CurrentGroup.m_editorsAxe.m_LocalPosition;
            _persoPosition = Vector3.zero;
            _persoForward = Vector3.zero;

            SetCrossSectionFromGizmo();
        }

        // Also runs when the cube already exists, so showing it again re-registers it with the
        // gizmo and clamps gizmo movement to the current bounds.
        ViewEditor.Instance.EnableGizmo();
        ViewEditor.Instance.AddRemoveGameobjectToTranformGizmoSelection(_persoPointAndAxisGameObject, true);
        ViewEditor.Instance.ClampPositionGizmoInBounds(_boundsLimit);
        _isSelectingPersonalizedPoint = true;
    }

    private void CheckStopSelectingPersonalized()
    {
        if (_isSelectingPersonalizedPoint)
        {
            DestroyGizmo();
            _isSelectingPersonalizedPoint = false;
        }
    }

    private void DestroyGizmo()
    {
        // Unity's bool conversion also treats an already destroyed object as absent, so repeated
        // calls do nothing.
        if (_persoPointAndAxisGameObject)
        {
            ViewEditor.Instance.AddRemoveGameobjectToTranformGizmoSelection(_persoPointAndAxisGameObject, false);
            Destroy(_persoPointAndAxisGameObject);
        }
    }

    private void SetCrossSectionFromGizmo()
    {
        // The world position is read here, so m_LocalPosition receives world coordinates from the
        // gizmo.
        _persoPosition = _persoPointAndAxisGameObject.transform.position;
        _persoForward = _persoPointAndAxisGameObject.transform.forward;
        
        CurrentGroup.m_editorsAxe.m_LocalOrientation = _persoForward;
        CurrentGroup.m_editorsAxe.m_LocalPosition = _persoPosition;
        _animationPanel.SetCurrentGroupToEnd();
    }

    //***** Slider Value Transformer

    private void ComputePositionFromSliderValue(float value)
    {
        // Lerp from end point 0 to end point 1; e.g. ends at x = -5 and x = 7 with value 0.25 give
        // x = -5 + 0.25 * 12 = -2.
        CurrentGroup.m_editorsAxe.m_LocalPosition = Vector3.Lerp(_minMaxPointOnLimits[0], _minMaxPointOnLimits[1], value);
        // The reset-at-end flag is set only at the slider end that matches the direction, 1 when
        // not inversed and 0 when inversed; any other value clears it.
        if ((value == 0 && CurrentGroup.m_editorsAxe.m_isInversedWay) || (value == 1 && !CurrentGroup.m_editorsAxe.m_isInversedWay))
        {
            CurrentGroup.m_infos.m_resetAtEnd = true;
        }
        else
        {
            CurrentGroup.m_infos.m_resetAtEnd = false;
        }
    }

    private float ComputeSliderValuePosition()
    {
        // Inverse of the lerp: the distance from end 0 over the full length, e.g. x = -2 between
        // -5 and 7 gives 3 / 12 = 0.25.
        return Vector3.Distance(CurrentGroup.m_editorsAxe.m_LocalPosition, _minMaxPointOnLimits[0]) / Vector3.Distance(_minMaxPointOnLimits[0], _minMaxPointOnLimits[1]);
    }

    private void SetExtremePointsLimitFromAxisAndPoint()
    {
        Vector3 axe = CurrentGroup.m_editorsAxe.m_LocalOrientation;
        Vector3 origin = CurrentGroup.m_editorsAxe.m_LocalPosition;
        ModelLimits limits = AbstractControler.AbstractInstance.GetCurrentModelLimits();

        Vector3 minLimits = Vector3.zero;
        Vector3 maxLimits = Vector3.zero;

        // Only components where the axis is non-zero span the pan limits widened by 2 on each
        // side; the others keep the current position, so the segment passes through the plane's
        // origin along the axis.
        minLimits = new Vector3(axe.x != 0 ? limits.GetPanXmin() - 2 : origin.x,
                                axe.y != 0 ? limits.GetPanYmin() - 2 : origin.y,
                                axe.z != 0 ? limits.GetPanZmin() - 2 : origin.z);
        maxLimits = new Vector3(axe.x != 0 ? limits.GetPanXmax() + 2 : origin.x,
                                axe.y != 0 ? limits.GetPanYmax() + 2 : origin.y,
                                axe.z != 0 ? limits.GetPanZmax() + 2 : origin.z);

        _minMaxPointOnLimits = new List<Vector3> { minLimits, maxLimits };
    }
}
