// Stand-in for the Runtime Transform Gizmo's handle picking and drag maths (RuntimeGizmos), shared by both gizmos: which axis handle the pointer is on, and how far a drag went along or around it.
using UnityEngine;

namespace RuntimeGizmos {
    internal static class GizmoHandles {
        // Handle length as a fraction of the distance to the camera (constant size on screen), and pick tolerance in pixels.
        internal const float HandleScale = 0.2f;
        internal const float PickPixels = 12f;

        internal static float HandleLength(Camera cam, Vector3 pivot) {
            if (cam.orthographic) return cam.orthographicSize * 2f * HandleScale;
            return Mathf.Max(0.01f, Mathf.Abs(ExtVector3.MagnitudeInDirection(pivot - cam.transform.position, cam.transform.forward))) * HandleScale;
        }

        // Pixel distance from the pointer to the handle segment pivot -> pivot + dir * length; +infinity when behind the camera.
        internal static float ScreenDistance(Camera cam, Vector3 mouse, Vector3 pivot, Vector3 dir, float length) {
            Vector3 a = cam.WorldToScreenPoint(pivot);
            Vector3 b = cam.WorldToScreenPoint(pivot + dir.normalized * length);
            if (a.z <= 0f || b.z <= 0f) return float.PositiveInfinity;
            Vector2 p = new Vector2(mouse.x, mouse.y), pa = new Vector2(a.x, a.y), pb = new Vector2(b.x, b.y);
            Vector2 ab = pb - pa;
            float t = ab.sqrMagnitude < 1e-6f ? 0f : Mathf.Clamp01(Vector2.Dot(p - pa, ab) / ab.sqrMagnitude);
            return (pa + ab * t - p).magnitude;
        }

        // Index of the closest handle within the pick tolerance, or -1.
        internal static int Pick(Camera cam, Vector3 mouse, Vector3 pivot, Vector3[] dirs) {
            float length = HandleLength(cam, pivot);
            int best = -1;
            float bestDist = PickPixels;
            for (int i = 0; i < dirs.Length; i++) {
                if (dirs[i] == Vector3.zero) continue;
                float d = ScreenDistance(cam, mouse, pivot, dirs[i], length);
                if (d <= bestDist) { bestDist = d; best = i; }
            }
            return best;
        }

        // The plane a move along `axis` is dragged on: it holds the axis and faces the camera as much as it can.
        internal static Vector3 MovePlaneNormal(Camera cam, Vector3 pivot, Vector3 axis) {
            Vector3 toCam = cam.transform.position - pivot;
            Vector3 n = toCam - axis.normalized * Vector3.Dot(toCam, axis.normalized);
            if (n.sqrMagnitude < 1e-8f) n = Vector3.Cross(axis, cam.transform.up);
            return n.normalized;
        }

        // Where the pointer ray meets a plane (Vector3.zero when it doesn't).
        internal static Vector3 PointerOnPlane(Camera cam, Vector3 mouse, Vector3 planePoint, Vector3 planeNormal) {
            Ray ray = cam.ScreenPointToRay(mouse);
            return Geometry.LinePlaneIntersect(ray.origin, ray.direction, planePoint, planeNormal);
        }
    }
}
