/*
 * Specialises the 3D element for the external viewer. Copying builds a deep copy of the child
 * selection through CreateCopy, and selecting also updates the transform gizmo. Masking hides the
 * renderer under edge-only styling, writes the change and marks the page modified. Scene data
 * updates are passed to ModelExternalViewer. SaveTransform and LoadBackTransform snapshot and
 * restore the referenced object's local transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Object3DElementExternalViewer : Object3DElementEditor
{
    /// <summary>
    /// Starts with an empty child selection.
    /// </summary>
    public Object3DElementExternalViewer()
    {
        m_selection = new List<Object3DElement>();
    }

    public override Object3DElement CreateCopy()
    {
        return new Object3DElementExternalViewer(this);
    }

    /// <summary>
    /// Copies the reference fields and builds a fresh copy of each child, recursing through
    /// CreateCopy. Every child must be an Object3DElementExternalViewer, or the foreach cast
    /// throws.
    /// </summary>
    public Object3DElementExternalViewer(Object3DElementExternalViewer tocopy)
    {
        m_ref3DObject = tocopy.m_ref3DObject;
        m_parent = tocopy.m_parent;
        m_hasMesh = tocopy.m_hasMesh;
        m_isNotMasked = tocopy.m_isNotMasked;
        m_isSelected = tocopy.m_isSelected;
        m_objectName = tocopy.m_objectName;

        m_selection = new List<Object3DElement>();
        foreach (Object3DElementExternalViewer obj in tocopy.m_selection)
        {
            m_selection.Add(obj.CreateCopy());
        }
    }

    /// <summary>
    /// Builds an element whose children are copies of the listed elements; null entries are
    /// skipped.
    /// </summary>
    public Object3DElementExternalViewer(List<Object3DElement> tocopy)
    {
        m_selection = new List<Object3DElement>();
        foreach (Object3DElementExternalViewer obj in tocopy)
        {
            if (obj != null)
                m_selection.Add(obj.CreateCopy());
        }
    }

    public override void SetSelected(bool b, bool highlight = true)
    {
        // In transform mode, the referenced object is added to or removed from the gizmo selection
        // before the base selection runs.
        if (AbstractControler.IsExternalViewerMode && ViewExternalViewer.Instance.IsTransformModeEnable())
        {
            ViewExternalViewer.Instance.AddRemoveGameobjectToTranformGizmoSelection(m_ref3DObject, b);
        }
        base.SetSelected(b, highlight);
    }

    public override void SetMasked(bool isNotMasked, bool updateXml = true)
    {
        base.SetMasked(isNotMasked, updateXml);
        // This check only disables the renderer; it never re-enables it.
        this.CheckShowHideMeshRender3DObject();
        // With updateXml false, the masked state is not written to scene data and the page is not
        // flagged as modified.
        if (updateXml)
        {
            this.UpdateModelSceneData(ObjectParam.masked);
            ViewExternalViewer.Instance.SetHasModificationCurrentPage(true);
        }
    }

    private void CheckShowHideMeshRender3DObject()
    {
        if (this.m_ref3DObject != null && this.m_ref3DObject.GetComponent<Renderer>() != null && ViewExternalViewer.Instance.GetCurrentDisplayStyling() == DisplayStyling.EdgeOnly)
        {
            this.m_ref3DObject.GetComponent<Renderer>().enabled = false;
        }
    }

    Vector3 _localPosition;
    Quaternion _localRotation;
    Vector3 _localScale;
    /// <summary>
    /// The snapshot is taken in local space, so it is relative to the parent.
    /// </summary>
    public void SaveTransform()
    {
        _localPosition = this.m_ref3DObject.transform.localPosition;
        _localRotation = this.m_ref3DObject.transform.localRotation;
        _localScale = this.m_ref3DObject.transform.localScale;
    }

    /// <summary>
    /// Restores the last SaveTransform snapshot; before any snapshot, the fields hold their default
    /// values.
    /// </summary>
    public void LoadBackTransform()
    {
        this.m_ref3DObject.transform.localPosition = _localPosition;
        this.m_ref3DObject.transform.localRotation = _localRotation;
        this.m_ref3DObject.transform.localScale = _localScale;
    }


    /// <summary>
    /// Passes this element and the changed parameter to the model singleton.
    /// </summary>
    public override void UpdateModelSceneData(ObjectParam param)
    {
        ModelExternalViewer.Instance.UpdateModelSceneData(this, param);
    }
}
