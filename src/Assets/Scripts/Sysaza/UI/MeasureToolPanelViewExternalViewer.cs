/*
 * Drives the measuring-tool settings panel. At Start it reads the ruler settings stored on
 * My3DplayerManager.Instance into its controls: decimal count, vertex/edge/face filter flags,
 * length and angle units, and arc-circle distance mode. User choices are written back to the same
 * place. Every unit, mode or decimal change is followed by
 * ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged, while the filter toggles call
 * ViewExternalViewer's add and remove methods directly. Measurement text arrives through
 * ReceiveAndApplyRulerResults, which also decides whether the copy button is usable. On disable
 * the ruler click callback is unsubscribed, and the ruler module is stopped only when no user is
 * logged in.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
public class MeasureToolPanelViewExternalViewer : MonoBehaviour
{
    #region Serialize Fields
    [Header("Decimals Number")]
    [SerializeField] private Button _decimalsMinusButton;
    [SerializeField] private Button _decimalsPlusButton;
    [SerializeField] private TextMeshProUGUI _decimalsTMP;

    [Header("Filters")]
    [SerializeField] private Toggle _vertexFilterToggle;
    [SerializeField] private Toggle _edgeFilterToggle;
    [SerializeField] private Toggle _faceFilterToggle;

    [Header("Length Unit")]
    [SerializeField] private GenericListView _lengthGenericListView;

    [Header("Angle Unit")]
    [SerializeField] private GenericListView _angleGenericListView;

    [Header("Measure Arc-Circle")]
    [SerializeField] private GenericListView _measureArcCircleGenericListView;

    [Header("Measure Results")]
    [SerializeField] private TMP_InputField _measureResultsTMPInputField;
    [SerializeField] private Button _copyMeasureResultsButton;

    #endregion SerializeFields End

    #region Unity Functions
    private void Start()
    {
        // Runs only in Start, so the unit lists are built once per component rather than each time
        // the panel is re-enabled.
        InitAll();
    }

    private void OnDisable()
    {
        // A logged-in user keeps the ruler module running when this panel is disabled, and for
        // anyone else it is stopped. The null-conditional calls are skipped when no controller
        // instance exists.
        if(!GlobalModelManager.Instance.IsUserLog())
        {
            ControlerExternalViewer.Instance?.StopRulerModule();
        }
        ControlerExternalViewer.Instance?.UnsubscribeRulerClickCallback();
    }
    #endregion Unity Functions

    #region Private Functions
    private void InitAll()
    {
        InitOrUpdateDecimals();
        InitFilters();
        InitAngleUnit();
        InitLengthUnit();
        InitMeasureArcCircle();
        SetMeasureButton();
    }

    private void InitOrUpdateDecimals()
    {
        int decimalsNumber = My3DplayerManager.Instance.RulerDecimalNumber;

        // The minus button is disabled at 0 and the plus button at 5, so clicking alone keeps the
        // count within 0..5. For example, one plus click at 4 gives 5 and greys out plus.
        _decimalsMinusButton.interactable = (decimalsNumber == 0) ? false : true;
        _decimalsPlusButton.interactable = (decimalsNumber == 5) ? false : true;

        _decimalsTMP.text = My3DplayerManager.Instance.RulerDecimalNumber.ToString();
    }

    private void InitFilters()
    {
        // RulerFilter is used as a flag set, and each toggle shows whether its own flag is
        // present. Vertex|Face turns on the vertex and face toggles and leaves edge off.
        RulerFilter rulerFilter = My3DplayerManager.Instance.RulerFilter;

        _vertexFilterToggle.isOn = rulerFilter.HasFlag(RulerFilter.Vertex);
        _edgeFilterToggle.isOn = rulerFilter.HasFlag(RulerFilter.Edge);
        _faceFilterToggle.isOn = rulerFilter.HasFlag(RulerFilter.Face);
    }

    private void InitAngleUnit()
    {
        InitAngleList();
    }
    private void InitLengthUnit()
    {
        InitLengthList();
    }

    private void InitMeasureArcCircle()
    {
        InitMeasureArcCircleList();
    }

    private void SetMeasureButton()
    {
        // The copy button is usable only while there is result text. Null or empty text disables
        // it.
        _copyMeasureResultsButton.interactable = !(string.IsNullOrEmpty(_measureResultsTMPInputField.text));
    }
    private void InitLengthList()
    {
        // cpt is the position in the MeasureUnit enumeration and is incremented for the skipped
        // none value too. The stored position therefore equals the value OnClickOnUnitMeasure
        // casts it back to, provided the enum's values run 0, 1, 2 in order.
        int cpt = 0;

        foreach(MeasureUnit measureUnit in System.Enum.GetValues(typeof(MeasureUnit)))
        {
            // none gets no button, so it cannot be picked from this list.
            if(measureUnit == MeasureUnit.none)
            {
                cpt++;
                continue;
            }
            // Copying cpt into a per-iteration local gives each lambda its own value. Capturing
            // cpt directly would make every button use its final count.
            int index = cpt;
            _lengthGenericListView.AddButtonWithLocalizationIdToList($"INTERNALM3PSYSAZA_{measureUnit.ToString()}", () =>
            {
                OnClickOnUnitMeasure(index);
            });
            cpt++;
        }

        // The title shows the currently stored unit, using the same localization key prefix as the
        // buttons.
        _lengthGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.UnitMeasure.ToString());
    }

    private void InitMeasureArcCircleList()
    {
        // No value is skipped here, so position n is cast straight to RulerCircleDistance in
        // OnClickOnMeasureArcCircle.
        int cpt = 0;

        foreach(RulerCircleDistance rulerCircleDistance in System.Enum.GetValues(typeof(RulerCircleDistance)))
        {
            int index = cpt;
            _measureArcCircleGenericListView.AddButtonWithLocalizationIdToList($"INTERNALM3PSYSAZA_{rulerCircleDistance.ToString()}", () =>
            {
                OnClickOnMeasureArcCircle(index);
            });
            cpt++;
        }

        _measureArcCircleGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.RulerCircleDistance.ToString());
    }

    private void InitAngleList()
    {
        int cpt = 0;
        // Values come from AngleUnit and are cast back to AngleUnit for the key. The position
        // index is what OnClickOnAngleUnit casts to AngleUnit.
        foreach(MeasureUnit measure in System.Enum.GetValues(typeof(AngleUnit)))
        {
            AngleUnit angleUnit = (AngleUnit)measure;
            int index = cpt;
            _angleGenericListView.AddButtonWithLocalizationIdToList($"INTERNALM3PSYSAZA_{angleUnit.ToString()}", () =>
            {
                OnClickOnAngleUnit(index);
            });
            cpt++;
        }
        _angleGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.AngleUnit.ToString());
    }
    #endregion Private Functions

    #region Public Function
    /// <summary>
    /// Each filter handler receives the toggle's new state and adds or removes only its own flag,
    /// leaving the other two as they are.
    /// </summary>
    public void OnClickVertexFilterToggle(bool isActive)
    {
        if(isActive)
        {
            ViewExternalViewer.Instance.AddRulerFilter(RulerFilter.Vertex);
        }
        else
        {
            ViewExternalViewer.Instance.RemoveRulerFilter(RulerFilter.Vertex);
        }
    }

    public void OnClickEdgeFilterButton(bool isActive)
    {
        if(isActive)
        {
            ViewExternalViewer.Instance.AddRulerFilter(RulerFilter.Edge);
        }
        else
        {
            ViewExternalViewer.Instance.RemoveRulerFilter(RulerFilter.Edge);
        }
    }

    public void OnClickFaceFilterToggle(bool isActive)
    {
        if(isActive)
        {
            ViewExternalViewer.Instance.AddRulerFilter(RulerFilter.Face);
        }
        else
        {
            ViewExternalViewer.Instance.RemoveRulerFilter(RulerFilter.Face);
        }
    }

    /// <summary>
    /// index is the enum position captured when the list was built. The unit is stored first, then
    /// the title is refreshed from the stored value and the view is notified of the change.
    /// </summary>
    private void OnClickOnUnitMeasure(int index)
    {
        My3DplayerManager.Instance.UnitMeasure = (MeasureUnit)index;
        _lengthGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.UnitMeasure.ToString());
        ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }

    private void OnClickOnAngleUnit(int index)
    {
        My3DplayerManager.Instance.AngleUnit = (AngleUnit)index;
        _angleGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.AngleUnit.ToString());
        ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }

    private void OnClickOnMeasureArcCircle(int index)
    {
        My3DplayerManager.Instance.RulerCircleDistance = (RulerCircleDistance)index;
        _measureArcCircleGenericListView.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_" + My3DplayerManager.Instance.RulerCircleDistance.ToString());
        ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }

    /// <summary>
    /// The count is changed first, then InitOrUpdateDecimals re-reads it to refresh the label and
    /// the button limits, and only then is the view notified.
    /// </summary>
    public void OnClickOnAddDecimalToDecimalNumber()
    {
        My3DplayerManager.Instance.RulerDecimalNumber += 1;
        InitOrUpdateDecimals();
        ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }

    public void OnCLickOnRemoveDecimalToDecimalNumber()
    {
        My3DplayerManager.Instance.RulerDecimalNumber -= 1;
        InitOrUpdateDecimals();
        ViewExternalViewer.Instance.UnitOrDecimalsNumberHasChanged();
    }
    
    public void OnClickCopyResults()
    {
        // The public method checks for empty text itself rather than relying on the button being
        // disabled.
        if(string.IsNullOrEmpty(_measureResultsTMPInputField.text))
        {
            return;
        }
        ControlerExternalViewer.Instance.CopyTextToClipboard(_measureResultsTMPInputField.text);
    }

    public void OnClickReset()
    {
        // Removes the ruler-type animations from the current page, then resets the ruler module
        // and marks the instant bar as modified.
        ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Ruler);
        ControlerExternalViewer.Instance.ResetRulerModule();
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }

    /// <summary>
    /// The default empty string clears the field, and SetMeasureButton then disables the copy
    /// button.
    /// </summary>
    public void ReceiveAndApplyRulerResults(string results = "")
    {
        _measureResultsTMPInputField.text = results;

        SetMeasureButton();
    }
    #endregion Public Functions
}
