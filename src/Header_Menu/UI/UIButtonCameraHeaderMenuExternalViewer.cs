/*
 * Camera tool buttons for the header panel. Each tool click updates a static pair of current and
 * previous buttons that every instance shares. It then asks the parent panel to display this
 * button and sets the camera option on ControlerExternalViewer. One-shot actions flash the button
 * for 0.1 s and call CameraManager. Selection zoom registers FocusOnPreviousButton so that the
 * earlier tool can be restored. The FocusZoom button's interactable state follows selection
 * events, which are subscribed on enable and dropped on disable. The parent panel must be set
 * before any tool click.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonCameraHeaderMenuExternalViewer : UIBasicButtonHeaderMenuExternalViewer
{
    /// <summary>
    /// This is null until SetUICameraPanelHeaderMenuExternalViewer is called, and every tool click
    /// and FocusOnPreviousButton dereferences it.
    /// </summary>
    private UICameraPanelHeaderMenuExternalViewer _parentUICameraPanelHeaderMenuExternalViewer;
    /// <summary>
    /// Because these two fields are static, all camera buttons share one current and previous pair,
    /// not one per button.
    /// </summary>
    private static UIButtonCameraHeaderMenuExternalViewer _currentActivatedButton;
    private static UIButtonCameraHeaderMenuExternalViewer _previousActivatedButton;

    public void SetUICameraPanelHeaderMenuExternalViewer(UICameraPanelHeaderMenuExternalViewer UICameraPanelHeaderMenuExternalViewer)
    {
        _parentUICameraPanelHeaderMenuExternalViewer = UICameraPanelHeaderMenuExternalViewer;
    }
    
    private void Start()
    {
        OnSceneObjectsSelectionChange(false);
        // Only the button named MultiTools seeds the shared current button; the other buttons
        // leave it unchanged.
        if (gameObject.name == "MultiTools")
        {
            _currentActivatedButton = this;
        }
    }

    private void OnEnable()
    {
        // The button syncs with the selection that already exists before it subscribes, so a
        // selection change made while it was disabled is still reflected.
        if (ControlerExternalViewer.Instance.GetSelectionList().Count > 0)
        {
            OnSceneObjectsSelectionChange(true);
        }
        else
        {
            OnSceneObjectsSelectionChange(false);
        }
        CommonCallbacks.SubscribeObjectsAreSelected(OnSceneObjectsSelectionChange, true);
    }

    private void OnDisable()
    {
        // Passing false removes the subscription, so a disabled button stops receiving selection
        // events.
        CommonCallbacks.SubscribeObjectsAreSelected(OnSceneObjectsSelectionChange, false);
    }

    private void OnSceneObjectsSelectionChange(bool selected) {
        // Only the object named FocusZoom reacts; for any other button the event has no effect.
        if (gameObject.name == "FocusZoom")
        {
            gameObject.GetComponent<Button>().interactable = selected;
        }
    }

    public void OnClickMultiTools()
    {
        // Previous is set before current is overwritten. For example, if MultiTools is current and
        // Pan is clicked, previous becomes MultiTools and current becomes Pan.
        _previousActivatedButton = _currentActivatedButton;
        _currentActivatedButton = this;
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
        ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.MultiTools;
    }

    public void OnClickPan()
    {
        _previousActivatedButton = _currentActivatedButton;
        _currentActivatedButton = this;
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
        ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Pan;
    }

    public void OnClickRotation()
    {
        _previousActivatedButton = _currentActivatedButton;
        _currentActivatedButton = this;
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
        ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Rotation;
    }

    public void OnClickZoom()
    {
        _previousActivatedButton = _currentActivatedButton;
        _currentActivatedButton = this;
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
        ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Zoom;
    }

    public void OnClickSelectionZoom()
    {
        _previousActivatedButton = _currentActivatedButton;
        _currentActivatedButton = this;
        // This hooks FocusOnPreviousButton to the activate-previous-tool callback, so the tool
        // that was active before selection zoom can be put back.
        CommonCallbacks.SubscribeActivatePreviousActiveTool(FocusOnPreviousButton);
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
        ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.SelectionZoom;
    }

    public void OnClickBetterZoom()
    {
        // This and the next two one-shot actions only flash the button for 0.1 s. They leave the
        // current tool and the camera option unchanged.
        StartCoroutine(ShowGameObjectForSeconds(.1f));
        CameraManager.Instance.SideView("currentRotationCam");
    }

    public void OnClickFocusZoom()
    {
        StartCoroutine(ShowGameObjectForSeconds(.1f));
        CameraManager.Instance.ZoomFocus();

    }

    public void OnClickReturnActifView()
    {
        StartCoroutine(ShowGameObjectForSeconds(.1f));
        ControlerExternalViewer.Instance.ForceCurrentCameraPosition();
    }

    public void OnClickViewFaceChange()
    {
        // Only the panel display is updated; the current and previous buttons and the camera
        // option stay as they were.
        _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void FocusOnPreviousButton()
    {
        // The branch is chosen by the previous button's object name. For example, with Pan active,
        // clicking SelectionZoom sets previous to Pan, and this callback makes Pan current again
        // with the Pan option. Any name that does not match still displays the previous button but
        // selects the MultiTools option. Previous itself is not changed here.
        switch (_previousActivatedButton.gameObject.name)
        {
            case "MultiTools":
                _currentActivatedButton = _previousActivatedButton;
                _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(_previousActivatedButton, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.MultiTools;
                break;
            case "Pan":
                _currentActivatedButton = _previousActivatedButton;
                _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(_previousActivatedButton, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Pan;
                break;
            case "Rotation":
                _currentActivatedButton = _previousActivatedButton;
                _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(_previousActivatedButton, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Rotation;
                break;
            case "Zoom":
                _currentActivatedButton = _previousActivatedButton;
                _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(_previousActivatedButton, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.Zoom;
                break;
            default:
                _currentActivatedButton = _previousActivatedButton;
                _parentUICameraPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(_previousActivatedButton, _parentUICameraPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
                ControlerExternalViewer.Instance.CameraOption = ControlerExternalViewer.CameraOptions.MultiTools;
                break;
        }

    }

    //SubPanelFinition
    public void OnClickSubPanelFace(int faceNumber)
    {
        // The button flashes for 0.1 s. Face numbers 1 to 10 then map to SideView keys in a fixed
        // order that is not sequential; for example, face 1 sends "8" and face 8 sends "0". Any
        // other number only flashes the button.
        StartCoroutine(ShowGameObjectForSeconds(.1f));
        switch (faceNumber)
        {
            case 1:
                CameraManager.Instance.SideView("8");
                break;
            case 2:
                CameraManager.Instance.SideView("5");
                break;
            case 3:
                CameraManager.Instance.SideView("7");
                break;
            case 4:
                CameraManager.Instance.SideView("4");
                break;
            case 5:
                CameraManager.Instance.SideView("1");
                break;
            case 6:
                CameraManager.Instance.SideView("3");
                break;
            case 7:
                CameraManager.Instance.SideView("2");
                break;
            case 8:
                CameraManager.Instance.SideView("0");
                break;
            case 9:
                CameraManager.Instance.SideView("6");
                break;
            case 10:
                CameraManager.Instance.SideView("9");
                break;
            default:
                break;
        }
    }
}
