/*
 * Drives the header bar of the global view: it shows the signed-in user's name and forwards header
 * button clicks to ControlerGlobal. One popup object acts as the account menu. Its open button
 * toggles it, and the disconnect and profile actions close it after forwarding. While a download
 * is shown, the home button and its tooltip are disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderViewGlobal : AbstractPageViewGlobal {
    [SerializeField] private TextMeshProUGUI _nameProfile;
    [SerializeField] private GameObject _popup;
    [SerializeField] private GameObject _downloadFatClientPanel;
    [SerializeField] private Button _homeButton;
    [SerializeField] private ShowHideUIOnMouseOver _homeButtonTooltip;

    /// <summary>
    /// Shows first and last name joined by a space when either one is set, so a lone first name
    /// still appears with a trailing space. Otherwise it falls back to the email. Without a current
    /// user the label is left unchanged.
    /// </summary>
    public void InitHeader() {
        if (GlobalModelManager.Instance.CurrentUser != null) {
            if (!string.IsNullOrEmpty(GlobalModelManager.Instance.CurrentUser.firstname) || !string.IsNullOrEmpty(GlobalModelManager.Instance.CurrentUser.lastname)) {
                _nameProfile.SetText(GlobalModelManager.Instance.CurrentUser.firstname + " " + GlobalModelManager.Instance.CurrentUser.lastname);
            } else {
                _nameProfile.SetText(GlobalModelManager.Instance.CurrentUser.email);
            }
        }
    }

    #region UIMethods
    public void OnDeconnectButtonClick() {
        ControlerGlobal.Instance.OnDeconnectHeader();
        _popup.SetActive(false);
    }

    public void OnProfileButtonClick() {
        ControlerGlobal.Instance.OpenProfilePage();
        _popup.SetActive(false);
    }

    public void OnHomeButtonClick() {
        // The media-removal request is sent before the home page opens, so it comes first in the
        // order of controller calls.
        ExternDialControler.Instance.AskForRemoveMedia();
        ControlerGlobal.Instance.OpenHomePage();
    }

    public void OnPopupOpenClick() {
        _popup.SetActive(!_popup.activeSelf);
    }

    public void OnClickDownloadFatClient() {
        ControlerGlobal.Instance.OpenPcEditorDownloadPopup();
    }

    /// <summary>
    /// The pointer-exit call hides any tooltip showing now, before the component is disabled, so it
    /// is not left on screen while the home button is locked.
    /// </summary>
    public void UpDateDowload(bool show) {
        _homeButton.interactable = !show;
        _homeButtonTooltip.OnPointerExit(null);
        _homeButtonTooltip.enabled = !show;
    }

    public void OnClickOnOptionsButtonGlobal() {
        ControlerGlobal.Instance.OpenOptionsPopupGlobal();
    }
    #endregion UIMethods
}
