// The products menu panel: plays its open and close animations; once closed it calls back its owner.
using System.Collections;
using UnityEngine;

public class ProductsMenuView : MonoBehaviour
{
    /// <summary>
    /// The close callback fires after this fixed delay. The delay is not read from the Animator, so
    /// it has to match the length of the ClosePanel clip.
    /// </summary>
    [SerializeField]
    private float _closeAnimationDuration = 0.25f;

    private Callback _onClosed;
    private Coroutine _closing;

    public void OnClickOpenPanel()
    {
        if (_closing != null)
        {
            // Reopening during a close cancels the wait, so the pending close callback is never
            // invoked.
            StopCoroutine(_closing);
            _closing = null;
        }
        PlayAnimation("OpenPanel");
    }

    public void OnClickClosePanel(Callback onClosed)
    {
        _onClosed = onClosed;
        PlayAnimation("ClosePanel");
        // A second close restarts the wait. Only the newest callback runs, because _onClosed was
        // overwritten.
        if (_closing != null)
        {
            StopCoroutine(_closing);
        }
        _closing = StartCoroutine(WaitCloseAnimationEnd());
    }

    private IEnumerator WaitCloseAnimationEnd()
    {
        yield return new WaitForSeconds(_closeAnimationDuration);
        _closing = null;
        Callback onClosed = _onClosed;
        _onClosed = null;
        onClosed?.Invoke();
    }

    private void PlayAnimation(string state)
    {
        // Without an Animator nothing animates, but a close still calls back after the delay.
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play(state);
        }
    }
}
