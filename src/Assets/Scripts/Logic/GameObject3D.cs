// A global media placed in the 3D scene: it keeps the attachment the host page uploads for it and is shown once the upload is done.
using UnityEngine;

public class GameObject3D : MonoBehaviour
{
    public string attachmentFileName;

    private ModelBackEndAttachments _attachment;

    // The media's parameters, as the host page sent them.
    public void InitGameObject(ModelBackEndAttachments mediaParams)
    {
        _attachment = mediaParams;
        attachmentFileName = mediaParams.name;
    }

    // The uploaded file (with its upload progress in percent).
    public void AttachmentAdded(ModelBackEndAttachments attachment)
    {
        if (attachment == null)
        {
            return;
        }
        if (_attachment != null && string.IsNullOrEmpty(attachment.typeMedia))
        {
            attachment.typeMedia = _attachment.typeMedia;
        }
        _attachment = attachment;
        attachmentFileName = attachment.name;
        if (attachment.progress >= 100f)
        {
            ForceGlobalMediaCreation(true);
        }
    }

    public void ForceGlobalMediaCreation(bool create)
    {
        gameObject.SetActive(create);
    }
}
