/*
 * Shows one button per POI (step) of the edited scene in a horizontally scrolling footer,
 * highlights the current one, and sends step clicks, deletions and insertions to ControlerEditor.
 * InitStepFooter rebuilds the buttons from ModelEditor's POI list, and each StepFooterViewElement
 * keeps its POI id and calls back into the footer. When the property manager holds unsaved user
 * edits, switching, deleting or adding a step first shows a popup whose two callbacks either save
 * or discard those edits before going on. Arrow buttons and step changes scroll the list with a
 * short DOTween animation. Opening or closing the footer shifts it by HeightWindow and asks
 * ViewEditor to lay everything out again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class StepFooterViewEditor : AbstractWindowView
{
    [SerializeField]
    private GameObject _prefabStepFooterViewElement;
    [SerializeField]
    public GameObject _deplierFooter;
    [SerializeField]
    public GameObject _replierFooter;
    [SerializeField]
    private GameObject _listelement;
    [SerializeField]
    private Scrollbar _scrollBar;
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private Button _leftArrow;
    [SerializeField]
    private Button _rightArrow;
    /// <summary>
    /// Null until InitStepFooter finds at least one POI. ChangeCurrentStep dereferences it, so a
    /// step must already be current when that method is called.
    /// </summary>
    private StepFooterViewElement _currentStep;
    private List<StepFooterViewElement> _steps;
    /// <summary>
    /// Size of the fold and unfold buttons as laid out in the scene, cached so
    /// MoveDeplierFooterWithTreeView can restore it after moving their left edge.
    /// </summary>
    private Vector2 _sizeDeplierReplierButtons;
    private void Awake()
    {
        _sizeDeplierReplierButtons = _deplierFooter.GetComponent<RectTransform>().sizeDelta;
    }

    /// <summary>
    /// Rebuilds from scratch on each call: old elements are destroyed, then one element is created
    /// per POI in index order, so list index i matches m_poisModel[i].
    /// </summary>
    public void InitStepFooter()
    {
       
        _currentStep = null;
        if (_steps != null)
            RemoveAllStepsAndAdd();
        _steps = new List<StepFooterViewElement>();
        for (int i = 0; i < ModelEditor.Instance.GetPOICount(); i++)
        {
            ModelScenePOI poi = ModelEditor.Instance.Scene.m_poisModel[i];
            GameObject go = Instantiate(_prefabStepFooterViewElement, _listelement.transform);
            StepFooterViewElement step = go.GetComponent<StepFooterViewElement>();
            step.InitStepElement(poi, this);
            _steps.Add(step);

        }
        if (_steps.Count > 0)
        {
            // The current POI index is used directly as a list index, which relies on the
            // one-to-one order built above.
            _steps[ModelEditor.Instance.GetCurrentPOIindex()].ShowHideColoredBackground(true);
            _currentStep = _steps[ModelEditor.Instance.GetCurrentPOIindex()];
        }
        UpdateArrows();
        Init();
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame, but the list is cleared at once so no
    /// stale element can be found by id.
    /// </summary>
    private void RemoveAllStepsAndAdd()
    {
        foreach (StepFooterViewElement step in _steps)
        {
            Destroy(step.gameObject);
        }
        _steps.Clear();
    }

    /// <summary>
    /// The footer moves up by HeightWindow only when _isOpen is not yet set, so repeated clicks do
    /// not stack the offset. OnClickCloseWindow takes back the same amount.
    /// </summary>
    public override void OnClickOpenWindow()
    {
        if (!_isOpen)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.localPosition += new Vector3(0, HeightWindow, 0);
        }
        base.OnClickOpenWindow();
        _deplierFooter.SetActive(false);
        _replierFooter.SetActive(true);

        // Once the footer's height changes, the other windows, the camera and the validate button
        // are laid out again.
        ViewEditor.Instance.ResizeAllWindows();
        ViewEditor.Instance.ResizeCamera();
        ViewEditor.Instance.UpdateValidateButtonPosition();
    }
    public override void OnClickCloseWindow()
    {
        if (_isOpen)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.localPosition -= new Vector3(0, HeightWindow, 0);
        }
        base.OnClickCloseWindow();
        _deplierFooter.SetActive(true);
        _replierFooter.SetActive(false);
        ViewEditor.Instance.ResizeAllWindows();
        ViewEditor.Instance.ResizeCamera();
        ViewEditor.Instance.UpdateValidateButtonPosition();
    }
    /// <summary>
    /// Ids arrive as ints and are compared as strings, so 3 becomes "3". An id with no matching
    /// element changes nothing and does not scroll.
    /// </summary>
    public void ChangeCurrentStep(int id)
    {
        ChangeCurrentStep(id.ToString());
    }

    private void ChangeCurrentStep(string id)
    {
        StepFooterViewElement newStep = _steps.Find(step => step.Id == id);
        if (newStep != null)
        {
            ChangeCurrentStep(newStep);
            MoveScrollRectToCurrentStep();
        }
    }

    /// <summary>
    /// Open metadata popups are destroyed before the highlight moves from the old step to the new
    /// one.
    /// </summary>
    private void ChangeCurrentStep(StepFooterViewElement newStep)
    {
        ViewEditor.Instance.DestroyAllMetadataPopups();
        _currentStep.ShowHideColoredBackground(false);
        _currentStep = newStep;
        _currentStep.ShowHideColoredBackground(true);
    }

    /// <summary>
    /// Scrolls only forward, and only when the current step lies past the right edge of the visible
    /// area. All widths come from the first step, so every step is taken to share its width.
    /// </summary>
    private void MoveScrollRectToCurrentStep()
    {
        float maskWidth = _scrollBar.GetComponent<RectTransform>().rect.width;

        int stepsNumber = _steps.Count;
        float stepPlusSpacingWidth = _steps[0].GetComponent<RectTransform>().rect.width + _listelement.GetComponent<HorizontalLayoutGroup>().spacing;
        float listelementWidth = _listelement.GetComponent<RectTransform>().rect.width;

        // How many step slots fit in the visible area; this can be fractional.
        float stepsNumberForMaskWidth = maskWidth / stepPlusSpacingWidth;

        // Index just past the last visible step: value*(listWidth/slot - visible) + visible.
        // Example: a 300-wide mask with 90-wide steps and 10 spacing gives 3 visible slots. With
        // 10 steps (list 1000 wide) and value 0, this is floor(3) = 3, so steps 0 to 2 are
        // visible.
        int stepPositionInScrollRect = Mathf.FloorToInt(_scrollBar.value * listelementWidth / stepPlusSpacingWidth -(_scrollBar.value * stepsNumberForMaskWidth) + stepsNumberForMaskWidth);
        stepPositionInScrollRect = Mathf.Min(stepPositionInScrollRect, stepsNumber);
       
        int curentStepIndex = _steps.FindIndex(step => step == _currentStep);

        // Continuing the example, current index 5 is past 2 and past 3 visible slots, so the rect
        // scrolls to (5+1)/10 = 0.6. A current index of 2 or less leaves the rect where it is.
        if (curentStepIndex > stepPositionInScrollRect-1  && curentStepIndex > stepsNumberForMaskWidth )
        {
            MoveScrollBarToValue(Mathf.Min((curentStepIndex + 1) / (float)stepsNumber, 1));
        }
    }

    /// <summary>
    /// Clicking the step that is already current does nothing.
    /// </summary>
    public void ClickOnStep(StepFooterViewElement step)
    {
        if (step != _currentStep)
        {
            if (ViewEditor.Instance.HasAPropertyManagerPanelModifiedByUser())
            {
                
                // The first callback saves the current POI before loading the clicked one; the
                // second restores the current POI and then loads. Only the saving path can rebuild
                // the whole footer, and only when the description panel reports an update.
                ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Step_Title",
                                                      "INTERNALM3PSYSAZA_Message_Popup_Step_Message",
                                                     new Callback(() =>
                                                     { ControlerEditor.Instance.SaveCurrentPoiAndLoadPoiId(step.Id);
                                                         if (ViewEditor.Instance.HasDescriptionPanelBeenUpdated())
                                                         {
                                                             InitStepFooter();
                                                         }
                                                         else
                                                         {
                                                             ChangeCurrentStep(step);
                                                         }
                                                     }),
                                                     new Callback(() => { ControlerEditor.Instance.RestoreCurrentPoiAndLoadPoiId(step.Id);
                                                         ChangeCurrentStep(step);
                                                     }),
                                                "INTERNALM3PSYSAZA_CancelModifications",
                                                "INTERNALM3PSYSAZA_OKValider");
            }
            else
            {
                ControlerEditor.Instance.LoadPOI(step.Id);
                ChangeCurrentStep(step);
            }
        }
    }

    public void DeleteStepElement(StepFooterViewElement step)
    { 
        if (_currentStep != step && ViewEditor.Instance.HasAPropertyManagerPanelModifiedByUser())// if current step is not the step that is going to be deleted the current needs to be saved to recreate the timeline  without it when it is validated and destroyed the new list is created
        {
            // Both callbacks resolve the pending edits before asking for delete confirmation. One
            // saves and hides the validate button; the other restores and resets the view. No
            // deletion happens without the second popup.
            ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Step_Title",
                                                     "INTERNALM3PSYSAZA_Message_Popup_Step_Message",
                                                     new Callback(()=> 
                                                     { ControlerEditor.Instance.SaveCurrentPOI();
                                                         ViewEditor.Instance.HideValidateButton();
                                                         AskConfimationDeletePOi(step);
                                                     }),
                                                     new Callback(() => {
                                                         ControlerEditor.Instance.RestoreCurrentPoi();
                                                         ViewEditor.Instance.ResetView();//restore button position
                                                         AskConfimationDeletePOi(step);
                                                     }),
                                                "INTERNALM3PSYSAZA_CancelModifications",
                                                "INTERNALM3PSYSAZA_OKValider");
        }
        else
        {
            AskConfimationDeletePOi(step);
        }
    }
    /// <summary>
    /// Only the first callback deletes; the other is null. The index is looked up when the user
    /// confirms and is passed to DeletePoi together with the id.
    /// </summary>
    private void AskConfimationDeletePOi(StepFooterViewElement step)
    {
        ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Remove_Step_Title",
                                                    "INTERNALM3PSYSAZA_Message_Popup_Remove_Step_Message",
                                                    new Callback(() =>
                                                    {
                                                        int indexPoi = _steps.IndexOf(step);
                                                        ControlerEditor.Instance.DeletePoi(step.Id, indexPoi);

                                                    }),
                                                    null,
                                                    "INTERNALM3PSYSAZA_Cancel",
                                                    "INTERNALM3PSYSAZA_OKValider");
    }
    /// <summary>
    /// Turns the clicked element's list index into the position handed to the controller by adding
    /// 2: the element at index 0 gives 2, and index 3 gives 5.
    /// </summary>
    public void AddStepElement(StepFooterViewElement step)
    {
        int stepIndex = _steps.IndexOf(step) + 2;
        AddStepElement(stepIndex);       
    }

    /// <summary>
    /// Every path opens the Description panel before the controller creates the POI at stepIndex.
    /// With pending user edits, the popup first saves them or resets the current POI.
    /// </summary>
    public void AddStepElement(int stepIndex)
    {
        if (ViewEditor.Instance.HasAPropertyManagerPanelModifiedByUser())
        {
            //The modification panel before saves all the modified data and creates step, opening the description panel recreates the step correctly
            ViewEditor.Instance.ShowMessagePopup("INTERNALM3PSYSAZA_Message_Popup_Step_Title",
                                                    "INTERNALM3PSYSAZA_Message_Popup_Step_Message",
                                                    new Callback(() => { ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
                                                        ControlerEditor.Instance.SaveCurrentPoiAndAddNewPoiAtPosition(stepIndex); }),
                                                    new Callback(() => {
                                                        ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
                                                        ControlerEditor.Instance.ResetCurrentPoiAndCreateNewPoiAtPosition(stepIndex);
                                                    }),
                                                "INTERNALM3PSYSAZA_CancelModifications",
                                                "INTERNALM3PSYSAZA_OKValider");
        }
        else
        {
            ViewEditor.Instance.OpenPropertyManagerPanel(PropertyManagerViewEditor.Panel.Description);
            ControlerEditor.Instance.CreateNewPoiAtPosition(stepIndex);
        }
    }

    /// <summary>
    /// Setting offsetMin puts the left edge at the tree view width plus 20 and changes sizeDelta as
    /// a side effect. Reassigning the cached sizeDelta afterwards gives the buttons back their
    /// Awake size.
    /// </summary>
    public void MoveDeplierFooterWithTreeView(float widthTreeView)
    {
        _deplierFooter.GetComponent<RectTransform>().offsetMin = new Vector2(widthTreeView + 20, 0);
        _replierFooter.GetComponent<RectTransform>().offsetMin = new Vector2(widthTreeView + 20, 0);
        _deplierFooter.GetComponent<RectTransform>().sizeDelta = _sizeDeplierReplierButtons;
        _replierFooter.GetComponent<RectTransform>().sizeDelta = _sizeDeplierReplierButtons;
    }

    public void OnClickLeftArrow()
    {
        MoveScrollBar(-1);
    }

    public void OnClickRightArrow()
    {
        MoveScrollBar(1);
    }

    /// <summary>
    /// Move scroll bar to the left or right
    /// </summary>
    /// <param name="direction">-1 for left, 1 for right</param>
    private void MoveScrollBar(int direction)
    {
        // With no steps there is nothing to scroll and no first step to measure, so the call does
        // nothing.
        if (_steps.Count > 0)
        {
            float maskWidth = _scrollBar.GetComponent<RectTransform>().rect.width;

            int stepsNumber = _steps.Count;

            float stepPlusSpacingWidth = _steps[0].GetComponent<RectTransform>().rect.width + _listelement.GetComponent<HorizontalLayoutGroup>().spacing;
            float listelementWidth = _listelement.GetComponent<RectTransform>().rect.width;

            // Visible slot count, as in MoveScrollRectToCurrentStep; its floor is the number of
            // whole steps used as one page.
            float stepsNumberForMaskWidth = maskWidth / stepPlusSpacingWidth;
            int floorStepsNumberForMask = Mathf.FloorToInt(stepsNumberForMaskWidth);

            if (direction == -1)
            {
                // Index of the first visible step: value*(listWidth/slot - visible). With 10
                // steps, 3 visible and value 1, this is 7. Since 7 > 3, the rect moves back one
                // page to (7-3)/10 = 0.4; a position of 3 or less goes straight to 0.
                int stepPositionInScrollRect = Mathf.FloorToInt(_scrollBar.value * listelementWidth / stepPlusSpacingWidth - (_scrollBar.value * stepsNumberForMaskWidth));
                stepPositionInScrollRect = Mathf.Max(stepPositionInScrollRect, 0);

                if (stepPositionInScrollRect > floorStepsNumberForMask)
                {
                    MoveScrollBarToValue((stepPositionInScrollRect - floorStepsNumberForMask) / (float)stepsNumber);
                }
                else
                {
                    MoveScrollBarToValue(0);
                }
            }
            else
            {
                // Index just past the last visible step, which is 3 with value 0 in the same
                // example. Since 3+3 < 10, the rect moves to (3+1.5)/10 = 0.45. Once one more page
                // would reach the end, it goes to 1 instead.
                int stepPositionInScrollRect = Mathf.FloorToInt(_scrollBar.value * listelementWidth / stepPlusSpacingWidth - (_scrollBar.value * stepsNumberForMaskWidth) + stepsNumberForMaskWidth);
                stepPositionInScrollRect = Mathf.Min(stepPositionInScrollRect, stepsNumber);
                
                if (stepPositionInScrollRect + floorStepsNumberForMask < stepsNumber)
                {
                    MoveScrollBarToValue((stepPositionInScrollRect + stepsNumberForMaskWidth/2) / stepsNumber);
                }
                else
                {
                    MoveScrollBarToValue(1);
                }
            }
        }
    }

    /// <summary>
    /// Animates the ScrollRect's horizontal normalized position to value over 0.2 seconds with an
    /// InOutCubic ease instead of jumping.
    /// </summary>
    private void MoveScrollBarToValue(float value) 
    { 
        _scrollRect.DOHorizontalNormalizedPos(value, 0.2f) // time
                    .SetAs(new TweenParams().SetEase(Ease.InOutCubic));
    }

    /// <summary>
    /// change the interactable propertie of arrow if the scroll bar is on the side (min or max)
    /// </summary>
    public void UpdateArrows()
    {
        // A Scrollbar.size below 1 means the content is wider than the visible area. At size 1
        // nothing can scroll, and both arrows end up disabled in every branch. Only values of
        // exactly 0 or 1 count as the ends.
        if (_scrollBar.value == 0)
        {
            _leftArrow.interactable = false;
            if (_scrollBar.size < 1)
            {
                _rightArrow.interactable = true;
            }
            else
            {
                _rightArrow.interactable = false;
            }
        }
        else if (_scrollBar.value == 1)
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

}
/// <summary>
/// One step button. InitStepElement copies the POI id and name, makes the name the GameObject name
/// as well, and stores the owning footer. The click, delete and add handlers forward to that
/// footer, so InitStepElement must run first.
/// </summary>
public class StepFooterViewElement : MonoBehaviour
{
    private string _id;
    [SerializeField]
    private TMPro.TextMeshProUGUI Text;
    [SerializeField]
    private Image BackgroundStepCurrent;
    StepFooterViewEditor _stepFooterViewEditor;

    /// <summary>
    /// The POI id this element stands for, used by the footer to find elements and to load, delete
    /// or save POIs.
    /// </summary>
    public string Id => _id;

    public void InitStepElement(ModelScenePOI poi, StepFooterViewEditor stepViewEditor)
    {
        _stepFooterViewEditor = stepViewEditor;
        _id = poi.m_id;
        Text.text = poi._name;
        gameObject.name = poi._name;
    }

    public void OnClickStepElement()
    {
        _stepFooterViewEditor.ClickOnStep(this);
    }

    public void ShowHideColoredBackground(bool show)
    {
        BackgroundStepCurrent.enabled = show;
    }

    public void OnDeleteStepElement()
    {
        _stepFooterViewEditor.DeleteStepElement(this);
    }

    public void OnAddStepElement()
    {
        _stepFooterViewEditor.AddStepElement(this);
    }

}
