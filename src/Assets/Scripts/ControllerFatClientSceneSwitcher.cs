/*
 * Picks the startup scene from a custom-scheme link. Awake copies streaming assets into persistent
 * data and subscribes to deep-link activation. It then passes the process command line through the
 * same parser that later links use. The serialized viewer mode selects which scheme prefix and
 * which preview/external-viewer scene pair apply. Text after the prefix is corrected by Utils and
 * parsed as JSON into CustomSchemeParameters. A type of "externalViewer" opens the external viewer
 * scene; any other type, or a missing prefix, opens the preview scene.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


public class ControllerFatClientSceneSwitcher : MonoBehaviour {
    private enum ViewerMode {
        My3DViewer,
        MyVRViewer
    };


    /// <summary>
    /// Cached by Instance and looked up by the object name "ControllerFatClientSceneSwitcher"; if
    /// no object has that name, Find returns null and GetComponent throws.
    /// </summary>
    private static ControllerFatClientSceneSwitcher instance;
    
    
    [SerializeField]
    private ViewerMode _viewerMode;
    
    private string _m3vDeepLinkURLPrefix = "my3dviewer:";
    private string _m3vPreviewScene = "my3DplayerPreview";
    private string _m3vExternalViewerScene = "my3DplayerExternalViewer";

    private string _mvvDeepLinkURLPrefix = "myvrviewer:";
    private string _mvvPreviewScene = "my3DplayerPreviewVR";
    private string _mvvExternalViewerScene = "my3DplayerExternalViewerVR";

    private CustomSchemeParameters _customSchemeParameters;

    public static ControllerFatClientSceneSwitcher Instance {
        get {
            if (instance == null) {
                instance = GameObject.Find("ControllerFatClientSceneSwitcher").GetComponent<ControllerFatClientSceneSwitcher>();
            }

            return instance;
        }
    }


    private void Awake() {
        // Runs before either scene-selection path, so the copied files are in place before the
        // first scene load is requested.
        Utils.CopyEntireDirectoryToAnotherDirectory(Application.streamingAssetsPath, Application.persistentDataPath);

        Application.deepLinkActivated += onDeepLinkActivated;
        // The whole command line is parsed like a link, so a launch whose arguments carry the
        // scheme picks its scene at startup, while a plain launch has no prefix and gets the
        // preview scene.
        ReadCustomURLSchemeAndSwitchScene(System.Environment.CommandLine);
    }

    void onDeepLinkActivated(string url) {
        ReadCustomURLSchemeAndSwitchScene(url);
    }

    private void ReadCustomURLSchemeAndSwitchScene(string deepLinkURL) {
        
        string _DeepLinkURLPrefix = null;
        string _Preview = null;
        string _ExternalViewer = null;

        if (_viewerMode == ViewerMode.My3DViewer) {
            _DeepLinkURLPrefix = _m3vDeepLinkURLPrefix;
            _Preview = _m3vPreviewScene;
            _ExternalViewer = _m3vExternalViewerScene;
        } else if (_viewerMode == ViewerMode.MyVRViewer) {
            _DeepLinkURLPrefix = _mvvDeepLinkURLPrefix;
            _Preview = _mvvPreviewScene;
            _ExternalViewer = _mvvExternalViewerScene;
        }
        
        // Contains matches anywhere in the string, so a command line that starts with the
        // executable path still matches when a link follows it.
        if (string.IsNullOrEmpty(deepLinkURL) || !deepLinkURL.Contains(_DeepLinkURLPrefix)) {
            SceneManager.LoadScene(_Preview);
            return;
        }
        
        deepLinkURL = Utils.CorrectURLFromWeb(deepLinkURL);
        // Everything up to and including the first prefix is dropped; for
        // "myvrviewer:{"type":"externalViewer"}", IndexOf is 0 and the prefix length is 11, so
        // Remove(0, 11) leaves just the JSON object.
        _customSchemeParameters = JsonUtility.FromJson<CustomSchemeParameters>(deepLinkURL.Remove(0, deepLinkURL.IndexOf(_DeepLinkURLPrefix) + _DeepLinkURLPrefix.Length));

        switch (_customSchemeParameters.type) {
            case "preview":
                SceneManager.LoadScene(_Preview);
                break;
            case "externalViewer":
                SceneManager.LoadScene(_ExternalViewer);
                break;
            default:
                SceneManager.LoadScene(_Preview);
                break;
        }
    }
}
