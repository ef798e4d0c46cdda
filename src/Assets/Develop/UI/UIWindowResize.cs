/*
 * Drag handle that turns pointer motion into a signed fractional resize amount for a window.
 * Hovering lights the frame images. Dragging locks the camera slider through CameraManager and
 * reports, on each drag event, how far the pointer moved relative to its distance from the screen
 * centre. Ending the drag fires the end event, releases the lock and hides the frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWindowResize : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private UnityEvent<float>                   _actionOnClickDragging;

    [SerializeField]
    private UnityEvent                          _actionOnClickEndDrag;

    [SerializeField]
    private List<Image>                         _frameWindow = new List<Image>();

    [SerializeField]
    private Color                               _basicColorFrame = new Color(77f / 255f, 160f / 255f, 219f / 255f, 0f);

    /// <summary>
    /// Computed once when the component is created, using integer division, so 1921x1081 gives
    /// (960, 540); it does not follow later screen size changes.
    /// </summary>
    private Vector2                             _centerPos = new Vector2(Screen.width / 2, Screen.height / 2);

    private Vector2 _firstPosition;
    private Vector2 _currentPosFrameBefore;
    private Vector2 _currentPosition;

    private bool _isDragging;
    public void OnPointerEnter(PointerEventData eventData)
    {
        TurnColorFrameOnOff(true);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _isDragging = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While dragging, the frame stays lit even if the pointer leaves the handle; EndDrag hides
        // it instead.
        if (!_isDragging)
        {
            TurnColorFrameOnOff(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _firstPosition = eventData.position;
        _currentPosFrameBefore = _firstPosition;
        CameraManager.Instance.SetUsingSliderUILock(true);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(_actionOnClickDragging != null)
        {
            _currentPosition = eventData.position;
            _actionOnClickDragging.Invoke(CurrentPercentSizeWindowApply());
            // The previous position is stored through Utils.TempoCoroutine rather than at once, so
            // the next delta is measured from this event's pointer position.
            StartCoroutine(Utils.TempoCoroutine(() => { _currentPosFrameBefore = _currentPosition; }, 1));
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The camera lock taken in OnBeginDrag is released and the frame hidden only inside this
        // branch.
        if(_actionOnClickEndDrag != null)
        {
            _actionOnClickEndDrag.Invoke();
            EndDrag();
        }
    }

    private void EndDrag()
    {
        CameraManager.Instance.SetUsingSliderUILock(false);
        _isDragging = false;
        if (!_isDragging)
        {
            TurnColorFrameOnOff(false);
        }
    }

    private void TurnColorFrameOnOff(bool isOn)
    {
        foreach (Image frameImages in _frameWindow)
        {
            // Only the RGB of _basicColorFrame is used; alpha is forced to 1 or 0.
            frameImages.color = new Color(_basicColorFrame.r, _basicColorFrame.g, _basicColorFrame.b, isOn ? 1 : 0);
        }
    }

    private float CurrentPercentSizeWindowApply()
    {
        // Step length relative to the previous point's distance from the centre. With centre
        // (960,540), previous (1460,540) and current (1510,540), the result is 50/500 = 0.1,
        // positive because the pointer moves away from the centre; moving to (1410,540) gives
        // -0.1. A previous position exactly at the centre divides by zero.
        float currentPercent = Vector2.Distance(_currentPosition, _currentPosFrameBefore) / Vector2.Distance(_centerPos, _currentPosFrameBefore);
        return IsWindowExtend() ? currentPercent : -currentPercent;
    }

    private bool IsWindowExtend()
    {
        // A negative dot product means the step points away from the centre, which counts as
        // growing the window.
        return Vector2.Dot(_currentPosFrameBefore - _centerPos, _currentPosFrameBefore - _currentPosition) < 0;
    }
}
