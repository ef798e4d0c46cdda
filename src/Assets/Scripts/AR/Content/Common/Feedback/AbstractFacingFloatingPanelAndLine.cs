/*
 * Keeps a world-space canvas panel facing the camera, joined by a line to a point on a linked
 * object, and holds the panel at a roughly constant size on screen. A subclass calls Init, which
 * sets the colors and the text and then starts a coroutine. At the end of that frame the coroutine
 * runs SetPositionAndLineRenderer, which creates two anchor transforms under the linked objects,
 * fixes the base scale from the model bounds and from the panel's measured width in pixels, and
 * records the camera distance. From then on, each LateUpdate calls UpdateTransform, which does
 * work only when the camera or an anchor has moved; it follows the anchors, turns the canvas
 * toward the camera, rescales it by the ratio of distances and snaps one panel edge onto the line
 * end. Subclasses can hook in through the virtual sizing, line-width and movement methods.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Subclasses must call Init exactly once, and they set _attachpoint and
/// _moveLineLocalWithObjectTransform to choose how the panel is attached and whether it follows its
/// anchor.
/// </summary>
public abstract class AbstractFacingFloatingPanelAndLine : MonoBehaviour
{
    [SerializeField]
    protected LineRenderer _lineRenderer;

    [SerializeField]
    protected Image _imageBackground;

    [SerializeField]
    protected Canvas _canvas;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private TextMeshProUGUI _message;

    [SerializeField]
    private Color _textDarkColor;

    [SerializeField]
    private Color _textBrightColor;

    [SerializeField]
    protected Transform _middleLeftObject;

    [SerializeField]
    protected Transform _middleRightObject;

    [SerializeField]
    private Transform _topMiddleObject;

    [SerializeField]
    private Transform _bottomMiddleObject;

    [SerializeField]
    protected Transform _panelTransform;


    /// <summary>
    /// Cached by Init from Camera.main at that moment; a later change of main camera is not picked
    /// up.
    /// </summary>
    private Transform _mainCameraTransform;
    private RectTransform _rectTransformCanvas;

    /// <summary>
    /// The camera pose seen at the last update, compared each LateUpdate so that frames where
    /// nothing moved are skipped.
    /// </summary>
    private Vector3 _lastPositionCamera;
    private Quaternion _lastRotationCamera;


    /// <summary>
    /// Start of the line in the local space of the first linked object, as passed to Init.
    /// </summary>
    protected Vector3 _startLineLocalPosition = Vector3.zero;

    /// <summary>
    /// Anchor objects parented to the linked objects; their world positions are followed every
    /// update, and OnDestroy removes them.
    /// </summary>
    protected Transform _childStartPositionTransform;
    protected Transform _childEndPositionTransform;

    /// <summary>
    /// When false, UpdateTransform skips all repositioning; nothing in this class hides any
    /// renderer.
    /// </summary>
    protected bool _isVisible = true;

    /// <summary>
    /// SetSizeCanvas clamps the canvas width between these two values, in canvas units.
    /// </summary>
    private float _maximunWidth = 480f;
    private float _minimumWidth = 25f;
    /// <summary>
    /// Line width equals the camera distance times this factor, with a floor of 0.01; at 20 units
    /// the width is 0.02.
    /// </summary>
    private float _widthLineFactor = 0.001f;
    /// <summary>
    /// Target width in screen pixels between the middle-left and middle-right markers when setup
    /// runs.
    /// </summary>
    private float _initialSizeOnScreen = 480f;
    /// <summary>
    /// The model bounds diagonal is divided by this value to give the base scale; a diagonal of
    /// 2500 gives 0.5.
    /// </summary>
    private float _referenceBoundsLimitsMagnitude = 5000f;


    /// <summary>
    /// Signed distance from the camera plane to the canvas at setup; later scales are multiplied by
    /// currentDist / _initialDist.
    /// </summary>
    private float _initialDist;

    /// <summary>
    /// Ratio that brings the marker span to _initialSizeOnScreen pixels at setup.
    /// </summary>
    private float _initialScale;


    // Private attributes
    private Vector3 _lastEndLinePosition = Vector3.zero;
    private Vector3 _scaleBaseCanvas = Vector3.one;


    protected GameObject _firstObject;
    protected GameObject _secondObject;


    // Public attributes
    public float CanvasGroupAlpha
    {
        get
        {
            return _canvasGroup.alpha;
        }
    }

    /// <summary>
    /// Becomes true only after the end-of-frame setup has finished, not when Init returns.
    /// </summary>
    public bool IsInit
    {
        get
        {
            return _isInit;
        }
    }

    public bool IsVisible
    {
        get
        {
            return _isVisible;
        }
    }


    // Attributes for init
    protected bool _isInit;
    /// <summary>
    /// Set from Init until the coroutine finishes; together with _isInit it blocks a second Init.
    /// </summary>
    protected bool _isInitializing;
    /// <summary>
    /// When true, the panel follows the end anchor on each update and the line is redrawn to reach
    /// it.
    /// </summary>
    protected bool _moveLineLocalWithObjectTransform;

    /// <summary>
    /// Chooses which panel edge AttachedCanvasToLine snaps onto the line end; TopBottomMiddle also
    /// centres the panel between the two anchors.
    /// </summary>
    protected AttachPanelPoint _attachpoint;

    // Init
    protected void Init(GameObject linkedGameObject, Vector3 startLinePosition, GameObject secondLinkedGameobject, Vector3 endLinePosition, string textMessage, bool isTextId = false, Color? backgroundColor = null)
    {
        // A repeated call only logs an error, even while the first setup is still waiting for the
        // end of the frame.
        if (_isInitializing || _isInit)
        {
            Debug.LogError("Facing Floating Panel try to initialize twice! Should not happen");
            return;
        }

        _isInitializing = true;
        _firstObject = linkedGameObject;
        _secondObject = secondLinkedGameobject;
        _startLineLocalPosition = startLinePosition;

        _canvas.worldCamera = Camera.main;

        _mainCameraTransform = Camera.main.transform;
        _rectTransformCanvas = _canvas.GetComponent<RectTransform>();

        // Copies the material so that color and alpha changes affect only this line and not the
        // shared asset.
        _lineRenderer.material = new Material(_lineRenderer.material);

        // With a given color, the line keeps that RGB with alpha 0. Without one, the background is
        // white, and SetCanvasAndLineAlpha(1) gives the line alpha 1 × 1 = 1.
        if (backgroundColor != null)
        {
            _imageBackground.color = (Color)backgroundColor;
            _lineRenderer.material.color = new Color(_imageBackground.color.r, _imageBackground.color.g, _imageBackground.color.b, 0);
        }
        else
        {
            _imageBackground.color = Color.white;
            _lineRenderer.material.color = Color.white;
            SetCanvasAndLineAlpha(1.0f);
        }

        SetTextMessage(textMessage, isTextId);
        // Has to come after the background color is set, because the text color is picked from
        // that color's brightness.
        SetTextColor();

        // Positioning is put off to the end of the frame, so IsInit stays false until the
        // coroutine completes.
        StartCoroutine(ScaleAndAttachCanvasToLineCoroutine(linkedGameObject, startLinePosition, secondLinkedGameobject, endLinePosition));
    }

    /// <summary>
    /// The anchors are parented to the linked objects, not to this panel, so they would stay behind
    /// if they were not destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        if (_childStartPositionTransform != null)
        {
            Destroy(_childStartPositionTransform.gameObject);
        }

        if (_childEndPositionTransform != null)
        {
            Destroy(_childEndPositionTransform.gameObject);
        }
    }


    // Update
    private void LateUpdate()
    {
        // Runs in LateUpdate, so this frame's Update movement of the camera and objects is already
        // applied.
        UpdateTransform();
    }

    // Init coroutine
    private IEnumerator ScaleAndAttachCanvasToLineCoroutine(GameObject LinkedObject, Vector3 startLinePosition, GameObject secondLinkedGameObject, Vector3 endLinePosition)
    {
        // The rest of the setup runs at the end of the current frame, after this frame's updates.
        yield return new WaitForEndOfFrame();

        SetPositionAndLineRenderer(LinkedObject, startLinePosition, secondLinkedGameObject, endLinePosition);
        // A custom size of 0 means the width comes from the message alone, clamped to the allowed
        // range.
        SetSizeCanvas(0);

        _isInit = true;
        _isInitializing = false;

        // Camera rendering is unfrozen only once positioning and sizing have been applied.
        CameraManager.Instance.UnFreezeCamRender();
    }


    // Functions
    protected void SetPositionAndLineRenderer(GameObject linkedGameObject, Vector3 startLinePosition, GameObject secondLinkedGameObject, Vector3 endLinePosition)
    {
        // Any earlier anchors are destroyed first, so repeated calls do not pile up child objects
        // under the linked objects.
        if (_childStartPositionTransform != null)
        {
            Destroy(_childStartPositionTransform.gameObject);
        }
        _childStartPositionTransform = CreateGameObjectAtLocalPositionWithName("StartLineTemp", startLinePosition, linkedGameObject.transform);

        if (_childEndPositionTransform != null)
        {
            Destroy(_childEndPositionTransform.gameObject);
        }
        _childEndPositionTransform = CreateGameObjectAtLocalPositionWithName("EndLineTemp", endLinePosition, secondLinkedGameObject.transform);

        // The root sits on the start anchor, and the line points are written as offsets from this
        // root: zero for the start and the panel offset for the end.
        transform.position = _childStartPositionTransform.position;
        _panelTransform.position = secondLinkedGameObject.transform.TransformPoint(endLinePosition);

        // Example: a bounds diagonal of 10000 gives a base scale of 2.
        float currentScale = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBoundsLimits().size.magnitude / _referenceBoundsLimitsMagnitude;
        _scaleBaseCanvas = Vector3.one * currentScale;
        _canvas.transform.localScale = _scaleBaseCanvas;
        _canvas.transform.LookAt(_mainCameraTransform, _mainCameraTransform.up);

        // Measures the pixel span between the side markers at the base scale. If they are 240 px
        // apart, _initialScale is 480 / 240 = 2, which doubles the canvas.
        Vector2 leftScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _middleLeftObject.transform.position);
        Vector2 rightScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _middleRightObject.transform.position);
        float currentSizeScreen = Mathf.Abs(leftScreenPos.x - rightScreenPos.x);
        _initialScale = _initialSizeOnScreen / currentSizeScreen;

        _canvas.transform.localScale = _scaleBaseCanvas * _initialScale;
        _lineRenderer.SetPositions(new Vector3[] { Vector3.zero, _panelTransform.position - this.transform.position });

        AttachedCanvasToLine();

        _lastPositionCamera = Vector3.zero;
        _lastRotationCamera = Quaternion.identity;
        // Records the distance from the camera plane so UpdateTransform can scale the canvas in
        // proportion to it later.
        Plane plane = new Plane(_mainCameraTransform.forward, _mainCameraTransform.position);
        _initialDist = plane.GetDistanceToPoint(_canvas.transform.position);
    }

    private void UpdateTransform()
    {
        if (_isInit && _isVisible && _childStartPositionTransform != null)
        {
            // Recomputes only when the camera has moved or turned, when the start anchor has
            // moved, or, in follow mode, when the end anchor has moved.
            if (_lastPositionCamera != _mainCameraTransform.position || _lastRotationCamera != _mainCameraTransform.rotation || this.transform.position != _childStartPositionTransform.position || (_moveLineLocalWithObjectTransform && _childEndPositionTransform.position != _lastEndLinePosition))
            {
                // Counts end-anchor movement as well, even when the panel does not follow it, so
                // that ObjectsPositionsHaveBeenUpdated still fires.
                bool objectMove = this.transform.position != _childStartPositionTransform.position || _childEndPositionTransform.position != _lastEndLinePosition;
                this.transform.position = _childStartPositionTransform.position;

                float width = Mathf.Max(Mathf.Abs(Vector3.Distance(_mainCameraTransform.position, this.transform.position) * _widthLineFactor), 0.01f);
                if (objectMove)
                {
                    ObjectsPositionsHaveBeenUpdated();
                }

                if (_moveLineLocalWithObjectTransform)
                {
                    _panelTransform.position = _childEndPositionTransform.position;

                    // Stretches the line by half its width past each end along its direction; with
                    // a width of 0.02, each end reaches 0.01 further.
                    Vector3 midVector = (_panelTransform.position - this.transform.position).normalized * width;

                    _lineRenderer.SetPositions(new Vector3[] { -midVector / 2, _panelTransform.position - this.transform.position + midVector / 2 });
                }

                if (_attachpoint == AttachPanelPoint.TopBottomMiddle)
                {
                    _panelTransform.position = (_childStartPositionTransform.position + _childEndPositionTransform.position) / 2;
                }

                // Copies the camera rotation so the canvas lies parallel to the view plane; setup
                // used LookAt instead.
                this._canvas.transform.rotation = _mainCameraTransform.rotation;

                Plane plane = new Plane(_mainCameraTransform.forward, _mainCameraTransform.position);
                float currentDist = plane.GetDistanceToPoint(_canvas.transform.position);
                // A canvas twice as far from the camera plane as at setup gets twice the scale, so
                // its size on screen stays the same.
                _canvas.transform.localScale = _scaleBaseCanvas * _initialScale * (currentDist / _initialDist);

                UpdateWidthLineRenderer(width);
                AttachedCanvasToLine();

                // Update last values
                _lastPositionCamera = _mainCameraTransform.position;
                _lastRotationCamera = _mainCameraTransform.rotation;
                // Stored only after all moves are applied, so the next comparison sees this
                // frame's final pose.
                _lastEndLinePosition = _childEndPositionTransform.position;
            }
        }
    }

    protected void AttachedCanvasToLine()
    {
        // Compares the screen positions of the line start and the panel point to decide on which
        // side the panel should extend.
        Vector3 pointLinePosOnScreen = Camera.main.WorldToScreenPoint(this.transform.position);
        Vector3 pointRectPosOnScreen = Camera.main.WorldToScreenPoint(_panelTransform.position);

        if (_attachpoint == AttachPanelPoint.LeftMiddle)
        {
            // If the line comes from the right, the canvas moves so its right-middle marker lands
            // on the panel point and the panel extends leftward; otherwise the left-middle marker
            // is used.
            if (pointLinePosOnScreen.x > pointRectPosOnScreen.x)
            {
                _rectTransformCanvas.position += (_panelTransform.transform.position - _middleRightObject.position);
            }
            else
            {
                _rectTransformCanvas.position += (_panelTransform.transform.position - _middleLeftObject.position);
            }
        }
        else if (_attachpoint == AttachPanelPoint.TopBottomMiddle)
        {
            // The same rule applied vertically: if the line start is above, the bottom-middle
            // marker is snapped onto the panel point; otherwise the top-middle marker is.
            if (pointLinePosOnScreen.y > pointRectPosOnScreen.y)
            {
                _rectTransformCanvas.position += (_panelTransform.transform.position - _bottomMiddleObject.position);
            }
            else
            {
                _rectTransformCanvas.position += (_panelTransform.transform.position - _topMiddleObject.position);
            }
        }
    }

    protected virtual void SetSizeCanvas(float customSize = 0)
    {
        float messageWidth = _message.GetComponent<RectTransform>().sizeDelta.x;
        // The larger of customSize and the message width, clamped to 25..480. A 600-wide message
        // gives 480, a 10-wide one gives 25, and customSize 300 with a 200-wide message gives 300.
        float widthWanted = Mathf.Max(Mathf.Min(Mathf.Max(customSize, messageWidth), _maximunWidth), _minimumWidth);

        // At the maximum width, the message's ContentSizeFitter stops controlling its width.
        if (widthWanted == _maximunWidth)
        {
            _message.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        }

        // Adds 10 units to the width and keeps the current height.
        _rectTransformCanvas.sizeDelta = new Vector2(widthWanted + 10, _rectTransformCanvas.sizeDelta.y);
    }

    protected virtual void ObjectsPositionsHaveBeenUpdated()
    {
    }

    /// <summary>
    /// Virtual so subclasses can shape the line; by default both ends get the same width.
    /// </summary>
    protected virtual void UpdateWidthLineRenderer(float size)
    {
        _lineRenderer.startWidth = size;
        _lineRenderer.endWidth = size;
    }

    /// <summary>
    /// Only gates UpdateTransform; nothing is hidden here.
    /// </summary>
    public void SetVisible(bool isVisible)
    {
        _isVisible = isVisible;
    }

    public void SetTextMessage(string text, bool isTextId = false)
    {
        if (isTextId)
        {
            // The text is treated as a key for LanguageText, and it is applied only when
            // LangManager returns a non-empty string for it.
            LanguageText languageText = _message.gameObject.AddComponent<LanguageText>();
            languageText._convertUrl = true;

            if (LangManager.Instance.GetString(text) != string.Empty)
            {
                languageText.ChangeLanguageText(text);
            }
        }
        else
        {
            _message.gameObject.GetComponent<TextMeshProUGUI>().text = text;
        }
    }
    private void SetTextColor()
    {
        _message.color = GetTextColorWithBackgroundLuminosity();
    }

    public Color GetTextColorWithBackgroundLuminosity()
    {
        float colorLuminosity = Utils.GetColorBrigthness(_imageBackground.color);

        // A background brightness above 0.5 gives dark text; 0.5 or lower gives bright text.
        if (colorLuminosity > 0.5f)
        {
            return _textDarkColor;
        }

        return _textBrightColor;
    }

    public void SetCanvasAndLineAlpha(float alphaValue)
    {
        _canvasGroup.alpha = alphaValue;

        // The line keeps its RGB and takes the background alpha times alphaValue, so a background
        // alpha of 0.8 at 0.5 gives 0.4.
        _lineRenderer.material.color = new Color(_lineRenderer.material.color.r, _lineRenderer.material.color.g, _lineRenderer.material.color.b, _imageBackground.color.a * alphaValue);
    }

    protected Transform CreateGameObjectAtLocalPositionWithName(string name, Vector3 localPosition, Transform parent)
    {
        Transform result = new GameObject(name).transform;
        // Resets the local transform after parenting so the anchor sits exactly at localPosition
        // in the parent's space, with no rotation and unit scale.
        result.parent = parent;
        result.localPosition = Vector3.zero;
        result.localScale = Vector3.one;
        result.localRotation = Quaternion.identity;
        result.localPosition = localPosition;
        result.tag = "AnimationObject";

        return result;
    }

    /// <summary>
    /// An empty virtual hook for subclasses.
    /// </summary>
    protected virtual void InitVR()
    {

    }
}
