/*
 * Annotation record read from backend JSON with JsonUtility and written back with Newtonsoft,
 * which drops null fields. Deserialize normalises the localized name through
 * CheckAnnotationDeserialize, and the copy constructor deep-copies that name.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndAnnotation
{
    public int id;
    public long created;
    public long lastUpdated;

    public string name;
    public ModelBackEndLanguageText nameLang;

    public ModelBackEndAnnotation()
    {

    }

    public ModelBackEndAnnotation(ModelBackEndAnnotation toCopy)
    {
        id = toCopy.id;
        created = toCopy.created;
        lastUpdated = toCopy.lastUpdated;
        name = toCopy.name;
        // A new ModelBackEndLanguageText is built so the copy does not share the nested object
        // with its source.
        nameLang = toCopy.nameLang != null ? new ModelBackEndLanguageText(toCopy.nameLang) : null;
    }

    public static ModelBackEndAnnotation Deserialize(string json)
    {
        try
        {
            ModelBackEndAnnotation returnValue = JsonUtility.FromJson<ModelBackEndAnnotation>(json);

            if (returnValue != null)
            {
                returnValue.CheckAnnotationDeserialize();
            }

            return returnValue;
        }
        catch
        {
            // Any parse exception is swallowed: the JSON is logged and null is returned, so
            // callers must check for null.
            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    public void CheckAnnotationDeserialize()
    {
        // JsonUtility fills an absent nested object with an empty instance rather than null; a
        // null nameKey marks that placeholder, and nulling it lets Serialize omit the field.
        if (nameLang != null)
        {
            if (nameLang.nameKey == null)
            {
                nameLang = null;
            }
        }
    }

    public string Serialize()
    {
        var settings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
        return JsonConvert.SerializeObject(this, settings);
    }
}
