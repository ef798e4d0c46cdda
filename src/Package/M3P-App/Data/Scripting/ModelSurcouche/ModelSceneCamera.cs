using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Model for scene camera settings
/// </summary>
[Serializable]
[XmlRootAttribute("Camera")] // used as root element for xml serializer in .ToXML function

public class ModelSceneCamera
{
    // index to watch
    [XmlIgnore]
    public static int m_cameraPositionIndex = -1;


    /// <summary>
    /// Null on the default camera; every later camera starts with an empty list.
    /// </summary>
    [XmlArrayAttribute("Positions")]
    [XmlArrayItemAttribute("Position")]
    public List<ModelSceneCameraPosition> m_cameraPositions;

    // modes for transition, default polaire
    public enum TransitionType
    {
        /// <summary>
        /// none means not set: TransitionTypeValue then falls back to the default camera's value.
        /// </summary>
        direct,
        polaire,
        none
    }

    // projection
    [JsonIgnore]
    [XmlIgnore]
    public ModelSceneProjection m_modelProjectionType = new ModelSceneProjection();

    // background
    [XmlElement("Background")]
    public ModelSceneBackground m_background = new ModelSceneBackground();

    // speed
    [XmlElement("Speeds")]
    public ModelSpeeds m_speeds = new ModelSpeeds();

    // limits
    [XmlElement("Limits")]
    public ModelLimits m_limits = new ModelLimits();

    // Controls
    [XmlElement("Controls")]
    public ModelSceneControls m_controls = new ModelSceneControls();

    // smooth drag in smart track mode
    [XmlElement("SmoothDrag")]
    public float m_smoothDragMovement = 1.0f;

    // time betweet two positions in slideshow
    [XmlElement("SlideShowTime")]
    public float m_slideShowTime = 10f;

    /// <summary>
    /// Null on non-default cameras, so ShouldSerializem_autoCameraRotation leaves the element out.
    /// The method name must follow the field name.
    /// </summary>
    [XmlElement("AutoCameraRotation")]
    public bool? m_autoCameraRotation = false;

    // for XML serializer, must return bool to tell if it must serialize or not variable
    public bool ShouldSerializem_autoCameraRotation()
    {
        return m_autoCameraRotation != null;
    }

    // transition type, default is polaire
    [JsonIgnore]
    [XmlIgnore]
    public TransitionType m_transitionType = TransitionType.polaire;

    // state when model is initially read, no null value allowed
    private static ModelSceneCamera defaultState = null;

    // behaviors to be accomplished by the camera, such as camera configuration (projection, background...) and initial limits/speeds/controls
    //--------------------------------------------------------------------------------------
    // getters returning default state if no current state
    public ModelSpeeds Speeds
    {
        // A null field means the value comes from the first camera. These getters need that
        // default camera to exist while any field is null.
        get { return m_speeds ?? defaultState.m_speeds; }
    }

    //--------------------------------------------------------------------------------------
    public ModelLimits Limits
    {
        get { return m_limits ?? defaultState.m_limits; }
    }

    //--------------------------------------------------------------------------------------
    public TransitionType TransitionTypeValue
    {
        get
        {
            if (m_transitionType == TransitionType.none)
            {
                // m_transitionType is ignored by both serializers, so only the default camera set
                // up by the constructor carries a real value, polaire.
                return defaultState != null ? defaultState.m_transitionType : TransitionType.none;
            }
            else
            {
                return m_transitionType;
            }
        }
    }

    //--------------------------------------------------------------------------------------
    public ModelSceneProjection ModelProjectionType
    {
        get { return m_modelProjectionType ?? defaultState.m_modelProjectionType; }
    }

