/*
 * Gives one element of an instant bar a right-click contextual menu, with one panel for Instant
 * elements and another for Animation elements. AddEventTrigger hooks a pointer-click entry that
 * opens the matching panel at the click point, but only while the element is selected and its
 * index is not 0. InitListenerButton routes both panels' buttons to shared handlers, and
 * InitCallBack supplies the callbacks those handlers call. Each handler invokes its callback and
 * then hides both panels through ForceHideContextualPanel. The element's stored index, set by
 * SetIndex, is passed to the rename and remove callbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ContextualPanelElementInstantBar : MonoBehaviour
{
    // The panel prefab (empty panel in which We'll put the button inside
    [SerializeField]
    private GameObject _contextualParentPanelInstant;
    /// <summary>
    /// Shown for elements whose type is Animation; it is only toggled in place and never reparented
    /// while shown.
    /// </summary>
    [SerializeField]
    private GameObject _contextualParentPanelAnimation;
    // Buttons Definition
    [Header("Button Instant Panel")]
    [SerializeField]
    private Button _buttonContextualPanelRenameInstant;
    [SerializeField]
    private Button _buttonContextualPanelSaveInstant;
    [SerializeField]
    private Button _buttonContextualPanelDuplicateInstant;
    [SerializeField]
    private Button _buttonContextualPanelRemoveInstant;

    [Header("Button Animation Panel")]
    [SerializeField]
    private Button _buttonContextualPanelRenameAnimation;
    [SerializeField]
    private Button _buttonContextualPanelRevertAnimation;
    [SerializeField]
    private Button _buttonContextualPanelSaveAnimation;
    [SerializeField]
    private Button _buttonContextualPanelDuplicateAnimation;
    [SerializeField]
    private Button _buttonContextualPanelRemoveAnimation;

    // Callback of the element in each button
    private Callback<int> _onClickRename;
    private Callback _onClickRevert;
    private Callback _onClickSave;
    private Callback _onClickDuplicate;
    private Callback<int> _onClickRemove;

    /// <summary>
    /// Position of this element, passed to the rename and remove callbacks; while it is 0,
    /// right-clicks are ignored.
    /// </summary>
    private int _index;
    /// <summary>
    /// Clicks open a panel only while this is true.
    /// </summary>
    private bool _isSelected;

    /// <summary>
    /// Add an Event trigger to the go To detect onPointerClick
    /// </summary>
    /// <param name="go"></param>
    public void AddEventTrigger(GameObject go, InstantType instantType)
    {
        // Reuses an existing EventTrigger, so each call appends another PointerClick entry instead
        // of replacing one.
        if (go.GetComponent<EventTrigger>() == null)
        {
            go.AddComponent<EventTrigger>();
        }

        EventTrigger trigger = go.GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((currentEvent) =>
        {
            // Unselected elements and the element at index 0 never get a menu.
            if(!_isSelected || _index == 0)
            {
                return;
            }
            PointerEventData pointerEventData = (PointerEventData)currentEvent;
            Debug.Log("eventData.pressPosition " + pointerEventData.pressPosition);
            // Converts the press position into the element's local space, which is where both
            // panels are positioned.
            Vector3 localPosition = go.transform.InverseTransformPoint(pointerEventData.pressPosition);
            Debug.Log("instantType " + instantType);
            Debug.Log("localPosition " + localPosition);

            // Only the right button opens a panel; None and Instant_Animation elements get no
            // panel.
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                switch (instantType)
                {
                    case InstantType.None:
                    case InstantType.Instant_Animation:
                        break;
                    case InstantType.Instant:
                        ShowHideContextualInstantPanel(localPosition);
                        break;
                    case InstantType.Animation:
                        ShowHideContextualAnimationPanel(localPosition);
                        break;
                    default:
                        break;
                }
            }
        });

        trigger.triggers.Add(entry);
    }

    #region OnButtonClick
    /// <summary>
    /// Every handler below invokes its callback only if one is set, then closes both panels,
    /// whichever one the click came from.
    /// </summary>
    private void OnClickRenameButton()
    {
        if (_onClickRename != null)
        {
            _onClickRename.Invoke(_index);
        }
        ForceHideContextualPanel();
    }
    private void OnClickRevertButton()
    {
        if (_onClickRevert != null)
        {
            _onClickRevert.Invoke();
        }
        ForceHideContextualPanel();
    }

    private void OnClickSaveButton()
    {
        if (_onClickSave != null)
        {
            _onClickSave.Invoke();
        }
        ForceHideContextualPanel();
    }

    private void OnClickDuplicateButton()
    {
        if (_onClickDuplicate != null)
        {
            _onClickDuplicate.Invoke();
        }
        ForceHideContextualPanel();
    }

    private void OnClickRemoveButton()
    {
        if (_onClickRemove != null)
        {
            _onClickRemove.Invoke(_index);
        }
        ForceHideContextualPanel();
    }

    #endregion
    #region SetCallback

    public void SetCallbackRename(Callback<int> callback)
    {
        _onClickRename = callback;
    }

    public void SetCallbackRevert(Callback callback)
    {
        _onClickRevert = callback;
    }

    public void SetCallbackSave(Callback callback)
    {
        _onClickSave = callback;
    }

    public void SetCallbackDuplicate(Callback callback)
    {
        _onClickDuplicate = callback;
    }

    public void SetCallbackRemove(Callback<int> callback)
    {
        _onClickRemove = callback;
    }

    public void SetIsSelected(bool value)
    {
        _isSelected = value;
    }

    public void SetIndex(int valueIndex)
    {
        _index = valueIndex;
    }
    #endregion

    #region ShowHide Panel
    /// <summary>
    /// set the position of the panel to use depending on the position and elementCount then active it
    /// </summary>
    /// <param name="localPos"></param>
    public void ShowHideContextualInstantPanel(Vector3 localPos)
    {
        // Works as a toggle: a second right-click closes the open panel.
        if (_contextualParentPanelInstant.activeSelf)
        {
            _contextualParentPanelInstant.SetActive(false);
            // Moves the panel back under this element, so it is no longer wherever it was placed
            // while shown.
            _contextualParentPanelInstant.transform.SetParent(gameObject.transform);
            _contextualParentPanelInstant.transform.localPosition = localPos;
        }
        else
        {
            // Sets the position before activation, so the panel appears at the click point.
            _contextualParentPanelInstant.transform.localPosition = localPos;
            _contextualParentPanelInstant.SetActive(true);
            Utils.SetAsLastSiblingOfMainCanvas(_contextualParentPanelInstant);
        }
    }

    public void ShowHideContextualAnimationPanel(Vector3 localPos)
    {
        _contextualParentPanelAnimation.transform.localPosition = localPos;
        // Flips visibility; the position is updated even when this call hides the panel.
        _contextualParentPanelAnimation.SetActive(!_contextualParentPanelAnimation.activeSelf);
    }

    /// <summary>
    /// Closes both panels, puts both back under this element and resets both to the element's local
    /// origin, ready for the next show.
    /// </summary>
    public void ForceHideContextualPanel()
    {
        _contextualParentPanelInstant.SetActive(false);
        _contextualParentPanelInstant.transform.SetParent(gameObject.transform);
        _contextualParentPanelInstant.transform.localPosition = Vector3.zero;

        _contextualParentPanelAnimation.SetActive(false);
        _contextualParentPanelAnimation.transform.SetParent(gameObject.transform);
        _contextualParentPanelAnimation.transform.localPosition = Vector3.zero;
    }

    #endregion
    #region init

    /// <summary>
    /// Any argument may be null; the matching button then only closes the panel.
    /// </summary>
    public void InitCallBack(Callback<int> callbackRename,
        Callback callbackRevert,
        Callback callbackSave,
        Callback callbackDuplicate,
        Callback<int> callbackRemove)
    {
        SetCallbackRename(callbackRename);
        SetCallbackRevert(callbackRevert);
        SetCallbackSave(callbackSave);
        SetCallbackDuplicate(callbackDuplicate);
        SetCallbackRemove(callbackRemove);
    }

    /// <summary>
    /// Wires nine buttons; the instant panel has no revert button, and buttons with the same action
    /// in both panels share one handler. Each call adds the listeners again.
    /// </summary>
    public void InitListenerButton()
    {
        _buttonContextualPanelRenameInstant.onClick.AddListener(OnClickRenameButton);
        _buttonContextualPanelSaveInstant.onClick.AddListener(OnClickSaveButton);
        _buttonContextualPanelDuplicateInstant.onClick.AddListener(OnClickDuplicateButton);
        _buttonContextualPanelRemoveInstant.onClick.AddListener(OnClickRemoveButton);

        _buttonContextualPanelRenameAnimation.onClick.AddListener(OnClickRenameButton);
        _buttonContextualPanelRevertAnimation.onClick.AddListener(OnClickRevertButton);
        _buttonContextualPanelSaveAnimation.onClick.AddListener(OnClickSaveButton);
        _buttonContextualPanelDuplicateAnimation.onClick.AddListener(OnClickDuplicateButton);
        _buttonContextualPanelRemoveAnimation.onClick.AddListener(OnClickRemoveButton);
    }
    #endregion
}
