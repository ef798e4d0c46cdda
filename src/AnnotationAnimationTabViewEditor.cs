/*
 * Edits an annotation animation step: its message text, background colour, fade and "last whole
 * step" options, attached media, and a leader line from a point on a 3D object to a point in
 * space. Line picking is a two-stage state machine that Update drives frame by frame. The first
 * click raycasts onto an object and stores the start point in that object's local space. The
 * second click fixes the end point at the start point's depth from the camera. UpdateUI rebuilds
 * the controls from CurrentGroup, and each edit writes back to CurrentGroup after ModifyPanel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnnotationAnimationTabViewEditor : AbstractSelectLineAnimationTabViewEditor
{

    [SerializeField]
    private Button ArrowUpDuration;

    [SerializeField]
    private Button ArrowDownDuration;

    [SerializeField]
    private GameObject InsertMetadataButtonContainer;

    [SerializeField]
    private TMP_Text ObjectLinkedText;

    [SerializeField]
    private TMP_InputField InputFieldMessageAnnotation;

    [SerializeField]
    private Toggle LineChooserToggle;

    [SerializeField]
    private TMP_Text LineChooserText;

    [SerializeField]
    private Toggle LastWholeStepToggle;

    [SerializeField]
    private Toggle FadeToggle;

    [SerializeField]
    private Button BackgroundColorButton;

    [SerializeField]
    private Toggle MediaChooserToggle;

    [SerializeField]
    private UIColorPanel ColorPanel;

    [SerializeField]
    private MediaChooserAnnotationPanelViewEditor MediaChooserPanel;

    [SerializeField]
    private Color DefaultBackgroundColor;

    [SerializeField]
    private LayoutElement EmptySpace;

    [SerializeField]
    private Button CenterCameraButton;

    /// <summary>
    /// Declared but not read or written anywhere in this class.
    /// </summary>
    private List<MediaElementAnnotation> _mediaElements;

    /// <summary>
    /// These two flags are the picking stages; at most one is set at a time, and Update does
    /// nothing when both are false.
    /// </summary>
    private bool _isSelectingFirstPoint;
    private bool _isSelectingSecondPoint;

    /// <summary>
    /// The object hit by the first click; the end point is stored in its local space, so it must
    /// stay set until SetSecondPoint.
    /// </summary>
    private GameObject _goLinked;

    /// <summary>
    /// -1 marks "not captured yet", so the layout's original empty-space height is read only once.
    /// UpdateUI always subtracts from this stored value, so repeated refreshes never shrink the
    /// space further.
    /// </summary>
    private float _startEmptySpace = -1;

    /// <summary>
    /// Colour held when the colour panel opens, restored by the cancel handler.
    /// </summary>
    private Color _colorBackup;

    private void OnEnable()
    {
        // Skipped until the tab is bound to an animation panel, since CurrentPOI and the layout
        // values are only meaningful then.
        if(_animationPanel != null)
        {
            _isSelectingFirstPoint = false;
            _isSelectingSecondPoint = false;
            // The media chooser can only be opened when the current point of interest has at least
            // one media.
            MediaChooserToggle.interactable = ModelEditor.Instance.Scene.CurrentPOI._medias != null && ModelEditor.Instance.Scene.CurrentPOI._medias.Count > 0;
            if(_startEmptySpace==-1)
            {
                _startEmptySpace = EmptySpace.preferredHeight;
            }
        }
    }

    private void OnDisable()
    {
        // Leaving the tab aborts any pick in progress and removes the temporary line and cross, so
        // no half-placed line survives.
        _lock3DSelection = false;
        _isSelectingFirstPoint = false;
        _isSelectingSecondPoint = false;
        LineChooserToggle.Set(false);
        MediaChooserPanel.gameObject.SetActive(false);
        DestroyLineRenderer();
        DestroyCrossDotted();
    }

    #region implement AbstractTabParameter

    public override bool HasValueSet()
    {
        // An annotation counts as set once it is linked to an object path, whether or not the line
        // or message is filled.
        return CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty;
    }

    public override void UpdateUI()
    {
        base.UpdateUI();

        // Called early because it can reset the duration to 0 when the step lasts the whole step.
        SetDurationInteractable();

        LastWholeStepToggle.Set(CurrentGroup.m_infos.m_lastTheWholeStep);

        BackgroundColorButton.targetGraphic.color = CurrentGroup.m_infos.m_backgroundColor;

        FadeToggle.Set(CurrentGroup.m_infos.m_fade);

        // The button label switches to a reposition wording once an end point exists.
        LineChooserText.text = InternalLangManager.Instance.GetString(CurrentGroup.m_infos.m_lineEndPoint.HasValue ? "INTERNALM3PSYSAZA_AnnotationReposition" : "INTERNALM3PSYSAZA_AnnotationPosition");

        _animationPanel.UpdatePlayAnimationButtonInteractable();

        CenterCameraButton.interactable = CameraManager.Instance.HasCameraPosition();

        if (CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty)
        {
            string[] split = CurrentGroup.m_editorsAxe.m_gameObjectLinked.Split('/');
            // Shows only the last path segment: "Root/Arm/Hand" shows "Hand", and a path with no
            // '/' shows the whole string.
            ObjectLinkedText.text = split[split.Length > 1 ? split.Length - 1 : 0];

            bool haveMetadata = AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(CurrentGroup.m_editorsAxe.m_gameObjectLinked);

            InsertMetadataButtonContainer.SetActive(haveMetadata);

            // The spacer fills what remains after the metadata button and the step footer, e.g.
            // 300 - 40 - 60 = 200 when metadata exists, or 300 - 60 = 240 without it.
            if (haveMetadata)
                EmptySpace.preferredHeight = _startEmptySpace - InsertMetadataButtonContainer.GetComponent<LayoutElement>().preferredHeight - ViewEditor.Instance.GetStepFooterHeightOnScreen();
            else
                EmptySpace.preferredHeight = _startEmptySpace - ViewEditor.Instance.GetStepFooterHeightOnScreen();
        }
        else
        {
            ObjectLinkedText.text = string.Empty;
            InsertMetadataButtonContainer.SetActive(false);
            EmptySpace.preferredHeight = _startEmptySpace - ViewEditor.Instance.GetStepFooterHeightOnScreen();
        }

    }

    public override void CleanTab()
    {
        base.CleanTab();

        LineChooserToggle.Set(false);

        // Clearing the editor elements and both picking flags returns the tab to an unlinked state
        // before UpdateUI redraws it.
        CurrentGroup.m_editorsElements.Clear();
        _lock3DSelection = false;
        _isSelectingFirstPoint = false;
        _isSelectingSecondPoint = false;
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        DestroyLineRenderer();
        DestroyCrossDotted();
        UpdateUI();
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);

        InputFieldMessageAnnotation.interactable = freeze;

        FadeToggle.interactable = freeze;
        BackgroundColorButton.interactable = freeze;

        LastWholeStepToggle.interactable = freeze;

        LineChooserToggle.interactable = freeze;

        MediaChooserToggle.interactable = freeze;

        // The metadata container's first child is expected to hold the insert Button.
        InsertMetadataButtonContainer.transform.GetChild(0).GetComponent<Button>().interactable = freeze;

        // Re-applied last so the duration controls follow the last-whole-step flag rather than
        // only the freeze state.
        SetDurationInteractable();
    }


    protected override void UpdateMainValue()
    {
        InputFieldMessageAnnotation.Set(GetLocalizedTextAnnotation());
    }
    #endregion

    #region Control_Event
    /// <summary>
    /// Stores the text through the localisation table keyed by the group's message id, not in the
    /// group itself.
    /// </summary>
    public void OnChangeTextMessage(string message)
    {
        ModifyPanel();

        SetLocalizedTextAnnotation(message);

        _animationPanel.SetCurrentGroupToEnd();
    }

    public void OnClickColorAnnotationBackground()
    {
        _colorBackup = CurrentGroup.m_infos.m_backgroundColor;
        ColorPanel.gameObject.SetActive(true);
        ColorPanel.SetPanel(CurrentGroup.m_infos.m_backgroundColor);
        // Live panel changes call UpdateColor, so the background previews while the user drags.
        ColorPanel.OnUpdateColor = UpdateColor;
    }

    public void OnClickValidateColorBackground()
    {
        ModifyPanel();
        if(CurrentGroup.GetAnimationType() == AnimationType.Annotation)
        {
            OnValidateColorBackground(ColorPanel.ActualColor);
        }
    }

    public void OnClickCancelColorBackground()
    {
        ModifyPanel();
        if(CurrentGroup.GetAnimationType() == AnimationType.Annotation)
        {
            // Cancel reapplies the colour saved when the panel opened, undoing any live previews.
            OnValidateColorBackground(_colorBackup);
        }
    }

    public void UpdateColor(bool alphaIsSetByUser)
    {
        if(CurrentGroup.GetAnimationType() == AnimationType.Annotation)
        {
            if (!alphaIsSetByUser)
            {
                // Unless the user set alpha explicitly, the background is forced to 0.8 opacity,
                // e.g. picking opaque red gives (1, 0, 0, 0.8).
                OnValidateColorBackground(new Color(ColorPanel.ActualColor.r, ColorPanel.ActualColor.g, ColorPanel.ActualColor.b, 0.8f));
            }
            else
            {
                OnValidateColorBackground(ColorPanel.ActualColor);
            }
        }
    }

    public void OnClickCameraCenter()
    {
        CameraManager.Instance.RecenterView(false);
    }

    private void OnValidateColorBackground(Color color)
    {
        ModifyPanel();
        CurrentGroup.m_infos.m_backgroundColor = new Color(color.r, color.g, color.b, color.a);
        BackgroundColorButton.targetGraphic.color = CurrentGroup.m_infos.m_backgroundColor;
        _animationPanel.SetCurrentGroupToEnd();
    }

    public void OnClickToggleFade(bool fade)
    {
        ModifyPanel();
        CurrentGroup.m_infos.m_fade = fade;
        _animationPanel.SetCurrentGroupToEnd();
    }

    public void OnClickToggleLastWholeGroup(bool last)
    {
        ModifyPanel();
        CurrentGroup.m_infos.m_lastTheWholeStep = last;
        // Switching "last whole step" off restores a default duration of 2. Switching it on lets
        // SetDurationInteractable set the duration to 0 and lock its controls.
        if(!last)
        {
            CurrentGroup.m_duration = 2;
            UpdateDurationValue();
        }
        _animationPanel.UpdatePlayAnimationButtonInteractable();
        SetDurationInteractable();
        _animationPanel.SetCurrentGroupToEnd();
    }

    public void SetDurationInteractable()
    {
        _inputFieldDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;
        ArrowUpDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;
        ArrowDownDuration.interactable = !CurrentGroup.m_infos.m_lastTheWholeStep;
        if(CurrentGroup.m_infos.m_lastTheWholeStep)
        {
            CurrentGroup.m_duration = 0;
            UpdateDurationValue();
        }
    }

    public void OnClickButtonPickLine(bool isOn)
    {
        // Only the on state starts picking. The off event that SetSecondPoint triggers by
        // resetting the toggle falls through here without effect.
        if (isOn)
        {
            _lock3DSelection = true;
            // Both points are cleared before picking, so a cancelled pick leaves no line rather
            // than the old one.
            CurrentGroup.m_infos.m_lineStartPoint = null;
            CurrentGroup.m_infos.m_lineEndPoint = null;
            _animationPanel.SetCurrentGroupToEnd();
            _isSelectingFirstPoint = true;
        }
    }

    public void OnClickButtonInsertMetadata()
    {
        ModifyPanel();
        // A newline separates the metadata from existing text only when some text is already
        // present.
        string messageAnnotationtxt = GetLocalizedTextAnnotation() + (GetLocalizedTextAnnotation() !="" ? "\n" : "") + GetFormattedMetadata();
        SetLocalizedTextAnnotation(messageAnnotationtxt);
        // Routed through OnChangeTextMessage so the insertion follows the same update path as
        // typing.
        OnChangeTextMessage(GetLocalizedTextAnnotation());
        _animationPanel.SetCurrentGroupToEnd();
        // Pushes the combined text back into the input field, which the user did not type.
        UpdateMainValue();
    }


    private string GetFormattedMetadata()
    {
        string metaDatatxt = "";
        if (AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(CurrentGroup.m_editorsAxe.m_gameObjectLinked))
        {
            List<Metadata> mds = AbstractControler.AbstractInstance.GetMetadataForObject(CurrentGroup.m_editorsAxe.m_gameObjectLinked);

            if (mds != null)
            {
                foreach (Metadata md in mds)
                {
                    // Each entry becomes one line, prefixed by its type in brackets when it has
                    // one, e.g. "[Size] Width : 3" or "Mat : Steel".
                    metaDatatxt += (md.Type != string.Empty ? "[" + md.Type + "] " : "") + md.Title + " : " + md.Value + "\n";
                }
                if (metaDatatxt != "")
                {
                    // Drops the trailing newline left by the last entry.
                    metaDatatxt = metaDatatxt.Remove(metaDatatxt.Length - 1, 1);
                }
            }
        }
        return metaDatatxt;
    }

    private string GetLocalizedTextAnnotation()
    {
        // m_message holds an id into the annotation text table; an empty id skips the lookup and
        // yields empty text.
        return CurrentGroup.m_infos.m_message != "" ? ModelEditor.Instance.GetAnnotationTextForId(CurrentGroup.m_infos.m_message) : "";
    }

    private void SetLocalizedTextAnnotation(string text)
    {
        ModelEditor.Instance.UpdateMessageAnnotation(CurrentGroup.m_infos.m_message, text);
    }

    public void OnClickOpenMediaAttached()
    {
        if(ModelEditor.Instance.Scene != null && ModelEditor.Instance.Scene.CurrentPOI != null)
        {
            MediaChooserPanel.gameObject.SetActive(true);
            MediaChooserPanel.SetMediaList(ModelEditor.Instance.Scene.CurrentPOI._medias, CurrentGroup.m_infos.m_linkedMedias);

            // Turns the toggle back off so it acts like a button that opens the panel.
            MediaChooserToggle.Set(false);
        }
    }

    public void OnClickValidateMediaChosser()
    {
        CurrentGroup.m_infos.m_linkedMedias = MediaChooserPanel.GetMediaSelected();
        ModifyPanel();
        _animationPanel.SetCurrentGroupToEnd();
    }
    #endregion Control_Event

    private void Update()
    {
        if(ViewEditor.Instance != null)
        {
            // Picking pauses while the pointer is over any editor window, so clicks on UI do not
            // place points.
            if ((_isSelectingFirstPoint || _isSelectingSecondPoint) && !ViewEditor.Instance.IsInsideAnyWindow())
            {
                if (_isSelectingFirstPoint)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, 1000000, Camera.main.cullingMask))
                    {
                        // When no edge is hovered, the hit point and rounded normal are passed on
                        // as a line entity.
                        if (!ControlerEditor.Instance.EdgeOnMouseOver(hit.collider.gameObject, true, EdgeSelectionType.Default))
                        {
                            ControlerEditor.Instance.SetEdgeEntityParameter(hit.collider.gameObject, hit.point, Utils.RoundVector3(hit.normal), EntityType.Line);
                        }

                        if (Input.GetMouseButtonUp(0))
                        {
                            SetFirstPoint(hit);
                            DestroyCrossDotted();
                        }
                        else
                        {
                            // Until release, the cross follows the object under the pointer.
                            CreateTemporyDynamicCrossDotted(hit.collider.gameObject);
                        }
                    }
                }
                else if (_isSelectingSecondPoint)
                {
                    // The start point is converted back to world space. Its camera distance is
                    // used as the depth for ScreenToWorldPoint, so the dragged end stays about as
                    // far from the camera as the start.
                    float distCameraToObject = Vector3.Distance(_goLinked.transform.TransformPoint(CurrentGroup.m_infos.m_lineStartPoint.Value), Camera.main.transform.position);
                    Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distCameraToObject));

                    SetLineRendererBetweenPoints(mousePos);

                    if (Input.GetMouseButtonUp(0))
                    {
                        SetSecondPoint(mousePos);
                    }
                }
            }
        }
    }



    #region LineAndCrossElement

    private void CreateLineRenderer(GameObject gameobjectSource, Vector3 position)
    {
        // The line is parented to the picked object, and both ends start at the hit point, so it
        // begins with zero length.
        _lineRenderer = new GameObject("LineRenderer").AddComponent<LineRenderer>();
        _lineRenderer.material = Resources.Load<Material>("Materials/Common/GUIOverlay");
        _lineRenderer.transform.parent = gameobjectSource.transform;
        _lineRenderer.transform.localPosition = Vector3.zero;
        _lineRenderer.transform.localEulerAngles = Vector3.zero;

        _lineRenderer.SetPositions(new Vector3[] { position, position });
    }

    private void SetLineRendererBetweenPoints(Vector3 position)
    {
        if (_lineRenderer != null)
        {
            // Width is recomputed every frame from camera distance, so the line keeps a similar
            // on-screen thickness.
            float size = GetSizeLineRenderer(position);
            _lineRenderer.startWidth = size;
            _lineRenderer.endWidth = size;
            _lineRenderer.SetPosition(1, position);
        }
    }

    private void SetFirstPoint(RaycastHit hit)
    {
        CurrentGroup.m_infos.m_lineStartPoint = null;
        CurrentGroup.m_infos.m_lineEndPoint = null;
        _isSelectingFirstPoint = false;
        _isSelectingSecondPoint = true;
        // Links the group to the object by its recursive element path, which UpdateUI later splits
        // on '/'.
        CurrentGroup.m_editorsAxe.m_gameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(hit.collider.gameObject);
        _goLinked = hit.collider.gameObject;
        ObjectLinkedText.text = _goLinked.name;
        // Stored in local space so the anchor moves with the object.
        CurrentGroup.m_infos.m_lineStartPoint = _goLinked.transform.InverseTransformPoint(hit.point);
        CreateLineRenderer(hit.collider.gameObject, hit.point);
    }

    private void SetSecondPoint(Vector3 worldPosition)
    {
        ModifyPanel();
        _isSelectingSecondPoint = false;
        // Setting isOn raises the toggle's change event with false.
        LineChooserToggle.isOn = false; // send event
        _lock3DSelection = false;
        // The end point is also stored relative to the linked object, so both ends move with it.
        CurrentGroup.m_infos.m_lineEndPoint = _goLinked.transform.InverseTransformPoint(worldPosition);
        DestroyLineRenderer();
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        UpdateUI();
        _animationPanel.SetCurrentGroupToEnd();
    }

    protected override float GetSizeLineRenderer(Vector3 position)
    {
        // Width grows linearly with distance, e.g. a point 60 units from the camera gets width
        // 0.1.
        return Utils.GetDistanceFromCamera(position) / 600.0f;
    }

    protected override float GetSizeCrossDotted()
    {
        // The cross is three times wider than the line for the same distance: 60 units gives 0.3.
        return Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position) / 200.0f;
    }

    #endregion LineAndCrossElement
}
