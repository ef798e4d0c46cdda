/*
 * Routes clicks from the render header menu's buttons to the external viewer. Each handler first
 * hands itself and one of the parent panel's button lists to that panel, and some then pass a
 * styling value or a settings page to the ViewExternalViewer singleton. The parent panel is the
 * only state held here. It must be supplied through SetUIRenderPanelHeaderMenuExternalViewer
 * before any handler runs, because every handler dereferences it. Top-level buttons use
 * ListBasicButtonPanel, while the render, reflection and ground choices use their own sub-panel
 * lists and also call StopInteractibilityCurrentButtonOfSubPanel on that same list.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every handler passes this to the parent panel, so the instance whose handler is invoked is the
/// one the panel receives.
/// </summary>
public class UIButtonRenderHeaderMenuExternalViewer : UIBasicButtonHeaderMenuExternalViewer
{
    /// <summary>
    /// Owning panel that supplies every button list used below; it stays null until set, and any
    /// OnClick handler invoked before then throws NullReferenceException.
    /// </summary>
    private UIRenderPanelHeaderMenuExternalViewer _parentUIRenderPanelHeaderMenuExternalViewer;

    /// <summary>
    /// Stores the owning panel reference; a later call replaces it, so the button reports to
    /// whichever panel was set last.
    /// </summary>
    public void SetUIRenderPanelHeaderMenuExternalViewer(UIRenderPanelHeaderMenuExternalViewer UICameraPanelHeaderMenuExternalViewer)
    {
        _parentUIRenderPanelHeaderMenuExternalViewer = UICameraPanelHeaderMenuExternalViewer;
    }

    public void OnClickOrtho_Perspect()
    {
        // Reports this button together with the top-level list; among the top-level handlers, only
        // this one and OnClickBackground go on to call the viewer.
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());

        // Opens the Cameras sub-panel of the settings menu only after the panel has received this
        // button and list.
        ViewExternalViewer.Instance.OpenSettingsMenuPageSubPanel(SettingsMenuExternalView.ExternalSettingPagePanel.Cameras);
    }

    /// <summary>
    /// This handler and the following top-level ones up to OnClickDepthOfField only update the
    /// panel with the basic button list and make no viewer call.
    /// </summary>
    public void OnClickDisplayRender()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickShadow()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickReflection()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickGround()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickAmbiantOcclusion()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickDepthOfField()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());
    }

    public void OnClickBackground()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListBasicButtonPanel());

        // Opens the Environment sub-panel rather than Cameras; otherwise this matches
        // OnClickOrtho_Perspect.
        ViewExternalViewer.Instance.OpenSettingsMenuPageSubPanel(SettingsMenuExternalView.ExternalSettingPagePanel.Environment);
    }

    /// <summary>
    /// Display-render choice: both panel calls receive this button and
    /// ListButtonSubPanelDisplayRenderCast, and only then does the viewer switch to shadow-and-edge
    /// rendering.
    /// </summary>
    public void OnClickRenderShadowEdge()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());
        // Runs after DisplayCurrentButtonOfCurrentPanel with the same list; each call fetches the
        // list from the parent again instead of reusing one local value.
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());

        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowAndEdge);
    }

    /// <summary>
    /// Same steps as OnClickRenderShadowEdge with RenderShadowOnly, plus one extra step that
    /// depends on whether the model has edges.
    /// </summary>
    public void OnClickRenderShadowOnly()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());

        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.RenderShadowOnly);

        // Queried after RenderHandler has already run; when it returns true, nothing further
        // happens here.
        if (ControlerExternalViewer.Instance.IsModelHasEdge() == false)
        {
            // Only in the no-edge case are this button and the display-render list also passed to
            // StopInteractibilityOtherButtonOfSubPanel, after the current-button call has been
            // made.
            _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityOtherButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());
        }
    }

    /// <summary>
    /// EdgeOnly has no edge check of its own, unlike OnClickRenderShadowOnly, so the other
    /// display-render buttons are not passed on here.
    /// </summary>
    public void OnClickRenderEdgeOnly()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelDisplayRenderCast());

        ViewExternalViewer.Instance.RenderHandler(DisplayStyling.EdgeOnly);
    }

    /// <summary>
    /// Reflection choices: the six handlers from here through OnClickNoReflection differ only in
    /// the ReflectionProbeStyling value (One to Five, or None), and all use
    /// ListButtonSubPanelReflectionCast for both panel calls.
    /// </summary>
    public void OnClickReflection1()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeOne);
    }

    public void OnClickReflection2()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeTwo);
    }

    public void OnClickReflection3()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeThree);
    }

    public void OnClickReflection4()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeFour);
    }

    public void OnClickReflection5()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeFive);
    }

    /// <summary>
    /// Same pattern as the numbered probes, passing ReflectionProbeNone to ReflectionProbeHandler.
    /// </summary>
    public void OnClickNoReflection()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelReflectionCast());

        ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeNone);
    }

    /// <summary>
    /// Ground choices follow the reflection pattern but use ListButtonSubPanelGroundCast and pass a
    /// GroundStyling value to GroundHandler.
    /// </summary>
    public void OnClickGroundVisible()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());

        ViewExternalViewer.Instance.GroundHandler(GroundStyling.GroundVisible);
    }

    public void OnClickGroundInvisible()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());

        ViewExternalViewer.Instance.GroundHandler(GroundStyling.GroundInvisible);
    }

    /// <summary>
    /// NoGround is the third ground value, alongside GroundVisible and GroundInvisible, and goes
    /// through the same two panel calls first.
    /// </summary>
    public void OnClickNoGround()
    {
        _parentUIRenderPanelHeaderMenuExternalViewer.DisplayCurrentButtonOfCurrentPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());
        _parentUIRenderPanelHeaderMenuExternalViewer.StopInteractibilityCurrentButtonOfSubPanel(this, _parentUIRenderPanelHeaderMenuExternalViewer.ListButtonSubPanelGroundCast());

        ViewExternalViewer.Instance.GroundHandler(GroundStyling.NoGround);
    }
}
