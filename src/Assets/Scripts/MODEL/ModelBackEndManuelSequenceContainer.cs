/*
 * One entry of a manual's sequence list: name, description, the order_id used for sorting, a
 * sequence id and a thumbnail.
 */
using System;
[Serializable]
public class ModelBackEndManuelSequenceContainer : ModelBackEndGeneric<ModelBackEndManuelSequenceContainer>
{
    #region attribute

    public string name;
    public string description;
    public int order_id;
    public string sequence_id;
    public ModelBackEndAttachments thumbnail;
    #endregion attribute

}
