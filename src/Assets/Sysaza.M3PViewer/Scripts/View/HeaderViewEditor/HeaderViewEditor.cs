/*
 * Header of the editor views. It keeps the editable title in step with the current sequence or
 * player, and it routes the return, preview, options and screenshot buttons. InitTitle reads the
 * title from the step-editor sequence or the model-viewer player, and SetTitle writes an edited
 * title back to the same place and asks the managers to update it. Leaving the editor goes through
 * ValidateMessageIfNeededThenLoadScene. It first offers to save a property panel the user changed,
 * then opens either the global scene or the preview scene.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// View of the header.
/// </summary>
public class HeaderViewEditor : AbstractWindowView
{
    #region SERIALIZED VARIABLES
    // The text of the title.
    [SerializeField]
    private TMP_InputField _title;

    [SerializeField]
    private Animator _notificationAnimator;

    [SerializeField]
    private LanguageText _notificationLanguageText;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Called to initialize this view.
    /// </summary>
    public void InitHeader()
    {
        OnClickOpenWindow();
        InitTitle();
    }

    #endregion

    #region PRIVATE METHODS
    private void InitTitle()
    {
        // In a mode that is neither step editor nor model viewer, the field is left unchanged; a
        // null current player gives a null text through the null-conditional.
        if (AbstractControler.IsStepEditorMode)
            _title.text = GlobalModelManager.Instance.CurrentSequence.name;
        else if (AbstractControler.IsModelViewerMode)
        {
            if(My3DplayerManager.Instance.IsNewPlayer)
                _title.text = My3DplayerManager.Instance.GetNewPlayerName();
            else
                _title.text = GlobalModelManager.Instance.CurrentPlayer?.name;
        }
    }

    /// <summary>
    /// Used to set the title when new one arrives.
    /// </summary>
    /// <param name="title">The new title.</param>
    private void SetTitle(string title)
    {
        // Step editor mode renames the current sequence, pushes it with UpdateCurrentSequence,
        // then reloads the current player. Model viewer mode either stores the title on the
        // pending new player or renames and updates the existing player. Other modes ignore the
        // edit.
        if (AbstractControler.IsStepEditorMode)
        {
            GlobalModelManager.Instance.CurrentSequence.name = title;
            GlobalModelManager.Instance.UpdateCurrentSequence(null);
            GlobalModelManager.Instance.GetCurrentPlayer(null);
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            if(My3DplayerManager.Instance.IsNewPlayer)
                My3DplayerManager.Instance.UpdateNewPlayerTitle(title);
            else
            {
                GlobalModelManager.Instance.CurrentPlayer.name = title;
                GlobalModelManager.Instance.UpdateCurrentPlayer();
            }
        }
    }

    /// <summary>
    /// Validate a modification won't be saw if there is, and we will back to the sequence selection view.
    /// Open the preview scene.
    /// </summary>
    private void ValidateMessageIfNeededThenLoadScene(bool loadGlobal=true)
    {
        Debug.Log("loadGlobal " + loadGlobal);
        // With unsaved property changes the user is asked first. The Yes callback saves the
        // current POI and navigates only inside the save callback, while No navigates without
        // saving. Without changes, the same navigation runs at once.
        if (ViewEditor.Instance.HasAPropertyManagerPanelModifiedByUser())
        {
            Debug.Log("On passe ici 2");
            ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Step_Title", "INTERNALM3PSYSAZA_Message_Popup_Step_Message",
                //Yes
                () =>
                {
                    ControlerEditor.Instance.SaveCurrentPOI(sequence =>
                    {
                        if (loadGlobal)
                        {
                            // When loadGlobal is true and a project id exists, the project's
                            // preview is opened and the my3DplayerPreview scene is loaded in
                            // Preview version; with no project id, the global scene opens. When
                            // loadGlobal is false, the code updates locally and opens the preview
                            // scene.
                            if (!string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
                            {
                                ControlerEditor.Instance.OpenPreviewSceneForPlayer(GlobalModelManager.Instance.CurrentProject.id.ToString());
                                ControlerEditor.Instance.LoadSceneAndSwitchVersion("my3DplayerPreview", My3DplayerManager.My3DPlayerVersion.Preview);
                            }
                            else if (string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
                            {
                                My3DplayerManager.Instance.OpenGlobalScene();
                            }
                        }
                        else
                        {
                            My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
                        }
                    });

                    // This runs right after the save is requested, not when the save callback
                    // completes.
                    ViewEditor.Instance.HideValidateButton();
                },
                //No
                () =>
                {
                    if (loadGlobal)
                    {
                        My3DplayerManager.Instance.OpenGlobalScene();
                    }
                    else
                    {
                        My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
                    }
                },
                "INTERNALM3PSYSAZA_CancelModifications",
                "INTERNALM3PSYSAZA_OKValider");
        }
        else
        {
            if (loadGlobal)
            {
                if (!string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
                {
                    ControlerEditor.Instance.OpenPreviewSceneForPlayer(GlobalModelManager.Instance.CurrentProject.id.ToString());
                    ControlerEditor.Instance.LoadSceneAndSwitchVersion("my3DplayerPreview", My3DplayerManager.My3DPlayerVersion.Preview);
                }
                else if (string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
                {
                    My3DplayerManager.Instance.OpenGlobalScene();
                }
            }
            else
            {
                My3DplayerManager.Instance.UpdateLocalAndOpenPreviewScene();
            }
        }
    }

    public void ShowNotification(string textId)
    {
        _notificationLanguageText.ChangeLanguageText(textId);
        _notificationAnimator.SetTrigger("Show");
    }

    #endregion

    #region PUBLIC EVENTS
    #region OPTION BUTTON
    /// <summary>
    /// Action on the "Option" button. Display the option and back details view..
    /// </summary>
    public void OnClickOnOptionsButton()
    {
        AbstractView.AbstractInstance.ShowOptionsPopup();
    }
    #endregion

    #region RETURN BUTTON
    /// <summary>
    /// Uses the default loadGlobal of true, so this ends in the global or project preview scene.
    /// </summary>
    public void ClickOnReturnToSequencesButton()
    {
        Debug.Log("On passe ici");
        ValidateMessageIfNeededThenLoadScene();
    }
    #endregion

    #region OPEN PREVIEW
    /// <summary>
    /// Button "Open preview" is clicked.
    /// </summary>
    public void OnClickOnOpenPreview()
    {
        // Passing false makes every branch of the helper end in UpdateLocalAndOpenPreviewScene.
        ValidateMessageIfNeededThenLoadScene(false);
    }

    /// <summary>
    /// Show screen shot edition panel.
    /// </summary>
    public void OnClickOnOpenScreenShoot()
    {
        ViewEditor.Instance.ShowHidePanelScreenShotEditor();
    }
    #endregion

    #region TITLE TEXT
    /// <summary>
    /// End editing a title.
    /// </summary>
    /// <param name="title">Title</param>
    public void OnEndEditTitle(string title)
    {
        // The modification is valid.
        if (title != "")
        {
            // Only the exact empty string is rejected; any other text, including spaces, is stored
            // through SetTitle.
            SetTitle(title);
        }
        // The modification is not valid.
        else
        {
            // The field is first restored from the stored name, so it never keeps the empty value,
            // and then the error is shown.
            InitTitle();
            AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_NotEmptyErrorMessage", null);
        }
    }
    #endregion

    #region RETURN BUTTON

    public void OnReturnClick()
    {
        // Unlike the return-to-sequences button, this one does not check for unsaved property
        // changes. It rolls back an assembly update or opens the global scene directly.
        if (My3DplayerManager.Instance.IsUpdateAssemblyPlayer)
        {
            My3DplayerManager.Instance.RollBackAssemblyPlayerChange();
        }
        else
        {
            My3DplayerManager.Instance.OpenGlobalScene();
        }
    }
    #endregion

    #endregion
}
