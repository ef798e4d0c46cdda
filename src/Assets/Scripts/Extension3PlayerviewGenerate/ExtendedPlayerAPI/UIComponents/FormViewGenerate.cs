/*
 * Runs the share form shown after a model conversion: SetForm wires the share callback, hides the
 * recipient field and button that do not belong to the current user mode, and fills default title
 * and message. Each edit handler stores its input and calls CheckPossibleShareOrView, which
 * enables or swaps the share and view buttons from three flags: converted, title present and
 * recipients valid. SetIsConverted is what sets the converted flag, so no button is enabled before
 * it runs. OnClickShare and OnClickView write the mail data into the generate information and then
 * call the stored callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FormViewGenerate : MonoBehaviour
{
    [SerializeField]
    private GameObject _successConvertionPageGO;
    [SerializeField]
    private GameObject _VRMessageGO;
    [SerializeField]
    private GameObject _3DMessageGO;
    [SerializeField]
    private TextMeshProUGUI _convertedObjectNameTMP;
    [SerializeField]
    private TMP_InputField _recipientVRInputField;
    [SerializeField]
    private TMP_InputField _recipient3DInputField;
    [SerializeField]
    private TextMeshProUGUI _senderTMP;
    [SerializeField]
    private TMP_InputField _titleTMPInputField;
    [SerializeField]
    private TMP_InputField _messageTMPInputField;

    [SerializeField]
    private Button _shareButton;
    [SerializeField]
    private Button _viewButton;

    [SerializeField]
    private GameObject _invalidEmailAddress;

    private bool _titleChanged;
    private bool _messageChanged;

    private bool _isRecipientsValid;
    private bool _isTitle;
    private bool _isConverted;

    private string _recipients;
    private string _title;
    private string _message;

    private Callback _onClickShareButton;

    /// <summary>
    /// Set the form :
    /// set the sender text with the current user email
    /// set the default title and description messages
    /// </summary>
    /// <param name="shareCallback">callback to socia share</param>
    public void SetForm(Callback shareCallback)
    {
        _onClickShareButton = shareCallback;

        // In Generate3D only the 3D recipient field and the share button remain; in GenerateVR
        // only the VR recipient field and the view button remain, and the share button may come
        // back later through CheckPossibleShareOrView.
        switch (AbstractControler.Mode)
        {
            case UserMode.Generate3D:
                _recipientVRInputField.gameObject.SetActive(false);
                _viewButton.gameObject.SetActive(false);
                break;
            case UserMode.GenerateVR:
                _recipient3DInputField.gameObject.SetActive(false);
                _shareButton.gameObject.SetActive(false);
                break;
            default:
                Debug.LogError("The current User Mode is not set");
                break;
        }

        if (GlobalModelManager.Instance.CurrentUser != null)
        {
            _senderTMP.text = GlobalModelManager.Instance.CurrentUser.email;
        }
        _titleTMPInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultTitle");
        // The default message has its date replaced by today's date plus four days; for example,
        // if today is the 10th, the 14th is inserted.
        _messageTMPInputField.text = Utils.ReplaceDateInText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultDescriptionFreemium"), DateTime.Now.Date.AddDays(4d));

        // Registered so defaults follow a language change; it is removed again in OnClickShare and
        // OnClickView.
        InternalLangManager.Instance.AddLanguageChangeDelegate(UpdateOnLanguageTextUpdate);
        _titleChanged = false;
        _messageChanged = false;
    }

    /// <summary>
    /// Check if the tab key is pressed to change to the next input field recipient->title->message->share if available
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            ChangeFieldWithTab();
        }
    }

    /// <summary>
    /// Shift the field with the tab key
    /// In the case where a requested field is inaccessible, stay in the current field, and the tab is transparent for the user
    /// </summary>
    private void ChangeFieldWithTab()
    {
        // Tab order is recipient, then title, then message, then the share button or else the view
        // button; from any other focus, including a button, focus returns to the recipient field
        // of the current mode.
        if (_recipientVRInputField.isFocused || _recipient3DInputField.isFocused)
        {
            _titleTMPInputField.ActivateInputField();
            // Together with the caret assignment, this puts the caret after the existing text
            // instead of selecting it, so the user can keep typing.
            _titleTMPInputField.MoveTextEnd(true);
            _titleTMPInputField.caretPosition = _titleTMPInputField.text.Length;
            _titleTMPInputField.ForceLabelUpdate();
        }
        else if (_titleTMPInputField.isFocused)
        {
            _messageTMPInputField.ActivateInputField();
            _messageTMPInputField.MoveTextEnd(true);
            _messageTMPInputField.caretPosition = _messageTMPInputField.text.Length;
            _messageTMPInputField.ForceLabelUpdate();
        }
        else if (_messageTMPInputField.isFocused)
        {
            if (_shareButton.IsActive())
            {
                _shareButton.Select();
            }
            else if (_viewButton.IsActive())
            {
                _viewButton.Select();
            }
        }
        else
        {
            if (ControllerGenerate.Instance.GetUserMode == UserMode.GenerateVR)
            {
                _recipientVRInputField.ActivateInputField();
                _recipientVRInputField.MoveTextEnd(true);
                _recipientVRInputField.caretPosition = _recipientVRInputField.text.Length;
                _recipientVRInputField.ForceLabelUpdate();
            }
            else if (ControllerGenerate.Instance.GetUserMode == UserMode.Generate3D)
            {
                _recipient3DInputField.ActivateInputField();
                _recipient3DInputField.MoveTextEnd(true);
                _recipient3DInputField.caretPosition = _recipient3DInputField.text.Length;
                _recipient3DInputField.ForceLabelUpdate();
            }
        }
    }

    /// <summary>
    /// Call to check if sharing is enabled and save the inputs
    /// </summary>
    /// <param name="title">the string value of the title input</param>
    public void OnTitleInputFieldChange(string title)
    {
        _titleChanged = true;
        _title = title;
        // An empty or null title clears _isTitle, which turns sharing off in
        // CheckPossibleShareOrView.
        if (string.IsNullOrEmpty(_title))
        {
            _isTitle = false;
        }
        else
        {
            _isTitle = true;
        }
        CheckPossibleShareOrView();


    }

    /// <summary>
    /// Call to check if sharing is enabled and save the inputs
    /// </summary>
    /// <param name="recipients">the string value of the recipients input</param>
    public void OnRecipientsInputFieldChange(string recipients)
    {
        _recipients = recipients;

        _recipients = _recipients.Replace(';', ',');
        _recipients = _recipients.Replace(" ", "");

        CheckMailValid(_recipients);

        CheckPossibleShareOrView();
    }

    /// <summary>
    /// Call to check if sharing is enabled and save the inputs
    /// </summary>
    /// <param name="message">the string value of the message input</param>
    public void OnMessageInputFieldChange(string message)
    {
        _message = message;
        _messageChanged = true;
        CheckPossibleShareOrView();
    }

    private void UpdateOnLanguageTextUpdate()
    {
        // Only fields the user has not edited get the new language's default text, so typed
        // content is kept.
        if (!_titleChanged)
        {
            _titleTMPInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultTitle");
            _titleChanged = false;
        }
        if (!_messageChanged)
        {
            _messageTMPInputField.text = Utils.ReplaceDateInText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultDescriptionFreemium"), DateTime.Now.Date.AddDays(4d));
            _messageChanged = false;
        }
    }

    /// <summary>
    /// Callback on button share/view clicked
    /// </summary>
    public void OnClickShare()
    {
        if (_onClickShareButton != null)
        {
            ModelGenerate.GenerateInformation generateInformation = ControllerGenerate.Instance.GetGenerateInformation();
            // Uses the values last stored by the change handlers; an empty string is used as the
            // sender when there is no current user.
            generateInformation.SetMailData(_title, _message, _recipients, GlobalModelManager.Instance.CurrentUser != null ? GlobalModelManager.Instance.CurrentUser.email : "");
            ControllerGenerate.Instance.SetGenerateInformation(generateInformation);
            InternalLangManager.Instance.RemoveLanguageChangeDelegate(UpdateOnLanguageTextUpdate);
            _onClickShareButton();
        }
    }

    public void OnClickView()
    {
        if (_onClickShareButton != null)
        {
            ModelGenerate.GenerateInformation generateInformation = ControllerGenerate.Instance.GetGenerateInformation();
            // Viewing sends an empty recipient list, unlike OnClickShare.
            generateInformation.SetMailData(_title, _message, "", GlobalModelManager.Instance.CurrentUser != null ? GlobalModelManager.Instance.CurrentUser.email : "");
            ControllerGenerate.Instance.SetGenerateInformation(generateInformation);
            InternalLangManager.Instance.RemoveLanguageChangeDelegate(UpdateOnLanguageTextUpdate);
            _onClickShareButton();
        }
    }

    /// <summary>
    /// Simple method to check if the recipients value is valid, can be called at every char input
    /// </summary>
    /// <param name="recipients">the string value of recipients</param>
    private void CheckMailValid(string recipients)
    {
        _invalidEmailAddress.SetActive(false);
        if (recipients.Contains(",") || recipients.Contains(";"))
        {
            foreach (string recipient in recipients.Split(new char[] { ',', ';' }))
            {
                if (Utils.IsValidEmail(recipient))
                {
                    _isRecipientsValid = true;
                }
                else
                {
                    _isRecipientsValid = false;
                    return;
                }
            }
        }
        else
        {
            _isRecipientsValid = Utils.IsValidEmail(recipients);
        }
    }

    /// <summary>
    /// Callback calls on field input end edit to display or not any warning if the recipients are not valid
    /// </summary>
    /// <param name="recipients">the string value of recipients</param>
    public void OnEndEditCheckValidEmail(string recipients)
    {
        // An empty field hides the warning and outline even though _isRecipientsValid may be
        // false, so the warning appears only for text that was typed.
        if (recipients.Length == 0 || _isRecipientsValid)
        {
            _invalidEmailAddress.SetActive(false);
            if (ControllerGenerate.Instance.GetUserMode == UserMode.GenerateVR)
            {
                _recipientVRInputField.gameObject.GetComponent<CustomOutline>().enabled = false;
            }
            else if (ControllerGenerate.Instance.GetUserMode == UserMode.Generate3D)
            {
                _recipient3DInputField.gameObject.GetComponent<CustomOutline>().enabled = false;
            }
        }
        else
        {
            _invalidEmailAddress.SetActive(true);
            if (ControllerGenerate.Instance.GetUserMode == UserMode.GenerateVR)
            {
                _recipientVRInputField.gameObject.GetComponent<CustomOutline>().enabled = true;
            }
            else if (ControllerGenerate.Instance.GetUserMode == UserMode.Generate3D)
            {
                _recipient3DInputField.gameObject.GetComponent<CustomOutline>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Check if the sharing of the generated file is possible
    /// </summary>
    private void CheckPossibleShareOrView()
    {
        switch (AbstractControler.Mode)
        {
            case UserMode.Generate3D:
                // Share becomes clickable only once all three conditions hold: converted, title
                // present and recipients valid.
                if (_isConverted && _isTitle && _isRecipientsValid)
                {
                    if (!_shareButton.IsInteractable())
                    {
                        _shareButton.interactable = true;
                    }
                }
                else if (_isConverted && _isTitle && !_isRecipientsValid || !_isConverted || !_isTitle)
                {
                    if (_shareButton.IsInteractable())
                    {
                        _shareButton.interactable = false;
                    }
                }
                break;
            case UserMode.GenerateVR:
                // In VR mode valid recipients replace the view button with the share button; with
                // converted and titled but invalid recipients the view button comes back; if not
                // converted or without a title, neither button is changed.
                if (_isConverted && _isTitle && _isRecipientsValid)
                {
                    if (!_shareButton.gameObject.activeSelf && _viewButton.gameObject.activeSelf)
                    {
                        _shareButton.gameObject.SetActive(true);
                        _viewButton.gameObject.SetActive(false);
                    }

                    if (!_shareButton.IsInteractable())
                    {
                        _shareButton.interactable = true;
                    }
                }
                else if (_isConverted && _isTitle && !_isRecipientsValid)
                {
                    if (_shareButton.gameObject.activeSelf && !_viewButton.gameObject.activeSelf)
                    {
                        _shareButton.gameObject.SetActive(false);
                        _viewButton.gameObject.SetActive(true);
                    }
                    if (!_viewButton.IsInteractable())
                    {
                        _viewButton.interactable = true;
                    }
                }
                break;
            default:
                Debug.LogError("The current User Mode is not set");
                break;
        }



    }

    /// <summary>
    /// Callback calls when the model information is return from the model convertor prefab after the conversion
    /// </summary>
    public void SetIsConverted()
    {
        // The flag is set before the check so the buttons can turn on right away when title and
        // recipients are already valid.
        _isConverted = true;
        CheckPossibleShareOrView();

        _successConvertionPageGO.SetActive(true);

        if (ControllerGenerate.Instance.GetUserMode == UserMode.Generate3D)
        {
            _3DMessageGO.SetActive(true);
            _VRMessageGO.SetActive(false);
        }
        else if (ControllerGenerate.Instance.GetUserMode == UserMode.GenerateVR)
        {
            _3DMessageGO.SetActive(false);
            _VRMessageGO.SetActive(true);
        }

        ModelGenerate.GenerateInformation generateInformation = ControllerGenerate.Instance.GetGenerateInformation();
        _convertedObjectNameTMP.text = generateInformation.AssemblyName;

        if (!_titleChanged)
        {
            // An unedited title becomes the default title followed by a space and the assembly
            // name.
            _titleTMPInputField.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultTitle") + " " + generateInformation.AssemblyName;
            _titleChanged = false;
        }
    }
}
