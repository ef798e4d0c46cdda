// Base of the annotation and ruler tabs: the picked line and the dotted cross that marks the point under the mouse.
using UnityEngine;

public abstract class AbstractSelectLineAnimationTabViewEditor : AbstractAnimationTabViewEditor
{
    /// <summary>
    /// Static, so every tab of this kind shares it. It is loaded from Resources on the first cross
    /// creation and never unloaded here.
    /// </summary>
    protected static Material _matDynamicAxisCrossDotted = null;
    protected LineRenderer _lineRenderCrossDotted = null;
    protected LineRenderer _lineRenderer = null;

    /// <summary>
    /// The sizes are supplied by each subclass. The cross's width and length both scale with
    /// GetSizeCrossDotted.
    /// </summary>
    protected abstract float GetSizeLineRenderer(Vector3 position);
    protected abstract float GetSizeCrossDotted();

    protected void CreateTemporyDynamicCrossDotted(GameObject goSelected)
    {
        EntityParameters parameter = GetEdgeEntityParameter();
        Vector3 position = parameter.position;
        Vector3 orientation = parameter.orientation;
        float size = GetSizeCrossDotted();

        // The cross bar runs across the edge orientation. When the orientation is parallel to up,
        // the cross product is zero and the right axis is used instead. For example, (0,1,0)
        // crossed with up gives zero, and crossed with right gives (0,0,-1).
        Vector3 tempOrientation = Vector3.Cross(orientation, Vector3.up).normalized;
        if (tempOrientation == Vector3.zero)
        {
            tempOrientation = Vector3.Cross(orientation, Vector3.right).normalized;
        }
        Vector3[] crossPoints = {
            position - tempOrientation * size,
            position + tempOrientation * size
        };

        if (_matDynamicAxisCrossDotted == null)
        {
            _matDynamicAxisCrossDotted = Resources.Load<Material>("Materials/Editor/LineRenderStepEditorMaterialCross");
        }
        // The renderer is created once under the first goSelected and reused. Later calls only
        // reposition it, even for another object, until DestroyCrossDotted clears the field.
        if (_lineRenderCrossDotted == null)
        {
            _lineRenderCrossDotted = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxisCrossDotted, "DynamicCrossDotted", new Color(1f, 1f, 0f, 0.8f), LineAlignment.TransformZ);
        }
        _lineRenderCrossDotted.gameObject.transform.eulerAngles = new Vector3(orientation.y, orientation.x, orientation.z);
        _lineRenderCrossDotted.startWidth = size * 1.5f;
        _lineRenderCrossDotted.endWidth = size * 1.5f;
        _lineRenderCrossDotted.SetPositions(crossPoints);
    }

    protected void DestroyCrossDotted()
    {
        if (_lineRenderCrossDotted != null)
        {
            // Destroy only takes effect at the end of the frame. The field is nulled right away,
            // so the next CreateTemporyDynamicCrossDotted builds a new renderer.
            Destroy(_lineRenderCrossDotted.gameObject);
        }
        _lineRenderCrossDotted = null;
    }

    protected void DestroyLineRenderer()
    {
        if (_lineRenderer != null)
        {
            // Same pattern as the cross: the field is cleared at once so a new line renderer can
            // be assigned right away.
            Destroy(_lineRenderer.gameObject);
        }
        _lineRenderer = null;
    }
}
