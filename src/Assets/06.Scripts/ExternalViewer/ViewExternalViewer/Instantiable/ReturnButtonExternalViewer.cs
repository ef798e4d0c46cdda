/*
 * Sends the player back to the preview scene, opening the current project's preview first when a
 * project id is set.
 */
using UnityEngine;

public class ReturnButtonExternalViewer : MonoBehaviour
{
    public void OnClickOnReturnButton()
    {
        if (!string.IsNullOrEmpty(GlobalModelManager.Instance.ProjectId))
        {
            // The project is opened before the scene switch; without an id, only the preview scene
            // is loaded.
            ControlerExternalViewer.Instance.OpenPreviewSceneForPlayer(GlobalModelManager.Instance.CurrentProject.id.ToString());
            ControlerExternalViewer.Instance.LoadSceneAndSwitchVersion("my3DplayerPreview", My3DplayerManager.My3DPlayerVersion.Preview);
        }
        else
        {
            Debug.Log("GlobalModelManager.Instance.ProjectId is empty ");
            ControlerExternalViewer.Instance.LoadSceneAndSwitchVersion("my3DplayerPreview", My3DplayerManager.My3DPlayerVersion.Preview);
        }
    }
}
