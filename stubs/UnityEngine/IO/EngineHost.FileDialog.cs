// Stand-in host side of the operating-system file dialogs (Crosstales FileBrowser): the answers the host or a test queues, one per dialog.
using System.Collections.Generic;

namespace UnityEngine {
    public static partial class EngineHost {
        static readonly Queue<string[]> s_fileDialogAnswers = new Queue<string[]>();

        // Every file dialog opened, in order ("OpenFiles: title", "SaveFile: title", "OpenFolders").
        public static readonly List<string> FileDialogsOpened = new List<string>();

        // Queues the answer of the next file dialog; no path (or an empty one) answers as a cancelled dialog.
        public static void SetFileDialogAnswer(params string[] paths) {
            s_fileDialogAnswers.Enqueue(paths ?? new string[0]);
        }

        public static void ClearFileDialogAnswers() {
            s_fileDialogAnswers.Clear();
            FileDialogsOpened.Clear();
        }

        static partial void ResetPlugins() {
            ClearFileDialogAnswers();
        }

        // Called by the file browser stand-in: the queued answer, or none (cancelled) when nothing is queued.
        public static string[] TakeFileDialogAnswer(string dialog) {
            FileDialogsOpened.Add(dialog);
            if (s_fileDialogAnswers.Count == 0) {
                Debug.Log("File dialog '" + dialog + "' opened with no answer queued: cancelled.");
                return new string[0];
            }
            List<string> paths = new List<string>();
            foreach (string p in s_fileDialogAnswers.Dequeue()) if (!string.IsNullOrEmpty(p)) paths.Add(p);
            return paths.ToArray();
        }
    }
}
