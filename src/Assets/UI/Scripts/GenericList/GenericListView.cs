/*
 * A drop-down style list builds its child buttons from a prefab or picks up buttons already under
 * the container. The title text shows either plain text or a localized id. Clicks on children go
 * to ClickOnButtonWithText, which can copy the clicked text into the title and close the list.
 * Opening and closing use an Animator on the container with "Open" and "Close" triggers; without
 * an Animator, the container is activated or deactivated instead. An optional subscriber callback
 * runs on open and on child clicks. The list can flip to open upward when its last element falls
 * below y 0, and the flip is undone after closing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Use to create dynamic form of list
/// </summary>
public class GenericListView : MonoBehaviour
{
    #region serialized fields
    [SerializeField]
    private LanguageText _languageText;
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private Transform _container;
    [SerializeField]
    private GameObject _genericButtonPrefab;
    [SerializeField]
    private bool _updateButtonListWithClickedChildText;
    [SerializeField]
    private bool _takeFirstElementNameAsMainButtonTitle;
    [SerializeField]
    private bool _hideListOnClickOnButton;
    [SerializeField]
    private bool _inverseListDisplayIfOutOfScreen;
    #endregion

    #region private fields
    /// <summary>
    /// True while the container is anchored at the bottom so that it grows upward;
    /// InverseList(false) only acts when this is set.
    /// </summary>
    private bool _isInversed;
    private bool _isOpen;
    /// <summary>
    /// Set by ForceClickElement so that Initialize does not overwrite the title with the first
    /// element's text. EmptyList clears it.
    /// </summary>
    private bool _titleSet;
    private bool _isInit;
    /// <summary>
    /// The position of an element in this list matches the index passed to it, so callbacks can
    /// index back into it.
    /// </summary>
    private List<GenericListElementView> _elements = new List<GenericListElementView>();
    private int _currentElementIndexSelected = -1;

    /// <summary>
    /// Optional subscriber, called from OnOpenList and ClickOnButtonWithText only when it is
    /// non-null.
    /// </summary>
    private Callback _callback;
    #endregion

    #region getter setter
    public int CurrentElementIndexSelected { get => _currentElementIndexSelected; }
    #endregion

    #region mono
    private void Start()
    {
        // The guard lets ForceClickElement run Start early without Initialize running a second
        // time when Unity calls Start.
        if (!_isInit)
        {
            Initialize();
            _isInit = true;
        }
    }
    #endregion

    /// <summary>
    /// change title with no localization text
    /// </summary>
    /// <param name="name"></param>
    public void SetTitleWithText(string name)
    {
        _languageText.enabled = false;
        _text.text = name;
    }
    /// <summary>
    /// rename title with id to localize
    /// </summary>
    /// <param name="idLocalized"></param>
    public void SetTitleWithLocalizationId(string idLocalized)
    {
        _languageText.enabled = true;
        _languageText.ChangeLanguageText(idLocalized, null);
    }

    /// <summary>
    /// Add button to the list with text no localized
    /// </summary>
    /// <param name="name"></param>
    /// <param name="actionLinked"></param>
    public void AddButtonWithNameToList(string name, UnityEngine.Events.UnityAction actionLinked)
    {
        // The new element's index is its position after the add. For example, two existing
        // elements give the third one index 2.
        _elements.Add(Instantiate(_genericButtonPrefab, _container).GetComponent<GenericListElementView>());
        // The click callback is wired only when a title update or hide-on-click is configured.
        // Otherwise a click runs only actionLinked.
        if (_updateButtonListWithClickedChildText || _hideListOnClickOnButton)
        {
            _elements[_elements.Count - 1].InitButtonWithText(_elements.Count - 1, name, actionLinked, ClickOnButtonWithText);

        }
        else
        {
            _elements[_elements.Count - 1].InitButtonWithText(_elements.Count - 1, name, actionLinked, null);
        }
    }
    /// <summary>
    /// Add button to the list with localization id
    /// </summary>
    /// <param name="idLocalized"></param>
    /// <param name="actionLinked"></param>
    public void AddButtonWithLocalizationIdToList(string idLocalized, UnityEngine.Events.UnityAction actionLinked)
    {
        _elements.Add(Instantiate(_genericButtonPrefab, _container).GetComponent<GenericListElementView>());
        if (_updateButtonListWithClickedChildText || _hideListOnClickOnButton)
        {
            _elements[_elements.Count - 1].InitButtonWithTextId(_elements.Count - 1, idLocalized, actionLinked, ClickOnButtonWithText);

        }
        else
        {
            _elements[_elements.Count - 1].InitButtonWithTextId(_elements.Count - 1, idLocalized, actionLinked, null);
        }
    }

    /// <summary>
    /// remove all child button in the list
    /// </summary>
    public void EmptyList()
    {
        // The first child of the container is kept and the rest are destroyed. With zero or one
        // child, nothing is removed.
        if (_container.childCount > 1)
        {
            List<Transform> childList = _container.Cast<Transform>().ToList();
            for (int i = 1; i < childList.Count; i++)
            {
                Destroy(childList[i].gameObject);
            }
            // Destroy takes effect at the end of the frame, so the removed views are not null yet.
            // The filter keeps only the element that sits on the first child.
            _elements.RemoveAll(element => element == null || element.transform != childList[0]);
        }
        _titleSet = false;
    }

    /// <summary>
    /// Allow to specifie a child by its index to call the OnClick function by code
    /// </summary>
    /// <param name="indexElement"></param>
    public void ForceClickElement(int indexElement)
    {
        // The title is marked as set before Start may run Initialize, so a forced click keeps
        // control of the title.
        _titleSet = true;
        if (!_isInit) Start();
        // Indices at or beyond the element count do nothing.
        if (_elements.Count > indexElement)
        {
            _currentElementIndexSelected = indexElement;
            _elements[indexElement].OnClick();
        }
    }

    /// <summary>
    /// Callback click on a child
    /// </summary>
    /// <param name="textButton"></param>
    private void ClickOnButtonWithText(int index, string textButton, bool isLanguageText)
    {
        // Order of steps: the subscriber runs first, then the index is recorded, the title is
        // optionally updated, and the list is optionally closed.
        if (_callback != null)
        {
            OpenCloseListCallback();
        }
        _currentElementIndexSelected = index;
        if (_updateButtonListWithClickedChildText)
        {

            // For localized entries, textButton holds the localization id, so the title is
            // re-localized instead of copying text.
            if (isLanguageText)
            {
                _languageText.enabled = true;
                _languageText.ChangeLanguageText(textButton, null);
            }
            else
            {
                _languageText.enabled = false;
                this._text.text = textButton;
            }
        }
        if (_hideListOnClickOnButton)
        {
            // OnCloseList clears _isOpen after a delay, while the visual close below happens right
            // away.
            OnCloseList();
            if (_container.GetComponent<Animator>() != null)
            {
                _container.GetComponent<Animator>().SetTrigger("Close");
            }
            else
            {
                _container.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// initialize generic link list
    /// </summary>
    public void Initialize()
    {
        // Without includeInactive, GetComponentsInChildren skips inactive children, and their
        // indices follow the order in the hierarchy.
        GenericListElementView[] listButton = _container.GetComponentsInChildren<GenericListElementView>();

        if (listButton.Length != 0)
        {
            if (_updateButtonListWithClickedChildText || _hideListOnClickOnButton)
            {
                // The scanned buttons replace the list's contents, and index i is assigned in scan
                // order.
                _elements = new List<GenericListElementView>();
                for (int i = 0; i < listButton.Length; i++)
                {
                    _elements.Add(listButton[i]);
                    listButton[i].InitButtonCallback(i, ClickOnButtonWithText);
                }


            }
            if (_takeFirstElementNameAsMainButtonTitle && !_titleSet)
            {
                SetTitleWithText(listButton[0].GetText());
            }
        }
        // Without an Animator, the list starts hidden by deactivating its container. With one, the
        // Animator's state decides what is visible.
        if (_container.GetComponent<Animator>() == null)
        {
            _container.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Disable linklist with decativation scripts
    /// </summary>

    public void DisableList()
    {
        CursorChanger cursorChanger = GetComponent<CursorChanger>();
        if (cursorChanger != null)
        {
            cursorChanger.enabled = false;
        }

        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.interactable = false;
        }
    }

    public void OnOpenList()
    {
        if (_callback != null)
        {
            OpenCloseListCallback();
        }

        // If the list is already open, no second Open trigger or activation happens, but the
        // inversion check still runs.
        if (!_isOpen)
        {
            if (_container.GetComponent<Animator>() != null)
            {
                _container.GetComponent<Animator>().SetTrigger("Open");
            }
            else
            {
                _container.gameObject.SetActive(true);
            }

        }
        if (_inverseListDisplayIfOutOfScreen)
        {
            CheckInversionNeeded();
        }
        this._isOpen = true;
    }

    public void OnCloseList()
    {
        // Coroutines cannot start on an inactive object, so in that case the closed state is set
        // at once.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitAndSetToClose());
        }
        else
        {
            this._isOpen = false;
        }
    }

    private IEnumerator WaitAndSetToClose()
    {
        // _isOpen clears after 0.1 s. The inversion is undone 0.5 s after that, 0.6 s after the
        // call in total.
        yield return new WaitForSeconds(0.1f);
        this._isOpen = false;
        yield return new WaitForSeconds(0.5f);

        if (_inverseListDisplayIfOutOfScreen && _isInversed)
        {
            InverseList(false);
        }
    }

    private void CheckInversionNeeded()
    {
        if (_inverseListDisplayIfOutOfScreen)
        {
            // Only the last element is tested. An empty list never inverts.
            if (_elements.Count > 0 && _elements[_elements.Count - 1].GetComponent<RectTransform>().WorldRect().y < 0)
            {
                InverseList();
            }
        }
    }

    /// <summary>
    /// true anchors and pivots the container at its bottom-left and puts its parent at local y 2,
    /// so the list grows upward. false restores top-left anchors and puts the parent at minus this
    /// object's height minus 2; for example, a height of 30 gives y -32.
    /// </summary>
    private void InverseList(bool startAtTheTopButton = true)
    {
        if (startAtTheTopButton)
        {
            RectTransform contener = _container.transform.parent.GetComponent<RectTransform>();
            contener.localPosition = new Vector3(contener.localPosition.x, 2f, contener.localPosition.z);

            RectTransform container = _container.GetComponent<RectTransform>();
            container.anchorMax = new Vector2(0, 0);
            container.anchorMin = new Vector2(0, 0);
            container.anchoredPosition = new Vector2(0, 0);
            container.pivot = new Vector2(0, 0);

            _isInversed = true;
        }
        else
        {
            if (_isInversed)
            {
                RectTransform container = _container.GetComponent<RectTransform>();
                container.anchoredPosition = new Vector2(0, 1);
                container.anchorMax = new Vector2(0, 1);
                container.anchorMin = new Vector2(0, 1);
                container.pivot = new Vector2(0, 1);

                RectTransform contener = _container.transform.parent.GetComponent<RectTransform>();
                contener.localPosition = new Vector3(contener.localPosition.x, -this.GetComponent<RectTransform>().sizeDelta.y - 2, contener.localPosition.z);

                _isInversed = false;
            }
        }
    }

    public void SubscribeGenericListCallbackOpenCloseList(Callback callback)
    {
        this._callback = callback;
    }
    public void UnsubscribeGenericListCallbackOpenCloseList()
    {
        this._callback = null;
    }
    /// <summary>
    /// This method calls _callback without a null check. The callers inside this class check for
    /// null first.
    /// </summary>
    public void OpenCloseListCallback()
    {
        this._callback();
    }
}
