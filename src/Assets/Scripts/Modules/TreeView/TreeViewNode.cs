/*
 * Shows one row of a tree list bound to a 3D model element (_mdlRef) and keeps the row's visuals
 * in step with that element's state. Setup fills in the level, children, parent and text, then
 * reads the element's masked, materialed, highlight, transparency and deleted states for the
 * current controller mode. Each property setter updates its own UI piece: the arrow rotation, the
 * indentation, a status icon or the overlay color. Expanding and hiding spread recursively through
 * _ListOfChidrens, and a visibility toggle also climbs _nodeParent to turn ancestors back on. Row
 * width comes from text length, is shared through the static _maxWidth and is corrected one frame
 * later. Pointer events reach the node through a TreeViewNodeButton, which is added in Setup for
 * levels 0 and 1 and added or removed as SetActiveNode shows or hides the row.
 */
using TMPro;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class stores informations attribues to a node.
/// That information are use to to create the new entry in the listView.
/// </summary>
[Serializable]
public class TreeViewNode : MonoBehaviour
{
    public RectTransform nodeRectTrans;
    public LayoutElement nodeLayoutElement;

    public Image buttonArrowImage;
    public RectTransform buttonArrowRectTrans;

    public TreeViewNodeToggle toggleComponent;
    public RectTransform toggleComponentRectTrans;

    [SerializeField]
    private RectTransform _assemblyImageRectTrans;
    private bool m_expand;
    private int m_level;
    private bool m_isParent;
    private bool m_active;
    private bool m_filtered;
    /// <summary>
    /// Becomes true near the end of Setup. Before that, _expanded and _active only store their
    /// value without touching the UI, while _is_Masked pushes its value to the model element.
    /// </summary>
    public bool _is_Init = false;
    private bool m_isSelect = false;
    private bool m_isAnimated = false;
    private bool m_is_Delete = false;
    private bool m_isMaterialed = false;
    private bool m_is_HighLight = false;
    private bool m_is_Transparency = false;
    private bool m_is_Masked = true;
    /// <summary>
    /// Estimated pixel width of one character, used to size the row from the text length; it is
    /// rescaled on narrow screens.
    /// </summary>
    private float _letterAverageWidth = 8.1f;
    /// <summary>
    /// Shared by every node: it is set while HandleToggleValueChanged runs, so a nested call cannot
    /// start a second visibility update until the first one finishes.
    /// </summary>
    private static bool _isRecursivelyModifyingVisible = false;
    /// <summary>
    /// Pixels of horizontal indent per tree level, so level 3 shifts the row's parts 60 px to the
    /// right.
    /// </summary>
    private static int _stepLevelIncrementation = 20;
    /// <summary>
    /// Widest row width reached by any node; Start applies it to each new node so the rows line up
    /// at a common width.
    /// </summary>
    public static float _maxWidth = 0f;
    private float _assemblyImageSize = 25f;
    public TreeViewNodeButton button;
    [SerializeField]
    private Sprite IconDeleteSprite;
    [SerializeField]
    private Sprite IconMaterialedSprite;
    [SerializeField]
    private Sprite IconTransparencySprite;
    [SerializeField]
    private Sprite IconHighlightSprite;

    /// <summary>
    /// These images are created lazily by CreateIconGameObject. IconMaterialed is also the slot
    /// that the highlight icon uses.
    /// </summary>
    private Image IconDelete;
    private Image IconMaterialed;
    private Image IconTransparency;
    public Image _IconMaterialed => IconMaterialed;
    public Image SelectOverImage;

    public Color UnselectedColor;
    public Color SelectedColor;
    public Color SelectedOverColor;
    public Color AnimatedColor;
    public Color AnimatedOverColor;

    [SerializeField]
    private Color _isolationSelectColor;
    /// <summary>
    /// Kept so that OnPointerExit restores the isolation color instead of the unselected one.
    /// </summary>
    private bool _nodeIsIsolate = false;

    public TextMeshProUGUI textComponent;
    public RectTransform textComponentRectTrans;
    public RectTransform thisGameObjectRectTransform;

    private RectTransform _parentScrollViewRectTransform;

    /// <summary>
    /// Holds only the most recently created icon; SetActiveNode shows or hides it together with the
    /// row.
    /// </summary>
    private GameObject _iconGameObject = null;

