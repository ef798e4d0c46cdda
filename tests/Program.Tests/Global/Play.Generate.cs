// Helpers of the generate tests: the generate page as the web page opens it, the model the web page uploads, a viewer on the server.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public static MainPrefabViewGenerate GenerateMain => ViewGenerate.Instance.mainPrefabViewGenerate;
        public static FormViewGenerate GenerateForm => Get<FormViewGenerate>(GenerateMain, "_formViewGenerate");

        // The seed user logged in on a generate mode, then the generate page: true once its products are shown.
        public static bool OpenGenerate(UserMode mode = UserMode.Generate3D) {
            if (!LogIn(mode: mode)) return false;
            // The wait needs all of these: "myGenerate" was the last scene asked for, its View
            // exists, and the carrousel holds at least one product. A view alone can still be
            // empty.
            My3DplayerManager.Instance.OpenGenerate3DVRScene();
            return Until(() => EngineHost.SceneRequests.Last() == "myGenerate" && GameObject.Find("View")?.GetComponent<ViewGenerate>() != null
                && GenerateMain != null && Get<Transform>(Get<CarrouselViewGenerate>(GenerateMain, "_carrouselViewGenerate"), "_carrouselContent").childCount > 0);
        }

        // The web page uploads the model to the document server, then tells the app its id and name.
        public static void UploadModelAsTheWebPageDoes() {
            using var http = new HttpClient();
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(EngineHost.RepoRoot, "stubs", "Backend", "seed", "files", "cube.glb"))), "file", "cube.glb");
            // The document server answers with JSON, and its "id" is what the app is told about
            // next.
            string id = JsonDocument.Parse(http.PostAsync(EditorConfigConst.DATAKITURL + "documents", form).Result.Content.ReadAsStringAsync().Result).RootElement.GetProperty("id").GetString();
            // The page's message is the id and the file name joined by '|'.
            FromPage("SetGlobalDataKitInfoUploaded", id + "|cube.glb");
        }

        // A viewer (a player without default state) of the seed cube stored for the seed user, published if asked.
        public static string NewViewer(Servers s, string name, bool published = false) {
            // ToString gives the id's text whether the server sends it as a number or as a string.
            // Leaving out defaultState is what makes this player a viewer.
            string id = JsonDocument.Parse(Api(s, HttpMethod.Post, "players/", "{\"name\":\"" + name + "\",\"documentId\":\"sample-cube\"}")).RootElement.GetProperty("id").ToString();
            // Publishing needs only the player's id in the path, so the body is an empty JSON
            // object.
            if (published) Api(s, HttpMethod.Post, "publications/" + id, "{}");
            return id;
        }

        // A user's click on a page's button: nothing when it is hidden or not interactable.
        public static void Press(object page, string button) => Get<UnityEngine.UI.Button>(page, button).OnPointerClick(null);

        // Typing in a page's field, then leaving it (onEndEdit).
        public static void Enter(object page, string field, string text) {
            var input = Get<TMPro.TMP_InputField>(page, field);
            // Activation takes effect on a later update. The frame lets the field gain focus, so
            // deactivating it ends an edit.
            input.ActivateInputField();
            EngineHost.RunFrames(1);
            input.text = text;
            // Leaving the focused field is what sends onEndEdit with the new text.
            input.DeactivateInputField();
        }

        /// <summary>
        /// Counts the entries of the "players" array the server stores, whatever the page shows.
        /// </summary>
        public static int StoredPlayers(Servers s) => JsonDocument.Parse(Api(s, HttpMethod.Get, "players/")).RootElement.GetProperty("players").GetArrayLength();
    }
}
