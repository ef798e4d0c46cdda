// The preview player's sequences page and a sequence played step by step (my3DplayerPreview).
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Preview {
    /// <summary>
    /// Each test builds its own Servers in a using block, so the backend it serves is disposed when
    /// the test ends. Any change made through the API comes before Play.Preview, so the preview
    /// starts from the changed data.
    /// </summary>
    public class PreviewSequenceTests {
        /// <summary>
        /// The label is found by the name of a field of the view, read as a plain Component, and
        /// then through the TextMeshProUGUI on that same object. Any component type held in the
        /// field works.
        /// </summary>
        static string Text(object view, string field) => Play.Field<Component>(view, field).GetComponent<TextMeshProUGUI>().text;

        // The sample sequence's step on the server holds the cube and one animation of it, given by its timing and value elements.
        static void AnimateCubeInStep(Servers s, int step, string animation) {
            // The player's API path serves twice: it is read for the sequence list and it is the
            // prefix of the sequence path.
            string player = "players/" + Play.SampleId(s);
            // Only the player's first sequence is changed. Its id comes from the player's JSON, so
            // the player must hold at least one sequence.
            string path = player + "/sequences/" + JsonDocument.Parse(Play.Api(s, HttpMethod.Get, player)).RootElement.GetProperty("sequences")[0].GetProperty("id");
            // The sequence is parsed as a mutable JsonNode rather than a JsonDocument, so one
            // step's Scene3D can be replaced and the whole sequence written back.
            var sequence = System.Text.Json.Nodes.JsonNode.Parse(Play.Api(s, HttpMethod.Get, path));
            // Scene3D is replaced whole. It names the cube by its path 0/Cube, and its HashName is
            // the value the animation's IdHashObject refers to, which ties the animation to the
            // cube. Other steps keep their scene, and a step index past the end of the array
            // throws.
            sequence["steps"][step]["Scene3D"] = "<Objects3D><Object3D><Id /><Name>0/Cube</Name><HashName>1201790785</HashName></Object3D></Objects3D><Animations><BasicAnimation>"
                + "<IdHashObject>1201790785</IdHashObject><State>play</State>" + animation + "</BasicAnimation></Animations><VersionNumber>1.5</VersionNumber>";
            // The PUT sends the full sequence, so every field but the replaced Scene3D goes back
            // as the server returned it.
            Play.Api(s, HttpMethod.Put, path, sequence.ToJsonString());
        }

        [Fact]
        public void SequencesPageShowsHeaderAndCardsAndLeadsToTheExternalViewer() {
            using var s = new Servers();
            Play.Preview();
            var page = Play.OpenSamplePlayer(s);
            // The title and description are the sample player's seeded values, read from the
            // page's labels.
            Assert.Equal("Sample cube", Text(page, "_titlePlayer"));
            Assert.Equal("A small cube to try the player", Text(page, "_descriptionPlayer"));
            var card = Play.Find<SequenceViewPreview>();
            // Only one card is on screen, so the card found above is the sample's only sequence.
            Assert.Single(Object.FindObjectsOfType<SequenceViewPreview>());
            Assert.Equal("Discover the cube", Text(card, "_title"));

            page.OnClickOpenExternalScene();
            // The test waits for more than one scene request and checks only the last one
            // recorded, so requests made before the click don't matter.
            Play.Until(() => EngineHost.SceneRequests.Count > 1, 10);
            Assert.Equal("my3DplayerExternalViewer", EngineHost.SceneRequests[^1]);
            // The manager holds the sample's publication id once the external viewer is requested.
            Assert.Equal("sample-cube", My3DplayerManager.Instance.PublicationId);
        }

        [Fact]
        public void SequencePlaysStepByStepAndEndsWithItsPopup() {
            using var s = new Servers();
            // The second step raises the cube by 2; back on the first step it stands where it was
            AnimateCubeInStep(s, 1, "<Delay>0</Delay><Duration>1</Duration><Type>To</Type><Target>transform</Target><Property>localPositionY</Property>"
                + "<Value>2</Value><EaseType>Linear</EaseType><LoopType>Restart</LoopType><LoopCount>1</LoopCount>");
            // The preview starts only after the second step was changed on the server.
            Play.Preview();
            // The scene is kept to read the zero-based index of the current step.
            ModelScene scene = Play.PlaySampleSequence(s);
            // The cube is looked up by its path under SceneObjects, the same 0/Cube the step scene
            // names.
            Transform cube = GameObject.Find("SceneObjects/0/Cube").transform;
            var footer = Play.Find<Footer3DViewPreview>();
            Assert.NotNull(Play.Find<Header3DViewPreview>());
            Assert.Equal("Overview", Play.StepTitle());

            footer.OnClickNextButton();
            // GetCurrentPOIindex returning 1 confirms that the title change means the move to the
            // second step.
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail"));
            Assert.Equal(1, scene.GetCurrentPOIindex());
            // The height is compared within 0.001 rather than exactly. The wait is bounded, and
            // the assert fails if the tween hasn't ended by then.
            Assert.True(Play.Until(() => Mathf.Abs(cube.position.y - 2f) < 0.001f, 120));
            footer.OnClickPreviousButton();
            Assert.True(Play.Until(() => Play.StepTitle() == "Overview"));
            // Running 60 more frames gives any tween left running time to move the cube, so the
            // exact check that follows shows a reset, not a snapshot taken mid-move.
            EngineHost.RunFrames(60);
            // The height must be 0 to three decimal places.
            Assert.Equal(0f, cube.position.y, 3);
            footer.OnClickNextButton();
            // Coming back to the second step plays its animation again from 0 up to 2.
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail" && Mathf.Abs(cube.position.y - 2f) < 0.001f, 120));
            footer.OnClickOnPauseButton();
            // Pause and play take effect at once: both are read straight after the click, with no
            // wait.
            Assert.True(ModelPreview.Instance.IsPausedScene());
            footer.OnClickOnPlayButton();
            Assert.False(ModelPreview.Instance.IsPausedScene());

            // Past the last step: the end-of-sequence popup, whose replay closes it on the same step
            footer.OnClickNextButton();
            // On the last step, Next opens the end popup instead of moving on.
            Assert.True(Play.Until(() => ViewPreview.Instance.IsOpenPublicatePlayerPopup()));
            Assert.Equal(1, scene.GetCurrentPOIindex());
            var end = Play.Find<EndPlayerSequencePopupViewEditor>();
            // end is kept for the last part of the test as well.
            end.OnClickReplaySequence();
            // Replay closes the popup at once, and the scene stays on the last step.
            Assert.False(ViewPreview.Instance.IsOpenPublicatePlayerPopup());

            footer.OnClickPreviousButton();
            Assert.True(Play.Until(() => Play.StepTitle() == "Overview"));
            // A step of the footer's list
            Play.Find<Footer3DViewPreview>().GetComponentsInChildren<PoiElementViewPreview>(true).Last().OnClickPoi();
            // The last element of the footer's list is the second step. true includes inactive
            // elements in the search.
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail"));

            // The popup is opened directly here, and end, found on the first opening, still works.
            // This relies on the popup object outliving its first close.
            ViewPreview.Instance.ShowPublicatePlayerPopup();
            end.OnClickBackToSequenceList();
            // Going back to the list means waiting both for a card and for loading to finish
            // before the scene type is read.
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && Play.Loaded()));
            // The preview's scene is back to the sequences selection, not the played sequence.
            Assert.Equal(ModelScene.SceneType.SequencesSelection, ModelPreview.Instance.Scene.GetSceneType());
        }

        [Fact]
        public void SlideshowFromTheOptionsMovesOnAfterTheStepTimeAndLoops() {
            using var s = new Servers();
            // The first step's cube blinks without end (loop count -1) from 12 s on, 3 s a blink: the step stays 12 + 3 + 2 = 17 s
            AnimateCubeInStep(s, 0, "<Delay>12</Delay><Duration>3</Duration><Type>To</Type><Target>material</Target><Property>color</Property>"
                + "<Value>1;1;0;1</Value><EaseType>InOutSine</EaseType><LoopType>Yoyo</LoopType><LoopCount>-1</LoopCount>");
            Play.Preview();
            ModelScene scene = Play.PlaySampleSequence(s);
            Play.Find<Header3DViewPreview>().OnClickOnOptionsButton();
            // Autoplay is switched on from the options popup opened by the header.
            Play.Find<OptionsPopupView>().OnClickOnAutoPlay();
            // With autoplay on, the scene reaches the second step within Until's default limit.
            Assert.True(Play.Until(() => scene.GetCurrentPOIindex() == 1));
            // The header's demo-mode info is shown while the slideshow runs.
            Assert.True(Play.Field<GameObject>(Play.Find<Header3DViewPreview>(), "_demoModeInfo").activeSelf);
            EngineHost.RunFrames(60);
            // The second step is still current after 60 more frames.
            Assert.Equal(1, scene.GetCurrentPOIindex());
            // From the last step the slideshow loops back to the first, with a wide limit of 2000.
            Assert.True(Play.Until(() => scene.GetCurrentPOIindex() == 0, 2000));
            Assert.True(ModelPreview.Instance.IsSlideshowing());
            // The first step's time ends it, not its endless blink. It stays current through 900
            // frames, and only then is a move within 180 more frames awaited.
            EngineHost.RunFrames(900);
            Assert.Equal(0, scene.GetCurrentPOIindex());
            Assert.True(Play.Until(() => scene.GetCurrentPOIindex() == 1, 180));
        }

        [Fact]
        public void EndPopupListsThePlayersSequencesAndPlaysAnotherOne() {
            using var s = new Servers();
            // After the copy the player holds two sequences, and first is the one
            // PlaySampleSequence starts.
            var (first, second) = Play.CopySampleSequence(s);
            Play.Preview();
            Play.PlaySampleSequence(s);
            Assert.Equal(first, Play.SequenceOnScreen());
            var end = Play.EndPopup();
            // The end popup shows its preview container.
            Assert.True(Play.Field<GameObject>(end, "_PreviewContainer").activeSelf);
            var list = Play.Field<GenericListView>(end, "_sequencesList");
            // The list fills after the popup opens, so the test waits for both sequences'
            // elements.
            Assert.True(Play.Until(() => list.GetComponentsInChildren<GenericListElementView>().Length == 2));

            // The second element is clicked through its Button's onClick, as a user would. The
            // asserts that follow show it is the copied sequence.
            list.GetComponentsInChildren<GenericListElementView>()[1].GetComponent<Button>().onClick.Invoke();
            Assert.False(ViewPreview.Instance.IsOpenPublicatePlayerPopup());
            // The other sequence starts on its first step, Overview, and is playing.
            Assert.True(Play.Until(() => Play.SequenceOnScreen() == second && Play.Playing() && Play.StepTitle() == "Overview", 2000));
        }

        // A manual of two sequences (made with a name only, as the Global pages make it), published and added by its code: past the first sequence's last step, the next one plays.
        [Fact]
        public void ManualPlaysItsNextSequenceAfterTheLastStep() {
            using var s = new Servers();
            var (first, second) = Play.CopySampleSequence(s);
            // The manual is created with a name only. ToString gives the id's raw text whatever
            // its JSON kind.
            string manual = JsonDocument.Parse(Play.Api(s, HttpMethod.Post, "manuels/", "{\"name\":\"Cube manual\"}")).RootElement.GetProperty("id").ToString();
            Play.Api(s, HttpMethod.Post, "manuels/" + manual + "/sequence/" + first);
            // The sequences are added in this order, and the first one added is the one played
            // first below.
            Play.Api(s, HttpMethod.Post, "manuels/" + manual + "/sequence/" + second);
            // Publishing the manual returns the code the preview uses to add it.
            string code = JsonDocument.Parse(Play.Api(s, HttpMethod.Post, "publications/" + manual)).RootElement.GetProperty("pubCode").GetString();

            Play.Preview();
            // The manual is added to the players list by its code, and the resulting card is
            // returned.
            var card = Play.AddByCode(Play.PlayersList(), code);
            Assert.True(card.projectModel.IsManual());
            card.OnClickOnPlayer();
            Assert.True(Play.Until(() => Play.Find<SequenceViewPreview>() != null && Play.Loaded()));
            // The manual's page shows one card per sequence.
            Assert.Equal(2, Object.FindObjectsOfType<SequenceViewPreview>().Length);
            // The play-manual button is private, so its onClick is invoked from the field.
            Play.Field<Button>(Play.Find<SequencesSelectionViewPreview>(), "_buttonPlayManual").onClick.Invoke();
            Assert.True(Play.Until(() => Play.Playing() && Play.StepTitle() == "Overview", 2000));
            Assert.Equal(first, Play.SequenceOnScreen());

            Play.Find<Footer3DViewPreview>().OnClickNextButton();
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail"));
            // On the first sequence's last step, Next starts the second sequence instead of
            // opening the end popup.
            Play.Find<Footer3DViewPreview>().OnClickNextButton();
            Assert.True(Play.Until(() => Play.SequenceOnScreen() == second && Play.Playing(), 2000));
            Assert.False(ViewPreview.Instance.IsOpenPublicatePlayerPopup());
        }

        // The 3D header's help button: the popup's pages one by one, the element of the first one outlined.
        [Fact]
        public void HelpOfThePlayModeShowsItsPagesAndOutlinesTheirElement() {
            using var s = new Servers();
            Play.Preview();
            Play.PlaySampleSequence(s);
            var header = Play.Find<Header3DViewPreview>();
            var outline = header.transform.Find("HelpOutline").GetComponent<Image>();
            header.transform.Find("HelpButton").GetComponent<Button>().onClick.Invoke();
            // The second click must not open a second popup, as the Single check shows.
            header.transform.Find("HelpButton").GetComponent<Button>().onClick.Invoke();
            Assert.Single(Object.FindObjectsOfType<HelpPopupView>());
            // true also finds inactive pages, and only the current page is active.
            var pages = Play.Find<HelpPopupView>().GetComponentsInChildren<HelpPageView>(true);
            Assert.Equal(2, pages.Length);
            Assert.True(pages[0].gameObject.activeSelf);
            Assert.False(pages[1].gameObject.activeSelf);
            Assert.StartsWith("Play mode: the arrows at the bottom", Play.Field<LanguageText>(pages[0], "_languageText").GetComponent<TMPro.TextMeshProUGUI>().text);
            // The first page has no previous page and the last has no next, so those buttons are
            // not interactable.
            Assert.False(Play.Field<Button>(pages[0], "_previous").interactable);
            // The outline is shown only while the first page is current.
            Assert.True(outline.enabled);

            Play.Field<Button>(pages[0], "_next").onClick.Invoke();
            Assert.True(pages[1].gameObject.activeSelf);
            Assert.False(Play.Field<Button>(pages[1], "_next").interactable);
            Assert.False(outline.enabled);
            Play.Field<Button>(pages[1], "_previous").onClick.Invoke();
            Assert.True(pages[0].gameObject.activeSelf);
            Assert.True(outline.enabled);

            Play.Field<Button>(pages[0], "_close").onClick.Invoke();
            // One frame is run before checking that the closed popup is no longer found.
            EngineHost.RunFrames(1);
            Assert.Null(Play.Find<HelpPopupView>());
            Assert.False(outline.enabled);
            header.transform.Find("HelpButton").GetComponent<Button>().onClick.Invoke();
            // The help popup opens again after a close.
            Assert.NotNull(Play.Find<HelpPopupView>());
        }

        // A ruler on a step, as the step editor saves it (a distance between two points of the cube, shifted up).
        const string RulerStep = "<Sources3D /><Objects3D><Object3D><Id /><Name>0/Cube</Name><HashName>1201790785</HashName></Object3D></Objects3D><EditorObject><EditorAnimGroup>"
            + "<ModelScene3DEditorAnimGroup><m_title>Group 1</m_title><m_editorsElements /><m_editorsAxe><m_transMode>HIDE</m_transMode><m_distance>0</m_distance>"
            + "<m_Axis><x>0</x><y>0</y><z>0</z></m_Axis><m_LocalPosition><x>0</x><y>0</y><z>0</z></m_LocalPosition><m_LocalOrientation><x>0</x><y>0</y><z>0</z>"
            + "</m_LocalOrientation><m_AxisOrientation><x>0</x><y>0</y><z>0</z></m_AxisOrientation><m_isInversedWay>false</m_isInversedWay>"
            + "<m_gameObjectLinked>0/Cube</m_gameObjectLinked><m_distancePivotLocal><x>0</x><y>0</y><z>0</z></m_distancePivotLocal>"
            + "<m_multiLocalPivot>false</m_multiLocalPivot><m_isLocalAxis>false</m_isLocalAxis><m_secondGameObjectLinked>0/Cube</m_secondGameObjectLinked>"
            + "</m_editorsAxe><m_duration>0</m_duration><m_delay>0</m_delay><m_color><r>1</r><g>1</g><b>0</b><a>0</a></m_color><m_speed>1</m_speed>"
            + "<_animationType>Ruler</_animationType><m_infos><m_message /><m_lastTheWholeStep>true</m_lastTheWholeStep><m_backgroundColor><r>0.94</r><g>0.94</g>"
            + "<b>0.94</b><a>0.8</a></m_backgroundColor><m_fade>true</m_fade><m_lineStartPoint><x>-0.003543608</x><y>0</y><z>0.05000019</z></m_lineStartPoint>"
            + "<m_lineEndPoint><x>0</x><y>0.021261657</y><z>0</z></m_lineEndPoint><m_resetAtEnd>false</m_resetAtEnd><m_secondLineStartPoint><x>0.0035436153</x>"
            + "<y>0</y><z>0.05000019</z></m_secondLineStartPoint><m_rulerType>BetweenPoints</m_rulerType></m_infos><m_isLocked>false</m_isLocked>"
            + "<m_lockedIndexGroup>-1</m_lockedIndexGroup></ModelScene3DEditorAnimGroup></EditorAnimGroup></EditorObject><TransformSetters /><Animations>"
            + "<RulerAnimation><Delay>0</Delay><IdHashObject>1201790785</IdHashObject><Duration>-1</Duration><LastAnimationInStep>true</LastAnimationInStep>"
            + "<LastTheWholeStep>true</LastTheWholeStep><Fade>true</Fade><RulerType>BetweenPoints</RulerType><LineStartPoint><x>-0.003543608</x><y>0</y>"
            + "<z>0.05000019</z></LineStartPoint><LocalOrientation><x>0</x><y>0</y><z>0</z></LocalOrientation><Distance>0</Distance><Shift><x>0</x><y>0.021261657</y>"
            + "<z>0</z></Shift><SecondLineStartPoint><x>0.0035436153</x><y>0</y><z>0.05000019</z></SecondLineStartPoint>"
            + "<IdHashSecondObject>1201790785</IdHashSecondObject></RulerAnimation></Animations><VersionNumber>1.5</VersionNumber><Unit>none</Unit>";

        /// <summary>
        /// A step with no objects and no animations, given to every step but the second.
        /// </summary>
        const string PlainStep = "<Sources3D /><Objects3D /><TransformSetters /><Animations /><VersionNumber>1.5</VersionNumber><Unit>none</Unit>";

        // The second step shows a ruler; the player's unit (its default state's, as the model viewer saves it) is cm.
        [Fact]
        public void StepRulerShowsTheDistanceInThePlayersUnit() {
            using var s = new Servers();
            string player = Play.SampleId(s);
            var sequence = JsonDocument.Parse(Play.Api(s, HttpMethod.Get, "players/" + player)).RootElement.GetProperty("sequences")[0];
            // Each step keeps its server id, gets its 1-based position as Id, and only the step at
            // index 1 gets the ruler.
            var steps = sequence.GetProperty("steps").EnumerateArray().Select((step, i) => new System.Collections.Generic.Dictionary<string, object> {
                ["id"] = step.GetProperty("id").GetInt32(), ["Id"] = i + 1, ["Scene3D"] = i == 1 ? RulerStep : PlainStep }).ToArray();
            // The steps are sent with order_id 0. The anonymous object is serialized with its
            // property names as written.
            Play.Api(s, HttpMethod.Put, "players/" + player + "/sequences/" + sequence.GetProperty("id"), JsonSerializer.Serialize(new { order_id = 0, steps }));
            string state = Play.Api(s, HttpMethod.Get, "players/" + player + "/defaultstate");
            // If the saved state held no <Unit>mm</Unit>, Replace would leave it as it was and the
            // cm check would fail. The state goes back as a JSON string.
            Play.Api(s, HttpMethod.Post, "players/" + player + "/defaultstate", JsonSerializer.Serialize(state.Replace("<Unit>mm</Unit>", "<Unit>cm</Unit>")));

            Play.Preview();
            Play.PlaySampleSequence(s);
            Play.Find<Header3DViewPreview>().OnClickOnOptionsButton();   // two more decimals (4) in the options, kept as they are clicked
            // The options popup is reached through AbstractView's instance field rather than found
            // by type.
            var options = Play.Field<OptionsPopupView>(AbstractView.AbstractInstance, "_optionsPopupView");
            options.OnClickPlusDecimalButton();
            options.OnClickPlusDecimalButton();
            options.OnClickCancelButton();
            // The first step has no ruler.
            Assert.Null(Play.Find<RulerPreview>());
            var footer = Play.Find<Footer3DViewPreview>();
            var unit = Play.Field<TMPro.TextMeshProUGUI>(footer, "_mesureUnitText");
            // The footer's unit label is hidden while no ruler is shown.
            Assert.False(unit.transform.parent.gameObject.activeSelf);
            footer.OnClickNextButton();
            // The ruler appears with the second step, together with its lines.
            Assert.True(Play.Until(() => Play.StepTitle() == "Detail" && Play.Find<RulerPreview>() != null));
            var ruler = Play.Find<RulerPreview>();
            Assert.NotEmpty(ruler.GetComponentsInChildren<LineRenderer>());
            Assert.True(unit.transform.parent.gameObject.activeSelf);
            Assert.Equal("cm", unit.text);
            // the distance (in mm) in cm, with the decimals of the settings and the footer's unit
            float distance = Play.Field<float>(ruler, "_distance");
            Assert.True(distance > 0);
            string label = Play.Field<TMPro.TextMeshProUGUI>(Play.Find<RulerFacingFloatingPanel>(), "_message").text;
            // The label joins the number and the unit with no space. For example, a distance of
            // 42.5 gives Round(4.25, 4), shown as "4.25cm".
            Assert.Equal(System.Math.Round(distance / 10, 4) + "cm", label);

            footer.OnClickPreviousButton();
            // Leaving the step removes the ruler.
            Assert.True(Play.Until(() => Play.StepTitle() == "Overview" && Play.Find<RulerPreview>() == null));
            EngineHost.RunFrames(2);
            // The unit label is hidden again two frames after the ruler goes.
            Assert.False(unit.transform.parent.gameObject.activeSelf);
            // the clip planes still follow the camera once the ruler is gone (the mouse wheel moves it)
            EngineHost.RunFrames(100);
            // The far clip plane is read after 100 frames, once the camera has settled.
            float far = Camera.main.farClipPlane;
            EngineHost.ScrollMouse(3);
            EngineHost.RunFrames(100);
            // Scrolling moves the camera, and the far plane changes with it.
            Assert.NotEqual(far, Camera.main.farClipPlane);
            // No exception may be logged at any point in the test.
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
