/*
 * Drives the main 3D viewer camera: the camera is parented under a target pivot, so turning the
 * pivot orbits the camera, the camera's negative local Z is its zoom distance, and moving the
 * pivot pans the view. Each Update handles the left-click raycast, then ManualControl applies the
 * orbit, pan and roll deltas that ManualInputs, the keyboard shortcuts and the
 * Orbit/Translate/Zoom methods store in shared fields, then runs the idle callback, the tooltips
 * and the clip-plane fitting. SetModelSceneCamera must run first: until then Update returns early,
 * and it supplies the speeds, limits and preset positions. RecenterView, SideView and the
 * CenterView methods animate the pivot and camera with DOTween tweens and lock manual input until
 * a tween's completion calls UnlockInputs. The class also draws the screen rectangles for area
 * zoom and area selection, freezes rendering while idle, rotates the skybox and switches between
 * orthographic and perspective projection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DG.Tweening;
using GLTF;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;

/// <summary>
/// Lazily created singleton that owns the camera rig: the target pivot, the camera under it, an
/// optional temporary rotation pivot, and the selection rectangle shown on the UI canvas.
/// </summary>
public class CameraManager : MonoBehaviour
{
    #region Singleton & Access
    /// <summary>
    /// Backing field for Instance; it is filled on first access and then returned on every later
    /// access.
    /// </summary>
    private static CameraManager instance;

    /// <summary>
    /// On first access builds a "CameraManager" object with a child "CameraTarget" and hooks up
    /// Camera.main. In global mode the error is only logged, and the instance is still created and
    /// returned.
    /// </summary>
    public static CameraManager Instance
    {
        get
        {
            if (AbstractControler.IsGlobalMode)
            {
                Debug.LogError("The Camera Manager should not be called in Global Mode");
            }
            if (instance == null)
            {
                var gO = new GameObject("CameraManager");
                instance = gO.AddComponent<CameraManager>();
                var gO2 = new GameObject("CameraTarget");
                gO2.transform.parent = gO.transform;
                // The target must be registered before SetCamera, because SetCamera parents the
                // camera under m_camTgtTransfo and measures the view direction from it.
                instance.SetCameraTargetTransform(gO2.transform);
                // Without a main camera the instance is still returned with m_mainCamera null, and
                // Update then returns on its first check every frame.
                if (Camera.main != null)
                {
                    instance.SetCamera(Camera.main);
                }
                else
                {
                    Debug.LogError("MainCamera is not in scene");
                }
            }
            return instance;
        }
    }
    #endregion

    #region Attributes
    private Camera m_mainCamera;
    /// <summary>
    /// Pivot that the camera hangs under: its rotation is the orbit orientation, its position is
    /// the point looked at, and moving it pans the whole rig.
    /// </summary>
    [SerializeField] private Transform m_camTgtTransfo;
    /// <summary>
    /// Transform of the main camera, a child of m_camTgtTransfo; its localPosition.z is minus the
    /// zoom distance, e.g. -20 means 20 units behind the pivot.
    /// </summary>
    private Transform m_camTransfo;
    /// <summary>
    /// Active scene camera model; while it is null, Update pauses any tweens and skips all manual
    /// input and idle handling.
    /// </summary>
    private ModelSceneCamera m_currentCamMdl;
    private ModelSpeeds m_currentSpdMdl;
    private ModelLimits m_currentLimitsMdl;

    //Position of the mouse point on the Screen for the different manipulator
    private Vector2 m_orbitInputPos;
    /// <summary>
    /// Last pan mouse position, stored with Y flipped to a top-left origin in the non plane-based
    /// pan path, so each frame's delta is measured from the previous frame.
    /// </summary>
    private Vector2 m_translateInputPos;
    /// <summary>
    /// Last mouse position for roll dragging, stored in raw screen coordinates without flipping Y.
    /// </summary>
    private Vector2 m_RotateAxisInputPos;
    private float m_ZoomInputPos;

    /// <summary>
    /// Lerp rate for decaying the orbit deltas: at 60 fps t = 4/60 ≈ 0.067, so one decay step
    /// removes about 6.7% of the remaining delta.
    /// </summary>
    private const float c_orbitSpeed = 4f;
    /// <summary>
    /// Lerp rate for consuming the pan deltas, and the 100 used as a percentage scale in the
    /// zoom-speed and clip-margin math; at 60 fps t = 100/60 is clamped to 1 by Lerp, so a pan
    /// delta is consumed in a single frame.
    /// </summary>
    private const float c_translateSpeed = 100f;

    // Stores the first click position to detect a double click
    private Vector2 m_firstClickPos;
    public float facteur = 1f;

    /// <summary>
    /// The previous frame's "touch count", which ManualInputs derives from _isRotationActive (0 or
    /// 1) to detect the press and release edges.
    /// </summary>
    private int m_LastNumberOfTouches;

    /// <summary>
    /// Pending yaw, in degrees, applied to the temporary pivot or, during auto rotation, to the
    /// target; Orbit and the auto rotation add to it, and it is reset to zero each frame after use.
    /// </summary>
    private float m_deltaAzimut;
    /// <summary>
    /// Pending pitch in degrees (same life cycle as m_deltaAzimut), and the zoom input read only by
    /// the centre-zoom branch of ZoomWheelMouse.
    /// </summary>
    private float m_deltaElev, m_deltaZoom;
    /// <summary>
    /// Pending pan distances in world units, along the pivot's right axis, the camera's up axis and
    /// the camera's forward axis flattened to the horizontal plane.
    /// </summary>
    private float m_deltaHztl, m_deltaVrtl, m_deltaFwd;
    /// <summary>
    /// Pending roll (forward axis) and pivot yaw/pitch, in degrees, from the axis-rotation drag and
    /// the arrow keys; each is consumed in one frame.
    /// </summary>
    private float m_deltaCtrlHztl, m_deltaCtrlVrtl, m_deltaCtrlFwd;
    /// <summary>
    /// World-space width and height of the view at the target's distance; a value of 0 means not
    /// computed yet, and the translate methods then call CalcCamSizes.
    /// </summary>
    private float m_camW, m_camH;
    public List<KeyCode> ListOfKeyCode;
    /// <summary>
    /// Handles of the latest preset or centring tweens; they are killed before a new animation
    /// starts and paused while the camera tweener lock is on.
    /// </summary>
    private Tweener m_camPosTweener, m_tgtPosTweener;
    /// <summary>
    /// Handles of the wheel-zoom tweens; KillTweeningZoom stops them so a new zoom step starts from
    /// the current position.
    /// </summary>
    private Tweener _zoomInCam, _zoomOutCam, _zoomOnCenter;

    // For the when the cam rotate for ever
    private float m_autoRotationSpeed;

    /// <summary>
    /// Yaw, pitch and distance of the camera around the target, recomputed by LookAtTarget and by
    /// UnlockInputs after a direct transition.
    /// </summary>
    private float m_worldAzimut, m_worldElevation, m_worldZoom;
    /// <summary>
    /// Length in seconds of polar and centring animations, set by CalcAnimParams to a value between
    /// 1 and MAX_DISPLACEMENT_TIME.
    /// </summary>
    private float m_maxAnimTime;
    /// <summary>
    /// m_viewDir is the vector from camera to target; m_newViewDir is the one an animation aims
    /// for; CalcAnimParams turns the angle between them into an animation time.
    /// </summary>
    private Vector3 m_viewDir, m_newViewDir, m_newTargetPos;

    /// <summary>
    /// Last (pitch, yaw, distance) triple applied by LookAtTarget while following an attached
    /// object.
    /// </summary>
    public Vector3 m_tweenParams;

    /// <summary>
    /// Index of the current preset in m_currentCamMdl.m_cameraPositions; SetModelSceneCamera resets
    /// it to 0.
    /// </summary>
    private int m_camPosIndex;

    /// <summary>
    /// Upper bound, in seconds, of CalcAnimParams' animation time.
    /// </summary>
    private const float MAX_DISPLACEMENT_TIME = 3f;
    /// <summary>
    /// Pan anchor: the world position whose depth defines the plane the mouse is projected on
    /// during a plane-based pan.
    /// </summary>
    private Vector3 _translationHitObjectPosition = Vector3.zero;
    /// <summary>
    /// World point under the cursor when the plane-based pan started; each pan frame moves the
    /// target by the gap between it and the current projected point.
    /// </summary>
    private Vector3 _translationStartPosition = Vector3.zero;
    /// <summary>
    /// True while a preset or centring animation runs; Update then skips manual input, and
    /// IsCamMove reports the camera as moving.
    /// </summary>
    private bool m_inputsLocked;

    /// <summary>
    /// True while a zoom tween or zoom coroutine runs; it keeps the frame counted as in use so
    /// rendering is not frozen.
    /// </summary>
    private bool m_zoomIsProcessing = false;
    /// <summary>
    /// Set on press and cleared as soon as the drag moves, so only a still click is remembered as a
    /// possible first click of a double click.
    /// </summary>
    private bool m_hasClicked;
    /// <summary>
    /// UI locks: while any of these four is set, Update skips ManualInputs unless a manipulation is
    /// already under way.
    /// </summary>
    private bool m_onUILock;
    private bool m_usingSliderLock;
    public bool m_onDragWindowUILock;
    public bool m_onGizmoSelected;
    /// <summary>
    /// When true, Update pauses both tweens and returns; SetLockCamTweenerAll(false) resumes them.
    /// </summary>
    private bool m_lockCameraTweener;

    /// <summary>
    /// Result of the raycast made on the last left press; it decides whether the temporary rotation
    /// pivot goes to the hit point or to the model centre.
    /// </summary>
    private bool m_IsClickOnComponent;
    /// <summary>
    /// Hit of that raycast, kept so OnClickRotationTargetOnMousePointer can place the pivot at
    /// hit.point later in the drag.
    /// </summary>
    private RaycastHit hit;
    /// <summary>
    /// While true, ManualControl neither starts nor stops rotation and does not remove the
    /// temporary pivot; StopMovingObject resets it to false.
    /// </summary>
    private bool m_IsClickCtrlFirst;
    private bool m_IsManualRotating;

    /// <summary>
    /// When true, the target follows m_attachedObject.position + m_off7 every frame through
    /// LookAtTarget.
    /// </summary>
    private bool m_attachedToObj;
    private Transform m_attachedObject;
    /// <summary>
    /// Offset from the attached object to the target; manual pans in editor mode and CenterViewOn
    /// update it so the new point is followed.
    /// </summary>
    private Vector3 m_off7;
    /// <summary>
    /// Editor mode only: true when the current drag began outside the tree view, the only case in
    /// which it may orbit.
    /// </summary>
    private bool m_canDrag;
    /// <summary>
    /// Temporary pivot created at the click point or the model centre during a rotation drag; the
    /// camera target is parented under it and restored by ResetOnClickRotationTarget.
    /// </summary>
    private GameObject OnClickRotationTarget;
    /// <summary>
    /// Near clip plane read at Start; SwitchOrthoPerpesctive puts it back before switching, because
    /// ContiniousCalculFrustrumCamera changes the near plane every frame.
    /// </summary>
    private float _currentNearClipPlane;
    private Matrix4x4 _matrixTransfoTarget;
    private Material _skyboxMaterial;
    private GameObject goCameraManager;
    [SerializeField] private GameObject goCameraTarget;
    /// <summary>
    /// Clear flags and culling mask captured in Awake so UnFreezeCamRender can restore them after
    /// FreezeCamRender sets them to Nothing and 0.
    /// </summary>
    private CameraClearFlags _clearFlagsCamera;
    private int _cullingMaskCamera;
    private bool _isCamFreeze;
    /// <summary>
    /// Screen density, replaced in Start with Screen.dpi or an override; ManualInputs compares it
    /// with 267.
    /// </summary>
    private float DPI = 96;
    private bool _camFreezeActive = true;

    /// <summary>
    /// Selection rectangle drawn on the UI canvas with a cross child and a translucent background
    /// child; it is rebuilt for each area gesture.
    /// </summary>
    private GameObject _rectangleAreaGO;
    private GameObject _crossAreaGO;
    private GameObject _backgroundAreaGO;
    private LineRenderer _lineRenderer;
    /// <summary>
    /// Screen position, with a bottom-left origin, where the current area zoom or area selection
    /// began.
    /// </summary>
    private Vector2 _rectangleAreaStartPoint = Vector2.zero;
    /// <summary>
    /// Mouse position of the previous plane-based pan frame; GetWorldPosition averages it with the
    /// current position.
    /// </summary>
    private Vector3 _previousMousePositionForPan;
    private bool _isPanActive;
    private TooltipOnTarget _tooltipOnTarget;
    private bool _isAxeRotationActive;
    private bool _isRotationActive;
    private bool _isAreaSelectionZoomActive;
    private bool _isAreaSelectionObjectsActive;
    public Canvas flatBackground;
    private int _initialWidthResolution;
    private int _initialHeightResolution;
    /// <summary>
    /// Largest annotation size seen so far; it only grows and widens the clip margin in
    /// ContiniousCalculFrustrumCamera.
    /// </summary>
    private float _annotationSizeMax;
    /// <summary>
    /// Target position saved after BetterZoomView's zoom step.
    /// </summary>
    private Vector3 _lastPosTargetCamera = Vector3.positiveInfinity;

    /// <summary>
    /// Keys checked by IsKeyPress: holding any of them counts as using the viewer and keeps
    /// rendering unfrozen; entries listed twice are just checked twice.
    /// </summary>
    private List<KeyCode> _shortCut = new List<KeyCode> {
            KeyCode.W, //ZoomIn
            KeyCode.E, // Zoom out
            KeyCode.R, // Rotation start
            KeyCode.Y, // Rotation stop
            KeyCode.X,  //Trans start
            KeyCode.F, // Trans stop  // Trans
            KeyCode.L, // Zoom Focus
            KeyCode.Q, // Side View
            KeyCode.Z, // Forward
            KeyCode.C, // Back Ward
            KeyCode.S, // Selection
            KeyCode.LeftShift, // Z Key key
            KeyCode.LeftControl, // Y key key
            KeyCode.LeftShift, // Z Key key
            KeyCode.Z, // Z Key key
            KeyCode.Y, // Y key key
            KeyCode.A, // X Key Key
            KeyCode.D, // X Key Key
            KeyCode.PageUp, // Shift View
            KeyCode.PageDown, // Shift View
            KeyCode.UpArrow, // Translate ctrl Up
            KeyCode.LeftArrow, // Translate ctrl Left
            KeyCode.DownArrow, // Translate ctrl Down
            KeyCode.RightArrow, // Translate ctrl Right
            KeyCode.Escape, // Stop translation
            KeyCode.Tab // Escape rotation
        };

    #endregion
    #region Mono
    /// <summary>
    /// Mouse position that IsMouseMoving compares against; LastMousePosAttribution writes it two
    /// end-of-frame waits later.
    /// </summary>
    private Vector3 _lastMousePosition = Vector3.zero;
    /// <summary>
    /// Captures the camera's clear flags and culling mask before anything freezes rendering, so
    /// unfreezing can restore them.
    /// </summary>
    private void Awake()
    {
        if (Camera.main != null)
        {
            _cullingMaskCamera = Camera.main.cullingMask;
            _clearFlagsCamera = Camera.main.clearFlags;
        }
        _initialWidthResolution = Screen.width;
        _initialHeightResolution = Screen.height;
    }

    /// <summary>
    /// Resolves the screen density, finds the rig objects by the names the Instance getter gives
    /// them, and starts waiting for the object list before caching the projection settings.
    /// m_mainCamera must already be set here, because its near clip plane is read directly.
    /// </summary>
    public void Start()
    {
        DPI = Screen.dpi;
        // When Screen.dpi reports 192 at a 2736 x 1824 resolution, DPI is replaced by 267;
        // ManualInputs skips all its focus, area, pan, roll, zoom, cursor and shortcut handling
        // whenever DPI equals 267.
        if (DPI == 192)
        {
            if (Screen.currentResolution.width == 2736)
            {
                if (Screen.currentResolution.height == 1824)
                {
                    DPI = 267;
                }
            }
        }
        // GameObject.Find returns the first active object with that name, so these lines depend on
        // the rig names used in the Instance getter.
        goCameraManager = GameObject.Find("CameraManager");
        goCameraTarget = GameObject.Find("CameraTarget");
        StartCoroutine(SetUpCameraVariableComponentCoroutine());
        _currentNearClipPlane = m_mainCamera.nearClipPlane;
    }

    /// <summary>
    /// Per-frame pipeline: click raycast, release cleanup, stop while locked, then follow the
    /// attached object, apply deltas (ManualControl), read new input (ManualInputs), fire the idle
    /// callback, update tooltips and fit the clip planes.
    /// </summary>
    private void Update()
    {
        // Does nothing until a camera exists and the 3D object list is ready, and in Preview until
        // a scene model exists.
        if (m_mainCamera == null || ((AbstractControler.AbstractInstance != null && !AbstractControler.AbstractInstance.IsObject3DListInit()) || (AbstractControler.Mode == UserMode.Preview && !ModelScene3D.IsSceneModel())))
        {
            return;
        }

        // Left press: remembers whether a collider was hit so the rotation pivot can go to the hit
        // point; a press on empty space outside every window fires ClickedOnNothing.
        if (Input.GetMouseButtonDown(0))
        {
            if (Physics.Raycast(m_mainCamera.ScreenPointToRay(Input.mousePosition), out hit, m_mainCamera.farClipPlane))
            {
                m_IsClickOnComponent = true;
            }
            else
            {
                m_IsClickOnComponent = false;
                if (!AbstractView.AbstractInstance.IsInsideAnyWindow())
                {
                    CommonCallbacks.ClickedOnNothing();
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Releasing the left button clears the pan, rotation and roll deltas so nothing keeps
            // moving after the drag.
            StopMovingObject();
        }
        // Pressing Ctrl clears any leftover roll, because ManualControl applies m_deltaCtrlFwd
        // only while Ctrl or Alt is held and an old value would otherwise fire then.
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            m_deltaCtrlFwd = 0f;
        }
        // With no camera model, or while the tweener lock is on, running animations are paused and
        // all input and idle handling is skipped for this frame.
        if (m_currentCamMdl == null || m_lockCameraTweener)
        {
            if (m_camPosTweener != null)
            {
                m_camPosTweener.Pause();
            }
            if (m_tgtPosTweener != null)
            {
                m_tgtPosTweener.Pause();
            }
            return;
        }

        // During a preset or centring animation no manual input is applied, so the tweens are not
        // fought.
        if (!m_inputsLocked)
        {
            // Following an attached object comes first, so the deltas applied afterwards start
            // from the followed position.
            if (m_attachedToObj)
            {
                LookAtTarget();
            }
            ManualControl();

            // && binds tighter than ||: ManualInputs runs when no UI lock is set, or when a
            // rotation, pan, zoom, roll or area gesture is already active, so a drag that began in
            // the viewport keeps working over the UI.
            if (!m_onUILock && !m_usingSliderLock && !m_onDragWindowUILock && !m_onGizmoSelected || _isAxeRotationActive || _isPanActive || _isZoomActive || _isRotationActive || _isAreaSelectionZoomActive || _isAreaSelectionObjectsActive)
            {
                ManualInputs();
            }
            else
            {
                // With input blocked by the UI, the touch count and zoom are cleared so nothing
                // resumes when the lock drops.
                m_LastNumberOfTouches = 0;
                m_deltaZoom = 0f;
                m_ZoomInputPos = 0f;
            }
        }

        // Runs even while inputs are locked, so the idle callback reflects animation state too.
        PerformActionOnceModelMoveOrNot();
        // Tooltips over targets exist only in ExternalViewer, ModelViewer and StepEditor modes and
        // only outside windows; the component is added on first need.
        if ((AbstractControler.Mode == UserMode.ExternalViewer ||
                 AbstractControler.Mode == UserMode.ModelViewer || AbstractControler.Mode == UserMode.StepEditor)
                 && !AbstractView.AbstractInstance.IsInsideAnyWindow())
        {
            if (_tooltipOnTarget == null)
            {
                _tooltipOnTarget = gameObject.AddComponent<TooltipOnTarget>();
            }
            _tooltipOnTarget.ToolTipsGameObjectOnUpdate();
        }
        else if (_tooltipOnTarget != null)
        {
            _tooltipOnTarget.StopTooltipOnTarget();
        }
        // Refits the near and far clip planes to the model each frame unless rendering is frozen.
        ContiniousCalculFrustrumCamera();
    }
    #endregion
    #region Variables getter / setter

    /// <summary>
    /// True while FreezeCamRender has cleared the culling mask, until UnFreezeCamRender restores
    /// it.
    /// </summary>
    public bool IsCamFreeze
    {
        get
        {
            return _isCamFreeze;
        }
    }

    /// <summary>
    /// Projects the model's bounding box vertices to screen space, builds the rectangle from the
    /// first and last entries of the lists sorted by x and by y, and tests the mouse against it.
    /// m_currentLimitsMdl must be set and return at least one vertex, otherwise indexing the sorted
    /// lists fails.
    /// </summary>
    public bool IsMouseInsideBoundaryBox()
    {
        List<Vector3> vectorList = new List<Vector3>();
        List<Vector3> sortList = new List<Vector3>();
        List<Vector3> sortListY = new List<Vector3>();

        vectorList = m_currentLimitsMdl.TransformVertextWorldPositionIntoScreen(GetMainCameraComponentCamera());
        sortList = Utils.SortVectorByXValue(vectorList, true);
        sortListY = Utils.SortVectorByYValue(vectorList, true);

        return Utils.IsVector2PosInsideRect(Input.mousePosition, new Vector3(sortList[0].x, sortListY[0].y), new Vector3(sortList[sortList.Count - 1].x, sortListY[sortListY.Count - 1].y));
    }
    /// <summary>
    /// Methode to set the viewer camera position and target position and animation type thanks to sceneCamera Model
    /// </summary>
    /// <param name="camMdl"></param>
    public void SetModelSceneCamera(ModelSceneCamera camMdl, bool isDefaultState = false)
    {
        m_currentCamMdl = camMdl;
        m_camPosIndex = 0;
        // The camera is passed by ref, so ConfigureCamera works on the same Camera reference this
        // class keeps.
        m_currentCamMdl.ConfigureCamera(ref m_mainCamera);
        m_currentSpdMdl = m_currentCamMdl.Speeds;
        m_currentLimitsMdl = m_currentCamMdl.Limits;
        // Limits get the field of view only for a perspective camera, since an orthographic one
        // frames by orthographic size.
        if (!m_mainCamera.orthographic)
        {
            m_currentLimitsMdl.SetCamFov(m_mainCamera.fieldOfView);
        }

        if (camMdl.m_cameraPositions == null || camMdl.m_cameraPositions.Count == 0)
        {
            // Without presets and with the rig still at SetCamera's default pose (target at
            // origin, camera at local -5), the target goes to the centre of the pan limits and the
            // camera to 40% of the maximum zoom. Example: pan X from -10 to 30 gives posX 10; max
            // zoom 50 gives local z -20 and m_worldZoom 20.
            if (m_camTgtTransfo.transform.position == new Vector3(0f, 0f, 0f) && m_camTransfo.transform.localPosition == new Vector3(0f, 0f, -5f))
            {
                ModelLimits limits = AbstractControler.AbstractInstance.GetCurrentModelLimits();
                float posX = (limits.GetPanXmin() + limits.GetPanXmax()) / 2f;
                float posY = (limits.GetPanYmin() + limits.GetPanYmax()) / 2f;
                float posZ = (limits.GetPanZmin() + limits.GetPanZmax()) / 2f;
                m_camTgtTransfo.transform.position = new Vector3(posX, posY, posZ);
                m_camTransfo.transform.localPosition = new Vector3(m_camTransfo.transform.localPosition.x, m_camTransfo.transform.localPosition.y, -limits.GetMaxZoom() * 0.4f);
                m_worldZoom = -m_camTransfo.transform.localPosition.z;
            }
            else
            {
                // Any other pose with no presets goes through RecenterView, which shows side view
                // "0" in model-viewer mode or when isDefaultState is true.
                RecenterView(isDefaultState);
            }
        }
        else
        {
            RecenterView(isDefaultState);
        }
        // Zoom speed is scaled by the span of the static orbit Z limit, read after the limits
        // model has been installed above.
        m_currentSpdMdl.UpdateZoomSpeed(ModelLimits.m_orbitLimitZ.y - ModelLimits.m_orbitLimitZ.x);
        // Auto rotation changes only when the model sets the flag: true copies the model's speed
        // (kept unchanged if the model has no speeds), false stops it, and no value leaves the
        // previous speed.
        if (m_currentCamMdl.m_autoCameraRotation.HasValue)
        {
            if (m_currentCamMdl.m_autoCameraRotation.Value)
            {
                if (m_currentCamMdl.m_speeds != null)
                {
                    m_autoRotationSpeed = m_currentCamMdl.m_speeds.m_autoRotation;
                }
            }
            else
            {
                m_autoRotationSpeed = 0f;
            }
        }
    }

    /// <summary>
    /// Get if the current camera model mode is used for camera Position
    /// </summary>
    /// <returns></returns>
    public bool HasCameraPosition()
    {
        // True only when a model is set and it has at least one preset position; RecenterView and
        // ChangePOV index that list.
        return (m_currentCamMdl != null && m_currentCamMdl.m_cameraPositions != null && m_currentCamMdl.m_cameraPositions.Count > 0);
    }

    /// <summary>
    /// Get the Value true or false if the camera is manually rotating or not.
    /// </summary>
    /// <returns></returns>
    public bool IsCameraManualyRotating()
    {
        return m_IsManualRotating;
    }

    /// <summary>
    /// Get the Gameobject MainCamera
    /// </summary>
    /// <returns></returns>
    public GameObject GetMainCamera()
    {
        return m_mainCamera.gameObject;
    }

    /// <summary>
    /// Get the component Camera
    /// </summary>
    /// <returns></returns>
    public Camera GetMainCameraComponentCamera()
    {
        return m_mainCamera;
    }

    /// <summary>
    /// Set the target transform for the camera thanks to Transform in args
    /// /!\ you need to have a CameraTarget in the hierarchy
    /// </summary>
    /// <param name="t"></param>
    public void SetCameraTargetTransform(Transform t)
    {
        m_camTgtTransfo = t;
    }

    /// <summary>
    /// Set the main camera position thanks to GameObject in args
    /// /!\ you need to have a MainCamera in the hierarchy
    /// </summary>
    /// <param name="cam"></param>
    public void SetCamera(Camera cam)
    {
        m_mainCamera = cam;
        m_camTransfo = cam.transform;
        m_camTransfo.parent = m_camTgtTransfo;
        m_camTransfo.localPosition = new Vector3(0f, 0f, -5f);
        m_viewDir = m_camTgtTransfo.position - m_camTransfo.position;
    }
    /// <summary>
    /// Default raw regain to a the first default camera position
    /// </summary>
    public void ResetCamera()
    {
        if (m_camTgtTransfo != null && m_camTransfo != null)
        {
            m_camTgtTransfo.position = new Vector3(0f, 0f, 0f);
            m_viewDir = m_camTgtTransfo.position - m_camTransfo.position;
            m_camTransfo.localPosition = new Vector3(0f, 0f, -5f);
        }
    }

    /// <summary>
    /// Raw gameObject of main camera position
    /// </summary>
    /// <returns></returns>
    public Vector3 GetCamPos()
    {
        return m_camTransfo.position;
    }

    /// <summary>
    /// Raw gameObject of main camera position relative to a target position
    /// </summary>
    /// <returns></returns>
    public Vector3 GetCamRelativePos()
    {
        return m_camTgtTransfo.localEulerAngles;
    }

    /// <summary>
    /// Raw gameObject of Camera rotation
    /// </summary>
    /// <returns></returns>
    public Vector3 GetCamRotation()
    {
        return m_camTgtTransfo.eulerAngles;
    }

    public Quaternion GetCamRotationQuaternion()
    {
        return m_camTgtTransfo.localRotation;
    }

    /// <summary>
    /// Negative local Z of the camera, so the zoom distance is minus the returned value.
    /// </summary>
    public float GetCamRelativeZoom()
    {
        return m_camTransfo.localPosition.z;
    }

    /// <summary>
    /// Raw gameObject of Target position for the camera
    /// </summary>
    /// <returns></returns>
    public Vector3 GetTgtPos()
    {
        return m_camTgtTransfo.position;
    }

    /// <summary>
    /// Get the current gameObject of the camera Target
    /// </summary>
    /// <returns></returns>
    public GameObject GetCameraTargetGameObject()
    {
        return m_camTgtTransfo.gameObject;
    }
    #endregion

    #region AnimationsHandler
    /// <summary>
    /// type of direct Animation
    /// </summary>
    /// <param name="camPosMdl"></param>
    public void DirectAnimation(ModelSceneCameraPosition camPosMdl)
    {
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }
        float t_camTime = Vector3.Distance(m_camTransfo.position, camPosMdl.m_cameraPosition) / m_currentSpdMdl.m_autoDisplacement;
        float t_tgtTime = Vector3.Distance(m_camTgtTransfo.position, camPosMdl.m_targetPosition) / m_currentSpdMdl.m_autoDisplacement;
        float maxTime = Mathf.Max(t_camTime, t_tgtTime);
        TweenParams tParms = new TweenParams();
        tParms.SetEase(Ease.InOutQuad);
        // The camera tween's completion unlocks input and the target tween's completion announces
        // the end of the move; both end at the same moment.
        tParms.OnComplete(UnlockInputs);
        m_camPosTweener = m_camTransfo.DOMove(camPosMdl.m_cameraPosition, maxTime).SetAs(tParms);
        TweenParams tParams2 = new TweenParams();
        tParams2.SetEase(Ease.InOutQuad);
        tParams2.OnComplete(CameraMouvementComplete);
        m_tgtPosTweener = m_camTgtTransfo.DOMove(camPosMdl.m_targetPosition, maxTime).SetAs(tParams2);

    }
    /// <summary>
    /// type of polaire Animation
    /// </summary>
    /// <param name="camPosMdl"></param>
    public void PolaireAnimation(ModelSceneCameraPosition camPosMdl)
    {
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }
        // For a preset tied to an object, the destination is the object's current position plus
        // the offset stored in the preset.
        if (m_attachedObject)
        {
            m_newTargetPos = m_attachedObject.position + m_off7;
        }
        else
        {
            m_newTargetPos = camPosMdl.m_targetPosition;

        }
        CalcAnimParams();
        TweenParams tParams = new TweenParams();
        tParams.SetEase(Ease.InOutCubic);
        tParams.OnComplete(UnlockInputs);
        // In this transition m_cameraPosition holds the pivot's Euler angles, not a world
        // position; this rotation tween's completion unlocks input.
        m_camPosTweener = m_camTgtTransfo.DORotate(camPosMdl.m_cameraPosition, m_maxAnimTime).SetAs(tParams);
        float zoomDist = camPosMdl.m_cameraZoom;
        // In Preview and ExternalViewer a preset with a stored aspect ratio (not -1) scales its
        // zoom by stored ratio / current aspect, clamped to ±max zoom. Example: ratio 1.78 on a
        // 1.33 screen gives factor 1.34, so zoom -10 becomes -13.4.
        if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
        {
            if (camPosMdl.m_ratio != -1)
            {
                zoomDist = camPosMdl.m_ratio / Camera.main.aspect;
                zoomDist = Mathf.Clamp((camPosMdl.m_cameraZoom * zoomDist), -m_currentLimitsMdl.GetMaxZoom(), m_currentLimitsMdl.GetMaxZoom());
            }
        }
        // This reassignment replaces the rotation tween's handle with the zoom tween's; the
        // rotation tween keeps running on its own.
        m_camPosTweener = m_camTransfo.DOLocalMoveZ(zoomDist, m_maxAnimTime).SetEase(Ease.InOutCubic);
        m_camPosTweener.Play();
        TweenParams tParams2 = new TweenParams();
        tParams2.SetEase(Ease.InOutCubic);
        tParams2.OnComplete(CameraMouvementComplete);
        m_tgtPosTweener = m_camTgtTransfo.DOMove(m_newTargetPos, m_maxAnimTime).SetAs(tParams2);
    }
    /// <summary>
    /// Type of Field of View animation
    /// </summary>
    /// <param name="camPosMdl"></param>
    public void FovAnimation(ModelSceneCameraPosition camPosMdl)
    {
        m_mainCamera.fieldOfView = camPosMdl.m_fovValue;
        m_mainCamera.orthographic = camPosMdl.m_projectionType == ModelSceneCameraPosition.ProjectionType.orthographique;
    }
    /// <summary>
    /// Steps through the presets with wrap-around: with 4 presets, index 3 + 1 becomes 0 and 0 - 1
    /// becomes 3. The preset list must not be null.
    /// </summary>
    public void ChangePOV(int delta)
    {
        int index = m_camPosIndex + delta;
        if (index < 0)
        {
            index = m_currentCamMdl.m_cameraPositions.Count - 1;
        }
        else
        {
            if (index >= m_currentCamMdl.m_cameraPositions.Count)
            {
                index = 0;
            }
        }
        SetPOV(index);
    }
    /// <summary>
    /// Set the point of view of the camera
    /// </summary>
    /// <param name="index"></param>
    /// <param name="force"></param>
    public void SetPOV(int index, bool force = false)
    {
        if (m_currentCamMdl.m_cameraPositions != null)
        {
            index = Mathf.Clamp(index, 0, m_currentCamMdl.m_cameraPositions.Count - 1);
        }
        // | evaluates both sides, which makes no difference here because both operands are plain
        // boolean reads.
        if (!(index == m_camPosIndex) | force)
        {
            m_camPosIndex = index;
            RecenterView();
        }
    }
    /// <summary>
    /// Kind of reset camera position
    /// </summary>
    public void RecenterView(bool forceSideView = false)
    {
        if (m_currentCamMdl.m_cameraPositions == null)
        {
            m_attachedToObj = false;
            m_attachedObject = null;
            m_off7 = Vector3.zero;
            AbstractControler.AbstractInstance.CenterViewOnModelLimits();
            return;
        }
        if (m_currentCamMdl.m_cameraPositions.Count > 0)
        {
            ModelSceneCameraPosition model = m_currentCamMdl.m_cameraPositions[m_camPosIndex];
            // A preset naming a target object attaches the camera to "SceneObjects/<name>"; if
            // Find returns null, the .transform access throws.
            if (model.m_targetObjectName != string.Empty)
            {
                m_attachedToObj = true;
                m_attachedObject = GameObject.Find("SceneObjects/" + model.m_targetObjectName).transform;
                // m_targetPosition becomes the offset from the attached object rather than a world
                // point, matching how PolaireAnimation and LookAtTarget read m_off7.
                m_off7 = model.m_targetPosition;
            }
            else
            {
                m_attachedToObj = false;
                m_attachedObject = null;
                m_off7 = Vector3.zero;
            }
            switch (m_currentCamMdl.TransitionTypeValue)
            {
                case ModelSceneCamera.TransitionType.direct:
                    DirectAnimation(model);
                    break;
                case ModelSceneCamera.TransitionType.polaire:
                    // Inputs are unlocked and m_viewDir refreshed first, so the polar animation
                    // time is measured from the current pose, including when an earlier animation
                    // was cut short.
                    if (m_inputsLocked)
                    {
                        m_inputsLocked = false;
                        m_viewDir = m_camTgtTransfo.position - m_camTransfo.position;
                    }
                    PolaireAnimation(model);
                    break;
            }
            // The FOV is applied and input locked right after the tweens start; UnlockInputs runs
            // from tween completion.
            FovAnimation(model);
            LockInputs();
        }
        else if (AbstractControler.IsModelViewerMode || forceSideView)
        {
            // The default framing for model-viewer mode, or when the caller forces it.
            SideView("0");
        }
        else
        {
            m_attachedToObj = false;
            m_attachedObject = null;
            m_off7 = Vector3.zero;
            // Listeners still receive the end-of-move message even though nothing moved.
            Messenger.Broadcast("_ON_CAMERA_END_MOUVEMENT_");
        }
    }
    /// <summary>
    /// Center the DollyPosition to a Precise area
    /// </summary>
    /// <param name="tgt"></param>
    public void CenterViewOn(Vector3 tgt)
    {
        LockInputs();
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }
        m_newTargetPos = tgt;
        // When attached, the new point is stored as an offset from the object so LookAtTarget
        // keeps following it instead of snapping back.
        if (m_attachedToObj)
        {
            m_off7 = tgt - m_attachedObject.position;
        }
        Vector3 camPos = m_camTransfo.position;
        camPos.y = m_newTargetPos.y + 5f;
        m_newViewDir = tgt - camPos;
        CalcAnimParams();
        TweenParams tParams = new TweenParams();
        tParams.SetEase(Ease.InOutCubic);
        tParams.OnComplete(() => { CameraMouvementComplete(); UnlockInputs(); });
        m_tgtPosTweener = m_camTgtTransfo.DOMove(m_newTargetPos, m_maxAnimTime).SetAs(tParams);
    }
    /// <summary>
    /// Center the camera on a selection of objects
    /// </summary>
    /// <param name="bds"></param>
    public void CenterViewOnSelection(Bounds bds)
    {
        LockInputs();
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }

        Vector3 size = bds.max - bds.min;
        float maxSize = Mathf.Max(size.x, size.y, size.z) * 0.8f;
        float distance = maxSize / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);

        TweenParams rtp = new TweenParams();
        rtp.SetEase(Ease.InOutCubic);
        // The completion callback, which unlocks input, is on the target move; the second
        // assignment only replaces the stored handle with the zoom tween.
        rtp.OnComplete(() => { CameraMouvementComplete(); UnlockInputs(); });
        m_tgtPosTweener = m_camTgtTransfo.DOLocalMove(bds.center, 0.5f).SetAs(rtp);
        m_tgtPosTweener = m_camTransfo.DOLocalMoveZ(-distance, 0.5f).SetEase(Ease.InOutCubic);
    }
    /// <summary>
    /// Specific side View on different axis
    /// </summary>
    /// <param name="str"></param>
    public void SideView(string str = "")
    {
        Bounds bds = m_currentLimitsMdl.GetBoundsLimits();
        LockInputs();
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }
        Vector3 size = bds.max - bds.min;
        float maxSize = Mathf.Max(size.x, size.y, size.z) / 1.75f;
        float distance = maxSize / Mathf.Tan(Camera.main.fieldOfView / 2f * Mathf.Deg2Rad);
        distance = Mathf.Clamp(distance, -m_currentLimitsMdl.GetMaxZoom(), m_currentLimitsMdl.GetMaxZoom());
        Vector3 tgtAngles = new Vector3(0f, 0f, 0f);
        Vector3 camAngles = new Vector3(0f, 0f, 0f);
        // Each branch accepts a held digit key or the argument, and a held lower digit wins over
        // str. "0" gives pitch 30° and yaw 135°; an unrecognised string leaves all angles at zero.
        if (Input.GetKey("1") || str == "1")
        {
            tgtAngles = new Vector3(0f, 0f, 0f);
        }
        else if (Input.GetKey("2") || str == "2")
        {
            tgtAngles = new Vector3(0f, 180f, 0f);
        }
        else if (Input.GetKey("3") || str == "3")
        {
            tgtAngles = new Vector3(0f, -90f, 0f);
        }
        else if (Input.GetKey("4") || str == "4")
        {
            tgtAngles = new Vector3(0f, 90f, 0f);
        }
        else if (Input.GetKey("5") || str == "5")
        {
            tgtAngles = new Vector3(90f, 0f, 0f);
        }
        else if (Input.GetKey("6") || str == "6")
        {
            tgtAngles = new Vector3(-90f, 0f, 0f);
        }
        else if (Input.GetKey("7") || str == "7")
        {
            tgtAngles = new Vector3(0f, -45f, 0f);
        }
        else if (Input.GetKey("8") || str == "8")
        {
            tgtAngles = new Vector3(0f, 45f, 0f);
        }
        else if (Input.GetKey("9") || str == "9")
        {
            tgtAngles = new Vector3(0f, -135f, 0f);
        }
        else if (Input.GetKey("0") || str == "0")
        {
            tgtAngles = new Vector3(30f, 135f, 0f);
        }
        else if (str == "modelViewerView")
        {
            tgtAngles = new Vector3(30f, -45f, 0f);
        }
        else if (str == "currentRotationCam")
        {
            // The camera's current world rotation becomes the pivot's local angles, and since the
            // camera's own rotation is then reset to zero, the view keeps that orientation.
            tgtAngles = m_camTransfo.transform.rotation.eulerAngles;
        }
        // rtp carries the completion callbacks onto each of the three tweens it is applied to, so
        // the end-of-move message and UnlockInputs run once per tween.
        TweenParams rtp = new TweenParams();
        rtp.SetEase(Ease.InOutCubic);
        rtp.OnComplete(() => { CameraMouvementComplete(); UnlockInputs(); });
        m_tgtPosTweener = m_camTgtTransfo.DOLocalMove(bds.center, 0.5f).SetAs(rtp);
        m_tgtPosTweener = m_camTgtTransfo.DOLocalRotate(tgtAngles, 0.5f).SetAs(rtp);
        m_tgtPosTweener = m_camTransfo.DOLocalRotate(camAngles, 0.5f).SetAs(rtp);
        m_tgtPosTweener = m_camTransfo.DOLocalMoveZ(-distance, 0.5f).SetEase(Ease.InOutCubic);
    }

    /// <summary>
    /// Better Zoom View cursor to handle the zoom in function of the distance betwwen the most farest point of the output surface from the camera
    /// </summary>
    public void BetterZoomView()
    {
        CenterViewOnAllWithoutLerp();
        StartCoroutine(Utils.TempoCoroutine(new Callback(() =>
        {
            List<Vector3> listVector = new List<Vector3>();
            listVector = m_currentLimitsMdl.GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepiped(GetMainCamera());

            Vector3 pointToNotPass = Vector3.zero;
            // Of the first and last intersection points, the one nearer the camera is kept.
            if (listVector.Count > 0)
            {
                if (Vector3.Distance(listVector[0], GetMainCamera().transform.position) < Vector3.Distance(listVector[listVector.Count - 1], GetMainCamera().transform.position))
                {
                    pointToNotPass = listVector[0];
                }
                else
                {
                    pointToNotPass = listVector[listVector.Count - 1];
                }
            }

            List<Vector3> listvector = new List<Vector3>();
            // The enclosing screen rectangle comes from the first and last entries of the box
            // vertices sorted by x and by y, and its centre and full size are passed on.
            listvector = m_currentLimitsMdl.TransformVertextWorldPositionIntoScreen(GetMainCameraComponentCamera());

            List<Vector3> sortListByX = new List<Vector3>();
            List<Vector3> sortListBy = new List<Vector3>();

            sortListByX = Utils.SortVectorByXValue(listvector, true);
            sortListBy = Utils.SortVectorByYValue(listvector, true);

            Vector3 topLeft = new Vector3(sortListByX[0].x, sortListBy[0].y);
            Vector3 bottomLeft = new Vector3(sortListByX[0].x, sortListBy[sortListBy.Count - 1].y);
            Vector3 topRight = new Vector3(sortListByX[sortListByX.Count - 1].x, sortListBy[0].y);
            Vector3 bottomRight = new Vector3(sortListByX[sortListByX.Count - 1].x, sortListBy[sortListBy.Count - 1].y);

            Vector3 middle = (bottomLeft + topRight) / 2;
            Vector2 sizeArea = new Vector2(Mathf.Abs(topRight.x - bottomLeft.x), Mathf.Abs(topRight.y - bottomLeft.y));

            ZoomAreaSelection(middle, sizeArea, true, false, pointToNotPass);
            _lastPosTargetCamera = m_camTgtTransfo.position;
        }), 0));
    }
    /// <summary>
    /// Center the camera on the Model
    /// </summary>
    public void CenterViewOnAll(Bounds bds, float lerpTimeWanted = 0.5f)
    {
        LockInputs();
        if (m_camPosTweener != null)
        {
            m_camPosTweener.Kill(false);
        }
        if (m_tgtPosTweener != null)
        {
            m_tgtPosTweener.Kill(false);
        }

        Vector3 size = bds.max - bds.min;
        float maxSize = Mathf.Max(size.x, size.y, size.z);
        float distance = ((maxSize)*1.5f) / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float lerpTime = lerpTimeWanted;
        distance = Mathf.Clamp(distance, -m_currentLimitsMdl.GetMaxZoom(), m_currentLimitsMdl.GetMaxZoom());
        // Sets the target position but keeps the current orientation
        TweenParams rtp = new TweenParams();
        rtp.SetEase(Ease.InOutCubic);
        rtp.OnComplete(() => { CameraMouvementComplete(); UnlockInputs(); });
        m_tgtPosTweener = m_camTgtTransfo.DOLocalMove(bds.center, lerpTime).SetAs(rtp);
        m_tgtPosTweener = m_camTransfo.DOLocalMoveZ(-distance, lerpTime).SetEase(Ease.InOutCubic);
        if (m_mainCamera.orthographic)
        {
            StartCoroutine(LerpOrthographicSizeToValue(maxSize * 1.5f, lerpTime));
        }
    }

    /// <summary>
    /// Same framing as CenterViewOnAll for the model limits, applied at once with no tween, so a
    /// following measurement starts from a known pose.
    /// </summary>
    private void CenterViewOnAllWithoutLerp()
    {
        Bounds bds = m_currentLimitsMdl.GetBoundsLimits();
        Vector3 size = bds.max - bds.min;
        float maxSize = Mathf.Max(size.x, size.y, size.z);
        float distance = ((maxSize) * 1.5f) / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        distance = Mathf.Clamp(distance, -m_currentLimitsMdl.GetMaxZoom(), m_currentLimitsMdl.GetMaxZoom());
        m_camTgtTransfo.localPosition = m_currentLimitsMdl.GetBoundsLimits().center;
        m_camTransfo.localPosition = new Vector3(m_camTransfo.localPosition.x, m_camTransfo.localPosition.y, -distance);
        if (m_mainCamera.orthographic)
        {
            m_mainCamera.orthographicSize = maxSize * 1.5f;
        }
    }
    /// <summary>
    /// Central point route to the target position
    /// </summary>
    private void LookAtTarget()
    {
        Vector3 camTransfoPosition = m_camTransfo.position;
        Vector3 tgtPosition = m_attachedObject.position + m_off7;
        m_camTgtTransfo.position = tgtPosition;
        m_viewDir = m_camTgtTransfo.position - camTransfoPosition;
        Utils.CalcAnglesFromViewDir(m_viewDir, out m_worldAzimut, out m_worldElevation, out m_worldZoom);
        m_worldZoom = Mathf.Clamp(m_worldZoom, m_currentLimitsMdl.GetMinZoom(), m_currentLimitsMdl.GetMaxZoom());
        m_tweenParams = new Vector3(m_worldElevation, m_worldAzimut, m_worldZoom);
        Quaternion newRotation = Quaternion.Euler(new Vector3(m_tweenParams.x, m_tweenParams.y, 0f));
        m_camTgtTransfo.rotation = newRotation;
        m_camTransfo.localPosition = new Vector3(0f, 0f, -m_tweenParams.z);
    }

    #endregion
    #region Navigation Methods
    /// <summary>
    /// Rotate the camera
    /// </summary>
    /// <param name="inputValue"></param>
    public void Orbit(Vector2 inputValue)
    {
        m_deltaAzimut += inputValue.x * m_currentSpdMdl.m_manualOrbitSpeed.y * 360f * 20f / Screen.width * Time.deltaTime;
        m_deltaElev += (0f - inputValue.y) * m_currentSpdMdl.m_manualOrbitSpeed.x * 360f * 20f / Screen.height * Time.deltaTime;
    }
    /// <summary>
    /// Translate on dolly cam the camera in X and Y Axis on the screen
    /// </summary>
    /// <param name="inputValue"></param>
    public void TranslateView(Vector2 inputValue)
    {
        if (m_camW == 0f || m_camH == 0f)
        {
            CalcCamSizes();
        }
        m_deltaHztl += My3DplayerManager.Instance.TranslationSpeed * inputValue.x * (m_currentSpdMdl.m_manualTranslate.x * m_camW) / Screen.width;
        m_deltaVrtl += My3DplayerManager.Instance.TranslationSpeed * (0f - inputValue.y) * (m_currentSpdMdl.m_manualTranslate.y * m_camH) / Screen.height;

    }
    /// <summary>
    /// Rotate the Dolly
    /// </summary>
    /// <param name="inputValue"></param>
    public void RotateAxisView(Vector2 inputValue)
    {
        m_deltaCtrlFwd = inputValue.x * 0.05f * (m_currentSpdMdl.m_manualTranslate.x * 6500f) / Screen.width;
    }
    /// <summary>
    /// Translate from forward on Z axis dolly cam
    /// </summary>
    /// <param name="inputValue"></param>
    public void TranslateForward(float inputValue)
    {
        if (m_camW == 0f)
        {
            CalcCamSizes();
        }
        m_deltaFwd += inputValue * 0.05f * (m_currentSpdMdl.m_manualTranslate.z * m_camW) / Screen.width;
    }
    /// <summary>
    /// Translate on dolly cam on Y axis
    /// </summary>
    /// <param name="inputValue"></param>
    public void TranslateSlideWays(float inputValue)
    {
        if (m_camH == 0f)
        {
            CalcCamSizes();
        }
        m_deltaHztl += inputValue * 0.05f * (m_currentSpdMdl.m_manualTranslate.x * m_camH) / Screen.width;
    }
    /// <summary>
    /// Adds a vertical pan scaled by the view width over the screen width, the same scale as
    /// TranslateForward.
    /// </summary>
    public void TranslateUpandDown(float inputValue)
    {
        if (m_camW == 0f)
        {
            CalcCamSizes();
        }
        m_deltaVrtl += inputValue * 0.05f * (m_currentSpdMdl.m_manualTranslate.y * m_camW) / Screen.width;
    }
    /// <summary>
    /// Set the rotation vertical to dolly cam
    /// </summary>
    /// <param name="inputValue"></param>
    public void RotateAxisUpandDown(float inputValue)
    {
        m_deltaCtrlVrtl += inputValue * 0.05f * (m_currentSpdMdl.m_manualTranslate.y * 6500f) / Screen.width;
    }
    /// <summary>
    /// Set rotation horizontal to cameraDolly
    /// </summary>
    /// <param name="inputValue"></param>
    public void RotateAxisSlideWays(float inputValue)
    {
        m_deltaCtrlHztl += inputValue * 0.05f * (m_currentSpdMdl.m_manualTranslate.y * 6500f) / Screen.width;
    }
    /// <summary>
    /// Value of the zoom on camera Dolly
    /// </summary>
    /// <param name="inputValue"></param>
    public void Zoom(float inputValue)
    {
        m_deltaZoom = inputValue;
    }

    /// <summary>
    /// Set a GameObject where the rotation will be target when it will clicked on screen
    /// </summary>
    private void OnClickRotationTargetOnMousePointer()
    {
        if (OnClickRotationTarget == null)
        {
            OnClickRotationTarget = new GameObject("TemporyOnClickRotationTarget");
            OnClickRotationTarget.GetComponent<Transform>().position = hit.point;
            OnClickRotationTarget.transform.SetParent(goCameraManager.transform);
            OnClickRotationTarget.transform.localEulerAngles = goCameraTarget.transform.localEulerAngles;
            goCameraTarget.transform.SetParent(OnClickRotationTarget.transform);
        }
    }

    /// <summary>
    /// Same as OnClickRotationTargetOnMousePointer, but the pivot sits at the centre of the model's
    /// bounds, for presses that hit nothing.
    /// </summary>
    private void SetOnCenterObjectRotationTargetGameObjectOnMousepointerOutside()
    {
        if (OnClickRotationTarget == null)
        {
            OnClickRotationTarget = new GameObject("TemporyOnClickRotationTarget");
            OnClickRotationTarget.GetComponent<Transform>().position = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBoundsLimits().center;
            OnClickRotationTarget.transform.SetParent(goCameraManager.transform);
            OnClickRotationTarget.transform.localEulerAngles = goCameraTarget.transform.localEulerAngles;
            goCameraTarget.transform.SetParent(OnClickRotationTarget.transform);
        }
    }
    /// <summary>
    /// Puts the camera target back under the manager before destroying the pivot; Destroy takes
    /// effect at the end of the frame, but the reference is cleared at once so a new pivot can be
    /// created.
    /// </summary>
    public void ResetOnClickRotationTarget()
    {
        m_IsManualRotating = false;
        goCameraTarget.transform.SetParent(goCameraManager.transform);
        Destroy(OnClickRotationTarget);
        OnClickRotationTarget = null;
    }
    #endregion
    #region ManualControl
    /// <summary>
    /// Manual control which handle all the inputs
    /// </summary>
    private void ManualInputs()
    {
        int t_numberOfTouches = _isRotationActive ? 1 : 0;
        if (t_numberOfTouches == 0)
        {
            m_deltaZoom = 0f;
            m_ZoomInputPos = 0f;

            // Release edge of a rotation drag: a release exactly at the remembered first click,
            // within its one-second window, counts as a double click, recenters the view and
            // clears every pending delta.
            if (m_LastNumberOfTouches > 0)
            {
                m_deltaZoom = 0f;
                m_ZoomInputPos = 0f;
                // If I have one touch on screen
                if (m_LastNumberOfTouches == 1)
                {
                    m_canDrag = false;
                    if (m_firstClickPos == m_orbitInputPos)
                    {
                        RecenterView();
                        m_deltaAzimut = 0;
                        m_deltaElev = 0f;
                        m_deltaHztl = 0f;
                        m_deltaVrtl = 0f;
                        m_deltaFwd = 0f;
                        m_deltaCtrlHztl = 0f;
                        m_deltaCtrlVrtl = 0f;
                    }
                    // A release with no drag remembers its position as the first click and starts
                    // the one-second timer that clears it.
                    if (m_hasClicked) // In order to stock the first click to get an idea if the user actually clicked 2x
                    {
                        m_firstClickPos = m_orbitInputPos;
                        StartCoroutine(LaunchResetFirstClickPos(1f));
                    }
                }
            }
        }
        else if (t_numberOfTouches == 1)
        {
            // If I just touched the screen
            if (m_LastNumberOfTouches == 0)
            {
                m_hasClicked = true;
                m_orbitInputPos = Utils.MouseOrScreenTouchPosition(0);
                m_orbitInputPos.y = Screen.height - m_orbitInputPos.y; // Y is inverted, the screen position is modified here
                if (AbstractControler.IsEditorMode)
                {
                    if (!ViewEditor.Instance.IsInsideTreeView(m_orbitInputPos))
                    {
                        m_canDrag = true;
                    }
                }
            }
            // If we're moving our finger on screen
            else if (m_LastNumberOfTouches == 1)
            {
                // In editor mode a drag that began inside the tree view does not orbit.
                if(AbstractControler.IsEditorMode)
                {
                    if(!m_canDrag)
                    {
                        return;
                    }
                }
                // Get the current position of the finger
                var t_currentPos = Utils.MouseOrScreenTouchPosition(0);
                t_currentPos.y = Screen.height - t_currentPos.y;
                // This is the current movement
                t_currentPos = t_currentPos - m_orbitInputPos;
                if (t_currentPos != Vector2.zero)
                {
                    m_hasClicked = false;
                }
                Orbit(t_currentPos * My3DplayerManager.Instance.RotationSpeed);
                m_orbitInputPos = Utils.MouseOrScreenTouchPosition(0);
                m_orbitInputPos.y = Screen.height - m_orbitInputPos.y;
            }
        }
        // Save last Number of touches
        m_LastNumberOfTouches = t_numberOfTouches;
        // See the override in Start: with DPI 267 none of the handling below runs.
        if (DPI != 267)
        {
            //Click on object to rotation focus on it.
            if (Utils.CameraControlFocusZoom())
            {
                // Focus click: an object on the default layer (layer 0) under the cursor is framed
                // with CenterViewOnAll using its renderer bounds.
                if (Physics.Raycast(m_mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit m_hit))
                {
                    GameObject t_gObject = m_hit.transform.gameObject;
                    if (t_gObject.layer == 0)
                    {
                        Instance.CenterViewOnAll(t_gObject.GetComponent<Renderer>().bounds);
                    }
                }
            }
            #region ExternalViewer

            // External-viewer area zoom, used when the move-component module is off. Setting
            // _isAreaSelectionZoomActive here keeps Update's check passing, so ManualInputs keeps
            // running over UI for the rest of the gesture.
            if (My3DplayerManager.Instance.IsExternalViewerVersion && !ControlerExternalViewer.Instance.IsMoveComponentModuleActive())
            {
                _isAreaSelectionZoomActive = true;
                Color rectangleColor = Color.white;
                // Start: any old rectangle is destroyed and a new hidden one is created at the
                // press point.
                if (Utils.CameraControlSelectionZoomStart())
                {
                    if (_rectangleAreaGO != null)
                    {
                        Destroy(_rectangleAreaGO);
                    }
                    CreateRectangleWithCross();

                    _rectangleAreaGO.SetActive(false);
                    _rectangleAreaStartPoint = Input.mousePosition;
                }
                else if (Utils.CameraControlSelectionZoom() && _rectangleAreaStartPoint != new Vector2(Input.mousePosition.x, Input.mousePosition.y))
                {
                    Vector2 rectangleAreaEndPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    Vector2 diff = new Vector2(rectangleAreaEndPoint.x - _rectangleAreaStartPoint.x, rectangleAreaEndPoint.y - _rectangleAreaStartPoint.y);
                    if (_rectangleAreaGO != null)
                    {

                        // The rectangle is anchored at the canvas's bottom-left, so its position
                        // is the midpoint of the drag scaled by the canvas scale and its size is
                        // the drag's absolute width and height.
                        _rectangleAreaGO.GetComponent<RectTransform>().anchoredPosition = ((_rectangleAreaStartPoint + rectangleAreaEndPoint) / 2f) * _rectangleAreaGO.GetComponent<RectTransform>().localScale.x;
                        _rectangleAreaGO.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));
                        if (!_rectangleAreaGO.activeSelf)
                        {
                            _rectangleAreaGO.SetActive(true);
                            _rectangleAreaGO.GetComponent<Image>().color = rectangleColor;
                            _crossAreaGO.GetComponent<Image>().color = rectangleColor;
                            // Subtracting 0.8 from alpha makes the fill translucent: white becomes
                            // alpha 0.2.
                            _backgroundAreaGO.GetComponent<Image>().color = (Vector4)rectangleColor - new Vector4(0, 0, 0, 0.8f);
                        }
                    }
                }
                else if (Utils.CameraControlSelectionZoomStop() && _rectangleAreaStartPoint != new Vector2(Input.mousePosition.x, Input.mousePosition.y))
                {
                    _isAreaSelectionZoomActive = false;
                    Vector2 _rectangleAreaEndPoint = Input.mousePosition;
                    Vector2 _rectangleAreaMiddlePoint = (_rectangleAreaStartPoint + _rectangleAreaEndPoint) / 2;
                    Vector2 diff = new Vector2(Mathf.Abs(_rectangleAreaEndPoint.x - _rectangleAreaStartPoint.x), Mathf.Abs(_rectangleAreaEndPoint.y - _rectangleAreaStartPoint.y));
                    float heightThresholdMinimum = 45;
                    float widthThresholdMinimum = 45;
                    float hV = Vector2.Distance(_rectangleAreaStartPoint, new Vector2(_rectangleAreaEndPoint.x, _rectangleAreaStartPoint.y));
                    float wV = Vector2.Distance(_rectangleAreaStartPoint, new Vector2(_rectangleAreaStartPoint.x, _rectangleAreaEndPoint.y));

                    if (hV > widthThresholdMinimum && wV > heightThresholdMinimum)
                    {
                        if (_rectangleAreaGO != null)
                        {
                            ZoomAreaSelection(_rectangleAreaMiddlePoint, diff);
                        }
                    }
                    Destroy(_rectangleAreaGO);
                }
                // Object area selection, only in ExternalViewer mode; the rectangle is cyan when
                // dragging right and green when dragging left.
                if (AbstractControler.Mode == UserMode.ExternalViewer)
                {
                    if (Utils.CameraControlSelectionObjectsStart())
                    {
                        if (_rectangleAreaGO != null)
                        {
                            Destroy(_rectangleAreaGO);
                        }
                        CreateRectangleWithCross();
                        _isAreaSelectionObjectsActive = true;
                        _rectangleAreaStartPoint = Input.mousePosition;
                        _rectangleAreaGO.SetActive(false);
                    }
                    else if (Utils.CameraControlSelectionObjects() && _rectangleAreaStartPoint != new Vector2(Input.mousePosition.x, Input.mousePosition.y) && _isAreaSelectionObjectsActive && !AbstractView.AbstractInstance.IsInsideAnyWindow())
                    {
                        Vector2 rectangleAreaEndPoint = Input.mousePosition;
                        Vector2 diff = new Vector2(rectangleAreaEndPoint.x - _rectangleAreaStartPoint.x, rectangleAreaEndPoint.y - _rectangleAreaStartPoint.y);
                        _rectangleAreaGO.GetComponent<RectTransform>().anchoredPosition = ((_rectangleAreaStartPoint + rectangleAreaEndPoint) / 2f) * _rectangleAreaGO.GetComponent<RectTransform>().localScale.x;
                        _rectangleAreaGO.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));
                        Color directionColor = (rectangleAreaEndPoint.x > _rectangleAreaStartPoint.x) ? Color.blue : Color.green;
                        if (!_rectangleAreaGO.activeSelf || rectangleColor != directionColor)
                        {
                            rectangleColor = (rectangleAreaEndPoint.x > _rectangleAreaStartPoint.x) ? Color.cyan : Color.green;
                            _rectangleAreaGO.SetActive(true);
                            _rectangleAreaGO.GetComponent<Image>().color = rectangleColor;
                            _crossAreaGO.GetComponent<Image>().color = rectangleColor;
                            _backgroundAreaGO.GetComponent<Image>().color = (Vector4)rectangleColor - new Vector4(0, 0, 0, 0.8f);
                        }
                    }
                    else if (Utils.CameraControlSelectionObjectsStop() && _rectangleAreaStartPoint != new Vector2(Input.mousePosition.x, Input.mousePosition.y) && _isAreaSelectionObjectsActive && !AbstractView.AbstractInstance.IsInsideAnyWindow())
                    {
                        _isAreaSelectionObjectsActive = false;
                        Vector2 _rectangleAreaEndPoint = Input.mousePosition;
                        Vector2 _rectangleAreaMiddlePoint = (_rectangleAreaStartPoint + _rectangleAreaEndPoint) / 2;
                        Vector2 diff = new Vector2(Mathf.Abs(_rectangleAreaEndPoint.x - _rectangleAreaStartPoint.x), Mathf.Abs(_rectangleAreaEndPoint.y - _rectangleAreaStartPoint.y));
                        _rectangleAreaGO?.SetActive(false);
                        float heightThresholdMinimum = 45;
                        float widthThresholdMinimum = 45;
                        float hV = Vector2.Distance(_rectangleAreaStartPoint, new Vector2(_rectangleAreaEndPoint.x, _rectangleAreaStartPoint.y));
                        float wV = Vector2.Distance(_rectangleAreaStartPoint, new Vector2(_rectangleAreaStartPoint.x, _rectangleAreaEndPoint.y));

                        if (hV > widthThresholdMinimum && wV > heightThresholdMinimum)
                        {
                            // Dragging right to left selects every object touched by the sampled
                            // rays; dragging left to right keeps only the objects whose screen
                            // bounds fit inside the area.
                            AreaSelectionObjects(_rectangleAreaMiddlePoint, diff, (_rectangleAreaEndPoint.x < _rectangleAreaStartPoint.x));
                        }
                        Destroy(_rectangleAreaGO);
                    }
                }
            }
            #endregion ExternalViewer
            #region Translation
            // Pan start, allowed only when no rotation, roll or zoom is active. The anchor is the
            // hit object's transform position, or the model's barycentre when nothing is hit.
            if (Utils.CameraControlStartTranslation() && !_isAxeRotationActive && !_isPanActive && !_isZoomActive && !_isRotationActive)
            {
                _isPanActive = true;
                if (CursorSetter.CurrentTypeCursor != CursorSetter.CursorType.Translation)
                {
                    CursorSetter.ChangeCursor(CursorSetter.CursorType.Translation);
                }
                #region Start
                if (Physics.Raycast(m_mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                {
                    _translationHitObjectPosition = hit.collider.transform.position;
                }
                else
                {
                    _translationHitObjectPosition = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBaryCenterGameObject().transform.position;
                }
                // In Generate3D, GenerateVR and ExternalViewer the pan projects the mouse onto a
                // camera-facing plane through the anchor; other modes use pixel deltas through
                // TranslateView.
                if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR || AbstractControler.Mode == UserMode.ExternalViewer)
                {
                    _previousMousePositionForPan = Input.mousePosition;
                    _translationStartPosition = GetWorldPosition(_translationHitObjectPosition);
                }
                else
                {
                    m_translateInputPos = Input.mousePosition;
                    m_translateInputPos.y = Screen.height - m_translateInputPos.y;
                }
                #endregion Start
            }
            else if (Utils.CameraControlTranslation() && !_isAxeRotationActive && _isPanActive && !_isZoomActive && !_isRotationActive)
            {
                if (CursorSetter.CurrentTypeCursor != CursorSetter.CursorType.Translation)
                {
                    CursorSetter.ChangeCursor(CursorSetter.CursorType.Translation);
                }
                if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR || AbstractControler.Mode == UserMode.ExternalViewer)
                {
                    // Moving the target by start point minus current projected point puts the
                    // grabbed point back under the cursor, so the model follows the mouse one to
                    // one.
                    Vector3 difference = _translationStartPosition - GetWorldPosition(_translationHitObjectPosition);
                    m_camTgtTransfo.position += difference;
                    _previousMousePositionForPan = Input.mousePosition;
                }
                else
                {
                    // Y-flipped pixel delta, negated so the view moves with the drag, then
                    // converted by TranslateView.
                    Vector2 t_currentPos = Input.mousePosition;
                    t_currentPos.y = Screen.height - t_currentPos.y;
                    t_currentPos = t_currentPos - m_translateInputPos;
                    TranslateView(-t_currentPos);
                    // Save last position
                    m_translateInputPos = Input.mousePosition;
                    m_translateInputPos.y = Screen.height - m_translateInputPos.y;
                }
            }
            else if (Utils.CameraControlStopTranslation() && _isPanActive)
            {
                _isPanActive = false;
            }
            #endregion Translation
            #region AxeRotation
            // Roll start stores the raw mouse position; the roll then runs while its drag input
            // continues.
            if (Utils.CameraControlStartAxeRotation() && !_isAxeRotationActive && !_isPanActive && !_isZoomActive && !_isRotationActive)
            {
                _isAxeRotationActive = true;
                m_RotateAxisInputPos = Input.mousePosition;
            }
            else if (Utils.CameraControlAxeRotation() && _isAxeRotationActive && !_isPanActive && !_isZoomActive && !_isRotationActive)
            {
                // Marks manual rotation as soon as the mouse moves, so callers see the camera
                // rotating during a roll drag.
                if (m_RotateAxisInputPos != (Vector2)Input.mousePosition)
                    m_IsManualRotating = true;
                if (CursorSetter.CurrentTypeCursor != CursorSetter.CursorType.Rotation)
                {
                    CursorSetter.ChangeCursor(CursorSetter.CursorType.Rotation);
                }
                Vector2 t_currentPos = Input.mousePosition;
                t_currentPos = t_currentPos - m_RotateAxisInputPos;
                RotateAxisView(-t_currentPos);
                // Save last position
                m_RotateAxisInputPos = Input.mousePosition;
                // All other deltas are cleared each roll frame so roll is never combined with
                // orbit or pan.
                m_deltaAzimut = 0f;
                m_deltaElev = 0f;
                m_deltaHztl = 0f;
                m_deltaVrtl = 0f;
                m_deltaFwd = 0f;
                m_deltaCtrlHztl = 0f;
                m_deltaCtrlVrtl = 0f;

            }
            else
            {
                // Any frame that is neither a roll start nor a roll drag ends the roll.
                _isAxeRotationActive = false;
            }
            #endregion AxeRotation
            #region Zoom
            // Click-zoom start: remembers the click point at near-clip depth, and _centerZoom
            // makes ZoomWheelMouse zoom toward it.
            if (Utils.CameraControlClickDownZoom() && !_isAxeRotationActive && !_isPanActive && !_isZoomActive && !_isRotationActive)
            {
                _centerZoomPosition = Input.mousePosition;
                _centerZoomPosition.z = m_mainCamera.nearClipPlane;
                _centerZoom = true;
                _isZoomActive = true;
            }
            else if (Utils.CameraControlClickZoom() && !_isAxeRotationActive && !_isPanActive && _isZoomActive && !_isRotationActive)
            {
                if (CursorSetter.CurrentTypeCursor != CursorSetter.CursorType.Zoom)
                {
                    CursorSetter.ChangeCursor(CursorSetter.CursorType.Zoom);
                }
                // Vertical mouse motion divided by 3 becomes the zoom step while the zoom button
                // is held.
                float t_currentDistance = Input.GetAxis("Mouse Y");

                Zoom(t_currentDistance / 3);
            }
            else
            {
                _isZoomActive = false;
                // When no click zoom is active, the wheel zooms toward the mouse rather than a
                // stored point, and the zoom cursor is shown for 0.25 s per wheel step.
                if (Utils.CameraControlRollZoom() && !_isAxeRotationActive && !_isPanActive && !_isZoomActive)
                {
                    _centerZoom = false;
                    float t_mouseScrollWheelValue = Input.GetAxis("Mouse ScrollWheel");
                    if (t_mouseScrollWheelValue != 0)
                    {
                        AbstractView.AbstractInstance.ChangeCursorForTimeThenReset(CursorSetter.CursorType.Zoom, 0.25f);
                        Zoom(t_mouseScrollWheelValue);
                    }
                }
            }
            #endregion Zoom
            #region Stop action from mouse position
            // On stopping a manipulation, the external viewer restores the active module's cursor
            // (ruler, move component, annotation) or the standard one.
            if (Utils.CameraControlStopManipulation())
            {
                if (My3DplayerManager.Instance.IsExternalViewerVersion)
                {
                    if (!AbstractView.AbstractInstance.IsInsideAnyWindow() && ControlerExternalViewer.Instance.IsAnyModuleActive())
                    {
                        if (ControlerExternalViewer.Instance.IsRulerModuleActive())
                        {
                            CursorSetter.ChangeCursor(CursorSetter.CursorType.Measurement);
                        }
                        else if (ControlerExternalViewer.Instance.IsMoveComponentModuleActive())
                        {
                            CursorSetter.ChangeCursor(CursorSetter.CursorType.MoveComponent);
                        }
                        else if (ControlerExternalViewer.Instance.IsAnnotationModuleActive())
                        {
                            CursorSetter.ChangeCursor(CursorSetter.CursorType.Annotation);
                        }
                        else
                        {
                            CursorSetter.ChangeCursor(CursorSetter.CursorType.Standard);
                        }
                    }
                    else
                    {
                        CursorSetter.ChangeCursor(CursorSetter.CursorType.Standard);
                    }
                }
                else if (CursorSetter.CurrentTypeCursor != CursorSetter.CursorType.Standard)
                {
                    CursorSetter.ChangeCursor(CursorSetter.CursorType.Standard);
                }
            }

            KeyCodeShortCuthandler();
            #endregion
        }
    }

    /// <summary>
    /// Builds the selection rectangle under the object named "Canvas" as its first child, so it
    /// draws behind the canvas's other children. Zero anchors place it in pixels from the
    /// bottom-left corner; a 20 × 20 cross sits at its centre, and a background child with anchors
    /// 0 to 1 fills it.
    /// </summary>
    private void CreateRectangleWithCross()
    {
        _rectangleAreaGO = new GameObject("DrawRectArea");
        _rectangleAreaGO.transform.parent = GameObject.Find("Canvas").transform;
        _rectangleAreaGO.transform.SetSiblingIndex(0);
        RectTransform rectTransfo = _rectangleAreaGO.AddComponent<RectTransform>();
        rectTransfo.localRotation = Quaternion.identity;
        rectTransfo.localPosition = Vector3.zero;
        rectTransfo.sizeDelta = Vector2.zero;
        rectTransfo.anchorMin = Vector2.zero;
        rectTransfo.anchorMax = Vector2.zero;
        Image rectTransfoImg = _rectangleAreaGO.AddComponent<Image>();
        rectTransfoImg.type = Image.Type.Sliced;
        rectTransfoImg.sprite = Resources.Load<Sprite>("Sprites/EmptySquare5");

        _crossAreaGO = new GameObject("Cross");

        _crossAreaGO.transform.parent = _rectangleAreaGO.transform;
        RectTransform crossTransfo = _crossAreaGO.AddComponent<RectTransform>();
        crossTransfo.sizeDelta = new Vector2(20, 20);
        Image crossImg = _crossAreaGO.AddComponent<Image>();
        crossImg.sprite = Resources.Load<Sprite>("Sprites/VerticalCross");

        _backgroundAreaGO = new GameObject("Background");

        _backgroundAreaGO.transform.parent = _rectangleAreaGO.transform;
        RectTransform backgroundTransfo = _backgroundAreaGO.AddComponent<RectTransform>();
        backgroundTransfo.localPosition = Vector2.zero;
        backgroundTransfo.sizeDelta = Vector2.zero;
        backgroundTransfo.anchorMin = Vector2.zero;
        backgroundTransfo.anchorMax = Vector2.one;
        Image backgroundImg = _backgroundAreaGO.AddComponent<Image>();
    }

    // Make shortcut exterior for the player.
    private void KeyCodeShortCuthandler()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            if (Input.GetKey(KeyCode.Z) && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
            {
                TranslateForward(300);
            }
            else if (Input.GetKey(KeyCode.Z))
            {
                TranslateForward(-300);
            }
            if (Input.GetKey(KeyCode.LeftArrow) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                TranslateSlideWays(-300);
            }
            else if (Input.GetKey(KeyCode.RightArrow) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                TranslateSlideWays(300);
            }
            if (Input.GetKey(KeyCode.UpArrow) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                TranslateUpandDown(300);
            }
            else if (Input.GetKey(KeyCode.DownArrow) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                TranslateUpandDown(-300);
            }
            if (Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
            {
                RotateAxisSlideWays(-10);
            }
            else if (Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
            {
                RotateAxisSlideWays(10);
            }
            if (Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
            {
                RotateAxisUpandDown(10);
            }
            else if (Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
            {
                RotateAxisUpandDown(-10);
            }

            ////Side View
            if (AbstractControler.IsEditorMode || AbstractControler.IsExternalViewerMode)
            {
                if (Input.GetKeyDown("1") || Input.GetKeyDown("2") || Input.GetKeyDown("3") || Input.GetKeyDown("4") || Input.GetKeyDown("5") || Input.GetKeyDown("6") || Input.GetKeyDown("7") || Input.GetKeyDown("8") || Input.GetKeyDown("9") || Input.GetKeyDown("0"))
                {
                    // SideView reads which digit is held through Input.GetKey, so the key pressed
                    // this frame picks the view.
                    SideView();
                }
            }

        }

    }

    /// <summary>
    /// Losing application focus resets the cursor so a manipulation cursor does not stay stuck.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            CursorSetter.ResetCursor();
        }
    }

    /// <summary>
    /// Projects the midpoint of the current and previous mouse positions, scaled by
    /// TranslationSpeed, onto the plane through point that faces the camera. Example at speed 1:
    /// mouse (400,300) and previous (380,300) cast from (390,300). When the ray is parallel to the
    /// plane, Plane.Raycast leaves enter at 0 and the camera-side ray origin is returned.
    /// </summary>
    private Vector3 GetWorldPosition(Vector3 point)
    {
        Vector3 middleScreenPixelMousePosition = (Input.mousePosition + _previousMousePositionForPan) / 2 * My3DplayerManager.Instance.TranslationSpeed;
        Ray lodmouse = m_mainCamera.ScreenPointToRay(middleScreenPixelMousePosition);

        float enter;
        Plane myplane = new Plane(m_mainCamera.transform.TransformDirection(Vector3.forward), point);
        myplane.Raycast(lodmouse, out enter);
        return lodmouse.GetPoint(enter);
    }

    /// <summary>
    /// Launch the reset of first Click after a defined time put in param
    /// </summary>
    /// <param name="time">time for the coroutine to launch the reset</param>
    /// <returns></returns>
    private IEnumerator LaunchResetFirstClickPos(float time)
    {
        yield return new WaitForSeconds(time);
        m_firstClickPos = Vector2.zero;
    }

    /// <summary>
    /// Manual control for rotating, setting the reference car
    /// </summary>
    private void ManualControl()
    {
        if (!m_IsClickCtrlFirst)
        {
            if (Utils.CameraControlRotationStart() && !_isPanActive && !_isZoomActive && !_isAxeRotationActive && !_isRotationActive)
            {
                if(AbstractControler.Mode == UserMode.ExternalViewer)
                {
                    CommonCallbacks.RotationActivated();
                }
                _isRotationActive = true;
            }
            else if (Utils.CameraControlRotationStop() && _isRotationActive)
            {
                _isRotationActive = false;
            }
            else if (_isRotationActive && !_isPanActive && !_isZoomActive && !_isAxeRotationActive && IsMouseMoving())
            {
                if (m_deltaAzimut != 0 || m_deltaElev != 0)
                {
                    if (m_IsClickOnComponent)
                    {
                        OnClickRotationTargetOnMousePointer();
                    }
                    else
                    {
                        SetOnCenterObjectRotationTargetGameObjectOnMousepointerOutside();
                    }
                }
            }
        }
        // One decay step toward zero at rate c_orbitSpeed, snapping below 0.001 and resetting the
        // cursor; any manual yaw stops the auto rotation.
        if (m_deltaAzimut != 0f)
        {
            m_IsManualRotating = true;
            CursorSetter.ChangeCursor(CursorSetter.CursorType.RotationAxis);
            m_deltaAzimut = Mathf.Lerp(m_deltaAzimut, 0f, c_orbitSpeed * Time.deltaTime);
            if (Mathf.Abs(m_deltaAzimut) < 0.001f)
            {
                m_deltaAzimut = 0f;
                CursorSetter.ResetCursor();
                m_IsManualRotating = false;
            }
            if (m_autoRotationSpeed != 0f)
            {
                m_autoRotationSpeed = 0f;
            }
        }

        if (m_deltaElev != 0f)
        {
            m_deltaElev = Mathf.Lerp(m_deltaElev, 0f, c_orbitSpeed * Time.deltaTime);
            if (Mathf.Abs(m_deltaElev) < 0.001f)
            {
                m_deltaElev = 0f;
            }
            if (m_autoRotationSpeed != 0f)
            {
                m_autoRotationSpeed = 0f;
            }
        }

        ZoomWheelMouse();

        // Auto rotation adds speed × frame time to the yaw; with speed 2 below, 10°/s at 60 fps
        // turns about 0.33° per frame.
        if (m_autoRotationSpeed != 0f)
        {
            m_deltaAzimut += m_autoRotationSpeed * Time.deltaTime;
        }
        float speed = 2f;
        // Manual yaw and pitch only turn the camera through the temporary pivot; without it, the
        // yaw is applied only during auto rotation, around world up.
        if (OnClickRotationTarget != null)
        {
            OnClickRotationTarget.transform.Rotate(new Vector3(-m_deltaElev, m_deltaAzimut) * speed, Space.Self);
        }
        else if (m_autoRotationSpeed != 0f)
        {
            m_camTgtTransfo.Rotate(Vector3.up, m_deltaAzimut * speed, Space.World);
        }
        // Yaw and pitch are cleared every frame after use, so the decay above is a single step and
        // never carries into the next frame.
        ResetRotationEveryFrame();

        if (m_deltaHztl != 0f || m_deltaVrtl != 0f || m_deltaFwd != 0f)
        {
            bool needMovement = false;
            Vector3 TranslateHztl = Vector3.zero;
            Vector3 TranslateVrtl = Vector3.zero;
            Vector3 TranslateFwd = Vector3.zero;

            // The part consumed this frame is old minus lerped value. At 60 fps the rate 100/60
            // clamps to 1 and the whole delta moves now; at 200 fps t is 0.5, so half moves now
            // and half next frame.
            if (m_deltaHztl != 0f)
            {
                float speedHztl = m_deltaHztl;
                m_deltaHztl = Mathf.Lerp(m_deltaHztl, 0f, c_translateSpeed * Time.deltaTime);
                speedHztl -= m_deltaHztl;
                TranslateHztl = m_camTgtTransfo.right * speedHztl;
                needMovement = true;
            }

            if (m_deltaVrtl != 0f)
            {
                float speedVrtl = m_deltaVrtl;
                m_deltaVrtl = Mathf.Lerp(m_deltaVrtl, 0f, c_translateSpeed * Time.deltaTime);
                speedVrtl -= m_deltaVrtl;
                TranslateVrtl = m_camTransfo.up * speedVrtl;
                needMovement = true;
            }
            if (m_deltaFwd != 0f)
            {
                float t_speedFwd = m_deltaFwd;
                m_deltaFwd = Mathf.Lerp(m_deltaFwd, 0f, c_translateSpeed * Time.deltaTime);
                t_speedFwd -= m_deltaFwd;
                TranslateFwd = m_camTransfo.forward * t_speedFwd;
                // Forward motion is flattened to the horizontal plane, so dollying never changes
                // the target's height.
                TranslateFwd.y = 0f;
                needMovement = true;
            }
            if (needMovement)
            {
                Vector3 wantedTransform = m_camTgtTransfo.position + TranslateHztl + TranslateVrtl + TranslateFwd;
                // In editor mode the full move is applied at once and all pan and turn deltas are
                // cleared; an attached camera also stores the new offset so LookAtTarget does not
                // pull it back.
                if (AbstractControler.IsEditorMode)
                {
                    if (m_attachedToObj)
                    {
                        m_off7 = wantedTransform - m_attachedObject.position;
                    }
                    m_camTgtTransfo.position = wantedTransform;
                    m_deltaHztl = 0f;
                    m_deltaVrtl = 0f;
                    m_deltaFwd = 0f;
                    m_deltaCtrlHztl = 0f;
                    m_deltaCtrlVrtl = 0f;

                }
                else
                {
                    m_camTgtTransfo.position = wantedTransform;
                }
            }
        }
        else if (m_deltaCtrlFwd != 0f)
        {
            // Roll turns the pivot about its local forward axis, only while Ctrl or Alt is held,
            // creating the pivot at the model centre if needed; otherwise the roll stays pending.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                    || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt))
            {
                if (OnClickRotationTarget == null)
                {
                    SetOnCenterObjectRotationTargetGameObjectOnMousepointerOutside();
                }
                OnClickRotationTarget.transform.Rotate(new Vector3(0, 0, 1), m_deltaCtrlFwd);
                m_deltaCtrlFwd = 0f;
            }

        }
        // Pivot yaw and pitch from the arrow keys are applied to the target directly and consumed
        // in the same frame.
        if (m_deltaCtrlHztl != 0f)
        {
            m_camTgtTransfo.Rotate(new Vector3(0, 1, 0), m_deltaCtrlHztl);
            m_deltaCtrlHztl = 0f;
        }
        if (m_deltaCtrlVrtl != 0f)
        {
            m_camTgtTransfo.Rotate(new Vector3(1, 0, 0), m_deltaCtrlVrtl);
            m_deltaCtrlVrtl = 0f;
        }

        if (!m_IsClickCtrlFirst)
        {
            // Whenever the rotation mouse button is up, motion is stopped and the temporary pivot
            // removed, so the pivot lives only while the button is held.
            if (!Input.GetMouseButton((int)ChoiceKeyMouse.RotationClicking))
            {
                StopMovingObject();
                ResetOnClickRotationTarget();
            }
        }
    }

    /// <summary>
    /// Launch zoom in on area position with an area defining by its width / 2 and height / 2
    /// </summary>
    /// <param name="areaMiddleToZoom">position of area to start tzoom</param>
    /// <param name="areaSize">Width / 2 , Height / 2</param>
    /// <param name="needClosesPoint">if we need to find the closest point available in the area</param>
    /// <param name="closetSpecificPointWanted">Point for the camera inspector to reach, if you doan't put it, it will be default (0,0,0) </param>
    private void ZoomAreaSelection(Vector3 areaMiddleToZoom, Vector2 areaSize, bool needClosesPoint = true, bool lerpWanted = true, Vector3 closetSpecificPointWanted = new Vector3())
    {
        Vector3 closestPoint = Vector3.zero;
        if (needClosesPoint)
        {
            closestPoint = Utils.ClosestHittedPixelInArea(m_mainCamera, areaMiddleToZoom, areaSize);
            // A zero closest point is treated as nothing hit in the area, and the zoom is dropped.
            if (closestPoint == Vector3.zero)
            {
                return;
            }
        }
        else
        {
            closestPoint = closetSpecificPointWanted;
        }

        bool horizontalDiff = (areaSize.x / Screen.width > areaSize.y / Screen.height);
        float distanceCameraToClosestPoint = Vector3.Distance(m_mainCamera.transform.position, closestPoint);
        float zoomFactor;
        if (horizontalDiff)
        {

            Vector3 leftArea = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x - areaSize.x, areaMiddleToZoom.y, distanceCameraToClosestPoint));
            Vector3 rightArea = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x + areaSize.x, areaMiddleToZoom.y, distanceCameraToClosestPoint));
            float distanCameratoReachForFitArea = Utils.GetDistancePositionFromTwoPoints(leftArea, rightArea, horizontalDiff);
            _zoomSelectionPointToReachCameraTarget = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x, areaMiddleToZoom.y, Vector3.Distance(m_mainCamera.transform.position, closestPoint)));
            _zoomSelectionPointToReachCamera = new Vector3(m_mainCamera.transform.localPosition.x, m_mainCamera.transform.localPosition.y, -distanCameratoReachForFitArea / 2);
            zoomFactor = areaSize.x / Screen.width;
        }
        else
        {
            Vector3 topArea = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x, areaMiddleToZoom.y + areaSize.y, distanceCameraToClosestPoint));
            Vector3 bottomArea = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x, areaMiddleToZoom.y - areaSize.y, distanceCameraToClosestPoint));
            float distanCameratoReachForFitArea = Utils.GetDistancePositionFromTwoPoints(topArea, bottomArea, horizontalDiff);
            _zoomSelectionPointToReachCameraTarget = m_mainCamera.ScreenToWorldPoint(new Vector3(areaMiddleToZoom.x, areaMiddleToZoom.y, Vector3.Distance(m_mainCamera.transform.position, closestPoint)));
            _zoomSelectionPointToReachCamera = new Vector3(m_mainCamera.transform.localPosition.x, m_mainCamera.transform.localPosition.y, -distanCameratoReachForFitArea / 2);
            zoomFactor = areaSize.y / Screen.height;
        }
        if (_coroutineZoomCameraToPositionOnTime != null)
        {

            if (_coroutineZoomSelectionCameraToPositionOnTime != null)
            {
                StopCoroutine(_coroutineZoomSelectionCameraToPositionOnTime);
            }
            _coroutineZoomCameraToPositionOnTime = null;
        }

        // Orthographic cameras also shrink their size by the area fraction; with lerpWanted false
        // the result is applied in one step, otherwise a coroutine animates it.
        if (m_mainCamera.orthographic)
        {
            if (lerpWanted)
            {
                _coroutineZoomSelectionCameraToPositionOnTime = StartCoroutine(ZoomSelectionOrthographicCameraToNewPositionOnTime(zoomFactor, closestPoint));
            }
            else
            {
                m_mainCamera.orthographicSize = m_mainCamera.orthographicSize * zoomFactor;
                m_camTgtTransfo.position = _zoomSelectionPointToReachCameraTarget;
                m_mainCamera.transform.localPosition = _zoomSelectionPointToReachCamera;
            }
        }
        else
        {
            if (lerpWanted)
            {
                _coroutineZoomSelectionCameraToPositionOnTime = StartCoroutine(ZoomSelectionPerspectiveCameraToNewPositionOnTime(closestPoint, closestPoint));
            }
            else
            {
                m_camTgtTransfo.position = _zoomSelectionPointToReachCameraTarget;
                m_mainCamera.transform.localPosition = _zoomSelectionPointToReachCamera;
            }
        }
        // Once the zoom is set up, the previously active tool is re-enabled.
        CommonCallbacks.ActivatePreviousActiveTool();
    }

    /// <summary>
    /// Launch Object selection on area position with an area defining by its width / 2 and height / 2
    /// </summary>
    /// <param name="areaMiddleToSelect">position of area to start the selection</param>
    /// <param name="areaSize">Width / 2 , Height / 2</param>
    /// <param name="selectAll">If you want to selectAll or if the object selection need to is in the area</param>
    private void AreaSelectionObjects(Vector3 areaMiddleToSelect, Vector2 areaSize, bool selectAll)
    {

        RaycastHit hit;
        List<GameObject> selectionGameObjectList = AbstractControler.AbstractInstance.GetSelectionGameObjectList(false);
        List<GameObject> gameObjectList = new List<GameObject>();
        for (int index = (int)(areaMiddleToSelect.x - areaSize.x / 2) ; index < (int)(areaMiddleToSelect.x + areaSize.x / 2); index += 4)
        {
            for (int index2 = (int)(areaMiddleToSelect.y - areaSize.y / 2); index2 < (int)(areaMiddleToSelect.y + areaSize.y / 2); index2 += 4)
            {
                if (Physics.Raycast(m_mainCamera.ScreenPointToRay(new Vector2(index, index2)), out hit))
                {
                    if (!gameObjectList.Contains(hit.collider.gameObject))
                    {
                        gameObjectList.Add(hit.collider.gameObject);
                    }
                }
            }
        }
        if (!selectAll)
        {

            List<GameObject> finalObjectList = new List<GameObject>();
            // The dictionary maps each object to its screen bounds; x and y are checked against
            // the horizontal edges and z and w against the vertical edges of middle ± areaSize.
            _gameObjectsDictionaryWithModelLimit = m_currentLimitsMdl.GetAllGameObjectsAndLimitsOnScreen();
            for (int i = 0; i < gameObjectList.Count; i++)
            {
                if (_gameObjectsDictionaryWithModelLimit.ContainsKey(gameObjectList[i]))
                {
                    Vector4 value = _gameObjectsDictionaryWithModelLimit[gameObjectList[i]];
                    if (value.x >= areaMiddleToSelect.x - areaSize.x
                        && value.y <= areaMiddleToSelect.x + areaSize.x
                        && value.z >= areaMiddleToSelect.y - areaSize.y
                        && value.w <= areaMiddleToSelect.y + areaSize.y)
                    {
                        finalObjectList.Add(gameObjectList[i]);
                    }
                }
            }
            gameObjectList = finalObjectList;
        }
        // Shift alone adds hits to the selection, Ctrl alone toggles each hit in or out, and any
        // other combination replaces the selection with the hits.
        if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
        {
            for (int i = 0; i < gameObjectList.Count; i++)
            {
                if (!selectionGameObjectList.Contains(gameObjectList[i]))
                {
                    selectionGameObjectList.Add(gameObjectList[i]);
                }
            }
        }
        else if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            for (int i = 0; i < gameObjectList.Count; i++)
            {
                if (!selectionGameObjectList.Contains(gameObjectList[i]))
                {
                    selectionGameObjectList.Add(gameObjectList[i]);
                }
                else
                {
                    selectionGameObjectList.Remove(gameObjectList[i]);
                }
            }
        }
        else
        {
            selectionGameObjectList = gameObjectList;
        }
        AbstractControler.AbstractInstance.AddObjectsSelection(selectionGameObjectList);
    }

    private Vector3[] CreatePlaneOnFarClipPlaneAndGetSelectionRaycastHittedPoints(Vector3 leftTopPoint, Vector3 rightBottomPoint, bool isHorizontal)
    {
        Vector3 leftTop = m_mainCamera.ScreenToWorldPoint(leftTopPoint);
        return new Vector3[2];
    }

    #endregion ManualControl

    #region ZoomControl for mouseWheel and ScreenView
    /// <summary>
    /// Give the good point for your zoom look at. on the previous version, it take the middle of screen.
    /// So you couldn't choose from where you want zoom
    /// </summary>
    /// <returns></returns>
    private Vector3 CheckPointToReachByZooming()
    {
        Vector3 preCheckPointToReach;
        if (My3DplayerManager.Instance.IsZoomOnCenter || _centerZoom)
        {
            preCheckPointToReach = m_mainCamera.ScreenToWorldPoint((My3DplayerManager.Instance.IsZoomOnCenter) ? new Vector3(Screen.width / 2, Screen.height / 2, 10) : _centerZoomPosition);
        }
        else
        {
            bool isPespective = m_mainCamera.orthographic;
            if (isPespective)
            {
                SwitchOrthoPerpesctive(false, 0.1f);
            }
            Vector3 wantedMiddleZoomForPricision = Input.mousePosition;
            wantedMiddleZoomForPricision.z = m_mainCamera.nearClipPlane;
            preCheckPointToReach = m_mainCamera.ScreenToWorldPoint(wantedMiddleZoomForPricision);
            if (isPespective)
            {
                SwitchOrthoPerpesctive(false, 0.1f);
            }
        }
        return Vector3.Normalize(preCheckPointToReach - m_mainCamera.transform.position);
    }
    /// <summary>
    /// Give the good speed for the camera zoom in function of the distance with max distance which actually equals the max zoom point
    /// </summary>
    /// <param name="dist"></param>
    /// <param name="isZoomOut"></param>
    /// <returns></returns>
    private float GetSpeedInFunctionOfTheDistanceBetweenCamAndPointToReach(float dist, bool isZoomOut = false)
    {
        float t_wantedDist = (dist * c_translateSpeed) / m_currentLimitsMdl.GetMaxZoom();
        if (t_wantedDist > c_translateSpeed)
        {
            t_wantedDist = c_translateSpeed;
        }
        if (isZoomOut && t_wantedDist < 1)
        {
            t_wantedDist = 1.1f;
        }
        float t_wantedSpeed = t_wantedDist > 1 ? My3DplayerManager.Instance.ZoomSpeed * t_wantedDist / c_translateSpeed : 0;
        if (t_wantedSpeed == 0)
        {
            Debug.LogWarning("You probably stuck in the zoom so check the condition above to avoid to be stuck");
        }
        return t_wantedSpeed;
    }

    /// <summary>
    /// calcul the distance between the camera and the point wanted with ray casting or if you had not touch an object calcul generale distance with max distance which the maxZoom point.
    /// </summary>
    /// <returns></returns>
    private float CalculDistanceFromCameraToModelByRayCasting()
    {
        float t_finaldist = 0;
        if (m_mainCamera.orthographicSize > 0)
        {
            if (Physics.Raycast(m_mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, m_mainCamera.farClipPlane))
            {

                t_finaldist = Vector3.Distance(hit.point, m_camTransfo.position);
            }
            else if (m_currentLimitsMdl.GetMaxDistanceFromMainCameraToFaces(CheckPointToReachByZooming(), GetMainCamera()) < 0)
            {
                t_finaldist = m_currentLimitsMdl.GetMaxZoom();
            }
            else
            {
                t_finaldist = m_currentLimitsMdl.GetMaxDistanceFromMainCameraToFaces(CheckPointToReachByZooming(), GetMainCamera());
            }
        }

        return t_finaldist;
    }

    /// <summary>
    /// Stops the chosen zoom tweens so a new zoom step starts from the current position instead of
    /// competing with an older one.
    /// </summary>
    private void KillTweeningZoom(bool zoomIn = true, bool zoomOut = true, bool zoomCenter = true)
    {
        if (zoomIn && _zoomInCam != null)
        {
            _zoomInCam.Kill(false);
        }
        if (zoomOut && _zoomOutCam != null)
        {
            _zoomOutCam.Kill(false);
        }
        if (zoomCenter && _zoomOnCenter != null)
        {
            _zoomOnCenter.Kill(false);
        }
    }

    /// <summary>
    /// With true, reports whether the camera is within max zoom of the nearest box vertex; with
    /// false it returns false without measuring.
    /// </summary>
    private bool IsWantedMaxZoomOut(bool value)
    {
        if (value)
        {
            return m_currentLimitsMdl.GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GetMainCamera()) < m_currentLimitsMdl.GetMaxZoom();
        }
        return value;
    }
    /// <summary>
    /// Manage the Zoom in  function of choice of mouse wheel zoom
    /// </summary>
    private void ZoomWheelMouse()
    {
        if (AbstractView.AbstractInstance.IsInsideAnyWindow())
        {
            m_zoomIsProcessing = false;
            return;
        }
        //zoom center
        if ((My3DplayerManager.Instance.IsZoomOnCenter || (_centerZoom && m_deltaZoom != 0f)))
        {
            m_zoomIsProcessing = true;
            Vector3 preCheckPointToReach = m_mainCamera.ScreenToWorldPoint((My3DplayerManager.Instance.IsZoomOnCenter) ? new Vector3(Screen.width / 2, Screen.height / 2, 10) : _centerZoomPosition);
            Vector3 zoomTarget = m_camTgtTransfo.transform.position + Vector3.Normalize(preCheckPointToReach - m_mainCamera.transform.position) * My3DplayerManager.Instance.ZoomSpeed * m_deltaZoom * m_currentSpdMdl.GetZoomSpeed();
            _zoomOnCenter = m_camTgtTransfo.transform.DOMove(zoomTarget, 0.1f).OnComplete(() =>
            {
                m_zoomIsProcessing = false;
            });
            return;

        }
        //in zoom
        if (IsMouseZoomIn() && m_currentLimitsMdl.IsCurrentModelInsideCamera(GetMainCameraComponentCamera()))
        {
            Debug.LogWarning("On passe par la ok ");
            m_zoomIsProcessing = true;
            KillTweeningZoom(false, true, true);
            _factorZoom = GetSpeedInFunctionOfTheDistanceBetweenCamAndPointToReach(CalculDistanceFromCameraToModelByRayCasting());
            Vector3 zoomTarget = m_camTgtTransfo.transform.position + CheckPointToReachByZooming() * Mathf.Abs(Input.GetAxis("Mouse ScrollWheel") * m_currentSpdMdl.GetZoomSpeed()) * _factorZoom;
            _zoomInCam = m_camTgtTransfo.transform.DOMove(zoomTarget, 0.1f).OnComplete(() =>
            {
                m_zoomIsProcessing = false;
            });
            return;
        }
        //out zoom
        else if (IsMouseZoomOut() && !IsWantedMaxZoomOut(false))
        {
            m_zoomIsProcessing = true;
            KillTweeningZoom(true, false, true);
            _factorZoom = GetSpeedInFunctionOfTheDistanceBetweenCamAndPointToReach(CalculDistanceFromCameraToModelByRayCasting(), isZoomOut: true);
            Vector3 zoomTarget = m_camTgtTransfo.transform.position + CheckPointToReachByZooming() * -1 * Mathf.Abs(Input.GetAxis("Mouse ScrollWheel") * m_currentSpdMdl.GetZoomSpeed() * _factorZoom);
            _zoomOutCam = m_camTgtTransfo.transform.DOMove(zoomTarget, 0.1f).OnComplete(() =>
            {
                m_zoomIsProcessing = false;
            });

        }
    }

    /// <summary>
    /// Zoom  on focus object with zoom focus on.
    /// </summary>
    public void ZoomFocus()
    {
        List<Object3DElement> t_focusList = ControlerExternalViewer.Instance.GetSelectionList();
        if (t_focusList.Count == 0)
        {
            return;
        }
        Bounds t_boundTotal = new Bounds();
        for (int i = 0; i < t_focusList.Count; i++)
        {
            t_boundTotal.Encapsulate(t_focusList[i].GetGameObject().GetComponent<Renderer>().bounds);
        }
        Instance.CenterViewOnSelection(t_boundTotal);
    }
    #endregion ZoomControl

    #region Utils methodes
    /// <summary>
    /// Calcul actual camera sizes (width and heigh)
    /// </summary>
    private void CalcCamSizes()
    {
        float tgtDist = Vector3.Distance(m_camTransfo.position, m_camTgtTransfo.position);
        Vector3 topLeft = m_mainCamera.ScreenToWorldPoint(new Vector3(0f, 0f, tgtDist));
        Vector3 botLeft = m_mainCamera.ScreenToWorldPoint(new Vector3(0f, m_mainCamera.pixelHeight, tgtDist));
        Vector3 topRight = m_mainCamera.ScreenToWorldPoint(new Vector3(m_mainCamera.pixelWidth, 0f, tgtDist));
        m_camW = Vector3.Distance(topLeft, topRight);
        m_camH = Vector3.Distance(topLeft, botLeft);
    }
    /// <summary>
    /// How much time animtion will be
    /// </summary>
    private void CalcAnimParams()
    {
        float d = Utils.AproxArcLength(Vector3.Angle(m_viewDir, m_newViewDir) * Mathf.Deg2Rad, m_viewDir.magnitude, m_newViewDir.magnitude);
        m_maxAnimTime = d / m_currentSpdMdl.m_autoDisplacement;
        m_maxAnimTime = Mathf.Max(1f, m_maxAnimTime);
        m_maxAnimTime = Mathf.Clamp(m_maxAnimTime, 0f, MAX_DISPLACEMENT_TIME);
    }
    /// <summary>
    /// Lock to have some rendering with unity tweener
    /// </summary>
    /// <param name="isLock"></param>
    public void SetLockCamTweenerAll(bool isLock)
    {
        m_lockCameraTweener = isLock;
        if (!m_lockCameraTweener)
        {
            if (m_camPosTweener != null && !m_camPosTweener.IsPlaying())
            {
                m_camPosTweener.Play();
            }
            if (m_tgtPosTweener != null && !m_tgtPosTweener.IsPlaying())
            {
                m_tgtPosTweener.Play();
            }
        }
    }
    /// <summary>
    /// Set UI lock for UI
    /// </summary>
    /// <param name="b"></param>
    public void SetUILock(bool b)
    {
        SetOrbitAndInputPos(b);
        m_onUILock = b;
    }
    /// <summary>
    /// Using Slider lock when update to controle camera
    /// </summary>
    /// <param name="b"></param>
    public void SetUsingSliderUILock(bool b)
    {
        SetOrbitAndInputPos(b);
        m_usingSliderLock = b;
    }
    /// <summary>
    /// Set the orbit input position
    /// </summary>
    /// <param name="uiLock"></param>
    public void SetOrbitAndInputPos(bool uiLock)
    {
        if (m_onUILock && m_usingSliderLock && !uiLock)
        {
            m_orbitInputPos = Input.mousePosition;
            m_orbitInputPos.y = Screen.height - m_orbitInputPos.y;
            m_translateInputPos = Input.mousePosition;
        }
    }
    /// <summary>
    /// Lock Inputs to lock the mouse action
    /// </summary>
    private void LockInputs()
    {
        m_inputsLocked = true;
    }
    /// <summary>
    /// Unlock the inputs for using the mouse
    /// </summary>
    private void UnlockInputs()
    {
        switch (m_currentCamMdl.TransitionTypeValue)
        {
            case ModelSceneCamera.TransitionType.direct:
                {
                    Vector3 t_camPos = m_camTransfo.position;
                    // Looking at target + (target - camera) points the pivot's forward along the
                    // camera-to-target line; since that turns the child camera too, its world
                    // position is put back right after.
                    m_camTgtTransfo.LookAt(m_camTgtTransfo.position + m_camTgtTransfo.position - m_camTransfo.position);
                    m_camTransfo.position = t_camPos;
                    m_camTransfo.localRotation = Quaternion.identity;
                    m_deltaElev = m_deltaAzimut = 0f;
                    CalcCamSizes();
                    Utils.CalcAnglesFromViewDir(m_camTransfo.position - m_camTgtTransfo.position, out m_worldAzimut, out m_worldElevation, out m_worldZoom);
                    m_worldAzimut = m_camTgtTransfo.rotation.eulerAngles.y;
                    m_worldElevation = m_camTgtTransfo.rotation.eulerAngles.x;
                }
                break;
            case ModelSceneCamera.TransitionType.polaire:
                {
                    CalcCamSizes();
                }
                break;
        }
        m_inputsLocked = false;
        // The first completed animation marks the camera's initial placement as done, once per
        // application run.
        if (!UtilsVariables.IsCamFirstAnimInitDone)
        {
            UtilsVariables.IsCamFirstAnimInitDone = true;
            Debug.Log("Init Camera is done");
        }
    }

    #region UTILITY METHODS

    /// <summary>
    /// Freezes rendering by making the camera clear nothing and cull every layer, so the last image
    /// stays on screen while the view freezes for texture. An active ruler module in ExternalViewer
    /// prevents freezing.
    /// </summary>
    public void FreezeCamRender()
    {


        if (AbstractControler.Mode == UserMode.ExternalViewer)
        {
            if(ControlerExternalViewer.Instance.IsRulerModuleActive())
            {
                return;
            }
        }
        if (!_isCamFreeze)
        {
            _isCamFreeze = true;
            AbstractView.AbstractInstance.FreezeForTexture();
            Camera.main.clearFlags = CameraClearFlags.Nothing;
            Camera.main.cullingMask = 0;
        }
    }

    /// <summary>
    /// Restores the clear flags and culling mask captured in Awake, and in the external viewer
    /// shows the scene objects again once a model is loaded.
    /// </summary>
    public void UnFreezeCamRender()
    {
        if (_isCamFreeze)
        {
            _isCamFreeze = false;
            AbstractView.AbstractInstance.UnfreezeForNormal();
            Camera.main.clearFlags = _clearFlagsCamera;
            Camera.main.cullingMask = _cullingMaskCamera;
            if (AbstractControler.IsExternalViewerMode && ControlerExternalViewer.Instance.IsModelLoaded)
            {
                AbstractControler.AbstractInstance.ShowSceneObjects();
            }
        }
    }

    public void UnFreezeCamRenderAfterOneFrame()
    {
        StartCoroutine(UnfreezeAfterFrameCoroutine());
    }
    public void UnFreezeCamRenderForFrames(int numberOfFrames)
    {
        StartCoroutine(UnfreezeForFramesCoroutine(numberOfFrames));
    }
    /// <summary>
    /// Waits for the next fixed update and then the end of the frame before unfreezing.
    /// </summary>
    private IEnumerator UnfreezeAfterFrameCoroutine()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        UnFreezeCamRender();
    }
    /// <summary>
    /// Unfreezes at once and freezes again after the next fixed update and end of frame, so about
    /// one frame is rendered.
    /// </summary>
    private IEnumerator UnfreezeForFramesCoroutine(int numberOfFrames)
    {
        UnFreezeCamRender();
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        FreezeCamRender();
    }
    private IEnumerator FreezeAfterFrameCoroutine()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        FreezeCamRender();
    }

    public void FreezeCamRenderAfterOneFrame()
    {
        StartCoroutine(FreezeAfterFrameCoroutine());
    }

    /// <summary>
    /// While no sequence is being recorded, in Preview and ExternalViewer it unfreezes when
    /// anything is in use and freezes when everything is idle, each one frame later. Other modes
    /// are left unchanged.
    /// </summary>
    private void CheckWhenToFreezeCam()
    {
        if (!My3DplayerManager.Instance.RecordCurrentSequence)
        {
            switch (AbstractControler.Mode)
            {
                case UserMode.Preview:
                    {
                        if (_isCamFreeze)
                        {
                            if (My3DplayerManager.Instance.RecordCurrentSequence || IsPressMouse() || IsCamMove() || !IsAnimFinish() || IsInUI() || IsKeyPress())
                            {
                                UnFreezeCamRenderAfterOneFrame();

                            }
                        }
                        else if (!_isCamFreeze && !IsPressMouse() && !IsCamMove() && IsAnimFinish() && !IsInUI() && !IsKeyPress())
                        {
                            FreezeCamRenderAfterOneFrame();
                        }
                    }
                    break;
                case UserMode.ExternalViewer:
                    {

                        if (_isCamFreeze)
                        {
                            if (IsPressMouse() || IsCamMove() || IsHighlight() || IsInUI() || IsKeyPress() || AreLineModulesUse() || IsZoomProcessing())
                            {
                                UnFreezeCamRenderAfterOneFrame();
                            }
                        }
                        else if (!_isCamFreeze && !IsPressMouse() && !IsCamMove() && !IsHighlight() && !IsInUI() && !IsKeyPress() && !AreLineModulesUse() && !IsZoomProcessing())
                        {
                            FreezeCamRenderAfterOneFrame();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Reports whether the viewer is in use: recording counts as use, modes other than Preview and
    /// ExternalViewer never do, and checkOnlyModelMove narrows the test to camera movement, keys,
    /// zooming and drags with the middle button or with the left button while panning.
    /// </summary>
    private bool Is3DModelUse(bool checkOnlyModelMove = false)
    {
        if (!My3DplayerManager.Instance.RecordCurrentSequence)
        {
            switch (AbstractControler.Mode)
            {
                case UserMode.Preview:
                    {
                        if (checkOnlyModelMove)
                        {
                            return IsCamMove() || IsKeyPress();
                        }
                        return IsPressMouse() || IsCamMove() || !IsAnimFinish() || IsInUI() || IsKeyPress();
                    }
                case UserMode.ExternalViewer:
                    {
                        if (checkOnlyModelMove)
                        {
                            if (IsCamMove() || IsKeyPress() || IsZoomProcessing() || (Input.GetMouseButton(2) && Input.mousePosition.magnitude > 0) || (Input.GetMouseButton(0) && _isPanActive && Input.mousePosition.magnitude > 0))
                            {
                                return true;
                            }
                            return false;
                        }
                        return IsPressMouse() || IsCamMove() || IsHighlight() || IsInUI() || IsKeyPress() || AreLineModulesUse() || IsZoomProcessing();
                    }
                default:
                    return false;
            }

        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// Handle actions once camera is static and not beeing used or when model is alive
    /// </summary>
    private void PerformActionOnceModelMoveOrNot()
    {
        if (Is3DModelUse(true))
        {
            if (_actionCallBackModelNotMove)
            {
                _actionCallBackModelNotMove = false;
            }
        }
        else
        {
            if (!_actionCallBackModelNotMove)
            {
                CommonCallbacks.ActionInstantWhenModel3DNotUse(m_tgtPosTweener, new Callback(() => _actionCallBackModelNotMove = true));
            }
        }
    }

    /// <summary>
    /// Handle actions once camera is used or not
    /// </summary>
    private void PerformActionOnceModelUseOrNot()
    {
        if (Is3DModelUse())
        {
            if (_actionCallBackModelNotUse)
            {
                _actionCallBackModelNotUse = false;
            }
        }
        else
        {
            if (!_actionCallBackModelNotUse)
            {
                _actionCallBackModelNotUse = true;
            }
        }
    }

    // Is Mouse Genrale Control
    private bool IsZoomProcessing()
    {
        return m_zoomIsProcessing;
    }

    /// <summary>
    /// An animation in progress counts as camera movement.
    /// </summary>
    private bool IsCamMove()
    {
        return m_inputsLocked;
    }

    /// <summary>
    /// Preview and external viewer ask the preview model whether the scene is paused; other modes
    /// ask the editor model.
    /// </summary>
    private bool IsAnimFinish()
    {
        if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
        {
            return ModelPreview.Instance.IsPausedScene();
        }
        else
        {
            return ModelEditor.Instance.IsPausedScene();
        }
    }

    private bool IsHighlight()
    {
        if (AbstractControler.AbstractInstance.GetSelectionList()?.Count > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True only while both the UI lock and the slider lock are set.
    /// </summary>
    private bool IsInUI()
    {
        return m_onUILock && m_usingSliderLock;
    }

    private bool IsKeyPress()
    {
        foreach (KeyCode keyCode in _shortCut)
        {
            if (Input.GetKey(keyCode))
            {
                return true;
            }
        }
        return false;
    }

    private bool AreLineModulesUse()
    {
        return ControlerExternalViewer.Instance.IsRulerModuleActive() || ControlerExternalViewer.Instance.IsAnnotationModuleActive() || ControlerExternalViewer.Instance.IsFaceMeasurementActive;

    }
    #endregion

    #region Skybox
    /// <summary>
    /// Setting rotation to the skybox
    /// </summary>
    /// <param name="material"></param>
    public void InitSkyboxMaterial(Material material)
    {
        _skyboxMaterial = material;
        UpdateSkyboxWithRotation(Quaternion.identity);
    }

    /// <summary>
    /// Pushes a rotation into the skybox shader as Euler angles and as the three rows of its
    /// rotation matrix; the material must expose the "_Euler" and "_Rotation1".."_Rotation3"
    /// properties.
    /// </summary>
    private void UpdateSkyboxWithRotation(Quaternion rotation)
    {
        if (_skyboxMaterial != null)
        {
            _skyboxMaterial.SetVector("_Euler", rotation.eulerAngles);
            Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            _skyboxMaterial.SetVector("_Rotation1", rotationMatrix.GetRow(0));
            _skyboxMaterial.SetVector("_Rotation2", rotationMatrix.GetRow(1));
            _skyboxMaterial.SetVector("_Rotation3", rotationMatrix.GetRow(2));
        }
    }

    /// <summary>
    /// With a fixed skybox the skybox turns with the pivot, otherwise it is reset to identity.
    /// </summary>
    public void UpdateSkyboxWithCurrentRotation()
    {
        if (m_currentCamMdl != null && m_currentCamMdl.Background.m_fixedSkybox.HasValue && (bool)m_currentCamMdl.Background.m_fixedSkybox)
        {
            UpdateSkyboxWithRotation(m_camTgtTransfo.rotation);
        }
        else
        {
            UpdateSkyboxWithRotation(Quaternion.identity);
        }
    }
    #endregion

    #region Inputs
    /// <summary>
    /// Any of the configured rotation, pan or zoom buttons held, or any scroll this frame, counts
    /// as a mouse press.
    /// </summary>
    private bool IsPressMouse()
    {
        if (Input.GetMouseButton((int)ChoiceKeyMouse.RotationClicking) || Input.GetMouseButton((int)ChoiceKeyMouse.TranslationClicking) || Input.GetMouseButton((int)ChoiceKeyMouse.ZoomClicking) || (Input.mouseScrollDelta.magnitude > 0f))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reports movement when the mouse differs from _lastMousePosition, which each call updates two
    /// end-of-frame waits later; it reports still once that delayed copy has caught up with a
    /// stationary mouse.
    /// </summary>
    private bool IsMouseMoving()
    {
        if (_lastMousePosition != Input.mousePosition)
        {
            _coroutineLastMousePosAttribution = LastMousePosAttribution(Input.mousePosition);
            StartCoroutine(_coroutineLastMousePosAttribution);
            return true;
        }
        else
        {
            StopCoroutine(_coroutineLastMousePosAttribution);
            _coroutineLastMousePosAttribution = LastMousePosAttribution(Vector3.zero);
            return false;
        }
    }


    /// <summary>
    /// Uses the raw mouse axes, so it reports movement only in frames where the mouse actually
    /// moved.
    /// </summary>
    private bool IsMouseCurrentlyMoving()
    {
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Two end-of-frame waits before storing, so the comparison in IsMouseMoving trails the real
    /// position by about two frames.
    /// </summary>
    private IEnumerator LastMousePosAttribution(Vector3 lastPosMouse)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        _lastMousePosition = lastPosMouse;
    }

    private IEnumerator _coroutineLastMousePosAttribution = null;
    private Coroutine _coroutineZoomCameraToPositionOnTime;

    /// <summary>
    /// Check if the Zoom is in or out regarding to the use preferences
    /// </summary>
    /// <param name="zeroInclude"></param>
    /// <returns></returns>
    private bool IsMouseZoomIn(bool zeroInclude = false)
    {
        if (My3DplayerManager.Instance.CameraControlType == My3DplayerManager.CameraControlTypes.SOLIDWORKS)
        {
            if (!zeroInclude)
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") < 0f) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") > 0f);
            }
            else
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") <= 0) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") >= 0);
            }
        }
        else
        {
            if (!zeroInclude)
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") > 0f) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") < 0f);
            }
            else
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") >= 0) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") <= 0);
            }
        }
    }

    /// <summary>
    /// Check if the Zoom is out or in regarding to the use preferences
    /// </summary>
    /// <param name="zeroInclude"></param>
    /// <returns></returns>
    private bool IsMouseZoomOut(bool zeroInclude = false)
    {
        if (My3DplayerManager.Instance.CameraControlType == My3DplayerManager.CameraControlTypes.SOLIDWORKS)
        {
            if (!zeroInclude)
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") > 0f) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") < 0f);
            }
            else
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") >= 0) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") <= 0);
            }
        }
        else
        {
            if (!zeroInclude)
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") < 0f) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") > 0f);
            }
            else
            {
                return (!My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") <= 0) || (My3DplayerManager.Instance.IsReverseZoom && Input.GetAxis("Mouse ScrollWheel") >= 0);
            }
        }
    }

    /// <summary>
    /// When the cam movement is finish calls this action
    /// </summary>
    private void CameraMouvementComplete()
    {
        Messenger.Broadcast("_ON_CAMERA_END_MOUVEMENT_");
    }

    /// <summary>
    /// Stops all pan, rotation and pivot-turn motion and clears the Ctrl-first flag; the roll delta
    /// and the zoom input are left unchanged.
    /// </summary>
    private void StopMovingObject()
    {
        m_IsClickCtrlFirst = false;
        m_IsManualRotating = false;
        ResetRotationEveryFrame();
        m_deltaHztl = 0f;
        m_deltaVrtl = 0f;
        m_deltaFwd = 0f;
        m_deltaCtrlHztl = 0f;
        m_deltaCtrlVrtl = 0f;
    }

    private void ResetRotationEveryFrame()
    {
        m_deltaAzimut = 0f;
        m_deltaElev = 0f;
    }
    /// <summary>
    /// Linear map through two points, (5, 0.01) and (maxZoom / 4, e), where e is the smoothed speed
    /// for the distance to the nearest hit near the mouse. With normalisation, a value above 1
    /// keeps only its fractional part (2.3 becomes 0.3), and a non-positive result becomes 25.
    /// </summary>
    private float InterpolationFactorZoom(float distance, bool wantedNormalize = true)
    {
        float b = 0;
        float d = 0.0100f; // empirical value

        //grad for speed dependant zoom
        float eForSpeedZoom = InterpolationSmoothingZoomSpeed(Vector3.Distance(Utils.ClosestHittedPixelInArea(m_mainCamera, Input.mousePosition, Vector2.one * 10), m_mainCamera.transform.position));
        float fForSpeedZoom = 5; // N for the factor that you want how much sensitivity you want in your speed of camera
        float aForSpeedZoom = m_currentLimitsMdl.GetMaxZoom() / 4; // f for the initialisation limite of the camera distance between great zoom
        b = ((fForSpeedZoom * eForSpeedZoom) - (d * aForSpeedZoom)) / (fForSpeedZoom - aForSpeedZoom);
        float c = ((d - b) / fForSpeedZoom);
        float value = c * distance + b;
        if (value > 1f & wantedNormalize) {
            value = 1f - (Mathf.Ceil(value) - value); //switch with fractionnal part of float
        }
        return value > 0f ? value : 25f;
    }

    /// <summary>
    /// Linear map of distance to speed that gives speedNearClipWanted at the near plane and
    /// speedFarClipWanted at the far plane. Example: near 0.3, far 1000 and the defaults give about
    /// 0.57 at distance 500.
    /// </summary>
    private float InterpolationSmoothingZoomSpeed(float distanceBewteenModelAndCamera, float speedFarClipWanted = 1f, float speedNearClipWanted = 0.15f)
    {
        return (((speedFarClipWanted - speedNearClipWanted) / (GetMainCameraComponentCamera().farClipPlane - GetMainCameraComponentCamera().nearClipPlane)) * distanceBewteenModelAndCamera) + speedFarClipWanted - ((speedFarClipWanted - speedNearClipWanted) * (GetMainCameraComponentCamera().farClipPlane) / (GetMainCameraComponentCamera().farClipPlane - GetMainCameraComponentCamera().nearClipPlane));
    }

    /// <summary>
    /// Fits the clip planes around the model each frame: near and far come from the closest and
    /// farthest model points (object or box vertex), widened by a margin from
    /// Utils.AddAnyPercentToAValueBaseOnOtherValue over the depth span. The near plane never goes
    /// below 5, and the flat background sits at 99% of the far plane.
    /// </summary>
    private void ContiniousCalculFrustrumCamera()
    {
        if (IsCamFreeze)
        {
            return;
        }

        float avoidmetogetLostInsideTheModel = 0;
        float annotationSize = 0;
        if (AbstractControler.IsExternalViewerMode)
        {
            // In the external viewer the margin term grows with the cross-section gizmo's height
            // relative to the box diagonal, times 100.
            avoidmetogetLostInsideTheModel = (ViewExternalViewer.Instance.GetGizmoCrossSectionSizeHeight() / (m_currentLimitsMdl.GetSizeDiagonalBoundaryBox())) * c_translateSpeed;
            // Annotation Sizes
            if (CommonCallbacks.ActionReturnAnnotationSizeList(false).Count > 0)
            {
                if (_annotationSizeMax < CommonCallbacks.ActionReturnAnnotationSizeList(false).Max())
                {
                    _annotationSizeMax = CommonCallbacks.ActionReturnAnnotationSizeList(false).Max();
                }
                // Annotation size is taken as a percentage of each box dimension and the largest
                // is used; e.g. a size of 2 on a 40-unit width gives 5.
                float sizeXAnnotation = (_annotationSizeMax / (m_currentLimitsMdl.GetWidthBoundaryBox())) * c_translateSpeed;
                float sizeYAnnotation = (_annotationSizeMax / (m_currentLimitsMdl.GetLenghtBoundaryBox())) * c_translateSpeed;
                float sizeZAnnotation = (_annotationSizeMax / (m_currentLimitsMdl.GetDepthBoundaryBox())) * c_translateSpeed;
                annotationSize = Mathf.Max(new float[] { sizeXAnnotation, sizeYAnnotation, sizeZAnnotation });
            }
        }

        var MaxVerticalDistancefromBoundaryboxToCamera = (m_currentLimitsMdl.GetFartherDistanceFromCameraToObjectFromModel(GetMainCamera()) > m_currentLimitsMdl.GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GetMainCamera())) ? m_currentLimitsMdl.GetFartherDistanceFromCameraToObjectFromModel(GetMainCamera()) : m_currentLimitsMdl.GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GetMainCamera());
        var MinVerticalDistancefromBoundaryboxToCamera = (m_currentLimitsMdl.GetClosestDistanceFromCameraToObjectFromModel(GetMainCamera()) < m_currentLimitsMdl.GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GetMainCamera(), true)) ? m_currentLimitsMdl.GetClosestDistanceFromCameraToObjectFromModel(GetMainCamera()) : m_currentLimitsMdl.GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GetMainCamera(), true);
        float clipMargin = Utils.AddAnyPercentToAValueBaseOnOtherValue(5 + avoidmetogetLostInsideTheModel + annotationSize, Mathf.Abs(MaxVerticalDistancefromBoundaryboxToCamera) - MinVerticalDistancefromBoundaryboxToCamera);
        // Example: closest model distance 8 and a margin of 4 give 4, which is below 5, so the
        // near plane is 5.
        GetMainCameraComponentCamera().nearClipPlane = (MinVerticalDistancefromBoundaryboxToCamera - clipMargin < 5f) ? 5f : MinVerticalDistancefromBoundaryboxToCamera - clipMargin;
        GetMainCameraComponentCamera().farClipPlane = MaxVerticalDistancefromBoundaryboxToCamera + clipMargin;

        flatBackground.planeDistance = GetMainCameraComponentCamera().farClipPlane - (GetMainCameraComponentCamera().farClipPlane * 0.01f);
    }
    #endregion

    #region Zoom coroutines
    /// <summary>
    /// Length, in seconds, of the zoom coroutines: each frame adds frame time / 0.15, so a lerp
    /// reaches 1 in about 9 frames at 60 fps.
    /// </summary>
    public float _zoomEndOnTime = 0.15f;
    private float _factorZoom = 1;
    private float _orthographicZoomSpeed = 350f;
    private float _distanceOfSecurityZoomSelection = 1f;

    /// <summary>
    /// Lerps the target toward _zoomPositionToReach, stopping after the first frame if the target
    /// is farther than max zoom from the model centre. An orthographic camera is toggled twice per
    /// frame, ending in orthographic.
    /// </summary>
    private IEnumerator ZoomCameraToNewPositionOnTime(float deltaZoom, float zoomFactor)
    {
        m_zoomIsProcessing = true;
        Vector3 posTargetCam = m_camTgtTransfo.position;
        float currentTime = 0f;

        while (currentTime < 1f)
        {
            Vector3 magnitudeModelBoundaryBoxToValidateLock = m_camTgtTransfo.position - m_currentLimitsMdl.GetBoundsLimits().center;
            if (magnitudeModelBoundaryBoxToValidateLock.magnitude > m_currentLimitsMdl.GetMaxZoom() && currentTime > 0)
            {
                break;
            }
            currentTime += Time.deltaTime / _zoomEndOnTime; // between zero and one
            m_camTgtTransfo.position = Vector3.Lerp(posTargetCam, _zoomPositionToReach, currentTime);
            if (m_mainCamera.orthographic)
            {
                SwitchOrthoPerpesctive(false, 0.1f);
                SwitchOrthoPerpesctive(true, 0.1f);
            }
            yield return null;
        }
        _coroutineZoomCameraToPositionOnTime = null;
        m_zoomIsProcessing = false;
    }

    ///Coroutine handler for zoom selections
    private Vector3 _zoomSelectionPointToReachCamera;
    private Vector3 _zoomSelectionPointToReachCameraTarget;
    private Coroutine _coroutineZoomSelectionCameraToPositionOnTime;
    /// <summary>
    /// Perspective area zoom: lerps target and camera together toward the positions set by
    /// ZoomAreaSelection, stopping if the target drifts beyond max zoom from the model centre or
    /// the camera comes within near clip + 1 unit of pointToNotCross.
    /// </summary>
    private IEnumerator ZoomSelectionPerspectiveCameraToNewPositionOnTime(Vector3 pointToNotCross, Vector3 closestPoint, float lerpTime = 1)
    {
        m_zoomIsProcessing = true;
        Vector3 posTargetCamera = m_camTgtTransfo.position;
        Vector3 posCameraIn = m_mainCamera.transform.localPosition;
        float currentTime = 0f;

        while (currentTime < lerpTime)
        {
            Vector3 magnitudeModelBoundaryBoxToValidateLock = m_camTgtTransfo.position - m_currentLimitsMdl.GetBoundsLimits().center;
            if ((magnitudeModelBoundaryBoxToValidateLock.magnitude >= m_currentLimitsMdl.GetMaxZoom() && currentTime > 0) || (Vector3.Distance(pointToNotCross, m_mainCamera.transform.position) <= m_mainCamera.nearClipPlane + _distanceOfSecurityZoomSelection))
            {
                break;
            }
            currentTime += Time.deltaTime / _zoomEndOnTime; // between zero and one
            m_camTgtTransfo.position = Vector3.Lerp(posTargetCamera, _zoomSelectionPointToReachCameraTarget, currentTime);
            m_mainCamera.transform.localPosition = Vector3.Lerp(posCameraIn, _zoomSelectionPointToReachCamera, currentTime);
            yield return null;
        }
        m_zoomIsProcessing = false;
        _coroutineZoomSelectionCameraToPositionOnTime = null;
    }
    /// <summary>
    /// Orthographic area zoom: lerps the size to size × rationToZoom along with target and camera,
    /// stopping if the camera gets farther from the closest point than it started or the target
    /// leaves the max-zoom radius.
    /// </summary>
    private IEnumerator ZoomSelectionOrthographicCameraToNewPositionOnTime(float rationToZoom, Vector3 closestPoint, float lerpTime = 1)
    {
        float distanceToCameraFromCalculation = Vector3.Distance(m_mainCamera.transform.position, closestPoint);
        m_zoomIsProcessing = true;
        Vector3 posTargetCamera = m_camTgtTransfo.position;
        Vector3 posCameraIn = m_mainCamera.transform.localPosition;
        float sizeOrhtographicCamera = m_mainCamera.orthographicSize;
        float currentTime = 0f;

        while (currentTime < lerpTime)
        {
            Vector3 magnitudeModelBoundaryBoxToValidateLock = m_camTgtTransfo.position - m_currentLimitsMdl.GetBoundsLimits().center;
            if (magnitudeModelBoundaryBoxToValidateLock.magnitude >= m_currentLimitsMdl.GetMaxZoom() && currentTime > 0)
            {
                break;
            }
            currentTime += Time.deltaTime / _zoomEndOnTime; // between zero and one
            m_mainCamera.orthographicSize = Mathf.Lerp(sizeOrhtographicCamera, sizeOrhtographicCamera * rationToZoom, currentTime);
            m_camTgtTransfo.position = Vector3.Lerp(posTargetCamera, _zoomSelectionPointToReachCameraTarget, currentTime);
            m_mainCamera.transform.localPosition = Vector3.Lerp(posCameraIn, _zoomSelectionPointToReachCamera, currentTime);
            if (Vector3.Distance(m_mainCamera.transform.position, closestPoint) > distanceToCameraFromCalculation)
            {
                break;
            }
            yield return null;
        }
        m_zoomIsProcessing = false;
        _coroutineZoomSelectionCameraToPositionOnTime = null;
    }
    /// <summary>
    /// Lerps the orthographic size to valueTarget over time seconds; Lerp clamps the last step, so
    /// the final size equals valueTarget.
    /// </summary>
    private IEnumerator LerpOrthographicSizeToValue(float valueTarget, float time)
    {
        float currentTime = 0f;
        float sizeOrhtographicCamera = m_mainCamera.orthographicSize;
        while (currentTime < 1)
        {
            currentTime += Time.deltaTime / time; // between zero and one
            m_mainCamera.orthographicSize = Mathf.Lerp(sizeOrhtographicCamera, valueTarget, currentTime);
            yield return null;
        }

    }

    private void ZoomToArea(Vector2 center, float width, float height)
    {
        float widthRatio = Screen.width / width;
        float heightRatio = Screen.height / height;
        m_camTgtTransfo.position = new Vector3(center.x, center.y, m_camTgtTransfo.position.z * (widthRatio > heightRatio ? widthRatio : heightRatio));
    }

    /// <summary>
    /// Waits until the controller exists and its 3D object list is initialised, since the
    /// orthographic size comes from the model limits.
    /// </summary>
    private IEnumerator SetUpCameraVariableComponentCoroutine()
    {
        yield return new WaitUntil(() => AbstractControler.AbstractInstance != null && AbstractControler.AbstractInstance.IsObject3DListInit());
        SetUpCameraVariableComponent();
    }

    /// <summary>
    /// Caches the camera settings and builds both projection matrices. The orthographic half-height
    /// is the model bounds' x size, e.g. 10 with aspect 16:9 gives left/right ±17.8 and bottom/top
    /// ±10.
    /// </summary>
    private void SetUpCameraVariableComponent()
    {
        _fieldOfViewCam = m_mainCamera.fieldOfView;
        _nearCam = m_mainCamera.nearClipPlane;
        _farCam = m_mainCamera.farClipPlane;
        _orthographicSizeCam = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBoundsLimits().size.x;
        _aspect = (float)Screen.width / (float)Screen.height;
        ortho = Matrix4x4.Ortho(-_orthographicSizeCam * _aspect, _orthographicSizeCam * _aspect, -_orthographicSizeCam, _orthographicSizeCam, _nearCam, _farCam);
        perspective = Matrix4x4.Perspective(_fieldOfViewCam, _aspect, _nearCam, _farCam);
        _isCamOrthographicMode = m_mainCamera.orthographic;
        _blender = new MatrixCamera();
        _blender.Camera = m_mainCamera;
    }

    private Vector3 _zoomPositionToReach;
    private bool _centerZoom = false;
    private Vector3 _centerZoomPosition;
    private bool _isZoomActive = false;
    private Matrix4x4 ortho;
    private Matrix4x4 perspective;

    private float _fieldOfViewCam;
    private float _nearCam;
    private float _farCam;
    private float _orthographicSizeCam;
    private float _aspect;
    private MatrixCamera _blender;
    private bool _isCamOrthographicMode;

    #endregion


    #region Camera Orthographic / Perspective Switch

    /// <summary>
    /// Toggles the projection after restoring the near plane from Start, because the per-frame clip
    /// fitting may have raised it. With lerpWanted true, going orthographic sets the size to
    /// distance from the world origin × tan(fov/2), e.g. 20 units at 60° gives 11.5; with false
    /// only the flag is flipped.
    /// </summary>
    public void SwitchOrthoPerpesctive(bool lerpWanted = true, float lerpDuration = 0.1f)
    {
        m_mainCamera.nearClipPlane = _currentNearClipPlane;
        _isCamOrthographicMode = !m_mainCamera.orthographic;
        if (lerpWanted)
        {
            if (_isCamOrthographicMode)
            {
                m_mainCamera.orthographic = true;
                float a = Vector3.Distance(Vector3.zero, m_camTransfo.position) * Mathf.Tan(m_mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                m_mainCamera.orthographicSize = a;
            }
            else
            {
                float size = 2f * m_mainCamera.orthographicSize * Mathf.Tan(m_mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                m_mainCamera.fieldOfView = 2f * Mathf.Atan(size * 0.5f / m_mainCamera.orthographicSize) * Mathf.Rad2Deg;
                m_mainCamera.orthographic = false;
            }
        }
        else
        {
            m_mainCamera.orthographic = _isCamOrthographicMode;
        }


    }

    /// <summary>
    /// Switches to orthographic with the same sizing as SwitchOrthoPerpesctive and records the
    /// choice in the manager's Perspective setting.
    /// </summary>
    public void SwitchOrtho()
    {
        m_mainCamera.orthographic = true;
        float a = Vector3.Distance(Vector3.zero, m_camTransfo.position) * Mathf.Tan(m_mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        m_mainCamera.orthographicSize = a;
        My3DplayerManager.Instance.Perspective = false;
    }

    /// <summary>
    /// Switches back to perspective and records the choice in the manager's Perspective setting.
    /// </summary>
    public void SwitchPerspective()
    {
        float size = 2f * m_mainCamera.orthographicSize * Mathf.Tan(m_mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        m_mainCamera.fieldOfView = 2f * Mathf.Atan(size * 0.5f / m_mainCamera.orthographicSize) * Mathf.Rad2Deg;
        m_mainCamera.orthographic = false;
        My3DplayerManager.Instance.Perspective = true;
    }
    #endregion

    #region Selection and callback state
    /// <summary>
    /// Screen-space bounds of each object on screen, refreshed by AreaSelectionObjects for
    /// enclosure tests.
    /// </summary>
    private Dictionary<GameObject, Vector4> _gameObjectsDictionaryWithModelLimit = new Dictionary<GameObject, Vector4>();
    /// <summary>
    /// Set by the idle callback and cleared on movement, so the idle action fires once per idle
    /// period.
    /// </summary>
    private bool _actionCallBackModelNotMove;
    private bool _actionCallBackModelNotUse;
    #endregion

    /// <summary>
    /// While the mouse is pressed and moving outside windows, with no middle button and no scroll,
    /// the header (and minimal menu, when active) becomes non-interactive and the minimal menu
    /// fades. Releasing the mouse or pointing into a window restores both.
    /// </summary>
    private void HandleHeaderMenuExternalViewerInteractibilityAndOpacity()
    {
        if (IsPressMouse() && ControlerExternalViewer.Instance.IsHeaderInteractable() && IsMouseCurrentlyMoving() && !Input.GetMouseButton(2) && Input.GetAxis("Mouse ScrollWheel") == 0 && !ViewExternalViewer.Instance.IsInsideAnyWindow())
        {
            ControlerExternalViewer.Instance.HeaderMenuInteractable(false);
            if (ControlerExternalViewer.Instance.IsMinimalMenuActive())
            {
                ControlerExternalViewer.Instance.MinimalMenuInteractable(false);
                ControlerExternalViewer.Instance.MinimalMenuOpacity(false);
            }
        }
        else if ((!IsPressMouse() && !ControlerExternalViewer.Instance.IsHeaderInteractable()) || ViewExternalViewer.Instance.IsInsideAnyWindow())
        {
            ControlerExternalViewer.Instance.HeaderMenuInteractable(true);
            if (ControlerExternalViewer.Instance.IsMinimalMenuActive())
            {
                ControlerExternalViewer.Instance.MinimalMenuInteractable(true);
                ControlerExternalViewer.Instance.MinimalMenuOpacity(true);
            }
        }
    }

    #endregion Utils methodes

}
