/*
 * A lazily created, scene-persistent singleton that carries messages between the engine and the
 * hosting web page. Outgoing requests go through Application.ExternalCall, which invokes a
 * JavaScript function on the page by name. Incoming data arrives as strings through public
 * methods. These parse it and either broadcast it through Messenger or pass it to a callback
 * stored by the matching request. Stored callbacks are single-slot, so a new request replaces any
 * earlier callback of the same kind.
 */
using System;
using UnityEngine;

public class ExternDialControler : MonoBehaviour
{ 
    private static ExternDialControler m_instance;

    /// <summary>
    /// The first access creates a GameObject carrying this component and marks it
    /// DontDestroyOnLoad, so the same instance survives scene loads; later accesses return it.
    /// </summary>
    public static ExternDialControler Instance
    {
        get
        {
            if (m_instance == null)
            {
                var go = new GameObject("ExternDialControler");
                m_instance = go.AddComponent<ExternDialControler>();
                DontDestroyOnLoad(go);
            }
            return m_instance;
        }
    }

 
    #region Association with Global Editor
    public void GetGlobalInformations()
    {
        Application.ExternalCall("GetGlobalInformations");
    }

    public void SetGlobalInformations(string info)
    {
        // Deserializes the page's info string into a ModelExternDial and broadcasts it to
        // listeners of the global-info event.
        var globalInfos = ModelBackEndGeneric<ModelExternDial>.Deserialize(info);

        Messenger.Broadcast<ModelExternDial>("_M3P_GLOBAL_INFO_RECEIVED_", globalInfos);
  }
    #endregion

    #region SetDisconnectDontWantToDisconnect
    public void SetGlobalEditorDisconnect()
    {
        Application.ExternalCall("GlobalEditorAskDisconnection");
    }
    #endregion
 
    // Changelanguage
    public void ChangeLanguage(string language)
    {
    }

    #region Clipboard

    public void CopyTextToClipboard(string text)
    {
        Application.ExternalCall("UnityCopyTextToClipboard", text);

        // Once the text has been handed to the page, Unity's own copy buffer is overwritten.
        GUIUtility.systemCopyBuffer = "";

    }
    private Callback<string> _bufferCopySetCallback;
    public void AskTextClipboardWebgl(Callback<string> callbackBufferSet)
    {
        // Stored before the page is asked, so text delivered to SetTextToClipboardFromWebgl has a
        // callback to reach.
        _bufferCopySetCallback = callbackBufferSet;

        Application.ExternalCall("UnityAskTextClipboardWebgl");
    }
    public void SetTextToClipboardFromWebgl(string text)
    {
        if (_bufferCopySetCallback != null)
            _bufferCopySetCallback.Invoke(text);

        // Cleared whether or not it was set, so only the first text after a request reaches the
        // callback.
        _bufferCopySetCallback = null;
    }
    #endregion


    #region Device

    public void SetHostedBySysaza(string sysaza)
    {
    }

    public void GetHostedBySysaza()
    {
    }
    #endregion

    #region Media
    /// <summary>
    ///  Open External Media in popup
    /// </summary>
    /// <param name="URL"></param>

    public void ShowExternalMediaInPopup(string URL)
    {
        // Appends "/view" to the given URL before asking the page to show it in a popup.
        Application.ExternalCall("openMediaPopup", URL + "/view");
    }


    /// <summary>
    /// I want to add a global external media
    /// </summary>
    public void AskForAddMedia(Utils.BrowserFilterType type, Callback<ModelBackEndAttachments> attachmentResultCallback = null)
    {
        // Both add-media requests share one callback slot; the latest request's callback receives
        // every later upload report.
        _mediaAttachmentReceiveCallback = attachmentResultCallback;
        Application.ExternalCall("UnityGlobalEditorAskForAddMedia", type.ToString());
    }
    public void AskForAddNewMedia(Utils.BrowserFilterType type, Callback<ModelBackEndAttachments> attachmentResultCallback = null)
    {
        _mediaAttachmentReceiveCallback = attachmentResultCallback;
        Application.ExternalCall("UnityAskForAddNewMedia", type.ToString());
    }

    /// <summary>
    /// This method is used to send the media position and size
    /// </summary>
    public void UpdateMediaPositionAndSize(string jsonToSend)
    {
        Application.ExternalCall("UnityUpdateMediaPositionAndSize", jsonToSend);
    }

