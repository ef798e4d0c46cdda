// First / previous / next / last buttons of a list or a pagination: call the callbacks given by the owner and enable only the moves that are possible.
using UnityEngine;
using UnityEngine.UI;

public class UINavigationButton : MonoBehaviour
{
    [SerializeField]
    private Button _firstButton;
    [SerializeField]
    private Button _previousButton;
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private Button _lastButton;

    private Callback _onFirst;
    private Callback _onPrevious;
    private Callback _onNext;
    private Callback _onLast;

    private void Awake()
    {
        if (_firstButton != null) _firstButton.onClick.AddListener(() => _onFirst?.Invoke());
        if (_previousButton != null) _previousButton.onClick.AddListener(() => _onPrevious?.Invoke());
        if (_nextButton != null) _nextButton.onClick.AddListener(() => _onNext?.Invoke());
        if (_lastButton != null) _lastButton.onClick.AddListener(() => _onLast?.Invoke());
    }

    public void InitCallBack(Callback onFirst, Callback onPrevious, Callback onNext, Callback onLast)
    {
        _onFirst = onFirst;
        _onPrevious = onPrevious;
        _onNext = onNext;
        _onLast = onLast;
    }

    // count items, the current one at currentIndex; the first item has index firstIndex and the last count - 1 + lastIndexOffset
    // (0 and 0 for a 0-based list, 1 and 1 for pages numbered from 1).
    public void CheckButtonIsInteractable(int count, int currentIndex, int firstIndex = 0, int lastIndexOffset = 0)
    {
        int lastIndex = count - 1 + lastIndexOffset;
        bool canGoBack = count > 0 && currentIndex > firstIndex;
        bool canGoForward = count > 0 && currentIndex < lastIndex;
        if (_firstButton != null) _firstButton.interactable = canGoBack;
        if (_previousButton != null) _previousButton.interactable = canGoBack;
        if (_nextButton != null) _nextButton.interactable = canGoForward;
        if (_lastButton != null) _lastButton.interactable = canGoForward;
    }
}
