/*
 * Opens and closes the tools side menu and switches between its annotation, measure, cutting,
 * exploded-view and move-component tabs, showing only the body of the selected tool. Both opening
 * and tab changes go through ChangeToolPanel, which starts the ruler module only for Ruler mode
 * and stops it for any other mode. Other views push data into the tool panels through this class:
 * ruler results go to the measure panel, slider values to the exploded panel and section settings
 * to the cross-section panel. The menu starts closed with only the plus button visible, and its
 * open state is kept in the inherited _isOpen flag.
 */
using UnityEngine;
using UnityEngine.UI;


public class ToolsMenuViewExternalViewer : AbstractWindowView
{
    #region Serialize Fields
    [SerializeField] private GameObject _toolsMenuContentGO;

    [Header("Tools Tabs")]
    [SerializeField] private Toggle _annotationTabsToggle;
    [SerializeField] private Toggle _measureTabsToggle;
    [SerializeField] private Toggle _cuttingTabsToggle;
    [SerializeField] private Toggle _explodeTabsToggle;
    [SerializeField] private Toggle _moveComponentTabsToggle;

    [Header("Tools Bodies")]
    [SerializeField] private GameObject _annotationBodyGO;
    [SerializeField] private GameObject _measureBodyGO;
    [SerializeField] private GameObject _cuttingBodyGO;
    [SerializeField] private GameObject _explodeBoyGO;
    [SerializeField] private GameObject _moveComponentBodyGO;

    [Header("Opening buttons")]
    [SerializeField] private GameObject _plusButtonGO;
    [SerializeField] private GameObject _lessButtonGO;
    
    [Header("Panel Scripts")]
    [SerializeField] private MeasureToolPanelViewExternalViewer _measureToolPanelViewExternalViewer;
    [SerializeField] private AnnotationToolPanelViewExternalViewer _annotationToolPanelViewExternalViewer;
    [SerializeField] private CrossSectionPanel _crossSectionPanel;
    [SerializeField] private ExplodedToolPanelViewExternalViewer _explodedToolPanelViewExternalViewer;
    [SerializeField] private MoveComponentToolPanelViewExternalViewer _moveComponentToolPanelViewExternalViewer;


    #endregion Serialize Fields End

    #region Unity Functions
    protected override void Start()
    {
        base.Start();
        // base.Start runs before the menu is forced into its closed state.
        InitUI();
    }
    #endregion Unity Functions

    #region Private Functions
    protected void InitUI()
    {
        // Closed state means minus button hidden, plus button shown and content hidden.
        // OpenToolsMenu and CloseToolsMenu switch these same three objects.
        _lessButtonGO.SetActive(false);
        _plusButtonGO.SetActive(true);
        _toolsMenuContentGO.SetActive(false);
    }
    #endregion Private Functions

    #region Public Functions  
    /////---------------------------------------------------------------------------------------------------------///
    /// Open/Close menu
    public void OnClickOnOpenMenuButton()
    {
        // The open button always lands on the measure tab, which starts the ruler module, and then
        // the camera is resized.
        OpenToolsMenu(SandboxMode.Ruler);
        ViewExternalViewer.Instance.ResizeCamera();
    }

    public void OnCLickOnCloseMenuButton()
    {
        // Passing true stops the ruler module as well as hiding the menu. ForceCloseToolsMenu
        // passes nothing and leaves the ruler module as it was.
        CloseToolsMenu(true);
        ViewExternalViewer.Instance.ResizeCamera();
    }
    
    public void ForceOpenToolsMenu(SandboxMode sandbox)
    {
        // Opens on the given tool rather than always on Ruler, and resizes no camera itself.
        OpenToolsMenu(sandbox);
    }

    public void ForceCloseToolsMenu()
    {
        CloseToolsMenu();
    }
    /////---------------------------------------------------------------------------------------------------------///
    /// ---------------------------------------------------------------------------------------------------------///
    /// MeasureTools
    public void SendRulerResultsToRulerMenu(string results)
    {
        // Forwards the text unchanged, and the measure panel enables its copy button only when the
        // text is non-empty.
        _measureToolPanelViewExternalViewer.ReceiveAndApplyRulerResults(results);
    }

