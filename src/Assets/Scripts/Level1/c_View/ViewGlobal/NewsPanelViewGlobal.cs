/*
 * Side panel that lists news entries and shows a first-steps link whose title and image depend on
 * the user mode. Start picks the localization key and sprite for Generate3D, GenerateVR or any
 * other mode, and every mode uses the same documentation URL. SetNews fills the list from a
 * NewsList.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NewsPanelViewGlobal : MonoBehaviour {

    [SerializeField] private Transform _newsContainer;
    [SerializeField] private GameObject _newsPrefab;
    [SerializeField] private Image _imageFirstStep;
    [SerializeField] private Sprite _spriteM3P;
    [SerializeField] private Sprite _spriteM3V;
    [SerializeField] private Sprite _spriteMVV;
    [SerializeField] private LanguageText _title;

    private string _urlFirstStep;

    #region set
    public void SetNews(NewsList newsList) {
        // Rows are built only while the container is empty, so later calls with new data are
        // ignored rather than added.
        if (_newsContainer.childCount == 0) {
            if (newsList != null && newsList.news != null && newsList.news.Count > 0) {
                foreach (var news in newsList.news) {
                    var newsPrefabInstance = Instantiate(_newsPrefab, _newsContainer).GetComponent<NewsViewGlobal>();
                    newsPrefabInstance.SetNews(news, false, true);

                }
            }
        }
    }

    public void OnClickOnOpenOnlineDoc() {
        My3DplayerManager.Instance.SendStatistic("Open help");
        // The URL is set in Init, which runs from Start, so it is null if this is clicked earlier.
        Utils.OpenURLInNewTab(_urlFirstStep);
    }
    #endregion set

    #region unit
    // Start is called before the first frame update
    void Start() {
        Init();
    }

    void Init() {
        string title;
        // Each branch sets the title key and the sprite; the URL is the same in all three.
        if (AbstractControler.Mode == UserMode.Generate3D) {
            title = "INTERNALM3PSYSAZA_OpenOnlineDocumentationMy3dViewer";
            _urlFirstStep = My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot;
            _imageFirstStep.sprite = _spriteM3V;
        } else if (AbstractControler.Mode == UserMode.GenerateVR) {
            title = "INTERNALM3PSYSAZA_OpenOnlineDocumentationMyVRviewer";
            _urlFirstStep = My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot;
            _imageFirstStep.sprite = _spriteMVV;
        } else {
            title = "INTERNALM3PSYSAZA_OpenOnlineDocumentation";
            _urlFirstStep = My3DplayerManager.Instance.my3DplayerDocumentationFirstFoot;
            _imageFirstStep.sprite = _spriteM3P;
        }
        _title.ChangeLanguageText(title);
    }
    #endregion unit
}
