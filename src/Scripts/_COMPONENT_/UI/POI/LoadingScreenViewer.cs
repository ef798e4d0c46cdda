/*
 * Drives the loading screen: a progress bar, info texts, a product logo chosen from
 * AbstractControler's mode flags, a scene thumbnail outside global mode, and a custom loading
 * image that can fade in over the default logo. In external viewer mode, during a scene switch,
 * the thumbnail comes from My3DplayerManager. Otherwise it comes from an asynchronous
 * GltfCommunicator request whose callback caches the texture and passes it on to
 * ViewExternalViewer. Logo and thumbnail setup runs on SetInfoTextId calls until the version text
 * is found non-empty.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using System.IO.Compression;
using TMPro;

public class LoadingScreenViewer : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _toplanguageTextInfo;
    [SerializeField]
    private LanguageText _languageTextInfo;
	[SerializeField]
	private Image _progressBar;
	[SerializeField]
	private Image _customLoadingImage;
	[SerializeField]
	private Image _defaultloadingImage;
	[SerializeField]
	private Image _defaultWithThumbnailloadingImage;
	[SerializeField]
	private Image _thumbnailImage;
    [SerializeField]
    private TextMeshProUGUI _versionText;
    [SerializeField]
    private TextMeshProUGUI _poweredText;
	[SerializeField]
	private Sprite _moovaps3dviewerLogo;
	[SerializeField]
	private Sprite _my3dplayerLogo;
	[SerializeField]
	private Sprite _my3DviewerLogo;
	[SerializeField]
	private Sprite _myVRviewerLogo;

	private bool _isVersionSet = false;
	/// <summary>
	/// Cached from the asynchronous thumbnail callback so later setup can reuse it without another
	/// request.
	/// </summary>
	private Texture2D _thumbnailTexture = null;

	public GameObject _testSpriteGO;
	public Image _testSpriteImage;

	/// <summary>
	/// Static, so it is shared across instances: in the global version only the first loading page
	/// fades the custom image in.
	/// </summary>
	static private bool _isfirstTimeGlobalLoadingPage = true;

	private void OnEnable()
	{
		// Global mode shows the default logo alone; all other modes switch to the layout with a
		// thumbnail.
		if(!AbstractControler.IsGlobalMode)
		{
			if (IsThumbnailBetweenScene())
			{
				SetThumbnailBetweenScene();
			}
			else
			{
				ResourcesManager.GltfCommunicator.IsViewerHasThumbnail("", "thumbnail.png", SetThumbnailInsteadOfLogo);
			}
			_defaultloadingImage.enabled = false;
			_defaultWithThumbnailloadingImage.enabled = true;
			_thumbnailImage.enabled = true;
		}
		else
		{
			_defaultloadingImage.enabled = true;
			_defaultWithThumbnailloadingImage.enabled = false;
			_thumbnailImage.enabled = false;
		}
	}

	private void InitLoadingScreenVersion()
	{
        // Setup repeats on every SetInfoTextId until the version text holds something, because
        // only then is the flag set.
        if(_versionText.text != "")
        {
            _isVersionSet = true;
        }
		if(!AbstractControler.IsGlobalMode)
		{
			if (IsThumbnailBetweenScene())
			{
				SetThumbnailBetweenScene();
			}
			else if (_thumbnailTexture != null && _thumbnailImage != null)
			{
				_thumbnailImage.sprite = Utils.CreateSpriteFromTexture2D(_thumbnailTexture);
			}
			else
			{
				ResourcesManager.GltfCommunicator.IsViewerHasThumbnail("", "thumbnail.png", SetThumbnailInsteadOfLogo);
			}
		}
		// IsExternalViewerMode, IsPreviewMode, IsMy3DViewerMode and isGenerate3D share one logo,
		// the two VR flags share another, and every other mode gets a third.
		if(AbstractControler.IsExternalViewerMode || AbstractControler.IsPreviewMode || AbstractControler.IsMy3DViewerMode || AbstractControler.isGenerate3D)
		{
			_defaultloadingImage.sprite = _my3DviewerLogo;
			_defaultWithThumbnailloadingImage.sprite = _my3DviewerLogo;
		}
		else if (AbstractControler.IsMyVRViewerMode || AbstractControler.isGenerateVR)
		{
			_defaultloadingImage.sprite = _myVRviewerLogo;
			_defaultWithThumbnailloadingImage.sprite = _myVRviewerLogo;
		}
		else
		{
			_defaultloadingImage.sprite = _my3dplayerLogo;
			_defaultWithThumbnailloadingImage.sprite = _my3dplayerLogo;
		}
	}

	private void SetThumbnailInsteadOfLogo(Texture2D thummbnailTexture)
	{
		// A missing texture or a missing image leaves the current thumbnail unchanged.
		if(thummbnailTexture == null || _thumbnailImage == null)
		{
			return;
		}
		_thumbnailTexture = thummbnailTexture;
		_thumbnailImage.sprite = Utils.CreateSpriteFromTexture2D(_thumbnailTexture);
		if (ViewExternalViewer.Instance != null)
		{
			ViewExternalViewer.Instance.SetCurrentThumbnail = thummbnailTexture;
		}
	}

    public void SetInfoTextId(string infoId)
    {
		_languageTextInfo.ChangeLanguageText(infoId);
        if(!_isVersionSet)
        {
            InitLoadingScreenVersion();
        }
    }

    public void SetProgressBarPercentage(float percentage)
    {
        _progressBar.fillAmount = percentage;
    }

	public void SetTopInfoText(string infoId)
	{
		// Null becomes an empty string.
		_toplanguageTextInfo.text = !string.IsNullOrEmpty(infoId) ? infoId : string.Empty;
	}

    public void SetLoadingImage(Sprite image)
    {
        // The fitter's ratio is the sprite's width over its height, for example 1.5 for a 300x200
        // sprite.
        _customLoadingImage.GetComponent<AspectRatioFitter>().aspectRatio = image.bounds.size.x / image.bounds.size.y;
        if (gameObject.activeSelf)
        {
            // Outside the global version, or on its first loading page, the custom image fades in
            // over 0.5 seconds while the default logo fades out. Later pages, or an inactive
            // object, swap the images instantly.
            if(!My3DplayerManager.Instance.IsGlobalVersion || _isfirstTimeGlobalLoadingPage)
            {
                _poweredText.gameObject.SetActive(true);
                _customLoadingImage.gameObject.SetActive(true);
                _defaultloadingImage.gameObject.SetActive(true);
                _customLoadingImage.DOFade(1, 0.5f);
                _defaultloadingImage.DOFade(0,0.5f);
                _isfirstTimeGlobalLoadingPage = false;
                return;
            }
        }
        _defaultloadingImage.gameObject.SetActive(false);
        _customLoadingImage.gameObject.SetActive(true);
        _poweredText.gameObject.SetActive(true);

    }

    public void ResetLoadingImage()
    {
        // Reverts to the default logo and hides the custom image and _poweredText.
        _defaultloadingImage.gameObject.SetActive(true);
        _customLoadingImage.gameObject.SetActive(false);
        _poweredText.gameObject.SetActive(false);
    }
	private bool IsThumbnailBetweenScene()
	{
		return AbstractControler.IsExternalViewerMode && My3DplayerManager.Instance.ThumbnailBetweenScene != null;
	}

	private void SetThumbnailBetweenScene()
	{
		_thumbnailImage.sprite = My3DplayerManager.Instance.ThumbnailBetweenScene;
		if (ViewExternalViewer.Instance != null)
		{
			ViewExternalViewer.Instance.SetCurrentThumbnailSprite = _thumbnailImage.sprite;
		}
	}
}
