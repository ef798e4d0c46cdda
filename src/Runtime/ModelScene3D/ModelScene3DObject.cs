/*
 * Holds the saved per-object state of a 3D scene step: the object's slash-joined path name and its
 * Animator hash, nullable visibility, delete and mask flags, and a legacy list of animations.
 * Instances come from XmlSerializer or from ParseXml, which reads the same element names by hand.
 * A live GameObject is bound through a constructor or SetGameObject, or is found by name the first
 * time GetGameObject runs. CheckDelete uses that binding to hide the object once. Compare3DObject
 * checks two instances for equal flags and matching animations, handing each animation pair to its
 * own type's CompareAnimation.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine.Events;

[Serializable]
public class ModelScene3DObject
{
    [XmlElement("Id")]
    public string m_id = "";

    /// <summary>
    /// Object name with full path concatenated with a slash
    /// </summary>
    [XmlElement("Name")]
    public string m_objectName = "";

    /// <summary>
    /// Obtained from m_objectName.
    /// </summary>
    [XmlElement("HashName")]
    public int m_hashName = -1;

    [Obsolete("Old animation system, do not use")]
    [XmlElement("Visible", IsNullable = true)]
    public bool? m_isVisible;

    /// <summary>
    /// Stored under the Delete element. CheckDelete acts only when this is explicitly false; null
    /// and true both leave the object active.
    /// </summary>
    [XmlElement("Delete", IsNullable = true)]
    public bool? m_isNotDelete;
    [XmlElement("Masked", IsNullable = true)]
    public bool? m_isMasked;

    [Obsolete("Old animation system, do not use")]
    [XmlArray("Animations"), XmlArrayItem("MaterialAnimation", typeof(ModelScene3DMaterialAnimation)), XmlArrayItem("BasicAnimation", typeof(ModelScene3DBasicAnimation)),
        XmlArrayItem("RotateAnimation", typeof(ModelScene3DRotateAnimation)), XmlArrayItem("TranslateAnimation", typeof(ModelScene3DTranslateAnimation))]
    public List<ModelScene3DAnimation> m_animations;

    /// <summary>
    /// XmlSerializer calls ShouldSerialize methods named after a member, so these three keep a null
    /// flag out of the output entirely instead of writing a nil element for it.
    /// </summary>
    public bool ShouldSerializem_isVisible()
    {
        return m_isVisible != null;
    }
    public bool ShouldSerializem_isNotDelete()
    {
        return m_isNotDelete != null;
    }
    public bool ShouldSerializem_isMasked()
    {
        return m_isMasked != null;
    }
    /// <summary>
    /// Bound scene object; it may stay null until GetGameObject finds it by name.
    /// </summary>
    private GameObject m_objectToUpdate;
    private Object3DElementEditor m_linkedObject3DElementEditor;
    private bool m_isTemporarySwMaterialObject = false;
    /// <summary>
    /// Guards CheckDelete so the object is deactivated at most once per instance; the copy
    /// constructor passes the current value on.
    /// </summary>
    private bool _firstTime = true;

    public ModelScene3DObject() { }

    public ModelScene3DObject(GameObject obj)
    {
        m_objectToUpdate = obj;
        SetObjectFullNameAndHashName(Utils.GetRecursiveNamePath(m_objectToUpdate));
    }

    public ModelScene3DObject(GameObject obj, string objectFullName)
    {
        m_objectToUpdate = obj;
        SetObjectFullNameAndHashName(objectFullName);
    }

    /// <summary>
    /// Copies name, hash and flags, and shares the same bound GameObject reference. The copy also
    /// inherits the first-time state of CheckDelete, so if the source has already hidden its
    /// object, the copy will not hide it again.
    /// </summary>
    public ModelScene3DObject(ModelScene3DObject toCopy)
    {
        m_objectName = toCopy.m_objectName;
        m_hashName = toCopy.m_hashName;

        m_isVisible = toCopy.m_isVisible;
        m_isMasked = toCopy.m_isMasked;
        m_isNotDelete = toCopy.m_isNotDelete;

        m_objectToUpdate = toCopy.m_objectToUpdate;
        _firstTime = toCopy._firstTime;
        m_isTemporarySwMaterialObject = toCopy.m_isTemporarySwMaterialObject;
    }
    public bool IsTemporarySwMaterialObject
    {
        get { return m_isTemporarySwMaterialObject; }
    }

    /// <summary>
    /// Looks up the object by its stored path only when nothing is bound yet; a failed lookup
    /// leaves the field null, so a later call tries again.
    /// </summary>
    private void FindObjectToUpdate()
    {
        if (m_objectToUpdate == null)
        {
            m_objectToUpdate = Utils.FindObjectInSceneByName(m_objectName);
        }
    }

    public void CheckDelete()
    {
        // For a bool?, == false holds only for an explicit false, not for null. GetGameObject runs
        // before m_objectToUpdate is used, so an object that is not yet bound is first looked up
        // by name.
        if (m_isNotDelete == false && GetGameObject() != null && _firstTime)
        {
            m_objectToUpdate.SetActive(false);
            _firstTime = false;
        }
    }

    public void SetGameObject(GameObject objectToSet)
    {
        m_objectToUpdate = objectToSet;
    }

    /// <summary>
    /// Returns the bound object, or else tries a lookup by m_objectName and caches any hit; returns
    /// null when nothing matches.
    /// </summary>
    public GameObject GetGameObject()
    {
        if (m_objectToUpdate != null)
        {
            return m_objectToUpdate;
        }
        FindObjectToUpdate();
        if (m_objectToUpdate != null)
        {
            return m_objectToUpdate;
        }

        return null;
    }

    public Object3DElementEditor LinkedObject3DElementEditor
    {
        get { return m_linkedObject3DElementEditor; }
        set { m_linkedObject3DElementEditor = value; }
    }

    /// <summary>
    /// Name and hash are set together so the hash reflects the current name; assigning m_objectName
    /// directly leaves m_hashName stale until SetHashName is called.
    /// </summary>
    public void SetObjectFullNameAndHashName(string fullObjectName)
    {
        m_objectName = fullObjectName;

        SetHashName();
    }

    public void SetHashName()
    {
        // The ruler animation fills m_hashNameSecondObject with the same Animator.StringToHash, so
        // the same path gives the same int in both places.
        m_hashName = Animator.StringToHash(m_objectName);

    }

    public void SetSolidworksMatTemporaryObject(bool isTemporary = true)
    {
        m_isTemporarySwMaterialObject = isTemporary;
    }

    /// <summary>
    /// This function compares the component with another object passed as a parameter. 
    /// Returns true if they are exactly the same in all aspects, false if they differ in any aspect.
    /// </summary>
	/// <param name="objectToCompare"> ModelScene3DObject which will be compared to the object performing the code. 
	/// <returns>
	/// Bool which will be true if the objects are equal or false if any aspect differs.
    public bool Compare3DObject(ModelScene3DObject objectToCompare)
    {
        // Nullable comparison: null equals only null, so a flag set to false differs from an unset
        // flag. The identity fields m_id, m_objectName and m_hashName take no part in the result.
        if (objectToCompare.m_isNotDelete != m_isNotDelete
            || objectToCompare.m_isVisible != m_isVisible
            || objectToCompare.m_isMasked != m_isMasked)
        {
            return false;
        }

        // When this instance has animations, the other must have a list of the same count; when
        // this instance has none, the other's list is not inspected.
        if (objectToCompare != null)
        {
            if (!(m_animations == null))
            {
                if (objectToCompare.m_animations == null || objectToCompare.m_animations.Count != m_animations.Count)
                {
                    return false;
                }
            }
        }


        #region Compare object ModelScene3DAnimation
        if (m_animations != null)
            for (int i = 0; i < m_animations.Count; i++)
            {
                // Entries are matched by index, so the same animations in a different order
                // compare unequal; a type mismatch at any index returns false at once.
                if (m_animations[i].GetType() == objectToCompare.m_animations[i].GetType())
                {
                    // Each branch casts both sides to the shared concrete type and defers to that
                    // type's CompareAnimation; a type with no branch here counts as equal once the
                    // types match.
                    if (m_animations[i] is ModelScene3DBasicAnimation)
                    {
                        if (!((ModelScene3DBasicAnimation)m_animations[i]).CompareAnimation((ModelScene3DBasicAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DRotateAnimation)
                    {
                        if (!((ModelScene3DRotateAnimation)m_animations[i]).CompareAnimation((ModelScene3DRotateAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DTranslateAnimation)
                    {
                        if (!((ModelScene3DTranslateAnimation)m_animations[i]).CompareAnimation((ModelScene3DTranslateAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DAnnotationAnimation)
                    {
                        if (!((ModelScene3DAnnotationAnimation)m_animations[i]).CompareAnimation((ModelScene3DAnnotationAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DRulerAnimation)
                    {
                        if (!((ModelScene3DRulerAnimation)m_animations[i]).CompareAnimation((ModelScene3DRulerAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DExplodedViewAnimation)
                    {
                        if (!((ModelScene3DExplodedViewAnimation)m_animations[i]).CompareAnimation((ModelScene3DExplodedViewAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DCrossSectionAnimation)
                    {
                        if (!((ModelScene3DCrossSectionAnimation)m_animations[i]).CompareAnimation((ModelScene3DCrossSectionAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }
                    else if (m_animations[i] is ModelScene3DMaterialAnimation)
                    {
                        if (!((ModelScene3DMaterialAnimation)m_animations[i]).CompareAnimation((ModelScene3DMaterialAnimation)objectToCompare.m_animations[i]))
                        {
                            return false;
                        }
                    }

                }
                else
                {
                    return false;
                }

            }
        #endregion

        return true;
    }

    /// <summary>
    /// Called with the reader on this object's start element: it steps past that depth, then
    /// handles every descendant node until the reader climbs back to the starting depth.
    /// </summary>
    public static ModelScene3DObject ParseXml(XmlReader reader)
    {
        ModelScene3DObject res = new ModelScene3DObject();
        int baseDepth = reader.Depth;

        // Pose el lector XML en el elemento ModelScene3DObject
        while (reader.Depth == baseDepth)
            reader.Read();

        // Each turn of the loop handles at most one node and then advances. Empty elements such as
        // <Name/> are skipped, so their fields keep their defaults.
        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "Id":
                        res.m_id = ParseHelper.GetValueAsString(reader);
                        break;
                    case "Name":
                        res.m_objectName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "HashName":
                        res.m_hashName = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Visible":
                        res.m_isVisible = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Delete":
                        res.m_isNotDelete = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Masked":
                        res.m_isMasked = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Animations":
                        // An Animations element only creates the list; the animation elements
                        // nested inside it come up as later nodes of this same loop and are
                        // appended. An empty <Animations/> is skipped above and leaves the list
                        // null.
                        if (res.m_animations == null)
                            res.m_animations = new List<ModelScene3DAnimation>();
                        break;
                    case "MaterialAnimation":
                        // Each animation parser consumes its own subtree and stops on that
                        // element's end tag, which the Read at the bottom of the loop then passes.
                        // Only these four animation element names are handled here; any other name
                        // goes to the warning.
                        res.m_animations.Add(ModelScene3DMaterialAnimation.ParseXml(reader));
                        break;
                    case "BasicAnimation":
                        res.m_animations.Add(ModelScene3DBasicAnimation.ParseXml(reader));
                        break;
                    case "RotateAnimation":
                        res.m_animations.Add(ModelScene3DRotateAnimation.ParseXml(reader));
                        break;
                    case "TranslateAnimation":
                        res.m_animations.Add(ModelScene3DTranslateAnimation.ParseXml(reader));
                        break;
                    default:
                        // An unknown element is logged but its subtree is not skipped, so its
                        // child elements are visited by this loop too and may log as well.
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return res;
    }
}
