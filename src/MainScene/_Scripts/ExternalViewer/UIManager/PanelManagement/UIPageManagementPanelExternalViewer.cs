/*
 * Rebuilds the page list with the current page marked, and wires first, previous, next and last
 * navigation to OnClickOpenPageIndex. Duplicate, new and open go through
 * CheckAndDisplayPopupIfModificationInCurrentPage before calling ControlerExternalViewer.Instance.
 * Delete runs only after a validation popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPageManagementPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region FIELDS
    [SerializeField] private UINavigationButton _navigationButton;
     
    #endregion

    #region UI

    public void SetPageList(List<string> pages, int currentPageSelected)
    {
        if (_genericListExternalView == null)
        {
            InstanceGenericList();
        }
        ClearList();
        
        for (int i = 0; i < pages.Count; i++)
        {
            InstantiateElementList(pages[i], OnClickDeletePageIndex, OnClickOpenPageIndex, i == currentPageSelected);
        }

        // navigation button and camera
        _navigationButton.InitCallBack(() =>
        { OnClickOpenPageIndex(0); },
        () =>
        { OnClickOpenPageIndex(currentPageSelected - 1); },
        () =>
        { OnClickOpenPageIndex(currentPageSelected + 1); },
        () =>
        { OnClickOpenPageIndex(pages.Count - 1); });

        // Previous and next use currentPageSelected as it was captured when the list was built, so
        // with 5 pages and page 2 selected they open pages 1 and 3.
        _navigationButton.CheckButtonIsInteractable(pages.Count, currentPageSelected);
    }
    
    
    #endregion
    #region EVENT

    public void OnClickDuplicateButton()
    {
        CheckAndDisplayPopupIfModificationInCurrentPage(ControlerExternalViewer.Instance.DuplicateCurrentPage);
        // Scrolls to whatever GetCurrentPageIndex returns right after the popup check call.
        ForceScrollToCurentElement(ControlerExternalViewer.Instance.GetCurrentPageIndex(), true);
    }

    public void OnClickNewPageButton()
    {
        CheckAndDisplayPopupIfModificationInCurrentPage(ControlerExternalViewer.Instance.AddAndOpenNewPage);
        ForceScrollToCurentElement(ControlerExternalViewer.Instance.GetCurrentPageIndex(), true);
    }
    private void OnClickDeletePageIndex(int index)
    {
        // delete page
        AskUserValidationPopup(() => { ControlerExternalViewer.Instance.DeletePageIndex(index); });
    }
    /// <summary>
    /// Asking for the page already shown returns early, so neither the popup nor the scroll
    /// happens.
    /// </summary>
    private void OnClickOpenPageIndex(int index)
    {
        // no action if we have try to open the current page
        if (index == ControlerExternalViewer.Instance.GetCurrentPageIndex())
        {
            return;
        }

        CheckAndDisplayPopupIfModificationInCurrentPage(() =>
        {
            ControlerExternalViewer.Instance.OpenPageIndex(index);
        });
        ForceScrollToCurentElement(index, false);
    }
    public void CheckOpenPopUpModification(Callback callback, string messageId = default)
    {
        CheckAndDisplayPopupIfModificationInCurrentPage(callback);
    }
    #endregion
}
