/*
 * Player record: the shared player/manual fields plus document, state, owner and a list of
 * sequences. Deserialize parses with JsonUtility, then CheckPlayerDeserialize nulls the
 * placeholder thumbnail and localized texts, sorts the sequences by order_id and lets each
 * sequence clean itself. Serialize writes with Newtonsoft and skips null fields.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class ModelBackEndPlayer : ModelBackEndAbstractPlayerManuel
{
    #region attribute
    public string documentId;

    public long lastUpdatedDocumentId;

    public string state = "ENABLED";

    public string defaultState = "";

    public string ownerFullname;
    public string interfazz;
    public List<ModelBackEndSequence> sequences;

    public bool sample;
    public bool refSample;
    #endregion attribute

    #region method public
    public static ModelBackEndPlayer Deserialize(string json)
    {
        try
        {
            ModelBackEndPlayer returnValue = JsonUtility.FromJson<ModelBackEndPlayer>(json);

            if (returnValue != null)
            {
                returnValue.CheckPlayerDeserialize();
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
    /// ModelBackEndPlayers also calls this for every player in its list, so a change here applies
    /// there too.
    /// </summary>
    public void CheckPlayerDeserialize()
    {
        if (thumbnail != null)
        {
            // A thumbnail without storageId is the empty object JsonUtility creates for a missing
            // field, so it is dropped.
            if (thumbnail.storageId == null)
            {
                thumbnail = null;
            }
        }
        if (nameLang !=null)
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
        // Sorting runs before the per-sequence checks, so those checks see the list in order_id
        // order; the sort keeps equal ids in their incoming order.
        OrderSequencesByOrderId();

        if (sequences != null && sequences.Count > 0)
        {
            foreach (var seq in sequences)
            {
                seq.CheckSequenceDeserialize();
            }
        }
    }

    private void OrderSequencesByOrderId()
    {
        if (sequences != null && sequences.Count > 0)
            sequences = sequences.OrderBy(seq => seq.order_id).ToList();
    }

    public string Serialize()
    {
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.SerializeObject(this, settings);
    }

    public override ProjectType GetProjectType()
    {
        return ProjectType.Player;
    }
    #endregion method public
}
