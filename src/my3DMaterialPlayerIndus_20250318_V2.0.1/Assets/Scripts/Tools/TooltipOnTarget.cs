/*
 * Shows a tooltip naming the 3D object under the mouse once the pointer has rested on it for one
 * second. An outside caller must call ToolTipsGameObjectOnUpdate every frame, after Start has
 * fetched the camera, canvas and prefab. Any pointer movement hides the current tooltip, cancels
 * the pending timer and raycasts again; a hit starts a coroutine that later shows the hit object's
 * name. One tooltip instance is created under the canvas on first use and reused after that, and a
 * delayed callback moves it near the pointer.
 */
using System.Collections;
using UnityEngine;

public class TooltipOnTarget : MonoBehaviour
{
    private Camera _mainCamera;
    private Vector3 _currentPointedPosition;
    private Coroutine _coroutineTooltipPointedGameObject;
    private bool _isTooltipShowing = false;
    private RaycastHit _hit;
    private GameObject _tooltipPointedGameObject;
    private Vector3 _tooltipPointedGameObjectWantedPosition;
    private GameObject _tooltipPointedGameObjectPrefab;
    private Transform _canvasTransform;

    private void Start()
    {
        _mainCamera = CameraManager.Instance.GetMainCameraComponentCamera();
        _canvasTransform = AbstractView.AbstractInstance.GetCanvasTransform();
        _tooltipPointedGameObjectPrefab = AbstractView.AbstractInstance.GetTooltipPrefab();
    }

    public void ToolTipsGameObjectOnUpdate()
    {
        if (_mainCamera == null)
            return;

        // Any change of mouse position resets everything, so a tooltip appears only while the
        // pointer stays still for the whole wait.
        if (_currentPointedPosition != Input.mousePosition)
        {
            if (_coroutineTooltipPointedGameObject != null)
            {
                StopCoroutine(_coroutineTooltipPointedGameObject);
                _coroutineTooltipPointedGameObject = null;
            }

            if (_isTooltipShowing)
            {
                ShowHideTooltipPointedGameObject(false, Vector3.zero);
            }

            _currentPointedPosition = Input.mousePosition;

            // The ray reaches only as far as the camera's far clip plane; a miss starts no timer,
            // so empty space never gets a tooltip.
            if (Physics.Raycast(_mainCamera.ScreenPointToRay(Input.mousePosition), out _hit, _mainCamera.farClipPlane))
            {
                if (_coroutineTooltipPointedGameObject != null)
                {
                    StopCoroutine(_coroutineTooltipPointedGameObject);
                    _coroutineTooltipPointedGameObject = null;
                }

                // The object name and pointer position are captured at hit time, so the tooltip
                // shows where the pointer was when the wait began.
                _coroutineTooltipPointedGameObject = StartCoroutine(TimerPointedGameObjectToShowTooltip(_hit.collider.gameObject.name, Input.mousePosition));
            }
        }
    }

    private IEnumerator TimerPointedGameObjectToShowTooltip(string objectName, Vector3 mousePointerPosition, float timeBeforeShowing = 1f)
    {
        yield return new WaitForSeconds(timeBeforeShowing);

        _isTooltipShowing = true;

        ShowHideTooltipPointedGameObject(true, mousePointerPosition, objectName);
    }

    private void ShowHideTooltipPointedGameObject(bool show, Vector3 objectPosition, string objectName = null)
    {
        // The flag is set before the prefab check, so even with a missing prefab the next pointer
        // move still goes through the hide path.
        _isTooltipShowing = show;

        if (_tooltipPointedGameObjectPrefab == null)
        {
            Debug.LogWarning("TooltipPointedGameObject is missing");
            return;
        }

        // Created once and kept; later calls only toggle and retext the same instance.
        if (_tooltipPointedGameObject == null)
        {
            _tooltipPointedGameObject = Instantiate(_tooltipPointedGameObjectPrefab, _canvasTransform);
        }

        var tooltip = _tooltipPointedGameObject.GetComponent<TooltipView>();

        if (show)
        {
            _tooltipPointedGameObject.SetActive(true);

            // When on external Mode with only one file, we put the file name to the tooltip
            if (objectName == "0" && AbstractControler.IsExternalViewerMode && ModelExternalViewer.Instance.Objects3DNumber == 1)
            {
                tooltip.ChangeTextTooltipsWithName(AbstractModel.AssemblyName);
            }
            else
            {
                tooltip.ChangeTextTooltipsWithName(objectName);
            }
            tooltip.ShowTooltip();
            _tooltipPointedGameObjectWantedPosition = objectPosition;
            // The target position goes into a field because CallbackPositionTooltip takes no
            // arguments.
            StartCoroutine(Utils.TempoCoroutine(new Callback(CallbackPositionTooltip), 1));
        }
        else
        {
            tooltip.HideTooltip();
        }
    }

    /// <summary>
    /// Cancels a pending show and hides the tooltip, for callers that need it gone without waiting
    /// for a pointer move.
    /// </summary>
    public void StopTooltipOnTarget()
    {
        if (_coroutineTooltipPointedGameObject != null)
        {
            StopCoroutine(_coroutineTooltipPointedGameObject);
            _coroutineTooltipPointedGameObject = null;
        }

        ShowHideTooltipPointedGameObject(false, Vector3.zero);
    }

    private void CallbackPositionTooltip()
    {
        Vector3 wantedPos = _tooltipPointedGameObjectWantedPosition;
        // Near the left edge the tooltip shifts right by half its container width minus 15; for
        // example, x = 30 with a 200-wide container moves it to 30 + 85 = 115.
        if (_tooltipPointedGameObjectWantedPosition.x <= 40)
        {
            float xSizeTooltip = _tooltipPointedGameObject.transform.GetChild(0).Find("Container").GetComponent<RectTransform>().sizeDelta.x / 2;
            wantedPos += new Vector3(xSizeTooltip - 15, 0, 0);
        }
        else if (Screen.width - _tooltipPointedGameObjectWantedPosition.x <= 40)
        {
            float xSizeTooltip = _tooltipPointedGameObject.transform.GetChild(0).Find("Container").GetComponent<RectTransform>().sizeDelta.x / 2;
            wantedPos -= new Vector3(xSizeTooltip - 15, 0, 0);
        }
        // Screen y grows upward, so near the bottom the tooltip moves up 20; otherwise it sits 20
        // below the pointer.
        if (_tooltipPointedGameObjectWantedPosition.y <= 40)
        {
            wantedPos += new Vector3(0, 20, 0);
        }
        else
        {
            wantedPos -= new Vector3(0, 20, 0);
        }
        _tooltipPointedGameObject.transform.position = wantedPos;
    }
}
