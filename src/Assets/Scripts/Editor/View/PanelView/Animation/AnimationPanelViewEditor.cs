/*
 * Edits the animation groups of one step in a panel. An index into the step's group list picks the
 * current group, the group's animation type picks one of eight tab editors, and each change of
 * group rebuilds the element rows, mode toggles, header, play buttons and transform gizmo.
 * AnimationEditorManager owns the group data, and each group operation passes it the current index
 * before the panel redraws through ShowActualGroup. InitReference must run before SetAnimsStep,
 * because it creates that manager and takes the gizmo from the main camera. Playback locks most
 * controls through FreezeAnimation, and the stop buttons, the play-all timer or CheckEndAnimation
 * unlock them.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimationPanelViewEditor : AbstractPanelViewEditor
{
	/// <summary>
	/// Shown only for animation types whose groups hold scene elements. ShowAnimationInfo hides it
	/// for Annotation, CrossSection and Ruler.
	/// </summary>
	[SerializeField]
	private GameObject ComponentsSelectionParent = default;
	/// <summary>
	/// Instantiated once per element of the current group under ContentElementListGO, and labelled
	/// with the last segment of the element's path.
	/// </summary>
	[SerializeField]
	private GameObject eleAnimPrefab = default;
	[SerializeField]
	private GameObject ContentElementListGO = default;
	/// <summary>
	/// When the group has elements, exactly one of this and AddSelectionToAnimationSelectionButton
	/// is active, as decided by HasMoreSelectionAlreadyInCurrentGroup.
	/// </summary>
	[SerializeField]
	private GameObject RemoveSelectionToAnimationSelectionButton = default;
	[SerializeField]
	private GameObject AddSelectionToAnimationSelectionButton = default;
	/// <summary>
	/// Active, together with ComponentSelectionTitle, only while the current group has no elements.
	/// </summary>
	[SerializeField]
	private GameObject AddSelectionEmptyButton = default;
	[SerializeField]
	private GameObject ComponentSelectionTitle = default;

	[SerializeField]
	private TMP_InputField AnimationGroupHeaderText = default;
	[SerializeField]
	private Button AnimationGroupPreviousGroupe = default;
	[SerializeField]
	private Button AnimationGroupNextGroupe = default;
	[SerializeField]
	private Button AnimationGroupLastGroupe = default;
	[SerializeField]
	private Button AnimationGroupFirstGroupe = default;
	[SerializeField]
	private Toggle AnimationModeToggleTranslation = default;
	[SerializeField]
	private Toggle AnimationModeToggleRotation = default;
	[SerializeField]
	private Toggle AnimationModeToggleAlpha = default;
	[SerializeField]
	private Toggle AnimationModeToggleBlink = default;
	[SerializeField]
	private Toggle AnimationModeToggleAnnotation = default;
	[SerializeField]
	private Toggle AnimationModeToggleExploded = default;
	[SerializeField]
	private Toggle AnimationModeToggleCrossSection = default;
	[SerializeField]
	private Toggle AnimationModeToggleRuler = default;
	/// <summary>
	/// Shows "current/total" as built by UpdateAnimationGroupCounter.
	/// </summary>
	[SerializeField]
	private TMP_Text AnimationGroupCounter = default;
	[SerializeField]
	private Button DeleteAllComponent = default;
	[SerializeField]
	private Button PlayAllAnimation = default;
	[SerializeField]
	private Button StopAllAnimation = default;
	[SerializeField]
	private Button PlayAnimation = default;
	[SerializeField]
	private Button StopAnimation = default;
	[SerializeField]
	private Button AddGroupeButton = default;
	[SerializeField]
	private Button AnimationGroupDeleteGroupe = default;

    /// <summary>
    /// One tab editor per animation type. CurrentTab picks among them, and InitReference gives each
    /// a back-reference to this panel.
    /// </summary>
    [SerializeField]
	private TranslationAnimationTabViewEditor TranslationTabViewEditor = default;
	[SerializeField]
	private RotationAnimationTabViewEditor RotationTabViewEditor = default;
	[SerializeField]
	private BlinkAnimationTabViewEditor BlinkTabViewEditor = default;
	[SerializeField]
	private AlphaAnimationTabViewEditor AlphaTabViewEditor = default;
	[SerializeField]
	private AnnotationAnimationTabViewEditor AnnotationTabViewEditor = default;
	[SerializeField]
	private ExplodedViewAnimationViewEditor ExplodedTabViewEditor = default;
	[SerializeField]
	private CrossSectionAnimationViewEditor CrossSectionTabViewEditor = default;
	[SerializeField]
	private RulerAnimationTabViewEditor RulerTabViewEditor = default;

	/// <summary>
	/// Active while the current group's m_isLocked is set, as applied in UpdateUIForCurrentGroup.
	/// </summary>
	[SerializeField]
	private GameObject LockPanel = default;
	/// <summary>
	/// Rows instantiated for the current group. DestroyVisualElementsIcontentGroup replaces this
	/// list after destroying the children.
	/// </summary>
	private List<GameObject> _elementsContentList = new List<GameObject>();
	private Object3DElement m_objectSelected;
	/// <summary>
	/// Index into EditorAnimationInfo.m_editorAnimGroup. Navigation keeps it within 0 to Count-1,
	/// and deletion clamps it, because CurrentGroup indexes the list with it unchecked.
	/// </summary>
	private int _actualGroupIndex = 0;
	private RuntimeGizmos.PersonalizedOldTransformGizmo transGizmoRef;
	private AnimationEditorManager<ModelScene3DEditorStepInfo> _animationEditorManager = null;
	/// <summary>
	/// While true, ShowGizmo resets the gizmo instead of targeting an element. FreezeAnimation sets
	/// it during playback and clears it afterwards.
	/// </summary>
	bool _isGizmoHidden = false;
	/// <summary>
	/// Handle of the play-all timer. It is stopped before a new one starts and when playback stops,
	/// so only one timer can end playback.
	/// </summary>
	private Coroutine _coroutinePlayingWithTimer = null;
	/// <summary>
	/// Group index captured when an annotation is requested from the back end. The asynchronous
	/// callback writes to this group even if the user has navigated elsewhere.
	/// </summary>
	private int _newAnnotationGroupIndex = -1;
	/// <summary>
	/// Type waiting for the user to confirm in the unsaved-changes popup.
	/// ChangeAnimationToStoredAnimationType applies it.
	/// </summary>
	private AnimationType _animationTypeToChangeTo = default;

	/// <summary>
	/// Which play button started playback. FreezeAnimation uses it to decide which Play/Stop pair
	/// to swap.
	/// </summary>
	public enum PlayState
	{
		None,
		Play,
		PlayAll,
	}
	private PlayState _currentPlayState = PlayState.None;

    /// <summary>
    /// Step data handed to the manager by SetAnimsStep. It is read through the manager, so the
    /// manager must exist first.
    /// </summary>
    ModelScene3DEditorStepInfo EditorAnimationInfo
    {
        get { return _animationEditorManager.EditorAnimationInfo; }
    }

	/// <summary>
	/// Falls back to None when there is no group, which CurrentTab maps to the translation tab.
	/// </summary>
	public AnimationType CurrentMode
	{
		get { return CurrentGroup == null ? AnimationType.None : CurrentGroup.GetAnimationType(); }
	}

	public bool IsCurrentTabLockSelectionEnable
	{
		get { return CurrentTab.IsLocked3DSelection; }
	}

	public ModelScene3DEditorAnimGroup CurrentGroup
	{
		// Returns null when there is no info or no group. Otherwise it indexes directly with
		// _actualGroupIndex, so a stale index throws.
		get { return EditorAnimationInfo == null || EditorAnimationInfo.m_editorAnimGroup.Count <= 0 ? null : EditorAnimationInfo.m_editorAnimGroup[_actualGroupIndex]; }
	}

    AbstractAnimationTabViewEditor CurrentTab
    {
		get
		{
			switch (CurrentMode)
			{
			case AnimationType.Translation:
				return TranslationTabViewEditor;
			case AnimationType.Rotation:
				return RotationTabViewEditor;
			case AnimationType.Alpha:
				return AlphaTabViewEditor;
			case AnimationType.BlinkColor:
				return BlinkTabViewEditor;
			case AnimationType.Annotation:
				return AnnotationTabViewEditor;
			case AnimationType.Exploded:
				return ExplodedTabViewEditor;
			case AnimationType.CrossSection:
				return CrossSectionTabViewEditor;
			case AnimationType.Ruler:
				return RulerTabViewEditor;
            // None maps to the translation tab so that CleanTab and FreezeTab still have a target
            // before any group exists. Enum values not listed here yield null.
            case AnimationType.None:
				return TranslationTabViewEditor;
            default:
                return null;
            }
		}
    }

    /// <summary>
    /// Must be called before SetAnimsStep. The gizmo component must be on Camera.main. The manager
    /// is created only once, so repeated calls keep its state while the tabs are re-initialised.
    /// </summary>
    public void InitReference()
	{
		transGizmoRef = Camera.main.GetComponent<RuntimeGizmos.PersonalizedOldTransformGizmo>();
		if (_animationEditorManager == null)
		{
			_animationEditorManager = new AnimationEditorManager<ModelScene3DEditorStepInfo>();
		}

		TranslationTabViewEditor.Init(this);
		RotationTabViewEditor.Init(this);
		BlinkTabViewEditor.Init(this);
		AlphaTabViewEditor.Init(this);
		AnnotationTabViewEditor.Init(this);
		ExplodedTabViewEditor.Init(this);
		RulerTabViewEditor.Init(this);
		CrossSectionTabViewEditor.Init(this);

	}

	void Start()
	{
	}

	/// <summary>
	/// Loads a step into the panel and clears the modified and hidden-gizmo flags.
	/// </summary>
	public void SetAnimsStep(Object3DElement objectSelected, ModelScene3DEditorStepInfo m_editAnimInfo)
	{
		_isPanelModified = false;
		_isGizmoHidden = false;
		m_objectSelected = objectSelected;
		_animationEditorManager.Init(m_editAnimInfo);

		// The index is reset before CleanTab, so that CurrentTab reflects the first group of the
		// new step and not the previous step's group.
		_actualGroupIndex = 0;
		CleanTab();
		if (EditorAnimationInfo.m_editorAnimGroup.Count == 0) //should always happen when creating a new step
		{
			// An empty step gets one group built from the current selection. onUserCommand is
			// false so loading does not count as an edit. With one group, the last index is 0.
			CreateNewGroupeAndAddElements(-1, false);
			_actualGroupIndex = EditorAnimationInfo.m_editorAnimGroup.Count - 1;
		}
	}

	/// <summary>
	/// Adds the given selection to the current group after the manager has had a chance to
	/// substitute the object. Then it adjusts type-specific axis data and redraws the whole group.
	/// </summary>
	public void UpdateAnimationsStep(Object3DElement m_pupC)
	{
		ModifyPanel();
		m_pupC = _animationEditorManager.CheckAnimationSelectedObject(_actualGroupIndex, m_pupC);
		m_objectSelected = m_pupC;
		bool hasTransparency = _animationEditorManager.AddElementsInGroup(_actualGroupIndex, m_objectSelected.GetSelections());
		// Annotation, CrossSection and Ruler groups work without elements, so only the other types
		// have their mode reset when the group ends up empty.
		if (CurrentGroup.m_editorsElements.Count == 0 && CurrentGroup.GetAnimationType() != AnimationType.Annotation && CurrentGroup.GetAnimationType() != AnimationType.CrossSection
			&& CurrentGroup.GetAnimationType() != AnimationType.Ruler)
		{
			_animationEditorManager.ResetCurrentGroupMode(_actualGroupIndex, CurrentGroup.GetAnimationType(), false);
			ShowGizmo();
		}
		else if(CurrentGroup.GetAnimationType() == AnimationType.Rotation)
		{
			// A rotation group with no pivot object yet uses its first element as the pivot, with
			// a zero local offset.
			if (CurrentGroup.m_editorsAxe.m_gameObjectLinked == "" && CurrentGroup.m_editorsElements.Count > 0)
			{
				CurrentGroup.m_editorsAxe.m_distancePivotLocal = Vector3.zero;
				CurrentGroup.m_editorsAxe.m_gameObjectLinked = CurrentGroup.m_editorsElements[0].ElementGOName;
			}
			CurrentTab.UpdateUI();
		} else if (CurrentGroup.GetAnimationType() == AnimationType.Translation)
		{
			CurrentGroup.UpdateLocalAxisToAllObjects();
		}
		ShowActualGroup();
		// Highlight and tree-view state are refreshed only when AddElementsInGroup returns true
		// and the group is an alpha or blink animation.
		if (hasTransparency && CurrentGroup.IsTransparencyOrBlinkAnim())
		{
			ModelEditor.Instance.UpdateHighlightAndTransparency();
			ViewEditor.Instance.SetTreeViewNodeState();
		}
	}

	public void UpdateUIAndAnimationsForCurrentGroup()
	{
		ShowActualGroup();
	}

	public void PanelSetToModified()
	{
		ModifyPanel();
	}

	void NextGroup()
	{
		// Each navigation method does nothing at its boundary, which avoids a full redraw when the
		// index would not change.
		if (_actualGroupIndex < EditorAnimationInfo.m_editorAnimGroup.Count - 1)
		{
			_actualGroupIndex++;
			ShowActualGroup();
		}
	}

	void FirstGroup()
	{
		if (_actualGroupIndex != 0)
		{
			_actualGroupIndex = 0;
			ShowActualGroup();
		}
	}

	void LastGroup()
	{
		if (_actualGroupIndex != EditorAnimationInfo.m_editorAnimGroup.Count - 1)
		{
			_actualGroupIndex = EditorAnimationInfo.m_editorAnimGroup.Count - 1;
			ShowActualGroup();
		}
	}

	void PreviousGroup()
	{
		if (_actualGroupIndex > 0)
		{
			_actualGroupIndex--;
			ShowActualGroup();
		}
	}

	/// <summary>
	/// When nextToThisGroup is given, the current group's selection is first pushed to the
	/// controller and reloaded, so the new group is created from those elements and not from
	/// whatever m_objectSelected held.
	/// </summary>
	void CreateNewGroupeAndAddElements(int nextToThisGroup = -1, bool onUserCommand = true)
	{
		if (onUserCommand)
		{
			ModifyPanel();
		}
		if(nextToThisGroup != -1)
		{
			_animationEditorManager.SendAnimationSelectedObject(_actualGroupIndex);
            ControlerEditor.Instance.ReloadVirtualAnimationSelectedObject();
            m_objectSelected = ControlerEditor.Instance.AnimationSelectedObjects;
        }
        _animationEditorManager.CreateNewGroupeAndAddElements(m_objectSelected.GetSelections(),nextToThisGroup);
	}

	/// <summary>
	/// The order matters. Cross-section limits are recalculated and the exploded tab is cleaned
	/// while CurrentMode still reflects the shown group. DestroyVisualGroup clears the old rows and
	/// gizmo before UpdateUIForCurrentGroup adds new ones. The manager then poses the scene at the
	/// group's end.
	/// </summary>
	public void ShowActualGroup()
    {
		Debug.Log("show actual group");
		if (CurrentMode == AnimationType.CrossSection)
		{
			ModelEditor.Instance.Scene.RecalculateLimits();
		}
		else if (CurrentMode == AnimationType.Exploded)
		{
			CurrentTab.CleanTab();
		}
        DestroyVisualGroup();
		// Publishes this group's elements as the controller's animation selection before the UI
		// reads them.
		_animationEditorManager.SendAnimationSelectedObject(_actualGroupIndex);
		UpdateUIForCurrentGroup();
		_animationEditorManager.SetAnimationsToGroupEnd(_actualGroupIndex);
    }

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

	/// <summary>
	/// The int comes from the toggle and is cast straight to AnimationType, so each toggle's value
	/// must match the enum. Clicking the current mode still calls ChangeCurrentAnimationType, which
	/// resets the axis and redraws.
	/// </summary>
	public void OnClickMode(int currentTypeIndexEnum)
	{
		AnimationType newAnimType = (AnimationType)currentTypeIndexEnum;
		if (newAnimType != CurrentMode)
		{
			// The popup appears only when the panel has edits, the tab holds values and the
			// warning is not suppressed. The callback next to the Ok label applies the stored
			// type, and the one next to Cancel re-shows the current mode's toggles.
			if (_isPanelModified && CurrentTab.HasValueSet() && HasToShowWarningPopup())
			{
				_animationTypeToChangeTo = newAnimType;
				AbstractView.AbstractInstance.ShowMessagePopupWitchCheckBox("INTERNALM3PSYSAZA_Warning", "INTERNALM3PSYSAZA_ChangeAnimationTypeUnsaved", new Callback(ChangeAnimationToStoredAnimationType), "INTERNALM3PSYSAZA_Ok", new Callback(ShowAnimationInfo)
					, "INTERNALM3PSYSAZA_Cancel", new Callback<bool>(DoNotShowAnimationWarningAngain), "INTERNALM3PSYSAZA_DoNotShowAgain", false);
				return;
			}
			ChangeCurrentAnimationType(newAnimType);
		}
		else
		{
			ChangeCurrentAnimationType(CurrentMode);
		}
	}

	/// <summary>
	/// True when the preference key is missing or holds 0, so the warning shows by default.
	/// </summary>
	private bool HasToShowWarningPopup()
	{
		return !PlayerPrefs.HasKey("DoNotShowAnimationWarning") || PlayerPrefs.GetInt("DoNotShowAnimationWarning") == 0;
	}

	private void DoNotShowAnimationWarningAngain(bool doNotShow)
	{
		PlayerPrefs.SetInt("DoNotShowAnimationWarning", doNotShow ? 1 : 0);
	}

	/// <summary>
	/// Writes the raw input text. UpdateHeader decodes entities only when displaying.
	/// </summary>
	public void OnChangeTitle(string s)
	{
		ModifyPanel();
		CurrentGroup.m_title = s;
	}

	/// <summary>
	/// Playback locks the UI only if the manager reports it started. Stopping poses the group at
	/// its end before unlocking.
	/// </summary>
	public void OnClickPlayGroupAnimation(bool play)
	{
		if (play)
		{
			if (_animationEditorManager.UpdateAndPlayGroupAsSceneAnimation(_actualGroupIndex) == true)
			{
				FreezeAnimation(play, PlayState.Play);
			}
		}
		else
		{
			SetCurrentGroupToEnd();
			FreezeAnimation(play, PlayState.Play);
		}
	}

	public void OnClickPlayAllStepAnimation(bool play)
	{
		if (play)
		{
			if (_animationEditorManager.UpdateAndPlayAllGroupAsSceneAnimation() == true)
			{
				FreezeAnimation(play, PlayState.PlayAll);
				// Waits the step's total duration plus 2.5 seconds before forcing a stop. For
				// example, a 4-second step unlocks after 6.5 seconds.
				float timeToWait = EditorAnimationInfo.GetTotalDuration() + 2.5f;
				if(_coroutinePlayingWithTimer != null)
				{
					StopCoroutine(_coroutinePlayingWithTimer);
				}
				_coroutinePlayingWithTimer = StartCoroutine(TimerStopAll(timeToWait));
			}
		}
		else
		{
			if (_coroutinePlayingWithTimer != null)
			{
				StopCoroutine(_coroutinePlayingWithTimer);
			}
			SetCurrentGroupToEnd();
			FreezeAnimation(play, PlayState.PlayAll);
		}
	}

	/// <summary>
	/// Runs when playback is not stopped earlier by a button or CheckEndAnimation, both of which
	/// stop this coroutine.
	/// </summary>
	IEnumerator TimerStopAll(float timeToWait)
	{
		yield return new WaitForSeconds(timeToWait);
		FreezeAnimation(false, PlayState.PlayAll);
		SetCurrentGroupToEnd();
	}
	#region Groups

	/// <summary>
	/// Creates a group next to the current one, then NextGroup moves one index forward and redraws.
	/// </summary>
	public void AddGroup()
	{
		ModifyPanel();
		CreateNewGroupeAndAddElements(_actualGroupIndex);
		NextGroup();
	}

	public void DeleteActualGroup()
	{
		ModifyPanel();
		// The last group is replaced by a fresh one titled with the localized group word plus " 1"
		// instead of being removed, so the list never becomes empty and CurrentGroup stays valid.
		if (EditorAnimationInfo.m_editorAnimGroup.Count == 1) //Reset the unique group
		{
			EditorAnimationInfo.m_editorAnimGroup[0] = new ModelScene3DEditorAnimGroup();
			EditorAnimationInfo.m_editorAnimGroup[0].m_title = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Group") + " 1";
			_actualGroupIndex = 0;
			_animationEditorManager.SetAnimationsToGroupEnd(_actualGroupIndex);
			ShowActualGroup();
			if (CurrentGroup.IsTransparencyOrBlinkAnim())
			{
				ModelEditor.Instance.UpdateHighlightAndTransparency();
				ViewEditor.Instance.SetTreeViewNodeState();
			}
		}
		else if (EditorAnimationInfo.m_editorAnimGroup.Count > 1)
		{
			_animationEditorManager.DeleteGroup(_actualGroupIndex);
			// Deleting the last index moves back one. For example, deleting index 2 of 3 leaves
			// Count 2, and the clamp gives 1.
			_actualGroupIndex = Mathf.Clamp(_actualGroupIndex, 0, EditorAnimationInfo.m_editorAnimGroup.Count - 1);
			ShowActualGroup();
			if (CurrentGroup.IsTransparencyOrBlinkAnim())
			{
				ModelEditor.Instance.UpdateHighlightAndTransparency();
				ViewEditor.Instance.SetTreeViewNodeState();
			}
		}
	}
	#endregion


	#region Selection
	/// <summary>
	/// Moves the controller's current selection into the animation selection, then clears the
	/// selection so the button state reflects the new contents.
	/// </summary>
	public void OnClickOnAddSelectedObjectToAnimationSelectedObject()
	{
		ModifyPanel();
		ControlerEditor.Instance.AddAllSelectObjectsToAnimationSelectedObjects();
		ControlerEditor.Instance.EmptySelectedObject();
		UpdateSelectionToAnimationButtons();
	}

	public void OnClicDeleteSelectedObject()
	{
		ModifyPanel();
		ControlerEditor.Instance.RemoveSelectedItemFromAnimation();
		ControlerEditor.Instance.EmptySelectedObject();
		UpdateSelectionToAnimationButtons();
	}

	/// <summary>
	/// Empties the current group and resets its mode. Alpha or blink groups refresh highlights, and
	/// the exploded tab is told that the selection changed.
	/// </summary>
	public void OnClickDeleteAllSelectedObject()
	{
		ModifyPanel();
		_animationEditorManager.ResetPOIToInitialState();
		CurrentGroup.m_editorsElements = new List<ModelScene3DEditorElement>();
		_animationEditorManager.ResetCurrentGroupMode(_actualGroupIndex, CurrentGroup.GetAnimationType(), false);
		ShowActualGroup();
		if (CurrentGroup.IsTransparencyOrBlinkAnim())
		{
			ModelEditor.Instance.UpdateHighlightAndTransparency();
			ViewEditor.Instance.SetTreeViewNodeState();
		}
		else if(CurrentGroup.GetAnimationType() == AnimationType.Exploded)
		{
			CurrentTab.UpdateObjectSelectedDone();
		}
	}
	#endregion

	#region Global
	public void OnExitPanel()
	{
		if (EditorAnimationInfo.m_editorAnimGroup.Count > 0)
		{
			// Leaves the scene posed at the end of the last group, before animation selection and
			// gizmo are released.
			_animationEditorManager.SetAnimationsToGroupEnd(EditorAnimationInfo.m_editorAnimGroup.Count - 1);
		}
		ControlerEditor.Instance.DeselectAllAnimationSelectedObjects();
		ResetGizmo(true);
	}

	#endregion
	#region API

	private void CleanTab()
	{
		CurrentTab.CleanTab();
	}

	public void DeselectSelectedObjects()
	{
		ControlerEditor.Instance.DeselectAllAnimationSelectedObjects();
		DestroyVisualGroup();
	}

	public void SetCurrentGroupToStart()
	{
		_animationEditorManager.SetAnimationToGroupStart(_actualGroupIndex);
	}
	public void SetCurrentGroupToEnd()
	{
		_animationEditorManager.SetAnimationsToGroupEnd(_actualGroupIndex);
	}

	/// <summary>
	/// Acts only while something is playing. Annotation and ruler groups are also posed at their
	/// end. Calling FreezeAnimation with the default None state restores both play buttons.
	/// </summary>
	public void CheckEndAnimation()
	{
		if (_currentPlayState == PlayState.Play || _currentPlayState == PlayState.PlayAll)
		{
			if (CurrentGroup.GetAnimationType() == AnimationType.Annotation || CurrentGroup.GetAnimationType() == AnimationType.Ruler)
			{
				_currentPlayState = PlayState.None;
				SetCurrentGroupToEnd();
			}
			if (_coroutinePlayingWithTimer != null)
			{
				StopCoroutine(_coroutinePlayingWithTimer);
			}
			FreezeAnimation(false);
		}
	}


	private void ChangeAnimationToCurrentAnimationType()
	{
		ChangeCurrentAnimationType(CurrentMode);
	}

	private void ChangeAnimationToStoredAnimationType()
	{
		ChangeCurrentAnimationType(_animationTypeToChangeTo);
	}

	/// <summary>
	/// Switching away from Annotation removes that group's annotation from the POI using the id
	/// kept in m_infos.m_message. OnClickResetAxis runs whether or not the type changes.
	/// </summary>
	private void ChangeCurrentAnimationType(AnimationType type)
	{
		if (type != CurrentMode)
		{
			if (CurrentMode == AnimationType.Annotation)
			{
				DeleteAnnotationBackEndFromCurrentGroup(CurrentGroup.m_infos.m_message);
			}
		}
		OnClickResetAxis(false);

		if (type != CurrentMode)
		{
			// The back-end request starts before the mode reset. Its callback checks the group's
			// type only when it returns.
			if (type == AnimationType.Annotation)
			{
				CreateNewAnnotationBackEnd();
			}
			ModifyPanel();
			_animationEditorManager.ResetCurrentGroupMode(_actualGroupIndex, type, true);
			ShowAnimationInfo();
			ShowGizmo();
			if (CurrentGroup.GetAnimationType() == AnimationType.Exploded)
			{
				CurrentTab.UpdateObjectSelectedDone();
			}
		}
		else
		{
			ShowAnimationInfo();
		}
		// Highlight and tree-view refresh happen on every call, including when the type is
		// unchanged.
		ModelEditor.Instance.UpdateHighlightAndTransparency();
		ViewEditor.Instance.SetTreeViewNodeState();
	}

	public void OnDragDistance(float f)
	{
		// The cast holds because CurrentTab returns the translation tab whenever CurrentMode is
		// Translation. OnDragRotation relies on the same pairing for rotation.
		if (CurrentMode == AnimationType.Translation)
		{
			((TranslationAnimationTabViewEditor)CurrentTab).OnDragDistance(f);
		}
	}

	public void OnDragRotation(Vector3 axis, float amount)
	{
		if (CurrentMode == AnimationType.Rotation)
		{
			((RotationAnimationTabViewEditor)CurrentTab).OnDragRotation(axis, amount);
		}
	}

	/// <summary>
	/// Requests an empty annotation for the current POI id. The result arrives asynchronously in
	/// AddAnnotationBackEndToCurrentGroup.
	/// </summary>
	void CreateNewAnnotationBackEnd()
	{
		_newAnnotationGroupIndex = _actualGroupIndex;
		GlobalModelManager.Instance.CreateEmptyAnnotationForCurrentPlayer(ModelEditor.Instance.Scene.CurrentPOI.m_id.ToString(), AddAnnotationBackEndToCurrentGroup);
	}

	void AddAnnotationBackEndToCurrentGroup(ModelBackEndAnnotation annotationCreated)
	{
		// If the captured group is still an annotation, the new id is stored in it and added to
		// the POI. Otherwise the created annotation is deleted again so it is not left unattached.
		if (EditorAnimationInfo.m_editorAnimGroup[_newAnnotationGroupIndex].GetAnimationType() == AnimationType.Annotation)
		{
			EditorAnimationInfo.m_editorAnimGroup[_newAnnotationGroupIndex].m_infos.m_message = annotationCreated.id.ToString();
			ModelEditor.Instance.AddNewAnnotationToCurrentPOI(annotationCreated);
		}
		else
		{
			GlobalModelManager.Instance.DeleteAnnotation(ModelEditor.Instance.GetCurrentPOIindex().ToString(), annotationCreated.id.ToString());
		}
	}

	void DeleteAnnotationBackEndFromCurrentGroup(string annotationId)
	{
		ModelEditor.Instance.RemoveAnnotationFromCurrentPOI(annotationId);
	}
	#endregion
	#region UI

	//---------------------------------Visual group-----------------------------------------------------------------
	private void UpdateVisualElementGroup()
	{
		// Assumes the old rows were destroyed first, as ShowActualGroup does, otherwise rows would
		// be duplicated.
		foreach (ModelScene3DEditorElement element in CurrentGroup.m_editorsElements)
		{
			GameObject obj = Instantiate(eleAnimPrefab, ContentElementListGO.transform);
			string[] nameSplitted = element.ElementGOName.Split('/');
			// Labels use the last path segment, so "Root/Arm/Hand" shows "Hand". A name without
			// '/' shows the assembly name.
			obj.GetComponentInChildren<TMP_Text>().text = nameSplitted.Length > 1 ? nameSplitted[nameSplitted.Length - 1] : AbstractModel.AssemblyName;
			obj.GetComponent<PartListElement>().Init(element.GoRef);
			_elementsContentList.Add(obj);
		}
		UpdateSelectionToAnimationButtons();
        _animationEditorManager.UpdatePOIInfo();
    }
	public void UpdateSelectionToAnimationButtons()
	{
		// Nothing changes when there is no current group.
		if (CurrentGroup != null)
		{
			ComponentSelectionTitle.SetActive(CurrentGroup.m_editorsElements.Count == 0);
			AddSelectionEmptyButton.SetActive(CurrentGroup.m_editorsElements.Count == 0);
			if (CurrentGroup.m_editorsElements.Count == 0)
			{
				AddSelectionToAnimationSelectionButton.SetActive(false);
				RemoveSelectionToAnimationSelectionButton.SetActive(false);
			}
			else
			{
				bool hasMoreSelectionAlreadyInCurrentGroup = HasMoreSelectionAlreadyInCurrentGroup();
				AddSelectionToAnimationSelectionButton.SetActive(!hasMoreSelectionAlreadyInCurrentGroup);
				RemoveSelectionToAnimationSelectionButton.SetActive(hasMoreSelectionAlreadyInCurrentGroup);
			}
		}
	}

	/// <summary>
	/// Returns true when more than half of the currently selected objects, matched by recursive
	/// name, are already in the animation selection. Both selections must be non-empty.
	/// </summary>
	private bool HasMoreSelectionAlreadyInCurrentGroup()
	{
		if (ControlerEditor.Instance.SelectedObjects != null && ControlerEditor.Instance.SelectedObjects.GetSelections().Count > 0
			&& ControlerEditor.Instance.AnimationSelectedObjects != null && ControlerEditor.Instance.AnimationSelectedObjects.GetSelections().Count > 0 )
		{
			List<Object3DElement> animationSelectedElements = ControlerEditor.Instance.AnimationSelectedObjects.GetSelections();
			int similarItems = 0;
			foreach (Object3DElement element in ControlerEditor.Instance.SelectedObjects.GetSelections())
			{
				if(animationSelectedElements.Exists(elem => elem.GetRecursiveName() == element.GetRecursiveName()))
				{
					similarItems++;
				}
			}
			// For example, with 3 selected and 2 matching, 2 > 1.5 gives true. With 4 selected and
			// 2 matching, 2 > 2 gives false and the Add button shows.
			if (similarItems > ControlerEditor.Instance.SelectedObjects.GetSelections().Count / 2f)
			{
				return true;
			}
		}
		return false;
	}

	private void DestroyVisualGroup()
	{
		DestroyVisualElementsIcontentGroup();
		ResetGizmo();
	}

	/// <summary>
	/// Unity destroys the children at the end of the frame, so the list is replaced rather than
	/// relied on for counting.
	/// </summary>
	private void DestroyVisualElementsIcontentGroup()
	{
		foreach (Transform child in ContentElementListGO.transform)
		{
			Destroy(child.gameObject);
		}
		_elementsContentList = new List<GameObject>();
	}

	#endregion

	#region Display Update
	/// <summary>
	/// LockPanel, header, rows, mode tabs, gizmo and play buttons are all rebuilt from
	/// CurrentGroup, which must be non-null.
	/// </summary>
	private void UpdateUIForCurrentGroup()
	{
		LockPanel.SetActive(CurrentGroup.m_isLocked);
		UpdateHeader();
		UpdateVisualElementGroup();
		ShowAnimationInfo();
		ShowGizmo();
		UpdatePlayAnimationButtonInteractable();
	}

	/// <summary>
	/// Sets each mode toggle from CurrentMode. For modes that do not use elements, it also clears
	/// the animation selection and hides the selection area.
	/// </summary>
	void ShowAnimationInfo()
	{
		AnimationModeToggleRotation.Set(CurrentMode == AnimationType.Rotation);
		AnimationModeToggleTranslation.Set(CurrentMode == AnimationType.Translation);
		AnimationModeToggleAlpha.Set(CurrentMode == AnimationType.Alpha);
		AnimationModeToggleBlink.Set(CurrentMode == AnimationType.BlinkColor);
		AnimationModeToggleAnnotation.Set(CurrentMode == AnimationType.Annotation);
		AnimationModeToggleExploded.Set(CurrentMode == AnimationType.Exploded);
		AnimationModeToggleCrossSection.Set(CurrentMode == AnimationType.CrossSection);
		AnimationModeToggleRuler.Set(CurrentMode == AnimationType.Ruler);
		if (CurrentMode == AnimationType.Annotation || CurrentMode == AnimationType.CrossSection || CurrentMode == AnimationType.Ruler)
		{
			DeselectSelectedObjects();
			ComponentsSelectionParent.SetActive(false);
		}
		else
		{
			ComponentsSelectionParent.SetActive(true);
		}

		// The coroutine is started on ResourcesManager rather than this component, so it does not
		// depend on this panel's GameObject being active.
		ResourcesManager.Instance.StartCoroutine(WaitAndChangeIconeToggleStatus());
		UpdateAnimationProperties();
	}

	/// <summary>
	/// Waits until the end of the frame, then pushes the mode into each toggle's ToggleGraphicSwap
	/// so the icons match the toggle states set earlier.
	/// </summary>
	public IEnumerator WaitAndChangeIconeToggleStatus()
	{
		yield return new WaitForEndOfFrame();
		AnimationModeToggleTranslation.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Translation);
		AnimationModeToggleRotation.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Rotation);
		AnimationModeToggleAlpha.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Alpha);
		AnimationModeToggleBlink.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.BlinkColor);
		AnimationModeToggleAnnotation.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Annotation);
		AnimationModeToggleExploded.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Exploded);
		AnimationModeToggleCrossSection.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.CrossSection);
		AnimationModeToggleRuler.GetComponent<ToggleGraphicSwap>().OnTargetToggleValueChanged(CurrentMode == AnimationType.Ruler);
	}


	/// <summary>
	/// b true means playing, and it disables navigation, mode toggles and edit buttons. stateToPlay
	/// chooses which Play/Stop pair is swapped: None swaps both, Play swaps only the single pair
	/// and disables Play All, and PlayAll does the opposite.
	/// </summary>
	public void FreezeAnimation(bool b, PlayState stateToPlay = PlayState.None)
	{
		bool interactable = !b;
		AnimationGroupDeleteGroupe.interactable = interactable;
		AnimationGroupPreviousGroupe.interactable = interactable;
		AnimationGroupNextGroupe.interactable = interactable;
		AnimationGroupLastGroupe.interactable = interactable;
		AnimationGroupFirstGroupe.interactable = interactable;
		AnimationModeToggleTranslation.interactable = interactable;
		AnimationModeToggleRotation.interactable = interactable;
		AnimationModeToggleAnnotation.interactable = interactable;
		AnimationModeToggleAlpha.interactable = interactable;
		AnimationModeToggleBlink.interactable = interactable;
		AnimationModeToggleExploded.interactable = interactable; 
		AnimationModeToggleCrossSection.interactable = interactable;
		switch (stateToPlay)
		{
			case PlayState.None:
				PlayAllAnimation.interactable = interactable;
				PlayAnimation.interactable = interactable;
				PlayAnimation.gameObject.SetActive(interactable);
				PlayAllAnimation.gameObject.SetActive(interactable);
				StopAnimation.gameObject.SetActive(!interactable);
				StopAllAnimation.gameObject.SetActive(!interactable);
				break;
			case PlayState.Play:
				PlayAllAnimation.interactable = interactable;
				PlayAnimation.gameObject.SetActive(interactable);
				StopAnimation.gameObject.SetActive(!interactable);
				break;
			case PlayState.PlayAll:
				PlayAnimation.interactable = interactable;
				PlayAllAnimation.gameObject.SetActive(interactable);
				StopAllAnimation.gameObject.SetActive(!interactable);
				break;
			default:
				break;
		}

		_currentPlayState = stateToPlay;

		AddGroupeButton.interactable = interactable;
		DeleteAllComponent.interactable = interactable;

		// The tab receives the interactable value, which is the inverse of b.
		CurrentTab.FreezeTab(interactable);

		if (!b)
		{
			// Unlocking calls UpdateHeader, which sets the navigation buttons again by index
			// rather than leaving them all enabled. This is skipped when the panel is inactive or
			// has no step.
			if (base.gameObject.activeInHierarchy && EditorAnimationInfo != null)
			{
				UpdateHeader();
				_isGizmoHidden = false;
				ShowGizmo();
			}
		}
		else
		{
			_isGizmoHidden = true;
			ShowGizmo();
		}
	}

	public void UpdatePlayAnimationButtonInteractable()
	{
		// An annotation or ruler group that lasts the whole step cannot be played alone. Play All
		// stays enabled only when the step has more than one group.
		if(CurrentGroup.GetAnimationType() == AnimationType.Annotation || CurrentGroup.GetAnimationType() == AnimationType.Ruler)
		{
			if (CurrentGroup.m_infos != null && CurrentGroup.m_infos.m_lastTheWholeStep)
			{
				PlayAnimation.interactable = false;
				PlayAllAnimation.interactable = EditorAnimationInfo.m_editorAnimGroup.Count != 1;
				return;
			}
		}
		PlayAnimation.interactable = true;
		PlayAllAnimation.interactable = true;
	}

	void UpdateHeader()
	{
		if (CurrentGroup.m_title != null)
		{
			// The "&amp;" entity is shown as "&" and the "&#xD;" character reference as a newline,
			// because stored titles may keep XML escapes.
			AnimationGroupHeaderText.text = CurrentGroup.m_title.Replace("&amp;", "&").Replace("&#xD;", "\n");
		}
		else
		{
			AnimationGroupHeaderText.text = "";
		} 
		AnimationGroupPreviousGroupe.interactable = _actualGroupIndex != 0;
		AnimationGroupFirstGroupe.interactable = _actualGroupIndex != 0;
		// Next and Last are disabled on the last group. With a single group, all four navigation
		// buttons are disabled.
		AnimationGroupNextGroupe.interactable = _actualGroupIndex != EditorAnimationInfo.m_editorAnimGroup.Count - 1;
		AnimationGroupLastGroupe.interactable = _actualGroupIndex != EditorAnimationInfo.m_editorAnimGroup.Count - 1;

		UpdateAnimationGroupCounter(_actualGroupIndex, EditorAnimationInfo.m_editorAnimGroup.Count);
	}

	void UpdateAnimationGroupCounter(int i, int nbrGroup)
	{
		// i is zero-based. Index 2 of 5 shows "3/5", and with more than 9 groups a line break is
		// inserted, as in "3/\n12".
		string s = (i + 1).ToString() + "/" + (nbrGroup > 9 ? "\n" : "") + (nbrGroup).ToString();
		AnimationGroupCounter.text = s;
	}

	private void UpdateAnimationProperties()
	{
		// Shows only the tab matching CurrentMode and then refreshes that tab. The None mode shows
		// no tab but still refreshes the translation tab.
		TranslationTabViewEditor.ShowTab(CurrentMode == AnimationType.Translation);
		RotationTabViewEditor.ShowTab(CurrentMode == AnimationType.Rotation);
		AlphaTabViewEditor.ShowTab(CurrentMode == AnimationType.Alpha);
		BlinkTabViewEditor.ShowTab(CurrentMode == AnimationType.BlinkColor);
		AnnotationTabViewEditor.ShowTab(CurrentMode == AnimationType.Annotation);
		ExplodedTabViewEditor.ShowTab(CurrentMode == AnimationType.Exploded);
		CrossSectionTabViewEditor.ShowTab(CurrentMode == AnimationType.CrossSection);
		RulerTabViewEditor.ShowTab(CurrentMode == AnimationType.Ruler);

		CurrentTab.UpdateUI();
	}

    /// <summary>
    /// Same as OnClickResetAxis except that it leaves _isGizmoHidden untouched and always resets
    /// with isLocal false.
    /// </summary>
    public void OnClickResetTab()
	{
		ModifyPanel();
		_animationEditorManager.ResetGroup(_actualGroupIndex, false);

		ShowAnimationInfo();
		ShowGizmo();
		CleanTab();
	}
	public void OnClickResetAxis(bool isLocal = false)
	{
		ModifyPanel();
		_isGizmoHidden = false;
		// ChangeCurrentAnimationType calls this with false before switching type, so a type change
		// always clears the axis.
		_animationEditorManager.ResetGroup(_actualGroupIndex, isLocal);

		ShowAnimationInfo();
		ShowGizmo();
		CleanTab();
	}

	#endregion

	#region Axis and Gizmo
	public void SetGizmoHidden(bool hidden = true)
	{
		_isGizmoHidden = hidden;
		ShowGizmo();
	}

	/// <summary>
	/// Stores the chosen mode. Rotation and translation groups then derive axis data from their
	/// first element before the gizmo is redrawn.
	/// </summary>
	public void OnSelectAxisUI(ModelScene3DEditorAxe.TranslationMode tm)
	{
		ModifyPanel();
		CurrentGroup.m_editorsAxe.m_transMode = tm;

		if (CurrentGroup.GetAnimationType() == AnimationType.Rotation)
		{
			// Only real axis modes (X, Y or Z, global or local) define a rotation axis. The modes
			// excluded here leave the axis unchanged.
			if (tm !=  ModelScene3DEditorAxe.TranslationMode.HIDE
				&& tm != ModelScene3DEditorAxe.TranslationMode.NONSELECTED
				&& tm != ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL
				&& tm != ModelScene3DEditorAxe.TranslationMode.LOCALAXE
				&& tm != ModelScene3DEditorAxe.TranslationMode.NULL
				&& CurrentGroup.m_editorsElements.Count > 0)
			{
				CurrentGroup.m_editorsAxe.m_gameObjectLinked = CurrentGroup.m_editorsElements[0].m_ElementGOName;
				// X modes give right and Y modes give up. Every other mode reaching this point
				// gives forward.
				Vector3 axis = tm == ModelScene3DEditorAxe.TranslationMode.XGLOBAL || tm == ModelScene3DEditorAxe.TranslationMode.XLOCAL ? Vector3.right : tm == ModelScene3DEditorAxe.TranslationMode.YGLOBAL || tm == ModelScene3DEditorAxe.TranslationMode.YLOCAL ? Vector3.up : Vector3.forward;
				// Modes at or above XLOCAL in the enum use the axis as is. Global modes convert
				// the world axis into the first element's space. For an element rotated 90° about
				// Y, XGLOBAL gives local forward and stores Euler angles (0,0,0).
				CurrentGroup.m_editorsAxe.m_Axis = Quaternion.LookRotation(tm >= ModelScene3DEditorAxe.TranslationMode.XLOCAL ? axis : CurrentGroup.m_editorsElements[0].GoRef.transform.InverseTransformDirection(axis)).eulerAngles;
			}
			CurrentTab.UpdateUI();
		}
		else if (CurrentGroup.GetAnimationType() == AnimationType.Translation)
		{
			// Translation uses element-derived orientation only in local-axis mode. Global modes
			// are applied by ShowGizmo through m_LocalOrientation.
			if (CurrentGroup.m_editorsAxe.m_isLocalAxis)
			{
				if (CurrentGroup.m_editorsElements.Count > 0)
				{
					switch (tm)
					{
						case ModelScene3DEditorAxe.TranslationMode.XLOCAL:
							CurrentGroup.m_editorsAxe.m_AxisOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.right;
							break;
						case ModelScene3DEditorAxe.TranslationMode.YLOCAL:
							CurrentGroup.m_editorsAxe.m_AxisOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.up;
							break;
						case ModelScene3DEditorAxe.TranslationMode.ZLOCAL:
							CurrentGroup.m_editorsAxe.m_AxisOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.forward;
							break;
						default:
							break;
					}
				}
				// Runs even with no elements, pushing the existing orientation to all objects.
				CurrentGroup.SetLocalAxisFromGlobalToAllObjects(CurrentGroup.m_editorsAxe.m_AxisOrientation);
			}
		}
		ShowGizmo();
	}

	/// <summary>
	/// Targets the gizmo at the current group and writes the matching axis text and
	/// m_LocalOrientation. Types other than rotation and translation are forced to HIDE, so the
	/// gizmo is removed.
	/// </summary>
	public void ShowGizmo()
	{
		if (CurrentGroup.m_editorsElements.Count > 0 && CurrentGroup.m_editorsElements[0].GoRef != null)
		{
			if (_isGizmoHidden)
			{
				ResetGizmo(true);
				return;
			}
			if (CurrentMode == AnimationType.Rotation)
			{
				// A linked pivot is looked up by name with GameObject.Find. Otherwise the first
				// element is the target.
				transGizmoRef.SetTarget(CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty ? GameObject.Find(CurrentGroup.m_editorsAxe.m_gameObjectLinked).transform : CurrentGroup.m_editorsElements[0].GoRef.transform);
				transGizmoRef.SetTransformType(RuntimeGizmos.OldTransformType.Rotate);
			}
			else if (CurrentMode == AnimationType.Translation)
			{
				transGizmoRef.SetTarget(CurrentGroup.m_editorsElements[0].GoRef.transform);
				transGizmoRef.SetTransformType(RuntimeGizmos.OldTransformType.Move);
			}
			else
			{
				CurrentGroup.m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.HIDE;
			}
			switch (CurrentGroup.m_editorsAxe.m_transMode)
			{
				case ModelScene3DEditorAxe.TranslationMode.NULL:
					break;
				// NONSELECTED also clears the stored orientation and distance, so a group without
				// a chosen axis plays no movement from old values.
				case ModelScene3DEditorAxe.TranslationMode.NONSELECTED:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisNone"));
					ResetGizmo();
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.None);
					transGizmoRef.SetTarget(CurrentGroup.m_editorsElements[0].GoRef.transform);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = Vector3.zero;
					CurrentGroup.m_editorsAxe.m_distance = 0;
					break;
				case ModelScene3DEditorAxe.TranslationMode.XGLOBAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisXGLOBAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.X);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = Vector3.right;
					break;
				case ModelScene3DEditorAxe.TranslationMode.YGLOBAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisYGLOBAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.Y);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = Vector3.up;
					break;
				case ModelScene3DEditorAxe.TranslationMode.ZGLOBAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisZGLOBAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.Z);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = Vector3.forward;
					break;
				case ModelScene3DEditorAxe.TranslationMode.XLOCAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisXLOCAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.X);
					// Local modes read the first element's transform at call time, so they follow
					// the element's current pose. Global modes use fixed world vectors.
					CurrentGroup.m_editorsAxe.m_LocalOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.right;
					break;
				case ModelScene3DEditorAxe.TranslationMode.YLOCAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisYLOCAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.Y);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.up;
					break;
				case ModelScene3DEditorAxe.TranslationMode.ZLOCAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisZLOCAL"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.Z);
					CurrentGroup.m_editorsAxe.m_LocalOrientation = CurrentGroup.m_editorsElements[0].GoRef.transform.forward;
					break;
				case ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisSelectLocalAxis"));
					break;
				case ModelScene3DEditorAxe.TranslationMode.LOCALAXE:
					CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisLocalAxis"));
					transGizmoRef.SetAxis(RuntimeGizmos.OldAxis.Local);
					transGizmoRef.SetPersonalizedTarget(CurrentGroup.m_editorsAxe.m_LocalPosition, CurrentGroup.m_editorsAxe.m_AxisOrientation, CurrentMode == AnimationType.Rotation);
					break;
				case ModelScene3DEditorAxe.TranslationMode.HIDE:
					ResetGizmo(true);
					break;
				default:
					break;
			}
		}
		else
		{
			// With no usable element, the gizmo is always reset. Modes that do not use elements
			// also have their axis mode set to HIDE.
			CurrentTab.SetAxisText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_AxisNone"));
			ResetGizmo(true);
			if(CurrentMode == AnimationType.Annotation || CurrentMode == AnimationType.CrossSection || CurrentMode == AnimationType.Ruler)
			{
				CurrentGroup.m_editorsAxe.m_transMode = ModelScene3DEditorAxe.TranslationMode.HIDE;
				return;
			}
		}
	}

	/// <summary>
	/// Uses the group's local or global axis space, or Local when there is no group. forceReset is
	/// passed through to the gizmo unchanged.
	/// </summary>
	public void ResetGizmo(bool forceReset = false)
	{
		if (CurrentGroup != null)
		{
			transGizmoRef.ResetTransform(CurrentGroup.m_editorsAxe.m_isLocalAxis ? RuntimeGizmos.OldTransformSpace.Local : RuntimeGizmos.OldTransformSpace.Global, forceReset);
		}
		else
		{
			transGizmoRef.ResetTransform(RuntimeGizmos.OldTransformSpace.Local, forceReset);
		}
	}
	#endregion
}
