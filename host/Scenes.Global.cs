// The builders of the login/projects scene (my3DplayerGlobal) and of the generate pages (myGenerate).
using System;
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerGlobal (mode Global), "View" with ViewGlobal and its page prefabs; GlobalModelManager makes itself.
        static void BuildGlobal() {
            Controller("ControlerGlobal", "ControlerGlobal", "Global");
            Canvas();
            GlobalPageParts(View("ViewGlobal"));
            MainCamera();
            EventSystem();
        }

        // What the pages' prefabs hold beside their serialized fields: the objects the code reaches by parent or child index,
        // two fields set to one object, and the persistent calls of buttons that the code clicks.
        static void GlobalPageParts(Component view) {
            // the premium players page: the pagination's texts inside their buttons, inside their groups
            Component players = ((GameObject)EngineHost.GetField(view, "_generatePlayersPagePrefab")).GetComponent<PlayersPageViewGlobal>();
            var bar = (GameObject)EngineHost.GetField(players, "_paginationSytemContainer");
            bar.SetActive(false);
            PageTextsInButtons(bar);
            // a tile's delete toggle
            var tile = ((GameObject)EngineHost.GetField(players, "_playerPrefab")).GetComponent<PlayerViewGeneratePremium>();
            var tick = (UnityEngine.UI.Toggle)EngineHost.GetField(tile, "_deleteToggle");
            if (tick.onValueChanged.GetPersistentEventCount() == 0) tick.onValueChanged.AddPersistentListener(tile.OnValueChangedDeleteToggle);
            // the filter list's six buttons (All ... Manuel)
            var filters = (Component)EngineHost.GetField(players, "_playersFilters");
            var container = (Transform)EngineHost.GetField(filters, "_container");
            if (container.GetComponentsInChildren<GenericListElementView>(true).Length == 0) {
                EngineHost.SetField(filters, "_updateButtonListWithClickedChildText", true);
                for (int i = 0; i < 6; i++) Complete(Child(container.gameObject, "Filter" + i, "Button", "GenericListElementView"));
            }
            // the recorder popup's path field is the one it checks
            Component recorder = ((GameObject)EngineHost.GetField(view, "_optionPopupRecorderPrefab")).GetComponent<RecorderSettingsPopupViewGlobal>();
            EngineHost.SetField(recorder, "inputFieldPathText", EngineHost.GetField(recorder, "pathText"));
            // the new player page: the loading and missing-part pages inside their container, the missing part hidden
            Component newPlayer = ((GameObject)EngineHost.GetField(view, "_NewPlayerPagePrefab")).GetComponent<NewPlayerPageViewGlobal>();
            var box = (GameObject)EngineHost.GetField(newPlayer, "_loadingAndMissingPartContainer");
            foreach (string f in new[] { "_loadingPage", "_missingPartPage" }) ((GameObject)EngineHost.GetField(newPlayer, f)).transform.SetParent(box.transform, false);
            ((GameObject)EngineHost.GetField(newPlayer, "_missingPartPage")).SetActive(false);
            // the login page's connect button (Return clicks it)
            var login = ((GameObject)EngineHost.GetField(view, "_LoginPagePrefab")).GetComponent<LoginPageViewGlobal>();
            var connect = (UnityEngine.UI.Button)EngineHost.GetField(login, "_ConnectButton");
            if (connect.onClick.GetPersistentEventCount() == 0)
                connect.onClick.AddPersistentListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), login, "OnConnectButtonClick"));
        }

        // A pagination bar's previous and next page texts inside their buttons, inside their groups (the code shows the groups).
        static void PageTextsInButtons(GameObject bar) {
            Component pagination = bar.GetComponent<PaginationSystemGenerate>();
            foreach (string f in new[] { "_previousPageViewerTextObject", "_nextPageViewerTextObject" }) {
                var text = (Component)EngineHost.GetField(pagination, f);
                if (text.transform.parent != bar.transform) continue;
                GameObject button = Child(Child(bar, f + "Group"), f + "Button");
                text.transform.SetParent(button.transform, false);
            }
        }

        // ControllerGenerate keeps a Generate mode already set (Generate3D when the scene is opened directly);
        // "View" with ViewGenerate, whose main prefab goes under the Canvas.
        static void BuildGenerate() {
            Controller("ControllerGenerate", "ControllerGenerate", "Generate3D");
            GameObject canvas = Canvas();
            Component view = View("ViewGenerate", v => EngineHost.SetField(v, "_canvas", canvas.transform));
            // the premium page animates; its closing clip ends with an event that hides it
            Component main = ((GameObject)EngineHost.GetField(view, "_generateMainPrefab")).GetComponent<MainPrefabViewGenerate>();
            var closing = new AnimationClip { name = "Closing" };
            closing.AddEvent(new AnimationEvent { functionName = "OnClosingAnimationEnd", time = 0.25f });
            var animator = (Animator)Add((GameObject)EngineHost.GetField(main, "_premiumPage"), "Animator");
            animator.runtimeAnimatorController = EngineHost.NewAnimatorController(new AnimationClip { name = "Opening" }, closing);
            FormCalls((FormViewGenerate)EngineHost.GetField(main, "_formViewGenerate"));
            MainCamera();
            Light();
            EventSystem();
        }

        // The form's persistent calls: its fields keep and check what is typed (the recipients again when left), its buttons share or view.
        static void FormCalls(FormViewGenerate form) {
            var share = (UnityEngine.UI.Button)EngineHost.GetField(form, "_shareButton");
            if (share.onClick.GetPersistentEventCount() > 0) return;
            ((TMPro.TMP_InputField)EngineHost.GetField(form, "_titleTMPInputField")).onValueChanged.AddPersistentListener(form.OnTitleInputFieldChange);
            ((TMPro.TMP_InputField)EngineHost.GetField(form, "_messageTMPInputField")).onValueChanged.AddPersistentListener(form.OnMessageInputFieldChange);
            foreach (string f in new[] { "_recipient3DInputField", "_recipientVRInputField" }) {
                var field = (TMPro.TMP_InputField)EngineHost.GetField(form, f);
                field.onValueChanged.AddPersistentListener(form.OnRecipientsInputFieldChange);
                field.onEndEdit.AddPersistentListener(form.OnEndEditCheckValidEmail);
            }
            share.onClick.AddPersistentListener(form.OnClickShare);
            ((UnityEngine.UI.Button)EngineHost.GetField(form, "_viewButton")).onClick.AddPersistentListener(form.OnClickView);
        }
    }
}
