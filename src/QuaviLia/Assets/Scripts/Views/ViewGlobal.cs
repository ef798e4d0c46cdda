/*
 * Manages the single global UI view: it builds the shared header at start-up and creates each page
 * or popup from its prefab under the view's canvas on first use. OpenPage hides the current page
 * and shows the requested one through ShowHidePage, which picks between standard and generate-mode
 * prefabs based on the controller's UserMode. _currentPage records which page is shown; the
 * screen-ratio handler and the header's download state depend on it. The remaining public methods
 * forward model data and commands to the page views, most of which must already exist because they
 * are only created when their page is first shown.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class ViewGlobal : AbstractView
{
    /// <summary>
    /// Cached by the Instance getter; it stays null until the getter resolves it.
    /// </summary>
    private static ViewGlobal instance;
    
    [SerializeField] private GameObject _LoginPagePrefab = null;
    [SerializeField] private GameObject _ProfilePagePrefab = null;
    [SerializeField] private GameObject _PlayersPagePrefab = null;
    /// <summary>
    /// Players uses this prefab in ShowHidePage, not _PlayersPagePrefab.
    /// </summary>
    [Header("This Prefab ↓ is only use for the generate part")]
    [SerializeField] private GameObject _generatePlayersPagePrefab = null;
    [Space(4)]
    [SerializeField] private GameObject _NewPlayerPagePrefab = null;
    [SerializeField] private GameObject _NewGeneratePlayerPagePrefab = null;
    [SerializeField] private GameObject _PlayerSequencesPagePrefab = null;
    [SerializeField] private GameObject _ManuelSequencesPagePrefab = null;
    [SerializeField] private GameObject _PublicationPagePrefab = null;
    /// <summary>
    /// Publication uses this prefab instead of _PublicationPagePrefab in generate modes, or when
    /// the first launch mode is Generate3D.
    /// </summary>
    [Header("This Prefab ↓ is only use for the generate part")]
    [SerializeField] private GameObject _PublicationPagePrefabNew = null;
    [Space(4)]
    [SerializeField] private GameObject _HeaderPrefab = null;
    [SerializeField] private GameObject _newsPopupPrefab = null;
    [SerializeField] private GameObject _optionPopupRecorderPrefab = null;
    [SerializeField] private GameObject _pcEditorPopupPrefab = null;
    [SerializeField] private GameObject _OptionsPopupGlobalPrefab = null;

    /// <summary>
    /// Page and popup views are null until their prefab is first instantiated; later opens reuse
    /// the same instance and only toggle it active.
    /// </summary>
    private LoginPageViewGlobal _loginPageView = null;
    private NewPlayerPageViewGlobal _newPlayerPageView = null;
    private NewAssemblyPageViewGeneratePremium _newAssemblyPageViewGeneratePremium = null;
    private PlayersPageViewGlobal _playersPageView = null;
    private ProfilePageViewGlobal _profilePageView = null;
    private PlayerSequencesPageViewGlobal _playerSequencesPageView = null;
    private ManuelSequencesPageViewGlobal _manuelSequencesPageView = null;
    private PublicationPageViewGlobal _publicationPageView = null;
    private PublicationPageViewGeneratePremium _publicationPageViewGeneratePremium = null;
    private HeaderViewGlobal _headerView = null;
    private OptionsPopupGlobal _optionsPopupGlobal = null;



    /// <summary>
    /// None is the starting value of _currentPage, and ShowHidePage ignores it, so hiding "the
    /// current page" before any page is open does nothing.
    /// </summary>
    public enum GlobalPageView
    {
        Login,
        Profile,        
        Players,
        NewPlayer,
        PlayerSequences,
		ManuelSequences,
		Publication,
        None
    }
    private GlobalPageView _currentPage = GlobalPageView.None;

    /// <summary>
    /// Get the unique view instance
    /// </summary>
    public static ViewGlobal Instance
    {
        // Resolves the view lazily: it looks for a scene object named "View" and reads its
        // ViewGlobal component, or creates that object and adds the component if none exists. Init
        // runs only on this first resolution, so the header and common prefabs are built once.
        get
        {
            if (instance == null)
            {
                // First find view by code
                GameObject instanceGo = GameObject.Find("View");

                //Create view if not
                if (instanceGo == null)
                {
                    instanceGo = new GameObject("View");
                    instance = instanceGo.AddComponent<ViewGlobal>();
                }
                else
                {
                    instance = instanceGo.GetComponent<ViewGlobal>();
                }

                // Reached when a "View" object exists but has no ViewGlobal component; null is
                // returned and the next access searches again.
                if (instance == null)
                {
                    Debug.LogError("Can not find ViewGlobal in the View GameObject, check the call");
                    return null;
                }

                instance.Init();
            }
            return instance;
        }
    }

    public override bool IsInsideAnyWindow()
    {
        return true;
    }
    /// <summary>
    /// base.Init and InstantiateCommonPrefab run before the header is instantiated under
    /// _canvasTransform. Sibling index 0 puts the header first among the canvas children, so later
    /// siblings draw over it.
    /// </summary>
    public override void  Init()
    {
        base.Init();
        InstantiateCommonPrefab();
        _headerView =  Instantiate(_HeaderPrefab,_canvasTransform).GetComponent<HeaderViewGlobal>();
        _headerView.gameObject.transform.SetSiblingIndex(0);
    }

    /// <summary>
    /// Only the Players page reacts to a change of screen ratio; every other page keeps its layout.
    /// </summary>
    protected override void OnChangeRatioScreen()
    {
        base.OnChangeRatioScreen();

        switch (_currentPage)
        {
            case GlobalPageView.Players:
                ResizePlayersPage();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Asking for the page that is already current does nothing. Otherwise the old page is hidden
    /// first and the new one shown, so the header update at the end of ShowHidePage reflects the
    /// new page.
    /// </summary>
    public void OpenPage(GlobalPageView pageToOpen)
    {
        if (_currentPage != pageToOpen)
        {
            ShowHidePage(_currentPage, false);
            ShowHidePage(pageToOpen, true);
            _currentPage = pageToOpen;
        }
    }

    /// <summary>
    /// Creates the page on first use, places it in the canvas order, then sets it active or
    /// inactive; it runs for both showing and hiding. Login goes at sibling index 1 and Profile
    /// becomes the last sibling so it draws on top, while the other pages go to index 0.
    /// </summary>
    public void ShowHidePage(GlobalPageView pageToOpen, bool show)
    {
        switch (pageToOpen)
        {
            case GlobalPageView.Login:
                if (_loginPageView == null)
                {
                    _loginPageView = Instantiate(_LoginPagePrefab, _canvasTransform).GetComponent<LoginPageViewGlobal>();
                    _loginPageView.gameObject.transform.SetSiblingIndex(1);
                }
                _loginPageView.gameObject.SetActive(show);
                break;
            case GlobalPageView.Profile:
                if (_profilePageView == null)
                {
                    _profilePageView = Instantiate(_ProfilePagePrefab, _canvasTransform).GetComponent<ProfilePageViewGlobal>();
                    _profilePageView.gameObject.transform.SetAsLastSibling();   
                }
                _profilePageView.gameObject.SetActive(show);
                // This runs for both show and hide, so the opening animation also fires when
                // Profile is hidden.
                _profilePageView.EventAnimationOpeningPanel();
                break;
            case GlobalPageView.Players:
                if (_playersPageView == null)
                {
                    _playersPageView = Instantiate(_generatePlayersPagePrefab, _canvasTransform).GetComponent<PlayersPageViewGlobal>();
                    _playersPageView.gameObject.transform.SetSiblingIndex(0);
                }
                _playersPageView.gameObject.SetActive(show);
                break;
            case GlobalPageView.NewPlayer:
                // In Generate3D and GenerateVR the premium assembly page is used, and the break
                // leaves the switch before the standard new-player page is touched.
                if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR)
                {
                    if (_newAssemblyPageViewGeneratePremium == null)
                    {
                        _newAssemblyPageViewGeneratePremium = Instantiate(_NewGeneratePlayerPagePrefab, _canvasTransform).GetComponent<NewAssemblyPageViewGeneratePremium>();
                        _newAssemblyPageViewGeneratePremium.gameObject.transform.SetSiblingIndex(0);
                    }
                    _newAssemblyPageViewGeneratePremium.gameObject.SetActive(show);
                    break;
                }
                if (_newPlayerPageView == null)
                {
                    _newPlayerPageView = Instantiate(_NewPlayerPagePrefab, _canvasTransform).GetComponent<NewPlayerPageViewGlobal>();
                    _newPlayerPageView.gameObject.transform.SetSiblingIndex(0);
                }
                _newPlayerPageView.gameObject.SetActive(show);
                break;
            case GlobalPageView.PlayerSequences:
                if (_playerSequencesPageView == null)
                {
                    _playerSequencesPageView = Instantiate(_PlayerSequencesPagePrefab, _canvasTransform).GetComponent<PlayerSequencesPageViewGlobal>();
                    _playerSequencesPageView.gameObject.transform.SetSiblingIndex(0);
                }
                _playerSequencesPageView.gameObject.SetActive(show);
                break;
			case GlobalPageView.ManuelSequences:
				if (_manuelSequencesPageView == null)
				{
					_manuelSequencesPageView = Instantiate(_ManuelSequencesPagePrefab, _canvasTransform).GetComponent<ManuelSequencesPageViewGlobal>();
					_manuelSequencesPageView.gameObject.transform.SetSiblingIndex(0);
				}
				_manuelSequencesPageView.gameObject.SetActive(show);
				break;
            case GlobalPageView.Publication:
                // Besides the two generate modes, a first launch in Generate3D also selects the
                // premium publication page, which hides the header. The standard page shows the
                // header again.
                if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR  || My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.Generate3D )
                {
                    if (_publicationPageViewGeneratePremium == null)
                    {
                        _publicationPageViewGeneratePremium = Instantiate(_PublicationPagePrefabNew, _canvasTransform).GetComponent<PublicationPageViewGeneratePremium>();
                    }

                    // Sibling index 0 is reapplied on every call, not only on creation, so the
                    // publication page goes back behind the other canvas children each time.
                    _publicationPageViewGeneratePremium.gameObject.transform.SetSiblingIndex(0);
                    _publicationPageViewGeneratePremium.gameObject.SetActive(show);
                    _headerView.gameObject.SetActive(false);
                }
                else
                {
                    if (_publicationPageView == null)
                    {
                        _publicationPageView = Instantiate(_PublicationPagePrefab, _canvasTransform).GetComponent<PublicationPageViewGlobal>();
                    }

                    _publicationPageView.gameObject.transform.SetSiblingIndex(0);
                    _publicationPageView.gameObject.SetActive(show);
                _headerView.gameObject.SetActive(true);
                }
                break;
            case GlobalPageView.None:
                break;
        }

        // In generate modes the header is always hidden, whatever the Publication case did.
        // Otherwise its download state is set from whether the page is Players. During OpenPage
        // the call for the new page runs last, so its value wins.
        if (_headerView != null)
        {
            if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR)
            {
                _headerView.gameObject.SetActive(false);
            }
            else
            {
                _headerView.UpDateDowload(pageToOpen == GlobalPageView.Players);
            }
        }
    }

    public GlobalPageView GetCurrentPage()
    {
        return _currentPage;
    }

    /// <summary>
    /// Requires the Login page to have been shown once so that _loginPageView exists.
    /// </summary>
    public void ShowLoginFailedLoginPage()
    {
        _loginPageView.OnLoginFail();
    }


    /// <summary>
    /// Clears players, manuals and sequences from the list pages. Both the Players and
    /// PlayerSequences pages must already have been created.
    /// </summary>
    public void Deconnect()
    {
        _playersPageView.DestroyExisitingPlayers();
        _playersPageView.DestroyExisitingManuels();
        _playerSequencesPageView.DestroyExisitingsequences();
    }

    /// <summary>
    /// Existing player entries are disabled for reuse before the new list is built, so entries from
    /// the previous list don't stay visible next to the new ones.
    /// </summary>
    public void UpdatePlayers(ModelBackEndPlayers players)
    {
        _playersPageView.DisableForPoolingExistingPlayers();
        _playersPageView.CreatePlayers(players);
    }

    public void UpdatePlayerRigthsPlayersPage()
    {
        _playersPageView.CheckOrganisationRigths();
    }

    public void UpdatePlayerUIWithOrganisationRigthsPlayersPage()
    {
        // The organisation rights of the current user are read from GlobalModelManager at call
        // time and passed to the Players page.
        _playersPageView.CheckUIWithOrganisationRights(GlobalModelManager.Instance.GetOrganisationRightsForCurrentUser());
    }

    public bool HasSamplePlayersBeenLoaded()
    {
        return _playersPageView.IsPlayersSampleInit;
    }

    public void UpdateSamplePlayers(ModelBackEndPlayers players)
    {
        _playersPageView.CreateSamplePlayers(players);
    }

    public void DisplaySamplePlayersPopUp(bool isNeedOutSideMainParent = false, Transform parentWanted = null)
    {
        _playersPageView.DisplayPopUpSamplePlayer(isNeedOutSideMainParent, parentWanted);
    }

    public void SetPlayersListToTheEnd()
    {
        _playersPageView.MoveDownScrollRectPlayerContainer();
    }

    private void ResizePlayersPage()
    {
        _playersPageView.ResizePlayersPanel();
    }

    public PlayersPageViewGlobal.FilterPlayer GetCurrentPlayersFilter()
    {
        return _playersPageView.GetCurrentPlayersFilter();
    }

    public void ChangePlayersFilter( PlayersPageViewGlobal.FilterPlayer filter)
    {
        _playersPageView.ChangePlayersFilter(filter);
    }


    /// <summary>
    /// Unlike most Players forwarders this one is null-guarded, so news that arrives before the
    /// Players page exists is dropped rather than queued.
    /// </summary>
    public void UpdateNewsPanel(NewsList news)
    {
        if (_playersPageView != null)
        {
            _playersPageView.UpdateNewsPanel(news);
        }
    }

    /// <summary>
    /// A new popup is created on every call. It takes the loading screen's sibling index: with
    /// children [A, B, L, P] and L at 2 the popup moves to 2, giving [A, B, P, L], just under the
    /// loading screen when both share the canvas.
    /// </summary>
    public void OpenNewsPopup(News news, bool forceDisplay)
    {
        NewsViewGlobal newsPopupView = Instantiate(_newsPopupPrefab, _canvasTransform).GetComponent<NewsViewGlobal>();
        newsPopupView.gameObject.transform.SetSiblingIndex(_loadingScreenViewer.transform.GetSiblingIndex());
        newsPopupView.SetNews(news, forceDisplay, false);
    }

    public void UpdatePlayerSequences(ModelBackEndPlayer player)
    {
        _playerSequencesPageView.Createsequences(player);
    }

    public void AddSequenceToPlayerSequencessList(ModelBackEndSequence sequence)
    {
        _playerSequencesPageView.AddSequence(sequence);
    }

    public void RemoveSequenceFromPlayerSequencesList(string id)
    {
        _playerSequencesPageView.RemoveSequence(id);
    }

    public void SetPlayerSequencesListToTheEnd()
    {
        _playerSequencesPageView.MoveDownScrollBarSequenceContainer();
    }
	
	/// <summary>
	/// Requires the ManuelSequences page to have been shown once; the page's own Init receives the
	/// manual and its players.
	/// </summary>
	public void UpdateManuelSequences(ModelBackEndManuel manuel, List<ModelBackEndPlayer> players)
	{
		_manuelSequencesPageView.Init(manuel, players);
	}

	public void SetManuelSequencesListToTheEnd()
	{
		_manuelSequencesPageView.MoveDownScrollBarSequenceContainer();
	}

	/// <summary>
	/// The premium page is created and shown here directly, without going through OpenPage, so
	/// _currentPage is not changed. The else branch uses _publicationPageView, which only
	/// ShowHidePage creates.
	/// </summary>
	public void UpdatePublication(ModelBackEndAbstractPlayerManuel project, bool isUnlimitedOrganisation)
    {
        if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR || My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.Generate3D)
        {
            if (_publicationPageViewGeneratePremium == null)
            {
                _publicationPageViewGeneratePremium = Instantiate(_PublicationPagePrefabNew, _canvasTransform).GetComponent<PublicationPageViewGeneratePremium>();
            }

            _publicationPageViewGeneratePremium.gameObject.transform.SetSiblingIndex(0);
            _publicationPageViewGeneratePremium.gameObject.SetActive(true);
            _headerView.gameObject.SetActive(false);

            _publicationPageViewGeneratePremium.UpdatePublication(project, isUnlimitedOrganisation);
        }
        else
        {
            _headerView.gameObject.SetActive(true);
            
            _publicationPageView.UpdatePublication(project, isUnlimitedOrganisation);
        }
    }

    /// <summary>
    /// Requires the premium publication page to exist, either from ShowHidePage or from
    /// UpdatePublication in a generate mode.
    /// </summary>
    public void CheckUIPublicationPage()
    {
        _publicationPageViewGeneratePremium.CheckInteractibilityLogoPublicationPageFirstTime();


    }

    public void UpdateProfile(ModelBackEndUser user, ModelBackEndOrganisationRights organisationRights)
    {
        _profilePageView.UpdateProfile(user, organisationRights);
    }

    public void SetNewPlayerPageToUpdateAssemblyOnly(ModelBackEndPlayer playerToUpdate)
    {
        _newPlayerPageView.SetAsUpdateAssemblyOnly(playerToUpdate);
    }

    /// <summary>
    /// The new-player forwarders below are null-guarded, so loading progress and missing-part
    /// updates do nothing until that page has been created. In generate modes they never reach the
    /// premium assembly page.
    /// </summary>
    public void UpdateNewPlayerLoadingBar(float progress)
    {
        if (_newPlayerPageView != null)
        {
            _newPlayerPageView.UpdateLoadingBar(progress);
        }
    }

    public void UpdateNewPlayerCurrentFileLoading(string currentFileLoading)
    {
        if (_newPlayerPageView != null)
        {
            _newPlayerPageView.UpdateLoadingCurrentFile(currentFileLoading);
        }
    }

    public void ShowHideNewPlayerMissingPart(bool show)
    {
        if (_newPlayerPageView != null)
        {
            _newPlayerPageView.ShowHideMissingPart(show);
        }
    }

    public void SetNewPlayerMissingElements(string missingElement)
    {
        if (_newPlayerPageView != null)
        {
            _newPlayerPageView.SetMissingElements(missingElement);
        }
    }

    /// <summary>
    /// Creates a new download popup on every call, with no reuse or sibling ordering.
    /// </summary>
    public void OpenPcEditorDownloadPopup(bool canUseEditorFatClient)
    {
        PcClientViewGlobal pcClientDownloadPopup = Instantiate(_pcEditorPopupPrefab, _canvasTransform).GetComponent<PcClientViewGlobal>();
        pcClientDownloadPopup.Init(canUseEditorFatClient);
    }

    public void SetNameProfileHeader()
    {
        _headerView.InitHeader();
    }

    /// <summary>
    /// Only one options popup is ever created; OnClickOpenWindow runs before the object is
    /// reactivated.
    /// </summary>
    public void ShowOptionsPopupGlobal()
    {
        if (_optionsPopupGlobal == null)
        {
            _optionsPopupGlobal = Instantiate(_OptionsPopupGlobalPrefab, _canvasTransform).GetComponent<OptionsPopupGlobal>();
        }

        _optionsPopupGlobal.OnClickOpenWindow();
        _optionsPopupGlobal.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false until the popup has been created, then depends on its IsOpen.
    /// </summary>
    public bool IsOpenOptionsPopupGlobal()
    {
        return _optionsPopupGlobal != null && _optionsPopupGlobal.IsOpen;
    }


    /// <summary>
    /// A new recorder popup on every call, placed at the loading screen's index minus one: with [A,
    /// B, L, P] and L at 2 it goes to 1, giving [A, P, B, L], so one sibling stays between it and
    /// the loading screen. Init with the sequence id runs after the window has been opened and
    /// activated.
    /// </summary>
    public void ShowOptionsRecorderPopup(string sequenceId)
    {
        RecorderSettingsPopupViewGlobal recorderSettingsPopupViewGlobal = Instantiate(_optionPopupRecorderPrefab, _canvasTransform).GetComponent<RecorderSettingsPopupViewGlobal>();

        recorderSettingsPopupViewGlobal.transform.SetSiblingIndex(_loadingScreenViewer.transform.GetSiblingIndex()-1);
        recorderSettingsPopupViewGlobal.OnClickOpenWindow();
        recorderSettingsPopupViewGlobal.gameObject.SetActive(true);

        recorderSettingsPopupViewGlobal.Init(sequenceId);
    }

    public void UpdatePageOnDeletingPlayer()
    {
        _playersPageView.UpdatePageOnDeletingPlayer();
    }

    public void CloseGlobalSamplePlayersPopup()
    {
        _playersPageView.CloseSamplePlayersPopup();
    }
}
