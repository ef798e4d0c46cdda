// The web page bridge: the page's calls in (SendMessage to ExternDialControler / GlobalEditorToEngine_Ctrl) reach their jobs, the app's calls out carry their arguments.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class WebPageBridgeTests {
        // What the page's JavaScript does: SendMessage on the bridge object by name.
        static void FromPage(string method, string arg = null) => GameObject.Find("ExternDialControler").SendMessage(method, arg);

        static string LastCall() => EngineHost.ExternalCalls.Last().function + "(" + string.Join(",", EngineHost.ExternalCalls.Last().args) + ")";

        static string Info(string backend) => "{\"user\":{\"Email\":\"demo@example.com\",\"Langague\":\"en\"},\"server\":{\"BackendURL\":\"" + backend + "\"}}";

        [Fact]
        public void ThePageSetsTheServerAndReturnsToTheHomePage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            ExternDialControler.Instance.GetGlobalInformations();
            Assert.Equal("GetGlobalInformations", EngineHost.ExternalCalls.Last().function);
            FromPage("SetGlobalInformations", Info("http://localhost:5080/api/"));
            Assert.Equal(EditorConfigConst.ServerType.LocalHost, EditorConfigConst.SERVER);

            ControlerGlobal.Instance.OpenSequencesPageForPlayerId(Play.SamplePlayerId);
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)));
            FromPage("ReturnPreviousPage");
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
        }

        [Fact]
        public void TheServerOfTheGlobalInformationsPicksTheEnvironmentAndAGenerateSiteItsMode() {
            Play.GlobalScene();
            ExternDialControler.Instance.SetGlobalInformations(Info("https://api.m3v.dev.example.com/"));
            Assert.Equal(EditorConfigConst.ServerType.Dev, EditorConfigConst.SERVER);
            Assert.Equal(UserMode.Generate3D, AbstractControler.Mode);
            AbstractControler.SetMode(UserMode.Global);   // the mode outlives the scene: don't leave it to the next test
            ExternDialControler.Instance.SetGlobalInformations(Info("https://preprod.example.com/api/"));
            Assert.Equal(EditorConfigConst.ServerType.Preprod, EditorConfigConst.SERVER);
            ExternDialControler.Instance.SetGlobalInformations(Info(EditorConfigConst.M3PURL_PROD));
            Assert.Equal(EditorConfigConst.ServerType.Prod, EditorConfigConst.SERVER);
        }

        [Fact]
        public void ThePagesAnswersReachTheCallersThatAskedForThem() {
            Play.GlobalScene();
            var bridge = new GameObject("GlobalEditorToEngine").AddComponent<GlobalEditorToEngine_Ctrl>();

            string pasted = null;
            bridge.AskTextClipboardAction(t => pasted = t);
            Assert.Equal("UnityAskTextClipboardWebgl", EngineHost.ExternalCalls.Last().function);
            bridge.ReceiveTextClipboard("from the page");
            Assert.Equal("from the page", pasted);

            string csv = null;
            bridge.LoadCSV(ProjectType.Player, "12", f => csv = f);
            Assert.Equal("UnityGlobalEditorAskForLoadCSVLocalisation(Player,12)", LastCall());
            FromPage("CSVLoadDone");
            Assert.Equal("12.csv", csv);

            ModelBackEndAttachments media = null;
            ExternDialControler.Instance.AskForAddNewMedia(Utils.BrowserFilterType.Media, a => media = a);
            Assert.Equal("UnityAskForAddNewMedia(Media)", LastCall());
            bridge.GetDPAssetsInfos("{\"name\":\"manual.pdf\",\"storageId\":\"st-1\"}|42.5");
            Assert.Equal("st-1", media.storageId);
            Assert.Equal(42.5f, media.progress);

            bridge.CopyTextToClipboard("SAMPLE01");
            Assert.Equal("UnityCopyTextToClipboard(SAMPLE01)", LastCall());
            bridge.OpenTab("https://example.com/help");
            Assert.Equal("openUrlInNewTab(https://example.com/help)", LastCall());
        }

        // The page asks the viewer for its thumbnail: the screenshot goes to the document server and the page is told it is sent.
        [Fact]
        public void ThePagesScreenshotCallSendsTheViewersThumbnail() {
            using var s = new Servers();
            Assert.True(Play.Viewer(logIn: true));
            ExternDialControler.Instance.TakeScreenShot();   // the page's call, once the bridge object exists
            Assert.True(Play.Until(() => EngineHost.ExternalCalls.Any(c => c.function == "UnitySendScreenShotDone")), Play.Problems());
            using var http = new System.Net.Http.HttpClient();
            Assert.NotEmpty(http.GetByteArrayAsync(s.Url + "datakit/documents/" + Play.SampleDocument + "/files/thumbnail.png").GetAwaiter().GetResult());
        }
    }
}