    //--------------------------------------------------------------------------------------
    public ModelSceneBackground Background
    {
        get { return m_background ?? defaultState?.m_background; }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Constructor. if this is first camera, initial state is set
    /// </summary>
    public ModelSceneCamera()

    {
        // Field initializers have already run at this point. For the first camera after a reset,
        // their sub-model instances become the sub-models' defaults, and the instances created
        // below copy from them.
        if (defaultState == null)
        {

            // initialisation for first object => initial state
            m_modelProjectionType = new ModelSceneProjection();

            m_background = new ModelSceneBackground();

            m_speeds = new ModelSpeeds();

            m_limits = new ModelLimits();

            m_controls = new ModelSceneControls();

            m_transitionType = TransitionType.polaire;

            defaultState = this;
        }
        else
        {

            // Later cameras hold -1, null or none as not set and read through the getters to the
            // default camera. The instances built by the initializers are dropped.
            m_smoothDragMovement = -1;
            m_slideShowTime = -1;
            m_autoCameraRotation = null;
            m_transitionType = TransitionType.none;
            m_cameraPositions = new List<ModelSceneCameraPosition>();

            //   initialisation of camera with null values, except for camera positions
            m_modelProjectionType = null;

            m_background = null;

            m_speeds = null;

            m_limits = null;

            m_controls = null;
        }
    }

    //--------------------------------------------------------------------------------------
    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="toCopy">Model to copy</param>

    public ModelSceneCamera(ModelSceneCamera toCopy)
    {
        m_modelProjectionType = toCopy.m_modelProjectionType != null
            ? new ModelSceneProjection(toCopy.m_modelProjectionType)
            : null;
        // Each sub-model is deep-copied so edits do not reach the source. Copying the background
        // also builds the background canvas.
        m_background = toCopy.m_background != null ? new ModelSceneBackground(toCopy.m_background) : null;
        m_speeds = toCopy.m_speeds != null ? new ModelSpeeds(toCopy.m_speeds) : null;
        m_limits = toCopy.m_limits != null ? new ModelLimits(toCopy.m_limits) : null;
        m_controls = toCopy.m_controls != null ? new ModelSceneControls(toCopy.m_controls) : null;

        m_smoothDragMovement = toCopy.m_smoothDragMovement;
        m_slideShowTime = toCopy.m_slideShowTime;
        m_autoCameraRotation = toCopy.m_autoCameraRotation;
        m_transitionType = toCopy.m_transitionType;

        m_cameraPositions = new List<ModelSceneCameraPosition>();
        if (toCopy.m_cameraPositions != null)
        {
            foreach (ModelSceneCameraPosition mscp in toCopy.m_cameraPositions)
            {
                m_cameraPositions.Add(new ModelSceneCameraPosition(mscp));
            }
        }


    }

    // configure the new camera
    //--------------------------------------------------------------------------------------
    public void ConfigureCamera(ref Camera camera)
    {
        ModelProjectionType.ConfigureCamera(ref camera);

        ApplyConfigBackground(ref camera);

        // reset local rotation of camera for polar transition
        if (TransitionTypeValue == TransitionType.polaire)
        {
            camera.transform.localRotation = Quaternion.identity;
        }
    }

    //--------------------------------------------------------------------------------------
    public void ApplyConfigBackground(ref Camera camera)
    {
        // In external viewer mode, a camera without its own background gets a copy of the default
        // instead of sharing it. This needs the default camera to exist.
        if (AbstractControler.IsExternalViewerMode && m_background == null)
        {
            m_background = new ModelSceneBackground(defaultState.m_background);
        }

        if (Background != null)
        {
            Background.ConfigureCamera(ref camera);
        }
    }

    //--------------------------------------------------------------------------------------

    // must be called when destroying 3d
    public static void ResetDefaultStates()
    {
        // The sub-model defaults are cleared too, so the next camera built sets all of them again.
        defaultState = null;
        ModelSceneProjection.ResetDefaultStates();
        ModelSceneBackground.ResetDefaultStates();
        ModelSpeeds.ResetDefaultStates();
        ModelLimits.ResetDefaultStates();
        ModelSceneControls.ResetDefaultStates();
    }

    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Uses a xml serializer to output the camera settings into an xml string, without the camera root element.
    /// Can be used to insert this part into a m3p document.
    /// </summary>
    /// <returns>The xml string of this part</returns>
    public string GetXMLFrags()
    {
        MemoryStream ms = new MemoryStream();
        XmlSerializer x = new XmlSerializer(typeof(ModelSceneCamera));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        // An empty prefix and namespace keep xmlns attributes off the root, so the root is written
        // exactly as <Camera> and the Replace below can strip it.
        ns.Add("", "");

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        // With this encoding XmlWriter writes a byte order mark, which StreamReader detects and
        // drops when reading back.
        settings.Encoding = System.Text.Encoding.UTF8;
        XmlWriter xmlW = XmlWriter.Create(ms, settings);

        x.Serialize(xmlW, this, ns);
        ms.Position = 0;

        string toReturn;
        using (StreamReader sr = new StreamReader(ms))
        {
            toReturn = sr.ReadToEnd();
        }

        // Remove first and last frag
        toReturn = toReturn.Replace("<Camera>", "").Replace("</Camera>", "");

        return toReturn;
    }


    /// XML Serializer does not store null fields => return only position part
    /// to be called when state is not first state in elements

    //--------------------------------------------------------------------------------------
    public void EmptyCameraParametersButPositions()
    {
        m_smoothDragMovement = -1;
        m_slideShowTime = -1;
        m_autoCameraRotation = null;
        m_transitionType = TransitionType.none;

        // A projection is kept only when its value differs from the default 24. For example, 30 is
        // kept and 24 is dropped.
        if (m_modelProjectionType != null && m_modelProjectionType.m_value == 24f)
        {
            m_modelProjectionType = null;
        }

        m_background = null;

        m_speeds = null;

        m_limits = null;

        m_controls = null;
    }

    /// <summary>
    /// this is static method returning an xml model from given string
    /// </summary>
    /// <param name="reader"> the xml reader </param>
    /// <returns> an xml camera settings model </returns>
    public static ModelSceneCamera ParseXml(XmlReader reader)
    {
        // The first camera parsed after a reset becomes the default camera; later ones start with
        // null fields and an empty position list.
        ModelSceneCamera target = new ModelSceneCamera();
        int initdepth = reader.Depth;
        // Aller jusqu'au premier element fils si on a pas deja ete valueparser
        while (reader.Depth == initdepth)
        {
            reader.Read();
        }
        while (reader.Depth > initdepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {

                    // Nothing is read here. The loop keeps descending, so the Position children
                    // reach the case below.
                    case "Positions":
                        break;
                    case "Background":
                        target.m_background = ModelSceneBackground.ParseXml(reader);
                        break;
                    case "Speeds":
                        target.m_speeds = ModelSpeeds.ParseXml(reader);
                        break;
                    case "Limits":
                        target.m_limits = ModelLimits.ParseXml(reader);
                        break;
                    case "Controls":
                        target.m_controls = ModelSceneControls.ParseXml(reader);
                        break;
                    case "SmoothDrag":
                        target.m_smoothDragMovement = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "SlideShowTime":
                        target.m_slideShowTime = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "AutoCameraRotation":
                        target.m_autoCameraRotation = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Position":
                        // The default camera's constructor leaves this list null.
                        if (target.m_cameraPositions == null)
                        {
                            target.m_cameraPositions = new List<ModelSceneCameraPosition>();
                        }
                        target.m_cameraPositions.Add(ModelSceneCameraPosition.ParseXml(reader));
                        break;

                    default:
                        UnityEngine.Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }

            reader.Read();

        } // fin while

        return target;
    }
}
