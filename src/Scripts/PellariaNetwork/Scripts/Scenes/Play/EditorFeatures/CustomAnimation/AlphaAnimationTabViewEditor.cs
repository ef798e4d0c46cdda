/*
 * Edits the animated colour's alpha through a field that shows transparency as a whole percentage:
 * 100 − alpha×100, so alpha 0.25 appears as 75. Typed values and arrow steps are clamped to 0–100
 * and turned back into alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlphaAnimationTabViewEditor : AbstractAnimationTabViewEditor
{
    [SerializeField]
    private TMP_InputField InputFieldValueAlpha;


    public override void UpdateUI()
    {
        base.UpdateUI();
    }

    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        InputFieldValueAlpha.interactable = freeze;
    }

    protected override void UpdateMainValue()
    {
        InputFieldValueAlpha.text = Mathf.RoundToInt(Mathf.Abs(CurrentGroup.m_color.a * 100f - 100f)).ToString();
    }

    public override void SetMainValue(string alpha)
    {
        if (float.TryParse(alpha, out float temp))
        {
            // Input ending in a decimal separator is ignored, so a value that is still being typed
            // is not applied.
            if (!alpha.EndsWith(".") && !alpha.EndsWith(","))
            {
                // Reverse of the display: typing 75 gives |75 − 100| / 100 = 0.25.
                CurrentGroup.m_color = new Color(CurrentGroup.m_color.r, CurrentGroup.m_color.g, CurrentGroup.m_color.b, Mathf.Clamp(Mathf.Abs(temp - 100f) / 100f, 0, 1f));
            }
        }
        base.SetMainValue(alpha);
    }

    public void OnValidateAlphaValue(string alpha)
    {
        if (float.TryParse(alpha, out float alphaValue))
        {
            if (!alpha.EndsWith(".") && !alpha.EndsWith(","))
            {
                alphaValue = Mathf.RoundToInt(Mathf.Clamp(alphaValue, 0f, 100f));
                SetMainValue(alphaValue.ToString());
                UpdateMainValue();
            }
        }
    }

    public void OnClickArrowAlphaValue(int i)
    {
        // Adds the arrow step i to the shown percentage, clamped to 0–100, so at 100 a step of +1
        // stays at 100.
        float alphaValue = Mathf.RoundToInt(Mathf.Clamp(Mathf.Abs(CurrentGroup.m_color.a * 100f - 100f) + i, 0f, 100f));
        SetMainValue(alphaValue.ToString());
        UpdateMainValue();
    }
}
