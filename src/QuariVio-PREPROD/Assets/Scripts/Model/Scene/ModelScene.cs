/*
 * Holds one scene: a default state plus an ordered list of POIs. It drives navigation between
 * them, loads and saves the scene as XML or JSON, and keeps per-object metadata. The current POI
 * is tracked by m_currentPOIindex, where -1 means the default state. SetPOI hands each change to
 * coroutines started on ResourcesManager. These replay or kill animations, move the camera and
 * refresh whichever views the active controller mode uses (preview, editor, step editor, external
 * viewer). Init must run before navigation, and m_defaultStateModel must be set, because most
 * paths read it. BackupCurrentPOI and RestoreCurrentPOIFromBackUp share m_backupCurrentPOI so
 * edits to a POI can be reverted.
 */
using GLTF;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
[System.Xml.Serialization.XmlRoot("Scene")]
public class ModelScene
{
    /// <summary>
    /// Not stored anywhere; GetSceneType derives it each time from the default state's UI XML file
    /// name.
    /// </summary>
    public enum SceneType
    {
        PlayersSelection,
        SequencesSelection,
        Scene3D
    }

    /// <summary>
    /// Acts as the POI at index -1 and is written as the DefaultState element.
    /// </summary>
    [XmlElement("DefaultState")]
    public ModelScenePOI m_defaultStateModel;

    [XmlArray("POIs")]
    [XmlArrayItem("POI")]
    public List<ModelScenePOI> m_poisModel;

    /// <summary>
    /// Snapshot taken by BackupCurrentPOI. RestoreCurrentPOIFromBackUp and
    /// GetAnimationsBackedUpForGroupIndex read it.
    /// </summary>
    private ModelScenePOI m_backupCurrentPOI;

    /// <summary>
    /// -1 selects the default state, -100 makes CurrentPOI null, and other values index
    /// m_poisModel. Being private, it is written by neither XmlSerializer nor Json.NET's default
    /// settings.
    /// </summary>
    private int m_currentPOIindex;

    private CameraManager m_cameraManager;

    /// <summary>
    /// Set true by PauseAnimation and DoneAnimation. Cleared by Init, RestartAnimation,
    /// UnPauseAnimation and the end of every SetPOI coroutine.
    /// </summary>
    private bool m_isPaused;

    public bool IsPaused
    {
        get { return m_isPaused; }
    }

    /// <summary>
    /// XmlSerializer and ParseXml both build scenes through this constructor, so a loaded scene
    /// starts on the default state. The camera manager is only captured in play mode outside global
    /// mode; otherwise it stays null, while Init and the SetPOI coroutines call it.
    /// </summary>
    public ModelScene()
    {
        m_currentPOIindex = -1;
        if (Application.isPlaying)
        {
            if (!AbstractControler.IsGlobalMode)
                m_cameraManager = CameraManager.Instance;
        }
    }

    /// <summary>
    /// Copies only the serialized content. Each POI is wrapped in a new ModelScenePOI built from
    /// the source one. The index and camera manager are not set here.
    /// </summary>
    public ModelScene(ModelScene toCopy)
    {
        m_defaultStateModel = new ModelScenePOI(toCopy.m_defaultStateModel);
        if (toCopy.m_poisModel != null)
        {
            m_poisModel = new List<ModelScenePOI>();
            foreach (ModelScenePOI poiModel in toCopy.m_poisModel)
                m_poisModel.Add(new ModelScenePOI(poiModel));
        }
    }

    /// <summary>
    /// Yields the converter's coroutine so a caller can wait for the conversion to finish.
    /// </summary>
    public IEnumerator ConvertOldAnimationSystemCoroutine()
    {
        OldAnimationSystemConverter convert = new OldAnimationSystemConverter();
        yield return convert.ConvertCoroutine(this);
    }

    public void ConvertOldAnimationSystem()
    {
        OldAnimationSystemConverter convert = new OldAnimationSystemConverter();
        convert.ConvertModelSceneToNewAnimation(this);
    }

