/*
 * Manual record: the shared player/manual fields plus an ordered list of sequence containers.
 * Deserialize parses with JsonUtility, then CheckManuelDeserialize replaces empty placeholder
 * objects with null and sorts the containers. Serialize uses Newtonsoft with null fields ignored,
 * so those placeholders are left out of its output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndManuel : ModelBackEndAbstractPlayerManuel
{
    public List<ModelBackEndManuelSequenceContainer> sequencesContainer;


    public static ModelBackEndManuel Deserialize(string json)
    {
        try
        {
            ModelBackEndManuel returnValue = JsonUtility.FromJson<ModelBackEndManuel>(json);

            if (returnValue != null)
            {
                returnValue.CheckManuelDeserialize();
            }

            return returnValue;
        }
        catch
        {
            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    /// <summary>
    /// Public so that ModelBackEndPlayers can run the same cleanup on manuals parsed inside its
    /// list.
    /// </summary>
    public void CheckManuelDeserialize()
    {
        if (thumbnail != null)
        {
            // A thumbnail with no storageId is the empty object JsonUtility creates for a missing
            // field, so it is treated as absent.
            if (thumbnail.storageId == null)
            {
                thumbnail = null;
            }
        }
        if (nameLang != null)
        {
            if (nameLang.nameKey == null)
            {
                nameLang = null;
            }
        }
        if (descriptionLang != null)
        {
            if (descriptionLang.nameKey == null)
            {
                descriptionLang = null;
            }
        }
        OrderSequencesByOrderId();
    }

    private void OrderSequencesByOrderId()
    {
        // OrderBy is stable, so containers with equal order_id keep their incoming order; for
        // example order_id 3, 1, 1 becomes 1, 1, 3, with the two 1s in their original relative
        // order.
        if (sequencesContainer != null && sequencesContainer.Count > 0)
            sequencesContainer = sequencesContainer.OrderBy(seq => seq.order_id).ToList();
    }

    public string Serialize()
    {
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.SerializeObject(this, settings);
    }

    public override ProjectType GetProjectType()
    {
        return ProjectType.Manuel;
    }
}
