// Issue 10: the generate pages (myGenerate) — the page with its products and form, share (player created from the uploaded model,
// published, mailed, its publication page), the premium page, and the new viewer that reloads the scene.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class GenerateTests {
        static MainPrefabViewGenerate Main => ViewGenerate.Instance.mainPrefabViewGenerate;
        static FormViewGenerate Form => Play.Get<FormViewGenerate>(Main, "_formViewGenerate");

        // The seed user logged in on a generate mode, then the generate page as the web page opens it.
        static bool OpenGenerate() {
            if (!Play.LogIn(mode: UserMode.Generate3D)) return false;
            My3DplayerManager.Instance.OpenGenerate3DVRScene();
            return Play.Until(() => EngineHost.SceneRequests.Last() == "myGenerate" && GameObject.Find("View")?.GetComponent<ViewGenerate>() != null
                && Main != null && Play.Get<Transform>(Play.Get<CarrouselViewGenerate>(Main, "_carrouselViewGenerate"), "_carrouselContent").childCount > 0);
        }

        // The web page uploads the model to the document server, then tells the app its id and name.
        static void UploadModelAsTheWebPageDoes() {
            using var http = new HttpClient();
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "cube.glb"))), "file", "cube.glb");
            string id = JsonDocument.Parse(http.PostAsync(EditorConfigConst.DATAKITURL + "documents", form).Result.Content.ReadAsStringAsync().Result).RootElement.GetProperty("id").GetString();
            ExternDialControler.Instance.SetGlobalDataKitInfoUploaded(id + "|cube.glb");
        }

        [Fact]
        public void GeneratePageShowsBackgroundProductsWithLogosAndTheForm() {
            using var s = new Servers();
            Assert.True(OpenGenerate(), Dbg.Dump());
            var carrousel = Play.Get<CarrouselViewGenerate>(Main, "_carrouselViewGenerate");
            RawImage[] logos = Play.Get<Transform>(carrousel, "_carrouselContent").GetComponentsInChildren<RawImage>(true).Where(r => r.name == "ProductLogo").ToArray();
            Assert.DoesNotContain(logos, l => l.transform.parent.Find("ProductDescriptionText").GetComponent<TextMeshProUGUI>().text.Contains("3D models"));   // my3Dviewer is this page
            Assert.True(logos.Length > 0);
            Assert.True(Play.Until(() => logos.All(l => l.texture != null && l.texture.width > 2)), Dbg.Dump());
            Assert.True(Play.Until(() => Play.Get<RawImage>(Main, "_backgroundRawImage").texture != null), Dbg.Dump());
            Assert.Equal(Play.DemoMail, Play.Get<TextMeshProUGUI>(Form, "_senderTMP").text);

            Main.OnClickDiscoverPremiumOffer();
            var premium = Play.Get<GameObject>(Main, "_premiumPage");
            Assert.True(premium.activeSelf && premium.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Opening"));
            Main.OnClickClosePremiumPage();
            Assert.True(premium.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Closing"));
        }

        [Fact]
        public void ShareCreatesPublishesAndMailsTheViewerThenAskingANewOneReloadsThePage() {
            using var s = new Servers();
            Assert.True(OpenGenerate(), Dbg.Dump());
            UploadModelAsTheWebPageDoes();
            Assert.Equal("cube", Play.Get<TextMeshProUGUI>(Form, "_convertedObjectNameTMP").text);

            Form.OnTitleInputFieldChange("Our cube");
            Form.OnRecipientsInputFieldChange("friend@example.com; not-an-address");
            Form.OnEndEditCheckValidEmail("friend@example.com; not-an-address");
            Assert.True(Play.Get<GameObject>(Form, "_invalidEmailAddress").activeSelf);
            Form.OnRecipientsInputFieldChange("friend@example.com");
            Assert.True(Play.Get<Button>(Form, "_shareButton").interactable);

            Form.OnClickShare();
            var publication = Play.Get<PublicationPageViewGenerate>(Main, "_publicationPageViewGenerate");
            Assert.True(Play.Until(() => Play.Get<GameObject>(Main, "_publicationPage").activeSelf), Dbg.Dump());
            string code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Assert.Equal(code, Play.Get<TextMeshProUGUI>(publication, "_PC3DCodeTMP").text);
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + code, Play.Get<TextMeshProUGUI>(publication, "_urlTMP").text);
            Assert.True(Play.Get<RawImage>(publication, "_qrCodeImage").texture.width >= 21);
            Assert.Equal("cube", GlobalModelManager.Instance.CurrentProject.name);
            Assert.True(Play.Until(() => Play.Api(s, HttpMethod.Get, "test/mails").Contains("friend@example.com")), Dbg.Dump());
            Assert.Contains(code, Play.Api(s, HttpMethod.Get, "test/mails"));

            publication.OnClickCreateNewViewer();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Count(n => n == "myGenerate") == 2 && Main != null && !Play.Get<GameObject>(Main, "_publicationPage").activeSelf), Dbg.Dump());
        }
    }
}
