/*
 * Top-level wrapper for a backend list response holding players, manuals and maxItems. After
 * JsonUtility parses it, every player and manual goes through its own cleanup check. Nested
 * placeholders are therefore removed before the lists are used or serialized again with
 * Newtonsoft.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndPlayers
{
    public List<ModelBackEndPlayer> players = new List<ModelBackEndPlayer>();
    public int maxItems;

    public List<ModelBackEndManuel> manuels = new List<ModelBackEndManuel>();

    public static ModelBackEndPlayers Deserialize(string json)
    {
        try
        {
            ModelBackEndPlayers returnValue = JsonUtility.FromJson<ModelBackEndPlayers>(json);

            // Each list is checked on its own; a missing or empty list is skipped without
            // affecting the other.
            if (returnValue != null && returnValue.players != null && returnValue.players.Count > 0)
            {
                foreach (var player in returnValue.players)
                {
                    player.CheckPlayerDeserialize();
                }
            }

            if (returnValue != null && returnValue.manuels != null && returnValue.manuels.Count > 0)
            {
                foreach (var manuel in returnValue.manuels)
                {
                    manuel.CheckManuelDeserialize();
                }
            }

            return returnValue;
        }
        catch
        {
            // A failure in the parse or in any cleanup step discards the whole result and returns
            // null.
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
