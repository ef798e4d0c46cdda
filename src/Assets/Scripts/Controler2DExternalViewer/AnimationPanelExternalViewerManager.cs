/*
 * Drives the external viewer's animation editor panel on top of AnimationEditorManager, with
 * ModelScene3DExternalViewerInstantAnimationInfo as its step data. Init must run first: it casts
 * the step info and rebuilds the POI info that the other methods read through
 * m_editorAnimationInfo. Most navigation calls reset the POI and rebuild the animations through
 * ResetPoiAndUpdateAnimations, and moving to a group end also plays the current POI up to that
 * group's end time. Exploded-view groups also reject selections that nest one object inside
 * another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationPanelExternalViewerManager : AnimationEditorManager<ModelScene3DExternalViewerInstantAnimationInfo>
{
    public override void Init(ModelScene3DEditorStepInfo editorAnimationInfo)
    {
        Debug.Log("editorAnimationInfo " + editorAnimationInfo);
        // The as cast gives null for any other step info type, and InitPOI dereferences it right
        // after, so only ModelScene3DExternalViewerInstantAnimationInfo is accepted.
        m_editorAnimationInfo = editorAnimationInfo as ModelScene3DExternalViewerInstantAnimationInfo;
        InitPOI();
    }

    protected override void InitPOI()
    {
        // Clears and re-seeds the info objects, then refreshes them through UpdatePOIInfo.
        m_editorAnimationInfo.CleanAndSetInitInfosObject();
        UpdatePOIInfo();
    }

    public override void UpdatePOIInfo()
    {
        m_editorAnimationInfo.UpdateInfosObject();
    }

    /// <summary>
    /// Resets to the start state, then plays the current POI up to the group's end time; does
    /// nothing before Init has set the info.
    /// </summary>
    public override void SetAnimationsToGroupEnd(int indexGroup)
    {
        if (m_editorAnimationInfo != null)
        {
            ResetPoiAndUpdateAnimations();

            ControlerExternalViewer.Instance.PlayAnimationCurrentPoi(true, GetGroupTimeEnd(indexGroup));
        }
    }

    /// <summary>
    /// The group start is the reset state itself; indexGroup is not used.
    /// </summary>
    public override void SetAnimationToGroupStart(int indexGroup)
    {
        ResetPoiAndUpdateAnimations();
    }

    /// <summary>
    /// Clears the object selection, inserts a new group after nextToThisGroup and fills it. The new
    /// group sits at nextToThisGroup + 1, so -1 inserts at index 0. Ends by jumping to that group's
    /// end.
    /// </summary>
    public override void CreateNewGroupeAndAddElements(List<Object3DElement> selection, int nextToThisGroup = -1)
    {
        ControlerExternalViewer.Instance.ChangeSelectedObject(new List<GameObject>());

        CreateNewGroupe(nextToThisGroup);

        AddDelayFromPreviousGroupTo(nextToThisGroup);

        AddElementsInGroup(nextToThisGroup + 1, selection);

        SetAnimationsToGroupEnd(nextToThisGroup + 1);
    }

    /// <summary>
    /// For exploded groups, drops selections nested in another by comparing recursive paths: with
    /// "A" and "A/B" both selected, whichever is earlier in the list is kept. If anything was
    /// removed, the selection is re-applied and a message popup is shown.
    /// </summary>
    public override Object3DElement CheckAnimationSelectedObject(int group, Object3DElement selectedElement)
    {
        if (GetGroup(group).GetAnimationType() == AnimationType.Exploded && selectedElement.GetSelections().Count > 1)
        {
            int oldCount = selectedElement.GetSelections().Count;

            for (int i = 0; i < selectedElement.GetSelections().Count; i++)
            {
                // Contains matches the other path plus "/" anywhere in the name, not only as a
                // prefix.
                selectedElement.GetSelections().RemoveAll(obj => obj != selectedElement.GetSelections()[i] && (obj.GetRecursiveName().Contains(selectedElement.GetSelections()[i].GetRecursiveName() + "/") || selectedElement.GetSelections()[i].GetRecursiveName().Contains(obj.GetRecursiveName() + "/")));
            }

            if (oldCount != selectedElement.GetSelections().Count)
            {
                ControlerExternalViewer.Instance.DeselectAllAnimationSelectedAndSelectObjects(selectedElement);

                AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_SelectionUnauthorized", "INTERNALM3PSYSAZA_SelectionUnauthorizedExplodedMessage", null, "INTERNALM3PSYSAZA_Close");
            }
        }

        return selectedElement;
    }

    protected override void CheckAnimationSelectedObjectForGroup(int group)
    {
        if (ControlerExternalViewer.Instance.AnimationSelectedObjects != null && ControlerExternalViewer.Instance.AnimationSelectedObjects.GetSelections().Count > 1)
        {
            int firstCount = ControlerExternalViewer.Instance.AnimationSelectedObjects.GetSelections().Count;
            Object3DElement appliedElement = CheckAnimationSelectedObject(group, ControlerExternalViewer.Instance.AnimationSelectedObjects);

            int newCount = appliedElement.GetSelections().Count;
        }
    }

    public override void SendAnimationSelectedObject(int group)
    {
        ControlerExternalViewer.Instance.ChangeAnimationSelectedObject(GetGroup(group).GetGameObjectList());
    }

    /// <summary>
    /// A zero-duration group is rejected with false; otherwise the group is rebuilt from its start,
    /// and true means at least one animation was created.
    /// </summary>
    public override bool UpdateAndPlayGroupAsSceneAnimation(int actualGroup)
    {
        if (GetGroup(actualGroup).m_duration == 0)
        {
            return false;
        }
        List<ModelScene3DAnimation> animList = new List<ModelScene3DAnimation>();

        SetAnimationToGroupStart(actualGroup);

        animList = CreateAnimationForAGroup(m_editorAnimationInfo.m_editorAnimGroup[actualGroup], animList, actualGroup, true, true);

        bool success = false;
        if (animList.Count > 0)
        {
            success = true;
        }
        return success;
    }

    /// <summary>
    /// Success means at least one animation was generated; the POI is reset afterwards either way.
    /// </summary>
    public override bool UpdateAndPlayAllGroupAsSceneAnimation()
    {
        List<ModelScene3DAnimation> animList = GenerateAnimationForAllGroup();

        bool success = false;
        if (animList.Count > 0)
        {
            success = true;
        }

        ResetPoiAndUpdateAnimations();
        return success;
    }

    /// <summary>
    /// The group number is not used; this only resets and rebuilds.
    /// </summary>
    public override void UpdateAnimationAndMoveToGroupNb(int actualGroup)
    {
        ResetPoiAndUpdateAnimations();
    }
}
