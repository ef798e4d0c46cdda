using UnityEngine;
using UnityEngine.UI;
public class SkyBoxIconViewEditor : MonoBehaviour
{
    string _name;
    [SerializeField]
    Image _imagetexture;
    [SerializeField]
    GameObject _highLightbackgroundBlue;
    private UIEnvironmentPanel _uIEnvironmentPanel;
    public string Name { get => _name; set => _name = value; }

    /// <summary>
    /// Environnment map initialisation
    /// </summary>
    /// <param name="name"> name -> key of the envmap in info.json, e.g : "cubeMapbridge_creek_right"</param>
    public void Init(string name, UIEnvironmentPanel uIEnvironmentPanel)
    {
        _name = name;
        _uIEnvironmentPanel = uIEnvironmentPanel;
        // A null or empty name skips the server request, so the icon keeps whatever sprite it
        // already has.
        if (!string.IsNullOrEmpty(name))
        {
            ResourcesManager.Instance.LoadImageFromM3PServer(name, "CubeMapsIcons", SetImage);
        }
    }

    /// <summary>
    /// Set cubemap image with fetched image from server
    /// </summary>
    public void SetImage(Texture2D image)
    {
        // A failed or empty fetch hands back null; the current sprite is then left unchanged.
        if (image != null)
        {
            // The sprite spans the whole texture, with its pivot at the centre (0.5, 0.5).
            _imagetexture.sprite = Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f));
        }
    }

    public void OnClick()
    {
       if(AbstractControler.IsExternalViewerMode)
          return;
    }

    public void BackgroundHighLightElement(bool isActive)
    {
        _highLightbackgroundBlue.SetActive(isActive);
    }
}
