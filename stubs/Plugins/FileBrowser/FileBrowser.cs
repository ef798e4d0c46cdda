// Stand-in for Crosstales FileBrowser (Crosstales.FB): the OS file dialogs answer at once with the paths queued through EngineHost.SetFileDialogAnswer (none = cancelled).
using System;
using UnityEngine;

namespace Crosstales.FB {
    public partial struct ExtensionFilter {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions) {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static partial class FileBrowser {
        public static void OpenFilesAsync(Action<string[]> cb, string title, string directory, bool multiselect, params ExtensionFilter[] extensions) {
            // In these dialogs the directory, default name and extension filters are ignored, so
            // any queued path comes back, unlike the real dialogs, which open there and filter by
            // extension.
            string[] paths = EngineHost.TakeFileDialogAnswer("OpenFiles: " + title);
            if (!multiselect && paths.Length > 1) paths = new[] { paths[0] };
            if (cb != null) cb(paths);
        }

        // Answers the chosen path, or "" when cancelled.
        public static void SaveFileAsync(Action<string> cb, string title, string directory, string defaultName, params ExtensionFilter[] extensions) {
            string[] paths = EngineHost.TakeFileDialogAnswer("SaveFile: " + title);
            if (cb != null) cb(paths.Length > 0 ? paths[0] : string.Empty);
        }

        public static void OpenFoldersAsync(Action<string[]> cb, bool multiselect = true) {
            string[] paths = EngineHost.TakeFileDialogAnswer("OpenFolders");
            if (!multiselect && paths.Length > 1) paths = new[] { paths[0] };
            if (cb != null) cb(paths);
        }
    }
}
