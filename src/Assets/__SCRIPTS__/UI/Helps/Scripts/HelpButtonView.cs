using UnityEngine;

/// <summary>
/// Represent generic help button
/// </summary>
public class HelpButtonView : MonoBehaviour
{
    /// <summary>
    /// the type of help will determinate the content of displayed
    /// </summary>
    public enum HelpPage
    {
        /// <summary>
        /// Member names are part of localization keys. HelpPopupView passes ToString() to
        /// HelpPageView, so renaming a member changes every key of that help.
        /// </summary>
        None,
        GlobalPlayersPage,
        GlobalSequencesPage,
        GlobalNewPlayerPage,
        GlobalPublicationPage,
        PreviewSandBoxMode,
        PreviewPlayMode,
        ModelViewer,
        StepEditor,
        GlobalSequencesInputFieldPage,
        GlobalManualPage,
    }
    #region private serialized fields
    /// <summary>
    /// Indicate the type of help for this button
    /// </summary>
    [SerializeField]
    private HelpPage _currentPage = HelpPage.None;
    #endregion

    private void Awake()
    {
        // Checked only once, in Awake. A later mode change neither shows nor hides the button.
        this.gameObject.SetActive(!(AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR));
    }

    /// <summary>
    /// Instanciate the help popup
    /// </summary>
    public void OnClickOnHelpButton()
    {
        AbstractView.AbstractInstance.InstantiateHelpPopup(_currentPage);
        My3DplayerManager.Instance.SendStatistic("Help Started");
    }
}
