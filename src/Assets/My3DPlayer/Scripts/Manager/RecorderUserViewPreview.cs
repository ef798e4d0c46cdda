/*
 * Shows the main camera's picture at the chosen recording resolution, scaled to fit the screen.
 * Start makes an on-screen copy of the main camera with the same settings as the recorder footer:
 * no tag, no AudioListener, depth 2. SetSizeRectTransform then sizes the display rect to keep the
 * chosen aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecorderUserViewPreview : MonoBehaviour
{
    [SerializeField]
    private RectTransform       _rectTransformRenderToTexture;

    private Camera              _userCameraSee;

    void Start()
    {
       _userCameraSee = Instantiate(Camera.main);
        _userCameraSee.transform.position = Vector3.zero;
        _userCameraSee.transform.parent = Camera.main.gameObject.transform.parent;
        _userCameraSee.targetTexture = null;
        _userCameraSee.tag = "Untagged";
        Destroy(_userCameraSee.GetComponent<AudioListener>());
        _userCameraSee.depth = 2;

        SetSizeRectTransform();
    }

    /// <summary>
    /// In effect, the chosen size is multiplied by the smaller of screen width over chosen width
    /// and screen height over chosen height, whether it has to grow or shrink. If one chosen
    /// dimension exactly equals the screen's, no branch matches and the rect keeps the chosen size
    /// unscaled.
    /// </summary>
    public void SetSizeRectTransform()
    {
        float scale;
        float WidthResult = My3DplayerManager.Instance.ResolutionChooseWidth;
        float heightResult = My3DplayerManager.Instance.ResolutionChooseHeight;

        var ecartWidth = Screen.width - My3DplayerManager.Instance.ResolutionChooseWidth;
        var ecartHeight = Screen.height - My3DplayerManager.Instance.ResolutionChooseHeight;
        
        // Both chosen dimensions are smaller and the width ratio is at least the height ratio, so
        // the height fits the screen. Example: 1280x720 on 1920x1080 gives ratios 1.5 and 1.5, a
        // scale of 1.5 and a size of 1920x1080.
        if ((float)Screen.width / My3DplayerManager.Instance.ResolutionChooseWidth >= (float)Screen.height / My3DplayerManager.Instance.ResolutionChooseHeight && My3DplayerManager.Instance.ResolutionChooseWidth < Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight < Screen.height)
        {
            heightResult = Screen.height;
            scale = (float)Screen.height / (float)My3DplayerManager.Instance.ResolutionChooseHeight;
            WidthResult = My3DplayerManager.Instance.ResolutionChooseWidth * scale;
        }
        else if ((float)Screen.width / My3DplayerManager.Instance.ResolutionChooseWidth < (float)Screen.height / My3DplayerManager.Instance.ResolutionChooseHeight && My3DplayerManager.Instance.ResolutionChooseWidth < Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight < Screen.height)
        {
            WidthResult = Screen.width;
            scale = (float)Screen.width / (float)My3DplayerManager.Instance.ResolutionChooseWidth;
            heightResult = My3DplayerManager.Instance.ResolutionChooseHeight * scale;
        }
        else if ((float)Screen.width / My3DplayerManager.Instance.ResolutionChooseWidth <= (float)Screen.height / My3DplayerManager.Instance.ResolutionChooseHeight && My3DplayerManager.Instance.ResolutionChooseWidth > Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight > Screen.height)
        {
            WidthResult = Screen.width;
            scale = (float)Screen.width / (float)My3DplayerManager.Instance.ResolutionChooseWidth;
            heightResult = My3DplayerManager.Instance.ResolutionChooseHeight * scale;
        }
        else if ((float)Screen.width / My3DplayerManager.Instance.ResolutionChooseWidth > (float)Screen.height / My3DplayerManager.Instance.ResolutionChooseHeight && My3DplayerManager.Instance.ResolutionChooseWidth > Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight > Screen.height)
        {
            heightResult = Screen.height;
            scale = (float)Screen.height / (float)My3DplayerManager.Instance.ResolutionChooseHeight;
            WidthResult = My3DplayerManager.Instance.ResolutionChooseWidth * scale;
        }
        else if (My3DplayerManager.Instance.ResolutionChooseWidth > Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight < Screen.height)
        {
            WidthResult = Screen.width;
            scale = (float)Screen.width / (float)My3DplayerManager.Instance.ResolutionChooseWidth;
            heightResult = My3DplayerManager.Instance.ResolutionChooseHeight * scale;
        }
        else if (My3DplayerManager.Instance.ResolutionChooseWidth < Screen.width && My3DplayerManager.Instance.ResolutionChooseHeight > Screen.height)
        {
            heightResult = Screen.height;
            scale = (float)Screen.height / (float)My3DplayerManager.Instance.ResolutionChooseHeight;
            WidthResult = My3DplayerManager.Instance.ResolutionChooseWidth * scale;
        }

        // This is the only output; the camera clone is left unchanged by this method.
        _rectTransformRenderToTexture.sizeDelta = new Vector2(WidthResult, heightResult);
    }
}
