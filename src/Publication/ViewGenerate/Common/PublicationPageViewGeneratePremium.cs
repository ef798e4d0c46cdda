/*
 * Drives the publication page for a published player or viewer project: it fills the left info
 * form, the link, QR-code and iframe panels, the password and validity-delay controls and the
 * mail-sharing form, and sends user edits back through ControlerGlobal and GlobalModelManager.
 * UpdatePublication is the entry point; it stores the project in _currentProject and either builds
 * the published UI through the Set* helpers or switches to the unpublished panel. The password
 * flags and _timeoutPlayerDelay are shared state: the Set* helpers and click handlers write them,
 * and OnSaveModificationPublicationPage reads them to choose which update call to make. OnDisable
 * resets the page to its unpublished state so that the next UpdatePublication starts from
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class PublicationPageViewGeneratePremium : AbstractPageViewGlobal
{
	[Header("Left panel (Player/Viewer Info)")]

	[SerializeField]
	private TMP_InputField _viewerName;
	[SerializeField]
	private Image _viewerThumbnail;
	[SerializeField]
	private Sprite _defaultSourceImageViewerThumbnail;
	[SerializeField]
	private TMP_InputField _viewerDescription;
	[SerializeField]
	private TextMeshProUGUI _createdBy;
	[SerializeField]
	private LanguageText _textLanguageCreatedBy;
	[SerializeField]
	private TextMeshProUGUI _createdOn;
	[SerializeField]
	private LanguageText _textLanguageCreatedOn;

	[Header("Header Right Panel")]
	[SerializeField]
	private TextMeshProUGUI _publicationText;
	[SerializeField]
	private GameObject _unPublishPublishGameObject;
	[SerializeField]
	private TextMeshProUGUI _unPublishPublishText;
	[SerializeField]
	private GameObject _deleteGameObject;
	[SerializeField]
	private TextMeshProUGUI _deleteText;
	[Header("Right panel (Publication Info Settings)")]

	[Header("Setting Panel")]
	[SerializeField]
	private GameObject _mainPanel;
	[SerializeField]
	private GameObject _pcPanel;
	[SerializeField]
	private GameObject _mobilePanel;
	[SerializeField]
	private GameObject _integartionPanel;
	[SerializeField]
	private GameObject _unpublishPanel;
	[SerializeField]
	private GameObject _leftForm3DVPanel;
	[SerializeField]
	private GameObject _leftFormVRPanel;

	[Space(5)]
	[Header("Button Panel")]
	[SerializeField]
	private GameObject _pcBackgroundColor;
	[SerializeField]
	private GameObject _mobileBackgroundColor;
	[SerializeField]
	private GameObject _integartionBackgroundColor;

	[Space(5)]
	[Header("Setting Email")]
	[SerializeField]
	private TMP_InputField _emailInputField;
	[SerializeField]
	private TMP_InputField _emailTitleInputField;
	[SerializeField]
	private TMP_InputField _emailMessageInputField;
	[SerializeField]
	private GameObject _passwordNoBackgroundColor;
	[SerializeField]
	private GameObject _passwordYesBackgroundColor;
	[SerializeField]
	private GameObject _invalidEmail;
	[SerializeField]
	private Button _shareButton;
	[SerializeField]
	private GameObject _textConfirmationMailSend;

	[Space(5)]
	[Header("Setting Security")]
	[SerializeField]
	private TextMeshProUGUI _publicationPasswordTmp;
	[SerializeField]
	private List<TMP_InputField> _publicationCodeTmp = new List<TMP_InputField>();

	private string _basicCreatedBy = "";
	private string _basicCreatedOn = "";

	[Header("Password")]
	[SerializeField]
	private Button _yesButtonPassword;
	[SerializeField]
	private Button _noButtonPassword;
	[SerializeField]
	private GameObject _passwordContainer;
	[SerializeField]
	private TMP_InputField _passwordInputField;
	[SerializeField]
	private TextMeshProUGUI _passwordPlaceHolder;
	[SerializeField]
	private GameObject _noButtonBackgroundColor;
	[SerializeField]
	private GameObject _yesButtonBackgroundColor;
	[SerializeField]
	private Button _validityDelayDropDownButtonMenu;
	[SerializeField]
	private GameObject _refreshPublicationNumberGameObject;
	[SerializeField]
	private LanguageText _listdelayDaysLanguageText;
	[SerializeField]
	private GameObject _oneMinuteDelayPublication;


	[Space(5)]
	[Header("Right panel (Publication Info PC)")]
	[SerializeField]
	private GameObject _publicationLinkGO;
	[SerializeField]
	private GameObject _publicationViewerLinkGO;
	[SerializeField]
	private GameObject _publicationPlayerLinkGO;
	[SerializeField]
	private TMP_InputField _publicationLinkTmp;
	[SerializeField]
	private TMP_InputField _publicationViewerLinkTmp;
	[SerializeField]
	private TMP_InputField _publicationPlayerLinkTmp;

	[Space(5)]
	[Header("Right panel (Publication Info Mobile)")]
	[SerializeField]
	private RawImage _publicationQRCodeImage;

	[Space(5)]
	[Header("Right panel (Publication Info Intégration)")]
	[SerializeField]
	private TMP_InputField _publicationPlayerWebIntegrationTmpInputField;

    [Space(5)]
    [Header("Header Button Player Handle")]
    [SerializeField]
    private GameObject _buttonOnGeneratePlayerFromViewer;
    [SerializeField]
    private HeaderViewGenerate _headerViewGenerateScript;

    [Space(5)]
    [Header("Field for Freemium user")]
    [SerializeField]
    private List<GameObject> _listObjectHandleForFreemium = new List<GameObject>();
    [SerializeField]
    private TextMeshProUGUI _advertizeTextFreemium;



    /// <summary>
    /// Project last passed to UpdatePublication; the delete, preview, save and generate handlers
    /// read it, so it must be set before any of them run.
    /// </summary>
    private ModelBackEndAbstractPlayerManuel _currentProject;
	private bool _isPublished;
	private bool _isValidMail;
	/// <summary>
	/// Chosen validity: 1 means one minute, 4, 7 or 30 mean days, -1 means no limit, and 0 means no
	/// choice has been made since the last reset.
	/// </summary>
	private int _timeoutPlayerDelay;
	/// <summary>
	/// True while an existing server-side password is only shown masked; it makes the save path
	/// keep the stored password instead of sending the input field text.
	/// </summary>
	private bool _hasPasswordButNotChangedByUser;
	/// <summary>
	/// Sent to the server on saves that do not carry a new password, to tell it whether protection
	/// is turned off.
	/// </summary>
	private bool _hasNoPassword;
    private bool _isPlayerGenerateFromViewer;
    private NewPlayerInfo _checkNewPlayerInfo;

    /// <summary>
    /// Resetting here clears the mail fields and sets _timeoutPlayerDelay to 0, so the next publish
    /// refills the default texts and falls back to the 7-day delay.
    /// </summary>
    private void OnDisable()
    {
        SetUnpublishedUI();
    }
    /// <summary>
    /// Fills the title and message only when they are empty, so text the user already typed
    /// survives a refresh of the page.
    /// </summary>
    private void SetPublishedUI(ModelBackEndAbstractPlayerManuel project)
	{
		if(_emailMessageInputField.text == "")
		{
			_emailMessageInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MailMessagePremiumGenerate");
		}

		if(_emailTitleInputField.text == "")
		{
			_emailTitleInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultTitle") + " " + project.name;
		}
		_unPublishPublishText.GetComponent<LanguageText>().ChangeLanguageText("INTERNALM3PSYSAZA_PublicationRetract");

		// After SetUnpublishedUI the delay is 0, so 7 days is preselected here; UpdatePublication
		// later calls SetTimeOutDropdown, which overwrites it with the server value.
		if(_timeoutPlayerDelay == 0) // check if it's the first time the player publish the publication
		{
			ChangeDayOnList(7);
		}

		_mainPanel.SetActive(true);
		_unpublishPanel.SetActive(false);
	}

	private void SetUnpublishedUI()
	{
		_emailMessageInputField.text = string.Empty;
		_emailTitleInputField.text = string.Empty;
		_emailInputField.text = string.Empty;
		_timeoutPlayerDelay = 0;

		_isPublished = false;
		_unPublishPublishText.GetComponent<LanguageText>().ChangeLanguageText("INTERNALM3PSYSAZA_PublicationPublish");
		_mainPanel.SetActive(false);
		_unpublishPanel.SetActive(true);
	}

	/// <summary>
	/// Up to two texture requests can start here, both ending in SetImageWithTexture, so whichever
	/// response arrives last sets the image.
	/// </summary>
	private void ShowThumbnail(ModelBackEndAbstractPlayerManuel projectModel, ProjectType _projectType)
	{
        if (projectModel.thumbnail != null && projectModel.thumbnail.storageId != null && projectModel.thumbnail.storageId != string.Empty)
		{
			string attachmentId = projectModel.thumbnail.storageId.ToString();
			GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId, SetImageWithTexture);
		}

        // The type check comes first so that the cast to ModelBackEndPlayer only runs for player
        // projects; players without a defaultState also load a texture from their documentId.
        if (_projectType == ProjectType.Player && string.IsNullOrEmpty(((ModelBackEndPlayer)projectModel).defaultState))
        {
            string attachmentId = ((ModelBackEndPlayer)projectModel).documentId;
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId, SetImageWithTexture, true);
        }
        
        // A null thumbnail shows the default sprite right away; a player may still have its
        // documentId image requested above replace it later.
        if (projectModel.thumbnail == null)
        {
            _viewerThumbnail.sprite = _defaultSourceImageViewerThumbnail;
        }
    }

	/// <summary>
	/// Callback for the texture requests; besides filling the image it keeps the sprite on
	/// My3DplayerManager, which the log line calls the thumbnail between scenes.
	/// </summary>
	private void SetImageWithTexture(Texture2D texture)
	{
		Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _viewerThumbnail);
		My3DplayerManager.Instance.ThumbnailBetweenScene = _viewerThumbnail.sprite;
		Debug.Log("We are setting thumbnail between scene");
	}

	/// <summary>
	/// Writes the same pubCode into every code field; null slots in the serialized list are
	/// skipped.
	/// </summary>
	private void SetListPublicationCode(ModelBackEndAbstractPlayerManuel projectModel)
	{
		foreach (TMP_InputField publicationCodePath in _publicationCodeTmp)
		{
			if(publicationCodePath == null)
			{
				continue;
			}
			publicationCodePath.text = projectModel.publication.pubCode;
		}
	}

	/// <summary>
	/// An empty or null cryptedPassword switches the page to the no-password state. Otherwise the
	/// input stays empty and only a masked placeholder is shown, and the flag set here keeps the
	/// stored password on later saves.
	/// </summary>
	private void SetButtonPassword(ModelBackEndAbstractPlayerManuel project)
	{
		if(string.IsNullOrEmpty(project.publication.cryptedPassword))
		{
			UnSetPassword();
			return;
		}

		_hasNoPassword = false;
		_hasPasswordButNotChangedByUser = true;
		_yesButtonPassword.interactable = false;
		_noButtonPassword.interactable = true;
		_passwordContainer.SetActive(true);
		_yesButtonBackgroundColor.SetActive(true);
		_noButtonBackgroundColor.SetActive(false);
		_passwordPlaceHolder.text = "**********";
		_validityDelayDropDownButtonMenu.interactable = true;
		_validityDelayDropDownButtonMenu.gameObject.GetComponent<CursorChanger>().enabled = true;
		ChangeDayOnList(7);
	}

	/// <summary>
	/// The timeout is held as milliseconds in a string: 4 days = 4 × 86,400,000 = 345,600,000. Any
	/// other number, or text that does not parse, shows the no-limit choice.
	/// </summary>
	private void SetTimeOutDropdown(ModelBackEndAbstractPlayerManuel project)
	{
		if(long.TryParse(project.publication.timeout, out long durationOfPublication))
		{
			switch (durationOfPublication)
			{
				case 345600000:   //4 jours
				ChangeDayOnList(4);
				break;
				case 604800000:   //7 jours
				ChangeDayOnList(7);
				break;
				case 2592000000:   //30 jours
				ChangeDayOnList(30);
				break;
				default:        // No limit
				ChangeDayOnList(-1);
				break;
			}
		}
		else
		{
			ChangeDayOnList(-1);
		}
	}

	private void SetPublicationLink()
	{
		// The plain and player links are shown only when the viewer has an associated player or
		// the project is not a viewer; the viewer link is always shown.
		bool isActiveFatClient = GlobalModelManager.Instance.IsViewerHasAssociatedPlayer() || (GlobalModelManager.Instance.CheckIfPlayerIsViewer() == false);
		_publicationLinkTmp.text = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode;
		_publicationViewerLinkTmp.text = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode + "?viewer";
		_publicationPlayerLinkTmp.text = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode + "?player";

		_publicationLinkGO.SetActive(isActiveFatClient);
		_publicationViewerLinkGO.SetActive(true);
		_publicationPlayerLinkGO.SetActive(isActiveFatClient);
	}

	private void SetQRCodeRawImage()
	{
		// The QR code encodes the plain publication link, with its width and height taken from the
		// RawImage's sizeDelta and cut down to whole pixels.
		_publicationQRCodeImage.texture = Utils.GenerateBarcode(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode, BarcodeFormat.QR_CODE, (int)_publicationQRCodeImage.gameObject.GetComponent<RectTransform>().sizeDelta.x, (int)_publicationQRCodeImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
	}

	private void SetWebIntegration()
	{
		// The template has one "link" token, in the src attribute, and the next line replaces it
		// with the publication URL; example for code ABC: src="<base URL>ABC;autoload=true".
		_publicationPlayerWebIntegrationTmpInputField.text = "<iframe src=\"link;autoload=true\" style=\"width:800px;height:600px;border:0\" allow=\"clipboard-read; clipboard-write\"></iframe>";
		_publicationPlayerWebIntegrationTmpInputField.text = _publicationPlayerWebIntegrationTmpInputField.text.Replace("link", EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode);
	}

	/// <summary>
	/// The localized prefixes are cached and reloaded only when the language string changes; the
	/// creator name is added with no space after the prefix, while the date is added after a space.
	/// </summary>
	private void SetCreationText()
	{
		if (_basicCreatedBy != InternalLangManager.Instance.GetString(_textLanguageCreatedBy.LanguageID))
		{
			_basicCreatedBy = InternalLangManager.Instance.GetString(_textLanguageCreatedBy.LanguageID);
		}

		if (_basicCreatedOn != InternalLangManager.Instance.GetString(_textLanguageCreatedOn.LanguageID))
		{
			_basicCreatedOn = InternalLangManager.Instance.GetString(_textLanguageCreatedOn.LanguageID);
		}

		_createdBy.text = _basicCreatedBy + GlobalModelManager.Instance.CurrentProject.createdBy;
		_createdOn.text = _basicCreatedOn + " " + Utils.TimeStampToDateTimeString(GlobalModelManager.Instance.CurrentProject.created);
	}

	private void SetPlayerAssociate()
	{
		// Only the first entry of the parsed associated-model list is requested.
		if (!string.IsNullOrEmpty(_currentProject.associatedModels))
		{
			GlobalModelManager.Instance.GetProjectAssociatedModels(_currentProject.GetAssociatedModelsParseList()[0]);
		}

	}

    /// <summary>
    /// For non-premium users only the first object in the freemium list is kept visible, and the
    /// advert text shows how many days are left before the publication is deleted.
    /// </summary>
    private void CheckUIForFreemiumUser()
    {
        if (!GlobalModelManager.Instance.IsPremiumUser)
        {
            for (int i = 0; i < _listObjectHandleForFreemium.Count; i++)
            {
                _listObjectHandleForFreemium[i].SetActive((i == 0));
            }

            int deltaDaysToDeletePublication = 0;

            try
            {
                // Days left are computed from the creation timestamp plus the timeout in
                // milliseconds, measured from now. A timeout that does not parse lands in the
                // catch block, which leaves the count at 0.
                deltaDaysToDeletePublication = Utils.SubstarctTwoDateReturnDay(Utils.GetCurrentDate(), Utils.TimeSTampToDateTime(GlobalModelManager.Instance.CurrentProject.created + long.Parse(GlobalModelManager.Instance.CurrentProject.publication.timeout)));
                // A result of 0 is shown as 1 so the text never promises deletion in zero days.
                deltaDaysToDeletePublication = (deltaDaysToDeletePublication == 0) ? 1 : deltaDaysToDeletePublication;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }

            _advertizeTextFreemium.text = Utils.ReplaceValueInText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AutomaticallyDeletedIn4Days"), deltaDaysToDeletePublication.ToString());
        }
    }
    #region OnClickFunction

    /// <summary>
    /// Calls the unpublish action or the publish action depending on the state saved by
    /// UpdatePublication.
    /// </summary>
    public void OnClickStateButtonClick()
	{
		if(_isPublished)
		{
			ControlerGlobal.Instance.UnPublicateCurrentPlayer();
		}
		else
		{
			ControlerGlobal.Instance.PublicateCurrentPlayer();
		}
	}

	/// <summary>
	/// Shows one of three tab panels together with its highlight background: 1 is mobile, 2 is
	/// integration, and any other value falls through to the PC panel.
	/// </summary>
	public void OnClickButtonRightPanel(int panelWanted)
	{
		switch (panelWanted)
		{
			default:
			case 0:
			_pcPanel.SetActive(true);
			_mobilePanel.SetActive(false);
			_integartionPanel.SetActive(false);
			_pcBackgroundColor.SetActive(true);
			_mobileBackgroundColor.SetActive(false);
			_integartionBackgroundColor.SetActive(false);
			break;
			case 1:
			_pcPanel.SetActive(false);
			_mobilePanel.SetActive(true);
			_integartionPanel.SetActive(false);
			_pcBackgroundColor.SetActive(false);
			_mobileBackgroundColor.SetActive(true);
			_integartionBackgroundColor.SetActive(false);
			break;
			case 2:
			_pcPanel.SetActive(false);
			_mobilePanel.SetActive(false);
			_integartionPanel.SetActive(true);
			_pcBackgroundColor.SetActive(false);
			_mobileBackgroundColor.SetActive(false);
			_integartionBackgroundColor.SetActive(true);
			break;
		}
	}

	public void OnClickCopyWebIntegration()
	{
		ControlerGlobal.Instance.CopyTextToClipboard(_publicationPlayerWebIntegrationTmpInputField.text);
	}

	public void OnCLickCopyPublicationCode()
	{
		ControlerGlobal.Instance.CopyTextToClipboard(GlobalModelManager.Instance.CurrentProject.publication.pubCode);
	}

	public void OnCLickCopyPublicationLink()
	{
		ControlerGlobal.Instance.CopyTextToClipboard(_publicationLinkTmp.text);
	}

	public void OnCLickCopyPublicationViewerLink()
	{
		ControlerGlobal.Instance.CopyTextToClipboard(_publicationViewerLinkTmp.text);
	}

	public void OnCLickCopyPublicationPlayerLink()
	{
		ControlerGlobal.Instance.CopyTextToClipboard(_publicationPlayerLinkTmp.text);
	}

	/// <summary>
	/// A player with no defaultState that is not linked to a viewer is opened externally by
	/// publication code in ExternalViewer mode; every other project opens in the preview scene.
	/// Both paths first register a callback that reopens this publication page. The casts require
	/// _currentProject to be a ModelBackEndPlayer.
	/// </summary>
	public void OnClickOpenLinkPlayerBrowser()
	{
        if (string.IsNullOrEmpty(((ModelBackEndPlayer)_currentProject).defaultState) && !((ModelBackEndPlayer)_currentProject).GetIsPlayerAssociateToViewer())
        {
            Debug.Log(GlobalModelManager.Instance.CurrentPlayer.documentId);
            CommonCallbacks.SubscribeOpenPublicationPageForCurrentPlayerCallBack(ControlerGlobal.Instance.OpenPublicationPageForPlayerId, true, true);
            ControlerGlobal.Instance.ForceOpenCurrentModelInExternal(GlobalModelManager.Instance.CurrentProject.publication.pubCode, UserMode.ExternalViewer);
            My3DplayerManager.Instance.SendStatistic("Viewer Launched");
            return;
        }

        CommonCallbacks.SubscribeOpenPublicationPageForCurrentPlayerCallBack(ControlerGlobal.Instance.OpenPublicationPageForPlayerId, true ,true);
        AbstractControler.Mode = UserMode.Preview;
        ControlerGlobal.Instance.OpenPreviewSceneForPlayer(_currentProject.id.ToString());
    }

	public void OnClickOnDeletePlayer()
	{
		ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_PlayerDelete", "INTERNALM3PSYSAZA_DeleteViewerConfirmation", OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
	}

	public void OnClickOnChangePlayer()
	{
		ControlerGlobal.Instance.OpenNewPlayerPageToUpdateAssembly();
	}

	/// <summary>
	/// The code is regenerated only from the popup's confirm action; cancel does nothing.
	/// </summary>
	public void OnClickRegenerateCode()
	{
		ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", "INTERNALM3PSYSAZA_RegeneratePubCodeWarningViewer", () => { ControlerGlobal.Instance.UpdatePublicationCodeForCurrentPlayer(); }, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }


	public void OnClickOnHomeButton()
	{
		ControlerGlobal.Instance.OpenHomePage();
	}

	public void OnClickDownloadFatClient3D()
	{
		Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.PCInstaller);
		My3DplayerManager.Instance.SendStatistic("Download installer fat client 3D");
    }

	public void OnClickDownloadFatClientVR()
	{
		Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.VRInstaller);
	}

	public void OnClickOnSendMail()
	{
		OnSendMail();
	}

	public void OnClickYesPassword()
	{
		SetPassword();
	}

	/// <summary>
	/// Clears the password UI and then saves at once; because UnSetPassword sets _hasNoPassword and
	/// empties the field, the save takes the no-password branch.
	/// </summary>
	public void OnClickNoPassword()
	{
		UnSetPassword();
		OnSaveModificationPublicationPage();
	}

	/// <summary>
	/// Switches between masked and plain display; ForceLabelUpdate redraws the text already typed
	/// in the new mode.
	/// </summary>
	public void OnClickSeePassword()
	{
		_passwordInputField.contentType = (_passwordInputField.contentType == TMP_InputField.ContentType.Password) ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
		_passwordInputField.ForceLabelUpdate();
	}

	/// <summary>
	/// Every day choice is saved right away with the current password state.
	/// </summary>
	public void OnClickDaysButton(int days)
	{
		ChangeDayOnList(days);
		OnSaveModificationPublicationPage();
	}

	public void OnClickOpenOnlineHelpVR()
	{
		Utils.OpenURLInNewTab(My3DplayerManager.Instance.my3DplayerDocumentation);
	}

	public void OnClickOpenAndroidAPPLink()
	{
		Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.Android);
	}

	public void OnClickOpeniOSAPPLink()
	{
		Utils.OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion.IOS);
	}

	/// <summary>
	/// A server update is sent only when the text really changed, so ending an edit with no change
	/// sends no request.
	/// </summary>
	public void OnEndEditDescription(string description)
	{
		if(GlobalModelManager.Instance.CurrentProject.description != description)
		{
			GlobalModelManager.Instance.CurrentProject.description = description;
			GlobalModelManager.Instance.UpdateCurrentPlayer();
		}
	}

	public void OnEndEditTitle(string title)
	{
		if (GlobalModelManager.Instance.CurrentProject.name != title)
		{
			GlobalModelManager.Instance.CurrentProject.name = title;
			GlobalModelManager.Instance.UpdateCurrentPlayer();
		}
	}

	public void OnClickGeneratePlayerFromViewer()
	{
        InitializeAndCreateNewPlayerFromViewer();
        My3DplayerManager.Instance.SendStatistic("Generate Player");
    }
	#endregion

	public void OnValueChangedCheckMailValid(string recipients)
	{
		_invalidEmail.SetActive(false);

		if (recipients.Contains(",") || recipients.Contains(";"))
		{
			List<string> listRecipients = recipients.Split(',', ';').ToList();

			foreach (var item in listRecipients)
			{
				if (Utils.IsValidEmail(item))
				{
					_isValidMail = true;
				}
				else
				{
					_isValidMail = false;
					return;
				}
			}
		}
		else
		{
			_isValidMail = Utils.IsValidEmail(recipients);
		}
		// Empty input keeps the share button disabled even though the last validation result is
		// still stored.
		CheckInteractibilityButtonShare(recipients.Length == 0 ? false : _isValidMail);
	}

	/// <summary>
	/// The invalid-mail warning appears only when editing ends with non-empty text that failed the
	/// last validation.
	/// </summary>
	public void OnEndEditCheckValidEmail(string recipients)
	{
		_invalidEmail.SetActive((recipients.Length == 0 || _isValidMail) ? false : true);
		CheckInteractibilityButtonShare(recipients.Length == 0 ? false : _isValidMail);
	}

	#region Private Method

	/// <summary>
	/// Tab cycles through email, title and message and back to email, moving the caret to the end
	/// of the text that gains focus.
	/// </summary>
	private void ChangeFieldWithTab()
	{
		if (_emailInputField.isFocused)
		{
			_emailTitleInputField.ActivateInputField();
			_emailTitleInputField.MoveTextEnd(true);
			_emailTitleInputField.caretPosition = _emailTitleInputField.text.Length;
			_emailTitleInputField.ForceLabelUpdate();
		}
		else if (_emailTitleInputField.isFocused)
		{
			_emailMessageInputField.ActivateInputField();
			_emailMessageInputField.MoveTextEnd(true);

			// A message holding only whitespace is cleared before the caret is placed.
			if (string.IsNullOrWhiteSpace(_emailMessageInputField.text))
			{
				_emailMessageInputField.text = null;
			}

			_emailMessageInputField.caretPosition = _emailMessageInputField.text.Length;
			_emailMessageInputField.ForceLabelUpdate();
		}
		else if (_emailMessageInputField.isFocused)
		{
			_emailInputField.ActivateInputField();
			_emailInputField.MoveTextEnd(true);
			_emailInputField.caretPosition = !string.IsNullOrWhiteSpace(_emailInputField.text) ? _emailInputField.text.Length : 0;
			_emailInputField.ForceLabelUpdate();
		}
	}

	private void CheckInteractibilityButtonShare(bool isInteractable)
	{
		_shareButton.interactable = isInteractable;
	}

	/// <summary>
	/// Hides the "mail sent" confirmation as soon as the user edits again.
	/// </summary>
	public void OnValueChangeFoEnabledConfirmationText()
	{
		if (_textConfirmationMailSend.activeSelf)
		{
			_textConfirmationMailSend.SetActive(false);
		}
	}

	/// <summary>
	/// The confirmation is shown right after the send call, without waiting for its result.
	/// </summary>
	private void OnSendMail()
	{
		ControlerGlobal.Instance.SendPublicationMailForCurrentProjectV2(_emailInputField.text, _emailTitleInputField.text, _emailMessageInputField.text);
		_textConfirmationMailSend.SetActive(true);
	}

	/// <summary>
	/// Opens the password field for typing but saves nothing; the save happens in
	/// OnEndEditYesInputField when editing ends.
	/// </summary>
	private void SetPassword()
	{
		_hasNoPassword = false;
		_yesButtonPassword.interactable = false;
		_noButtonPassword.interactable = true;
		_passwordContainer.SetActive(true);
		_yesButtonBackgroundColor.SetActive(true);
		_noButtonBackgroundColor.SetActive(false);
		_passwordInputField.caretPosition = 0;
		_passwordInputField.ActivateInputField();
	}

	/// <summary>
	/// Clears both the placeholder and the typed text so that no old password can be sent on a
	/// later save.
	/// </summary>
	private void UnSetPassword()
	{
		_hasNoPassword = true;
		_hasPasswordButNotChangedByUser = false;
		_passwordPlaceHolder.text = "";
		_passwordInputField.text = "";
		_passwordContainer.SetActive(false);
		_noButtonBackgroundColor.SetActive(true);
		_yesButtonBackgroundColor.SetActive(false);
		_yesButtonPassword.interactable = true;
		_noButtonPassword.interactable = false;
	}

	/// <summary>
	/// Maps a choice to its label and to _timeoutPlayerDelay. 1 means one minute, and 4, 7 and 30
	/// are kept as they are. Every other value, for example 12, shows "not limited" and stores -1.
	/// </summary>
	void ChangeDayOnList(double days)
	{
		switch (days)
		{
			case 1:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_Publication1Min");
			_timeoutPlayerDelay = 1; // 1 minute de delay
			break;
			case 4:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_Publication4");
			_timeoutPlayerDelay = 4;
			break;
			case 7:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_Publication7");
			_timeoutPlayerDelay = 7;
			break;
			case 30:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_Publication30");
			_timeoutPlayerDelay = 30;
			break;
			case -1:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_NotLimited");
			_timeoutPlayerDelay = -1;
			break;
			default:
			_listdelayDaysLanguageText.ChangeLanguageText("INTERNALM3PSYSAZA_NotLimited");
			_timeoutPlayerDelay = -1;
			break;
		}
	}

	/// <summary>
	/// Once the user has typed a password it counts as changed, so the save below sends the new
	/// text.
	/// </summary>
	public void OnEndEditYesInputField()
	{
		_hasPasswordButNotChangedByUser = false;
		OnSaveModificationPublicationPage();
	}

	void OnConfirmDelete()
	{
		ControlerGlobal.Instance.DeletePlayer(GlobalModelManager.Instance.CurrentProject.id.ToString());
	}

	/// <summary>
	/// Published projects go through the Set* steps in this order. SetTimeOutDropdown runs after
	/// SetPublishedUI and SetButtonPassword, which both set 7 days, so the server timeout wins. The
	/// cast on the generate button line requires a ModelBackEndPlayer.
	/// </summary>
	public void UpdatePublication(ModelBackEndAbstractPlayerManuel project, bool isUnlimitedOrganisation)
	{
		_currentProject = project;

		if (project.published)
		{
				_isPublished = true;
				SetPublishedUI(project);
				_viewerName.text = project.name;
                _viewerName.lineLimit = 3;
                _isPlayerGenerateFromViewer = project.GetIsPlayerAssociateToViewer();
                _viewerDescription.text = project.description;
				// The generate-player button appears only for a viewer that has no player linked
				// to it and no defaultState.
				_buttonOnGeneratePlayerFromViewer.SetActive(!_isPlayerGenerateFromViewer && string.IsNullOrEmpty(((ModelBackEndPlayer)project).defaultState));
			    ShowThumbnail(project, project.GetProjectType());

                SetListPublicationCode(project);
				SetPublicationLink();
				SetQRCodeRawImage();
				SetWebIntegration();
				SetButtonPassword(project);
				SetTimeOutDropdown(project);
				SetCreationText();
			    SetPlayerAssociate();
                CheckUIForFreemiumUser();
		}
		else
		{
			SetUnpublishedUI();
		}
	}


	/// <summary>
	/// A new password is sent only when the field has text and the user changed it. Otherwise the
	/// delay goes with the no-password flag and the current publication, so a stored password shown
	/// masked is kept unchanged.
	/// </summary>
	public void OnSaveModificationPublicationPage()
	{
        if (!string.IsNullOrEmpty(_passwordInputField.text) && !_hasPasswordButNotChangedByUser)
        {
            ControlerGlobal.Instance.UpdatePublicationWithParameters(_timeoutPlayerDelay, _passwordInputField.text);
        }
        else
        {
            ControlerGlobal.Instance.UpdatePublicationWithParameters(_timeoutPlayerDelay, _hasNoPassword, _currentProject.publication);
        }
	}
	#endregion

	/// <summary>
	/// The 3D form and the VR form are exclusive and chosen from the mode at start; the default
	/// mail message is written through a delayed coroutine.
	/// </summary>
	void Start()
	{
		Debug.Log("Start Publication Page, active mode is : " + AbstractControler.Mode.ToString());

		_leftForm3DVPanel.SetActive(!(AbstractControler.Mode == UserMode.GenerateVR));
		_leftFormVRPanel.SetActive((AbstractControler.Mode == UserMode.GenerateVR));

		_textConfirmationMailSend.SetActive(false);

		StartCoroutine(Utils.TempoCoroutine(DefaultEmailMessage));
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			ChangeFieldWithTab();
		}
	}

	/// <summary>
	/// Overwrites the message field with no empty check, unlike SetPublishedUI.
	/// </summary>
	void DefaultEmailMessage()
	{
		_emailMessageInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MailMessagePremiumGenerate");
	}

    /// <summary>
    /// Reuses the NewPlayerInfo object across clicks and fills it with the viewer's name and
    /// documentId. It saves that info, clears the sequence id, and then switches to the model
    /// viewer scene after a delay.
    /// </summary>
    void InitializeAndCreateNewPlayerFromViewer()
    {
        if (_checkNewPlayerInfo == null)
        {
            _checkNewPlayerInfo = new NewPlayerInfo(_currentProject.name, ((ModelBackEndPlayer)_currentProject).documentId);
        }
        else
        {
            _checkNewPlayerInfo._name = _currentProject.name;
            _checkNewPlayerInfo._id = ((ModelBackEndPlayer)_currentProject).documentId;
        }

        My3DplayerManager.Instance.SaveNewPlayerInfo(_checkNewPlayerInfo._name, _checkNewPlayerInfo._id);

        GlobalModelManager.Instance.SetSequenceId(string.Empty);

        StartCoroutine(Utils.TempoCoroutine(() =>
        {
            // The current mode is saved before it is changed, so the previous mode stays available
            // after the scene switch.
            My3DplayerManager.Instance.PreviousMode = AbstractControler.Mode;
            AbstractControler.Mode = UserMode.ModelViewer;
            My3DplayerManager.Instance.OpenModelViewerScene(false);
        }, 5));
    }


        /// <summary>
        /// Does nothing when no header script is assigned.
        /// </summary>
        public void CheckInteractibilityLogoPublicationPageFirstTime()
    {
        if(_headerViewGenerateScript != null)
        {
            _headerViewGenerateScript.CheckLogoIsInteractable();
            _headerViewGenerateScript.CheckOnMouseOverLogo();
        }
    }
}
