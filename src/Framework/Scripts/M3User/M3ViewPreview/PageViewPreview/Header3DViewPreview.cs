/*
 * Shows a sequence header with its localized title, a step-segmented progress bar, a home button
 * and a demo-mode indicator. Init sets the title and step count and builds the separators.
 * UpdateHeaderWithIndexPoi must then be called on each step change, since it both recolors the
 * separators and stores the step that SetProgressBarValue uses to place the fill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class Header3DViewPreview : AbstractWindowView
{
    [SerializeField] private GameObject _homeButton;
    [SerializeField] private RectTransform _titlePanelRect;
    [SerializeField] private LanguageText _title;
    [SerializeField] private Image _progressBar;
    [SerializeField] private Image _separatorProgressBar;
    [SerializeField] private Transform _separatorContainer;
    [SerializeField] private Image _background;
    [SerializeField] private GameObject _demoModeInfo;
    [SerializeField] private Color pastStepColor = Color.white;
    [SerializeField] private Color nextStepColor = Color.black;

    private List<Image> _separators = new List<Image>();
    private int _nbTotalPoi;
    private int _currentStep;
    private bool _startStateHomeButton = true;
    protected override void Start()
    {
        float width = this.GetComponent<RectTransform>().rect.width;
        // Removes 500 units of fixed side space (230, 230 and 40): a width of 1200 leaves 700, so
        // the title panel spans -350 to 350 around its anchor.
        width = width - 230 - 230 - 40;
        this._titlePanelRect.offsetMax = new Vector2(width / 2, this._titlePanelRect.offsetMax.y);
        this._titlePanelRect.offsetMin = new Vector2(-width / 2, this._titlePanelRect.offsetMin.y);
    }

    void OnDestroy()
    {

    }

    public void Init(string sequenceId, List<ModelScenePOI> pois)
    {
        this._nbTotalPoi = pois.Count;
        _title.ChangeLanguageText("STex" + sequenceId);
        this.InitSeparatorsProgressBar(pois.Count);
        this._startStateHomeButton = this._homeButton.activeSelf;
    }

    public void UpdateHeaderWithIndexPoi(int indexPoi = 0)
    {
        this.UpdateProgressBarSeparator(indexPoi);
        // Stored after recoloring; SetProgressBarValue reads it.
        this._currentStep = indexPoi;
    }

    public override float HeightWindow
    {
        get
        {
            // Reduces to height × scaleY / canvas ratio: height 100, scale 1.5 and ratio 1 give
            // 150.
            return this._background.GetComponent<RectTransform>().rect.height + (this._background.GetComponent<RectTransform>().rect.height * (this.transform.GetComponent<RectTransform>().localScale.y / (AbstractView.AbstractInstance.GetRatioCanvasScale()) - 1));
        }
    }
    void InitSeparatorsProgressBar(int nbStep)
    {
        if (this._separators.Count == 0)
        {
            this._separators.Add(this._separatorProgressBar);
        }
        // Separator 0 is the transparent template. Clones fill the list up to nbStep entries, and
        // extras from earlier calls are hidden rather than destroyed.
        this._separators[0].color = new Color(0, 0, 0, 0);

        if (nbStep + 1 > this._separators.Count)
        {
            for (int i = this._separators.Count; i < nbStep; i++)
            {
                this._separators.Add(Instantiate(this._separators[0], this._separatorContainer));
            }
        }

        for (int i = 1; i < this._separators.Count; i++)
        {
            this._separators[i].color = this.nextStepColor;
            if (i < nbStep)
            {
                this._separators[i].enabled = true;
            }
            else
            {
                this._separators[i].enabled = false;
            }
        }
    }

    void UpdateProgressBarSeparator(int currentStep)
    {
        for (int i = 1; i < this._separators.Count; i++)
        {
            // Separators 1 to currentStep take the past color, while index 0 stays transparent.
            if (i < currentStep + 1)
            {
                this._separators[i].color = this.pastStepColor;
            }
            else
            {
                this._separators[i].color = this.nextStepColor;
            }
        }
    }

    public void SetProgressBarValue(float value)
    {
       // Fill is (step + value) / total: step 1 of 4 with value 0.5 gives 0.375.
       _progressBar.fillAmount = _currentStep / (float) _nbTotalPoi + value / _nbTotalPoi;
    }

    public void OnClickOnOptionsButton()
    {
        AbstractView.AbstractInstance.ShowOptionsPopup();
    }

    public void ShowHideHomeButton(bool show = true)
    {
        this._homeButton.SetActive(show);
    }

    public void OnClickOnHomeButton()
    {
        // Only broadcasts the message, with no arguments; the header itself changes nothing.
        Messenger.Broadcast("_ON_CLICK_HOME_BUTTON_VIEW_PREVIEW_PAGE");
    }

    public void UpdateSlideShowStateInfo(bool state)
    {
        _demoModeInfo.SetActive(state);
    }
}
