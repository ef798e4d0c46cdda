/*
 * Shows one project, either a player or a manual, as a card in the players page and turns a click
 * on it into the right navigation call. SetProject fills the card from a backend model. It records
 * the id, the published, ownership and sample flags and the project type, and it starts thumbnail
 * loads that come back through SetImageWithTexture. OnClickOnPlayer then uses those stored flags,
 * together with the current user mode, to pick the ControlerGlobal action. The page hands itself
 * in through SetPlayersPageViewGlobal, and subclasses override SetProject and SetDeleteToggle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerViewGlobal : MonoBehaviour {

    /// <summary>
    /// Represents the Image of the player
    /// </summary>
    [SerializeField]
    private Image _imagePlayer;

    /// <summary>
    /// Represents the Title of the player
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _titlePlayer;

    /// <summary>
    /// Represents the Description of the player
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _descriptionPlayer;


    /// <summary>
    /// represent the name of the other User
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _nameOtherUser;

    [SerializeField]
    protected Button _deleteButton;

    [SerializeField]
    protected Toggle _deleteToggle ;
    /// <summary>
    /// Backing value for DeleteToggleIsOn, which the page reads when counting and collecting
    /// viewers to delete; nothing in this class writes it, so it stays false unless a subclass sets
    /// it.
    /// </summary>
    protected bool _deleteToggleIsOn;

    protected PlayersPageViewGlobal _playersPageViewGlobal;

    private string _id;
    public bool _refSample;
    public bool _isOtherUserPlayer;
    public bool _isPublished;
    public string _defaultState;

    /// <summary>
    /// For V4 Freemium editor
    /// </summary>
    protected ProjectType _projectType;
    private bool _isSample = false;


    /// <summary>
    /// Holds the image the card first showed, taken from the prefab, so that a reused card can go
    /// back to it before a new thumbnail arrives.
    /// </summary>
    private Sprite _defaultSprite;

    public bool DeleteToggleIsOn 
    {
        get
        {
            return _deleteToggleIsOn;
        }
    }

    public string Id
    {
        get
        {
            return _id;
        }
    }

    /// <summary>
    /// Fill the view with the data of the project model.
    /// </summary>
    public virtual void SetProject(ModelBackEndAbstractPlayerManuel projectModel, bool isSample = false)
    {
        // The first call caches the prefab's sprite; later calls restore it, so a reused card does
        // not keep the previous project's thumbnail while the new one loads.
        if (_defaultSprite == null)
        {
            _defaultSprite = _imagePlayer.sprite;
        }
        else
        {
            _imagePlayer.sprite = _defaultSprite;
        }

        _isSample = isSample;

        _projectType = projectModel.GetProjectType();

        _id = projectModel.id.ToString();
        _isPublished = projectModel.published;

        _titlePlayer.text = projectModel.name;
        _descriptionPlayer.text = projectModel.description;

        // Ownership is decided by comparing the model's owner id with the current user id; only
        // cards owned by someone else show the creator's name.
        _isOtherUserPlayer = projectModel.ownerId != GlobalModelManager.Instance.UserId;
        _nameOtherUser.gameObject.SetActive(_isOtherUserPlayer);
        if (_isOtherUserPlayer)
        {
            _nameOtherUser.SetText(projectModel.createdBy);
        }

        // The thumbnail is requested only when its storage id is a non-empty string; the texture
        // comes back later through SetImageWithTexture.
        if (projectModel.thumbnail != null && 
            projectModel.thumbnail.storageId != null &&
            projectModel.thumbnail.storageId != string.Empty)
        {
            string attachementId = projectModel.thumbnail.storageId.ToString();
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachementId, SetImageWithTexture, false);
        }
        // A Player with no default state also requests an image from its document id. Both
        // requests write the same image, so if both complete, the later callback decides the
        // sprite. The cast assumes every model of type Player is a ModelBackEndPlayer.
        if(_projectType == ProjectType.Player && string.IsNullOrEmpty(((ModelBackEndPlayer)projectModel).defaultState))
        {
            string documentId = ((ModelBackEndPlayer)projectModel).documentId;
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(documentId, SetImageWithTexture, true);
        }

        if (projectModel.GetProjectType() == ProjectType.Player)
        {
            _refSample = ((ModelBackEndPlayer)projectModel).refSample;
            _defaultState = ((ModelBackEndPlayer)projectModel).defaultState;
        }

    }
    

    public void SetPlayersPageViewGlobal(PlayersPageViewGlobal playersPageViewGlobal)
    {
        _playersPageViewGlobal = playersPageViewGlobal;
    }

    private void SetImageWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imagePlayer);
    }

    /// <summary>
    /// In the 3D/VR generate modes, a sample is duplicated and any other player opens its
    /// publication page. In the other modes, a reference sample owned by another user is
    /// duplicated, another user's player opens a preview, and the user's own player opens its
    /// sequences. A manual always opens its sequences page.
    /// </summary>
    public void OnClickOnPlayer()
    {
        if (_projectType == ProjectType.Player)
        {
            if ( AbstractControler.Mode == UserMode.Generate3D  || AbstractControler.Mode == UserMode.GenerateVR )
            {
                if (_isSample)
                {
                    ControlerGlobal.Instance.DuplicateExemplePlayer(_id);
                }
                else
                {
                    ControlerGlobal.Instance.OpenPublicationPageForPlayerId(_id);
                }
            }
            else
            {
                if (_refSample && _isOtherUserPlayer)
                {
                    ControlerGlobal.Instance.DuplicateExemplePlayer(_id);
                }
                else if (_isOtherUserPlayer)
                {
                    ControlerGlobal.Instance.OpenPreviewSceneForPlayer(_id);
                }
                else
                {
                    ControlerGlobal.Instance.OpenSequencesPageForPlayerId(_id);
                }
            }
        }
        else if (_projectType == ProjectType.Manuel)
        {
            ControlerGlobal.Instance.OpenSequencesPageForManuelId(_id);
        }
    }


    /// <summary>
    /// Left empty here; the page calls it on every listed viewer when the master delete toggle
    /// changes, so only subclasses give it an effect.
    /// </summary>
    public virtual void SetDeleteToggle(bool active)
    {

    }
}
