// my3DplayerGlobal: the publication page (publish and unpublish, days and password, new code, e-mail, copies, QR code).
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class PublicationPageTests {
        /// <summary>
        /// Each use fetches the page view again.
        /// </summary>
        static PublicationPageViewGlobal Page => Play.Page<PublicationPageViewGlobal>("_publicationPageView");

        /// <summary>
        /// Asks the server on each call, by the current project's id, so the checks see what the
        /// last save stored.
        /// </summary>
        static JsonElement Stored(Servers s) =>
            JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + GlobalModelManager.Instance.CurrentProject.id)).RootElement;

        /// <summary>
        /// The client's copy of the publication, which the checks compare with the server's.
        /// </summary>
        static ModelBackEndPublication Publication => GlobalModelManager.Instance.CurrentProject.publication;

        /// <summary>
        /// Returns false when the player doesn't open or the publication page isn't reached within
        /// Until's wait.
        /// </summary>
        static bool OpenPublication() {
            if (!Play.OpenPlayer()) return false;
            Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickOnPublicationPlayer();
            return Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication));
        }

        /// <summary>
        /// The state button toggles. The first click unpublishes, so the publish button shows and
        /// the server stores false. The second click republishes.
        /// </summary>
        [Fact]
        public void PublicationIsUnpublishedRepublishedWithDaysPasswordAndANewCode() {
            using var s = new Servers();
            Assert.True(OpenPublication(), Play.Problems());
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + "123456789", Play.Get<TMP_InputField>(Page, "_publicationLinkInputField").text);
            Assert.True(Play.Get<RawImage>(Page, "_publicationQRCodeImage").texture.width >= 21);

            Page.OnStateButtonClick();
            Assert.True(Play.Until(() => Play.Get<GameObject>(Page, "_publicationButton").activeSelf), Play.Problems());
            Assert.False(Stored(s).GetProperty("published").GetBoolean());
            Page.OnStateButtonClick();
            Assert.True(Play.Until(() => Play.Get<GameObject>(Page, "_unPublicationButton").activeSelf), Play.Problems());
            Assert.True(Stored(s).GetProperty("published").GetBoolean());

            // Besides setting the toggle, the test also calls the page's handler for it directly.
            Play.Get<Toggle>(Page, "_checkboxOnlyWithPassword").isOn = true;
            Page.OnOnlyPasswordCheckBoxClick();
            Play.Type(Page, "_publicationPasswordInputField", "secret");
            Page.OnDaysButtonClick(30);
            Page.OnSaveButtonClick();
            // The server keeps the timeout in milliseconds as a string: 4 × 24 × 3600 × 1000 =
            // 345600000.
            Assert.True(Play.Until(() => !string.IsNullOrEmpty(Publication.cryptedPassword)), Play.Problems());
            // The free plan keeps its 4 days whatever the page asks.
            Assert.Equal((4L * 24 * 3600 * 1000).ToString(), Stored(s).GetProperty("publication").GetProperty("timeout").GetString());
            Assert.Equal(Publication.cryptedPassword, Stored(s).GetProperty("publication").GetProperty("cryptedPassword").GetString());

            // After a confirmed regeneration, the link must stop ending with this code and must
            // end with the pubCode the server now holds.
            string republished = Publication.pubCode;   // republishing made a new publication
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + republished, Play.Get<TMP_InputField>(Page, "_publicationLinkInputField").text);
            Page.OnRegenerateCodeButtonClick();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => !Play.Get<TMP_InputField>(Page, "_publicationLinkInputField").text.EndsWith(republished)), Play.Problems());
            Assert.EndsWith(Stored(s).GetProperty("publication").GetProperty("pubCode").GetString(), Play.Get<TMP_InputField>(Page, "_publicationLinkInputField").text);
        }

        /// <summary>
        /// A list holding a bad address brings up a popup, and no mail names that address. The
        /// valid address alone is sent. The copy buttons write to the system clipboard.
        /// </summary>
        [Fact]
        public void PublicationMailRefusesAWrongAddressThenGoesAndCodeAndLinkAreCopied() {
            using var s = new Servers();
            Assert.True(OpenPublication(), Play.Problems());
            Play.Type(Page, "_emailInputField", "friend@example.com,not-an-address");
            Page.OnSendEmailButtonClick();
            Assert.True(Object.FindObjectOfType<MessagePopupView>().gameObject.activeSelf);
            Play.Type(Page, "_emailInputField", "friend@example.com");
            Page.OnSendEmailButtonClick();
            Assert.True(Play.Until(() => Play.Api(s, HttpMethod.Get, "test/mails").Contains("friend@example.com")), Play.Problems());
            Assert.DoesNotContain("not-an-address", Play.Api(s, HttpMethod.Get, "test/mails"));

            Page.OnCopyPublicationCodeButtonClick();
            Assert.Equal("123456789", GUIUtility.systemCopyBuffer);
            Page.OnCopyLinkButtonClick();
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + "123456789", GUIUtility.systemCopyBuffer);
        }
    }
}
