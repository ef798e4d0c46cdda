// External viewer: selection, isolation, camera navigation and the 3D tools on the sample cube (published in millimetres: 100 wide, at the origin).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// The facts open the viewer on a model published on the shared Servers fixture, call the tool
    /// panels' handlers directly and read the results from the scene, the shader globals and the
    /// open page's animations.
    /// </summary>
    public class ToolsTests : IClassFixture<Servers> {
        readonly Servers _s;
        public ToolsTests(Servers s) { _s = s; }
        /// <summary>
        /// Publishes the 100 mm cube at the origin and opens it for a visitor; false if the viewer
        /// did not open.
        /// </summary>
        bool Open() => Play.Viewer(id: Play.PublishMillimetreCube(_s));

        static GameObject Cube => GameObject.Find("Cube");
        /// <summary>
        /// Number of parts in the current selection.
        /// </summary>
        static int Selected => ControlerExternalViewer.Instance.GetSelectionList().Count;
        static ToolsMenuViewExternalViewer Tools => Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");

        [Fact]
        public void ClickSelectsCtrlClickUnselectsAndRightClickOpensThePopup() {
            Assert.True(Open());
            // A left click, the default button, at the cube's centre selects the cube.
            Play.ClickOn(Vector3.zero);
            Assert.Equal(1, Selected);
            Assert.Same(Cube, ControlerExternalViewer.Instance.GetSelectionList()[0].GetGameObject());
            // The same click with left Control held takes it out of the selection.
            Play.ClickOn(Vector3.zero, 0, KeyCode.LeftControl);
            Assert.Equal(0, Selected);
            // Button 1 is the right button; its click opens the viewer's right-click popup.
            Play.ClickOn(Vector3.zero, 1);
            Assert.True(Play.Get<RightClickPopup>(ViewExternalViewer.Instance, "_rightClickPopup").gameObject.activeSelf);
        }

        [Fact]
        public void KeyIIsolatesTheSelectionAndKeyRResetsTheAssembly() {
            Assert.True(Open());
            Play.ClickOn(Vector3.zero);
            Play.Key(KeyCode.I);
            Assert.True(ControlerExternalViewer.Instance.IsActiveIsolation());
            Play.Key(KeyCode.I);
            Assert.False(ControlerExternalViewer.Instance.IsActiveIsolation());

            // With nothing masked, inverting the masked components hides the visible cube.
            ControlerExternalViewer.Instance.InverseMaskedComponents();
            Assert.False(Cube.GetComponent<MeshRenderer>().enabled);
            // R resets the assembly, showing the cube again.
            Play.Key(KeyCode.R);
            Assert.True(Cube.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void WheelZoomsOutAndBackInAndTopViewLooksDown() {
            Assert.True(Open());
            // The pointer is put over the model's centre before the wheel turns, so the zoom acts
            // around that point.
            Vector3 p = Camera.main.WorldToScreenPoint(Vector3.zero);
            EngineHost.SetMousePosition(new Vector2(p.x, p.y));
            // Distance from the camera to the origin, the cube's centre: it grows when zooming
            // out.
            float Distance() => Vector3.Distance(Camera.main.transform.position, Vector3.zero);
            float first = Distance();
            EngineHost.ScrollMouse(3);   // away from the user zooms out (SolidWorks controls, the default)
            EngineHost.RunFrames(30);
            float zoomedOut = Distance();
            Assert.True(zoomedOut > first);
            EngineHost.ScrollMouse(-3);   // zooming in needs the whole model on screen, as it is now
            EngineHost.RunFrames(30);
            Assert.True(Distance() < zoomedOut);

            // Face 2 is the top view; 300 frames let the camera finish turning.
            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickSubPanelFace(2);
            EngineHost.RunFrames(300);
            // A dot product above 0.99 keeps the view direction within about 8 degrees of straight
            // down.
            Assert.True(Vector3.Dot(Camera.main.transform.forward, Vector3.down) > 0.99f);
        }

        [Fact]
        public void MeasureOfTwoFacesGivesTheirAngleCopiedAndReset() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            // Opening the measure tab turns on the ruler module.
            Assert.True(ControlerExternalViewer.Instance.IsRulerModuleActive());
            var panel = Play.Get<MeasureToolPanelViewExternalViewer>(Tools, "_measureToolPanelViewExternalViewer");
            // With the face filter on, clicks pick faces.
            panel.OnClickFaceFilterToggle(true);
            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickSubPanelFace(1);   // the front and left faces in view
            EngineHost.RunFrames(300);
            // A point on the front face (z = -50), then one on the left face (x = -50); the faces
            // are perpendicular, so the result holds 90.
            Play.ClickOn(new Vector3(10, 10, -50));
            Play.ClickOn(new Vector3(-50, 10, -10));
            var results = Play.Get<TMPro.TMP_InputField>(panel, "_measureResultsTMPInputField");
            Assert.Contains("90", results.text);
            panel.OnClickCopyResults();
            // Copy puts the whole result text in the system clipboard.
            Assert.Equal(results.text, GUIUtility.systemCopyBuffer);
            panel.OnClickReset();
            EngineHost.RunFrames(5);
            Assert.Equal("", results.text);
        }

        /// <summary>
        /// Opens the tools menu on the cutting tab and returns its panel; no section exists until
        /// an axis is chosen.
        /// </summary>
        static CrossSectionPanel OpenCrossSection() {
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnCuttingTab();
            return Play.Get<CrossSectionPanel>(Tools, "_crossSectionPanel");
        }
        /// <summary>
        /// The single cross-section animation of the open page; Single throws when the page holds
        /// none or more than one.
        /// </summary>
        static ModelScene3DCrossSectionAnimation CrossSection => (ModelScene3DCrossSectionAnimation)ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.CrossSection).Single();
        /// <summary>
        /// The shader globals are Vector4 and the conversion keeps x, y and z; SectionPlane is
        /// checked as the plane's normal and SectionPoint as a point on the plane.
        /// </summary>
        static Vector3 SectionPlane => Shader.GetGlobalVector("_SectionPlane");
        static Vector3 SectionPoint => Shader.GetGlobalVector("_SectionPoint");
        static TMPro.TMP_InputField Move(CrossSectionPanel panel) => Play.Get<TMPro.TMP_InputField>(panel, "_InputFieldMoveSection");
        // The kept side of the sliced model, its cut face closed by the cap.
        static Renderer Sliced => GameObject.Find(ModelScene3D.SceneObjects.name + "_sliced")?.GetComponentInChildren<Renderer>();
        // The cube published off the origin: 150 to 250 across, 50 to 150 high, 100 deep.
        bool OpenOffTheOrigin() => Play.Viewer(id: Play.PublishMillimetreCube(_s, 200, 100));
        /// <summary>
        /// Passes when the two directions are within a tenth of a degree; on failure the message
        /// shows both.
        /// </summary>
        static void Along(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Angle(expected, actual) < 0.1f, expected + " expected, " + actual);
        // A field typed in and left (its end-edit event).
        static void TypeIn(Component panel, string field, string text, System.Action endEdit) {
            // Setting text from code does not raise the field's end-edit event, so the handler is
            // called by hand; 60 frames then let the section update.
            Play.Get<TMPro.TMP_InputField>(panel, field).text = text;
            endEdit();
            EngineHost.RunFrames(60);
        }
        // A toggle clicked (its value-changed event).
        static void Tick(Component panel, string field, bool on, System.Action<bool> changed) {
            // The toggle's state is set, then the panel's handler is called with the same value,
            // and 60 frames let the section update.
            Play.Get<UnityEngine.UI.Toggle>(panel, field).isOn = on;
            changed(on);
            EngineHost.RunFrames(60);
        }

        [Fact]
        public void CrossSectionOnAnAxisPlaneMovedTurnedAndInvertedClipsAndSlicesTheModelAndClosingTheToolsClearsItForAVisitor() {
            // Off the origin the cube's bottom sits at y = 50, which the slice check below relies
            // on.
            Assert.True(OpenOffTheOrigin());
            var panel = OpenCrossSection();
            panel.OnSelectAxisCrossSectionValue(1);   // the horizontal plane through the middle of the limits (which hold the origin)
            EngineHost.RunFrames(60);
            // Choosing an axis turns clipping on in the shaders.
            Assert.True(Shader.IsKeywordEnabled("CLIP_PLANE"));
            Along(Vector3.up, SectionPlane);
            float middle = SectionPoint.y;
            // The middle must fall inside the cube's height of 50 to 150, so the plane really cuts
            // it.
            Assert.InRange(middle, 60f, 140f);
            TypeIn(panel, "_InputFieldMoveSection", "20", panel.OnEndEditInputFieldMoveSection);   // 20 lower
            Assert.Equal("20", Move(panel).text);
            // A move of 20 puts the point 20 below the middle: with a middle of 100, at y = 80.
            Assert.Equal(middle - 20, SectionPoint.y, 2);
            Assert.Equal(middle - 20, Sliced.bounds.max.y, 2);   // the part below the plane, its cut face closed
            // The kept part still reaches down to the cube's bottom, 50.
            Assert.Equal(50f, Sliced.bounds.min.y, 2);
            // The cap material closes the cut face.
            Assert.Contains(Sliced.sharedMaterials, m => m.name == "SliceCap");
            TypeIn(panel, "_inputFieldOrientationX", "390", panel.OnEndEditInputFieldCrossSectionOrientationX);   // a whole turn more than 30 degrees
            // 390 is brought back into one turn, 390 - 360 = 30, both in the field and in the
            // animation.
            Assert.Equal("30", Play.Get<TMPro.TMP_InputField>(panel, "_inputFieldOrientationX").text);
            Assert.Equal(30f, CrossSection.m_orientationX);
            // Turning 30 degrees about X tilts the normal 30 degrees away from up.
            Assert.Equal(30f, Vector3.Angle(Vector3.up, SectionPlane), 1);
            Tick(panel, "_inverseCrossSectionToggle", true, _ => panel.OnClickOnInverseCrossSection());
            Assert.True(CrossSection.m_isInversed);
            // Inverting flips the normal, so its angle with up becomes 180 - 30 = 150.
            Assert.Equal(150f, Vector3.Angle(Vector3.up, SectionPlane), 1);   // the other side kept

            // Closing the tools menu, for a visitor, turns clipping off and removes the
            // cross-section animation from the page.
            Tools.OnCLickOnCloseMenuButton();
            EngineHost.RunFrames(10);
            Assert.False(Shader.IsKeywordEnabled("CLIP_PLANE"));
            Assert.False(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.CrossSection));
        }

        [Fact]
        public void CrossSectionPlaneIsDraggedByItsGizmoArrowOrPickedOnAFace() {
            // With the cube at the origin the middle plane is at y = 0, so the move field holds
            // the cut's height negated: a move of -45 puts the cut at y = 45.
            Assert.True(Open());
            var panel = OpenCrossSection();
            panel.OnSelectAxisCrossSectionValue(1);
            EngineHost.RunFrames(60);
            TypeIn(panel, "_InputFieldMoveSection", "-45", panel.OnEndEditInputFieldMoveSection);   // the cut raised above the gizmo's arrow
            // The gizmo's arrow is found by name and its position kept to compare after the drag.
            Vector3 arrow = GameObject.Find("Arrow").transform.position;
            Vector3 a = Camera.main.WorldToScreenPoint(arrow);   // the arrow, dragged up
            // A 50 pixel drag straight up from the arrow's screen point.
            Play.Drag(new Vector2(a.x, a.y), new Vector2(a.x, a.y + 50));
            EngineHost.RunFrames(30);
            // The arrow must rise more than 5 units, and the move field must follow the cut's new
            // height.
            Assert.True(GameObject.Find("Arrow").transform.position.y > arrow.y + 5);
            Assert.Equal(-SectionPoint.y, float.Parse(Move(panel).text), 2);   // the cut where the gizmo is

            // Choosing the plane from a face turns clipping off until a face is clicked.
            panel.OnClickSelectPlan1Button();
            Assert.False(Shader.IsKeywordEnabled("CLIP_PLANE"));   // no cut while the face is being chosen
            Play.ClickOn(new Vector3(10, 10, -50));   // the front face
            EngineHost.RunFrames(30);
            Assert.True(Shader.IsKeywordEnabled("CLIP_PLANE"));
            // The front face's normal points to -z, so the plane faces back, through the clicked
            // point (10, 10, -50).
            Along(Vector3.back, SectionPlane);
            Assert.Equal(10f, SectionPoint.x, 2);
            Assert.Equal(10f, SectionPoint.y, 2);
            Assert.Equal(-50f, SectionPoint.z, 2);   // on the face: the move before left behind
            // A picked face starts a new move at 0, leaving the -45 and the drag behind.
            Assert.Equal("0", Move(panel).text);
        }

        [Fact]
        public void CrossSectionMoveStepStartsFromZeroOnANewAxisAndAClearedFieldCountsAsZero() {
            Assert.True(Open());
            var panel = OpenCrossSection();
            panel.OnSelectAxisCrossSectionValue(1);
            EngineHost.RunFrames(60);
            TypeIn(panel, "_InputFieldMoveSection", "20", panel.OnEndEditInputFieldMoveSection);
            panel.OnSelectAxisCrossSectionValue(2);   // a new axis: the section back through the middle, its move at 0
            EngineHost.RunFrames(60);
            // The step button adds 1 to a move of 0, giving "1" rather than 21.
            panel.OnClickButtonMoveSection(1);   // one step from there
            EngineHost.RunFrames(60);
            Assert.Equal("1", Move(panel).text);
            // An empty orientation counts as 0 degrees and is written back into the field.
            TypeIn(panel, "_inputFieldOrientationX", "", panel.OnEndEditInputFieldCrossSectionOrientationX);   // the field cleared
            Assert.Equal("0", Play.Get<TMPro.TMP_InputField>(panel, "_inputFieldOrientationX").text);
            Assert.Equal(0f, CrossSection.m_orientationX);
        }

        [Fact]
        public void CrossSectionSecondPlaneRefusedWhenParallelSliceOnlyColourValidateAndReset() {
            Assert.True(OpenOffTheOrigin());
            var panel = OpenCrossSection();
            panel.OnSelectAxisCrossSectionValue(1);   // the first plane horizontal
            EngineHost.RunFrames(60);
            // The second plane starts upright with a forward normal, and no popup is shown.
            Tick(panel, "_secondCuttingToggle", true, panel.OnClickSecondCrossSection);   // the second one upright, across the view
            Assert.Null(Play.ShownPopupMessageId());
            Assert.True(Shader.IsKeywordEnabled("CLIP_TWO_PLANES"));
            Along(Vector3.forward, Shader.GetGlobalVector("_SectionPlane2"));
            panel.OnSelectAxisCrossSection2Value(2);   // the upright plane along the view
            EngineHost.RunFrames(60);
            // Axis 2 gives the second plane a left-pointing normal.
            Along(Vector3.left, Shader.GetGlobalVector("_SectionPlane2"));
            panel.OnSelectAxisCrossSection2Value(1);   // parallel to the first: refused
            EngineHost.RunFrames(5);
            // The shown popup is the parallel-planes refusal, and the second plane keeps axis 2.
            Assert.Equal("INTERNALM3PSYSAZA_ImpossibleToCutOn2ParallelPlanes", Play.ShownPopupMessageId());
            Assert.Equal(2, CrossSection.m_selectedPlan2);

            // Second plane off, then slice only on: slice only sets the two-plane keyword although
            // the second axis is off.
            Tick(panel, "_secondCuttingToggle", false, panel.OnClickSecondCrossSection);
            Tick(panel, "_sliceOnlyToggle", true, _ => panel.OnClickShowSliceOnlyCrossSection());
            Assert.True(Shader.IsKeywordEnabled("CLIP_TWO_PLANES") && CrossSection.m_sectionOnly && !CrossSection.m_secondAxis);
            Tick(panel, "_sliceOnlyToggle", false, _ => panel.OnClickShowSliceOnlyCrossSection());
            // Turning on the section colour uses red when no colour has been chosen.
            Tick(panel, "_useColorCrossSectionSliceToggle", true, _ => panel.OnClickUseColorCrossSection());
            Assert.True(CrossSection.m_sectionColorEnable);
            Assert.Equal(Color.red, CrossSection.m_sectionColor);

            // Validating puts the gizmo away, so no Arrow object is left.
            panel.OnClickValidateOrModifyCrossSection();
            Assert.Null(GameObject.Find("Arrow"));   // the gizmo put away
            panel.OnClickOnResetCrossSection();   // back to the first plane through the middle, without colour
            EngineHost.RunFrames(30);
            Assert.False(Shader.IsKeywordEnabled("CLIP_TWO_PLANES"));
            // After the reset the single plane's normal is forward, not the up of the axis 1
            // chosen earlier.
            Along(Vector3.forward, SectionPlane);
            Assert.False(CrossSection.m_sectionColorEnable);
        }

        [Fact]
        public void ExplodedViewFactorAndChildLevelMoveThePartsInThePage() {
            Assert.True(Play.Viewer(id: Play.PublishThreeParts(_s)));   // Base at 0, Wheel at 150, Axle at 300 along X
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnExplodeTab();
            var panel = Play.Get<ExplodedToolPanelViewExternalViewer>(Tools, "_explodedToolPanelViewExternalViewer");
            Play.Get<UnityEngine.UI.Slider>(panel, "_explodedViewSlider").value = 2;   // twice as far from the model's centre
            panel.UpdateExplodedView();
            EngineHost.RunFrames(60);
            float X(string part) => GameObject.Find(part).transform.position.x;
            // Distances from x = 0 double: Base stays at 0, Wheel goes from 150 to 300, Axle from
            // 300 to 600.
            Assert.Equal(0f, X("Base"), 2);
            Assert.Equal(300f, X("Wheel"), 2);
            Assert.Equal(600f, X("Axle"), 2);
            Assert.Equal("1", Play.Get<TMPro.TextMeshProUGUI>(panel, "_explodedViewLevelMaxText").text);   // the parts are one level below the model
            Play.Get<UnityEngine.UI.Slider>(panel, "_explodedViewLevelSlider").value = 0;   // the model's own level: no part moves
            panel.UpdateExplodedView();
            EngineHost.RunFrames(60);
            // At level 0 the parts are back at 150 and 300.
            Assert.Equal(150f, X("Wheel"), 2);
            Assert.Equal(300f, X("Axle"), 2);
            // Resetting the panel removes the exploded animation from the page.
            panel.ResetExplodedViewUI();
            Assert.False(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.Exploded));
        }

        [Fact]
        public void MoveComponentFieldTranslatesTheSelectedPartAndKeyRPutsItBack() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMoveComponentTab();
            var panel = Play.Get<MoveComponentToolPanelViewExternalViewer>(Tools, "_moveComponentToolPanelViewExternalViewer");
            // Trihedron mode moves the selected part by fields or gizmo handles; the click then
            // selects the cube.
            panel.OnClickTrihedron();
            Play.ClickOn(Vector3.zero);
            Play.Get<TMPro.TMP_InputField>(panel, "_translationX").text = "20";
            // After the text is set, its handler is called directly.
            panel.OnTranslationXValueChanged();
            EngineHost.RunFrames(30);
            // Only a move of more than 1 to the right is checked, not the exact 20.
            Assert.True(Cube.transform.position.x > 1f);
            // R resets the assembly, putting the cube back at x = 0.
            Play.Key(KeyCode.R);
            Assert.Equal(0f, Cube.transform.position.x, 3);
        }

        [Fact]
        public void MoveComponentFreeGrabDragsThePartPressedOnWithTheMouseAndADoubleClickPutsItBack() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMoveComponentTab();   // free grab, the tab's default
            // The press lands on the cube's centre on screen; the view direction is kept to check
            // that the drag does not turn the view.
            Vector3 p = Camera.main.WorldToScreenPoint(Vector3.zero);
            Vector3 forward = Camera.main.transform.forward;
            // A 150 pixel drag to the right, starting on the cube.
            Play.Drag(new Vector2(p.x, p.y), new Vector2(p.x + 150, p.y));
            Assert.Same(Cube, ControlerExternalViewer.Instance.GetSelectionList().Single().GetGameObject());   // selected by the press
            // The dot product with the camera's right axis measures the move along the view's
            // horizontal, which must be over 5 units.
            Assert.True(Vector3.Dot(Cube.transform.position, Camera.main.transform.right) > 5f);   // moved to the right of the view
            // The cube's height is unchanged.
            Assert.Equal(0f, Cube.transform.position.y, 3);
            Assert.Equal(0f, Vector3.Angle(forward, Camera.main.transform.forward), 2);   // the view kept still
            // Two clicks on the moved cube make a double click, which puts it back exactly at the
            // origin.
            Play.ClickOn(Cube.transform.position);
            Play.ClickOn(Cube.transform.position);
            Assert.Equal(Vector3.zero, Cube.transform.position);
        }

        // The entries of one of the settings menu's lists (_positionManagementgPanel, _mesureManagementgPanel, _annotationManagementgPanel).
        static List<BasicElementListSettingMenuExternalView> Entries(string panel) =>
            Play.Rows(Play.Get<AbstractUIPanelExternalViewer>(Play.Ui<SettingsMenuExternalView>("_settingsMenu"), panel));
        /// <summary>
        /// Clicks one entry's remove button, then runs 2 frames so the list can rebuild before it
        /// is read again.
        /// </summary>
        static void RemoveEntry(string panel, int index) {
            Play.Get<UnityEngine.UI.Button>(Entries(panel)[index], "_buttonRemove").onClick.Invoke();
            EngineHost.RunFrames(2);
        }
        /// <summary>
        /// Number of animations of one type in the open page.
        /// </summary>
        static int Count(AnimationType type) => ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(type).Count;

        [Fact]
        public void AnnotationWithItsTextAndColourIsAnchoredOnTheClickedPartListedRemovedAndReset() {
            // Logged in, so the settings menu shows its management lists.
            Assert.True(Play.Viewer(logIn: true, id: Play.PublishMillimetreCube(_s)));
            Play.ShowManagementPanel();
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnAnnotationTab();
            var panel = Play.Get<AnnotationToolPanelViewExternalViewer>(Tools, "_annotationToolPanelViewExternalViewer");
            Play.Get<TMPro.TMP_InputField>(panel, "_annotationMessageInputField").text = "Check this face";
            // The message is taken by the end-edit handler, called by hand after the text is set.
            panel.OnEndEditingMessageAnnotation();
            panel.OnClickOnColorAnnotationButton();
            Play.Get<UIColorPanel>(panel, "_colorPanel").OnClickColorPresetButton(7);   // the blue preset
            // The chosen colour applies only once validated.
            panel.OnClickValidateColor();
            // Position mode on: the next click places the anchor, the one after it the end of its
            // line.
            panel.OnClickPositionAnnotationButton(true);
            Play.ClickOn(new Vector3(10, 10, -50));   // the anchor on the front face
            Play.ClickOn(new Vector3(80, 80, -50));   // the end of its line, beside the part
            EngineHost.RunFrames(10);
            // The two clicks made exactly one annotation animation in the page.
            var anim = (ModelScene3DAnnotationAnimation)ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation).Single();
            Assert.Equal("Check this face", anim.m_message);
            Assert.Equal(Color.blue, anim.m_backgroundColor);
            // The list entry reads the part's name, " - ", then the message.
            Assert.Equal("Cube - Check this face", Play.Get<TMPro.TextMeshProUGUI>(Entries("_annotationManagementgPanel").Single(), "_textContent").text);
            // Removing the entry also removes the animation.
            RemoveEntry("_annotationManagementgPanel", 0);
            Assert.Equal(0, Count(AnimationType.Annotation));
            Assert.Empty(Entries("_annotationManagementgPanel"));

            panel.OnClickReset();   // the message and colour back to their defaults
            Assert.Equal("", Play.Get<TMPro.TMP_InputField>(panel, "_annotationMessageInputField").text);
            Assert.Equal(Color.white, Play.Get<UnityEngine.UI.Button>(panel, "_annotationColorButton").targetGraphic.color);
            // The position toggle can no longer be used after the reset.
            Assert.False(Play.Get<UnityEngine.UI.Toggle>(panel, "_positionAnnotationToggle").interactable);
        }

        // A click on an entry of a drop-down list (the units).
        static void Choose(Component panel, string list, int entry) =>
            Play.Get<List<GenericListElementView>>(Play.Get<GenericListView>(panel, list), "_elements")[entry].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        [Fact]
        public void MoveComponentByTheTrihedronGizmoAndRotationFieldIsListedInThePositionPanelAndRemovedThere() {
            Assert.True(Play.Viewer(logIn: true, id: Play.PublishMillimetreCube(_s)));
            Play.ShowManagementPanel();
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMoveComponentTab();
            var panel = Play.Get<MoveComponentToolPanelViewExternalViewer>(Tools, "_moveComponentToolPanelViewExternalViewer");
            panel.OnClickTrihedron();
            Play.ClickOn(Vector3.zero);
            Choose(panel, "_rotationGenericListView", 1);   // radians
            // 1.5707964 radians is π/2, so the cube turns 90 degrees about Y.
            Play.Get<TMPro.TMP_InputField>(panel, "_rotationY").text = "1.5707964";
            panel.OnRotationYValueChanged();
            EngineHost.RunFrames(5);
            Assert.Equal(90f, Cube.transform.eulerAngles.y, 2);

            // length is a fifth of the cube's depth in front of the camera; the X handle is
            // pressed at 0.7 of it and dragged to 1.2 of it along world X.
            float length = Vector3.Dot(Cube.transform.position - Camera.main.transform.position, Camera.main.transform.forward) * 0.2f;
            Vector3 h = Camera.main.WorldToScreenPoint(Cube.transform.position + Vector3.right * length * 0.7f);   // on the X handle, dragged along it
            Vector3 end = Camera.main.WorldToScreenPoint(Cube.transform.position + Vector3.right * length * 1.2f);
            Play.Drag(new Vector2(h.x, h.y), new Vector2(end.x, end.y));
            EngineHost.RunFrames(5);
            // The drag moves the cube along X by more than 10 and keeps its height.
            Assert.True(Cube.transform.position.x > 10f);
            Assert.Equal(0f, Cube.transform.position.y, 3);
            // The move is listed under the part's name in the position panel.
            Assert.Equal("Cube", Play.Get<TMPro.TextMeshProUGUI>(Entries("_positionManagementgPanel").Single(), "_textContent").text);

            // Removing the entry puts the cube back at the origin and undoes the 90 degree turn.
            RemoveEntry("_positionManagementgPanel", 0);
            Assert.Empty(Entries("_positionManagementgPanel"));
            Assert.Equal(Vector3.zero, Cube.transform.position);   // the part put back
            Assert.Equal(0f, Cube.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void MeasureOfEdgesAndVerticesFollowsTheFiltersUnitsAndDecimals() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            var panel = Play.Get<MeasureToolPanelViewExternalViewer>(Tools, "_measureToolPanelViewExternalViewer");
            var results = Play.Get<TMPro.TMP_InputField>(panel, "_measureResultsTMPInputField");
            // With the edge filter on, clicks pick edges.
            panel.OnClickEdgeFilterButton(true);
            Play.ClickOn(new Vector3(0, 50, -50));   // the top edge of the front face, at its middle
            Play.ClickOn(new Vector3(0, -50, -50));   // its bottom edge
            // The two edges are 100 each, 200 in total, and their middles lie 100 apart, all along
            // Y.
            Assert.Equal("Total length\n200mm\nDistance: 100mm\nDelta X: 0mm\nDelta Y: 100mm\nDelta Z: 0mm", results.text);   // two edges: their lengths and distance
            Choose(panel, "_lengthGenericListView", 4);   // inches
            // Two decimals by default: 200 / 25.4 = 7.874 shows as 7.87, and 100 / 25.4 = 3.937 as
            // 3.94.
            Assert.Equal("Total length\n7.87in\nDistance: 3.94in\nDelta X: 0in\nDelta Y: 3.94in\nDelta Z: 0in", results.text);
            // One more decimal shows 3.937.
            panel.OnClickOnAddDecimalToDecimalNumber();
            Assert.Contains("Distance: 3.937in", results.text);
            Assert.Equal("3", Play.Get<TMPro.TextMeshProUGUI>(panel, "_decimalsTMP").text);

            // The reset empties the results but keeps the inches and three decimals used below.
            panel.OnClickReset();
            EngineHost.RunFrames(5);
            panel.OnClickEdgeFilterButton(false);
            panel.OnClickVertexFilterToggle(true);   // vertices only: an edge's end point
            // A click near the corner (-50, 50, -50) gives that vertex: -50 / 25.4 = -1.9685,
            // shown as -1.969.
            Play.ClickOn(new Vector3(-49.5f, 49.5f, -50));
            Assert.Equal("Vertex position\nX: -1.969in\nY: 1.969in\nZ: -1.969in", results.text);
            // The opposite corner (50, -50, -50) is 100 away on X and Y: √(100² + 100²) = 141.42
            // mm, or 5.568 in.
            Play.ClickOn(new Vector3(49.5f, -49.5f, -50));
            Assert.Equal("Distance two vertice\n5.568in\nDelta X: 3.937in\nDelta Y: 3.937in\nDelta Z: 0in", results.text);   // between two points, on the three axes
        }

        [Fact]
        public void MeasureOfTwoCirclesFromCentreToCentreMinimumOrMaximum() {
            // The cube carries two circles on its front face.
            Assert.True(Play.Viewer(id: Play.PublishMillimetreCubeWithTwoCircles(_s)));
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            var panel = Play.Get<MeasureToolPanelViewExternalViewer>(Tools, "_measureToolPanelViewExternalViewer");
            var results = Play.Get<TMPro.TMP_InputField>(panel, "_measureResultsTMPInputField");
            panel.OnClickEdgeFilterButton(true);
            Play.ClickOn(new Vector3(30, 0, -50));   // on the right circle
            // The right circle: diameter 20, centre at x = 20 on the front face.
            Assert.Equal("Circle diameter\n20mm\nCenter position\nX: 20mm\nY: 0mm\nZ: -50mm", results.text);
            Play.ClickOn(new Vector3(-30, 0, -50));   // on the left one
            // With the left circle's centre at x = -20, the centres are 40 apart.
            Assert.Equal("Distance :\n40mm\nDelta X: 40mm\nDelta Y: 0mm\nDelta Z: 0mm", results.text);   // from centre to centre
            // Entry 1 measures between the circles' nearest points: 40 - 10 - 10 = 20.
            Choose(panel, "_measureArcCircleGenericListView", 1);
            Assert.Equal("Minimum distance :\n20mm", results.text);
            // Entry 2 measures between their farthest points: 40 + 10 + 10 = 60.
            Choose(panel, "_measureArcCircleGenericListView", 2);
            Assert.Equal("Maximum distance :\n60mm", results.text);
        }

        [Fact]
        public void MeasureOfALoggedInUserIsListedInTheMeasurePanelAndRemovedThere() {
            Assert.True(Play.Viewer(logIn: true, id: Play.PublishMillimetreCube(_s)));
            Play.ShowManagementPanel();
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            var panel = Play.Get<MeasureToolPanelViewExternalViewer>(Tools, "_measureToolPanelViewExternalViewer");
            panel.OnClickEdgeFilterButton(true);
            Play.ClickOn(new Vector3(0, 50, -50));   // the top edge of the front face
            // The second click, off the model, places the dimension line, so the result is the
            // edge's own length.
            Play.ClickOn(new Vector3(0, 80, -50));   // its dimension line above it
            Assert.Equal("Straight edge length\n100mm", Play.Get<TMPro.TMP_InputField>(panel, "_measureResultsTMPInputField").text);
            Assert.Equal(1, Count(AnimationType.Ruler));   // kept in the page
            Assert.Single(Entries("_mesureManagementgPanel"));
            // Removing the entry removes the ruler animation too.
            RemoveEntry("_mesureManagementgPanel", 0);
            Assert.Equal(0, Count(AnimationType.Ruler));
            Assert.Empty(Entries("_mesureManagementgPanel"));
        }
    }
}
