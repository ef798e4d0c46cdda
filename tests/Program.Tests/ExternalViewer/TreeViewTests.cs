// External viewer: the tree view (filter, fold, mask, select, range), the right-click popup's actions, isolation and masking,
// on an assembly of three parts side by side (Base, Wheel, Axle).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// The class fixture gives every test in this class the same Servers instance, so each test
    /// publishes the three parts again through Open and asserts that this succeeded before touching
    /// the viewer.
    /// </summary>
    public class TreeViewTests : IClassFixture<Servers> {
        readonly Servers _s;
        public TreeViewTests(Servers s) { _s = s; }
        /// <summary>
        /// Publishes the three-part assembly on the shared servers and opens the viewer on the id
        /// it returns.
        /// </summary>
        bool Open() => Play.Viewer(id: Play.PublishThreeParts(_s));

        /// <summary>
        /// The tree and its node list are read through the viewer's UI on each access, so every
        /// call sees the current nodes rather than a list taken earlier.
        /// </summary>
        static TreeView Tree => Play.Ui<TreeView>("_TreeView");
        static List<TreeViewNode> Nodes => Play.Get<List<TreeViewNode>>(Tree, "ListOfTreeView");
        /// <summary>
        /// Finds a node by the name of its part's game object; First throws
        /// InvalidOperationException when no node matches, which fails the test instead of
        /// returning null.
        /// </summary>
        static TreeViewNode Node(string part) => Nodes.First(n => n._mdlRef.GetGameObject().name == part);
        static GameObject Part(string name) => GameObject.Find(name);
        /// <summary>
        /// Names of the selected parts, sorted alphabetically, so the expected arrays below are in
        /// name order (Axle, Base, Wheel) and not in tree order.
        /// </summary>
        static List<string> Selected => ControlerExternalViewer.Instance.GetSelectionList().Select(e => e.GetGameObject().name).OrderBy(n => n).ToList();
        /// <summary>
        /// Masking is checked through the renderer and isolation through the collider, because a
        /// faded part can stay visible while being out of reach of the mouse.
        /// </summary>
        static bool Shown(string part) => Part(part).GetComponent<MeshRenderer>().enabled;
        /// <summary>
        /// The selection panel is reached through the right-click popup held by the view; the tests
        /// open it with a right click (button 1) on a part before calling each of its actions.
        /// </summary>
        static PopupSelectionPanel Popup => Play.Get<PopupSelectionPanel>(Play.Get<RightClickPopup>(ViewExternalViewer.Instance, "_rightClickPopup"), "_popupSelectionPanel");

        /// <summary>
        /// The modifier is pressed before the click and released after it, so the node sees it
        /// held; with KeyCode.None neither key event is sent and the click is plain.
        /// </summary>
        static void ClickNode(string part, KeyCode held = KeyCode.None) {
            if (held != KeyCode.None) EngineHost.PressKey(held);
            Play.ClickNode(Part(part));
            if (held != KeyCode.None) EngineHost.ReleaseKey(held);
        }

        [Fact]
        public void FilterTextIsolatesTheMatchingPartUntilTheExitButton() {
            Assert.True(Open());
            Play.Type(Tree, "_InputFilter", "whe");   // typed in the filter field, then its handler; applied half a second after the last key
            Tree.OnInputFilterChange("whe");
            // Running frames gives the delayed filter time to apply before the isolation and the
            // nodes' filtered flags are checked.
            EngineHost.RunFrames(60);
            Assert.True(ControlerExternalViewer.Instance.IsActiveIsolation());
            Assert.True(Node("Wheel")._filtered);
            Assert.False(Node("Base")._filtered);
            Assert.False(Part("Base").GetComponent<Collider>().enabled);   // faded, out of reach of the mouse
            Assert.True(Part("Wheel").GetComponent<Collider>().enabled);

            // The exit button's onClick is invoked directly; leaving isolation both restores the
            // faded parts' colliders and empties the filter field.
            Play.Ui<RectTransform>("_ExitIsolationUiInstanceRectTransfrom").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.False(ControlerExternalViewer.Instance.IsActiveIsolation());
            Assert.True(Part("Base").GetComponent<Collider>().enabled);
            Assert.Equal("", Play.Get<TMPro.TMP_InputField>(Tree, "_InputFilter").text);
        }

        [Fact]
        public void NodeClickSelectsCtrlClickAddsAndShiftClickTakesTheRangeBetween() {
            Assert.True(Open());
            ClickNode("Base");
            Assert.Equal(new[] { "Base" }, Selected);
            ClickNode("Axle", KeyCode.LeftControl);
            Assert.Equal(new[] { "Axle", "Base" }, Selected);

            // A plain click resets the selection to Base alone, which makes Base the first
            // selected node and so the start of the shift-click range.
            ClickNode("Base");
            ClickNode("Axle", KeyCode.LeftShift);
            Assert.Equal(new[] { "Axle", "Base", "Wheel" }, Selected);   // from the first selected node to the clicked one
            Assert.True(Node("Base")._isSelect && Node("Wheel")._isSelect && Node("Axle")._isSelect);
        }

        [Fact]
        public void ArrowAndPopupFoldTheAssemblyAndTheToggleMasksAPart() {
            Assert.True(Open());
            // The first entry of the node list is taken as the assembly that holds the three
            // parts.
            TreeViewNode assembly = Nodes[0];
            // Each arrow click flips the fold: folding sets the child nodes' _active to false, and
            // a second click shows them again.
            assembly.HandleClickbuttonArrow();
            Assert.False(assembly._expanded);
            Assert.False(Node("Wheel")._active);
            assembly.HandleClickbuttonArrow();
            Assert.True(Node("Wheel")._active);
            // The popup is reopened by a right click before each action rather than reused.
            Play.ClickOn(Part("Wheel").transform.position, 1);   // the popup's fold all and unfold all
            Popup.OnClickFoldTree(true);
            Assert.False(Node("Wheel")._active || assembly._expanded);
            Play.ClickOn(Part("Wheel").transform.position, 1);
            Popup.OnClickFoldTree(false);
            Assert.True(Node("Wheel")._active && assembly._expanded);

            // Each click on a node's eye toggle flips that part's mask: the first click hides
            // Wheel alone, and the second shows it again.
            Node("Wheel").toggleComponent.OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.False(Shown("Wheel"));
            Assert.True(Shown("Base"));
            Node("Wheel").toggleComponent.OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.True(Shown("Wheel"));

            Node("Wheel").toggleComponent.OnPointerClick(new PointerEventData(EventSystem.current));   // masked with the eye, then the popup's inverse
            Play.ClickOn(Part("Base").transform.position, 1);
            // With Wheel masked, inverting the masks shows Wheel and hides the two parts that were
            // visible.
            Popup.OnClickInverseMaskedComponents();
            Assert.True(Shown("Wheel"));
            Assert.False(Shown("Base") || Shown("Axle"));
        }

        [Fact]
        public void RightClickPopupMasksInvertsUnhidesAndIsolates() {
            Assert.True(Open());
            Play.ClickOn(Part("Wheel").transform.position, 1);
            Assert.True(Popup.gameObject.activeInHierarchy);
            Assert.True(Play.Get<GameObject>(Popup, "MetadataButton").activeSelf);   // the part has metadata in Assembly.xml
            // Masking the right-clicked part hides it and also closes the popup.
            Popup.OnClickMaskObject();
            Assert.False(Shown("Wheel"));
            Assert.False(Popup.gameObject.activeInHierarchy);

            Play.ClickOn(Part("Base").transform.position, 1);
            Popup.OnClickInverseMaskedComponents();
            Assert.True(Shown("Wheel"));
            Assert.False(Shown("Base") || Shown("Axle"));
            Assert.False(Node("Base")._is_Masked);   // the tree view's eye follows

            Play.ClickOn(Part("Wheel").transform.position, 1);
            Popup.OnClickUnhideAllComponents();
            Assert.True(Shown("Base") && Shown("Wheel") && Shown("Axle"));

            Play.ClickOn(Part("Wheel").transform.position, 1);
            Assert.True(Play.Get<GameObject>(Popup, "InIsolationButton").activeSelf);
            // Isolating from the popup takes the colliders off the other parts, as the filter did.
            Popup.OnClickInIsolation();
            Assert.True(ControlerExternalViewer.Instance.IsActiveIsolation());
            Assert.False(Part("Axle").GetComponent<Collider>().enabled);
            Vector3 last = Vector3.zero;   // the camera frames the isolated part
            // The wait ends once two successive polls see the same camera position, that is once
            // the framing movement has stopped; the first poll compares against Vector3.zero, so
            // it normally fails.
            Assert.True(Play.Until(() => { bool still = Camera.main.transform.position == last; last = Camera.main.transform.position; return still; }, 300));
            Play.ClickOn(Part("Wheel").transform.position, 1);
            Assert.True(Play.Get<GameObject>(Popup, "OutIsolationButton").activeSelf);
            Popup.OnClickOutIsolation();
            Assert.False(ControlerExternalViewer.Instance.IsActiveIsolation());
            Assert.True(Part("Axle").GetComponent<Collider>().enabled);
            Play.ClickOn(Part("Wheel").transform.position, 1);   // the buttons hidden during the isolation are back
            // After isolation ends, the mask, inverse and unhide buttons must all be active again
            // in the reopened popup.
            Assert.True(new[] { "MaskObjectButton", "InverseMaskedComponents", "UnhideAllComponentsButton" }.All(b => Play.Get<GameObject>(Popup, b).activeSelf));
        }

        [Fact]
        public void KeyRAfterAnIsolationShowsAMaskedPartWithinReach() {
            Assert.True(Open());
            Node("Base").toggleComponent.OnPointerClick(new PointerEventData(EventSystem.current));   // masked with the eye
            Play.ClickOn(Part("Wheel").transform.position);
            Play.Key(KeyCode.I);
            Assert.True(ControlerExternalViewer.Instance.IsActiveIsolation());
            // Per the asserts, key R both leaves the isolation and unmasks Base with its collider
            // restored.
            Play.Key(KeyCode.R);
            Assert.False(ControlerExternalViewer.Instance.IsActiveIsolation());
            Assert.True(Shown("Base"));
            Assert.True(Part("Base").GetComponent<Collider>().enabled);   // clickable again
        }
    }
}
