/*
 * Opens and closes a panel by playing the Animator states "Opening" and "Closing", with a dark
 * background shown behind it while it is open.
 */
using UnityEngine;
using DG.Tweening;

public class PremiumPageViewGenerate : MonoBehaviour
{
    private Animator _animator;
    [SerializeField]
    private GameObject _darkBackground;

    private void Awake()
    {
        _animator = this.gameObject.GetComponent<Animator>();    
    }

    #region Open Close Panel
    public void OnClickOpenPanel()
    {
        this.gameObject.SetActive(true);
        _animator.Play("Opening");
        _darkBackground.SetActive(true);
    }

    public void OnClickClosePanel()
    {
        _animator.Play("Closing");
    }

    /// <summary>
    /// Nothing in this class calls it, so after Closing plays, the panel and background stay active
    /// until it runs.
    /// </summary>
    private void OnClosingAnimationEnd()
    {
        _darkBackground.SetActive(false);
        this.gameObject.SetActive(false);
    }
    #endregion
}
