/*
 * Bridges engine-side requests to the ExternDialControler singleton, which talks to the hosting
 * web page, and holds one-shot callbacks for the replies. LoadedCallback keeps three independent
 * slots: load done, attachment received and CSV loaded. Invoking a slot clears it, so each
 * registration fires at most once, and registering again replaces a pending one.
 * GlobalEditorToEngine_Ctrl mostly forwards calls one to one. LoadMedia and LoadCSV are the paths
 * that register callbacks before asking the page, so a reply has somewhere to go.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using GLTF;
 
/// <summary>
/// Each slot holds at most one pending callback; a notification that arrives while its slot is
/// empty is silently ignored.
/// </summary>
public class LoadedCallback
{
    #region Callback
 
    private Callback m_callback1;
    private Callback<string> _csvLoadDoneCallback;
 
 
    public void SetCallback(Callback newCalback)
    {
        this.m_callback1 = newCalback;
 
    }
    public void LoadDone()
    {
        if (m_callback1 != null)
        {
            m_callback1.Invoke();
 
            // Cleared after the call so a repeated notification does nothing until SetCallback
            // registers a new callback.
            this.m_callback1 = null;
        }
    }
 
    private Callback<ModelBackEndAttachments> m_callbackAttachment;
    public void SetCallbackAttachment(Callback<ModelBackEndAttachments> newCalback)
    {
        this.m_callbackAttachment = newCalback;
 
    }


    public void AttachmentAdded(ModelBackEndAttachments attachment)
    {
        if (m_callbackAttachment != null)
        {
            m_callbackAttachment.Invoke(attachment);
 
            this.m_callbackAttachment = null;
        }
    }


    public void CSVLoadDone(string CSVFileAssetId)
    {
        if (_csvLoadDoneCallback != null)
        {
            _csvLoadDoneCallback.Invoke(CSVFileAssetId);

            this._csvLoadDoneCallback = null;
        }
    }
    public void SetCSVCallback(Callback<string> newCalback)
    {
        _csvLoadDoneCallback = newCalback;
    }
    #endregion
}
 
public class GlobalEditorToEngine_Ctrl : MonoBehaviour
{
 
    #region init private fields
 
 
    // A boolean flag to notify when the ray intersects anything.
    private bool _projecting = false;
 
    /// Redefine the update function to process intention in a given order
    protected void UpdateBehaviours()
    {
 
        if (_projecting)
        {
            // Check for a hit on the surface in order to display the point.
 
        }
 
 
    }

    #endregion
 
    #region Callback
 
    /// <summary>
    /// Shared by LoadMedia and LoadCSV; since it keeps one slot per kind, starting a second media
    /// load before the first completes replaces the first one's pending callbacks.
    /// </summary>
    LoadedCallback _callback = new LoadedCallback();
 
    #endregion


    #region Public Methods

    /// <summary>
    /// This function instantiate a new global media after gettting all the informations from back
    /// </summary>
    /// <param name="gameObject3d"></param>
    /// <param name="argsRaw"></param>
    private Callback<ModelBackEndAttachments> mediaCallback;

    /// <summary>
    /// Parses argsRaw as attachment JSON and initializes gameObject3d with it, then asks the page
    /// for a new media file filtered by the media type. If parsing or initialization throws, the
    /// error is logged and nothing is requested or registered.
    /// </summary>
    public void LoadMedia(GameObject3D gameObject3d, string argsRaw)
    {
        ModelBackEndAttachments mediaParams;

        try
        {
            mediaParams = JsonConvert.DeserializeObject<ModelBackEndAttachments>(argsRaw);
            gameObject3d.InitGameObject(mediaParams);
        }
        catch (Exception e)
        {
            m3pDebug.LogError(e.ToString());
            return;
        }



        this.mediaCallback = new Callback<ModelBackEndAttachments>(gameObject3d.AttachmentAdded);
        // Upload reports for this request reach gameObject3d.AttachmentAdded through the callback
        // the dial controller stores.
        ExternDialControler.Instance.AskForAddNewMedia(ModelStore.GetMimeTypeFilterFromMediaType(mediaParams.typeMedia), this.mediaCallback);
        // One-shot: when load-done fires it forces creation of the global media and broadcasts
        // that the upload finished, then the slot is cleared.
        _callback.SetCallback(
            delegate
            {
                m3pDebug.Log("[TDA] Call Added to Scene" + gameObject3d.attachmentFileName);
                gameObject3d.ForceGlobalMediaCreation(true);

                Messenger.Broadcast(M3PEvents.KEY_GLOBAL_MEDIA_UPLOAD_FINISHED);
            });
        _callback.SetCallbackAttachment(new Callback<ModelBackEndAttachments>(gameObject3d.AttachmentAdded));

    }

    #endregion

    #region External Datas Actions
    
    public void GetGlobalInformations()
    {
        ExternDialControler.Instance.GetGlobalInformations();
    }
 
    public void SetGlobalInformations(string info)
    {
        m3pDebug.Log("[TDA] SetGlobalInformations");
        ExternDialControler.Instance.SetGlobalInformations(info);
    }

    public void CopyTextToClipboard(string info)
    {
        ExternDialControler.Instance.CopyTextToClipboard(info);
    }

    /// <summary>
    /// actionCallback is stored by the dial controller and invoked once when ReceiveTextClipboard
    /// delivers text.
    /// </summary>
    public void AskTextClipboardAction(Callback<string> actionCallback)
    {
        ExternDialControler.Instance.AskTextClipboardWebgl(actionCallback);
    }
    public void ReceiveTextClipboard(string info)
    {
        ExternDialControler.Instance.SetTextToClipboardFromWebgl(info);
    }

    public void receiveSysazaInfos(string info)
    {
        ExternDialControler.Instance.SetHostedBySysaza(info);
    }

    public void GetDPAssetsInfos(string info)
    {
        ExternDialControler.Instance.SetGlobalMediaInfoUpload(info);
    }

    public void GetTFTInfos(string id, string assetId)
    {
        m3pDebug.Log("[TDA] GetTFTInfos " + id + " assetId " + assetId);
        // Joins the two values with '|' so SetGlobalTFTInfoUploaded can split them back; id "7"
        // and assetId "a1" are sent as "7|a1". Neither value may contain '|', or the split yields
        // different parts.
        ExternDialControler.Instance.SetGlobalTFTInfoUploaded(id + "|" + assetId);
    }

    public void GetDataKitInfos(string id, string assetId)
    {
        // Uses the same '|' join as GetTFTInfos.
        ExternDialControler.Instance.SetGlobalDataKitInfoUploaded(id + "|" + assetId);
    }


    #region Media

    public void OpenMedia(string URL)
    {
        ExternDialControler.Instance.ShowExternalMediaInPopup(URL);
    }


    /// <summary>
    /// This method is used to remove global media on Engine Side
    /// </summary>
    public void AskForRemovingMedia()
    {
        ExternDialControler.Instance.AskForRemoveMedia();
    }


    /// <summary>
    /// Function used to send Media position and Size to Back
    /// </summary>
    public void UpdateMediaPositionAndSize(string jsonToSend)
    {
        ExternDialControler.Instance.UpdateMediaPositionAndSize(jsonToSend);
    }
    #endregion

    #region Chrome

    public void OpenTab(string URL)
    {
        ExternDialControler.Instance.ShowExternalLinkInNewTab(URL);
    }

    public void GoToURL(String URL)
    {
        ExternDialControler.Instance.ShowExternalLinkInCurrentWindow(URL);
    }
    #endregion
    #region Localisation 
    public void LoadCSV(ProjectType type, string projectId, Callback<string> csvLoadDoneCallback)
    {
        _callback.SetCSVCallback(csvLoadDoneCallback);
        // When the dial controller reports completion, the callback receives projectId with ".csv"
        // appended, so "42" becomes "42.csv". Because LoadedCallback clears its slot, only the
        // first completion reaches csvLoadDoneCallback.
        ExternDialControler.Instance.AskForLoadCSVLocalisation(type, projectId, delegate { _callback.CSVLoadDone(projectId + ".csv"); });
    }


    public void SaveCSV(ProjectType type, string projectId, string CSVFileName)
    {
        ExternDialControler.Instance.AskForSaveCSVLocalisation(type, projectId, CSVFileName);
    }
    #endregion


    #endregion
}
