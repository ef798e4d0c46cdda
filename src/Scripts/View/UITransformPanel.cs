/*
 * Lets the user edit the local position, Euler rotation and uniform scale of the first child of
 * the "SceneObjects" object through seven text fields, with arrow buttons that step each value.
 * InitPanel finds that root, snapshots its transform for cancel, fills the fields at the end of
 * the frame and spawns a floor object sized to the model limits. UpdateTransform parses the fields
 * into the transform and raises _valueIsChanging when any text differs from it, as the arrows also
 * do. OnEndEditing and the exit path read that flag before pushing the transform to the external
 * viewer page, while editor mode saves the default state on exit regardless.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITransformPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _xPosition;
    [SerializeField]
    private TMP_InputField _yPosition;
    [SerializeField]
    private TMP_InputField _zPosition;
    [SerializeField]
    private TMP_InputField _xOrientation;
    [SerializeField]
    private TMP_InputField _yOrientation;
    [SerializeField]
    private TMP_InputField _zOrientation;
    [SerializeField]
    private TMP_InputField _scale;
    [SerializeField]
    private GameObject _floorAndFrontPrefab;
    [SerializeField]
    private GameObject PanelModifiedIcon;

    /// <summary>
    /// Single floor instance: null until InstantiateFloor runs, and destroyed again on exit.
    /// </summary>
    private GameObject _floorAndFront;
    /// <summary>
    /// The lookup in InitTransform runs only while this is null, so after the first success the
    /// same root is reused.
    /// </summary>
    private Transform _rootTransform;

    /// <summary>
    /// Snapshot taken each time the fields are refilled; OnCancelClick restores it.
    /// </summary>
    private Vector3 _initPosition;
    private Quaternion _initRotation;
    private Vector3 _initScale;
    /// <summary>
    /// False while the fields wait for the coroutine, so UpdateTransform does nothing until then
    /// and stale field text is never written into the root.
    /// </summary>
    private bool _isInit = false;
    /// <summary>
    /// The fields show only the y scale, so the sign of a negative x scale is kept here and
    /// reapplied to x on every UpdateTransform.
    /// </summary>
    private bool _isFlippedOnXAxis = false;

    /// <summary>
    /// Set to true by field edits and arrow clicks; only OnCancelClick clears it.
    /// </summary>
    private bool _valueIsChanging = false;


    /// <summary>
    /// When a root is found, the fields fill asynchronously, so _isInit stays false until the end
    /// of the frame.
    /// </summary>
    public void InitPanel()
    {
        InitTransform();
        InstantiateFloor();
    }

    private void InitTransform()
    {
        _isInit = false;
        if (_rootTransform == null)
        {
            var sceneObjects = GameObject.Find("SceneObjects");
            if (sceneObjects != null)
            {
                // Assumes SceneObjects has at least one child; GetChild(0) throws on an empty one.
                _rootTransform = sceneObjects.transform.GetChild(0).transform;
            }
        }
        if (_rootTransform != null)
        {
            SetUIWithRootTransformValues();
        }
        else
        {
            Debug.Log("HERE");
            // Without a root, UpdateTransform only logs that the root was not found.
            _isInit = true;
            UpdateTransform();
        }
    }

    // Set data in UI
    private void SetUIWithRootTransformValues()
    {
        StartCoroutine(CoroutineSetUIWithRootTransformValues());
    }

    private IEnumerator CoroutineSetUIWithRootTransformValues()
    {
        // The fields are read from the root after the frame's other updates, so changes made to it
        // earlier in the frame are the ones shown.
        yield return new WaitForEndOfFrame();

        _isFlippedOnXAxis = _rootTransform.localScale.x < 0 ? true : false;
        _initPosition = _rootTransform.localPosition;
        _initRotation = _rootTransform.localRotation;
        _initScale = _rootTransform.localScale;

        // Default ToString is the same formatting ValueInputFieldChange compares against, so an
        // untouched field matches its transform value exactly.
        _xPosition.Set(_rootTransform.localPosition.x.ToString());
        _yPosition.Set(_rootTransform.localPosition.y.ToString());
        _zPosition.Set(_rootTransform.localPosition.z.ToString());
        _xOrientation.Set(_rootTransform.localEulerAngles.x.ToString());
        _yOrientation.Set(_rootTransform.localEulerAngles.y.ToString());
        _zOrientation.Set(_rootTransform.localEulerAngles.z.ToString());
        // Only y is shown; the x sign is carried separately in _isFlippedOnXAxis.
        _scale.Set(_rootTransform.localScale.y.ToString());
        _isInit = true;
    }
    // Set position, orientation and scale
    public void UpdateTransform()
    {
        if (_isInit)
        {
            if (_rootTransform != null)
            {
                float xPos = 0;
                float yPos = 0;
                float zPos = 0;
                float rotX = 0;
                float rotY = 0;
                float rotZ = 0;
                float scale = 0;
                // The flag is raised before parsing, so text that later fails to parse still
                // counts as a change.
                ValueInputFieldChange();
                // All seven fields must parse; if any one fails, the transform is left entirely
                // unchanged.
                if (Utils.TryParseFloat(_xPosition.text, out xPos) &&
                    Utils.TryParseFloat(_yPosition.text, out yPos) &&
                    Utils.TryParseFloat(_zPosition.text, out zPos) &&
                    Utils.TryParseFloat(_xOrientation.text, out rotX) &&
                    Utils.TryParseFloat(_yOrientation.text, out rotY) &&
                    Utils.TryParseFloat(_zOrientation.text, out rotZ) &&
                    Utils.TryParseFloat(_scale.text, out scale))
                {
                    _rootTransform.localPosition = new Vector3(xPos, yPos, zPos);
                    // Unity normalises Euler angles, so a typed -10 reads back as 350.
                    _rootTransform.localEulerAngles = new Vector3(rotX, rotY, rotZ);

                    // Example: flipped with scale 2 gives (-2, 2, 2).
                    _rootTransform.localScale = new Vector3(
                        (_isFlippedOnXAxis ? -1 : 1) * scale,
                        scale,
                        scale
                    );
                }
            }
            else
            {
                Debug.Log("Root Transform not found");
            }
        }
    }

    // Detect the input field modification
    private void ValueInputFieldChange()
    {
        // Compares strings, so "1.0" typed over an x of 1 (shown "1") counts as a change, as does
        // -10 against the angle read back as 350.
        if (_xPosition.text != _rootTransform.localPosition.x.ToString() ||
            _yPosition.text != _rootTransform.localPosition.y.ToString() ||
            _zPosition.text != _rootTransform.localPosition.z.ToString() ||
            _xOrientation.text != _rootTransform.localEulerAngles.x.ToString() ||
            _yOrientation.text != _rootTransform.localEulerAngles.y.ToString() ||
            _zOrientation.text != _rootTransform.localEulerAngles.z.ToString() ||
            _scale.text != _rootTransform.localScale.y.ToString())
        {
            _valueIsChanging = true;
        }
    }

    public void OnEndEditing()
    {
        // Sends the transform's values, not the field text, with the y scale on all three axes, so
        // the x-flip sign is not part of what is sent.
        if (_valueIsChanging) 
        {
            Debug.Log("Roort"+_rootTransform);
            ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
            ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
        }
    }

    /// <summary>
    /// Steps the field by add (e.g. 5 with add -1 gives "4") and ignores text that doesn't parse.
    /// In external viewer mode it then sends _rootTransform values, not the text just written, so
    /// the root must already carry the edit for it to be included. The other position and
    /// orientation arrows follow the same pattern.
    /// </summary>
    public void OnPositionXArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_xPosition.text, out currentValue))
        {
            _xPosition.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }
    public void OnPositionYArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_yPosition.text, out currentValue))
        {
            _yPosition.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                Debug.Log("Root" + _rootTransform);
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }
    /// <summary>
    /// Same stepping as the X arrow, on the z field.
    /// </summary>
    public void OnPositionZArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_zPosition.text, out currentValue))
        {
            _zPosition.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }

    /// <summary>
    /// Angles are not wrapped here; 359 with add 1 becomes "360".
    /// </summary>
    public void OnOrientationXArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_xOrientation.text, out currentValue))
        {
            _xOrientation.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }
    public void OnOrientationYArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_yOrientation.text, out currentValue))
        {
            _yOrientation.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }
    public void OnOrientationZArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_zOrientation.text, out currentValue))
        {
            _zOrientation.text = (currentValue + add).ToString();
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }

    /// <summary>
    /// Scale uses finer steps below 1: 0.01 below 0.1, 0.1 between 0.1 and 1, and add at 1 and
    /// above.
    /// </summary>
    public void OnScaleArrow(int add)
    {
        float currentValue;
        if (Utils.TryParseFloat(_scale.text, out currentValue))
        {
            // At or below 0.01 the down arrow leaves the value as is, so scale never steps to zero
            // or below; up adds 0.01.
            if (currentValue <= 0.01f)
            {
                currentValue = add > 0 ? currentValue + 0.01f : currentValue ;
            }
            else if (currentValue < 0.1f && currentValue > 0.01f)
            {
                // Example: 0.05 goes to 0.06 or 0.04.
                currentValue = add > 0 ? currentValue + 0.01f : currentValue - 0.01f;
            }
            else if (add > 0)
            {
                // The exact 0.1 check and the under-1 branch both add 0.1, e.g. 0.3 becomes 0.4.
                if (currentValue == 0.1f)
                {
                    currentValue += 0.1f;
                }
                else if (currentValue < 1f)
                {
                    currentValue += 0.1f;
                }
                else if (currentValue == 1f)
                {
                    // At 1 or above the step is add itself, e.g. 1 with add 1 becomes 2.
                    currentValue += add;
                }
                else if (currentValue > 1f)
                {
                    currentValue += add;
                }
            }
            else
            {
                // Also reached when add is 0.
                if (currentValue == 0.1f)
                {
                    // Going down from 0.1 enters the 0.01 steps: 0.1 becomes 0.09.
                    currentValue -= 0.01f;
                }
                else if (currentValue < 1)
                {
                    currentValue -= 0.1f;
                }
                else if (currentValue == 1f)
                {
                    // 1 goes to 0.9 rather than dropping by a whole unit to 0.
                    currentValue -= 0.1f;
                }
                else if (currentValue > 1f)
                {
                    // add is negative here: 2.5 with add -1 gives 1.5, and 1.5 gives 0.5.
                    currentValue += add;
                }

            }

            // Two decimals keep small steps like 0.09 visible and hide float residue such as
            // 0.3000001.
            _scale.text = currentValue.ToString("0.00");
            if (AbstractControler.IsExternalViewerMode)
            {
                _valueIsChanging = true;
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
    }

    /// <summary>
    /// Editor mode writes the default state every time; external viewer mode writes only when a
    /// change was flagged.
    /// </summary>
    public void UpdateTransformDefaultStateModel()
    {
        if (My3DplayerManager.Instance.IsNewPlayer)
        {
            PanelModifiedIcon.SetActive(true);
        }
        if (AbstractControler.IsEditorMode)
        {
            ModelEditor.Instance.SetTransformAssemblyInDefaultState(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y);
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            if (_valueIsChanging)
            {
                ControlerExternalViewer.Instance.SetTransformAssemblyInCurrentPage(
                _rootTransform.localPosition,
                _rootTransform.localEulerAngles,
                Vector3.one * _rootTransform.localScale.y
                );
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
        }
        
    }

    public void OnExitTransformPanel()
    {
        // Fields are applied first so the saved state includes the last typed values; the floor is
        // removed before the camera is reset.
        UpdateTransform();
        UpdateTransformDefaultStateModel();
        DestroyFloor();
        if (AbstractControler.IsExternalViewerMode)
        {
            ControlerExternalViewer.Instance.ForceCurrentCameraPosition();
        }
    }

    /// <summary>
    /// The refill coroutine retakes the snapshot from the restored values, so repeated cancels land
    /// on the same state.
    /// </summary>
    public void OnCancelClick()
    {
        _rootTransform.localPosition = _initPosition;
        _rootTransform.localRotation = _initRotation;
        _rootTransform.localScale = _initScale;
        SetUIWithRootTransformValues();
        _valueIsChanging = false;
    }

    /// <summary>
    /// The refill also makes the snapshot identity, so a later cancel returns here rather than to
    /// the state at open; the change flag is left as it was.
    /// </summary>
    public void OnReinitializeClick()
    {
        _rootTransform.localPosition = Vector3.zero;
        _rootTransform.localRotation = Quaternion.identity;
        _rootTransform.localScale = Vector3.one;
        SetUIWithRootTransformValues();
    }

    private void InstantiateFloor() 
    {
        if (_floorAndFront == null) 
        {
            _floorAndFront = Instantiate(_floorAndFrontPrefab);
            // Uniform scale is the larger pan limit, e.g. Xmax 5 and Zmax 8 give 8.
            _floorAndFront.transform.localScale = 
                Vector3.one * 
                Mathf.Max(
                    AbstractControler.AbstractInstance.GetCurrentModelLimits().GetPanXmax(), 
                    AbstractControler.AbstractInstance.GetCurrentModelLimits().GetPanZmax()
                    );
        }
    }

    private void DestroyFloor() 
    {
        if (_floorAndFront != null) 
        {
            // The field isn't reset, but Unity's overloaded null check reports the destroyed
            // object as null once destruction completes, which lets InstantiateFloor create a new
            // one.
            Destroy(_floorAndFront);
        }
    }
}
