/*
 * Drives the publication page of the current project. UpdatePublication switches between the
 * published and unpublished layouts and records whether the organisation is unlimited. The
 * published layout fills the password, delay, code, link, QR code and iframe fields from the
 * project's publication. For player projects it also fills a sequence list; picking a sequence
 * sets _sequenceId and rebuilds the URL through GetPublicationUrl. Toggle and button handlers keep
 * _timeoutPlayerDelay and the password field in step until OnSaveButtonClick sends them to
 * ControlerGlobal. Popups open through PublicationPopupViewGlobal, and OnDisable clears the
 * fields, hides the popups and drops the chosen sequence.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZXing;
using ZXing.Common;
using Crosstales.FB;
using UnityEngine.Events;
using Newtonsoft.Json;


public class PublicationPageViewGlobal : AbstractPageViewGlobal
{
    [SerializeField] private TextMeshProUGUI _playerName;
    [SerializeField] private LanguageText _playerStateInfo;

    [SerializeField] private Toggle _checkboxAllUsers;
    [SerializeField] private Toggle _checkboxOnlyWithPassword;
    [SerializeField] private Toggle _checkboxBoxNoneDelay;
    [SerializeField] private Toggle _checkboxCheckBoxYesDelay;
    [SerializeField] private LanguageText _listdelayDays;

    [SerializeField] private TMP_InputField _publicationPasswordInputField;

    [SerializeField] private TMP_InputField _publicationLinkInputField;
    [SerializeField] private List<TMP_InputField> _publicationCodeInputField = new List<TMP_InputField>();
    [SerializeField] private TMP_InputField _publicationPlayerWebIntegrationInputField;
    [SerializeField] private RawImage _publicationQRCodeImage;
    [SerializeField] private TMP_InputField _emailInputField;

    [SerializeField] private GameObject _publishedPanel;
    [Header("Panel Support")]
    [SerializeField] private GameObject _pcPanel;
    [SerializeField] private GameObject _mobilesPanel;
    [SerializeField] private GameObject _vrPanel;

    [Space(10f)]
    [SerializeField] private GameObject _publicationButton;
    [SerializeField] private GameObject _unPublicationButton;
    [SerializeField] private GameObject _mailSentText;

    [SerializeField] private GenericListView _sequences;

    [SerializeField] private Button _downloadVRClientButton;
    [SerializeField] private Image _downloadVRClientIcon;
    [SerializeField] private TextMeshProUGUI _downloadVRClientText;
    [SerializeField] private LanguageText _publicationTitle;
    
    /// <summary>
    /// Set by the two layout methods; OnStateButtonClick uses it to choose between unpublishing and
    /// publishing.
    /// </summary>
    private bool _isPublished;

    /// <summary>
    /// Delay in days sent on save: -1 means no delay, otherwise it is 4, 7 or 30 as set by
    /// ChangeDayOnList.
    /// </summary>
    private int _timeoutPlayerDelay = -1;

    /// <summary>
    /// Chosen sequence, or -1 for none; when set, GetPublicationUrl appends it to the link.
    /// </summary>
    private int _sequenceId = -1;

    /// <summary>
    /// Taken from the current project type when the published layout is built; it decides the popup
    /// titles and whether the sequence list is filled.
    /// </summary>
    private bool _isPlayer = true;
    /// <summary>
    /// When false, VR and viewer downloads lead to the purchase page and the download button is
    /// greyed out.
    /// </summary>
    private bool _isUnlimitedOrga = true;


    [SerializeField] private PublicationPopupViewGlobal _publicationPopUp;

    private void OnDisable()
    {
        // Runs whenever the page is hidden, so a reopened page starts with empty fields, no delay
        // and no sequence.
        ResetInputField();
        _publicationPopUp.HideAllPopUp();
        _sequenceId = -1;
    }

    /// <summary>
    /// The layout is picked from project.published, and the title key depends on whether the
    /// project is a manual one.
    /// </summary>
    public void UpdatePublication(ModelBackEndAbstractPlayerManuel project, bool isUnlimitedOrganisation)
    {
        _playerName.text = project.name;
        if (project.published)
        {
            SetPublishedUI(project);
        }
        else
        {
            SetUnpublishedUI();
        }
        _publicationTitle.ChangeLanguageText(project.GetProjectType() == ProjectType.Manuel ? "INTERNALM3PSYSAZA_PublicationManualTitle" : "INTERNALM3PSYSAZA_PublicationTitle");
        _isUnlimitedOrga = isUnlimitedOrganisation;
        // The hover script on the download button is enabled only for organisations that are not
        // unlimited.
        _downloadVRClientButton.GetComponent<ShowHideUIOnMouseOver>().EnableDisableScript(!isUnlimitedOrganisation);
        if (!_isUnlimitedOrga)
        {
            // Greys the download icon and label to half intensity for limited organisations.
            _downloadVRClientIcon.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
            _downloadVRClientText.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Encodes the data with ZXing and copies the resulting bit matrix into a texture, black for
    /// set modules and white otherwise. Pixels are filled row by row, so index = y * width + x, and
    /// a 175 by 175 matrix gives 30625 colours. Point filtering keeps module edges sharp when the
    /// image is scaled.
    /// </summary>
    Texture2D GenerateBarcode(string data, BarcodeFormat format, int width, int height)
    {
        var writer = new MultiFormatWriter();
        BitMatrix bitMatrix = writer.encode(data, format, width, height);

        Color[] pixels = new Color[bitMatrix.Width * bitMatrix.Height];
        int index = 0;
        for (int y = 0; y < bitMatrix.Height; y++)
        {
            for (int x = 0; x < bitMatrix.Width; x++)
            {
                pixels[index++] = bitMatrix[x, y] ? Color.black : Color.white;
            }
        }

        var texture = new Texture2D(bitMatrix.Width, bitMatrix.Height);
        texture.filterMode = FilterMode.Point;
        texture.SetPixels(pixels);
        texture.Apply();

        return texture;
    }

    /// <summary>
    /// _isPlayer comes from GlobalModelManager's current project type. The link and QR code read
    /// the publication code from GlobalModelManager's current project, not from the argument.
    /// </summary>
    void SetPublishedUI(ModelBackEndAbstractPlayerManuel project)
    {
        _isPlayer = GlobalModelManager.Instance.CurrentProjectType == ProjectType.Player;
        ModelBackEndPublication publication = project.publication;
        _isPublished = true;
        _publishedPanel.SetActive(true);
        _publicationButton.SetActive(false);
        _unPublicationButton.SetActive(true);

        _playerStateInfo.ChangeLanguageText("INTERNALM3PSYSAZA_PublicationPublished");

        // A non-empty stored password selects the password-only toggle and shows the password in
        // the enabled field; an empty one selects all users and locks the field.
        if (publication.cryptedPassword != "")
        {
            _checkboxAllUsers.isOn = false;
            _checkboxOnlyWithPassword.isOn = true;
            _publicationPasswordInputField.interactable = true;
            _publicationPasswordInputField.text = publication.cryptedPassword;
        }
        else
        {
            _checkboxAllUsers.isOn = true;
            _checkboxOnlyWithPassword.isOn = false;
            _publicationPasswordInputField.interactable = false;
        }

        // The timeout is a millisecond count held as text and is converted to days, so "345600000"
        // becomes 4 and selects the 4-day entry. A non-empty timeout that is not exactly 4, 7 or
        // 30 days ticks the toggle but leaves the label and delay unchanged.
        if (publication.timeout != "")
        {
            _checkboxCheckBoxYesDelay.isOn = true;
            _checkboxBoxNoneDelay.isOn = false;
            ChangeDayOnList(System.TimeSpan.FromMilliseconds(double.Parse(publication.timeout)).TotalDays);
        }
        else
        {
            _checkboxCheckBoxYesDelay.isOn = false;
            _checkboxBoxNoneDelay.isOn = true;
        }
        foreach (TMP_InputField field in _publicationCodeInputField)
        {
            field.text = project.publication.pubCode;
        }
        _publicationLinkInputField.text = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode;
        // The QR code holds the base link without any sequence suffix, at 175 by 175 pixels.
        _publicationQRCodeImage.texture = GenerateBarcode(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode, BarcodeFormat.QR_CODE, 175, 175);

        UpdateUrlPublicationInAllField();
        // Only player projects get a sequence list.
        if (_isPlayer)
        {
            SetSequencesInList(project);
        }
    }

    /// <summary>
    /// Should be called each time the sequence id changes to keep updated publectio url in all fields
    /// </summary>
    void UpdateUrlPublicationInAllField()
    {
        // Puts the current URL in place of the "link" token in the iframe template. With code
        // "ABC" and sequence 12, the src becomes the base URL plus "ABC/12;autoload=true".
        _publicationPlayerWebIntegrationInputField.text = "<iframe src=\"link;autoload=true\" style=\"width:800px;height:600px;border:0\" allow=\"clipboard-read; clipboard-write\"></iframe>".Replace("link", GetPublicationUrl());
    }

    /// <summary>
    /// Leaves the published fields filled; the reset in OnDisable clears them.
    /// </summary>
    void SetUnpublishedUI()
    {
        _isPublished = false;
        _publishedPanel.SetActive(false);
        _unPublicationButton.SetActive(false);
        _publicationButton.SetActive(true);

        _playerStateInfo.ChangeLanguageText("INTERNALM3PSYSAZA_PublicationUnPublished");
    }

    void ResetInputField()
    {
        _publicationPasswordInputField.text = "";
        _publicationLinkInputField.text = "";
        foreach (TMP_InputField field in _publicationCodeInputField)
        {
            field.text = "";
        }
        // Puts the delay back to -1 (none); the chosen sequence is reset separately in OnDisable.
        _timeoutPlayerDelay = -1;
    }

    /// <summary>
    /// Only 4, 7 and 30 are recognised. Any other value leaves the label and _timeoutPlayerDelay
    /// unchanged, and OnYesToggleClick then falls back to 4 when no valid delay is set.
    /// </summary>
    void ChangeDayOnList(double days)
    {
        switch (days)
        {
            case 4:
                _listdelayDays.ChangeLanguageText("INTERNALM3PSYSAZA_Publication4");
                _timeoutPlayerDelay = 4;
                break;
            case 7:
                _listdelayDays.ChangeLanguageText("INTERNALM3PSYSAZA_Publication7");
                _timeoutPlayerDelay = 7;
                break;
            case 30:
                _listdelayDays.ChangeLanguageText("INTERNALM3PSYSAZA_Publication30");
                _timeoutPlayerDelay = 30;
                break;
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch. The first entry maps to -1 (no sequence) and the rest to the
    /// ids of the player's sequences or the manual's sequence containers; Initialize runs once all
    /// buttons are added.
    /// </summary>
    void SetSequencesInList(ModelBackEndAbstractPlayerManuel project)
    {
        _sequences.EmptyList();
        _sequences.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_PublicationNoSequence", () => { OnClickOnSequence(-1); });
        if(project.GetProjectType() == ProjectType.Player)
        {
            foreach (ModelBackEndSequence sequence in ((ModelBackEndPlayer)project).sequences)
            {
                // foreach gives each iteration its own variable, so each captured lambda keeps its
                // own sequence id.
                _sequences.AddButtonWithNameToList(sequence.name, () => { OnClickOnSequence(sequence.id); });
            }
        }
        else
        {
            foreach (ModelBackEndManuelSequenceContainer sequence in ((ModelBackEndManuel)project).sequencesContainer)
            {
                _sequences.AddButtonWithNameToList(sequence.name, () => { OnClickOnSequence(sequence.id); });
            }
        }
        _sequences.Initialize();
    }

    /// <summary>
    /// Selecting a sequence refreshes only the iframe field; the link field and QR code keep the
    /// base link.
    /// </summary>
    void OnClickOnSequence(int id)
    {
        _sequenceId = id;
        UpdateUrlPublicationInAllField();
    }

    string GetPublicationUrl()
    {
        // Code "ABC" with _sequenceId 12 gives the base plus "ABC/12"; with -1 the suffix is
        // empty.
        return EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode + (_sequenceId != -1 ? "/" + _sequenceId : "");
    }

    public void OnClickLogoHeader()
    {
        _publicationPopUp.HideAllPopUp();
    }

    /// <summary>
    /// Open PopUP
    /// </summary>
    public void OnClickPopUpMail()
    {
        // The mail field is cleared each time the mail popup is requested.
        _publicationPopUp.ShowHideMyContent(PublicationPageViewGlobal.PopUpType.Email, _isPlayer);
        ClearInputFieldMail();
    }

    public void OnClickPopUpSecurity()
    {
        _publicationPopUp.ShowHideMyContent(PublicationPageViewGlobal.PopUpType.Security, _isPlayer);
    }

    public void OnClickPopUpIntegration()
    {
        _publicationPopUp.ShowHideMyContent(PublicationPageViewGlobal.PopUpType.Integration, _isPlayer);
    }

    /// <summary>
    /// The popup accepts None and Share but shows nothing for them.
    /// </summary>
    public enum PopUpType
    {
        None,
        Email,
        Share,
        Security,
        Integration,
    }

    public void OnCloseButtonClick()
    {
        // In the VR and 3D generation modes the page returns home; in every other mode it opens
        // the sequences page of the current project.
        if(AbstractControler.Mode == UserMode.GenerateVR || AbstractControler.Mode == UserMode.Generate3D)
        {
            ControlerGlobal.Instance.OpenHomePage();
        }
        else
        {
            ControlerGlobal.Instance.OpenSequencesPageForCurrentProject();
        }
    }

    public void OnStateButtonClick()
    {
        if (_isPublished)
        {
            ControlerGlobal.Instance.UnPublicateCurrentPlayer();
        }
        else
        {
            ControlerGlobal.Instance.PublicateCurrentPlayer();
        }
    }

    public void OnShowPCPanelButtonClick()
    {
        _pcPanel.SetActive(true);
        _mobilesPanel.SetActive(false);
        _vrPanel.SetActive(false);
    }

    public void OnShowMobilePanelButtonClick()
    {
        _pcPanel.SetActive(false);
        _mobilesPanel.SetActive(true);
        _vrPanel.SetActive(false);
    }

    public void OnShowVrPanelButtonClick()
    {
        _pcPanel.SetActive(false);
        _mobilesPanel.SetActive(false);
        _vrPanel.SetActive(true);
    }

    public void OnAllUsersCheckBoxClick()
    {
        // The access toggles only lock or unlock the password field; OnSaveButtonClick reads the
        // toggle state again at save time.
        _publicationPasswordInputField.interactable = false;
    }

    public void OnOnlyPasswordCheckBoxClick()
    {
        _publicationPasswordInputField.interactable = true;

    }

    public void OnNoDelayCheckBoxClick()
    {
        // Choosing no delay blanks the day label and sets the delay to -1, which is the value save
        // sends.
        _listdelayDays.ChangeLanguageText("");
        _timeoutPlayerDelay = -1;

    }

    public void OnDaysButtonClick(int days)
    {
        ChangeDayOnList(days);
    }

    public void OnYesToggleClick()
    {
        // Turning the delay on without a valid day count selects 4 days.
        if (_timeoutPlayerDelay != 4 && _timeoutPlayerDelay != 7 && _timeoutPlayerDelay != 30)
        {
            //by default day time is 4
            ChangeDayOnList(4);
        }
    }

    public void CheckStateToggle()
    {
        if (!_checkboxCheckBoxYesDelay.isOn)
        {
            // Forces the yes-delay toggle on whenever it is off.
            _checkboxCheckBoxYesDelay.isOn = true;
        }
    }

    public void OnSaveButtonClick()
    {
        string password = _publicationPasswordInputField.text;
        // The password field's text is sent only when the password-only toggle is on; otherwise
        // the fixed literal below goes in its place. The delay is sent as is, with -1 meaning
        // none.
        if (_checkboxOnlyWithPassword.isOn)
        {
            ControlerGlobal.Instance.UpdatePublicationWithParameters(_timeoutPlayerDelay, password);

        }
        else
        {
            ControlerGlobal.Instance.UpdatePublicationWithParameters(_timeoutPlayerDelay, "<DEFAULT_PUBLICATION_PASSWORD>");

        }
    }

    void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Share and Email Button
    /// </summary>
    public void OnCopyLinkButtonClick()
    {
        // Copies the base link without any sequence suffix, unlike OnClickOpenLinkPlayerBrowser
        // and the integration code.
        ControlerGlobal.Instance.CopyTextToClipboard(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode);
    }

    public void OnCopyPublicationCodeButtonClick()
    {
        ControlerGlobal.Instance.CopyTextToClipboard(GlobalModelManager.Instance.CurrentProject.publication.pubCode);
    }
    public void OnRegenerateCodeButtonClick()
    {
        // The code is regenerated only after the user confirms the warning; cancelling does
        // nothing.
        ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", "INTERNALM3PSYSAZA_RegeneratePubCodeWarning", 
        () => { 
            ControlerGlobal.Instance.UpdatePublicationCodeForCurrentPlayer();
        },null,"INTERNALM3PSYSAZA_Cancel","INTERNALM3PSYSAZA_OKValider");
    }

    public void OnDownloadButtonClick(int Version)
    {
        // Version holds a UtilsVariables.DownloadVersion value as an int. For organisations that
        // are not unlimited, VRViewer and M3PViewer open the purchase page instead of a download.
        // Every other version, and every version for unlimited organisations, goes to
        // Utils.OpenDownloadLinkForVersion.
        if (!_isUnlimitedOrga)
        {
            if (Version == (int)UtilsVariables.DownloadVersion.VRViewer || Version == (int)UtilsVariables.DownloadVersion.M3PViewer)
            {
                string url = "https://www.shop.example/buy-viewer";
                OpenUrl(url);
                return;
            }
        }
        Utils.OpenDownloadLinkForVersion((UtilsVariables.DownloadVersion)Version);
    }

    public void OnClickOpenLinkPlayerBrowser()
    {
        OpenUrl(GetPublicationUrl());
    }

    public void OnSendEmailButtonClick()
    {
        string email = _emailInputField.text;
        bool areAllEmailValid = true;
        // A comma-separated list is checked address by address. CheckEmail runs before the &&, so
        // each invalid address shows its own error popup instead of the check stopping at the
        // first one.
        if(_emailInputField.text.Contains(","))
        {
            foreach (string currentMail in _emailInputField.text.Split(','))
            {
                areAllEmailValid = CheckEmail(currentMail) && areAllEmailValid;
            }
        }
        else
        {
            areAllEmailValid = CheckEmail(email);
        }

        // Sends only when the field is non-empty and every address passed; the confirmation text
        // then shows for 3 seconds.
        if (_emailInputField.text != "" & areAllEmailValid)
        {
            ControlerGlobal.Instance.SendPublicationMailForCurrentProject(_emailInputField.text);
            _mailSentText.SetActive(true);
            ClearInputFieldMail();
            StartCoroutine(HideMailConfirmation());
        }
    }

    /// <summary>
    /// Shows the bad-address popup as a side effect before returning false.
    /// </summary>
    public bool CheckEmail(string mail)
    {
        if (!Utils.IsValidEmail(mail))
        {
            AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_PublicationBadmailtitle", "INTERNALM3PSYSAZA_PublicationBadmail", null, "INTERNALM3PSYSAZA_Close");
            return false;
        }
        return true;
    }

    public void ClearInputFieldMail()
    {
        _emailInputField.text = "";
    }

    IEnumerator HideMailConfirmation()
    {
        yield return new WaitForSeconds(3);
        _mailSentText.SetActive(false);
    }

    public void OnCopyIntegrationCodeButtonClick()
    {
        // Builds the same iframe markup as UpdateUrlPublicationInAllField, so the two must change
        // together.
        ControlerGlobal.Instance.CopyTextToClipboard("<iframe src=\"link;autoload=true\" style=\"width:800px;height:600px;border:0\" allow=\"clipboard-read; clipboard-write\"></iframe>".Replace("link", GetPublicationUrl()));
    }
}
