/*
 * Right-click popup content that decides which action buttons are visible for the current mode and
 * selection, then runs the chosen action. SetPopUp must run before any click handler, because it
 * stores the RightClickPopup those handlers close. External viewer mode adds isolation,
 * unhide-all, inverse-mask and masking controls driven by ControlerExternalViewer. The other modes
 * hide those and show play-animations depending on the editor state. Each click handler closes the
 * popup and forwards the action to the view, controller or ControlerExternalViewer.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSelectionPanel : MonoBehaviour
{
    #region PRIVATE VARIABLES
    [SerializeField]
    private GameObject FoldTreeButton;
    [SerializeField]
    private GameObject UnfoldTreeButton;
    [SerializeField]
    private GameObject MetadataButton;
    [SerializeField]
    private GameObject CloseMetadatasPopupsButton;

    [SerializeField]
    private GameObject PlayAnimationsButton;
    [SerializeField]
    private GameObject ResetModelButton;
    [SerializeField]
    private GameObject MaskObjectButton;

    [SerializeField]
    private GameObject InIsolationButton;
    [SerializeField]
    private GameObject OutIsolationButton;
    [SerializeField]
    private GameObject InverseMaskedComponents;
    [SerializeField]
    private GameObject UnhideAllComponentsButton;

    private RightClickPopup _popup;
    #endregion


    #region PUBLIC METHODS
    /// <summary>
    /// Returns false early, before any button is changed, in model viewer mode with no selection.
    /// It also returns false in external viewer mode when both HideTools and HideTreeView are set,
    /// and true otherwise.
    /// </summary>
    public bool SetPopUp(Object3DElement m_popupContent, RightClickPopup popup)
    {
        _popup = popup;
        LanguageText maskObjectText = MaskObjectButton.GetComponentInChildren<LanguageText>(true);
        if (AbstractControler.IsModelViewerMode)
        {
            if (m_popupContent == null || m_popupContent.GetSelections().Count == 0)
                return false;
        }
        if (AbstractControler.IsExternalViewerMode)
        {
            maskObjectText.ChangeLanguageText("INTERNALM3PSYSAZA_MaskObject");
            // In external viewer mode play-animations is hidden either way; reset-model is hidden
            // only while the ruler module is active.
            if (!ControlerExternalViewer.Instance.IsRulerModuleActive())
            {
                PlayAnimationsButton.SetActive(false);
            }
            else
            {
                PlayAnimationsButton.SetActive(false);
                ResetModelButton.SetActive(false);
            }
            // Isolating is offered only for a non-empty selection whose IsMasked is true while no
            // isolation runs. During isolation, only the leave-isolation button remains of these
            // four.
            if (AbstractControler.AbstractInstance.SelectedObjects != null && AbstractControler.AbstractInstance.SelectedObjects.GetSelections().Count > 0 && AbstractControler.AbstractInstance.SelectedObjects.IsMasked())
            {
                InIsolationButton.SetActive(!ControlerExternalViewer.Instance.IsActiveIsolation());
            }
            else
            {
                InIsolationButton.SetActive(false);
            }
            OutIsolationButton.SetActive(ControlerExternalViewer.Instance.IsActiveIsolation());
            InverseMaskedComponents.SetActive(!ControlerExternalViewer.Instance.IsActiveIsolation());
            UnhideAllComponentsButton.SetActive(!ControlerExternalViewer.Instance.IsActiveIsolation());
        }
        else
        {
            if(ResetModelButton != null)
                ResetModelButton.SetActive(false);
            InIsolationButton.SetActive(false);
            OutIsolationButton.SetActive(false);
            InverseMaskedComponents.SetActive(false);
            UnhideAllComponentsButton.SetActive(false);

            // Outside external viewer mode, play-animations shows only when not in model viewer
            // mode and not in step editor mode with the animation panel open.
            if ((AbstractControler.IsStepEditorMode && ViewEditor.Instance.IsAnimationPanelOpen()) || AbstractControler.IsModelViewerMode)
            {
                PlayAnimationsButton.SetActive(false);
            }
            else
            {
                PlayAnimationsButton.SetActive(true); 
            }
        }

        // Fold and unfold both follow the view's IsInsideTreeView answer.
        FoldTreeButton.SetActive(AbstractView.AbstractInstance.IsInsideTreeView());
        UnfoldTreeButton.SetActive(AbstractView.AbstractInstance.IsInsideTreeView());
        // Metadata shows only for a non-empty selection for which the controller reports metadata.
        if (AbstractControler.AbstractInstance.SelectedObjects != null && AbstractControler.AbstractInstance.SelectedObjects.GetSelections().Count > 0)
        {
            MetadataButton.SetActive(AbstractControler.AbstractInstance.HasMetadaForCurrentSelectedGameObject());
        }
        else
        {
            MetadataButton.SetActive(false);
        }
        CloseMetadatasPopupsButton.SetActive(AbstractView.AbstractInstance.HasMetadataPopupsShown());

        if (AbstractControler.IsStepEditorMode)
        {
            // In step editor mode the button can be clicked only when the current POI has
            // animations.
            PlayAnimationsButton.GetComponent<Button>().interactable = ModelEditor.Instance.HasCurrentPOIAnimations();
        }

        if (AbstractControler.IsExternalViewerMode)
        {
            // The mask button is hidden when there is no selection, the tree view is hidden or an
            // isolation is active.
            if (AbstractControler.AbstractInstance.SelectedObjects == null || AbstractControler.AbstractInstance.SelectedObjects.GetSelections().Count <= 0 || My3DplayerManager.Instance.HideTreeView || ControlerExternalViewer.Instance.IsActiveIsolation())
            {
                MaskObjectButton.SetActive(false);
            }
            else
            {
                // When IsMasked holds and every selected element is masked, the label uses the
                // MaskObject id, otherwise the Redisplay id. The text is changed and refreshed
                // only when the id differs.
                if (AbstractControler.AbstractInstance.SelectedObjects.IsMasked() && AbstractControler.AbstractInstance.SelectedObjects.GetSelections().TrueForAll(e => e.IsMasked()))
                {
                    if(maskObjectText.LanguageID != "INTERNALM3PSYSAZA_MaskObject")
                    {
                        maskObjectText.ChangeLanguageText("INTERNALM3PSYSAZA_MaskObject");
                        maskObjectText.UpdateLanguageText();
                    }
                }
                else
                {
                    if(maskObjectText.LanguageID != "INTERNALM3PSYSAZA_Redisplay")
                    {
                        maskObjectText.ChangeLanguageText("INTERNALM3PSYSAZA_Redisplay");
                        maskObjectText.UpdateLanguageText();
                    }
                }

                MaskObjectButton.SetActive(true);
            }

            if(My3DplayerManager.Instance.HideTools && My3DplayerManager.Instance.HideTreeView)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region PUBLIC EVENTS
    public void OnClickPlayAnimation()
    {
        _popup.ClosePopUp();
        AbstractView.AbstractInstance.DestroyAllMetadataPopups();
        ModelEditor.Instance.RestartAnimation();
    }

    public void OnClickFoldTree(bool b)
    {
        _popup.ClosePopUp();
        AbstractView.AbstractInstance.FoldUpTreeListView(b);
    }

    public void OnClickMaskObject()
    {
        // Here the popup is closed after the hide/show and tree deselection, not first as in the
        // other handlers.
        AbstractControler.AbstractInstance.HideShowObjectSelected();
        AbstractView.AbstractInstance.DeSelectAllTreeViewNode();
        _popup.ClosePopUp();
    }

    public void OnClickShowMetadata()
    {
        _popup.ClosePopUp();
        AbstractView.AbstractInstance.ShowMetadataForCurrentSelectedobject();
    }

    public void OnClickCloseMetadatasPopups()
    {
        _popup.ClosePopUp();
        AbstractView.AbstractInstance.DestroyAllMetadataPopups();
    }

    public void OnClickCloseRulerPopups()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Ruler);
    }

    public void OnClickReloadPage()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.RestoreCurrentPage();
    }

    public void OnClickInIsolation()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.StartIsolation();
    }

    public void OnClickOutIsolation()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.StopIsolation();
    }

    public void OnClickInverseMaskedComponents()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.InverseMaskedComponents();
    }

    public void OnClickUnhideAllComponents()
    {
        _popup.ClosePopUp();
        ControlerExternalViewer.Instance.UnhideAllComponents();
    }
    #endregion
}
