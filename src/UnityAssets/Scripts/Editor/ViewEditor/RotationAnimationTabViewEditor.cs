/*
 * Edits a rotation step of the current animation group: the angle stored in
 * m_editorsAxe.m_distance, the rotation axis and the pivot object. The angle can come from the
 * input field, from arrow clicks or from dragging the gizmo, and each path writes m_distance and
 * then rewrites the field through UpdateMainValue. When the user picks a pivot or a personalized
 * axis by raycast, the code records the hit object's recursive name, the pivot offset in its local
 * space and an orientation relative to it. Most handlers call ModifyPanel and move the group to
 * its end state through _animationPanel so the preview matches the new values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RotationAnimationTabViewEditor : AbstractTransformAnimationTabViewEditor
{
    [SerializeField]
    private TMP_InputField InputFieldValueRotation;
    [SerializeField]
    private Toggle RotationMultiLocalPivotToggle;
    [SerializeField]
    private Toggle AnimationModeLocalAxeButtonRotation;
    [SerializeField]
    private Toggle AnimationModeSelectAxeButton;
    [SerializeField]
    private TMP_Text AxisTextRotation;
    [SerializeField]
    private TMP_Text PivotGameObjectTextRotation;
    [SerializeField]
    private Toggle GlobalAxisRotation;
    [SerializeField]
    private Toggle LocalAxisRotation;
    [SerializeField]
    private Button ResetAxis;

    /// <summary>
    /// Mirrors the inherited personalized-axis and moved-axis selection flags onto their toggles.
    /// </summary>
    protected override void UpdateUIPersonalizedAxisAndAxisOrigin()
    {
        AnimationModeLocalAxeButtonRotation.Set(_selectPersonalizedAxis, false);
        AnimationModeSelectAxeButton.Set(_selectMovedAxis, false);
    }

    public override void UpdateUI()
    {
        base.UpdateUI();
        // The pivot label defaults to the first element's GameObject name, or to an empty string
        // when there is no element or reference.
        string gameObjectPivot = CurrentGroup.m_editorsElements.Count > 0 ? CurrentGroup.m_editorsElements[0].GoRef != null ? CurrentGroup.m_editorsElements[0].GoRef.name : string.Empty : string.Empty;
        if (CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty)
        {
            // A linked path overrides the default with its last '/' segment: "Root/Arm/Hand" gives
            // "Hand". A path without '/' splits into one item, index 0, so the whole string is
            // used.
            string[] gameObjectSplit = CurrentGroup.m_editorsAxe.m_gameObjectLinked.Split('/');
            gameObjectPivot = gameObjectSplit[gameObjectSplit.Length > 1 ? gameObjectSplit.Length - 1 : 0];
        }
        PivotGameObjectTextRotation.text = gameObjectPivot;

        // The multi-local-pivot option, through its parent object, is shown only when the group
        // has two or more elements.
        if (CurrentGroup.m_editorsElements.Count > 1)
        {
            RotationMultiLocalPivotToggle.gameObject.transform.parent.gameObject.SetActive(true);
            RotationMultiLocalPivotToggle.Set(CurrentGroup.m_editorsAxe.m_multiLocalPivot, false);
        }
        else
        {
            RotationMultiLocalPivotToggle.gameObject.transform.parent.gameObject.SetActive(false);
        }

        ModelScene3DEditorAxe.TranslationMode translationMode = CurrentGroup.m_editorsAxe.m_transMode;
        // The select-axis button is hidden in HIDE, GLOBALAXE, NONSELECTEDAXELOCAL and NULL modes.
        AnimationModeSelectAxeButton.gameObject.SetActive(translationMode != ModelScene3DEditorAxe.TranslationMode.HIDE && translationMode != ModelScene3DEditorAxe.TranslationMode.GLOBALAXE && translationMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL && translationMode != ModelScene3DEditorAxe.TranslationMode.NULL);
    }
    public override void FreezeTab(bool freeze)
    {
        base.FreezeTab(freeze);
        AnimationModeLocalAxeButtonRotation.interactable = freeze;
        AnimationModeSelectAxeButton.interactable = freeze;
        InputFieldValueRotation.interactable = freeze;
        RotationMultiLocalPivotToggle.interactable = freeze;
        ResetAxis.interactable = freeze;
    }

    public override void SetAxisText(string text)
    {
        AxisTextRotation.text = text;
    }
    protected override void UpdateMainValue()
    {
        InputFieldValueRotation.text = CurrentGroup.m_editorsAxe.m_distance.ToString();
    }
    public override void SetMainValue(string f)
    {
        // Text ending in '.' or ',' is not committed, so partial input such as "12." is not taken
        // as 12. Text that does not parse, or that equals the stored angle, is also skipped, so
        // base.SetMainValue runs only on a real change.
        float result = -1;
        bool parsingResult = float.TryParse(f, out result);
        if (parsingResult && !f.EndsWith(".") && !f.EndsWith(",") && CurrentGroup.m_editorsAxe.m_distance != result)
        {
            CurrentGroup.m_editorsAxe.m_distance = result;
            base.SetMainValue(f);
        }
    }
    /// <summary>
    /// Rewrites the field from m_distance after every edit, so rejected or unchanged text is
    /// replaced by the stored angle. For example, typing "abc" while the angle is 30 shows "30"
    /// again.
    /// </summary>
    public void OnValueChangRotationAngle(string f)
    {
        SetMainValue(f);
        UpdateMainValue();

    }
    #region onDragRotation/anchor
    /// <summary>
    /// In any mode but LOCALAXE, the group is reset to its start and the world axis is kept in
    /// m_AxisOrientation. The axis is then turned into Euler angles of a look rotation along that
    /// direction, in the space of the linked object (found by path with GameObject.Find) or else
    /// the first element. In LOCALAXE the incoming axis is ignored in favour of the stored local
    /// orientation.
    /// </summary>
    public void OnDragRotation(Vector3 axis, float amount)
    {
        ModifyPanel();
        if (CurrentGroup.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.LOCALAXE)
        {
            _animationPanel.SetCurrentGroupToStart();
            CurrentGroup.m_editorsAxe.m_AxisOrientation = axis;
            axis = Quaternion.LookRotation((CurrentGroup.m_editorsAxe.m_gameObjectLinked != string.Empty ? GameObject.Find(CurrentGroup.m_editorsAxe.m_gameObjectLinked).transform : CurrentGroup.m_editorsElements[0].GoRef.transform).InverseTransformDirection(axis)).eulerAngles;
        }
        else
        {
            axis = CurrentGroup.m_editorsAxe.m_LocalOrientation;
        }
        UpdateRotation(axis, amount);
        UpdateMainValue();
    }
    private void UpdateRotation(Vector3 axis, float amount)
    {
        // Each drag amount is rounded before it is added, so repeated drags of 0.4 add nothing,
        // and 2.5 rounds to the even 2.
        float roundedAmount = Mathf.RoundToInt(amount);
        CurrentGroup.m_editorsAxe.m_distance += roundedAmount;

        CurrentGroup.m_editorsAxe.m_Axis = axis;
        _animationPanel.SetCurrentGroupToEnd();
    }
    #endregion onDragRotation
    #region onSelectEntity/anchor
    protected override void SetPivotPoint(RaycastHit hit)
    {
        if (CurrentGroup.m_editorsAxe.m_transMode == ModelScene3DEditorAxe.TranslationMode.LOCALAXE)
        {
            CurrentGroup.m_editorsAxe.m_LocalOrientation = CurrentGroup.m_editorsAxe.m_AxisOrientation;
        }
        else if (CurrentGroup.m_editorsAxe.m_transMode == ModelScene3DEditorAxe.TranslationMode.XLOCAL ||
            CurrentGroup.m_editorsAxe.m_transMode == ModelScene3DEditorAxe.TranslationMode.YLOCAL ||
            CurrentGroup.m_editorsAxe.m_transMode == ModelScene3DEditorAxe.TranslationMode.ZLOCAL)
        {
            if (CurrentGroup.m_editorsAxe.m_gameObjectLinked != AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(hit.collider.gameObject))
            {
                switch (CurrentGroup.m_editorsAxe.m_transMode)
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
                }
            }
        }

        CurrentGroup.m_editorsAxe.m_gameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(hit.collider.gameObject);
        // Stores the edge point both relative to the hit object (local offset) and in world space.
        CurrentGroup.m_editorsAxe.m_distancePivotLocal = hit.collider.gameObject.transform.InverseTransformPoint(GetEdgeEntityParameter().position);
        CurrentGroup.m_editorsAxe.m_LocalPosition = GetEdgeEntityParameter().position;
        ComputeLocalOrientation(hit);
        ResetpersonalizedAxisAndMovedAxis();
        SetAxisToLocal();
        UpdateUI();
    }

    /// <summary>
    /// A temporary object is given the stored world direction as its forward vector and then
    /// parented to the hit object. Setting Transform.parent keeps the world rotation, so its
    /// localRotation expresses that direction relative to the hit object. The Euler result goes
    /// into both m_LocalOrientation and m_Axis.
    /// </summary>
    private void ComputeLocalOrientation(RaycastHit hit)
    {
        GameObject t = new GameObject();
        t.transform.forward = CurrentGroup.m_editorsAxe.m_LocalOrientation;
        t.transform.parent = hit.collider.gameObject.transform;
        CurrentGroup.m_editorsAxe.m_LocalOrientation = t.transform.localRotation.eulerAngles;
        CurrentGroup.m_editorsAxe.m_Axis = CurrentGroup.m_editorsAxe.m_LocalOrientation;
        Destroy(t);
    }

    /// <summary>
    /// Links the same data as SetPivotPoint except the world position, and calls SetAxisToLocal
    /// before the selection flags are reset.
    /// </summary>
    protected override void SetPersonalizedAxis(RaycastHit hit)
    {
        base.SetPersonalizedAxis(hit);
        CurrentGroup.m_editorsAxe.m_gameObjectLinked = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(hit.collider.gameObject);
        CurrentGroup.m_editorsAxe.m_distancePivotLocal = hit.collider.gameObject.transform.InverseTransformPoint(GetEdgeEntityParameter().position);
        ComputeLocalOrientation(hit);
        SetAxisToLocal();
        ResetpersonalizedAxisAndMovedAxis();
        UpdateUI();
    }
    #endregion onSelectEntity
    #region EVENTS/anchor

    /// <summary>
    /// Adds OnKeyShiftPress(value) to the current angle and routes the result through the text
    /// path, so it gets the same validation.
    /// </summary>
    public void OnClickArrowRotationAngle(int value)
    {
        string angleText = (CurrentGroup.m_editorsAxe.m_distance + OnKeyShiftPress(value)).ToString();
        OnValueChangRotationAngle(angleText);
    }

    /// <summary>
    /// Acts only when the toggle turns on; the event sent when it turns off is ignored.
    /// </summary>
    public void OnClickToggleLocalAxis()
    {
        if (LocalAxisRotation.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = true;
            OnClickResetAxis(true);
            ModifyPanel();
        }
    }
    public void OnClickToggleGlobalAxis()
    {
        if (GlobalAxisRotation.isOn)
        {
            CurrentGroup.m_editorsAxe.m_isLocalAxis = false;
            OnClickResetAxis(false);
            ModifyPanel();
        }
    }
    /// <summary>
    /// Resets to the local or global axis depending on which toggle is on, otherwise to the
    /// personalized axis.
    /// </summary>
    public void OnClickResetAxis()
    {
        if (LocalAxisRotation.isOn)
        {
            OnClickResetAxis(true);
        }
        else if (GlobalAxisRotation.isOn)
        {
            OnClickResetAxis(false);
        }
        else
        {
            ResetPersonalizedAxis();
        }
        ModifyPanel();
    }
    public void OnClickTogglePersonalizedAxis()
    {
        StartSelectPersonalizedAxis();
    }
    /// <summary>
    /// Starts moved-axis selection: the angle is zeroed, the group is set to its end and the gizmo
    /// is hidden.
    /// </summary>
    public void OnClickSelectMovedAxis()
    {
        ModifyPanel();
        _animationPanel.ResetGizmo(false);
        CurrentGroup.m_editorsAxe.m_distance = 0;
        UpdateMainValue();
        UpdateUIPersonalizedAxisAndAxisOrigin();
        _animationPanel.SetCurrentGroupToEnd();
        _selectMovedAxis = true;
        _selectPersonalizedAxis = false;
        _animationPanel.SetGizmoHidden(true);
    }
    /// <summary>
    /// Stores the flag and replays the group to its end so the preview uses the new pivot setting.
    /// </summary>
    public void OnClickToggleMultiLocalPivotRotation(bool value)
    {
        ModifyPanel();
        CurrentGroup.m_editorsAxe.m_multiLocalPivot = value;
        _animationPanel.SetCurrentGroupToEnd();
    }
    #endregion EVENTS
}
