/*
 * Edit page for a manual. It shows the manual's name, description, thumbnail and language, lists
 * the manual's sequences, and lists the current user's players with their sequences so that any of
 * those can be added. Init fills all three parts from backend models. Edits, thumbnail changes,
 * language picks, duplication, deletion and preview are forwarded to ControlerGlobal, using the
 * manual id stored by InitManual. Rows are instantiated from prefabs and tracked in lists, so each
 * rebuild destroys the old rows first. The language dropdown is filled once, on the first enable.
 */
using TMPro;
using UnityEngine;
using Crosstales.FB;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;

public class ManuelSequencesPageViewGlobal : AbstractProjectSequencesPageViewGlobal {
    [SerializeField] private GameObject _sequencesContainer;
    [SerializeField] private ScrollRect _sequencesContainerScrollRect;
    [SerializeField] private GameObject _sequencePrefab;
    [SerializeField] private TMP_InputField _projectName;
    [SerializeField] private TMP_InputField _projectDescription;
    [SerializeField] private Image _projectImage;
    [SerializeField] private GenericListView _languagesList;
    [SerializeField] private Sprite _defaultSpritePlayer;

    [SerializeField] private GameObject _sequencesAddContainer;
    [SerializeField] private GameObject _sequencesAddPrefab;

    /// <summary>
    /// Rows for the manual's sequences and for the add list; each list is destroyed and cleared
    /// before it is rebuilt.
    /// </summary>
    private List<SequenceViewGlobal> _sequences = new List<SequenceViewGlobal>();
    private List<ManuelSequenceAddViewGlobal> _sequencesAdd = new List<ManuelSequenceAddViewGlobal>();
    /// <summary>
    /// Stops InitLanguageList from adding the language buttons a second time when the page is
    /// enabled again.
    /// </summary>
    private bool _languagesListSet = false;
    /// <summary>
    /// Name taken from the last InitManual; it is put back into the field when the user clears the
    /// name.
    /// </summary>
    private string _manualTitleText = "";
    /// <summary>
    /// Stays null until InitManual receives a non-null manual, and preview, copy and delete pass it
    /// as is.
    /// </summary>
    private string _id;

    private void OnEnable() {
        InitLanguageList();
    }

    /// <summary>
    /// Resets the header so the next manual opened does not briefly show the previous one's text or
    /// picture.
    /// </summary>
    private void OnDisable() {
        _projectName.text = "";
        _projectDescription.text = "";
        _projectImage.sprite = _defaultSpritePlayer;
    }

    #region set
    /// <summary>
    /// The parameter named player is the manual. A null manual leaves the header untouched and the
    /// sequence list empty, while the add list is still rebuilt.
    /// </summary>
    public void Init(ModelBackEndManuel player, System.Collections.Generic.List<ModelBackEndPlayer> players) {
        InitManual(player);
        CreateSequences(player);
        CreateAddSequences(players);
    }

