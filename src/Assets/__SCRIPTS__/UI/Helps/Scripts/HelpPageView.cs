/*
 * One page of the help popup. InitWithIndex sets the page's localized text, or the closing text
 * with a documentation link for the last page. It enables Previous and Next by position and wires
 * the Next, Previous and Close buttons to the popup's handlers.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represent a text page and the hook to the HelpPopup
/// </summary>
public class HelpPageView : MonoBehaviour
{
    #region private serialized fields
    [SerializeField]
    private Button _next;
    [SerializeField]
    private Button _previous;
    [SerializeField]
    private Button _close;
    [SerializeField]
    private LanguageText _languageText;
    #endregion

    /// <summary>
    /// Init all interaction of the page view with the callback of HelpPopup
    /// </summary>
    /// <param name="popup"></param>
    /// <param name="nb"></param>
    public void InitWithIndex(HelpPopupView popup, string namePage, int nb, bool isLast = false)
    {
        // The key is the fixed prefix plus the page name plus the one-based page number. For
        // example, page name "StepEditor" with nb 0 ends in "StepEditor1".
        if (!isLast)
            _languageText.ChangeLanguageText("INTERNALM3PSYSAZA_Help" + namePage + (nb + 1), null);
        else
        {
            _languageText.GetComponent<TMPro.TextMeshProUGUI>().text = Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_HelpEnd"),
                                                                                                InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DocumentationLink"), "", "#9D9D9D");
        }
        // The first page (nb 0) cannot go back, and the last page cannot go forward.
        if (nb == 0)
        {
            _previous.interactable = false;
        }
        else
        {
            _previous.interactable = true;
        }
        if (isLast)
        {
            _next.interactable = false;
        }
        else
        {
            _next.interactable = true;
        }
        // The buttons only forward to the popup, which tracks the current page and its bounds.
        _next.onClick.AddListener(popup.OnNextClick);
        _previous.onClick.AddListener(popup.OnPreviousClick);
        _close.onClick.AddListener(popup.OnCloseClick);
    }
}
