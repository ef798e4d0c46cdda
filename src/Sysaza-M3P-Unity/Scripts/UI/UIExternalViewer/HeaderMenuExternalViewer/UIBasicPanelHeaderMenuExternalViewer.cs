/*
 * Base header panel that holds its buttons and the rules for which buttons' content shows and
 * which stay clickable. Subclasses fill _listBasicButtonPanel, and callers pass a button list to
 * each rule method, along with the clicked button.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBasicPanelHeaderMenuExternalViewer : MonoBehaviour
{
    [SerializeField]
    protected GameObject _parentButtonPanelBasic;

    protected List<UIBasicButtonHeaderMenuExternalViewer> _listBasicButtonPanel = new List<UIBasicButtonHeaderMenuExternalViewer>();
    public virtual List<UIBasicButtonHeaderMenuExternalViewer> ListBasicButtonPanel()
    {
        return _listBasicButtonPanel; 
    }


    /// <summary>
    /// Only for buttons action 
    /// </summary>
    public virtual void DisplayCurrentButtonOfCurrentPanel(UIBasicButtonHeaderMenuExternalViewer _currentButtonClick, List<UIBasicButtonHeaderMenuExternalViewer> listWanted)
    {
        // A clicked group button hides every other group button and every other non-group button
        // that has a sub-panel, and shows itself. A clicked non-group button flips its own content
        // only when the loop reaches it, so it must be in listWanted. Along the way, it hides
        // other non-group buttons that are not independent.
        foreach (UIBasicButtonHeaderMenuExternalViewer _button in listWanted)
        {            
            if ((_currentButtonClick.IsGroupButton && _button.IsGroupButton && _currentButtonClick != _button) || (_currentButtonClick.IsGroupButton && !_button.IsGroupButton && _button.HasSubPanel && _currentButtonClick != _button))
            {
                _button.HideGameObject();
                _currentButtonClick.ShowGameObject();
            }
            else if ((!_currentButtonClick.IsGroupButton && _currentButtonClick == _button) || (!_currentButtonClick.IsGroupButton && _currentButtonClick.IsIndependantButton && _currentButtonClick == _button))
            {
                _currentButtonClick.ShowHideGameObject();
            }
            else if (!_currentButtonClick.IsGroupButton && !_button.IsGroupButton && _currentButtonClick != _button && !_button.IsIndependantButton)
            {
                _button.HideGameObject();
            }
        }
    }

    /// <summary>
    /// Disables only the clicked button and re-enables the rest, so calling it again with another
    /// button moves the disabled state.
    /// </summary>
    public virtual void StopInteractibilityCurrentButtonOfSubPanel(UIBasicButtonHeaderMenuExternalViewer _currentButtonClick, List<UIBasicButtonHeaderMenuExternalViewer> listWanted)
    {
        foreach (UIBasicButtonHeaderMenuExternalViewer _button in listWanted)
        {
            if (_currentButtonClick == _button)
            {
                _currentButtonClick.GetButtonComponent().interactable = false;
            }
            else
            {
                _button.GetButtonComponent().interactable = true;
            }
        }
    }

    /// <summary>
    /// Disables every other button but does not re-enable the clicked one if it was already
    /// disabled.
    /// </summary>
    public virtual void StopInteractibilityOtherButtonOfSubPanel(UIBasicButtonHeaderMenuExternalViewer _currentButtonClick, List<UIBasicButtonHeaderMenuExternalViewer> listWanted)
    {
        foreach (UIBasicButtonHeaderMenuExternalViewer _button in listWanted)
        {
            if (_currentButtonClick != _button)
            {
                _button.GetButtonComponent().interactable = false;
            }
        }
    }
}
