/*
 * Describes one editor animation group: the scene elements it moves, a shared axis description,
 * timing, colour, speed and extra info. Its fields are serialized by XmlSerializer or read back by
 * the hand-written ParseXml, which delegates nested objects to their own ParseXml methods.
 * GetAnimationType resolves the effective type, falling back on the nullable actualAnimationType
 * flag when _animationType is None. The copy constructor builds new element, axis and info
 * objects. Inverse mirrors the timing for reverse playback, and UpdateLocalAxisToAllObjects fills
 * empty per-element axes from the first element or from the axis orientation.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;
using System.Xml;
using System.Collections.Generic;

[Serializable]
public class ModelScene3DEditorAnimGroup
{
    public string m_title;

    public List<ModelScene3DEditorElement> m_editorsElements;

    public ModelScene3DEditorAxe m_editorsAxe;

    public float m_duration = 2;

    public float m_delay;

    /// <summary>
    /// Defaults to yellow with zero alpha.
    /// </summary>
    public Color m_color = new Color(1f, 1f, 0f, 0f);

    /// <summary>
    /// only usefull with blink and alpha annotation animation
    /// </summary>
    public float m_speed = 1;

    [XmlElement("actualAnimationType", IsNullable = true)]
    public bool? actualAnimationType;

    /// <summary>
    /// Follows XmlSerializer's ShouldSerialize{member} convention, so the element is omitted from
    /// output whenever the value is null.
    /// </summary>
    public bool ShouldSerializeactualAnimationType()
    {
        return actualAnimationType != null;
    }

    public AnimationType _animationType = AnimationType.None;

    /// <summary>
    /// Example: with _animationType None, actualAnimationType true gives Rotation, while false or
    /// null gives Translation. Any other _animationType value is returned as is.
    /// </summary>
    public AnimationType GetAnimationType()
    {
        if (_animationType == AnimationType.None)
        {
            if (actualAnimationType == true)
            {
                return AnimationType.Rotation;
            }
            else
            {
                return AnimationType.Translation;
            }
        }
        return _animationType;
    }

    /// <summary>
    /// Reads _animationType directly. The None fallback can only yield Rotation or Translation, so
    /// the result matches what GetAnimationType would give.
    /// </summary>
    public bool IsTransparencyOrBlinkAnim()
    {
        return _animationType == AnimationType.Alpha || _animationType == AnimationType.BlinkColor;
    }

    /// <summary>
    /// Example: duration 2 and delay 1 give 3, the time this group ends relative to the step start.
    /// </summary>
    public float GetTimeAndDelay()
    {
        return m_duration + m_delay;
    }

    public ModelScene3DEditorInfos m_infos;

    /// <summary>
    /// is there a lock between this group and the group indexed by m_lockedIndexGroup which has been done between previous group. If it is not -1, it means we have already added a new group in the loaded list and shift will not be done again
    /// </summary>
    public bool m_isLocked;
    /// <summary>
    /// -1 means no locked group.
    /// </summary>
    public int m_lockedIndexGroup = -1;

    /// <summary>
    /// Allocates the list, axis and infos up front, so ParseXml can append elements and callers
    /// never find these members null.
    /// </summary>
    public ModelScene3DEditorAnimGroup()
    {
        m_editorsElements = new List<ModelScene3DEditorElement>();
        m_editorsAxe = new ModelScene3DEditorAxe();
        m_infos = new ModelScene3DEditorInfos();
    }

    /// <summary>
    /// The element list, axis and infos are fresh objects, so editing the copy's elements or axis
    /// leaves the original untouched. The copied infos still share their list references (see
    /// ModelScene3DEditorInfos).
    /// </summary>
    public ModelScene3DEditorAnimGroup(ModelScene3DEditorAnimGroup toCopy)
    {
        m_title = toCopy.m_title;

        m_duration = toCopy.m_duration;
        m_delay = toCopy.m_delay;
        m_color = toCopy.m_color;
        m_speed = toCopy.m_speed;

        actualAnimationType = toCopy.actualAnimationType;
        _animationType = toCopy._animationType;

        m_isLocked = toCopy.m_isLocked;
        m_lockedIndexGroup = toCopy.m_lockedIndexGroup;

        m_editorsElements = new List<ModelScene3DEditorElement>();
        foreach (ModelScene3DEditorElement element in toCopy.m_editorsElements)
        {
            m_editorsElements.Add(new ModelScene3DEditorElement(element));
        }

        m_editorsAxe = new ModelScene3DEditorAxe(toCopy.m_editorsAxe);

        m_infos = new ModelScene3DEditorInfos(toCopy.m_infos);
    }

    /// <summary>
    /// Each entry is whatever the element's GoRef lookup returns, kept in element order.
    /// </summary>
    public List<GameObject> GetGameObjectList()
    {
        List<GameObject> list = new List<GameObject>();

        foreach (ModelScene3DEditorElement element in m_editorsElements)
        {
            list.Add(element.GoRef);
        }

        return list;
    }

    /// <summary>
    /// Converts one world-space direction into each element's local space, so differently rotated
    /// objects all move along the same world direction.
    /// </summary>
    public void SetLocalAxisFromGlobalToAllObjects(Vector3 globalAxis)
    {
        foreach (ModelScene3DEditorElement element in m_editorsElements)
        {
            element.m_localAxis = element.GoRef.transform.InverseTransformDirection(globalAxis);
        }
    }

    public void UpdateLocalAxisToAllObjects()
    {
        // Runs only for translation groups whose axis is marked local and whose mode is one of the
        // local translation modes. An empty element list skips the loop, so index 0 is never read.
        if (GetAnimationType() == AnimationType.Translation && m_editorsAxe.m_isLocalAxis && m_editorsAxe.IsLocalTransMode())
        {
            foreach (ModelScene3DEditorElement element in m_editorsElements)
            {
                //if axe is (0,0,0) put the first object axes in the all the other elements
                if (element.m_localAxis == Vector3.zero)
                {
                    // Element 0's axis is taken to world space and then into this element's local
                    // space. If element 0 is itself zero, it is filled from m_AxisOrientation
                    // first, and every later zero element then copies element 0's new axis.
                    if (m_editorsElements[0].m_localAxis != Vector3.zero)
                    {
                        element.m_localAxis = element.GoRef.transform.InverseTransformDirection(m_editorsElements[0].GoRef.transform.TransformDirection(m_editorsElements[0].m_localAxis));
                    }
                    else
                    {
                        element.m_localAxis = element.GoRef.transform.InverseTransformDirection(m_editorsAxe.m_AxisOrientation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: total 10, duration 2, delay 3 becomes delay 5. Translation and rotation also flip
    /// the sign of the axis distance to move back. Ruler and annotation groups that last the whole
    /// step restart at delay 0 instead.
    /// </summary>
    public void Inverse(float totalDuration)
    {
        m_delay = totalDuration - m_duration - m_delay;
        switch (GetAnimationType())
        {
            case AnimationType.Translation:
            case AnimationType.Rotation:
                m_editorsAxe.m_distance = -m_editorsAxe.m_distance;
                break;
            case AnimationType.Ruler:
            case AnimationType.Annotation:
                if (m_infos.m_lastTheWholeStep)
                {
                    m_delay = 0;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Compares colour, delay, duration, title and the axis settings. Elements, speed, infos and
    /// animation type are not compared.
    /// </summary>
    public bool IsSameGroup(ModelScene3DEditorAnimGroup groupToCompare)
    {
        if (groupToCompare.m_color == m_color &&
           groupToCompare.m_delay == m_delay &&
           groupToCompare.m_duration == m_duration &&
           groupToCompare.m_title == m_title &&
           groupToCompare.m_delay == m_delay &&
           groupToCompare.m_delay == m_delay &&
           m_editorsAxe.IsSameEditorAxe(groupToCompare.m_editorsAxe))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The reader must sit on the group element. Nested objects are handed to their own ParseXml,
    /// which returns at their end tag before the outer Read moves on.
    /// </summary>
    public static ModelScene3DEditorAnimGroup ParseXml(XmlReader reader)
    {
        ModelScene3DEditorAnimGroup modelScene3DEditorAnimGroup = new ModelScene3DEditorAnimGroup();

        var depth = reader.Depth;
        while (reader.Depth == depth)
            reader.Read();

        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    // The list wrapper is skipped without consuming it, so the loop descends into
                    // its children and each ModelScene3DEditorElement is appended in file order.
                    case "m_editorsElements":
                        break;
                    case "m_title":
                        modelScene3DEditorAnimGroup.m_title = ParseHelper.GetValueAsString(reader);
                        break;
                    case "ModelScene3DEditorElement":
                        modelScene3DEditorAnimGroup.m_editorsElements.Add(ModelScene3DEditorElement.ParseXml(reader));
                        break;
                    case "m_editorsAxe":
                        modelScene3DEditorAnimGroup.m_editorsAxe = ModelScene3DEditorAxe.ParseXml(reader);
                        break;
                    case "m_duration":
                        modelScene3DEditorAnimGroup.m_duration = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "m_delay":
                        modelScene3DEditorAnimGroup.m_delay = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "m_color":
                        modelScene3DEditorAnimGroup.m_color = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "m_speed":
                        modelScene3DEditorAnimGroup.m_speed = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "m_infos":
                        modelScene3DEditorAnimGroup.m_infos = ModelScene3DEditorInfos.ParseXml(reader);
                        break;
                    case "m_isLocked":
                        modelScene3DEditorAnimGroup.m_isLocked = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_lockedIndexGroup":
                        modelScene3DEditorAnimGroup.m_lockedIndexGroup = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "actualAnimationType":
                        modelScene3DEditorAnimGroup.actualAnimationType = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "_animationType":
                        // Enum.Parse throws when the stored name is not an AnimationType member.
                        modelScene3DEditorAnimGroup._animationType = (AnimationType)Enum.Parse(typeof(AnimationType), ParseHelper.GetValueAsString(reader));
                        break;

                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return modelScene3DEditorAnimGroup;
    }
}
