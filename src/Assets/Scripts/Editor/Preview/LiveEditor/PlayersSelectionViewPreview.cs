/*
 * Builds and manages a list of project entries and sample entries, pages it, and drives the side
 * panels and overlay used to add a project by publication code. Init reads the merged project list
 * from LocalProjectsManager and creates one prefab instance per project into _players, and
 * DisplaySamplePlayers appends sample instances fetched from GlobalModelManager to that same list.
 * ApplyPaginationToPlayers copies _players, filters, searches and sorts the copy using settings on
 * My3DplayerManager, then activates only the current page. Container heights cached in Awake are
 * the baselines for every later resize, so Awake must run before Init, RectifySampleUISize or
 * ResetUISize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

public class PlayersSelectionViewPreview : MonoBehaviour
{
    [SerializeField] private GameObject _firstTimePopup;
    [SerializeField] private GameObject _samplePlayersPanel;
    [SerializeField] private GameObject _samplePlayersContainer;
    [SerializeField] private GameObject _playersPanelGO;
    [SerializeField] private GameObject _playersContainer;
    [SerializeField] private GameObject _playerPrefab;
    [SerializeField] private GameObject _playerSamplePrefab;
    [SerializeField] private Button _codeValidationButton;
    [SerializeField] private TMP_InputField _InputFieldWithPlayerVR;
    [SerializeField] private TMP_InputField _InputFieldWithoutPlayerVR;
    [SerializeField]
    private GameObject _WithPlayerParentVR;
    [SerializeField]
    private PlayerViewPreview _SidePanelPlayerVR;
    /// <summary>
    /// Holds both project instances and sample instances, so DestroyExistingPlayers and pagination
    /// act on both kinds.
    /// </summary>
    private List<PlayerViewPreview> _players = new List<PlayerViewPreview>();
    private CanvasScalerCustom _customCanvasScaler;
    /// <summary>
    /// The only validity rule for a publication code is this exact length; content is not checked.
    /// </summary>
    private int _publicationCodeLength = 9;
    /// <summary>
    /// Set by OnPublicationCodeFieldChanged and read by OnEndEditPublicationNumber, so it reflects
    /// the most recent edit.
    /// </summary>
    private bool _isPublicationCodeValid = false;

    [SerializeField] private GameObject _productsMenuGO;
    [SerializeField] private GameObject _addNewPlayerViewerGO;
    [SerializeField] private Transform _belowDarkBackgroundTransform;
    [SerializeField] private Transform _aboveDarkBackgroundTransform;
    [SerializeField] private GameObject _darkBackgroundGO;
    [SerializeField] private Button _addPlayerCodeValidationButton;
    [SerializeField] private RightPanelAnimationPreview _rightPanelAnimationPreview;
    [SerializeField] private GameObject _addNewPlayerButton;
    [SerializeField] private GameObject _backButton;

    [SerializeField] private RectTransform _bodyContainer;
    [SerializeField] private GameObject _welcomePageWallpaperGO;
    [SerializeField] private PlayerViewPreview _playerViewPreview;

    /// <summary>
    /// These three heights are read from the layout in Awake and serve as the minimum sizes that
    /// RectifySampleUISize grows from and ResetUISize returns to.
    /// </summary>
    private float _sampleContainerMinHeight;
    private float _bodyContainerMinHeight;
    private float _sampleParentContainerMinHeight;

    [SerializeField] private Button _forceUpdateViewerFatClientButton;

    /// <summary>
    /// Working copy for the current pagination pass; it is rebuilt from _players on every call so
    /// filtering never removes entries from _players itself.
    /// </summary>
    private List<PlayerViewPreview> _playersToDisplay = new List<PlayerViewPreview>();

    private void Awake()
    {
        // Caching these before any entries are instantiated captures the empty-layout heights used
        // as minimums.
        _sampleContainerMinHeight = _samplePlayersContainer.GetComponent<RectTransform>().rect.height;
        _sampleParentContainerMinHeight = _samplePlayersContainer.transform.parent.GetComponent<RectTransform>().rect.height;
        _bodyContainerMinHeight = _bodyContainer.rect.height;
        // The background image address is the configured download base followed by the file name
        // held by My3DplayerManager; SetImageToTexture2D applies the result to the wallpaper
        // object.
        ResourcesManager.backendCommunicator.GetTexture2DByURL(EditorConfigConst.M3PURLDL + My3DplayerManager.Instance.my3DviewerBackgroundImage, _welcomePageWallpaperGO, SetImageToTexture2D);
        _forceUpdateViewerFatClientButton.gameObject.SetActive(true);
        SetListenerButtonRefreshFatClient(() =>
        {
            // The refresh coroutine receives SetFakeOfflineInternetToFalse, the Initialization
            // enumerator and SetFakeOfflineInternetToTrue, so the helper can run the project
            // initialization between the two offline-flag changes.
            StartCoroutine(Utils.CoroutineWithBeforeAndAfterCallbacks(LocalProjectsManager.Instance.SetFakeOfflineInternetToFalse, LocalProjectsManager.Instance.Initialization(), LocalProjectsManager.Instance.SetFakeOfflineInternetToTrue));
        }); 
    }

    public void Init()
    {
        // Sizes go back to their cached minimums first, so a layout enlarged for sample entries
        // does not persist.
        ResetUISize();
        _customCanvasScaler = gameObject.GetComponent<CanvasScalerCustom>();
        ProjectListModel mergedProject = LocalProjectsManager.Instance.GetMergedList();
        // With a null merged list or project collection, neither the first-time popup nor the
        // players panel is changed.
        if (mergedProject != null && mergedProject.m_Projects != null)
        {
            if (mergedProject.m_Projects.Count == 0)
            {
                _playersPanelGO.SetActive(false);
                ShowHideFirstTimePopup(true);
            }
            else
            {
                ShowHideFirstTimePopup(false);
                CreatePlayers(mergedProject.m_Projects);
            }
        }
        // Passing false only hides the sample panel and back button and shows the add button; the
        // other panels keep the state set above.
        ShowHideSamplePanel(false);
    }

    public void ShowHideFirstTimePopup(bool show = true)
    {
        // The code validation button becomes non-interactive whenever the popup is shown or
        // hidden, so a code has to be typed again to enable it.
        _codeValidationButton.interactable = false;
        _firstTimePopup.SetActive(show);
    }

    public void CreatePlayers(List<ProjectModel> players)
    {
        // The panel is shown even for a null or empty list, in which case it ends up with no
        // entries.
        _playersPanelGO.SetActive(true);
        // Clears every entry in _players, including sample entries, before the new project entries
        // are created.
        DestroyExistingPlayers();
        if (players != null && players.Count > 0)
        {
            foreach (ProjectModel player in players)
            {
                InstantiatePlayer(player);
            }
        }
    }

    private void InstantiatePlayer(ProjectModel playerModel)
    {
        PlayerViewPreview playerInstance = Instantiate(_playerPrefab, _playersContainer.transform).GetComponent<PlayerViewPreview>();
        // The false flag marks a list entry, as opposed to the VR side panel, which passes true.
        playerInstance.SetPlayer(playerModel, false);
        _players.Add(playerInstance);
    }

    //Applies all pagination for search, filters, order and pages
    public void ApplyPaginationToPlayers(int currentPage = 1, string currentSearch = null, Callback<int> callbackNumberOfElements = null)
    {
        // Go back all paramters to basic values
        _playersToDisplay.Clear();
        // Example with a limit of 10 per page, page 2 and 14 matching entries: indices 10 to 13
        // are shown at sibling positions 0 to 3, and the loop stops when index 14 reaches the
        // count. currentPage is 1-based.
        _playersToDisplay = new List<PlayerViewPreview>(_players);

        // Apply filters, search and order
        FilterPagination();
        // Filtering runs before the search, and sorting runs last, so only surviving entries are
        // ordered.
        SearchPagination(currentSearch);
        SortPagination();

        // Degactivate all player game objects and display as many as needed based on current page and limit per page
        foreach (PlayerViewPreview p in _players)
        {
            // Every entry is hidden, including those removed by filter or search, so only the
            // current page stays visible afterward.
            p.gameObject.SetActive(false);
        }
        for (int i = 0; i < My3DplayerManager.Instance.LimitPerPagePaginationFatclient; i++)
        {
            if ((i + (currentPage - 1) * My3DplayerManager.Instance.LimitPerPagePaginationFatclient) >= _playersToDisplay.Count)
            {
                break;
            }
            // Setting the sibling index makes the on-screen order match the sorted order within
            // the container.
            _playersToDisplay[i + (currentPage - 1) * My3DplayerManager.Instance.LimitPerPagePaginationFatclient].transform.SetSiblingIndex(i);
            _playersToDisplay[i + (currentPage - 1) * My3DplayerManager.Instance.LimitPerPagePaginationFatclient].gameObject.SetActive(true);
        }

        // Return number of elements for the paginator (function to create paginator buttons based on total)
        if (callbackNumberOfElements != null)
        {
            // The callback receives the filtered total, not the page size, so the paginator can
            // work out how many pages exist.
            callbackNumberOfElements(_playersToDisplay.Count);
        }
    }

    private void SearchPagination(string currentSearch)
    {
        // A null search keeps every entry; an empty string also keeps every entry, since every
        // name contains it.
        if (currentSearch != null)
        {
            // Iterating backward lets removals happen without shifting the indices still to be
            // visited.
            for (int i = _playersToDisplay.Count - 1; i >= 0; i--)
            {
                // Example, if currentSearch for name is "anua", do not keep the player in the list if not contains "anua" as name value
                if (!_playersToDisplay[i].Name.Contains(currentSearch))
                {
                    _playersToDisplay.Remove(_playersToDisplay[i]);
                }
            }
        }
    }

    private void FilterPagination()
    {
        // Each case removes entries whose project model fails the matching type test; "ALL" or any
        // unrecognized value leaves the list unchanged.
        switch (My3DplayerManager.Instance.FilterPaginationFatclient)
        {
            case "VIEWER":
                for (int i = _playersToDisplay.Count - 1; i >= 0; i--)
                {
                    if (!_playersToDisplay[i].projectModel.IsViewer())
                    {
                        _playersToDisplay.Remove(_playersToDisplay[i]);
                    }
                }
                break;
            case "PLAYER":
                for (int i = _playersToDisplay.Count - 1; i >= 0; i--)
                {
                    if (!_playersToDisplay[i].projectModel.IsPlayer())
                    {
                        _playersToDisplay.Remove(_playersToDisplay[i]);
                    }
                }
                break;
            case "MANUALS":
                for (int i = _playersToDisplay.Count - 1; i >= 0; i--)
                {
                    if (!_playersToDisplay[i].projectModel.IsManual())
                    {
                        _playersToDisplay.Remove(_playersToDisplay[i]);
                    }
                }
                break;
            case "ALL":
            default:
                return;
        }
    }

    private void SortPagination()
    {
        // A null sort key keeps the order produced by filtering and search, which is the order of
        // _players.
        if (My3DplayerManager.Instance.SortByPaginationFatclient == null)
        {
            return;
        }

        // Entries are paired with their sort key in a dictionary, the pairs are ordered by key
        // value, and the list is refilled by enumerating the rebuilt dictionary.
        Dictionary<PlayerViewPreview, string> dicoOrderName;
        Dictionary<PlayerViewPreview, double> dicoOrder;
        switch (My3DplayerManager.Instance.SortByPaginationFatclient)
        {
            case "name":
                dicoOrderName = new Dictionary<PlayerViewPreview, string>();
                foreach (PlayerViewPreview pm in _playersToDisplay)
                {
                    dicoOrderName.Add(pm, pm.Name);
                }
                // Any value other than "ASC", including null, sorts in descending order.
                if (My3DplayerManager.Instance.OrderPaginationFatclient == "ASC")
                {
                    dicoOrderName = dicoOrderName.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                else
                {
                    dicoOrderName = dicoOrderName.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                _playersToDisplay.Clear();
                foreach (KeyValuePair<PlayerViewPreview, string> keyValue in dicoOrderName)
                {
                    _playersToDisplay.Add(keyValue.Key);
                }
                break;
            case "created":
                dicoOrder = new Dictionary<PlayerViewPreview, double>();
                foreach (PlayerViewPreview pm in _playersToDisplay)
                {
                    // The "created" order uses lastUpdatedDocumentId as its key.
                    dicoOrder.Add(pm, pm.projectModel.lastUpdatedDocumentId);
                }
                if (My3DplayerManager.Instance.OrderPaginationFatclient == "ASC")
                {
                    dicoOrder = dicoOrder.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                else
                {
                    dicoOrder = dicoOrder.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                _playersToDisplay.Clear();
                foreach (KeyValuePair<PlayerViewPreview, double> keyValue in dicoOrder)
                {
                    _playersToDisplay.Add(keyValue.Key);
                }
                break;
            case "lastUpdated":
                dicoOrder = new Dictionary<PlayerViewPreview, double>();
                foreach (PlayerViewPreview pm in _playersToDisplay)
                {
                    // The "lastUpdated" order uses the value returned by GetLastModification.
                    dicoOrder.Add(pm, pm.projectModel.GetLastModification());
                }
                if (My3DplayerManager.Instance.OrderPaginationFatclient == "ASC")
                {
                    dicoOrder = dicoOrder.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                else
                {
                    dicoOrder = dicoOrder.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                }
                _playersToDisplay.Clear();
                foreach (KeyValuePair<PlayerViewPreview, double> keyValue in dicoOrder)
                {
                    _playersToDisplay.Add(keyValue.Key);
                }
                break;
            // An unrecognized sort key leaves the list unchanged.
            default:
                break;
        }
    }

    public void DestroyExistingPlayers()
    {
        if (_players != null && _players.Count > 0)
        {
            foreach (PlayerViewPreview player in _players)
            {
                // Destroy is deferred until the end of the frame, so the objects still exist
                // briefly after _players is cleared.
                Destroy(player.gameObject);
            }
        }
        _players.Clear();
    }

    /// <summary>
    /// Example: a 9-character entry sets the flag and enables both validation buttons, and an
    /// 8-character one clears the flag and disables them. A button that is inactive at that moment
    /// keeps its previous interactable state.
    /// </summary>
    public void OnPublicationCodeFieldChanged(string publicationCode)
    {
        if (publicationCode.Length == _publicationCodeLength)
        {
            _isPublicationCodeValid = true;
            if (_codeValidationButton.gameObject.activeSelf)
            {
                _codeValidationButton.interactable = true;
            }
            if (_addPlayerCodeValidationButton.gameObject.activeSelf)
            {
                _addPlayerCodeValidationButton.interactable = true;
            }
        }
        else
        {
            _isPublicationCodeValid = false;
            if (_codeValidationButton.gameObject.activeSelf)
            {
                _codeValidationButton.interactable = false;
            }
            if (_addPlayerCodeValidationButton.gameObject.activeSelf)
            {
                _addPlayerCodeValidationButton.interactable = false;
            }
        }
    }

    public void OnEndEditPublicationNumber(string id)
    {
        // The event is broadcast only when the last edit had the required length.
        if (_isPublicationCodeValid)
        {
            Messenger.Broadcast(EventNameList._ON_END_EDIT_PLAYER_INFO_, id);
        }
    }

    public void OnValidatePublicationNumber()
    {
        // The close animation's callback hides the dark background and the add-player panel once
        // the animation ends, while the download event is broadcast right away.
        _rightPanelAnimationPreview.OnClickCloseRightPanel(OnClosingAddPlayerMenuAnimationEnd);
        Messenger.Broadcast(EventNameList._ON_CLICK_DOWNLOAD_PLAYER_);
        OnCancelPublicationNumber();
    }
    
    private void ShowHideSamplePanel(bool show = true)
    {
        if (_samplePlayersPanel != null)
        {
            _samplePlayersPanel.SetActive(show);
            _backButton.SetActive(show);
            _addNewPlayerButton.SetActive(!show);
            // Showing the sample panel hides the players list, overlay, add-player panel and
            // first-time popup, and puts the body and sample container back to their cached
            // minimum heights.
            if (show)
            {
                _playersPanelGO.SetActive(!show);
                _darkBackgroundGO.SetActive(!show);
                _addNewPlayerViewerGO.SetActive(!show);
                _firstTimePopup.SetActive(!show);
                _bodyContainer.sizeDelta = new Vector2(_bodyContainer.rect.width, _bodyContainerMinHeight);
                _samplePlayersContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(_samplePlayersContainer.GetComponent<RectTransform>().rect.width, _sampleContainerMinHeight);
            }
        }
    }
    public void DisplaySamplePlayers()
    {
        ShowHideSamplePanel(true);
        // The fetch is asynchronous; entries are created in OnReceiveSamplePlayers when the
        // response arrives.
        GlobalModelManager.Instance.GetAllSamplePlayer(OnReceiveSamplePlayers);
    }

    private void OnReceiveSamplePlayers(ModelBackEndPlayers players)
    {
        // A null response or null list leaves any existing sample entries in place.
        if(players != null && players.players != null)
        {
            DestroyExistingSamplePlayers();
            // Sizes are grown before instantiation so the layout can already hold the new entries.
            RectifySampleUISize(players.players.Count);
            foreach (ModelBackEndPlayer player in players.players)
            {
                InstantiateSamplePlayer(player);
            }
        }
    }

    private void InstantiateSamplePlayer(ModelBackEndPlayer sample)
    {
        PlayerViewPreview player = Instantiate(_playerSamplePrefab, _samplePlayersContainer.transform).GetComponent<PlayerViewPreview>();
        player.SetSamplePlayer(sample);
        // Sample entries join _players, so pagination and DestroyExistingPlayers also cover them.
        _players.Add(player);
    }

    public void DestroyExistingSamplePlayers()
    {
        if (_samplePlayersContainer.transform.childCount > 0)
        {
            // Each found instance is removed from _players as well as destroyed, so _players does
            // not keep references to destroyed sample entries.
            foreach (PlayerViewPreview player in _samplePlayersContainer.transform.GetComponentsInChildren<PlayerViewPreview>())
            {
                _players.Remove(player);
                Destroy(player.gameObject);
            }
        }
    }
    public void OnClickOnCloseSamplePlayers()
    {
        // Closing the sample view rebuilds the project list through Init, which also resets sizes
        // and hides the sample panel.
        Init();
    }

    private void SwitchToConstantPixelCanvasScaler()
    {
        _customCanvasScaler.enabled = false;
    }

    private void SwitchToCustomCanvasScaler()
    {
        _customCanvasScaler.enabled = true;
    }

    public void OpenPlayerInSidePanelVR(ProjectModel player)
    {
        // A null project hides the side panel; otherwise the panel is shown and filled, with true
        // marking the VR side-panel variant.
        _SidePanelPlayerVR.gameObject.SetActive(player != null);
        if(player != null)
        {
            _SidePanelPlayerVR.SetPlayer(player, true);
            _playerViewPreview.SetButtonPanelVR(player);
        }
    }

    public void OnCancelPublicationNumber()
    {
        ClearInputFields();
    }

    public void OnPastePublicationNumber()
    {
        int result = -1;
        // The clipboard is pasted only when the whole text parses as an int; text with letters or
        // a value beyond the int range leaves both fields unchanged.
        if (int.TryParse(GUIUtility.systemCopyBuffer, out result))
        {
            // Both input fields receive the same text, so the with-VR and without-VR layouts stay
            // in step.
            _InputFieldWithPlayerVR.text = result.ToString();
            _InputFieldWithoutPlayerVR.text = result.ToString();
        }
    }

    public void OnClickOnIntButton(string value)
    {
        // Each keypad digit is appended to both fields, keeping them identical.
        _InputFieldWithPlayerVR.text += value;
        _InputFieldWithoutPlayerVR.text += value;
    }

    private void ClearInputFields()
    {
    }

    public void OnClickProductsMenu()
    {
        // The active state of the PanelContent child decides whether this click opens or closes
        // the menu.
        if (_productsMenuGO.transform.Find("PanelContent").gameObject.activeSelf)
        {
            _productsMenuGO.GetComponent<ProductsMenuView>().OnClickClosePanel(OnClosingProductsMenuAnimationEnd);
        }
        else
        {
            // Reparenting above the dark background lets the menu draw over the overlay while it
            // is open.
            _productsMenuGO.transform.SetParent(_aboveDarkBackgroundTransform);
            _productsMenuGO.transform.Find("PanelContent").gameObject.SetActive(true);
            _darkBackgroundGO.SetActive(true);
            _productsMenuGO.GetComponent<ProductsMenuView>().OnClickOpenPanel();
        }
    }

    private void OnClosingProductsMenuAnimationEnd()
    {
        // Run after the close animation, it moves the menu back under the overlay and hides its
        // content and the overlay.
        _productsMenuGO.transform.SetParent(_belowDarkBackgroundTransform);
        _productsMenuGO.transform.Find("PanelContent").gameObject.SetActive(false);
        _darkBackgroundGO.SetActive(false);
    }

    public void OnClickAddPlayerMenu()
    {
        // The click toggles: an open panel is animated closed and hidden at the end; otherwise the
        // overlay and panel are shown before the open animation starts.
        if (_addNewPlayerViewerGO.activeSelf)
        {
            _rightPanelAnimationPreview.OnClickCloseRightPanel(OnClosingAddPlayerMenuAnimationEnd);
        }
        else
        {
            _darkBackgroundGO.SetActive(true);
            _addNewPlayerViewerGO.SetActive(true);
            _rightPanelAnimationPreview.OnClickOpenRightPanel();
        }
    }

    private void OnClosingAddPlayerMenuAnimationEnd()
    {
        _darkBackgroundGO.SetActive(false);
        _addNewPlayerViewerGO.SetActive(false);
    }

    public void RectifySampleUISize(int samplePlayersNumber)
    {
        float height = _samplePlayersContainer.GetComponent<VerticalLayoutGroup>().spacing;
        // Example: a prefab height of 100, spacing of 10 and 5 samples give 550; with a cached
        // minimum of 400, both the parent and the body grow by 150. At or below the minimum,
        // nothing is resized.
        float sampleContainerHeight = (_playerSamplePrefab.GetComponent<RectTransform>().rect.height + height) * samplePlayersNumber;
        if (sampleContainerHeight <= _sampleContainerMinHeight)
        {
            return;
        }

        // Only the parent and the body are resized here; the sample container's own height is left
        // as it is.
        _samplePlayersContainer.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_samplePlayersContainer.transform.parent.GetComponent<RectTransform>().rect.width, _sampleParentContainerMinHeight + (sampleContainerHeight - _sampleContainerMinHeight));
        _bodyContainer.sizeDelta = new Vector2(_bodyContainer.rect.width, _bodyContainerMinHeight + (sampleContainerHeight - _sampleContainerMinHeight));
    }

    public void ResetUISize()
    {
        // Sets all three containers back to the heights cached in Awake, undoing any growth from
        // RectifySampleUISize.
        _samplePlayersContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(_samplePlayersContainer.GetComponent<RectTransform>().rect.width, _sampleContainerMinHeight);
        _samplePlayersContainer.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_samplePlayersContainer.transform.parent.GetComponent<RectTransform>().rect.width, _sampleParentContainerMinHeight);
        _bodyContainer.sizeDelta = new Vector2(_bodyContainer.rect.width, _bodyContainerMinHeight);
    }

    private void SetImageToTexture2D(GameObject imageGO, Texture2D texture)
    {
        // A null texture leaves the RawImage unchanged.
        if (texture != null)
        {
            imageGO.GetComponent<RawImage>().texture = texture;
        }
    }

    public void SetListenerButtonRefreshFatClient(Callback refreshViewerCallback)
    {
        // Each call adds another listener and keeps the earlier ones, so calling it twice runs the
        // callback twice per click.
        _forceUpdateViewerFatClientButton.onClick.AddListener(() =>
        {
            refreshViewerCallback();
        });
    }
}
