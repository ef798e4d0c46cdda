// Model loading details: the definition (sd/md/hd) chosen from the settings and its fallback, the metadata and edges of the
// assembly, the material it gives a part, the lights and background of a scene.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Shared {
    public class LoadingTests {
        static GameObject Cube => GameObject.Find("SceneObjects/0/Cube");

        static System.Collections.Generic.List<MeshRenderer> Edges() =>
            Cube.GetComponentsInChildren<MeshRenderer>(true).Where(r => r.gameObject.CompareTag("Edge")).ToList();

        // steel-cube was converted in sd (24 vertices) and hd (54), no md. The first start's setting, medium, falls back to the
        // hd file; low definition chosen in the viewer's options loads the sd file at the next start.
        [Fact]
        public void TheDefinitionChosenInTheOptionsIsLoadedAndAMissingOneFallsBackToTheNext() {
            using var s = new Servers();
            Assert.True(Play.Viewer(id: "steel-cube"), Play.Problems());
            Assert.Equal(My3DplayerManager.Definition.Medium, My3DplayerManager.Instance.ModelDefinitionSettings);
            Assert.Equal(54, Cube.GetComponent<MeshFilter>().sharedMesh.vertexCount);

            var options = Play.Options();
            Play.Get<GenericListView>(options, "_definitionsList").GetComponentsInChildren<GenericListElementView>()
                .Single(e => Play.Get<LanguageText>(e, "_languageText").LanguageID == "INTERNALM3PSYSAZA_LowDefinition").GetComponent<Button>().onClick.Invoke();
            options.OnClickOnValidate();
            Assert.True(Play.Viewer(id: "steel-cube", nextStart: true), Play.Problems());
            Assert.Equal(24, Cube.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }

        // The assembly's metadata read with the model: the tree's label filter shows the cube's part number; the assembly,
        // which has no such metadata, gets a dash.
        [Fact]
        public void TheMetadataReadWithTheModelFillTheTreeLabels() {
            using var s = new Servers();
            Assert.True(Play.Viewer(), Play.Problems());
            var options = Play.Options();
            Play.Type(options, "_filterOptionInputField", "#name# [%Part number%]");
            options.OnEndEditFilters("#name# [%Part number%]");
            options.OnClickApplyButton();
            EngineHost.RunFrames(2);
            var labels = Object.FindObjectsOfType<TreeViewNode>().Select(n => n.textComponent.text).OrderBy(t => t);
            Assert.Equal(new[] { "Cube [CUBE-001]", "sample-cube [ - ]" }, labels);
        }

        // The cube's edges in the assembly (12 lines) are drawn when "show edges" is checked in the options, hidden when unchecked.
        [Fact]
        public void EdgesOfTheAssemblyAreShownAndHiddenFromTheOptions() {
            using var s = new Servers();
            Assert.True(Play.Viewer(), Play.Problems());
            Assert.Empty(Edges());
            Play.Options().OnClickShowHideEdges(true);
            Assert.True(Play.Until(() => Edges().Count == 1 && Edges()[0].enabled, 60));
            Assert.Equal(24, Edges()[0].GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.True(My3DplayerManager.Instance.ShowEdge);

            Play.Options().OnClickShowHideEdges(false);
            Assert.False(Edges().Single().enabled);
            Assert.False(My3DplayerManager.Instance.ShowEdge);
        }

        // steel-cube's assembly gives its part a colour (200;40;40) and the SolidWorks material "Steel", which becomes the
        // default state's material of the part (Metal\Steel: metallic 0.9, smoothness 0.7, in the glb 0.8 and 0.6). It has
        // no edges: checking "show edges" warns and the setting stays off.
        [Fact]
        public void TheAssemblysColourAndMaterialAreAppliedAndItsMissingEdgesAreReported() {
            using var s = new Servers();
            Assert.True(Play.Viewer(id: "steel-cube"), Play.Problems());
            Material material = Cube.GetComponent<Renderer>().sharedMaterial;
            Assert.Equal(new Color32(200, 40, 40, 255), (Color32)material.color);
            Assert.Equal(0.9f, material.GetFloat("_Metallic"), 3);
            Assert.Equal(0.7f, material.GetFloat("_Glossiness"), 3);
            var steel = ModelExternalViewer.Instance.Scene.m_defaultStateModel.m_scene3DModel.m_animations.OfType<ModelScene3DMaterialAnimation>().Single();
            Assert.Equal("Metal\\Steel", steel.m_material.m_matFullName);

            Play.Options().OnClickShowHideEdges(true);
            Assert.Equal("INTERNALM3PSYSAZA_NoEdgesWarningTitle", Play.PopupTitleId());
            Assert.False(My3DplayerManager.Instance.ShowEdge);
            Assert.Empty(Edges());
        }

        // steel-cube's assembly with an empty metadata list (<MetaDatas />) on its top component before its parts, or with an empty
        // metadata (<MetaData />) or an empty value (<Value />) in a list before the part's colour, as published: what follows is
        // still read and the part gets its colour.
        [Theory]
        [InlineData("<ID>0</ID>", "<ID>0</ID>\n    <MetaDatas />")]
        [InlineData("<Color>1</Color>", "<MetaDatas><MetaData /></MetaDatas>\n        <Color>1</Color>")]
        [InlineData("<Color>1</Color>", "<MetaDatas><MetaData><Title>Part number</Title><Value /></MetaData></MetaDatas>\n        <Color>1</Color>")]
        public void AnEmptyElementInTheAssemblyLeavesWhatFollowsItRead(string text, string replacement) {
            using var s = new Servers();
            string seed = Path.Combine(Application.dataPath, "../../stubs/Backend/seed/files");
            string xml = File.ReadAllText(Path.Combine(seed, "steel-cube-assembly.xml")).Replace(text, replacement);
            using var form = new MultipartFormDataContent {
                { new ByteArrayContent(File.ReadAllBytes(Path.Combine(seed, "cube.glb"))), "file", "cube.glb" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes(xml)), "file", "Assembly.xml" }
            };
            using var http = new HttpClient();
            string id = JsonNode.Parse(http.PostAsync(s.Url + "datakit/documents", form).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult())["id"].GetValue<string>();
            Assert.True(Play.Viewer(id: id), Play.Problems());
            Assert.Equal(new Color32(200, 40, 40, 255), (Color32)Cube.GetComponent<Renderer>().sharedMaterial.color);
        }

        // The sample player's scene saved (as the model viewer saves it) with a fixed light and a blue-to-white background: the
        // preview lights the model with that light and paints the background with that gradient.
        [Fact]
        public void ThePreviewSetsUpTheLightAndBackgroundOfThePlayersScene() {
            using var s = new Servers();
            string player = Play.SampleId(s);
            string state = Play.Api(s, HttpMethod.Get, "players/" + player + "/defaultstate")
                .Replace("</Positions>", "</Positions><Background><GradientColor1><r>0</r><g>0.5</g><b>1</b><a>1</a></GradientColor1>"
                    + "<GradientColor2><r>1</r><g>1</g><b>1</b><a>1</a></GradientColor2></Background>")
                .Replace("</Glb>", "</Glb><Light><Id>Light1</Id><DefaultVisibility>true</DefaultVisibility><Rotation><x>50</x><y>30</y><z>0</z></Rotation>"
                    + "<Type>Directional</Type><Fixe>true</Fixe><Color><r>1</r><g>0.8</g><b>0.6</b><a>1</a></Color><Intensity>0.55</Intensity></Light>");
            Play.Api(s, HttpMethod.Post, "players/" + player + "/defaultstate", System.Text.Json.JsonSerializer.Serialize(state));

            Assert.True(Play.PreviewFromGlobal(true), Play.Problems());
            Light light = GameObject.Find(ModelScene3DLight.LIGHTS_NAME + "/Light1").GetComponent<Light>();
            Assert.True(light.enabled);
            Assert.Equal(0.55f, light.intensity, 3);
            Assert.Equal(new Color(1f, 0.8f, 0.6f), light.color);
            Assert.Equal(0f, Vector3.Distance(new Vector3(50, 30, 0), light.transform.eulerAngles), 3);
            var gradient = (Texture2D)GameObject.Find("FlatBackground/ImageBackground").GetComponent<Image>().material.mainTexture;
            Assert.Equal(new Color32(0, 128, 255, 255), (Color32)gradient.GetPixel(0, gradient.height - 1));   // top
            Assert.Equal(new Color32(255, 255, 255, 255), (Color32)gradient.GetPixel(0, 0));
        }
    }
}
