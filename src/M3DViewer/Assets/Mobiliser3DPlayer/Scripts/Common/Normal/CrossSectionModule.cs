/*
 * Drives a clipping plane across the current model. An axis, a slider fraction between 0 and 1 and
 * an inverse flag become a section point and normal, which are pushed to all shaders as globals;
 * the controller is then asked to slice at that point or to stop slicing. Model extents along the
 * axis are recomputed only when the axis changes. Colliders that lie wholly inside the cut-away
 * box are disabled and kept in a static list shared by all instances, so raycasts miss them until
 * the section changes or is reset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class CrossSectionModule : MonoBehaviour
{
    /// <summary>
    /// Defaults are the X axis, the slider halfway and not inversed.
    /// </summary>
    protected Vector3 _axis = new Vector3(1.0f, 0.0f, 0.0f);
    protected float _sliderPosition = 0.5f;
    protected bool _isInversed = false;
    protected bool _sliceOnly = false;

    protected Vector3 _finalPosition = Vector3.zero;
    protected Vector3 _startPosition = Vector3.zero;
    protected List<Vector3> _minMaxModelsLimits = new List<Vector3>();
    /// <summary>
    /// Axis for which _minMaxModelsLimits was last computed; zero means none, which forces a
    /// recompute on the next update.
    /// </summary>
    protected Vector3 _axisModelLimits = Vector3.zero;
    protected Color? _overrideColor = null;

    protected bool _isModuleActive = false;
    public bool IsModuleActive { get { return _isModuleActive; } }

    protected bool _isCrossSectionEnable = false;
    public bool IsCrossSectionEnable { get { return _isCrossSectionEnable; } }

    /// <summary>
    /// Static, so the disabled set is shared by every CrossSectionModule instance.
    /// </summary>
    private static List<Collider> _disabledColliders = new List<Collider>();

    public virtual void SetActive(bool active)
    {
        _isModuleActive = active;
    }

    /// <summary>
    /// Restores axis, slider and inverse to their defaults and re-enables disabled colliders
    /// without the alpha check. The list itself is kept, and slice-only and override color stay as
    /// they were.
    /// </summary>
    public void ResetAndDisableCrossSectionModule()
    {
        Shader.DisableKeyword("CLIP_PLANE");
        _axis = new Vector3(1.0f, 0.0f, 0.0f); ;
        _sliderPosition = 0.5f;
        _isInversed = false;
        _axisModelLimits = Vector3.zero;
        ReenableAllDisabledColliers();

        _isCrossSectionEnable = false;
    }

    public void SetCrossSectionValue(Vector3 axis, float sliderPosition, bool isInversed, bool sliceOnly, Color? color, bool endSlider)
    {
        _sliceOnly = sliceOnly;
        _axis = axis;
        _sliderPosition = sliderPosition;
        _isInversed = isInversed;
        _overrideColor = color;

        UpdateCrossSection(endSlider);
    }

    public void ChangeCrossSectionAxis(Vector3 axis)
    {
        _axis = axis;

        UpdateCrossSection(true);
    }

    protected void ChangeCrossSectionSliderValue(float sliderPosition, bool endSlider = true)
    {
        _sliderPosition = sliderPosition;

        UpdateCrossSection(endSlider);
    }

    public void ChangeCrossSectionInverse()
    {
        _isInversed = !_isInversed;

        UpdateCrossSection(true);
    }

    /// <summary>
    /// Example: axis (1,0,0) with model X limits -3..5 gives extremes (-5,0,0) and (7,0,0). A
    /// slider of 0.25 puts the section point at (-2,0,0) with start (7,0,0) and normal (1,0,0);
    /// when inversed, the normal is (-1,0,0) and the start is (-5,0,0).
    /// </summary>
    protected void UpdateCrossSection(bool endSlider = false)
    {
        if (_axisModelLimits != _axis)
        {
            UpdateModelLimitsAndExtremePointForAxis(_axis);
            _axisModelLimits = _axis;
        }

        _finalPosition = Vector3.Lerp(_minMaxModelsLimits[0], _minMaxModelsLimits[1], _sliderPosition);
        // Keeps the slider point for the slice call, even when slice-only moves the shader point
        // below.
        Vector3 positionNextClipPlaneCut = _finalPosition;

        _startPosition = _isInversed ? _minMaxModelsLimits[0] : _minMaxModelsLimits[1];


        // Slice-only at the end of a drag moves the shader point to the far end of the range,
        // while the controller still slices at the slider point; the collider box then spans the
        // whole padded range.
        if (_sliceOnly && endSlider)
        {
            _finalPosition = _isInversed ? _minMaxModelsLimits[1] : _minMaxModelsLimits[0];
            _startPosition = _isInversed ? _minMaxModelsLimits[0] : _minMaxModelsLimits[1];
        }

        Vector3 tempAxis = (_isInversed ? -1 : 1) * _axis;

        Shader.EnableKeyword("CLIP_PLANE");
        Shader.SetGlobalFloat("_BackfaceExtrusion", 0.0f);
        Shader.SetGlobalVector("_SectionPlane", tempAxis);
        Shader.SetGlobalVector("_SectionPoint", _finalPosition);
        Shader.SetGlobalFloat("_useOverrideColor", _overrideColor == null ? 0.0f : 1.0f);
        if (_overrideColor != null)
        {
            Shader.SetGlobalColor("_OverrideColor", (Color) _overrideColor);
        }

        // A slice is only built when the slider is released; during a drag, any existing slicer is
        // removed and only the shader clip shows.
        if (endSlider)
        {
            AbstractControler.AbstractInstance.SliceOnPlane(positionNextClipPlaneCut, tempAxis, true, _overrideColor);
        }
        else
        {
            AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        }

        UpdateCollidersObjects();

        _isCrossSectionEnable = true;
    }

    /// <summary>
    /// Colliders are turned back on around the limits recalculation and switched off again
    /// afterward, using the same list.
    /// </summary>
    private void UpdateModelLimitsAndExtremePointForAxis(Vector3 axis)
    {
        ReenableAllDisabledColliers();

        ModelLimits.RecalculateLimits();
        _minMaxModelsLimits = GetExtremePointsLimitFromAxis(axis);

        DisableAllDisabledColliersList();
    }

    /// <summary>
    /// Only components where the axis is nonzero get values and the others stay zero, so the points
    /// lie on the axis line through the origin; each end is padded 2 units beyond the model limits.
    /// </summary>
    private List<Vector3> GetExtremePointsLimitFromAxis(Vector3 axis)
    {
        ModelLimits limits = AbstractControler.AbstractInstance.GetCurrentModelLimits();

        Vector3 vectorMin = new Vector3(
            axis.x != 0 ? limits.GetPanXmin() - 2 : 0,
            axis.y != 0 ? limits.GetPanYmin() - 2 : 0,
            axis.z != 0 ? limits.GetPanZmin() - 2 : 0);
        Vector3 vectorMax = new Vector3(
            axis.x != 0 ? limits.GetPanXmax() + 2 : 0,
            axis.y != 0 ? limits.GetPanYmax() + 2 : 0,
            axis.z != 0 ? limits.GetPanZmax() + 2 : 0);

        return new List<Vector3>() { vectorMin, vectorMax };
    }

    /// <summary>
    /// Keeps the cut at the same world point when the model limits change: the point is read from
    /// the old range, the limits are recomputed, and the point is re-expressed as a fraction of the
    /// new range clamped to 0..1. Example: the old range -5..7 at 0.5 gives point 1, and a new
    /// range -1..9 turns that into 0.2. Returns 0 and changes nothing when no axis is cached.
    /// </summary>
    public float GetUpdatedCurrentCrossSectionPositionWithUpdatedCurrentLimits()
    {
        float currentRelativePosition = 0f;
        if (_axisModelLimits != Vector3.zero)
        {
            Vector3 currentSliderPoint = Vector3.Lerp(_minMaxModelsLimits[0], _minMaxModelsLimits[1], _sliderPosition);
            UpdateModelLimitsAndExtremePointForAxis(_axisModelLimits);
            currentRelativePosition = Utils.InverseLerp(_minMaxModelsLimits[0], _minMaxModelsLimits[1], currentSliderPoint);
            currentRelativePosition = Mathf.Clamp(currentRelativePosition, 0.0f, 1.0f);
            _sliderPosition = currentRelativePosition;
            UpdateCrossSection(true);
        }

        return currentRelativePosition;
    }

    /// <summary>
    /// Colliders disabled by the previous update are first re-enabled with the alpha check, then
    /// the list is rebuilt from scratch.
    /// </summary>
    private void UpdateCollidersObjects()
    {
        if (_disabledColliders.Count > 0)
        {
            ReenableAllDisabledColliers(true);
            _disabledColliders.Clear();

        }

        ModelLimits limits = AbstractControler.AbstractInstance.GetCurrentModelLimits();

        // Box between the start and final points: along the axis its size is their distance, and
        // across it twice the model span plus 1. Example: start 7 and final -2 on X give center
        // 2.5 and an X size of 9.
        Vector3 boundingBoxPosition = _startPosition + (_finalPosition - _startPosition) / 2.0f;
        Vector3 boundingBoxSize = new Vector3(
            _axis.x == 0 ? (Mathf.Abs(limits.GetPanXmin() - limits.GetPanXmax()) + 1) * 2 : Mathf.Abs((_finalPosition - _startPosition).x),
            _axis.y == 0 ? (Mathf.Abs(limits.GetPanYmin() - limits.GetPanYmax()) + 1) * 2 : Mathf.Abs((_finalPosition - _startPosition).y),
            _axis.z == 0 ? (Mathf.Abs(limits.GetPanZmin() - limits.GetPanZmax()) + 1) * 2 : Mathf.Abs((_finalPosition - _startPosition).z)
        );
        Bounds crossSectionBounds = new Bounds(boundingBoxPosition, boundingBoxSize);


        // OverlapBox gathers candidates on all layers, ignoring triggers; only those whose bounds
        // lie wholly inside the axis-aligned crossSectionBounds are disabled.
        Collider[] colliders = Physics.OverlapBox(boundingBoxPosition, boundingBoxSize / 2.0f, Quaternion.Euler(_axis), ~0, QueryTriggerInteraction.Ignore);

        foreach (Collider collider in colliders)
        {
            if (IsinsideCrossSection(collider, crossSectionBounds))
            {
                _disabledColliders.Add(collider);
                collider.enabled = false;
            }
        }
    }

    private bool IsinsideCrossSection(Collider colliderToTest, Bounds bounds)
    {
        // Because the box is axis-aligned, having both corners inside means the whole bounds are
        // inside.
        if (bounds.Contains(colliderToTest.bounds.min))
        {
            if (bounds.Contains(colliderToTest.bounds.max))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With checkAlpha, a collider with a MeshRenderer comes back only if some material has a _Mode
    /// other than 2 or a non-zero alpha, while colliders without one always come back. The list is
    /// not cleared here.
    /// </summary>
    private void ReenableAllDisabledColliers(bool checkAlpha = false)
    {
        if (_disabledColliders.Count > 0)
        {
            for (int i = 0; i < _disabledColliders.Count; i++)
            {
                if (_disabledColliders[i] != null)
                {
                    if (checkAlpha)
                    {
                        MeshRenderer renderer = _disabledColliders[i].GetComponent<MeshRenderer>();

                        if (renderer != null)
                        {
                            if (renderer.materials.ToList().Exists(mat => mat.GetFloat("_Mode") != 2 || (mat.GetFloat("_Mode") == 2 && mat.color.a != 0)))
                            {
                                _disabledColliders[i].enabled = true;
                            }
                        }
                        else
                        {
                            _disabledColliders[i].enabled = true;
                        }
                    }
                    else
                    {
                        _disabledColliders[i].enabled = true;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Disables every collider still in the list, skipping destroyed ones.
    /// </summary>
    private void DisableAllDisabledColliersList()
    {
        if (_disabledColliders.Count > 0)
        {
            for (int i = 0; i < _disabledColliders.Count; i++)
            {
                if (_disabledColliders[i] != null)
                {
                    _disabledColliders[i].enabled = false;
                }
            }
        }
    }
}
