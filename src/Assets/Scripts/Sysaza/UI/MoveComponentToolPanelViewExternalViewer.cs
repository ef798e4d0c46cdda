/*
 * Lets the user move the first selected component, either by free dragging or through a gizmo with
 * typed translation and rotation values. When enabled, it puts ViewExternalViewer into transform
 * mode and registers FirstSelectedTransformCallback with the MoveComponentModule. The six input
 * fields are filled by that callback and by Update, which refreshes them whenever the tracked
 * transform's position or rotation differs from the last snapshot. Field edits flow the other way:
 * each parsed value is converted from the chosen unit and sent through SetTranslation or
 * SetRotation, with the other two axes kept from the current transform. Unit choices are stored on
 * My3DplayerManager.Instance, and each unit list is built once per component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class MoveComponentToolPanelViewExternalViewer : MonoBehaviour
{
    #region Serialize Fields
    [SerializeField] private Toggle _globalToggle;
    [SerializeField] private Toggle _localToggle;

    [Header("Tabs")]
    [SerializeField] private Toggle _freeGrabTab;
    [SerializeField] private Toggle _trihedronTab;

    [Header("Translation")]
    [SerializeField] private GenericListView _translationGenericListView;
    [SerializeField] private TMP_InputField _translationX;
    [SerializeField] private TMP_InputField _translationY;
    [SerializeField] private TMP_InputField _translationZ;

    [Header("Rotation")]
    [SerializeField] private GenericListView _rotationGenericListView;
    [SerializeField] private TMP_InputField _rotationX;
    [SerializeField] private TMP_InputField _rotationY;
    [SerializeField] private TMP_InputField _rotationZ;
    [SerializeField] private GameObject _trihedronParametersContainer;

    #endregion Serialize Fields End

    #region Private Fields
    private bool _isFreeGrab;

    /// <summary>
    /// The transform reported by the move module as the first selection. Null means nothing is
    /// selected, which makes the input handlers return early and the fields blank.
    /// </summary>
    private Transform _currentFirstSelectedTransform;
    /// <summary>
    /// Position and rotation last written to the fields. Update compares against this snapshot so
    /// the fields are rewritten only after the transform actually changes.
    /// </summary>
    private System.Tuple<Vector3, Quaternion> _previousTransformValues;

    private MoveComponentModule _moveComponentModule;

    /// <summary>
    /// Each flag is set once its list is built, because OnEnable runs every time the panel is shown
    /// and would otherwise build the list again.
    /// </summary>
    private bool _translationUnitListInitialized = false;
    private bool _rotationUnitListInitialized = false;

    #endregion Private Fields End

    #region Unity Functions
    private void OnEnable()
    {
        // Transform mode is entered first, then the local or global choice currently shown by the
        // toggle is applied.
        ViewExternalViewer.Instance.SwitchToTransformMode();
        ViewExternalViewer.Instance.SwitchGlobalLocalTransform(_localToggle.isOn);

        InitTranslationList();
        InitRotationList();
        // Every enable starts on the free-grab tab with the gizmo parameters hidden.
        // ForceChangeColor refreshes the tab's colour to match its new isOn.
        _trihedronParametersContainer.SetActive(false);
        _isFreeGrab = true;
        _freeGrabTab.isOn = true;
        _freeGrabTab.GetComponent<ToggleColorChanger>().ForceChangeColor();

        // The module is fetched again on each enable and the callback is registered with it. This
        // is how _currentFirstSelectedTransform gets set.
        _moveComponentModule = ControlerExternalViewer.Instance.GetMoveComponentModule();
        _moveComponentModule.InitFirstSelectedTransformCallback(FirstSelectedTransformCallback);
    }

    private void OnDisable()
    {
        // The null-conditional call skips stopping when no view instance exists. The transform is
        // reset only when no user is logged in, so a logged-in user keeps the moved pose.
        ViewExternalViewer.Instance?.StopTransformMode();
        Debug.Log("We are not resetting the current instant");
        if(!GlobalModelManager.Instance.IsUserLog())
        {
            ResetTransform();
        }
    }

    private void Update()
    {
        // Polled every frame, and there is nothing to show without a selection.
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        // For example, dragging changes the position, so it differs from the snapshot: the fields
        // are rewritten and the snapshot updated. On the next frame the values match and nothing
        // is rewritten.
        if(_previousTransformValues != null && (_currentFirstSelectedTransform.position != _previousTransformValues.Item1 || _currentFirstSelectedTransform.rotation != _previousTransformValues.Item2))
        {
            SetInputFieldsValues();
        }
    }
    #endregion Unity Functions

    #region Private Functions
    private void SetInputFieldsValues()
    {
        // Positions are divided by this factor for display. The OnTranslation handlers multiply by
        // it, so typed and displayed values share one unit.
        float factorToConvertUnit = AbstractControler.AbstractInstance.GetFactorCurrentUnitTranslation();

        // RotationUnit value 0 shows Unity's degree euler angles unchanged. Any other value
        // converts them with Deg2Rad, so 90 becomes about 1.5708.
        float factorForAngleMeasure = (int)My3DplayerManager.Instance.RotationUnit == 0 ? 1 : Mathf.Deg2Rad;

        // With no selection, each field gets an empty string.
        _translationX.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.position.x / factorToConvertUnit).ToString() : "" ;
        _translationY.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.position.y / factorToConvertUnit).ToString() : "";
        _translationZ.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.position.z / factorToConvertUnit).ToString() : "";

        _rotationX.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.eulerAngles.x * factorForAngleMeasure).ToString() : "";
        _rotationY.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.eulerAngles.y * factorForAngleMeasure).ToString() : "";
        _rotationZ.text = (_currentFirstSelectedTransform != null) ? (_currentFirstSelectedTransform.eulerAngles.z * factorForAngleMeasure).ToString() : "";

        if(_currentFirstSelectedTransform != null)
        {
            // The snapshot is taken after writing, so Update sees no difference until the
            // transform moves again.
            _previousTransformValues = new System.Tuple<Vector3, Quaternion>(_currentFirstSelectedTransform.position, _currentFirstSelectedTransform.rotation);
        }
    }
    private void InitTranslationList()
    {
        if(_translationUnitListInitialized)
        {
            return;
        }

        // none is skipped but still counted, so the stored index equals the value cast back to
        // MeasureUnit, as long as the values run 0, 1, 2 in order. The local index copy gives each
        // lambda its own value.
        int cpt = 0;

        foreach (MeasureUnit measureUnit in System.Enum.GetValues(typeof(MeasureUnit)))
        {
            if (measureUnit == MeasureUnit.none)
            {
                cpt++;
                continue;
            }
            int index = cpt;
            _translationGenericListView.AddButtonWithLocalizationIdToList($"INTERNALM3PSYSAZA_{measureUnit.ToString()}", () =>
            {
                OnClickOnTranslationUnit(index);
            });
            cpt++;
        }
        _translationGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.TranslationUnit.ToString());
        _translationUnitListInitialized = true;
    }

    private void InitRotationList()
    {
        if(_rotationUnitListInitialized)
        {
            return;
        }
        int cpt = 0;
        // The position index is later cast to AngleUnit in OnClickOnRotationUnit.
        foreach (MeasureUnit measure in System.Enum.GetValues(typeof(AngleUnit)))
        {
            AngleUnit angleUnit = (AngleUnit)measure;
            int index = cpt;
            _rotationGenericListView.AddButtonWithLocalizationIdToList($"INTERNALM3PSYSAZA_{angleUnit.ToString()}", () =>
            {
                OnClickOnRotationUnit(index);
            });
            cpt++;
        }
        _rotationGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.RotationUnit.ToString());
        _rotationUnitListInitialized = true;
    }
    #endregion Private Functions

    #region Public Functions
    public void OnUpdateToggleAxisGlobalLocalTransform()
    {
        // Passes true for local axes and false for global axes.
        ViewExternalViewer.Instance.SwitchGlobalLocalTransform(_localToggle.isOn);
    }

    public void ResetTransform()
    {
        // Puts the axis toggles back to global, then resets the assembly's transforms and removes
        // every transform setter on the current page.
        _globalToggle.Set(true, false);
        _localToggle.Set(false, false);
        ControlerExternalViewer.Instance.ResetTransformAssembly();
        ControlerExternalViewer.Instance.RemoveAllTransformSettersInCurrentPage();
    }
    public void OnClickReset()
    {
        // A user-triggered reset also marks the instant bar as modified, which a plain
        // ResetTransform does not.
        ResetTransform();
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }

    #region Tabs
    public void OnClickFreeGrab()
    {
        // Turns the gizmo off and free drag on, and the null-conditional call skips the module
        // when none is returned. The selected tab is made non-interactable so it cannot be clicked
        // off, while the other tab becomes clickable.
        ViewExternalViewer.Instance.DisableGizmoMode();
        ControlerExternalViewer.Instance.GetMoveComponentModule()?.SetFreeDrag(true);
        _trihedronParametersContainer.SetActive(false);
        _isFreeGrab = true;
        _freeGrabTab.isOn = true;
        _trihedronTab.isOn = false;

        _freeGrabTab.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _trihedronTab.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _freeGrabTab.interactable = false;
        _trihedronTab.interactable = true;
    }

    public void OnClickTrihedron()
    {
        // Mirror of OnClickFreeGrab: gizmo on, free drag off and the parameter fields shown.
        ViewExternalViewer.Instance.EnableGizmoMode();
        ControlerExternalViewer.Instance.GetMoveComponentModule()?.SetFreeDrag(false);
        _trihedronParametersContainer.SetActive(true);
        _isFreeGrab = false;
        _freeGrabTab.isOn = false;
        _trihedronTab.isOn = true;

        _freeGrabTab.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _trihedronTab.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _freeGrabTab.interactable = true;
        _trihedronTab.interactable = false;

    }
    #endregion Tabs

    #region Translation Rotation
    private void OnClickOnTranslationUnit(int index)
    {
        My3DplayerManager.Instance.TranslationUnit = (MeasureUnit)index;
        _translationGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.TranslationUnit.ToString());
    }

    private void OnClickOnRotationUnit(int index)
    {
        // The fields show the new angle unit from the next SetInputFieldsValues call, since that
        // method reads RotationUnit.
        My3DplayerManager.Instance.RotationUnit = (AngleUnit)index;
        _rotationGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.RotationUnit.ToString());
    }

    public void OnTranslationXValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        // An emptied field is written back as 0 so there is text to parse. Text that float.Parse
        // cannot read throws, and nothing is sent.
        if(string.IsNullOrEmpty(_translationX.text))
        {
            _translationX.text = "0";
        }

        // Only X comes from the field, multiplied by the same factor SetInputFieldsValues divides
        // by. Y and Z keep the transform's current world position.
        _moveComponentModule.SetTranslation(new Vector3(float.Parse(_translationX.text) * AbstractControler.AbstractInstance.GetFactorCurrentUnitTranslation(), _currentFirstSelectedTransform.position.y, _currentFirstSelectedTransform.position.z));

    }
    public void OnTranslationYValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(_translationY.text))
        {
            _translationY.text = "0";
        }

        // Same as the X handler, with only Y taken from its field.
        _moveComponentModule.SetTranslation(new Vector3(_currentFirstSelectedTransform.position.x ,float.Parse(_translationY.text) * AbstractControler.AbstractInstance.GetFactorCurrentUnitTranslation(), _currentFirstSelectedTransform.position.z));

    }
    public void OnTranslationZValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(_translationZ.text))
        {
            _translationZ.text = "0";
        }

        _moveComponentModule.SetTranslation(new Vector3(_currentFirstSelectedTransform.position.x, _currentFirstSelectedTransform.position.y, float.Parse(_translationZ.text) * AbstractControler.AbstractInstance.GetFactorCurrentUnitTranslation()));

    }
    public void OnRotationXValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(_rotationX.text))
        {
            _rotationX.text = "0";
        }

        // 57.2957764 is degrees per radian, the inverse of the Deg2Rad used for display, so 1.5708
        // typed in radians becomes about 90 degrees. Unit value 0 passes degrees through
        // unchanged.
        float factorForAngleMeasure = (int)My3DplayerManager.Instance.RotationUnit == 0 ? 1 : 57.2957764f;

        // Only the X euler angle comes from the field, and Y and Z are the transform's current
        // euler angles.
        _moveComponentModule.SetRotation(new Vector3(float.Parse(_rotationX.text) * factorForAngleMeasure, _currentFirstSelectedTransform.eulerAngles.y, _currentFirstSelectedTransform.eulerAngles.z));

    }
    public void OnRotationYValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(_rotationY.text))
        {
            _rotationY.text = "0";
        }

        // Same conversion as the X rotation handler, applied to Y only.
        float factorForAngleMeasure = (int)My3DplayerManager.Instance.RotationUnit == 0 ? 1 : 57.2957764f;

        _moveComponentModule.SetRotation(new Vector3(_currentFirstSelectedTransform.eulerAngles.x, float.Parse(_rotationY.text) * factorForAngleMeasure, _currentFirstSelectedTransform.eulerAngles.z));

    }
    public void OnRotationZValueChanged()
    {
        if(_currentFirstSelectedTransform == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(_rotationZ.text))
        {
            _rotationZ.text = "0";
        }

        float factorForAngleMeasure = (int)My3DplayerManager.Instance.RotationUnit == 0 ? 1 : 57.2957764f;

        _moveComponentModule.SetRotation(new Vector3(_currentFirstSelectedTransform.eulerAngles.x, _currentFirstSelectedTransform.eulerAngles.y, float.Parse(_rotationZ.text) * factorForAngleMeasure));
    }
    #endregion Translation Rotation
    #endregion Public Functions
    
    #region Callbacks
    private void FirstSelectedTransformCallback(Transform transform)
    {
        // The new selection is stored even when it is null. A snapshot is taken only for a real
        // transform, and SetInputFieldsValues then fills the fields, or blanks them for null.
        _currentFirstSelectedTransform = transform;

        if(transform != null)
        {
            _previousTransformValues = new System.Tuple<Vector3, Quaternion>(transform.position, transform.rotation);
        }

        SetInputFieldsValues();
    }
    #endregion Callbacks    
}
