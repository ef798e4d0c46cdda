// The VR tests' helpers: the headset's controllers played by the test (on the emulator avatar), the VR preview scene started and a sequence opened in 3D.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Program.Tests {
    // The emulator avatar's controller with the buttons and thumbsticks the test holds. A press-down or press-up holds for one
    // frame, the same for every caller. It plays an Oculus Rift: with the emulator's own type the project binds no button.
    public class TestHands : EmulatorController {
        /// <summary>
        /// _wanted is what the test holds, _now is the frame's snapshot of it, and _before is the
        /// snapshot of the last frame that was read.
        /// </summary>
        readonly HashSet<(ButtonTypes, ControllerHand)> _wanted = new HashSet<(ButtonTypes, ControllerHand)>();
        HashSet<(ButtonTypes, ControllerHand)> _now = new HashSet<(ButtonTypes, ControllerHand)>();
        HashSet<(ButtonTypes, ControllerHand)> _before = new HashSet<(ButtonTypes, ControllerHand)>();
        readonly Vector2[] _axis = new Vector2[2];
        int _frame = -1;

        public void Hold(ButtonTypes button, HandType hand = HandType.PrimaryHand) { _wanted.Add((button, Hand(hand))); }
        public void Release(ButtonTypes button, HandType hand = HandType.PrimaryHand) { _wanted.Remove((button, Hand(hand))); }
        /// <summary>
        /// The array has two entries, indexed by ControllerHand.
        /// </summary>
        public void Stick(Vector2 axis, HandType hand = HandType.PrimaryHand) { _axis[(int)Hand(hand)] = axis; }
        ControllerHand Hand(HandType hand) {
            // The secondary hand is always the hand that is not the primary, so making the primary
            // left moves the secondary to the right.
            return hand == HandType.PrimaryHand ? PrimaryHand : PrimaryHand == ControllerHand.Left ? ControllerHand.Right : ControllerHand.Left;
        }

        public override Vector2 GetAxis(ControllerHand hand) { return _axis[(int)hand]; }

        public override bool GetControllerButtonState(ButtonTypes buttonType, ButtonPressTypes pressType, ControllerHand hand) {
            // The first read in a frame rolls the snapshots, so every caller in that frame sees
            // the same buttons. Frames with no reads do not roll them.
            if (_frame != Time.frameCount) {
                _frame = Time.frameCount;
                _before = _now;
                // A copy, so a Hold or Release later in the frame only takes effect at the next
                // frame.
                _now = new HashSet<(ButtonTypes, ControllerHand)>(_wanted);
            }
            bool now = _now.Contains((buttonType, hand)), before = _before.Contains((buttonType, hand));
            // Press means held now. PressDown means held now but not before. Anything else is a
            // press-up: held before but not now.
            return pressType == ButtonPressTypes.Press ? now : pressType == ButtonPressTypes.PressDown ? now && !before : !now && before;
        }

        public override HeadsetType GetCurrentHeadsetType() { return HeadsetType.OculusRift; }
    }

    public static partial class Play {
        public static TestHands Hands { get { return (TestHands)VRManager.Instance.VrController; } }

        // The VR preview scene, its emulator avatar carrying the test's controller.
        public static void VRScene() {
            // A new random data folder for each test, so files written by one test never reach the
            // next.
            Fresh(default);
            DropToken();
            string data = Path.Combine(Path.GetTempPath(), "m3p-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            EngineHost.PersistentDataPath = data;
            Host.Scenes.RegisterAll();
            // The avatar prefab is changed before the scene loads, so the avatar the scene builds
            // carries TestHands instead of the emulator.
            GameObject avatar = Field<GameObject>(Resources.Load<GameObject>("Interface/Prefabs/VR/VRCompleteAvatar").GetComponent<VRManager>(), "_emulatorAvatarPrefab");
            EmulatorController emulator = avatar.GetComponent<EmulatorController>();
            TestHands hands = avatar.AddComponent<TestHands>();
            // These references are copied so that TestHands drives the same hands, base, head and
            // fade.
            foreach (string f in new[] { "_leftHand", "_rightHand", "_base", "_head", "_fadeSpriteRenderer" })
                EngineHost.SetField(hands, f, EngineHost.GetField(emulator, f));
            Object.DestroyImmediate(emulator);
            EngineHost.LoadFirstScene("my3DplayerPreviewVR");
            Until(() => VRManager.Instance.IsInit);
        }

        // The radial menu of the secondary hand: the thumbstick pushed towards a sector (0-7 clockwise from bottom-left, on
        // every page), the validate button (the secondary index on a Rift), then the thumbstick let go.
        public static void Radial(int sector) {
            // The angle of each sector's centre, measured from down by Utils.Angle.
            float[] centers = { -45f, -90f, -135f, 180f, 135f, 90f, 45f, 0f };
            Vector2 stick = Vector2.zero;
            // Whole degrees are scanned for the first unit stick whose angle is within 1° of the
            // centre. If none matches, the stick stays at zero.
            for (int a = 0; a < 360 && stick == Vector2.zero; a++) {
                // a is measured clockwise from up: a = 0 gives (0, 1) and a = 90 gives (1, 0).
                var v = new Vector2(Mathf.Sin(a * Mathf.Deg2Rad), Mathf.Cos(a * Mathf.Deg2Rad));
                if (Mathf.Abs(Mathf.DeltaAngle(Utils.Angle(v, Vector2.down), centers[sector])) < 1f) stick = v;
            }
            var secondary = AbstractVRController.HandType.SecondaryHand;
            Hands.Stick(stick, secondary);
            // Two frames let the menu take the sector before it is validated.
            EngineHost.RunFrames(2);
            // Validation happens while the stick is still pushed; the stick is let go only
            // afterwards.
            Press(AbstractVRController.ButtonTypes.IndexTrigger, secondary);
            Hands.Stick(Vector2.zero, secondary);
            EngineHost.RunFrames(2);
        }

        public static void Press(AbstractVRController.ButtonTypes button, AbstractVRController.HandType hand = AbstractVRController.HandType.PrimaryHand) {
            Hands.Hold(button, hand);
            // Held for one frame and released for one, which gives one press-down and then one
            // press-up.
            EngineHost.RunFrames(1);
            Hands.Release(button, hand);
            EngineHost.RunFrames(1);
        }

        // The sample player downloaded by its code (as the add panel's field and button send it): its card.
        static PlayerViewPreview SampleCard() {
            PlayersList();
            // The code is sent as the field's end-edit, then the download click.
            Messenger.Broadcast<string>("_ON_END_EDIT_PLAYER_INFO_", "123456789");
            Messenger.Broadcast("_ON_CLICK_DOWNLOAD_PLAYER_");
            Until(() => Find<PlayersSelectionViewPreview>() != null && Cards(Find<PlayersSelectionViewPreview>()).Length > 0 && Loaded(), 2000);
            return Cards(Find<PlayersSelectionViewPreview>())[0];
        }

        // The sample's card opened (the side panel, then its launch) and its first sequence played in 3D.
        public static void VRSequence3D() {
            PlayerViewPreview card = SampleCard();
            card.OnClickOnPlayer();
            // The first click opens the side panel and the second launches the card.
            card.OnClickOnPlayer();
            Until(() => Find<SequenceViewPreview>() != null && Loaded());
            Find<SequenceViewPreview>().OnClickOnSequence();
            Until(() => ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && Loaded(), 1500);
            // The frames let the scene settle after loading.
            EngineHost.RunFrames(30);
        }

        // The sample's model opened from its card's viewer button: in VR, inside this scene.
        public static void VRViewerModel() {
            SampleCard().OnClickOnViewer();
            Until(() => ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && AbstractControler.IsPreviewSandBoxVRMode && Loaded(), 1500);
            EngineHost.RunFrames(30);
        }
    }
}
