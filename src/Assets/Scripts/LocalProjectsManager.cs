// LocalProjectsManager: the local copies of published projects (players, manuals, viewers) that the preview and the external viewer read under Application.persistentDataPath, kept up to date from the M3P backend and the document server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// The files, under Application.persistentDataPath:
//   PROJECT_SELECTION/ProjectList.json                   the local projects (ProjectListModel)
//   PROJECT_SELECTION/Interface/<storageId>.png          thumbnails: the players list's cards, a project page's header image
//   <folder>/<id>_langs.csv, <folder>/<id>_texts.csv     the project's languages and texts (langfile, transfile), read by LangManager
//   <folder>/XMLs/SequenceSelection.xml                  the project's sequences list (sequencelist), read by ModelPreview
//   <player folder>/XMLs/<sequence id>.xml               each sequence's steps (steplist)
//   <folder>/Interface/<storageId>.png                   the sequences' thumbnails (AbstractView.LoadSpriteWithName)
//   <player folder>/Interface/Medias/<storageId>.png|mp4|pdf   the steps' medias (AbstractView.OpenMedia)
//   <folder>/Models3D/<name>_sd|_md|_hd.zip, Assembly.zip, Document.txt   the player's model (ModelScene3DGlb) and the document it came from
// <folder> is the project id, or AssociatedModels/<id> for a model associated to a local project; the external viewer's models go to <the id it was given>.
public class LocalProjectsManager : MonoBehaviour
{
    /// <summary>
    /// The players list's own folder under Root. Awake also uses it as the name prefix of the
    /// list's languages file, which gives PROJECT_SELECTION/PROJECT_SELECTION_langs.csv, and
    /// DownloadProject writes every project thumbnail and sprite into its Interface subfolder as
    /// well.
    /// </summary>
    private const string SELECTIONFOLDER = "PROJECT_SELECTION";
    private const string LISTFILE = "ProjectList.json";
    /// <summary>
    /// Ends with a slash because it is joined by concatenation, not Path.Combine. ASSOCIATEDFOLDER
    /// + "42" gives "AssociatedModels/42", and DownloadProject recovers "AssociatedModels/" from
    /// that folder by cutting the id off its end.
    /// </summary>
    private const string ASSOCIATEDFOLDER = "AssociatedModels/";
    /// <summary>
    /// Holds the id of the document whose zips sit beside it in a Models3D folder. DownloadModel
    /// writes it, and HasModel compares its trimmed text to tell whether a folder already holds a
    /// given document.
    /// </summary>
    private const string DOCUMENTFILE = "Document.txt";

    private static LocalProjectsManager instance;

    /// <summary>
    /// Created lazily. The first read with no instance builds a GameObject and adds the component.
    /// Unity runs Awake inside AddComponent, so the players list's default files exist before the
    /// getter returns. Start, and with it the first Initialization, follows later.
    /// DontDestroyOnLoad is called only while playing, since it is meant for play mode.
    /// </summary>
    public static LocalProjectsManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("LocalProjectsManager");
                instance = go.AddComponent<LocalProjectsManager>();
                if (Application.isPlaying) DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    /// <summary>
    /// Null until the first GetMergedList. After that LoadList leaves a list with a non-null
    /// m_Projects, and Initialization and UpdateProject change this same object in place.
    /// </summary>
    private ProjectListModel _projects = null;
    /// <summary>
    /// Set at the end of the first Initialization that reaches SaveList, offline or online.
    /// </summary>
    private bool _isInit = false;
    // Out of the list's refresh the projects are read as they are stored, without asking the servers.
    private bool _fakeOfflineInternet = true;
    /// <summary>
    /// Written by DownloadModelsForIdCoroutine (the id it was given) and by
    /// CheckUpdateGlobalModeCoroutine (the first selected player's id).
    /// </summary>
    private string _playerId = string.Empty;
    /// <summary>
    /// True while an Initialization run is between its wait loop and its finally block. It makes a
    /// second run wait instead of interleaving with the first one on the shared list.
    /// </summary>
    private bool _isRunning = false;

    public bool IsInit { get { return _isInit; } }

    // The folder of the model read outside a project page: the external viewer's id, or the current player in the Global pages.
    public string PlayerId { get { return _playerId; } }

    private static BackendCommunicator Backend
    {
        get
        {
            ResourcesManager manager = ResourcesManager.Instance;
            return ResourcesManager.backendCommunicator;
        }
    }

    private static GltfCommunicator Documents
    {
        get
        {
            ResourcesManager manager = ResourcesManager.Instance;
            return ResourcesManager.GltfCommunicator;
        }
    }

    // The players list's own scene and languages (ModelPreview and LangManager read them before any project), when the StreamingAssets copy has none.
    private const string SELECTIONSCENE = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Scene><DefaultState><Id>Default</Id><Interface>"
        + "<InterfaceFileName>DefaultProjectSelection</InterfaceFileName><InterfaceLocalization>resource</InterfaceLocalization>"
        + "<LoadingStyleFileName>LoadingScreen</LoadingStyleFileName><LoadingLocalization>resource</LoadingLocalization></Interface></DefaultState><POIs></POIs></Scene>";
    /// <summary>
    /// Its "Code;" header is the same one IsCsv checks for downloaded languages files.
    /// </summary>
    private const string SELECTIONLANGS = "Code;Name\nFR;Français\nEN;English\nES;Español\nIT;Italiano\nDE;Deutsch\n";

