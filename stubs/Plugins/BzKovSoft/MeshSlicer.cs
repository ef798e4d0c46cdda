// Stand-in for BzKovSoft.ObjectSlicer's mesh cutting: clips every triangle by the plane and builds caps from the cut edges.
using System.Collections.Generic;
using UnityEngine;

namespace BzKovSoft.ObjectSlicer {
    internal static class MeshSlicer {
        const float Eps = 1e-6f;

        struct V {
            public Vector3 p, n;
            public Vector2 uv;
            public static V Lerp(V a, V b, float t) {
                return new V { p = a.p + (b.p - a.p) * t, n = (a.n + (b.n - a.n) * t).normalized, uv = a.uv + (b.uv - a.uv) * t };
            }
        }

        // Builds the sliced copy of `source` (kept side: plane distance <= 0) under a new sibling object.
        internal static GameObject Slice(GameObject source, Plane worldPlane, Color? capColor) {
            Transform src = source.transform;
            GameObject root = new GameObject(source.name + "_sliced");
            root.transform.SetParent(src.parent, false);
            root.transform.localPosition = src.localPosition;
            root.transform.localRotation = src.localRotation;
            root.transform.localScale = src.localScale;

            foreach (MeshFilter filter in source.GetComponentsInChildren<MeshFilter>()) {
                if (filter == null || filter.sharedMesh == null) continue;
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (renderer == null || !filter.gameObject.activeInHierarchy) continue;
                Mesh cut = SliceMesh(filter.sharedMesh, filter.transform, root.transform, worldPlane, out bool hasCap);
                if (cut == null) continue;

                GameObject part = new GameObject(filter.gameObject.name);
                part.transform.SetParent(root.transform, false);
                part.AddComponent<MeshFilter>().sharedMesh = cut;
                MeshRenderer r = part.AddComponent<MeshRenderer>();
                List<Material> mats = new List<Material>(renderer.sharedMaterials);
                while (mats.Count < filter.sharedMesh.subMeshCount) mats.Add(mats.Count > 0 ? mats[0] : null);
                if (mats.Count > filter.sharedMesh.subMeshCount) mats.RemoveRange(filter.sharedMesh.subMeshCount, mats.Count - filter.sharedMesh.subMeshCount);
                if (hasCap) {
                    Material cap = mats.Count > 0 && mats[0] != null ? new Material(mats[0]) : new Material(Shader.Find("Standard"));
                    cap.name = "SliceCap";
                    if (capColor.HasValue) cap.color = capColor.Value;
                    mats.Add(cap);
                }
                r.sharedMaterials = mats.ToArray();
            }
            return root;
        }

        // The kept part of one mesh in the result root's space (a submesh per source submesh, plus one for the caps); null when nothing is kept.
        static Mesh SliceMesh(Mesh mesh, Transform from, Transform to, Plane plane, out bool hasCap) {
            hasCap = false;
            // BzKovSoft's slicer also carries tangents and other vertex data across the cut, but
            // this stub reads only positions, normals and the first UV set, so any tangents,
            // vertex colours or further UV sets of the source mesh are left out of the sliced
            // mesh.
            Vector3[] verts = mesh.vertices;
            Vector3[] norms = mesh.normals;
            Vector2[] uvs = mesh.uv;
            bool hasNormals = norms != null && norms.Length == verts.Length;
            bool hasUvs = uvs != null && uvs.Length == verts.Length;

            V[] world = new V[verts.Length];
            for (int i = 0; i < verts.Length; i++) {
                world[i].p = from.TransformPoint(verts[i]);
                world[i].n = hasNormals ? from.TransformDirection(norms[i]).normalized : Vector3.zero;
                world[i].uv = hasUvs ? uvs[i] : Vector2.zero;
            }

            List<V> outVerts = new List<V>();
            List<List<int>> outSubs = new List<List<int>>();
            List<(Vector3 a, Vector3 b)> segments = new List<(Vector3, Vector3)>();
            int kept = 0;

            for (int s = 0; s < mesh.subMeshCount; s++) {
                List<int> tris = new List<int>();
                int[] src = mesh.GetTriangles(s);
                for (int t = 0; t + 2 < src.Length; t += 3) {
                    V[] tri = { world[src[t]], world[src[t + 1]], world[src[t + 2]] };
                    List<V> poly = Clip(tri, plane, segments);
                    for (int k = 1; k + 1 < poly.Count; k++) {
                        int baseIndex = outVerts.Count;
                        outVerts.Add(poly[0]); outVerts.Add(poly[k]); outVerts.Add(poly[k + 1]);
                        tris.Add(baseIndex); tris.Add(baseIndex + 1); tris.Add(baseIndex + 2);
                        kept++;
                    }
                }
                outSubs.Add(tris);
            }
            if (kept == 0) return null;

            List<int> capTris = BuildCaps(segments, plane.normal, outVerts);
            if (capTris.Count > 0) { outSubs.Add(capTris); hasCap = true; }

            Vector3[] pos = new Vector3[outVerts.Count];
            Vector3[] nor = new Vector3[outVerts.Count];
            Vector2[] uv = new Vector2[outVerts.Count];
            for (int i = 0; i < outVerts.Count; i++) {
                pos[i] = to.InverseTransformPoint(outVerts[i].p);
                nor[i] = to.InverseTransformDirection(outVerts[i].n).normalized;
                uv[i] = outVerts[i].uv;
            }
            Mesh result = new Mesh();
            result.name = mesh.name + "_sliced";
            if (pos.Length > 65535) result.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            result.vertices = pos;
            if (hasNormals) result.normals = nor;
            if (hasUvs) result.uv = uv;
            result.subMeshCount = outSubs.Count;
            for (int s = 0; s < outSubs.Count; s++) result.SetTriangles(outSubs[s].ToArray(), s);
            if (!hasNormals) result.RecalculateNormals();
            result.RecalculateBounds();
            return result;
        }

