/*
 * Shows and hides an annotation panel along an animation timeline. Init copies the annotation's
 * line points, text, background color and linked medias into the panel, and takes the annotation's
 * delay and duration. While playing, the base class advances _cumulatedTime; when seeking, MoveTo
 * sets it directly. UpdateFadeWithCumulatedTime then turns that time into a panel alpha: with
 * fading on, alpha ramps in over _fadeTime, holds at 1 and ramps out after the duration; without
 * fading, the panel switches between 0 and 1. Init must run before InitAnimation, Update and
 * MoveToEnd, because all of them read _annotation.
 */
using DG.Tweening;
using UnityEngine;

public class AnnotationAnimation : CustomAbstractAnimation
{
    #region Value

    /// <summary>
    /// Length in seconds of each fade ramp. When fading is on, InitAnimation adds it to _finalTime,
    /// so the base Update keeps running through the fade-out before it calls MoveToEnd.
    /// </summary>
    private float _fadeTime = 0.175f;

    #endregion

    [SerializeField] private AnnotationFacingFloatingPanel _annotationPanel;

    #region Members

    private ModelScene3DAnnotationAnimation _annotation;
    /// <summary>
    /// Holds the pending WaitInitToFadeCoroutine, if any. Fade stops it, so only the most recently
    /// requested alpha is applied once the panel is ready.
    /// </summary>
    private Coroutine _waitInitCoroutine;

    #endregion

    #region Methods

    #region Public

    /// <summary>
    /// isId tells the panel whether txt is a lookup key or text to show. Linked medias come from
    /// the current point of interest: the editor's media list in editor mode, and GetMedias
    /// otherwise.
    /// </summary>
    public void Init(ModelScene3DAnnotationAnimation annotation, GameObject linkedGameObject)
    {
        _annotation = annotation;

        string txt;
        var isId = ComputeTextMessageAndIsId(out txt);
        _annotationPanel.Init(linkedGameObject, _annotation.m_lineStartPoint, _annotation.m_lineEndPoint, txt, isId, _annotation.m_backgroundColor);
        if (annotation.m_linkedMedias != null)
        {
            if (AbstractControler.IsEditorMode)
                _annotationPanel.InstantiateMedias(ModelEditor.Instance.Scene.CurrentPOI._medias, annotation.m_linkedMedias);
            else
            {
                _annotationPanel.InstantiateMedias(ModelPreview.Instance.Scene.CurrentPOI.GetMedias(), annotation.m_linkedMedias);
            }
        }

        // The base InitAnimation reads these values to compute begin and final times, so Init has
        // to run before it.
        _delay = annotation.m_delay;
        _duration = annotation.m_duration;
    }

    public override void InitAnimation()
    {
        base.InitAnimation();
        if (_annotation.m_fade)
        {
            _finalTime += _fadeTime;
        }
    }

    public override void Play()
    {
        base.Play();
    }

    #endregion

    #region Non Public

    protected override void Update()
    {
        base.Update();

        UpdateFade();
    }

    /// <summary>
    /// After the base sets _cumulatedTime to _duration, a fading panel is hidden at once, and then
    /// Kill is called on the annotation.
    /// </summary>
    protected override void MoveToEnd()
    {
        base.MoveToEnd();
        if (_annotation.m_fade)
        {
            Fade(0);
        }

        _annotation.Kill();
    }

    /// <summary>
    /// Left empty because visibility follows the absolute _cumulatedTime in
    /// UpdateFadeWithCumulatedTime, not the relative increments the base passes here.
    /// </summary>
    protected override void AnimateObject(float value, bool stop = false)
    {
    }

    /// <summary>
    /// Returns true only in preview mode, when LangManager has a non-empty string for the prefixed
    /// key; messageId is then that key. Otherwise messageId is text to display: the raw message in
    /// preview mode, or the editor's text for the id in editor mode. In external viewer mode it is
    /// a 60% size rich-text header above the message, holding the last updater's name and the last
    /// update date (read as a Windows file time, formatted day/month/year hour:minute). In any
    /// other mode it stays empty.
    /// </summary>
    private bool ComputeTextMessageAndIsId(out string messageId)
    {
        messageId = "";
        if (AbstractControler.IsPreviewMode)
        {
            string messId = "EAnn" + _annotation.m_message;
            if (LangManager.Instance.GetString(messId) != string.Empty)
            {
                messageId = "EAnn" + _annotation.m_message;
                return true;
            }
            else
            {
                messageId = _annotation.m_message;
            }
        }
        else if (AbstractControler.IsEditorMode)
        {
            messageId = ModelEditor.Instance.GetAnnotationTextForId(_annotation.m_message).ConverFindAndConvertStringToUrlInString();
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            messageId = "<size=60%>" + _annotation.m_lastUpdateName + " " + System.DateTime.FromFileTime((long)_annotation.m_lastUpdateDate).ToString("dd/MM/yy HH:mm") + "</size>\n" + _annotation.m_message;
        }

        return false;
    }
    
