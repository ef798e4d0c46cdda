/*
 * Animated tooltip that fills its text through a LanguageText in Awake and sizes its layout. After
 * the first frame, it fixes the preferred height from the measured rect. Show and Hide animator
 * triggers fire only on a state change, tracked by _isShowing. _hide records the last request, so
 * EndAnimation deactivates the object only after a hide. While enabled, it listens on a shared
 * CommonCallbacks channel, so other code can hide every active tooltip at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Animator))]
public class TooltipView : MonoBehaviour
{
    [SerializeField] private string _textId = "";
    [SerializeField] private LanguageText _trad;
    [SerializeField] private TextAnchor _tooltipAlignment = TextAnchor.UpperCenter;
    [SerializeField] private float _maxWidth = -1;
    
    [SerializeField] private TextMeshProUGUI _textField;
    
    private bool _hide;
    private bool _isShowing;
    
    
    private enum TooltipAlignment
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    private void Awake()
    {
        if (_trad != null && _textId != "")
        {
            _trad.ChangeLanguageText(_textId, null);
        }

        // -1 leaves the preferred width untouched.
        if (_maxWidth != -1)
        {
            _trad.GetComponent<LayoutElement>().preferredWidth = _maxWidth;
        }

        transform.GetChild(0).GetComponent<VerticalLayoutGroup>().childAlignment = _tooltipAlignment;

        StartCoroutine(SetterCoroutine());
    }

    IEnumerator SetterCoroutine()
    {
        // Waits until layout has run, so the rect height below reflects the real text size.
        yield return new WaitForEndOfFrame();

        if (_trad != null)
        {
            if (_trad.GetComponent<RectTransform>().rect.height> 0)
            {
                // Adds 6 units of padding; for example, a measured 40 makes the preferred height
                // 46.
                _trad.GetComponent<LayoutElement>().preferredHeight = _trad.GetComponent<RectTransform>().rect.height + 6;
            }
        }
    }
    public void ShowTooltip()
    {
        // A bound text field with no text never shows.
        if (_textField != null && string.IsNullOrEmpty(_textField.text)) return;

        _hide = false;

        if (!GetComponent<Animator>().isActiveAndEnabled || _isShowing) return;
        GetComponent<Animator>().SetTrigger("Show");
        _isShowing = true;
    }
    
    public void HideTooltip(GameObject go = null)
    {
        _hide = true;

        if (!GetComponent<Animator>().isActiveAndEnabled || !_isShowing) return;
        // A broadcast that names this tooltip leaves it showing, so the sender can hide the others
        // while keeping its own.
        if (go != null && go == gameObject) return;
        
        
        GetComponent<Animator>().SetTrigger("Hide");
        _isShowing = false;
    }
    
    private void EndAnimation()
    {
        if (_hide)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        CommonCallbacks.SubscribeActiveTooltip(HideTooltip, true);
    }
    
    /// <summary>
    /// Resets both flags so the next enable starts in the hidden state.
    /// </summary>
    private void OnDisable()
    {
        CommonCallbacks.SubscribeActiveTooltip(HideTooltip, false);

        _hide = true;
        _isShowing = false;

        if (GetComponent<Animator>().isActiveAndEnabled)
        {
            GetComponent<Animator>().SetTrigger("Hide");
        }
    }

    public void ChangeIDTextToolTips(string id)
    {
        _trad.ChangeLanguageText(id, null);
    }

    public void ChangeTextTooltipsWithName(string name)
    {
        _trad.ChangeTextTooltipsWithName(name);
    }
}
