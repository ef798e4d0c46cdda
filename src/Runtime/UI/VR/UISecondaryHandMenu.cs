/*
 * Drives a radial VR menu attached to the secondary hand: the hand's thumbstick angle picks one of
 * eight button slots, and a trigger or button press runs that slot's action. Init subscribes
 * controller events per headset and creates two floating text panels; Unity's per-frame Update
 * then keeps the menu facing the head, opens it when the stick leaves the centre and closes it on
 * release. ValidateMenu reads the shared _state, _currentMenuOpen and _activeSelector to run an
 * action, switch between the five menu layouts through the Animator's "MenuType" integer, or
 * freeze the selection in SubMenuOpened until BackMenu. Page and camera navigation keeps its own
 * counters and possibility flags, which also grey out buttons.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UISecondaryHandMenu : MonoBehaviour
{
    #region Attributs
    /// <summary>
    /// Three-step menu state. Update only reads the stick while this is not SubMenuOpened, so
    /// entering SubMenuOpened freezes the highlighted slot until BackMenu or ValidateMenuEvent
    /// leaves it.
    /// </summary>
    SecondaryHandState _state;
    [SerializeField]
    RectTransform _joystickPointer;
    [SerializeField]
    List<GameObject> _buttonsClassicMenu;
    [SerializeField]
    List<GameObject> _buttonsExternalViewerMenu;
    [SerializeField]
    List<GameObject> _buttonsPagesAndCamerasMenu;
    [SerializeField]
    List<GameObject> _buttonsSandboxMenu;
    [SerializeField]
    List<GameObject> _buttonsCrossSectionMenu;
    [SerializeField]
    GameObject _currentPOIPrefab;
    [SerializeField]
    TextMeshProUGUI _currentMediaNb;
    [SerializeField]
    GameObject _currentPageAndCameraVRPrefab;
    Transform _head;
    /// <summary>
    /// Which of the five layouts is shown. It starts as ExternalViewer until
    /// SetUISecondaryHandForPreview or SetUISecondaryHandForExternalViewer sets it.
    /// </summary>
    SecondaryHandMenuType _currentMenuOpen = SecondaryHandMenuType.ExternalViewer;



    /// <summary>
    /// In each button enum the value order matches the index in the matching serialized list and
    /// the joystick sector numbers 0 to 7 from ComputeActiveSelector, so reordering entries changes
    /// which button a sector triggers.
    /// </summary>
    enum ButtonClassicMenu
    {
        Sandbox,
        Previous,
        Media,
        Pois,
        Options,
        Next,
        Replay,
        Home
    }

    enum ButtonSandBoxMenu
    {
        ResetRuler,
        RulerMode,
        CrossSectionModule,
        ExplodedModule,
        Options,
        /// <summary>
        /// Empty entries fill sector slots that have no action, which keeps the remaining values
        /// aligned with their sectors.
        /// </summary>
        Empty,
        ResetTransform,
        ReturnClassicMenu
    }

    enum ButtonExternalViewerMenu
    {
        ResetRuler,
        RulerMode,
        CrossSectionModule,
        ExplodedModule,
        Options,
        PagesAndCameras,
        ResetTransform,
        Home
    }

    enum ButtonPagesAndCamerasMenu
    {
        Empty,
        PreviousCamera,
        PreviousPage,
        Empty2,
        NextPage,
        NextCamera,
        Empty3,
        ReturnExternalViewerMenu
    }

    /// <summary>
    /// The cross section layout uses the same eight-sector mapping as the others. Empty and Empty2
    /// fall to the default case in ValidateMenu.
    /// </summary>
    enum ButtonCrossSectionMenu
    {
        Empty,
        XAxis,
        YAxis,
        ZAxis,
        Inverse,
        Reset,
        Empty2,
        ReturnSandboxMenu
    }

    /// <summary>
    /// The values 0 to 4 match the integers written to the Animator's "MenuType" parameter by the
    /// Open...Menu methods.
    /// </summary>
    enum SecondaryHandMenuType
    {
        PreviewClassic,
        SandBox,
        CrossSection,
        ExternalViewer,
        PagesAndCameras
    }

    /// <summary>
    /// Cast to int and sent as each button Animator's "State" parameter, so the order of values
    /// must match that animator's states.
    /// </summary>
    enum StateMenuButton
    {
        Unselect,
        Select,
        Activate,
        Disabled
    }

    /// <summary>
    /// MenuOpened means the stick moves the highlight. SubMenuOpened means an action or panel holds
    /// the menu until a back or validate press.
    /// </summary>
    enum SecondaryHandState
    {
        MenuClosed,
        MenuOpened,
        SubMenuOpened
    }

    /// <summary>
    /// Sector indices from 0 to 7, with -1 meaning nothing is selected. Keeping the previous value
    /// lets Update refresh button visuals only when the sector changes.
    /// </summary>
    int _previousActiveSelector;
    int _activeSelector;

    ControlerPreview _controlerPreview;

    CurrentPOIVR _currentPoiTextInfo;
    CurrentPageAndCameraVR _currentPageAndCameraVRTextInfo;

    Animator _animator;

    /// <summary>
    /// Set by the two SetUISecondaryHand... methods. The cross section menu's return slot reads it
    /// to decide whether to go back to the external viewer layout or the sandbox layout.
    /// </summary>
    bool _isExternalViewer;

    /// <summary>
    /// One-based counters used only for the label text. NextPage and PreviousPage reset the camera
    /// counter to 1 because the controller is sent to camera index 0.
    /// </summary>
    int _currentPage = 1;
    int _currentCamera = 1;
    /// <summary>
    /// Filled by the CheckPageChangePossibility and CheckCameraChangePossibility callbacks.
    /// ValidateMenu uses them to ignore a navigation press, and SetButtonState uses them to show
    /// Disabled.
    /// </summary>
    bool _isPreviousPagePossible;
    bool _isNextPagePossible;
    bool _isPreviousCameraPossible;
    bool _isNextCameraPossible;
    #endregion

    #region Public Methods

    /// <summary>
    /// Is Menu Open
    /// </summary>
    public bool IsMenuOpen { get { return _state != SecondaryHandState.MenuClosed; } }

    /// <summary>
    /// Init UISecondaryHandMenu
    /// </summary>
    public void Init()
    {
        _controlerPreview = ControlerPreview.Instance;
        // Scales the canvas down to a size that fits the VR scene. Init must run before Update,
        // because Update dereferences _head, _animator and the text panels created here.
        transform.localScale = Vector3.one * 0.0005f;
        _head = VRManager.Instance.VrController.Head.transform;
        _state = SecondaryHandState.MenuClosed;
        _previousActiveSelector = _activeSelector = -1;
        _animator = gameObject.GetComponent<Animator>();
        // Subscribes the secondary controller's release events for each headset. On Vive the
        // thumbstick click and index trigger both validate. On Oculus Rift and Rift S the index
        // trigger validates and A, B and the middle trigger go back. The other headset types get
        // no subscriptions here, so on them validate and back happen only through the public
        // ValidateMenu, PressButtonVRStep and BackMenuEvent.
        switch (VRManager.Instance.CurrentHeadset)
        {
            case HeadsetType.Vive:
                VRManager.Instance.VrController.m_thumbstickSecondaryControllerOnPressUp += ValidateMenuEvent;
                VRManager.Instance.VrController.m_buttonASecondaryControllerOnPressUp += BackMenuEvent;
                VRManager.Instance.VrController.m_indexTriggerSecondaryControllerOnPressUp += ValidateMenuEvent;

                break;
            case HeadsetType.OculusRift:
            case HeadsetType.OculusRiftS:
                VRManager.Instance.VrController.m_indexTriggerSecondaryControllerOnPressUp += ValidateMenuEvent;
                VRManager.Instance.VrController.m_buttonASecondaryControllerOnPressUp += BackMenuEvent;
                VRManager.Instance.VrController.m_buttonBSecondaryControllerOnPressUp += BackMenuEvent;
                VRManager.Instance.VrController.m_mediusTriggerSecondaryControllerOnPressUp += BackMenuEvent;
                break;
            case HeadsetType.OculusQuest:
                break;
            case HeadsetType.OculusQuest2:
                break;
            case HeadsetType.Emulated:
                break;
            case HeadsetType.None:
                break;
            default:
                break;
        }

        // Both floating panels are instantiated at this point and start hidden. The Display...
        // methods later show only the panel that belongs to the current layout.
        InitTextInfoForPreview();
        InitTextInfoForExternalViewer();

        // Activates the parent object of one button in each of the five lists, so every layout's
        // button container is active once Init finishes.
        _buttonsClassicMenu[(int)ButtonClassicMenu.Previous].transform.parent.gameObject.SetActive(true);
        _buttonsCrossSectionMenu[(int)ButtonCrossSectionMenu.XAxis].transform.parent.gameObject.SetActive(true);
        _buttonsSandboxMenu[(int)ButtonSandBoxMenu.RulerMode].transform.parent.gameObject.SetActive(true);
        _buttonsExternalViewerMenu[(int)ButtonExternalViewerMenu.RulerMode].transform.parent.gameObject.SetActive(true);
        _buttonsPagesAndCamerasMenu[(int)ButtonPagesAndCamerasMenu.PreviousCamera].transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Update UISecondaryHandMenu
    /// </summary>
    public void Update()
    {
        // The menu runs only while a model scene is loaded. If the scene is not 3D, or the
        // secondary hand is holding an object or using the laser, the else branch closes any open
        // menu.
        if (ModelPreview.Instance.Scene != null)
        {
            if (ModelPreview.Instance.Scene.IsScene3D() && !VRManager.Instance.HasSecondaryHandObjectInHandActive() && !VRManager.Instance.HasSecondaryHandLaserSelectionActive())
            {
                // Aims the forward axis along the line from the head through the menu, so the
                // canvas face is turned toward the viewer every frame.
                transform.LookAt(transform.position + (transform.position - _head.position));

                // Puts the menu above the hand's parent object on the world Y axis: 60 units for
                // Vive and 140 units for every other headset.
                if (VRManager.Instance.CurrentHeadset == HeadsetType.Vive)
                    transform.position = transform.parent.position + new Vector3(0, 60, 0);
                else transform.position = transform.parent.position + new Vector3(0, 140, 0);

                // A zero axis means the stick is centred. That value both closes the menu and
                // blocks reopening it.
                Vector2 axis = VRManager.Instance.GetAxis(AbstractVRController.HandType.SecondaryHand);

                // Tilting the stick opens a closed menu on the first frame it moves. After that,
                // ChangeActiveSelector reruns only when the sector differs from the previous
                // frame, which stops the button animators from being reset every frame.
                if (_state != SecondaryHandState.SubMenuOpened && axis != Vector2.zero)
                {
                    if (_state == SecondaryHandState.MenuClosed)
                        OpenMenu();
                    ComputeActiveSelector(axis);
                    if (_previousActiveSelector != _activeSelector)
                    {
                        ChangeActiveSelector();
                    }
                    _previousActiveSelector = _activeSelector;
                }
                //Close menu
                if (axis == Vector2.zero && _state == SecondaryHandState.MenuOpened && _currentMenuOpen != SecondaryHandMenuType.CrossSection)
                {
                    // Releasing the stick closes the menu, except in the cross section layout,
                    // which stays open until its return slot or a back press. A menu in
                    // SubMenuOpened is also left open.
                    CloseMenu();
                }
            }
            else
            {
                if (_state != SecondaryHandState.MenuClosed)
                {
                    CloseMenu();
                }
            }
        }


    }
    #endregion

    #region Event listeners
    void ComputeActiveSelector(Vector2 joystickPos)
    {
        // The stick angle relative to Vector2.down rotates the pointer graphic and is then mapped
        // to a sector. Because every menu type is listed in the first condition, all layouts use
        // the eight 45-degree sectors.
        float angle = Utils.Angle(joystickPos, Vector2.down);
        _joystickPointer.localEulerAngles = Vector3.forward * angle;

        if (_currentMenuOpen == SecondaryHandMenuType.PreviewClassic || _currentMenuOpen == SecondaryHandMenuType.SandBox || _currentMenuOpen == SecondaryHandMenuType.CrossSection || _currentMenuOpen == SecondaryHandMenuType.ExternalViewer || _currentMenuOpen == SecondaryHandMenuType.PagesAndCameras)
        {
            // Sectors are 45 degrees wide and centred on multiples of 45 degrees. For example, -45
            // maps to slot 0, 90 maps to slot 5 and 0 maps to slot 7. A shared boundary goes to
            // the branch tested first, so -67.5 gives slot 0 and not slot 1.
            if (angle >= -67.5f && angle <= -22.5f)
            {
                _activeSelector = 0;
            }
            else if (angle >= -112.5f && angle <= -67.5)
            {
                _activeSelector = 1;
            }
            else if (angle >= -157.5f && angle <= -112.5f)
            {
                _activeSelector = 2;
            }
            else if ((angle >= -180 && angle <= -157.5f) || (angle <= 180 && angle >= 157.5f))
            {
                _activeSelector = 3;
            }
            else if (angle <= 157.5f && angle >= 112.5f)
            {
                _activeSelector = 4;
            }
            else if (angle <= 112.5f && angle >= 67.5f)
            {
                _activeSelector = 5;
            }
            else if (angle >= 22.5f && angle <= 67.5f)
            {
                _activeSelector = 6;
            }
            else if (angle >= -22.5f && angle <= 22.5f)
            {
                _activeSelector = 7;
            }
            else
            {
                _activeSelector = -1;
            }
        }
        else if (_currentMenuOpen == SecondaryHandMenuType.CrossSection)
        {
            if (angle >= -130f && angle <= -90f)
            {
                _activeSelector = 0;
            }
            else if (angle >= -180 && angle <= -130f)
            {
                _activeSelector = 1;
            }
            else if (angle >= 130f && angle <= 180)
            {
                _activeSelector = 2;
            }
            else if (angle >= 90f && angle <= 130f)
            {
                _activeSelector = 3;
            }
            else if (angle >= -30f && angle <= 30f)
            {
                _activeSelector = 4;
            }
        }
    }

    /// <summary>
    /// Resets both selectors to -1 before ChangeActiveSelector. With no index equal to -1, every
    /// button in the current layout returns to Unselect.
    /// </summary>
    void CloseMenu()
    {
        _animator.SetTrigger("CloseVRMenu");
        _state = SecondaryHandState.MenuClosed;
        _previousActiveSelector = _activeSelector = -1;
        ChangeActiveSelector();
    }

    /// <summary>
    /// Only fires the opening animation and sets the state. The caller chooses the layout
    /// beforehand through "MenuType" and _currentMenuOpen.
    /// </summary>
    void OpenMenu()
    {
        _animator.SetTrigger("OpenVRMenu");
        _state = SecondaryHandState.MenuOpened;
    }

    void OpenPreviewClassicMenu()
    {
        // Each Open...Menu method sets the Animator layout index, records the layout and re-fires
        // the open trigger. It then shows the floating panel that belongs to that layout and hides
        // the other one.
        _animator.SetInteger("MenuType", 0);
        _currentMenuOpen = SecondaryHandMenuType.PreviewClassic;
        OpenMenu();
        DisplayCurrentPOITextInfo(true);
    }

    void OpenSandboxMenu()
    {
        _animator.SetInteger("MenuType", 1);
        _currentMenuOpen = SecondaryHandMenuType.SandBox;
        OpenMenu();
        DisplayCurrentPOITextInfo(false);
    }

    void OpenCrossSectionMenu()
    {
        _animator.SetInteger("MenuType", 2);
        _currentMenuOpen = SecondaryHandMenuType.CrossSection;
        OpenMenu();
    }

    void OpenExternalViewerMenu()
    {
        _animator.SetInteger("MenuType", 3);
        _currentMenuOpen = SecondaryHandMenuType.ExternalViewer;
        OpenMenu();
        DisplayCurrentPOITextInfo(false);
        DisplayCurrentPageAndCameraTextInfo(false);
    }

    void OpenPagesAndCamerasMenu()
    {
        _animator.SetInteger("MenuType", 4);
        _currentMenuOpen = SecondaryHandMenuType.PagesAndCameras;
        OpenMenu();
        DisplayCurrentPageAndCameraTextInfo(true);
        // Refreshes the label from the current counters each time this layout opens.
        SetPageAndCameraNb();
    }

    /// <summary>
    /// Walks indices 0 to the classic list's count for every layout and lets SetButtonState
    /// bounds-check the other lists. The selected index gets Activate while a sub menu is open,
    /// otherwise Select, and all others get Unselect.
    /// </summary>
    void ChangeActiveSelector()
    {
        for (int i = 0; i < _buttonsClassicMenu.Count; i++)
        {
            StateMenuButton state = StateMenuButton.Unselect;

            if (i == _activeSelector)
            {
                state = (_state == SecondaryHandState.SubMenuOpened) ? StateMenuButton.Activate : StateMenuButton.Select;
            }
            SetButtonState(i, state);

            // In the classic layout, the Previous and Home slots, and the Next slot when
            // activated, schedule a return to Select. The check uses the active button, so the
            // coroutine starts for every index, but WaitAndSetState applies it only to the index
            // still equal to _activeSelector half a second later.
            if (_currentMenuOpen == SecondaryHandMenuType.PreviewClassic)
            {
                // When _activeSelector is -1 this cast gives a value that matches no named button,
                // so nothing is scheduled.
                ButtonClassicMenu button = (ButtonClassicMenu)_activeSelector;
                if ((state == StateMenuButton.Activate && button == ButtonClassicMenu.Next) ||
                    button == ButtonClassicMenu.Previous || button == ButtonClassicMenu.Home)
                {
                    WaitAndSetButtonState(i, StateMenuButton.Select);
                }
            }
        }

    }

    /// <summary>
    /// Sends the state to the Animator of button nbButton in the list for the current layout. The
    /// classic branch checks only for null, while the other branches also compare the index with
    /// the list count.
    /// </summary>
    void SetButtonState(int nbButton, StateMenuButton state)
    {
        if (_currentMenuOpen == SecondaryHandMenuType.PreviewClassic && _buttonsClassicMenu[nbButton] != null)
        {

            _buttonsClassicMenu[nbButton].GetComponent<Animator>().SetInteger("State", (int)state);
        }
        else if (_currentMenuOpen == SecondaryHandMenuType.SandBox)
        {
            if (nbButton < _buttonsSandboxMenu.Count && _buttonsSandboxMenu[nbButton] != null)
            {
                _buttonsSandboxMenu[nbButton].GetComponent<Animator>().SetInteger("State", (int)state);
            }
        }
        else if (_currentMenuOpen == SecondaryHandMenuType.CrossSection)
        {
            if (_buttonsCrossSectionMenu[nbButton] != null)
            {
                if (nbButton < _buttonsCrossSectionMenu.Count)
                {
                    _buttonsCrossSectionMenu[nbButton].GetComponent<Animator>().SetInteger("State", (int)state);
                }
            }
        }
        else if (_currentMenuOpen == SecondaryHandMenuType.ExternalViewer)
        {
            if (nbButton < _buttonsExternalViewerMenu.Count)
            {
                _buttonsExternalViewerMenu[nbButton].GetComponent<Animator>().SetInteger("State", (int)state);
            }
        }
        else if (_currentMenuOpen == SecondaryHandMenuType.PagesAndCameras)
        {
            if (_buttonsPagesAndCamerasMenu[nbButton] != null && nbButton < _buttonsPagesAndCamerasMenu.Count)
            {
                // Indices 1, 5, 2 and 4 are PreviousCamera, NextCamera, PreviousPage and NextPage.
                // When the matching flag is false the button shows Disabled whatever state was
                // requested, for example on the first page, where PreviousPage is always drawn
                // greyed out.
                if ((nbButton == 1 && !_isPreviousCameraPossible) || (nbButton == 5 && !_isNextCameraPossible)
                    || (nbButton == 2 && !_isPreviousPagePossible) || (nbButton == 4 && !_isNextPagePossible))
                {
                    state = StateMenuButton.Disabled;
                }
                _buttonsPagesAndCamerasMenu[nbButton].GetComponent<Animator>().SetInteger("State", (int)state);
            }
        }
    }

    /// <summary>
    /// Delays a state change through a coroutine so the Activate animation of a one-shot button can
    /// play before it reverts.
    /// </summary>
    void WaitAndSetButtonState(int nbButton, StateMenuButton state)
    {
        StartCoroutine(WaitAndSetState(nbButton, state));
    }

    IEnumerator WaitAndSetState(int selectorNB, StateMenuButton state)
    {
        yield return new WaitForSeconds(0.5f);
        // The state is applied only if the same slot is still selected after the wait. If the user
        // has moved to another sector, the newer highlight is left in place.
        if (selectorNB == _activeSelector)
            SetButtonState(selectorNB, state);
    }
    #endregion

    #region Text Info
    void InitTextInfoForPreview()
    {
        // Creates the point-of-interest panel from its prefab, initialises its placement, and
        // hides it until the classic layout is shown.
        _currentPoiTextInfo = Instantiate(_currentPOIPrefab).GetComponent<CurrentPOIVR>();
        SetPositionWithSecondaryHandPreview();
        DisplayCurrentPOITextInfo(false);
    }

    /// <summary>
    /// Display Current POI Text Info
    /// </summary>
    public void DisplayCurrentPOITextInfo(bool display)
    {
        _currentPoiTextInfo.gameObject.SetActive(display);
    }

    /// <summary>
    /// Set Position With Secondary Hand
    /// </summary>
    public void SetPositionWithSecondaryHandPreview()
    {
        _currentPoiTextInfo.Init();
    }

    /// <summary>
    /// Set Current POI Info
    /// </summary>
    public void SetCurrentPOIInfo(ModelScenePOI poi, int indexPoi)
    {
        _currentPoiTextInfo.SetCurrentPOI(poi, indexPoi);
        SetMediaNb(poi);
    }

    /// <summary>
    /// Badge count is one for a non-empty localised description plus the number of medias. For
    /// example, a description and two medias give "3". A point of interest with no marker model
    /// gives 0.
    /// </summary>
    void SetMediaNb(ModelScenePOI poi)
    {
        int nb = 0;

        if (poi.m_sceneMarkerModel != null && !string.IsNullOrEmpty(LangManager.Instance.GetString(poi.m_sceneMarkerModel.CheckPOIDescription())))
        {
            nb += 1;
        }
        if (poi.m_sceneMarkerModel != null)
        {
            nb += poi.m_sceneMarkerModel.CheckPOIMedias().Count;
        }

        // At zero the badge's parent is hidden instead of showing "0".
        if (nb > 0)
        {
            _currentMediaNb.text = nb.ToString();
            _currentMediaNb.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _currentMediaNb.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Set Current POI Progress Bar
    /// </summary>
    /// <param name="value"></param>
    public void SetCurrentPOIProgressBar(float value)
    {
        // Passes the progress value straight to the point-of-interest panel.
        _currentPoiTextInfo.SetProgressBarValue(value);
    }

    /// <summary>
    /// Same pattern as InitTextInfoForPreview, for the page and camera panel used by the external
    /// viewer layouts.
    /// </summary>
    void InitTextInfoForExternalViewer()
    {
        _currentPageAndCameraVRTextInfo = Instantiate(_currentPageAndCameraVRPrefab).GetComponent<CurrentPageAndCameraVR>();
        SetPositionWithSecondaryHandExternalViewer();
        DisplayCurrentPageAndCameraTextInfo(false);
    }

    /// <summary>
    /// Builds a label from two localised words and the one-based counters. With _currentPage 2 and
    /// _currentCamera 3 it reads the page word, " 2 - ", the camera word and " 3".
    /// </summary>
    void SetPageAndCameraNb()
    {
        _currentPageAndCameraVRTextInfo.SetCurrentPageAndCamera(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Page") + " " + _currentPage + " - " + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Camera") + " " + _currentCamera);
    }

    /// <summary>
    /// Display Current Page And Camera Text Info
    /// </summary>
    void DisplayCurrentPageAndCameraTextInfo(bool display)
    {
        _currentPageAndCameraVRTextInfo.gameObject.SetActive(display);
    }

    /// <summary>
    /// Set Position With Secondary Hand External Viewer
    /// </summary>
    public void SetPositionWithSecondaryHandExternalViewer()
    {
        _currentPageAndCameraVRTextInfo.Init();
    }

    #endregion

    #region On Click Logic
    /// <summary>
    /// Validate press from the controller, acting only while the player is in the 3D scene. If a
    /// sub menu is open it goes back first, then stops the ruler or exploded view in the sandbox
    /// layout, or the cross section in the cross section layout. _currentMenuOpen is checked after
    /// BackMenu because BackMenu does not change it.
    /// </summary>
    void ValidateMenuEvent()
    {
        if (AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D)
        {
            if (_state == SecondaryHandState.SubMenuOpened)
            {
                BackMenu();
                if (_currentMenuOpen == SecondaryHandMenuType.SandBox)
                {
                    if (_controlerPreview.IsRulerModuleActive())
                    {
                        _controlerPreview.StopRulerSandboxMode();
                    }
                    if (_controlerPreview.IsExplodedViewModuleActive())
                    {
                        _controlerPreview.StopExplodedViewSandboxModule();
                    }
                }
                if (_currentMenuOpen == SecondaryHandMenuType.CrossSection)
                {
                    if (_controlerPreview.IsCrossSectionModuleActive())
                    {
                        _controlerPreview.StopCrossSectionSandboxModule();
                    }
                }
            }
            else if (_state == SecondaryHandState.MenuOpened)
                ValidateMenu();
        }
    }

    /// <summary>
    /// Public back action without the 3D-scene check that BackMenuEvent applies.
    /// </summary>
    public void PressButtonVRStep()
    {
        if (_state == SecondaryHandState.SubMenuOpened)
            BackMenu();
    }

    /// <summary>
    /// Runs the action of the highlighted slot. Nothing happens unless the menu is open with a
    /// valid slot selected.
    /// </summary>
    public void ValidateMenu()
    {
        if (_state == SecondaryHandState.MenuOpened && _activeSelector != -1)
        {
            // Switching to SubMenuOpened before ChangeActiveSelector makes the pressed button play
            // Activate. Each case then either moves back to MenuOpened for an instant action or
            // stays in SubMenuOpened so the selection stays frozen.
            _state = SecondaryHandState.SubMenuOpened;
            ChangeActiveSelector();
            if (_currentMenuOpen == SecondaryHandMenuType.PreviewClassic)
            {
                if (_activeSelector < _buttonsClassicMenu.Count)
                {
                    switch ((ButtonClassicMenu)_activeSelector)
                    {
                        // Sandbox, Previous, Next and Replay are instant and return to MenuOpened.
                        // Media, Pois, Options and Home leave the menu in SubMenuOpened while
                        // their panel or action runs.
                        case ButtonClassicMenu.Sandbox:
                            _state = SecondaryHandState.MenuOpened;
                            Messenger.Broadcast("_ON_CLICK_START_STOP_SANDBOX_BUTTON_");
                            OpenSandboxMenu();
                            break;
                        case ButtonClassicMenu.Previous:
                            _state = SecondaryHandState.MenuOpened;
                            Messenger.Broadcast("_ON_CLICK_PREVIOUSPOI_BUTTON_");
                            break;
                        case ButtonClassicMenu.Media:
                            ViewPreview.Instance.OpenCloseMenuMediasVR(true);
                            break;
                        case ButtonClassicMenu.Pois:
                            ViewPreview.Instance.OpenCloseMenuPoisVR(true);
                            break;
                        case ButtonClassicMenu.Options:
                            ViewPreview.Instance.OpenCloseMenuOptionsVR(true);
                            break;
                        case ButtonClassicMenu.Next:
                            _state = SecondaryHandState.MenuOpened;
                            Messenger.Broadcast("_ON_CLICK_NEXTPOI_BUTTON_");
                            break;
                        case ButtonClassicMenu.Replay:
                            _state = SecondaryHandState.MenuOpened;
                            break;
                        default:
                            break;
                        case ButtonClassicMenu.Home:
                            Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE");
                            break;
                    }
                }
            }
            else if (_currentMenuOpen == SecondaryHandMenuType.SandBox)
            {
                if (_activeSelector < _buttonsSandboxMenu.Count)
                {
                    // In the sandbox, cross section, external viewer and pages layouts the state
                    // returns to MenuOpened first. Only toggles that start a tool or open a panel
                    // switch it back to SubMenuOpened.
                    _state = SecondaryHandState.MenuOpened;

                    switch ((ButtonSandBoxMenu)_activeSelector)
                    {

                        case ButtonSandBoxMenu.ReturnClassicMenu:
                            VRManager.Instance.ResetFloorAndCeilingTransparency();
                            Messenger.Broadcast("_ON_CLICK_START_STOP_SANDBOX_BUTTON_");
                            OpenPreviewClassicMenu();
                            _controlerPreview.ResetAssembly();
                            break;
                        case ButtonSandBoxMenu.RulerMode:
                            // Ruler and exploded view are toggles. Starting one locks the menu in
                            // SubMenuOpened, and a later validate press in ValidateMenuEvent goes
                            // back and stops the tool.
                            if (_controlerPreview.IsRulerModuleActive())
                            {
                                _controlerPreview.StopRulerSandboxMode();
                                _state = SecondaryHandState.MenuOpened;
                            }
                            else
                            {
                                _state = SecondaryHandState.SubMenuOpened;
                                _controlerPreview.SwitchToRulerSandboxMode();
                                _controlerPreview.StartNewRulerSandBoxModule();

                            }
                            break;
                        case ButtonSandBoxMenu.ExplodedModule:
                            if (_controlerPreview.IsExplodedViewModuleActive())
                            {
                                _controlerPreview.StopExplodedViewSandboxModule();
                                _state = SecondaryHandState.MenuOpened;

                            }
                            else
                            {
                                _state = SecondaryHandState.SubMenuOpened;
                                _controlerPreview.SwitchToExplodedViewMode();
                            }

                            break;
                        // Opens the cross section layout. Update keeps that layout open after the
                        // stick is released.
                        case ButtonSandBoxMenu.CrossSectionModule:
                            OpenCrossSectionMenu();
                            _controlerPreview.SwitchToCrossSectionMode();

                            break;
                        case ButtonSandBoxMenu.Options:
                            _state = SecondaryHandState.SubMenuOpened;
                            ViewPreview.Instance.OpenCloseMenuOptionsVR(true);
                            break;
                        case ButtonSandBoxMenu.ResetTransform:
                            _controlerPreview.ResetAssembly();
                            break;
                        case ButtonSandBoxMenu.ResetRuler:
                            _controlerPreview.CancelRulerSandBoxModule();
                            _controlerPreview.RemoveAllRulers();
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (_currentMenuOpen == SecondaryHandMenuType.CrossSection)
            {
                if (_activeSelector < _buttonsCrossSectionMenu.Count)
                {
                    _state = SecondaryHandState.MenuOpened;
                    switch ((ButtonCrossSectionMenu)_activeSelector)
                    {

                        case ButtonCrossSectionMenu.XAxis:
                            _controlerPreview.ChangeCrossSectionAxis(new Vector3(1, 0, 0));
                            break;
                        case ButtonCrossSectionMenu.YAxis:
                            _controlerPreview.ChangeCrossSectionAxis(new Vector3(0, 1, 0));
                            break;
                        case ButtonCrossSectionMenu.ZAxis:
                            _controlerPreview.ChangeCrossSectionAxis(new Vector3(0, 0, 1));
                            break;
                        case ButtonCrossSectionMenu.Inverse:
                            _controlerPreview.ChangeCrossSectionInverse();
                            break;
                        case ButtonCrossSectionMenu.Reset:
                            _controlerPreview.ResetAndDisableCrossSectionModule();
                            break;
                        // Goes back to whichever layout started the cross section, based on
                        // _isExternalViewer.
                        case ButtonCrossSectionMenu.ReturnSandboxMenu:
                            if (_isExternalViewer)
                            {
                                OpenExternalViewerMenu();
                            }
                            else
                            {
                                OpenSandboxMenu();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (_currentMenuOpen == SecondaryHandMenuType.ExternalViewer)
            {
                if (_activeSelector < _buttonsExternalViewerMenu.Count)
                {
                    _state = SecondaryHandState.MenuOpened;
                    switch ((ButtonExternalViewerMenu)_activeSelector)
                    {
                        // Records the external viewer as the previous mode, then reloads the
                        // active scene.
                        case ButtonExternalViewerMenu.Home:
                            My3DplayerManager.Instance.PreviousMode = UserMode.ExternalViewer;
                            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                            break;
                        case ButtonExternalViewerMenu.RulerMode:
                            if (_controlerPreview.IsRulerModuleActive())
                            {
                                _controlerPreview.StopRulerSandboxMode();
                                _state = SecondaryHandState.MenuOpened;
                            }
                            else
                            {
                                _state = SecondaryHandState.SubMenuOpened;
                                _controlerPreview.SwitchToRulerSandboxMode();
                                _controlerPreview.StartNewRulerSandBoxModule();

                            }
                            break;
                        case ButtonExternalViewerMenu.ExplodedModule:
                            Debug.Log(_controlerPreview.IsExplodedViewModuleActive());
                            if (_controlerPreview.IsExplodedViewModuleActive())
                            {
                                _controlerPreview.StopExplodedViewSandboxModule();

                                _state = SecondaryHandState.MenuOpened;

                            }
                            else
                            {
                                _state = SecondaryHandState.SubMenuOpened;
                                _controlerPreview.SwitchToExplodedViewMode();
                            }
                            break;
                        case ButtonExternalViewerMenu.CrossSectionModule:
                            OpenCrossSectionMenu();
                            _controlerPreview.SwitchToCrossSectionMode();
                            break;
                        case ButtonExternalViewerMenu.Options:
                            _state = SecondaryHandState.SubMenuOpened;
                            ViewPreview.Instance.OpenCloseMenuOptionsVR(true);
                            break;
                        // Opening the pages layout sets SubMenuOpened. OpenMenu inside it then
                        // sets MenuOpened again, so the stick keeps selecting in the new layout.
                        case ButtonExternalViewerMenu.PagesAndCameras:
                            _state = SecondaryHandState.SubMenuOpened;
                            OpenPagesAndCamerasMenu();
                            break;
                        // Resets the model through ModelPreview's default state instead of the
                        // controller's ResetAssembly used in the sandbox.
                        case ButtonExternalViewerMenu.ResetTransform:
                            ResetAssembly();
                            break;
                        case ButtonExternalViewerMenu.ResetRuler:
                            _controlerPreview.CancelRulerSandBoxModule();
                            _controlerPreview.RemoveAllRulers();
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (_currentMenuOpen == SecondaryHandMenuType.PagesAndCameras)
            {
                if (_activeSelector < _buttonsPagesAndCamerasMenu.Count)
                {
                    _state = SecondaryHandState.MenuOpened;
                    switch ((ButtonPagesAndCamerasMenu)_activeSelector)
                    {
                        case ButtonPagesAndCamerasMenu.PreviousPage:
                            // Each navigation press is ignored when its possibility flag is false,
                            // which matches the Disabled look set in SetButtonState.
                            if (_isPreviousPagePossible)
                            {
                                PreviousPage();
                            }
                            break;
                        case ButtonPagesAndCamerasMenu.NextPage:
                            if (_isNextPagePossible)
                            {
                                NextPage();
                            }
                            break;
                        case ButtonPagesAndCamerasMenu.PreviousCamera:
                            if (_isPreviousCameraPossible)
                            {
                                PreviousCamera();
                            }
                            break;
                        case ButtonPagesAndCamerasMenu.NextCamera:
                            if (_isNextCameraPossible)
                            {
                                NextCamera();
                            }
                            break;
                        case ButtonPagesAndCamerasMenu.ReturnExternalViewerMenu:
                            OpenExternalViewerMenu();
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Back press from the controller, acting only on an open sub menu in the 3D scene.
    /// </summary>
    public void BackMenuEvent()
    {
        if (_state == SecondaryHandState.SubMenuOpened && AbstractControler.CurrentPlayerState == GlobalPlayerState.Scene3D)
            BackMenu();
    }

    void BackMenu()
    {
        if (_state == SecondaryHandState.SubMenuOpened)
        {
            // Closes every VR panel first. If the stick is still tilted the menu stays open and
            // the highlight is refreshed, otherwise the menu closes completely.
            ViewPreview.Instance.CloseAllMenuVR();
            if (VRManager.Instance.GetAxis(AbstractVRController.HandType.SecondaryHand) != Vector2.zero)
            {
                _state = SecondaryHandState.MenuOpened;
                ChangeActiveSelector();
            }
            else
            {
                _state = SecondaryHandState.MenuClosed;
                CloseMenu();
            }
        }
    }
    #endregion

    #region Menu button action
    /// <summary>
    /// Switches to the classic preview layout without firing the open trigger, so the menu appears
    /// with this layout the next time the stick moves.
    /// </summary>
    public void SetUISecondaryHandForPreview()
    {
        _animator.SetInteger("MenuType", 0);
        _currentMenuOpen = SecondaryHandMenuType.PreviewClassic;
        _isExternalViewer = false;

        DisplayCurrentPOITextInfo(true);
        DisplayCurrentPageAndCameraTextInfo(false);
    }

    /// <summary>
    /// Switches to external viewer mode, broadcasts the sandbox start/stop message, and points the
    /// controller at page 0 and camera 0. It then asks the controller for the page and camera
    /// possibility flags through the callbacks.
    /// </summary>
    public void SetUISecondaryHandForExternalViewer()
    {
        Messenger.Broadcast("_ON_CLICK_START_STOP_SANDBOX_BUTTON_");
        _animator.SetInteger("MenuType", 3);
        _currentMenuOpen = SecondaryHandMenuType.ExternalViewer;
        _isExternalViewer = true;
        DisplayCurrentPageAndCameraTextInfo(false);
        DisplayCurrentPOITextInfo(false);
        _controlerPreview.OpenPageWithIndex(0);
        _controlerPreview.ChangeCameraWithThisIndexInCurrentPage(0);
        _controlerPreview.CheckCameraChangePossibility(CheckCameraChangePossibility);
        _controlerPreview.CheckPageChangePossibility(CheckPageChangePossibility);
    }

    /// <summary>
    /// Tuple callback where Item1 is the previous-page flag and Item2 is the next-page flag.
    /// CheckCameraChangePossibility uses the same layout for cameras.
    /// </summary>
    void CheckPageChangePossibility((bool, bool) possibilities)
    {
        _isPreviousPagePossible = possibilities.Item1;
        _isNextPagePossible = possibilities.Item2;
    }

    /// <summary>
    /// Moves one page forward and resets to the first camera of that page, then updates the flags,
    /// counters and label. For example, page 2 with camera 3 becomes page 3 with camera 1.
    /// </summary>
    void NextPage()
    {
        _controlerPreview.OpenPageWithAdding(1);
        _controlerPreview.ChangeCameraWithThisIndexInCurrentPage(0);
        _controlerPreview.CheckPageChangePossibility(CheckPageChangePossibility);
        _controlerPreview.CheckCameraChangePossibility(CheckCameraChangePossibility);
        _currentPage++;
        _currentCamera = 1;
        SetPageAndCameraNb();
    }

    /// <summary>
    /// Mirror of NextPage. From page 3 with camera 2 it moves to page 2 with camera 1.
    /// </summary>
    void PreviousPage()
    {
        _controlerPreview.OpenPageWithAdding(-1);
        _controlerPreview.ChangeCameraWithThisIndexInCurrentPage(0);
        _controlerPreview.CheckPageChangePossibility(CheckPageChangePossibility);
        _controlerPreview.CheckCameraChangePossibility(CheckCameraChangePossibility);
        _currentPage--;
        _currentCamera = 1;
        SetPageAndCameraNb();
    }

    void CheckCameraChangePossibility((bool, bool) possibilities)
    {
        _isPreviousCameraPossible = possibilities.Item1;
        _isNextCameraPossible = possibilities.Item2;
    }

    /// <summary>
    /// Moves within the current page and leaves the page counter alone. For example, camera 1
    /// becomes camera 2.
    /// </summary>
    void NextCamera()
    {
        _controlerPreview.ChangeCameraWithAddingInCurrentPage(1);
        _controlerPreview.CheckCameraChangePossibility(CheckCameraChangePossibility);
        _currentCamera++;
        SetPageAndCameraNb();
    }

    /// <summary>
    /// Mirror of NextCamera. It decrements the camera counter and rechecks only the camera flags.
    /// </summary>
    void PreviousCamera()
    {
        _controlerPreview.ChangeCameraWithAddingInCurrentPage(-1);
        _controlerPreview.CheckCameraChangePossibility(CheckCameraChangePossibility);
        _currentCamera--;
        SetPageAndCameraNb();
    }

    /// <summary>
    /// Used by the external viewer layout's reset slot, which restores the model's default element
    /// parameters.
    /// </summary>
    void ResetAssembly()
    {
        ModelPreview.Instance.InitObject3DElementsParametersWithDefaultState();
    }

    #endregion

}
