/*
 * Describes one exploded-view animation that moves a set of scene objects along per-object local
 * axes by given values, and builds the ExplodedViewAnimation component that plays it. InitAnim
 * first turns the stored full names into scene objects (only while the object list is still empty)
 * and then hands over to the base initialisation. CreateAnimation attaches the player component to
 * a shared placeholder GameObject and passes it delay, duration, axes, values and objects.
 * InverseAnimation mirrors the timing inside a total duration and negates the values so the step
 * plays backwards. ParseXml rebuilds an instance from an XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelScene3DExplodedViewAnimation : ModelScene3DManualAbstractAnimation
{
    [SerializeField]
    public bool m_isInversed = false;

    [SerializeField]
    public List<Vector3> m_axisLocal = new List<Vector3>();

    [SerializeField]
    public List<float> m_values = new List<float>();

    [SerializeField]
    public List<int> m_hashNameObjects = new List<int>();

    [SerializeField]
    public int m_levelImpacted = -1;

    [SerializeField]
    public float m_distance = -1;

    [SerializeField]
    public int m_groupLinkedIndex = -1;

    /// <summary>
    /// Runtime-only names, excluded from XML and JSON; GetAllGameObjects resolves them into
    /// m_gameObjects in the same order.
    /// </summary>
    [XmlIgnore, JsonIgnore]
    public List<string> m_fullNameGameObjects = new List<string>();

    [XmlIgnore, JsonIgnore]
    public List<GameObject> m_gameObjects = new List<GameObject>();

    #region CTOR / COPY

    public ModelScene3DExplodedViewAnimation() { }
    /// <summary>
    /// Only m_values gets a new list, so inverting the copy leaves the source's values untouched;
    /// the axis, hash, name and object lists are the same instances in both objects, so changing
    /// their contents affects both.
    /// </summary>
    public ModelScene3DExplodedViewAnimation(ModelScene3DExplodedViewAnimation toCopy)
    {
        m_hashNameObject = toCopy.m_hashNameObject;
        m_duration = toCopy.m_duration;
        m_delay = toCopy.m_delay;
        m_isLastAnimation = toCopy.m_isLastAnimation;
        m_axisLocal = toCopy.m_axisLocal;
        m_values = new List<float>(toCopy.m_values);
        m_groupLinkedIndex = toCopy.m_groupLinkedIndex;
        m_distance = toCopy.m_distance;
        m_hashNameObjects = toCopy.m_hashNameObjects;
        m_fullNameGameObjects = toCopy.m_fullNameGameObjects;
        m_gameObjects = toCopy.m_gameObjects;
        m_isInversed = toCopy.m_isInversed;
        m_levelImpacted = toCopy.m_levelImpacted;
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DExplodedViewAnimation(this);
    }

    #endregion

    #region Init
    public override void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        // Objects are resolved only once; a list that is already filled, for example one shared by
        // the copy constructor, is reused as it stands.
        if (m_gameObjects.Count == 0)
            GetAllGameObjects();
        base.InitAnim(obj, mode);
    }

    void GetAllGameObjects()
    {
        // Whatever the scene lookup returns is appended for each name, so index i of m_gameObjects
        // lines up with index i of m_fullNameGameObjects.
        if (m_fullNameGameObjects.Count > 0)
        {
            foreach (var goName in m_fullNameGameObjects)
            {
                GameObject go = Utils.FindObjectInSceneByName(goName);
                m_gameObjects.Add(go);
            }
        }
    }

    protected override void CreateAnimation(GameObject obj)
    {
        base.CreateAnimation(obj);

        GameObject nullgo = null;
        // The placeholder GameObject is created on first use and then shared, so each call adds
        // one more ExplodedViewAnimation component to the same object.
        if (ResourcesManager._nullGameObject == null)
            ResourcesManager._nullGameObject = new GameObject("NullGameObject");
        nullgo = ResourcesManager._nullGameObject;
        m_animation = nullgo.AddComponent<ExplodedViewAnimation>();
        ((ExplodedViewAnimation)m_animation).Init(m_delay, m_duration, m_axisLocal, m_values, m_gameObjects);
        // Only the animation flagged as last in its step registers EndAnimation to run on
        // completion.
        if (m_isLastAnimation)
            m_animation.OnComplete(new Callback(EndAnimation));

    }
    #endregion

    #region Compare
    /// <summary>
    /// Compares delay, duration, values, axes, object names, the inversion flag and the impacted
    /// level; distance, linked group index and the hash lists are not part of the comparison.
    /// </summary>
    public bool CompareAnimation(ModelScene3DExplodedViewAnimation anim)
    {
        if (anim.m_delay != m_delay
                || anim.m_duration != m_duration
                || !SameList(anim.m_values, m_values)
                || !SameList(anim.m_axisLocal, m_axisLocal)
                || !SameList(anim.m_fullNameGameObjects, m_fullNameGameObjects)
                || anim.m_isInversed != m_isInversed
                || anim.m_levelImpacted != m_levelImpacted)
            return false;
        return true;
    }

    private static bool SameList<T>(List<T> a, List<T> b)
    {
        // The same instance, including both null, counts as equal, and exactly one null does not;
        // otherwise the elements are compared in order with default equality.
        if (a == b)
            return true;
        if (a == null || b == null)
            return false;
        return a.SequenceEqual(b);
    }
    #endregion

    public override void InverseAnimation(float totalDuration)
    {
        // Mirrors the start time inside the total: with total 10, duration 3 and delay 2 the new
        // delay is 5, so a run over 2 to 5 becomes 5 to 8.
        m_delay = totalDuration - m_duration - m_delay;
        // Negating each value reverses the displacement; calling the method twice restores delay
        // and values, but m_isInversed stays true.
        for (int i = 0; i < m_values.Count; i++)
        {
            m_values[i] = -m_values[i];
        }

        m_isInversed = true;
    }

    public override List<int> GetHashNameObjectsAnimation()
    {
        return m_hashNameObjects;
    }

    #region XML

    new public static ModelScene3DExplodedViewAnimation ParseXml(XmlReader reader)
    {
        var anim = new ModelScene3DExplodedViewAnimation();

        // Read infos about animations
        int outerDepth = reader.Depth;
        // Moves past the opening element itself so the loop below starts on its children.
        while (reader.Depth == outerDepth) // First, skip useless nodes
            reader.Read();

        // Then, read items
        while (reader.Depth > outerDepth)
        {
            // Empty elements carry no value and are skipped; every node, handled or not, is
            // advanced by the Read at the end of the loop.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) // Only work with not empty Elements
            {
                switch (reader.Name)
                {
                    case "m_axisLocal": anim.m_axisLocal = ParseHelper.GetValueAsListVector3(reader); break;
                    case "m_values": anim.m_values = ParseHelper.GetValueAsListFloat(reader); break;
                    case "m_hashNameObjects": anim.m_hashNameObjects = ParseHelper.GetValueAsListInt(reader); break;
                    case "m_isInversed": anim.m_isInversed = ParseHelper.GetValueAsBool(reader); break;
                    case "m_levelImpacted": anim.m_levelImpacted = ParseHelper.GetValueAsInt(reader); break;
                    case "m_groupLinkedIndex": anim.m_groupLinkedIndex = ParseHelper.GetValueAsInt(reader); break;

                    // These tags fill fields inherited from the base class.
                    case "IdHashObject": anim.m_hashNameObject = ParseHelper.GetValueAsInt(reader); break;
                    case "Delay": anim.m_delay = ParseHelper.GetValueAsFloat(reader); break;
                    case "Duration": anim.m_duration = ParseHelper.GetValueAsFloat(reader); break;
                    case "LastAnimationInStep": anim.m_isLastAnimation = ParseHelper.GetValueAsBool(reader); break;
                    case "m_distance": anim.m_distance = ParseHelper.GetValueAsFloat(reader); break;

                    // Unknown tags are logged and skipped, and parsing carries on.
                    default: Debug.LogWarning("reader.Name not found " + reader.Name); break;
                }
            }
            reader.Read();
        }

        return anim;
    }
    #endregion
}
