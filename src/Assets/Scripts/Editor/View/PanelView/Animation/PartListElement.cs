// A row of the list of animated parts: clicking it selects that part in the 3D view and the tree view.
using UnityEngine;
using UnityEngine.EventSystems;

public class PartListElement : MonoBehaviour, IPointerClickHandler
{
    private GameObject _part;

    public void Init(GameObject part)
    {
        _part = part;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_part == null)
        {
            return;
        }
        Object3DElement element = AbstractControler.AbstractInstance.GetObject3DElementForGameObject(_part);
        if (element == null)
        {
            return;
        }
        AbstractControler.AbstractInstance.DeselectAllSelectedAndSelectObjects(element);
        AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
        AbstractControler.AbstractInstance.SelectItemInTreeView();
        if (AbstractControler.IsStepEditorMode)
        {
            ViewEditor.Instance.UpdateAnimationPanelWithCurrentSelection();
        }
    }
}
