// TEMP
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
namespace Program.Tests.Editor {
    public class EditorScratch {
        internal static void Patch() {
            var d = (Dictionary<string, string[]>)typeof(Host.Scenes).GetField("s_prefabFields", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var f in new[] { "_prefabNodeWithChildren", "_prefabNodeNoChildren", "_prefabNodeWithChildrenHidden", "_prefabNodeNoChildrenHidden" })
                d["TreeView." + f] = new[] { "TreeViewNode" };
            var tw = (Dictionary<string, Action<GameObject>>)typeof(Host.Scenes).GetField("s_tweaks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            tw["AbstractView._TreeViewPrefab"] = go => {
                var tv = go.GetComponent<TreeView>();
                var sv = new GameObject("_ScrollView", typeof(RectTransform)); sv.transform.SetParent(go.transform, false); sv.AddComponent<UnityEngine.UI.ScrollRect>();
                var fl = new GameObject("FondList", typeof(RectTransform)); fl.transform.SetParent(sv.transform, false);
                EngineHost.SetField(tv, "_ScrollView", sv); EngineHost.SetField(tv, "FondList", fl);
            };
        }
        [Fact]
        public void Boot() {
            Patch();
            using var s = new Servers();
            bool ok = Play.OpenStepEditor();
            Play.Until(() => false, 100);
            System.Console.WriteLine("POIs " + ModelEditor.Instance.GetPOICount() + " cur " + ModelEditor.Instance.GetCurrentPOIindex() + " objs " + ModelEditor.Instance.Objects3DNumber);
            foreach (var go in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(m => m.GetType().Name).Distinct()) System.Console.Write(go + " ");
            Assert.True(ok && EngineHost.LoggedExceptions.Count == 0 && EngineHost.LoggedErrors.Count == 0, Play.Problems());
        }
    }
}
