// Stand-in for Unity's Time: advances by a fixed step per frame (EngineHost.RunFrame), so runs repeat.
namespace UnityEngine {
    public static partial class Time {
        internal static float s_step = 1f / 60f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad => time - s_levelLoadTime;
        internal static float s_levelLoadTime;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// This is the fixed step times timeScale, not Unity's measured frame time, and
        /// realtimeSinceStartup also moves by the step rather than the clock.
        /// </summary>
        public static float deltaTime => s_step * timeScale;
        public static float unscaledDeltaTime => s_step;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance() {
            time += deltaTime;
            unscaledTime += s_step;
            realtimeSinceStartup += s_step;
            frameCount++;
        }
        internal static void ResetClock() {
            time = unscaledTime = realtimeSinceStartup = s_levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
