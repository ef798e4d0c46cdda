// Utils: the camera-control predicates of CameraManager, reading mouse and keys after My3DplayerManager.CameraControlType.
using UnityEngine;

// Mouse bindings (buttons: 0 left, 1 right, 2 middle). Rotation is on the left button in every type, as CameraManager expects
// (it picks the rotation pivot on a left click and ends the rotation when ChoiceKeyMouse.RotationClicking is released).
//                    my3Dviewer          SOLIDWORKS            ThreeDExperience
// rotation           left                left                  left
// translation        right               Ctrl + left           middle
// zoom drag          middle              middle                Ctrl + middle
// axis rotation      Ctrl + left         Alt + left            Alt + left
// focus on object    Alt + middle click  Alt + middle click    Alt + middle click
// zoom to area       Alt + right         Alt + right           Alt + right
// area selection     Shift + left        right (Shift adds,    right (Shift adds,
//                                        Ctrl toggles)         Ctrl toggles)
// scroll zoom        wheel               wheel                 wheel
// The external viewer's header tools (ControlerExternalViewer.CameraOption) pan, rotation, zoom and zoom to area put their
// action on the left button, which then starts nothing else; the multi-tools option keeps the bindings above.
public static partial class Utils {
    private struct MouseBinding {
        public int button;
        public bool ctrl, shift, alt;
        public MouseBinding(int button, bool ctrl = false, bool shift = false, bool alt = false) {
            this.button = button;
            this.ctrl = ctrl;
            this.shift = shift;
            this.alt = alt;
        }
    }

    private enum CameraAction { Rotation, Translation, Zoom, AxeRotation, Focus, SelectionZoom, SelectionObjects }

    // The action of the header tool chosen, or null for the multi-tools option (and outside the external viewer).
    private static CameraAction? HeaderTool() {
        if (!AbstractControler.IsExternalViewerMode) return null;
        switch (ControlerExternalViewer.Instance.CameraOption) {
            case ControlerExternalViewer.CameraOptions.Pan: return CameraAction.Translation;
            case ControlerExternalViewer.CameraOptions.Rotation: return CameraAction.Rotation;
            case ControlerExternalViewer.CameraOptions.Zoom: return CameraAction.Zoom;
            case ControlerExternalViewer.CameraOptions.SelectionZoom: return CameraAction.SelectionZoom;
            default: return null;
        }
    }

    // The left button without modifiers is the header tool's, when one is chosen.
    private static bool TakenByHeaderTool(CameraAction action) {
        CameraAction? tool = HeaderTool();
        MouseBinding b = GetBinding(action);
        return tool != null && tool != action && b.button == 0 && !b.ctrl && !b.shift && !b.alt;
    }

    private static MouseBinding GetBinding(CameraAction action) {
        if (HeaderTool() == action) return new MouseBinding(0);
        My3DplayerManager.CameraControlTypes type = My3DplayerManager.Instance != null ? My3DplayerManager.Instance.CameraControlType : My3DplayerManager.CameraControlTypes.SOLIDWORKS;
        switch (type) {
            case My3DplayerManager.CameraControlTypes.my3Dviewer:
                switch (action) {
                    case CameraAction.Rotation: return new MouseBinding(0);
                    case CameraAction.Translation: return new MouseBinding(1);
                    case CameraAction.Zoom: return new MouseBinding(2);
                    case CameraAction.AxeRotation: return new MouseBinding(0, ctrl: true);
                    case CameraAction.Focus: return new MouseBinding(2, alt: true);
                    case CameraAction.SelectionZoom: return new MouseBinding(1, alt: true);
                    default: return new MouseBinding(0, shift: true);
                }
            case My3DplayerManager.CameraControlTypes.ThreeDExperience:
                switch (action) {
                    case CameraAction.Rotation: return new MouseBinding(0);
                    case CameraAction.Translation: return new MouseBinding(2);
                    case CameraAction.Zoom: return new MouseBinding(2, ctrl: true);
                    case CameraAction.AxeRotation: return new MouseBinding(0, alt: true);
                    case CameraAction.Focus: return new MouseBinding(2, alt: true);
                    case CameraAction.SelectionZoom: return new MouseBinding(1, alt: true);
                    default: return new MouseBinding(1);
                }
            default:
                switch (action) {
                    case CameraAction.Rotation: return new MouseBinding(0);
                    case CameraAction.Translation: return new MouseBinding(0, ctrl: true);
                    case CameraAction.Zoom: return new MouseBinding(2);
                    case CameraAction.AxeRotation: return new MouseBinding(0, alt: true);
                    case CameraAction.Focus: return new MouseBinding(2, alt: true);
                    case CameraAction.SelectionZoom: return new MouseBinding(1, alt: true);
                    default: return new MouseBinding(1);
                }
        }
    }

