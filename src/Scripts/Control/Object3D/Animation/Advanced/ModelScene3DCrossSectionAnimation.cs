/*
 * Stores the settings of a cross-section animation with two sets of plane parameters (axis, start
 * and final position, X and Y orientation) plus colour and reset options. It can copy, compare,
 * invert and parse these settings from XML. On playback, CreateAnimation places a single
 * CrossSectionAnimation component on a shared placeholder GameObject and pushes every setting into
 * it through Init. When this is the last animation of its step, it also registers EndAnimation as
 * the completion callback. ParseXml matches child elements by name, so their order in the file
 * does not matter.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class ModelScene3DCrossSectionAnimation : ModelScene3DManualAbstractAnimation
{
    [XmlElement("SecondAxis")]
    public bool m_secondAxis;

    [XmlElement("ForwardAxis")]
    public Vector3 m_forwardAxis;

    [XmlElement("StartPosition")]
    public Vector3 m_startPosition;

    [XmlElement("FinalPosition")]
    public Vector3 m_finalPosition;

    [XmlElement("OrientationX")]
    public float m_orientationX;

    [XmlElement("OrientationY")]
    public float m_orientationY;

    [XmlElement("ForwardAxis2")]
    public Vector3 m_forwardAxis2;

    [XmlElement("StartPosition2")]
    public Vector3 m_startPosition2;

    [XmlElement("FinalPosition2")]
    public Vector3 m_finalPosition2;

    [XmlElement("OrientationX2")]
    public float m_orientationX2;

    [XmlElement("OrientationY2")]
    public float m_orientationY2;

    // Parameters
    [XmlElement("ResetAtEnd")]
    public bool m_resetAtEnd;

    [XmlElement("IsInversed")]
    public bool m_isInversed;

    [XmlElement("IsInversed2")]
    public bool m_isInversed2;

    [XmlElement("SectionOnly")]
    public bool m_sectionOnly;

    [XmlElement("SectionColorEnable")]
    public bool m_sectionColorEnable;

    [XmlElement("SelectedPlan")]
    public int m_selectedPlan;

    [XmlElement("MoveSection")]
    public float m_moveSection;

    [XmlElement("MoveSection2")]
    public float m_moveSection2;

    /// <summary>
    /// Forwarded to Init only when m_sectionColorEnable is true. Otherwise Init receives a null
    /// colour.
    /// </summary>
    [XmlElement("SectionColor")]
    public Color m_sectionColor = Color.black;

    /// <summary>
    /// Defaults to 1, while m_selectedPlan defaults to 0. Both are carried through the copy
    /// constructor and ParseXml.
    /// </summary>
    [XmlElement("SelectedPlan2")]
    public int m_selectedPlan2 = 1;

    /// <summary>
    /// Excluded from XML and JSON, and not copied by the copy constructor. Any loaded or copied
    /// instance therefore starts with true.
    /// </summary>
    [XmlIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public bool m_forceGenerateSliceAfterAnim = true;

    public ModelScene3DCrossSectionAnimation()
    {

    }

    /// <summary>
    /// Copies the timing and target fields inherited from the base class along with every
    /// serialized field of this class. Vector3 and Color are structs, so the copy does not share
    /// state with the original.
    /// </summary>
    public ModelScene3DCrossSectionAnimation(ModelScene3DCrossSectionAnimation toCopy)
    {
        this.m_secondAxis = toCopy.m_secondAxis;
        this.m_duration = toCopy.m_duration;
        this.m_delay = toCopy.m_delay;
        this.m_hashNameObject = toCopy.m_hashNameObject;
        this.m_isLastAnimation = toCopy.m_isLastAnimation;

        this.m_forwardAxis = toCopy.m_forwardAxis;
        this.m_finalPosition = toCopy.m_finalPosition;
        this.m_startPosition = toCopy.m_startPosition;
        this.m_orientationX = toCopy.m_orientationX;
        this.m_orientationY = toCopy.m_orientationY;

        this.m_forwardAxis2 = toCopy.m_forwardAxis2;
        this.m_finalPosition2 = toCopy.m_finalPosition2;
        this.m_startPosition2 = toCopy.m_startPosition2;
        this.m_orientationX2 = toCopy.m_orientationX2;
        this.m_orientationY2 = toCopy.m_orientationY2;

        this.m_resetAtEnd = toCopy.m_resetAtEnd;
        this.m_isInversed = toCopy.m_isInversed;
        this.m_isInversed2 = toCopy.m_isInversed2;

        this.m_sectionOnly = toCopy.m_sectionOnly;
        this.m_sectionColor = toCopy.m_sectionColor;
        this.m_sectionColorEnable = toCopy.m_sectionColorEnable;
        this.m_selectedPlan = toCopy.m_selectedPlan;
        this.m_selectedPlan2 = toCopy.m_selectedPlan2;

        this.m_moveSection = toCopy.m_moveSection;
        this.m_moveSection2 = toCopy.m_moveSection2;
    }

    /// <summary>
    /// Goes through the copy constructor, so the duplicate also falls back to the default
    /// m_forceGenerateSliceAfterAnim of true.
    /// </summary>
    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DCrossSectionAnimation(this);
    }

    protected override void CreateAnimation(GameObject obj)
    {
        base.CreateAnimation(obj);

        GameObject newGameObject = null;
        // Created lazily by whichever animation runs first, then shared by every cross-section
        // animation.
        if (ResourcesManager._nullGameObject == null)
        {
            ResourcesManager._nullGameObject = new GameObject("NullGameObject");
        }
        newGameObject = ResourcesManager._nullGameObject;
        // At most one CrossSectionAnimation lives on the placeholder. A later animation calls Init
        // again on that same component and replaces the previous settings.
        if (newGameObject.GetComponent<CrossSectionAnimation>() == null)
        {
            m_animation = newGameObject.AddComponent<CrossSectionAnimation>();
        }
        else
        {
            m_animation = newGameObject.GetComponent<CrossSectionAnimation>();
        }

        (m_animation as CrossSectionAnimation).Init(m_delay, m_duration, m_secondAxis, m_forwardAxis, m_startPosition, m_finalPosition, m_orientationX, m_orientationY,
            m_resetAtEnd, (m_sectionColorEnable) ? m_sectionColor as Color? : null, m_sectionOnly, m_forceGenerateSliceAfterAnim, this,
            m_forwardAxis2, m_startPosition2, m_finalPosition2, m_orientationX2, m_orientationY2);

        // Only the step's last animation reports completion. Other animations finish without
        // calling EndAnimation.
        if (m_isLastAnimation)
        {
            m_animation.OnComplete(EndAnimation);
        }
    }

    /// <summary>
    /// Checks delay, duration, first-plane axis and positions, reset, colour settings, section-only
    /// and the first inversion flag. The second-plane fields, orientations, m_secondAxis, selected
    /// plans and move offsets are not checked, so two animations that differ only there return
    /// true.
    /// </summary>
    public bool CompareAnimation(ModelScene3DCrossSectionAnimation anim)
    {
        if (anim.m_delay != this.m_delay || anim.m_duration != this.m_duration || anim.m_forwardAxis != this.m_forwardAxis
            || anim.m_finalPosition != this.m_finalPosition || anim.m_startPosition != this.m_startPosition
            || anim.m_resetAtEnd != this.m_resetAtEnd
            || anim.m_sectionColorEnable != this.m_sectionColorEnable || anim.m_sectionColor != this.m_sectionColor
            || anim.m_sectionOnly != this.m_sectionOnly || anim.m_isInversed != this.m_isInversed
        )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Mirrors the animation inside a timeline of totalDuration and swaps start and final positions
    /// of both planes so the sweep runs backwards. Example: total 10, duration 3, delay 2 runs from
    /// 2 to 5; the new delay is 10 - 3 - 2 = 5, so it runs from 5 to 8. Orientations and the
    /// m_isInversed flags are left unchanged.
    /// </summary>
    public override void InverseAnimation(float totalDuration)
    {
        this.m_delay = totalDuration - this.m_duration - this.m_delay;
        var tmp = this.m_finalPosition;
        this.m_finalPosition = this.m_startPosition;
        this.m_startPosition = tmp;
        tmp = this.m_finalPosition2;
        this.m_finalPosition2 = this.m_startPosition2;
        this.m_startPosition2 = tmp;
    }

    /// <summary>
    /// The reader must sit on this animation's own element. The first loop steps past nodes at that
    /// depth, and the second loop reads children until depth returns to the starting level. Empty
    /// child elements are skipped and keep their defaults, while unknown element names only produce
    /// a warning.
    /// </summary>
    public static ModelScene3DCrossSectionAnimation ParseXml(XmlReader reader)
    {
        ModelScene3DCrossSectionAnimation crossSectionAnimation = new ModelScene3DCrossSectionAnimation();

        var depth = reader.Depth;
        while (reader.Depth == depth)
            reader.Read();

        while (reader.Depth > depth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "SecondAxis":
                        crossSectionAnimation.m_secondAxis = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "ForwardAxis":
                        crossSectionAnimation.m_forwardAxis = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "StartPosition":
                        crossSectionAnimation.m_startPosition = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "FinalPosition":
                        crossSectionAnimation.m_finalPosition = ParseHelper.GetValueAsVector3(reader);
                        break;

                    case "ForwardAxis2":
                        crossSectionAnimation.m_forwardAxis2 = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "StartPosition2":
                        crossSectionAnimation.m_startPosition2 = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "FinalPosition2":
                        crossSectionAnimation.m_finalPosition2 = ParseHelper.GetValueAsVector3(reader);
                        break;

                    case "OrientationX":
                        crossSectionAnimation.m_orientationX = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "OrientationY":
                        crossSectionAnimation.m_orientationY = ParseHelper.GetValueAsFloat(reader);
                        break;

                    case "OrientationX2":
                        crossSectionAnimation.m_orientationX2 = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "OrientationY2":
                        crossSectionAnimation.m_orientationY2 = ParseHelper.GetValueAsFloat(reader);
                        break;

                    case "ResetAtEnd":
                        crossSectionAnimation.m_resetAtEnd = ParseHelper.GetValueAsBool(reader);
                        break;
                    // The XML name differs from the field it fills; the same holds for
                    // LastAnimationInStep below.
                    case "IdHashObject":
                        crossSectionAnimation.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "Delay":
                        crossSectionAnimation.m_delay = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Duration":
                        crossSectionAnimation.m_duration = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "LastAnimationInStep":
                        crossSectionAnimation.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "IsInversed":
                        crossSectionAnimation.m_isInversed = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "IsInversed2":
                        crossSectionAnimation.m_isInversed2 = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "SectionOnly":
                        crossSectionAnimation.m_sectionOnly = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "SectionColorEnable":
                        crossSectionAnimation.m_sectionColorEnable = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "SectionColor":
                        crossSectionAnimation.m_sectionColor = ParseHelper.GetValueAsColor(reader);
                        break;
                    case "SelectedPlan":
                        crossSectionAnimation.m_selectedPlan = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "SelectedPlan2":
                        crossSectionAnimation.m_selectedPlan2 = ParseHelper.GetValueAsInt(reader);
                        break;
                    // Accepts both the element name and the raw field name, so files written under
                    // either name load into the same field.
                    case "MoveSection":
                    case "m_moveSection":
                        crossSectionAnimation.m_moveSection = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "MoveSection2":
                    case "m_moveSection2":
                        crossSectionAnimation.m_moveSection2 = ParseHelper.GetValueAsFloat(reader);
                        break;

                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return crossSectionAnimation;
    }
}
