/*
 * Shared base for player and manual records: common metadata fields plus lazy parsing of the
 * comma-separated associatedModels string into a cached list. Subclasses report which kind they
 * are through GetProjectType.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ModelBackEndAbstractPlayerManuel
{
    public int id;
    public long created;
    public long lastUpdated;

    public string name;
    public ModelBackEndLanguageText nameLang;
    public string description;
    public ModelBackEndLanguageText descriptionLang;
    public ModelBackEndPublication publication;

    public bool published;
    public string createdBy;
    public string ownerId;
    public string language = "FR";
    public string associatedModels = "";

    public ModelBackEndAttachments thumbnail;
    /// <summary>
    /// Cache filled on first read by GetAssociatedModelsParseList and kept out of the serialized
    /// record.
    /// </summary>
    [System.NonSerialized]
    private List<string> associatedModelsParseList = new List<string>();

    public abstract ProjectType GetProjectType();

    public bool GetIsPlayerAssociateToViewer()
    {
        return !string.IsNullOrEmpty(associatedModels);
    }

    public List<string> GetAssociatedModelsParseList()
    {
        // Only an empty cache triggers a parse, so a string with no entries is parsed again on
        // every call, while a later change to associatedModels is not seen once the cache holds
        // entries.
        if (associatedModelsParseList.Count < 1)
        {
            ParseAssociatedModelsIntoList();
        }

        return associatedModelsParseList;
    }

    private void ParseAssociatedModelsIntoList()
    {
        // After whitespace removal the string is split on commas; an empty string or a trailing
        // comma yields an empty entry, which the loop below removes.
        var cleaned = Utils.RemoveAllWhitespace(associatedModels, "");
        var parsed = cleaned.Split(',');
        associatedModelsParseList = parsed.ToList();
        for (int i = 0; i < associatedModelsParseList.Count; i++)
        {
            if (string.IsNullOrEmpty(associatedModelsParseList[i]))
            {
                associatedModelsParseList.Remove(associatedModelsParseList[i]);
            }
        }
    }
}
