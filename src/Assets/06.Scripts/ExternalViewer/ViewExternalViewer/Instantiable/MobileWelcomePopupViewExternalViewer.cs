/*
 * Lets a welcome popup's example buttons launch a sample project. The button number selects a
 * fixed project id, a loading screen is shown, and the models for that id are downloaded; when the
 * download finishes, the external viewer starts on that id. The return button coroutine is
 * launched, and the popup destroys itself at once without waiting for the download.
 */
using UnityEngine;

public class MobileWelcomePopupViewExternalViewer : MonoBehaviour
{
    public void OnClickExamplePlayer(int exampleNumber)
    {
        AbstractView.AbstractInstance.ShowLoadingScreen("");
        string projectid = "";
        // A number outside 1–5 leaves the id empty, and the empty id is still passed to the
        // download.
        switch (exampleNumber)
        {
            case 1:
                projectid = "208e0e1104de4f03ba999cf47470cfa8c59dd04e439a4";
                break;
            case 2:
                projectid = "fc2255cd5e4c6f1cdd92b5d352a424d3559e4afe1c164";
                break;
            case 3:
                projectid = "8cb3200bf216dc8e84ca3cedd118158c259f156f8b105";
                break;
            case 4:
                projectid = "TEVUOW0xMTZGRkdHcTUwdEZVT3A0Kzg5NWl2dEhyL2kzeU5WRE1HWmZWSDU2M2NNN3VENXZBPT0=";
                break;
            case 5:
                projectid = "269c03701133132be32598cb454ddf3635cee7c0634b8";
                break;
            default:
                break;
        }
        LocalProjectsManager.Instance.DownloadModelsForId(projectid, () =>
        {
            ControlerExternalViewer.Instance.StartExternalViewerForId(projectid);
        });
        ControlerExternalViewer.Instance.LaunchCoroutineShowReturnButton();
        DestroyGameObject();
    }

    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }
}
