/*
 * Builds and keeps in sync the render header panel's buttons. On Start it gathers the button
 * components under the main button parent and under three sub-panel parents, gives each one a
 * reference back to this panel, and files them into the inherited main list or one of three
 * private lists. It then marks the current reflection and ground choices and the shadow toggle
 * from My3DplayerManager's stored styling, and enables the first and last display-render buttons
 * only when the model has edges. SetButtonState runs again on every player-pref/UI reset through
 * CommonCallbacks; it is registered in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class UIRenderPanelHeaderMenuExternalViewer : UIBasicPanelHeaderMenuExternalViewer
{
    /// <summary>
    /// Filled in Start in GetComponentsInChildren order, which follows the hierarchy, so a button's
    /// position in the scene decides which list index, and so which styling value, selects it.
    /// </summary>
    private List<UIButtonRenderHeaderMenuExternalViewer> _listButtonSubPanelDisplayRender = new List<UIButtonRenderHeaderMenuExternalViewer>();
    private List<UIButtonRenderHeaderMenuExternalViewer> _listButtonSubPanelReflection = new List<UIButtonRenderHeaderMenuExternalViewer>();
    private List<UIButtonRenderHeaderMenuExternalViewer> _listButtonSubPanelGround = new List<UIButtonRenderHeaderMenuExternalViewer>();

    [SerializeField] private GameObject _parenSubPanelDisplayRender;
    [SerializeField] private GameObject _parenSubPanelReflection;
    [SerializeField] private GameObject _parenSubPanelGround;
    [SerializeField] private UIButtonRenderHeaderMenuExternalViewer _parentShadowButton;

    /// <summary>
    /// Returns a new list on each call, so callers can change the returned list without touching
    /// the field; the cast only widens each element to the base button type.
    /// </summary>
    public List<UIBasicButtonHeaderMenuExternalViewer> ListButtonSubPanelDisplayRenderCast()
    {
        return _listButtonSubPanelDisplayRender.Cast<UIBasicButtonHeaderMenuExternalViewer>().ToList();
    }

    public List<UIBasicButtonHeaderMenuExternalViewer> ListButtonSubPanelReflectionCast()
    {
        return _listButtonSubPanelReflection.Cast<UIBasicButtonHeaderMenuExternalViewer>().ToList();
    }

    public List<UIBasicButtonHeaderMenuExternalViewer> ListButtonSubPanelGroundCast()
    {
        return _listButtonSubPanelGround.Cast<UIBasicButtonHeaderMenuExternalViewer>().ToList();
    }

    public UIBasicButtonHeaderMenuExternalViewer ShadowButton()
    {
        return _parentShadowButton;
    }

    /// <summary>
    /// Order matters: the lists must be filled before SetButtonState and
    /// SetButtonInteractabilityDisplayStyling index into them.
    /// </summary>
    private void Start()
    {
        GetAllChildrenButtonRender();
        GetAllChildrenSubPanelDisplayRender();
        GetAllChildrenSubPanelReflection();
        GetAllChildrenSubPanelGround();
        SetButtonState();
        SetButtonInteractabilityDisplayStyling();

        // The same method is passed with true here and with false in OnDestroy, pairing the
        // registration with its removal so a destroyed panel is not called back on reset.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetButtonState, true);
    }

    private void GetAllChildrenButtonRender()
    {
        // GetComponentsInChildren also returns a matching component on the parent object itself
        // and, by default, skips inactive children.
        UIButtonRenderHeaderMenuExternalViewer[] buttonRendersHeaderMenuExternalViewer = _parentButtonPanelBasic.GetComponentsInChildren<UIButtonRenderHeaderMenuExternalViewer>();
        foreach (UIButtonRenderHeaderMenuExternalViewer buttonRenderHeaderMenuExternalViewer in buttonRendersHeaderMenuExternalViewer)
        {
            buttonRenderHeaderMenuExternalViewer.SetUIRenderPanelHeaderMenuExternalViewer(this);
            _listBasicButtonPanel.Add(buttonRenderHeaderMenuExternalViewer);
        }
    }

    private void GetAllChildrenSubPanelDisplayRender()
    {
        UIButtonRenderHeaderMenuExternalViewer[] buttonRendersHeaderMenuExternalViewer = _parenSubPanelDisplayRender.GetComponentsInChildren<UIButtonRenderHeaderMenuExternalViewer>();
        foreach (UIButtonRenderHeaderMenuExternalViewer buttonRenderHeaderMenuExternalViewer in buttonRendersHeaderMenuExternalViewer)
        {
            buttonRenderHeaderMenuExternalViewer.SetUIRenderPanelHeaderMenuExternalViewer(this);
            _listButtonSubPanelDisplayRender.Add(buttonRenderHeaderMenuExternalViewer);
        }
    }

    private void GetAllChildrenSubPanelReflection()
    {
        UIButtonRenderHeaderMenuExternalViewer[] buttonRendersHeaderMenuExternalViewer = _parenSubPanelReflection.GetComponentsInChildren<UIButtonRenderHeaderMenuExternalViewer>();
        foreach (UIButtonRenderHeaderMenuExternalViewer buttonRenderHeaderMenuExternalViewer in buttonRendersHeaderMenuExternalViewer)
        {
            buttonRenderHeaderMenuExternalViewer.SetUIRenderPanelHeaderMenuExternalViewer(this);
            _listButtonSubPanelReflection.Add(buttonRenderHeaderMenuExternalViewer);
        }
    }

    private void GetAllChildrenSubPanelGround()
    {
        UIButtonRenderHeaderMenuExternalViewer[] buttonRendersHeaderMenuExternalViewer = _parenSubPanelGround.GetComponentsInChildren<UIButtonRenderHeaderMenuExternalViewer>();
        foreach (UIButtonRenderHeaderMenuExternalViewer buttonRenderHeaderMenuExternalViewer in buttonRendersHeaderMenuExternalViewer)
        {
            buttonRenderHeaderMenuExternalViewer.SetUIRenderPanelHeaderMenuExternalViewer(this);
            _listButtonSubPanelGround.Add(buttonRenderHeaderMenuExternalViewer);
        }
    }

    private void SetButtonState()
    {
        // Styling values are read as 1-based: a ReflectionProbeStyling of 1 selects list index 0
        // and 2 selects index 1, so every value must lie between 1 and the button count. The
        // matching button is shown and made non-interactable so the active choice cannot be picked
        // again.
        ListButtonSubPanelReflectionCast()[(int)My3DplayerManager.Instance.ReflectionProbeStyling - 1].ForceShowGameObjectFirstInstance();
        ListButtonSubPanelReflectionCast()[(int)My3DplayerManager.Instance.ReflectionProbeStyling - 1].GetButtonComponent().interactable = false;

        // Same 1-based mapping, applied to the ground buttons.
        ListButtonSubPanelGroundCast()[(int)My3DplayerManager.Instance.GroundStyling - 1].ForceShowGameObjectFirstInstance();
        ListButtonSubPanelGroundCast()[(int)My3DplayerManager.Instance.GroundStyling - 1].GetButtonComponent().interactable = false;

        // The shadow button shows its active state only when ShadowStyling is On.
        ShadowButton().ShowGameObjectPlayerPrefHandler(My3DplayerManager.Instance.ShadowStyling == ShadowStyling.On ? true : false);
    }

    private void SetButtonInteractabilityDisplayStyling()
    {
        // Requires at least one display-render button; with exactly one, the first and last
        // indices refer to the same button. Buttons in between keep whatever interactability they
        // already had.
        ListButtonSubPanelDisplayRenderCast()[0].GetButtonComponent().interactable = AbstractControler.AbstractInstance.HasModelEdges;
        ListButtonSubPanelDisplayRenderCast()[ListButtonSubPanelDisplayRenderCast().Count - 1].GetButtonComponent().interactable = AbstractControler.AbstractInstance.HasModelEdges;
    }
    private void OnDestroy()
    {
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetButtonState, false);
    }
}
