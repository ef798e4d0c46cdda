/*
 * Shows one player project as an editable page, with its name, description, thumbnail, language
 * selector and a scrolling list of sequence items. Createsequences fills the header from a backend
 * player model and rebuilds the list, while AddSequence and RemoveSequence keep `_sequences` in
 * step with the spawned item objects. User edits and button clicks go to ControlerGlobal or, for
 * some actions, to ControlerPreview depending on AbstractControler.Mode. The language buttons are
 * built only on the first enable, and each disable resets the header to a blank state.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerSequencesPageViewGlobal : AbstractProjectSequencesPageViewGlobal
{
	[SerializeField]
	private GameObject _sequencesContainer;
	[SerializeField]
	private ScrollRect _sequencesContainerScrollRect;
	[SerializeField]
	private GameObject _sequencePrefab;
	[SerializeField]
	public TMP_InputField _projectName;
	[SerializeField]
	private TMP_InputField _projectDescription;
	[SerializeField]
	private LayoutElement _projectDescriptionLayoutElement;
	[SerializeField]
	private Image _projectImage;
	[SerializeField]
	private GenericListView _languagesList; 
	[SerializeField]
	private Sprite _defaultSpritePlayer = null;

	/// <summary>
	/// Each entry owns one spawned GameObject under `_sequencesContainer`, and the object and the
	/// entry are always removed together; Count also numbers the default name of a new sequence.
	/// </summary>
	private List<SequenceViewGlobal> _sequences = new List<SequenceViewGlobal>();
	/// <summary>
	/// Last name set by InitPlayer, put back into the field when the user clears the name.
	/// </summary>
	private string _playerTitleText = "";
	/// <summary>
	/// OnEnable runs every time the page is shown, so this flag keeps the language buttons from
	/// being added again.
	/// </summary>
	private bool _languagesListSet = false;
	/// <summary>
	/// Set by InitPlayer and passed as the target of the preview, edit, duplicate and delete
	/// actions.
	/// </summary>
	private string _id;
	private bool _isSample;

	void OnEnable()
	{
		InitLanguageList();
	}

	/// <summary>
	/// Puts the header back to its blank state; the description stays out of layout until
	/// InitPlayer fills it again.
	/// </summary>
	void OnDisable()
	{
		if(_projectName != null)
		{
			_projectName.text = "";
		}
		
		_projectDescription.text = "";
		_projectDescriptionLayoutElement.ignoreLayout = true;
		_projectImage.sprite = _defaultSpritePlayer;
	}

	/// <summary>
	/// A null player leaves every field as it is. Without a non-empty storage id no texture is
	/// requested, so the image keeps its current sprite, which is the default after OnDisable.
	/// </summary>
	void InitPlayer(ModelBackEndPlayer player)
	{
		if (player != null)
		{
			if (player.thumbnail != null && player.thumbnail.storageId != null && player.thumbnail.storageId != string.Empty)
			{
				string textureId = player.thumbnail.storageId.ToString();
				// The texture arrives through the callback, possibly after the other fields below
				// are already set.
				GlobalModelManager.Instance.GetTexture2DFromAttachementId(textureId, SetImageWithTexture);
			}

			_playerTitleText = player.name;

			if (_projectName != null)
			{
				_projectName.text = player.name;
			}

			_projectDescription.text = player.description;
			_projectDescriptionLayoutElement.ignoreLayout = false;
			_id = player.id.ToString();
			_isSample = player.sample;

			// The selector title shows the project's language, not the interface language used in
			// InitLanguageList.
			_languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + player.language);
		}
	}

	void SetImageWithTexture(Texture2D texture)
	{
		Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _projectImage);
	}

	void InitLanguageList()
	{
		if(!_languagesListSet)
		{
			List<string> langs = InternalLangManager.Instance.GetLangNames();

			_languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + InternalLangManager.Instance.GetCurrentLanguageName());

			int index = 0;
			foreach (string lang in langs)
			{
				// Copies the index so each delegate captures its own value; with three languages
				// the buttons call 0, 1 and 2 rather than all calling 3.
				int indexLang = index;
				_languagesList.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_Language" + lang, delegate
				{
					OnClickOnLanguage(indexLang);
				});

				index++;
			}

			_languagesListSet = true;
		}
	}

	public void OnClickOnLanguage(int indexLanguage)
	{
		// Assumes indices follow the order returned by GetLangNames, which is how the buttons were
		// numbered.
		string langName = InternalLangManager.Instance.GetLangNameByIndex(indexLanguage);
		_languagesList.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + langName);

		ControlerGlobal.Instance.UpdateLanguageCurrentProject(langName);
	}

	public void OnThumbnailButtonClick()
	{
		ShowOpenFileDialogCoroutine();
	}

	/// <summary>
	/// Progress -1 reports an error, 0 clears the image while the upload starts, and 100 with a
	/// storage id installs the thumbnail; any other value is ignored.
	/// </summary>
	void ThumbnailPlayerAttachmentsReceived(ModelBackEndAttachments thumbnail)
	{
		if (thumbnail.progress == -1)
		{
			Debug.LogError("Error when uploading file " + thumbnail.name);
			ViewEditor.Instance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia");
		}
		else if (thumbnail.progress == 0)
		{
			_projectImage.sprite = null;
		}
		else if (thumbnail.progress == 100 && !string.IsNullOrEmpty(thumbnail.storageId))
		{
			ControlerGlobal.Instance.ReplaceThumbnailCurrentProject(thumbnail);
		}
	}

	public void ShowOpenFileDialogCoroutine()
	{
		Crosstales.FB.FileBrowser.OpenFilesAsync((string[] paths) =>
		{
			callbackWritePaths(paths);
		}, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, Utils.GetImageFiltersFileBrowser());
	}

	private void callbackWritePaths(params string[] paths)
	{
		// A null or empty result, such as a cancelled dialog, returns silently, and only the first
		// path is used.
		if (paths == null || paths.Length == 0)
		{
			return;
		}

		if (paths[0] == null || paths[0] == "")
		{
			return;
		}

		string filename = paths[0];
		SetImagePath(filename);
	}

	private void SetImagePath(string imagePath)
	{
		if (!string.IsNullOrEmpty(imagePath))
		{
			// The directory is stored even when the mode below matches neither branch, in which
			// case the thumbnail is not updated.
			PlayerPrefs.SetString("FileBrowserPath", Path.GetDirectoryName(imagePath));

			if (AbstractControler.Mode == UserMode.Global || AbstractControler.Mode == UserMode.Generate3D)
			{
				ControlerGlobal.Instance.UpdateThumbnailCurrentProject(imagePath);
			}
			else if (AbstractControler.Mode == UserMode.Preview)
			{
				ControlerPreview.Instance.UpdateThumbnailCurrentProject(imagePath);
			}
		}
	}
	public void OnPlayerNameEndEdit(string playerName)
	{
		// An empty name is refused: the field is reset to the last accepted title and an error is
		// shown.
		if (playerName != "")
		{
			ControlerGlobal.Instance.UpdateTitleCurrentProject(playerName);
		}
		else
		{
			_projectName.Set(_playerTitleText);
			ViewGlobal.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_NotEmptyErrorMessage");
		}
	}

	public void OnPlayerDescriptionEndEdit(string playerDescription)
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.UpdateDescriptionCurrentProject(playerDescription);
		}
		else
		{
			ControlerGlobal.Instance.UpdateDescriptionCurrentProject(playerDescription);
		}
	}

	public void OnClickNewSequenceButton()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			// The default name uses the item count plus one, so with two sequences listed the new
			// one is numbered #3.
			ControlerPreview.Instance.CreateSequenceForCurrentPlayer(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Sequence") + " #" + (_sequences.Count+1).ToString());
		}
		else
		{
			ControlerGlobal.Instance.CreateSequenceForCurrentPlayer(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Sequence") + " #" + (_sequences.Count + 1).ToString());
		}
	}

	public void OnClickOnPreviewPlayer()
	{
		// Set before opening the preview so that preview shows a return button.
		UtilsVariables.DisplayReturnButtonInPreviewWebGl = true;
		ControlerGlobal.Instance.OpenPreviewSceneForPlayer(_id);
	}

	public void OnClickOnPublicationPlayer()
	{
		ControlerGlobal.Instance.OpenPublicationPageForCurrentProject();
	}

	public void OnClickOnEditPlayerPlayer()
	{
		ControlerGlobal.Instance.OpenModelViewerSceneForPlayer(_id);
	}

	public void OnClickOnEditSequencesPlayer()
	{
		ControlerGlobal.Instance.OpenSequencesPageForCurrentProject();
	}

	public void OnClickOnCopyPlayer()
	{
		ControlerGlobal.Instance.DuplicatePlayer(_id);
	}

	public void OnClickOnDeletePlayer()
	{
		// Deletion runs only through OnConfirmDelete, once the user confirms in the popup.
		ViewGlobal.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_PlayerDelete", "INTERNALM3PSYSAZA_DeletePlayerConfirmation", OnConfirmDelete, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
	}

	private void OnConfirmDelete()
	{
		ControlerGlobal.Instance.DeletePlayer(_id);
	}

	public void OnClickChangeCAOFile()
	{
		// Sample players cannot change their assembly, so an error is shown instead.
		if (_isSample)
		{
			AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_PlayerAssemblyExampleLock");
			return;
		}

		ControlerGlobal.Instance.OpenNewPlayerPageToUpdateAssembly();
	}

	public void OnClickChangeEnvironementParameters()
	{
		if (AbstractControler.Mode == UserMode.Preview)
		{
			ControlerPreview.Instance.OpenModelViewerSceneForPlayer(_id);
		}
		else
		{
			ControlerGlobal.Instance.OpenModelViewerSceneForPlayer(_id);
		}
	}

	public void OnClickBackPlayersPage()
	{
		ControlerGlobal.Instance.OpenHomePage();
	}
	

	public void Createsequences(ModelBackEndPlayer player)
	{
		// The header is filled first, then the list is cleared; a null player still leaves the
		// list empty.
		InitPlayer(player);

		DestroyExisitingsequences();

		if (player != null && player.sequences != null && player.sequences.Count > 0)
		{
			foreach (var Sequence in player.sequences)
			{
				InstantiateSequence(Sequence);
			}
		}
	}
	public void AddSequence(ModelBackEndSequence Sequence)
	{
		if (Sequence != null)
		{
			InstantiateSequence(Sequence);
		}
	}
	public void RemoveSequence(string id)
	{
		if (_sequences != null)
		{
			// Matches on the view's Id; an unknown id changes nothing, and only the first match is
			// removed.
			int index = _sequences.FindIndex(p => p.Id == id);

			if (index != -1)
			{
				Destroy(_sequences[index].gameObject);
				_sequences.RemoveAt(index);
			}
		}
	}
	private void InstantiateSequence(ModelBackEndSequence SequenceModel)
	{
		GameObject SequenceGameObject = Instantiate(_sequencePrefab, _sequencesContainer.transform); ;
		// The prefab must carry a SequenceViewGlobal component, or the SetSequence call fails.
		SequenceViewGlobal sequenceView = SequenceGameObject.GetComponent<SequenceViewGlobal>();
		
		sequenceView.SetSequence(SequenceModel);
		_sequences.Add(sequenceView);
	}

	public void DestroyExisitingsequences()
	{
		if (_sequences != null && _sequences.Count > 0)
		{
			foreach (var Sequence in _sequences)
			{
				Destroy(Sequence.gameObject);
			}
		}

		_sequences.Clear();
	}

	public void MoveDownScrollBarSequenceContainer()
	{
		StartCoroutine(MoveDownCoroutine());
	}

	System.Collections.IEnumerator MoveDownCoroutine()
	{
		// Waiting to the end of the frame lets the layout include newly added items; a position of
		// 0 is the bottom of the list.
		yield return new WaitForEndOfFrame();
		_sequencesContainerScrollRect.verticalNormalizedPosition = 0;
	}
}
