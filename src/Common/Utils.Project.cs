// Utils: the members that go through the project's managers (model limits, download links, service status).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils {
    // The current model limits along the axis' non-zero components, widened by 2 units: [min, max] for a cross-section.
    public static List<Vector3> GetExtremePointsLimitFromAxis(Vector3 axis) {
        ModelLimits limits = AbstractControler.AbstractInstance.GetCurrentModelLimits();
        Vector3 vectorMin = new Vector3(
            axis.x != 0 ? limits.GetPanXmin() - 2 : 0,
            axis.y != 0 ? limits.GetPanYmin() - 2 : 0,
            axis.z != 0 ? limits.GetPanZmin() - 2 : 0);
        Vector3 vectorMax = new Vector3(
            axis.x != 0 ? limits.GetPanXmax() + 2 : 0,
            axis.y != 0 ? limits.GetPanYmax() + 2 : 0,
            axis.z != 0 ? limits.GetPanZmax() + 2 : 0);
        return new List<Vector3>() { vectorMin, vectorMax };
    }

    // Opens the download page of an app version; the links are those of the default VersionControl (download site installers and stores).
    public static void OpenDownloadLinkForVersion(UtilsVariables.DownloadVersion version) {
        VersionControl links = new VersionControl();
        string installers = EditorConfigConst.M3PURLDL + "Installer/";
        string url;
        switch (version.ToString()) {
            case "PCInstaller": url = links._installerPCUrl; break;
            case "VRInstaller": url = links._installerPCVRUrl; break;
            case "PCPortable": url = installers + "my3DviewerPortable.zip"; break;
            case "VRPortable": url = installers + "myVRviewerPortable.zip"; break;
            case "Android": url = links._androidVersion; break;
            case "IOS": url = links._iosVersion; break;
            case "PCEditorInstaller": url = links._installerPCEditorUrl; break;
            case "PCEditorPortable": url = installers + "my3DplayerEditorPortable.zip"; break;
            case "PCExternalViewInstaller": url = links._installerPCExternalViewerUrl; break;
            case "PCExternalViewerPortable": url = installers + "my3DviewerPortable.zip"; break;
            case "VRViewer": url = links._installerPCmyVRviewerURL; break;
            case "M3PViewer": url = links._installerPCmy3DviewerURL; break;
            default: url = ""; break;
        }
        if (string.IsNullOrEmpty(url)) {
            Debug.LogWarning("No download link for " + version);
            return;
        }
        Application.OpenURL(url);
    }

    // Reads ServiceStatus/ServiceStatus.json on the download site and calls back with it; no call back when it can't be read.
    public static void GetServiceStatus(Callback<ServiceStatus> callback) {
        BackendCommunicator communicator = ResourcesManager.backendCommunicator;
        if (communicator == null) {
            return;
        }
        communicator.GetServiceStatus((string json) => {
            ServiceStatus status = null;
            if (!string.IsNullOrWhiteSpace(json)) {
                try {
                    status = JsonUtility.FromJson<ServiceStatus>(json);
                } catch (Exception e) {
                    Debug.LogWarning("Service status unreadable: " + e.Message);
                }
            }
            if (status != null && callback != null) {
                callback(status);
            }
        });
    }
}
