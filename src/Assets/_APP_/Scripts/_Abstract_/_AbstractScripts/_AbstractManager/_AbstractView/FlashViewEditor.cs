/*
 * Plays a one-shot flash over a framed camera area and then removes itself: the black screen fades
 * out in 0.2 seconds, then every border fades to transparent over the rest of the 2.5-second total
 * before the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FlashViewEditor : MonoBehaviour
{
    [SerializeField]
    private Image           _blackScreen;
    [SerializeField]
    private GameObject      _cameraContainer;
    [SerializeField]
    private Image[]         _cameraBorders;

    private float           _totalDuration = 2.5f;

    public void Init(float left, float right, float bottom, float top)
    {
        transform.SetSiblingIndex(0);

        _cameraContainer.GetComponent<RectTransform>().offsetMin = new Vector2(left, bottom);
        // offsetMax is measured inward from the top-right corner, so right and top are negated to
        // shrink the container by those margins.
        _cameraContainer.GetComponent<RectTransform>().offsetMax = new Vector2(-right, -top);

        _blackScreen.DOColor(new Color(0, 0, 0, 0), 0.2f).SetEase(Ease.InOutFlash);

        foreach (Image cameraBorder in _cameraBorders)
        {
            cameraBorder.DOColor(new Color(1, 1, 1, 0), _totalDuration - 0.2f)
                        .SetEase(Ease.InOutFlash)
                        .SetDelay(0.2f)
                        .OnComplete(DestroyFlash);
        }
    }

    private void DestroyFlash()
    {
        Destroy(gameObject);
    }
}
