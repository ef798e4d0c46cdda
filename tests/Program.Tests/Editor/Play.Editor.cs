// Helpers of the step editor and model viewer tests: open the editor the way the Global page does, its UI parts, the popups, the servers' data.
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        /// <summary>
        /// First throws if the logged-in user has no player named "Sample cube".
        /// </summary>
        public static string SamplePlayerId => GlobalModelManager.Instance.CurrentUserPlayers.players.First(p => p.name == "Sample cube").id.ToString();

        // Logs in, clicks the sample player's tile and "edit" on its sequence, or, given a model file, makes a new player of it (the new
        // player page, the model viewer's validate) and closes the editor's start message; true once the editor has loaded the model.
        // nextStart: as LogIn.
        public static bool OpenStepEditor(string modelFile = null, bool nextStart = false) {
            bool loaded;
            if (modelFile != null) {
                if (!NewPlayer("Parts", modelFile, nextStart)) return false;
                Ed<FooterModelViewerViewEditor>("_footerModelViewerViewEditor").OnValidateClick();
                // Loaded also needs two settled frames in a row after the editor scene is up.
                loaded = Until(() => EngineHost.SceneRequests.Last() == "my3DplayerStepsEditor" && EditorLoaded, 3000) && UntilSettled();
                // Cancel closes the editor's start message; its result is not checked.
                AnswerPopup(false);
            } else {
                if (!OpenPlayer(nextStart: nextStart)) return false;
                // The first sequence row found; a player without sequences fails the open.
                var row = Object.FindObjectsOfType<SequenceViewGlobal>().FirstOrDefault();
                if (row == null) return false;
                // Logs are cleared just before the editor opens, so the tests' LoggedExceptions
                // checks cover the editor alone.
                EngineHost.LoggedExceptions.Clear();
                EngineHost.LoggedErrors.Clear();
                row.OnClickOnEditSequence();
                loaded = UntilSettled(() => EditorLoaded, 2000);
            }
            EngineHost.RunFrames(3);   // the first step's coroutine ends a frame later
            // Set after loading, when the manager holds both ids. Static, so it stays the last
            // opened editor's path until the next open.
            s_sequencePath = "players/" + GlobalModelManager.Instance.ProjectId + "/sequences/" + GlobalModelManager.Instance.SequenceId;
            return loaded;
        }

        // Logs in, clicks "new player", types its name and picks the model file in the file dialog; true once the model viewer has
        // loaded it as a new player. nextStart: as LogIn.
        public static bool NewPlayer(string name, string modelFile, bool nextStart = false) {
            if (!LogIn(nextStart: nextStart)) return false;
            Page<PlayersPageViewGlobal>("_playersPageView").OnClickNewPlayerButton();
            var page = Page<NewPlayerPageViewGlobal>("_newPlayerPageView");
            // The field is typed, then its handler is called, as a user's typing would do.
            Type(page, "_playerNameInputField", name);
            page.OnSetTitle(name);
            EngineHost.LoggedExceptions.Clear();
            EngineHost.LoggedErrors.Clear();
            // The file dialog's answer is set before the download button opens it.
            EngineHost.SetFileDialogAnswer(modelFile);
            page.OnModelDownloadButtonClick();
            bool loaded = Until(() => EditorLoaded, 3000);
            EngineHost.RunFrames(3);
            // True only when the model loaded as a new player.
            return loaded && My3DplayerManager.Instance.IsNewPlayer;
        }

        // The seed's cube with its vertices and edges in millimetres (100 wide, as a converted model is), as a user's model file;
        // returns its path.
        public static string CubeMeshInMillimetres() {
            byte[] glb = MillimetreCube(out var gltf, out var xml);
            return ModelFile(glb, gltf, xml, "cube.glb");
        }

        // Logs in, clicks the sample player's tile and "edit the player" (the model viewer); true once its model is loaded.
        public static bool OpenModelViewer() {
            if (!OpenPlayer()) return false;
            EngineHost.LoggedExceptions.Clear();
            EngineHost.LoggedErrors.Clear();
            Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickOnEditPlayerPlayer();
            bool loaded = UntilSettled(() => EditorLoaded, 2000);
            EngineHost.RunFrames(3);
            return loaded;
        }

        // The editor scene is up, its model and steps loaded and the loading screens gone.
        public static bool EditorLoaded => GameObject.Find("ControlerEditor") != null && ModelEditor.Instance.IsObject3DListInit()
            && ModelEditor.Instance.Scene != null && Settled;
        public static bool Settled => !AbstractView.AbstractInstance.IsLoadingScreen && EngineHost.PendingWebRequests == 0
            && !(Get<GameObject>(AbstractView.AbstractInstance, "_lightLoadingScreen") is GameObject light && light != null && light.activeSelf);

        // Runs frames until the editor is settled and the condition holds, two frames in a row: an answered request stops
        // counting as pending before the next frame takes its answer over and runs its callback.
        public static bool UntilSettled(System.Func<bool> condition = null, int maxFrames = 600) {
            int inRow = 0;
            return Until(() => {
                // The && short-circuits, so the condition runs only on settled frames; any failing
                // frame resets the count.
                inRow = Settled && (condition == null || condition()) ? inRow + 1 : 0;
                return inRow >= 2;
            }, maxFrames);
        }

        // A part ViewEditor instantiated (_StepFooterViewEditor, _PropertyManagerViewEditor, _headerViewEditor ...).
        public static T Ed<T>(string field) => Get<T>(ViewEditor.Instance, field);

        // Answers the message popup on screen: validate (the first button) or cancel; false if none is shown.
        public static bool AnswerPopup(bool validate) {
            // Only the first active popup is answered; with several open, which one it is is not
            // fixed.
            var popup = Object.FindObjectsOfType<MessagePopupView>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
            if (popup == null) return false;
            if (validate) popup.OnClickValidatePopup(); else popup.OnClickCancelPopup();
            return true;
        }

        // What the servers' replacement holds, read with the session's token: GET {M3P}path as JSON.
        public static JToken Server(string path) => JToken.Parse(ServerText(path));

        public static string ServerText(string path) {
            // The session token, read by reflection from BackendCommunicator's private static
            // _token; renaming that field breaks every server read here.
            string token = (string)typeof(BackendCommunicator).GetField("_token", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using var http = new HttpClient();
            var req = new HttpRequestMessage(HttpMethod.Get, EditorConfigConst.M3PURL + path);
            req.Headers.TryAddWithoutValidation("authorization", token);
            // The body is returned whatever the status; Server then fails to parse an answer that
            // is not JSON.
            return http.Send(req).Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        // The edited sequence (its path kept when the editor opened: leaving the editor forgets the ids).
        public static JToken ServerSequence() => Server(s_sequencePath);
        static string s_sequencePath;

        // A left click (right with button 1) on the part as seen from the camera, Ctrl held if asked.
        public static void ClickOn(GameObject part, int button = 0, bool ctrl = false) {
            Vector3 at = Camera.main.WorldToScreenPoint(part.GetComponent<Renderer>().bounds.center);
            EngineHost.SetMousePosition(new Vector2(at.x, at.y));
            // Ctrl goes down before the button and up only after the release frames, so it is held
            // through the whole click.
            if (ctrl) EngineHost.PressKey(KeyCode.LeftControl);
            EngineHost.PressMouseButton(button);
            // One frame with the button held, so the press and the release land on different
            // frames.
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(button);
            EngineHost.RunFrames(2);
            if (ctrl) EngineHost.ReleaseKey(KeyCode.LeftControl);
        }

        public static PropertyManagerViewEditor Properties => Ed<PropertyManagerViewEditor>("_PropertyManagerViewEditor");

        // The animation panel opened on the current step, the cube clicked in 3D and added to the current group.
        public static AnimationPanelViewEditor AnimateCube(AnimationType type) => Animate(type, Cube);

        // The animation panel opened on the current step, the parts clicked in 3D (Ctrl held from the second on) and added to the current group.
        public static AnimationPanelViewEditor Animate(AnimationType type, params GameObject[] parts) {
            Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            AnimationPanelViewEditor panel = Properties.AnimationPanel;
            panel.OnClickMode((int)type);
            for (int i = 0; i < parts.Length; i++) ClickOn(parts[i], ctrl: i > 0);
            // The clicked selection is added to the panel's current group.
            panel.OnClickOnAddSelectedObjectToAnimationSelectedObject();
            return panel;
        }

        public static void Validate() {
            Ed<ValidateButtonEditor>("_ValidateButtonEditor").OnClickValidateStep();
            // Waits, up to 600 frames, until the saved step's requests are answered.
            UntilSettled();
        }

        // The first step's editor data as the server holds it (the Scene3D XML).
        public static string ServerScene3D(int step = 0) => (string)ServerSequence()["steps"][step]["Scene3D"];

        // A click on the part's node of the tree view.
        public static void ClickNode(GameObject part) {
            TreeViewNode node = Object.FindObjectsOfType<TreeViewNode>().First(n => n._mdlRef != null && n._mdlRef.GetGameObject() == part);
            // The node's button gets the click through the current EventSystem, as the tree view
            // would receive it.
            node.button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            EngineHost.RunFrames(2);
        }

        /// <summary>
        /// Looked up by path on each use; null when the model holds no such part.
        /// </summary>
        public static GameObject Cube => GameObject.Find("SceneObjects/0/Cube");
    }
}
