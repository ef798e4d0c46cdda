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
            // Set to an empty string, not null: the next call to the servers then gets a new
            // token.
            typeof(BackendCommunicator).GetField("_token", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, string.Empty);
        }

        public static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        public static T Field<T>(object target, string field) { return (T)EngineHost.GetField(target, field); }

        // The demo user's call to the servers (as the Global pages make it).
        public static string Api(Servers s, HttpMethod method, string path, string body = null) {
            using var http = new HttpClient();
            // The whole response body is taken as the token, and every Api call logs in again. The
            // credentials are the same as DemoMail and DemoPassword.
            string token = http.PostAsync(s.Url + "api/auth", new StringContent("{\"email\":\"demo@example.com\",\"pwd\":\"demo1234\"}", Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result;
            var request = new HttpRequestMessage(method, s.Url + "api/" + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // The calls block on Result, and the body is returned whatever the status code.
            return http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public static string SampleId(Servers s) {
            // The first element of the answer's array; an empty array throws.
            return JsonDocument.Parse(Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("id").ToString();
        }

        // The sample player's sequence duplicated (as the player page's copy button does): the ids of the first and of its copy.
        public static (string first, string second) CopySampleSequence(Servers s) {
            string player = SampleId(s);
            string first = JsonDocument.Parse(Api(s, HttpMethod.Get, "players/" + player)).RootElement.GetProperty("sequences")[0].GetProperty("id").ToString();
            string second = JsonDocument.Parse(Api(s, HttpMethod.Post, "players/" + player + "/sequences/" + first + "/duplicate/-2")).RootElement.GetProperty("id").ToString();
            return (first, second);
        }

        // A sequence on screen, its model loaded.
        public static bool Playing() { return ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && Loaded(); }

        // The sample player's publication gets a new code from the servers, as the publication page's "change code" does.
        public static string NewPublicationCode(Servers s) {
            // Every call asks for a new code, so OpenSamplePlayer gets a new one each time it
            // runs.
            return JsonDocument.Parse(Api(s, HttpMethod.Put, "publications/" + SampleId(s) + "/changePubCode")).RootElement.GetProperty("pubCode").GetString();
        }

        // A copy of the sample player (its name ending with the suffix), published: its publication code.
        public static string PublishCopy(Servers s, string suffix) {
            string copy = JsonDocument.Parse(Api(s, HttpMethod.Post, "players/" + SampleId(s) + "/duplicate/tittlesuffix/" + suffix)).RootElement.GetProperty("id").ToString();
            return JsonDocument.Parse(Api(s, HttpMethod.Post, "publications/" + copy)).RootElement.GetProperty("pubCode").GetString();
        }

        // The players list once shown: the local projects read and the list built (its cards, or the first-time popup when empty).
        public static PlayersSelectionViewPreview PlayersList() {
            // The list is built once exactly one of the first-time popup and the players panel is
            // active; while both have the same state, it is not yet decided.
            Until(() => Find<PlayersSelectionViewPreview>() is PlayersSelectionViewPreview l && LocalProjectsManager.Instance.IsInit && Loaded()
                && Field<GameObject>(l, "_firstTimePopup").activeSelf != Field<GameObject>(l, "_playersPanelGO").activeSelf);
            return Find<PlayersSelectionViewPreview>();
        }

        public static PlayerViewPreview[] Cards(PlayersSelectionViewPreview list) {
            // Only active cards count; inactive children under the container are not shown.
            return Field<GameObject>(list, "_playersContainer").GetComponentsInChildren<PlayerViewPreview>().Where(c => c.gameObject.activeSelf).ToArray();
        }

        // The add panel opened, the code typed in its field, the field left and the validation button clicked.
        public static void TypeCode(PlayersSelectionViewPreview list, string code) {
            list.OnClickAddPlayerMenu();
            var field = Field<TMP_InputField>(list, "_InputFieldWithoutPlayerVR");
            field.text = code;
            // Setting text raises only onValueChanged, so the end of the edit is raised by hand
            // before validating.
            field.onEndEdit.Invoke(field.text);
            Field<Button>(list, "_addPlayerCodeValidationButton").onClick.Invoke();
        }

        // The code typed and validated: the card of the downloaded player once the list shows it.
        public static PlayerViewPreview AddByCode(PlayersSelectionViewPreview list, string code) {
            TypeCode(list, code);
            // A card with the code and a non-empty id means the download is done; this waits up to
            // 3000 frames.
            Until(() => Loaded() && Cards(list).Any(c => c.projectModel.pubCode == code && !string.IsNullOrEmpty(c.projectModel.GetId())), 3000);
            // After a timeout this returns null, or a card whose id may still be empty.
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
            // A non-empty step title in the footer means the first step is shown.
            Until(() => ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && StepTitle() != "" && Loaded(), 2000);
            return ModelPreview.Instance.Scene;
        }

        // Logs in, then the player page's "preview" button (or its first sequence's, when sequence is set): true once the preview shows it.
        public static bool PreviewFromGlobal(bool sequence) {
            DropToken();
            if (!OpenPlayer()) return false;
            // First throws when the player page shows no sequence.
            if (sequence) Object.FindObjectsOfType<SequenceViewGlobal>().First().OnClickOnPreview();
            else Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickOnPreviewPlayer();
            // In sequence mode this waits for a step title; otherwise it waits for a sequence card
            // on the sequences page.
            return Until(() => EngineHost.SceneRequests[^1] == "my3DplayerPreview" && ModelPreview.Instance.Scene != null && Loaded()
                && (sequence ? StepTitle() != "" : Find<SequenceViewPreview>() != null), 2000);
        }

        // The footer's next button up to the last step and once more: the end-of-sequence popup.
        public static EndPlayerSequencePopupViewEditor EndPopup() {
            while (!ViewPreview.Instance.IsOpenPublicatePlayerPopup()) {
                int step = ModelPreview.Instance.Scene.GetCurrentPOIindex();
                Find<Footer3DViewPreview>().OnClickNextButton();
                // Each click waits for either the popup or a new step index; after 600 frames with
                // neither, it gives null instead of looping forever.
                if (!Until(() => ViewPreview.Instance.IsOpenPublicatePlayerPopup() || ModelPreview.Instance.Scene.GetCurrentPOIindex() != step)) return null;
            }
            return Find<EndPlayerSequencePopupViewEditor>();
        }

        // The id of the sequence on screen, as its header's title names it ("STex" + id).
        public static string SequenceOnScreen() {
            var header = Find<Header3DViewPreview>();
            // Replace removes every "STex" in the id, not only the leading one.
            return header == null ? "" : Field<LanguageText>(header, "_title").LanguageID.Replace("STex", "");
        }

        // The current step's title in the footer.
        public static string StepTitle() {
            var footer = Find<Footer3DViewPreview>();
            // The text comes from the TextMeshProUGUI on the same object as the LanguageText.
            return footer == null ? "" : Field<LanguageText>(footer, "_nextTitlePCLanguageText").GetComponent<TextMeshProUGUI>().text;
        }
    }
}
