/*
 * Adds a check of the Button's interactable flag before the base enter logic and assumes a Button
 * on this GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CursorChangerButtonInteractable : CursorChanger
{
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (GetComponent<Button>().interactable)
        {
            base.OnPointerEnter(eventData);

        }
    }
}
