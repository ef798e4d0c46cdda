/*
 * On pointer enter, switches the global cursor through CursorSetter to the configured type. It
 * skips this when a Button on the same object is not interactable. On pointer exit, or on disable
 * after a change, the cursor is reset to Standard. _isActive records whether this component
 * changed the cursor, so OnDisable resets it only in that case.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CursorChanger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] CursorSetter.CursorType _cursorType = CursorSetter.CursorType.Hand;
    protected bool _isActive = false;
    
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if(gameObject.GetComponent<Button>() != null)
        {
            if (gameObject.GetComponent<Button>().IsInteractable())
            {
                CursorSetter.ChangeCursor(_cursorType);
                _isActive = true;
            }
        }
        else
        {
            CursorSetter.ChangeCursor(_cursorType);
            _isActive = true;
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        // Exit resets the cursor even when enter did not change it.
        CursorSetter.ResetCursor();
        _isActive = false;
    }

    protected void OnDisable()
    {
        if (_isActive)
        {
            CursorSetter.ResetCursor();
            _isActive = false;
        }
    }
}
