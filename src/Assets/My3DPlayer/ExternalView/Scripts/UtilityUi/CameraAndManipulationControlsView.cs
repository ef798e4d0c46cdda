/*
 * A settings panel for camera control type, zoom options and speeds. The chosen values are held in
 * private fields that are filled from My3DplayerManager in external viewer mode and changed by the
 * UI event handlers. SetAllFieldValue copies the fields into the widgets, and
 * ApplyCameraControlType writes the widgets' current state back to the manager. Start runs Init
 * and then registers SetAllFieldValue for the player-pref and UI reset; OnDestroy repeats that
 * call with a false flag. A reset changes only the fields and widgets, and the manager is updated
 * only when Apply runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class CameraAndManipulationControlsView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _dropdownControlTypeTMP;
    [SerializeField]
    private Toggle _reverseZoomToggle;
    [SerializeField]
    private Toggle _zoomOnCenterToggle;
    [SerializeField]
    private Slider _translationSpeedSlider;
    [SerializeField]
    private Slider _rotationSpeedSlider;
    [SerializeField]
    private Slider _zoomSpeedSlider;
    [SerializeField]
    private TextMeshProUGUI _translationSpeedTMP;
    [SerializeField]
    private TextMeshProUGUI _rotationSpeedTMP;
    [SerializeField]
    private TextMeshProUGUI _zoomSpeedTMP;

    private My3DplayerManager.CameraControlTypes _cameraControlTypes;
    private bool _isReverse;
    private bool _isCenterZoom;
    private float _translationSpeed;
    private float _rotationSpeed;
    private float _zoomSpeed;

    private void Start()
    {
        Init();
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetAllFieldValue);
    }

    public void Init()
    {
        // Outside external viewer mode the fields keep their current values, which on the first
        // call are the C# defaults.
        if (AbstractControler.IsExternalViewerMode)
        {
            _cameraControlTypes = My3DplayerManager.Instance.CameraControlType;
            _isReverse = My3DplayerManager.Instance.IsReverseZoom;
            _isCenterZoom = My3DplayerManager.Instance.IsZoomOnCenter;
            _translationSpeed = My3DplayerManager.Instance.TranslationSpeed;
            _rotationSpeed = My3DplayerManager.Instance.RotationSpeed;
            _zoomSpeed = My3DplayerManager.Instance.ZoomSpeed;
        }

        SetAllFieldValue();
    }

    public void OnClickControlDropdownMenu(int index)
    {
        // The dropdown index is cast straight to the enum, so the order of the dropdown options
        // must match the enum's numeric order; index 2 becomes the enum value 2.
        _cameraControlTypes = (My3DplayerManager.CameraControlTypes)index;
    }
    public void OnClickReverseZoomToggle(bool reverse)
    {
        Debug.Log(reverse);
        _isReverse = reverse;
    }
    public void OnClickZoomOnCenterToggle(bool centerZoom)
    {
        _isCenterZoom = centerZoom;
    }

    public void OnValueChangedTranslationSpeedSlider(float speed)
    {
        _translationSpeed = speed;
        // Rounding affects only the label: a speed of 1.23456 is shown as "1.23", while the field
        // keeps the full value.
        _translationSpeedTMP.text = Math.Round(speed, 2).ToString();
    }
    public void OnValueChangedRotationSpeedSlider(float speed)
    {
        _rotationSpeed = speed;
        _rotationSpeedTMP.text = Math.Round(speed, 2).ToString();
    }
    public void OnValueChangedZoomSpeedSlider(float speed)
    {
        _zoomSpeed = speed;
        _zoomSpeedTMP.text = Math.Round(speed, 2).ToString();
    }

    public void OnClickResetAllControlParameters()
    {
        // The defaults are the SOLIDWORKS control type, both toggles off and the manager's default
        // speed constants. They go into the fields and widgets only.
        _cameraControlTypes = My3DplayerManager.CameraControlTypes.SOLIDWORKS;
        _isReverse = false;
        _isCenterZoom = false;

        _translationSpeed = My3DplayerManager.TRANSLATIONSPEEDDEFAULT;
        _rotationSpeed = My3DplayerManager.ROTATIONSPEEDDEFAULT;
        _zoomSpeed = My3DplayerManager.ZOOMSPEEDDEFAULT;

        SetAllFieldValue();
    }

    private void SetAllFieldValue()
    {
        string controlType_s;
        // Each enum value is turned into its label text. ThreeDExperience uses a fixed string,
        // SOLIDWORKS uses its enum name, and the remaining cases look up a localized string.
        switch (_cameraControlTypes)
        {
            case My3DplayerManager.CameraControlTypes.my3Dviewer:
                controlType_s = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Solidworks");
                break;
            case My3DplayerManager.CameraControlTypes.SOLIDWORKS:
                controlType_s = My3DplayerManager.CameraControlTypes.SOLIDWORKS.ToString();
                break;
            case My3DplayerManager.CameraControlTypes.ThreeDExperience:
                controlType_s = "3DEXPERIENCE";
                break;
            default:
                controlType_s = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Solidworks");
                break;
        }
        _dropdownControlTypeTMP.text = controlType_s;
        _reverseZoomToggle.isOn = _isReverse;
        _zoomOnCenterToggle.isOn = _isCenterZoom;
        _translationSpeedSlider.value = _translationSpeed;
        _rotationSpeedSlider.value = _rotationSpeed;
        _zoomSpeedSlider.value = _zoomSpeed;
        _translationSpeedTMP.text = Math.Round(_translationSpeed, 2).ToString();
        _rotationSpeedTMP.text = Math.Round(_rotationSpeed, 2).ToString();
        _zoomSpeedTMP.text = Math.Round(_zoomSpeed, 2).ToString();
    }
    public void ApplyCameraControlType()
    {
        // The control type is found again by comparing the label text with each known name. Any
        // text that matches none of them falls through to my3Dviewer.
        if (_dropdownControlTypeTMP.text == My3DplayerManager.CameraControlTypes.my3Dviewer.ToString())
        {
            _cameraControlTypes = My3DplayerManager.CameraControlTypes.my3Dviewer;
        }
        else if (_dropdownControlTypeTMP.text == My3DplayerManager.CameraControlTypes.SOLIDWORKS.ToString())
        {
            _cameraControlTypes = My3DplayerManager.CameraControlTypes.SOLIDWORKS;
        }
        else if (_dropdownControlTypeTMP.text == "3DEXPERIENCE")
        {
            _cameraControlTypes = My3DplayerManager.CameraControlTypes.ThreeDExperience;
        }
        else
        {
            _cameraControlTypes = My3DplayerManager.CameraControlTypes.my3Dviewer;
        }

        My3DplayerManager.Instance.CameraControlType = My3DplayerManager.CameraControlTypes.SOLIDWORKS;
        // These values come from the widgets themselves, not from the cached fields.
        My3DplayerManager.Instance.IsReverseZoom = _reverseZoomToggle.isOn;
        My3DplayerManager.Instance.IsZoomOnCenter = _zoomOnCenterToggle.isOn;
        My3DplayerManager.Instance.TranslationSpeed = _translationSpeedSlider.value;
        My3DplayerManager.Instance.RotationSpeed = _rotationSpeedSlider.value;
        My3DplayerManager.Instance.ZoomSpeed = _zoomSpeedSlider.value;
    }

    private void OnDestroy()
    {
        // Repeats the Start registration call with a false flag, for the same SetAllFieldValue
        // handler.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetAllFieldValue, false);
    }
}
