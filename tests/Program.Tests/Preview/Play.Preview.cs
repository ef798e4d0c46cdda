// The preview player's test helpers: the pages found in the scene, a publication code from the servers, a player added as a user types it.
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Tests {
    public static partial class Play {
        // The preview scene on the servers just started: the backend token of an earlier test's servers is dropped (BackendCommunicator keeps it in a static).
        public static void Preview() {
            DropToken();
            Scene("my3DplayerPreview");
        }

        public static void DropToken() {
            typeof(BackendCommunicator).GetField("_token", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, string.Empty);
        }

        public static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        public static T Field<T>(object target, string field) { return (T)EngineHost.GetField(target, field); }

        // The demo user's call to the servers (as the Global pages make it).
        public static string Api(Servers s, HttpMethod method, string path, string body = null) {
            using var http = new HttpClient();
            string token = http.PostAsync(s.Url + "api/auth", new StringContent("{\"email\":\"demo@example.com\",\"pwd\":\"demo1234\"}", Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result;
            var request = new HttpRequestMessage(method, s.Url + "api/" + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        // The sample player's publication gets a new code from the servers, as the publication page's "change code" does.
        public static string NewPublicationCode(Servers s) {
            string id = JsonDocument.Parse(Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("id").ToString();
            return JsonDocument.Parse(Api(s, HttpMethod.Put, "publications/" + id + "/changePubCode")).RootElement.GetProperty("pubCode").GetString();
        }

        // The players list once shown (after the local projects are read).
        public static PlayersSelectionViewPreview PlayersList() {
            Until(() => Find<PlayersSelectionViewPreview>() != null && LocalProjectsManager.Instance.IsInit && !AbstractView.AbstractInstance.IsLoadingScreen);
            return Find<PlayersSelectionViewPreview>();
        }

        public static PlayerViewPreview[] Cards(PlayersSelectionViewPreview list) {
            return Field<GameObject>(list, "_playersContainer").GetComponentsInChildren<PlayerViewPreview>().Where(c => c.gameObject.activeSelf).ToArray();
        }

        // Types the code in the add panel and validates it; runs frames until the list shows the downloaded player.
        public static PlayerViewPreview AddByCode(PlayersSelectionViewPreview list, string code) {
            list.OnClickAddPlayerMenu();
            list.OnPublicationCodeFieldChanged(code);
            list.OnEndEditPublicationNumber(code);
            list.OnValidatePublicationNumber();
            Until(() => !AbstractView.AbstractInstance.IsLoadingScreen && Cards(list).Any(c => c.projectModel.pubCode == code), 3000);
            return Cards(list).FirstOrDefault(c => c.projectModel.pubCode == code);
        }

        public static bool Loaded() { return !AbstractView.AbstractInstance.IsLoadingScreen; }

        // The sample player added by a new code and its sequences page opened from its card.
        public static SequencesSelectionViewPreview OpenSamplePlayer(Servers s) {
            AddByCode(PlayersList(), NewPublicationCode(s)).OnClickOnPlayer();
            Until(() => Find<SequenceViewPreview>() != null && Loaded());
            return Find<SequencesSelectionViewPreview>();
        }

        // Its first sequence played from its card, up to the first step.
        public static ModelScene PlaySampleSequence(Servers s) {
            OpenSamplePlayer(s);
            Find<SequenceViewPreview>().OnClickOnSequence();
            Until(() => ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && StepTitle() != "" && Loaded(), 2000);
            return ModelPreview.Instance.Scene;
        }

        // The current step's title in the footer.
        public static string StepTitle() {
            var footer = Find<Footer3DViewPreview>();
            return footer == null ? "" : Field<LanguageText>(footer, "_nextTitlePCLanguageText").GetComponent<TextMeshProUGUI>().text;
        }
    }
}
