// Languages: the interface language picked in the profile page's language list (InternalLangManager), and a project's
// language picked on its page in the preview (LangManager), which relabels the project's LanguageText labels.
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Shared {
    /// <summary>
    /// Tests of the interface language and of a project's language.
    /// </summary>
    public class LanguageTests {
        // A click on the language's button in a language list.
        static void Pick(GenericListView list, string language) {
            // Single fails if the language is missing from the list or listed twice.
            list.GetComponentsInChildren<GenericListElementView>()
                .Single(e => Play.Get<LanguageText>(e, "_languageText").LanguageID == "INTERNALM3PSYSAZA_Language" + language)
                .GetComponent<Button>().onClick.Invoke();
            // The pick is applied over the next frames.
            EngineHost.RunFrames(2);
        }

        // The title of the quit popup that Escape shows, closed again.
        static string QuitTitle() {
            // Escape opens the quit popup. It is closed again so the next call starts from the
            // same state.
            Play.Key(KeyCode.Escape);
            string title = Play.Get<LanguageText>(Play.Popup(), "_titleText").GetComponent<TextMeshProUGUI>().text;
            Play.Popup().OnClickCancelPopup();
            return title;
        }

        // The profile page's language list offers the five interface languages; German picked there relabels the interface, and
        // French picked then stays its language at the next starts.
        [Fact]
        public void FrenchPickedInTheProfilesLanguageListBecomesTheInterfaceLanguage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            Assert.Equal("EN", InternalLangManager.Instance.GetCurrentLanguageName());   // the system's language
            Play.Page<HeaderViewGlobal>("_headerView").OnProfileButtonClick();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Profile)));
            var list = Play.Get<GenericListView>(Play.Page<ProfilePageViewGlobal>("_profilePageView"), "_genericListView");
            EngineHost.RunFrames(2);   // the list fills at its first frame
            // The list's own label shows the current language.
            Assert.Equal("INTERNALM3PSYSAZA_LanguageEN", Play.Get<LanguageText>(list, "_languageText").LanguageID);

            Assert.Equal("Quit title", QuitTitle());
            Assert.Equal(new[] { "Français", "English", "Español", "Italiano", "Deutsch" }, list.GetComponentsInChildren<GenericListElementView>()
                .Select(e => Play.Get<LanguageText>(e, "_languageText").GetComponent<TextMeshProUGUI>().text));

            Pick(list, "DE");
            // German relabels the interface straight away, with no restart.
            Assert.Equal("Beenden", QuitTitle());
            Assert.Empty(EngineHost.LoggedExceptions);
            Pick(list, "FR");
            Assert.Equal("FR", InternalLangManager.Instance.GetCurrentLanguageName());
            Assert.Equal("Quitter", QuitTitle());
            // Two more starts in a row keep French, so the choice is stored and not just kept for
            // one start.
            for (int start = 0; start < 2; start++) {
                Play.GlobalScene(nextStart: true);
                Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Login)), Play.Problems());
            }
            Assert.Equal("FR", InternalLangManager.Instance.GetCurrentLanguageName());
            Assert.Equal("Quitter", QuitTitle());
        }

        // The sample player translated into English, then added in the preview: its page
        // shows it in the interface language and offers its two languages; French picked there relabels its sequences.
        [Fact]
        public void AProjectsLanguagePickedOnItsPageRelabelsItsTexts() {
            using var s = new Servers();
            TranslateSample(s, "EN");
            Play.Preview();
            var page = Play.OpenSamplePlayer(s);
            var languages = Play.Get<LanguesChangerView>(page, "_languePlayer");
            Assert.True(Play.Until(() => languages.gameObject.activeSelf));
            TextMeshProUGUI sequence = Play.Get<LanguageText>(Play.Find<SequenceViewPreview>(), "_title").GetComponent<TextMeshProUGUI>();
            // Texts show in the interface language (EN), whose texts carry the "EN " prefix.
            Assert.Equal("EN Discover the cube", sequence.text);
            Assert.Equal("EN", LangManager.Instance.GetCurrentLanguageName());

            Pick(Play.Get<GenericListView>(languages, "_list"), "FR");
            Assert.Equal("FR", LangManager.Instance.GetCurrentLanguageName());
            // French texts are the sample's untranslated ones.
            Assert.Equal("Discover the cube", sequence.text);
        }

        // The sample player translated into Spanish, its sequence played in the preview: the options popup lists the player's two
        // languages, and Spanish picked there relabels the header's title.
        [Fact]
        public void AProjectsLanguagePickedInThePlayersOptionsRelabelsTheHeader() {
            using var s = new Servers();
            TranslateSample(s, "ES");
            Play.Preview();
            Play.PlaySampleSequence(s);
            var header = Play.Find<Header3DViewPreview>();
            TextMeshProUGUI title = Play.Get<LanguageText>(header, "_title").GetComponent<TextMeshProUGUI>();
            Assert.Equal("Discover the cube", title.text);

            header.OnClickOnOptionsButton();
            EngineHost.RunFrames(2);
            var list = Play.Get<GenericListView>(Play.Find<OptionsPopupView>(), "_languagesList");
            // Only the player's two languages are listed, French and the added one.
            Assert.Equal(2, list.GetComponentsInChildren<GenericListElementView>().Length);
            Pick(list, "ES");
            Assert.Equal("ES", LangManager.Instance.GetCurrentLanguageName());
            Assert.Equal("ES Discover the cube", title.text);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        // The sample player translated (the texts CSV its editor uploads): each text in French, and language + " " + it in the other.
        static void TranslateSample(Servers s, string language) {
            // The id of the first sample player.
            string player = JsonNode.Parse(Play.Api(s, HttpMethod.Get, "players/sample"))[0]["id"].ToString();
            // Header row "Key;FR;" plus the new language. Each line "k;Discover the cube" becomes
            // "k;Discover the cube;ES Discover the cube".
            var csv = new StringBuilder("Key;FR;" + language + "\n");
            // The current file's header is skipped, and empty lines, such as the one after the
            // last newline, are dropped.
            foreach (string line in Play.Api(s, HttpMethod.Get, "players/" + player + "/transfile").Split('\n').Skip(1).Where(l => l != "")) {
                string[] cells = line.Split(';');
                csv.Append(cells[0]).Append(';').Append(cells[1]).Append(';').Append(language).Append(' ').Append(cells[1]).Append('\n');
            }
            UploadTexts(s, player, csv.ToString());
        }

        static void UploadTexts(Servers s, string player, string csv) {
            using var http = new HttpClient();
            // The whole response body is the token sent as bearer.
            string token = http.PostAsync(s.Url + "api/auth", new StringContent("{\"email\":\"demo@example.com\",\"pwd\":\"demo1234\"}", Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result;
            var request = new HttpRequestMessage(HttpMethod.Post, s.Url + "api/players/" + player + "/transfile") {
                Content = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "file", "texts.csv" } }
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // A refused upload throws here, which fails the test before anything is played.
            http.Send(request).EnsureSuccessStatusCode();
        }
    }
}
