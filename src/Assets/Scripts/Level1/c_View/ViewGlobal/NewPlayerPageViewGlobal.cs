/*
 * Page that creates a player from a 3D model file, or replaces the model of an existing player,
 * and shows conversion progress and missing files. Each enable resets it to the file-choice step
 * with a default numbered name. Picking a file starts creation or update and switches to the
 * loading step. While the missing-files step is shown, the next picked file goes to the GLTF
 * communicator as the missing part instead. Progress, the current file and the missing list are
 * set through the public update methods.
 */
using System.IO;
using Crosstales.FB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewPlayerPageViewGlobal : AbstractPageViewGlobal {
    [SerializeField] private GameObject _assemblyPage;
    [SerializeField] private GameObject _loadingAndMissingPartContainer;
    [SerializeField] private GameObject _loadingPage;
    [SerializeField] private GameObject _missingPartPage;
    [SerializeField] private Toggle _ImportSOLIDWORKSAttributs;
    [SerializeField] public TMP_InputField _playerNameInputField;
    [SerializeField] private TextMeshProUGUI _playerLoadingName;
    [SerializeField] private Image _loadingBar;
    [SerializeField] private TextMeshProUGUI _currrentFileLoading;
    [SerializeField] private TextMeshProUGUI _infoMissingPartText;
    [SerializeField] private TextMeshProUGUI _missingPartText;
    [SerializeField] private RectTransform _missingPartRect;
    [SerializeField] private TextMeshProUGUI _moreInfoText;
    [ConditionalHide("_isGenerate3DPremiumEditor", true)]
    [SerializeField] private GameObject _contentUploadModelOnUnity;

    private string _pathAssembly = "";
    private bool _isUpdateOnly = false;
    [SerializeField] private bool _isGenerate3DPremiumEditor;

    #region unity
    private void OnEnable() {
        _isUpdateOnly = false;
        _playerNameInputField.interactable = true;
        _pathAssembly = "";
        _loadingBar.fillAmount = 0;
        _assemblyPage.SetActive(true);
        _loadingAndMissingPartContainer.SetActive(false);
        _missingPartPage.SetActive(false);
        // The default name is the localized Player word, " #" and the user's player count plus
        // one; with 4 players it ends in "#5".
        _playerNameInputField.SetTextWithoutNotify(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Player") + " #" + (GlobalModelManager.Instance.CurrentUserPlayers.players.Count + 1));
        //my3Dplayer
        _moreInfoText.SetText(Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MoreInfoHere"), My3DplayerManager.Instance.my3DplayerDocumentation, "", "#0645AD"));
        _contentUploadModelOnUnity.SetActive(false);
    }

    private void OnDisable() {
        // Leaving the page stops and deletes any running conversion. The null-conditional skips
        // this when there is no communicator.
        ResourcesManager.GltfCommunicator?.StopAndDeleteCurrentRunningConversion();
    }
    #endregion unity
    #region set
    /// <summary>
    /// Call this after the page is enabled, because OnEnable clears _isUpdateOnly and makes the
    /// name field editable again.
    /// </summary>
    public void SetAsUpdateAssemblyOnly(ModelBackEndPlayer playerToUpdate) {
        _isUpdateOnly = true;
        _playerNameInputField.SetTextWithoutNotify(playerToUpdate.name);
        _playerNameInputField.interactable = false;
    }
    #endregion set

    #region ui
    public void OnModelDownloadButtonClick() {
        ShowOpenFileDialogCoroutine();
    }

    public void ShowOpenFileDialogCoroutine() {
        FileBrowser.OpenFilesAsync((paths) => {callbackWritePaths(paths);}, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, Utils.GetFile3DFiltersFileBrowser());
    }

    private void callbackWritePaths(params string[] paths) {
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
            SetAssemblyPath(paths[0]);
        }
    }

    private void SetAssemblyPath(string assemblyPath) {
        if (!string.IsNullOrEmpty(assemblyPath)) {
            PlayerPrefs.SetString("FileBrowserPath", Path.GetDirectoryName(assemblyPath));
            _pathAssembly = assemblyPath;
            // Creation needs a non-empty name and no missing-files step showing. A name that still
            // starts with the default "Player #" pattern is replaced by the file name, so "Player
            // #5" with engine.step gives "engine". A typed name is kept.
            if (_playerNameInputField.text != "" && !_missingPartPage.activeSelf) {
                var playerName = Path.GetFileNameWithoutExtension(assemblyPath);
                if(!_playerNameInputField.text.StartsWith(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Player") + " #")){
                    playerName = _playerNameInputField.text;
                }
                ShowLoadingPage();
                if (_isUpdateOnly) {
                    ControlerGlobal.Instance.UpdateAssemblyPlayer(assemblyPath);
                } else {
                    ControlerGlobal.Instance.CreateNewPlayer(playerName, assemblyPath, false);
                }
            } else if (_missingPartPage.activeSelf) {
                ResourcesManager.GltfCommunicator.SetMissingFileWithPath(assemblyPath);
            }
        }
    }

    public void OnIgnoreMissingPart() {
        ResourcesManager.GltfCommunicator.IgnoreMissingFileAndForceConvert();
    }

    public void OnSetTitle(string title) {
        // An empty title goes back to the default numbered name and shows an error instead of
        // updating the player name.
        if (title == "") {
            _playerNameInputField.SetTextWithoutNotify(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Player") + " #" + (GlobalModelManager.Instance.CurrentUserPlayers.players.Count + 1));
            ViewGlobal.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_NotEmptyErrorMessage");
        } else {
            ControlerGlobal.Instance.UpdateNewPlayerName(title);
        }
    }

    private void ShowLoadingPage() {
        _loadingAndMissingPartContainer.SetActive(true);
        _loadingPage.SetActive(true);
        _missingPartPage.SetActive(false);
        _assemblyPage.SetActive(false);
        _playerLoadingName.SetText(_playerNameInputField.text);
    }

    public void UpdateLoadingBar(float loadingValue) {
        _loadingBar.fillAmount = loadingValue;
    }
    public void UpdateLoadingCurrentFile(string loadingeCurrentFile) {
        _currrentFileLoading.text = loadingeCurrentFile;
    }

    /// <summary>
    /// Switches between the missing-files and loading steps inside the shared container.
    /// </summary>
    public void ShowHideMissingPart(bool show) {
        if (show) {
            _missingPartPage.SetActive(true);
            _loadingPage.SetActive(false);
        } else {
            _missingPartPage.SetActive(false);
            _loadingPage.SetActive(true);
        }
    }

    /// <summary>
    /// The count uses the full text before any cut; three paths separated by newlines give 3, and a
    /// trailing newline adds one more.
    /// </summary>
    public void SetMissingElements(string missingElement) {
        var listMissingElement = missingElement.Split('\n');
        int length = listMissingElement.Length;
        _infoMissingPartText.text = length.ToString() + " " + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_NewPlayerFileslostmessage");
        // Text longer than 12000 characters is cut to that length and ends with " ...". The line
        // count is then recomputed from the cut text.
        if (missingElement.Length > 12000) {
            missingElement = missingElement.Substring(0, 12000);
            listMissingElement = missingElement.Split('\n');
            length = listMissingElement.Length;
            _missingPartText.text = missingElement.Substring(0, 12000) + " ...";
        } else {
            _missingPartText.text = missingElement;
        }
        // Each line gets 35 units of height, so 10 lines make the list 350 tall.
        _missingPartRect.sizeDelta = new Vector2(_missingPartRect.sizeDelta.x, length * 35);
    }
    #endregion ui
}
