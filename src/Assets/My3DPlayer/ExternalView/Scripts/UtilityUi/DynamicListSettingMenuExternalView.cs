using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the instantiated rows. A row's position in this list is the index its callbacks report.
/// </summary>
public class DynamicListSettingMenuExternalView : MonoBehaviour
{
    [SerializeField]
    private GameObject _parentContainerList;
    [SerializeField]
    private GameObject _basicElementList;
    [SerializeField]
    private ScrollRectHandlerCustom _scrollRectHandlerCustom;

    private List<BasicElementListSettingMenuExternalView> _listOfBasicElement = new List<BasicElementListSettingMenuExternalView>();

    public List<BasicElementListSettingMenuExternalView> ListOfBasicElement { get => _listOfBasicElement; }

    /// <summary>
    /// load element in the list, synchro element with the backGround -> TARGET IS HIGHLIGHTER COLOR
    /// </summary>
    /// <param name="name"> name for the element </param>
    /// <param name="callbackRemove"> called with the index of the element to remove </param>
    /// <param name="callbackSelected"> called with the index of the selected element </param>
    /// <param name="isSelected"> if is selected (need for the highlight color) </param>
    /// <param name="isSelectable"> if the element is selectable or not </param>
    public void InstantiateFullElementList( string name, Callback<int> callbackRemove, Callback<int> callbackSelected, bool isSelected = false, bool isSelectable = true, bool isActiveIcon = false, Sprite iconSprite = null)
    {
        BasicElementListSettingMenuExternalView elementView = Instantiate(_basicElementList, _parentContainerList.transform).GetComponent<BasicElementListSettingMenuExternalView>();
        // Added before setup so that IndexOf returns the new row's slot, the last one; the third
        // row added gets 2.
        _listOfBasicElement.Add(elementView);
        // Wraps the caller's selection callback so a click also highlights the row. The caller's
        // callback runs first and may be null.
        Callback<int> callback = (index) =>
        {
            callbackSelected?.Invoke(index);
            HightlightBlueElementList(index);
        };
        elementView.SetUpElementList(_listOfBasicElement.IndexOf(elementView), name, callbackRemove, callback, isActiveIcon, iconSprite, isSelected, isSelectable);
    }

    public float NumberOfElementInList()
    {
        return _listOfBasicElement.Count;
    }
    public void HightlightBlueElementList(int index)
    {
        for (int i = 0; i < _listOfBasicElement.Count; i++)
        {
            _listOfBasicElement[i].SetElementAsSelected(i == index);
        }
    }
    public void ClearList()
    {
        for (int i = 0; i < _listOfBasicElement.Count; i++)
        {
            Destroy(_listOfBasicElement[i].gameObject);
        }
        // Destroy takes effect at frame end, but the list is cleared at once, so rows added next
        // start again at index 0.
        _listOfBasicElement.Clear();
    }

    public void ForceScrollToCurentElement(int index, bool isTempNeed = false)
    {
        if (isTempNeed)
        {
            StartCoroutine(ScrollToCurentElementCoroutine(index));
        }
        else
        {
            ScrollToCurentElement(index);
        }
    }

    private void ScrollToCurentElement(int index)
    {
        _scrollRectHandlerCustom.RecalculValue();
        // A negative index such as -1 only recalculates the scroll values and doesn't move to any
        // row.
        if (index > -1 )
        {
            _scrollRectHandlerCustom.CalculPosYContentWithTemp(_listOfBasicElement[index].GetComponent<RectTransform>().localPosition.y);
        }  
    }
    /// <summary>
    /// Waits two frames so layout can position newly added rows before their localPosition.y is
    /// read.
    /// </summary>
    IEnumerator ScrollToCurentElementCoroutine(int index)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ScrollToCurentElement(index);
    }
}
