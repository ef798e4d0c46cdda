// Shows a tooltip object (soToHide, usually a TooltipView) while the mouse is over this UI element and hides it when the mouse leaves.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowHideUIOnMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject soToHide;
    // While set, hovering shows nothing as long as the toggle of this element is on (or when it has no toggle).
    public bool showOnlyWhenToggleDisable = false;
    [HideInInspector]
    public bool isMouseStillOver = false;

    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseStillOver = true;
        if (!enabled || IsBlockedByToggle())
        {
            return;
        }
        ShowToolTip();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseStillOver = false;
        HideToolTip();
    }

    public void ForceToHideToolTip()
    {
        HideToolTip();
    }

    public void ForceToShowToolTip()
    {
        ShowToolTip();
    }

    public void EnableDisableScript(bool enable)
    {
        enabled = enable;
        if (!enable)
        {
            HideToolTip();
        }
    }

    private bool IsBlockedByToggle()
    {
        return showOnlyWhenToggleDisable && (_toggle == null || _toggle.isOn);
    }

    private void ShowToolTip()
    {
        if (soToHide == null)
        {
            return;
        }
        soToHide.SetActive(true);
        TooltipView tooltip = soToHide.GetComponent<TooltipView>();
        if (tooltip != null)
        {
            CommonCallbacks.ActiveTooltip(soToHide);
            tooltip.ShowTooltip();
        }
    }

    private void HideToolTip()
    {
        if (soToHide == null)
        {
            return;
        }
        TooltipView tooltip = soToHide.GetComponent<TooltipView>();
        if (tooltip != null && soToHide.activeInHierarchy)
        {
            tooltip.HideTooltip();
        }
        else
        {
            soToHide.SetActive(false);
        }
    }
}
