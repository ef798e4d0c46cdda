// The premium pages of my3DplayerGlobal in the generate modes — the players page (several deleted at once,
// a sample duplicated), the viewer's publication page (title, description, password, days, code, mail, delete, the external viewer,
// a player generated from the viewer) and its header's logo back to the players page.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Global {
    /// <summary>
    /// Each test builds its own Servers in a using declaration, so what it publishes is disposed at
    /// the end of that test and no state passes between tests.
    /// </summary>
    public class GeneratePremiumTests {
        /// <summary>
        /// Pages and tiles are looked up on each access, so they follow the view as pages are
        /// swapped.
        /// </summary>
        static PlayersPageViewGlobal PlayersPage => Play.Page<PlayersPageViewGlobal>("_playersPageView");
        static List<PlayerViewGlobal> Tiles => Play.Get<List<PlayerViewGlobal>>(PlayersPage, "_players");
        static PublicationPageViewGeneratePremium Publication => Play.Page<PublicationPageViewGeneratePremium>("_publicationPageViewGeneratePremium");

        /// <summary>
        /// Reads a player's stored JSON from the API on every call, so the polls below see the
        /// server's current values rather than the page's.
        /// </summary>
        static JsonElement Stored(Servers s, string id) => JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + id)).RootElement;

        // Logged in on Generate3D, the viewer's tile clicked: true once its publication page is shown.
        static bool OpenViewer(string id) {
            // Returns false early when the login fails; Single throws if the id matches no tile or
            // more than one.
            if (!Play.LogIn(mode: UserMode.Generate3D)) return false;
            Tiles.Single(t => t.Id == id).OnClickOnPlayer();
            // Logs in again on every call, so a second call, as after the rights change below,
            // reopens the page on fresh data.
            return Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication));
        }

        [Fact]
        public void PremiumPlayersPageDeletesSeveralAfterConfirmationAndDuplicatesASample() {
            using var s = new Servers();
            Play.NewViewer(s, "Viewer A");
            Play.NewViewer(s, "Viewer B");
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Play.Problems());
            // Three tiles: the two viewers just created and one other player the servers already
            // hold, the one still stored after the deletion below.
            Assert.True(Play.Until(() => Tiles.Count == 3), Play.Problems());

            // Only tiles titled Viewer are ticked for deletion; ToList takes them before any
            // toggle runs, and Cast throws if one of them is not the premium tile type.
            foreach (PlayerViewGeneratePremium tile in Tiles.Where(t => Play.Get<TextMeshProUGUI>(t, "_titlePlayer").text.StartsWith("Viewer")).Cast<PlayerViewGeneratePremium>().ToList())
                tile.OnValueChangedDeleteToggle(true);
            Assert.True(Play.Get<Button>(PlayersPage, "_deleteButton").interactable);
            PlayersPage.OnClickDeleteButton();
            // The deletion waits on the confirmation popup, and validating it sends the request.
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            // Only active tiles are counted, so the check holds whether deleted tiles leave the
            // list or stay in it hidden; waiting for Idle lets the stored count below be read
            // after the deletion.
            Assert.True(Play.Until(() => Play.Idle && Tiles.Count(t => t.gameObject.activeSelf) == 1), Play.Problems());
            Assert.Equal(1, Play.StoredPlayers(s));

            // Adding a sample opens a popup of sample tiles; clicking one copies it for the user
            // and opens the copy's publication page.
            PlayersPage.OnClickAddSamplePlayers();
            Assert.True(Play.Get<GameObject>(PlayersPage, "_samplePlayersPopup").activeSelf);
            var sample = Play.Get<GameObject>(PlayersPage, "_samplePlayersPopupContainer").GetComponentInChildren<PlayerViewGeneratePremium>();
            sample.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication)), Play.Problems());
            // Two stored players now: the one kept above and the new copy of the sample.
            Assert.Equal(2, Play.StoredPlayers(s));
            Assert.NotEqual(sample.Id, GlobalModelManager.Instance.CurrentProject.id.ToString());   // the page of the user's copy
            Assert.Equal("Sample cube", GlobalModelManager.Instance.CurrentProject.name);
        }

        // The new-viewer button opens the generate modes' new viewer page: its wallpaper, and the web page asked for the model.
        [Fact]
        public void NewViewerButtonOpensTheGenerateNewViewerPage() {
            using var s = new Servers();
            Assert.True(Play.LogIn(mode: UserMode.Generate3D), Play.Problems());
            PlayersPage.OnClickNewPlayerButton();
            Assert.True(Play.On(ViewGlobal.GlobalPageView.NewPlayer), Play.Problems());
            var page = Play.Page<NewAssemblyPageViewGeneratePremium>("_newAssemblyPageViewGeneratePremium");
            Assert.True(page.gameObject.activeInHierarchy && !PlayersPage.gameObject.activeSelf);
            Assert.Null(Play.Page<NewPlayerPageViewGlobal>("_newPlayerPageView"));
            var wallpaper = Play.Get<GameObject>(page, "_welcomePageWallpaperGO").GetComponent<RawImage>();
            Assert.True(Play.Until(() => wallpaper.texture != null && EngineHost.ExternalCalls.Any(c => c.function == "UnityAskForAddNewMedia")), Play.Problems());
        }

        [Fact]
        public void ViewersPublicationPageEditsSharesAndOpensTheViewer() {
            using var s = new Servers();
            string viewer = Play.NewViewer(s, "Viewer A", published: true);
            Assert.True(OpenViewer(viewer), Play.Problems());
            // The name field starts from the name given when the viewer was created.
            Assert.Equal("Viewer A", Play.Get<TMP_InputField>(Publication, "_viewerName").text);

            Publication.OnEndEditTitle("Viewer of the cube");
            // Each end of edit saves at once, and the polls compare the stored JSON until the
            // server holds the new value.
            Assert.True(Play.Until(() => Stored(s, viewer).GetProperty("name").GetString() == "Viewer of the cube"), Play.Problems());
            Publication.OnEndEditDescription("The cube for the customer");
            Assert.True(Play.Until(() => Stored(s, viewer).GetProperty("description").GetString() == "The cube for the customer"), Play.Problems());
            // The password is switched on, typed, then saved on end of edit; only its encrypted
            // form is checked, both locally and in the store.
            Publication.OnClickYesPassword();
            Play.Type(Publication, "_passwordInputField", "secret");
            Publication.OnEndEditYesInputField();
            Assert.True(Play.Until(() => !string.IsNullOrEmpty(GlobalModelManager.Instance.CurrentProject.publication.cryptedPassword)), Play.Problems());
            Assert.False(string.IsNullOrEmpty(Stored(s, viewer).GetProperty("publication").GetProperty("cryptedPassword").GetString()));

            string code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            // Regenerating the code asks for confirmation first; the new code must then match the
            // store and end the viewer link, which is the publication URL constant, then the code,
            // then ?viewer.
            Publication.OnClickRegenerateCode();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => GlobalModelManager.Instance.CurrentProject.publication.pubCode != code), Play.Problems());
            code = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
            Assert.Equal(code, Stored(s, viewer).GetProperty("publication").GetProperty("pubCode").GetString());
            Assert.Equal(EditorConfigConst.M3PURLPUBLICATION + code + "?viewer", Play.Get<TMP_InputField>(Publication, "_publicationViewerLinkTmp").text);

            Play.Type(Publication, "_emailInputField", "friend@example.com");
            Play.Type(Publication, "_emailTitleInputField", "A viewer for you");
            Publication.OnClickOnSendMail();
            Assert.True(Play.Until(() => Play.Api(s, HttpMethod.Get, "test/mails").Contains("A viewer for you")), Play.Problems());

            // Opening the viewer's link requests the external viewer scene, with the publication
            // code as its id.
            Publication.OnClickOpenLinkPlayerBrowser();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerExternalViewer"), Play.Problems());
            Assert.Equal(code, My3DplayerManager.Instance.PublicationId);
        }

        // Licence: a free organisation's publication ends after 4 days whatever the choice; a premium one keeps the days chosen.
        [Fact]
        public void DaysChosenOnlyForAPremiumOrganisationTheFreeOneKeepsFour() {
            using var s = new Servers();
            string viewer = Play.NewViewer(s, "Viewer A", published: true);
            string Timeout() => Stored(s, viewer).GetProperty("publication").GetProperty("timeout").GetString();
            long Saved() => Stored(s, viewer).GetProperty("publication").GetProperty("lastUpdated").GetInt64();
            Assert.True(OpenViewer(viewer), Play.Problems());
            // The lastUpdated value at publication, so the wait below ends only once the choice of
            // days has been saved.
            long published = Saved();
            Publication.OnClickDaysButton(30);
            Assert.True(Play.Until(() => Saved() != published), Play.Problems());
            // A free organisation keeps four days whatever was chosen: 4 × 24 × 3600 × 1000 =
            // 345,600,000 milliseconds, stored as a string.
            Assert.Equal((4L * 24 * 3600 * 1000).ToString(), Timeout());

            // Giving the organisation the canUseEditorFatClient right is what makes it the premium
            // case here; the viewer is then reopened so that the page works with the new rights.
            Play.Api(s, HttpMethod.Put, "organisation/rights", "{\"canUseEditorFatClient\": true}");
            Assert.True(OpenViewer(viewer), Play.Problems());
            Publication.OnClickDaysButton(30);
            // Thirty days is 2,592,000,000 ms, which is beyond int's range, hence the long
            // literal; the stored timeout is the failure message, so a wrong value is shown.
            Assert.True(Play.Until(() => Timeout() == (30L * 24 * 3600 * 1000).ToString()), Timeout());
        }

        // The header's logo (live on the publication page) returns to the players page; a viewer deleted from its page leaves the list.
        [Fact]
        public void HeaderLogoReturnsToThePlayersPageAndAViewerIsDeletedFromItsPage() {
            using var s = new Servers();
            string a = Play.NewViewer(s, "Viewer A", published: true);
            string b = Play.NewViewer(s, "Viewer B", published: true);
            Assert.True(OpenViewer(a), Play.Problems());
            var header = Play.Get<HeaderViewGenerate>(Publication, "_headerViewGenerateScript");
            // The logo is clicked only once its button has become interactable.
            Assert.True(Play.Until(() => Play.Get<GameObject>(header, "_parentLogo").GetComponent<Button>().interactable), Play.Problems());
            header.OnClickOnLogo();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            // Returning to the players page leaves no current project.
            Assert.Null(GlobalModelManager.Instance.CurrentProject);

            Tiles.Single(t => t.Id == b).OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Publication)), Play.Problems());
            // Deleting from the publication page also asks for confirmation, then returns to the
            // players page.
            Publication.OnClickOnDeletePlayer();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Play.Problems());
            // Two active tiles and two stored players remain: viewer A and the player the servers
            // held before.
            Assert.True(Play.Until(() => Tiles.Count(t => t.gameObject.activeSelf) == 2), Play.Problems());
            Assert.DoesNotContain(Tiles.Where(t => t.gameObject.activeSelf), t => t.Id == b);
            Assert.Equal(2, Play.StoredPlayers(s));
        }

        // A viewer (no default state) offers to generate a player: the model viewer opens on its document, back to Generate3D after.
        [Fact]
        public void APlayerIsGeneratedFromTheViewerInTheModelViewer() {
            using var s = new Servers();
            string viewer = Play.NewViewer(s, "Viewer A", published: true);
            Assert.True(OpenViewer(viewer), Play.Problems());
            // The generate button shows for a viewer, which has no default state.
            Assert.True(Play.Get<GameObject>(Publication, "_buttonOnGeneratePlayerFromViewer").activeSelf);
            Publication.OnClickGeneratePlayerFromViewer();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerModelViewer"), Play.Problems());
            // Generating switches the mode to the model viewer and records Generate3D as the
            // previous mode, with the viewer's model id kept as the new player's model.
            Assert.Equal(UserMode.ModelViewer, AbstractControler.Mode);
            Assert.Equal(UserMode.Generate3D, My3DplayerManager.Instance.PreviousMode);
            Assert.Equal("sample-cube", My3DplayerManager.Instance.GetNewPlayerModelId());
        }
    }
}
