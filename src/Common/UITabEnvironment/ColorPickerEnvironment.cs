using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Throughout this class, index 0 of GradientBackgroundColor is the secondary colour and index 1 is
/// the main colour.
/// </summary>
public class ColorPickerEnvironment : MonoBehaviour
{
    [Header("Inside prefab")]
    [SerializeField] private GameObject _monoColorGO;
    [SerializeField] private GameObject _gradientColorGO;
    [SerializeField] private Image _mainImage;
    [SerializeField] private Image _mainGradientImage;
    [SerializeField] private Image _secondaryGradientImage;
    [SerializeField] private GameObject _colorPalette;
    [SerializeField] private Toggle _toggleGradient;
    [Header("Outside prefab")]
    [SerializeField] private UIEnvironmentPanel _UIEnvironmentPanel;

    //Les outlines de chaque image de couleur
    private CustomOutline _mainColorCustomOutline;
    private CustomOutline _secondaryColorCustomOutline;
    //Couleur sélectionnée de l'outline
    private Color _selectedColor, _unselectedColor;
    //Variable qui indique si on est sur le mode mono ou multi 
    private bool _isGradient;
    //Indique si l'on est sur la couleur secondaire (true) ou principale (false)
    private bool _isSecondary;

    // Start is called before the first frame update
    private void Start()
    {
        Init();
    }

    private void Init()
    {
        //On récupère les composants outline dans les images
        _mainColorCustomOutline = _mainGradientImage.GetComponent<CustomOutline>();
        _secondaryColorCustomOutline = _secondaryGradientImage.GetComponent<CustomOutline>();

        //couleur de l'outline non selectionnée
        _unselectedColor = _secondaryColorCustomOutline.effectColor;
        //Couleur de l'outline selectionnée
        ColorUtility.TryParseHtmlString("#4DA0DB", out _selectedColor);

        Color[] colors = My3DplayerManager.Instance.GradientBackgroundColor;
        _isGradient = My3DplayerManager.Instance.IsGradientBackgroundColor;
        //Select le mode avec couleur gradient en tant que variable _isGradient
        if (_isGradient)
        {
            // Both branches take the main colour from index 1. Only gradient mode also loads the
            // secondary colour from index 0.
            SetMainColor(colors[1]); //on indique les deux couleurs
            SetSecondaryColor(colors[0]);
        }
        else
        {
            SetMainColor(colors[1]); //on indique la couleur principal
        }
        //On set le panel 
        SetPanel(_isGradient);
        _toggleGradient.isOn = _isGradient;
    }

    /// <summary>
    /// Méthode qui restaure les couleurs de fond d'environnement avec les paramètrages de départ.
    /// </summary>
    public void RestoreDefaultParameters()
    {
        Debug.Log("Restore playerPref1");
        _unselectedColor = _secondaryColorCustomOutline.effectColor;

        Color[] colors = { My3DplayerManager.DEFAULTMAINGRADIENTBACKGROUNDCOLOR, My3DplayerManager.DEFAULTSECONDARYGRADIENTBACKGROUNDCOLOR };
        // Defaults always restore gradient mode, so the else branch below never runs here.
        _isGradient = true;
        if (_isGradient)
        {
            SetMainColor(colors[1]);
            SetSecondaryColor(colors[0]);
        }
        else
        {
            SetMainColor(colors[1]);
        }

        SetPanel(_isGradient);
        _toggleGradient.isOn = _isGradient;
    }

    #region Actions sur les images de couleurs
    /// <summary>
    /// M2thode qui change la couleur principale sur le système de l'application 3Dplayer et sur le panel environnement externalViewer
    /// </summary>
    /// <param name="color"></param>
    private void SetMainColor(Color color)
    {
        // The main colour goes to both the gradient and mono swatches, so switching mode keeps it.
        // It reaches My3DplayerManager only in ApplyColorEnvironment.
        _mainGradientImage.color = color;
        _mainImage.color = color;

        // The environment panel is updated only outside external viewer mode.
        if (!AbstractControler.IsExternalViewerMode)
        {
            _UIEnvironmentPanel.SetMainColor(color);
            //Mode mono couleur alors on change les deux
            if (!_isGradient)
                _UIEnvironmentPanel.SetSecondaryColor(color);
            _UIEnvironmentPanel.SetColorBackground(_isGradient);
        }
    }

    /// <summary>
    /// Méthode qui changer la couleur seconaire sur le système de l'application 3Dplayer et sur le panel environnement externalViewer
    /// </summary>
    /// <param name="color"></param>
    private void SetSecondaryColor(Color color)
    {
        _secondaryGradientImage.color = color;
        // Writes straight into the manager's array, so the secondary colour is stored before
        // Apply. SetPanel reads it back from index 0.
        My3DplayerManager.Instance.GradientBackgroundColor[0] = color;
        if (!AbstractControler.IsExternalViewerMode)
        {
            _UIEnvironmentPanel.SetSecondaryColor(color);
            _UIEnvironmentPanel.SetColorBackground(_isGradient);
        }

    }
    #endregion

