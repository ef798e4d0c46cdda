/*
 * Shows a shadow marker on the underside of the surface above this object, but only while active
 * and while the VR rig is more than half its scale below the origin. Update casts upward each
 * frame, moves the shadow to the hit and toggles its GameObject only when visibility changes.
 */
using UnityEngine;

public class TeleporterUpShadow : MonoBehaviour
{
    [SerializeField]
    private GameObject _shadow;

    [SerializeField]
    private LayerMask _layerInclude;

    private bool _isVisible;
    private bool _isActive;

    private void Start()
    {
        _shadow.SetActive(false);
    }

    public void ActiveShadow(bool active)
    {
        _isActive = active;
    }

    private void Update()
    {
        bool foundTable = false;
        RaycastHit hit;

        // The ray starts above the object by the POI's manual translate y, so nearer surfaces are
        // skipped; with a scale of 2 the rig must be below y = -1.
        if (_isActive && VRManager.Instance.transform.position.y < -0.5f * VRManager.Instance.transform.localScale.y &&
            Physics.Raycast(transform.position + Vector3.up * ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Speeds.m_manualTranslate.y, Vector3.up, out hit, 1000000f, _layerInclude))
        {
            foundTable = true;
            _shadow.transform.position = hit.point;
        }

        if (!foundTable && _isVisible)
        {
            _shadow.SetActive(false);
            _isVisible = false;
        }

        if (foundTable && !_isVisible)
        {
            _shadow.SetActive(true);
            _isVisible = true;
        }
    }
}
