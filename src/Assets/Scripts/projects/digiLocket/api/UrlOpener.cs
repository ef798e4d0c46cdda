/*
 * Opens the URL set in the inspector when OnOpenUrl is called.
 */
using UnityEngine;

public class UrlOpener : MonoBehaviour
{
    #region serialized fields
    [SerializeField] string _url = string.Empty;
    #endregion
    public void OnOpenUrl()
    {
        Application.OpenURL(_url);
    }
}
