/*
 * Base footer for a step-by-step point-of-interest preview. It shows the current POI's title,
 * description and media, play, pause and replay controls, a blinking "more info" hint, and the
 * measure unit. A caller runs Init with the POI list, then calls UpdateFooterWithCurrentPoi
 * repeatedly. Text, media and the hint are rebuilt only when the POI index changes, while button
 * state is refreshed on every call. Button clicks only broadcast Messenger events, and the unit
 * text listens for "_UPDATE_MEASURE_UNIT_" from OnEnable until OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Abstract the FooterView containing the description, medias, progress bar, and next/previous buttons 
/// </summary>
public class AbstractFooterViewPreview : AbstractWindowView
{
    [SerializeField]
    protected LanguageText _descriptionLanguageText;
    [SerializeField]
    protected Transform _mediaContainer;
    [SerializeField]
    protected GameObject _MediaPrefab;
    [SerializeField]
    protected Animator _footerAnimator;
    [SerializeField]
    protected TextMeshProUGUI _mesureUnitText;
    [SerializeField]
    protected RectTransform _TitleBarRectTransform;

    /// <summary>
    /// Toggled by OnClickOnOpenCloseButton and reset to false by Init. It decides HeightWindow and
    /// which branch the more-info hint takes.
    /// </summary>
    protected bool _isOpenDescriptionFooter;
    /// <summary>
    /// A looping color tween on _moreInfoImage. It is created on first need in
    /// UpdateMoreInfoCoroutine and killed by ResetBlinkTweener.
    /// </summary>
    protected DG.Tweening.Tweener _blinkMoreInfo;
    /// <summary>
    /// Media views owned by this footer. They are destroyed and the list is cleared before each new
    /// POI's media are created.
    /// </summary>
    protected List<MediaViewElement> _medias = new List<MediaViewElement>();
    /// <summary>
    /// The number of POIs given to the last Init.
    /// </summary>
    protected int _totalStep;
    /// <summary>
    /// Index of poi where this window is. If it's not same with the FooterView to update, we changed text and medias.
    /// </summary>
    protected int _indexCurrentPoi = -1;

    /// <summary>
    /// This and the following virtual properties return null here. SetTextForCurrentPoi,
    /// UpdatePlayPauseButtonFooter and UpdateMoreInfoCoroutine dereference them, so a derived view
    /// has to override every one its calls reach.
    /// </summary>
    protected virtual Animator _titleAnimator
    {
        get
        {
            return null;
        }
    }

    protected virtual LanguageText _titleLanguageText
    {
        get
        {
            return null;
        }
    }

    protected virtual LanguageText _nextTitleLanguageText
    {
        get
        {
            return null;
        }
    }

    protected virtual TextMeshProUGUI _InfoStepText
    {
        get
        {
            return null;
        }
    }

    protected virtual GameObject _PlayButton
    {
        get
        {
            return null;
        }
    }

    protected virtual GameObject _PauseButton
    {
        get
        {
            return null;
        }
    }

    protected virtual GameObject _ReplayButton
    {
        get
        {
            return null;
        }
    }

    protected virtual Image _moreInfoImage
    {
        get
        {
            return null;
        }
    }

    protected virtual Image _progressBarsImage
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Unity method called when scripts is active
    /// </summary>
    protected void OnEnable()
    {
        Messenger.AddListener("_UPDATE_MEASURE_UNIT_", UpdateMesureUnit);
    }

    /// <summary>
    /// Unity method called when scripts is destroyed
    /// </summary>
    public void OnDestroy()
    {
        Messenger.RemoveListener("_UPDATE_MEASURE_UNIT_", UpdateMesureUnit);

        // The tween is killed and this object's coroutines stopped. The more-info coroutine runs
        // on ResourcesManager.Instance, so StopAllCoroutines here does not stop it.
        ResetBlinkTweener();
        StopAllCoroutines();
    }

    /// <summary>
    /// Fill all from first pois's scenes.
    /// </summary>
    /// <param name="pois"></param>
    public virtual void Init(List<ModelScenePOI> pois)
    {
        // Init kills any blink and marks the description closed, but leaves _indexCurrentPoi as it
        // is. A first update whose index equals the last one shown therefore rebuilds no text or
        // media.
        ResetBlinkTweener();

        _isOpenDescriptionFooter = false;

        _totalStep = pois.Count;
    }

    /// <summary>
    /// Update the footer view (media, description) if the current poi has changed
    /// </summary>
    /// <param name="poi"></param>
    /// <param name="indexPoi"></param>
    public virtual void UpdateFooterWithCurrentPoi(ModelScenePOI poi, int indexPoi, bool isPaused, bool isDone)
    {
        // For example, calls with indexes 0, 0 and 1 rebuild on the first and third calls only;
        // the second only refreshes the buttons.
        if (_indexCurrentPoi != indexPoi)
        {
            SetTextForCurrentPoi(poi, indexPoi);

            // Media must be rebuilt before UpdateMoreInfo, because the hint's check on
            // _medias.Count can run at once when the language manager is already initialized.
            InstantiateMedias(poi);

            UpdateMoreInfo();
        }

        UpdatePlayPauseButtonFooter(poi, isPaused, isDone);

        // Stored after the comparison above, so the next call detects a change of POI.
        _indexCurrentPoi = indexPoi;
    }

    #region MoreInfo

    public void ResetBlinkTweener()
    {
        if (_blinkMoreInfo != null)
        {
            // Kill(false) stops the tween without completing it, so the image keeps its current
            // color rather than jumping to the tween's end value.
            _blinkMoreInfo.Kill(false);
            _blinkMoreInfo = null;
        }
    }

    #endregion MoreInfo

    #region Texts

    /// <summary>
    /// Change text of description, next poi's title 
    /// </summary>
    /// <param name="poi"></param>
    /// <param name="indexPoi"></param>
    protected virtual void SetTextForCurrentPoi(ModelScenePOI poi, int indexPoi)
    {
        // The next-title slot has no ID only before the first switch. It is filled with this POI's
        // title, so the swap below moves that title into the visible title.
        if (_nextTitleLanguageText.LanguageID == "")
        {
            _nextTitleLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOITitle(), null);
        }
        // After a move from POI 0 to POI 1, the title holds POI 0's title and the next title holds
        // POI 1's; the SwitchBottom animation carries the visible change.
        AnimateSwitchTextToNewPoi(poi);
        _descriptionLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOIDescription(), null);
    }

    protected void AnimateSwitchTextToNewPoi(ModelScenePOI poi)
    {
        _titleLanguageText.ChangeLanguageText(_nextTitleLanguageText.LanguageID);
        _nextTitleLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOITitle(), null);
        _titleAnimator.SetTrigger("SwitchBottom");

        // The Animator does not update on an inactive object, so the outgoing title is made fully
        // transparent while its RGB channels are kept.
        if (!gameObject.activeInHierarchy)
        {
            Color c = _titleLanguageText.GetComponent<TextMeshProUGUI>().color;
            _titleLanguageText.GetComponent<TextMeshProUGUI>().color = new Color(c.r, c.g, c.b, 0f);
        }
    }

    #endregion Texts

    #region Bar progress and buttons

    /// <summary>
    /// Does nothing here; it is a hook for derived views.
    /// </summary>
    public virtual void SetProgressBarValue(float value)
    {

    }

    public void OnClickPreviousButton()
    {
        Messenger.Broadcast("_ON_CLICK_PREVIOUSPOI_BUTTON_");
    }

    public void OnClickNextButton()
    {
        Messenger.Broadcast("_ON_CLICK_NEXTPOI_BUTTON_");
    }

    /// <summary>
    /// Update the play/pause button visual state
    /// </summary>
    /// <param name="currentPoi"></param>
    public void UpdatePlayPauseButtonFooter(ModelScenePOI currentPoi, bool isPaused, bool isDone)
    {
        // Two layouts. When the scene has animations that end, the buttons show replay when done,
        // and otherwise pause or play. When it has none, play is shown greyed out and disabled.
        if (currentPoi.m_scene3DModel.HasNotNeverEndingAnimationsToPlay())
        {
            if (isDone)
            {
                _PauseButton.SetActive(false);
                _PlayButton.SetActive(false);
                _ReplayButton.SetActive(true);
            }
            else
            {
                if (isPaused)
                {
                    // A play button with more than one child has its second child's image
                    // recolored; otherwise the Button's normal color is changed. The grey 166/255
                    // is about 0.65 per channel.
                    if (_PlayButton.transform.childCount > 1)
                    {
                        _PlayButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 0, 0);
                    }
                    else
                    {
                        ColorBlock colors = _PlayButton.GetComponent<Button>().colors;
                        colors.normalColor = new Color(166f / 255f, 166f / 255f, 166f / 255f);
                        _PlayButton.GetComponent<Button>().colors = colors;
                    }
                    _PlayButton.GetComponent<Button>().interactable = true;
                }
                _PauseButton.SetActive(!isPaused);
                _PlayButton.SetActive(isPaused);
                _ReplayButton.SetActive(false);
            }
        }
        else
        {
            _ReplayButton.SetActive(false);
            _PauseButton.SetActive(false);
            _PlayButton.SetActive(true);
            if (_PlayButton.transform.childCount > 1)
            {
                _PlayButton.transform.GetChild(1).GetComponent<Image>().color = new Color(166f / 255f, 166f / 255f, 166f / 255f);
            }
            else
            {
                ColorBlock colors = _PlayButton.GetComponent<Button>().colors;
                colors.normalColor = new Color(166f / 255f, 166f / 255f, 166f / 255f);
                _PlayButton.GetComponent<Button>().colors = colors;
            }
            _PlayButton.GetComponent<Button>().interactable = false;
        }
    }

    public void OnClickOnPauseButton()
    {
        Messenger.Broadcast("_ON_CLICK_PAUSE_ANIMATION_BUTTON_");
    }

    public void OnClickOnPlayButton()
    {
        Messenger.Broadcast("_ON_CLICK_PLAY_ANIMATION_BUTTON_");
    }

    public void OnClickOnReplayButton()
    {
        // Replay resets the current POI's timer first, then sends the same event as Play.
        ViewPreview.Instance.ResetTimerCurrentPoi();
        Messenger.Broadcast("_ON_CLICK_PLAY_ANIMATION_BUTTON_");
    }

    #endregion Bar progress and buttons


    #region Description + medias (moreInfo)

    /// <summary>
    /// OnClick on button to open the Description Footer
    /// </summary>
    public virtual void OnClickOnOpenCloseButton()
    {
        _isOpenDescriptionFooter = !_isOpenDescriptionFooter;

        // The animator's "Open" bool mirrors the flag, and the hint is re-evaluated for the new
        // state.
        _footerAnimator.SetBool("Open", _isOpenDescriptionFooter);

        UpdateMoreInfo();
    }

    /// <summary>
    /// Blink the more info button if needed.
    /// </summary>
    public virtual void UpdateMoreInfo()
    {
        // The coroutine is hosted on ResourcesManager.Instance, so it runs whether or not this
        // footer is active.
        ResourcesManager.Instance.StartCoroutine(UpdateMoreInfoCoroutine());
    }

    /// <summary>
    /// Wait that the language is initialized to set _moreInfoImage's color
    /// </summary>
    /// <returns></returns>
    protected IEnumerator UpdateMoreInfoCoroutine()
    {
        // Waits frame by frame until the language manager is initialized, so the description text
        // checked below has been resolved.
        while (!LangManager.Instance.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }

        // With no description text, no media and a closed panel, the hint is hidden. An open panel
        // rewinds the blink to its start color. Any other case shows the hint and blinks it.
        if (_descriptionLanguageText.GetComponent<TextMeshProUGUI>().text == "" && _medias.Count == 0 && !_isOpenDescriptionFooter)
        {
            _moreInfoImage.gameObject.SetActive(false);

            _blinkMoreInfo.Play();

            if (_blinkMoreInfo != null)
            {
                _blinkMoreInfo.Rewind();
            }
        }
        else if (_isOpenDescriptionFooter)
        {
            if (_blinkMoreInfo != null)
            {
                _blinkMoreInfo.Rewind();
            }
        }
        else
        {
            if (!_moreInfoImage.gameObject.activeSelf)
            {
                _moreInfoImage.gameObject.SetActive(true);
            }

            if (_blinkMoreInfo == null)
            {
                // Fades the image toward white at half alpha over one second, then back. A loop
                // count of -1 with Yoyo repeats this without end.
                _blinkMoreInfo = _moreInfoImage.DOColor(new Color(1, 1, 1, .5f), 1).SetLoops(-1, LoopType.Yoyo);
                _blinkMoreInfo.Play();
            }
            else
            {
                // An existing tween is restarted from its beginning instead of creating a second
                // one.
                _blinkMoreInfo.Restart();
            }
        }
    }
    #endregion Description + medias (moreInfo)

    #region Media

    /// <summary>
    /// Instantiate in mediaContainer all Medias in poi's scene
    /// </summary>
    /// <param name="poi"></param>
    protected void InstantiateMedias(ModelScenePOI poi)
    {
        DestroyExisitingMedias();

        // Defaults to an empty list, so a POI without a marker model gets no media and the loop is
        // skipped.
        List<ModelSceneMediaMarker> scenePOIMedias = new List<ModelSceneMediaMarker>();
        if (poi.m_sceneMarkerModel != null)
        {
            scenePOIMedias = poi.m_sceneMarkerModel.CheckPOIMedias();
        }
        foreach (ModelSceneMediaMarker media in scenePOIMedias)
        {
            // Each media item gets its own prefab instance under the container, initialized with
            // its marker and tracked for later destruction.
            MediaViewElement mediaView = Instantiate(_MediaPrefab, _mediaContainer).GetComponent<MediaViewElement>();

            mediaView.Init(media);

            _medias.Add(mediaView);
        }
    }

    /// <summary>
    /// Destroy existing Medias
    /// </summary>
    protected void DestroyExisitingMedias()
    {
        if (_medias != null)
        {
            if (_medias.Count > 0)
            {
                foreach (MediaViewElement m in _medias)
                {
                    Destroy(m.gameObject);
                }
            }
        }
        // Destroy takes effect at the end of the frame, so the list is cleared here to stop stale
        // entries from counting toward _medias.Count.
        _medias.Clear();
    }

    #endregion Media

    #region Mesure / RulerUnit

    /// <summary>
    /// Show or hide the measure unit
    /// </summary>
    /// <param name="show"></param>
    public void ShowHideMesureUnit(bool show)
    {
        // Shows or hides the unit's parent object, and refreshes the text only when showing it.
        _mesureUnitText.transform.parent.gameObject.SetActive(show);

        if (show)
        {
            _mesureUnitText.text = AbstractControler.AbstractInstance.GetCurrentUnitMeasure().ToString();
        }
    }

    /// <summary>
    /// Update the content of mesureUnitText
    /// </summary>
    public void UpdateMesureUnit()
    {
        // Skips the update while the unit is hidden; ShowHideMesureUnit(true) sets the current
        // value when it is shown again.
        if (_mesureUnitText.transform.parent.gameObject.activeInHierarchy)
        {
            _mesureUnitText.text = AbstractControler.AbstractInstance.GetCurrentUnitMeasure().ToString();
        }
    }

    #endregion Mesure / RulerUnit

    #region Window Info
    public override float HeightWindow
    {
        get
        {
            // When collapsed, the window height is the title bar's height; when open, it is the
            // height of the first child's RectTransform.
            if (!_isOpenDescriptionFooter)
            {
                return _TitleBarRectTransform.sizeDelta.y;
            }

            return transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
        }
    }
    #endregion
}
