using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains methods and fields to manage the gizmo that is used to control the cross section plane.
/// </summary>
public class CrossSectionGizmo : MonoBehaviour
{
    [SerializeField]
    private Transform _gizmoTransform;

    [SerializeField]
    private Transform _gizmoParentTransform;

    [SerializeField]
    private Transform _semiTransparentBackgroundPlane;

    [SerializeField]
    private GameObject _arrowGameObject;

    [SerializeField]
    private GameObject _arcXGameObject;

    [SerializeField]
    private GameObject _arcYGameObject;

    [SerializeField]
    private Material _highlightMaterial;

    [SerializeField]
    private Transform _fixPointToGetNormal;

    [SerializeField]
    private GameObject _pointA;

    [SerializeField]
    private GameObject _pointB;

    private float _sizeHeightGizmoCrossSection;

    private GameObject _currentHighlightedGameObject;
    private Material _initialMaterial;

    private Callback<Vector3, Vector3> _onMouseMoveWithSelectedGameObjectCallback;

    private Vector3 _previousMousePosition;

    private Coroutine _transformCoroutine;

    /// <summary>
    /// Used to get if the gizmo has been interacted with.
    /// </summary>
    private SelectedObjects _selectedObject;

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the rest of Awake still runs after the
    /// error is logged.
    /// </summary>
    private void Awake()
    {
        //Just to be sure.
        if(_semiTransparentBackgroundPlane == null || _arcXGameObject == null || _arcYGameObject == null || _arrowGameObject == null)
        {
            Debug.LogError("One or more gameObjects of gizmo is missing");
            Destroy(gameObject);
        }

        // The arrow's material is the one every part gets back when it loses the highlight, so all
        // hoverable parts are restored to this same material.
        _initialMaterial = _arrowGameObject.GetComponent<MeshRenderer>().material;
    }

    /// <summary>
    /// Reset <see cref="_selectedObject"/> value.
    /// </summary>
    private void OnEnable()
    {
        _selectedObject = SelectedObjects.None;
    }

    /// <summary>
    /// Reset <see cref="_selectedObject"/> value.
    /// </summary>
    private void OnDisable()
    {
        _selectedObject = SelectedObjects.None;
    }

    private void Update()
    {
        // Hover, highlight and drag run only while at least one listener is subscribed.
        if (_onMouseMoveWithSelectedGameObjectCallback == null) return;

        HighlightAndMoveGizmo();
    }

    /// <summary>
    /// Highlights the selected game object and starts a coroutine responsible to move it.
    /// </summary>
    private void HighlightAndMoveGizmo()
    {
        // Picking happens only when nothing is being dragged, so the highlight stays on the
        // dragged part.
        if (_selectedObject == SelectedObjects.None)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            // Only colliders on layer 15 are hit; 1 << 15 gives the mask 32768.
            int layer = 15;
            int layerMask = 1 << layer;

            if (Physics.Raycast(ray,out RaycastHit hit,Mathf.Infinity, layerMask))
            {
                // Materials are swapped only when the hover moves to another object, not every
                // frame.
                if(_currentHighlightedGameObject != hit.collider.gameObject)
                {
                    if (_currentHighlightedGameObject != null)
                        _currentHighlightedGameObject.GetComponent<MeshRenderer>().materials = new Material[] { _initialMaterial };

                    _currentHighlightedGameObject = hit.collider.gameObject;

                    //Replaces all the materials of the new game object selected
                    _currentHighlightedGameObject.GetComponent<MeshRenderer>().materials = new Material[] { _highlightMaterial };
                }

                // A press on a hit collider that is not the arrow or an arc leaves the selection
                // at None, yet the drag coroutine still starts.
                if (Input.GetMouseButtonDown(0))
                {
                    _previousMousePosition = Input.mousePosition;
                    //Shows dragging visual that represents the behaviour of the component.
                    if (hit.collider.gameObject == _arrowGameObject)
                    {
                        _selectedObject = SelectedObjects.Arrow;
                    }
                    else if (hit.collider.gameObject == _arcXGameObject)
                    {
                        _selectedObject = SelectedObjects.ArcX;
                    }
                    else if (hit.collider.gameObject == _arcYGameObject)
                    {
                        _selectedObject = SelectedObjects.ArcY;
                    }
                    else
                    {
                        _selectedObject = SelectedObjects.None;
                    }

                    // Only one drag coroutine runs at a time; the earlier one is stopped before a
                    // new one starts.
                    if (_transformCoroutine != null)
                        StopCoroutine(_transformCoroutine);
                    _transformCoroutine = StartCoroutine(TransformSelectedCoroutine());
                }
            }
            else if (_currentHighlightedGameObject != null)
            {
                _currentHighlightedGameObject.GetComponent<MeshRenderer>().material = _initialMaterial;
                _currentHighlightedGameObject = null;
            }
        }