    /// <summary>
    /// Get / Set Expend flag
    /// </summary>
    public bool _expanded
    {
        get { return m_expand; }
        set
        {
            // Before init only the flag is stored. Once initialized, the arrow turns to 270
            // degrees when expanded and back to 0 when collapsed.
            if (_is_Init)
            {
                if (buttonArrowImage != null)
                {
                    buttonArrowRectTrans.eulerAngles = new Vector3(0f, 0f, value ? 270 : 0);
                }
            }

            m_expand = value;
        }
    }

    /// <summary>
    /// Get / Set the Level in which the node is
    /// </summary>
    public int _level
    {
        get { return m_level; }
        set
        {
            // The offset is added to the current anchored positions, so every assignment shifts
            // the parts again. Setup assigns it once, for example level 2 moves the arrow, toggle,
            // text and image 40 px right.
            Vector2 levelVector = Vector2.right * _stepLevelIncrementation * value;
            if (buttonArrowImage != null)
            {
                buttonArrowRectTrans.anchoredPosition += levelVector;
            }

            toggleComponentRectTrans.anchoredPosition += levelVector;
            textComponentRectTrans.anchoredPosition += levelVector;
            _assemblyImageRectTrans.anchoredPosition += levelVector;

            m_level = value;
        }
    }

    /// <summary>
    /// Get / Set if the node is a parent
    /// </summary>
    public bool _isParent
    {
        get { return m_isParent; }
        set { m_isParent = value; }
    }

    /// <summary>
    /// Get / Set if the node is active
    /// </summary>
    public bool _active
    {
        get { return m_active; }
        set
        {
            // Setup assigns _active before _is_Init becomes true, so the initial value is stored
            // without hiding or showing any UI.
            if (_is_Init)
            {
                SetActiveNode(value);
            }

            m_active = value;
        }
    }

    /// <summary>
    /// Get / Set if the node is filtered
    /// </summary>
    public bool _filtered
    {
        get { return m_filtered; }
        set
        {
            // Unlike _active, the row's UI is shown or hidden here whether or not the node is
            // initialized.
            SetActiveNode(value);
            m_filtered = value;

        }
    }

    /// <summary>
    /// Get / Set if the node is selected
    /// </summary>
    public bool _isSelect
    {
        get { return m_isSelect; }
        set
        {
            // Selecting applies SelectedColor. Deselecting a node that was selected resets the
            // overlay and then reapplies the animated color if the node is animated.
            if (value)
            {
                if (SelectOverImage.color != SelectedColor)
                {
                    SelectOverImage.color = SelectedColor;
                }
            }
            else
            {
                if (m_isSelect)
                {
                    if (SelectOverImage.color != UnselectedColor)
                    {
                        SelectOverImage.color = UnselectedColor;
                    }

                    if (m_isAnimated)
                    {
                        _isAnimated = true;
                    }
                }
            }

            m_isSelect = value;
        }
    }

    public bool _isAnimated
    {
        get { return m_isAnimated; }
        set
        {
            // Setting true overwrites any current overlay color with AnimatedColor. Clearing
            // resets the overlay only if the node was animated.
            if (value)
            {
                if (SelectOverImage.color != AnimatedColor)
                {
                    SelectOverImage.color = AnimatedColor;
                }
            }
            else
            {
                if (m_isAnimated)
                {
                    if (SelectOverImage.color != UnselectedColor)
                    {
                        SelectOverImage.color = UnselectedColor;
                    }
                }
            }

            m_isAnimated = value;
        }
    }

    /// <summary>
    /// Method to change the select image color
    /// </summary>
    public void SetColorIsolationImage(bool isIsolateMode)
    {
        // Switches the overlay between the isolation color and the unselected color and remembers
        // the mode for OnPointerExit.
        SelectOverImage.color = isIsolateMode ? _isolationSelectColor : UnselectedColor;
        _nodeIsIsolate = isIsolateMode;
    }

    /// <summary>
    /// Get / Set if the node is deleted
    /// </summary>
    public bool _is_Delete
    {
        get { return m_is_Delete; }
        set
        {
            // The delete icon is created on the first assignment of true only.
            if (IconDelete == null)
            {
                if (value)
                {
                    CreateIconGameObject(ref IconDelete, IconType.Recycle);
                }
            }

            // The delete icon is shown only in model viewer mode. Deleting hides the mask toggle
            // and the materialed icon, and clearing the flag shows them again.
            if (IconDelete != null && AbstractControler.IsModelViewerMode)
            {
                if (IconDelete.gameObject.activeSelf != value)
                {
                    IconDelete.gameObject.SetActive(value);
                }

                if (toggleComponent.gameObject.activeSelf == value)
                {
                    toggleComponent.gameObject.SetActive(!value);
                }

                if (_is_Materialed && IconMaterialed.gameObject.activeSelf == value)
                {
                    IconMaterialed.gameObject.SetActive(!value);
                }
            }

            m_is_Delete = value;
        }
    }