    /// <summary>
    /// The default state is initialised and its camera applied before any mode-specific UI work.
    /// LangManager.Init and the unpause run last in every mode. sequenceId and canGoBack only reach
    /// the Scene3D UI, and isManual only reaches the sequences view.
    /// </summary>
    public void Init(string sequenceId = "", bool canGoBack = true, bool isManual = false)
    {
        m_defaultStateModel.InitDefaultState();
        if (m_defaultStateModel.m_sceneCameraModel != null)
            m_cameraManager.SetModelSceneCamera(m_defaultStateModel.m_sceneCameraModel,true);
        else
            Debug.LogWarning("Camera DefaultState is null!");

        if (AbstractControler.IsPreviewMode)
        {
            LangManager.Instance.ResetDelegate();

            if (GetSceneType() == SceneType.Scene3D)
            {
                // Minimal UI is shown when going back is not allowed or the sequence is being
                // recorded; either condition alone is enough.
                if (!canGoBack)
                    ViewPreview.Instance.ActiveMinimalUI();
                if(My3DplayerManager.Instance.RecordCurrentSequence)
                    ViewPreview.Instance.ActiveMinimalUI();
            }

            ViewPreview.Instance.ShowPrefabForSceneType(GetSceneType());
            switch (GetSceneType())
            {
                case SceneType.PlayersSelection:
                    ViewPreview.Instance.SetPlayerSelectionView();
                    // Selection scenes jump to POI 0 at once. Scene3D instead waits in
                    // AutoSetFirstPOI until the default state's animations report done.
                    SetPOI(0);

                    ControlerPreview.Instance.PreviewCheckAndStartDeepLinkUrl();
                    // The loading screen is hidden here only when local projects are already
                    // initialised.
                    if (LocalProjectsManager.Instance.IsInit)
                        ControlerPreview.Instance.HideLoadingScreen();
                    break;
                case SceneType.SequencesSelection:
                    SetPOI(0);
                    ViewPreview.Instance.SetPlayerAndCreateSequencesInSequencesSelectionView(m_defaultStateModel, m_poisModel, isManual);
                    break;
                case SceneType.Scene3D:
                    ViewPreview.Instance.InitScene3DUI(canGoBack, sequenceId, m_poisModel);
                    ResourcesManager.Instance.StartCoroutine(AutoSetFirstPOI());
                    AbstractView.AbstractInstance.HideLoadingScreen();
                    break;
            }
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            // External viewer mode gets no UI setup here, only the delayed move to the first POI.
            ResourcesManager.Instance.StartCoroutine(AutoSetFirstPOI());
        }

        LangManager.Instance.Init();
        m_isPaused = false;
    }

    /// <summary>
    /// Replays the default state's animations. playAnim chooses whether they actually play.
    /// </summary>
    public void Init3DWithDefaultStateApply(bool playAnim = true)
    {
        m_defaultStateModel.m_scene3DModel.LoadAndPlayAnims(true, playAnim, true);
    }

    public bool IsScene3D()
    {
        return GetSceneType() == SceneType.Scene3D;
    }

    /// <summary>
    /// Matching is by substring and checked in order. For example, "UI/DefaultProjectSelection.xml"
    /// gives PlayersSelection, and any name matching neither string gives Scene3D. The interface
    /// model and its file name must be non-null.
    /// </summary>
    public SceneType GetSceneType()
    {
        if (m_defaultStateModel.m_sceneInterfaceModel.m_uiXmlFileName.Contains("DefaultProjectSelection"))
        {
            return SceneType.PlayersSelection;
        }
        else if (m_defaultStateModel.m_sceneInterfaceModel.m_uiXmlFileName.Contains("DefaultProjectPage"))
        {
            return SceneType.SequencesSelection;
        }
        return SceneType.Scene3D;
    }

    public ModelScenePOI CurrentPOI { get { return GetCurrentPOIModel(); } }

    public int GetCurrentPOIindex()
    {
        return m_currentPOIindex;
    }

    /// <summary>
    /// Worked cases: index -100 gives null, and -1 gives the default state. Index 5 with 3 POIs
    /// gives a new empty ModelScenePOI that is not stored in the list, so changes made to it are
    /// not kept. A null list entry is replaced the same way.
    /// </summary>
    public ModelScenePOI GetCurrentPOIModel()
    {
        if (m_currentPOIindex == -100)
            return null;

        if (m_currentPOIindex == -1)
            return m_defaultStateModel;

        ModelScenePOI currentPOI;
        if (m_currentPOIindex >= m_poisModel.Count || m_currentPOIindex < 0)
            currentPOI = new ModelScenePOI();
        else
            currentPOI = m_poisModel[m_currentPOIindex];

        if (currentPOI == null)
            currentPOI = new ModelScenePOI();

        return currentPOI;
    }

