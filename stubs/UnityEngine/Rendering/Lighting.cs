// Stand-in for Unity's lights, reflection probes, RenderSettings and QualitySettings: settings kept, nothing lit.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public partial class Light : Behaviour {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed partial class ReflectionProbe : Behaviour {
        int m_renders;
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public int resolution { get; set; } = 128;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool boxProjection { get; set; }
        // Rendering is immediate and blank; the id of the render is returned.
        public int RenderProbe() => ++m_renders;
    }

    public static partial class DynamicGI {
        /// <summary>
        /// Does nothing in this stub, while Unity schedules an update of the environment lighting
        /// and reflections.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public static partial class RenderSettings {
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get { return ambientSkyColor; } set { ambientSkyColor = value; } }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;

        internal static void ResetAll() {
            skybox = null; ambientMode = AmbientMode.Skybox; ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f); ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            ambientIntensity = 1f; fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogMode = FogMode.ExponentialSquared; fogDensity = 0.01f;
        }
    }

    // The project's quality levels, each with its own settings; the properties read and write the current level.
    public static partial class QualitySettings {
        internal sealed class Level {
            public string name;
            public int antiAliasing;
            public ShadowQuality shadows;
            public float shadowDistance = 150f;
            public int shadowCascades = 4;
            public Level Copy() => (Level)MemberwiseClone();
        }
        static readonly Level[] s_defaults = {
            new Level { name = "Performance", antiAliasing = 0, shadows = ShadowQuality.HardOnly, shadowDistance = 40f, shadowCascades = 1 },
            new Level { name = "Good", antiAliasing = 4, shadows = ShadowQuality.All },
            new Level { name = "Good Webgl", antiAliasing = 2, shadows = ShadowQuality.All, shadowCascades = 2 },
        };
        const int DefaultLevel = 1;
        static Level[] s_levels = s_defaults.Select(l => l.Copy()).ToArray();
        static int s_current = DefaultLevel;
        static Level Cur => s_levels[s_current];

        public static string[] names => s_levels.Select(l => l.name).ToArray();
        public static int GetQualityLevel() => s_current;
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// applyExpensiveChanges is ignored here, and the new level's values are read at once; in
        /// Unity, passing false leaves expensive changes such as anti-aliasing unapplied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
            if (index >= 0 && index < s_levels.Length) s_current = index;
        }

        // Unity keeps 0, 2, 4 or 8 samples.
        public static int antiAliasing {
            get { return Cur.antiAliasing; }
            set { Cur.antiAliasing = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 0; }
        }
        public static ShadowQuality shadows { get { return Cur.shadows; } set { Cur.shadows = value; } }
        public static float shadowDistance { get { return Cur.shadowDistance; } set { Cur.shadowDistance = Math.Max(0f, value); } }
        public static int shadowCascades {
            get { return Cur.shadowCascades; }
            set { Cur.shadowCascades = value >= 4 ? 4 : value >= 2 ? 2 : 1; }
        }

        internal static void ResetAll() {
            s_levels = s_defaults.Select(l => l.Copy()).ToArray();
            s_current = DefaultLevel;
        }
    }
}

namespace UnityEngine.Rendering {
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
}
