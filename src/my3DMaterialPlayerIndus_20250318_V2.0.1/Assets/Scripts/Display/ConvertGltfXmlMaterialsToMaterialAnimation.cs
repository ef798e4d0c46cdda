using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Converts a non-standard XML material file into a UnityMaterial and material animations.
/// This class enables the use of materials in the animation tree (since they are not managed by default in our system).
/// It also loads a csv file to map decompressed material names.
/// </summary>
public class ConvertGltfXmlMaterialsToMaterialAnimation
{
    public List<ModelScene3DMaterialAnimation> listMaterialAnimation;

    private Dictionary<string, string> _textureNamePath = null;
    private List<MaterialElement> _listMatElement = null;

    /// <summary>
    /// Constructor for ConvertGltfXmlMaterialsToMaterialAnimation.
    /// Initializes the list of material animations and loads material data from CSV and JSON files.
    /// </summary>
    public ConvertGltfXmlMaterialsToMaterialAnimation()
    {
        listMaterialAnimation = new List<ModelScene3DMaterialAnimation>();

        if (_textureNamePath == null)
        {
            _textureNamePath = LoadAndParseCsv();
        }
        LoadJsonMaterials();
    }

    /// <summary>
    /// Creates a list of ModelScene3DMaterialAnimation from the given GameObject and material information.
    /// </summary>
    /// <param name="nodeGameobject">The GameObject node.</param>
    /// <param name="materialsInfos">List of material information.</param>
    /// <returns>List of ModelScene3DMaterialAnimation.</returns>
    public List<ModelScene3DMaterialAnimation> CreateMaterial3DAnimationFrom(GameObject nodeGameobject, List<MaterialsSWToGenerate> materialsInfos)
    {
        List<ModelScene3DMaterialAnimation> listMaterialAnimToReturn = new List<ModelScene3DMaterialAnimation>();

        foreach (MaterialsSWToGenerate matElement in materialsInfos)
        {
            // Entries with no name or named "default plastic" are skipped without any log.
            if (!string.IsNullOrEmpty(matElement._mat) && matElement._mat != "default plastic")
            {
                var matFullName = GetFullNameMaterialFromCSV(matElement._mat, _textureNamePath);

                if (!string.IsNullOrEmpty(matFullName))
                {
                    // A missing color falls back to opaque white.
                    Color matNewColor = matElement._color != null ? (Color)matElement._color : Color.white;
                    ModelScene3DMaterialAnimation newmaterialAnimation = new ModelScene3DMaterialAnimation();

                    newmaterialAnimation.m_material = GetMaterialFromMaterialsJson(matFullName, _listMatElement);

                    if (newmaterialAnimation.m_material != null)
                    {
                        newmaterialAnimation.m_material.m_albedoColor = matNewColor;
                        // Only an alpha of exactly 1 counts as opaque, using queue 2000. Any lower
                        // alpha, even 0.99, uses the transparent queue 3000 with Fade mode.
                        newmaterialAnimation.m_material.m_renderQueue = matNewColor.a == 1 ? 2000 : 3000;
                        newmaterialAnimation.m_material.m_renderingMode = matNewColor.a == 1 ? "Opaque" : "Fade";
                        newmaterialAnimation.m_material.m_matOriginalString = ChangeColorOfStringMaterial(newmaterialAnimation.m_material.m_matOriginalString, matNewColor);
                        newmaterialAnimation.m_material.m_swName = matElement._mat;
                        // The snapshot is taken after the color, queue, mode and name edits, so
                        // the stored original already carries the new color.
                        newmaterialAnimation.swOriginalModelMaterial = new ModelEditorMaterial(newmaterialAnimation.m_material);
                        newmaterialAnimation.ISswMaterial = true;
                        newmaterialAnimation.IndexSwMaterial = matElement._indexMat;
                        newmaterialAnimation.SetHashIdAndSceneObjectFullName(Utils.GetRecursiveNamePath(nodeGameobject));
                        newmaterialAnimation.swMatName = matElement._mat;

                        listMaterialAnimToReturn.Add(newmaterialAnimation);
                    }
                    else
                    {
                        Debug.LogError("m3p Error, Material SW not found in the materialList for mat name " + matFullName + " & short name is " + matElement._mat +
                           " for " + nodeGameobject.name);
                    }
                }
                else
                {
                    Debug.LogError("m3p Error, Material SW not found in the materialList for mat short name is " + matElement._mat +
                            " for " + nodeGameobject.name);
                }
            }
        }

        return listMaterialAnimToReturn;
    }

    /// <summary>
    /// Changes the color of the material string to the new color.
    /// </summary>
    /// <param name="mat">The material string.</param>
    /// <param name="newColor">The new color.</param>
    /// <returns>The modified material string.</returns>
    private string ChangeColorOfStringMaterial(string mat, Color newColor)
    {
        // The material string is '|'-separated and field 1 holds "r;g;b;a", with "-666" meaning no
        // color, which leaves the string unchanged. Field 1 needs at least four ';' parts,
        // otherwise an index exception is thrown. Example: "x|0.5;0.5;0.5;1|y" with opaque red
        // gives "x|1;0;0;1|y".
        if (mat.Split('|')[1] != "-666")
        {
            string[] col = mat.Split('|')[1].Split(';');
            col[0] = newColor.r.ToString();
            col[1] = newColor.g.ToString();
            col[2] = newColor.b.ToString();
            col[3] = newColor.a.ToString();

            string colorMatString = col[0] + ";" + col[1] + ";" + col[2] + ";" + col[3];

            mat = mat.Replace(mat.Split('|')[1], colorMatString);
        }

        return mat;
    }