    public void AskForRemoveMedia()
    {
        string info = "I am removing the media";
        Application.ExternalCall("UnityAskForclosingMedia", info);
    }

    Callback<ModelBackEndAttachments> _mediaAttachmentReceiveCallback;
    /// <summary>
    /// This method is used for upload the global media 
    /// </summary>
    /// <param name="info"></param>
    public void SetGlobalMediaInfoUpload(string info)
    {
        // Reports that arrive with no registered callback are dropped; the callback is not
        // cleared, so repeated progress reports all reach it.
        if (_mediaAttachmentReceiveCallback != null)
        {
            // Expects JSON, then '|', then a progress number; "{...}|0.5" sets progress to 0.5. If
            // the number does not parse, TryParse leaves progress at 0, and without a '|' the
            // index lookup throws.
            string[] infoTable = info.Split('|');

              ModelBackEndAttachments jsonInfo = ModelBackEndGeneric<ModelBackEndAttachments>.Deserialize(infoTable[0]);
            float progress;
            float.TryParse(infoTable[1], out progress);
            jsonInfo.progress = progress;
            _mediaAttachmentReceiveCallback.Invoke(jsonInfo);
        }
    }
    #endregion

    #region TFT
    public void SetGlobalTFTInfoUploaded(string info)
    {
        string[] infoTable = info.Split('|');

        // Splits "id|assetId" as built by GetTFTInfos and broadcasts both parts; for "7|a1"
        // listeners receive "7" and "a1", and text after a second '|' is ignored.
        Messenger.Broadcast<string, string>("_M3P_TFT_INFO_UPLOAD_", infoTable[0], infoTable[1]);
    }
    #endregion
    #region DataKit
    // DataKit
    public void SetGlobalDataKitInfoUploaded(string info)
    {
        string[] infoTable = info.Split('|');

        // Split and broadcast exactly as in SetGlobalTFTInfoUploaded.
        Messenger.Broadcast<string, string>("_M3P_TFT_INFO_UPLOAD_", infoTable[0], infoTable[1]);
    }
    #endregion
    #region Browser
    /// <summary>
    ///  Open External link in New Tab
    /// </summary>
    /// <param name="URL"></param>

    public void ShowExternalLinkInNewTab(string URL)
    {
        Application.ExternalCall("openUrlInNewTab", URL);
    }

    /// <summary>
    ///  Open External link in Current Window
    /// </summary>
    /// <param name="URL"></param>

    public void ShowExternalLinkInCurrentWindow(string URL)
    {
        Application.ExternalCall("openUrl", URL);
    }

    /// <summary>
    /// Return to the home page.
    /// </summary>
    public void ReturnPreviousPage()
    {
        // Handled inside the engine by ControlerGlobal rather than through an external call.
        ControlerGlobal.Instance.OpenHomePage();
    }

    #endregion

    #region Localisation 
    // CSV Management
    Callback _csvLoadDoneCallback;
    public void AskForLoadCSVLocalisation(ProjectType type, string projectId, Callback csvLoadDoneCallback)
    {
        // Replaces any earlier pending load callback; CSVLoadDone invokes the stored one without
        // clearing it, so each later completion notice calls it again.
        _csvLoadDoneCallback = csvLoadDoneCallback;
        Application.ExternalCall("UnityGlobalEditorAskForLoadCSVLocalisation", type.ToString(), projectId);
    }
    public void CSVLoadDone()
    {
      
        if (_csvLoadDoneCallback != null) { _csvLoadDoneCallback.Invoke(); }
    }

    public void AskForSaveCSVLocalisation(ProjectType type, string projectId, string CSVFileName)
    {
        Application.ExternalCall("UnityGlobalEditorAskForSaveCSVLocalisation", type.ToString(), projectId, CSVFileName);
    }
    #endregion

    #region Screenshot
    public void TakeScreenShot()
    {
        // Only broadcasts the request inside the engine; ScreenShotSendDone is the separate call
        // that reports a screenshot id to the page.
        Messenger.Broadcast("_M3P_TAKE_SCREENSHOT_");

    }
    public void ScreenShotSendDone(string id)
    {

        Application.ExternalCall("UnitySendScreenShotDone", id);
    }
    #endregion

    public void SetPOIMedias(string Mediaslist)
    {
        // Forwards the raw media list string to Messenger listeners without parsing it.
        Messenger.Broadcast<string>("SetPOIMedias", Mediaslist);
    }
}
