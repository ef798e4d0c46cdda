// ControlerPreview in VR: the VR rig (VRManager) kept in step with the player state, the sandbox (grab, ruler, exploded view, cross-section modules) and the pages/cameras of a model.
using System.Collections;
using UnityEngine;

public partial class ControlerPreview
{
    /// <summary>
    /// Each sandbox tool is added to this GameObject as a component the first time it is needed and
    /// then kept and reused. Switching tools only disables or deactivates them; they are never
    /// destroyed here.
    /// </summary>
    private RulerVRModule _rulerSandboxModule;
    private ExplodedViewVRModule _explodedViewSandboxModule;
    private CrossSectionVRModule _crossSectionSandboxModule;
    /// <summary>
    /// Set to true only by StartNewRulerSandBoxModule and back to false by StopRulerSandboxMode.
    /// IsRulerModuleActive needs both this flag and an existing ruler module.
    /// </summary>
    private bool _isRulerSandboxActive = false;

    #region VR rig
    /// <summary>
    /// Waits one frame at a time until VRManager reports it is initialised, then applies the player
    /// state as if the model were shown. That way, if the player is already in Scene3D, the
    /// avatar's scale and position are still set up.
    /// </summary>
    private IEnumerator WaitVRInitThenUpdate()
    {
        while (!VRManager.Instance.IsInit)
        {
            yield return null;
        }
        UpdateVRFromState(true);
    }

    // Scale and place the avatar on the model once it is shown, then hands, environment and menus from the player state
    private void UpdateVRFromState(bool isShown)
    {
        // Without VR, or before the rig is initialised, nothing is done. WaitVRInitThenUpdate is
        // the path that catches up once initialisation finishes.
        if (!_isVR || !VRManager.Instance.IsInit)
        {
            return;
        }
        // The avatar's scale and position are reset only when the model is shown in Scene3D. Every
        // other call only refreshes the rig from the player state.
        if (isShown && CurrentPlayerState == GlobalPlayerState.Scene3D)
        {
            VRManager.Instance.InitVRScaleAndPosition();
        }
        VRManager.Instance.UpdateVRFromPlayer3DState();
    }

    // Another step chosen: the POI zone goes under its camera, and with the "forced teleport" option the avatar is taken there
    private void UpdateVRAfterPoiChange()
    {
        // Outside Scene3D a step change leaves the POI zone and the avatar where they are.
        if (!_isVR || !VRManager.Instance.IsInit || CurrentPlayerState != GlobalPlayerState.Scene3D)
        {
            return;
        }
        // The zone is moved to the new step before the avatar placement is requested.
        VRManager.Instance.UpdatePoiZonePosition();
        VRManager.Instance.SetAvatarPositionOnCameraPoi();
    }

    /// <summary>
    /// The primary hand reads _componentSelectionModule and any other hand reads the secondary
    /// module. A missing module, or one that is not a ComponentSelectionPreviewVRModule (the
    /// as-cast gives null), reports None.
    /// </summary>
    public new ComponentSelectionPreviewVRModule.SelectionVRState GetSelectionVRStateForHand(AbstractVRController.HandType hand)
    {
        ComponentSelectionPreviewVRModule module = (hand == AbstractVRController.HandType.PrimaryHand ? _componentSelectionModule : _componentSelectionSecondaryModule) as ComponentSelectionPreviewVRModule;
        return module != null ? module.CurrentState : ComponentSelectionPreviewVRModule.SelectionVRState.None;
    }
    #endregion

    #region Sandbox
    private void OnClickStartStopSandbox()
    {
        if (IsPreviewSandBoxVRMode)
        {
            StopSandbox();
        }
        else
        {
            StartSandbox();
        }
    }

    // The parts can be grabbed with both hands; the sequence waits
    private void StartSandbox()
    {
        if (_modelPreview == null || _modelPreview.Scene == null || !_modelPreview.Scene.IsScene3D())
        {
            return;
        }
        // When the external viewer is opening, the animation is not paused. StopSandbox matches
        // this by unpausing only outside the external viewer, and only when the scene is actually
        // paused.
        if (!_isOpeningExternalViewer)
        {
            _modelPreview.PauseAnimation();
        }
        Mode = UserMode.PreviewSandBoxVR;
        // The object list is prepared for the sandbox only once. A later start reuses the list
        // that is already initialised.
        if (!_modelPreview.IsObject3DListInit())
        {
            _modelPreview.InitSandboxMode();
        }
        // Outside VR the mode still switches to the sandbox, but no hand selection modules are
        // added.
        if (_isVR && VRManager.Instance.IsInit)
        {
            _componentSelectionModule = AddHandSelectionModule(AbstractVRController.HandType.PrimaryHand);
            _componentSelectionSecondaryModule = AddHandSelectionModule(AbstractVRController.HandType.SecondaryHand);
        }
    }

