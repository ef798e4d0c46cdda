/*
 * Mail request carrying a publication code, recipients, language and publication URL, converted to
 * and from JSON with JsonUtility.
 */
using System;
using UnityEngine;

[Serializable]
public class ModelBackEndMail
{
    public string pubCode;
    public string recipients;
    public string language;
    public string pubUrl;

    public static ModelBackEndMail Deserialize(string json)
    {
        // A parse error is logged together with the input and turns into a null result.
        try
        {
            var returnValue = JsonUtility.FromJson<ModelBackEndMail>(json);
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
