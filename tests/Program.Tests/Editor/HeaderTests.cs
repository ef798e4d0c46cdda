// The step editor's header (the sequence's title, return with the save question, the preview, the screenshot panel, options).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Editor {
    public class HeaderTests {
        /// <summary>
        /// The header is looked up each time it is used, not kept between tests.
        /// </summary>
        static HeaderViewEditor Header => Play.Ed<HeaderViewEditor>("_headerViewEditor");

        [Fact]
        public void TheSequenceIsRenamedAndAnEmptyTitleIsRefused() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var title = Play.Get<TMPro.TMP_InputField>(Header, "_title");
            // The opened sequence's title is shown in the header's field.
            Assert.Equal("Discover the cube", title.text);
            title.text = "Cube tour";
            Header.OnEndEditTitle(title.text);
            // Renaming reaches the server after a while, so the test waits for the sequence's name
            // there.
            Assert.True(Play.UntilSettled(() => (string)Play.ServerSequence()["name"] == "Cube tour"));

            title.text = "";
            // An empty title is refused. A popup shows, the field gets its previous text back, and
            // the server keeps the old name.
            Header.OnEndEditTitle("");
            Assert.Equal("INTERNALM3PSYSAZA_NotEmptyErrorMessage", Play.ShownPopupMessageId());
            Assert.Equal("Cube tour", title.text);
            Assert.Equal("Cube tour", (string)Play.ServerSequence()["name"]);
        }

        [Fact]
        public void ThePlayerIsRenamedFromTheModelViewersHeader() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            var title = Play.Get<TMPro.TMP_InputField>(Header, "_title");
            Assert.Equal("Sample cube", title.text);
            // The player's id is read before renaming, so the player is found by id in the
            // server's list.
            string player = GlobalModelManager.Instance.ProjectId;
            title.text = "Cube, second edition";
            Header.OnEndEditTitle(title.text);
            Assert.True(Play.UntilSettled(() => Play.Server("players/")["players"].Any(p => (string)p["id"] == player && (string)p["name"] == "Cube, second edition")), Play.Problems());
        }

        [Fact]
        public void ReturningWithAModifiedStepSavesItFirstThenOpensThePreview() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // Changing the step's title marks the step as modified, so returning asks whether to
            // save.
            Play.Get<DescriptionPanelViewEditor>(Play.Properties, "_DescriptionPanel").OnValueChangeTitle("First look");
            Header.ClickOnReturnToSequencesButton();
            // Answering yes saves the step first. The scene requested next is the preview, and the
            // server then has the new step name.
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerPreview"), Play.Problems());
            Assert.Equal("First look", (string)Play.ServerSequence()["steps"][0]["name"]);
        }

        [Fact]
        public void ThePreviewOpensWithoutQuestionWhenNothingChanged() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Header.OnClickOnOpenPreview();
            // With nothing changed, no popup is shown, and the preview scene is requested at once.
            Assert.Null(Play.ShownPopupMessageId());
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerPreview"), Play.Problems());
        }

        [Fact]
        public void EdgesShownFromTheOptionsAreDrawnAtTheNextStart() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Header.OnClickOnOptionsButton();
            var options = Object.FindObjectsOfType<OptionsPopupView>().First(o => o.gameObject.activeInHierarchy);
            // The handler is called after the toggle is set, as a click would do.
            Play.Get<UnityEngine.UI.Toggle>(options, "_showEdgeToggle").isOn = true;   // the toggle clicked, then its handler
            options.OnClickShowHideEdges(true);
            // Edges are checked on a new start of the step editor, so the option must have been
            // kept from one start to the next.
            Assert.True(Play.OpenStepEditor(nextStart: true), Play.Problems());
            // At least one enabled mesh tagged Edge must be active in the scene.
            Assert.Contains(Object.FindObjectsOfType<MeshRenderer>(), r => r.CompareTag("Edge") && r.enabled && r.gameObject.activeInHierarchy);
        }

        [Fact]
        public void AScreenshotBecomesTheSequencesThumbnail() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Header.OnClickOnOpenScreenShoot();
            var panel = Play.Ed<UIPrintScreenPanel>("_UIPrintScreenPanelEditor");
            Assert.True(panel.gameObject.activeSelf);
            // Opening the screenshot panel closes the properties panel.
            Assert.False(Play.Properties.IsOpen);
            panel.OnClickScreenShoot();
            // The thumbnail is set on the server only after the screenshot is uploaded. Its
            // storage id must not be empty.
            Assert.True(Play.UntilSettled(() => Play.ServerSequence()["thumbnail"] != null), Play.Problems());
            Assert.NotEmpty((string)Play.ServerSequence()["thumbnail"]["storageId"]);
            panel.OnClickClosePanel();
            Assert.False(panel.gameObject.activeSelf);

            // Once the screenshot panel is closed, the options button opens its popup again.
            Header.OnClickOnOptionsButton();
            Assert.True(Object.FindObjectsOfType<OptionsPopupView>().Any(o => o.gameObject.activeInHierarchy));
        }
    }
}
