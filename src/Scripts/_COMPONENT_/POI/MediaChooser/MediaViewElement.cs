/*
 * One row in a POI's media list, filled from a scene marker, from an uploaded POI media record, or
 * as a "more informations" entry. Each path sets the id, the label, the icon sprite and tint, and
 * a MediaType. A click passes that MediaType and the id to AbstractView.OpenMedia. In editor mode
 * the row also offers deletion, which removes the media from the current POI through ModelEditor
 * and asks ViewEditor to rebuild the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MediaViewElement : MonoBehaviour
{
	[SerializeField]
	private Sprite _pdfSprite;
	[SerializeField]
	private Sprite _imageSprite;
	[SerializeField]
	private Sprite _videoSprite;
	[SerializeField]
	private TextMeshProUGUI _name;
	[SerializeField]
	private Image _imageContentType;
	[SerializeField]
	private Image _loadingBar;
	[SerializeField]
	private GameObject _crossDelete;
	private string _id;
	public string Id
	{
		get
		{
			return _id;
		}
	}

	private ModelSceneMediaMarker.MediaType _type;

	public void Init(ModelSceneMediaMarker media)
	{
		_type = media.m_type;
		// The marker's m_name acts as the id passed on click and delete; m_realname is only
		// displayed.
		_id = media.m_name;
		_name.text = media.m_realname;
		Sprite sprite;

		switch (media.m_type)
		{
			case ModelSceneMediaMarker.MediaType.Document:
				sprite = _pdfSprite;
				_imageContentType.color = new Color(220f / 255f, 29f / 255f, 0 / 255f);
				break;
			case ModelSceneMediaMarker.MediaType.Picture:
				sprite = _imageSprite;
				_imageContentType.color = new Color(41f / 255f, 85f / 255f, 148f / 255f);
				break;
			case ModelSceneMediaMarker.MediaType.Movie:
				sprite = _videoSprite;
				_imageContentType.color = new Color(31f / 255f, 114f / 255f, 70f / 255f);
				break;
			default:
				sprite = _pdfSprite;
				break;
		}
		_imageContentType.sprite = sprite;
	}

	public void Init(ModelScenePOIMedia media)
	{
		_id = media._id;
		_name.text = media._name;
		Sprite sprite;

		switch (media._contentType)
		{
			case "application/pdf":
				sprite = _pdfSprite;
				_imageContentType.color = new Color(220f / 255f, 29f / 255f, 0 / 255f, 1);
				_type = ModelSceneMediaMarker.MediaType.Document;
				break;
			case "image/png":
			case "image/jpeg":
				sprite = _imageSprite;
				_imageContentType.color = new Color(41f / 255f, 85f / 255f, 148f / 255f, 1);
				_type = ModelSceneMediaMarker.MediaType.Picture;
				break;
			case "video/mp4":
				sprite = _videoSprite;
				_imageContentType.color = new Color(31f / 255f, 114f / 255f, 70f / 255f, 1);
				_type = ModelSceneMediaMarker.MediaType.Movie;
				break;
			// An unrecognised MIME type clears the icon and leaves _type as an earlier Init set
			// it.
			default:
				sprite = null;
				break;
		}
		_imageContentType.sprite = sprite;
		if(AbstractControler.IsEditorMode)
		{
			// While an upload is strictly between 0 and 100 percent, the bar shows its fraction
			// and deletion is hidden; at 0 or 100 the delete cross is shown.
			if(media._progress > 0 && media._progress < 100)
			{
				_loadingBar.gameObject.SetActive(true);
				_loadingBar.fillAmount = media._progress / 100;
				_crossDelete.SetActive(false);
			}
			else
			{
				_crossDelete.SetActive(true);
			}
		}
	}

	public void InitDescription()
	{
		// An empty id and MediaType.None mark this row as the description entry for OpenMedia.
		_id = "";
		_name.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MoreInformations");
		_imageContentType.color = new Color(0, 0, 0, 0);
		_imageContentType.sprite = null;
		_type = ModelSceneMediaMarker.MediaType.None;
	}

	public void OnClickOnMedia()
	{
		AbstractView.AbstractInstance.OpenMedia(_id, _type);
	}

	public void OnClickOnDeleteMedia()
	{
		ModelEditor.Instance.RemoveMediaInCurrentPoi(_id);
		ViewEditor.Instance.UpdateMediaPanel();
	}
}
