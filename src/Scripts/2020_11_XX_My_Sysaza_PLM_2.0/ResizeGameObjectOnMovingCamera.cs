// Keeps a marker (the vertex sphere of the edge highlight) at a constant size on screen: its world size follows its distance to the main camera.
using UnityEngine;

public class ResizeGameObjectOnMovingCamera : MonoBehaviour
{
    private float _screenPercentage = 1f;

    public void ChangeScreenPercentage(float percentage)
    {
        _screenPercentage = percentage;
        Resize();
    }

    private void LateUpdate()
    {
        Resize();
    }

    private void Resize()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        float distance = Vector3.Distance(cam.transform.position, transform.position) / 2000f;
        float worldSize = ((Screen.height + Screen.width) / 2f / 100f) * _screenPercentage * distance;
        Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
        transform.localScale = new Vector3(
            parentScale.x != 0f ? worldSize / parentScale.x : worldSize,
            parentScale.y != 0f ? worldSize / parentScale.y : worldSize,
            parentScale.z != 0f ? worldSize / parentScale.z : worldSize);
    }
}