    /// <summary>
    /// Each call adds a new component. Init runs before InitHand binds the module to its hand.
    /// </summary>
    private ComponentSelectionPreviewVRModule AddHandSelectionModule(AbstractVRController.HandType hand)
    {
        ComponentSelectionPreviewVRModule module = gameObject.AddComponent<ComponentSelectionPreviewVRModule>();
        module.Init();
        module.InitHand(hand);
        return module;
    }

    private void StopSandbox()
    {
        // Every tool is stopped first. ResetAssembly then puts the parts back and clears the
        // rulers, the explosion and the cut, before the selection modules are destroyed and the
        // mode returns to Preview.
        StopRulerSandboxMode();
        StopExplodedViewSandboxModule();
        StopCrossSectionSandboxModule();
        ResetAssembly();
        DestroyComponentSelectionModule();
        Mode = UserMode.Preview;
        if (!_isOpeningExternalViewer && _modelPreview.IsPausedScene())
        {
            _modelPreview.UnPauseAnimation();
        }
    }

    // Parts back where the step (or the model's default state) puts them; no cut, no explosion, no ruler
    public void ResetAssembly()
    {
        // The tool cleanup runs even without a 3D scene. The early return below only skips moving
        // the parts.
        CancelRulerSandBoxModule();
        RemoveAllRulers();
        if (_explodedViewSandboxModule != null)
        {
            _explodedViewSandboxModule.ResetExplode();
        }
        ResetAndDisableCrossSectionModule();
        if (_modelPreview == null || _modelPreview.Scene == null || !_modelPreview.Scene.IsScene3D())
        {
            return;
        }
        if (_modelPreview.IsObject3DListInit())
        {
            // The saved transforms are restored first. Element parameters are then applied from
            // the default state in the external viewer, or from the current POI. With neither,
            // only the saved transforms apply.
            _modelPreview.GetObject3DList().LoadBackElementTransform();
        }
        if (_isOpeningExternalViewer)
        {
            _modelPreview.InitObject3DElementsParametersWithDefaultState();
        }
        else if (_modelPreview.Scene.CurrentPOI != null)
        {
            _modelPreview.InitObject3DElementsParametersWithCurrentPOI();
        }
        // The limits are recomputed because the parts may have moved.
        ModelLimits.RecalculateLimits();
    }

    public void SaveAssemblyTransformForGameObjectChildren(GameObject target)
    {
        // Does nothing until the sandbox has initialised the object list.
        if (_modelPreview.IsObject3DListInit())
        {
            _modelPreview.GetObject3DList().SaveTransformForObjectChildren(target);
        }
    }
    #endregion

    #region Ruler
    // The module picks points as long as it is on (it starts the next ruler after each one); off, it keeps its rulers
    public bool IsRulerModuleActive()
    {
        return _isRulerSandboxActive && _rulerSandboxModule != null;
    }

    public void SwitchToRulerSandboxMode()
    {
        // The other two tools are stopped so that only one sandbox tool runs at a time. Enabling
        // the ruler module draws nothing until StartNewRulerSandBoxModule is called.
        StopExplodedViewSandboxModule();
        StopCrossSectionSandboxModule();
        if (_rulerSandboxModule == null)
        {
            _rulerSandboxModule = gameObject.AddComponent<RulerVRModule>();
        }
        _rulerSandboxModule.enabled = true;
    }

    public void StartNewRulerSandBoxModule()
    {
        // If the ruler mode was never switched on there is no module, so no ruler starts and the
        // flag stays false.
        if (_rulerSandboxModule != null)
        {
            _rulerSandboxModule.StartNewRuler();
            _isRulerSandboxActive = true;
        }
    }

    public void StopRulerSandboxMode()
    {
        if (_rulerSandboxModule != null)
        {
            // Only the ruler being drawn is cancelled. Finished rulers stay until RemoveAllRulers.
            _rulerSandboxModule.CancelRuler();
            _rulerSandboxModule.enabled = false;
        }
        _isRulerSandboxActive = false;
    }

    // The ruler being drawn goes
    public void CancelRulerSandBoxModule()
    {
        if (_rulerSandboxModule != null)
        {
            _rulerSandboxModule.CancelRuler();
        }
    }

