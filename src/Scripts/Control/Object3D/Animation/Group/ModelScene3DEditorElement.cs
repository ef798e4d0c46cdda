/*
 * Identifies one animated scene object by a saved name plus a local axis. The name is cleaned and
 * looked up in the scene on first use of GoRef, and the result is cached. Instances come from
 * copying, from an Object3DElement, or from XML, where only the name and axis are restored.
 */
using Newtonsoft.Json;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class ModelScene3DEditorElement
{
    public string m_ElementGOName;

    /// <summary>
    /// GameObject in the scene with name m_ElementGOName, because GameObject can't be serialized
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string ElementGOName
    {
        get
        {
            // Cleans the raw name on every access. The cleaned form is what the scene lookup uses.
            return Utils.GetCleanedSpecialCharacterString(m_ElementGOName);
        }
    }

    /// <summary>
    /// GameObject in the scene, because GameObject can't be serialized
    /// </summary>
    [JsonIgnore]
    [XmlIgnore]
    public GameObject GoRef
    {
        get
        {
            // The lookup repeats while the cache compares equal to null. With Unity's overloaded
            // ==, that includes an object that has been destroyed.
            if (goRef == null)
            {
                goRef = Utils.FindObjectInSceneByName(ElementGOName);
            }
            return goRef;
        }
    }

    /// <summary>
    /// Recoding the gameobject doesn't work
    /// </summary>
    private GameObject goRef;

    /// <summary>
    /// To animate along local axis
    /// </summary>
    public Vector3 m_localAxis = Vector3.zero;

    public ModelScene3DEditorElement()
    {
    }

    public ModelScene3DEditorElement(ModelScene3DEditorElement toCopy)
    {
        m_ElementGOName = toCopy.m_ElementGOName;

        // The copy shares the cached GameObject, so it skips a lookup.
        goRef = toCopy.goRef;
        m_localAxis = toCopy.m_localAxis;
    }

    /// <summary>
    /// m_localAxis stays zero here, which lets the group's UpdateLocalAxisToAllObjects fill it
    /// later.
    /// </summary>
    public ModelScene3DEditorElement(Object3DElement objet3D)
    {
        m_ElementGOName = objet3D.GetRecursiveName();
        goRef = objet3D.GetGameObject();
    }

    /// <summary>
    /// The cache stays empty after parsing; GoRef resolves it on first access.
    /// </summary>
    public static ModelScene3DEditorElement ParseXml(XmlReader reader)
    {
        ModelScene3DEditorElement modelScene3DEditorElement = new ModelScene3DEditorElement();

        var depth = reader.Depth;
        while (reader.Depth == depth)
            reader.Read();
        
        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "m_ElementGOName":
                        modelScene3DEditorElement.m_ElementGOName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "m_localAxis":
                        modelScene3DEditorElement.m_localAxis = ParseHelper.GetValueAsVector3(reader);
                        break;
                    default:
                        break;
                }
            }
            reader.Read();

        }

        return modelScene3DEditorElement;
    }



}
