/*
 * A lazily created singleton Unity component that, in preview or sandbox VR mode only, loads a
 * project/sequence XML, parses it into a ModelScene and starts its 3D setup. Scenes with no 3D
 * source, or with a single light source, broadcast "_MODEL_LOADED_" directly.
 * LoadSceneForProjectAndSequenceName records the selection list being left in _previousMenu, and
 * LoadBack pops that history to go back. A manual mode reads an ordered list of (project,
 * sequence) pairs from a selection scene's POI ids and opens them one after another. The class
 * also runs slideshow timing, camera point-of-view stepping, and loading from the datakit server,
 * while Object3DElementPreview snapshots an element's transform and restores it later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;

public class ModelPreview : AbstractModel
{

    /// <summary>
    /// Backing field of Instance, created on first access and reused afterwards.
    /// </summary>
    protected static ModelPreview instance;

    private String _documentID = "";

    /// <summary>
    /// Back-navigation history of (project, sequence) pairs, used as a stack. Only selection-list
    /// states are pushed, never twice the same pair. LoadBack pops the last entry and
    /// CleanPreviousMenu trims it to the first one.
    /// </summary>
    private List<System.Tuple<string, string>> _previousMenu = new List<System.Tuple<string, string>>();

    #region Manual
    //Manual
    private string _manualId = "";
    /// <summary>
    /// -1 means no manual sequence is open yet; OpenNextSequenceManual increments before use, so
    /// its first call opens index 0.
    /// </summary>
    private int _manualOpenSequenceIndex = -1;
    /// <summary>
    /// Item1 is a project id and Item2 a sequence name, parsed by SetManualSequences from POI ids.
    /// </summary>
    private List<System.Tuple<string, string>> _manualSequencesList = new List<System.Tuple<string, string>>();
    #endregion

    private bool m_slideshowStarted = false;
    /// <summary>
    /// Seconds per slideshow page, set from the current POI's duration with a 10 second floor.
    /// </summary>
    private float m_slideshowTimer = 0;

    /// <summary>
    /// Set at the end of Model3DLoaded and read through IsPreviewInit.
    /// </summary>
    private bool _isPreviewIsInit;
    /// <summary>
    /// True when LoadSceneForProjectAndSequenceName was given a path.
    /// </summary>
    private bool _hasAssociatedModel;

    public static ModelPreview Instance
    {
        // Outside preview and sandbox VR modes this logs an error and returns null, so callers in
        // other modes get null. The first valid access builds a GameObject, adds this component
        // and runs InitInstance before returning it.
        get
        {
            if (AbstractControler.IsPreviewMode || AbstractControler.IsPreviewSandBoxVRMode)
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("ModelPreview");
                    instance = go.AddComponent<ModelPreview>();
                    instance.InitInstance();
                }
                return instance;
            } else
            {
                Debug.LogError("Pas d'appel du ModelPreview quand on est en mode step editor ou model viewer !"+AbstractControler.Mode.ToString());
                return null;
            }
        }
    }


    /**********************
     * Getter and Setters
     **********************/
    public string DocumentID { get => _documentID; set => _documentID = value; }
    public bool HasAssociatedModel { get => _hasAssociatedModel; set => _hasAssociatedModel = value; }

    /// <summary>
    /// Starts on the selection placeholders. In the global version it switches to PlayerId, and
    /// also to SequenceId when opened directly from a sequences list, then points LangManager at
    /// that project.
    /// </summary>
    protected override void InitInstance()
    {
        base.InitInstance();
        _projectName = ControlerPreview.PROJECTSELECTIONNAME;
        _sequenceName = ControlerPreview.SEQUENCESELECTIONNAME;
        if (My3DplayerManager.Instance.IsGlobalVersion)
        {
            if (My3DplayerManager.Instance.DirectFromSequencesList)
            {
                _projectName = PlayerId;
                _sequenceName = SequenceId;
            } else
            {
                _projectName = PlayerId;
            }
            LangManager.Instance.ChangeCurrentProject(_projectName);
        }
    }

    public void Init()
    {
        ResetAll(false);
    }

    /// <summary>
    /// Coroutines are stopped and animations of the current POI killed before ResetScene sets
    /// m_scene to null. Coroutines started through ResourcesManager, such as ConvertAndStart, run
    /// on that object and not on this component.
    /// </summary>
    public override void ResetAll(bool isOnDestroy = false)
    {
        StopAllCoroutines();
        if (m_scene != null)
        {
            if (m_scene.CurrentPOI != null)
            {
                m_scene.KillAnimationsCurrentPoi();
            }
        }
        ResetScene();
        base.ResetAll(isOnDestroy);
    }

    /*
     * Kill all animations of the current poi without stopping the model rendering
     * Used to cancel model animations readings
     */
    public void KillAllAnimations()
    {
        if(m_scene != null)
        {
            if(m_scene.CurrentPOI != null)
            {
                Debug.Log("I am deleting");
                m_scene.DeleteAnimationsCurrentPoi();
                m_scene.ResetAllreadyPlayedAnimation();
            }
        }
    }

    /*
 * Kill the ruler animation of the current poi without stopping the model rendering
 */
    public void KillRulerAnimation()
    {
        if (m_scene != null)
        {
            if (m_scene.CurrentPOI != null)
            {
                m_scene.KillRulerAnimationCurrentPoi();
            }
        }
    }

    /*
    *  Init model for studio while an id of a piece exists in the url
    *  In this function, no id given for a sequences list to get
    */
    public void InitModelForProjectAndSequenceId(string projectId, string sequenceId = "-1")
    {
        Init();

        _projectName = projectId;
        _sequenceName = sequenceId;


        //We check all sequences from this player
        if (LangManager.Instance.IsInitialized())
        {
            GetXmlSequenceOrStepForCurrentPlayer();
        }
        else
        {
            LangManager.Instance.AddLanguageAddDelegate(GetXmlSequenceOrStepForCurrentPlayer);
        }
    }

    public void LoadSceneForProjectAndSequenceName(string projectName, string sequenceName, string pathWanted = null)
    {
        ResetAll(false);
        _hasAssociatedModel = pathWanted != null;
        // Before the names are overwritten, the pair being left is saved, but only when it is a
        // selection list ("-1" or the selection placeholder). Example: on ("A","-1"), opening
        // sequence "S2" of project "A" pushes ("A","-1"), then loads A/XMLs/S2.xml.
        if (_sequenceName == ControlerPreview.SEQUENCESELECTIONNAME || _sequenceName == "-1")
        {
            if (_previousMenu.Count == 0)
            {
                _previousMenu.Add(new System.Tuple<string, string>(_projectName, _sequenceName));
            } else if(_previousMenu.Count>0 && !_previousMenu.Exists((System.Tuple<string, string> menu) => {return menu.Item1 == _projectName && menu.Item2 == _sequenceName;}))
            {
                _previousMenu.Add(new System.Tuple<string, string>(_projectName, _sequenceName));
            }
        }

        // change projet only if it is different

        if (projectName != "" && projectName != _projectName)
        {
            LangManager.Instance.ChangeCurrentProject(projectName);
            _projectName = projectName;
        }

        // An empty sequenceName keeps the previous sequence; the error is logged but the load
        // still goes on.
        if (sequenceName != "")
        {
            _sequenceName = sequenceName;
        }
        else
        {
            Debug.LogError("Sequence vide !!!!! check");
        }

        LoadScene(pathWanted);
    }

    public void LoadScene(string pathWanted = null)
    {
        // The folder is "<project>/XMLs", with pathWanted prefixed by plain string concatenation.
        // Example: "/AssociatedModels/" and "P1" give "/AssociatedModels/P1/XMLs". The file read
        // there is "<sequence>.xml", and LoadModelScene receives its text.
        ResourcesManager.Instance.LoadText(ResourcesManager.locationType.persistentDataPath, Path.Combine(pathWanted == null ? _projectName : pathWanted+_projectName, "XMLs"), _sequenceName + ".xml", LoadModelScene);
    }

    public void GetXmlSequenceOrStepForCurrentPlayer()
    {
        //As we change mode, if we refresh the web page, it tries to automatically load a step
        if (Application.absoluteURL.Contains("?player") && _sequenceName == "player")//Hack to determine we might want to open a sequences list
        {
            _sequenceName = "-1";
        }

        // A real sequence id loads its steps list. "-1" loads a sequences list, chosen by project
        // type in the global version or by IsManual in the preview version. Other project types or
        // versions send no request.
        if(_sequenceName != "-1")
        {
            SetPlayerId(_projectName);
            SetSequenceId(_sequenceName);
            //this callback will load the sequence 
            GlobalModelManager.Instance.GetXMLStepsListForCurrentPlayerAndSequence(LoadModelScene);
        } else
        {
            //no id found for a sequence, open a sequences list
            SetProjectId(_projectName);
            if (My3DplayerManager.Instance.IsGlobalVersion)
            {
                if (GlobalModelManager.Instance.CurrentProjectType == ProjectType.Studio)
                {
                    GlobalModelManager.Instance.GetXMLSequencesListForCurrentPlayer(LoadModelScene);
                }
                else if (GlobalModelManager.Instance.CurrentProjectType == ProjectType.Manuel)
                {
                    GlobalModelManager.Instance.GetXMLSequencesListForCurrentManual(LoadModelScene);
                }
            } else if(My3DplayerManager.Instance.IsPreviewVersion)
            {
                if (IsManual())
                    GlobalModelManager.Instance.GetXMLSequencesListForCurrentManual(LoadModelScene);
                else
                    GlobalModelManager.Instance.GetXMLSequencesListForCurrentPlayer(LoadModelScene);
            }
        }
        
    }

    /// <summary>
    /// Shared callback of every XML loader in this class. The text is HTML-decoded and parsed. A 3D
    /// scene with at least one source goes through the conversion coroutine, named by its first
    /// source file. Any other scene shows its loading screen here.
    /// </summary>
    void LoadModelScene(string s_scene)
    {
        //The text comes HTML-encoded from the server, so it has to be decoded
        s_scene = WebUtility.HtmlDecode(s_scene);
        m_scene = ModelScene.ManualLoadFromText(s_scene);
        CheckLoadingScreenImage();
        if (m_scene.IsScene3D() && m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Count > 0)
        {
            LoadModelSceneFromModelId(m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources[0].m_fileName);
        }
        else
        {
            //necessary only for web player & for sequences list &&  virtual museum
            ControlerPreview.Instance.ShowLoadingScreen(m_scene.m_defaultStateModel.m_sceneInterfaceModel.m_LoadingScreenXmlFileName);

            //Sometimes a sequence has ONLY lights, we then open it as not 3d
            if (m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Count == 0 ||  (m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Count == 1 && m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources[0] is ModelScene3DLight))
            {
                Messenger.Broadcast("_MODEL_LOADED_");
            }
        }
    }

    public void LoadModelSceneFromModelId(string id)
    {
        // _time keeps the start moment in real seconds since startup, and the coroutine runs on
        // ResourcesManager.
        _time = Time.realtimeSinceStartup;
        ResourcesManager.Instance.StartCoroutine(ConvertAndStart());
    }

    private IEnumerator ConvertAndStart()
    {
        // The old animation conversion must finish before the loading screen and the default-state
        // 3D init, so both see converted data.
        yield return m_scene.ConvertOldAnimationSystemCoroutine();

        ControlerPreview.Instance.ShowLoadingScreen(m_scene.m_defaultStateModel.m_sceneInterfaceModel.m_LoadingScreenXmlFileName);
        m_scene.Init3DWithDefaultStateApply(true);

        //Sometimes a sequence has ONLY lights, we then open it as not 3d
        if (m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Count == 0 || (m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources.Count == 1 && m_scene.m_defaultStateModel.m_scene3DModel.m_models3Dsources[0] is ModelScene3DLight))
        {
            Messenger.Broadcast("_MODEL_LOADED_");
        }
    }


    public void Model3DLoaded()
    {
        // Going back is offered when history exists or in the global or external-viewer versions.
        bool isPossibleLoadback = _previousMenu.Count != 0 || My3DplayerManager.Instance.IsGlobalVersion || My3DplayerManager.Instance.IsExternalViewerVersion;
        m_scene.Init(_sequenceName, isPossibleLoadback, IsManual());
        // 3D scenes get transform setters, limits, animations and a unit check. A non-3D manual
        // scene of sequences-selection type instead fills the manual sequence list from its POIs.
        if (m_scene.IsScene3D())
        {
            m_scene.InitTransformSetters();
            m_scene.RecalculateLimits();
            m_scene.InitAnims();
            CheckUnitMeasure();
        }
        else if (IsManual())
        {
            if(m_scene.GetSceneType() == ModelScene.SceneType.SequencesSelection)
                SetManualSequences(m_scene.m_poisModel);
        }
        
        _isPreviewIsInit = true;
    }

    public void ResetScene()
    {
        m_scene = null;
        //La classe ModelScenePOI, est un static. On doit donc lui remettre à défaut après avoir reset la scene pour assurer qu'une nouvelle scene démarrera avec les états par défauts
        ModelScenePOI.ResetDefaultStates();
        // The camera reset is skipped when no root GameObject named CameraManager exists.
        if (GameObject.Find("/CameraManager") != null)
        {
            CameraManager.Instance.ResetCamera();
        }
    }

    public bool IsPreviewInit()
    {
        return _isPreviewIsInit;
    }
    /*
     * Return FALSE if we are a studio player (Many modelsScene possibilities), if not, we do have a default state, true is returned
     */
    public bool CheckHasDefaultState()
    {
        // m_scene must already be set; only a null POI list gives false.
        if (m_scene.m_poisModel == null)
        {
            return false;
        }
        return true;
    }

    #region Manual
    /// <summary>
    /// Changing manual resets the index to -1 and empties the list; the list is filled again when a
    /// sequences-selection scene loads in Model3DLoaded.
    /// </summary>
    public void SetManual(string manuelId)
    {
        _manualId = manuelId;
        _manualOpenSequenceIndex = -1;
        _manualSequencesList = new List<Tuple<string, string>>();
    }
    public void ClearManuel()
    {
        // Only the id is cleared, so IsManual turns false while the old list and index stay.
        _manualId = string.Empty;
    }

    private void SetManualSequences(List<ModelScenePOI> sequences)
    {
        _manualSequencesList = new List<Tuple<string, string>>();
        if(sequences != null)
        {
            foreach (ModelScenePOI msPOI in sequences)
            {
                // Spaces are removed, then the id is split on "|". Example: "P1 | S3" gives
                // ("P1","S3"). Each id needs at least one "|", otherwise ids[1] throws, and parts
                // after the second are ignored.
                string[] ids = msPOI.m_id.Replace(" ", "").Split(new string[] { "|" }, StringSplitOptions.None);
                _manualSequencesList.Add(new Tuple<string, string>(ids[0], ids[1]));
            }
        }
    }

    public void SetCurrentSequenceIndexManuel(int currentSequenceIndex)
    {
        // Stored without a range check; the next OpenNextSequenceManual opens this index plus one.
        _manualOpenSequenceIndex = currentSequenceIndex;
    }

    public bool IsLastSequenceManual()
    {
        // Example: with 3 sequences, index 2 gives true and index 1 gives false. With an empty
        // list, Count-1 is -1, so even -1 counts as last.
        return _manualOpenSequenceIndex >= _manualSequencesList.Count-1;
    }

    public void OpenNextSequenceManual()
    {
        // The index is incremented even when no such sequence exists, so after the error it stays
        // past the end.
        _manualOpenSequenceIndex++;
        if(_manualOpenSequenceIndex< _manualSequencesList.Count)
            OpenSequenceManual(_manualOpenSequenceIndex);
        else
            Debug.LogError("Next sequence doesn't exist, check code");

    }

    private void OpenSequenceManual(int index)
    {
        // ResetAll does not touch _previousMenu, so manual paging adds no back history. The
        // project is switched only when the pair names another one, and the XML is read from the
        // default path.
        _manualOpenSequenceIndex = index;
        ViewPreview.Instance.ShowLoadingScreen("");
        ResetAll();
        string projectId_to_load = _manualSequencesList[_manualOpenSequenceIndex].Item1;
        _sequenceName = _manualSequencesList[_manualOpenSequenceIndex].Item2;
        if(projectId_to_load != _projectName)
        {
            LangManager.Instance.ChangeCurrentProject(projectId_to_load);
            _projectName = projectId_to_load;
        }
        LoadScene();
    }

    public bool IsManual()
    {
        return !string.IsNullOrEmpty(_manualId);
    }

    public bool IsManualId(string id)
    {
        return !string.IsNullOrEmpty(_manualId) && id == _manualId;
    }
    #endregion

    //try to go back one sequence/steps list/preview mode object select
    public void LoadBack(bool keepProject = false, bool isAssociatedModel = false)
    {
        // With no history, nothing happens only in the preview version while an external viewer is
        // opening. At the project selection the app quits. Otherwise manual mode ends and control
        // goes to the global scene, or the selection placeholders are loaded.
        if (_previousMenu.Count == 0)//Hack to make work the player in windows, empty player
        {
            if (!My3DplayerManager.Instance.IsPreviewVersion || !ControlerPreview.Instance.IsOpeningExternalViewer)
            {
                if (_projectName == ControlerPreview.PROJECTSELECTIONNAME)
                {
                    Application.Quit();
                }
                else
                {
                    // QUIT MODE SINGLE MODEL
                    ClearManuel();

                    // The global scene is used in the global version or when the first launch mode
                    // was global. The current player and sequence are emptied unless the app was
                    // opened from a sequences list or keepProject is set.
                    if (My3DplayerManager.Instance.IsGlobalVersion || (My3DplayerManager.Instance.FirstModeLaunch== FirstModeLaunch.Globale))
                    {
                        
                        if (!My3DplayerManager.Instance.DirectFromSequencesList && !keepProject)
                        {
                            GlobalModelManager.Instance.EmptyCurrentPlayerAndSequence();
                        }
                        My3DplayerManager.Instance.OpenGlobalScene();
                    }
                    else
                    {
                        LoadSceneForProjectAndSequenceName(ControlerPreview.PROJECTSELECTIONNAME, ControlerPreview.SEQUENCESELECTIONNAME);
                    }
                }
            }
        }
        else
        {
            ResetAll(false);

            // Pops the latest pair and restores it, changing the language project only when it
            // differs from the current one.
            if (_projectName != _previousMenu[_previousMenu.Count - 1].Item1)
            {
                LangManager.Instance.ChangeCurrentProject(_previousMenu[_previousMenu.Count - 1].Item1);
            }
            _projectName = _previousMenu[_previousMenu.Count - 1].Item1;
            _sequenceName = _previousMenu[_previousMenu.Count - 1].Item2;
            _previousMenu.RemoveAt(_previousMenu.Count - 1);
            //manage case where a step doesn't have any sequence associated in the model
            if (_sequenceName == "-1")
            {
                // "-1" is mapped to the selection placeholder so a sequences list is loaded.
                _sequenceName = ControlerPreview.SEQUENCESELECTIONNAME;
            }
            // With isAssociatedModel the XML is read under "/AssociatedModels/<project>/XMLs".
            string path = isAssociatedModel ? "/AssociatedModels/" : null;
            LoadScene(path);
        }
    }

    /// <summary>
    /// A call with no arguments binds to this overload, not to the one with default values. It
    /// differs only by testing IsGlobalVersion alone, emptying the player unless opened from a
    /// sequences list, and always reading from the default path.
    /// </summary>
    public void LoadBack()
    {
        if (_previousMenu.Count == 0)//Hack to make work the player in windows, empty player
        {
            if (!My3DplayerManager.Instance.IsPreviewVersion || !ControlerPreview.Instance.IsOpeningExternalViewer)
            {
                if (_projectName == ControlerPreview.PROJECTSELECTIONNAME)
                {
                    Application.Quit();
                }
                else
                {
                    // QUIT MODE SINGLE MODEL
                    ClearManuel();

                    if (My3DplayerManager.Instance.IsGlobalVersion)
                    {
                        if (!My3DplayerManager.Instance.DirectFromSequencesList)
                        {
                            GlobalModelManager.Instance.EmptyCurrentPlayerAndSequence();
                        }
                        My3DplayerManager.Instance.OpenGlobalScene();
                    }
                    else
                    {
                        LoadSceneForProjectAndSequenceName(ControlerPreview.PROJECTSELECTIONNAME, ControlerPreview.SEQUENCESELECTIONNAME);
                    }
                }
            }
        }
        else
        {
            ResetAll(false);

            if (_projectName != _previousMenu[_previousMenu.Count - 1].Item1)
            {
                LangManager.Instance.ChangeCurrentProject(_previousMenu[_previousMenu.Count - 1].Item1);
            }
            _projectName = _previousMenu[_previousMenu.Count - 1].Item1;
            _sequenceName = _previousMenu[_previousMenu.Count - 1].Item2;
            _previousMenu.RemoveAt(_previousMenu.Count - 1);
            //manage case where a step doesn't have any sequence associated in the model
            if (_sequenceName == "-1")
            {
                _sequenceName = ControlerPreview.SEQUENCESELECTIONNAME;
            }
            LoadScene();
        }
    }
    /*
    * Some patterns make steps list which points to sequence which goes to steps list etc
    * It's not possible to do
    */
    public void CleanPreviousMenu()
    {
        if (_previousMenu != null)
        {
            if (_previousMenu.Count > 0)
            {
                while (_previousMenu.Count > 1)
                {
                    _previousMenu.RemoveAt(1);
                }
            }
        }
    }

    #region Animation

    /// <summary>
    /// Each animation state change below refreshes the footer play/pause button after the base
    /// call.
    /// </summary>
    public override void PauseAnimation()
    {
        base.PauseAnimation();
        UpdatePlayPauseButtonFooter();
    }

    public override void UnPauseAnimation()
    {
        base.UnPauseAnimation();
        UpdatePlayPauseButtonFooter();
    }

    public override void EndLastAnimationPOI()
    {
        base.EndLastAnimationPOI();
        // true tells the footer the last animation of the POI has ended.
        UpdatePlayPauseButtonFooter(true);
    }
    /*
     * Switch slideshow status from true to false or inverse & updates necessary datas
     * StartNextPoi : indicates if we play the animations of the next poi or not.
     */
    public void SwitchSlideShow(bool state, bool startNextPoi = true)
    {
        // The page changes before the state: not on the last POI, it moves by 1, or by 0 when
        // startNextPoi is false; on the last POI it wraps to the first. The timer is set only when
        // the slideshow starts.
        if (!IsLastPOI())
        {
            ChangePOIWithAdding(startNextPoi ? 1 :0);
        }
        else
        {
            ChangePOIWithId(0);
        }
        m_slideshowStarted = state;
        if (m_slideshowStarted)
        {
            SetSlideshowTimerFromCurrentPoi();
        }
        ViewPreview.Instance.UpdateSlideShowStateInfo(m_slideshowStarted);
    }
    /*
     * @return TRUE = slideshow playing
     */
    public bool IsSlideshowing()
    {
        return m_slideshowStarted;
    }
    /// <summary>
    /// Example: a 5 s POI gives 7 s, raised to 10; a 12 s POI gives 14. With no current POI (index
    /// -1), the previous timer is kept.
    /// </summary>
    public void SetSlideshowTimerFromCurrentPoi()
    {
        if (Scene.GetCurrentPOIindex() != -1)
        {
            //we calculate the pause duration of the poi between animations and add 2 secondes
            float mVPOIslideShowTime = Scene.CurrentPOI.m_scene3DModel.GetDuration(true) + 2f;
            //minimum duration is 10 secondes
            if (mVPOIslideShowTime < 10f)
            {
                mVPOIslideShowTime = 10f;
            }
            SetPOISlideshowTime(mVPOIslideShowTime);
        }
    }

    public void SetPOISlideshowTime(float time)
    {
        m_slideshowTimer = time;
    }

    public float GetSlideshowTimer()
    {
        return m_slideshowTimer;
    }

    public void UpdatePlayPauseButtonFooter(bool isDone = false)
    {
        ViewPreview.Instance.UpdateFooterPlayPauseButton(Scene.CurrentPOI, Scene.IsPaused, isDone);
    }
    #endregion

    public void InitSandboxMode()
    {
        FillObject3DList();
    }

    /// <summary>
    /// Applies the current POI's stored 3D state to the scene objects, passing isFirstLoad through.
    /// </summary>
    public void InitObject3DElementsParametersWithCurrentPOI(bool isFirstLoad = false)
    {
        //First set the default size & position
        _scene3d.LoadPOIState(m_scene.CurrentPOI.m_scene3DModel, isFirstLoad);
    }

    /// <summary>
    /// Same as above but from the default state, always as a first load.
    /// </summary>
    public void InitObject3DElementsParametersWithDefaultState()
    {
        //First set the default size & position
        _scene3d.LoadPOIState(m_scene.m_defaultStateModel.m_scene3DModel, true);
    }

    public void StartExternalViewerForId(string idDatakit)
    {
        LoadDatasAndModelSceneFromModelId(idDatakit);
    }

    /// <summary>
    /// The loading screen is shown and the download id given to the communicator before the data
    /// request starts.
    /// </summary>
    public void LoadDatasAndModelSceneFromModelId(string idDatakit)
    {
        AbstractView.AbstractInstance.ShowLoadingScreen("");
        ResourcesManager.GltfCommunicator.SetDownloadId(idDatakit);
        LoadSceneFromDatakitServer(idDatakit);
    }


    public void LoadSceneFromDatakitServer(string id)
    {
        // The first callback handles a failed request with a popup; the second receives the
        // document text.
        ResourcesManager.GltfCommunicator.GetDatasForDocumentId(() => {
            Debug.LogError("Datas from datakit for model error");
            AbstractView.AbstractInstance.ShowOnlyMessagePopup("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedMissingFile");
        }, (string data) =>
        {
            // A null value means no scene is stored yet, so a new default state is built for this
            // id.
            if (data.Equals("{\"value\":null}"))
            {
                CreateNewDefaultState(id);
            }
            else
            {
                //The text comes wrapped in a {value:"text"} bracket and has been escaped twice, we HAVE to remove it
                string debutStr = "{\"value\":\"";
                // Strips the 10-character prefix {"value":" and then the closing two characters
                // "}. Example: {"value":"<s id=\"1\"/>"} becomes <s id=\"1\"/>, Regex.Unescape
                // gives <s id="1"/>, and HTML entities are decoded last.
                data = data.Remove(0, debutStr.Length);
                //Remove the end
                data = data.Remove(data.Length - 2);
                //Js to c#
                data = Regex.Unescape(data);
                //Unicode
                data = WebUtility.HtmlDecode(data);
                
                m_scene = ModelScene.ManualLoadFromText(data);
                Debug.Log(m_scene);
                if (m_scene == null)
                {
                    Debug.LogError("Unable to deserialize Model scene !");
                    CreateNewDefaultState(id);
                }
            }
            // Runs for a parsed scene and for a new default state alike.
            m_scene.Init3DWithDefaultStateApply(true);
        });
    }

    public void InitScene()
    {
        // Ensures at least one page exists before Init and the animation setup.
        if (m_scene.m_poisModel.Count == 0)
        {
            AddNewPoi();
        }
        m_scene.Init(_sequenceName);
        m_scene.InitAnims();
        Debug.Log(m_scene);
        CheckUnitMeasure();
    }

    public void AddNewPoi()
    {
        ModelScenePOI msPOI = new ModelScenePOI(m_scene.m_defaultStateModel);
        // The id is the localized page word, a space and a 1-based number. Example: with 2 pages
        // already, the new one is numbered 3.
        msPOI.m_id = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Page") + " " + (m_scene.m_poisModel.Count + 1);
        m_scene.m_poisModel.Add(msPOI);
        //We add a default pov only 
        if (m_scene.m_poisModel.Count == 1)
        {
            SetDefaultCamera(msPOI);
        }
    }

    private void SetDefaultCamera(ModelScenePOI msPOI)
    {
        //Set 1st Point of View
        Debug.Log("Add default camera");
        // The camera model is handed to CameraManager before zoom and target are read, so those
        // values come from it. The id equals the list count before the add, so the first one is
        // "0". The height is fixed at 45, and the ratio comes from the main camera.
        ModelSceneCameraPosition msCamera = new ModelSceneCameraPosition();
        if (msPOI.m_sceneCameraModel.m_cameraPositions == null)
        {
            msPOI.m_sceneCameraModel.m_cameraPositions = new List<ModelSceneCameraPosition>();
        }
        //First we init the default ms camera for a new poi
        CameraManager.Instance.SetModelSceneCamera(msPOI.m_sceneCameraModel);
        msCamera.m_id = (msPOI.m_sceneCameraModel.m_cameraPositions.Count).ToString();
        msCamera.m_lId = "None";
        msCamera.m_cameraPosition = new Vector3(0, 45, 0);
        msCamera.m_cameraZoom = CameraManager.Instance.GetCamRelativeZoom();
        msCamera.m_ratio = Camera.main.aspect;
        msCamera.m_targetPosition = CameraManager.Instance.GetTgtPos();
        //Add to the scene > to the current poi
        msPOI.m_sceneCameraModel.m_cameraPositions.Add(msCamera);
        //set the new cam as selected
        ModelSceneCamera.m_cameraPositionIndex = msPOI.m_sceneCameraModel.m_cameraPositions.Count - 1;
    }

    //Gère les appels au pov précédent ou suivant
    public void SelectCameraPositionWithAddingInCurrentPOI(int toAdd)
    {
        // Relative step. Example: index 1 with toAdd -1 gives 0 and is applied; a result outside
        // 0..Count-1 only logs a warning.
        int cameraPosition = ModelSceneCamera.m_cameraPositionIndex + toAdd;
        if (cameraPosition >= 0 && cameraPosition < m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count)
        {
            SelectCameraPositionWithIndexInCurrentPOI(cameraPosition);
        }
        else
        {
            Debug.LogWarning("Warning, try to open a camera positions with out of range index");
        }
        Debug.Log(ModelSceneCamera.m_cameraPositionIndex);
    }

    public void SelectCameraPositionWithIndexInCurrentPOI(int indexCamera) { 
        // Needs a non-null list longer than indexCamera. The static index is set before SetPOV
        // applies that point of view.
        if(m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > indexCamera)
        {
            ModelSceneCamera.m_cameraPositionIndex = indexCamera;
            //aplicate the pov
            CameraManager.Instance.SetPOV(indexCamera, true);
        }
        else
        {
            Debug.LogWarning("indexCamera out of range, please check !");
        }
    }

    /*
    *  Checks whether a previous or next point of view can be selected
    */
    public void CheckCameraChangePossibility(Callback<(bool, bool)> callback)
    {
        (bool, bool) result;
        // A null list disables both directions. Otherwise previous needs an index above 0 and next
        // needs an index other than Count-1. Example: 3 positions at index 2 give (true,false).
        // The result is passed to the callback at once.
        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions == null)
        {
            result = (false, false);
        }
        else { 
            bool canPrevious = ModelSceneCamera.m_cameraPositionIndex <= 0 ? false : true;
            bool canNext = ModelSceneCamera.m_cameraPositionIndex == m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count - 1 ? false : true;
            result = (canPrevious, canNext);
        }
        callback(result);
    }

    /*
    *  Checks whether a previous or next page can be selected
    */
    public void CheckPageChangePossibility(Callback<(bool, bool)> callback)
    {
        bool canPrevious = IsFirstPOI() ? false : true;
        // Next is off on the last POI or when the current index equals count minus one.
        bool canNext = IsLastPOI() || GetPOICount() - 1 == GetCurrentPOIindex() ? false : true;
        (bool, bool) result = (canPrevious, canNext);
        callback(result);
    }
}
/// <summary>
/// Preview 3D element that keeps one snapshot of its transform and visibility until
/// LoadBackTransform restores it.
/// </summary>
public class Object3DElementPreview : Object3DElement
{
    /// <summary>
    /// True while a snapshot is held; only the first SaveTransform after a restore records one.
    /// </summary>
    private bool _modified;
    private Vector3 _position;
    private Quaternion _rotation;
    private Vector3 _scale;
    /// <summary>
    /// Stays true unless the element has a mesh when the snapshot is taken.
    /// </summary>
    private bool _visible = true;

