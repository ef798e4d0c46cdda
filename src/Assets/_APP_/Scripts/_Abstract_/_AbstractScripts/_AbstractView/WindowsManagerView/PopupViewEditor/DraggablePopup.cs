/*
 * Lets a UI popup be dragged and keeps it inside the main camera's screen rectangle. Pointer enter
 * and exit toggle a camera UI lock and an in-popup flag. Pointer down marks a reposition in
 * progress, so leaving the popup mid-drag keeps the flag set. Drag events move the rect by the
 * pointer's motion relative to where the drag began. After each drag step, at drag end and on
 * pointer release, the position is clamped, converting between screen pixels and canvas units with
 * the view's canvas scale ratio.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggablePopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
{
    // drag settings 
    private bool _isInPopup;
    private RectTransform _rectTransform;
    private Vector2 _offsetDrag = Vector2.zero;//used to maintain offset when draging

    private bool _isBeingReposioned = false;

    /// <summary>
    /// Scale bounds for ResizePopUp, set in Awake to 1.15 and 0.75 of unit scale; both limits are
    /// exclusive.
    /// </summary>
    private Vector3 _maxScale;
    private Vector3 _minScale;

    [SerializeField]
    private bool _clampPositionPopupInCameraRect = true;


    //public
    public bool IsInPopup { get { return _isInPopup; } }
    public bool IsBeingReposioned {
        get
        {
            return _isBeingReposioned;
        }
        set
        {
            _isBeingReposioned = value;
        } }



    //unity

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _maxScale = Vector3.one * 1.15f;
        _minScale = Vector3.one * 0.75f;
    }


    public bool PopupContainMouse()
    {
        Vector2                                     mousePos = Input.mousePosition;
        // The rect covers the area right of and below the transform position, treating that
        // position as the popup's top-left corner.
        Rect                                        rect = new Rect(_rectTransform.position.x, _rectTransform.position.y - _rectTransform.rect.height, _rectTransform.rect.width, _rectTransform.rect.height);

        return rect.Contains(mousePos);
    }

    //IMPLEMENTATIONS

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isInPopup = true;
        CameraManager.Instance.SetUILock(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While a reposition is in progress the in-popup flag stays set even when the pointer
        // leaves; the UI lock is released either way.
        if (!_isBeingReposioned)
            _isInPopup = false;
        CameraManager.Instance.SetUILock(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _isBeingReposioned = true;
    }

    public void ClosePopup()
    {
        _isInPopup = false;
        CameraManager.Instance.SetUILock(false);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Records where inside the popup the drag started, in its local space, so OnDrag can keep
        // that grab point under the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _rectTransform,
                    eventData.position,
                    eventData.enterEventCamera,
                    out _offsetDrag);
        CameraManager.Instance.m_onDragWindowUILock = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2                             localpointerposition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.enterEventCamera, out localpointerposition))
        {
            // Pointer position minus grab offset is how far the pointer moved from the grab point,
            // e.g. a grab at (10, -5) with the pointer now at (14, -2) moves the popup by (4, 3).
            Vector2 newPos = localpointerposition - _offsetDrag;
            _rectTransform.localPosition += new Vector3(newPos.x, newPos.y, 0);
        }
        RepositionUIPopUp();

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        RepositionUIPopUp();
        CameraManager.Instance.m_onDragWindowUILock = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        RepositionUIPopUp();
        CameraManager.Instance.m_onDragWindowUILock = false;
        _isBeingReposioned = false;
    }

    public void RepositionUIPopUp()
    {
        if(this.gameObject.activeInHierarchy)
            ClampPositionPopup();
    }


    public void SetPositionPopupOnMousePosition()
    {
        SetPositionPopup(Input.mousePosition);
    }

    public void SetPositionPopup(Vector2 position)
    {
        if (_clampPositionPopupInCameraRect)
        {
            // The coroutine is started on ResourcesManager's instance so it can run while this
            // popup's object is inactive.
            ResourcesManager.Instance.StartCoroutine(WaitAndReposition(position));
            return;
        }

        ClampPositionPopup(position);
    }

    private IEnumerator WaitAndReposition(Vector2 position)
    {
        // Places the popup once right away, then again after layout has given the rect a non-zero
        // height and one more frame has passed, since clamping subtracts the popup's size.
        ClampPositionPopup(position);

        while (_rectTransform.rect.height == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();

        ClampPositionPopup(position);
    }

    private void ClampPositionPopup(Vector2? MousePosition = null)
    {
        // Without a target, the current anchored position is scaled by the canvas ratio into
        // screen pixels, so both cases are clamped in pixels and divided back by the ratio at the
        // end.
        float                               posx = MousePosition.HasValue ? MousePosition.Value.x : _rectTransform.anchoredPosition.x * AbstractView.AbstractInstance.GetRatioCanvasScale();
        float                               posy = MousePosition.HasValue ? MousePosition.Value.y : _rectTransform.anchoredPosition.y * AbstractView.AbstractInstance.GetRatioCanvasScale();
        if (_clampPositionPopupInCameraRect)
        {
            // x ranges from the camera rect's left edge to its right edge minus the popup width,
            // and y from its bottom edge plus the popup height up to its top edge; e.g. a 1000 px
            // wide screen, a full camera rect, ratio 1 and a 300 px wide popup allow x from 0 to
            // 700.
            float                               minHorizontal = Camera.main.rect.xMin * Screen.width;
            float                               maxHorizontal = Camera.main.rect.xMax * Screen.width - _rectTransform.rect.width * AbstractView.AbstractInstance.GetRatioCanvasScale();
            float                               maxVertical = Camera.main.rect.yMin * Screen.height + _rectTransform.rect.height * AbstractView.AbstractInstance.GetRatioCanvasScale();
            float                               minVertical = Camera.main.rect.yMax * Screen.height;




            posx = Mathf.Clamp(posx, minHorizontal, maxHorizontal);
            posy = Mathf.Clamp(posy, maxVertical, minVertical);
        }
        

        _rectTransform.anchoredPosition = new Vector2(posx, posy) / AbstractView.AbstractInstance.GetRatioCanvasScale();

    }

    public void ResizePopUp(float size)
    {
        // Adds size to every axis and applies it only if the new x scale stays strictly between
        // 0.75 and 1.15; e.g. 1.1 plus 0.1 is rejected and the scale stays unchanged, not clamped.
        Vector3                             newScale = this.gameObject.transform.localScale + Vector3.one * size;
        if (newScale.x < _maxScale.x && newScale.x > _minScale.x)
            this.gameObject.transform.localScale = newScale;

    }

}
