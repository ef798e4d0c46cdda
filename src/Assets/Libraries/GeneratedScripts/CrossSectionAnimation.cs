/*
 * Sweeps one or two section planes through the model by publishing plane normals and a section
 * point as global shader values, switching between the CLIP_PLANE and CLIP_TWO_PLANES keywords.
 * Init stores the start and final positions, axes and orientations. The base timeline then calls
 * AnimateObject with fractions of the whole move, which are added to the current positions. On a
 * stop call, colliders lying wholly inside the box swept between start and final are disabled and
 * kept in a static list shared by every instance; they are re-enabled on the next stop or on
 * Rewind. Init must run before playback, and it may resume from the previous cross-section
 * animation's final position.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossSectionAnimation : CustomAbstractAnimation
{
    #region Members
    /// <summary>
    /// Because this list is static, a stop in one instance re-enables colliders disabled by another
    /// instance before disabling its own.
    /// </summary>
    private static List<Collider> _disabledColliders = new List<Collider>();

    private bool _secondAxis;
    private Vector3 _axis;
    private Vector3 _finalPosition;
    private Vector3 _startPosition;
    private float _orientationX;
    private float _orientationY;
    private Vector3? _axis2;
    private Vector3? _finalPosition2;
    private Vector3? _startPosition2;
    private float _orientationX2;
    private float _orientationY2;

    /// <summary>
    /// Set when the previous cross-section animation ended away from _startPosition. The
    /// CurrentStartPosition properties then measure the move from that end instead.
    /// </summary>
    private bool _usePreviousAnimFinalPosition;
    private bool _usePreviousAnimFinalPosition2;

    private Vector3 _previousAnimFinalPosition;
    private Vector3 _previousAnimFinalPosition2;
    private Vector3 CurrentStartPosition { get { return _usePreviousAnimFinalPosition ? _previousAnimFinalPosition : _startPosition; } }
    private Vector3? CurrentStartPosition2 { get { return _usePreviousAnimFinalPosition2 ? _previousAnimFinalPosition2 : _startPosition2; } }
    private Vector3 _currentPosition;
    private Vector3 _currentPosition2;
    /// <summary>
    /// True when _axis has exactly one nonzero component; UpdateCollidersObjects then takes the
    /// box's other coordinates from _finalPosition.
    /// </summary>
    private bool _isSingleAxis;
    private bool _resetAtEnd;
    private bool _sectionOnly;
    private bool _forceGenerateSliceAfterAnim;
    private Color? _sectionColor;
    #endregion

    #region Methods

    #region Public

    /// <summary>
    /// _value is 1, so the fractions the base passes sum to 1 over the duration, and
    /// _currentPosition arrives at _finalPosition. Model limits are recomputed only in preview
    /// mode, or in editor mode while the animation panel is closed.
    /// </summary>
    public void Init(float delay, float duration, bool secondAxis, Vector3 forwardAxis, Vector3 startPosition, Vector3 finalPosition, float orientationX,
        float orientationY, bool resetAtEnd, Color? sectionColor, bool sectionOnly, bool forceGenerateSliceAfterAnim, ModelScene3DCrossSectionAnimation anim, 
        Vector3? forwardAxis2 = null, Vector3? startPosition2 = null, Vector3? finalPosition2 = null, float orientationX2 = 0.0f, float orientationY2 =0.0f)
    {
        _secondAxis = secondAxis;
        _delay = delay;
        _duration = duration;
        _axis = forwardAxis;
        _startPosition = startPosition;
        _finalPosition = finalPosition;
        _orientationX = orientationX;
        _orientationY = orientationY;
        _axis2 = forwardAxis2;
        _startPosition2 = startPosition2;
        _finalPosition2 = finalPosition2;
        _orientationX2 = orientationX2;
        _orientationY2 = orientationY2;

        _currentPosition = _startPosition;
        _currentPosition2 = (Vector3)_startPosition2;
        _resetAtEnd = resetAtEnd;
        _value = 1f;

        _sectionColor = sectionColor;
        _sectionOnly = sectionOnly;
        _forceGenerateSliceAfterAnim = forceGenerateSliceAfterAnim;

        // For example, (0, 0, -1) is a single axis and (0, 1, 1) is not.
        if ((_axis.x != 0 && _axis.y == 0 && _axis.z == 0)
            || (_axis.x == 0 && _axis.y != 0 && _axis.z == 0)
            || (_axis.x == 0 && _axis.y == 0 && _axis.z != 0))
        {
            _isSingleAxis = true;
        }

        if(AbstractControler.IsPreviewMode || (AbstractControler.IsEditorMode && !ViewEditor.Instance.IsAnimationPanelOpen()))
        {
            AbstractControler.AbstractInstance.ComputeModelLimits();
        }

        _previousAnimFinalPosition = AbstractControler.AbstractInstance.FindPreviousCrossSectionAnimationEndPosition(anim);
        // If the previous animation ended elsewhere, the section starts there too, so the plane
        // does not jump back to _startPosition.
        _usePreviousAnimFinalPosition = _previousAnimFinalPosition != _startPosition;
        if (_usePreviousAnimFinalPosition)
        {
            _currentPosition = _previousAnimFinalPosition;
        }
    }

    /// <summary>
    /// value is a fraction of the whole move and is added to the current positions. With start
    /// (0,0,0) and final (0,0,10), calls with 0.3 then 0.7 put the point at (0,0,3) then (0,0,10);
    /// negative values from seeking move it back. A NaN value skips both the move and the shader
    /// update but still runs the stop handling. Section-only with a forced slice keeps the point at
    /// _startPosition.
    /// </summary>
    protected override void AnimateObject(float value, bool stop = false)
    {
        Vector3 axis = default(Vector3);
        Vector3 axis2;

        if (!float.IsNaN(value))
        {
            if (_sectionOnly && _forceGenerateSliceAfterAnim)
            {
                _currentPosition = _startPosition;
            }
            else
            {
                Vector3 delta = (_finalPosition - CurrentStartPosition) * value;
                Vector3 delta2 = ((Vector3)_finalPosition2 - (Vector3)CurrentStartPosition2) * value;
                _currentPosition += delta;
                _currentPosition2 += delta2;
            }

            // For an axis along a world direction, _orientationY tilts it first and _orientationX
            // turns it second, each about a world direction chosen for that axis. Any other axis
            // is used as given. The second axis follows the same rules with its own orientations.
            if (_axis == Vector3.back || _axis == Vector3.forward)
            {
                axis = Quaternion.AngleAxis(_orientationY, Vector3.right) * _axis;
                axis = Quaternion.AngleAxis(_orientationX, Vector3.down) * axis;
            }
            else if (_axis == Vector3.down || _axis == Vector3.up)
            {
                axis = Quaternion.AngleAxis(_orientationY, Vector3.forward) * _axis;
                axis = Quaternion.AngleAxis(_orientationX, Vector3.right) * axis;
            }
            else if (_axis == Vector3.left || _axis == Vector3.right)
            {
                axis = Quaternion.AngleAxis(_orientationY, Vector3.down) * _axis;
                axis = Quaternion.AngleAxis(_orientationX, Vector3.forward) * axis;
            }
            else
            {
                axis = _axis;
            }
            if (_axis2 == Vector3.back || _axis2 == Vector3.forward)
            {
                axis2 = Quaternion.AngleAxis(_orientationY2, Vector3.right) * (Vector3)_axis2;
                axis2 = Quaternion.AngleAxis(_orientationX2, Vector3.down) * axis2;
            }
            else if (_axis2 == Vector3.down || _axis2 == Vector3.up)
            {
                axis2 = Quaternion.AngleAxis(_orientationY2, Vector3.forward) * (Vector3)_axis2;
                axis2 = Quaternion.AngleAxis(_orientationX2, Vector3.right) * axis2;
            }
            else if (_axis2 == Vector3.left || _axis2 == Vector3.right)
            {
                axis2 = Quaternion.AngleAxis(_orientationY2, Vector3.down) * (Vector3)_axis2;
                axis2 = Quaternion.AngleAxis(_orientationX2, Vector3.forward) * axis2;
            }
            else
            {
                axis2 = (Vector3)_axis2;
            }
            // There are three shader modes. With two planes, the section point lies on the line
            // where they meet. Section-only with one axis uses two opposite normals through the
            // same point. A single clip plane covers every other case, including a second axis
            // combined with section-only. _BackfaceExtrusion is set to 1 only when a keyword gets
            // switched on.
            if (_secondAxis && !_sectionOnly)
            {
                if (!Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
                {
                    Shader.EnableKeyword("CLIP_TWO_PLANES");
                    Shader.SetGlobalFloat("_BackfaceExtrusion", 1);
                }
                if (Shader.IsKeywordEnabled("CLIP_PLANE"))
                {
                    Shader.DisableKeyword("CLIP_PLANE");
                }

                Shader.SetGlobalVector("_SectionPlane", axis);
                Shader.SetGlobalVector("_SectionPoint", Utils.PointOnIntersectionLineBetweenTwoPlanes(_currentPosition, _currentPosition2, axis, axis2));
                Shader.SetGlobalVector("_SectionPlane2", axis2);
            }
            else if (!_secondAxis && _sectionOnly)
            {
                if (!Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
                {
                    Shader.EnableKeyword("CLIP_TWO_PLANES");
                    Shader.SetGlobalFloat("_BackfaceExtrusion", 1);
                }
                if (Shader.IsKeywordEnabled("CLIP_PLANE"))
                {
                    Shader.DisableKeyword("CLIP_PLANE");
                }

                Shader.SetGlobalVector("_SectionPlane", axis);
                Shader.SetGlobalVector("_SectionPoint", _currentPosition);
                Shader.SetGlobalVector("_SectionPlane2", -axis);
            }
            else
            {
                if (!Shader.IsKeywordEnabled("CLIP_PLANE"))
                {
                    Shader.EnableKeyword("CLIP_PLANE");
                    Shader.SetGlobalFloat("_BackfaceExtrusion", 1);
                }
                if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
                {
                    Shader.DisableKeyword("CLIP_TWO_PLANES");
                }

                Shader.SetGlobalVector("_SectionPlane", axis);
                Shader.SetGlobalVector("_SectionPoint", _currentPosition);
            }
        }

        // Collider handling runs on every stop, but keywords are cleared only when the state is
        // End. In external viewer mode, a forced slice is generated at _finalPosition using the
        // last rotated axis. This happens only for a single plane, and only when the stop call
        // carried a full fraction of 1, as from MoveToEnd before any progress or with a duration
        // of zero or less.
        if (stop)
        {
            UpdateCollidersObjects();
            if (_animState == AnimState.End)
            {
                DisableCrossSectionShader();
            }

            if (AbstractControler.IsExternalViewerMode && _forceGenerateSliceAfterAnim && (value == 1f) && !_secondAxis)
            {
                AbstractControler.AbstractInstance.SliceOnPlane(_finalPosition, axis, true, _sectionColor);
            }
        }
    }

    /// <summary>
    /// After the base moves the plane back to the start, every listed collider is re-enabled
    /// without the material check. Any slicer is then stopped and removed.
    /// </summary>
    public override void Rewind()
    {
        base.Rewind();
        ReenableAllDisabledColliers();

        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
    }
    #endregion

    #region Non Public

    /// <summary>
    /// Does nothing unless _resetAtEnd is set. Only one keyword is disabled per call, CLIP_PLANE
    /// first.
    /// </summary>
    private void DisableCrossSectionShader()
    {
        if (_resetAtEnd)
        {
            if (Shader.IsKeywordEnabled("CLIP_PLANE"))
            {
                Shader.DisableKeyword("CLIP_PLANE");
            }
            else if (Shader.IsKeywordEnabled("CLIP_TWO_PLANES"))
            {
                Shader.DisableKeyword("CLIP_TWO_PLANES");
            } 
            Shader.SetGlobalFloat("_BackfaceExtrusion", 0);
        }
    }

    /// <summary>
    /// Previously disabled colliders are re-enabled, with the material check, and forgotten before
    /// the new box is built. Along the axis components, the box spans start to final; across the
    /// others, it spans twice the model limit extent plus 1. Example: axis (0,0,1), z from 0 to 4
    /// and an x extent of 10 give a box 22 wide in x and 4 deep in z. For a single axis, start
    /// takes its other coordinates from _finalPosition, so across the axis the box is centred on
    /// the final position.
    /// </summary>
    private void UpdateCollidersObjects()
    {
        if (_disabledColliders.Count > 0)
        {
            ReenableAllDisabledColliers(true);
            _disabledColliders.Clear();
        }

        ModelLimits ml = AbstractControler.AbstractInstance.GetCurrentModelLimits();

        Vector3 start = _startPosition;
        if (_isSingleAxis)
        {
            start = new Vector3((_axis.x != 0) ? _startPosition.x : _finalPosition.x,
                (_axis.y != 0) ? _startPosition.y : _finalPosition.y,
                (_axis.z != 0) ? _startPosition.z : _finalPosition.z);
        }

        Vector3 center = start + (_finalPosition - start) / 2;
        Vector3 boxSize = new Vector3((_axis.x == 0) ? (Mathf.Abs(ml.GetPanXmin() - ml.GetPanXmax()) + 1f) * 2 : Mathf.Abs((_finalPosition - start).x),
                                      (_axis.y == 0) ? (Mathf.Abs(ml.GetPanYmin() - ml.GetPanYmax()) + 1f) * 2 : Mathf.Abs((_finalPosition - start).y),
                                      (_axis.z == 0) ? (Mathf.Abs(ml.GetPanZmin() - ml.GetPanZmax()) + 1f) * 2 : Mathf.Abs((_finalPosition - start).z));

        Bounds boundsMesh = new Bounds(center, boxSize);
        Collider[] colliders = Physics.OverlapBox(center, boxSize / 2, Quaternion.Euler(_axis), Physics.AllLayers, QueryTriggerInteraction.Ignore);
        foreach (Collider col in colliders)
        {
            if (IsinsideCrossSection(col, boundsMesh))
            {
                _disabledColliders.Add(col);
                col.enabled = false;
            }
        }

    }

    /// <summary>
    /// True only when both corners of the collider's world bounds are inside, so partly covered
    /// colliders stay enabled.
    /// </summary>
    private bool IsinsideCrossSection(Collider colliderToTest, Bounds bounds)
    {
        if (bounds.Contains(colliderToTest.bounds.min) && bounds.Contains(colliderToTest.bounds.max))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroyed colliders are skipped. With checkAlpha, a collider is re-enabled only if it has a
    /// MeshRenderer, none of its material names contain YellowGizmo, and at least one material
    /// either has a _Mode other than 2 or has mode 2 with nonzero alpha; all others stay disabled.
    /// Without checkAlpha, all are re-enabled.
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
                        MeshRenderer rend = _disabledColliders[i].GetComponent<MeshRenderer>();
                        if (rend != null)
                        {
                            bool found = false;
                            for (int m = 0; m < rend.materials.Length; m++)
                            {
                                if (rend.materials[m].name.Contains("YellowGizmo"))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                if (System.Linq.Enumerable.ToList(rend.materials)
                                   .Exists(mat => mat.GetFloat("_Mode") != 2 || (mat.GetFloat("_Mode") == 2 && mat.color.a != 0)))
                                {
                                    _disabledColliders[i].enabled = true;
                                }
                            }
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
    #endregion

    #endregion
}
