/*
 * Edits an exploded-view animation group: three axis toggles build a 0/1 orientation vector, one
 * slider sets the explode distance, and a second slider picks a children count stored in the
 * group's m_speed. The children slider's maximum is the largest per-object value among the
 * selected objects, with -1 meaning none. CleanTab resets that range, and the next value refresh
 * rebuilds it once. Edits push the group to its end state and mark the panel modified.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ExplodedViewAnimationViewEditor : AbstractAnimationTabViewEditor
{
    [SerializeField]
    private Slider SliderValueExplodedFactor;
    [SerializeField]
    private Toggle XAxis;
    [SerializeField]
    private Toggle YAxis;
    [SerializeField]
    private Toggle ZAxis;
    [SerializeField]
    private Slider SliderChildrenNb;
    [SerializeField]
    private TextMeshProUGUI MaxChildNbText;

    private bool _maxChildrenInit = false;

    public override void UpdateUI()
    {
        base.UpdateUI();
        // An axis toggle is on when its component is exactly 1, matching what OnClickChangeAxis
        // writes; several can be on at once.
        XAxis.Set(CurrentGroup.m_editorsAxe.m_LocalOrientation.x == 1);
        YAxis.Set(CurrentGroup.m_editorsAxe.m_LocalOrientation.y == 1);
        ZAxis.Set(CurrentGroup.m_editorsAxe.m_LocalOrientation.z == 1);
    }

    private void OnDisable()
    {
        CleanTab();
    }

    public override void CleanTab()
    {
        _maxChildrenInit = false;

        // Min, value and max are set to -1 in that order so the slider can hold -1, which
        // UpdateObjectSelectedDone reads as no count chosen yet.
        SliderChildrenNb.minValue = -1;
        SliderChildrenNb.Set(-1);
        SliderChildrenNb.maxValue = -1;
        MaxChildNbText.text = "0";
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        XAxis.interactable = freeze;
        YAxis.interactable = freeze;
        ZAxis.interactable = freeze;
        SliderValueExplodedFactor.interactable = freeze;
        SliderChildrenNb.interactable = freeze;
    }

    //***** Value Set Methods

    protected override void UpdateMainValue()
    {
        SliderValueExplodedFactor.Set(CurrentGroup.m_editorsAxe.m_distance);
        // The children range is computed once per clean; later refreshes only copy m_speed into
        // the slider.
        if (!_maxChildrenInit)
        {
            UpdateObjectSelectedDone();
        }
        SliderChildrenNb.Set(CurrentGroup.m_speed);
    }

    public override void SetMainValue(string f)
    {
        float newValue;
        if (float.TryParse(f, out newValue))
        {
            // Text ending in a decimal separator is ignored so a partly typed number does not
            // overwrite the distance, e.g. "2." is left alone until more digits follow.
            if (!f.EndsWith(".") && !f.EndsWith(","))
            {
                // Unchanged values return without touching the slider or the base class.
                if (CurrentGroup.m_editorsAxe.m_distance != newValue)
                {
                    CurrentGroup.m_editorsAxe.m_distance = newValue;
                    UpdateMainValue();
                    base.SetMainValue(f);
                }
            }
        }
    }

    public void OnClickChangeAxis()
    {
        CurrentGroup.m_editorsAxe.m_LocalOrientation = new Vector3(XAxis.isOn ? 1 : 0,
                                                         YAxis.isOn ? 1 : 0,
                                                         ZAxis.isOn ? 1 : 0);
        _animationPanel.SetCurrentGroupToEnd();
        ModifyPanel();
    }

    public void OnChangeMainValue(float value)
    {
        // Routes slider changes through the same string path as typed input, then has ModelLimits
        // recalculate.
        SetMainValue(value.ToString());
        ModelLimits.RecalculateLimits();
    }

    public void OnChangeSliderChildren(float nbChildren)
    {
        CurrentGroup.m_speed = nbChildren;

        _animationPanel.SetCurrentGroupToEnd();
        ModifyPanel();
    }

    private int ComputeAndSetMinMaxChildrenSlider()
    {
        int newMaxNbChildren = UpdateChildrenNumberWithNewSelection();
        if (SliderChildrenNb.maxValue != newMaxNbChildren)
        {
            MaxChildNbText.text = newMaxNbChildren == -1 ? "0" : newMaxNbChildren.ToString();
            SliderChildrenNb.maxValue = newMaxNbChildren;
        }
        // A maximum of -1 means no selected object reported any children, so the slider is
        // disabled.
        SliderChildrenNb.interactable = !(SliderChildrenNb.maxValue == -1);

        _maxChildrenInit = true;
        return newMaxNbChildren;
    }

    private int UpdateChildrenNumberWithNewSelection()
    {
        // Starts at -1 so an empty selection yields -1; per-object values of 2 and 5 give 5.
        int maxChildren = -1;
        foreach (GameObject go in CurrentGroup.GetGameObjectList())
        {
            maxChildren = Mathf.Max(maxChildren, AbstractControler.AbstractInstance.GetMaxChildrenForGameObject(go));
        }
        return maxChildren;
    }

    public override void UpdateObjectSelectedDone()
    {
        base.UpdateObjectSelectedDone();
        int newMaxChildrenNb = ComputeAndSetMinMaxChildrenSlider();
        if (newMaxChildrenNb == -1) CurrentGroup.m_speed = -1;
        // Reassigns the count when the slider holds -1, when the count is unset, or when it
        // exceeds the new maximum. A stored count from 0 up to the maximum is kept, otherwise the
        // maximum is used: with a new maximum of 4, a stored 7 becomes 4 and a stored 3 stays 3.
        if (SliderChildrenNb.value == -1 || CurrentGroup.m_speed == -1 || CurrentGroup.m_speed > newMaxChildrenNb)
        {
            float newSliderValue = newMaxChildrenNb;
            if (CurrentGroup.m_speed > -1 && (CurrentGroup.m_speed <= newMaxChildrenNb))
            {
                newSliderValue = CurrentGroup.m_speed;
            }
            SliderChildrenNb.value = newSliderValue;
            OnChangeSliderChildren(newSliderValue);
            SliderChildrenNb.minValue = 0;
        }
    }
}
