using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// model class for scene control
/// scene cameraclass
/// </summary>

[Serializable]
public class ModelSceneControls
{

    // control type enum
    public enum ControlType
    {
        /// <summary>
        /// Member names are stored as text and read back with Enum.Parse, so renaming one breaks
        /// saved data.
        /// </summary>
        fps,
        orbit,
        custom
    }


    // state when model is initially read, no null value allowed
    private static ModelSceneControls defaultState = null;

    // control type (orbit 1 by default)
    [XmlElement("ControlType")]
    public ControlType m_controlType = ControlType.orbit;


    //---------------------------------------------------------------------
    public ModelSceneControls()
    {

        // The first instance after a reset becomes the default, and later instances copy its
        // control type. Because the default is held by reference, changes to it reach instances
        // built afterwards.
        if (defaultState == null)
        {
            defaultState = this;
        }
        else
        {
            m_controlType = defaultState.m_controlType;
        }
    }

    //---------------------------------------------------------------------
    public ModelSceneControls(ModelSceneControls toCopy)
    {
        m_controlType = toCopy.m_controlType;
    }

    //---------------------------------------------------------
    // must be called when destroying 3d
    public static void ResetDefaultStates()
    {
        defaultState = null;
    }

    //---------------------------------------------------------
    public static ModelSceneControls ParseXml(System.Xml.XmlReader reader)
    {
        ModelSceneControls target = new ModelSceneControls();
        int initdepth = reader.Depth;
        // Aller jusqu'au premier element fils si on a pas deja ete valueparser
        while (reader.Depth == initdepth)
        {
            reader.Read();
        }
        while (reader.Depth > initdepth)
        {
            // Traitement des elements fils 
            if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {

                    case "ControlType":
                        // Throws unless the text is exactly one of the member names.
                        target.m_controlType =
                            (ControlType)Enum.Parse(typeof(ControlType), ParseHelper.GetValueAsString(reader));
                        break;

                    default:
                        // Not error this element is not readed
                        UnityEngine.Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }

            }

            reader.Read();

        } // fin while

        return target;
    }
}
