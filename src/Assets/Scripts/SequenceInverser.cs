/*
 * Builds a reversed copy of the editor's current sequence and saves it. InverseSequence starts a
 * chain of callbacks: the backend duplicates the sequence, the duplicate's step XML is parsed into
 * a ModelScene, and a coroutine then edits that copy while reading the live editor scene
 * (ModelEditor.Instance.Scene) for earlier alpha, cross-section and object state. The coroutine
 * rewrites each step's editor groups to run backwards, regenerates their animations, fills camera
 * gaps, reverses the step sort ids and sends the result to the backend. EndInverse then reports
 * either the new sequence id or an error. The duplicate fields and _animationEditor carry state
 * between these callbacks and are released at the end of a run.
 */
using System.Collections;
using System.Collections.Generic; 
using System.Linq;
using UnityEngine;
 
public class SequenceInverser {
    /// <summary>
    /// Id of the duplicated sequence. It stays -1 until a duplicate with at least one step is
    /// loaded, and it is the value passed to the end callback.
    /// </summary>
    private int _inverseSequenceId = -1;
	/// <summary>
	/// Backend record and parsed scene of the duplicate. The callbacks set them, the coroutine
	/// edits them, and both are nulled once the update request is sent.
	/// </summary>
	private ModelBackEndSequence _duplicateBackEndScene;
	private ModelScene _duplicateModelScene;
    /// <summary>
    /// Optional callback, invoked only on success, with the new sequence id.
    /// </summary>
    private Callback<int> _endAction;
    /// <summary>
    /// Created fresh at the start of each run and dropped in EndInverse. It rebuilds cross-section
    /// and group animations from editor groups.
    /// </summary>
    private AnimationEditorManager<ModelScene3DEditorStepInfo> _animationEditor = null;

