// The model viewer (my3DplayerModelViewer) on an existing player (settings on the selection and the
// scene, validate, cancel) and on a new one (validated into a player with its sequence, the step editor and its start popup).
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Editor {
    public class ModelViewerTests {
        static SettingsMenuViewEditor Settings => Play.Ed<SettingsMenuViewEditor>("_settingsMenuModelViewerViewEditor");
        static FooterModelViewerViewEditor Footer => Play.Ed<FooterModelViewerViewEditor>("_footerModelViewerViewEditor");
        /// <summary>
        /// The default state of the player is read from the server as text, so the checks below
        /// look for its XML fragments.
        /// </summary>
        static string ServerDefaultState(string player) => Play.ServerText("players/" + player + "/defaultstate");

        /// <summary>
        /// A new player is made from the seed cube file.
        /// </summary>
        static bool NewPlayer(string name) => Play.NewPlayer(name, Path.Combine(EngineHost.RepoRoot, "stubs/Backend/seed/files/cube.glb"));

        [Fact]
        public void AColourAndAnAssemblyMoveAreValidatedIntoThePlayersDefaultState() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Play.ClickNode(Play.Cube);
            // Selecting a node shows the selection settings and the colour panel.
            Assert.True(Play.Get<GameObject>(Settings, "SelectionContainer").activeSelf);
            var colour = Play.Get<UIColorPanel>(Settings, "ColorPanel");
            Assert.True(colour.gameObject.activeSelf);
            colour.OnClickColorPresetButton(Color.blue);
            // The preset colour is applied to the cube's material at once, before validation.
            Assert.Equal(Color.blue, Play.Cube.GetComponent<Renderer>().material.color);

            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Transform);
            EngineHost.RunFrames(2);
            // A Y arrow step of 2 moves the assembly's root node up by 2 units.
            Play.Get<UITransformPanel>(Settings, "TransformPanel").OnPositionYArrow(2);
            // Calling ShowGlobalPanel again on the open panel closes it, which is when the move is
            // applied to the assembly.
            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Transform);   // closes it
            Assert.Equal(2f, GameObject.Find("SceneObjects/0").transform.localPosition.y, 3);

            string player = GlobalModelManager.Instance.ProjectId;
            Footer.OnValidateClick();
            // Validation saves the state and then asks for the global page's scene.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerGlobal"), Play.Problems());
            string state = ServerDefaultState(player);
            Assert.Contains("<AC><r>0</r><g>0</g><b>1</b><a>1</a></AC>", state);       // the cube's new colour
            Assert.Contains("<Position><x>0</x><y>2</y><z>0</z></Position>", state);  // the assembly moved up
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void CancelInTheTransformPanelPutsTheAssemblyBack() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Transform);
            EngineHost.RunFrames(2);
            var panel = Play.Get<UITransformPanel>(Settings, "TransformPanel");
            Transform assembly = GameObject.Find("SceneObjects/0").transform;
            panel.OnPositionYArrow(2);
            panel.OnCancelClick();
            EngineHost.RunFrames(2);
            // Cancel puts the Y field back to 0. The assembly returns only when the panel is
            // closed below.
            Assert.Equal("0", Play.Get<TMPro.TMP_InputField>(panel, "_yPosition").text);
            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Transform);   // closed: its fields applied
            Assert.Equal(0f, assembly.localPosition.y, 3);
        }

        static MaterialIconViewEditor Tile(UIColorPanel panel, string name) =>
            panel.GetComponentsInChildren<MaterialIconViewEditor>().First(t => Play.Get<MaterialElement>(t, "_matElement")?._name == name);

        [Fact]
        public void AMaterialPresetFromItsFolderAndItsTilingAreValidatedIntoTheDefaultState() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Play.ClickNode(Play.Cube);
            var colour = Play.Get<UIColorPanel>(Settings, "ColorPanel");
            // The first click opens the folder. The next frame shows its materials, and the second
            // click picks the one named folder\material.
            Tile(colour, "Metal").OnClick();                       // the folder of MaterialsToJson, then its material
            EngineHost.RunFrames(1);
            Tile(colour, "Metal\\Steel").OnClick();
            // The preset's colour is copied to the cube's material.
            Assert.Equal(new Color(0.6f, 0.6f, 0.62f, 1f), Play.Cube.GetComponent<Renderer>().material.color);
            var tiling = Play.Get<TMPro.TMP_InputField>(colour, "InputTilingScale");
            Assert.Equal("1", tiling.text);
            // An arrow step of 10 takes the tiling from "1" to "2".
            colour.OnClickChangeValueOfTiling(10);
            Assert.Equal("2", tiling.text);

            string player = GlobalModelManager.Instance.ProjectId;
            Footer.OnValidateClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerGlobal"), Play.Problems());
            string state = ServerDefaultState(player);
            // The material's full name and its tiling are saved next to each other in the default
            // state.
            Assert.Contains("<MatFullName>Metal\\Steel</MatFullName><TS>2</TS>", state);
            Assert.Contains("<AC><r>0.6</r><g>0.6</g><b>0.62</b><a>1</a></AC>", state);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void ANewPlayerIsCreatedWithASequenceAndOpensTheStepEditorAndItsStartPopup() {
            using var s = new Servers();
            // The new player exists only in the model viewer until it is validated.
            Assert.True(NewPlayer("Crate"), Play.Problems());
            var header = Play.Ed<HeaderViewEditor>("_headerViewEditor");
            Assert.Equal("Crate", Play.Get<TMPro.TMP_InputField>(header, "_title").text);
            // A title set before the player exists is used when the player is created on
            // validation.
            header.OnEndEditTitle("Blue crate");                  // renamed in the header before it exists
            Footer.OnValidateClick();
            // Validation on a new player opens the step editor, not the global page. The test
            // waits until that editor has loaded.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerStepsEditor" && Play.EditorLoaded, 3000), Play.Problems());
            EngineHost.RunFrames(3);
            var player = Play.Server("players/")["players"].First(p => (string)p["name"] == "Blue crate");
            // The new player has exactly one sequence, and the editor shows one step.
            Assert.Single(player["sequences"]);
            Assert.Equal(1, ModelEditor.Instance.GetPOICount());
            Assert.Equal("INTERNALM3PSYSAZA_StartEditorMessage", Play.ShownPopupMessageId());
            // Ticking "do not show again" in the start popup stores 0 under the popup's
            // PlayerPrefs key.
            Object.FindObjectsOfType<MessagePopupView>().First(p => p.gameObject.activeInHierarchy).OnClickOnToggle(true);   // "do not show again"
            Assert.Equal(0, PlayerPrefs.GetInt("DisplayPopupStartEditor"));
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void CancellingANewPlayerDeletesItsModelAndReturnsToTheGlobalPage() {
            using var s = new Servers();
            Assert.True(NewPlayer("Crate"), Play.Problems());
            // The id of the model uploaded for the new player is read before cancelling, so the
            // check below can ask the server for it.
            string document = My3DplayerManager.Instance.GetNewPlayerModelId();
            Footer.OnCancelClick();
            // The test also waits until no web request is pending, so the deletion has finished
            // before it is checked.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerGlobal" && EngineHost.PendingWebRequests == 0));
            using var http = new System.Net.Http.HttpClient();
            // The deleted model's data now answers 404 Not Found.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, http.GetAsync(s.Url + "datakit/documents/" + document + "/datas").GetAwaiter().GetResult().StatusCode);
            Assert.DoesNotContain(Play.Server("players/")["players"], p => (string)p["name"] == "Crate");
        }
    
        [Fact]
        public void TheLightAndTheBackgroundOfANewPlayerAreSetFromTheirPanels() {
            using var s = new Servers();
            Assert.True(NewPlayer("Crate"), Play.Problems());
            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Light);
            var light = Play.Get<UILightPanel>(Settings, "LightPanel");
            light.OnValueChangedIntensityLightValue(0.4f);   // the slider moved,
            light.ApplyLightParameters();                    // then released
            // Intensity 0.4 is applied once the slider is released, both to the manager and to at
            // least one light in the scene.
            Assert.Equal(0.4f, My3DplayerManager.Instance.LightIntensity, 3);
            Assert.Contains(Object.FindObjectsOfType<Light>(), l => System.Math.Abs(l.intensity - 0.4f) < 1e-3);

            Settings.ShowGlobalPanel(SettingsMenuViewEditor.GlobalSettingsPanel.Environment);
            var environment = Play.Get<UIEnvironmentPanel>(Settings, "EnvironmentPanel");
            environment.SetMainColor(Color.green);
            // The background is left as a single colour, not a gradient. The green is saved as the
            // gradient's first colour.
            environment.SetColorBackground(false);
            Footer.OnValidateClick();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerStepsEditor" && Play.EditorLoaded, 3000), Play.Problems());
            string state = ServerDefaultState(GlobalModelManager.Instance.ProjectId);
            Assert.Contains("<Intensity>0.4</Intensity>", state);
            // The light's colour in the saved state must not be black.
            Assert.DoesNotContain("<Color><r>0</r><g>0</g><b>0</b>", state);   // the default light colour, not black
            Assert.Contains("<GradientColor1><r>0</r><g>1</g><b>0</b><a>1</a></GradientColor1>", state);
        }
    }
}
