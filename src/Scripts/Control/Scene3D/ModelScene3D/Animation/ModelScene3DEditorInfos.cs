/*
 * Holds the extra display data of an animation group: message text, background colour, fade, line
 * and curve points, linked media names, a reset flag and a ruler type. The class provides a copy
 * constructor, an equality check and an XML reader. Empty XML elements are skipped, so the
 * nullable points stay null unless a value is present.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class ModelScene3DEditorInfos
{
    public string m_message = "";

    /// <summary>
    /// Is the slide stay or is the page change at the end of the animation ?
    /// </summary>
    public bool m_lastTheWholeStep = true;

    /// <summary>
    /// Light grey at 0.8 alpha.
    /// </summary>
    public Color m_backgroundColor = new Color(0.94f, 0.94f, 0.94f, 0.8f);

    public bool m_fade = true;

    /// <summary>
    /// Nullable, so an unset point is distinguishable from the origin.
    /// </summary>
    public Vector3? m_lineStartPoint;

    public Vector3? m_lineEndPoint;
    //linked medias
    public List<string> m_linkedMedias;

    public bool m_resetAtEnd;
    // Curve
    public List<Vector3> m_curvePoints;
    public Vector3? m_secondLineStartPoint;

    public RulerPreview.RulerType m_rulerType;

    public ModelScene3DEditorInfos()
    {
    }

    /// <summary>
    /// The lists are copied by reference, so the copy and the original share the same
    /// m_linkedMedias and m_curvePoints instances.
    /// </summary>
    public ModelScene3DEditorInfos(ModelScene3DEditorInfos toCopy)
    {
        m_lineStartPoint = toCopy.m_lineStartPoint;
        m_lineEndPoint = toCopy.m_lineEndPoint;
        m_message = toCopy.m_message;
        m_lastTheWholeStep = toCopy.m_lastTheWholeStep;
        m_backgroundColor = toCopy.m_backgroundColor;
        m_fade = toCopy.m_fade;
        m_linkedMedias = toCopy.m_linkedMedias;
        m_resetAtEnd = toCopy.m_resetAtEnd;
        m_curvePoints = toCopy.m_curvePoints;
        m_secondLineStartPoint = toCopy.m_secondLineStartPoint;
        m_rulerType = toCopy.m_rulerType;
    }

    /// <summary>
    /// Lists compare by reference: distinct lists with equal contents give false, while an object
    /// and its copy give true. Nullable points are equal when both are null, and unequal when only
    /// one is null.
    /// </summary>
    public bool IsSameEditorInfos(ModelScene3DEditorInfos infos)
    {
        if (infos.m_lineEndPoint == m_lineEndPoint && infos.m_message == m_message && infos.m_lastTheWholeStep == m_lastTheWholeStep && infos.m_backgroundColor == m_backgroundColor && infos.m_lineStartPoint == m_lineStartPoint && infos.m_fade == m_fade && infos.m_linkedMedias == m_linkedMedias && infos.m_resetAtEnd == m_resetAtEnd && infos.m_curvePoints == m_curvePoints && infos.m_secondLineStartPoint == m_secondLineStartPoint && infos.m_rulerType == m_rulerType)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The reader must sit on the infos element. Unknown names are ignored, and an unrecognised
    /// ruler type name makes Enum.Parse throw.
    /// </summary>
    public static ModelScene3DEditorInfos ParseXml(XmlReader reader)
    {
        ModelScene3DEditorInfos modelScene3DEditorInfos = new ModelScene3DEditorInfos();

        var depth = reader.Depth;
        while (reader.Depth == depth)
            reader.Read();

        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "m_lineStartPoint":
                        modelScene3DEditorInfos.m_lineStartPoint = ParseHelper.GetValueAsNullableVector3(reader);
                        break;
                    case "m_lineEndPoint":
                        modelScene3DEditorInfos.m_lineEndPoint = ParseHelper.GetValueAsNullableVector3(reader);
                        break;
                    case "m_message":
                        modelScene3DEditorInfos.m_message = ParseHelper.GetValueAsString(reader);
                        break;
                    case "m_lastTheWholeStep":
                        modelScene3DEditorInfos.m_lastTheWholeStep = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_backgroundColor":
                        modelScene3DEditorInfos.m_backgroundColor = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "m_fade":
                        modelScene3DEditorInfos.m_fade = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_linkedMedias":
                        modelScene3DEditorInfos.m_linkedMedias = ParseHelper.GetValueAsListString(reader);
                        break;
                    case "m_resetAtEnd":
                        modelScene3DEditorInfos.m_resetAtEnd = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "m_rulerType":
                        modelScene3DEditorInfos.m_rulerType = (RulerPreview.RulerType)Enum.Parse(typeof(RulerPreview.RulerType), ParseHelper.GetValueAsString(reader));
                        break;
                    case "m_secondLineStartPoint":
                        modelScene3DEditorInfos.m_secondLineStartPoint = ParseHelper.GetValueAsNullableVector3(reader);
                        break;
                    case "m_curvePoints":
                        modelScene3DEditorInfos.m_curvePoints = ParseHelper.GetValueAsListVector3(reader);
                        break;
                    default:
                        break;
                }
            }
            reader.Read();
        }
        return modelScene3DEditorInfos;
    }

}
