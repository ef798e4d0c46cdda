/*
 * Holds one step of a sequence: after JsonUtility parsing, CheckStepDeserialize clears name and
 * description objects without a key, runs each annotation's own check and drops attachments
 * lacking a storageId. UpdateStepWithPOI overwrites the step from a scene POI, including its
 * annotation list, and asks GlobalModelManager to delete annotations the POI no longer has; the
 * media methods edit attachments by storageId, by name, or by name plus lastUpdated.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ModelBackEndStep
{
    public int id;
    public long created;
    public long lastUpdated;
    public string name;
    public ModelBackEndLanguageText nameLang;
    public string description;
    public ModelBackEndLanguageText descriptionLang;
    public string complementaryInformation;
    /// <summary>
    /// 1-based position of the step within its sequence, separate from the backend id above;
    /// UpdateStepWithPOI sets it from the POI sort id.
    /// </summary>
    public int Id;
    public string Camera;
    public string Scene3D;
    public List<ModelBackEndAttachments> attachments;
    public List<ModelBackEndAnnotation> annotations;
    
    public static ModelBackEndStep Deserialize(string json)
    {
        try
        {
            ModelBackEndStep r = JsonUtility.FromJson<ModelBackEndStep>(json);
            if (r != null)
            {
                r.CheckStepDeserialize();
            }
            return r;
        }
        catch
        {
            Debug.Log("Deserialize failed for the object " + json);
            return null;
        }
    }

    public void CheckStepDeserialize()
    {
        if (nameLang != null && nameLang.nameKey == null)
        {
            nameLang = null;
        }
        if (descriptionLang != null && descriptionLang.nameKey == null)
        {
            descriptionLang = null;
        }
        if (annotations != null && annotations.Count > 0)
        {
            foreach (ModelBackEndAnnotation annotation in annotations)
            {
                annotation.CheckAnnotationDeserialize();
            }
        }
        if (attachments != null && attachments.Count > 0)
        {
            attachments.RemoveAll(attachment => string.IsNullOrEmpty(attachment.storageId));
        }
    }

    public string Serialize()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.SerializeObject(this, settings);
    }

    public void UpdateStepWithPOI(ModelScenePOI poi)
    {
        if (poi != null)
        {
            name = poi._name;
            Id = poi._sortId;
            complementaryInformation = poi._complementaryInformation;
            Camera = poi.m_sceneCameraModel.GetXMLFrags();
            Scene3D = poi.m_scene3DModel.GetXMLFrags();
            UpdateAnnotationsWithPOIAnnotation(poi.m_scene3DModel._annotations);
        }
    }

    private void UpdateAnnotationsWithPOIAnnotation(List<ModelBackEndAnnotation> annotationsPOI)
    {
        if (annotations != null && annotations.Count > 0)
        {
            // Deletion is requested, keyed by this step's id and the annotation id, for each
            // current annotation whose id is missing from the POI list, before the list is
            // rebuilt.
            for (int i = 0; i < annotations.Count; ++i)
            {
                if (!annotationsPOI.Exists(anno => anno.id == annotations[i].id))
                {
                    GlobalModelManager.Instance.DeleteAnnotation(id.ToString(), annotations[i].id.ToString());
                }
            }
        }
        if (annotations == null)
        {
            annotations = new List<ModelBackEndAnnotation>();
        }
        else
        {
            // The list is then refilled with new annotations constructed from each POI annotation,
            // so it ends up matching the POI list in content and order.
            annotations.Clear();
        }
        foreach (ModelBackEndAnnotation annotation in annotationsPOI)
        {
            annotations.Add(new ModelBackEndAnnotation(annotation));
        }
    }

    /// <summary>
    /// Remove annotations that don't exist in the constructor, and that was added by special treatment
    /// </summary>
    /// <param name="annotationsPOI"></param>
    public void RevertSpecialCaseChangeFromBackup(List<ModelBackEndAnnotation> annotationsPOI)
    {
        if (annotationsPOI != null && annotationsPOI.Count > 0)
        {
            // Works the other way round from the update: each backup annotation whose id this step
            // no longer has is deleted through GlobalModelManager, and the step's own list is left
            // unchanged.
            for (int i = 0; i < annotationsPOI.Count; ++i)
            {
                if (!annotations.Exists(anno => anno.id == annotationsPOI[i].id))
                {
                    GlobalModelManager.Instance.DeleteAnnotation(id.ToString(), annotationsPOI[i].id.ToString());
                }
            }
        }
    }

    public void RemoveMedia(string idMedia)
    {
        attachments.RemoveAll(media => media.storageId == idMedia);
    }

    public void RemoveMedia(ModelBackEndAttachments mediaToDelete)
    {
        // An attachment matches only when both lastUpdated and name equal those of the given one.
        attachments.RemoveAll(media => media.lastUpdated == mediaToDelete.lastUpdated && media.name == mediaToDelete.name);
    }

    public void UpdateMedia(ModelBackEndAttachments mediaToUpdate)
    {
        // Attachments with the same name and any without a storageId are removed first, so the new
        // one is appended as the only entry with that name.
        attachments.RemoveAll(media => media.name == mediaToUpdate.name || string.IsNullOrEmpty(media.storageId));
        attachments.Add(mediaToUpdate);
    }
}
