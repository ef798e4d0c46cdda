// Stand-in for Unity's Mesh: real vertex, index and sub-mesh data, bounds and normals computed from it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed partial class Mesh : Object {
        internal sealed class Part {
            public int[] indices = new int[0];
            public MeshTopology topology;
        }

        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Color[] m_colors = new Color[0];
        readonly List<Vector2>[] m_uvs = new List<Vector2>[8];
        readonly Dictionary<int, List<Vector3>> m_uvs3 = new Dictionary<int, List<Vector3>>();
        List<Part> m_parts = new List<Part> { new Part() };
        Bounds m_bounds;
        internal MeshFilter m_ownerFilter;   // the filter whose `mesh` made this copy

        public Mesh() { }

        /// <summary>
        /// Only stored. No check here reads it, so UInt16 does not limit the vertex count or index
        /// values, whereas Unity's 16-bit index format cannot go above 65535.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

        public Vector3[] vertices {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
        public Vector3[] normals {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
        public Color[] colors {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }
        public Vector2[] uv { get { return GetUV(0); } set { SetUV(0, value); } }
        public Vector2[] uv4 { get { return GetUV(3); } set { SetUV(3, value); } }
        Vector2[] GetUV(int channel) => m_uvs[channel] == null ? new Vector2[0] : m_uvs[channel].ToArray();
        void SetUV(int channel, Vector2[] value) { m_uvs[channel] = value == null ? null : new List<Vector2>(value); m_uvs3.Remove(channel); }

        public void SetUVs(int channel, List<Vector2> uvs) { SetUV(channel, uvs?.ToArray()); }
        public void SetUVs(int channel, List<Vector3> uvs) {
            m_uvs[channel] = uvs?.Select(v => new Vector2(v.x, v.y)).ToList();
            if (uvs == null) m_uvs3.Remove(channel); else m_uvs3[channel] = new List<Vector3>(uvs);
        }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices?.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals?.ToArray(); }

        // Sub-meshes
        public int subMeshCount {
            get { return m_parts.Count; }
            set {
                if (value < 0) throw new ArgumentException("subMeshCount");
                while (m_parts.Count < value) m_parts.Add(new Part());
                if (m_parts.Count > value) m_parts.RemoveRange(value, m_parts.Count - value);
            }
        }
        // Unity logs (and returns nothing) for a sub-mesh index out of range.
        Part GetPart(int submesh) {
            if (submesh >= 0 && submesh < m_parts.Count) return m_parts[submesh];
            Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
            return new Part();
        }
        bool ValidIndices(int[] indices) {
            foreach (int i in indices)
                if (i < 0 || i >= m_vertices.Length) {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_vertices.Length);
                    return false;
                }
            return true;
        }

        // All the triangles of the triangle sub-meshes, in sub-mesh order (the numbering hit.triangleIndex uses).
        public int[] triangles {
            get { return m_parts.Where(p => p.topology == MeshTopology.Triangles).SelectMany(p => p.indices).ToArray(); }
            set {
                int[] copy = value == null ? new int[0] : (int[])value.Clone();
                if (!ValidIndices(copy)) return;
                m_parts = new List<Part> { new Part { indices = copy, topology = MeshTopology.Triangles } };
                RecalculateBounds();
            }
        }
        public int[] GetTriangles(int submesh) {
            Part p = GetPart(submesh);
            return p.topology == MeshTopology.Triangles ? (int[])p.indices.Clone() : new int[0];
        }
        public MeshTopology GetTopology(int submesh) => GetPart(submesh).topology;
        public SubMeshDescriptor GetSubMesh(int index) {
            Part p = GetPart(index);
            int start = 0;
            for (int i = 0; i < index && i < m_parts.Count; i++) start += m_parts[i].indices.Length;
            return new SubMeshDescriptor(start, p.indices.Length, p.topology);
        }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true, 0); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetTriangles(triangles, submesh, calculateBounds, 0); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true, 0); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { SetIndices(indices, topology, submesh, calculateBounds, 0); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex) {
            if (submesh < 0 || submesh >= m_parts.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            int[] copy = indices == null ? new int[0] : indices.Select(i => i + baseVertex).ToArray();
            if (!ValidIndices(copy)) return;
            m_parts[submesh] = new Part { indices = copy, topology = topology };
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored and the mesh is always emptied the same way, bounds
        /// included; in Unity the flag decides whether the vertex attribute layout is kept.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_colors = new Color[0];
            Array.Clear(m_uvs, 0, m_uvs.Length); m_uvs3.Clear();
            m_parts = new List<Part> { new Part() };
            m_bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (m_vertices.Length == 0) { m_bounds = new Bounds(); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            m_bounds = b;
        }

        // Area-weighted face normals summed per vertex (vertices are not merged, as in Unity).
        public void RecalculateNormals() {
            var n = new Vector3[m_vertices.Length];
            foreach (Part p in m_parts) {
                if (p.topology != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < p.indices.Length; i += 3) {
                    int a = p.indices[i], b = p.indices[i + 1], c = p.indices[i + 2];
                    Vector3 f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }
        /// <summary>
        /// Optimize and MarkDynamic do nothing in this stub. Unity reorders the mesh data for the
        /// GPU vertex cache in Optimize, and in MarkDynamic marks the mesh for frequent updates.
        /// </summary>
        public void Optimize() { }
        public void MarkDynamic() { }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
            // Only positions, normals, UV channel 0 and indices are gathered; the Clear below
            // drops colors and every other UV channel. Unity's CombineMeshes also carries vertex
            // colors and the other UV channels.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uv0 = new List<Vector2>();
            var parts = new List<Part>();
            var merged = new List<int>();
            foreach (CombineInstance ci in combine) {
                Mesh m = ci.mesh;
                if (IsNull(m)) continue;
                if (ci.subMeshIndex < 0 || ci.subMeshIndex >= m.subMeshCount) continue;
                int offset = verts.Count;
                Matrix4x4 mat = ci.transform;
                foreach (Vector3 v in m.m_vertices) verts.Add(useMatrices ? mat.MultiplyPoint3x4(v) : v);
                if (m.m_normals.Length == m.m_vertices.Length)
                    foreach (Vector3 v in m.m_normals) norms.Add(useMatrices ? mat.MultiplyVector(v).normalized : v);
                else norms.AddRange(new Vector3[m.m_vertices.Length]);
                if (m.m_uvs[0] != null && m.m_uvs[0].Count == m.m_vertices.Length) uv0.AddRange(m.m_uvs[0]);
                else uv0.AddRange(new Vector2[m.m_vertices.Length]);
                Part src = m.m_parts[ci.subMeshIndex];
                int[] idx = src.indices.Select(i => i + offset).ToArray();
                if (mergeSubMeshes) merged.AddRange(idx);
                else parts.Add(new Part { indices = idx, topology = src.topology });
            }
            Clear();
            m_vertices = verts.ToArray();
            if (norms.Any(v => v != Vector3.zero)) m_normals = norms.ToArray();
            if (uv0.Any(v => v != Vector2.zero)) m_uvs[0] = uv0;
            m_parts = mergeSubMeshes ? new List<Part> { new Part { indices = merged.ToArray(), topology = MeshTopology.Triangles } } : parts;
            if (m_parts.Count == 0) m_parts.Add(new Part());
            RecalculateBounds();
        }

        // The copy MeshFilter.mesh makes of a shared mesh.
        internal Mesh Copy() {
            var c = new Mesh();
            c.name = name;
            c.m_vertices = (Vector3[])m_vertices.Clone();
            c.m_normals = (Vector3[])m_normals.Clone();
            c.m_colors = (Color[])m_colors.Clone();
            for (int i = 0; i < m_uvs.Length; i++) c.m_uvs[i] = m_uvs[i] == null ? null : new List<Vector2>(m_uvs[i]);
            foreach (var kv in m_uvs3) c.m_uvs3[kv.Key] = new List<Vector3>(kv.Value);
            c.m_parts = m_parts.Select(p => new Part { indices = (int[])p.indices.Clone(), topology = p.topology }).ToList();
            c.m_bounds = m_bounds;
            c.indexFormat = indexFormat;
            return c;
        }

        // Read access for the physics without copying.
        internal Vector3[] RawVertices => m_vertices;
        internal IEnumerable<int[]> RawTriangleParts => m_parts.Where(p => p.topology == MeshTopology.Triangles).Select(p => p.indices);
    }

    public static partial class StaticBatchingUtility {
        /// <summary>
        /// Does nothing, so the objects keep their own meshes; Unity merges them into static
        /// batches under the root.
        /// </summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}

namespace UnityEngine.Rendering {
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public struct SubMeshDescriptor {
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles) {
            this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology;
        }
        public MeshTopology topology { get; set; }
        public int indexStart { get; set; }
        public int indexCount { get; set; }
    }
}
