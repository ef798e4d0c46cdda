/*
 * Options window that mirrors a PlayerPrefs "stop showing news" key in a toggle and shows a
 * localized shortcut list, refreshed through InternalLangManager whenever the language changes.
 */
using UnityEngine;
using TMPro;

public class OptionsPopupGlobal : AbstractWindowView
{
    [SerializeField]
    private UnityEngine.UI.Toggle _toggleShowNews = null;

    [SerializeField]
    private TextMeshProUGUI _shortcutsText;

    private void Awake()
    {
        // The toggle is on exactly when the key exists.
        if (!PlayerPrefs.HasKey("lastCheckStopShowNews"))
            _toggleShowNews.Set(false, false);
        else
            _toggleShowNews.Set(true, false);
        
        DisplayShortcutsForCurrentMode();
        InternalLangManager.Instance.AddLanguageChangeDelegate(DisplayShortcutsForCurrentMode);
    }

    private void OnDestroy()
    {
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(DisplayShortcutsForCurrentMode);
        DisplayShortcutsForCurrentMode();
    }

    public void OnClickOnValidate()
    {
        OnClickCloseWindow();
        gameObject.SetActive(false);
        // The window is destroyed on validate, so OnDestroy then removes the language delegate.
        Destroy(this.gameObject);
    }

    public void OnClickOnDoNotShowAgain(bool value)
    {
        // Changes are ignored while the object is inactive; unticking deletes the key, and ticking
        // is handled by ControlerGlobal.
        if (this.gameObject.activeSelf)
        {
            if (value) {
                ControlerGlobal.Instance.OnDoNotShowAgainNewsPopup();
            }
            else
            {
                PlayerPrefs.DeleteKey("lastCheckStopShowNews");
            }
        }
    }

    private void DisplayShortcutsForCurrentMode()
	{
        // Builds the shortcut text by combining two localized strings through
        // Utils.ReplaceLinkWithUrl with a link colour.
        _shortcutsText.SetText(Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ShortcutsList"),
            InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ShortcutsLink"), "", "#0645AD"));
    }
}