    private static bool IsCtrl() {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    private static bool IsShift() {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }

    private static bool IsAlt() {
        return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
    }

    // The modifier keys held are exactly those of the binding.
    private static bool ModifiersMatch(MouseBinding b) {
        return IsCtrl() == b.ctrl && IsShift() == b.shift && IsAlt() == b.alt;
    }

    private static bool Starts(CameraAction action) {
        MouseBinding b = GetBinding(action);
        if (action == CameraAction.SelectionObjects && !b.ctrl && !b.shift && !b.alt) {
            // Shift (add) and Ctrl (toggle) are read by the selection itself.
            return Input.GetMouseButtonDown(b.button) && !IsAlt();
        }
        return Input.GetMouseButtonDown(b.button) && ModifiersMatch(b) && !TakenByHeaderTool(action);
    }

    private static bool Holds(CameraAction action) {
        return Input.GetMouseButton(GetBinding(action).button);
    }

    private static bool Stops(CameraAction action) {
        int button = GetBinding(action).button;
        return Input.GetMouseButtonUp(button) || !Input.GetMouseButton(button);
    }

    public static bool CameraControlRotationStart() { return Starts(CameraAction.Rotation) && !MoveModuleGrabsAPart(); }

    // The move module takes a left press on a part (MoveComponentModule.Update: the free grab drags it).
    private static bool MoveModuleGrabsAPart() {
        return AbstractControler.IsExternalViewerMode && ControlerExternalViewer.Instance.IsMoveComponentModuleActive()
            && AbstractView.AbstractInstance.Is3DClickable() && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition));
    }
    public static bool CameraControlRotationStop() { return Stops(CameraAction.Rotation); }

    public static bool CameraControlStartTranslation() { return Starts(CameraAction.Translation); }
    public static bool CameraControlTranslation() { return Holds(CameraAction.Translation); }
    public static bool CameraControlStopTranslation() { return Stops(CameraAction.Translation); }

    public static bool CameraControlStartAxeRotation() { return Starts(CameraAction.AxeRotation); }
    public static bool CameraControlAxeRotation() { return Holds(CameraAction.AxeRotation); }

    public static bool CameraControlClickDownZoom() { return Starts(CameraAction.Zoom); }
    public static bool CameraControlClickZoom() { return Holds(CameraAction.Zoom); }

    public static bool CameraControlRollZoom() {
        return Input.GetAxis("Mouse ScrollWheel") != 0f;
    }

    public static bool CameraControlFocusZoom() { return Starts(CameraAction.Focus); }

    public static bool CameraControlSelectionZoomStart() { return Starts(CameraAction.SelectionZoom); }
    // CameraManager doesn't remember that a zoom rectangle was started: its drag and end also need the binding's modifiers,
    // so that another drag of the same button (area selection) draws no zoom rectangle.
    public static bool CameraControlSelectionZoom() {
        MouseBinding b = GetBinding(CameraAction.SelectionZoom);
        return Input.GetMouseButton(b.button) && ModifiersMatch(b);
    }
    public static bool CameraControlSelectionZoomStop() {
        MouseBinding b = GetBinding(CameraAction.SelectionZoom);
        return Input.GetMouseButtonUp(b.button) && ModifiersMatch(b);
    }

    public static bool CameraControlSelectionObjectsStart() { return Starts(CameraAction.SelectionObjects); }
    public static bool CameraControlSelectionObjects() { return Holds(CameraAction.SelectionObjects); }
    public static bool CameraControlSelectionObjectsStop() { return Input.GetMouseButtonUp(GetBinding(CameraAction.SelectionObjects).button); }

    // A mouse button was released this frame: the manipulation in progress ends and the cursor goes back to the active tool's.
    public static bool CameraControlStopManipulation() {
        return Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2);
    }

    // Screen position of the mouse (this build has no touch screen, so every touch index reads the mouse).
    public static Vector2 MouseOrScreenTouchPosition(int touchIndex) {
        Vector3 p = Input.mousePosition;
        return new Vector2(p.x, p.y);
    }
}
