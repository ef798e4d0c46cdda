/*
 * A header-menu button component that turns a target GameObject on and off. It keeps an optional
 * sub-panel, tooltip and icon in step with that target's active flag. Show, Hide and ShowHide each
 * set the target first and then sync the sub-panel, the tooltip and the icon, in that order. Each
 * of those three reads the target's activeSelf, so the target must be assigned before any call.
 * Inspector flags decide which optional references are touched. ShowGameObjectForSeconds runs
 * show, then a wait, then hide, as a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script need to be in a prefab button on the MainMenuHeader 
/// And you fil the class attributes in inspectors with correct variables.
/// “A script must define a ShowGameObject() , HideGameObject() , and ShowhideGameObject() function" – The object you pass to the script must have those functions.
/// </summary>
public class UIBasicButtonHeaderMenuExternalViewer : MonoBehaviour
{
    /// <summary>
    /// The activeSelf of this object is the single state that the icon, tooltip and sub-panel
    /// handlers read.
    /// </summary>
    [Tooltip("This is the game obejct to show we click on this button")]
    [SerializeField] protected GameObject _targetSelectGameObject;
    [SerializeField] private bool _isGroupButton;
    [SerializeField] private bool _isIndependantButton;
    [SerializeField] private bool _isNeedChangeIcon;
    [ConditionalHide("_isNeedChangeIcon", true)]
    [SerializeField] private Image _targetImage;
    [ConditionalHide("_isNeedChangeIcon", true)]
    [SerializeField] private Sprite _iconOnBasic;
    [ConditionalHide("_isNeedChangeIcon", true)]
    [SerializeField] private Sprite _iconOnClick;
    [SerializeField] private bool _hasSubPanel;
    [ConditionalHide("_hasSubPanel", true)]
    [SerializeField] protected GameObject _subPanelGameObject;
    /// <summary>
    /// A tooltip is driven by ToolTipsHandler only when this flag is on and the text-change flag
    /// below is off.
    /// </summary>
    [SerializeField] private bool _isNeedToolTips;
    [ConditionalHide("_isNeedToolTips", true)]
    [SerializeField] private ShowHideUIOnMouseOver _toolTipGameObject;
    [SerializeField] private bool _isNeedTextToolTipsChange;
    [ConditionalHide("_isNeedTextToolTipsChange", true)]
    [SerializeField] private string _firstId;
    [ConditionalHide("_isNeedTextToolTipsChange", true)]
    [SerializeField] private string _secondId;
    
    public bool IsGroupButton { get => _isGroupButton; }
    public bool HasSubPanel { get => _hasSubPanel; }
    public bool IsIndependantButton { get => _isIndependantButton; set => _isIndependantButton = value; }
    
    public void ShowGameObject()
    {
        _targetSelectGameObject.SetActive(true);
        // The new activeSelf is passed through, so the sub-panel always ends in the same state as
        // the target.
        ShowHideSubPanelWithParam(_targetSelectGameObject.activeSelf);
        ToolTipsHandler();
        HandlerChangeIcon();
    }
    public void HideGameObject()
    {
        _targetSelectGameObject.SetActive(false);
        ShowHideSubPanelWithParam(_targetSelectGameObject.activeSelf);
        ToolTipsHandler();
        HandlerChangeIcon();
    }
    public void ShowHideGameObject()
    {
        // This toggles the target. For example, an active target becomes inactive, so the
        // sub-panel is hidden, the tooltip is forced shown and the icon goes back to _iconOnBasic.
        _targetSelectGameObject.SetActive(!_targetSelectGameObject.activeSelf);
        ShowHideSubPanelWithParam(_targetSelectGameObject.activeSelf);
        ToolTipsHandler();
        HandlerChangeIcon();
    }

    public bool GetGameObjectState()
    {
        return _targetSelectGameObject.activeSelf;
    }

    public Button GetButtonComponent()
    {
        return gameObject.GetComponent<Button>();
    }
    /// <summary>
    /// Only the target is activated here; the sub-panel, tooltip and icon are left as they were.
    /// </summary>
    public void ForceShowGameObjectFirstInstance()
    {
        _targetSelectGameObject.SetActive(true);
    }

    /// <summary>
    /// This sets the target from a stored flag and syncs the tooltip and icon, but it leaves the
    /// sub-panel untouched.
    /// </summary>
    public void ShowGameObjectPlayerPrefHandler(bool isActif)
    {
        _targetSelectGameObject.SetActive(isActif);
        ToolTipsHandler();
        HandlerChangeIcon();
    }

    /// <summary>
    /// When icon changes are enabled, an active target shows _iconOnClick and an inactive one shows
    /// _iconOnBasic.
    /// </summary>
    public void HandlerChangeIcon()
    {
        if (_isNeedChangeIcon)
        {
            if (GetGameObjectState())//Click
            {
                _targetImage.sprite = _iconOnClick;
            }
            else
            {
                _targetImage.sprite = _iconOnBasic;
            }
        }
    }

    /// <summary>
    /// Unlike HandlerChangeIcon, this method and ChangeIconToOnClick ignore _isNeedChangeIcon, so
    /// _targetImage must be set whenever they are called.
    /// </summary>
    public void ChangeIconToBasic()
    {
        _targetImage.sprite = _iconOnBasic;
    }

    public void ChangeIconToOnClick()
    {
        _targetImage.sprite = _iconOnClick;
    }

    public void ShowSubPanel()
    {
        _subPanelGameObject.SetActive(true);
    }

    public void HideSubPanel()
    {
        _subPanelGameObject.SetActive(false);
    }


    /// <summary>
    /// While the target is active, the tooltip is hidden and marked to show only when the toggle is
    /// disabled. While it is inactive, the tooltip is forced visible and that mark is cleared. The
    /// whole step is skipped when text-change mode is on.
    /// </summary>
    public void ToolTipsHandler()
    {
        if (_isNeedToolTips && !_isNeedTextToolTipsChange)
        {
            if (GetGameObjectState())
            {
                _toolTipGameObject.ForceToHideToolTip();
                _toolTipGameObject.showOnlyWhenToggleDisable = true;
            }
            else
            {
                _toolTipGameObject.ForceToShowToolTip();
                _toolTipGameObject.showOnlyWhenToggleDisable = false;
            }
        }
    }

    public void ShowHideSubPanelWithParam(bool isActive)
    {
        if (_hasSubPanel)
        {
            _subPanelGameObject.SetActive(isActive);
        }
    }
    /// <summary>
    /// True selects _firstId and false selects _secondId. The chosen id goes to the TooltipView on
    /// the tooltip's soToHide object. This method does not check _isNeedToolTips.
    /// </summary>
    public virtual void ChangeTextToolTips(bool isFirstIdNeed)
    {
        if (isFirstIdNeed)
        {
            _toolTipGameObject.soToHide.GetComponent<TooltipView>().ChangeIDTextToolTips(_firstId);
        }
        else
        {
            _toolTipGameObject.soToHide.GetComponent<TooltipView>().ChangeIDTextToolTips(_secondId);
        }
    }

    /// <summary>
    /// This base version does nothing; subclasses may override it to receive an object.
    /// </summary>
    public virtual void SetScriptClass<T>(T myScript)
    {

    }
    /// <summary>
    /// This must be run through StartCoroutine. It shows the target, waits the given time in scaled
    /// seconds, then hides it. For example, 0.1 keeps the target, sub-panel and click icon on for
    /// about a tenth of a second.
    /// </summary>
    public IEnumerator ShowGameObjectForSeconds(float time)
    {
        ShowGameObject();
        yield return new WaitForSeconds(time);
        HideGameObject();
    }


}
