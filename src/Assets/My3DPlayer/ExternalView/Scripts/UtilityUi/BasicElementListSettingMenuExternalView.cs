/*
 * Shows one row of a list, with a label, an optional icon and a background that changes colour
 * when selected. It reports remove and select requests to the caller's callbacks, passing the
 * index the row was given. SetUpElementList stores that index and the callbacks and wires both
 * buttons, so it has to run before clicks do anything. The Delete key, pressed while the pointer
 * is over the row, takes the same path as the remove button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BasicElementListSettingMenuExternalView : MonoBehaviour
{
    [SerializeField]
    private ShowHideUIOnMouseOver _showHideUiOnMouseOver;
    [SerializeField]
    private LanguageText _languageID;
    [SerializeField]
    private TextMeshProUGUI _textContent;
    [SerializeField]
    private GameObject _icon;
    [SerializeField]
    private Button _buttonRemove;
    [SerializeField]
    private Button _mainButton;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Sprite _spriteIcon;
    [SerializeField]
    private Color _backgroundUnSelectedColor;
    [SerializeField]
    private Color _backgroundSelectedColor;

    private bool _isSelected;
    private int _index;
    private Callback<int> _onClickRemove;
    private Callback<int> _onClickSelect;

    private void OnClickRemoveButton()
    {
        if (_onClickRemove != null)
        {
            // Passes the index stored at setup. It is not recalculated when the click happens, so
            // it only matches the row's position if the owner keeps its list in step.
            _onClickRemove(_index);
        }
    }
    private void OnClickSelectButton()
    {
        if (_onClickSelect != null)
        {
            _onClickSelect(_index);
        }
    }

    public void SetUpElementList(int index, string name, Callback<int> callbackRemove, Callback<int> callbackSelected = null, bool isActiveIcon = false, Sprite iconSprite = null, bool isSelected = false, bool isSelectable = true)
    {
        _index = index;
        _icon.SetActive(isActiveIcon);
        _spriteIcon = iconSprite;
        // With the icon shown, the left offset becomes 20 to make room for it and the bottom
        // offset stays as it is. Without the icon, both left and bottom offsets are reset to 0.
        _textContent.rectTransform.offsetMin = !isActiveIcon ? new Vector2(0, 0) : new Vector2(20, _textContent.rectTransform.offsetMin.y);
        _textContent.text = name;
        _onClickRemove = callbackRemove;
        _buttonRemove.onClick.AddListener(OnClickRemoveButton);
        _onClickSelect = callbackSelected;
        _mainButton.onClick.AddListener(OnClickSelectButton);
        _mainButton.interactable = isSelectable;
        _isSelected = isSelected;
        SetElementAsSelected(_isSelected);
    }

    /// <summary>
    /// Only the flag and the background colour change here. Whether the main button can be clicked
    /// was decided once, in setup.
    /// </summary>
    public void SetElementAsSelected(bool isSelected)
    {
        _isSelected = isSelected;
        if (_isSelected)
        {
            _backgroundImage.color = _backgroundSelectedColor;
        }
        else
        {
            _backgroundImage.color = _backgroundUnSelectedColor;
        }
    }

    private void Update()
    {
        // Both checks are needed, so pressing Delete removes this row only while the pointer is
        // over it.
        if (_showHideUiOnMouseOver.isMouseStillOver && Input.GetKeyDown(KeyCode.Delete))
        {
            OnClickRemoveButton();
        }
    }
}
