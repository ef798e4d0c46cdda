// Sequences: a sequence inverted (SequenceInverser, from the sequences page into the step editor) and an old scene file converted (OldAnimationSystemConverter).
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    /// <summary>
    /// Each test starts its own Servers with a using declaration, so the servers stay up until the
    /// test method ends and are disposed then.
    /// </summary>
    public class SequenceTests {
        [Fact]
        public void InvertingASequenceSavesAReversedCopyAndOpensItInTheStepEditor() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            string player = Play.SamplePlayerId;
            ControlerGlobal.Instance.OpenSequencesPageForPlayerId(player);
            // The test waits until the app is idle and the sequences page is current before it
            // reads the cards, and Single() throws if the sample player shows no sequence card or
            // more than one.
            Play.Until(() => Play.Idle && ViewGlobal.Instance.GetCurrentPage() == ViewGlobal.GlobalPageView.PlayerSequences);
            Object.FindObjectsOfType<SequenceViewGlobal>().Single().OnClickOnInverseSequence();
            // Inverting is asynchronous. The test waits until the editor has loaded and the
            // manager has cleared its inverse flag again, with a longer limit than the default.
            Assert.True(Play.Until(() => Play.EditorLoaded && !My3DplayerManager.Instance.InverseCurrentSequence, 3000), Play.Problems());

            // The sequences are read back through the API, not from the app, so the checks cover
            // what was saved: the original stays first and the inverted copy is second.
            var sequences = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + player)).RootElement.GetProperty("sequences").EnumerateArray().ToList();
            Assert.Equal(2, sequences.Count);
            var inverse = sequences[1];
            // The original's steps are Overview then Detail, so the copy must hold Detail then
            // Overview.
            Assert.Equal(new[] { "Detail", "Overview" }, inverse.GetProperty("steps").EnumerateArray().Select(st => st.GetProperty("name").GetString()));
            Assert.Equal(new[] { "Overview", "Detail" }, sequences[0].GetProperty("steps").EnumerateArray().Select(st => st.GetProperty("name").GetString()));
            // The editor must have opened the copy, not the original, so the copy's id is compared
            // with ModelEditor's current sequence id.
            Assert.Equal(inverse.GetProperty("id").ToString(), ModelEditor.Instance.SequenceId);
            Assert.Equal(2, ModelEditor.Instance.GetPOICount());
        }
        // A step saved by an older version (1.2: object paths start with the assembly's name) is converted when the editor
        // opens it, and the converted step is sent back.
        [Fact]
        public void AnOldStepIsConvertedToTheCurrentAnimationSystemWhenTheEditorOpensIt() {
            using var s = new Servers();
            // The id of the first sample player comes from the API's list, with no log-in through
            // the app.
            string player = JsonNode.Parse(Play.Api(s, HttpMethod.Get, "players/sample"))[0]["id"].ToString();
            var sequence = JsonNode.Parse(Play.Api(s, HttpMethod.Get, "players/" + player))["sequences"][0];
            // The first step's scene is replaced with hand-written XML marked 1.2, whose object
            // name starts with "sample-cube/". The PUT below stores it before the editor opens it.
            sequence["steps"][0]["Scene3D"] = "<Sources3D /><Objects3D><Object3D><Id>1</Id><Name>sample-cube/Cube</Name><Visible>false</Visible></Object3D></Objects3D>"
                + "<EditorObject><EditorAnimGroup /></EditorObject><TransformSetters /><Animations /><VersionNumber>1.2</VersionNumber><Unit>none</Unit>";
            Play.Api(s, HttpMethod.Put, "players/" + player + "/sequences/" + sequence["id"], sequence.ToJsonString());

            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // Once the editor is open, the step's model carries the converter's current version
            // number, and the name's prefix has become "0/".
            Assert.Equal(OldAnimationSystemConverter.m_currentVersionNumber, ModelEditor.Instance.Scene.m_poisModel[0].m_scene3DModel.m_versionNumber);
            Assert.Equal("0/Cube", ModelEditor.Instance.Scene.m_poisModel[0].m_scene3DModel.m_objects.Single().m_objectName);
            // The converted step is sent back asynchronously, so the API is polled until the
            // stored scene holds version 1.5. It is then read once more for the assertions.
            Play.Until(() => JsonNode.Parse(Play.Api(s, HttpMethod.Get, "players/" + player))["sequences"][0]["steps"][0]["Scene3D"].ToString().Contains("<VersionNumber>1.5</VersionNumber>"), 300);
            string saved = JsonNode.Parse(Play.Api(s, HttpMethod.Get, "players/" + player))["sequences"][0]["steps"][0]["Scene3D"].ToString();
            Assert.Contains("<VersionNumber>1.5</VersionNumber>", saved);
            Assert.Contains("<Name>0/Cube</Name>", saved);
        }
    }
}
