// Host-facing part of EngineHost for web requests: the per-request wait of the frame loop, how many are in flight, waiting for them.
using System.Diagnostics;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine {
    public static partial class EngineHost {
        // How long a frame may wait for the response of a request sent in an earlier frame (once per request); 0: never wait.
        public static int WebRequestWaitMs { get; set; } = 10000;

        // Number of UnityWebRequests sent whose HTTP response has not arrived yet.
        public static int PendingWebRequests => UnityWebRequest.InFlight;

        // Blocks (up to timeoutMs) until no web request is in flight; true if none is left.
        public static bool WaitForWebRequests(int timeoutMs = 10000) {
            var sw = Stopwatch.StartNew();
            while (UnityWebRequest.InFlight > 0) {
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(1);
            }
            return true;
        }
    }
}
