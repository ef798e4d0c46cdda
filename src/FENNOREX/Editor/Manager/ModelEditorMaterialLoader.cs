/*
 * Builds Unity materials from a ModelEditorMaterial description by instantiating a copy of the
 * shared base material and setting shader properties, keywords, tiling, offset and render queue on
 * it. Each texture that CreateMaterial requests through LoadTexture is recorded in inLoad and
 * clears isAllLoaded. SetMaterial is the completion path for both local and server loads: it
 * assigns the texture, removes the slot from inLoad and sets isAllLoaded again once the list is
 * empty. Callers can poll isAllLoaded after CreateMaterial to know when the textures that call
 * requested have all been delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class ModelEditorMaterialLoader
{
    /// <summary>
    /// True when no texture slot is waiting for SetMaterial. CreateMaterial sets it and each
    /// LoadTexture call clears it.
    /// </summary>
    public bool isAllLoaded;

    /// <summary>
    /// Shader property names, such as "_MainTex", of textures requested but not yet delivered. The
    /// list can hold the same name twice, and SetMaterial removes one occurrence per call.
    /// </summary>
    public List<string> inLoad;

    public ModelEditorMaterialLoader()
    {
        inLoad = new List<string>();
    }

    /// <summary>
    /// Makes a flat-coloured copy of the base material from the albedo colour only, with no texture
    /// loading and no isAllLoaded tracking.
    /// </summary>
    public Material CreateColorMaterial(ModelEditorMaterial mem)
    {
        Material mat = MonoBehaviour.Instantiate(ResourcesManager.Instance.baseMaterial);
        mat.SetColor("_Color", mem.m_albedoColor);
        // Only shaders that expose _SectionColor get the section colour and have RETRACT_BACKFACES
        // disabled; other shaders keep just _Color.
        if (mat.HasProperty("_SectionColor"))
        {
            mat.SetColor("_SectionColor", mem.m_albedoColor);
            mat.DisableKeyword("RETRACT_BACKFACES");
        }
        return mat;
    }


    /// <summary>
    /// Create a new material
    /// </summary>
    /// <param name="mem">the mat characteristics</param>
    public Material CreateMaterial(ModelEditorMaterial mem)
    {
        // Starting from an empty list means only textures requested by this call are tracked.
        // isAllLoaded is set true next and drops back to false if any LoadTexture runs.
        inLoad = new List<string>();

        Material mat = MonoBehaviour.Instantiate(ResourcesManager.Instance.baseMaterial);
        isAllLoaded = true;

        // Maps the mode name to the numeric _Mode value: Opaque 0, Cutout 1, Fade 2, Transparent
        // 3. A null, "-666" or unknown name leaves _Mode as in the base material, and only this
        // float is written here.
        if (mem.m_renderingMode != null && mem.m_renderingMode != "-666")
        {
            switch (mem.m_renderingMode)
            {
                case "Opaque":
		    mat.SetFloat("_Mode", 0);
		    break;
                case "Cutout":
		    mat.SetFloat("_Mode", 1);
		    break;
                case "Fade":
		    mat.SetFloat("_Mode", 2);
		    break;
                case "Transparent":
		    mat.SetFloat("_Mode", 3);
                    break;
            }
        }

        mat.name = "ChangedColor";
        mat.SetColor("_Color", mem.m_albedoColor);
        if (mat.HasProperty("_SectionColor"))
        {
            mat.SetColor("_SectionColor", mem.m_albedoColor);
            mat.DisableKeyword("RETRACT_BACKFACES");
        }

        // A texture name that is null, empty or "-666" skips loading for that slot; the other
        // texture blocks below use the same three checks.
        if (mem.m_albedoTextureName != null && mem.m_albedoTextureName != string.Empty && mem.m_albedoTextureName != "-666")
        {

            LoadTexture(mat, "_MainTex", mem.m_albedoTextureName);
        }
        // Written after the albedo request, so it replaces a texture that request already set on
        // _MainTex.
        if (mem.m_matTexture != null)
        {
            mat.SetTexture("_MainTex", mem.m_matTexture);
        }

        // With a metallic map, the _METALLICGLOSSMAP keyword is enabled and the scalar metallic
        // and smoothness values are ignored. Without one, _Metallic comes from m_metallicValue or
        // falls back to 0.309, and _Glossiness is set only when a value other than -666 is given.
        if (mem.m_metallicTextureName != null && mem.m_metallicTextureName != string.Empty && mem.m_metallicTextureName != "-666")
        {

            LoadTexture(mat, "_MetallicGlossMap", mem.m_metallicTextureName);
            mat.EnableKeyword("_METALLICGLOSSMAP");
        }
        else
        {
            if (mem.m_metallicValue != null && mem.m_metallicValue != -666)
                mat.SetFloat("_Metallic", mem.m_metallicValue.Value);
            else
                mat.SetFloat("_Metallic", 0.309f);

            if (mem.m_SmoothnessValue != null && mem.m_SmoothnessValue != -666)
                mat.SetFloat("_Glossiness", mem.m_SmoothnessValue.Value);
        }

        if (mem.m_NormalTextureName != null && mem.m_NormalTextureName != string.Empty && mem.m_NormalTextureName != "-666")
        {
            // When no normal strength is given, the base material's current _BumpScale is kept.
            mat.SetFloat("_BumpScale", mem.m_NormalValue ?? mat.GetFloat("_BumpScale"));

            LoadTexture(mat, "_BumpMap", mem.m_NormalTextureName);
            mat.EnableKeyword("_NORMALMAP");
        }

        if (mem.m_HeightTextureName != null && mem.m_HeightTextureName != string.Empty && mem.m_HeightTextureName != "-666")
        {
            mat.EnableKeyword("_PARALLAXMAP");
            LoadTexture(mat, "_ParallaxMap", mem.m_HeightTextureName);
            mat.SetFloat("_Parallax", mem.m_HeightValue.Value);
            mat.EnableKeyword("_PARALLAXMAP");
        }

        if (mem.m_OcclusionTextureName != null && mem.m_OcclusionTextureName != string.Empty && mem.m_OcclusionTextureName != "-666")
        {
            mat.SetFloat("_OcclusionStrength", mem.m_OcclusionValue.Value);

            LoadTexture(mat, "_OcclusionMap", mem.m_OcclusionTextureName);
        }

        if (!string.IsNullOrEmpty(mem.m_EmissionTextureName) && mem.m_EmissionTextureName != "-666")
        {
            LoadTexture(mat, "_EmissionMap", mem.m_EmissionTextureName);
        }

        // An emission colour with all four components at -666 leaves emission black. The _EMISSION
        // keyword is enabled in both cases.
        if (mem.m_EmissionColor != new Color(-666, -666, -666, -666))
        {
            mat.SetColor("_EmissionColor", mem.m_EmissionColor);
        }
        else
        {
            mat.SetColor("_EmissionColor", Color.black);
        }
        mat.EnableKeyword("_EMISSION");



        // Tiling and offset apply to _MainTex only. A vector of (-666, -666) keeps the base
        // material's value, and the same holds for a render queue of -666.
        if (mem.m_tiling != new Vector2(-666, -666))
        {
            mat.SetTextureScale("_MainTex", mem.m_tiling);
        }

        if (mem.m_offset != new Vector2(-666, -666))
        {
            mat.SetTextureOffset("_MainTex", mem.m_offset);
        }

        if (mem.m_renderQueue != -666)
        {
            mat.renderQueue = mem.m_renderQueue;
        }


        return mat;
    }

    /// <summary>
    /// Load a texture on server or local depending if local file already exist
    /// </summary>
    private void LoadTexture(Material mat, string textureType, string textureName)
    {
        // The slot is registered before the load starts, so a local load that calls SetMaterial at
        // once clears it again straight away.
        isAllLoaded = false;
        inLoad.Add(textureType);
        // Looks under the platform's streaming assets path in Textures/MaterialTextures. If the
        // file is there, it is loaded and applied immediately. Otherwise the server request is
        // given SetMaterial as its callback.
        if (System.IO.File.Exists(Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/MaterialTextures/" + textureName))
        {
            SetMaterial(mat, textureType, ResourcesManager.Instance.LoadTexture(textureName));
        }
        else
        {
            ResourcesManager.Instance.LoadTextureFromM3PServer(mat, textureType, textureName, this.SetMaterial);
        }
    }

    /// <summary>
    /// Completion callback for one texture slot. A null texture is not assigned but still removes
    /// the slot from inLoad, so isAllLoaded can still become true.
    /// </summary>
    public void SetMaterial(Material mat, string textureType, Texture texture)
    {
        if (texture != null)
        {
            mat.SetTexture(textureType, texture);
        }
        if (inLoad.Contains(textureType))
        {
            inLoad.Remove(textureType);
        }
        if (inLoad.Count == 0)
        {
            isAllLoaded = true;
        }
    }
}
