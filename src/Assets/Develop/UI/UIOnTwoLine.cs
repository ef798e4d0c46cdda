/*
 * Rearranges a set of UI children between two layouts as the window's width-to-height ratio
 * crosses _ratioWanted. At Start it builds a hidden ParentVertical object holding two
 * HorizontalLayoutGroup lines, copies the inspector settings onto their layout components,
 * subscribes to AbstractView's window-size event and runs one check against the current screen
 * size. On each size change HandleOnTwoLineUI compares the ratio with the threshold. Only when the
 * state kept in _isOnTwoLine flips does SetUpLine reparent every listed object, either into the
 * two lines or back under this object. The building step has to run before the settings copy and
 * the first check, because both use the components it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach to a UI element to activate that behavior. It adapts to the ratio of the screen:
/// when the ratio goes below the wanted one, the listed children are moved into a vertical
/// layout holding two horizontal lines, and moved back when the ratio goes above it.
/// The padding, the spacing, the child alignement and the child sizes of the generated
/// layouts are preset from the inspector.
/// </summary>
public class UIOnTwoLine : MonoBehaviour
{
    //Added ParentVerticalLayoutGroup component
    [SerializeField] private float _ratioWanted;
    /// <summary>
    /// These padding, spacing and flag values are copied unchanged onto the generated
    /// ParentVertical components in AssignedValueParent; the first-line and second-line blocks
    /// below follow the same pattern for their own objects.
    /// </summary>
    [SerializeField] private int _parentVerticalLayoutGroupPaddingLeft;
    [SerializeField] private int _parentVerticalLayoutGroupPaddingRight;
    [SerializeField] private int _parentVerticalLayoutGroupPaddingTop;
    [SerializeField] private int _parentVerticalLayoutGroupPaddingBottom;
    [SerializeField] private int _parentVerticalLayoutGroupSpacing;
    /// <summary>
    /// Cast to TextAnchor by integer value, so the enum's member order decides the alignment that
    /// is applied.
    /// </summary>
    [SerializeField] private _childAlignement _parentChildAlignement;
    [SerializeField] private bool _parentVerticalLayoutGroupControleChildSizeWidth;
    [SerializeField] private bool _parentVerticalLayoutGroupControleChildSizeHeight;
    [SerializeField] private bool _parentVerticalLayoutGroupUseChildScaleWidth;
    [SerializeField] private bool _parentVerticalLayoutGroupUseChildScaleHeight;
    [SerializeField] private bool _parentVerticalLayoutGroupChildForceExpandWidth;
    [SerializeField] private bool _parentVerticalLayoutGroupChildForceExpandHeight;
    [SerializeField] private bool _parentVerticalLayoutElementIgnoreLayout;
    /// <summary>
    /// In Unity a negative LayoutElement size or flexible value leaves that property unused, so
    /// these -1 defaults let the layout group size the object until the inspector sets a value.
    /// </summary>
    [SerializeField] private int _parentVerticalLayoutElementMinWidth = -1;
    [SerializeField] private int _parentVerticalLayoutElementMinHeight = -1;
    [SerializeField] private int _parentVerticalLayoutElementPreferredWidth = -1;
    [SerializeField] private int _parentVerticalLayoutElementPreferredHeight = -1;
    [SerializeField] private int _parentVerticalLayoutElementFlexibleWidth = -1;
    [SerializeField] private int _parentVerticalLayoutElementFlexibleHeight = -1;

    // Added FirstLineHorizontalLayoutGroupComponent
    [SerializeField] private int _firstLineHorizontalLayoutGroupPaddingLeft;
    [SerializeField] private int _firstLineHorizontalLayoutGroupPaddingRight;
    [SerializeField] private int _firstLineHorizontalLayoutGroupPaddingTop;
    [SerializeField] private int _firstLineHorizontalLayoutGroupPaddingBottom;
    [SerializeField] private int _firstLineHorizontalLayoutGroupSpacing;
    [SerializeField] private _childAlignement _firstLineChildAlignement;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupControleChildSizeWidth;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupControleChildSizeHeight;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupUseChildScaleWidth;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupUseChildScaleHeight;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupChildForceExpandWidth;
    [SerializeField] private bool _firstLineHorizontalLayoutGroupChildForceExpandHeight;
    [SerializeField] private bool _firstLineHorizontalLayoutElementIgnoreLayout;
    [SerializeField] private int _firstLineHorizontalLayoutElementMinWidth = -1;
    [SerializeField] private int _firstLineHorizontalLayoutElementMinHeight = -1;
    [SerializeField] private int _firstLineHorizontalLayoutElementPreferredWidth = -1;
    [SerializeField] private int _firstLineHorizontalLayoutElementPreferredHeight = -1;
    [SerializeField] private int _firstLineHorizontalLayoutElementFlexibleWidth = -1;
    [SerializeField] private int _firstLineHorizontalLayoutElementFlexibleHeight = -1;

    // Added SecondLineHorizontalLayoutGroup
    [SerializeField] private int _secondLineHorizontalLayoutGroupPaddingLeft;
    [SerializeField] private int _secondLineHorizontalLayoutGroupPaddingRight;
    [SerializeField] private int _secondLineHorizontalLayoutGroupPaddingTop;
    [SerializeField] private int _secondLineHorizontalLayoutGroupPaddingBottom;
    [SerializeField] private int _secondLineHorizontalLayoutGroupSpacing;
    [SerializeField] private _childAlignement _secondLineChildAlignement;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupControleChildSizeWidth;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupControleChildSizeHeight;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupUseChildScaleWidth;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupUseChildScaleHeight;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupChildForceExpandWidth;
    [SerializeField] private bool _secondLineHorizontalLayoutGroupChildForceExpandHeight;
    [SerializeField] private bool _secondLineHorizontalLayoutElementIgnoreLayout;
    [SerializeField] private int _secondLineHorizontalLayoutElementMinWidth = -1;
    [SerializeField] private int _secondLineHorizontalLayoutElementMinHeight = -1;
    [SerializeField] private int _secondLineHorizontalLayoutElementPreferredWidth = -1;
    [SerializeField] private int _secondLineHorizontalLayoutElementPreferredHeight = -1;
    [SerializeField] private int _secondLineHorizontalLayoutElementFlexibleWidth = -1;
    [SerializeField] private int _secondLineHorizontalLayoutElementFlexibleHeight = -1;

    /// <summary>
    /// Objects moved into the first line when the ratio drops to or below _ratioWanted; SetUpLine
    /// walks this list in order, so list order becomes the order inside the line.
    /// </summary>
    [SerializeField] private List<ListGameObjecAndtStatueOnOneLine> _listGameObjectWantedFirstLine = new List<ListGameObjecAndtStatueOnOneLine>();
    [SerializeField] private List<ListGameObjecAndtStatueOnOneLine>
        _listGameObjectWantedSecondLine = new List<ListGameObjecAndtStatueOnOneLine>();


    /// <summary>
    /// Runtime-built hierarchy: ParentVertical under this object, with First Line and Second Line
    /// under it. The component references are cached once in InstantiateParentAndLine so the
    /// AssignedValue methods and SetUpLine never search for them.
    /// </summary>
    private GameObject _parentVertical;
    private VerticalLayoutGroup _parentVerticalLayoutGroup;
    private LayoutElement _parentVerticalLayoutElement;
    private GameObject _firstLine;
    private HorizontalLayoutGroup _firstLineHorizontalLayoutGroup;
    private LayoutElement _firstLineHorizontalLayoutElement;
    private GameObject _secondLine;
    private HorizontalLayoutGroup _secondLineHorizontalLayoutGroup;
    private LayoutElement _secondLineHorizontalLayoutElement;
    /// <summary>
    /// True while the listed objects sit in the two lines; it starts false, matching the
    /// single-line arrangement, and guards HandleOnTwoLineUI so reparenting happens only when the
    /// state changes.
    /// </summary>
    private bool _isOnTwoLine;

    //Just the avaible choice for child alignement 
    private enum _childAlignement
    {
        /// <summary>
        /// Each member's declaration position is its integer value, which the cast to TextAnchor
        /// reads directly: the first is 0 and the last is 8, so inserting or reordering members
        /// changes every stored alignment.
        /// </summary>
        UL, UC, UR, ML, MC, MR, LL, LC, LR
    }

    private void Start()
    {
        InstantiateParentAndLine();
        AssignedValueParent();
        AssignedValueFirstLine();
        AssignedValueSecondLine();
        // The handler receives the new resolution as a Vector2; FirstCheckOnTwoLine supplies
        // Screen.width and Screen.height because no event has fired yet at this point.
        AbstractView.AbstractInstance.OnWindowSizeChanged += HandleOnTwoLineUI;
        FirstCheckOnTwoLine();
    }

    private void OnDestroy()
    {
        // Unsubscribes only when an object named View is found in the scene; otherwise the
        // AbstractView instance is left untouched during teardown.
        if (GameObject.Find("View") != null)
            AbstractView.AbstractInstance.OnWindowSizeChanged -= HandleOnTwoLineUI;
    }

    //Instantiate the objet who need a script wanted
    private void InstantiateParentAndLine()
    {
        // ParentVertical is attached through the transform.parent setter and its scale then reset
        // to one. It stays inactive until the ratio first falls to the threshold, and it is placed
        // as the first sibling so it is laid out before this object's other children.
        _parentVertical = new GameObject("ParentVertical");
        _parentVertical.transform.parent = gameObject.transform;
        _parentVertical.transform.localScale = Vector3.one;
        _parentVertical.SetActive(false);
        _parentVertical.transform.SetAsFirstSibling();
        _parentVerticalLayoutGroup = _parentVertical.AddComponent<VerticalLayoutGroup>();
        _parentVerticalLayoutElement = _parentVertical.AddComponent<LayoutElement>();

        // Both lines are children of ParentVertical, so they are shown and hidden with it and
        // stacked by its VerticalLayoutGroup, first line above second in creation order.
        _firstLine = new GameObject("First Line");
        _firstLine.transform.parent = _parentVertical.transform;
        _firstLine.transform.localScale = Vector3.one;
        _firstLineHorizontalLayoutGroup = _firstLine.AddComponent<HorizontalLayoutGroup>();
        _firstLineHorizontalLayoutElement = _firstLine.AddComponent<LayoutElement>();

        _secondLine = new GameObject("Second Line");
        _secondLine.transform.parent = _parentVertical.transform;
        _secondLine.transform.localScale = Vector3.one;
        _secondLineHorizontalLayoutGroup = _secondLine.AddComponent<HorizontalLayoutGroup>();
        _secondLineHorizontalLayoutElement = _secondLine.AddComponent<LayoutElement>();
    }

    //Assigning the values chosen in the inspector to the generated components
    private void AssignedValueParent()
    {
        // padding is a RectOffset edited in place; the int spacing field below becomes the group's
        // float spacing.
        _parentVerticalLayoutGroup.padding.left = _parentVerticalLayoutGroupPaddingLeft;
        _parentVerticalLayoutGroup.padding.right = _parentVerticalLayoutGroupPaddingRight;
        _parentVerticalLayoutGroup.padding.top = _parentVerticalLayoutGroupPaddingTop;
        _parentVerticalLayoutGroup.padding.bottom = _parentVerticalLayoutGroupPaddingBottom;

        _parentVerticalLayoutGroup.spacing = _parentVerticalLayoutGroupSpacing;
        // Relies on the enum's order matching TextAnchor's; for example, the fifth member (value
        // 4) becomes TextAnchor.MiddleCenter.
        _parentVerticalLayoutGroup.childAlignment = (TextAnchor)_parentChildAlignement;

        _parentVerticalLayoutGroup.childControlWidth = _parentVerticalLayoutGroupControleChildSizeWidth;
        _parentVerticalLayoutGroup.childControlHeight = _parentVerticalLayoutGroupControleChildSizeHeight;
        _parentVerticalLayoutGroup.childScaleWidth = _parentVerticalLayoutGroupUseChildScaleWidth;
        _parentVerticalLayoutGroup.childScaleHeight = _parentVerticalLayoutGroupUseChildScaleHeight;
        _parentVerticalLayoutGroup.childForceExpandWidth = _parentVerticalLayoutGroupChildForceExpandWidth;
        _parentVerticalLayoutGroup.childForceExpandHeight = _parentVerticalLayoutGroupChildForceExpandHeight;

        _parentVerticalLayoutElement.ignoreLayout = _parentVerticalLayoutElementIgnoreLayout;
        _parentVerticalLayoutElement.minWidth = _parentVerticalLayoutElementMinWidth;
        _parentVerticalLayoutElement.minHeight = _parentVerticalLayoutElementMinHeight;
        _parentVerticalLayoutElement.preferredWidth = _parentVerticalLayoutElementPreferredWidth;
        _parentVerticalLayoutElement.preferredHeight = _parentVerticalLayoutElementPreferredHeight;
        _parentVerticalLayoutElement.flexibleWidth = _parentVerticalLayoutElementFlexibleWidth;
        _parentVerticalLayoutElement.flexibleHeight = _parentVerticalLayoutElementFlexibleHeight;
    }

    /// <summary>
    /// Same copy as AssignedValueParent, targeting the first line's HorizontalLayoutGroup and
    /// LayoutElement.
    /// </summary>
    private void AssignedValueFirstLine()
    {
        _firstLineHorizontalLayoutGroup.padding.left = _firstLineHorizontalLayoutGroupPaddingLeft;
        _firstLineHorizontalLayoutGroup.padding.right = _firstLineHorizontalLayoutGroupPaddingRight;
        _firstLineHorizontalLayoutGroup.padding.top = _firstLineHorizontalLayoutGroupPaddingTop;
        _firstLineHorizontalLayoutGroup.padding.bottom = _firstLineHorizontalLayoutGroupPaddingBottom;

        _firstLineHorizontalLayoutGroup.spacing = _firstLineHorizontalLayoutGroupSpacing;
        _firstLineHorizontalLayoutGroup.childAlignment = (TextAnchor)_firstLineChildAlignement;

        _firstLineHorizontalLayoutGroup.childControlWidth = _firstLineHorizontalLayoutGroupControleChildSizeWidth;
        _firstLineHorizontalLayoutGroup.childControlHeight = _firstLineHorizontalLayoutGroupControleChildSizeHeight;
        _firstLineHorizontalLayoutGroup.childScaleWidth = _firstLineHorizontalLayoutGroupUseChildScaleWidth;
        _firstLineHorizontalLayoutGroup.childScaleHeight = _firstLineHorizontalLayoutGroupUseChildScaleHeight;
        _firstLineHorizontalLayoutGroup.childForceExpandWidth = _firstLineHorizontalLayoutGroupChildForceExpandWidth;
        _firstLineHorizontalLayoutGroup.childForceExpandHeight = _firstLineHorizontalLayoutGroupChildForceExpandHeight;

        _firstLineHorizontalLayoutElement.ignoreLayout = _firstLineHorizontalLayoutElementIgnoreLayout;
        _firstLineHorizontalLayoutElement.minWidth = _firstLineHorizontalLayoutElementMinWidth;
        _firstLineHorizontalLayoutElement.minHeight = _firstLineHorizontalLayoutElementMinHeight;
        _firstLineHorizontalLayoutElement.preferredWidth = _firstLineHorizontalLayoutElementPreferredWidth;
        _firstLineHorizontalLayoutElement.preferredHeight = _firstLineHorizontalLayoutElementPreferredHeight;
        _firstLineHorizontalLayoutElement.flexibleWidth = _firstLineHorizontalLayoutElementFlexibleWidth;
        _firstLineHorizontalLayoutElement.flexibleHeight = _firstLineHorizontalLayoutElementFlexibleHeight;
    }

    /// <summary>
    /// Same copy as AssignedValueParent, targeting the second line's HorizontalLayoutGroup and
    /// LayoutElement.
    /// </summary>
    private void AssignedValueSecondLine()
    {
        _secondLineHorizontalLayoutGroup.padding.left = _secondLineHorizontalLayoutGroupPaddingLeft;
        _secondLineHorizontalLayoutGroup.padding.right = _secondLineHorizontalLayoutGroupPaddingRight;
        _secondLineHorizontalLayoutGroup.padding.top = _secondLineHorizontalLayoutGroupPaddingTop;
        _secondLineHorizontalLayoutGroup.padding.bottom = _secondLineHorizontalLayoutGroupPaddingBottom;

        _secondLineHorizontalLayoutGroup.spacing = _secondLineHorizontalLayoutGroupSpacing;
        _secondLineHorizontalLayoutGroup.childAlignment = (TextAnchor)_secondLineChildAlignement;

        _secondLineHorizontalLayoutGroup.childControlWidth = _secondLineHorizontalLayoutGroupControleChildSizeWidth;
        _secondLineHorizontalLayoutGroup.childControlHeight = _secondLineHorizontalLayoutGroupControleChildSizeHeight;
        _secondLineHorizontalLayoutGroup.childScaleWidth = _secondLineHorizontalLayoutGroupUseChildScaleWidth;
        _secondLineHorizontalLayoutGroup.childScaleHeight = _secondLineHorizontalLayoutGroupUseChildScaleHeight;
        _secondLineHorizontalLayoutGroup.childForceExpandWidth = _secondLineHorizontalLayoutGroupChildForceExpandWidth;
        _secondLineHorizontalLayoutGroup.childForceExpandHeight = _secondLineHorizontalLayoutGroupChildForceExpandHeight;

        _secondLineHorizontalLayoutElement.ignoreLayout = _secondLineHorizontalLayoutElementIgnoreLayout;
        _secondLineHorizontalLayoutElement.minWidth = _secondLineHorizontalLayoutElementMinWidth;
        _secondLineHorizontalLayoutElement.minHeight = _secondLineHorizontalLayoutElementMinHeight;
        _secondLineHorizontalLayoutElement.preferredWidth = _secondLineHorizontalLayoutElementPreferredWidth;
        _secondLineHorizontalLayoutElement.preferredHeight = _secondLineHorizontalLayoutElementPreferredHeight;
        _secondLineHorizontalLayoutElement.flexibleWidth = _secondLineHorizontalLayoutElementFlexibleWidth;
        _secondLineHorizontalLayoutElement.flexibleHeight = _secondLineHorizontalLayoutElementFlexibleHeight;
    }



    /// <summary>
    /// Moves every listed object into its line (true) or back under this object (false), and sets
    /// its active state from the flag for that arrangement. SetParent with worldPositionStays false
    /// keeps each object's local position, rotation and scale rather than its world placement. When
    /// moved back, each object is appended as the last child, first-line entries before second-line
    /// entries, so its earlier sibling position is not restored.
    /// </summary>
    private void SetUpLine(bool isOnTwoLine)
    {
        if (isOnTwoLine)
        {
            foreach (ListGameObjecAndtStatueOnOneLine tempList in _listGameObjectWantedFirstLine)
            {
                tempList.myGameObject.transform.SetParent(_firstLine.transform, false);
                // Active state is the inverse of isNotActiveOnLine: a checked box hides the object
                // while it is on two lines.
                tempList.myGameObject.SetActive(!tempList.isNotActiveOnLine);
            }
            foreach (ListGameObjecAndtStatueOnOneLine tempList in _listGameObjectWantedSecondLine)
            {
                tempList.myGameObject.transform.SetParent(_secondLine.transform, false);
                tempList.myGameObject.SetActive(!tempList.isNotActiveOnLine);
            }
        }
        else
        {
            foreach (ListGameObjecAndtStatueOnOneLine tempList in _listGameObjectWantedFirstLine)
            {
                tempList.myGameObject.transform.SetParent(gameObject.transform, false);
                // isNotActiveOnParent plays the same role for the single-line arrangement.
                tempList.myGameObject.SetActive(!tempList.isNotActiveOnParent);
            }
            foreach (ListGameObjecAndtStatueOnOneLine tempList in _listGameObjectWantedSecondLine)
            {
                tempList.myGameObject.transform.SetParent(gameObject.transform, false);
                tempList.myGameObject.SetActive(!tempList.isNotActiveOnParent);
            }
        }
    }

    //Make the magic Change in parent and child number and the display 
    private void HandleOnTwoLineUI(Vector2 resoltion)
    {
        // The ratio is width over height: 1080x1920 gives 0.5625, which with _ratioWanted 1
        // switches to two lines, while 1920x1080 gives about 1.78 and returns to one line. A ratio
        // equal to the threshold counts as two lines. A zero height yields an infinite or NaN
        // ratio, and NaN fails both comparisons, leaving the state unchanged.
        float currentRatio = resoltion.x / resoltion.y;

        // The _isOnTwoLine checks make repeated events on the same side of the threshold do
        // nothing except the forced layout rebuild at the end.
        if (currentRatio <= _ratioWanted && !_isOnTwoLine)
        {
            // Activating ParentVertical also shows both lines, which were created active under it.
            _parentVertical.SetActive(true);
 
            SetUpLine(true);
            _isOnTwoLine = true;
        }
        else if (currentRatio > _ratioWanted && _isOnTwoLine)
        {
            _parentVertical.SetActive(false);
    
            SetUpLine(false);
            _isOnTwoLine = false;
        }

        //This part can be UnityBocken, this should only be call once and re updateing the new setup
        //If you really need a low cost. 
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    //Just to sync up with the status
    private void FirstCheckOnTwoLine()
    {
        // Feeds the current screen size through the same handler. Because _isOnTwoLine starts
        // false, a screen wider than the threshold moves nothing here, so isNotActiveOnParent is
        // first applied only after a later return from two lines.
        HandleOnTwoLineUI(new Vector2(Screen.width, Screen.height));
    }
}

/// <summary>
/// This class was made to edit easily from hierarchy
/// </summary>
[Serializable]
public class ListGameObjecAndtStatueOnOneLine
{
    /// <summary>
    /// Object moved between this component and the generated lines; SetUpLine dereferences it for
    /// every entry, so each entry needs one assigned.
    /// </summary>
    public GameObject myGameObject;
    [Tooltip("If you check it it ll hide the Go when switch on two line")]
    public bool isNotActiveOnLine;
    [Tooltip("If you check it it ll hide the Go when we go back to basic")]
    public bool isNotActiveOnParent;
}
