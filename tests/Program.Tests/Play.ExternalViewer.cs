// Helpers of the external viewer tests: opening a published model in the viewer the way the global page does, and its UI parts.
using System.Net.Http;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public const string SampleDocument = "sample-cube";

        // The global page's "open in the external viewer" (ControlerGlobal.ForceOpenCurrentModelInExternal) with a
        // publication id, logged in as the seed user or not; true once the model and its UI are loaded.
        public static bool Viewer(bool logIn = false, string id = SampleDocument) {
            if (logIn) LogIn();
            else { Scene("my3DplayerGlobal"); EngineHost.RunFrames(2); }
            ControlerGlobal.Instance.ForceOpenCurrentModelInExternal(id);
            return Until(() => GameObject.Find("ControlerExternalViewer") != null && ControlerExternalViewer.Instance.IsModelLoaded && !AbstractView.AbstractInstance.IsLoadingScreen, 1500);
        }

        // A part of the viewer's UI that ViewExternalViewer instantiated (_settingsMenuExternalView, _instantBarExternalViewer ...).
        public static T Ui<T>(string field) => Get<T>(ViewExternalViewer.Instance, field);

        // The message key of the message popup on screen, or null.
        public static string ShownPopupMessageId() {
            var popup = Object.FindObjectOfType<MessagePopupView>();
            return popup != null && popup.gameObject.activeInHierarchy ? Get<LanguageText>(popup, "_messageText").LanguageID : null;
        }

        // What the document server holds for a document: its scene datas ({"value":...}) or a file.
        public static string DocumentDatas(Servers s, string id = SampleDocument) {
            using var http = new HttpClient();
            return http.GetStringAsync(s.Url + "datakit/documents/" + id + "/datas").GetAwaiter().GetResult();
        }
    }
}
