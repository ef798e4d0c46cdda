// Stand-in for Unity's renderers and MeshFilter: materials (with `material` as a per-renderer copy), world bounds, line positions; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum LineAlignment { View = 0, TransformZ = 1 }

    public partial class Renderer : Component {
        Material[] m_materials = new Material[0];
        Material[] Mats => m_materials ??= new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled on an active object, with no camera or culling
        /// involved, unlike Unity, where it is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial {
            get { return Mats.Length > 0 ? Mats[0] : null; }
            set {
                if (Mats.Length == 0) m_materials = new[] { value };
                else m_materials[0] = value;
            }
        }
        public Material[] sharedMaterials {
            get { return (Material[])Mats.Clone(); }
            set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Unity's `material`: the first time it is read, the shared material is replaced by a copy owned by this renderer.
        Material Own(int i) {
            Material m = Mats[i];
            if (IsNull(m)) return null;
            if (m.m_instanceOwner == this) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            copy.m_instanceOwner = this;
            m_materials[i] = copy;
            return copy;
        }
        public Material material {
            get { return Mats.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        public Material[] materials {
            get {
                for (int i = 0; i < Mats.Length; i++) Own(i);
                return (Material[])Mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        // Empty for a disabled renderer or an inactive object, as in Unity.
        public Bounds bounds => enabled && gameObject.activeInHierarchy ? ComputeWorldBounds() : new Bounds();

        internal virtual Bounds ComputeLocalBounds() => new Bounds();
        internal virtual Bounds ComputeWorldBounds() => TransformBounds(transform, ComputeLocalBounds());

        // The world AABB of the 8 corners of a local box.
        internal static Bounds TransformBounds(Transform t, Bounds local) {
            Vector3 c = local.center, e = local.extents;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++) {
                Vector3 p = t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                if (i == 0) { min = max = p; } else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    public partial class MeshRenderer : Renderer {
        internal override Bounds ComputeLocalBounds() {
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            return IsNull(m) ? new Bounds() : m.bounds;
        }
        internal override Bounds ComputeWorldBounds() {
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            return IsNull(m) ? new Bounds(transform.position, Vector3.zero) : TransformBounds(transform, m.bounds);
        }
    }

    public partial class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh { get; set; }
        internal override Bounds ComputeLocalBounds() => IsNull(sharedMesh) ? new Bounds() : sharedMesh.bounds;
        internal override Bounds ComputeWorldBounds() => IsNull(sharedMesh) ? new Bounds(transform.position, Vector3.zero) : TransformBounds(transform, sharedMesh.bounds);
    }

    public partial class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds ComputeLocalBounds() => IsNull(sprite) ? new Bounds() : sprite.bounds;
    }

    public partial class LineRenderer : Renderer {
        Vector3[] m_positions = new Vector3[2];   // Unity's LineRenderer starts with two positions
        Vector3[] Positions => m_positions ??= new Vector3[2];
        AnimationCurve m_widthCurve;

        public int positionCount {
            get { return Positions.Length; }
            set {
                if (value < 0) value = 0;
                Vector3[] p = Positions;
                Array.Resize(ref p, value);
                m_positions = p;
            }
        }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_positions[index] = position;
        }
        public Vector3 GetPosition(int index) {
            if (index < 0 || index >= Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_positions[index];
        }
        public void SetPositions(Vector3[] positions) {
            if (positions == null) return;
            int n = Math.Min(positions.Length, Positions.Length);
            Array.Copy(positions, m_positions, n);
        }

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        /// <summary>
        /// Once a curve is assigned, startWidth and endWidth no longer follow or change it, unlike
        /// Unity, where those two properties read and write the end keys of the width curve.
        /// </summary>
        public AnimationCurve widthCurve {
            get { return m_widthCurve ?? new AnimationCurve(new Keyframe(0f, startWidth), new Keyframe(1f, endWidth)); }
            set { m_widthCurve = value; }
        }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public LineAlignment alignment { get; set; } = LineAlignment.View;

        internal override Bounds ComputeWorldBounds() {
            if (Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
            Vector3 first = useWorldSpace ? m_positions[0] : transform.TransformPoint(m_positions[0]);
            var b = new Bounds(first, Vector3.zero);
            foreach (Vector3 p in m_positions) b.Encapsulate(useWorldSpace ? p : transform.TransformPoint(p));
            return b;
        }
    }

    public sealed partial class MeshFilter : Component {
        Mesh m_mesh;

        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
        // Unity's `mesh`: reading it replaces a shared mesh by this filter's own copy.
        public Mesh mesh {
            get {
                if (IsNull(m_mesh)) {
                    m_mesh = new Mesh { m_ownerFilter = this };
                } else if (m_mesh.m_ownerFilter != this) {
                    Mesh copy = m_mesh.Copy();
                    copy.name = m_mesh.name + " Instance";
                    copy.m_ownerFilter = this;
                    m_mesh = copy;
                }
                return m_mesh;
            }
            set {
                m_mesh = value;
                if (!IsNull(value)) value.m_ownerFilter = this;
            }
        }
    }

    public partial class Skybox : Behaviour {
        public Material material { get; set; }
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
