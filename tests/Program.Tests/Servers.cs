// Starts the servers' replacement (stubs/Backend) on a free port of 127.0.0.1 with a fresh copy of its seed data,
// and points the project's settings at it.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Program.Tests {
    public class Servers : IDisposable {
        readonly WebApplication _app;
        public string Url { get; }

        public Servers() : this(new string[0]) { }

        // args: more of the replacement's command line (--site FOLDER ...).
        protected Servers(params string[] args) {
            // Port 0 lets the system pick a free port, and Url reads the bound address after the
            // start. Without config reloading, no config file watchers are started.
            _app = Backend.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--hostBuilder:reloadConfigOnChange=false" }.Concat(args).ToArray());
            _app.StartAsync().GetAwaiter().GetResult();
            Url = _app.Urls.First() + "/";
            // A global setting: every server call goes to the most recently started instance.
            EditorConfigConst.Server = Url;
        }

        public void Dispose() {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();   // its file watchers too
        }
    }
}
