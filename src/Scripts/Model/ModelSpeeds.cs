/*
 * Camera speed settings read from XML. The first instance built with the parameterless constructor
 * becomes a shared default, and later instances start as copies of it until ResetDefaultStates
 * clears it. The zoom speed is static, so UpdateZoomSpeed on any instance changes the value that
 * every instance returns from GetZoomSpeed.
 */
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class ModelSpeeds
{
    const int c_nbWheelNotch = 500;

    /// <summary>
    /// Points to the first instance created, not to a copy. Later changes to that instance's
    /// fields, such as the values ParseXml assigns after construction, become the starting values
    /// for instances created afterwards.
    /// </summary>
    private static ModelSpeeds defaultState;

    [XmlElement("OrbitSpeed")] public Vector3 m_manualOrbitSpeed = new Vector3(1f, 1f, 200f);
    [XmlElement("TranslateSpeed")] public Vector3 m_manualTranslate = Vector3.one;
    [XmlElement("AutoSpeed")] public float m_autoDisplacement = 10f;
    [XmlElement("AutoRotation")] public float m_autoRotation = 2f;

    /// <summary>
    /// Static, so it is shared by all instances and is not serialized.
    /// </summary>
    private static float m_zoomSpeed = 100f;

    public ModelSpeeds() // With this I can copy it at any time
    {
        if (defaultState == null)
        {
            defaultState = this;
        }
        else
        {
            // Vector3 is a struct, so these assignments copy values. Changing this instance later
            // does not change the default.
            m_manualOrbitSpeed = defaultState.m_manualOrbitSpeed;
            m_manualTranslate = defaultState.m_manualTranslate;
            m_autoDisplacement = defaultState.m_autoDisplacement;
            m_autoRotation = defaultState.m_autoRotation;
        }
    }

    public ModelSpeeds(ModelSpeeds toCopy)
    {
        m_manualOrbitSpeed = toCopy.m_manualOrbitSpeed;
        m_manualTranslate = toCopy.m_manualTranslate;
        m_autoDisplacement = toCopy.m_autoDisplacement;
        m_autoRotation = toCopy.m_autoRotation;
    }

    public void UpdateZoomSpeed(float newDist)
    {
        float val = c_nbWheelNotch;
        // The zoom speed is newDist divided by c_nbWheelNotch, times the orbit z speed. For
        // example, newDist 50 with z 200 gives 50 / 500 * 200 = 20.
        m_zoomSpeed = newDist / val * m_manualOrbitSpeed.z;
    }

    public float GetZoomSpeed()
    {
        return m_zoomSpeed;
    }

    /// <summary>
    /// After this call, the next parameterless construction, including the one inside ParseXml,
    /// becomes the new default.
    /// </summary>
    public static void ResetDefaultStates()
    {
        defaultState = null;
    }

    public static ModelSpeeds ParseXml(XmlReader reader)
    {
        // Built through the parameterless constructor, so elements missing from the XML keep the
        // current default values, or the field initializers when this is the first instance.
        ModelSpeeds cSpeeds = new ModelSpeeds();

        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "OrbitSpeed":
                        cSpeeds.m_manualOrbitSpeed = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "TranslateSpeed":
                        cSpeeds.m_manualTranslate = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "AutoSpeed":
                        cSpeeds.m_autoDisplacement = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "AutoRotation":
                        cSpeeds.m_autoRotation = ParseHelper.GetValueAsFloat(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return cSpeeds;
    }
}
