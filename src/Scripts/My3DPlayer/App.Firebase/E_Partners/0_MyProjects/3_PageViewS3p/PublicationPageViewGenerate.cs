/*
 * Fills a publication page with the current project's publication code. It shows 3D or VR content
 * by user mode, and in 3D mode it adds the consultation link and a QR code for that link. The
 * buttons copy or open the link, start installer or app downloads, open the help page, or reload
 * the scene for a new viewer. SetPublicationPage does the setup and also registers a language
 * callback, so the availability date text is rebuilt when the language changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using ZXing;

public class PublicationPageViewGenerate : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _urlTMP;
    [SerializeField]
    private TextMeshProUGUI _PC3DCodeTMP;
    [SerializeField]
    private TextMeshProUGUI _PCVRCodeTMP;
    [SerializeField]
    private TextMeshProUGUI _smartphone3DCodeTMP;
    [SerializeField]
    private RawImage _qrCodeImage;
    [SerializeField]
    private GameObject _newViewerButton;

    [SerializeField]
    private TextMeshProUGUI _viewerAvailabilityTMP;
    [SerializeField]
    private GameObject _contentVR;
    [SerializeField]
    private GameObject _content3D;

    /// <summary>
    /// Days added to today's date at midnight for the availability text; on day D the text gets D+4
    /// at 00:00.
    /// </summary>
    private int _numDaysToAdd = 4;

    /// <summary>
    /// Sets the publication page on open
    /// </summary>
    public void SetPublicationPage()
    {
        InternalLangManager.Instance.AddLanguageAddDelegate(UpdateOnLanguageTextUpdate);

        // Shown only in the two generate modes, which are the same modes OnClickCreateNewViewer
        // accepts.
        _newViewerButton.SetActive(AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR);
        // The QR texture is built at the image's layout minimum size. The floats are truncated to
        // int below, so a min width of 256.7 gives 256 pixels.
        Vector2 size = new Vector2(_qrCodeImage.gameObject.GetComponent<LayoutElement>().minWidth, _qrCodeImage.gameObject.GetComponent<LayoutElement>().minHeight);

        ControllerGenerate.Instance.GetGenerateInformation();
        _viewerAvailabilityTMP.text = Utils.ReplaceDateInText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ViewerAvailable4DaysUntilDateMidnight"), DateTime.Now.Date.AddDays(_numDaysToAdd));

        switch (AbstractControler.Mode)
        {
            case UserMode.Generate3D:
                _contentVR.SetActive(false);
                _content3D.SetActive(true);
                // The link is the publication URL prefix plus the code. The QR code below encodes
                // the same string, so the shown link and the scanned one match.
                _urlTMP.text = EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode;
                _PC3DCodeTMP.text = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
                _smartphone3DCodeTMP.text = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
                _qrCodeImage.texture = Utils.GenerateBarcode(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode, BarcodeFormat.QR_CODE, (int) size.x, (int) size.y);
                break;
            case UserMode.GenerateVR:
                _content3D.SetActive(false);
                _contentVR.SetActive(true);
                // VR mode sets only this code; the link, the 3D codes and the QR image keep
                // whatever they held.
                _PCVRCodeTMP.text = GlobalModelManager.Instance.CurrentProject.publication.pubCode;
                break;
            default:
                // Any other mode leaves both content blocks and all texts except availability as
                // they were.
                Debug.LogError("The current User Mode is not set");
                break;
        }
    }

    #region Buttons
    public void OnClickCopyPublicationNumber()
    {
        ControllerGenerate.Instance.CopyTextToClipboard(GlobalModelManager.Instance.CurrentProject.publication.pubCode);
    }

    public void OnClickCopyPublicationLink()
    {
        // Builds the same string as the displayed link and the QR code.
        ControllerGenerate.Instance.CopyTextToClipboard(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode);
    }

    public void OnClickOpenConsultationLink()
    {
        Utils.OpenURLInNewTab(EditorConfigConst.M3PURLPUBLICATION + GlobalModelManager.Instance.CurrentProject.publication.pubCode);
    }

    public void OnClickDownloadPC3DViewer()
    {
        ControllerGenerate.Instance.OnClickDownload(UtilsVariables.DownloadVersion.PCInstaller);
    }

    public void OnClickDownloadPCVRViewer()
    {
        ControllerGenerate.Instance.OnClickDownload(UtilsVariables.DownloadVersion.VRInstaller);
    }

    public void OnClickDownloadAndroidApp()
    {
        ControllerGenerate.Instance.OnClickDownload(UtilsVariables.DownloadVersion.Android);
    }

    public void OnClickDownloadiOSApp()
    {
        ControllerGenerate.Instance.OnClickDownload(UtilsVariables.DownloadVersion.IOS);
    }

    public void OnClickOpenOnlineHelp()
    {
        // open browser on website
        My3DplayerManager.Instance.SendStatistic("Open help");
        // The statistic is sent before the documentation URL opens.
        Utils.OpenURLInNewTab(My3DplayerManager.Instance.my3DviewerDocumentation);
    }

    public void OnClickCreateNewViewer()
    {
        // Outside the generate modes nothing is reloaded; only an error is logged.
        if(AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR)
        {
            ControllerGenerate.Instance.ReloadCurrentScene();
        }
        else
        {
            Debug.LogError("Impossible to create a new viewer in this configuration");
        }
    }
    #endregion

    private void UpdateOnLanguageTextUpdate()
    {
        // Uses the current date, so a refresh after midnight shows a date one day later than the
        // text set on open.
        _viewerAvailabilityTMP.text = Utils.ReplaceDateInText( InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_ViewerAvailable4DaysUntilDateMidnight"), DateTime.Now.Date.AddDays(_numDaysToAdd));
    }
}