    /// <summary>
    /// Get / Set if the node is materialed
    /// </summary>
    public bool _is_Materialed
    {
        get { return m_isMaterialed; }
        set
        {
            // The materialed icon is created on the first true. Its flag is stored only inside the
            // block below, so assigning false before any icon exists leaves the flag unchanged.
            if (IconMaterialed == null)
            {
                if (value)
                {
                    CreateIconGameObject(ref IconMaterialed, IconType.Materialed);
                }
            }

            if (IconMaterialed != null)
            {
                if (AbstractControler.IsExternalViewerMode || AbstractControler.IsModelViewerMode)
                {
                    if (IconMaterialed.gameObject.activeSelf != value)
                    {
                        IconMaterialed.gameObject.SetActive(value);
                    }
                }

                if (value)
                {
                    // Tints the icon with the albedo color of the element's materialed material,
                    // which needs _mdlRef to be an Object3DElementEditor.
                    IconMaterialed.color = ((Object3DElementEditor)_mdlRef).GetMaterialedMaterial().m_albedoColor;
                }

                // A deleted row keeps the materialed icon hidden even when the element is
                // materialed.
                if (value && _is_Delete)
                {
                    IconMaterialed.gameObject.SetActive(!value);
                }

                m_isMaterialed = value;
            }
        }
    }

    public bool _is_HighLight
    {
        get { return m_is_HighLight; }
        set
        {
            // The highlight state reuses the IconMaterialed slot, created here with the highlight
            // sprite.
            if (IconMaterialed == null)
            {
                if (value)
                {
                    CreateIconGameObject(ref IconMaterialed, IconType.Highlight);
                }

            }

            if (AbstractControler.IsStepEditorMode)
            {
                if (m_isMaterialed)
                {
                    if (IconMaterialed.gameObject.activeSelf != value)
                    {
                        IconMaterialed.gameObject.SetActive(value);
                    }
                }
            }

            // Tints the icon with the element's highlight color.
            if (value)
            {
                IconMaterialed.color = ((Object3DElementEditor)_mdlRef).GetHighlightColor();
            }

            // This sets the final visibility and overrides the step-editor branch above: hidden on
            // a deleted row, otherwise shown when value is true.
            if (IconMaterialed != null)
            {
                if(_is_Delete)
                {
                    IconMaterialed.gameObject.SetActive(false);
                }
                else
                {
                    IconMaterialed.gameObject.SetActive(value);
                }
            }

            m_is_HighLight = value;
        }
    }

    public bool _is_Transparency
    {
        get { return m_is_Transparency; }
        set
        {
            // A deleted row neither creates nor shows the transparency icon, but the flag below is
            // still stored.
            if (!_is_Delete)
            {
                if (IconTransparency == null)
                {
                    if (value)
                    {
                        CreateIconGameObject(ref IconTransparency, IconType.Transparency);
                    }

                }

                IconTransparency?.gameObject.SetActive(value);

                if (value)
                {
                    // Places the icon after the toggle at toggle x + 20, plus 15 more when
                    // highlighted. For example, a toggle at x = 10 on a highlighted row gives x =
                    // 45.
                    IconTransparency.rectTransform.anchoredPosition = new Vector2(toggleComponentRectTrans.anchoredPosition.x + (_is_HighLight ? 15 : 0) + 20f, IconTransparency.rectTransform.anchoredPosition.y);
                }
            }

            m_is_Transparency = value;
        }
    }

    public bool NodeIsIsolate
    {
        get { return _nodeIsIsolate; }
        set { _nodeIsIsolate = value; }
    }

    /// <summary>
    /// Get / Set if the node is masked
    /// </summary>
    public bool _is_Masked
    {
        get { return m_is_Masked; }
        set
        {
            // Before init the masked state is pushed to the model element, with false as the
            // second argument. Setup assigns this after init, so there it only syncs the toggle.
            if(!_is_Init)
            {
                _mdlRef.SetMasked(value, false);
            }
            // The toggle's setter also refreshes its sprite, so it is assigned only when the value
            // differs.
            if (toggleComponent._isSelected != value)
            {
                toggleComponent._isSelected = value;
            }

            m_is_Masked = value;
        }
    }

