// The VR UI pointer (a singleton): a cursor shown on request at the end of a ray cast from rayTransform (the primary hand).
using UnityEngine;

public class VRGazePointer : MonoBehaviour
{
    private static VRGazePointer _instance;
    /// <summary>
    /// Falls back first to an instance found in the scene, then to a new GameObject carrying the
    /// component. The getter therefore does not return null.
    /// </summary>
    public static VRGazePointer instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<VRGazePointer>();
            }
            if (_instance == null)
            {
                _instance = new GameObject("VRGazePointer").AddComponent<VRGazePointer>();
            }
            return _instance;
        }
    }

    public Transform rayTransform;

    [SerializeField] private GameObject _cursor;
    /// <summary>
    /// _maxDistance limits the raycast. When nothing is hit within it, the cursor goes
    /// _defaultDistance along the ray: from origin (0,0,0) looking along (0,0,1), it lands at
    /// (0,0,2000).
    /// </summary>
    [SerializeField] private float _maxDistance = 100000f;
    [SerializeField] private float _defaultDistance = 2000f;

    private bool _isShown;
    public bool IsShown => _isShown;

    void Awake()
    {
        // The first instance to wake keeps the static slot. A later one does not replace it.
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public void RequestShow()
    {
        _isShown = true;
        // The cursor is updated at once instead of waiting for the next Update.
        UpdateCursor();
    }

    public void RequestHide()
    {
        _isShown = false;
        UpdateCursor();
    }

    void Update()
    {
        UpdateCursor();
    }

    // The cursor sits on what the ray hits, or at a default distance along it
    private void UpdateCursor()
    {
        if (_cursor == null)
            return;
        // The cursor is shown only when it was requested and a ray source is set. A null
        // rayTransform hides it.
        _cursor.SetActive(_isShown && rayTransform != null);
        if (!_cursor.activeSelf)
            return;

        Ray ray = new Ray(rayTransform.position, rayTransform.forward);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, _maxDistance))
        {
            _cursor.transform.position = hit.point;
            // The cursor's forward axis points into the hit surface.
            _cursor.transform.rotation = Quaternion.LookRotation(-hit.normal);
        }
        else
        {
            _cursor.transform.position = ray.origin + ray.direction * _defaultDistance;
            _cursor.transform.rotation = Quaternion.LookRotation(ray.direction);
        }
    }

    void OnDestroy()
    {
        // Clearing the slot lets the getter find or create a new pointer later.
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
