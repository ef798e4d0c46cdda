// The loading screen shown while a scene loads its model.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Shared {
    public class PopupTests {
        // The step editor opened from the sample player's page: what its loading screen said, frame by frame, until it closed.
        [Fact]
        public void TheLoadingScreenTellsTheStepsOfTheModelsLoadingThenCloses() {
            using var s = new Servers();
            Assert.True(Play.LogIn(), Play.Problems());
            ControlerGlobal.Instance.OpenSequencesPageForPlayerId(Play.SamplePlayerId);
            Play.Until(() => Play.On(ViewGlobal.GlobalPageView.PlayerSequences));
            Object.FindObjectsOfType<SequenceViewGlobal>().First().OnClickOnEditSequence();

            var said = new List<string>();
            // AbstractInstance is null while no scene view exists, so Screen returns null instead
            // of throwing.
            LoadingScreenViewer Screen() => AbstractView.AbstractInstance == null ? null : Play.Get<LoadingScreenViewer>(AbstractView.AbstractInstance, "_loadingScreenViewer");
            Assert.True(Play.Until(() => {
                // An id is recorded only when it differs from the last one, so each message
                // appears once per change rather than once per frame.
                if (Screen() != null && Screen().gameObject.activeInHierarchy && said.LastOrDefault() != Play.Get<LanguageText>(Screen(), "_languageTextInfo").LanguageID)
                    said.Add(Play.Get<LanguageText>(Screen(), "_languageTextInfo").LanguageID);
                return Play.EditorLoaded;
            }, 2000), Play.Problems());
            // Only the unzip message is required; the other steps are not checked.
            Assert.Contains("INTERNALM3PSYSAZA_WaitingUnzipfiles", said);
            // Once the editor has loaded, both the flag and the screen's object must be off.
            Assert.False(AbstractView.AbstractInstance.IsLoadingScreen);
            Assert.False(Screen().gameObject.activeInHierarchy);
        }
    }
}
