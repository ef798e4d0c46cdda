/*
 * Runs a compact footer and header overlay whose visibility and progress-bar expansion follow the
 * mouse. Awake converts serialized zone sizes into screen-pixel rectangles once. Update then polls
 * the mouse each frame against them and sends Fade and ProgressBarOpen to the footer animator only
 * when a state changes. Init builds a segmented progress bar with one clickable step and one
 * separator per POI, and each POI change recolors the separators up to the current one. When the
 * player records the current sequence, the layout switches to a fixed recording view with a
 * pulsing knob, which is stopped once recording ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;

public class FooterHeaderMinimalViewPreview : AbstractFooterViewPreview
{
    [SerializeField] private Animator _titleMinimalAnimator;
    [SerializeField] private LanguageText _titleMinimalLanguageText;
    [SerializeField] private LanguageText _nextTitleMinimalLanguageText;
    [SerializeField] private GameObject _PlayMinimalButton;
    [SerializeField] private GameObject _PauseMinimalButton;
    [SerializeField] private GameObject _ReplayMinimalButton;
    [SerializeField] private Image _moreInfoMinimalImage;
    [SerializeField] private GameObject _optionsButton;
    [SerializeField] private GameObject _popupOptions;
    [SerializeField] private RectTransform _footerRectTransform;
    [SerializeField] private float _footerFadeZoneHeight;
    [SerializeField] private float _footerProgressBarHeight;
    [SerializeField] private GameObject _footerInfo;
    [SerializeField] private Vector2 _headerFadeZone;
    [SerializeField] private Image _progressBar;
    [SerializeField] private Image _separatorProgressBar;
    [SerializeField] private Transform _separatorContainer;
    [SerializeField] private Button _stepProgressBar;
    [SerializeField] private Transform _stepsContainer;
    [SerializeField] private Color pastStepColor = Color.white;
    [SerializeField] private Color nextStepColor = Color.black;
    [SerializeField] private CanvasGroup _container;

    [SerializeField] private GameObject _notificationRecord;
    [SerializeField] private GameObject _antiClic;
    [SerializeField] private Image _knobRecord;
    /// <summary>
    /// Infinite yoyo fade started in InitNotificationRecorder; null when not running.
    /// </summary>
    private Tweener _knobTweenRecord;

    /// <summary>
    /// Index 0 of each of these lists holds the serialized template; later entries are clones kept
    /// across Init calls and hidden when unused.
    /// </summary>
    private List<Image> _separators = new List<Image>();
    private List<Button> _steps = new List<Button>();
    /// <summary>
    /// Screen-pixel rectangles with a bottom-left origin, matching Input.mousePosition; built once
    /// in Awake from the screen size at that time.
    /// </summary>
    private Rect _footerFadeScreenRect;
    private Rect _footerOpenProgressBarScreenRect;
    private Rect _footerCloseProgressBarScreenRect;
    private Rect _headerFadeScreenRect;
    /// <summary>
    /// Last values sent to the animator, so SetBool is called only on a change.
    /// </summary>
    private bool _isFade = false;
    private bool _isProgressBarExpand = false;

    protected override Animator _titleAnimator
    {
        get { return _titleMinimalAnimator; }
    }
    protected override LanguageText _titleLanguageText
    {
        get { return _titleMinimalLanguageText; }
    }
    protected override LanguageText _nextTitleLanguageText
    {
        get { return _nextTitleMinimalLanguageText; }
    }

    protected override GameObject _PlayButton
    {
        get { return _PlayMinimalButton; }
    }
    protected override GameObject _PauseButton
    {
        get { return _PauseMinimalButton; }
    }
    protected override GameObject _ReplayButton
    {
        get { return _ReplayMinimalButton; }
    }
    protected override Image _moreInfoImage
    {
        get { return _moreInfoMinimalImage; }
    }
    private void Awake()
    {
        RectTransform rectTransform = this.GetComponent<RectTransform>();
        // Footer zone: a full-width band at the bottom of the screen, with the serialized height
        // scaled by this object's local Y scale.
        this._footerFadeScreenRect = new Rect(0, 0, Screen.width, (this._footerFadeZoneHeight * rectTransform.localScale.y));
        // Starts at the title bar's height, which is read here before InitNotificationRecorder
        // below resizes it, so it uses the size the title bar has when Awake runs.
        this._footerCloseProgressBarScreenRect = new Rect(0, this._TitleBarRectTransform.sizeDelta.y * rectTransform.localScale.y, Screen.width, (this._footerProgressBarHeight * rectTransform.localScale.y));

        // Same band, but starting at the footer's height, for use while the description is open.
        this._footerOpenProgressBarScreenRect = new Rect(0, this._footerRectTransform.sizeDelta.y * rectTransform.localScale.y, Screen.width, (this._footerProgressBarHeight * rectTransform.localScale.y));


        Vector2 fadeZone = new Vector2(this._headerFadeZone.x * rectTransform.localScale.x, this._headerFadeZone.y * rectTransform.localScale.y);
        // Anchored to the top-right corner: on a 1920x1080 screen with zone (300, 100) at scale 1,
        // the rect spans x 1620 to 1920 and y 980 to 1080.
        this._headerFadeScreenRect = new Rect(Screen.width - fadeZone.x, Screen.height - fadeZone.y, fadeZone.x, fadeZone.y);

        InitNotificationRecorder();
    }

    public override void Init(List<ModelScenePOI> pois)
    {
        base.Init(pois);
        InitProgressBar(pois);
    }

    void Update()
    {
        Vector2 position = Input.mousePosition;

        // With the description closed, hovering either fade zone shows the overlay, and leaving
        // both fades it unless the pointer is inside the window.
        if (_isOpenDescriptionFooter == false)
        {
            if (this._footerFadeScreenRect.Contains(position) || this._headerFadeScreenRect.Contains(position))
            {
                if (this._isFade != false)
                {
                    this._isFade = false;
                    this._footerAnimator.SetBool("Fade", this._isFade);
                }
            }
            else if (this._isInsideWindow == false && this._isFade != true)
            {
                this._isFade = true;
                this._footerAnimator.SetBool("Fade", this._isFade);
            }

            // The progress bar expands while the pointer is in the band that starts at the title
            // bar's height.
            if (this._footerCloseProgressBarScreenRect.Contains(position))
            {
                if (this._isProgressBarExpand != true)
                {
                    this._isProgressBarExpand = true;
                    this._footerAnimator.SetBool("ProgressBarOpen", this._isProgressBarExpand);
                }
            }
            else if (this._isProgressBarExpand != false)
            {
                this._isProgressBarExpand = false;
                this._footerAnimator.SetBool("ProgressBarOpen", this._isProgressBarExpand);
            }
        }
        else
        {
            // With the description open, only expansion is handled, using the band at the footer's
            // height; fading is left as it is apart from the check below.
            if (this._footerOpenProgressBarScreenRect.Contains(position))
            {
                if (this._isProgressBarExpand != true)
                {
                    this._isProgressBarExpand = true;
                    this._footerAnimator.SetBool("ProgressBarOpen", this._isProgressBarExpand);
                }
            }
            else if (this._isProgressBarExpand != false)
            {
                this._isProgressBarExpand = false;
                this._footerAnimator.SetBool("ProgressBarOpen", this._isProgressBarExpand);
            }
        }

        // Applies in both branches: being inside the window always cancels a fade.
        if (this._isInsideWindow == true && this._isFade == true)
        {
            this._isFade = false;
            this._footerAnimator.SetBool("Fade", this._isFade);
        }

        // Called every frame so the knob pulse stops on the first frame after recording turns off.
        KillAnimKnob();
    }

    public override void UpdateFooterWithCurrentPoi(ModelScenePOI poi, int indexPoi, bool isPaused, bool isDone)
    {
        base.UpdateFooterWithCurrentPoi(poi, indexPoi, isPaused, isDone);
        // Separators are recolored after the inherited update has run.
        UpdateProgressBarSeparator(indexPoi);
    }

    public override void OnClickOnOpenCloseButton()
    {
        base.OnClickOnOpenCloseButton();
    }

    void InitProgressBar(List<ModelScenePOI> pois)
    {
        int nbStep = pois.Count;
        // Seed each list with its template once; on later calls the lists already hold earlier
        // clones.
        if (this._steps.Count == 0)
        {
            this._steps.Add(this._stepProgressBar);
        }
        if (this._separators.Count == 0)
        {
            this._separators.Add(this._separatorProgressBar);
        }
        // Separator 0 marks the start of the bar and stays transparent. Clones are made from it,
        // so they start transparent until the loop below colors them.
        this._separators[0].color = new Color(0, 0, 0, 0);

        // Clones are added until there are nbStep entries: 4 POIs give separators 0 to 3, of which
        // 1 to 3 are shown.
        if (nbStep + 1 > this._separators.Count)
        {
            for (int i = this._separators.Count; i < nbStep; i++)
            {
                this._separators.Add(Instantiate(this._separators[0], this._separatorContainer));
            }
        }

        for (int i = 1; i < this._separators.Count; i++)
        {
            this._separators[i].color = this.nextStepColor;
            if (i < nbStep)
            {
                this._separators[i].enabled = true;
            }
            else
            {
                // Extra separators left from a longer earlier sequence are hidden, not destroyed.
                this._separators[i].enabled = false;
            }
        }

        if (nbStep + 1 > this._steps.Count)
        {
            for (int i = this._steps.Count; i < nbStep; i++)
            {
                this._steps.Add(Instantiate(this._steps[0], this._stepsContainer));
            }
        }

        for (int i = 0; i < this._steps.Count; i++)
        {
            this._steps[i].gameObject.SetActive(i < nbStep);
            // Listeners are cleared before re-adding so repeated Init calls do not stack click
            // handlers.
            this._steps[i].onClick.RemoveAllListeners();
            if (i < nbStep)
            {
                // Copied into a per-iteration local so each listener sends its own POI id.
                string index = pois[i].m_id;
                this._steps[i].onClick.AddListener(() => { this.OnClickOnStep(index); });
            }
        }
    }

    void UpdateProgressBarSeparator(int currentStep)
    {
        for (int i = 1; i < this._separators.Count; i++)
        {
            // Separators 1 through currentStep take the past color: at step 2, separators 1 and 2
            // are past and the rest are next.
            if (i < currentStep + 1)
            {
                this._separators[i].color = this.pastStepColor;
            }
            else
            {
                this._separators[i].color = this.nextStepColor;
            }
        }
    }

    public override void SetProgressBarValue(float value)
    {
        // Maps the in-step value into the current step's slice: step 2 of 4 with value 0.5 gives
        // 2/4 + 0.5/4 = 0.625.
        this._progressBar.fillAmount = this._indexCurrentPoi / (float)this._totalStep + value / this._totalStep;
    }

    private void OnClickOnStep(string id)
    {
        // Only sends the POI id as a message; nothing in this view changes here.
        Messenger.Broadcast("_ON_CLICK_POI_BUTTON_", id);
    }

    public void OnClickOnOptionsButton()
    {
        _popupOptions.SetActive(!_popupOptions.activeSelf);
    }

    public void OnClickOnSwitchFullInterfaceButton()
    {
        ViewPreview.Instance.SwitchToClassicUI();
    }

    private void InitNotificationRecorder()
    {
        // Recording shows the anti-click layer and the notification, grows the title bar from 40
        // to 120, hides the options button and footer info, and colors the bar red.
        _antiClic.SetActive(My3DplayerManager.Instance.RecordCurrentSequence);
        _notificationRecord.SetActive(My3DplayerManager.Instance.RecordCurrentSequence);

        this._TitleBarRectTransform.sizeDelta = My3DplayerManager.Instance.RecordCurrentSequence ? new Vector2(0, 120) : new Vector2(0, 40);
        _optionsButton.SetActive(!My3DplayerManager.Instance.RecordCurrentSequence);
        _footerInfo.SetActive(!My3DplayerManager.Instance.RecordCurrentSequence);
        _progressBar.color = My3DplayerManager.Instance.RecordCurrentSequence ? Color.red : new Color(0,.5490196f, .7490196f);

        if (My3DplayerManager.Instance.RecordCurrentSequence)
        {
            // With the footer animator disabled, later Fade and ProgressBarOpen changes from
            // Update no longer animate the footer, which is pinned at zero position and size with
            // a fully opaque container.
            _footerAnimator.enabled = false;
            _footerRectTransform.anchoredPosition = Vector2.zero;
            _footerRectTransform.sizeDelta = Vector2.zero;

            _container.alpha = 1;

            TweenParams tweenParams = new TweenParams().SetLoops(-1, LoopType.Yoyo);
            // Fades the knob to half alpha over one second and back, looping forever (-1) until
            // KillAnimKnob stops it.
            _knobTweenRecord = _knobRecord.DOFade(.5f, 1).SetAs(tweenParams);
            _knobTweenRecord.Play();
        }
    }
    private void KillAnimKnob()
    {
        if(My3DplayerManager.Instance.RecordCurrentSequence == false && _knobTweenRecord != null)
        {
            _knobTweenRecord.Kill();
            // Cleared so the kill happens only once.
            _knobTweenRecord = null;
        }
    }
}
