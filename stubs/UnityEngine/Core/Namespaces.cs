// Unity namespaces that src names in `using` directives without using a type of them (UnityEngine.Android).
namespace UnityEngine.Android {
    internal static class NamespaceMarker { }
}
