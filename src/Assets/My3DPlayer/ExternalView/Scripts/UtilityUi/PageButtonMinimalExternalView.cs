/*
 * A page tab button. InitButton collects its references from the same GameObject and from its
 * children by position: child 0 must hold the title text and child 1 the arrow image. It then sets
 * the title and index, applies the selection state and wires the click to the select callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PageButtonMinimalExternalView : MonoBehaviour
{
    private Image _arrow;
    private TextMeshProUGUI _buttonTitle;
    private Button _pageButton;
    private int _index;
    private bool _selected;
    private CursorChanger _cursorChanger;
    private Callback<int> _onClickSelect;

    private void OnClickSelectButton()
    {
        if (_onClickSelect != null)
        {
            _onClickSelect(_index);
        }
    }

    public void InitButton(string m_title, int m_index, bool m_isSelected, Callback<int> m_callbackSelected)
    {
        _cursorChanger = gameObject.GetComponent<CursorChanger>();
        _arrow = transform.GetChild(1).GetComponent<Image>();
        _buttonTitle = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        _pageButton = gameObject.GetComponent<Button>();
        _buttonTitle.text = m_title;
        _index = m_index;
        SetButton(m_isSelected);
        _onClickSelect = m_callbackSelected;
        _pageButton.onClick.AddListener(OnClickSelectButton);
    }

    /// <summary>
    /// Depends on the references InitButton collects, so it must not be called first. A selected
    /// tab can't be clicked, has no cursor change, shows its arrow and uses a bold title.
    /// </summary>
    public void SetButton(bool m_isSelected)
    {
        _pageButton.interactable = !m_isSelected;
        _cursorChanger.enabled = !m_isSelected;
        _arrow.enabled = m_isSelected;
        _buttonTitle.fontStyle = m_isSelected ? FontStyles.Bold : FontStyles.Normal;
    }
}
