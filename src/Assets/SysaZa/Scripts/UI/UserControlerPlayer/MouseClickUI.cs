/*
 * Turns mouse input over a UI element into drag, release and scroll callbacks for the Move3DModel
 * action. Pointer enter and exit events track whether the cursor is over the element, and Update
 * polls Unity's Input each frame. SetMove3DModelCallback must register the handlers before any are
 * invoked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseClickUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private enum ActionType
    {
        Move3DModel
    };

    [SerializeField]
    private ActionType _actionType;
    bool _mouseInsideUIElement;

    private bool _onMoveMouseAfterClickDown = false;
    private Vector3 _previousMousePosition;

    Callback<Vector3> _onMouseClickAndMove;
    Callback _onMouseButtonUp;
    Callback<bool> _onMouseScroll;

    void Update()
    {
        switch (_actionType)
        {
            case ActionType.Move3DModel:
                if (_mouseInsideUIElement)
                {
                    // A drag can only start over the element, but it continues after the cursor
                    // leaves, until the button is released anywhere.
                    if (Input.GetMouseButtonDown(0))
                    {
						_onMoveMouseAfterClickDown = true;
						_previousMousePosition = Input.mousePosition;
                    }
                    // Scrolling up reports false and scrolling down reports true.
                    if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                    {
                        if (_onMouseScroll != null)
                            _onMouseScroll(false);
                    }
                    else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                    {
                        if (_onMouseScroll != null)
                            _onMouseScroll(true);
                    }
                }
                if (Input.GetMouseButtonUp(0))
                {
                    // Button-up is reported only for a release that ends a drag which started over
                    // the element.
                    if (_onMouseButtonUp != null && _onMoveMouseAfterClickDown)
                        _onMouseButtonUp();
                    _onMoveMouseAfterClickDown = false;
                }
                if (_onMoveMouseAfterClickDown)
                {
                    MouseMovement();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reports the movement since the last frame: moving from (100,200) to (110,195) gives
    /// (10,-5,0). On the press frame the delta is zero because _previousMousePosition was just set.
    /// </summary>
    private void MouseMovement()
    {
        Vector3 deltaMousePosition = new Vector3();

        deltaMousePosition = Input.mousePosition - _previousMousePosition;
        _previousMousePosition = Input.mousePosition;
        if (_onMouseClickAndMove != null)
            _onMouseClickAndMove(deltaMousePosition);
    }

    public void SetMove3DModelCallback(Callback<Vector3> mouseChangementPositionCallback, Callback buttonUpCallback, Callback<bool> scrollCallback)
    {
        _onMouseClickAndMove = mouseChangementPositionCallback;
        _onMouseButtonUp = buttonUpCallback;
        _onMouseScroll = scrollCallback;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        _mouseInsideUIElement = true;
    }


    public virtual void OnPointerExit(PointerEventData eventData)
    {
        _mouseInsideUIElement = false;
    }
}
