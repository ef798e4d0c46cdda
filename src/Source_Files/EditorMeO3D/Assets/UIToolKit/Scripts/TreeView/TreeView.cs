/*
 * Shows a 3D object hierarchy as a scrollable tree panel and keeps it in step with the model. The
 * hierarchy is held as a flat, depth-first list of TreeViewNode objects (ListOfTreeView), and
 * every other method walks that list. CreateOrUpdateTree builds the list on its first call. Later
 * calls rebind the existing nodes to model elements, with _indexTreeView as a shared cursor. A
 * text filter and five flag filters mark matching nodes and their ancestors as _filtered.
 * Selection, isolation and scrolling build on that marking. InitTreevView must run before opening,
 * closing or resizing, because those steps use the RectTransforms and minimum sizes it caches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TreeView : AbstractWindowView
{
    [SerializeField]
    private GameObject _deplier = null;
    [SerializeField]
    private GameObject _replier = null;

    [SerializeField]
    public GameObject _ScrollView = null;
    [SerializeField]
    private GameObject FondList = null;
    [SerializeField]
    private GameObject _ButtonCancel = null;
    [SerializeField]
    private TMP_InputField _InputFilter = null;

    [SerializeField]
    private GameObject _popupFilter = null;

    /// <summary>
    /// Pre-order list of every node: each root is followed by all of its descendants, so index 0 is
    /// the first root.
    /// </summary>
    private List<TreeViewNode> ListOfTreeView = null;
    /// <summary>
    /// Cursor that CreateOrUpdateTree and UpdateChild share while they walk the model in the same
    /// order the list was built.
    /// </summary>
    private int _indexTreeView = 0;

    //REFERENCE TO FILTERS TOGGLE
    [SerializeField]
    private GameObject goMaterialedFilter = null;
    [SerializeField]
    private GameObject goDeletedFilter = null;
    [SerializeField]
    private GameObject goHiddenFilter = null;
    [SerializeField]
    private GameObject goHighlightFilter = null;
    [SerializeField]
    private GameObject goTransparencyFilter = null;
    GameObject goListFilterType;

    //REFERENCE TO PREFAB FOR NODE TYPE
    [SerializeField]
    private GameObject _prefabNodeWithChildren = null;
    [SerializeField]
    private GameObject _prefabNodeNoChildren = null;
    [SerializeField]
    private GameObject _prefabNodeWithChildrenHidden = null;
    [SerializeField]
    private GameObject _prefabNodeNoChildrenHidden = null;

    //AESTHETIC CHANGESE
    [SerializeField]
    private RectTransform _toolTipsRectTransform;

    private RectTransform _rectTransformTreeView;
    private RectTransform _scrollRectTranform;
    private RectTransform _inputFilterRectransform;
    private RectTransform _deplierRectTransform;
    private RectTransform _replierRectTransform;
    /// <summary>
    /// The _min fields are read from the layout in InitTreevView and act as lower bounds. The _last
    /// fields hold the sizes committed by EndDragTreeView, and drag deltas are added to them.
    /// </summary>
    private float _minWidthSizeTreeView;
    private float _minWidthSizeInputFieldText;
    private float _minSpaceBetweenTreeviewAndInputFieldText;
    private float _minSpaceBetweenTreeviewAndToolTips;
    private float _minPosToolTips;
    private float _lastWidthSizeTreeView;
    private float _lastWidthSizeInputFieldText;
    private float _lastPosToolTips;

    private bool blFilterHidden = false;
    private bool blFilterHighlight = false;
    private bool blFilterDeleted = false;
    private bool blFilterMaterialed = false;
    private bool blFilterTransparency = false;
    public string _stFilter = "";
    /// <summary>
    /// Handle to the pending delayed text filter, kept so that a new keystroke can stop it before
    /// starting another.
    /// </summary>
    private IEnumerator _coroutineFilter;

    public override void OnClickOpenWindow()
    {
        base.OnClickOpenWindow();
        _deplier.SetActive(false);
        _replier.SetActive(true);
        // A zero offsetMin puts the panel back at its anchor. OnClickCloseWindow shifts it left by
        // its own width instead.
        _rectTransformTreeView.offsetMin = new Vector2(0, 0);
        _ScrollView.GetComponent<ScrollRect>().enabled = true;

        // Exactly one layout neighbour is updated, chosen by the current mode. After that the
        // camera is resized in every mode.
        if (AbstractControler.IsStepEditorMode)
        {
            ViewEditor.Instance.ResizeFooter();
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            ViewEditor.Instance.ResizeTreeView();
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            ViewExternalViewer.Instance.MoveExitIsolationButtonWithTreeView();
            ViewExternalViewer.Instance.MoveMinimalMenuWithTreeView();
            ViewExternalViewer.Instance.MoveReturnButtonWithTreeView();
            ViewExternalViewer.Instance.MovePositionContainerGuideWithTreeView();
            ViewExternalViewer.Instance.UpdateGizmoPosition();
        }

        AbstractView.AbstractInstance.ResizeCamera();
    }

    public override void OnClickCloseWindow()
    {
        base.OnClickCloseWindow();
        _deplier.SetActive(true);
        _replier.SetActive(false);
        // Calcul de la position en fonction de la taille de la window
        GetComponent<RectTransform>().offsetMin = new Vector2(-WidthWindow, 0);
        // While the panel is off screen, the ScrollRect is disabled so it handles no scroll or
        // drag input.
        _ScrollView.GetComponent<ScrollRect>().enabled = false;

        if (AbstractControler.IsEditorMode)
        {
            ViewEditor.Instance.ResizeFooter();
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            ViewExternalViewer.Instance.MoveExitIsolationButtonWithTreeView();
            ViewExternalViewer.Instance.MoveMinimalMenuWithTreeView();
            ViewExternalViewer.Instance.MoveReturnButtonWithTreeView();
            ViewExternalViewer.Instance.MovePositionContainerGuideWithTreeView();
            ViewExternalViewer.Instance.UpdateGizmoPosition();
        }
        AbstractView.AbstractInstance.ResizeCamera();
    }

    /// <summary>
    /// Caches the RectTransforms and takes the current widths and positions as minimums and
    /// starting values. For example, a scroll view 300 wide and an input field 200 wide give a
    /// minimum gap of 100. ResizeInputFieldText keeps that gap below half the screen width.
    /// </summary>
    public void InitTreevView()
    {
        Init();
        _rectTransformTreeView = GetComponent<RectTransform>();

        _scrollRectTranform = _ScrollView.GetComponent<RectTransform>();
        _minWidthSizeTreeView = _scrollRectTranform.sizeDelta.x;
        _lastWidthSizeTreeView = _minWidthSizeTreeView;

        _inputFilterRectransform = _InputFilter.gameObject.GetComponent<RectTransform>();
        _minWidthSizeInputFieldText = _inputFilterRectransform.sizeDelta.x;
        _lastWidthSizeInputFieldText = _minWidthSizeInputFieldText;
        _minSpaceBetweenTreeviewAndInputFieldText = _lastWidthSizeTreeView - _lastWidthSizeInputFieldText;

        _deplierRectTransform = _deplier.GetComponent<RectTransform>();
        _replierRectTransform = _replier.GetComponent<RectTransform>();

        _minPosToolTips = _toolTipsRectTransform.anchoredPosition.x;
        _lastPosToolTips = _minPosToolTips;
        _minSpaceBetweenTreeviewAndToolTips = _lastWidthSizeTreeView - _lastPosToolTips;

        if (AbstractControler.IsStepEditorMode)
        {
            // In both editor modes the top edge is pushed down by the header height, so the panel
            // starts below the header. The external viewer uses the full height.
            _rectTransformTreeView.offsetMax = new Vector2(_rectTransformTreeView.offsetMax.x, -ViewEditor.Instance.GetHeaderRectWindow().height);
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            _rectTransformTreeView.offsetMax = new Vector2(_rectTransformTreeView.offsetMax.x, -ViewEditor.Instance.GetHeaderRectWindow().height);
        }
        else if (AbstractControler.IsExternalViewerMode)
        {
            _rectTransformTreeView.offsetMax = new Vector2(_rectTransformTreeView.offsetMax.x, 0);
        }

        // The static maximum node width is set from the scroll view width at init time.
        TreeViewNode._maxWidth = WidthWindow;
    }

    /// <summary>
    /// When the list is null or empty, this builds a node for each element. Otherwise it reuses the
    /// existing nodes and only swaps their model references, so no GameObjects are created. The
    /// rebind assumes the model still has the same elements in the same depth-first order.
    /// </summary>
    public void  CreateOrUpdateTree(Object3DList scene3Dmodel)
    {
        if (ListOfTreeView == null || ListOfTreeView.Count == 0)
        {
            InitGOprefabAndRef();
            ListOfTreeView = new List<TreeViewNode>();

            string filter = null;
            // A preset filter string is passed to the nodes only in external viewer mode, and only
            // when it is not empty.
            if (AbstractControler.IsExternalViewerMode && !(string.IsNullOrEmpty(My3DplayerManager.Instance.FilterTreeView)))
            {
                filter = My3DplayerManager.Instance.FilterTreeView;
            }

            foreach (Object3DElement meo3D in scene3Dmodel.GetParentsList())
            {

                // In step editor mode, an element whose IsNotDelete is false is skipped together
                // with its whole subtree, because DrawChild is not called for it.
                if (!AbstractControler.IsStepEditorMode || (AbstractControler.IsStepEditorMode && ((Object3DElementEditor)meo3D).IsNotDelete()))
                {
                    TreeViewNode node = CreateTreeViewNode(meo3D, 0, 0, null, null, filter);
                    ListOfTreeView.Add(node);
                    DrawChild(meo3D, 0, node._ListOfChidrens, node, filter);
                }
            }
        }
        else
        {
            // In step editor mode, a root is rebound only if its GameObject instance ID matches
            // the node at the cursor, so skipped elements do not move the cursor. Example: nodes
            // were built for A and C with B left out. Walking A, B, C, A matches index 0, B fails
            // against C's node, and C matches index 1.
            _indexTreeView = 0;
            foreach (Object3DElement meo3D in scene3Dmodel.GetParentsList())
            {
               
                if ((!AbstractControler.IsStepEditorMode || (AbstractControler.IsStepEditorMode && ListOfTreeView[_indexTreeView]._mdlRef.GetGameObject().GetInstanceID() == meo3D.GetGameObject().GetInstanceID())))
                {
                    ListOfTreeView[_indexTreeView]._mdlRef = meo3D;
                    _indexTreeView++;
                    UpdateChild(meo3D);
                }
            }
        }
    }

    /// <summary>
    /// Level is raised before the loop, so a root's direct children are level 1. The index counts
    /// only the siblings that were kept. Each node goes into its parent's child list and into the
    /// flat list, which gives the pre-order layout.
    /// </summary>
    void DrawChild(Object3DElement meo3D, int Level, List<TreeViewNode> ListOfChildrens, TreeViewNode nodeParent, string filter = null)
    {
        int index = 0;
        Level++;
        foreach (Object3DElement child in meo3D.GetChilds())
        {
            if (!AbstractControler.IsStepEditorMode || (AbstractControler.IsStepEditorMode && ((Object3DElementEditor)child).IsNotDelete()))
            {
                TreeViewNode node = CreateTreeViewNode(child, Level, index, null, nodeParent, filter);
                ListOfChildrens.Add(node);
                ListOfTreeView.Add(node);
                index++;
                DrawChild(child, Level, node._ListOfChidrens, node, filter);
            }
        }
    }

    /// <summary>
    /// Picks one of four prefabs. Levels 0 and 1 use the normal prefabs and start active; deeper
    /// levels use the hidden variants and start inactive. Within each pair, the choice depends on
    /// whether the element has children. Both callers pass null for ListOfChidrens. The instance is
    /// parented to FondList, the content that scrolls.
    /// </summary>
    TreeViewNode CreateTreeViewNode(Object3DElement meo3d, int level, int index, List<TreeViewNode> ListOfChidrens, TreeViewNode nodeParent, string filter = null)
    {
        bool isActive = false;
        GameObject prefab = _prefabNodeNoChildren;

        if (level < 2)
        {
            isActive = true;
            if (meo3d.GetChilds().Count > 0)
            {
                prefab = _prefabNodeWithChildren;
            }
            else
            {
                prefab = _prefabNodeNoChildren;
            }
        }
        else
        {
            if (meo3d.GetChilds().Count > 0)
            {
                prefab = _prefabNodeWithChildrenHidden;
            }
            else
            {
                prefab = _prefabNodeNoChildrenHidden;
            }
        }

        GameObject prefabTreeView = (GameObject)Instantiate(prefab, FondList.transform);
        TreeViewNode nodePrefabTreeView = prefabTreeView.GetComponent<TreeViewNode>();
        nodePrefabTreeView.Setup(meo3d.GetName(), level, index, isActive, (meo3d.GetChilds().Count > 0), ListOfChidrens, meo3d, nodeParent, this, filter);

        return nodePrefabTreeView;
    }

    /// <summary>
    /// Shows only the filter toggles that fit the mode. Materialed appears in the model and
    /// external viewers, Deleted only in the model viewer, Hidden always, and Highlight and
    /// Transparency only outside those two viewers.
    /// </summary>
    void InitGOprefabAndRef()
    {
        //INIT REFERENCE TO UI TOGGLE
        goMaterialedFilter.SetActive(AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode);
        goDeletedFilter.SetActive(AbstractControler.IsModelViewerMode);
        goHiddenFilter.SetActive(true);
        goHighlightFilter.SetActive(!(AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode));
        goTransparencyFilter.SetActive(!(AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode));

        if(AbstractControler.IsExternalViewerMode)
        {
            List<GameObject> activeGoList = new List<GameObject>();
            activeGoList.Add(goMaterialedFilter);
            activeGoList.Add(goDeletedFilter);
            activeGoList.Add(goHiddenFilter);
            activeGoList.Add(goHighlightFilter);
            activeGoList.Add(goTransparencyFilter);

            int activeGoCount=0;

            foreach(GameObject go in activeGoList)
            {
                activeGoCount += go.activeSelf ? 1 : 0;
            }

            // In external viewer mode the popup height is (toggle height + spacing) × active
            // toggles + top and bottom padding. For example, with height 30, spacing 5, two active
            // toggles and padding 10 and 10: 35 × 2 + 20 = 90.
            var vlg = goTransparencyFilter.transform.parent.GetComponent<VerticalLayoutGroup>();
            _popupFilter.GetComponent<RectTransform>().sizeDelta = new Vector2(_popupFilter.GetComponent<RectTransform>().rect.width,
                (goTransparencyFilter.GetComponent<RectTransform>().sizeDelta.y+vlg.spacing) * activeGoCount + vlg.padding.top + vlg.padding.bottom);
        }
    }

    /// <summary>
    /// Clears every filter before copying model state into the nodes.
    /// </summary>
    public void UpDateTreeView()
    {
        ResetFilters();
        SetTreeViewNodeState();
    }

    public void UpdateTreeViewNodeNameWithFilter(string filter)
    {
        foreach(TreeViewNode node in ListOfTreeView)
        {
            node.UpdateTextWithFilter(filter);
        }
    }

    void UpdateChild(Object3DElement meob3d)
    {
        // Outside step editor mode, id keeps -1 but is never compared, because the condition
        // short-circuits.
        int id = -1;
        if (AbstractControler.IsStepEditorMode)
        {
            id = ListOfTreeView[_indexTreeView]._mdlRef.GetGameObject().GetInstanceID();
        }
        
        // In step editor mode, id is read again from the node at the cursor before each child, so
        // each child is checked against the next node still waiting to be rebound.
        foreach (Object3DElement child in meob3d.GetChilds())
        {
            if (AbstractControler.IsStepEditorMode)
            {
                id = ListOfTreeView[_indexTreeView]._mdlRef.GetGameObject().GetInstanceID();
            }
            if (!AbstractControler.IsStepEditorMode || (AbstractControler.IsStepEditorMode && id == child.GetGameObject().GetInstanceID()))
            {
                ListOfTreeView[_indexTreeView]._mdlRef = child;
                // The cursor moves on only while it is below the last index, so the final element
                // cannot push it out of range.
                if (_indexTreeView < ListOfTreeView.Count - 1)
                {
                    _indexTreeView++;
                }
                
                UpdateChild(child);
            }
        }
    }

    /// <summary>
    /// The first entry always gets true as its first argument and !Fold as its second. Every other
    /// entry gets !Fold for both.
    /// </summary>
    public void FoldUpTreeListView(bool Fold)
    {
        ListOfTreeView[0].HideShowNode(true, !Fold);
        for (int i = 1; i < ListOfTreeView.Count; i++)
        {
            ListOfTreeView[i].HideShowNode(!Fold, !Fold);
        }
    }

    public void SetTreeViewNodeState()
    {
        // Copies model state into each node field only where it differs, and only for the fields
        // that fit the current mode.
        foreach (TreeViewNode node in ListOfTreeView)
        {
            if (node._is_Masked != node._mdlRef.IsMasked())
            {
                node._is_Init = false;

                node._is_Masked = node._mdlRef.IsMasked();

                node._is_Init = true;
            }

            if (AbstractControler.IsExternalViewerMode)
            {
                if (node._is_Materialed != ((Object3DElementEditor)node._mdlRef).IsMaterialed())
                {
                    node._is_Materialed = ((Object3DElementEditor)node._mdlRef).IsMaterialed();
                }

                // The materialed flag is also written again when only the icon colour differs from
                // the material's albedo colour, even if the flag value itself is unchanged.
                if ( node._IconMaterialed != null && ((Object3DElementEditor)node._mdlRef).GetMaterialedMaterial() != null &&
                    node._IconMaterialed.color != ((Object3DElementEditor)node._mdlRef).GetMaterialedMaterial().m_albedoColor)
                {
                    node._is_Materialed = ((Object3DElementEditor)node._mdlRef).IsMaterialed();
                }
                
            }
            else if (AbstractControler.IsModelViewerMode)
            {
                if (node._is_Materialed != ((Object3DElementEditor)node._mdlRef).IsMaterialed())
                {
                    node._is_Materialed = ((Object3DElementEditor)node._mdlRef).IsMaterialed();
                }

                if (node._IconMaterialed != null && ((Object3DElementEditor)node._mdlRef).GetMaterialedMaterial() != null &&
                    node._IconMaterialed.color != ((Object3DElementEditor)node._mdlRef).GetMaterialedMaterial().m_albedoColor)
                {
                    node._is_Materialed = ((Object3DElementEditor)node._mdlRef).IsMaterialed();
                }

                // _is_Delete is the inverse of IsNotDelete, so equal values mean the two are out
                // of step.
                if (node._is_Delete == ((Object3DElementEditor)node._mdlRef).IsNotDelete())
                {
                    node._is_Delete = !((Object3DElementEditor)node._mdlRef).IsNotDelete();
                }
            }
            else if (AbstractControler.IsStepEditorMode)
            {
                // The highlight and transparency flags are written whenever they differ or are
                // currently true, so a highlighted or transparent node is reassigned on every
                // call.
                if (node._is_HighLight != ((Object3DElementEditor)node._mdlRef).IsHighlight() ||
                    ((Object3DElementEditor)node._mdlRef).IsHighlight())
                {
                    node._is_HighLight = ((Object3DElementEditor)node._mdlRef).IsHighlight();
                }

                if (node._is_Transparency != ((Object3DElementEditor)node._mdlRef).IsTransparency() ||
                    ((Object3DElementEditor)node._mdlRef).IsTransparency())
                {
                    node._is_Transparency = ((Object3DElementEditor)node._mdlRef).IsTransparency();
                }
            }
            node.SetOffsetText();
        }
    }

    /// <summary>
    /// Makes the same HideShowNode calls as FoldUpTreeListView(true).
    /// </summary>
    void FoldUpTreeListViewExeptFirst()
    {
        for (int i = 0; i < ListOfTreeView.Count; i++)
        {
            if (i == 0)
            {
                ListOfTreeView[i].HideShowNode(true, false);
            }
            else
            {
                ListOfTreeView[i].HideShowNode(false, false);
            }
        }
    }

    #region SELECTIONS

    public void SelectAnimationTreeViewNode(Object3DElement m_mdlRef)
    {
        SelectTreeViewNodeWithParam(m_mdlRef, false, true);
    }

    public void SelectTreeViewNode(Object3DElement m_mdlRef)
    {
        SelectTreeViewNodeWithParam(m_mdlRef, true, false);
    }

    /// <summary>
    /// Nodes are matched by comparing GetRecursiveName strings, and only the first match in list
    /// order is used. The final ApplyFilter passes false for SetTopPosition, so it does not start a
    /// scroll to the top over the scroll to the node.
    /// </summary>
    void SelectTreeViewNodeWithParam(Object3DElement m_mdlRef, bool select=false, bool animated = false)
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            if (node._mdlRef.GetRecursiveName() == m_mdlRef.GetRecursiveName())
            {
                // A node with a parent has its collapsed ancestors expanded. If that node is not
                // in the current filter result while any filter is active, all filters are cleared
                // so the node can be seen.
                if (node._nodeParent != null)
                {
                    ShowRecursifParent(node);
                    if (!node._filtered) {
                        if (_stFilter != "" || blFilterMaterialed || blFilterDeleted || blFilterHidden || blFilterHighlight || blFilterTransparency)
                        {
                            ResetFilters();
                        }
                    }
                }
                if (select)
                {
                    node._isSelect = true;
                }

                // An animation highlight is set only on a node that is not already selected.
                if(animated && !node._isSelect)
                {
                    node._isAnimated = true;
                }
                if (node != null)
                {
                    StartCoroutine(WaitAndFixedPosition(node));
                }

                break;
            }
        }

        ApplyFilter(true, false);
    }

    /// <summary>
    /// Walks up to the root and expands every collapsed ancestor. It keeps climbing even past
    /// ancestors that are already expanded.
    /// </summary>
    public void ShowRecursifParent(TreeViewNode node)
    {
        
        if (node._nodeParent != null)
        {
            if (node._nodeParent._expanded == false)
            {
                node._nodeParent.HideShowChildren(true, true);
            }
            ShowRecursifParent(node._nodeParent);
        }
    }

    /// <summary>
    /// Waits until the end of the frame so the layout has positioned the node. The content's y is
    /// then set to -nodeY - Screen.height/2, clamped to [0, content height]. Example: with node y
    /// -1500 and a screen 1000 high, 1500 - 500 = 1000. The division is integer division.
    /// </summary>
    IEnumerator WaitAndFixedPosition(TreeViewNode node)
    {
        yield return new WaitForEndOfFrame();
        FondList.GetComponent<RectTransform>().anchoredPosition = new Vector3(FondList.GetComponent<RectTransform>().anchoredPosition.x, Mathf.Clamp(-node.GetComponent<RectTransform>().anchoredPosition.y - (Screen.height / 2), 0, FondList.GetComponent<RectTransform>().sizeDelta.y), 0);
        // Mathf.Clamp returns the upper bound when it is below the lower one, so a negative
        // content height would leave y negative. This check puts it back to 0.
        if (FondList.GetComponent<RectTransform>().anchoredPosition.y < 0)
        {
            FondList.GetComponent<RectTransform>().anchoredPosition = new Vector3(FondList.GetComponent<RectTransform>().anchoredPosition.x, 0, 0);
        }
    }

    /// <summary>
    /// Clears selection on every node. Isolated nodes have their isolation colour applied again.
    /// </summary>
    public void DeSelectAllTreeViewNode()
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            node._isSelect = false;
            if (node.NodeIsIsolate)
            {
                node.SetColorIsolationImage(node.NodeIsIsolate);
            }
        }
    }
    #endregion

    public void DeSelectAllAnimationTreeViewNode()
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            node._isAnimated = false;
        }
    }



    /// <summary>
    /// Destroys each node's GameObject, then the panel itself. ListOfTreeView still holds the
    /// destroyed references afterwards.
    /// </summary>
    public void Delete()
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            Destroy(node.gameObject);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Returns the first selected node in pre-order, or null if none is selected.
    /// </summary>
    public TreeViewNode GetSelectedNode()
    {
        TreeViewNode node = null;
        foreach(TreeViewNode item in ListOfTreeView)
        {
            if (item._isSelect)
            {
                node = item;
                break;
            }
        }
        return node;
    }

    public TreeViewNode GetSecondSelectedNode(TreeViewNode firstSelectedNode)
    {
        TreeViewNode node = null;
        foreach (TreeViewNode item in ListOfTreeView)
        {
            if (item._isSelect && item != firstSelectedNode)
            {
                node = item;
                break;
            }
        }
        return node;
    }


    /// <summary>
    /// Range(first+1, second-first) yields first+1 through second. For example, first=2 and
    /// second=5 give 3, 4 and 5. Equal arguments select nothing, and second &lt; first makes
    /// Enumerable.Range throw because the count is negative.
    /// </summary>
    public void SelectRangeOfNodeByIndex(int first, int second)
    {
        System.Collections.Generic.IEnumerable<int> indexRange = Enumerable.Range(first+1, second - first);

        foreach(int i in indexRange)
        {
            ListOfTreeView[i].Select();
        }
    }

    /// <summary>
    /// Selects in list order, from firstnode through secondnode, both included. If secondnode comes
    /// before firstnode, selection runs from firstnode to the end of the list. If the two are the
    /// same node, only that node is selected.
    /// </summary>
    public void SelectRangeOfNode(TreeViewNode firstnode, TreeViewNode secondnode)
    {
        bool isBetween = false;

        foreach(TreeViewNode item in ListOfTreeView)
        {
            if (item == firstnode || isBetween)
            {
                isBetween = true;
                if (item == secondnode)
                {
                    if (!item._isSelect) { item.Select(); }
                    isBetween = false;
                }
                else if (isBetween)
                {
                    if (!item._isSelect) { item.Select(); }
                }
            }
        }
    }


    #region FILTERS
    /// <summary>
    /// Clears every _filtered mark, then marks matching nodes and their ancestors. A match is a
    /// case-insensitive substring of the node text. With no flag active, an empty string marks
    /// nothing. With flags active, the empty string matches every node, and a node is marked if it
    /// passes any one active flag.
    /// </summary>
    public void SetFilterText(string stFilter)
    {
        _stFilter = stFilter;

        foreach (TreeViewNode node in ListOfTreeView)
        {
            node._filtered = false;
        }

        if (!blFilterMaterialed && !blFilterDeleted && !blFilterHidden && !blFilterHighlight && !blFilterTransparency)
        {
            // liste des node avec le parente
            foreach (TreeViewNode node in ListOfTreeView.Where(item => item.textComponent.text.ToLowerInvariant().Contains(stFilter.ToLowerInvariant())).ToList())
            {
                if (stFilter != "")
                {
                    SetNodeFiltered(node);
                }
            }
        }
        else
        {
            foreach (TreeViewNode node in ListOfTreeView.Where(item => item.textComponent.text.ToLowerInvariant().Contains(stFilter.ToLowerInvariant())).ToList())
            {
                if (blFilterMaterialed || blFilterDeleted || blFilterHidden || blFilterHighlight || blFilterTransparency)
                {
                    if (blFilterMaterialed && node._is_Materialed)
                    {
                        SetNodeFiltered(node);
                    }
                    if (blFilterDeleted && node._is_Delete)
                    {
                        SetNodeFiltered(node);
                    }
                    // The hidden filter keeps nodes whose _is_Masked is false.
                    if (blFilterHidden && !node._is_Masked)
                    {
                        SetNodeFiltered(node);
                    }
                    if (blFilterHighlight && node._is_HighLight)
                    {
                        SetNodeFiltered(node);
                    }
                    if (blFilterTransparency && node._is_Transparency)
                    {
                        SetNodeFiltered(node);
                    }
                }
            }
        }

        ApplyFilter(true, true);
    }

    /// <summary>
    /// Each flag setter runs SetFilterText again with the stored text, so the text and flag filters
    /// stay combined.
    /// </summary>
    public void SetFilterMaterialed(bool bl)
    {
        blFilterMaterialed = bl;
        SetFilterText(_stFilter);
    }

    public void SetFilterDeleted(bool bl)
    {
        blFilterDeleted = bl;
        SetFilterText(_stFilter);
    }

    public void SetFilterHidden(bool bl)
    {
        blFilterHidden = bl;
        SetFilterText(_stFilter);
    }

    public void SetFilterHighlight(bool bl)
    {
        blFilterHighlight = bl;
        SetFilterText(_stFilter);
    }

    public void SetFilterTransparency(bool bl)
    {
        blFilterTransparency = bl;
        SetFilterText(_stFilter);
    }

    void SetNodeFiltered(TreeViewNode node)
    {
        node._filtered = true;
        SetRecursiveParentsToFilter(node);
    }

    /// <summary>
    /// Marks every ancestor up to the root as filtered and expanded, so the path to a matching node
    /// stays open.
    /// </summary>
    void SetRecursiveParentsToFilter(TreeViewNode node)
    {
        if (node._nodeParent != null)
        {
            node._nodeParent._filtered = true;
            node._nodeParent._expanded = true;
            SetRecursiveParentsToFilter(node._nodeParent);
        }
    }

    /// <summary>
    /// Hides the popup, clears the text and all five flags, and sets the toggles that the current
    /// mode shows back to off.
    /// </summary>
    void ResetFilters()
    {
        _popupFilter.SetActive(false);

        blFilterDeleted = blFilterHidden = blFilterHighlight = blFilterMaterialed = blFilterTransparency = false;
        _stFilter = "";
        _InputFilter.text = "";
        _ButtonCancel.SetActive(false);
        goHiddenFilter.GetComponent<Toggle>().isOn = false;

        if (AbstractControler.IsExternalViewerMode)
        {
            goMaterialedFilter.GetComponent<Toggle>().isOn = false;
           
        }
        else if (AbstractControler.IsModelViewerMode)
        {
            goDeletedFilter.GetComponent<Toggle>().isOn = false;
            goMaterialedFilter.GetComponent<Toggle>().isOn = false;
        }
        else if (AbstractControler.IsStepEditorMode)
        {
            goHighlightFilter.GetComponent<Toggle>().isOn = false;
        }
        
    }

    /// <summary>
    /// If any filter is active, this can scroll to the first node. With no filter active, Reset set
    /// to true leads to ResetActiveNode.
    /// </summary>
    public void ApplyFilter(bool Reset = true, bool SetTopPosition = true)
    {
        if (_stFilter != "" || blFilterMaterialed || blFilterDeleted || blFilterHidden || blFilterHighlight || blFilterTransparency)
        {
            if (SetTopPosition)
            {
                StartCoroutine(WaitAndFixedPosition(ListOfTreeView[0]));
            }

            foreach (TreeViewNode node in ListOfTreeView.Where(item => item._filtered == false).ToList())
            {
                node._filtered = false;
            }
        }
        else if (Reset)
        {
            ResetActiveNode();
        }
    }

    /// <summary>
    /// For each inactive node, the parent's _expanded flag is cleared. Isolated nodes lose their
    /// isolation colour.
    /// </summary>
    public void ResetActiveNode()
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            node._active = node._active;

            if (!node._active)
            {
                node._nodeParent._expanded = false;
            }

            if (node.NodeIsIsolate)
            {
                node.SetColorIsolationImage(false);
            }
        }
    }

    private void ResetColorTreeViewIsolation()
    {
        foreach (TreeViewNode node in ListOfTreeView)
        {
            node.SetColorIsolationImage(false);
        }
    }

    /// <summary>
    /// With empty text, isolation is stopped and the field cleared right away. Otherwise the filter
    /// waits for 0.5 s of frame time, which Return cuts short. It then isolates every node whose
    /// text matches.
    /// </summary>
    IEnumerator WaitBeforeApplyTextFilter(string inputText)
    {
        if (inputText == "")
        {
            ControlerExternalViewer.Instance.StopIsolation();
            ResetInputFieldIsolation();
            yield break;
        }

        //Attends 0,5 seconde avant d'appliquer le filtre
        float _timeWaiting = 0.5f;

        // Return sets the timer to zero, and deltaTime makes it negative, so the loop ends after
        // one more frame. At 60 fps a full wait is about 30 frames.
        while (_timeWaiting > 0)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                _timeWaiting = 0;
            }

            _timeWaiting -= Time.deltaTime;
            yield return null;
        }

        _ButtonCancel.SetActive(true);
        SetFilterText(inputText);

        // Any running isolation is stopped and its colours cleared before the new set of matches
        // is isolated.
        if (ControlerExternalViewer.Instance.IsActiveIsolation())
        {
            ControlerExternalViewer.Instance.StopIsolation();
            ResetColorTreeViewIsolation();
        }

        // Uses the same case-insensitive match as SetFilterText but ignores the flag filters.
        List<TreeViewNode> activeNodeInTreeview = ListOfTreeView.Where(item => item.textComponent.text.ToLowerInvariant().Contains(inputText.ToLowerInvariant())).ToList();

        for (int i = 0; i < activeNodeInTreeview.Count; i++)
        {
            // The matches are added to the selection and isolation is started while they are still
            // selected. Deselection comes last.
            activeNodeInTreeview[i].AddNodeObjectToCurrentSelection(false, false);
            activeNodeInTreeview[i].SetColorIsolationImage(true);
        }

        AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
        ControlerExternalViewer.Instance.StartIsolation();
        AbstractControler.AbstractInstance.DeselectAllSelectedObjects(false);
    }

    /// <summary>
    /// Clears the cancel button, the field and the text filter. It does not stop isolation on its
    /// own; the empty-text path calls StopIsolation first.
    /// </summary>
    public void ResetInputFieldIsolation()
    {
        _ButtonCancel.SetActive(false);
        _InputFilter.text = "";
        SetFilterText("");
    }

    #endregion

    #region Click handled
    public void OnClickFoldTree(bool b)
    {
        FoldUpTreeListView(b);
    }

    public void OnClickOpenFilterPopup()
    {
        if (!_popupFilter.activeSelf)
        {
            _popupFilter.SetActive(true);
        }
    }

    public void OnClickDeleteFilterText()
    {
        _InputFilter.text = "";
        SetFilterText("");
    }

    /// <summary>
    /// In external viewer mode each keystroke stops the pending delayed filter and starts a new
    /// one, so only the text left after a 0.5 s pause is applied. Other modes filter on every
    /// change.
    /// </summary>
    public void OnInputFilterChange(string stInput)
    {
        if (AbstractControler.IsExternalViewerMode)
        {
            if(_coroutineFilter!=null)
            {
                StopCoroutine(_coroutineFilter);
                _coroutineFilter = null;
            }

            _coroutineFilter = WaitBeforeApplyTextFilter(stInput);
            StartCoroutine(_coroutineFilter);
        }
        else
        {
            SetFilterText(stInput);
        }

    }

    public void OnClickDeletedFilter(bool bl)
    {
        SetFilterDeleted(bl);
    }

    public void OnClickMaterialedFilter(bool bl)
    {
        SetFilterMaterialed(bl);
    }

    public void OnClickHiddenFilter(bool bl)
    {
        SetFilterHidden(bl);
    }

    public void OnClickHighlightFilter(bool bl)
    {
        SetFilterHighlight(bl);
    }

    public void OnClickTransparencyFilter(bool bl)
    {
        SetFilterTransparency(bl);
    }

    #endregion

    /// <summary>
    /// Width and height come from the scroll view, not from the panel root.
    /// </summary>
    public override float WidthWindow => _ScrollView.GetComponent<RectTransform>().rect.width;
    public override float HeightWindow =>  _ScrollView.GetComponent<RectTransform>().rect.height;

    /// <summary>
    /// The x position is the panel's offsetMin: 0 when open and minus the width when closed. The y
    /// position and the size come from the scroll view.
    /// </summary>
    public override Rect GetRectWindow()
    {
        return new Rect(new Vector2(_rectTransformTreeView.offsetMin.x, _scrollRectTranform.offsetMin.y), _scrollRectTranform.rect.size);
    }

    public bool IsInsideTreeView(Vector2 position)
    {
        if (!_isOpen)
            return false;

        return GetRectWindow().Contains(position);
    }

    /// <summary>
    /// Returns the width of whichever of the two buttons is active on its own, or 0 if both or
    /// neither are active.
    /// </summary>
    public float WidthDeplierReplier
    {
        get
        {
            if ( _deplier.activeSelf && !_replier.activeSelf)
                return _deplierRectTransform.rect.width;
            else if (!_deplier.activeSelf && _replier.activeSelf)
                return _replierRectTransform.rect.width;
            return 0;
        }
    }

    /// <summary>
    /// The argument is a drag delta added to the last committed width. A result outside (minimum,
    /// half the screen) is ignored, not clamped. Example: a width of 300 plus a delta of 50 gives
    /// 350, which is applied on a 1920-wide screen because it is below 960. The buttons and every
    /// node are then resized to match.
    /// </summary>
    public void ResizeTreeWidth(float width)
    {
        width = _lastWidthSizeTreeView + width;

        if (width > _minWidthSizeTreeView && width<Screen.width / 2)
        {
            _scrollRectTranform.sizeDelta = new Vector2(width, _scrollRectTranform.sizeDelta.y);
            MoveDeplier(width);
            ResizeChildrenTree();

            if (AbstractControler.IsEditorMode)
            {
                ViewEditor.Instance.ResizeFooter();
                ViewEditor.Instance.ResizeCamera();
            }
            if (AbstractControler.IsExternalViewerMode)
            {
                ViewExternalViewer.Instance.MoveExitIsolationButtonWithTreeView();
            }
        }
    }

    void MoveDeplier(float posX)
    {
        _deplierRectTransform.anchoredPosition = new Vector3(posX, _deplierRectTransform.anchoredPosition.y);
        _replierRectTransform.anchoredPosition = new Vector3(posX, _replierRectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// Works like ResizeTreeWidth. The upper limit is half the screen minus the gap between the
    /// tree and the tooltips measured at init.
    /// </summary>
    public void MoveToolTips(float posX)
    {
        posX = _lastPosToolTips + posX;

        if (posX > _minPosToolTips && posX < Screen.width/2-_minSpaceBetweenTreeviewAndToolTips)
        {
            _toolTipsRectTransform.anchoredPosition = new Vector2(posX, _toolTipsRectTransform.anchoredPosition.y);
        }
    }

    /// <summary>
    /// The upper limit is half the screen minus the gap between the tree and the input field
    /// measured at init.
    /// </summary>
    public void ResizeInputFieldText(float width)
    {
        width = _lastWidthSizeInputFieldText + width;

        if (width > _minWidthSizeInputFieldText && width < Screen.width / 2 - _minSpaceBetweenTreeviewAndInputFieldText)
        {
            _inputFilterRectransform.sizeDelta = new Vector2(width, _inputFilterRectransform.sizeDelta.y);
        }
    }

    void ResizeChildrenTree()
    {
        ListOfTreeView.ForEach(tree => { tree.ResizeHorizontalScrollTreeViewWindow(); });
    }

    /// <summary>
    /// Stores the current sizes as the base for the next drag. Without this, each drag's deltas
    /// would start again from the earlier width.
    /// </summary>
    public void EndDragTreeView()
    {
        _lastWidthSizeTreeView = _scrollRectTranform.sizeDelta.x;
        _lastWidthSizeInputFieldText = _inputFilterRectransform.sizeDelta.x;
        _lastPosToolTips = _toolTipsRectTransform.anchoredPosition.x;
    }
}
