/*
 * Renders the camera into a screen-sized render texture that a RawImage displays, and on request
 * copies one freshly rendered frame into a new Texture2D passed to a callback. If none is
 * assigned, Awake falls back to the main camera and creates the render texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnapshotFreezeCameraView : MonoBehaviour
{

    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private RenderTexture _renderTexture;
    [SerializeField]
    public RawImage _rawImage;

    void Awake()
    {
        if (!_camera)
            _camera = Camera.main;

        if (!_renderTexture)
            RefreshTexture();
    }

    public void TakeSnapshot(System.Action<Texture2D> onSnapshotDone)
    {
        TakeSnapshotCoroutine(onSnapshotDone);
    }

    private void TakeSnapshotCoroutine(System.Action<Texture2D> onSnapshotDone)
    {
        // ReadPixels copies from RenderTexture.active, so the texture is made active and rendered
        // into before the read; both settings are reset afterwards so later frames render to the
        // screen again.
        RenderTexture.active = _renderTexture;
        _camera.targetTexture = _renderTexture;
        _camera.Render();

        Texture2D snapshot = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
        snapshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
        snapshot.Apply();

        RenderTexture.active = null;
        _camera.targetTexture = null;

        // A new Texture2D is made on every call, and the callback receives it; a null callback
        // skips the hand-off.
        if (onSnapshotDone != null)
            onSnapshotDone(snapshot);
    }

    public void RefreshTexture()
    {
        // 24 is the depth-buffer bit count; the size follows the screen at the time of the call.
        _renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        _renderTexture.useMipMap = false;
        if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            // In the external viewer a level of 0 becomes 2 samples and any other level is used as
            // set; other builds always use 2.
            _renderTexture.antiAliasing = My3DplayerManager.Instance.AntiAliasingLevel == 0 ? 2 : My3DplayerManager.Instance.AntiAliasingLevel;
        }
        else
        {
            _renderTexture.antiAliasing = 2;
        }
        _rawImage.texture = _renderTexture;
    }
}
