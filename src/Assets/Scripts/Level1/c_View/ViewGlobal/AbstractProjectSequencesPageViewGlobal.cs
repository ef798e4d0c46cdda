/*
 * Exports and imports the current project as a CSV file through native file dialogs, on top of the
 * previous-page navigation of its base. Saving asks GlobalModelManager for the project CSV and
 * writes it to the chosen path. Opening reads the first chosen file as text and hands it to
 * ControlerGlobal as UTF-8 bytes. Both dialogs filter on the csv extension and start in the folder
 * given by Utils.GetPreviousOpenPath.
 */
using UnityEngine;
using TMPro;
using Crosstales.FB;
using System.Text;
using System.IO;

public class AbstractProjectSequencesPageViewGlobal : AbstractPageViewGlobal {

    #region PlayerPageUiMethods

    public void ShowSaveCSVDialogCoroutine() {
        string titleBrowserCSV = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_LocalizationFilename");
        FileBrowser.SaveFileAsync((path) => {
            callbackSave(path);
        }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), titleBrowserCSV, new ExtensionFilter("csv", "csv"));
    }


    /// <summary>
    /// A null or empty path skips the export, so no CSV is requested and no file is written.
    /// </summary>
    void callbackSave(string path) {
        if (!string.IsNullOrEmpty(path)) {
            GlobalModelManager.Instance.GetCSVForCurrentProject((csv) => {
                File.WriteAllText(path, csv);
            });
        }
    }

    public void ShowOpenCsvDialogCoroutine() {
        FileBrowser.OpenFilesAsync((paths) => {
            callbackCsvPaths(paths);
        }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, new ExtensionFilter("csv", "csv"));
    }

    /// <summary>
    /// Only the first selected path is read; a null array, an empty array or an empty first entry
    /// does nothing.
    /// </summary>
    private void callbackCsvPaths(string[] paths) {
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
            //file read process
            var encoding = Encoding.GetEncoding("iso-8859-1");
            string bytes;
            try {
                // the file saved by callbackSave is UTF-8; one saved again by a spreadsheet may be Latin-1
                bytes = File.ReadAllText(paths[0], new UTF8Encoding(false, true));
            } catch (DecoderFallbackException) {
                // Strict UTF-8 decoding throws on invalid byte sequences, which is what routes
                // such a file into this Latin-1 read.
                bytes = File.ReadAllText(paths[0], encoding);
            }
            // Whatever the file's encoding, the controller receives UTF-8 bytes; for example a
            // Latin-1 é, stored as the single byte 0xE9, is sent as the two bytes C3 A9.
            var utf8Bytes = Encoding.UTF8.GetBytes(bytes);
            if (utf8Bytes != null) {
                ControlerGlobal.Instance.UpdateCSVFile(utf8Bytes);
            }
        }
    }
    #endregion PlayerPageUiMethods




}
