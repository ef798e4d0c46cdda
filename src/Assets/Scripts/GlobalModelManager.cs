/*
 * Holds the signed-in session and the backend models in one persistent Unity singleton: the user,
 * the organisation rights, the cached list of players and manuals, the selected project, its
 * associated model and the current sequence. Public methods store ids or callbacks and then ask
 * ResourcesManager.backendCommunicator for JSON. Private receive methods deserialize the reply,
 * replace the current model, patch the matching entry in the cached list and invoke the stored
 * callback. Most request kinds keep a single pending callback field that the reply clears, while
 * sequence requests queue theirs and each reply dequeues one. Many calls read ProjectId and
 * _sequenceId, so an id setter or a fetch that sets them must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour so it can sit on a GameObject that survives scene loads and can host
/// LanguageTextXmlFixer components added at runtime.
/// </summary>
public class GlobalModelManager : MonoBehaviour
{
    /// <summary>
    /// The single live instance, created lazily by Instance; it is never looked up in the scene.
    /// </summary>
    private static GlobalModelManager instance;

    public static GlobalModelManager Instance
    {
        get
        {
            if (instance == null)
            {
                // The first access builds its own host GameObject. DontDestroyOnLoad is applied
                // only while playing, so an access in edit mode creates a plain object that is not
                // marked to survive scene loads.
                var go = new GameObject("GlobalModelManager");
                instance = go.AddComponent<GlobalModelManager>();
                if(Application.isPlaying) DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    private ModelBackEndUser _user = null;
    public ModelBackEndUser CurrentUser { get { return _user; } }
    /// <summary>
    /// Filled by the organisation-rights requests; every rights-based property below has a fixed
    /// fallback while this is null.
    /// </summary>
    private ModelBackEndOrganisationRights _organisationRights;
    public ModelBackEndOrganisationRights OrganisationRights { get { return _organisationRights; } }

    private ModelBackEndPlayers _players = null;
    public ModelBackEndPlayers CurrentUserPlayers { get { return _players; } }
    private ModelBackEndPlayers _sampleplayers;
    public ModelBackEndPlayers SamplePlayers { get { return _sampleplayers; } }

    /// <summary>
    /// The selected project, which is either a ModelBackEndPlayer or a ModelBackEndManuel; the
    /// typed views CurrentPlayer and CurrentManuel below return null for the other kind.
    /// </summary>
    private ModelBackEndAbstractPlayerManuel _project = null;
    public ModelBackEndAbstractPlayerManuel CurrentProject { get { return _project; } }

    /// <summary>
    /// Set when the current project is linked to another player, for example by
    /// DeserializeCurrentProjectAssociatedModel or the switch methods near the end of the class.
    /// </summary>
    private ModelBackEndPlayer _currentProjectAssociatedModel = null;
    /// <summary>
    /// Falls back to the current project itself when no associated model is loaded. The explicit
    /// cast gives null when there is no project, but it throws when the current project is a
    /// manual, so callers on manuals must have an associated model set.
    /// </summary>
    public ModelBackEndPlayer CurrentProjectAssociatedModel
    {
        get
        {
            if (_currentProjectAssociatedModel != null)
            {
                return _currentProjectAssociatedModel;
            }
            return (ModelBackEndPlayer)_project;
        }
    }

    /// <summary>
    /// Uses a type test, so with a manual selected, or nothing selected, this is null and no cast
    /// is attempted.
    /// </summary>
    public ModelBackEndPlayer CurrentPlayer
    {
        get
        {
            if (_project is ModelBackEndPlayer)
            {
                return (ModelBackEndPlayer)_project;
            }
            else
            {
                return null;
            }
        }
    }

    public ModelBackEndManuel CurrentManuel
    {
        get
        {
            if (_project is ModelBackEndManuel)
            {
                return (ModelBackEndManuel)_project;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// With no project selected this reports Player, so code that branches on the type takes the
    /// player path even when nothing is loaded.
    /// </summary>
    public ProjectType CurrentProjectType
    {
        get
        {
            if (_project == null)
            {
                return global::ProjectType.Player;
            }
            else
            {
                return _project.GetProjectType();
            }
        }
    }

    private ModelBackEndSequence _sequence = null;
    public ModelBackEndSequence CurrentSequence { get { return _sequence; } }

    private NewsList _news;
    public NewsList News { get { return _news; } }

    private ProductsList _products;
    public ProductsList Products { get { return _products; } }

    private ServiceStatus _serviceStatus;
    public ServiceStatus ServiceStatus { get { return _serviceStatus; } }

    private string _login = string.Empty;
    private string _password = string.Empty;
    private string _userId = string.Empty;
    private string _projectId = string.Empty;
    private string _sequenceId = string.Empty;
    private string _projectIdAssociatedPlayer = string.Empty;

    public string UserId
    {
        get
        {
            return _userId;
        }
    }

    /// <summary>
    /// Dereferences CurrentProject without a check; ProjectId below guards it before calling.
    /// </summary>
    public string CurrentProjectId
    {
        get
        {
            return CurrentProject.id.ToString();
        }
    }

    /// <summary>
    /// An explicitly stored id wins. Only when that is empty does it fall back to the loaded
    /// project's id, so after EmptyCurrentProjectAndSequence, with both cleared, it returns an
    /// empty string.
    /// </summary>
    public string ProjectId
    {
        get
        {
            if (string.IsNullOrEmpty(_projectId) && CurrentProject != null)
            {
                return CurrentProjectId;
            }
            return _projectId;
        }
    }

    /// <summary>
    /// Falls back to the raw _projectId field, not to the ProjectId property, so the loaded-project
    /// fallback above does not apply here.
    /// </summary>
    public string ProjectIdAssociatedPlayer
    {
        get
        {
            if (!string.IsNullOrEmpty(_projectIdAssociatedPlayer))
            {
                return _projectIdAssociatedPlayer;
            }
            return _projectId;
        }
    }

    public bool HasProjectIdAssociatedPlayer()
    {
        return !string.IsNullOrEmpty(_projectIdAssociatedPlayer);
    }

    /// <summary>
    /// Gives the player's documentId, or an empty string when no project is selected or the project
    /// is a manual.
    /// </summary>
    public string JsonId
    {
        get
        {
            if(CurrentPlayer == null)
            {
                return "";
            }
            return CurrentPlayer.documentId;
        }
    }

    public string SequenceId
    {
        get
        {
            return _sequenceId;
        }
    }
    
    public string Login
    {
        get
        {
            return _login;
        }
    }
    public string Password
    {
        get
        {
            return _password;
        }
    }

    private bool _isPremiumUser = false;
    /// <summary>
    /// Read straight from the rights object on every call, so it is false until the rights request
    /// has answered.
    /// </summary>
    public bool IsPremiumUser
    {
        get
        {
            if (_organisationRights == null)
                return false;
            return _organisationRights.canUseEditorFatClient;
        }
    }

    /// <summary>
    /// Before the rights have arrived this reports 3; after that the organisation's own
    /// playerMaxAllowed is used.
    /// </summary>
    public int NbPlayerMax
    {
        get
        {
            if(_organisationRights == null)
                return 3;
            return _organisationRights.playerMaxAllowed;
        }
    }

    public int NbViewerCreated
    {
        get
        {
            if (_organisationRights == null)
                return 0;
            return _organisationRights.viewerNbCreated;
        }
    }

    public int NbViewerSamleCreated
    {
        get
        {
            if (_organisationRights == null)
                return 0;
            return _organisationRights.viewerSampleNbCreated;
        }
    }

    public int NbCreated
    {
        get
        {
            if (_organisationRights == null)
                return 0;
            return _organisationRights.playerNbCreated;
        }
    }
    /// <summary>
    /// Overwritten from maxItems on every players-list reply, so a value set through the setter
    /// only lasts until the next list or pagination response.
    /// </summary>
    private int _numberMaxItems = 0;
    public int NumberMaxItems
    {
        get { return _numberMaxItems; }
        set { _numberMaxItems = value; }
    }
    /// <summary>
    /// Holds the sum that the rights handlers compute when a response arrives; it is not recomputed
    /// if the two counts change later.
    /// </summary>
    public int NbViewerCreatedCountingSample
    {
        get
        {
            if (_organisationRights == null)
                return 0;
            return _organisationRights.viewerNBCreatedCountingSample;
        }
    }

    //Callback
    private Callback _callbackPublication = null;
    /// <summary>
    /// Each of these fields holds at most one pending callback. A second request of the same kind
    /// before the reply replaces the stored callback and only logs a warning, and the reply handler
    /// clears the field once it has run.
    /// </summary>
    private Callback<ModelBackEndPlayers> _callbackPlayers = null;
    private Callback<ModelBackEndPlayer> _callbackPlayer = null;
    private Callback<ModelBackEndManuel> _callbackManuel = null;
    private Callback _callbackProject = null;
    private Callback _callbackUpdateAll = null;
    private Callback _callbackGeneric = null;

    /// <summary>
    /// Write-only hook. ListModelBackendPlayersReceived invokes it after every players-list or
    /// pagination reply and never clears it, so it fires on each such reply.
    /// </summary>
    private Callback _requestModelBackEndPlayerDone;
    public Callback RequestModelBackEndPlayerDone
    {
        set { _requestModelBackEndPlayerDone = value; }
    }

    /// <summary>
    /// Sequence requests queue their callbacks instead of using a single slot. Each sequence reply
    /// dequeues one, so replies are matched to callbacks only by arrival order.
    /// </summary>
    private Queue<Callback<ModelBackEndSequence>> _callbackSequence = new Queue<Callback<ModelBackEndSequence>>();

    /// <summary>
    /// Copies of project models kept while scenes change, keyed by documentId and pubCode; see the
    /// add, remove and state methods at the end of the class.
    /// </summary>
    private List<ProjectModel> _localListProjectModelKeepDataBetweenScene = new List<ProjectModel>();
    public List<ProjectModel> LocalListProjectModelKeepDataBetweenScene
    {
        get { return _localListProjectModelKeepDataBetweenScene; }
    }

    /// <summary>
    /// Clears only the two model references. The stored ids stay, so ProjectId and SequenceId still
    /// report the old selection.
    /// </summary>
    public void EmptyCurrentPlayerAndSequence()
    {
        _project = null;
        _sequence = null;
    }
    /// <summary>
    /// The fullest local reset: it drops the project, the sequence and the associated model
    /// together with all three stored ids, but it keeps the user, the rights and the cached players
    /// list.
    /// </summary>
    public void CleanLocalDataVariable()
    {
        _project = null;
        _sequence = null;
        _currentProjectAssociatedModel = null;
        _projectId = string.Empty;
        _sequenceId = string.Empty;
        _projectIdAssociatedPlayer = string.Empty;
    }

    /// <summary>
    /// The values stay on the singleton and are exposed through Login and Password; IsUserLog
    /// treats any non-empty login as signed in.
    /// </summary>
    public void SetLoginInfo(string login, string password)
    {
        _login = login;
        _password = password;
    }
    public void CheckLoginWithLoginAndPassword(string login, string password, Callback<bool> loginResultCallback)
    {
        // The credentials are stored before the communicator is called, because that call receives
        // only the result callback.
        SetLoginInfo(login, password);
        ResourcesManager.backendCommunicator.CheckLoginWithLoginAndPassword(loginResultCallback);
    }

    public bool IsUserLog()
    {
        return !string.IsNullOrEmpty(_login);
    }

    /// <summary>
    /// Uses the generic callback slot, which is shared with SetUserLoginAndToken,
    /// GetCurrentPlayerFromBackend and UpdateCurrentPlayer, so only one of these can wait for a
    /// reply at a time.
    /// </summary>
    public void GetUserForLoginAndPassword(Callback callback = null)
    {
        if (_callbackGeneric != null)
        {
            Debug.LogWarning("Warning : a callback Generic is already set ... check your computing order");
        }
        _callbackGeneric = callback;
        ResourcesManager.backendCommunicator.GetUserWithLogin(ModelBackendUserReceived);
    }
    public void SetUserLoginAndToken(string Login, string Token, Callback callback = null)
    {
        if (_callbackGeneric != null)
        {
            Debug.LogWarning("Warning : a callback generic is already set ... check your computing order");
        }
        _callbackGeneric = callback;

        _login = Login;
        // Token sign-in keeps no real password; a fixed marker string is stored instead, while the
        // token goes to the communicator through SetToken.
        _password = "NotSETTED";
        ResourcesManager.backendCommunicator.SetToken(Token);
        ResourcesManager.backendCommunicator.GetUserWithLogin(ModelBackendUserReceived);
    }


    /// <summary>
    /// Shared reply handler for both login paths. When the reply does not deserialize, _user
    /// becomes null and the pending callback is neither run nor cleared, so the next generic
    /// request logs its warning.
    /// </summary>
    private void ModelBackendUserReceived(string info)
    {

        _user = ModelBackEndGeneric<ModelBackEndUser>.Deserialize(info);
        if (_user != null)
        {
            // The user id is kept as a string; rights requests refuse to run while it is still
            // empty.
            _userId = _user.id.ToString();
            if (_callbackGeneric != null)
            {
                _callbackGeneric.Invoke();
                _callbackGeneric = null;
            }
        }
    }
    /// <summary>
    /// The organisation returned by the backend is deserialized inside the lambda, and nothing is
    /// reported back to the caller.
    /// </summary>
    public void SetOrganisationLoadingImageForCurrentUser(ModelBackEndAttachments imageLoading)
    {

        ResourcesManager.backendCommunicator.UpdateOrganisationLoadingImage(imageLoading, (string info) =>
        {
            ModelBackEndOrganisation modelbackendOrganisation = ModelBackEndGeneric<ModelBackEndOrganisation>.Deserialize(info);
        });
    }
    public void ResetOrganisationLoadingImageForCurrentUser()
    {
        ResourcesManager.backendCommunicator.ResetOrganisationLoadingImage();
    }
    /// <summary>
    /// Returns without calling cb when no user id is stored yet. The callback also runs only when
    /// the reply deserializes to a non-null object.
    /// </summary>
    public void GetOrganisationRightsForCurrentUser(Callback<ModelBackEndOrganisationRights> cb)
    {
        if (UserId == string.Empty)
        {
            Debug.LogWarning("Warning : Try to get ModelBackEndOrganisation but the user is  not set");
            return;
        }
        ResourcesManager.backendCommunicator.GetOrganisationRights((string info) =>
        {
            _organisationRights = ModelBackEndGeneric<ModelBackEndOrganisationRights>.Deserialize(info);
            if (_organisationRights != null)
            {
                _isPremiumUser = _organisationRights.canUseEditorFatClient;
                // Counts samples and real viewers together; for example 2 sample viewers and 5
                // viewers give 7.
                _organisationRights.viewerNBCreatedCountingSample = _organisationRights.viewerSampleNbCreated + _organisationRights.viewerNbCreated;
                cb(_organisationRights);
            }
        });
    }

    /// <summary>
    /// Same request as GetOrganisationRightsForCurrentUser, but the optional callback takes no
    /// argument and the response is used without a null check.
    /// </summary>
    public void UpdateOrganisationRightsForCurrentUser(Callback callback = null)
    {
        if (UserId == string.Empty)
        {
            Debug.LogWarning("Warning : Try to get ModelBackEndOrganisation but the user is  not set");
            return;
        }
        ResourcesManager.backendCommunicator.GetOrganisationRights((string info) =>
        {
            _organisationRights = ModelBackEndGeneric<ModelBackEndOrganisationRights>.Deserialize(info);
            _organisationRights.viewerNBCreatedCountingSample = _organisationRights.viewerSampleNbCreated + _organisationRights.viewerNbCreated;
            if (callback != null) callback();
        });
    }
    /// <summary>
    /// Synchronous read of the last rights received; it is null until one of the requests above has
    /// answered.
    /// </summary>
    public ModelBackEndOrganisationRights GetOrganisationRightsForCurrentUser()
    {
        return _organisationRights;
    }
    
    /// <summary>
    /// The whole list replaces _players when it arrives. The reply also resumes any pending player
    /// or sequence lookup, see ListModelBackendPlayersReceived.
    /// </summary>
    public void GetAllPlayerForCurrentUser(Callback<ModelBackEndPlayers> callback = null)
    {
        if (_callbackPlayers != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayers is already set ... check your computing order");
        }
        _callbackPlayers = callback;
        ResourcesManager.backendCommunicator.GetAllPlayersForCurrentUser(ListModelBackendPlayersReceived);
    }
    /// <summary>
    /// Common handler for full-list and pagination replies. It first hands the new list to the
    /// waiting caller, then resumes a player lookup that was waiting on the list, then a sequence
    /// lookup, updates the item limit and finally fires the done hook.
    /// </summary>
    private void ListModelBackendPlayersReceived(string info)
    {
        _players = ModelBackEndPlayers.Deserialize(info);
        if(_callbackPlayers != null)
        {
            _callbackPlayers.Invoke(_players);
            _callbackPlayers = null;
        }
        // GetPlayerForCurrentPlayerId asks for the whole list when it cannot resolve the id
        // locally, leaving _callbackPlayer set; this picks that request up again now that the list
        // is cached.
        if (_callbackPlayer != null && ProjectId != string.Empty)
        {
            GetPlayerForCurrentPlayerId();
        }
        // Resumes in the same way a sequence lookup that fell back to fetching the list. It
        // requires both a queued callback and a stored sequence id.
        if (_callbackSequence != null && _callbackSequence.Count > 0 && _sequenceId != string.Empty)
        {
            GetSequenceForCurrentSequenceId();
        }
        // Updating NumberMaxItems !
        _numberMaxItems = _players.maxItems;
        if (_requestModelBackEndPlayerDone != null)
            _requestModelBackEndPlayerDone.Invoke();
    }

    /// <summary>
    /// The sample endpoint returns a bare JSON array, which is wrapped into an object with a
    /// players field before the shared deserializer reads it; for example [{…}] becomes
    /// {"players":[{…}]}. The result goes to _sampleplayers and does not touch _players.
    /// </summary>
    public void GetAllSamplePlayer(Callback<ModelBackEndPlayers> callback = null)
    {
        ResourcesManager.backendCommunicator.GetAllSamplePlayers((string info) => { 
            info = "{\"players\":"+info+"}";
            _sampleplayers = ModelBackEndPlayers.Deserialize(info);
            if (callback != null) callback.Invoke(_sampleplayers);
        });
    }

    /// <summary>
    /// Like CleanLocalDataVariable, but it keeps the associated model and its id.
    /// </summary>
    public void EmptyCurrentProjectAndSequence()
    {
        _project = null;
        _sequence = null;
        _projectId = string.Empty;
        _sequenceId = string.Empty;
    }

    /// <summary>
    /// Picks the manual or the player endpoint from CurrentProjectType. The reply goes through the
    /// same handler as UpdateCurrentProject, so both share _callbackProject.
    /// </summary>
    public void ChangeLanguageProject(string language, Callback callback = null)
    {
        if (_callbackProject != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndAbstractPlayerManuel is already set ... check your computing order");
        }
        _callbackProject = callback;
        if (CurrentProjectType == ProjectType.Manuel)
        {
            ResourcesManager.backendCommunicator.UpdateLanguageManuel(ProjectId, language, ReceiveUpdatedCurrentProjectManuel);
        }
        else 
        {
            ResourcesManager.backendCommunicator.UpdateLanguagePlayer(ProjectId, language, ReceiveUpdatedCurrentProjectPlayer);
        }
    }

    public void UpdateCurrentProject(Callback callback = null)
    {
        if (_callbackProject != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndAbstractPlayerManuel is already set ... check your computing order");
        }
        _callbackProject = callback;
        // Sends the current object itself; with a player type selected, CurrentPlayer is what gets
        // sent, and it is null when no project is loaded.
        if (CurrentProjectType == ProjectType.Manuel)
        {
            ResourcesManager.backendCommunicator.UpdateManuel(CurrentManuel, ReceiveUpdatedCurrentProjectManuel);
        }
        else
        {
            ResourcesManager.backendCommunicator.UpdatePlayer(CurrentPlayer, ReceiveUpdatedCurrentProjectPlayer);
        }
    }

    /// <summary>
    /// The reply replaces _project with a new object. The matching entry in the cached list is
    /// swapped for that same object, so later edits to the current player are also seen through the
    /// list.
    /// </summary>
    private void ReceiveUpdatedCurrentProjectPlayer(string info)
    {
        _project = ModelBackEndPlayer.Deserialize(info);
        if (_project == null)
        {
            Debug.LogError("Warning : receive a ModelBackEndPlayer null");
        }
        if (_players != null)
        {
            int IndexInTheGreatList = _players.players.FindIndex(p => p.id == _project.id);
            if (IndexInTheGreatList != -1)
            {
                // The ownerId the list entry had before is put back on the new object, overwriting
                // whatever the reply carried.
                string upto = _players.players[IndexInTheGreatList].ownerId;
                _players.players[IndexInTheGreatList] = CurrentPlayer;
                _players.players[IndexInTheGreatList].ownerId = upto;
            }
        }
        if (_callbackProject != null)
        {
            _callbackProject.Invoke();
        }
        _callbackProject = null;
    }

    /// <summary>
    /// Manual version of the handler above; it patches the manuals list instead of the players
    /// list.
    /// </summary>
    private void ReceiveUpdatedCurrentProjectManuel(string info)
    {
        _project = ModelBackEndManuel.Deserialize(info);
        if (_project == null)
        {
            Debug.LogError("Warning : receive a ModelBackEndManuel null");
        }
        if (_players != null)
        {
            int IndexInTheGreatList = _players.manuels.FindIndex(p => p.id == _project.id);
            if (IndexInTheGreatList != -1)
            {
                string upto = _players.manuels[IndexInTheGreatList].ownerId;
                _players.manuels[IndexInTheGreatList] = CurrentManuel;
                _players.manuels[IndexInTheGreatList].ownerId = upto;
            }
        }
        if (_callbackProject != null)
        {
            _callbackProject.Invoke();
        }
        _callbackProject = null;
    }

    /// <summary>
    /// With a cached list, the id is searched among players first and then among manuals. When it
    /// is in neither, _project becomes null. Without a list, _project is left as it was, even if it
    /// belongs to another id.
    /// </summary>
    public void SetProjectId(string projectId)
    {
        _projectId = projectId;
        if (_players != null)
        {
            // ProjectId now returns the id just stored; only an empty argument makes it fall back
            // to the previous project's id.
            _project = _players.players.Find(p => p.id.ToString() == ProjectId);
            if (_project == null)
            {
                _project = _players.manuels.Find(p => p.id.ToString() == ProjectId);
            }
        }
    }

    /// <summary>
    /// Needs the players list to be loaded; it does not search manuals.
    /// </summary>
    public bool IsCurrentPlayerViewerIdIsInsidePlayersList(string idToCheck)
    {
        return _players.players.Find(p => p.id.ToString() == idToCheck) != null;
    }

    public void SetCurrentProject(ModelBackEndAbstractPlayerManuel currentProject)
    {
        _project = currentProject;
    }

    /// <summary>
    /// Unlike SetProjectId, _project is replaced only when a player with this id is cached.
    /// Otherwise the previous project object stays selected under the new id.
    /// </summary>
    public void SetPlayerId(string playerId)
    {
        _projectId = playerId;
        if (_players != null && _players.players.Find(p => p.id.ToString() == ProjectId) != null)
        {
            _project = _players.players.Find(p => p.id.ToString() == ProjectId);
        }
    }


    public void SetPlayerId(int playerId)
    {
        SetPlayerId(playerId.ToString());
    }

    /// <summary>
    /// The callback waits in the single player slot until GetPlayerForCurrentPlayerId, or a later
    /// list reply, resolves the player.
    /// </summary>
    public void GetCurrentPlayer(Callback<ModelBackEndPlayer> callback = null)
    {
        if (_callbackPlayer != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayer is already set ... check your computing order");
        }
        _callbackPlayer = callback;
       
        GetPlayerForCurrentPlayerId();
    }

    /// <summary>
    /// Resolves ProjectId in three steps. First, the project already loaded under that id. Second,
    /// an entry in the cached list, taken from the players collection. Third, a backend request.
    /// Each local hit invokes and clears the callback right away.
    /// </summary>
    private void GetPlayerForCurrentPlayerId()
    {
        if (_project != null && _project.id.ToString() == ProjectId)
        {
            if (_callbackPlayer != null)
            {
                _callbackPlayer(CurrentPlayer);
            }
            _callbackPlayer = null;
            return;
        }
        if (_players != null && (_players.players.Exists(p => p.id.ToString() == ProjectId) || _players.manuels.Exists(p => p.id.ToString() == ProjectId)))
        {
            _project = _players.players.Find(p => p.id.ToString() == ProjectId);
            if (_callbackPlayer != null)
            {
                _callbackPlayer(CurrentPlayer);
            }
            _callbackPlayer = null;
            return;
        }
        // With a known user and no cached list, the whole list is fetched; the callback stays
        // pending, and ListModelBackendPlayersReceived calls back into this method. In every other
        // case only the single player is fetched by id.
        if (_userId != string.Empty && _players == null)
        {
            GetAllPlayerForCurrentUser();
        }
        else
        {
            ResourcesManager.backendCommunicator.GetPlayerbyID(ProjectId, ModelBackendPlayerReceived);
        }
    }

    /// <summary>
    /// The new player carries the name and uses assemblyId as its documentId. The thumbnail is set
    /// only when one is given, and the reply makes the new player the current project.
    /// </summary>
    public void CreateNewPlayer(string name, string assemblyId, ModelBackEndAttachments thumbnailPlayer = null, Callback<ModelBackEndPlayer> callback = null)
    {
        if (_callbackPlayer != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayer is already set ... check your computing order");
        }
        _callbackPlayer = callback;
        
        ModelBackEndPlayer newPlayer = new ModelBackEndPlayer();
        newPlayer.name = name;
        newPlayer.documentId = assemblyId;
        if (thumbnailPlayer != null) newPlayer.thumbnail = thumbnailPlayer;

        ResourcesManager.backendCommunicator.CreatePlayer(newPlayer, NewModelBackendPlayerReceived);
    }
    public void UpdatePlayerAssociatedModels(string idCurrentViewer, string idPlayerCreated, Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.UpdatePlayerAssociatedModels(idCurrentViewer, idPlayerCreated, callback);
    }
    
    /// <summary>
    /// Shared by CreateNewPlayer and CreatePlayerSimple. The returned player becomes the current
    /// project, and for users without the premium right on the ScenesNames.my3DplayerGlobal scene
    /// the rights are reloaded so that the publication page can update its counts.
    /// </summary>
    private void NewModelBackendPlayerReceived(string info)
    {
        _project = ModelBackEndPlayer.Deserialize(info);
        if (!IsPremiumUser && Utils.IsOnSceneWanted(ScenesNames.my3DplayerGlobal, ""))
        {
            UpdateOrganisationRightsForCurrentUser(ViewGlobal.Instance.CheckUIPublicationPage);
        }
        // Ownership is set locally to the signed-in user; the object is not added to the cached
        // players list here.
        _project.ownerId = UserId;
        if (_callbackPlayer != null)
        {
            _callbackPlayer.Invoke(CurrentPlayer);
        }
        _callbackPlayer = null;
    }
    /// <summary>
    /// Reloads the current player by ProjectId through the generic callback slot; the reply patches
    /// the cached list the same way as the project update handlers.
    /// </summary>
    public void GetCurrentPlayerFromBackend(Callback callback = null)
    {
        if (_callbackGeneric != null)
        {
            Debug.LogWarning("Warning : a callback generic is already set ... check your computing order");
        }
        _callbackGeneric = callback;
        ResourcesManager.backendCommunicator.GetPlayerbyID(ProjectId, ReceiveUpdatedCurrentPlayer);
    }
    public void UpdateCurrentPlayer(Callback callback = null)
    {
        if (_callbackGeneric != null)
        {
            Debug.LogWarning("Warning : a callback generic is already set ... check your computing order");
        }
        _callbackGeneric = callback;
        ResourcesManager.backendCommunicator.UpdatePlayer(CurrentPlayer, ReceiveUpdatedCurrentPlayer);
    }
    /// <summary>
    /// Same replace-and-patch steps as ReceiveUpdatedCurrentProjectPlayer, including keeping the
    /// old ownerId, but it completes the generic slot instead of the project slot.
    /// </summary>
    private void ReceiveUpdatedCurrentPlayer(string info)
    {
        _project = ModelBackEndPlayer.Deserialize(info);
        if (_project == null)
        {
            Debug.LogError("Warning : receive a ModelBackEndPlayer null");
        }
        if (_players != null)
        {
            int IndexInTheGreatList = _players.players.FindIndex(p => p.id == _project.id);
            if (IndexInTheGreatList != -1)
            {
                string upto = _players.players[IndexInTheGreatList].ownerId;
                _players.players[IndexInTheGreatList] = CurrentPlayer;
                _players.players[IndexInTheGreatList].ownerId = upto;
            }
        }
        if (_callbackGeneric != null)
        {
            _callbackGeneric.Invoke();
        }
        _callbackGeneric = null;
    }
    public void SetCurrentPlayerUpdated()
    {
        ResourcesManager.backendCommunicator.SetPlayerUpdated(ProjectId);
    }
    /// <summary>
    /// Result of a single-player fetch: it becomes the current project but is not inserted into the
    /// cached list.
    /// </summary>
    private void ModelBackendPlayerReceived(string info)
    {
        _project = ModelBackEndPlayer.Deserialize(info);
        if (_callbackPlayer != null)
        {
            _callbackPlayer(CurrentPlayer);
        }
        _callbackPlayer = null;
    }
    /// <summary>
    /// Only forwards the delete request; the cached players list still holds the entry afterwards.
    /// </summary>
    public void DeletePlayer(string playerId, Callback callback)
    {
        ResourcesManager.backendCommunicator.DeletePlayer(playerId, callback);
    }
    public void CopyPlayer(string playerId, Callback<ModelBackEndPlayer> callback, string suffix = "")
    {
        // Stores the source id as the current project id, and selects it when it is a cached
        // player, before the copy request is sent.
        SetPlayerId(playerId);
        if (_callbackPlayer != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayer is already set ... check your computing order");
        }
        _callbackPlayer = callback;
        ResourcesManager.backendCommunicator.DuplicatePlayer(playerId, ReceivedDuplicateModelBackEndPlayer, suffix);
    }

    /// <summary>
    /// Each pass starts its own duplicate request with no callback, so the stored player callback
    /// is set to null; for example numberTimes 3 sends three requests and logs the slot warning on
    /// the later passes when a callback was pending. Zero or a negative count sends nothing.
    /// </summary>
    public void CopyPlayerMultipleTimes(string playerId, int numberTimes = 1)
    {
        for (int i = 0; i < numberTimes; i++)
        {
            CopyPlayer(playerId, null);
        }
    }

    public void ForceAddPlayerViewerToPlayersList(ModelBackEndPlayer player)
    {
        // A player whose id is already in the list is not added twice; nothing happens while no
        // list is cached.
        if (_players != null && !IsCurrentPlayerViewerIdIsInsidePlayersList(player.id.ToString()))
        {
            _players.players.Add(player);
        }
    }

    /// <summary>
    /// Changes only the stored id; the current project object is not touched.
    /// </summary>
    public void SetProjectIdOnly(string id)
    {
        _projectId = id;
    }
    /// <summary>
    /// The copy is appended to the cached list when one exists. A name containing "|AnnotFix" makes
    /// a new LanguageTextXmlFixer component check the copy before the caller is told; any other
    /// copy is handed to the callback at once.
    /// </summary>
    private void ReceivedDuplicateModelBackEndPlayer(string duplicatePlayer)
    {
        ModelBackEndPlayer player = ModelBackEndPlayer.Deserialize(duplicatePlayer);
        // For non-premium users on the global scene the rights are reloaded after a copy, the same
        // as after a creation.
        if (!IsPremiumUser && Utils.IsOnSceneWanted(ScenesNames.my3DplayerGlobal, ""))
        {
            UpdateOrganisationRightsForCurrentUser(ViewGlobal.Instance.CheckUIPublicationPage);
        }
        if (player != null)
        {
            if (_players != null)
            {
                _players.players.Add(player);
            }

            if (player.name.Contains("|AnnotFix"))
            {
                Callback<ModelBackEndPlayer> callbackEndFix;
                callbackEndFix = null;
                // The pending callback is captured in a local so the fixer's completion lambda,
                // which runs later, calls the callback that was waiting at this moment.
                if (_callbackPlayer != null) callbackEndFix = _callbackPlayer; 

                this.gameObject.AddComponent<LanguageTextXmlFixer>().CheckPlayer(player, () =>
                {
                    Debug.Log("End Fix LanguageText annotation & media player");
                    if (callbackEndFix != null) callbackEndFix (player);
                });
            }
            else
            {
                if (_callbackPlayer != null) _callbackPlayer(player);
                _callbackPlayer = null;
            }
        }
    }

    /// <summary>
    /// Three-valued result: null with no project, true for a player whose defaultState is empty,
    /// false for a player with a default state and for any manual.
    /// </summary>
    public bool? CheckIfPlayerIsViewer()
    {
        bool? isViewer = null;

        if (CurrentProject != null)
        {
            if (CurrentProject.GetProjectType() == ProjectType.Player && string.IsNullOrEmpty(((ModelBackEndPlayer)CurrentProject).defaultState))
            {
                isViewer = true;
            }
            else
            {
                isViewer = false;
            }
        }

        return isViewer;
    }

    /// <summary>
    /// Creating a manual takes two round trips: the create reply is pushed back through
    /// UpdateManuel, and only the update reply completes the callback.
    /// </summary>
    public void CreateNewManuel(string name, Callback<ModelBackEndManuel> callback)
    {
        if (_callbackManuel != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndManuel is already set ... check your computing order");
        }
        _callbackManuel = callback;

        ModelBackEndManuel newPlayer = new ModelBackEndManuel();
        newPlayer.name = name;
        ResourcesManager.backendCommunicator.CreateManuel(newPlayer, NewModelBackendManuelReceived);
    }

    /// <summary>
    /// The new manual becomes the current project and is appended to the cached manuals. Its
    /// ownerId is set to the signed-in user and then sent with the follow-up update.
    /// </summary>
    private void NewModelBackendManuelReceived(string info)
    {
        _project = ModelBackEndManuel.Deserialize(info);
        if (_project != null)
        {
            _players.manuels.Add((ModelBackEndManuel)_project);
        }
        _project.ownerId = UserId;
        ResourcesManager.backendCommunicator.UpdateManuel(CurrentManuel, ReceiveUpdatedCurrentManuel);
    }

    public void UpdateCurrentManuel(Callback<ModelBackEndManuel> callback)
    {
        if (_callbackManuel != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndManuel is already set ... check your computing order");
        }
        _callbackManuel = callback;
        ResourcesManager.backendCommunicator.UpdateManuel(CurrentManuel, ReceiveUpdatedCurrentManuel);
    }

    /// <summary>
    /// Replaces the current manual and swaps it into the manuals list under the ownerId the list
    /// entry already had.
    /// </summary>
    private void ReceiveUpdatedCurrentManuel(string info)
    {
        _project = ModelBackEndManuel.Deserialize(info);
        if (_project == null)
        {
            Debug.LogError("Warning : receive a ModelBackEndManuel null");
        }
        if (_players != null)
        {
            int IndexInTheGreatList = _players.manuels.FindIndex(p => p.id == _project.id);
            if (IndexInTheGreatList != -1)
            {
                string upto = _players.manuels[IndexInTheGreatList].ownerId;
                _players.manuels[IndexInTheGreatList] = CurrentManuel;
                _players.manuels[IndexInTheGreatList].ownerId = upto;
            }
        }
        if (_callbackManuel != null)
        {
            // The slot is cleared before the callback runs, so a callback that starts another
            // manual request can register its own callback without the new one being wiped
            // afterwards.
            Callback<ModelBackEndManuel> calbackCopy = _callbackManuel;
            _callbackManuel = null;
            calbackCopy(CurrentManuel);
        }
    }

    /// <summary>
    /// Searches manuals only; with a cached list and an unknown id, _project becomes null.
    /// </summary>
    public void SetManuelId(string manuelId)
    {
        _projectId = manuelId;
        if (_players != null)
        {
            _project = _players.manuels.Find(p => p.id.ToString() == ProjectId);
        }
    }


    public void SetManuelId(int manuelId)
    {
        SetManuelId(manuelId.ToString());
    }

    /// <summary>
    /// The manual is removed from the cached list right after the request is sent, without waiting
    /// for the backend. This needs _players to be loaded.
    /// </summary>
    public void DeleteManuel(string manuelId, Callback callback)
    {
        ResourcesManager.backendCommunicator.DeleteManuel(manuelId, callback);
        int IndexInTheGreatList = _players.manuels.FindIndex(p => p.id.ToString() == manuelId);
        if (IndexInTheGreatList != -1)
        {
            _players.manuels.RemoveAt(IndexInTheGreatList);
        }
    }

    public void CopyManuel(string manuelId, Callback<ModelBackEndManuel> callback, string suffix = "")
    {
        // SetPlayerId stores the source id as _projectId; because it only searches players, the
        // current project object is left unchanged for a manual id.
        SetPlayerId(manuelId);
        if (_callbackManuel != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndManuel is already set ... check your computing order");
        }
        _callbackManuel = callback;
        ResourcesManager.backendCommunicator.DuplicateManuel(manuelId, ReceivedDuplicateModelBackEndManuel, suffix);
    }

    /// <summary>
    /// The copied manual is added to the cached manuals list; the callback is neither called nor
    /// cleared when the reply does not deserialize.
    /// </summary>
    private void ReceivedDuplicateModelBackEndManuel(string duplicateManuel)
    {
        ModelBackEndManuel manuel = ModelBackEndManuel.Deserialize(duplicateManuel);
        if (manuel != null)
        {
            if (_players != null)
            {
                _players.manuels.Add(manuel);
            }
            if (_callbackManuel != null) _callbackManuel(manuel);
            _callbackManuel = null;
        }
    }

    /// <summary>
    /// Needs a manual to be the current project. The container is removed locally first, then the
    /// delete request is sent for ProjectId.
    /// </summary>
    public void DeleteSequenceInCurrentManuel(string sequenceId)
    {
        ModelBackEndManuelSequenceContainer sequenceToRemove = CurrentManuel.sequencesContainer.Find(sequ => sequ.id.ToString() == sequenceId);
        if (sequenceToRemove != null)
        {
            CurrentManuel.sequencesContainer.Remove(sequenceToRemove);
        }
        ResourcesManager.backendCommunicator.DeleteSequenceManuel(ProjectId, sequenceId);
    }


    /// <summary>
    /// The fetch, publish and code-change requests below all share _callbackPublication and the
    /// same reply handler, which writes the result onto the current project.
    /// </summary>
    public void GetCurrentProjectPublication(Callback callback = null)
    {
        if (_callbackPublication != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPublication is already set ... check your computing order");
        }
        _callbackPublication = callback;
        ResourcesManager.backendCommunicator.GetPublicationForProjectId(ProjectId, CurrentModelBackEndPublicationReceived);
    }

    public void PublicateCurrentProject(Callback callback = null)
    {
        if (_callbackPublication != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPublication is already set ... check your computing order");
        }
        _callbackPublication = callback;
        ResourcesManager.backendCommunicator.PublicateProjectForProjectId(ProjectId, CurrentModelBackEndPublicationReceived);
    }
    /// <summary>
    /// Publishes the associated project, using ProjectIdAssociatedPlayer, which falls back to
    /// _projectId. The reply updates the associated model, and there is no callback.
    /// </summary>
    public void PublicateAssociateCurrentProject()
    {
        ResourcesManager.backendCommunicator.PublicateProjectForProjectId(ProjectIdAssociatedPlayer, AssociatedModelBackEndPublicationReceived);
    }

    public void UpdatePublicationCodeForCurrentProject(Callback callback = null)
    {
        if (_callbackPublication != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPublication is already set ... check your computing order");
        }
        _callbackPublication = callback;
        ResourcesManager.backendCommunicator.ChangePublicationIdForProjectId(ProjectId, CurrentModelBackEndPublicationReceived);
    }

    /// <summary>
    /// Builds the publication config from two inputs. A positive timeout turns on expiry, so 3600
    /// gives expires true and delay "3600", while zero or less gives no expiry. A password
    /// different from the parameter's default value makes the publication private with that
    /// password; the default leaves the password empty and access as the config constructor set it.
    /// </summary>
    public void UpdatePublicationWithParametersForCurrentProject(string password = "W4NfE9yCvh", int timeout = -1, Callback callback = null)
    {
        if (_callbackPublication != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPublication is already set ... check your computing order");
        }
        _callbackPublication = callback;
        
        ModelBackEndPublicationConfig config = new ModelBackEndPublicationConfig();
        if (timeout > 0)
        {
            config.expires = true;
            config.delay = timeout.ToString();
        }
        else
        {
            config.delay = "";
            config.expires = false;
        }

        if (password != "W4NfE9yCvh")
        {
            config.access = "private";
            config.pwd = password;
        }
        else
        {
            config.pwd = "";
        }

        ResourcesManager.backendCommunicator.UpdatePublicationConfigPlayerForProjectId(ProjectId, config, CurrentModelBackEndPublicationReceived);
    }
    /// <summary>
    /// This overload does not warn about a pending callback. It copies the existing publication's
    /// cryptedPassword into the config unless noPassword is set or there is no stored password;
    /// otherwise pwd and access keep the constructor values. The timeout rule is the same as above.
    /// </summary>
    public void UpdatePublicationWithParametersForCurrentProject(int timeout = -1, Callback callback = null, bool noPassword = false, ModelBackEndPublication modelBackendPublication= null)
    {
        _callbackPublication = callback;

        ModelBackEndPublicationConfig config = new ModelBackEndPublicationConfig();

        // Take version with cryptedPassword
        if (!noPassword && modelBackendPublication != null && !String.IsNullOrEmpty(modelBackendPublication.cryptedPassword))
        {
            config.pwd = modelBackendPublication.cryptedPassword;
            config.access = "private";
        }

        if (timeout > 0)
        {
            config.expires = true;
            config.delay = timeout.ToString();
        }
        else
        {
            config.delay = "";
            config.expires = false;
        }

        ResourcesManager.backendCommunicator.UpdatePublicationConfigPlayerForProjectId(ProjectId, config, CurrentModelBackEndPublicationReceived);
    }

    /// <summary>
    /// The timeout comes from the existing publication instead of a parameter; with no publication
    /// given, delay and expires keep the config constructor values. The password rule matches the
    /// first overload.
    /// </summary>
    public void UpdatePublicationWithParametersForCurrentProject(string password = "W4NfE9yCvh", Callback callback = null, ModelBackEndPublication modelBackendPublication = null)
    {
        if (_callbackPublication != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPublication is already set ... check your computing order");
        }
        _callbackPublication = callback;

        ModelBackEndPublicationConfig config = new ModelBackEndPublicationConfig();

        // Take last timeout if exists
        if (modelBackendPublication != null)
        {
            Debug.Log("modelBackendPublication.timeout " + modelBackendPublication.timeout);
            Int64 timeoutLong;
            // The stored timeout is a string. For example "600" gives expiry with delay "600",
            // while "0", a negative value or text that does not parse, where TryParse yields 0 and
            // false, turns expiry off.
            Boolean isWellConvertedToLong = Int64.TryParse(modelBackendPublication.timeout, out timeoutLong);
            if (timeoutLong > 0 && isWellConvertedToLong)
            {
                config.expires = true;
                config.delay = timeoutLong.ToString();
            }
            else
            {
                config.delay = "";
                config.expires = false;
            }
        }


        if (password != "W4NfE9yCvh")
        {
            config.access = "private";
            config.pwd = password;
        }
        else
        {
            config.pwd = "";
        }

        ResourcesManager.backendCommunicator.UpdatePublicationConfigPlayerForProjectId(ProjectId, config, CurrentModelBackEndPublicationReceived);
    }


    /// <summary>
    /// Needs a current project. A non-null reply marks that project as published and stores the
    /// publication on it; the callback runs only in that case, so a failed parse leaves it pending.
    /// </summary>
    private void CurrentModelBackEndPublicationReceived(string publication)
    {
        ModelBackEndPublication pub = ModelBackEndGeneric<ModelBackEndPublication>.Deserialize(publication);
        if (pub != null)
        {
            _project.published = true;
            _project.publication = pub;
            if (_callbackPublication != null)
            {
                _callbackPublication.Invoke();
                _callbackPublication = null;
            }
        }
    }

    /// <summary>
    /// Writes onto _currentProjectAssociatedModel directly, not through the property's fallback to
    /// the current project.
    /// </summary>
    private void AssociatedModelBackEndPublicationReceived(string publication)
    {
        ModelBackEndPublication pub = ModelBackEndGeneric<ModelBackEndPublication>.Deserialize(publication);
        if (pub != null)
        {
            _currentProjectAssociatedModel.published = true;
            _currentProjectAssociatedModel.publication = pub;
        }
    }

    /// <summary>
    /// The local project is marked unpublished before the removal request is sent, with no reply
    /// handling.
    /// </summary>
    public void UnPublicateCurrentProject()
    {
        _project.published = false;
        _project.publication = null;
        ResourcesManager.backendCommunicator.RemovePublicationForPlayerId(ProjectId);
    }


    /// <summary>
    /// Needs the current project to have a publication; the URL is the configured publication
    /// prefix followed by its pubCode.
    /// </summary>
    public void SendPublicationMailForCurrentProject(string recipients, string language)
    {
        ModelBackEndMail mail = new ModelBackEndMail();

        mail.language = language;
        mail.pubCode = _project.publication.pubCode;
        mail.pubUrl = EditorConfigConst.M3PURLPUBLICATION + _project.publication.pubCode;
        mail.recipients = recipients;

        ResourcesManager.backendCommunicator.SendPublicationMail(mail);
    }

    public void SendPublicationMailForCurrentProjectV2(string recipients, string title, string message,string language)
    {
        ModelBackEndMailV2 mail = new ModelBackEndMailV2();

        mail.language = language;
        mail.pubCode = _project.publication.pubCode;
        mail.pubUrl = EditorConfigConst.M3PURLPUBLICATION + _project.publication.pubCode;
        mail.recipients = recipients;
        mail.title = title;
        mail.text = message;

        // The user mode picks the mail type; in any mode other than Generate3D and GenerateVR no
        // mail is sent.
        if (AbstractControler.Mode == UserMode.Generate3D)
        {
            ResourcesManager.backendCommunicator.SendPublicationMailV2(mail, "VIEWER");
            return;
        }
        if (AbstractControler.Mode == UserMode.GenerateVR)
        {
            ResourcesManager.backendCommunicator.SendPublicationMailV2(mail, "VR");
            return;
        }
    }

    /// <summary>
    /// The new container is created on the backend first; the callback fires only after the
    /// follow-up manual update in ReceiveNewSequenceContainer has come back.
    /// </summary>
    public void AddSequenceToCurrentManuel(string idSequence, Callback<ModelBackEndManuel> callback)
    {
        if (_callbackManuel != null)
        {
            Debug.LogWarning("Warning : a callback ModelBackEndManuel is already set ... check your computing order");
        }
        _callbackManuel = callback;

        ResourcesManager.backendCommunicator.CreateSequenceContainer(ProjectId, idSequence, ReceiveNewSequenceContainer);
    }

    /// <summary>
    /// The container is appended to the current manual, creating the list when missing. Its
    /// order_id is its zero-based position, so with 3 containers already present the new one gets
    /// 3. The whole manual is then sent back, and the update reply completes _callbackManuel.
    /// </summary>
    private void ReceiveNewSequenceContainer(string info)
    {
        ModelBackEndManuelSequenceContainer newSequence = ModelBackEndGeneric<ModelBackEndManuelSequenceContainer>.Deserialize(info);
        if (newSequence != null)
        {
            if (CurrentManuel.sequencesContainer == null)
            {
                CurrentManuel.sequencesContainer = new List<ModelBackEndManuelSequenceContainer>();
            }
            CurrentManuel.sequencesContainer.Add(newSequence);
            CurrentManuel.sequencesContainer[CurrentManuel.sequencesContainer.Count - 1].order_id = CurrentManuel.sequencesContainer.Count - 1;
            ResourcesManager.backendCommunicator.UpdateManuel(CurrentManuel, ReceiveUpdatedCurrentManuel);
        }
    }

    /// <summary>
    /// An empty id clears the current sequence. Otherwise the id is looked up first in the current
    /// player's sequences and then in the associated model's; with no project loaded, _sequence
    /// keeps its previous value.
    /// </summary>
    public void SetSequenceId(string sequenceId)
    {
        _sequenceId = sequenceId;
        if (string.IsNullOrEmpty(_sequenceId))
        {
            _sequence = null;
        }
        else
        {
            if (_project != null)
            {
                _sequence = CurrentPlayer.sequences.Find(s => s.id.ToString() == _sequenceId);
                if (_sequence == null)
                {
                    _sequence = CurrentProjectAssociatedModel.sequences.Find(s => s.id.ToString() == _sequenceId);
                }
            }
        }
    }

    public void SetSequenceId(int sequenceId)
    {
        SetSequenceId(sequenceId.ToString());
    }

    /// <summary>
    /// Selects the id first so that GetCurrentSequence resolves it against the loaded project
    /// before asking the backend.
    /// </summary>
    public void GetSequenceForSequenceId(string sequenceId, Callback<ModelBackEndSequence> callback = null)
    {
        SetSequenceId(sequenceId);
        GetCurrentSequence(callback);
    }

    /// <summary>
    /// A null callback is not queued, so the reply to this call will dequeue whichever callback is
    /// waiting first, which may belong to an earlier request.
    /// </summary>
    public void GetCurrentSequence(Callback<ModelBackEndSequence> callback = null)
    {
        if (callback != null)
        {
            _callbackSequence.Enqueue(callback);
        }
        GetSequenceForCurrentSequenceId();
    }

    

    /// <summary>
    /// Resolution order: the sequence already current with this id, then the associated model's
    /// sequences (or the current player's, through the fallback), then the backend. Each local hit
    /// answers the oldest queued callback straight away.
    /// </summary>
    private void GetSequenceForCurrentSequenceId()
    {
        if (CurrentSequence != null && CurrentSequence.id.ToString() == _sequenceId)
        {
            if (_callbackSequence != null && _callbackSequence.Count > 0)
            {
                _callbackSequence.Dequeue().Invoke(_sequence);
            }
            return;
        }

        if (CurrentProjectAssociatedModel != null &&  CurrentProjectAssociatedModel.sequences.Exists(s => s.id.ToString() == _sequenceId))
        {
            _sequence = CurrentProjectAssociatedModel.sequences.Find(s => s.id.ToString() == _sequenceId);
            if (_callbackSequence != null && _callbackSequence.Count > 0)
            {
                _callbackSequence.Dequeue().Invoke(_sequence);
            }
            return;
        }

        // With a known user the whole players list is reloaded and ListModelBackendPlayersReceived
        // calls back into this method; without one, only this sequence is fetched for ProjectId.
        if (_userId != string.Empty)
        {
            GetAllPlayerForCurrentUser();
        }
        else
        {

            ResourcesManager.backendCommunicator.GetSequence(ProjectId, _sequenceId, CurrentModelBackendSequenceReceived);
        }
    }

    /// <summary>
    /// Sends the current sequence to the player chosen by
    /// CheckWithOnePlayerViewerNeedWhenCallSequence. With no current sequence nothing is sent and
    /// the callback is not queued, so it never runs.
    /// </summary>
    public void UpdateCurrentSequence(Callback<ModelBackEndSequence> callback = null)
    {
        if (_sequence != null)
        {
            if (callback != null)
            {
                _callbackSequence.Enqueue(callback);
            }
            ResourcesManager.backendCommunicator.UpdateSequence(CheckWithOnePlayerViewerNeedWhenCallSequence().id.ToString(), _sequenceId, _sequence, CurrentModelBackendSequenceReceived);
        }
    }

    /// <summary>
    /// The returned sequence replaces the matching entries in both the cached player and the
    /// current player, which can be the same object after an update reply.
    /// </summary>
    private void CurrentModelBackendSequenceReceived(string sequence)
    {
        _sequence = ModelBackEndSequence.Deserialize(sequence);
        if (_sequence != null)
        {
            if (_players != null && _project != null)
            {
                int PlayerIndexInTheGreatList = _players.players.FindIndex(p => p.id == _project.id);
                int SequenceIndexInProject = CurrentPlayer.sequences.FindIndex(p => p.id == _sequence.id);
                if (PlayerIndexInTheGreatList != -1 && SequenceIndexInProject != -1)
                {
                    _players.players[PlayerIndexInTheGreatList].sequences[SequenceIndexInProject] = _sequence;
                    CurrentPlayer.sequences[SequenceIndexInProject] = _sequence;
                }
            }
            // SetSequenceId then looks the id up again in the project's lists, so the callback
            // receives the list's object; when the patch above ran, that is the fresh reply.
            SetSequenceId(_sequence.id);
            if (_callbackSequence != null && _callbackSequence.Count > 0)
            {
                _callbackSequence.Dequeue().Invoke(_sequence);
            }
        }
    }

    /// <summary>
    /// The sequence is created under the player picked by
    /// CheckWithOnePlayerViewerNeedWhenCallSequence: the associated model in Preview mode, the
    /// current project otherwise.
    /// </summary>
    public void CreateSequenceForCurrentPlayer(string name, string description, Callback<ModelBackEndSequence> callback = null)
    {
        if (callback != null)
        {
            _callbackSequence.Enqueue(callback);
        }

        ModelBackEndSequence newSequence = new ModelBackEndSequence();
        newSequence.name = name;
        newSequence.description = description;
        string currentViewerPlayerIdentifier = CheckWithOnePlayerViewerNeedWhenCallSequence().id.ToString();
        Debug.Log(currentViewerPlayerIdentifier);
        ResourcesManager.backendCommunicator.CreateSequence(currentViewerPlayerIdentifier, newSequence, AddModelBackEndSequenceReceived);
    }

    /// <summary>
    /// A non-null reply is appended to that same player's sequences and selected. The queued
    /// callback is dequeued even when the reply is null, so it may receive null.
    /// </summary>
    private void  AddModelBackEndSequenceReceived(string sequence)
    {
        _sequence = ModelBackEndSequence.Deserialize(sequence);
        if (_sequence != null)
        {
            CheckWithOnePlayerViewerNeedWhenCallSequence().sequences.Add(_sequence);
            SetSequenceId(_sequence.id);
        }
        if (_callbackSequence != null && _callbackSequence.Count > 0)
        {
            _callbackSequence.Dequeue().Invoke(_sequence);
        }
    }

    /// <summary>
    /// Sends sequenceToSend for the given player, but only when a current sequence exists. The
    /// reply goes to ModelBackendSequenceReceived, not to the current-sequence handler.
    /// </summary>
    public void UpdateSequence(string playerId, ModelBackEndSequence sequenceToSend, Callback<ModelBackEndSequence> callback = null)
    {
        if (_sequence != null)
        {
            if (callback != null)
            {
                _callbackSequence.Enqueue(callback);
            }
            ResourcesManager.backendCommunicator.UpdateSequence(playerId, sequenceToSend.id.ToString(), sequenceToSend, ModelBackendSequenceReceived);
        }
    }

    public void DeleteSequence(string sequenceId, string playerId = "")
    {
        // An empty player id defaults to the associated player, and from there to the raw project
        // id. The sequence is removed locally from the associated model, or the current project
        // through the fallback, right after the request is sent.
        playerId = playerId == "" ? ProjectIdAssociatedPlayer : playerId;
        ResourcesManager.backendCommunicator.DeleteSequence(playerId, sequenceId);
        ModelBackEndSequence sequenceToRemove = CurrentProjectAssociatedModel.sequences.Find(sequ => sequ.id.ToString() == sequenceId);
        if (sequenceToRemove != null)
        {
            CurrentProjectAssociatedModel.sequences.Remove(sequenceToRemove);
        }
    }

    /// <summary>
    /// Duplicates the current sequence in the associated player; the reply goes through
    /// ModelBackendSequenceDuplicatedReceived.
    /// </summary>
    public void DuplicateCurrentSequence(Callback<ModelBackEndSequence> callback = null, string suffix = "")
    {
        if (callback != null)
        {
            _callbackSequence.Enqueue(callback);
        }
        ResourcesManager.backendCommunicator.DuplicateSequence(ProjectIdAssociatedPlayer, _sequenceId, ModelBackendSequenceDuplicatedReceived, suffix);
    }
    public void DuplicateSequence(string sequenceId, Callback<ModelBackEndSequence> callback = null, string suffix="")
    {
        if (callback != null)
        {
            _callbackSequence.Enqueue(callback);
        }
        ResourcesManager.backendCommunicator.DuplicateSequence(ProjectIdAssociatedPlayer, sequenceId, ModelBackendSequenceDuplicatedReceived, suffix);
    }

    /// <summary>
    /// The copy replaces an entry with the same id in the associated model or is appended to it. A
    /// name containing "|AnnotFix" runs a new LanguageTextXmlFixer before the caller is told.
    /// </summary>
    private void ModelBackendSequenceDuplicatedReceived(string info)
    {
        ModelBackEndSequence sequence = ModelBackEndSequence.Deserialize(info);
        if (CurrentProjectAssociatedModel != null)
        {
            int SequenceIndexInProject = CurrentProjectAssociatedModel.sequences.FindIndex(seq => seq.id == sequence.id);
            if (SequenceIndexInProject != -1)
            {
                CurrentProjectAssociatedModel.sequences[SequenceIndexInProject] = sequence;
            }
            else
            {
                CurrentProjectAssociatedModel.sequences.Add(sequence);
            }
        }

        // Check annotation text & media player
        if (sequence.name.Contains("|AnnotFix"))
        {
            Callback<ModelBackEndSequence> callbackEndFix = null;

            if (_callbackSequence != null && _callbackSequence.Count > 0)
            {
                // The callback is taken off the queue at once, before the asynchronous fix, so
                // replies that arrive meanwhile cannot claim it.
                callbackEndFix = _callbackSequence.Dequeue();
            }

            this.gameObject.AddComponent<LanguageTextXmlFixer>().CheckSequence(sequence, () =>
            {
                Debug.Log("End check sequence");
                if (callbackEndFix != null) callbackEndFix(sequence);
            });
        }
        else
        {
            if (_callbackSequence != null && _callbackSequence.Count > 0)
            {
                _callbackSequence.Dequeue().Invoke(sequence);
            }
        }
    }

    /// <summary>
    /// The caller is answered first, and only then is the sequence written into the current
    /// player's list (replaced by id or appended), so the callback runs before that list is
    /// updated.
    /// </summary>
    private void ModelBackendSequenceReceived(string info)
    {
        ModelBackEndSequence sequence = ModelBackEndSequence.Deserialize(info);

        if (_callbackSequence != null && _callbackSequence.Count > 0)
        {
            _callbackSequence.Dequeue().Invoke(sequence);
        }

        if (CurrentPlayer != null)
        {
            int SequenceIndexInProject = CurrentPlayer.sequences.FindIndex(seq => seq.id == sequence.id);
            if (SequenceIndexInProject != -1)
            {
                CurrentPlayer.sequences[SequenceIndexInProject] = sequence;
            }
            else
            {
                CurrentPlayer.sequences.Add(sequence);
            }
        }
    }

    /// <summary>
    /// Page size is the configured fatclient limit times multiplication; for example a limit of 12
    /// with multiplication 2 asks for 24 items. Filter, sort and order come from My3DplayerManager,
    /// and the page replaces _players through the common list handler.
    /// </summary>
    public void GetPaginationInfoForCurrentUser(Callback<ModelBackEndPlayers> callback = null, int currentPage = 1, string currentSearch = null, bool? isPublsih = null, int multiplication = 1)
    {
        if (_callbackPlayers != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayers is already set ... check your computing order");
        }
        _callbackPlayers = callback;
        ResourcesManager.backendCommunicator.GetPaginationForCurrentUser(ListModelBackEndPaginationReceived, currentPage, My3DplayerManager.Instance.LimitPerPagePaginationFatclient * multiplication, My3DplayerManager.Instance.FilterPaginationFatclient, My3DplayerManager.Instance.SortByPaginationFatclient, My3DplayerManager.Instance.OrderPaginationFatclient, currentSearch, isPublsih);
    }
    /// <summary>
    /// Uses the viewer page size and the same list handler; as with every pagination call here, the
    /// returned page replaces the cached players.
    /// </summary>
    public void GetPaginationInfoManualsForCurrentUser(Callback<ModelBackEndPlayers> callback = null, int currentPage = 1)
    {
        if (_callbackPlayers != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayers is already set ... check your computing order");
        }
        _callbackPlayers = callback;
        ResourcesManager.backendCommunicator.GetPaginationForManualsCurrentUser(ListModelBackEndPaginationReceived, currentPage, My3DplayerManager.Instance.LimitPerPagePaginationViewer);
    }
    public void GetPaginationInfoPlayerForCoworkers(Callback<ModelBackEndPlayers> callback = null, int currentPage = 1)
    {
        if (_callbackPlayers != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayers is already set ... check your computing order");
        }
        _callbackPlayers = callback;
        ResourcesManager.backendCommunicator.GetPaginationForPlayerCoworkers(ListModelBackEndPaginationReceived, currentPage, My3DplayerManager.Instance.LimitPerPagePaginationViewer);
    }
    public void GetPaginationInfoManualsForCoworkers(Callback<ModelBackEndPlayers> callback = null, int currentPage = 1)
    {
        if (_callbackPlayers != null)
        {
            Debug.LogWarning("Warning : a callback for ModelBackEndPlayers is already set ... check your computing order");
        }
        _callbackPlayers = callback;
        ResourcesManager.backendCommunicator.GetPaginationForManualsCoworkers(ListModelBackEndPaginationReceived, currentPage, My3DplayerManager.Instance.LimitPerPagePaginationViewer);
    }

    /// <summary>
    /// Takes no callback of its own; the reply goes through NewModelBackendPlayerReceived, which
    /// answers whatever player callback is pending.
    /// </summary>
    public void CreatePlayerSimple(string  datakitID, string playername)
    {
        ModelBackEndViewerSimple  newPlayerSimple = new ModelBackEndViewerSimple();
        newPlayerSimple.playername = playername;
        newPlayerSimple.datakitID = datakitID;

        ResourcesManager.backendCommunicator.CreatePlayerSimple(newPlayerSimple, NewModelBackendPlayerReceived);
    }

    /// <summary>
    /// Pagination replies are treated exactly like full-list replies, so the waiting player and
    /// sequence lookups also resume from a page.
    /// </summary>
    private void ListModelBackEndPaginationReceived(string pagination)
    {
        ListModelBackendPlayersReceived(pagination);
    }

    /// <summary>
    /// The annotation is created with the text "Empty" on the given step of ProjectId. The callback
    /// runs only on a successful parse, and a failure is only logged.
    /// </summary>
    public void CreateEmptyAnnotationForCurrentPlayer(string stepId, Callback<ModelBackEndAnnotation> callback)
    {
        ResourcesManager.backendCommunicator.CreateAnnotation(ProjectId, stepId, "Empty", (string result)=> {
            ModelBackEndAnnotation annotation = ModelBackEndAnnotation.Deserialize(result);
            if (annotation != null)
            {
                callback(annotation);
            }
            else
            {
                Debug.LogError("Warning : receive a ModelBackEndAnnotation null");
            }
        });
    }

    public void DeleteAnnotation(string stepId, string annotationId)
    {
        ResourcesManager.backendCommunicator.DeleteAnnotation(stepId, annotationId);
    }
    

    /// <summary>
    /// Rebuilds the whole local state from the backend and calls the callback once at the end of
    /// the chain. When the current player lists exactly one associated id (non-empty and without a
    /// comma), the project fetched by the old id becomes the associated model, while _projectId
    /// moves to the associated id before the reload runs.
    /// </summary>
    public void ForceCleanUpdateAll(Callback callback)
    {
        if (_callbackUpdateAll != null)
        {
            Debug.LogWarning("Warning : a callback for Force Clean Update All is already set ... check your computing order");
        }
        _callbackUpdateAll = callback;

        if (_project != null)
        {
            if (_project is ModelBackEndPlayer && !string.IsNullOrEmpty(((ModelBackEndPlayer)_project).associatedModels) && !((ModelBackEndPlayer)_project).associatedModels.Contains(","))
            {
                GetProjectAssociatedModels(ProjectId, ForceCleanUpdateAllFunctionPart2);
                // This runs right after the request is sent, because ProjectId was already
                // evaluated as the argument of the fetch above.
                _projectId = _project.associatedModels;
            }
            else
            {
                ForceCleanUpdateAllFunctionPart2();
            }
        }
        else
        {
            ForceCleanUpdateAllFunctionPart2();
        }
    }

    /// <summary>
    /// Drops the cached list, project and sequence, then reloads the list. In Edition launch
    /// outside the step editor a paginated list is used, and Global or Generate3D mode also
    /// switches to Generate3D and opens the Players page first; otherwise the full list is
    /// requested.
    /// </summary>
    private void ForceCleanUpdateAllFunctionPart2()
    {
        _players = null;
        _project = null;
        _sequence = null;

        if (My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.Edition && AbstractControler.Mode != global::UserMode.StepEditor)
        {
            if (AbstractControler.Mode == global::UserMode.Global || AbstractControler.Mode == global::UserMode.Generate3D)
            {
                AbstractControler.Mode = global::UserMode.Generate3D;
                ViewGlobal.Instance.OpenPage(ViewGlobal.GlobalPageView.Players);
                GetPaginationInfoForCurrentUser(ReceivedPlayersToUpdateAll);
            }
            else
            {
                GetPaginationInfoForCurrentUser(ReceivedPlayersToUpdateAll);
            }
        }
        else
        {
            GetAllPlayerForCurrentUser(ReceivedPlayersToUpdateAll);
        }
    }

    /// <summary>
    /// Each branch ends either by calling the stored callback once and clearing it, or by handing
    /// off to the next step of the chain.
    /// </summary>
    private void ReceivedPlayersToUpdateAll(ModelBackEndPlayers players)
    {
        if (string.IsNullOrEmpty(ProjectId))
        {
            if (_callbackUpdateAll != null)
            {
                _callbackUpdateAll.Invoke();
                _callbackUpdateAll = null;
            }
        }
        else
        {
            // _project is null at this point, so ProjectId returns the stored id, and SetProjectId
            // finds the project again in the fresh list.
            SetProjectId(ProjectId);
            if (CurrentProject != null)
            {
                // Only players continue to the player and sequence reload; a manual ends the chain
                // here.
                if (CurrentProjectType == ProjectType.Player)
                {
                    GetCurrentPlayer(ReceivedPlayerToUpdateAll);
                }
                else
                {
                    if (_callbackUpdateAll != null)
                    {
                        _callbackUpdateAll.Invoke();
                        _callbackUpdateAll = null;
                    }
                }
            }
            else
            {
                if (_callbackUpdateAll != null)
                {
                    _callbackUpdateAll.Invoke();
                    _callbackUpdateAll = null;
                }
            }
        }
    }

    private void ReceivedPlayerToUpdateAll(ModelBackEndPlayer player)
    {
        // Without a stored sequence id the refresh ends after the player; otherwise the sequence
        // is also resolved before the callback runs.
        if (string.IsNullOrEmpty(_sequenceId))
        {
            if (_callbackUpdateAll != null)
            {
                _callbackUpdateAll.Invoke();
                _callbackUpdateAll = null;
            }
        }
        else
        {
            Debug.Log("_sequenceId =" + _sequenceId);
            GetCurrentSequence(ReceivedSequenceToUpdateAll);
        }
    }

    private void ReceivedSequenceToUpdateAll(ModelBackEndSequence sequence)
    {
        if (_callbackUpdateAll != null)
        {
            _callbackUpdateAll.Invoke();
            _callbackUpdateAll = null;
        }
    }

    /// <summary>
    /// The backend routes here all take ProjectId and pass the raw string result to the caller
    /// unchanged.
    /// </summary>
    public void GetDefaultStateForCurrentPlayer(Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.GetDefaultState(ProjectId, callback);
    }

    public void UpdateDefaultStateForCurrentPlayer(string defaultState, Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.UpdatePlayerDefaultState(ProjectId, defaultState, callback);
    }
    

    public void GetXMLSequencesListForCurrentPlayer(Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.GetXMLSequenceListForPlayerId(ProjectId, callback);
    }
    

    public void GetXMLStepsListForCurrentPlayerAndSequence(Callback<string> callback = null)
    {
        // Uses the stored sequence id, while the next method takes the sequence id as a parameter.
        ResourcesManager.backendCommunicator.GetXMLStepList(ProjectId, _sequenceId, callback);
    }
    public void GetXMLStepsListForSequenceId(string sequenceId, Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.GetXMLStepList(ProjectId, sequenceId, callback);
    }

    public void GetXMLSequencesListForCurrentManual(Callback<string> callback = null)
    {
        ResourcesManager.backendCommunicator.GetXmlSequenceListForManuelId(ProjectId, callback);
    }


    /// <summary>
    /// Both overloads turn the upload reply into an attachment model; the callback receives
    /// whatever deserialization returns, null included.
    /// </summary>
    public void CreateMedia(string pathMedia, Callback<ModelBackEndAttachments> mediaCallback)
    {
        ResourcesManager.backendCommunicator.CreateMedia(pathMedia, (string info) =>
        {
            mediaCallback(ModelBackEndGeneric<ModelBackEndAttachments>.Deserialize(info));
        });
    }

    public void CreateMedia(string fileName, byte[] file, Callback<ModelBackEndAttachments> mediaCallback)
    {
        ResourcesManager.backendCommunicator.CreateMedia(fileName, file, (string info) =>
        {
            mediaCallback(ModelBackEndGeneric<ModelBackEndAttachments>.Deserialize(info));
        });
    }
    public void DeleteMedia(string mediaStorageId)
    {
        ResourcesManager.backendCommunicator.DeleteMedia(mediaStorageId);
    }
    public void GetTexture2DFromAttachementId(string storageIdMedia, Callback<Texture2D> textureCallback, bool isViewer = false)
    {
        // Viewers fetch a file named thumbnail.png through the glTF communicator instead of the
        // media endpoint.
        if (isViewer == false)
        {
            ResourcesManager.backendCommunicator.GetMediaTexture2DById(storageIdMedia, textureCallback);
        }
        else
        {
            // Special case for viewer, we only need the thumbnail and the driver is intialized
            ResourcesManager.GltfCommunicator.GetThumbnail(storageIdMedia, "thumbnail.png", textureCallback);

        }
    }
    /// <summary>
    /// The first successful call caches the list for the life of the singleton. A cache hit runs
    /// the callback synchronously, while a miss runs it when the reply arrives; two calls made
    /// before the first reply both send a request.
    /// </summary>
    public void GetNews(Callback<NewsList> cb)
    {
        if(_news == null)
        {
            ResourcesManager.backendCommunicator.GetNews((string news) =>
            {
                _news = JsonUtility.FromJson<NewsList>(news);
                cb(_news);
            });
        }
        else
        {
            cb(_news);
        }
    }
    public void GetProducts(Callback<ProductsList> cb)
    {
        if (_products == null)
        {
            ResourcesManager.backendCommunicator.GetProducts((string products) =>
            {
                _products = JsonUtility.FromJson<ProductsList>(products);
                cb(_products);
            });
        }
        else
        {
            cb(_products);
        }
    }
    public void GetServiceStatus(Callback<ServiceStatus> cb)
    {
        if (_serviceStatus == null)
        {
            ResourcesManager.backendCommunicator.GetServiceStatus((string serviceStatus) =>
            {
                _serviceStatus = JsonUtility.FromJson<ServiceStatus>(serviceStatus);
                cb(_serviceStatus);
            });
        }
        else
        {
            cb(_serviceStatus);
        }
    }
    // CSV Management

    public void GetCSVForCurrentProject(Callback<string> callbackCsv)
    {

        // With no project selected, CurrentProjectType reports Player, so the player endpoint is
        // used.
        if (CurrentProjectType == ProjectType.Player)
        {
            ResourcesManager.backendCommunicator.GetTextFileForPlayer(ProjectId, (string csv) =>
            {   
                callbackCsv(csv);
            });
        }
        else
        {
            ResourcesManager.backendCommunicator.GetTextFileForManuel(ProjectId, (string csv) =>
            {
                callbackCsv(csv);
            });
        }
    }

    /// <summary>
    /// After the text file upload, a player is refreshed only by reloading that player, while a
    /// manual goes through the full ForceCleanUpdateAll rebuild.
    /// </summary>
    public void UpdateCSVForCurrentProject(byte[] csv, Callback callbackProjectUpdated)
    {
        if (CurrentProjectType == ProjectType.Player)
        {
            ResourcesManager.backendCommunicator.UpdateLangFileLanguageTextForPlayer(ProjectId, csv, (string res) =>
            {
                GetCurrentPlayerFromBackend(()=> { callbackProjectUpdated(); });
            });
        }
        else
        {
            ResourcesManager.backendCommunicator.UpdateLangFileLanguageTextForManuel(ProjectId, csv, (string res) =>
            {
                ForceCleanUpdateAll(() => { callbackProjectUpdated(); });
            });
        }
    }

    private bool _forceLoadPublicationPage = false;
    /// <summary>
    /// Plain flag stored here so it survives scene changes; this class only keeps it and does not
    /// read it itself.
    /// </summary>
    public bool ForceLoadPublicationPage
    {
        get { return _forceLoadPublicationPage; }
        set { _forceLoadPublicationPage = value; }
    }

    #region UPDATE ASSOCIATED MODEL & SEQUENCE

    /// <summary>
    /// Needs a player to be the current project, because CurrentPlayer is dereferenced.
    /// </summary>
    public bool IsViewerHasAssociatedPlayer()
    {
        return !string.IsNullOrEmpty(CurrentPlayer.associatedModels);
    }

    public void GetProjectAssociatedModels(string associatedIdWanted, Callback callback = null)
    {
        ResourcesManager.backendCommunicator.GetPlayerbyID(associatedIdWanted, (string s) =>
        {
            DeserializeCurrentProjectAssociatedModel(s);
            if(callback != null) callback();
        });
    }

    /// <summary>
    /// Any exception, including a reply that deserializes to null, is caught and logged as a
    /// warning, and the remaining steps are skipped.
    /// </summary>
    public void DeserializeCurrentProjectAssociatedModel(string info)
    {
        try
        {
            _currentProjectAssociatedModel = ModelBackEndPlayer.Deserialize(info);
            _projectIdAssociatedPlayer = _currentProjectAssociatedModel.id.ToString();
            // Re-binds the current sequence to the associated model's copy when it has one with
            // the stored id.
            SetModelBackendSequenceToTakeWithAssociatePlayer();
            // Every successful load of an associated model also sends a publish request for it.
            PublicateAssociateCurrentProject();
        }
        catch (Exception)
        {
            Debug.LogWarning("Cannot deserialize associated model, please check the request");
        }
    }

    public void SetModelBackendSequenceToTakeWithAssociatePlayer()
    {
        ModelBackEndSequence sequenceAssociated = null;

        if (CurrentProjectAssociatedModel != null)
        {
            sequenceAssociated = CurrentProjectAssociatedModel.sequences.Find(s => s.id.ToString() == _sequenceId);
        }

        // A sequence id missing from the associated model leaves the current sequence unchanged.
        if (sequenceAssociated != null)
            _sequence = sequenceAssociated;
    }

    /// <summary>
    /// Chooses which player owns sequence writes: the associated model in Preview mode, which falls
    /// back to the current project, and the current project cast to a player in every other mode.
    /// </summary>
    public ModelBackEndPlayer CheckWithOnePlayerViewerNeedWhenCallSequence()
    {
        ModelBackEndPlayer SequenceCurrentModel = null;

        if (AbstractControler.Mode == global::UserMode.Preview)
        {
            SequenceCurrentModel = CurrentProjectAssociatedModel;
        }
        else
        {
            SequenceCurrentModel = (ModelBackEndPlayer)_project;
        }

        return SequenceCurrentModel;
    }
    /// <summary>
    /// Reorders the pair by default state. A player without one is treated as a viewer: it stays
    /// current, and its first associated id is fetched as the associated model. A player with a
    /// default state becomes the associated model, and its first associated id becomes the project
    /// id, while _project is left unchanged in that branch.
    /// </summary>
    public void SwitchCurrentPlayerToAssociatedAndMakeCurrentTheViewer(ModelBackEndPlayer player)
    {
        if (string.IsNullOrEmpty(player.defaultState))
        {
            _projectIdAssociatedPlayer = player.GetAssociatedModelsParseList()[0];
            // The fetch returns later; _project and _projectId are set right after the request is
            // sent.
            GetProjectAssociatedModels(ProjectIdAssociatedPlayer);
            _project = player;
            _projectId = player.id.ToString();
        }
        else
        {
            _projectIdAssociatedPlayer = player.id.ToString();
            _currentProjectAssociatedModel = player;
            _projectId = player.GetAssociatedModelsParseList()[0];
            Debug.Log("_projectId " + ProjectId);

        }


    }
    public void SwitchCurrentViewerToCurrentPlayer(ModelBackEndPlayer playerAssociated)
    {
        _project = playerAssociated;
    }

    #endregion

    /// <summary>
    /// Needs the list to be loaded and every player to have a publication object; a stored password
    /// is shown only as "****".
    /// </summary>
    public void DebugInformationPlayer()
    {
        for (int i = 0; i < CurrentUserPlayers.players.Count; i++)
        {
            Debug.Log("##THIS IS PLAYER INFO NUMBER " + i + " ## DebugInformationPlayer");
            Debug.Log("The id is : " + CurrentUserPlayers.players[i].id);
            Debug.Log("The created is : " + CurrentUserPlayers.players[i].created);
            Debug.Log("The lastUpdated is : " + CurrentUserPlayers.players[i].lastUpdated);
            Debug.Log("The name is : " + CurrentUserPlayers.players[i].name);
            Debug.Log("The nameLang is : " + CurrentUserPlayers.players[i].nameLang);
            Debug.Log("The description is : " + CurrentUserPlayers.players[i].description);
            Debug.Log("The language is : " + CurrentUserPlayers.players[i].language);
            Debug.Log("The pubCode is : " + CurrentUserPlayers.players[i].publication.pubCode);
            Debug.Log("The version is : " + CurrentUserPlayers.players[i].publication.version);
            Debug.Log("The cryptedPassword is : " + (string.IsNullOrEmpty(CurrentUserPlayers.players[i].publication.cryptedPassword) ? "" : "****"));
            Debug.Log("The TimeOut is : " + CurrentUserPlayers.players[i].publication.timeout);
            Debug.Log("The enabled is : " + CurrentUserPlayers.players[i].publication.enabled);
            Debug.Log("The published is at : " + CurrentUserPlayers.players[i].published);
            Debug.Log("The createdBy is : " + CurrentUserPlayers.players[i].createdBy);
            Debug.Log("The ownerId is : " + CurrentUserPlayers.players[i].ownerId);
            Debug.Log("The documentId is : " + CurrentUserPlayers.players[i].documentId);
            Debug.Log("The lastUpdatedDocumentId is : " + CurrentUserPlayers.players[i].lastUpdatedDocumentId);
            Debug.Log("The current state is : "  + CurrentUserPlayers.players[i].state);
            Debug.Log("The ownerFullname is : " + CurrentUserPlayers.players[i].ownerFullname);
            Debug.Log("The interfazz is : " + CurrentUserPlayers.players[i].interfazz);
            Debug.Log("The defaultState is : " + CurrentUserPlayers.players[i].defaultState);
            Debug.Log("The sequences count is : " + CurrentUserPlayers.players[i].sequences.Count);
            Debug.Log("The sample is at : " + CurrentUserPlayers.players[i].sample);
            Debug.Log("The refSample is at : " + CurrentUserPlayers.players[i].refSample);
            Debug.Log("##END OF PLAYER INFO NUMBER " + i + " ##");

        }
    }

    /// <summary>
    /// Needs the current project to be a player with a publication, because of the CurrentPlayer
    /// and publication reads.
    /// </summary>
    public void DebugInformationCurrentPlayer()
    {
        Debug.Log("##THIS THE CurrentProject PLAYER INFO ## DebugInformationCurrentPlayer");
        Debug.Log("The id is : " + CurrentProject.id);
        Debug.Log("The created is : " + CurrentProject.created);
        Debug.Log("The lastUpdated is : " + CurrentProject.lastUpdated);
        Debug.Log("The name is : " + CurrentProject.name);
        Debug.Log("The nameLang is : " + CurrentProject.nameLang);
        Debug.Log("The description is : " + CurrentProject.description);
        Debug.Log("The language is : " + CurrentProject.language);
        Debug.Log("The pubCode is : " + CurrentProject.publication.pubCode);
        Debug.Log("The version is : " + CurrentProject.publication.version);
        Debug.Log("The cryptedPassword is : " + (string.IsNullOrEmpty(CurrentProject.publication.cryptedPassword) ? "" : "****"));
        Debug.Log("The TimeOut is : " + CurrentProject.publication.timeout);
        Debug.Log("The enabled is : " + CurrentProject.publication.enabled);
        Debug.Log("The published is at : " + CurrentProject.published);
        Debug.Log("The createdBy is : " + CurrentProject.createdBy);
        Debug.Log("The ownerId is : " + CurrentProject.ownerId);
        Debug.Log("The documentId is : " + CurrentPlayer.documentId);
        Debug.Log("The lastUpdatedDocumentId is : " + CurrentPlayer.lastUpdatedDocumentId);
        Debug.Log("The current state is : " + CurrentPlayer.state);
        Debug.Log("The ownerFullname is : " + CurrentPlayer.ownerFullname);
        Debug.Log("The interfazz is : " + CurrentPlayer.interfazz);
        Debug.Log("The defaultState is : " + CurrentPlayer.defaultState);
        Debug.Log("The sequences count is : " + CurrentPlayer.sequences.Count);
        Debug.Log("The sample is at : " + CurrentPlayer.sample);
        Debug.Log("The refSample is at : " + CurrentPlayer.refSample);
        Debug.Log("##END OF CurrentProject PLAYER INFO ##");
    }

    /// <summary>
    /// The casts to ModelBackEndPlayer throw when a manual is passed in.
    /// </summary>
    public void DebugInformationSpecificPlayer(ModelBackEndAbstractPlayerManuel SpecificModel)
    {
        Debug.Log("##THIS THE CurrentProject PLAYER INFO ## DebugInformationSpecificPlayer");
        Debug.Log("The id is : " + SpecificModel.id);
        Debug.Log("The created is : " + SpecificModel.created);
        Debug.Log("The lastUpdated is : " + SpecificModel.lastUpdated);
        Debug.Log("The name is : " + SpecificModel.name);
        Debug.Log("The nameLang is : " + SpecificModel.nameLang);
        Debug.Log("The description is : " + SpecificModel.description);
        Debug.Log("The language is : " + SpecificModel.language);
        Debug.Log("The pubCode is : " + SpecificModel.publication.pubCode);
        Debug.Log("The version is : " + SpecificModel.publication.version);
        Debug.Log("The cryptedPassword is : " + (string.IsNullOrEmpty(SpecificModel.publication.cryptedPassword) ? "" : "****"));
        Debug.Log("The TimeOut is : " + SpecificModel.publication.timeout);
        Debug.Log("The enabled is : " + SpecificModel.publication.enabled);
        Debug.Log("The published is at : " + SpecificModel.published);
        Debug.Log("The createdBy is : " + SpecificModel.createdBy);
        Debug.Log("The ownerId is : " + SpecificModel.ownerId);
        Debug.Log("The documentId is : " + ((ModelBackEndPlayer)SpecificModel).documentId);
        Debug.Log("The lastUpdatedDocumentId is : " + ((ModelBackEndPlayer)SpecificModel).lastUpdatedDocumentId);
        Debug.Log("The current state is : " + ((ModelBackEndPlayer)SpecificModel).state);
        Debug.Log("The ownerFullname is : " + ((ModelBackEndPlayer)SpecificModel).ownerFullname);
        Debug.Log("The interfazz is : " + ((ModelBackEndPlayer)SpecificModel).interfazz);
        Debug.Log("The defaultState is : " + ((ModelBackEndPlayer)SpecificModel).defaultState);
        Debug.Log("The sequences count is : " + ((ModelBackEndPlayer)SpecificModel).sequences.Count);
        Debug.Log("The sample is at : " + ((ModelBackEndPlayer)SpecificModel).sample);
        Debug.Log("The refSample is at : " + ((ModelBackEndPlayer)SpecificModel).refSample);
        Debug.Log("##END OF CurrentProject PLAYER INFO ##");
    }

    public void AddProjectModelToKeepProjectDataBetweenScene(ProjectModel pm)
    {
        // Entries match on documentId and pubCode together. When a match already exists, the
        // stored copy, with its state, is kept and the new one is ignored.
        if (_localListProjectModelKeepDataBetweenScene.Find(projectModel => projectModel.documentId == pm.documentId && projectModel.pubCode == pm.pubCode) == null)
        {
            ProjectModel projectModelClone = new ProjectModel(pm);
            // The state is copied explicitly onto the clone after the copy constructor.
            projectModelClone.m_State = pm.m_State;
            _localListProjectModelKeepDataBetweenScene.Add(projectModelClone);

            Debug.Log("projectModelClone statue " + projectModelClone.m_State);
            Debug.Log("PM statue " + pm.m_State);
        }
    }

    public void RemoveProjectModelToKeepProjectDataBetweenScene(ProjectModel pm)
    {
        // Removes only the first entry that matches on both keys.
        ProjectModel projectModelFound = _localListProjectModelKeepDataBetweenScene.Find(projectModel => projectModel.documentId == pm.documentId && projectModel.pubCode == pm.pubCode);
        if (projectModelFound != null)
        {
            _localListProjectModelKeepDataBetweenScene.Remove(projectModelFound);
            Debug.Log("projectModelClone statue " + projectModelFound.m_State);
        }
    }

    public ProjectModel.ProjectState ReturnStateModel(ProjectModel pm)
    {
        // A model that was never stored reports NotOnline.
        ProjectModel.ProjectState state = ProjectModel.ProjectState.NotOnline;
        ProjectModel projectModelFound = _localListProjectModelKeepDataBetweenScene.Find(projectModel => projectModel.documentId == pm.documentId && projectModel.pubCode == pm.pubCode);
        if (projectModelFound != null)
        {
            state = projectModelFound.m_State;
        }
        return state;

    }
}
