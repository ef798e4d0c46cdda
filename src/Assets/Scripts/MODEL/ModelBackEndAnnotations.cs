/*
 * Wraps a list of annotations so that JsonUtility, which needs an object at the top level, can
 * read it. After parsing, each annotation is normalised with CheckAnnotationDeserialize, and
 * Serialize uses Newtonsoft with null fields omitted.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndAnnotations
{
    public List<ModelBackEndAnnotation> annotations = new List<ModelBackEndAnnotation>();

    public static ModelBackEndAnnotations Deserialize(string json)
    {
        try
        {
            ModelBackEndAnnotations returnValue = JsonUtility.FromJson<ModelBackEndAnnotations>(json);
            
            // A missing or empty list is returned as parsed, with no per-item checks.
            if (returnValue != null && returnValue.annotations != null && returnValue.annotations.Count > 0)
            {
                foreach (var annotation in returnValue.annotations)
                {
                    annotation.CheckAnnotationDeserialize();
                }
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
