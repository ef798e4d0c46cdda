// The step editor (my3DplayerStepsEditor): its boot on the sample player's sequence, the steps
// (navigate, create, delete, leave a modified step, validate) and a step's title, description, media and camera.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Editor {
    /// <summary>
    /// Most tests open the sample player's sequence, whose steps are "Overview" then "Detail", and
    /// compare the footer, the model and the server's copy of the sequence.
    /// </summary>
    public class StepEditorTests {
        static StepFooterViewEditor Footer => Play.Ed<StepFooterViewEditor>("_StepFooterViewEditor");
        static PropertyManagerViewEditor Properties => Play.Ed<PropertyManagerViewEditor>("_PropertyManagerViewEditor");
        static DescriptionPanelViewEditor Description => Play.Get<DescriptionPanelViewEditor>(Properties, "_DescriptionPanel");
        /// <summary>
        /// The footer's own list of step elements, so indexes follow the order shown in the footer.
        /// </summary>
        static List<StepFooterViewElement> Steps => Play.Get<List<StepFooterViewElement>>(Footer, "_steps");
        /// <summary>
        /// The step names in the order the server stores them, fetched again on each call.
        /// </summary>
        static List<string> ServerSteps() => Play.ServerSequence()["steps"].Select(s => (string)s["name"]).ToList();
        /// <summary>
        /// The name of the step the model's scene shows now.
        /// </summary>
        static string CurrentStep => ModelEditor.Instance.Scene.CurrentPOI._name;

        [Fact]
        public void TheEditorOpensTheSequenceOnItsFirstStep() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Assert.Equal(new[] { "Overview", "Detail" }, Steps.Select(e => e.name));
            Assert.Equal("Overview", CurrentStep);
            Assert.Equal("Overview", Play.Get<TMPro.TMP_InputField>(Description, "TitleStepInputField").text);
            Assert.NotNull(GameObject.Find("SceneObjects/0"));
            Assert.Equal(MeasureUnit.mm, ControlerEditor.Instance.GetCurrentUnitMeasure());   // from the player's default state
            Assert.Equal(PropertyManagerViewEditor.Panel.Description, Properties.CurrentPanelOpen);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void StepsAreAddedRenamedValidatedAndDeletedOnTheServer() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Steps[1].OnAddStepElement();                       // "+" after the second step
            Assert.True(Play.UntilSettled(() => Steps.Count == 3), Play.Problems());
            Assert.Equal(3, ServerSteps().Count);
            // The new step is third, at zero-based index 2, and becomes the current step.
            Assert.Equal(2, ModelEditor.Instance.GetCurrentPOIindex());

            Description.OnValueChangeTitle("Back side");
            // The title change shows the validate button, and validating sends the renamed step to
            // the server.
            Assert.True(Play.Ed<ValidateButtonEditor>("_ValidateButtonEditor").gameObject.activeSelf);
            Play.Ed<ValidateButtonEditor>("_ValidateButtonEditor").OnClickValidateStep();
            Assert.True(Play.UntilSettled());
            Assert.Equal(new[] { "Overview", "Detail", "Back side" }, ServerSteps());
            Assert.Equal("Back side", Steps[2].name);

            Steps[0].OnDeleteStepElement();
            // Deleting asks for confirmation, and answering yes removes "Overview" on the server.
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.UntilSettled(() => Steps.Count == 2));
            Assert.Equal(new[] { "Detail", "Back side" }, ServerSteps());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void LeavingAModifiedStepAsksWhetherToDiscardOrSave() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Description.OnValueChangeTitle("Renamed");
            // Moving to another step with a modified title asks what to do with the change.
            Steps[1].OnClickStepElement();
            Assert.True(Play.AnswerPopup(false));              // cancel the modifications
            Assert.True(Play.UntilSettled(() => CurrentStep == "Detail"));
            // The discarded title leaves the first step's model name as it was, and nothing is
            // sent to the server.
            Assert.Equal("Overview", ModelEditor.Instance.Scene.m_poisModel[0]._name);
            Assert.Equal(new[] { "Overview", "Detail" }, ServerSteps());

            // This rename is made on "Detail", the step now shown, so saving it renames the second
            // step.
            Description.OnValueChangeTitle("Closer");
            Steps[0].OnClickStepElement();
            Assert.True(Play.AnswerPopup(true));               // save them
            Assert.True(Play.UntilSettled(() => CurrentStep == "Overview"));
            Assert.Equal(new[] { "Overview", "Closer" }, ServerSteps());

            Steps[1].OnClickStepElement();                     // nothing modified: no question
            Assert.Null(Play.ShownPopupMessageId());
            Assert.True(Play.UntilSettled(() => CurrentStep == "Closer"));
        }
    
        [Fact]
        public void AMediaIsUploadedFromTheFileDialogAndRemoved() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Media);
            var media = Play.Get<MediaPanelViewEditor>(Properties, "_MediaPanel");
            string png = System.IO.Path.Combine(EngineHost.RepoRoot, "stubs/Backend/seed/files/thumbnail.png");
            // The file dialog's answer is set before the click, so the upload takes this file.
            EngineHost.SetFileDialogAnswer(png);
            media.OnClickAddNewMedia();
            Assert.True(Play.UntilSettled(() => ServerMedias().Count == 1), Play.Problems());
            Assert.Equal("thumbnail.png", ServerMedias()[0]);
            var rows = Play.Get<List<MediaViewElement>>(media, "_mediaElements");
            Assert.Single(rows);
            // The folder of the chosen file is kept in the FileBrowserPath preference.
            Assert.Equal(System.IO.Path.GetDirectoryName(png), PlayerPrefs.GetString("FileBrowserPath"));

            rows[0].OnClickOnDeleteMedia();
            // Removing a row changes only the editor; the server loses the media once the step is
            // validated.
            Play.Ed<ValidateButtonEditor>("_ValidateButtonEditor").OnClickValidateStep();
            Assert.True(Play.UntilSettled(() => ServerMedias().Count == 0), Play.Problems());
            Assert.Empty(Play.Get<List<MediaViewElement>>(media, "_mediaElements"));
        }

        static List<string> ServerMedias() => Play.ServerSequence()["steps"][0]["attachments"].Select(a => (string)a["name"]).ToList();

        [Fact]
        public void TheDescriptionAndTheCameraOfAStepAreSaved() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            string before = (string)Play.ServerSequence()["steps"][0]["Camera"];
            // before is read first, so the checks below show the camera position comes from this
            // button.
            Properties.OnClickPoisitionCameraButton();
            Description.OnValueChangeDescription("Seen from the left");
            // Both changes mark the properties as modified until the validation clears it.
            Assert.True(Properties.HasAPanelModifiedByUser());
            Play.Ed<ValidateButtonEditor>("_ValidateButtonEditor").OnClickValidateStep();
            Assert.True(Play.UntilSettled());
            var step = Play.ServerSequence()["steps"][0];
            Assert.Equal("Seen from the left", (string)step["complementaryInformation"]);
            Assert.DoesNotContain("<Position>", before);
            Assert.Contains("<Position><id>0</id>", (string)step["Camera"]);   // the view the user set, kept for the step
            Assert.False(Properties.HasAPanelModifiedByUser());
        }
    
        [Fact]
        public void DeletingTheLastStepLeavesANewEmptyOne() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // Deleting "Detail" then "Overview" leaves the editor with a single new step whose
            // name is not "Overview", and that step is the current one.
            Steps[1].OnDeleteStepElement();
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.UntilSettled(() => Steps.Count == 1));
            Steps[0].OnDeleteStepElement();
            Assert.True(Play.AnswerPopup(true));
            Assert.True(Play.UntilSettled(() => ServerSteps().Count == 1 && ServerSteps()[0] != "Overview"), Play.Problems());
            Assert.Equal(1, ModelEditor.Instance.GetPOICount());
            Assert.Equal(ServerSteps()[0], CurrentStep);
        }

        [Fact]
        public void AValidationRefusedForAnExpiredSessionShowsAnErrorAndStoresNothing() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // The session's token is kept for restoring, read from the same private static field
            // that the server reads send.
            string token = (string)typeof(BackendCommunicator).GetField("_token", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            ResourcesManager.backendCommunicator.SetToken("expired");
            Description.OnValueChangeTitle("Never saved");
            Play.Ed<ValidateButtonEditor>("_ValidateButtonEditor").OnClickValidateStep();
            Assert.True(Play.Until(() => Play.ShownPopupMessageId() == "INTERNALM3PSYSAZA_ErrorMessage"), Play.Problems());
            // The stored value begins with "Bearer ", which is stripped before SetToken. The token
            // is restored before ServerSteps, whose request sends this field as authorization.
            ResourcesManager.backendCommunicator.SetToken(token.Substring("Bearer ".Length));
            // The refused validation stored nothing: the server still has the two original step
            // names.
            Assert.Equal(new[] { "Overview", "Detail" }, ServerSteps());
        }
    }
}
