/*
 * Controls the viewer's header: it shows or hides the return button and the advanced-settings plus
 * button according to My3DplayerManager's advanced-mode flag, moves header buttons, and plays
 * notifications. Button callbacks open the options popup, log a statistic and open the
 * documentation, or switch from the minimal menu to the global menu.
 */
using UnityEngine;

using UnityEngine.UI;

public class HeaderViewExternalViewer : AbstractWindowView
{

    [SerializeField] private Animator _notificationAnimator;
    [SerializeField] private LanguageText _notificationLanguageText;
    [SerializeField] private GameObject _notificationGameObject;
    [SerializeField] private RectTransform _optionButtonRectTransform;
    [SerializeField] private GameObject _returnButton;
    [SerializeField] private GameObject _plusButtonSettingMenu;
    [SerializeField] private RectTransform _helpButtonRectTransform;

    /// <summary>
    /// The return button's offset from the tree view. MoveReturnButtonWithTreeView adds the tree
    /// width to x and keeps y, so a width of 250 places the button at (280, -30).
    /// </summary>
    private Vector2 _defaultPositionReturnButton = new Vector2(30, -30);

    #region Inits

    public void Initialisation()
    {
        ShowHideReturnButton(true);
        // Only hides the plus button when advanced mode is off and never activates it;
        // SwitchAdvancedMode sets it both ways.
        if (!My3DplayerManager.Instance.ExternalViewerAdvancedMode)
        {
            _plusButtonSettingMenu.SetActive(false);
        }
    }
    #endregion
    #region Callbacks

    public void OnClickOnOptionsButton()
    {
        AbstractView.AbstractInstance.ShowOptionsPopup();
    }

    public void OnClickOnHelpButton()
    {
        My3DplayerManager.Instance.SendStatistic("Open help");
        Utils.OpenURLInNewTab(My3DplayerManager.Instance.my3DplayerDocumentation);
    }

    public void OnClickSwitchMinimalToGlobal()
    {
        ViewExternalViewer.Instance.SwitchBetweenGlobalMenuAndMinimalMenu(true, SettingsMenuExternalView.ExternalSettingPagePanel.None, false);
        // The plus button is hidden once the global menu is shown.
        ShowHidePlusButtonSettingMenuMenu(false);
    }

    public void ShowNotification(string textId)
    {
        // The text is set before the trigger so the animation plays with the new message.
        _notificationLanguageText.ChangeLanguageText(textId, null);
        _notificationAnimator.SetTrigger("Show");
    }

    public void MovePositionButtonHeader(bool isDefaultPosition = true)
    {
        // The non-default positions shift both buttons 325 units left (-55 to -380 and -110 to
        // -435) and keep them 55 units apart.
        _optionButtonRectTransform.anchoredPosition = isDefaultPosition ? new Vector2(-55, -20) : new Vector2(-380, -20);
        _helpButtonRectTransform.anchoredPosition = isDefaultPosition ? new Vector2(-110, -20) : new Vector2(-435, -20);
    }

    public void ShowHideReturnButton(bool isActive = false)
    {
        _returnButton.SetActive(isActive);
    }

    public void ShowHidePlusButtonSettingMenuMenu(bool isActive = false)
    {
        _plusButtonSettingMenu.SetActive(isActive);
    }

    public void MoveReturnButtonWithTreeView(float m_widthTreeView)
    {
        _returnButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_widthTreeView + _defaultPositionReturnButton.x, _defaultPositionReturnButton.y);
    }

    public void SwitchAdvancedMode()
    {
        if (My3DplayerManager.Instance.ExternalViewerAdvancedMode)
        {
            _plusButtonSettingMenu.SetActive(true);
        }
        else
        {
            _plusButtonSettingMenu.SetActive(false);
        }
    }

    #endregion

}
