/*
 * Editor version of the component selection module: it turns mouse clicks into selection changes
 * and builds a virtual Object3DElementEditor that summarises the current selection.
 * ChangeSelection copies one chosen parameter from that virtual element back to every selected
 * element. CreateVirtualSelectedObject combines the selected elements' flags with logical AND and
 * averages their positions into m_selectionCenter. Alongside the normal selection, a separate
 * animation selection list is kept; its entries are shown with the animated outline through
 * Object3DElementEditor.SetAnimationSelected and summarised in a second virtual element.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

public class ComponentSelectionEditorModule : AbstractComponentSelectionModule
{
    private Object3DElement _virtualAnimationSelectedObject;

    /// <summary>
    /// Cast of the base virtual object. It is valid because CreateVirtualSelectedObject here always
    /// builds an Object3DElementEditor.
    /// </summary>
    private Object3DElementEditor _virtualSelectedObjectEditor
    {
        get
        {
            return (Object3DElementEditor)_virtualSelectedObject;
        }
    }

    /// <summary>
    /// Kept apart from _selectionList. SetAnimationSelected can store null in slot 0, and the
    /// methods below check for it.
    /// </summary>
    private List<Object3DElement> _animationSelectedList = new List<Object3DElement>();

    public Object3DElement VirtualAnimatedObject
    {
        get
        {
            return this._virtualAnimationSelectedObject;
        }
    }

    public override void Init()
    {
        base.Init();
    }

    protected override void OnLeftClickOnObject(GameObject gameObject)
    {
        // A left click with Left Control held adds the object to the selection, and a plain click
        // replaces the selection. Clicking empty space, or clicking while any module is active,
        // clears it.
        if (gameObject != null && !AbstractControler.AbstractInstance.IsAnyModuleActive())
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                this.AddToSelection(gameObject, true);
                ReloadVirtualSelectedObject();
            }
            else
            {
                Deselect(true);
                this.SetSelected(gameObject);
                ReloadVirtualSelectedObject();
            }
        }
        else
        {
            Deselect(true);
            this.ClearSelection();
        }
        // The tree view is synced in every case. The settings menu or animation panel is then
        // refreshed, depending on the mode.
        ControlerEditor.Instance.SelectItemInTreeView();

        if (AbstractControler.IsModelViewerMode)
        {
            ViewEditor.Instance.UpdateSettingMenuWithCurrentSelection();
        }
        if (AbstractControler.IsStepEditorMode == true)
        {
            ViewEditor.Instance.UpdateAnimationPanelWithCurrentSelection();
        }
    }

    protected override void OnLeftDownClickOnObject(GameObject gameObject)
    {
    }

    protected override void OnRightClickOnObject(GameObject gameObject)
    {
        // Right click acts only when the animation panel is closed and nothing is selected. On an
        // object, it selects that object and shows the click popup. On empty space, it shows the
        // popup window unless in model viewer mode.
        if (!ViewEditor.Instance.IsAnimationPanelOpen() && _selectionList.Count == 0)
        {
            if (gameObject != null)
            {
                Deselect(true);
                SetSelected(gameObject);
                ReloadVirtualSelectedObject();
                ViewEditor.Instance.UpdateClickPopup();
            }
            else
            {
                ReloadVirtualSelectedObject();
                if (!AbstractControler.IsModelViewerMode)
                {
                    ViewEditor.Instance.ShowPopupWindow(true);
                }
            }
        }
    }

    public override void HideShowObjectSelected(bool forceHideIfAtLeastOneIsShow = false, bool updateXml = false)
    {
        // The base call always gets updateXml false, whatever the caller passes. The message popup
        // appears when the virtual object's IsMasked returns false.
        base.HideShowObjectSelected(forceHideIfAtLeastOneIsShow, false);
        if (VirtualSelectedObject.IsMasked() == false)
        {
            ViewEditor.Instance.ShowMessagePopupMaskedObject();
        }
    }

    public override void CreateVirtualSelectedObject()
    {
        // Assigned before the base call runs, so the base sees the new virtual element.
        _virtualSelectedObject = new Object3DElementEditor(_selectionList);

        base.CreateVirtualSelectedObject();

        // apparing
        bool isNotMasked = true;
        // highlight
        bool isHighlight = true;
        // material
        bool isMaterialed = true;
        // transparency
        bool isTransparency = true;
        //delete
        bool isNotDelete = true;
        //animate
        bool animate = true;
        //light
        bool isLighted = true;
        // Each flag starts true and is ANDed over the selection, so it stays true only if every
        // element agrees. For example, with two elements where one has IsHighlight false, the
        // virtual element is not highlighted. In step editor mode, animate is true only when the
        // current step info has a non-empty m_editorAnimGroup.
        if (AbstractControler.IsStepEditorMode == true)
        {
            ModelScene3DEditorStepInfo tmp = ControlerEditor.Instance.GetCurrentEditorAnimationInfo();
            animate = false;
            if (tmp != null)
                if (tmp.m_editorAnimGroup != null)
                    if (tmp.m_editorAnimGroup.Count > 0)
                        animate = true;
            foreach (Object3DElementEditor mdl in _selectionList)
            {
                isNotMasked = isNotMasked && mdl.IsMasked();
                isHighlight = isHighlight && mdl.IsHighlight();
                isTransparency = isTransparency && mdl.IsTransparency();
                // The colour is overwritten for each element, so the last element in the list
                // decides it; the material in model viewer mode works the same way.
                _virtualSelectedObjectEditor.SetHighlightColor(mdl.GetHighlightColor());
                // Positions are summed here and divided by the selection count after the loop. For
                // example, (0,0,0) and (2,0,0) give a centre of (1,0,0).
                m_selectionCenter = m_selectionCenter + mdl.GetGameObject().transform.position;
            }
        }
        else if (AbstractControler.IsModelViewerMode == true)
        {
            foreach (Object3DElementEditor mdl in _selectionList)
            {
                isNotMasked = isNotMasked && mdl.IsMasked();
                isMaterialed = isMaterialed && mdl.IsMaterialed();
                isNotDelete = isNotDelete && mdl.IsNotDelete();
                isLighted = isLighted && mdl.IsLighted();
                _virtualSelectedObjectEditor.SetHighlightColor(mdl.GetHighlightColor());
                _virtualSelectedObjectEditor.SetMaterialedMaterial(mdl.GetMaterialedMaterial(), false);
                m_selectionCenter = m_selectionCenter + mdl.GetGameObject().transform.position;
            }
            // Only in model viewer mode does the virtual element take the default model light and
            // the model camera.
            _virtualSelectedObjectEditor.SetLightedLight(ControlerEditor.Instance.GetDefaultStateModelLight(), false);
            _virtualSelectedObjectEditor.SetCameredCamera(ControlerEditor.Instance.GetModelCamera(), false);
        }
        m_selectionCenter = m_selectionCenter / (float)_selectionList.Count;
        // The combined flags are applied without scene-data updates.
        _virtualSelectedObjectEditor.SetDelete(isNotDelete, updateXML: false);
        _virtualSelectedObjectEditor.SetMasked(isNotMasked, updateXml: false);
        _virtualSelectedObjectEditor.SetIsLighted(isLighted, updateXML: false);
        _virtualSelectedObjectEditor.SetIsMaterialed(isMaterialed);
        _virtualSelectedObjectEditor.SetIsTransparency(isTransparency);
        _virtualSelectedObjectEditor.SetIsHighlight(isHighlight);
        _virtualSelectedObjectEditor.SetAnimation(animate);
    }



    public override void ChangeSelection(Object3DElement.ObjectParam param)
    {
        // Only the parameter named by param is copied to each element, and any other parameter
        // value changes nothing. Delete and material changes are reported to the scene data per
        // element. Visibility uses SetMasked's default, which does not update.
        foreach (Object3DElementEditor mdl in _selectionList)
        {
            switch (param)
            {
                case Object3DElement.ObjectParam.visibility:
                    mdl.SetMasked(_virtualSelectedObjectEditor.IsMasked());
                    break;
                case Object3DElement.ObjectParam.delete:
                    mdl.SetDelete(_virtualSelectedObjectEditor.IsNotDelete(), true);
                    break;
                case Object3DElement.ObjectParam.material:
                    mdl.SetIsMaterialed(_virtualSelectedObjectEditor.IsMaterialed());
                    mdl.SetMaterialedMaterial(_virtualSelectedObjectEditor.GetMaterialedMaterial(), true);
                    break;
                case Object3DElement.ObjectParam.highlightColor:
                    mdl.SetHighlightColor(_virtualSelectedObjectEditor.GetHighlightColor());
                    break;
            }
        }
    }

    public void ReloadVirtualAnimatedObject()
    {
        this.CreateVirtualAnimatedObject();
        // The panel is refreshed only in step editor mode and only while it is open.
        if (AbstractControler.IsStepEditorMode == true)
        {
            if (ViewEditor.Instance.IsAnimationPanelOpen())
            {
                ViewEditor.Instance.UpdateAnimationPanelAnimationSelectedObject();
            }
        }
    }

    public void CreateVirtualAnimatedObject()
    {
        // With no entries, the virtual element gets the multi-selection label and no mesh. With
        // one entry, it takes that element's mesh flag, name, parent model and GameObject, passing
        // true. With several, it takes the label and the first element's data, passing false.
        _virtualAnimationSelectedObject = new Object3DElementEditor(_animationSelectedList);

        if (_animationSelectedList.Count < 1)
        {
            _virtualAnimationSelectedObject.SetName(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MultiSelection"));
            _virtualAnimationSelectedObject.SetHasMesh(false);
        }
        else if (_animationSelectedList.Count == 1)
        {
            _virtualAnimationSelectedObject.SetHasMesh(_animationSelectedList[0].HasMesh());
            _virtualAnimationSelectedObject.SetName(_animationSelectedList[0].GetName());
            _virtualAnimationSelectedObject.SetParentModel(_animationSelectedList[0].GetParentModel());
            _virtualAnimationSelectedObject.SetGameObject(_animationSelectedList[0].GetGameObject(), true);
        }
        else
        {
            _virtualAnimationSelectedObject.SetName(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MultiSelection"));
            _virtualAnimationSelectedObject.SetHasMesh(_animationSelectedList[0].HasMesh());
            _virtualAnimationSelectedObject.SetParentModel(_animationSelectedList[0].GetParentModel());
            _virtualAnimationSelectedObject.SetGameObject(_animationSelectedList[0].GetGameObject(), false);
        }
    }

    public void SetAnimationSelected(UnityEngine.GameObject g)
    {
        SetAnimationSelected(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g));
    }


    public void SetAnimationSelected(Object3DElement mdl)
    {
        // Only slot 0 is replaced, so extra entries added by AddToAnimationSelected stay. The old
        // first entry loses its animated outline and has its GameObject reactivated before it is
        // replaced.
        if (_animationSelectedList.Count > 0)
        {
            if (_animationSelectedList[0] != null)
            {
                ((Object3DElementEditor)_animationSelectedList[0]).SetAnimationSelected(false);
                _animationSelectedList[0].GetGameObject().SetActive(true);
            }
            _animationSelectedList[0] = mdl;
        }
        else
        {
            _animationSelectedList.Add(mdl);
        }
        if (_animationSelectedList[0] != null)
        {
            ((Object3DElementEditor)_animationSelectedList[0]).SetAnimationSelected(true);
        }
    }

    public void AddToAnimationSelected(UnityEngine.GameObject g)
    {
        AddToAnimationSelected(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g));
    }

    public void AddToAnimationSelected(Object3DElement mdl)
    {
        if (mdl != null)
        {
            // Acts as a toggle: an element already present is un-outlined and removed, and a new
            // one is added and outlined.
            if (_animationSelectedList.Contains(mdl))
            {
                ((Object3DElementEditor)mdl).SetAnimationSelected(false);
                _animationSelectedList.Remove(mdl);
            }
            else
            {
                _animationSelectedList.Add(mdl);
                ((Object3DElementEditor)mdl).SetAnimationSelected(true);
            }
        }
    }

    public void RemoveToAnimationSelected(Object3DElement mdl)
    {
        if (mdl != null)
        {
            if (_animationSelectedList.Contains(mdl))
            {
                ((Object3DElementEditor)mdl).SetAnimationSelected(false);
                _animationSelectedList.Remove(mdl);
            }
            
        }
    }

    public void DeselectAnimationSelected()
    {
        // Entries are removed from the front and each is un-outlined. When a null entry is
        // reached, the rest of the list is cleared without being un-outlined.
        while (_animationSelectedList.Count > 0)
        {
            if (_animationSelectedList[0] != null)
            {
                ((Object3DElementEditor)_animationSelectedList[0]).SetAnimationSelected(false);
                _animationSelectedList.RemoveAt(0);
            }
            else
            {
                _animationSelectedList.Clear();
            }
        }
    }

    public List<Object3DElement> GetAnimationSelectedList()
    {
        // Returns the live list, so changes made by the caller affect this module.
        return _animationSelectedList;
    }

    public void ClearAnimationSelectedSelection()
    {
        // Replaces the list without calling SetAnimationSelected(false), so outlines on the old
        // entries stay as they are.
        _animationSelectedList = new List<Object3DElement>();
        _virtualAnimationSelectedObject = null;
    }

    /// <summary>
    /// Selecting from a list of GameObjects does nothing in this module.
    /// </summary>
    public override void AddObjectsSelection(List<GameObject> _listGameObject)
    {
    }
}
