// Starts a scene the way the program does: a fresh engine, a fresh persistent data folder, the host's scene builders.
using System.IO;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        // mode: the mode the scene is opened in (a generate page opens my3DplayerGlobal in its own); a new program has none.
        public static void Scene(string name, UserMode mode = default) {
            Fresh(mode);
            string data = Path.Combine(Path.GetTempPath(), "m3p-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(name);
        }

        // A new program: the engine, the event bus, the controllers' mode and the model list as a new process has them.
        static void Fresh(UserMode mode) {
            ModelScene3D.Reset3DScene(true);
            EngineHost.Reset();
            Messenger.Cleanup();
            AbstractControler.Mode = mode;
        }

        // What the engine logged (exceptions, errors), the scenes asked for and the global page shown: a failed assertion's message.
        public static string Problems() {
            var sb = new System.Text.StringBuilder();
            foreach (var e in EngineHost.LoggedExceptions) sb.AppendLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors) sb.AppendLine("ERR " + e);
            sb.AppendLine("scenes " + string.Join(",", EngineHost.SceneRequests));
            if (GameObject.Find("View")?.GetComponent<ViewGlobal>() != null) sb.AppendLine("page " + ViewGlobal.Instance.GetCurrentPage() + " loading " + ViewGlobal.Instance.IsLoadingScreen);
            return sb.ToString();
        }

        // Runs frames until the condition holds, letting the servers' answers arrive.
        public static bool Until(System.Func<bool> condition, int maxFrames = 600) {
            return EngineHost.RunFramesUntil(condition, maxFrames);
        }
    }
}
