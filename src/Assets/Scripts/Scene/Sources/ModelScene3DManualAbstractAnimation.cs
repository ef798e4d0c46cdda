/*
 * Base class for animations that drive a CustomAbstractAnimation held in m_animation. InitAnim and
 * SetAnimTo build it lazily through CreateAnimation. The play, pause, rewind and kill calls
 * forward to it and do nothing while it is null.
 */
using UnityEngine;

using DG.Tweening.Plugins;
using DG.Tweening;

public abstract class ModelScene3DManualAbstractAnimation : ModelScene3DAnimation
{
    //::::::::::::::::::::
    #region Variables
    //::::::::::::::::::::
    protected CustomAbstractAnimation m_animation;

    #endregion

    //::::::::::::::::::::
    #region Methodes public
    //::::::::::::::::::::

    public override void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        // The first call builds the animation; later calls pause and rewind the existing one
        // instead of rebuilding it. Either way Init runs next, so CreateAnimation must leave
        // m_animation non-null.
        if (m_animation == null)
        {
            CreateAnimation(obj);
        }
        else
        {
            Rewind();
        }

        m_animation.Init();
    }

    /// <summary>
    /// Records the mode and plays only when startAnim is true; when it is false the call changes
    /// nothing.
    /// </summary>
    public override void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1)
    {
        if (startAnim)
        {
            m_playMode = mode;
            Play(mode, endTime);
        }
    }

    public override void SetAnimTo(bool toStart, GameObject obj)
    {
        if (m_animation == null)
        {
            CreateAnimation(obj);
            // A freshly built animation is paused before being moved to its start or end, so
            // positioning it here does not also start it.
            m_animation.Pause();
        }
        if (toStart)
        {
            Rewind();
        }
        else
        {
            m_animation.GotoEnd();
        }

    }

    public override void Kill()
    {
        if (m_animation != null)
        {
            m_animation.Kill();
        }
    }

    public void Rewind()
    {
        if (m_animation != null)
        {
            m_animation.Pause();
            m_animation.Rewind();
        }
    }


    public void Play(AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1)
    {
        if (m_animation != null)
        {
            // GoTo mode jumps straight to endTime instead of playing from the current position; in
            // the other modes endTime is not read.
            if (mode == AnimationModeToPlay.GoTo)
            {
                m_animation.Goto(endTime, true);
            }
            else
            {
                m_animation.Play();
            }
        }
    }

    public override void PauseAnim()
    {
        if (m_animation != null)
        {
            m_animation.Pause();
        }
    }
    public override void UnPauseAnim()
    {
        if (m_animation != null)
        {
            m_animation.UnPause();
        }
    }
    #endregion

    //::::::::::::::::::::
    #region Methodes protected
    //::::::::::::::::::::
    protected virtual void CreateAnimation(GameObject obj)
    {
        // The base version only rewinds and kills an existing animation and assigns no new one, so
        // InitAnim depends on an override setting m_animation.
        if (m_animation != null)
        {
            Rewind();
            Kill();
        }
    }


    //::::::::::::::::::::
    #endregion

    void DebugLogParams(GameObject obj)
    {
        Debug.Log("______________START______________");
        Debug.Log("obj>" + obj);
        Debug.Log("obj.renderer>" + obj.GetComponent<Renderer>());
        Debug.Log("obj.renderer.material>" + obj.GetComponent<Renderer>().material);
        Debug.Log("______________END______________");
    }
}
