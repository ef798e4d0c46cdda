/*
 * Footer of the model viewer editor. It turns the validate and cancel buttons into the matching
 * My3DplayerManager, ModelEditor and GlobalModelManager calls, and it shows short animated
 * notices. Validation picks one of three paths from the IsNewPlayer and IsUpdateAssemblyPlayer
 * flags. The ordinary path finishes in OnDefaultStateSendDone once the back end answers.
 */
using UnityEngine;

public class FooterModelViewerViewEditor : AbstractWindowView
{
    #region SERIALIZED VARIABLES

    [SerializeField]
    private Animator _notificationAnimator;

    [SerializeField]
    private LanguageText _notificationLanguageText;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Show a notification.
    /// </summary>
    /// <param name="textId">Text identifier.</param>
    public void ShowNotification(string textId)
    {
        // The text id is set before the trigger fires, so the animation plays with the new text.
        _notificationLanguageText.ChangeLanguageText(textId);
        _notificationAnimator.SetTrigger("Show");
    }

    /// <summary>
    /// Action on "Valider" button click. If it comes from PreviewMode, send changes to M3P with M3P save.
    /// </summary>
    public void OnValidateClick()
    {           
        // The loading screen goes up before a branch is chosen, and none of the three paths in
        // this class hides it again.
        AbstractView.AbstractInstance.ShowLoadingScreen("INTERNALM3PSYSAZA_INIT");
        ViewEditor.Instance.CloseSettingsMenu();

        // IsNewPlayer is tested before IsUpdateAssemblyPlayer, so when both are set only the
        // new-player path runs and nothing goes through SendDefaultStateToBackEnd.
        if (My3DplayerManager.Instance.IsNewPlayer)
        {
            My3DplayerManager.Instance.CreateNewPlayerWithSavedPlayerInfo();
            My3DplayerManager.Instance.SendStatistic("Player Created Validation");
        }
        else if (My3DplayerManager.Instance.IsUpdateAssemblyPlayer)
        {
            ModelEditor.Instance.SendDefaultStateToBackEnd(My3DplayerManager.Instance.ValidateAssemblyPlayerUpdate);
        }
        else
        {
            ModelEditor.Instance.SendDefaultStateToBackEnd(OnDefaultStateSendDone);
        }
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Ends when the server answer the update of the current player.
    /// </summary>
    private void OnDefaultStateSendDone(string result)
    {
        // A previous preview mode restores preview as the mode, makes the associated player
        // current, sets the player id to the project id and clears the sequence id before
        // reopening the preview; any other previous mode opens the global scene.
        if (My3DplayerManager.Instance.PreviousMode == UserMode.Preview)
        {
            AbstractControler.Mode = UserMode.Preview;

            GlobalModelManager.Instance.SwitchCurrentPlayerToAssociatedAndMakeCurrentTheViewer(GlobalModelManager.Instance.CurrentPlayer);
            GlobalModelManager.Instance.SetPlayerId(GlobalModelManager.Instance.ProjectId);
            GlobalModelManager.Instance.SetSequenceId(string.Empty);
            My3DplayerManager.Instance.DirectFromSequencesList = false;

            My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
        }
        else
        {
            My3DplayerManager.Instance.OpenGlobalScene();
        }
    }

    /// <summary>
    /// Action on "Annuler" button click.
    /// </summary>
    public void OnCancelClick()
    {
        if (My3DplayerManager.Instance.IsUpdateAssemblyPlayer)
        {
            My3DplayerManager.Instance.RollBackAssemblyPlayerChange();
        }
        else
        {
            // Both branches open the global scene. Outside Generate3D mode, a new player's model
            // is also deleted from the server, and only when a GltfCommunicator exists.
            if (My3DplayerManager.Instance.PreviousMode != UserMode.Generate3D)
            {
                if (My3DplayerManager.Instance.IsNewPlayer)
                {
                    GlobalModelManager.Instance.EmptyCurrentProjectAndSequence();
                    ResourcesManager.GltfCommunicator?.DeleteFromServer(My3DplayerManager.Instance.GetNewPlayerModelId());
                }

                My3DplayerManager.Instance.OpenGlobalScene();
            }
            else
            {
                if (My3DplayerManager.Instance.IsNewPlayer)
                {
                    GlobalModelManager.Instance.EmptyCurrentProjectAndSequence();
                }
                My3DplayerManager.Instance.OpenGlobalScene();
            }
        }
    }
    #endregion
}
