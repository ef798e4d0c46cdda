/*
 * Provides a base behaviour for settings panels that hold one generic list, created from a prefab
 * as a child of the panel. Subclasses call InstanceGenericList first, and only then add, clear or
 * select elements. Every later call goes through the same _genericListExternalView reference. The
 * popup helpers read and clear the page modification flag kept by ViewExternalViewer, and call
 * ControlerExternalViewer to save or restore the page before running the caller's continuation.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbstractUIPanelExternalViewer : MonoBehaviour
{
    [Header("Prefab inside panel")]
    [SerializeField] private GameObject _prefabGameObjectGenericListExternalViewer;
    protected DynamicListSettingMenuExternalView _genericListExternalView;

    /// <summary>
    /// Replaces the stored list reference with a fresh instance under this panel. The sibling index
    /// sets where it sits among the panel's children, so 0 puts it first.
    /// </summary>
    protected virtual void InstanceGenericList(int siblingIndex = 0)
    {
        _genericListExternalView = Instantiate(_prefabGameObjectGenericListExternalViewer, gameObject.transform).GetComponent<DynamicListSettingMenuExternalView>();
        _genericListExternalView.gameObject.transform.SetSiblingIndex(siblingIndex);
    }

    protected virtual void InstantiateElementList(string name, Callback<int> callbackDelete = null, Callback<int> callbackSelect = null,bool isSelected = false, bool isSelectable = true)
    {
        // Both element helpers call the same list method, and the icon flag tells them apart:
        // false here, with a null sprite.
        _genericListExternalView.InstantiateFullElementList(name, callbackDelete, callbackSelect, isSelected, isSelectable, false, null);
    }

    protected virtual void InstantiateElementListWithIcon(string name, Callback<int> callbackDelete = null, Callback<int> callbackSelect = null, bool isSelected = false, bool isSelectable = true, Sprite iconSprite = null)
    {
        _genericListExternalView.InstantiateFullElementList(name, callbackDelete, callbackSelect, isSelected, isSelectable, true, iconSprite);
    }

    protected void ClearList()
    {
        if(_genericListExternalView != null)
            _genericListExternalView.ClearList();
    }

    protected List<BasicElementListSettingMenuExternalView> GetAllElementInList()
    {
        // Returns null while no list has been instanced.
        return _genericListExternalView?.ListOfBasicElement;
    }

    protected void SelectElementIndexInList(int index)
    {
        // When the list is null, the null-conditional makes the comparison false, so the loop
        // simply does not run. Each element is set selected or deselected, so at most one stays
        // selected.
        for (int i = 0; i < _genericListExternalView?.ListOfBasicElement.Count; i++)
        {
            _genericListExternalView.ListOfBasicElement[i].SetElementAsSelected(i == index);
        }
    }

    public void ForceScrollToCurentElement(int index, bool isTempNeed = false)
    {
        // Scrolling is skipped unless the settings menu is open and this panel is active.
        if (ViewExternalViewer.Instance.SettingMenuIsOpen() && gameObject.activeSelf)
        {
            _genericListExternalView.ForceScrollToCurentElement(index, isTempNeed);
        }
    }

    protected void CheckAndDisplayPopupIfModificationInCurrentPage(Callback callback, string messageId = null)
    {
        if (ViewExternalViewer.Instance.HasCurrentPageModification)
        {
            // One popup action saves and the other restores. Both clear the modification flag and
            // then run the callback, so the caller's continuation runs whichever choice is made.
            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId ?? "INTERNALM3PSYSAZA_SaveWarningPopUpExternal", () =>
            {
                ControlerExternalViewer.Instance.SaveCurrentPage();
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                callback?.Invoke();;
            }, () =>
            {
                ControlerExternalViewer.Instance.RestoreCurrentPage(null);
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                callback?.Invoke();
            }, "INTERNALM3PSYSAZA_CancelModifications", "INTERNALM3PSYSAZA_Save");
        }
        else
        {
            callback?.Invoke();
        }
    }

    protected void AskUserValidationPopup(Callback callback, string messageId = null)
    {
            // Null is passed as the second action, so only the confirm choice runs the callback.
            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId ?? "INTERNALM3PSYSAZA_SaveWarningPopUpExternal", callback, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    protected void SetCurrentPageAsModified()
    {
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
    }

    /// <summary>
    /// Keeps the first and last letterLeftRight characters around "[...]". With the defaults (28,
    /// half of it rounded, which is 14), a 40-character name becomes 14 + 5 + 14 = 33 characters.
    /// letterLeftRight must not exceed the name's length.
    /// </summary>
    protected string ShotenNameInTwo(string nameWantedShorten, int sizeToCut = 28, int letterLeftRight = -1)
    {
        if(letterLeftRight == -1)
        {
            letterLeftRight = Mathf.RoundToInt(sizeToCut / 2f);
        }
        if (!string.IsNullOrEmpty(nameWantedShorten) && nameWantedShorten.Length > sizeToCut)
        {
            nameWantedShorten = nameWantedShorten.Remove(letterLeftRight, nameWantedShorten.Length - letterLeftRight).Insert(letterLeftRight, "[...]" + nameWantedShorten.Substring(nameWantedShorten.Length - letterLeftRight, letterLeftRight));
        }
        return nameWantedShorten;
    }
}
