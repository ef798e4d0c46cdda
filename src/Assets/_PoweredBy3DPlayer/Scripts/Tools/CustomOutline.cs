// The outline effect of a UI graphic: only its colour is kept (nothing is drawn).
using UnityEngine;

/// <summary>
/// Holds only a colour, which defaults to black at half alpha; the property reads and writes the
/// serialized field directly.
/// </summary>
public class CustomOutline : MonoBehaviour
{
    [SerializeField]
    private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

    public Color effectColor
    {
        get { return m_EffectColor; }
        set { m_EffectColor = value; }
    }
}