    /// <summary>
    /// Only starts the asynchronous duplication, so the call returns before any inversion is done;
    /// the work continues in ReceiveDuplicateModelBackEnd.
    /// </summary>
    public void InverseSequence(Callback<int> endAction = null) {
        _animationEditor = new AnimationEditorManager<ModelScene3DEditorStepInfo>();
        ViewEditor.Instance.ShowLoadingScreen("INTERNALM3PSYSAZA_MessageInverseSequenceInProgress");
        _endAction = endAction;
        GlobalModelManager.Instance.DuplicateCurrentSequence(ReceiveDuplicateModelBackEnd, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Inverse"));
    }

    private void ReceiveDuplicateModelBackEnd(ModelBackEndSequence duplicatedSequence) {
			_duplicateBackEndScene = duplicatedSequence;
			// A null duplicate means duplication failed, so the run ends with the error message.
			// Otherwise the duplicate's step XML is requested by its id.
			if (_duplicateBackEndScene != null) {
				GlobalModelManager.Instance.GetXMLStepsListForSequenceId(_duplicateBackEndScene.id.ToString(), LoadDuplicateModelScene);
			} else {
				EndInverse(false);
			}        
	}
    
    private void LoadDuplicateModelScene(string scene) {
        // Each parsed POI is synced with the backend step whose id equals poi.m_id. POIs without a
        // matching step are left as parsed.
        _duplicateModelScene = ModelScene.ManualLoadFromText(scene);
			if (_duplicateModelScene != null && _duplicateModelScene.m_poisModel != null) {
				ModelBackEndStep backEndStep = null;
				foreach (ModelScenePOI poi in _duplicateModelScene.m_poisModel) {
	                backEndStep = _duplicateBackEndScene.GetBackEndStepWithId(poi.m_id);
	                if (backEndStep != null) {
	                    poi.UpdatePoiWithBackEndStep(backEndStep);
	                }
				}
			}
			// The coroutine indexes the last POI, so an unparsable scene or one with no POIs ends
			// the run as a failure instead.
			if (_duplicateModelScene != null && _duplicateModelScene.m_poisModel != null &&  _duplicateModelScene.m_poisModel.Count > 0) {
				_inverseSequenceId = _duplicateBackEndScene.id;
				// The class has no base type, so the coroutine is hosted on ResourcesManager.
				ResourcesManager.Instance.StartCoroutine(InverseSequenceCoroutine());
			} else {
				Debug.LogError("Duplicate Model Scene is null or doesn't have pois");
				EndInverse(false);
			}
    }

    IEnumerator InverseSequenceCoroutine() {
        // The live editor is driven to the end of its last step, so the transforms and alphas read
        // by SetAllTransformerSetter are the sequence's final state.
        ModelEditor.Instance.ChangeToLastPOI();
        // Waits one frame at a time until the editor reports the last POI as current. The loop has
        // no other exit.
        while (ModelEditor.Instance.GetCurrentPOIindex() < ModelEditor.Instance.GetPOICount() - 1){ 
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        // Each frame wait lets the editor apply the previous change before the next step;
        // transforms are read only after the forced finish.
        ModelEditor.Instance.StopAnimation();
        yield return new WaitForEndOfFrame();
        ModelEditor.Instance.ForcePlayCurrentAnimationToEnd();
        yield return new WaitForEndOfFrame();
        // Setters go on the duplicate's last POI, which receives sort id 1 below and so comes
        // first in the inverted order.
        SetAllTransformerSetter(_duplicateModelScene.m_poisModel[_duplicateModelScene.m_poisModel.Count - 1].m_scene3DModel);
        List<ModelScenePOI> pois = _duplicateModelScene.m_poisModel;
		
		// Runs before InverseGroupsInStep, so the locked zero-duration cross-section copies it
		// adds are inverted with the rest. Their lock also keeps InverseCrossSectionGroup from
		// repositioning them.
		InsertCrossSectionGroupToInverseCrossSection(pois);
        for (int i = 0; i < pois.Count; ++i) {
            pois[i].m_scene3DModel.m_versionNumber = OldAnimationSystemConverter.m_currentVersionNumber;
            InverseGroupsInStep(pois[i], i);
        }
        // Order matters here. SpecialCasePass relies on delays that are already inverted, and
        // GenerateAnimations needs the final group lists.
        SpecialCasePass(pois);
        GenerateAnimations(pois);
        InverseCameras(pois);
        for (int i = 0; i < pois.Count; ++i) {
            // Reverses the step order. With 4 POIs, index 0 gets sort id 4 and index 3 gets sort
            // id 1.
            pois[i]._sortId = pois.Count - i;
        }
        // Backend steps are refreshed from the edited POIs before the sequence is sent.
        _duplicateBackEndScene.UpdateAllBackEndStepsWithPois(_duplicateModelScene);
        GlobalModelManager.Instance.UpdateSequence(GlobalModelManager.Instance.ProjectId, _duplicateBackEndScene, ReceivedUpdatedInverseSequence);
        _duplicateBackEndScene = null;
        _duplicateModelScene = null;
    }

    /// <summary>
    /// The returned sequence is not used. Success is reported only after ForceCleanUpdateAll calls
    /// back.
    /// </summary>
    private void ReceivedUpdatedInverseSequence(ModelBackEndSequence inverse) {
            GlobalModelManager.Instance.ForceCleanUpdateAll(EndInverseSuccessfull);
    }

    private void EndInverseSuccessfull() {
        EndInverse();
    }

    /// <summary>
    /// On failure a generic error message is shown and _endAction is never called. Both paths drop
    /// the animation editor.
    /// </summary>
    private void EndInverse(bool success = true) {
        Debug.Log("End Inverse sequence");
        if (success) {
            if (_endAction != null) {
                _endAction(_inverseSequenceId);
            }
        } else {
            ViewEditor.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_ErrorMessage", null);
        }
        _animationEditor = null;
    }

    /// <summary>
    /// Replaces any existing setters on scene3D. One hashList is shared by every POI of the live
    /// scene, so each animated object gets a single setter. Its values come from the live
    /// GameObject, which the coroutine has already moved to the final state.
    /// </summary>
    private void SetAllTransformerSetter(ModelScene3D scene3D)
    {
        scene3D.m_transformSetters = new List<TransformSetter>();
        List<int> hashList = new List<int>();
        foreach (ModelScenePOI poi in ModelEditor.Instance.Scene.m_poisModel) {
            CreateSettersFromPoi(poi.m_scene3DModel, hashList, scene3D);
        }
        CreateSetterForCrossSectionAnimation(scene3D);
    }

    /// <summary>
    /// Handles each object hash animated in currentScene3d that is not yet in hashList. The object
    /// is copied into the target scene's m_objects only when no object with that hash is there, so
    /// each setter has a matching object.
    /// </summary>
    private void CreateSettersFromPoi(ModelScene3D currentScene3d, List<int> hashList, ModelScene3D firstDuplicatePoiScene3D) {
        List<TransformSetter> settersForStep = new List<TransformSetter>();
         foreach (ModelScene3DAnimation animation in currentScene3d.m_animations) {
            foreach (int hash in animation.GetHashNameObjectsAnimation()) {
                if (!hashList.Contains(hash)) {
                    ModelScene3DObject objectModelScene = currentScene3d.GetModelScene3DObjectFromHash(hash);
                    if (objectModelScene != null && objectModelScene.GetGameObject() != null) {
                        settersForStep.AddRange(CreateSetterFromObject(hash, objectModelScene.GetGameObject(), hashList, firstDuplicatePoiScene3D));
                        if (!firstDuplicatePoiScene3D.m_objects.Exists(objec => objec.m_hashName == hash)) {
                            firstDuplicatePoiScene3D.m_objects.Add(new ModelScene3DObject(objectModelScene));
                        }
                    }
                    // The hash is recorded even when the object or its GameObject is missing, so
                    // later POIs do not retry it.
                    hashList.Add(hash);
                }
            }
        }
        firstDuplicatePoiScene3D.m_transformSetters.AddRange(settersForStep);
    }

    /// <summary>
    /// Setters are returned for the object itself and, when needed, for its children. alpha stays
    /// -1 when no renderer qualifies, and renderers tagged Edge or AnimationObject are left out of
    /// the sample. For child alphas 1, 1 and 0.4, the values differ, so alpha is the result of
    /// Utils.FindMostCommonOccurenceInList and each differing child gets its own setter.
    /// </summary>
    private List<TransformSetter> CreateSetterFromObject(int hashName, GameObject objec, List<int> hashList, ModelScene3D firstDuplicatePoiScene3D) {
        float alpha = -1f;
        List<TransformSetter> settersForObject = new List<TransformSetter>();
        List<float> alphaChildren = new List<float>();
        Renderer[] rendererChildren = objec.GetComponentsInChildren<Renderer>();
        if (rendererChildren != null && rendererChildren.Length > 0) {
            foreach (Renderer rend in rendererChildren) {
                if (rend.material != null && !rend.gameObject.CompareTag("Edge") && !rend.gameObject.CompareTag("AnimationObject")) {
                    alphaChildren.Add(rend.material.color.a);
                }
            }
        }
        if (alphaChildren.Count > 0) {
            if (alphaChildren.Any(o => o != alphaChildren[0])) {
                alpha = Utils.FindMostCommonOccurenceInList<float>(alphaChildren);
                settersForObject.AddRange(CreateSettersFromTransparentObjectChild(rendererChildren, hashList, alpha, firstDuplicatePoiScene3D));
            }  
            else {
                alpha = alphaChildren[0];
            }
        }
        // The object's own setter is added after any child setters and holds its local position,
        // rotation and the chosen alpha.
        settersForObject.Add(new TransformSetter(hashName, objec.transform.localPosition, objec.transform.localRotation, alpha));
        return settersForObject;
    }

    /// <summary>
    /// Each renderer whose material alpha differs from alphaToCompareTo gets a setter keyed by the
    /// hash of its recursive name path. Sharing the caller's hashList means no child is set twice,
    /// and the child's GameObject is added to the target scene if absent.
    /// </summary>
    private List<TransformSetter> CreateSettersFromTransparentObjectChild(Renderer[] rendererChildren, List<int> hashList, float alphaToCompareTo, ModelScene3D firstDuplicatePoiScene3D) {
        List<TransformSetter> settersForObjectChild = new List<TransformSetter>();
        foreach (Renderer rend in rendererChildren) {
            if (rend.material != null && rend.material.color.a != alphaToCompareTo) {
                int hashName = Animator.StringToHash(Utils.GetRecursiveNamePath(rend.gameObject));
                if (!hashList.Contains(hashName)) {
                    settersForObjectChild.Add(new TransformSetter(hashName, rend.transform.localPosition, rend.transform.localRotation, rend.material.color.a));
                    hashList.Add(hashName);
                    if (!firstDuplicatePoiScene3D.m_objects.Exists(objec => objec.m_hashName == hashName)) {
                        firstDuplicatePoiScene3D.m_objects.Add(new ModelScene3DObject(rend.gameObject));
                    }
                }
            }
        }
        return settersForObjectChild;
    }

    private void CreateSetterForCrossSectionAnimation(ModelScene3D currentScene3d) {
        ModelScene3DCrossSectionAnimation anim = null;
        // Searches the live scene backwards from its current POI, which the coroutine set to the
        // last one. The search stops at the first POI with animations that yields a cross-section
        // animation.
        for (int i = ModelEditor.Instance.Scene.GetCurrentPOIindex(); i >= 0 && anim == null; --i) {
            if (ModelEditor.Instance.Scene.HasAnimationsInPOIIndex(i)) {
                anim = ModelEditor.Instance.Scene.m_poisModel[i].m_scene3DModel.FindPreviousCrossSectionAnimationForAnimation(null, false);
            }
        }
        if (anim != null) {
            // The global setter reproduces that animation's axis and final cut position. When none
            // is found, no setter is added.
            currentScene3d.m_transformSetters.Add(new GlobalTransformSetter(anim.m_forwardAxis, anim.m_finalPosition));
        }
    }

    private void InverseGroupsInStep(ModelScenePOI poi, int index) {
        // Rewrites one step's groups in place: alpha groups are split by starting alpha, exploded
        // groups are pinned, cross-section groups are repositioned, and then every group is
        // inverted against the step's total duration. Steps without editor groups are untouched.
        if (poi.m_scene3DModel != null && poi.m_scene3DModel.m_Editorobjects != null  && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count > 0) {
            // --- alpha with non Null delay or duration first
			 for (int i = 0; i < poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count; ++i) {
                if (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].GetAnimationType() == AnimationType.Alpha && (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_delay != 0f || poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_duration != 0f)) {
                    List<ModelScene3DEditorAnimGroup> newGroups = InverseGroupTransparency(poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i], index);
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.RemoveAt(i);
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.InsertRange(i, newGroups);
                    i += newGroups.Count - 1;
                }
            }
            // --- alpha with Null delay and duration second
            for (int i = 0; i < poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count; ++i) {
                // Alpha groups with zero delay and zero duration are split only after all timed
                // alpha groups.
                if (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].GetAnimationType() == AnimationType.Alpha && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_delay == 0f && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_duration == 0f) {
                    List<ModelScene3DEditorAnimGroup> newGroups = InverseGroupTransparency(poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i], index);
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.RemoveAt(i);
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.InsertRange(i, newGroups);
                    i += newGroups.Count - 1;
                }
            }
            // Measured after splitting and before any group is inverted, so every Inverse call
            // below uses the same span.
            float totalDuration = poi.m_scene3DModel.m_Editorobjects.GetTotalDuration();

