/*
 * Footer used while recording. It gives the abstract footer its title texts and animator, creates
 * an on-screen copy of the main camera, and can redirect the main camera into a render texture
 * sized to the chosen recording resolution. SetCurrentPoi feeds the next POI title into the base
 * class's switch animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecorderUIViewPreview : AbstractFooterViewPreview {

    /// <summary>
    /// If you want that the title pop, you need to enter an instance of the title. If not leave this object null.
    /// </summary>
    [SerializeField]
    private Animator        _titleMinimalAnimator;
    [SerializeField]
    private LanguageText    _titleMinimalLanguageText;
    [SerializeField]
    private LanguageText    _nextTitleMinimalLanguageText;

    /// <summary>
    /// Clone of the main camera, created in Start, that keeps drawing to the screen.
    /// </summary>
    private Camera _userCameraSee;

    [SerializeField]
    private RectTransform   _rectTransformRenderToTexture;

    [SerializeField]
    private RenderTexture   _renderToTextureRecorder;

    [SerializeField]
    private CanvasScalerCustom _getResolution;

    protected override LanguageText     _titleLanguageText => _titleMinimalLanguageText;
    protected override LanguageText     _nextTitleLanguageText => _nextTitleMinimalLanguageText;
    protected override Animator         _titleAnimator => _titleMinimalAnimator;

    protected override void Start()
    {
        base.Start();
        // The clone renders to the screen at depth 2, above the main camera's depth 1 set by
        // SetSizeRectTransformTexture. Removing its tag keeps Camera.main resolving to the
        // original, and its AudioListener is destroyed so the scene keeps only one.
        _userCameraSee = Instantiate(Camera.main);
        _userCameraSee.transform.position = Vector3.zero;
        _userCameraSee.transform.parent = Camera.main.gameObject.transform.parent;
        _userCameraSee.targetTexture = null;
        _userCameraSee.tag = "Untagged";
        Destroy(_userCameraSee.GetComponent<AudioListener>());
        _userCameraSee.depth = 2;
    }

    void Update()
    {
    }

    public void SetCurrentPoi(ModelScenePOI poi, int indexPoi)
    {
        // The next-title text takes the POI title only while it has no language id; the animation
        // then switches to it.
        if (_nextTitleMinimalLanguageText.LanguageID == "")
            _nextTitleMinimalLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOITitle(), null);

        AnimateSwitchTextToNewPoi(poi);
    }

    public void SetSizeRectTransformTexture()
    {
        var ratio = ((float)_getResolution.referenceResolution.x / (float)_getResolution.referenceResolution.y);
        var heightResult = My3DplayerManager.Instance.ResolutionChooseHeight;
        var ratio2 = ((float)_getResolution.referenceResolution.y / (float)_getResolution.referenceResolution.x);
        var WidthResult = My3DplayerManager.Instance.ResolutionChooseWidth;

        // The render texture and the displayed rect both take the chosen resolution directly; for
        // example, 1920 by 1080 gives a 1920x1080 texture and rect.
        var width = My3DplayerManager.Instance.ResolutionChooseWidth;
        var height = My3DplayerManager.Instance.ResolutionChooseHeight;

        _renderToTextureRecorder.width = Convert.ToInt32(width);
        _renderToTextureRecorder.height = Convert.ToInt32(height);
        _rectTransformRenderToTexture.sizeDelta = new Vector2(width, height);

        // From here on the main camera draws only into the texture, while the clone from Start
        // draws on top on screen.
        Camera.main.depth = 1;
        Camera.main.targetTexture = _renderToTextureRecorder;
    }
}
