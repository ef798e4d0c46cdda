/*
 * Owns the VR avatar. A lazily created singleton picks an avatar prefab for the connected
 * head-mounted device and subscribes to that controller's button events. It places the avatar and
 * the VR environment relative to the current model's limits and fades the view to black around
 * teleports. Init starts a coroutine that runs over several frames: it finds a controller, sets up
 * the environment, events, fade, POI zone and clip planes, waits for both hand controllers,
 * creates the hand input and UI, then applies saved PlayerPrefs before IsInit turns true. Most
 * public members dereference objects created in that sequence. Player-state changes enter through
 * UpdateVRFromPlayer3DState.
 */
using UnityEngine;
using UnityEngine.XR;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class VRManager : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Awake assigns this field, so an avatar already in the scene becomes the instance and the
    /// getter only builds one when none exists.
    /// </summary>
    private static VRManager _instance;
    public static VRManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Instantiate runs Awake on the new object, which already sets _instance; this
                // assignment stores the same component again. The rename removes the "(Clone)"
                // suffix Unity adds to instantiated objects.
                _instance = Instantiate(Resources.Load<GameObject>("Interface/Prefabs/VR/VRCompleteAvatar")).GetComponent<VRManager>();
                _instance.gameObject.name = "VRCompleteAvatar";
            }

            return _instance;

        }
    }
    /// <summary>
    /// When true, both SetAvatarPosition methods teleport in Scene3D even without forceTeleport;
    /// LoadPlayerPrefs can overwrite it from the ForceTeleportVR key.
    /// </summary>
    private bool _teleportOnPoiChange = true;

    private AbstractVRController _vrController;
    public GameObject Base
    {
        get
        {
            if (_vrController == null)
                return null;
            return _vrController.Base;
        }
    }
    public AbstractVRController VrController
    {
        get
        {
            return _vrController;
        }
    }
    /// <summary>
    /// Reports HeadsetType.None until TryInstantiateConnectedHeadsetPrefab has produced a
    /// controller.
    /// </summary>
    public HeadsetType CurrentHeadset
    {
        get
        {
            if (_vrController == null) return HeadsetType.None;
            return _vrController.GetCurrentHeadsetType();
        }
    }

    /// <summary>
    /// Reads the environment object's world y, so it needs InitEnvironment to have run.
    /// </summary>
    public float YFloorPosition { get { return _environment.transform.position.y; } }
    public GameObject FixedBase
    {
        get
        {
            if (_vrController == null)
                return null;
            return _vrController.FixedBase;
        }
    }
    /// <summary>
    /// Treats 1.8 units as the player height at scale 1. ResetScale sets a uniform scale of 1000,
    /// which gives 1800.
    /// </summary>
    public float PlayerSize
    {
        get
        {

                return 1.8f * transform.localScale.y;
        }
    }

    /// <summary>
    /// Uses only the x component because ResetScale always writes a uniform scale.
    /// </summary>
    public float ScaleVR
    {
        get
        {
            return transform.localScale.x;       
        }
    }

    /// <summary>
    /// One of the three avatar prefabs is chosen by TryInstantiateConnectedHeadsetPrefab, depending
    /// on which head-mounted device is reported.
    /// </summary>
    [SerializeField] private GameObject _viveAvatarPrefab;
    [SerializeField] private GameObject _oculusAvatarPrefab;
    [SerializeField] private GameObject _emulatorAvatarPrefab;
    [SerializeField] private GameObject _primaryHandInputVrPrefab;
    [SerializeField] private GameObject _zonePoiPrefab;

    // Components
    private PrimaryHandInputVR _primaryHandInputVr;
    private ControlerPreview _controlerPreview;

    /// <summary>
    /// SwitchToElevatorMode captures this value and the next one as the baselines that
    /// MoveAvatarAndEnvironmnentWithPlayerSize offsets from.
    /// </summary>
    private float _startEnvironmentYPosition;
    private float _startPlayerYPosition;
    /// <summary>
    /// InitTransformSetterY accumulates this value and SetTransformSetterY adds the floor height to
    /// it. Avatar and environment positions are then lowered by it.
    /// </summary>
    private float _initialTransformY;

    // Environments
    private VREnvironment _environment;
    
    // Teleport references
    private VRZonePoi _zonePoi;

    private bool _isInit;
    public bool IsInit { get { return _isInit; } }
    #endregion

    #region MonoBehaviours
    void Awake()
    {
        _instance = this;
    }

    #endregion

    #region Init and destroy methods
    /// <summary>
    /// Returns at once because the real setup runs in a coroutine over later frames; callers must
    /// wait for IsInit before using the other members.
    /// </summary>
    public void Init(ControlerPreview controler)
    {
        _controlerPreview = controler;
        StartCoroutine(WaitHeadsetAndControllersInitialisation());
    }

    private IEnumerator WaitHeadsetAndControllersInitialisation()
    {   
        float timeOut = 0;
        Debug.Log("Wait headset initialisation");
        // Each pass may instantiate an avatar prefab; a prefab without an AbstractVRController is
        // destroyed and retried on the next frame. The loop stops as soon as a controller exists
        // or once five seconds of accumulated deltaTime have passed. The steps after it run either
        // way.
        while (_vrController == null && timeOut<5.0f)
        {
            timeOut += Time.deltaTime;

            TryInstantiateConnectedHeadsetPrefab();
            yield return null;
        }

        InitEnvironment();

        // The controller events are subscribed before the zone and hand input exist, but every
        // handler that reaches them is gated by headset type and player state.
        InitControllerEvents();
        
        
        InitFade();

        InitZonePoi();

        // For any shadowDistance up to about 22222, the product stays at or below 1, so the near
        // plane becomes 1.001. For example, 150 × 0.000045 = 0.00675, which rounds up to 1 and
        // then becomes 1.001. Larger distances raise the near plane in whole steps.
        Camera.main.nearClipPlane = Mathf.Ceil(QualitySettings.shadowDistance * 0.000045f) + 0.001f; // trouve le bon rendu pour les ombres

        Camera.main.farClipPlane = 10000.0f;

        Debug.Log("Wait controller to init hand");
        // This loop has no timeout: hand input and the secondary hand UI are only created once
        // both controller hands exist.
        while (!VrController.IsControllerLeftHandInstantiate() || !VrController.IsControllerRightHandInstantiate() )
        {
            yield return new WaitForEndOfFrame();
        }
        Debug.Log("Controller detected ! Start init hand");

        InitPrimaryHandInputVR();

        InitSecondaryHand();

        // Runs last because the saved options call into _primaryHandInputVr, the secondary hand UI
        // and the environment, all of which only exist from this point.
        LoadPlayerPrefs();

        Debug.Log("Init done");
        _isInit = true;
    }

    void OnDestroy()
    {
        RemoveControllerEvents();
    }

    #endregion
    
    #region Update player mode state
    /// <summary>
    /// Puts every VR part into the mode matching AbstractControler.CurrentPlayerState. It then
    /// re-centres the environment on the model and shows the POI zone only in Scene3D.
    /// </summary>
    public void UpdateVRFromPlayer3DState()
    {
        UpdatePrimaryHandInputFromPlayer3DState();
        UpdateEnvironment(); // up before get model to get father of object because environment is the parent of object

        UpdateUIFromPlayer3DState();
        ResetRotation();

        // Recomputes the environment position after UpdateEnvironment has switched which
        // environment is shown, so the new layout is centred under the current model.
        ResetEnvironmentPosition(GetGlobalPosition(TPZone.Center));
        
        if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D)
        {
            UpdatePoiZonePosition();
        }
        else
        {
            DisableZonePoi();
        }
    }
    /// <summary>
    /// Returns early while _primaryHandInputVr is still missing, so calls made before Init finishes
    /// change nothing. EditionMode and MeasureState leave the current hand mode as it is.
    /// </summary>
    private void UpdatePrimaryHandInputFromPlayer3DState()
    {      
        if (_controlerPreview == null || _primaryHandInputVr == null)
            return;
        switch (AbstractControler.CurrentPlayerState)
        {
            case GlobalPlayerState.Loading:
                _primaryHandInputVr.SwitchStateToNone();
                break;
            case GlobalPlayerState.Menu:
                _primaryHandInputVr.SwitchToPointerUIState();        
                break;
            case GlobalPlayerState.Scene3D:
                _primaryHandInputVr.SwitchToLaserTeleporterState();
                break;
            case GlobalPlayerState.EditionMode:
                break;
            case GlobalPlayerState.MeasureState:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Shows the current POI text on the secondary hand only in Scene3D. Loading and Menu hide it,
    /// and the remaining states leave it unchanged.
    /// </summary>
    private void UpdateUIFromPlayer3DState()
    {      
        if (_controlerPreview==null)
            return;

        switch (AbstractControler.CurrentPlayerState)
        {
            case GlobalPlayerState.Loading:
                ViewPreview.Instance.DisplayCurrentPOITextInfoSecondaryHandVR(false);
                break;
            case GlobalPlayerState.Menu:
                ViewPreview.Instance.DisplayCurrentPOITextInfoSecondaryHandVR(false);
                break;
            case GlobalPlayerState.Scene3D:
                ViewPreview.Instance.DisplayCurrentPOITextInfoSecondaryHandVR(true);
                break;
            case GlobalPlayerState.EditionMode:
                break;
            case GlobalPlayerState.MeasureState:
                break;
            default:
                break;
        }
    }
    #endregion
    
    #region Init VR controller events
    /// <summary>
    /// Every handler added here is removed again by RemoveControllerEvents; both methods must list
    /// the same pairs.
    /// </summary>
    private void InitControllerEvents()
    {
        _vrController.m_buttonAPrimaryControllerOnPressUp += OnPrimaryAPressUp;
        _vrController.m_buttonAPrimaryControllerOnPressDown += OnPrimaryAPressDown;
        _vrController.m_buttonBPrimaryControllerOnPressUp += OnPrimaryBPressUp;
        _vrController.m_indexTriggerPrimaryControllerOnPressUp += OnPrimaryIndexTriggerPressUp;
        _vrController.m_indexTriggerPrimaryControllerOnPressDown += OnPrimaryIndexTriggerPressDown;
        _vrController.m_mediusTriggerPrimaryControllerOnPressUp += OnPrimaryMediusTriggerPressUp;
        _vrController.m_thumbstickPrimaryControllerOnPressUp += OnPrimaryThumbstickPressUp;
        _vrController.m_thumbstickPrimaryControllerOnPressDown += OnPrimaryThumbstickPressDown;
    }
    private void RemoveControllerEvents()
    {
        _vrController.m_buttonAPrimaryControllerOnPressUp -= OnPrimaryAPressUp;
        _vrController.m_buttonAPrimaryControllerOnPressDown -= OnPrimaryAPressDown;
        _vrController.m_buttonBPrimaryControllerOnPressUp -= OnPrimaryBPressUp;
        _vrController.m_indexTriggerPrimaryControllerOnPressDown -= OnPrimaryIndexTriggerPressDown;
        _vrController.m_indexTriggerPrimaryControllerOnPressUp -= OnPrimaryIndexTriggerPressUp;
        _vrController.m_mediusTriggerPrimaryControllerOnPressUp -= OnPrimaryMediusTriggerPressUp;
        _vrController.m_thumbstickPrimaryControllerOnPressUp -= OnPrimaryThumbstickPressUp;
        _vrController.m_thumbstickPrimaryControllerOnPressDown -= OnPrimaryThumbstickPressDown;
    }

    /// <summary>
    /// On HeadsetType.Vive, releasing A forces a teleport to the POI zone. On the two Rift types,
    /// it returns the hand input to the mode of the current player state. That undoes the elevator
    /// mode started on press down.
    /// </summary>
    private void OnPrimaryAPressUp()
    {
        switch (CurrentHeadset)
        {
            case HeadsetType.Vive:
                SetAvatarPositionOnPoiZone(true);
                break;
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:   
                UpdatePrimaryHandInputFromPlayer3DState();
                break;
            case HeadsetType.OculusQuest:
            case HeadsetType.OculusQuest2:
            case HeadsetType.Emulated:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Only the Rift types start elevator mode from A, and only in Scene3D; Vive does this from the
    /// thumbstick instead.
    /// </summary>
    private void OnPrimaryAPressDown()
    {
        switch (CurrentHeadset)
        {
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:
                if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D)
                {
                    SwitchToElevatorMode();
                }
                break;
            case HeadsetType.Vive:
            case HeadsetType.OculusQuest:
            case HeadsetType.OculusQuest2:
            case HeadsetType.Emulated:
                break;
            default:
                break;
        }
    }
    private void OnPrimaryBPressUp()
    {
        switch (CurrentHeadset)
        {
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:
                SetAvatarPositionOnPoiZone(true);
                break;
            case HeadsetType.Vive:
            case HeadsetType.OculusQuest:
            case HeadsetType.OculusQuest2:
            case HeadsetType.Emulated:
                break;
            default:
                break;
        }
    }

    private void OnPrimaryIndexTriggerPressDown()
    {
    }
    private void OnPrimaryIndexTriggerPressUp()
    {
    }

    private void OnPrimaryMediusTriggerPressUp()
    {
    }
    /// <summary>
    /// For HeadsetType.Vive, pressing the thumbstick plays the role that A has on the Rift types.
    /// It starts elevator mode in Scene3D, and the release handler below restores the normal hand
    /// mode.
    /// </summary>
    private void OnPrimaryThumbstickPressDown()
    {
        switch (CurrentHeadset)
        {
            case HeadsetType.Vive:
                if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D)
                {
                    SwitchToElevatorMode();
                }
                break;
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:
            case HeadsetType.OculusQuest:
            case HeadsetType.OculusQuest2:
            case HeadsetType.Emulated:
                break;
            default:
                break;
        }
    }
    private void OnPrimaryThumbstickPressUp()
    {
        switch (CurrentHeadset)
        {
            case HeadsetType.Vive:
                UpdatePrimaryHandInputFromPlayer3DState();
                break;
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:
            case HeadsetType.OculusQuest:
            case HeadsetType.OculusQuest2:
            case HeadsetType.Emulated:
                break;
            default:
                break;
        }
    }

    #endregion

    #region Setters/Getters VR controller methods
    /// <summary>
    /// Forwards to the controller; the hand defaults to the primary hand.
    /// </summary>
    public Vector2 GetAxis(AbstractVRController.HandType hand = AbstractVRController.HandType.PrimaryHand)
    {
        return _vrController.GetAxis(hand);
    }


    #region Options 3DModule VR
    /// <summary>
    /// Also moves the secondary hand UI, which UpdateAfterChangeHand already does, so the view
    /// refresh runs twice per change.
    /// </summary>
    public void OnChangePrimaryHand(AbstractVRController.ControllerHand hand)
    {
        ChangePrimaryHand(hand);
        ViewPreview.Instance.UpdateSecondaryHandPositionVR();
    }
    /// <summary>
    /// The teleport and mode change run while the screen is black. The avatar keeps its x and z but
    /// drops to the environment's y, so switching mode starts from floor level.
    /// </summary>
    public void OnChangeDisplacementMode(MoveMode moveMode)
    {
        System.Action action = () => {
            Vector3 position = new Vector3(transform.position.x, _environment.transform.position.y, transform.position.z);
            Teleport(position, transform.eulerAngles);
            _primaryHandInputVr.ChangeMoveMode(moveMode);
        };
        FadeAndDoAction(action, null, 0.25f, 0.25f);
    }
    public void OnChangeForcedTeleportation(bool forceTp)
    {
        SetTeleportAutoOnZoneOnPOIChange(forceTp);
    }

    public void OnChangeRaycast(LaserPointerMode mode)
    {
        _primaryHandInputVr.ChangeRayCastMode(mode);
    }

    public void OnChangeCollision(TeleportCollisionMode mode)
    {
        _primaryHandInputVr.ChangeCollideWithModelOnTeleport(mode);
    }
    #endregion


    #endregion

    #region Private methods

    #region Init methods
    /// <summary>
    /// Picks the emulator prefab when no head-mounted device is reported. It picks the Oculus
    /// prefab when the first device name contains "Oculus", and the Vive prefab for any other
    /// device. The avatar is parented to this object so the manager's scale and position apply to
    /// it.
    /// </summary>
    private void TryInstantiateConnectedHeadsetPrefab()
    {
        List<InputDevice> headsets = new List<InputDevice>();
        InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, headsets);
        GameObject prefab = headsets.Count == 0 ? _emulatorAvatarPrefab
            : headsets[0].name != null && headsets[0].name.Contains("Oculus") ? _oculusAvatarPrefab : _viveAvatarPrefab;
        if (prefab == null)
            return;
        GameObject avatar = Instantiate(prefab, transform);
        _vrController = avatar.GetComponentInChildren<AbstractVRController>();
        // Destroying an avatar that has no controller keeps the retries in the wait loop from
        // stacking unused avatars under the manager.
        if (_vrController == null)
            Destroy(avatar);
        else
            _vrController.Init();
    }
    
    private void InitPrimaryHandInputVR() 
    {      
        // Hand input gets the environment so its modes can work against the environment that was
        // found in InitEnvironment.
        _primaryHandInputVr = Instantiate(_primaryHandInputVrPrefab).GetComponent<PrimaryHandInputVR>();
        _primaryHandInputVr.Init(_environment);
    }
    private void InitSecondaryHand()
    {
        ViewPreview.Instance.InstantiateAndInitSecondaryHandUIVR();
    }

    public void ChangePrimaryHand()
    {
        _vrController.ChangePrimaryHand();
        UpdateAfterChangeHand();
    }
    public void ChangePrimaryHand(AbstractVRController.ControllerHand hand)
    {
        _vrController.ChangePrimaryHand(hand);
        UpdateAfterChangeHand();
    }
    /// <summary>
    /// After the controller swaps hands, the pointer and the secondary hand UI are moved to the new
    /// sides.
    /// </summary>
    private void UpdateAfterChangeHand()
    {
        _primaryHandInputVr.ChangeHandPointer();
        ViewPreview.Instance.UpdateSecondaryHandPositionVR();
    }

    #endregion

    #region Scale and position methods    
    /// <summary>
    /// The order matters. ResetScale sets the avatar scale and the zone. SetTransformSetterY folds
    /// the floor height into _initialTransformY before ResetAvatarPosition subtracts it.
    /// ResetRotation then applies the state's yaw.
    /// </summary>
    public void InitVRScaleAndPosition()
    {
        Debug.Log("Init VR scale and position");
        ResetScale();
        SetTransformSetterY();
        ResetAvatarPosition();
        ResetRotation();
    }
    /// <summary>
    /// In Scene3D the current model's limits drive the scale. Otherwise, limits are recalculated
    /// and a fresh ModelLimits is used.
    /// </summary>
    private void ResetScale()
    {
        ModelLimits modelLimit = null;
        switch (AbstractControler.CurrentPlayerState)
        {
            case GlobalPlayerState.Scene3D:
                modelLimit = ModelPreview.Instance.Scene.GetCurrentModelLimits();
                break;
            default:
                ModelLimits.RecalculateLimits();
                modelLimit = new ModelLimits();
                break;
        }
        ResetScale(modelLimit);
    }
    /// <summary>
    /// Places the avatar at the Left zone, half the model width beyond its minimum x edge, lowered
    /// by _initialTransformY.
    /// </summary>
    private void ResetAvatarPosition()
    {
        Vector3 position = GetGlobalPosition(TPZone.Left);
        ResetPosition(position + new Vector3(0, -_initialTransformY, 0));
    }

    public void SetAvatarPositionOnPoiZone(bool forceTeleport=false)
    {
        // The non-short-circuit | binds tighter than &&. So Scene3D is always required, and either
        // the saved auto-teleport flag or forceTeleport is enough.
        if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D && _teleportOnPoiChange|forceTeleport)
        {
            // Inside the black phase, the avatar and environment are reset before the zone's y is
            // refreshed. The teleport then lands on the zone's updated transform. The model
            // animation only starts after the view has faded back in.
            FadeAndDoAction(() =>
            {
                ResetAvatarPosition();

                ResetEnvironmentPosition(GetGlobalPosition(TPZone.Center));
                
                UpdatePoiZoneYPosition();
                UpdatePoiState(true);               
                Teleport(_zonePoi.transform.position, _zonePoi.transform.eulerAngles, true);
            }, () => 
            {
                ModelPreview.Instance.PlayAnimationIfNotAllreadyPlayed();
            }, 0.25f, 0.25f);
        }
    }
    public void SetAvatarPositionOnCameraPoi(bool forceTeleport = false)
    {
        Debug.Log("I set the avatar position");
        if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D && _teleportOnPoiChange | forceTeleport)
        {
            FadeAndDoAction(() =>
            {
                ResetAvatarPosition();

                ResetEnvironmentPosition(GetGlobalPosition(TPZone.Center));

                UpdatePoiZoneYPosition();
                UpdatePoiState(true);
                Teleport(_zonePoi.transform.position, _zonePoi.transform.eulerAngles, true);
            }, () =>
            {
                ModelPreview.Instance.PlayAnimationIfNotAllreadyPlayed();
            }, 0.25f, 0.25f);
        }
    }
    /// <summary>
    /// Returns Vector3.zero when there is no scene or when Xmin is still +infinity, which marks
    /// unset limits. Otherwise y is always the model's minimum y. For example, with x 0..10, y 2
    /// and z 0..4, Center is (5,2,2) and Left is (-5,2,2): half the width past Xmin. Rear is
    /// (5,2,-2).
    /// </summary>
    public Vector3 GetGlobalPosition(TPZone tpEmplacement)
    {
        Vector3 position = Vector3.zero;

        if (ModelPreview.Instance.Scene != null)
        {
            ModelLimits limits = ModelPreview.Instance.Scene.GetCurrentModelLimits();

            if (limits.GetPanXmin() != float.PositiveInfinity)
            {
                switch (tpEmplacement)
                {
                    case TPZone.Center:
                        position = new Vector3(limits.GetPanXmin() + (limits.GetPanXmax() - limits.GetPanXmin()) / 2, limits.GetPanYmin(), limits.GetPanZmin() + (limits.GetPanZmax() - limits.GetPanZmin()) / 2);
                        break;
                    case TPZone.Left:
                        position = new Vector3(limits.GetPanXmin() - (limits.GetPanXmax() - limits.GetPanXmin()) / 2, limits.GetPanYmin(), limits.GetPanZmin() + (limits.GetPanZmax() - limits.GetPanZmin()) / 2);
                        break;
                    case TPZone.Right:
                        position = new Vector3(limits.GetPanXmin() - (limits.GetPanXmax() - limits.GetPanXmin()) / 2, limits.GetPanYmin(), limits.GetPanZmin() - (limits.GetPanZmax() - limits.GetPanZmin()) / 2);
                        break;
                    case TPZone.Front:
                        position = new Vector3(limits.GetPanXmin() + (limits.GetPanXmax() - limits.GetPanXmin()) / 2, limits.GetPanYmin(), limits.GetPanZmin() + (limits.GetPanZmax() - limits.GetPanZmin()) / 2);

                        break;
                    case TPZone.Rear:      
                        position = new Vector3(limits.GetPanXmin() + (limits.GetPanXmax() - limits.GetPanXmin()) / 2, limits.GetPanYmin(), limits.GetPanZmin() - (limits.GetPanZmax() - limits.GetPanZmin()) / 2);

                        break;
                    default:
                        break;
                }
            }            
        }
        return position;

    }
    /// <summary>
    /// Takes half of each model extent, raises it to at least 1000 and multiplies it by 7.5. For
    /// example, a model 4000 wide in x gives half 2000 and 15000 in x, while a 600-tall model gives
    /// half 300, raised to 1000, and 7500 in y. The avatar itself is then scaled to 1000 on every
    /// axis.
    /// </summary>
    private void ResetScale(ModelLimits modelLimit)
    {
        Vector3 scaleEnvironment = Vector3.zero;
        float playerSize = 1000;

        float roomsmultiplier = 7.5f;

        // Calcul du plus grand côté
        float widthX = (modelLimit.GetPanXmax() - modelLimit.GetPanXmin()) / 2;
        float widthZ = (modelLimit.GetPanZmax() - modelLimit.GetPanZmin()) / 2;
        float heigthY = (modelLimit.GetPanYmax() - modelLimit.GetPanYmin()) / 2;
        scaleEnvironment = new Vector3(Mathf.Max(widthX, playerSize) * roomsmultiplier, Mathf.Max(heigthY,playerSize) * roomsmultiplier, Mathf.Max(widthZ, playerSize) * roomsmultiplier);

        _environment.ResetScaleEnvironment(scaleEnvironment);

        transform.localScale = new Vector3(playerSize, playerSize, playerSize);

        ResetZonePoiScale(scaleEnvironment);
    }

    /// <summary>
    /// A zero position is treated as the no-model case returned by GetGlobalPosition, and rotation
    /// is cleared as well. A computed position that is exactly zero takes the same branch.
    /// </summary>
    private void ResetPosition(Vector3 avatarPosition)
    {
        if (avatarPosition != Vector3.zero)
        {
            transform.position = avatarPosition;
        }
        else
        {
            transform.position = Vector3.zero;
            transform.eulerAngles = Vector3.zero;
        }
    }
    /// <summary>
    /// Scene3D faces the avatar 90 degrees around y, and Menu resets it to zero. Loading and the
    /// other states keep the current rotation.
    /// </summary>
    private void ResetRotation()
    {
        switch (AbstractControler.CurrentPlayerState)
        {
            case GlobalPlayerState.Loading:
                break;
            case GlobalPlayerState.Menu:
                transform.eulerAngles = Vector3.zero;
                break;
            case GlobalPlayerState.Scene3D:
                transform.eulerAngles = new Vector3(0.0f, 90.0f, 0.0f);
                break;
            default:
                break;
        }
    }
    #endregion

    #region Teleport methods
    /// <summary>
    /// Subtracting the headset Base's local rotation makes the resulting view face eulerAngles
    /// rather than just the root. On HeadsetType.Vive, the root is then moved again by its
    /// horizontal offset from Base, read after the first move. For example, a root at (10,0,10)
    /// with Base at (9,0,12) moves to (11,0,8).
    /// </summary>
    public void Teleport(Vector3 position, Vector3 eulerAngles, bool teleportOnPoiZone=false)
    {
        gameObject.transform.eulerAngles = eulerAngles - _vrController.Base.transform.localEulerAngles;
        gameObject.transform.position = position;
        if (CurrentHeadset == HeadsetType.Vive)
            gameObject.transform.position += new Vector3(gameObject.transform.position.x - _vrController.Base.transform.position.x, 0, gameObject.transform.position.z - _vrController.Base.transform.position.z);
        _zonePoi.UpdateWhenTeleport( teleportOnPoiZone);
    }
    #endregion


    #region Explore Mode methods
    /// <summary>
    /// Stores the current environment and avatar heights as the zero point for later
    /// MoveAvatarAndEnvironmnentWithPlayerSize calls.
    /// </summary>
    private void SwitchToElevatorMode()
    {
        _startEnvironmentYPosition = _environment.transform.position.y;
        _startPlayerYPosition = transform.position.y;
        _primaryHandInputVr.SwitchToElevatorMode();
    }
    /// <summary>
    /// Moves up by velocity times the current POI camera's manual y speed; with velocity 0.5 and
    /// speed 2 the avatar rises one unit. It needs a current POI and moves the environment to the
    /// avatar's new y.
    /// </summary>
    public void MoveAvatarAndEnvironmnentWithVelocityPosition(float velocity)
    {
        Vector3 startAvatarPosition = transform.position;
        Vector3 endAvatarPosition = startAvatarPosition + Vector3.up * velocity * ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Speeds.m_manualTranslate.y;         
        transform.position = endAvatarPosition;       
        _environment.MoveOnYaxis(transform.position.y);
        UpdateFloorAndCeilingTransparency();
    }
    /// <summary>
    /// The offset is absolute from the stored baselines, not cumulative. With value 1 and
    /// PlayerSize 1800, both avatar and environment sit 2700 above where elevator mode started.
    /// </summary>
    public void MoveAvatarAndEnvironmnentWithPlayerSize(float value)
    {
        Vector3 position = new Vector3(transform.position.x, _startPlayerYPosition + (value * PlayerSize * 1.5f), transform.position.z);

        transform.position = position;
        _environment.MoveOnYaxis(_startEnvironmentYPosition + (value * PlayerSize * 1.5f));
        UpdateFloorAndCeilingTransparency();

        UpdatePoiZoneYPosition();
    }
    /// <summary>
    /// The floor becomes transparent when the POI camera limits go below the environment floor, and
    /// the ceiling when they go above its ceiling. Each side only switches when its state actually
    /// changes. Nothing happens without a scene, current POI or camera model.
    /// </summary>
    private void UpdateFloorAndCeilingTransparency()
    {
        if (ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.CurrentPOI != null && ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel != null)
        {
            if (ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Limits.GetPanYmin()< _environment.FloorY)
            {
                if (!_environment.IsFloorTransparent)
                {
                    _environment.SetFloorTransparent();
                }
            }
            else
            {
                if (_environment.IsFloorTransparent)
                {
                    _environment.SetFloorPlain();
                }
            }

            if (ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Limits.GetPanYmax() > _environment.CeilingY)
            {
                if (!_environment.IsCeilingTransparent)
                {
                    _environment.SetCeilingTransparent();
                }
            }
            else
            {
                if (_environment.IsCeilingTransparent)
                {
                    _environment.SetCeilingPlain();
                }
            }
        }
    }
    public void SetFloorAndCeilingTransparent()
    {
        if (!_environment.IsFloorTransparent)
        {
            _environment.SetFloorTransparent();
        }
        if (!_environment.IsCeilingTransparent)
        {
            _environment.SetCeilingTransparent();
        }
    }
    public void ResetFloorAndCeilingTransparency()
    {
        UpdateFloorAndCeilingTransparency();
    }
    #endregion
    #endregion

    #region Init transform Setter y
    /// <summary>
    /// Adds rather than assigns, so several calls before SetTransformSetterY sum their values.
    /// </summary>
    public void InitTransformSetterY(float y)
    {
        _initialTransformY += y;
    }
    // Init env
    private void SetTransformSetterY()
    {
        // A zero offset stays zero, so the floor height is only added once some offset was
        // requested. The environment is then re-centred and the zone height refreshed with the new
        // value.
        if (_initialTransformY != 0)
        {
            _initialTransformY += _environment.FloorY;
        }

        ResetEnvironmentPosition(GetGlobalPosition(TPZone.Center));
        UpdatePoiZoneYPosition();
    }
    #endregion


    #region Environment
    private void InitEnvironment()
    {
        // Needs a scene object named exactly "VREnvironment" that carries a VREnvironment
        // component.
        _environment = GameObject.Find("VREnvironment").GetComponent<VREnvironment>();
        _environment.InitEnvironments();
    }
    private void ResetEnvironmentPosition(Vector3 globalPosition)
    {
        // Lowered by the same _initialTransformY as the avatar so both stay aligned. Transparency
        // is re-evaluated because the floor and ceiling heights may have moved.
        _environment.ResetPositionEnvironment(globalPosition + new Vector3(0, -_initialTransformY, 0));
        UpdateFloorAndCeilingTransparency();
    }   
    private void UpdateEnvironment()
    {
        switch (AbstractControler.CurrentPlayerState)
        {
            case GlobalPlayerState.Loading:
                _environment.HideAllEnvironment();
                break;
            case GlobalPlayerState.Menu:
                _environment.ShowMenu3D();
                break;
            case GlobalPlayerState.Scene3D:
                _environment.Show3DEnvironment();
                break;
            case GlobalPlayerState.EditionMode:
                break;
            default:
                break;
        }
    }
    #endregion



    #region Fade
    private void InitFade()
    {
        _vrController.FadeSpriteRenderer.enabled = false;        
    }     
    /// <summary>
    /// Returns immediately; the actions run later in the coroutine, so callers must not rely on
    /// their effects right after this call.
    /// </summary>
    public void FadeAndDoAction(System.Action actionFade = null, System.Action actionEnd = null, float fadeOutTime = 0.25f, float fadeInTime = 0.25f)
    {
        StartCoroutine(ActionAndFadeIn(actionFade, actionEnd, fadeOutTime, fadeInTime));
    }
    /// <summary>
    /// Uses DOTween to fade the controller's sprite to opaque black, then waits as long as that
    /// tween lasts so actionFade runs with the view covered. It then fades back to transparent
    /// black and waits again. The sprite is disabled before actionEnd runs, so actionEnd sees the
    /// view uncovered.
    /// </summary>
    private IEnumerator ActionAndFadeIn(System.Action actionFade = null, System.Action actionEnd = null, float fadeOutTime = 0.25f, float fadeInTime = 0.25f)
    {
        _vrController.FadeSpriteRenderer.enabled = true;

        _vrController.FadeSpriteRenderer.DOColor(Color.black, fadeOutTime);

        yield return new WaitForSeconds(fadeOutTime);

        if (actionFade != null)
            actionFade();

        _vrController.FadeSpriteRenderer.DOColor(new Color(0, 0, 0, 0), fadeInTime);

        yield return new WaitForSeconds(fadeInTime);

        _vrController.FadeSpriteRenderer.enabled = false;

        if (actionEnd != null)
            actionEnd();
    }

    #endregion


    #region Teleport ZonePoi
    /// <summary>
    /// The zone starts hidden; UpdatePoiZonePosition shows it once the player is in Scene3D.
    /// </summary>
    private void InitZonePoi()
    {
        _zonePoi = Instantiate(_zonePoiPrefab).GetComponent<VRZonePoi>();
        DisableZonePoi();
    }
    private void ResetZonePoiScale(Vector3 scaleEnvironment)
    {
        // The zone is sized from the avatar's scale and parented data from the environment
        // transform; the scaleEnvironment argument is not used here.
        _zonePoi.InitZonePoi(transform.localScale, _environment.transform);
    }
    public void UpdatePoiZoneYPosition()
    {
        _zonePoi.UpdateYPosition();
    }
    public void UpdatePoiZonePosition()
    {
        // Activates the zone before asking it to follow the camera, since it is hidden by
        // DisableZonePoi outside Scene3D.
        _zonePoi.gameObject.SetActive(true);
        _zonePoi.UpdatePositionWithCamera();
    }

    public void UpdatePoiState(bool tpOnZone)
    {
        _zonePoi.UpdateWhenTeleport(tpOnZone);
    }

    public void DisableZonePoi()
    {
        _zonePoi.gameObject.SetActive(false);
    }
    #endregion

    #region SetTeleportQueueCheckBox
    public void SetTeleportAutoOnZoneOnPOIChange(bool teleportAuto)
    {
        _teleportOnPoiChange = teleportAuto;
    }
    #endregion

    #region Cancellation
    /// <summary>
    /// These four checks ask ControlerPreview whether a hand's selection state is the laser or
    /// holding an object; they need Init to have received a ControlerPreview.
    /// </summary>
    public bool HasPrimaryHandLaserSelectionActive()
    {
        return _controlerPreview.GetSelectionVRStateForHand(AbstractVRController.HandType.PrimaryHand) == ComponentSelectionPreviewVRModule.SelectionVRState.Laser;
    }
    public bool HasSecondaryHandLaserSelectionActive()
    {
        return _controlerPreview.GetSelectionVRStateForHand(AbstractVRController.HandType.SecondaryHand) == ComponentSelectionPreviewVRModule.SelectionVRState.Laser;
    }
    public bool HasPrimaryHandObjectInHandActive()
    {
        return _controlerPreview.GetSelectionVRStateForHand(AbstractVRController.HandType.PrimaryHand) == ComponentSelectionPreviewVRModule.SelectionVRState.ObjectManipulation;
    }
    public bool HasSecondaryHandObjectInHandActive()
    {
        return _controlerPreview.GetSelectionVRStateForHand(AbstractVRController.HandType.SecondaryHand) == ComponentSelectionPreviewVRModule.SelectionVRState.ObjectManipulation;
    }
    #endregion

    #region Player Prefs
    /// <summary>
    /// Each stored int is cast straight to its enum. For ForceTeleportVR, only 1 means true and any
    /// other value means false. Missing keys leave the current setting untouched.
    /// </summary>
    private void LoadPlayerPrefs()
    {
        if (PlayerPrefs.HasKey("MoveModeVR"))
        {
            OnChangeDisplacementMode((MoveMode)PlayerPrefs.GetInt("MoveModeVR"));
        }
        if (PlayerPrefs.HasKey("PrimaryHandVR"))
        {
            OnChangePrimaryHand((AbstractVRController.ControllerHand)PlayerPrefs.GetInt("PrimaryHandVR"));
        }
        if (PlayerPrefs.HasKey("ForceTeleportVR"))
        {
            OnChangeForcedTeleportation(PlayerPrefs.GetInt("ForceTeleportVR") == 1 ? true : false);
        }
        if (PlayerPrefs.HasKey("LaserModeVR"))
        {
            OnChangeRaycast((LaserPointerMode)PlayerPrefs.GetInt("LaserModeVR"));
        }
    }
    #endregion

    #region Process HMD tests
    /// <summary>
    /// Returns true when at least one process named "vrmonitor" or "OculusClient" is running,
    /// regardless of whether a headset is connected.
    /// </summary>
    public bool CheckProcessesRun()
    {
        var processSteam = System.Diagnostics.Process.GetProcessesByName("vrmonitor");
        var processOculus = System.Diagnostics.Process.GetProcessesByName("OculusClient");

        if(processSteam.Length != 0 || processOculus.Length != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same head-mounted query as TryInstantiateConnectedHeadsetPrefab; true when at least
    /// one such device is reported.
    /// </summary>
    public bool CheckHMDConnected()
    {
       List<InputDevice> devices = new List<InputDevice>();
        InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, devices);

       if(devices.Count != 0)
        {
            return true;
        }

       return false;
    }

    #endregion

    /// <summary>
    /// Selects which point around the model GetGlobalPosition computes.
    /// </summary>
    public enum TPZone
    {
        Center,
        Left,
        Right,
        Front,
        Rear
    }
}
