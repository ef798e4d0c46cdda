/*
 * Provides a floating text panel with a line between two points, each given in the local space of
 * its own object. It is used to label rulers. Init records the attach point, makes the line follow
 * object transforms, optionally colours the line, and then runs the base initialisation. The
 * update methods move lazily created anchor children and redraw the line, then replace the text.
 * Two optional callbacks let a caller react when the line width changes or the object positions
 * are updated.
 */
using UnityEngine;
using UnityEngine.UI;

public class RulerFacingFloatingPanel : AbstractFacingFloatingPanelAndLine
{
    private Callback<float> _updateLineRendererSizeCallback;
    private bool _contentSizeFitterResized;
    private Callback _updateObjectsPositionCallback;

    public void Init(GameObject linkedGameObject, 
        Vector3 startLinePosition, 
        Vector3 endLinePosition, 
        string TextMessage, 
        AttachPanelPoint attachPoint = AttachPanelPoint.LeftRightMiddle)
    {
        // Single-object form: both ends are measured on the same object.
        Init(linkedGameObject, startLinePosition, linkedGameObject, endLinePosition, TextMessage, attachPoint);
    }

    public void Init(GameObject linkedGameObject, 
        Vector3 startLinePosition, 
        GameObject secondGameObjectLinked, 
        Vector3 endLinePosition, 
        string TextMessage, 
        AttachPanelPoint attachPoint,
        Color? color = null)
    {
        _attachpoint = attachPoint;
        _moveLineLocalWithObjectTransform = true;
        // Without a colour the line keeps its current colours.
        if (color != null)
        {
            _lineRenderer.startColor = color.Value;
            _lineRenderer.endColor = color.Value;
        }

        base.Init(linkedGameObject, startLinePosition, secondGameObjectLinked, endLinePosition, TextMessage, false, null);
    }

    public void UpdateWithNewPositions(Vector3 startLinePosition, Vector3 endLinePosition, string textMessage)
    {
        // Ignored until the base initialisation has run.
        if (_isInit)
        {
            UpdatePositionAndLineRenderer(_firstObject, startLinePosition, _secondObject, endLinePosition);
            SetTextMessage(textMessage, false);
        }
    }

    public void UpdateWithNewSecondPosition(Vector3 endLinePosition, string textMessage)
    {
        if (_isInit)
        {
            UpdatePositionAndLineRenderer(_firstObject, endLinePosition, _secondObject, endLinePosition);
            SetTextMessage(textMessage, false);
        }
    }

    protected void UpdatePositionAndLineRenderer(
        GameObject linkedGameObject, 
        Vector3 startLinePosition, 
        GameObject secondLinkedGameObject, 
        Vector3 endLinePosition)
    {
        // Anchor children are created the first time and only moved afterwards.
        if (_childStartPositionTransform == null)
        {
            _childStartPositionTransform = CreateGameObjectAtLocalPositionWithName("StartLineTemp", startLinePosition, linkedGameObject.transform);
        }
        else
        {
            _childStartPositionTransform.localPosition = startLinePosition;
        }
        if (_childEndPositionTransform == null)
        {
            _childEndPositionTransform = CreateGameObjectAtLocalPositionWithName("EndLineTemp", endLinePosition, secondLinkedGameObject.transform);
        }
        else
        {
            _childEndPositionTransform.localPosition = endLinePosition;
        }
        // The panel sits at the start anchor's world position.
        transform.position = _childStartPositionTransform.position;
        // The line starts at the panel and ends at the world end point minus the panel position,
        // e.g. panel (1,0,0) and end (3,0,0) give (2,0,0).
        _lineRenderer.SetPositions(new Vector3[] { Vector3.zero, secondLinkedGameObject.transform.TransformPoint(endLinePosition) - transform.position });
    }

    protected override void SetSizeCanvas(float customSize = 0)
    {
        base.SetSizeCanvas(customSize);

        //As text has been updated, need to resize it one time
        if (!_contentSizeFitterResized)
        {
            ContentSizeFitter contentSizeFitter = _imageBackground.GetComponent<ContentSizeFitter>();
            if (contentSizeFitter != null)
            {
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _contentSizeFitterResized = true;
        }
    }

    /// <summary>
    /// Replaces any earlier callback; null removes it.
    /// </summary>
    public void SubscribeObjectsPositionsUpdatedCallback(Callback updateObjectsPositionCallback = null)
    {
        _updateObjectsPositionCallback = updateObjectsPositionCallback;
    }

    protected override void ObjectsPositionsHaveBeenUpdated()
    {
        base.ObjectsPositionsHaveBeenUpdated();
        // Base handling runs before the subscriber is told.
        if (_updateObjectsPositionCallback != null)
        {
            _updateObjectsPositionCallback();
        }
    }

    public void SubscribeUpdateWidthCallback(Callback<float> updateLineRendererSizeCallback = null)
    {
        _updateLineRendererSizeCallback = updateLineRendererSizeCallback;
    }

    protected override void UpdateWidthLineRenderer(float size)
    {
        base.UpdateWidthLineRenderer(size);
        // The subscriber receives the same size the base just applied.
        if (_updateLineRendererSizeCallback != null)
        {
            _updateLineRendererSizeCallback(size);
        }
    }

    protected override void InitVR()
    {
        base.InitVR();
    }
}
