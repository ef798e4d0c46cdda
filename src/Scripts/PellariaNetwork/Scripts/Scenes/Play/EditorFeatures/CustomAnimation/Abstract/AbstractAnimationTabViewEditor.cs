// Base of the step editor's animation tabs (translation, rotation, alpha, blink, exploded, cross-section, annotation, ruler): the link to the animation panel, the current group, the duration field and its arrows.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractAnimationTabViewEditor : MonoBehaviour
{
    [SerializeField]
    protected TMP_InputField _inputFieldDuration;
    [SerializeField]
    private Button _arrowUpDuration;
    [SerializeField]
    private Button _arrowDownDuration;

    protected AnimationPanelViewEditor _animationPanel;
    /// <summary>
    /// Only CleanTab resets this flag in the code shown here. Subclasses set it, and outside code
    /// reads it through IsLocked3DSelection.
    /// </summary>
    protected bool _lock3DSelection = false;

    /// <summary>
    /// This is null until Init gives a panel, or while the panel has no current group. The duration
    /// handlers return early in that case. SetMainValue and ModifyPanel reach _animationPanel
    /// directly, so they need Init first.
    /// </summary>
    protected ModelScene3DEditorAnimGroup CurrentGroup
    {
        get { return _animationPanel == null ? null : _animationPanel.CurrentGroup; }
    }

    public bool IsLocked3DSelection
    {
        get { return _lock3DSelection; }
    }

    // The duration field and its arrows of the tab prefab.
    private void Awake()
    {
        if (_inputFieldDuration != null)
        {
            _inputFieldDuration.onEndEdit.AddListener(OnValidateDuration);
        }
        if (_arrowUpDuration != null)
        {
            _arrowUpDuration.onClick.AddListener(() => OnClickArrowDuration(1));
        }
        if (_arrowDownDuration != null)
        {
            _arrowDownDuration.onClick.AddListener(() => OnClickArrowDuration(-1));
        }
    }

    public void Init(AnimationPanelViewEditor animationPanel)
    {
        _animationPanel = animationPanel;
    }

    public void ShowTab(bool show)
    {
        gameObject.SetActive(show);
    }

    public virtual void UpdateUI()
    {
        // The subclass's own value is refreshed first, then the duration text is rewritten from
        // the current group.
        UpdateMainValue();
        UpdateDurationValue();
    }

    /// <summary>
    /// Overrides that call base also drop the 3D selection lock.
    /// </summary>
    public virtual void CleanTab()
    {
        _lock3DSelection = false;
    }

    // The argument is "interactable": false while an animation plays.
    public virtual void FreezeTab(bool freeze)
    {
        if (_inputFieldDuration != null)
        {
            _inputFieldDuration.interactable = freeze;
        }
        if (_arrowUpDuration != null)
        {
            _arrowUpDuration.interactable = freeze;
        }
        if (_arrowDownDuration != null)
        {
            _arrowDownDuration.interactable = freeze;
        }
    }

    public virtual bool HasValueSet()
    {
        return true;
    }

    public virtual void UpdateObjectSelectedDone()
    {
    }

    public virtual void SetAxisText(string text)
    {
    }

    protected abstract void UpdateMainValue();

    public virtual void SetMainValue(string value)
    {
        // The base only marks the panel as modified and moves the current group to its end.
        // Overrides that call base get the same effect.
        ModifyPanel();
        _animationPanel.SetCurrentGroupToEnd();
    }

    protected void ModifyPanel()
    {
        _animationPanel.PanelSetToModified();
    }

    protected void UpdateDurationValue()
    {
        if (_inputFieldDuration != null && CurrentGroup != null)
        {
            _inputFieldDuration.Set(CurrentGroup.m_duration.ToString());
        }
    }

    public void OnValidateDuration(string value)
    {
        if (CurrentGroup == null)
        {
            return;
        }
        // A half-typed number such as "1." or "2," is rejected. In every case the field is then
        // rewritten from the group, so a rejected entry shows the stored duration again.
        if (Utils.TryParseFloat(value, out float duration) && !value.EndsWith(".") && !value.EndsWith(","))
        {
            SetDuration(duration);
        }
        UpdateDurationValue();
    }

    // Duration arrows: one tenth of a second per step, ten times more with Shift.
    public void OnClickArrowDuration(int step)
    {
        if (CurrentGroup == null)
        {
            return;
        }
        // A step of 1 adds 0.1 s, or 1 s with Shift held. The down arrow subtracts the same
        // amount, and SetDuration keeps the result at zero or above.
        SetDuration(CurrentGroup.m_duration + OnKeyShiftPress(step / 10f));
        UpdateDurationValue();
    }

    private void SetDuration(float duration)
    {
        // The value is rounded to hundredths and floored at zero, so 1.234 becomes 1.23 and -0.5
        // becomes 0. The panel is only marked modified and moved to the group's end when the
        // rounded value actually changes.
        duration = Mathf.Max(0f, Mathf.Round(duration * 100f) / 100f);
        if (CurrentGroup.m_duration != duration)
        {
            CurrentGroup.m_duration = duration;
            ModifyPanel();
            _animationPanel.SetCurrentGroupToEnd();
        }
    }

    protected EntityParameters GetEdgeEntityParameter()
    {
        return AbstractControler.AbstractInstance.GetEdgeEntityParameter();
    }

    protected float OnKeyShiftPress(float value)
    {
        // Either Shift key works, and it is read at the moment of the click or entry.
        if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
        {
            value *= 10f;
        }
        return value;
    }
}
