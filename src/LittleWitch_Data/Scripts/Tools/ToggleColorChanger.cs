/*
 * Swaps a toggle's Image color between a configured "on" color and the color the image had in
 * Awake, whenever the toggle value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleColorChanger : MonoBehaviour
{
    [SerializeField] private Color _isOnColor;
    [SerializeField] private Image _image;

    private Color _baseColor;
    private Toggle _toggle;

    private void Awake()
    {
        // An Image on the same object takes priority over the serialized one.
        if (GetComponent<Image>())
        {
            _image = GetComponent<Image>();
        }
        
        // A fully transparent "on" color or a missing image removes the component, so no listener
        // is added.
        if (_isOnColor.a == 0 || _image == null)
        {
            Destroy(this);
            return;
        }

        _baseColor = _image.color;
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(delegate (bool _)
        {
            ForceChangeColor();
        });
    }

    public void ForceChangeColor()
    {
        // Any exception during the color change is swallowed.
        try
        {
            _image.color = _toggle.isOn ? _isOnColor : _baseColor;
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
