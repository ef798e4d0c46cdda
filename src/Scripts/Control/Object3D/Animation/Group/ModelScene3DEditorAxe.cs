/*
 * Holds the axis settings shared by a group's elements: translation mode, travel distance, axis
 * and orientation vectors, linked object names and local-pivot flags. The class provides a
 * field-by-field copy constructor, a local-mode test used when filling element axes, an equality
 * check over most fields, and a tolerant XML reader that ignores unknown element names.
 */
using System;
using System.Xml;
using UnityEngine;

[Serializable]
public class ModelScene3DEditorAxe
{
    public enum TranslationMode
    {
        /// <summary>
        /// Modes are written and parsed by name, so renaming a member breaks loading of saved data.
        /// </summary>
        NONSELECTED, XGLOBAL, YGLOBAL, ZGLOBAL, NONSELECTEDAXELOCAL, LOCALAXE, HIDE, NULL, XLOCAL, YLOCAL, ZLOCAL, GLOBALAXE
    };
    public TranslationMode m_transMode;

    /// <summary>
    /// Negated by the group's Inverse for translation and rotation.
    /// </summary>
    public float m_distance;

    public Vector3 m_Axis = Vector3.zero;
    public Vector3 m_LocalPosition = Vector3.zero;
    public Vector3 m_LocalOrientation = Vector3.zero;
    public Vector3 m_AxisOrientation = Vector3.zero;

    /// <summary>
    /// translation going from one object linked to another or same direction than the axis
    /// </summary>
    public bool m_isInversedWay;

    /// <summary>
    /// Starts as an empty string rather than null, so string comparisons in IsSameEditorAxe do not
    /// meet null by default.
    /// </summary>
    public string m_gameObjectLinked = String.Empty;

    /// <summary>
    /// for all elements which are linked to point local position of other object
    /// </summary>
    public Vector3 m_distancePivotLocal = Vector3.zero;

    /// <summary>
    /// Henceforth, element axe is calculate with local axe of the m_editorElements[0] column with the translation gameobject. RESPONSIBLE FOR MULTIOBJECT ROTATION
    /// </summary>
    public bool m_multiLocalPivot;
    public bool m_isLocalAxis;

    public string m_secondGameObjectLinked = String.Empty;

    public ModelScene3DEditorAxe()
    {
    }

    /// <summary>
    /// Every field is a struct, enum, bool or string, so the copy shares no mutable state with the
    /// source.
    /// </summary>
    public ModelScene3DEditorAxe(ModelScene3DEditorAxe toCopy)
    {
        m_transMode = toCopy.m_transMode;
        m_Axis = toCopy.m_Axis;
        m_LocalPosition = toCopy.m_LocalPosition;
        m_AxisOrientation = toCopy.m_AxisOrientation;
        m_LocalOrientation = toCopy.m_LocalOrientation;
        m_distance = toCopy.m_distance;
        m_gameObjectLinked = toCopy.m_gameObjectLinked;
        m_distancePivotLocal = toCopy.m_distancePivotLocal;
        m_multiLocalPivot = toCopy.m_multiLocalPivot;
        m_isLocalAxis = toCopy.m_isLocalAxis;
        m_isInversedWay = toCopy.m_isInversedWay;
        m_secondGameObjectLinked = toCopy.m_secondGameObjectLinked;
    }

    /// <summary>
    /// NONSELECTEDAXELOCAL is not counted as local; only the three per-axis local modes and
    /// LOCALAXE are.
    /// </summary>
    public bool IsLocalTransMode()
    {
        return m_transMode == TranslationMode.XLOCAL || m_transMode == TranslationMode.YLOCAL ||
            m_transMode == TranslationMode.ZLOCAL || m_transMode == TranslationMode.LOCALAXE;
    }

    /// <summary>
    /// m_isInversedWay and m_secondGameObjectLinked are left out, so axes differing only there
    /// compare equal. Unity's Vector3 == is approximate, while the float distance is compared
    /// exactly.
    /// </summary>
    public bool IsSameEditorAxe(ModelScene3DEditorAxe axeToCompare)
    {
        if (axeToCompare.m_Axis == m_Axis &&
            axeToCompare.m_AxisOrientation == m_AxisOrientation &&
            axeToCompare.m_distance == m_distance &&
            axeToCompare.m_distancePivotLocal == m_distancePivotLocal &&
            axeToCompare.m_gameObjectLinked == m_gameObjectLinked &&
            axeToCompare.m_isLocalAxis == m_isLocalAxis &&
            axeToCompare.m_LocalOrientation == m_LocalOrientation &&
            axeToCompare.m_LocalPosition == m_LocalPosition &&
            axeToCompare.m_multiLocalPivot == m_multiLocalPivot &&
            axeToCompare.m_transMode == m_transMode)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Unknown element names are silently ignored, unlike the group parser, which logs them. An
    /// unrecognised mode name makes Enum.Parse throw.
    /// </summary>
    public static ModelScene3DEditorAxe ParseXml(XmlReader reader)
    {
        ModelScene3DEditorAxe modelScene3DEditorAxe = new ModelScene3DEditorAxe();

        var depth = reader.Depth;
        while (reader.Depth == depth)
            reader.Read();

        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "m_transMode":
                        modelScene3DEditorAxe.m_transMode = (TranslationMode)Enum.Parse(typeof(TranslationMode), ParseHelper.GetValueAsString(reader));
                        break;
                    case "m_Axis":
                        modelScene3DEditorAxe.m_Axis = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "m_LocalPosition":
                        modelScene3DEditorAxe.m_LocalPosition = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "m_LocalOrientation":
                        modelScene3DEditorAxe.m_LocalOrientation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "m_AxisOrientation":
                        modelScene3DEditorAxe.m_AxisOrientation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "m_distance":
                        modelScene3DEditorAxe.m_distance = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "m_gameObjectLinked":
                        modelScene3DEditorAxe.m_gameObjectLinked = ParseHelper.GetValueAsString(reader);
                        break;
                    case "m_distancePivotLocal":
                        modelScene3DEditorAxe.m_distancePivotLocal = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "m_multiLocalPivot":
                        modelScene3DEditorAxe.m_multiLocalPivot = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_isLocalAxis":
                        modelScene3DEditorAxe.m_isLocalAxis = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_isInversedWay":
                        modelScene3DEditorAxe.m_isInversedWay = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_secondGameObjectLinked":
                        modelScene3DEditorAxe.m_secondGameObjectLinked = ParseHelper.GetValueAsString(reader);
                        break;

                    default:
                        break;
                }
            }
            reader.Read();
        }
        return modelScene3DEditorAxe;
    }

}
