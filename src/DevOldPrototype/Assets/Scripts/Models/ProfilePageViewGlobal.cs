/*
 * Fills a profile panel with the signed-in user's name, cleaned organisation label, organisation
 * image, player count and contract tier, and passes button clicks on to ControlerGlobal.
 * UpdateProfile is the entry point: it stores the email that OnForgetPasswordClick reads later and
 * starts an asynchronous texture load whose callback sets the organisation image. Replacing the
 * image goes through a file dialog, and the first chosen path is handed to the controller. The
 * _languageListOpen flag is toggled through the GenericListView callback registered in OnEnable,
 * and it stops OnClickOutsidePanel from closing the panel while the language list is open.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Crosstales.FB;

public class ProfilePageViewGlobal : AbstractPageViewGlobal
{
    [SerializeField] private TextMeshProUGUI _profilFirstname;
    [SerializeField] public TextMeshProUGUI _profilName;
    [SerializeField] private TextMeshProUGUI _profilOrganisation;
    [SerializeField] private TextMeshProUGUI _contractOrganisation;
    [SerializeField] private TextMeshProUGUI _nbPlayerCreatedOrganisation;
    [SerializeField] private Image _organisationLoadingImage;
    [SerializeField] private GameObject _resetLoadingImage;
    [SerializeField] private Sprite _defaultLoadingSprite;
    [SerializeField] private GameObject _noProfilOrganisationText;

    [SerializeField] private GameObject _panelContent;
    [SerializeField] private GameObject _profilPageMenuContent;
    [SerializeField] private Animator _animatorPanelProfilPage;
    /// <summary>
    /// Email of the last user shown by UpdateProfile; OnForgetPasswordClick reads it.
    /// </summary>
    string mail = string.Empty;
    [SerializeField] private GenericListView _genericListView;

    /// <summary>
    /// True while the language list is open; OnClickOutsidePanel ignores clicks while it is set.
    /// </summary>
    bool _languageListOpen = false;

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so the list calls OpenCloseLanguageList only
        // while this view is enabled.
        _genericListView.SubscribeGenericListCallbackOpenCloseList(OpenCloseLanguageList);
    }

    private void OnDisable()
    {
        _genericListView.UnsubscribeGenericListCallbackOpenCloseList();
    }

    public void OnReturnClick()
    {
        ControlerGlobal.Instance.OpenHomePage();
    }

    /// <summary>
    /// Show values from the user.
    /// </summary>
    public void UpdateProfile(ModelBackEndUser user, ModelBackEndOrganisationRights organisationRights)
    {
        mail = user.email;
        _profilFirstname.SetText(user.firstname);
        _profilName.SetText(user.lastname);
        //remove prefix and suffix from organisation name
        string organisationLabel = user.organisation.label;
        if (organisationLabel.Contains("____"))
        {
            // Drops the first "____" and everything before it: for "ab____Name_x" IndexOf gives 2,
            // so 2 + 4 = 6 characters go and "Name_x" is left.
            organisationLabel = organisationLabel.Remove(0, user.organisation.label.IndexOf("____", 0) + 4);
        }

        if (organisationLabel.Contains("_"))
        {
            // Cuts from the last "_" to the end, so "Name_x" becomes "Name". This also runs when
            // there was no "____" prefix, so "My_Org" shows as "My".
            organisationLabel = organisationLabel.Remove(organisationLabel.LastIndexOf("_"), organisationLabel.Length - organisationLabel.LastIndexOf("_"));
        }

        _profilOrganisation.SetText(organisationLabel);

        // An image is fetched only when a non-empty storage id exists. While the texture loads
        // asynchronously into SetLoadingImageWithTexture, the reset control is shown and the
        // no-image text is hidden; otherwise the default sprite is restored.
        if (user.organisation.image != null && user.organisation.image.storageId != null && user.organisation.image.storageId != string.Empty)
        {
            _resetLoadingImage.SetActive(true);
            _noProfilOrganisationText.SetActive(false);
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(user.organisation.image.storageId.ToString(), SetLoadingImageWithTexture, false);
        }
        else
        {
            _organisationLoadingImage.sprite = _defaultLoadingSprite;
            _resetLoadingImage.SetActive(false);
            _noProfilOrganisationText.SetActive(true);
        }
        // With no rights object, the count text keeps whatever it showed before.
        if (organisationRights != null)
        {
            // Shows the created count and appends the maximum only when it is positive: 3 created
            // of 10 gives "3/10", while a maximum of 0 gives "3".
            _nbPlayerCreatedOrganisation.SetText(organisationRights.playerNbCreated.ToString() + (organisationRights.playerMaxAllowed > 0 ? "/" + organisationRights.playerMaxAllowed.ToString() : ""));
        }
        // Upper-casing makes the match case-insensitive: "free", "privilege" and "premium" all
        // show "Standard", the four STANDALONE values show "Premium", and any other type leaves
        // the text empty.
        string contractTypeName = user.organisation.provisioning.provisioningType.ToUpperInvariant();
        string contractName = "";
        if (contractTypeName == "FREE" || contractTypeName == "PRIVILEGE")
        {
            contractName = "Standard";
        }
        else if (contractTypeName == "PREMIUM")
        {
            contractName = "Standard";
        }
        else if (contractTypeName == "STANDALONE10")
        {
            contractName = "Premium";
        }
        else if (contractTypeName == "STANDALONE25")
        {
            contractName = "Premium";
        }
        else if (contractTypeName == "STANDALONE60")
        {
            contractName = "Premium";
        }
        else if (contractTypeName == "STANDALONEUNLIMITED")
        {
            contractName = "Premium";
        }
        _contractOrganisation.SetText(contractName);
    
    }

    /// <summary>
    /// Callback for the texture request in UpdateProfile; it turns the downloaded texture into a
    /// sprite on the organisation image.
    /// </summary>
    void SetLoadingImageWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _organisationLoadingImage);
    }

    public void OnForgetPasswordClick()
    {
        // The flag passed to the controller says whether the stored email starts with "m3p.".
        ControlerGlobal.Instance.OpenForgetPasswordUrl(mail.StartsWith("m3p."));
    }

    public void OnClickOutsidePanel()
    {
        // While the language list is open, a click outside the panel closes only the list and
        // leaves the panel open.
        if (!_languageListOpen)
        {
            _animatorPanelProfilPage.Play("ClosingProfilPage");
        }
    }

    public void EventAnimationOpeningPanel()
    {
        _panelContent.SetActive(true);
        _profilPageMenuContent.SetActive(true);
    }

    public void EventAnimationClosingPanel()
    {
        _panelContent.SetActive(false);
        _profilPageMenuContent.SetActive(false);
    }

    public void OnClickOnDoNotShowAgain(bool value)
    {
        // Changes are ignored while this object is inactive, so setting the toggle while hidden
        // leaves the news-popup preference alone. Unchecking deletes the "lastCheckStopShowNews"
        // key directly.
        if (gameObject.activeSelf)
        {
            if (value == true)
            {
                ControlerGlobal.Instance.OnDoNotShowAgainNewsPopup();
            }
            else
            {
                PlayerPrefs.DeleteKey("lastCheckStopShowNews");
            }
        }
    }

    public void OnResetLoadingImageClick()
    {
        ControlerGlobal.Instance.ResetImageLoadingOrganisation();
        Debug.Log("Debug test pour soucetree");

    }

    public void OnImageLoadingButtonClick()
    {
        ShowOpenFileDialogCoroutine();
    }

    private void ImageLoadingAttachmentsReceived(ModelBackEndAttachments thumbnail)
    {
        // Progress is read as a stage: -1 reports an upload error, 0 clears the current sprite,
        // and 100 with a storage id hands the finished attachment to the controller; any other
        // value is ignored.
        if (thumbnail.progress == -1)
        {
            Debug.LogError("Error when uploading file " + thumbnail.name);
            ViewEditor.Instance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia", null, "INTERNALM3PSYSAZA_Close");
            return;
        }
        if (thumbnail.progress == 0)
        {
            _organisationLoadingImage.sprite = null;
            return;
        }
        if (thumbnail.progress == 100 && !string.IsNullOrEmpty(thumbnail.storageId))
        {
         
            ControlerGlobal.Instance.ReplaceImageLoadingOrganisation(thumbnail);
        }
    }
    #region Manage Image File Choose

    public void ShowOpenFileDialogCoroutine()
    {
        // Opens an image file dialog with multiple selection off, starting at
        // Utils.GetPreviousOpenPath; the chosen paths arrive in callbackWritePaths.
        FileBrowser.OpenFilesAsync(paths => callbackWritePaths(paths), InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, Utils.GetImageFiltersFileBrowser());
    }

    void callbackWritePaths(params string[] paths)
    {
        // Only the first path is used; a null or empty result does nothing.
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            SetImagePath(paths[0]);
        }
    }

    void SetImagePath(string imagePath)
    {
        if (!string.IsNullOrEmpty(imagePath))
        {
            // Stores the folder of the chosen image under the "FileBrowserPath" preference before
            // asking the controller to use the file.
            PlayerPrefs.SetString("FileBrowserPath", System.IO.Path.GetDirectoryName(imagePath));
            ControlerGlobal.Instance.UpdateImageLoadingOrganisation(imagePath);
        }
    }

    #endregion

    public void OpenCloseLanguageList()
    {
        // Closing is deferred through Utils.TempoCoroutine, so the flag stays true for a moment
        // and a click outside in that time does not close the panel; opening sets the flag at
        // once.
        if (_languageListOpen)
        {
            StartCoroutine(Utils.TempoCoroutine(() => { _languageListOpen = !_languageListOpen; },1));
        }
        else
        {
            _languageListOpen = !_languageListOpen;
        }
    }
}
