// Stand-in for the project's copy of the Runtime Transform Gizmo (RuntimeGizmos.TransformGizmo): keeps the selected targets, lets the pointer drag them along an axis handle (following the stand-in's Input), clamps them into bounds and reports the end of a move.
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos {
    public enum TransformSpace { Global, Local }

    public partial class TransformGizmo : MonoBehaviour {
        public TransformSpace space = TransformSpace.Global;
        public Callback _onEndMovingSelectionCallback;

        readonly List<Transform> _targets = new List<Transform>();
        Bounds? _clampBounds;
        Camera _camera;

        bool _dragging;
        Vector3 _dragAxis;
        Vector3 _dragPlaneNormal;
        Vector3 _dragPlanePoint;
        Vector3 _previousPoint;
        bool _moved;

        public void AddTarget(Transform target) {
            if (target == null || _targets.Contains(target)) return;
            _targets.Add(target);
        }

        public void RemoveTarget(Transform target) {
            _targets.Remove(target);
            if (_targets.Count == 0) _dragging = false;
        }

        public List<Transform> GetListOfCurrentTargets() {
            _targets.RemoveAll(t => t == null);
            return new List<Transform>(_targets);
        }

        // From now on the targets stay inside these bounds (they are clamped into them at once).
        public void ClampPositionInBounds(Bounds bounds) {
            _clampBounds = bounds;
            foreach (Transform t in _targets) if (t != null) t.position = Clamp(t.position);
        }

        Vector3 Clamp(Vector3 p) {
            if (!_clampBounds.HasValue) return p;
            Vector3 min = _clampBounds.Value.min, max = _clampBounds.Value.max;
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        // The gizmo stands at the average position of the targets.
        Vector3 Pivot() {
            Vector3 sum = Vector3.zero;
            int n = 0;
            foreach (Transform t in _targets) if (t != null) { sum += t.position; n++; }
            return n == 0 ? Vector3.zero : sum / n;
        }

        Vector3[] AxisDirections() {
            Transform first = _targets.Find(t => t != null);
            if (space == TransformSpace.Local && first != null) return new[] { first.right, first.up, first.forward };
            return new[] { Vector3.right, Vector3.up, Vector3.forward };
        }

        /// <summary>
        /// With no Camera on this object, this stub falls back to Camera.main, whereas the runtime
        /// gizmo requires a Camera component on its own object.
        /// </summary>
        Camera Cam() {
            if (_camera == null) _camera = GetComponent<Camera>();
            return _camera != null ? _camera : Camera.main;
        }

        /// <summary>
        /// This stub only moves targets by dragging along one axis and draws nothing; the real
        /// gizmo also rotates and scales and renders its handles.
        /// </summary>
        void Update() {
            _targets.RemoveAll(t => t == null);
            Camera cam = Cam();
            if (cam == null || _targets.Count == 0) { _dragging = false; return; }
            Vector3 mouse = Input.mousePosition;

            if (!_dragging && Input.GetMouseButtonDown(0)) {
                Vector3 pivot = Pivot();
                Vector3[] dirs = AxisDirections();
                int axis = GizmoHandles.Pick(cam, mouse, pivot, dirs);
                if (axis < 0) return;
                _dragAxis = dirs[axis].normalized;
                _dragPlanePoint = pivot;
                _dragPlaneNormal = GizmoHandles.MovePlaneNormal(cam, pivot, _dragAxis);
                _previousPoint = GizmoHandles.PointerOnPlane(cam, mouse, _dragPlanePoint, _dragPlaneNormal);
                _dragging = true;
                _moved = false;
                return;
            }

            if (!_dragging) return;
            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) {
                _dragging = false;
                if (_moved && _onEndMovingSelectionCallback != null) _onEndMovingSelectionCallback();
                return;
            }

            Vector3 point = GizmoHandles.PointerOnPlane(cam, mouse, _dragPlanePoint, _dragPlaneNormal);
            if (point == Vector3.zero || _previousPoint == Vector3.zero) { _previousPoint = point; return; }
            float movement = ExtVector3.MagnitudeInDirection(point - _previousPoint, _dragAxis);
            _previousPoint = point;
            if (Mathf.Abs(movement) < 1e-7f) return;
            Vector3 offset = _dragAxis * movement;
            foreach (Transform t in _targets) t.position = Clamp(t.position + offset);
            _moved = true;
        }

        void OnDisable() {
            _dragging = false;
        }
    }
}
