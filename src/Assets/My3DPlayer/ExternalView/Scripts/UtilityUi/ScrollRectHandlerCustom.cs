// Scrolls a vertical ScrollRect so that an item of its content (given by its local y) comes into the middle of the viewport.
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectHandlerCustom : MonoBehaviour
{
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private RectTransform _content;
    [SerializeField]
    private RectTransform _viewport;

    private float _contentHeight;
    private float _viewportHeight;

    // Reads the current heights of the content and the viewport (after the list changed).
    public void RecalculValue()
    {
        if (_scrollRect == null)
        {
            _scrollRect = GetComponent<ScrollRect>();
        }
        if (_viewport == null)
        {
            _viewport = _scrollRect != null ? _scrollRect.GetComponent<RectTransform>() : GetComponent<RectTransform>();
        }
        _contentHeight = _content != null ? _content.rect.height : 0f;
        _viewportHeight = _viewport != null ? _viewport.rect.height : 0f;
    }

    // localY: the item's local y in the content (0 at the top, negative downwards).
    public void CalculPosYContentWithTemp(float localY)
    {
        float scrollable = _contentHeight - _viewportHeight;
        if (scrollable <= 0f)
        {
            SetScroll(0f, 1f);
            return;
        }
        float offset = Mathf.Clamp(-localY - _viewportHeight / 2f, 0f, scrollable);
        SetScroll(offset, 1f - offset / scrollable);
    }

    private void SetScroll(float contentOffset, float normalizedPosition)
    {
        if (_content != null)
        {
            _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, contentOffset);
        }
        if (_scrollRect != null)
        {
            _scrollRect.verticalNormalizedPosition = normalizedPosition;
        }
    }
}
