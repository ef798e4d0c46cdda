/*
 * Drives the viewer-generation screen: the product carousel, the mail form, and creation and
 * publication of a player. Form data lives in ModelGenerate.Instance.CurrentGenerateInformation, a
 * struct that callers read as a copy, change and write back. The web page's
 * "_M3P_TFT_INFO_UPLOAD_" message reaches OnReceiveId. It stores the model id and a cleaned
 * assembly name, saves them as new player info and tells the view the model is converted.
 * CreateAndPublishPlayer refuses to run until that has happened. It then creates the player, waits
 * for a current project, publishes it if needed, and finally shows the publication page. Mode
 * decides which product is hidden and which mail kind is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;


public class ControllerGenerate : AbstractControler {
    /// <summary>
    /// Cached by Instance from the object named "ControllerGenerate"; the error log is reached when
    /// that object exists but lacks this component.
    /// </summary>
    private static ControllerGenerate _instance;

    private ModelGenerate _modelGenerate;
    private ViewGenerate _viewGenerate;

    /// <summary>
    /// These three are set only by OnReceiveId; CreateAndPublishPlayer does nothing while the id or
    /// the name is still null.
    /// </summary>
    private string _modelId;
    private string _modelAssemblyName;
    private string _modelAssemblyNameWithExtension;
    
    private ModelBackEndAttachments _convertorModelBackEndAttachments;

    #region GET_SET
    public static ControllerGenerate Instance {
        get {
            if (_instance == null) {
                _instance = GameObject.Find("ControllerGenerate").GetComponent<ControllerGenerate>();
            }

            if (_instance == null) {
                Debug.LogError("Controller Generate try to get");
            }

            return _instance;
        }
    }

    protected override AbstractModel AbstractModel {
        get { return _modelGenerate; }
    }

    public UserMode GetUserMode {
        get { return Mode; }
    }
    #endregion

    protected override void Awake() {
        base.Awake();

        // Touching Instance creates the ModelGenerate object on first use; Init then resets the
        // form data to an empty struct.
        ModelGenerate.Instance.Init();
    }

    private void Start() {
        
    }

    // The web page tells of the uploaded model ("id|name", ExternDialControler.SetGlobalDataKitInfoUploaded).
    protected override void InitEvents() {
        base.InitEvents();
        Messenger.AddListener<string, string>("_M3P_TFT_INFO_UPLOAD_", OnReceiveId);
    }

    protected override void DestroyEvents() {
        base.DestroyEvents();
        // Removes the same listener InitEvents added, so upload messages stop reaching this
        // controller once its events are torn down.
        Messenger.RemoveListener<string, string>("_M3P_TFT_INFO_UPLOAD_", OnReceiveId);
    }

    public void GetAndDisplayProducts() {
        // Products are cached on GlobalModelManager: the first call fetches them and displays them
        // in the callback, later calls reuse the cached list.
        if (GlobalModelManager.Instance.Products == null) {
            GlobalModelManager.Instance.GetProducts(ReceiveAndDisplayProducts);
            return;
        }

        ReceiveAndDisplayProducts(GlobalModelManager.Instance.Products);
    }

    private void ReceiveAndDisplayProducts(ProductsList productsList) {
        // A null or empty list leaves the view unchanged.
        if (productsList == null || productsList.products.Count <= 0) return;

        // Removes the product for the viewer the current mode is already generating; break stops
        // after one removal. When the list came from the cache, that same cached list is modified.
        for (int i = 0; i < productsList.products.Count; i++) {
            if (productsList.products[i].title == "my3Dviewer" && Mode == UserMode.Generate3D) {
                productsList.products.RemoveAt(i);
                break;
            }

            if (productsList.products[i].title == "myVRviewer" && Mode == UserMode.GenerateVR) {
                productsList.products.RemoveAt(i);
                break;
            }
        }
        
        ViewGenerate.Instance.mainPrefabViewGenerate.UpdateProducts(productsList);
    }

    public int GetCurrentLanguageIndex() {
        return InternalLangManager.Instance.GetCurrentLanguageIndex();
    }

    public void OpenURL(string url) {
        Utils.OpenURLInNewTab(url);
    }

    public void SendMailGenerateViewer(ModelGenerate.GenerateInformation generateInformation) {
        ModelBackEndMailV2 playerMailInformation = new ModelBackEndMailV2();

        playerMailInformation.language = InternalLangManager.Instance.GetCurrentLanguageName();
        playerMailInformation.title = generateInformation.Title;
        playerMailInformation.text = generateInformation.Message;
        playerMailInformation.pubCode = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
        playerMailInformation.pubUrl = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode;
        // The sender is appended so they also receive the mail; recipients "a@x,b@x" and sender
        // "c@x" give "a@x,b@x,c@x".
        playerMailInformation.recipients = generateInformation.Recipients + "," + generateInformation.Sender;

        if (Mode == UserMode.Generate3D) {
            // The second argument selects the mail kind by mode: "VIEWER" for 3D, "VR" for VR.
            ResourcesManager.backendCommunicator.SendPublicationMailV2(playerMailInformation, "VIEWER");
        } else if (Mode == UserMode.GenerateVR) {
            ResourcesManager.backendCommunicator.SendPublicationMailV2(playerMailInformation, "VR");
        } else {
            Debug.LogError("Cannot send the mail because the user mode is not Generate 3D or Generate VR");
        }
    }

    public void SetGenerateInformation(ModelGenerate.GenerateInformation generateInformation) {
        ModelGenerate.Instance.CurrentGenerateInformation = generateInformation;
    }

    public ModelGenerate.GenerateInformation GetGenerateInformation() {
        return ModelGenerate.Instance.CurrentGenerateInformation;
    }

    public void OnClickDownload(UtilsVariables.DownloadVersion downloadVersion) {
        Utils.OpenDownloadLinkForVersion(downloadVersion);
    }

    private void OpenUrl(string url) {
        Application.OpenURL(url);
    }

    private void OnReceiveId(string modelId, string modelAssemblyName) {
        _modelId = modelId;
        _modelAssemblyName = modelAssemblyName;
        // The name with its extension is kept; the stored name drops the extension and every dot,
        // so "My.Part.v2.step" becomes "My.Part.v2" and then "MyPartv2".
        _modelAssemblyNameWithExtension = modelAssemblyName;
        _modelAssemblyName = Path.GetFileNameWithoutExtension(_modelAssemblyName);
        _modelAssemblyName = _modelAssemblyName.Replace(".", "");

        My3DplayerManager.Instance.SaveNewPlayerInfo(_modelAssemblyName, _modelId);
        
        GlobalModelManager.Instance.SetSequenceId(string.Empty);

        // GenerateInformation is a struct, so SetAssemblyName changes only this local copy until
        // SetGenerateInformation writes it back.
        ModelGenerate.GenerateInformation generateInformation = GetGenerateInformation();
        generateInformation.SetAssemblyName(_modelAssemblyName);
        SetGenerateInformation(generateInformation);

        ViewGenerate.Instance.mainPrefabViewGenerate.ModelIsConverted();
    }

    public void CreateAndPublishPlayer() {
        if (_modelAssemblyName == null || _modelId == null) {
            Debug.LogError("The player cannot be created and published");
            return;
        }

        if (Mode == UserMode.GenerateVR || Mode == UserMode.Generate3D) {
            My3DplayerManager.Instance.CreateNewPlayerWithSavedPlayerInfo();
            // The coroutine runs on this component, so it stops if this object is deactivated or
            // destroyed before CurrentProject appears.
            StartCoroutine(CheckDataCurrentProjectSet());
        }
    }

    private System.Collections.IEnumerator CheckDataCurrentProjectSet() {
        // Polls once per frame until a current project exists, with no time limit.
        while (GlobalModelManager.Instance.CurrentProject == null) {
            yield return null;
        }

        OpenPublicationPageForCurrentProject();
    }

    private void OpenPublicationPageForCurrentProject() {
        // Both branches end in OnCreationAndPublicationFinished: after the publish callback when
        // unpublished, or at once when already published.
        if (!GlobalModelManager.Instance.CurrentProject.published) {
            Debug.Log("This debug is the check for see if we still force the publication");
            PublicateCurrentPlayer();
        } else {
            OnCreationAndPublicationFinished();
        }
    }

    private void PublicateCurrentPlayer() {
        GlobalModelManager.Instance.PublicateCurrentProject(OnCreationAndPublicationFinished);
    }

    private void OnCreationAndPublicationFinished() {
        ViewGenerate.Instance.mainPrefabViewGenerate.SetPublicationPageAfterCreatingAndPublishingPlayer();
    }

    public void ReloadCurrentScene() {
        // Reloading the active scene rebuilds every object in it, so this scene's form and
        // carousel state start over.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void SwitchSceneMode() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void ModelBackEndAttachmentsGet(ModelBackEndAttachments modelBackEndAttachments) {
        _convertorModelBackEndAttachments = modelBackEndAttachments;
    }
}
