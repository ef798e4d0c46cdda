/*
 * Draws a checkbox from four sprites, chosen by the selected state and whether the pointer is
 * hovering. A click flips the state, shows the masked-object popup when the box turns off, and
 * reports the new state through the callback given to SetCallback. Setting _isSelected from code
 * only refreshes the sprite and does not call the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TreeViewNodeToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler
{
    [SerializeField]
    private Sprite _unselected;
    [SerializeField]
    private Sprite _unselectedOver;
    [SerializeField]
    private Sprite _selected;
    [SerializeField]
    private Sprite _selectedOver;

    private bool m_isSelected;
    public bool _isSelected
    {
        get { return m_isSelected; }
        set
        {
            m_isSelected = value;
            SetGoodSprite();
        }
    }
    public bool _isOver;
    public Image _imageRef;
    /// <summary>
    /// Set by TreeViewNode in Start to its HandleToggleValueChanged method.
    /// </summary>
    private Callback<bool> _cbfunc;

    private void Start()
    {
        SetGoodSprite();
    }

    public void SetCallback(Callback<bool> cb)
    {
        _cbfunc = cb;
    }

    public void SetGoodSprite()
    {
        if (m_isSelected)
        {
            if (_isOver)
            {
                _imageRef.sprite = _selectedOver;
            }
            else
            {
                _imageRef.sprite = _selected;
            }
        }
        else
        {
            if (_isOver)
            {
                _imageRef.sprite = _unselectedOver;
            }
            else
            {
                _imageRef.sprite = _unselected;
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
       _isOver = true;
       SetGoodSprite();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isOver = false;
        SetGoodSprite();
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        // Flips the field directly rather than through the property, so the sprite is refreshed
        // once below before the callback runs.
        m_isSelected = !m_isSelected;
        if (!m_isSelected)
        {
            AbstractView.AbstractInstance.ShowMessagePopupMaskedObject();
        }
        SetGoodSprite();
        _cbfunc(m_isSelected);
    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }
}
