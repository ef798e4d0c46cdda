// Small project helpers: scene and event names, debug log, media filter, inspector attribute, HSB colour, JSON arrays, media URL, breakpoint.
using System;
using UnityEngine;

// Names of the scenes the code checks it is on.
public static class ScenesNames
{
    public const string myGenerate = "myGenerate";
    public const string my3DplayerGlobal = "my3DplayerGlobal";
}

// Messenger event names broadcast by the players page.
public static class EventNameList
{
    public const string _ON_END_EDIT_PLAYER_INFO_ = "_ON_END_EDIT_PLAYER_INFO_";
    public const string _ON_CLICK_DOWNLOAD_PLAYER_ = "_ON_CLICK_DOWNLOAD_PLAYER_";
}

// Messenger event names of the host page bridge (GlobalEditorToEngine_Ctrl).
public static class M3PEvents
{
    public const string KEY_GLOBAL_MEDIA_UPLOAD_FINISHED = "_GLOBAL_MEDIA_UPLOAD_FINISHED_";
}

// The project's log, on Unity's console.
public static class m3pDebug
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}

public static class ModelStore
{
    // The file-dialog filter for a media type: the filter's own name ("Conv3D", "Media", any case), a 3D model type, else media.
    public static Utils.BrowserFilterType GetMimeTypeFilterFromMediaType(string mediaType)
    {
        if (Enum.TryParse(mediaType, true, out Utils.BrowserFilterType filter) && Enum.IsDefined(typeof(Utils.BrowserFilterType), filter))
        {
            return filter;
        }
        if (!string.IsNullOrEmpty(mediaType) && (mediaType.StartsWith("model/", StringComparison.OrdinalIgnoreCase) || mediaType.IndexOf("3d", StringComparison.OrdinalIgnoreCase) >= 0))
        {
            return Utils.BrowserFilterType.Conv3D;
        }
        return Utils.BrowserFilterType.Media;
    }
}

// Shows a serialized field in the inspector only when the named bool field is true (inspector only: no effect at run time).
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public string ConditionalSourceField;
    public bool HideInInspector;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector = false)
    {
        ConditionalSourceField = conditionalSourceField;
        HideInInspector = hideInInspector;
    }
}

// A colour as hue, saturation, brightness and alpha, each in 0..1.
[Serializable]
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a = 1f)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(Color col)
    {
        float max = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
        float min = Mathf.Min(col.r, Mathf.Min(col.g, col.b));
        float delta = max - min;
        h = 0f;
        if (delta > 0f)
        {
            if (max == col.r)
            {
                h = (col.g - col.b) / delta / 6f;
            }
            else if (max == col.g)
            {
                h = ((col.b - col.r) / delta + 2f) / 6f;
            }
            else
            {
                h = ((col.r - col.g) / delta + 4f) / 6f;
            }
            if (h < 0f)
            {
                h += 1f;
            }
        }
        s = max > 0f ? delta / max : 0f;
        b = max;
        a = col.a;
    }

    public Color ToColor()
    {
        float value = Mathf.Clamp01(b);
        float saturation = Mathf.Clamp01(s);
        float hue = (h - Mathf.Floor(h)) * 6f;
        int sector = (int)Mathf.Floor(hue) % 6;
        float f = hue - Mathf.Floor(hue);
        float p = value * (1f - saturation);
        float q = value * (1f - saturation * f);
        float t = value * (1f - saturation * (1f - f));
        switch (sector)
        {
            case 0: return new Color(value, t, p, a);
            case 1: return new Color(q, value, p, a);
            case 2: return new Color(p, value, t, a);
            case 3: return new Color(p, q, value, a);
            case 4: return new Color(t, p, value, a);
            default: return new Color(value, p, q, a);
        }
    }
}

// Reads a JSON array (or {"Items":[...]}) of [Serializable] T with JsonUtility's rules.
public static class JsonHelper
{
    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }

    public static T[] FromJson<T>(string json)
    {
        string trimmed = json.Trim();
        if (trimmed.StartsWith("["))
        {
            trimmed = "{\"Items\":" + trimmed + "}";
        }
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(trimmed);
        return wrapper?.Items ?? new T[0];
    }
}

// A media file of a local project: its address and its type.
[Serializable]
public class URLWithType
{
    public string url;
    public string type;
}

// The type of UtilsVariables.breakPoint, which nothing reads.
public class BreakPoint
{
}
