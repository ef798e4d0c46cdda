// The POI zone in VR: a marker on the floor of the VREnvironment under the current POI's camera, facing its target; its transform is where the avatar teleports to see the step.
using UnityEngine;

public class VRZonePoi : MonoBehaviour
{
    private Transform _environment;
    private bool _isAvatarOnZone;

    // The zone is hit by the teleport laser on its own layer
    public void InitZonePoi(Vector3 scale, Transform environment)
    {
        _environment = environment;
        transform.localScale = scale;
        gameObject.layer = LayerMask.NameToLayer("VRZonePoi");
        if (GetComponent<Collider>() == null)
        {
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 0.01f, 1f);
            box.center = new Vector3(0f, 0.005f, 0f);
        }
    }

    public void UpdateYPosition()
    {
        if (_environment == null)
            return;
        transform.position = new Vector3(transform.position.x, _environment.position.y, transform.position.z);
    }

    // Under the camera of the current POI (as CameraManager places it), turned towards the camera's target
    public void UpdatePositionWithCamera()
    {
        Vector3 eye;
        Vector3 target;
        if (!GetCurrentPOICamera(out eye, out target))
        {
            eye = VRManager.Instance.GetGlobalPosition(VRManager.TPZone.Left);
            target = VRManager.Instance.GetGlobalPosition(VRManager.TPZone.Center);
        }

        transform.position = new Vector3(eye.x, _environment != null ? _environment.position.y : eye.y, eye.z);

        Vector3 direction = target - eye;
        direction.y = 0f;
        float yaw = direction.sqrMagnitude > 0f ? Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg : 0f;
        transform.eulerAngles = new Vector3(0f, yaw, 0f);
    }

    // The marker hides while the avatar stands on it
    public void UpdateWhenTeleport(bool teleportOnPoiZone)
    {
        _isAvatarOnZone = teleportOnPoiZone;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = !_isAvatarOnZone;
        }
    }

    private bool GetCurrentPOICamera(out Vector3 eye, out Vector3 target)
    {
        eye = target = Vector3.zero;
        if (ModelPreview.Instance.Scene == null || ModelPreview.Instance.Scene.CurrentPOI == null)
            return false;
        ModelSceneCamera camera = ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel;
        // a step without a camera of its own keeps the default state's view (CameraManager.SetModelSceneCamera)
        if (camera == null || camera.m_cameraPositions == null || camera.m_cameraPositions.Count == 0)
            camera = ModelPreview.Instance.Scene.m_defaultStateModel.m_sceneCameraModel;
        if (camera == null || camera.m_cameraPositions == null || camera.m_cameraPositions.Count == 0)
            return false;

        int index = Mathf.Clamp(ModelSceneCamera.m_cameraPositionIndex, 0, camera.m_cameraPositions.Count - 1);
        ModelSceneCameraPosition position = camera.m_cameraPositions[index];
        target = position.m_targetPosition;
        if (!string.IsNullOrEmpty(position.m_targetObjectName))
        {
            GameObject attached = GameObject.Find("SceneObjects/" + position.m_targetObjectName);
            if (attached != null)
            {
                target = attached.transform.position + position.m_targetPosition;
            }
        }

        // direct: the camera's world position; polaire: the target's rotation and the zoom along its local z
        eye = camera.TransitionTypeValue == ModelSceneCamera.TransitionType.direct
            ? position.m_cameraPosition
            : target + Quaternion.Euler(position.m_cameraPosition) * new Vector3(0f, 0f, position.m_cameraZoom);
        return true;
    }
}
