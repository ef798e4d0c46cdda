/*
 * Serves as the shared base for the scene controllers. It keeps the active UserMode in a static
 * field that survives scene loads, finds the single controller instance for that mode, and owns
 * optional edge, component-selection and slicer modules that it adds to its own GameObject and
 * forwards calls to. Awake picks the mode, registers Messenger listeners and creates the edge
 * module outside Global mode; Start checks service status and may switch to Generate3D; Update
 * handles Escape, F11 and, in viewer, editor and preview modes, per-frame shortcuts. Backend info
 * received through Messenger sets the server type and can change the mode, and OnDestroy undoes
 * listeners, tweens, the clip keyword and module references, so overrides of these lifecycle
 * methods need to call the base versions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/**
 * class AbstractControler
 *
 */
public abstract class AbstractControler : MonoBehaviour
{
    protected static bool _isFromGlobal = false;
    /// <summary>
    /// Static, so it is shared by every controller; ShowLoadingScreen sets it back to Loading and
    /// CurrentPlayerState exposes it read-only.
    /// </summary>
    protected static GlobalPlayerState _currentPlayerState = GlobalPlayerState.Loading;
    /// <summary>
    /// Cache for AbstractInstance; once the getter finds a controller it is returned on every later
    /// call without checking the mode again.
    /// </summary>
    protected static AbstractControler _abstractInstance = null;
    public static string VERSIONCONTROL = "VersionControl";
    [SerializeField]
    protected UserMode _mode;
    /// <summary>
    /// Static mode read by every Is...Mode property; it outlives the scene, which is how a generate
    /// mode chosen earlier can survive into a newly loaded scene.
    /// </summary>
    private static UserMode _currentMode;

    protected AbstractComponentSelectionModule _componentSelectionModule;
    protected AbstractComponentSelectionModule _componentSelectionSecondaryModule;
    protected EdgeModule _edgeModule;
    protected SlicerModule _slicerModule;
    protected ReflectionProbe _ReflectionProbe;

    // ******************************** GETTER ********************************
    /** Getter: AbstractModelScene */
    protected abstract AbstractModel AbstractModel { get; }

    public static AbstractControler AbstractInstance
    {
        get
        {
            // Lookup happens only while the cache is empty, and the branch order matters: editor,
            // then external viewer, then preview, then generate modes. The ?. on the editor,
            // external and preview finds means a missing GameObject leaves the cache null and the
            // next call searches again.
            if (_abstractInstance == null)
            {

                if (IsEditorMode)
                {
                    _abstractInstance = GameObject.Find("ControlerEditor")?.GetComponent<ControlerEditor>();
                }
                else if (IsExternalViewerMode)
                {
                    _abstractInstance = GameObject.Find("ControlerExternalViewer")?.GetComponent<ControlerExternalViewer>();
                }
                else if (IsPreviewMode)
                {
                    _abstractInstance = GameObject.Find("ControlerPreview")?.GetComponent<ControlerPreview>();
                }
                else if (IsGenerateModeFree && !GlobalModelManager.Instance.IsPremiumUser)
                {
                    var controllerGenerate = GameObject.Find("ControllerGenerate");
                    if (controllerGenerate != null)
                    {
                        _abstractInstance = controllerGenerate.GetComponent<ControllerGenerate>();
                    }
                    else
                    {
                        _abstractInstance = GameObject.Find("ControlerGlobal").GetComponent<ControlerGlobal>();
                    }
                }
                else if (!IsGenerateModeFree)
                {
                    _abstractInstance = GameObject.Find("ControlerGlobal").GetComponent<ControlerGlobal>();
                }
            }
            return _abstractInstance;
        }
    }
    /** Getter: RayPrevious*/
    public Ray RayPrevious { get { return _edgeModule.RayPrevious; } }
    /** Bool isEdgeLoading*/
    public bool IsEdgeLoading { get { return _edgeModule != null ? _edgeModule.IsLoadingEdges : false; } }
    /** Bool isModelHasEdges */
    public bool HasModelEdges { get { return _edgeModule != null ? _edgeModule.HasModelEdges : false; } }

    /// <summary>
    /// Reads the virtual selected object kept by the component selection module, so it depends on
    /// that module having been created for the current mode.
    /// </summary>
    public Object3DElement SelectedObjects { get { return _componentSelectionModule.VirtualSelectedObject; } }

    public static GlobalPlayerState CurrentPlayerState { get { return _currentPlayerState; } }

    public static UserMode Mode
    {
        get { return _currentMode; }
        set { _currentMode = value; }
    }

    public static bool IsPreviewMode
    {
        get { return _currentMode == UserMode.Preview; }
    }

    public static bool IsEditorMode
    {
        get { return _currentMode == UserMode.StepEditor || _currentMode == UserMode.ModelViewer; }
    }

    public static bool IsStepEditorMode
    {
        get { return _currentMode == UserMode.StepEditor; }
    }

    public static bool IsModelViewerMode
    {
        get { return _currentMode == UserMode.ModelViewer; }
    }

    public static bool IsPreviewSandBoxVRMode
    {
        get { return _currentMode == UserMode.PreviewSandBoxVR; }
    }

    public static bool IsExternalViewerMode
    {
        get { return _currentMode == UserMode.ExternalViewer; }
    }

    public static bool IsMy3DViewerMode
    {
        get { return _currentMode == UserMode.My3DViewer; }
    }

    public static bool IsMyVRViewerMode
    {
        get { return _currentMode == UserMode.MyVRViewer; }
    }

