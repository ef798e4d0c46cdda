// Utils: vector, line, plane, circle and bounding-box geometry used by the camera, ruler, edges and cross-section code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Utils {
    // Rounds each component to the given precision (1e-5 keeps five decimals); removes float noise from normals and positions.
    public static Vector3 RoundVector3(Vector3 v, double precision = 0.00001) {
        if (precision <= 0) {
            return v;
        }
        return new Vector3(RoundTo(v.x, precision), RoundTo(v.y, precision), RoundTo(v.z, precision));
    }

    private static float RoundTo(float value, double precision) {
        double r = Math.Round(value / precision) * precision;
        int decimals = Math.Max(0, Math.Min(15, (int)Math.Ceiling(-Math.Log10(precision))));
        return (float)Math.Round(r, decimals);
    }

    public static float GetDistanceFromCamera(Vector3 position) {
        Camera cam = Camera.main;
        if (cam == null) {
            return 0f;
        }
        return Vector3.Distance(cam.transform.position, position);
    }

    // Intersection of the line (p, q) with the plane through a, b and c; positive infinity when the line is parallel to it.
    public static Vector3 CheckIntersectionBetweenBlueprintAndLine(Vector3 a, Vector3 b, Vector3 c, Vector3 p, Vector3 q) {
        Vector3 normal = Vector3.Cross(b - a, c - a);
        Vector3 dir = q - p;
        float denom = Vector3.Dot(normal, dir);
        if (Mathf.Abs(denom) < 1e-9f || normal.sqrMagnitude < 1e-12f) {
            return Vector3.positiveInfinity;
        }
        float t = Vector3.Dot(normal, a - p) / denom;
        return p + dir * t;
    }

    // Keeps the points that lie on the surface of the axis-aligned box given by its eight corners.
    public static List<Vector3> CheckAllPointBelongOnSurfaceOfAParallelepiped(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 e, Vector3 f, Vector3 g, Vector3 h, List<Vector3> points) {
        Vector3[] corners = { a, b, c, d, e, f, g, h };
        Vector3 min = corners[0];
        Vector3 max = corners[0];
        foreach (Vector3 corner in corners) {
            min = Vector3.Min(min, corner);
            max = Vector3.Max(max, corner);
        }
        float eps = Mathf.Max(1e-4f, (max - min).magnitude * 1e-5f);
        List<Vector3> result = new List<Vector3>();
        if (points == null) {
            return result;
        }
        foreach (Vector3 p in points) {
            if (float.IsInfinity(p.x) || float.IsNaN(p.x) || float.IsInfinity(p.y) || float.IsNaN(p.y) || float.IsInfinity(p.z) || float.IsNaN(p.z)) {
                continue;
            }
            bool inside = p.x >= min.x - eps && p.x <= max.x + eps && p.y >= min.y - eps && p.y <= max.y + eps && p.z >= min.z - eps && p.z <= max.z + eps;
            if (!inside) {
                continue;
            }
            bool onFace = Mathf.Abs(p.x - min.x) <= eps || Mathf.Abs(p.x - max.x) <= eps || Mathf.Abs(p.y - min.y) <= eps || Mathf.Abs(p.y - max.y) <= eps || Mathf.Abs(p.z - min.z) <= eps || Mathf.Abs(p.z - max.z) <= eps;
            if (onFace) {
                result.Add(p);
            }
        }
        return result;
    }

    public static List<Vector3> SortVectorByXValue(List<Vector3> vectors, bool ascending) {
        List<Vector3> sorted = new List<Vector3>(vectors ?? new List<Vector3>());
        sorted.Sort((l, r) => ascending ? l.x.CompareTo(r.x) : r.x.CompareTo(l.x));
        return sorted;
    }

    public static List<Vector3> SortVectorByYValue(List<Vector3> vectors, bool ascending) {
        List<Vector3> sorted = new List<Vector3>(vectors ?? new List<Vector3>());
        sorted.Sort((l, r) => ascending ? l.y.CompareTo(r.y) : r.y.CompareTo(l.y));
        return sorted;
    }

    // True when the screen position lies in the rectangle spanned by min and max (x and y only).
    public static bool IsVector2PosInsideRect(Vector3 position, Vector3 min, Vector3 max) {
        return position.x >= Mathf.Min(min.x, max.x) && position.x <= Mathf.Max(min.x, max.x)
            && position.y >= Mathf.Min(min.y, max.y) && position.y <= Mathf.Max(min.y, max.y);
    }

    // From a view direction (camera -> target): the azimuth (around y) and elevation (around x) in degrees, and the length,
    // such that Quaternion.Euler(elevation, azimuth, 0) * Vector3.forward points along the direction.
    public static void CalcAnglesFromViewDir(Vector3 viewDir, out float azimuth, out float elevation, out float distance) {
        distance = viewDir.magnitude;
        if (distance < 1e-9f) {
            azimuth = 0f;
            elevation = 0f;
            return;
        }
        azimuth = Mathf.Atan2(viewDir.x, viewDir.z) * Mathf.Rad2Deg;
        elevation = -Mathf.Asin(Mathf.Clamp(viewDir.y / distance, -1f, 1f)) * Mathf.Rad2Deg;
    }

    // Length of an arc of the given angle (radians) whose radius goes from r1 to r2.
    public static float AproxArcLength(float angleRad, float r1, float r2) {
        return Mathf.Abs(angleRad) * (r1 + r2) * 0.5f;
    }

    // The camera distance at which the segment between the two points fits the main camera's view: half its length over the
    // tangent of the half field of view.
    public static float GetDistancePositionFromTwoPoints(Vector3 first, Vector3 second, bool horizontal) {
        return Vector3.Distance(first, second) * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    // Casts rays over the screen area (centre +- size) and returns the hit point closest to the camera; Vector3.zero when nothing is hit.
    public static Vector3 ClosestHittedPixelInArea(Camera camera, Vector3 center, Vector2 size) {
        if (camera == null) {
            return Vector3.zero;
        }
        const int steps = 8;
        Vector3 best = Vector3.zero;
        float bestDistance = float.MaxValue;
        for (int i = 0; i <= steps; i++) {
            for (int j = 0; j <= steps; j++) {
                float x = center.x - size.x + 2f * size.x * i / steps;
                float y = center.y - size.y + 2f * size.y * j / steps;
                RaycastHit hit;
                if (Physics.Raycast(camera.ScreenPointToRay(new Vector3(x, y, 0f)), out hit)) {
                    float dist = Vector3.Distance(camera.transform.position, hit.point);
                    if (dist < bestDistance) {
                        bestDistance = dist;
                        best = hit.point;
                    }
                }
            }
        }
        return best;
    }

    // Adds percent% of baseValue: used for clip-plane margins.
    public static float AddAnyPercentToAValueBaseOnOtherValue(float percent, float baseValue) {
        return baseValue + baseValue * percent / 100f;
    }

    // Closest point to p on the segment [a, b].
    public static Vector3 ProjectPointOnLineSegment(Vector3 a, Vector3 b, Vector3 p) {
        Vector3 ab = b - a;
        float len2 = ab.sqrMagnitude;
        if (len2 < 1e-12f) {
            return a;
        }
        float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        return a + ab * t;
    }

    public static Vector3 ProjectPointOnSegment(Vector3 point, Vector3 a, Vector3 b) {
        return ProjectPointOnLineSegment(a, b, point);
    }

    // Projection of point on the infinite line through origin along direction.
    public static Vector3 ProjectPointOnLineWithDirection(Vector3 origin, Vector3 direction, Vector3 point) {
        Vector3 dir = direction.normalized;
        if (dir.sqrMagnitude < 1e-12f) {
            return origin;
        }
        return origin + dir * Vector3.Dot(point - origin, dir);
    }

    public static Vector3 ProjectVectorOntoPlane(Vector3 planeNormal, Vector3 vector) {
        Vector3 n = planeNormal.normalized;
        return vector - n * Vector3.Dot(vector, n);
    }

    public static Vector3 ClosestPoints(Vector3 point, List<Vector3> points) {
        int index = ClosestPointsIndex(point, points);
        return index < 0 ? point : points[index];
    }

    public static int ClosestPointsIndex(Vector3 point, List<Vector3> points) {
        int index = -1;
        float best = float.MaxValue;
        if (points == null) {
            return index;
        }
        for (int i = 0; i < points.Count; i++) {
            float d = (points[i] - point).sqrMagnitude;
            if (d < best) {
                best = d;
                index = i;
            }
        }
        return index;
    }

    // Closest points of two infinite lines (point + direction); false when they are parallel.
    public static bool ClosestPointsOnTwoLinesBool(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2) {
        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;
        float a = Vector3.Dot(lineVec1, lineVec1);
        float b = Vector3.Dot(lineVec1, lineVec2);
        float e = Vector3.Dot(lineVec2, lineVec2);
        float d = a * e - b * b;
        if (Mathf.Abs(d) <= 1e-12f * Mathf.Max(1f, a * e)) {
            return false;
        }
        Vector3 r = linePoint1 - linePoint2;
        float c = Vector3.Dot(lineVec1, r);
        float f = Vector3.Dot(lineVec2, r);
        float s = (b * f - c * e) / d;
        float t = (a * f - c * b) / d;
        closestPointLine1 = linePoint1 + lineVec1 * s;
        closestPointLine2 = linePoint2 + lineVec2 * t;
        return true;
    }

    // Closest points between two segments (each a pair of end points): Item1 on the first, Item2 on the second.
    public static Tuple<Vector3, Vector3> ClosestLineSegLineSeg(Tuple<Vector3, Vector3> first, Tuple<Vector3, Vector3> second) {
        Vector3 p1 = first.Item1, q1 = first.Item2, p2 = second.Item1, q2 = second.Item2;
        Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
        float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
        float s, t;
        const float eps = 1e-12f;
        if (a <= eps && e <= eps) {
            return Tuple.Create(p1, p2);
        }
        if (a <= eps) {
            s = 0f;
            t = Mathf.Clamp01(f / e);
        } else {
            float c = Vector3.Dot(d1, r);
            if (e <= eps) {
                t = 0f;
                s = Mathf.Clamp01(-c / a);
            } else {
                float b = Vector3.Dot(d1, d2);
                float denom = a * e - b * b;
                s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                t = (b * s + f) / e;
                if (t < 0f) {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                } else if (t > 1f) {
                    t = 1f;
                    s = Mathf.Clamp01((b - c) / a);
                }
            }
        }
        return Tuple.Create(p1 + d1 * s, p2 + d2 * t);
    }

    // The point of the line through origin along direction that is closest to the mouse ray of the main camera.
    public static Vector3 GetProjectionPointOnOrientationFromMousePosition(Vector3 origin, Vector3 direction) {
        Camera cam = Camera.main;
        if (cam == null) {
            return origin;
        }
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        Vector3 onLine, onRay;
        if (!ClosestPointsOnTwoLinesBool(out onLine, out onRay, origin, direction, ray.origin, ray.direction)) {
            return origin;
        }
        return onLine;
    }

    // Where the mouse ray meets the plane through clickedPoint facing the camera, shifted by the object's offset from the clicked point:
    // the new position of a dragged object.
    public static Vector3 GetMouseWorldPositionRegardingPlaneBasedOnPointAndCameraDirection(Vector3 clickedPoint, Vector3 objectPosition, Camera camera) {
        if (camera == null) {
            return objectPosition;
        }
        Plane plane = new Plane(camera.transform.forward, clickedPoint);
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        float enter;
        if (!plane.Raycast(ray, out enter)) {
            return objectPosition;
        }
        return ray.GetPoint(enter) + (objectPosition - clickedPoint);
    }

    // True when the two points are further apart horizontally than vertically on screen, so that a dimension line between them
    // is shifted vertically (along the camera's up); false when they are rather one above the other (shift along the camera's right).
    public static bool IsVerticalBiggerBetweenPoints(Vector3 first, Vector3 second) {
        Camera cam = Camera.main;
        Vector3 delta;
        if (cam != null) {
            delta = cam.WorldToScreenPoint(second) - cam.WorldToScreenPoint(first);
        } else {
            delta = second - first;
        }
        return Mathf.Abs(delta.x) >= Mathf.Abs(delta.y);
    }

    // True when point lies between the planes through a and b perpendicular to the segment [a, b].
    public static bool IsPointBetween(Vector3 a, Vector3 b, Vector3 point) {
        Vector3 ab = b - a;
        float eps = 1e-5f * Mathf.Max(1f, ab.magnitude);
        return Vector3.Dot(point - a, ab) >= -eps && Vector3.Dot(point - b, -ab) >= -eps;
    }

    public static bool CheckIfTwoNormalsAreParallels(Vector3 first, Vector3 second) {
        Vector3 a = first.normalized;
        Vector3 b = second.normalized;
        if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f) {
            return false;
        }
        return 1f - Mathf.Abs(Vector3.Dot(a, b)) < 1e-4f;
    }

    // Unsigned angle between two vectors, in degrees (inDegrees) or radians.
    public static float CalculateAngleBetweenTwoVector3(Vector3 first, Vector3 second, bool inDegrees) {
        float angle = Vector3.Angle(first, second);
        return inDegrees ? angle : angle * Mathf.Deg2Rad;
    }

    public static float CalculateDistanceBetweenTwoFlatParallelSurfaces(Vector3 pointOnFirst, Vector3 pointOnSecond, Vector3 normal) {
        Vector3 n = normal.normalized;
        return Mathf.Abs(Vector3.Dot(pointOnSecond - pointOnFirst, n));
    }

    public static Vector3 NormaltoPlaneFrom3Points(Vector3 a, Vector3 b, Vector3 c) {
        return Vector3.Cross(b - a, c - a).normalized;
    }

    // Centre of the circle through three points; null when they are (nearly) aligned. Rounded to 1e-4 so that centres
    // computed from different triples of the same circle compare equal.
    public static Vector3? GetCenterOfCercleByThreePoints(Vector3 a, Vector3 b, Vector3 c) {
        Vector3? center = CircumCenter(a, b, c);
        if (!center.HasValue) {
            return null;
        }
        return RoundVector3(center.Value, 0.0001);
    }

    private static Vector3? CircumCenter(Vector3 a, Vector3 b, Vector3 c) {
        Vector3 ab = b - a;
        Vector3 ac = c - a;
        Vector3 n = Vector3.Cross(ab, ac);
        float n2 = n.sqrMagnitude;
        if (n2 < 1e-12f) {
            return null;
        }
        return a + (Vector3.Cross(n, ab) * ac.sqrMagnitude + Vector3.Cross(ac, n) * ab.sqrMagnitude) / (2f * n2);
    }

    // The point at angleDeg on the circle of the given radius around center, in the plane of the basis' first two columns.
    public static Vector3 MoveToAngleWithDirection(Vector3 center, float angleDeg, float radius, Matrix4x4 basis) {
        float rad = angleDeg * Mathf.Deg2Rad;
        return center + basis.MultiplyVector(new Vector3(Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius, 0f));
    }

    // Same on an ellipse: radiuses[0] along the first basis column, radiuses[1] along the second.
    public static Vector3 MoveToAngleWithDirectionRadiusMinMax(Vector3 center, float angleDeg, IList<float> radiuses, Matrix4x4 basis) {
        float r1 = radiuses != null && radiuses.Count > 0 ? radiuses[0] : 0f;
        float r2 = radiuses != null && radiuses.Count > 1 ? radiuses[1] : r1;
        float rad = angleDeg * Mathf.Deg2Rad;
        return center + basis.MultiplyVector(new Vector3(Mathf.Cos(rad) * r1, Mathf.Sin(rad) * r2, 0f));
    }

    // Signed angle from v1 to v2 around normal, in degrees in (-180, 180].
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 normal) {
        return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
    }

    // Angle from v1 to v2 counter-clockwise around normal, in degrees in [0, 360).
    public static float SignedAngleBetweenVector3(Vector3 v1, Vector3 v2, Vector3 normal) {
        float angle = AngleSigned(v1, v2, normal);
        if (angle < 0f) {
            angle += 360f;
        }
        return angle >= 360f ? 0f : angle;
    }

    public static float AngleBetweenVector3(Vector3 v1, Vector3 v2) {
        return Vector3.Angle(v1, v2);
    }

    // Signed angle from a to b in degrees, in (-180, 180], counter-clockwise positive.
    public static float Angle(Vector2 a, Vector2 b) {
        return Mathf.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y) * Mathf.Rad2Deg;
    }

    public static bool IsSamePoint(Vector3 a, Vector3 b) {
        return (a - b).magnitude < 0.001f;
    }

    // Position of v between a and b along the segment: 0 at a, 1 at b (not clamped).
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 v) {
        Vector3 ab = b - a;
        float len2 = Vector3.Dot(ab, ab);
        if (len2 < 1e-12f) {
            return 0f;
        }
        return Vector3.Dot(v - a, ab) / len2;
    }

    public static float Median(List<float> values) {
        if (values == null || values.Count == 0) {
            return 0f;
        }
        List<float> sorted = values.OrderBy(v => v).ToList();
        int mid = sorted.Count / 2;
        return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2f;
    }

    public static T FindMostCommonOccurenceInList<T>(List<T> list) {
        if (list == null || list.Count == 0) {
            return default(T);
        }
        return list.GroupBy(v => v).OrderByDescending(g => g.Count()).First().Key;
    }

    // A point of the line where the plane (p1, n1) meets the plane (p2, n2); p1 when the planes are parallel.
    public static Vector3 PointOnIntersectionLineBetweenTwoPlanes(Vector3 p1, Vector3 p2, Vector3 n1, Vector3 n2) {
        Vector3 dir = Vector3.Cross(n1, n2);
        float d2 = dir.sqrMagnitude;
        if (d2 < 1e-12f) {
            return p1;
        }
        float h1 = Vector3.Dot(n1, p1);
        float h2 = Vector3.Dot(n2, p2);
        return (Vector3.Cross(n2, dir) * h1 + Vector3.Cross(dir, n1) * h2) / d2;
    }

    public static Vector3 ParabolicCurve(Vector3 p0, Vector3 v0, Vector3 acceleration, float t) {
        return p0 + v0 * t + acceleration * (0.5f * t * t);
    }

    public static Vector3 ParabolicCurveDeriv(Vector3 v0, Vector3 acceleration, float t) {
        return v0 + acceleration * t;
    }

    // Bounds of every renderer of the object and its children (its position alone when it has none).
    public static Bounds GetBoundsForGameobjectAndItChildren(GameObject go) {
        Bounds bounds = new Bounds(go != null ? go.transform.position : Vector3.zero, Vector3.zero);
        if (go == null) {
            return bounds;
        }
        bool first = true;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>()) {
            if (first) {
                bounds = r.bounds;
                first = false;
            } else {
                bounds.Encapsulate(r.bounds);
            }
        }
        return bounds;
    }
}
