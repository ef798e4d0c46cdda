/*
 * Lets the user pick an animation axis or pivot by hovering over scene geometry and releasing the
 * left mouse button, for translation or rotation tabs. While either selection flag is set,
 * FixedUpdate casts a ray from the mouse, has ControlerEditor test and record the hovered edge,
 * and redraws yellow line-renderer previews parented to the hit object: an arrow for translation,
 * or a dotted line, cross and circle for rotation. Update applies the last recorded hit on
 * mouse-up through SetPersonalizedAxis or SetPivotPoint. Previews are destroyed when the ray
 * misses or both flags are off. The preview materials are static, loaded on first use and shared
 * by all instances.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractTransformAnimationTabViewEditor : AbstractAnimationTabViewEditor
{
    /// <summary>
    /// When true, hovering takes the surface normal under the mouse as the new axis direction.
    /// </summary>
    protected bool _selectPersonalizedAxis = false;
    /// <summary>
    /// When true, hovering moves only the position and keeps the stored edge orientation, and
    /// mouse-up calls SetPivotPoint.
    /// </summary>
    protected bool _selectMovedAxis = false;

    private LineRenderer LineRenderArrow;
    private LineRenderer LineRenderCircle;
    private LineRenderer LineRenderLineDotted;
    private LineRenderer LineRenderCrossDotted;

    /// <summary>
    /// Static, so loaded once with Resources.Load and reused by every tab instance.
    /// </summary>
    private static Material _matDynamicAxis = null;
    private static Material _matDynamicAxisDotted = null;
    private static Material _matDynamicAxisCrossDotted = null;

    /// <summary>
    /// Written by FixedUpdate and read by Update on mouse-up; _isHitSet is cleared on a miss so a
    /// click over empty space applies nothing.
    /// </summary>
    private RaycastHit _lastHit;
    private bool _isHitSet = false;

    protected abstract void UpdateUIPersonalizedAxisAndAxisOrigin();

    /// <summary>
    /// A non-zero distance counts as a set value; StartSelectPersonalizedAxis zeroes it, so the tab
    /// reports no value until a distance is entered again.
    /// </summary>
    public override bool HasValueSet()
    {
        return (CurrentGroup.m_editorsAxe.m_distance != 0);
    }

    public override void CleanTab()
    {
        base.CleanTab();
        _selectPersonalizedAxis = false;
        _selectMovedAxis = false;
    }

    /// <summary>
    /// Clears the distance and refreshes the UI before turning on selection mode, so the previous
    /// axis is not shown while a new one is being picked; the gizmo stays hidden until
    /// SetAxisToLocal or an override shows it.
    /// </summary>
    protected void StartSelectPersonalizedAxis()
    {
        ModifyPanel();
        _animationPanel.ResetGizmo(false);
        CurrentGroup.m_editorsAxe.m_distance = 0f;
        UpdateMainValue();

        UpdateUIPersonalizedAxisAndAxisOrigin();
        _animationPanel.SetCurrentGroupToEnd();

        _selectPersonalizedAxis = true;
        _selectMovedAxis = false;
        _animationPanel.SetGizmoHidden(true);
    }

    /// <summary>
    /// Runs the same reset steps as starting a selection, then leaves selection mode off so
    /// hovering draws nothing.
    /// </summary>
    protected void ResetPersonalizedAxis()
    {
        StartSelectPersonalizedAxis();
        _selectPersonalizedAxis = false;
    }


    protected void ResetpersonalizedAxisAndMovedAxis()
    {
        _selectMovedAxis = false;
        _selectPersonalizedAxis = false;
        UpdateUIPersonalizedAxisAndAxisOrigin();
    }

    protected void SetAxisToLocal()
    {
        CurrentGroup.m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.LOCALAXE;
        _animationPanel.SetGizmoHidden(false);
    }

    /// <summary>
    /// Leaves both selection modes so the next FixedUpdate removes the previews.
    /// </summary>
    public void OnClickResetAxis(bool isLocal = false)
    {
        _animationPanel.OnClickResetAxis(isLocal);
        _selectPersonalizedAxis = false;
        _selectMovedAxis = false;
    }

    /// <summary>
    /// Takes the position and normalized orientation that hovering stored through the edge entity
    /// parameters rather than reading them from the hit; the axis orientation is set equal to the
    /// local one.
    /// </summary>
    protected virtual void SetPersonalizedAxis(RaycastHit hit)
    {
        CurrentGroup.m_editorsAxe.m_LocalOrientation = GetEdgeEntityParameter().orientation.normalized;
        CurrentGroup.m_editorsAxe.m_LocalPosition = GetEdgeEntityParameter().position;
        CurrentGroup.m_editorsAxe.m_AxisOrientation = CurrentGroup.m_editorsAxe.m_LocalOrientation;
    }

    /// <summary>
    /// Empty in the base; only acts when a subclass overrides it.
    /// </summary>
    protected virtual void SetPivotPoint(RaycastHit hit)
    {
    }

    void FixedUpdate()
    {
        if (ViewEditor.Instance != null)
        {
            if (_selectPersonalizedAxis || _selectMovedAxis)
            {
                if(!ViewEditor.Instance.IsInsideAnyWindow())
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    // Skips the frame when the ray origin equals
                    // ControlerEditor.RayPrevious.origin, so the previews stay as last drawn.
                    if (ControlerEditor.Instance.RayPrevious.origin != ray.origin)
                    {
                        // The camera culling mask limits hits to layers that camera renders; the
                        // distance of 1000000 keeps far geometry in range.
                        if (Physics.Raycast(ray, out RaycastHit hit, 1000000f, Camera.main.cullingMask))
                        {
                            // Only when EdgeOnMouseOver returns false are the hit and edge
                            // parameters updated; otherwise the previous ones are kept, yet the
                            // previews below are still redrawn from them.
                            if (!ControlerEditor.Instance.EdgeOnMouseOver(hit.collider.gameObject, _selectMovedAxis, EdgeSelectionType.Default))
                            {
                                _lastHit = hit;
                                _isHitSet = true;
                                if (!_selectMovedAxis)
                                {
                                    // Normal rounded to 0.00001 so tiny float noise on flat faces
                                    // does not tilt the axis.
                                    ControlerEditor.Instance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal, 0.00001), EntityType.Line);
                                }
                                else
                                {
                                    // Reuses the stored orientation, so in moved-axis mode only
                                    // the position follows the mouse.
                                    Vector3 straightDirection = GetEdgeEntityParameter().orientation;
                                    ControlerEditor.Instance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, straightDirection, EntityType.Line);
                                }
                            }

                            if (CurrentGroup.GetAnimationType() == AnimationType.Translation)
                            {
                                CreateTemporyDynamicArrow(hit.collider.gameObject);
                            }
                            else if (CurrentGroup.GetAnimationType() == AnimationType.Rotation)
                            {
                                CreateTemporyDynamicLineDotted(hit.collider.gameObject);
                                CreateTemporyDynamicCrossDotted(hit.collider.gameObject);
                                CreateTemporyDynamicCircle(hit.collider.gameObject);
                            }
                        }
                        else
                        {
                            DestroyTemporyDynamicAxis();
                            _isHitSet = false;
                        }
                    }
                }
            }
            else
            {
                DestroyTemporyDynamicAxis();
                _isHitSet = false;
            }
        }
    }

    void Update()
    {
        if (ViewEditor.Instance != null)
        {
            if (_selectPersonalizedAxis || _selectMovedAxis)
            {
                // Acts on the release of button 0, and only if FixedUpdate recorded a hit and the
                // pointer is outside every window.
                if (!ViewEditor.Instance.IsInsideAnyWindow() && _isHitSet && Input.GetMouseButtonUp(0))
                {
                    if (_selectPersonalizedAxis)
                    {
                        SetPersonalizedAxis(_lastHit);
                    }
                    if (_selectMovedAxis)
                    {
                        SetPivotPoint(_lastHit);
                    }
                    // Deselects everything after applying, so the object clicked to pick the axis
                    // does not stay selected.
                    AbstractControler.AbstractInstance.DeselectAllSelectedObjects(true);
                }
            }
        }
    }

    /// <summary>
    /// Object.Destroy runs at the end of the frame; after that the field compares equal to null, so
    /// the next Create call builds a new renderer.
    /// </summary>
    private void DestroyTemporyDynamicAxis()
    {
        if (LineRenderArrow != null)
        {
            Object.Destroy(LineRenderArrow.gameObject);
        }
        if (LineRenderCircle != null)
        {
            Object.Destroy(LineRenderCircle.gameObject);
        }
        if (LineRenderLineDotted != null)
        {
            Object.Destroy(LineRenderLineDotted.gameObject);
        }
        if (LineRenderCrossDotted != null)
        {
            Object.Destroy(LineRenderCrossDotted.gameObject);
        }
        ControlerEditor.Instance.DestroyEdgeHighlight();
    }

    private void CreateTemporyDynamicArrow(GameObject goSelected)
    {
        EntityParameters parameter = GetEdgeEntityParameter();
        // A tenth of the camera distance keeps the arrow at a similar screen size: at distance 50,
        // size is 5 and the tip lies 5 units from the origin.
        float size = Utils.GetDistanceFromCamera(parameter.position) / 10;
        Vector3[] arrowPos = new Vector3[]{
            parameter.position,
            parameter.position + parameter.orientation.normalized * size * 0.9f,
            parameter.position + parameter.orientation.normalized * size * 0.614f,
            parameter.position + parameter.orientation.normalized * size
        };
        if (_matDynamicAxis == null)
        {
            _matDynamicAxis = Resources.Load("Materials/Editor/LineRenderStepEditorMaterial", typeof(Material)) as Material;
        }
        if (LineRenderArrow == null)
        {
            // Created once, yellow at 0.8 alpha and facing the view; later ticks only update its
            // width and positions.
            LineRenderArrow = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxis, "DynamicArrow", new Color(1f, 1f, 0f, 0.8f), LineAlignment.View);
        }
        LineRenderArrow.positionCount = 4;
        // The width stays at 0.1 over the shaft up to 0.614 of the length, widens to 2 at 0.9 and
        // tapers to 0 at the tip; with size 5 the multiplier 0.5 gives a shaft 0.05 wide and a
        // head base 1 wide.
        LineRenderArrow.widthCurve = new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(0.614f, 0.1f), new Keyframe(0.9f, 2f), new Keyframe(1f, 0));
        LineRenderArrow.widthMultiplier = size / 10f;
        LineRenderArrow.SetPositions(arrowPos);
    }

    private void CreateTemporyDynamicCircle(GameObject goSelected)
    {
        // Radius is distance/20 and width distance/600: at distance 60 that is a radius of 3 and a
        // width of 0.1.
        float sizeCircle = Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position);

        if (_matDynamicAxis == null)
        {
            _matDynamicAxis = Resources.Load("Materials/Editor/LineRenderStepEditorMaterial", typeof(Material)) as Material;
        }
        if (LineRenderCircle == null)
        {
            LineRenderCircle = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxis, "DynamicCircle", new Color(1f, 1f, 0f, 0.8f), LineAlignment.TransformZ);
        }
        LineRenderCircle.startWidth = sizeCircle / 600f;
        LineRenderCircle.endWidth = sizeCircle / 600f;
        // CreateCircle makes 41 segments of two points each, which gives 82.
        LineRenderCircle.positionCount = 82;
        LineRenderCircle.SetPositions(CreateCircle(GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation, sizeCircle / 20).ToArray());
    }

    private void CreateTemporyDynamicLineDotted(GameObject goSelected)
    {
        float sizeCircle = Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position);
        // The line reaches distance/20 on each side of the point, the same as the circle radius,
        // so it passes through the circle along the axis.
        Vector3[] dottedLine =
        {
            GetEdgeEntityParameter().position - GetEdgeEntityParameter().orientation.normalized * sizeCircle / 20,
            GetEdgeEntityParameter().position + GetEdgeEntityParameter().orientation.normalized * sizeCircle / 20
        };
        if (_matDynamicAxisDotted == null)
        {
            _matDynamicAxisDotted = Resources.Load("Materials/Editor/LineRenderStepEditorMaterialDotted", typeof(Material)) as Material;
        }
        if (LineRenderLineDotted == null)
        {
            LineRenderLineDotted = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxisDotted, "DynamicLineDotted", new Color(1f, 1f, 0f, 0.8f), LineAlignment.TransformZ);
        }
        LineRenderLineDotted.startWidth = sizeCircle / 700f;
        LineRenderLineDotted.endWidth = sizeCircle / 700f;
        LineRenderLineDotted.SetPositions(dottedLine);
    }


    private void CreateTemporyDynamicCrossDotted(GameObject goSelected)
    {
        float distance = Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position) / 170f;
        // A cross product with up is zero when the orientation is vertical, so right is used
        // instead to still get a perpendicular.
        Vector3 crossVector = Vector3.Cross(GetEdgeEntityParameter().orientation, Vector3.up).normalized;
        if (crossVector == new Vector3(0, 0, 0))
        {
            crossVector = Vector3.Cross(GetEdgeEntityParameter().orientation, Vector3.right).normalized;
        }
        Vector3[] dottedCross =
        {
            GetEdgeEntityParameter().position - (crossVector * distance),
            GetEdgeEntityParameter().position + (crossVector * distance)
        };


        if (_matDynamicAxisCrossDotted == null)
        {
            _matDynamicAxisCrossDotted = Resources.Load("Materials/Editor/LineRenderStepEditorMaterialCross", typeof(Material)) as Material;
        }
        if (LineRenderCrossDotted == null)
        {
            LineRenderCrossDotted = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxisCrossDotted, "DynamicCrossDotted", new Color(1f, 1f, 0f, 0.8f), LineAlignment.TransformZ);
        }
        LineRenderCrossDotted.gameObject.transform.eulerAngles = new Vector3(GetEdgeEntityParameter().orientation.y, GetEdgeEntityParameter().orientation.x, GetEdgeEntityParameter().orientation.z);
        // The width is 1.5 times the half-length (distance/170): at distance 170 the cross spans 2
        // units and is 1.5 wide.
        LineRenderCrossDotted.startWidth = (distance) * 1.5f;
        LineRenderCrossDotted.endWidth = (distance) * 1.5f;
        LineRenderCrossDotted.SetPositions(dottedCross);
    }

    /// <summary>
    /// Returns pairs of points, each pair one segment of a circle of radius size around position in
    /// the plane perpendicular to axisDirection.
    /// </summary>
    private List<Vector3> CreateCircle(Vector3 position, Vector3 axisDirection, float size)
    {
        List<Vector3> circleDira = new List<Vector3>();
        Vector3 v3 = axisDirection.normalized * size;
        // Slerp halfway between a vector and its opposite gives a vector perpendicular to it with
        // the same length; a cross product then gives the third axis of the basis.
        Vector3 v31 = Vector3.Slerp(v3, -v3, 0.5f);
        Vector3 v32 = Vector3.Cross(v3, v31).normalized * size;
        // The index-based setter fills the matrix by columns, so columns 0, 1 and 2 become v32, v3
        // and v31, and local (cos, 0, sin) maps to cos·v32 + sin·v31.
        Matrix4x4 localToWorld = new Matrix4x4();
        localToWorld[0] = v32.x;
        localToWorld[1] = v32.y;
        localToWorld[2] = v32.z;
        localToWorld[4] = v3.x;
        localToWorld[5] = v3.y;
        localToWorld[6] = v3.z;
        localToWorld[8] = v31.x;
        localToWorld[9] = v31.y;
        localToWorld[10] = v31.z;
        Vector3 prevPos = position + localToWorld.MultiplyPoint3x4(new Vector3(Mathf.Cos(0), 0f, Mathf.Sin(0)));
        Vector3 nextPos = Vector3.zero;
        // The integer division gives a step of 9 degrees; i runs from 0 to 40 inclusive, so the
        // last point closes the circle at 360.
        float Step = 360 / 40;
        for (int i = 0; i <= 360 / Step; i++)
        {
            nextPos.x = Mathf.Cos((i * Step) * Mathf.Deg2Rad);
            nextPos.z = Mathf.Sin((i * Step) * Mathf.Deg2Rad);
            nextPos.y = 0f;
            nextPos = position + localToWorld.MultiplyPoint3x4(nextPos);
            // Each step adds the previous and the next point; the first pair is the starting point
            // twice.
            circleDira.Add(prevPos);
            circleDira.Add(nextPos);
            prevPos = nextPos;
        }
        return circleDira;
    }

    protected override void UpdateMainValue()
    {
    }
}