    public static bool isGenerate3D
    {
        get { return _currentMode == UserMode.Generate3D; }
    }

    public static bool isGenerateVR
    {
        get { return _currentMode == UserMode.GenerateVR; }
    }

    public static bool IsGlobalMode
    {
        get { return _currentMode == UserMode.Global; }
    }

    /// <summary>
    /// True for either generate mode, whatever the user's premium status; IsGenerateModePremium
    /// adds the premium check on top of the same two modes.
    /// </summary>
    public static bool IsGenerateModeFree
    {
        get { return Mode == UserMode.Generate3D || Mode == UserMode.GenerateVR; }
    }

    public static bool IsGenerateModePremium
    {
        get { return GlobalModelManager.Instance.IsPremiumUser && (Mode == UserMode.Generate3D || Mode == UserMode.GenerateVR); }
    }

    // ******************************** SETTER ********************************

    public static void SetMode(UserMode newMode)
    {
        _currentMode = newMode;
    }

    // Use this for initialization
    protected virtual void Awake()
    {
        // Frees unloaded assets and forces a collection at each controller start, before new
        // modules and resources are created.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Application.runInBackground = true;

        // A generate mode set earlier (by Start or by backend info) must not be overwritten by the
        // scene's serialized _mode, so only other modes are replaced.
        if (_currentMode != UserMode.Generate3D && _currentMode != UserMode.GenerateVR)
        {
            _currentMode = _mode;
        }

        // Listeners are added before the write-access check, so they are registered even when
        // Awake returns early; DestroyEvents removes them in OnDestroy.
        InitEvents();
        // Reading Instance is enough to create the ExternDialControler singleton; the discard
        // keeps the access without storing it.
        _ = ExternDialControler.Instance;

        DOTween.Init();

        ResourcesManager.Instance.Init();

        // Instantiate Edge if it is not Global Mode
        if (!IsGlobalMode)
        {
            // Global mode gets no edge module here; AddEdgesCollectionInEdgeModule still creates
            // one on demand later.
            InstantiateEdgeModule();
        }

        // Without write access an error prefab is shown and the reset-callback subscription below
        // is skipped; the rest of the scene keeps running.
        if (!Utils.HasWriteAccess())
        {
            Debug.Log("Write access not available, display error message");
            Instantiate(Resources.Load<GameObject>("Interface/Prefabs/Preview/AccessWriteNotAvailableMessage"));
            return;
        }

        // A fresh Callback is wrapped around the same method; delegate equality by target and
        // method lets the matching unsubscribe in OnDestroy find it.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(new Callback(ResetPlayerPrefEdges), true);
    }

    protected virtual void Start()
    {
        GetServiceStatus();

        Debug.Log(EditorConfigConst.M3PURL);
        // Only backend URLs containing "m3v" or "my3dviewer" can switch a Global scene into
        // Generate3D, and only while the first-launch state is still Started; _mode is updated too
        // so the inspector value matches the static mode.
        if (EditorConfigConst.M3PURL.Contains("m3v") || EditorConfigConst.M3PURL.Contains("my3dviewer"))
        {
            if (My3DplayerManager.Instance.FirstModeLaunch == FirstModeLaunch.Started && _currentMode == UserMode.Global)
            {
                _currentMode = UserMode.Generate3D;
                _mode = _currentMode;
            }
        }
    }

    // Destructor for the main controler
    protected virtual void OnDestroy()
    {
        DestroyEvents();

        // Passing false kills every running tween without completing it, so no tween callbacks run
        // against objects of the scene being destroyed.
        DOTween.KillAll(false);

        // Disable Shader "CLIP_PLANE" keyword so it doesnt interfers with other Unity versions (VR)
        Shader.DisableKeyword("CLIP_PLANE");

        _edgeModule = null;

        // Modules are cleared before their references are dropped; the edge module and reflection
        // probe are only dereferenced, not cleared.
        _componentSelectionModule?.Clear();
        _componentSelectionModule = null;
        
        _componentSelectionSecondaryModule?.Clear();
        _componentSelectionSecondaryModule = null;

        _ReflectionProbe = null;

        // Same method wrapped in a new Callback with false, undoing the subscription made in
        // Awake.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(new Callback(ResetPlayerPrefEdges), false);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The quit confirmation is suppressed while a sequence is being recorded; confirming
            // calls ExitApplication.
            if (!My3DplayerManager.Instance.RecordCurrentSequence)
            {
                AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_QuitTitle", "INTERNALM3PSYSAZA_QuitMessagemy3Dviewer", new Callback(ExitApplication), null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
            }
        }

        if (Input.GetKeyDown(KeyCode.F11))
        {
            AbstractView.AbstractInstance.FullScreen();
        }

        // Escape and F11 still work during loading, but keyboard shortcuts wait until the loading
        // screen is gone.
        if (AbstractView.AbstractInstance.IsLoadingScreen)
        {
            return;
        }

        // ShortCut
        bool isSelected = InputFieldSelectWatcher.IsSelected;

