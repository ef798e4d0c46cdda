// scratch (jobsexternal): to be removed
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests.ExternalViewer {
    public class EVScratch : IClassFixture<Servers> {
        readonly ITestOutputHelper _out;
        public EVScratch(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Smoke() {
            EngineHost.LogToConsole = false;
            Play.Scene("my3DplayerGlobal");
            EngineHost.RunFrames(5);
            ControlerGlobal.Instance.ForceOpenCurrentModelInExternal("sample-cube");
            EngineHost.RunFrames(2);
            bool ok = Play.Until(() => ControlerExternalViewer.Instance.IsModelLoaded, 1500);
            _out.WriteLine("loaded " + ok);
            var so = GameObject.Find("SceneObjects");
            void dump(Transform t, string ind) { _out.WriteLine(ind + t.name + " [" + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "]"); if (ind.Length < 12) foreach (Transform c in t) dump(c, ind + "  "); }
            if (so != null) dump(so.transform, "");
            foreach (var e in EngineHost.LoggedExceptions.Take(10)) _out.WriteLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors.Take(20)) _out.WriteLine("ERR " + e);
            _out.WriteLine("scenes: " + string.Join(",", EngineHost.SceneRequests));
            _out.WriteLine("missing: " + string.Join(",", Host.Scenes.MissingTypes));
        }
    }
}
