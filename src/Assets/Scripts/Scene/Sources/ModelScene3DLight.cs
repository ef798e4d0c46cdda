/*
 * Describes one scene light that can be read from XML, copied, and turned into a Unity GameObject
 * carrying a Light component. ParseXml or ApplyDefaultConfig fills the fields, LoadObject creates
 * the GameObject, and ConfigLight pushes every field onto the Light. ConfigLight also parents the
 * light under one of two lazily created roots: a static root at the origin for fixed lights, or a
 * root attached to the main camera for mobile ones. In external viewer mode all instances share
 * one static light GameObject instead of using their own m_sourceObject. Reset3DScene destroys
 * both roots and that shared object.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

[System.Serializable]
public class ModelScene3DLight : ModelScene3DSource
{
    //::::::::::::::::::::
    #region Variables
    //::::::::::::::::::::

    #region static

    /// <summary>
    /// nom du gameObject contenant toutes les lumieres de la scene
    /// </summary>
    public const string LIGHTS_NAME = "SceneLights";
    public const string LIGHTS_MOBILE_NAME = "SceneLightsMobile";


    /// <summary>
    /// These are static, so every light in the scene shares the same two roots; Reset3DScene
    /// destroys them and the getters below rebuild them on next access.
    /// </summary>
    private static GameObject m_LightsParent;
    private static GameObject m_LightsMobileParent;

    /// <summary>
    /// A single light object that every instance reuses in external viewer mode, so loading a
    /// second light reconfigures the first one rather than adding another.
    /// </summary>
    private static GameObject m_currentLightGameObject;

    public static GameObject LightsParentGameobject
    {
        get
        {
            // Unity's overloaded == also reports a destroyed object as null, so after Reset3DScene
            // this check creates a fresh root even though the field itself was never cleared.
            if (m_LightsParent == null)
            {
                m_LightsParent = new GameObject(LIGHTS_NAME);
                m_LightsParent.transform.position = Vector3.zero;
            }

            return m_LightsParent;
        }
    }

    public static GameObject LightsParentMobileGameobject
    {
        get
        {
            if (m_LightsMobileParent == null)
            {
                m_LightsMobileParent = new GameObject(LIGHTS_MOBILE_NAME);
                m_LightsMobileParent.transform.position = Vector3.zero;
                // Camera.main must exist on first access. Assigning the parent keeps the world
                // position, so the root sits at the origin at that moment and afterwards moves
                // with the camera; zeroing the local angles lines its axes up with the camera's.
                m_LightsMobileParent.transform.parent = Camera.main.transform;
                m_LightsMobileParent.transform.localEulerAngles = Vector3.zero;
            }

            return m_LightsMobileParent;
        }
    }

    #endregion

    #region config
    /// <summary>
    /// ID is used by both branches of ApplyDefaultConfig; the other constants are used only outside
    /// external viewer mode.
    /// </summary>
    public const string ID = "Light1";
    public const bool FIXED = false;
    public const float INTENSITY = 1.00f;

    public const float ROTATIONX = -6.8687744f;
    public const float ROTATIONY = 344.5714f;
    public const float ROTATIONZ = 180f;

    public const LightShadows SHADOWTYPE = LightShadows.Soft;
    #endregion

    #region light

    /// <summary>
    /// Type de lumière
    /// </summary>
    [XmlElement("Type")]
    public LightType m_lightType = LightType.Directional;
    /// <summary>
    /// Lumière fixée à la scene
    /// </summary>
    [XmlElement("Fixe")]
    public bool m_fixed;
    /// <summary>
    /// Distance d'influence à partir du centre de la lumière 
    /// </summary>
    [XmlElement("Range")]
    public float m_range = 1f;
    /// <summary>
    /// Angle de l'éclairage pour des spotlight
    /// </summary>
    [XmlElement("Angle")]
    public float m_angle = 30f;
    /// <summary>
    /// Couleurs de la lumière
    /// </summary>
    [XmlElement("Color")]
    public Color m_color = Color.white;
    /// <summary>
    /// Intensité de la lumière
    /// </summary>
    [XmlElement("Intensity")]
    public float m_intensity = 0.70f;

    /// <summary>
    /// type du rendu des ombres
    /// </summary>
    [XmlElement("ShadowType")]
    public LightShadows m_shadowType;
    /// <summary>
    /// Intensité de l'ombre
    /// </summary>
    [XmlElement("ShadowIntensity")]
    public float m_shadowIntensity = 1f;

    #endregion

    #endregion

    //::::::::::::::::::::
    #region Methodes public
    //::::::::::::::::::::

    public ModelScene3DLight()
    {
    }

    /// <summary>
    /// Overwrites the id, fixed flag, intensity, rotation, colour and shadow type; position, range,
    /// angle, light type and shadow strength keep their current values. In the external viewer the
    /// values come from My3DplayerManager, with vertical orientation as the X angle and horizontal
    /// orientation as the Y angle. The colour string gets a '#' prefix so ColorUtility reads it as
    /// HTML hex, e.g. "FFFFFF" becomes "#FFFFFF".
    /// </summary>
    public void ApplyDefaultConfig()
    {
        m_id = ID;

        if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            m_fixed = My3DplayerManager.Instance.IsFixedLight;
            m_intensity = My3DplayerManager.Instance.LightIntensity;
            m_rotation = new Vector3(My3DplayerManager.Instance.LightVerticalOrientation, My3DplayerManager.Instance.LightHorizontalOrientation, ROTATIONZ);
            ColorUtility.TryParseHtmlString("#" + My3DplayerManager.Instance.LightColor, out m_color);
            m_shadowType = LightShadows.Soft;


        }
        else
        {
            m_fixed = FIXED;
            m_intensity = INTENSITY;
            m_rotation = new Vector3(ROTATIONX, ROTATIONY, ROTATIONZ);
            m_color = Color.white;
            m_shadowType = SHADOWTYPE;
        }
    }

    /// <summary>
    /// Copies field by field. m_sourceObject is copied as a reference, so the copy points at the
    /// same GameObject, and its LoadObject outside external viewer mode returns early without
    /// creating another.
    /// </summary>
    public ModelScene3DLight(ModelScene3DLight toCopy)
    {
        m_fileName = toCopy.m_fileName;
        m_id = toCopy.m_id;
        m_defaultVisibility = toCopy.m_defaultVisibility;
        m_isInBoundingBox = toCopy.m_isInBoundingBox;

        m_parentObj = toCopy.m_parentObj;
        m_position = toCopy.m_position;
        m_rotation = toCopy.m_rotation;
        m_scale = toCopy.m_scale;
        m_sourceObject = toCopy.m_sourceObject;

        m_lightType = toCopy.m_lightType;
        m_fixed = toCopy.m_fixed;
        m_range = toCopy.m_range;
        m_angle = toCopy.m_angle;
        m_color = toCopy.m_color;
        m_intensity = toCopy.m_intensity;
        m_shadowType = toCopy.m_shadowType;
        m_shadowIntensity = toCopy.m_shadowIntensity;
    }

    public override ModelScene3DSource CreateCopy()
    {
        return new ModelScene3DLight(this);
    }

    /// <summary>
    /// In external viewer mode the shared static light object is created once and reconfigured on
    /// every call. Otherwise a light is created only if this instance has none yet, and a second
    /// call leaves the existing one untouched. Both paths end by returning false.
    /// </summary>
    public override bool LoadObject()
    {
        if (AbstractControler.IsExternalViewerMode)
        {

            if (m_currentLightGameObject == null)
            {
                m_currentLightGameObject = new GameObject(m_id);
                m_currentLightGameObject.AddComponent<Light>();
            }

            ConfigLight();
        }
        else
        {
            if (m_sourceObject != null) return false;

            m_sourceObject = new GameObject(m_id);
            m_sourceObject.AddComponent<Light>();

            ConfigLight();
        }

        return false;
    }

    /// <summary>
    /// The light is on only when the caller asks for it and the source is also visible by default,
    /// so a light hidden by default stays off. This reads m_sourceObject, which is the object
    /// LoadObject creates outside external viewer mode.
    /// </summary>
    public override void SetSrcActive(bool visible)
    {
        if (m_sourceObject.GetComponent<Light>() != null)
        {
            m_sourceObject.GetComponent<Light>().enabled = visible && m_defaultVisibility;
        }
    }

    /// <summary>
    /// Destroying a root also destroys every light parented under it. The fields are not reset, but
    /// Unity's null comparison treats the destroyed objects as null, so the lazy getters and
    /// LoadObject recreate them.
    /// </summary>
    public static void Reset3DScene()
    {
        if(m_LightsParent != null)
        {
            GameObject.DestroyImmediate(m_LightsParent);
        }

        if(m_LightsMobileParent != null)
        {
            GameObject.DestroyImmediate(m_LightsMobileParent);
        }

        if(m_currentLightGameObject != null)
        {
        GameObject.DestroyImmediate(m_currentLightGameObject);
        }
    }

    #region externalViewer

    /// <summary>
    /// Re-applies the current field values to the existing light object, e.g. after
    /// ApplyDefaultConfig has changed them; LoadObject must have run first so that there is an
    /// object to configure.
    /// </summary>
    public void ApplyConfig()
    {
        ConfigLight();
    }

    #endregion

    #endregion

    //::::::::::::::::::::
    #region Methodes private
    //::::::::::::::::::::

    /// <summary>
    /// Configuration du composant light
    /// </summary>
    private void ConfigLight()
    {
        // Picks the object to configure: the shared static object in external viewer mode,
        // otherwise this instance's own object.
        GameObject go = m_sourceObject;

        if (AbstractControler.IsExternalViewerMode)
        {
            go = m_currentLightGameObject;
        }

        // The fixed flag decides the parent. Fixed lights stay under the scene root at the origin;
        // the others hang under the camera-attached root and therefore turn with the view.
        if (m_fixed)
            go.transform.parent = LightsParentGameobject.transform;
        else
        {
            go.transform.parent = LightsParentMobileGameobject.transform;
        }

        // The position is set in world space while the rotation is relative to the parent, so a
        // mobile light keeps its place but its direction follows the camera.
        go.transform.position = m_position;
        go.transform.localRotation = Quaternion.Euler(m_rotation);

        Light light = go.GetComponent<Light>();

        light.enabled = m_defaultVisibility;
        light.type = m_lightType;
        light.range = m_range;
        light.spotAngle = m_angle;
        light.color = m_color;
        light.intensity = m_intensity;
        light.shadows = m_shadowType;
        light.shadowStrength = m_shadowIntensity;

        if (AbstractControler.IsEditorMode)
        {
            // Sets every mask bit except bit 11, so in editor mode the light ignores objects on
            // layer 11 and lights all other layers.
            light.cullingMask = ~(1 << 11);
        }
    }

    /// <summary>
    /// Reads one light element. Starting at the element's own depth, it skips the nodes at that
    /// depth, then walks every deeper node until the reader climbs back, filling fields from the
    /// non-empty elements it knows. Empty elements leave the default value, e.g. &lt;Range/&gt;
    /// keeps 1, and unknown names only log a warning.
    /// </summary>
    public static ModelScene3DLight ParseXml(XmlReader reader)
    {
        #region creation de l'objet
        ModelScene3DLight c_obj = new ModelScene3DLight();
        #endregion





        //l'objet doit etre au meme niveau que le premier nom grace au while pour ignoré l'étape precedente
        int c_rDepth = reader.Depth;
        while (reader.Depth == c_rDepth) reader.Read();

        while (reader.Depth > c_rDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {

                    #region Light

                    case "Type":
                        // Enum.Parse needs the exact name of a LightType member, such as
                        // Directional or Spot, and throws for anything else.
                        c_obj.m_lightType = (LightType)System.Enum.Parse(typeof(LightType), ParseHelper.GetValueAsString(reader));
                        break;
                    case "Fixe":
                        c_obj.m_fixed = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Range":
                        c_obj.m_range = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Angle":
                        c_obj.m_angle = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Color":
                        c_obj.m_color = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "Intensity":
                        c_obj.m_intensity = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "ShadowType":
                        c_obj.m_shadowType = (LightShadows)System.Enum.Parse(typeof(LightShadows), ParseHelper.GetValueAsString(reader));
                        break;
                    case "ShadowIntensity":
                        c_obj.m_shadowIntensity = ParseHelper.GetValueAsFloat(reader);
                        break;
                    #endregion

                    #region sources

                    case "FileName":
                        c_obj.m_fileName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "Id":
                        c_obj.m_id = ParseHelper.GetValueAsString(reader);
                        break;
                    case "DefaultVisibility":
                        c_obj.m_defaultVisibility = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "IsInBoundingBox":
                        c_obj.m_isInBoundingBox = ParseHelper.GetValueAsBool(reader);
                        break;

                    #endregion

                    #region tranforms
                    case "Parent":
                        c_obj.m_parentObj = ParseHelper.GetValueAsString(reader);
                        break;
                    case "Position":
                        c_obj.m_position = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "Rotation":
                        c_obj.m_rotation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "Scale":
                        c_obj.m_scale = ParseHelper.GetValueAsVector3(reader);
                        break;
                    #endregion

                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }

            // Advances one node per pass; once the reader reaches the closing tag at the start
            // depth, the loop stops and leaves the reader there for the caller.
            reader.Read();
        }
        return c_obj;
    }
    #endregion
}
