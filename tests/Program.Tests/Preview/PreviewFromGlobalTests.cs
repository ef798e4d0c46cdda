// The preview player opened from the Global pages (logged in): the sequences page's actions on the player, the end popup's buttons, the recording.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Preview {
    public class PreviewFromGlobalTests {
        /// <summary>
        /// Waits at most 60 frames for the latest scene request to be this scene; with no request
        /// yet, LastOrDefault gives null, so it keeps waiting and returns false after those frames.
        /// </summary>
        static bool Asked(string scene) => Play.Until(() => EngineHost.SceneRequests.LastOrDefault() == scene, 60);

        [Fact]
        public void SequencesPageIsConsultedAndOpensThePlayerSettingsInTheModelViewer() {
            using var s = new Servers();
            Assert.True(Play.PreviewFromGlobal(false));
            // Read while the preview still shows the player, so the ModelViewer's current player
            // can be compared with it afterwards.
            string id = GlobalModelManager.Instance.CurrentProject.id.ToString();
            var page = Play.Find<SequencesSelectionViewPreview>();
            page.OnClickConsultPlayer();
            // The consult action may open a URL directly or through an external call, so both
            // lists are joined and only their very last entry is checked; each call argument
            // becomes a string through + "".
            Assert.EndsWith("123456789?player", EngineHost.OpenedURLs.Concat(EngineHost.ExternalCalls.SelectMany(c => c.args.Select(a => a + ""))).Last());

            page.OnClickGeneralSettingPlayer();
            Assert.True(Asked("my3DplayerModelViewer"));
            Assert.Equal(id, GlobalModelManager.Instance.CurrentPlayer.id.ToString());
        }

        [Fact]
        public void EndOfSequencePopupLeadsToTheStepEditorAndToThePublicationPage() {
            using var s = new Servers();
            Assert.True(Play.PreviewFromGlobal(true));
            var end = Play.EndPopup();
            // Opened from the Global pages, the popup shows its Global container and hides the
            // Preview one.
            Assert.True(Play.Field<GameObject>(end, "_GlobalContainer").activeSelf);
            Assert.False(Play.Field<GameObject>(end, "_PreviewContainer").activeSelf);
            end.OnClickOnOpenStepEditor();
            Assert.True(Asked("my3DplayerStepsEditor"));

            // The step editor scene has replaced the preview, so a second login and preview is
            // needed before the publication button can be tried.
            Assert.True(Play.PreviewFromGlobal(true));
            Play.EndPopup().OnClickOnPublicatePlayer();
            Assert.True(Asked("my3DplayerGlobal"));
            Assert.True(My3DplayerManager.Instance.OpenPublicationPage);
        }

        // The recorder popup of the player page's first sequence: the sequence plays in the minimal UI, filmed into the folder chosen.
        static string Record(string folder) {
            Play.DropToken();
            Assert.True(Play.OpenPlayer());
            Object.FindObjectsOfType<SequenceViewGlobal>().First().OnClickOnLauchRecorder();
            var recorder = Play.Find<RecorderSettingsPopupViewGlobal>();
            // Set before SelectPath so that the folder dialog it opens answers with this folder.
            EngineHost.SetFileDialogAnswer(folder);
            recorder.SelectPath();
            Play.Type(recorder, "resolutionWidthText", "320");
            Play.Type(recorder, "resolutionHeightText", "240");
            recorder.LauchRecord();
            // The recording plays the sequence in the preview scene's minimal footer and header,
            // so this waits for that layout to be active.
            Assert.True(Play.Until(() => EngineHost.SceneRequests[^1] == "my3DplayerPreview" && Play.Find<FooterHeaderMinimalViewPreview>() is FooterHeaderMinimalViewPreview m
                && m.gameObject.activeInHierarchy && Play.Loaded(), 2000));
            Assert.Null(Play.Find<Footer3DViewPreview>());   // the classic footer hidden
            // Exactly one .avi file in the folder shows that recording has started.
            Assert.True(Play.Until(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.avi").Length == 1));
            return Directory.GetFiles(folder, "*.avi")[0];
        }

        // Every step is filmed; past the last one the recording ends, the video kept and its folder opened.
        [Fact]
        public void SequenceIsRecordedToAVideoFileThroughItsLastStep() {
            using var s = new Servers();
            string folder = Path.Combine(EngineHost.PersistentDataPath, "records");
            string video = Record(folder);
            // The video is named after the player and the sequence, joined by an underscore.
            Assert.Equal("Sample cube_Discover the cube.avi", Path.GetFileName(video));
            // The size is taken once the second step is shown, so later growth proves the
            // following steps were filmed.
            Assert.True(Play.Until(() => ModelPreview.Instance.Scene.GetCurrentPOIindex() == 1, 2000));
            long size = new FileInfo(video).Length;
            // Past the last step the recording stops by itself, with no key or button pressed.
            Assert.True(Play.Until(() => !My3DplayerManager.Instance.RecordCurrentSequence, 2000));
            Assert.True(new FileInfo(video).Length > size);
            Assert.Contains("file://" + folder, EngineHost.OpenedURLs);
        }

        // Escape asks first: cancelled, the recording goes on; confirmed, it stops and the video is dropped.
        [Fact]
        public void EscapeStopsARecordingAfterConfirmationAndDropsTheVideo() {
            using var s = new Servers();
            string video = Record(Path.Combine(EngineHost.PersistentDataPath, "records"));
            long size = new FileInfo(video).Length;
            // Escape opens a confirmation popup; the false answer cancels it.
            Press(KeyCode.Escape);
            Assert.True(Play.AnswerPopup(false));
            // Frames left so the recorder keeps writing, and the size check below can see the file
            // grow.
            EngineHost.RunFrames(30);
            Assert.True(My3DplayerManager.Instance.RecordCurrentSequence);
            Assert.True(new FileInfo(video).Length > size);
            Press(KeyCode.Escape);
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.Until(() => !My3DplayerManager.Instance.RecordCurrentSequence && !File.Exists(video)));
        }

        /// <summary>
        /// The key is down for one frame and released in the next, as a single press.
        /// </summary>
        static void Press(KeyCode key) {
            EngineHost.PressKey(key);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(key);
            EngineHost.RunFrames(1);
        }
    }
}
