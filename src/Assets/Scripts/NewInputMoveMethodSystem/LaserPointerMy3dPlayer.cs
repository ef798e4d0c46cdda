/*
 * Draws the laser pointer's line and records the surface it reaches. The line is either a straight
 * ray from the hand controller or a ballistic arc sampled in roughly equal steps. Init must run
 * first: it creates the point list, adds the LineRenderer and reads the start transform from the
 * controller of the given hand. ChangeCollisionMode or Collide3DObjectOnly sets the layer mask
 * that both modes raycast against. Each UpdateLaserPointer call refreshes PointHitTpZone and
 * LastHitPoint, then copies the current points into the line, so callers read those properties
 * after the update.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class LaserPointerMy3dPlayer : MonoBehaviour
{
    /// <summary>
    /// Launch velocity in this object's local space; UpdateLaserPointer turns it into world space,
    /// and its magnitude is the speed kept after the upward angle is limited.
    /// </summary>
    [SerializeField]
    private Vector3 _initialVelocity = Vector3.forward * 100f;

    [SerializeField]
    private Vector3 _acceleration = Vector3.up * -1f;

    [SerializeField]
    private int _pointCount = 10;

    [SerializeField]
    private float _pointSpacing = 0.5f;

    [SerializeField]
    private LayerMask _layerMaskIncludeThrough;

    [SerializeField]
    private LayerMask _layerMaskIncludeCollide;

    [SerializeField]
    private LayerMask _layerMaskObject3DOnly;

    [SerializeField]
    private float _LineThickness = 0.2f;

    [SerializeField]
    private Material _material;

    [SerializeField]
    private LaserPointerMode _defaultLaserMode;

    private RaycastHit _lastHitPoint;

    public bool PointHitTpZone
    {
        get { return _pointHitTpZone; }
    }

    public RaycastHit LastHitPoint
    {
        get { return _lastHitPoint; }
    }

    private bool _pointHitTpZone = false;

    /// <summary>
    /// Points last sent to the line; in Ray mode a miss leaves the previous list in place, so the
    /// line keeps showing the last hit.
    /// </summary>
    private List<Vector3> _parabolaPoints;

    private LineRenderer _lineRenderer;

    private LaserPointerMode _currentLaserMode;

    private LayerMask _currentLayerMask;
    private Transform _transformStartLaser;

    public void Init(AbstractVRController.HandType hand = AbstractVRController.HandType.PrimaryHand)
    {
        _currentLaserMode = _defaultLaserMode;
        _parabolaPoints = new List<Vector3>(_pointCount);
        _lineRenderer = gameObject.AddComponent<LineRenderer>();
        _lineRenderer.material = _material;
        _lineRenderer.widthMultiplier = _LineThickness;
        _lineRenderer.positionCount = 0;

        _transformStartLaser = VRManager.Instance.VrController.GetControllerByHandType(hand).transform;
    }

    public void ChangeLaserMode(LaserPointerMode newMode)
    {
        _currentLaserMode = newMode;
    }

    /// <summary>
    /// Any mode other than Through and Collide leaves the current mask unchanged.
    /// </summary>
    public void ChangeCollisionMode(TeleportCollisionMode collisionMode)
    {
        if (collisionMode == TeleportCollisionMode.Through)
        {
            _currentLayerMask = _layerMaskIncludeThrough;
        }

        else if (collisionMode == TeleportCollisionMode.Collide)
        {
            _currentLayerMask = _layerMaskIncludeCollide;
        }
    }

    public void Collide3DObjectOnly()
    {
        _currentLayerMask = _layerMaskObject3DOnly;
    }

    public void UpdateLaserPointer()
    {
        if (_currentLaserMode == LaserPointerMode.Parabol)
        {
            // Parabola mode starts from this object's own position and rotation, not from
            // _transformStartLaser as Ray mode does.
            Vector3 velocity = transform.TransformDirection(_initialVelocity);
            velocity = ClampInitialVelocity(velocity);
            _pointHitTpZone = CalculateParabolicCurve(transform.position, velocity);
        }
        else if (_currentLaserMode == LaserPointerMode.Ray)
        {
            RaycastHit hit;
            Vector3 originLine = _transformStartLaser.position;
            Vector3 directionLine = _transformStartLaser.TransformDirection(Vector3.forward);
            // The very large distance makes the ray effectively unbounded; LastHitPoint only
            // changes on a hit.
            _pointHitTpZone = Physics.Raycast(originLine, directionLine, out hit, 1000000000f, _currentLayerMask);
            if (_pointHitTpZone)
            {
                _lastHitPoint = hit;
                _parabolaPoints = new List<Vector3>() { originLine, hit.point };
            }
        }

        UpdateLineRenderer(_parabolaPoints);
    }

    public void UpdateLaserEndpositionOnly(Vector3 EndPosition)
    {
        UpdateLineRenderer(new List<Vector3>() { _transformStartLaser.position, EndPosition });
    }

    /// <summary>
    /// Keeps the launch direction from climbing more than 45 degrees above horizontalVelocity, the
    /// projection of velocity onto the plane normal to up. The sign test makes upward angles
    /// positive and downward ones negative: with horVelocity forward, a velocity tilted up gives a
    /// dot of -1 and stays positive, while one tilted down gives +1 and is negated, so downward
    /// arcs pass unchanged. For a 60 degree climb, Slerp with t = 45/60 = 0.75 turns the direction
    /// to 45 degrees, and the result is rescaled to the speed of _initialVelocity.
    /// </summary>
    private Vector3 ClampInitialVelocity(Vector3 velocity)
    {
        Vector3 horVelocity = Utils.ProjectVectorOntoPlane(Vector3.up, velocity);
        float velocityAngle = Vector3.Angle(horVelocity, velocity);

        if (Vector3.Dot(Vector3.Cross(Vector3.up, horVelocity), Vector3.Cross(horVelocity, velocity)) > 0f)
        {
            velocityAngle *= -1f;
        }

        if (velocityAngle > 45f)
        {
            velocity = Vector3.Slerp(horVelocity, velocity, 45f / velocityAngle);
            velocity /= velocity.magnitude;
            velocity *= _initialVelocity.magnitude;
            velocityAngle = 45f;
        }

        return velocity;
    }

    /// <summary>
    /// Walks the arc from p0 in time steps sized so each chord is about _pointSpacing long: each
    /// step is the spacing divided by the current speed, e.g. 0.5 / 100 = 0.005 s near launch. Each
    /// chord is raycast; the first hit ends the list with the hit point and returns, otherwise the
    /// end point is kept and the next chord starts there. Returns false when no chord hits within
    /// _pointCount steps, and also when a hit lands exactly at the world origin.
    /// </summary>
    private bool CalculateParabolicCurve(Vector3 p0, Vector3 v0)
    {
        _parabolaPoints.Clear();
        _parabolaPoints.Add(p0);

        Vector3 prevEndPoint = p0;
        float timeInterval = 0f;

        for (int i = 0; i < _pointCount; i++)
        {
            timeInterval += _pointSpacing / Utils.ParabolicCurveDeriv(v0, _acceleration, timeInterval).magnitude;
            Vector3 endPoint = Utils.ParabolicCurve(p0, v0, _acceleration, timeInterval);
            Vector3 hitPoint;
            if (Linecast(prevEndPoint, endPoint, out hitPoint))
            {
                _parabolaPoints.Add(hitPoint);
                return hitPoint != Vector3.zero;
            }
            else
            {
                _parabolaPoints.Add(endPoint);
                prevEndPoint = endPoint;
            }
        }

        return false;
    }

    /// <summary>
    /// Casts only as far as the segment's own length, so a hit beyond p2 is not reported; on a hit
    /// it also stores LastHitPoint.
    /// </summary>
    private bool Linecast(Vector3 p1, Vector3 p2, out Vector3 hitPoint)
    {
        RaycastHit hitInfo;

        Vector3 dir = p2 - p1;
        float dirMag = dir.magnitude;
        // The direction is normalized, and its former length becomes the cast distance.
        dir /= dirMag;

        if (Physics.Raycast(p1, dir, out hitInfo, dirMag, _currentLayerMask))
        {
            _lastHitPoint = hitInfo;
            hitPoint = hitInfo.point;
            return true;
        }

        // Zero stands for no hit here; CalculateParabolicCurve only reads hitPoint when true is
        // returned.
        hitPoint = Vector3.zero;
        return false;
    }

    public void SetColor(Color color)
    {
        _lineRenderer.startColor = color;
        _lineRenderer.endColor = color;
    }

    public void ShowHideLineRenderer(bool show)
    {
        _lineRenderer.enabled = show;
    }

    /// <summary>
    /// The line is resized to the list length first so SetPosition indexes stay in range; an empty
    /// list clears the line.
    /// </summary>
    private void UpdateLineRenderer(List<Vector3> points)
    {
        _lineRenderer.positionCount = points.Count;

        for (int i = 0; i < points.Count; i++)
        {
            _lineRenderer.SetPosition(i, points[i]);
        }
    }
}
