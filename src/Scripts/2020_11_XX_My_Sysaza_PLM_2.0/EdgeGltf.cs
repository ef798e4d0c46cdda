// EdgeGltf: one CAD edge of a mesh (line, circle, ellipse, curve, polyline) in the mesh's Unity local space, made from its assembly xml.
using System.Collections.Generic;
using UnityEngine;

public class EdgeGltf
{
    public EdgeType _type = EdgeType.None;
    // Line and CurveTft: segment pairs (p0,p1, p1,p2...); Polyline: the points in order (EdgeModule pairs them);
    // Circle and Ellipse: null until EdgeModule tessellates them.
    public List<Vector3> _points;
    public bool isCircleFromPolyline;
    public Vector3 _center;
    // Circle: {radius}; Ellipse: {major, minor}.
    public List<float> _radiuses;
    // Arc or partial ellipse: {start, end}; null for a whole one.
    public List<Vector3> _startEndPoints;
    // XDir, YDir, ZDir: the plane of a circle or ellipse is (XDir, YDir), angles start on XDir.
    public List<Vector3> _direction;

    // The edge of an xml <Edge>, or null when it has no usable geometry (hyperbola, parabola, missing or bad values).
    public static EdgeGltf CreateFromXml(EdgeGltfXml xml)
    {
        if (xml == null)
        {
            return null;
        }

        EdgeGltf edge = new EdgeGltf();
        if (xml._line != null)
        {
            edge._type = EdgeType.Line;
            edge._points = ToSegments(ParsePoints(xml._line._points));
        }
        else if (xml._circle != null)
        {
            edge._type = EdgeType.Circle;
            float radius;
            if (!ParseConic(edge, xml._circle._center, xml._circle._xDir, xml._circle._yDir, xml._circle._zDir)
                || !Utils.TryParseFloat(xml._circle._radius, out radius) || radius <= 0f)
            {
                return null;
            }
            edge._radiuses = new List<float> { radius };
            if (xml._circle._isArc && !ParseStartEnd(edge, xml._circle._arcStartPoint, xml._circle._arcEndPoint))
            {
                return null;
            }
            return edge;
        }
        else if (xml._ellipse != null)
        {
            edge._type = EdgeType.Ellipse;
            float major, minor;
            if (!ParseConic(edge, xml._ellipse._center, xml._ellipse._xDir, xml._ellipse._yDir, xml._ellipse._zDir)
                || !Utils.TryParseFloat(xml._ellipse._majorRadius, out major) || !Utils.TryParseFloat(xml._ellipse._minorRadius, out minor)
                || major <= 0f || minor <= 0f)
            {
                return null;
            }
            edge._radiuses = new List<float> { major, minor };
            if (xml._ellipse._isPartial && !ParseStartEnd(edge, xml._ellipse._partialStartPoint, xml._ellipse._partialEndPoint))
            {
                return null;
            }
            return edge;
        }
        else if (xml._curveTft != null)
        {
            edge._type = EdgeType.CurveTft;
            edge._points = ToSegments(ParsePoints(xml._curveTft._points));
        }
        else if (xml._polyline != null)
        {
            edge._type = EdgeType.Polyline;
            edge._points = ParsePoints(xml._polyline._points);
            if (edge._points != null && edge._points.Count < 2)
            {
                edge._points = null;
            }
        }

        return edge._points != null ? edge : null;
    }

    // The importer mirrors glTF's right-handed space into Unity's along z (GLTFSceneImporter.SetTransform and meshes).
    public static Vector3 ToUnitySpace(Vector3 gltf)
    {
        return new Vector3(gltf.x, gltf.y, gltf.z == 0f ? 0f : -gltf.z);
    }

    // "x;y;z" in glTF space to Unity space; null when the text is no point.
    public static Vector3? ParsePoint(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        string[] parts = text.Split(';');
        float x, y, z;
        if (parts.Length != 3 || !Utils.TryParseFloat(parts[0], out x) || !Utils.TryParseFloat(parts[1], out y) || !Utils.TryParseFloat(parts[2], out z))
        {
            return null;
        }
        return ToUnitySpace(new Vector3(x, y, z));
    }

    // Points in order, without repeats of the previous one; null when one is bad or fewer than 2 remain.
    private static List<Vector3> ParsePoints(List<string> texts)
    {
        if (texts == null)
        {
            return null;
        }
        List<Vector3> points = new List<Vector3>();
        foreach (string text in texts)
        {
            Vector3? point = ParsePoint(text);
            if (!point.HasValue)
            {
                return null;
            }
            if (points.Count == 0 || points[points.Count - 1] != point.Value)
            {
                points.Add(point.Value);
            }
        }
        return points.Count >= 2 ? points : null;
    }

    private static List<Vector3> ToSegments(List<Vector3> points)
    {
        if (points == null || points.Count == 2)
        {
            return points;
        }
        List<Vector3> segments = new List<Vector3>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            segments.Add(points[i]);
            segments.Add(points[i + 1]);
        }
        return segments;
    }

    // Centre and the three directions (directions are mirrored like points, so the tessellated curve is the mirrored one).
    private static bool ParseConic(EdgeGltf edge, string center, string xDir, string yDir, string zDir)
    {
        Vector3? c = ParsePoint(center);
        Vector3? x = ParsePoint(xDir);
        Vector3? y = ParsePoint(yDir);
        if (!c.HasValue || !x.HasValue || !y.HasValue || x.Value.sqrMagnitude < 1e-12f || y.Value.sqrMagnitude < 1e-12f)
        {
            return false;
        }
        Vector3? z = ParsePoint(zDir);
        edge._center = c.Value;
        edge._direction = new List<Vector3> { x.Value.normalized, y.Value.normalized, z.HasValue && z.Value.sqrMagnitude > 1e-12f ? z.Value.normalized : Vector3.Cross(x.Value, y.Value).normalized };
        return true;
    }

    private static bool ParseStartEnd(EdgeGltf edge, string start, string end)
    {
        Vector3? s = ParsePoint(start);
        Vector3? e = ParsePoint(end);
        if (!s.HasValue || !e.HasValue)
        {
            return false;
        }
        edge._startEndPoints = new List<Vector3> { s.Value, e.Value };
        return true;
    }
}
