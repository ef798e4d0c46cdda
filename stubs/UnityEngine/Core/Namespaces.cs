// Unity namespaces that src names in `using` directives without using a type of them (UnityEngine.Android, UnityEngine.Analytics).
namespace UnityEngine.Android {
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Analytics {
    internal static class NamespaceMarker { }
}
