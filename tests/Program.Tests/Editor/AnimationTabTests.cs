// Issue 13, job 5: the animation tabs' values (typed, by arrows, by the gizmo's drag), what they do to the part and what is saved.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Editor {
    public class AnimationTabTests {
        static T Tab<T>(AnimationPanelViewEditor p, string field) => Play.Get<T>(p, field);

        // Drags the gizmo's X handle of the cube 450 pixels to the right in three moves, as a user would with the mouse.
        static void DragGizmoX() {
            Camera cam = Camera.main;
            Vector3 pivot = Play.Cube.transform.position;
            float length = Mathf.Abs(Vector3.Dot(pivot - cam.transform.position, cam.transform.forward)) * 0.2f;
            Vector3 handle = cam.WorldToScreenPoint(pivot + Vector3.right * length * 0.6f);
            var from = new Vector2(handle.x, handle.y);
            EngineHost.SetMousePosition(from);
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            for (int i = 1; i <= 3; i++) { EngineHost.SetMousePosition(from + new Vector2(150 * i, 0)); EngineHost.RunFrames(1); }
            EngineHost.ReleaseMouseButton(0);
            EngineHost.RunFrames(2);
        }

        [Fact]
        public void TranslationComesFromTheGizmoDragTheTypedValueAndTheArrows() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Translation);
            float x0 = Play.Cube.transform.position.x;
            DragGizmoX();
            Assert.Equal(ModelScene3DEditorAxe.TranslationMode.XGLOBAL, panel.CurrentGroup.m_editorsAxe.m_transMode);
            Assert.True(panel.CurrentGroup.m_editorsAxe.m_distance > 0, "dragged " + panel.CurrentGroup.m_editorsAxe.m_distance);

            var tab = Tab<TranslationAnimationTabViewEditor>(panel, "TranslationTabViewEditor");
            float factor = ControlerEditor.Instance.GetFactorCurrentUnitMeasure();
            tab.OnValidateTranslationDistance("3");
            tab.OnClickArrowTranslationDistance(1);
            Assert.Equal(4 * factor, panel.CurrentGroup.m_editorsAxe.m_distance, 3);
            Assert.Equal("4", Play.Get<TMPro.TMP_InputField>(tab, "InputFieldValueTranslation").text);
            EngineHost.RunFrames(3);
            Assert.Equal(x0 + 4 * factor, Play.Cube.transform.position.x, 3);   // shown at the group's end
            Play.Validate();
            Assert.Contains("<m_distance>" + (4 * factor).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</m_distance>", Play.ServerScene3D());
        }

        [Fact]
        public void RotationTurnsThePartAroundTheChosenAxis() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Rotation);
            panel.OnSelectAxisUI(ModelScene3DEditorAxe.TranslationMode.YGLOBAL);
            var tab = Tab<RotationAnimationTabViewEditor>(panel, "RotationTabViewEditor");
            tab.OnValueChangRotationAngle("80");
            tab.OnClickArrowRotationAngle(10);
            Assert.Equal(90f, panel.CurrentGroup.m_editorsAxe.m_distance);
            EngineHost.RunFrames(3);
            Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, Play.Cube.transform.rotation), 1);
            Play.Validate();
            Assert.Contains("<_animationType>Rotation</_animationType>", Play.ServerScene3D());
        }

        [Fact]
        public void AlphaBlinkExplodedAndCrossSectionGroupsKeepTheirValues() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            var panel = Play.AnimateCube(AnimationType.Alpha);
            var alpha = Tab<AlphaAnimationTabViewEditor>(panel, "AlphaTabViewEditor");
            alpha.OnValidateAlphaValue("35");
            alpha.OnClickArrowAlphaValue(5);
            Assert.Equal(0.6f, panel.CurrentGroup.m_color.a, 3);

            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.BlinkColor);
            var blink = Tab<BlinkAnimationTabViewEditor>(panel, "BlinkTabViewEditor");
            blink.OnClickColorBlinkButton();
            Play.Get<UIColorPanel>(blink, "ColorPanel").OnClickColorPresetButton(Color.red);
            blink.OnClickValidateColorBlink();
            Assert.Equal(Color.red, panel.CurrentGroup.m_color);

            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.Exploded);
            Tab<ExplodedViewAnimationViewEditor>(panel, "ExplodedTabViewEditor").OnChangeMainValue(2.5f);
            Assert.Equal(2.5f, panel.CurrentGroup.m_editorsAxe.m_distance);

            panel.AddGroup();
            panel.OnClickMode((int)AnimationType.CrossSection);
            var cut = Tab<CrossSectionAnimationViewEditor>(panel, "CrossSectionTabViewEditor");
            Play.Get<Toggle>(cut, "YAxis").isOn = true;     // the toggle clicked, then its handler
            cut.OnClickYAxis();
            cut.SetSliderValue(0.25f);
            Assert.Equal(Vector3.up, panel.CurrentGroup.m_editorsAxe.m_LocalOrientation);
            Play.Validate();
            string xml = Play.ServerScene3D();
            foreach (string type in new[] { "Alpha", "BlinkColor", "Exploded", "CrossSection" })
                Assert.Contains("<_animationType>" + type + "</_animationType>", xml);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void AnAnnotationIsCreatedOnTheServerAndKeepsItsText() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.Properties.OnClickOpenPanel((int)PropertyManagerViewEditor.Panel.Animation);
            var panel = Play.Properties.AnimationPanel;
            panel.OnClickMode((int)AnimationType.Annotation);
            Assert.True(Play.Until(() => Play.Settled && panel.CurrentGroup.m_infos.m_message != ""), Play.Problems());
            var tab = Tab<AnnotationAnimationTabViewEditor>(panel, "AnnotationTabViewEditor");
            tab.OnChangeTextMessage("Handle with care");

            tab.OnClickButtonPickLine(true);                       // the line: a point on the cube, then where the label goes
            Assert.True(tab.IsLocked3DSelection);
            Play.ClickOn(Play.Cube);
            Vector3 label = Camera.main.WorldToScreenPoint(Play.Cube.transform.position) + new Vector3(200, 150, 0);
            EngineHost.SetMousePosition(new Vector2(label.x, label.y));
            EngineHost.PressMouseButton(0);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(0);
            EngineHost.RunFrames(2);
            Assert.Equal("0/Cube", panel.CurrentGroup.m_editorsAxe.m_gameObjectLinked);
            Assert.True(panel.CurrentGroup.m_infos.m_lineStartPoint.HasValue && panel.CurrentGroup.m_infos.m_lineEndPoint.HasValue);
            Assert.False(tab.IsLocked3DSelection);
            tab.OnClickButtonInsertMetadata();                     // the cube's metadata from Assembly.xml
            Play.Validate();
            var annotations = Play.ServerSequence()["steps"][0]["annotations"];
            Assert.Contains(annotations, a => a.ToString().Contains("Handle with care") && a.ToString().Contains("Part number : CUBE-001"));
            Assert.Contains("<m_lineEndPoint><x>", Play.ServerScene3D());
            Assert.Empty(EngineHost.LoggedExceptions);
        }
    }
}
