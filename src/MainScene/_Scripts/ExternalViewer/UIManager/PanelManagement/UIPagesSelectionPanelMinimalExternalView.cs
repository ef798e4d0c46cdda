using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A compact page picker. It is sized for at most 8 rows and reports picks and clicks outside
/// itself through callbacks.
/// </summary>
public class UIPagesSelectionPanelMinimalExternalView : MonoBehaviour
{
    [SerializeField] private GameObject _prefabGameObjectPageButton;
    [SerializeField] private Transform _viewContentTransform;

    private int _currentPageIndex;
    private int _pageNumber;
    private RectTransform _rectTransform;
    private Callback<int> _onClickSelect;
    private Callback _onClickOutsideUI;

    private List<PageButtonMinimalExternalView> _pageButtonMinimalExternalViewList = new List<PageButtonMinimalExternalView>();
    private int _maxPagesToDisplay = 8;
    private int _spaceBetweenPanels = 20;
    private int _buttonHeight = 50;
    private int _buttonWidth = 340;

    private void OnClickSelectButton()
    {
        // Sendind choice for the poi array setter
        if (_onClickSelect != null)
        {
            _onClickSelect.Invoke(_currentPageIndex);
        }
    }

    /// <summary>
    /// Runs every frame. A left mouse release outside this rect fires the outside callback. The
    /// null camera suits a screen-space overlay canvas.
    /// </summary>
    private void Update()
    {
        // Checking for a click outside the UI
        if (Input.GetMouseButtonUp(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, null))
        {
            if (_onClickOutsideUI != null)
            {
                _onClickOutsideUI.Invoke();
            }
        }
    }

    /// <summary>
    /// Initiating the panel, by setting the list_poisName received in argument to the Panel, and instantiating the corresponding buttons
    /// </summary>
    /// <param name="m_pages"></param>
    /// <param name="m_currentPageSelected"></param>
    public void SetPageList(List<string> m_pages, int m_currentPageSelected)
    {
        // The count and index are stored before the buttons are built, because
        // FocusOnTheCurrentPageOnOpeningPanel reads them.
        _pageNumber = m_pages.Count;
        _currentPageIndex = m_currentPageSelected;
        ClearAllPagesButtonFromContainer();
        InstantiateAllPagesButtonInContainer(m_pages, m_currentPageSelected);
        FocusOnTheCurrentPageOnOpeningPanel();
    }

    public void SetCallbacks(Callback<int> m_PageIndexSetterMethod, Callback m_onClickOutsideUI)
    {
        _onClickSelect = m_PageIndexSetterMethod;
        _onClickOutsideUI = m_onClickOutsideUI;
    }

    /// <summary>
    /// Destroys every button object, then empties the list, so indices match the new pages.
    /// </summary>
    private void ClearAllPagesButtonFromContainer()
    {
        for (int i = 0; i < _pageButtonMinimalExternalViewList.Count; i++)
        {
            Destroy(_pageButtonMinimalExternalViewList[i].gameObject);
        }
        _pageButtonMinimalExternalViewList.Clear();
    }

    private void InstantiateAllPagesButtonInContainer(List<string> m_pages, int m_currentPageSelected)
    {
        // Adapting the panel to number of pages rendered
        ResizePageSelectionPanel(m_pages.Count);

        for (int i = 0; i < m_pages.Count; i++)
        {
            // Instantiating the PageButton and setting it's parent as the parent of the container to scroll bar. 
            GameObject buttonGO = Instantiate(_prefabGameObjectPageButton);
            buttonGO.transform.SetParent(_viewContentTransform);
            buttonGO.GetComponent<RectTransform>().sizeDelta = new Vector2(_buttonWidth, _buttonHeight);
            // The button component is added at runtime, so the prefab need not carry it.
            PageButtonMinimalExternalView pageButtonMinimalExternalView = buttonGO.AddComponent<PageButtonMinimalExternalView>();
            pageButtonMinimalExternalView.InitButton(m_pages[i], i, (i == m_currentPageSelected), SelectPage);

            // Adding the button to list
            _pageButtonMinimalExternalViewList.Add(pageButtonMinimalExternalView);
        }
    }

    /// <summary>
    /// Changes the color of the Selected Poi Button
    /// </summary>
    /// <param name="m_selectedPageId"></param>
    private void SelectedButtonFocus(int m_selectedPageId)
    {
        for (int i = 0; i < _pageButtonMinimalExternalViewList.Count; i++)
        {
            _pageButtonMinimalExternalViewList[i].SetButton((i == m_selectedPageId));
        }
    }

    /// <summary>
    /// Shifts the Scroll view's content so that the current selected interactable Poi button is in the 1st slot 
    /// </summary>
    public void FocusOnTheCurrentPageOnOpeningPanel()
    {
        // Scrolls only when there are more pages than fit. The content moves up by the rows past
        // the window. Example: 12 pages, index 10 gives (11 - 8) * 50 = 150. Any index up to 7
        // gives 0.
        if (_pageNumber > _maxPagesToDisplay)
        {
            _viewContentTransform.localPosition = new Vector3(0, (_currentPageIndex + 1 > _maxPagesToDisplay) ? (_currentPageIndex + 1 - _maxPagesToDisplay) * _buttonHeight : 0f, 0);
        }
    }

    /// <summary>
    /// Select the page with the index Pick to being current 
    /// </summary>
    /// <param name="m_selectedPageIndex"></param>
    public void SelectPage(int m_selectedPageIndex)
    {
        // Updates the highlight first, then sends the index to the select callback if one is set.
        _currentPageIndex = m_selectedPageIndex;
        SelectedButtonFocus(_currentPageIndex);
        OnClickSelectButton();
    }

    /// <summary>
    /// Resizes the Panel depending upon the poi Numbers
    /// </summary>
    /// <param name="m_pagesNumber"></param>
    private void ResizePageSelectionPanel(int m_pagesNumber)
    {
        // Shows at most 8 rows; the height is 20 + 50 per row. Example: 3 pages gives 170 high.
        // Then x = (340 - 170) / 2 = 85 and y = 50 + 150 / 2 = 125, using integer division.
        m_pagesNumber = m_pagesNumber > _maxPagesToDisplay ? _maxPagesToDisplay : m_pagesNumber;
        _rectTransform = _rectTransform == null ? gameObject.GetComponent<RectTransform>() : _rectTransform;
        _rectTransform.sizeDelta = new Vector2(_buttonWidth, _spaceBetweenPanels + _buttonHeight * m_pagesNumber);
        _rectTransform.localPosition = new Vector3((_buttonWidth > 170) ? (_buttonWidth - 170) / 2 : 0, 50 + (_buttonHeight * m_pagesNumber) / 2, 0);
    }

    public int GetCurrentPageIndex()
    {
        return _currentPageIndex;
    }
}
