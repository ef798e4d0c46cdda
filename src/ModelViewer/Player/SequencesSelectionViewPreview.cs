/*
 * Builds the page that lists a player's sequences under a header. SetPlayerAndCreateSequences
 * starts two coroutines that run side by side. One waits for the language manager and picks a
 * language available for the player title. The other waits for languages and the organisation
 * image, fills the title, description and images, creates the sequence entries and hides the
 * loading screen. Separately, Start runs InitUI, which chooses between the global player page and
 * the older list layout from the launch mode and the current project type. The home, sharing,
 * delete and external-viewer handlers clean this page's state or pass control to other managers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class SequencesSelectionViewPreview : MonoBehaviour
{
    [SerializeField] private LanguageText _titlePlayer;
    [SerializeField] private LanguageText _descriptionPlayer;
    [SerializeField] private Transform _sequencesContainer;
    [SerializeField] private GameObject _sequencePrefab;
    [SerializeField] private GameObject _buttonHome;
    [SerializeField] private GameObject _buttonReturn;
    [SerializeField] private Button _buttonPlayManual;
    [SerializeField] private LanguesChangerView _languePlayer;
    [SerializeField] private GameObject _HeaderInfoPlayer;
    [SerializeField] private Image _imagePlayer;
    [SerializeField] private Image _imageOrganisation;
    [SerializeField] private GameObject _openButtonExternalViewer;
    [SerializeField] private GameObject _deletePlayerAssociateButtonGameObject;
    [SerializeField] private GameObject _sharingOptionsGameObject;
    [SerializeField] private GameObject _sequencesContentGameObject;

    //REFERENCE FOR GLOBAL PLAYER PAGE VIEW
    [SerializeField] private GameObject _homeIcon;
    [SerializeField] private Button _homeButtonLogo;
    [SerializeField] private PlayerSequencesPageViewGlobal _playerSequencesPageViewGlobalScript;
    [SerializeField] private TextMeshProUGUI _titlePlayerText;
    [SerializeField] private TextMeshProUGUI _descriptionPlayerText;

    /// <summary>
    /// Holds the entries made by CreateSequences; DestroyExisitingSequences destroys their
    /// GameObjects and empties the list, so a later call replaces entries instead of stacking them.
    /// </summary>
    private List<SequenceViewPreview> _sequences = new List<SequenceViewPreview>();

    public PlayerSequencesPageViewGlobal PlayerSequencesPageViewGlobalScript
    {
        get
        {
            return _playerSequencesPageViewGlobalScript;
        }
    }
    private void Start()
    {
        InitUI();
    }

    private void InitUI()
    {
        //If project exist so we are in the publication
        if (My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.PUBLICATION && GlobalModelManager.Instance.CurrentProject != null)
        {
            Debug.Log("we are loading form publication page");
            _playerSequencesPageViewGlobalScript.gameObject.SetActive(true);
            _homeIcon.SetActive(true);
            _homeButtonLogo.interactable = true;
            _deletePlayerAssociateButtonGameObject.SetActive(false);
            _sharingOptionsGameObject.SetActive(true);
            _sequencesContentGameObject.SetActive(false);

            // The thumbnail is first requested as Player; for a Manuel project the block below
            // switches to the older layout and requests it again as Manuel.
            ShowThumbnail(GlobalModelManager.Instance.CurrentProject, ProjectType.Player);

            if (GlobalModelManager.Instance.CurrentProject.GetProjectType() == ProjectType.Manuel)
            {
                Debug.Log("we are loading form publication link ");
                _playerSequencesPageViewGlobalScript.gameObject.SetActive(false);

                //show old version
                _sequencesContentGameObject.SetActive(true);
                _homeIcon.SetActive(false);
                _homeButtonLogo.interactable = false;
                _deletePlayerAssociateButtonGameObject.SetActive(false);
                _sharingOptionsGameObject.SetActive(false);
                _openButtonExternalViewer.SetActive(false);

                ShowThumbnail(GlobalModelManager.Instance.CurrentProject, ProjectType.Manuel);
            }

        }
        else
        {
            Debug.Log("we are loading form publication link ");
            _playerSequencesPageViewGlobalScript.gameObject.SetActive(false);
            _sequencesContentGameObject.SetActive(true);
            _homeIcon.SetActive(false);
            _homeButtonLogo.interactable = false;
            _deletePlayerAssociateButtonGameObject.SetActive(false);
            _sharingOptionsGameObject.SetActive(false);

            // CurrentProject may be null on this path; ShowThumbnail then only logs a warning.
            ShowThumbnail(GlobalModelManager.Instance.CurrentProject, ProjectType.Player);
        }



    }


    /// <summary>
    /// Initializes the language changer and creates the sequences of the player
    /// </summary>
    /// <param name="defaultStatePoi">The model of the player</param>
    /// <param name="pois">The models of the differents sequences of the player</param>
    public void SetPlayerAndCreateSequences(ModelScenePOI defaultStatePoi, List<ModelScenePOI> pois, bool isManual = false)
    {
        // Both coroutines start at once and do not wait for each other; each polls on its own
        // until the language manager is ready.
        StartCoroutine(SetLanguageAvailableForProjectCoroutine(defaultStatePoi.m_sceneMarkerModel.CheckPlayerTitle()));
        StartCoroutine(ManageHeadersAndCreatePois(defaultStatePoi, pois));

        // The manual play button is shown only for manual players and is clickable only when at
        // least one sequence exists.
        _buttonPlayManual.gameObject.SetActive(isManual);
        if (isManual)
        {
            _buttonPlayManual.interactable = pois.Count > 0;
            // Removing old listeners first keeps repeated calls from stacking several broadcasts
            // on one click.
            _buttonPlayManual.onClick.RemoveAllListeners();
            if (pois.Count > 0)
            {
                // Sends the same message a SequenceViewPreview click sends, with the first
                // sequence's id turned into a path and index 0.
                _buttonPlayManual.onClick.AddListener(() => { Messenger.Broadcast<string, int>("_ON_CLICK_SCENEMENU_BUTTON_", pois[0].m_id.Replace("|", "/").Replace(" ", ""), 0); });
            }
        }
        Debug.Log(GlobalModelManager.Instance.CurrentProject);
        // The external viewer button shows only in Preview mode, and only when the page URL
        // contains "/players" or does not contain "?player".
        _openButtonExternalViewer.SetActive(AbstractControler.Mode == UserMode.Preview && (Application.absoluteURL.Contains("/players") || !Application.absoluteURL.Contains("?player")));
    }

    /// <summary>
    /// Creates the differents sequences of the player
    /// </summary>
    /// <param name="pois">Models of the sequences</param>
    private void CreateSequences(List<ModelScenePOI> pois)
    {
        // Existing entries are cleared first; a null or empty list then leaves the container
        // empty.
        DestroyExisitingSequences();
        if (pois != null && pois.Count > 0)
        {
            for (int i = 0; i < pois.Count; ++i)
            {
                SequenceViewPreview seq = Instantiate(_sequencePrefab, _sequencesContainer).GetComponent<SequenceViewPreview>();

                // Index i is the entry's position in pois and is the value the entry broadcasts
                // when clicked.
                seq.SetSequence(pois[i], i);
                _sequences.Add(seq);
            }
        }
    }


    /// <summary>
    /// Creates the differents sequences of the player
    /// </summary>
    /// <param name="player">Model of the player</param>
    private void CreateSequenceGlobalVersion(ModelBackEndPlayer player)
    {
        // The global page builds its own entries from the player model, so _sequences stays
        // untouched on this path.
        _playerSequencesPageViewGlobalScript.Createsequences(player);
    }


    /// <summary>
    /// Destroy the sequences of the player
    /// </summary>
    public void DestroyExisitingSequences()
    {
        if (_sequences != null && _sequences.Count > 0)
        {
            foreach (SequenceViewPreview seq in _sequences)
            {
                // Destroy removes the GameObjects at the end of the frame, while the list is
                // cleared right away, so new entries can be added in the same frame.
                Destroy(seq.gameObject);
            }
        }
        _sequences.Clear();
    }


    /// <summary>
    /// Changes the language chosen to the first language avaible for the player and initializes the language changer
    /// </summary>
    /// <param name="projectTitleId">Language id of the player title</param>
    private IEnumerator SetLanguageAvailableForProjectCoroutine(string projectTitleId)
    {
        // Availability is read from the language manager's dictionaries, so the method polls once
        // per frame until the manager is initialized.
        while (!LangManager.Instance.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }

        int tentativeIndexLanguage = -1;
        // One flag per language index, telling whether the title id has text in that language.
        List<bool> availableLanguages = LangManager.Instance.GetCurrentDictionnarieLanguageAvailable(projectTitleId);

        int currentIndexLanguage = InternalLangManager.Instance.GetCurrentLanguageIndex();
        // Keeps the current language when its index is in range and flagged; otherwise takes the
        // first flagged index, and falls back to 0 when none is flagged. Example: flags [false,
        // true, true] with current index 0 give 1; with current index 2 it stays 2.
        if (currentIndexLanguage < availableLanguages.Count && availableLanguages[currentIndexLanguage])
        {
            tentativeIndexLanguage = currentIndexLanguage;
        }
        else
        {
            tentativeIndexLanguage = availableLanguages.FindIndex((l) => { return l; });
        }
        if (tentativeIndexLanguage == -1)
        {
            tentativeIndexLanguage = 0;
        }

        LangManager.Instance.ChangeCurrentLanguage(tentativeIndexLanguage);

        // With zero or one available language the changer is hidden, since there is nothing to
        // switch to.
        if (availableLanguages.FindAll((bool b) => { return b; }).Count <= 1)
        {
            _languePlayer.gameObject.SetActive(false);
        }
        else
        {
            _languePlayer.gameObject.SetActive(true);
            _languePlayer.InitProjectLanguageChangerView(availableLanguages, tentativeIndexLanguage);
        }
    }

    public void OnClickGeneralSettingPlayer()
    {
        // The associated model becomes the current viewer before its scene is opened by id.
        GlobalModelManager.Instance.SwitchCurrentViewerToCurrentPlayer(GlobalModelManager.Instance.CurrentProjectAssociatedModel);
        ControlerPreview.Instance.OpenModelViewerSceneForPlayer(GlobalModelManager.Instance.CurrentProjectAssociatedModel.id.ToString());
    }

    public void OnClickConsultPlayer()
    {
        // The URL is the publication base, then the associated model's publication code, then
        // "?player".
        Utils.OpenURLInNewTab(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProjectAssociatedModel.publication.pubCode + "?player");
    }

    /// <summary>
    /// Clicks on the home button and clears the language file of the scene
    /// </summary>
    public void OnClickOnHome()
    {
        // Cleaning happens before the broadcast, so listeners reacting to the home message already
        // find the prefab and language data cleared.
        ViewPreview.Instance.CleanPrefab();

        //If i clicked on home so it mean that i want to leave this page so clean everything to restaured with the new project 
        LangManager.Instance.CleanAll();

        Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_");
    }

    public void OnClickOnSharingOptions()
    {
        ViewPreview.Instance.CleanPrefab();

        //Leaving this page so clean everything to restaured with the new project 
        LangManager.Instance.CleanAll();
        // Same cleanup as OnClickOnHome, but control goes to the sharing options instead of a home
        // broadcast.
        ViewPreview.Instance.OnClickSharingOptionsButton();
    }

    public void OnClickDeletePlayerFromViewer()
    {
        // Nothing is deleted here; the arguments are language ids for the title, message and
        // buttons, and deletion runs only from the confirm callback.
        AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_DeleteAssociatedPlayerTitle",
                                                       "INTERNALM3PSYSAZA_DeleteAssociatedPlayer",
                                                        new Callback(OnConfirmDeletePlayerAssociateViewer), null,
                                                        "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    private void OnConfirmDeletePlayerAssociateViewer()
    {

        //if it's a global player delet it
        if (!string.IsNullOrEmpty(((ModelBackEndPlayer)GlobalModelManager.Instance.CurrentProject).defaultState))
        {
            GlobalModelManager.Instance.DeletePlayer(GlobalModelManager.Instance.CurrentProject.id.ToString(), () => OnClickOnHome());
        }
        else
        {
            // The catch takes any exception from this block, including an empty associated list,
            // and only logs a warning; the statistic is sent only when DeletePlayer returns
            // without throwing.
            try
            {
                GlobalModelManager.Instance.DeletePlayer(GlobalModelManager.Instance.CurrentProject.GetAssociatedModelsParseList()[0],
                                                   () => OnClickOnHome());
                My3DplayerManager.Instance.SendStatistic("Delete associate player");
            }
            catch
            {
                Debug.LogWarning("Cannot delet the player associated !!! please check if your list is empty or if your list contain the good id to delete");
            }
        }
    }

    private void ShowThumbnail(ModelBackEndAbstractPlayerManuel projectModel, ProjectType _projectType)
    {
        if (projectModel != null)
        {
            // The stored thumbnail is requested only when its storageId is non-empty; the texture
            // is set on _imagePlayer.
            if (projectModel.thumbnail != null && projectModel.thumbnail.storageId != null && projectModel.thumbnail.storageId != string.Empty)
            {
                string thumbnail = projectModel.thumbnail.storageId.ToString();
                GlobalModelManager.Instance.GetTexture2DFromAttachementId(thumbnail, SetImageWithTexture, false);
            }
            //HERE WE SHOW THE NEW VERSION THIS PROJECT IS NOT A PLAYER MANUAL BUT THE NEW GLOBAL PLAYER
            if (_projectType == ProjectType.Player && string.IsNullOrEmpty(((ModelBackEndPlayer)projectModel).defaultState))
            {
                string documentId = ((ModelBackEndPlayer)projectModel).documentId;
                GlobalModelManager.Instance.GetTexture2DFromAttachementId(documentId, SetImageWithTexture, true);
            }

        }
        else
            Debug.LogWarning("Your project model is null please check it");



    }

    private void SetImageWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imagePlayer);
    }

    public void SetOrganisationImage(Sprite sprite)
    {
        // A null sprite changes nothing, so the image stays hidden after
        // ManageHeadersAndCreatePois has turned it off.
        if (sprite != null)
        {
            _imageOrganisation.gameObject.SetActive(true);
            _imageOrganisation.sprite = sprite;
        }
    }

    public IEnumerator ManageHeadersAndCreatePois(ModelScenePOI defaultStatePoi, List<ModelScenePOI> pois)
    {
        // Waits for both conditions so SetOrganisationImage below receives the final organisation
        // sprite rather than an unloaded one.
        while (!LangManager.Instance.IsInitialized() || !AbstractView.IsOrganisationImageLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        ModelSceneMarkerTexture texturePlayer = defaultStatePoi.m_sceneMarkerModel.CheckPlayerImage();

        //If Project exist so we get the title and description from the project      
        if (My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.PUBLICATION && GlobalModelManager.Instance.CurrentProject != null)
        {
            _titlePlayer.ForceTextChange(
                    GlobalModelManager.Instance.CurrentProject.name

            );

            _descriptionPlayer.ForceTextChange(
                GlobalModelManager.Instance.CurrentProject.description
            );
        }
        else
        {
            _titlePlayer.ChangeLanguageText(defaultStatePoi.m_sceneMarkerModel.CheckPlayerTitle(), null);
            _descriptionPlayer.ChangeLanguageText(defaultStatePoi.m_sceneMarkerModel.CheckPlayerDescription(), null);
        }

        // The header and both images start hidden; the branches below turn back on only what
        // applies.
        _HeaderInfoPlayer.SetActive(false);
        _imagePlayer.gameObject.SetActive(false);
        _imageOrganisation.gameObject.SetActive(false);

        // Gives the organisation sprite to _imageOrganisation
        SetOrganisationImage(AbstractView.OrganisationSprite);

        // Tells if there is a description
        bool isThereNoDescription = string.IsNullOrEmpty(LangManager.Instance.GetString(_descriptionPlayer.LanguageID));

        // If no image from the organisation and a player image, we display it
        if (!_imageOrganisation.gameObject.activeSelf && !string.IsNullOrEmpty(texturePlayer.m_url))
        {
            _HeaderInfoPlayer.SetActive(true);
            _imagePlayer.gameObject.SetActive(true);
            LoadSpriteImagePlayer(texturePlayer);
            Debug.Log("on passe ici 10");
        }
        // If there is no image from the organisation, a player image and no description
        else if (!_imageOrganisation.gameObject.activeSelf && !string.IsNullOrEmpty(texturePlayer.m_url) && isThereNoDescription)
        {
            _imagePlayer.gameObject.SetActive(true);
            LoadSpriteImagePlayer(texturePlayer, false);
            Debug.Log("on passe ici 9");
        }
        // If there is a description, we force to display the header and we hide the image
        else if (!isThereNoDescription)
        {
            _HeaderInfoPlayer.SetActive(true);
            _imagePlayer.gameObject.SetActive(false);
        }

        // A non-empty project thumbnail is also loaded into _imagePlayer and replaces an earlier
        // image if it arrives later; without a thumbnail, the header and player image are forced
        // visible whatever the branches above chose.
        if (GlobalModelManager.Instance.CurrentProject != null && GlobalModelManager.Instance.CurrentProject.thumbnail != null && GlobalModelManager.Instance.CurrentProject.thumbnail.storageId != null && GlobalModelManager.Instance.CurrentProject.thumbnail.storageId != string.Empty)
        {
            string thumbnail = GlobalModelManager.Instance.CurrentProject.thumbnail.storageId.ToString();

            //Thumbnail image instead of the player model image
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(thumbnail, LoadSpriteImagePlayer, false);
        }
        else
        {
            _HeaderInfoPlayer.SetActive(true);
            _imagePlayer.gameObject.SetActive(true);
        }

        // Manuel projects in publication mode, and every launch outside publication mode, use
        // instantiated prefab entries; other publication projects pass the associated model to the
        // global page.
        if (My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.PUBLICATION && GlobalModelManager.Instance.CurrentProject != null)
        {
            if (GlobalModelManager.Instance.CurrentProject.GetProjectType() == ProjectType.Manuel)
            {
                //THIS IS THE OLD WAY TO CREATE SEQUENCES
                CreateSequences(pois);
            }
            else
            {
                //THIS IS THE NEW WAY TO CREATE SEQUENCES USING MODEL                                                      
                CreateSequenceGlobalVersion(GlobalModelManager.Instance.CurrentProjectAssociatedModel);
            }
        }
        else
        {
            //THIS IS THE OLD WAY TO CREATE SEQUENCES
            CreateSequences(pois);
        }


        // Runs after entries are created or handed off; image loads started above may still be in
        // progress.
        ControlerPreview.Instance.HideLoadingScreen();
    }

    private void LoadSpriteImagePlayer(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imagePlayer);
    }

    private void LoadSpriteImagePlayer(ModelSceneMarkerTexture texturePlayer, bool isImageForPlayer = true)
    {
        string spriteName = texturePlayer.m_spriteName;
        // Same URL rule as in SequenceViewPreview: the URL must be set and end neither in a slash
        // nor in "null".
        if (texturePlayer.m_url != null && !texturePlayer.m_url.EndsWith("/") && !texturePlayer.m_url.EndsWith("null"))
        {
            // With isImageForPlayer false the texture goes to the organisation image, which
            // SetOrganisationImageWithTexture then shows.
            if (isImageForPlayer)
            {
                ViewPreview.Instance.LoadSpriteProjectWithName(spriteName, SetImagePlayerWithTexture);
            }
            else
            {
                ViewPreview.Instance.LoadSpriteProjectWithName(spriteName, SetOrganisationImageWithTexture);
            }
        }
    }

    private void SetImagePlayerWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imagePlayer);
    }

    private void SetOrganisationImageWithTexture(Texture2D texture)
    {
        _imageOrganisation.gameObject.SetActive(true);
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imageOrganisation);
    }
    public void OnClickOpenExternalScene()
    {
        CheckProjectToOpen();

    }

    private void CheckProjectToOpen()
    {
        Debug.LogWarning("NEEED TO MAKE FUNCTION TO OPEN VIEWER/PLAYER INSIDE UNITY");
        // The return-button flag is set before the open call, so it is already in place when the
        // external viewer opens.
        UtilsVariables.DisplayReturnButtonInExternalViewerWebGl = true;
        ControlerPreview.Instance.ForceOpenCurrentModelInExternal("", UserMode.ExternalViewer);

    }
}
