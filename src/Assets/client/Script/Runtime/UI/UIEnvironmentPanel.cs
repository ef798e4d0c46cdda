/*
 * Holds a camera's two background colors and applies them either as a gradient or as a flat color.
 * SetPanel takes the camera's current colors; the setters edit that array, with index 1 as the
 * main color and index 0 as the secondary, and SetColorBackground pushes the result to the camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEnvironmentPanel : MonoBehaviour
{
    #region Serialized Field
    [SerializeField] private Toggle gradientToggle;

    [SerializeField]
    private GameObject SkyBoxContainer;
    [SerializeField]
    private GameObject SkyBoxPrefab;

    [SerializeField]
    private GameObject PanelModifiedIcon;

    private bool _skyboxiconsAlreadyInstantiate;

    private ModelSceneCamera _camera;
    public ModelSceneCamera Camera { get { return _camera; } }

    private Color _selectedColor;

    #endregion

    #region Public Panel Setup

    public void SetPanel(ModelSceneCamera camera)
    {
        _camera = camera;
        _currentColors = _camera.Background.GetBackgroundColors();
    }

    #endregion

    #region Public Setters
    public void SetMainColor(Color color)
    {
        _currentColors[1] = color;
    }

    public void SetSecondaryColor(Color color)
    {
        _currentColors[0] = color;
    }

    public void SetColorBackground(bool gradient)
    {
        // Falls back to the current page's camera when SetPanel was not called.
        if(_camera == null)
            _camera = ControlerExternalViewer.Instance.GetModelCameraInCurrentPage();

        Color[] colors;
        // External-viewer mode ignores this panel's array and uses the global gradient setting,
        // repeating its second color when the gradient is off.
        if(AbstractControler.IsExternalViewerMode){
                colors = My3DplayerManager.Instance.IsGradientBackgroundColor ? My3DplayerManager.Instance.GradientBackgroundColor : new Color[] {My3DplayerManager.Instance.GradientBackgroundColor[1], My3DplayerManager.Instance.GradientBackgroundColor[1]};
        }
        else{
            // A gradient is used only when requested and the secondary color is neither opaque nor
            // transparent black; a flat background repeats the main color in both slots.
            colors = gradient &&  (_currentColors[0] != new Color(0, 0, 0, 1) && _currentColors[0] != new Color(0, 0, 0, 0)) ? _currentColors : new []{ _currentColors[1], _currentColors[1] };
        }
       
        _camera.Background.ApplyBackgroundColor(colors);
    }
    #endregion
    /// <summary>
    /// Replaced by SetPanel with the array the camera returns.
    /// </summary>
    private Color[] _currentColors = new Color[2];

}
