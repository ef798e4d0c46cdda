/*
 * Drives a color and material picker panel, either for the current selection of 3D objects or for
 * one standalone color. SetPanel picks the mode. In model-viewer or external-viewer mode it opens
 * the material tab, builds material buttons from a JSON resource, and reads the color and tiling
 * scale from the first selected object's renderer. Otherwise it opens the color tabs and reads the
 * color one frame later. Preset, RGB and palette picks all go through SetActualColorUI, which
 * either updates the swatch and fires the stored callback, or writes the color to every object in
 * AbstractControler's selection list.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UIColorPanel : MonoBehaviour
{
    #region Serialized Field

    /// <summary>
    /// Last chosen color, written only in color-only and highlight modes and exposed through
    /// ActualColor.
    /// </summary>
    private Color _actualColor;
    /// <summary>
    /// When true, picks only store and show a highlight color and never touch the selection, and
    /// the swatch is reloaded from the stored preference each time the panel is enabled.
    /// </summary>
    [SerializeField]
    private bool _isHighlightColorPicker = false;
    [SerializeField]
    private GameObject ActualColorGO;
    [SerializeField]
    private GameObject PresetTab;
    [SerializeField]
    private GameObject RVBTab;
    [SerializeField]
    private GameObject PaletteTab;
    [SerializeField]
    private GameObject MaterialTab;
    [SerializeField]
    private GameObject ColorTabGroup;
    [SerializeField]
    private Toggle ToggleTabPreset;
    [SerializeField]
    private Toggle ToggleTabRGB;
    [SerializeField]
    private Toggle ToggleTabPicker;
    [SerializeField]
    private GameObject TabPreset;
    [SerializeField]
    private GameObject textu;
    [SerializeField]
    private GameObject ButtonReturn;
    [SerializeField]
    private MaterialIconViewEditor MaterialPrefabButtonReturn;
    [SerializeField]
    private Toggle TabMaterial;
    [SerializeField]
    private Scrollbar MaterialScrollBar;
    [SerializeField]
    private TMP_InputField InputTilingScale;
    [SerializeField]
    private GameObject MaterialParameters;

    // The confortable UI size
    [SerializeField] private float HeightMaterialPanel = 700f;
    /// <summary>
    /// Tab heights in UI units; OnCLickSwitchTab and OnClickColorTab add 40 to them while the
    /// tiling-scale controls are visible.
    /// </summary>
    [SerializeField] private float HeightColorPredefinedPanel = 315f;
    [SerializeField] private float HeightColorRGBPanel = 265f;
    [SerializeField] private float HeightColorPalettePanel = 385f;

    // Content Material
    [SerializeField] private GameObject MaterialsContainer;
    /// <summary>
    /// Switched between list rows and square icon cells by SetMaterialsContainerSizeLarge.
    /// </summary>
    [SerializeField] private GridLayoutGroup _materialsContainerGridLayout;
    [SerializeField] private GameObject MaterialPrefab;

    [SerializeField]
    private GameObject RenitializeButton;

    /// <summary>
    /// Selection given to the object overload of SetPanel; GetMaterialElementFromComponent reads
    /// its applied material.
    /// </summary>
    private Object3DElementEditor _selectedObjects;

    public Sprite[] _materialIcons;

    /// <summary>
    /// Invoked in color-only mode after each pick with the alpha-set-by-user flag; cleared in
    /// OnDisable, so a caller must assign it again after each enable.
    /// </summary>
    private Callback<bool> _onUpdateColor;

    public Color ActualColor
    {
        get { return _actualColor; }
        set { _actualColor = value; }
    }

    /// <summary>
    /// Write-only, so the panel can invoke the callback but callers cannot read it back.
    /// </summary>
    public Callback<bool> OnUpdateColor
    {
        set { _onUpdateColor = value; }
    }
  
    [SerializeField]
    private GameObject PanelModifiedIcon;

    #endregion

    #region Unity LifeCycle

    private void OnDisable()
    {
        _onUpdateColor = null;
    }

    private void OnEnable()
    {
        // The highlight picker reloads its swatch from the stored preference each time it is
        // shown.
        if (_isHighlightColorPicker)
        {
            SetColorPlayerPref();
        }
    }

    private void Start()
    {
        // Reloads the swatch whenever preferences and UI are reset; OnDestroy makes the same call
        // with false.
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetColorPlayerPref);
    }

    #endregion

    #region Public Panel Setup

    public void SetPanel(Object3DElementEditor selectedObjects)
    {
        // Cleared so that later picks are written to the selection instead of being sent to the
        // callback.
        _isColorOnlyPanel = false;

        // Cached lazily; the tab methods called below resize this RectTransform.
        if (_rectTransform == null)
        {
            _rectTransform = this.transform.GetComponent<RectTransform>();
        }


        _selectedObjects = selectedObjects;

        if (AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode)
        {
            UISetExtensions.Set(TabMaterial.GetComponent<Toggle>(), true);
            OnClickMaterialTab();
            // Must run before GetMaterialElementFromComponent, which searches ListMatElement for
            // the applied material.
            InstantiateMaterials();
            GetMaterialElementFromComponent(selectedObjects);
            AbstractView.AbstractInstance.RepositionRightClickPopupAfterOneFrame();
            // The color comes from the first selected object's own renderer, else from a renderer
            // in its children, else white; index 0 requires a non-empty selection.
            if (selectedObjects.GetSelections()[0].GetGameObject().GetComponent<Renderer>() != null)
            {
                SetColorInUI(selectedObjects.GetSelections()[0].GetGameObject().GetComponent<Renderer>().material.color);
                if (_selectedObjects.GetMaterialedMaterial() != null)
                {
                    SetTilingScale(_selectedObjects.GetMaterialedMaterial().m_tilingScale);
                }
            }
            else if (selectedObjects.GetSelections()[0].GetGameObject().GetComponentInChildren<Renderer>() != null)
            {
                SetColorInUI(selectedObjects.GetSelections()[0].GetGameObject().GetComponentInChildren<Renderer>().material.color);
                if (_selectedObjects.GetMaterialedMaterial() != null)
                {
                    SetTilingScale(_selectedObjects.GetMaterialedMaterial().m_tilingScale);
                }
            }
            else
            {
                SetColorInUI(Color.white);
            }
            // Shows the tiling controls only if some selected object carries a material.
            InitInputTilingScale();
        }
        else
        {
            OnClickColorTab();
            // Started on ResourcesManager.Instance, so the coroutine belongs to that behaviour
            // rather than to this panel.
            ResourcesManager.Instance.StartCoroutine(SetUp(selectedObjects));
        }

    }
    /// <summary>
    /// Waits until the end of the frame, then applies the first selected object's color: the
    /// material's albedo in viewer modes when the object is materialed, else the renderer color,
    /// else the highlight color. Because _isColorOnlyPanel is false here, unless the highlight flag
    /// is set this also writes that color back to every selected object.
    /// </summary>
    IEnumerator SetUp(Object3DElementEditor selectedObject)
    {
        yield return new WaitForEndOfFrame();
        if (selectedObject != null)
        {
            if (selectedObject.GetSelections()[0].GetGameObject() != null)
            {
                if (selectedObject.GetSelections()[0].GetGameObject().GetComponent<Renderer>() != null)
                {
                    if ((AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode) && selectedObject.IsMaterialed())
                    {
                        SetActualColorUI(selectedObject.GetMaterialedMaterial().m_albedoColor);
                    }
                    else
                    {
                        SetActualColorUI(selectedObject.GetSelections()[0].GetGameObject().GetComponent<Renderer>().material.color);
                    }
                }
                else
                {
                    SetActualColorUI(selectedObject.GetHighlightColor());
                }
            }
            else
            {
                SetActualColorUI(selectedObject.GetHighlightColor());
            }
        }
        else
        {
            SetActualColorUI(selectedObject.GetHighlightColor());
        }
    }

    public void ShowHideRenitializeButton(bool show)
    {
        RenitializeButton.SetActive(show);
    }

    /// <summary>
    /// Color-only mode: no selection is touched, and the color is shown and reported through the
    /// callback from OnUpdateColor, which must be assigned before this call if the initial color is
    /// to be reported.
    /// </summary>
    public void SetPanel(Color color, bool alphaSetByUser = false)
    {
        _isColorOnlyPanel = true;
        _rectTransform = this.transform.GetComponent<RectTransform>();
        SetActualColorUI(color, alphaSetByUser);
    }

    #endregion

    #region Material

    /// <summary>
    /// The first call parses the material tree from the MaterialsToJson text resource into
    /// ListMatElement. Later calls keep the parsed list, hide the return button and destroy the
    /// current buttons. In both cases one button is then created for each top-level element.
    /// </summary>
    private void InstantiateMaterials()
    {
        if (_materialsAlreadyInstantiate == false)
        {
            TextAsset jsonFile = (TextAsset)Resources.Load("Materials/MaterialsToJson");
            if (jsonFile != null)
            {
                string jsonStr = jsonFile.ToString();
                ListMatElement = JsonHelper.FromJson<MaterialElement>(jsonStr).ToList();
            }
            // Set even when the resource is missing, so loading is attempted only once.
            _materialsAlreadyInstantiate = true;
        }
        else
        {
            ButtonReturn.SetActive(false);
            foreach (Transform child in MaterialsContainer.GetComponent<Transform>())
            {
                // Destroy is deferred to the end of the frame, so the old buttons are still
                // children while the new ones are added.
                Destroy(child.gameObject);
            }
        }

        foreach (MaterialElement matElement in ListMatElement)
        {
            InstantiateAndInitMaterial(matElement);
        }
    }

    private bool _materialsAlreadyInstantiate = false;
    List<MaterialElement> ListMatElement;

    private void InstantiateAndInitMaterial(MaterialElement matElement)
    {
        var content = Instantiate(MaterialPrefab, MaterialsContainer.transform);
        var matView = content.GetComponent<MaterialIconViewEditor>();
        matView.Init(matElement, this);
    }
    /// <summary>
    /// Folder view uses 220x35 list rows; otherwise the cells are square icons, 102 in
    /// external-viewer mode and 108 elsewhere.
    /// </summary>
    public void SetMaterialsContainerSizeLarge(bool isfolder)
    {
        if (isfolder)
        {
            SizeMaterialsContainer();
        }
        else
        {
            _materialsContainerGridLayout.cellSize = AbstractControler.IsExternalViewerMode ? new Vector2(102, 102) : new Vector2(108, 108);
            _materialsContainerGridLayout.spacing = new Vector2(4f, 4f);
        }



    }
    /// <summary>
    /// Depth-first search that matches child lists by reference. When an item at some level shares
    /// the selected element's child list, it returns a new element named after that item, carrying
    /// the whole list searched at that level, which the return button then reopens. Example: for
    /// the tree A[B[...]], selecting B finds it inside A's list and returns an element named B that
    /// holds A's list; selecting top-level A returns one that holds ListMatElement. If nothing
    /// matches, it returns null.
    /// </summary>
    MaterialElement GetMaterialElementsBack(MaterialElement matElementSeleted, List<MaterialElement> ListElement)
    {
        MaterialElement parentMatElement = null;
        foreach (MaterialElement item in ListElement)
        {
            if (item._ListMaterialElement == matElementSeleted._ListMaterialElement)
            {
                parentMatElement = new MaterialElement(item._name, true, null, ListElement, true);
                break;
            }
            else
            {
                parentMatElement = GetMaterialElementsBack(matElementSeleted, item._ListMaterialElement);
                if (parentMatElement != null)
                    break;
            }
        }

        return parentMatElement;
    }

    #endregion

    #region Set Material
    /// <summary>
    /// Repeats SetPanel's renderer lookup for the swatch. When a material is applied, it searches
    /// the material tree for that material's full name so the matching button is marked selected;
    /// the material is read from _selectedObjects, not from the parameter.
    /// </summary>
    void GetMaterialElementFromComponent(Object3DElementEditor m_popupContent)
    {
        if (m_popupContent.GetSelections()[0].GetGameObject().GetComponent<Renderer>() != null)
        {
            SetColorInUI(m_popupContent.GetSelections()[0].GetGameObject().GetComponent<Renderer>().material.color);
            if (_selectedObjects.GetMaterialedMaterial() != null)
            {
                ResourcesManager.Instance.StartCoroutine(SetMaterialElementNameFromMaterialsJson(_selectedObjects.GetMaterialedMaterial().m_matFullName, ListMatElement, null));
            }
        }
        else if (m_popupContent.GetSelections()[0].GetGameObject().GetComponentInChildren<Renderer>() != null)
        {
            SetColorInUI(m_popupContent.GetSelections()[0].GetGameObject().GetComponentInChildren<Renderer>().material.color);
            if (_selectedObjects.GetMaterialedMaterial() != null)
            {
                ResourcesManager.Instance.StartCoroutine(SetMaterialElementNameFromMaterialsJson(_selectedObjects.GetMaterialedMaterial().m_matFullName, ListMatElement, null));
            }
        }
        else
        {
            SetColorInUI(Color.white);
        }
    }

    /// <summary>
    /// Walks one level of the tree, comparing names lower-cased with spaces removed and with
    /// backslashes in element names turned into underscores. A name contained in the path, but not
    /// an exact non-folder match, starts a nested coroutine over that element's children. An exact
    /// non-folder match is marked selected, its parent folder is opened when one was passed in, and
    /// the scrollbar is then moved toward it.
    /// </summary>
    IEnumerator SetMaterialElementNameFromMaterialsJson(string pathname, List<MaterialElement> ListMat, MaterialElement matElement)
    {
        if (!string.IsNullOrEmpty(pathname))
        {
            int i = 0;
            foreach (MaterialElement item in ListMat)
            {
                if (pathname.ToLower().Replace(" ", "").Contains(item._name.ToLower().Replace(" ", "").Replace('\\', '_')))
                {
                    if (item._isFolder == false && pathname.ToLower().Replace(" ", "") == item._name.ToLower().Replace(" ", "").Replace('\\', '_'))
                    {
                        item.IsSelected = true;

                        if (matElement != null && matElement._isFolder == true)
                        {
                            OnClickMaterialPresetButton(matElement);
                        }
                        // Real-time wait, so it is not affected by Time.timeScale.
                        yield return new WaitForSecondsRealtime(0.25f);
                        if (ListMat.Count != 0)
                        {
                            // Example: with 10 elements and the match at index 3, the value is 1 -
                            // 3/10 = 0.7; index 0 gives 1.
                            MaterialScrollBar.value = i == 0 ? 1f : 1f - (float)i / (float)ListMat.Count;
                        }
                    }
                    else
                    {
                        ResourcesManager.Instance.StartCoroutine(SetMaterialElementNameFromMaterialsJson(pathname, item._ListMaterialElement, item));

                    }
                }
                // Counts every element, matching or not, so i is the match's index in this list.
                i++;
            }
        }

    }
    #endregion

    #region MaterialsWithReturn

    /// <summary>
    /// Opens a folder. It clears the current buttons, shows the return button with the parent list
    /// when GetMaterialElementsBack finds one and resets the scrollbar to 1, then adds one button
    /// for each child.
    /// </summary>
    public void OnClickMaterialPresetButton(MaterialElement matElement)
    {
        ButtonReturn.SetActive(false);
        //Destroy matriels
        foreach (Transform child in MaterialsContainer.GetComponent<Transform>())
        {
            Destroy(child.gameObject);
        }
        MaterialElement matElementReturn = GetMaterialElementsBack(matElement, ListMatElement);
        if (matElementReturn != null)
        {
            ButtonReturn.SetActive(true);
            MaterialScrollBar.value = 1f;
            MaterialPrefabButtonReturn.Init(matElementReturn, (this));
        }


        foreach (MaterialElement matEl in matElement._ListMaterialElement)
        {
            InstantiateAndInitMaterial(matEl);
        }
    }
    #endregion

    #region Public Setters

    /// <summary>
    /// Gives each selected object its own new ModelEditorMaterial built from mem and marks it
    /// materialed. It then refreshes the tree view, swatch and tiling controls, and in
    /// external-viewer mode flags the current page as modified.
    /// </summary>
    public void OnClickMaterialPresetButton(ModelEditorMaterial mem)
    {
        for (int i = 0, len = AbstractControler.AbstractInstance.GetSelectionList().Count; i < len; ++i)
        {
            Object3DElementEditor objelement = (Object3DElementEditor)AbstractControler.AbstractInstance.GetSelectionList()[i];
            objelement.SetIsMaterialed(true);
            objelement.SetMaterialedMaterial(new ModelEditorMaterial(mem), true);
        }

        ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetIsMaterialed(true);
        SetActualMaterialUI(mem);
        InitInputTilingScale();
        if (AbstractControler.IsExternalViewerMode)
            ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
    }

    void SetActualMaterialUI(ModelEditorMaterial mem)
    {
        AbstractView.AbstractInstance.SetTreeViewNodeState();
        SetColorInUI(mem.m_albedoColor);
    }
    #endregion

    #region Color Setters

    /// <summary>
    /// Three paths. Color-only shows the color, stores it and fires the callback. Highlight stores
    /// and shows it. Otherwise it applies the color to each selected object, gives SelectedObjects
    /// a new material built from the color, sends the mode's notification and refreshes the UI;
    /// _actualColor is not updated on that last path.
    /// </summary>
    void SetActualColorUI(Color c, bool alphaIsSetByUser = false)
    {
        if (_isColorOnlyPanel)
        {
            ActualColorGO.GetComponent<Image>().color = c;
            RVBTab.GetComponent<UIRVBTab>().SetTabColor(c);
            _actualColor = c;
            _onUpdateColor?.Invoke(alphaIsSetByUser);
        }
        else
        {
            if (_isHighlightColorPicker)
            {
                _actualColor = c;
                SetColorInUI(c);
            }
            else
            {
                for (int i = 0, len = AbstractControler.AbstractInstance.GetSelectionList().Count; i < len; ++i)
                {
                    ((Object3DElementEditor)AbstractControler.AbstractInstance.GetSelectionList()[i])?.SetMaterialedColor(c, true);
                }

                ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetIsMaterialed(true);
                ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetMaterialedMaterial(new ModelEditorMaterial(c), false);

                if (AbstractControler.IsModelViewerMode)
                {
                    ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFHighlight");
                }
                else if(AbstractControler.IsExternalViewerMode)
                {
                    ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
                }
                SetActualMaterialUI(new ModelEditorMaterial(c));
            }
        }

    }

    /// <summary>
    /// Display only; neither _actualColor nor the selection changes.
    /// </summary>
    void SetColorInUI(Color c)
    {
        ActualColorGO.GetComponent<Image>().color = c;
        RVBTab.GetComponent<UIRVBTab>().SetTabColor(c);
    }

    /// <summary>
    /// Loads the stored highlight color, held as an HTML-style color string, into the swatch only;
    /// ActualColor is left unchanged.
    /// </summary>
    void SetColorPlayerPref()
    {
        //highlight color for colorpanel
        Color c = Color.clear;
        ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColor, out c);
        ActualColorGO.GetComponent<Image>().color = c;
    }

    #endregion

    #region TillingScale

    /// <summary>
    /// Hides the tiling controls, then shows them if any selected object has a material. The field
    /// shows that object's scale, or "1" when more than one object is selected.
    /// </summary>
    void InitInputTilingScale()
    {
        MaterialParameters.SetActive(false);
        for (int i = 0, len = AbstractControler.AbstractInstance.GetSelectionList().Count; i < len; ++i)
        {
            Object3DElementEditor el = (Object3DElementEditor)(AbstractControler.AbstractInstance.GetSelectionList()[i]);
            if (el.GetMaterialedMaterial() != null && el.IsMaterialed())
            {
                MaterialParameters.SetActive(true);
                AbstractView.AbstractInstance.RepositionRightClickPopUp();
                if (len > 1)
                {
                    InputTilingScale.text = "1";
                }
                else
                {
                    InputTilingScale.text = el.GetMaterialedMaterial().m_tilingScale.ToString();
                }
            }
        }
    }

    void SetTilingScale(float tilingScale)
    {
        InputTilingScale.text = tilingScale.ToString();
    }

    /// <summary>
    /// Index 0 is preset, 1 is RGB and 2 is palette; any other index hides all three and uses the
    /// palette height. Example with the default heights: i = 1 with tiling controls shown gives 265
    /// + 40 = 305.
    /// </summary>
    public void OnCLickSwitchTab(int i)
    {
        PresetTab.SetActive(i == 0);
        UISetExtensions.Set(ToggleTabPreset, i == 0);
        RVBTab.SetActive(i == 1);
        UISetExtensions.Set(ToggleTabRGB, i == 1);
        PaletteTab.SetActive(i == 2);
        UISetExtensions.Set(ToggleTabPicker, i == 2);

        RectTransform rectTransform = _rectTransform;
        rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, (i == 1 ? HeightColorRGBPanel : i == 0 ? HeightColorPredefinedPanel : HeightColorPalettePanel) + (MaterialParameters.activeInHierarchy ? 40 : 0));
    }

    /// <summary>
    /// Accepts 0.001 to 50. For each materialed selected object, tiling is rescaled so that tiling
    /// times scale stays constant: tiling 2 at scale 1 changed to scale 4 becomes 2 * 1 / 4 = 0.5.
    /// Above 50 the field is rewritten to 50, and at or below 0 to 0.01; values between 0 and 0.001
    /// change nothing.
    /// </summary>
    public void OnInputTilingScaleChanged(string stTilingScale)
    {
        float tilingScale = Utils.ParseFloat(stTilingScale);
        if (tilingScale >= 0.001f && tilingScale <= 50)
        {
            for (int i = 0, len = AbstractControler.AbstractInstance.GetSelectionList().Count; i < len; ++i)
            {
                Object3DElementEditor el = (Object3DElementEditor)(AbstractControler.AbstractInstance.GetSelectionList()[i]);
                if (el.GetMaterialedMaterial() != null && el.IsMaterialed())
                {
                    ModelEditorMaterial mem = el.GetMaterialedMaterial();
                    mem.m_tiling = mem.m_tiling * mem.m_tilingScale;
                    mem.m_tilingScale = tilingScale;
                    mem.m_tiling = mem.m_tiling / mem.m_tilingScale;
                    el.SetMaterialedMaterial(mem,true);
                }
            }
        }
        else if (tilingScale > 50)
        {
            InputTilingScale.text = "50";
        }
        else if (tilingScale <= 0)
        {
            InputTilingScale.text = "0.01";
        }

    }

    /// <summary>
    /// Steps by value/10, or by value/100 below 0.1 and when stepping down from 0.1; Shift
    /// multiplies the step by ten. The result is rounded to two decimals and applied. Example: 0.1
    /// with value -1 gives 0.09; 0.5 with value 1 and Shift gives 1.5.
    /// </summary>
    public void OnClickChangeValueOfTiling(int value)
    {
        float newValue = Utils.ParseFloat(InputTilingScale.text);
        if (newValue < 0.1f || (newValue <= 0.1f && value < 0))
        {
            newValue += OnKeyShiftPress(value / 100f);
        }
        else
        {
            newValue += OnKeyShiftPress(value / 10f);
        }
        InputTilingScale.text = (Mathf.Round(newValue * 100f) / 100f).ToString();
        OnInputTilingScaleChanged(InputTilingScale.text);
    }

    public float OnKeyShiftPress(float val)
    {
        if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
        {
            val *= 10f;
        }
        return val;
    }
    #endregion

    void SizeMaterialsContainer()
    {
        _materialsContainerGridLayout.cellSize = new Vector2(220, 35);
        _materialsContainerGridLayout.spacing = new Vector2(1f, 4f);
    }

    /// <summary>
    /// Resized by the tab methods; set by SetPanel.
    /// </summary>
    private RectTransform _rectTransform;
    /// <summary>
    /// Chosen by which SetPanel overload ran last; decides where SetActualColorUI sends a pick.
    /// </summary>
    private bool _isColorOnlyPanel = false;
    #region Color picker panel buttons

    /// <summary>
    /// Reads the color from a scene object named "Color" plus the number, which GameObject.Find
    /// only finds while it is active.
    /// </summary>
    public void OnClickColorPresetButton(int nb)
    {
        OnClickColorPresetButton(GameObject.Find("Color" + nb).GetComponent<Image>().color, false);
    }

    public void OnClickColorPresetButton(int r, int v, int b)
    {
        OnClickColorPresetButton(r, v, b, 255);
    }
    /// <summary>
    /// Each channel from 0 to 255 is divided by 255; for example 255, 128, 0 gives (1, 0.502, 0,
    /// 1).
    /// </summary>
    public void OnClickColorPresetButton(int r, int v, int b, int a)
    {
        OnClickColorPresetButton(new Color(r / 255f, v / 255f, b / 255f, a / 255f), false);
    }

    public void OnClickColorPresetButton(Color c, bool alphaIsSetByUser = false)
    {
        SetActualColorUI(c, alphaIsSetByUser);
    }

    /// <summary>
    /// Maps the mouse offset from the palette image's RectTransform position into texture pixels,
    /// using a fixed factor and the canvas scale ratio, and samples that pixel; GetPixel needs the
    /// texture to be readable.
    /// </summary>
    public void OnClickPaletteButton()
    {
        Vector3 pos = textu.GetComponent<RectTransform>().position;

        Vector2 imagePos = new Vector2((Input.mousePosition.x - pos.x) * 1.0666667f / AbstractView.AbstractInstance.GetRatioCanvasScale(), (Input.mousePosition.y - pos.y) * 1.0666667f / AbstractView.AbstractInstance.GetRatioCanvasScale());

        Color c = textu.GetComponent<Image>().sprite.texture.GetPixel((int)imagePos.x, (int)imagePos.y);

        SetActualColorUI(c, false);
    }
    /// <summary>
    /// Shows only the material tab, hiding the color tab group, and sets the material panel height.
    /// </summary>
    public void OnClickMaterialTab()
    {
        PresetTab.SetActive(false);
        RVBTab.SetActive(false);
        ColorTabGroup.SetActive(false);
        PaletteTab.SetActive(false);
        MaterialTab.SetActive(true);
        _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, HeightMaterialPanel);

    }

    /// <summary>
    /// Opens the color group on the preset tab; its height adds 40 while the tiling controls are
    /// visible.
    /// </summary>
    public void OnClickColorTab()
    {
        ColorTabGroup.SetActive(true);
        UISetExtensions.Set(TabPreset.GetComponent<Toggle>(), true);
        PresetTab.SetActive(true);
        RVBTab.SetActive(false);
        PaletteTab.SetActive(false);
        if (AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode)
            MaterialTab.SetActive(false);
        _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, HeightColorPredefinedPanel + (MaterialParameters.activeInHierarchy ? 40 : 0));

    }


    /// <summary>
    /// Clears the material of SelectedObjects only, sends the reset notification for the current
    /// mode, then refreshes the tree view.
    /// </summary>
    public void OnClickReinitializeChangeColor()
    {
        ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetIsMaterialed(false);
        ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetMaterialedMaterial(null,true);
        if (AbstractControler.IsModelViewerMode)
        {
            ControlerEditor.Instance.ChangeSelection(Object3DElement.ObjectParam.material);
            ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFColorDel");
        }
        if (AbstractControler.IsExternalViewerMode)
        {
            ViewExternalViewer.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFColorDel");
        }

        AbstractView.AbstractInstance.SetTreeViewNodeState();
    }

    #endregion

    private void OnDestroy()
    {
        CommonCallbacks.SubscribePlayerPrefAndUIReset(SetColorPlayerPref, false);
    }
 
}
