// The builders of the step editor (my3DplayerStepsEditor) and of the model viewer (my3DplayerModelViewer): one ControlerEditor, two modes.
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerEditor with the mode, "View" with ViewEditor whose footer prefab depends on the mode and whose options popup keeps
        // the viewer's background colour picker hidden (it sets the external viewer's camera);
        // the camera carries the old transform gizmo the animation panel uses. ModelEditor makes itself.
        static void BuildEditor(string mode) {
            Controller("ControlerEditor", "ControlerEditor", mode);
            Canvas();
            View("ViewEditor", v => {
                SetPrefab(v, "_FooterViewPrefab", mode == "StepEditor" ? "StepFooterViewEditor" : "FooterModelViewerViewEditor");
                SetPrefab(v, "_OptionsPopupViewPrefab", "OptionsPopupView");
            });
            MainCamera("PersonalizedOldTransformGizmo", "HighlightingEffect");
            Light();
            EventSystem();
        }
    }
}
