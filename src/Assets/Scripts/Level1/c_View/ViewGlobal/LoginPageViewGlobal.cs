/*
 * Login page that restores saved credentials, can sign in automatically and forwards manual logins
 * to ControlerGlobal. On start it requests a background texture by URL, fills the fields from the
 * saved login and then either tries a login or hides the loading screen. While enabled it listens
 * for language changes so the right-hand panel layout is rebuilt after texts change length. Tab
 * and Return are handled to move focus and to submit.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoginPageViewGlobal : AbstractPageViewGlobal, IUpdateSelectedHandler {
    [SerializeField] private TMP_InputField _mailInputField;
    [SerializeField] private TMP_InputField _passwordInputField;
    [SerializeField] private Toggle _stayConnectedToggle;
    [SerializeField] private Button _ConnectButton;
    [SerializeField] private GameObject _wrongPasswordGameObject;
    [SerializeField] private RectTransform _rightPanelLayoutRectTransform;
    [SerializeField] private RawImage _my3DplayerBackgroundImage;

    #region MonoBehaviour
    private void OnEnable() {
        InternalLangManager.Instance.AddLanguageChangeDelegate(ForceUpdateLayoutRightPanel);
    }

    /// <summary>
    /// Unsubscribing here pairs with the subscription in OnEnable. The error label is also reset,
    /// so it is hidden the next time the page opens.
    /// </summary>
    private void OnDisable() {
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(ForceUpdateLayoutRightPanel);
        _wrongPasswordGameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start() {
        _wrongPasswordGameObject.SetActive(false);
        // The texture arrives through a callback, possibly after this page is gone, which is why
        // SetImageToTexture2D checks the image first.
        ResourcesManager.backendCommunicator.GetTexture2DByURL(EditorConfigConst.M3PURLDL + My3DplayerManager.Instance.my3DplayerBackgroundImage, (texture) => { SetImageToTexture2D(texture); });
        List<string> loginInfo = ControlerGlobal.Instance.GetSavedLoginAndPassword();
        bool stayConnected = ControlerGlobal.Instance.GetSavedStayConnectedValue();
        _stayConnectedToggle.Set(stayConnected, false);
        // Fewer than two stored values means there is nothing to restore, so the loading screen is
        // hidden at once.
        if (loginInfo.Count > 1) {
            _mailInputField.Set(loginInfo[0]);
            _passwordInputField.Set(loginInfo[1]);
            // Auto-login needs the stay-connected flag and both values non-empty. With a user
            // already set, neither a login nor HideLoadingScreen is called here. A flag that is on
            // but has an empty value hides the loading screen instead.
            if (stayConnected && loginInfo[0] != "" && loginInfo[1] != "") {
                if (GlobalModelManager.Instance.CurrentUser == null) {
                    ControlerGlobal.Instance.TryLogin(loginInfo[0], loginInfo[1]);
                }
            } else {
                ViewGlobal.Instance.HideLoadingScreen();
            }
        } else {
            ViewGlobal.Instance.HideLoadingScreen();
        }
        ForceUpdateLayoutRightPanel();
    }

    /// <summary>
    /// The coroutine runs on ResourcesManager rather than on this component, so it keeps running
    /// even if this page is deactivated before the frame ends.
    /// </summary>
    private void ForceUpdateLayoutRightPanel() {
        ResourcesManager.Instance.StartCoroutine(UpdateLayoutCoroutine());
    }

    private IEnumerator UpdateLayoutCoroutine() {
        // Waiting until end of frame lets the new texts update their sizes before the layout is
        // rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rightPanelLayoutRectTransform);
    }

    /// <summary>
    /// Called each frame while this object is selected. Tab moves focus from mail to password to
    /// the connect button, and Return clicks connect whichever field has focus.
    /// </summary>
    public void OnUpdateSelected(BaseEventData eventData) {
        if (Input.GetKeyDown(KeyCode.Tab)) {
            if (_mailInputField.isFocused) {
                _passwordInputField.ActivateInputField();
            } else if (_passwordInputField.isFocused) {
                _ConnectButton.Select();
            }
        } else if (Input.GetKeyDown(KeyCode.Return)) {
            _ConnectButton.onClick.Invoke();
        }
    }
    #endregion MonoBehaviour

    #region UiMethods
    public void OnLoginFail() {
        _wrongPasswordGameObject.SetActive(true);
    }

    public void OnConnectButtonClick() {
        ControlerGlobal.Instance.TryLogin(_mailInputField.text, _passwordInputField.text);
    }

    public void OnForgetPasswordClick() {
        // The flag passed is whether the mail begins with "m3p.".
        ControlerGlobal.Instance.OpenForgetPasswordUrl(_mailInputField.text.StartsWith("m3p."));
    }

    public void OnStayConnectedClick(bool isOn) {
        ControlerGlobal.Instance.SaveStayConnected(isOn);
    }
    #endregion UiMethods

    #region WebMethods
    /// <summary>
    /// A null texture or a destroyed image is ignored, since the download finishes asynchronously.
    /// </summary>
    private void SetImageToTexture2D(Texture2D texture) {
        if (texture != null && _my3DplayerBackgroundImage != null) {
            _my3DplayerBackgroundImage.texture = texture;
        }
    }
    #endregion WebMethods
}
