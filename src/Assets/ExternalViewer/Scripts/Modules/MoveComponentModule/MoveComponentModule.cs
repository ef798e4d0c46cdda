/*
 * Lets the user move selected objects by mouse drag or by entered values, and put them back where
 * they were first seen. Each frame, Update refreshes the selection through AreObjectsSelected,
 * which records an object's position and rotation the first time it is selected; the reset methods
 * restore these records. In free-drag mode, pressing the left button raycasts to pick an object.
 * Dragging a selected object moves the whole selection by the same offset. Releasing sends each
 * selected object's position to the animation manager, and a second undragged release on the same
 * object within 0.5 s resets it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoveComponentModule : MonoBehaviour
{
    // --- Members / Serialized

    [SerializeField]
    private InputField         _translationInputField;

    [SerializeField]
    private InputField         _rotationInputField;

    // --- Members / Private

    private List<GameObject>                 _allSelectedGameObjects = new List<GameObject>();
    /// <summary>
    /// Refreshed from the controller's selection at the start of every Update.
    /// </summary>
    private List<GameObject>                 _currentSelectGameObjects = new List<GameObject>();

    /// <summary>
    /// Filled once per object and never removed, so a reset returns an object to where it was when
    /// first selected.
    /// </summary>
    private Dictionary<GameObject, Vector3>    _allSelectedGameObjectsInitPosition = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Quaternion> _allSelectedGameObjectsInitRotation = new Dictionary<GameObject, Quaternion>();

    private GameObject       _clickedGO;
    /// <summary>
    /// Object of the last undragged click; kept until the next release or until
    /// ResetDoubleClickedObject clears it after 0.5 s.
    /// </summary>
    private GameObject       _doubleClickedGO;
    private Vector3          _clickedPointPosition;
    private Vector3          _clickedObjectPosition;
    /// <summary>
    /// A drag frame whose mouse position equals this one does no work.
    /// </summary>
    private Vector3          _previousMousePosition;
    private bool             _wasDragged;
    /// <summary>
    /// Cached transform of the first selected object, refreshed by AreTranslationAndRotationSet
    /// when free drag is off.
    /// </summary>
    private Vector3          _translation;
    private Quaternion       _rotation;
    private bool             _isFreeDrag = true;
    private Callback<Transform>  _firstSelectedTransformCallback;
    
    private Coroutine        _resetDoubleClickedCoroutine;

    // --- Monobehaviours

    private void Update()
    {
        AreObjectsSelected();

        if (_isFreeDrag)
        {
            // Is3DClickable must also pass before any raycast or mouse-button handling runs.
            if (AbstractView.AbstractInstance.Is3DClickable())
            {
                RaycastHit hit;
                Ray        ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                // A press that hits nothing leaves _clickedGO null, because every release path has
                // cleared it.
                if (Input.GetMouseButtonDown(0) && Physics.Raycast(ray, out hit))
                {
                    _clickedPointPosition  = hit.point;
                    _clickedObjectPosition = hit.collider.transform.position;
                    _clickedGO             = hit.collider.gameObject;
                    _previousMousePosition = Input.mousePosition;
                }

                if (Input.GetMouseButton(0))
                {
                    // Dragging only starts when the pressed object is part of the current
                    // selection.
                    if (_clickedGO != null && AbstractControler.AbstractInstance.GetSelectionGameObjectList().Contains(_clickedGO))
                    {
                        _currentSelectGameObjects = AbstractControler.AbstractInstance.GetSelectionGameObjectList();
                        ViewExternalViewer.Instance.SetHasModificationInstantBar();

                        // The return ends this Update early; button-up handling cannot be lost,
                        // since GetMouseButton is already false on the release frame.
                        if (_previousMousePosition == Input.mousePosition)
                        {
                            return;
                        }

                        if (!_wasDragged)
                        {
                            _wasDragged = true;
                        }

                        // The clicked object's new position comes from Utils, using the recorded
                        // hit point and object position and the main camera.
                        Vector3 newPosition = Utils.GetMouseWorldPositionRegardingPlaneBasedOnPointAndCameraDirection(
                            _clickedPointPosition,
                            _clickedObjectPosition,
                            CameraManager.Instance.GetMainCameraComponentCamera());

                        Vector3 previousPosition = _clickedGO.transform.position;
                        // Other objects keep their relative layout. If the clicked object goes
                        // from (1,0,0) to (3,0,0), previousPosition - newPosition is (-2,0,0), so
                        // each other object gains (2,0,0).
                        for (int i = 0; i < _currentSelectGameObjects.Count; i++)
                        {
                            if (_currentSelectGameObjects[i] == _clickedGO)
                            {
                                _clickedGO.transform.position = newPosition;
                            }
                            else
                            {
                                _currentSelectGameObjects[i].transform.position -= (previousPosition - newPosition);
                            }
                        }

                        _previousMousePosition = Input.mousePosition;
                    }
                }

                if (Input.GetMouseButtonUp(0))
                {
                    Debug.Log("We are saving position and create new anim for object");
                    // Runs on every release, whether or not anything was dragged.
                    for (int i = 0; i < _currentSelectGameObjects.Count; i++)
                    {
                        Debug.Log("_currentSelectGameObjects[i].transform.position " + _currentSelectGameObjects[i].transform.position.ToString());
                        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayTranslateObjectAnimation(_currentSelectGameObjects[i].gameObject, _currentSelectGameObjects[i].transform.position);
                    }

                    // A release after a drag, or after missing every object, clears all click
                    // state and stops double-click detection.
                    if (_clickedGO == null || _wasDragged)
                    {
                        _clickedGO = null;
                        _doubleClickedGO = null;
                        _wasDragged    = false;
                        return;
                    }
                    else
                    {
                        // A second undragged release on the same object while the timer runs
                        // resets that object to its recorded transform.
                        if (_resetDoubleClickedCoroutine != null && _clickedGO == _doubleClickedGO)
                        {
                            ResetThisGameObjectTransform(_doubleClickedGO);
                            _clickedGO         = null;
                            _doubleClickedGO   = null;
                            if (_resetDoubleClickedCoroutine != null)
                            {
                                StopCoroutine(_resetDoubleClickedCoroutine);
                            }
                            _resetDoubleClickedCoroutine = null;
                        }
                        else
                        {
                            if (_resetDoubleClickedCoroutine != null)
                            {
                                StopCoroutine(_resetDoubleClickedCoroutine);
                            }
                            // Otherwise a new 0.5 s window opens for this object, replacing any
                            // earlier one.
                            _resetDoubleClickedCoroutine = StartCoroutine(ResetDoubleClickedObject(0.5f));
                            _doubleClickedGO             = _clickedGO;
                        }
                    }

                    _clickedGO       = null;
                    _wasDragged      = false;
                }
            }
        }
    }

    // --- Public Functions

    public void InitFirstSelectedTransformCallback(Callback<Transform> callback)
    {
        _firstSelectedTransformCallback = callback;
    }
    
    public void SetFreeDrag(bool isFreeDrag)
    {
        _isFreeDrag = isFreeDrag;
    }

    /// <summary>
    /// Places the first selected object exactly at translation and shifts the others by the same
    /// offset. Example: the first at (1,1,0) and translation (4,1,0) give diffVect (3,0,0).
    /// </summary>
    public void SetTranslation(Vector3 translation)
    {
        Vector3 diffVect = Vector3.zero;
        for (int i = 0; i < _currentSelectGameObjects.Count; i++)
        {
            if (i == 0)
            {
                diffVect = -_currentSelectGameObjects[i].transform.position + translation;
                _currentSelectGameObjects[i].transform.position = translation;
            }
            else
            {
                _currentSelectGameObjects[i].transform.position += diffVect; 
            }
        }
    }

    /// <summary>
    /// Gives every selected object the same absolute Euler angles, not a relative turn.
    /// </summary>
    public void SetRotation(Vector3 rotation)
    {
        for (int i = 0; i < _currentSelectGameObjects.Count; i++)
        {
            _currentSelectGameObjects[i].transform.eulerAngles = rotation;
        }
    }

    /// <summary>
    /// With nothing selected, every object ever recorded is reset; otherwise only the current
    /// selection is.
    /// </summary>
    public void ResetSelectedGameObjectsTransform()
    {
        if (_currentSelectGameObjects.Count == 0)
        {
            ResetAllSelectedGameObjectsTransform();
            return;
        }

        ResetCurrentSelectedGameObjectsTransform();
    }

    // --- Private Functions

    private void ResetAllSelectedGameObjectsTransform()
    {
        for (int i = 0; i < _allSelectedGameObjects.Count; i++)
        {
            _allSelectedGameObjects[i].transform.position = _allSelectedGameObjectsInitPosition[_allSelectedGameObjects[i]];
            _allSelectedGameObjects[i].transform.rotation = _allSelectedGameObjectsInitRotation[_allSelectedGameObjects[i]];
        }
    }

    private void ResetCurrentSelectedGameObjectsTransform()
    {
        for (int i = 0; i < _currentSelectGameObjects.Count; i++)
        {
            // Assumes AreObjectsSelected has already recorded each current object; the dictionary
            // indexer throws KeyNotFoundException otherwise.
            _currentSelectGameObjects[i].transform.position = _allSelectedGameObjectsInitPosition[_currentSelectGameObjects[i]];
            _currentSelectGameObjects[i].transform.rotation = _allSelectedGameObjectsInitRotation[_currentSelectGameObjects[i]];
        }
    }

    private void ResetThisGameObjectTransform(GameObject go)
    {
        // Objects never recorded are left where they are.
        if (!_allSelectedGameObjectsInitPosition.ContainsKey(go))
        {
            return;
        }

        go.transform.position = _allSelectedGameObjectsInitPosition[go];
        go.transform.rotation = _allSelectedGameObjectsInitRotation[go];
    }

    /// <summary>
    /// Copies the first selected object's position and rotation into the cache only when they
    /// differ from it.
    /// </summary>
    private void AreTranslationAndRotationSet()
    {
        if (_currentSelectGameObjects.Count == 0 ||
            (_currentSelectGameObjects[0].transform.position == _translation && _currentSelectGameObjects[0].transform.rotation == _rotation))
        {
            return;
        }

        _translation = _currentSelectGameObjects[0].transform.position;
        _rotation    = _currentSelectGameObjects[0].transform.rotation;
    }

    private void AreObjectsSelected(bool selected = true)
    {
        _currentSelectGameObjects = AbstractControler.AbstractInstance.GetSelectionGameObjectList();
        if (_currentSelectGameObjects.Count > 0)
        {
            for (int i = 0; i < _currentSelectGameObjects.Count; i++)
            {
                if (!_allSelectedGameObjects.Contains(_currentSelectGameObjects[i]))
                {
                    // The list and both dictionaries gain an entry together, so later lookups by
                    // these objects succeed.
                    _allSelectedGameObjects.Add(_currentSelectGameObjects[i]);
                    _allSelectedGameObjectsInitPosition.Add(_currentSelectGameObjects[i], _currentSelectGameObjects[i].transform.position);
                    _allSelectedGameObjectsInitRotation.Add(_currentSelectGameObjects[i], _currentSelectGameObjects[i].transform.rotation);
                }
            }
        }
        else
        {
            _currentSelectGameObjects = new List<GameObject>();
        }

        // With free drag off, the callback is called every frame with the first selected
        // transform, or null when nothing is selected. It is called without a null check, so
        // InitFirstSelectedTransformCallback must run first.
        if (!_isFreeDrag)
        {
            AreTranslationAndRotationSet();
            _firstSelectedTransformCallback(_currentSelectGameObjects.Count > 0 ? _currentSelectGameObjects[0].transform : null);
        }
    }

    /// <summary>
    /// Ends the double-click window by clearing the candidate and the coroutine handle.
    /// </summary>
    private System.Collections.IEnumerator ResetDoubleClickedObject(float timer)
    {
        yield return new WaitForSeconds(timer);
        _doubleClickedGO             = null;
        _resetDoubleClickedCoroutine = null;
    }

    // --- Public Functions

    public void StopModule()
    {
        // Unsubscribes AreObjectsSelected by passing false, then destroys only this component.
        CommonCallbacks.SubscribeObjectsAreSelected(AreObjectsSelected, false);
        Destroy(this);
    }
}
