/*
 * Drives one sequence entry in a list, either a player's own sequence, filled by SetSequence, or a
 * sequence placed in a manual, filled by SetSequenceManual with its container id and order. Its
 * handlers send title, description and thumbnail edits, plus editing, preview, copy, delete,
 * reorder and recorder commands, to ControlerGlobal or ControlerPreview depending on the current
 * UserMode. _id is parsed as an integer for the update calls, so those handlers need a numeric
 * sequence id. _orderId keeps its default -1 for non-manual entries, and that is how editing tells
 * the two kinds apart.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Networking;
using Crosstales.FB;

public class SequenceViewGlobal : MonoBehaviour
{
	[SerializeField] private Image _imageSequence = null;
	[SerializeField] private TMP_InputField _titleSequence = null;
	[SerializeField] private TMP_InputField _DescriptionSequence = null;
	[SerializeField] private TMP_Text _titleSequenceText = null;
	[SerializeField] private TMP_Text _titlePlayerText = null;
	[SerializeField] private Button _upArrow = null;
	[SerializeField] private Button _downArrow = null;

	private string _id;
	public string Id
	{ get { return _id; } }

	/// <summary>
	/// Empty unless filled by SetSequenceManual; deletion then sends this container id instead of
	/// the sequence id.
	/// </summary>
	private string _containerId = "";
	/// <summary>
	/// -1 marks an entry created by SetSequence. Manual entries take their order in the manual,
	/// which the arrow buttons send back to the controller.
	/// </summary>
	private int _orderId = -1;


	/// <summary>
	/// Last loaded name, used to restore the field when an empty name is entered; a successful
	/// rename does not update it.
	/// </summary>
	private string _sequenceTitleText = "";

	public void SetSequence(ModelBackEndSequence sequenceModel)
	{
		_id = sequenceModel.id.ToString();
		_sequenceTitleText = sequenceModel.name;
		_titleSequence.text = _sequenceTitleText;
		_DescriptionSequence.text = sequenceModel.description;

		// The thumbnail is only requested when the model has a non-empty storage id. The texture
		// arrives later through SetImageWithTexture, so the image may fill in after the entry is
		// shown.
		if (sequenceModel.thumbnail != null && sequenceModel.thumbnail.storageId != null && sequenceModel.thumbnail.storageId != string.Empty)
		{
			string attachmentId = sequenceModel.thumbnail.storageId.ToString();
			GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId, SetImageWithTexture, false);
		}
	}
	public void SetSequenceManual(ModelBackEndManuelSequenceContainer sequenceModel, bool isFirstSequence = false, bool isLastSequence = false)
	{
		_containerId = sequenceModel.id.ToString();
		_id = sequenceModel.sequence_id;
		_orderId = sequenceModel.order_id;
		_sequenceTitleText = sequenceModel.name;
		// Manual entries show the sequence and player names looked up by sequence id through
		// ControlerGlobal, not the container's own name.
		_titleSequenceText.text = ControlerGlobal.Instance.GetSequenceNameForManuelSequence(_id);
		_titlePlayerText.text = ControlerGlobal.Instance.GetPlayerNameForManuelSequence(_id);

		if (sequenceModel.thumbnail != null && sequenceModel.thumbnail.storageId != null && sequenceModel.thumbnail.storageId != string.Empty)
		{
			string attachmentId = sequenceModel.thumbnail.storageId.ToString();
			GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId, SetImageWithTexture, false);
		}

		// The first entry hides its up arrow and the last hides its down arrow; one entry that is
		// both shows neither.
		_upArrow.gameObject.SetActive(!isFirstSequence);
		_downArrow.gameObject.SetActive(!isLastSequence);
	}

	private void SetImageWithTexture(Texture2D texture)
	{
		if (texture != null)
		{
			Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imageSequence);
		}
	}

	public void OnThumbnailButtonClick()
	{
        ShowOpenFileDialogCoroutine();
	}

	/// <summary>
	/// Handles upload progress reports: -1 shows an error popup and stops, 0 clears the current
	/// image, and 100 with a storage id hands the attachment to the controller for the current
	/// mode. Other progress values are ignored.
	/// </summary>
	private void ThumbnailSequenceAttachmentsReceived(ModelBackEndAttachments thumbnail)
	{

		if (thumbnail.progress == -1)
		{
			Debug.LogError("Error when uploading file " + thumbnail.name);
			ViewEditor.Instance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia", null, "INTERNALM3PSYSAZA_Close");
			return;
		}

		if (thumbnail.progress == 0)
		{
			_imageSequence.sprite = null;
			return;
		}

		if (thumbnail.progress == 100 && !string.IsNullOrEmpty(thumbnail.storageId))
		{
			if (AbstractControler.Mode == UserMode.Global || AbstractControler.Mode == UserMode.Generate3D)
			{
				ControlerGlobal.Instance.ReplaceThumbnailCurrentSequence(int.Parse(_id), thumbnail);
			}
			if (AbstractControler.Mode == UserMode.Preview)
			{
				ControlerPreview.Instance.ReplaceThumbnailCurrentSequence(int.Parse(_id), thumbnail);
			}
		}
	}

	public void ShowOpenFileDialogCoroutine()
	{
		// Opens the file dialog asynchronously with image filters, starting in the last folder
		// used. Only one file can be picked, and the result comes back through callbackWritePaths.
		FileBrowser.OpenFilesAsync((string[] paths) => { callbackWritePaths(paths); }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath() , false, Utils.GetImageFiltersFileBrowser());
	}
    //On call backs to easy the distinction between cancel and ok result
    void callbackWritePaths(params string[] paths)
    {
        // A cancelled dialog yields null, no paths or an empty first path, and each of these is
        // ignored; otherwise only the first path is used.
        if (paths != null && paths.Length != 0)
        {
            if (!string.IsNullOrEmpty(paths[0]))
            {
                this.SetImagePath(paths[0]);
            }
        }
    }

    private void SetImagePath(string imagePath)
	{
		if(!string.IsNullOrEmpty(imagePath))
        {
            //save path
            PlayerPrefs.SetString("FileBrowserPath", System.IO.Path.GetDirectoryName((imagePath)));

            // Global and Generate3D go to ControlerGlobal and Preview to ControlerPreview; any
            // other mode skips the upload.
            if (AbstractControler.Mode == UserMode.Global || AbstractControler.Mode == UserMode.Generate3D)
			{
				ControlerGlobal.Instance.UpdateThumbnailSequence(int.Parse(_id), imagePath);
			}
			if (AbstractControler.Mode == UserMode.Preview)
			{
				ControlerPreview.Instance.UpdateThumbnailSequence(int.Parse(_id),imagePath);
			}
		}
	}


	/// <summary>
	/// The start and end handlers set and clear the shared IsInsideInputField flag around typing.
	/// </summary>
	public void OnSequenceNameStartEdit()
	{
		AbstractView.AbstractInstance.IsInsideInputField = true;
	}
	public void OnSequenceNameEndEdit(string playerName)
	{
		// An empty name is refused: the field is reset to the stored title and an error message is
		// shown instead of calling a controller.
		if (playerName != "")
		{
			if (AbstractControler.Mode == UserMode.Global || AbstractControler.Mode == UserMode.Generate3D)
			{
				ControlerGlobal.Instance.UpdateTitleSequence(int.Parse(_id), playerName);
			}
			if (AbstractControler.Mode == UserMode.Preview)
			{
				ControlerPreview.Instance.UpdateTitleSequence(int.Parse(_id), playerName);
			}
		}
		else
		{
			_titleSequence.Set(_sequenceTitleText);
			ViewGlobal.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_NotEmptyErrorMessage");
		}

		AbstractView.AbstractInstance.IsInsideInputField = false;
	}

	public void OnSequenceDescriptionStartEdit()
	{
		AbstractView.AbstractInstance.IsInsideInputField = true;
	}
	public void OnSequenceDescriptionEndEdit(string playerDescription)
	{
		if (AbstractControler.Mode == UserMode.Global || AbstractControler.Mode == UserMode.Generate3D)
		{
			ControlerGlobal.Instance.UpdateDescriptionSequence(int.Parse(_id), playerDescription);
		}
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.UpdateDescriptionSequence(int.Parse(_id), playerDescription);
		}


		AbstractView.AbstractInstance.IsInsideInputField = false;
	}

	/// <summary>
	/// Player entries open the step editor directly through the controller for the mode. Manual
	/// entries first ask the user, offering to edit the sequence from the manual or to duplicate it
	/// and put the copy in the manual.
	/// </summary>
	public void OnClickOnEditSequence()
	{
		if (_orderId == -1)
		{
			if (AbstractControler.Mode == UserMode.Preview)
			{
				My3DplayerManager.Instance.PublicationId = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
				Debug.Log("My3DplayerManager.Instance.PublicationId " + My3DplayerManager.Instance.PublicationId);
				ControlerPreview.Instance.OpenStepEditorSceneForCurrentPlayerAndSequence(_id);
				Debug.Log("test " + _id);
			}
			else
			{
				ControlerGlobal.Instance.OpenStepEditorSceneForCurrentPlayerAndSequence(_id);
			}
		}
		else
		{
			AbstractView.AbstractInstance.ShowMessagePopupThreeButtonsWithMessageString("INTERNALM3PSYSAZA_SequenceEditseq", "INTERNALM3PSYSAZA_EditSequenceManualMessage",
				() =>
				{
					ControlerGlobal.Instance.OpenStepEditorForSequenceFromManuel(_id);
				},
				() =>
				{
					ControlerGlobal.Instance.DuplicateSequenceAndUpdateManuelWithDuplicatedSequence(_id);
				}, null,
				"INTERNALM3PSYSAZA_EditSequenceManualDuplicateSequence", "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_SequenceModify");
		}
	}

	public void OnClickOnPreview()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.OpenPreviewSceneForCurrentPlayerAndSequence(_id);
			return;
		}

		ControlerGlobal.Instance.OpenPreviewSceneForCurrentPlayerAndSequence(_id);
	}

	public void OnClickOnCopy()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.DuplicateSequenceForCurrentPlayer(_id);
		}
		else
		{
			ControlerGlobal.Instance.DuplicateSequenceForCurrentPlayer(_id);
		}
	}

	/// <summary>
	/// For a manual entry the container id is sent, so the sequence is removed from the manual
	/// rather than deleted by its own id.
	/// </summary>
	public void OnClickOnDelete()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.DeleteSequenceForCurrentProject(_containerId != "" ? _containerId : _id);
		}
		else
		{
			ControlerGlobal.Instance.DeleteSequenceForCurrentProject(_containerId != "" ? _containerId : _id);
		}
	}

	public void OnClickOnInverseSequence()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.InverseSequence(_id);
		}
		else
		{
			ControlerGlobal.Instance.InverseSequence(_id);
		}
	}

	public void OnClickOnLauchRecorder()
	{
        ViewGlobal.Instance.ShowOptionsRecorderPopup(_id);
	}

	/// <summary>
	/// The arrows always go through ControlerGlobal, passing this entry's order id and true for up
	/// or false for down.
	/// </summary>
	public void OnClickOnUpArrow()
	{
		ControlerGlobal.Instance.ChangeSequenceManuelOrder(_orderId, true);
	}

	public void OnClickOnDownArrow()
	{
		ControlerGlobal.Instance.ChangeSequenceManuelOrder(_orderId, false);
	}
}