    public Object3DElementPreview() : base()
    {
        m_selection = new List<Object3DElement>();
    }

    override public Object3DElement CreateCopy()
    {
        return new Object3DElementPreview(this);
    }

    /// <summary>
    /// Copies references and flags, and deep-copies the selection through CreateCopy. The snapshot
    /// is not copied, so a copy starts unmodified. Each selection element must be an
    /// Object3DElementPreview, or the foreach cast throws.
    /// </summary>
    public Object3DElementPreview(Object3DElementPreview tocopy) : base()
    {
        m_ref3DObject = tocopy.m_ref3DObject;
        m_parent = tocopy.m_parent;
        m_hasMesh = tocopy.m_hasMesh;
        m_isNotMasked = tocopy.m_isNotMasked;
        m_isSelected = tocopy.m_isSelected;
        m_objectName = tocopy.m_objectName;

        m_selection = new List<Object3DElement>();
        foreach (Object3DElementPreview elem in tocopy.m_selection)
        {
            m_selection.Add(elem.CreateCopy());
        }

    }

    /// <summary>
    /// Only the selection is copied from the list; other fields keep their defaults.
    /// </summary>
    public Object3DElementPreview(List<Object3DElement> tocopy) : base()
    {
        m_selection = new List<Object3DElement>();
        foreach (Object3DElementPreview elem in tocopy)
        {
            m_selection.Add(elem.CreateCopy());
        }

    }

