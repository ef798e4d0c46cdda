// The builders of the external viewer (my3DplayerExternalViewer) and of its VR variant (my3DplayerExternalViewerVR).
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // ControlerExternalViewer (mode ExternalViewer), "View" with ViewExternalViewer; the camera carries the
        // highlighting effect the controller turns on; ModelExternalViewer and CameraManager make themselves.
        static void BuildExternalViewer(bool vr) {
            Controller("ControlerExternalViewer", "ControlerExternalViewer", "ExternalViewer");
            Canvas();
            View("ViewExternalViewer");
            MainCamera("HighlightingEffect");
            Light();
            EventSystem();
            if (vr) VREnvironment();
        }
    }
}