    /// <summary>
    /// Linear search that returns the first POI whose m_id matches. An unknown id gives 0, so
    /// ChangePOI then moves to the first POI.
    /// </summary>
    public int GetPoiIndexWithStringId(string id)
    {
        for (int i = 0; i < this.m_poisModel.Count; i++)
        {
            if (this.m_poisModel[i].m_id == id)
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Checks once per yield until the default state's animations are done, then selects POI 0.
    /// </summary>
    IEnumerator AutoSetFirstPOI()
    {
        // Wait to be sure that all animation are Init
        while (!this.m_defaultStateModel.m_scene3DModel.IsAnimationsDone())
            yield return new WaitForChangedResult();

        SetPOI(0);
    }

    /// <summary>
    /// Only moves the index; no animation, camera or view update follows.
    /// </summary>
    public void UpdateCurrentIndex(int poi)
    {
        m_currentPOIindex = poi;
    }

    public void ChangePOI(string poiId, bool forceUpdate = false)
    {
        SetPOI(GetPoiIndexWithStringId(poiId), forceUpdate);
    }

    /// <summary>
    /// Steps by sens and wraps around. With 4 POIs, stepping back from 0 gives 3. Stepping forward
    /// from 3 gives 0, unless preview mode's EndCurrentProjectRead returns true, which leaves the
    /// POI unchanged. From -1, +1 gives 0.
    /// </summary>
    public void ChangePOIWithAdding(int sens, bool forceUpdate = false)
    {
        int newPoi = m_currentPOIindex + sens;
        if (newPoi < 0)
        {
            newPoi = m_poisModel.Count - 1;
        }
        else if (newPoi > m_poisModel.Count - 1)
        {
            if (AbstractControler.IsPreviewMode)
            {
                bool endProjectRead = ControlerPreview.Instance.EndCurrentProjectRead();
                if (endProjectRead)
                    return;
            }
            newPoi = 0;
        }
        newPoi = Mathf.Clamp(newPoi, 0, m_poisModel.Count - 1);
        SetPOI(newPoi, forceUpdate);
    }

    /// <summary>
    /// Re-selecting the current index does nothing unless forceUpdate is set. The outgoing POI's
    /// played flag is cleared so it replays when revisited. The camera, thumbnail, send and
    /// callback options are used only in external viewer mode.
    /// </summary>
    public void SetPOI(int newIndex, bool forceUpdate = false, bool addDefaultCamera = false, bool addThumbnail = false,  bool forceSendData = false, Callback endCallback = null)
    {
        if (newIndex == m_currentPOIindex && !forceUpdate)
            return;
        CurrentPOI.allreadyPlayAnimation = false;

        if (AbstractControler.IsExternalViewerMode)
        {
            ResourcesManager.Instance.StartCoroutine(SetPOIExternalViewerCoroutine(newIndex, forceUpdate,addDefaultCamera,addThumbnail, forceSendData,endCallback));

            return;
        }
       
        if (m_poisModel != null && m_poisModel.Count > 0)
        {
            // StartCoroutine runs SetPOICoroutine up to its first yield, which comes after
            // UpdateCurrentIndex. So when the second coroutine starts, the index usually already
            // equals newIndex, and its reload block runs only when forced or when newIndex was
            // clamped.
            ResourcesManager.Instance.StartCoroutine(SetPOICoroutine(newIndex));
            ResourcesManager.Instance.StartCoroutine(SetPOIExternalViewerForVRCoroutine(newIndex, forceUpdate));
        }
    }

    /// <summary>
    /// Reaches the target POI's state by snapping the animations of the POIs in between (playAnim
    /// false, go-to mode) instead of playing them.
    /// </summary>
    IEnumerator SetPOICoroutine(int newIndex)
    {
        if (AbstractControler.IsEditorMode)
            ModelEditor.Instance.ResetCurrentPOIObjectHighlightAndTransparency();

        if (newIndex != m_currentPOIindex)
        {
            // Camera rendering stays frozen while intermediate states are applied and resumes one
            // frame after the index changes.
            CameraManager.Instance.FreezeCamRender();
            // The direction is taken before clamping. Mathf.Sign is never given 0 here because the
            // indices differ.
            bool forceDirection = Mathf.Sign(newIndex - m_currentPOIindex) > 0;
            newIndex = Mathf.Clamp(newIndex, 0, m_poisModel.Count - 1);
            if (forceDirection)
            {
                // Forward from 1 to 4 applies POIs 1, 2 and 3 forward; the target itself is left
                // for later playback. Index -1 is skipped because the default state is not in the
                // list.
                for (int i = m_currentPOIindex; i < newIndex; i++)
                {
                    if (i != -1 && HasAnimationsInPOIIndex(i))
                        PlayAnimationPoi(i, true, false);
                }
            }
            else
            {
                // Backward from 4 to 2 runs i = 4, 3, 2, each applied in reverse, target included.
                // CurrentPOI still refers to the old index throughout this loop, so the kill call
                // always targets the starting POI.
                for (int i = m_currentPOIindex; i >= newIndex; i--)
                {
                    if (i != -1)
                    {
                        KillAnimationsCurrentPoi();
                        if (HasAnimationsInPOIIndex(i))
                            PlayAnimationPoi(i, false, false);
                    }
                }
            }


            UpdateCurrentIndex(newIndex);
            yield return new WaitForEndOfFrame();
            CameraManager.Instance.UnFreezeCamRender();
        }
        if (AbstractControler.IsStepEditorMode)
        {
            // In step editor mode, the POI just reached is snapshotted so edits made to it can be
            // restored.
            BackupCurrentPOI();
        }

        m_isPaused = false;
        // Only a real list entry starts its waiting sequence and broadcasts markers; the default
        // state does neither.
        if (m_poisModel.Count > m_currentPOIindex && m_currentPOIindex >= 0)
        {
            CurrentPOI.m_scene3DModel.WaitToStartPOI();
            CurrentPOI.BroadcastMarkers();
        }

        if (m_poisModel.Count > 0 && m_currentPOIindex >= 0 && IsScene3D())
        {
            // Transparency animations are applied instantly before the camera moves to the POI's
            // camera.
            PlayAllTransparencyAnimationWith0DelayAnd0Duration();
            m_cameraManager.SetModelSceneCamera(CurrentPOI.m_sceneCameraModel);
        }

        if (AbstractControler.IsPreviewMode)
        {
            if (IsScene3D())
            {
                ViewPreview.Instance.UpdateViewWithNewIndexPoi(CurrentPOI, m_currentPOIindex, m_isPaused);
                if (ModelPreview.Instance.IsSlideshowing())
                    ModelPreview.Instance.SetSlideshowTimerFromCurrentPoi();
            }
        }
        else if (AbstractControler.IsEditorMode)
        {
            if (ModelEditor.Instance != null)
                ModelEditor.Instance.UpdateEditorScene3D();
            ViewEditor.Instance.UpdateTreeView();
            if (AbstractControler.IsStepEditorMode)
            {
                ViewEditor.Instance.ResetView();
            }
        }
    }

    IEnumerator SetPOIExternalViewerCoroutine(int newIndex, bool force = false, bool addDefaultCamera = false, bool addThumbnail = false, bool forceSendData = false, Callback endCallback=null)
    {
        // Unlike SetPOICoroutine, no clamp is applied, so an out-of-range index leads CurrentPOI
        // to a new empty POI.
        if (newIndex != m_currentPOIindex || force)
        {
            CameraManager.Instance.FreezeCamRender();

            // Teardown of the previous POI runs only when leaving a real POI without force. A
            // forced reload keeps the current animations, clip plane and assembly.
            if (m_currentPOIindex > -1 && !force)
            {
                KillAnimationsCurrentPoi();
                Shader.DisableKeyword("CLIP_PLANE");
                ControlerExternalViewer.Instance.ResetAssemblyNoPOIUpdate();
            }

            UpdateCurrentIndex(newIndex);
            yield return new WaitForEndOfFrame();
            m_cameraManager.SetModelSceneCamera(CurrentPOI.m_sceneCameraModel);
            // The camera position index becomes 0 when the POI has saved positions and -1
            // otherwise.
            ModelSceneCamera.m_cameraPositionIndex = CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > 0 ? 0 : -1;
            ModelExternalViewer.Instance.InitObject3DElementsParametersWithCurrentPOI();
            CurrentPOI.m_scene3DModel.LoadObjectForLightAndSetTransformForAssemblyOnly();
            CurrentPOI.m_scene3DModel.LoadAndPlayAnims(true, true, false, false, true);
            CurrentPOI.m_scene3DModel.SetTransformSetters();
            if (addDefaultCamera)
            {
                Debug.Log("We add a default camera to a new instant");
                ModelExternalViewer.Instance.AddNewCameraPositionInCurrentPOI();

            }
            ViewExternalViewer.Instance.SetTreeViewNodeState();
            // The extra frame lets loaded objects settle before the reflection probe refresh and
            // limit recalculation.
            yield return new WaitForEndOfFrame();
            AbstractControler.AbstractInstance.RefreshReflectionProb();
            RecalculateLimits();
            CameraManager.Instance.UnFreezeCamRender();
            if (addThumbnail)
            {
                Debug.Log("We are update thumbnail of the new poi , by updating it we alson handle the creation");
                ModelExternalViewer.Instance.UpdateThumbnailCurrentPOI();
            }
            // Serialization and upload happen after the optional thumbnail update, so the data
            // sent includes it.
            if (forceSendData) {
                ModelExternalViewer.Instance.SendSerializedSceneOnDatakitServer();

            }

            if (GlobalModelManager.Instance.IsUserLog())
            {
                ViewExternalViewer.Instance.ForceOpenCorrespondingTabInToolMenu(ModelExternalViewer.Instance.GetFirstAnimationTypeFindInPOI(CurrentPOI));
            }
            ModelExternalViewer.Instance.UpdateToolPanelWithCurrentModelPOIValue(CurrentPOI);
        }
        Debug.Log("CurrentPOI.m_scene3DModel.m_animations.Count " + CurrentPOI.m_scene3DModel.m_animations.Count);
        // The following steps run even when the POI did not change. The callback is the last step.
        BackupCurrentPOI();

        m_isPaused = false;

        if (m_poisModel.Count > 0 && m_currentPOIindex >= 0 && IsScene3D())
        {
            m_cameraManager.SetModelSceneCamera(CurrentPOI.m_sceneCameraModel);
        }

        ViewExternalViewer.Instance.UpdateAllSettingsPanels();
        ViewExternalViewer.Instance.UpdateTreeView();
        ViewExternalViewer.Instance.ResetFooterControl();
        ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);

        if (endCallback != null)
            endCallback();
    }

    /// <summary>
    /// Reloads the target POI without playing its animations and skips all editor and tool-panel
    /// work. SetPOI starts it next to SetPOICoroutine.
    /// </summary>
    IEnumerator SetPOIExternalViewerForVRCoroutine(int newIndex, bool force = false)
    {
        if (newIndex != m_currentPOIindex || force)
        {
            if (m_currentPOIindex > -1 && !force)
            {
                KillAnimationsCurrentPoi();
          
            }

            yield return new WaitForEndOfFrame();
            m_cameraManager.SetModelSceneCamera(CurrentPOI.m_sceneCameraModel);
            ModelSceneCamera.m_cameraPositionIndex = CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > 0 ? 0 : -1;

            CurrentPOI.m_scene3DModel.LoadObjectForLightAndSetTransformForAssemblyOnly();
            CurrentPOI.m_scene3DModel.LoadAndPlayAnims(true, false, false, false, true);
            CurrentPOI.m_scene3DModel.SetTransformSetters();

       
            yield return new WaitForEndOfFrame();
            AbstractControler.AbstractInstance.RefreshReflectionProb();
            RecalculateLimits();
        }
        BackupCurrentPOI();

        m_isPaused = false;
        if (m_poisModel.Count > 0 && m_currentPOIindex >= 0 && IsScene3D())
        {
            m_cameraManager.SetModelSceneCamera(CurrentPOI.m_sceneCameraModel);
        
        }

    }

    public bool HasCurrentPoiAnimations()
    {
        return CurrentPOI.m_scene3DModel.HasAnimations();
    }

    public bool HasAnimationsInPOIIndex(int index)
    {
        // Returns false, instead of throwing, for indices outside the list, including -1.
        return (m_poisModel.Count > 0 && index >= 0 && index < m_poisModel.Count && m_poisModel[index].m_scene3DModel.HasAnimations()) ;
    }

    public void BackupCurrentPOI()
    {
        if (CurrentPOI != null)
        {
            // For index -1, the default state is what gets snapshotted.
            m_backupCurrentPOI = new ModelScenePOI(CurrentPOI);
            Debug.Log("Count " + m_backupCurrentPOI.m_scene3DModel.m_animations.Count);
        }
    }

    /// <summary>
    /// Writes the snapshot back into the list slot at m_currentPOIindex, so it applies to list
    /// POIs. In editor mode, the back-end step first reverts special cases from the current, edited
    /// annotations.
    /// </summary>
    public void RestoreCurrentPOIFromBackUp()
    {
        if (m_backupCurrentPOI != null && CurrentPOI != null)
        {
            if (AbstractControler.IsEditorMode)
            {
                ModelBackEndStep backEndStep = GlobalModelManager.Instance.CurrentSequence.GetBackEndStepWithId(CurrentPOI.m_id);
                backEndStep.RevertSpecialCaseChangeFromBackup(CurrentPOI.m_scene3DModel._annotations);
            }

            m_poisModel[m_currentPOIindex] = null;    
            m_poisModel[m_currentPOIindex] = m_backupCurrentPOI;

        }
    }

    /// <summary>
    /// With -1, returns a copy of the first backed-up animation cast to a translate animation.
    /// Otherwise, returns the first exploded view animation linked to groupIndex with m_isInversed
    /// set, not copied, or null when none matches.
    /// </summary>
    public ModelScene3DAnimation GetAnimationsBackedUpForGroupIndex(int groupIndex = -1)
    {
        if (groupIndex == -1)
        {
            return new ModelScene3DTranslateAnimation((ModelScene3DTranslateAnimation) m_backupCurrentPOI.m_scene3DModel.m_animations[0]);
        }

        return m_backupCurrentPOI.m_scene3DModel.m_animations.Find(delegate (ModelScene3DAnimation animation) {
            return (animation as ModelScene3DExplodedViewAnimation) != null &&
             ((ModelScene3DExplodedViewAnimation)animation).m_groupLinkedIndex == groupIndex &&
             ((ModelScene3DExplodedViewAnimation)animation).m_isInversed == true;
        });
    }

    /// <summary>
    /// Targets the default state at index -1 and otherwise the current list POI. A missing
    /// ModelScene3D is created first.
    /// </summary>
    public void UpdateAnimation(List<ModelScene3DAnimation> anims)
    {
        if (m_currentPOIindex == -1)
        {
            if (m_defaultStateModel.m_scene3DModel == null)
                m_defaultStateModel.m_scene3DModel = new ModelScene3D();
            m_defaultStateModel.m_scene3DModel.UpdateAnimation(anims);
            return;
        }

        if (m_poisModel[m_currentPOIindex].m_scene3DModel == null)
            m_poisModel[m_currentPOIindex].m_scene3DModel = new ModelScene3D();
        m_poisModel[m_currentPOIindex].m_scene3DModel.UpdateAnimation(anims);
    }

    /// <summary>
    /// Plays the current list POI once, until ResetAllreadyPlayedAnimation or SetPOI clears the
    /// flag. In the preview version, opening the external viewer loads the animations without
    /// playing them.
    /// </summary>
    public void PlayAnimationIfNotAllreadyPlayed()
    {
        if (m_currentPOIindex >= 0 && m_poisModel[m_currentPOIindex] != null && !m_poisModel[m_currentPOIindex].allreadyPlayAnimation)
        {
            if (My3DplayerManager.Instance.IsPreviewVersion)
            {
                if (ControlerPreview.Instance.IsOpeningExternalViewer)
                {
                    m_poisModel[m_currentPOIindex].m_scene3DModel.LoadAndPlayAnims(true, false,false,false,false);
                }
                else
                {
                    m_poisModel[m_currentPOIindex].m_scene3DModel.LoadAndPlayAnims(true, true, false, false,false);
                }
            }
            else
            {
            
                m_poisModel[m_currentPOIindex].m_scene3DModel.LoadAndPlayAnims(true, true, false, false, false);
            }
            m_poisModel[m_currentPOIindex].allreadyPlayAnimation = true;
            // When nothing is left to play, the POI is marked done at once.
            if (!HasAnimationsToPlayInCurrentPoi())
                this.CurrentPOI.m_scene3DModel.DoneAnimation();
        }
    }

    public bool HasAnimationsToPlayInCurrentPoi()
    {
        if (CurrentPOI == null)
            return false;
        return CurrentPOI.m_scene3DModel.HasAnimationsToPlay();
    }

    public void ResetAllreadyPlayedAnimation()
    {
        CurrentPOI.allreadyPlayAnimation = false;
    }

    public void StopAnimation()
    {
        if (CurrentPOI != null)
            CurrentPOI.m_scene3DModel.StopAnimation();
    }

    public void KillAnimationsCurrentPoi()
    {
        if (CurrentPOI != null)
        CurrentPOI.m_scene3DModel.KillAllAnimations();
    }

    public void DeleteAnimationsCurrentPoi()
    {
        if (CurrentPOI != null)
            CurrentPOI.m_scene3DModel.DeleteAllAnimation();
    }

    public void KillRulerAnimationCurrentPoi()
    {
        if (CurrentPOI != null)
            CurrentPOI.m_scene3DModel.KillRulerAnimation();
    }

    public void PlayAnimationCurrentPOI()
    {
        CurrentPOI.m_scene3DModel.LoadAndPlayAnims(true);
    }

    public void PlayAnimationCurrentPoiToTime(bool isGoToMode = false, float time = -1f)
    {
        // Same pattern as PlayAnimationPoi's parameters: go-to mode and an optional time, with -1
        // as the default.
        CurrentPOI.m_scene3DModel.LoadAndPlayAnims(true, true, false, false, isGoToMode, time);
    }

    public void ForceAnimationCurrentPoiToEnd()
    {
        // Loads forward in go-to mode with playAnim false, moving the POI to its end state without
        // playback.
        CurrentPOI.m_scene3DModel.LoadAndPlayAnims(true, false, false, false, true);
    }

    /// <summary>
    /// The index is not bounds-checked. fwd chooses the direction, which SetPOICoroutine uses to
    /// move state backward.
    /// </summary>
    public void PlayAnimationPoi(int indexPoi, bool fwd = true, bool playAnim = true, bool isGoToMode = true, bool isFirstLoad = false)
    {
        m_poisModel[indexPoi].m_scene3DModel.LoadAndPlayAnims(fwd, playAnim, isFirstLoad, true, isGoToMode);
    }

    public void PauseAnimation()
    {
        CurrentPOI.m_scene3DModel.PauseAnimation();
        m_isPaused = true;
    }

    /// <summary>
    /// Stops, clears the played flag and unpauses, so the current POI can play again from the
    /// start.
    /// </summary>
    public void RestartAnimation()
    {
        m_isPaused = false;
        StopAnimation();
        ResetAllreadyPlayedAnimation();
        CurrentPOI.m_scene3DModel.UnPauseAnimation();
    }

    public void UnPauseAnimation()
    {
        m_isPaused = false;
        CurrentPOI.m_scene3DModel.UnPauseAnimation();
    }

    /// <summary>
    /// Sets the paused flag even when there is no current POI.
    /// </summary>
    public void DoneAnimation()
    {
        m_isPaused = true;
        if (CurrentPOI != null)
            CurrentPOI.m_scene3DModel.DoneAnimation();
    }

    void PlayAllTransparencyAnimationWith0DelayAnd0Duration()
    {
        CurrentPOI.m_scene3DModel.PlayAllTransparencyAnimationWith0DelayAnd0Duration();
    }

    /// <summary>
    /// Initialises animations only on POIs that have any.
    /// </summary>
    public void InitAnims()
    {
        for (int i = 0; i < m_poisModel.Count; i++)
        {
            if (HasAnimationsInPOIIndex(i))
                m_poisModel[i].m_scene3DModel.InitAnimations();
        }
    }

    /// <summary>
    /// Walks back from the current POI to POI 0 and stops at the first POI that returns a previous
    /// cross-section animation. Only the current POI gets the true flag. With none found, a
    /// GlobalTransformSetter on POI 0 with the same forward axis supplies the position. A found
    /// animation counts only if its axis matches; otherwise the current animation's start position
    /// is returned. POI 0 must exist.
    /// </summary>
    public Vector3 FindPreviousCrossSectionAnimationEndPosition(ModelScene3DCrossSectionAnimation currentAnimation)
    {
        ModelScene3DCrossSectionAnimation previousCrossSectionAnimation = null;
        for (int i = m_currentPOIindex; i >= 0 && previousCrossSectionAnimation == null; i--)
        {
            if (HasAnimationsInPOIIndex(i))
            {
                previousCrossSectionAnimation = m_poisModel[i].m_scene3DModel.FindPreviousCrossSectionAnimationForAnimation(currentAnimation, (i == m_currentPOIindex));
            }
        }
        if (previousCrossSectionAnimation == null && m_poisModel[0].m_scene3DModel.m_transformSetters.Count > 0)
        {
            GlobalTransformSetter globalSetter = m_poisModel[0].m_scene3DModel.m_transformSetters.Find(delegate (TransformSetter setter) {
                return setter is GlobalTransformSetter &&
                 ((GlobalTransformSetter)setter)._crossSectionAxisFwd == currentAnimation.m_forwardAxis;
            }) as GlobalTransformSetter;
            if (globalSetter != null)
                return globalSetter._crossSectionPosition;
        }
        if (previousCrossSectionAnimation != null && previousCrossSectionAnimation.m_forwardAxis == currentAnimation.m_forwardAxis)
            return previousCrossSectionAnimation.m_finalPosition;
        return currentAnimation.m_startPosition;
    }

    public List<ModelScene3DAnimation> GetAllAnimationsOfTypeInCurrentPoi(AnimationType type)
    {
        return CurrentPOI.m_scene3DModel.GetAllAnimationsForAnAnimationType(type);
    }

    public bool ExistsAnimationsOfTypeInCurrentPoi(AnimationType type)
    {
        if(CurrentPOI.m_scene3DModel.GetAllAnimationsForAnAnimationType(type).Count>0)
            return true;
        else 
            return false;
    }

    /// <summary>
    /// Transform setters are kept on POI 0 only, for both setting and applying alpha.
    /// </summary>
    public void InitTransformSetters()
    {
        if (m_poisModel != null && m_poisModel.Count > 0)
            m_poisModel[0].m_scene3DModel.SetTransformSetters();
    }

    public void ApplyTransformSetterAlphaForObject(string gameobjectName)
    {
        if (m_poisModel != null && m_poisModel.Count > 0)
            m_poisModel[0].m_scene3DModel.SetTransformAlphaOnGameObject(gameobjectName);
    }

    public ModelLimits GetCurrentModelLimits()
    {
        if (m_currentPOIindex == -1)
        {
            return m_defaultStateModel.GetModelLimits();
        }

        return m_poisModel[m_currentPOIindex].GetModelLimits();
    }

    /// <summary>
    /// The default state's limits are always recalculated; the current POI's limits only when it is
    /// a list entry.
    /// </summary>
    public void RecalculateLimits()
    {
        m_defaultStateModel.RecalculateLimits();
        if(m_currentPOIindex!=-1)
            m_poisModel[m_currentPOIindex].RecalculateLimits();
    }

    /// <summary>
    /// Keyed by game object path. Dictionary.Add throws on a duplicate path, and the getter returns
    /// null for an unknown one.
    /// </summary>
    Dictionary<string, List<Metadata>> _metadatas = new Dictionary<string, List<Metadata>>();
    public void AddMetadata(string gameObjectPath, List<Metadata> metadatas)
    {
        _metadatas.Add(gameObjectPath, metadatas);
    }

    public List<Metadata> GetMetadataForObject(string gameObjectPath) {
        List<Metadata> metadatas = null;
        _metadatas.TryGetValue(gameObjectPath, out metadatas);
        return metadatas;
    }

    public bool HasMetadaFoGameObjectPath(string gameObjectPath) {
        return _metadatas.ContainsKey(gameObjectPath);
    }

    /// <summary>
    /// The empty namespace mapping drops the xmlns attributes, and the XML declaration is omitted.
    /// The text is read back from the start of the memory stream.
    /// </summary>
    public string SerializeXML()
    {
        MemoryStream memoryStream = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(typeof(ModelScene), new XmlRootAttribute("Scene"));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");
        XmlWriterSettings setting = new XmlWriterSettings();
        setting.OmitXmlDeclaration = true;
        setting.Encoding = System.Text.Encoding.UTF8;
        XmlWriter xmlWriter = XmlWriter.Create(memoryStream, setting);
        xs.Serialize(xmlWriter, this, ns);
        memoryStream.Position = 0;

        using (StreamReader streamReader = new StreamReader(memoryStream))
        {
            return streamReader.ReadToEnd();
        }
    }

    /// <summary>
    /// Cleans special characters, then relies on the class's XmlRoot "Scene" mapping.
    /// </summary>
    public static ModelScene LoadFromText(string text)
    {
        text = Utils.GetCleanedSpecialCharacterString(text);
        XmlSerializer serial = new XmlSerializer(typeof(ModelScene));
        return serial.Deserialize(new StringReader(text)) as ModelScene;
    }

    /// <summary>
    /// Takes the first non-empty element named Scene at any depth and parses it by hand. A
    /// self-closing Scene is skipped; if no Scene is found, an error is logged and null returned.
    /// </summary>
    static public ModelScene ManualLoadFromText(string text)
    {
        text = Utils.GetCleanedSpecialCharacterString(text);
        using (XmlReader reader = XmlReader.Create(new StringReader(text)))
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.Name == "Scene")
                        {
                            return ParseXml(reader);
                        }
                    }
                }
            }
            Debug.LogError("No root Found In xml !");
        }
        return null;
    }

    /// <summary>
    /// Null members are left out, and UnityTypeConverter handles Unity types.
    /// </summary>
    public string SerializeJson() {

        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.NullValueHandling = NullValueHandling.Ignore;
        settings.Converters.Add(new UnityTypeConverter());
        string json= JsonConvert.SerializeObject(this, settings);

        return json;
    }

    /// <summary>
    /// Any failure is logged with the input text and gives null, not an exception.
    /// </summary>
    public static ModelScene DeserializeJson(string json) {
        try
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.Converters.Add(new UnityTypeConverter());
            return JsonConvert.DeserializeObject<ModelScene>(json, settings);

        }
        catch {

            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    /// <summary>
    /// Cleans the default state and every POI; a null default state or list is skipped.
    /// </summary>
    public void CleanBeforeSend()
    {
        if (m_defaultStateModel != null)
        {
            m_defaultStateModel.CleanDefaultState();
        }

        if (m_poisModel != null && m_poisModel.Count > 0)
        {
            foreach(var poi in m_poisModel)
                poi.Clean();
        }
    }

    /// <summary>
    /// The reader is positioned on the Scene start tag at depth d. The first loop steps into its
    /// content, and the second runs until the reader is back at depth d. POIs only creates the
    /// list, so its POI children are handled as the loop continues. Empty elements are skipped: a
    /// self-closing POIs leaves the list null, and POI entries need POIs seen first. Unknown
    /// elements are logged, but their children are still walked.
    /// </summary>
    private static ModelScene ParseXml(XmlReader reader)
    {
        ModelScene model = new ModelScene();

        int depth = reader.Depth;
        // avance au prochain element interessant
        while (reader.Depth == depth)
            reader.Read();

        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (!reader.IsEmptyElement)
                {
     
                    switch (reader.Name)
                    {
                        case "DefaultState":
                            model.m_defaultStateModel = ModelScenePOI.ParseXml(reader);
                            break;
                        case "POIs":
                            if (model.m_poisModel == null)
                                model.m_poisModel = new List<ModelScenePOI>();
                            break;
                        case "POI":
                            model.m_poisModel.Add(ModelScenePOI.ParseXml(reader));
                            break;
                        default:
                            Debug.LogWarning("reader.Name not found "+ reader.Name);
                            break;

                    }
                }
            }
            reader.Read();
        }

        return model;
    }

    public void ShowSceneObjects()
    {
        CurrentPOI.m_scene3DModel.ShowSceneObjects();
    }

    public void HideSceneObjects()
    {
        CurrentPOI.m_scene3DModel.HideSceneObjects();
    }

}
