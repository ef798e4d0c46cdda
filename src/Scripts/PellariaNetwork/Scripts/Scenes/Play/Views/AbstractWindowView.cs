/*
 * Base for UI windows: it tracks whether the pointer is over the window and whether it is open,
 * and locks the camera while the pointer is inside unless global mode is on. Init applies the
 * opening state from the inspector only once, and other helpers change raycast targets and opacity
 * of the children while the pointer is elsewhere.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class AbstractWindowView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
	protected bool _isOpen;
	[SerializeField]
	private bool _openAtStart;
	protected bool _isInsideWindow;

    /// <summary>
    /// Makes Init apply _openAtStart only on its first call; later calls do nothing.
    /// </summary>
    private bool _isFirstTimeInit = true;

    protected bool _isInteractable = true;
    public bool IsInteractable
    {
        get { return _isInteractable; }
        set { _isInteractable = value; }
    }
    public bool IsInsideWindow
    {
        get { return _isInsideWindow; }
    }

    public bool IsOpen
    {
        get { return _isOpen; }
    }

    /// <summary>
    /// Runs the exit logic so a window disabled under the pointer does not keep _isInsideWindow set
    /// or the camera locked.
    /// </summary>
    public virtual void OnDisable()
    {
        OnPointerExit(null);
    }

    protected virtual void Start()
    {
    }

	protected virtual void Init()
	{
        if (_isFirstTimeInit)
        {
            if (_openAtStart)
            {
                OnClickOpenWindow();
            }
            else
            {
                OnClickCloseWindow();
            }
            _isFirstTimeInit = false;
        }
	}

    public virtual Rect GetRectWindow()
    {
        return GetComponent<RectTransform>().rect;
    }

    public virtual float WidthWindow
    {
        get
        {
            return GetComponent<RectTransform>().rect.width;
        }
    }

    public virtual float HeightWindow
    {
        get
        {
            return GetComponent<RectTransform>().rect.height;
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        _isInsideWindow = true;

        if (!AbstractControler.IsGlobalMode)
        {
            CameraManager.Instance.SetUILock(true);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        _isInsideWindow = false;

        // The unlock is skipped when there is no main camera, in global mode or while a scene is
        // loading.
        if (Camera.main != null && !AbstractControler.IsGlobalMode && !My3DplayerManager.Instance.IsLoadingScene)
        {
            CameraManager.Instance.SetUILock(false);
        }
    }

    public virtual void SetInsideWindow(bool isInside)
    {
        _isInsideWindow = isInside;
    }

    public virtual void OnClickOpenWindow()
    {
        _isOpen = true;
    }

    public virtual void OnClickCloseWindow()
    {
        _isOpen = false;
    }

    /// <summary>
    /// Does nothing while the pointer is inside, so the window under the cursor keeps receiving
    /// clicks; only active children are changed.
    /// </summary>
    public virtual void RaycastReceiverUIHandler(bool isRaycastTargetActivate)
    {
        if (!_isInsideWindow)
        {
            _isInteractable = isRaycastTargetActivate;
            foreach (Image img in GetComponentsInChildren<Image>())
            {
                img.raycastTarget = isRaycastTargetActivate;
            }

            foreach (TextMeshProUGUI img in GetComponentsInChildren<TextMeshProUGUI>())
            {
                img.raycastTarget = isRaycastTargetActivate;
            }
        }
    }

    /// <summary>
    /// Sets the alpha of images and outlines to 1 or 0.1, inactive children included, and also
    /// skips the window under the pointer.
    /// </summary>
    public virtual void OpacityHandler(bool isOpaque)
    {
        if (!_isInsideWindow)
        {
            foreach (Image img in GetComponentsInChildren<Image>(true))
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, isOpaque ? 1 : 0.1f);
            }
            foreach (CustomOutline text in GetComponentsInChildren<CustomOutline>(true))
            {
                text.effectColor = new Color(text.effectColor.r, text.effectColor.g, text.effectColor.b, isOpaque ? 1 : 0.1f);
            }
        }
    }
}
