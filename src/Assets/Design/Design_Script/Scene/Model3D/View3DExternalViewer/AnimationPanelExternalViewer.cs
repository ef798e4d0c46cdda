/*
 * Drives the instant-animation editing panel. Four type tabs switch which title and property block
 * is visible, and the component-selection area adds the objects selected in the viewer to the
 * current animation group. Adding works through ControlerExternalViewer and an
 * AnimationPanelExternalViewerManager created in Start: the selection is copied into the animation
 * selection, SetAnimsStep initialises the manager and makes sure a group exists, the manager
 * stores the selection in the group, and the viewer selection is emptied. _actualGroupIndex is the
 * shared cursor into the manager's group list, read by CurrentGroup, the group navigation and the
 * element list, which are rebuilt after each change.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class AnimationPanelExternalViewer : AbstractWindowView
{
    [Header("Translation")]
    [SerializeField] private Button _translationButton;
    [SerializeField] private GameObject _translationTitle;
    [SerializeField] private GameObject _translationProprieties;
    [Header("Rotation")]
    [SerializeField] private Button _rotationButton;
    [SerializeField] private GameObject _rotationTitle;
    [SerializeField] private GameObject _rotationProprieties;
    [Header("Alpha")]
    [SerializeField] private Button _alphaButton;
    [SerializeField] private GameObject _alphaTitle;
    [SerializeField] private GameObject _alphaProprieties;
    [Header("Blink Color")]
    [SerializeField] private Button _blinkColorButton;
    [SerializeField] private GameObject _blinkColorTitle;
    [SerializeField] private GameObject _blinkColorProprieties;

    [SerializeField] private GameObject _eleAnimPrefab;
    [SerializeField] private GameObject _contentElementListGO;

    [SerializeField] private GameObject _componentSelectionTitle;
    [SerializeField] private GameObject _addSelectionToAnimationSelectionButton;
    [SerializeField] private GameObject _addSelectionEmptyButton;
    [SerializeField] private GameObject _removeSelectionToAnimationSelectionButton;

    /// <summary>
    /// Starts on Translation, so that tab's content is what SetPanelAnimationButton first shows.
    /// </summary>
    private AnimationType _instantAnimationType = AnimationType.Translation;
    /// <summary>
    /// Index into EditorAnimationInfo.m_editorAnimGroup; SetAnimsStep resets it to 0 and
    /// PreviousGroup never takes it below 0.
    /// </summary>
    private int _actualGroupIndex;

    private ModelScene3DExternalViewerInstantAnimationInfo EditorAnimationInfo => _animationEditorManager.EditorAnimationInfo;
    /// <summary>
    /// Null when the manager has no editor animation info or that info holds no groups, so callers
    /// must test for null; otherwise it is the group at _actualGroupIndex, cast to the instant
    /// group type.
    /// </summary>
    public ModelScene3DExternalViewerInstantAnimGroup CurrentGroup
    {
        get
        {
            if (EditorAnimationInfo == null || EditorAnimationInfo.m_editorAnimGroup.Count <= 0)
            {
                return null;
            }
            return (ModelScene3DExternalViewerInstantAnimGroup)EditorAnimationInfo.m_editorAnimGroup[_actualGroupIndex];
        }
    }

    private AnimationPanelExternalViewerManager _animationEditorManager;
    private Object3DElement m_objectSelected;
    private List<GameObject> _elementsContentList = new List<GameObject>();

    protected override void Start()
    {
        base.Start();
        // The manager is only created while the field is still null.
        if (_animationEditorManager == null)
        {
            _animationEditorManager = new AnimationPanelExternalViewerManager();
        }
        SetPanelAnimationButton();
    }

    /// <summary>
    /// For each type, its tab button is disabled while that type is current, and its title and
    /// property objects are shown only then, so only the current type's block is visible and its
    /// tab cannot be clicked again. Example: with Rotation current, the rotation button is
    /// non-interactable and only the rotation title and properties are active.
    /// </summary>
    private void SetPanelAnimationButton()
    {
        _translationButton.interactable = !(_instantAnimationType == AnimationType.Translation);
        _translationTitle.SetActive(_instantAnimationType == AnimationType.Translation);
        _translationProprieties.SetActive(_instantAnimationType == AnimationType.Translation);
        _rotationButton.interactable = !(_instantAnimationType == AnimationType.Rotation);
        _rotationTitle.SetActive(_instantAnimationType == AnimationType.Rotation);
        _rotationProprieties.SetActive(_instantAnimationType == AnimationType.Rotation);
        _alphaButton.interactable = !(_instantAnimationType == AnimationType.Alpha);
        _alphaTitle.SetActive(_instantAnimationType == AnimationType.Alpha);
        _alphaProprieties.SetActive(_instantAnimationType == AnimationType.Alpha);
        _blinkColorButton.interactable = !(_instantAnimationType == AnimationType.BlinkColor);
        _blinkColorTitle.SetActive(_instantAnimationType == AnimationType.BlinkColor);
        _blinkColorProprieties.SetActive(_instantAnimationType == AnimationType.BlinkColor);
    }

    #region ButtonsRef

    public void OnClickTranslationAnimation()
    {
        _instantAnimationType = AnimationType.Translation;
        SetPanelAnimationButton();
    }

    public void OnClickRotationAnimation()
    {
        _instantAnimationType = AnimationType.Rotation;
        SetPanelAnimationButton();
    }

    public void OnClickAlphaAnimation()
    {
        _instantAnimationType = AnimationType.Alpha;
        SetPanelAnimationButton();
    }

    public void OnClickBlinkColorAnimation()
    {
        _instantAnimationType = AnimationType.BlinkColor;
        SetPanelAnimationButton();
    }

    /// <summary>
    /// Order matters here. The viewer selection is copied and a virtual selected object is built
    /// before SetAnimsStep initialises the manager. The manager then stores the animation selection
    /// in the group at _actualGroupIndex and places its animations at the group's end. Only after
    /// that is the viewer selection emptied and the UI rebuilt from the updated group.
    /// </summary>
    public void OnClickOnAddSelectedObjectToAnimationSelectedObject()
    {
        ControlerExternalViewer.Instance.AddAllSelectObjectsToAnimationSelectedObjects();

        ControlerExternalViewer.Instance.CreateVirtualSelectedObject();
        SetAnimsStep(ControlerExternalViewer.Instance.SelectedObjects, ControlerExternalViewer.Instance.GetCurrentEditorAnimationInfo());

        Debug.Log(CurrentGroup);
        Debug.Log(EditorAnimationInfo);

        _animationEditorManager.SendAnimationSelectedObject(_actualGroupIndex);
        _animationEditorManager.SetAnimationsToGroupEnd(_actualGroupIndex);

        ControlerExternalViewer.Instance.EmptySelectedObject();

        UpdateSelectionToAnimationButtons();
        UpdateVisualElementGroup();
    }

    #endregion

    #region ButtonsGroups

    public void OnClickFirstGroup()
    {
        FirstGroup();
    }

    public void OnClickPreviousGroup()
    {
        PreviousGroup();
    }

    public void OnClickNextGroup()
    {
        NextGroup();
    }

    public void OnClickLastGroup()
    {
        LastGroup();
    }

    #endregion

    #region Groups
    private void NextGroup()
    {
    }

    private void FirstGroup()
    {
        // Skips the refresh when the first group is already shown.
        if (_actualGroupIndex == 0) return;

        _actualGroupIndex = 0;
        ShowActualGroup();
    }

    private void LastGroup()
    {
    }

    private void PreviousGroup()
    {
        // Keeps the index from going below 0 when the first group is already shown.
        if (!(_actualGroupIndex > 0)) return;

        _actualGroupIndex--;
        ShowActualGroup();
    }

    public void ShowActualGroup()
    {
    }

    #endregion

    #region ComponentSelection

    /// <summary>
    /// Leaves every control untouched when there is no current group. With an empty group, only the
    /// title and _addSelectionEmptyButton are visible. Otherwise exactly one of the add and remove
    /// buttons is shown, depending on whether most of the selection is already in the group.
    /// </summary>
    public void UpdateSelectionToAnimationButtons()
    {
        if (CurrentGroup != null)
        {
            _componentSelectionTitle.SetActive(CurrentGroup.m_editorsElements.Count == 0);
            _addSelectionEmptyButton.SetActive(CurrentGroup.m_editorsElements.Count == 0);
            if (CurrentGroup.m_editorsElements.Count == 0)
            {
                _addSelectionToAnimationSelectionButton.SetActive(false);
                _removeSelectionToAnimationSelectionButton.SetActive(false);
            }
            else
            {
                var value = HasMoreSelectionAlreadyInCurrentGroup();
                _addSelectionToAnimationSelectionButton.SetActive(!value);
                _removeSelectionToAnimationSelectionButton.SetActive(value);
            }
        }
    }

    // Vérifie si l'animation à venir est déjà dans le groupe courant
    private bool HasMoreSelectionAlreadyInCurrentGroup()
    {
        if (ControlerExternalViewer.Instance.SelectedObjects != null &&
            ControlerExternalViewer.Instance.SelectedObjects.GetSelections().Count > 0 &&
            ControlerExternalViewer.Instance.AnimationSelectedObjects != null &&
            ControlerExternalViewer.Instance.AnimationSelectedObjects.GetSelections().Count > 0)
        {
            // Elements are matched by GetRecursiveName rather than by reference, so two elements
            // count as the same when their recursive names are equal.
            List<Object3DElement> selections = ControlerExternalViewer.Instance.AnimationSelectedObjects.GetSelections();
            int selectionsAlreadyInCurrentAnimationSelection = 0;
            foreach (Object3DElement element in ControlerExternalViewer.Instance.SelectedObjects.GetSelections())
            {
                if (selections.Exists((elem) => elem.GetRecursiveName() == element.GetRecursiveName()))
                {
                    selectionsAlreadyInCurrentAnimationSelection++;
                }
            }
            // Si plus de la moitié des sélection identiques, alors on ne reproposera pas d'ajouter la sélection
            // L'utilisateur devra choisir de faire une nouvelle selection ou de supprimer celle du groupe actuel
            if (selectionsAlreadyInCurrentAnimationSelection > (ControlerExternalViewer.Instance.SelectedObjects.GetSelections().Count / 2f))
            {
                return true;
            }
        }
        // Also returned when either selection is null or empty, so the add button is offered in
        // those cases.
        return false;
    }

    #endregion

    // Init
    #region Gestion_Groups

    public void SetAnimsStep(Object3DElement objectSelected, ModelScene3DEditorStepInfo m_editAnimInfo)
    {
        // Stored so that CreateNewGroupeAndAddElements can read its selections when it creates the
        // first group.
        m_objectSelected = objectSelected;
        // EditorAnimationInfo is read from the manager, so it reflects m_editAnimInfo only after
        // this Init call.
        _animationEditorManager.Init(m_editAnimInfo);
        _actualGroupIndex = 0;
        // When the info holds no groups, one is created from the stored selection and the cursor
        // moves to the last group, which is index 0 when that single group was added.
        if (EditorAnimationInfo.m_editorAnimGroup.Count == 0)
        {
            CreateNewGroupeAndAddElements(-1, false);
            _actualGroupIndex = EditorAnimationInfo.m_editorAnimGroup.Count - 1;
        }
    }

    private void CreateNewGroupeAndAddElements(int nextToThisGroup = -1, bool onUserCommand = true)
    {
        // With the default -1 the stored m_objectSelected is used as it is. Any other value first
        // pushes the animation selection into the current group, reloads the virtual animation
        // selection and takes its selections instead.
        if (nextToThisGroup != -1)
        {
            _animationEditorManager.SendAnimationSelectedObject(_actualGroupIndex);
            ControlerExternalViewer.Instance.ReloadVirtualAnimationSelectedObject();
            m_objectSelected = ControlerExternalViewer.Instance.AnimationSelectedObjects;
        }

        _animationEditorManager.CreateNewGroupeAndAddElements(m_objectSelected.GetSelections(), nextToThisGroup);
    }
    #endregion

    /// <summary>
    /// Reads CurrentGroup without a null check, so it must only run while a group exists, as it
    /// does after SetAnimsStep in the add flow.
    /// </summary>
    private void UpdateVisualElementGroup()
    {
        foreach (GameObject oldElement in _elementsContentList)
        {
            Destroy(oldElement);
        }
        // Unity defers Destroy to the end of the frame, but the list is cleared at once so the
        // same rows are not destroyed again on the next rebuild.
        _elementsContentList.Clear();
        foreach (ModelScene3DEditorElement element in CurrentGroup.m_editorsElements)
        {
            GameObject elementListElement = Instantiate(_eleAnimPrefab, _contentElementListGO.transform);
            // The row label is the last '/'-separated segment of the element's name:
            // "Root/Body/Wheel" shows "Wheel", while a name without '/' shows the assembly name.
            string[] ele = element.ElementGOName.Split('/');
            elementListElement.GetComponentInChildren<TMP_Text>().text = ele.Length > 1 ? ele[ele.Length - 1] : AbstractModel.AssemblyName;
            elementListElement.GetComponent<PartListElement>().Init(element.GoRef);

            _elementsContentList.Add(elementListElement);
        }
        // Refreshes the add and remove buttons against the rebuilt group, then lets the manager
        // update its POI info.
        UpdateSelectionToAnimationButtons();
        _animationEditorManager.UpdatePOIInfo();
    }
}
