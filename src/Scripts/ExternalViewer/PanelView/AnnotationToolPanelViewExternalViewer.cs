/*
 * Drives the annotation tool panel: the user types a message, picks a color through a color panel,
 * then turns on the position toggle to start the annotation module. When the module reports a
 * target object and line endpoints, the panel turns the toggle off and stores them. It then
 * generates and plays an annotation animation with the message, the current color, the user name
 * and a file-time stamp, and flags the instant bar as modified. The toggle is interactable only
 * while the message is not empty. Reset removes the page's annotation animations and restores an
 * empty message and the default color.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnnotationToolPanelViewExternalViewer : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private Button _annotationColorButton;
    [SerializeField] private GameObject _newannotationButton;
    [SerializeField] private TMP_InputField _annotationMessageInputField;
    [SerializeField] private Toggle _positionAnnotationToggle;
    [SerializeField] private TextMeshProUGUI _positionButtonText;
    [SerializeField] private UIColorPanel _colorPanel;
    [SerializeField] private GameObject _colorChooserPanel;

    /// <summary>
    /// Target of the last placed annotation; UpdateAnnotation does nothing while it is null.
    /// </summary>
    private GameObject _gameObjectAnnotation;
    private string _gameObjectRecursiveNameAnnotation;
    private Vector3 _startline;
    private Vector3 _endline;

    // old informations on annotation for modification
    private double _creationDateBack = -1;
    private string _creationNameBack = "";

    private Color _annotationDefaultColor = Color.white;

    // color back for cancel
    private Color _backupColor = Color.white;

    // current color, for modification between streaming and reset
    private Color _currentColor = Color.white;
    private List<GameObject> _annotationGOList = new List<GameObject>();
    #endregion

    #region EVENT


    private void OnEnable()
    {
        _positionButtonText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AnnotationPosition"));

        // push the color panel
        _colorChooserPanel.SetActive(false);
            
        // Checked on each enable so that the toggle matches any message left over from before.
        _positionAnnotationToggle.interactable = !string.IsNullOrEmpty(_annotationMessageInputField.text);
    }
    private void OnDisable()
    {
        // do not reset on disable for fixing activation at streaming
        // quand on passe en scene poi cela desactive et cela vide tous et cela tue la connexion.
        if (!GlobalModelManager.Instance.IsUserLog())
        {
            Reset();
            ControlerExternalViewer.Instance.StopAnnotationModule();
        }
    }

    public void OnClickOnColorAnnotationButton()
    {
        if (_colorChooserPanel.activeSelf)
        {
            _colorChooserPanel.SetActive(false);
        }
        else
        {
            _colorChooserPanel.SetActive(true);
            // The color at opening is kept in _backupColor so that cancel can restore it.
            // UpdateAnnotationColor is assigned to OnUpdateColor so each change in the panel is
            // applied to the button at once.
            _backupColor = _currentColor;
            _colorPanel.SetPanel(_backupColor);

            // subscribe callbacks
            _colorPanel.OnUpdateColor = UpdateAnnotationColor;
        }
    }

    private void OnValidateAnnotationColor(Color color)
    {
        // Copies the channels into _currentColor and tints the color button. It does not
        // regenerate the annotation, so a new color reaches the 3D view only on the next
        // UpdateAnnotation.
        _currentColor = new Color(color.r, color.g, color.b, color.a);

        _annotationColorButton.targetGraphic.color = _currentColor;
    }
    public void UpdateAnnotationColor(bool notUsed)
    {
        OnValidateAnnotationColor(_colorPanel.ActualColor);
    }


    public void OnChangeMessageAnnotation()
    {
        // Typed line breaks are replaced by "<br>" on every change and again when editing ends; an
        // empty result disables the position toggle.
        _annotationMessageInputField.Set(_annotationMessageInputField.text.Replace("\n", "<br>"));
        _positionAnnotationToggle.interactable = !string.IsNullOrEmpty(_annotationMessageInputField.text);
    }

    public void OnEndEditingMessageAnnotation()
    {
        _annotationMessageInputField.Set(_annotationMessageInputField.text.Replace("\n", "<br>"));
        _positionAnnotationToggle.interactable = !string.IsNullOrEmpty(_annotationMessageInputField.text);
    }

    /// <summary>
    /// When user click toggle of position annotation
    /// </summary>
    /// <param name="isOn"></param>
    public void OnClickPositionAnnotationButton(bool isOn)
    {
        if (isOn)
        {
            ControlerExternalViewer.Instance.StartNewAnnotationModule();
            // The end callback is subscribed again each time the toggle turns on.
            ControlerExternalViewer.Instance.SubscribeAnnotationEndCallback(SetCurrentAnnotationTargetStartAndEndLine);
        }
        else
        {
            ControlerExternalViewer.Instance.StopAnnotationModule();
        }
    }
    private void UpdateAnnotation()
    {
        if (_gameObjectAnnotation != null)
        {
            // Generate change annotation animantion
            // no matter what the user name is since it will be set only for storyboard animation
            // in functions for them
            ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayAnnotationAnimation(_gameObjectAnnotation, _startline, _endline, _annotationMessageInputField.text, _currentColor,
            My3DplayerManager.Instance.UserName, System.DateTime.Now.ToFileTime());

            // instant bar has modification
            ViewExternalViewer.Instance.SetHasModificationInstantBar();
        }
    }

    private void SetCurrentAnnotationTargetStartAndEndLine(GameObject gameobject, Vector3 startPosition, Vector3 endposition)
    {
        // switch button interactable
        _positionAnnotationToggle.Set(false, false);

        _gameObjectAnnotation = gameobject;
        _gameObjectRecursiveNameAnnotation = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(gameobject);
        _startline = startPosition;
        _endline = endposition;

        UpdateAnnotation();
    }

    public void OnClickValidateColor()
    {
        UpdateColorFromColorPanel(_colorPanel.ActualColor);
    }
    public void OnClickCancelColor()
    {
        UpdateColorFromColorPanel(_backupColor);
    }
    private void UpdateColorFromColorPanel(Color color)
    {
        OnValidateAnnotationColor(color);
    }


    private void DestroyAllAnnotations()
    {
        if (!_positionAnnotationToggle.isOn)
        {
            ModelExternalViewer.Instance.DestroyAnimationCurrentPOI(true);
        }
    }

    public void OnClickReset()
    {
        Reset();
    }

    public void Reset()
    {
        // The page's annotation animations are removed first; then the message is cleared, the
        // toggle is disabled and the button is set back to white.
        ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Annotation);

        _annotationMessageInputField.text = string.Empty;
        _positionAnnotationToggle.interactable = false;
        OnValidateAnnotationColor(_annotationDefaultColor);
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }
    #endregion
}
