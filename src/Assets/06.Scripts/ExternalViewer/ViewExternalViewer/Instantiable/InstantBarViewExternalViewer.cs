/*
 * Runs the horizontal bar of saved views (instants) in the external viewer. Element 0 is always
 * the default "Viewer" and the rest are user snapshots, so a position in _listBasicInstantElement
 * matches the controller's page index. SetInstantList rebuilds the whole bar from the controller's
 * data. Clicks on elements go back to ControlerExternalViewer to open, save, delete, rename or
 * reorder pages, while ViewExternalViewer holds the unsaved-changes flag. Before a page switch or
 * reorder, that flag decides whether a save/cancel popup comes first. A callback subscribed in
 * Start watches camera moves and marks the page modified, and the arrows scroll the bar with
 * DOTween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InstantBarViewExternalViewer : AbstractWindowView
{
    [SerializeField] private GameObject _parentContainerInstantElement;
    [SerializeField] private GameObject _prefabInstantElement;
    
    [SerializeField] private GameObject _addNewInstantButtonGameObjectParent;

    [SerializeField] private GameObject _instantBarContainerGameObject;
    [SerializeField] private GameObject _panelChoiceInstantAnimation;

    /// <summary>
    /// Holds the instantiated elements in display order; the index of each equals its page index.
    /// </summary>
    private List<BasicInstantElementExternalViewer> _listBasicInstantElement = new List<BasicInstantElementExternalViewer>();

    [Header("UI Ref")]
    [SerializeField] private Button _addNewInstantButton;
    [SerializeField] private Scrollbar _scrollBar;
    [SerializeField] private ScrollRect _scrollRect;
    [Header("UI Arrow")]
    [SerializeField] private Button _leftArrow;
    [SerializeField] private Button _rightArrow;
    [SerializeField] private GameObject _unfoldArrow;
    [SerializeField] private GameObject _foldArrow;

    protected override void Start()
    {
        base.Start();
        // Only logged-in users get the add-instant button.
        _addNewInstantButtonGameObjectParent.SetActive(GlobalModelManager.Instance.IsUserLog());
        OnSubscribeCommonCallback();
        ControlerExternalViewer.Instance.ResetAllCurrentInstantWithToolPanelWithOption(false, true, true, true, true);
    }

    public void SetInstantList(List<System.Tuple<string, Sprite>> instants, int currentPageSelected)
    {
        // The old elements are destroyed first, so indices restart at 0 and stay aligned with the
        // instants argument.
        ClearList();
        for (int i = 0; i < instants.Count; i++)
        {
            // The default viewer entry has no delete, drag or rename callbacks, always uses the
            // current thumbnail and hides its delete button.
            if (i == 0)
                InstantiateFullElementList("Viewer", OnClickSaveCurrentInstant, null, OnClickOpenDefaultViewer, null, null, null, null, false, false, (i == currentPageSelected), true, ViewExternalViewer.Instance.GetCurrentThumbnailSprite, false, true);
            else
                InstantiateFullElementList(InitNameInstant(instants[i].Item1, i), OnClickSaveCurrentInstant, OnClickDeleteInstantIndex, OnClickOpenInstantIndex, OnSelectedNameCurrentInstant, OnEndEditNameCurrentInstant, OnSubmitNameCurrentInstant, UpdatePlacementInstantElementInList, GlobalModelManager.Instance.IsUserLog(), GlobalModelManager.Instance.IsUserLog(), (i == currentPageSelected), true, instants[i].Item2 == null ? ViewExternalViewer.Instance.GetCurrentThumbnailSprite : instants[i].Item2, GlobalModelManager.Instance.IsUserLog());
        }
    }

    public void InstantiateFullElementList(string name, Callback callbackSave, Callback<int> callbackRemove, Callback<int> callbackSelected, Callback<string> callbackInputFiedlTMPOnSelect, Callback<string> callbackInputFiedlTMPEndEdit, Callback<string> callbackInputFiedlTMPOnSubmit, Callback<int, int> callbackEndDrag, bool isAllowToBeingDrag = true, bool isAllowRename = true, bool isSelected = false, bool isSelectable = true, Sprite screenShot = null, bool isDeleteButtonActive = true, bool subscribeCallbackToUpdateImage = false)
    {
        // The element is added before IndexOf is called, so it receives Count - 1, its position in
        // the bar.
        var element = Instantiate(_prefabInstantElement, _parentContainerInstantElement.transform).GetComponent<BasicInstantElementExternalViewer>();
        _listBasicInstantElement.Add(element);
        // Wraps the caller's selection callback so that the selection highlight and input-field
        // state of every element are refreshed after it runs.
        Callback<int> callbackSelectedReal = delegate (int index)
        {
            callbackSelected?.Invoke(index);
            EnabledDisabledElementsList(index);
        };
        element.SetUpInstantElement(_listBasicInstantElement.IndexOf(element), name, callbackSave, callbackRemove, callbackSelectedReal, callbackInputFiedlTMPOnSelect, callbackInputFiedlTMPEndEdit, callbackInputFiedlTMPOnSubmit, callbackEndDrag, isAllowToBeingDrag, isAllowRename,isSelected, isSelectable, screenShot, isDeleteButtonActive, subscribeCallbackToUpdateImage);
    }

    public void OnClickSaveCurrentInstant()
    {
        if (GlobalModelManager.Instance.IsUserLog())
        {
            // Page 0 is the default viewer and is never saved.
            if (ControlerExternalViewer.Instance.GetCurrentPageIndex() == 0)
            {
                Debug.Log("Can't save cause default viewer");
            }
            else
            {
                // The cross-section gizmo is hidden and the background set to plain white around
                // the thumbnail update, then both are restored to the gradient.
                ViewExternalViewer.Instance.ShowHideGizmoCrossSection(false);
                ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(new Color[] { Color.white, Color.white });
                ControlerExternalViewer.Instance.UpdateCurrentCameraPositionInCurrentPage();
                ControlerExternalViewer.Instance.UpdateThumbnailCurrentPOI();
                UpdateThumbnailCurrentInstantBar(ControlerExternalViewer.Instance.GetCurrentPageIndex());
                ViewExternalViewer.Instance.ShowHideGizmoCrossSection(true);
                ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(My3DplayerManager.Instance.GradientBackgroundColor);
                // The flag is cleared and the page saved last, and then the element's save button
                // is hidden.
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                ControlerExternalViewer.Instance.SaveCurrentPage();
                _listBasicInstantElement[ControlerExternalViewer.Instance.GetCurrentPageIndex()].ShowHideSaveButton(false);
            }
        }
        else
        {
            Debug.LogWarning("Can't save cause your are not log");
        }
    }

    public void OnClickNewInstant()
    {
        AddNewInstant();
    }

    public void OnClickNewAnimation()
    {
    }

    private void OnClickDeleteInstantIndex(int index)
    {
        Debug.Log("We try to remove here " + index);
        // The page is deleted only if the user confirms the popup.
        AskUserValidationPopup(() =>
        {
            ControlerExternalViewer.Instance.DeletePageIndex(index);
        });
    }

    private void OnClickOpenInstantIndex(int index)
    {
        // Clicking the page that is already open does nothing.
        if (index != ControlerExternalViewer.Instance.GetCurrentPageIndex())
        {
            if (GlobalModelManager.Instance.IsUserLog())
            {
                // Leaving the default viewer needs no popup because page 0 cannot hold unsaved
                // changes.
                if (ControlerExternalViewer.Instance.GetCurrentPageIndex() == 0)
                {
                    ControlerExternalViewer.Instance.OpenPageIndex(index);
                }
                else
                {
                    CheckAndDisplayPopupIfModificationInCurrentPage(() =>
                    {
                        ControlerExternalViewer.Instance.OpenPageIndex(index);
                    });
                }
             
            }
            else
            {
                // Logged-out users get the tool menus closed and the header disabled before the
                // snapshot opens.
                ViewExternalViewer.Instance.ForceCloseToolsMenu();
                ViewExternalViewer.Instance.ShowHidePlusButtonToolMenu(false);
                ViewExternalViewer.Instance.OnForceCloseToolMenuHeader();
                ViewExternalViewer.Instance.OnDisabledToolMenuHeader();
                ControlerExternalViewer.Instance.OpenPageIndex(index);

            }
        }
    }

    private void OnClickOpenDefaultViewer(int index)
    {
        if (index != ControlerExternalViewer.Instance.GetCurrentPageIndex())
        {
            // For logged-out users the header is enabled again, reversing what
            // OnClickOpenInstantIndex did.
            if (!GlobalModelManager.Instance.IsUserLog())
            {
                ControlerExternalViewer.Instance.OpenPageIndex(index);
                ViewExternalViewer.Instance.ForceCloseToolsMenu();
                ViewExternalViewer.Instance.OnEnabledToolMenuHeader();
            }
            else
            {
                // Logged-in users go through the unsaved-changes check, and then the tool panel
                // and toggle menu are reset for the default view.
                CheckAndDisplayPopupIfModificationInCurrentPage(() =>
                {
                    ControlerExternalViewer.Instance.OpenPageIndex(index);
                    ControlerExternalViewer.Instance.ResetAllCurrentInstantWithToolPanel();
                    ViewExternalViewer.Instance.ForceCloseToolsMenu();
                    ViewExternalViewer.Instance.ResetToggleMenu();
                });
              
            }
        }
    }

    private void OnSelectedNameCurrentInstant(string text)
    {
    }

    private void OnEndEditNameCurrentInstant(string text)
    {
        // A rename is saved straight away instead of setting the modification flag.
        ControlerExternalViewer.Instance.UpdateNameCurrentInstant(text);
        ControlerExternalViewer.Instance.SaveCurrentPage();
    }

    private void OnSubmitNameCurrentInstant(string text)
    {
        OnEndEditNameCurrentInstant(text);
    }

    public void OnClickLeftArrow()
    {
        MoveScrollBar(-1);
    }

    public void OnClickRightArrow()
    {
        MoveScrollBar(1);
    }

    public override void OnClickOpenWindow()
    {
        base.OnClickOpenWindow();
        // The container and fold arrows switch together. Camera size and gizmo position are
        // recomputed after the bar's visibility changes.
        _instantBarContainerGameObject.SetActive(true);
        _unfoldArrow.SetActive(false);
        _foldArrow.SetActive(true);
        ViewExternalViewer.Instance.ResizeCamera();
        ViewExternalViewer.Instance.UpdateGizmoPosition();
    }

    public override void OnClickCloseWindow()
    {
        base.OnClickCloseWindow();
        _instantBarContainerGameObject.SetActive(false);
        _unfoldArrow.SetActive(true);
        _foldArrow.SetActive(false);
        ViewExternalViewer.Instance.ResizeCamera();
        ViewExternalViewer.Instance.UpdateGizmoPosition();
    }

    public void OnClickAdd()
    {
        AddNewInstant();
    }

    public void CheckOpenPopUpModification(Callback callback, string messageId = null)
    {
        CheckAndDisplayPopupIfModificationInCurrentPage(callback, null);
    }

    protected void ClearList()
    {
        if (_listBasicInstantElement != null)
        {
            for (int i = 0; i < _listBasicInstantElement.Count; i++)
            {
                // Unity defers Destroy to the end of the frame, but the list is cleared at once,
                // so new elements can be added in the same frame.
                Destroy(_listBasicInstantElement[i].gameObject);
            }
            _listBasicInstantElement.Clear();
        }
    }

    protected void SelectElementIndexInList(int index)
    {
        for (int i = 0; i < _listBasicInstantElement.Count; i++)
        {
            _listBasicInstantElement[i].SetInstantElementAsSelected(i == index);
        }
    }

    private void DisableAndEnableInteractionButton()
    {
            for (int i = 0; i < _listBasicInstantElement.Count; i++)
            {
                if (i != ControlerExternalViewer.Instance.GetCurrentPageIndex())
                {
                    Debug.Log("olaaaa");
                    _listBasicInstantElement[i].DisableButtonWaitingForAnimaToFinish();
                }
            }
    }

    private void EnabledDisabledElementsList(int index)
    {
        for (int i = 0; i < _listBasicInstantElement.Count; i++)
        {
            _listBasicInstantElement[i].SetInstantElementAsSelected(i == index);
            // The name field is editable and receives raycasts only on the selected element, never
            // on the default viewer (index 0), and only when logged in.
            _listBasicInstantElement[i].SetInstantElementInputFieldInteractability(i == index && i != 0 && GlobalModelManager.Instance.IsUserLog());
            _listBasicInstantElement[i].SetInstantElementCanvasGroupInputFieldRaycasBlock(i == index && i != 0 && GlobalModelManager.Instance.IsUserLog());
        }
    }

    private string InitNameInstant(string idInstant, int index)
    {
        // Instants with the id "Default" are shown as the localized snapshot label plus their
        // index, for example "<Snapshot> 3" at index 3.
        if (idInstant == "Default")
        {
            return InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Snapshot") + " " + index;
        }
        else
        {
            return idInstant;
        }
    }
    public void AddNewInstant()
    {
        // The add button stays disabled until the delayed coroutine (argument 5) turns it back on,
        // which blocks repeated clicks during duplication.
        _panelChoiceInstantAnimation.SetActive(false);
        _addNewInstantButton.interactable = false;
        // Before duplicating a snapshot page, its modification flag is cleared and its save button
        // hidden.
        if (ControlerExternalViewer.Instance.GetCurrentPageIndex() != 0)
        {
            ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
            _listBasicInstantElement[ControlerExternalViewer.Instance.GetCurrentPageIndex()].ShowHideSaveButton(false);
        }
        ControlerExternalViewer.Instance.DuplicateCurrentInstantWithDefaultCamera(true,true);
        StartCoroutine(Utils.TempoCoroutine(() => { _addNewInstantButton.interactable = true; }, 5));
    }

    private void CheckAndDisplayPopupIfModificationInCurrentPage(Callback callback, string messageId = null)
    {
        if (ViewExternalViewer.Instance.HasCurrentPageModification)
        {
            // Unlike the base panel's version, the save path here also refreshes the thumbnail,
            // with the gizmo hidden and a white background, before saving.
            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId ?? "INTERNALM3PSYSAZA_SaveWarningPopUpExternal", () =>
            {
                ViewExternalViewer.Instance.ShowHideGizmoCrossSection(false);
                ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(new Color[] { Color.white, Color.white });
                ControlerExternalViewer.Instance.UpdateThumbnailCurrentPOI();
                UpdateThumbnailCurrentInstantBar(ControlerExternalViewer.Instance.GetCurrentPageIndex());
                ControlerExternalViewer.Instance.SaveCurrentPage();
                ViewExternalViewer.Instance.ShowHideGizmoCrossSection(true);
                ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().Background.ApplyBackgroundColor(My3DplayerManager.Instance.GradientBackgroundColor);
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                callback?.Invoke();
            }, () =>
            {
                ControlerExternalViewer.Instance.RestoreCurrentPage(null);
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                callback?.Invoke();
            }, "INTERNALM3PSYSAZA_CancelModifications", "INTERNALM3PSYSAZA_Save");
        }
        else
        {
            callback?.Invoke();
        }
    }

    private void AskUserValidationPopup(Callback callback, string messageId = null)
    {
        AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId ?? "INTERNALM3PSYSAZA_DeletedInstant", callback,null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_OKValider");
    }

    public void SetCurrentPageAsModified()
    {
        // Changes count only for logged-in users on a snapshot page. The bounds check guards
        // against a page index past the end of the bar.
        if (!GlobalModelManager.Instance.IsUserLog())
            return;
        if (ControlerExternalViewer.Instance.GetCurrentPageIndex() != 0)
        {
            if (ControlerExternalViewer.Instance.GetCurrentPageIndex() < _listBasicInstantElement.Count)
            {
                _listBasicInstantElement[ControlerExternalViewer.Instance.GetCurrentPageIndex()].ShowHideSaveButton(true);
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
            }
            else
            {
                Debug.LogWarning("The page index are maybe outside");
            }
        }
    }

    private void UpdateThumbnailCurrentInstantBar(int index)
    {
        _listBasicInstantElement[index].UpdateThumbnail(ControlerExternalViewer.Instance.GetThumbnailCurrentPOI());
    }

    public void UpdatePlacementInstantElementInList(int oldSiblingIndex, int newSiblingIndex)
    {
        CheckAndDisplayPopupIfModificationInPlacementInstant(() =>
        {
            // Sibling indices are shifted down by one before they are passed to the controller and
            // compared with the current page index.
            ControlerExternalViewer.Instance.UpdatePlacementInstantInList((oldSiblingIndex - 1), (newSiblingIndex - 1));

            int currentIndexToSelect = ControlerExternalViewer.Instance.GetCurrentPageIndex();

            // This keeps the same page selected after a move. Take current page 3: moving an item
            // from after it (old 6 → 5) to at or before it (new 3 → 2) gives 4. Moving from before
            // it to at or after it gives 2. If the dragged item is the current page itself, the
            // selection follows it to new - 1.
            if ((newSiblingIndex - 1) <= ControlerExternalViewer.Instance.GetCurrentPageIndex() && (oldSiblingIndex - 1) > ControlerExternalViewer.Instance.GetCurrentPageIndex())
            {
                currentIndexToSelect = ControlerExternalViewer.Instance.GetCurrentPageIndex() + 1;
            }
            else if ((newSiblingIndex - 1) >= ControlerExternalViewer.Instance.GetCurrentPageIndex() && (oldSiblingIndex - 1) < ControlerExternalViewer.Instance.GetCurrentPageIndex())
            {
                currentIndexToSelect = ControlerExternalViewer.Instance.GetCurrentPageIndex() - 1;
            }
            else if ((oldSiblingIndex - 1) == ControlerExternalViewer.Instance.GetCurrentPageIndex())
            {
                currentIndexToSelect = (newSiblingIndex - 1);
            }

            ControlerExternalViewer.Instance.UpdateCurrentIndexInstant(currentIndexToSelect);
            // The bar is rebuilt so that element indices match the new page order.
            SetInstantList(ControlerExternalViewer.Instance.GetAllInstantThumbnailAndNames(), ControlerExternalViewer.Instance.GetCurrentPageIndex());
        });
    }

    private void CheckAndDisplayPopupIfModificationInPlacementInstant(Callback callback, string messageId = null)
    {
        if (ViewExternalViewer.Instance.HasCurrentPageModification)
        {
            // Every path runs the reorder callback and then SaveAllInstant. The restore path waits
            // for RestoreCurrentPage to finish before doing so.
            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_Warning", messageId ?? "INTERNALM3PSYSAZA_SaveWarningPopUpExternal", () =>
            {
                ControlerExternalViewer.Instance.UpdateThumbnailCurrentPOI();
                UpdateThumbnailCurrentInstantBar(ControlerExternalViewer.Instance.GetCurrentPageIndex());
                // The reorder runs before OnClickSaveCurrentInstant, so the save uses the page
                // index as it stands after the reorder.
                callback?.Invoke();
                OnClickSaveCurrentInstant();
                ControlerExternalViewer.Instance.SaveAllInstant();
                ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
            }, () =>
            {
                ControlerExternalViewer.Instance.RestoreCurrentPage(() =>
                {
                    ViewExternalViewer.Instance.SetHasModificationCurrentPage(false);
                    callback?.Invoke();
                    ControlerExternalViewer.Instance.SaveAllInstant();
                });
            }, "INTERNALM3PSYSAZA_CancelModifications", "INTERNALM3PSYSAZA_Save");
        }
        else
        {
            callback?.Invoke();
            ControlerExternalViewer.Instance.SaveAllInstant();
        }
    }

    private void MoveScrollBar(int direction)
    {
        
        if (_listBasicInstantElement.Count > 0)
        {
            // Works in units of one element plus spacing (stride). value * content / stride -
            // value * view / stride is value * (content - view) / stride, the index of the first
            // visible element.
            float containeurSize = _scrollBar.GetComponent<RectTransform>().rect.width;
            int numberInstantList = _listBasicInstantElement.Count;
            float sizeOfInstanList = _listBasicInstantElement[0].GetComponent<RectTransform>().rect.width + _parentContainerInstantElement.GetComponent<HorizontalLayoutGroup>().spacing;
            float sizeOfContent = _parentContainerInstantElement.GetComponent<RectTransform>().rect.width;
            float correspondingWindowSize = containeurSize / sizeOfInstanList;
            int correspondingWindowSizeInt = Mathf.FloorToInt(correspondingWindowSize);

            if (direction == -1) // left
            {
                int firstIndex = Mathf.FloorToInt((_scrollBar.value * sizeOfContent / sizeOfInstanList) - _scrollBar.value * correspondingWindowSize);
                firstIndex = Mathf.Max(firstIndex, 0);
                // Left scrolls back one window. Take view 500, stride 100 (window 5), content 2000
                // and 20 elements: at value 1 the first index is 20 - 5 = 15, so the target is (15
                // - 5) / 20 = 0.5. Near the start it snaps to 0.
                if (firstIndex > correspondingWindowSizeInt)
                {
                    MoveScrollBarToValue(((firstIndex - correspondingWindowSizeInt) / (float)numberInstantList));

                }
                else
                {
                    MoveScrollBarToValue(0);
                }
            }
            else // right
            {
                // Adding the window gives the index just past the last visible element. With the
                // numbers above at value 0 it is 5, and since 5 + 5 < 20 the target is (5 + 2.5) /
                // 20 = 0.375. Otherwise it snaps to 1.
                int firstIndex = Mathf.FloorToInt((_scrollBar.value * sizeOfContent / sizeOfInstanList) - _scrollBar.value * correspondingWindowSize + correspondingWindowSize);
                firstIndex = Mathf.Min(firstIndex, numberInstantList);
                if ((firstIndex + correspondingWindowSizeInt) < numberInstantList)
                {
                    MoveScrollBarToValue((((firstIndex) + correspondingWindowSize / 2) / numberInstantList));

                }
                else
                {
                    MoveScrollBarToValue(1);
                }

            }
        }
    }

    private void MoveScrollBarToValue(float value)
    {
        // Tweens the ScrollRect's horizontal position over 0.2 seconds with cubic ease-in-out.
        _scrollRect.DOHorizontalNormalizedPos(value, 0.2f).SetAs(new TweenParams().SetEase(Ease.InOutCubic));
    }

    public void UpdateArrows()
    {
        // A scrollbar size below 1 means the content is wider than the view. At size 1 both arrows
        // are off whatever the value, and at either end the arrow pointing past it is off.
        if(_scrollBar.value == 0)
        {
            _leftArrow.interactable = false;
            if(_scrollBar.size < 1)
            {
                _rightArrow.interactable = true;
            }
            else
            {
                _rightArrow.interactable = false;
            }
        }
        else if(_scrollBar.value == 1)
        {
            if (_scrollBar.size < 1)
            {
                _leftArrow.interactable = true;
            }
            else
            {
                _leftArrow.interactable = false;
            }
            _rightArrow.interactable = false;
        }
        else
        {
            if (_scrollBar.size < 1)
            {
                _leftArrow.interactable = true;
                _rightArrow.interactable = true;
            }
            else
            {
                _leftArrow.interactable = false;
                _rightArrow.interactable = false;
            }
        }
    }

    private void OnSubscribeCommonCallback()
    {
        CommonCallbacks.SubscribeActionInstantWhenModel3DNotUse(delegate (Tweener tweener, Callback callback)
        {
            // While a tween is still running, the camera check and the callback wait for it to
            // complete. Otherwise they run at once.
            if (tweener != null && tweener.IsActive())
            {
                tweener.OnComplete(delegate
                {
                    CheckUpdateCameraPosition(5);
                    if (callback != null)
                    {
                        callback();
                    }
                });
                return;
            }
            CheckUpdateCameraPosition(5);
            if (callback != null)
            {
                callback();
            }
        }, true, true);
    }

    private void CheckUpdateCameraPosition(int frameToWait = 5, float errorMarge = 2f)
    {
        // Only logged-in users' pages are tracked, and only when the page has a stored camera
        // position.
        if (!GlobalModelManager.Instance.IsUserLog())
            return;
        if (ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().m_cameraPositions.Count > 0)
        {
            StartCoroutine(Utils.TempoCoroutine(() =>
            {
                // After the delay, the stored position is compared with the target object's Euler
                // angles and the stored target with its position. A difference above errorMarge in
                // either marks the page modified: (0,0,0) against (1,1,1) is about 1.73, which
                // stays under the default 2.
                if (Vector3.Distance(ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().m_cameraPositions[0].m_cameraPosition, CameraManager.Instance.GetCameraTargetGameObject().transform.eulerAngles) > errorMarge || Vector3.Distance(ControlerExternalViewer.Instance.GetModelCameraInCurrentPage().m_cameraPositions[0].m_targetPosition, CameraManager.Instance.GetCameraTargetGameObject().transform.position)> errorMarge)
                {
                    ControlerExternalViewer.Instance.UpdateCurrentCameraPositionInCurrentPage();
                    SetCurrentPageAsModified();
                }

            }, frameToWait));
        }
    }

    private void OnDestroy()
    {
        // Null takes the place of the handler registered in OnSubscribeCommonCallback, with the
        // first flag false.
        CommonCallbacks.SubscribeActionInstantWhenModel3DNotUse(null, false, true);
    }
}
