/*
 * Drives a paged list UI with a page-size label, a filter label, a sort pop-up, a search field,
 * three numbered page buttons with ellipsis markers, and an "a - b/total" range text. The page
 * size, filter, sort key and order are kept on the My3DplayerManager singleton and copied into
 * local fields, while the item count comes from GlobalModelManager.NumberMaxItems or from the
 * preview's count callback. The page count is the item count divided by the page size, rounded up.
 * Every user action ends in RequestFunctionWanted, which either asks the
 * PlayersSelectionViewPreview to paginate locally or asks GlobalModelManager for a backend
 * request. When a backend request finishes, the manager calls
 * UpadatePaginationUIAfterReceivedRequest, which reloads the state and redraws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// IUpdateSelectedHandler makes the EventSystem call OnUpdateSelected every frame while this object
/// is selected, which lets the Return key submit a search.
/// </summary>
public class PaginationSystemGenerate : MonoBehaviour , IUpdateSelectedHandler
{
    [Header("Limitation")]
    [SerializeField] private TextMeshProUGUI _limitNumberPlayerPerPageText;
    
    
    [Header("Filter User")]
    [SerializeField] private GameObject _filterPaginationTextObject;
    [SerializeField] private GameObject _filterAllTextObject;
    [SerializeField] private GameObject _filterViewerTextObject;
    [SerializeField] private GameObject _filterPlayerTextObject;
    [SerializeField] private GameObject _checkMarkGameObject;
    [SerializeField] private GameObject _spaceGameObject;
    [Header("Filter Coworker")]
    [SerializeField] private GameObject _filterPlayerCoworkerTextObject;
    [SerializeField] private GameObject _filterManualCoworkerTextObject;

    /// <summary>
    /// Holds the 1-based current page. Navigation and RequestFunctionWanted set it, and a backend
    /// callback that this component did not request resets it to 1.
    /// </summary>
    private int _currentPageOfPagination = 1;
    [Header("Page")]
    [SerializeField] private TextMeshProUGUI _previousPageViewerTextObject;
    [SerializeField] private TextMeshProUGUI _mainPageViewerTextObject;
    [SerializeField] private TextMeshProUGUI _nextPageViewerTextObject;    
    [SerializeField] private UINavigationButton _navigationButtonPageViewer;
    [SerializeField] private Button _firstNumberButton;
    [SerializeField] private Button _secondNumberButton;
    [SerializeField] private Button _thirdNumberButton;
    [SerializeField] private GameObject _etceteraPreviousGO;
    [SerializeField] private GameObject _etceteraNextGO;

    /// <summary>
    /// Set by CalculNumberPageMaxInFunctionOfFilterApply and used by every button rule below; it is
    /// 0 when there are no items.
    /// </summary>
    private int _numberPageMaxInFunctionOfFilterApply;
    private int _numberItemsMaxInFunctionOfFilterApply;

    [Header("Research")]
    [SerializeField] private Button _researchButton;
    [SerializeField] private TMP_InputField _currentResearchInputFieldTextMeshPro;
    
    /// <summary>
    /// Holds the search text as last edited. It is sent with each page navigation, so a search
    /// stays applied until the field is edited again.
    /// </summary>
    private string _currentResearch = "";

    [Header("Container text Pagination")]
    [SerializeField] private TextMeshProUGUI _containerTextNavigation;
    [SerializeField] private LanguageText _textLanguageTextNavigation;

    /// <summary>
    /// Cached localized prefix of the range text, refreshed by UpdateContainerTextNavigation.
    /// </summary>
    private string _basicFirstTextNavigation = "";
    /// <summary>
    /// When false, the next backend callback only sets this back to true and returns without
    /// redrawing.
    /// </summary>
    private bool _isNeedCallBackRequestDone = true;
    /// <summary>
    /// RequestFunctionWanted clears this flag. The callback resets the page to 1 only while it is
    /// true and then sets it again, so results of a request made here keep the requested page.
    /// </summary>
    private bool _isRequestFromBackEnd = true;

    [Header("Sort")]
    [SerializeField] private GameObject _popUpSortBy;
    [SerializeField] private Button _buttonName;
    [SerializeField] private GameObject _arrowName;
    [SerializeField] private Button _buttonCreationDate;
    [SerializeField] private GameObject _arrowCreationDate;
    [SerializeField] private Button _buttonModificationDate;
    [SerializeField] private GameObject _arrowModificationDate;
    [SerializeField] private Color32 _basicColorButton;

    
    private int _sorterFilterHolder = 2;

    [Header("Refresh")]
    [SerializeField] private GameObject _refreshTooltips;

    /// <summary>
    /// Default page size, used at start-up and by ResetPagination.
    /// </summary>
    private int _playerNumberMin = 8;
    
    
    private int _currentLimitPerPagePaginationViewer;
    private string _currentFilterPaginationViewer;
    private string _currentSortByPaginationViewer;
    private string _currentOrderPaginationViewer;
    /// <summary>
    /// Publication filter with three states: null for all, true for published and false for
    /// unpublished. It is passed to the current-user backend request and cycled by
    /// ChangeCheckMarkAndText.
    /// </summary>
    private bool? _isPublish;

    [Header("Element GameObject on prefab")]
    [SerializeField] private GameObject _sortBy = null;
    [SerializeField] private GameObject _filterCurrent = null;
    [SerializeField] private GameObject _researchBar = null;
    [SerializeField] private GameObject _researchButtonGameObejct = null;
    [SerializeField] private GameObject _limitNumber = null;
    [SerializeField] private GameObject _containerTextNavigationGameObject = null;
    [SerializeField] private GameObject _uiNavigationGameObject = null;
    [SerializeField] private GameObject _spacing = null;
    [SerializeField] private GameObject _refresh = null;
    [SerializeField] private GameObject _panelPlayerListReset = null;
    [SerializeField] private PlayersSelectionViewPreview _playersSelectionViewPreview;

    /// <summary>
    /// Cached in InitVariable. The "CustomSelected" trigger gives a button the current-page look
    /// whenever it is made non-interactable.
    /// </summary>
    private Animator _firstButtonAnimator;
    private Animator _secondButtonAnimator;
    private Animator _thirdButtonAnimator;
    

    /// <summary>
    /// Selects the request path in RequestFunctionWanted. The Local entry falls through to the
    /// current-user backend request when no preview is assigned.
    /// </summary>
    private enum FunctionWanted
    {
       GetPaginationInfoForCurrentUserBackend,
       GetPaginationInfoManualsForCurrentUserBackend,
       GetPaginationInfoPlayerForCoworkersBackend,
       GetPaginationInfoManualsForCoworkersBackend,
       GetPaginationInfoForCurrentUserLocal
    }

    /// <summary>
    /// InitVariable must run before InitUI, because InitUI reads the page count, the filter and the
    /// limit that InitVariable loads.
    /// </summary>
    private void Start()
    {
        InitVariable();
        InitUI();
        StartCoroutine(ForceLayoutRebuild());
        InitCallBackSubscrition();
    }

    private void InitVariable()
    {
        _currentLimitPerPagePaginationViewer = _playerNumberMin;

        // Loads the persisted limit, filter, sort, order and item count. It must run before the
        // page count is calculated from them.
        UpdateCurrentVariablePagiation();

        // For example, 20 items with a limit of 8 gives 2.5, which rounds up to 3 pages.
        CalculNumberPageMaxInFunctionOfFilterApply();

        _navigationButtonPageViewer.InitCallBack(OnClickFirstPage, OnClickPreviousPage, OnClickNextPage, OnClickLastPage);
        // The trailing 1, 1 arguments match those passed to CheckButtonNumberIsInteractable, so
        // the arrow buttons and the number buttons follow the same bounds.
        _navigationButtonPageViewer.CheckButtonIsInteractable(_numberPageMaxInFunctionOfFilterApply, _currentPageOfPagination, 1, 1);

        // Plain assignment, so this handler replaces any callback previously set on the manager.
        GlobalModelManager.Instance.RequestModelBackEndPlayerDone = UpadatePaginationUIAfterReceivedRequest;

        _firstButtonAnimator = _firstNumberButton.GetComponent<Animator>();
        _secondButtonAnimator = _secondNumberButton.GetComponent<Animator>();
        _thirdButtonAnimator = _thirdNumberButton.GetComponent<Animator>();

        // This sets FilterPaginationViewer, a separate property from the FilterPaginationFatclient
        // value read at start-up.
        My3DplayerManager.Instance.FilterPaginationViewer = "ALL";
    }

    private void InitUI()
    {
        InitFilterPagination();
        UpdateListNumberPlayerMaxPerPage();
        InitNumberPagePaginationText();

        // Deferred through Utils.TempoCoroutine. The pop-up is hidden and moved to the last
        // sibling of the main canvas so that it draws above the other UI.
        StartCoroutine(Utils.TempoCoroutine(InitObjectOutsideMainGameObject, 100));
        InitSortingPagination();

    }

    private void InitCallBackSubscrition()
    {
        // On a player-pref or UI reset, only InitUI runs again. The local fields and the page
        // count keep their current values.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(()=>
        {
            InitUI();
        }, true);
        
        // Paired with the removal in OnDisable.
        InternalLangManager.Instance.AddLanguageChangeDelegate(UpdateContainerTextNavigation);
    }

    /// <summary>
    /// Highlights the button for the stored sort key. Any other value, including null after a
    /// reset, leaves the colours and arrows as they are.
    /// </summary>
    private void InitSortingPagination()
    {
        switch (My3DplayerManager.Instance.SortByPaginationFatclient)
        {
            case "name":
                _arrowName.SetActive(true);
                _buttonName.image.color = _buttonName.colors.selectedColor;

                _buttonCreationDate.image.color = _basicColorButton;
                _buttonModificationDate.image.color = _basicColorButton;
                break;

            case "created" :
                _arrowCreationDate.SetActive(true);
                _buttonName.image.color = _basicColorButton;

                _buttonCreationDate.image.color = _buttonCreationDate.colors.selectedColor;
                _buttonModificationDate.image.color = _basicColorButton;
                break;

            case "lastUpdated":
                _arrowModificationDate.SetActive(true);
                _buttonName.image.color = _basicColorButton;

                _buttonCreationDate.image.color = _basicColorButton;
                _buttonModificationDate.image.color = _buttonCreationDate.colors.selectedColor;
                break;
        }

        CheckArrowOrientation();
    }

    /// <summary>
    /// Copies the language ID of the option matching the current filter onto the shared filter
    /// label. Any other filter value writes the initial value of languageIDFilter.
    /// </summary>
    private void InitFilterPagination()
    {
        string languageIDFilter = "";
        switch (_currentFilterPaginationViewer)
        {
            case "ALL":
                languageIDFilter = _filterAllTextObject.GetComponent<LanguageText>().LanguageID ;
                break;
            case "VIEWER":
                languageIDFilter = _filterViewerTextObject.GetComponent<LanguageText>().LanguageID ;
                break;
            case "PLAYER":
                languageIDFilter = _filterPlayerTextObject.GetComponent<LanguageText>().LanguageID ;
                break;
        }

        _filterPaginationTextObject.GetComponent<LanguageText>().LanguageID = languageIDFilter;
        _filterPaginationTextObject.GetComponent<LanguageText>().UpdateLanguageText();

    }

    private void UpdateListNumberPlayerMaxPerPage()
    {
        _limitNumberPlayerPerPageText.text = _currentLimitPerPagePaginationViewer.ToString();
    }

    /// <summary>
    /// With 1 page, the second and third buttons are hidden. With 2 pages, only the second is
    /// hidden, so the first and third buttons stand for pages 1 and 2.
    /// </summary>
    private void InitNumberPagePaginationText()
    {
        if (_numberPageMaxInFunctionOfFilterApply == 1)
        {
            _secondNumberButton.gameObject.SetActive(false);
            _thirdNumberButton.gameObject.SetActive(false);
        }
        else if(_numberPageMaxInFunctionOfFilterApply == 2)
        {
            _secondNumberButton.gameObject.SetActive(false);
        }

        // UpdatePaginationText below recomputes this marker at its end.
        if (_numberPageMaxInFunctionOfFilterApply < 3)
        {
            _etceteraNextGO.SetActive(false);
        }

        _currentPageOfPagination = 1;

        UpdatePaginationText();

        _etceteraPreviousGO.SetActive(false);
    }

    private void InitObjectOutsideMainGameObject()
    {
        _popUpSortBy.SetActive(false);
        Utils.SetAsLastSiblingOfMainCanvasWorldPositionStays(_popUpSortBy);
    }


    private void OnDisable()
    {
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(UpdateContainerTextNavigation);
    }

    /// <summary>
    /// Stores the new limit and requests page 1. The page count is recalculated when the preview
    /// reports the new item count in CallbackGetNumberPlayers.
    /// </summary>
    private void ChangeNumberPlayerViewerMaxPerPageShowOnList(int number)
    {
        _currentLimitPerPagePaginationViewer = number;
        My3DplayerManager.Instance.LimitPerPagePaginationFatclient = _currentLimitPerPagePaginationViewer;
        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, 1);
        UpdateListNumberPlayerMaxPerPage();
    }

    private void ChangeFilterShowOnList(string filter, bool isRefresh = false)
    {
        _currentFilterPaginationViewer = filter;
        My3DplayerManager.Instance.FilterPaginationFatclient = _currentFilterPaginationViewer;
        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, 1);
    }

    /// <summary>
    /// Coworker filters always go to the backend with a fixed page argument of 1. Any other string
    /// does nothing.
    /// </summary>
    private void ChangeFilterCoworkerShowOnList(string filter)
    {
        if (filter == "PLAYER_COWORKERS")
        {
            RequestFunctionWanted(FunctionWanted.GetPaginationInfoPlayerForCoworkersBackend, 1);
        }
        else if (filter == "MANUALS_COWORKERS")
        {
            RequestFunctionWanted(FunctionWanted.GetPaginationInfoManualsForCoworkersBackend, 1);
        }
    }

    /// <summary>
    /// Cycles the publication filter from all to published, then to unpublished, then back to all.
    /// It swaps the label ID and width and shows the check mark only while a filter is set.
    /// </summary>
    private void ChangeCheckMarkAndText()
    {
        if (!_isPublish.HasValue)
        {
            _filterAllTextObject.GetComponent<LanguageText>().LanguageID = "INTERNALM3PSYSAZA_PublicationPublishedWithS";
            _isPublish = true;
            _filterAllTextObject.GetComponent<LayoutElement>().minWidth = 120;
            _spaceGameObject.SetActive(false);
            _checkMarkGameObject.SetActive(true);
        }
        else if (_isPublish == true)
        {
            _filterAllTextObject.GetComponent<LanguageText>().LanguageID = "INTERNALM3PSYSAZA_PublicationUnPublishedWithS";
            _isPublish = false;
            _filterAllTextObject.GetComponent<LayoutElement>().minWidth = 120;
            _spaceGameObject.SetActive(false);
            _checkMarkGameObject.SetActive(true);
        }
        else if (_isPublish == false)
        {
            _filterAllTextObject.GetComponent<LanguageText>().LanguageID = "INTERNALM3PSYSAZA_All";
            _isPublish = null;
            _filterAllTextObject.GetComponent<LayoutElement>().minWidth = 170;
            _spaceGameObject.SetActive(true);
            _checkMarkGameObject.SetActive(false);
        }

        _filterAllTextObject.GetComponent<LanguageText>().UpdateLanguageText();
        Debug.Log("La publication est :"+_isPublish);
    }

    public void OnClickChangeNumberPlayerViewerMaxPerPageShowOnList(int number)
    {
        ChangeNumberPlayerViewerMaxPerPageShowOnList(number);
    }

    public void OnClickChangeFilterShowOnList(string filter)
    {
        ChangeFilterShowOnList(filter);
    }

    public void OnClickChangeFilterCoworkerShowOnList(string filter)
    {
        ChangeFilterCoworkerShowOnList(filter);
    }
    
    /// <summary>
    /// This handler and the last-page handler are wired to the navigation arrows in InitVariable.
    /// </summary>
    private void OnClickFirstPage()
    {
        NavigationThroughPagesSystems(1);
    }

    /// <summary>
    /// Previous and next do not clamp the page. The range is enforced by the interactability that
    /// CheckButtonIsInteractable sets on the arrows.
    /// </summary>
    public void OnClickPreviousPage()
    {
        NavigationThroughPagesSystems(_currentPageOfPagination - 1);
    }
    
    public void OnClickNextPage()
    {
        NavigationThroughPagesSystems(_currentPageOfPagination + 1);
    }

    private void OnClickLastPage()
    {
        int wantedIndexPercent = _numberPageMaxInFunctionOfFilterApply;
        NavigationThroughPagesSystems(wantedIndexPercent);
    }

    /// <summary>
    /// The three number buttons show a window of three pages. The first button shows the current
    /// page on page 1, current - 2 on the last page when there are more than 2 pages, and current -
    /// 1 otherwise. For example, with 5 pages and page 5 current, the window is 3,4,5 and this
    /// button leads to page 3.
    /// </summary>
    public void OnClickFirstNumberPage()
    {
        int pageOnClick;

        if (_currentPageOfPagination == 1)
        {
            pageOnClick = _currentPageOfPagination;
        }
        else if(_currentPageOfPagination == _numberPageMaxInFunctionOfFilterApply && _numberPageMaxInFunctionOfFilterApply > 2)
        {
            pageOnClick = _currentPageOfPagination - 2;
        }
        else
        {
            pageOnClick = _currentPageOfPagination - 1;
        }

        NavigationThroughPagesSystems(pageOnClick);
    }

    /// <summary>
    /// On page 1 the second button is page 2, on the last page it is last - 1, and elsewhere it is
    /// the current page in the middle of the window.
    /// </summary>
    public void OnClickSecondNumberPage()
    {
        int pageOnClick;

        if (_currentPageOfPagination == 1)
        {
            pageOnClick = _currentPageOfPagination + 1;
        }
        else if (_currentPageOfPagination == _numberPageMaxInFunctionOfFilterApply)
        {
            pageOnClick = _currentPageOfPagination - 1;
        }
        else
        {
            pageOnClick = _currentPageOfPagination;
        }

        NavigationThroughPagesSystems(pageOnClick);
    }

    public void OnClickThirdNumberPage()
    {
        // On page 1 with at least 3 pages the third button is page 3; otherwise it is current + 1.
        // For example, on page 1 of 2 the check 2 < 2 fails, so it leads to page 2.
        NavigationThroughPagesSystems((_currentPageOfPagination == 1 && _currentPageOfPagination+1 < _numberPageMaxInFunctionOfFilterApply) ? _currentPageOfPagination + 2 : _currentPageOfPagination + 1);
    }

    /// <summary>
    /// Moves to page 1 and redraws the buttons before requesting results for the current search.
    /// </summary>
    public void OnClickResearch()
    {
        NavigationThroughPagesSystems(1);

        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, _currentPageOfPagination, _currentResearch);
    }

    /// <summary>
    /// Only stores the text and enables the search button. The request waits for the button or for
    /// Return.
    /// </summary>
    public void OnEndEditResearchText(string stResearch)
    {
        _currentResearch = stResearch;
        _researchButton.interactable = true;
    }

    public void OnClickOpenClosePopUpSortBy()
    {
        _popUpSortBy.SetActive(!_popUpSortBy.activeSelf);
    }

    public void OnClickSorterBy(int sorterBy)
    {
        SortBy(sorterBy);
    }

    public void OnClickReset()
    {
        ResetPagination();
    }

    /// <summary>
    /// Uses the legacy Input manager, polled only while this object is the selected one.
    /// </summary>
    public void OnUpdateSelected(BaseEventData eventData)
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnClickResearch();
        }
    }
    
    
    /// <summary>
    /// Pulls the shared pagination state from the singletons into the local fields. The page count
    /// is not recalculated here; callers do that next.
    /// </summary>
    public void UpdateCurrentVariablePagiation()
    {
        _currentLimitPerPagePaginationViewer = My3DplayerManager.Instance.LimitPerPagePaginationFatclient;
        _currentFilterPaginationViewer = My3DplayerManager.Instance.FilterPaginationFatclient;
        _currentSortByPaginationViewer = My3DplayerManager.Instance.SortByPaginationFatclient;
        _currentOrderPaginationViewer = My3DplayerManager.Instance.OrderPaginationFatclient;

        _numberItemsMaxInFunctionOfFilterApply = GlobalModelManager.Instance.NumberMaxItems;

    }

    private void UpdatePaginationText()
    {
        _previousPageViewerTextObject.transform.parent.gameObject?.transform.parent.gameObject.SetActive(_currentPageOfPagination > 1 ? true : false);

        _nextPageViewerTextObject.transform.parent.gameObject.transform.parent.gameObject.SetActive(_currentPageOfPagination < _numberPageMaxInFunctionOfFilterApply ? true : false);
        _previousPageViewerTextObject?.transform.parent.gameObject?.transform.parent.gameObject?.SetActive(true);
        _nextPageViewerTextObject?.transform.parent.gameObject.transform.parent.gameObject.SetActive(true);

        // Chooses the labels and the highlight from the page count and the current page. The
        // interactability set in each case is then recomputed by CheckButtonNumberIsInteractable
        // below.
        if (_numberPageMaxInFunctionOfFilterApply == 1)
        {
            _firstNumberButton.interactable = false;
            _secondNumberButton.interactable = false;
            _thirdNumberButton.interactable = false;

            _etceteraPreviousGO.SetActive(false);
            _etceteraNextGO.SetActive(false);
        }
        else if (_currentPageOfPagination == 1)
        {
            if (_numberPageMaxInFunctionOfFilterApply == 2)
            {
                _firstNumberButton.interactable = false;
                _secondNumberButton.interactable = true;
                _thirdNumberButton.interactable = false;

                _etceteraPreviousGO.SetActive(false);
                _etceteraNextGO.SetActive(false);
            }
            else
            {
                _etceteraPreviousGO.SetActive(false);
                _firstNumberButton.interactable = false;
                _firstButtonAnimator.SetTrigger("CustomSelected");
                _secondNumberButton.interactable = true;
                _thirdNumberButton.interactable = true;

                
                // The "previous" text object is the first button's label, "main" is the second's
                // and "next" is the third's.
                _previousPageViewerTextObject.text = _currentPageOfPagination.ToString();

                if (_numberPageMaxInFunctionOfFilterApply > _currentPageOfPagination)
                {
                    _mainPageViewerTextObject.text = (_currentPageOfPagination + 1).ToString();
                }

                if (_numberPageMaxInFunctionOfFilterApply > _currentPageOfPagination + 1)
                {
                    _nextPageViewerTextObject.text = (_currentPageOfPagination + 2).ToString();
                }
            }
        }
        else if (_currentPageOfPagination == 2 && _numberPageMaxInFunctionOfFilterApply==2)
        {
            _firstNumberButton.interactable = true;
            _secondNumberButton.interactable = false;
            _thirdNumberButton.interactable = false;

            _etceteraPreviousGO.SetActive(false);
            _etceteraNextGO.SetActive(false);
        }
        else if (_currentPageOfPagination > 1 && _currentPageOfPagination < _numberPageMaxInFunctionOfFilterApply)
        {
            _etceteraPreviousGO.SetActive(_currentPageOfPagination > 2);

            _firstNumberButton.interactable = true;
            _secondNumberButton.interactable = false;
            _secondButtonAnimator.SetTrigger("CustomSelected");
            _thirdNumberButton.interactable = true;

            _previousPageViewerTextObject.text = (_currentPageOfPagination - 1).ToString();
            _mainPageViewerTextObject.text = _currentPageOfPagination.ToString();

            if (_numberPageMaxInFunctionOfFilterApply > _currentPageOfPagination)
            {
                _nextPageViewerTextObject.text = (_currentPageOfPagination + 1).ToString();
            }
        }
        else if (_currentPageOfPagination == _numberPageMaxInFunctionOfFilterApply)
        {
            _etceteraNextGO.SetActive(false);
            _etceteraPreviousGO.SetActive(_numberPageMaxInFunctionOfFilterApply>3);

            if (_numberPageMaxInFunctionOfFilterApply == 2)
            {
                _previousPageViewerTextObject.text = (_currentPageOfPagination - 1).ToString();
                _nextPageViewerTextObject.text = _currentPageOfPagination.ToString();
            }
            else
            {
                _firstNumberButton.interactable = true;
                _secondNumberButton.interactable = true;
                _thirdNumberButton.interactable = false;
                _thirdButtonAnimator.SetTrigger("CustomSelected");

                _previousPageViewerTextObject.text = (_currentPageOfPagination - 2).ToString();
                _mainPageViewerTextObject.text = (_currentPageOfPagination - 1).ToString();
                _nextPageViewerTextObject.text = _currentPageOfPagination.ToString();
            }
        }       
        // Runs after the case branches, so these rules decide the final interactable state of the
        // arrows and the number buttons.
        _navigationButtonPageViewer.CheckButtonIsInteractable(_numberPageMaxInFunctionOfFilterApply, _currentPageOfPagination, 1, 1);
        CheckButtonNumberIsInteractable(_numberPageMaxInFunctionOfFilterApply, _currentPageOfPagination, 1, 1);

        // For example, page 5 of 7 shows the ellipsis after the window (6 < 7), while page 6 of 7
        // hides it.
        _etceteraNextGO.SetActive(_currentPageOfPagination + 1 < _numberPageMaxInFunctionOfFilterApply);
    }

    /// <summary>
    /// Registered as the language-change delegate. It re-reads the localized prefix and rebuilds
    /// the range text for the current page.
    /// </summary>
    private void UpdateContainerTextNavigation()
    {
        if (_basicFirstTextNavigation != InternalLangManager.Instance.GetString(_textLanguageTextNavigation.LanguageID))
        {
            _basicFirstTextNavigation = InternalLangManager.Instance.GetString(_textLanguageTextNavigation.LanguageID);
        }

        UpdateContainerTextNavigationWithPage(_currentPageOfPagination);
    }

    /// <summary>
    /// For example, a limit of 8 on page 3 with 20 items gives first = 24 - 8 + 1 = 17 and last =
    /// min(20, 24) = 20, so the text reads "prefix 17 - 20/20". The total always comes from
    /// GlobalModelManager.NumberMaxItems.
    /// </summary>
    private void UpdateContainerTextNavigationWithPage(int pageClick)
    {
        int sumFirstNumber = _currentLimitPerPagePaginationViewer * pageClick - _currentLimitPerPagePaginationViewer + 1;
        int sumTwoNumber = (GlobalModelManager.Instance.NumberMaxItems < _currentLimitPerPagePaginationViewer * pageClick ? GlobalModelManager.Instance.NumberMaxItems : _currentLimitPerPagePaginationViewer * pageClick);

        _containerTextNavigation.text = _basicFirstTextNavigation + " " + sumFirstNumber.ToString() + " - " + (GlobalModelManager.Instance.NumberMaxItems < sumTwoNumber ? GlobalModelManager.Instance.NumberMaxItems.ToString() : sumTwoNumber.ToString()) + "/" + GlobalModelManager.Instance.NumberMaxItems.ToString();
    }

    /// <summary>
    /// Sets the page, redraws the buttons with the current page count, and then requests that page
    /// with the current search.
    /// </summary>
    private void NavigationThroughPagesSystems(int pageWanted)
    {
        _currentPageOfPagination = pageWanted;
        
        UpdatePaginationText();
        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, _currentPageOfPagination, _currentResearch);
    }

    /// <summary>
    /// Uses ceiling division. For example, 17 items at 8 per page is 2.125, which gives 3 pages.
    /// Zero items gives 0 pages.
    /// </summary>
    private void CalculNumberPageMaxInFunctionOfFilterApply()
    {
        float intermediateCacNumber = (float)_numberItemsMaxInFunctionOfFilterApply / (float)_currentLimitPerPagePaginationViewer;

            _numberPageMaxInFunctionOfFilterApply = (int)Math.Ceiling(intermediateCacNumber);
    }

    /// <summary>
    /// Runs when a backend request completes. It reloads the shared state, recalculates the page
    /// count, and redraws the buttons and the range text, in that order, because each step uses the
    /// values from the step before.
    /// </summary>
    private void UpadatePaginationUIAfterReceivedRequest()
    {
        if (!_isNeedCallBackRequestDone) 
        {
            _isNeedCallBackRequestDone = true;
            return; 
        }

        if (_isRequestFromBackEnd) _currentPageOfPagination = 1;
        _isRequestFromBackEnd = true;

        UpdateCurrentVariablePagiation();

        CalculNumberPageMaxInFunctionOfFilterApply();

        UpdatePaginationText();
        UpdateContainerTextNavigation();

    }

    /// <summary>
    /// Maps 0, 1 and 2 to the sort keys "name", "created" and "lastUpdated"; other values keep the
    /// current key. The order defaults to ASC when unset, and the current page is requested again.
    /// Arrow and colour state is only applied by InitSortingPagination.
    /// </summary>
    private void SortBy(int sorterFilter)
    {
        switch (sorterFilter)
        {
            case 0:
                My3DplayerManager.Instance.SortByPaginationFatclient = "name";
                break;

            case 1:
                My3DplayerManager.Instance.SortByPaginationFatclient = "created";
                break;

            case 2:
                My3DplayerManager.Instance.SortByPaginationFatclient = "lastUpdated";
                break;
        }

        if (My3DplayerManager.Instance.OrderPaginationFatclient == null)
        {
            My3DplayerManager.Instance.OrderPaginationFatclient = "ASC";
        }

        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, _currentPageOfPagination);
    }

    /// <summary>
    /// Toggles between ASC and DESC. It falls back to ASC when no order is set or when changeSorter
    /// is true, and defaults the sort key to lastUpdated when none is set.
    /// </summary>
    private void OrderChangePagination(bool changeSorter)
    {
        if (_currentOrderPaginationViewer != null && !changeSorter)
        {
            _currentOrderPaginationViewer = (_currentOrderPaginationViewer == "ASC" ? "DESC" : "ASC");
        }
        else
        {
             _currentOrderPaginationViewer = "ASC";
        }

        My3DplayerManager.Instance.OrderPaginationFatclient = _currentOrderPaginationViewer;

        if (My3DplayerManager.Instance.SortByPaginationFatclient == null)
        {
            My3DplayerManager.Instance.SortByPaginationFatclient = "lastUpdated";
        }

        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserLocal, _currentPageOfPagination);
    }

    /// <summary>
    /// Every call passes indexStart 1 and customNumberForDifferentCount 1. With more than 1 page,
    /// the first button is enabled past page 1, the second on page 1 or the last page, and the
    /// third while the current page is below the count and there are more than 2 pages. For
    /// example, on page 3 of 5 the first and third buttons are enabled and the second, showing page
    /// 3, is disabled. Each disabled button gets the "CustomSelected" trigger.
    /// </summary>
    private void CheckButtonNumberIsInteractable(int nbObjectInList, int indexObjectSelected, int indexStart = 1, int customNumberForDifferentCount = 0)
    {
        if (nbObjectInList > indexStart)
        {
            _firstNumberButton.interactable = (indexObjectSelected > customNumberForDifferentCount);
            if (!_firstNumberButton.IsInteractable())
            {
                _firstButtonAnimator.SetTrigger("CustomSelected");
            }

            _secondNumberButton.interactable = (_numberPageMaxInFunctionOfFilterApply > 1 && (indexObjectSelected == 1 || indexObjectSelected == _numberPageMaxInFunctionOfFilterApply));
            if (!_secondNumberButton.IsInteractable())
            {
                _secondButtonAnimator.SetTrigger("CustomSelected");
            }

            _thirdNumberButton.interactable = (indexObjectSelected < nbObjectInList - 1 + customNumberForDifferentCount && _numberPageMaxInFunctionOfFilterApply > 2);
            if (!_thirdNumberButton.IsInteractable())
            {
                _thirdButtonAnimator.SetTrigger("CustomSelected");
            }
        }
        else
        {
            _firstNumberButton.interactable = false;
            _firstButtonAnimator.SetTrigger("CustomSelected");
            _secondNumberButton.interactable = false;
            _secondButtonAnimator.SetTrigger("CustomSelected");
            _thirdNumberButton.interactable = false;
            _thirdButtonAnimator.SetTrigger("CustomSelected");
        }
    }

    /// <summary>
    /// ASC or an unset order turns the name arrow to 0 degrees and the date arrows to 180 degrees;
    /// DESC swaps them.
    /// </summary>
    private void CheckArrowOrientation()
    {
        Vector3 ifAsc = new Vector3(0, 0, _currentOrderPaginationViewer == "ASC" || _currentOrderPaginationViewer == null ? 0 : 180);
        Vector3 ifDesc = new Vector3(0, 0, _currentOrderPaginationViewer == "ASC" || _currentOrderPaginationViewer == null ? 180: 0);

        _arrowName.transform.rotation = Quaternion.Euler(ifAsc);
        _arrowCreationDate.transform.rotation = Quaternion.Euler(ifDesc);
        _arrowModificationDate.transform.rotation = Quaternion.Euler(ifDesc);
    }

    /// <summary>
    /// Writes the defaults to the manager and requests page 1 through ChangeFilterShowOnList. The
    /// local limit, sort and order fields pick up these defaults the next time
    /// UpdateCurrentVariablePagiation runs.
    /// </summary>
    private void ResetPagination()
    {
        My3DplayerManager.Instance.LimitPerPagePaginationFatclient = _playerNumberMin;
        My3DplayerManager.Instance.FilterPaginationFatclient = "ALL";
        My3DplayerManager.Instance.SortByPaginationFatclient = null;
        My3DplayerManager.Instance.OrderPaginationFatclient = null;

        _currentFilterPaginationViewer = My3DplayerManager.Instance.FilterPaginationFatclient;

        InitFilterPagination();
        ChangeFilterShowOnList(_currentFilterPaginationViewer, false);
    }

    /// <summary>
    /// Sets the page and clears _isRequestFromBackEnd before dispatching, so a backend callback
    /// keeps this page instead of resetting to 1. Only the current-user request forwards the page,
    /// the search and _isPublish; the other backend requests pass a fixed 1.
    /// </summary>
    private void RequestFunctionWanted(FunctionWanted functionWanted, int currentPage = 1, string currentSearch = null)
    {
        _currentPageOfPagination = currentPage;
        _isRequestFromBackEnd = false;
        switch (functionWanted)
        {   
            case FunctionWanted.GetPaginationInfoForCurrentUserBackend:
                
                GlobalModelManager.Instance.GetPaginationInfoForCurrentUser(ViewGlobal.Instance.UpdatePlayers, currentPage, currentSearch, _isPublish, 1);
                break;
            
            case FunctionWanted.GetPaginationInfoManualsForCurrentUserBackend:
                
                GlobalModelManager.Instance.GetPaginationInfoManualsForCurrentUser(ViewGlobal.Instance.UpdatePlayers, 1);
                break;

            case FunctionWanted.GetPaginationInfoPlayerForCoworkersBackend:
                
                GlobalModelManager.Instance.GetPaginationInfoPlayerForCoworkers(ViewGlobal.Instance.UpdatePlayers, 1);
                break;

            case FunctionWanted.GetPaginationInfoManualsForCoworkersBackend:

                GlobalModelManager.Instance.GetPaginationInfoManualsForCoworkers(ViewGlobal.Instance.UpdatePlayers, 1);
                break;
            
            case FunctionWanted.GetPaginationInfoForCurrentUserLocal:
                // Without a preview, the local request becomes the current-user backend request
                // with the same page and search.
                if (_playersSelectionViewPreview == null) goto case FunctionWanted.GetPaginationInfoForCurrentUserBackend;
                _playersSelectionViewPreview.ApplyPaginationToPlayers(currentPage, currentSearch, CallbackGetNumberPlayers);
                break;
        }
    }


    /// <summary>
    /// Takes the item count reported by the preview, then recalculates and redraws the page
    /// buttons. The range text is not updated here.
    /// </summary>
    private void CallbackGetNumberPlayers(int playersNumber)
    {
        _numberItemsMaxInFunctionOfFilterApply = playersNumber;
        CalculNumberPageMaxInFunctionOfFilterApply();
        UpdatePaginationText();
    }

    /// <summary>
    /// Toggling the navigation object on, off and on again, with 0.1 s scaled-time waits, makes
    /// Unity lay it out again once its sizes are known.
    /// </summary>
    private IEnumerator ForceLayoutRebuild()
    {
        _navigationButtonPageViewer.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        _navigationButtonPageViewer.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        _navigationButtonPageViewer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Requests the current page and search again from the backend, then redraws right away with
    /// the old page count; the callback recalculates the count once the results arrive.
    /// </summary>
    public void UpdatePageOnDeletingPlayer()
    {
        RequestFunctionWanted(FunctionWanted.GetPaginationInfoForCurrentUserBackend, _currentPageOfPagination, _currentResearch);
        UpdatePaginationText();
    }
}
