// The editor's tree view and 3D selection, the L key (performance setting) and Tab between a window's fields.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests.Editor {
    public class TreeViewAndKeysTests {
        /// <summary>
        /// Finds the tree node whose model reference points at the given part. First throws if no
        /// node matches, so a missing node fails the test instead of giving null.
        /// </summary>
        static TreeViewNode NodeOf(GameObject part) => Object.FindObjectsOfType<TreeViewNode>().First(n => n._mdlRef.GetGameObject() == part);
        /// <summary>
        /// The editor controller's selection list is read again on each access, so every assert
        /// sees the state left by the latest click.
        /// </summary>
        static System.Collections.Generic.List<Object3DElement> Selection => ControlerEditor.Instance.GetSelectionList();

        [Fact]
        public void ATreeNodeSelectsThePartAndACtrlClickIn3DTakesItOut() {
            // The using declaration disposes the Servers instance when the test method ends.
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Assert.Equal(2, Object.FindObjectsOfType<TreeViewNode>().Length);   // the assembly and its cube
            Play.ClickNode(Play.Cube);
            // Single fails unless exactly one element is selected, so this line checks both the
            // count and which part it is.
            Assert.Equal(Play.Cube, Selection.Single().GetGameObject());
            Assert.True(NodeOf(Play.Cube)._isSelect);

            // A Ctrl click in 3D on the part that is already selected takes it out of the
            // selection, and the tree node's selected flag clears with it.
            Play.ClickOn(Play.Cube, ctrl: true);
            Assert.Empty(Selection);
            Assert.False(NodeOf(Play.Cube)._isSelect);
            // A plain click afterwards selects the cube again, so the Ctrl click left the part
            // selectable.
            Play.ClickOn(Play.Cube);
            Assert.Equal(Play.Cube, Selection.Single().GetGameObject());
        }

        [Fact]
        public void ARightClickOnAPartShowsItsMetadataFromTheMenu() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            Play.ClickOn(Play.Cube, button: 1);                   // not selected before
            // The menu is reached through two private fields in turn: the view's right-click
            // popup, then that popup's selection panel.
            var menu = Play.Get<PopupSelectionPanel>(Play.Get<RightClickPopup>(ViewEditor.Instance, "_rightClickPopup"), "_popupSelectionPanel");
            Assert.True(menu.gameObject.activeInHierarchy);
            Assert.True(Play.Get<GameObject>(menu, "MetadataButton").activeSelf);
            menu.OnClickShowMetadata();
            // Single checks that the menu action opened exactly one metadata popup.
            var popup = Object.FindObjectsOfType<MetadataPopupViewEditor>().Single();
            var texts = popup.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
            Assert.Contains("Part number", texts);                 // the cube's metadata from Assembly.xml
            Assert.Contains("CUBE-001", texts);
            Assert.Empty(EngineHost.LoggedExceptions);
        }

        [Fact]
        public void TheLKeySwitchesThePerformanceSettingAndTabMovesToTheNextField() {
            using var s = new Servers();
            Assert.True(Play.OpenStepEditor(), Play.Problems());
            // The value before the key press is kept, so the test holds whichever way the setting
            // starts.
            bool before = My3DplayerManager.Instance.PerformanceSettings;
            EngineHost.PressKey(KeyCode.L);
            // One frame runs while L is held, so the key-down is seen before the release.
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(KeyCode.L);
            Assert.NotEqual(before, My3DplayerManager.Instance.PerformanceSettings);

            var description = Play.Get<DescriptionPanelViewEditor>(Play.Properties, "_DescriptionPanel");
            var title = Play.Get<TMPro.TMP_InputField>(description, "TitleStepInputField");
            var text = Play.Get<TMPro.TMP_InputField>(description, "DescriptionStepInputField");
            Play.Properties.OnPointerEnter(null);                                       // the mouse in the property manager
            EventSystem.current.SetSelectedGameObject(title.gameObject);
            EngineHost.PressKey(KeyCode.Tab);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(KeyCode.Tab);
            // Tab moves the focus from the title field to the description field of the same panel.
            Assert.Equal(text.gameObject, EventSystem.current.currentSelectedGameObject);
        }
    }
}
