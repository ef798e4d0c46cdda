/*
 * Editor-side scene element that adds deletion, material, light, camera, transparency, highlight
 * and animation-selection state on top of Object3DElement, and applies that state to the element's
 * renderers, colliders and outline components. Several setters store a flag and repeat the call on
 * each child in m_childs, so one change reaches the whole subtree. Setters with an updateXML flag
 * also report the change through ModelEditor.Instance.UpdateModelSceneData, and only the top of a
 * recursive call does so where children are passed false. The list constructor builds a virtual
 * element whose m_selection holds copies of several elements, which the selection module uses for
 * multi-selection. Material inheritance finds the nearest ancestor with a material animation and
 * restores this element's back material from that animation.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Object3DElementEditor : Object3DElement
{
    private bool m_isNotDelete = true;
    private bool m_isAnimatedSelect = false;
    private bool m_isTransparency = false;
    private bool m_isHighlight = false;
    private bool m_isAnimated = false;
    private bool m_isLighted = false;
    private bool m_isMaterialed = false;
    private bool m_isSwMaterial = false;
    private bool m_hasMaterialAnimation = false;
    protected static Color m_animatedFlashColor1 = new Color(1.0f, 0.5f, 0.0f, 0.75f);
    protected static Color m_animatedFlashColor2 = new Color(1.0f, 0.5f, 0.0f, 0.25f);
    private Color m_highlightColor = new Color(-1, -1, -1, -1);
    private Color m_ColoredColor;
    /// <summary>
    /// Material description used when m_isMaterialed is set. The copy constructor gives a copy its
    /// own instance.
    /// </summary>
    private ModelEditorMaterial m_MaterialedMaterial = null;
    private ModelScene3DLight m_SceneLight;
    private ModelSceneCamera m_camera;

    /// <summary>
    /// Constructeur 
    /// </summary>
    public Object3DElementEditor()
    {
        m_selection = new List<Object3DElement>();
    }

    /// <summary>
    ///	 Method to create a copy of this object
    /// </summary>
    /// <returns>a copy of this</returns>
    public override Object3DElement CreateCopy()
    {
        // The copy has its own material description and m_selection entries but shares the
        // GameObject and parent references with the original.
        return new Object3DElementEditor(this);
    }

    /// <summary>
    ///	  Copy constructor {@inheritDoc}
    /// </summary>
    /// <param name="tocopy">Element from which to copy</param>
    public Object3DElementEditor(Object3DElementEditor tocopy)
    {
        m_ref3DObject = tocopy.m_ref3DObject;
        m_parent = tocopy.m_parent;
        m_hasMesh = tocopy.m_hasMesh;
        m_isNotMasked = tocopy.m_isNotMasked;
        m_isSelected = tocopy.m_isSelected;
        m_objectName = tocopy.m_objectName;
        m_isAnimated = tocopy.m_isAnimated;
        m_isAnimatedSelect = tocopy.m_isAnimatedSelect;
        m_isHighlight = tocopy.m_isHighlight;
        m_isNotDelete = tocopy.m_isNotDelete;
        m_isMaterialed = tocopy.m_isMaterialed;
        m_isLighted = tocopy.m_isLighted;
        m_isSwMaterial = tocopy.m_isSwMaterial;
        m_hasMaterialAnimation = tocopy.m_hasMaterialAnimation;
        m_ColoredColor = new Color(tocopy.m_ColoredColor.r, tocopy.m_ColoredColor.g, tocopy.m_ColoredColor.b, tocopy.m_ColoredColor.a);
        if (tocopy.m_MaterialedMaterial != null)
        {
            m_MaterialedMaterial = new ModelEditorMaterial(tocopy.m_MaterialedMaterial);
        }
        m_highlightColor = new Color(tocopy.m_highlightColor.r, tocopy.m_highlightColor.g, tocopy.m_highlightColor.b, tocopy.m_highlightColor.a);
        m_selection = new List<Object3DElement>();
        // Each entry is copied recursively through CreateCopy. The loop casts every entry to
        // Object3DElementEditor, so m_selection must contain only editor elements.
        foreach (Object3DElementEditor e in tocopy.m_selection)
            m_selection.Add(e.CreateCopy());
    }

    /// <summary>
    /// Builds a virtual element for a group: only m_selection is filled, with a copy of each listed
    /// element, and every other field keeps its default.
    /// </summary>
    public Object3DElementEditor(List<Object3DElement> tocopy)
    {
        m_selection = new List<Object3DElement>();
        foreach (Object3DElementEditor en in tocopy)
            m_selection.Add(en.CreateCopy());
    }

    /// <summary>
    /// Set object as selected or not 
    /// </summary>
    /// <param name="b">True to set as selected, false to set as unselected</param>
    public override void SetSelected(bool b,bool highlight = true)
    {
        // After the base selection logic, in model viewer mode the collider is enabled only when
        // the element is neither deleted nor masked.
        base.SetSelected(b,highlight);
        if (AbstractControler.IsModelViewerMode && m_ref3DObject.GetComponent<Collider>() != null) m_ref3DObject.GetComponent<Collider>().enabled = m_isNotDelete && m_isNotMasked;
    }


    /// <summary>
    /// Uses a CustomQuickOutline component, added on first use. The outline is stopped when
    /// isHighlight is false or stopBlueHighlight is true, and activated otherwise.
    /// </summary>
    public override void SetHighlighted(bool isHighlight, bool impactAllHighlight = true, bool stopBlueHighlight = false)
    {
        if (!m_ref3DObject.GetComponent<CustomQuickOutline>())
            m_ref3DObject.AddComponent<CustomQuickOutline>();

        if (!isHighlight | stopBlueHighlight)
            m_ref3DObject.GetComponent<CustomQuickOutline>().StopHighlight(true);
        else
            m_ref3DObject.GetComponent<CustomQuickOutline>().ActiveHighlight(true);
    }

    public void SetAnimationSelected(bool b)
    {
        m_isAnimatedSelect = b;
        SetAnimatedHighlighted(m_isAnimatedSelect);
    }

    /// <summary>
    /// Drives a separate cakeslice.Outline component, added if absent, with colour index 0. For an
    /// element whose m_isHighlight is set, both branches end in CustomQuickOutline.StopHighlight:
    /// the first passes isHighlight false, the second passes stopBlueHighlight true.
    /// </summary>
    public void SetAnimatedHighlighted(bool isHighlight, bool impactAllHighlight = true)
    {
        if (!m_ref3DObject.GetComponent<cakeslice.Outline>())
        {
            m_ref3DObject.AddComponent<cakeslice.Outline>();
        }
        if (m_ref3DObject.GetComponent<cakeslice.Outline>())
        {
            if (isHighlight)
            {
                m_ref3DObject.GetComponent<cakeslice.Outline>().enabled = true;
                m_ref3DObject.GetComponent<cakeslice.Outline>().color = 0;
                if (impactAllHighlight && m_isHighlight ) { 
                    SetHighlighted(false, false);
                }
            }
            else
            {
                m_ref3DObject.GetComponent<cakeslice.Outline>().enabled = false;
               if (impactAllHighlight && m_isHighlight){
                    SetHighlighted(true, false, true);
                }
            }
        }
    }

    /// <summary>
    /// tell if the editor mesh should be showed or masked
    /// </summary>
    /// <param name="isNotMasked"></param>
    public override void SetMasked(bool isNotMasked, bool updateXml = false)
    {
        m_isNotMasked = isNotMasked;
        if (m_ref3DObject != null)
        {
            // The renderer is touched when hiding, or when showing an element that is not deleted,
            // so unmasking never re-enables a deleted part's renderer.
            if ((isNotMasked && m_isNotDelete) || !isNotMasked)
            {
                if (m_ref3DObject.GetComponent<Renderer>() != null)
                {
                    m_ref3DObject.GetComponent<Renderer>().enabled = m_isNotMasked;
                    if (m_ref3DObject.GetComponent<Collider>() != null)
                    {
                        // A material colour with alpha exactly 0 keeps the collider off even when
                        // the element is shown.
                        if (m_ref3DObject.GetComponent<Renderer>().material.color.a == 0.0f)
                        {
                            m_ref3DObject.GetComponent<Collider>().enabled = false;
                        }
                        else
                        {
                            m_ref3DObject.GetComponent<Collider>().enabled = m_isNotMasked;
                        }
                    }

                    // Child MeshRenderers follow the same visibility as this object's Renderer.
                    foreach (MeshRenderer r in m_ref3DObject.gameObject.GetComponentsInChildren<MeshRenderer>())
                        r.enabled = m_isNotMasked;
                }
                else
                {
                    // An object without a Renderer is marked as having no mesh. Its children are
                    // still masked or unmasked below.
                    m_hasMesh = false;
                }
            }
        }

        if (m_childs != null)
            foreach (Object3DElement en in m_childs)
                en.SetMasked(m_isNotMasked, updateXml);

    }

    /// <summary>
    /// tell the editor it has to show objects that have not been deleted
    /// </summary>
    /// <param name="isNotDelete"></param>
    /// 
    public void SetDelete(bool isNotDelete,bool updateXML = true)
    {
        m_isNotDelete = isNotDelete;

        // Children are called with updateXML false, so one delete produces a single scene-data
        // update, from the element it was called on.
        if (updateXML)
        {
            UpdateModelSceneData(ObjectParam.delete);
        }
        if (m_hasMesh && m_ref3DObject != null)
        {   //Cas du ModelViewer : Masquage des parties masqués
            // In model viewer mode, deleting only toggles this renderer and that of a child tagged
            // "Edge", so it can be reversed. In other modes, deleting destroys the Renderer and
            // MeshFilter, and a later call with true does not recreate them.
            if (AbstractControler.IsModelViewerMode)
            {
                m_ref3DObject.GetComponent<Renderer>().enabled = m_isNotDelete;
                GameObject go = getChildGameObjectWithTag(m_ref3DObject.gameObject, "Edge");
                if (go != null)
                    go.GetComponent<Renderer>().enabled = m_isNotDelete;
            }
            else if (m_isNotDelete == false)
            {
                MonoBehaviour.Destroy(m_ref3DObject.GetComponent<Renderer>());
                MonoBehaviour.Destroy(m_ref3DObject.GetComponent<MeshFilter>());
            }

            // In editor mode the collider follows the delete state, whether or not the components
            // were destroyed above.
            if (AbstractControler.IsEditorMode && m_ref3DObject.GetComponent<Collider>() != null)	m_ref3DObject.GetComponent<Collider>().enabled = m_isNotDelete;

        }

        if (m_childs != null)
            foreach (Object3DElementEditor o in m_childs)
                o.SetDelete(m_isNotDelete, false);
    }

    public virtual void SetMaterialedColor(Color color, bool updateXML = true)
    {
        // An element that is already materialed keeps its description and only changes its albedo
        // colour. Otherwise the description is replaced by a new one built from the colour.
        if (GetMaterialedMaterial() != null && IsMaterialed())
        {
            m_MaterialedMaterial.m_albedoColor = color;
        }
        else
        {
            m_MaterialedMaterial = new ModelEditorMaterial(color);
        }
        SetIsMaterialed(true);

        if (updateXML)
            UpdateModelSceneData(ObjectParam.material);

        // Children receive the same colour and report to the scene data only when they carry a
        // material animation.
        if (m_childs != null)
            foreach (Object3DElementEditor e in m_childs)
                e.SetMaterialedColor(color, e.HasMaterialAnimation);
    }

    public void SetIsMaterialed(bool b)
    {
        m_isMaterialed = b;

        if (m_childs != null)
            foreach (Object3DElementEditor e in m_childs)
                e.SetIsMaterialed(m_isMaterialed);
    }

    /// <summary>
    /// Set the mesh material
    /// </summary>
    public void SetMaterialedMaterial(ModelEditorMaterial mem, bool updateXML = true)
    {
        // The same instance is stored, not a copy, and it is passed down, so the whole subtree
        // shares one description.
        m_MaterialedMaterial = mem;
        if (updateXML)
        {
            UpdateModelSceneData(ObjectParam.material);
            // When a null material is set on an element that is not materialed, the material is
            // restored from the nearest ancestor with a material animation and reported again.
            if (!m_isMaterialed && m_MaterialedMaterial == null)
            {
                Object3DElementEditor matfather = GetFirstMaterialedObjectParent(this);
                if (matfather != null)
                {
                    ModelEditorMaterial mat = RewindAndGetMaterialBackFromParent(matfather);
                    if (mat != null)
                    {
                        m_MaterialedMaterial = mat;
                        SetIsMaterialed(true);
                        this.UpdateModelSceneData(ObjectParam.material);
                    }

                }
            }
        }
        // A child reports to the scene data only when it has a material animation, unless
        // IsSwMaterial is set and the material passed is non-null.
        if (m_childs != null)
            foreach (Object3DElementEditor e in m_childs)
                e.SetMaterialedMaterial(m_MaterialedMaterial, e.HasMaterialAnimation && !(e.IsSwMaterial && m_MaterialedMaterial != null));
    }
    public bool IsSwMaterial
    {
        get
        {
            return m_isSwMaterial;
        }
    }
    public void SetIsSwMaterial(bool b)
    {
        m_isSwMaterial = b;
    }
    public bool HasMaterialAnimation
    {
        get
        {
            return m_hasMaterialAnimation;
        }
    }
    public void SetHasMaterialAnimation(bool b)
    {
        m_hasMaterialAnimation = b;
    }
    public void SetIsLighted(bool b, bool updateXML = true)
    {
        m_isLighted = b;
        if (updateXML)
            UpdateModelSceneData(ObjectParam.light);
    }
    public void SetLightedLight(ModelScene3DLight ms3dl, bool updateXML = true)
    {
        m_SceneLight = ms3dl;
        if (updateXML)
            UpdateModelSceneData(ObjectParam.light);
    }
    public void SetCameredCamera(ModelSceneCamera msc, bool updateXML = true)
    {
        m_camera = msc;
        // Camera changes are reported under ObjectParam.light, the same parameter the light
        // setters use.
        if (updateXML)
            UpdateModelSceneData(ObjectParam.light);
    }

    /// <summary>
    /// Update the Mesh characteristics in the XML
    /// </summary>
    public virtual void UpdateModelSceneData(ObjectParam param)
    {

        // Virtual, so subclasses can record changes differently. The base passes this element and
        // the changed parameter to the ModelEditor singleton.
        ModelEditor.Instance.UpdateModelSceneData(this, param);

    }

    public ModelEditorMaterial GetMaterialedMaterial()
    {
        return this.m_MaterialedMaterial;
    }

    public bool IsMaterialed()
    {
        return this.m_isMaterialed;
    }

    public bool IsLighted()
    {
        return this.m_isLighted;
    }

    public ModelScene3DLight GetLightedLight()
    {
        return m_SceneLight;
    }
    public ModelSceneCamera GetCameredCamera()
    {
        return m_camera;
    }

    public bool IsNotDelete()
    {
        return m_isNotDelete;
    }

    public void SetIsTransparency(bool b)
    {
        m_isTransparency = b;
        // Like SetIsHighlight and SetHighlightColor, this casts every child to
        // Object3DElementEditor and applies the value to the whole subtree.
        if (m_childs != null)
            foreach (Object3DElement e in m_childs)
                ((Object3DElementEditor)e).SetIsTransparency(b);
    }

    public void SetIsHighlight(bool b)
    {
        m_isHighlight = b;
        if (m_childs != null)
            foreach (Object3DElement e in m_childs)
                ((Object3DElementEditor)e).SetIsHighlight(b);
    }

    public void SetAnimation(bool b)
    {
        m_isAnimated = b;
    }

    public bool IsTransparency()
    {
        return this.m_isTransparency;
    }
    public bool IsHighlight()
    {
        return this.m_isHighlight;
    }
    public bool IsAnimated()
    {
        return this.m_isAnimated;
    }

    public void SetHighlightColor(Color c)
    {
        m_highlightColor = c;
        if (m_childs != null)
            foreach (Object3DElement e in m_childs)
                ((Object3DElementEditor)e).SetHighlightColor(c);


    }
    public Color GetHighlightColor()
    {
        return m_highlightColor;
    }

    /// <summary>
    /// Walks up m_parent recursively and returns the first ancestor whose HasMaterialAnimation is
    /// set, or null once the root is passed without finding one. Each ancestor is cast to
    /// Object3DElementEditor.
    /// </summary>
    public Object3DElementEditor GetFirstMaterialedObjectParent(Object3DElementEditor object3DElementEditor)
    {
        Object3DElementEditor p = (Object3DElementEditor)object3DElementEditor.m_parent;
        if (p != null && !p.HasMaterialAnimation)
        {
            p = GetFirstMaterialedObjectParent(p);
        }
        return p;
    }

    /// <summary>
    /// Matches parent's recursive name against stored object names stripped of "SceneObjects/",
    /// then finds the material animation whose object hash equals Animator.StringToHash of that
    /// stored name. This element's index among parent's direct children selects the back-material
    /// entry. For example, as the third child, entry 2 is rewound on the parent's GameObject and a
    /// copy of its m_backMaterial[0] is returned. The result is null when this element is not a
    /// direct child of parent.
    /// </summary>
    public ModelEditorMaterial RewindAndGetMaterialBackFromParent(Object3DElementEditor parent)
    {
        ModelEditorMaterial ret_mat = null;


        ModelScene3DObject objToEdit = ModelEditor.Instance.Scene.CurrentPOI.m_scene3DModel.m_objects.Find(o =>
                    o.m_objectName.Replace("SceneObjects/", "") == parent.GetRecursiveName());
        ModelScene3DMaterialAnimation materialAnimation = (ModelScene3DMaterialAnimation)ModelEditor.Instance.Scene.CurrentPOI.m_scene3DModel.m_animations.Find(obj =>
                                obj is ModelScene3DMaterialAnimation && obj.m_hashNameObject == Animator.StringToHash(objToEdit.m_objectName));
        int index = parent.GetChilds().FindIndex(elem => elem.GetRecursiveName() == GetRecursiveName());
        if (index != -1)
        {

            materialAnimation.RewindMaterial(objToEdit.GetGameObject(), materialAnimation.m_backMaterialList.m_ChildMaterial[index]);
            ret_mat = new ModelEditorMaterial(materialAnimation.m_backMaterialList.m_ChildMaterial[index].m_backMaterial[0]);
        }

        return ret_mat;

    }

    /// <summary>
    /// Collects the descendants that carry a material animation, depth first. Descent stops at each
    /// such element, so animated elements nested below it are not added. Results are appended to
    /// the given list, and the same list is returned.
    /// </summary>
    public List<Object3DElementEditor> GetFirstMaterialedObjectParent(Object3DElementEditor object3DElementEditor, List<Object3DElementEditor> childrenWithAnim)
    {
        foreach (Object3DElementEditor e in object3DElementEditor.m_childs)
        {
            if (e.HasMaterialAnimation)
            {
                childrenWithAnim.Add(e);
            }
            else if (e.m_childs.Count > 0)
            {
                GetFirstMaterialedObjectParent(e, childrenWithAnim);
            }
        }
        return childrenWithAnim;
    }
}
