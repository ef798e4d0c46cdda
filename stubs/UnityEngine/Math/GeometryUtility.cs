// Stand-in for Unity's GeometryUtility: frustum planes from a matrix and the plane/box test.
using System;

namespace UnityEngine {
    public static partial class GeometryUtility {
        // Planes (left, right, bottom, top, near, far) of worldToProjection = projection * worldToCamera, normals pointing inwards.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix) {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes) {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            planes[0] = FromRow(r3 + r0);
            planes[1] = FromRow(r3 - r0);
            planes[2] = FromRow(r3 + r1);
            planes[3] = FromRow(r3 - r1);
            planes[4] = FromRow(r3 + r2);
            planes[5] = FromRow(r3 - r2);
        }
        static Plane FromRow(Vector4 r) {
            Vector3 n = new Vector3(r.x, r.y, r.z);
            float mag = n.magnitude;
            if (mag < 1e-12f) return new Plane();
            Plane p = new Plane();
            p.normal = n / mag;
            p.distance = r.w / mag;
            return p;
        }

        // True when the box is inside or crosses every plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes) {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
            }
            return true;
        }
    }
}
