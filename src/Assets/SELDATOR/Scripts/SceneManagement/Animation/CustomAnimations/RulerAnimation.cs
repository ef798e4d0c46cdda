/*
 * Shows a ruler prefab during a step and animates only its transparency, since AnimateObject does
 * nothing. Init instantiates the ruler under a container, configures it from the
 * ModelScene3DRulerAnimation data, and starts it fully transparent. Each Update and each MoveTo
 * maps _cumulatedTime to an alpha. With m_fade set, the ruler fades in over _fadeTime, stays
 * visible, and then fades out after _duration unless it lasts the whole step. Without fading it
 * switches between 0 and 1. MoveToEnd hides the ruler and kills the data animation; Kill destroys
 * the ruler object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RulerAnimation : CustomAbstractAnimation
{
    private ModelScene3DRulerAnimation _rulerAnim;
    private RulerPreview _ruler;
    /// <summary>
    /// Length of each fade in and fade out, in the same units as _cumulatedTime.
    /// </summary>
    private float _fadeTime = 0.175f;

    private float RulerAlphaValue
    {
        get { return _ruler.AlphaValue; }
    }

    public void Init(ModelScene3DRulerAnimation rulerAnim, GameObject container)
    {
        Debug.Log("Init anim");
        _rulerAnim = rulerAnim;
        _delay = rulerAnim.m_delay;
        _duration = rulerAnim.m_duration;
        _ruler = (Instantiate(Resources.Load("Interface/Prefabs/Common/Ruler")) as GameObject).GetComponent<RulerPreview>();
        _ruler.transform.SetParent(container.transform);

        Debug.Log("rulerAnim.m_lineStartPoint " + rulerAnim.m_lineStartPoint);

        // A CircleEdge ruler measures on a single object, so the first object is passed as the
        // second one too.
        _ruler.SetRulerAnimation(rulerAnim.m_GameObject, rulerAnim.m_lineStartPoint, rulerAnim.m_rulerType == RulerPreview.RulerType.CircleEdge ? rulerAnim.m_GameObject : rulerAnim.m_SecondGameObject,
            rulerAnim.m_secondLineStartPoint, rulerAnim.m_shift, rulerAnim.m_LocalOrientation, rulerAnim.m_rulerType, rulerAnim.m_distance, rulerAnim.m_curvePoints);

        // Starts invisible until the timeline reaches it.
        Fade(0);

        //avoid blinking ruler before first update
        if (AbstractControler.IsExternalViewerMode || (AbstractControler.IsPreviewMode && ControlerPreview.Instance.IsOpeningExternalViewer))
        {
            // In these viewer modes alpha is set to 1 only after the frame ends.
            StartCoroutine(SetToUnfadeAfterFrameCoroutine());
        }
    }

    public override void InitAnimation()
    {
        base.InitAnimation();
        if (_rulerAnim.m_fade)
        {
            // Adds the fade-out span after whatever end time the base set, so the fade can finish.
            _finalTime += _fadeTime;
        }
    }

    protected override void Update()
    {
        base.Update();
        UpdateFade();
    }

    protected override void MoveToEnd()
    {
        base.MoveToEnd();
        if (_rulerAnim.m_fade && RulerAlphaValue != 0)
        {
            Fade(0);
        }
        _rulerAnim.Kill();
    }

    public override void Kill()
    {
        base.Kill();
        Destroy(_ruler.gameObject);
    }

    private void UpdateFade()
    {
        if (isInit && isPlaying)
        {
            UpdateFadeWithCumulatedTime();
        }
    }

    /// <summary>
    /// -1 means no explicit end: the full duration is used; otherwise the time is made relative to
    /// the delay, e.g. endTime 5, delay 1 gives 4.
    /// </summary>
    protected override float GetEndTimeValue(float endTime)
    {
        float endTimeAnim = 0;
        if (endTime != -1)
        {
            endTimeAnim = endTime - _delay;
        }
        else
        {
            endTimeAnim = _duration;
        }

        return endTimeAnim;
    }

    protected override void MoveTo(float timeToMoveTo, bool fwd = true)
    {
        // Seeking only sets the time and recomputes alpha; there is no motion to replay.
        _cumulatedTime = timeToMoveTo;
        UpdateFadeWithCumulatedTime();
    }

    private void UpdateFadeWithCumulatedTime()
    {
        if (_rulerAnim.m_fade)
        {
            //out animation without fade out
            if (_cumulatedTime == -1)
            {
                if (RulerAlphaValue != 1)
                {
                    Fade(1);
                }
            }
            else if (_cumulatedTime <= _fadeTime) //In transparency animation
            {
                // Linear fade in, e.g. time 0.0875 with fade 0.175 gives alpha 0.5; times at or
                // below 0 give 0.
                float valueAlpha = _cumulatedTime <= 0 ? 0 : _cumulatedTime / _fadeTime;
                if (RulerAlphaValue != valueAlpha)
                {
                    Fade(valueAlpha);
                }
            }
            else if (_cumulatedTime <= _duration || (_rulerAnim.m_lastTheWholeStep && _cumulatedTime >= _fadeTime))
            {
                if (RulerAlphaValue != 1)
                {
                    Fade(1);
                    // Fires only on the change to fully visible, and only for whole-step rulers
                    // with duration -1.
                    if (_onCompleteCallback != null && _duration == -1 && _rulerAnim.m_lastTheWholeStep)
                    {
                        _onCompleteCallback();
                    }
                }
            }
            else if (!_rulerAnim.m_lastTheWholeStep && _cumulatedTime > _duration)
            {
                // Linear fade out after the duration, e.g. duration 2, time 2.0875 gives alpha
                // 0.5.
                float valueAlpha = (_cumulatedTime - _duration) / _fadeTime;
                Fade(1 - valueAlpha);
            }
        }
        else
        {
            //If animation is before active or fadeOut
            if (_cumulatedTime <= 0)
            {
                if (RulerAlphaValue != 0)
                {
                    Fade(0);
                }
            }
            // Whole-step rulers show for any positive time; others only while 0 < t <= duration.
            if ((_rulerAnim.m_lastTheWholeStep && _cumulatedTime > 0) || (!_rulerAnim.m_lastTheWholeStep && (_cumulatedTime > 0 && _cumulatedTime <= _duration)))
            {
                if (RulerAlphaValue != 1)
                {
                    Fade(1);
                    if (_onCompleteCallback != null && _duration == -1 && _rulerAnim.m_lastTheWholeStep)
                    {
                        _onCompleteCallback();
                    }
                }
            }
        }
    }

    private IEnumerator SetToUnfadeAfterFrameCoroutine()
    {
        //wait a frame
        yield return new WaitForEndOfFrame();

        Fade(1);
    }

    private void Fade(float value)
    {
        // No-op when _ruler is null.
        _ruler?.SetAlphaValue(value);
    }

    protected override void AnimateObject(float value, bool stop = false) { }
}