    /// <summary>
    /// Writes the players list's scene and languages only when they are missing, so a copy already
    /// present under Root is kept. WriteText creates the PROJECT_SELECTION/XMLs folder on a first
    /// run.
    /// </summary>
    private void Awake()
    {
        string scene = Path.Combine(SELECTIONFOLDER, "XMLs", ControlerPreview.SEQUENCESELECTIONNAME + ".xml");
        if (!File.Exists(Path.Combine(Root, scene)))
        {
            WriteText(scene, SELECTIONSCENE);
        }
        string langs = Path.Combine(SELECTIONFOLDER, SELECTIONFOLDER + "_langs.csv");
        if (!File.Exists(Path.Combine(Root, langs)))
        {
            WriteText(langs, SELECTIONLANGS);
        }
    }

    /// <summary>
    /// The first refresh of the list. Awake has already run, so the default files are there before
    /// Initialization reads anything.
    /// </summary>
    private void Start()
    {
        StartCoroutine(Initialization());
    }

    #region list
    /// <summary>
    /// Loads the stored list on first use and returns the same object afterwards. It is not null,
    /// because LoadList replaces a missing or unreadable file with an empty list.
    /// </summary>
    public ProjectListModel GetMergedList()
    {
        if (_projects == null)
        {
            LoadList();
        }
        return _projects;
    }

    /// <summary>
    /// With the flag cleared, Initialization asks the backend for each project that has a
    /// publication code, and CheckUpdateGlobalMode downloads even without force.
    /// </summary>
    public void SetFakeOfflineInternetToFalse()
    {
        _fakeOfflineInternet = false;
    }

    public void SetFakeOfflineInternetToTrue()
    {
        _fakeOfflineInternet = true;
    }

    // A model associated to a local project (and not itself in the list) is stored under AssociatedModels/.
    public bool IsAssociatedModel(string id)
    {
        // False for an empty id and for an id that is itself a project of the list. Otherwise it
        // is true when any project's associated ids contain it. Example: the list holds a project
        // whose associated ids include "42" and no project has id "42", so this returns true and
        // the files of "42" are in AssociatedModels/42.
        ProjectListModel list = GetMergedList();
        if (string.IsNullOrEmpty(id) || list.GetProjectModelByProjectId(id) != null)
        {
            return false;
        }
        return list.m_Projects.Exists(p => p.AssociatedModelParseID().Contains(id));
    }

    private static string Root
    {
        get { return Application.persistentDataPath; }
    }

    private static string ListPath
    {
        get { return Path.Combine(Root, SELECTIONFOLDER, LISTFILE); }
    }

    /// <summary>
    /// The list is reset first, so a failed read cannot leave an older list in place. An unreadable
    /// file is only logged, and the empty list that replaces it is what the next SaveList writes
    /// back.
    /// </summary>
    private void LoadList()
    {
        _projects = null;
        if (File.Exists(ListPath))
        {
            try
            {
                _projects = ProjectListModel.Load(ListPath);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Local projects list unreadable: " + e.Message);
            }
        }
        if (_projects == null)
        {
            _projects = new ProjectListModel();
        }
        if (_projects.m_Projects == null)
        {
            _projects.m_Projects = new List<ProjectModel>();
        }
    }

    private void SaveList()
    {
        // The PROJECT_SELECTION folder may not exist yet on a first run, so it is created before
        // saving.
        Directory.CreateDirectory(Path.GetDirectoryName(ListPath));
        _projects.Save(ListPath);
    }

