// The animation tabs' values (typed, by arrows, by the gizmo's drag), what they do to the part and what is saved.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Editor {
    public class AnimationTabTests {
        /// <summary>
        /// Reads the tab that the animation panel holds in the named field, so a test can call the
        /// tab's handlers as its buttons and fields would.
        /// </summary>
        static T Tab<T>(AnimationPanelViewEditor p, string field) => Play.Get<T>(p, field);

        // Where the gizmo's handle along the axis, standing at the pivot, shows (at 0.6 of its length).
        static Vector3 GizmoHandle(Vector3 pivot, Vector3 axis) {
            Camera cam = Camera.main;
            // The handle's length is 0.2 of the pivot's depth along the camera's view, so it keeps
            // the same size on screen at any distance. For example, a pivot 10 units in front of
            // the camera gives a length of 2, and the handle shows 1.2 along the axis.
            float length = Mathf.Abs(Vector3.Dot(pivot - cam.transform.position, cam.transform.forward)) * 0.2f;
            return cam.WorldToScreenPoint(pivot + axis * length * 0.6f);
        }

        // Drags the gizmo's X handle standing at the pivot 450 pixels to the right in three moves, as a user would with the mouse.
        static void DragGizmoX(Vector3 pivot) {
            Vector3 handle = GizmoHandle(pivot, Vector3.right);
            var from = new Vector2(handle.x, handle.y);
            // The mouse is placed on the handle and pressed before it moves, so the gizmo takes
            // the X handle under it as the one being dragged.
            EngineHost.SetMousePosition(from);
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            // There are three moves of 150 pixels, each followed by a frame, so the drag is seen
            // step by step and not as one jump.
            for (int i = 1; i <= 3; i++) { EngineHost.SetMousePosition(from + new Vector2(150 * i, 0)); EngineHost.RunFrames(1); }
            EngineHost.ReleaseMouseButton(0);
            // Two frames after the release let the gizmo write its final distance into the group
            // before the test reads it.
            EngineHost.RunFrames(2);
        }

        [Fact]
        public void TranslationComesFromTheGizmoDragTheTypedValueAndTheArrows() {
            // The servers exist for this test only and are disposed when it ends.
            using var s = new Servers();
            // If the editor fails to open, the message shows whatever Play.Problems() reports.
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Translation);
            float x0 = Play.Cube.transform.position.x;
            DragGizmoX(Play.Cube.transform.position);
            // Dragging the X handle must also switch the group to the global X mode, not only
            // change the distance.
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.XGLOBAL, panel.CurrentGroup.m_editorsAxe.m_transMode);
            Assert.True(panel.CurrentGroup.m_editorsAxe.m_distance > 0, "dragged " + panel.CurrentGroup.m_editorsAxe.m_distance);

            var tab = Tab<TranslationAnimationTabViewEditor>(panel, "TranslationTabViewEditor");
            // Typed values and arrow steps are in the user's unit of measure, and the group stores
            // them multiplied by this factor.
            float factor = ControlerEditor.Instance.GetFactorCurrentUnitMeasure();
            tab.OnValidateTranslationDistance("3");
            tab.OnClickArrowTranslationDistance(1);
            // The value is 3 typed, then 1 more from the arrow, so 4, stored as 4 × factor. It is
            // compared to 3 decimal places.
            Assert.Equal(4 * factor, panel.CurrentGroup.m_editorsAxe.m_distance, 3);
            // The field shows the value in the user's unit, "4", not the stored one.
            Assert.Equal("4", Play.Get<TMPro.TMP_InputField>(tab, "InputFieldValueTranslation").text);
            EngineHost.RunFrames(3);
            // The cube is compared with its start before the drag, so the drag's distance has been
            // replaced by the typed value and not added to it.
            Assert.Equal(x0 + 4 * factor, Play.Cube.transform.position.x, 3);   // shown at the group's end
            Play.Validate();
            // The invariant culture writes the number with a decimal point on any machine, as the
            // saved XML does.
            Assert.Contains("<m_distance>" + (4 * factor).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</m_distance>", Play.ServerScene3D());
        }

        [Fact]
        public void RotationTurnsThePartAroundTheChosenAxis() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Rotation);
            Quaternion r0 = Play.Cube.transform.rotation;
            // A click on the gizmo's Y handle, without dragging, chooses the axis.
            ClickAt(GizmoHandle(Play.Cube.transform.position, Vector3.up));   // the gizmo's Y handle
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.YGLOBAL, panel.CurrentGroup.m_editorsAxe.m_transMode);
            var tab = Tab<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            tab.OnValueChangRotationAngle("80");
            tab.OnClickArrowRotationAngle(10);
            // The value is 80 typed plus a 10 arrow step, so 90 degrees. It is stored as given,
            // with no unit factor, unlike the translation.
            Assert.Equal(90f, panel.CurrentGroup.m_editorsAxe.m_distance);
            EngineHost.RunFrames(3);
            // Quaternion.Angle measures in degrees, so the cube's rotation must be within about
            // 0.1 degree of its start turned 90 degrees about world Y.
            Assert.Equal(0f, Quaternion.Angle(Quaternion.AngleAxis(90, Vector3.up) * r0, Play.Cube.transform.rotation), 1);   // a quarter turn about Y
            Play.Validate();
            Assert.Contains("<_animationType>Rotation</_animationType>", Play.ServerScene3D());
        }

        [Fact]
        public void APersonalisedRotationAxisIsPickedOnThePartsFace() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Rotation);
            var tab = Tab<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            tab.OnClickTogglePersonalizedAxis();
            Vector3 at = Camera.main.WorldToScreenPoint(Play.Cube.transform.TransformPoint(new Vector3(0.03f, 0f, 0f)));   // on the face seen, off its centre
            // The same ray the editor casts must hit the cube: its hit point and normal are the
            // reference for the axis and the turn checked below.
            Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(at), out RaycastHit onFace));
            EngineHost.SetMousePosition(new Vector2(at.x, at.y));
            EngineHost.RunFrames(2);                                       // the temporary axis follows the mouse
            // While the mouse is over the face, a DynamicCircle shows under the cube before
            // anything is clicked.
            Assert.NotNull(GameObject.Find("SceneObjects/0/Cube/DynamicCircle"));
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(0);
            EngineHost.RunFrames(2);
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.LOCALAXE, panel.CurrentGroup.m_editorsAxe.m_transMode);
            // A zero cross product means the axis is parallel to the normal, pointing either way
            // along it.
            Assert.Equal(0f, Vector3.Cross(panel.CurrentGroup.m_editorsAxe.m_AxisOrientation, onFace.normal).magnitude, 3);   // along the face's normal

            tab.OnValueChangRotationAngle("90");
            EngineHost.RunFrames(3);
            Vector3 centre = Play.Cube.transform.position;                 // turned a quarter around the picked line, not around its own centre
            // The checks take the cube's centre to start at the world origin and the face normal
            // to lie along Z. The radius is then the distance from the centre to the picked line.
            float radius = new Vector2(onFace.point.x, onFace.point.y).magnitude;
            // A quarter turn moves a point at distance r from the axis along a chord of r·√2. For
            // example, r = 0.03 gives about 0.042 from the origin.
            Assert.Equal(radius * Mathf.Sqrt(2), centre.magnitude, 3);
            // The centre stays at its distance r from the picked line.
            Assert.Equal(radius, Vector2.Distance(new Vector2(centre.x, centre.y), new Vector2(onFace.point.x, onFace.point.y)), 3);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void AlphaBlinkExplodedAndCrossSectionGroupsKeepTheirValues() {
            using var s = new Servers();
            // A three-part model is published as a file and opened; it holds the wheel and the
            // axle used below.
            Assert.True(Play.OpenStepEditor(Play.PublishThreeParts(s, asFile: true)), Play.Problems());
            GameObject wheel = GameObject.Find("Wheel"), axle = GameObject.Find("Axle");
            // The first group is an alpha group over the wheel and the axle.
            var panel = Play.Animate(AnimationType.Alpha, wheel, axle);
            var alpha = Tab<AlphaAnimationTabViewEditor>(panel, "AlphaTabViewEditor");
            alpha.OnValidateAlphaValue("35");
            alpha.OnClickArrowAlphaValue(5);
            // The value is 35 typed plus a 5 arrow step, so 40. The test expects this to give an
            // alpha of 0.6, which fits alpha = 1 − value/100.
            Assert.Equal(0.6f, panel.CurrentGroup.m_color.a, 3);

            // Each AddGroup call makes a new current group, and the mode clicked next applies to
            // that group only. The earlier groups keep their values, as the saved XML checks at
            // the end.
            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.BlinkColor);
            var blink = Tab<BlinkAnimationTabViewEditor>(panel, "BlinkTabViewEditor");
            blink.OnClickColorBlinkButton();
            var colour = Play.Get<UIColorPanel>(blink, "ColorPanel");
            colour.OnCLickSwitchTab(1);                            // the RGB tab clicked, red, green and blue typed in
            var rgb = Play.Get<GameObject>(colour, "RVBTab").GetComponent<UIRVBTab>();
            Play.Type(rgb, "RougeInputField", "255");
            Play.Type(rgb, "VertInputField", "0");
            Play.Type(rgb, "BleuInputField", "128");
            // SetRGBA reads the three typed fields into the colour, then the blink tab's
            // validation takes it into the group.
            rgb.SetRGBA();
            blink.OnClickValidateColorBlink();
            // For example, 128 gives 128/256 = 0.5 and 255 gives about 0.996, so full red is not
            // stored as 1.
            Assert.Equal(new Vector4(255, 0, 128, 255) / 256f, (Vector4)panel.CurrentGroup.m_color);   // the fields count in 256ths

            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.Exploded);
            panel.OnClickDeleteAllSelectedObject();               // the parts the new group took over removed, the assembly added
            // The assembly's root node is clicked, then added to the exploded group, so every part
            // under it moves.
            Play.ClickNode(GameObject.Find("SceneObjects/0"));
            panel.OnClickOnAddSelectedObjectToAnimationSelectedObject();
            var exploded = Tab<ExplodedViewAnimationViewEditor>(panel, "ExplodedTabViewEditor");
            Vector3 a0 = axle.transform.position;
            // The main value is stored as the group's distance exactly as given.
            exploded.OnChangeMainValue(2.5f);
            Assert.Equal(2.5f, panel.CurrentGroup.m_editorsAxe.m_distance);
            EngineHost.RunFrames(3);
            // Three frames after the change, the axle is more than 1 unit from where it was
            // before.
            Assert.True(Vector3.Distance(a0, axle.transform.position) > 1f, "axle at " + axle.transform.position);   // the parts move apart

            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.CrossSection);
            var cut = Tab<CrossSectionAnimationViewEditor>(panel, "CrossSectionTabViewEditor");
            Play.Get<Toggle>(cut, "YAxis").isOn = true;     // the toggle clicked, then its handler
            cut.OnClickYAxis();
            // The slider is at 0.25, and three frames let the cut be drawn.
            cut.SetSliderValue(0.25f);
            EngineHost.RunFrames(3);
            // The Y toggle sets the group's local orientation to exactly up.
            Assert.Equal(Vector3.up, panel.CurrentGroup.m_editorsAxe.m_LocalOrientation);
            Assert.True(Shader.IsKeywordEnabled("CLIP_PLANE"));                  // the model is cut
            // The global section plane may differ from up by less than 0.1 degree.
            Assert.True(Vector3.Angle(Vector3.up, Shader.GetGlobalVector("_SectionPlane")) < 0.1f, "plane " + Shader.GetGlobalVector("_SectionPlane"));
            Play.Validate();
            string xml = Play.ServerScene3D();
            // Each of the four types is looked for in the one saved scene, so no later group has
            // replaced an earlier one.
            foreach (string type in new[] { "Alpha", "BlinkColor", "Exploded", "CrossSection" })
                Assert.Contains("<_animationType>" + type + "</_animationType>", xml);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void ABlinkShorterThanASecondBlinksOnce() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.BlinkColor);
            // The duration is validated as text, like the other tab fields, and parsed into the
            // group.
            Tab<BlinkAnimationTabViewEditor>(panel, "BlinkTabViewEditor").OnValidateDuration("0.5");
            Assert.Equal(0.5f, panel.CurrentGroup.m_duration);
            EngineHost.RunFrames(3);
            Play.Validate();
            string xml = Play.ServerScene3D();
            // A half-second group is saved as one blink: two loops of 0.25 s, going there and
            // back.
            Assert.Contains("<Duration>0.25</Duration>", xml);      // there and back once, each half of the group's time
            Assert.Contains("<LoopCount>2</LoopCount>", xml);
        }

        // A click where the screen point is (the mouse moved there first, as a user's hand does).
        static void ClickAt(Vector3 screen) {
            EngineHost.SetMousePosition(new Vector2(screen.x, screen.y));
            // One frame passes between the move and the press, so the editor sees the mouse over
            // the point before the button goes down.
            EngineHost.RunFrames(1);
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(0);
            // Two frames after the release let the click's result be applied before the test reads
            // it.
            EngineHost.RunFrames(2);
        }

        [Fact]
        public void ARulerIsPickedBetweenTwoPointsOfThePartThenShiftedWithTheMouse() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // Unlike the AnimateCube tests, the ruler is started from the animation panel itself.
            // The cube is only linked once its points are clicked.
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Ruler);
            var tab = Tab<RulerAnimationTabViewEditor>(panel, "RulerTabViewEditor");
            // Picking starts here. The next clicks in the 3D view go to the ruler rather than to
            // the selection.
            tab.OnClickButtonPickLine(true);
            Vector3 centre = Camera.main.WorldToScreenPoint(Play.Cube.GetComponent<Renderer>().bounds.center);
            // The first two clicks are 20 pixels either side of the cube's centre on screen, so
            // both land on the cube and make a ruler between two points.
            ClickAt(centre + new Vector3(-20, 0, 0));
            ClickAt(centre + new Vector3(20, 0, 0));
            Assert.Equal(RulerPreview.RulerType.BetweenPoints, panel.CurrentGroup.m_infos.m_rulerType);
            Assert.Equal("0/Cube", panel.CurrentGroup.m_editorsAxe.m_gameObjectLinked);
            Assert.NotNull(Object.FindObjectOfType<RulerPreview>());      // the ruler follows the mouse until the third click
            // The third click, 120 pixels above, sets how far the ruler is shifted from the
            // measured line. It also ends the picking.
            ClickAt(centre + new Vector3(0, 120, 0));
            Assert.False(tab.IsLocked3DSelection);
            // The shift is kept as the line's end point and is not zero after the third click.
            Assert.True(panel.CurrentGroup.m_infos.m_lineEndPoint.Value.magnitude > 0);
            Play.Validate();
            string xml = Play.ServerScene3D();
            Assert.Contains("<_animationType>Ruler</_animationType>", xml);
            Assert.Contains("BetweenPoints", xml);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void ARulerKeepsItsSecondPartWhenTheStepIsRestoredFromItsBackup() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Ruler);
            // The same three clicks as in the previous test make a ruler whose two points are both
            // on the cube.
            Tab<RulerAnimationTabViewEditor>(panel, "RulerTabViewEditor").OnClickButtonPickLine(true);
            Vector3 centre = Camera.main.WorldToScreenPoint(Play.Cube.GetComponent<Renderer>().bounds.center);
            ClickAt(centre + new Vector3(-20, 0, 0));
            ClickAt(centre + new Vector3(20, 0, 0));
            ClickAt(centre + new Vector3(0, 120, 0));
            // Both points are on the cube, so the second linked object is the cube too.
            Assert.Equal("0/Cube", panel.CurrentGroup.m_editorsAxe.m_secondGameObjectLinked);
            Play.Validate();                                       // the step backed up as saved
            ControlerEditor.Instance.RestoreCurrentPoi();          // changes cancelled: the step comes back from its backup
            Play.UntilSettled();
            // This second validation saves the step as it came back from its backup. The check
            // below is on that version.
            Play.Validate();
            Assert.Contains("<m_secondGameObjectLinked>0/Cube</m_secondGameObjectLinked>", Play.ServerScene3D());
        }

        // Edges are picked on models in millimetres (as converted ones are): the edge filter ticked in the external viewer's measure
        // panel, which keeps it in PlayerPrefs (the editor has none: without it an edge under the mouse gives no direction), then at
        // the next start the step editor on a new player of the cube so made, the model's edges shown (key E).
        static bool OpenOnACubeInMillimetresWithItsEdges() {
            // This is false if the external viewer does not open, or if any later step fails.
            if (!Play.Viewer()) return false;
            var tools = Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");
            tools.OnClickOnOpenMenuButton();
            tools.OnClickOnMeasureTab();
            // Passing true sets the edge filter on.
            Play.Get<MeasureToolPanelViewExternalViewer>(tools, "_measureToolPanelViewExternalViewer").OnClickEdgeFilterButton(true);
            // This is a new start of the step editor on a millimetre cube, which then reads the
            // filter that was kept.
            if (!Play.OpenStepEditor(Play.CubeMeshInMillimetres(), nextStart: true)) return false;
            Play.Key(KeyCode.E);
            // The result is true only once the editor reports its edges shown.
            return Play.UntilSettled(() => ControlerEditor.Instance.IsShowEgde());
        }

        // Where the vertical edge of the part nearest the camera (its middle, in the world) shows, just inside it on a face; the mouse
        // comes there from the face's middle, as a hand moves (the face's hit is what the tabs keep for the part and the orientation).
        static Vector3 OverTheNearestVerticalEdge(GameObject part, out Vector3 edge) {
            Vector3 centre = part.transform.position;
            // The four corners at ±50 local units in X and Z, at mid height, are the middles of
            // the cube's vertical edges. The one nearest the camera is kept.
            edge = new[] { new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(-1, 0, -1) }
                .Select(c => part.transform.TransformPoint(c * 50))
                .OrderBy(p => Vector3.Distance(p, Camera.main.transform.position)).First();
            Vector3 middle = Camera.main.WorldToScreenPoint(centre);
            // The mouse first rests on the face's middle for two frames, so the face is hit before
            // the mouse reaches the edge.
            EngineHost.SetMousePosition(new Vector2(middle.x, middle.y));
            EngineHost.RunFrames(2);
            // The point is moved 0.002 of the way from the edge to the centre. On a cube with
            // corners at ±50 this is about 0.14 units, just inside the face.
            return Camera.main.WorldToScreenPoint(Vector3.Lerp(edge, centre, 0.002f));
        }

        [Fact]
        public void APersonalisedRotationAxisIsPickedOnAnEdgeOfAPartInMillimetres() {
            using var s = new Servers();
            Assert.True(OpenOnACubeInMillimetresWithItsEdges(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Rotation);
            var tab = Tab<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            tab.OnClickTogglePersonalizedAxis();
            // The returned point is clicked, and the edge's middle in the world is kept for the
            // checks below.
            ClickAt(OverTheNearestVerticalEdge(Play.Cube, out Vector3 edge));
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.LOCALAXE, panel.CurrentGroup.m_editorsAxe.m_transMode);
            // This edge is vertical, so the axis must be parallel to world up.
            Assert.Equal(0f, Vector3.Cross(panel.CurrentGroup.m_editorsAxe.m_AxisOrientation, Vector3.up).magnitude, 3);   // along the edge

            tab.OnValueChangRotationAngle("180");
            EngineHost.RunFrames(3);
            Vector3 centre = Play.Cube.transform.position;                 // turned half around the edge: its centre mirrored across it
            // The check takes the cube's centre to start at the world origin. Mirroring it across
            // the edge then gives twice the edge's X and Z, compared to one decimal.
            Assert.Equal(2 * edge.x, centre.x, 1);
            Assert.Equal(2 * edge.z, centre.z, 1);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void ARulerIsPickedOnAnEdgeOfAPartInMillimetresThenShiftedWithTheMouse() {
            using var s = new Servers();
            Assert.True(OpenOnACubeInMillimetresWithItsEdges(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Ruler);
            var tab = Tab<RulerAnimationTabViewEditor>(panel, "RulerTabViewEditor");
            tab.OnClickButtonPickLine(true);
            ClickAt(OverTheNearestVerticalEdge(Play.Cube, out Vector3 edge));
            // A click over an edge makes an edge ruler, not a ruler between two points.
            Assert.Equal(RulerPreview.RulerType.LineEdge, panel.CurrentGroup.m_infos.m_rulerType);   // the edge's length
            // The edge's two ends are 100 apart, which is the cube's side in millimetres. It is
            // compared to 2 decimals.
            Assert.Equal(100f, Vector3.Distance(panel.CurrentGroup.m_infos.m_lineStartPoint.Value, panel.CurrentGroup.m_infos.m_secondLineStartPoint.Value), 2);
            Assert.NotNull(Object.FindObjectOfType<RulerPreview>());      // the ruler follows the mouse until the next click
            // The point lies further out than the edge along X, by 0.8 of the edge's X.
            Vector3 outside = edge + edge.x * 0.8f * Vector3.right;
            // The point is clicked where it shows on screen.
            Play.ClickOn(outside);
            Assert.False(tab.IsLocked3DSelection);
            Vector3 shift = panel.CurrentGroup.m_infos.m_lineEndPoint.Value;  // across the edge, in the face's plane
            // The shift's X must equal the distance from the edge to the clicked point, to 0
            // decimals.
            Assert.Equal(outside.x - edge.x, shift.x, 0);
            // The shift has nothing along Y or Z, to 1 decimal, so it stays across the edge in the
            // face's plane.
            Assert.Equal(0f, new Vector2(shift.y, shift.z).magnitude, 1);
            Play.Validate();
            Assert.Contains("<m_rulerType>LineEdge</m_rulerType>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void ACrossSectionOnAPersonalisedPlaneFollowsTheGizmo() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.CrossSection);
            var cut = Tab<CrossSectionAnimationViewEditor>(panel, "CrossSectionTabViewEditor");
            Play.Get<Toggle>(cut, "PersonalizedAxis").isOn = true;      // the toggle clicked, then its handler
            // Choosing a personalised plane creates the object that is looked up by name below.
            cut.OnClickOnPersoAxis();
            GameObject plane = GameObject.Find("persoPointAndAxisGameObject");
            Assert.NotNull(plane);
            float x0 = panel.CurrentGroup.m_editorsAxe.m_LocalPosition.x;
            // The plane is dragged by the X handle of its own gizmo, at its own position.
            DragGizmoX(plane.transform.position);
            // The plane must have moved more than 0.01 along X from the group's stored position
            // before the drag.
            Assert.True(plane.transform.position.x > x0 + 0.01f, "plane at " + plane.transform.position.x);
            Assert.True(plane.transform.position.x <= 0.05f + 1e-4f);  // kept inside the model's bounds
            // The group's position follows the plane after the drag.
            Assert.Equal(plane.transform.position, panel.CurrentGroup.m_editorsAxe.m_LocalPosition);
            // The plane's position is kept in world terms, not on a local axis.
            Assert.False(panel.CurrentGroup.m_editorsAxe.m_isLocalAxis);
            Play.Validate();
            Assert.Contains("<_animationType>CrossSection</_animationType>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void AnAnnotationIsCreatedOnTheServerAndKeepsItsText() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Annotation);
            // The test waits until the group's message is no longer empty before using the tab, as
            // a sign that the annotation has been created.
            Assert.True(Play.UntilSettled(() => panel.CurrentGroup.m_infos.m_message != ""), Play.Problems());
            var tab = Tab<AnnotationAnimationTabViewEditor>(panel, "AnnotationTabViewEditor");
            tab.OnChangeTextMessage("Handle with care");

            tab.OnClickButtonPickLine(true);                       // the line: a point on the cube, then where the label goes
            // Picking locks the 3D selection until the line is finished.
            Assert.True(tab.IsLocked3DSelection);
            // The first click, on the cube, sets the line's start and links the annotation to the
            // cube.
            Play.ClickOn(Play.Cube);
            Vector3 label = Camera.main.WorldToScreenPoint(Play.Cube.transform.position) + new Vector3(200, 150, 0);
            EngineHost.SetMousePosition(new Vector2(label.x, label.y));
            EngineHost.RunFrames(1);                               // the line drawn from the point to the mouse
            // The line's second point must follow the mouse before any click, to within 1 pixel on
            // screen.
            Vector3 end = Camera.main.WorldToScreenPoint(Play.Cube.GetComponentInChildren<LineRenderer>().GetPosition(1));
            Assert.True(Vector2.Distance(label, end) < 1, "line's end at " + end);
            // The second click fixes the label where the mouse is and ends the picking.
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(0);
            EngineHost.RunFrames(2);
            Assert.Equal("0/Cube", panel.CurrentGroup.m_editorsAxe.m_gameObjectLinked);
            Assert.True(panel.CurrentGroup.m_infos.m_lineStartPoint.HasValue && panel.CurrentGroup.m_infos.m_lineEndPoint.HasValue);
            Assert.False(tab.IsLocked3DSelection);
            // The cube's metadata is added to the message, and the server must save it together
            // with the typed text.
            tab.OnClickButtonInsertMetadata();                     // the cube's metadata from Assembly.xml
            Play.Validate();
            // The annotations are read from the first step of the server's sequence, as well as
            // from the saved scene.
            var annotations = Play.ServerSequence()["steps"][0]["annotations"];
            Assert.Contains(annotations, a => a.ToString().Contains("Handle with care") && a.ToString().Contains("Part number : CUBE-001"));
            Assert.Contains("<m_lineEndPoint><x>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void AnAnnotationGetsABackgroundColourAndAMediaOfItsStep() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Media);
            // The file dialog's answer is set before the button is clicked, so adding a media
            // picks this image with no user.
            EngineHost.SetFileDialogAnswer(System.IO.Path.Combine(EngineHost.RepoRoot, "stubs/Backend/seed/files/thumbnail.png"));
            Play.Get<MediaPanelViewEditor>(Play.Properties, "_MediaPanel").OnClickAddNewMedia();
            // The media is added to the current step once the server replies. The wait ends when
            // the step has exactly one media.
            Assert.True(Play.UntilSettled(() => ModelEditor.Instance.Scene.CurrentPOI._medias.Count == 1), Play.Problems());
            string media = ModelEditor.Instance.Scene.CurrentPOI._medias[0]._id;

            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Annotation);
            Assert.True(Play.UntilSettled(() => panel.CurrentGroup.m_infos.m_message != ""), Play.Problems());
            var tab = Tab<AnnotationAnimationTabViewEditor>(panel, "AnnotationTabViewEditor");
            tab.OnClickColorAnnotationBackground();
            // A preset is clicked in the colour panel that the background button opened.
            Play.Get<UIColorPanel>(tab, "ColorPanel").OnClickColorPresetButton(Color.green);
            Assert.Equal(new Color(0f, 1f, 0f, 0.8f), panel.CurrentGroup.m_infos.m_backgroundColor);   // shown see-through while choosing
            tab.OnClickValidateColorBackground();
            // On validation, the colour is kept with full alpha.
            Assert.Equal(Color.green, panel.CurrentGroup.m_infos.m_backgroundColor);

            tab.OnClickOpenMediaAttached();                        // the step's medias to choose from
            var chooser = Play.Get<MediaChooserAnnotationPanelViewEditor>(tab, "MediaChooserPanel");
            // Single() also checks that the chooser lists exactly one media, the one added above.
            Play.Get<System.Collections.Generic.List<MediaElementAnnotation>>(chooser, "_mediaElements").Single().OnClickOnMedia();
            tab.OnClickValidateMediaChosser();
            // The group links only the chosen media, by its id.
            Assert.Equal(new[] { media }, panel.CurrentGroup.m_infos.m_linkedMedias);
            Play.Validate();
            Assert.Contains("<m_linkedMedias><string>" + media + "</string></m_linkedMedias>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
