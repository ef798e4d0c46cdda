/*
 * Runs one scripted animation step on a scene object through DOTween. The step is configured from
 * XML fields, and the scene's animation code replays, pauses, rewinds, jumps or kills it. Material
 * color and visibility changes get one tweener per material, kept in a list, while transform moves
 * and scales use a single relative tweener; nearly every method branches on the property to pick
 * the right store. Before a fade, materials are switched to a blendable rendering mode, and their
 * original mode and color are saved so rewind and completion can restore them. A transform step
 * with zero delay and zero duration skips tweening and offsets the transform directly, guarded so
 * each direction applies at most once.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

[System.Serializable]
public class ModelScene3DBasicAnimation : ModelScene3DAnimation
{
    public static int VISIBLELAYER = 0;
    public static int INVISIBLELAYER = 1;

    /// <summary>
    /// To plays from the current state toward the value; From makes every created tweener start at
    /// the value and run back to the current state.
    /// </summary>
    public enum BasicAnimType { To, From }
    public enum BasicAnimTarget { none, transform, renderer, material, light, camera }
    public enum BasicAnimProperty
    {
        localPosition, localPositionX, localPositionY, localPositionZ,
        position, positionX, positionY, positionZ,
        scale,
        color, visibility, lightColor,
        customFLOAT, customVECTOR, customCOLOR, customBOOL
    }
    /// <summary>
    /// Chooses what StartAnim does: play starts or jumps, playbackward reverses, pause halts, and
    /// stop does nothing.
    /// </summary>
    public enum BasicAnimState { play, pause, stop, playbackward }
    /// <summary>
    /// Phases passed to UpdateMaterial: Start switches materials to a blendable mode, Rewind
    /// restores saved modes and colors, and End applies the final mode.
    /// </summary>
    public enum MaterialState { Start, Rewind, End };

    [XmlElement("Type")]
    public BasicAnimType m_type;
    [XmlElement("Target")]
    public BasicAnimTarget m_target;
    [XmlElement("Property")]
    public BasicAnimProperty m_property = BasicAnimProperty.position;
    [XmlElement("CustomProperty")]
    public string m_propName = "";
    /// <summary>
    /// Interpreted per property: "x;y;z" for positions and scales (commas are accepted as decimal
    /// points), a single number for one axis or a visibility alpha, or a string handed to
    /// Utils.ParseColor for color.
    /// </summary>
    [XmlElement("Value")]
    public string m_value;
    [XmlElement("State")]
    public BasicAnimState m_state;
    [XmlElement("EaseType")]
    public Ease m_easeType = Ease.Linear;
    [XmlElement("LoopType")]
    public LoopType m_loopType;
    [XmlElement("LoopCount")]
    public int m_loopCount = -1;

    /// <summary>
    /// Single tweener used by every property except color and visibility; it stays null for
    /// zero-duration transform steps.
    /// </summary>
    private Tweener m_animation;
    /// <summary>
    /// One tweener per affected material, used only for color and visibility; only the first
    /// carries completion and play callbacks, so they run once per playback rather than once per
    /// material.
    /// </summary>
    private List<Tweener> m_animations = new List<Tweener>();
    private TweenParams m_params;
    private GameObject m_obj;
    /// <summary>
    /// Parallel to m_colorAtStart and to the materials in the order GetRendererObjectAndChilder and
    /// Renderer.materials enumerate them; UpdateMaterial walks the same order with a shared index,
    /// so both lists must be filled and read with the same filtering.
    /// </summary>
    private List<float> m_indexMaterialsRenderingMode = new List<float>();
    private List<Color> m_colorAtStart = new List<Color>();

    /// <summary>
    /// Tracks whether the zero-duration offset is currently applied; starts false, so the first
    /// rewind call is a no-op.
    /// </summary>
    private bool _isAtEnd;

    public ModelScene3DBasicAnimation() { }
    /// <summary>
    /// Scalar settings and material snapshots are copied, but m_animation, m_params and m_obj are
    /// shared with the source, while m_animations starts empty so a color or visibility copy builds
    /// its own tweeners on InitAnim.
    /// </summary>
    public ModelScene3DBasicAnimation(ModelScene3DBasicAnimation toCopy)
    {
        this.m_hashNameObject = toCopy.m_hashNameObject;
        this.m_delay = toCopy.m_delay;
        this.m_isLastAnimation = toCopy.m_isLastAnimation;
        this.m_type = toCopy.m_type;
        this.m_target = toCopy.m_target;
        this.m_property = toCopy.m_property;
        this.m_propName = toCopy.m_propName;
        this.m_value = toCopy.m_value;
        this.m_duration = toCopy.m_duration;
        this.m_state = toCopy.m_state;
        this.m_easeType = toCopy.m_easeType;
        this.m_loopType = toCopy.m_loopType;
        this.m_loopCount = toCopy.m_loopCount;
        this.m_animation = toCopy.m_animation;
        this.m_animations = new List<Tweener>();
        this.m_params = toCopy.m_params;
        this.m_obj = toCopy.m_obj;

        this.m_indexMaterialsRenderingMode = new List<float>();
        foreach(float i in toCopy.m_indexMaterialsRenderingMode)
        {
            m_indexMaterialsRenderingMode.Add(i);
        }
        this.m_colorAtStart = new List<Color>(toCopy.m_colorAtStart);
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DBasicAnimation(this);
    }
    /// <summary>
    /// Builds the tweeners the first time and only rewinds on later calls, so repeated
    /// initialisation never stacks extra tweens on the same object.
    /// </summary>
    public override void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        Debug.Log("Init for annotation");
        if (m_property == BasicAnimProperty.color || m_property == BasicAnimProperty.visibility)
        {
            if (m_animations.Count == 0)
            {
                CreateAnimation(obj, mode);
            }else
            {
                Rewind();
            }
        }else
        {
            if (m_animation == null)
            {
                CreateAnimation(obj, mode);
            }else
            {
                Rewind();
            }
        }
    }
    /// <summary>
    /// Creates the tweeners for the configured target and property and stores the object for later
    /// material and collider updates; callers decide whether it runs again by checking m_animation
    /// or m_animations.
    /// </summary>
    private void CreateAnimation(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        // These shared parameters (ease, loops, optional delay, and relative mode for transforms)
        // are applied to each tweener through SetAs after it is created.
        m_params = new TweenParams();
        m_params.SetEase(m_easeType);
        m_params.SetLoops(m_loopCount, m_loopType);

        if (m_delay != 0)
            m_params.SetDelay(m_delay);

        // A zero-length transform step creates no tweener and no completion callback; the offset
        // is applied instantly instead.
        if(m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
        {
            m_obj = obj;
            DurationZeroManual();
        }else
        {
            if(obj != null)
            {
                m_obj = obj;
                switch (m_target)
                {
                    case BasicAnimTarget.none:
                    case BasicAnimTarget.camera:
                        break;
                    case BasicAnimTarget.material:
                        switch (m_property)
                        {
                            case BasicAnimProperty.color:
                                List<Renderer> listRendererColor = GetRendererObjectAndChilder();
                                if (listRendererColor != null && listRendererColor.Count > 0)
                                {
                                    Color color = Utils.ParseColor(m_value);
                                    foreach (Renderer renderer in listRendererColor)
                                    {
                                        foreach (Material mat in renderer.materials)
                                        {
                                            // Outline helper materials are skipped here and in
                                            // UpdateMaterial, so the saved-state index stays
                                            // aligned with the tweened materials.
                                            if (!mat.name.Contains("OutlineFill") && !mat.name.Contains("OutlineMask"))
                                            {
                                                // Materials without a "_Mode" property are recorded
                                                // as mode 0, so the Start phase only ever switches
                                                // materials recorded as 0.
                                                m_indexMaterialsRenderingMode.Add(mat.HasProperty("_Mode") ? mat.GetFloat("_Mode") : 0f);
                                                m_colorAtStart.Add(mat.color);

                                                m_animations.Add(mat.DOBlendableColor(color, m_duration).SetAs(m_params));
                                                // Auto-kill is disabled so the tweener survives
                                                // completion and can be rewound, replayed or jumped
                                                // later.
                                                m_animations[m_animations.Count - 1].SetAutoKill(false);
                                            }
                                        }
                                    }

                                    if (m_animations.Count > 0)
                                    {
                                        // Appended with += so callbacks added later, such as
                                        // EndAnimation, do not replace it.
                                        m_animations[0].onComplete += ResetMaterial;
                                    }
                                }
                                break;
                            case BasicAnimProperty.visibility:
                                List<Renderer> listRendererVisibility = GetRendererObjectAndChilder();
                                if (listRendererVisibility != null && listRendererVisibility.Count > 0)
                                {
                                    // Commas are turned into dots before parsing, so "0,5" and
                                    // "0.5" both give an alpha target of 0.5.
                                    float value = Utils.ParseFloat(m_value.Replace(',', '.'));
                                    foreach (Renderer renderer in listRendererVisibility)
                                    {
                                        foreach (Material mat in renderer.materials)
                                        {
                                            
                                            m_indexMaterialsRenderingMode.Add(mat.HasProperty("_Mode") ? mat.GetFloat("_Mode") : 0f);
                                            m_colorAtStart.Add(mat.color);
                                            m_animations.Add(mat.DOFade(value, m_duration).SetAs(m_params));
                                            m_animations[m_animations.Count - 1].SetAutoKill(false);
                                        }
                                    }

                                    if (m_animations.Count > 0)
                                    {
                                        // Collider sync is registered before ResetMaterial, so it
                                        // reads the alpha reached by the fade; ResetMaterial then
                                        // applies the final mode and syncs again.
                                        m_animations[0].onComplete += EnableDisableCollider;
                                        m_animations[0].onComplete += ResetMaterial;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case BasicAnimTarget.light:
                        Debug.Log("TODO LIGHT WITH DOTWEEN");
                        break;
                    case BasicAnimTarget.renderer:
                        Debug.Log("TODO RENDERER WITH DOTWEEN");
                        break;
                    case BasicAnimTarget.transform:
                        // Makes the end values offsets from the object's current transform; the
                        // setting takes effect when SetAs is applied below.
                        m_params.SetRelative();
                        switch (m_property)
                        {
                            case BasicAnimProperty.position:
                            case BasicAnimProperty.localPosition:
                                // Local and world position properties share this branch and both
                                // move the transform in world space by the parsed vector.
                                m_animation = obj.transform.DOBlendableMoveBy(ParseVector3(m_value), m_duration);
                                break;
                            case BasicAnimProperty.positionX:
                            case BasicAnimProperty.localPositionX:
                                m_animation = obj.transform.DOBlendableMoveBy(new Vector3(Utils.ParseFloat(m_value), 0, 0), m_duration);
                                break;
                            case BasicAnimProperty.positionY:
                            case BasicAnimProperty.localPositionY:
                                m_animation = obj.transform.DOBlendableMoveBy(new Vector3(0, Utils.ParseFloat(m_value), 0), m_duration);
                                break;
                            case BasicAnimProperty.positionZ:
                            case BasicAnimProperty.localPositionZ:
                                m_animation = obj.transform.DOBlendableMoveBy(new Vector3(0, 0, Utils.ParseFloat(m_value)), m_duration);
                                break;
                            case BasicAnimProperty.scale:
                                // Adds the parsed vector to the current scale, so "1;1;1" grows
                                // each axis by one unit rather than doubling it.
                                m_animation = obj.transform.DOBlendableScaleBy(ParseVector3(m_value), m_duration);
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }else
            {
                // With no object, a camera field-of-view tween to the current value is created, so
                // FOV is unchanged but a timed tweener still exists for delay, duration and
                // completion.
                m_animation = (Camera.main).DOFieldOfView(Camera.main.fieldOfView, m_duration);
            }

            if (m_animation != null)
                m_animation.SetAs(m_params);

            if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
                m_animation.SetAutoKill(false);

            // A From step plays from the parsed value back to the state the object had when the
            // tween was created.
            if (m_type == BasicAnimType.From)
            {
                m_animation.From();
                foreach (Tweener tween in m_animations)
                    tween.From();
            }

            // For the material list, EndAnimation is appended to the first tweener's callbacks;
            // the single tweener uses OnComplete, which sets it as that tweener's completion
            // callback.
            if (m_isLastAnimation)
            {
                if ((m_property == BasicAnimProperty.visibility || m_property == BasicAnimProperty.color)
                    && m_animations != null && m_animations.Count > 0)
                {
                    m_animations[0].onComplete += EndAnimation;
                }else
                {
                    m_animation.OnComplete(EndAnimation);
                }
                
            }
        }
    }
    /// <summary>
    /// Only the play state honours startAnim; the playbackward and pause states act right away, and
    /// stop leaves the tweeners untouched.
    /// </summary>
    public override void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay playMode = AnimationModeToPlay.normal, float endTime = 1)
    {
        switch (m_state)
        {
            case BasicAnimState.play:
                if (startAnim)
                {
                    Play(playMode, endTime);
                }
                break;
            case BasicAnimState.playbackward:
                if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
                {
                    if (m_animation != null)
                        m_animation.PlayBackwards();
                }
                else
                {
                    if(m_animations.Count > 0)
                    {
                        foreach(Tweener tween in m_animations)
                            tween.PlayBackwards();
                    }
                }
                break;
            case BasicAnimState.pause:
                if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
                {
                    if (m_animation != null)
                        m_animation.Pause();
                }else
                {
                    if (m_animations.Count > 0)
                    {
                        foreach (Tweener tween in m_animations)
                            tween.Pause();
                    }
                }
                break;
            case BasicAnimState.stop:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Forces the step to its start or end pose without animating: it builds tweeners if needed,
    /// pauses them, then jumps with Goto and repairs material modes to match.
    /// </summary>
    public override void SetAnimTo(bool toStart, GameObject obj)
    {
        //force must create animation
        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_animation == null)
                CreateAnimation(obj);
        }else
        {
            if (m_animations.Count == 0)
                CreateAnimation(obj);
        }


        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_animation != null)
                m_animation.Pause();
        }
        else
        {
            if (m_animations.Count > 0)
            {
                foreach (Tweener tween in m_animations)
                    tween.Pause();
            }
        }

        if (toStart)
        {
            if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
            {
                // For zero-length transforms, DurationZeroManual(false) removes the applied
                // offset, if any, instead of seeking a tweener that was never created.
                if (m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
                {
                    DurationZeroManual(false);
                }
                else
                {
                    m_animation.Goto(0f, false);
                }
            }else
            {
                foreach (Tweener tween in m_animations)
                    tween.Goto(0f, false);

                // Goto to time zero puts the start colors back through the tweeners;
                // UpdateMaterial then restores the saved modes and colors.
                UpdateMaterial(MaterialState.Rewind);
            }
            
        }
        else
        {
            // For finite loops the jump target adds the delay to the loop-inclusive duration and
            // is skipped when the tweener has already completed; for -1 the jump goes to
            // Duration(true) without the delay.
            if (m_loopCount != -1)
            {
                if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
                {
                    if (m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
                    {
                        DurationZeroManual(true);
                    }
                    else
                    {
                        if(!m_animation.IsComplete())
                            m_animation.Goto(m_animation.Duration(true) + m_animation.Delay(), false);
                    }
                }else
                {
                    foreach (Tweener tween in m_animations)
                        tween.Goto(tween.Duration(true) + tween.Delay(), false);

                    UpdateMaterial(MaterialState.End);
                }
            }
            else
            {
                // THIS PART IS THE END ANIM
                if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
                {
                    if (m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
                    {
                        DurationZeroManual(true);
                    }
                    else
                    {
                        m_animation.Goto(m_animation.Duration(true), false);
                    }
                }else
                {
                    foreach (Tweener tween in m_animations)
                        tween.Goto(tween.Duration(true), false);

                    UpdateMaterial(MaterialState.End);
                }
            }
        }
        // Once materials are at their final alpha, colliders and edge renderers are synced to it.
        if (m_property == BasicAnimProperty.visibility)
        {
            EnableDisableCollider();
        }
    }
    /// <summary>
    /// Puts the object back to its start state before killing the tweeners, so the next InitAnim
    /// rebuilds them from a clean state.
    /// </summary>
    public override void Kill()
    {
        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            Rewind();
            m_animation.Kill();
            m_animation = null;
        }else
        {
            // Saved modes and colors are restored first; color steps also rewind the tweeners, and
            // visibility steps resync colliders to the restored alpha.
            UpdateMaterial(MaterialState.Rewind);
            if (m_property == BasicAnimProperty.color)
            {
                Rewind();
            }else
            {
                EnableDisableCollider();
            }
            foreach (Tweener tween in m_animations)
            {
                tween.Kill();
            }
            // Clearing the list makes later InitAnim and SetAnimTo calls see zero tweeners and
            // create new ones.
            m_animations.Clear();
        }
    }

    /// <summary>
    /// Does nothing if no tweener exists yet; for material steps it restores saved modes and colors
    /// and syncs colliders before rewinding.
    /// </summary>
    public void Rewind()
    {
        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_animation != null)
            {
                RewindAnim();
            }
        }else
        {
            if (m_animations.Count != 0)
            {
                UpdateMaterial(MaterialState.Rewind);
                EnableDisableCollider();
                RewindAnim();
            }
        }
    }
    /// <summary>
    /// Stores the mode in m_playMode; GoTo seeks every tweener to a time derived from endTime, and
    /// normal mode starts playback.
    /// </summary>
    public void Play(AnimationModeToPlay playMode = AnimationModeToPlay.normal, float endTime = 1)
    {
        m_playMode = playMode;

        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_animation != null)
            {
                if (m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
                {
                    DurationZeroManual();
                }
                else
                {
                    // In GoTo mode the tweener seeks to the GetEndTimeValue result, so a step
                    // whose delay has not yet passed lands on time zero.
                    if(playMode == AnimationModeToPlay.GoTo)
                    {
                        m_animation.Goto(GetEndTimeValue(endTime), false);
                    }else
                    {
                        m_animation.Play();
                    }
                }
            }
                
        }else
        {
            if (m_animations.Count != 0)
            {
                if (playMode == AnimationModeToPlay.GoTo)
                {
                    // When jumping, blendable modes are set right away, because no play event will
                    // fire to do it.
                    UpdateMaterial(MaterialState.Start);
                }else
                {
                    // In normal mode the switch to a blendable mode waits for the first tweener's
                    // play event; the handler clears itself so it runs once.
                    m_animations[0].OnPlay(UpdateMaterialOnPlay);
                }

                foreach (Tweener tween in m_animations)
                {
                    if (playMode == AnimationModeToPlay.GoTo)
                    {
                        tween.Goto(GetEndTimeValue(endTime), false);
                    }else
                    {
                        tween.Play();
                    }
                }
                    

                // After a jump the alpha is final, so colliders are synced at once; in normal play
                // the completion callbacks do this.
                if (playMode == AnimationModeToPlay.GoTo)
                {
                    EnableDisableCollider();
                }
            }
        }
    }
    public override void PauseAnim()
    {
        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_animation != null)
                m_animation.Pause();
        }else
        {
            if (m_animations.Count != 0)
            {
                // Pausing a material step also makes sure materials are in a blendable mode and
                // that colliders match the alpha reached so far.
                UpdateMaterial(MaterialState.Start);
                EnableDisableCollider();
                foreach (Tweener tween in m_animations)
                    tween.Pause();
            }
        }
    }
    /// <summary>
    /// Resumes by calling Play in normal mode, which re-registers the material play handler before
    /// restarting the tweeners.
    /// </summary>
    public override void UnPauseAnim()
    {
        Play();
    }
    /// <summary>
    /// Rewinds without touching materials; callers restore material state first when needed.
    /// </summary>
    private void RewindAnim()
    {
        if (m_property != BasicAnimProperty.color && m_property != BasicAnimProperty.visibility)
        {
            if (m_delay == 0 && m_duration == 0 && m_target == BasicAnimTarget.transform)
            {
                DurationZeroManual(false);
            }
            else
            {
                m_animation.Rewind();
            }
        }else
        {
            foreach (Tweener tween in m_animations)
                tween.Rewind();
        }
    }
    /// <summary>
    /// Applies or removes the step's offset in one move. The _isAtEnd guard makes it idempotent:
    /// with "1;2;3", forward adds (1,2,3) once, a second forward call returns early, and a later
    /// rewind subtracts it. A null object returns without changing the flag.
    /// </summary>
    private void DurationZeroManual(bool fwd = true)
    {
        if (_isAtEnd == fwd)
            return;

        if (m_obj == null)
            return;

        float value = Utils.ParseFloat(m_value);
        // if is rewind, we work to for go back
        if (!fwd)
            value = -value;

        switch (m_property)
        {
            case BasicAnimProperty.position:
            case BasicAnimProperty.localPosition:
                // Local and world position properties both change the world position.
                m_obj.transform.position += fwd ? ParseVector3(m_value) : -ParseVector3(m_value);
                break;
            case BasicAnimProperty.scale:
                m_obj.transform.localScale += fwd ? ParseVector3(m_value) : -ParseVector3(m_value);
                break;
            case BasicAnimProperty.localPositionX:
            case BasicAnimProperty.positionX:
                m_obj.transform.position += new Vector3(value, 0, 0);
                break;
            case BasicAnimProperty.localPositionY:
            case BasicAnimProperty.positionY:
                m_obj.transform.position += new Vector3(0, value, 0);
                break;
            case BasicAnimProperty.localPositionZ:
            case BasicAnimProperty.positionZ:
                m_obj.transform.position += new Vector3(0, 0, value);
                break;
        }
        _isAtEnd = fwd;
    }
    /// <summary>
    /// Splits on ";" after turning commas into dots, so "1,5;0;2" gives (1.5, 0, 2); any other part
    /// count, such as "1;2", returns Vector3.zero.
    /// </summary>
    public Vector3 ParseVector3(string str)
    {
        str = str.Replace(',', '.');
        string[] tabStr = str.Split(new string[] { ";" }, StringSplitOptions.None);
        if (tabStr.Length == 3)
        {
            return new Vector3(Utils.ParseFloat(tabStr[0]), Utils.ParseFloat(tabStr[1]), Utils.ParseFloat(tabStr[2]));
        }
        return Vector3.zero;
    }
    /// <summary>
    /// Converts a controller time into a position inside this tweener. -1 means the full duration;
    /// otherwise the delay is subtracted and the result is clamped to the duration. With delay 1
    /// and duration 2: 2.5 gives 1.5, 5 gives 2, and 0.5 gives 0.
    /// </summary>
    float GetEndTimeValue(float endTime)
    {
        float timeValue = 0;
        if (endTime != -1)
        {
            if (endTime > m_delay)
            {
                timeValue = Mathf.Min(endTime - m_delay, m_duration);
            }
        }
        else
        {
            timeValue = m_duration;
        }

        return timeValue;
    }

    /// <summary>
    /// Completion handler for material steps: applies the End rendering mode, then syncs colliders
    /// to the final alpha.
    /// </summary>
    private void ResetMaterial()
    {
        UpdateMaterial(MaterialState.End);
        EnableDisableCollider();
    }
    private void UpdateMaterialOnPlay()
    {
        // Unregisters itself so later plays of the same tweener do not switch modes again.
        m_animations[0].OnPlay(null);
        UpdateMaterial(MaterialState.Start);
    }

    /// <summary>
    /// Walks materials in creation order with index i into the saved lists; for color it skips
    /// outline materials just as CreateAnimation did, so indices line up.
    /// </summary>
    private void UpdateMaterial(MaterialState state)
    {
        if(m_property == BasicAnimProperty.color)
        {
            Color color = Utils.ParseColor(m_value);
            // A color target of (-1,-1,-1,-1) or with alpha exactly 1 leaves rendering modes and
            // colors untouched.
            if (color == new Color(-1, -1, -1, -1) || color.a == 1)
                return;
        }

        if (m_obj == null)
            return;

        List<Renderer> listRendererColor = GetRendererObjectAndChilder();
        if (listRendererColor != null && listRendererColor.Count > 0)
        {
            int i = 0;
            foreach (Renderer renderer in listRendererColor)
            {
                foreach (Material mat in renderer.materials)
                {
                    if (m_property == BasicAnimProperty.color && (mat.name.Contains("OutlineFill") || mat.name.Contains("OutlineMask")))
                        continue;
                    switch (state)
                    {
                        case MaterialState.Start:
                            if (m_indexMaterialsRenderingMode.Count > i)
                            {
                                if (mat.HasProperty("_Mode"))
                                {
                                    // Only materials saved as mode 0 are switched: color steps get
                                    // mode 3 and visibility steps get mode 2.
                                    if(m_indexMaterialsRenderingMode[i] == 0)
                                    {
                                        Utils.SetRenderMode(mat, (m_property == BasicAnimProperty.color) ? 3 : 2);
                                    }
                                }
                            }
                            break;
                        case MaterialState.Rewind:
                            if (m_indexMaterialsRenderingMode.Count > i)
                            {
                                if (mat.HasProperty("_Mode"))
                                {
                                    // Writes the mode only when it differs from the saved one,
                                    // then restores the saved color.
                                    if (mat.GetFloat("_Mode") != m_indexMaterialsRenderingMode[i])
                                        Utils.SetRenderMode(mat, (int)m_indexMaterialsRenderingMode[i]);
                                }
                            }

                            if(m_colorAtStart != null && m_colorAtStart.Count > i)
                            {
                                mat.color = m_colorAtStart[i];
                            }
                            break;
                        case MaterialState.End:
                            if (m_property == BasicAnimProperty.visibility && mat.HasProperty("_Mode"))
                            {
                                // A visibility step ending at alpha 1 gets mode 0; any other alpha
                                // keeps mode 2. Color steps get their saved mode back.
                                if (Utils.ParseFloat(m_value.Replace(',', '.')) == 1)
                                {
                                    Utils.SetRenderMode(mat, 0);
                                }else
                                {
                                    Utils.SetRenderMode(mat, 2);
                                }
                            }else if(m_property == BasicAnimProperty.color && mat.HasProperty("_Mode") && m_indexMaterialsRenderingMode.Count > i)
                            {
                                Utils.SetRenderMode(mat, (int)m_indexMaterialsRenderingMode[i]);
                            }
                            break;
                        default:
                            break;
                    }
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Collects renderers on m_obj and all its children, including inactive ones, and drops those
    /// tagged "Edge" or "AnimationObject". m_obj must not be null, which callers check first.
    /// </summary>
    private List<Renderer> GetRendererObjectAndChilder()
    {
        List<Renderer> listRenderer = m_obj.GetComponentsInChildren<Renderer>(true).ToList();
        listRenderer.RemoveAll(delegate (Renderer renderer)
        {
            return renderer.CompareTag("Edge") || renderer.CompareTag("AnimationObject");
        });

        return listRenderer;
    }

    /// <summary>
    /// Only acts for visibility steps. In editor mode it toggles each renderer's collider and
    /// mirrors the result onto a child named "Edge"; in preview or external viewer mode it toggles
    /// only the edge renderer.
    /// </summary>
    private void EnableDisableCollider()
    {
        if (AbstractControler.IsEditorMode)
        {
            if (m_obj != null && m_property == BasicAnimProperty.visibility)
            {
                
                foreach (Renderer renderer in GetRendererObjectAndChilder ())
                {
                    Collider collider = renderer.GetComponent<Collider>();
                    if (collider != null)
                    {
                        // Disabled only when alpha rounds to 0 at one decimal and "_Mode" is 2.
                        // For example, alpha 0.04 rounds to 0 and disables it in mode 2, while
                        // alpha 0.3 keeps it enabled.
                        collider.enabled = (
                                (Math.Round(renderer.material.color.a, 1) != 0
                                || !renderer.material.HasProperty("_Mode")
                                || renderer.material.GetFloat("_Mode") != 2)
                         );

                        Transform edgeGO = renderer.transform.Find("Edge");
                        if (edgeGO != null && edgeGO.CompareTag("Edge"))
                        {
                            edgeGO.GetComponent<Renderer>().enabled = collider.enabled;
                        }
                    }
                }
            }
        }
        else if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
        {
            if (m_obj != null && m_property == BasicAnimProperty.visibility)
            {
                foreach (Renderer renderer in GetRendererObjectAndChilder())
                {
                    Transform edgeGO = renderer.transform.Find("Edge");
                    if (edgeGO != null && edgeGO.CompareTag("Edge"))
                    {
                        edgeGO.GetComponent<Renderer>().enabled =  
                            (Math.Round(renderer.material.color.a, 1) != 0 
                            || !renderer.material.HasProperty("_Mode") 
                            || renderer.material.GetFloat("_Mode") != 2);
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// Compares only delay, duration, value, type and target; property, state, easing and loops are
    /// not compared.
    /// </summary>
    public bool CompareAnimation(ModelScene3DBasicAnimation anim)
    {
        if (anim.m_delay != m_delay || anim.m_duration != m_duration || anim.m_value != m_value || anim.m_type != m_type || anim.m_target != m_target)
            return false;

        return true;
    }
    /// <summary>
    /// Mirrors the step in time within totalDuration and negates transform offsets. With total 10,
    /// delay 2 and duration 3, the new delay is 5, so the span 2–5 becomes 5–8. Non-transform
    /// values are left unchanged.
    /// </summary>
    public override void InverseAnimation(float totalDuration)
    {
        m_delay = totalDuration - m_duration - m_delay;
        if(m_target == BasicAnimTarget.transform)
        {
            switch (m_property)
            {
                case BasicAnimProperty.position:
                case BasicAnimProperty.localPosition:
                    m_value = InverseVector3(ParseVector3(m_value));
                    break;
                case BasicAnimProperty.positionX:
                case BasicAnimProperty.positionY:
                case BasicAnimProperty.positionZ:
                case BasicAnimProperty.localPositionX:
                case BasicAnimProperty.localPositionY:
                case BasicAnimProperty.localPositionZ:
                    // Written back with the current culture's ToString; a comma decimal is not
                    // converted by the Utils.ParseFloat call in CreateAnimation and
                    // DurationZeroManual.
                    m_value = (-1*Utils.ParseFloat(m_value)).ToString();
                    break;
                case BasicAnimProperty.scale:
                    m_value = InverseVector3(ParseVector3(m_value));
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Produces the "x;y;z" form that ParseVector3 reads; (1, 2, 3) becomes "-1;-2;-3".
    /// </summary>
    private string InverseVector3(Vector3 v)
    {
        return (-1 * v.x).ToString() + ";" + (-1 * v.y).ToString() + ";" + (-1 * v.z).ToString();
    }

    /// <summary>
    /// Delay plus duration times the loop count, with -1 or 0 loops counted once. Delay 1, duration
    /// 2 and 3 loops gives 7.
    /// </summary>
    public override float GetTotalDuration()
    {
        return m_delay + (m_duration * Mathf.Max(1, m_loopCount));
    }

    /// <summary>
    /// Builds a step from the children of the reader's current element, including the base-class
    /// fields IdHashObject, Delay, Duration and LastAnimationInStep. Unknown and empty elements are
    /// ignored, and enum text must match a member name exactly or Enum.Parse throws.
    /// </summary>
    public static new ModelScene3DBasicAnimation ParseXml(XmlReader reader)
    {
        ModelScene3DBasicAnimation animation = new ModelScene3DBasicAnimation();

        // Start at current depth
        int depth = reader.Depth;

        // Advance until we reach the first child tag
        while (reader.Depth == depth)
        {
            // Steps off the parent's start tag until the reader is inside it at the first child.
            reader.Read();
        }

        // Now we should be at the first child element
        while (reader.Depth > depth)
        {
            // Empty elements are skipped, so their fields keep the defaults set by the field
            // initialisers.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "Type":
                        animation.m_type = (BasicAnimType)(Enum.Parse(typeof(BasicAnimType), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "Target":
                        animation.m_target = (BasicAnimTarget)(Enum.Parse(typeof(BasicAnimTarget), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "Property":
                        animation.m_property = (BasicAnimProperty)(Enum.Parse(typeof(BasicAnimProperty), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "CustomProperty":
                        animation.m_propName = (ParseHelper.GetValueAsString(reader));
                        break;
                    case "Value":
                        animation.m_value = (ParseHelper.GetValueAsString(reader));
                        break;
                    case "State":
                        animation.m_state = (BasicAnimState)(Enum.Parse(typeof(BasicAnimState), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "EaseType":
                        animation.m_easeType = (Ease)(Enum.Parse(typeof(Ease), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "LoopType":
                        animation.m_loopType = (LoopType)(Enum.Parse(typeof(LoopType), ParseHelper.GetValueAsString(reader)));
                        break;
                    case "LoopCount":
                        animation.m_loopCount = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "IdHashObject":
                        animation.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Delay":
                        animation.m_delay = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Duration":
                        animation.m_duration = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "LastAnimationInStep":
                        animation.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
                        break;
                    default:
                        break;
                }
            }
            // Move to next XML node
            reader.Read();
        }
        return animation;
    }
}
