/*
 * A serializable list of ProjectModel entries, read from and written to JSON with Unity's
 * JsonUtility, with lookups by id. An entry whose IsPlayer is true is matched on playerId and any
 * other entry on manuelId, so a single projectId string can find either kind. The lookups return
 * the first match, or null or -1 when nothing matches. Load reads the whole file and passes it to
 * Deserialize; Save overwrites the file with the output of Serialize plus a line break.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using Object = System.Object;


[Serializable]
public class ProjectListModel
{
    public List<ProjectModel> m_Projects;


    /// <summary>
    /// Public, so it is written to and read from JSON with the list; it starts at -1, and no method
    /// here reads or writes it.
    /// </summary>
    public long _lastUpdateAll = -1;



    public ProjectModel GetProjectModelByProjectId(string projectId)
    {
        // Returns on the first match, so if two entries share an id the earlier one wins.
        foreach (var pm in m_Projects)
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
        for (int i = 0; i < m_Projects.Count; ++i)
        {
            if (m_Projects[i].IsPlayer())
            {
                if (m_Projects[i].playerId == projectId)
                {
                    return i;
                }
            }
            else
            {
                if (m_Projects[i].manuelId == projectId)
                {
                    return i;
                }
            }
        }

        return -1;
    }


    /// <summary>
    /// No bounds check; an index outside 0..Count-1 makes the List indexer throw.
    /// </summary>
    public ProjectModel GetProjectModelByIndex(int index)
    {
        return m_Projects[index];
    }


    //guess here that there can have multiple same manuals in the list (with differents playerid) so we take the first one that came
    public ProjectModel GetProjectModelByDataKitID(string datakitID)
    {
        // Matches on documentId whatever the entry's kind.
        foreach (var pm in m_Projects)
        {
            if (pm.documentId == datakitID)
            {
                return pm;
            }
        }

        return null;
    }


    public bool HasModelLeftToDownload()
    {
        // True if any entry still has its conversion flag set.
        return m_Projects.Exists(p => p.datakitConvertStillRuning);
    }


    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }


    public void Save(string path)
    {
        // File.CreateText replaces any existing file at the path.
        StreamWriter writer = File.CreateText(path);
        writer.WriteLine(Serialize());
        writer.Close();
    }


    public static ProjectListModel Deserialize(string json)
    {
        return JsonUtility.FromJson<ProjectListModel>(json);
    }


    public static ProjectListModel Load(string path)
    {
        ProjectListModel result = null;

        // The StreamReader constructor throws if the file does not exist.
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
            // Picks the player or manual modification value through the same IsPlayer test used by
            // the lookup; returns 0 when the id is not in the list.
            return projectModel.IsPlayer() ? projectModel.playerLastModification : projectModel.manuelLastModification;
        }

        return 0d;
    }

    /// <summary>
    /// Looks up the project with projectId in this list and, when found, copies its
    /// associatedModels and name into localProject if they differ, so that renamed
    /// or re-associated publications are picked up locally.
    /// </summary>
    /// <param name="localProject"></param>
    public void ForceUpdateProjectModelJsonVariableFromLocalProject(ProjectModel localProject, string projectId)
    {
        var json = GetProjectModelByProjectId(projectId);

        if (json != null)
        {
            // Whenever the values differ, the list's value is copied, so both fields end up equal
            // to the list's. For example, local name "A" and list name "B" give "B".
            localProject.associatedModels = localProject.associatedModels != json.associatedModels ? json.associatedModels : localProject.associatedModels;
            localProject.name = localProject.name != json.name ? json.name : localProject.name;
        }
    }


    public bool IsPlayertIdContainsInAnyManual(string playerId)
    {
        // True when a manual (not IsPlayer) with a non-null publicationInfos array has an entry
        // whose playerId matches.
        return m_Projects.Exists(project => project.IsPlayer() == false && project.publicationInfos is { } && project.publicationInfos.ToList().Exists(player => player.playerId == playerId));
    }


    public bool IsPlayertIdContainsInProject(string playerId)
    {
        // Checks only top-level player entries, not the publicationInfos nested inside manuals.
        return m_Projects.Exists(project => project.IsPlayer() && project.playerId == playerId);
    }
}
