/*
 * Draggable popup that lists the metadata of one scene object as title/value rows. Init places the
 * popup at the mouse, sets the heading and hands the list to FormatMetadata. FormatMetadata sizes
 * the scroll view, builds one row per entry while the container is inactive, then sets column
 * widths from the widest title and reactivates the container. Closing waits for the end of the
 * frame before unregistering and destroying the popup.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetadataPopupViewEditor : MonoBehaviour
{
    #region PRIVATE VARIABLES

    private DraggablePopup _draggablePopup;
    [SerializeField]
    private TextMeshProUGUI _titleText;
    [SerializeField]
    private RectTransform _metadataPropertyContainer;
    [SerializeField]
    private GameObject _metadataPropertyPrefab;
    [SerializeField]
    private LayoutElement _scrollView;

    /// <summary>
    /// These are the rows shown before scrolling, the row height in pixels and the cap on title
    /// column width. The widest-title value and the two layout lists grow with every row this
    /// instance builds and are never cleared.
    /// </summary>
    private int _maxElementShow = 9;
    private float _sizeLineMetadata = 32f;
    private float _lenghtTextTitleMax = 130;
    private float _maxLenghtTextTitles = 0;
    private List<LayoutElement> _layoutTextTitles = new List<LayoutElement>();
    private List<LayoutElement> _layoutTextValues = new List<LayoutElement>();
    #endregion

    public void Init(string gameObjectName, List<Metadata> metadatas)
    {
        _draggablePopup = GetComponent<DraggablePopup>();

        _draggablePopup.SetPositionPopupOnMousePosition();

        // An object name of "0" is shown as the assembly name.
        _titleText.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MetadataProperties") + " - " + (gameObjectName == "0" ? AbstractModel.AssemblyName : gameObjectName);

        FormatMetadata(metadatas);
    }

    private void FormatMetadata(List<Metadata> metadatas)
    {

        SetSizeMaxScrollView(metadatas.Count, _maxElementShow, _sizeLineMetadata);

        _metadataPropertyContainer.gameObject.SetActive(false);

        for (int i = 0; i < metadatas.Count; i++)
        {
            string type = metadatas[i].Type;
            string title = metadatas[i].Title;
            string value = metadatas[i].Value;
            // even is 0 for indexes 0, 2, 4 and so on, so the row background image is shown on
            // every other row, starting with the first.
            int even = System.Convert.ToInt32(i % 2 != 0);

            InstantiateMetadata(type, title, value, even == 0);
        }

        SetlayoutWidtText();
    }

    private void InstantiateMetadata(string type, string title, string value, bool showImage)
    {
        GameObject txGameObject = Instantiate(_metadataPropertyPrefab, _metadataPropertyContainer.transform);
        // meta[0] and meta[1] are the first two TextMeshProUGUI components in the prefab's
        // hierarchy order, used as title and then value.
        TextMeshProUGUI[] meta = txGameObject.GetComponentsInChildren<TextMeshProUGUI>(true);

        GameObject showImageElement = txGameObject.GetComponentInChildren<Image>(true).gameObject;
        showImageElement.SetActive(showImage);

        // The row's background image is stretched to the container's width and the prefab's
        // height.
        showImageElement.GetComponent<RectTransform>().sizeDelta = new Vector2(_metadataPropertyContainer.rect.width, _metadataPropertyPrefab.GetComponent<RectTransform>().rect.height);

        meta[0].text = title;
        meta[1].text = value;
        _maxLenghtTextTitles = Mathf.Max(_maxLenghtTextTitles, meta[0].preferredWidth);
        _layoutTextTitles.Add(meta[0].gameObject.GetComponent<LayoutElement>());
        _layoutTextValues.Add(meta[1].gameObject.GetComponent<LayoutElement>());
    }


    #region PUBLIC EVENTS

    public void OnCloseButtonClick()
    {
        StartCoroutine(ClosePoupAfterFrame());
    }

    #endregion
    private System.Collections.IEnumerator ClosePoupAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        AbstractView.AbstractInstance.RemoveMetadataPopup(this);
        Destroy(gameObject);
        _draggablePopup.ClosePopup();
    }

    public bool IsInPopUp()
    {
        return _draggablePopup.IsInPopup;
    }

    /// <summary>
    /// Method calculate the max size of the scrollview with the number of element in it.
    /// </summary>
    /// <param name="numberItemList">The number of item.</param>
    /// <param name="maxSize">The number of item needed to have a scroll.</param>
    /// <param name="multipleLine">The size of a item in the list.</param>
    private void SetSizeMaxScrollView(int numberItemList, int maxSize, float multipleLine)
    {
        if (numberItemList > maxSize)
        {
            // Example with 9 visible rows of 32 px: 12 entries give 288 px and the list scrolls; 5
            // entries give 160 px and the container is moved back to its origin.
            _scrollView.preferredHeight = maxSize * multipleLine;
        }
        else if (numberItemList <= maxSize)
        {
            _scrollView.preferredHeight = numberItemList * multipleLine;
            _metadataPropertyContainer.localPosition = Vector2.zero;
        }
    }

    private void SetlayoutWidtText()
    {
        // Example: a widest title of 180 px in a 400 px container gives titles 130 px (capped) and
        // values max(130, 400 - 180) = 220 px.
        float maxLenghtTitle = Mathf.Min(_maxLenghtTextTitles, _lenghtTextTitleMax);

        _layoutTextTitles.ForEach(_layoutTextTitle => {
            _layoutTextTitle.preferredWidth = maxLenghtTitle;
        });

        float maxLenghtValue = Mathf.Max(_lenghtTextTitleMax, _metadataPropertyContainer.rect.width - _maxLenghtTextTitles);

        _layoutTextValues.ForEach(_layoutTextValues =>
        {
            _layoutTextValues.preferredWidth = maxLenghtValue;
        });

        _metadataPropertyContainer.gameObject.SetActive(true);
    }
}
