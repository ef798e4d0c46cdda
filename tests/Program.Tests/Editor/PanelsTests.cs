// The rotation's pivot picked on the part (common or each part's own), the duration of a group by its arrows, the colour panel's
// HSB tab and palette, the header's options, the model viewer's settings on the selection.
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Editor {
    /// <summary>
    /// Each test starts its own Servers in a using declaration, so it is disposed when the test
    /// method returns. Each test ends by checking that the engine host logged no exception during
    /// the run.
    /// </summary>
    public class PanelsTests {
        /// <summary>
        /// Picks a pivot on the cube's own surface and turns the cube by 90 degrees. It checks both
        /// the live transform and the Scene3D XML the server holds after validation.
        /// </summary>
        [Fact]
        public void TheRotationTurnsThePartAroundThePivotPickedOnIt() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // AnimateCube opens the animation panel, clicks the cube and adds it to the current
            // group, so CurrentGroup below is the group holding the cube.
            var panel = Play.AnimateCube(AnimationType.Rotation);
            var tab = Play.Get<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            Camera cam = Camera.main;
            tab.OnClickTogglePersonalizedAxis();                   // the axis: the normal of the face seen
            Play.ClickOn(Play.Cube.transform.position);
            // The axis is read back from the group after the click rather than computed, since the
            // geometry that follows is built on whatever normal the editor took.
            Vector3 axis = panel.CurrentGroup.m_editorsAxe.m_AxisOrientation;

            tab.OnClickSelectMovedAxis();                          // then the pivot, near a corner of that face (the cube is 0.1 wide; its
                                                                   // edges are under the edge module's pick threshold: the point is on the face)
            Vector3 across = Vector3.Cross(axis, Vector3.up).normalized, up = Vector3.Cross(across, axis).normalized;
            // across and up are both perpendicular to the axis. axis*0.05 reaches the face of the
            // 0.1 wide cube, and (across+up)*0.04 moves 0.04 along each face direction, staying
            // inside the half width of 0.05 near one corner.
            Vector3 corner = Play.Cube.transform.position + axis * 0.05f + (across + up) * 0.04f;
            // A raycast through the same screen point gives the exact hit on the face, and that
            // point is the reference the pivot is compared with.
            Assert.True(Physics.Raycast(cam.ScreenPointToRay(cam.WorldToScreenPoint(corner)), out RaycastHit onPart));
            Play.ClickOn(corner);
            var axe = panel.CurrentGroup.m_editorsAxe;
            Assert.Equal("0/Cube", axe.m_gameObjectLinked);
            Assert.Equal("Cube", Play.Get<TMPro.TMP_Text>(tab, "PivotGameObjectTextRotation").text);
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.LOCALAXE, axe.m_transMode);
            // Assert.Equal with a precision of 4 compares after rounding to four decimals, so the
            // pivot must match the hit point to about 0.0001 units.
            Assert.Equal(0f, Vector3.Distance(onPart.point, axe.m_LocalPosition), 4);

            // c0 is taken before the angle changes, as the rotation moves the cube's position.
            Vector3 c0 = Play.Cube.transform.position;
            tab.OnValueChangRotationAngle("90");
            // Three frames let the editor apply the new angle before the transform is read.
            EngineHost.RunFrames(3);
            Assert.Equal(0f, Vector3.Distance(onPart.point, Play.Cube.transform.TransformPoint(axe.m_distancePivotLocal)), 4);   // the pivot stays,
            Vector3 turned = onPart.point + Quaternion.AngleAxis(90, axis) * (c0 - onPart.point);                                 // the part turns around it
            // Only the part of c0 minus the pivot that is perpendicular to the axis turns. With
            // the pivot about 0.04 along across and up from the centre, the centre moves a quarter
            // circle of radius about 0.057 (0.04 times root two).
            Assert.Equal(0f, Vector3.Distance(turned, Play.Cube.transform.position), 4);
            Play.Validate();
            string xml = Play.ServerScene3D();                      // the rotation the player plays: around the picked point of the cube
            Assert.Contains("<PivotObjectNamePath>0/Cube</PivotObjectNamePath>", xml);
            // The regex takes the first PivotPoint's x and y texts; z is not checked. Parsing with
            // the invariant culture keeps the result independent of the test machine's culture.
            var saved = System.Text.RegularExpressions.Regex.Match(xml, "<PivotPoint><x>([^<]*)</x><y>([^<]*)</y>");
            Assert.Equal(axe.m_distancePivotLocal.x, float.Parse(saved.Groups[1].Value, CultureInfo.InvariantCulture), 4);
            Assert.Equal(axe.m_distancePivotLocal.y, float.Parse(saved.Groups[2].Value, CultureInfo.InvariantCulture), 4);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// Two parts of the three-part model are rotated together, first around a single pivot on
        /// the wheel, then with the multi-pivot toggle on.
        /// </summary>
        [Fact]
        public void WithMultiPivotEachPartOfTheGroupTurnsAroundItsOwnPivot() {
            using var s = new Servers();
            // A model file is given to OpenStepEditor, so the editor is reached through a new
            // player made of it rather than through the sample player.
            Assert.True(Play.OpenStepEditor(Play.PublishThreeParts(s, asFile: true)), Play.Problems());
            GameObject wheel = GameObject.Find("Wheel"), axle = GameObject.Find("Axle");
            var panel = Play.Animate(AnimationType.Rotation, wheel, axle);
            var tab = Play.Get<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            var toggle = Play.Get<Toggle>(tab, "RotationMultiLocalPivotToggle");
            // Two elements in the group is the precondition for the toggle's row being active,
            // which is checked next.
            Assert.Equal(2, panel.CurrentGroup.m_editorsElements.Count);
            Assert.True(toggle.transform.parent.gameObject.activeSelf);   // shown for two parts or more

            Vector3 w0 = wheel.transform.position, a0 = axle.transform.position;
            // apart, the distance between the two parts, scales the thresholds below so they do
            // not depend on the model's size.
            float apart = Vector3.Distance(w0, a0);
            tab.OnClickTogglePersonalizedAxis();                   // the axis and pivot: a point of the wheel's face seen, off its centre
            Play.ClickOn(wheel.transform.TransformPoint(new Vector3(0.03f, 0f, 0f)));
            Assert.EndsWith("Wheel", panel.CurrentGroup.m_editorsAxe.m_gameObjectLinked);
            tab.OnValueChangRotationAngle("90");
            EngineHost.RunFrames(3);
            Vector3 moved = wheel.transform.position - w0;
            // At least a tenth of apart shows the wheel really moved, since the point clicked is
            // 0.03 off its centre.
            Assert.True(moved.magnitude > apart * 0.1f, "moved " + moved);
            Assert.True(Vector3.Distance(a0 + moved, axle.transform.position) > apart * 0.5f);   // off: the axle turns around the wheel's pivot

            toggle.isOn = true;                                    // the toggle clicked, then its handler
            tab.OnClickToggleMultiLocalPivotRotation(true);
            EngineHost.RunFrames(3);
            // Divided by apart, these distances are relative errors, so precision 4 means below
            // about 0.00005 of the parts' spacing.
            Assert.Equal(0f, Vector3.Distance(moved, wheel.transform.position - w0) / apart, 4);   // the wheel as before,
            Assert.Equal(0f, Vector3.Distance(a0 + moved, axle.transform.position) / apart, 4);    // the axle around the same point of itself
            Play.Validate();
            // The flag is checked only in the XML after Validate has sent the step to the server.
            Assert.Contains("<MultiLocalPivot>true</MultiLocalPivot>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// Arrows step the duration by 0.1, or by 1.0 with Shift held, and the duration is held at
        /// zero. An annotation lasting the whole step gets duration zero and a locked field.
        /// </summary>
        [Fact]
        public void AGroupsDurationComesFromItsArrowsTenTimesWithShiftOrLastsTheWholeStep() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Alpha);
            var alpha = Play.Get<AlphaAnimationTabViewEditor>(panel, "AlphaTabViewEditor");
            var field = Play.Get<TMPro.TMP_InputField>(alpha, "_inputFieldDuration");
            // Traced: 1.5 is typed and +0.1 gives 1.6. With Shift, -1.0 gives 0.6, and another
            // -1.0 would give -0.4 but is held at 0. Without Shift, +0.1 then gives 0.1, which the
            // field shows as "0.1".
            alpha.OnValidateDuration("1.5");
            alpha.OnClickArrowDuration(1);
            Assert.Equal(1.6f, panel.CurrentGroup.m_duration, 3);
            EngineHost.PressKey(KeyCode.LeftShift);
            alpha.OnClickArrowDuration(-1);
            Assert.Equal(0.6f, panel.CurrentGroup.m_duration, 3);
            alpha.OnClickArrowDuration(-1);                         // never below zero
            // Shift is released before the next arrow so that it steps by 0.1 again.
            EngineHost.ReleaseKey(KeyCode.LeftShift);
            Assert.Equal(0f, panel.CurrentGroup.m_duration);
            alpha.OnClickArrowDuration(1);
            Assert.Equal("0.1", field.text);

            panel.AddGroup();                                      // an annotation shown until the step ends has no duration
            panel.OnClickMode((int)AnimationType.Annotation);
            // The test waits for the annotation group's message to be non-empty, with the editor
            // settled, before reading its tab.
            Assert.True(Play.UntilSettled(() => panel.CurrentGroup.m_infos.m_message != ""), Play.Problems());
            var note = Play.Get<AnnotationAnimationTabViewEditor>(panel, "AnnotationTabViewEditor");
            note.OnClickToggleLastWholeGroup(true);
            Assert.Equal(0f, panel.CurrentGroup.m_duration);
            Assert.False(Play.Get<TMPro.TMP_InputField>(note, "_inputFieldDuration").interactable);
            Play.Validate();
            string xml = Play.ServerScene3D();
            // The first group keeps the 0.1 set by the arrows, and the second is marked as lasting
            // the whole step.
            Assert.Contains("<m_duration>0.1</m_duration>", xml);
            Assert.Contains("<m_lastTheWholeStep>true</m_lastTheWholeStep>", xml);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// The model viewer's settings menu, which holds the colour and selection panels used
        /// below.
        /// </summary>
        static SettingsMenuViewEditor Settings => Play.Ed<SettingsMenuViewEditor>("_settingsMenuModelViewerViewEditor");

        // The model viewer's validate button; the player's default state then on the server.
        static string ValidateDefaultState() {
            // The project id is read before validating, since leaving the editor forgets the ids
            // and the server path must name this player.
            string player = GlobalModelManager.Instance.ProjectId;
            Play.Ed<FooterModelViewerViewEditor>("_footerModelViewerViewEditor").OnValidateClick();
            // The last scene request naming my3DplayerGlobal shows the viewer has been left after
            // the validate.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Last() == "my3DplayerGlobal"), Play.Problems());
            return Play.ServerText("players/" + player + "/defaultstate");
        }

        // The part's second colour: the first one's rewind meets the selected part's outline materials.
        [Fact]
        public void AColourTypedInTheHsbFieldsIsShownInRgbAndValidated() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Play.ClickNode(Play.Cube);
            var colour = Play.Get<UIColorPanel>(Settings, "ColorPanel");
            // Red is applied first from a preset, then the HSB values typed in the second tab
            // replace it.
            colour.OnClickColorPresetButton(Color.red);
            colour.OnClickColorTab();
            colour.OnCLickSwitchTab(1);
            var tab = Play.Get<GameObject>(colour, "RVBTab").GetComponent<UIRVBTab>();
            Play.Type(tab, "TeinteInputField", "128");             // half the hue circle (cyan), half saturated, bright, opaque
            Play.Type(tab, "SaturationInputField", "128");
            Play.Type(tab, "LuminositeInputField", "255");
            Play.Type(tab, "TSLAlphaInputField", "255");
            // Traced: hue 128 of 256 is 180 degrees, cyan. Brightness 255/256 = 0.99609375 gives
            // green and blue. Saturation 128/256 = 0.5 leaves red at half of that, 0.49804688, and
            // alpha 255/256 is also 0.99609375.
            tab.SetTSLA();
            Color c = Play.Cube.GetComponent<Renderer>().material.color;
            // The channels are rounded to three decimals before comparing, so float noise does not
            // fail the check.
            Assert.Equal(new[] { 0.498f, 0.996f, 0.996f, 0.996f }, new[] { c.r, c.g, c.b, c.a }.Select(v => (float)System.Math.Round(v, 3)));
            Assert.Equal("127", Play.Get<TMPro.TMP_InputField>(tab, "RougeInputField").text);   // in 256ths
            Assert.Equal("255", Play.Get<TMPro.TMP_InputField>(tab, "VertInputField").text);
            // The default state stores the full values, 127.5/256 and 255/256, hence the exact
            // text.
            Assert.Contains("<AC><r>0.49804688</r><g>0.99609375</g><b>0.99609375</b><a>0.99609375</a></AC>", ValidateDefaultState());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void AColourPickedInThePaletteIsValidatedIntoTheDefaultState() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Play.ClickNode(Play.Cube);
            var colour = Play.Get<UIColorPanel>(Settings, "ColorPanel");
            colour.OnClickColorTab();
            colour.OnCLickSwitchTab(2);
            Assert.True(Play.Get<GameObject>(colour, "PaletteTab").activeSelf);
            var palette = Play.Get<GameObject>(colour, "textu");
            float scale = AbstractView.AbstractInstance.GetRatioCanvasScale();
            Vector3 at = palette.GetComponent<RectTransform>().position + new Vector3(120, 60, 0) * scale;   // a click inside the image,
            EngineHost.SetMousePosition(new Vector2(at.x, at.y));
            // The handler is called right after the mouse is placed. In the 240 wide display, the
            // offset (120, 60) maps to pixel (128, 64), since 120*256/240 = 128 and 60*256/240 =
            // 64.
            colour.OnClickPaletteButton();
            Color picked = palette.GetComponent<Image>().sprite.texture.GetPixel(128, 64);                   // on this pixel of its 256 (shown 240 wide)
            Assert.Equal(picked, Play.Cube.GetComponent<Renderer>().material.color);
            // Only red is formatted from the picked colour. Green, blue and alpha are expected as
            // exactly 1, so this pixel must have full green and blue.
            Assert.Contains("<AC><r>" + picked.r.ToString(CultureInfo.InvariantCulture) + "</r><g>1</g><b>1</b><a>1</a></AC>", ValidateDefaultState());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// Deleting hides the cube's renderer and empties the selection, and selecting the cube
        /// again offers restore instead of delete.
        /// </summary>
        [Fact]
        public void APartDeletedInTheSelectionSettingsIsHiddenAndValidated() {
            using var s = new Servers();
            Assert.True(Play.OpenModelViewer(), Play.Problems());
            Play.ClickNode(Play.Cube);
            var selection = Play.Get<UISelectionPanel>(Settings, "SelectionPanel");
            Assert.True(Play.Get<GameObject>(selection, "_deleteButton").activeSelf);
            selection.OnClickObjectDelete();
            Assert.False(Play.Cube.GetComponent<Renderer>().enabled);
            Assert.Empty(ControlerEditor.Instance.GetSelectionList());
            Play.ClickNode(Play.Cube);                             // selected again: it can be restored
            Assert.True(Play.Get<GameObject>(selection, "_restoreButton").activeSelf);
            Assert.False(Play.Get<GameObject>(selection, "_deleteButton").activeSelf);
            Assert.Contains("<Name>SceneObjects/0/Cube</Name><HashName>635086943</HashName><Delete>false</Delete>", ValidateDefaultState());   // "not deleted": false
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        /// <summary>
        /// Changing the project language with a modified step first asks to save the step, and the
        /// editor scene is then requested a second time.
        /// </summary>
        [Fact]
        public void TheProjectsLanguageChosenInTheOptionsSavesTheModifiedStepFirstThenReopensTheEditor() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // The title change marks the step as modified, which is what makes the language choice
            // ask first.
            Play.Get<DescriptionPanelViewEditor>(Play.Properties, "_DescriptionPanel").OnValueChangeTitle("Front");
            Play.Ed<HeaderViewEditor>("_headerViewEditor").OnClickOnOptionsButton();
            // Two frames let the options popup appear before it is looked up.
            EngineHost.RunFrames(2);
            var list = Play.Get<GenericListView>(Object.FindObjectOfType<OptionsPopupView>(), "_languagesList");
            Assert.Equal("INTERNALM3PSYSAZA_LanguageFR", Play.Get<LanguageText>(list, "_languageText").LanguageID);   // the project's language
            // The English element is found by its language id, and Single fails the test unless
            // exactly one matches.
            list.GetComponentsInChildren<GenericListElementView>()
                .Single(e => Play.Get<LanguageText>(e, "_languageText").LanguageID == "INTERNALM3PSYSAZA_LanguageEN")
                .GetComponent<Button>().onClick.Invoke();
            Assert.Equal("INTERNALM3PSYSAZA_Message_Popup_Step_Message", Play.ShownPopupMessageId());   // save the step first?
            Assert.True(Play.AnswerPopup(true));
            // Two requests of my3DplayerStepsEditor count the first opening and the reopening
            // after the language change, within at most 3000 frames.
            Assert.True(Play.Until(() => EngineHost.SceneRequests.Count(n => n == "my3DplayerStepsEditor") == 2 && Play.EditorLoaded, 3000), Play.Problems());
            string player = GlobalModelManager.Instance.ProjectId;
            // The player's language is read from the server's players list, matched by the project
            // id.
            Assert.Equal("EN", (string)Play.Server("players/")["players"].First(p => (string)p["id"] == player)["language"]);
            // ServerSequence uses the path kept when the editor first opened, so it still reaches
            // this sequence after the reopen.
            Assert.Equal("Front", (string)Play.ServerSequence()["steps"][0]["name"]);
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