    // Reads the list; online (out of the fake offline mode) each project is asked by its publication code and downloaded when it changed.
    public IEnumerator Initialization()
    {
        // One run at a time (the first one starts with the manager, the list's refresh may ask for another)
        while (_isRunning)
        {
            yield return null;
        }
        // Coroutines run on the main thread and nothing yields between the loop's last check and
        // this line, so only one run gets past the loop at a time.
        _isRunning = true;
        // The finally block clears the flag when the body ends or throws, so a failed run does not
        // block every later refresh.
        try
        {
            ProjectListModel list = GetMergedList();
            bool online = !_fakeOfflineInternet;
            List<ProjectModel> gone = new List<ProjectModel>();
            // The loop walks a copy because UpdateProject replaces entries of m_Projects by index,
            // and a List changed by its indexer invalidates an enumerator over itself.
            foreach (ProjectModel project in list.m_Projects.ToList())
            {
                // Offline, or without a publication code, the state is read from disk alone and
                // nothing is downloaded.
                if (online && !string.IsNullOrEmpty(project.pubCode))
                {
                    yield return UpdateProject(project, gone);
                }
                else
                {
                    project.m_State = LocalState(project);
                }
            }
            // Projects whose publication ended and that have no local copy are removed after the
            // loop, so the walk over the copy is not disturbed.
            foreach (ProjectModel project in gone)
            {
                list.m_Projects.Remove(project);
            }
            if (online)
            {
                list._lastUpdateAll = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            // Saved offline too, so the states just computed from the disk are stored.
            SaveList();
            _isInit = true;
            if (online)
            {
                // The players list shows the new states (its refresh button, an added or deleted player)
                Messenger.Broadcast("_LOCAL_PROJECTS_UPDATED_");
            }
        }
        finally
        {
            _isRunning = false;
        }
    }

    /// <summary>
    /// Checks run in order: no id or no sequences list on disk gives NotOnline; then an expired
    /// limited contract gives Obsolete; anything else counts as Updated. A presemptionDate of 0
    /// never expires. Example: created 1,000,000 and timeout 500 give a presemptionDate of
    /// 1,000,500, and any later UTC time in milliseconds makes the project Obsolete.
    /// </summary>
    private ProjectModel.ProjectState LocalState(ProjectModel project)
    {
        if (string.IsNullOrEmpty(project.GetId()) || !HasLocalCopy(project.GetId()))
        {
            return ProjectModel.ProjectState.NotOnline;
        }
        if (!project.contractUnlimited && project.presemptionDate > 0 && project.presemptionDate < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
        {
            return ProjectModel.ProjectState.Obsolete;
        }
        return ProjectModel.ProjectState.Updated;
    }

    /// <summary>
    /// The sequences list file is the mark of a downloaded project. DownloadProject writes it only
    /// once the server answered that list with XML.
    /// </summary>
    private static bool HasLocalCopy(string folder)
    {
        return File.Exists(Path.Combine(Root, folder, "XMLs", ControlerPreview.SEQUENCESELECTIONNAME + ".xml"));
    }

    /// <summary>
    /// Asks the backend by publication code and compares the answer with the local entry. It
    /// downloads only when the id, last modification, document or local copy differ, and puts the
    /// resulting entry (fresh, or local on a failed download) back at the same index of the list.
    /// </summary>
    private IEnumerator UpdateProject(ProjectModel local, List<ProjectModel> gone)
    {
        string json = null;
        // GetText turns the callback request into a coroutine that yields until the first answer.
        // An empty answer arrives here as null.
        yield return GetText(cb => Backend.GetInfoWithPublicationCode(local.pubCode, cb), t => json = t);
        if (string.IsNullOrEmpty(json))
        {
            // No answer: the local copy stays as it is
            local.m_State = LocalState(local);
            yield break;
        }
        // ParseProject returns null when the answer is not a JSON object.
        ModelBackEndAbstractPlayerManuel project = ParseProject(json);
        if (project == null)
        {
            // The publication ended or never was
            if (string.IsNullOrEmpty(local.GetId()) || !HasLocalCopy(local.GetId()))
            {
                // Only an entry with nothing on disk is dropped. One with a local copy stays,
                // marked Obsolete, so its files remain reachable.
                gone.Add(local);
            }
            local.m_State = ProjectModel.ProjectState.Obsolete;
            yield break;
        }

        ProjectModel fresh = ToProjectModel(project, local.pubCode);
        // Up to date only when all of these hold: the same non-empty id, the copy on disk, the
        // same last modification and the same document. A changed document alone therefore
        // triggers a new download.
        bool upToDate = !string.IsNullOrEmpty(local.GetId()) && local.GetId() == fresh.GetId() && HasLocalCopy(fresh.GetId())
            && local.GetLastModification() == fresh.GetLastModification() && local.documentId == fresh.documentId;
        if (upToDate)
        {
            // The owner players of a manual are filled in only by a download, so an up-to-date
            // entry keeps the ones stored before.
            fresh.publicationInfos = local.publicationInfos;
        }
        // isComeFromSample is not part of the server's answer, so it is carried over from the
        // local entry.
        fresh.isComeFromSample = local.isComeFromSample;
        // -1 when the local entry is no longer in the list. In that case fresh is not stored, and
        // its states below only change the returned object.
        int index = _projects.m_Projects.IndexOf(local);
        if (index >= 0)
        {
            _projects.m_Projects[index] = fresh;
        }

        if (upToDate)
        {
            fresh.m_State = ProjectModel.ProjectState.Updated;
            yield break;
        }
        bool ok = false;
        // The project's folder is its id, and its associated models are downloaded too.
        yield return DownloadProject(project, fresh, fresh.GetId(), true, r => ok = r);
        if (ok)
        {
            fresh.m_State = ProjectModel.ProjectState.Updated;
        }
        else if (index >= 0 && !string.IsNullOrEmpty(local.GetId()) && HasLocalCopy(local.GetId()))
        {
            // The copy of before stays, with its versions, so that the next refresh downloads it again
            _projects.m_Projects[index] = local;
            // The entry put back is the old one, with its old versions, so the next refresh still
            // sees a difference and downloads again.
            local.m_State = ProjectModel.ProjectState.NotUptoDated;
        }
        else
        {
            // Nothing complete here: no version is kept, the next refresh downloads it again
            fresh.playerLastModification = 0;
            fresh.manuelLastModification = 0;
            fresh.m_State = ProjectModel.ProjectState.NotOnline;
        }
    }

    /// <summary>
    /// The answer is trimmed before the check, so leading whitespace is accepted. Anything else,
    /// such as an error text, gives null. A manual is told from a player by its
    /// "sequencesContainer" key: {"sequencesContainer":[…]} goes to ModelBackEndManuel, any other
    /// object to ModelBackEndPlayer.
    /// </summary>
    private static ModelBackEndAbstractPlayerManuel ParseProject(string json)
    {
        json = json.Trim();
        if (!json.StartsWith("{"))
        {
            return null;
        }
        if (json.Contains("\"sequencesContainer\""))
        {
            return ModelBackEndManuel.Deserialize(json);
        }
        return ModelBackEndPlayer.Deserialize(json);
    }

    private static ProjectModel ToProjectModel(ModelBackEndAbstractPlayerManuel project, string pubCode)
    {
        ProjectModel pm = new ProjectModel();
        pm.pubCode = pubCode ?? string.Empty;
        pm.name = project.name ?? string.Empty;
        pm.associatedModels = project.associatedModels ?? string.Empty;
        // Localized fields are stored as "<key>;<text>". Example: nameKey "K1" and name "Pump"
        // give "K1;Pump", and without nameLang the result is ";Pump".
        pm.localizedPlayerTitle = (project.nameLang != null ? project.nameLang.nameKey : "") + ";" + pm.name;
        pm.localizedPlayerDescription = (project.descriptionLang != null ? project.descriptionLang.nameKey : "") + ";" + (project.description ?? "");

        ModelBackEndPublication publication = project.publication;
        long timeout = 0;
        // Unlimited when there is no publication, its timeout does not parse, or it is zero or
        // less. Example: timeout "0" gives unlimited and presemptionDate 0. Timeout "86400000"
        // with created 1,000 gives presemptionDate 86,401,000, which LocalState compares with the
        // current time.
        pm.contractUnlimited = publication == null || !long.TryParse(publication.timeout, out timeout) || timeout <= 0;
        if (publication != null)
        {
            pm.publicationId = publication.id.ToString();
            pm.cryptedPassword = publication.cryptedPassword ?? string.Empty;
            pm.presemptionDate = pm.contractUnlimited ? 0 : publication.created + timeout;
        }

        string thumbnailUrl = ThumbnailUrl(project.thumbnail);
        // ParseProject builds either a player or a manual, so the cast in the else branch receives
        // a ModelBackEndManuel from it.
        ModelBackEndPlayer player = project as ModelBackEndPlayer;
        if (player != null)
        {
            pm.playerId = player.id.ToString();
            pm.documentId = player.documentId ?? string.Empty;
            pm.lastUpdatedDocumentId = player.lastUpdatedDocumentId;
            pm.playerLastModification = player.lastUpdated;
            pm.playerThumbnailUrl = thumbnailUrl;
            List<ModelBackEndSequence> sequences = player.sequences ?? new List<ModelBackEndSequence>();
            // The ids and thumbnail addresses are parallel arrays in the server's order. Null
            // sequences give two empty arrays.
            pm.sequencesIdList = sequences.Select(s => s.id.ToString()).ToArray();
            pm.sequencesThumbnailUrlList = sequences.Select(s => ThumbnailUrl(s.thumbnail)).ToArray();
        }
        else
        {
            ModelBackEndManuel manual = (ModelBackEndManuel)project;
            pm.manuelId = manual.id.ToString();
            pm.manuelLastModification = manual.lastUpdated;
            pm.manuelThumbnailUrl = thumbnailUrl;
            List<ModelBackEndManuelSequenceContainer> containers = manual.sequencesContainer ?? new List<ModelBackEndManuelSequenceContainer>();
            pm.sequencesIdList = containers.Select(s => s.sequence_id).ToArray();
            pm.sequencesThumbnailUrlList = containers.Select(s => ThumbnailUrl(s.thumbnail)).ToArray();
        }
        return pm;
    }

    // The address of an attachment whose last segment is its storage id: the card's image file is PROJECT_SELECTION/Interface/<storageId>.png.
    private static string ThumbnailUrl(ModelBackEndAttachments attachment)
    {
        // Example: storageId "abc" gives M3PURL + "media/abc". A missing attachment or storage id
        // gives an empty string.
        return attachment != null && !string.IsNullOrEmpty(attachment.storageId) ? EditorConfigConst.M3PURL + "media/" + attachment.storageId : string.Empty;
    }
    #endregion

    #region project download
    // Texts, sequences list, the sequences' steps, images, medias and models of a project into its folder (and its associated models into AssociatedModels/).
    private IEnumerator DownloadProject(ModelBackEndAbstractPlayerManuel project, ProjectModel pm, string folder, bool withAssociated, Callback<bool> result)
    {
        // The id names the backend requests and the text files. The folder is where files go, and
        // it differs from the id only for an associated model ("AssociatedModels/<id>").
        string id = pm.GetId();
        bool isPlayer = pm.IsPlayer();
        // Failures of texts, steps, owner players, models and associated models are collected with
        // &= and do not stop the remaining steps. A sequences list that is not XML is the only
        // early stop.
        bool ok = true;

        // The card thumbnail goes to the shared PROJECT_SELECTION/Interface folder. A failed media
        // download leaves ok unchanged.
        if (project.thumbnail != null && !string.IsNullOrEmpty(project.thumbnail.storageId))
        {
            yield return DownloadMedia(project.thumbnail.storageId, Path.Combine(SELECTIONFOLDER, "Interface", project.thumbnail.storageId + ".png"));
        }
        yield return DownloadTexts(id, isPlayer, folder, r => ok &= r);

        string sequenceList = null;
        if (isPlayer)
        {
            yield return GetText(cb => Backend.GetXMLSequenceListForPlayerId(id, cb), t => sequenceList = t);
        }
        else
        {
            yield return GetText(cb => Backend.GetXmlSequenceListForManuelId(id, cb), t => sequenceList = t);
        }
        // Without a sequences list nothing else is written, and HasLocalCopy keeps answering as it
        // did before this download.
        if (!IsXml(sequenceList))
        {
            result(false);
            yield break;
        }
        WriteText(Path.Combine(folder, "XMLs", ControlerPreview.SEQUENCESELECTIONNAME + ".xml"), sequenceList);
        // Each sprite is saved twice, in the project's Interface and in the players list's. The
        // values are HTML-decoded because the XML escapes them. Example:
        // <URL>a?x=1&amp;y=2</URL><SpriteName>s1</SpriteName> downloads a?x=1&y=2 into
        // <folder>/Interface/s1.png and PROJECT_SELECTION/Interface/s1.png.
        foreach (Match texture in Regex.Matches(sequenceList, "<URL>([^<]*)</URL><SpriteName>([^<]*)</SpriteName>"))
        {
            string url = Decode(texture.Groups[1].Value);
            string name = Decode(texture.Groups[2].Value);
            yield return DownloadUrl(url, Path.Combine(folder, "Interface", name + ".png"));
            yield return DownloadUrl(url, Path.Combine(SELECTIONFOLDER, "Interface", name + ".png"));
        }

        // The sequences ("<player>|<sequence>"): in a manual their players are other projects, with their own folders
        string prefix = folder == id ? "" : folder.Substring(0, folder.Length - id.Length);
        List<ProjectModel> owners = new List<ProjectModel>();
        // Example: <POI><Id>12|34</Id> gives player "12" and sequence "34". The first group
        // excludes '|', so the split happens at the first bar.
        foreach (Match poi in Regex.Matches(sequenceList, "<POI><Id>([^<|]+)\\|([^<]+)</Id>"))
        {
            string playerId = poi.Groups[1].Value.Trim();
            string sequenceId = poi.Groups[2].Value.Trim();
            string playerFolder = prefix + playerId;
            // Each other player is downloaded once per project, however many of its sequences the
            // manual uses. The project's own id is never treated as an owner.
            if (playerId != id && !owners.Exists(o => o.playerId == playerId))
            {
                ProjectModel owner = new ProjectModel() { playerId = playerId };
                owners.Add(owner);
                yield return DownloadOwnerPlayer(owner, playerFolder, r => ok &= r);
            }
            string steps = null;
            // A sequence whose steps are not XML marks the download as incomplete but does not
            // stop the following sequences.
            yield return GetText(cb => Backend.GetXMLStepList(playerId, sequenceId, cb), t => steps = t);
            if (!IsXml(steps))
            {
                ok = false;
                continue;
            }
            WriteText(Path.Combine(playerFolder, "XMLs", sequenceId + ".xml"), steps);
            // Singleline lets .*? cross line breaks, and the lazy parts keep each match within one
            // media marker. The media type picks the extension, and an unknown type saves the file
            // with none. Media failures do not change ok.
            foreach (Match media in Regex.Matches(steps, "<MediaMarker>.*?<MediaType>([^<]*)</MediaType>.*?<Name>([^<]*)</Name>.*?<URL>([^<]*)</URL>.*?</MediaMarker>", RegexOptions.Singleline))
            {
                string extension = MediaExtension(media.Groups[1].Value);
                yield return DownloadUrl(Decode(media.Groups[3].Value), Path.Combine(playerFolder, "Interface", "Medias", Decode(media.Groups[2].Value) + extension));
            }
        }
        if (!isPlayer)
        {
            // Only a manual stores its owner players. UpdateProject carries them over while the
            // project stays up to date.
            pm.publicationInfos = owners.ToArray();
        }

        if (isPlayer && !string.IsNullOrEmpty(pm.documentId))
        {
            bool modelOk = false;
            // The callback records whether the document server is still converting. In that case
            // DownloadModel fails, because it needs the status "done".
            yield return DownloadModel(pm.documentId, new List<string>() { folder }, r => modelOk = r, info => pm.datakitConvertStillRuning = info != null && info.status == "converting");
            ok &= modelOk;
        }

        // Associated models are downloaded with this flag off, so their own associated models are
        // not followed.
        if (withAssociated)
        {
            foreach (string associatedId in pm.AssociatedModelParseID())
            {
                yield return DownloadAssociatedModel(associatedId, r => ok &= r);
            }
        }
        result(ok);
    }

    // A player of a manual's sequence: its texts and model in its own folder.
    private IEnumerator DownloadOwnerPlayer(ProjectModel owner, string folder, Callback<bool> result)
    {
        string json = null;
        yield return GetText(cb => Backend.GetPlayerInfoWithPlayerId(owner.playerId, cb), t => json = t);
        // A null answer becomes "" because ParseProject trims it. A manual's answer also gives
        // null through the cast, and the owner counts as failed.
        ModelBackEndPlayer player = ParseProject(json ?? "") as ModelBackEndPlayer;
        if (player == null)
        {
            result(false);
            yield break;
        }
        owner.name = player.name ?? string.Empty;
        owner.documentId = player.documentId ?? string.Empty;
        owner.lastUpdatedDocumentId = player.lastUpdatedDocumentId;
        owner.playerLastModification = player.lastUpdated;
        owner.localizedPlayerTitle = (player.nameLang != null ? player.nameLang.nameKey : "") + ";" + owner.name;
        bool ok = true;
        yield return DownloadTexts(owner.playerId, true, folder, r => ok &= r);
        if (!string.IsNullOrEmpty(owner.documentId))
        {
            yield return DownloadModel(owner.documentId, new List<string>() { folder }, r => ok &= r, null);
        }
        result(ok);
    }

    // A viewer or player associated to a local project: all its files under AssociatedModels/<id>.
    private IEnumerator DownloadAssociatedModel(string associatedId, Callback<bool> result)
    {
        string json = null;
        yield return GetText(cb => Backend.GetPlayerInfoWithPlayerId(associatedId, cb), t => json = t);
        ModelBackEndPlayer player = ParseProject(json ?? "") as ModelBackEndPlayer;
        if (player == null)
        {
            result(false);
            yield break;
        }
        // Uses the publication code from the answer when there is a publication, otherwise "".
        ProjectModel pm = ToProjectModel(player, player.publication != null ? player.publication.pubCode : "");
        yield return DownloadProject(player, pm, ASSOCIATEDFOLDER + associatedId, false, result);
    }

    private IEnumerator DownloadTexts(string id, bool isPlayer, string folder, Callback<bool> result)
    {
        string langs = null;
        string texts = null;
        if (isPlayer)
        {
            yield return GetText(cb => Backend.GetLangFileForPlayer(id, cb), t => langs = t);
            yield return GetText(cb => Backend.GetTextFileForPlayer(id, cb), t => texts = t);
        }
        else
        {
            yield return GetText(cb => Backend.GetLangFileForManuel(id, cb), t => langs = t);
            yield return GetText(cb => Backend.GetTextFileForManuel(id, cb), t => texts = t);
        }
        // Both files are checked before either is written, so a pair is never half replaced.
        // Example: valid languages but an error page for the texts leaves both old files in place
        // and reports false.
        bool ok = IsCsv(langs, "Code;") && IsCsv(texts, "Key;");
        if (ok)
        {
            WriteText(Path.Combine(folder, id + "_langs.csv"), langs);
            WriteText(Path.Combine(folder, id + "_texts.csv"), texts);
        }
        result(ok);
    }

    private static bool IsCsv(string text, string header)
    {
        return !string.IsNullOrEmpty(text) && text.TrimStart('\uFEFF').StartsWith(header);
    }

    private static bool IsXml(string text)
    {
        // A byte order mark, spaces and line breaks before the first '<' are ignored.
        return !string.IsNullOrEmpty(text) && text.TrimStart('\uFEFF', ' ', '\r', '\n').StartsWith("<");
    }

    private static string Decode(string xmlText)
    {
        // Turns entities such as &amp; back into characters before a value is used as an address
        // or a file name.
        return System.Net.WebUtility.HtmlDecode(xmlText);
    }

    private static string MediaExtension(string mediaType)
    {
        switch (mediaType)
        {
            case "Picture": return ".png";
            case "Movie": return ".mp4";
            case "Document": return ".pdf";
            default: return "";
        }
    }
    #endregion

    #region models
    // The external viewer's (or the VR preview's) model: id is a document id or a publication code; its files go to <id>/Models3D (and <document id>/Models3D).
    public void DownloadModelsForId(string id, Callback onDone)
    {
        // onDone runs only when a model is available, downloaded now or stored before. Otherwise
        // the loading screen is hidden and an error is shown.
        StartCoroutine(DownloadModelsForIdCoroutine(id, onDone));
    }

    private IEnumerator DownloadModelsForIdCoroutine(string id, Callback onDone)
    {
        // Set before any request, so PlayerId names this id while the download is still running.
        _playerId = id ?? string.Empty;
        string documentId = null;
        GltfCommunicator.DocumentInfo info = null;
        // The id is first tried as a document id. GetDocumentInfo gives null for an empty id
        // without asking the server.
        yield return GetDocumentInfo(id, i => info = i);
        if (info != null)
        {
            documentId = info.id;
        }
        else if (!string.IsNullOrEmpty(id))
        {
            // A publication code: its viewer's (or player's) document
            string json = null;
            // A viewer code is tried first, then a code of any publication.
            yield return GetText(cb => Backend.GetViewerInfoWithPublicationCode(id, cb), t => json = t);
            ModelBackEndPlayer player = ParseProject(json ?? "") as ModelBackEndPlayer;
            if (player == null)
            {
                yield return GetText(cb => Backend.GetInfoWithPublicationCode(id, cb), t => json = t);
                player = ParseProject(json ?? "") as ModelBackEndPlayer;
            }
            if (player != null && !string.IsNullOrEmpty(player.documentId))
            {
                documentId = player.documentId;
                // The alias is registered with the document communicator.
                Documents.AddDocumentIdAlias(id, documentId);
            }
        }

        // Example: id "PUB1" whose viewer's document is "D9" writes the same files into
        // PUB1/Models3D and D9/Models3D.
        List<string> folders = new List<string>() { id };
        if (!string.IsNullOrEmpty(documentId) && documentId != id)
        {
            folders.Add(documentId);
        }
        bool ok = false;
        if (!string.IsNullOrEmpty(documentId))
        {
            yield return DownloadModel(documentId, folders, r => ok = r, null);
        }
        // Passing null accepts a model of any document already in the id's folder.
        if (!ok && HasModel(id, null))
        {
            // Offline: the copy downloaded before
            ok = true;
        }
        if (ok)
        {
            onDone?.Invoke();
        }
        else
        {
            Debug.LogWarning("The model " + id + " can't be downloaded");
            AbstractView.AbstractInstance?.HideLoadingScreen();
            AbstractView.AbstractInstance?.ShowErrorMessage("INTERNALM3PSYSAZA_LoadingFailedMissingFile");
        }
    }

    // Global pages: the current player's texts and model (or those of the current manual's players, or of all the user's players) stored for the preview
    // and the step editor; the server is asked even in the fake offline mode when force is set.
    public void CheckUpdateGlobalMode(Callback onDone, bool force)
    {
        StartCoroutine(CheckUpdateGlobalModeCoroutine(onDone, force));
    }

    private IEnumerator CheckUpdateGlobalModeCoroutine(Callback onDone, bool force)
    {
        GlobalModelManager model = GlobalModelManager.Instance;
        List<ModelBackEndPlayer> players = new List<ModelBackEndPlayer>();
        // No user players gives an empty list, so the manual and default cases below add nothing.
        List<ModelBackEndPlayer> userPlayers = model.CurrentUserPlayers != null && model.CurrentUserPlayers.players != null ? model.CurrentUserPlayers.players : new List<ModelBackEndPlayer>();
        if (model.CurrentPlayer != null)
        {
            players.Add(model.CurrentPlayer);
            ModelBackEndPlayer associated = model.CurrentProjectAssociatedModel;
            if (associated != null && associated != model.CurrentPlayer)
            {
                players.Add(associated);
            }
        }
        else if (model.CurrentManuel != null)
        {
            List<ModelBackEndManuelSequenceContainer> containers = model.CurrentManuel.sequencesContainer ?? new List<ModelBackEndManuelSequenceContainer>();
            // Keeps the user's players that own at least one of the manual's sequences, matching
            // the container's sequence_id with the sequence id as text. Example: container "7" and
            // a player with sequence id 7 gives a match.
            players.AddRange(userPlayers.Where(p => p.sequences != null && p.sequences.Exists(s => containers.Exists(c => c.sequence_id == s.id.ToString()))));
        }
        else
        {
            players.AddRange(userPlayers);
        }
        if (players.Count > 0)
        {
            // The first entry is the current player when there is one.
            _playerId = players[0].id.ToString();
        }

        if (force || !_fakeOfflineInternet)
        {
            // The texts (LangManager reads the preview's from the project's folder) are taken each time: they change with every edit
            if (model.CurrentManuel != null)
            {
                string manualId = model.CurrentManuel.id.ToString();
                // The result is ignored here, and a failed text download leaves the files stored
                // before.
                yield return DownloadTexts(manualId, false, manualId, r => { });
            }
            foreach (ModelBackEndPlayer player in players)
            {
                yield return DownloadTexts(player.id.ToString(), true, player.id.ToString(), r => { });
                if (!string.IsNullOrEmpty(player.documentId))
                {
                    // A failed model download is only logged, and onDone below runs in every case.
                    yield return DownloadModel(player.documentId, new List<string>() { player.id.ToString() }, r => { if (!r) Debug.LogWarning("Model of the player " + player.id + " not downloaded"); }, null);
                }
            }
        }
        onDone?.Invoke();
    }

    private static string ModelsFolder(string folder)
    {
        return Path.Combine(Root, folder, "Models3D");
    }

    // The folder holds the model of this document (of any document when documentId is null).
    private static bool HasModel(string folder, string documentId)
    {
        if (string.IsNullOrEmpty(folder))
        {
            return false;
        }
        string models = ModelsFolder(folder);
        // A model counts as present with Assembly.zip and at least one more zip. The existence
        // check runs first, so GetFiles is reached only when the folder exists. Example:
        // Assembly.zip, Pump_sd.zip and Document.txt with "D9" give true for "D9" or null and
        // false for "D8".
        if (!File.Exists(Path.Combine(models, "Assembly.zip")) || Directory.GetFiles(models, "*.zip").Length < 2)
        {
            return false;
        }
        string stored = Path.Combine(models, DOCUMENTFILE);
        return documentId == null || (File.Exists(stored) && File.ReadAllText(stored).Trim() == documentId);
    }

    private IEnumerator GetDocumentInfo(string documentId, Callback<GltfCommunicator.DocumentInfo> result)
    {
        bool done = false;
        GltfCommunicator.DocumentInfo info = null;
        if (string.IsNullOrEmpty(documentId))
        {
            result(null);
            yield break;
        }
        // Yields one frame at a time until the communicator's callback has run, then passes its
        // info, which may be null.
        Documents.GetInfosForDocumentId(documentId, i => { info = i; done = true; });
        while (!done)
        {
            yield return null;
        }
        result(info);
    }

    // The zips of every definition of the document and its Assembly.zip into <folder>/Models3D for each folder (skipped when they are there already);
    // the materials named in the assembly are fetched for the offline use.
    private IEnumerator DownloadModel(string documentId, List<string> folders, Callback<bool> result, Callback<GltfCommunicator.DocumentInfo> onInfo)
    {
        // Nothing is requested when every folder already holds this document.
        if (folders.All(f => HasModel(f, documentId)))
        {
            result(true);
            yield break;
        }
        GltfCommunicator.DocumentInfo info = null;
        yield return GetDocumentInfo(documentId, i => info = i);
        onInfo?.Invoke(info);
        // The document must be converted ("done") and offer at least one definition. Otherwise the
        // folders keep their files.
        if (info == null || info.status != "done" || !(info.sdFile || info.mdFile || info.hdFile))
        {
            result(false);
            yield break;
        }

        List<KeyValuePair<ModelVersion, byte[]>> zips = new List<KeyValuePair<ModelVersion, byte[]>>();
        bool finished = false;
        bool ok = false;
        // The zips are gathered in memory through the first callback. The two last callbacks end
        // the wait with success or failure.
        Documents.DownloadZippedModelsAndAssemblyXmlToStoreIt(documentId, info.sdFile, info.mdFile, info.hdFile,
            (byte[] zip, ModelVersion version) => zips.Add(new KeyValuePair<ModelVersion, byte[]>(version, zip)),
            () => { ok = true; finished = true; },
            () => { finished = true; });
        while (!finished)
        {
            yield return null;
        }
        string xml = ok ? Documents.GetAssemblyXml() : null;
        if (string.IsNullOrEmpty(xml))
        {
            // The communicator's state is cleared on failure as on success.
            Documents.Clear();
            result(false);
            yield break;
        }

        // Files are named after the document name, or its id when the name is empty, plus the
        // version's name lowercased, as "<name>_<version>.zip".
        string name = string.IsNullOrEmpty(info.name) ? documentId : info.name;
        byte[] assemblyZip = ZipText("Assembly.xml", xml);
        foreach (string folder in folders)
        {
            string models = ModelsFolder(folder);
            if (Directory.Exists(models))
            {
                // The folder is emptied first so that zips of an older document or definition
                // cannot remain, which HasModel's zip count would otherwise see.
                Directory.Delete(models, true);
            }
            Directory.CreateDirectory(models);
            foreach (KeyValuePair<ModelVersion, byte[]> zip in zips)
            {
                File.WriteAllBytes(Path.Combine(models, name + "_" + zip.Key.ToString().ToLowerInvariant() + ".zip"), zip.Value);
            }
            File.WriteAllBytes(Path.Combine(models, "Assembly.zip"), assemblyZip);
            // Written into each folder after its zips.
            File.WriteAllText(Path.Combine(models, DOCUMENTFILE), documentId);
        }

        // A failure to fetch materials is only logged, and the model still counts as downloaded.
        try
        {
            GltfAssemblyXmlLoader loader = new GltfAssemblyXmlLoader();
            loader.LoadXml(xml);
            loader.DownloadMatFromComponents();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Materials of the document " + documentId + " not fetched: " + e.Message);
        }
        Documents.CleanAssemblyXml();
        Documents.Clear();
        result(true);
    }

    private static byte[] ZipText(string entryName, string text)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            // leaveOpen keeps the memory stream usable after the archive is disposed. Disposing
            // the archive writes the zip's directory, so ToArray comes after that block.
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                // No byte order mark is written into Assembly.xml.
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open(), new UTF8Encoding(false)))
                {
                    writer.Write(text);
                }
            }
            return ms.ToArray();
        }
    }

    // The material textures and skyboxes that an old scene (before v1.4) names, into the textures cache (Textures/MaterialTextures, Textures/CubeMaps).
    public static IEnumerator DownloadPackagesTexturesAndSkyboxCoroutine(ModelScene modelScene)
    {
        // A scene without a default state or 3D model has nothing to fetch.
        if (modelScene == null || modelScene.m_defaultStateModel == null || modelScene.m_defaultStateModel.m_scene3DModel == null)
        {
            yield break;
        }
        ResourcesManager manager = ResourcesManager.Instance;
        string cache = Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/";
        Dictionary<string, string> texturePaths = null;
        List<string> textures = new List<string>();
        foreach (ModelScene3DAnimation anim in modelScene.m_defaultStateModel.m_scene3DModel.m_animations)
        {
            ModelScene3DMaterialAnimation materialAnim = anim as ModelScene3DMaterialAnimation;
            if (materialAnim == null || materialAnim.m_material == null)
            {
                continue;
            }
            ModelEditorMaterial mat = materialAnim.m_material;
            foreach (string texture in new string[] { mat.m_albedoTextureName, mat.m_EmissionTextureName, mat.m_HeightTextureName, mat.m_metallicTextureName, mat.m_OcclusionTextureName, mat.m_NormalTextureName })
            {
                if (string.IsNullOrEmpty(texture))
                {
                    continue;
                }
                // The texture CSV is read once, and only if a texture name appears.
                if (texturePaths == null)
                {
                    texturePaths = OldAnimationSystemConverter.LoadAndParseCsv();
                }
                // Each name is mapped to its path in the CSV and kept once.
                string path = OldAnimationSystemConverter.GetFamilyMaterialFromCSV(texture, texturePaths);
                if (!textures.Contains(path))
                {
                    textures.Add(path);
                }
            }
        }
        foreach (string texture in textures)
        {
            // Textures already in the cache are not downloaded again.
            if (!File.Exists(cache + "MaterialTextures/" + texture))
            {
                yield return manager.StartCoroutine(manager.DownloadCubeMapAndSave(texture, "MaterialTextures", null));
            }
        }

        // Skyboxes are collected from the default state and every POI, once each.
        List<ModelScenePOI> pois = new List<ModelScenePOI>() { modelScene.m_defaultStateModel };
        if (modelScene.m_poisModel != null)
        {
            pois.AddRange(modelScene.m_poisModel);
        }
        List<string> skyboxes = new List<string>();
        foreach (ModelScenePOI poi in pois)
        {
            if (poi != null && poi.m_sceneCameraModel != null && poi.m_sceneCameraModel.m_background != null)
            {
                string skybox = poi.m_sceneCameraModel.m_background.m_skybox;
                if (!string.IsNullOrEmpty(skybox) && !skyboxes.Contains(skybox))
                {
                    skyboxes.Add(skybox);
                }
            }
        }
        foreach (string skybox in skyboxes)
        {
            if (!File.Exists(cache + "CubeMaps/" + skybox))
            {
                yield return manager.StartCoroutine(manager.DownloadCubeMapAndSave(skybox, "CubeMaps", null));
            }
        }
    }
    #endregion

    #region requests and files
    // A BackendCommunicator GET: its first answer (it may answer twice when it retries); null when there is none or it is empty.
    private static IEnumerator GetText(Action<Callback<string>> request, Callback<string> result)
    {
        bool done = false;
        string text = null;
        // The done flag keeps the first answer. A later one from a retry arrives after done is set
        // and is ignored.
        request(t =>
        {
            if (!done)
            {
                text = t;
                done = true;
            }
        });
        while (!done)
        {
            yield return null;
        }
        // An empty answer is passed on as null, so callers test with IsNullOrEmpty or
        // ParseProject's "{" check.
        result(string.IsNullOrEmpty(text) ? null : text);
    }

    private static IEnumerator DownloadMedia(string storageId, string relativePath)
    {
        bool done = false;
        // done is set whether or not data arrived, so the coroutine ends on a failed request.
        // Empty data writes no file and leaves any older one.
        Backend.GetMediaDatalById(storageId, data =>
        {
            if (data != null && data.Length > 0)
            {
                WriteBytes(relativePath, data);
            }
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }

    private static IEnumerator DownloadUrl(string url, string relativePath)
    {
        bool done = false;
        // An empty address ends at once without a request or a file.
        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }
        Backend.GetBytes(url, data =>
        {
            if (data != null && data.Length > 0)
            {
                WriteBytes(relativePath, data);
            }
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }

    private static void WriteText(string relativePath, string text)
    {
        // Paths are relative to Root. The folder is created first, and an existing file is
        // overwritten.
        string path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    private static void WriteBytes(string relativePath, byte[] data)
    {
        string path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }
    #endregion
}
