// Stand-in for Unity's Application: paths (repo's StreamingAssets, a temp persistent folder), Quit, logged ExternalCall/OpenURL, events.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Spanish = 34, Chinese = 6, Unknown = 42 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static partial class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event Action<string> deepLinkActivated;
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static bool isPlaying => true;
        /// <summary>
        /// isEditor is always false and platform always LinuxPlayer in this stub, whatever machine
        /// runs it, unlike Unity, which reports where the code actually runs.
        /// </summary>
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string absoluteURL { get; set; } = "";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string version => "1.0";
        public static string productName => "My3DPlayer";
        public static string companyName => "My3DPlayer";
        public static string identifier => "com.my3dplayer.app";
        /// <summary>
        /// Always reports a local network in this stub, unlike Unity, which reflects the device's
        /// actual connection state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // <repo>: EngineHost.RepoRoot if the host set it, else found from this source file's place (stubs/UnityEngine/Core).
        static string RepoRoot => EngineHost.RepoRoot ?? (EngineHost.RepoRoot = FindRepoRoot());
        static string FindRepoRoot([CallerFilePath] string thisFile = "") {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, Path.GetDirectoryName(thisFile) }) {
                for (string d = start; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                    if (Directory.Exists(Path.Combine(d, "src", "Assets")) && Directory.Exists(Path.Combine(d, "stubs"))) return d;
            }
            return Directory.GetCurrentDirectory();
        }

        public static string dataPath => Path.Combine(RepoRoot, "src", "Assets");
        public static string streamingAssetsPath => Path.Combine(RepoRoot, "src", "Assets", "StreamingAssets");
        public static string persistentDataPath {
            get {
                string p = EngineHost.PersistentDataPath ?? (EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "My3DPlayer", "persistent"));
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string temporaryCachePath {
            get { string p = Path.Combine(persistentDataPath, "..", "cache"); Directory.CreateDirectory(p); return Path.GetFullPath(p); }
        }

        public static void Quit() { Quit(0); }
        /// <summary>
        /// Quit here only records the exit code, sets QuitRequested and raises quitting once, and
        /// the process keeps running, unlike a Unity player, which shuts down.
        /// </summary>
        public static void Quit(int exitCode) {
            if (EngineHost.QuitRequested) return;
            Debug.Log("Application.Quit(" + exitCode + ")");
            EngineHost.QuitRequested = true;
            EngineHost.ExitCode = exitCode;
            quitting?.Invoke();
        }

        /// <summary>
        /// This stub opens no browser or handler, unlike Unity: the URL is only logged and kept in
        /// EngineHost.OpenedURLs.
        /// </summary>
        public static void OpenURL(string url) {
            Debug.Log("Application.OpenURL: " + url);
            EngineHost.OpenedURLs.Add(url);
        }
        public static void ExternalCall(string functionName, params object[] args) {
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ")");
            EngineHost.ExternalCalls.Add((functionName, args ?? new object[0]));
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
        internal static void ClearEvents() { deepLinkActivated = null; logMessageReceived = null; quitting = null; }
    }
}
