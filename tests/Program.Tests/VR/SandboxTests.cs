// The VR sandbox on a sequence's 3D scene, from the secondary hand's radial menu: grab a part, cross-section, exploded view, ruler, resets.
using System.Linq;
using UnityEngine;
using Xunit;
using Button = AbstractVRController.ButtonTypes;

namespace Program.Tests.VR {
    public class SandboxTests : IClassFixture<Servers> {
        // The sandbox opened from the radial menu; the primary hand held at the model's left, pointing at its centre.
        static Transform StartSandbox() {
            Play.VRScene();
            Play.VRSequence3D();
            Play.Radial(0);
            Assert.True(AbstractControler.IsPreviewSandBoxVRMode);
            Transform hand = Play.Hands.GetPrimaryHand().transform;
            Vector3 center = ModelPreview.Instance.Scene.GetCurrentModelLimits().GetBoundsLimits().center;
            hand.position = center - new Vector3(0.5f, 0, 0);
            hand.rotation = Quaternion.LookRotation(Vector3.right);
            return hand;
        }

        [Fact]
        public void GrabbedPartFollowsTheHandAndResetPutsItBack() {
            Transform hand = StartSandbox();
            Assert.Null(Play.Find<CurrentPOIVR>());   // no step panel in the sandbox
            Assert.True(Physics.Raycast(hand.position, hand.forward, out RaycastHit hit));
            Transform part = hit.collider.transform;
            Vector3 start = part.position;
            Play.Press(Button.MediusTrigger);   // the side trigger: the laser, then the part pointed at is taken
            Assert.Equal(ComponentSelectionPreviewVRModule.SelectionVRState.ObjectManipulation,
                ControlerPreview.Instance.GetSelectionVRStateForHand(AbstractVRController.HandType.PrimaryHand));
            hand.position += new Vector3(0, 0.2f, 0);
            EngineHost.RunFrames(1);
            Play.Press(Button.MediusTrigger);   // let go
            Assert.Equal(start + new Vector3(0, 0.2f, 0), part.position);
            Assert.NotEqual(Play.Hands.GetPrimaryHand().transform, part.parent.parent);

            Play.Radial(6);   // reset the assembly
            Assert.Equal(start, part.position);
        }

        [Fact]
        public void CrossSectionFollowsTheAxisTheThumbstickAndInverse() {
            StartSandbox();
            Play.Radial(2);   // the cross-section page, cut along X
            Assert.True(ControlerPreview.Instance.IsCrossSectionModuleActive());
            Assert.Equal(new Vector4(1, 0, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
            Play.Radial(2, crossSection: true);   // Y
            Assert.Equal(new Vector4(0, 1, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
            float y = Shader.GetGlobalVector("_SectionPoint").y;
            Play.Hands.Stick(Vector2.right);   // the primary thumbstick moves the cut
            EngineHost.RunFrames(10);
            Play.Hands.Stick(Vector2.zero);
            EngineHost.RunFrames(1);
            Assert.True(Shader.GetGlobalVector("_SectionPoint").y > y);
            Play.Radial(4, crossSection: true);   // inverse
            Assert.Equal(new Vector4(0, -1, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
        }

        [Fact]
        public void ThumbstickExplodesTheModelAndResetAssemblesIt() {
            StartSandbox();
            Transform[] parts = ModelScene3D.SceneObjects.GetComponentsInChildren<MeshCollider>().Select(c => c.transform).ToArray();
            Vector3[] start = parts.Select(p => p.position).ToArray();
            Play.Radial(3);   // exploded view
            Play.Hands.Stick(Vector2.right);
            EngineHost.RunFrames(10);
            Play.Hands.Stick(Vector2.zero);
            Assert.Contains(parts, p => Vector3.Distance(p.position, start[System.Array.IndexOf(parts, p)]) > 0.001f);
            Assert.True(Play.Find<VREnvironment>().IsFloorTransparent);
            Play.Press(Button.IndexTrigger, AbstractVRController.HandType.SecondaryHand);   // validate: leave the exploded view
            Assert.False(ControlerPreview.Instance.IsExplodedViewModuleActive());
            Play.Radial(6);   // reset the assembly
            Assert.Equal(start, parts.Select(p => p.position).ToArray());
        }
    }
}
