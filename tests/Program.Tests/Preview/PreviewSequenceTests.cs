// The preview player's sequences page and a sequence played step by step (my3DplayerPreview).
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.Preview {
    public class PreviewSequenceTests {
        static string Text(object view, string field) => Play.Field<Component>(view, field).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void SequencesPageShowsHeaderAndCardsAndLeadsToSharingAndExternalViewer() {
            using var s = new Servers();
            Play.Preview();
            var page = Play.OpenSamplePlayer(s);
            Assert.Equal("Sample cube", Text(page, "_titlePlayer"));
            Assert.Equal("A small cube to try the player", Text(page, "_descriptionPlayer"));
            var card = Play.Find<SequenceViewPreview>();
            Assert.Single(Object.FindObjectsOfType<SequenceViewPreview>());
            Assert.Equal("Discover the cube", Text(card, "_title"));

            page.OnClickOnSharingOptions();
            Play.Until(() => EngineHost.SceneRequests.Count > 1, 10);
            Assert.Equal("my3DplayerGlobal", EngineHost.SceneRequests[^1]);
            Assert.True(My3DplayerManager.Instance.OpenPublicationPage);

            Play.Preview();
            Play.OpenSamplePlayer(s).OnClickOpenExternalScene();
            Play.Until(() => EngineHost.SceneRequests.Count > 1, 10);
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests[^1]);
            Assert.Equal("sample-cube", My3DplayerManager.Instance.PublicationId);
        }

        [Fact]
        public void SequencePlaysStepByStepAndEndsWithItsPopup() {
            using var s = new Servers();
            Play.Preview();
            ModelScene scene = Play.PlaySampleSequence(s);
            var footer = Play.Find<Footer3DViewPreview>();
            Assert.NotNull(Play.Find<Header3DViewPreview>());
            Assert.Equal("Overview", Play.StepTitle());

            footer.OnClickNextButton();
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail"));
            Assert.Equal(1, scene.GetCurrentPOIindex());
            footer.OnClickOnPauseButton();
            Assert.True(ModelPreview.Instance.IsPausedScene());
            footer.OnClickOnPlayButton();
            Assert.False(ModelPreview.Instance.IsPausedScene());

            // Past the last step: the end-of-sequence popup, whose replay closes it on the same step
            footer.OnClickNextButton();
            Assert.True(Play.Until(() => ViewPreview.Instance.IsOpenPublicatePlayerPopup()));
            Assert.Equal(1, scene.GetCurrentPOIindex());
            var end = Play.Find<EndPlayerSequencePopupViewEditor>();
            end.OnClickReplaySequence();
            Assert.False(ViewPreview.Instance.IsOpenPublicatePlayerPopup());

            footer.OnClickPreviousButton();
            Assert.True(Play.Until(() => Play.StepTitle() == "Overview"));
            // A step of the footer's list
            Play.Find<Footer3DViewPreview>().GetComponentsInChildren<PoiElementViewPreview>(true).Last().OnClickPoi();
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail"));

            ViewPreview.Instance.ShowPublicatePlayerPopup();
            end.OnClickBackToSequenceList();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && Play.Loaded()));
            Assert.Equal(ModelScene.SceneType.SequencesSelection, ModelPreview.Instance.Scene.GetSceneType());
        }

        [Fact]
        public void SlideshowFromTheOptionsMovesOnAfterTheStepTimeAndLoops() {
            using var s = new Servers();
            Play.Preview();
            ModelScene scene = Play.PlaySampleSequence(s);
            Play.Find<Header3DViewPreview>().OnClickOnOptionsButton();
            Play.Find<OptionsPopupView>().OnClickOnAutoPlay();
            Assert.True(Play.Until(() => scene.GetCurrentPOIindex() == 1));
            Assert.True(Play.Field<GameObject>(Play.Find<Header3DViewPreview>(), "_demoModeInfo").activeSelf);
            EngineHost.RunFrames(60);
            Assert.Equal(1, scene.GetCurrentPOIindex());
            Assert.True(Play.Until(() => scene.GetCurrentPOIindex() == 0, 2000));
            Assert.True(ModelPreview.Instance.IsSlideshowing());
        }
    }
}
