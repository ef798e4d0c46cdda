// GameObject.CreatePrimitive (rendering's part of GameObject): a mesh, the default material and the matching collider.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject {
        static Material s_defaultMaterial;
        static readonly Dictionary<PrimitiveType, Mesh> s_primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();

        public static GameObject CreatePrimitive(PrimitiveType type) {
            if (!s_primitiveMeshes.TryGetValue(type, out Mesh mesh) || IsNull(mesh)) {
                mesh = PrimitiveMeshes.Build(type);
                s_primitiveMeshes[type] = mesh;
            }
            if (IsNull(s_defaultMaterial)) s_defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = s_defaultMaterial;
            switch (type) {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        internal static void ResetPrimitives() { s_defaultMaterial = null; s_primitiveMeshes.Clear(); }
    }

    internal static class PrimitiveMeshes {
        internal static Mesh Build(PrimitiveType type) {
            var v = new List<Vector3>();
            var uv = new List<Vector2>();
            var tris = new List<int>();
            switch (type) {
                case PrimitiveType.Cube:
                    foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                        Grid(v, uv, tris, n * 0.5f, Tangent(n), Vector3.Cross(n, Tangent(n)), n, 1f, 1);
                    break;
                case PrimitiveType.Plane:
                    Grid(v, uv, tris, Vector3.zero, Vector3.right, Vector3.forward, Vector3.up, 10f, 10);
                    break;
                case PrimitiveType.Quad:
                    Grid(v, uv, tris, Vector3.zero, Vector3.right, Vector3.up, Vector3.back, 1f, 1);
                    break;
                case PrimitiveType.Sphere:
                    Sphere(v, uv, tris, 24, 16);
                    break;
                default:
                    // Capsule and Cylinder end here with NotSupportedException, so CreatePrimitive
                    // throws before any GameObject is made, whereas Unity builds a mesh for every
                    // PrimitiveType.
                    throw new NotSupportedException("CreatePrimitive(" + type + ") is not part of the stand-in.");
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = v.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            if (type == PrimitiveType.Sphere) {
                Vector3[] n = new Vector3[v.Count];
                for (int i = 0; i < n.Length; i++) n[i] = v[i].normalized;
                mesh.normals = n;
            }
            return mesh;
        }

        static Vector3 Tangent(Vector3 n) => Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;

        // A square grid of cells x cells centred on `center`, spanning `size` along axes a and b, seen from `front`;
        // each triangle is wound so that Cross(b - a, c - a) points to the front (Unity's front face).
        static void Grid(List<Vector3> v, List<Vector2> uv, List<int> tris, Vector3 center, Vector3 a, Vector3 b, Vector3 front, float size, int cells) {
            int start = v.Count;
            for (int j = 0; j <= cells; j++)
                for (int i = 0; i <= cells; i++) {
                    float s = (float)i / cells, t = (float)j / cells;
                    v.Add(center + a * ((s - 0.5f) * size) + b * ((t - 0.5f) * size));
                    uv.Add(new Vector2(s, t));
                }
            for (int j = 0; j < cells; j++)
                for (int i = 0; i < cells; i++) {
                    int p = start + j * (cells + 1) + i;
                    AddTri(v, tris, p, p + 1, p + cells + 2, front);
                    AddTri(v, tris, p, p + cells + 2, p + cells + 1, front);
                }
        }

        static void Sphere(List<Vector3> v, List<Vector2> uv, List<int> tris, int lon, int lat) {
            for (int j = 0; j <= lat; j++) {
                float th = Mathf.PI * j / lat;
                for (int i = 0; i <= lon; i++) {
                    float ph = 2f * Mathf.PI * i / lon;
                    v.Add(new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)) * 0.5f);
                    uv.Add(new Vector2((float)i / lon, 1f - (float)j / lat));
                }
            }
            for (int j = 0; j < lat; j++)
                for (int i = 0; i < lon; i++) {
                    int p = j * (lon + 1) + i, q = p + lon + 1;
                    if (j > 0) AddTri(v, tris, p, p + 1, q + 1, (v[p] + v[p + 1] + v[q + 1]));
                    if (j < lat - 1) AddTri(v, tris, p, q + 1, q, (v[p] + v[q + 1] + v[q]));
                }
        }

        static void AddTri(List<Vector3> v, List<int> tris, int a, int b, int c, Vector3 front) {
            if (Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), front) < 0f) { int s = b; b = c; c = s; }
            tris.Add(a); tris.Add(b); tris.Add(c);
        }
    }
}
