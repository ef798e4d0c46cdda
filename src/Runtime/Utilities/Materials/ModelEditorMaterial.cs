/*
 * Describes a material that uses Unity Standard-shader property names (_MainTex, _Metallic,
 * _BumpMap and so on) as plain data, and converts it to and from live Material objects, a
 * pipe-separated string and XML. Unset values are marked with -666: strings hold "-666", numbers
 * hold -666, and colours and vectors have every component at -666. The constructors write these
 * markers, and CreateMaterial and UpdateMaterial skip them. CreateStringByMaterial writes a
 * 17-field string from a live Material, and the string constructor reads it back. CreateMaterial
 * clones ResourcesManager's base material and applies the fields that are set, loading textures by
 * name. AffectMaterial copies properties between two live materials, CreateUV projects planar UVs
 * onto a mesh, and ParseXml reads the short XML element names.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

//======================================================================================
//  Every field must be nullable to be semantically optional
// this can't be handled for basic Unity types because they are all valid values for Nulllable, like float

public class ModelEditorMaterial
{
    /// <summary>
    /// Short XML element names keep serialized materials compact. ParseXml switches on these same
    /// names, so renaming one here means renaming its case there too.
    /// </summary>
    [XmlElement("RM")]
    public string m_renderingMode;
    [XmlElement("AC")]
    public Color m_albedoColor;
    [XmlElement("AT")]
    public string m_albedoTextureName;
    [XmlElement("MT")]
    public string m_metallicTextureName;
    /// <summary>
    /// With IsNullable, XmlSerializer writes a null value as an element marked xsi:nil. Null here
    /// means "not given" and is separate from the -666 marker.
    /// </summary>
    [XmlElement("MV", IsNullable = true)]
    public float? m_metallicValue;
    [XmlElement("SV", IsNullable = true)]
    public float? m_SmoothnessValue;
    [XmlElement("NT")]
    public string m_NormalTextureName;
    [XmlElement("NV", IsNullable = true)]
    public float? m_NormalValue;
    [XmlElement("HT")]
    public string m_HeightTextureName;
    [XmlElement("HV", IsNullable = true)]
    public float? m_HeightValue;
    [XmlElement("OT")]
    public string m_OcclusionTextureName;
    [XmlElement("OV", IsNullable = true)]
    public float? m_OcclusionValue;
    [XmlElement("ET")]
    public string m_EmissionTextureName;
    /// <summary>
    /// A colour cannot be null, so an unset emission colour is Color(-666, -666, -666, -666).
    /// CreateMaterial and UpdateMaterial turn that into black.
    /// </summary>
    [XmlElement("EC")]
    public Color m_EmissionColor;
    [XmlElement("EG", IsNullable = true)]
    public int? m_EmissionGlobalIlluminationValue;

    /// <summary>
    /// Tiling and offset apply to _MainTex only. Their unset marker is (-666, -666).
    /// </summary>
    [XmlElement("T")]
    public Vector2 m_tiling;
    [XmlElement("O")]
    public Vector2 m_offset;
    /// <summary>
    /// The next three strings are carried through copying, UpdateMaterial and XML. CreateMaterial
    /// does not write them into any Material, and Equals does not compare them.
    /// </summary>
    [XmlElement("MatFullName")]
    public string m_matFullName;
    [XmlElement("MatFormatString")]
    public string m_matOriginalString;
    [XmlElement("MatswName")]
    public string m_swName;
    /// <summary>
    /// ParseXml always resets this to null. When it is set, CreateMaterial puts it into _MainTex
    /// after the albedo texture name has been handled, so it replaces an albedo texture loaded from
    /// a local file.
    /// </summary>
    [XmlElement("MatTexture")]
    public Texture m_matTexture;
    /// <summary>
    /// Only the string constructor sets this, and GetNeedReset reads it. No other member changes
    /// it.
    /// </summary>
    private bool r_needReset =false;
    /// <summary>
    /// Coefficient to adapt the tiling to the mapping
    /// </summary>
    [XmlElement("TS")]
    public float m_tilingScale = 1.0f;
    /// <summary>
    /// -666 means "keep the render queue of the cloned base material". There is no XmlElement
    /// attribute, so XmlSerializer uses the field name, which matches the "m_renderQueue" case in
    /// ParseXml.
    /// </summary>
    public int m_renderQueue = -666;

    /// <summary>
    /// Leaves strings and nullable values null, colours and vectors at zero and m_renderQueue at
    /// -666, unlike the constructors that fill in markers. ParseXml starts from this state, and
    /// XmlSerializer needs a parameterless constructor.
    /// </summary>
    public ModelEditorMaterial() {; }

    /// <summary>
    /// Marks every field unset except the albedo colour. CreateMaterial on the result sets _Color,
    /// sets _Metallic to 0.309 and _EmissionColor to black, enables _EMISSION, and leaves
    /// everything else as on the base material.
    /// </summary>
    public ModelEditorMaterial(Color c)
    {
        m_renderingMode = "-666";
        m_albedoColor = new Color(c.r, c.g, c.b, c.a);
        m_renderingMode = "-666";
        m_albedoTextureName = "-666";
        m_metallicTextureName = "-666";
        m_metallicValue = -666;
        m_SmoothnessValue = -666;
        m_NormalTextureName = "-666";
        m_NormalValue = -666;
        m_HeightTextureName = "-666";
        m_HeightValue = -666;
        m_OcclusionTextureName = "-666";
        m_OcclusionValue = -666;
        m_EmissionTextureName = "-666";
        m_EmissionColor = new Color(-666, -666, -666, -666);
        m_EmissionGlobalIlluminationValue = -666;
        m_tiling = new Vector2(-666, -666);
        m_offset = new Vector2(-666, -666);
        m_renderQueue = -666;
    }

    /// <summary>
    /// Works like the colour-only constructor but keeps the given tiling and tiling scale. The
    /// offset stays at the (-666, -666) marker.
    /// </summary>
    public ModelEditorMaterial(Color c,Vector2 tiling, float tilingScale)
    {
        m_renderingMode = "-666";
        m_albedoColor = new Color(c.r, c.g, c.b, c.a);
        m_renderingMode = "-666";
        m_albedoTextureName = "-666";
        m_metallicTextureName = "-666";
        m_metallicValue = -666;
        m_SmoothnessValue = -666;
        m_NormalTextureName = "-666";
        m_NormalValue = -666;
        m_HeightTextureName = "-666";
        m_HeightValue = -666;
        m_OcclusionTextureName = "-666";
        m_OcclusionValue = -666;
        m_EmissionTextureName = "-666";
        m_EmissionColor = new Color(-666, -666, -666, -666);
        m_EmissionGlobalIlluminationValue = -666;
        m_tiling = tiling;
        m_tilingScale = tilingScale;
        m_offset = new Vector2(-666, -666);
        m_renderQueue = -666;
    }

    /// <summary>
    /// Works like the previous constructor, but the albedo colour is also the -666 marker.
    /// CreateMaterial assigns _Color without checking for the marker, so this colour reaches the
    /// material as it is.
    /// </summary>
    public ModelEditorMaterial(Vector2 tiling, float tilingScale)
    {
        m_renderingMode = "-666";
        m_albedoColor = new Color(-666, -666, -666, -666);
        m_renderingMode = "-666";
        m_albedoTextureName = "-666";
        m_metallicTextureName = "-666";
        m_metallicValue = -666;
        m_SmoothnessValue = -666;
        m_NormalTextureName = "-666";
        m_NormalValue = -666;
        m_HeightTextureName = "-666";
        m_HeightValue = -666;
        m_OcclusionTextureName = "-666";
        m_OcclusionValue = -666;
        m_EmissionTextureName = "-666";
        m_EmissionColor = new Color(-666, -666, -666, -666);
        m_EmissionGlobalIlluminationValue = -666;
        m_tiling = tiling;
        m_tilingScale = tilingScale;
        m_offset = new Vector2(-666, -666);
        m_renderQueue = -666;
    }

    /// <summary>
    /// Copies every field, and m_matTexture by reference since Texture is a class. r_needReset is
    /// not copied and stays false. A null toCopy gives the same state as the parameterless
    /// constructor.
    /// </summary>
    public ModelEditorMaterial(ModelEditorMaterial toCopy)
    {
        if (toCopy != null)
        {
            m_renderingMode = toCopy.m_renderingMode;
            m_albedoColor = new Color(toCopy.m_albedoColor.r, toCopy.m_albedoColor.g, toCopy.m_albedoColor.b, toCopy.m_albedoColor.a);
            m_albedoTextureName = toCopy.m_albedoTextureName;
            m_metallicTextureName = toCopy.m_metallicTextureName;
            m_metallicValue = toCopy.m_metallicValue;
            m_SmoothnessValue = toCopy.m_SmoothnessValue;
            m_NormalTextureName = toCopy.m_NormalTextureName;
            m_NormalValue = toCopy.m_NormalValue;
            m_HeightTextureName = toCopy.m_HeightTextureName;
            m_HeightValue = toCopy.m_HeightValue;
            m_OcclusionTextureName = toCopy.m_OcclusionTextureName;
            m_OcclusionValue = toCopy.m_OcclusionValue;
            m_EmissionTextureName = toCopy.m_EmissionTextureName;
            m_EmissionColor = new Color(toCopy.m_EmissionColor.r, toCopy.m_EmissionColor.g, toCopy.m_EmissionColor.b, toCopy.m_EmissionColor.a);
            m_EmissionGlobalIlluminationValue = toCopy.m_EmissionGlobalIlluminationValue;
            m_tiling = new Vector2(toCopy.m_tiling.x, toCopy.m_tiling.y);
            m_tilingScale = toCopy.m_tilingScale;
            m_offset = new Vector2(toCopy.m_offset.x, toCopy.m_offset.y);
            m_matFullName = toCopy.m_matFullName;
            m_matOriginalString = toCopy.m_matOriginalString;
            m_swName = toCopy.m_swName;
            m_matTexture = toCopy.m_matTexture;
            m_renderQueue = toCopy.m_renderQueue;
        }
    }

    /// <summary>
    /// Builds the 17-field pipe string that the string constructor reads. Field 0 is the rendering
    /// mode marker, field 1 is the colour as r;g;b;a, and fields 2 to 16 are each -666. Example:
    /// Color(1, 0, 0, 1) gives "-666|1;0;0;1" followed by fifteen "|-666" fields.
    /// </summary>
    public static string CreateStringByColor(Color c)
    {
        string Format = @"";
        Format += "-666";
        Format += "|" + c.r + ";" + c.g + ";" + c.b + ";" + c.a;
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        Format += "|-666";
        return Format;
    }

    /// <summary>
    /// Reads the layout written by CreateStringByColor and CreateStringByMaterial by position: 0
    /// mode, 1 albedo r;g;b;a, 2 albedo texture, 3 metallic texture, 4 metallic, 5 smoothness, 6
    /// normal texture, 7 normal scale, 8 height texture, 9 height, 10 occlusion texture, 11
    /// occlusion, 12 emission texture, 13 emission r;g;b;a, 14 global illumination integer, 15
    /// tiling x;y, 16 offset x;y.
    /// </summary>
    public ModelEditorMaterial(string s)
    {
        // The string needs at least 17 fields, since a shorter one makes an index below throw
        // IndexOutOfRangeException. Tokens equal to -666 are skipped, so those fields keep the
        // parameterless defaults (null, zero colour or vector) rather than the marker.
        string[] Vals = s.Split('|');
        if (Vals[0] != "-666")
        {
            m_renderingMode = Vals[0];
        }
        if (Vals[1] != "-666")
        {
            // A colour token needs four ';'-separated parts, and fewer makes the indexing throw.
            string[] temp = Vals[1].Split(';');
            m_albedoColor = new Color(Utils.ParseFloat(temp[0]), Utils.ParseFloat(temp[1]), Utils.ParseFloat(temp[2]), Utils.ParseFloat(temp[3]));
        }
        // An empty token, as CreateStringByMaterial writes for a missing texture, is not the
        // marker. It is stored as an empty name, which CreateMaterial then ignores.
        if (Vals[2] != "-666")
        {
            m_albedoTextureName = Vals[2];
        }
        if (Vals[3] != "-666")
        {
            m_metallicTextureName = Vals[3];
        }
        if (Vals[4] != "-666")
        {
            m_metallicValue = Utils.ParseFloat(Vals[4]);
        }
        if (Vals[5] != "-666")
        {
            m_SmoothnessValue = Utils.ParseFloat(Vals[5]);
        }
        if (Vals[6] != "-666")
        {
            m_NormalTextureName = Vals[6];
        }
        if (Vals[7] != "-666")
        {
            m_NormalValue = Utils.ParseFloat(Vals[7]);
        }
        if (Vals[8] != "-666")
        {
            m_HeightTextureName = Vals[8];
        }
        if (Vals[9] != "-666")
        {
            m_HeightValue = Utils.ParseFloat(Vals[9]);
        }
        if (Vals[10] != "-666")
        {
            m_OcclusionTextureName = Vals[10];
        }
        if (Vals[11] != "-666")
        {
            m_OcclusionValue = Utils.ParseFloat(Vals[11]);
        }
        if (Vals[12] != "-666")
        {
            m_EmissionTextureName = Vals[12];
        }
        if (Vals[13] != "-666")
        {
            string[] temp = Vals[13].Split(';');
            m_EmissionColor = new Color(Utils.ParseFloat(temp[0]), Utils.ParseFloat(temp[1]), Utils.ParseFloat(temp[2]), Utils.ParseFloat(temp[3]));
        }
        if (Vals[14] != "-666")
        {
            // Uses int.Parse, so a decimal token here throws FormatException.
            // CreateStringByMaterial always writes "0".
            m_EmissionGlobalIlluminationValue = int.Parse(Vals[14]);
        }
        if (Vals[15] != "-666")
        {
            string[] temp = Vals[15].Split(';');
            m_tiling = new Vector2(Utils.ParseFloat(temp[0]), Utils.ParseFloat(temp[1]));
        }
        if (Vals[16] != "-666")
        {
            string[] temp = Vals[16].Split(';');
            m_offset = new Vector2(Utils.ParseFloat(temp[0]), Utils.ParseFloat(temp[1]));
        }
        // Marks the instance as built from a string, which callers read through GetNeedReset.
        r_needReset = true;
    }

    /// <summary>
    /// Returns true only for instances made by the string constructor.
    /// </summary>
    public bool GetNeedReset()
    {
        return r_needReset;
    }

    /// <summary>
    /// Logs each material field to the Unity console as a separate entry, in the same order as the
    /// string layout. The name, format string, texture, tiling scale and render queue are not
    /// logged.
    /// </summary>
    public void DebugLog()
    {
        UnityEngine.Debug.Log(m_renderingMode);
        UnityEngine.Debug.Log(m_albedoColor);
        UnityEngine.Debug.Log(m_albedoTextureName);
        UnityEngine.Debug.Log(m_metallicTextureName);
        UnityEngine.Debug.Log(m_metallicValue);
        UnityEngine.Debug.Log(m_SmoothnessValue);
        UnityEngine.Debug.Log(m_NormalTextureName);
        UnityEngine.Debug.Log(m_NormalValue);
        UnityEngine.Debug.Log(m_HeightTextureName);
        UnityEngine.Debug.Log(m_HeightValue);
        UnityEngine.Debug.Log(m_OcclusionTextureName);
        UnityEngine.Debug.Log(m_OcclusionValue);
        UnityEngine.Debug.Log(m_EmissionTextureName);
        UnityEngine.Debug.Log(m_EmissionColor);
        UnityEngine.Debug.Log(m_EmissionGlobalIlluminationValue);
        UnityEngine.Debug.Log(m_tiling);
        UnityEngine.Debug.Log(m_offset);
    }

    /// <summary>
    /// Serialises a live Material into the 17-field layout the string constructor reads. It returns
    /// null for materials whose name contains OutlineFill or OutlineMask.
    /// </summary>
    public static string CreateStringByMaterial(Material m, bool blcreateJson = false)
    {
        if (m.name.Contains("OutlineFill") || m.name.Contains("OutlineMask"))
        {
            return null;
        }
        StringBuilder sBmat = new StringBuilder();
        // _Mode is read as a float and parsed through its string form. Values 0 to 3 map to mode
        // names, and any other whole value appends nothing, leaving field 0 empty. A fractional
        // _Mode makes int.Parse throw.
        switch (int.Parse(m.GetFloat("_Mode").ToString()))
        {
            case 0: // IT'S OPAQUE ! Simple ! 
                sBmat.Append("Opaque");
                break;
            case 1:// CUTOUT
                sBmat.Append("Cutout");
                break;
            case 2:// FADE
                sBmat.Append("Fade");
                break;
            case 3:
                sBmat.Append("Transparent");
                break;
        }
        Color c = m.GetColor("_Color");
        sBmat.Append("|").Append(c.r).Append(";").Append(c.g).Append(";").Append(c.b).Append(";").Append(c.a);
        // A missing texture writes an empty field rather than -666. With blcreateJson, the field
        // is GetTexturePath's result, then '/', then the texture name. Since GetTexturePath
        // returns an empty string, the field reads "/name".
        if (m.GetTexture("_MainTex") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_MainTex")).Append('/').Append(m.GetTexture("_MainTex").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_MainTex").name);
        }
        else
        {
            sBmat.Append("|");
        }
        if (m.GetTexture("_MetallicGlossMap") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_MetallicGlossMap")).Append('/').Append(m.GetTexture("_MetallicGlossMap").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_MetallicGlossMap").name);
        }
        else
        {
            sBmat.Append("|");
        }
        // Scalar values are written every time, even when a texture fills the same slot.
        sBmat.Append("|").Append(m.GetFloat("_Metallic"));
        sBmat.Append("|").Append(m.GetFloat("_Glossiness"));
        if (m.GetTexture("_BumpMap") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_BumpMap")).Append('/').Append(m.GetTexture("_BumpMap").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_BumpMap").name);
        }
        else
        {
            sBmat.Append("|");
        }
        sBmat.Append("|").Append(m.GetFloat("_BumpScale"));
        if (m.GetTexture("_ParallaxMap") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_ParallaxMap")).Append('/').Append(m.GetTexture("_ParallaxMap").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_ParallaxMap").name);
        }
        else
        {
            sBmat.Append("|");
        }
        sBmat.Append("|").Append(m.GetFloat("_Parallax"));
        if (m.GetTexture("_OcclusionMap") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_OcclusionMap")).Append('/').Append(m.GetTexture("_OcclusionMap").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_OcclusionMap").name);
        }
        else
        {
            sBmat.Append("|");
        }
        sBmat.Append("|").Append(m.GetFloat("_OcclusionStrength"));
        if (m.GetTexture("_EmissionMap") != null)
        {
            if (blcreateJson)
                sBmat.Append("|").Append(GetTexturePath(m, "_EmissionMap")).Append('/').Append(m.GetTexture("_EmissionMap").name);
            else
                sBmat.Append("|").Append(m.GetTexture("_EmissionMap").name);
        }
        else
        {
            sBmat.Append("|");
        }
        c = m.GetColor("_EmissionColor");
        sBmat.Append("|").Append(c.r).Append(";").Append(c.g).Append(";").Append(c.b).Append(";").Append(c.a);
        // Field 14, emission global illumination, is always written as 0.
        sBmat.Append("|0");
        // Tiling and offset are read from _MainTex only and written as x;y.
        Vector2 tempVector = m.GetTextureScale("_MainTex");
        sBmat.Append("|").Append(tempVector.x).Append(";").Append(tempVector.y);
        tempVector = m.GetTextureOffset("_MainTex");
        sBmat.Append("|").Append(tempVector.x).Append(";").Append(tempVector.y);
        return sBmat.ToString();
    }

    /// <summary>
    /// Returns string.Empty whatever the arguments are.
    /// </summary>
    private static string GetTexturePath(Material m, string TypeTexture)
    {
        return string.Empty;
    }

    /// <summary>
    /// Clones ResourcesManager's base material, applies each field of mem that is set, and returns
    /// the new Material. Unset fields leave the clone's own values. Texture names that are null,
    /// empty or -666 are skipped. The others go through LoadTexture and may arrive later through
    /// the server callback.
    /// </summary>
    public static Material CreateMaterial(ModelEditorMaterial mem)
    {
        Material m = UnityEngine.Object.Instantiate(ResourcesManager.Instance.baseMaterial);
        // An unknown mode string falls to default and keeps the base material's mode.
        // Utils.SetRenderMode receives the same numbers 0 to 3 that CreateStringByMaterial reads
        // from _Mode.
        if (mem.m_renderingMode != null && mem.m_renderingMode != "-666")
        {
            switch (mem.m_renderingMode)
            {
                case "Opaque":
                    Utils.SetRenderMode(m, 0);
                    break;
                case "Cutout":
                    Utils.SetRenderMode(m, 1);
                    break;
                case "Fade":
                    Utils.SetRenderMode(m, 2);
                    break;
                case "Transparent":
                    Utils.SetRenderMode(m, 3);
                    break;
                default:
                    break;
            }
        }

        // Every created material gets the name ChangedColor. AffectMaterial gives the same name to
        // materials it edits, unless their name contains Instance.
        m.name = "ChangedColor";
        m.SetColor("_Color", mem.m_albedoColor);
        if (mem.m_albedoTextureName != null && mem.m_albedoTextureName != string.Empty && mem.m_albedoTextureName != "-666")
        {
            LoadTexture(m, "_MainTex", mem.m_albedoTextureName);
        }

        if (mem.m_matTexture != null)
        {
            m.SetTexture("_MainTex", mem.m_matTexture);
        }

        // With a metallic map, _METALLICGLOSSMAP is enabled and the scalar metallic and smoothness
        // values are not applied. Without one, metallic falls back to 0.309 when unset, and
        // smoothness keeps the base material's value.
        if (mem.m_metallicTextureName != null && mem.m_metallicTextureName != string.Empty && mem.m_metallicTextureName != "-666")
        {
            LoadTexture(m, "_MetallicGlossMap", mem.m_metallicTextureName);
            m.EnableKeyword("_METALLICGLOSSMAP");
        }
        else
        {
            if (mem.m_metallicValue != null && mem.m_metallicValue != -666) {
                m.SetFloat("_Metallic", (float)mem.m_metallicValue);
            } else
                m.SetFloat("_Metallic", 0.309f);

            if (mem.m_SmoothnessValue != null && mem.m_SmoothnessValue != -666)
            {
                m.SetFloat("_Glossiness", (float)mem.m_SmoothnessValue);
            }
        }

        if (mem.m_NormalTextureName != null && mem.m_NormalTextureName != string.Empty && mem.m_NormalTextureName != "-666")
        {
            // The ?? operator keeps the base material's bump scale when m_NormalValue is null.
            m.SetFloat("_BumpScale", mem.m_NormalValue ?? m.GetFloat("_BumpScale"));
            LoadTexture(m, "_BumpMap", mem.m_NormalTextureName);
            m.EnableKeyword("_NORMALMAP");
        }
        
        // m_HeightValue must be non-null here, because casting a null float? throws
        // InvalidOperationException. The same holds for m_OcclusionValue in the occlusion block
        // below.
        if (mem.m_HeightTextureName != null && mem.m_HeightTextureName != string.Empty && mem.m_HeightTextureName != "-666")
        {
            m.EnableKeyword("_PARALLAXMAP");
            LoadTexture(m, "_ParallaxMap", mem.m_HeightTextureName);
            m.SetFloat("_Parallax", (float)mem.m_HeightValue);
            m.EnableKeyword("_PARALLAXMAP");
        }

        if (mem.m_OcclusionTextureName != null && mem.m_OcclusionTextureName != string.Empty && mem.m_OcclusionTextureName != "-666")
        {
            m.SetFloat("_OcclusionStrength", (float)mem.m_OcclusionValue);
            LoadTexture(m, "_OcclusionMap", mem.m_OcclusionTextureName);
        }

        if (mem.m_EmissionTextureName != null && mem.m_EmissionTextureName != string.Empty && mem.m_EmissionTextureName != "-666")
        {
            LoadTexture(m, "_EmissionMap", mem.m_EmissionTextureName);
        }
        // The unset emission marker becomes black. _EMISSION is then enabled for every created
        // material.
        if (mem.m_EmissionColor != new Color(-666, -666, -666, -666))
        {
            m.SetColor("_EmissionColor", mem.m_EmissionColor);
        }
        else
        {
            m.SetColor("_EmissionColor", Color.black);
        }
        m.EnableKeyword("_EMISSION");
        // Tiling and offset are applied to _MainTex only, and m_tilingScale is not applied here.
        if (mem.m_tiling != new Vector2(-666, -666))
        {
            m.SetTextureScale("_MainTex", mem.m_tiling);
        }
        if (mem.m_offset != new Vector2(-666, -666))
        {
            m.SetTextureOffset("_MainTex", mem.m_offset);
        }

        // -666 keeps the base material's render queue.
        if (mem.m_renderQueue != -666) {
            m.renderQueue = mem.m_renderQueue;
        }

        return m;
    }

    /// <summary>
    /// Loads the texture at once when the file exists under the platform's streaming assets
    /// Textures/MaterialTextures folder, with textureName appended unchanged. Otherwise it asks
    /// ResourcesManager to fetch it from the server and passes SetMaterial as the callback that
    /// fills the slot.
    /// </summary>
    private static void LoadTexture(Material mat, string textureType, string textureName)
    {
        if (File.Exists(Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/MaterialTextures/" + textureName))
            SetMaterial(mat, textureType, ResourcesManager.Instance.LoadTexture(textureName));
        else
            ResourcesManager.Instance.LoadTextureFromM3PServer(mat, textureType, textureName, SetMaterial);
    }

    /// <summary>
    /// Sets one texture property on mat. It is called directly by LoadTexture and passed as the
    /// callback to LoadTextureFromM3PServer.
    /// </summary>
    public static void SetMaterial(Material mat, string textureType, Texture tex)
    {
        mat.SetTexture(textureType, tex);
    }

    /// <summary>
    /// Copies only _Color from m2 onto m1, which is changed in place.
    /// </summary>
    public static void AffectColorMaterial(ref Material m1, Material m2)
    {
        m1.SetColor("_Color", m2.GetColor("_Color"));
    }

    /// <summary>
    /// Copies rendering mode, colours, textures, scalar values, keywords, and _MainTex tiling and
    /// offset from m2 onto m1 in place. It returns true if at least one of m2's six texture slots
    /// is filled.
    /// </summary>
    public static bool AffectMaterial(ref Material m1, Material m2, bool revertTexture = false) //returns true si textures use
    {
        bool texturesUsed = false;
        // Turns off keywords listed on m1 so that only the keywords enabled again below from m2
        // stay on. The loop bound is Length - 1, so the last entry in the list is not passed to
        // DisableKeyword.
        for (int i = 0; i < m1.shaderKeywords.Length - 1; i++)
        {
            m1.DisableKeyword(m1.shaderKeywords[i]);
        }
        // _Mode is truncated to an int, and SetRenderMode receives m2's mode number.
        int tempRenderMode = (int)m2.GetFloat("_Mode");
        Utils.SetRenderMode(m1, tempRenderMode);
        // Materials whose name contains Instance keep their name, and all others are renamed
        // ChangedColor.
        if (!m1.name.Contains("Instance"))
        {
            m1.name = "ChangedColor";
        }
        m1.SetColor("_Color", m2.GetColor("_Color"));
        if (m2.GetTexture("_MainTex") != null)
        {
            m1.SetTexture("_MainTex", m2.GetTexture("_MainTex"));
            texturesUsed = true;
        }
        else
        {
            // Without an albedo texture, m1 gets Unity's built-in white texture, or no texture at
            // all when revertTexture is true.
            Texture whiteTexture = Texture2D.whiteTexture;
            m1.SetTexture("_MainTex", whiteTexture);
            if (revertTexture)
            {
                m1.SetTexture("_MainTex", null);
            }
        }
        if (m2.GetTexture("_MetallicGlossMap") != null)
        {
            m1.SetTexture("_MetallicGlossMap", m2.GetTexture("_MetallicGlossMap"));
            m1.EnableKeyword("_METALLICGLOSSMAP");
            texturesUsed = true;
        }
        else
        {
            // Without a metallic map, the map and its keyword are cleared and the scalar metallic
            // and smoothness values are copied instead. With a map, those scalars stay as they
            // were on m1.
            m1.SetTexture("_MetallicGlossMap", null);
            m1.DisableKeyword("_METALLICGLOSSMAP");
            m1.SetFloat("_Metallic", m2.GetFloat("_Metallic"));
            m1.SetFloat("_Glossiness", m2.GetFloat("_Glossiness"));

        }
        // Each remaining slot follows the same rule. When m2 has a texture, its texture, value and
        // keyword (where there is one) are copied; otherwise the texture and keyword are cleared,
        // so nothing is left over from m1's earlier state.
        if (m2.GetTexture("_BumpMap") != null)
        {
            m1.SetFloat("_BumpScale", m2.GetFloat("_BumpScale"));
            m1.SetTexture("_BumpMap", m2.GetTexture("_BumpMap"));
            m1.EnableKeyword("_NORMALMAP");
            texturesUsed = true;
        }
        else
        {
            m1.SetTexture("_BumpMap", null);
            m1.DisableKeyword("_NORMALMAP");

        }
        if (m2.GetTexture("_ParallaxMap") != null)
        {
            m1.EnableKeyword("_PARALLAXMAP");
            m1.SetTexture("_ParallaxMap", m2.GetTexture("_ParallaxMap"));
            m1.SetFloat("_Parallax", m2.GetFloat("_Parallax"));
            m1.EnableKeyword("_PARALLAXMAP");
            texturesUsed = true;
        }
        else
        {
            m1.SetTexture("_ParallaxMap", null);
            m1.DisableKeyword("_PARALLAXMAP");
        }
        if (m2.GetTexture("_OcclusionMap") != null)
        {
            m1.SetFloat("_OcclusionStrength", m2.GetFloat("_OcclusionStrength"));
            m1.SetTexture("_OcclusionMap", m2.GetTexture("_OcclusionMap"));
            texturesUsed = true;
        }
        else
        {
            m1.SetTexture("_OcclusionMap", null);
        }
        if (m2.GetTexture("_EmissionMap") != null)
        {
            m1.SetTexture("_EmissionMap", m2.GetTexture("_EmissionMap"));
            texturesUsed = true;
        }
        else
        {
            m1.SetTexture("_EmissionMap", null);
        }
        
        // Emission colour and keyword are taken only when m2 declares _EmissionColor. Otherwise m1
        // keeps its own.
        if (m2.HasProperty("_EmissionColor"))
        {
            m1.SetColor("_EmissionColor", m2.GetColor("_EmissionColor"));
            m1.EnableKeyword("_EMISSION");
        }

        m1.SetTextureScale("_MainTex", m2.GetTextureScale("_MainTex"));
        m1.SetTextureOffset("_MainTex", m2.GetTextureOffset("_MainTex"));
        // When m2 has _SectionColor, m1's _SectionColor is set from m2's main _Color, not from
        // m2's _SectionColor. RETRACT_BACKFACES is then turned off on m1.
        if (m2.HasProperty("_SectionColor"))
        {
            m1.SetColor("_SectionColor", m2.GetColor("_Color"));
            m1.DisableKeyword("RETRACT_BACKFACES");
        }

        return texturesUsed;
    }

    //A utiliser si on a pas d'uv
    public static Vector2[] CreateUV(ref Mesh mesh)
    {
        // s scales object-space coordinates into UV units. For example, a vertex at x = 2000 maps
        // to u = 1.
        int l = 0;
        float s = 0.0005f;

        // Vector3.up crossed with Vector3.forward is (1, 0, 0), whose squared length is 1, so the
        // else branch runs and up stays (1, 0, 0).
        Vector3 up = Vector3.Cross(Vector3.up, Vector3.forward);
        if (Vector3.Dot(up, up) < 0.001f)
        {
            up = Vector3.right;
        }
        else
        {
            up = Vector3.Normalize(up);
        }


        List<int> lTriangles = new List<int>();

        // Only triangle-topology submeshes contribute. Vertices used only by line, point or quad
        // submeshes keep UV (0, 0).
        for (int i = 0; i < mesh.subMeshCount; i++)
            if (mesh.GetTopology(i) == MeshTopology.Triangles)
                lTriangles.AddRange(mesh.GetTriangles(i));

        Vector3[] lVertices = mesh.vertices;
        int[] lMeshTriangles = lTriangles.ToArray();
        // Starts all zero. A vertex shared by several triangles ends up with the UV from the last
        // triangle that uses it.
        Vector2[] lMappingCoordinates = new Vector2[lVertices.Length];
        for (l = 0; l < lMeshTriangles.Length; l += 3)
        {
            Vector3 tempVertexOne = lVertices[lMeshTriangles[l]];
            Vector3 tempVertexTwo = lVertices[lMeshTriangles[l + 1]];
            Vector3 tempVertexThree = lVertices[lMeshTriangles[l + 2]];
            Vector3 e1 = tempVertexTwo - tempVertexOne;
            Vector3 e2 = tempVertexThree - tempVertexOne;
            Vector3 eNormal = Vector3.Cross(e1, e2);
            // The absolute normal components pick the dominant axis, and the triangle is projected
            // onto the plane of the other two. Example: normal (0.8, 0.6, 0) has x dominant, so a
            // vertex at (1000, 200, 400) gets s * (z, y) = (0.2, 0.1).
            eNormal = new Vector3(Mathf.Abs(eNormal.normalized.x), Mathf.Abs(eNormal.normalized.y), Mathf.Abs(eNormal.normalized.z));
            if (eNormal.x > eNormal.y && eNormal.x > eNormal.z)
            {
                lMappingCoordinates[lMeshTriangles[l]] = s * new Vector2(lVertices[lMeshTriangles[l]].z, lVertices[lMeshTriangles[l]].y);
                lMappingCoordinates[lMeshTriangles[l + 1]] = s * new Vector2(lVertices[lMeshTriangles[l + 1]].z, lVertices[lMeshTriangles[l + 1]].y);
                lMappingCoordinates[lMeshTriangles[l + 2]] = s * new Vector2(lVertices[lMeshTriangles[l + 2]].z, lVertices[lMeshTriangles[l + 2]].y);
            }
            else if (eNormal.y > eNormal.x && eNormal.y > eNormal.z)
            {
                lMappingCoordinates[lMeshTriangles[l]] = s * new Vector2(lVertices[lMeshTriangles[l]].x, lVertices[lMeshTriangles[l]].z);
                lMappingCoordinates[lMeshTriangles[l + 1]] = s * new Vector2(lVertices[lMeshTriangles[l + 1]].x, lVertices[lMeshTriangles[l + 1]].z);
                lMappingCoordinates[lMeshTriangles[l + 2]] = s * new Vector2(lVertices[lMeshTriangles[l + 2]].x, lVertices[lMeshTriangles[l + 2]].z);
            }
            else
            {
                // Projects onto XY. This is chosen when z is largest, on ties such as x = y, and
                // for degenerate triangles whose normalized normal is zero.
                lMappingCoordinates[lMeshTriangles[l]] = s * new Vector2(lVertices[lMeshTriangles[l]].x, lVertices[lMeshTriangles[l]].y);
                lMappingCoordinates[lMeshTriangles[l + 1]] = s * new Vector2(lVertices[lMeshTriangles[l + 1]].x, lVertices[lMeshTriangles[l + 1]].y);
                lMappingCoordinates[lMeshTriangles[l + 2]] = s * new Vector2(lVertices[lMeshTriangles[l + 2]].x, lVertices[lMeshTriangles[l + 2]].y);
            }
        }
        // Writes the UVs into the mesh and returns the same array.
        mesh.uv = lMappingCoordinates;
        return lMappingCoordinates;
    }

    /// <summary>
    /// Merges mem into this instance field by field. A value overwrites only when it is neither
    /// null nor the -666 marker, so mem works as a partial update. Empty strings count as set and
    /// are copied. m_tilingScale and m_matTexture are not merged.
    /// </summary>
    public void UpdateMaterial(ModelEditorMaterial mem)
    {
        if (mem.m_renderingMode != null && mem.m_renderingMode!= "-666")
        {
            m_renderingMode = mem.m_renderingMode;
        }

        // A default all-zero colour is not the marker, so it is copied.
        if (mem.m_albedoColor != new Color(-666, -666, -666, -666))
        {
            m_albedoColor = mem.m_albedoColor;
        }

        if (mem.m_albedoTextureName != null && mem.m_albedoTextureName != "-666")
        {
            m_albedoTextureName = mem.m_albedoTextureName;
        }

        if (mem.m_metallicTextureName != null && mem.m_metallicTextureName != "-666")
        {
            m_metallicTextureName = mem.m_metallicTextureName;
        }
        // When mem gives no metallic value, this instance gets 0.309 only if it had none. The
        // smoothness block below does the same with 0.5.
        if (mem.m_metallicValue != null && mem.m_metallicValue != -666)
        {
            m_metallicValue = mem.m_metallicValue;
        }
        else
        {
            if (m_metallicValue == null)
                m_metallicValue = 0.309f;
        }

        if (mem.m_SmoothnessValue != null && mem.m_SmoothnessValue != -666)
        {
            m_SmoothnessValue = mem.m_SmoothnessValue;
        }
        else
        {
            if (m_SmoothnessValue == null)
                m_SmoothnessValue = 0.5f;
        }

        if (mem.m_NormalTextureName != null && mem.m_NormalTextureName != "-666")
        {
            m_NormalTextureName = mem.m_NormalTextureName;
        }
        if (mem.m_NormalValue != null && mem.m_NormalValue != -666)
        {
            m_NormalValue = mem.m_NormalValue;
        }

        if (mem.m_HeightTextureName != null && mem.m_HeightTextureName != "-666")
        {
            m_HeightTextureName = mem.m_HeightTextureName;
        }
        if (mem.m_HeightValue != null && mem.m_HeightValue != -666)
        {
            m_HeightValue = mem.m_HeightValue;
        }

        if (mem.m_OcclusionTextureName != null && mem.m_OcclusionTextureName != "-666")
        {
            m_OcclusionTextureName = mem.m_OcclusionTextureName;
        }
        if (mem.m_OcclusionValue != null && mem.m_OcclusionValue != -666)
        {
            m_OcclusionValue = mem.m_OcclusionValue;
        }

        if (mem.m_EmissionTextureName != null && mem.m_EmissionTextureName != "-666")
        {
            m_EmissionTextureName = mem.m_EmissionTextureName;
        }
        // Unlike the other fields, an unset emission colour in mem still overwrites this one, with
        // black.
        if (mem.m_EmissionColor != new Color(-666, -666, -666, -666))
        {
            m_EmissionColor = mem.m_EmissionColor;
        }
        else
        {
            m_EmissionColor = Color.black;
        }
        if (mem.m_EmissionGlobalIlluminationValue != null && mem.m_EmissionGlobalIlluminationValue != -666)
        {
            m_EmissionGlobalIlluminationValue = mem.m_EmissionGlobalIlluminationValue;
        }

        if (mem.m_tiling != new Vector2(-666, -666))
        {
            m_tiling = mem.m_tiling;
        }
        if (mem.m_offset != new Vector2(-666, -666))
        {
            m_offset = mem.m_offset;
        }

        if (mem.m_matFullName != null && mem.m_matFullName != "-666")
        {
            m_matFullName = mem.m_matFullName;
        }
        if (mem.m_matOriginalString != null && mem.m_matOriginalString != "-666")
        {
            m_matOriginalString = mem.m_matOriginalString;
        }
        if (mem.m_swName != null && mem.m_swName != "-666")
        {
            m_swName = mem.m_swName;
        }
        if (mem.m_renderQueue != -666) {
            m_renderQueue = mem.m_renderQueue;
        }
    }

    /// <summary>
    /// Compares 19 value fields. m_matFullName, m_matOriginalString, m_swName, m_matTexture and
    /// r_needReset are not compared. Color and Vector2 use Unity's == operators, which treat very
    /// close components as equal. Nullable fields match when both are null or both hold the same
    /// value.
    /// </summary>
    public override bool Equals(object obj)
    {
        ModelEditorMaterial other = obj as ModelEditorMaterial;
        if (other == null) return false;
        if (m_EmissionColor != other.m_EmissionColor) return false;
        if (m_EmissionGlobalIlluminationValue != other.m_EmissionGlobalIlluminationValue) return false;
        if (m_EmissionTextureName != other.m_EmissionTextureName) return false;
        if (m_HeightTextureName != other.m_HeightTextureName) return false;
        if (m_HeightValue != other.m_HeightValue) return false;
        if (m_NormalTextureName != other.m_NormalTextureName) return false;
        if (m_NormalValue != other.m_NormalValue) return false;
        if (m_OcclusionTextureName != other.m_OcclusionTextureName) return false;
        if (m_OcclusionValue != other.m_OcclusionValue) return false;
        if (m_SmoothnessValue != other.m_SmoothnessValue) return false;
        if (m_albedoColor != other.m_albedoColor) return false;
        if (m_albedoTextureName != other.m_albedoTextureName) return false;
        if (m_metallicTextureName != other.m_metallicTextureName) return false;
        if (m_metallicValue != other.m_metallicValue) return false;
        if (m_offset != other.m_offset) return false;
        if (m_renderingMode != other.m_renderingMode) return false;
        if (m_tiling != other.m_tiling) return false;
        if (m_tilingScale != other.m_tilingScale) return false;
        return m_renderQueue == other.m_renderQueue;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }


    /// <summary>
    /// Reads one material element into a new instance, starting with the reader on its start
    /// element, by the names in the XmlElement attributes above. Empty child elements are skipped
    /// and keep the parameterless defaults, and unknown names are logged as warnings.
    /// </summary>
    public static ModelEditorMaterial ParseXml(XmlReader reader)
    {
        ModelEditorMaterial modelEditorMaterial = new ModelEditorMaterial();
        // depth is the material element's own depth. The first loop reads until the reader moves
        // into its children. The second loop runs until the reader is back at that depth or above,
        // which is the material's end tag.
        int depth = reader.Depth;

        while (reader.Depth == depth)
        {
            reader.Read();
        }

        while (reader.Depth > depth)
        {
            // Only non-empty child elements are handled. Text, whitespace and end tags are passed
            // over by the Read at the bottom of the loop.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "RM":
                        modelEditorMaterial.m_renderingMode = ParseHelper.GetValueAsString(reader);
                        break;
                    case "AC":
                        modelEditorMaterial.m_albedoColor = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "AT":
                        modelEditorMaterial.m_albedoTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MT":
                        modelEditorMaterial.m_metallicTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MV":
                        modelEditorMaterial.m_metallicValue = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "SV":
                        modelEditorMaterial.m_SmoothnessValue = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "NT":
                        modelEditorMaterial.m_NormalTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "NV":
                        modelEditorMaterial.m_NormalValue = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "HT":
                        modelEditorMaterial.m_HeightTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "HV":
                        modelEditorMaterial.m_HeightValue = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "OT":
                        modelEditorMaterial.m_OcclusionTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "OV":
                        modelEditorMaterial.m_OcclusionValue = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "ET":
                        modelEditorMaterial.m_EmissionTextureName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "EC":
                        modelEditorMaterial.m_EmissionColor = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "EG":
                        modelEditorMaterial.m_EmissionGlobalIlluminationValue = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "T":
                        modelEditorMaterial.m_tiling = ParseHelper.GetValueAsVector2(reader);
                        break;
                    case "TS":
                        modelEditorMaterial.m_tilingScale = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "O":
                        modelEditorMaterial.m_offset = ParseHelper.GetValueAsVector2(reader);
                        break;
                    case "MatFullName":
                        modelEditorMaterial.m_matFullName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MatFormatString":
                        modelEditorMaterial.m_matOriginalString = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MatswName":
                        modelEditorMaterial.m_swName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MatTexture":
                        // A texture cannot be read from XML, so this field is set to null.
                        modelEditorMaterial.m_matTexture = null;
                        break;
                    // Matches the field name, because m_renderQueue has no XmlElement attribute.
                    case "m_renderQueue":
                        modelEditorMaterial.m_renderQueue = ParseHelper.GetValueAsInt(reader);
                        break;
                    default:
                        UnityEngine.Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return modelEditorMaterial;
    }
}
