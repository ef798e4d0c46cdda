/*
 * A base header MonoBehaviour holds logo and tooltip references for subclasses. On Start it moves
 * the tooltip object through Utils.SetAsLastSiblingOfMainCanvas.
 */
using UnityEngine;


/// <summary>
/// Concrete Class of Header
/// </summary>
public class HeaderBasicComponent : MonoBehaviour
{
    #region const

    #endregion

    #region Inspector Variables

    [SerializeField]
    protected GameObject _logoM3DV;
    [SerializeField]
    protected GameObject _logoMVRV;
    [SerializeField]
    protected GameObject _parentLogo;
    [SerializeField]
    protected GameObject _toolTips;
    [SerializeField]
    protected ShowHideUIOnMouseOver _showHideUIOnMouseOverComponentLogoToolTips;
    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Subclasses that override Start need to call base.Start() to keep the tooltip placement.
    /// </summary>
    protected virtual void Start()
    {
        Utils.SetAsLastSiblingOfMainCanvas(_toolTips, new Vector2(290, -100));
    }
    #endregion

    #region public Functions
    /// <summary>
    /// The empty virtual method gives subclasses a click hook for the logo.
    /// </summary>
    public virtual void OnClickOnLogo()
    {

    }
    #endregion
    #region Private And Protected Functions
    #endregion
}
