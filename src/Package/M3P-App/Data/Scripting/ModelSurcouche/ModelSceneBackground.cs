/*
 * Stores one scene background (a flat color, a skybox image name, a fixed-skybox flag and two
 * gradient colors) and draws it as a full-screen image on a screen-space-camera canvas set just
 * inside the camera's far clip plane. ConfigureCamera and the copy constructor both go through
 * UpdateFixedBackgroundImage. It builds the canvas and image when they are missing, then either
 * loads the named skybox image and passes it to SetFixedBackgroundImage as a callback, or calls
 * that method at once. SetFixedBackgroundImage picks two colors and writes a gradient texture onto
 * the image's material. The canvas, image and default-state fields are static, so every instance
 * draws into the same objects, and the first instance built after ResetDefaultStates becomes the
 * template that later parameterless constructions copy.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  model class for a scene background
/// </summary>
[Serializable]
public class ModelSceneBackground
{
    // XML serialization class used by ModelSceneCamera

    [XmlElement("BackgroundColor")]
    public Color m_backgroundColor = new Color(0.94509804f, 0.94509804f, 0.94509804f); // Default (f1f1f1)

    /// <summary>
    /// Name of the skybox image. An empty string means no image is loaded, and "", "Degrade11" and
    /// "Degrade13" all fall back to the default gradient colors.
    /// </summary>
    [XmlElement("Skybox")]
    public string m_skybox = "";

    /// <summary>
    /// Nullable so that XmlSerializer, through the ShouldSerialize pattern below, writes this
    /// element only when a value has been set.
    /// </summary>
    [XmlElement("FixedSkybox")]
    public bool? m_fixedSkybox;

    // for XML serializer, must return true if it must serialize or not this parameter
    public bool ShouldSerializem_fixedSkybox()
    {
        return m_fixedSkybox != null;
    }
    /// <summary>
    /// When both gradient colors are still (0,0,0,0), SetFixedBackgroundImage treats them as unset.
    /// It then replaces them with defaults or with colors sampled from the skybox image.
    /// </summary>
    [XmlElement("GradientColor1")]
    public Color m_gradientColor1;

    [XmlElement("GradientColor2")]
    public Color m_gradientColor2;

    // state when model is initially read, no null value allowed
    [JsonIgnore]
    private static ModelSceneBackground defaultState = null;

    // gameobject displaying backgroundsphere
    [JsonIgnore]
    private static GameObject BackGroundSphere;

    // when editing fixed background and gradient color, needs subscription to FarClipPlaneSethasbeenChanged
    [JsonIgnore]
    private static GameObject _flatBackground;


    // gameobjet on which an image is set and then added to the flatbackground as a child
    [JsonIgnore]
    private static GameObject _imageGO;

    // default gradients, to restore initial skybox or gradient colors
    [JsonIgnore]
    private Color _defaultColor1 = My3DplayerManager.Instance.DefaultMainGradientBackgroundColor;

    /// <summary>
    /// Both default colors are read from the player manager each time an instance is constructed,
    /// including inside ParseXml, so that manager must already be available.
    /// </summary>
    [JsonIgnore]
    private Color _defaultColor2 = My3DplayerManager.Instance.DefaultSecondaryGradientBackgroundColor;

    //----------------------------------------------------------

    /// <summary>
    ///  constructor.
    /// </summary>
    public ModelSceneBackground()
    {
        // The first instance since the last reset keeps its initializer values and becomes the
        // template. Because ParseXml writes into the instance it creates, values parsed into the
        // template are copied by every later parameterless construction.
        if (defaultState == null)
        {
            defaultState = this;
        }
        else
        {
            m_backgroundColor = defaultState.m_backgroundColor;
            m_skybox = defaultState.m_skybox;
            m_fixedSkybox = defaultState.m_fixedSkybox;
            m_gradientColor1 = defaultState.m_gradientColor1;
            m_gradientColor2 = defaultState.m_gradientColor2;
        }
    }

    //----------------------------------------------------------
    /// <summary>
    ///  copy constructor
    /// </summary>
    public ModelSceneBackground(ModelSceneBackground toCopy)
    {
        // Besides copying the five serialized fields, this rebuilds the shared on-screen
        // background from the copy, so copying has a visible effect.
        m_backgroundColor = toCopy.m_backgroundColor;
        m_skybox = toCopy.m_skybox;
        m_fixedSkybox = toCopy.m_fixedSkybox;
        m_gradientColor1 = toCopy.m_gradientColor1;
        m_gradientColor2 = toCopy.m_gradientColor2;
        UpdateFixedBackgroundImage();
    }

    //----------------------------------------------------------
    public void ConfigureCamera(ref Camera cam)
    {
        ApplyFixedBackground(ref cam);
    }

    //---------------------------------------------------------------------------------
    private void ApplyFixedBackground(ref Camera cam)
    {
        if (_flatBackground == null)
        {
            InstantiateFlatBackground();
        }

        // Keeps the canvas distance in step with later far-clip-plane changes.
        // UpdateFixedBackgroundImage, called next, subscribes again at its end.
        CommonCallbacks.SubscribeFarClipPlaneSettingHasBeenChanged(FarClipPlaneHasBeenChanged, true);

        UpdateFixedBackgroundImage();
    }

    //------------------------------------------------------------
    private void InstantiateFlatBackground()
    {
        // ScreenSpaceCamera mode renders the canvas as a plane at planeDistance in front of the
        // main camera, so the image sits behind scene geometry instead of over it.
        _flatBackground = new GameObject();
        _flatBackground.name = "FlatBackground";
        Canvas canvas = _flatBackground.AddComponent<UnityEngine.Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = CameraManager.Instance.GetMainCameraComponentCamera();
        // For example, a far plane of 1000 gives a distance of 900. After a far-plane change,
        // FarClipPlaneHasBeenChanged uses 0.99 × far instead, which gives 990.
        canvas.planeDistance = CameraManager.Instance.GetMainCameraComponentCamera().farClipPlane - 100f;

        CameraManager.Instance.flatBackground = _flatBackground.GetComponent<Canvas>();

        InstantiateBackgroundImage();
    }

    //------------------------------------------------------------
    /// <summary>
    ///  Instantiate image containing background 
    /// </summary>
    private void InstantiateBackgroundImage()
    {
        // The image is parented to the shared canvas. Anchors from 0 to 1 with zero offsets
        // stretch its rect to fill the canvas, and the local transform reset clears whatever
        // parenting left.
        _imageGO = new GameObject();
        _imageGO.name = "ImageBackground";
        _imageGO.transform.SetParent(_flatBackground.transform);

        Image image = _imageGO.AddComponent<Image>();

        // Each call creates a new material. The shader must be present at runtime for Shader.Find
        // to locate it.
        Material someMaterial = new Material(Shader.Find("Unlit/UnlitShaderForBackground"));
        image.material = someMaterial;

        RectTransform rectTransform = _imageGO.GetComponent<RectTransform>();

        rectTransform.anchoredPosition = new Vector2(1f, 1f);
        rectTransform.anchorMin = new Vector2(0f, 0f);
        rectTransform.anchorMax = new Vector2(1f, 1f);
        rectTransform.offsetMin = new Vector2(0f, 0f);
        rectTransform.offsetMax = new Vector2(0f, 0f);
        rectTransform.localScale = new Vector3(1, 1, 1);
        rectTransform.localPosition = new Vector3(0, 0, 0);
        rectTransform.localRotation = Quaternion.identity;
    }

    //-------------------------------------------------------------
    private void SetFixedBackgroundImage(Texture2D texture2D = null)
    {
        // Always ends with exactly two colors. In external viewer mode the player manager's colors
        // are used: its gradient as it is, or its second color twice for a solid fill.
        Color[] colors;
        if (AbstractControler.IsExternalViewerMode)
        {
            if (My3DplayerManager.Instance.IsGradientBackgroundColor)
            {
                colors = My3DplayerManager.Instance.GradientBackgroundColor;
            }
            else
            {
                colors = new[] { My3DplayerManager.Instance.GradientBackgroundColor[1], My3DplayerManager.Instance.GradientBackgroundColor[1] };
            }
        }
        else
        {
            // Unset colors are filled here and written back to the model, so the next call takes
            // the stored-colors branch.
            if (m_gradientColor1 == new Color(0f, 0f, 0f, 0f) && m_gradientColor2 == new Color(0f, 0f, 0f, 0f))
            {
                if (m_skybox == "" || m_skybox == "Degrade11" || m_skybox == "Degrade13")
                {
                    m_gradientColor1 = _defaultColor1;
                    m_gradientColor2 = _defaultColor2;
                    colors = new[] { m_gradientColor1, m_gradientColor2 };
                }
                else
                {
                    // Reached only with a non-empty skybox name, which UpdateFixedBackgroundImage
                    // loads before calling here, so texture2D comes from that load. The two colors
                    // asked for fill the two gradient slots.
                    colors = Utils.GetMostPresentColorsOnTexture(texture2D, 0.2f, 2);
                    m_gradientColor1 = colors[0];
                    m_gradientColor2 = colors[1];
                }
            }
            else
            {
                if (My3DplayerManager.Instance.IsGradientBackgroundColor)
                {
                    colors = new[] { m_gradientColor1, m_gradientColor2 };
                }
                else
                {
                    // With gradient mode off, the first color is repeated, so the texture is one
                    // solid color.
                    colors = new[] { m_gradientColor1, m_gradientColor1 };
                }
            }
        }


        Texture2D someTexture = Utils.CreateColorGradientTexture(colors, true, TextureWrapMode.Clamp, FilterMode.Point, false, false);
        // This method may run later as a load callback, so the image is checked again and rebuilt
        // if it is missing.
        if (_imageGO == null)
        {
            InstantiateBackgroundImage();
        }
        _imageGO.GetComponent<Image>().material.mainTexture = someTexture;
        // Tells the UI graphic to re-apply its material now that the texture has been replaced.
        _imageGO.GetComponent<Image>().SetMaterialDirty();
    }

    //------------------------------------------------------------
    private void UpdateFixedBackgroundImage()
    {
        // Builds the canvas and image when missing, so this works both from the copy constructor
        // and from ConfigureCamera.
        if (_flatBackground == null)
        {
            InstantiateFlatBackground();
        }

        if (_imageGO == null)
        {
            InstantiateBackgroundImage();
        }

        // With a skybox name, the image is fetched from the "CubeMapsIcons" group and the
        // background updates when SetFixedBackgroundImage receives it. With no name, the gradient
        // is drawn immediately from stored or default colors.
        if (m_skybox != "")
        {
            ResourcesManager.Instance.LoadImageFromM3PServer(m_skybox, "CubeMapsIcons", SetFixedBackgroundImage);
        }
        else
        {
            SetFixedBackgroundImage();
        }

        CommonCallbacks.SubscribeFarClipPlaneSettingHasBeenChanged(FarClipPlaneHasBeenChanged, true);
    }

    //------------------------------------------------------------
    private void FarClipPlaneHasBeenChanged(Camera camera)
    {
        if (_flatBackground != null && _flatBackground.GetComponent<Canvas>() != null)
        {
            // Keeps the canvas at 99% of the new far plane, for example 500 becomes 495, so it
            // stays inside the view frustum.
            _flatBackground.GetComponent<Canvas>().planeDistance = camera.farClipPlane * 0.99f; // must keep this value, don't know why
        }
    }

    /// <summary>
    ///  Sets the current skybox to display given the cube map
    /// </summary>
    /// <param name="cm"> the cube map to apply as skybox </param>
    private void SetCubeMapToRenderSettingSkyBox(Cubemap cm)
    {
        // A null cube map is ignored. With no render-settings skybox yet, a base material is
        // loaded from Resources onto the main camera's Skybox component, which must exist, and
        // made the global skybox before the cube map goes into its "_Tex" slot.
        if (cm != null)
        {
            if (RenderSettings.skybox == null)
            {
                Skybox skybox = Camera.main.gameObject.GetComponent<Skybox>();
                skybox.material = Resources.Load<Material>("DONOTDELETE/DONOTDELETE_VoidSkybox");
                skybox.material.name = m_skybox;
                RenderSettings.skybox = skybox.material;

                CameraManager.Instance.InitSkyboxMaterial(skybox.material);
            }

            RenderSettings.skybox.SetTexture("_Tex", cm);

            ApplyRenderSetting();

            // refresh reflection probe
            ResourcesManager.Instance.StartCoroutine(RefreshReflectionProbeCoroutine());
        }
    }

    //-------------------------------
    private System.Collections.IEnumerator RefreshReflectionProbeCoroutine()
    {
        // Waits for two end-of-frame points so the new skybox has been rendered before the
        // reflection probe refresh and camera unfreeze. The coroutine runs on ResourcesManager
        // because this plain class cannot start one.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        AbstractControler.AbstractInstance.RefreshReflectionProb();

        CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
    }

    /// <summary>
    /// Apply settings to the rendering settings
    /// </summary>
    private void ApplyRenderSetting()
    {
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        DynamicGI.UpdateEnvironment();
    }

    private void UpdateSizeSkybox()
    {
        if (BackGroundSphere != null)
        {
            // The sphere is scaled to 80 times the main camera's far clip plane.
            BackGroundSphere.transform.localScale = Vector3.one * Camera.main.farClipPlane * 80f;
        }
    }

    /// <summary>
    ///  applies the given background color
    /// </summary>
    /// <param name="colors"> color to apply </param>
    public void ApplyBackgroundColor(Color[] colors)
    {
        // Needs at least two colors and an image that has already been built. Turning the image
        // off and on again makes the UI rebuild it with the new texture, and the colors are stored
        // back for GetBackgroundColors and serialization.
        Texture2D someTexture = Utils.CreateColorGradientTexture(colors, true, TextureWrapMode.Clamp, FilterMode.Point, false, false);
        _imageGO.GetComponent<Image>().material.mainTexture = someTexture;
        _imageGO.SetActive(false);
        _imageGO.SetActive(true);
        m_gradientColor1 = colors[0];
        m_gradientColor2 = colors[1];
    }

    /// <summary>
    ///   returns an array of the background colors in use
    /// </summary>
    /// <returns> array of background colors </returns>
    public Color[] GetBackgroundColors()
    {
        return new[] { m_gradientColor1, m_gradientColor2 };
    }

    //------------------------------------------------------------------
    private void ResetSkybox(ref Camera cam)
    {
        // Clears both the camera's and the global skybox, resets ambient lighting to flat,
        // refreshes GI, then removes the sphere.
        cam.gameObject.GetComponent<Skybox>().material = null;
        RenderSettings.skybox = null;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        DynamicGI.UpdateEnvironment();

        DestroyBackgroundSphere();
    }

    //------------------------------------------------------

    // destroy the background sphere
    private void DestroyBackgroundSphere()
    {
        if (BackGroundSphere != null)
        {
            // Destroys the sphere at once rather than at frame end. The static field then compares
            // equal to null under Unity's overloaded equality.
            UnityEngine.Object.DestroyImmediate(BackGroundSphere);
        }
    }

    // must be called when destroying 3d
    public static void ResetDefaultStates()
    {
        // Clears only the template. The shared canvas and image are kept, and the next instance
        // constructed becomes the new template.
        defaultState = null;
    }

    /// <summary>
    ///  this is static method returning an xml model from given string
    /// </summary>
    /// <param name="reader"> the xml reader </param>
    /// <returns> an xml background model </returns>
    public static ModelSceneBackground ParseXml(System.Xml.XmlReader reader)
    {
        // The target starts from the template, or becomes it. The reader must sit on the
        // Background start element at depth d. The first loop moves into its children at depth
        // d+1, and the second loop stops on the closing tag back at depth d. Empty elements are
        // skipped and unknown names are only logged.
        ModelSceneBackground target = new ModelSceneBackground();
        int initdepth = reader.Depth;
        // Aller jusqu'au premier element fils si on a pas deja ete valueparser
        while (reader.Depth == initdepth)
        {
            reader.Read();
        }
        while (reader.Depth > initdepth)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {

                    case "BackgroundColor":
                        target.m_backgroundColor = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "Skybox":
                        target.m_skybox = ParseHelper.GetValueAsString(reader);
                        break;
                    case "FixedSkybox":
                        target.m_fixedSkybox = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "GradientColor1":
                        target.m_gradientColor1 = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "GradientColor2":
                        target.m_gradientColor2 = ParseHelper.GetValueAsColor(reader);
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
