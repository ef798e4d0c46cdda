// Helpers of the step editor and model viewer tests: open the editor the way the Global page does, what went wrong.
using System.Linq;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public static string SamplePlayerId => GlobalModelManager.Instance.CurrentUserPlayers.players.First(p => p.name == "Sample cube").id.ToString();

        // Logs in, opens the sample player's sequences page and clicks "edit" on its sequence; true once the editor has loaded the model.
        public static bool OpenStepEditor() {
            if (!LogIn()) return false;
            ControlerGlobal.Instance.OpenSequencesPageForPlayerId(SamplePlayerId);
            Until(() => Idle && ViewGlobal.Instance.GetCurrentPage() == ViewGlobal.GlobalPageView.PlayerSequences);
            var row = Object.FindObjectsOfType<SequenceViewGlobal>().FirstOrDefault();
            if (row == null) return false;
            EngineHost.LoggedExceptions.Clear();
            EngineHost.LoggedErrors.Clear();
            row.OnClickOnEditSequence();
            return Until(() => EditorLoaded, 2000);
        }

        // The editor scene is up, its model and steps loaded and the loading screen gone.
        public static bool EditorLoaded => GameObject.Find("ControlerEditor") != null && ModelEditor.Instance.IsObject3DListInit()
            && ModelEditor.Instance.Scene != null && !ViewEditor.Instance.IsLoadingScreen;

        public static string Problems() {
            var sb = new System.Text.StringBuilder();
            foreach (var e in EngineHost.LoggedExceptions) sb.AppendLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors) sb.AppendLine("ERR " + e);
            sb.AppendLine("scenes " + string.Join(",", EngineHost.SceneRequests));
            return sb.ToString();
        }
    }
}
