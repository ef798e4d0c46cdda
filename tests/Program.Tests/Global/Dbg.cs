// TEMP
using System;
using UnityEngine;
namespace Program.Tests.Global {
    static class Dbg {
        public static string Dump() {
            var sb = new System.Text.StringBuilder();
            foreach (var e in EngineHost.LoggedExceptions) sb.AppendLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors) sb.AppendLine("ERR " + e);
            sb.AppendLine("page " + ViewGlobal.Instance.GetCurrentPage() + " loading " + ViewGlobal.Instance.IsLoadingScreen + " scenes " + string.Join(",", EngineHost.SceneRequests));
            return sb.ToString();
        }
    }
}
namespace Program.Tests.Global {
    public class Spy : UnityEngine.MonoBehaviour {
        public static System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
        void OnDisable() { Log.Add("DISABLE " + System.Environment.StackTrace); }
        void OnEnable() { Log.Add("ENABLE " + System.Environment.StackTrace); }
    }
}
namespace Program.Tests.Global {
    static class TempPatch {
        public static void Global() {
            GameObject page = (GameObject)EngineHost.GetField(ViewGlobal.Instance, "_generatePlayersPagePrefab");
            Component players = page.GetComponent<PlayersPageViewGlobal>();
            var bar = (GameObject)EngineHost.GetField(players, "_paginationSytemContainer");
            bar.SetActive(false);
            Component pagination = bar.GetComponent<PaginationSystemGenerate>();
            foreach (string f in new[] { "_previousPageViewerTextObject", "_nextPageViewerTextObject" }) {
                var text = (Component)EngineHost.GetField(pagination, f);
                if (text.transform.parent != bar.transform) continue;
                var group = new GameObject(f + "Group", typeof(RectTransform));
                group.transform.SetParent(bar.transform, false);
                var button = new GameObject(f + "Button", typeof(RectTransform));
                button.transform.SetParent(group.transform, false);
                text.transform.SetParent(button.transform, false);
            }
        }
    }
}
