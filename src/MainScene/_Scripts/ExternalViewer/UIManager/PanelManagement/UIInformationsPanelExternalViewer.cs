/*
 * Backs the page information panel: saving clears the modification flag and then saves the page,
 * while reload and reset run only after a validation popup. Editing the name marks the page
 * modified and renames the current instant. The save button is tinted and enabled according to
 * whether the page has modifications.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInformationsPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region FIELDS
    [SerializeField] private TMP_InputField _inputFieldText;
    [SerializeField] private Button _saveButton;
    [SerializeField] private Image _saveButtonImage;
    [SerializeField] private Image _backgroundButton;

    #endregion

    #region EVENT
    public void OnClickSavePageButton()
    {
        // The flag is cleared before SaveCurrentPage is called.
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
        ControlerExternalViewer.Instance.SaveCurrentPage();
    }
    public void OnClickReloadPage()
    {
        AskUserValidationPopup(() => { ControlerExternalViewer.Instance.RestoreCurrentPage(); });
    }
    public void OnClickResetPageButton()
    {
        AskUserValidationPopup(ControlerExternalViewer.Instance.ResetAllCurrentPage);
    }
    public void EditTextInputField(string endEdit)
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.UpdateNameCurrentInstant(endEdit);
        // IsInsideInputField is set true when the field is selected and false when editing ends,
        // covering the time the user types a name.
        ViewExternalViewer.Instance.IsInsideInputField = false;
    }
    public void OnSelecttextInputField()
    {
        ViewExternalViewer.Instance.IsInsideInputField = true;
    }
   
    #endregion

    #region UI

    public void SetTextInputFieldNamePage(string basicNamePoi)
    {
        _inputFieldText.text = basicNamePoi;
    }
    public void ChangeColorButtonSave(bool hasModification)
    {
        // With modifications the button uses green tones and is enabled; without them it uses a
        // uniform grey and is disabled.
        if (hasModification)
        {
            _saveButtonImage.color = new Color(0.4392f, 0.749f, 0f, 1f);
            _backgroundButton.color = new Color(155f / 255f, 210f / 255f, 77f / 255f, 1f);
            _saveButton.interactable = true;

        }
        else
        {
            _saveButtonImage.color = new Color(0.8207547f, 0.8013973f, 0.8013973f, 1f);
            _backgroundButton.color = new Color(0.8207547f, 0.8013973f, 0.8013973f, 1f);
            _saveButton.interactable = false;
        }
    }
    #endregion
}
