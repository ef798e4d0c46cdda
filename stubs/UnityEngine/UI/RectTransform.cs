// Stand-in for Unity's RectTransform: anchors, pivot, sizeDelta and the rect they give inside the parent rect (no layout), and RectTransformUtility.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class RectTransform : Transform {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        // The rect of the parent, in the parent's local space (a bare Transform parent counts as an empty rect at its origin).
        private Rect ParentRect() {
            RectTransform p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // Where anchoredPosition is measured from, in the parent's local space.
        private Vector2 AnchorReference() {
            Rect pr = ParentRect();
            Vector2 anchor = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
            return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
        }

        // anchoredPosition is kept as in Unity (a parent that is resized or changed keeps its children at their anchors), and
        // localPosition follows it. Moving the transform directly (localPosition, position) re-derives it. The two are brought
        // in step whenever the RectTransform is used, when a parent changes shape, and every frame by the Canvas.
        private Vector2 _anchoredPosition;
        private Vector2 _syncedLocal;
        private Vector2 _syncedRef;
        private bool _synced;

        internal void Sync() {
            Vector3 lp = localPosition;
            Vector2 local = new Vector2(lp.x, lp.y);
            Vector2 r = AnchorReference();
            if (!_synced || local != _syncedLocal) {
                _anchoredPosition = local - r;
            } else if (r != _syncedRef) {
                local = r + _anchoredPosition;
                localPosition = new Vector3(local.x, local.y, lp.z);
            }
            _syncedLocal = local;
            _syncedRef = r;
            _synced = true;
        }

        // The RectTransforms above this one, from the top, then this one.
        internal void SyncChain() {
            var chain = new List<RectTransform>();
            for (Transform t = this; t != null; t = t.parent) {
                RectTransform rt = t as RectTransform;
                if (rt != null) chain.Insert(0, rt);
            }
            foreach (RectTransform rt in chain) rt.Sync();
        }

        internal void SyncDescendants() {
            foreach (RectTransform rt in Descendants()) rt.Sync();
        }

        private List<RectTransform> Descendants() {
            var list = new List<RectTransform>();
            var queue = new Queue<Transform>();
            queue.Enqueue(this);
            while (queue.Count > 0) {
                Transform t = queue.Dequeue();
                for (int i = 0; i < t.childCount; i++) {
                    Transform c = t.GetChild(i);
                    RectTransform rt = c as RectTransform;
                    if (rt != null) list.Add(rt);
                    queue.Enqueue(c);
                }
            }
            return list;
        }

        // A change of anchors, pivot or size: this one keeps its anchoredPosition, and so do the ones below it.
        private void ChangeShape(Action change) {
            SyncChain();
            List<RectTransform> below = Descendants();
            foreach (RectTransform rt in below) rt.Sync();
            change();
            SetAnchored(_anchoredPosition);
            foreach (RectTransform rt in below) rt.Sync();
        }

        private void SetAnchored(Vector2 value) {
            Vector2 r = AnchorReference();
            Vector3 lp = localPosition;
            Vector2 local = r + value;
            localPosition = new Vector3(local.x, local.y, lp.z);
            _anchoredPosition = value;
            _syncedLocal = local;
            _syncedRef = r;
            _synced = true;
        }

        public Vector2 anchorMin {
            get { return _anchorMin; }
            set { ChangeShape(() => _anchorMin = value); }
        }
        public Vector2 anchorMax {
            get { return _anchorMax; }
            set { ChangeShape(() => _anchorMax = value); }
        }
        public Vector2 pivot {
            get { return _pivot; }
            set { ChangeShape(() => _pivot = value); }
        }
        public Vector2 sizeDelta {
            get { return _sizeDelta; }
            set { ChangeShape(() => _sizeDelta = value); }
        }

        // The pivot's position relative to the anchors.
        public Vector2 anchoredPosition {
            get { SyncChain(); return _anchoredPosition; }
            set { SyncChain(); SetAnchored(value); }
        }

        public Vector2 offsetMin {
            get { return anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set {
                Vector2 offset = value - offsetMin;
                ChangeShape(() => {
                    _sizeDelta -= offset;
                    _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
                });
            }
        }
        public Vector2 offsetMax {
            get { return anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set {
                Vector2 offset = value - offsetMax;
                ChangeShape(() => {
                    _sizeDelta += offset;
                    _anchoredPosition += Vector2.Scale(offset, _pivot);
                });
            }
        }

        // The rect in local space: the anchors' share of the parent rect plus sizeDelta, placed around the pivot.
        public Rect rect {
            get {
                Vector2 size;
                if (Canvas.ScreenSizeOf(this, out size)) return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
                Rect pr = ParentRect();
                size = new Vector2(pr.width * (_anchorMax.x - _anchorMin.x), pr.height * (_anchorMax.y - _anchorMin.y)) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            int i = (int)axis;
            Rect pr = ParentRect();
            float parentSize = i == 0 ? pr.width : pr.height;
            Vector2 sd = _sizeDelta;
            sd[i] = size - parentSize * (_anchorMax[i] - _anchorMin[i]);
            sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray) {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray) {
            SyncChain();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

    }

    public static partial class RectTransformUtility {
        // The screen point's ray (from the overlay canvas when cam is null, else from the camera) cut with the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
            worldPoint = Vector3.zero;
            rect.SyncChain();
            Vector3 origin, direction;
            if (cam == null) {
                // An overlay canvas spans the screen: screen pixels map to its rect (centred, divided by the scale factor).
                Canvas canvas = rect.GetComponentInParent<Canvas>();
                if (canvas != null) canvas = canvas.rootCanvas;
                if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay) {
                    Vector2 local = (screenPoint - new Vector2(Screen.width, Screen.height) * 0.5f) / canvas.scaleFactor;
                    origin = canvas.transform.TransformPoint(new Vector3(local.x, local.y, 0f));
                    direction = canvas.transform.forward;
                } else {
                    origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                    direction = Vector3.forward;
                }
            } else {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            if (cam != null && t < 0f) return false;
            worldPoint = origin + direction * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
