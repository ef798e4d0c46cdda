/*
 * Fixes a text element's layout width to the width its text first needs, then lets TextMeshPro
 * auto-size inside it. When InternalLangManager reports a language change, the element goes back
 * to preferred-size fitting without auto-sizing. The width is then captured again for the new
 * text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class ManageUILayoutDynamically : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _textMeshPro;
    private LayoutElement _layoutElement;
    private RectTransform _rectTransform;
    private ContentSizeFitter _contentSizeFitter;
    private string _previousText = null;

    void Awake()
	{
        _layoutElement = gameObject.GetComponent<LayoutElement>();
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _contentSizeFitter = gameObject.GetComponent<ContentSizeFitter>();
        StartCoroutine(WaitUntilText(CoroutineType.Empty));
    }

    private enum CoroutineType { Empty, Changed };

    private IEnumerator WaitUntilText(CoroutineType coroutineType)
    {
        switch(coroutineType)
        {
            case CoroutineType.Empty:
                // The first capture waits frame by frame until the text is no longer empty.
                while(string.IsNullOrEmpty(_textMeshPro.text))
                {
                    yield return null;
                }
                break;
            case CoroutineType.Changed:
                // After a language change this waits at most one frame, and only when the text
                // still matches the last captured value.
                if(_textMeshPro.text == _previousText)
                {
                    yield return null;
                }
                break;
        }
        _previousText = _textMeshPro.text;
        OnTextChanged();
    }

    void OnEnable()
    {
        // Registration is paired with OnDisable, so a disabled element gets no language callbacks.
        InternalLangManager.Instance.AddLanguageAddDelegate(OnLanguageChanged);
    }

    void OnDisable()
    {
        InternalLangManager.Instance.RemoveLanguageAddDelegate(OnLanguageChanged);
    }

    void OnLanguageChanged()
    {
        _contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        _textMeshPro.enableAutoSizing = false;
        StartCoroutine(WaitUntilText(CoroutineType.Changed));
    }

    void OnTextChanged()
    {
        _layoutElement.preferredWidth = _rectTransform.rect.width;
        _contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        _textMeshPro.enableAutoSizing = true;
    }
}
