/*
 * Small record holding a datakit id and a player name, read with JsonUtility and written with
 * Newtonsoft, which omits null fields.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class ModelBackEndViewerSimple
{
    public string datakitID;

    public string playername;

    public static ModelBackEndViewerSimple Deserialize(string json)
    {
        try
        {
            ModelBackEndViewerSimple returnValue = JsonUtility.FromJson<ModelBackEndViewerSimple>(json);

            // A successful parse only writes a log line; a parse error is logged with its input
            // and returns null.
            if (returnValue != null)
            {
                Debug.Log("yes");
            }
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
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.SerializeObject(this, settings);
    }
}
