/*
 * Drives the header for the generate view: on start it shows the logo, polls until a current user
 * exists to show their name and the account container, decides whether the logo is clickable from
 * the scene and current page, and moves the account menu under the enclosing canvas. The
 * _isLogoInteractable flag is shared: CheckLogoIsInteractable and HomePage write it, and
 * CheckOnMouseOverLogo copies it onto the logo's cursor, tooltip, button and image. The
 * account-menu callbacks forward to ControlerGlobal and then close the menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HeaderViewGenerate : HeaderBasicComponent
{
    [Header("Containers")]
    [SerializeField]
    private GameObject _menuContainer;
    [SerializeField]
    private TextMeshProUGUI _titleTMP;
    [SerializeField]
    private GameObject _accountContainer;
    [SerializeField]
    private GameObject _menuAccount;

    private bool _isLogoInteractable;

    /// <summary>
    /// The order matters: the flag must be computed by CheckLogoIsInteractable before
    /// CheckOnMouseOverLogo applies it, otherwise the logo keeps the default value false.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _logoM3DV.SetActive(true);
        GetUserNameAndApply();
        CheckLogoIsInteractable();
        CheckOnMouseOverLogo();
        InitMenuAccount();
    }

    private void OnEnable()
    {
        // Fills the title only while it is still empty, so a name already set by the polling in
        // GetUserNameAndApply is not rewritten.
        if (GlobalModelManager.Instance.CurrentUser != null && string.IsNullOrEmpty(_titleTMP.text))
        {
            _titleTMP.text = GlobalModelManager.Instance.CurrentUser.firstname + " " + GlobalModelManager.Instance.CurrentUser.lastname;
        }
    }

    private void InitMenuAccount()
    {
        if (_menuAccount != null)
        {
            _menuAccount.SetActive(false);
            // The parent Canvas is looked up from the menu's current place before it is moved;
            // passing false keeps local values rather than world position, so the anchored
            // position set next is relative to the canvas.
            _menuAccount.transform.SetParent(_menuAccount.GetComponentInParent<Canvas>().transform, false);
            _menuAccount.GetComponent<RectTransform>().anchoredPosition = new Vector2(-71.5f, -180);
            // Last sibling makes the menu render above the other children of the canvas.
            _menuAccount.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// pattern used to wait for the initialisation of the user or the edu after connecting to the API before being able to use them
    /// </summary>
    private void GetUserNameAndApply()
    {
        // Each pass waits through Utils.TempoCoroutine with the value 3, then starts a new
        // coroutine if there is still no user, so polling continues until CurrentUser is set.
        StartCoroutine(Utils.TempoCoroutine(() =>
        {
            if (GlobalModelManager.Instance.CurrentUser != null)
            {
                _titleTMP.text = GlobalModelManager.Instance.CurrentUser.firstname + " " + GlobalModelManager.Instance.CurrentUser.lastname;
                _accountContainer.SetActive(true);
            }
            else
            {
                GetUserNameAndApply();
            }
        }, 3));
    }

    public void ShowHideProductMenu()
    {
    }

    public void ShowHideAccountMenu()
    {
    }

    /// <summary>
    /// callback to show/hide account container
    /// </summary>
    public void OnClickAccount()
    {
        _menuAccount.SetActive(!_menuAccount.activeSelf);
    }

    /// <summary>
    /// callback to profile page from the header
    /// </summary>
    public void OnClickOnProfile()
    {
        ControlerGlobal.Instance.OpenProfilePage();
        _menuAccount.SetActive(false);
    }

    /// <summary>
    /// Callback to deconnect and leave the page View
    /// </summary>
    public void OnClickDeconnect()
    {
        ControlerGlobal.Instance.OnDeconnectHeader();
        _menuAccount.SetActive(false);
    }

    /// <summary>
    /// callback to open options popup
    /// </summary>
    public void OnClickOnOptions()
    {
        ControlerGlobal.Instance.OpenOptionsPopupGlobal();
        _menuAccount.SetActive(false);
    }

    /// <summary>
    /// Logo callback on click checking if need a newAssembly with user remove or not 
    /// </summary>
    public override void OnClickOnLogo()
    {
        //if the current scene is not myGenerate
        if (!Utils.IsOnSceneWanted(ScenesNames.myGenerate))
        {
            // The logo reacts only outside the myGenerate scene and only when
            // NbViewerCreatedCountingSample is above zero; otherwise a click does nothing.
            if (GlobalModelManager.Instance.NbViewerCreatedCountingSample > 0)
            {
                _toolTips.SetActive(false);
                if (ViewGlobal.Instance.GetCurrentPage() != ViewGlobal.GlobalPageView.Publication)
                {
                    ExternDialControler.Instance.AskForRemoveMedia();
                }
                // If the current player's id is found in the players list, navigation stays local
                // through HomePage; otherwise all back-end data is reloaded.
                if (GlobalModelManager.Instance.CurrentPlayer != null && !string.IsNullOrEmpty(GlobalModelManager.Instance.CurrentPlayer.id.ToString()) && GlobalModelManager.Instance.IsCurrentPlayerViewerIdIsInsidePlayersList(GlobalModelManager.Instance.CurrentPlayer.id.ToString()))
                {
                    HomePage();
                }
                else
                {
                    ControlerGlobal.Instance.ReloadAllBackEndDataThenStart();
                }
            }
        }
    }

    public void HomePage()
    {
        // Only updates _isLogoInteractable; the logo's components change only when
        // CheckOnMouseOverLogo runs again.
        switch (ViewGlobal.Instance.GetCurrentPage())
        {
            case ViewGlobal.GlobalPageView.Login:
            case ViewGlobal.GlobalPageView.Players:
            case ViewGlobal.GlobalPageView.PlayerSequences:
            case ViewGlobal.GlobalPageView.ManuelSequences:
            case ViewGlobal.GlobalPageView.None:
                _isLogoInteractable = false;
                break;
            case ViewGlobal.GlobalPageView.Profile:
            case ViewGlobal.GlobalPageView.NewPlayer:
            case ViewGlobal.GlobalPageView.Publication:
                ControlerGlobal.Instance.OpenHomePage();
                _isLogoInteractable = true;
                break;
            default:
                break;
        }
    }

    public void CheckOnMouseOverLogo()
    {
        // Needs CursorChanger, Button and Image on _parentLogo; a missing one makes GetComponent
        // return null and this line throws.
        _parentLogo.GetComponent<CursorChanger>().enabled = _isLogoInteractable;
        _showHideUIOnMouseOverComponentLogoToolTips.enabled = _isLogoInteractable;
        _parentLogo.GetComponent<Button>().interactable = _isLogoInteractable;
        _parentLogo.GetComponent<Image>().enabled = _isLogoInteractable;
    }

    /// <summary>
    /// Check if the logo has to react on mouse over related with the scene and current page
    /// </summary>
    public void CheckLogoIsInteractable()
    {
        // In the myGenerate scene, or with a count of zero, the flag is left at whatever value it
        // already holds, false on a fresh instance.
        if (!Utils.IsOnSceneWanted(ScenesNames.myGenerate))
        {
            if (GlobalModelManager.Instance.NbViewerCreatedCountingSample > 0)
            {
                switch (ViewGlobal.Instance.GetCurrentPage())
                {
                    case ViewGlobal.GlobalPageView.Login:
                    case ViewGlobal.GlobalPageView.Players:
                    case ViewGlobal.GlobalPageView.PlayerSequences:
                    case ViewGlobal.GlobalPageView.ManuelSequences:
                    case ViewGlobal.GlobalPageView.None:
                        _isLogoInteractable = false;
                        break;
                    case ViewGlobal.GlobalPageView.Profile:
                    case ViewGlobal.GlobalPageView.NewPlayer:
                    case ViewGlobal.GlobalPageView.Publication:
                        _isLogoInteractable = true;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
