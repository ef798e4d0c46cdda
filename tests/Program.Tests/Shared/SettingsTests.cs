// Settings (My3DplayerManager): changed in the options popup, kept in PlayerPrefs across starts, and reset to their defaults.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Shared {
    public class SettingsTests {
        /// <summary>
        /// Clicks the entry whose LanguageText id matches by invoking its Button's onClick
        /// directly. Single throws if no entry or several entries carry that id.
        /// </summary>
        static void Click(GenericListView list, string id) =>
            list.GetComponentsInChildren<GenericListElementView>().Single(e => Play.Get<LanguageText>(e, "_languageText").LanguageID == id).GetComponent<Button>().onClick.Invoke();

        static OptionsPopupView OpenOptions() {
            AbstractView.AbstractInstance.ShowOptionsPopup();   // what the header's options button calls
            // Two frames let the popup appear before FindObjectOfType looks for it; it returns
            // null if no popup exists yet.
            EngineHost.RunFrames(2);
            return Object.FindObjectOfType<OptionsPopupView>();
        }

        [Fact]
        public void UnitsDecimalsDefinitionAndAntiAliasingChosenInTheOptionsAreKeptAtTheNextStart() {
            using var s = new Servers();
            // The Boot scene, then the players list, stands for a normal start before the options
            // are opened.
            Play.Scene(Host.Scenes.Boot);
            Play.PlayersList();
            var options = OpenOptions();
            Click(Play.Get<GenericListView>(options, "_lengthGenericListView"), "INTERNALM3PSYSAZA_cm");
            // The expected count is read before the plus button is pressed: with a current value
            // of 2, the test expects 3 now and again after the restart.
            int decimals = My3DplayerManager.Instance.RulerDecimalNumber + 1;
            options.OnClickPlusDecimalButton();
            Click(Play.Get<GenericListView>(options, "_definitionsList"), "INTERNALM3PSYSAZA_HighDefinition");
            options.OnClickAntiAliasingSetting(false);
            // After high definition is chosen and anti-aliasing is turned off, the active quality
            // level must be the one named "Good Webgl".
            Assert.Equal("Good Webgl", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(decimals.ToString(), Play.Get<TMP_InputField>(options, "_decimalsTMP").text);
            // Validating closes the popup; the two frames let it go before the null check.
            options.OnClickOnValidate();
            EngineHost.RunFrames(2);
            Assert.Null(Object.FindObjectOfType<OptionsPopupView>());

            // Restart boots the app again, so each value asserted below must have been stored in
            // PlayerPrefs and read back. Reopening the options must show the stored decimal count
            // in its field.
            Play.Restart(Host.Scenes.Boot);
            Play.PlayersList();
            Assert.Equal(MeasureUnit.cm, My3DplayerManager.Instance.UnitMeasure);
            Assert.Equal(decimals, My3DplayerManager.Instance.RulerDecimalNumber);
            Assert.Equal(My3DplayerManager.Definition.High, My3DplayerManager.Instance.ModelDefinitionSettings);
            Assert.False(My3DplayerManager.Instance.AntiAliasinSettings);
            Assert.Equal(decimals.ToString(), Play.Get<TMP_InputField>(OpenOptions(), "_decimalsTMP").text);
        }
        // The viewer's options: highlight colour, tree filter and a camera speed applied and stored, the other speeds kept; "reset all" brings the defaults back.
        [Fact]
        public void ViewerOptionsApplyColourFilterAndSpeedsAndResetAllRestoresTheDefaults() {
            using var s = new Servers();
            Assert.True(Play.Viewer(), Play.Problems());
            AbstractView.AbstractInstance.ShowOptionsPopup();
            EngineHost.RunFrames(2);
            var options = Object.FindObjectOfType<OptionsPopupView>();
            // The colour is set on the panel and then validated, which stores red as "#FF0000"
            // under HighlightColorExternalViewer.
            Play.Get<UIColorPanel>(options, "_uiColorPanel").ActualColor = Color.red;
            options.OnClickValidateHighlightColor();
            Play.Type(options, "_filterOptionInputField", "#name# (%Title%)");
            // Typing does not apply the filter by itself. OnEndEditFilters is called with the same
            // text the field's end-edit event would pass.
            options.OnEndEditFilters("#name# (%Title%)");
            // Only the rotation slider is moved. Apply then stores RotationSpeed as 2.5 and leaves
            // the zoom speed at its default.
            Play.Get<Slider>(Play.Get<CameraAndManipulationControlsView>(options, "_cameraAndManipulation"), "_rotationSpeedSlider").value = 2.5f;
            options.OnClickApplyButton();
            EngineHost.RunFrames(2);
            Assert.Equal("#FF0000", PlayerPrefs.GetString("HighlightColorExternalViewer"));
            Assert.Equal("#name# (%Title%)", PlayerPrefs.GetString("FilterTreeView"));
            Assert.Equal(2.5f, PlayerPrefs.GetFloat("RotationSpeed"));
            Assert.Equal(My3DplayerManager.ZOOMSPEEDDEFAULT, My3DplayerManager.Instance.ZoomSpeed);   // the speeds left as they were

            AbstractView.AbstractInstance.ShowOptionsPopup();
            EngineHost.RunFrames(2);
            // Reset all first asks for confirmation in a message popup. Validating it restores the
            // highlight colour, the tree filter and the stored rotation speed to their defaults.
            Object.FindObjectOfType<OptionsPopupView>().OnClickResetAllParameter();
            Play.Popup().OnClickValidatePopup();
            Assert.Equal(My3DplayerManager.HIGHLIGHTCOLORDEFAULT, My3DplayerManager.Instance.HightlightColor);
            Assert.Equal(My3DplayerManager.FILTERTREEVIEWDEFAULT, My3DplayerManager.Instance.FilterTreeView);
            Assert.Equal(My3DplayerManager.ROTATIONSPEEDDEFAULT, PlayerPrefs.GetFloat("RotationSpeed"));
        }

        // The field of view set with the camera panel's slider stays when the options are applied again.
        [Fact]
        public void FieldOfViewSetWithTheCameraSliderIsKeptWhenTheOptionsAreApplied() {
            using var s = new Servers();
            Assert.True(Play.Viewer(logIn: true), Play.Problems());
            Play.ShowManagementPanel();
            var cameras = Play.Get<UICamerasPanelExternalViewer>(Play.Ui<SettingsMenuExternalView>("_settingsMenu"), "_cameraPanel");
            // A new camera is created first so that the slider acts on it, and moving the slider
            // to 33 changes the main camera's field of view at once.
            cameras.OnClickNewCameraButton();
            var fov = Play.Get<Slider>(cameras, "_sliderFov");
            fov.value = 33;
            Assert.Equal(33, Camera.main.fieldOfView);
            // Showing the management panel again applies the options once more. The camera and the
            // slider must both still read 33, and the zoom speed must be unchanged.
            Play.ShowManagementPanel();
            Assert.Equal(33, Camera.main.fieldOfView);
            Assert.Equal(33, fov.value);
            Assert.Equal(My3DplayerManager.ZOOMSPEEDDEFAULT, My3DplayerManager.Instance.ZoomSpeed);   // the options applied as they were shown
        }
    }
}
