/*
 * Drives a settings window whose visible panels follow three pieces of state: a main panel (Global
 * or Selection), a sub-panel inside Global, and a sub-panel inside Selection. Each Show method
 * first lets CheckExitCurrentPanel close out the transform panel, then changes the state, then
 * calls UpdateCurrentPanel. UpdateCurrentPanel switches GameObjects on or off to match the state
 * and refreshes the shown panel from the controller's current selection. The int overloads cast
 * straight to the enums, so UI events pick panels by enum member order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuViewEditor : AbstractWindowView
{
    [SerializeField]
    private GameObject GlobalContainer;
    [SerializeField]
    private GameObject SelectionContainer;
    [SerializeField] protected UILightPanel LightPanel;
    [SerializeField] protected UIEnvironmentPanel EnvironmentPanel;
    [SerializeField] protected UITransformPanel TransformPanel;
    [SerializeField] protected UIPrintScreenPanel PrintScreenPanel;
    [SerializeField]
    private UISelectionPanel SelectionPanel;
    [SerializeField]
    private UIColorPanel ColorPanel;
    [SerializeField]
    private Button ApperanceHeader;
    /// <summary>
    /// Member order matters: the int overloads cast 0 to None, 1 to Light and so on, so reordering
    /// members changes which panel a UI event opens. An int outside the range matches no member,
    /// and every global sub-panel is hidden.
    /// </summary>
    public enum GlobalSettingsPanel
    {
        None,
        Light,
        Environment,
        Transform,
        PrintScreen,
    }
    public enum MainSettingsPanel
    {
        None,
        Global,
        Selection
    }
    public enum SelectionSettingsPanel
    {
        None,
        Appearance,
    }
    /// <summary>
    /// All three start at None, so at Start only the selection part can appear, and only when
    /// something is already selected.
    /// </summary>
    protected GlobalSettingsPanel _currentGlobalPanel;
    protected SelectionSettingsPanel _currentSelectionSettingsPanel;
    protected MainSettingsPanel _currentMainSettingsPanel;

    protected override void Start() {
        UpdateCurrentPanel();
        Init();
    }

    public void UpdatePanelsWithCurrentSelection() {
        UpdateCurrentPanel();
    }

    public void ShowMainPanel(int indexPanel)
    {
        ShowMainPanel((MainSettingsPanel)indexPanel);
    }

    /// <summary>
    /// Clicking the main panel that is already open closes it: Global while Global is open leaves
    /// None, which hides both containers. Both sub-panels are reset on every call, and choosing
    /// Selection always reopens Appearance.
    /// </summary>
    public virtual void ShowMainPanel(MainSettingsPanel panel)
    {
        CheckExitCurrentPanel();
        if (panel == _currentMainSettingsPanel)
        {
            _currentMainSettingsPanel = MainSettingsPanel.None;
        }
        else
        {
            _currentMainSettingsPanel = panel;
        }

        _currentSelectionSettingsPanel = SelectionSettingsPanel.None;
        _currentGlobalPanel = GlobalSettingsPanel.None;
        if (_currentMainSettingsPanel == MainSettingsPanel.Selection)
        {
            _currentSelectionSettingsPanel = SelectionSettingsPanel.Appearance;
        }

        UpdateCurrentPanel();
    }

    /// <summary>
    /// The global sub-panels are refreshed only while Global is the main panel.
    /// UpdateSelectionPanel runs on every call because it also decides whether the selection
    /// container shows at all.
    /// </summary>
    protected virtual void UpdateCurrentPanel()
    {
        GlobalContainer.SetActive(_currentMainSettingsPanel == MainSettingsPanel.Global);
        SelectionPanel.gameObject.SetActive(_currentMainSettingsPanel == MainSettingsPanel.Selection);
        if (_currentMainSettingsPanel == MainSettingsPanel.Global)
        {
            UpdateGlobalPanel();
        }
        UpdateSelectionPanel();
    }

    /// <summary>
    /// Runs before any state change so the transform panel still counts as the open global
    /// sub-panel and receives OnExitTransformPanel. Once the state is overwritten, this check can
    /// no longer see it.
    /// </summary>
    protected void CheckExitCurrentPanel()
    {
        if(_currentMainSettingsPanel == MainSettingsPanel.Global && _currentGlobalPanel == GlobalSettingsPanel.Transform) {
            TransformPanel.OnExitTransformPanel();
        }
    }

    public void ShowGlobalPanel(int indexPanel) { 
        ShowGlobalPanel((GlobalSettingsPanel)indexPanel);
    }

    /// <summary>
    /// Forces Global as the main panel and toggles the sub-panel: picking Light twice gives Light,
    /// then None.
    /// </summary>
    public void ShowGlobalPanel(GlobalSettingsPanel panel)
    {
        CheckExitCurrentPanel();
        _currentMainSettingsPanel = MainSettingsPanel.Global;
        _currentGlobalPanel = _currentGlobalPanel == panel ? GlobalSettingsPanel.None : panel;
        UpdateCurrentPanel();
    }

    private void UpdateGlobalPanel()
    {
        EnvironmentPanel.gameObject.SetActive(_currentGlobalPanel == GlobalSettingsPanel.Environment);
        LightPanel.gameObject.SetActive(_currentGlobalPanel == GlobalSettingsPanel.Light);
        TransformPanel.gameObject.SetActive(_currentGlobalPanel == GlobalSettingsPanel.Transform);
        PrintScreenPanel.gameObject.SetActive(_currentGlobalPanel == GlobalSettingsPanel.PrintScreen);

        // None and PrintScreen need no setup beyond the SetActive calls above.
        switch (_currentGlobalPanel)
        {
            default:
                break;
            case GlobalSettingsPanel.Light:
                CameraManager.Instance.SideView("modelViewerView"); 
                // Light and Environment read from the selected object. When nothing is selected, a
                // virtual selected object is created before the cast to Object3DElementEditor.
                if (AbstractControler.AbstractInstance.SelectedObjects == null)
                    AbstractControler.AbstractInstance.CreateVirtualSelectedObject();
                LightPanel.SetPanel(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).GetLightedLight());
                break;
            case GlobalSettingsPanel.Environment:
                CameraManager.Instance.SideView("modelViewerView");
                if (AbstractControler.AbstractInstance.SelectedObjects == null)
                    AbstractControler.AbstractInstance.CreateVirtualSelectedObject();
                EnvironmentPanel.SetPanel(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).GetCameredCamera());
                break;
            case GlobalSettingsPanel.Transform:
                CameraManager.Instance.SideView("modelViewerView");
                TransformPanel.InitPanel();
                break;
        }
    }
    public void ShowSelectionPanel(int indexPanel)
    {
        ShowSelectionPanel((SelectionSettingsPanel)indexPanel);
    }
    public void ShowSelectionPanel(SelectionSettingsPanel panel)
    {
        CheckExitCurrentPanel();
        _currentMainSettingsPanel = MainSettingsPanel.Selection;
        // Toggles like ShowGlobalPanel: asking for Appearance while it is already open sets None,
        // which hides the color panel.
        _currentSelectionSettingsPanel = _currentSelectionSettingsPanel == panel ? SelectionSettingsPanel.None : panel;
        UpdateCurrentPanel();
    }

    public void UpdateSelectionPanel()
    {
        // A selection object with zero entries counts as no selection.
        if (AbstractControler.AbstractInstance.SelectedObjects != null && AbstractControler.AbstractInstance.SelectedObjects.GetSelections().Count>0)
        {
            // When the container was hidden, ShowSelectionPanel(Appearance) makes Selection the
            // main panel and calls UpdateCurrentPanel. That call comes back here with the
            // container now active and takes the else branch, which fills in the title and the
            // color panel.
            if (!SelectionContainer.activeSelf)
            {
                SelectionContainer.SetActive(true);
                ShowSelectionPanel(SelectionSettingsPanel.Appearance);
            }
            else
            {
                SelectionContainer.SetActive(true);
                if (_currentMainSettingsPanel == MainSettingsPanel.Selection)
                {
                    string recursiveName = AbstractControler.AbstractInstance.SelectedObjects.GetRecursiveName();
                    string name = AbstractControler.AbstractInstance.SelectedObjects.GetName();
                    // A recursive name with a slash, such as "Root/Part", shows the object's own
                    // name. A name without one, such as "Root", shows the assembly name instead.
                    SelectionPanel.SetTitleSelection(recursiveName.Contains("/") ? name : AbstractModel.AssemblyName);
                    SelectionPanel.UpdateDeleteButton();
                    if (AbstractControler.AbstractInstance.SelectedObjects.IsColladaTextured())
                    {
                        ColorPanel.gameObject.SetActive(false);
                        ApperanceHeader.interactable = false;
                    }
                    else
                    {
                        ApperanceHeader.interactable = true;
                        ColorPanel.gameObject.SetActive(_currentSelectionSettingsPanel == SelectionSettingsPanel.Appearance);
                        if (_currentSelectionSettingsPanel == SelectionSettingsPanel.Appearance)
                        {
                            ColorPanel.SetPanel(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects));
                            ColorPanel.ShowHideRenitializeButton(((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).IsMaterialed());
                        }
                    }
                }
            }
        }
        else
        {
            // Resetting the selection sub-panel to None means the next selection goes through the
            // first branch and toggles it back to Appearance rather than off.
            SelectionContainer.SetActive(false);
            ColorPanel.gameObject.SetActive(false);
            _currentSelectionSettingsPanel = SelectionSettingsPanel.None;

        }
    }
    /// <summary>
    /// Marks the selected object as materialed and applies the chosen material to it. It then tells
    /// ControlerEditor that the selection's material parameter changed.
    /// </summary>
    public void ChangeMaterialObjectSelection(ModelEditorMaterial mem)
    {
        var material = mem;
        ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetIsMaterialed(true);
        ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetMaterialedMaterial(material, false);
        ControlerEditor.Instance.ChangeSelection(Object3DElement.ObjectParam.material);
    }
    public void UpdateScreenShotWithScreenSize()
    {
        if(_currentGlobalPanel == GlobalSettingsPanel.PrintScreen)
            PrintScreenPanel.InitScreenShotPreview();
    }
}
