/*
 * A footer with two buttons. SetUpButtons gives each button a language ID and a callback, and each
 * click calls its own callback. A null callback is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomButtonSettingMenuExternalView : MonoBehaviour
{
    [Header("Button and languageID")]
    [SerializeField]
    private Button _leftButton;
    [SerializeField]
    private LanguageText _leftButtonText;
    [SerializeField]
    private Button _rightButton;
    [SerializeField]
    private LanguageText _rightButtonText;


    private Callback _onClickLeftButton;
    private Callback _onClickRightButton;

    private void OnClickLeftButton()
    {
        if (_onClickLeftButton != null)
        {
            _onClickLeftButton?.Invoke(); 
        }
    }
    private void OnClickRightButton()
    {
        if (_onClickRightButton != null)
        {
            _onClickRightButton?.Invoke();
        }
    }

    public void SetUpButtons(string textContentLeftButton, Callback callbackLeftButton, string textContentRightButton, Callback callbackRightButton)
    {
        // The strings passed in become LanguageID values on the LanguageText components. They are
        // not set directly as the button's display text.
        _leftButtonText.LanguageID = textContentLeftButton;
        _onClickLeftButton = callbackLeftButton;
        _leftButton.onClick.AddListener(OnClickLeftButton);
        _rightButtonText.LanguageID = textContentRightButton;
        _onClickRightButton = callbackRightButton;
        _rightButton.onClick.AddListener(OnClickRightButton);
    }
}
