/*
 * Popup shown at the end of a sequence. In the global version it shows only the global container.
 * Otherwise it shows a preview container with localized text and, when a POI list is given, fills
 * a button list of sequences once the language manager is ready. Clicking a sequence either
 * restarts the current one from its first POI or loads the chosen player and sequence. Each action
 * button here closes the popup, running the base close and then disabling this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class EndPlayerSequencePopupViewEditor : AbstractWindowView
{
    [SerializeField] private GameObject _GlobalContainer;
    [SerializeField] private GameObject _PreviewContainer;
    [SerializeField] private GameObject _BackToSequenceListButton;
    [SerializeField] private GenericListView _sequencesList;
    [SerializeField] private TextMeshProUGUI _previewText;

    private string _currentSequenceId = "";

    public void Init(bool showHomeButton, List<ModelScenePOI> pois)
    {
        if (My3DplayerManager.Instance.IsGlobalVersion)
        {
            _GlobalContainer.SetActive(true);
            _PreviewContainer.SetActive(false);
        }
        else
        {
            _PreviewContainer.SetActive(true);
            _GlobalContainer.SetActive(false);


            if (pois != null)
            {
                // Started on ResourcesManager's instance so the wait for the language manager can
                // run even while this popup is inactive.
                ResourcesManager.Instance.StartCoroutine(InstantiateSequencesListCoroutine(pois));
            }
            else
            {
                _sequencesList.transform.parent.gameObject.SetActive(false);
                _BackToSequenceListButton.SetActive(false);
            }

            // es lang is not loading the "STex" string because of Launcher lang providers, manually fixing this
            _previewText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EndSequenceMobilePclPopupText"));
        }
    }

    public void SetCurrentPoi(string sequenceId) {
        // The title key is the sequence id prefixed with STex; the id is also kept so OnClickOnPoi
        // can tell a replay from a new load.
        _sequencesList.SetTitleWithLocalizationId("STex" + sequenceId);
        _currentSequenceId = sequenceId;
    }

    IEnumerator InstantiateSequencesListCoroutine(List<ModelScenePOI> pois)
    {
        while(!LangManager.Instance.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }
        if (pois != null && pois.Count > 0)
        {
            _sequencesList.EmptyList();
            for (int i =0; i< pois.Count; i++)
            {
                // Copied per iteration so each button's delegate reads its own POI rather than the
                // final loop index.
                int index = i;
                // The POI id has spaces removed and is split on '|' into player id and sequence
                // id, e.g. "p1 | s2" gives p1 and s2; an id without '|' makes the button do
                // nothing.
                _sequencesList.AddButtonWithNameToList(LangManager.Instance.GetString(pois[i].m_sceneMarkerModel.CheckSequenceTitle()), delegate { string[] lIds = pois[index].m_id.Replace(" ", "").Split('|'); if (lIds.Length > 1) OnClickOnPoi(lIds[0], lIds[1]); });
            }
        }
    }

    private void OnClickOnPoi(string idPlayer, string idSequence)
    {
        if (idSequence == _currentSequenceId)
        {
            ModelPreview.Instance.ChangeToFirstPOI();
        }
        else
        {
            ModelPreview.Instance.LoadSceneForProjectAndSequenceName(idPlayer, idSequence, null);
        }
    
        OnClickOnClose();
    }

    public void OnClickBackToSequenceList()
    {
        Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE");

        OnClickOnClose();
    }

    public void OnClickReplaySequence()
    {
        ViewPreview.Instance.ResetTimerCurrentPoi();
        Messenger.Broadcast("_ON_CLICK_PLAY_ANIMATION_BUTTON_");
        
        OnClickOnClose();
    }

    public void OnClickOnPublicatePlayer()
    {
        My3DplayerManager.Instance.OpenPublicationPage = true;
        My3DplayerManager.Instance.OpenGlobalScene();

    }

    public void OnClickOnOpenPlayerPage()
    {
        My3DplayerManager.Instance.OpenGlobalScene();
    }
    public void OnClickOnOpenStepEditor()
    {
        My3DplayerManager.Instance.OpenStepEditorScene();
    }
    public void OnClickOnClose()
    {
       OnClickCloseWindow();
       gameObject.SetActive(false);
    }
}
