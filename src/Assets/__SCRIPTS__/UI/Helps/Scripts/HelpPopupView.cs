using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Represent the popup of the help
/// </summary>
public class HelpPopupView : MonoBehaviour
{
    #region private fields
    private HelpButtonView.HelpPage _currentPage = HelpButtonView.HelpPage.None;
    private List<HelpPageView> _helpPages = new List<HelpPageView>();
    private int _currentIndex;
    private PlayersPageViewGlobal.FilterPlayer _backupFilter;
    #endregion

    /// <summary>
    /// Init the popup by its type
    /// </summary>
    /// <param name="page"></param>
    public void Init(HelpButtonView.HelpPage page)
    {
        _currentPage = page;

        // Every direct child must carry HelpPageView. Pages follow sibling order.
        foreach (Transform child in transform)
        {
            _helpPages.Add(child.gameObject.GetComponent<HelpPageView>());
            child.gameObject.SetActive(false);
        }

        // The end page is instantiated after the loop so it is not collected twice. It sits last,
        // so InitButtons marks it as the last page.
        _helpPages.Add(((GameObject)Instantiate(Resources.Load("Interface/Prefabs/Common/Help/HelpPopupEnd"), transform)).GetComponent<HelpPageView>());


        _helpPages[_helpPages.Count - 1].gameObject.SetActive(false);

        InitButtons();

        // force is needed because _currentIndex already starts at 0.
        ShowPopupAndCallOutlineElementForIndex(0, true);
    }

