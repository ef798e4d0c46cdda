// The project's extension methods on Unity types: UI values set with or without their change event, a RectTransform's world rectangle, bounds containment.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class UISetExtensions
{
    // Sets the toggle; its onValueChanged fires only when sendCallback is true.
    public static void Set(this Toggle instance, bool value, bool sendCallback = false)
    {
        if (sendCallback)
        {
            instance.isOn = value;
        }
        else
        {
            instance.SetIsOnWithoutNotify(value);
        }
    }

    public static void Set(this Slider instance, float value, bool sendCallback = false)
    {
        if (sendCallback)
        {
            instance.value = value;
        }
        else
        {
            instance.SetValueWithoutNotify(value);
        }
    }

    public static void Set(this TMP_InputField instance, string text, bool sendCallback = false)
    {
        if (sendCallback)
        {
            instance.text = text;
        }
        else
        {
            instance.SetTextWithoutNotify(text);
        }
    }
}

public static class RectTransformExtensions
{
    // The rectangle the RectTransform covers in world space (screen pixels for an overlay canvas).
    public static Rect WorldRect(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }
}

public static class BoundsExtensions
{
    // True when other lies wholly inside bounds.
    public static bool ContainBounds(this Bounds bounds, Bounds other)
    {
        return bounds.Contains(other.min) && bounds.Contains(other.max);
    }
}