    /// <summary>
    /// Downloads the specified materials.
    /// </summary>
    /// <param name="materialNames">The list of material names.</param>
    public void DownloadMaterials(List<string> materialNames)
    {
        // An empty list returns without loading the CSV or JSON data.
        if (materialNames.Count > 0)
        {
            if (_textureNamePath == null)
            {
                _textureNamePath = LoadAndParseCsv();
            }
            LoadJsonMaterials();

            foreach (var matName in materialNames)
            {
                if (!string.IsNullOrEmpty(matName))
                {
                    var matFullName = GetFullNameMaterialFromCSV(matName, _textureNamePath);

                    if (!string.IsNullOrEmpty(matFullName))
                    {
                        ModelEditorMaterial mat = GetMaterialFromMaterialsJson(matFullName, _listMatElement);

                        if (mat != null)
                        {
                            ModelEditorMaterial.CreateMaterial(mat);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the full name of the material from the CSV file.
    /// </summary>
    /// <param name="textureTFTName">The texture TFT name.</param>
    /// <param name="csv">The CSV dictionary.</param>
    /// <returns>The full name of the material.</returns>
    public static string GetFullNameMaterialFromCSV(string textureTFTName, Dictionary<string, string> csv)
    {
        string fullname = "";

        // Keys are stored lowercased, so the lookup is case-insensitive. An unknown name yields
        // "".
        if (csv.TryGetValue(textureTFTName.ToLower(), out fullname))
        {
            return fullname;
        }

        return "";
    }

    /// <summary>
    /// Loads the JSON materials.
    /// </summary>
    private void LoadJsonMaterials()
    {
        // Loads only once. If the resource is absent the list stays null, and the next call tries
        // again.
        if (_listMatElement == null)
        {
            TextAsset textJson = (TextAsset)Resources.Load("Materials/MaterialsToJson");

            if (textJson != null)
            {
                var jSon = textJson.ToString();
                _listMatElement = JsonHelper.FromJson<MaterialElement>(jSon).ToList(); ;
            }
        }
    }

    /// <summary>
    /// Loads and parses the CSV file.
    /// </summary>
    /// <returns>The dictionary of material names.</returns>
    private static Dictionary<string, string> LoadAndParseCsv()
    {
        // Lines are split on '\n' only; the leftover '\r' is stripped from the used fields below.
        var data = Resources.Load<TextAsset>("Materials/SWMaterialsCompare").text.Split('\n').ToList();
        Dictionary<string, string> matNameCompare = new Dictionary<string, string>();

        foreach (string element in data)
        {
            string[] csvSubData = element.Split(';');

            // The header row ("Original Path") and rows with empty columns 0, 1 or 3 are skipped.
            // Rows passing the length check must have at least four columns.
            if (csvSubData.Length > 1 && csvSubData[0] != "Original Path" && !string.IsNullOrEmpty(csvSubData[0])
                  && !string.IsNullOrEmpty(csvSubData[1]) && !string.IsNullOrEmpty(csvSubData[3]))
            {
                // Keeps the folder part of column 0 with its trailing backslash: "A\B\file.x" plus
                // column 1 "Steel" gives "A\B\Steel".
                string pathFolder = csvSubData[0].Replace(csvSubData[0].Split('\\').Last(), "");
                string fullname = pathFolder + csvSubData[1];

                var codenomid = csvSubData[3].Replace("\r", "").Replace("\t", "").Replace("\"", "").ToLower();
                fullname = fullname.Replace("\r", "").Replace("\t", "").Replace("\"", "").ToLower();

                // For a duplicate code, the first row wins and later rows are ignored.
                if (!matNameCompare.ContainsKey(codenomid))
                {
                    matNameCompare.Add(codenomid, fullname);
                }
            }
        }
        return matNameCompare;
    }

    /// <summary>
    /// Gets the material from the materials JSON.
    /// </summary>
    /// <param name="pathname">The path name.</param>
    /// <param name="ListMat">The list of materials.</param>
    /// <param name="level">The level of recursion.</param>
    /// <returns>The material.</returns>
    private ModelEditorMaterial GetMaterialFromMaterialsJson(string pathname, List<MaterialElement> ListMat, int level = 0)
    {
        // Each recursion level matches one more path segment against one more folder depth. For
        // "Metal\Steel\Brushed", level 0 seeks "metal" and level 1 seeks "metal\steel". Spaces and
        // underscores are dropped from the sought path. Returns null when no element matches at a
        // level.
        string[] arrayPath = pathname.Split('\\');

        string pathToSeek = arrayPath[0];

        for (int i = 1; i < arrayPath.Length; i++)
        {
            if (level >= i)
            {
                pathToSeek = pathToSeek + "\\" + arrayPath[i];
            }
        }
        pathToSeek = pathToSeek.ToLower().Replace(" ", "").Replace("_", "");

        ModelEditorMaterial matToReturn = null;

        foreach (MaterialElement element in ListMat)
        {
            // Element names are lowercased, stripped of spaces and have underscores turned into
            // backslashes before comparing. The first matching element wins.
            if (element._name.ToLower().Replace(" ", "").Replace('_', '\\') == pathToSeek)
            {
                if (!element._isFolder)
                {
                    matToReturn = new ModelEditorMaterial(element._matInfo);
                    matToReturn.m_matOriginalString = element._matInfo;
                    matToReturn.m_matFullName = element._name;
                    break;
                }
                else
                {
                    matToReturn = GetMaterialFromMaterialsJson(pathname, element._ListMaterialElement, level + 1);
                    break;
                }
            }
        }
        return matToReturn;
    }
}
