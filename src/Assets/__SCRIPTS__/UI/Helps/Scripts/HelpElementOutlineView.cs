using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represent a outline with flashing effect
/// </summary>
[RequireComponent(typeof(Image))]
public class HelpElementOutlineView : MonoBehaviour
{
    #region private serialized fields
    /// <summary>
    /// Start color of the outline
    /// </summary>
    [SerializeField]
    private Color _startColor = new Color(0f, 0.466f, 0.8f, 1f);

    /// <summary>
    /// End color of the outline
    /// </summary>
    [SerializeField]
    private Color _endColor = new Color(0f, 0.466f, 0.8f, 0f);

    /// <summary>
    /// Index of the element on the list of the HelpPopup
    /// </summary>
    [SerializeField]
    private int _appearIndex = 0;
    #endregion

    #region private fields
    private Image _image;
    private Tweener _tweener;
    #endregion
    #region mono
    private void Awake()
    {
        _image = this.GetComponent<Image>();
        // Registered in Awake, so an outline whose object has never been active receives no
        // broadcasts.
        Messenger.AddListener<bool, int>("_SHOW_HIDE_HELP_ELEMENT_INDEX_", ShowHideOutlineForIndex);
    }
    private void OnDestroy()
    {
        // Exceptions from removal are swallowed so that destruction goes on.
        try
        {
            Messenger.RemoveListener<bool, int>("_SHOW_HIDE_HELP_ELEMENT_INDEX_", ShowHideOutlineForIndex);
        }
        catch (System.Exception)
        {
        }
    }
    #endregion

    /// <summary>
    /// Show or hide the glow effect of the outline for the its specified index
    /// </summary>
    /// <param name="show"></param>
    /// <param name="index"></param>
    public void ShowHideOutlineForIndex(bool show, int index)
    {
        // HelpPopupView sends the page index + 1, so _appearIndex 1 matches the first help page.
        // That class never sends 0.
        if (index == _appearIndex)
        {
            if (show)
            {
                _image.color = _startColor;
                _image.enabled = true;
                // Fades from start to end color over one second and back again, looping until
                // killed.
                _tweener = _image.DOColor(_endColor, 1).SetLoops(-1, LoopType.Yoyo);
                _tweener.Play();
            }
            else
            {
                _image.enabled = false;
                if (_tweener != null)
                {
                    _tweener.Kill();
                }
            }
        }
    }
}
