// Stand-in for the project's customised old Runtime Transform Gizmo (RuntimeGizmos.PersonalizedOldTransformGizmo) used by the step editor's animation panel: shows axis handles on one target; clicking a handle selects that axis (AnimationPanelViewEditor.OnSelectAxisUI) and dragging it reports the distance moved or the angle turned (OnDragDistance / OnDragRotation); the panel moves the object itself.
using UnityEngine;

namespace RuntimeGizmos {
    public enum OldTransformType { Move, Rotate }
    public enum OldAxis { None, X, Y, Z, Local }
    public enum OldTransformSpace { Global, Local }

    public partial class PersonalizedOldTransformGizmo : MonoBehaviour {
        Transform _target;
        OldTransformType _type = OldTransformType.Move;
        OldAxis _axis = OldAxis.None;
        OldTransformSpace _space = OldTransformSpace.Global;
        bool _hasPersonalized;
        Vector3 _personalizedPosition;
        Vector3 _personalizedAxis;
        AnimationPanelViewEditor _panel;
        Camera _camera;

        bool _dragging;
        Vector3 _dragAxis;
        Vector3 _dragPivot;
        Vector3 _dragPlaneNormal;
        Vector3 _previousPoint;
        float _pendingDegrees;

        public void SetTarget(Transform target) {
            _target = target;
            _dragging = false;
        }

        public void SetTransformType(OldTransformType type) {
            _type = type;
            _dragging = false;
        }

        public void SetAxis(OldAxis axis) {
            _axis = axis;
            if (axis != OldAxis.Local) _hasPersonalized = false;
            _dragging = false;
        }

        // A personalised axis: through a world position, along a world direction.
        public void SetPersonalizedTarget(Vector3 position, Vector3 axisOrientation, bool isRotation) {
            _hasPersonalized = true;
            _personalizedPosition = position;
            _personalizedAxis = axisOrientation;
            _type = isRotation ? OldTransformType.Rotate : OldTransformType.Move;
            _dragging = false;
        }

        // Sets the space the X/Y/Z handles follow; forceReset also hides the gizmo (no target, no axis).
        public void ResetTransform(OldTransformSpace space, bool forceReset) {
            _space = space;
            _dragging = false;
            _pendingDegrees = 0f;
            if (forceReset) {
                _target = null;
                _axis = OldAxis.None;
                _hasPersonalized = false;
            }
        }

        Camera Cam() {
            if (_camera == null) _camera = GetComponent<Camera>();
            return _camera != null ? _camera : Camera.main;
        }

        AnimationPanelViewEditor Panel() {
            if (_panel == null) _panel = FindObjectOfType<AnimationPanelViewEditor>();
            return _panel;
        }

        Vector3 Pivot() {
            return _axis == OldAxis.Local && _hasPersonalized ? _personalizedPosition : _target.position;
        }

        Vector3 Direction(OldAxis axis) {
            bool local = _space == OldTransformSpace.Local;
            switch (axis) {
                case OldAxis.X: return local ? _target.right : Vector3.right;
                case OldAxis.Y: return local ? _target.up : Vector3.up;
                case OldAxis.Z: return local ? _target.forward : Vector3.forward;
                case OldAxis.Local: return _hasPersonalized ? _personalizedAxis.normalized : Vector3.zero;
                default: return Vector3.zero;
            }
        }

        ModelScene3DEditorAxe.TranslationMode ModeFor(OldAxis axis) {
            bool local = _space == OldTransformSpace.Local;
            switch (axis) {
                case OldAxis.X: return local ? ModelScene3DEditorAxe.TranslationMode.XLOCAL : ModelScene3DEditorAxe.TranslationMode.XGLOBAL;
                case OldAxis.Y: return local ? ModelScene3DEditorAxe.TranslationMode.YLOCAL : ModelScene3DEditorAxe.TranslationMode.YGLOBAL;
                case OldAxis.Z: return local ? ModelScene3DEditorAxe.TranslationMode.ZLOCAL : ModelScene3DEditorAxe.TranslationMode.ZGLOBAL;
                default: return ModelScene3DEditorAxe.TranslationMode.LOCALAXE;
            }
        }

        void Update() {
            Camera cam = Cam();
            if (cam == null || _target == null) { _dragging = false; return; }
            Vector3 mouse = Input.mousePosition;

            if (!_dragging && Input.GetMouseButtonDown(0)) {
                // with no axis chosen the three handles are shown; else only the chosen one
                OldAxis[] shown = _axis == OldAxis.None ? new[] { OldAxis.X, OldAxis.Y, OldAxis.Z } : new[] { _axis };
                Vector3 pivot = Pivot();
                Vector3[] dirs = new Vector3[shown.Length];
                for (int i = 0; i < shown.Length; i++) dirs[i] = Direction(shown[i]);
                int picked = GizmoHandles.Pick(cam, mouse, pivot, dirs);
                if (picked < 0) return;

                OldAxis axis = shown[picked];
                if (_axis == OldAxis.None) {
                    _axis = axis;
                    AnimationPanelViewEditor panel = Panel();
                    if (panel != null) panel.OnSelectAxisUI(ModeFor(axis));
                    if (_target == null) return;
                }
                _dragAxis = dirs[picked].normalized;
                _dragPivot = pivot;
                // moves slide on a plane that holds the axis; turns on the plane across the axis
                _dragPlaneNormal = _type == OldTransformType.Move ? GizmoHandles.MovePlaneNormal(cam, pivot, _dragAxis) : _dragAxis;
                _previousPoint = GizmoHandles.PointerOnPlane(cam, mouse, _dragPivot, _dragPlaneNormal);
                _pendingDegrees = 0f;
                _dragging = true;
                return;
            }

            if (!_dragging) return;
            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) {
                _dragging = false;
                return;
            }

            Vector3 point = GizmoHandles.PointerOnPlane(cam, mouse, _dragPivot, _dragPlaneNormal);
            if (point == Vector3.zero || _previousPoint == Vector3.zero) { _previousPoint = point; return; }
            AnimationPanelViewEditor editor = Panel();
            if (_type == OldTransformType.Move) {
                float distance = ExtVector3.MagnitudeInDirection(point - _previousPoint, _dragAxis);
                _previousPoint = point;
                if (Mathf.Abs(distance) > 1e-6f && editor != null) editor.OnDragDistance(distance);
            } else {
                _pendingDegrees += Vector3.SignedAngle(_previousPoint - _dragPivot, point - _dragPivot, _dragAxis);
                _previousPoint = point;
                // whole degrees are reported, the rest waits for the next frames
                float whole = (float)System.Math.Truncate(_pendingDegrees);
                if (whole != 0f && editor != null) {
                    _pendingDegrees -= whole;
                    editor.OnDragRotation(_dragAxis, whole);
                }
            }
        }

        void OnDisable() {
            _dragging = false;
        }
    }
}
