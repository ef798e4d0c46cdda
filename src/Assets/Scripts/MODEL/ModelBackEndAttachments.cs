/*
 * Attachment metadata, meaning name, content type, storage id and media type, on top of the shared
 * id and timestamp fields.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ModelBackEndAttachments : ModelBackEndGeneric<ModelBackEndAttachments>
{
    #region attribute
    public string name;

    public string contentType;

    public string storageId;
    public string typeMedia;

    /// <summary>
    /// Local progress value, kept out of both JsonUtility and Newtonsoft output; defaults to 100.
    /// </summary>
    [NonSerialized]
    [JsonIgnore]
    public float progress = 100.0f;
    #endregion attribute
}
