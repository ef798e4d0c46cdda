using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class NewAssemblyPageViewGeneratePremium : MonoBehaviour
{
    [SerializeField]
    private GameObject _welcomePageWallpaperGO;

    [SerializeField]
    private List<GameObject> _fremmiumContent = new List<GameObject>();
    [SerializeField]
    private List<GameObject> _premiumContent = new List<GameObject>();

    [SerializeField]
    private UpdateMediaPositionAndSize _updateMediaPositionAndSize;
    [SerializeField]
    private LayoutElement _mediaLayoutElement;

    private float _defaultLayoutMinHeight = 302;
    private float _defaultLayoutMaxHeight = 302;

    private ModelBackEndAttachments _convertorModelBackEndAttachments;

    private float _currentLayoutMinHeight;
    private float _currentLayoutMaxHeight;

    private void Awake()
    {
        // Runs in Awake, so the wallpaper request starts before Start. _welcomePageWallpaperGO
        // needs a RawImage for the callback.
        ResourcesManager.backendCommunicator.GetTexture2DByURL(EditorConfigConst.M3PURLDL + My3DplayerManager.Instance.my3DplayerBackgroundImage, _welcomePageWallpaperGO, SetImageToTexture2D);
    }

    /// <summary>
    /// Unity's start callback
    /// Check if the premium features have to be displayed or not
    /// Ask for a new media to convert
    /// </summary>
    private void Start()
    {
        CheckDisplayFreemiumContent();
        // Premium users get 302 for both minHeight and preferredHeight; other users get 50 for
        // both.
        ApplyLayoutMediaValue(GlobalModelManager.Instance.IsPremiumUser ? _defaultLayoutMinHeight : 50, GlobalModelManager.Instance.IsPremiumUser ? _defaultLayoutMinHeight : 50);

        // Asks for a new media with the Conv3D filter; the reply is kept through
        // ModelBackEndAttachmentsGet.
        ExternDialControler.Instance.AskForAddNewMedia(Utils.BrowserFilterType.Conv3D, ModelBackEndAttachmentsGet);
        _updateMediaPositionAndSize.SetUpdate(UpdateMediaPositionAndSizeCallback);
    }

    private void SetImageToTexture2D(GameObject imageGO, Texture2D texture)
    {
        imageGO.GetComponent<RawImage>().texture = texture;
    }

    private void UpdateMediaPositionAndSizeCallback(string json)
    {
        ExternDialControler.Instance.UpdateMediaPositionAndSize(json);
    }

    /// <summary>
    /// Callback to manage when the modelConvertor button is saved in the gallery and received a ModelAttachments
    /// </summary>
    /// <param name="modelBackEndAttachments"></param>
    private void ModelBackEndAttachmentsGet(ModelBackEndAttachments modelBackEndAttachments)
    {
        _convertorModelBackEndAttachments = modelBackEndAttachments;
    }

    /// <summary>
    /// Local method to Apply different value of layout element
    /// </summary>
    /// <param name="minHeight"></param>
    /// <param name="maxHeight"></param>
    private void ApplyLayoutMediaValue(float minHeight, float maxHeight)
    {
        _mediaLayoutElement.minHeight = minHeight;
        // LayoutElement has no maximum height, so maxHeight is applied as preferredHeight.
        _mediaLayoutElement.preferredHeight = maxHeight;
    }

    /// <summary>
    /// Callback to active or desactive the gameobject linked to the premium features
    /// </summary>
    private void CheckDisplayFreemiumContent()
    {
        // The two lists are mutually exclusive: one is shown and the other hidden, depending on
        // the premium status.
        if (GlobalModelManager.Instance.IsPremiumUser)
        {
            foreach (GameObject element in _fremmiumContent)
            {
                element.SetActive(false);
            }
            foreach (GameObject element in _premiumContent)
            {
                element.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject element in _fremmiumContent)
            {
                element.SetActive(true);
            }
            foreach (GameObject element in _premiumContent)
            {
                element.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Callback to display a popup informing about how to acces a sample player
    /// </summary>
    public void OnClickAddExamplePlayer()
    {
        // The pending media is removed before the sample player popup opens.
        ExternDialControler.Instance.AskForRemoveMedia();
        ControlerGlobal.Instance.DisplayPopUpSamplePlayer(true, transform);
    }
}
