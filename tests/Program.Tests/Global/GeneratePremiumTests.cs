// Issue 10, jobs 3-4 (and issue 9 jobs 4-5 in the generate modes): the premium pages of my3DplayerGlobal — the players page
// (several deleted at once, the list paged again from the server, a sample duplicated) and the viewer's publication page.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    public class GeneratePremiumTests {
        static PlayersPageViewGlobal PlayersPage => Play.Page<PlayersPageViewGlobal>("_playersPageView");
        static List<PlayerViewGlobal> Tiles => Play.Get<List<PlayerViewGlobal>>(PlayersPage, "_players");
        static PublicationPageViewGeneratePremium Publication => Play.Page<PublicationPageViewGeneratePremium>("_publicationPageViewGeneratePremium");

        static string NewViewer(Servers s, string name) =>
            JsonDocument.Parse(Play.Api(s, HttpMethod.Post, "players/", "{\"name\":\"" + name + "\",\"documentId\":\"sample-cube\"}")).RootElement.GetProperty("id").ToString();

        static int StoredPlayers(Servers s) => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/")).RootElement.GetProperty("players").GetArrayLength();

        [Fact]
        public void PremiumPlayersPageDeletesSeveralAfterConfirmationAndDuplicatesASample() {
            using var s = new Servers();
            NewViewer(s, "Viewer A");
            NewViewer(s, "Viewer B");
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Dbg.Dump());
            Assert.True(Play.Until(() => Tiles.Count == 3), Dbg.Dump());

            foreach (PlayerViewGeneratePremium tile in Tiles.Where(t => Play.Get<TextMeshProUGUI>(t, "_titlePlayer").text.StartsWith("Viewer")).Cast<PlayerViewGeneratePremium>().ToList())
                tile.OnValueChangedDeleteToggle(true);
            Assert.True(Play.Get<Button>(PlayersPage, "_deleteButton").interactable);
            PlayersPage.OnClickDeleteButton();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.Idle && Tiles.Count(t => t.gameObject.activeSelf) == 1), Dbg.Dump());
            Assert.Equal(1, StoredPlayers(s));

            PlayersPage.OnClickAddSamplePlayers();
            Assert.True(Play.Get<GameObject>(PlayersPage, "_samplePlayersPopup").activeSelf);
            Play.Get<GameObject>(PlayersPage, "_samplePlayersPopupContainer").GetComponentInChildren<PlayerViewGeneratePremium>().OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication)), Dbg.Dump());
            Assert.Equal(2, StoredPlayers(s));
            Assert.NotEqual("SAMPLE01", GlobalModelManager.Instance.CurrentProject.publication.pubCode);
        }

        [Fact]
        public void ViewersPublicationPageEditsSharesAndOpensTheViewer() {
            using var s = new Servers();
            string viewer = NewViewer(s, "Viewer A");
            Play.Api(s, HttpMethod.Post, "publications/" + viewer, "{}");
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Dbg.Dump());
            Tiles.Single(t => t.Id == viewer).OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication)), Dbg.Dump());
            JsonElement Stored() => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + viewer)).RootElement;

            Publication.OnEndEditTitle("Viewer of the cube");
            Assert.True(Play.Until(() => Stored().GetProperty("name").GetString() == "Viewer of the cube"), Dbg.Dump());
            Publication.OnClickYesPassword();
            Play.Type(Publication, "_passwordInputField", "secret");
            Publication.OnEndEditYesInputField();
            Assert.True(Play.Until(() => !string.IsNullOrEmpty(GlobalModelManager.Instance.CurrentProject.publication.cryptedPassword)), Dbg.Dump());
            Assert.False(string.IsNullOrEmpty(Stored().GetProperty("publication").GetProperty("cryptedPassword").GetString()));

            string code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Publication.OnClickRegenerateCode();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentProject.publication.pubCode != code), Dbg.Dump());
            code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Assert.Equal(code, Stored().GetProperty("publication").GetProperty("pubCode").GetString());

            Play.Type(Publication, "_emailInputField", "friend@example.com");
            Play.Type(Publication, "_emailTitleInputField", "A viewer for you");
            Publication.OnClickOnSendMail();
            Assert.True(Play.Until(() => Play.Api(s, HttpMethod.Get, "test/mails").Contains("A viewer for you")), Dbg.Dump());

            Publication.OnClickOpenLinkPlayerBrowser();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerExternalViewer"), Dbg.Dump());
            Assert.Equal(code, My3DplayerManager.Instance.PublicationId);
        }
    }
}
