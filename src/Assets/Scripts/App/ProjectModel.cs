/*
 * A serializable record for one project, used both as a player (non-empty playerId) and as a
 * manual (manuelId), with fields for publication ids, thumbnails, media, localized text and
 * modification values. IsPlayer is the switch used throughout: GetId and GetLastModification
 * return the player fields when it is true and the manual fields otherwise. JsonUtility writes and
 * reads the public fields, and the two fields marked NonSerialized stay out of the JSON. The copy
 * constructor assigns the arrays by reference, so the copy and the source share the same array
 * objects. Deserialize returns null when the JSON fails to parse, instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProjectModel
{
    /// <summary>
    /// The state of this project; m_State starts at Updated.
    /// </summary>
    public enum ProjectState {NotOnline, NotUptoDated, Updated, Obsolete};

    public string pubCode = string.Empty;
    public string publicationId = string.Empty;
    public string playerId = string.Empty;

    public double presemptionDate;

    /*
        only for Player
    */

    public bool contractUnlimited;

    /// <summary>
    /// The id searched by ProjectListModel.GetProjectModelByDataKitID.
    /// </summary>
    public string documentId = string.Empty;
    public double lastUpdatedDocumentId;

    public string name = string.Empty;
    /// <summary>
    /// A comma-separated id list, split into parts by AssociatedModelParseID.
    /// </summary>
    public string associatedModels = string.Empty;
    public double playerLastModification;

    public string cryptedPassword = string.Empty;
    public string playerThumbnailUrl = string.Empty;
    public string[] sequencesThumbnailUrlList;
    public URLWithType[] playerMediaUrlList;

    public string localizedPlayerTitle = string.Empty;
    public string localizedPlayerDescription = string.Empty;

    public string[] sequencesIdList;

    /*
        only for Manual
    */
    public string manuelId;
    public double manuelLastModification;
    public string manuelThumbnailUrl;
    /// <summary>
    /// Nested entries that are searched for a playerId by the IsPlayertIdContainsInAnyManual
    /// methods.
    /// </summary>
    public ProjectModel[] publicationInfos;

    /*
        Generic
    */
    public string loadingImageUrl = string.Empty;
    public bool datakitConvertStillRuning;

    /// <summary>
    /// NonSerialized, so Serialize leaves it out and the JSON never sets it.
    /// </summary>
    [NonSerialized]
    public bool isComeFromSample = false;

    [NonSerialized]
    public ProjectModel.ProjectState m_State = ProjectState.Updated;


    public ProjectModel()
    {
    }


    public ProjectModel(ProjectModel pm)
    {
        pubCode = pm.pubCode;
        publicationId = pm.publicationId;
        playerId = pm.playerId;

        name = pm.name;
        associatedModels = pm.associatedModels;
        documentId = pm.documentId;
        lastUpdatedDocumentId = pm.lastUpdatedDocumentId;
        playerLastModification = pm.playerLastModification;
        presemptionDate = pm.presemptionDate;
        cryptedPassword = pm.cryptedPassword;
        playerThumbnailUrl = pm.playerThumbnailUrl;
        // An array reference is copied here, not the array contents.
        sequencesThumbnailUrlList = pm.sequencesThumbnailUrlList;
        playerMediaUrlList = pm.playerMediaUrlList;

        localizedPlayerTitle = pm.localizedPlayerTitle;
        localizedPlayerDescription = pm.localizedPlayerDescription;

        sequencesIdList = pm.sequencesIdList;

        manuelId = pm.manuelId;
        manuelLastModification = pm.manuelLastModification;
        manuelThumbnailUrl = pm.manuelThumbnailUrl;
        publicationInfos = pm.publicationInfos;

        loadingImageUrl = pm.loadingImageUrl;
        datakitConvertStillRuning = pm.datakitConvertStillRuning;
        associatedModels = pm.associatedModels;
    }


    /// <summary>
    /// Splits associatedModels on commas through Utils.ParseStringAndReturnList.
    /// </summary>
    public List<string> AssociatedModelParseID()
    {
        return Utils.ParseStringAndReturnList(associatedModels, ',', true);
    }


    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }


    public static ProjectModel Deserialize(string json)
    {
        // Any exception from JsonUtility is swallowed, and callers get null for malformed JSON.
        try
        {
            return JsonUtility.FromJson<ProjectModel>(json);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public bool IsPlayer()
    {
        // An empty or null playerId means not a player, and an entry with both ids still counts as
        // a player.
        return !string.IsNullOrEmpty(playerId);
    }

    public bool IsViewer()
    {
        // A viewer is a player whose sequencesIdList has zero entries.
        return !string.IsNullOrEmpty(playerId) && sequencesIdList.Length == 0;
    }

    public bool IsManual()
    {
        return !string.IsNullOrEmpty(manuelId);
    }

    public double GetLastModification()
    {
        return IsPlayer() ? playerLastModification : manuelLastModification;
    }

    public string GetId()
    {
        return IsPlayer() ? playerId : manuelId;
    }

    public string GetThumbnailUrl()
    {
        // Since IsViewer needs a playerId, this returns the manual thumbnail exactly when IsPlayer
        // is false.
        return !IsPlayer() && !IsViewer() ? manuelThumbnailUrl : playerThumbnailUrl;
    }

    public string GetLocalizedTitle()
    {
        return localizedPlayerTitle;
    }

    public string GetLocalizedDescription()
    {
        return localizedPlayerDescription;
    }


    /// <summary>
    /// Logs each field in turn; the password is shown only as set or not set, and arrays appear as
    /// their type name, not their contents.
    /// </summary>
    public void DebugInfoProject()
    {
        Debug.Log("##THIS IS PLAYER INFO NUMBER##");
        Debug.Log("The pubCode is : " + pubCode);
        Debug.Log("The publicationId is : " + publicationId);
        Debug.Log("The playerId is : " + playerId);
        Debug.Log("The name is : " + name);
        Debug.Log("The associatedModel are : " + associatedModels);
        Debug.Log("The documentId is : " + documentId);
        Debug.Log("The lastUpdatedDocumentId is : " + lastUpdatedDocumentId);
        Debug.Log("The playerLastModification is : " + playerLastModification);
        Debug.Log("The presemptionDate is : " + presemptionDate);
        Debug.Log("The cryptedPassword is set : " + !string.IsNullOrEmpty(cryptedPassword));
        Debug.Log("The playerThumbnailUrl is : " + playerThumbnailUrl);
        Debug.Log("The sequencesThumbnailUrlList is : " + sequencesThumbnailUrlList);
        Debug.Log("The playerMediaUrlList is : " + playerMediaUrlList);
        Debug.Log("The localizedPlayerTitle is : " + localizedPlayerTitle);
        Debug.Log("The localizedPlayerDescription is at : " + localizedPlayerDescription);
        Debug.Log("The sequencesIdList is : " + sequencesIdList);
        Debug.Log("The manuelId is : " + manuelId);
        Debug.Log("The manuelLastModification is : " + manuelLastModification);
        Debug.Log("The manuelThumbnailUrl is : " + manuelThumbnailUrl);
        Debug.Log("The publicationInfos is : " + publicationInfos);
        Debug.Log("The loadingImageUrl is : " + loadingImageUrl);
        Debug.Log("The datakitConvertStillRuning is : " + datakitConvertStillRuning);
        Debug.Log("##END OF PLAYER INFO NUMBER##");
    }
}
