/*
 * Holds the email and password sent for backend login, filled either from EditorConfigConst
 * constants or from caller values, and turns itself into JSON with Unity's JsonUtility.
 */
using System;
using UnityEngine;

[Serializable]
public class BackendAuthModel
{
    #region attribute
    public string email;
    public string pwd;
    #endregion attribute
    #region method public
    public BackendAuthModel()
    {
        email = EditorConfigConst.LOGINBACKEND;
        pwd = EditorConfigConst.PASSWORDBACKEND;
    }

    /// <summary>
    /// Preview builds ignore both arguments and use the preview constants; a call with no arguments
    /// binds to the parameterless constructor above, not to this one.
    /// </summary>
    public BackendAuthModel(string mail = "", string password = "")
    {
        if (My3DplayerManager.Instance.IsPreviewVersion)
        {
            email = EditorConfigConst.LOGINPREVIEWBACKEND;
            pwd = EditorConfigConst.PASSWORDPREVIEWBACKEND;
        }
        else
        {
            email = mail;
            pwd = password;
        }
    }
    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }

    public static ModelBackEndSequence Deserialize(string json)
    {
        return JsonUtility.FromJson<ModelBackEndSequence>(json);
    }
    #endregion method public
}
