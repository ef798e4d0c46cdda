/*
 * Builds and drives the page that lists the user's players, sample players and manuals as
 * PlayerViewGlobal cards. CreatePlayers and CreateSamplePlayers turn backend models into cards,
 * and in the 3D/VR generate modes the cards are pooled by model id so they can be reused across
 * page openings. The _players list holds the user's cards that are currently listed. Filtering,
 * the master delete toggle, the delete confirmation and RemovePlayer all work on that list.
 * Organisation rights decide whether the create buttons, the premium button and the limit message
 * are shown. The chosen filter index is saved in PlayerPrefs and restored by InitFilter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Viewer selection for "Mes Lecteurs" Page in Menu
/// </summary>
public class PlayersPageViewGlobal : AbstractPageViewGlobal
{
    //Attributes
    /// <summary>
    /// store the players model 
    /// </summary>
    private List<PlayerViewGlobal> _players = new List<PlayerViewGlobal>();

    /// <summary>
    /// store the manuels model 
    /// </summary>
    private List<PlayerViewGlobal> _manuels = new List<PlayerViewGlobal>();

    /// <summary>
    /// store the container for the player views
    /// </summary>
    [SerializeField]
    private GameObject _playersContainer;

    [SerializeField]
    private GameObject _samplePlayersContainer;

    [SerializeField]
    private GameObject _samplePlayersPopup;

    [SerializeField]
    private GameObject _samplePlayersPopupContainer;

    [SerializeField]
    private GameObject _firstPlayersContainer;

    [SerializeField]
    private GameObject _headerPlayersContainer;

    [SerializeField]
    private GameObject _playerPrefab;

    /// <summary>
    /// buttdon for add viewer
    /// </summary>
    [SerializeField]
    private Button _newPlayerButton;

    [SerializeField]
    private Button _newPlayerSampleButton;

    [SerializeField]
    private LanguageText _newPlayerText;

    [SerializeField]
    private TextMeshProUGUI _noMorePlayerAvailable;

    [SerializeField]
    private RectTransform _recttransformPanelPlayersAndNews;

    [SerializeField]
    private GameObject _panelPlayers;

    [SerializeField]
    private GameObject _panelPlayersUser;

    [SerializeField]
    private GameObject _panelPlayersExemple;

    [SerializeField]
    private GameObject _panelInfoExemple;

    [SerializeField]
    private ScrollRect _playersContainerScrollrect;

    [SerializeField]
    private GameObject _playersScrollVertical;

    [SerializeField]
    private GameObject _playersExampleScrollVertical;

    /// <summary>
    /// View panel for filters in "Mes lecteurs" page From Menu
    /// </summary>
    [SerializeField]
    private GenericListView _playersFilters;


    [SerializeField]
    private GameObject _panelManuels;

    [SerializeField]
    private GameObject _panelManuelsContainer;

    [SerializeField]
    private GameObject _background;

    [SerializeField] private Button _deleteButton;

    [SerializeField] private Toggle _deleteToggle ;
    /// <summary>
    /// Set just before this class changes the master toggle itself, so that
    /// OnValueChangedDeleteToggle can tell that change apart from a user click.
    /// </summary>
    private bool _setDeleteToggleFromScript ;

    /// <summary>
    /// The order matters: the filter list indexes, the saved PlayerPrefs value and the switch in
    /// OnClickPlayersFilter all map integers 0 to 5 onto these members.
    /// </summary>
    public enum FilterPlayer { All, OnlyUserPlayer, Published, Unpublished, PlayersExample, Manuel};

    /// <summary>
    /// Header for generate 3D/VR
    /// </summary>
    [Header("Generate 3D_VR Object")]

    [SerializeField]
    private GameObject _paginationSytemContainer;
    [SerializeField]
    private LayoutElement _playersPanelLayout;
    /// <summary>
    /// Fetched in OnEnable and again in CreatePlayers once its container is active;
    /// UpdatePageOnDeletingPlayer relies on it being set.
    /// </summary>
    private PaginationSystemGenerate _paginationSystemGenerate;

    [SerializeField]
    private GameObject _firstViewerContainer;
    [SerializeField]
    private GameObject _resetViewerContainer;
    [SerializeField]
    private TMP_InputField _researchinputField;
    [SerializeField]
    private GameObject _panelResearchEmpty;

    /// <summary>
    /// True if all the players needed for the Page have been instanced in the view
    /// </summary>
    private bool _isPlayersInit = false;

    /// <summary>
    /// True if all the players samples needed for the Page have been instanced in the view
    /// </summary>
    private bool _isPlayersSampleInit = false;

    /// <summary>
    /// If true, the Editor needs to add additional Premium button in VIEWERS.
    /// </summary>
    [SerializeField]
    private bool _isNeedpProductMenuGameObject = false;

    /// <summary>
    /// Additional Premium Button GameObject for MEnuProductPage needed in some context.
    /// </summary>
    [ConditionalHide("_isNeedpProductMenuGameObject", true)]
    [SerializeField]
    private GameObject _productMenuGameObject;

    /// <summary>
    /// UI List of premium button for freemium ediitin project
    /// </summary>
    /// 
    [Space(5)]
    [Header("Freemium UI")]
    [SerializeField]
    private GameObject _premiumButtonGameObject;

    [Space(5)]
    [SerializeField]
    private NewsPanelViewGlobal _newsPanel;

    /// <summary>
    /// Maps a player model id to its pooled card; only generate-mode cards are stored here. Entries
    /// outlive DisableForPoolingExistingPlayers, so the same card is reactivated instead of
    /// instantiated again.
    /// </summary>
    private Dictionary<int, GameObject> _playersDictionary = new Dictionary<int, GameObject>();
    public bool IsPlayersInit
    {
        get
        {
            return _isPlayersInit;
        }
    }

    public bool IsPlayersSampleInit
    {
        get
        {
            return _isPlayersSampleInit;
        }
    }

    //Methods

    /// <summary>
    /// Enable the page.
    /// </summary>
    private void OnEnable()
    {
        // The limit message starts hidden until organisation rights say the user cannot create
        // another player.
        _noMorePlayerAvailable.gameObject.SetActive(false);

        if (_isNeedpProductMenuGameObject)
        {
            _productMenuGameObject.SetActive(false);
        }
        // Generate modes have no filter list: the page is forced to show all players, and the news
        // panel is resized, pinned to the top-left pivot and hidden.
        if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR )
        {
            ChangePlayersFilter(FilterPlayer.All);
            _playersFilters.gameObject.SetActive(false);
            _playersPanelLayout.minWidth = 200;
            _newsPanel.gameObject.GetComponent<LayoutElement>().minWidth = 200;
            _newsPanel.gameObject.GetComponent<RectTransform>().pivot = Vector2.up;
            _newsPanel.gameObject.SetActive(false);
        }
        _paginationSystemGenerate = _paginationSytemContainer.GetComponent<PaginationSystemGenerate>();
    }

    /// <summary>
    /// When Disabled (closed / changing page / quit project, sets all gameOjects inactive).
    /// </summary>
    private void OnDisable()
    {
        // Only deactivates pooled cards and empties the list; the GameObjects stay in the
        // dictionary for reuse.
        DisableForPoolingExistingPlayers();
    }

    public void CheckOrganisationRigths()
    {
        // Outside the generate modes, the create buttons stay disabled until the asynchronous
        // rights reply re-enables them in ReceivedOrganisationrights.
        if(AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR)
        {
            _newPlayerButton.interactable = false;
            _newPlayerSampleButton.interactable = false;
        }
        
        _noMorePlayerAvailable.gameObject.SetActive(false);

        ControlerGlobal.Instance.GetOrganisationRightsForCurrentUser(ReceivedOrganisationrights);
    }

    /// <summary>
    /// For V4
    /// Get the Organisation to active in Editor Empty admin button and disable button for add Viewer free
    /// </summary>
    /// <param name="rights"></param>
    void ReceivedOrganisationrights(ModelBackEndOrganisationRights rights)
    {
        if (AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR)
        {
            _newPlayerButton.interactable = true;
            _newPlayerSampleButton.interactable = true;
        }

        try
        {
            // When no further player may be created, the message is shown and the panel's top edge
            // is lowered by 50 to make room for it, for example offsetMax.y goes from 0 to -50.
            // Any exception from these two lines is caught and ignored, and the buttons have
            // already been re-enabled above.
            _noMorePlayerAvailable?.gameObject.SetActive(!rights.canCreateAnotherPlayer);
            _recttransformPanelPlayersAndNews.offsetMax = new Vector2(_recttransformPanelPlayersAndNews.offsetMax.x, rights.canCreateAnotherPlayer ? 0 : -50);
        }
        catch(Exception)
        {
            
        }

    }

    public void CheckUIWithOrganisationRights(ModelBackEndOrganisationRights rights)
    {
        ReceivedOrganisationrights(rights);

        // The premium button and the sample-creation button are mutually exclusive, both driven by
        // canUseEditorFatClient.
        _premiumButtonGameObject.SetActive(!rights.canUseEditorFatClient);
        _newPlayerSampleButton.gameObject.SetActive(rights.canUseEditorFatClient);
    }
    /// <summary>
    /// For Global Version, create the selection of players from the user projects.
    /// </summary>
    /// <param name="players">Players.</param>
    public void CreatePlayers(ModelBackEndPlayers players)
    {
        // Rights are read synchronously from the model manager here, unlike
        // CheckOrganisationRigths, which waits for a callback.
        CheckUIWithOrganisationRights(GlobalModelManager.Instance.GetOrganisationRightsForCurrentUser());
        ResizePlayersPanel();

        if (players != null && players.players != null && players.players.Count > 0)
        {
            FirstPlayerPanelHandle(false);

            _headerPlayersContainer.SetActive(true);

            _panelPlayersUser.SetActive(true);
            _panelPlayersExemple.SetActive(false);
            _panelInfoExemple.SetActive(false);

            if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR )
            {
                _firstViewerContainer.SetActive(false);
            }
            // In Global mode an enabled player is listed only if it has a default state; the other
            // modes list every player whose state is "ENABLED".
            if (AbstractControler.Mode == UserMode.Global)
            {
                foreach (ModelBackEndPlayer player in players.players)
                {
                    if (player.state == "ENABLED" && !string.IsNullOrEmpty(player.defaultState))
                    {
                        InstantiatePlayer(player);
                    }
                }
            }
            else
            {
                foreach (ModelBackEndPlayer player in players.players)
                {
                    if (player.state == "ENABLED")
                    {
                        InstantiatePlayer(player);
                    }
                }
            }


            // Restores the saved filter after the cards exist, so hiding and showing by filter
            // applies to all of them.
            InitFilter();
        }
        else
        {
            FirstPlayerPanelHandle(true);

            _panelPlayersUser.SetActive(false);
           
            if ( AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR )
            {
                // With no players, generate modes show an empty-search panel when a search text is
                // present, or the first-viewer invitation otherwise; the example panel is shown in
                // both cases.
                if (!string.IsNullOrEmpty(_researchinputField.text))
                {
                    _panelResearchEmpty.SetActive(true);
                    _panelPlayersExemple.SetActive(true);
                }
                else
                {
                    _firstViewerContainer.SetActive(true);
                    _panelPlayersExemple.SetActive(true);
                }
            }
            else
            {
                _panelPlayersExemple.SetActive(true);
            }

            _panelInfoExemple.SetActive(true);
        }

        if (players != null && players.manuels != null && players.manuels.Count > 0)
        {
            foreach (ModelBackEndManuel manuel in players.manuels)
            {
                InstantiateManuel(manuel);
            }
            if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR )
            {
                _panelPlayers.SetActive(true);
                _panelManuels.SetActive(false);
            }
        }

        // Marks the page as built even when the list was empty or null.
        _isPlayersInit = true;

        if ( AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR )
        {
            // The pagination container is activated before its component is fetched, so the
            // reference matches the active instance.
            if (!_paginationSytemContainer.activeSelf)
            {
                _paginationSytemContainer.SetActive(true);
                _paginationSystemGenerate = _paginationSytemContainer.GetComponent<PaginationSystemGenerate>();
            }
        }
    }

    public void AddPlayer(ModelBackEndPlayer player)
    {
        if (player != null)
        {
            if (!_panelPlayersUser.activeSelf)
            {
                _panelPlayersUser.SetActive(true);
            }

            // In generate modes, a model whose id is already pooled only reactivates its old card,
            // so the card's contents come from when it was first built.
            InstantiatePlayer(player);
        }
    }

    public void RemovePlayer(string id)
    {

        if (_players != null)
        {
            // Cards are matched by their string Id; the dictionary is keyed by an int model id, so
            // its entry is found by comparing GameObjects instead.
            int index = _players.FindIndex(p => p.Id == id);
            if (index != -1)
            {
                foreach (KeyValuePair<int, GameObject> item in _playersDictionary)
                {
                    if (item.Value == _players[index].gameObject)
                    {
                        _playersDictionary.Remove(item.Key);
                        // Stopping right after removal matters, because changing a Dictionary
                        // while enumerating it throws on the next step.
                        break;
                    }
                }
                Destroy(_players[index].gameObject);
                _players.RemoveAt(index);
            }
        }

        // Once the last card is gone, the user panel is hidden.
        if (_players.Count == 0)
        {
            _panelPlayersUser.SetActive(false);
        }

    }

    /// <summary>
    /// Check if user is allowed to create a new player with org rights. If not, shows a information popin about org limit.
    /// </summary>
    /// <returns> Can create a new player</returns>
    private bool IsAllowedToCreateNewViewer()
    {
        ModelBackEndOrganisationRights fatClientOrgRights = GlobalModelManager.Instance.GetOrganisationRightsForCurrentUser();

        // Either right is enough; the popup with the premium link appears only when both are
        // false.
        if (fatClientOrgRights.canUseEditorFatClient)
            return true;

        if (fatClientOrgRights.canCreateAnotherPlayer)
            return true;

        ViewGlobal.Instance.ShowMessagePopupCustomButtonWithMessageAndCloseCrossButton("INTERNALM3PSYSAZA_MessageWarningImpossibleToCreateNewViewer",
                                        "INTERNALM3PSYSAZA_MessageLimitReachCreateViewer",
                                        "INTERNALM3PSYSAZA_GoToPremiumVersion",
                                        new Callback(OnClickGoPremium),
                                        Utils.GetDefaultSysazaColor,
                                        Utils.GetDefaultSysazaColor);
        return false;
    }
    private void InstantiatePlayer(ModelBackEndPlayer playerModel, bool isSample = false)
    {
        // Global-mode cards are created every time and are not pooled; samples are created but not
        // added to _players, so filters and deletion ignore them.
        if (AbstractControler.Mode == UserMode.Global)
        {
            
                PlayerViewGlobal player = GameObject.Instantiate(_playerPrefab, isSample ? _samplePlayersContainer.transform : _playersContainer.transform).GetComponent<PlayerViewGlobal>();
                
                player.SetProject(playerModel, isSample);
                player.SetPlayersPageViewGlobal(this);

                if (!isSample)
                {
                    _players.Add(player);
                }
           
        }
        if (AbstractControler.Mode == UserMode.Generate3D ||  AbstractControler.Mode == UserMode.GenerateVR )
        {
            if (!isSample)
            {
                PlayerViewGeneratePremium playerViewGeneratePremium;
                // Reuse path: the pooled card is reactivated and listed again without calling
                // SetProject, and the method returns before the sample branch.
                if (_playersDictionary.ContainsKey(playerModel.id))
                {
                    _playersDictionary[playerModel.id].SetActive(true);
                    playerViewGeneratePremium = _playersDictionary[playerModel.id].GetComponent<PlayerViewGeneratePremium>();
                    _players.Add(playerViewGeneratePremium);

                    return;
                }
                playerViewGeneratePremium = GameObject.Instantiate(_playerPrefab, _playersContainer.transform).GetComponent<PlayerViewGeneratePremium>();
                _players.Add(playerViewGeneratePremium);
                _playersDictionary.Add(playerModel.id, playerViewGeneratePremium.gameObject);
                playerViewGeneratePremium.SetProject(playerModel, isSample);
                playerViewGeneratePremium.SetPlayersPageViewGlobal(this);
                // Each newly built card clears the delete selection, so the delete button and
                // master toggle start off.
                _deleteButton.interactable = false;
                _deleteToggle.isOn = false;
            }

            if (isSample)
            {
                //no sample for manual conversion
                if (String.IsNullOrEmpty(playerModel.defaultState) ||
                        (!String.IsNullOrEmpty(playerModel.defaultState) && String.IsNullOrEmpty(playerModel.associatedModels)))
                {
                    PlayerViewGeneratePremium popupplayer = GameObject.Instantiate(_playerPrefab, _samplePlayersPopupContainer.transform).GetComponent<PlayerViewGeneratePremium>();
                    popupplayer.SetProject(playerModel, isSample);
                    popupplayer.DisableDeleteButton();
                    PlayerViewGeneratePremium player = GameObject.Instantiate(_playerPrefab, _samplePlayersContainer.transform).GetComponent<PlayerViewGeneratePremium>();
                    player.SetProject(playerModel, isSample);
                    player.DisableDeleteButton();
                }
            }            
        }

    }

    public void DestroyExisitingPlayers()
    {
        if (_playersDictionary != null && _playersDictionary.Count > 0)
        {
            foreach (KeyValuePair<int, GameObject> item in _playersDictionary)
            {
                // Only pooled generate-mode cards live in the dictionary, so only those are
                // destroyed here; afterwards both collections are empty and the next CreatePlayers
                // builds new cards.
                Destroy(item.Value);
            }

        }

        _playersDictionary.Clear();
        _players.Clear();

    }

    public void DisableForPoolingExistingPlayers()
    {
        _players.Clear();

        // Cards stay in the dictionary while inactive, which lets InstantiatePlayer find and
        // reactivate them by model id.
        foreach (KeyValuePair<int, GameObject> item in _playersDictionary)
        {
            item.Value.SetActive(false);
        }
    }

    /// <summary>
    /// Handle the visibility of the first player panel.
    /// </summary>
    /// <param name="isActive">If set to <c>true</c> is active.</param>
    private void FirstPlayerPanelHandle(bool isActive, bool isUserUseFilter = false)
    {
        if (AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR )
        {
            // The first-player container exists only outside the generate modes; those modes use
            // _firstViewerContainer instead.
            _firstPlayersContainer.SetActive(isActive);
        }
    }

    private GameObject GetPooledObject(List<GameObject> pooledObjects)
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            // Returns the first inactive object in list order, or null when every object is active
            // or the list is empty.
            if (!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }

        return null;
    }

    public void ViewersToggleAsChanged()
    {
        bool hasSomeCheck = false;
        bool allChecked = true;

        // One pass computes whether any card is checked and whether all are. With an empty list,
        // hasSomeCheck stays false and allChecked stays true, so the delete button is disabled and
        // the master toggle is turned on.
        for (int i = 0; i < _players.Count; i++)
        {
            bool isOn = _players[i].DeleteToggleIsOn;
            if (isOn && !hasSomeCheck )
            {
                hasSomeCheck = true;
            }

            if ( !isOn && allChecked )
            {
                allChecked = false;
            }
        }

        _deleteButton.interactable = hasSomeCheck;

        // The flag is set only when the value actually changes, since that is the only case where
        // the toggle raises its change event and OnValueChangedDeleteToggle can clear the flag
        // again.
        if ( _deleteToggle.isOn != allChecked )
        {
            _setDeleteToggleFromScript = true;
            _deleteToggle.isOn = allChecked;
        }
    }

    public void ViewerHasBeenDeleted()
    {
        _deleteButton.interactable = false;
        _deleteToggle.isOn = false;
    }

    public void CreateSamplePlayers(ModelBackEndPlayers players)
    {
        if (players != null && players.players != null && players.players.Count > 0)
        {

            // Samples follow the same "ENABLED" rule as user players but pass isSample, so
            // InstantiatePlayer sends them to the sample containers.
            foreach (ModelBackEndPlayer player in players.players)
            {
                if (player.state == "ENABLED")
                {
                    InstantiatePlayer(player, true);
                }
            }
        }

        _isPlayersSampleInit = true;
    }

    public void DisplayPopUpSamplePlayer(bool isNeedOutSideMainParent = false, Transform parentWanted = null)
    {
        if (!isNeedOutSideMainParent)
        {
            // SetAsLastSibling puts the popup after its siblings, so the UI draws it on top of
            // them. The other branch differs only in the parent, which may be null and would then
            // move the popup to the scene root.
            _samplePlayersPopup.transform.SetParent(_background.transform);
            _samplePlayersPopup.transform.SetAsLastSibling();
            _samplePlayersPopup.SetActive(true);
        }
        else
        {
            _samplePlayersPopup.transform.SetParent(parentWanted);
            _samplePlayersPopup.transform.SetAsLastSibling();
            _samplePlayersPopup.SetActive(true);
        }
    }

    private void InstantiateManuel(ModelBackEndManuel manuelModel)
    {
        PlayerViewGlobal manuel = GameObject.Instantiate(_playerPrefab, _panelManuelsContainer.transform).GetComponent<PlayerViewGlobal>();
        // Manuals are built without a page reference, unlike player cards.
        manuel.SetProject(manuelModel);

        _manuels.Add(manuel);
    }

    public void DestroyExisitingManuels()
    {
        if (_manuels != null && _manuels.Count > 0)
        {
            foreach (PlayerViewGlobal manuel in _manuels)
            {
                Destroy(manuel.gameObject);
            }

        }

        _manuels.Clear();
    }

    public void UpdateNewsPanel(NewsList news)
    {
        _newsPanel.SetNews(news);
    }

    /// <summary>
    /// Open the popup of sample players.
    /// </summary>
    public void OnClickAddSamplePlayers()
    {
        DisplayPopUpSamplePlayer();
    }

    /// <summary>
    /// Close Samples Players Popup if was opened to select a viewer or to create a conv from sample
    /// </summary>
    public void OnClickCloseSamplePlayersPopup()
    {
        // When the page itself is inactive, the popup was opened from outside the page, so closing
        // it also asks for a new 3D conversion media before hiding.
        if (!gameObject.activeSelf)
        {
            ExternDialControler.Instance.AskForAddNewMedia(Utils.BrowserFilterType.Conv3D);
        }
        CloseSamplePlayersPopup();
    }


    /// <summary>
    /// On Clicking the new player button button.
    /// </summary>
    public void OnClickNewPlayerButton()
    {
        if (!IsAllowedToCreateNewViewer())
        {
            return;
        }

        // The same button creates a manual when the manual filter is current, and a player
        // otherwise.
        if (GetCurrentPlayersFilter() == FilterPlayer.Manuel)
        {
            ControlerGlobal.Instance.CreateNewManuel();
        }
        else
        {
            ControlerGlobal.Instance.OpenNewPlayerPage();
            My3DplayerManager.Instance.SendStatistic("Add Viewer");
        }
    }

    public void OnClickPlayersFilter(int i)
    {
        // The index is saved first, so InitFilter restores it the next time players are built.
        PlayerPrefs.SetInt("PlayerFilterPlayersPage", i);

        // Indices 0 to 3 filter the user cards. Every card is hidden and then shown again if it
        // matches. For example, with i = 2 an unpublished card stays hidden. A negative index also
        // lands here, matches no case and leaves every card hidden.
        if (i < 4)
        {
            if ( AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR )
            {
                _newPlayerText.ChangeLanguageText("INTERNALM3PSYSAZA_CreateAPlayer");
            }

            _panelPlayers.SetActive(true);
            _panelManuels.SetActive(false);

            _panelPlayersUser.SetActive(true);
            _panelPlayersExemple.SetActive(false);
            _panelInfoExemple.SetActive(false);

            foreach (PlayerViewGlobal player in _players)
            {
                player.gameObject.SetActive(false);

                switch (i)
                {
                    case 0:
                        player.gameObject.SetActive(true);
                        break;
                    case 1:
                        if (!player._isOtherUserPlayer)
                        {
                            player.gameObject.SetActive(true);
                        }
                        break;
                    case 2:
                        if (player._isPublished)
                        {
                            player.gameObject.SetActive(true);
                        }
                        break;
                    case 3:
                        if (!player._isPublished)
                        {
                            player.gameObject.SetActive(true);
                        }
                        break;
                }
            }
        }
        else if (i == 4)
        {
            _panelPlayers.SetActive(true);
            _panelManuels.SetActive(false);

            _panelPlayersUser.SetActive(false);
            _panelPlayersExemple.SetActive(true);
            _panelInfoExemple.SetActive(true);
            _newPlayerText.ChangeLanguageText("INTERNALM3PSYSAZA_CreateAPlayer");
        }
        else if (i == 5)
        {
            _panelPlayers.SetActive(false);
            _panelManuels.SetActive(true);
            _newPlayerText.ChangeLanguageText("INTERNALM3PSYSAZA_CreateAManual");
        }
    }

    public void OnClickResearch()
    {
        // Clearing the search text hides the reset control; a non-empty search changes nothing
        // here.
        if (string.IsNullOrEmpty(_researchinputField.text))
        {
            _resetViewerContainer.SetActive(false);
        }
    }

    /// <summary>
    /// open Premium Link in new tab of browser
    /// </summary>
    public void OnClickGoPremium()
    {
        Utils.OpenURLInNewTab("https://premium.example/");
    }

    public void OnValueChangedDeleteToggle(bool value)
    {
        Debug.Log(_setDeleteToggleFromScript);
        // A user click selects or deselects all cards and updates the delete button; a change made
        // by ViewersToggleAsChanged skips this. The flag is then reset either way, so it covers
        // only a single change.
        if (!_setDeleteToggleFromScript)
        {
            _deleteButton.interactable = value;
            SelectAllViewersForDelete(value);
        }
        
        _setDeleteToggleFromScript = false;
    }

    /// <summary>
    /// On Delete button clicked
    /// ask confirmation then delete list of viewer with script Id in playerViewGlobal list in _players and call Api deletePlayers
    /// </summary>
    public void OnClickDeleteButton()
    {
        int numberOfPlayersToDelete = 0;
        for (int i = 0; i < _players.Count; i++)
        {
            numberOfPlayersToDelete += _players[i].DeleteToggleIsOn ? 1 : 0;
        }

        // More than one checked card shows the plural confirmation; one card, or none at all,
        // shows the singular one.
        if (numberOfPlayersToDelete > 1)
        {
            ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_ViewersDelete",
                 "INTERNALM3PSYSAZA_DeleteViewersConfirmation",
                 OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
        }
        else
        {
            ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_ViewerDelete",
                 "INTERNALM3PSYSAZA_DeleteViewerConfirmation",
                 OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
        }

    }
    
    /// <summary>
    /// On confirm delete from message box, apply delete list with method delete player
    /// </summary>
    private void OnConfirmDelete()
    {
        // The ids are collected when the user confirms, not when the dialog opens, so checks
        // changed while the dialog is open are included.
        List<string> _allPlayersIdtoDelete = new List<string>();
        for (int i = 0; i < _players.Count; i++)
        {
            if (_players[i].DeleteToggleIsOn)
            {
                _allPlayersIdtoDelete.Add(_players[i].Id);
            }
        }
        ControlerGlobal.Instance.DeletePlayers(_allPlayersIdtoDelete);
    }
    
    /// <summary>
    /// Select all viewers for deletion
    /// </summary>
    /// <param name="active"></param>
    private void SelectAllViewersForDelete(bool active)
    {
        for (int i = 0; i < _players.Count; i++)
        {
            _players[i].SetDeleteToggle(active);
        }
    }


    public void MoveDownScrollRectPlayerContainer()
    {
        StartCoroutine(MoveDownCoroutine());
    }
    IEnumerator MoveDownCoroutine()
    {
        // Waiting until the end of the frame lets the layout include newly added cards first; a
        // vertical normalized position of 0 is the bottom.
        yield return new WaitForEndOfFrame();
        _playersContainerScrollrect.verticalNormalizedPosition = 0;
    }

    public void ResizePlayersPanel()
    {
        float width = _panelPlayersUser.GetComponent<RectTransform>().rect.width;
        // A zero width means the layout has not been computed yet, so WaitFrame retries after the
        // frame until the width becomes positive.
        if (width > 0)
        {
            float valueA;
            float valueB;
            Vector2 newsize;

            if (AbstractControler.Mode == UserMode.Generate3D  || AbstractControler.Mode == UserMode.GenerateVR  )
            {
                valueA = 333;
                valueB = 386;

                // Here valueA is 333, which is not above 400, so valueB is chosen: cells are 386
                // by about 275.7, since 386 / 1.4 ≈ 275.7.
                float value = valueA > 400 ? valueA : valueB;
                newsize = new Vector2(value, value / 1.4f);
            }

            else
            {
                // Two columns are used when each would exceed 430, otherwise one wide column. For
                // example, width 1000 gives (1000 - 90) / 2 = 455, so cells are 455 by 130; width
                // 800 gives 355, so cells are 740 by 130.
                valueA = (width - 90) / 2;
                valueB = width - 60;

                newsize = new Vector2(valueA > 430 ? valueA : valueB, 130);
            }
            _playersContainer.GetComponent<GridLayoutGroup>().cellSize = newsize;
            _samplePlayersContainer.GetComponent<GridLayoutGroup>().cellSize = newsize;

            StartCoroutine(WaitScrollVerticalShowHide(newsize));
        }
        else
        {
            StartCoroutine(WaitFrame());
        }
    }

    private IEnumerator WaitScrollVerticalShowHide(Vector2 newSize)
    {
        // Two frames are awaited so that the scrollbars have shown or hidden themselves for the
        // new cell size; a visible scrollbar then takes 10 units off the cell width.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (_playersScrollVertical.activeSelf)
        {
            _playersContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(newSize.x - 10, newSize.y);
        }

        if (_playersExampleScrollVertical.activeSelf)
        {
            _samplePlayersContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(newSize.x - 10, newSize.y);
        }
    }

    private IEnumerator WaitFrame()
    {
        yield return new WaitForEndOfFrame();

        ResizePlayersPanel();
    }

    private void InitFilter()
    {
        int value = 0;

        // Without a saved value, the filter starts at All (0).
        if (PlayerPrefs.HasKey("PlayerFilterPlayersPage"))
        {
            value = PlayerPrefs.GetInt("PlayerFilterPlayersPage");
        }

        ChangePlayersFilter((FilterPlayer)value);
    }

    public void ChangePlayersFilter(FilterPlayer filter)
    {
        if (_playersFilters != null)
        {
            // Clicking the list element keeps its selection in sync; OnClickPlayersFilter is still
            // called directly, so filtering also works without the list.
            _playersFilters.ForceClickElement((int)filter);
        }

        OnClickPlayersFilter((int)filter);
    }

    public FilterPlayer GetCurrentPlayersFilter()
    {
        // Generate modes, a missing list, or no selected element (-1) all report All.
        if (_playersFilters != null && AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR && _playersFilters.CurrentElementIndexSelected != -1)
        {
            return (FilterPlayer)_playersFilters.CurrentElementIndexSelected;
        }

        return FilterPlayer.All;
    }

    /// <summary>
    /// For V4, Update PAge on deleting player to avoid going empty page
    /// </summary>
    public void UpdatePageOnDeletingPlayer()
    {
        _paginationSystemGenerate.UpdatePageOnDeletingPlayer();
    }

    /// <summary>
    /// For Generate 3D/VR
    /// </summary>
    public void CloseSamplePlayersPopup()
    {
        _samplePlayersPopup.SetActive(false);
    }

}
