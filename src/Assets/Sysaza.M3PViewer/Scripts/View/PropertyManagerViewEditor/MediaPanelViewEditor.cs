/*
 * Property-manager panel that lists a POI's media and lets the user add a file from a picker.
 * UpdateMediaList rebuilds the rows from scratch each time. A picked file is handed to
 * ModelEditor, which adds it to the current POI.
 */
using Crosstales.FB;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MediaPanelViewEditor : AbstractPanelViewEditor
{
    [SerializeField]
    private GameObject _mediaPrefab;

    [SerializeField]
    private GameObject _mediasParent;

    private List<MediaViewElement> _mediaElements;

    public void UpdateMediaList(List<ModelScenePOIMedia> medias)
    {
        CleanMediasLsit();

        if (medias != null)
        {
            foreach (ModelScenePOIMedia media in medias)
            {
                MediaViewElement mediaElement = Instantiate(_mediaPrefab, _mediasParent.transform).GetComponent<MediaViewElement>();
                mediaElement.Init(media);
                _mediaElements.Add(mediaElement);
            }
        }        
    }

    public void CleanMediasLsit()
    {
        if (_mediaElements != null)
        {
            foreach (MediaViewElement mediaElement in _mediaElements)
            {
                Destroy(mediaElement.gameObject);
            }
            _mediaElements.Clear();
        }
        // Creating the list here also covers the first call, when no list exists yet.
        _mediaElements = new List<MediaViewElement>();
    }



    #region Add new media to the player.

    public void OnClickAddNewMedia()
    {
        ShowOpenFileDialogCoroutine();
    }

    public void ShowOpenFileDialogCoroutine()
    {
        // Multiple selection is off. callbackWritePaths uses only the first path and ignores a
        // null, empty or empty-first result.
        FileBrowser.OpenFilesAsync((paths) =>
        {
            callbackWritePaths(paths);
        },
        InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false,  Utils.GetMediaeFiltersFileBrowser());
    }

    private void callbackWritePaths(params string[] paths)
    {
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            SetMediaPath(paths[0]);
        }
    }

    private void SetMediaPath(string mediaPath)
    {
        if (!string.IsNullOrEmpty(mediaPath))
        {
            // The chosen file's folder is stored under FileBrowserPath in PlayerPrefs before the
            // media is added.
            PlayerPrefs.SetString("FileBrowserPath", Path.GetDirectoryName(mediaPath));
            ModelEditor.Instance.AddMediaFromPathToCurrentPOI(mediaPath);
        }
    }

    #endregion
}
