// The preview player opened from the Global pages (logged in): the player's page actions, the end popup's buttons, the recording.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Preview {
    public class PreviewFromGlobalTests {
        // Logs in, then the player page's "preview" button (or a sequence's, when sequence is set): true once the preview shows it.
        static bool PreviewFromGlobal(bool sequence) {
            Play.DropToken();
            if (!Play.OpenPlayer()) return false;
            if (sequence) Object.FindObjectsOfType<SequenceViewGlobal>().First().OnClickOnPreview();
            else Play.Page<PlayerSequencesPageViewGlobal>("_playerSequencesPageView").OnClickOnPreviewPlayer();
            return Play.Until(() => EngineHost.SceneRequests[^1] == "my3DplayerPreview" && ModelPreview.Instance.Scene != null && Play.Loaded()
                && (sequence ? Play.StepTitle() != "" : Play.Find<SequenceViewPreview>() != null), 2000);
        }

        [Fact]
        public void PlayerPageIsConsultedOpensTheModelViewerAndDeletesThePlayerAfterConfirmation() {
            using var s = new Servers();
            Assert.True(PreviewFromGlobal(false));
            string id = GlobalModelManager.Instance.CurrentProject.id.ToString();
            var page = Play.Find<SequencesSelectionViewPreview>();
            page.OnClickConsultPlayer();
            Assert.EndsWith("SAMPLE01?player", EngineHost.OpenedURLs.Concat(EngineHost.ExternalCalls.SelectMany(c => c.args.Select(a => a + ""))).Last());

            page.OnClickDeletePlayerFromViewer();
            Assert.True(Play.AnswerPopup(false));
            Assert.DoesNotContain("not found", Play.ServerText("players/" + id));
            page.OnClickDeletePlayerFromViewer();
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.Until(() => Play.ServerText("players/" + id).Contains("not found") || EngineHost.SceneRequests[^1] != "my3DplayerPreview"));

            Assert.True(PreviewFromGlobal(false));
        }
    }
}
