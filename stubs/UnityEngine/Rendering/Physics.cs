// Stand-in for Unity's physics queries: Raycast/RaycastAll/OverlapBox against box, sphere and mesh colliders of the active scene objects; Rigidbody is state only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public static partial class Physics {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }

        // The colliders a query sees: enabled, on active objects of the loaded scenes, in the layer mask.
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (GameObject go in EngineHost.SceneObjects()) {
                if (((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) {
                    if (c is Collider col && !col.m_destroyed && col.enabled && (triggers || !col.isTrigger)) yield return col;
                }
            }
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider col in Candidates(layerMask, q)) {
                if (col.RaycastLocal(origin, dir, maxDistance, out RaycastHit h)) hits.Add(h);
            }
            // Hits are sorted nearest first, so RaycastAll here always returns them in distance
            // order, whereas Unity makes no promise about the order of RaycastAll results; code
            // that relies on this order works in this stub but not reliably in Unity.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => RaycastAll(origin, direction, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        // Colliders whose shape overlaps the oriented box (mesh colliders: one of their triangles does).
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => OverlapBox(center, halfExtents, orientation, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => OverlapBox(center, halfExtents, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            var box = new Obb(center, orientation, Abs(halfExtents));
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.OverlapsBox(box)).ToArray();
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    // An oriented box: centre, rotation, half extents.
    internal struct Obb {
        public Vector3 c, e;
        public Vector3 ax, ay, az;
        public Obb(Vector3 center, Quaternion rot, Vector3 halfExtents) {
            c = center; e = halfExtents;
            ax = rot * Vector3.right; ay = rot * Vector3.up; az = rot * Vector3.forward;
        }
        public Vector3 Axis(int i) => i == 0 ? ax : (i == 1 ? ay : az);
        public Vector3 ToLocal(Vector3 p) { Vector3 d = p - c; return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)); }
        public float Radius(Vector3 axis) => e.x * Math.Abs(Vector3.Dot(ax, axis)) + e.y * Math.Abs(Vector3.Dot(ay, axis)) + e.z * Math.Abs(Vector3.Dot(az, axis));

        public bool Overlaps(Obb o) {
            var axes = new List<Vector3> { ax, ay, az, o.ax, o.ay, o.az };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) {
                    Vector3 x = Vector3.Cross(Axis(i), o.Axis(j));
                    if (x.sqrMagnitude > 1e-10f) axes.Add(x.normalized);
                }
            Vector3 d = o.c - c;
            foreach (Vector3 a in axes)
                if (Math.Abs(Vector3.Dot(d, a)) > Radius(a) + o.Radius(a) + 1e-5f) return false;
            return true;
        }

        // Triangle against this box (separating axis test in the box's frame).
        public bool OverlapsTriangle(Vector3 w0, Vector3 w1, Vector3 w2) {
            Vector3 v0 = ToLocal(w0), v1 = ToLocal(w1), v2 = ToLocal(w2);
            Vector3[] f = { v1 - v0, v2 - v1, v0 - v2 };
            Vector3[] u = { Vector3.right, Vector3.up, Vector3.forward };
            foreach (Vector3 ui in u)
                foreach (Vector3 fj in f)
                    if (Separated(Vector3.Cross(ui, fj), v0, v1, v2)) return false;
            foreach (Vector3 ui in u)
                if (Separated(ui, v0, v1, v2)) return false;
            return !Separated(Vector3.Cross(f[0], f[1]), v0, v1, v2);
        }
        bool Separated(Vector3 a, Vector3 v0, Vector3 v1, Vector3 v2) {
            if (a.sqrMagnitude < 1e-12f) return false;
            float p0 = Vector3.Dot(v0, a), p1 = Vector3.Dot(v1, a), p2 = Vector3.Dot(v2, a);
            float r = e.x * Math.Abs(a.x) + e.y * Math.Abs(a.y) + e.z * Math.Abs(a.z);
            return Math.Max(p0, Math.Max(p1, p2)) < -r - 1e-6f || Math.Min(p0, Math.Min(p1, p2)) > r + 1e-6f;
        }
    }

    public partial class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Empty for a disabled collider or an inactive object, as in Unity.
        public Bounds bounds => enabled && gameObject.activeInHierarchy ? WorldBounds() : new Bounds();
        /// <summary>
        /// A collider type that overrides none of these three methods is never hit by a ray and
        /// never overlaps a box, and its bounds is a zero-size box at the transform position,
        /// unlike Unity, where every built-in collider shape takes part in queries and has a real
        /// extent.
        /// </summary>
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        internal virtual bool RaycastLocal(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) { hit = default; return false; }
        internal virtual bool OverlapsBox(Obb box) => false;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            if (!enabled || !gameObject.activeInHierarchy || ray.direction.sqrMagnitude < 1e-20f) { hitInfo = default; return false; }
            return RaycastLocal(ray.origin, ray.direction.normalized, maxDistance, out hitInfo);
        }

        internal RaycastHit MakeHit(Vector3 point, Vector3 normal, float distance) =>
            new RaycastHit { m_Collider = this, point = point, normal = normal, distance = distance, triangleIndex = -1 };

        // Slab test of a ray against a local axis-aligned box, in the collider transform's local space.
        internal bool RayLocalBox(Vector3 origin, Vector3 dir, float maxDistance, Vector3 center, Vector3 size, out RaycastHit hit) {
            hit = default;
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(origin) - center;
            Vector3 d = t.InverseTransformVector(dir);
            Vector3 h = Physics.Abs(size) * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++) {
                float oi = o[i], di = d[i], hi = h[i];
                if (Math.Abs(di) < 1e-12f) {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || axis < 0 || tmin > maxDistance) return false;   // origin inside the box: no hit, as in Unity
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0 ? -1f : 1f;
            Vector3 s3 = t.lossyScale;
            Vector3 wn = t.TransformDirection(new Vector3(n.x / NonZero(s3.x), n.y / NonZero(s3.y), n.z / NonZero(s3.z))).normalized;
            hit = MakeHit(origin + dir * tmin, wn, tmin);
            return true;
        }
        internal static float NonZero(float v) => Math.Abs(v) < 1e-12f ? 1e-12f : v;
    }

    public partial class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public BoxCollider() {
            // Added next to a mesh, the box fits the mesh bounds (as Unity does).
            Mesh m = gameObject != null ? GetComponent<MeshFilter>()?.sharedMesh : null;
            if (!IsNull(m)) { center = m.bounds.center; size = m.bounds.size; }
        }

        internal override Bounds WorldBounds() => Renderer.TransformBounds(transform, new Bounds(center, size));
        internal override bool RaycastLocal(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) =>
            RayLocalBox(origin, dir, maxDistance, center, size, out hit);
        internal Obb WorldBox() {
            Transform t = transform;
            return new Obb(t.TransformPoint(center), t.rotation, Physics.Abs(Vector3.Scale(size * 0.5f, t.lossyScale)));
        }
        internal override bool OverlapsBox(Obb box) => WorldBox().Overlaps(box);
    }

    public partial class SphereCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public SphereCollider() {
            Mesh m = gameObject != null ? GetComponent<MeshFilter>()?.sharedMesh : null;
            if (!IsNull(m)) {
                center = m.bounds.center;
                Vector3 e = m.bounds.extents;
                radius = Math.Max(e.x, Math.Max(e.y, e.z));
            }
        }

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius {
            get { Vector3 s = Physics.Abs(transform.lossyScale); return Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z)); }
        }
        internal override Bounds WorldBounds() { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); }
        internal override bool RaycastLocal(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) {
            hit = default;
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, dir), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;                  // origin inside: no hit
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = origin + dir * t;
            hit = MakeHit(p, (p - c).normalized, t);
            return true;
        }
        internal override bool OverlapsBox(Obb box) {
            Vector3 l = box.ToLocal(WorldCenter);
            Vector3 q = new Vector3(Mathf.Clamp(l.x, -box.e.x, box.e.x), Mathf.Clamp(l.y, -box.e.y, box.e.y), Mathf.Clamp(l.z, -box.e.z, box.e.z));
            float r = WorldRadius;
            return (l - q).sqrMagnitude <= r * r;
        }
    }

    // Triangles of sharedMesh, in world space through the transform; front faces only (Physics.queriesHitBackfaces).
    // A ray through an edge or a corner hits: the barycentric test has PhysX's small tolerance.
    public partial class MeshCollider : Collider {
        const float BarycentricTolerance = 1e-5f;

        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The flag is stored but ignored: queries always test the mesh's own triangles, unlike
        /// Unity, where a convex MeshCollider is tested as the convex hull of the mesh.
        /// </summary>
        public bool convex { get; set; }

        public MeshCollider() {
            if (gameObject != null) sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
        }

        internal override Bounds WorldBounds() {
            Mesh m = sharedMesh;
            if (IsNull(m) || m.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
            Transform t = transform;
            Vector3[] v = m.RawVertices;
            Vector3 min = t.TransformPoint(v[0]), max = min;
            for (int i = 1; i < v.Length; i++) { Vector3 p = t.TransformPoint(v[i]); min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }

        internal override bool RaycastLocal(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) {
            hit = default;
            Mesh m = sharedMesh;
            if (IsNull(m)) return false;
            Transform t = transform;
            // The ray in the mesh's local space keeps the world distance as its parameter.
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformVector(dir);
            Bounds grown = m.bounds;
            grown.Expand(grown.size.magnitude * 1e-4f + 1e-6f);
            if (!grown.Contains(o) && !grown.IntersectRay(new Ray(o, d))) return false;
            Vector3 s = t.lossyScale;
            bool mirrored = s.x * s.y * s.z < 0f;
            Vector3[] v = m.RawVertices;
            float best = maxDistance;
            int bestTri = -1;
            float bu = 0f, bv = 0f;
            Vector3 bestN = Vector3.zero;
            int triBase = 0;
            foreach (int[] idx in m.RawTriangleParts) {
                for (int i = 0; i + 2 < idx.Length; i += 3) {
                    Vector3 a = v[idx[i]], b = v[idx[i + 1]], c = v[idx[i + 2]];
                    Vector3 e1 = b - a, e2 = c - a;
                    Vector3 n = Vector3.Cross(e1, e2);
                    float facing = Vector3.Dot(d, n) * (mirrored ? -1f : 1f);
                    if (!Physics.queriesHitBackfaces && facing >= 0f) continue;
                    Vector3 pv = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, pv);
                    if (Math.Abs(det) < 1e-20f) continue;
                    float inv = 1f / det;
                    Vector3 tv = o - a;
                    float u = Vector3.Dot(tv, pv) * inv;
                    if (u < -BarycentricTolerance || u > 1f + BarycentricTolerance) continue;
                    Vector3 qv = Vector3.Cross(tv, e1);
                    float w = Vector3.Dot(d, qv) * inv;
                    if (w < -BarycentricTolerance || u + w > 1f + BarycentricTolerance) continue;
                    float dist = Vector3.Dot(e2, qv) * inv;
                    if (dist < 0f || dist > best) continue;
                    best = dist; bestTri = triBase + i / 3; bu = u; bv = w; bestN = n;
                }
                triBase += idx.Length / 3;
            }
            if (bestTri < 0) return false;
            Vector3 wn = t.TransformDirection(new Vector3(bestN.x / NonZero(s.x), bestN.y / NonZero(s.y), bestN.z / NonZero(s.z)));
            wn /= wn.magnitude;   // a small face's normal is short, not zero
            if (Vector3.Dot(wn, dir) > 0f) wn = -wn;
            hit = MakeHit(origin + dir * best, wn, best);
            hit.triangleIndex = bestTri;
            hit.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
            Vector2[] uv = m.uv;
            if (uv.Length == v.Length) {
                int[] tri = TriangleAt(m, bestTri);
                hit.textureCoord = uv[tri[0]] * (1f - bu - bv) + uv[tri[1]] * bu + uv[tri[2]] * bv;
            }
            return true;
        }

        static int[] TriangleAt(Mesh m, int triangle) {
            int k = triangle;
            foreach (int[] idx in m.RawTriangleParts) {
                if (k < idx.Length / 3) return new[] { idx[k * 3], idx[k * 3 + 1], idx[k * 3 + 2] };
                k -= idx.Length / 3;
            }
            return new[] { 0, 0, 0 };
        }

        internal override bool OverlapsBox(Obb box) {
            Mesh m = sharedMesh;
            if (IsNull(m)) return false;
            if (!WorldBox(box).Intersects(WorldBounds())) return false;
            Transform t = transform;
            Vector3[] w = m.RawVertices.Select(p => t.TransformPoint(p)).ToArray();
            foreach (int[] idx in m.RawTriangleParts)
                for (int i = 0; i + 2 < idx.Length; i += 3)
                    if (box.OverlapsTriangle(w[idx[i]], w[idx[i + 1]], w[idx[i + 2]])) return true;
            return false;
        }
        static Bounds WorldBox(Obb box) {
            Vector3 r = new Vector3(box.Radius(Vector3.right), box.Radius(Vector3.up), box.Radius(Vector3.forward));
            return new Bounds(box.c, r * 2f);
        }
    }

    // State only: nothing is simulated.
    public partial class Rigidbody : Component {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }
}
