// Swaps the sprite of a toggle's image between its "on" and "off" version when the toggle changes (or when told to).
using UnityEngine;
using UnityEngine.UI;

public class ToggleGraphicSwap : MonoBehaviour
{
    [SerializeField]
    private Toggle _targetToggle;
    [SerializeField]
    private Image _targetImage;
    [SerializeField]
    private Sprite _spriteOn;
    [SerializeField]
    private Sprite _spriteOff;

    /// <summary>
    /// Missing references are filled in here: the toggle from this GameObject, and the image from
    /// the toggle's targetGraphic when that graphic is an Image. The listener is added once.
    /// </summary>
    private void Awake()
    {
        if (_targetToggle == null)
        {
            _targetToggle = GetComponent<Toggle>();
        }
        if (_targetImage == null && _targetToggle != null)
        {
            _targetImage = _targetToggle.targetGraphic as Image;
        }
        if (_targetToggle != null)
        {
            _targetToggle.onValueChanged.AddListener(OnTargetToggleValueChanged);
        }
    }

    /// <summary>
    /// Applies the current isOn value so the sprite matches the initial state even if no change
    /// event ever fires.
    /// </summary>
    private void Start()
    {
        if (_targetToggle != null)
        {
            OnTargetToggleValueChanged(_targetToggle.isOn);
        }
    }

    public void OnTargetToggleValueChanged(bool on)
    {
        Sprite sprite = on ? _spriteOn : _spriteOff;
        // A state with no sprite assigned leaves the image's current sprite unchanged.
        if (_targetImage != null && sprite != null)
        {
            _targetImage.sprite = sprite;
        }
    }
}
