using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// model class for a position, part of the ModelSceneCamera positions list
/// </summary>
[Serializable]

public class ModelSceneCameraPosition
{
    // projection type enumeration
    public enum ProjectionType
    {
        /// <summary>
        /// These names are written as text and read back with Enum.Parse, so renaming one breaks
        /// saved data.
        /// </summary>
        perspective,
        orthographique
    }

    // identifier of the position
    [XmlElement("id")]
    public string m_id = "";

    [XmlElement("Lid")]
    public string m_lId = "";


    [XmlElement("CameraPosition")]
    public Vector3 m_cameraPosition = new Vector3(0, 0, 0);

    // zoom value of the camera
    [XmlElement("CameraZoom")]
    public float m_cameraZoom;

    // name of the target/dummy where the camera is focusing
    [XmlElement("TargetName")]
    public string m_targetObjectName = "";

    // position of the target
    [XmlElement("TargetPosition")]
    public Vector3 m_targetPosition = Vector3.zero;

    // offset of the camera on the screen
    [XmlElement("Offset")]
    public Vector2 m_offset = Vector3.zero;

    // ratio of the screen where the user clicked on the app
    [XmlElement("RatioScreen")]
    public float m_ratio = -1;

    // projection mode for this camera position
    [XmlElement("ProjectionType")]
    public ProjectionType m_projectionType;

    // fov value for this camera position
    [XmlElement("FovValue")]
    public float m_fovValue = 24f;

    //-------------------------------------------------------------------------------
    public ModelSceneCameraPosition()
    {
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Copy
    /// </summary>
    /// <param name="toCopy">model to copy</param>
    public ModelSceneCameraPosition(ModelSceneCameraPosition toCopy)
    {
        m_id = toCopy.m_id;
        m_lId = toCopy.m_lId;
        m_cameraPosition = toCopy.m_cameraPosition;
        m_cameraZoom = toCopy.m_cameraZoom;
        m_targetObjectName = toCopy.m_targetObjectName;
        m_targetPosition = toCopy.m_targetPosition;
        m_offset = toCopy.m_offset;
        m_ratio = toCopy.m_ratio;
        m_projectionType = toCopy.m_projectionType;
        m_fovValue = toCopy.m_fovValue;
    }


    //-------------------------------------------------------------------------------
    /// <summary>
    /// Updates postion of the camera and target
    /// </summary>
    public void UpdateWithCameraCurrentPositionAndTarget()
    {
        m_cameraPosition = CameraManager.Instance.GetCamRelativePos();
        m_cameraZoom = CameraManager.Instance.GetCamRelativeZoom();

        m_targetPosition = CameraManager.Instance.GetTgtPos();

        // Overwrites the initial -1 with the current aspect. For example, 1920x1080 gives about
        // 1.78.
        m_ratio = Camera.main.aspect;
    }

    //-------------------------------------------------------------------------------
    public void UpdateWithCameraCurrentFovAndProjectionType()
    {
        m_projectionType = CameraManager.Instance.GetMainCameraComponentCamera().orthographic
            ? ProjectionType.orthographique
            : ProjectionType.perspective;
        // The field of view is stored even when the camera is orthographic.
        m_fovValue = CameraManager.Instance.GetMainCameraComponentCamera().fieldOfView;
    }

    // gets content from xml reader
    //-------------------------------------------------------------------------------
    public static ModelSceneCameraPosition ParseXml(System.Xml.XmlReader reader)
    {
        // Called on a non-empty Position element. Empty children keep their defaults, and unknown
        // names are logged and skipped.
        ModelSceneCameraPosition target = new ModelSceneCameraPosition();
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
                    case "id":
                        target.m_id = ParseHelper.GetValueAsString(reader);
                        break;
                    case "Lid":
                        target.m_lId = ParseHelper.GetValueAsString(reader);
                        break;
                    case "CameraPosition":
                        target.m_cameraPosition = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "CameraZoom":
                        target.m_cameraZoom = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "TargetName":
                        target.m_targetObjectName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "TargetPosition":
                        target.m_targetPosition = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "Offset":
                        target.m_offset = ParseHelper.GetValueAsVector2(reader);
                        break;
                    case "RatioScreen":
                        target.m_ratio = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "ProjectionType":
                        // Enum.Parse is case-sensitive and throws on any text other than
                        // perspective or orthographique.
                        target.m_projectionType =
                            (ProjectionType)Enum.Parse(typeof(ProjectionType),
                                ParseHelper.GetValueAsString(reader));
                        break;
                    case "FovValue":
                        target.m_fovValue = ParseHelper.GetValueAsFloat(reader);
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
