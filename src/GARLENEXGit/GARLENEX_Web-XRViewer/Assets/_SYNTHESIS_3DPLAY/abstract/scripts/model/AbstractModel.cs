/*
 * Base MonoBehaviour for a 3D player model. It owns a ModelScene in m_scene and an Object3DList in
 * _scene3d. Animation and POI commands are passed on to m_scene, and the ids are read from and
 * written to the GlobalModelManager singleton, so every instance shares them. UpdateModelSceneData
 * writes editor changes into the current POI's object and animation lists. m_scene must be built
 * first, by CreateNewDefaultState or by a subclass, because several POI and scene methods use it
 * without a null check.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using UnityEngine.Rendering;
using Animator = UnityEngine.Animator;

public abstract class AbstractModel:MonoBehaviour
{
    //===========================
    //  properties section
    //===========================


    protected ModelScene m_scene;
    /// <summary>
    /// Read-only. m_scene is set only by CreateNewDefaultState here or by subclasses through the
    /// protected field.
    /// </summary>
    public ModelScene Scene
    {
        get
        {
            return m_scene;
        }
    }
    /// <summary>
    /// Read from the singleton on each access, so every model sees the same sequence id.
    /// </summary>
    public string SequenceId
    {
        get
        {
            return GlobalModelManager.Instance.SequenceId;
        }
    }
    /// <summary>
    /// Returns GlobalModelManager's ProjectId and falls back to "-1" when it is null or empty.
    /// </summary>
    public string PlayerId
    {
        get
        {
            if (string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
            {
                return "-1";
            }
            return GlobalModelManager.Instance.ProjectId;
        }
        /*Player Id shared by whole sequence*/
    }

    public string ProjectName => _projectName;
    

    /// <summary>
    /// Reads through _scene3d, which OnDestroy sets to null, so this works only before teardown.
    /// </summary>
    public int Objects3DNumber => _scene3d.ObjectsDInSceneNumber;

    protected string _projectName = "PROJECT_SELECTION"; /*project name :displayed in panel and menu */
    protected string _sequenceName = "SequenceSelection"; /*sequence name :displayed in panel and menu */
    /// <summary>
    /// Created here at construction and replaced again in InitInstance.
    /// </summary>
    protected Object3DList _scene3d = new Object3DList();

    /// <summary>
    /// Empty on purpose. Unity creates MonoBehaviour instances itself, so setup happens in
    /// InitInstance.
    /// </summary>
    protected AbstractModel()
    {
    }

    #region OverrideFunctions

    //function which are defined at  each child class level

    protected virtual void InitInstance()
    {
        // Replaces the list instead of clearing it, so earlier elements and their _isInit state
        // are dropped.
        _scene3d = new Object3DList();
    }

    /// <summary>
    /// Unity calls this when the component is destroyed. The 3D scene is reset before the
    /// references are dropped.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Passes true so Reset3DScene can tell teardown apart from an ordinary reset.
        ResetAll(true);
        _scene3d = null;
        m_scene = null;
    }
    public virtual void ResetAll(bool isOnDestroy=false)
    {
        // The 3D scene reset and the light reset are static calls, so they act on the shared scene
        // and not only on this instance's data.
        ModelScene3D.Reset3DScene(isOnDestroy);
        ModelScene3DLight.Reset3DScene();

        // Shader.DisableKeyword is global, so clipping is switched off for every material that
        // uses the CLIP_PLANE keyword.
        Shader.DisableKeyword("CLIP_PLANE");

    }
    
    #endregion