    /// <summary>
    /// Runs only after InitAnimation and while playing, so a paused annotation keeps its alpha;
    /// seeks go through MoveTo instead.
    /// </summary>
    private void UpdateFade()
    {
        if (!isInit || !isPlaying)
            return;
        UpdateFadeWithCumulatedTime();
    }

    /// <summary>
    /// Unlike the base version, the result is not clamped. With delay 2 and duration 1, endTime 5
    /// gives 3, which puts an annotation that does not last the whole step past its duration. An
    /// endTime of -1 gives the whole duration.
    /// </summary>
    protected override float GetEndTimeValue(float endTime)
    {
        float newDuration = 0f;
        if (endTime != -1f)
        {
            newDuration = endTime - _delay;
        }
        else
        {
            newDuration = _duration;
        }

        return newDuration;
    }

    /// <summary>
    /// Alpha depends only on absolute time, so a seek stores the target and re-evaluates it instead
    /// of applying a difference.
    /// </summary>
    protected override void MoveTo(float timeToMoveTo, bool fwd = true)
    {
        _cumulatedTime = timeToMoveTo;
        UpdateFadeWithCumulatedTime();
    }

    /// <summary>
    /// A time of -1 is treated as fully shown. Example with fading, _fadeTime 0.175 and duration 2:
    /// at 0.1 alpha is 0.1 / 0.175 ≈ 0.57; at 1 it is 1; at 2.1 it is 1 − 0.1 / 0.175 ≈ 0.43,
    /// unless the annotation lasts the whole step, which holds it at 1. The completion callback
    /// fires when alpha first reaches 1, but only for a whole-step annotation with duration -1,
    /// since the base Update never completes an unbounded duration.
    /// </summary>
    private void UpdateFadeWithCumulatedTime()
    {
        if (_annotation.m_fade)
        {
            if (_cumulatedTime == -1f)
            {
                if (_annotationPanel.CanvasGroupAlpha != 1)
                {
                    Fade(1);
                }
            }
            else if (_cumulatedTime <= _fadeTime)
            {
                float alpha = _cumulatedTime <= 0 ? 0f : _cumulatedTime / _fadeTime;
                if (_annotationPanel.CanvasGroupAlpha != alpha)
                {
                    Fade(alpha);
                }
            }
            else if (_cumulatedTime <= _duration || (_annotation.m_lastTheWholeStep && _cumulatedTime >= _fadeTime))
            {
                if (_annotationPanel.CanvasGroupAlpha != 1)
                {
                    Fade(1);
                    if (_onCompleteCallback != null && _duration == -1f && _annotation.m_lastTheWholeStep)
                    {
                        _onCompleteCallback();
                    }
                }
            }
            else if (!_annotation.m_lastTheWholeStep && _cumulatedTime > _duration)
            {
                var alpha = (_cumulatedTime - _duration) / _fadeTime;
                Fade(1 - alpha);
            }
        }
        else
        {
            // Without fading, the panel is hidden at time zero or earlier. It is shown once time
            // is positive and either the annotation lasts the whole step or time has not passed
            // the duration.
            if (_cumulatedTime <= 0)
            {
                if (_annotationPanel.CanvasGroupAlpha != 0)
                    Fade(0);
            }

            if ((_annotation.m_lastTheWholeStep && _cumulatedTime > 0 ) || (!_annotation.m_lastTheWholeStep && _cumulatedTime > 0 && _cumulatedTime <= _duration))
            {
                if (_annotationPanel.CanvasGroupAlpha != 1)
                {
                    Fade(1);
                    if (_onCompleteCallback != null && _duration == -1f && _annotation.m_lastTheWholeStep)
                    {
                        _onCompleteCallback();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A newer call cancels any deferred one, and force bypasses the IsInit check. In editor mode,
    /// alpha 0 also clears the editor's inside-annotation flag, and the panel's visibility follows
    /// whether alpha is nonzero. A panel that is not yet initialised receives the value later
    /// through WaitInitToFadeCoroutine.
    /// </summary>
    private void Fade(float value, bool force = false)
    {
        if (_waitInitCoroutine != null)
        {
            StopCoroutine(_waitInitCoroutine);
            _waitInitCoroutine = null;
        }

        if (force || _annotationPanel.IsInit)
        {
            _annotationPanel.SetCanvasAndLineAlpha(value);
            if (AbstractControler.IsEditorMode)
            {
                if (value == 0f && ViewEditor.Instance.IsInsideAnnotation)
                    ViewEditor.Instance.SetInsideAnnotation(false);
                _annotationPanel.SetVisible(value!=0);
            }
        }
        else if (!_annotationPanel.IsInit)
        {
            _waitInitCoroutine = StartCoroutine(WaitInitToFadeCoroutine(value));
        }
    }

    /// <summary>
    /// Wait the _annotationPanel is init to fade to value
    /// </summary>
    private System.Collections.IEnumerator WaitInitToFadeCoroutine(float value)
    {

        while(!_annotationPanel.IsInit)
        {
            yield return new WaitForEndOfFrame();
        }

        // Goes back through Fade so that the editor visibility handling also applies.
        Fade(value);
    } 
    #endregion

    #endregion
}
