// The scene builders: each creates a scene's root objects under the names the code finds them by, with the project's components.
using UnityEngine;

namespace Host {
    public static class Scenes {
        public const string Boot = "my3DviewerFatClient";
        public static bool VR;   // --vr: the boot scene of the myVRviewer build

        public static void RegisterAll() {
            EngineHost.RegisterScene(Boot, BuildBoot);
        }

        // The desktop launcher: ControllerFatClientSceneSwitcher reads the deep link and loads the preview or external viewer.
        static void BuildBoot() {
            var go = new GameObject("ControllerFatClientSceneSwitcher");
            var switcher = go.AddComponent<ControllerFatClientSceneSwitcher>();
            if (VR) EngineHost.SetField(switcher, "_viewerMode", "MyVRViewer");
            EngineHost.FillUnsetReferences(go);
        }
    }
}
