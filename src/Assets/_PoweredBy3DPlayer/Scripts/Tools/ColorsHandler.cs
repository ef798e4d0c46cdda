/*
 * Picks one color from a fixed light or dark palette, chosen by the serialized color type and the
 * dark-mode flag of My3DplayerManager, and writes it onto the TextMeshProUGUI, Image and/or
 * CustomOutline on the same GameObject. The work runs once in Start; DarkModeValueHasChanged
 * reruns the same path so the current dark-mode flag is read again. ApplyCustomColor uses the same
 * component targeting but takes any color and ignores the palette and the dark-mode flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColorsHandler : MonoBehaviour
{
    [SerializeField] ApplyColorOn _applyColorOn;
    [SerializeField] ColorType    _colorType;

    /// <summary>
    /// Light-mode palette. Alpha is the fourth byte, so the transparent variant at 31 of 255 is
    /// about 12% opaque.
    /// </summary>
    Color32 _sysazaColor           = new Color32(149, 28,  255, 255);
    Color32 _sysazaTransparentColor = new Color32(149, 28, 255, 31);
    Color32 _titleColor              = Color.black;
    Color32 _textDarkColor           = new Color32(0, 0, 0, 221);
    Color32 _textDarkLiteColor       = new Color32(0, 0, 0, 153);
    Color32 _textWhiteColor          = Color.white;
    Color32 _iconColor               = new Color32(88, 78, 109, 255);
    Color32 _warningColor            = new Color32(253, 203, 23, 255);
    Color32 _errorColor              = new Color32(255, 92,  85, 255);
    Color32 _successColor            = new Color32(59,  165, 96, 255);
    Color32 _infoColor               = new Color32(0,   148, 255, 255);

    /// <summary>
    /// Dark-mode palette, selected in place of the light entry whenever IsDarkModeActivated is
    /// true.
    /// </summary>
    Color32 _sysazaColorDark            = new Color32(149, 28, 255, 255);
    Color32 _sysazaTransparentColorDark = new Color32(149, 28, 255, 255);
    Color32 _titleColorDark               = Color.black;
    Color32 _textDarkColorDark            = new Color32(0, 0, 0, 221);
    Color32 _textDarkLiteColorDark        = new Color32(0, 0, 0, 153);
    Color32 _textWhiteColorDark           = Color.white;
    Color32 _iconColorDark                = new Color32(88, 78, 109, 255);
    Color32 _warningColorDark             = new Color32(253, 203, 23, 255);
    Color32 _errorColorDark               = new Color32(255, 92, 85, 255);
    Color32 _successColorDark             = new Color32(59, 165, 96, 255);
    Color32 _infoColorDark                = new Color32(0, 148, 255, 255);


    private void Start()
    {
       ApplyColorToComponent();
    }

    private void ApplyColorToComponent()
    {
        // The black starting value never reaches a component: every case either assigns a palette
        // color or returns early.
        Color32 colorToApply = Color.black;

        // The flag is read on each call, so calling this method again picks up a dark-mode switch.
        var setDarkMode = My3DplayerManager.Instance.IsDarkModeActivated;
        switch(_colorType)
        {
            // Default and any unlisted value return before any component is touched, so the
            // components keep the colors they were authored with.
            case ColorType.Default:
                return;

            case ColorType.Sysaza:
                colorToApply = setDarkMode ? _sysazaColorDark : _sysazaColor; 
                break;

            case ColorType.SysazaTransparent:
                colorToApply = setDarkMode ? _sysazaTransparentColorDark : _sysazaTransparentColor;
                break;

            case ColorType.Title:
                colorToApply = setDarkMode ? _titleColorDark : _titleColor;
                break;

            case ColorType.TextDark:
                colorToApply = setDarkMode ? _textDarkColorDark : _textDarkColor;
                break;
            case ColorType.TextDarkLite:
                colorToApply = setDarkMode ? _textDarkLiteColorDark : _textDarkLiteColor;
                break;
            case ColorType.TextWhite:
                colorToApply = setDarkMode ? _textWhiteColorDark : _textWhiteColor;
                break;
            case ColorType.Icon:
                colorToApply = setDarkMode ? _iconColorDark : _iconColor;
                break;
            case ColorType.Warning:
                colorToApply = setDarkMode ? _warningColorDark : _warningColor;
                break;
            case ColorType.Error:
                colorToApply = setDarkMode ? _errorColorDark : _errorColor;
                break;
            case ColorType.Success:
                colorToApply = setDarkMode ? _successColorDark : _successColor;
                break;
            case ColorType.Info:
                colorToApply = setDarkMode ? _infoColorDark : _infoColor;
                break;
            default:
                return;
        }


        // The three target checks are independent, so Everything writes to every matching
        // component that exists. A component that is absent is skipped without error.
        if(_applyColorOn == ApplyColorOn.Everything || _applyColorOn == ApplyColorOn.Text)
        {
            if(GetComponent<TextMeshProUGUI>())
            {
                GetComponent<TextMeshProUGUI>().color = colorToApply;
            }
        }
        if(_applyColorOn == ApplyColorOn.Everything || _applyColorOn == ApplyColorOn.Image)
        {
            if(GetComponent<Image>())
            {
                GetComponent<Image>().color = colorToApply;
            }
        }
        if(_applyColorOn == ApplyColorOn.Everything || _applyColorOn == ApplyColorOn.CustomOutline)
        {
            if (GetComponent<CustomOutline>())
            {
                GetComponent<CustomOutline>().effectColor = colorToApply;
            }
        }
    }

    void DarkModeValueHasChanged()
    {
        ApplyColorToComponent();
    }

    [HideInInspector]
    public enum ApplyColorOn
    {
        Everything,
        Image,
        Text,
        CustomOutline
    }

    /// <summary>
    /// Unity serializes enums by their integer value, so reordering or inserting members changes
    /// which color existing serialized _colorType values select.
    /// </summary>
    private enum ColorType
    {
        Default,
        Sysaza,
        Title,
        TextDark,
        TextDarkLite,
        TextWhite,
        Icon,
        SysazaTransparent,
        Warning,
        Error,
        Success,
        Info
    }

    /// <summary>
    /// Writes a caller-supplied color. A later ApplyColorToComponent call replaces it with the
    /// palette color unless _colorType is Default.
    /// </summary>
    public void ApplyCustomColor(ApplyColorOn applyColorOn, Color32 colorToApply)
    {
        Debug.Log("On passe ici");
        if (applyColorOn == ApplyColorOn.Everything || applyColorOn == ApplyColorOn.Text)
        {
            if (GetComponent<TextMeshProUGUI>())
            {
                GetComponent<TextMeshProUGUI>().color = colorToApply;
            }
        }
        if (applyColorOn == ApplyColorOn.Everything || applyColorOn == ApplyColorOn.Image)
        {
            if (GetComponent<Image>())
            {
                GetComponent<Image>().color = colorToApply;
            }
        }
        if (applyColorOn == ApplyColorOn.Everything || applyColorOn == ApplyColorOn.CustomOutline)
        {
            if (GetComponent<CustomOutline>())
            {
                GetComponent<CustomOutline>().effectColor = colorToApply;
            }
        }
    }
}
