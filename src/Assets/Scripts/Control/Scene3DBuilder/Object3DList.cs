/*
 * Wraps every object under the scene's "SceneObjects" GameObject in an Object3DElement. The
 * wrapper subclass comes from the current AbstractControler mode, and each wrapper is stored in a
 * flat list plus a list of top-level roots. InitObject3DElements walks the first-level children
 * and AddRecursive descends depth first, linking parent and child models. Objects tagged "Edge" or
 * "AnimationObject" are skipped along with their whole subtree. Later calls find elements by
 * GameObject reference, recursive name or hash, and apply ModelScene3D state to them: deletion,
 * material, transparency, highlight and animation flags. Several methods index
 * m_ObjectsInScene[0], so InitObject3DElements must have run and wrapped at least one object
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class Object3DList
{
    /// <summary>
    /// Filled in depth-first pre-order: each root, then all its descendants, then the next root.
    /// Index 0 is therefore the first non-excluded first-level child.
    /// </summary>
    private List<Object3DElement> m_ObjectsInScene; // store object3DElement version of every Unity GameObject in the 3D scene
    /// <summary>
    /// Holds the first-level children of SceneObjects in sibling order; each of them is also in
    /// m_ObjectsInScene.
    /// </summary>
    private List<Object3DElement> m_ParentsObjectsInScene; // store parent GameObject only




    /// <summary>
    /// Set only at the end of every AddRecursive call, leaves included, and never cleared here. It
    /// stays at its previous value if SceneObjects has no wrapped child.
    /// </summary>
    public bool _isInit;


    /// constructor
    public Object3DList()
    {
        // Empty lists let Count-based methods run before InitObject3DElements.
        m_ObjectsInScene = new List<Object3DElement>();
        m_ParentsObjectsInScene = new List<Object3DElement>();
    }

    /// initialize Object3DElement objects
    public void InitObject3DElements()
    {
        // Fresh lists on each call, so a rebuild discards the previous wrappers instead of
        // appending duplicates.
        m_ObjectsInScene = new List<Object3DElement>();
        m_ParentsObjectsInScene = new List<Object3DElement>();

        // find top object in scene
        var sceneObjects = GameObject.Find("SceneObjects").transform;

        // foreach child by firstlayer in scene
        foreach (Transform child in sceneObjects)
        {
            // An excluded object is never recursed into, so none of its descendants get wrappers
            // either.
            if (!child.CompareTag("Edge") && !child.CompareTag("AnimationObject"))
            {
                // The mode flags are tested in this order, so editor mode wins if several flags
                // are set at once.
                Object3DElement objectRecup = null;

                if (AbstractControler.IsEditorMode)
                {
                    objectRecup = new Object3DElementEditor();

                }
                else if (AbstractControler.IsPreviewSandBoxVRMode || AbstractControler.IsPreviewMode)
                {
                    objectRecup = new Object3DElementPreview();
                }
                else if (AbstractControler.IsExternalViewerMode)
                {
                    objectRecup = new Object3DElementExternalViewer();
                }

                // A null parent model marks the element as a root.
                objectRecup.SetParentModel(null);
                objectRecup.SetGameObject(child.gameObject, true);
                objectRecup.SetHasMesh(child.GetComponent<MeshFilter>());

                if (objectRecup.HasMesh())
                {
                    // A mesh object takes its initial state straight from its own Renderer's
                    // enabled flag.
                    objectRecup.SetMasked(child.GetComponent<Renderer>().enabled, false);

                    // used for pre/post-its and measures
                    if (AbstractControler.IsPreviewSandBoxVRMode || AbstractControler.IsExternalViewerMode)
                    {
                        // Roots pass false here, while descendants pass true in AddRecursive.
                        objectRecup.AddCollider(false);
                    }
                }
                else
                {
                    // if parent's object don't have mesh, check for mask on children --> renderer enable
                    Renderer[] children = child.GetComponentsInChildren<Renderer>();

                    // With no renderer anywhere in the subtree, SetMasked is not called and the
                    // element keeps its default state.
                    if (children.Length > 0)
                    {
                        var mask = false;

                        // Ends true if any renderer in the subtree is enabled.
                        // GetComponentsInChildren includes the child itself and, by default, skips
                        // inactive objects. Example: renderers enabled false, true, false give
                        // mask = true.
                        foreach (var c in children)
                        {
                            if (c.enabled && !mask)
                            {
                                mask = true;
                            }
                        }

                        objectRecup.SetMasked(mask, false);
                    }
                }

                // push original local transform
                if (AbstractControler.IsExternalViewerMode)
                {
                    ((Object3DElementExternalViewer)objectRecup).SaveTransform();
                }

                // Added to both lists before recursing, which produces the pre-order of the flat
                // list.
                m_ObjectsInScene.Add(objectRecup);
                m_ParentsObjectsInScene.Add(objectRecup);

                AddRecursive(objectRecup);
            }
        }
    }

    /// recursive algo to add every children object to the list of Object3DElemen
    private void AddRecursive(Object3DElement obj)
    {
        // A leaf skips the loop but still reaches the _isInit assignment.
        if (obj.GetGameObject().transform.childCount > 0)
        {
            foreach (Transform child in obj.GetGameObject().transform)
            {
                if (!child.CompareTag("Edge") && !child.CompareTag("AnimationObject"))
                {
                    Object3DElement objectRecup = null;

                    if (AbstractControler.IsEditorMode)
                    {
                        objectRecup = new Object3DElementEditor();

                    }
                    else if (AbstractControler.IsPreviewSandBoxVRMode || AbstractControler.IsPreviewMode)
                    {
                        objectRecup = new Object3DElementPreview();
                    }
                    else if (AbstractControler.IsExternalViewerMode)
                    {
                        objectRecup = new Object3DElementExternalViewer();
                    }

                    // The child is registered on its parent model before it is configured.
                    obj.AddChildModel(objectRecup);

                    objectRecup.SetParentModel(obj);
                    objectRecup.SetGameObject(child.gameObject, true);
                    objectRecup.SetHasMesh(child.GetComponent<MeshFilter>());

                    if (objectRecup.HasMesh())
                    {
                        objectRecup.SetMasked(child.GetComponent<Renderer>().enabled, false);

                        // used for pre/post-its and measures
                        if (AbstractControler.IsPreviewSandBoxVRMode || AbstractControler.IsExternalViewerMode)
                        {
                            objectRecup.AddCollider(true);
                        }
                    }
                    else
                    {
                        // if parent's object don't have mesh, check for mask on children --> renderer enable
                        Renderer[] children = child.GetComponentsInChildren<Renderer>();

                        if (children.Length > 0)
                        {
                            var mask = false;

                            foreach (var c in children)
                            {
                                if (c.enabled && !mask)
                                {
                                    mask = true;
                                }
                            }

                            objectRecup.SetMasked(mask, false);
                        }
                    }

                    // save original local transform
                    if (AbstractControler.IsExternalViewerMode)
                    {
                        ((Object3DElementExternalViewer)objectRecup).SaveTransform();
                    }

                    // Descendants go only into the flat list, never into the parents list.
                    m_ObjectsInScene.Add(objectRecup);

                    AddRecursive(objectRecup);
                }
            }
        }

        _isInit = true;
    }

    /// used for external viewer mode ; preview; reset 3d model to xml file original transform for every object
    public void LoadBackElementTransform()
    {

        // In external viewer mode, elements whose IsFirstNode returns true are left untouched. In
        // preview sandbox VR mode every element is restored. Other modes restore nothing, but the
        // tree view is still refreshed.
        foreach (var obj in m_ObjectsInScene)
        {
            if (AbstractControler.IsExternalViewerMode)
            {
                if (!obj.IsFirstNode())
                {
                    ((Object3DElementExternalViewer)obj).LoadBackTransform();
                }
            }
            else if (AbstractControler.IsPreviewSandBoxVRMode)
            {
                ((Object3DElementPreview)obj).LoadBackTransform();
            }
        }

        AbstractView.AbstractInstance.UpdateTreeView();
    }

    /// <summary>
    /// GetComponentsInChildren&lt;Transform&gt; includes objectToCompute itself. Each transform is
    /// matched by a linear search of the flat list, and objects without a wrapper, such as excluded
    /// tags, give null and are skipped.
    /// </summary>
    public void SaveTransformForObjectChildren(GameObject objectToCompute)
    {
        var listObjects = objectToCompute.GetComponentsInChildren<Transform>();

        foreach (var child in listObjects)
        {
            // Outside preview sandbox VR mode the loop does nothing.
            if (AbstractControler.IsPreviewSandBoxVRMode)
            {
                var obj = (Object3DElementPreview)m_ObjectsInScene.Find(o => o.GetGameObject() == child.gameObject);
                if (obj != null)
                {
                    obj.SaveTransform();
                }
            }
        }
    }

    /// <summary>
    /// Acts only on m_ObjectsInScene[0], the first root, so the list must be non-empty. Modes other
    /// than external viewer and preview sandbox VR do nothing.
    /// </summary>
    public void ResetMaskForAllObjects(bool updateXml = false)
    {
        if (AbstractControler.IsExternalViewerMode)
        {
            ((Object3DElementExternalViewer)m_ObjectsInScene[0]).SetMasked(true, updateXml);
        }
        else if (AbstractControler.IsPreviewSandBoxVRMode)
        {
            ((Object3DElementPreview)m_ObjectsInScene[0]).SetMasked(true, updateXml);
        }
    }

    /// Remove 3D model from the scene and cleans up variables
    public void RemoveAndClean()
    {
        // Only the wrapper references are dropped; the scene GameObjects are not destroyed here.
        // Afterwards every method that reads the lists throws until InitObject3DElements runs
        // again.
        for (int i = 0; i < m_ObjectsInScene.Count; i++)
        {
            m_ObjectsInScene[i] = null;
        }

        m_ObjectsInScene = null;
        m_ParentsObjectsInScene = null;
    }

    /// Match 3Dpoi Objects with their corresponding 3d gameobject in scene
    public void InitScene3DObjectEditor(ModelScene mScene)
    {
        // The default state is linked first, then each POI in list order.
        InitModelScenePOIObjects(mScene.m_defaultStateModel);

        foreach (var p in mScene.m_poisModel)
        {
            InitModelScenePOIObjects(p);
        }
    }

    /// helper function
    private void InitModelScenePOIObjects(ModelScenePOI poi)
    {
        if (poi.m_scene3DModel.m_objects.Count > 0)
        {
            foreach (var ms3dObj in poi.m_scene3DModel.m_objects)
            {
                // Links already set are kept; an object with no matching wrapper stays null. The
                // cast assumes editor mode, where every element is an Object3DElementEditor.
                if (ms3dObj.LinkedObject3DElementEditor == null)
                {
                    ms3dObj.LinkedObject3DElementEditor =
                        (Object3DElementEditor)m_ObjectsInScene.Find(o => o.GetGameObject() == ms3dObj.GetGameObject());
                }
            }
        }
    }

    /// load the modelScene3D containing states of 3d models and change the 3d model according to the state
    public void LoadPOIState(ModelScene3D poi, bool isFirstLoad = false)
    {

        if (isFirstLoad)
        {
            // Sorts by the number of '/' in the name, i.e. by hierarchy depth, so parents are
            // configured before their children. Example: "A/B" (1) comes before "A/B/C" (2).
            // OrderBy is stable, so objects at the same depth keep their order.
            poi.m_objects = poi.m_objects.OrderBy(objec => objec.m_objectName.Count(name => name == '/')).ToList();
        }

        if (poi.m_objects.Count > 0)
        {
            foreach (var ms3dObj in poi.m_objects)
            {
                if (ms3dObj.LinkedObject3DElementEditor == null)
                {
                    ms3dObj.LinkedObject3DElementEditor =
                        (Object3DElementEditor)m_ObjectsInScene.Find(o => o.GetGameObject() == ms3dObj.GetGameObject());
                }

                if (ms3dObj.LinkedObject3DElementEditor != null)
                {
                    if (AbstractControler.IsEditorMode)
                    {
                        // The first load applies lasting properties (deletion, material and
                        // material-animation flags); later loads apply per-state transparency,
                        // highlight and animation flags.
                        if (isFirstLoad)
                        {
                            if (ms3dObj.m_isNotDelete != null)
                            {
                                // m_isNotDelete is nullable; when it is absent the deletion state
                                // is left alone.
                                ms3dObj.LinkedObject3DElementEditor.SetDelete((bool)ms3dObj.m_isNotDelete, false);
                            }
                            CheckForMaterialed(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForSWMaterialAnimations(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                        }
                        else
                        {
                            CheckForTransparency(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForHighlight(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForAnimations(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                        }
                    }
                    else if (AbstractControler.IsExternalViewerMode)
                    {
                        if (isFirstLoad)
                        {
                            CheckForSWMaterialAnimations(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForMaterialed(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                        }
                        else
                        {
                            // Only entries whose m_isMasked is true are acted on, and SetMasked
                            // receives the negated value, false. Null or false entries are left
                            // unchanged.
                            if (ms3dObj.m_isMasked != null && ((bool)ms3dObj.m_isMasked))
                            {
                                ms3dObj.LinkedObject3DElementEditor.SetMasked(!((bool)ms3dObj.m_isMasked), false);
                            }

                            CheckForMaterialed(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForTransparency(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForHighlight(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                            CheckForAnimations(ms3dObj.LinkedObject3DElementEditor, ms3dObj, poi);
                        }
                    }
                }
                else
                {
                    // Unmatched objects are logged and skipped; the loop continues.
                    Debug.Log("Problem!>" + ms3dObj.m_objectName);
                }
            }
        }
    }

    
    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers affect this instance.
    /// </summary>
    public List<Object3DElement> GetParentsList()
    {
        return m_ParentsObjectsInScene;
    }

    /// <summary>
    /// Returns the first element whose GameObject is the same reference, or null when g has no
    /// wrapper.
    /// </summary>
    public Object3DElement GetModelOf(GameObject g)
    {
        return m_ObjectsInScene.Find(obj => obj.GetGameObject() == g);
    }

    /// <summary>
    /// Returns the largest difference between the '/' occurrence count of a matching element's
    /// recursive name and that of the root. Example: root count 1, matches 2 and 3 give 2. The
    /// result is 0 when g has no wrapper or no deeper match.
    /// </summary>
    public int GetMaxChildrenForGameObject(GameObject gameobject)
    {
        int childrenCount = 0;

        Object3DElement root = GetModelOf(gameobject);

        if (root != null)
        {
            string rootName = root.GetRecursiveName();
            int slashCountInRoot = Utils.FindOccurenceCharInString(rootName, '/');

            foreach (var obj in m_ObjectsInScene)
            {
                if (obj.GetRecursiveName().Contains(rootName))
                {
                    childrenCount = Mathf.Max(childrenCount, (Utils.FindOccurenceCharInString(obj.GetRecursiveName(), '/') - slashCountInRoot));
                }
            }
        }

        return childrenCount;
    }

    #region uitool

    /// Check for material added animation
    private void CheckForMaterialed(Object3DElementEditor objToConfig, ModelScene3DObject srcOfConfig, ModelScene3D modelScene3D)
    {
        // Takes the first material animation for this object's hash; the `is` test in the
        // predicate makes the cast safe.
        ModelScene3DMaterialAnimation anim = (ModelScene3DMaterialAnimation)modelScene3D.m_animations.Find(a => a.m_hashNameObject == srcOfConfig.m_hashName && a is ModelScene3DMaterialAnimation);

        if (anim != null)
        {
            objToConfig.SetIsMaterialed(true);
            objToConfig.SetMaterialedMaterial(anim.m_material, false);
        }
    }

	/// check for swmaterial animation (switch eexisting material for another one during animation)
	private void CheckForSWMaterialAnimations(Object3DElementEditor objToConfig, ModelScene3DObject srcOfConfig, ModelScene3D modelScene3D)
    {
        // The same lookup as CheckForMaterialed. The swap flag is set only when an original
        // material is recorded, but HasMaterialAnimation is set whenever any material animation
        // exists.
        ModelScene3DMaterialAnimation anim = (ModelScene3DMaterialAnimation)modelScene3D.m_animations.Find(a => a.m_hashNameObject == srcOfConfig.m_hashName && a is ModelScene3DMaterialAnimation);

        if (anim != null)
        {
			if (anim.swOriginalModelMaterial != null)
            {
                objToConfig.SetIsSwMaterial(true);
            }

            objToConfig.SetHasMaterialAnimation(true);
        }
    }

    /// Update Object3DElement Editor linked object3DElement with InGameState Flags
    public void UpdateHighlightAndTransparency(ModelScene3D poi)
    {
        // The flags on the first root are cleared first, then set again from this state's
        // animations. Unlike LoadPOIState, objects are matched by recursive name against
        // m_objectName rather than by GameObject.
        if (poi.m_objects.Count > 0)
        {
            ((Object3DElementEditor)m_ObjectsInScene[0]).SetIsHighlight(false);
            ((Object3DElementEditor)m_ObjectsInScene[0]).SetIsTransparency(false);

            foreach (var ms3dObj in poi.m_objects)
            {
                Object3DElementEditor objToConfig = (Object3DElementEditor)m_ObjectsInScene.Find(o => o.GetRecursiveName() == ms3dObj.m_objectName);

                if (objToConfig != null)
                {
                    CheckForTransparency(objToConfig, ms3dObj, poi);
                    CheckForHighlight(objToConfig, ms3dObj, poi);
                }
            }
        }
    }

    public void ResetHighlightAndTransparency(ModelScene3D poiState)
    {
        // Clears only element 0's flags, and only when the state lists objects.
        if (poiState.m_objects.Count > 0)
        {
            ((Object3DElementEditor)m_ObjectsInScene[0]).SetIsHighlight(false);
            ((Object3DElementEditor)m_ObjectsInScene[0]).SetIsTransparency(false);
        }
    }

    private void CheckForTransparency(Object3DElementEditor objToConfig, ModelScene3DObject srcOfConfig, ModelScene3D modelScene3D)
    {
        // A visibility animation targeting the material means transparency. The flag is only ever
        // set to true here; clearing happens in the reset methods.
        ModelScene3DBasicAnimation anim = (ModelScene3DBasicAnimation)modelScene3D.m_animations.Find(a => a.m_hashNameObject == srcOfConfig.m_hashName && a is ModelScene3DBasicAnimation && (((ModelScene3DBasicAnimation)a).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.visibility && ((ModelScene3DBasicAnimation)a).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.material));

        if (anim != null)
        {
            objToConfig.SetIsTransparency(true);
        }
    }

    private void CheckForHighlight(Object3DElementEditor objToConfig, ModelScene3DObject srcOfConfig, ModelScene3D modelScene3D)
    {
        // A color animation targeting the material means highlight. The color comes from the
        // animation's m_value string through Utils.ParseColor.
        ModelScene3DBasicAnimation anim = (ModelScene3DBasicAnimation)modelScene3D.m_animations.Find(a => a.m_hashNameObject == srcOfConfig.m_hashName && a is ModelScene3DBasicAnimation && (((ModelScene3DBasicAnimation)a).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color && ((ModelScene3DBasicAnimation)a).m_target == ModelScene3DBasicAnimation.BasicAnimTarget.material));

        if (anim != null)
        {
            objToConfig.SetIsHighlight(true);
            objToConfig.SetHighlightColor(Utils.ParseColor(anim.m_value));
        }
    }

    /// is object the subject of an animation
    private void CheckForAnimations(Object3DElementEditor objToConfig, ModelScene3DObject srcOfConfig, ModelScene3D modelScene3D)
    {
        // This can only clear the animation flag, when no matching animation exists; it never sets
        // it to true.
        if (!modelScene3D.m_animations.Exists(anim => anim.m_hashNameObject == srcOfConfig.m_hashName && anim.IsAnimation()))
        {
            objToConfig.SetAnimation(false);
        }
    }
	#endregion

    /// <summary>
    /// Only elements with a mesh are flipped; grouping nodes without a mesh keep their state.
    /// </summary>
    public void InverseShowHideAllComponents(bool updateXml = false)
    {
        foreach (var obj in m_ObjectsInScene)
        {
            if (obj.HasMesh())
            {
                obj.SetMasked(!obj.IsMasked(), updateXml);
            }
        }
    }

    /// <summary>
    /// For each element whose IsMasked() is false, SetMasked is called with true; elements already
    /// returning true are skipped.
    /// </summary>
    public void UnHideAllComponents(bool updateXml = false)
    {
        foreach (var obj in m_ObjectsInScene)
        {
            if (!obj.IsMasked())
            {
                obj.SetMasked(!obj.IsMasked(), updateXml);
            }
        }
    }

    ///Show or Hide Renderer.Enable of all 3D objects
    ///in scene
    public void ShowHideRendererAll3DObject(string excludeTag = null, bool value = false)
    {
        // Walks each root's whole GameObject subtree. This includes "Edge" and "AnimationObject"
        // objects that have no wrapper, so their renderers change too unless excludeTag matches
        // them. Inactive objects are not reached.
        if (m_ParentsObjectsInScene.Count > 0)
        {
            foreach (var g in m_ParentsObjectsInScene)
            {
                foreach (var renderer in g.GetGameObject().GetComponentsInChildren<Renderer>())
                {
                    if (excludeTag != null)
                    {
                        if (!renderer.CompareTag(excludeTag))
                        {
                            renderer.enabled = value;
                        }
                    }
                    else
                    {
                        renderer.enabled = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Despite the parameter name, this sets shadowCastingMode (On or Off) on every renderer
    /// reached, not receiveShadows.
    /// </summary>
    public void IsReceivingShadowAll3DObject(bool isReceivingShadow)
    {
        if (m_ParentsObjectsInScene.Count > 0)
        {
            foreach (var g in m_ParentsObjectsInScene)
            {
                foreach (var renderer in g.GetGameObject().GetComponentsInChildren<Renderer>())
                {
                    renderer.shadowCastingMode = isReceivingShadow ? ShadowCastingMode.On : ShadowCastingMode.Off;
                }
            }   
        }
    }

    /// <summary>
    /// The count of the flat list, descendants included; it throws after RemoveAndClean has nulled
    /// the list.
    /// </summary>
    public int ObjectsDInSceneNumber
    {
        get { return m_ObjectsInScene.Count; }
    }
};
