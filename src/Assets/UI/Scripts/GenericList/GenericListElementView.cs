/*
 * A single list entry wraps a Button whose text is either plain or localized. Its Init methods
 * store the entry's index and an optional callback and add listeners to the button. On click,
 * OnClick reports the index together with either the localization id or the displayed text. A flag
 * tells the callback which of the two it received, based on whether the LanguageText component is
 * enabled.
 */
using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GenericListElementView : MonoBehaviour
{
    [SerializeField]
    private LanguageText _languageText;
    [SerializeField]
    private TextMeshProUGUI _text;


    /// <summary>
    /// Stays -1 until one of the Init methods assigns the position given by the owning list.
    /// </summary>
    private int _indexElement = -1;
    private Callback<int, string, bool> _callbackClick;

    public string GetText()
    {
        return _text.text;
    }

    /// <summary>
    /// Set text, no localization
    /// </summary>
    /// <param name="index"></param>
    /// <param name="name"></param>
    /// <param name="actionLinked"></param>
    /// <param name="callbackOnClick"></param>
    public void InitButtonWithText(int index, string name, UnityEngine.Events.UnityAction actionLinked, Callback<int, string, bool> callbackOnClick = null)
    {
        this._indexElement = index;
        // Turning LanguageText off marks the entry as plain text. OnClick relies on this to report
        // _text.text with false.
        this._languageText.enabled = false;
        this._text.text = name;
        this._callbackClick = callbackOnClick;
        // A new event replaces the button's previous listeners, including any set in the
        // inspector. actionLinked runs before OnClick because it is added first.
        GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
        GetComponent<Button>().onClick.AddListener(actionLinked);
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Set text to localize
    /// </summary>
    /// <param name="index"></param>
    /// <param name="idLocalized"></param>
    /// <param name="actionLinked"></param>
    /// <param name="callbackOnClick"></param>
    public void InitButtonWithTextId(int index, string idLocalized, UnityEngine.Events.UnityAction actionLinked, Callback<int, string, bool> callbackOnClick = null)
    {
        _indexElement = index;
        _languageText.ChangeLanguageText(idLocalized, null);
        _callbackClick = callbackOnClick;
        GetComponent<Button>().onClick.AddListener(actionLinked);
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void InitButtonCallback(int index, Callback<int, string, bool> callbackOnClick = null)
    {
        _indexElement = index;
        // The guard attaches the callback and the OnClick listener only once, so repeated calls
        // just update the index.
        if (_callbackClick == null)
        {
            _callbackClick = callbackOnClick;
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
    }

    /// <summary>
    /// Manage Onclick
    /// </summary>
    public void OnClick()
    {
        if (_callbackClick != null)
        {
            // An enabled LanguageText means the entry was localized, so its id is passed with
            // true.
            if(_languageText.enabled)
            {
                _callbackClick(_indexElement, _languageText.LanguageID, true);
            }
            else
            {
                _callbackClick(_indexElement, _text.text, false);
            }
        }
    }


}
