/*
 * One row in a list of instants. The parent calls SetUpInstantElement with an index, a name, a
 * thumbnail and optional callbacks, and the row wires its buttons and input-field events to
 * private handlers that forward to those callbacks. The remove and select clicks report the row's
 * current _index, which the parent can change through UpdateIndex after a reorder. The row shows
 * selection with a background colour and allows its name to be edited only when it is selected, is
 * not at index 0 and renaming is allowed. It can follow thumbnail changes from ViewExternalViewer
 * and unsubscribes when disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class BasicInstantElementExternalViewer : MonoBehaviour
{
    [Header("Script")]
    [SerializeField] private LanguageText _languageID;
    [SerializeField] private DraggableInstant _draggableInstant;
    [SerializeField] private ContextualPanelElementInstantBar _contextualPanelElementInstantBar;
    [Header("Input field")]
    [SerializeField] private TMP_InputField _textMeshProInputField;
    [SerializeField] private CanvasGroup _canvasGroupTextMeshProInputField;
    [Header("Button")]
    [SerializeField] private Button _buttonSave;
    [SerializeField] private Button _buttonRemove;
    [SerializeField] private Button _mainButton;
    [Header("Image")]
    [SerializeField] private IconUIElementsSpriteAtlas _iconTypeInstant;
    [SerializeField] private Image _screenShotImage;
    [SerializeField] private Image _backgroundImage;
    [Header("Color")]
    [SerializeField] private Color _backgroundUnSelectedColor;
    [SerializeField] private Color _backgroundSelectedColor;

    private InstantType _instantType = InstantType.Instant;
    private bool _isSelected;

    private int _index;

    private bool _updateImageOnThumbnailChanged;

    // Callbacks given by the parent
    private Callback<int> _onClickRemove; // remove from the List
    private Callback<int> _onClickSelect; // select this instant
    private Callback _onClickSave; // save this instant
    private Callback<string> _onSelect; // when select an input field (through EventSystem)
    private Callback<string> _onEndEdit; // when change an input field to save (through EventSystem)
    private Callback<string> _onSubmit;

    private void OnDisable()
    {
        // Only undoes a subscription that SetUpInstantElement made, and only in the external
        // viewer version.
        if (_updateImageOnThumbnailChanged && My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            ViewExternalViewer.Instance.SubscribeCallbackOnThumbnailChanged(UpdateImage, false);
        }
    }

    #region Clicks

    private void OnClickRemoveButton()
    {
        // _index is read at click time, so an UpdateIndex after a reorder changes the index that
        // is reported.
        if (_onClickRemove != null) _onClickRemove(_index);
    }

    private void OnClickSelectButton()
    {
        if (_onClickSelect != null) _onClickSelect(_index);
    }

    private void OnClickSaveButton()
    {
        if (_onClickSave != null) _onClickSave();
    }

    private void OnSelectTextMeshProInputField(string text)
    {
        if (_onSelect != null) _onSelect(text);
    }

    private void OnEndEditTextMeshProInputField(string text)
    {
        if (_onEndEdit != null) _onEndEdit(text);
    }

    private void OnSubmitTextMeshProInputField(string text)
    {
        if (_onSubmit != null) _onSubmit(text);
    }

    #endregion

    #region Public Function

    /// <summary>
    /// Listeners are added rather than replaced, so this is expected to run once per row. The save
    /// button starts hidden whatever callbackSave is, and ShowHideSaveButton reveals it later.
    /// Index 0 is treated apart: its name is never editable and its type icon is hidden. Example:
    /// index 3 with isSelected and isAllowRename both true gives an editable, raycast-blocking
    /// input field, while index 0 with the same flags stays locked.
    /// </summary>
    public void SetUpInstantElement(int index, string name,
    Callback callbackSave = null,
    Callback<int> callbackRemove = null, Callback<int> callbackSelected = null,
    Callback<string> callbackInputFiedlTMPOnSelect = null, Callback<string> callbackInputFiedlTMPEndEdit = null, Callback<string> callbackInputFiedlTMPOnSubmit = null,
    Callback<int, int> callbackEndDrag = null,
    bool isAllowToBeingDrag = true, bool isAllowRename = true, bool isSelected = false, bool isSelectable = true, Sprite thumbnail = null, bool isDeleteButtonActive = true, bool subscribeCallbackToUpdateImage = false)
    {
        _index = index;

        _screenShotImage.sprite = thumbnail;

        _textMeshProInputField.text = name;

        _onSelect = callbackInputFiedlTMPOnSelect;
        _onEndEdit = callbackInputFiedlTMPEndEdit;
        _onSubmit = callbackInputFiedlTMPOnSubmit;

        _textMeshProInputField.onSelect.AddListener(OnSelectTextMeshProInputField);
        _textMeshProInputField.onEndEdit.AddListener(OnEndEditTextMeshProInputField);
        _textMeshProInputField.onSubmit.AddListener(OnSubmitTextMeshProInputField);

        _onClickSave = callbackSave;
        _buttonSave.gameObject.SetActive(false);
        _buttonSave.onClick.AddListener(OnClickSaveButton);

        _onClickRemove = callbackRemove;
        _buttonRemove.gameObject.SetActive(isDeleteButtonActive);
        _buttonRemove.onClick.AddListener(OnClickRemoveButton);

        _onClickSelect = callbackSelected;
        _mainButton.onClick.AddListener(OnClickSelectButton);
        _mainButton.interactable = isSelectable;
        _isSelected = isSelected;

        _draggableInstant.SetCallbackOnEndDrag(callbackEndDrag);

        if (subscribeCallbackToUpdateImage)
        {
            // The flag is set only when subscribing, so OnDisable unsubscribes only the rows that
            // subscribed.
            _updateImageOnThumbnailChanged = subscribeCallbackToUpdateImage;
            ViewExternalViewer.Instance.SubscribeCallbackOnThumbnailChanged(UpdateImage, true);
        }
        SetInstantElementAsSelected(_isSelected);
        // The input field's interactability and its canvas group's raycast blocking use the same
        // condition, so a locked name can neither be edited nor catch clicks.
        SetInstantElementInputFieldInteractability((isSelected && _index != 0) && isAllowRename);
        SetInstantElementCanvasGroupInputFieldRaycasBlock((isSelected && _index != 0) && isAllowRename);
        IsAllowToBeingDrag(isAllowToBeingDrag);
        UpdateIconInstantType(_index);
    }

    /// <summary>
    /// An unselected row hides the background image entirely rather than recolouring it.
    /// </summary>
    public void SetInstantElementAsSelected(bool isSelected)
    {
        _isSelected = isSelected;
        if (_isSelected)
        {
            _backgroundImage.color = _backgroundSelectedColor;
            _backgroundImage.enabled = true;
        }
        else
        {
            _backgroundImage.enabled = false;
        }
    }

    public void SetInstantElementInputFieldInteractability(bool isSelected)
    {
        _textMeshProInputField.interactable = isSelected;
    }

    public void SetInstantElementCanvasGroupInputFieldRaycasBlock(bool isSelected)
    {
        _canvasGroupTextMeshProInputField.blocksRaycasts = isSelected;
    }

    public void DeactivateAllPanelContextual(bool isSelected)
    {
        _contextualPanelElementInstantBar.ForceHideContextualPanel();
    }

    public void ShowHideSaveButton(bool isShow)
    {
        _buttonSave.gameObject.SetActive(isShow);
    }
    #endregion

    #region Private Function
    /// <summary>
    /// A coroutine re-enables the main button after the delay passed to Utils.TempoCoroutine. If
    /// the object is deactivated first, Unity stops the coroutine and the button stays
    /// non-interactable until something sets it again.
    /// </summary>
    public void DisableButtonWaitingForAnimaToFinish()
    {
        _mainButton.interactable = false;
        StartCoroutine(Utils.TempoCoroutine(() => { _mainButton.interactable = true; }, 120));
    }

    public void UpdateThumbnail(Sprite thumbnail)
    {
        _screenShotImage.sprite = thumbnail;
    }
    private void IsAllowToBeingDrag(bool isAllowToBeingDrag)
    {
        _draggableInstant.IsAllowToBeingDrag = isAllowToBeingDrag;
    }

    public void UpdateIndex(int newIndex)
    {
        _index = newIndex;
    }

    private void UpdateIconInstantType(int index)
    {
        // The type icon is hidden for the row at index 0 and shown for every other index.
        _iconTypeInstant.gameObject.GetComponent<Image>().enabled = index != 0;
    }

    private void UpdateImage(Texture2D texture)
    {
        // Builds a new sprite from each texture that the thumbnail-changed callback delivers.
        _screenShotImage.sprite = Utils.CreateSpriteFromTexture2D(texture);
    }
    #endregion
}
