// The generate pages (myGenerate) — the page with its products and form, share (player created from the uploaded model,
// published, mailed, its publication page), the premium page, and the new viewer that reloads the scene.
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// These tests go through the generate page's main prefab and its form, and each test again
    /// owns a Servers that is disposed at its end.
    /// </summary>
    public class GenerateTests {
        /// <summary>
        /// Looked up on each access, so after the scene reloads they point at the new instances.
        /// </summary>
        static MainPrefabViewGenerate Main => Play.GenerateMain;
        static FormViewGenerate Form => Play.GenerateForm;
        static PublicationPageViewGenerate Publication => Play.Get<PublicationPageViewGenerate>(Main, "_publicationPageViewGenerate");

        static string[] ProductTitles() => Play.Get<ProductsList>(Main, "_productsList").products.Select(p => p.title).ToArray();

        /// <summary>
        /// The mails recorded by the test API, parsed anew on every call so that polls see new
        /// entries.
        /// </summary>
        static JsonElement[] Mails(Servers s) => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "test/mails")).RootElement.EnumerateArray().ToArray();

        [Fact]
        public void GeneratePageShowsBackgroundProductsWithLogosAndTheForm() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            var carrousel = Play.Get<CarrouselViewGenerate>(Main, "_carrouselViewGenerate");
            // GetComponentsInChildren with true includes inactive children, so the logos of
            // carousel items not shown yet are counted too.
            RawImage[] logos = Play.Get<Transform>(carrousel, "_carrouselContent").GetComponentsInChildren<RawImage>(true).Where(r => r.name == "ProductLogo").ToArray();
            Assert.DoesNotContain("my3Dviewer", ProductTitles());   // this page is my3Dviewer
            Assert.Contains("myVRviewer", ProductTitles());   // the other products, each with its logo
            // All is true on an empty array, so at least one logo must exist first for the texture
            // wait to prove anything.
            Assert.True(logos.Length > 0);
            Assert.True(Play.Until(() => logos.All(l => l.texture != null && l.texture.width > 2)), Play.Problems());
            Assert.True(Play.Until(() => Play.Get<RawImage>(Main, "_backgroundRawImage").texture != null), Play.Problems());
            Assert.Equal(Play.DemoMail, Play.Get<TextMeshProUGUI>(Form, "_senderTMP").text);
            Assert.False(Play.Get<Button>(Form, "_viewButton").gameObject.activeSelf);
            var header = Play.Get<GameObject>(Main, "_header").GetComponent<HeaderViewGenerate>();
            Assert.True(Play.Until(() => Play.Get<TextMeshProUGUI>(header, "_titleTMP").text == "Demo User"), Play.Problems());
            Assert.False(Play.Get<GameObject>(header, "_parentLogo").GetComponent<Button>().interactable);   // no way home from this page

            // Opening the premium page plays its Opening state on animator layer 0; closing plays
            // Closing, and the object goes inactive only afterwards, hence the wait.
            Main.OnClickDiscoverPremiumOffer();
            var premium = Play.Get<GameObject>(Main, "_premiumPage");
            Assert.True(premium.activeSelf && premium.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Opening"));
            Main.OnClickClosePremiumPage();
            Assert.True(premium.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Closing"));
            Assert.True(Play.Until(() => !premium.activeSelf, 60), Play.Problems());
        }

        // The header's account menu in myGenerate: the asked page or popup once my3DplayerGlobal is shown.
        static HeaderViewGenerate Header => Play.Get<GameObject>(Main, "_header").GetComponent<HeaderViewGenerate>();
        /// <summary>
        /// True only once an object named View carries ViewGlobal; the null-conditional covers a
        /// missing object, and &amp;&amp; keeps shown from running before then.
        /// </summary>
        static bool InGlobal(System.Func<bool> shown) => GameObject.Find("View")?.GetComponent<ViewGlobal>() != null && shown();

        [Fact]
        public void AccountMenuOpensTheProfile() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            // The profile link switches to the global view, and that page must show the demo
            // user's first name.
            Header.OnClickOnProfile();
            Assert.True(Play.Until(() => InGlobal(() => Play.On(ViewGlobal.GlobalPageView.Profile)
                && Play.Get<TextMeshProUGUI>(Play.Page<ProfilePageViewGlobal>("_profilePageView"), "_profilFirstname").text == "Demo")), Play.Problems());
        }

        [Fact]
        public void AccountMenuOpensTheOptions() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            Header.OnClickOnOptions();
            // Idle is required before asking whether the options popup is open.
            Assert.True(Play.Until(() => InGlobal(() => Play.Idle && ViewGlobal.Instance.IsOpenOptionsPopupGlobal())), Play.Problems());
        }

        [Fact]
        public void AccountMenuLogsOutToTheLoginPage() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            Header.OnClickDeconnect();
            Assert.True(Play.Until(() => InGlobal(() => Play.On(ViewGlobal.GlobalPageView.Login))), Play.Problems());
            // Once the login page shows, no user may be logged in.
            Assert.False(GlobalModelManager.Instance.IsUserLog());
        }

        [Fact]
        public void ShareCreatesPublishesAndMailsTheViewerThenAskingANewOneReloadsThePage() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            // The uploaded model's converted name, cube, is shown in the form and later becomes
            // the project's name.
            Play.UploadModelAsTheWebPageDoes();
            Assert.Equal("cube", Play.Get<TextMeshProUGUI>(Form, "_convertedObjectNameTMP").text);

            Play.Enter(Form, "_titleTMPInputField", "Our cube");
            Play.Enter(Form, "_recipient3DInputField", "friend@example.com");
            // Sharing creates and publishes the player, then shows the publication page with its
            // code, its URL and a QR code.
            Play.Press(Form, "_shareButton");
            Assert.True(Play.Until(() => Play.Get<GameObject>(Main, "_publicationPage").activeSelf), Play.Problems());
            string code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Assert.Equal(code, Play.Get<TextMeshProUGUI>(Publication, "_PC3DCodeTMP").text);
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + code, Play.Get<TextMeshProUGUI>(Publication, "_urlTMP").text);
            // A version 1 QR code is 21 by 21 modules, so a texture narrower than 21 pixels could
            // not hold one.
            Assert.True(Play.Get<RawImage>(Publication, "_qrCodeImage").texture.width >= 21);
            Assert.Equal("cube", GlobalModelManager.Instance.CurrentProject.name);
            Assert.True(Play.Until(() => Mails(s).Length == 1), Play.Problems());
            JsonElement mail = Mails(s)[0];
            Assert.Equal("Our cube", mail.GetProperty("title").GetString());
            Assert.Equal(code, mail.GetProperty("pubCode").GetString());
            Assert.Equal("VIEWER", mail.GetProperty("type").GetString());
            // Recipients are joined by commas, with the typed address first and the sender's
            // address last.
            Assert.Equal("friend@example.com," + Play.DemoMail, mail.GetProperty("recipients").GetString());

            Publication.OnClickCreateNewViewer();
            // Asking for a new viewer reloads the myGenerate scene, which makes two requests for
            // it counting the first opening, and the reloaded page starts with its publication
            // page hidden.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Count(n => n == "myGenerate") == 2 && Main != null && !Play.Get<GameObject>(Main, "_publicationPage").activeSelf), Play.Problems());
        }

        // Share waits for the converted model, a title and recipients that are all e-mail addresses.
        [Fact]
        public void ShareStaysOffWithoutModelTitleOrValidRecipients() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(), Play.Problems());
            var share = Play.Get<Button>(Form, "_shareButton");
            Play.Enter(Form, "_recipient3DInputField", "friend@example.com");
            // Share needs a model, a title and valid recipients, and here the model is still
            // missing.
            Assert.False(share.interactable);   // no model yet
            Play.UploadModelAsTheWebPageDoes();
            // Uploading fills the title with the localised default title, a space, then the
            // model's name.
            Assert.Equal(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EmailDefaultTitle") + " cube", Play.Get<TMP_InputField>(Form, "_titleTMPInputField").text);
            Assert.True(share.interactable);

            // One invalid address among the semicolon-separated ones turns share off and shows the
            // warning; correcting it turns share back on and hides the warning.
            Play.Enter(Form, "_recipient3DInputField", "friend@example.com; not-an-address");
            Assert.False(share.interactable);
            Assert.True(Play.Get<GameObject>(Form, "_invalidEmailAddress").activeSelf);
            Play.Enter(Form, "_recipient3DInputField", "friend@example.com; other@example.com");
            Assert.True(share.interactable);
            Assert.False(Play.Get<GameObject>(Form, "_invalidEmailAddress").activeSelf);
            // An empty title turns share off even with a model and valid recipients.
            Play.Enter(Form, "_titleTMPInputField", "");
            Assert.False(share.interactable);
        }

        // In VR the viewer can be viewed alone (the mail goes to the sender only) until valid recipients turn "view" into "share".
        [Fact]
        public void InVRTheViewerIsViewedWithoutRecipientsAndItsPcCodeShown() {
            using var s = new Servers();
            Assert.True(Play.OpenGenerate(UserMode.GenerateVR), Play.Problems());
            // In VR mode the product list swaps: the VR product is left out and the 3D one is
            // offered.
            Assert.DoesNotContain("myVRviewer", ProductTitles());
            Assert.Contains("my3Dviewer", ProductTitles());
            Assert.True(Play.Until(() => Play.Get<RawImage>(Main, "_backgroundRawImage").texture != null), Play.Problems());
            var share = Play.Get<Button>(Form, "_shareButton");
            var view = Play.Get<Button>(Form, "_viewButton");
            Play.UploadModelAsTheWebPageDoes();
            // With valid VR recipients only share is shown; emptying the field replaces it with
            // view.
            Play.Enter(Form, "_recipientVRInputField", "friend@example.com");
            Assert.True(share.gameObject.activeSelf && share.interactable && !view.gameObject.activeSelf);
            Play.Enter(Form, "_recipientVRInputField", "");
            Assert.True(view.gameObject.activeSelf && view.interactable && !share.gameObject.activeSelf);

            // Viewing also publishes, and shows the VR content with the PC VR code while the 3D
            // content stays hidden.
            Play.Press(Form, "_viewButton");
            Assert.True(Play.Until(() => Play.Get<GameObject>(Main, "_publicationPage").activeSelf), Play.Problems());
            string code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Assert.Equal(code, Play.Get<TextMeshProUGUI>(Publication, "_PCVRCodeTMP").text);
            Assert.True(Play.Get<GameObject>(Publication, "_contentVR").activeSelf && !Play.Get<GameObject>(Publication, "_content3D").activeSelf);
            Assert.True(Play.Until(() => Mails(s).Length == 1), Play.Problems());
            Assert.Equal("VR", Mails(s)[0].GetProperty("type").GetString());
            // The recipient list before the comma is empty, so the mail, of type VR, goes to the
            // sender only.
            Assert.Equal("," + Play.DemoMail, Mails(s)[0].GetProperty("recipients").GetString());
        }
    }
}
