/*
 * Base timeline for component animations. InitAnimation sets a begin time of now plus _delay and a
 * final time of begin plus _duration. While initialised and playing, Update passes AnimateObject
 * an increment of _value / _duration * deltaTime each frame and accumulates elapsed time. Once the
 * final time is reached, it snaps to the end, raises the completion callback and stops. A
 * _duration of -1 is unbounded: time accumulates, but Update never calls AnimateObject. Seeking
 * pauses, then applies the gap between target and accumulated time as one increment, so subclasses
 * treat AnimateObject values as relative.
 */
using System.Collections;
using UnityEngine;

public abstract class CustomAbstractAnimation : MonoBehaviour
{
    #region Additional types
    public enum AnimState { None, Start, Playing, End }
    #endregion

    #region Members
    protected AnimState _animState;
    protected float _beginTime;
    protected float _finalTime;
    protected float _cumulatedTime;
    protected float _pauseTime;

    protected float _delay;
    protected float _duration;
    protected float _value;

    protected Callback _onCompleteCallback;
    protected bool isInit;
    protected bool isPlaying;
    #endregion

    #region Methods

    #region Public
    /// <summary>
    /// Example: at time 10 with delay 1 and duration 2, begin is 11 and final is 13.
    /// </summary>
    public virtual void InitAnimation()
    {
        _pauseTime = 0;
        _beginTime = Time.time + _delay;
        _finalTime = _beginTime + _duration;
        _cumulatedTime = 0;

        isInit = true;
    }

    public virtual void Kill()
    {
        // Removes only this component; the game object stays.
        Destroy(this);
    }

    /// <summary>
    /// Stores elapsed time since begin, which is negative when paused during the delay.
    /// </summary>
    public virtual void Pause()
    {
        isPlaying = false;
        _pauseTime = Time.time - _beginTime;
    }

    public virtual void Init()
    {
        _pauseTime = 0;
        InitAnimation();

    }

    /// <summary>
    /// Resumes only if no more than the duration has elapsed, shifting begin so that elapsed time
    /// is kept. Paused at 1.5 and resumed at time 20, begin becomes 18.5 and final 20.5.
    /// </summary>
    public virtual void UnPause()
    {
        if (_pauseTime <= _duration)
        {
            _beginTime = Time.time - _pauseTime;
            _finalTime = _beginTime + _duration;
            isPlaying = true;
        }
    }

    public virtual void Play()
    {
        StartCoroutine(PlayCoroutine());
    }

    /// <summary>
    /// Starts at the end of the current frame, initialising only if that has not been done yet.
    /// </summary>
    private IEnumerator PlayCoroutine()
    {
        yield return new WaitForEndOfFrame();
        if (!isInit)
        {
            InitAnimation();
        }
        _animState = AnimState.Playing;
        isPlaying = true;
    }


    public virtual void OnComplete(Callback callback)
    {
        _onCompleteCallback = callback;
    }

    /// <summary>
    /// GetEndTimeValue first turns the timeline time into time within this animation.
    /// </summary>
    public virtual void Goto(float timeToMoveTo, bool fwd = true)
    {
        if (!isInit)
        {
            InitAnimation();
        }

        if (isPlaying)
        {
            Pause();
        }

        timeToMoveTo = GetEndTimeValue(timeToMoveTo);

        MoveTo(timeToMoveTo, fwd);
    }

    /// <summary>
    /// With delay 2 and duration 3, endTime 1 gives 0, 4 gives 2, 10 is capped at 3, and -1 means
    /// the whole duration.
    /// </summary>
    protected virtual float GetEndTimeValue(float endTime)
    {
        float newDuration = 0f;
        if (endTime != -1f)
        {
            if (endTime > _delay)
            {
                newDuration = Mathf.Min(endTime - _delay, _duration);
            }
        }
        else
        {
            newDuration = _duration;
        }

        return newDuration;
    }

    public virtual void GotoEnd()
    {
        if (!isInit)
        {
            InitAnimation();
        }

        if (isPlaying)
        {
            Pause();
        }

        MoveToEnd();
    }
    #endregion

    #region Non Public
    protected abstract void AnimateObject(float value, bool stop = false);

    protected virtual void Update()
    {
        if (isInit && isPlaying)
        {
            if (_duration != -1)
            {
                if (Time.time >= _beginTime)
                {
                    if (Time.time < _finalTime)
                    {
                        AnimateObject(_value / _duration * Time.deltaTime, false);
                        _cumulatedTime += Time.deltaTime;
                    }
                    else
                    {
                        // The last partial frame is covered here: with duration 2, _value 1 and
                        // 1.9 accumulated, MoveToEnd applies the remaining 0.05.
                        MoveToEnd();
                        if (_onCompleteCallback != null)
                        {
                            _onCompleteCallback();
                        }

                        isPlaying = false;
                    }
                }
            }
            else
            {
                if (Time.time >= _beginTime)
                {
                    _cumulatedTime += Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// Runs once per End state. The final increment treats _cumulatedTime as the share already
    /// applied, and a zero or negative duration applies the whole _value. In editor mode, any
    /// MeshCollider is replaced with a new one.
    /// </summary>
    protected virtual void MoveToEnd()
    {
        if (_animState == AnimState.End)
        {
            return;
        }
        _animState = AnimState.End;
        AnimateObject((_duration > 0) ? _value / _duration * (_duration - _cumulatedTime) : _value, true);

        _cumulatedTime = _duration;

        if (AbstractControler.IsEditorMode)
        {
            MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                DestroyImmediate(meshCollider);
                gameObject.AddComponent<MeshCollider>();
            }
        }
    }

    /// <summary>
    /// Example: duration 2, accumulated 1.5 and target 0 give -0.75 * _value. With zero duration,
    /// the whole _value is applied forward or backward according to fwd, even at the same time. The
    /// state follows where the target lands.
    /// </summary>
    protected virtual void MoveTo(float timeToMoveTo, bool fwd = true)
    {
        float dif = timeToMoveTo - _cumulatedTime;
        if (dif != 0 || _duration == 0f)
        {
            AnimateObject((_duration > 0) ? _value * (dif / _duration) : fwd ? _value : -_value, true);
        }
        _cumulatedTime = timeToMoveTo;
        _animState = (_duration == 0f) ? (fwd ? AnimState.End : AnimState.Start) : (timeToMoveTo <= 0f ? AnimState.Start : (timeToMoveTo >= _duration ? AnimState.End : AnimState.Playing));
    }

    /// <summary>
    /// Does nothing when already at Start. isInit is cleared afterwards, so the next play or seek
    /// recomputes the timing from the current time.
    /// </summary>
    public virtual void Rewind()
    {
        if (_animState == AnimState.Start)
        {
            return;
        }

        _animState = AnimState.Start;
        Goto(0, false);
        isInit = false;
        if (AbstractControler.IsEditorMode)
        {
            MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                DestroyImmediate(meshCollider);
                gameObject.AddComponent<MeshCollider>();
            }
        }
    }
    #endregion

    #endregion
}
