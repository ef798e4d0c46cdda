/*
 * Base for backend records: shared id and timestamp fields plus JSON conversion typed by the
 * self-referencing parameter T, so a subclass's Deserialize returns its own type.
 */
using UnityEngine;

public class ModelBackEndGeneric<T> where T : class
{
    #region attribute
    public int id;

    public long created;

    public long lastUpdated;
    #endregion attribute

    #region method public
    public static T Deserialize(string json)
    {
        try
        {
            var returnValue = JsonUtility.FromJson<T>(json);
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
    #endregion method public
}
