// my3DplayerGlobal: the header (profile, home, options popup, PC editor popup) and the profile page (user, organisation, contract, loading image).
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test starts the stub servers inside a using block, logs in through Play and drives the
    /// header and profile page by calling their click handlers directly. It then polls with
    /// Play.Until until the page or the backend reaches the expected state, passing Play.Problems()
    /// as the failure message. The first test stores organisation rights before logging in, so the
    /// profile shows "Premium" and the PC editor install button is interactable. The second reads
    /// the seeded organisation, whose contract shows "Standard", then sets a loading image through
    /// the file dialog stub and resets it, checking that the backend record gains and then loses
    /// its image.
    /// </summary>
    public class HeaderProfileTests {
        /// <summary>
        /// Header and Profile are looked up on each access rather than cached, so they follow the
        /// page objects of the scene that is loaded at that moment.
        /// </summary>
        static HeaderViewGlobal Header => Play.Page<HeaderViewGlobal>("_headerView");
        static ProfilePageViewGlobal Profile => Play.Page<ProfilePageViewGlobal>("_profilePageView");

        [Fact]
        public void HeaderOpensProfileHomeOptionsAndThePcEditorPopup() {
            using var s = new Servers();
            // The rights are stored before LogIn; with them the contract below reads "Premium",
            // where the other test, which sets no rights, reads "Standard".
            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"canUseEditorFatClient\": true, \"provisioningType\": \"STANDALONE10\"}");
            Assert.True(Play.LogIn(), Play.Problems());
            Header.OnProfileButtonClick();
            // The condition also requires a non-empty contract text, so the equality below does
            // not read the field before it is filled.
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Profile) && Play.Get<TextMeshProUGUI>(Profile, "_contractOrganisation").text != ""), Play.Problems());
            Assert.Equal("Premium", Play.Get<TextMeshProUGUI>(Profile, "_contractOrganisation").text);
            Header.OnHomeButtonClick();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());

            Header.OnClickOnOptionsButtonGlobal();
            // This is checked at once, without polling, so the popup must be open as soon as the
            // click handler returns.
            Assert.True(ViewGlobal.Instance.IsOpenOptionsPopupGlobal());

            Header.OnClickDownloadFatClient();
            // FindObjectOfType without arguments skips inactive objects, so the popup is only
            // found once the download click has shown it.
            var popup = Object.FindObjectOfType<PcClientViewGlobal>();
            Assert.True(Play.Get<Button>(popup, "_pcInstallButton").interactable);
            popup.OnClickOnPcEditor(true);
            // OpenedURLs records the URLs the app opened, and Last() is the one from this click;
            // only its ending is compared, so the host part is not fixed.
            Assert.EndsWith("Installer/my3DplayerEditorPortable.zip", EngineHost.OpenedURLs.Last());
        }

        [Fact]
        public void ProfileShowsTheOrganisationAndItsLoadingImageIsReplacedThenReset() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Header.OnProfileButtonClick();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Profile) && Play.Get<TextMeshProUGUI>(Profile, "_contractOrganisation").text != ""), Play.Problems());
            Assert.Equal("Demo", Play.Get<TextMeshProUGUI>(Profile, "_profilFirstname").text);
            Assert.Equal("Demo Industries", Play.Get<TextMeshProUGUI>(Profile, "_profilOrganisation").text);
            Assert.Equal("Standard", Play.Get<TextMeshProUGUI>(Profile, "_contractOrganisation").text);
            Assert.Equal("0/3", Play.Get<TextMeshProUGUI>(Profile, "_nbPlayerCreatedOrganisation").text);

            // The file dialog stub is answered in advance, so the dialog opened by the button
            // returns the seeded thumbnail without user input.
            EngineHost.SetFileDialogAnswer(Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "thumbnail.png"));
            Profile.OnImageLoadingButtonClick();
            // The reset button becoming active is the page's sign that the image was taken.
            Assert.True(Play.Until(() => Play.Get<GameObject>(Profile, "_resetLoadingImage").activeSelf), Play.Problems());
            // This local function fetches the profile again on each call, so Until sees the
            // backend's latest organisation rather than a parsed snapshot.
            JsonElement Organisation() => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "profile/" + Play.DemoMail)).RootElement.GetProperty("organisation");
            // The image counts as stored once the backend holds it as a JSON object.
            Assert.True(Play.Until(() => Organisation().TryGetProperty("image", out JsonElement i) && i.ValueKind == JsonValueKind.Object), Play.Problems());

            Profile.OnResetLoadingImageClick();
            // The reset button hides at once, while the backend removal is awaited on the next
            // line.
            Assert.False(Play.Get<GameObject>(Profile, "_resetLoadingImage").activeSelf);
            // After the reset, the image counts as gone whether the property is absent or null.
            Assert.True(Play.Until(() => !Organisation().TryGetProperty("image", out JsonElement i) || i.ValueKind == JsonValueKind.Null), Play.Problems());
        }
    }
}
