/*
 * Handles selection input for the external viewer on top of the base selection module. Update
 * filters mouse input before handing the frame to the base, and the click handlers turn hits into
 * selection changes, then refresh the tree view and settings menu. CreateVirtualSelectedObject
 * merges the current selection into one virtual element whose flags hold only if every member has
 * them. A separate animation selection list has its own virtual element, and each member's
 * animation-selected flag is set or cleared whenever it enters or leaves that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ComponentSelectionExternalViewerModule : AbstractComponentSelectionModule
{
    /// <summary>
    /// Pixel tolerance between a right press and the pointer: press at (100,100), pointer at
    /// (106,104) gives about 7.2, under 10, so it counts as a click and not a drag.
    /// </summary>
    private const int DELTA_SELECT = 10;
    private Vector2 _mousePos;
    private Object3DElement _virtualAnimationSelectedObject;
    /// <summary>
    /// Relies on CreateVirtualSelectedObject having stored an Object3DElementExternalViewer in
    /// _virtualSelectedObject; otherwise the cast throws.
    /// </summary>
    private Object3DElementExternalViewer _virtualSelectedObjectExternalViewer => (Object3DElementExternalViewer)_virtualSelectedObject;

    /// <summary>
    /// Kept apart from _selectionList; SetAnimationSelected treats index 0 as its single-selection
    /// slot.
    /// </summary>
    List<Object3DElement> _animationSelectedList = new List<Object3DElement>();

    public Object3DElement VirtualAnimatedObject => _virtualAnimationSelectedObject;

    public override void Update()
    {
        // While the cross section module is active no selection input is handled, the base
        // included.
        if (ControlerExternalViewer.Instance.IsCrossSectionModuleActive) return;

        if (Input.GetMouseButtonDown(1))
            _mousePos = Input.mousePosition;

        if (ControlerExternalViewer.Instance.IsRulerModuleActive() ||
            ControlerExternalViewer.Instance.IsAnnotationModuleActive() ||
            ControlerExternalViewer.Instance.IsFaceMeasurementActive)
        {
            // Any frame in which the pointer is within DELTA_SELECT of the last right-press
            // position returns here, so base.Update is skipped for that frame; a right release
            // there opens the popup instead of changing the selection.
            if (Vector2.Distance(_mousePos, Input.mousePosition) < DELTA_SELECT)
            {
                if (Input.GetMouseButtonUp(1))
                    AbstractView.AbstractInstance.ShowPopupWindow(true);
                return;
            }
        }

        base.Update();
    }


    protected override void OnLeftClickOnObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            // Ctrl, or Shift when the external viewer version has the move component module
            // active, adds to the selection; any other click replaces it.
            if(Input.GetKey(KeyCode.LeftControl) ||
               Input.GetKey(KeyCode.RightControl) ||
               (My3DplayerManager.Instance.IsExternalViewerVersion && ControlerExternalViewer.Instance.IsMoveComponentModuleActive() &&
                (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ))
            {
                AddToSelection(gameObject, true);

                ReloadVirtualSelectedObject();
            }
            else
            {
                // Clearing first makes SetSelected replace the selection instead of adding to it.
                Deselect(true);
                SetSelected(gameObject);

                ReloadVirtualSelectedObject();
            }
            
        }
        else
        {
            // A click on empty space clears the selection entirely.
            Deselect(true);
            ClearSelection();
        }

        // The tree view is synced after every left click, empty clicks included.
        AbstractControler.AbstractInstance.SelectItemInTreeView();

        if(!ViewExternalViewer.Instance.IsFooterControlsActive())
            ViewExternalViewer.Instance.UpdateSettingMenuWithCurrentSelection();
    }

    protected override void OnLeftDownClickOnObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            // Only preselects on press; the selection itself changes in OnLeftClickOnObject.
            SetPreselected(gameObject);
        }
        
    }

    protected override void OnRightClickOnObject(GameObject gameObject)
    {
        // Does nothing when something is already selected, so the existing selection stays as it
        // is.
        if (_selectionList.Count == 0)
        {
            if (gameObject != null)
            {
                Deselect(true);
                SetSelected(gameObject);
                AbstractView.AbstractInstance.UpdateClickPopup();
            }
            else
            {
                ReloadVirtualSelectedObject();
                AbstractView.AbstractInstance.ShowPopupWindow(true);
            }
        }
    }

    /// <summary>
    /// Replaces the selection with the given list; an empty list just deselects.
    /// </summary>
    public override void AddObjectsSelection(List<GameObject> _listGameObject)
    {
        Deselect(true);
        for (int i = 0; i < _listGameObject.Count; i++)
        {
            AddToSelection(_listGameObject[i], true);
        }
    }

    public override void CreateVirtualSelectedObject()
    {
        _virtualSelectedObject = new Object3DElementExternalViewer(_selectionList);
        base.CreateVirtualSelectedObject();

        // Each flag starts true and is ANDed with every non-null member, so two members with only
        // one masked yield mask false; highlight, animation and transparent are never narrowed and
        // stay true.
        bool mask = true;
        bool highlight = true;
        bool material = true;

        bool canDelete = true;
        bool animation = true;

        bool lighted = true;

        bool transparent = true;
        

        foreach (Object3DElementExternalViewer mdl in _selectionList)
        {
            if (mdl != null)
            {
                mask &= mdl.IsMasked();
                material &= mdl.IsMaterialed();
                canDelete &= mdl.IsNotDelete();
                lighted &= mdl.IsLighted();

                // Called per member, so the last non-null member's highlight color and material
                // are the ones kept.
                _virtualSelectedObjectExternalViewer.SetHighlightColor(mdl.GetHighlightColor());
                _virtualSelectedObjectExternalViewer.SetMaterialedMaterial(mdl.GetMaterialedMaterial(), false);

                m_selectionCenter += mdl.GetGameObject().transform.position;
            }
        }

        // Divides by the full count, null entries included, so nulls pull the average toward the
        // origin.
        m_selectionCenter /= _selectionList.Count;

        _virtualSelectedObjectExternalViewer.SetDelete(canDelete, false);
        _virtualSelectedObjectExternalViewer.SetMasked(mask, false);
        _virtualSelectedObjectExternalViewer.SetIsLighted(lighted, false);
        _virtualSelectedObjectExternalViewer.SetIsMaterialed(material);
        _virtualSelectedObjectExternalViewer.SetIsTransparency(transparent);
        _virtualSelectedObjectExternalViewer.SetIsHighlight(highlight);
        _virtualSelectedObjectExternalViewer.SetAnimation(animation);
    }

    public override void HideShowObjectSelected(bool forceHideIfAtLeastOneIsShow = false, bool updateXml = false)
    {
        // The updateXml argument is ignored; the base always receives true.
        base.HideShowObjectSelected(forceHideIfAtLeastOneIsShow, true);
    }

    public void ReloadVirtualAnimatedObject()
    {
        CreateVirtualAnimatedObject();
    }

    public void CreateVirtualAnimatedObject()
    {
        // Rebuilt from scratch on each call, so earlier references to the old virtual element go
        // stale.
        _virtualAnimationSelectedObject = new Object3DElementExternalViewer(_animationSelectedList);
        if (_animationSelectedList.Count < 1)
        {
            _virtualAnimationSelectedObject.SetName(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MultiSelection"));
            _virtualAnimationSelectedObject.SetHasMesh(false);
        }
        else
        {
            // With one member the virtual element mirrors it; with several it takes the first
            // member's mesh flag, parent and game object under the multi-selection name, passing
            // false to SetGameObject.
            if(_animationSelectedList.Count == 1)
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
    }

    public void SetAnimationSelected(GameObject g)
    {
        SetAnimationSelected(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g));
    }
    
    public void SetAnimationSelected(Object3DElement mdl)
    {
        // Swaps slot 0: the previous occupant loses its flag and its game object is reactivated
        // before being replaced; entries after index 0 are untouched, and a null mdl leaves slot 0
        // null.
        if (_animationSelectedList.Count > 0)
        {
            ((Object3DElementExternalViewer)_animationSelectedList[0])?.SetAnimationSelected(false);//reset list selection request
            _animationSelectedList[0]?.GetGameObject().SetActive(true);
            _animationSelectedList[0] = mdl;
        }
        else
            _animationSelectedList.Add(mdl);

        if (_animationSelectedList[0] != null)
            ((Object3DElementExternalViewer)_animationSelectedList[0]).SetAnimationSelected(true);//set list selection request
    }

    public void AddToAnimationSelected(GameObject g)
    {
        AddToAnimationSelected(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g));
    }

    public void AddToAnimationSelected(Object3DElement mdl)
    {
        if (mdl != null)
        {
            // Toggles membership: a second call for the same element removes it and clears its
            // flag.
            if (_animationSelectedList.Contains(mdl))
            {
                ((Object3DElementExternalViewer)mdl).SetAnimationSelected(false);//reset Toggle is on
                _animationSelectedList.Remove(mdl);
            }
            else
            {
                _animationSelectedList.Add(mdl);//Add list selection request
                ((Object3DElementExternalViewer)mdl).SetAnimationSelected(true);//set Toggle is on
            }
        }
    }

    public void RemoveToAnimationSelected(Object3DElement mdl)
    {
        if (mdl != null && _animationSelectedList.Contains(mdl))
        {
            ((Object3DElementExternalViewer)mdl).SetAnimationSelected(false);//reset Toggle is on
            _animationSelectedList.Remove(mdl);
        }
    }

    public void DeselectAnimationSelected()
    {
        if (_animationSelectedList.Count > 0)
        {
            while (_animationSelectedList.Count > 0)
            {
                // When a null entry reaches index 0 the whole list is cleared, so the remaining
                // members keep their animation-selected flag.
                if (_animationSelectedList[0] != null)
                {
                    ((Object3DElementExternalViewer)_animationSelectedList[0]).SetAnimationSelected(false);//reset Toggle is on
                    _animationSelectedList.RemoveAt(0);
                }
                else
                {
                    _animationSelectedList.Clear();
                }
            }
        }
    }

    public List<Object3DElement> GetAnimationSelectedList()
    {
        // Returns the live list, so callers' changes affect this module directly.
        return _animationSelectedList;
    }

    public void ClearAnimationSelectedSelection()
    {
        // Swaps in a new list without clearing members' flags; callers holding the old list
        // reference keep the old contents.
        _animationSelectedList = new List<Object3DElement>();
        _virtualAnimationSelectedObject = null;
    }
}