        // A release ends the drag even when the pointer is no longer over the gizmo.
        if(Input.GetMouseButtonUp(0))
        {
            _selectedObject = SelectedObjects.None;

            if (_transformCoroutine != null)
                StopCoroutine(_transformCoroutine);

            return;
        }
    }

    /// <summary>
    /// Sets all the parameters of the semi transparent background used to represent the cross section plane. Automatically changes parameters regarding the current model and camera position.
    /// </summary>
    /// <param name="position"> The position of the plane.</param>
    /// <param name="axis"> The normal of the plane.</param>
    /// <param name="size"> The size of the plane.</param>
    public void SetSemiTransparentBackground(Vector3 position,Vector3 axis,Vector3 size)
    {
        _gizmoTransform.position = position;
        // This rotation makes the gizmo's local down direction point along axis.
        _gizmoTransform.rotation = Quaternion.FromToRotation(Vector3.down, axis);
        //Start change plane visual regarding the distance between and intersection point with the loaded model.
        var maxDistance = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetMaxDistanceOnBoundsRegardingAxis(position, axis);

        //Units on plane Semi transparent are 10m2.
        _semiTransparentBackgroundPlane.localScale = new Vector3(maxDistance / 10f, 1, maxDistance / 10f);
        //Scales all gizmo regarding the distance.
        _gizmoParentTransform.localScale = new Vector3(maxDistance/15f, maxDistance / 15f, maxDistance / 15f);

        // Recomputed after the rescale, so the cached height matches the current positions of
        // point A and point B.
        CalculSizeHeightGizmoCrossSection();
    }

    /// <summary>
    /// Subscribes a listener to get the position of the mouse when it intersects the selected game object.
    /// </summary>
    /// <param name="callback"> The method called when <see cref="RaycastHit(Ray, out RaycastHit)"/> is true.</param>
    /// <param name="subscribe"> True to subscribe, false to unsubscribe the previous subscription.</param>
    public void SubscribeCallbackMoveMouseOnGameObjectSelected(Callback<Vector3, Vector3> callback , bool subscribe)
    {
        // Delegates combine: a callback added twice is invoked twice, and each removal takes off
        // one occurrence.
        if (subscribe)
        {
            _onMouseMoveWithSelectedGameObjectCallback += callback;
        }         
        else
        {
            _onMouseMoveWithSelectedGameObjectCallback -= callback;
        }
    }

    /// <summary>
    /// Drags the selected part until the left button is released. The pivot and the camera-facing
    /// projection plane are fixed at the start of the drag.
    /// </summary>
    private IEnumerator TransformSelectedCoroutine()
    {
        var originalPivot = _gizmoTransform.position;
        var planeNormal = (CameraManager.Instance.GetMainCameraComponentCamera().transform.position - originalPivot).normalized;
        // This axis, from the fix point to the gizmo origin, is the translation direction for the
        // arrow and the first rotation axis for the arcs.
        var axis = (_gizmoTransform.position - _fixPointToGetNormal.position).normalized;

        // Vector3.zero means "no sample yet", so the first frame only records a position. An
        // intersection exactly at the world origin is also skipped.
        var previousMousePosition = Vector3.zero;

        while (!Input.GetMouseButtonUp(0))
        {
            //Creates a plane that has for origin the intersection of the ray and the object selected to get a vector used for rotation.
            var ray = CameraManager.Instance.GetMainCameraComponentCamera().ScreenPointToRay(Input.mousePosition);
            var mousePosition = RuntimeGizmos.Geometry.LinePlaneIntersect(ray.origin, ray.direction, originalPivot, planeNormal);

            if (previousMousePosition != Vector3.zero && mousePosition != Vector3.zero)
            {
                if (_selectedObject == SelectedObjects.Arrow)
                {
                    // The mouse delta is reduced to a scalar, and the gizmo then moves only along
                    // axis.
                    var movement = RuntimeGizmos.ExtVector3.MagnitudeInDirection(mousePosition - previousMousePosition, axis, true);
                    var offset = axis * movement;
                    _gizmoTransform.position += offset;
                }
                else if(_selectedObject == SelectedObjects.ArcX || _selectedObject == SelectedObjects.ArcY)
                {
                    var angle = 0f;
                    // axis is overwritten below, so from the second frame on previousAxis is the
                    // fixed world axis. Only the first rotation uses the axis computed at drag
                    // start.
                    var previousAxis = axis;

                    if (_selectedObject == SelectedObjects.ArcX)
                    {
                        axis = new Vector3(0,0,-1);
                    }
                    else if(_selectedObject == SelectedObjects.ArcY)
                    {
                        axis = new Vector3(-1,0,0);
                    }

                    // The angle is in degrees, within -180 to 180, and its sign follows the fixed
                    // axis.
                    angle = Vector3.SignedAngle(previousMousePosition - originalPivot, mousePosition - originalPivot, axis);

                    var euler = _selectedObject switch
                    {
                        SelectedObjects.ArcX => previousAxis * angle,
                        SelectedObjects.ArcY => previousAxis * angle,
                        _ => Vector3.zero
                    };

                    // Multiplying on the right rotates in local space. For example, previousAxis
                    // (0,0,-1) and 5 degrees give Euler(0,0,-5).
                    _gizmoTransform.rotation *= Quaternion.Euler(euler);
                }
            }

            yield return null;
            // Updated after the yield, so the next frame measures against this frame's sample.
            previousMousePosition = mousePosition;

            // Listeners get the gizmo position and the unit direction from point A to point B.
            _onMouseMoveWithSelectedGameObjectCallback.Invoke(_gizmoTransform.position, (_pointB.transform.position - _pointA.transform.position).normalized);
        }
    }

    /// <summary>
    /// Method used to get the distance multiple to scale up/down the gizmo if this is orthographic/perspective.
    /// </summary>
    /// <returns> Returns the absolute distance along the camera forward axis if the camera is in perspective view otherwise returns an orthographic size multipled by 2 if the camera is orthographic, to be sure to not have gizmo at scale 0 it returns a minimum value of 0.01f</returns>
    public float GetDistanceMultiplier()
    {
        if (CameraManager.Instance.GetMainCameraComponentCamera().orthographic)
        {
            // For an orthographic camera this returns the visible height: a size of 5 gives 10.
            // The 0.01 floor keeps the scale from reaching zero.
            return Mathf.Max(0.01f, CameraManager.Instance.GetMainCameraComponentCamera().orthographicSize * 2.0f);
        }
            
        // The result is the depth of the gizmo relative to this transform along the camera forward
        // axis. Abs makes a point behind the camera count as positive.
        return Mathf.Max(0.01f, Mathf.Abs(RuntimeGizmos.ExtVector3.MagnitudeInDirection(_gizmoTransform.position - transform.position, CameraManager.Instance.GetMainCameraComponentCamera().transform.forward, true)));
    }

    /// <summary>
    /// Gets height size of cross section of gizmo between point A and B. 
    /// </summary>
    /// <returns> Height size of cross section. </returns>
    public float CalculSizeHeightGizmoCrossSection()
    {
        _sizeHeightGizmoCrossSection = Vector3.Distance(_pointA.transform.position, _pointB.transform.position);

        return _sizeHeightGizmoCrossSection;
    }

    public void ShowHideGizmoCrossSection(bool hideGizmoCrossSection)
    {
        // Passing true shows the gizmo and false hides it.
        _gizmoTransform.gameObject.SetActive(hideGizmoCrossSection);
    }
}
