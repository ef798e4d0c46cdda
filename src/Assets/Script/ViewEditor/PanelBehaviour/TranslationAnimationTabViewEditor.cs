/*
 * Edits a translation animation for CurrentGroup: the distance along the group's axis, and whether
 * that axis is global, local or a personalized one picked by raycast. The distance is stored in
 * m_editorsAxe.m_distance. It is shown divided by the current unit factor and rounded to two
 * decimals. Typed or arrow input is multiplied by the factor before SetMainValue stores it, and
 * user edits go through ModifyPanel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TranslationAnimationTabViewEditor : AbstractTransformAnimationTabViewEditor
{
    [SerializeField]
    private TMP_InputField InputFieldValueTranslation;
    [SerializeField]
    private TMP_Text AxisTextTranslation;
    [SerializeField]
    private Toggle GlobalAxisTranslation;
    [SerializeField]
    private Toggle LocalAxisTranslation;
    [SerializeField]
    private Toggle PersonalizedAxeTranslation;
    [SerializeField]
    private TMP_Text MoveTypeTextTranslation;
    [SerializeField]
    private Button ResetAxis;
    [SerializeField]
    private TMP_Text UnitMesureText;

    protected override void UpdateUIPersonalizedAxisAndAxisOrigin()
    {
        PersonalizedAxeTranslation.Set(_selectPersonalizedAxis);
    }

    public override void UpdateUI()
    {
        base.UpdateUI();
        GlobalAxisTranslation.Set(!CurrentGroup.m_editorsAxe.m_isLocalAxis);
        LocalAxisTranslation.Set(CurrentGroup.m_editorsAxe.m_isLocalAxis);
        // Example: a stored 1.5 with a factor of 0.01 shows as 150.
        InputFieldValueTranslation.text = Math.Round(CurrentGroup.m_editorsAxe.m_distance / ControlerEditor.Instance.GetFactorCurrentUnitMeasure(), 2).ToString();
        MoveTypeTextTranslation.text = InternalLangManager.Instance.GetString(CurrentGroup.m_editorsAxe.m_isLocalAxis ? "INTERNALM3PSYSAZA_Relative" : "INTERNALM3PSYSAZA_Absolute");
        UnitMesureText.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_" + ControlerEditor.Instance.GetCurrentUnitMeasure());
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        PersonalizedAxeTranslation.interactable = freeze;
        InputFieldValueTranslation.interactable = freeze;
        GlobalAxisTranslation.interactable = freeze;
        LocalAxisTranslation.interactable = freeze;
        ResetAxis.interactable = freeze;

    }


    protected override void UpdateMainValue()
    {
        InputFieldValueTranslation.text = Math.Round(CurrentGroup.m_editorsAxe.m_distance / ControlerEditor.Instance.GetFactorCurrentUnitMeasure(), 2).ToString();
    }

    public override void SetAxisText(string text)
    {
        AxisTextTranslation.text = text;
    }

    public override void SetMainValue(string f)
    {
        // Text ending in "." or "," is not committed, so a half-typed "1." leaves the distance as
        // it is. A value equal to the stored one does not reach the base either.
        if (float.TryParse(f, out float floatValue) && !(f.EndsWith(".") || f.EndsWith(",")))
        {
            if (CurrentGroup.m_editorsAxe.m_distance != floatValue)
            {
                CurrentGroup.m_editorsAxe.m_distance = floatValue;
                base.SetMainValue(f);
            }
        }
    }

    public void OnDragDistance(float f)
    {
        ModifyPanel();
        UpdateTranslation(f);
        UpdateMainValue();
    }

    /// <summary>
    /// Drag deltas are added in stored units, not display units, and the sum is rounded to two
    /// decimals: 1.234 + 0.1 gives 1.33. The animation panel then moves the group to its end state.
    /// </summary>
    public void UpdateTranslation(float f)
    {
        CurrentGroup.m_editorsAxe.m_distance = (float)Math.Round(CurrentGroup.m_editorsAxe.m_distance + f, 2);
        _animationPanel.SetCurrentGroupToEnd();
    }

    protected override void SetPersonalizedAxis(RaycastHit hit)
    {
        base.SetPersonalizedAxis(hit);
        if (CurrentGroup.m_editorsAxe.m_isLocalAxis)
        {
            CurrentGroup.SetLocalAxisFromGlobalToAllObjects(CurrentGroup.m_editorsAxe.m_AxisOrientation);
        }
        SetAxisToLocal();
        ResetpersonalizedAxisAndMovedAxis();
    }

    public void OnClickToggleLocalAxis()
    {
        // Toggle events also fire when a toggle turns off, so only the toggle turning on acts. The
        // local toggle is also ignored unless the group animates a translation.
        if (CurrentGroup.GetAnimationType() == AnimationType.Translation && LocalAxisTranslation.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = true;
            OnClickResetAxis(true);
            ModifyPanel();
        }
    }

    public void OnClickToggleGlobalAxis()
    {
        if (GlobalAxisTranslation.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = false;
            OnClickResetAxis(false);
            ModifyPanel();
        }
    }

    /// <summary>
    /// Resets whichever of local or global is on; with neither on, the personalized axis is reset
    /// instead.
    /// </summary>
    public void OnClickResetAxis()
    {
        if (LocalAxisTranslation.isOn)
        {
            OnClickResetAxis(true);
        }
        else if (GlobalAxisTranslation.isOn)
        {
            OnClickResetAxis(false);
        }
        else
        {
            ResetPersonalizedAxis();
        }
        ModifyPanel();
    }

    public void OnClickTogglePersonalizedAxis()
    {
        StartSelectPersonalizedAxis();
    }

    public void OnClickArrowTranslationDistance(int value)
    {
        ModifyPanel();
        SetMainValue((CurrentGroup.m_editorsAxe.m_distance + OnKeyShiftPress(value) * ControlerEditor.Instance.GetFactorCurrentUnitMeasure()).ToString());
        UpdateMainValue();
    }

    /// <summary>
    /// Typed text is in display units, so "2" with a factor of 0.5 stores 1. UpdateMainValue runs
    /// even when parsing fails, so the field falls back to the stored value.
    /// </summary>
    public void OnValidateTranslationDistance(string f)
    {
        if (float.TryParse(f, out float floatValue) && !(f.EndsWith(".") || f.EndsWith(",")))
        {
            SetMainValue((floatValue * ControlerEditor.Instance.GetFactorCurrentUnitMeasure()).ToString());
        }
        UpdateMainValue();
        Debug.Log("Olaaaaaaa", this.gameObject);
       
    }
}
