/*
 * Manages screenshot thumbnails, and at each step chooses between the current player in model
 * viewer mode and the current sequence in step editor mode. Enabling the panel spawns a preview
 * layer under the main camera, framed on a centred 720 by 540 area. Capturing, opening a file and
 * saving all end in CreateMedia uploads. Their callbacks attach the new attachment as the
 * thumbnail, push the update to the backend and reload the displayed picture once the backend
 * answers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class UIPrintScreenEditorPanel : UIPrintScreenPanel
{
    /// <summary>
    /// Prefab for the preview layer; the live instance is held in the inherited _screenShotLayer.
    /// </summary>
    [SerializeField]
    private GameObject _ScreenShotLayer;

    /// <summary>
    /// Size of the capture area in pixels, used both for the preview frame and for the captured
    /// image.
    /// </summary>
    private int _height = 540;
    private int _width = 720;

    public override void Start()
    {
        base.Start();
        // Unity runs OnEnable before Start, so deactivating here in step editor mode fires
        // OnDisable and tears down any preview layer already created.
        if (AbstractControler.IsStepEditorMode)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnEnable()
    {
        // The null check prevents a second layer from being spawned while one still exists.
        if (gameObject.activeSelf && _screenShotLayer == null)
        {
            _screenShotLayer = Instantiate(_ScreenShotLayer, Camera.main.transform).
                GetComponent<ScreenShotLayer>();
            InitScreenShotPreview();
        }
    }

    public void OnDisable()
    {
        if (_screenShotLayer != null)
        {
            _screenShotLayer.DestroyScreenShotLayer();
        }
    }

    public override void InitScreenShotPreview()
    {
        // The margins are computed in integer arithmetic before conversion to float; a 1920 by
        // 1080 camera gives 600 and 270. The same value is passed for opposite sides, which
        // centres the frame.
        float _mainPictureStartX = (Camera.main.scaledPixelWidth - _width) / 2;
        float _mainPictureStartY = (Camera.main.scaledPixelHeight - _height) / 2;
        _screenShotLayer.Init(_mainPictureStartX, _mainPictureStartX, _mainPictureStartY, _mainPictureStartY);
    }

    public override void OnClickOpenImage()
    {
        ShowOpenFileDialogCoroutine();
    }

    public override void OnClickSaveImage()
    {
        ShowSaveFileDialogCoroutine();
    }

    public override void OnClickClosePanel()
    {
        ViewEditor.Instance.ShowHidePanelScreenShotEditor(false);
    }

    protected override void TakeScreenShoot()
    {
        // The full screen size only names the file; the image itself is captured at 720 by 540.
        int width = Screen.width;
        int height = Screen.height;

        SetScreenShot(
            Utils.ScreenShotName(width, height),
            Utils.GetScreenshot(_width, _height, "")
        );
    }

    private void SetScreenShot(string fileName, byte[] file)
    {
        // In any other mode the screenshot is dropped.
        if (AbstractControler.IsModelViewerMode)
        {
            UpdateThumbnailCurrentPlayer(fileName, file);
        }
        else if (AbstractControler.IsStepEditorMode)
        {
            UpdateThumbnailCurrentSequence(fileName, file);
        }
    }

    protected override void SetImagePicture()
    {
        if (AbstractControler.IsModelViewerMode)
        {
            // A new player has nothing stored yet, so no texture is requested.
            if (My3DplayerManager.Instance.IsNewPlayer == false)
            {
                ModelBackEndPlayer player = GlobalModelManager.Instance.CurrentPlayer;
                if (player != null && player.thumbnail != null &&
                   player.thumbnail.storageId != null &&
                   player.thumbnail.storageId != string.Empty)
                {
                    // Loads only when a non-empty storage id exists; SetImageWithTexture receives
                    // the texture asynchronously.
                    string attachmentId = ((player.thumbnail.storageId)).ToString();
                    GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId,
                       new Callback<Texture2D>(SetImageWithTexture), false);
                }
            }
        }
        else if (AbstractControler.IsStepEditorMode)
        {
            ModelBackEndSequence seq = GlobalModelManager.Instance.CurrentSequence;
            if (seq != null && seq.thumbnail != null && seq.thumbnail.storageId != null && seq.thumbnail.storageId != string.Empty)
            {
                string attachmentId = ((seq.thumbnail.storageId)).ToString();
                GlobalModelManager.Instance.GetTexture2DFromAttachementId(attachmentId,
                       new Callback<Texture2D>(SetImageWithTexture), false);
            }
        }
    }

    public override void DisplayFlash()
    {
        FlashViewEditor flash = Instantiate(_FlashEditorPrefab, GameObject.Find("Canvas").transform).
            GetComponent<FlashViewEditor>();
        // Flash insets: top and right are 50 and bottom is 60. In either editor mode, left clears
        // the tree view when it is open, so a 300-wide tree gives 350. Outside both modes, left
        // stays 0.
        float panelLeft = 0;
        float panelTop = 50;
        float panelRight = 50;
        float panelBottom = 0;

        panelBottom = 60;

        if (AbstractControler.IsStepEditorMode)
        {
            panelLeft = AbstractView.AbstractInstance.IsTreeViewNodeOpen()
            ? AbstractView.AbstractInstance.GetTreeViewNodeRectWindow().width + 50 : 50;
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            panelLeft = AbstractView.AbstractInstance.IsTreeViewNodeOpen()
            ? AbstractView.AbstractInstance.GetTreeViewNodeRectWindow().width + 50 : 50;
        }

        flash.Init(panelLeft, panelTop, panelRight, panelBottom);
    }

    protected override void SetImagePath(string imagePath)
    {
        if (!string.IsNullOrEmpty(imagePath))
        {
            // Stores the chosen folder under FileBrowserPath in PlayerPrefs.
            PlayerPrefs.SetString("FileBrowserPath", System.IO.Path.GetDirectoryName(imagePath));

            if (AbstractControler.IsModelViewerMode)
            {
                GlobalModelManager.Instance
                .CreateMedia(imagePath, new Callback<ModelBackEndAttachments>(ReplaceThumbnailCurrentPlayer));
            }
            else if (AbstractControler.IsStepEditorMode)
            {
                GlobalModelManager.Instance
                    .CreateMedia(imagePath, new Callback<ModelBackEndAttachments>(ReplaceThumbnailCurrentSequence));
            }
        }
    }

    public void UpdateThumbnailCurrentPlayer(string fileName, byte[] file)
    {
        GlobalModelManager.Instance
            .CreateMedia(fileName, file, new Callback<ModelBackEndAttachments>(ReplaceThumbnailCurrentPlayer));
    }

    private void ReplaceThumbnailCurrentPlayer(ModelBackEndAttachments thumbnail)
    {
        // For an unsaved player, the attachment is only kept on the manager and previewed, and the
        // modified icon flags the pending change; the backend is not updated.
        if (My3DplayerManager.Instance.IsNewPlayer == true)
        {
            My3DplayerManager.Instance.NewPlayerThumbnail = thumbnail;
            GlobalModelManager.Instance.GetTexture2DFromAttachementId(thumbnail.storageId,
              new Callback<Texture2D>(SetImageWithTexture), false);
            PanelModifiedIcon.SetActive(true);
            return;
        }

        bool sameIdThumbnail = false;

        // Ids are compared only when the player already has a stored thumbnail; otherwise any
        // incoming attachment counts as different.
        if (GlobalModelManager.Instance.CurrentPlayer.thumbnail != null && GlobalModelManager.Instance.CurrentPlayer.thumbnail.storageId != null && GlobalModelManager.Instance.CurrentPlayer.thumbnail.storageId != string.Empty)
        {
            sameIdThumbnail
                = GlobalModelManager.Instance.CurrentPlayer.thumbnail.id == thumbnail.id;
        }

        if (!sameIdThumbnail)
        {
            GlobalModelManager.Instance.CurrentPlayer.thumbnail
                = thumbnail;

            // The picture is reloaded only after the backend update returns.
            GlobalModelManager.Instance.UpdateCurrentPlayer(
                new Callback(() =>
                {
                    SetImagePicture();
                })
            );
        }
    }

    public void UpdateThumbnailCurrentSequence(string fileName, byte[] file)
    {
        GlobalModelManager.Instance
            .CreateMedia(fileName, file, new Callback<ModelBackEndAttachments>(ReplaceThumbnailCurrentSequence));
    }

    private void ReplaceThumbnailCurrentSequence(ModelBackEndAttachments thumbnail)
    {
        // Same rule as the player path but with no new-item case; CurrentSequence is dereferenced,
        // so it must be set.
        bool sameIdThumbnail = false;

        if (GlobalModelManager.Instance.CurrentSequence.thumbnail != null && GlobalModelManager.Instance.CurrentSequence.thumbnail.storageId != null 
            && GlobalModelManager.Instance.CurrentSequence.thumbnail.storageId != string.Empty)
        {
            sameIdThumbnail
            = GlobalModelManager.Instance.CurrentSequence.thumbnail.id == thumbnail.id;
        }

        if (!sameIdThumbnail)
        {
            UpdateThumbnailForCurrentSequence(thumbnail);
        }
    }

    private void UpdateThumbnailForCurrentSequence(ModelBackEndAttachments thumbnail)
    {
        GlobalModelManager.Instance.CurrentSequence.thumbnail
            = thumbnail;

        GlobalModelManager.Instance.UpdateCurrentSequence(
            new Callback<ModelBackEndSequence>((ModelBackEndSequence result) =>
            {
                SetImagePicture();
            })
        );
    }
}