            // lock the exploded view groups on their own index
            for (int i = 0; i < poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count; i++) {
                // The pinned index is the group's position after alpha splitting.
                // GenerateAnimations reuses exploded animations whose m_groupLinkedIndex equals
                // that position.
                if (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].GetAnimationType() == AnimationType.Exploded) {
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_isLocked = true;
                    poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_lockedIndexGroup = i;
                }
            }

            // specific Pass for crossSection with Exploded view linked      
            foreach (ModelScene3DEditorAnimGroup group in poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup) {
                // Only unlocked groups are repositioned. The locked ones are the copies added by
                // InsertCrossSectionGroupToInverseCrossSection.
                if (group.GetAnimationType() == AnimationType.CrossSection && !group.m_isLocked) {
                    InverseCrossSectionGroup(group, index);
                }
            }
            foreach (ModelScene3DEditorAnimGroup group in poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup) {
                // Those copies are unlocked afterwards, so GenerateAnimations builds them through
                // the animation editor instead of skipping them.
                if (group.GetAnimationType() == AnimationType.CrossSection && group.m_isLocked) {
                    group.m_isLocked = false;
                }
            }
            // inverse the groups
            foreach (ModelScene3DEditorAnimGroup group in poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup) {
                group.Inverse(totalDuration);
            }
        }
    }

    private void SpecialCasePass(List<ModelScenePOI> pois) {
        // Starts at index 1. In POI i, a group with zero duration whose delay equals the step's
        // total duration fires at the step's end. Apart from cross-section, annotation and ruler
        // groups, such groups move as copies to the start of POI i-1 with delay 0. Because sort
        // ids are reversed afterwards, POI i-1 plays right after POI i.
        for (int i = 1; i < pois.Count; ++i) {
            if (pois[i].m_scene3DModel.m_Editorobjects != null && pois[i].m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null && pois[i].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count > 0) {
                float duration = pois[i].m_scene3DModel.m_Editorobjects.GetTotalDuration();
                List<ModelScene3DEditorAnimGroup>  allGroupsToBeInserted = pois[i].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.FindAll(group => group.m_duration == 0f && group.m_delay == duration && group.GetAnimationType() != AnimationType.CrossSection && group.GetAnimationType() != AnimationType.Annotation &&group.GetAnimationType() != AnimationType.Ruler );
                if (allGroupsToBeInserted.Count > 0) {
                    foreach (ModelScene3DEditorAnimGroup group in allGroupsToBeInserted) {
                        // Each copy is inserted at index 0, so the moved groups end up in the
                        // reverse of the order they were found.
                        pois[i - 1].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Insert(0, new ModelScene3DEditorAnimGroup(group));
                        pois[i - 1].m_scene3DModel.m_Editorobjects.m_editorAnimGroup[0].m_delay = 0f;
                    }
                    // The originals are removed by reference only after all copies exist.
                    pois[i].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.RemoveAll(group => allGroupsToBeInserted.Contains(group));
                }     
            }
        }
    }
    /// <summary>
    /// Rebuilds each step's animation list from its groups in list order. Locked exploded groups
    /// reuse the step's existing exploded-view animations linked to the same index, inverted
    /// against the step's total duration. Locked groups of other types add nothing. Every unlocked
    /// group goes through CreateAnimationForAGroup, which takes the growing list and returns it.
    /// </summary>
    private void GenerateAnimations(List<ModelScenePOI> pois) {
        
        foreach (ModelScenePOI poi in pois) {
            if (poi.m_scene3DModel != null && poi.m_scene3DModel.m_Editorobjects != null && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null && poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count > 0) {
                List<ModelScene3DAnimation> animations = new List<ModelScene3DAnimation>();
                int lastGroupNbInDuration = poi.m_scene3DModel.m_Editorobjects.GetLastGroupNbInDuration();
                 for (int i = 0; i < poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count; i++) {
                    if (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].m_isLocked) {
                        if (poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i].GetAnimationType() == AnimationType.Exploded) {
                            List<ModelScene3DAnimation> explodedViewAnimation = poi.m_scene3DModel.m_animations.FindAll(animation => animation is ModelScene3DExplodedViewAnimation && ((ModelScene3DExplodedViewAnimation)animation).m_groupLinkedIndex == i);
                            if (explodedViewAnimation != null && explodedViewAnimation.Count > 0) {
                                foreach (ModelScene3DAnimation anim in explodedViewAnimation) {
                                    anim.InverseAnimation(poi.m_scene3DModel.m_Editorobjects.GetTotalDuration());
                                    // Only the group at GetLastGroupNbInDuration marks its
                                    // animations as last.
                                    anim.m_isLastAnimation = (i == lastGroupNbInDuration);
									animations.Add(anim);
                                }
                                
                            }
                        }
                    }
                    else {
                        animations = _animationEditor.CreateAnimationForAGroup(poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup[i], animations, i, (i == lastGroupNbInDuration), false);
                    }
                }
                poi.m_scene3DModel.UpdateAnimation(animations);
            }
        }
    }


    /// <summary>
    /// Splits an alpha group by the alpha each element had before the group. For A at 1, B at 0.5
    /// and C at 1, sorting gives a group {B} with alpha 0.5 and a group {A, C} with alpha 1, each a
    /// copy of the original with its own element list.
    /// </summary>
    private List<ModelScene3DEditorAnimGroup> InverseGroupTransparency(ModelScene3DEditorAnimGroup group, int indexPoi) {
        List<ModelScene3DEditorAnimGroup> newGroups = new List<ModelScene3DEditorAnimGroup>();
        Dictionary<ModelScene3DEditorElement, float> AlphaStartForObject = new Dictionary<ModelScene3DEditorElement, float>();
        foreach (var element in group.m_editorsElements) {
            AlphaStartForObject.Add(element, GetPreviousAlphaValue(element, group, indexPoi));
        }
        // True only when some value differs from the first. On an empty dictionary the predicate
        // never runs, Count is 0, and the else branch returns one copy with the color unchanged.
        if (AlphaStartForObject.Count(a => a.Value == AlphaStartForObject.First().Value) < AlphaStartForObject.Count) { 
            AlphaStartForObject = AlphaStartForObject.OrderBy(a => a.Value).ToDictionary(x => x.Key, x => x.Value);
            // Starting at -1 makes the first entry open the first group, as long as its alpha is
            // not -1.
            float prevAlpha = -1f;
            foreach (KeyValuePair<ModelScene3DEditorElement, float> keyPair in AlphaStartForObject) {
                if (keyPair.Value != prevAlpha) {
                    prevAlpha = keyPair.Value;
                    newGroups.Add(new ModelScene3DEditorAnimGroup(group));
                    newGroups[newGroups.Count - 1].m_editorsElements = new List<ModelScene3DEditorElement>();
                    newGroups[newGroups.Count - 1].m_color = new Color(newGroups[newGroups.Count - 1].m_color.r, newGroups[newGroups.Count - 1].m_color.g, newGroups[newGroups.Count - 1].m_color.b, prevAlpha);
                    newGroups[newGroups.Count - 1].m_editorsElements.Add(keyPair.Key);
                }
                else {
                    newGroups[newGroups.Count - 1].m_editorsElements.Add(keyPair.Key);
                }
            }
        }
        else {
            // When all elements share a start alpha, one copy keeps the original elements and
            // takes that alpha.
            newGroups.Add(new ModelScene3DEditorAnimGroup(group));
            if (AlphaStartForObject.Count > 0)
            {
                newGroups[0].m_color = new Color(newGroups[0].m_color.r, newGroups[0].m_color.g, newGroups[0].m_color.b, AlphaStartForObject.First().Value);
            }
        }
        return newGroups;
    }
    
    /// <summary>
    /// Finds the alpha of the element's object just before the group starts, trying these sources
    /// in order: instant groups at time 0 of the first step use 0; then the same live step's alpha
    /// groups that end by this group's delay; then the nearest earlier step's alpha groups; then
    /// the default state's material animation; then the parent path; finally 1. indexPoi indexes
    /// the live scene, so it relies on the duplicate keeping the same POI order.
    /// </summary>
    private float GetPreviousAlphaValue(ModelScene3DEditorElement Element, ModelScene3DEditorAnimGroup group, int indexPoi, int parentDegree = 0) {
        if (indexPoi == 0 && (group.m_delay + group.m_duration) == 0) {
            return (0f);
        }
        string objectName = Element.ElementGOName;
        // Strips parentDegree trailing segments from the full name. "Root/Arm/Hand" with
        // parentDegree 1 becomes "Root/Arm", and with 2 it becomes "Root".
        for (int i = parentDegree; i > 0; --i) {
            int lastSlash = objectName.LastIndexOfAny(new char[] { '/' });
            objectName = objectName.Remove(lastSlash, (objectName.Length - lastSlash));
        }
        int hash = Animator.StringToHash(objectName);
        float alpha = -1f;
        // IsSameGroup excludes the group itself. FindLast takes the latest group in list order
        // that ends at or before this group's delay.
        ModelScene3DEditorAnimGroup foundGroup = ModelEditor.Instance.Scene.m_poisModel[indexPoi].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.FindLast(gr => {
            if (gr.GetAnimationType() == AnimationType.Alpha) {
                if (gr.m_editorsElements.Exists(elem => elem.ElementGOName == objectName) && !gr.IsSameGroup(group)) {
                    return ((gr.m_delay + gr.m_duration) <= group.m_delay);
                }
            }
            return false;
        });
        if (foundGroup == null) {
            // Stops at the first earlier POI, going backwards, that has any alpha group naming the
            // object.
            for (int i = indexPoi - 1; i >= 0 && foundGroup == null; --i) {
                List<ModelScene3DEditorAnimGroup> allAlphaGroups = ModelEditor.Instance.Scene.m_poisModel[i].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.FindAll(gr => gr.GetAnimationType() == AnimationType.Alpha && gr.m_editorsElements.Exists(elem => elem.ElementGOName == objectName));
                    if (allAlphaGroups != null && allAlphaGroups.Count > 0) {
                        if (allAlphaGroups.Count == 1) {
                            foundGroup = allAlphaGroups[0];
                        }
                        else {
                            // Picks the group with the greatest delay, with ties broken by the
                            // greater duration.
                            foundGroup = allAlphaGroups.OrderBy(a => a.m_delay).ThenBy(a => a.m_duration).ToList().Last();
                        }
                    }
            }
            if (foundGroup != null) {
                alpha = foundGroup.m_color.a;
            }
            else {
                // This is the only use of hash: it is matched against m_hashNameObject among the
                // default state's animations, and only a non-null material's albedo alpha is
                // taken.
                ModelScene3DAnimation firstAnim = ModelEditor.Instance.Scene.m_defaultStateModel.m_scene3DModel.m_animations.Find(animFirstPoi => animFirstPoi.m_hashNameObject == hash && animFirstPoi is ModelScene3DMaterialAnimation);
                
                if (firstAnim is ModelScene3DMaterialAnimation && ((ModelScene3DMaterialAnimation)firstAnim).m_material != null) {
                    alpha = ((ModelScene3DMaterialAnimation)firstAnim).m_material.m_albedoColor.a;
                }
            }
        }
        else {
            alpha = foundGroup.m_color.a;      
        }
        // -1 means nothing was found. The search then repeats one path level up, and a name with
        // no '/' falls back to fully opaque.
        if (alpha == -1f) {
            if (objectName.Contains("/")) {
                return GetPreviousAlphaValue(Element, group, indexPoi, parentDegree + 1);
            }
            else {
                alpha = 1f;
            }
        }
        return alpha;
    }

    
    private void InverseCrossSectionGroup(ModelScene3DEditorAnimGroup group, int indexPoi) {
        // anim only provides a start position. The axis moves to the final position of the
        // preceding cross-section animation with the same forward axis, or to anim's start
        // position if there is none. If no anim is created, the group is unchanged.
        ModelScene3DCrossSectionAnimation anim = _animationEditor.CreateCrossSectionAnimation(group, false);
        
        ModelScene3DCrossSectionAnimation previousCrossSectionAnimation = FindPreviousCrossSectionAnimationForGroup(group, indexPoi);
        if (anim != null) {
            Vector3 localPosition = anim.m_startPosition;
            if (previousCrossSectionAnimation != null) {
                localPosition = previousCrossSectionAnimation.m_finalPosition;
            }
            group.m_editorsAxe.m_LocalPosition = localPosition;
            // Reset at end is turned off on every repositioned group.
            group.m_infos.m_resetAtEnd = false;
        }
    }

    public ModelScene3DCrossSectionAnimation FindPreviousCrossSectionAnimationForGroup(ModelScene3DEditorAnimGroup currentGroup, int indexPoi) {
        // The forward axis is the local orientation, negated when m_isInversedWay is set.
        Vector3 forwardAxis = (float)(currentGroup.m_editorsAxe.m_isInversedWay ? -1 : 1) * currentGroup.m_editorsAxe.m_LocalOrientation;
        ModelScene3DCrossSectionAnimation previousAnim = null;
        // Walks the live scene back from indexPoi to 0, asking each POI with animations for its
        // previous cross-section animation. The flag is true only for indexPoi itself, and the
        // first result ends the search.
        for (int i = indexPoi; i >= 0 && previousAnim == null; --i) {
            if (ModelEditor.Instance.Scene.HasAnimationsInPOIIndex(i)) {
                previousAnim = ModelEditor.Instance.Scene.m_poisModel[i].m_scene3DModel.FindPreviousCrossSectionAnimationForGroup(currentGroup, (i == indexPoi));
            }
        }
        // The found animation is returned only when its m_forwardAxis equals forwardAxis under
        // Vector3 ==. Otherwise the result is null, even if an earlier POI holds a match.
        return (previousAnim != null && previousAnim.m_forwardAxis == forwardAxis) ? previousAnim : null;
    }

	/// <summary>
	/// Walks all cross-section groups through the POIs in order, each POI's groups sorted by end
	/// time. For every group after the first, it adds a zero-duration, locked copy of the group
	/// before it, which may come from an earlier POI. For A (delay 0, duration 2) and B (delay 3,
	/// duration 1) in one POI, a copy of A is added with delay 3; if B started at 1, the overlap
	/// means no copy.
	/// </summary>
	private void InsertCrossSectionGroupToInverseCrossSection (List<ModelScenePOI> pois) {
		ModelScene3DEditorAnimGroup prevGroup = null;
		ModelScene3DEditorAnimGroup newGroupToInsert = null;
		int groupPoiIndex = -1;
		for (int j = 0; j < pois.Count; j++) {
			if (pois[j].m_scene3DModel.m_Editorobjects != null && pois[j].m_scene3DModel.m_Editorobjects.m_editorAnimGroup != null && pois[j].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Count > 0) {
				// FindAll returns a separate list, so copies added to the POI during the loop are
				// not visited.
				List<ModelScene3DEditorAnimGroup> crossSectionGroup = pois[j].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.FindAll(group => group.GetAnimationType() == AnimationType.CrossSection);
                if (crossSectionGroup.Count > 0) {
					crossSectionGroup = crossSectionGroup.OrderBy(anim => (anim.m_delay + anim.m_duration)).ToList();
					foreach (ModelScene3DEditorAnimGroup group in crossSectionGroup) {
				
						if (prevGroup != null) {
							if (groupPoiIndex == j) {
								if ((prevGroup.m_delay + prevGroup.m_duration) <= group.m_delay) {
									newGroupToInsert.m_delay = group.m_delay;
									pois[j].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Add(newGroupToInsert);
								}
							}
							else if (group.m_duration + group.m_delay == pois[j].m_scene3DModel.m_Editorobjects.GetTotalDuration() && j > 0) {
								// The current group is the first of its POI here and ends exactly
								// at that POI's total duration, so the copy goes to the end of the
								// previous POI instead. Otherwise it lands in the current POI at
								// the group's delay.
								newGroupToInsert.m_delay = pois[j-1].m_scene3DModel.m_Editorobjects.GetTotalDuration();
								pois[j-1].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Add(newGroupToInsert);
							}
							else {
								newGroupToInsert.m_delay = group.m_delay;
								pois[j].m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Add(newGroupToInsert);
							}
						}
						prevGroup = group;
						// Prepared for the next group. The copy made for the last cross-section
						// group is never added.
						newGroupToInsert = new ModelScene3DEditorAnimGroup(group);
						newGroupToInsert.m_duration = 0;
						newGroupToInsert.m_isLocked = true;
						groupPoiIndex = j;
					}
				} 	
			}
		}
	}

    private void InverseCameras(List<ModelScenePOI> pois) {
        // With fewer than two POIs nothing changes.
        if (pois.Count > 1) {
            InverseCameraPoiIndex(pois.Count - 1,pois);
        }
    }

    private void InverseCameraPoiIndex(int indexCurrentPoi, List<ModelScenePOI> pois) {
        // Works from the last POI downwards. A POI without camera positions gets a copy of the
        // camera model of the nearest earlier POI that has them, and the walk resumes just before
        // that source. For POIs 0 to 4, with 4 and 3 empty and 2 set, POI 4 copies 2, the walk
        // resumes at 1, and POI 3 stays empty.
        if (pois[indexCurrentPoi].m_sceneCameraModel.m_cameraPositions == null || (pois[indexCurrentPoi].m_sceneCameraModel.m_cameraPositions != null && pois[indexCurrentPoi].m_sceneCameraModel.m_cameraPositions.Count == 0)) {
            int previousIndexCameraPoi = GetPreviousCameraPoiIndex(indexCurrentPoi, pois);
      
            if (previousIndexCameraPoi != -1) {
                pois[indexCurrentPoi].m_sceneCameraModel = new ModelSceneCamera(pois[previousIndexCameraPoi].m_sceneCameraModel);
                // The recursion never goes below index 1, so POI 0 never receives a copied camera.
                // The walk ends when no earlier POI has a camera.
                if (previousIndexCameraPoi > 1) {
                    InverseCameraPoiIndex(previousIndexCameraPoi - 1, pois);
                }
            }
        }
        else if (indexCurrentPoi > 1) {
            InverseCameraPoiIndex(indexCurrentPoi - 1, pois);
        }
    }

    private int GetPreviousCameraPoiIndex(int indexCurrentPoi, List<ModelScenePOI> pois) {
        // Scans indices below indexCurrentPoi down to 0, returning the first with camera
        // positions, or -1 when none has them.
        while (indexCurrentPoi > 0) {
            --indexCurrentPoi;
            if (pois[indexCurrentPoi].m_sceneCameraModel.m_cameraPositions != null && pois[indexCurrentPoi].m_sceneCameraModel.m_cameraPositions.Count > 0) {
                return (indexCurrentPoi);
            }
        }
        return (-1);
    }
}
