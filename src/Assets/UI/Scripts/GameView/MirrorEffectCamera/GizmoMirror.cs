/*
 * Each frame, a small gizmo rig is kept in step with the main view. The gizmo camera copies the
 * main camera's rotation, and the 3D gizmo is moved onto a world anchor point. Three axis label
 * rects are each placed on their own anchor transform and turned to face the same way as the gizmo
 * camera. Each label is then shown only while its distance to the gizmo camera lies strictly
 * between the minimum and maximum bounds. Because of this order, the labels are positioned and
 * turned for the current rotation before their distances are measured.
 */
using UnityEngine;

/// <summary>
/// Manage position and display Gyzmo
/// </summary>
public class GizmoMirror : MonoBehaviour
{
    #region inpsector variables
    [SerializeField]
    private Transform _gizmoCameraTransform;
    [SerializeField]
    private Transform _gizmoCameraWorldPointForGizmo3DTransform;
    [SerializeField]
    private Transform _gizmo3DTransform;
    [SerializeField]
    private RectTransform _canvasXAxisRectTransform;
    [SerializeField]
    private RectTransform _canvasYAxisRectTransform;
    [SerializeField]
    private RectTransform _canvasZAxisRectTransform;

    [SerializeField]
    private Transform _canvasXAxisPositionTransform;
    [SerializeField]
    private Transform _canvasYAxisPositionTransform;
    [SerializeField]
    private Transform _canvasZAxisPositionTransform;
    [SerializeField]
    private Camera _gizmoCamera;
    /// <summary>
    /// Exclusive bounds for label visibility. A label exactly at either value is hidden.
    /// </summary>
    [SerializeField]
    private float _minDistanceToCamera = 28.5f;
    [SerializeField]
    private float _maxDistanceToCamera = 31.2f;
    #endregion

    #region mono
    private void Update()
    {
        // The rotation comes from CameraManager on every frame, so the gizmo turns with the main
        // camera. Nothing here smooths or limits it.
        _gizmoCameraTransform.rotation = CameraManager.Instance.GetCamRotationQuaternion();
        _gizmo3DTransform.position = _gizmoCameraWorldPointForGizmo3DTransform.position;


        _canvasXAxisRectTransform.position = _canvasXAxisPositionTransform.position;
        _canvasYAxisRectTransform.position = _canvasYAxisPositionTransform.position;
        _canvasZAxisRectTransform.position = _canvasZAxisPositionTransform.position;

        // The label looks at a point one unit along the gizmo camera's forward, using that
        // camera's up. The label then takes the camera's orientation rather than pointing at the
        // camera.
        _canvasXAxisRectTransform.LookAt(_canvasXAxisRectTransform.position + (_gizmoCameraTransform.rotation * Vector3.forward),
                                            _gizmoCameraTransform.rotation * Vector3.up);

        _canvasYAxisRectTransform.LookAt(_canvasYAxisRectTransform.position + (_gizmoCameraTransform.rotation * Vector3.forward),
                                            _gizmoCameraTransform.rotation * Vector3.up);

        _canvasZAxisRectTransform.LookAt(_canvasZAxisRectTransform.position + (_gizmoCameraTransform.rotation * Vector3.forward),
                                            _gizmoCameraTransform.rotation * Vector3.up);

        // Distances are measured to _gizmoCamera's transform, after the labels have moved this
        // frame.
        float distanceX = Vector3.Distance(_canvasXAxisRectTransform.position, _gizmoCamera.transform.position);
        float distanceY = Vector3.Distance(_canvasYAxisRectTransform.position, _gizmoCamera.transform.position);
        float distanceZ = Vector3.Distance(_canvasZAxisRectTransform.position, _gizmoCamera.transform.position);

        // With the defaults 28.5 and 31.2, a label 30 units away is active, and one 28.5 or 32
        // units away is deactivated.
        _canvasXAxisRectTransform.gameObject.SetActive(distanceX < _maxDistanceToCamera && distanceX > _minDistanceToCamera);
        _canvasYAxisRectTransform.gameObject.SetActive(distanceY < _maxDistanceToCamera && distanceY > _minDistanceToCamera);
        _canvasZAxisRectTransform.gameObject.SetActive(distanceZ < _maxDistanceToCamera && distanceZ > _minDistanceToCamera);
    }
    #endregion
}