    public void RemoveAllRulers()
    {
        if (_rulerSandboxModule != null)
        {
            _rulerSandboxModule.DeleteAllRulers();
        }
    }
    #endregion

    #region Exploded view
    public bool IsExplodedViewModuleActive()
    {
        return _explodedViewSandboxModule != null && _explodedViewSandboxModule.IsModuleActive;
    }

    public void SwitchToExplodedViewMode()
    {
        StopRulerSandboxMode();
        StopCrossSectionSandboxModule();
        // The module is created on first use. Later switches reactivate the same instance, which
        // keeps its state.
        if (_explodedViewSandboxModule == null)
        {
            _explodedViewSandboxModule = gameObject.AddComponent<ExplodedViewVRModule>();
        }
        _explodedViewSandboxModule.SetActive(true);
    }

    // The explosion stays as it is; ResetAssembly puts the parts back
    public void StopExplodedViewSandboxModule()
    {
        // The guard means SetActive(false) only reaches a module that exists and is active.
        if (IsExplodedViewModuleActive())
        {
            _explodedViewSandboxModule.SetActive(false);
        }
    }
    #endregion

    #region Cross-section
    public bool IsCrossSectionModuleActive()
    {
        return _crossSectionSandboxModule != null && _crossSectionSandboxModule.IsModuleActive;
    }

    /// <summary>
    /// Reading this property creates the module on first access. ChangeCrossSectionAxis and
    /// ChangeCrossSectionInverse therefore create it even when the cut mode was never entered.
    /// ResetAndDisableCrossSectionModule uses the field instead and never creates it.
    /// </summary>
    private CrossSectionVRModule CrossSectionSandboxModule
    {
        get
        {
            if (_crossSectionSandboxModule == null)
            {
                _crossSectionSandboxModule = gameObject.AddComponent<CrossSectionVRModule>();
            }
            return _crossSectionSandboxModule;
        }
    }

    // The cut starts along X through the middle of the model
    public void SwitchToCrossSectionMode()
    {
        StopRulerSandboxMode();
        StopExplodedViewSandboxModule();
        CrossSectionSandboxModule.SetActive(true);
        // The axis is forced only when no cut is enabled, so coming back to this mode keeps the
        // previous cut.
        if (!CrossSectionSandboxModule.IsCrossSectionEnable)
        {
            CrossSectionSandboxModule.ChangeCrossSectionAxis(Vector3.right);
        }
    }

    // The cut stays as it is
    public void StopCrossSectionSandboxModule()
    {
        if (IsCrossSectionModuleActive())
        {
            _crossSectionSandboxModule.SetActive(false);
        }
    }

    public void ChangeCrossSectionAxis(Vector3 axis)
    {
        CrossSectionSandboxModule.ChangeCrossSectionAxis(axis);
    }

    public void ChangeCrossSectionInverse()
    {
        CrossSectionSandboxModule.ChangeCrossSectionInverse();
    }

    public void ResetAndDisableCrossSectionModule()
    {
        if (_crossSectionSandboxModule != null)
        {
            _crossSectionSandboxModule.ResetAndDisableCrossSectionModule();
        }
    }
    #endregion

    #region Pages and cameras (a model opened as pages)
    public void OpenPageWithIndex(int pageIndex)
    {
        // Pages are the model's POIs: the page index is passed as the POI id.
        _modelPreview.ChangePOIWithId(pageIndex, false, null);
    }

    public void OpenPageWithAdding(int toAdd)
    {
        // toAdd is a relative offset from the current page, for example +1 or -1.
        _modelPreview.ChangePOIWithAdding(toAdd);
    }

    /// <summary>
    /// The index selects a camera position within the current POI, not across the whole model.
    /// </summary>
    public void ChangeCameraWithThisIndexInCurrentPage(int cameraIndex)
    {
        _modelPreview.SelectCameraPositionWithIndexInCurrentPOI(cameraIndex);
    }

    public void ChangeCameraWithAddingInCurrentPage(int toAdd)
    {
        _modelPreview.SelectCameraPositionWithAddingInCurrentPOI(toAdd);
    }

    /// <summary>
    /// The answer arrives through the callback as a pair of bools, not as a return value.
    /// </summary>
    public void CheckPageChangePossibility(Callback<(bool, bool)> callback)
    {
        _modelPreview.CheckPageChangePossibility(callback);
    }

    public void CheckCameraChangePossibility(Callback<(bool, bool)> callback)
    {
        _modelPreview.CheckCameraChangePossibility(callback);
    }
    #endregion
}
