/*
 * Upgrades saved 3D scene data in place from older animation formats to the version held in
 * m_currentVersionNumber. ConvertCoroutine reads the version stored on the first POI's scene model
 * and derives a source version from it. It then applies each upgrade step in order to every POI:
 * rewriting per-object animations for the oldest format, moving per-object animations into the
 * scene-level list, renaming object paths, and creating annotations on the backend. The default
 * state model is upgraded separately, including remapping material texture names through a CSV
 * resource. The pending-request counter is shared between the annotation coroutine and the backend
 * callbacks it waits on.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class OldAnimationSystemConverter
{
    /// <summary>
    /// Target version for every conversion. Each converted POI is stamped with it, and so is the
    /// default state in editor mode. A stored version below it is what triggers conversion. It is
    /// public, static and writable, so changing it shifts every later comparison.
    /// </summary>
    public static float m_currentVersionNumber = 1.5f;
    /// <summary>
    /// Number of CreateAnnotation requests whose callback has not returned yet. It is incremented
    /// before each request and decremented inside the callback, and
    /// UpdateAllPoiAnnotationsCoroutine spins until it reaches zero. Being an instance field, it is
    /// shared by all POIs handled by one converter.
    /// </summary>
    private int _waitAnnotationUpdateNb = 0;
    public void ConvertModelSceneToNewAnimation(ModelScene modelScene)
    {
        // Runs the conversion on ResourcesManager's coroutine host because this class has no
        // MonoBehaviour of its own. The call returns at once and the scene is converted over the
        // following frames.
        ResourcesManager.Instance.StartCoroutine(ConvertCoroutine(modelScene));
    }

    public IEnumerator ConvertCoroutine(ModelScene modelScene)
    {
        // Records that POIs were converted, so that the whole sequence is pushed to the backend at
        // the end of the coroutine.
        bool sendPoi = false;
        if (modelScene != null)
        {
            // Only the first POI's stored version is read and it decides for all POIs. Model
            // viewer mode skips POI conversion entirely but still upgrades the default state
            // below.
            if (modelScene.m_poisModel != null && modelScene.m_poisModel.Count > 0 && !AbstractControler.IsModelViewerMode)
            {
                float versionNumber = -1;
                Debug.Log("Version Number " + modelScene.m_poisModel[0].m_scene3DModel.m_versionNumber.ToString());
                // For example, a stored 1.3 is below 1.5, so every POI is converted. A stored 1.5
                // skips the whole POI loop.
                if (modelScene.m_poisModel[0].m_scene3DModel.m_versionNumber < m_currentVersionNumber)
                {
                    sendPoi = true;
                    // A stored -1 means no version was saved. The camera limits then choose the
                    // source version: null limits mean 1.0, which skips the version 0 block. Set
                    // limits mean 0.0, which runs every step.
                    if (modelScene.m_poisModel[0].m_scene3DModel.m_versionNumber == -1)
                    {
                        if (modelScene.m_poisModel[0].m_sceneCameraModel.m_limits == null)
                        {
                            versionNumber = 1.0f;
                        }
                        else
                        {
                            versionNumber = 0.0f;
                        }
                    }
                    else
                    {
                        // A stored version is used as is. For example, 1.2 skips the move step
                        // (not below 1.2) but still runs path renaming (below 1.3).
                        versionNumber = modelScene.m_poisModel[0].m_scene3DModel.m_versionNumber;
                    }

                    Debug.Log("Old Animation system detected version " + versionNumber.ToString() + ", convert all anim to the new system");

                    //Split in function of the variable to reduce the calcul time in global
                    foreach (ModelScenePOI poi in modelScene.m_poisModel)
                    {
                        // Exact float comparison is reliable here because versionNumber is only
                        // ever assigned a literal or a stored value, and 0.0 comes from the limits
                        // branch.
                        if (versionNumber == 0.0f)
                        {
                            
                            // A zero total duration falls back to 5 seconds. UpdateOldBlinkAnim
                            // then yields FloorToInt(5) * 2 = 10 loops instead of 0.
                            float durationTotalPoi = poi.m_scene3DModel.GetDuration();
                            if (durationTotalPoi == 0.0f)
                            {
                                durationTotalPoi = 5;
                            }

                            //Cleanning all old reset animations
                            if (poi.m_scene3DModel != null && poi.m_scene3DModel.m_objects != null)
                            {
                                // The order of these steps matters. Instant position animations
                                // are removed before UpdateOldAnim splits the remaining ones per
                                // axis. Alpha animations are created from m_isVisible before the
                                // blink and "_inst" clean-ups. CheckLastGroup runs last, so the
                                // new alpha animations count as candidates for the last-animation
                                // flag.
                                RemoveAllPositionAnim(poi.m_scene3DModel);
                                UpdateOldAnim(poi.m_scene3DModel, durationTotalPoi);
                                GenerateAlphaAnimation(poi.m_scene3DModel);
                                CleanBlinkDuplicate(poi.m_scene3DModel);
                                FindAndReplaceInstInAllObjectsAndAnim(poi.m_scene3DModel);
                                CheckLastGroup(poi.m_scene3DModel);
                            }

                            if (poi.m_sceneCameraModel != null)
                            {
                                CleanSceneCamera(poi.m_sceneCameraModel);
                            }

                            // The editor groups are built from the per-object animation lists.
                            // This must happen before
                            // MoveAllAnimFromModelScene3DObjectsToModelScene3D below, which
                            // empties those lists; a version 0 POI always reaches that step
                            // because 0 is below 1.2.
                            if (AbstractControler.IsStepEditorMode)
                            {
                                UpdateEditorStepInfo(poi.m_scene3DModel);
                            }
                        }
                        //V1 to 1.2
                        if (versionNumber < 1.2f)
                        {
                            // Covers sources 0.0, 1.0 and 1.1, and also 1.0 reached through the
                            // missing-version case.
                            MoveAllAnimFromModelScene3DObjectsToModelScene3D(poi.m_scene3DModel);
                        }
                        //V1.2 to V1.3
                        if (versionNumber < 1.3f)
                        {
                            // Covers every source below 1.3, so the oldest formats get both the
                            // move and the rename within the same iteration.
                            RemoveAssemblyNameOnPoi(poi);
                        }
                        //V1.4 to V1.5
                        if (AbstractControler.IsStepEditorMode && poi.m_scene3DModel.m_versionNumber < 1.5f && EditorConfigConst.PUSH_ON_BACKEND)
                        {
                            yield return UpdateAllPoiAnnotationsCoroutine(poi);
                        }

                        // Stamping each POI means a later load skips it, because its version is no
                        // longer below the target.
                        poi.m_scene3DModel.m_versionNumber = m_currentVersionNumber;
                    }
                }
            }
            //Default model update
            if (modelScene.m_defaultStateModel != null)
            {
                // The default state is handled whether or not POIs were converted, and also in
                // model viewer mode. Its m_scene3DModel is dereferenced without a null check.
                Debug.Log("Version Number Default state " + modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber.ToString());
                if (modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber < 1.2f)
                {
                    // The move happens only when the scene-level list is empty, so animations
                    // already at scene level are not appended a second time.
                    if (modelScene.m_defaultStateModel.m_scene3DModel.m_animations == null || modelScene.m_defaultStateModel.m_scene3DModel.m_animations.Count == 0)
                    {
                        if (modelScene.m_defaultStateModel.m_scene3DModel.m_objects.Count > 0)
                        {
                            MoveAllAnimFromModelScene3DObjectsToModelScene3D(modelScene.m_defaultStateModel.m_scene3DModel);
                        }
                    }
                }
                //V1.2 to V1.3
                if (modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber < 1.3f)
                {
                    // The default state model is passed where a ModelScenePOI is expected, so it
                    // gets the same object, setter, animation and editor-group renaming as a POI.
                    RemoveAssemblyNameOnPoi(modelScene.m_defaultStateModel);
                }
                //V1.3 to V1.4
                if (modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber < 1.4f)
                {
                    // Textures are downloaded only when some referenced file is missing and the
                    // device is online. When offline, a popup is shown and the material names are
                    // still remapped right after.
                    bool texturesAlreadyDownload = AreTexturesAlreadyDownload(modelScene);

                    if (!texturesAlreadyDownload)
                    {
                        if (ResourcesManager.Instance.IsInternetConnected())
                        {
                            yield return ResourcesManager.Instance.StartCoroutine(DownloadTexturesAndSkyboxCoroutine(modelScene));
                        }
                        else
                        {
                            AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_NoInternetTitle", "INTERNALM3PSYSAZA_NoInternetMaterialUpdatedMessage", closeId : "INTERNALM3PSYSAZA_Close");
                        }
                    }
                    // updateTexturePath is true, so texture names are rewritten and tiling is
                    // rescaled; the returned count is not used here.
                    UpDateOldMaterialAnimation(modelScene, true);
                }
                // Only editor mode stamps the default state. In other modes it keeps its old
                // number, so these default-state steps run again on the next load.
                if (AbstractControler.IsEditorMode && modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber < m_currentVersionNumber)
                {
                    modelScene.m_defaultStateModel.m_scene3DModel.m_versionNumber = m_currentVersionNumber;
                    if (EditorConfigConst.PUSH_ON_BACKEND)
                    {
                        ModelEditor.Instance.SendDefaultStateToBackEnd();
                    }
                    // A short pause follows the default-state send before the coroutine continues.
                    yield return new WaitForSeconds(0.25f);
                }
            }

            // The non-short-circuit & still yields the plain logical AND of both flags. The
            // sequence is sent only when POIs were actually converted in this run.
            if (AbstractControler.IsStepEditorMode & sendPoi && modelScene.m_poisModel != null && modelScene.m_poisModel.Count > 0 && EditorConfigConst.PUSH_ON_BACKEND)
            {
                ModelEditor.Instance.UpdateAndSendModelBackEndForSequence();
            }
        }
        // The final end-of-frame wait means a caller yielding on this coroutine resumes only after
        // the frame in which the last step ran.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Transfers animations from object ownership to scene ownership. Each object's hash is
    /// refreshed, including objects with no animations. Each animation is tagged with its object's
    /// hash id and full name so it can still find its target. The animations are appended to the
    /// scene list and the object list is cleared, so repeating the call adds nothing. The final
    /// sort orders the combined list by delay and hierarchy, regardless of the order in which the
    /// objects were visited.
    /// </summary>
    private void MoveAllAnimFromModelScene3DObjectsToModelScene3D(ModelScene3D scene3D)
    {
        foreach (ModelScene3DObject scene3D_object in scene3D.m_objects)
        {
            scene3D_object.SetHashName();
            //Old Object anim management
            if (scene3D_object.m_animations != null && scene3D_object.m_animations.Count > 0)
            {
                foreach (ModelScene3DAnimation scene3D_animation in scene3D_object.m_animations)
                {
                    scene3D_animation.SetHashIdAndSceneObjectFullName(scene3D_object.m_objectName);
                }
                if (scene3D.m_animations == null)
                {
                    scene3D.m_animations = new List<ModelScene3DAnimation>();
                }
                scene3D.m_animations.AddRange(scene3D_object.m_animations);
                scene3D_object.m_animations.Clear();
            }
        }
        scene3D.SortAnimationsByDelayAndHierarchy();
    }

    /// <summary>
    /// Drops position animations whose duration and delay are both zero, meaning instant position
    /// sets at the start, from every object's list. Objects with a null list are skipped.
    /// </summary>
    private void RemoveAllPositionAnim(ModelScene3D scene3D)
    {
        foreach (ModelScene3DObject scene3D_object in scene3D.m_objects)
        {
            if (scene3D_object.m_animations != null)
            {
                scene3D_object.m_animations.RemoveAll(anim => anim is ModelScene3DBasicAnimation
                    && ((ModelScene3DBasicAnimation)anim).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.transform
                    && ((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.position
                    && ((ModelScene3DBasicAnimation)anim).m_duration == 0.0f
                    && ((ModelScene3DBasicAnimation)anim).m_delay == 0.0f);
            }
        }
    }

    /// <summary>
    /// Runs only when the scene has more than one object. Each material color animation on an
    /// object is collected into a separate list first, so the removals below do not disturb that
    /// iteration.
    /// </summary>
    private void CleanBlinkDuplicate(ModelScene3D modelScene3D)
    {
        //Actually looking a bug with blink that make that the animation run only one time.
        //We also watching if the size is superior to one to clean all animation without folding one
        if (modelScene3D.m_objects.Count > 1)
        {
            foreach (ModelScene3DObject scene3DObject in modelScene3D.m_objects)
            {
                if (scene3DObject.m_animations != null)
                {
                    List<ModelScene3DAnimation> basicMatAnim = scene3DObject.m_animations.FindAll(anim => anim is ModelScene3DBasicAnimation
                        && ((ModelScene3DBasicAnimation)anim).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.material
                        && ((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color);
                    foreach (ModelScene3DBasicAnimation anim in basicMatAnim)
                    {
                        // The path is the object's name plus "/", so matching objects are those
                        // whose name contains it, such as "Root/Arm/Hand" for the object
                        // "Root/Arm". The object itself is not matched, because its own name does
                        // not contain its name followed by "/".
                        RemoveDuplicateBlinkAnim(modelScene3D, scene3DObject.m_objectName + "/", anim.m_value);
                    }
                }
            }

            for (int i = modelScene3D.m_objects.Count - 1; i > 0; i--)
            {
                if (modelScene3D.m_objects[i].m_isVisible.HasValue || modelScene3D.m_objects[i].m_isNotDelete.HasValue)
                {
                    if (!modelScene3D.m_objects[i].m_isVisible.HasValue && !modelScene3D.m_objects[i].m_isNotDelete.HasValue)
                    {
                        if (modelScene3D.m_objects[i].m_animations.Count == 0 || modelScene3D.m_objects[i].m_animations == null)
                        {
                            modelScene3D.m_objects.Remove(modelScene3D.m_objects[i]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every material color animation whose value string equals value from each object
    /// whose name contains path. The test is a substring match, not only a prefix match. Value
    /// strings are compared exactly, so "1,0,0" and "1, 0, 0" count as different.
    /// </summary>
    private void RemoveDuplicateBlinkAnim(ModelScene3D modelScene3D, string path, string value)
    {
        foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
        {
            if (scene3D_object.m_animations != null && scene3D_object.m_objectName.Contains(path))
            {
                scene3D_object.m_animations.RemoveAll(anim => anim is ModelScene3DBasicAnimation
                    && ((ModelScene3DBasicAnimation)anim).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.material
                    && ((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color
                    && ((ModelScene3DBasicAnimation)anim).m_value == value);
            }
        }
    }

    /// <summary>
    /// Dispatches each per-object animation to its rewrite. Position animations go to the axis
    /// split and material color animations go to the blink rewrite. Rotations are handled whatever
    /// their target, and every other kind is left untouched.
    /// </summary>
    private void UpdateOldAnim(ModelScene3D modelScene3D, float durationTotalPoi)
    {
        foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
        {
            if (scene3D_object.m_animations != null)
            {
                foreach (ModelScene3DAnimation anim in scene3D_object.m_animations)
                {
                    if (anim is ModelScene3DBasicAnimation)
                    {
                        switch (((ModelScene3DBasicAnimation)anim).m_target)
                        {
                            case ModelScene3DBasicAnimation.BasicAnimTarget.transform:
                                if (((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.position)
                                {
                                    UpdatePositionAnim((ModelScene3DBasicAnimation)anim);
                                }
                                break;
                            case ModelScene3DBasicAnimation.BasicAnimTarget.material:
                                if (((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color)
                                {
                                    UpdateOldBlinkAnim((ModelScene3DBasicAnimation)anim, durationTotalPoi);
                                }
                                break;
                        }
                    }
                    if (anim is ModelScene3DRotateAnimation)
                    {
                        UpdateOldRotationAnim((ModelScene3DRotateAnimation)anim);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pivots become relative to the "{ROOT_OBJECT}" placeholder path. The local pivot is mirrored
    /// on x, so (2, 1, 0) becomes (-2, 1, 0), and multi-pivot mode is switched off.
    /// </summary>
    private void UpdateOldRotationAnim(ModelScene3DRotateAnimation anim)
    {
        anim.m_pivotGameObjectNamePath = "{ROOT_OBJECT}";
        anim.m_pivotVectorLocal = new Vector3(-anim.m_pivotVectorLocal.x, anim.m_pivotVectorLocal.y, anim.m_pivotVectorLocal.z);
        anim.m_multiLocalPivot = false;
    }

    /// <summary>
    /// Turns a blink into a 0.5-second yoyo color tween. The loop count is
    /// FloorToInt(durationTotalPoi) * 2, so a 7.8-second POI gives 7 * 2 = 14 half-second loops, 7
    /// seconds in all. A POI shorter than 1 second gives 0 loops. All other fields are overwritten,
    /// so only the color value survives.
    /// </summary>
    private void UpdateOldBlinkAnim(ModelScene3DBasicAnimation anim, float durationTotalPoi)
    {
        anim.m_type = ModelScene3DBasicAnimation.BasicAnimType.To;
        anim.m_target = ModelScene3DBasicAnimation.BasicAnimTarget.material;
        anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.color;
        anim.m_loopCount = Mathf.FloorToInt(durationTotalPoi) * 2;
        anim.m_duration = 0.5f;
        anim.m_delay = 0.0f;
        anim.m_state = ModelScene3DBasicAnimation.BasicAnimState.play;
        anim.m_easeType = Ease.InOutSine;
        anim.m_loopType = LoopType.Yoyo;
    }

    /// <summary>
    /// The value is rounded to 0.00001 before testing, so tiny float noise counts as zero. If at
    /// most one axis is non-zero, a non-zero axis becomes a single-axis property: "0,2.5,0" becomes
    /// positionY with value "2.5". An all-zero vector matches the test but no branch, so it stays a
    /// full position animation, as does any vector with two or more non-zero axes.
    /// </summary>
    private void UpdatePositionAnim(ModelScene3DBasicAnimation anim)
    {
        //One single split of position in the front end
        Vector3 position = Utils.RoundVector3(anim.ParseVector3(anim.m_value), 0.00001);
        if ((position.x == 0 && position.y == 0) || (position.y == 0 && position.z == 0) || (position.x == 0 && position.z == 0))
        {
            if (position.x != 0)
            {
                anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.positionX;
                anim.m_value = position.x.ToString();
            }
            else if (position.y != 0)
            {
                anim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.positionY;
                anim.m_value = position.y.ToString();
            }
            else if (position.z != 0)
            {
                anim.m_property =  ModelScene3DBasicAnimation.BasicAnimProperty.positionZ;
                anim.m_value = position.z.ToString();
            }
        }
    }

    /// <summary>
    /// Replaces the legacy start visibility flag with an instant visibility animation. The flag
    /// false gives value "0" and true gives "1". The animation is inserted at index 0 of the
    /// object's list. Clearing m_isVisible afterwards means a second pass adds nothing, and objects
    /// without the flag are skipped.
    /// </summary>
    private void GenerateAlphaAnimation(ModelScene3D modelScene3D)
    {
        foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
        {
            if (scene3D_object.m_isVisible.HasValue)
            {
                //Adding an alpha animation to replace the visible/not-visible at start.
                ModelScene3DBasicAnimation alphaAnim = new ModelScene3DBasicAnimation();
                alphaAnim.m_type = ModelScene3DBasicAnimation.BasicAnimType.To;
                alphaAnim.m_target = ModelScene3DBasicAnimation.BasicAnimTarget.material;
                alphaAnim.m_property = ModelScene3DBasicAnimation.BasicAnimProperty.visibility;
                alphaAnim.m_duration = 0.0f;
                alphaAnim.m_delay = 0.0f;
                alphaAnim.m_state = ModelScene3DBasicAnimation.BasicAnimState.play;
                alphaAnim.m_easeType = Ease.Linear;
                alphaAnim.m_loopType = LoopType.Restart;
                alphaAnim.m_loopCount = 1;
                if (scene3D_object.m_isVisible.Value == false)
                {
                    alphaAnim.m_value = 0.0f.ToString();
                }
                else
                {
                    alphaAnim.m_value = 1.0f.ToString();
                }
                if (scene3D_object.m_animations == null)
                {
                    scene3D_object.m_animations = new List<ModelScene3DAnimation>();
                }
                scene3D_object.m_animations.Insert(0, alphaAnim);

                scene3D_object.m_isVisible = null;
            }
        }
    }

    /// <summary>
    /// Ensures each POI has at least one animation flagged as last. When none is flagged, the first
    /// rotation or basic animation in object order is flagged and the early return stops after that
    /// single change. Material, annotation and other kinds are never chosen, and a scene with none
    /// of the two kinds stays unflagged.
    /// </summary>
    public void CheckLastGroup(ModelScene3D modelScene3D)
    {
        //Checking if a LastAnimation is in the poi
        bool hasLastAnimationInGroup = false;
        foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
        {
            if (scene3D_object.m_animations != null)
            {
                foreach (ModelScene3DAnimation anim in scene3D_object.m_animations)
                {
                    if (anim.m_isLastAnimation)
                    {
                        hasLastAnimationInGroup = true;
                    }
                }
            }
        }
        //If the poi don't have lastAnimation we are adding a LastGroup on the first anim in the list
        if (!hasLastAnimationInGroup)
        {
            foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
            {
                if (scene3D_object.m_animations != null)
                {
                    foreach (ModelScene3DAnimation anim in scene3D_object.m_animations)
                    {
                        if (anim is ModelScene3DRotateAnimation || anim is ModelScene3DBasicAnimation)
                        {
                            anim.m_isLastAnimation = true;
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds editor animation groups from the per-object animations. An existing group list first
    /// has its old translation groups retyped, while a missing one is created empty. Afterwards,
    /// every group with actualAnimationType set gets its gizmo mode fixed, including rotation
    /// groups that FixAxisGizmo already handled. m_Editorobjects must be non-null here.
    /// </summary>
    private void UpdateEditorStepInfo(ModelScene3D modelScene3D)
    {
        if (modelScene3D.m_Editorobjects.m_editorAnimGroup == null)
        {
            modelScene3D.m_Editorobjects.m_editorAnimGroup = new List<ModelScene3DEditorAnimGroup>();
        }
        else
        {
            ConvertAllTranslationAnimsToNewAnimGroup(modelScene3D.m_Editorobjects);
        }

        foreach (ModelScene3DObject scene3D_object in modelScene3D.m_objects)
        {
            if (scene3D_object.m_animations != null)
            {
                foreach (ModelScene3DAnimation anim in scene3D_object.m_animations)
                {
                    ConvertAnimToEditorAnimGroup(anim, modelScene3D.m_Editorobjects, scene3D_object.m_objectName);
                }
            }
        }

        foreach (ModelScene3DEditorAnimGroup group in modelScene3D.m_Editorobjects.m_editorAnimGroup)
        {
            if (group.actualAnimationType.HasValue)
            {
                FixAxisGizmo(group.m_editorsAxe);
            }
        }
    }

    private void ConvertAllTranslationAnimsToNewAnimGroup(ModelScene3DEditorStepInfo stepInfo)
    {
        // A group with no animation type and actualAnimationType set to false is an old
        // translation group. A value of true is treated as rotation in UpdateRotationAnimGroup,
        // and no value is ignored.
        List<ModelScene3DEditorAnimGroup> translationAnimGroups = stepInfo.m_editorAnimGroup.FindAll(g => g._animationType == AnimationType.Null && g.actualAnimationType.HasValue && !g.actualAnimationType.Value);
        if (translationAnimGroups != null)
        {
            foreach (ModelScene3DEditorAnimGroup group in translationAnimGroups)
            {
                group._animationType = AnimationType.Translation;
                // The axis orientation takes the local orientation so the gizmo keeps pointing
                // where the old group pointed.
                group.m_editorsAxe.m_AxisOrientation = group.m_editorsAxe.m_LocalOrientation;
            }
        }
    }

    /// <summary>
    /// Only material color (blink), material visibility (alpha) and rotation animations produce or
    /// update groups. Position animations and all other kinds are ignored here.
    /// </summary>
    private void ConvertAnimToEditorAnimGroup(ModelScene3DAnimation animation, ModelScene3DEditorStepInfo stepInfo, string gameObjectRecursiveName)
    {
        if (animation is ModelScene3DBasicAnimation)
        {
            if (((ModelScene3DBasicAnimation)animation).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.material)
            {
                switch (((ModelScene3DBasicAnimation)animation).m_property)
                {
                    case ModelScene3DBasicAnimation.BasicAnimProperty.color:
                        ConvertBlinkAnimToNewAnimGroup((ModelScene3DBasicAnimation)animation, stepInfo, gameObjectRecursiveName);
                        break;
                    case ModelScene3DBasicAnimation.BasicAnimProperty.visibility:
                        ConvertAlphaAnimToNewAnimGroup((ModelScene3DBasicAnimation)animation, stepInfo, gameObjectRecursiveName);
                        break;
                }
            }
        }
        else if (animation is ModelScene3DRotateAnimation)
        {
            UpdateRotationAnimGroup((ModelScene3DRotateAnimation)animation, stepInfo, gameObjectRecursiveName);
        }
    }

    private void UpdateRotationAnimGroup(ModelScene3DRotateAnimation rotationAnimation, ModelScene3DEditorStepInfo stepInfo, string gameObjectRecursiveName)
    {
        // A rotation updates an existing group only when it is a rotation-flagged group with the
        // same delay and duration, an axis distance equal to the angle, no linked object, and an
        // element with this object's name. No group is created when none matches.
        ModelScene3DEditorAnimGroup animGroup = stepInfo.m_editorAnimGroup.Find(group => group.actualAnimationType.HasValue && group.actualAnimationType.Value
            && group.m_delay == rotationAnimation.m_delay
            && group.m_duration == rotationAnimation.m_duration
            && group.m_editorsAxe.m_distance == rotationAnimation.m_angle
            && group.m_editorsAxe.m_gameObjectLinked == string.Empty
            && group.m_editorsElements.Exists(element => element.m_ElementGOName == gameObjectRecursiveName));

        if (animGroup != null)
        {
            animGroup._animationType = AnimationType.Rotation;
            animGroup.m_editorsAxe.m_distancePivotLocal = rotationAnimation.m_pivotVectorLocal;
            // The linked object becomes the pivot path, which after UpdateOldRotationAnim is
            // "{ROOT_OBJECT}". The group therefore no longer passes the empty-link test above, and
            // a later rotation cannot match it again.
            animGroup.m_editorsAxe.m_gameObjectLinked = rotationAnimation.m_pivotGameObjectNamePath;
            animGroup.m_editorsAxe.m_multiLocalPivot = rotationAnimation.m_multiLocalPivot;
            animGroup.m_editorsAxe.m_AxisOrientation = animGroup.m_editorsAxe.m_LocalOrientation;
            FixAxisGizmo(animGroup.m_editorsAxe);
        }
    }

    private void ConvertBlinkAnimToNewAnimGroup(ModelScene3DBasicAnimation blinkAnimation, ModelScene3DEditorStepInfo stepInfo, string gameObjectRecursiveName)
    {
        // Blinks share a group when the delay and the parsed color are both equal. A second object
        // blinking the same color at the same delay is added as another element of the existing
        // group.
        Color blinkColor = Utils.ParseColor(blinkAnimation.m_value);
        ModelScene3DEditorAnimGroup animGroup = stepInfo.m_editorAnimGroup.Find(g => g.GetAnimationType() == AnimationType.BlinkColor 
            && g.m_delay == blinkAnimation.m_delay && g.m_color == blinkColor);

        if (animGroup != null)
        {
            ModelScene3DEditorElement newElement = new ModelScene3DEditorElement();
            newElement.m_ElementGOName = gameObjectRecursiveName;
            animGroup.m_editorsElements.Add(newElement);
        }
        else
        {
            // The insertion index is computed from the current list before the new group is
            // created.
            int indexToInsert = FindIndexToInsertAnimGroup(stepInfo.m_editorAnimGroup, blinkAnimation.m_delay);
            animGroup = new ModelScene3DEditorAnimGroup();
            animGroup.m_title = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Group") + " " + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ToolTipBlink");
            animGroup.m_editorsElements = new List<ModelScene3DEditorElement>();
                ModelScene3DEditorElement newElement = new ModelScene3DEditorElement();
            newElement.m_ElementGOName = gameObjectRecursiveName;
            animGroup.m_editorsElements.Add(newElement);
            animGroup._animationType = AnimationType.BlinkColor;
            animGroup.m_editorsAxe = new ModelScene3DEditorAxe();
            animGroup.m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.HIDE;
            animGroup.m_delay = blinkAnimation.m_delay;
            // The group's duration receives the loop count, not seconds; 14 loops are stored as
            // 14.
            animGroup.m_duration = blinkAnimation.m_loopCount;
            animGroup.m_color = blinkColor;
            // A fixed speed of 1 is set only on blink groups; alpha groups leave m_speed unset.
            animGroup.m_speed = 1f;
            stepInfo.m_editorAnimGroup.Insert(indexToInsert, animGroup);
        }
    }

    private void ConvertAlphaAnimToNewAnimGroup(ModelScene3DBasicAnimation alphaAnimation, ModelScene3DEditorStepInfo stepInfo, string gameObjectRecursiveName)
    {
        // Alpha groups are keyed by delay and duration only, so visibility animations at the same
        // timing share one group whatever their value.
        ModelScene3DEditorAnimGroup animGroup = stepInfo.m_editorAnimGroup.Find(g => g.GetAnimationType() == AnimationType.Alpha && g.m_delay
            == alphaAnimation.m_delay && g.m_duration == alphaAnimation.m_duration);

        if (animGroup != null)
        {
            ModelScene3DEditorElement newElement = new ModelScene3DEditorElement();
            newElement.m_ElementGOName = gameObjectRecursiveName;
            animGroup.m_editorsElements.Add(newElement);
        }
        else
        {
            animGroup = new ModelScene3DEditorAnimGroup();
            animGroup.m_title = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Group") + " " + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ToolTipAlpha");
            animGroup.m_editorsElements = new List<ModelScene3DEditorElement>();
                ModelScene3DEditorElement newElement = new ModelScene3DEditorElement();
            newElement.m_ElementGOName = gameObjectRecursiveName;
            animGroup.m_editorsElements.Add(newElement);
            animGroup._animationType = AnimationType.Alpha;
            animGroup.m_editorsAxe = new ModelScene3DEditorAxe();
            animGroup.m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.HIDE;
            animGroup.m_delay = alphaAnimation.m_delay;
            animGroup.m_duration = alphaAnimation.m_duration;
            // RGB is -1 and only alpha carries the visibility. float.Parse reads the "0" or "1"
            // string written by GenerateAlphaAnimation and throws on text it cannot parse.
            animGroup.m_color = new Color(-1, -1, -1, float.Parse(alphaAnimation.m_value));
            stepInfo.m_editorAnimGroup.Insert(FindIndexToInsertAnimGroup(stepInfo.m_editorAnimGroup, alphaAnimation.m_delay), animGroup);
        }
    }

    /// <summary>
    /// Returns 0 for a null or empty list, and 0 when no group has a smaller delay (FindLastIndex
    /// gives -1). Otherwise it returns the index of the last group whose delay is strictly smaller
    /// than the given delay.
    /// </summary>
    private int FindIndexToInsertAnimGroup(List<ModelScene3DEditorAnimGroup> groups, float delay)
    {
        int indexToInsert = 0;
        if (groups != null && groups.Count > 0)
        {
            indexToInsert = groups.FindLastIndex(group => group.m_delay < delay);
            indexToInsert = indexToInsert == -1 ? 0 : indexToInsert;
        }
        return indexToInsert;
    }

    /// <summary>
    /// Fix so we will get the same position at the start or at the end of an animation.
    /// </summary>
    /// <param name="axeInfo"></param>
    private void FixAxisGizmo(ModelScene3DEditorAxe axeInfo)
    {
        // Only hidden or unset modes are changed, and explicit modes are kept. An orientation
        // along exactly one axis picks that global axis, so (0, 1, 0) gives YGLOBAL. Anything
        // else, including (1, 1, 0) and (0, 0, 0), gives LOCALAXE.
        if (axeInfo.m_transMode == ModelScene3DEditorAxe.TranslationMode.HIDE || axeInfo.m_transMode == ModelScene3DEditorAxe.TranslationMode.NULL)
        {
            if (axeInfo.m_LocalOrientation.x != 0 && axeInfo.m_LocalOrientation.y == 0 && axeInfo.m_LocalOrientation.z == 0)
            {
                axeInfo.m_transMode = ModelScene3DEditorAxe.TranslationMode.XGLOBAL;
            }
            else if (axeInfo.m_LocalOrientation.x == 0 && axeInfo.m_LocalOrientation.y != 0 && axeInfo.m_LocalOrientation.z == 0)
            {
                axeInfo.m_transMode = ModelScene3DEditorAxe.TranslationMode.YGLOBAL;
            }
            else  if (axeInfo.m_LocalOrientation.x == 0 && axeInfo.m_LocalOrientation.y == 0 && axeInfo.m_LocalOrientation.z != 0)
            {
                axeInfo.m_transMode = ModelScene3DEditorAxe.TranslationMode.ZGLOBAL;
            }
            else
            {
                axeInfo.m_transMode = ModelScene3DEditorAxe.TranslationMode.LOCALAXE;
            }
        }
    }

    /// <summary>
    /// Remove Assembly name for all objects in the poi.
    /// </summary>
    /// <param name="poi"></param>
    private void RemoveAssemblyNameOnPoi(ModelScenePOI poi, int indexAssembly = 0)
    {
        List<int> newNameHash = new List<int>();

        foreach (ModelScene3DObject scene3DObject in poi.m_scene3DModel.m_objects)
        {
            scene3DObject.m_objectName = Utils.ReplaceBeforeFirstOccurence(scene3DObject.m_objectName, "/", indexAssembly.ToString());
            newNameHash.Add(Animator.StringToHash(scene3DObject.m_objectName));
        }

        foreach (TransformSetter setter in poi.m_scene3DModel.m_transformSetters)
        {
            // Global transform setters are skipped, so their hash is left as it was.
            if (!(setter is GlobalTransformSetter))
            {
                int index = poi.m_scene3DModel.m_objects.FindIndex(sceneObj => sceneObj.m_hashName == setter._hashNameObject);
                if (index > -1)
                {
                    setter._hashNameObject = newNameHash[index];
                }
            }
        }

        // m_animations is iterated without a null check. Animations whose old hash matches no
        // object keep their hash unchanged.
        foreach (ModelScene3DAnimation animation in poi.m_scene3DModel.m_animations)
        {
            int index = poi.m_scene3DModel.m_objects.FindIndex(sceneObj => sceneObj.m_hashName == animation.m_hashNameObject);
            if (index > -1)
            {
                animation.m_hashNameObject = newNameHash[index];
            }

            // Rotation pivot paths are renamed the same way, so they stay aligned with the renamed
            // objects.
            if (animation is ModelScene3DRotateAnimation)
            {
                ((ModelScene3DRotateAnimation)animation).m_pivotGameObjectNamePath = Utils.ReplaceBeforeFirstOccurence(((ModelScene3DRotateAnimation)animation).m_pivotGameObjectNamePath, "/", indexAssembly.ToString());
            }
        }

        foreach (ModelScene3DObject scene3DObject in poi.m_scene3DModel.m_objects)
        {
            scene3DObject.SetHashName();
        }

        // Editor elements and linked axis objects exist only for editor use and are renamed only
        // in editor mode. An empty linked name is left empty.
        if (AbstractControler.IsEditorMode && poi.m_scene3DModel.m_Editorobjects != null && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null)
        {
            foreach (ModelScene3DEditorAnimGroup item in poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup)
            {
                if (item.m_editorsElements != null)
                {
                    foreach (ModelScene3DEditorElement element in item.m_editorsElements)
                    {
                        element.m_ElementGOName = Utils.ReplaceBeforeFirstOccurence(element.m_ElementGOName, "/", indexAssembly.ToString());
                    }
                }

                if (item.m_editorsAxe != null && (item.m_editorsAxe.m_gameObjectLinked != string.Empty))
                {
                    item.m_editorsAxe.m_gameObjectLinked = Utils.ReplaceBeforeFirstOccurence(item.m_editorsAxe.m_gameObjectLinked, "/", indexAssembly.ToString());
                }
            }
        }
        
    }

    private void CleanSceneCamera(ModelSceneCamera camera)
    {
        // Clears the camera's settings except its positions; the work is done by ModelSceneCamera.
        camera.EmptyCameraParametersButPositions();
    }

    /// <summary>
    /// Objects named with an "_inst" suffix are resolved against their base name. If another object
    /// already has the stripped name and Compare3DObject reports a match, the "_inst" object is
    /// deleted as a duplicate; otherwise it takes the stripped name. The candidates come from a
    /// separate FindAll list, so removing from m_objects during the reverse loop is allowed.
    /// </summary>
    private void FindAndReplaceInstInAllObjectsAndAnim(ModelScene3D modelScene3D)
    {
        if (modelScene3D.m_objects != null)
        {
            List<ModelScene3DObject> objectstoCheckNames = modelScene3D.m_objects.FindAll(o => o.m_objectName.Contains("_inst"));
            if (objectstoCheckNames.Count > 0)
            {
                for (int o = objectstoCheckNames.Count - 1; o >= 0; o--)
                {
                    string newName = FindAndReplaceInstInName(objectstoCheckNames[o].m_objectName);
                    // Every other object with the stripped name is checked, and a single match is
                    // enough to delete.
                    List<ModelScene3DObject> matchingObject = modelScene3D.m_objects.FindAll(e => e != objectstoCheckNames[o] && e.m_objectName == newName);
                    bool deleteObject = false;
                    foreach (ModelScene3DObject objMatch in matchingObject)
                    {
                        if (objMatch.Compare3DObject(objectstoCheckNames[o]))
                        {
                            deleteObject = true;
                        }
                    }

                    if (deleteObject)
                    {
                        modelScene3D.m_objects.Remove(objectstoCheckNames[o]);
                    }
                    else
                    {
                        objectstoCheckNames[o].m_objectName = newName;
                    }
                }
            }
        }

        // Editor elements follow the same rule without any object comparison. An element is
        // dropped when another element in the same group already has the stripped name; otherwise
        // it is renamed.
        if (AbstractControler.IsEditorMode && modelScene3D.m_Editorobjects != null && modelScene3D.m_Editorobjects.m_editorAnimGroup != null)
        {
            foreach (ModelScene3DEditorAnimGroup item in modelScene3D.m_Editorobjects.m_editorAnimGroup)
            {
                if (item.m_editorsElements != null)
                {
                    List<ModelScene3DEditorElement> elementToChange = item.m_editorsElements.FindAll(e => e.m_ElementGOName.Contains("_inst"));
                    if (elementToChange.Count > 0)
                    {
                        for (int o = elementToChange.Count - 1; o >= 0; o--)
                        {
                            string newName = FindAndReplaceInstInName(elementToChange[o].m_ElementGOName);
                            if (item.m_editorsElements.Exists(e => e != elementToChange[o] && e.m_ElementGOName == newName))
                            {
                                item.m_editorsElements.Remove(elementToChange[o]);
                            }
                            else
                            {
                                elementToChange[o].m_ElementGOName = newName;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Strips "_inst" and everything after it only when the text after the first "_inst" parses as
    /// an int. "Arm_inst3" becomes "Arm". "Arm_instA" is unchanged, and so is "Arm_inst", because
    /// an empty tail does not parse.
    /// </summary>
    private string FindAndReplaceInstInName(string objectName)
    {
        if (objectName.Contains("_inst") && int.TryParse(objectName.Remove(0, objectName.IndexOf("_inst") + 5), out _))
        {
            objectName = objectName.Remove(objectName.IndexOf("_inst"), objectName.Length - objectName.IndexOf("_inst"));
        }

        return objectName;
    }

    /// <summary>
    /// Returns true when the default state has no material animations or when every referenced
    /// texture exists. It returns false at the first missing texture. The CSV is loaded lazily,
    /// once per call, and only when a material animation is present.
    /// </summary>
    private bool AreTexturesAlreadyDownload(ModelScene modelScene)
    {
        Dictionary<string, string> textureNamePath = null;
        foreach (ModelScene3DAnimation anim in modelScene.m_defaultStateModel.m_scene3DModel.m_animations ?? Enumerable.Empty<ModelScene3DAnimation>())
        {
            if (anim is ModelScene3DMaterialAnimation)
            {
                if (textureNamePath == null)
                {
                    textureNamePath = LoadAndParseCsv();
                }
                if (!CheckTexturePath(((ModelScene3DMaterialAnimation)anim).m_material, textureNamePath))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Each of the six texture slots fails only when its name is non-empty and no file exists at
    /// the streaming-assets MaterialTextures folder plus the family-prefixed name. Empty slots
    /// always pass.
    /// </summary>
    private bool CheckTexturePath(ModelEditorMaterial mat, Dictionary<string, string> textureNamePath)
    {
        string pathTexture = $"{Utils.GetStreamingAssetPathForCurrentPlatform()}/Textures/MaterialTextures/";
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_albedoTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_albedoTextureName))
        {
            return false;
        }
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_EmissionTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_EmissionTextureName))
        {
            return false;
        }
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_HeightTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_HeightTextureName))
        {
            return false;
        }
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_metallicTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_metallicTextureName))
        {
            return false;
        }
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_OcclusionTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_OcclusionTextureName))
        {
            return false;
        }
        if (!File.Exists(pathTexture + GetFamilyMaterialFromCSV(mat.m_NormalTextureName, textureNamePath)) && !string.IsNullOrEmpty(mat.m_NormalTextureName))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts the material animations in the default state and returns that count whether or not
    /// anything was rewritten. With updateTexturePath, each material's texture names and tiling are
    /// rewritten, and the CSV is loaded on the first material only.
    /// </summary>
    public static int UpDateOldMaterialAnimation(ModelScene modelScene, bool updateTexturePath = false)
    {
        int numberMatAnimModify = 0;
        Dictionary<string, string> textureNamePath = null;
        foreach (ModelScene3DAnimation anim in modelScene.m_defaultStateModel.m_scene3DModel.m_animations ?? Enumerable.Empty<ModelScene3DAnimation>())
        {
            if (anim is ModelScene3DMaterialAnimation)
            {
                if (updateTexturePath)
                {
                    if (textureNamePath == null)
                    {
                        textureNamePath = LoadAndParseCsv();
                    }
                    SetNewMaterialTexturesPath(((ModelScene3DMaterialAnimation)anim).m_material, textureNamePath);
                }
                numberMatAnimModify++;
            }
        }

        return numberMatAnimModify;
    }

    /// <summary>
    /// Each line is split on ';', and lines with a single field, such as an empty trailing line,
    /// are skipped. The key is the first field up to its first '.', lowercased. The value is the
    /// last '/' segment of the third field with '\r' removed. For example, "Brick.jpg;a;Pack/Stone"
    /// maps "brick" to "Stone". A line with exactly two fields throws IndexOutOfRangeException, and
    /// a repeated key throws ArgumentException from Dictionary.Add.
    /// </summary>
    public static Dictionary<string, string> LoadAndParseCsv()
    {
        List<string> lines = Resources.Load<TextAsset>(@"Materials/M3pOldTexturesPath").text.Split('\n').ToList<string>();
        Dictionary<string, string> textureNamePath = new Dictionary<string, string>();

        foreach (string line in lines)
        {
            string[] splitLine = line.Split(';');
            if (splitLine.Length > 1)
            {
                textureNamePath.Add(splitLine[0].Split('.').First().ToLower(), splitLine[2].Split('/').Last().Replace("\r", ""));
            }
        }

        return textureNamePath;
    }

    /// <summary>
    /// Not idempotent. Each call multiplies tiling again, while texture names already containing
    /// '/' are left alone. A material must therefore pass through here only once, which the
    /// below-1.4 version gate in ConvertCoroutine ensures for saved scenes.
    /// </summary>
    public static void SetNewMaterialTexturesPath(ModelEditorMaterial mat, Dictionary<string, string> textureNamePath)
    {
        // Both tiling components are scaled by the same constant factor.
        mat.m_tiling = new Vector2(1999.9999f * mat.m_tiling.x, 1999.9999f * mat.m_tiling.y);

        mat.m_albedoTextureName = GetFamilyMaterialFromCSV(mat.m_albedoTextureName,textureNamePath);
        mat.m_EmissionTextureName = GetFamilyMaterialFromCSV(mat.m_EmissionTextureName, textureNamePath);
        mat.m_HeightTextureName = GetFamilyMaterialFromCSV(mat.m_HeightTextureName, textureNamePath);
        mat.m_metallicTextureName = GetFamilyMaterialFromCSV(mat.m_metallicTextureName, textureNamePath);
        mat.m_OcclusionTextureName = GetFamilyMaterialFromCSV(mat.m_OcclusionTextureName, textureNamePath);
        mat.m_NormalTextureName = GetFamilyMaterialFromCSV(mat.m_NormalTextureName, textureNamePath);
    }

    /// <summary>
    /// Maps a texture name to "family/name". A name already containing '/' is returned as is, which
    /// keeps repeated mapping of names stable. A null or empty name becomes "" and is looked up as
    /// the empty key. The lookup key is the whole name lowercased, so "Brick" with the entry
    /// brick→Stone gives "Stone/Brick". Unknown names are returned unchanged.
    /// </summary>
    public static string GetFamilyMaterialFromCSV(string textureName, Dictionary<string, string> textureNamePath)
    {
        string textureFamily = "";
        if (!string.IsNullOrEmpty(textureName))
        {
            if (textureName.Contains('/')) { return textureName; }
        }
        else
        {
            textureName = "";
        }

        textureFamily = textureName;
        if (textureNamePath.TryGetValue(textureName.ToLower(), out string family))
        {
            textureFamily = family + "/" + textureName;
        }
        return textureFamily;
    }

    /// <summary>
    /// Wraps the static download coroutine in an instance method so it can be started on
    /// ResourcesManager and awaited by ConvertCoroutine.
    /// </summary>
    private IEnumerator DownloadTexturesAndSkyboxCoroutine(ModelScene modelScene)
    {
        yield return LocalProjectsManager.DownloadPackagesTexturesAndSkyboxCoroutine(modelScene);
    }
    
    /// <summary>
    /// Runs only when the POI has animations, editor groups, and at least one annotation animation.
    /// Each annotation animation is matched to an annotation group by message text and delay. A
    /// request is sent for each match, with one frame between requests.
    /// </summary>
    private IEnumerator UpdateAllPoiAnnotationsCoroutine(ModelScenePOI poi)
    {
        if (poi.m_scene3DModel.m_animations != null && poi.m_scene3DModel.m_animations.Count > 0 &&
            poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count > 0 &&
            poi.m_scene3DModel.m_animations.Exists(anim => anim is ModelScene3DAnnotationAnimation)
            )
        {
            foreach (ModelScene3DAnimation anim in poi.m_scene3DModel.m_animations)
            {
                if(anim is ModelScene3DAnnotationAnimation)
                {
                    ModelScene3DEditorAnimGroup group = poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Find(gr => gr.GetAnimationType() == AnimationType.Annotation && gr.m_infos.m_message == ((ModelScene3DAnnotationAnimation)anim).m_message && gr.m_delay == anim.m_delay);
                    if(group != null)
                    {
                        _waitAnnotationUpdateNb++;
                        LocalizedAnnotation((ModelScene3DAnnotationAnimation)anim, group, poi.m_scene3DModel, poi.m_id);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }
        // The loop ends only when every callback has decremented the shared counter. A request
        // whose callback never runs keeps this coroutine, and with it ConvertCoroutine, waiting.
        while (_waitAnnotationUpdateNb > 0)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Creates the annotation on the backend for the project and the POI id passed as indexPoi. On
    /// success, the message in both the animation and the group is replaced by the returned id, so
    /// the pair still matches afterwards, and a copy is added to the scene's annotation list. An
    /// undeserializable response is logged and leaves the message unchanged.
    /// </summary>
    private void LocalizedAnnotation(ModelScene3DAnnotationAnimation annotation, ModelScene3DEditorAnimGroup group, ModelScene3D scene3d, string indexPoi)
    {
        ResourcesManager.backendCommunicator.CreateAnnotation(GlobalModelManager.Instance.ProjectId, indexPoi, annotation.m_message, (string res) =>
        {
            ModelBackEndAnnotation mbea = ModelBackEndAnnotation.Deserialize(res); ;
            if (mbea != null)
            {
                annotation.m_message = mbea.id.ToString();
                group.m_infos.m_message = mbea.id.ToString();
                scene3d._annotations.Add(new ModelBackEndAnnotation(mbea));
            }
            else
            {
                Debug.LogError("Annotation received bad deserialize " + res);
            }
            // The counter is decremented on both paths, so a failed deserialization does not stall
            // UpdateAllPoiAnnotationsCoroutine.
            _waitAnnotationUpdateNb--;
        });
    }
}
