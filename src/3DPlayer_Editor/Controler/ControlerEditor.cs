/*
 * Drives the editor scene: it routes user input and global Messenger events to the editor model
 * (ModelEditor) and view (ViewEditor) singletons. Awake initializes both language managers, caches
 * those singletons, creates the selection module and chooses a start path from My3DplayerManager's
 * version and mode flags. Loading then continues through events: a download-finished event edits
 * or creates a default state or finishes the step scene, and an editor-model-loaded event builds
 * the interface and may show a start popup. Public methods wrap POI, animation, selection, camera
 * and scene actions, often stopping animation or switching the property panel before the model
 * call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ControlerEditor : AbstractControler {

    /// <summary>
    /// Cached result of the Instance lookup; stays null until Instance is first read.
    /// </summary>
    private static ControlerEditor instance;

    public static ControlerEditor Instance
    {
        get
        {
            // The lookup needs a scene object named exactly "ControlerEditor". If none exists,
            // GameObject.Find returns null and the GetComponent call throws. A found instance is
            // reused on every later read.
            if (instance == null)
            {
                instance = GameObject.Find("ControlerEditor").GetComponent<ControlerEditor>();
            }
            return instance;
        }
    }

    private ModelEditor _modelEditor;
    private ViewEditor _viewEditor;

    /// <summary>
    /// Gives the base controller the editor model; this is null until Awake assigns _modelEditor.
    /// </summary>
    protected override AbstractModel AbstractModel {
        get {
            return _modelEditor;
        }
    }

    /// <summary>
    /// Filled in Start, which Unity runs after Awake. SwitchBetweenInputFiel reads it, so Tab
    /// navigation relies on Start having run.
    /// </summary>
    private EventSystem system;
    private void Start() {
        system = EventSystem.current;
    }

    protected override void Awake()
    {
        // The base Awake runs first, and both language managers are initialized before the model
        // and view singletons are fetched.
        base.Awake();
        InternalLangManager.Instance.Init();
        LangManager.Instance.Init();
        
        _modelEditor = ModelEditor.Instance;
        _viewEditor = ViewEditor.Instance;

        InstantiateComponentSelectionModule();

        StartEditorMode();
    }

#region Load Modes

    /// <summary>
    /// Acts only for the global version, or for a preview version whose first launch mode is
    /// ModelViewer; in any other case nothing is started here. Model viewer mode skips the sequence
    /// load and raises _DOWNLOAD_AND_EXTRACT_FINISHED_ itself, so DownloadAndExtractReceived
    /// continues the loading if that listener is already registered. For example, a preview version
    /// whose FirstModeLaunch is not ModelViewer falls through both branches.
    /// </summary>
    private void StartEditorMode() {
        if(My3DplayerManager.Instance.IsGlobalVersion || (My3DplayerManager.Instance.IsPreviewVersion && My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.ModelViewer)) {
            if(IsModelViewerMode) {
                if (My3DplayerManager.Instance.IsNewPlayer) {
                    Debug.Log("Start ModelViewer in New Player Mode with id " + My3DplayerManager.Instance.GetNewPlayerModelId());
                } else {
                    Debug.Log("Start ModelViewer with an exisiting player");
                }
                Messenger.Broadcast("_DOWNLOAD_AND_EXTRACT_FINISHED_");
                return;
            }
            if(IsStepEditorMode) {
                _modelEditor.LoadGlobalModelCurrentSequence();
            }
        }
    }
#endregion Load Modes

    protected override void GlobalInformationsReceived(ModelExternDial globalInfo) {
        base.GlobalInformationsReceived(globalInfo);
    }

    /// <summary>
    /// With no loading screen and no open window, L toggles the quality setting. While a window is
    /// open, Tab navigation between fields is handled instead.
    /// </summary>
    protected override void Update() {
        base.Update();
        if (!AbstractView.AbstractInstance.IsLoadingScreen) {
            if (!AbstractView.AbstractInstance.IsInsideAnyWindow()) {
                if (Input.GetKeyDown(KeyCode.L)) {
                    InverseQualitySetting();
                }
            } else if (!AbstractView.AbstractInstance.IsLoadingScreen) {
                SwitchBetweenInputFiel();
            }
        }
    }

    /// <summary>
    /// Shift+Tab moves to the Selectable found above the current one and Tab moves to the one
    /// below, using Unity's navigation links. If there is no selected object, or no neighbour in
    /// that direction, the selection stays as it is.
    /// </summary>
    private void SwitchBetweenInputFiel() {
        // Move the selection with tab key.
        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject != null) {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                if (next != null) {
                    system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
                }
            } else {
                Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                if (next != null) {
                    system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
                }
            }
        }
    }
    
    /// <summary>
    /// The base return logic runs before the global scene is opened.
    /// </summary>
    public override void BackToMainMenu() {
        base.BackToMainMenu();
        My3DplayerManager.Instance.OpenGlobalScene();
    }

    #region Messenger
    /// <summary>
    /// Each listener added here has a matching RemoveListener in DestroyEvents, with the same event
    /// string and method. Keep the two lists in step, or a destroyed controller stays subscribed.
    /// </summary>
    protected override void InitEvents() {
        base.InitEvents();
        Messenger.AddListener("_LOADING_EDITORMODEL_FINISHED_", EditorModelLoaded);
        Messenger.AddListener("_DOWNLOAD_AND_EXTRACT_FINISHED_", DownloadAndExtractReceived);
        Messenger.AddListener("_ANIMATION_STEP_ENDED", AnimationOfStepEnded);
        Messenger.AddListener("_ON_WINDOW_RESIZE_EVENT_", OnWindowResizeEvent);
        Messenger.AddListener("_ON_CAMERA_END_MOUVEMENT_", OnCameraEndMouvement);
    }
    protected override void DestroyEvents() {
        base.DestroyEvents();
        Messenger.RemoveListener("_LOADING_EDITORMODEL_FINISHED_", EditorModelLoaded);
        Messenger.RemoveListener("_DOWNLOAD_AND_EXTRACT_FINISHED_", DownloadAndExtractReceived);
        Messenger.RemoveListener("_ANIMATION_STEP_ENDED", AnimationOfStepEnded);
        Messenger.RemoveListener("_ON_WINDOW_RESIZE_EVENT_", OnWindowResizeEvent);
        Messenger.RemoveListener("_ON_CAMERA_END_MOUVEMENT_", OnCameraEndMouvement);
    }

    /// <summary>
    /// Model viewer with an existing player: the default state is fetched, and EditDefaultState is
    /// called back with it. Model viewer with a new player: a fresh default state is created. Step
    /// editor mode: the already loaded scene is finished with a null argument.
    /// </summary>
    private void DownloadAndExtractReceived() {
        if (IsModelViewerMode) {
            if (!My3DplayerManager.Instance.IsNewPlayer) {
                GlobalModelManager.Instance.GetDefaultStateForCurrentPlayer(EditDefaultState);
            } else {
                CreateNewDefaultState();
            }
        } else if(IsStepEditorMode){
            _modelEditor.FinishLoadModelScene(null);
        }
    }
    /// <summary>
    /// The interface is initialized before any notification or popup. A pending sequence inversion
    /// takes priority, so the start popup is considered only when no inversion is pending. The
    /// popup also needs a new player coming from the model viewer.
    /// </summary>
    private void EditorModelLoaded() {
        _viewEditor.InitInterfaceModel();
        if (IsEditorMode) {
            if(IsModelViewerMode && My3DplayerManager.Instance.IsNewPlayer) {
                ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_ModelLoaded");
            }
            if (My3DplayerManager.Instance.InverseCurrentSequence) {
                My3DplayerManager.Instance.CheckInversion();
            }else if (My3DplayerManager.Instance.IsNewPlayer && My3DplayerManager.Instance.ComeFromModelViewer) {
                // PlayerPrefs decides whether the popup shows. If the key is missing, it is set to
                // 1 and the popup shows; a nonzero value shows it; 0 suppresses it. Ticking the
                // checkbox writes 0 through the callback below, so the next load skips the popup.
                if (!PlayerPrefs.HasKey("DisplayPopupStartEditor")) {
                    PlayerPrefs.SetInt("DisplayPopupStartEditor", 1);
                    _viewEditor.ShowMessagePopupStartWithCheckbox("INTERNALM3PSYSAZA_EverythingReady", "INTERNALM3PSYSAZA_StartEditorMessage", ClosePopupStartEditor, DoNotDisplatStartEditorPopupCheckboxCallback, false);
                } else if(PlayerPrefs.GetInt("DisplayPopupStartEditor") != 0) {
                    _viewEditor.ShowMessagePopupStartWithCheckbox("INTERNALM3PSYSAZA_EverythingReady", "INTERNALM3PSYSAZA_StartEditorMessage", ClosePopupStartEditor, DoNotDisplatStartEditorPopupCheckboxCallback, false);
                }
            }
        }
        InitReflectionProb();

        // Logs the seconds elapsed since the time stored in AbstractModel._time.
        Debug.Log("End Loading, elapsed time = " + (Time.realtimeSinceStartup - global::AbstractModel._time));

    }

    /// <summary>
    /// Closing the start popup needs no further action.
    /// </summary>
    private void ClosePopupStartEditor() { }
    /// <summary>
    /// Checked stores 0 (hide next time), unchecked stores 1 (show).
    /// </summary>
    private void DoNotDisplatStartEditorPopupCheckboxCallback(bool value) { PlayerPrefs.SetInt("DisplayPopupStartEditor", value ? 0 : 1); }
    private void CreateNewDefaultState() {
        Debug.Log("Create new default state");
        _modelEditor.CreateNewDefaultStateAndLoad(My3DplayerManager.Instance.GetNewPlayerModelId());
    }

    /// <summary>
    /// Callback for GetDefaultStateForCurrentPlayer; it pairs the received state string with the
    /// current JsonId.
    /// </summary>
    private void EditDefaultState(string defaultstate) {
        _modelEditor.EditDefaultStateAndLoad(GlobalModelManager.Instance.JsonId,defaultstate);
    }
#endregion Messenger
#region POI

#region Save POI
    public void SaveCurrentPOI(Callback<ModelBackEndSequence> callback = null) {
        ModelEditor.Instance.UpdateAndSendModelBackEndForCurrentPoi(callback);
    }

    /// <summary>
    /// The save is started with no callback, and the next POI is loaded right away without waiting
    /// for it.
    /// </summary>
    public void SaveCurrentPoiAndLoadPoiId(string poiId) {
        ModelEditor.Instance.UpdateAndSendModelBackEndForCurrentPoi(null);
        LoadPOI(poiId);
    }
    public void UpdateBackUpCurrentPoi() {
        _modelEditor.UpdateBackUpPoi();
    }
#endregion Save POI
#region Restore POI
    /// <summary>
    /// Animation is stopped both before the backup is restored and after the panel refresh.
    /// </summary>
    public void RestoreCurrentPoi() {
        StopAnimation();
        _modelEditor.Scene.RestoreCurrentPOIFromBackUp();
        _viewEditor.UpdateCurrentPanel(true);
        StopAnimation();
    }
    /// <summary>
    /// Discards unsaved edits to the current POI, then switches to the requested one.
    /// </summary>
    public void RestoreCurrentPoiAndLoadPoiId(string poiId) {
        RestoreCurrentPoi();
        LoadPOI(poiId);
    }
#endregion Restore POI
#region Load POI
    /// <summary>
    /// The property panel returns to Description and animation is stopped before the POI changes.
    /// </summary>
    public void LoadPOI(string poiId) {
        _viewEditor.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
        _modelEditor.StopAnimation();
        _modelEditor.ChangePOIWithId(poiId, true, null);
    }
#endregion Load POI
#region Create POI
    /// <summary>
    /// The index gives the position of the new POI, and playback is stopped before it is created.
    /// </summary>
    public void CreateNewPoiAtPosition(int index) {
        _modelEditor.StopAnimation();
        _modelEditor.CreateNewPoiBackEnd(index);
    }
    /// <summary>
    /// Unsaved changes on the current POI are dropped before the new POI is created.
    /// </summary>
    public void ResetCurrentPoiAndCreateNewPoiAtPosition(int index) {
        RestoreCurrentPoi();
        CreateNewPoiAtPosition(index);
    }
    /// <summary>
    /// The current POI save is started with no callback before the new POI is created.
    /// </summary>
    public void SaveCurrentPoiAndAddNewPoiAtPosition(int index) {
        _modelEditor.UpdateAndSendModelBackEndForCurrentPoi(null);
        CreateNewPoiAtPosition(index);
    }
#endregion Create POI
#region Delete POI
    /// <summary>
    /// The Description panel is opened before the model deletes the POI identified by both id and
    /// index.
    /// </summary>
    public void DeletePoi(string poiId, int index) {
        _viewEditor.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
        _modelEditor.DeletePoiAndSendModelBackEndForAllPois( poiId, index);
    }
#endregion Delete POI
#endregion POI
#region Animations

#region POI
    public void UpdateAnimations(List<ModelScene3DAnimation> anims) {
        _modelEditor.UpdateAnimation(anims);
    }
#endregion POI
#region Step
    /// <summary>
    /// Both arguments pass through unchanged; the default timeToPlayTo is -1.
    /// </summary>
    public void PlayAnimationCurrentPoi(bool isFastMode = false, float timeToPlayTo = -1) {
        _modelEditor.PlayAnimation(isFastMode, timeToPlayTo);
    }

    /// <summary>
    /// The model always stops. The property panel's end-of-animation state is updated only in step
    /// editor mode, which is the same rule AnimationOfStepEnded applies when playback ends by
    /// itself.
    /// </summary>
    public void StopAnimation() {
        _modelEditor.StopAnimation();
        if (IsStepEditorMode) {
            _viewEditor.PropertyManagerPlayEndAnimation();
        }
    }

    private void AnimationOfStepEnded() {
        if (IsStepEditorMode) {
            _viewEditor.PropertyManagerPlayEndAnimation();
        }
    }
    public void DeleteAnimationInfo() {
        _modelEditor.DeleteCurrentEditorAnimationInfo();
    }

    public ModelScene3DEditorStepInfo GetCurrentEditorAnimationInfo() {
        return _modelEditor.GetCurrentEditorAnimationInfo();
    }
#endregion Step


#endregion Animations

#region Element selection
    /// <summary>
    /// The previous selection is cleared first, so the list replaces the selection rather than
    /// adding to it. An empty list leaves nothing selected, and the tree view is still synced.
    /// </summary>
    public void ChangeSelectedObject(List<GameObject> gol) {
        DeselectAllSelectedObjects(true);
        foreach (GameObject go in gol) {
            _componentSelectionModule.AddToSelection(go, true);
        }
        SelectItemInTreeView();
    }

    /// <summary>
    /// Deselects in the module, clears its list, then clears the controller-level selection as
    /// well.
    /// </summary>
    public void EmptySelectedObject() {
        _componentSelectionModule.Deselect(true);
        _componentSelectionModule.ClearSelection();
        DeselectAllSelectedObjects(true);
    }
    public void ChangeSelection(Object3DElement.ObjectParam param) {
        _componentSelectionModule.ChangeSelection(param);
    }

    public void RemoveThisPartFromSelection(GameObject partname) {
        _componentSelectionModule.AddToSelection(partname, true);
        ReloadVirtualSelectedObject();
    }
    #endregion Element selection
    #region Element animation selection

    /// <summary>
    /// Every animation-selection member casts _componentSelectionModule to
    /// ComponentSelectionEditorModule. If the module created in Awake is not that type, the cast
    /// throws InvalidCastException.
    /// </summary>
    public Object3DElement AnimationSelectedObjects {
        get {
            return ((ComponentSelectionEditorModule)_componentSelectionModule).VirtualAnimatedObject;
        }
    }
    /// <summary>
    /// Replaces the animation selection with the given objects, then mirrors it in the animation
    /// tree view.
    /// </summary>
    public void ChangeAnimationSelectedObject(List<GameObject> gol) {
        DeselectAllAnimationSelectedObjects();
        foreach (GameObject go in gol) {
            ((ComponentSelectionEditorModule)_componentSelectionModule).AddToAnimationSelected(go);
        }
        AnimationSelectItemInTreeView();
    }

    /// <summary>
    /// Each selected element loses its highlight and joins the animation selection. The normal
    /// selection is then cleared and the combined animated object is rebuilt. With no selection,
    /// only the clearing and rebuild happen.
    /// </summary>
    public void AddAllSelectObjectsToAnimationSelectedObjects() {
        if (SelectedObjects != null && SelectedObjects.GetSelections().Count > 0) {
            foreach (Object3DElement element in SelectedObjects.GetSelections()) {
                ((Object3DElementEditor)element).SetHighlighted(false, true, false);
                ((ComponentSelectionEditorModule)_componentSelectionModule).AddToAnimationSelected(element);
            }
        }
        DeselectAllSelectedObjects(true);
        ReloadVirtualAnimationSelectedObject();
    }

    public void ReloadVirtualAnimationSelectedObject() {
        ((ComponentSelectionEditorModule)_componentSelectionModule).ReloadVirtualAnimatedObject();
    }

    /// <summary>
    /// Clears the animation selection before setting mdl, so mdl ends up as its only member.
    /// </summary>
    public void DeselectAllAnimationSelectedAndSelectObjects(Object3DElement mdl) {
        DeselectAllAnimationSelectedObjects();
        SetAnimationSelectedObject(mdl);
    }

    public void DeselectAllAnimationSelectedObjects() {
        AbstractView.AbstractInstance.DeselectAnimationAllTreeViewNode();
        ((ComponentSelectionEditorModule)_componentSelectionModule).DeselectAnimationSelected();
    }

    public void SetAnimationSelectedObject(Object3DElement mdl) {
        ((ComponentSelectionEditorModule)_componentSelectionModule).SetAnimationSelected(mdl);
    }

    /// <summary>
    /// The tree view is cleared before each animation-selected element is marked, so nodes outside
    /// the list end up unmarked.
    /// </summary>
    public void AnimationSelectItemInTreeView() {
        AbstractView.AbstractInstance.DeselectAnimationAllTreeViewNode();
        if (((ComponentSelectionEditorModule)_componentSelectionModule).GetAnimationSelectedList().Count > 0) {
            foreach (Object3DElement element in ((ComponentSelectionEditorModule)_componentSelectionModule).GetAnimationSelectedList()) {
                AbstractView.AbstractInstance.SelectAnimationTreeViewNode(element);
            }
        }
    }

    public void RemoveThisPartFromAnimation(GameObject partname) {
        ((ComponentSelectionEditorModule)_componentSelectionModule).AddToAnimationSelected(partname);
        ReloadVirtualAnimationSelectedObject();
    }
    /// <summary>
    /// Goes through the normal selection list, not the animation list, and removes each of those
    /// elements from the animation selection before rebuilding the animated object.
    /// </summary>
    public void RemoveSelectedItemFromAnimation() {
        foreach (Object3DElement element in _componentSelectionModule.GetSelectionList()) {
            ((ComponentSelectionEditorModule)_componentSelectionModule).RemoveToAnimationSelected(element);
        }
        ReloadVirtualAnimationSelectedObject();
    }
#endregion Element animation selection

#region Events
    /// <summary>
    /// A window resize repositions the right-click popup.
    /// </summary>
    public void OnWindowResizeEvent() {
        AbstractView.AbstractInstance.RepositionRightClickPopUp();
    }

    #region Camera
    /// <summary>
    /// Only in step editor mode: a notification is sent, then the camera data is updated through
    /// the same model call FixCameraOn uses, with an empty object name and unfix false.
    /// </summary>
    public void SaveCurrentCamPos() {
        if (IsStepEditorMode) {
            ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFCamPos");
            _modelEditor.UpdateModelCameraData("", false);
        }
    }

    public ModelScene3DLight GetDefaultStateModelLight() {
        return _modelEditor.GetModelLightInDefaultState();
    }
    public ModelSceneCamera GetModelCamera() {
        return _modelEditor.GetModelCamera();
    }
    public void FixCameraOn(string ObjectFullName, bool unfix = false) {
        _modelEditor.UpdateModelCameraData(ObjectFullName, unfix);
    }

    /// <summary>
    /// When the camera stops moving, playback is triggered only if the animation panel is closed
    /// and no sequence inversion is pending.
    /// </summary>
    private void OnCameraEndMouvement() {
        if (!ViewEditor.Instance.IsAnimationPanelOpen() && !My3DplayerManager.Instance.InverseCurrentSequence) {
            _modelEditor.PlayAnimationIfNotAllreadyPlayed();
        }
    }

    public void CenterToThisObject(GameObject partname) {
        CameraManager.Instance.CenterViewOn(partname.transform.position);
    }

    /// <summary>
    /// Centers the view on the point returned by the module's GetSelectionCenter.
    /// </summary>
    public void OnClickCenterToObject() {
        CameraManager.Instance.CenterViewOn(_componentSelectionModule.GetSelectionCenter());
    }
#endregion Camera
#endregion Events

#region Scene Change
    /// <summary>
    /// Nothing happens when the requested language is already the project's language. Otherwise
    /// UpdateCurrentSequence runs after the change completes.
    /// </summary>
    public override void UpdateLanguageCurrentProject(string language) {
        if (GlobalModelManager.Instance.CurrentProject.language != language) {
            GlobalModelManager.Instance.ChangeLanguageProject(language, UpdateCurrentSequence);
        }
    }

    /// <summary>
    /// The current sequence id is set again to its own value before the step editor scene is
    /// reopened.
    /// </summary>
    private void UpdateCurrentSequence() {
        GlobalModelManager.Instance.SetSequenceId(GlobalModelManager.Instance.SequenceId);
        My3DplayerManager.Instance.OpenStepEditorScene();
    }

    /// <summary>
    /// The version is forced before LoadScene is called.
    /// </summary>
    public void LoadSceneAndSwitchVersion(string sceneToLoad, My3DplayerManager.My3DPlayerVersion version) {
        My3DplayerManager.Instance.ForceChangeCurrentVersion(version);
        SceneManager.LoadScene(sceneToLoad);
    }

    /// <summary>
    /// Only prepares state: it sets the player id, clears the sequence id to an empty string and
    /// clears DirectFromSequencesList. No scene is loaded here.
    /// </summary>
    public void OpenPreviewSceneForPlayer(string id) {
        GlobalModelManager.Instance.SetPlayerId(id);
        GlobalModelManager.Instance.SetSequenceId(string.Empty);
        My3DplayerManager.Instance.DirectFromSequencesList = false;
    }
#endregion Scene Change
}
