/*
 * Publication options (access level, delay, expiry flag and password) converted to and from JSON
 * with JsonUtility; access defaults to "public".
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndPublicationConfig
{
    public string access = "public";
    public string delay;
    public bool expires;
    public string pwd;

    public static ModelBackEndPublicationConfig Deserialize(string json)
    {
        // Invalid JSON is logged and yields null instead of an exception.
        try
        {
            ModelBackEndPublicationConfig returnValue = JsonUtility.FromJson<ModelBackEndPublicationConfig>(json);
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