#region Common function between editor and player

    /// <summary>
    /// These three setters only forward to the singleton. A value set through one model is seen by
    /// all of them.
    /// </summary>
    public void SetPlayerId(string id)
    {
        GlobalModelManager.Instance.SetPlayerId(id);
    }

    public void SetSequenceId(string id)
    {
        GlobalModelManager.Instance.SetSequenceId(id);
    }

    public void SetProjectId(string id)
    {
        GlobalModelManager.Instance.SetProjectId(id);
    }

    /// <summary>
    /// Static and shared by all instances. It starts as an empty string.
    /// </summary>
    public static string AssemblyName = string.Empty;
    #region animation management function
    
    /// <summary>
    /// Each animation command below quietly does nothing while m_scene is null.
    /// </summary>
    public virtual void ResetAllreadyPlayedAnimation()
    {
        if (m_scene != null)
        {
            m_scene.ResetAllreadyPlayedAnimation();
        }
    }

    public virtual void PlayAnimationIfNotAllreadyPlayed()
    {
        if (m_scene != null)
        {
            m_scene.PlayAnimationIfNotAllreadyPlayed();
        }
    }

    public virtual void PlayAnimation()
    {
        if (m_scene != null)
        {
            m_scene.PlayAnimationCurrentPOI();
        }
    }

    /// <summary>
    /// Calling PlayAnimation() with no arguments binds to the parameterless overload above, because
    /// C# prefers the overload without optional parameters. Only a call with arguments reaches this
    /// one.
    /// </summary>
    public virtual void PlayAnimation(bool isFastMode=false, float timeToStop=-1)
    {
        if (m_scene != null)
        {
            m_scene.PlayAnimationCurrentPoiToTime(isFastMode, timeToStop);
        }
    }

    public virtual void ForcePlayCurrentAnimationToEnd()
    {
        if (m_scene != null)
        {
            m_scene.ForceAnimationCurrentPoiToEnd();
        }
    }

    public virtual void PlayAnimationPoi(int indexPoi, bool isFastMode = false)
    {
        if (m_scene != null)
        {
            // Only the index and the fast-mode flag come from the caller. The three trailing flags
            // are fixed here.
            m_scene.PlayAnimationPoi(indexPoi, isFastMode, true, true, false);
        }
    }

    public virtual void PauseAnimation()
    {
        if (m_scene != null)
        {
            m_scene.PauseAnimation();
        }
    }

    public virtual void UnPauseAnimation()
    {
        if (m_scene != null)
        {
            m_scene.UnPauseAnimation();
        }
    }

    public virtual void StopAnimation()
    {
        if (m_scene != null)
        {
            m_scene.StopAnimation();
        }
    }

    
    /// <summary>
    /// allow to terminate the current animation to the POI end.
    /// </summary>
    public virtual void EndLastAnimationPOI()
    {
        if (m_scene != null)
        {
            // Ends the running animation through DoneAnimation instead of stopping it.
            m_scene.DoneAnimation();
        }
        
    }

    /// <summary>
    ///  allow to replay the current animation to the POI beginning and play it.
    /// </summary>
    public void RestartAnimation()
    {
        if (m_scene != null)
        {
            m_scene.RestartAnimation();
        }
    }

    /// <summary>
    ///  return if the animation player is in pause state
    /// </summary>
    /// <returns></returns>
    public bool IsPausedScene()
    {
        // With no scene, the model counts as not paused.
        if(m_scene == null)
        {
            return false;
        }

        return m_scene.IsPaused;
    }

    /// <summary>
    /// return if the current POI animation is not empty.
    /// </summary>
    /// <returns></returns>
    public bool HasCurrentPOIAnimations()
    {
        // With no scene, there are no animations to report.
        if (m_scene == null)
        {
            return false;
        }
        return m_scene.HasCurrentPoiAnimations();
    }

    #endregion
    #region POI management function
    /// <summary>
    /// change the POI using POI id
    /// </summary>
    /// <param name="poiIndex"></param>
    /// <param name="forceUpdate">default value is false, change this if you have to live update poi</param>
    public virtual void ChangePOIWithPoiPosition( int poiIndex, bool forceUpdate = false)
    {
        // Turns a list position into a POI id before changing POI. For example, poiIndex 2 reads
        // m_poisModel[2].m_id. There is no null check, and an index outside the list throws
        // ArgumentOutOfRangeException.
        m_scene.ChangePOI(m_scene.m_poisModel[poiIndex].m_id, forceUpdate);
    }
    /// <summary>
    ///allow to change POI to a POI by providing his ID. 
    /// The position position apply for the initialisation of the 3D scene is computed here.
    /// call the AbstractView.ChangePOISceneMode on all animator when the change POI is treated.
    /// </summary>
    /// <param name="poiID"></param>
    /// <param name="forceUpdate">default value is false, change this if you have to live update poi</param>

    public virtual void ChangePOIWithId(string poiID, bool forceUpdate = false, Callback callback = null)
    {
        // The callback runs right after ChangePOI returns, on the same call, and is skipped when
        // it is null.
        m_scene.ChangePOI(poiID, forceUpdate);
        callback?.Invoke();
    }
    /// <summary>
    /// allow to change POI to a POI by providing his ID. 
    /// The position position apply for the initialisation of the 3D scene is computed here.
    /// call the AbstractView.ChangePOISceneMode on all animator when the change POI is treated.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="forceUpdate"></param>
    /// <param name="endCallback"></param>
    public virtual void ChangePOIWithId(int id, bool forceUpdate = false, Callback endCallback = null)
    {
        // This int overload goes through SetPOI instead of ChangePOI, and it hands endCallback to
        // the scene instead of invoking it here.
        m_scene.SetPOI(id, forceUpdate, false,false,false, endCallback);
    }
   
    /// <summary>
    /// Allow to change POI by adding - value ( negative) or + value ( positive)
    /// with a loop.
    /// </summary>
    /// <param name="sens"></param>
    public virtual void ChangePOIWithAdding( int sens)
    {
        // sens is passed on unchanged with the second flag fixed to false. The scene does the
        // wrap-around.
        m_scene.ChangePOIWithAdding(sens, false);
    }
    /// <summary>
    /// allow to change POI to the first poi which is the poiIndex  == 0.
    /// </summary>
    public virtual void ChangeToFirstPOI()
    {
        // Goes through the position lookup, so an empty POI list throws.
        ChangePOIWithPoiPosition(0,false);
    }

    public virtual void ChangeToLastPOI()
    {
        // Forces the update, unlike ChangeToFirstPOI. With an empty list the index is -1 and the
        // lookup throws.
        m_scene.ChangePOI(m_scene.m_poisModel[m_scene.m_poisModel.Count-1].m_id, true);
    }
    /// <summary>
    /// allow to change POI with adding 0 which allow the forcing of the POI change.
    /// </summary>
    public virtual void ReloadCurrentPOI()
    {
        // Moving by an offset of 0 reloads the current POI.
        m_scene.ChangePOIWithAdding(0, false);             
    }
    /// <summary>
    /// return if the current POI is the last
    /// </summary>
    /// <returns></returns>
    public bool IsLastPOI()
    {
        if (m_scene != null)
        {
            // Compares with Count - 1. With 3 POIs this is true only at index 2. With an empty
            // list Count - 1 is -1, so a current index of -1 also counts as last.
            if (m_scene.GetCurrentPOIindex() == (m_scene.m_poisModel.Count - 1))
                return true;
            else
                return false;
        }
        else
            return false;
    }
    /// <summary>
    /// return if the current POI is the first 
    /// </summary>
    /// <returns></returns>
    public bool IsFirstPOI()
    {
        // Compares the raw index, so -1 gives false here, while GetCurrentPOIindex reports the
        // same state as 0. There is no null check on m_scene.
        if (m_scene.GetCurrentPOIindex() != 0)
            return false;
        else
            return true;
    }
    /// <summary>
    /// return the current POI index
    /// </summary>
    /// <returns></returns>
    public int GetCurrentPOIindex()
    {
        if (m_scene != null)
        {
            // -1 is mapped to 0, so a caller cannot tell "no current POI" from "first POI".
            if (m_scene.GetCurrentPOIindex() == -1)
            {
                return 0;
            }
            else
                return m_scene.GetCurrentPOIindex();
        }
        else
        {
            return 0;
        }
    }
    public int GetPOICount()
    {
        // Both the scene and its POI list are checked, so this is safe to call before any scene is
        // loaded.
        if (m_scene!=null&& m_scene.m_poisModel != null)
        {
            return m_scene.m_poisModel.Count;
        }
        else 
        {
            return 0;
        }
        
    }
    #endregion
    #endregion
    #region Object3D

    public bool IsObject3DListInit()
    {
        // Reads the list's _isInit field directly. This throws once OnDestroy has nulled _scene3d.
        return _scene3d._isInit;
    }

    public Object3DList GetObject3DList()
    {
        return _scene3d;
    }

    public void FillObject3DList()
    {
        _scene3d.InitObject3DElements();
    }

    public void UpdateModelSceneData(Object3DElementEditor currentEditorObjMdl, Object3DElement.ObjectParam param)
    {
        // Matches on the scene object name with "SceneObjects/" removed. For example,
        // "SceneObjects/Root/Part" matches an editor recursive name of "Root/Part". Replace
        // removes every occurrence of that text, not only a leading one.
        ModelScene3DObject objToEdit = m_scene.CurrentPOI.m_scene3DModel.m_objects.Find(o => 
        (o.m_objectName.Replace("SceneObjects/", "") == currentEditorObjMdl.GetRecursiveName() ));

        if (objToEdit != null)
        {
            // The temporary SolidWorks-material flag is cleared before any parameter is handled.
            // The material branch below may set it again.
            objToEdit.SetSolidworksMatTemporaryObject(false);
            switch (param)
            {
                // Color and light edits change nothing on an object that is already recorded.
                case Object3DElement.ObjectParam.color:
                    break;
                case Object3DElement.ObjectParam.light:
                    break;
                case Object3DElement.ObjectParam.delete:
                    objToEdit.m_isNotDelete = currentEditorObjMdl.IsNotDelete();
                    break;
                case Object3DElement.ObjectParam.material:
                    // Finds the material animation whose hash is Animator.StringToHash of the
                    // object's full name. Find returns the first match or null.
                    ModelScene3DMaterialAnimation matAnim = (ModelScene3DMaterialAnimation)m_scene.CurrentPOI.m_scene3DModel.m_animations.Find(obj => obj is ModelScene3DMaterialAnimation && obj.m_hashNameObject == Animator.StringToHash(objToEdit.m_objectName));
                    // The editor object has a material: update the existing animation or create
                    // one. Otherwise the material was removed.
                    if (currentEditorObjMdl.IsMaterialed())
                    {
                        if (matAnim != null)
                        {
                            if (matAnim.m_material != null)
                            {
                                // A previous material is rewound before it is changed, so the
                                // object goes back to its prior state first.
                                matAnim.Rewind(objToEdit.GetGameObject());
                            }

                            // Removed here and added again at the end of this branch, which moves
                            // it to the end of m_animations.
                            m_scene.CurrentPOI.m_scene3DModel.m_animations.Remove(matAnim);
                            ModelEditorMaterial currentMaterial = currentEditorObjMdl.GetMaterialedMaterial();
                            if (matAnim.m_material != null && currentMaterial != null) // whenever we retreive the Material on an object with an existing material animation we apply the found material rather the replacing the existing material ( the material was destroyed another validation process)
                            {
                                matAnim.m_material.UpdateMaterial(currentMaterial);
                            }
                            else
                            {
                                matAnim.m_material = currentEditorObjMdl.GetMaterialedMaterial();
                            }
                            // The SolidWorks flag is cleared on both the editor object and the
                            // animation so that they agree.
                            currentEditorObjMdl.SetIsSwMaterial(false);
                            matAnim.ISswMaterial = false;
                            // InitAnim runs before StartAnim in normal mode so the edited material
                            // is applied at once.
                            matAnim.InitAnim(objToEdit.GetGameObject(), ModelScene3DAnimation.AnimationModeToPlay.normal);
                            matAnim.StartAnim(objToEdit.GetGameObject(), true, ModelScene3DAnimation.AnimationModeToPlay.normal);
                            m_scene.CurrentPOI.m_scene3DModel.m_animations.Add(matAnim);
                        }
                        else
                        {
                            // Every material animation of the POI is rewound first, and all of
                            // them, including the new one, are started again by
                            // ApplyllMaterialAnim.
                            RewindAllMaterialAnim();
                            matAnim = new ModelScene3DMaterialAnimation();
                            matAnim.m_material = currentEditorObjMdl.GetMaterialedMaterial();
                            // Sets the hash from the full object name so that later StringToHash
                            // lookups like the one above find this animation.
                            matAnim.SetHashIdAndSceneObjectFullName(objToEdit.m_objectName);
                            currentEditorObjMdl.SetHasMaterialAnimation(true);
                            matAnim.InitAnim(objToEdit.GetGameObject(), ModelScene3DAnimation.AnimationModeToPlay.normal);
                            m_scene.CurrentPOI.m_scene3DModel.m_animations.Add(matAnim);
                            ApplyllMaterialAnim();
                        }
                    }
                    else
                    {
                        // The material was removed in the editor. Nothing happens unless an
                        // animation exists.
                        if (matAnim != null)
                        {
                            matAnim.Rewind(objToEdit.GetGameObject());
                            // If an original SolidWorks material was kept, it is copied back into
                            // m_material and the editor shows the object as materialed with its
                            // albedo color.
                            if (matAnim.swOriginalModelMaterial != null)
                            {
                                matAnim.m_material.UpdateMaterial(matAnim.swOriginalModelMaterial);
                                matAnim.swMatName = matAnim.m_material.m_swName;
                                currentEditorObjMdl.SetIsMaterialed(true);
                                currentEditorObjMdl.SetMaterialedMaterial(new ModelEditorMaterial(matAnim.m_material.m_albedoColor), false);
                                // If a materialed parent exists, the animation is re-added as a
                                // plain material. Otherwise it is marked as SolidWorks and the
                                // object's temporary flag is set.
                                if (currentEditorObjMdl.GetFirstMaterialedObjectParent(currentEditorObjMdl) != null)
                                {
                                    m_scene.CurrentPOI.m_scene3DModel.m_animations.Remove(matAnim);
                                    objToEdit.SetSolidworksMatTemporaryObject(false);
                                    matAnim.ISswMaterial = false;
                                    currentEditorObjMdl.SetIsSwMaterial(false);
                                    m_scene.CurrentPOI.m_scene3DModel.m_animations.Add(matAnim);
                                }
                                else
                                {
                                    matAnim.ISswMaterial = true;
                                    objToEdit.SetSolidworksMatTemporaryObject(true);
                                }
                                currentEditorObjMdl.SetHasMaterialAnimation(true);
                                matAnim.InitAnim(objToEdit.GetGameObject(), ModelScene3DAnimation.AnimationModeToPlay.normal);
                                matAnim.StartAnim(objToEdit.GetGameObject(), true, ModelScene3DAnimation.AnimationModeToPlay.normal);
                            }
                            else
                            {
                                // With no original material to restore, the animation is dropped
                                // and the editor flag is cleared.
                                m_scene.CurrentPOI.m_scene3DModel.m_animations.Remove(matAnim);
                                currentEditorObjMdl.SetHasMaterialAnimation(false);
                            }
                        }
                    }
                    break;
                case Object3DElement.ObjectParam.masked:
                    // m_isMasked is stored as the inverse of the editor's IsMasked value.
                    objToEdit.m_isMasked = !currentEditorObjMdl.IsMasked();
                    break;
            }
        }
        else
        {
            // No recorded object matches, so a new one is built from the editor's GameObject. It
            // is added to m_objects only in the delete, materialed and masked cases. Color and
            // light edits discard it.
            objToEdit = new ModelScene3DObject(currentEditorObjMdl.GetGameObject());
            switch (param)
            {
                case Object3DElement.ObjectParam.color:          
                    break;
                case Object3DElement.ObjectParam.light:
                    break;
                case Object3DElement.ObjectParam.delete:
                    objToEdit.m_isNotDelete = currentEditorObjMdl.IsNotDelete();
                    objToEdit.SetSolidworksMatTemporaryObject(false);
                    m_scene.CurrentPOI.m_scene3DModel.m_objects.Add(objToEdit);
                    break;
                case Object3DElement.ObjectParam.material:
                    // When the editor object has no material, nothing is added.
                    if (currentEditorObjMdl.IsMaterialed())
                    {
                        RewindAllMaterialAnim();
                        ModelScene3DMaterialAnimation matAnim = new ModelScene3DMaterialAnimation();
                        matAnim.m_material = currentEditorObjMdl.GetMaterialedMaterial();
                        matAnim.SetHashIdAndSceneObjectFullName(objToEdit.m_objectName);
                        currentEditorObjMdl.SetHasMaterialAnimation(true);
                        matAnim.InitAnim(objToEdit.GetGameObject(), ModelScene3DAnimation.AnimationModeToPlay.normal);
                        m_scene.CurrentPOI.m_scene3DModel.m_animations.Add(matAnim);
                        m_scene.CurrentPOI.m_scene3DModel.m_objects.Add(objToEdit);
                        ApplyllMaterialAnim();
                    }
                    break;
                case Object3DElement.ObjectParam.masked:
                    objToEdit.m_isMasked = !currentEditorObjMdl.IsMasked();
                    m_scene.CurrentPOI.m_scene3DModel.m_objects.Add(objToEdit);
                    break;
            }
        }
    }

    private void RewindAllMaterialAnim()
    {
        m_scene.CurrentPOI.m_scene3DModel.RewindAllMaterialAnim();
    }

    private void ApplyllMaterialAnim()
    {
        // Restarts every material animation of the current POI. Each target GameObject is found
        // through the animation's name hash.
        foreach (ModelScene3DAnimation anim in m_scene.CurrentPOI.m_scene3DModel.m_animations)
        {
            if (anim is ModelScene3DMaterialAnimation)
            {
                ((ModelScene3DMaterialAnimation)anim).StartAnim(m_scene.CurrentPOI.m_scene3DModel.GetGameObjectFromHash(anim.m_hashNameObject), true, ModelScene3DAnimation.AnimationModeToPlay.normal);
            }
        }
    }
    #endregion

    /// <summary>
    /// create an instance of ModelScene and default State POI and fill in the default state Poi
    /// </summary>
    public void CreateNewDefaultState(string modelId)
    {
        // Replaces any existing scene. The previous scene and its POIs are dropped, not merged.
        m_scene = new ModelScene();
        m_scene.m_defaultStateModel = new ModelScenePOI();

        //Set current Synthesis version number to this new default state
        m_scene.m_defaultStateModel.m_scene3DModel.m_versionNumber = OldAnimationSystemConverter.m_currentVersionNumber;

        // In external viewer mode the default state always uses a fixed skybox.
        if (AbstractControler.IsExternalViewerMode)
            m_scene.m_defaultStateModel.m_sceneCameraModel.Background.m_fixedSkybox = true;

        // The GLB source built from modelId is added before the default light, so the model comes
        // first in m_models3Dsources.
        m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Add(new ModelScene3DGlb(modelId));

        ModelScene3DLight defaultLight = new ModelScene3DLight();
        defaultLight.ApplyDefaultConfig();
        m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Add(defaultLight);
        // A new scene starts with an empty POI list, so only the default state has content.
        m_scene.m_poisModel = new List<ModelScenePOI>();
        m_scene.m_poisModel.Clear();
    }
    public MeasureUnit GetDefaultStateMeasureUnit()
    {
        // Returns MeasureUnit.none and logs a warning when no default state is loaded.
        if (m_scene != null && m_scene.m_defaultStateModel != null)
        {
            return m_scene.m_defaultStateModel.m_scene3DModel.m_unit;
        }
        else
        {
            Debug.LogWarning("Default steate not load, please load it before geting measure unit");
            return MeasureUnit.none;
        }
    }
    public ModelLimits GetCurrentModelLimits()
    {
        // Gives null when no scene exists.
        return m_scene?.GetCurrentModelLimits();
    }
    public virtual void SetDefaultStateMeasureUnit( MeasureUnit unit)
    {
        // Without a loaded default state, the unit is not stored and only a warning is logged.
        if (m_scene != null && m_scene.m_defaultStateModel != null)
        {
            m_scene.m_defaultStateModel.m_scene3DModel.m_unit = unit;
        }
        else
        {
            Debug.LogWarning("Default steate not load, please load it before seting measure unit");
        }
    }
    /// <summary>
    /// check if the unit measure of the defaultState is been loaded and load it. Only defaultState unitmeasure can modify the scene visual.
    /// POI unitmeasure is only designed to manage distance measurement.
    /// </summary>
    protected void CheckUnitMeasure()
    {
        // The unit is computed only while it is still none, so a unit already set or loaded is
        // kept. m_scene and its default state must exist.
        if (m_scene.m_defaultStateModel.m_scene3DModel.m_unit == MeasureUnit.none)
        {
            m_scene.m_defaultStateModel.ComputeUnitMeasure();
        }
    }
    public virtual void SendDefaultStateToBackEnd(Callback<string> callback = null)
    {
        // Passes an empty string along with the caller's callback. The singleton does the upload.
        GlobalModelManager.Instance.UpdateDefaultStateForCurrentPlayer("", callback);
    }
    protected void CheckLoadingScreenImage()
    {
        // Acts only in the preview version. The default state's marker is preferred, and the first
        // POI's marker is used only when the default state has none. m_defaultStateModel is used
        // without a null check.
        if (My3DplayerManager.Instance.IsPreviewVersion)
        {
            if (m_scene != null)
            {
                ModelSceneMarkerTexture markerTex = null;
                if (m_scene.m_defaultStateModel.m_sceneMarkerModel != null)
                {
                    markerTex = m_scene.m_defaultStateModel.m_sceneMarkerModel.CheckLoadingImage();
                }
                else
                {
                    if (m_scene.m_poisModel != null)
                    {
                        if (m_scene.m_poisModel.Count > 0)
                        {
                            if (m_scene.m_poisModel[0].m_sceneMarkerModel != null)
                            {
                                markerTex = m_scene.m_poisModel[0].m_sceneMarkerModel.CheckLoadingImage();
                            }
                        }
                    }
                }

                // A marker with no URL counts as no image, so the loading image is cleared.
                if (markerTex != null && markerTex.m_url != null)
                {
                    AbstractView.AbstractInstance.SetLoadingImage(markerTex);
                }
                else
                {
                    AbstractView.AbstractInstance.ClearLoadingImage();
                }
            }
        }
    }

    protected void CaracterSpecialCheck(ModelScene ms3D)
    {
        // Only in external viewer mode are the current POI id and the annotation messages
        // rewritten through Utils.SpecialCaracterHandle.
        if (AbstractControler.IsExternalViewerMode)
        {
            ms3D.CurrentPOI.m_id = Utils.SpecialCaracterHandle(ms3D.CurrentPOI.m_id, true);
            for (int i = 0; i < ms3D.CurrentPOI.m_scene3DModel.m_animations.Count; i++)
            {
                // The exact type is compared, so a subclass of ModelScene3DAnnotationAnimation
                // would be skipped.
                if (ms3D.CurrentPOI.m_scene3DModel.m_animations[i].GetType() == typeof(ModelScene3DAnnotationAnimation))
                {
                    ((ModelScene3DAnnotationAnimation)ms3D.CurrentPOI.m_scene3DModel.m_animations[i]).m_message = Utils.SpecialCaracterHandle(((ModelScene3DAnnotationAnimation)ms3D.CurrentPOI.m_scene3DModel.m_animations[i]).m_message, true);
                }
            }
        }
    }

    public void ShowSceneObjects()
    {
        // Show and Hide both forward without a null check, so the scene must exist.
        m_scene.ShowSceneObjects();
    }

    public void HideSceneObjects()
    {
        m_scene.HideSceneObjects();
    }

    /// <summary>
    /// Static, so all instances share one value. It starts at 0.
    /// </summary>
    public static float _time = 0;
}
