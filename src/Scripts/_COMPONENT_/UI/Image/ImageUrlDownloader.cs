/*
 * Loads an image from a configured URL at Awake and shows it in the linked Image, adding the
 * EditorConfigConst.M3PURLDL prefix when _isNexus is set. Nothing is requested when the image is
 * unassigned or the URL is empty.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


public class ImageUrlDownloader : MonoBehaviour
{
	[SerializeField]
	private string _url = string.Empty;
	[SerializeField]
	private Image _image;

    [SerializeField]
    private bool _isNexus = true;

	private void Awake()
    {
        if(_image != null && _url != string.Empty)
		{
            StartCoroutine(GetRequestTexture2DFromBytes(_isNexus ? EditorConfigConst.M3PURLDL + _url : _url, TextureReceived));
		}
    }

    private IEnumerator GetRequestTexture2DFromBytes(string uri, Callback<Texture2D> cbf = null)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(uri))
        {
            yield return www.SendWebRequest();

            // On a connection or HTTP error only a warning is logged, and the image is left
            // untouched.
            if(www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                www.Dispose();
                yield break;
            }

            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture2D = new Texture2D(2, 2);
            texture2D.LoadImage(www.downloadHandler.data);
            cbf(texture2D);

            www.Dispose();
        }
    }

    private void TextureReceived(Texture2D texture2D)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture2D, _image);
        // Forces full opacity so that an Image kept transparent until loading becomes visible.
        _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 1);
    }
}
