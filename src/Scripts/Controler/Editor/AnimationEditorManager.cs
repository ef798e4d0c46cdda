/*
 * Turns the editor's animation groups for one step into playable scene animations and keeps the
 * editor's playback in sync with them. Each group holds its elements, axis settings, extra infos,
 * delay and duration. Editing methods change a group and then call SetAnimationsToGroupEnd or
 * SetAnimationToGroupStart. Those reset the scene objects to their stored initial state, rebuild
 * the animation list for every group with GenerateAnimationForAllGroup, hand it to ControlerEditor
 * and seek the timeline. CreateAnimationForAGroup appends to one shared list, so groups are
 * processed in list order. Init must run first, because every other method reads
 * m_editorAnimationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimationEditorManager<T> where T : ModelScene3DEditorStepInfo
{
    /// <summary>
    /// The step being edited; its m_editorAnimGroup list is indexed by every group index this class
    /// takes. It is null until Init runs.
    /// </summary>
    protected T m_editorAnimationInfo;
    private List<Object3DElement> _animationSelectedList = new List<Object3DElement>();
    private Object3DElement _virtualAnimationSelectedObject;

    public T EditorAnimationInfo => m_editorAnimationInfo;
    public Object3DElement VirtualAnimatedObject => _virtualAnimationSelectedObject;

    /// <summary>
    /// Casts with `as T`. If the argument is not a T, the field becomes null and InitPOI's first
    /// call throws. InitPOI then records the scene objects' initial state that
    /// ResetPOIToInitialState restores later.
    /// </summary>
    public virtual void Init(ModelScene3DEditorStepInfo editorAnimationInfo)
    {
        m_editorAnimationInfo = editorAnimationInfo as T;
        InitPOI();
    }

    /// <summary>
    /// Puts a group back to the defaults of a newly chosen animation type and then rebuilds and
    /// seeks playback to the group's end. Every axis field is cleared first, then the type-specific
    /// defaults are applied on top. Duration 2 stays for every mode except Alpha.
    /// </summary>
    public void ResetCurrentGroupMode(int actualGroup, AnimationType currentMode, bool changeMode = false)
    {
        GetGroup(actualGroup).m_editorsAxe.m_LocalOrientation = Vector3.zero;
        GetGroup(actualGroup).m_editorsAxe.m_AxisOrientation = Vector3.zero;
        GetGroup(actualGroup).m_editorsAxe.m_Axis = Vector3.zero;
        GetGroup(actualGroup).m_editorsAxe.m_LocalPosition = Vector3.zero;
        GetGroup(actualGroup).m_editorsAxe.m_gameObjectLinked = String.Empty;
        GetGroup(actualGroup).m_editorsAxe.m_secondGameObjectLinked = String.Empty;
        GetGroup(actualGroup).m_editorsAxe.m_distancePivotLocal = Vector3.zero;
        GetGroup(actualGroup).m_editorsAxe.m_multiLocalPivot = false;
        GetGroup(actualGroup).m_editorsAxe.m_distance = 0;
        GetGroup(actualGroup).m_duration = 2;
        GetGroup(actualGroup).m_infos = new ModelScene3DEditorInfos();
        GetGroup(actualGroup)._animationType = currentMode;

        // CreateAnimationForAGroup builds per-element animations only when m_transMode is neither
        // NONSELECTED nor NONSELECTEDAXELOCAL, or when the type is CrossSection. With HIDE, Alpha
        // and BlinkColor groups produce animations right away. Other modes start as NONSELECTED
        // and produce nothing until the mode changes.
        if (currentMode == AnimationType.Alpha || currentMode == AnimationType.BlinkColor)
        {
            GetGroup(actualGroup).m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.HIDE;
        }
        else
        {
            GetGroup(actualGroup).m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.NONSELECTED;
        }
        
        
        // Puts the axis gizmo at the first element's world position. The CrossSection branch below
        // overwrites this value.
        if (GetGroup(actualGroup).m_editorsElements.Count > 0)
        {
            GetGroup(actualGroup).m_editorsAxe.m_LocalPosition =  GetGroup(actualGroup).m_editorsElements[0].GoRef.transform.position;
        }
        
        if (currentMode == AnimationType.Alpha)
        {
            // The fade starts one second before the latest end among the other groups and lasts
            // one second, so it finishes with them. Example: other groups end at 3 and 5, so the
            // delay is 4 and the fade runs from 4 to 5. With no other group, the delay is 0.
            GetGroup(actualGroup).m_delay = GetTotalDurationForAllGroupButTheGroupIndex(actualGroup);
            GetGroup(actualGroup).m_duration = 1;
            // Only alpha 0 is read later; CreateAnimationForAGroup clamps it into the visibility
            // value "0". The RGB of -1 is never used by the Alpha path.
            GetGroup(actualGroup).m_color = new Color(-1, -1, -1, 0);
        }
        else if (currentMode == AnimationType.BlinkColor)
        {
            GetGroup(actualGroup).m_color = new Color(1, 1, 0, 1);
            GetGroup(actualGroup).m_speed = 1;
        } else if (currentMode == AnimationType.Exploded)
        {
            // For Exploded, m_speed is the child depth handed to GetChildrenGameObjectForMaxLevel,
            // and -1 means no depth limit. A distance of 1.1 pushes each part 10% further from the
            // element's origin. Vector3.one enables all three axes.
            GetGroup(actualGroup).m_speed = -1;
            GetGroup(actualGroup).m_editorsAxe.m_distance = 1.1f;
            GetGroup(actualGroup).m_editorsAxe.m_LocalOrientation = Vector3.one;
            // Only on a real mode switch: an exploded group may not hold an object together with
            // one of its ancestors or descendants, so the current selection is pruned.
            if (changeMode)
            {
                CheckAnimationSelectedObjectForGroup(actualGroup);
            }
            
        } else if (currentMode == AnimationType.CrossSection)
        {
            GetGroup(actualGroup).m_editorsAxe.m_isLocalAxis = true;
            // In local-axis mode CreateCrossSectionAnimation uses this position as the cut plane's
            // final position.
            GetGroup(actualGroup).m_editorsAxe.m_LocalPosition = new Vector3(-1, -2, -3);
            GetGroup(actualGroup).m_editorsAxe.m_LocalOrientation = new Vector3(1, 0, 0);
            GetGroup(actualGroup).m_editorsAxe.m_isInversedWay = false;
            GetGroup(actualGroup).m_speed = -1;
        }
        
        SetAnimationsToGroupEnd(actualGroup);
    }
    /// <summary>
    /// Rebuilds the group's axis and infos from scratch but keeps an Annotation group's message.
    /// Playback is rebuilt before the local position and the message are put back, so that rebuild
    /// sees the cleared values.
    /// </summary>
    public virtual void ResetGroup(int actualGroup, bool isLocal = false)
    {
        String tempMessageForAnnotation = "";
        
        // The message is saved before m_infos is replaced and restored at the end, so the
        // annotation text survives the reset.
        if (GetGroup(actualGroup).GetAnimationType() == AnimationType.Annotation  && !String.IsNullOrEmpty(GetGroup(actualGroup).m_infos.m_message))
        {
            tempMessageForAnnotation = GetGroup(actualGroup).m_infos.m_message;
            ModelEditor.Instance.UpdateMessageAnnotation(GetGroup(actualGroup).m_infos.m_message, "");
        }
        GetGroup(actualGroup).m_editorsAxe = new ModelScene3DEditorAxe();
        GetGroup(actualGroup).m_editorsAxe.m_isLocalAxis = isLocal;
        GetGroup(actualGroup).m_infos = new ModelScene3DEditorInfos();
        SetAnimationsToGroupEnd(actualGroup);
        if (GetGroup(actualGroup).m_editorsElements.Count > 0)
        {
            GetGroup(actualGroup).m_editorsAxe.m_LocalPosition = GetGroup(actualGroup).m_editorsElements[0].GoRef.transform.position;
        }
        if (!String.IsNullOrEmpty(tempMessageForAnnotation))
        {
            GetGroup(actualGroup).m_infos.m_message = tempMessageForAnnotation;
        }
        
    }

    #region POI 

    /// <summary>
    /// Order matters here. Playback is stopped, objects return to their recorded initial transforms
    /// and materials, and only then is the full list regenerated. Building from a moved scene would
    /// bake the moved positions into the exploded offsets.
    /// </summary>
    protected virtual void ResetPoiAndUpdateAnimations()
    {
        ControlerEditor.Instance.StopAnimation();
        ResetPOIToInitialState();
        ControlerEditor.Instance.UpdateAnimations(GenerateAnimationForAllGroup());
    }

    protected virtual void InitPOI()
    {
        // Records the initial state first, then refreshes it through UpdatePOIInfo, which
        // subclasses may override.
        m_editorAnimationInfo.CleanAndSetInitInfosObject();
        UpdatePOIInfo();
    }

    public virtual void UpdatePOIInfo()
    {
        m_editorAnimationInfo.UpdateInfosObject();
    }

    public void ResetPOIToInitialState()
    {
        // Also covers an m_editorAnimationInfo that was never set, because `as` on null gives
        // null.
        ModelScene3DEditorStepInfo editorStep = m_editorAnimationInfo as ModelScene3DEditorStepInfo;
        if (editorStep == null) return;
        editorStep.ResetObjectsWithInitInfo();
    }

    public virtual void SetAnimationsToGroupEnd(int indexGroup)
    {
        // Guards against calls made before Init. UpdateAnimationAndMoveToGroupNb does the same
        // work without this guard.
        if (m_editorAnimationInfo != null)
        {
            ResetPoiAndUpdateAnimations();
            ControlerEditor.Instance.PlayAnimationCurrentPoi(true, GetGroupTimeEnd(indexGroup));
        }
    }
    
    
    /// <summary>
    /// Gives the timeline time at which a group has finished, used to seek there. Most groups end
    /// at GetTimeAndDelay. An Annotation or Ruler that lasts the whole step ends with the whole
    /// step instead.
    /// </summary>
    public float GetGroupTimeEnd(int indexGroup)
    {
        float animationTimeDelayMax = 0;   
        if (m_editorAnimationInfo.m_editorAnimGroup[indexGroup].GetAnimationType() == AnimationType.Annotation || m_editorAnimationInfo.m_editorAnimGroup[indexGroup].GetAnimationType() == AnimationType.Ruler)
        {
            if (m_editorAnimationInfo.m_editorAnimGroup[indexGroup].m_infos != null && m_editorAnimationInfo.m_editorAnimGroup[indexGroup].m_infos.m_lastTheWholeStep)
            {
                // The total duration is bumped by one when it is 0, or when it equals the group's
                // own delay, so the seek lands after the group has started. Example: total 4 and
                // delay 4 give 5; total 0 gives 1.
                animationTimeDelayMax = m_editorAnimationInfo.GetTotalDuration();
                if (animationTimeDelayMax == 0 || m_editorAnimationInfo.m_editorAnimGroup[indexGroup].m_delay == animationTimeDelayMax)
                {
                    animationTimeDelayMax++;
                }
            }
            else
            {
                animationTimeDelayMax = m_editorAnimationInfo.m_editorAnimGroup[indexGroup].GetTimeAndDelay();
            }
        }
        else
        {
            animationTimeDelayMax = m_editorAnimationInfo.m_editorAnimGroup[indexGroup].GetTimeAndDelay();
        }
        return animationTimeDelayMax;
    }

    public virtual void SetAnimationToGroupStart(int indexGroup)
    {
        ResetPoiAndUpdateAnimations();
        // Seeks to the moment the group begins, with all earlier groups already applied.
        ControlerEditor.Instance.PlayAnimationCurrentPoi(true, m_editorAnimationInfo.m_editorAnimGroup[indexGroup].m_delay);
    }

    #endregion

    #region GROUP

    public ModelScene3DEditorAnimGroup GetGroup(int index)
    {
        return m_editorAnimationInfo.m_editorAnimGroup[index];
    }

    /// <summary>
    /// Clears the scene selection, inserts an empty group after nextToThisGroup, starts it when the
    /// groups before it have ended, fills it with the selection, then rebuilds and seeks. When an
    /// index is given, the new group sits at nextToThisGroup + 1, which is the index the last two
    /// calls use.
    /// </summary>
    public virtual void CreateNewGroupeAndAddElements(List<Object3DElement> selection, int nextToThisGroup = -1)
    {
        ControlerEditor.Instance.ChangeSelectedObject(new List<GameObject>());
        CreateNewGroupe(nextToThisGroup);
        AddDelayFromPreviousGroupTo(nextToThisGroup);
        AddElementsInGroup(nextToThisGroup + 1,selection);
        SetAnimationsToGroupEnd(nextToThisGroup + 1);
    }

    /// <summary>
    /// Sets the new group's delay to the latest end (delay + duration) among the groups before it,
    /// so it plays after them. Example: earlier groups span 0–2 and 4–6, so the delay becomes 6.
    /// The new group's duration is kept. When only one group exists, nothing changes.
    /// </summary>
    protected void AddDelayFromPreviousGroupTo(int nextToThisGroup = -1)
    {
        int newGroupIndex;
        if (nextToThisGroup == -1)
        {
            newGroupIndex = m_editorAnimationInfo.m_editorAnimGroup.Count - 1;
        }
        else
        {
            newGroupIndex = nextToThisGroup + 1;
        }
        if (m_editorAnimationInfo.m_editorAnimGroup.Count > 1)
        {
            var tempDuration = m_editorAnimationInfo.m_editorAnimGroup[newGroupIndex].m_duration;
            m_editorAnimationInfo.m_editorAnimGroup[newGroupIndex].m_delay = 0;
            m_editorAnimationInfo.m_editorAnimGroup[newGroupIndex].m_duration = 0;
            float tempTotalDuration = 0;
            for (int i = 0; i < newGroupIndex; i++)
            {
                if (tempTotalDuration < m_editorAnimationInfo.m_editorAnimGroup[i].m_delay + m_editorAnimationInfo.m_editorAnimGroup[i].m_duration)
                {
                    tempTotalDuration = m_editorAnimationInfo.m_editorAnimGroup[i].m_delay + m_editorAnimationInfo.m_editorAnimGroup[i].m_duration;
                }
            }
            m_editorAnimationInfo.m_editorAnimGroup[newGroupIndex].m_delay = tempTotalDuration;
            m_editorAnimationInfo.m_editorAnimGroup[newGroupIndex].m_duration = tempDuration;
        }
    }

    /// <summary>
    /// Returns one less than the latest end among all groups except indexGroup. The maximum starts
    /// at 1, so the result is never below 0. Example: the other groups end at 0.5 and 3, so the
    /// result is 2.
    /// </summary>
    private float GetTotalDurationForAllGroupButTheGroupIndex(int indexGroup)
    {
            float animationTimeDelayMax = 1;   
            if (m_editorAnimationInfo.m_editorAnimGroup.Count > 1)
            {
                for (int i = 0; i <m_editorAnimationInfo.m_editorAnimGroup.Count; i++)
                {
                    if (i != indexGroup && animationTimeDelayMax < m_editorAnimationInfo.m_editorAnimGroup[i].m_delay + m_editorAnimationInfo.m_editorAnimGroup[i].m_duration )
                    {
                        animationTimeDelayMax = m_editorAnimationInfo.m_editorAnimGroup[i].m_delay + m_editorAnimationInfo.m_editorAnimGroup[i].m_duration ;
                    }
                }
            }
            return animationTimeDelayMax -1;
    }

    public void DeleteGroup(int index)
    {
        // No bounds check; an invalid index throws ArgumentOutOfRangeException.
        m_editorAnimationInfo.m_editorAnimGroup.RemoveAt(index);
    }

    protected void CreateNewGroupe(int nextToThisGroup = -1)
    {
        var tempGroup = new ModelScene3DEditorAnimGroup();

        // The number comes from the count before insertion, not from the position. Inserting after
        // group 0 of three groups still gives the title "… 4".
        tempGroup.m_title = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Group") + " " +
                            (m_editorAnimationInfo.m_editorAnimGroup.Count + 1);


        if (nextToThisGroup == -1)
        {
            m_editorAnimationInfo.m_editorAnimGroup.Add(tempGroup);
        }
        else
        {
            m_editorAnimationInfo.m_editorAnimGroup.Insert(nextToThisGroup + 1, tempGroup);
        }
        
    }

    /// <summary>
    /// Makes the group's elements match the selection exactly, comparing by cleaned recursive name,
    /// and reports whether anything was added or removed. An empty selection empties the group. A
    /// duplicate in the selection is added once, because the Exists check sees the first copy.
    /// </summary>
    public bool AddElementsInGroup(int group, List<Object3DElement> selectionObjects)
    {
        var hasChange = false;
        foreach (Object3DElement meo3d in selectionObjects)
        {
            if (!GetGroup(group).m_editorsElements.Exists(e => e.ElementGOName == Utils.GetCleanedSpecialCharacterString(meo3d.GetRecursiveName())))
            {
                hasChange = true;
                GetGroup(group).m_editorsElements.Add(new ModelScene3DEditorElement(meo3d));
            }
        }

        // Walks backwards so RemoveAt does not shift an element past the index before it is
        // checked.
        for (int i = GetGroup(group).m_editorsElements.Count - 1; i >= 0; i--)
        {
            var exists = selectionObjects.Exists(selection =>
            {
                return Utils.GetCleanedSpecialCharacterString(selection.GetRecursiveName()) == GetGroup(group).m_editorsElements[i].ElementGOName;
            });
            if (!exists )
            {
                hasChange = true;
                GetGroup(group).m_editorsElements.RemoveAt(i);
            }
        }
        return hasChange;
    }

    #endregion

    #region ANIMATION SELECTED OBJECTS

    /// <summary>
    /// For Exploded groups only, removes from the selection, in place, any object whose path nests
    /// with another selected object's path. If something was removed, it resyncs the scene
    /// selection and warns the user. The same instance is returned.
    /// </summary>
    public virtual Object3DElement CheckAnimationSelectedObject(int group, Object3DElement selectedElement)
    {
        if (GetGroup(group).GetAnimationType() == AnimationType.Exploded && selectedElement.GetSelections().Count > 1)
        {
            int nbElements = selectedElement.GetSelections().Count;
            for (int i = 0; i < selectedElement.GetSelections().Count ; i++)
            {
                // The count is read again each pass, so the loop follows the shrinking list.
                // Example: "A", "A/B", "C". At i=0, "A/B" contains "A/" and is removed, leaving
                // "A", "C". The check is Contains, so a match anywhere in the path counts.
                selectedElement.GetSelections().RemoveAll(obj => obj != selectedElement.GetSelections()[i] && (obj.GetRecursiveName().Contains(selectedElement.GetSelections()[i].GetRecursiveName()+"/") ||  selectedElement.GetSelections()[i].GetRecursiveName().Contains(obj.GetRecursiveName()+"/")));
            }
            if (nbElements != selectedElement.GetSelections().Count)
            {
                ControlerEditor.Instance.DeselectAllAnimationSelectedAndSelectObjects(selectedElement);
                AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_SelectionUnauthorized", "INTERNALM3PSYSAZA_SelectionUnauthorizedExplodedMessage", null, "INTERNALM3PSYSAZA_Close");
            }
        }
        return selectedElement;
    }
    
    protected virtual void CheckAnimationSelectedObjectForGroup(int group)
    {
        if (ControlerEditor.Instance.AnimationSelectedObjects != null && ControlerEditor.Instance.AnimationSelectedObjects.GetSelections().Count > 1)
        {
            var nbElementsBeforeCheck = ControlerEditor.Instance.AnimationSelectedObjects.GetSelections().Count;
            var newSelection = CheckAnimationSelectedObject(group, ControlerEditor.Instance.AnimationSelectedObjects);
            // The panel is refreshed only when pruning removed something.
            if (nbElementsBeforeCheck != newSelection.GetSelections().Count)
            {
                
                ViewEditor.Instance.UpdateAnimationPanelAnimationSelectedObject();
            }
        }
    }

    public virtual void SendAnimationSelectedObject(int group)
    {
        ControlerEditor.Instance.ChangeAnimationSelectedObject(GetGroup(group).GetGameObjectList());
    }

    #endregion
    
    #region 3DVIST SCENE ANIMATION

    /// <summary>
    /// Previews one group alone. A zero-duration group returns false before playback is touched.
    /// Otherwise the full timeline is seeked to the group's start, so earlier groups are applied.
    /// Then the player's list is replaced by only this group's animations, built with delay 0 and
    /// the last one flagged as the end. Returns whether any animation was built.
    /// </summary>
    public virtual bool UpdateAndPlayGroupAsSceneAnimation(int actualGroup)
    {
        if (GetGroup(actualGroup).m_duration == 0)
            return false;
        var animationsToPlay = new List<ModelScene3DAnimation>();
        SetAnimationToGroupStart(actualGroup);
        animationsToPlay = CreateAnimationForAGroup(m_editorAnimationInfo.m_editorAnimGroup[actualGroup], animationsToPlay, actualGroup, true, true);
        var hasAtLeastOneAnimationComplete = false;
        if (animationsToPlay.Count > 0)
        {
            hasAtLeastOneAnimationComplete = true;
        }

        ControlerEditor.Instance.UpdateAnimations(animationsToPlay);
        ControlerEditor.Instance.PlayAnimationCurrentPoi(false, -1f);
        return hasAtLeastOneAnimationComplete;
    }
    
    /// <summary>
    /// The list is generated once here only to decide the return value. ResetPoiAndUpdateAnimations
    /// then generates it again and gives that copy to the player.
    /// </summary>
    public virtual bool UpdateAndPlayAllGroupAsSceneAnimation()
    {
        var animationsToPlay = GenerateAnimationForAllGroup();
        var hasAtLeastOneAnimationComplete = false;
        if (animationsToPlay.Count > 0)
        {
            hasAtLeastOneAnimationComplete = true;
        }
        ResetPoiAndUpdateAnimations();
        ControlerEditor.Instance.PlayAnimationCurrentPoi(false, -1f);
        return hasAtLeastOneAnimationComplete;
    }

    #endregion
    
    #region 3DVIST CREATING ANIMATION
    
    /// <summary>
    /// Feeds one shared list through every group in order. Only the group whose index equals
    /// GetLastGroupNbInDuration asks for its last animation to be flagged as the timeline's end.
    /// </summary>
    protected List<ModelScene3DAnimation> GenerateAnimationForAllGroup()
    {
        List<ModelScene3DAnimation> allReadyCreatedAnimation = new List<ModelScene3DAnimation>();
        int lastGroupWithDuration = m_editorAnimationInfo.GetLastGroupNbInDuration();
        for (int i = 0; i < m_editorAnimationInfo.m_editorAnimGroup.Count; i++)
        {
            allReadyCreatedAnimation = CreateAnimationForAGroup(m_editorAnimationInfo.m_editorAnimGroup[i], allReadyCreatedAnimation, i,i == lastGroupWithDuration);
        }
        return allReadyCreatedAnimation;
    }
    
    public virtual void UpdateAnimationAndMoveToGroupNb(int actualGroup)
    {
        ResetPoiAndUpdateAnimations();
        ControlerEditor.Instance.PlayAnimationCurrentPoi(true, GetGroupTimeEnd(actualGroup));
    }
    
    /// <summary>
    /// Appends this group's animations to allReadyCreatedAnimation and returns that same list.
    /// `size` tracks how many entries existed before each element, so new entries can be tagged
    /// with that element. With playThisGroupeOnly, every delay becomes 0. Annotation, CrossSection
    /// and Ruler add one group-level animation after the element loop. All of this happens only
    /// when the gate below passes.
    /// </summary>
    public List<ModelScene3DAnimation> CreateAnimationForAGroup(ModelScene3DEditorAnimGroup group, List<ModelScene3DAnimation> allReadyCreatedAnimation, int indexGroup, bool endAnimation,bool playThisGroupeOnly = false)
    {
        List<ModelScene3DAnimation> animation = allReadyCreatedAnimation;
        var size = allReadyCreatedAnimation.Count;
        if (group.GetAnimationType() == AnimationType.CrossSection || (group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTED && group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL))
        {
            foreach (ModelScene3DEditorElement ms3dee in group.m_editorsElements)
            {
                switch (group.GetAnimationType())
                {
                    case AnimationType.Translation:
                        // A translation needs a non-zero direction and a non-zero distance;
                        // otherwise the element adds nothing.
                        if (group.m_editorsAxe.m_LocalOrientation.x != 0 || group.m_editorsAxe.m_LocalOrientation.y != 0 || group.m_editorsAxe.m_LocalOrientation.z != 0 )
                        {
                            if (group.m_editorsAxe.m_distance != 0)
                            {
                                if (group.m_editorsAxe.m_isLocalAxis)
                                {
                                    // In local mode each element moves along its own stored local
                                    // axis. In global mode one world-axis animation is built and
                                    // is then tagged with this element's name like any other.
                                    animation.Add(CreateLocalTranslationAnimation(ms3dee, group, playThisGroupeOnly));
                                }
                                else
                                {
                                    animation.Add(CreateTranslationAnimation(group, playThisGroupeOnly));
                                }
                            }
                        }
                        break;
                    case AnimationType.Rotation:
                        var rot = new ModelScene3DRotateAnimation();
                        rot.m_duration = group.m_duration;
                        rot.m_delay = playThisGroupeOnly ? 0 : group.m_delay;
                        rot.m_angle = group.m_editorsAxe.m_distance;
                        rot.m_pivotGameObjectNamePath = group.m_editorsAxe.m_gameObjectLinked;
                        rot.m_pivotVectorLocal = group.m_editorsAxe.m_distancePivotLocal;
                        rot.m_multiLocalPivot = group.m_editorsAxe.m_multiLocalPivot;
                        rot.m_Orientation = group.m_editorsAxe.m_Axis;
                        // The literal "{ROOT_OBJECT}" as pivot selects the global axis reference;
                        // any other pivot name, including an empty one, gives LocalRef.
                        rot.m_orientationAxisRef = group.m_editorsAxe.m_gameObjectLinked == "{ROOT_OBJECT}" ? ModelScene3DRotateAnimation.OrientationAxisReference.GlobalRef : ModelScene3DRotateAnimation.OrientationAxisReference.LocalRef;
                        animation.Add(rot);
                        break;
                    case AnimationType.Alpha:
                        var bb = new ModelScene3DBasicAnimation();
                        bb.m_type = ModelScene3DBasicAnimation.BasicAnimType.To;
                        bb.m_target = ModelScene3DBasicAnimation.BasicAnimTarget.material;
                        bb.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.visibility;
                        // Only alpha is used, clamped to 0..1, so ResetCurrentGroupMode's alpha 0
                        // becomes the value "0".
                        bb.m_value = Mathf.Clamp(group.m_color.a,0,1).ToString();
                        bb.m_duration = group.m_duration;
                        bb.m_delay =  playThisGroupeOnly ? 0 :group.m_delay;
                        bb.m_state = ModelScene3DBasicAnimation.BasicAnimState.play;
                        bb.m_easeType = DG.Tweening.Ease.Linear;
                        bb.m_loopType = DG.Tweening.LoopType.Restart;
                        bb.m_loopCount = 1;
                        animation.Add(bb);
                        
                        break;
                    case AnimationType.BlinkColor:
                        if (group.m_duration != 0)
                        {
                            var anim = new ModelScene3DBasicAnimation();
                            anim.m_type = ModelScene3DBasicAnimation.BasicAnimType.To;
                            anim.m_target = ModelScene3DBasicAnimation.BasicAnimTarget.material;
                            anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.color;
                            anim.m_value = Utils.EncodeColor(group.m_color);
                            // Yoyo loops come in pairs, one out and one back, so each blink is two
                            // loops. Example: duration 2 and speed 1 give floor(2)=2 blinks, so 4
                            // loops of 0.5 s. Duration 0.3 gives floor(0.3)=0, raised to 1 blink,
                            // so 2 loops of 0.15 s.
                            anim.m_loopCount = Mathf.Max(1, (int)Mathf.Floor(group.m_duration * group.m_speed)) * 2;
                            anim.m_duration = group.m_duration / anim.m_loopCount;
                            anim.m_delay = playThisGroupeOnly ? 0 : group.m_delay;
                            anim.m_state = ModelScene3DBasicAnimation.BasicAnimState.play;
                            anim.m_easeType = DG.Tweening.Ease.InOutSine;
                            anim.m_loopType = DG.Tweening.LoopType.Yoyo;
                            animation.Add(anim);
                        }
                        break;
                    case AnimationType.Exploded:
                        // Null when there is no direction or distance, and then the element adds
                        // nothing.
                        ModelScene3DExplodedViewAnimation exploAnim = CreateExplodedAnimation(ms3dee, group,indexGroup, playThisGroupeOnly);
                        if (exploAnim != null)
                        {
                            animation.Add(exploAnim);
                        }
                        break;
                    case AnimationType.CrossSection:
                        break;
                    case AnimationType.Ruler:
                        break;
                }  
                // to add the fullname GameObject for all the animation created for this element
                if (size < animation.Count &&  animation.Count > 0)
                { 
                    animation[animation.Count - 1].m_fullNameGameObject = ms3dee.ElementGOName;
                    size = animation.Count;
                } 
            }
            
            // Both line points are needed. The nullable `.Value` reads in
            // CreateAnnotationAnimation depend on this check.
            if (group.GetAnimationType() == AnimationType.Annotation && group.m_infos.m_lineStartPoint.HasValue && group.m_infos.m_lineEndPoint.HasValue)
            {
                if (string.IsNullOrEmpty(group.m_infos.m_message))
                {
                    Debug.LogError("ID language text linked to the message of the annotation is null, look at what happened");
                }
                else
                {
                    animation.Add(CreateAnnotationAnimation(group, playThisGroupeOnly));
                }

            }

            if (group.GetAnimationType() == AnimationType.CrossSection && group.m_editorsAxe.m_LocalOrientation != Vector3.zero)
            {
                animation.Add(CreateCrossSectionAnimation(group, playThisGroupeOnly));
            }

            // The start point is checked here and the rest per ruler type by IsRulerGroupComplete.
            if (group.GetAnimationType() == AnimationType.Ruler && group.m_infos.m_rulerType != RulerPreview.RulerType.None && group.m_infos.m_lineStartPoint.HasValue && IsRulerGroupComplete(group))
            {
                    animation.Add(CreateRulerAnimation(group, playThisGroupeOnly));

            }
            
            // The flag goes on whatever entry is last in the shared list. If this group added
            // nothing, that is an earlier group's animation.
            if (endAnimation && animation != null && animation.Count > 0)
            {
                animation[animation.Count - 1].m_isLastAnimation = true;
            }
        }
        return animation;
    }

    // Create ANIM CLASSES 
    private ModelScene3DAnnotationAnimation CreateAnnotationAnimation(ModelScene3DEditorAnimGroup group, bool playThisGroupOnly)
        => new ModelScene3DAnnotationAnimation
        {
            m_duration = group.m_infos.m_lastTheWholeStep ? -1 : group.m_duration,
            m_delay = playThisGroupOnly ? 0 : group.m_delay,
            m_backgroundColor = group.m_infos.m_backgroundColor,
            m_fade = group.m_infos.m_fade,
            m_lastTheWholeStep = group.m_infos.m_lastTheWholeStep,
            m_fullNameGameObject = group.m_editorsAxe.m_gameObjectLinked,
            m_lineEndPoint = group.m_infos.m_lineEndPoint.Value,
            m_lineStartPoint = group.m_infos.m_lineStartPoint.Value,
            m_message = group.m_infos.m_message,
            m_linkedMedias = group.m_infos.m_linkedMedias
        };

    /// <summary>
    /// Lists the inputs each ruler type needs before CreateRulerAnimation may read them. Two-point
    /// and edge types need the end point and both linked objects. Circle types need one linked
    /// object and the start point. None and unknown types are never complete.
    /// </summary>
    private bool IsRulerGroupComplete(ModelScene3DEditorAnimGroup group)
    {
        switch (group.m_infos.m_rulerType)
        {
            case RulerPreview.RulerType.None:
                return false;
            
            case RulerPreview.RulerType.BetweenPoints:
            case RulerPreview.RulerType.LineEdge:
            case RulerPreview.RulerType.CurveEdge:
                return group.m_infos.m_lineEndPoint.HasValue && group.m_editorsAxe.m_gameObjectLinked != null &&
                       group.m_editorsAxe.m_secondGameObjectLinked != null;
                
            case RulerPreview.RulerType.CircleEdge:
            case RulerPreview.RulerType.CircleDiameterEdge:
                return group.m_editorsAxe.m_gameObjectLinked != null && group.m_infos.m_lineStartPoint.HasValue;
            
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Common fields are copied first; the switch then adds only the fields the ruler type uses.
    /// The end point becomes m_shift for point, line and curve rulers, while circles take distance
    /// and orientation instead.
    /// </summary>
    private ModelScene3DRulerAnimation CreateRulerAnimation(ModelScene3DEditorAnimGroup group, bool playThisGroupOnly)
    {
        var rulerAnimation = new ModelScene3DRulerAnimation
        {
            m_duration = group.m_infos.m_lastTheWholeStep ? -1 : group.m_duration,
            m_delay = playThisGroupOnly ? 0 : group.m_delay,
            m_fade = group.m_infos.m_fade,
            m_lastTheWholeStep = group.m_infos.m_lastTheWholeStep,
            m_rulerType = group.m_infos.m_rulerType,
            m_fullNameGameObject = group.m_editorsAxe.m_gameObjectLinked,
            m_lineStartPoint = group.m_infos.m_lineStartPoint.Value,
            m_secondLineStartPoint = group.m_infos.m_secondLineStartPoint.Value,
        };
        
        switch (group.m_infos.m_rulerType)
        {
            case RulerPreview.RulerType.BetweenPoints:
            case RulerPreview.RulerType.LineEdge:
                rulerAnimation.m_shift = group.m_infos.m_lineEndPoint.Value;
                rulerAnimation.m_fullNameSecondGameObject = group.m_editorsAxe.m_secondGameObjectLinked;
                break;
            
            case RulerPreview.RulerType.CircleEdge:
            case RulerPreview.RulerType.CircleDiameterEdge:
                rulerAnimation.m_distance = group.m_editorsAxe.m_distance;
                rulerAnimation.m_LocalOrientation = group.m_editorsAxe.m_LocalOrientation;
                break;
            
            case RulerPreview.RulerType.CurveEdge:
                rulerAnimation.m_shift = group.m_infos.m_lineEndPoint.Value;
                rulerAnimation.m_fullNameSecondGameObject = group.m_editorsAxe.m_secondGameObjectLinked;
                rulerAnimation.m_curvePoints = group.m_infos.m_curvePoints;
                rulerAnimation.m_distance = group.m_editorsAxe.m_distance;
                break;
        }

        return rulerAnimation;
    }

    /// <summary>
    /// Builds a world-space "To" move of m_distance along the rounded orientation. Two or more
    /// non-zero components give a full position value "x;y;z". A single one gives the matching
    /// positionX/Y/Z with just that number. Example: orientation (0,1,0) and distance 3 give
    /// positionY "3"; (1,1,0) and distance 2 give position "2;2;0".
    /// </summary>
    private ModelScene3DBasicAnimation CreateTranslationAnimation(ModelScene3DEditorAnimGroup group, bool playThisGroupOnly)
    {   
        // Rounding with 0.00001 can turn a tiny leftover component into 0, which can move the
        // choice between the single-axis and full-position branches.
        Vector3 axis = Utils.RoundVector3(group.m_editorsAxe.m_LocalOrientation, 0.00001);
        var anim = new ModelScene3DBasicAnimation();
        anim.m_type = ModelScene3DBasicAnimation.BasicAnimType.To;
        anim.m_target = ModelScene3DBasicAnimation.BasicAnimTarget.transform;
        Vector3 value = axis * group.m_editorsAxe.m_distance;
        anim.m_duration = group.m_duration;
        anim.m_delay = playThisGroupOnly ? 0 : group.m_delay;
        anim.m_state = ModelScene3DBasicAnimation.BasicAnimState.play;
        anim.m_easeType = DG.Tweening.Ease.Linear;
        anim.m_loopType = DG.Tweening.LoopType.Restart;
        anim.m_loopCount = 1;
        if((axis.x != 0 && axis.y != 0) || (axis.y != 0 && axis.z != 0) || (axis.x != 0 && axis.z != 0))
        {
            anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.position;
            anim.m_value = value.x + ";" + value.y + ";" + value.z;
        }
        else if (axis.x != 0)
        {
            anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.positionX;
            anim.m_value = value.x + "";
        }
        else if (axis.y != 0)
        {
            anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.positionY;
            anim.m_value = value.y + "";
        }
        else if (axis.z != 0)
        {
            anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.positionZ;
            anim.m_value = value.z + "";
        }
        return anim;
    }
    
    /// <summary>
    /// The distance is applied along the element's own m_localAxis, not the group's orientation.
    /// </summary>
    private ModelScene3DTranslateAnimation CreateLocalTranslationAnimation(ModelScene3DEditorElement ms3dee, ModelScene3DEditorAnimGroup group, bool playThisGroupOnly)
        => new ModelScene3DTranslateAnimation
        {
            m_duration = group.m_duration,
            m_delay = playThisGroupOnly ? 0 : group.m_delay,
            m_value = group.m_editorsAxe.m_distance,
            m_axisLocal = ms3dee.m_localAxis
        };

    /// <summary>
    /// A locked group reuses the animation backed up for m_lockedIndexGroup, copying it and
    /// replacing only the delay. Otherwise it gathers the element's mesh objects down to
    /// (int)m_speed levels and adds one entry per object to the animation's parallel lists. Returns
    /// null when there is no direction or no distance.
    /// </summary>
    public ModelScene3DExplodedViewAnimation CreateExplodedAnimation(ModelScene3DEditorElement ms3dee, ModelScene3DEditorAnimGroup group, int indexGroup, bool playThisGroupOnly)
    {
        if (group.m_isLocked)
        {
            return new ModelScene3DExplodedViewAnimation((ModelScene3DExplodedViewAnimation)ModelEditor.Instance.Scene.GetAnimationsBackedUpForGroupIndex(group.m_lockedIndexGroup)) 
            {
                m_delay = playThisGroupOnly ? 0 : group.m_delay
            };
        }
        
        if (group.m_editorsAxe.m_LocalOrientation == Vector3.zero || group.m_editorsAxe.m_distance == 0)
            return null;
            
        var exp = new ModelScene3DExplodedViewAnimation();
        exp.m_groupLinkedIndex = indexGroup;
        exp.m_duration = group.m_duration;
        exp.m_delay = playThisGroupOnly ? 0 : group.m_delay;
        List<GameObject> children = new List<GameObject>();

        GetChildrenGameObjectForMaxLevel(ref children, ms3dee.GoRef.transform, (int)group.m_speed);

        foreach (var goChild in children)
        {
            SetExplodedAnimation(ref exp, goChild, group, ms3dee);
        }
        return exp;
    }

    /// <summary>
    /// Depth-first collection of MeshRenderer objects. The node itself counts when it has a
    /// renderer and neither tag. levelMax 0 collects only the node, 1 adds its direct children, and
    /// -1 never stops. A child tagged Edge or AnimationObject is skipped together with its whole
    /// subtree.
    /// </summary>
    private void GetChildrenGameObjectForMaxLevel(ref List<GameObject> results, Transform gameObject, int levelMax)
    {
        if (gameObject.GetComponent<MeshRenderer>() != null && !gameObject.CompareTag("Edge") && !gameObject.CompareTag("AnimationObject"))
        {
            results.Add(gameObject.gameObject);
        }
        if (levelMax > 0 || levelMax == -1)
        {
            int childCount = gameObject.transform.childCount;

            if (childCount > 0)
            {
                
                for (int i = 0; i < childCount; i++)
                {
                    if (!gameObject.transform.GetChild(i).gameObject.CompareTag("Edge") && !gameObject.transform.GetChild(i).gameObject.CompareTag("AnimationObject"))
                    {
                        GetChildrenGameObjectForMaxLevel(ref results, gameObject.transform.GetChild(i), levelMax == -1 ? levelMax : levelMax - 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pushes the object's bounds centre away from the element's origin on each axis whose
    /// orientation component is exactly 1. The offset is d*distance − d, that is d*(distance − 1).
    /// Example: a centre 2 units along x with distance 1.1 gives an x offset of 0.2. The offset is
    /// stored as a length and a unit direction in the object's local space.
    /// </summary>
    private void SetExplodedAnimation(ref ModelScene3DExplodedViewAnimation anim, GameObject objToAnim, ModelScene3DEditorAnimGroup group, ModelScene3DEditorElement ms3dee)
    {
        Vector3 posParent = ms3dee.GoRef.transform.position;
        var bounds = new Bounds();
        if (objToAnim.GetComponent<MeshRenderer>())
        {
            bounds = objToAnim.GetComponent<MeshRenderer>().bounds;
        }
        else
        {
            bounds = Utils.GetBoundsForGameobjectAndItChildren(objToAnim);
        }
        var dir = bounds.center - posParent;

        Vector3 finalPos = Utils.RoundVector3(new Vector3(group.m_editorsAxe.m_LocalOrientation.x == 1 ? (bounds.center.x - posParent.x) * group.m_editorsAxe.m_distance - dir.x : 0,
                                group.m_editorsAxe.m_LocalOrientation.y == 1 ? (bounds.center.y - posParent.y) * group.m_editorsAxe.m_distance - dir.y : 0,
                                group.m_editorsAxe.m_LocalOrientation.z == 1 ? (bounds.center.z - posParent.z) * group.m_editorsAxe.m_distance - dir.z : 0),0.00001);
                               
        // The four lists grow together, so index k in each describes the same object.
        anim.m_values.Add(finalPos.magnitude);
        anim.m_axisLocal.Add(objToAnim.transform.InverseTransformDirection(finalPos.normalized));
        anim.m_fullNameGameObjects.Add(Utils.GetRecursiveNamePath(objToAnim));
        anim.m_gameObjects.Add(objToAnim.gameObject);
    }

    /// <summary>
    /// Builds a section plane that travels from outside the model to m_LocalPosition. The start is
    /// computed from the unsigned axis, and only then is the stored forward axis negated for the
    /// inverse direction.
    /// </summary>
    public ModelScene3DCrossSectionAnimation CreateCrossSectionAnimation(ModelScene3DEditorAnimGroup group, bool playThisGroupOnly)
    {
        ModelScene3DCrossSectionAnimation crossSectionAnim = new ModelScene3DCrossSectionAnimation();
        crossSectionAnim.m_duration = group.m_duration;
        crossSectionAnim.m_delay = playThisGroupOnly ? 0 : group.m_delay;
        crossSectionAnim.m_resetAtEnd = group.m_infos.m_resetAtEnd;
        crossSectionAnim.m_forwardAxis = group.m_editorsAxe.m_LocalOrientation;

        if (group.m_editorsAxe.m_isLocalAxis)
        {
            Vector2 minMaxLimit = Vector2.zero;
            minMaxLimit = GetMinMaxModelLimitForAxis(crossSectionAnim.m_forwardAxis);
            // Local mode: the start lies on the axis at the padded maximum, or at the padded
            // minimum when inverted. Example: axis (1,0,0) and Xmax 5 give a start of (7,0,0).
            crossSectionAnim.m_startPosition = crossSectionAnim.m_forwardAxis * (group.m_editorsAxe.m_isInversedWay ? minMaxLimit.x : minMaxLimit.y);
        }
        else
        {
              // Global mode: the start is the corner of the model box on the side the signed axis
              // points to.
              crossSectionAnim.m_startPosition = GetCornerModelLimitForAxis((group.m_editorsAxe.m_isInversedWay ? -1 : 1 ) * crossSectionAnim.m_forwardAxis);        
        }
        
        crossSectionAnim.m_finalPosition = group.m_editorsAxe.m_LocalPosition;
        crossSectionAnim.m_forwardAxis = (group.m_editorsAxe.m_isInversedWay ? -1 : 1)* crossSectionAnim.m_forwardAxis;
        return crossSectionAnim;
    }


    /// <summary>
    /// Returns the model limits along the first non-zero component of axis, checked in x, y, z
    /// order, widened by 2 on each side. Example: Y limits −1..3 give (−3, 5). An all-zero axis
    /// gives (−2, 2).
    /// </summary>
    public Vector2 GetMinMaxModelLimitForAxis(Vector3 axis)
    {
        ModelLimits currentBox = AbstractControler.AbstractInstance.GetCurrentModelLimits();
        Vector2 minMaxLimit = Vector2.zero;
        if (axis.x != 0)
        {
            minMaxLimit = new Vector2(currentBox.GetPanXmin(), currentBox.GetPanXmax());
        }
        else if (axis.y != 0)
        {

            minMaxLimit = new Vector2(currentBox.GetPanYmin(), currentBox.GetPanYmax());
        }
        else if (axis.z != 0)
        {

            minMaxLimit = new Vector2(currentBox.GetPanZmin(), currentBox.GetPanZmax());
        }
        
        minMaxLimit =  new Vector2(minMaxLimit.x - 2, minMaxLimit.y + 2);
        return minMaxLimit;

    }

    /// <summary>
    /// Picks, per component, the minimum limit when the axis is negative and the maximum otherwise,
    /// so a zero component maps to the maximum.
    /// </summary>
    public Vector3 GetCornerModelLimitForAxis(Vector3 axis)
    {
        ModelLimits currentBox = AbstractControler.AbstractInstance.GetCurrentModelLimits();
        Vector3 cornerPosition = new Vector3( axis.x < 0 ? currentBox.GetPanXmin() : currentBox.GetPanXmax(), 
                                            axis.y < 0 ? currentBox.GetPanYmin() : currentBox.GetPanYmax(), 
                                            axis.z < 0 ? currentBox.GetPanZmin() : currentBox.GetPanZmax());
         return cornerPosition;
    }
    #endregion
}
