/*
 * Shows one project entry of the premium generate list: icons by project type, a delete button
 * that needs a confirmation popup, and a delete toggle whose changes are reported to the owning
 * page. SetDeleteToggle raises a flag before changing the toggle, so the change it causes is not
 * reported as a user click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class PlayerViewGeneratePremium : PlayerViewGlobal
{
    [Header("List Icon")]
    [SerializeField]
    private GameObject _iconPlayerGO;
    [SerializeField]
    private GameObject _iconViewer3DGO;
    [SerializeField]
    private GameObject _iconManualGO;
    [SerializeField]
    private GameObject _iconViewerVRGO;

    /// <summary>
    /// Set by SetDeleteToggle and cleared by the next OnValueChangedDeleteToggle call.
    /// </summary>
    private bool _setFromScript;

    public void OnClickDeleteButton()
    {
        // OnConfirmDelete is the only callback passed; the other callback slot is null.
        ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_ViewerDelete", "INTERNALM3PSYSAZA_DeleteViewerConfirmation", OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    private void OnConfirmDelete()
    {
		// The page is told first, then deletion of this entry's Id is requested.
		_playersPageViewGlobal.ViewerHasBeenDeleted();
        ControlerGlobal.Instance.DeletePlayer(this.Id);
    }

    public void OnValueChangedDeleteToggle(bool value)
    {
        _deleteToggleIsOn = value;
        // User clicks reach the page, while a change made through SetDeleteToggle does not; the
        // flag is reset in both cases.
        if (_setFromScript == false)
            _playersPageViewGlobal.ViewersToggleAsChanged();
        _setFromScript = false;
    }

    public override void SetProject(ModelBackEndAbstractPlayerManuel projectModel, bool isSample = false)
    {
        base.SetProject(projectModel, isSample);
        _iconViewer3DGO.SetActive(true);
        // The 3D viewer icon is always shown. A Player gets the player icon if it has a default
        // state, or if it has none but is associated to a viewer. A Manuel project gets the manual
        // icon.
        if (_projectType == ProjectType.Player && !string.IsNullOrEmpty(((ModelBackEndPlayer)projectModel).defaultState))
            _iconPlayerGO.SetActive(true);
        else if (projectModel.GetProjectType() == ProjectType.Player && string.IsNullOrEmpty(((ModelBackEndPlayer)projectModel).defaultState) && ((ModelBackEndPlayer)projectModel).GetIsPlayerAssociateToViewer())
            _iconPlayerGO.SetActive(true);
        else if (projectModel.GetProjectType() == ProjectType.Manuel)
            _iconManualGO.SetActive(true);
    }

    public void DisableDeleteButton()
    {
        _deleteButton.gameObject.SetActive(false);
        _deleteToggle?.gameObject.SetActive(false);
    }
    
    public override void SetDeleteToggle(bool active)
    {
        Debug.Log("Received value" + active);
        _setFromScript = true;
        _deleteToggle.isOn = active;
    }
}
