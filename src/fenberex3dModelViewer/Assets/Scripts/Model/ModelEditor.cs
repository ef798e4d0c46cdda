/*
 * Runs the editor-side model: it loads a scene of steps (POIs) and a default state, keeps them in
 * step with the backend sequence held by GlobalModelManager, and edits steps, media, annotations
 * and camera positions. LoadModels clears state, asks the backend for the sequence in step editor
 * mode, and requests the XML step list. LoadFirstModelScene parses that list. FinishLoadModelScene
 * then waits on _modelReady outside model viewer mode, merges backend step data into the POIs, and
 * calls LoadAndPrepareResources. That builds the 3D scene from the default state, and
 * LoadingFinished, subscribed to "_LOADING_FINISHED_", completes setup on its first run. The
 * shared state is m_scene, _poiToLoad, _modelReady and _isFirstTimeFinished.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class ModelEditor : AbstractModel

{
    /// <summary>
    /// Backing field for the lazily created singleton; only the Instance getter assigns it.
    /// </summary>
    protected static ModelEditor instance;
    #region accessor
    /// <summary>
    /// Outside editor mode this logs an error and returns null, so callers in preview or external
    /// viewer modes get nothing. Otherwise the first access creates a "ModelEditor" GameObject,
    /// adds this component to it and runs InitInstance once.
    /// </summary>
    public static ModelEditor Instance
    {
        get
        {
            if (AbstractControler.IsEditorMode == false)
            {
                Debug.LogError("Pas d'appel du ModelEditor quand on est en mode preview ou en external viewer!");
                return null;
            }
            if (instance == null)
            {
                GameObject goModel = new GameObject("ModelEditor");
                instance = goModel.AddComponent<ModelEditor>();
                instance.InitInstance();
            }
            return instance;
        }
    }
    #endregion
    
    /// <summary>
    /// Id of the step to display once loading ends. LoadModels sets it to "0", and LoadingFinished
    /// skips the step change when it is empty.
    /// </summary>
    private string _poiToLoad = "";
    /// <summary>
    /// Stays true until the first LoadingFinished does the full setup; SetBackToFirstTimeLoad
    /// re-arms it so the next load does the full setup again.
    /// </summary>
    private bool _isFirstTimeFinished = true;
    /// <summary>
    /// Set by ModelBackendReceived when the backend sequence arrives; WaitBackEndDataAndFinishLoad
    /// polls it once per frame. LoadModels clears it only in step editor mode.
    /// </summary>
    private bool _modelReady = false;
    /// <summary>
    /// Gives the editor fixed project and sequence names and subscribes the three loading and
    /// animation handlers.
    /// </summary>
    protected override void InitInstance()
    {
        base.InitInstance();
        _projectName = "EditorProject";
        _sequenceName = "EditorSequence";
        // ça c'est pour en mode play si l'item a partir d'un arbrevoit déclenché l'autres items
        Messenger.AddListener("_ANIMATION_STEP_ENDED", EndLastAnimationPOI);
        Messenger.AddListener("_LOADING_FINISHED_", LoadingFinished);
        Messenger.AddListener("_LOADING_ASYNC_SEQUENTIAL_FINISHED_", LoadingAsyncSequentialFinished);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // ça c'est pour en mode play si l'item a partir d'un arbrevoit déclenché l'autres items
        if (Messenger.eventTable.ContainsKey("_ANIMATION_STEP_ENDED"))
        {
            Messenger.RemoveListener("_ANIMATION_STEP_ENDED", EndLastAnimationPOI);
        }
        if (Messenger.eventTable.ContainsKey("_LOADING_FINISHED_"))
        {
            Messenger.RemoveListener("_LOADING_FINISHED_", LoadingFinished);
        }
        Messenger.RemoveListener("_LOADING_ASYNC_SEQUENTIAL_FINISHED_", LoadingAsyncSequentialFinished);
    }

    #region managescene

    /// <summary>
    /// Clears the scene and the static default states before the base reset, so the next load
    /// starts without stale POI data.
    /// </summary>
    public override void ResetAll(bool isOnDestroy = false)
    {
        m_scene = null;
        ModelScenePOI.ResetDefaultStates(); // make static fields clean
        base.ResetAll(isOnDestroy);
    }


    public void SetBackToFirstTimeLoad()
    {
        _isFirstTimeFinished = true;
    }

    /// <summary>
    /// Will load the project and sequence keep in Globalmodelmanager.
    /// </summary>
    public void LoadGlobalModelCurrentSequence()
    {
        // Reloads using the project and sequence ids already stored in GlobalModelManager; the
        // project id is passed as the player id.
        ResetAll();

        Debug.Log(GlobalModelManager.Instance.ProjectId);
        Debug.Log(GlobalModelManager.Instance.SequenceId);
        LoadModels(GlobalModelManager.Instance.ProjectId, GlobalModelManager.Instance.SequenceId);
    }

    /// <summary>
    /// Load it from the backend everytime
    /// </summary>
    public void LoadModels(string playerId, string sequenceId)
    {
        ResetAll();

        // LoadingFinished removes its own subscription, so a later load re-adds it here. The check
        // only looks for any handler on the event, which avoids a double subscription.
        if (!Messenger.eventTable.ContainsKey("_LOADING_FINISHED_"))
        {
            Messenger.AddListener("_LOADING_FINISHED_", LoadingFinished);
        }
        GlobalModelManager.Instance.SetPlayerId(playerId);
        GlobalModelManager.Instance.SetSequenceId(sequenceId);

        // Loading shows the step with id "0" once the scene is ready.
        this._poiToLoad = "0";

        // In step editor mode the backend sequence is fetched while the XML loads;
        // WaitBackEndDataAndFinishLoad will not continue until it has arrived.
        if (AbstractControler.IsStepEditorMode)
        {
            _modelReady = false;
            GetModelBackEndForSequence();
        }

        // ResetAll above set m_scene to null, so the XML step list is requested and
        // LoadFirstModelScene receives it.
        if (m_scene == null)
        {
            GlobalModelManager.Instance.GetXMLStepsListForCurrentPlayerAndSequence(LoadFirstModelScene);
        }
    }

    /// <summary>
    /// Receives the scene XML text. In model viewer mode it finishes loading at once with the
    /// parsed default state. Otherwise it only broadcasts "_DOWNLOAD_AND_EXTRACT_FINISHED_", and
    /// FinishLoadModelScene runs when called.
    /// </summary>
    private void LoadFirstModelScene(string scene)
    {
        _time = Time.realtimeSinceStartup;

        Debug.Log("ModelEditor LoadFirstModelScene ");
        m_scene = ModelScene.ManualLoadFromText(scene);

        Debug.Log("Load manual ModelScene From text " + (Time.realtimeSinceStartup - _time));
        if (AbstractControler.IsModelViewerMode)
        {
            FinishLoadModelScene(m_scene?.m_defaultStateModel);
        }
        else
        {
            Messenger.Broadcast("_DOWNLOAD_AND_EXTRACT_FINISHED_");
        }
    }

    /// <summary>
    /// When a default state is passed, it replaces the scene's and LoadAndPrepareResources switches
    /// straight to the step (allreadyLoaded true). Without one, the 3D scene is first built from
    /// the default state. Outside model viewer mode the work runs in a coroutine hosted by
    /// ResourcesManager.
    /// </summary>
    public void FinishLoadModelScene(ModelScenePOI defaultTemp = null)
    {
        if (AbstractControler.IsModelViewerMode)
        {
            if (defaultTemp != null)
            {
                m_scene.m_defaultStateModel = defaultTemp;
                LoadAndPrepareResources(_poiToLoad, true);
                return;
            }
            LoadAndPrepareResources(_poiToLoad);
        }
        else
        {
            //note not in a loading finished messenger
            ResourcesManager.Instance.StartCoroutine(WaitBackEndDataAndFinishLoad(defaultTemp));
        }
    }

    /// <summary>
    /// Waits one frame at a time until the backend sequence has arrived. It then sorts the backend
    /// steps and copies their data onto the matching POIs, and waits for the old-animation
    /// conversion to finish. The same branching as FinishLoadModelScene follows, so resources are
    /// prepared only on converted, backend-synced POIs.
    /// </summary>
    private IEnumerator WaitBackEndDataAndFinishLoad(ModelScenePOI defaultTemp)
    {
        while (!_modelReady)
        {
            yield return new WaitForEndOfFrame();
        }
        Debug.Log(GlobalModelManager.Instance.CurrentSequence);

        GlobalModelManager.Instance.CurrentSequence.SortStepsById();
        UpdateAllPoiWithBackEndSteps();
        yield return m_scene.ConvertOldAnimationSystemCoroutine();
        if (defaultTemp != null)
        {
            m_scene.m_defaultStateModel = defaultTemp;
            LoadAndPrepareResources(_poiToLoad, true);
        }
        else
        {
            LoadAndPrepareResources(_poiToLoad);
        }
    }

    #endregion
 
    #region DefaultState

    /// <summary>
    /// Starts a fresh default state for the given model. LoadAndPrepareResources with its defaults
    /// takes the first-load branch, which builds the 3D scene from that default state.
    /// </summary>
    public void CreateNewDefaultStateAndLoad(string modelId)
    {
        _sequenceName = "";
        ResetAll();
        CreateNewDefaultState(modelId);
        LoadAndPrepareResources();
    }

    public void EditDefaultStateAndLoad(string modelId, string defautstate)
    {
        _sequenceName = "";
        ResetAll();
        EditDefaultState(modelId, defautstate);
        LoadAndPrepareResources();
    }

    /// <summary>
    /// An empty fragment falls back to a new default state. Otherwise fragment F is parsed as
    /// &lt;?xml version="1.0"?&gt;&lt;DefaultState&gt;F&lt;/DefaultState&gt;, the reverse of the
    /// quoting done in GetDefaultStateFrag.
    /// </summary>
    private void EditDefaultState(string modelId, string defaultstate)
    {
        if (string.IsNullOrEmpty(defaultstate))
        {
            Debug.LogWarning("Current default state is null, it shouldn't be null, to avoid error, we create a new one");
            CreateNewDefaultState(modelId);
            return;
        }
        m_scene = new ModelScene();
        m_scene.m_defaultStateModel = ModelScenePOI.LoadFromText("<?xml version=\"1.0\"?><DefaultState>" +defaultstate + "</DefaultState>");
        // The parsed state must hold at least one model source; the first one is pointed at
        // modelId for both id and file name.
        m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources[0].m_id = modelId;
        m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources[0].m_fileName = modelId;
        m_scene.m_poisModel = new List<ModelScenePOI>();
        m_scene.m_poisModel.Clear();
    }

    /// <summary>
    /// The unit change is pushed to the backend only in step editor mode and only once a default
    /// state exists.
    /// </summary>
    public override void SetDefaultStateMeasureUnit(MeasureUnit unit)
    {
        base.SetDefaultStateMeasureUnit(unit);
        if(m_scene != null && m_scene.m_defaultStateModel != null && AbstractControler.IsStepEditorMode)
        {
            SendDefaultStateToBackEnd();
        }
    }

    #endregion

    #region Editor
    public void UpdateBackUpPoi()
    {
        m_scene.BackupCurrentPOI();
    }

    /// <summary>
    /// Clears the played-animation record first so PlayAnimation replays the current step from the
    /// start.
    /// </summary>
    public void RestartAnimation()
    {
        ResetAllreadyPlayedAnimation();
        PlayAnimation();
    }

    public void UpdateAnimation(List<ModelScene3DAnimation> anims)
    {
        m_scene.UpdateAnimation(anims);
    }

    public ModelScene3DEditorStepInfo GetCurrentEditorAnimationInfo()
    {
        return m_scene.CurrentPOI.m_scene3DModel.m_Editorobjects;
    }

    /// <summary>
    /// Replaces the current step's editor info with an empty instance; nothing is sent to the
    /// backend here.
    /// </summary>
    public void DeleteCurrentEditorAnimationInfo()
    {
        m_scene.CurrentPOI.m_scene3DModel.m_Editorobjects = new ModelScene3DEditorStepInfo();
    }

    #endregion Editor

    #region Annotation

    /// <summary>
    /// The annotation methods below act on the current POI's 3D model only. They need a loaded
    /// scene with a current POI and do not save anything.
    /// </summary>
    public void AddNewAnnotationToCurrentPOI(ModelBackEndAnnotation newAnnotation)
    {
        m_scene.CurrentPOI.m_scene3DModel.AddNewAnnotation(newAnnotation);
    }

    public void RemoveAnnotationFromCurrentPOI(string annotationId)
    {
        m_scene.CurrentPOI.m_scene3DModel.RemoveAnnotation(annotationId);
    }

    public string GetAnnotationTextForId(string id)
    {
        return m_scene.CurrentPOI.m_scene3DModel.GetAnnotationTextForId(id);
    }

    public void UpdateMessageAnnotation(string id, string message)
    {
        m_scene.CurrentPOI.m_scene3DModel.UpdateMessageAnnotation(id, message);
    }

    #endregion Annotation

    public void SetTransformAssemblyInDefaultState(Vector3 position, Vector3 orientation, Vector3 scale)
    {
        Scene.m_defaultStateModel.m_scene3DModel.SetTransformAssembly(position, orientation, scale);
    }

    #region BackEnd and Media

    private void GetModelBackEndForSequence()
    {
        GlobalModelManager.Instance.GetCurrentSequence(ModelBackendReceived);
    }

    /// <summary>
    /// The sequence argument is not read; the data is taken later from
    /// GlobalModelManager.CurrentSequence, and this only opens the gate for
    /// WaitBackEndDataAndFinishLoad.
    /// </summary>
    public void ModelBackendReceived(ModelBackEndSequence sequence)
    {
        _modelReady = true;
    }

    /// <summary>
    /// Shows the spinner and asks the backend to create a step at the given index.
    /// DeserializeAndAddNewPoi handles the reply and hides the spinner.
    /// </summary>
    public void CreateNewPoiBackEnd(int indexToInsert)
    {
        //show loading spinner
        AbstractView.AbstractInstance.ShowLightLoadingScreen();
        ResourcesManager.backendCommunicator.CreateStep(SequenceId, indexToInsert, DeserializeAndAddNewPoi);
    }

    private void DeletePoiBackEnd(string indexToDelete, Callback callback = null)
    {
        ResourcesManager.backendCommunicator.DeleteStep(SequenceId, indexToDelete, callback);
    }

    /// <summary>
    /// Builds the local POI for a newly created backend step. The step is given the insert index as
    /// its id and a localized name numbered after the existing POIs: with 3 POIs it becomes "Step
    /// #4". It is then inserted into the backend sequence, which renumbers the following steps, and
    /// the sequence is sorted.
    /// </summary>
    private void DeserializeAndAddNewPoi(string newStepString, int indexToInsert)
    {
        ModelBackEndStep newStep = ModelBackEndStep.Deserialize(newStepString);
        newStep.Id = indexToInsert;
        newStep.name = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " #" + (m_scene.m_poisModel.Count + 1);

        GlobalModelManager.Instance.CurrentSequence.InsertNewStepAndUpdateId(newStep, indexToInsert);
        GlobalModelManager.Instance.CurrentSequence.SortStepsById();

        ModelScenePOI newStepPOI = new ModelScenePOI();
        newStepPOI.m_id = newStep.id.ToString();
        newStepPOI.UpdatePoiWithBackEndStep(newStep);

        //copy the transform setter if it is the first step.
        if (indexToInsert == 1 && (m_scene.m_poisModel.Count > 0) && m_scene.m_poisModel[0].m_scene3DModel.m_transformSetters != null)
        {
            newStepPOI.m_scene3DModel.m_transformSetters = new List<TransformSetter>();

            foreach (TransformSetter tf in m_scene.m_poisModel[0].m_scene3DModel.m_transformSetters)
            {
                newStepPOI.m_scene3DModel.m_transformSetters.Add(new TransformSetter(tf));
            }

            newStepPOI.m_scene3DModel.m_objects = m_scene.m_poisModel[0].m_scene3DModel.GetAllScene3DObjectWithTransformSetter();

            m_scene.m_poisModel[0].m_scene3DModel.m_transformSetters.Clear();
        }

        //copy the color projection
        if (m_scene.m_poisModel.Count > 0)
        {
            if (m_scene.m_poisModel[0].m_sceneCameraModel.ModelProjectionType.m_value != 24f)
            {
                newStepPOI.m_sceneCameraModel.ModelProjectionType.m_value = m_scene.m_poisModel[0].m_sceneCameraModel.ModelProjectionType.m_value;
            }
            else if (m_scene.m_poisModel[m_scene.m_poisModel.Count - 1].m_sceneCameraModel.ModelProjectionType.m_value != 24f)
            {
                newStepPOI.m_sceneCameraModel.ModelProjectionType.m_value = m_scene.m_poisModel[m_scene.m_poisModel.Count - 1].m_sceneCameraModel.ModelProjectionType.m_value;
            }
        }

        m_scene.m_poisModel.Add(newStepPOI);

        // Re-syncs every POI with the renumbered backend steps. The new POI is still last in the
        // list, so the version stamp on the next line must run before the sort below.
        UpdateAllPoiWithBackEndSteps();
        m_scene.m_poisModel[m_scene.m_poisModel.Count - 1].m_scene3DModel.m_versionNumber = OldAnimationSystemConverter.m_currentVersionNumber; // new poi uses the current version

        // Reorders the POIs by _sortId and then uploads the whole sequence.
        m_scene.m_poisModel = m_scene.m_poisModel.OrderBy(poi => poi._sortId).ToList();
        UpdateAndSendModelBackEndForSequence();

        // Resets the panels and selects the new step in the footer and the scene.
        ViewEditor.Instance.ResetPanelsCurrentIndex();
        ViewEditor.Instance.UpdateFooterStepsAndSetCurrentStep(newStep.id);
        ChangePOIWithId(newStep.id.ToString(), true);

        AbstractView.AbstractInstance.HideLightLoadingScreen();
    }

    /// <summary>
    /// Deletes a step locally and on the backend. It first stops playback and moves to the first
    /// step so the deleted step is not the one displayed.
    /// </summary>
    public void DeletePoiAndSendModelBackEndForAllPois(string poiId, int indexToDelete)
    {
        StopAnimation();
        ChangePOIWithPoiPosition(0, false);//when we delete the current poi, recenter on first one

        // With a single POI, deleting it would leave an empty sequence. It is removed on both
        // sides and a replacement step is created at index 1.
        if (m_scene.m_poisModel.Count == 1)
        {
            DeletePoiBackEnd(poiId);
            GlobalModelManager.Instance.CurrentSequence.steps.Clear();
            m_scene.m_poisModel.Clear();
            CreateNewPoiBackEnd(1);
            return;
        }

        // Deleting the first step hands copies of its transform setters to the second POI, which
        // becomes the first.
        if (indexToDelete == 0 && m_scene.m_poisModel[0].m_scene3DModel.m_transformSetters != null)
        {
            m_scene.m_poisModel[1].m_scene3DModel.m_transformSetters = new List<TransformSetter>();
            foreach (TransformSetter tf in m_scene.m_poisModel[0].m_scene3DModel.m_transformSetters)
            {
                m_scene.m_poisModel[1].m_scene3DModel.m_transformSetters.Add(new TransformSetter(tf));
            }
        }

        // The backend model is renumbered and the local POI removed by id. Local POIs are then
        // refreshed from the renumbered steps, and the view moves to position 0 again because
        // indices have changed.
        GlobalModelManager.Instance.CurrentSequence.RemoveStepAndUpdateId(poiId);

        m_scene.m_poisModel.RemoveAll(poi => poi.m_id == poiId);

        UpdateAllPoiWithBackEndSteps();
        GlobalModelManager.Instance.CurrentSequence.SortStepsById();
        ViewEditor.Instance.ResetPanelsCurrentIndex();
        ViewEditor.Instance.InitStepFooter(); // update current footer ID index with -1
        ChangePOIWithPoiPosition(0, false);

        AbstractView.AbstractInstance.ShowLightLoadingScreen();

        // The full sequence is uploaded only in the delete callback, after the backend delete has
        // completed.
        DeletePoiBackEnd(poiId, () =>
        {
            AbstractView.AbstractInstance.HideLightLoadingScreen();
            UpdateAndSendModelBackEndForSequence();
        });
    }

    /// <summary>
    /// Copies POI data into the backend steps, then uploads the sequence; nothing happens without a
    /// loaded scene and POI list.
    /// </summary>
    public void UpdateAndSendModelBackEndForSequence()
    {
        if(m_scene != null && m_scene.m_poisModel != null)
        {
            UpdateAllBackEndStepsWithPois();
            SendModelBackEndForSequence();
        }
    }

    /// <summary>
    /// Same copy-and-upload, with a save notification and an optional callback for the returned
    /// sequence.
    /// </summary>
    public void UpdateAndSendModelBackEndForCurrentPoi(Callback<ModelBackEndSequence> callback = null)
    {
        ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_SavePOI");

        UpdateAllBackEndStepsWithPois();

        SendModelBackEndForSequence(callback);
    }

    public void SendModelBackEndForSequence(Callback<ModelBackEndSequence> callback = null)
    {
        GlobalModelManager.Instance.UpdateCurrentSequence(callback);
    }

    //No sync
    private void UpdateCurrentPOIMediaWithBackEndMedia()
    {
        // Refreshes only the current POI's media from the backend step with the same id; a POI
        // without a matching step is left alone.
        ModelBackEndStep stepWithId = GlobalModelManager.Instance.CurrentSequence.GetBackEndStepWithId(m_scene.CurrentPOI.m_id);
        if (stepWithId != null)
        {
            m_scene.CurrentPOI.UpdatePoiMediaWithBackEndStep(stepWithId);
        }
    }

    /// <summary>
    /// POIs are matched to backend steps by id; a POI with no matching step keeps its current data.
    /// </summary>
    private void UpdateAllPoiWithBackEndSteps()
    {
        if (m_scene != null && m_scene.m_poisModel != null)
        {
            ModelBackEndStep stepWithId = null;
            foreach (ModelScenePOI poi in m_scene.m_poisModel)
            {
                stepWithId = GlobalModelManager.Instance.CurrentSequence.GetBackEndStepWithId(poi.m_id);
                if (stepWithId != null)
                {
                    poi.UpdatePoiWithBackEndStep(stepWithId);
                }
            }
        }
    }

    private void UpdateAllBackEndStepsWithPois()
    {
        if (GlobalModelManager.Instance.CurrentSequence != null)
        {
            GlobalModelManager.Instance.CurrentSequence.UpdateAllBackEndStepsWithPois(m_scene);
        }
    }

    /// <summary>
    /// Sends the default state as the quoted fragment built by GetDefaultStateFrag.
    /// </summary>
    public override void SendDefaultStateToBackEnd(Callback<string> callback = null)
    {
        GlobalModelManager.Instance.UpdateDefaultStateForCurrentPlayer(GetDefaultStateFrag(), callback);
    }


    /// <summary>
    /// The backend model is updated first and the POI's media is then rebuilt from it, so the panel
    /// refresh shows the step's updated media list.
    /// </summary>
    public void RemoveMediaInCurrentPoi(string mediaId)
    {
        RemoveBackEndStepMediaInCurrentPOI(mediaId); // update the backend
        UpdateCurrentPOIMediaWithBackEndMedia(); // update the poi media to backend

        ViewEditor.Instance.UpdateCurrentPanel(true);
    }

    /// <summary>
    /// Deletes the media through GlobalModelManager and removes it from the current step. Nothing
    /// happens if the scene, current POI or matching step is missing.
    /// </summary>
    private void RemoveBackEndStepMediaInCurrentPOI(string mediaId)
    {
        if (m_scene != null && m_scene.m_poisModel != null && m_scene.CurrentPOI != null)
        {
            ModelBackEndStep stepWithId = GlobalModelManager.Instance.CurrentSequence.GetBackEndStepWithId(m_scene.CurrentPOI.m_id);
            if (stepWithId != null)
            {
                Debug.Log("RemoveMedia for media Id = " + mediaId);
                GlobalModelManager.Instance.DeleteMedia(mediaId);
                stepWithId.RemoveMedia(mediaId);
            }
        }
    }

    /// <summary>
    /// Only step editor mode opens the file dialog; the chosen media arrives in OnMediaReceive.
    /// </summary>
    public void AddNewMediaToCurrentPOI()
    {
        if (AbstractControler.IsStepEditorMode)
        {
            ExternDialControler.Instance.AskForAddMedia(Utils.BrowserFilterType.Media, OnMediaReceive);
        }
    }

    public void AddMediaFromPathToCurrentPOI(string pathMedia)
    {
        GlobalModelManager.Instance.CreateMedia(pathMedia, OnMediaReceive);
    }

    /// <summary>
    /// May be called repeatedly with upload progress, and a progress of -1 marks a failed upload.
    /// On failure it shows an error popup, removes the media from the step and refreshes the POI
    /// and an open media panel.
    /// </summary>
    public void OnMediaReceive(ModelBackEndAttachments media)
    {
        if(media.progress == -1) // in error
        {
            Debug.LogError("Error when uploading file " + media.name);
            ViewEditor.Instance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_ErrorUploadMedia", null, "INTERNALM3PSYSAZA_Close");

            GlobalModelManager.Instance.CurrentSequence.RemoveStepMedia(m_scene.CurrentPOI.m_id, media); //remove getMedia.
            UpdateCurrentPOIMediaWithBackEndMedia();
            if (ViewEditor.Instance.GetCurrentPanelOpen() == PropertyManagerViewEditor.Panel.Media)
            {
                ViewEditor.Instance.UpdateMediaPanel();
            }
        }
        else
        {
            // Otherwise the media is added or updated on the step. At progress 40 with the panel
            // closed, nothing else happens. At progress 100 with a storage id, the panel is
            // refreshed even if closed and the sequence is uploaded.
            GlobalModelManager.Instance.CurrentSequence.UpdateStepMedia(m_scene.CurrentPOI.m_id, media); //add the generated media, if it is already added, it will be updated
            UpdateCurrentPOIMediaWithBackEndMedia();
            if (ViewEditor.Instance.GetCurrentPanelOpen() == PropertyManagerViewEditor.Panel.Media
                || (media.progress == 100f && !string.IsNullOrEmpty(media.storageId)))
            {
                ViewEditor.Instance.UpdateMediaPanel();
                if (media.progress == 100f && !string.IsNullOrEmpty(media.storageId))
                {
                    UpdateAndSendModelBackEndForSequence();
                }
            }
        }
    }


    #endregion BackEnd and Media

    /// <summary>
    /// With allreadyLoaded false, it is the first pass: animations are converted here only in model
    /// viewer mode (the other path converts in WaitBackEndDataAndFinishLoad). Camera tweens are
    /// locked, and the 3D scene is built from the default state, with the unlock done in
    /// LoadingFinished. With true, it only switches to the step StepID.
    /// </summary>
    private void LoadAndPrepareResources(string StepID = "", bool allreadyLoaded = false)
    {
        if (!allreadyLoaded)
        {
            if (AbstractControler.IsModelViewerMode)
            {
                m_scene.ConvertOldAnimationSystem();
            }
            CameraManager.Instance.SetLockCamTweenerAll(true);
            m_scene.Init3DWithDefaultStateApply(true);
            return;
        }

        ChangePOIWithId(StepID, false);
    }

    /// <summary>
    /// After a sequential async load, the current POI's camera is reapplied.
    /// </summary>
    private void LoadingAsyncSequentialFinished()
    {
        if (m_scene != null && m_scene.CurrentPOI != null 
            && m_scene.CurrentPOI.m_sceneCameraModel != null)
        {
            CameraManager.Instance.SetModelSceneCamera(m_scene.CurrentPOI.m_sceneCameraModel, false);
        }
    }
    /// <summary>
    /// The first run unsubscribes itself and builds the selection list and scene objects, then
    /// checks units and applies the default state. The step change comes after that so the step's
    /// state lands on top of the default. Animations, transform setters and limits are initialised
    /// next, and completion is broadcast. Later runs only rebuild the selection list and the view's
    /// model; both paths refresh edge display.
    /// </summary>
    private void LoadingFinished()
    {
        if(_isFirstTimeFinished)
        {
            CameraManager.Instance.SetLockCamTweenerAll(false);
            Messenger.RemoveListener("_LOADING_FINISHED_", LoadingFinished);
            FillObject3DList(); // for selection
            InitScene3DObject();
            CheckUnitMeasure();
            _scene3d.LoadPOIState(m_scene.m_defaultStateModel.m_scene3DModel, true);

            ViewEditor.Instance.InitModel(_scene3d);

            if (_poiToLoad != "")
            {
                ChangePOIWithId(_poiToLoad, false);
            }
            m_scene.InitAnims();
            m_scene.InitTransformSetters();
            m_scene.RecalculateLimits();

            Messenger.Broadcast("_LOADING_EDITORMODEL_FINISHED_");
            _isFirstTimeFinished = false;
        }
        else
        {
            FillObject3DList(); // for selection
            ViewEditor.Instance.InitModel(_scene3d);
        }
        ControlerEditor.Instance.ShowHideEdge(My3DplayerManager.Instance.ShowEdge, true);
    }
    
    /// <summary>
    /// Applies the current POI's 3D state to the scene, passing false where LoadingFinished passes
    /// true for the default state.
    /// </summary>
    public void UpdateEditorScene3D()
    {
        if (m_scene != null && m_scene.CurrentPOI != null && m_scene.CurrentPOI.m_scene3DModel != null)
        {
            _scene3d.LoadPOIState(m_scene.CurrentPOI.m_scene3DModel, false);
        }
    }

    private void InitScene3DObject()
    {
        if(m_scene != null)
        {
            _scene3d.InitScene3DObjectEditor(m_scene);    
        }
    }

    public void ResetCurrentPOIObjectHighlightAndTransparency()
    {
        if(m_scene != null && m_scene.CurrentPOI != null && m_scene.CurrentPOI.m_scene3DModel != null)
        {
            _scene3d.ResetHighlightAndTransparency(m_scene.CurrentPOI.m_scene3DModel);
        }       
    }

    public void UpdateHighlightAndTransparency()
    {
        _scene3d.UpdateHighlightAndTransparency(m_scene.CurrentPOI.m_scene3DModel);
    }

    /// <summary>
    /// Returns the default state's camera, not the current step's.
    /// </summary>
    public ModelSceneCamera GetModelCamera()
    {
        return m_scene.m_defaultStateModel.m_sceneCameraModel;
    }


    /// <summary>
    /// True only when the current POI has at least one stored camera position.
    /// </summary>
    public bool IsActualPOIHaveCameraPos()
    {
        if (m_scene != null && m_scene.CurrentPOI != null && m_scene.CurrentPOI.m_sceneCameraModel != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Captures the live camera into slot 0 of the current POI's camera positions, creating the
    /// list or the position when absent; other slots are never written.
    /// </summary>
    public void UpdateModelCameraData(string attachedObjFullName = "", bool unfix = false)
    {
        Debug.Log("UpdateModelCameraData");
        if(m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions == null)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions = new List<ModelSceneCameraPosition>();
        }

        ModelSceneCameraPosition ModelSceneCameraPosition;
        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > 0)
        {
            ModelSceneCameraPosition = m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[0];
        } 
        else
        {
            ModelSceneCameraPosition = new ModelSceneCameraPosition();
        }

        ModelSceneCameraPosition.m_id = "0";
        ModelSceneCameraPosition.m_lId = "None";

        ModelSceneCameraPosition.m_cameraPosition = CameraManager.Instance.GetCamRelativePos();
        ModelSceneCameraPosition.m_cameraZoom = CameraManager.Instance.GetCamRelativeZoom();
        ModelSceneCameraPosition.m_ratio = Camera.main.aspect;

        // unfix drops the stored attachment, so the target is saved as an absolute position unless
        // a new object is given.
        if (unfix)
            ModelSceneCameraPosition.m_targetObjectName = string.Empty;

        // With no attachment, the target is stored as an absolute position. With an object, it is
        // stored as an offset from the object: target (5,0,0) with the object at (2,0,0) stores
        // (3,0,0). If the object is not found, the name is still kept but the target position is
        // left unchanged.
        if (attachedObjFullName == string.Empty && ModelSceneCameraPosition.m_targetObjectName == string.Empty)
        {
            ModelSceneCameraPosition.m_targetPosition = CameraManager.Instance.GetTgtPos();
        }
        else if (attachedObjFullName != string.Empty)
        {
            ModelSceneCameraPosition.m_targetObjectName = attachedObjFullName;
            GameObject attachedObj = GameObject.Find(attachedObjFullName);
            if (attachedObj != null)
            {
                ModelSceneCameraPosition.m_targetPosition = CameraManager.Instance.GetTgtPos() - attachedObj.transform.position;
            }
            else
            {
                Debug.Log("Obj not found!");
            }
        }
        else if (ModelSceneCameraPosition.m_targetObjectName != string.Empty)
        {
            GameObject attachedObj = GameObject.Find(ModelSceneCameraPosition.m_targetObjectName);
            if (attachedObj != null)
            {
                ModelSceneCameraPosition.m_targetPosition = CameraManager.Instance.GetTgtPos() - attachedObj.transform.position;
            }
            else
            {
                Debug.Log("Obj not found!");
            }
        }

        //save the new camera pos on current POI
        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > 0)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[0] = ModelSceneCameraPosition;
        }
        else
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Add(ModelSceneCameraPosition);
        }


        // Applies the updated camera to the view at once.
        CameraManager.Instance.SetModelSceneCamera(m_scene.CurrentPOI.m_sceneCameraModel, false);
        Debug.Log("SetModelSceneCamera " +  m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[0].m_cameraPosition);
    }
    
    /// <summary>
    /// Copies the default state and gives the copy its own list of copied objects, so
    /// CleanDefaultState works on those and not on the live default state's objects.
    /// </summary>
    private string GetDefaultStateFrag()
    {
        ModelScenePOI defaultStateTemp = new ModelScenePOI(m_scene.m_defaultStateModel);
        defaultStateTemp.m_scene3DModel.m_objects = new List<ModelScene3DObject>();
        foreach (ModelScene3DObject modelScene3DObject in m_scene.m_defaultStateModel.m_scene3DModel.m_objects)
        {
            defaultStateTemp.m_scene3DModel.m_objects.Add(new ModelScene3DObject(modelScene3DObject));
        }
        defaultStateTemp.CleanDefaultState();

        // Swaps the DefaultState root tags for double quotes, so <DefaultState>F</DefaultState>
        // becomes "F".
        return defaultStateTemp.GetXMLFragsDefaultState().Replace("<DefaultState>", "\"").Replace("</DefaultState>", "\"");
    }

    /// <summary>
    /// Returns the first model source that is a light, or null when there is none.
    /// </summary>
    public ModelScene3DLight GetModelLightInDefaultState()
    {
        return (ModelScene3DLight)m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Find(o => o is ModelScene3DLight);
    }
}
