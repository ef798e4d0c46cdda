// Stand-in for Unity's profiling (Unity.Profiling, UnityEngine.Profiling): recorders that count nothing, as nothing is drawn.
using System;

namespace Unity.Profiling {
    public partial struct ProfilerCategory {
        readonly string m_name;
        public ProfilerCategory(string categoryName) { m_name = categoryName; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public override string ToString() => m_name;
    }

    public partial struct ProfilerRecorder : IDisposable {
        bool m_valid;
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1) => new ProfilerRecorder { m_valid = true };
        public bool Valid => m_valid;
        public long LastValue => 0;
        public void Dispose() { m_valid = false; }
    }
}

namespace UnityEngine.Profiling {
    // src only imports the namespace.
    public static partial class Profiler { }
}
