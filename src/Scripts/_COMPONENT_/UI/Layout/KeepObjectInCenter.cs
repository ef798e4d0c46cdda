/*
 * Keeps this RectTransform centred on its parent and scaled to cover the parent, using the aspect
 * ratio it had at Awake. Update polls the parent's local position and size each frame and resizes
 * only when either one changes. Every resize also recentres.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KeepObjectInCenter : MonoBehaviour
{
    private RectTransform _thisRectTransform;
    private RectTransform _parentRectTransform;
    private Vector2 _referenceRatio;
    Vector2 _parentCurrentPosition;
    Vector2 _parentCurrentSize;

    void Awake()
    {
        _thisRectTransform = transform.GetComponent<RectTransform>();
        _parentRectTransform = transform.parent.GetComponent<RectTransform>();
        _parentCurrentPosition = new Vector2(_parentRectTransform.localPosition.x, _parentRectTransform.localPosition.y);
        _parentCurrentSize = new Vector2(_parentRectTransform.sizeDelta.x, _parentRectTransform.sizeDelta.y);
        // The starting size is kept only for its width-to-height ratio.
        _referenceRatio = new Vector2(_thisRectTransform.sizeDelta.x, _thisRectTransform.sizeDelta.y);
        SetPosition();
        SetSize();
    }

    void Update()
    {
        if (_parentCurrentPosition != new Vector2(_parentRectTransform.localPosition.x, _parentRectTransform.localPosition.y) ||
        _parentCurrentSize != new Vector2(_parentRectTransform.sizeDelta.x, _parentRectTransform.sizeDelta.y))
        {
            _parentCurrentPosition = new Vector2(_parentRectTransform.localPosition.x, _parentRectTransform.localPosition.y);
            _parentCurrentSize = new Vector2(_parentRectTransform.sizeDelta.x, _parentRectTransform.sizeDelta.y);
            SetSize();
        }
    }

    private void SetPosition()
    {
        // World position takes the parent's x and y, with z set to 0.
        _thisRectTransform.position = new Vector3(_parentRectTransform.position.x, _parentRectTransform.position.y, 0);
    }

    private void SetSize()
    {
        // A parent narrower than the reference ratio gets full height plus 10 and a wider width: a
        // 200x100 reference in a 300x300 parent gives 600x310. Otherwise the width matches the
        // parent: a 400x100 parent gives 400x210.
        if (_parentCurrentSize.x / _parentCurrentSize.y < _referenceRatio.x / _referenceRatio.y)
        {
            _thisRectTransform.sizeDelta = new Vector2(_referenceRatio.x / (_referenceRatio.y / _parentCurrentSize.y), _parentCurrentSize.y + 10);
        }
        else
        {
            _thisRectTransform.sizeDelta = new Vector2(_parentCurrentSize.x, (_referenceRatio.y / (_referenceRatio.x / _parentCurrentSize.x)) + 10);
        }
        SetPosition();
    }
}
