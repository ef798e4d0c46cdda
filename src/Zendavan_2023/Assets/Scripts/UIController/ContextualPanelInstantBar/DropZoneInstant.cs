/*
 * Makes a transform a target for DraggableInstant drags. Entering the zone moves the drag's
 * placeholder into it, leaving sends the placeholder back to the drag's original parent, and
 * dropping makes the zone the element's new parent at the end of the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropZoneInstant : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null)
        {
            return;
        }

        DraggableInstant d = eventData.pointerDrag.GetComponent<DraggableInstant>();
        if (d != null)
        {
            d.PlaceHolderParent = this.gameObject.transform;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null)
        {
            return;
        }

        DraggableInstant d = eventData.pointerDrag.GetComponent<DraggableInstant>();
        // Checks that the placeholder is still assigned here, so leaving this zone does not undo
        // an assignment made by another zone the pointer has since entered.
        if (d != null && d.PlaceHolderParent == this.gameObject.transform)
        {
            d.PlaceHolderParent = d.ParentToReturnTo;
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        DraggableInstant d = eventData.pointerDrag.GetComponent<DraggableInstant>();
        if (d != null)
        {
            // Only records the new parent; DraggableInstant.OnEndDrag does the reparenting.
            d.ParentToReturnTo = this.gameObject.transform;
        }
    }
}