    override public void SetSelected(bool b, bool highlight = true)
    {

        // The snapshot is taken when selecting, not when deselecting.
        if (b)
        {
            SaveTransform();
        }
        base.SetSelected(b, highlight);
    }

    override public void SetMasked(bool b, bool updateXml = false)
    {
        // Masking that comes from an XML update takes no snapshot.
        if (!updateXml)
        {
            SaveTransform();
        }
        base.SetMasked(b, updateXml);
    }

    public void SaveTransform()
    {
        // Records world position and rotation with local scale, and the renderer's enabled flag
        // when there is a mesh.
        if (!_modified)
        {
            _modified = true;
            _position = m_ref3DObject.transform.position;
            _rotation = m_ref3DObject.transform.rotation;
            _scale = m_ref3DObject.transform.localScale;
            if (m_hasMesh)
            {
                _visible = m_ref3DObject.GetComponent<MeshRenderer>().enabled;
            }
        }
    }

    public void LoadBackTransform()
    {
        // SetMasked runs while _modified is still true, so its SaveTransform records nothing. The
        // flag is cleared only after the restore and the tree view refresh.
        if (_modified)
        {
            m_ref3DObject.transform.position = _position;
            m_ref3DObject.transform.rotation = _rotation;
            m_ref3DObject.transform.localScale = _scale;
            SetMasked(_visible);
            AbstractView.AbstractInstance.UpdateTreeView();
            _modified = false;
        }
    }

}
