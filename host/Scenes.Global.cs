// The builders of the login/projects scene (my3DplayerGlobal) and of the generate pages (myGenerate).
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerGlobal (mode Global), "View" with ViewGlobal and its page prefabs; GlobalModelManager makes itself.
        static void BuildGlobal() {
            Controller("ControlerGlobal", "ControlerGlobal", "Global");
            Canvas();
            View("ViewGlobal");
            MainCamera();
            EventSystem();
        }

        // ControllerGenerate keeps a Generate mode already set (Generate3D when the scene is opened directly);
        // "View" with ViewGenerate, whose main prefab goes under the Canvas.
        static void BuildGenerate() {
            Controller("ControllerGenerate", "ControllerGenerate", "Generate3D");
            GameObject canvas = Canvas();
            View("ViewGenerate", v => EngineHost.SetField(v, "_canvas", canvas.transform));
            MainCamera();
            Light();
            EventSystem();
        }
    }
}
