// ControlerGlobal's new-player page: the CAD file goes to the document server through GltfCommunicator, then the model viewer (or, in the generate modes, a published viewer) takes the converted document.
using System.Collections;
using System.IO;
using UnityEngine;

public partial class ControlerGlobal {
    /// <summary>
    /// Kept in a field rather than captured by the callback, so a title typed with
    /// UpdateNewPlayerName during conversion is the one saved.
    /// </summary>
    private string _newPlayerName = null;
    /// <summary>
    /// Set while a conversion runs. Callbacks that arrive after failure or completion are ignored.
    /// </summary>
    private bool _isConverting = false;

    // The CAD file at path becomes a new player named name.
    public void CreateNewPlayer(string name, string path, bool importSolidworksAttributes) {
        _newPlayerName = name;
        StartConversion(path, (string documentId) => {
            // The name is read when the conversion ends, then cleared.
            My3DplayerManager.Instance.SaveNewPlayerInfo(_newPlayerName, documentId);
            _newPlayerName = null;
            if (IsGenerateMode) {
                CreateAndPublishNewViewer();
            } else {
                My3DplayerManager.Instance.OpenModelViewerScene();
            }
        });
    }

    // The CAD file at path replaces the current player's model; the model viewer then validates or rolls back the change.
    public void UpdateAssemblyPlayer(string path) {
        ModelBackEndPlayer player = Model.CurrentPlayer;
        if (player == null) {
            return;
        }
        StartConversion(path, (string documentId) => {
            // The previous document id is backed up before being replaced, so the model viewer can
            // roll the change back.
            My3DplayerManager.Instance.BackUpIdAssemblyPlayer(player.documentId);
            Model.CurrentPlayer.documentId = documentId;
            Model.UpdateCurrentPlayer(() => {
                OnProjectsChanged();
                My3DplayerManager.Instance.OpenModelViewerScene();
            });
        });
    }

    // The title typed while the model converts names the new player.
    public void UpdateNewPlayerName(string title) {
        _newPlayerName = title;
    }

    private void StartConversion(string path, Callback<string> onConverted) {
        _isConverting = true;
        View.ShowHideNewPlayerMissingPart(false);
        View.UpdateNewPlayerLoadingBar(0.0f);
        View.UpdateNewPlayerCurrentFileLoading(Path.GetFileName(path));
        ResourcesManager.GltfCommunicator.ConvertCADFile(path, (DocumentInfo info) => { OnConversionProgress(info, onConverted); });
    }

    // Called at each step of the conversion: progress, files the model misses (the page sends or ignores them), failure or the converted document.
    private void OnConversionProgress(DocumentInfo info, Callback<string> onConverted) {
        if (!_isConverting) {
            return;
        }
        // A null result counts as a failure.
        if (info == null || info.status == "failed") {
            _isConverting = false;
            View.ShowErrorMessage("INTERNALM3PSYSAZA_ErrorMessage", OpenHomePage);
            return;
        }
        // Missing files leave _isConverting set, so later callbacks for the same conversion are
        // still handled.
        if (info.status == "missing") {
            View.SetNewPlayerMissingElements(info.missingFiles != null ? string.Join("\n", info.missingFiles) : "");
            View.ShowHideNewPlayerMissingPart(true);
            return;
        }
        View.ShowHideNewPlayerMissingPart(false);
        // Progress arrives as 0..100; for example 45 gives a bar at 0.45.
        View.UpdateNewPlayerLoadingBar(info.progress / 100.0f);
        if (info.status == "done") {
            _isConverting = false;
            onConverted(info.id);
        }
    }

    // Generate modes: the converted document becomes a viewer, published, shown on its publication page.
    private void CreateAndPublishNewViewer() {
        View.ShowLoadingScreen();
        Model.EmptyCurrentProjectAndSequence();
        My3DplayerManager.Instance.CreateNewPlayerWithSavedPlayerInfo();
        StartCoroutine(WaitNewViewerThenPublish());
    }

    private IEnumerator WaitNewViewerThenPublish() {
        // Polls once per frame, with no time limit, until the new project is set.
        while (Model.CurrentProject == null) {
            yield return null;
        }
        OnProjectsChanged();
        // An already published project goes straight to its publication page.
        if (Model.CurrentProject.published) {
            OpenPublicationPageForCurrentProject();
        } else {
            Model.PublicateCurrentProject(OpenPublicationPageForCurrentProject);
        }
    }
}