    /// <summary>
    /// Init all pages of the popup
    /// </summary>
    private void InitButtons()
    {
        for (int i = 0; i < _helpPages.Count; i++)
        {
            _helpPages[i].InitWithIndex(this, _currentPage.ToString(), i, i == (_helpPages.Count - 1));
        }

    }
    /// <summary>
    /// Show the popup with its corresponding outline assigned by index
    /// </summary>
    /// <param name="index"></param>
    private void ShowPopupAndCallOutlineElementForIndex(int index, bool force = false)
    {
        // Next on the last page or Previous on the first page lands here and only logs.
        if (index < 0 || index > _helpPages.Count - 1)
        {
            Debug.LogWarning("Try set index out of bounds for help, please check code");
            return;
        }
        if (_currentIndex != index || force)
        {
            // isNext is computed before _currentIndex changes. The old page and its outline are
            // hidden before the index moves, and page actions run before the new outline shows.
            bool isNext = index > _currentIndex;
            _helpPages[_currentIndex].gameObject.SetActive(false);
            ShowHideOutlineForIndex(_currentIndex, false);
            _currentIndex = index;
            _helpPages[_currentIndex].gameObject.SetActive(true);
            CheckActionPage(_currentIndex, isNext);
            ShowHideOutlineForIndex(_currentIndex, true);

        }
    }
    /// <summary>
    /// Callback to the click button on the popup
    /// </summary>
    public void OnCloseClick()
    {
        // Page-specific outlines are hidden first so they do not stay shown once the popup is
        // gone.
        CheckActionClose();
        ShowHideOutlineForIndex(_currentIndex, false);
        AbstractView.AbstractInstance.HideHelp();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Callback to the click button next on the popup
    /// </summary>
    public void OnNextClick()
    {
        ShowPopupAndCallOutlineElementForIndex(_currentIndex + 1);
    }

    /// <summary>
    /// Callback to the click button previous on the popup
    /// </summary>
    public void OnPreviousClick()
    {
        ShowPopupAndCallOutlineElementForIndex(_currentIndex - 1);
    }

    #region Check actions
    /**
     * CheckActionPage, CheckActionClose, Action*Help: Manage special case to specific index of different pages
     */
    /// <summary>
    /// Switch the display by the type of help
    /// </summary>
    /// <param name="nextIndex"></param>
    /// <param name="isNext"></param>
    private void CheckActionPage(int nextIndex, bool isNext)
    {
        switch (_currentPage)
        {
            case HelpButtonView.HelpPage.GlobalPlayersPage:
                ActionPlayerPageHelp(nextIndex, isNext);
                break;
            case HelpButtonView.HelpPage.GlobalSequencesInputFieldPage:
                // Arguments here are outline ids minus one, so 149 reaches outlines with
                // _appearIndex 150.
                ShowHideOutlineForIndex(149, true); //149
                break;
            case HelpButtonView.HelpPage.ModelViewer:
                ActionModelViewerHelp(nextIndex, isNext);
                break;
            case HelpButtonView.HelpPage.StepEditor:
                ActionStepEditorHelp(nextIndex, isNext);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Switch the display by the type of help
    /// before closing the popup
    /// </summary>
    private void CheckActionClose()
    {
        switch (_currentPage)
        {
            case HelpButtonView.HelpPage.GlobalPlayersPage:
                ShowHideOutlineForIndex(97, false);//97
                ShowHideOutlineForIndex(98, false);
                break;
            case HelpButtonView.HelpPage.GlobalSequencesInputFieldPage:
                ShowHideOutlineForIndex(149, false);
                break;
            case HelpButtonView.HelpPage.ModelViewer:
                ShowHideOutlineForIndex(99, false);
                break;
            case HelpButtonView.HelpPage.StepEditor:
                ShowHideOutlineForIndex(99, false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Change filter player list to demonstrative
    /// Appear a outline for the element by index and disapear from other index
    /// </summary>
    /// <param name="nextIndex"></param>
    /// <param name="isNext"></param>
    private void ActionPlayerPageHelp(int nextIndex, bool isNext)
    {
        // Page 3 saves the current filter and shows example players; page 4 restores it. Both
        // steps are skipped when the user has no players.
        if (nextIndex == 3 && GlobalModelManager.Instance.CurrentUserPlayers.players.Count != 0)
        {
            _backupFilter = ViewGlobal.Instance.GetCurrentPlayersFilter();
            ViewGlobal.Instance.ChangePlayersFilter(PlayersPageViewGlobal.FilterPlayer.PlayersExample);
        }
        if (nextIndex == 4 && GlobalModelManager.Instance.CurrentUserPlayers.players.Count != 0)
        {
            ViewGlobal.Instance.ChangePlayersFilter(_backupFilter);
        }
        // Page 5 is never left on screen. Arriving on it moves straight on to page 6 going forward
        // or page 4 going back, and that nested call runs its own page actions.
        if (nextIndex == 5)
        {
            if (isNext)
                OnNextClick();
            else
                OnPreviousClick();
        }
        if (nextIndex == 6 && (!isNext))
        {
            ShowHideOutlineForIndex(97, false);
        }
        // Outline 97 is shown on page 7 and hidden when leaving it for page 6 or 8. Outline 98
        // works the same way on page 8.
        if (nextIndex == 7)
        {
            ShowHideOutlineForIndex(97, true);
        }
        if (nextIndex == 8 && isNext)
        {
            ShowHideOutlineForIndex(97, false);
        }
        if (nextIndex == 7 && !isNext)
        {
            ShowHideOutlineForIndex(98, false);
        }
        if (nextIndex == 8)
        {
            ShowHideOutlineForIndex(98, true);
        }
        if (nextIndex == 9 & isNext)
        {
            ShowHideOutlineForIndex(98, false);
        }
    }

    /// <summary>
    /// Manage the aparition and disparition of trees and choice colors object selection
    /// </summary>
    /// <param name="nextIndex"></param>
    /// <param name="isNext"></param>
    private void ActionModelViewerHelp(int nextIndex, bool isNext)
    {
        if (nextIndex == 3 && !isNext)
        {
            ShowHideOutlineForIndex(99, false);
            AbstractView.AbstractInstance.CloseTreeView();
        }
        if (nextIndex == 4)
        {
            ShowHideOutlineForIndex(99, true);
            AbstractView.AbstractInstance.OpenTreeView();
        }
        if (nextIndex == 5 && isNext)
        {
            ShowHideOutlineForIndex(99, false);
            AbstractView.AbstractInstance.CloseTreeView();
        }
        if (nextIndex == 4 && !isNext)
        {
            ViewEditor.Instance.CloseSettingsMenu();
        }
        if (nextIndex == 5)
        {
            ViewEditor.Instance.OpenGlobalPanelSettingsMenu();
        }
        if (nextIndex == 6)
        {
            ViewEditor.Instance.OpenSelectionPanelSettingsMenu();
            // Selects the first parent object so the selection panel has content. The object list
            // must not be empty.
            AbstractControler.AbstractInstance.DeselectAllSelectedAndSelectObjects(ModelEditor.Instance.GetObject3DList().GetParentsList()[0]);
            AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
            ViewEditor.Instance.UpdateSettingMenuWithCurrentSelection();
        }
        // Only leaving page 6 forward clears the selection and closes the menu.
        if (nextIndex == 7 && isNext)
        {
            AbstractControler.AbstractInstance.DeselectAllSelectedObjects(true);
            ViewEditor.Instance.CloseSettingsMenu();
        }
    }

    /// <summary>
    /// Open the step footer and open the progress tab
    /// Open the property manager and open the first tab
    /// </summary>
    /// <param name="nextIndex"></param>
    /// <param name="isNext"></param>
    private void ActionStepEditorHelp(int nextIndex, bool isNext)
    {
        // Panels are opened only when moving forward; going back leaves them as they are.
        if (nextIndex == 1 && isNext)
        {
            ViewEditor.Instance.OpenStepFooter();
        }
        if (nextIndex == 4 && isNext)
        {
            ViewEditor.Instance.OpenPropertyManager();
            ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Animation);
        }

        if (nextIndex == 12 && isNext)
        {
            ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
        }
        if (nextIndex == 13 && isNext)
        {
            ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Media);
        }
        if (nextIndex == 2 && !isNext)
        {
            ShowHideOutlineForIndex(99, false);
        }
        if (nextIndex == 3)
        {
            ShowHideOutlineForIndex(99, true);
        }
        if (nextIndex == 4 && isNext)
        {
            ShowHideOutlineForIndex(99, false);
        }

    }
    #endregion
    /// <summary>
    /// Send message to all outlines, show/hide with an index, all help outline have to subscribe to the broadcast message
    /// </summary>
    /// <param name="index"></param>
    /// <param name="show"></param>
    private void ShowHideOutlineForIndex(int index, bool show)
    {
        // Adds one to the index, so page 0 broadcasts 1 and this method never sends 0.
        Messenger.Broadcast<bool, int>("_SHOW_HIDE_HELP_ELEMENT_INDEX_", show, index + 1);
    }
}
