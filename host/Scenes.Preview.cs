// The builders of the preview player (my3DplayerPreview) and of its VR variant (my3DplayerPreviewVR).
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerPreview (mode Preview; the VR variant is told by the scene name), "View" with ViewPreview;
        // ModelPreview and CameraManager make themselves. In VR: "VREnvironment"; VRManager comes from its Resources prefab.
        static void BuildPreview(bool vr) {
            Controller("ControlerPreview", "ControlerPreview", "Preview");
            Canvas();
            View("ViewPreview");
            MainCamera();
            Light();
            EventSystem();
            if (vr) VREnvironment();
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
