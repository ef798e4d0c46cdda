/*
 * Each frame, moves this object under the camera on the floor plane, copying only the camera's
 * horizontal position and yaw.
 */
using UnityEngine;

public class BaseViveUpdaterVR : MonoBehaviour
{
    [SerializeField] private GameObject _cameraVive;
    private void Update()
    {
        transform.position = new Vector3(_cameraVive.transform.position.x, 0, _cameraVive.transform.position.z);
        transform.eulerAngles = new Vector3(0, _cameraVive.transform.rotation.eulerAngles.y, 0);
    }
}
