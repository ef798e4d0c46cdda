/*
 * Edits a blink-colour animation step: its speed through a slider or typed value, and its colour
 * through a shared colour panel. The panel previews live changes and can be confirmed or cancelled
 * back to the colour saved on opening. Speed 0.5 is shown as slider position 0, and slider 0 is
 * stored as 0.5, so the two conversions round-trip.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkAnimationTabViewEditor : AbstractAnimationTabViewEditor
{
    [SerializeField]
    private Slider BlinkSpeedSlider;

    [SerializeField]
    private Button BlinkColorButton;

    [SerializeField]
    private UIColorPanel ColorPanel;

    private Color _backupColor;

    public override void UpdateUI()
    {
        base.UpdateUI();

        // A stored speed of 0.5 displays as 0; any other speed displays as itself.
        BlinkSpeedSlider.Set(CurrentGroup.m_speed==0.5f ? 0 : CurrentGroup.m_speed);

        BlinkColorButton.targetGraphic.color = CurrentGroup.m_color;
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        BlinkSpeedSlider.interactable = freeze;
        BlinkColorButton.interactable = freeze;
    }

    protected override void UpdateMainValue()
    {
        BlinkSpeedSlider.Set(CurrentGroup.m_speed == 0.5f ? 0 : CurrentGroup.m_speed);
    }

    public override void SetMainValue(string f)
    {
        // Unparsable input is ignored, as are values still being typed (ending in '.' or ',') and
        // values equal to the current speed.
        if (float.TryParse(f, out float newSpeed))
        {
            if(!f.EndsWith(".") && !f.EndsWith(",")  && CurrentGroup.m_speed != newSpeed)
            {
                CurrentGroup.m_speed = newSpeed;
                base.SetMainValue(f);
            }
        }
    }

    public void OnValidateSpeedBlink()
    {
        float speed = BlinkSpeedSlider.value;
        // Slider 0 maps back to speed 0.5, matching the display rule above.
        SetMainValue((speed == 0 ? 0.5f : speed).ToString());
        UpdateMainValue();
    }

    public void OnClickValidateColorBlink()
    {
        if(CurrentGroup.GetAnimationType() == AnimationType.BlinkColor)
        {
            OnValidateColorBlink(ColorPanel.ActualColor);
        }
    }

    public void OnClickCancelColorBlink()
    {
        if(CurrentGroup.GetAnimationType() == AnimationType.BlinkColor)
        {
            OnValidateColorBlink(_backupColor);
        }
    }

    private void OnValidateColorBlink(Color color)
    {
        ModifyPanel();
        CurrentGroup.m_color = new Color(color.r, color.g, color.b, color.a);
        BlinkColorButton.targetGraphic.color = CurrentGroup.m_color;
        _animationPanel.SetCurrentGroupToEnd();
        // The highlight and the tree view node state are refreshed so the new colour shows at
        // once.
        ModelEditor.Instance.UpdateHighlightAndTransparency();
        ViewEditor.Instance.SetTreeViewNodeState();
    }

    public void OnClickColorBlinkButton()
    {
        _backupColor = CurrentGroup.m_color;
        ColorPanel.gameObject.SetActive(true);
        ColorPanel.SetPanel(CurrentGroup.m_color);
        // Live panel changes call UpdateColor, so the colour previews while the user adjusts it.
        ColorPanel.OnUpdateColor = UpdateColor;
    }

    public void UpdateColor(bool alphaIsSetByUser)
    {
        if(CurrentGroup.GetAnimationType() == AnimationType.BlinkColor)
        {
            // Unlike the annotation tab, the chosen alpha is applied unchanged.
            OnValidateColorBlink(ColorPanel.ActualColor);
        }
    }
}
