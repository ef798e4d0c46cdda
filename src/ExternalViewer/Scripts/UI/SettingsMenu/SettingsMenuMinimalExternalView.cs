/*
 * Drives the compact floating menu that steps through pages and cameras. Button clicks are
 * forwarded to ControlerExternalViewer, or to ViewExternalViewer when the call switches to the
 * full menu. SetPageMinimal and SetCameraMinimal receive the current lists and indexes, update the
 * 1-based labels, and set which arrow buttons are interactable. The page list panel component is
 * fetched on the first non-empty SetPageMinimal call. Adding a page first goes through an
 * unsaved-changes popup.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuMinimalExternalView : AbstractWindowView
{
    /// <summary>
    /// Offset from the parent's bottom-left corner once SetTranformpositionSettingMenuMinimal has
    /// set the anchors and pivot to zero.
    /// </summary>
    private Vector2 _defaultPositionNonMobile = new Vector2(40f, 28f);

    [Header("Pages")]
    [SerializeField] Button _previousPageButton;
    [SerializeField] Button _nextPageButton;
    [SerializeField] TextMeshProUGUI _currentPage;
    [SerializeField] Button _pagePanelButton;
    [SerializeField] GameObject _pagesListContainer;
    [SerializeField] GameObject _addPageGO;

    [Header("Camera")]
    [SerializeField] Button _previousCameraButton;
    [SerializeField] Button _nextCameraButton;
    [SerializeField] TextMeshProUGUI _currentCamera;
    [SerializeField] Button _focusCameraButton;
    [SerializeField] GameObject _addCameraGO;
    /// <summary>
    /// Resolved in SetPageMinimal. OnClickPagesSelectionPanelButton uses it, so it needs a prior
    /// SetPageMinimal call with at least one page.
    /// </summary>
    UIPagesSelectionPanelMinimalExternalView _UIPagesManagementPanelMinimalExternalViewer;

    #region player

    /// <summary>
    /// Page and camera navigation pass relative steps: +1 for next and -1 for previous.
    /// </summary>
    public void OnClickOpenNextPage()
    {
        ControlerExternalViewer.Instance.OpenPageWithAdding(1);
    }

    public void OnClikcOpenPreviousPage()
    {
        ControlerExternalViewer.Instance.OpenPageWithAdding(-1);
    }


    /// <summary>
    /// Closes the list after asking the controller to open the chosen page.
    /// </summary>
    public void OnClickOpenPageIndex(int m_currentPageIndex)
    {
        ControlerExternalViewer.Instance.OpenPageIndex(m_currentPageIndex);
        DisplayPageSelectionPanel(false);
    }

    public void OnClickPagesSelectionPanelButton()
    {
        DisplayPageSelectionPanel(!_pagesListContainer.activeSelf);
        _UIPagesManagementPanelMinimalExternalViewer.FocusOnTheCurrentPageOnOpeningPanel();
    }

    public void OnClickOutsideUi()
    {
        DisplayPageSelectionPanel(false);
    }


    /// <summary>
    /// Opens the full menu on the Cameras panel, marks the page as modified, then adds the camera.
    /// </summary>
    public void OnClickAddCamera()
    {
        ViewExternalViewer.Instance.SwitchBetweenGlobalMenuAndMinimalMenu(true, SettingsMenuExternalView.ExternalSettingPagePanel.Cameras, true);
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
        ControlerExternalViewer.Instance.AddNewCameraInCurrentPage();
    }


    /// <summary>
    /// Opens the full menu with no page panel. The new page is added only after any pending changes
    /// have been saved or discarded through the popup.
    /// </summary>
    public void OnClickAddPage()
    {
        ViewExternalViewer.Instance.SwitchBetweenGlobalMenuAndMinimalMenu(true, SettingsMenuExternalView.ExternalSettingPagePanel.None, false);
        CheckAndDisplayPopupIfModificationInCurrentPage(() =>
        {
            ControlerExternalViewer.Instance.AddAndOpenNewPage();
        });
    }


    public void OnClickOpenNextCamera()
    {
        ControlerExternalViewer.Instance.ChangeCameraWithAddingInCurrentPage(1);
    }

    public void OnClikcOpenPreviousCamera()
    {
        ControlerExternalViewer.Instance.ChangeCameraWithAddingInCurrentPage(-1);
    }

    public void OnClickSetCurrentCameraPosition()
    {
        ControlerExternalViewer.Instance.ForceCurrentCameraPosition();
    }
    #endregion

    #region Page
    public void SetPageMinimal(List<string> m_pagesList, int m_currentPageSelected)
    {

        // An empty list returns early and leaves the label, buttons and callbacks unchanged.
        if (m_pagesList.Count < 1)
        {
            return;
        }
        if (_UIPagesManagementPanelMinimalExternalViewer == null)
        {
            _UIPagesManagementPanelMinimalExternalViewer = _pagesListContainer.GetComponent<UIPagesSelectionPanelMinimalExternalView>();
        }
        Debug.Log(_UIPagesManagementPanelMinimalExternalViewer);
        _UIPagesManagementPanelMinimalExternalViewer.SetPageList(m_pagesList, m_currentPageSelected);
        // Registers the open-page and click-outside callbacks again on every call.
        _UIPagesManagementPanelMinimalExternalViewer.SetCallbacks(OnClickOpenPageIndex, OnClickOutsideUi);
        // The index is zero-based and the label is one-based, so selected index 2 shows "3".
        _currentPage.text = (1 + m_currentPageSelected).ToString();


        CheckButtonPageInteractable(m_pagesList.Count, m_currentPageSelected);
    }

    /// <summary>
    /// For example, 3 pages with index 2 give previous enabled (2 &gt;= 1) and next disabled (3
    /// &lt; 3 is false). The list button needs more than one page.
    /// </summary>
    private void CheckButtonPageInteractable(int m_numberPages, int m_currentPageSelected)
    {
        if (m_numberPages > 0)
        {
            _previousPageButton.interactable = m_currentPageSelected >= 1;
            _nextPageButton.interactable = (m_currentPageSelected + 1) < m_numberPages;
        }
        else
        {
            _previousPageButton.interactable = false;
            _nextPageButton.interactable = false;
        }
        _pagePanelButton.interactable = m_numberPages > 1;
    }

    public void DisplayPageSelectionPanel(bool m_show)
    {
        _pagesListContainer.SetActive(m_show);
    }
    #endregion

    #region Camera
    public void SetCameraMinimal(int m_nbCamera, int m_indexCameraSelected)
    {
        // The label stays empty when no camera is selected (a negative index) or the page has no
        // cameras.
        _currentCamera.text = m_indexCameraSelected < 0 || m_nbCamera == 0 ? "" : (1 + m_indexCameraSelected).ToString();
        CheckButtonCameraIsInteractable(m_nbCamera, m_indexCameraSelected);
    }

    /// <summary>
    /// With 3 cameras and index 0, previous is disabled and next is enabled (0 &lt; 2). With one
    /// camera both arrows are disabled, but focus stays enabled because at least one camera exists.
    /// </summary>
    private void CheckButtonCameraIsInteractable(int m_nbCamera, int m_indexCameraSelected)
    {
        if (m_nbCamera > 1)
        {
            _previousCameraButton.interactable = m_indexCameraSelected > 0;
            _nextCameraButton.interactable = m_indexCameraSelected < (m_nbCamera - 1);
        }
        else
        {
            _previousCameraButton.interactable = false;
            _nextCameraButton.interactable = false;
        }

        _focusCameraButton.interactable = m_nbCamera >= 1;
    }
    #endregion

    #region Tools  
    /// <summary>
    /// With pending modifications, one popup action saves the page and the other restores it. Both
    /// actions clear the modified flag before running the callback. With no modifications the
    /// callback runs at once.
    /// </summary>
    private void CheckAndDisplayPopupIfModificationInCurrentPage(Callback callback, string messageId = null)
    {
        if (ViewExternalViewer.Instance.HasCurrentPageModification)
        {
            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId != null ? messageId : "INTERNALM3PSYSAZA_SaveWarningPopUpExternal", () =>
            {
                ControlerExternalViewer.Instance.SaveCurrentPage();
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                callback?.Invoke();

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
    #endregion

    public void SetTranformpositionSettingMenuMinimal()
    {
        // Pivot and both anchors at zero make anchoredPosition an offset from the parent's
        // bottom-left corner.
        gameObject.GetComponent<RectTransform>().pivot = Vector2.zero;
        gameObject.GetComponent<RectTransform>().anchorMax = Vector2.zero;
        gameObject.GetComponent<RectTransform>().anchorMin = Vector2.zero;
        gameObject.GetComponent<RectTransform>().anchoredPosition = _defaultPositionNonMobile;
    }

    public void MoveMinimalMenuWithTreeView(float m_widthTreeView)
    {
        // Shifts the menu right by the tree view width. For example, width 300 gives (340, 28)
        // with the default offset.
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_widthTreeView + _defaultPositionNonMobile.x, _defaultPositionNonMobile.y);
    }

    public override void RaycastReceiverUIHandler(bool isRaycastTargetActivate)
    {
        base.RaycastReceiverUIHandler(isRaycastTargetActivate);
    }

    public override void OpacityHandler(bool isOpaque)
    {
        base.OpacityHandler(isOpaque);
    }
}
