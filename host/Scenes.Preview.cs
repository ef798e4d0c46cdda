// The builders of the preview player (my3DplayerPreview) and of its VR variant (my3DplayerPreviewVR).
using System.Linq;
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerPreview (mode Preview; the VR variant is told by the scene name), "View" with ViewPreview whose options popup keeps
        // the viewer's background colour picker hidden;
        // ModelPreview and CameraManager make themselves. In VR: "VREnvironment"; VRManager comes from its Resources prefab.
        static void BuildPreview(bool vr) {
            Controller("ControlerPreview", "ControlerPreview", "Preview");
            Canvas();
            Component view = View("ViewPreview", v => SetPrefab(v, "_OptionsPopupViewPrefab", "OptionsPopupView"));
            PlayersListParts(view);
            HeaderHelp(view);
            FooterUnits(view);
            MainCamera();
            Light();
            EventSystem();
            if (vr) VREnvironment();
        }

        // The players list: its cards' state badges hidden until a state shows one; the persistent calls of the code fields
        // (they check the code's length and keep it) and of the validation buttons (they add the player).
        static void PlayersListParts(Component view) {
            var list = ((GameObject)EngineHost.GetField(view, "_PlayersSelectionPrefab")).GetComponent<PlayersSelectionViewPreview>();
            foreach (string prefab in new[] { "_playerPrefab", "_playerSamplePrefab" }) {
                var card = ((GameObject)EngineHost.GetField(list, prefab)).GetComponent<PlayerViewPreview>();
                foreach (string f in new[] { "_updateButton", "_notOnline", "_expired" }) ((GameObject)EngineHost.GetField(card, f)).SetActive(false);
            }
            PaginationBar(list);
            var buttons = new[] { "_codeValidationButton", "_addPlayerCodeValidationButton" }.Select(f => (UnityEngine.UI.Button)EngineHost.GetField(list, f)).ToList();
            if (buttons[0].onClick.GetPersistentEventCount() > 0) return;
            foreach (string f in new[] { "_InputFieldWithPlayerVR", "_InputFieldWithoutPlayerVR" }) {
                var field = (TMPro.TMP_InputField)EngineHost.GetField(list, f);
                field.onValueChanged.AddPersistentListener(list.OnPublicationCodeFieldChanged);
                field.onEndEdit.AddPersistentListener(list.OnEndEditPublicationNumber);
            }
            foreach (var button in buttons) button.onClick.AddPersistentListener(list.OnValidatePublicationNumber);
        }

        // The list's pagination bar (filter, search, sort, pages), pointing at the list; its search field and button call the bar.
        static void PaginationBar(PlayersSelectionViewPreview list) {
            if (list.GetComponentInChildren<PaginationSystemGenerate>(true) != null) return;
            GameObject bar = Child(list.gameObject, "PaginationSystem", "PaginationSystemGenerate");
            var pagination = bar.GetComponent<PaginationSystemGenerate>();
            EngineHost.SetField(pagination, "_playersSelectionViewPreview", list);
            Complete(bar);
            PageTextsInButtons(bar);
            ((TMPro.TMP_InputField)EngineHost.GetField(pagination, "_currentResearchInputFieldTextMeshPro")).onEndEdit.AddPersistentListener(pagination.OnEndEditResearchText);
            ((UnityEngine.UI.Button)EngineHost.GetField(pagination, "_researchButton")).onClick.AddPersistentListener(pagination.OnClickResearch);
        }

        // The 3D header's help button (the play mode's help) and the outline of the element its first page points at, hidden until then.
        static void HeaderHelp(Component view) {
            var header = (GameObject)EngineHost.GetField(view, "_HeaderPrefab");
            if (header.transform.Find("HelpButton") != null) return;
            var help = Child(header, "HelpButton", "Button", "HelpButtonView").GetComponent<HelpButtonView>();
            EngineHost.SetField(help, "_currentPage", HelpButtonView.HelpPage.PreviewPlayMode);
            help.GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(help.OnClickOnHelpButton);
            var outline = Child(header, "HelpOutline", "Image", "HelpElementOutlineView").GetComponent<HelpElementOutlineView>();
            EngineHost.SetField(outline, "_appearIndex", 1);
            outline.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }

        // The footers' measure unit, in its own box that a ruler on screen shows.
        static void FooterUnits(Component view) {
            foreach (string prefab in new[] { "_FooterPrefab", "_FooterHeaderMinimalUIPrefab" }) {
                var footer = ((GameObject)EngineHost.GetField(view, prefab)).GetComponent<AbstractFooterViewPreview>();
                var unit = (Component)EngineHost.GetField(footer, "_mesureUnitText");
                if (unit.transform.parent != footer.transform) continue;
                GameObject box = Child(footer.gameObject, "MesureUnit");
                unit.transform.SetParent(box.transform, false);
                box.SetActive(false);
            }
        }

        static GameObject VREnvironment() {
            var go = new GameObject("VREnvironment");
            go.layer = LayerMask.NameToLayer("VREnvironment");
            go.tag = "VREnvironment";
            Add(go, "VREnvironment");
            Complete(go);
            return go;
        }
    }
}
