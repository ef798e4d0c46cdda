// Starts a scene the way the program does: a fresh engine, a fresh persistent data folder, the host's scene builders.
using System.IO;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public static void Scene(string name) {
            EngineHost.Reset();
            Messenger.Cleanup();
            string data = Path.Combine(Path.GetTempPath(), "m3p-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            EngineHost.LoadFirstScene(name);
        }

        // Runs frames until the condition holds, letting the servers' answers arrive.
        public static bool Until(System.Func<bool> condition, int maxFrames = 600) {
            return EngineHost.RunFramesUntil(condition, maxFrames);
        }
    }
}
