/*
 * Holds serializable data on an application's release history and download links. AppVersion pairs
 * a file-time timestamp string with a flag for a mandatory update. VersionControl keeps an ordered
 * list of these plus installer and store links. HasForceUpdateToDo reads the list from its end, so
 * it must be sorted oldest first. The link and name lookups choose either by the mode flags on
 * AbstractControler or by an AppVersionControl value.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Each version have a time stamp and a flag to say if this update is mandatory.
/// </summary>
[Serializable]
public class AppVersion
{
    /// <summary>
    /// HasForceUpdateToDo parses this with long.Parse and DateTime.FromFileTime. It must be a
    /// non-negative decimal count; the default of -1 would make FromFileTime throw.
    /// </summary>
    public string _timestamp = "-1";
    public bool _forceUpdate = false;

    public AppVersion(string timestamp, bool forceUpdate)
    {
        _timestamp = timestamp;
        _forceUpdate = forceUpdate;
    }

    /// <summary>
    /// Overwrites both fields in place, so an existing entry can be reused without building a new
    /// one.
    /// </summary>
    public void SetVersion(string timestamp, bool forceUpdate)
    {
        _timestamp = timestamp;
        _forceUpdate = forceUpdate;
    }
}

/// <summary>
/// Contains the versions historic and redirections links for each soft.
/// </summary>
[Serializable]
public class VersionControl
{
    /// <summary>
    /// Kept oldest first; both HasForceUpdateToDo and GetLastAppVersion take the last element as
    /// the newest release.
    /// </summary>
    public List<AppVersion> _appVersions = new List<AppVersion>();
    /// <summary>
    /// The installer links share the EditorConfigConst.M3PURLDL prefix; several of the fields below
    /// hold the same address.
    /// </summary>
    public string _installerPCUrl = EditorConfigConst.M3PURLDL + "Installer/my3DviewerSetup.exe";
    public string _installerPCEditorUrl = EditorConfigConst.M3PURLDL + "Installer/my3DplayerEditorSetup.exe";
    public string _installerPCVRUrl = EditorConfigConst.M3PURLDL + "Installer/myVRviewerSetup.exe";
    public string _androidVersion = "https://play.google.com/store/apps/details?id=com.sysaza.my3dviewer";
    public string _iosVersion = "https://apps.apple.com/us/app/my3dviewer/id1616617377";
    public string _androidVersionExternalViewer = "https://play.google.com/store/apps/details?id=com.sysaza.threedviewer";
    public string _iosVersionExternalViewer = "itms://itunes.apple.com/us/app/3dviewer/id1558683360?l=fr&ls=1&mt=8";
    public string _installerPCExternalViewerUrl = EditorConfigConst.M3PURLDL + "Installer/my3DviewerSetup.exe";
    public string _installerPCmy3DviewerURL = EditorConfigConst.M3PURLDL + "Installer/my3DviewerSetup.exe";
    public string _androidVersionmy3Dviewer = "https://play.google.com/store/apps/details?id=com.sysaza.my3dviewer";
    public string _iOSVersionmy3Dviewer = "https://apps.apple.com/us/app/my3dviewer/id1616617377";
    public string _installerPCmyVRviewerURL = EditorConfigConst.M3PURLDL + "Installer/myVRviewerSetup.exe";

    /// <summary>
    /// Test if one of the versions is more recent than the CurrentVersion and if this last one is for a mandatory version.
    /// </summary>
    /// <param name="dateCurrentVersion"></param>
    /// <returns></returns>
    public bool HasForceUpdateToDo(DateTime dateCurrentVersion)
    {
        // The scan walks back only while entries are newer than the current version. With entries
        // [A, B forced, C], a current version older than B checks C, then B, and returns true. A
        // current version between B and C checks only C and returns false.
        for (int i = _appVersions.Count - 1; i >= 0 && DateTime.FromFileTime(long.Parse(_appVersions[i]._timestamp)) > dateCurrentVersion; i--)
        {
            if (_appVersions[i]._forceUpdate)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Get the most recent version
    /// </summary>
    /// <returns> Last app version</returns>
    public AppVersion GetLastAppVersion()
    {
        // Throws ArgumentOutOfRangeException when the list is empty.
        return _appVersions[_appVersions.Count - 1];
    }

    public static string GetAppVersionNameForAppVersionControl(AppVersionControl version)
    {
        // The name is the VERSIONCONTROL prefix followed by the enum member name, such as the
        // prefix plus "EditorPC".
        return AbstractControler.VERSIONCONTROL + version.ToString();
    }

    public static string GetAppVersionNameForCurrentPlatformAndMode()
    {
        // The first true mode flag wins, so the order of these checks decides the result when
        // several flags are set; WebGL is the fallback.
        string appName = AbstractControler.VERSIONCONTROL;
        if (AbstractControler.IsGlobalMode)
        {
            return appName + AppVersionControl.EditorPC.ToString();
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            return appName + AppVersionControl.ExternalViewerPC;
        }
        else if (AbstractControler.IsPreviewMode)
        {
            return appName + AppVersionControl.PreviewPC;
        }
        else if (AbstractControler.IsMy3DViewerMode)
        {
            return appName + AppVersionControl.My3DViewerPC;
        }
        else if (AbstractControler.IsMyVRViewerMode)
        {
            return appName + AppVersionControl.MyVRViewerPC;
        }
        else
        {
            return appName + AppVersionControl.WebGL;
        }
    }

    /// <summary>
    /// Uses the same flag order as GetAppVersionNameForCurrentPlatformAndMode but returns an empty
    /// string, not a WebGL link, when no flag is set.
    /// </summary>
    public string GetDownloadLink()
    {
        if (AbstractControler.IsGlobalMode)
        {
            return _installerPCEditorUrl;
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            return _installerPCExternalViewerUrl;
        }
        else if (AbstractControler.IsPreviewMode)
        {
            return _installerPCUrl;
        }
        else if (AbstractControler.IsMy3DViewerMode)
        {
            return _installerPCmy3DviewerURL;
        }
        else if (AbstractControler.IsMyVRViewerMode)
        {
            return _installerPCmyVRviewerURL;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Any AppVersionControl value without a case here, including WebGL if it reaches this switch,
    /// gets an empty string.
    /// </summary>
    public string GetDownloadLink(AppVersionControl version)
    {
        switch (version)
        {
            case AppVersionControl.PreviewPC:
                return _installerPCUrl;
            case AppVersionControl.PreviewVR:
                return _installerPCVRUrl;
            case AppVersionControl.PreviewAndroid:
                return _androidVersion;
            case AppVersionControl.ExternalViewerAndroid:
                return _androidVersionExternalViewer;
            case AppVersionControl.PreviewIOS:
                return _iosVersion;
            case AppVersionControl.ExternalViewerIOS:
                return _iosVersionExternalViewer;
            case AppVersionControl.EditorPC:
                return _installerPCEditorUrl;
            case AppVersionControl.ExternalViewerPC:
                return _installerPCmy3DviewerURL;
            case AppVersionControl.My3DViewerPC:
                return _installerPCmy3DviewerURL;
            case AppVersionControl.My3DViewerAndroid:
                return _androidVersionmy3Dviewer;
            case AppVersionControl.My3DVieweriOS:
                return _iOSVersionmy3Dviewer;
            case AppVersionControl.MyVRViewerPC:
                return _installerPCmyVRviewerURL;
            default:
                return "";
        }
    }
}
