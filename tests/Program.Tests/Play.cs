// Starts a scene the way the program does: a fresh engine, a fresh persistent data folder, the host's scene builders.
using System.IO;
using System.Linq;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        // mode: the mode the scene is opened in (a generate page opens my3DplayerGlobal in its own); a new program has none.
        // link: a deep link on the program's command line (my3dviewer:{json}), as the OS starts it from a web page.
        public static void Scene(string name, UserMode mode = default, string link = null) {
            Fresh(mode);
            // Delivered after Fresh, which has just delivered the plain command line; the other
            // order would leave the program without the link.
            if (link != null) Host.Program.DeliverDeepLinkAsTheOSDoes(s_commandLine.Append(link).ToArray());
            // A new random folder per scene, so no PlayerPrefs or files carry over from another
            // test.
            string data = Path.Combine(Path.GetTempPath(), "m3p-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(name);
        }

        // The test process's own command line (no link on it).
        static readonly string[] s_commandLine = System.Environment.GetCommandLineArgs();

        // A new program: the engine, the event bus, the controllers' mode, the model list and the command line as a new process has them.
        static void Fresh(UserMode mode) {
            // A copy, so the callee cannot change the command line that every test shares.
            Host.Program.DeliverDeepLinkAsTheOSDoes((string[])s_commandLine.Clone());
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
            // ViewGlobal.Instance is read only when a View object holds a ViewGlobal; other
            // scenes, such as the preview, have none.
            if (GameObject.Find("View")?.GetComponent<ViewGlobal>() != null) sb.AppendLine("page " + ViewGlobal.Instance.GetCurrentPage() + " loading " + ViewGlobal.Instance.IsLoadingScreen);
            return sb.ToString();
        }

        // Runs frames until the condition holds, letting the servers' answers arrive.
        public static bool Until(System.Func<bool> condition, int maxFrames = 600) {
            return EngineHost.RunFramesUntil(condition, maxFrames);
        }
    }
}
