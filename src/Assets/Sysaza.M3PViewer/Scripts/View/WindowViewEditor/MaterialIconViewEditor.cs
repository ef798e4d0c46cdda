/*
 * Button for one entry of the material preset browser; the entry is either a folder or a material.
 * Init styles the button for the entry, subscribes to language changes for a return entry, and
 * loads a server icon for materials only. A click hands either the folder element or a new
 * ModelEditorMaterial to the UIColorPanel, and OnDestroy removes the language subscription if one
 * was added.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Material icon view.
/// </summary>
public class MaterialIconViewEditor : MonoBehaviour
{

    #region SERIALIZED VARIABLES
    // Text element.
    [SerializeField]
    private LanguageText _text;
    // Image element.
    [SerializeField]
    private Image _imagetexture;
    // Arrow image element.
    [SerializeField]
    private Image _imageArrow;
    // Button.
    [SerializeField]
    private Button _button;

    [SerializeField]
    private RectTransform _recttransformText;

    [SerializeField]
    private RectTransform _recttransformArrow;
    #endregion

    #region PRIVATE VARIABLES
    // The corresponding material element.
    private MaterialElement _matElement;
    // The UIColorPanel.
    private UIColorPanel _colorPanel;

    /// <summary>
    /// This is set once the language delegate is added, so Init adds it at most once and OnDestroy
    /// removes only what was added.
    /// </summary>
    private bool _isSubscribe = false;
    #endregion

    #region UNITY EVENTS
    private void OnDestroy()
    {
        if (_isSubscribe)
        {
            InternalLangManager.Instance.RemoveLanguageChangeDelegate(UpdateReturnText);
        }
    }
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// Called to initialize this view. 
    /// </summary>
    /// <param name="matElement">The corresponding material element.</param>
    /// <param name="colorPanel">The UIColor Panel.</param>
    public void Init(MaterialElement matElement, UIColorPanel colorPanel)
    {
        if (matElement.IsSelected)
        {
            _button.Select();
        }

        _matElement = matElement;
        colorPanel.SetMaterialsContainerSizeLarge(_matElement._isFolder);

        _text._FirstCharToUpper = true;
        _text.ChangeLanguageText("INTERNALM3PSYSAZA_" + _matElement._name.Split('\\').Last()); // last segment of the _matElement._name path
        // Folder entries hide the icon, show the arrow, use 15 pt text, a light grey highlight and
        // a 2 px text inset, and turn off the mouse-over show/hide behaviour.
        if (_matElement._isFolder)
        {
            _imagetexture.enabled = false;
            _imageArrow.enabled = true;
            _text.GetComponent<TextMeshProUGUI>().fontSize = 15;
            ColorBlock colors = _button.colors;
            colors.highlightedColor = new Color(0.78f, 0.78f, 0.78f);
            _button.colors = colors;

            _recttransformText.offsetMin = new Vector2(2, 2);
            _recttransformText.offsetMax = new Vector2(-2, -2);

            if (_matElement.IsReturn)
            {
                // A return entry's label is the translated path from GetReturnPathName, written
                // straight to the TextMeshProUGUI, and the LanguageText component is disabled.
                UpdateReturnText();
                if (!_isSubscribe)
                {
                    InternalLangManager.Instance.AddLanguageChangeDelegate(UpdateReturnText);
                    _isSubscribe = true;
                }
                _text.enabled = false;
            }

            GetComponent<ShowHideUIOnMouseOver>().enabled = false;
        }
        _colorPanel = colorPanel;

        if(!_matElement._isFolder)
            ResourcesManager.Instance.LoadImageFromM3PServer(_matElement._name, "MaterialIcons", SetImage);
    }

    public void SetImage(Texture2D image)
    {
        // Both a null texture and a view image that no longer exists when the load answers are
        // skipped.
        if(image != null && _imagetexture != null)
        {
            _imagetexture.sprite = Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f));
        }
    }

    /// <summary>
    /// Called when the button as been clicked.
    /// </summary>
    public void OnClick()
    {
        if (_matElement._isFolder)
        {
            _colorPanel.OnClickMaterialPresetButton(_matElement);
        }
        else
        {
            CommonCallbacks.HighlightForceChangeState(false);
            // A material click builds a fresh ModelEditorMaterial from the element's material info
            // and gives it the element's full name before passing it on.
            ModelEditorMaterial mat = new ModelEditorMaterial(_matElement._matInfo);
            mat.m_matFullName = _matElement._name;
            _button.Select();
            _colorPanel.OnClickMaterialPresetButton(mat);
        }
    }

    private void UpdateReturnText()
    {
        _text.GetComponent<TextMeshProUGUI>().text = GetReturnPathName(_matElement._name);
    }

    private string GetReturnPathName(string myName, int maxLetter = 22)
    {
        string _myNewName = "";

        // Each backslash-separated segment is translated and kept, capitalised, only if its
        // translation is longer than one character. "/.." is then appended, and past maxLetter
        // characters only the last maxLetter are kept. Example: translations "metal" and "steel"
        // give "/Metal/Steel/.." (15 characters), under the 22 limit.
        string[] _names = myName.Split('\\');

        foreach (string s in _names)
        {
            string _newstring = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_" + s);

            if (_newstring.Length > 1)
                _myNewName += "/" + char.ToUpper(_newstring[0]) + _newstring.Substring(1);
        }
        _myNewName += "/..";
        if (_myNewName.Length > maxLetter)
            _myNewName = _myNewName.Remove(0, _myNewName.Length - maxLetter);

        return _myNewName;
    }


    #endregion
}
