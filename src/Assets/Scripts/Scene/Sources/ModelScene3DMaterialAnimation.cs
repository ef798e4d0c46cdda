/*
 * Applies an edited material to a GameObject and its descendants, and can restore what they wore
 * before. InitAnim snapshots the tree's materials as strings into a MaterialSave tree. StartAnim
 * runs a coroutine on ResourcesManager that tints every renderer with a colour material, waits for
 * the full material to load, and assigns it down the hierarchy through one coroutine per child; it
 * then applies transform alpha and releases the camera. RewindMaterial walks the saved tree to
 * rebuild and reassign the originals. Children tagged Edge or AnimationObject are skipped when
 * applying. With ISswMaterial set, only slots whose cleaned name equals swMatName are touched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

[System.Serializable]
public class ModelScene3DMaterialAnimation : ModelScene3DAnimation
{
    /// <summary>
    /// Snapshot of the object's materials before the change. It is ignored by XML and JSON, so it
    /// exists only at runtime and is built by InitAnim.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public MaterialSave m_backMaterialList = null;


    [XmlElement("Material")]
    public ModelEditorMaterial m_material = new ModelEditorMaterial();

    /// <summary>
    /// Names of the child coroutines still running. The whole ChangeMaterial tree shares this list,
    /// and deleteCoroutine empties it.
    /// </summary>
    private List<string> CoroutineApllicationList;
    /// <summary>
    /// Set once no child coroutine remains, or when a skipped child is met; the first pass of
    /// ChangeMaterial waits on it.
    /// </summary>
    private bool finishedApplication = false;

    /// <summary>
    /// Runtime-only selection. When true, only material slots whose name, stripped of " (Instance)"
    /// and "-effect", equals swMatName are changed, and the slot at IndexSwMaterial is tried first.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public bool ISswMaterial = false;

    [XmlIgnore]
    [JsonIgnore]
    public int IndexSwMaterial = -1;

    [XmlIgnore]
    [JsonIgnore]
    public string swMatName = "";

    [XmlIgnore]
    [JsonIgnore]
    public ModelEditorMaterial swOriginalModelMaterial;


    //::::::::::::::::::::
    #region Methodes public
    //::::::::::::::::::::
    public ModelScene3DMaterialAnimation()
    {
    }

    /// <summary>
    /// Shares the source's MaterialSave snapshot but builds a new ModelEditorMaterial from the
    /// source's material, so CompareAnimation between the two reports false.
    /// </summary>
    public ModelScene3DMaterialAnimation(ModelScene3DMaterialAnimation toCopy)
    {
        m_hashNameObject = toCopy.m_hashNameObject;
        m_delay = toCopy.m_delay;
        m_duration = toCopy.m_duration;
        m_backMaterialList = toCopy.m_backMaterialList;
        finishedApplication = toCopy.finishedApplication;
        ISswMaterial = toCopy.ISswMaterial;
        IndexSwMaterial = toCopy.IndexSwMaterial;
        swMatName = toCopy.swMatName;
        swOriginalModelMaterial = toCopy.swOriginalModelMaterial;

        m_material = new ModelEditorMaterial(toCopy.m_material);
    }

    public override bool IsAnimation()
    {
        return false;
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DMaterialAnimation(this);
    }

    /// <summary>
    /// Applies the material whenever obj is set; startAnim, mode and endTime play no part.
    /// </summary>
    public override void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1)
    {
        if (obj != null)
        {
            ResourcesManager.Instance.StartCoroutine(StartAnimIEnumerator(obj));
        }
    }

    /// <summary>
    /// Waits for the whole ChangeMaterial tree to finish before notifying the model viewer and
    /// unfreezing camera rendering, so those steps see the final materials.
    /// </summary>
    public IEnumerator StartAnimIEnumerator(GameObject obj)
    {
        CoroutineApllicationList = new List<string>();
        finishedApplication = false;
        yield return ResourcesManager.Instance.StartCoroutine(ChangeMaterial(obj));
        if (AbstractControler.IsModelViewerMode)
        {
            ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFColor");
            AbstractView.AbstractInstance.SetTreeViewNodeState();
        }
        CameraManager.Instance.UnFreezeCamRender();
    }

    public override void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        if (obj == null)
        {
            Debug.LogWarning("Null object " + m_fullNameGameObject);
            return;
        }

        base.InitAnim(obj, mode);

        // A snapshot is taken only when none exists or the previous one never completed, so
        // repeated InitAnim calls keep the materials from before the first change.
        if ((m_backMaterialList == null) || ((m_backMaterialList != null) && (!m_backMaterialList._isInit)))
        {
            m_backMaterialList = new MaterialSave();
            CreateMaterialSave(obj, m_backMaterialList);
        }
    }

    public override void SetAnimTo(bool toStart, GameObject obj)
    {
    }

    public void Play()
    {
    }

    public void Rewind(GameObject obj)
    {
        RewindMaterial(obj, m_backMaterialList);
    }

    /// <summary>
    /// Restores materials from a MaterialSave, then recurses into the children with the matching
    /// child entry. Only the first ListMat.Count slots are reassigned; any extra renderer slots
    /// keep their current material.
    /// </summary>
    public void RewindMaterial(GameObject obj, MaterialSave ms)
    {
        if (obj == null)
            return;

        if (ms != null)
        {
            if (ms.m_backMaterial != null)
            {
                Renderer r = obj.GetComponent<Renderer>();

                if (r != null)
                {
                    List<Material> ListMat = new List<Material>();
                    foreach (string str in ms.m_backMaterial)
                    {
                        if (str == null) continue;   // the outline's materials have no string
                        ListMat.Add(ModelEditorMaterial.CreateMaterial(new ModelEditorMaterial(str)));
                    }

                    for (int i = 0; i < r.materials.Length; ++i)
                    {
                        Material mat = r.materials[i];
                        if (i < ListMat.Count)
                            ModelEditorMaterial.AffectMaterial(ref mat, ListMat[i], true);
                    }
                }
            }
        }

        // i2 counts every child, including Edge and AnimationObject ones, because
        // CreateMaterialSave stored one entry per child in order. Skipping the counter for those
        // children would pair later children with the wrong entries.
        int i2 = 0;
        foreach (Transform child in obj.transform)
        {
            if (ms != null && ms.m_ChildMaterial != null && i2 < ms.m_ChildMaterial.Count && !child.gameObject.CompareTag("Edge") && !child.gameObject.CompareTag("AnimationObject"))
            {
                RewindMaterial(child.gameObject, ms.m_ChildMaterial[i2]);
            }
            i2++;
        }
    }

    /// <summary>
    /// The first pass (mat null) loads the material. Child passes receive the already loaded mat
    /// and never yield, so each one runs to its end inside StartCoroutine.
    /// </summary>
    IEnumerator ChangeMaterial(GameObject obj, Material mat = null, bool firstpass = true)
    {
        if (mat == null)
        {
            ModelEditorMaterialLoader meml = new ModelEditorMaterialLoader();
            // Tints the whole tree with a colour-only material straight away; the loop below then
            // waits until the loader reports that every part has loaded.
            ApplyColorToAll(obj, meml);
            mat = meml.CreateMaterial(m_material);
            while (!meml.isAllLoaded)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        if (m_material != null)
        {
            Renderer r = obj.GetComponent<Renderer>();
            if ((r != null))
            {
                bool unused = false;
                if (!ISswMaterial)
                {
                    for (int i = 0; i < r.materials.Length; ++i)
                    {
                        Material mat2 = r.materials[i];
                        // unused keeps the result of the latest AffectMaterial call and decides
                        // below whether UVs are created for the mesh.
                        unused = ModelEditorMaterial.AffectMaterial(ref mat2, mat, false); ;
                    }
                }
                else
                {
                    // mat_isSwone stays true until a slot has been changed. The slot at
                    // IndexSwMaterial is tried first, and all slots are scanned by name only if
                    // that index is unset, out of range or not matching. Slots with a DAE texture
                    // are left alone.
                    bool mat_isSwone = true;
                    if (IndexSwMaterial != -1 && IndexSwMaterial < r.materials.Length)
                    {
                        Material mat2 = r.materials[IndexSwMaterial];
                        bool good = swMatName == mat2.name.Replace(" (Instance)", "").Replace("-effect", "");

                        if (good && !Utils.IsTextureDAE(mat2))
                        {
                            unused = ModelEditorMaterial.AffectMaterial(ref mat2, mat, false);
                            mat_isSwone = false;
                        }

                    }

                    if (mat_isSwone)
                    {
                        for (int i = 0; i < r.materials.Length; ++i)
                        {
                            Material mat2 = r.materials[i];
                            bool good = swMatName == mat2.name.Replace(" (Instance)", "").Replace("-effect", "");

                            if (good && !Utils.IsTextureDAE(mat2))
                            {
                                unused = ModelEditorMaterial.AffectMaterial(ref mat2, mat, false);
                                mat_isSwone = false;
                            }
                        }
                    }

                    if (mat_isSwone)
                    {
                        // Objects whose name ends with ']' may have no matching slot, and nothing
                        // is logged for them.
                        if (!obj.name.EndsWith("]"))
                        {
                            Debug.LogError("Material not found to update for " + swMatName + " on " + obj.name);
                        }
                    }
                }

                if (unused)
                {
                    Mesh objMesh = obj.GetComponent<MeshFilter>().mesh;
                    ModelEditorMaterial.CreateUV(ref objMesh);
                }
            }
        }

        // Each kept child is registered by name before its coroutine starts. Because a child pass
        // never yields, it finishes at once and removes its own name. E.g. with children A and B:
        // A is added, then removed, and the count of 0 sets finishedApplication; B is then added
        // and removed the same way.
        foreach (Transform child in obj.transform)
        {
            if (!child.gameObject.CompareTag("Edge") && !child.gameObject.CompareTag("AnimationObject"))
            {
                CoroutineApllicationList.Add(child.name);
                ResourcesManager.Instance.StartCoroutine(ChangeMaterial(child.gameObject, mat, false));
            }
            else
            {
                // A skipped child marks the application as finished directly, since no coroutine
                // is started for it.
                finishedApplication = true;
            }
        }

        if (!firstpass)
            deleteCoroutine(obj.name);
        else
        {
            // Only the first pass waits, and only when the object has children. The
            // transform-setter alpha is then applied by the scene of the current mode: editor,
            // preview, or otherwise the external viewer.
            if ((obj != null) && obj.transform.childCount > 0)
                while (!finishedApplication)
                {
                    yield return new WaitForEndOfFrame();
                }

            if (AbstractControler.IsEditorMode)
            {
                ModelEditor.Instance.Scene.ApplyTransformSetterAlphaForObject(obj.name);
            }
            else if (AbstractControler.IsPreviewMode)
            {
                ModelPreview.Instance.Scene.ApplyTransformSetterAlphaForObject(obj.name);
            }
            else
            {
                ModelExternalViewer.Instance.Scene.ApplyTransformSetterAlphaForObject(obj.name);
            }
        }
    }

    /// <summary>
    /// The colour material is built once at the top call and passed down, so every renderer in the
    /// tree shares it. LineRenderers and DAE-textured slots are never tinted.
    /// </summary>
    void ApplyColorToAll(GameObject obj, ModelEditorMaterialLoader meml, Material Mat = null)
    {
        if (Mat == null)
        {
            Mat = meml.CreateColorMaterial(m_material);
        }

        Renderer r = obj.GetComponent<Renderer>();
        if (r != null && !(r is LineRenderer))
        {
            if (!ISswMaterial)
            {
                for (int i = 0; i < r.materials.Length; ++i)
                {
                    Material mat = r.materials[i];
                    if (!Utils.IsTextureDAE(mat))
                    {
                        ModelEditorMaterial.AffectColorMaterial(ref mat, Mat);
                    }
                }
            }
            else
            {
                for (int i = 0; i < r.materials.Length; ++i)
                {
                    Material mat = r.materials[i];
                    bool good = swMatName == mat.name.Replace(" (Instance)", "").Replace("-effect", "");

                    if (good && !Utils.IsTextureDAE(mat))
                    {
                        ModelEditorMaterial.AffectColorMaterial(ref mat, Mat);
                    }
                }
            }
        }

        foreach (Transform child in obj.transform)
        {
            if (!child.gameObject.CompareTag("Edge") && !child.gameObject.CompareTag("AnimationObject"))
            {
                ApplyColorToAll(child.gameObject, meml, Mat);
            }
        }
    }

    /// <summary>
    /// Serialises every slot of every renderer in the tree, including Edge and AnimationObject
    /// children, so the child entries line up with the transform's child order. A slot whose
    /// cleaned name equals m_material.m_swName stores m_material.m_matOriginalString, when that
    /// string is present, instead of the slot's current state. _isInit is set only after all
    /// children have been saved.
    /// </summary>
    void CreateMaterialSave(GameObject obj, MaterialSave m_bMat)
    {
        //Sauvegarde du matériel original
        Renderer r = obj.GetComponent<Renderer>();
        if (r != null)
        {
            m_bMat.m_backMaterial = new string[r.materials.Length];
            for (int i = 0; i < r.materials.Length; ++i)
            {
                Material _mat = r.materials[i];

                if ((m_material.m_matOriginalString != null) && (m_material.m_swName == _mat.name.Replace(" (Instance)", "").Replace("-effect", "")))
                {
                    m_bMat.m_backMaterial[i] = (m_material.m_matOriginalString == null) ? ModelEditorMaterial.CreateStringByMaterial(_mat, false) : m_material.m_matOriginalString;
                }
                else
                {
                    m_bMat.m_backMaterial[i] = ModelEditorMaterial.CreateStringByMaterial(_mat, false);
                }
            }
        }

        m_bMat.m_ChildMaterial = new List<MaterialSave>();
        foreach (Transform child in obj.transform)
        {
            MaterialSave childMat = new MaterialSave();
            m_bMat.m_ChildMaterial.Add(childMat);
            CreateMaterialSave(child.gameObject, childMat);
        }

        m_bMat._isInit = true;
    }



    public override void Kill()
    {
        base.Kill();
        if (AbstractControler.IsExternalViewerMode)
        {
            if (m_GameObject != null)
            {
                Debug.Log("We have remove the rewind function for material");
            }
        }
    }

    /// <summary>
    /// Removes one occurrence of the name, and each duplicate child name was added once, so every
    /// removal still balances. The flag turns true when the list becomes empty.
    /// </summary>
    void deleteCoroutine(string cor)
    {
        CoroutineApllicationList.Remove(cor);
        if (CoroutineApllicationList.Count == 0) finishedApplication = true;
    }
    //::::::::::::::::::::
    #endregion

    void DebugLogParams(GameObject obj)
    {
        Debug.Log("______________START______________");
        Debug.Log("obj>" + obj);
        Debug.Log("obj.renderer>" + obj.GetComponent<Renderer>());
        Debug.Log("obj.renderer.material>" + obj.GetComponent<Renderer>().material);
        Debug.Log("______________END______________");
    }

    /// <summary>
    /// Compares by reference: true only when both animations hold the same ModelEditorMaterial
    /// instance, not merely equal values.
    /// </summary>
    public bool CompareAnimation(ModelScene3DMaterialAnimation anim)
    {
        if (!ReferenceEquals(anim.m_material, m_material))
            return false;
        return true;
    }



    /// <summary>
    /// Uses the same depth-based walk as ModelScene3DLight.ParseXml: nodes at the start depth are
    /// skipped, deeper non-empty elements fill fields, and unknown names log a warning. The
    /// Material element is read by ModelEditorMaterial.ParseXml.
    /// </summary>
    public static ModelScene3DMaterialAnimation ParseXml(XmlReader reader)
    {
        #region creation de l'objet
        ModelScene3DMaterialAnimation c_obj = new ModelScene3DMaterialAnimation();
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
                    #region AnimatedCamera attribute

                    case "Material":
                        c_obj.m_material = ModelEditorMaterial.ParseXml(reader);
                        break;
                    case "IdHashObject":
                        c_obj.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Delay":
                        c_obj.m_delay = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Duration":
                        c_obj.m_duration = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "LastAnimationInStep":
                        c_obj.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
                        break;

                    #endregion

                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }

            reader.Read();
        }
        return c_obj;
    }

}




/// <summary>
/// A tree of material snapshots. m_backMaterial holds one serialised string per renderer slot and
/// stays null when the object has no renderer; m_ChildMaterial holds one entry per child transform,
/// in order.
/// </summary>
public class MaterialSave
{
    public bool _isInit = false;

    public string[] m_backMaterial;
    public List<MaterialSave> m_ChildMaterial;
}
