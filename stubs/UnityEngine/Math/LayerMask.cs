// Stand-in for Unity's LayerMask: a 32-bit layer mask and the project's layer-name table.
using System;

namespace UnityEngine {
    [Serializable]
    public partial struct LayerMask {
        int m_Mask;

        // Unity's built-in layers, then the project's own (VR layers).
        static readonly string[] LayerNames = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "VREnvironment", "VRZonePoi", "VRTP", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] : "";
        /// <summary>
        /// Layer names here come from the fixed table above, whereas Unity reads them from the
        /// layer names set in the project's settings, so a layer renamed or added there is unknown
        /// to this stub.
        /// </summary>
        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(LayerNames, layerName);
        }
        public static int GetMask(params string[] layerNames) {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames) {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
