/*
 * Drives one reusable popup window that many callers reconfigure. Each public Init or password
 * method first calls UpdateUIWithPopupType to pick a PopupType, which shows or hides the
 * serialized child objects and sets the main-button icon for that layout. The method then fills
 * the title, message and button labels from language ids and stores the callbacks to run. The
 * OnClick handlers are the button hooks: most hide the popup through AbstractView.AbstractInstance
 * and deactivate this object before invoking the stored callback. Callbacks and flags persist
 * between configurations, so each setup must assign every callback its layout uses. The password
 * section reuses the validate button either to hand back a new password or to check an entered
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MessagePopupView : AbstractWindowView
{

	/// <summary>
	/// Slots filled by the Init methods and read by the OnClick handlers. An Init overload that
	/// does not assign a slot leaves whatever an earlier configuration stored there, and every
	/// handler checks for null before invoking.
	/// </summary>
	private Callback _onValidateCallback, _onCancelCallback, _onThirdButtonCallback, _onCustomButtonCallback;
    private Callback<bool> _onCheckBoxCallback;

    /// <summary>
    /// Receives the text typed in the password field, as entered, when a PasswordSet popup is
    /// validated.
    /// </summary>
    private Callback<string> _onSetPasswordCallback;
    /// <summary>
    /// Run only when ComparePassword finds the hash of the typed text equal to
    /// _cryptedPasswordResult.
    /// </summary>
    private Callback _onGoodPasswordCallback;
    /// <summary>
    /// Used only by the yes and no buttons of the TwoMessagesFourButtons layout.
    /// </summary>
    private Callback _onYesCallback, _onNoCallback;

    [SerializeField]
    private LanguageText _messageText = null;

    [SerializeField]
    private LanguageText _messageTextSecondary = null;

    [SerializeField]
    private LanguageText _titleText = null;

    [SerializeField]
    private GameObject _passwordParent = null;

    [SerializeField]
    private TMP_InputField _passwordInputField = null;

    [SerializeField]
    private GameObject _badPassword = null;

    /// <summary>
    /// Row holding the validate, cancel and third buttons; UpdateUIWithPopupType hides it for the
    /// message-only and special grey/green layouts.
    /// </summary>
    [SerializeField]
    private GameObject _threeButtonsContainer = null;

    [SerializeField]
    private LanguageText _cancelText = null, _validateText = null;

    /// <summary>
    /// Icon on the validate button, swapped according to MainButtonIconType in
    /// UpdateUIWithPopupType.
    /// </summary>
    [SerializeField]
    private Image _validateImage = null;

    /// <summary>
    /// The cancel-side button; it is hidden for the single-button, message-only, exit and custom
    /// layouts.
    /// </summary>
    [SerializeField]
    private GameObject _secondButton = null;

    /// <summary>
    /// The first child of this object must carry the Toggle that UpdateUIWithPopupType presets.
    /// </summary>
    [SerializeField]
    private GameObject _checkBoxContainer = null;

    [SerializeField]
    private LanguageText _checkBoxText = null;

    [SerializeField]
    private GameObject _readableInputFieldParent = null;
    

    [SerializeField]
    private TMP_InputField _readableInputField = null;

    [SerializeField]
    private GameObject _thirdButton = null;

    [SerializeField]
    private LanguageText _thirdButtonText = null;

    [SerializeField]
    private GameObject _specialGreyGreenButtonsContainer = null;

    [SerializeField]
    private LanguageText _specialGreyButton1Text = null;

    [SerializeField]
    private LanguageText _specialGreyButton2Text = null;

    [SerializeField]
    private LanguageText _specialGreenButtonText = null;

    [SerializeField]
    private GameObject _twoButtonsContainer = null;

    //Used for Yes/No choice
    [SerializeField]
    private LanguageText _yesButtonText = null, _noButtonText = null;

    [SerializeField]
    private Sprite _checkValidateSprite = null, _continueSprite = null, _copyPasteSprite = null;


    /// <summary>
    /// Value compared in ComparePassword against Encryption.sha256_hash of the typed text.
    /// </summary>
    private string _cryptedPasswordResult;

    /// <summary>
    /// Read by OnClickValidatePopup so that a PasswordAsk popup stays open until ComparePassword
    /// succeeds.
    /// </summary>
    private PopupType _popupType = PopupType.Message2Buttons;
    private enum PopupType
    {
        Message2Buttons,
		Message1Buttons,
        MessageCustomButtonsCloseCrossButton,
		PasswordAsk,
		PasswordSet,
		MessageBeginButton,
        Message3Buttons,
        SpecialGreyGreenButton,
        SpecialGreyGreenGreyButton,
        InputFieldReadableOnlyOneButton,
        InputFieldReadableOnlyTwoButtons,
        MessageOnly,
        MessageOnlyWithCloseCrossButton,
        MessageExitButton,
        TwoMessagesFourButtons
    };

    /// <summary>
    /// Selects which sprite UpdateUIWithPopupType puts on the validate button; None clears the
    /// sprite.
    /// </summary>
    private enum MainButtonIconType
    {
        None,
        Validate,
        Continue,
        Copy
    };

    [SerializeField]
    private GameObject _exitButton = null;

    [SerializeField]
    private GameObject _validateButton = null;

    [SerializeField]
    private GameObject _closeButton = null;

    [Header("Custom Button component")]
    [SerializeField]
    private GameObject _customButton = null;

    [SerializeField]
    private LanguageText _customButtonText = null;

    [SerializeField]
    private Image _customButtonInsideImage = null;

    [SerializeField]
    private Image _customButtonIcon = null;

    /// <summary>
    /// When false, the cancel or grey button runs its callback but leaves the popup open. The
    /// grey/green setups derive it from doNotCloseOnClickOnGreyButton, and several other setups
    /// reset it to true.
    /// </summary>
    private bool _closePopupOnCancelButtonClick = true;

    /// <summary>
    /// Two-button confirmation: cancel closes because the flag is reset to true, and validate
    /// always closes, before each runs its callback.
    /// </summary>
    public void InitPopup(string titleId, string messageId, Callback validateCallback, Callback cancelCallback, string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        UpdateUIWithPopupType(PopupType.Message2Buttons);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _cancelText.ChangeLanguageText(cancelId);
        _validateText.ChangeLanguageText(validateId);
        _onValidateCallback = validateCallback;
        _onCancelCallback = cancelCallback;
        _closePopupOnCancelButtonClick = true;
    }

    public void InitPopup(string titleId, string messageId, Callback validateCallback, string validateId = "INTERNALM3PSYSAZA_Close")
    {
        UpdateUIWithPopupType(PopupType.Message1Buttons);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _validateText.ChangeLanguageText(validateId);
        _onValidateCallback = validateCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// Shows the title and message with every button row, exit, custom and close-cross button
    /// hidden.
    /// </summary>
    public void InitPopup(string titleId, string messageId)
    {
        UpdateUIWithPopupType(PopupType.MessageOnly);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
    }

    /// <summary>
    /// The message is resolved with linkId as an extra argument; this layout shows the exit button,
    /// whose handler calls Application.Quit.
    /// </summary>
    public void InitPopupWithExitButtonWithLink(string titleId, string messageId, string linkId)
    {
        UpdateUIWithPopupType(PopupType.MessageExitButton);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId, linkId);
    }

    public void InitPopupWithCloseCrossButton(string titleId, string messageId)
    {
        UpdateUIWithPopupType(PopupType.MessageOnlyWithCloseCrossButton);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
    }

    /// <summary>
    /// Shows the close cross and one custom button. Its tints are applied through ColorsHandler
    /// components that must exist on _customButton and _customButtonInsideImage. Clicking the
    /// button hides the popup and then runs customButtonCallBack.
    /// </summary>
    public void InitPopupWithCustomButtonAndCloseCrossButton(string titleId, string messageId, string customButtonTextId, Callback customButtonCallBack, Color32 customColorImageButon, Color customColorImageButonInside)
	{
        UpdateUIWithPopupType(PopupType.MessageCustomButtonsCloseCrossButton);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _customButtonText.ChangeLanguageText(customButtonTextId);
        _onCustomButtonCallback = customButtonCallBack;
        _customButton.GetComponent<ColorsHandler>().ApplyCustomColor(ColorsHandler.ApplyColorOn.Everything, customColorImageButon);
		_customButtonInsideImage.GetComponent<ColorsHandler>().ApplyCustomColor(ColorsHandler.ApplyColorOn.Everything, customColorImageButonInside);
    }

	/// <summary>
	/// Same layout as the single-button InitPopup, but the message is literal text set directly on
	/// the TextMeshProUGUI rather than a language id.
	/// </summary>
	public void InitPopupWithMessage(string titleId, string message, Callback validateCallback, string validateId = "INTERNALM3PSYSAZA_Close")
    {
        UpdateUIWithPopupType(PopupType.Message1Buttons);
        _titleText.ChangeLanguageText(titleId);
        _messageText.GetComponent<TextMeshProUGUI>().SetText(message);
        _validateText.ChangeLanguageText(validateId);
        _onValidateCallback = validateCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// Single-button layout plus the checkbox, preset to checkBoxIsOnAtStart; each new toggle value
    /// is forwarded through OnClickOnToggle.
    /// </summary>
    public void InitPopup(string titleId, string messageId, Callback validateCallback, string validateId = "INTERNALM3PSYSAZA_Close", Callback<bool> OnTickCheckBoxCallback = null, string checkBoxId = "INTERNALM3PSYSAZA_DoNotShowAgain", bool checkBoxIsOnAtStart = false)
    {
        UpdateUIWithPopupType(PopupType.Message1Buttons, true, checkBoxIsOnAtStart);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _validateText.ChangeLanguageText(validateId);
        _checkBoxText.ChangeLanguageText(checkBoxId);
        _onCheckBoxCallback = OnTickCheckBoxCallback;
        _onValidateCallback = validateCallback;
        _closePopupOnCancelButtonClick = true;
    }

    public void InitPopup(string titleId, string messageId, Callback validateCallback, string validateId = "INTERNALM3PSYSAZA_OKValider", Callback cancelCallback = null, string cancelId = "INTERNALM3PSYSAZA_Cancel", Callback<bool> OnTickCheckBoxCallback = null, string checkBoxId = "INTERNALM3PSYSAZA_DoNotShowAgain", bool checkBoxIsOnAtStart = false)
    {
        UpdateUIWithPopupType(PopupType.Message2Buttons, true, checkBoxIsOnAtStart);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _validateText.ChangeLanguageText(validateId);
        _cancelText.ChangeLanguageText(cancelId);
        _checkBoxText.ChangeLanguageText(checkBoxId);
        _onCheckBoxCallback = OnTickCheckBoxCallback;
        _onValidateCallback = validateCallback;
        _onCancelCallback = cancelCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// Three-button layout. The third button's handler always hides the popup, while cancel follows
    /// _closePopupOnCancelButtonClick, which is reset to true here.
    /// </summary>
    public void InitPopup(string titleId, string messageId, Callback validateCallback, string validateId = "INTERNALM3PSYSAZA_OKValider", Callback thirdButtonCallback = null, string thirdButtonId = "INTERNALM3PSYSAZA_OKValider", Callback cancelCallback = null, string cancelId = "INTERNALM3PSYSAZA_Cancel")
    {
        UpdateUIWithPopupType(PopupType.Message3Buttons);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _validateText.ChangeLanguageText(validateId);
        _cancelText.ChangeLanguageText(cancelId);
        _thirdButtonText.ChangeLanguageText(thirdButtonId);
        _onValidateCallback = validateCallback;
        _onCancelCallback = cancelCallback;
        _onThirdButtonCallback = thirdButtonCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// Single-button layout with the Continue icon and a fixed "do not show again" checkbox that
    /// starts unticked.
    /// </summary>
    public void InitPopupWithStartButton(string titleId, string messageId, Callback continueCallback, Callback<bool> OnTickCheckBoxCallback = null)
    {
        UpdateUIWithPopupType(PopupType.Message1Buttons, true, false, MainButtonIconType.Continue);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _validateText.ChangeLanguageText("INTERNALM3PSYSAZA_Begin");
        _onValidateCallback = continueCallback;
        _checkBoxText.ChangeLanguageText("INTERNALM3PSYSAZA_DoNotShowAgain");
        _onCheckBoxCallback = OnTickCheckBoxCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// Grey maps to the cancel slot and green to validate, so OnClickCancelPopup and
    /// OnClickValidatePopup serve them. With the default doNotCloseOnClickOnGreyButton=true, grey
    /// runs its callback without closing. When isMessageId is false, messageId is shown as literal
    /// text. The close cross is set after UpdateUIWithPopupType, overriding the hidden state it
    /// sets for this type.
    /// </summary>
    public void InitPopupSpecialGreyGreenButtons(string titleId, string messageId, Callback greyButtonCallback, string greyButtonTextId, Callback greenButtonCallback, string greenButtonTextId, bool doNotCloseOnClickOnGreyButton = true, bool isMessageId = true, bool closeButton = false)
    {
        UpdateUIWithPopupType(PopupType.SpecialGreyGreenButton);
        _titleText.ChangeLanguageText(titleId);

        if (isMessageId)
        {
            _messageText.ChangeLanguageText(messageId);
        }
        else
        {
            _messageText.GetComponent<TextMeshProUGUI>().SetText(messageId);
        }
        
        
        _specialGreyButton1Text.ChangeLanguageText(greyButtonTextId);
        _specialGreenButtonText.ChangeLanguageText(greenButtonTextId);

        _onValidateCallback = greenButtonCallback;
        _onCancelCallback = greyButtonCallback;

        _closePopupOnCancelButtonClick = !doNotCloseOnClickOnGreyButton;
        _closeButton.SetActive(closeButton);
    }

    /// <summary>
    /// The second grey button uses the third-button slot, so it always closes the popup, unlike the
    /// first grey button, which follows doNotCloseOnClickOnGreyButton.
    /// </summary>
    public void InitPopupSpecialWithOneGrayOneGreenAndAThirdGrayButtons(string titleId, string messageId, Callback greyButton1Callback, string greyButton1TextId, Callback greenButtonCallback, string greenButtonTextId, Callback greyButton2Callback, string greyButton2TextId, bool doNotCloseOnClickOnGreyButton = true)
    {
        UpdateUIWithPopupType(PopupType.SpecialGreyGreenGreyButton);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _specialGreyButton1Text.ChangeLanguageText(greyButton1TextId);
        _specialGreyButton2Text.ChangeLanguageText(greyButton2TextId);
        _specialGreenButtonText.ChangeLanguageText(greenButtonTextId);

        _onValidateCallback = greenButtonCallback;
        _onCancelCallback = greyButton1Callback;
        _onThirdButtonCallback = greyButton2Callback;

        _closePopupOnCancelButtonClick = !doNotCloseOnClickOnGreyButton;
    }

    /// <summary>
    /// Read-only field layout; copyPasteIcon picks the Copy icon, otherwise the Validate icon, and
    /// the checkbox stays hidden.
    /// </summary>
    public void InitPopupInputFieldReadOnlyWithOneButton(string titleId, string messageString, Callback buttonCallback, string buttonTextId, string inputfieldText, bool copyPasteIcon = true)
    {
        UpdateUIWithPopupType(PopupType.InputFieldReadableOnlyOneButton, false, false, copyPasteIcon ? MainButtonIconType.Copy : MainButtonIconType.Validate);
        _titleText.ChangeLanguageText(titleId);
        _messageText.GetComponent<TextMeshProUGUI>().SetText(messageString);
        _validateText.ChangeLanguageText(buttonTextId);
        _onValidateCallback = buttonCallback;
        _readableInputField.Set(inputfieldText);
    }

    /// <summary>
    /// Button 1 fills the validate slot and button 2 the cancel slot, both in the three-button row
    /// that this type keeps visible.
    /// </summary>
    public void InitPopupInputFieldReadOnlyWithTwoButtons(string titleId, string messageString, Callback button1Callback, string button1TextId, Callback button2Callback, string button2TextId, string inputfieldText, bool copyPasteIcon = true)
    {
        UpdateUIWithPopupType(PopupType.InputFieldReadableOnlyTwoButtons, false, false, copyPasteIcon ? MainButtonIconType.Copy : MainButtonIconType.Validate);
        _titleText.ChangeLanguageText(titleId);
        _messageText.GetComponent<TextMeshProUGUI>().SetText(messageString);
        _validateText.ChangeLanguageText(button1TextId);
        _onValidateCallback = button1Callback;
        _readableInputField.Set(inputfieldText);

        _onCancelCallback = button2Callback;
        _cancelText.ChangeLanguageText(button2TextId);
    }

    /// <summary>
    /// Yes and no always close before running their callbacks; grey and green reuse the cancel and
    /// validate slots as in the other grey/green layouts.
    /// </summary>
    public void InitPopupSpecialWithTwoMessagesAndFourButtons(string titleId, string messageId, string messageSecondaryId, Callback yesButtonCallback, string yesButtonTextId, Callback noButtonCallback, string noButtonTextId, Callback greyButtonCallback, string greyButtonTextId, Callback greenButtonCallback, string greenButtonTextId,  bool doNotCloseOnClickOnGreyButton = true)
    {
        UpdateUIWithPopupType(PopupType.TwoMessagesFourButtons);
        _titleText.ChangeLanguageText(titleId);
        _messageText.ChangeLanguageText(messageId);
        _messageTextSecondary.ChangeLanguageText(messageSecondaryId);
        _specialGreyButton1Text.ChangeLanguageText(greyButtonTextId);
        _specialGreenButtonText.ChangeLanguageText(greenButtonTextId);
        _yesButtonText.ChangeLanguageText(yesButtonTextId);
        _noButtonText.ChangeLanguageText(noButtonTextId);

        _onValidateCallback = greenButtonCallback;
        _onCancelCallback = greyButtonCallback;
        _onYesCallback = yesButtonCallback;
        _onNoCallback = noButtonCallback;
        _closePopupOnCancelButtonClick = !doNotCloseOnClickOnGreyButton;
    }

    /// <summary>
    /// Recomputes each toggled child from type alone, so the new layout does not depend on the
    /// previous one; _readableInputFieldParent and _specialGreyGreenButtonsContainer may be
    /// unassigned and are null-checked. Example: for Message1Buttons the three-button row and
    /// validate button show, while the second, third, exit, custom, close-cross buttons and the
    /// yes/no row are hidden.
    /// </summary>
    private void UpdateUIWithPopupType(PopupType type, bool checkBoxActive = false, bool checkBoxValue = false, MainButtonIconType iconMainButton = MainButtonIconType.Validate)
    {
        _popupType = type;
        if (_readableInputFieldParent != null)
            _readableInputFieldParent.SetActive(type == PopupType.InputFieldReadableOnlyOneButton || type == PopupType.InputFieldReadableOnlyTwoButtons);
        _passwordParent.SetActive(type == PopupType.PasswordAsk || type == PopupType.PasswordSet);
        _messageText.gameObject.SetActive(type != PopupType.PasswordAsk && type != PopupType.PasswordSet);
        _messageTextSecondary.gameObject.SetActive(type == PopupType.TwoMessagesFourButtons);
        _thirdButton.SetActive(type == PopupType.Message3Buttons);

        _threeButtonsContainer.SetActive(type != PopupType.TwoMessagesFourButtons && type != PopupType.SpecialGreyGreenButton && type != PopupType.SpecialGreyGreenGreyButton && type != PopupType.MessageOnly && type != PopupType.MessageExitButton && type != PopupType.MessageOnlyWithCloseCrossButton);
        _secondButton.SetActive(!(type == PopupType.Message1Buttons || type == PopupType.InputFieldReadableOnlyOneButton || type == PopupType.MessageOnly || type == PopupType.MessageExitButton || type == PopupType.MessageOnlyWithCloseCrossButton || type == PopupType.MessageCustomButtonsCloseCrossButton));
        _exitButton.SetActive(type == PopupType.MessageExitButton);
        _customButton.SetActive(type == PopupType.MessageCustomButtonsCloseCrossButton);
        _twoButtonsContainer.SetActive(type == PopupType.TwoMessagesFourButtons);

        _closeButton.SetActive(type == PopupType.MessageOnlyWithCloseCrossButton || type == PopupType.MessageCustomButtonsCloseCrossButton);

        // Validate is re-shown on every call because the exit and custom layouts hide it here. For
        // those two layouts the row, turned off a few lines above, is turned back on.
        _validateButton.SetActive(true);
        if (type == PopupType.MessageExitButton || type == PopupType.MessageCustomButtonsCloseCrossButton)
        {
            _validateButton.SetActive(false);
            _threeButtonsContainer.SetActive(true);
        }

        if (_specialGreyGreenButtonsContainer != null)
        {
            _specialGreyGreenButtonsContainer.SetActive(type == PopupType.SpecialGreyGreenButton || type == PopupType.SpecialGreyGreenGreyButton || type == PopupType.TwoMessagesFourButtons);
            // The second grey button is toggled through the parent object of its text and is shown
            // only for the grey-green-grey layout.
            _specialGreyButton2Text.transform.parent.gameObject.SetActive(type == PopupType.SpecialGreyGreenGreyButton);
        }

        // Password layouts start with an empty field and the bad-password marker hidden, so a
        // previous attempt does not carry over.
        if (type == PopupType.PasswordAsk || type == PopupType.PasswordSet)
        {
            _passwordInputField.placeholder.GetComponent<LanguageText>().ChangeLanguageText("INTERNALM3PSYSAZA_AddPassword");
            _badPassword.gameObject.SetActive(false);
            _passwordInputField.Set("");
        }

        switch (iconMainButton)
        {
            case MainButtonIconType.Validate:
                _validateImage.sprite = _checkValidateSprite;
                break;
            case MainButtonIconType.Continue:
                _validateImage.sprite = _continueSprite;
                break;
            case MainButtonIconType.Copy:
                _validateImage.sprite = _copyPasteSprite;
                break;
            case MainButtonIconType.None:
                _validateImage.sprite = null;
                break;
        }
        _checkBoxContainer.SetActive(checkBoxActive);

        if (checkBoxActive)
        {
            // Relies on the Toggle sitting on the container's first child.
            _checkBoxContainer.transform.GetChild(0).GetComponent<Toggle>().isOn = checkBoxValue;
        }
    }

    /// <summary>
    /// A PasswordAsk popup stays open so ComparePassword can show the bad-password marker; every
    /// other type hides before the callback runs. For PasswordSet the callback is SetNewPassword,
    /// which reads the field text after the object has been deactivated.
    /// </summary>
    public void OnClickValidatePopup()
    {
        if(_popupType != PopupType.PasswordAsk)
        {
            AbstractView.AbstractInstance.HideMessagePopup();
            gameObject.SetActive(false);
        }
        if (_onValidateCallback != null)
        {
            _onValidateCallback();
        }
    }

    /// <summary>
    /// The callback runs even when the popup stays open, which is how grey buttons act without
    /// closing.
    /// </summary>
    public void OnClickCancelPopup()
    {
        if (_closePopupOnCancelButtonClick)
        {
            AbstractView.AbstractInstance.HideMessagePopup();
            gameObject.SetActive(false);
        }
        if (_onCancelCallback != null)
        {
            _onCancelCallback();
        }
    }

    public void OnClickThirdButtonPopup()
    {
        AbstractView.AbstractInstance.HideMessagePopup();
        gameObject.SetActive(false);
        if (_onThirdButtonCallback != null)
        {
            _onThirdButtonCallback();
        }
    }

    public void OnClickCustomButtonPopup()
    {
        AbstractView.AbstractInstance.HideMessagePopup();
        gameObject.SetActive(false);
        if (_onCustomButtonCallback != null)
        {
            _onCustomButtonCallback();
        }
    }

    /// <summary>
    /// Forwards the checkbox value to the stored checkbox callback when one is set.
    /// </summary>
    public void OnClickOnToggle(bool value)
    {
        if (_onCheckBoxCallback != null)
        {
            _onCheckBoxCallback(value);
        }
    }

    /// <summary>
    /// Quits the application directly; no stored callback runs.
    /// </summary>
    public void OnClickExitButtonPopup()
    {
        Application.Quit();
    }

    public void OnClickYesButtonPopup()
    {
        AbstractView.AbstractInstance.HideMessagePopup();
        this.gameObject.SetActive(false);
        if (_onYesCallback != null)
        {
            _onYesCallback();
        }
    }

    public void OnClickNoButtonPopup()
    {
        AbstractView.AbstractInstance.HideMessagePopup();
        this.gameObject.SetActive(false);
        if (_onNoCallback != null)
        {
            _onNoCallback();
        }
    }

    /// <summary>
    /// Only deactivates this object; unlike the other handlers, it neither calls HideMessagePopup
    /// nor runs a callback.
    /// </summary>
    public void OnClickCloseButton()
    {
        gameObject.SetActive(false);
    }

    #region Use of password

    /// <summary>
    /// first time show popup to define a password
    /// </summary>     
    public void SetPasswordPopup(string titleId, Callback<string> onSetPasswordCallback, string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        // Validate is routed to SetNewPassword, and cancel has no callback, so cancelling only
        // closes. The title text is left as it was.
        UpdateUIWithPopupType(PopupType.PasswordSet);
        _cancelText.ChangeLanguageText(cancelId);
        _validateText.ChangeLanguageText(validateId);
        _onValidateCallback = SetNewPassword;
        _onCancelCallback = null;
        _closePopupOnCancelButtonClick = true;
        _onSetPasswordCallback = onSetPasswordCallback;
    }

    /// <summary>
    /// Passes the field text exactly as typed to the caller's callback.
    /// </summary>
    private void SetNewPassword()
    {
        if (_onSetPasswordCallback != null)
        {
            _onSetPasswordCallback(_passwordInputField.text);
        }
    }

    /// <summary>
    /// second time enter password
    /// </summary>     
    /// <param name="cryptedPasswordToEnter">crypted input password - so that we don't save password in clear on the computer</param>
    public void AskPasswordPopup(string titleId, string cryptedPasswordToEnter, Callback goodPasswordCallback, Callback cancelCallback, string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        // Stores the expected hash and routes validate to ComparePassword, so the validate click
        // does not close the popup by itself.
        UpdateUIWithPopupType(PopupType.PasswordAsk);
        _titleText.ChangeLanguageText(titleId);
        _cryptedPasswordResult = cryptedPasswordToEnter;
        _cancelText.ChangeLanguageText(cancelId);
        _validateText.ChangeLanguageText(validateId);
        _onValidateCallback = ComparePassword;
        _onCancelCallback = cancelCallback;
        _onGoodPasswordCallback = goodPasswordCallback;
        _closePopupOnCancelButtonClick = true;
    }

    /// <summary>
    /// On a match, runs the good-password callback and then deactivates the object without calling
    /// HideMessagePopup. On a mismatch, the popup stays open with the marker shown and the typed
    /// text kept.
    /// </summary>
    private void ComparePassword()
    {
        if (Encryption.sha256_hash(_passwordInputField.text) == _cryptedPasswordResult)
        {
            if (_onGoodPasswordCallback != null)
            {
                _onGoodPasswordCallback();
            }
            this.gameObject.SetActive(false);
        }
        else
        {
            _badPassword.SetActive(true);
        }
    }
    #endregion
}