    public void SHowHidePlusButtonToolMenu(bool isShow)
    {
        // Only the plus button changes, and the menu's open state is left alone.
        _plusButtonGO.SetActive(isShow);
    }
    /// ---------------------------------------------------------------------------------------------------------///
    /// Exploded Tools
    
    public void UpdateValueExplodedViewPanelWithoutNotify(float valueSliderDistance, float valueSliderLevelImpact, string textLevelImpact)
    {
        // Forwards the three values to the exploded panel in this order: distance, level-impact
        // slider, then level-impact text.
        _explodedToolPanelViewExternalViewer.UpdateValueSliderDistanceWithoutNotify(valueSliderDistance);
        _explodedToolPanelViewExternalViewer.UpdateValueSliderLevelImpcatWithoutNotify(valueSliderLevelImpact);
        _explodedToolPanelViewExternalViewer.UpdateTexLevelImpcatWithoutNotify(textLevelImpact);
    }

    /// ---------------------------------------------------------------------------------------------------------///
    /// CrossSection Tools
    public void UpdateValueCrossSectionPanelPart_1_WithoutNotify(int selectedPlan, bool isInvertedSection, float moveSection, float orientationX, float orientationY)
    {
        // The part 1 and part 2 methods forward the same five kinds of values, for the first and
        // second section, to the cross-section panel.
        _crossSectionPanel.UpdateInfotWithoutNotifificationCrossSectionPart_1(selectedPlan, isInvertedSection, moveSection, orientationX, orientationY);
    }

    public void UpdateValueCrossSectionPanelPart_2_WithoutNotify(int selectedPlan2, bool isInvertedSection2, float moveSection2, float orientationX2, float orientationY2)
    {
        _crossSectionPanel.UpdateInfotWithoutNotifificationCrossSectionPart_2(selectedPlan2, isInvertedSection2, moveSection2, orientationX2, orientationY2);

    }

    public float GetGizmoCrossSectionSizeHeight()
    {
        return _crossSectionPanel.GetGizmoCrossSectionSizeHeight();
    }

    public void ShowHideGizmoCrossSection(bool hideGizmoCrossSection)
    {
        _crossSectionPanel.ShowHideGizmoCrossSection(hideGizmoCrossSection);
    }
    /// ---------------------------------------------------------------------------------------------------------///
    #endregion Public Functions

    #region Private Functions
    private void OpenToolsMenu(SandboxMode sandbox)
    {   
        // Shows the menu and then selects the requested tool, which also starts or stops the ruler
        // module before the menu is marked open.
        _lessButtonGO.SetActive(true);
        _plusButtonGO.SetActive(false);
        _toolsMenuContentGO.SetActive(true);
        ChangeToolPanel(sandbox);
        _isOpen = true;
    }

    private void ChangeToolPanel(SandboxMode sandbox)
    {
        
        //Only if the user is logged, hides annotation if unLog because annotation of Main doesn't exist in External
        _annotationTabsToggle.gameObject.SetActive(GlobalModelManager.Instance.IsUserLog());

        // When no user is logged in only the tab is hidden, and the annotation toggle state and
        // body are left as they were.
        if( GlobalModelManager.Instance.IsUserLog() )
        {
             _annotationTabsToggle.Set(sandbox == SandboxMode.Annotation, false);
            _annotationTabsToggle.GetComponent<ToggleColorChanger>().ForceChangeColor();
            _annotationBodyGO.SetActive(sandbox == SandboxMode.Annotation);
        }
       
        // Every tab follows the same rule: its toggle is on and its body active only for the
        // matching mode, so CrossSection shows only the cutting body. ForceChangeColor refreshes
        // the tab colour after Set.
        _measureTabsToggle.Set(sandbox == SandboxMode.Ruler, false);
        _measureTabsToggle.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _measureBodyGO.SetActive(sandbox == SandboxMode.Ruler);

        _cuttingTabsToggle.Set(sandbox == SandboxMode.CrossSection, false);
        _cuttingTabsToggle.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _cuttingBodyGO.SetActive(sandbox == SandboxMode.CrossSection);

        _explodeTabsToggle .Set(sandbox == SandboxMode.ExplodedView, false);
        _explodeTabsToggle.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _explodeBoyGO.SetActive(sandbox == SandboxMode.ExplodedView);
        
        _moveComponentTabsToggle.Set(sandbox == SandboxMode.Transform, false);
        _moveComponentTabsToggle.GetComponent<ToggleColorChanger>().ForceChangeColor();
        _moveComponentBodyGO.SetActive(sandbox == SandboxMode.Transform);

        // Only Ruler starts the ruler module, while every other mode, including unlisted values,
        // stops it. Leaving the measure tab therefore ends ruler measuring.
        switch(sandbox)
        {
            case SandboxMode.Ruler: ActiveRulerModule(); break;
            case SandboxMode.CrossSection: DeactiveRulerModule(); break;
            case SandboxMode.Annotation: DeactiveRulerModule(); break;
            case SandboxMode.ExplodedView: DeactiveRulerModule(); break;
            case SandboxMode.Transform: DeactiveRulerModule(); break;
            default: DeactiveRulerModule(); break;
        } 
    }
    
