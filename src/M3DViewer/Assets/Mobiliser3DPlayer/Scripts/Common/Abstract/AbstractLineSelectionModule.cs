/*
 * Base for tools that draw temporary lines on a selected object: a short dotted cross marker laid
 * across a direction at a point, and a two-point line from a fixed start to a moving end.
 * Subclasses supply the widths through the two abstract size methods. Both lines are made by
 * Utils.CreateLineRenderer from the given object's transform and removed with Destroy.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractLineSelectionModule : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance and loaded from Resources on first use only.
    /// </summary>
    protected static Material _matDynamicAxisCrossDotted = null;
    protected LineRenderer _lineRenderCrossDotted = null;
    protected LineRenderer _lineRenderer = null;

    abstract protected float GetSizeLineRenderer(Vector3 position);
    abstract protected float GetSizeCrossDotted();

    protected EntityParameters GetEdgeEntityParameter()
    {
        return AbstractControler.AbstractInstance.GetEdgeEntityParameter();
    }

    protected void CreateTemporyDynamicCrossDotted(GameObject goSelected, Vector3 position, Vector3 orientation)
    {
        float size = GetSizeCrossDotted();

        // Direction perpendicular to orientation. If orientation is parallel to up the cross
        // product is zero, so right is used instead; for example, orientation (0,1,0) crossed with
        // right gives (0,0,-1).
        Vector3 tempOrientation = Vector3.Cross(orientation, Vector3.up).normalized;
        if (tempOrientation == new Vector3(0, 0, 0))
        {
            tempOrientation = Vector3.Cross(orientation, Vector3.right).normalized;
        }

        // Segment of length 2 × size centered on position, later drawn 1.5 × size wide.
        Vector3[] yCrossPoints = {
            position - tempOrientation * size,
            position + tempOrientation * size
        };

        if (_matDynamicAxisCrossDotted == null)
        {
            _matDynamicAxisCrossDotted = Resources.Load<Material>("Materials/Editor/LineRenderStepEditorMaterialCross");
        }
        // Created once and reused; later calls only rotate, resize and reposition it.
        if (_lineRenderCrossDotted == null)
        {
            _lineRenderCrossDotted = Utils.CreateLineRenderer(goSelected.transform, _matDynamicAxisCrossDotted, "DynamicCrossDotted", new Color(1.0f, 1.0f, 0.0f, 0.8f), LineAlignment.TransformZ);
        }

        _lineRenderCrossDotted.gameObject.transform.eulerAngles = new Vector3(orientation.y, orientation.x, orientation.z);
        _lineRenderCrossDotted.startWidth = size * 1.5f;
        _lineRenderCrossDotted.endWidth = size * 1.5f;
        _lineRenderCrossDotted.SetPositions(yCrossPoints);
    }

    protected void DestroyCrossDotted()
    {
        if (_lineRenderCrossDotted != null)
        {
            Destroy(_lineRenderCrossDotted.gameObject);
        }
    }

    /// <summary>
    /// Both ends start at position, so the line has no length until SetLineRendererBetweenPoints
    /// moves the end. Each call creates a new renderer and overwrites the field.
    /// </summary>
    protected virtual void CreateLineRenderer(GameObject gameobjectSource, Vector3 position)
    {
        Material matAxisFix = Resources.Load<Material>("Materials/Common/GUIOverlay");
        _lineRenderer = Utils.CreateLineRenderer(gameobjectSource.transform, matAxisFix, "LineRenderer", Color.white, LineAlignment.View);
        _lineRenderer.transform.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
        _lineRenderer.SetPositions(new List<Vector3>() { position, position }.ToArray());
    }

    /// <summary>
    /// Moves only the end point and takes the width from the subclass; does nothing before
    /// CreateLineRenderer has run.
    /// </summary>
    protected void SetLineRendererBetweenPoints(Vector3 position)
    {
        if (_lineRenderer != null)
        {
            float size = GetSizeLineRenderer(position);
            _lineRenderer.startWidth = size;
            _lineRenderer.endWidth = size;
            _lineRenderer.SetPosition(1, position);
        }
    }

    protected void DestroyLineRenderer()
    {
        if (_lineRenderer != null)
        {
            Destroy(_lineRenderer.gameObject);
        }
    }
}
