/*
 * Screenshot panel for the external viewer that keeps its image in a thumbnail.png stored through
 * the glTF communicator. Each change, whether a captured screenshot or a chosen local file, is
 * sent there first, and the picture is then reloaded from that stored thumbnail. When the loaded
 * thumbnail callback finds no screenshot yet, one is captured once the camera's first animation is
 * done.
 */
using System.Collections;
using UnityEngine;


public class UIPrintScreenExternalViewerPanel : UIPrintScreenPanel
{
    [SerializeField]
    private GameObject _addLocalImageButton;

    public override void Start()
    {
        base.Start();
        SetImagePicture();
    }

    public override void OnClickOpenImage()
    {
        ShowOpenFileDialogCoroutine();
    }

    public override void OnClickSaveImage()
    {
        ShowSaveFileDialogCoroutine();
    }

    protected override void TakeScreenShoot()
    {
        ControlerExternalViewer.Instance.TakeScreenShotForConverterServer(new Callback<string>((string result) =>
        {
            SetImagePicture();
        }));
    }

    protected override void SetImagePicture()
    {
        ResourcesManager.GltfCommunicator.GetThumbnail("", "thumbnail.png", new Callback<Texture2D>(SetImageWithTexture));
    }

    public void MakeScreenShotIfNoneExisting()
    {
        if (HasScreenShot) return;
        ResourcesManager.Instance.StartCoroutine(WaitBeforeTakeFirstScreenShot());
    }

    protected override void CallBackHaveScreenShot(Texture2D texture)
    {
        base.CallBackHaveScreenShot(texture);
        MakeScreenShotIfNoneExisting();
    }

    public override void CheckHasScreenShot()
    {
        base.CheckHasScreenShot();
    }

    IEnumerator WaitBeforeTakeFirstScreenShot()
    {
        float timeOut = 0f;
        // Polls once per frame for up to 5 seconds of accumulated frame time; for example, at 60
        // fps this is about 300 frames.
        while (!UtilsVariables.IsCamFirstAnimInitDone && timeOut < 5f)
        {
            timeOut += Time.deltaTime;
            if (timeOut > 5f)
            {
                Debug.Log("The time is out and your callback ll be not call");
                break;
            }
            yield return null;
        }
        // Capture only when the flag became true before the limit, so a timeout takes no
        // screenshot.
        if(UtilsVariables.IsCamFirstAnimInitDone && timeOut < 5f)
        {
            TakeScreenShoot();
        }
    }

    public override void DisplayFlash()
    {
        var flash = Instantiate(_FlashEditorPrefab, GameObject.Find("Canvas").transform).GetComponent<FlashViewEditor>();
        float leftPadding = 0f;
        float rightPadding = 0f;
        float topPadding = 0f;
        float bottomPadding = 0f;

        // With an open tree view 300 wide, the left padding is 350; otherwise it is 50. Top and
        // bottom stay 0.
        leftPadding = AbstractView.AbstractInstance.IsTreeViewNodeOpen() ? AbstractView.AbstractInstance.GetTreeViewNodeRectWindow().width + 50 : 50f;
        rightPadding = ViewExternalViewer.Instance.SettingMenuIsOpen() ? (ViewExternalViewer.Instance.SettingMenuWidthSize() + 50) : 50f;
        flash.Init(leftPadding, rightPadding, topPadding, bottomPadding);
    }

    protected override void SetImagePath(string imagePath)
    {
        // A null or empty path does nothing; otherwise the folder is remembered for the file
        // browser.
        if(!string.IsNullOrEmpty(imagePath))
        {
            PlayerPrefs.SetString("FileBrowserPath", System.IO.Path.GetDirectoryName(imagePath));
            ResourcesManager.GltfCommunicator.SendThumbnail("thumbnail.png", System.IO.File.ReadAllBytes(imagePath), "", new Callback<string>((result) => {
                SetImagePicture();
            }));
        }
    }
}
