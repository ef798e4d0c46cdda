// The web page bridge: the page's calls in (SendMessage to the ExternDialControler object the controllers create) reach their jobs,
// the app's calls out carry their arguments.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class WebPageBridgeTests {
        /// <summary>
        /// Formats the newest external call as function(arg1,arg2): a call to
        /// UnityGlobalEditorAskForLoadCSVLocalisation with Player and "12" reads
        /// "UnityGlobalEditorAskForLoadCSVLocalisation(Player,12)".
        /// </summary>
        static string LastCall() => EngineHost.ExternalCalls.Last().function + "(" + string.Join(",", EngineHost.ExternalCalls.Last().args) + ")";

        /// <summary>
        /// Builds the JSON that the page passes to SetGlobalInformations. Between calls only the
        /// backend URL changes, and the server type is derived from that URL.
        /// </summary>
        static string Info(string backend) => "{\"user\":{\"Email\":\"demo@example.com\",\"Langague\":\"en\"},\"server\":{\"BackendURL\":\"" + backend + "\"}}";

        [Fact]
        public void ThePageSetsTheServerAndReturnsToTheHomePage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            // A local backend URL must switch EditorConfigConst.SERVER to LocalHost.
            Play.FromPage("SetGlobalInformations", Info("http://localhost:5080/api/"));
            Assert.Equal(EditorConfigConst.ServerType.LocalHost, EditorConfigConst.SERVER);

            ControlerGlobal.Instance.OpenSequencesPageForPlayerId(Play.SamplePlayerId);
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences)));
            // ReturnPreviousPage, sent while the sequences page is open, must lead back to the
            // players page.
            Play.FromPage("ReturnPreviousPage");
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
        }

        [Fact]
        public void TheServerOfTheGlobalInformationsPicksTheEnvironmentAndAGenerateSiteItsMode() {
            Play.GlobalScene();
            // A dev backend URL sets SERVER to Dev and also switches the static user mode to
            // Generate3D.
            Play.FromPage("SetGlobalInformations", Info("https://api.m3v.dev.example.com/"));
            Assert.Equal(EditorConfigConst.ServerType.Dev, EditorConfigConst.SERVER);
            Assert.Equal(UserMode.Generate3D, AbstractControler.Mode);
            AbstractControler.SetMode(UserMode.Global);   // the mode outlives the scene: don't leave it to the next test
            Play.FromPage("SetGlobalInformations", Info("https://preprod.example.com/api/"));
            Assert.Equal(EditorConfigConst.ServerType.Preprod, EditorConfigConst.SERVER);
            // The production URL constant itself must map to Prod.
            Play.FromPage("SetGlobalInformations", Info(EditorConfigConst.M3PURL_PROD));
            Assert.Equal(EditorConfigConst.ServerType.Prod, EditorConfigConst.SERVER);
        }

        [Fact]
        public void ThePagesAnswersReachTheCallersThatAskedForThem() {
            Play.GlobalScene();
            var bridge = GameObject.Find("ExternDialControler").GetComponent<ExternDialControler>();   // the object the page talks to

            string pasted = null;
            // Each ask registers a callback and then calls out to the page. The test plays the
            // page's answer with FromPage and checks that the callback received it.
            bridge.AskTextClipboardWebgl(t => pasted = t);
            Assert.Equal("UnityAskTextClipboardWebgl", EngineHost.ExternalCalls.Last().function);
            Play.FromPage("SetTextToClipboardFromWebgl", "from the page");
            Assert.Equal("from the page", pasted);

            bool loaded = false;
            bridge.AskForLoadCSVLocalisation(ProjectType.Player, "12", () => loaded = true);
            // The outgoing call must carry the project type and the id as its arguments.
            Assert.Equal("UnityGlobalEditorAskForLoadCSVLocalisation(Player,12)", LastCall());
            Play.FromPage("CSVLoadDone");
            Assert.True(loaded);

            ModelBackEndAttachments media = null;
            bridge.AskForAddNewMedia(Utils.BrowserFilterType.Media, a => media = a);
            Assert.Equal("UnityAskForAddNewMedia(Media)", LastCall());
            // The upload answer is JSON, then "|", then a progress number: storageId comes from
            // the JSON and progress is 42.5 from the part after the bar.
            Play.FromPage("SetGlobalMediaInfoUpload", "{\"name\":\"manual.pdf\",\"storageId\":\"st-1\"}|42.5");
            Assert.Equal("st-1", media.storageId);
            Assert.Equal(42.5f, media.progress);
        }

        // The page asks the viewer for its thumbnail: the view's render goes to the document server and the page is told it is sent.
        [Fact]
        public void ThePagesScreenshotCallSendsTheViewersThumbnail() {
            using var s = new Servers();
            // Logging in gives the viewer a document on the test servers to attach the thumbnail
            // to.
            Assert.True(Play.Viewer(logIn: true));
            Play.FromPage("TakeScreenShot");
            // The screenshot is sent asynchronously, so the test waits for the outgoing
            // UnitySendScreenShotDone call, which must name the sample document.
            Assert.True(Play.Until(() => EngineHost.ExternalCalls.Any(c => c.function == "UnitySendScreenShotDone")), Play.Problems());
            Assert.Equal("UnitySendScreenShotDone(" + Play.SampleDocument + ")", LastCall());
            using var http = new System.Net.Http.HttpClient();
            var stored = new Texture2D(2, 2);
            // The thumbnail is fetched back from the document server over HTTP and decoded. Its
            // size must equal the viewer's current render width and height, cast to int.
            Assert.True(stored.LoadImage(http.GetByteArrayAsync(s.Url + "datakit/documents/" + Play.SampleDocument + "/files/thumbnail.png").GetAwaiter().GetResult()));
            Assert.Equal((int)ViewExternalViewer.Instance.CalculCurrentWidthCameraRender(), stored.width);
            Assert.Equal((int)ViewExternalViewer.Instance.CalculCurrentHeightCameraRender(), stored.height);
        }
    }
}
