// The VR sandbox on a sequence's 3D scene, from the secondary hand's radial menu: grab a part, exploded view, cross-section, ruler, resets.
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
            hand.position = Center - new Vector3(0.5f, 0, 0);
            hand.rotation = Quaternion.LookRotation(Vector3.right);
            return hand;
        }

        /// <summary>
        /// Read again on each use, from the current model's limits.
        /// </summary>
        static Vector3 Center => ModelPreview.Instance.Scene.GetCurrentModelLimits().GetBoundsLimits().center;

        // The sample's one part is taken off the model's centre by hand, so that the explosion pushes it further.
        [Fact]
        public void GrabbedPartFollowsTheHandTheThumbstickExplodesItAndResetPutsItBack() {
            Transform hand = StartSandbox();
            Assert.Null(Play.Find<CurrentPOIVR>());   // no step panel in the sandbox
            // The ray must hit a collider; its transform is taken as the part.
            Assert.True(Physics.Raycast(hand.position, hand.forward, out RaycastHit hit));
            Transform part = hit.collider.transform;
            Vector3 start = part.position;
            // One press takes the part and the next press lets it go.
            Play.Press(Button.MediusTrigger);   // the side trigger: the laser, then the part pointed at is taken
            Assert.Equal(ComponentSelectionPreviewVRModule.SelectionVRState.ObjectManipulation,
                ControlerPreview.Instance.GetSelectionVRStateForHand(AbstractVRController.HandType.PrimaryHand));
            hand.position += new Vector3(0, 0.2f, 0);
            EngineHost.RunFrames(1);
            Play.Press(Button.MediusTrigger);   // let go
            // The part moved exactly as the hand did, 0.2 up.
            Assert.True(Vector3.Distance(start + new Vector3(0, 0.2f, 0), part.position) < 1e-4f, "at " + part.position);
            // Once let go, the part is no longer under the hand.
            Assert.False(part.IsChildOf(hand));

            Play.Radial(3);   // exploded view: the thumbstick pushes the part away from the model's centre
            Assert.True(ControlerPreview.Instance.IsExplodedViewModuleActive());
            Play.Hands.Stick(Vector2.right);
            EngineHost.RunFrames(10);
            Play.Hands.Stick(Vector2.zero);
            // The part was raised from the centre, so the explosion carries it beyond the 0.2 of
            // the grab.
            Assert.True(part.position.y > start.y + 0.3f, "at " + part.position);
            Assert.True(Play.Find<VREnvironment>().IsFloorTransparent);
            Play.Press(Button.IndexTrigger, AbstractVRController.HandType.SecondaryHand);   // validate: leave the exploded view
            Assert.False(ControlerPreview.Instance.IsExplodedViewModuleActive());

            Play.Radial(6);   // reset the assembly
            // Reset returns the part to where it was before it was grabbed.
            Assert.True(Vector3.Distance(start, part.position) < 1e-4f, "at " + part.position);
        }

        // Leaving the sandbox from the radial menu while the hand still holds the part: the part stays in the model.
        [Fact]
        public void APartStillHeldWhenTheSandboxIsLeftStaysInTheModel() {
            Transform hand = StartSandbox();
            Assert.True(Physics.Raycast(hand.position, hand.forward, out RaycastHit hit));
            Transform part = hit.collider.transform;
            Play.Press(Button.MediusTrigger);   // the part taken
            // While held, the part is a child of the hand.
            Assert.True(part.IsChildOf(hand));
            Play.Radial(7);   // back to the classic menu
            EngineHost.RunFrames(3);
            Assert.False(AbstractControler.IsPreviewSandBoxVRMode);
            Assert.True(part != null, "the part was destroyed with the hand's container");
            Assert.False(part.IsChildOf(hand));
        }

        [Fact]
        public void CrossSectionFollowsTheAxisTheThumbstickAndInverseUntilReset() {
            StartSandbox();
            Play.Radial(2);   // the cross-section page, cut along X
            Assert.True(ControlerPreview.Instance.IsCrossSectionModuleActive());
            // The section plane is a normal; pressing sector 2 again moves the cut to the next
            // axis.
            Assert.Equal(new Vector4(1, 0, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
            Play.Radial(2);   // Y
            Assert.Equal(new Vector4(0, 1, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
            // The cut's height is read before the stick moves it.
            float y = Shader.GetGlobalVector("_SectionPoint").y;
            Play.Hands.Stick(Vector2.right);   // the primary thumbstick moves the cut
            EngineHost.RunFrames(10);
            Play.Hands.Stick(Vector2.zero);
            // One more frame lets the shader value update after the stick is let go.
            EngineHost.RunFrames(1);
            Assert.True(Shader.GetGlobalVector("_SectionPoint").y > y);
            Play.Radial(4);   // inverse
            // Inverse flips the normal.
            Assert.Equal(new Vector4(0, -1, 0, 0), Shader.GetGlobalVector("_SectionPlane"));
            Assert.True(Shader.IsKeywordEnabled("CLIP_PLANE"));
            Play.Radial(5);   // reset: no cut
            Assert.False(Shader.IsKeywordEnabled("CLIP_PLANE"));
        }

        // The index trigger picks the points where the ray meets the part, then the offset where the laser points; the ruler
        // stays until "reset rulers".
        [Fact]
        public void RulerMeasuresBetweenTwoPointsTakesItsOffsetAndResetRulersRemovesIt() {
            Transform hand = StartSandbox();
            Vector3 avatar = VRManager.Instance.transform.position;
            Play.Radial(1);   // the ruler
            // The two points are at y −0.03 and +0.03, so the expected distance is 0.06, to 4
            // decimals.
            hand.position = Center - new Vector3(0.5f, 0.03f, 0);
            EngineHost.RunFrames(2);
            Play.Press(Button.IndexTrigger);
            hand.position = Center - new Vector3(0.5f, -0.03f, 0);
            EngineHost.RunFrames(2);
            Play.Press(Button.IndexTrigger);
            RulerPreview ruler = Play.Find<RulerPreview>();
            Assert.Equal(0.06f, ruler.Distance, 4);
            Assert.Equal(avatar, VRManager.Instance.transform.position);   // the trigger measures, it does not teleport
            Transform measure = Play.Field<RulerFacingFloatingPanel>(ruler, "_floatingPanel").transform;   // the measure's line and value
            // The hand moves by +0.02 in z, so the measure is expected to move by the same amount.
            Vector3 offset = measure.position + new Vector3(0, 0, 0.02f);
            hand.position = Center - new Vector3(0.5f, 0, -0.02f);   // the offset follows the laser
            EngineHost.RunFrames(2);
            Assert.True(Vector3.Distance(offset, measure.position) < 1e-4f, "at " + measure.position);
            Play.Press(Button.IndexTrigger);   // the offset set: the ruler's laser goes, the offset stays
            Assert.False(Play.Field<LineRenderer>(ControlerPreview.Instance.GetComponent<RulerVRModule>().LaserPointer, "_lineRenderer").enabled);
            // After the offset is set, moving the hand by −0.06 in z must leave the measure in
            // place.
            hand.position = Center - new Vector3(0.5f, 0, 0.04f);
            EngineHost.RunFrames(2);
            Assert.True(Vector3.Distance(offset, measure.position) < 1e-4f, "at " + measure.position);

            Play.Press(Button.IndexTrigger, AbstractVRController.HandType.SecondaryHand);   // validate: leave the ruler
            Assert.False(ControlerPreview.Instance.IsRulerModuleActive());
            // Leaving the ruler keeps the ruler; only reset removes it.
            Assert.NotNull(Play.Find<RulerPreview>());
            Play.Radial(0);   // reset the rulers
            Assert.Null(Play.Find<RulerPreview>());
        }
    }
}
