/*
 * Lets an element be dragged to a new slot in a horizontal layout, or into another
 * DropZoneInstant. While dragging, an empty placeholder with the same preferred size holds the
 * target slot, and the element itself floats under its grandparent. DropZoneInstant changes
 * PlaceHolderParent and ParentToReturnTo during the drag. At the end, the element takes the
 * placeholder's slot and reports its old and new sibling indices through the end-drag callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableInstant : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private LayoutElement _gameObjectLayoutElement;
    [SerializeField]
    private CanvasGroup _gameObjectCanvasGroup;

    private Transform _parentToReturnTo;
    private Transform _placeHolderParent;
    private GameObject _placeHolder;
    private int _previousSiblingIndex;

    /// <summary>
    /// When false, all three drag handlers return at once, and other elements skip this one when
    /// working out the placeholder slot.
    /// </summary>
    private bool _isAllowToBeingDrag = true;

    /// <summary>
    /// Receives the sibling index before the drag and the index after it.
    /// </summary>
    private Callback<int, int> _callBackOnEndDrag;


    public bool IsAllowToBeingDrag
    {
        set => _isAllowToBeingDrag = value;
        get => _isAllowToBeingDrag;
    }
    public Transform PlaceHolderParent
    {
        set => _placeHolderParent = value;
        get => _placeHolderParent;
    }
    public Transform ParentToReturnTo
    {
        set => _parentToReturnTo = value;
        get => _parentToReturnTo;
    }

    public void SetCallbackOnEndDrag(Callback<int, int> callback)
    {
        _callBackOnEndDrag = callback;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!_isAllowToBeingDrag)
        {
            return;
        }

        _previousSiblingIndex = gameObject.transform.GetSiblingIndex();
        // Zero flexible size makes the placeholder take exactly the element's preferred size, so
        // the layout keeps the gap the element left.
        _placeHolder = new GameObject();
        _placeHolder.transform.SetParent(gameObject.transform.parent);
        LayoutElement le = _placeHolder.AddComponent<LayoutElement>();
        le.preferredWidth = _gameObjectLayoutElement.preferredWidth;
        le.preferredHeight = _gameObjectLayoutElement.preferredHeight;
        le.flexibleWidth = 0;
        le.flexibleHeight = 0;
        _placeHolder.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex());

        _parentToReturnTo = gameObject.transform.parent;
        _placeHolderParent = _parentToReturnTo;
        // Moving the element out of its layout lets it follow the pointer freely; it still stays
        // under the same grandparent.
        gameObject.transform.SetParent(gameObject.transform.parent.parent);
        // Turning off raycasts on the dragged element lets pointer events reach the drop zones
        // beneath it.
        _gameObjectCanvasGroup.blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_isAllowToBeingDrag)
        {
            return;
        }

        gameObject.transform.position = eventData.position;

        // Follows a drop zone that PlaceHolderParent was switched to during the drag.
        if (_placeHolder.transform.parent != _placeHolderParent)
        {
            _placeHolder.transform.SetParent(_placeHolderParent);
        }

        // If no element lies to the right of the pointer, the placeholder goes to the end.
        int newSiblingIndex = _placeHolderParent.childCount;

        for (int i = 0; i < _placeHolderParent.childCount; i++)
        {
            // if the element is not allow into the horizontal layout we don't calculate the position
            if (_placeHolderParent.GetChild(i).GetComponent<DraggableInstant>() != null && _placeHolderParent.GetChild(i).GetComponent<DraggableInstant>().IsAllowToBeingDrag)
            {

                if (gameObject.transform.position.x < _placeHolderParent.GetChild(i).position.x)
                {
                    newSiblingIndex = i;

                    // The placeholder counts among the children. If it sits before the target,
                    // moving it shifts the later indices down by one. For children [A, P, B, C]
                    // with the pointer between B and C, i is 3, which becomes 2, giving [A, B, P,
                    // C].
                    if (_placeHolder.transform.GetSiblingIndex() < newSiblingIndex)
                    {
                        newSiblingIndex--;
                    }

                    break;
                }
            }
        }

        _placeHolder.transform.SetSiblingIndex(newSiblingIndex);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_isAllowToBeingDrag)
        {
            return;
        }

        // ParentToReturnTo may have been changed by DropZoneInstant.OnDrop, which moves the
        // element into that zone.
        gameObject.transform.SetParent(_parentToReturnTo);
        // Takes the placeholder's slot, which pushes the placeholder one place later, before it is
        // destroyed.
        gameObject.transform.SetSiblingIndex(_placeHolder.transform.GetSiblingIndex());
        _gameObjectCanvasGroup.blocksRaycasts = true;
        Destroy(_placeHolder);
        if(_callBackOnEndDrag != null)
        {
            _callBackOnEndDrag.Invoke(_previousSiblingIndex, gameObject.transform.GetSiblingIndex());
        }
        // Keeps the index current for the next drag.
        _previousSiblingIndex = gameObject.transform.GetSiblingIndex();
    }

}
