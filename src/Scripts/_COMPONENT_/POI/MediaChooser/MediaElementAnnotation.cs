/*
 * One entry in a media chooser. InitMedia shows the name and an icon picked by MIME type. A click
 * either toggles a selection flag (validate mode in the editor) or opens the media. GetWidth
 * measures the entry and locks the name's layout so a caller can size a container.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MediaElementAnnotation : MonoBehaviour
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
	private GameObject _selected;

	private MediaChooserAnnotationPanelViewEditor _mediaChooserPanel;
	private int _index = -1;
	private string _id;
	private bool _isSelected = false;
	private bool _validateMode = false;

	private string _nameMedia;
	private string _typeMedia;

	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
	}
	public string Id
	{
		get
		{
			return _id;
		}
	}

	public void InitMedia(int index, string id, string name, string type, Color? textColor, bool isSelected = false, bool validateMode = false)
	{
		_nameMedia = name;
		_typeMedia = type;

		// Outside validate mode the name uses a fixed 22pt size.
		if (!validateMode)
		{
			_name.fontSize = 22;
		}
		_index = index;
		_validateMode = validateMode;
		// Only turns the selection marker on; a false isSelected leaves the marker in whatever
		// state it already has.
		if (isSelected)
		{
			_selected.SetActive(true);
		}
		_id = id;
		_isSelected = isSelected;
		if(textColor != null)
		{
			_name.color = textColor.Value;
		}
		_name.text = name;
		Sprite sprite;
		switch (type)
		{
			case "application/pdf":
				sprite = _pdfSprite;
				_imageContentType.color = new Color(220f / 255f, 29f / 255f, 0 / 255f);
				break;
			case "image/png":
			case "image/jpeg":
				sprite = _imageSprite;
				_imageContentType.color = new Color(41f / 255f, 85f / 255f, 148f / 255f);
				break;
			case "video/mp4":
				sprite = _videoSprite;
				_imageContentType.color = new Color(31f / 255f, 114f / 255f, 70f / 255f);
				break;
			// Unknown MIME types reuse the PDF icon and keep the icon's existing colour.
			default:
				sprite = _pdfSprite;
				break;
		}
		_imageContentType.sprite = sprite;
	}

	public void OnClickOnMedia()
	{
		if(AbstractControler.IsEditorMode && _validateMode)
		{
			_isSelected = !_isSelected;
			_selected.SetActive(_isSelected);
		}
		// In validate mode a click never opens the media, and outside the editor it does nothing
		// at all.
		if(!_validateMode)
		{
			AbstractView.AbstractInstance.OpenMedia(_id, _typeMedia);
		}
	}

	public float GetWidth()
	{
		// Width is the name plus the icon plus 15 units of spacing, read before the fitter is
		// turned off; a 120-wide name and a 30-wide icon give 165.
		float nameTextSize = (Mathf.Abs(_name.transform.GetComponent<RectTransform>().rect.width)) + Mathf.Abs(_imageContentType.transform.GetComponent<RectTransform>().rect.width) + 10 + 5;
		// With the fitter off, the name is stretched from 10 units past the icon to the right
		// edge.
		_name.GetComponent<ContentSizeFitter>().enabled = false;
		_name.transform.GetComponent<RectTransform>().offsetMin = new Vector2(Mathf.Abs(_imageContentType.transform.GetComponent<RectTransform>().rect.width) + 10, _name.transform.GetComponent<RectTransform>().offsetMin.y);
		_name.transform.GetComponent<RectTransform>().offsetMax = new Vector2(0, _name.transform.GetComponent<RectTransform>().offsetMax.y);
		return nameTextSize;
	}
}
