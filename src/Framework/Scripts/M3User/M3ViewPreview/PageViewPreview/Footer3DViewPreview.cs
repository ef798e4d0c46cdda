/*
 * Drives a 3D player footer that lists a scene's points of interest and tracks which one is
 * playing. Init tears down any previous list, builds one list element per POI from the prefab, and
 * records the step count. Each later UpdateFooterWithCurrentPoi call runs the inherited update and
 * then marks only the matching element as selected. The inherited abstract properties are all
 * answered with the PC set of serialized references, so inherited logic acts on those objects.
 * SetTextForCurrentPoi and UpdateMoreInfo extend inherited steps with a step counter and the
 * see-more/see-less labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Footer3DViewPreview : AbstractFooterViewPreview
{
    [SerializeField] private Animator _titlePCAnimator;
    [SerializeField] private LanguageText _titlePCLanguageText;
    [SerializeField] private LanguageText _nextTitlePCLanguageText;
    [SerializeField] private TextMeshProUGUI _InfoStepPCText;
    [SerializeField] private GameObject _PlayPCButton;
    [SerializeField] private GameObject _PausePCButton;
    [SerializeField] private GameObject _ReplayPCButton;
    [SerializeField] private Image _moreInfoPCImage;
    [SerializeField] private GameObject _PoiPrefab;
    [SerializeField] private Transform _poiListContainer;
    [SerializeField] private Animator _poiListAnimator;
    [SerializeField] private RectTransform _listPoiParentRectTransform;
    [SerializeField] private RectTransform _listPoiContentRectTransform;
    [SerializeField] private Image _progressBarImage;

    [SerializeField] private Animator _titleMobileAnimator;
    [SerializeField] private LanguageText _titleMobileLanguageText;
    [SerializeField] private LanguageText _nextTitleMobileLanguageText;
    [SerializeField] private TextMeshProUGUI _InfoStepMobileText;
    [SerializeField] private GameObject _PlayMobileButton;
    [SerializeField] private GameObject _PauseMobileButton;
    [SerializeField] private GameObject _ReplayMobileButton;
    [SerializeField] private Image _moreInfoMobileImage;
    [SerializeField] private GameObject _PoiMobilePrefab;
    [SerializeField] private Transform _poiListMobileContainer;
    [SerializeField] private Animator _poiListMobileAnimator;
    [SerializeField] private RectTransform _listPoiParentMobileRectTransform;
    [SerializeField] private RectTransform _listPoiContentMobileRectTransform;
    [SerializeField] private Image _progressBarMobileImage;

    [SerializeField] protected GameObject _seeMoreInfoText;
    [SerializeField] protected GameObject _seeLessInfoText;
    protected override Animator _titleAnimator
    {
        get { return _titlePCAnimator; }
    }
    protected override LanguageText _titleLanguageText
    {
        get { return _titlePCLanguageText; }
    }
    protected override LanguageText _nextTitleLanguageText
    {
        get { return _nextTitlePCLanguageText; }
    }
    protected override TextMeshProUGUI _InfoStepText
    {
        get { return _InfoStepPCText; }
    }
    protected override GameObject _PlayButton
    {
        get { return _PlayPCButton; }
    }
    protected override GameObject _PauseButton
    {
        get { return _PausePCButton; }
    }
    protected override GameObject _ReplayButton
    {
        get { return _ReplayPCButton; }
    }
    protected override Image _moreInfoImage
    {
        get { return _moreInfoPCImage; }
    }
    protected override Image _progressBarsImage
    {
        get { return _progressBarImage; }
    }

    /// <summary>
    /// Live list elements in step order, so index i matches the POI index passed to
    /// SelectPoiInListAsCurrent; rebuilt on every Init.
    /// </summary>
    List<PoiElementViewPreview> _poiList = new List<PoiElementViewPreview>();

    public override void Init(List<ModelScenePOI> pois)
    {
        ResetBlinkTweener();
        // The list is rebuilt before _totalStep is set, and the description flag is reset to
        // false, which UpdateMoreInfoButtons reads to show the see-more label.
        InstantiatePOIList(pois);
        _isOpenDescriptionFooter = false;
        _totalStep = pois.Count;
    }

    public override void UpdateFooterWithCurrentPoi(ModelScenePOI poi, int indexPoi, bool isPaused, bool isDone)
    {
        base.UpdateFooterWithCurrentPoi(poi, indexPoi, isPaused, isDone);

        SelectPoiInListAsCurrent(indexPoi);
    }

    protected override void SetTextForCurrentPoi(ModelScenePOI poi, int indexPoi)
    {
        // The incoming title is written into the next-title text only when it has no language ID
        // yet; otherwise its current ID is kept, and AnimateSwitchTextToNewPoi then performs the
        // switch.
        if (_nextTitleLanguageText.LanguageID == "")
        {
            _nextTitleLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOITitle());
        }
        AnimateSwitchTextToNewPoi(poi);

        // The step label is 1-based: indexPoi 2 with 5 steps gives the localized step word
        // followed by " 3/5".
        _InfoStepText.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " " + (indexPoi + 1).ToString() + "/" + _totalStep.ToString();
        _descriptionLanguageText.ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOIDescription());
    }

    public override void UpdateMoreInfo()
    {
        base.UpdateMoreInfo();
        // Runs after the inherited update so the labels reflect the flag value that update leaves.
        UpdateMoreInfoButtons();
    }

    protected void UpdateMoreInfoButtons()
    {
        // Exactly one of the two labels is active at a time.
        _seeLessInfoText.SetActive(_isOpenDescriptionFooter);
        _seeMoreInfoText.SetActive(!_isOpenDescriptionFooter);
    }

    public override void SetProgressBarValue(float value)
    {
        // The value is used directly as the whole fill, with no mapping into a per-step segment.
        _progressBarsImage.fillAmount = value;
    }

    void InstantiatePOIList(List<ModelScenePOI> pois)
    {
        //Delete Exisiting Pois
        DestroyExisitingPois();

        //Instantiate Poi
        if (pois != null && pois.Count > 0)
        {
            for (int i = 0; i < pois.Count; i++)
            {
                // Each element is parented under the list container in POI order; the first gets
                // true for its second InitPoi argument, and each gets its own index.
                GameObject g = Instantiate(_PoiPrefab, _poiListContainer);

                PoiElementViewPreview poi = g.GetComponent<PoiElementViewPreview>();
                poi.InitPoi(pois[i], i == 0, i);
                _poiList.Add(poi);
            }
        }
    }

    void DestroyExisitingPois()
    {
        if (_poiList != null && _poiList.Count > 0)
        {
            foreach (PoiElementViewPreview poi in _poiList)
            {
                // Unity destroys these at the end of the frame, but the list is cleared right
                // away, so new elements never mix with old ones.
                Destroy(poi.gameObject);
            }
        }

        _poiList.Clear();
    }

    void SelectPoiInListAsCurrent(int currentPoiIndex)
    {
        if (_poiList != null && _poiList.Count > 0)
        {
            for (int i = 0; i < _poiList.Count; i++)
            {
                // An index outside the list leaves every element unselected.
                _poiList[i].SelectUnSelectPoi(i == currentPoiIndex);
            }
        }
    }

    public void CheckHeightPOIList()
    {
        // First match the viewport to the content's full height, then cap it below.
        _listPoiParentRectTransform.sizeDelta = new Vector2(_listPoiParentRectTransform.sizeDelta.x, _listPoiContentRectTransform.sizeDelta.y);

        float ceil = (base.GetComponent<RectTransform>().sizeDelta.y-60f)+10f;//60 height of menu;10 margin of bottom scrollview

        // Example: an own height of 400 gives a cap of 350, so content 500 tall is cut to 350 and
        // content 200 tall stays 200. A cap of zero or less leaves the content height in place.
        if (ceil > 0 && ceil < _listPoiParentRectTransform.sizeDelta.y)
        {
            _listPoiParentRectTransform.sizeDelta = new Vector2(_listPoiParentRectTransform.sizeDelta.x, ceil);
        }

    }


    public void ClosePoiMenu()
    {
        // Only the PC list animator is triggered.
        _poiListAnimator.SetTrigger("Close");
    }



}
