// Stand-in for the Highlighting System's HighlightableObject: keeps the flashing state and colours (the highlight itself is drawn by Unity, so nothing is drawn here).
using UnityEngine;

public partial class HighlightableObject : MonoBehaviour {
    public bool IsFlashing { get; private set; }
    public Color FlashingColor1 { get; private set; }
    public Color FlashingColor2 { get; private set; }
    public float FlashingFrequency { get; private set; }

    public void FlashingOn(Color color1, Color color2, float freq) {
        FlashingColor1 = color1;
        FlashingColor2 = color2;
        FlashingFrequency = freq;
        IsFlashing = true;
    }

    public void FlashingOff() {
        IsFlashing = false;
    }
}
