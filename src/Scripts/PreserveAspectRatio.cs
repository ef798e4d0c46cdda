using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;


/// <summary>
/// permet de preserver les elements comme les medias selon les ratio spécifiés dans les resolutions enregistrées dans l'editeur ou selon l'échelle
/// </summary>
public class PreserveAspectRatio : MonoBehaviour
{
    /// <summary>
    /// Permet de preserver la hauteur
    /// </summary>
    [XmlElement("KeepHeight")]
    [SerializeField]
    public bool KeepHeight;

    /// <summary>
    /// Permet de preserver la largeur
    /// </summary>
    [XmlElement("KeepWidth")]
    [SerializeField]
    public bool KeepWidth;

    /// <summary>
    /// These start at 0, so the first Update with both flags set always triggers a fit.
    /// </summary>
    private float lastScreenWidth;
    private float lastScreenHeight;

    public void OnEnable()
    {
    }

    public void Init()
    {
    }

    /// <summary>
    /// Met à jour les ratios selon les paramètres renseignés
    /// </summary>
    public void UpdateAspectRatio()
    {
        //On récupere les composants
        RawImage media = gameObject.GetComponent<RawImage>();
        // The ratio below is height over width. A 1920x1080 texture gives 0.5625.
        RectTransform mediaTransform = gameObject.GetComponent<RectTransform>();

        //On calcul le ratio de la media grace à sa hauteur et sa largeur
        float ratio = (float)media.mainTexture.height / media.mainTexture.width;

        //Si on ne preserve pas la dimension actuelle on doit le faire nous mêmes via du script
        if (KeepHeight && KeepWidth)
        {

            // With both flags set, the media is fitted inside the screen instead of keeping one
            // side.
            StartCoroutine(AjustfullMedia());
            return;
        }
        else if (KeepHeight)
        {
            //On récupere la taille en hauteur actuelle de la media
            float DimCrossAxeIntero = mediaTransform.sizeDelta.y;

            //On applique le ratio sur la dimension conservé de la media pour l'axe cross
            float targetedDimension = DimCrossAxeIntero / ratio;

            LayoutElement layout = gameObject.GetComponent<LayoutElement>();

            //On applique la dimension précédemment calculée à la media
            if (layout != null)
            {
                // When a LayoutElement is present, the layout owns the size, so only the preferred
                // width is set. A height of 300 with ratio 0.5625 gives a width of 533.3.
                layout.preferredWidth = targetedDimension;
            }
            else
            {

                mediaTransform.sizeDelta = new Vector2(targetedDimension, DimCrossAxeIntero);
            }
        }
        else if (KeepWidth)
        {
            //On récupere la taille en largeur actuelle de la media
            float DimCrossAxeIntero = mediaTransform.sizeDelta.x;

            //On applique le ratio sur la dimension conservé de la media pour l'axe cross
            float targetedDimension = DimCrossAxeIntero * ratio;

            LayoutElement layout = gameObject.GetComponent<LayoutElement>();

            //On applique la dimension précédemment calculée à la media
            if (layout != null)
            {
                // A width of 400 with ratio 0.5625 gives a height of 225.
                layout.preferredHeight = targetedDimension;
            }
            else
            {

                mediaTransform.sizeDelta = new Vector2(DimCrossAxeIntero, targetedDimension);
            }
        }
    }
    /// <summary>
    /// Gère le redimensionnement en cas de rotation de l'écran
    /// </summary>
    public void Update()
    {
        if (KeepHeight && KeepWidth)
        {
            // Width and height are checked separately. A rotation changes both, so the coroutine
            // starts twice in that frame.
            if (lastScreenWidth != Screen.width)
            {
                lastScreenWidth = Screen.width;
                StartCoroutine(AjustfullMedia());
            }
            if (lastScreenHeight != Screen.height)
            {
                lastScreenHeight = Screen.height;
                StartCoroutine(AjustfullMedia());
            }
        }
    }

    /// <summary>
    /// Fits the media inside the screen while keeping its aspect. 1920x1080 media on a 1080x1920
    /// screen has mediaRatio 1.78, which is above 0.5625, so the size becomes 1080 x 607.5.
    /// </summary>
    public IEnumerator AjustfullMedia()
    {
        //On récupere les composants
        RawImage media = gameObject.GetComponent<RawImage>();
        RectTransform mediaTransform = gameObject.GetComponent<RectTransform>();
        // Nothing is resized when no texture is assigned.
        if (media.texture != null)
        {
            float x = Screen.width;
            float y = Screen.height;

            //On calcul le ratio de la media grace à sa hauteur et sa largeur
            float mediaRatio = (float)media.mainTexture.width / media.mainTexture.height;

            float screenRatio = x / y;

            if (mediaRatio > screenRatio)
            {
                float heightScale = x * media.mainTexture.height / media.mainTexture.width;

                mediaTransform.sizeDelta = new Vector2(x, heightScale);
            }
            else
            {
                float widthScale = y * media.mainTexture.width / media.mainTexture.height;

                mediaTransform.sizeDelta = new Vector2(widthScale, y);
            }
            // The resize happens before the first yield, so it applies in the same frame the
            // coroutine starts.
            yield return new WaitForEndOfFrame();
        }
    }
}
