/*
 * Describes a ruler measurement shown during a step: its type, start points, orientation,
 * distance, shift and optional curve points, plus an optional second object referenced by hash. At
 * run time CreateAnimation puts a RulerAnimation component on one shared RulerContainer object at
 * the world origin and hands it this instance. Kill destroys that component, and SetAnimTo only
 * calls Kill. InverseAnimation and GetTotalDuration treat a ruler that lasts the whole step
 * differently from a timed one. CompareAnimation checks timing, geometry, hashes and curve points,
 * and ParseXml reads the XML form.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

[Serializable]
public class ModelScene3DRulerAnimation : ModelScene3DManualAbstractAnimation
{
    /// <summary>
    /// When true, the ruler counts only its delay toward the total duration and starts at 0 after
    /// inversion.
    /// </summary>
    [XmlElement("LastTheWholeStep")]
    public bool m_lastTheWholeStep;
    [XmlElement("Fade")]
    public bool m_fade;
    [XmlElement("RulerType")]
    public RulerPreview.RulerType m_rulerType;
    [XmlElement("LineStartPoint")]
    public Vector3 m_lineStartPoint;
    [XmlElement("LocalOrientation")]
    public Vector3 m_LocalOrientation;
    [XmlElement("Distance")]
    public float m_distance;
    [XmlElement("Shift")]
    public Vector3 m_shift;
    [XmlElement("SecondLineStartPoint")]
    public Vector3 m_secondLineStartPoint;

    /// <summary>
    /// Runtime-only: both XML and JSON serialization ignore it, as they do the full second-object
    /// name below; only the hash is persisted.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public GameObject m_SecondGameObject;

    [XmlArray("CurvePoints")]
    public List<Vector3> m_curvePoints;

    [XmlElement("IdHashSecondObject")]
    public int m_hashNameSecondObject = -1;

    [JsonIgnore]
    [XmlIgnore]
    public string m_fullNameSecondGameObject = "";

    /// <summary>
    /// Static, so every ruler animation shares one container, created on first use.
    /// </summary>
    private static GameObject m_RulerContainer;

    public ModelScene3DRulerAnimation() { }

    /// <summary>
    /// m_curvePoints is copied by reference, so the copy and the source share one list and an edit
    /// to either shows in both. m_SecondGameObject and m_fullNameSecondGameObject are not carried
    /// over.
    /// </summary>
    public ModelScene3DRulerAnimation(ModelScene3DRulerAnimation toCopy)
    {
        m_duration = toCopy.m_duration;
        m_delay = toCopy.m_delay;
        m_hashNameObject = toCopy.m_hashNameObject;
        m_isLastAnimation = toCopy.m_isLastAnimation;

        m_rulerType = toCopy.m_rulerType;
        m_lineStartPoint = toCopy.m_lineStartPoint;
        m_shift = toCopy.m_shift;
        m_secondLineStartPoint = toCopy.m_secondLineStartPoint;

        m_lastTheWholeStep = toCopy.m_lastTheWholeStep;
        m_fade = toCopy.m_fade;

        m_hashNameSecondObject = toCopy.m_hashNameSecondObject;

        m_distance = toCopy.m_distance;
        m_LocalOrientation = toCopy.m_LocalOrientation;

        m_curvePoints = toCopy.m_curvePoints;
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DRulerAnimation(this);
    }

    /// <summary>
    /// Stores the name and its Animator.StringToHash value together, the same hashing
    /// ModelScene3DObject uses, so the hash can match an object record's m_hashName for the same
    /// path.
    /// </summary>
    public void SetHashIdAndSceneSecondObjectFullName(string fullName)
    {
        this.m_fullNameSecondGameObject = fullName;
        this.m_hashNameSecondObject = Animator.StringToHash(fullName);
    }

    public override void SetAnimTo(bool toStart, GameObject obj)
    {
        // Both directions only remove the ruler component.
        Kill();
    }

    /// <summary>
    /// Destroys the component as well as stopping it, and clears the field so the next
    /// CreateAnimation starts from scratch; a second call finds null and does nothing.
    /// </summary>
    public override void Kill()
    {
        if (m_animation != null)
        {
            m_animation.Kill();
            MonoBehaviour.Destroy(m_animation);
            m_animation = null;
        }
    }
    protected override void CreateAnimation(GameObject obj)
    {
        Debug.Log("We are create the anim");

        #region Check that animation was previously created
        if (m_animation != null)
        {
            Kill();
        }
        #endregion

        if (obj == null)
        {
            if (ResourcesManager._nullGameObject == null)
            {
                ResourcesManager._nullGameObject = new GameObject("NullGameObject");
            }
            obj = ResourcesManager._nullGameObject;
        }

        // Created once, at the origin with identity rotation; later calls reuse it, even after
        // Kill, because Kill removes only the component.
        if (m_RulerContainer == null)
        {
            m_RulerContainer = new GameObject("RulerContainer");
            m_RulerContainer.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        }

        // The component goes on the shared container, not on obj.
        m_animation = m_RulerContainer.AddComponent<RulerAnimation>();

        // Only the last animation in a step reports completion, through EndAnimation.
        if (m_isLastAnimation)
        {
            m_animation.OnComplete(new Callback(this.EndAnimation));
        }

        //Ruler Preview
        ((RulerAnimation)m_animation).Init(this, m_RulerContainer);
    }

    /// <summary>
    /// This function compares a ModelScene3DRulerAnimation component with another one passed as a parameter. 
    /// Returns true if they are exactly the same in all aspects, false if they differ in any aspect.
    /// </summary>
	/// <param name="objectToCompare"> ModelScene3DRulerAnimation which will be compared to the object performing the code. 
	/// <returns>
	/// Bool which will be true if the objects are equal or false if any aspect differs.
    public bool CompareAnimation(ModelScene3DRulerAnimation anim)
    {
        // Unlike the rotation comparison, this one also checks the last-in-step flag and both
        // object hashes. Vector3 fields use Unity's approximate equality.
        if (anim.m_delay != m_delay
            || anim.m_duration != m_duration
            || anim.m_isLastAnimation != m_isLastAnimation
            || anim.m_lineStartPoint != m_lineStartPoint
            || anim.m_shift != m_shift
            || anim.m_secondLineStartPoint != m_secondLineStartPoint
            || anim.m_lastTheWholeStep != m_lastTheWholeStep
            || anim.m_fade != m_fade
            || anim.m_LocalOrientation != m_LocalOrientation
            || anim.m_distance != m_distance
            || anim.m_rulerType != m_rulerType
            || anim.m_hashNameObject != m_hashNameObject
            || anim.m_hashNameSecondObject != m_hashNameSecondObject
            || !SameCurvePoints(anim.m_curvePoints, m_curvePoints))
        {
            return false;
        }

        return true;
    }

    private static bool SameCurvePoints(List<Vector3> a, List<Vector3> b)
    {
        // Null and empty lists count as the same: null against an empty list gives counts 0 and 0
        // and returns true. Otherwise the points must match pairwise and in order.
        int countA = a == null ? 0 : a.Count;
        int countB = b == null ? 0 : b.Count;
        if (countA != countB)
        {
            return false;
        }
        for (int i = 0; i < countA; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Invert the animation using the totalDuration as a parameter, with the delay and duration.
    /// This is used because the visual video inverts the animation.
    /// </summary>
	/// <param name="totalDuration"> Total duration of the animation. 
    public override void InverseAnimation(float totalDuration)
    {
        // A whole-step ruler is shown from the very start of the reversed step; a timed one has
        // its window mirrored. Example: total 8, delay 1, duration 2 becomes delay 8 - 2 - 1 = 5.
        if (m_lastTheWholeStep)
        {
            m_delay = 0;
        }
        else
        {
            m_delay = totalDuration - m_duration - m_delay;
        }
    }

    /// <summary>
    /// Calculates and returns the total length of the animation in seconds.
    /// <returns> The Total length of the animation in seconds </returns>
    public override float GetTotalDuration()
    {
        // Example: delay 1, duration 4 gives 5; with m_lastTheWholeStep the same ruler reports 1,
        // because its duration is not counted.
        if (!m_lastTheWholeStep)
        {
            return m_delay + m_duration;
        }
        else
        {
            return m_delay;
        }
    }

    #region PARSEXML
    /// <summary>
    /// Walks the children the same way as the other parsers; the whole CurvePoints element is
    /// handed to GetValueAsListVector3.
    /// </summary>
    public static ModelScene3DRulerAnimation ParseXml(XmlReader reader)
    {
        ModelScene3DRulerAnimation res = new ModelScene3DRulerAnimation();
        int baseDepth = reader.Depth;

        // Pose el lector XML en el elemento ModelScene3DRulerAnimation
        while (reader.Depth == baseDepth)
            reader.Read();

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "LastTheWholeStep":
                        res.m_lastTheWholeStep = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "Fade":
                        res.m_fade = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "RulerType":
                        // Enum.Parse throws if the text names no RulerType member.
                        res.m_rulerType = (RulerPreview.RulerType)Enum.Parse(typeof(RulerPreview.RulerType), ParseHelper.GetValueAsString(reader));
                        break;
                    case "LineStartPoint":
                        res.m_lineStartPoint = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "LocalOrientation":
                        res.m_LocalOrientation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "Distance":
                        res.m_distance = ParseHelper.GetValueAsFloat(reader);
                        break;
                    // Stays at its default of -1 when the element is missing or empty.
                    case "IdHashSecondObject":
                        res.m_hashNameSecondObject = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Shift":
                        res.m_shift = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "SecondLineStartPoint":
                        res.m_secondLineStartPoint = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "IdHashObject":
                        res.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Delay":
                        res.m_delay = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Duration":
                        res.m_duration = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "LastAnimationInStep":
                        res.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "CurvePoints":
                        res.m_curvePoints = ParseHelper.GetValueAsListVector3(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return res;
    }
    #endregion
}
