/*
 * Lets a text container grow with its text up to a maximum width, then fixes the width and lets
 * TextMeshPro shrink the font down to a minimum instead. Awake checks the settings. If they pass,
 * it registers SetSizeOnTextChange with the LanguageText on the label's object, so sizing runs
 * after each text update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AutoSizeUIContainer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _tmp;

    [SerializeField] private int _minFontSize = 10;
    [Header("Settings")]
    [SerializeField] private float _containerMaxWidth;

    private ContentSizeFitter.FitMode _baseHorizontalFitMode;

    private void Awake()
    {
        // A width of 0 counts as unset. Returning here skips Init, so no callback is registered
        // and the container is never resized.
        if( _containerMaxWidth == 0)
        {
            Debug.LogError("The max size of this container has not be setted on this GameObject, this script is disabled to avoid unexpected result", gameObject);
            return;
        }
        if(_tmp == null)
        {
            Debug.LogError("The target TMP is null, this script is disabled to avoid unexpected result", _tmp);
            return;
        }
        Init();
    }

    private void Init()
    {
        _tmp.gameObject.GetComponent<LanguageText>().OnTextUpdatedCallback(SetSizeOnTextChange);
        _baseHorizontalFitMode = gameObject.GetComponent<ContentSizeFitter>().horizontalFit;
        // The font size at start becomes the auto-size upper bound, so shrinking never goes above
        // the authored size.
        _tmp.fontSizeMax = _tmp.fontSize;
        _tmp.fontSizeMin = _minFontSize;
    }

    private void SetSizeOnTextChange()
    {
        // Auto sizing is turned off and the original fit mode restored before the rebuild, so the
        // measured width is the text's natural full-size width rather than the previous clamped
        // one.
        _tmp.enableAutoSizing = false;
        gameObject.GetComponent<ContentSizeFitter>().horizontalFit = _baseHorizontalFitMode;
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
        if (gameObject.GetComponent<RectTransform>().rect.width > _containerMaxWidth)
        {

            gameObject.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Example: with a maximum of 300 and a natural width of 420, the fitter is released,
            // the width is set to 300 with the current height kept, and TMP then shrinks the font
            // to fit.
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(_containerMaxWidth, gameObject.GetComponent<RectTransform>().rect.height);
            _tmp.enableAutoSizing = true;
        }
    }
}
