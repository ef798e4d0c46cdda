/*
 * Base panel for previewing, taking, opening and saving a screenshot image. Most actions are empty
 * virtual hooks for subclasses to fill, while the base supplies the flash effect, the file dialogs
 * and PNG saving. Start hides the download button and asks the subclass to load a picture;
 * SetImageWithTexture shows the button again only once a non-null texture reaches _image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrintScreenPanel : MonoBehaviour
{
    [SerializeField]
    protected Image _image;

    [SerializeField]
    protected GameObject _FlashEditorPrefab;

    [SerializeField]
    protected GameObject PanelModifiedIcon;

    [SerializeField]
    protected GameObject _ButtonDowloadLoadPicture;

    protected ScreenShotLayer _screenShotLayer;

    private bool _hasScreenShot;

    protected bool HasScreenShot
    {
        get => _hasScreenShot;
        set => _hasScreenShot = value;
    }


    public virtual void Start()
    {
        _ButtonDowloadLoadPicture.SetActive(false);
        SetImagePicture();
    }

    public virtual void InitScreenShotPreview() { }

    public void OnClickScreenShoot()
    {
        TakeScreenShoot();
        DisplayFlash();
    }

    public virtual void OnClickOpenImage() { }

    public virtual void OnClickSaveImage()
    {
        ShowSaveFileDialogCoroutine();
    }

    public virtual void OnClickClosePanel() { }

    protected virtual void TakeScreenShoot() { }

    protected virtual void SetImagePicture() { }

    protected void SetImageWithTexture(Texture2D texture)
    {
        if(texture != null)
        {
            _ButtonDowloadLoadPicture.SetActive(true);
            Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _image);
        }
    }

    public virtual void DisplayFlash()
    {
        // Needs an object named Canvas in the scene to host the flash. The width is 50 plus the
        // tree view window width when that node is open (300 becomes 350), and 50 otherwise;
        // height and x position stay at 50, and y stays at 0.
        FlashViewEditor flashViewEditor = Instantiate(_FlashEditorPrefab, GameObject.Find("Canvas").transform).GetComponent<FlashViewEditor>();

        float widthPanel    = 0;
        float heightPanel   = 50;
        float posXWanted    = 50;
        float posYWanted    = 0;

        widthPanel = AbstractView.AbstractInstance.IsTreeViewNodeOpen() ? AbstractView.AbstractInstance.GetTreeViewNodeRectWindow().width + 50 : 50;
        flashViewEditor.Init(widthPanel, heightPanel, posXWanted, posYWanted);
    }


    ////////////////////////////
    //OPEN PICTURE IN FILE PART
    ////////////////////////////
    #region OpenAFile
    public void ShowOpenFileDialogCoroutine()
    {
        // The dialog answers asynchronously; only the first returned path is used, and a null or
        // empty result, or one whose first entry is empty, is ignored.
        Crosstales.FB.FileBrowser.OpenFilesAsync(paths => {
            callbackWritePaths(paths);
        }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), false, Utils.GetImageFiltersFileBrowser());
    }

    protected void callbackWritePaths(params string[] paths)
    {
        if (paths != null && paths.Length != 0 && !string.IsNullOrEmpty(paths[0]))
        {
            SetImagePath(paths[0]);
        }
    }

    protected virtual void SetImagePath(string imagePath)
    {
    }
    #endregion
    ////////////////////////////
    //SAVE PICTURE IN FILE PART
    ////////////////////////////
    #region SaveAFile

    public void ShowSaveFileDialogCoroutine()
    {
        Crosstales.FB.FileBrowser.SaveFileAsync(path => {
            callbackSave(path);
        }, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Open"), Utils.GetPreviousOpenPath(), "image", Utils.GetImageFiltersFileBrowser());
    }

    private void callbackSave(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            SaveImagePath(path);
        }
    }


    private void SaveImagePath(string imagePath)
    {
        if (!string.IsNullOrEmpty(imagePath))
        {
            // Encodes whatever texture _image currently shows; the cast requires it to be a
            // Texture2D, and File.WriteAllBytes replaces any existing file at that path.
            Texture2D tex = (Texture2D)_image.mainTexture;
            System.IO.File.WriteAllBytes(imagePath, tex.EncodeToPNG());
        }
    }

    #endregion

    protected virtual void CallBackHaveScreenShot(Texture2D texture)
    {
        // The flag is true exactly when the thumbnail lookup returned a texture.
        _hasScreenShot = texture == null ? false : true;
    }

    public virtual void CheckHasScreenShot()
    {
        // The result arrives through CallBackHaveScreenShot, so HasScreenShot changes only once
        // that callback runs.
        ResourcesManager.GltfCommunicator.GetThumbnail("", "thumbnail.png", CallBackHaveScreenShot);
    }
}
