using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MainPrefabViewGenerate : MonoBehaviour
{
    private int _currentPageElementsDisplayed = 0;

    [SerializeField]
    private GameObject _3DObjectViewerPrefab;

    [SerializeField]
    private GameObject _header;
    [SerializeField]
    private GameObject _welcomePage;
    [SerializeField]
    private GameObject _premiumPage;
    [SerializeField]
    private GameObject _productsMenu;
    [SerializeField]
    private GameObject _3DObject;
    [SerializeField]
    private GameObject _accountSettings;
    [SerializeField]
    private GameObject _publicationPage;

    //background
    [SerializeField]
    private RawImage _backgroundRawImage;

    [SerializeField]
    private CarrouselViewGenerate _carrouselViewGenerate;
    [SerializeField]
    private ProductsMenuView _productsMenuView;
    [SerializeField]
    private FormViewGenerate _formViewGenerate;
    [SerializeField]
    private PublicationPageViewGenerate _publicationPageViewGenerate;
    [SerializeField]
    private UpdateMediaPositionAndSize _updateMediaPositionAndSize;

    private GameObject _3DObjectViewer;
    private ProductsList _productsList;

    public ProductsList GetProductsList
    {
        get { return _productsList; }
    }

    /// <summary>
    /// Unity's start callback
    /// initialize product list with value in the backend,
    /// initialize others components
    /// </summary>
    private void Start()
    {
        // Must run first, so the form holds its share callback before any click can reach it.
        SetAllRequiredCallbacks();
        SetStartPageLayout();
        ControllerGenerate.Instance.GetAndDisplayProducts();
        _updateMediaPositionAndSize.SetUpdate(UpdateMediaPositionAndSizeCallback);
        // Stays null for any other mode. Concatenating null adds nothing, so the request then uses
        // EditorConfigConst.M3PURLDL alone.
        string url = null;
        //We load the background according to the current user mode
        if (ControllerGenerate.Instance.GetUserMode == UserMode.Generate3D)
        {
            url = My3DplayerManager.Instance.my3DviewerBackgroundImage;
        }
        else if (ControllerGenerate.Instance.GetUserMode == UserMode.GenerateVR)
        {
            url = My3DplayerManager.Instance.myVRviewerBackgroundImage;
        }
        ResourcesManager.backendCommunicator.GetTexture2DByURL(EditorConfigConst.M3PURLDL + url, new Callback<Texture2D>(SetImageToTexture2D));
    }

    /// <summary>
    /// Takes the base Texture type. It still fits Callback&lt;Texture2D&gt;, because Texture2D
    /// derives from Texture.
    /// </summary>
    private void SetImageToTexture2D(Texture texture)
    {
        _backgroundRawImage.texture = texture;
    }

    private void UpdateMediaPositionAndSizeCallback(string json)
    {
        ExternDialControler.Instance.UpdateMediaPositionAndSize(json);
    }

    /// <summary>
    /// use for the first opening
    /// </summary>
    private void SetStartPageLayout()
    {
        _header.SetActive(true);
        _publicationPage.SetActive(false);
        _welcomePage.SetActive(true);
        _premiumPage.SetActive(false);
    }

    /// <summary>
    /// Add all the callback action in the required components
    /// like the share/view button in the FormViewGenerate
    /// </summary>
    private void SetAllRequiredCallbacks()
    {
        _formViewGenerate.SetForm(OnClickShareOrViewViewer);
    }

    /// <summary>
    /// Set a list the product in the carrousel
    /// </summary>
    private void SetProductsList()
    {
        _carrouselViewGenerate.SetProducts(GetProductsList);
    }

    /// <summary>
    /// Set the ProductList and request to Display it in the carrousel
    /// </summary>
    /// <param name="productsList">The new list of product</param>
    public void UpdateProducts(ProductsList productsList)
    {
        // Stored before SetProductsList, which reads it through GetProductsList.
        _productsList = productsList;
        SetProductsList();
    }

    public void OnClickDiscoverPremiumOffer()
    {
        _premiumPage.GetComponent<PremiumPageViewGenerate>().OnClickOpenPanel();
    }

    public void OnClickClosePremiumPage()
    {
        _premiumPage.GetComponent<PremiumPageViewGenerate>().OnClickClosePanel();
    }

    public void OnClickAccountSettings()
    {
    }

    public void OnClickShareOrViewViewer()
    {
        ControllerGenerate.Instance.CreateAndPublishPlayer();
    }

    public void ModelIsConverted()
    {
        _formViewGenerate.SetIsConverted();
    }

    /// <summary>
    /// Called after the creation and publishing of a player
    /// </summary>
    public void SetPublicationPageAfterCreatingAndPublishingPlayer()
    {
        // Media updates stop before the page switch. The mail uses the GenerateInformation stored
        // by the form's share or view click.
        _updateMediaPositionAndSize.enabled = false;
        _welcomePage.SetActive(false);
        _publicationPage.SetActive(true);
        ControllerGenerate.Instance.SendMailGenerateViewer(ControllerGenerate.Instance.GetGenerateInformation());
        _publicationPageViewGenerate.SetPublicationPage();
    }
}