    /// <summary>
    /// Méthode qui permet de changer la couleur actuelle sur le player3D et sur l'application externalViewer
    /// </summary>
    /// <param name="gradient"></param>
    public void SetPanel(bool gradient)
    {
        _isGradient = gradient;
        _monoColorGO.SetActive(!gradient);
        _gradientColorGO.SetActive(gradient);

        // The secondary swatch is reloaded from the stored colour and the selection returns to the
        // main colour.
        _secondaryGradientImage.color = My3DplayerManager.Instance.GradientBackgroundColor[0];
        _isSecondary = false;

        // Gradient mode highlights the main swatch as the current target. Mono mode highlights
        // neither.
        if (gradient)
        {
            _mainColorCustomOutline.effectColor = _selectedColor;
            _secondaryColorCustomOutline.effectColor = _unselectedColor;
        }
        else
        {
            _mainColorCustomOutline.effectColor = _unselectedColor;
            _secondaryColorCustomOutline.effectColor = _unselectedColor;
        }

        if (!AbstractControler.IsExternalViewerMode)
        {
            _UIEnvironmentPanel.SetColorBackground(_isGradient);
        }
    }


    /// <summary>
    /// Méthode liée au bouton toggle pour changer le mode de fond
    /// </summary>
    /// <param name="toggle"></param>
    public void OnClickGradientToggleButton(bool toggle)
    {
        SetPanel(toggle);
    }

    /// <summary>
    /// Méthode liée au bouton couleur primaire sur la palette de couleur
    /// </summary>
    public void OnClickMainColorButton()
    {
        _isSecondary = false;
        _mainColorCustomOutline.effectColor = _selectedColor;
        _secondaryColorCustomOutline.effectColor = _unselectedColor;
    }

    /// <summary>
    /// Méthode liée au bouton couleur secondaire sur la palette de couleur
    /// </summary>
    public void OnClickSecondaryColorButton()
    {
        _isSecondary = true;
        _secondaryColorCustomOutline.effectColor = _selectedColor;
        _mainColorCustomOutline.effectColor = _unselectedColor;
    }

    /// <summary>
    /// Méthode qui récupère la couleur en fonction de la couleur du pixel à la position du curseur de la souris sur la palette.
    /// </summary>
    public void OnClickPaletteButton()
    {
        Vector3 pos = _colorPalette.GetComponent<RectTransform>().position; //On récupère la position du componsant
        float width = _colorPalette.GetComponent<RectTransform>().rect.width; //Récupére la taille d'un côté du panel. Doit être carré pour que cela fonctionne correctement.
        float height = _colorPalette.GetComponent<RectTransform>().rect.height; //Récupérer l'autre coté
        //On récupère la position choisit en fonction de pos, width, height et de la position de la souris.
        Vector2 positionPixelNormalize = new Vector2(( Input.mousePosition.x - pos.x) * (256f / width)/ AbstractView.AbstractInstance.GetRatioCanvasScale(), (Input.mousePosition.y - pos.y) * (256f / height) / AbstractView.AbstractInstance.GetRatioCanvasScale());
        //On en déduit la couleur
        Color color = _colorPalette.GetComponent<Image>().sprite.texture.GetPixel((int)positionPixelNormalize.x, (int)positionPixelNormalize.y);


        //On applique le changement souhaité premier plan ou arrière-plan sur le player3D et le panel de l'application externalViewer
        if (_isSecondary)
        {
            SetSecondaryColor(color);
        }
        else
        {
            SetMainColor(color);
        }

    }


    /// <summary>
    /// Méthode pour réinitialiser les couleurs primaires, secondaires.
    /// </summary>
    public void OnClickReset()
    {
        // Only the colours are reset. The mono/gradient mode stays as it is.
        SetMainColor(My3DplayerManager.Instance.DefaultMainGradientBackgroundColor);
        SetSecondaryColor(My3DplayerManager.Instance.DefaultSecondaryGradientBackgroundColor);
    }

    /// <summary>
    /// Méthode pour appliquer le changement de couleur.
    /// </summary>
    public void ApplyColorEnvironment()
    {
        //On change les surfaces colorés sur inspector manager.
        My3DplayerManager.Instance.IsGradientBackgroundColor = _isGradient;
        // Order matters: this line sets index 0 and keeps index 1, then the next line reads that
        // new index 0 and sets index 1. The net result is {secondary swatch, main swatch} in a
        // fresh array.
        My3DplayerManager.Instance.GradientBackgroundColor = new Color[] { _secondaryGradientImage.color, My3DplayerManager.Instance.GradientBackgroundColor[1] };
        My3DplayerManager.Instance.GradientBackgroundColor = new Color[] { My3DplayerManager.Instance.GradientBackgroundColor[0], _mainGradientImage.color };

        _UIEnvironmentPanel.SetMainColor(_mainGradientImage.color);
        //Mode mono couleur alors on change les deux
        if (_isGradient)
            _UIEnvironmentPanel.SetSecondaryColor(_secondaryGradientImage.color);
        else
            _UIEnvironmentPanel.SetSecondaryColor(_mainGradientImage.color);
        _UIEnvironmentPanel.SetColorBackground(_isGradient);

        ViewExternalViewer.Instance.BackgroundColorHasBeenChanged();
    }
}