    private void CloseToolsMenu(bool onClick = false)
    {
        _lessButtonGO.SetActive(false);
        _plusButtonGO.SetActive(true);
        _toolsMenuContentGO.SetActive(false);
        // Only a close from the button stops the ruler module, and a forced close leaves it as it
        // was.
        if (onClick)
        {
            DeactiveRulerModule();
        }
        _isOpen = false;
        // The camera is resized on every close, whichever path called it.
        AbstractView.AbstractInstance.ResizeCamera();

    }
    
    private void ActiveRulerModule()
    {     
        // The edge highlight is cleared before a new ruler module starts. The module's tool mode
        // is then set to Default, and edges are shown or hidden for measuring.
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        ControlerExternalViewer.Instance.StartNewRulerModule();
        ControlerExternalViewer.Instance.SetRulerModuleToolMode(RulerToolMode.Default);
        AbstractControler.AbstractInstance.ShowHideEdgesForMeasureTool();
    }

    private void DeactiveRulerModule()
    {
        // Clears the edge highlight and stops the ruler module, and this same pair runs for every
        // non-Ruler tab.
        AbstractControler.AbstractInstance.DestroyEdgeHighlight();
        ControlerExternalViewer.Instance.StopRulerModule();
    }

    /////---------------------------------------------------------------------------------------------------------///
    //Tabs
    public void OnClickOnAnnotationTab()
    {
        // Each tab handler switches the panel first, then reports the matching header tool to the
        // view: the Ruler mode maps to Measurement and Transform maps to MoveComponent.
        ChangeToolPanel(SandboxMode.Annotation);
        ViewExternalViewer.Instance.OnUsedToolsChanged(HeaderMenuExternalViewer.ToolsEnum.Annotation);
    }
    public void OnClickOnMeasureTab()
    {
        ChangeToolPanel(SandboxMode.Ruler);
        ViewExternalViewer.Instance.OnUsedToolsChanged(HeaderMenuExternalViewer.ToolsEnum.Measurement);
    }
    public void OnClickOnCuttingTab()
    {
        ChangeToolPanel(SandboxMode.CrossSection);
        ViewExternalViewer.Instance.OnUsedToolsChanged(HeaderMenuExternalViewer.ToolsEnum.Cutting);

    }
    public void OnClickOnExplodeTab()
    {
        ChangeToolPanel(SandboxMode.ExplodedView);
        ViewExternalViewer.Instance.OnUsedToolsChanged(HeaderMenuExternalViewer.ToolsEnum.Exploded);
    }
    public void OnClickOnMoveComponentTab()
    {
        ChangeToolPanel(SandboxMode.Transform);
        ViewExternalViewer.Instance.OnUsedToolsChanged(HeaderMenuExternalViewer.ToolsEnum.MoveComponent);
    }
    /////---------------------------------------------------------------------------------------------------------///
    #endregion Private Functions
}
