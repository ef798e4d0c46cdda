/*
 * Builds and runs a paged product carousel. SetProducts clears old pages and creates one page and
 * one switcher button per group of _productsPerPage products. It fills each page with product
 * buttons showing the current language's description and requests each logo by URL. While the
 * carousel is enabled, Update advances one page every _carrouselAutoScrollTimer seconds, wrapping
 * to the first; switcher buttons jump straight to a page. SwitchVerticalPage plays slide
 * animations by direction and keeps only the target's button non-interactable. Page children and
 * switcher buttons share indices, so both containers must stay the same length. FooterViewGenerate
 * has empty Start and Update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarrouselViewGenerate : MonoBehaviour {
    [SerializeField]
    private int _productsPerPage = 2;
    
    [SerializeField]
    private float _carrouselAutoScrollTimer = 10f;
    /// <summary>
    /// Seconds since the last page change; reset by OnEnable and by every SwitchVerticalPage call.
    /// </summary>
    private float _currentTimer;
    private bool _isAutoScrollActivated = true;

    private int _currentActivePage;

    private int _languageIndex;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject _carrouselVerticalContent;
    [SerializeField]
    private GameObject _carrouselProductButton;
    [SerializeField]
    private GameObject _carrouselButtonPageSwitcher;

    [Header("Containers ")]
    [SerializeField]
    private Transform _carrouselContent;
    [SerializeField]
    private Transform _switchButtonsContainer;

    private void OnEnable() {
        _isAutoScrollActivated = true;
        _currentTimer = 0;
    }

    private void OnDisable() {
        _isAutoScrollActivated = false;
    }

    private void Update() {
        if (_isAutoScrollActivated) {
            _currentTimer += Time.deltaTime;

            if (_currentTimer >= _carrouselAutoScrollTimer) {
                // Wraps past the last page: with 3 pages and page 2 active, 2 + 1 == 3, so the
                // target is 0. With one page the target equals the current page, and
                // SwitchVerticalPage still resets the timer.
                SwitchVerticalPage(_currentActivePage + 1 == _carrouselContent.childCount ? 0 : _currentActivePage + 1);
            }
        }
    }

    public void SetProducts(ProductsList productsList) {
        ClearProducts();

        if (productsList.products.Count == 0) {
            Debug.LogError("There is no products");
            return;
        }

        _languageIndex = ControllerGenerate.Instance.GetCurrentLanguageIndex();

        // One page per started group: 5 products at 2 per page give 5 / 2f = 2.5, ceiled to 3
        // pages and 3 buttons.
        for (int i = 0; i < Mathf.CeilToInt((productsList.products.Count / (float)_productsPerPage)); i++) {
            Instantiate(_carrouselVerticalContent, _carrouselContent);

            Button tempSwitcherGO = Instantiate(_carrouselButtonPageSwitcher, _switchButtonsContainer).GetComponent<Button>();
            // A per-iteration copy, because a lambda capturing i directly would see the loop
            // variable's final value.
            int tempButtonIndex = i;
            tempSwitcherGO.onClick.AddListener(() => OnClickPageSwitcherButton(tempButtonIndex));

            if (i == 0) {
                tempSwitcherGO.interactable = false;
            }
        }

        for (int i = 0; i < productsList.products.Count; i++) {
            // Integer division already floors, and i == 0 gives 0 either way; with 2 per page,
            // products 0 to 4 land on pages 0, 0, 1, 1, 2.
            GameObject tempProductButton = Instantiate(_carrouselProductButton, _carrouselContent.GetChild(Mathf.FloorToInt(i == 0 ? 0 : (i / _productsPerPage))));
            string tempLink = productsList.products[i].linkDiscoverProduct;
            tempProductButton.GetComponent<Button>().onClick.AddListener(() => OnClickProductButton(tempLink));

            TextMeshProUGUI tempProductDescriptionText = tempProductButton.transform.Find("ProductDescriptionText").GetComponent<TextMeshProUGUI>();

            // Each product's description needs an entry at the current language index.
            tempProductDescriptionText.text = productsList.products[i].description[ControllerGenerate.Instance.GetCurrentLanguageIndex()];

            // The logo arrives later via SetImageToTexture2D, which receives the ProductLogo
            // object to size and fill.
            ResourcesManager.backendCommunicator.GetTexture2DByURL(EditorConfigConst.M3PURLDL + productsList.products[i].logoURL, tempProductButton.transform.Find("ProductLogo").gameObject, SetImageToTexture2D);
        }

        _currentActivePage = 0;
        // Shows only page 0 and disables only its switcher button.
        for (int i = 0; i < _carrouselContent.childCount; i++) {
            _carrouselContent.GetChild(i).gameObject.SetActive(i == _currentActivePage);
            _switchButtonsContainer.GetChild(i).GetComponent<Button>().interactable = i != _currentActivePage;
        }
    }

    private void SetImageToTexture2D(GameObject imageGO, Texture2D texture) {
        // Keeps the current height and sets width from the texture's aspect: a 200x100 texture in
        // a rect 50 high gets width 100.
        imageGO.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width / (float)texture.height * imageGO.GetComponent<RectTransform>().rect.height, imageGO.GetComponent<RectTransform>().rect.height);
        imageGO.GetComponent<RawImage>().texture = texture;
    }

    public void ChangeLanguage(ProductsList productsList) {
        _languageIndex = ControllerGenerate.Instance.GetCurrentLanguageIndex();

        for (int pageIndex = 0; pageIndex < _carrouselContent.childCount; pageIndex++) {
            for (int i = 0; i < _carrouselContent.GetChild(pageIndex).childCount; i++) {
                TextMeshProUGUI tempProductDescriptionText = _carrouselContent.GetChild(pageIndex).GetChild(i).Find("ProductDescriptionText").GetComponent<TextMeshProUGUI>();

                // Maps back to the flat list: with 2 per page, page 1 item 0 is product 2. The
                // list must have the same order and count used in SetProducts.
                tempProductDescriptionText.text = productsList.products[pageIndex * _productsPerPage + i].description[_languageIndex];
            }
        }
    }

    private void ClearProducts() {
        if (_switchButtonsContainer.childCount > 0) {
            // Destroy is deferred to the end of the frame, so indices don't shift during the loop.
            // DetachChildren then empties the container at once, so the childCount and GetChild
            // indices used while building refer only to the new pages.
            for (int i = 0; i < _switchButtonsContainer.childCount; i++) {
                Destroy(_switchButtonsContainer.GetChild(i).gameObject);
            }
            _switchButtonsContainer.DetachChildren();
        }

        if (_carrouselContent.childCount > 0) {
            for (int i = 0; i < _carrouselContent.childCount; i++) {
                Destroy(_carrouselContent.GetChild(i).gameObject);
            }
            _carrouselContent.DetachChildren();
        }
    }

    public void OnClickDiscovermyCADservicesPremium() {
        Utils.OpenURLInNewTab("https://premium-services.example/");
    }

    private void OnClickProductButton(string linkURL) {
        ControllerGenerate.Instance.OpenURL(linkURL);
    }

    private void OnClickPageSwitcherButton(int page) {
        SwitchVerticalPage(page);
    }

    private void SwitchVerticalPage(int page) {
        _currentTimer = 0;

        // The timer is reset before this check, so clicking the current page also restarts the
        // auto-scroll countdown.
        if (page == _currentActivePage) {
            return;
        }

        for (int i = 0; i < _carrouselContent.childCount; i++) {
            // The outgoing page is left active so its disappear animation can play;
            // CarrouselElementViewGenerate deactivates it when OnDisappearAnimationEnd is called.
            if (i != _currentActivePage) {
                _carrouselContent.GetChild(i).gameObject.SetActive(i == page);
            }

            if (i == page) {
                // A higher index enters from the right while the old page leaves to the left; a
                // lower index does the reverse.
                if (i > _currentActivePage) {
                    _carrouselContent.GetChild(i).gameObject.GetComponent<CarrouselElementViewGenerate>().OnAppearRight();
                    _carrouselContent.GetChild(_currentActivePage).gameObject.GetComponent<CarrouselElementViewGenerate>().OnDisappearLeft();
                } else {
                    _carrouselContent.GetChild(i).gameObject.GetComponent<CarrouselElementViewGenerate>().OnAppearLeft();
                    _carrouselContent.GetChild(_currentActivePage).gameObject.GetComponent<CarrouselElementViewGenerate>().OnDisappearRight();
                }
            }

            // Disables only the target page's button, so it can't be clicked while shown.
            _switchButtonsContainer.GetChild(i).GetComponent<Button>().interactable = i != page;
        }

        _currentActivePage = page;
    }
}

public class FooterViewGenerate : MonoBehaviour {
    private void Start() {
        
    }

    private void Update() {
        
    }
}
