/*
 * Describes an object loaded into the scene from a file: file name, id, parent name, default
 * visibility, bounding-box flag and transform values. Subclasses can override LoadObject, which
 * here does nothing and returns false, and CreateCopy. SetSrcActive and GetSrcObj work on
 * m_sourceObject, which only the copy constructor or a subclass sets.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Xml.Serialization;
using Newtonsoft.Json;

[Serializable]
public class ModelScene3DSource
{
    [XmlElement("FileName")]
    public string m_fileName = "filename";

    [XmlElement("Id")]
    public string m_id = "ID";

    [XmlElement("DefaultVisibility")]
    public bool m_defaultVisibility = true;

    [XmlElement("IsInBoundingBox")]
    public bool m_isInBoundingBox = true;

    [XmlElement("Parent")]
    public string m_parentObj = "";

    [XmlElement("Position")]
    public Vector3 m_position = Vector3.zero;

    [XmlElement("Rotation")]
    public Vector3 m_rotation = Vector3.zero;

    [XmlElement("Scale")]
    public Vector3 m_scale = Vector3.one;

    protected GameObject m_sourceObject;
    public ModelScene3DSource() { }

    public ModelScene3DSource(ModelScene3DSource toCopy)
    {
        m_fileName = toCopy.m_fileName;
        m_id = toCopy.m_id;
        m_defaultVisibility = toCopy.m_defaultVisibility;
        m_isInBoundingBox = toCopy.m_isInBoundingBox;
        m_parentObj = toCopy.m_parentObj;
        m_position = toCopy.m_position;
        m_rotation = toCopy.m_rotation;
        m_scale = toCopy.m_scale;
        // The loaded object is shared by reference, not duplicated.
        m_sourceObject = toCopy.m_sourceObject;
    }

    public virtual bool LoadObject()
    {
        return false;
    }
    /// <summary>
    /// This function creates a copy of this ModelScene3DSource Component. Return the copied component.
    /// </summary>
	/// <returns>
    /// ModelScene3DSource the resulting copied component.
    /// </returns>
    public virtual ModelScene3DSource CreateCopy()
    {
        return new ModelScene3DSource(this);
    }

    /// <summary>
    /// m_sourceObject must already be set. Renderers are enabled only when active and
    /// m_defaultVisibility are both true, so an object hidden by default stays hidden.
    /// GetComponentsInChildren also returns the object's own Renderer, so the root is set twice
    /// with the same value.
    /// </summary>
    public virtual void SetSrcActive(bool active)
    {
        if (m_sourceObject.GetComponent<Renderer>() != null)
        {
            m_sourceObject.GetComponent<Renderer>().enabled = active && m_defaultVisibility;
        }

        foreach (Renderer childRenderer in m_sourceObject.GetComponentsInChildren<Renderer>())
        {
            childRenderer.enabled = active && m_defaultVisibility;
        }
    }

    public GameObject GetSrcObj()
    {
        return m_sourceObject;
    }
}
