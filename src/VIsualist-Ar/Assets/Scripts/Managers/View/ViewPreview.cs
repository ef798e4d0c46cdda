/*
 * Builds, shows, hides and destroys every preview-mode UI prefab from one lazily created
 * singleton: the players selection view, the sequences selection view, and the 3D scene UI, which
 * is either the classic header and footer or the minimal combined bar, plus the VR panels.
 * ShowPrefabForSceneType is the switch point: entering a scene type shows its view and clears or
 * destroys the others. In the 3D scene, UpdateViewWithNewIndexPoi pushes the current POI to every
 * live panel and restarts a per-frame coroutine that turns play time into a 0..1 progress value
 * for all progress bars. That coroutine shares _timeCurrentPoi with ResetTimerCurrentPoi, where -2
 * means restart counting. A screen-recording session can start with the minimal UI, and ends
 * through a popup on Escape or through EndRecordSession.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Manager the UI in preview mode
/// </summary>
public class ViewPreview : AbstractView
{
    /// <summary>
    /// Backing field for Instance, filled on first access and then reused.
    /// </summary>
    private static ViewPreview instance;

    [SerializeField]
    private GameObject _PlayersSelectionPrefab;

    [SerializeField]
    private GameObject _SequencesSelectionPrefab;

    [SerializeField]
    private GameObject _HeaderPrefab;

    [SerializeField]
    private GameObject _FooterPrefab;

    [SerializeField]
    private GameObject _EndSequencePopupPrefab;
    [SerializeField]
    private GameObject _FooterHeaderMinimalUIPrefab;

    [SerializeField]
    private GameObject _SecondaryHandVRPrefab;
    
    [SerializeField]
    private GameObject _UI3DVRPrefab;

    [SerializeField]
    private GameObject _RecorderSession;

    private PlayersSelectionViewPreview _playersSelectionViewPreview;
    private SequencesSelectionViewPreview _sequencesSelectionViewPreview;

    private Header3DViewPreview _headerViewPreview = null;
    private Footer3DViewPreview _footerViewPreview = null;
    private EndPlayerSequencePopupViewEditor _endPlayerSequencePopup = null;
    private FooterHeaderMinimalViewPreview _footerHeaderMinimalUI = null;

    private UISecondaryHandMenu _secondaryHandMenuVR = null;

    private UI3DVR _UI3DVR = null;

    /// <summary>
    /// Handle of the running progress coroutine, kept so a new POI can stop the previous loop
    /// before starting its own.
    /// </summary>
    private Coroutine _progressPoiCoroutine = null;
    /// <summary>
    /// Last play time pushed to the progress bars; -2 is the reset value set by
    /// ResetTimerCurrentPoi, and -1 means the POI has no animation, so its bar shows full.
    /// </summary>
    private float _timeCurrentPoi;

    private CameraCapture _cameraCapture;
    private bool _isRecording = false;
    private RecorderUIViewPreview _recorderUIViewPreview = null;

    /// <summary>
    /// Chooses the minimal bar over the classic header and footer when the 3D view is shown;
    /// InitScene3DUI sets it from the inverse of showHomeButton.
    /// </summary>
    private bool _isMinimalUI;

    public static ViewPreview Instance
    {
        get
        {
            // The singleton is resolved through a GameObject named "View"; if one exists without
            // this component, instance stays null, Init is skipped and an error is logged, so the
            // search repeats on the next access.
            if (instance == null)
            {
                GameObject viewObject = GameObject.Find("View");
                if (viewObject == null)
                {
                    viewObject = new GameObject("View");
                    instance = viewObject.AddComponent<ViewPreview>();
                }
                else
                {
                    instance = viewObject.GetComponent<ViewPreview>();
                }

                // Init also instantiates the common prefabs, so it runs once, right when the
                // instance is first resolved.
                instance?.Init();

                if (instance == null)
                {
                    Debug.LogError("VIEW PREVIEW Call");
                }
            }

            return instance;
        }
    }

    public SequencesSelectionViewPreview SequencesSelectionViewPreview
    {
        get => _sequencesSelectionViewPreview;
    }

    /// <summary>
    /// Init the view
    /// </summary>
    public override void Init()
    {
        base.Init();

        InstantiateCommonPrefab();
    }

    protected override void Update()
    {
        // Escape is only handled while a recording session runs, and it asks for confirmation
        // rather than stopping at once.
        if (_isRecording && Input.GetKeyDown(KeyCode.Escape))
        {
            ShowPopupEscapeCapture();
        }
    }

    public override bool Is3DClickable()
    {
        // The header exists only once the 3D scene UI has been built, so 3D clicks stay disabled
        // in the selection screens and whenever the pointer is over a panel.
        return _headerViewPreview != null && !IsInsideAnyWindow() && base.Is3DClickable();
    }

    public override bool IsInsideAnyWindow()
    {
        // Each panel adds its hover flag only if it exists; the open end-of-sequence popup and the
        // base windows also block 3D input.
        bool isInside = false;
        if (_headerViewPreview != null)
        {
            isInside = _headerViewPreview.IsInsideWindow;
        }
        if (_footerViewPreview != null)
        {
            isInside = isInside || _footerViewPreview.IsInsideWindow;
        }
        if (_footerHeaderMinimalUI != null)
        {
            isInside = isInside || _footerHeaderMinimalUI.IsInsideWindow;
        }

        return isInside || IsOpenPublicatePlayerPopup() || base.IsInsideAnyWindow();
    }

    public void ShowPrefabForSceneType(ModelScene.SceneType sceneType)
    {
        switch (sceneType)
        {
            case ModelScene.SceneType.PlayersSelection:
                ShowHidePlayersSelectionView();
                ShowHideSequencesSelectionView(false);

                // The sequences view is hidden and emptied, not destroyed, so going back to it
                // reuses the same instance.
                CleanSequencesSelection();
                Destroy3DView();

                break;
            case ModelScene.SceneType.SequencesSelection:
                ShowHidePlayersSelectionView(false);

                CleanPlayersSelection();
                ShowHideSequencesSelectionView();

                Destroy3DView();

                break;
            case ModelScene.SceneType.Scene3D:
                ShowHide3DView();

                // In the 3D scene both selection views are destroyed, so they are instantiated
                // again from their prefabs when next shown.
                DestroyPlayersSelection();
                DestroySequenceslection();

                break;
        }
    }

    public void ShowHidePlayersSelectionView(bool show = true)
    {
        // Created only when showing, so hiding a view that was never built does nothing.
        if (_playersSelectionViewPreview == null && show)
        {
            _playersSelectionViewPreview = Instantiate(_PlayersSelectionPrefab).GetComponent<PlayersSelectionViewPreview>();
        }
        if (_playersSelectionViewPreview != null)
        {
            _playersSelectionViewPreview.gameObject.SetActive(show);
        }
    }

    public void SetPlayerSelectionView()
    {
        StartCoroutine(SetPlayerSelectionViewCoroutine());

        //Destroy the popup user
        if (_endPlayerSequencePopup != null)
        {
            // The popup is destroyed right away, before the coroutine's Init runs on a later
            // frame.
            Destroy(_endPlayerSequencePopup.gameObject);
            _endPlayerSequencePopup = null;
        }
    }

    private IEnumerator SetPlayerSelectionViewCoroutine()
    {
        // Init on the players view needs localisation, so this polls once per frame end until
        // LangManager is ready, then waits one more frame.
        while(!LangManager.Instance.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();

        if (_playersSelectionViewPreview != null)
        {
            _playersSelectionViewPreview.Init();
        }
    }

    private void DestroyPlayersSelection()
    {
        if (_playersSelectionViewPreview != null)
        {
            Destroy(_playersSelectionViewPreview.gameObject);
        }
    }

    private void CleanPlayersSelection()
    {
        if (_playersSelectionViewPreview != null)
        {
            _playersSelectionViewPreview.DestroyExistingPlayers();
        }
    }

    public void ShowHideSequencesSelectionView(bool show = true)
    {
        if (_sequencesSelectionViewPreview == null && show)
        {
            _sequencesSelectionViewPreview = Instantiate(_SequencesSelectionPrefab).GetComponent<SequencesSelectionViewPreview>();
        }
        if (_sequencesSelectionViewPreview != null)
        {
            _sequencesSelectionViewPreview.gameObject.SetActive(show);
        }
    }

    public void SetPlayerAndCreateSequencesInSequencesSelectionView(ModelScenePOI defaultStatePoi, System.Collections.Generic.List<ModelScenePOI> pois, bool isManual = false)
    {
        if (_sequencesSelectionViewPreview != null)
        {
            _sequencesSelectionViewPreview.SetPlayerAndCreateSequences(defaultStatePoi, pois, isManual);
        }

        // Makes sure the end-of-sequence popup exists for this POI list, with its home button
        // shown.
        InitEndPlayerSequencePopup(true, pois);
    }

    private void DestroySequenceslection()
    {
        if (_sequencesSelectionViewPreview != null)
        {
            Destroy(_sequencesSelectionViewPreview.gameObject);
        }
    }

    private void CleanSequencesSelection()
    {
        if (_sequencesSelectionViewPreview != null)
        {
            _sequencesSelectionViewPreview.DestroyExisitingSequences();
        }
    }

    private void UpdateSequenceSelectionOrganisationImage(Sprite sprite)
    {   
        // No null check here; the only caller, UpdateOrganisationImage, checks that the view
        // exists and is active.
        _sequencesSelectionViewPreview.SetOrganisationImage(sprite);
    }

    // Update the organisation image on every views
    protected override void UpdateOrganisationImage()
    {
        base.UpdateOrganisationImage();

        // Update view
        if (_sequencesSelectionViewPreview != null && _sequencesSelectionViewPreview.gameObject.activeInHierarchy)
        {
            UpdateSequenceSelectionOrganisationImage(_organisationSprite);
        }
    }

    private void ShowHide3DView(bool show = true)
    {
        // The VR 3D UI exists only in VR sessions, which is why the secondary hand menu decides
        // whether it is toggled.
        if (_secondaryHandMenuVR != null) ShowHideUI3DVR(show);
        if ( _isMinimalUI )
        {
            // All three bars are shown first so every prefab gets instantiated; SwitchToMinimalUI
            // then hides the classic header and footer, which stay ready for SwitchToClassicUI.
            ShowHideMinimalUI(show);
            ShowHideHeaderViewPreview(show);
            ShowHideFooterViewPreview(show);
            SwitchToMinimalUI();

            // Recording only starts from the minimal branch, when the player was asked to record
            // the current sequence.
            if (My3DplayerManager.Instance.RecordCurrentSequence)
            {
                InitialiazeRecordPrefab();
            }
        }
        else
        {
            ShowHideHeaderViewPreview(show);
            ShowHideFooterViewPreview(show);
        }
    }

    private void Destroy3DView()
    {
        // Fields are not reset to null; the later null checks rely on Unity treating destroyed
        // objects as equal to null, so the show methods instantiate new copies.
        if (_headerViewPreview != null)
        {
            Destroy(_headerViewPreview.gameObject);
        }
        if (_footerViewPreview != null)
        {
            Destroy(_footerViewPreview.gameObject);
        }

        if (_footerHeaderMinimalUI != null)
        {
            Destroy(_footerHeaderMinimalUI.gameObject);
        }
        
        if (_UI3DVR != null)
        {
            Destroy(_UI3DVR.gameObject);
        }
    }

    private void ShowHideHeaderViewPreview(bool show = true)
    {
        if (_headerViewPreview == null && show)
        {
            _headerViewPreview = Instantiate(_HeaderPrefab).GetComponent<Header3DViewPreview>();
        }

        // SetActive is called without a guard, so hiding requires the header to have been created
        // earlier; the footer and minimal bar work the same way.
        _headerViewPreview.gameObject.SetActive(show);
    }

    private void ShowHideFooterViewPreview(bool show = true)
    {
        if (_footerViewPreview == null && show)
        {
            _footerViewPreview = Instantiate(_FooterPrefab).GetComponent<Footer3DViewPreview>();
        }

        _footerViewPreview.gameObject.SetActive(show);
    }

    public void ShowHideUnitMesure(bool show)
    {
        // Measure-unit toggles are ignored outside preview mode.
        if ( AbstractControler.IsPreviewMode )
        {
            _footerHeaderMinimalUI?.ShowHideMesureUnit(show);
            _footerViewPreview?.ShowHideMesureUnit(show);
        }
    }

    public void UpdateViewWithNewIndexPoi(ModelScenePOI currentPoi, int currentPoiIndex, bool isPaused)
    {
        // Stopping the previous loop keeps one coroutine per POI writing to the progress bars.
        if (_progressPoiCoroutine != null)
        {
            StopCoroutine(_progressPoiCoroutine);
        }

        //Update Window
        _headerViewPreview.UpdateHeaderWithIndexPoi(currentPoiIndex);
        if (_secondaryHandMenuVR != null) UpdateViewWithNewIndexPoiVR(currentPoi, currentPoiIndex);
        _footerHeaderMinimalUI?.UpdateFooterWithCurrentPoi(currentPoi, currentPoiIndex, isPaused, false);
        _footerViewPreview.UpdateFooterWithCurrentPoi(currentPoi, currentPoiIndex, isPaused, false);
        _recorderUIViewPreview?.SetCurrentPoi(currentPoi, currentPoiIndex);

        //Update Progress Bar       
        StartProgressPOICoroutine(currentPoi);  // !! Toujours a faire en dernier, (car on set l'avancement du player a 0)        
    }

    private void StartProgressPOICoroutine(ModelScenePOI currentPoi)
    {
        ResetTimerCurrentPoi();

        _progressPoiCoroutine = StartCoroutine(CurrentPOIProgressBarCoroutine(currentPoi));
    }

    private IEnumerator CurrentPOIProgressBarCoroutine(ModelScenePOI currentPOI)
    {
        // A POI with no animation starts at -1, so its bar reads full. With duration 10 and 4 s
        // spent in Play, the bar reads 0.4; at 12 s the ratio reaches 1.2, so the bar stays at 1.
        bool isDone = !currentPOI.m_scene3DModel.HasAnimationsToPlay(); //Init by checking if play or not the animator
        float durationPoi = currentPOI.m_scene3DModel.GetDuration();
        float currentTime = isDone ? -1f : 0;

        while (true)
        {
            // ResetTimerCurrentPoi wrote -2, so counting restarts; because -2 then differs from
            // currentTime, the bars are refreshed in the same pass.
            if (_timeCurrentPoi == -2)
            {
                isDone = !currentPOI.m_scene3DModel.HasAnimationsToPlay();
                currentTime = isDone ? -1f : 0;
            }
            // Check if POI is Done by Checking if there is animation to play and if total time play is equal to duration playing
            if (currentPOI.m_scene3DModel.CurrentState == ModelScene3D.POIState.Play)
            {
                currentTime += Time.deltaTime;
            }
            else if (currentPOI.m_scene3DModel.CurrentState == ModelScene3D.POIState.Stop || currentPOI.m_scene3DModel.CurrentState == ModelScene3D.POIState.Wait)
            {
                // Stop and Wait rewind the count to zero instead of pausing it, so resuming Play
                // starts from an empty bar.
                currentTime = 0f;
            }
            else if (currentPOI.m_scene3DModel.CurrentState == ModelScene3D.POIState.Done)
            {
                isDone = true;
            }
            // Bars are only written when the time changed, so a paused POI causes no UI updates.
            if (currentTime != _timeCurrentPoi)
            {
                _timeCurrentPoi = currentTime;
                float progress = 1f;
                // A zero duration gives an infinite or NaN ratio, which fails the < 1 test, so the
                // bar reads 1.
                if (!isDone && _timeCurrentPoi / durationPoi < 1f)
                {
                    progress = _timeCurrentPoi / durationPoi;
                }
                SetProgressBarsValue(progress);
            }

            // The loop never exits by itself; it ends only through StopCoroutine in
            // UpdateViewWithNewIndexPoi or when this object is destroyed.
            yield return new WaitForEndOfFrame();
        }
    }

    private void SetProgressBarsValue(float value)
    {
        SetProgressBarFooterValue(value);
        SetProgressBarValueHeader(value);
        if (_secondaryHandMenuVR != null) SetProgressBarValueVR(value);
    }

    public void InitScene3DUI(bool showHomeButton, string sequenceId, System.Collections.Generic.List<ModelScenePOI> pois)
    {
        // Hiding the home button selects the minimal UI for the next ShowHide3DView.
        _isMinimalUI = !showHomeButton;

        // The footer must be initialised before the header and popup; it also resets the POI
        // timer.
        InitFooter(pois); 
        InitHeader(showHomeButton, sequenceId, pois);
        SetCurrentPoiEndPlayerSequencePopup(showHomeButton, sequenceId);
        if (_UI3DVR != null) InitUI3DVRListPois(pois);
        if (_secondaryHandMenuVR != null)
        {
            // The secondary hand menu has separate layouts for the external viewer and for plain
            // preview.
            if (ControlerPreview.Instance.IsOpeningExternalViewer)
                _secondaryHandMenuVR.SetUISecondaryHandForExternalViewer();
            else
                _secondaryHandMenuVR.SetUISecondaryHandForPreview();
        }
    }

    public void InitScene3DUIExternalViewer()
    {
        _headerViewPreview.ShowHideHomeButton(false);
    }
    private void InitHeader(bool showHomeButton, string sequenceId, System.Collections.Generic.List<ModelScenePOI> pois)
    {
        _headerViewPreview.ShowHideHomeButton(showHomeButton);
        _headerViewPreview.Init(sequenceId, pois);
    }

    public void UpdateSlideShowStateInfo(bool isSlideShowing)
    {
        _headerViewPreview.UpdateSlideShowStateInfo(isSlideShowing);
    }

    private void SetProgressBarValueHeader(float value)
    {
        _headerViewPreview.SetProgressBarValue(value);
    }
    
    public float GetHeaderHeight()
    {
        return _headerViewPreview.HeightWindow;
    }

    private void InitFooter(System.Collections.Generic.List<ModelScenePOI> pois)
    {
        _footerHeaderMinimalUI?.Init(pois);
        _footerViewPreview.Init(pois);
        // Resetting here makes a running progress coroutine restart its count against the new POI
        // list.
        ResetTimerCurrentPoi();
    }

    public void ResetTimerCurrentPoi()
    {
        // -2 is not a real time value; CurrentPOIProgressBarCoroutine checks for it every frame to
        // restart its count.
        _timeCurrentPoi = -2;
    }

    public void UpdateFooterPlayPauseButton(ModelScenePOI currentPoi, bool isPaused, bool isDone)
    {
        _footerHeaderMinimalUI?.UpdatePlayPauseButtonFooter(currentPoi, isPaused, isDone);
        _footerViewPreview.UpdatePlayPauseButtonFooter(currentPoi, isPaused, isDone);
    }

    private void SetProgressBarFooterValue(float value)
    {
        _footerHeaderMinimalUI?.SetProgressBarValue(value);
        _footerViewPreview.SetProgressBarValue(value);
    }

    public void CloseAllMenu()
    {
        // Only the classic footer has a POI menu to close; in minimal mode this does nothing.
        if ( !_isMinimalUI )
        {
            _footerViewPreview?.ClosePoiMenu();
        }
    }

    public void CleanPrefab()
    {
        CleanPlayersSelection();
        CleanSequencesSelection();
    }

    public void InitEndPlayerSequencePopup(bool showHomeButton, System.Collections.Generic.List<ModelScenePOI> pois)
    {
        // The popup is created once, parented to the canvas and hidden; later calls keep the first
        // POI list even if a new one is given.
        if (_endPlayerSequencePopup == null)
        {
            _endPlayerSequencePopup = GameObject.Instantiate(_EndSequencePopupPrefab, _canvasTransform).GetComponent<EndPlayerSequencePopupViewEditor>();
            _endPlayerSequencePopup.Init(showHomeButton, pois);

            _endPlayerSequencePopup.gameObject.SetActive(false);
        }
    }

    public void SetCurrentPoiEndPlayerSequencePopup(bool showHomeButton, string sequenceId)
    {
        if (_endPlayerSequencePopup == null)
        {
            _endPlayerSequencePopup = GameObject.Instantiate(_EndSequencePopupPrefab, _canvasTransform).GetComponent<EndPlayerSequencePopupViewEditor>();
            // If nothing created the popup yet, it is built without a POI list before the current
            // sequence is set.
            _endPlayerSequencePopup.Init(showHomeButton, null);

            _endPlayerSequencePopup.gameObject.SetActive(false);
        }

        _endPlayerSequencePopup?.SetCurrentPoi(sequenceId);
    }

    public void ShowPublicatePlayerPopup()
    {
        if (_endPlayerSequencePopup == null)
        {
            // A popup created here skips Init, unlike the other two creation paths.
            _endPlayerSequencePopup = GameObject.Instantiate(_EndSequencePopupPrefab, _canvasTransform).GetComponent<EndPlayerSequencePopupViewEditor>();
        }

        _endPlayerSequencePopup.OnClickOpenWindow();
        _endPlayerSequencePopup.gameObject.SetActive(true);
    }

    public bool IsOpenPublicatePlayerPopup()
    {
        return _endPlayerSequencePopup != null && _endPlayerSequencePopup.IsOpen;
    }

    public void ShowHideMinimalUI(bool show = true)
    {
        if ( _footerHeaderMinimalUI == null && show )
        {
            // The minimal bar is created lazily on show; hiding it before it exists fails because
            // SetActive is unguarded.
            _footerHeaderMinimalUI = Instantiate(_FooterHeaderMinimalUIPrefab).GetComponent<FooterHeaderMinimalViewPreview>();
        }
        _footerHeaderMinimalUI.gameObject.SetActive(show);
    }

    public void ActiveMinimalUI()
    {
        _isMinimalUI = true;
    }

    public void SwitchToMinimalUI()
    {
        // The flag is set first so later checks such as CloseAllMenu see minimal mode while the
        // bars swap.
        ActiveMinimalUI();
        ShowHideMinimalUI();
        ShowHideHeaderViewPreview(false);
        ShowHideFooterViewPreview(false);
    }

    public void SwitchToClassicUI()
    {
        _isMinimalUI = false;
        ShowHideMinimalUI(false);
        ShowHideHeaderViewPreview();
        ShowHideFooterViewPreview();
    }

    private void InitialiazeRecordPrefab()
    {
        if (_cameraCapture == null)
        {
            // Runs only while no capture exists. The output file name is the project name and the
            // sequence name joined by an underscore, and recording starts immediately.
            _cameraCapture = Instantiate(_RecorderSession).GetComponent<CameraCapture>();
            _recorderUIViewPreview = _cameraCapture.InstanceCanvasOverlay().GetComponent<RecorderUIViewPreview>();
            _cameraCapture.OnClickChooseResolution(My3DplayerManager.Instance.ResolutionChooseWidth, My3DplayerManager.Instance.ResolutionChooseHeight, My3DplayerManager.Instance.ResolutionChooseFPS, GlobalModelManager.Instance.CurrentProject.name + "_" + GlobalModelManager.Instance.CurrentSequence.name);
            _cameraCapture.SelectedPath(My3DplayerManager.Instance.PathChoose);
            _recorderUIViewPreview.SetSizeRectTransformTexture();
            _cameraCapture.InstanceCanvasUser();

            StartStopRecordSession();
        }
    }

    public void StartStopRecordSession()
    {
        // Whatever its name, this always marks recording as running and presses the capture record
        // button; stopping goes through EndRecordSession.
        _isRecording = true;
        _cameraCapture.OnClickRecordButton();
    }

    private void ShowPopupEscapeCapture()
    {
        ShowMessagePopup("INTERNALM3PSYSAZA_StopRecordingPopUpTitle", 
            "INTERNALM3PSYSAZA_StopRecordingPopUpMessage", 
            new Callback(() =>
            {
                // Confirming stops with forceStopAndDelete set; cancelling has no callback and
                // recording goes on.
                EndRecordSession(true);
            }) ,
            null,
            "INTERNALM3PSYSAZA_SequenceCancel", 
            "INTERNALM3PSYSAZA_StopRecordingPopUpButton");
    }

    public void EndRecordSession(bool forceStopAndDelete = false)
    {
        // A forced stop shows the loading screen with an empty key, since no record will be kept.
        ShowLoadingScreen(forceStopAndDelete == false ? "INTERNALM3PSYSAZA_LoadingRecord" : "");
        StartCoroutine(WaitBeforeCloseFFMpegExe(forceStopAndDelete));
    }

    private IEnumerator WaitBeforeCloseFFMpegExe(bool forceStopAndDelete = false)
    {
        // The capture is stopped a quarter second after the loading screen appears.
        yield return new WaitForSeconds(0.25f);
        _cameraCapture.StopRecording(forceStopAndDelete);

        if (!forceStopAndDelete)
        { 
            // The output folder opens only when the recording was kept.
            _cameraCapture.OpenFolderFileVideo();
        }

        _isRecording = false;
        // Destroy receives the CameraCapture component, so only that component is removed; the
        // flag reset and the home broadcast then return to the home screen.
        Destroy(_cameraCapture);
        My3DplayerManager.Instance.RecordCurrentSequence = false;
        Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_");
    }

    public void OpenPlayerInSidePanelVR(ProjectModel player)
    {
        // The players selection view must exist, so this applies only in the players selection
        // screen.
        _playersSelectionViewPreview.OpenPlayerInSidePanelVR(player);
    }

    public void OpenVRMedia(string path, ModelSceneMediaMarker.MediaType type)
    {
        if (_UI3DVR != null)
        {
            // Only VR sessions open media here; audio is ignored, and a marker with no media shows
            // its description text.
            switch (type)
            {
                case ModelSceneMediaMarker.MediaType.Audio:
                    break;
                case ModelSceneMediaMarker.MediaType.Picture:
                    _UI3DVR.OpenMediaImageVR(path);
                    break;
                case ModelSceneMediaMarker.MediaType.Movie:
                    _UI3DVR.OpenMediaVideoVR(path);
                    break;
                case ModelSceneMediaMarker.MediaType.Document:
                    _UI3DVR.OpenPDFVR(path);
                    break;
                case ModelSceneMediaMarker.MediaType.None:
                    _UI3DVR.ShowDescriptionText();
                    break;
            }
        }
    }
    
    public void InstantiateAndInitSecondaryHandUIVR()
    {
        if ( _secondaryHandMenuVR == null )
        {
            // The menu is reused when present, but Init and the reparenting to the hand run on
            // every call.
            _secondaryHandMenuVR = Instantiate(_SecondaryHandVRPrefab).GetComponent<UISecondaryHandMenu>();   
        }

        _secondaryHandMenuVR.Init();
        UpdateSecondaryHandPositionVR();
    }

    private void ShowHideUI3DVR(bool show)
    {
        // The VR panel is created even when hiding, so this never fails on a missing instance.
        if ( _UI3DVR == null )
        {
            _UI3DVR = Instantiate(_UI3DVRPrefab).GetComponent<UI3DVR>(); 
        }

        _UI3DVR.gameObject.SetActive(show);
    }

    private void InitUI3DVRListPois(System.Collections.Generic.List<ModelScenePOI> pois)
    {
        _UI3DVR.InitListPOI(pois);
    }
    
    public void OpenCloseMenuMediasVR(bool open = true)
    {
        _UI3DVR.OpenCloseMenuMedias(open);
    }

    public void OpenCloseMenuPoisVR(bool open = true)
    {
        _UI3DVR.OpenCloseMenuPois(open);
    }

    public void OpenCloseMenuOptionsVR(bool open = true)
    {
        _UI3DVR.OpenCloseMenuOptions(open);
    }

    public void CloseAllMenuVR()
    {
        OpenCloseMenuMediasVR(false);
        OpenCloseMenuPoisVR(false);
        OpenCloseMenuOptionsVR(false);
    }

    private void SetProgressBarValueVR(float value)
    {
        _secondaryHandMenuVR.SetCurrentPOIProgressBar(value);
    }

    /// <summary>
    /// Needs both VR objects; callers check only the secondary hand menu, which is created with the
    /// VR session.
    /// </summary>
    private void UpdateViewWithNewIndexPoiVR(ModelScenePOI poi, int indexPoi)
    {
        _secondaryHandMenuVR.SetCurrentPOIInfo(poi, indexPoi);
        _UI3DVR.SelectPoiInListAsCurrent(indexPoi);
        
        _UI3DVR.InstantiateMedias(poi);
    }

    public void UpdateSecondaryHandPositionVR()
    {
        // worldPositionStays is false, so the menu takes its local offsets relative to the
        // secondary hand rather than keeping its world position.
        _secondaryHandMenuVR.transform.SetParent(VRManager.Instance.VrController.GetSecondaryHand().transform, false);

        if (ControlerPreview.Instance.IsOpeningExternalViewer)
        {
            _secondaryHandMenuVR.SetPositionWithSecondaryHandExternalViewer();
        }
        else
        {
            _secondaryHandMenuVR.SetPositionWithSecondaryHandPreview();
        }
        
    }

    public void DisplayCurrentPOITextInfoSecondaryHandVR(bool display)
    {
        // The POI text on the hand menu is never toggled in the external viewer.
        if ( _secondaryHandMenuVR != null && !ControlerPreview.Instance.IsOpeningExternalViewer)
        {
            _secondaryHandMenuVR.DisplayCurrentPOITextInfo(display);
        }
    }

    public bool IsSecondaryHandMenuOpen()
    {
        return _secondaryHandMenuVR.IsMenuOpen;
    }

    public void ForceToggleRulerToFalse()
    {  
    }

    public void OnClickSharingOptionsButton()
    {
        // Sharing options are handled by the controller; the view only forwards the click.
        ControlerPreview.Instance.OnClickSharingOptionsButton();
    }
}