    public Object3DElement _mdlRef;
    [NonSerialized]
    public List<TreeViewNode> _ListOfChidrens = new List<TreeViewNode>();
    private TreeView _treeView;

    [NonSerialized]
    public TreeViewNode _nodeParent;

    [NonSerialized]
    public int _node;

    [NonSerialized]
    public int _index;

    void Start()
    {
        // Start wires the toggle's click callback, applies the shared width, caches the enclosing
        // scroll view, which must be an ancestor ScrollRect, and subscribes to color changes.
        // OnDestroy unsubscribes the same handler with false.
        toggleComponent.SetCallback(HandleToggleValueChanged);
        SetWidthWithMaxValue(_maxWidth);
        _parentScrollViewRectTransform = gameObject.GetComponentInParent<ScrollRect>().GetComponent<RectTransform>();

        CommonCallbacks.SubscribeHighlightColorChange(HighlightColorChange, true);
        CommonCallbacks.SubscribePlayerPrefAndUIReset(HighlightColorChange, true);

        HighlightColorChange();
    }

    void OnDestroy()
    {
        CommonCallbacks.SubscribeHighlightColorChange(HighlightColorChange, false);
        CommonCallbacks.SubscribePlayerPrefAndUIReset(HighlightColorChange, false);
    }

    private void HighlightColorChange()
    {
        // Reloads SelectedColor from the player manager's HTML color string and repaints the
        // overlay if the node is selected.
        ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColorWithAlpha, out SelectedColor);
        if (_isSelect)
        {
            if (SelectOverImage.color != SelectedColor)
            {
                SelectOverImage.color = SelectedColor;
            }
        }
    }

    /// <summary>
    /// This method sets the needed information for the node.
    /// </summary>
    public void Setup(string stText, int level, int index, bool active, bool blIsParent, List<TreeViewNode> ListOfChidrens,
                      Object3DElement mdlRef, TreeViewNode nodeParent, TreeView treeView, string filter = null)
    {
        // The order matters here: the level indents the parts first, and expansion and activity
        // are set before _is_Init so they do not touch the UI. After init, the state setters
        // update the icons, the text is offset when an icon sits before it, and the root is
        // expanded.
        _treeView = treeView;
        _mdlRef = mdlRef;

        _level = level;
        _index = index;
        _isParent = blIsParent;
        if (ListOfChidrens != null)
        {
            _ListOfChidrens = ListOfChidrens;
        }

        _expanded = false; // show is not expanded first
        _nodeParent = nodeParent;
        _active = active;

        if(!string.IsNullOrEmpty(filter))
        {
            UpdateTextWithFilter(filter);
        }
        else
        {
            // The root row shows AbstractModel.AssemblyName. Other rows show their text with the
            // "&#47;" entity turned into "/".
            textComponent.text = level == 0 ? AbstractModel.AssemblyName : stText.Replace("&#47;", "/");
        }

        _is_Init = true;

        // The masked state is read in every mode. The other states are read per mode: materialed
        // in the external viewer; highlight and transparency in the step editor; materialed and
        // deleted in the model viewer.
        _is_Masked = mdlRef.IsMasked();
        if (AbstractControler.IsExternalViewerMode)
        {
            _is_Materialed = ((Object3DElementEditor)_mdlRef).IsMaterialed();
        }
        else if (AbstractControler.IsStepEditorMode)
        {
            _is_HighLight = ((Object3DElementEditor)_mdlRef).IsHighlight();
            _is_Transparency = ((Object3DElementEditor)_mdlRef).IsTransparency();
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            _is_Materialed = ((Object3DElementEditor)_mdlRef).IsMaterialed();
            _is_Delete = !((Object3DElementEditor)_mdlRef).IsNotDelete();
        }

        // Sizing uses the raw stText, even when a filter produced the displayed text.
        ResizeHorizontalScrollTreeViewWindowWithText(stText, thisGameObjectRectTransform.sizeDelta.y);

        // Moves the text right when a materialed icon (model viewer, not deleted) or a highlight
        // icon (step editor) sits between the toggle and the text.
        if ((!_is_Delete && AbstractControler.IsModelViewerMode && _is_Materialed) || (AbstractControler.IsStepEditorMode && _is_HighLight))
        {
            SetOffsetText();
        }

        if (level == 0)
        {
            _expanded = true;
        }

        // Levels 0 and 1 get the pointer handler here; other rows get it when SetActiveNode shows
        // them.
        if (level < 2)
        {
            AddOrDestroyComponentButton(true);
        }
    }

    /// <summary>
    /// Set the text with the specified string.
    /// </summary>
    private void SetText(string stText)
    {
        // Null or empty text leaves both the label and the width unchanged.
        if (!string.IsNullOrEmpty(stText))
        {
            textComponent.text = stText.Replace("&#47;", "/");
            ResizeHorizontalScrollTreeViewWindowWithText(stText, thisGameObjectRectTransform.sizeDelta.y);
        }
    }

    /// <summary>
    /// Sets the text with the filter.
    /// </summary>
    public void UpdateTextWithFilter(string filter)
    {
        SetText(_mdlRef.ParseNameWithFilter(filter, _level == 0));
    }

    /// <summary>
    /// Set width of node with a certain width
    /// </summary>
    /// <param name="childSizeMax"></param>
    private void SetWidthWithMaxValue(float childSizeMax)
    {
        thisGameObjectRectTransform.sizeDelta = new Vector2(childSizeMax, thisGameObjectRectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Resize the width of the node based on the text
    /// </summary>
    /// <param name="stText"></param>
    /// <param name="height"></param>
    private void ResizeHorizontalScrollTreeViewWindowWithText(string stText, float height)
    {
        // On screens narrower than 1200 px the font becomes 20 and the row 30 px high, and the
        // character width scales by 20 / font size. For example, 8.1 at size 18 becomes 9.0; later
        // calls then scale by 20 / 20 = 1.
        if (Screen.width < 1200)
        {
            _letterAverageWidth = _letterAverageWidth * 20 / textComponent.fontSize;
            textComponent.fontSize = 20f;
            height = 30f;
        }

        // For example, a text x of 60 and 10 characters at 8.1 px give 60 + 81 + 4 = 145 px. The
        // tree view's window width is used instead when it is wider.
        float widthWanted = (textComponentRectTrans.anchoredPosition.x + stText.Length * _letterAverageWidth + 4);
        float width = _treeView.WidthWindow > widthWanted ? _treeView.WidthWindow : widthWanted;

        thisGameObjectRectTransform.sizeDelta = new Vector2(width, height);
        if (_maxWidth < width)
        {
            _maxWidth = width;
        }

        SetMinWidth();
    }

    /// <summary>
    /// Resize the width of the node based on a specified width
    /// </summary>
    private void ResizeHorizontalScrollTreeViewWindowWithValue(float height, float widthWanted)
    {
        // Same estimate as above, but using the label's current text, with widthWanted as the
        // lower bound.
        float widthNeed = (textComponentRectTrans.anchoredPosition.x + textComponent.text.Length * _letterAverageWidth + 4);
        float width = widthWanted > widthNeed ? widthWanted : widthNeed;

        thisGameObjectRectTransform.sizeDelta = new Vector2(width, height);
        if (_maxWidth < width)
        {
            _maxWidth = width;
        }
        SetMinWidth();
    }

    /// <summary>
    /// Method to set the width of scrollview to SrollView Width
    /// </summary>
    public void ResizeHorizontalScrollTreeViewWindow()
    {
        // Uses the scroll view's width as the minimum row width.
        ResizeHorizontalScrollTreeViewWindowWithValue(thisGameObjectRectTransform.sizeDelta.y, _parentScrollViewRectTransform.sizeDelta.x);
    }

    /// <summary>
    /// Method corrige the width of the background based on text length
    /// </summary>
    private void SetMinWidth()
    {
        StartCoroutine(SetWidthBackground());
    }

    /// <summary>
    /// Coroutine to wait a frame before correcting the background
    /// </summary>
    private IEnumerator SetWidthBackground()
    {
        // Waits until the end of the frame so the text rect reflects the layout of the new text.
        yield return new WaitForEndOfFrame();

        // Text width plus 70 px becomes the layout minimum when it reaches a quarter of the screen
        // width. Otherwise the window width is used, unless the minimum already equals that
        // quarter.
        float widthWanted = (textComponentRectTrans.rect.width) + 70f;
        if (widthWanted >= Screen.width / 4)
        {
            nodeLayoutElement.minWidth = widthWanted;
        }
        else
        {
            if (nodeLayoutElement.minWidth != Screen.width / 4)
            {
                nodeLayoutElement.minWidth = _treeView.WidthWindow;
            }
        }
    }

    /// <summary>
    /// Method to enable/disable the node
    /// </summary>
    private void SetActiveNode(bool value)
    {
        // Shows or hides every visual part of the row. The mask toggle stays hidden on deleted
        // rows, and the pointer handler is removed while hidden so hidden rows ignore clicks.
        if (buttonArrowImage != null)
        {
            buttonArrowImage.gameObject.SetActive(value);
        }

        SelectOverImage.enabled = value;
        textComponent.enabled = value;
        _assemblyImageRectTrans.gameObject.SetActive(value);
        _iconGameObject?.SetActive(value);

        if(!m_is_Delete)
        {
            toggleComponent.gameObject.SetActive(value);
        }

        AddOrDestroyComponentButton(value);

        // the node takes no place in the layout
        nodeLayoutElement.ignoreLayout = !value;
        // Hidden rows are also moved far off-screen to (-1000, -1000) in the model viewer and step
        // editor modes.
        if (AbstractControler.IsModelViewerMode)
        {
            if (!value)
            {
                nodeRectTrans.anchoredPosition = new Vector2(-1000, -1000);
            }
        }
        if (AbstractControler.IsStepEditorMode)
        {
            // In the step editor a deleted row is moved off-screen even when value is true.
            if(_is_Delete)
            {
                nodeRectTrans.anchoredPosition = new Vector2(-1000, -1000);
                return;
            }
            if (!value)
            {
                nodeRectTrans.anchoredPosition = new Vector2(-1000, -1000);
            }

        }
    }

    public void SetOffsetText()
    {
        // The text x is the toggle x plus 25 plus the 25 px image, or plus 40 when a visible
        // materialed icon needs room. For example, a toggle at x = 20 on a materialed row gives 20
        // + 40 + 25 = 85. In the step editor, 15 px is added for each highlight or transparency
        // icon.
        if (AbstractControler.IsExternalViewerMode)
        {
            textComponentRectTrans.anchoredPosition = new Vector2((_is_Materialed ? toggleComponentRectTrans.anchoredPosition.x + 0f + 40f + _assemblyImageSize : toggleComponentRectTrans.anchoredPosition.x + 0f + 25f + _assemblyImageSize), 0f);
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            textComponentRectTrans.anchoredPosition = new Vector2((_is_Materialed && !_is_Delete ? toggleComponentRectTrans.anchoredPosition.x + 0f + 40f + _assemblyImageSize : toggleComponentRectTrans.anchoredPosition.x + 0f + 25f + _assemblyImageSize), 0f);
        }
        else
        {
            textComponentRectTrans.anchoredPosition = new Vector2(toggleComponentRectTrans.anchoredPosition.x + 25f + _assemblyImageSize  + (_is_HighLight ? 15 : 0) + (_is_Transparency ? 15 : 0), 0f);
        }
    }

    /// <summary>
    /// Show/Hide node detail
    /// </summary>
    public void HandleClickbuttonArrow()
    {
        // Flips expansion for this node's subtree, then has the tree view reapply its filter.
        if (_expanded)
        {
            HideShowChildren(false, false);
        }
        else
        {
            HideShowChildren(true, true);
        }

        _treeView.ApplyFilter(false, true);
    }

    /// <summary>
    /// Method to show/hide the parent node and its children clicked
    /// </summary>
    /// <param name="blShow"></param>
    /// <param name="blexpand"></param>
    public void HideShowChildren(bool blShow, bool blexpand)
    {
        // Leaf nodes are left unchanged. Collapsing hides every descendant while each one keeps
        // its own expanded flag. Expanding shows the direct children and recurses with each
        // child's flag, so only branches that were open before reopen.
        if (_isParent)
        {
            foreach (TreeViewNode node in _ListOfChidrens)
            {
                node._active = blShow;
                if (!blShow)
                {
                    node.HideShowChildren(blShow, node._expanded);
                }
                else
                {
                    node.HideShowChildren(node._expanded, node._expanded);
                }
            }

            _expanded = blexpand;
        }
    }

    /// <summary>
    /// Method to show/hide the specified node
    /// </summary>
    public void HideShowNode(bool blShow, bool blexpand)
    {
        // Unlike HideShowChildren, this changes only this node, not its children.
        _active = blShow;
        _expanded = blexpand;
    }

    /// <summary>
    /// Method called when the toggle value is changed
    /// </summary>
    public void HandleToggleValueChanged(bool bl)
    {
        // Pushes the new masked state to the model element, turns the ancestors back on, then
        // applies the state to this whole subtree. The shared flag blocks a nested call while this
        // is running.
        if (!_isRecursivelyModifyingVisible)
        {
            _isRecursivelyModifyingVisible = true;
            _mdlRef.SetMasked(bl, _is_Init);
            ReativateParentOnlyWitoutRecursion(gameObject.GetComponent<TreeViewNode>());
            SetVisibily(bl);
            _isRecursivelyModifyingVisible = false;
            if (AbstractControler.Mode == UserMode.ExternalViewer)
            {
                ViewExternalViewer.Instance.SetHasModificationInstantBar();
            }
        }
    }

    /// <summary>
    /// Method to show/hide the current node and its childen
    /// </summary>
    /// <param name="bl"></param>
    public void SetVisibily(bool bl)
    {
        // Applies the masked state to this node and, if it is a parent, to all of its descendants.
        _is_Masked = bl;
        if (_isParent)
        {
            foreach (TreeViewNode node in _ListOfChidrens)
            {
                node.SetVisibily(bl);
            }
        }
    }

    /// <summary>
    /// Method to reativate the parents node based on the child node
    /// </summary>
    /// <param name="child"></param>
    private void ReativateParentOnlyWitoutRecursion(TreeViewNode child)
    {
        // Climbs from the clicked node through its parent-flagged parents and turns each one on.
        // The node where the climb stops is also set on; for the clicked node itself, SetVisibily
        // then overwrites that.
        if (child._nodeParent != null && child._nodeParent._isParent)
        {
            child._nodeParent._is_Masked = true;
            child._nodeParent.toggleComponent._isSelected = true;
            ReativateParentOnlyWitoutRecursion(child._nodeParent);
        }
        else
        {
            child._is_Masked = true;
            child.toggleComponent._isSelected = true;
        }
    }

    public void OnPointerClick()
    {
        // A left click, or a right click with nothing selected, follows the modifier keys. Ctrl
        // adds this element to the selection and flips _isSelect. Shift selects a range. A plain
        // click replaces the selection. A right click with a selection also replaces it. Each
        // click then refreshes the current mode's panel.
        if (!Input.GetMouseButtonUp(1) || AbstractControler.AbstractInstance.GetSelectionList().Count <= 0)
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                AbstractControler.AbstractInstance.AddObjectToSelection(_mdlRef, true);
                AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();

                if (_isSelect)
                {
                    _isSelect = false;
                }
                else
                {
                    _isSelect = true;
                }
            }
            else if (Input.GetKey(KeyCode.LeftShift))
            {
                TreeViewNode treeViewNode = _treeView.GetSelectedNode();
                TreeViewNode nodeEnd = this;

                // When this node is already the selected one, the range runs from this node to the
                // tree view's second selected node.
                if(treeViewNode == this)
                {
                    treeViewNode = nodeEnd;
                    nodeEnd = _treeView.GetSecondSelectedNode(this);
                }

                _treeView.SelectRangeOfNode(treeViewNode, nodeEnd);
            }
            else
            {
                AbstractControler.AbstractInstance.DeselectAllSelectedAndSelectObjects(_mdlRef);
                AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
                _isSelect = true;
            }
        }
        else if (Input.GetMouseButtonUp(1) && AbstractControler.AbstractInstance.GetSelectionList().Count > 0)
        {
            AbstractControler.AbstractInstance.DeselectAllSelectedAndSelectObjects(_mdlRef);
            AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
            _isSelect = true;
        }

        if (AbstractControler.IsExternalViewerMode)
        {
            ViewExternalViewer.Instance.UpdateSettingMenuWithCurrentSelection();
        }

        if (AbstractControler.IsModelViewerMode)
        {
            ViewEditor.Instance.UpdateSettingMenuWithCurrentSelection();
        }

        if (AbstractControler.IsStepEditorMode)
        {
            ViewEditor.Instance.UpdateAnimationPanelWithCurrentSelection();
        }

    }

    public void OnPointerEnter()
    {
        // The hover color depends on whether the node is animated.
        if (_isAnimated)
        {
            if (SelectOverImage.color != AnimatedOverColor)
            {
                SelectOverImage.color = AnimatedOverColor;
            }
        }
        else
        {
            if (SelectOverImage.color != SelectedOverColor)
            {
                SelectOverImage.color = SelectedOverColor;
            }
        }
    }

    public void OnPointerExit()
    {
        // On exit the overlay color is restored in priority order: selected, then animated, then
        // isolated, then unselected.
        if (m_isSelect)
        {
            if (SelectOverImage.color != SelectedColor)
            {
                SelectOverImage.color = SelectedColor;
            }
        }
        else
        {
            if (m_isAnimated)
            {
                if (SelectOverImage.color != AnimatedColor)
                {
                    SelectOverImage.color = AnimatedColor;
                }
            }
            else
            {
                if(_nodeIsIsolate)
                {
                    SelectOverImage.color = _isolationSelectColor;
                    return;
                }
                if (SelectOverImage.color != UnselectedColor)
                {
                    SelectOverImage.color = UnselectedColor;
                }
            }
        }
    }

    public void Select()
    {
        AddNodeObjectToCurrentSelection(true, true);
        _isSelect = true;
    }

    public void Unselect()
    {
        // Makes this element the only selection in the controller, then clears this row's flag.
        AbstractControler.AbstractInstance.DeselectAllSelectedAndSelectObjects(_mdlRef);
        AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
        _isSelect = false;
    }

    public void AddNodeObjectToCurrentSelection(bool reloadVirtual = true, bool highlight = true)
    {
        AbstractControler.AbstractInstance.AddObjectToSelection(_mdlRef, highlight);
        if (reloadVirtual)
        {
            AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
        }
    }

    private void CreateIconGameObject(ref Image imageToSet, IconType icon)
    {
        // Every icon type gets a child object named "IconMaterialed", 18 x 18 px, anchored and
        // pivoted at the left middle of the row.
        var IconPopup = new GameObject("IconMaterialed");
        IconPopup.transform.parent = this.transform;
        RectTransform rectTransform = IconPopup.AddComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0f, 0.5f);
        rectTransform.anchorMax = new Vector2(0f, 0.5f);
        rectTransform.pivot = new Vector2(0f, 0.5f);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 18f);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 18f);
        Vector2 offsetPosition = Vector2.zero;

        imageToSet = IconPopup.AddComponent<Image>();
        imageToSet.preserveAspect = true;

        switch (icon)
        {
            case (IconType.Recycle):
                {
                    imageToSet.sprite = IconDeleteSprite;
                    break;
                }
            case (IconType.Materialed):
                {
                    imageToSet.sprite = IconMaterialedSprite;
                    break;
                }
            case (IconType.Highlight):
                {
                    imageToSet.sprite = IconHighlightSprite;
                    break;
                }
            case (IconType.Transparency):
                {
                    imageToSet.sprite = IconTransparencySprite;
                    break;
                }
            default: { break; }
        }

        // Most icons sit at toggle x + 40. The grey recycle icon sits at toggle x + 22.6, where
        // the hidden toggle would be. For example, a toggle at x = 30 gives 70 or 52.6.
        if (icon != IconType.Recycle)
        {
            offsetPosition = 20 * Vector2.right;
        }
        else
        {
            offsetPosition = 2.6f * Vector2.right;
            imageToSet.color = Color.gray;
        }

        rectTransform.anchoredPosition = this.toggleComponentRectTrans.anchoredPosition + offsetPosition + Vector2.right * 20f;

        // Clicking an icon acts like clicking the row, and in the external viewer it also opens
        // the settings menu.
        Utils.AddEventTriggerGameObject(IconPopup, EventTriggerType.PointerClick, () => {
            OnPointerClick();
            if(AbstractControler.IsExternalViewerMode)
            {
                ViewExternalViewer.Instance.ShowHideSettingsMenu(true);
            }
        });

        // Overwritten by each new icon, so only the latest one follows SetActiveNode.
        _iconGameObject = IconPopup;
    }

    /// <summary>
    /// Set Button for leaf
    /// </summary>
    private void AddOrDestroyComponentButton(bool add = true)
    {
        // Adds the handler only when it is missing, and gives it a back-reference to this node.
        if (add && button == null)
        {
            button = gameObject.AddComponent<TreeViewNodeButton>();
            button._node = this;
        }

        if (!add && button != null)
        {
            // Destroy takes effect after the current frame, so the field still compares non-null
            // here and is cleared, letting a later add create a fresh handler.
            Destroy(button);

            if (button != null)
                button = null;
        }
    }

    /// <summary>
    /// Chooses the sprite and the horizontal offset in CreateIconGameObject.
    /// </summary>
    private enum IconType
    {
        Recycle,
        Materialed,
        Highlight,
        Transparency
    }
}

/// <summary>
/// Class is called for each node for pointer OnClick() and else
/// </summary>
public class TreeViewNodeButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public TreeViewNode _node;

    public void OnPointerClick(PointerEventData eventData)
    {
        _node.OnPointerClick();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _node.OnPointerEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _node.OnPointerExit();
    }
}
