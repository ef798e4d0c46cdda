// The right-click context menu of the 3D selection: shows its PopupSelectionPanel at the mouse, can be dragged and pinned, and closes on demand.
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class RightClickPopup : MonoBehaviour
{
    [SerializeField]
    private PopupSelectionPanel _popupSelectionPanel;
    [SerializeField]
    private Toggle _pinToggle;

    private DraggablePopup _draggablePopup;

    public void Init()
    {
        if (_popupSelectionPanel == null)
        {
            _popupSelectionPanel = GetComponentInChildren<PopupSelectionPanel>(true);
        }
        _draggablePopup = GetComponent<DraggablePopup>();
        if (_draggablePopup == null)
        {
            _draggablePopup = gameObject.AddComponent<DraggablePopup>();
        }
        if (_pinToggle != null)
        {
            _pinToggle.SetIsOnWithoutNotify(false);
        }
        gameObject.SetActive(false);
    }

    public void ShowPopupWindow(bool setVisible)
    {
        if (!setVisible)
        {
            ClosePopUp();
            return;
        }
        gameObject.SetActive(true);   // first: the panel looks up its buttons' labels, which an inactive popup would hide
        if (_popupSelectionPanel != null && _popupSelectionPanel.SetPopUp(AbstractControler.AbstractInstance.SelectedObjects, this))
        {
            transform.SetAsLastSibling();
            _draggablePopup.SetPositionPopupOnMousePosition();
        }
        else
        {
            ClosePopUp();
        }
    }

    public void ClosePopUp()
    {
        if (_pinToggle != null)
        {
            _pinToggle.SetIsOnWithoutNotify(false);
        }
        if (_draggablePopup != null && IsPopupVisible())
        {
            _draggablePopup.ClosePopup();
        }
        gameObject.SetActive(false);
    }

    public bool IsPopupVisible()
    {
        return gameObject.activeSelf;
    }

    public bool IsInPopUp()
    {
        return IsPopupVisible() && _draggablePopup != null && _draggablePopup.IsInPopup;
    }

    // "Pinned": the popup stays open when the user clicks elsewhere.
    public bool IsPopupPingled()
    {
        return IsPopupVisible() && _pinToggle != null && _pinToggle.isOn;
    }

    public void RepositionUIPopUp()
    {
        if (_draggablePopup != null)
        {
            _draggablePopup.RepositionUIPopUp();
        }
    }
}
