/*
 * The same JSON persistence and id lookups as ProjectListModel, run over a list named
 * publicationsInfos, which is also the JSON key that JsonUtility reads and writes. An entry is
 * matched on playerId when IsPlayer is true and on manuelId otherwise, and the first match wins;
 * null or -1 means nothing was found. This class also finds an entry by publication code and
 * reports the list size. Load reads the whole file and parses it through Deserialize; Save
 * overwrites the target file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;


[Serializable]
public class ProjectListModelInfos
{
    /// <summary>
    /// The field name sets the JSON key used by Serialize and Deserialize.
    /// </summary>
    public List<ProjectModel> publicationsInfos;


    public ProjectModel GetProjectModelByProjectId(string projectId)
    {
        // Returns on the first match, so of two entries with the same id only the earlier one is
        // reachable.
        foreach (var pm in publicationsInfos)
        {
            if (pm.IsPlayer())
            {
                if (pm.playerId == projectId)
                {
                    return pm;
                }
            }
            else
            {
                if (pm.manuelId == projectId)
                {
                    return pm;
                }
            }
        }

        return null;
    }


    public int GetProjectModelIndexByProjectId(string projectId)
    {
        for (int i = 0; i < publicationsInfos.Count; ++i)
        {
            if (publicationsInfos[i].IsPlayer())
            {
                if (publicationsInfos[i].playerId == projectId)
                {
                    return i;
                }
            }
            else
            {
                if (publicationsInfos[i].manuelId == projectId)
                {
                    return i;
                }
            }
        }

        return -1;
    }


    public ProjectModel GetProjectModelByIndex(int index)
    {
        // No bounds check; an out-of-range index makes the List indexer throw.
        return publicationsInfos[index];
    }


    public ProjectModel GetProjectModelByPublicationNumber(string publicationCode)
    {
        // List.Find returns the first entry whose pubCode matches, or null.
        return publicationsInfos.Find(p => p.pubCode == publicationCode);
    }


    public int GetProjectModelListSize()
    {
        return publicationsInfos.Count;
    }


    public bool HasModelLeftToDownload()
    {
        // True if any entry is still flagged as converting.
        return publicationsInfos.Exists(p => p.datakitConvertStillRuning); ;
    }


    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }


    public void Save(string path)
    {
        StreamWriter writer = File.CreateText(path);
        writer.WriteLine(Serialize());
        writer.Close();
    }


    public static ProjectListModelInfos Deserialize(string json)
    {
        return JsonUtility.FromJson<ProjectListModelInfos>(json);
    }


    public static ProjectListModelInfos Load(string path)
    {
        ProjectListModelInfos result = null;

        // The StreamReader constructor throws if the path does not exist.
        using (StreamReader reader = new StreamReader(path))
        {
            string json = reader.ReadToEnd();
            result = Deserialize(json);
        }

        return result;
    }


    public double CheckProjectModelVersionForProjectId(string projectId)
    {
        var projectModel = GetProjectModelByProjectId(projectId);

        if (projectModel != null)
        {
            // Returns 0 when the id is missing, and otherwise the modification value of the
            // matching kind.
            return projectModel.IsPlayer() ? projectModel.playerLastModification : projectModel.manuelLastModification;
        }

        return 0d;
    }


    public bool IsPlayertIdContainsInAnyManual(string playerId)
    {
        // Looks inside publicationInfos only for non-player entries whose array is not null.
        return publicationsInfos.Exists(project => project.IsPlayer() == false && project.publicationInfos is { } && project.publicationInfos.ToList().Exists(player => player.playerId == playerId));
    }


    public bool IsPlayertIdContainsInProject(string playerId)
    {
        return publicationsInfos.Exists(project => project.IsPlayer() && project.playerId == playerId);
    }
}
