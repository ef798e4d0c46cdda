// The engine's record of a failed run, as an assertion's message.
using System;
using UnityEngine;
namespace Program.Tests.Global {
    static class Dbg {
        public static string Dump() {
            var sb = new System.Text.StringBuilder();
            foreach (var e in EngineHost.LoggedExceptions) sb.AppendLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors) sb.AppendLine("ERR " + e);
            sb.AppendLine("scenes " + string.Join(",", EngineHost.SceneRequests));
            if (GameObject.Find("View")?.GetComponent<ViewGlobal>() != null) sb.AppendLine("page " + ViewGlobal.Instance.GetCurrentPage() + " loading " + ViewGlobal.Instance.IsLoadingScreen);
            return sb.ToString();
        }
    }
}
