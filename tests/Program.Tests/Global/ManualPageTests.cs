// Job 10 of my3DplayerGlobal: a manual made from the players page; sequences added, reordered, removed; duplicated, deleted, opened in the preview.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Program.Tests.Global {
    public class ManualPageTests {
        static ManuelSequencesPageViewGlobal ManualPage => Play.Page<ManuelSequencesPageViewGlobal>("_manuelSequencesPageView");
        static List<ManuelSequenceAddViewGlobal> Addable => Play.Get<List<ManuelSequenceAddViewGlobal>>(ManualPage, "_sequencesAdd");
        static string[] Titles => Play.Get<List<SequenceViewGlobal>>(ManualPage, "_sequences").Select(q => Play.Get<TMPro.TextMeshProUGUI>(q, "_titleSequenceText").text).ToArray();
        static SequenceViewGlobal Sequence(int i) => Play.Get<List<SequenceViewGlobal>>(ManualPage, "_sequences")[i];

        [Fact]
        public void ManualGetsSequencesInOrderIsDuplicatedDeletedAndPreviewed() {
            using var s = new Servers();
            string cube = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/sample")).RootElement[0].GetProperty("id").ToString();
            Play.Api(s, HttpMethod.Post, "players/" + cube + "/sequences", "{\"name\":\"Second\",\"description\":\"\"}");
            Assert.True(Play.LogIn(), Dbg.Dump());
            var players = Play.Page<PlayersPageViewGlobal>("_playersPageView");
            Play.ClickFilter(players, PlayersPageViewGlobal.FilterPlayer.Manuel);
            players.OnClickNewPlayerButton();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences)), Dbg.Dump());
            string manual = GlobalModelManager.Instance.CurrentManuel.id.ToString();

            Addable.Single(a => Play.Get<TMPro.TMP_Text>(a, "_name").text.EndsWith("Discover the cube")).OnClickOnAdd();
            Assert.True(Play.Until(() => Titles.Length == 1), Dbg.Dump());
            Addable.Single(a => Play.Get<TMPro.TMP_Text>(a, "_name").text.EndsWith("Second")).OnClickOnAdd();
            Assert.True(Play.Until(() => Titles.Length == 2), Dbg.Dump());
            Assert.Equal(new[] { "Discover the cube", "Second" }, Titles);
            Sequence(0).OnClickOnDownArrow();
            Assert.True(Play.Until(() => Titles.SequenceEqual(new[] { "Second", "Discover the cube" })), Dbg.Dump());
            Sequence(0).OnClickOnDelete();
            Assert.True(Play.Until(() => Titles.SequenceEqual(new[] { "Discover the cube" })), Dbg.Dump());
            Assert.Single(JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "manuels/" + manual)).RootElement.GetProperty("sequencesContainer").EnumerateArray());

            ManualPage.OnClickOnCopyManual();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences) && GlobalModelManager.Instance.CurrentManuel.id.ToString() != manual), Dbg.Dump());
            ManualPage.OnClickOnDeleteManual();
            Object.FindObjectOfType<MessagePopupView>().OnClickValidatePopup();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.Players)), Dbg.Dump());
            Assert.Single(JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/")).RootElement.GetProperty("manuels").EnumerateArray());

            Play.Get<List<PlayerViewGlobal>>(Play.Page<PlayersPageViewGlobal>("_playersPageView"), "_manuels").Single().OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.On(ViewGlobal.GlobalPageView.ManuelSequences)), Dbg.Dump());
            ManualPage.OnClickOnPreviewManual();
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerPreview"), Dbg.Dump());
        }
    }
}
