/*
 * The same mail request as ModelBackEndMail plus a title and a text, with the same JsonUtility
 * conversion.
 */
using System;
using UnityEngine;

[Serializable]
public class ModelBackEndMailV2
{
    public string pubCode;
    public string recipients;
    public string language;
    public string pubUrl;
    public string title;
    public string text;

    public static ModelBackEndMailV2 Deserialize(string json)
    {
        // A parse failure logs the JSON and returns null instead of throwing.
        try
        {
            var returnValue = JsonUtility.FromJson<ModelBackEndMailV2>(json);
            return returnValue;
        }
        catch
        {
            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }
}