        // Shortcut parsing runs only in external viewer, editor (StepEditor or ModelViewer) and
        // preview modes; subclasses may override ParsShortcutKey entirely.
        if (IsExternalViewerMode || IsEditorMode || IsPreviewMode)
        {
            ParsShortcutKey();
        }
    }

    public void ExitApplication()
    {
        Application.Quit();
    }

    // ******************************** METHODS ********************************

    // ******************************** Event AddListener & RemoveListener ********************************
    /**
     * Initialize events
     * Add new Listener in it
     */
    protected virtual void InitEvents()
    {
        // Each listener added here has a matching RemoveListener in DestroyEvents with the same
        // message name and generic type; an override that adds listeners needs a matching removal
        // in its DestroyEvents.
        Messenger.AddListener<string>("_M3P_CHANGE_INTERNAL_LANGUAGE_", M3PChangeInternalLanguage);
        Messenger.AddListener<string>("_ON_CLICK_CHANGE_LANG_", OnClickChangeLang);
        Messenger.AddListener<string>("_ON_CLICK_CHANGE_INTERN_LANG_", OnClickChangeInternLang);
        Messenger.AddListener<ModelExternDial>("_M3P_GLOBAL_INFO_RECEIVED_", GlobalInformationsReceived);
    }

    /**
     * Destroy all events
     * Remove old Listener of it
     */
    protected virtual void DestroyEvents()
    {
        Messenger.RemoveListener<string>("_M3P_CHANGE_INTERNAL_LANGUAGE_", M3PChangeInternalLanguage);
        Messenger.RemoveListener<ModelExternDial>("_M3P_GLOBAL_INFO_RECEIVED_", GlobalInformationsReceived);
        Messenger.RemoveListener<string>("_ON_CLICK_CHANGE_LANG_", OnClickChangeLang);
        Messenger.RemoveListener<string>("_ON_CLICK_CHANGE_INTERN_LANG_", OnClickChangeInternLang);
    }

    // ********** GLOBAL INFORMATIONS **********
    protected void RetrieveGlobalInformations()
    {
        // Builds backend info locally from the configured URL with language "fr" and runs it
        // through the same handler as received info; the base handler only looks at the server
        // URL.
        ModelExternDial globalInfo = new ModelExternDial();
        globalInfo.server.BackendURL = EditorConfigConst.M3PURL;
        globalInfo.user.Langague = "fr";
        GlobalInformationsReceived(globalInfo);
        Debug.Log(Mode); ;
    }

    protected virtual void GlobalInformationsReceived(ModelExternDial globalInfo)
    {
        string url = globalInfo.server.BackendURL;        
        if (url != EditorConfigConst.M3PURL_PROD)
        {
            if (url.Contains("m3p.dev") || url.Contains("m3v.dev") || url.Contains("mvv.dev"))
            {             
                // Dev URLs can also change the mode: one containing m3v.dev selects Generate3D,
                // mvv.dev selects GenerateVR, and m3p.dev leaves the mode unchanged.
                if(url.Contains("m3v.dev"))
                {
                    _currentMode = UserMode.Generate3D;
                }
                else if (url.Contains("mvv.dev"))
                {
                   _currentMode = UserMode.GenerateVR;
                }
                EditorConfigConst.SERVER = EditorConfigConst.ServerType.Dev;
                return;
            }
            else if (url.Contains("127.0.0.1") || url.Contains("localhost"))
            {
                EditorConfigConst.SERVER = EditorConfigConst.ServerType.LocalHost;
                return;
            }
            else
            {
                EditorConfigConst.SERVER = EditorConfigConst.ServerType.Preprod;
                return;
            }
        }

        EditorConfigConst.SERVER = EditorConfigConst.ServerType.Prod;
    }

    public virtual void BackToMainMenu()
    {
        // So we don't have the warning
    }
    
    // Launch the check model version for the my3DViewer procedure
    protected void LoadAndCheckVersionNumberWithServer()
    {
        My3DplayerManager.Instance.LoadAndCheckVersionNumberWithServer();
    }

    // Change the internal language of the current instance of M3P
    public virtual void M3PChangeInternalLanguage(string language)
    {
        // A language the user picked earlier through OnClickChangeInternLang is stored under
        // InternLang and wins over the requested one; int.Parse throws FormatException if the
        // stored text is not a number.
        if (PlayerPrefs.HasKey("InternLang"))
        {
            InternalLangManager.Instance.ChangeCurrentLanguage(int.Parse(PlayerPrefs.GetString("InternLang")));
            return;
        }

        // Upper-casing makes the match case-insensitive: "es" becomes "ES" and selects index 2. CH
        // and any unknown code fall back to index 1, the same as EN.
        switch (language.ToUpper())
        {
            case "FR":
                InternalLangManager.Instance.ChangeCurrentLanguage(0);
                break;
            case "CH":
            case "EN":
                InternalLangManager.Instance.ChangeCurrentLanguage(1);
                break;
            case "ES":
                InternalLangManager.Instance.ChangeCurrentLanguage(2);
                break;
            case "IT":
                InternalLangManager.Instance.ChangeCurrentLanguage(3);
                break;
            case "DE":
                InternalLangManager.Instance.ChangeCurrentLanguage(4);
                break;
            default:
                InternalLangManager.Instance.ChangeCurrentLanguage(1);
                break;
        }
    }

    // ********** LANGUAGE **********
    private void OnClickChangeLang(string val)
    {
        // The value carries the language index as text; for example "3" selects language 3 in
        // LangManager, and non-numeric text makes int.Parse throw.
        int language = int.Parse(val);
        LangManager.Instance.ChangeCurrentLanguage(language);
    }

    private void OnClickChangeInternLang(string val)
    {
        int language = int.Parse(val);
        InternalLangManager.Instance.ChangeCurrentLanguage(language);
        // Persisting the choice under InternLang makes later M3PChangeInternalLanguage calls reuse
        // this index instead of the language they are given.
        PlayerPrefs.SetString("InternLang", val);
        PlayerPrefs.Save();
    }

    // ********** Component Selection Module **********/
    protected void InstantiateComponentSelectionModule()
    {
        // Creates the module at most once. The editor variant is used for StepEditor and
        // ModelViewer; the external viewer variant only when not in PreviewSandBoxVR mode.
        if (_componentSelectionModule == null)
        {
            if (IsEditorMode)
            {
                _componentSelectionModule = gameObject.AddComponent<ComponentSelectionEditorModule>();
            }
            else if (!IsPreviewSandBoxVRMode && IsExternalViewerMode)
            {
                _componentSelectionModule = gameObject.AddComponent<ComponentSelectionExternalViewerModule>();
            }
            _componentSelectionModule.Init();
        }
    }

    /** Destroy the Component Selection Module*/
    public void DestroyComponentSelectionModule()
    {
        if (_componentSelectionModule != null)
        {
            // Destroy removes the component at the end of the frame; the field is nulled right
            // away so the Instantiate methods can create a new module.
            Destroy(_componentSelectionModule);
            _componentSelectionModule = null;
        }

        if (_componentSelectionSecondaryModule != null)
        {
            Destroy(_componentSelectionSecondaryModule);
            _componentSelectionSecondaryModule = null;
        }
    }

    public void CreateVirtualSelectedObject()
    {
        _componentSelectionModule.CreateVirtualSelectedObject();
    }

    public void ReloadVirtualSelectedObject()
    {
        _componentSelectionModule.ReloadVirtualSelectedObject();
    }

    public void HideShowObjectSelected(bool forceHideIfAtLeastOneIsShow = false)
    {
        _componentSelectionModule.HideShowObjectSelected(forceHideIfAtLeastOneIsShow);
    }

    public void HideSelectedObjects(bool forceHideIfAtLeastOneIsShow = false)
    {
        _componentSelectionModule.HideSelectedObjects(forceHideIfAtLeastOneIsShow);
    }

    public void ShowSelectedObjects(bool forceHideIfAtLeastOneIsShow = false)
    {
        _componentSelectionModule.ShowSelectedObjects(forceHideIfAtLeastOneIsShow);
    }

    public void AddObjectsSelection(List<GameObject> listGameObjects)
    {
        // Selection additions are ignored while a subclass reports an active module through
        // IsAnyModuleActive; the base version always returns false.
        if (!IsAnyModuleActive())
        {
            _componentSelectionModule.AddObjectsSelection(listGameObjects);
        }
    }

    public List<Object3DElement> GetSelectionList()
    {

        // The ?. returns null instead of a list when no selection module exists, so callers such
        // as SelectItemInTreeView need one created first.
        return _componentSelectionModule?.GetSelectionList();
    }
    public List<GameObject> GetSelectionGameObjectList(bool getChildToo = false)
    {
        return _componentSelectionModule?.GetSelectionGameObjectList(getChildToo);
    }

    public void AddObjectToSelection(Object3DElement mdl, bool highlight = true)
    {
        _componentSelectionModule.AddToSelection(mdl, highlight);
    }

    // Call by ComponentTreeScript
    public void SetSelectedObject(Object3DElement mdl)
    {
        _componentSelectionModule.SetSelected(mdl);
    }

    // Call by ComponentTreeScript
    public void DeselectAllSelectedAndSelectObjects(Object3DElement mdl)
    {
        // Clearing first means mdl ends up as the only selected object and the tree view nodes are
        // reset before it is set.
        DeselectAllSelectedObjects();
        SetSelectedObject(mdl);
    }

    public void DeselectAllSelectedObjects(bool forceDeselectHighlight = true)
    {
        // Tree view highlight is cleared in the view before the module drops its own selection,
        // keeping the two in step.
        AbstractView.AbstractInstance.DeSelectAllTreeViewNode();
        _componentSelectionModule.Deselect(forceDeselectHighlight);
    }

    // Call by ComponentTreeScript
    public Object3DElement GetObject3DElementForGameObject(GameObject gameobject)
    {
        // Each mode looks the GameObject up in its own model's Object3D list; any mode that is
        // neither editor nor external viewer uses the preview model.
        if (IsEditorMode)
            return ModelEditor.Instance.GetObject3DList().GetModelOf(gameobject);
        else if (IsExternalViewerMode)
            return ModelExternalViewer.Instance.GetObject3DList().GetModelOf(gameobject);
        else
            return ModelPreview.Instance.GetObject3DList().GetModelOf(gameobject);
    }

    public string GetObject3DElementRecursiveNameForGameObject(GameObject gameobject)
    {
        return GetObject3DElementForGameObject(gameobject).GetRecursiveName();
    }

    // Call by ComponentTreeScript
    public int GetMaxChildrenForGameObject(GameObject gameobject)
    {
        if (IsEditorMode)
            return ModelEditor.Instance.GetObject3DList().GetMaxChildrenForGameObject(gameobject);
        else if (IsExternalViewerMode)
            return ModelExternalViewer.Instance.GetObject3DList().GetMaxChildrenForGameObject(gameobject);
        else
            return ModelPreview.Instance.GetObject3DList().GetMaxChildrenForGameObject(gameobject);
    }

    public ComponentSelectionPreviewVRModule.SelectionVRState GetSelectionVRStateForHand(AbstractVRController.HandType hand)
    {
        // Returns None for either hand; this base class keeps no VR selection state.
        return ComponentSelectionPreviewVRModule.SelectionVRState.None;
    }

    public Bounds GetBoundsForCurrentSelection()
    {
        return _componentSelectionModule.CalculateBoundsForCurrentSelection();
    }

    public bool IsObject3DListInit()
    {
        // In the final branch the preview model is asked only when the mode really is Preview, so
        // any other mode reports false.
        if (IsEditorMode)
            return ModelEditor.Instance.IsObject3DListInit();
        else if (IsExternalViewerMode)
            return ModelExternalViewer.Instance.IsObject3DListInit();
        else
            return IsPreviewMode && ModelPreview.Instance.IsPreviewInit();
    }

    // ********** Edge Module **********/
    protected void InstantiateEdgeModule()
    {
        if (_edgeModule == null)
        {
            _edgeModule = gameObject.AddComponent<EdgeModule>();
        }
    }

    public void AddEdgesCollectionInEdgeModule(List<EdgeDataGltf> edges, bool isDatakit)
    {
        // Creates the edge module on demand, which is how Global mode, skipped in Awake, can still
        // receive edges.
        InstantiateEdgeModule();
        _edgeModule.AddEdgesCollection(edges, isDatakit);
    }

    public EntityParameters GetEdgeEntityParameter()
    {
        return _edgeModule.EntityParameter;
    }

    public void SetEdgeEntityParameter(GameObject gameobjectLinked, Vector3 positionToSet, Vector3 orientationToSet, EntityType typeToSet)
    {
        if (_edgeModule != null)
        {
            _edgeModule.SetEntityParameter(gameobjectLinked, positionToSet, orientationToSet, typeToSet);
        }
    }

    public bool EdgeOnPositionOver(Vector3 startPosition, Vector3 endPosition, GameObject objectselected, bool changedorientation = false)
    {
        return _edgeModule != null && _edgeModule.EdgeOnPosition(startPosition, endPosition, objectselected, changedorientation);
    }

    public bool EdgeOnMouseOver(GameObject objectselected, bool changedorientation = false, EdgeSelectionType selectionType = EdgeSelectionType.Default)
    {
        // In the external viewer version a ruler filter that is set but has neither the Edge nor
        // the Vertex flag turns off edge hovering before the module is consulted; a None filter
        // allows it.
        if (My3DplayerManager.Instance.RulerFilter != RulerFilter.None && 
            !My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Edge) && 
            !My3DplayerManager.Instance.RulerFilter.HasFlag(RulerFilter.Vertex) && 
            My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            return false;
        }

        return _edgeModule != null && _edgeModule.EdgeOnMouseOver(objectselected, changedorientation, selectionType);
    }

    public bool EdgeModuleOn()
    {
        return _edgeModule != null ? true : false;
    }

    /** Destroy all Edges Line observed */
    public void DestroyEdgeHighlight()
    {
        if (_edgeModule != null)
        {
            _edgeModule.DestroyEdgeHighlight();
        }
    }

    public void AddSelectedEdgeHighlight()
    {
        _edgeModule?.AddEdgeHighlightToSelectedEdgesHighlightList();
    }

    public void DestroySelectedEdgesHighlightList()
    {
        _edgeModule?.DestroySelectedEdgesHighlightList();
    }

    public void ShowHideEdges()
    {
        // Flips the shared ShowEdge flag first, then asks the module to toggle its own display;
        // ResetPlayerPrefEdges later reapplies the stored flag with ShowHideEdge.
        My3DplayerManager.Instance.ShowEdge = !My3DplayerManager.Instance.ShowEdge;
        _edgeModule.ShowHideEdges();
    }

    public void ShowHideEdge(bool show, bool isStarting = false)
    {
        My3DplayerManager.Instance.ShowEdge = show;
        _edgeModule.ShowHideEdges(show, isStarting);
    }

    public void ShowHideEdgesForMeasureTool()
    {
        _edgeModule.ShowHideEdgesForMeasureTool();
    }

    public bool IsShowEgde()
    {
        return _edgeModule != null && _edgeModule.IsShowEdge;
    }

    public bool IsModelHasEdge()
    {
        return _edgeModule.IsModelHasEdge();
    }

    //Destroy the Edge Module
    public void DestroyEdgeModule()
    {
        if (_edgeModule != null)
        {
            Destroy(_edgeModule);
            _edgeModule = null;
        }
    }

    // ********** Slicer Module **********/
    public void InstantiateSlicerModule()
    {
        if (_slicerModule == null)
        {
            _slicerModule = gameObject.AddComponent<SlicerModule>();
            // InitModule runs once, right after AddComponent, and only when the module is new.
            _slicerModule.InitModule();
        }
    }

    public void StopSlicerModuleAndRemoveExistingSlicer()
    {
        _slicerModule?.DestroySlicedGameObject();
    }

    //Destroy the Slicer Module
    public void DestroySlicerModule()
    {
        if (_slicerModule != null)
        {
            Destroy(_slicerModule);
            _slicerModule = null;
        }
    }

    /** Slice object for Prefabs with double material */
    public void CheckAndApplySliceIfNeeded()
    {
        // When the CLIP_PLANE keyword is already on, the section point and plane stored as global
        // shader vectors are read back and applied again; the cast to Vector3 drops the w
        // component.
        if (Shader.IsKeywordEnabled("CLIP_PLANE"))
        {
            SliceOnPlane((Vector3)Shader.GetGlobalVector("_SectionPoint"), (Vector3)Shader.GetGlobalVector("_SectionPlane"));
        }
    }

    public void SliceOnPlane(Vector3 position, Vector3 normal, bool updateSliceColor = false, Color? color = null)
    {
        // The slicer module is created lazily, so the first slice also runs InitModule.
        if (_slicerModule == null)
        {
            InstantiateSlicerModule();
        }
        _slicerModule?.SliceMesh(position, normal, updateSliceColor, color);
    }

    // ********** Select Item in all treeview **********
    public void SelectItemInTreeView()
    {
        AbstractView.AbstractInstance.DeSelectAllTreeViewNode();
        // Each selected element gets its own coroutine, so every node is selected one frame-end
        // later, after DeSelectAllTreeViewNode above has taken effect.
        if (GetSelectionList().Count > 0)
        {
            foreach (Object3DElement model in GetSelectionList())
            {
                StartCoroutine(WaitAndSetToListView(model));
            }
        }
    }

    IEnumerator WaitAndSetToListView(Object3DElement mdlRef)
    {
        // Waiting until the end of the frame lets the view finish the deselection before the node
        // is selected again.
        yield return new WaitForEndOfFrame();
        AbstractView.AbstractInstance.SelectTreeViewNode(mdlRef);
    }

    // ***************************** Scene *****************************
    public void AddMetadata(string gameObjectPath, List<Metadata> metadatas)
    {
        // Metadata lives in the scene of the AbstractModel given by the concrete controller, keyed
        // by the object's recursive path.
        AbstractModel.Scene.AddMetadata(gameObjectPath, metadatas);
    }

    public List<Metadata> GetMetadataForObject(string path)
    {
        return AbstractModel.Scene.GetMetadataForObject(path);
    }

    public bool HasMetadaForGameObjectPath(string path)
    {
       return AbstractModel.Scene.HasMetadaFoGameObjectPath(path);
    }

    public List<Metadata> GetMetadataForCurrentSelectedObject()
    {
        // The path is the recursive name of the virtual selected object, so this needs the
        // selection module to hold one.
        return GetMetadataForObject(SelectedObjects.GetRecursiveName());
    }

    public bool HasMetadaForCurrentSelectedGameObject()
    {
        return HasMetadaForGameObjectPath(SelectedObjects.GetRecursiveName());
    }

    // **********************************************************************
    // For button Info instance
    public virtual void ShowLoadingScreen(string infoId = "")
    {
        // Only the player state is switched to Loading here; overrides are expected to show the
        // actual screen.
        _currentPlayerState = GlobalPlayerState.Loading;
    }

    public virtual void HideLoadingScreen()
    {
    }

    public virtual void CancelPasswordEntering()
    {
    }

    protected void InitReflectionProb()
    {
        if (_ReflectionProbe == null)
        {
            // The probe is created once, on a new GameObject named and tagged ReflectionProbe;
            // later calls only reposition and reconfigure it.
            _ReflectionProbe = new UnityEngine.GameObject().AddComponent<ReflectionProbe>();
            _ReflectionProbe.name = "ReflectionProbe";
            _ReflectionProbe.tag = "ReflectionProbe";
        }

        _ReflectionProbe.transform.parent = CameraManager.Instance.transform;

        ModelLimits limits = GetCurrentModelLimits();
        // The probe box is the camera far plane times 800 on each axis; with a far plane of 1000
        // both size and farClipPlane become 800000.
        float farClip = Camera.main.farClipPlane * 80.0f * 10.0f;

        _ReflectionProbe.mode = ReflectionProbeMode.Realtime;
        _ReflectionProbe.backgroundColor = new Color(0.5f, 0.5f, 0.5f);
        _ReflectionProbe.refreshMode = ReflectionProbeRefreshMode.OnAwake;
        // The probe sits at the middle of the model limits on each axis: X from -2 to 4 gives 1.
        _ReflectionProbe.transform.position = new Vector3((limits.GetPanXmin() + limits.GetPanXmax()) / 2, (limits.GetPanYmin() + limits.GetPanYmax()) / 2, (limits.GetPanZmin() + limits.GetPanZmax()) / 2);
        _ReflectionProbe.size = new Vector3(farClip, farClip, farClip);
        _ReflectionProbe.resolution = 1024;
        // Near plane is the largest sum of absolute limits across axes: X -2 to 3 gives 5, Y 0 to
        // 1 gives 1, Z -4 to 4 gives 8, so 8 is used.
        _ReflectionProbe.nearClipPlane = Mathf.Max(Mathf.Abs(limits.GetPanXmin()) + Mathf.Abs(limits.GetPanXmax()), Mathf.Abs(limits.GetPanYmin()) + Mathf.Abs(limits.GetPanYmax()), Mathf.Abs(limits.GetPanZmin()) + Mathf.Abs(limits.GetPanZmax()));
        _ReflectionProbe.farClipPlane = farClip;
        _ReflectionProbe.boxProjection = true;
        // RenderProbe renders the realtime probe immediately with the settings above;
        // RefreshReflectionProb repeats only this step.
        _ReflectionProbe.RenderProbe();
    }

    public virtual void RefreshReflectionProb()
    {
        if (_ReflectionProbe != null)
        {
            _ReflectionProbe.RenderProbe();
        }
    }

    public bool IsModelSceneNotNull()
    {
        // The ?. chain makes this false both when the concrete controller has no model and when
        // the model has no scene.
        return AbstractModel?.Scene != null;
    }

    public ModelLimits GetCurrentModelLimits()
    {
        return AbstractModel.GetCurrentModelLimits();
    }

    public void UpdateModelSceneDefaultStateMaterialAnimation(ModelScene3DMaterialAnimation animation, GameObject go)
    {
        // Finds the material animation of the default state that targets the same object hash; a
        // non-material animation with that hash is skipped.
        ModelScene3DMaterialAnimation existingAnimation = (ModelScene3DMaterialAnimation)AbstractModel.Scene.m_defaultStateModel.m_scene3DModel.m_animations.Find(obj => obj is ModelScene3DMaterialAnimation && obj.m_hashNameObject == animation.m_hashNameObject);

        // A new animation is added when none exists or the existing one is flagged ISswMaterial;
        // otherwise only the original material reference is copied into the existing one.
        if (existingAnimation == null || existingAnimation.ISswMaterial)
        {
            // add animation
            AbstractModel.Scene.m_defaultStateModel.m_scene3DModel.m_animations.Insert(0, animation);

            // The scene object list is keyed by the hash of the GameObject's recursive path; a
            // temporary object is added only if no entry with that hash exists yet.
            if (!AbstractModel.Scene.m_defaultStateModel.m_scene3DModel.m_objects.Exists(obj => obj.m_hashName == Animator.StringToHash(go.GetRecursiveNamePath())))
            {
                // add new object
                ModelScene3DObject modelScene3DObject = new ModelScene3DObject(go);
                modelScene3DObject.SetSolidworksMatTemporaryObject(true);
                AbstractModel.Scene.m_defaultStateModel.m_scene3DModel.m_objects.Add(modelScene3DObject);
            }
        }
        else
        {
            // Hack for solidworks material
            existingAnimation.swOriginalModelMaterial = animation.swOriginalModelMaterial;
        }
    }

    // ******************* PERFORMANCE *******************
    public void SetPerformanceSetting(bool value)
    {
        // Performance mode switches quality and renders with a replacement shader chosen by each
        // material's RenderType tag; turning it off restores the Good quality level and normal
        // shaders.
        if (value)
        {
            Utils.SetQualityByName("Performance");
            Camera.main.SetReplacementShader(Shader.Find("Custom/NoShadowNoTexture"), "RenderType");
        }
        else
        {
            Utils.SetQualityByName("Good");
            Camera.main.ResetReplacementShader();
        }

        My3DplayerManager.Instance.PerformanceSettings = value;

        // The broadcast lets listeners react after the new setting is stored in My3DplayerManager;
        // SetAntiAliasingSetting does not send it.
        Messenger.Broadcast("_ON_CHANGE_QUALITY_SETTING_");
    }

    public void InverseQualitySetting()
    {
        SetPerformanceSetting(!My3DplayerManager.Instance.PerformanceSettings);
    }

    public void SetAntiAliasingSetting(bool value)
    {
        if (value)
        {
            Utils.SetQualityByName("Good");
        }
        else
        {
            Utils.SetQualityByName("Good Webgl");
        }
        My3DplayerManager.Instance.AntiAliasinSettings = value;
    }

    public void CheckHelpDisplayForPage(HelpButtonView.HelpPage page)
    {
        // Help is shown once per page: the key is the page name plus "Help", and the coroutine
        // sets it to 1 after showing the popup.
        if (!PlayerPrefs.HasKey(page.ToString() + "Help"))
        {
            StartCoroutine(WaitLoadingScreenToDisplayHelp(page));
        }
    }

    IEnumerator WaitLoadingScreenToDisplayHelp(HelpButtonView.HelpPage page)
    {
        // Polls once per frame until the loading screen closes, so the help popup does not appear
        // underneath it.
        while (AbstractView.AbstractInstance.IsLoadingScreen)
        {
            yield return new WaitForEndOfFrame();
        }

        AbstractView.AbstractInstance.InstantiateHelpPopup(page);
        PlayerPrefs.SetInt(page.ToString() + "Help", 1);
    }

    // Virtual becaus the Pilot doesnt have any shortcut module
    protected virtual void ParsShortcutKey()
    {
        // Keys are ignored while an input field or any UI element holds focus, so typing text does
        // not trigger shortcuts.
        if (!AbstractView.AbstractInstance.IsInsideInputField && EventSystem.current.currentSelectedGameObject == null)
        {
            // C centers on the selection bounds only when something is selected; F always zooms on
            // the whole model.
            if (Input.GetKeyDown(KeyCode.C) && GetSelectionList().Count > 0)
            {
                CameraManager.Instance.CenterViewOnSelection(GetBoundsForCurrentSelection());
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                CenterViewOnModelLimits();
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                if (My3DplayerManager.Instance.IsExternalViewerVersion)
                {
                    // E cycles the external viewer styling EdgeOnly to RenderShadowAndEdge to
                    // RenderShadowOnly and back to EdgeOnly; any other style jumps to
                    // RenderShadowOnly. Other versions toggle edges instead.
                    switch (ViewExternalViewer.Instance.GetCurrentDisplayStyling())
                    {
                        case DisplayStyling.EdgeOnly: ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowAndEdge); break;
                        case DisplayStyling.RenderShadowAndEdge: ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowOnly); break;
                        case DisplayStyling.RenderShadowOnly: ViewExternalViewer.Instance.RenderHandler(DisplayStyling.EdgeOnly); break;
                        default: ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowOnly); break;
                    }
                }
                else
                {
                    ShowHideEdges();
                }
            }

            // Tab alone hides the selection and Shift+Tab shows it; both first reload the virtual
            // selected object and pass true to force the change.
            if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.Tab) && GetSelectionList().Count > 0)
                {
                    ReloadVirtualSelectedObject();
                    // Creer le virtual child avant de faire apparaitre l'objet 
                    HideSelectedObjects(true);
                }
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    if (Input.GetKeyDown(KeyCode.Tab) && GetSelectionList().Count > 0)
                    {
                        ReloadVirtualSelectedObject();
                        // Creer le virtual child avant de faire apparaitre l'objet 
                        ShowSelectedObjects(true);
                    }
                }
            }
        }
    }

    public void CenterViewOnModelLimits()
    {
        // F key and external callers share this; framing comes from the camera manager, not from
        // the model limits directly.
        CameraManager.Instance.BetterZoomView();
    }

    public void CopyTextToClipboard(string toCopy)
    {
        GUIUtility.systemCopyBuffer = toCopy;
    }

    public void ComputeModelLimits()
    {
        AbstractModel.Scene.RecalculateLimits();
    }

    public Vector3 FindPreviousCrossSectionAnimationEndPosition(ModelScene3DCrossSectionAnimation currentAnimation)
    {
        return AbstractModel.Scene.FindPreviousCrossSectionAnimationEndPosition(currentAnimation);
    }

    // ********** UNIT MEASURE **********
    public MeasureUnit GetCurrentUnitMeasure()
    {
        return AbstractModel.GetDefaultStateMeasureUnit();
    }

    /// <summary>
    /// Returns how many millimetres one unit of the model's default measure unit holds: cm 10, dm
    /// 100, m 1000, inch 25.4, foot 304.8; mm and none give 1, so 3 cm maps to 30.
    /// </summary>
    public float GetFactorCurrentUnitMeasure()
    {
        float result = 1.0f;
        switch (GetCurrentUnitMeasure())
        {
            case MeasureUnit.cm: result = 10.0f; break;
            case MeasureUnit.dm: result = 100.0f; break;
            case MeasureUnit.m: result = 1000.0f; break;
            case MeasureUnit.Inches: result = 25.4f; break;
            case MeasureUnit.Feet: result = 304.8f; break;
            case MeasureUnit.mm: break;
            case MeasureUnit.none: break;
        }
        return result;
    }

    /// <summary>
    /// Same table as GetFactorCurrentUnitMeasure, but driven by the unit chosen in
    /// My3DplayerManager rather than the model's default state.
    /// </summary>
    public float GetExternalViewerRulerFactorCurrentUnitMeasure()
    {
        float result = 1.0f;
        switch (My3DplayerManager.Instance.UnitMeasure)
        {
            case MeasureUnit.cm: result = 10.0f; break;
            case MeasureUnit.dm: result = 100.0f; break;
            case MeasureUnit.m: result = 1000.0f; break;
            case MeasureUnit.Inches: result = 25.4f; break;
            case MeasureUnit.Feet: result = 304.8f; break;
            case MeasureUnit.mm: break;
            case MeasureUnit.none: break;
        }
        return result;
    }

    /// <summary>
    /// Same millimetre table again, applied to the translation unit stored in My3DplayerManager.
    /// </summary>
    public float GetFactorCurrentUnitTranslation()
    {
        float result = 1.0f;
        switch (My3DplayerManager.Instance.TranslationUnit)
        {
            case MeasureUnit.cm: result = 10.0f; break;
            case MeasureUnit.dm: result = 100.0f; break;
            case MeasureUnit.m: result = 1000.0f; break;
            case MeasureUnit.Inches: result = 25.4f; break;
            case MeasureUnit.Feet: result = 304.8f; break;
            case MeasureUnit.mm: break;
            case MeasureUnit.none: break;
        }
        return result;
    }

    public void SetMeasureUnit(MeasureUnit unit)
    {
        AbstractModel.SetDefaultStateMeasureUnit(unit);
    }

    public virtual void UpdateLanguageCurrentProject(string language)
    {
        LangManager.Instance.ChangeCurrentLanguage(language);
    }

    private void ResetPlayerPrefEdges()
    {
        // Runs on the player-pref and UI reset callback; it reapplies the stored ShowEdge flag, so
        // it needs an edge module to exist.
        ShowHideEdge(My3DplayerManager.Instance.ShowEdge);
    }

    public GameObject GetTooltipPrefab()
    {
        return AbstractView.AbstractInstance.GetTooltipPrefab();
    }

    public void ShowSceneObjects()
    {
        AbstractModel.ShowSceneObjects();
    }

    public void HideSceneObjects()
    {
        AbstractModel.HideSceneObjects();
    }

    public virtual bool IsAnyModuleActive()
    {
        return false;
    }

    public virtual bool IsMoveComponentModuleActive()
    {
        return false;
    }

    private void GetServiceStatus()
    {
        // CheckServiceStatus is passed as the callback that receives the status.
        Utils.GetServiceStatus(CheckServiceStatus);
    }

    private void CheckServiceStatus(ServiceStatus serviceStatus)
    {
        // Availability is a string compared to "true", so any other value, including "True", shows
        // the status screen.
        if (serviceStatus.serviceAvailable != "true")
        {
            // Title and description are arrays indexed by the current internal language index, so
            // they need an entry for every index in use.
            AbstractView.AbstractInstance.ShowServiceStatusScreen(serviceStatus.title[GetCurrentLanguageIndex()], serviceStatus.description[GetCurrentLanguageIndex()]);
        }
    }

    public int GetCurrentLanguageIndex()
    {
        return InternalLangManager.Instance.GetCurrentLanguageIndex();
    }

    public virtual void ForceOpenCurrentModelInExternal(string pubCode = "", UserMode setUserMode = UserMode.ExternalViewer)
    {
        // The base version only logs; controllers that can open the model in the external viewer
        // override it.
        Debug.Log("External Viewer Force Opening same Tab");
    }
}
