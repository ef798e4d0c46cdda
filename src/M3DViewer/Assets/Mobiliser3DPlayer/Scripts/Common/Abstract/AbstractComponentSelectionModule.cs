/*
 * Turns mouse clicks on the 3D view into selection changes, keeping a list of selected
 * Object3DElement entries plus one virtual element that stands for the whole selection. Update
 * checks how far the pointer moved since the press and raycasts from the main camera. It passes
 * the hit object, or null on a miss, to the abstract handlers a subclass implements. Those
 * handlers and outside callers edit the list through SetSelected, AddToSelection,
 * SetPreselectedSelected and Deselect, and CreateVirtualSelectedObject rebuilds the virtual
 * element from it. Visibility commands change the virtual element first, and ChangeSelection then
 * copies its masked state onto every selected element.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractComponentSelectionModule : MonoBehaviour
{

    /// <summary>
    /// Pixel distance the pointer may move between the press and the current frame and still count
    /// as a click; at 10 or more, all click handling is skipped for that frame, so drags never
    /// reach the handlers.
    /// </summary>
    private const int DELTA_SELECT = 10;

    /// <summary>
    /// Screen position of the last left or right press; both buttons write it, so each release is
    /// measured against whichever press came last.
    /// </summary>
    private Vector2 _mousePos;
    private Vector3 _onLeftClickDownMousePos;

    /// <summary>
    /// Object waiting to become the selection; SetPreselected and a left press fill it, and
    /// SetPreselectedSelected consumes and clears it.
    /// </summary>
    protected GameObject _preselectionGO;

    /// <summary>
    /// True from a press on an object, or from SetPreselected, until SetPreselectedSelected
    /// consumes it; Update only promotes the preselection while it is set.
    /// </summary>
    protected bool _isPreselectedSelected;
    protected bool _isSelectionSliding;

    protected List<Object3DElement> _selectionList = new List<Object3DElement>();
    protected Object3DElement _virtualSelectedObject;
    /// <summary>
    /// This class only ever resets this to zero, in CreateVirtualSelectedObject.
    /// </summary>
    protected Vector3 m_selectionCenter = Vector3.zero;

    protected abstract void OnLeftClickOnObject(GameObject gameObject);
    protected abstract void OnLeftDownClickOnObject(GameObject gameObject);
    protected abstract void OnRightClickOnObject(GameObject gameObject);

    public abstract void AddObjectsSelection(List<GameObject> _listGameObject);

    public Object3DElement VirtualSelectedObject => _virtualSelectedObject;

    public Vector3 GetSelectionCenter()
    {
        return m_selectionCenter;
    }

    public virtual void Init()
    {
    }

    /// <summary>
    /// Empties the list in place, so a list obtained earlier from GetSelectionList sees the change;
    /// the elements are not told they are deselected.
    /// </summary>
    public virtual void Clear()
    {
        _selectionList.Clear();
        _virtualSelectedObject = null;
    }

    public virtual void Update()
    {
        // While the loading screen is up nothing is handled, not even recording the press
        // position.
        if (AbstractView.AbstractInstance.IsLoadingScreen)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            _mousePos = Input.mousePosition;
        }

        // When the view accepts 3D clicks, the camera render is unfrozen every frame before any
        // click test.
        if (AbstractView.AbstractInstance.Is3DClickable())
        {
            CameraManager.Instance.UnFreezeCamRender();

            // Runs on left press, left hold, left release and right release; a right press alone
            // only records the position above.
            if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                // Example: a press at (100,100) and a release at (106,108) are 10 pixels apart,
                // which is not below DELTA_SELECT, so the release is ignored; a release at
                // (104,103) is 5 pixels away and counts.
                if (Vector2.Distance(_mousePos, Input.mousePosition) < DELTA_SELECT)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    // Only layers in the main camera's culling mask can be hit, up to 1,000,000
                    // units away.
                    if (Physics.Raycast(ray, out hit, 1000000.0f, Camera.main.cullingMask))
                    {
                        
                        // Objects tagged Edge never start a press, left click or right click here.
                        if (Input.GetMouseButtonDown(0) && !hit.collider.gameObject.CompareTag("Edge"))
                        {
                            // In the external viewer, a press only preselects while the
                            // move-component module is active; otherwise the return leaves Update
                            // for the whole frame.
                            if (My3DplayerManager.Instance.IsExternalViewerVersion && !ControlerExternalViewer.Instance.IsMoveComponentModuleActive())
                            {
                                return;
                            }

                            _isPreselectedSelected = true;
                            _onLeftClickDownMousePos = Input.mousePosition;
                            OnLeftDownClickOnObject(hit.collider.gameObject);
                        }

                        // GetMouseButton is also true on the press frame, so in the external
                        // viewer the preselection is promoted in the same frame as the press,
                        // unless the ruler module or face-to-face mode is active;
                        // SetPreselectedSelected clears the flag, so this happens once per press.
                        if (Input.GetMouseButton(0) && _isPreselectedSelected)
                        {
                            if (My3DplayerManager.Instance.IsExternalViewerVersion)
                            {
                                
                                if (ControlerExternalViewer.Instance.IsRulerModuleActive() || My3DplayerManager.Instance.IsFaceToFaceModeActive)
                                {
                                    return;
                                }
                            }
                            
                            if (My3DplayerManager.Instance.IsExternalViewerVersion)
                            {
                                SetPreselectedSelected();
                            }
                        }
                        

                        // In the external viewer, a left click is dropped while any module or
                        // face-to-face mode is active.
                        if (Input.GetMouseButtonUp(0) && !hit.collider.gameObject.CompareTag("Edge"))
                        {

                            if (My3DplayerManager.Instance.IsExternalViewerVersion)
                            {
                                

                                if (ControlerExternalViewer.Instance.IsAnyModuleActive() || My3DplayerManager.Instance.IsFaceToFaceModeActive)
                                {
                                    return;
                                }
                            }
                            OnLeftClickOnObject(hit.collider.gameObject);
                        }

                        if (Input.GetMouseButtonUp(1) && !hit.collider.gameObject.CompareTag("Edge"))
                        {
                            OnRightClickOnObject(hit.collider.gameObject);
                            return;
                        }

                    }
                    else
                    {
                        // A miss passes null to the same handlers for the same button events; the
                        // Edge and external-viewer checks do not apply on this path.
                        if (Input.GetMouseButtonDown(0))
                        {
                            OnLeftDownClickOnObject(null);
                        }
                        if (Input.GetMouseButtonUp(0))
                        {
                            OnLeftClickOnObject(null);
                        }
                        if (Input.GetMouseButtonUp(1))
                        {
                            OnRightClickOnObject(null);
                        }
                    }
                }
            }
        }
    }

    public virtual void ReloadVirtualSelectedObject()
    {
        CreateVirtualSelectedObject();
    }

    /// <summary>
    /// With forceHideIfAtLeastOneIsShow and a non-empty selection, the virtual element is unmasked
    /// if any selected element is masked, and otherwise its masked state is flipped; without the
    /// flag it is always flipped. updateXml only reaches the virtual element, because
    /// ChangeSelection passes false to each selected element.
    /// </summary>
    public virtual void HideShowObjectSelected(bool forceHideIfAtLeastOneIsShow = false, bool updateXml = false)
    {
        if (forceHideIfAtLeastOneIsShow && _selectionList.Count > 0)
        {
            if (_selectionList.Exists(e => e.IsMasked()) == true)
            {
                VirtualSelectedObject.SetMasked(false, updateXml);
            }
            else
            {
                VirtualSelectedObject.SetMasked(!VirtualSelectedObject.IsMasked(), updateXml);
            }
        }
        else
        {
            VirtualSelectedObject.SetMasked(!VirtualSelectedObject.IsMasked(), updateXml);
        }

        ChangeSelection(Object3DElement.ObjectParam.visibility);
        AbstractView.AbstractInstance.UpdateTreeView();
    }

    /// <summary>
    /// Changes the virtual element only when the flag is set, the selection is non-empty and at
    /// least one element is masked, and then sets masked to false; in every case the virtual
    /// element's current masked state is pushed to all selected elements and the tree view is
    /// refreshed.
    /// </summary>
    public virtual void HideSelectedObjects(bool forceHideIfAtLeastOneIsShow = false, bool updateXml = false)
    {
        if (forceHideIfAtLeastOneIsShow && _selectionList.Count > 0)
        {
            if (_selectionList.Exists(e => e.IsMasked()) == true)
            {
                VirtualSelectedObject.SetMasked(false, updateXml);
            }
        }

        ChangeSelection(Object3DElement.ObjectParam.visibility);
        AbstractView.AbstractInstance.UpdateTreeView();
    }

    /// <summary>
    /// Sets the virtual element to masked only when the selection is non-empty and no selected
    /// element is masked, then pushes that state to every selected element.
    /// </summary>
    public virtual void ShowSelectedObjects(bool forceHideIfAtLeastOneIsShow = false, bool updateXml = false)
    {
        if (_selectionList.Count > 0)
        {
            if (!_selectionList.Exists(e => e.IsMasked()))
            {
                VirtualSelectedObject.SetMasked(true, updateXml);
            }
        }

        ChangeSelection(Object3DElement.ObjectParam.visibility);
        AbstractView.AbstractInstance.UpdateTreeView();
    }

    /// <summary>
    /// Count 0 gives the multi-selection label and no mesh. Count 1 copies name, mesh flag, parent
    /// model and game object from the single element, calling SetGameObject with true. Two or more
    /// give the multi-selection label with the first element's mesh flag, parent and game object,
    /// calling SetGameObject with false. A null first element leaves the virtual element untouched,
    /// and the selection center is reset in every case.
    /// </summary>
    public virtual void CreateVirtualSelectedObject()
    {
        if (_selectionList.Count < 1)
        {
            _virtualSelectedObject.SetName(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MultiSelection"));
            _virtualSelectedObject.SetHasMesh(false);
        }
        else if (_selectionList.Count == 1 && _selectionList[0] != null)
        {
            _virtualSelectedObject.SetHasMesh(_selectionList[0].HasMesh());
            _virtualSelectedObject.SetName(_selectionList[0].GetName());
            _virtualSelectedObject.SetParentModel(_selectionList[0].GetParentModel());
            _virtualSelectedObject.SetGameObject(_selectionList[0].GetGameObject(), true);
        }
        else if (_selectionList[0] != null)
        {
            _virtualSelectedObject.SetName(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_MultiSelection"));
            _virtualSelectedObject.SetHasMesh(_selectionList[0].HasMesh());
            _virtualSelectedObject.SetParentModel(_selectionList[0].GetParentModel());
            _virtualSelectedObject.SetGameObject(_selectionList[0].GetGameObject(), false);
        }

        m_selectionCenter = Vector3.zero;
    }

    /// <summary>
    /// Raises the selected callback before the lookup, even if the lookup finds no element.
    /// </summary>
    public void SetSelected(GameObject g)
    {
        CommonCallbacks.ObjectsAreSelected(true);
        SetSelected(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g));
    }

    public void SetPreselected(GameObject g)
    {
        _preselectionGO = g;
        _isPreselectedSelected = true;

    }

    /// <summary>
    /// Replaces only the first slot: the previous first element is deselected and its game object
    /// reactivated, while later elements stay selected. A null element is stored as is and nothing
    /// is highlighted.
    /// </summary>
    public void SetSelected(Object3DElement mdl)
    {

        if (_selectionList.Count > 0)
        {
            _selectionList[0].SetSelected(false, true);
            _selectionList[0].GetGameObject().SetActive(true);
            _selectionList[0] = mdl;
        }
        else
        {
            _selectionList.Add(mdl);
        }

        if (_selectionList[0] != null)
        {
            _selectionList[0].SetSelected(true, true);
        }
    }

    /// <summary>
    /// Holding Shift while the external viewer's move module is active toggles the preselection
    /// into the multi-selection. Any other case deselects everything and makes the preselection the
    /// only selected object. Both paths rebuild the virtual element and clear the preselection
    /// state.
    /// </summary>
    public void SetPreselectedSelected()
    {
        if (My3DplayerManager.Instance.IsExternalViewerVersion && ControlerExternalViewer.Instance.IsMoveComponentModuleActive())
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                AddToSelection(_preselectionGO, true);
                ReloadVirtualSelectedObject();
                _preselectionGO = null;
                _isPreselectedSelected = false;
                return;
            }
        }

        Deselect(true);
        SetSelected(_preselectionGO);
        ReloadVirtualSelectedObject();

        _preselectionGO = null;
        _isPreselectedSelected = false;
    }

    public void AddToSelection(GameObject g, bool highlight = true)
    {
        CommonCallbacks.ObjectsAreSelected(true);
        AddToSelection(AbstractControler.AbstractInstance.GetObject3DElementForGameObject(g), highlight);
    }

    /// <summary>
    /// Toggles membership: an element already in the list is removed and unhighlighted, and a new
    /// one is added and selected with the given highlight; null is ignored. Contains compares by
    /// reference unless Object3DElement overrides Equals.
    /// </summary>
    public void AddToSelection(Object3DElement mdl, bool highlight = true)
    {
        if (mdl != null)
        {
            if (_selectionList.Contains(mdl))
            {
                mdl.SetSelected(false, false);
                _selectionList.Remove(mdl);
            }
            else
            {
                _selectionList.Add(mdl);
                mdl.SetSelected(true, highlight);
            }
        }

    }

    /// <summary>
    /// Deselects elements from the front one at a time; a null at the front clears the rest of the
    /// list without calling SetSelected on the remaining elements.
    /// </summary>
    public void Deselect(bool forceDeselectHighlight = true)
    {
        CommonCallbacks.ObjectsAreSelected(false);
        while (_selectionList.Count > 0)
        {
            if (_selectionList[0] != null)
            {
                _selectionList[0].SetSelected(false, forceDeselectHighlight);
                _selectionList.RemoveAt(0);
            }
            else
            {
                _selectionList.Clear();
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; callers that edit it change the selection directly.
    /// </summary>
    public List<Object3DElement> GetSelectionList()
    {
        return _selectionList;
    }

    /// <summary>
    /// Null elements are skipped; with getChildToo, each element's child objects are appended
    /// through GetAllChildGameObjects right after the element itself.
    /// </summary>
    public List<GameObject> GetSelectionGameObjectList(bool getChildToo = false)
    {
        List<GameObject> gameObjects = new List<GameObject>();

        if (_selectionList != null && _selectionList.Count > 0)
        {
            foreach (Object3DElement m in _selectionList)
            {
                if (m != null)
                {
                    gameObjects.Add(m.GetGameObject());

                    if (getChildToo)
                    {
                        m.GetAllChildGameObjects(gameObjects);
                    }
                }
            }
        }

        return gameObjects;
    }

    /// <summary>
    /// Only visibility is handled, and other parameters leave the elements unchanged; the virtual
    /// element must be assigned.
    /// </summary>
    public virtual void ChangeSelection(Object3DElement.ObjectParam param)
    {
        foreach (Object3DElement m in _selectionList)
        {
            switch (param)
            {
                case Object3DElement.ObjectParam.visibility:
                    m.SetMasked(_virtualSelectedObject.IsMasked(), false);
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike Clear, this swaps in a new list, so a list obtained earlier from GetSelectionList
    /// keeps the old entries.
    /// </summary>
    public void ClearSelection()
    {
        _selectionList = new List<Object3DElement>();
        _virtualSelectedObject = null;
    }

    /// <summary>
    /// Falls back to the current model's limits when the selection is empty or no element has a
    /// collider. Otherwise the first element with bounds replaces that fallback, and later ones are
    /// merged in. Example: boxes centered at (0,0,0) and (4,0,0), both of size 2, give center
    /// (2,0,0) and size (6,2,2).
    /// </summary>
    public Bounds CalculateBoundsForCurrentSelection()
    {
        Bounds boundsFinal = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBoundsLimits();

        if (_selectionList.Count > 0)
        {
            bool firstBounds = false;
            Bounds? b = null;

            foreach (Object3DElement o in _selectionList)
            {
                b = GetObjectBounds(o);
                if (b != null)
                {
                    if (firstBounds)
                    {
                        boundsFinal.Encapsulate(b.Value);
                    }
                    else
                    {
                        boundsFinal = b.Value;
                        firstBounds = true;

                    }
                }
            }
        }

        return boundsFinal;
    }

    /// <summary>
    /// An element's own collider wins; otherwise the colliders on its children are merged. Returns
    /// null when neither exists, and the element itself must not be null.
    /// </summary>
    private Bounds? GetObjectBounds(Object3DElement element)
    {
        if (element.GetGameObject().GetComponent<Collider>() != null)
        {
            return element.GetGameObject().GetComponent<Collider>().bounds;
        }
        else
        {
            Collider[] colliders = element.GetGameObject().GetComponentsInChildren<Collider>();
            if (colliders.Length > 0)
            {
                Bounds b = colliders[0].bounds;
                for (int i = 1; i < colliders.Length; ++i)
                {
                    b.Encapsulate(colliders[i].bounds);
                }
                return b;
            }
        }
        return null;
    }
}
