/*
 * Drives a two-click annotation. The first click picks a point on a raycast-hit object, and the
 * second fixes an end point at that point's depth from the camera. The subscribed callback then
 * receives the object and both points in the object's local space. Update acts on the state held
 * by the two selecting flags: SetFirstPoint moves it from first-point to second-point selection,
 * and SetSecondPoint moves it to idle. StartNewAnnotation must be called to begin. The callback
 * should be subscribed beforehand, because EndAnnotation drops it after one use.
 */
using UnityEngine;

public class AnnotationModule : AbstractLineSelectionModule
{
    /// <summary>
    /// These two flags form the state: both false is idle, the first true picks the start, the
    /// second true picks the end. StartNewAnnotation and the Set methods keep at most one of them
    /// true.
    /// </summary>
    private bool _isSelectingFirstPoint = false;
    private bool _isSelectingSecondPoint = false;

    private GameObject _goLinked = null;
    /// <summary>
    /// Start and end are stored in _goLinked's local space, so they stay attached to that object if
    /// it later moves.
    /// </summary>
    private Vector3 _lineStartPoint = Vector3.zero;
    private Vector3 _lineEndPoint = Vector3.zero;

    public bool IsActive
    {
        get { return this._isSelectingFirstPoint || this._isSelectingSecondPoint; }
    }

    public void StartNewAnnotation()
    {
        this._isSelectingFirstPoint = true;
        this._isSelectingSecondPoint = false;
    }

    public void StopCurrentAnnotation()
    {
        // The callback is cleared here, so a cancelled annotation never reports a result.
        this._endCallback = null;
        this._isSelectingFirstPoint = false;
        this._isSelectingSecondPoint = false;
        this.DestroyLineRenderer();
        this.DestroyCrossDotted();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
    }

    private Callback<GameObject, Vector3, Vector3> _endCallback = null;
    public void SubscribeEndCallback(Callback<GameObject, Vector3, Vector3> callback)
    {
        this._endCallback = callback;
    }

    private void Update()
    {
        if (this._isSelectingFirstPoint || this._isSelectingSecondPoint)
        {
            // No picking happens while the cursor is over any UI window.
            if (!(ViewExternalViewer.Instance.IsInsideAnyWindow()))
            {
                if (_isSelectingFirstPoint)
                {
                    RaycastHit hit;
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1_000_000f, Camera.main.cullingMask))
                    {
                        // Only when EdgeOnMouseOver returns false are the hit point and its
                        // rounded normal stored as a Line edge parameter; the cross drawn below
                        // reads that parameter back.
                        if (!AbstractControler.AbstractInstance.EdgeOnMouseOver(hit.collider.gameObject, true))
                        {
                            AbstractControler.AbstractInstance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point,
                            Utils.RoundVector3(hit.normal), EntityType.Line);
                        }
                        if (Input.GetMouseButtonUp(0))
                        {
                            this.SetFirstPoint(hit);
                            this.DestroyCrossDotted();
                        }
                        else
                        {
                            this.CreateTemporyDynamicCrossDotted(hit.collider.gameObject, base.GetEdgeEntityParameter().position, base.GetEdgeEntityParameter().orientation);
                        }
                    }
                }
                else if (_isSelectingSecondPoint)
                {
                    // The free end's depth is the start point's current world distance from the
                    // camera, so the rubber-band line stays near the start point's distance while
                    // the mouse moves.
                    float distance = Vector3.Distance(this._goLinked.transform.TransformPoint(this._lineStartPoint), Camera.main.transform.position);
                    Vector3 pointToReach = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance));

                    this.SetLineRendererBetweenPoints(pointToReach);

                    if (Input.GetMouseButtonUp(0))
                    {
                        this.SetSecondPoint(pointToReach);
                    }
                }
            }
        }
    }

    private void SetFirstPoint(RaycastHit hit)
    {
        this._isSelectingFirstPoint = false;
        this._isSelectingSecondPoint = true;
        this._goLinked = hit.collider.gameObject;

        this._lineStartPoint = this._goLinked.transform.InverseTransformPoint(hit.point);
        this.CreateLineRenderer(hit.collider.gameObject, hit.point);
    }

    private void SetSecondPoint(Vector3 worldPosition)
    {
        this._isSelectingSecondPoint = false;
        this._lineEndPoint = this._goLinked.transform.InverseTransformPoint(worldPosition);
        this.DestroyLineRenderer();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();

        // The callback fires only after the temporary line and the edge highlight have been
        // removed.
        this.EndAnnotation();
    }

    private void EndAnnotation()
    {
        if (this._endCallback != null)
        {
            this._endCallback(this._goLinked, this._lineStartPoint, this._lineEndPoint);
            // The callback fires once and is then dropped, so each annotation needs a new
            // subscription.
            this._endCallback = null;
        }
    }

    protected override float GetSizeLineRenderer(Vector3 position)
    {
        // Width grows with camera distance so the line keeps a similar on-screen size; for
        // example, a distance of 300 gives 300 / 600 = 0.5.
        return Utils.GetDistanceFromCamera(position) / 600f;
    }

    protected override float GetSizeCrossDotted()
    {
        // Uses the same scaling with a smaller divisor, so at equal distance the cross is three
        // times the line width; a distance of 300 gives 1.5.
        return Utils.GetDistanceFromCamera(base.GetEdgeEntityParameter().position) / 200f;
    }
}
