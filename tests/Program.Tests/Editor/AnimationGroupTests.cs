// A step's animation groups (add, navigate, rename, delete, type change with its warning, parts from the selection, play).
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests.Editor {
    public class AnimationGroupTests {
        /// <summary>
        /// The field is named by a string, so renaming _actualGroupIndex in
        /// AnimationPanelViewEditor breaks this helper only when a test runs, not at compile time.
        /// </summary>
        static int GroupIndex(AnimationPanelViewEditor p) => Play.Get<int>(p, "_actualGroupIndex");

        [Fact]
        public void GroupsAreAddedRenamedNavigatedDeletedAndSaved() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Translation);
            panel.OnChangeTitle("Lift");
            panel.AddGroup();
            panel.OnChangeTitle("Turn");
            panel.AddGroup();
            // Each AddGroup moves to the new group: Lift is group 0, Turn is group 1, and the
            // third group, with no title, is at index 2.
            Assert.Equal(2, GroupIndex(panel));
            panel.OnClickFirstGroup();
            Assert.Equal("Lift", panel.CurrentGroup.m_title);
            panel.OnClickNextGroup();
            Assert.Equal("Turn", panel.CurrentGroup.m_title);
            panel.OnClickLastGroup();
            // Deleting the last group (index 2) leaves index 1, and Validate then saves the two
            // remaining groups.
            panel.DeleteActualGroup();
            Assert.Equal(1, GroupIndex(panel));
            Play.Validate();
            string xml = Play.ServerScene3D();
            // The regex takes the text between each pair of m_title tags, and Assert.Equal
            // compares the sequences in order, so an extra group, a missing one or a swapped order
            // all fail.
            Assert.Equal(new[] { "Lift", "Turn" }, Regex.Matches(xml, "<m_title>([^<]*)</m_title>").Select(m => m.Groups[1].Value));
            // The animated part is saved by its path name, 0/Cube, not by a reference.
            Assert.Contains("<m_ElementGOName>0/Cube</m_ElementGOName>", xml);
        }

        [Fact]
        public void PartsComeFromTheSelectionAndAreRemoved() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Translation);
            // Single throws unless AnimateCube left exactly one part in the group, the cube.
            Assert.Equal("0/Cube", panel.CurrentGroup.m_editorsElements.Single().ElementGOName);
            Assert.Single(Play.Get<System.Collections.Generic.List<GameObject>>(panel, "_elementsContentList"));
            Play.ClickOn(Play.Cube);
            // The cube is selected again first because this call removes the selected part from
            // the group.
            panel.OnClicDeleteSelectedObject();
            Assert.Empty(panel.CurrentGroup.m_editorsElements);
            Play.ClickOn(Play.Cube);
            panel.OnClickOnAddSelectedObjectToAnimationSelectedObject();
            // The part is added back from the selection and then removed by delete-all, so both
            // ways of removing are covered.
            panel.OnClickDeleteAllSelectedObject();
            Assert.Empty(panel.CurrentGroup.m_editorsElements);
        }

        [Fact]
        public void ChangingTheTypeOfAGroupWithValuesWarnsFirst() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Alpha);
            // The group gets a value here, and the warning is expected only for a group that has
            // values.
            Play.Get<AlphaAnimationTabViewEditor>(panel, "AlphaTabViewEditor").SetMainValue("30");
            panel.OnClickMode((int)AnimationType.BlinkColor);
            // AnswerPopup must return true, so the warning has to appear, and answering false must
            // leave the type at Alpha.
            Assert.True(Play.AnswerPopup(false));             // cancel: the type stays
            Assert.Equal(AnimationType.Alpha, panel.CurrentMode);

            panel.OnClickMode((int)AnimationType.BlinkColor);
            // Ticking the toggle before accepting is what stores DoNotShowAnimationWarning as 1.
            Object.FindObjectsOfType<MessagePopupView>().First(p => p.gameObject.activeInHierarchy).OnClickOnToggle(true);   // "do not show again"
            Assert.True(Play.AnswerPopup(true));
            Assert.Equal(AnimationType.BlinkColor, panel.CurrentMode);
            Assert.Equal(1, PlayerPrefs.GetInt("DoNotShowAnimationWarning"));

            panel.OnClickMode((int)AnimationType.Alpha);
            // With that preference set, the change back to Alpha takes effect at once, with no
            // popup to answer.
            Assert.Equal(AnimationType.Alpha, panel.CurrentMode);   // no warning any more
        }

        [Fact]
        public void PlayingAGroupOrTheWholeStepMovesThePartAndEnds() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Translation);
            panel.OnSelectAxisUI(ModelScene3DEditorAxe.TranslationMode.XGLOBAL);
            Play.Get<TranslationAnimationTabViewEditor>(panel, "TranslationTabViewEditor").OnValidateTranslationDistance("2");
            // These frames let the cube settle at the end of a 2-unit move along global X, which
            // then serves as the reference.
            EngineHost.RunFrames(5);
            float end = Play.Cube.transform.position.x;
            panel.OnClickPlayGroupAnimation(true);
            EngineHost.RunFrames(20);
            float during = Play.Cube.transform.position.x;
            // Twenty frames into playback the cube must still be at least 0.01 short of its final
            // x, so the test shows that playback started from the beginning.
            Assert.True(during < end - 0.01f, "start " + during + " end " + end);
            Assert.True(Play.Until(() => Play.Get<AnimationPanelViewEditor.PlayState>(panel, "_currentPlayState") == AnimationPanelViewEditor.PlayState.None));
            // The third argument is a precision of 2 decimal places: after playback the cube must
            // be back at its final x.
            Assert.Equal(end, Play.Cube.transform.position.x, 2);

            panel.OnClickPlayAllStepAnimation(true);
            Assert.Equal(AnimationPanelViewEditor.PlayState.PlayAll, Play.Get<AnimationPanelViewEditor.PlayState>(panel, "_currentPlayState"));
            // A limit of 1000 is given to Until here, because playing the whole step may take
            // longer than playing one group.
            Assert.True(Play.Until(() => Play.Get<AnimationPanelViewEditor.PlayState>(panel, "_currentPlayState") == AnimationPanelViewEditor.PlayState.None, 1000));
            Assert.Equal(end, Play.Cube.transform.position.x, 2);
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
