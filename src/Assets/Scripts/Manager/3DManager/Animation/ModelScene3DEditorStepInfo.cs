/*
 * Captures and restores the starting state of the objects animated in one editor step, and reports
 * the step's timing. InitInfosObject snapshots an object's local position and rotation plus the
 * rendering mode and colour of each material beneath it, and can write them back.
 * ModelScene3DEditorStepInfo owns the step's animation groups and builds one snapshot per distinct
 * object they touch, taking whole subtrees for exploded groups. It also resets all snapshots on
 * request, finds the step's end time and last group, and can be rebuilt from XML. Snapshots must
 * first be taken through CleanAndSetInitInfosObject or UpdateInfosObject before
 * ResetObjectsWithInitInfo has anything to restore.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

#region InitInfosObject
[Serializable]
public class InitInfosObject
{
    private GameObject _gameObject = null;
    private Vector3 _localPosition = Vector3.zero;
    private Quaternion _localRotation = Quaternion.identity;

    /// <summary>
    /// Flat lists filled in renderer-then-material traversal order; restoring depends on the
    /// hierarchy yielding the same order as it did at capture.
    /// </summary>
    private List<Color> m_startColor = new List<Color>();
    private List<float> m_materials = new List<float>();

    public InitInfosObject(GameObject gameObject)
    {
        _gameObject = gameObject;
        _localPosition = gameObject.transform.localPosition;
        _localRotation = gameObject.transform.localRotation;

        InitColorAndMat();
    }

    void InitColorAndMat()
    {
        m_startColor = new List<Color>();
        m_materials = new List<float>();
        var renderers = GetRendererObjectAndChilden();

        if (renderers != null && renderers.Count > 0)
        {
            foreach(Renderer ren in renderers)
            { 
                // Line renderers are skipped both here and on reset, which keeps the two
                // traversals aligned.
                if (ren.GetType() == typeof(LineRenderer))
                    continue;
                foreach (Material mat in ren.materials)
                {
                    // Modes and colours are recorded independently: a material without _Mode still
                    // adds a colour, and outline materials add a mode but no colour, which is why
                    // the reset keeps two separate indices.
                    if(mat.HasProperty("_Mode"))
                        m_materials.Add(mat.GetFloat("_Mode"));
                    if (!mat.name.Contains("OutlineFill") && !mat.name.Contains("OutlineMask"))
                        m_startColor.Add(mat.color);
                }
            }
        }
    }

    public GameObject GameObject => _gameObject;

    public void ResetToInit()
    {
        _gameObject.transform.localPosition = _localPosition;
        _gameObject.transform.localRotation = _localRotation;
        ResetColorAndMat();
    }
    void ResetColorAndMat()
    {
        var renderers = GetRendererObjectAndChilden();

        if (renderers != null && renderers.Count > 0)
        {
            int index = 0;
            int colorIndex = 0;
            foreach (Renderer ren in renderers)
            {
                if(ren.GetType() != typeof(LineRenderer))
                {
                    foreach (Material mat in ren.materials)
                    {
                        if (mat.HasProperty("_Mode"))
                        {
                            // The bounds checks stop a hierarchy that gained materials since
                            // capture from reading past the lists, and extra materials keep their
                            // current state; the mode is only rewritten when it differs from the
                            // recorded one.
                            if (m_materials.Count > index && mat.GetFloat("_Mode") != m_materials[index])
                                Utils.SetRenderMode(mat, (int)m_materials[index]);
                            index++;
                        }
                        if (!mat.name.Contains("OutlineFill") && !mat.name.Contains("OutlineMask"))
                        {
                            if (m_startColor.Count > colorIndex)
                                mat.color = m_startColor[colorIndex];
                            colorIndex++;
                        }
                    }

                    Collider col = ren.GetComponent<Collider>();

                    if (col != null)
                    {
                        // A fully transparent first material turns the collider off unless its
                        // _Mode is 0: alpha 0 with mode 3 disables it, while alpha 0 with mode 0,
                        // or any alpha above 0, enables it.
                        if (ren.material.color.a == 0 && !(ren.material.HasProperty("_Mode") && ren.material.GetFloat("_Mode") == 0))
                            col.enabled = false;
                        else
                            col.enabled = true;

                        // A direct child named Edge and tagged Edge is shown or hidden together
                        // with the collider.
                        Transform edges = ren.transform.Find("Edge");
                        if (edges != null && edges.CompareTag("Edge"))
                            edges.GetComponent<Renderer>().enabled = col.enabled;
                    }
                }
            }
        }
    }

    List<Renderer> GetRendererObjectAndChilden()
    {
        // Inactive children are included; renderers on objects tagged Edge or AnimationObject are
        // dropped, so they are neither captured nor reset.
        var renderers = _gameObject.GetComponentsInChildren<Renderer>(true).ToList<Renderer>();
        renderers.RemoveAll(renderer => renderer.gameObject.CompareTag("Edge") || renderer.gameObject.CompareTag("AnimationObject"));

        return renderers;
    }
}
#endregion

public class ModelScene3DEditorStepInfo
{
    [XmlArray("EditorAnimGroup")]
    public List<ModelScene3DEditorAnimGroup> m_editorAnimGroup;

    /// <summary>
    /// Runtime snapshots, excluded from XML and JSON, with at most one per GameObject.
    /// </summary>
    [XmlIgnore, JsonIgnore]
    protected List<InitInfosObject> _initInfosObjects = new List<InitInfosObject>();

    #region CTOR / COPY
    public ModelScene3DEditorStepInfo()
    {
        m_editorAnimGroup = new List<ModelScene3DEditorAnimGroup>();
    }

    /// <summary>
    /// Groups are duplicated through their own copy constructor; snapshots are not copied, and the
    /// copy starts with an empty list.
    /// </summary>
    public ModelScene3DEditorStepInfo(ModelScene3DEditorStepInfo toCopy)
    {
        this.m_editorAnimGroup = new List<ModelScene3DEditorAnimGroup>();
        foreach (var anim in toCopy.m_editorAnimGroup)
        {
            this.m_editorAnimGroup.Add(new ModelScene3DEditorAnimGroup(anim));
        }
        this._initInfosObjects = new List<InitInfosObject>();
    }
    #endregion

    #region Initialisation
    /// <summary>
    /// Rebuilds from scratch: exploded groups register every referenced object and its descendants,
    /// other groups only the referenced object, and objects already present are not added again.
    /// </summary>
    public void CleanAndSetInitInfosObject()
    {
        _initInfosObjects.Clear();
        if (m_editorAnimGroup != null && m_editorAnimGroup.Count > 0)
        {
            foreach (var group in m_editorAnimGroup)
            {
                if (group.m_editorsElements != null && group.m_editorsElements.Count > 0)
                {
                    if(group.GetAnimationType() == AnimationType.Exploded)
                    {
                        foreach (var elem in group.m_editorsElements)
                        {
                            if (elem.GoRef != null)
                                AddChildForExplodedView(elem.GoRef);
                        }
                    }
                    else
                    {
                        foreach (var elem in group.m_editorsElements)
                        {
                            if (elem.GoRef != null && !_initInfosObjects.Exists(o => o.GameObject == elem.GoRef))
                                _initInfosObjects.Add(new InitInfosObject(elem.GoRef));
                        }
                    }
                }
            }
        }
    }

    void AddChildForExplodedView(GameObject elem)
    {
        // A tagged object ends the recursion, so nothing below an Edge or AnimationObject object
        // is captured.
        if (!elem.CompareTag("Edge") && !elem.CompareTag("AnimationObject"))
        {
            if (!_initInfosObjects.Exists(o => o.GameObject == elem))
                _initInfosObjects.Add(new InitInfosObject(elem));

            var activeChildCount = elem.transform.childCount;
            if (activeChildCount > 0)
            {
                // Walks every child whether or not it is active.
                for (int i = 0; i < activeChildCount; i++)
                {
                    AddChildForExplodedView(elem.transform.GetChild(i).gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Unlike CleanAndSetInitInfosObject this keeps the existing snapshots and only adds objects
    /// not yet present, so state captured earlier is kept; with no groups at all it falls back to a
    /// full rebuild.
    /// </summary>
    public void UpdateInfosObject()
    {
        if (m_editorAnimGroup != null && m_editorAnimGroup.Count > 0)
        {
            foreach (var group in m_editorAnimGroup)
            {
                // A rotation group whose axis is linked to the {ROOT_OBJECT} placeholder is
                // rebound to the first child of SceneObjects; once the link has been renamed, the
                // condition no longer holds for that group.
                if (group.actualAnimationType.HasValue && group.actualAnimationType.Value && group.GetAnimationType() == AnimationType.Rotation
                    && group.m_editorsAxe.m_gameObjectLinked == "{ROOT_OBJECT}")
                {
                    var rootPlayer = GameObject.Find("SceneObjects").transform.GetChild(0).gameObject;
                    group.m_editorsAxe.m_gameObjectLinked = rootPlayer.name;
                    // The distance sign is flipped, the axis has y and z negated, it is turned
                    // into the root's local space, and it is stored as the Euler angles of a look
                    // rotation; the animation panel is then marked as modified.
                    group.m_editorsAxe.m_distance = -group.m_editorsAxe.m_distance;
                    Quaternion newAxe = Quaternion.LookRotation(rootPlayer.transform.InverseTransformDirection(new Vector3(group.m_editorsAxe.m_Axis.x, -group.m_editorsAxe.m_Axis.y, -group.m_editorsAxe.m_Axis.z)));
                    group.m_editorsAxe.m_Axis = newAxe.eulerAngles;
                    ViewEditor.Instance.SetAnimationPanelToModified();
                }

                if (group.m_editorsElements != null && group.m_editorsElements.Count > 0)
                {
                    foreach (var elem in group.m_editorsElements)
                    {
                        if (group.GetAnimationType() == AnimationType.Exploded)
                        {
                            if (elem.GoRef != null)
                                AddChildForExplodedView(elem.GoRef);
                        }
                        else
                        {
                            if (elem.GoRef != null && !_initInfosObjects.Exists(o => o.GameObject == elem.GoRef))
                                _initInfosObjects.Add(new InitInfosObject(elem.GoRef));
                        }
                    }
                }
            }
        }
        else
        {
            CleanAndSetInitInfosObject();
        }
    }
    #endregion

    #region Reset

    public void ResetObjectsWithInitInfo()
    {
        if (_initInfosObjects != null && _initInfosObjects.Count > 0)
        {
            foreach (var initObject in _initInfosObjects)
                initObject.ResetToInit();
        }
    }

    #endregion

    #region getter
    /// <summary>
    /// Returns the index of the group that ends last (delay plus duration), ignoring groups whose
    /// axis translation mode is NONSELECTED or NONSELECTEDAXELOCAL.
    /// </summary>
    public int GetLastGroupNbInDuration()
    {
        int groupNb = -1;
        float higherDuration = 0;
        int tmpNb = 0;
        if (m_editorAnimGroup.Count > 0)
        {
            foreach (var group in m_editorAnimGroup)
            {
                // The comparison uses <=, so ties go to the later group: two groups both ending at
                // 2 give index 1. Because the maximum starts at 0, a group ending at 0 still
                // qualifies, and one ending below 0 does not.
                if (higherDuration <= group.m_delay + group.m_duration && group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTED && group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL)
                {
                    higherDuration = group.m_delay + group.m_duration;
                    groupNb = tmpNb;
                }
                tmpNb++;
            }

            // When no group qualifies, a first Annotation or Ruler group with duration -1 that is
            // set to last the whole step is reported as index 0; otherwise the result stays -1,
            // which includes an empty list.
            if(groupNb == -1
                && (m_editorAnimGroup[0].GetAnimationType() == AnimationType.Annotation
                || m_editorAnimGroup[0].GetAnimationType() == AnimationType.Ruler)
                && m_editorAnimGroup[0].m_infos != null
                && m_editorAnimGroup[0].m_duration == -1
                && m_editorAnimGroup[0].m_infos.m_lastTheWholeStep)
            {
                groupNb = 0;
            }
        }
        return groupNb;
    }

    /// <summary>
    /// Uses the same selection as GetLastGroupNbInDuration but returns the end time: groups ending
    /// at 4 and 5 give 5, and 0 when no group qualifies.
    /// </summary>
    public float GetTotalDuration()
    {
        float higherDuration = 0;
        if (m_editorAnimGroup.Count > 0)
        {
            foreach (var group in m_editorAnimGroup)
            {
                if (higherDuration <= group.m_delay + group.m_duration && group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTED && group.m_editorsAxe.m_transMode != ModelScene3DEditorAxe.TranslationMode.NONSELECTEDAXELOCAL)
                {
                    higherDuration = group.m_delay + group.m_duration;
                }
            }
        }
        return higherDuration;
    }

    #endregion

    #region XML

    public static ModelScene3DEditorStepInfo ParseXml(XmlReader reader)
    {
        var stepInfo = new ModelScene3DEditorStepInfo();

        int outerDepth = reader.Depth;
        while (reader.Depth == outerDepth) // First, skip useless nodes
            reader.Read();

        // Then, read items
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    // The wrapper element only holds groups, so it is passed over and the loop
                    // steps into its children.
                    case "EditorAnimGroup": break;
                    // Each group element is handed to the group parser, and the Read below then
                    // continues from where that parser left the reader.
                    case "ModelScene3DEditorAnimGroup": stepInfo.m_editorAnimGroup.Add(ModelScene3DEditorAnimGroup.ParseXml(reader)); break;
                    default: Debug.LogWarning("reader.Name not found " + reader.Name); break;
                }
            }
            reader.Read();
        }

        return stepInfo;
    }
    #endregion
}
