using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// model class for a scene projection
/// </summary>

[Serializable]
// no serialization here because this class is in a camera class only
public class ModelSceneProjection
{
    // projection enum
    public enum ProjectionType
    {
        /// <summary>
        /// This is the value m_projectionType takes by default, because that field has no
        /// initializer.
        /// </summary>
        perspective,
        orthographique
    }

    // projection type of scene
    [JsonIgnore]
    [XmlIgnore]
    public ProjectionType m_projectionType;

    // state when model is initially read, no null value allowed
    private static ModelSceneProjection defaultState = null;

    // value for projection type, 24 by default for perspective
    [JsonIgnore]
    [XmlIgnore]
    public float m_value = 24f;


    //-----------------------------------------------------------------
    /// <summary>
    /// Default constructor
    /// </summary>
    public ModelSceneProjection()
    {

        // The first instance after a reset becomes the default, and later instances copy its type
        // and value.
        if (defaultState == null)
        {
            defaultState = this;
        }
        else
        {
            m_projectionType = defaultState.m_projectionType;
            m_value = defaultState.m_value;
        }
    }

    //-----------------------------------------------------------------
    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="toCopy"></param>
    public ModelSceneProjection(ModelSceneProjection toCopy)
    {
        m_projectionType = toCopy.m_projectionType;
        m_value = toCopy.m_value;
    }

    //-----------------------------------------------------------------
    public void ConfigureCamera(ref Camera cam)
    {
        // m_value is the orthographic size when orthographic, otherwise the vertical field of view
        // in degrees. The default 24 gives a 24 degree view.
        cam.orthographic = (m_projectionType == ProjectionType.orthographique);

        if (cam.orthographic)
        {
            cam.orthographicSize = m_value;
        }
        else
        {
            cam.fieldOfView = m_value;
        }
    }

    //-----------------------------------------------------------------
    public static void ResetDefaultStates()
    {
        defaultState = null;
    }

    //-----------------------------------------------------------------
    /// <summary>
    /// Return a ModelSceneProjection class from a xml reader
    /// </summary>
    /// <param name="reader"> xml reader source</param>
    /// <returns> a camera projection model object</returns>
    public static ModelSceneProjection ParseXml(XmlReader reader)
    {
        ModelSceneProjection target = new ModelSceneProjection();
        int initdepth = reader.Depth;
        // Aller jusqu'au premier element fils si on a pas deja ete valueparser
        while (reader.Depth == initdepth)
        {
            reader.Read();
        }
        while (reader.Depth > initdepth)
        {
            // Traitement des elements fils 
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    // No child is read here, so every child element is logged and the result keeps
                    // its constructor values.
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
