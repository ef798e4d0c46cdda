// Utils: recognising CAD edges, a polyline whose points lie on one circle becomes a circle edge.
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils {
    private const float MaxArcStepDegrees = 20f;

    // When every point of the polyline lies on one circle (same distance to a centre, in one plane), the edge becomes a
    // circle built from that polyline (type Circle, isCircleFromPolyline, centre and radius set; its points are kept).
    // Consecutive points must be at most 20 degrees apart on the circle, so that regular polygons stay polylines.
    // Otherwise the edge is returned unchanged.
    public static EdgeGltf DefineIfPolylineIsACircle(EdgeGltf edge) {
        if (edge == null || edge._type != EdgeType.Polyline || edge._points == null || edge._points.Count < 4) {
            return edge;
        }
        List<Vector3> points = edge._points;
        int n = points.Count;
        Vector3 a = points[0];
        Vector3 b = points[n / 3];
        Vector3 c = points[(2 * n) / 3];
        Vector3? circumcenter = CircumCenter(a, b, c);
        if (!circumcenter.HasValue) {
            return edge;
        }
        Vector3 center = circumcenter.Value;
        Vector3 normal = Vector3.Cross(b - a, c - a);
        float radius = Vector3.Distance(a, center);
        if (radius < 1e-6f) {
            return edge;
        }
        Vector3 unitNormal = normal.normalized;
        float tolerance = Mathf.Max(1e-5f, radius * 0.01f);
        for (int i = 0; i < n; i++) {
            Vector3 p = points[i];
            if (Mathf.Abs(Vector3.Distance(p, center) - radius) > tolerance || Mathf.Abs(Vector3.Dot(p - center, unitNormal)) > tolerance) {
                return edge;
            }
            // A tessellated arc: consecutive points are close on the circle (a square's corners are not an arc).
            if (i > 0 && Vector3.Angle(points[i - 1] - center, p - center) > MaxArcStepDegrees) {
                return edge;
            }
        }
        edge._type = EdgeType.Circle;
        edge.isCircleFromPolyline = true;
        edge._center = center;
        edge._radiuses = new List<float> { radius };
        return edge;
    }
}
