// Stand-in for the Runtime Transform Gizmo's geometry helpers (RuntimeGizmos): line/plane intersection, and the length of a vector along a direction.
using UnityEngine;

namespace RuntimeGizmos {
    public static partial class Geometry {
        // The point where the line meets the plane; Vector3.zero when the line is parallel to the plane.
        public static Vector3 LinePlaneIntersect(Vector3 linePoint, Vector3 lineVec, Vector3 planePoint, Vector3 planeNormal) {
            float denominator = Vector3.Dot(lineVec, planeNormal);
            if (Mathf.Abs(denominator) < 1e-6f) return Vector3.zero;
            float distance = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
            return linePoint + lineVec * distance;
        }
    }

    public static partial class ExtVector3 {
        // The signed length of the vector along the direction.
        public static float MagnitudeInDirection(Vector3 vector, Vector3 direction, bool normalizeParameters = true) {
            if (normalizeParameters) direction = direction.normalized;
            return Vector3.Dot(vector, direction);
        }
    }
}
