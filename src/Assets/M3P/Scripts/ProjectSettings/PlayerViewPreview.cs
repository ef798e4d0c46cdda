/*
 * Fills one project card in a preview list and turns its button clicks into Messenger broadcasts
 * that carry the card's stored id. SetPlayer reads a ProjectModel to pick the displayed name, show
 * icons for the project kind, request the thumbnail sprite and reveal a badge for the project
 * state. SetSamplePlayer instead marks the card as a back-end sample and loads its thumbnail by
 * attachment id. The click handlers read the _id, _state and _isSample fields that these setters
 * leave behind, so one setter must run before any click. SetButtonPanelVR separately toggles the
 * two launch buttons for a given project.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerViewPreview : MonoBehaviour
{
    [SerializeField]
    private Image           _imagePlayer;
    [SerializeField]
    private TextMeshProUGUI _titlePlayer;
    [SerializeField]
    private TextMeshProUGUI _descriptionPlayerVR;
    [SerializeField]
    private GameObject      _launchPlayerButton;
    [SerializeField]
    private GameObject      _launchViewerButton;
    [SerializeField]
    private GameObject      _updateButton;
    [SerializeField]
    private GameObject      _notOnline;
    [SerializeField]
    private GameObject      _expired;
    [SerializeField]
    private GameObject      _deleteButton;
    [SerializeField]
    private Button          _launchButtonVR;
	[SerializeField]
	private GameObject 		_iconPlayerGO;
	[SerializeField]
	private GameObject 		_iconViewer3DGO;
	[SerializeField]
	private GameObject 		_iconManualGO;
	[SerializeField]
	private GameObject 		_iconViewerVRGO;
	
    /// <summary>
    /// Payload of every broadcast sent by the click handlers; SetPlayer fills it from GetId and
    /// SetSamplePlayer from the sample's numeric id.
    /// </summary>
    private string              _id;
    /// <summary>
    /// Set to true by SetSamplePlayer; it sends OnClickOnPlayer down the sample download path
    /// instead of the state check.
    /// </summary>
    private bool                _isSample;
    private string              _samplePublicationNumber;

    private ProjectModel.ProjectState _state;

    private ProjectModel _projectModel;
    private string _name;

    public string               Name { get => _name; }

    public ProjectModel         projectModel => _projectModel;

    public void SetPlayer(ProjectModel playerModel, bool isSidePanelPlayerVR = false)
    {
        _projectModel = playerModel;

        bool isPlayer = playerModel.IsPlayer();

        // A player with an empty sequence list counts as menu-only, which changes which half of
        // the title is shown and skips the thumbnail.
        bool menuOnlyIsUsed = ( isPlayer && playerModel.sequencesIdList.Length == 0 );

        _state      = playerModel.m_State;
        _id         = playerModel.GetId();

        string name = string.Empty;
        // The localized title holds two parts split on ';'. Menu-only cards show the second part
        // as it is, while the others use the first part as a LangManager key and strip carriage
        // returns. For "KEY;Label", a menu-only card shows "Label".
        if (menuOnlyIsUsed)
        {
            name = playerModel.GetLocalizedTitle().Split(';')[1];
        }
        else
        {
            name = LangManager.Instance.GetString(playerModel.GetLocalizedTitle().Split(';')[0]).Replace("\r", "");
        }
        // Fallback order: the resolved name, then the model's own name, then the localized
        // undefined-name string.
        if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(playerModel.name))
            _name = playerModel.name;
        else
            _name = string.IsNullOrEmpty(name) ? InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_UndefinedName") : name;
        _titlePlayer.SetText(_name);

        string thumbnail = "";
        if (!menuOnlyIsUsed)
        {
            // Uses the player thumbnail URL for players and the manual one otherwise, keeping only
            // the text after the last '/'. For example, ".../thumbs/abc.png" becomes "abc.png",
            // and an empty URL gives "".
            thumbnail = !string.IsNullOrEmpty(isPlayer ? playerModel.playerThumbnailUrl : playerModel.manuelThumbnailUrl) ? (isPlayer ? playerModel.playerThumbnailUrl : playerModel.manuelThumbnailUrl).Split('/')[(isPlayer ? playerModel.playerThumbnailUrl : playerModel.manuelThumbnailUrl).Split('/').Length - 1] : "";
        }
		
		// Dual and 3D-only players both show the viewer and player icons, menu-only players show
		// just the viewer icon, and manuals show only the manual icon.
		if (isPlayer) // 3D PLAYER
        {
            if (!string.IsNullOrEmpty(_projectModel.associatedModels)) // DUAL
            {
				_iconViewer3DGO.SetActive(true);
				_iconPlayerGO.SetActive(true);
            }
            else if (menuOnlyIsUsed) // MENU ONLY
            {
				_iconViewer3DGO.SetActive(true);
			}
            else // 3D ONLY
            {
				_iconViewer3DGO.SetActive(true);
				_iconPlayerGO.SetActive(true);
			}
        }
        else // MANUAL
        {
			_iconManualGO.SetActive(true);
		}

        // Empty names and names ending in "null" are not requested; a loaded texture arrives later
        // through SetImageWithTexture.
        if (thumbnail != "" && !thumbnail.EndsWith("/") && !thumbnail.EndsWith("null"))
            ViewPreview.Instance.LoadSpriteWithName(thumbnail, SetImageWithTexture);

        // Each badge may be left unassigned in the inspector, hence the null checks; any state
        // other than these three shows no badge.
        switch (_state)
        {
            case ProjectModel.ProjectState.NotOnline:
                if (_notOnline != null)
                    _notOnline.SetActive(true);
                break;

            case ProjectModel.ProjectState.NotUptoDated:
                if (_updateButton != null)
                    _updateButton.SetActive(true);
                break;

            case ProjectModel.ProjectState.Obsolete:
                if (_expired != null)
                    _expired.SetActive(true);
                break;

        }
    }

    /// <summary>
    /// Shared completion callback for both thumbnail sources, from ViewPreview and from
    /// GlobalModelManager.
    /// </summary>
    private void    SetImageWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imagePlayer);
    }

    public void     OnClickOnPlayer()
    {
        if (_isSample)
        {
            OnClickOnSamplePlayer();
        }
        else
        {
            // A regular card reacts only in the Updated or NotUptoDated states: it broadcasts its
            // id and then opens the VR player. Other states ignore the click.
            if (_state == ProjectModel.ProjectState.Updated || _state == ProjectModel.ProjectState.NotUptoDated)
            {
                Debug.Log("We are press on viewer with player and his id is " + _id);
                Messenger.Broadcast<string>("_ON_CLICK_PLAY_PROJECT_BUTTON_", _id);
                ControlerPreview.Instance.OnClickOpenPlayerOnVR();
            }
        }
    }

    /// <summary>
    /// NotOnline hides both launch buttons. Otherwise the viewer button is shown, and the player
    /// button is hidden only for a viewer with no associated models.
    /// </summary>
    public void SetButtonPanelVR(ProjectModel player)
    {
        if (player.m_State == ProjectModel.ProjectState.NotOnline)
        {
            _launchPlayerButton.SetActive(false);
            _launchViewerButton.SetActive(false);

            return;
        }

        if (string.IsNullOrEmpty(player.associatedModels))
        {
            if (player.IsViewer())
            {
                _launchPlayerButton.SetActive(false);
                _launchViewerButton.SetActive(true);
            }
            else
            {
                _launchPlayerButton.SetActive(true);
                _launchViewerButton.SetActive(true);
            }
        }
        else
        {
            _launchPlayerButton.SetActive(true);
            _launchViewerButton.SetActive(true);
        }
    }

    public void OnClickOnViewer()
    {
        // The preview prefab is cleaned before the external viewer request is broadcast.
        ViewPreview.Instance.CleanPrefab();
        Messenger.Broadcast<string>("_ON_CLICK_PLAY_EXTERNALVIEWER_PROJECT_BUTTON_", _id);
    }

    public void OnClickOnUpdateButton()
	{
        Messenger.Broadcast<string>("_ON_CLICK_UPDATE_PROJECT_BUTTON_", _id);
    }

    public void OnClickOnDeletePlayer()
    {
		Messenger.Broadcast<string>("_ON_CLICK_DELETE_PROJECT_BUTTON_", _id);
    }

    /// <summary>
    /// Sample cards get no state, icons or badges; only the id, the publication code, the title and
    /// an optional thumbnail are set.
    /// </summary>
    public void SetSamplePlayer(ModelBackEndPlayer samplePlayer)
    {
        _isSample = true;

        _id = samplePlayer.id.ToString();
        _samplePublicationNumber = samplePlayer.publication.pubCode;
        _titlePlayer.GetComponent<TextMeshProUGUI>().text = samplePlayer.name;
        // The thumbnail is fetched only when an attachment storage id is present and not empty.
        if (samplePlayer.thumbnail != null && samplePlayer.thumbnail.storageId != null && samplePlayer.thumbnail.storageId != string.Empty)
        {
            var idAttachement = samplePlayer.thumbnail.storageId.ToString();
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(idAttachement, SetImageWithTexture, false);
        }
    }

    private void    OnClickOnSamplePlayer()
    {
        // Sends the sample's publication code first, then a download request flagged true.
        Messenger.Broadcast<string>("_ON_END_EDIT_PLAYER_INFO_", _samplePublicationNumber);
        Messenger.Broadcast<bool>("_ON_CLICK_DOWNLOAD_SAMPLE_PLAYER_", true);
    }


}
