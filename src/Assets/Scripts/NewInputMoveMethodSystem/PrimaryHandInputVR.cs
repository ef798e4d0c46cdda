/*
 * Runs the primary hand's movement controls, where a hand state (None, PointerUI, Mover,
 * Elevator3D) decides what the per-frame methods do. Init stores the environment, copies the
 * serialized defaults and creates the laser, arrow and gaze-pointer setup that later calls rely
 * on. In teleport mode, Update reads the trigger and thumbstick, while FixedUpdate casts the laser
 * during an aim and places the colored arrow. _lastImpactPos and _isZonePoi carry the target
 * between the two, and a zero position means no valid target. Walkthrough, flythrough and the
 * elevator move the VR rig from FixedUpdate, and their translations are clamped inside the
 * environment bounds.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PrimaryHandInputVR : MonoBehaviour
{
    [SerializeField]
    private HandState _startHandState = HandState.None;

    [SerializeField]
    private MoveMode _defaultMoveMode;

    [SerializeField]
    private TeleportCollisionMode _defaultCollisionModelMode = TeleportCollisionMode.Through;

    [SerializeField]
    private LaserPointerMode _defaultPointerMode;

    [SerializeField]
    private TeleportOrientationMode _defaultTeleportOrientationMode;

    [SerializeField]
    private ElevatorControlMode _defaultElevatorMode = ElevatorControlMode.PositionWithAngle;

    [SerializeField]
    private GameObject _arrowPrefab;

    [SerializeField]
    private Color _laserOutColor = Color.red;

    [SerializeField]
    private Color _laserInMachineColor = new Color(1f, 0.5f, 0f);

    [SerializeField]
    private Color _laserNormalTPColor = Color.blue;

    [SerializeField]
    private Color _laserInPoiZoneColor = Color.yellow;

    [SerializeField]
    private float _flyThroughVelocityFactor = 1f;

    /// <summary>
    /// Flat forward direction captured while the stick is idle; walkthrough only moves once this is
    /// non-zero.
    /// </summary>
    private Vector3 _walkThroughVectorForward = Vector3.zero;

    [SerializeField]
    private float _walkThroughVelocityFactor = 1f;

    [SerializeField]
    private float _walkThroughRotationVelocityFactor = 1f;

    [SerializeField]
    private float _elevatorVelocityFactor = 0.35f;

    [SerializeField]
    private float _maxAngleElevate = 90f;

    [SerializeField]
    private AnimationCurve _velocityAngleCurve = new AnimationCurve();

    private HandState _currentHandState = HandState.None;

    private TeleportCollisionMode _currentCollisionModelMode = TeleportCollisionMode.Through;

    public TeleportCollisionMode CurrentCollisionModelMode
    {
        get { return _currentCollisionModelMode; }
    }

    private MoveMode _currentMoveMode;

    private ElevatorControlMode _currentControlElevatorMode;

    private List<Material> _arrowMaterials;

    private LaserPointerMy3dPlayer _laserPointer;

    private TeleportOrientationMode _currentTPOrientationMode;

    /// <summary>
    /// Gates the laser cast in FixedUpdate; the first trigger press in UpdateLaserStatus sets it
    /// and ResetTeleport clears it.
    /// </summary>
    private bool _visible = true;

    /// <summary>
    /// Teleport target; Vector3.zero is the "no target" value tested by UpdateLaserStatus.
    /// </summary>
    private Vector3 _lastImpactPos = Vector2.zero;

    private bool _isIndexPressed;

    private Vector2 _lastThumbStickPos = Vector2.zero;

    private bool _isZonePoi;

    private bool _waitReleaseTP;

    private GameObject _arrow;

    private TeleporterUpShadow _shadow;

    private bool _forwardInit;

    /// <summary>
    /// Hand rotation captured on entering Mover or Elevator3D; the gyro roll and the elevator pitch
    /// are measured against it.
    /// </summary>
    private Quaternion _startRotation;

    private VREnvironment _environment;

    public void Init(VREnvironment environment)
    {
        _environment = environment;
        _currentHandState = _startHandState;
        _currentMoveMode = _defaultMoveMode;
        _currentControlElevatorMode = _defaultElevatorMode;
        _currentTPOrientationMode = _defaultTeleportOrientationMode;
        _currentCollisionModelMode = _defaultCollisionModelMode;
        InitLaser();
        InitArrow();
        InitPointer();
        SwitchToCurrentState();
    }

    private void Update()
    {
        if (VRManager.Instance.VrController)
        {
            // Teleport input passes in preview mode when no external viewer is opening. It also
            // passes when one is opening but no ruler, exploded view, laser selection or held
            // object is active, and in sandbox VR mode under those same four conditions. Only
            // Teleport has per-frame input work here.
            if ((AbstractControler.IsPreviewMode && !ControlerPreview.Instance.IsOpeningExternalViewer)
                || (AbstractControler.IsPreviewMode && ControlerPreview.Instance.IsOpeningExternalViewer &&
                    !ControlerPreview.Instance.IsRulerModuleActive() &&
                    !ControlerPreview.Instance.IsExplodedViewModuleActive() &&
                    !VRManager.Instance.HasPrimaryHandLaserSelectionActive() &&
                    !VRManager.Instance.HasPrimaryHandObjectInHandActive()) ||

                (AbstractControler.IsPreviewSandBoxVRMode &&
                 !ControlerPreview.Instance.IsRulerModuleActive() &&
                 !ControlerPreview.Instance.IsExplodedViewModuleActive() &&
                 !VRManager.Instance.HasPrimaryHandLaserSelectionActive() &&
                 !VRManager.Instance.HasPrimaryHandObjectInHandActive()))
            {
                if (_currentHandState == HandState.Mover)
                {
                    switch (_currentMoveMode)
                    {
                        case MoveMode.Teleport:
                            UpdateLaserStatus();
                            break;
                        case MoveMode.Walkthrough:
                            break;
                        case MoveMode.Flythrough:
                            break;
                        default: return;
                    }
                }
            }
        }
    }

    #region Methodes Mover State 

    private void FixedUpdate()
    {
        if (_currentHandState == HandState.Mover)
        {
            // Unlike Update, plain preview mode passes here whatever the external viewer or
            // modules are doing.
            if (AbstractControler.IsPreviewMode ||

                (AbstractControler.IsPreviewSandBoxVRMode &&
                 !ControlerPreview.Instance.IsRulerModuleActive() &&
                 !ControlerPreview.Instance.IsExplodedViewModuleActive() &&
                 !VRManager.Instance.HasPrimaryHandLaserSelectionActive() &&
                 !VRManager.Instance.HasPrimaryHandObjectInHandActive()))

            {
                switch (_currentMoveMode)
                {
                    case MoveMode.Teleport:
                        // _visible is set only while the trigger is held, so the laser is cast
                        // only during an aim.
                        if (_visible)
                        {
                            Quaternion hmdRotation = VRManager.Instance.VrController.GetPrimaryHand().transform.localRotation;
                            // The roll change since _startRotation, in the range -180 to 180
                            // degrees, becomes the gyroscope turn of the arrow.
                            RaycastLaser(Mathf.DeltaAngle(_startRotation.eulerAngles.z, hmdRotation.eulerAngles.z));
                        }
                        break;
                    case MoveMode.Walkthrough:
                        MoveWalkThrough();
                        break;
                    case MoveMode.Flythrough:
                        MoveFlyThrough();
                        break;
                    default: return;
                }
            }
        }
        else if (_currentHandState == HandState.Elevator3D)
        {
            Quaternion headRotation = VRManager.Instance.VrController.GetPrimaryHand().transform.localRotation;
            // The pitch change since entering the elevator state drives the vertical movement.
            Elevate(Mathf.DeltaAngle(_startRotation.eulerAngles.x, headRotation.eulerAngles.x));
        }
    }

    private void SwitchToCurrentState()
    {
        SwitchStateToNone();

        switch (_currentHandState)
        {
            case HandState.PointerUI:
                SwitchToPointerUIState();
                break;

            case HandState.Mover:
                SwitchToLaserTeleporterState();
                break;
            case HandState.Elevator3D:
                SwitchToElevatorMode();
                break;
            case HandState.None:
                SwitchStateToNone();
                break;
            default: return;
        }
    }

    public void SwitchToLaserTeleporterState()
    {
        // Resetting first hides the gaze pointer and any teleport preview, and it sets the state
        // to None, so the new state must be assigned after it.
        SwitchStateToNone();
        _startRotation = VRManager.Instance.VrController.GetPrimaryHand().transform.localRotation;
        _currentHandState = HandState.Mover;
    }

    public void SwitchToPointerUIState()
    {
        SwitchStateToNone();
        VRGazePointer.instance.RequestShow();
        _currentHandState = HandState.PointerUI;
        _visible = true;
    }

    public void SwitchToElevatorMode()
    {
        SwitchStateToNone();
        _visible = true;
        _startRotation = VRManager.Instance.VrController.GetPrimaryHand().transform.localRotation;
        _currentHandState = HandState.Elevator3D;
    }

    /// <summary>
    /// Hides the gaze pointer and clears any aim through ResetTeleport; the other state switches
    /// call this first.
    /// </summary>
    public void SwitchStateToNone()
    {
        VRGazePointer.instance.RequestHide();
        _currentHandState = HandState.None;
        ResetTeleport();
        _visible = false;
    }

    public void ChangeMoveMode(MoveMode mode)
    {
        _currentMoveMode = mode;
    }

    /// <summary>
    /// Keeps x and z within 90% of the environment's half size around the origin, and y between the
    /// floor and the ceiling minus 1.8 times the rig's y scale. For SizeX 20, x stays within -9..9;
    /// with CeilingY 5 and scale 1, y stays at or below 3.2.
    /// </summary>
    private Vector3 ClampPositionInsideEnvironment(Vector3 position)
    {
        position.x = Mathf.Clamp(position.x, -_environment.SizeX / 2f * 0.9f, _environment.SizeX / 2f * 0.9f);
        position.y = Mathf.Clamp(position.y, _environment.FloorY,
            _environment.CeilingY - (1.8f * VRManager.Instance.transform.localScale.y));
        position.z = Mathf.Clamp(position.z, -_environment.SizeZ / 2f * 0.9f, _environment.SizeZ / 2f * 0.9f);

        return position;
    }

    public void ChangeRayCastMode(LaserPointerMode mode)
    {
        _laserPointer.ChangeLaserMode(mode);
    }

    public void ChangeTeleportOrientationMode(TeleportOrientationMode newMode)
    {
        _currentTPOrientationMode = newMode;
    }

    /// <summary>
    /// Resets the laser to the normal teleport color and turns the upward shadow on only in Through
    /// mode.
    /// </summary>
    public void ChangeCollideWithModelOnTeleport(TeleportCollisionMode mode)
    {
        _currentCollisionModelMode = mode;
        ChangeColor(_laserNormalTPColor);
        _laserPointer.ChangeCollisionMode(mode);
        _shadow.ActiveShadow(_currentCollisionModelMode == TeleportCollisionMode.Through);
    }
    #endregion

    #region Methodes Utils
    private void ChangeColor(Color color)
    {
        _laserPointer.SetColor(color);
        // Each material is the per-renderer instance collected in InitArrow, so recoloring changes
        // only this arrow.
        foreach (Material material in _arrowMaterials) material.color = color;
    }

    private void InitLaser()
    {
        // The laser prefab is loaded from Resources and parented to the right-hand controller. Its
        // Init with the default hand sets where the ray starts, and the default collision mode
        // gives it its first layer mask.
        _laserPointer = (Instantiate(Resources.Load("Interface/Prefabs/VR/Laser"), VRManager.Instance.VrController.GetControllerRightHand().transform) as GameObject).GetComponent<LaserPointerMy3dPlayer>();
        _laserPointer.Init();
        _laserPointer.ChangeCollisionMode(_defaultCollisionModelMode);
    }
    #endregion

    #region TP Methods

    private void UpdateLaserStatus()
    {
        Vector2 thumbStickPosition = VRManager.Instance.VrController.GetAxis();
        bool isIndexPressed = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.IndexTrigger, AbstractVRController.ButtonPressTypes.Press);
        bool isIndexReleased = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.IndexTrigger, AbstractVRController.ButtonPressTypes.PressUp);

        // While the gaze pointer is shown, any aim in progress is cancelled.
        if (VRGazePointer.instance.IsShown)
        {
            ResetTeleport();
        }
        else
        {
            // A release while no valid target is aimed at only cancels the aim.
            if (_isIndexPressed && isIndexReleased && _lastImpactPos == Vector3.zero)
            {
                _waitReleaseTP = false;
                ResetTeleport();
            }

            // A release with a target fades and, inside the fade, teleports to _lastImpactPos with
            // the arrow's rotation, then resets. A POI zone also passes its animation call as the
            // fade's extra action, and the two 0.25 values set the fade timings.
            if (_isIndexPressed && isIndexReleased && _lastImpactPos != Vector3.zero)
            {
                System.Action action = null;

                if (_isZonePoi)
                {
                    action = ModelPreview.Instance.PlayAnimationIfNotAllreadyPlayed;
                }

                VRManager.Instance.FadeAndDoAction(() =>
                {
                    VRManager.Instance.Teleport(_lastImpactPos, _arrow.transform.eulerAngles, _isZonePoi);
                    ResetTeleport();
                }, action, 0.25f, 0.25f);
            }

            if (isIndexPressed)
            {
                // The first pressed frame shows the line and sets _visible so FixedUpdate starts
                // casting the laser.
                if (!_isIndexPressed)
                {
                    _laserPointer.ShowHideLineRenderer(true);
                    _lastThumbStickPos = Vector2.zero;
                    _isIndexPressed = true;
                    _visible = true;
                }

                if (!_waitReleaseTP)
                {
                    // Sampled on every held frame so the joystick orientation follows the stick.
                    _lastThumbStickPos = thumbStickPosition;
                }
            }
        }
    }

    /// <summary>
    /// Casts the laser and turns the hit into a teleport target by layer. VREnvironment hits are
    /// rejected like a miss. VRZonePoi hits snap to the zone's own position and yaw. VRTP hits, and
    /// Default hits in Collide mode, keep the hit point and take the rig base's yaw adjusted by
    /// gyro, joystick or both. Hits on any other layer keep the hit point as the target, with a
    /// zero yaw and the color unchanged.
    /// </summary>
    private void RaycastLaser(float angleGyro)
    {
        _laserPointer.UpdateLaserPointer();

        if (_laserPointer.PointHitTpZone)
        {
            float angle = 0f;

            RaycastHit hit = _laserPointer.LastHitPoint;

            _lastImpactPos = hit.point;
            _arrow.SetActive(true);
            _arrow.transform.position = _lastImpactPos;

            if (_laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("VREnvironment"))
            {
                ChangeColor(_laserOutColor);
                // Vector2.zero converts to Vector3.zero, which marks no target.
                _lastImpactPos = Vector2.zero;
                _arrow.SetActive(false);
            }
            else
            {
                if (_laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("VRZonePoi"))
                {
                    angle = hit.transform.rotation.eulerAngles.y;
                    _lastImpactPos = hit.transform.position;
                    _arrow.transform.position = _lastImpactPos;
                    _isZonePoi = true;
                    ChangeColor(_laserInPoiZoneColor);
                }
                else if (_laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("VRTP") ||
                         (_currentCollisionModelMode == TeleportCollisionMode.Collide &&
                          _laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("Default")))
                {
                    _isZonePoi = false;
                    angle = VRManager.Instance.Base.transform.eulerAngles.y;

                    switch (_currentTPOrientationMode)
                    {
                        case TeleportOrientationMode.Gyroscope:
                            // The gyro part is subtracted and the joystick part added; Both mode
                            // applies the two in sequence.
                            angle -= GetGyroForwardClampedAngle(angleGyro);
                            break;

                        case TeleportOrientationMode.Joystick:
                            angle += Utils.Angle(Vector2.up, _lastThumbStickPos);
                            break;

                        case TeleportOrientationMode.Both:
                            angle -= GetGyroForwardClampedAngle(angleGyro);
                            angle += Utils.Angle(Vector2.up, _lastThumbStickPos);
                            break;
                    }

                    // A ray straight up against Default finds model geometry above the target. In
                    // Through mode this gives the machine color, and nothing above gives the
                    // normal color. In Collide mode with geometry above, the color is left as it
                    // was.
                    int layerMask = LayerMask.GetMask("Default");
                    RaycastHit hit_2;
                    if (Physics.Raycast(hit.point, Vector3.up, out hit_2, 1000000.0f, layerMask))
                    {
                        if (_currentCollisionModelMode == TeleportCollisionMode.Through)
                        {
                            ChangeColor(_laserInMachineColor);
                        }
                    }
                    else
                    {
                        ChangeColor(_laserNormalTPColor);
                    }
                }
            }

            // Only yaw is set, in the arrow's parent space.
            _arrow.transform.localEulerAngles = new Vector3(0, angle, 0);
        }
        else
        {
            ChangeColor(_laserOutColor);
            _lastImpactPos = Vector2.zero;
            _arrow.SetActive(false);
        }
    }

    /// <summary>
    /// Clamps the roll to ±90 and doubles it, so 30 degrees gives 60 and anything past 90 gives
    /// 180.
    /// </summary>
    private float GetGyroForwardClampedAngle(float angle)
    {
        return Mathf.Clamp(angle, -90f, 90f) * 2;
    }

    /// <summary>
    /// Returns all aim state to idle; later frames test the zero impact position to mean no target.
    /// </summary>
    private void ResetTeleport()
    {
        _isZonePoi = false;
        _waitReleaseTP = false;
        _isIndexPressed = false;
        _lastThumbStickPos = Vector2.zero;
        _laserPointer.ShowHideLineRenderer(false);
        _lastImpactPos = Vector3.zero;
        _arrow.SetActive(false);
        _visible = false;
    }

    #endregion

    #region Walkthrough Methods
    /// <summary>
    /// Moves along a forward captured while the stick rested, so the direction stays fixed during a
    /// walk. Stick y moves the rig along it, scaled by rig scale, factor, fixed step and the
    /// current POI's manual translate speed, and stick x yaws the rig. The first idle frame after
    /// moving recaptures the forward from the controller base with y zeroed. That vector's length
    /// is not restored to 1, so the speed scales with how level the base faces.
    /// </summary>
    private void MoveWalkThrough()
    {
        Vector2 direction = VRManager.Instance.VrController.GetAxis();
        if (direction.sqrMagnitude != 0 && _walkThroughVectorForward != Vector3.zero)
        {
            float moveFactor = VRManager.Instance.transform.localScale.y * _walkThroughVelocityFactor *
                               Time.fixedDeltaTime * ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Speeds.m_manualTranslate.z;
            VRManager.Instance.transform.position = ClampPositionInsideEnvironment(VRManager.Instance.transform.position +
                                                                                   _walkThroughVectorForward * moveFactor * direction.y);
            VRManager.Instance.transform.Rotate(VRManager.Instance.transform.up * _walkThroughRotationVelocityFactor *
                                                Time.fixedDeltaTime * direction.x);
            _forwardInit = false;
        }
        else if (!_forwardInit)
        {
            _forwardInit = true;
            _walkThroughVectorForward = VRManager.Instance.VrController.Base.transform.forward;
            _walkThroughVectorForward = new Vector3(_walkThroughVectorForward.x, 0f, _walkThroughVectorForward.z);
        }
    }
    #endregion

    #region Flythrough Methods
    /// <summary>
    /// Moves along the head's forward and right, including their vertical parts, so pushing forward
    /// while looking up climbs; the result is clamped inside the environment.
    /// </summary>
    private void MoveFlyThrough()
    {
        Vector2 direction = VRManager.Instance.VrController.GetAxis();
        if (direction.sqrMagnitude != 0)
        {
            Vector3 forward = VRManager.Instance.VrController.Head.transform.forward;
            Vector3 right = VRManager.Instance.VrController.Head.transform.right;

            float moveFactor = VRManager.Instance.transform.localScale.y * _flyThroughVelocityFactor * Time.fixedDeltaTime * ModelPreview.Instance.Scene.CurrentPOI.m_sceneCameraModel.Speeds.m_manualTranslate.z;

            VRManager.Instance.transform.position = ClampPositionInsideEnvironment(VRManager.Instance.transform.position + (forward * moveFactor * direction.y) + (right * moveFactor * direction.x));
        }
    }
    #endregion

    #region Arrow

    /// <summary>
    /// Creates the arrow under this object and keeps its shadow in step with the collision mode. It
    /// also collects one material per mesh renderer for ChangeColor, and the arrow stays hidden
    /// until a target is found.
    /// </summary>
    private void InitArrow()
    {
        _arrow = Instantiate(_arrowPrefab);
        _shadow = _arrow.GetComponent<TeleporterUpShadow>();
        _shadow.ActiveShadow(_currentCollisionModelMode == TeleportCollisionMode.Through);
        _arrow.transform.parent = transform;
        MeshRenderer[] meshs = _arrow.GetComponentsInChildren<MeshRenderer>();
        _arrowMaterials = new List<Material>();
        foreach (MeshRenderer mesh in meshs) _arrowMaterials.Add(mesh.material);

        _arrow.SetActive(false);
    }

    #endregion

    /// <summary>
    /// Moves the gaze pointer under this object, casts its ray from the primary hand and hides it.
    /// It then applies the default laser mode, which needs _laserPointer from InitLaser.
    /// </summary>
    private void InitPointer()
    {
        VRGazePointer.instance.gameObject.transform.parent = transform;
        VRGazePointer.instance.rayTransform = VRManager.Instance.VrController.GetPrimaryHand().transform;
        VRGazePointer.instance.RequestHide();
        ChangeRayCastMode(_defaultPointerMode);
    }

    public void ChangeHandPointer()
    {
        // Rebinds the gaze pointer's ray to whichever controller is the primary hand now.
        VRGazePointer.instance.rayTransform = VRManager.Instance.VrController.GetPrimaryHand().transform;
    }

    #region Elevator Methods
    public void ChangeElevatorControlMode(ElevatorControlMode mode)
    {
        _currentControlElevatorMode = mode;
    }
    /// <summary>
    /// VelocityWithAngle clamps the pitch to ±_maxAngleElevate and maps it through the curve, so a
    /// curve value of 1 times the default 0.35 gives a velocity of 0.35. PositionWithAngle passes
    /// the unclamped ratio, e.g. 45 / 90 = 0.5; with a pitch range of ±180, this ratio can reach ±2
    /// at the default maximum.
    /// </summary>
    private void Elevate(float angle)
    {
        switch (_currentControlElevatorMode)
        {
            case ElevatorControlMode.VelocityWithAngle:
                angle = Mathf.Clamp(angle, -_maxAngleElevate, _maxAngleElevate);
                float velocity = _velocityAngleCurve.Evaluate(angle) * _elevatorVelocityFactor;
                VRManager.Instance.MoveAvatarAndEnvironmnentWithVelocityPosition(velocity);
                break;

            case ElevatorControlMode.PositionWithAngle:
                VRManager.Instance.MoveAvatarAndEnvironmnentWithPlayerSize(angle / _maxAngleElevate);
                break;
        }

    }

    #endregion
}
