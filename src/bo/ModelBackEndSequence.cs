/*
 * Holds a sequence and its steps as exchanged in JSON: Deserialize parses with Unity's
 * JsonUtility, then CheckSequenceDeserialize clears nested objects that lack their key, sorts the
 * steps and runs each step's own check, while Serialize writes back with Newtonsoft. Steps carry
 * two numbers: id, used for lookups and POI matching, and Id, a 1-based position that the insert
 * and remove methods keep in step with list order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ModelBackEndSequence
{
    public int id;
    public long created;
    public long lastUpdated;
    public string DefaultState;
    public string name;
    public ModelBackEndLanguageText nameLang;
    public string description;
    public ModelBackEndLanguageText descriptionLang;
    public int order_id;
    /// <summary>
    /// Ordered by Id once CheckSequenceDeserialize has run; the position methods below assume the
    /// step at index i has Id i+1.
    /// </summary>
    public List<ModelBackEndStep> steps;
    public ModelBackEndAttachments thumbnail;

    public static ModelBackEndSequence Deserialize(string json)
    {
        // Any exception while parsing is logged with the raw JSON and becomes a null result
        // instead of propagating.
        try
        {
            ModelBackEndSequence r = JsonUtility.FromJson<ModelBackEndSequence>(json);
            if (r != null)
            {
                r.CheckSequenceDeserialize();
            }
            return r;
        }
        catch
        {
            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    public void CheckSequenceDeserialize()
    {
        // A thumbnail, name or description object without its key is treated as absent and set to
        // null, so Serialize, which ignores nulls, omits it.
        if (thumbnail != null && thumbnail.storageId == null)
        {
            thumbnail = null;
        }

        if (nameLang != null && nameLang.nameKey == null)
        {
            nameLang = null;
        }
        if (descriptionLang != null && descriptionLang.nameKey == null)
        {
            descriptionLang = null;
        }

        SortStepsById();

        if (steps != null && steps.Count > 0)
        {
            foreach (ModelBackEndStep step in steps)
            {
                step.CheckStepDeserialize();
            }
        }
    }

    public string Serialize()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.SerializeObject(this, settings);
    }

    /// <summary>
    /// Deserializes a fixed sample with a null thumbnail, logs whether the thumbnail came out null
    /// and logs the reserialized JSON.
    /// </summary>
    public static void Test()
    {
        ModelBackEndSequence backEndSequence = new ModelBackEndSequence();
        backEndSequence = Deserialize("{\"id\":6408,\"created\":1560850612981,\"lastUpdated\":1560850612981,\"name\":\"\",\"description\":\"\",\"order_id\":3,\"steps\":[{\"id\":6409,\"created\":1560850612985,\"lastUpdated\":1560850612985,\"name\":\"\",\"description\":null,\"complementaryInformation\":null,\"Id\":1,\"attachments\":[],\"annotations\":[]}],\"thumbnail\":null}");
        Debug.Log(backEndSequence.thumbnail == null);
        JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        Debug.Log(JsonConvert.SerializeObject(backEndSequence, settings));
    }

    public void UpdateAllBackEndStepsWithPois(ModelScene scene)
    {
        if (scene != null && scene.m_poisModel != null)
        {
            ModelBackEndStep backendStep = null;
            foreach (ModelScenePOI poi in scene.m_poisModel)
            {
                // POI ids that are not numeric log an error, and POIs without a matching step are
                // skipped.
                backendStep = GetBackEndStepWithId(poi.m_id);
                if (backendStep != null)
                {
                    backendStep.UpdateStepWithPOI(poi);
                }
            }
        }
    }

    public ModelBackEndStep GetBackEndStepWithId(string id)
    {
        int idParsed = -1;
        if (int.TryParse(id, out idParsed))
        {
            return steps.Find(step => step.id == idParsed);
        }
        else
        {
            Debug.LogError("No BackEndStep found for id " + id);
            return null;
        }
    }

    public void InsertNewStepAndUpdateId(ModelBackEndStep stepToInsert, int idToInsert)
    {
        // Example: with Ids 1,2,3 and idToInsert 2, the steps at indexes 1 and 2 become Ids 3 and
        // 4 and the new step goes in at index 1; its own Id is not set here. A position past the
        // end appends.
        if (idToInsert <= steps.Count)
        {
            for (int index = idToInsert - 1; index < steps.Count; ++index)
            {
                ++steps[index].Id;
            }
            steps.Insert(idToInsert - 1, stepToInsert);
        }
        else
        {
            steps.Add(stepToInsert);
        }
    }

    public void RemoveStepAndUpdateId(string idToDelete)
    {
        ModelBackEndStep stepToRemove = steps.Find(step => step.id == int.Parse(idToDelete));
        int id = stepToRemove.Id;
        steps.Remove(stepToRemove);

        // Example: with Ids 1,2,3,4, removing Id 2 leaves 1,3,4, and indexes 1 and 2 drop to Ids 2
        // and 3; removing the last step skips the loop.
        if (id <= steps.Count)
        {
            for (int index = id - 1; index < steps.Count; ++index)
            {
                --steps[index].Id;
            }
        }
    }

    public void SortStepsById()
    {
        if (steps != null && steps.Count > 1)
        {
            // OrderBy is stable, so steps sharing an Id keep their relative order; lists of zero
            // or one step are left as they are.
            steps = steps.OrderBy(step => step.Id).ToList();
        }
    }

    public void UpdateStepMedia(string stepId, ModelBackEndAttachments media)
    {
        ModelBackEndStep stepToUpdate = GetBackEndStepWithId(stepId);
        if (stepToUpdate != null)
        {
            stepToUpdate.UpdateMedia(media);
        }
    }

    public void RemoveStepMedia(string stepId, ModelBackEndAttachments media)
    {
        ModelBackEndStep stepToRemove = GetBackEndStepWithId(stepId);
        if (stepToRemove != null)
        {
            stepToRemove.RemoveMedia(media);
        }
    }
}
