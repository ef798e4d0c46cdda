// Utils: coroutines, scene and hierarchy helpers, UI placement, file-dialog filters, links to open and quality levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static partial class Utils {
    // What the web page's file dialog offers (ExternDialControler sends the name to the page).
    public enum BrowserFilterType {
        Conv3D,
        Media
    }

    #region Coroutines
    // Waits the given number of frames, then calls back.
    public static IEnumerator TempoCoroutine(Callback callback, int frames = 1) {
        // With frames at 0 or below nothing is yielded, so the callback runs as soon as the
        // coroutine starts.
        for (int i = 0; i < frames; i++) {
            yield return null;
        }
        if (callback != null) {
            callback();
        }
    }

    // Calls before, runs the routine to its end, then calls after.
    public static IEnumerator CoroutineWithBeforeAndAfterCallbacks(Callback before, IEnumerator routine, Callback after) {
        if (before != null) {
            before();
        }
        if (routine != null) {
            // Yielding a nested IEnumerator makes Unity run it to its end before this coroutine
            // goes on. A null routine still calls after.
            yield return routine;
        }
        if (after != null) {
            after();
        }
    }
    #endregion

    #region Scenes and hierarchy
    // True when the active scene is sceneName (or otherSceneName when given).
    public static bool IsOnSceneWanted(string sceneName, string otherSceneName = "") {
        string current = SceneManager.GetActiveScene().name;
        // An empty otherSceneName is never compared, so it can't match a scene with no name.
        return current == sceneName || (!string.IsNullOrEmpty(otherSceneName) && current == otherSceneName);
    }

    // "Root/Child/GrandChild": the names from the scene root down to the object.
    public static string GetRecursiveNamePath(this GameObject go) {
        if (go == null) {
            return "";
        }
        string path = go.name;
        Transform parent = go.transform.parent;
        while (parent != null) {
            path = parent.name + "/" + path;
            parent = parent.parent;
        }
        return path;
    }

    // The object at a path made by GetRecursiveNamePath, inactive objects below the root included; null when there is none.
    public static GameObject FindObjectInSceneByName(string path) {
        if (string.IsNullOrEmpty(path)) {
            return null;
        }
        // At most two parts: the root's name, and the rest of the path (which may hold more
        // slashes) for Transform.Find.
        string[] segments = path.Split(new[] { '/' }, 2);
        // GameObject.Find returns active objects only, and with a bare name it may return one
        // anywhere in the hierarchy, hence the climb to its root.
        GameObject root = GameObject.Find(segments[0]);
        if (root == null) {
            return null;
        }
        while (root.transform.parent != null) {
            root = root.transform.parent.gameObject;
        }
        // The object found was not a root, so fall back to a search of the whole path, which sees
        // active objects only.
        if (root.name != segments[0]) {
            return GameObject.Find(path);
        }
        if (segments.Length == 1) {
            return root;
        }
        // Transform.Find walks the relative path and finds inactive children too.
        Transform child = root.transform.Find(segments[1]);
        return child != null ? child.gameObject : null;
    }

    public static int GetNumberChildrenOfAGameObject(GameObject go) {
        return go == null ? 0 : go.transform.childCount;
    }

    // Moves the object under the scene's main "Canvas", drawn above its other children.
    public static void SetAsLastSiblingOfMainCanvas(GameObject go) {
        MoveUnderMainCanvas(go, false);
    }

    // Same, then places it at anchoredPosition in the canvas.
    public static void SetAsLastSiblingOfMainCanvas(GameObject go, Vector2 anchoredPosition) {
        if (MoveUnderMainCanvas(go, false)) {
            RectTransform rect = go.GetComponent<RectTransform>();
            if (rect != null) {
                rect.anchoredPosition = anchoredPosition;
            }
        }
    }

    // Same, keeping the object where it is on screen.
    public static void SetAsLastSiblingOfMainCanvasWorldPositionStays(GameObject go) {
        MoveUnderMainCanvas(go, true);
    }

    private static bool MoveUnderMainCanvas(GameObject go, bool worldPositionStays) {
        if (go == null) {
            return false;
        }
        // GameObject.Find sees only active objects. With no active "Canvas", go stays where it is
        // and false is returned.
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null) {
            return false;
        }
        // With worldPositionStays false, the local position, rotation and scale are kept, so the
        // anchors apply inside the canvas.
        go.transform.SetParent(canvas.transform, worldPositionStays);
        // The last sibling is drawn last, on top of the canvas's other children.
        go.transform.SetAsLastSibling();
        return true;
    }

    // Adds an EventTrigger entry calling action on the event type.
    public static void AddEventTriggerGameObject(GameObject go, EventTriggerType type, Action action) {
        if (go == null) {
            return;
        }
        EventTrigger trigger = go.GetComponent<EventTrigger>();
        if (trigger == null) {
            trigger = go.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        // Every call adds a new entry, even for an event type already there, so calling twice runs
        // action twice per event.
        entry.callback.AddListener((data) => {
            if (action != null) {
                action();
            }
        });
        trigger.triggers.Add(entry);
    }
    #endregion

    #region File dialogs
    // The folder of the last file opened or saved (PlayerPrefs "FileBrowserPath"); "" lets the dialog choose.
    public static string GetPreviousOpenPath() {
        string path = PlayerPrefs.GetString("FileBrowserPath", "");
        // A folder deleted since it was stored is treated like no folder.
        return !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : "";
    }

    public static ExtensionFilter[] GetImageFiltersFileBrowser() {
        // Extensions are given without the dot.
        return new[] { new ExtensionFilter("Image Files", "png", "jpg", "jpeg") };
    }

    public static ExtensionFilter[] GetMediaeFiltersFileBrowser() {
        return new[] {
            new ExtensionFilter("Media Files", "png", "jpg", "jpeg", "mp4", "webm", "pdf"),
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
            new ExtensionFilter("Video Files", "mp4", "webm"),
            new ExtensionFilter("PDF Files", "pdf")
        };
    }

    public static ExtensionFilter[] GetFile3DFiltersFileBrowser() {
        return new[] {
            new ExtensionFilter("3D Files", "step", "stp", "iges", "igs", "sldasm", "sldprt", "x_t", "x_b", "jt", "catproduct", "catpart", "3dxml", "stl", "obj", "fbx", "glb", "gltf")
        };
    }
    #endregion

    #region Links
    public static void OpenURLInNewTab(string url) {
        if (string.IsNullOrEmpty(url)) {
            return;
        }
        Application.OpenURL(url);
    }

    #endregion

    #region Settings
    // Switches to the quality level of that name (as listed in the project's quality settings).
    public static void SetQualityByName(string name) {
        string[] names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++) {
            if (names[i] == name) {
                // true applies the expensive changes, such as anti-aliasing, at once.
                QualitySettings.SetQualityLevel(i, true);
                return;
            }
        }
        // Names compare exactly and case-sensitively. With no match the current level stays.
        Debug.LogWarning("No quality level named " + name);
    }
    #endregion
}