        // Sutherland-Hodgman against the kept half-space; records the cut edge of the triangle.
        static List<V> Clip(V[] tri, Plane plane, List<(Vector3, Vector3)> segments) {
            List<V> output = new List<V>(4);
            List<Vector3> cuts = new List<Vector3>(2);
            for (int i = 0; i < 3; i++) {
                V a = tri[i], b = tri[(i + 1) % 3];
                float da = plane.GetDistanceToPoint(a.p), db = plane.GetDistanceToPoint(b.p);
                bool ina = da <= Eps, inb = db <= Eps;
                if (ina) output.Add(a);
                if (ina != inb) {
                    float t = da / (da - db);
                    V c = V.Lerp(a, b, t);
                    output.Add(c);
                    cuts.Add(c.p);
                }
            }
            if (cuts.Count == 2 && (cuts[0] - cuts[1]).sqrMagnitude > Eps * Eps) segments.Add((cuts[0], cuts[1]));
            return output;
        }

        // Chains the cut segments into loops and fills each with a fan facing the plane's normal.
        static List<int> BuildCaps(List<(Vector3 a, Vector3 b)> segments, Vector3 normal, List<V> outVerts) {
            List<int> tris = new List<int>();
            List<(Vector3 a, Vector3 b)> left = new List<(Vector3, Vector3)>(segments);
            const float join = 1e-4f;
            while (left.Count > 0) {
                List<Vector3> loop = new List<Vector3> { left[0].a, left[0].b };
                left.RemoveAt(0);
                bool grown = true;
                while (grown && left.Count > 0) {
                    grown = false;
                    Vector3 end = loop[loop.Count - 1];
                    for (int i = 0; i < left.Count; i++) {
                        if ((left[i].a - end).sqrMagnitude < join * join) { loop.Add(left[i].b); left.RemoveAt(i); grown = true; break; }
                        if ((left[i].b - end).sqrMagnitude < join * join) { loop.Add(left[i].a); left.RemoveAt(i); grown = true; break; }
                    }
                }
                if ((loop[0] - loop[loop.Count - 1]).sqrMagnitude < join * join) loop.RemoveAt(loop.Count - 1);
                if (loop.Count < 3) continue;

                Vector3 centre = Vector3.zero;
                foreach (Vector3 p in loop) centre += p;
                centre /= loop.Count;
                Vector3 n = normal.normalized;
                int c = outVerts.Count;
                outVerts.Add(new V { p = centre, n = n });
                int first = outVerts.Count;
                foreach (Vector3 p in loop) outVerts.Add(new V { p = p, n = n });
                for (int i = 0; i < loop.Count; i++) {
                    int i0 = first + i, i1 = first + (i + 1) % loop.Count;
                    // Unity's front faces are clockwise seen from the front, where Cross(b - a, c - a) points
                    Vector3 cross = Vector3.Cross(outVerts[i0].p - centre, outVerts[i1].p - centre);
                    if (Vector3.Dot(cross, n) > 0f) { tris.Add(c); tris.Add(i0); tris.Add(i1); }
                    else { tris.Add(c); tris.Add(i1); tris.Add(i0); }
                }
            }
            return tris;
        }
    }
}