    private void InitManual(ModelBackEndManuel manual) {
        if (manual != null) {
            //set thumbnail manual
            if (manual.thumbnail != null && manual.thumbnail.storageId != null && manual.thumbnail.storageId != string.Empty) {
                var attachmentId = manual.thumbnail.storageId.ToString();
                GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId, (t) => { SetImageWithTexture(t); }, false);
            }
            _manualTitleText = manual.name;
            _projectName.text = manual.name;
            _projectDescription.text = manual.description;
            _id = manual.id.ToString();
            // The key is the prefix plus the manual's language name; for example, a language "en"
            // gives INTERNALM3PSYSAZA_Languageen.
            _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + manual.language);
        }
    }

    private void SetImageWithTexture(Texture2D texture) {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _projectImage);
    }

    #endregion set

    #region fill

    #region Language
    /// <summary>
    /// The title starts at the application's current language. InitManual replaces it with the
    /// manual's language when it runs.
    /// </summary>
    private void InitLanguageList() {
        if (!_languagesListSet) {
            var languages = InternalLangManager.Instance.GetLangNames();

            _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + InternalLangManager.Instance.GetCurrentLanguageName());
            int i = 0;
            foreach (var lang in languages) {
                // The counter is copied into a fresh variable so each closure keeps its own index.
                // If the shared i were captured instead, every button would see the final count.
                var indexLang = i;
                _languagesList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_Language" + lang, () => { OnClickOnLanguage(indexLang); });
                i++;
            }
            _languagesListSet = true;
        }
    }

    /// <summary>
    /// Turns the button index back into a language name, shows it as the title and asks the
    /// controller to store it on the project.
    /// </summary>
    public void OnClickOnLanguage(int indexLanguage) {
        var nameLan = InternalLangManager.Instance.GetLangNameByIndex(indexLanguage);
        _languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + nameLan);
        ControlerGlobal.Instance.UpdateLanguageCurrentProject(nameLan);
    }
    #endregion Language

    #region thumbnail

    public void OnThumbnailButtonClick() {
        ShowOpenFileDialogCoroutine();
    }

    /// <summary>
    /// Handles upload progress. A value of -1 logs an error and shows a popup, 0 clears the image,
    /// and 100 with a storage id replaces the project thumbnail. Any other value is ignored.
    /// </summary>
    private void ThumbnailManualAttachmentsReceived(ModelBackEndAttachments thumbnail) {
        if (thumbnail.progress == -1) {
            Debug.LogError("Error when uploading file " + thumbnail.name);
            ViewEditor.Instance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia", null, "INTERNALM3PSYSAZA_Close");
        } else if (thumbnail.progress == 0) {
            _projectImage.sprite = null;
        } else if (thumbnail.progress == 100 && !string.IsNullOrEmpty(thumbnail.storageId)) {
            ControlerGlobal.Instance.ReplaceThumbnailCurrentProject(thumbnail);
        }
    }

    public void ShowOpenFileDialogCoroutine() {
        FileBrowser.OpenFilesAsync((paths) => {
            callbackWritePaths(paths);
        }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, Utils.GetImageFiltersFileBrowser());
    }
    private void callbackWritePaths(params string[] paths) {
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
            SetImagePath(paths[0]);
        }
    }

    private void SetImagePath(string imagePath) {
        if (!string.IsNullOrEmpty(imagePath)) {
            // Stores the image's folder under the FileBrowserPath preference before the controller
            // updates the thumbnail from the file.
            PlayerPrefs.SetString("FileBrowserPath", Path.GetDirectoryName(imagePath));
            ControlerGlobal.Instance.UpdateThumbnailCurrentProject(imagePath);
        }
    }
    #endregion thumbnail

    #endregion fill

    #region UI

    #region header
    //update header part
    public void OnManualNameEndEdit(string manual) {
        // An empty name is rejected: the field goes back to the name from the last Init and an
        // error shows. Names accepted here do not update _manualTitleText, so a later revert still
        // uses the Init name.
        if (manual != "") {
            ControlerGlobal.Instance.UpdateTitleCurrentProject(manual);
        } else {
            _projectName.Set(_manualTitleText);
            ViewGlobal.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_NotEmptyErrorMessage");
        }
    }
    public void OnManualDescriptionEndEdit(string playerDescription) {
        ControlerGlobal.Instance.UpdateDescriptionCurrentProject(playerDescription);
    }
    public void OnClickOnPreviewManual() {
        ControlerGlobal.Instance.OpenPreviewSceneForManual(_id);
    }
    #endregion header

    #region footer
    public void OnClickOnPublicationManual() {
        ControlerGlobal.Instance.OpenPublicationPageForCurrentProject();
    }

    public void OnClickOnCopyManual() {
        ControlerGlobal.Instance.DuplicateManuel(_id);
    }

    public void OnClickOnDeleteManual() {
        // The delete runs only through OnConfirmDelete, which is passed as the popup's confirm
        // callback.
        ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_ManualDelete", "INTERNALM3PSYSAZA_DeleteManualConfirmation", OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    void OnConfirmDelete() {
        ControlerGlobal.Instance.DeleteManuel(_id);
    }

    public void OnClickBackManualPage() {
        ControlerGlobal.Instance.OpenHomePage();
    }
    #endregion footer
    #endregion UI

    #region sequences

    /// <summary>
    /// Each row is told whether it is first or last. With three containers, index 0 is first and
    /// index 2 is last, and a single container is both.
    /// </summary>
    public void CreateSequences(ModelBackEndManuel player) {
        DestroyExisitingsequences();
        if (player != null && player.sequencesContainer != null && player.sequencesContainer.Count > 0) {
            for (int i = 0; i < player.sequencesContainer.Count; i++) {
                InstantiateSequence(player.sequencesContainer[i], i == 0, i == player.sequencesContainer.Count - 1);
            }
        }
    }

    private void InstantiateSequence(ModelBackEndManuelSequenceContainer SequenceContainerModel, bool isFirstSequence = false, bool isLastSequence = false) {
        var sequence = Instantiate(_sequencePrefab, _sequencesContainer.transform).GetComponent<SequenceViewGlobal>();
        sequence.SetSequenceManual(SequenceContainerModel, isFirstSequence, isLastSequence);
        _sequences.Add(sequence);
    }

    /// <summary>
    /// Destroys each tracked row and then empties the list, so the next build starts from nothing.
    /// </summary>
    public void DestroyExisitingsequences() {
        if (_sequences != null && _sequences.Count > 0) {
            foreach (var c in _sequences) {
                Destroy(c.gameObject);
            }
        }
        _sequences.Clear();
    }
    #endregion sequences

    #region sequences to add
    private void CreateAddSequences(List<ModelBackEndPlayer> players) {
        DestroyExisitingAddSequences();
        if (players != null && players.Count > 0) {
            foreach (var player in players) {
                // Only players owned by the current user that have at least one sequence are
                // listed. Each adds a header row and then one row per sequence; for example, a
                // player with two sequences adds three rows.
                if (player.sequences != null && player.sequences.Count > 0 && player.ownerId == GlobalModelManager.Instance.UserId.ToString()) {
                    InstantiateAddSequence(player.name);
                    foreach (var sequence in player.sequences) {
                        InstantiateAddSequence(sequence.name, sequence.id.ToString());
                    }
                }
            }
        }
    }

    private void InstantiateAddSequence(string name,string id = "-1") {
        var sequence = Instantiate(_sequencesAddPrefab, _sequencesAddContainer.transform).GetComponent<ManuelSequenceAddViewGlobal>();
        sequence.InitAdd(name,id);
        _sequencesAdd.Add(sequence);
    }

    public void DestroyExisitingAddSequences() {
        if (_sequencesAdd != null && _sequencesAdd.Count > 0) {
            foreach (var c in _sequencesAdd) {
                Destroy(c.gameObject);
            }
        }
        _sequencesAdd.Clear();
    }
    #endregion sequences to add

    #region sequences scroll
    /// <summary>
    /// Waits until end of frame so newly added rows are laid out before the view snaps to the
    /// bottom. A vertical normalized position of 0 is the bottom of a ScrollRect.
    /// </summary>
    public void MoveDownScrollBarSequenceContainer() {
        StartCoroutine(MoveDownCoroutine());
    }

    private System.Collections.IEnumerator MoveDownCoroutine() {
        yield return new WaitForEndOfFrame();
        _sequencesContainerScrollRect.verticalNormalizedPosition = 0f;
    }
    #endregion sequences scroll
}
