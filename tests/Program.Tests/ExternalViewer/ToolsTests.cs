// External viewer: selection, isolation, camera navigation and the 3D tools on the sample cube (published in millimetres: 100 wide, at the origin).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    public class ToolsTests : IClassFixture<Servers> {
        readonly Servers _s;
        public ToolsTests(Servers s) { _s = s; }
        bool Open() => Play.Viewer(id: Play.PublishMillimetreCube(_s));

        static GameObject Cube => GameObject.Find("Cube");
        static int Selected => ControlerExternalViewer.Instance.GetSelectionList().Count;
        static ToolsMenuViewExternalViewer Tools => Play.Ui<ToolsMenuViewExternalViewer>("_toolsMenuViewExternalViewer");

        [Fact]
        public void ClickSelectsCtrlClickUnselectsAndRightClickOpensThePopup() {
            Assert.True(Open());
            Play.ClickOn(Vector3.zero);
            Assert.Equal(1, Selected);
            Assert.Same(Cube, ControlerExternalViewer.Instance.GetSelectionList()[0].GetGameObject());
            Play.ClickOn(Vector3.zero, 0, KeyCode.LeftControl);
            Assert.Equal(0, Selected);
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

            ControlerExternalViewer.Instance.InverseMaskedComponents();
            Assert.False(Cube.GetComponent<MeshRenderer>().enabled);
            Play.Key(KeyCode.R);
            Assert.True(Cube.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void WheelZoomsOutAndBackInAndTopViewLooksDown() {
            Assert.True(Open());
            Vector3 p = Camera.main.WorldToScreenPoint(Vector3.zero);
            EngineHost.SetMousePosition(new Vector2(p.x, p.y));
            float Distance() => Vector3.Distance(Camera.main.transform.position, Vector3.zero);
            float first = Distance();
            EngineHost.ScrollMouse(3);   // away from the user zooms out (SolidWorks controls, the default)
            EngineHost.RunFrames(30);
            float zoomedOut = Distance();
            Assert.True(zoomedOut > first);
            EngineHost.ScrollMouse(-3);   // zooming in needs the whole model on screen, as it is now
            EngineHost.RunFrames(30);
            Assert.True(Distance() < zoomedOut);

            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickSubPanelFace(2);
            EngineHost.RunFrames(300);
            Assert.True(Vector3.Dot(Camera.main.transform.forward, Vector3.down) > 0.99f);
        }

        [Fact]
        public void MeasureOfTwoFacesGivesTheirAngleCopiedAndReset() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMeasureTab();
            Assert.True(ControlerExternalViewer.Instance.IsRulerModuleActive());
            var panel = Play.Get<MeasureToolPanelViewExternalViewer>(Tools, "_measureToolPanelViewExternalViewer");
            panel.OnClickFaceFilterToggle(true);
            Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer").OnClickSubPanelFace(1);   // the front and left faces in view
            EngineHost.RunFrames(300);
            Play.ClickOn(new Vector3(10, 10, -50));
            Play.ClickOn(new Vector3(-50, 10, -10));
            var results = Play.Get<TMPro.TMP_InputField>(panel, "_measureResultsTMPInputField");
            Assert.Contains("90", results.text);
            panel.OnClickCopyResults();
            Assert.Equal(results.text, GUIUtility.systemCopyBuffer);
            panel.OnClickReset();
            EngineHost.RunFrames(5);
            Assert.Equal("", results.text);
        }

        [Fact]
        public void CrossSectionOnAnAxisPlaneClipsTheModelAndClosingTheToolsClearsItForAVisitor() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnCuttingTab();
            var panel = Play.Get<CrossSectionPanel>(Tools, "_crossSectionPanel");
            panel.OnSelectAxisCrossSectionValue(1);
            EngineHost.RunFrames(60);
            Assert.True(Shader.IsKeywordEnabled("CLIP_PLANE"));
            Assert.True(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.CrossSection));
            Tools.OnCLickOnCloseMenuButton();
            EngineHost.RunFrames(10);
            Assert.False(Shader.IsKeywordEnabled("CLIP_PLANE"));
            Assert.False(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.CrossSection));
        }

        [Fact]
        public void ExplodedViewFactorIsPlayedInThePage() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnExplodeTab();
            var panel = Play.Get<ExplodedToolPanelViewExternalViewer>(Tools, "_explodedToolPanelViewExternalViewer");
            Play.Get<UnityEngine.UI.Slider>(panel, "_explodedViewSlider").value = 0.5f;
            panel.UpdateExplodedView();
            EngineHost.RunFrames(60);
            var anim = (ModelScene3DExplodedViewAnimation)ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Exploded)[0];
            Assert.Equal(0.5f, anim.m_distance);
            panel.ResetExplodedViewUI();
            Assert.False(ControlerExternalViewer.Instance.ExistsAnimationsOfTypeInCurrentPage(AnimationType.Exploded));
        }

        [Fact]
        public void MoveComponentFieldTranslatesTheSelectedPartAndKeyRPutsItBack() {
            Assert.True(Open());
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnMoveComponentTab();
            var panel = Play.Get<MoveComponentToolPanelViewExternalViewer>(Tools, "_moveComponentToolPanelViewExternalViewer");
            panel.OnClickTrihedron();
            Play.ClickOn(Vector3.zero);
            Play.Get<TMPro.TMP_InputField>(panel, "_translationX").text = "20";
            panel.OnTranslationXValueChanged();
            EngineHost.RunFrames(30);
            Assert.True(Cube.transform.position.x > 1f);
            Play.Key(KeyCode.R);
            Assert.Equal(0f, Cube.transform.position.x, 3);
        }

        [Fact]
        public void AnnotationWithItsTextIsAnchoredOnTheClickedPart() {
            Assert.True(Play.Viewer(logIn: true, id: Play.PublishMillimetreCube(_s)));
            Tools.OnClickOnOpenMenuButton();
            Tools.OnClickOnAnnotationTab();
            var panel = Play.Get<AnnotationToolPanelViewExternalViewer>(Tools, "_annotationToolPanelViewExternalViewer");
            Play.Get<TMPro.TMP_InputField>(panel, "_annotationMessageInputField").text = "Check this face";
            panel.OnEndEditingMessageAnnotation();
            panel.OnClickPositionAnnotationButton(true);
            Play.ClickOn(new Vector3(10, 10, -50));   // the anchor on the front face
            Play.ClickOn(new Vector3(80, 80, -50));   // the end of its line, beside the part
            EngineHost.RunFrames(10);
            var anim = (ModelScene3DAnnotationAnimation)ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation).Single();
            Assert.Equal("Check this face", anim.m_message);
        }
    }
}
