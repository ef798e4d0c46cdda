/*
 * Defines a translation step for 3D model scenes. It holds a local axis and a value, filled either
 * by ParseXml or by copying another instance. CreateAnimation adds a LocalTranslateAnimation
 * component to the target object and initialises it with delay, duration, axis and value.
 * StartAnim runs the base start first and then applies the axis directly through that component.
 * InverseAnimation mirrors the step in time and negates the distance so it can be played
 * backwards.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class ModelScene3DTranslateAnimation : ModelScene3DManualAbstractAnimation
{
    [XmlElement("TranslationAxis")]
    public Vector3 m_axisLocal;

    [XmlElement("Value")]
    public float m_value;

    public ModelScene3DTranslateAnimation()
    {
    }

    public override void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1)
    {
        base.StartAnim(obj, startAnim, mode, endTime);
        SetTransformGameObject();
    }

  
    /// <summary>
    /// Copies timing, target hash, last-animation flag, axis and value, but not m_animation, so a
    /// copy has no component until CreateAnimation runs for it.
    /// </summary>
    public ModelScene3DTranslateAnimation(ModelScene3DTranslateAnimation toCopy)
    {
        this.m_duration = toCopy.m_duration;
        this.m_delay = toCopy.m_delay;

        this.m_hashNameObject = toCopy.m_hashNameObject;
        this.m_isLastAnimation = toCopy.m_isLastAnimation;
        m_axisLocal = toCopy.m_axisLocal;
        m_value = toCopy.m_value;
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DTranslateAnimation(this);
    }

    protected override void CreateAnimation(GameObject obj)
    {
        base.CreateAnimation(obj);
        // A null target falls back to one shared placeholder object, created lazily in
        // ResourcesManager, so AddComponent always has a host.
        if (obj == null)
        {
            if (ResourcesManager._nullGameObject == null)
            {
                ResourcesManager._nullGameObject = new GameObject("NullGameObject");
            }

            obj = ResourcesManager._nullGameObject;
        }

        m_animation = obj.AddComponent<LocalTranslateAnimation>();
        (m_animation as LocalTranslateAnimation).Init(m_delay, m_duration, m_axisLocal, m_value);
        // Only the last animation of a step reports completion through EndAnimation.
        if (m_isLastAnimation)
        {
            m_animation.OnComplete(EndAnimation);
        }

    }

    public bool CompareAnimation(ModelScene3DTranslateAnimation anim)
    {
        // Delay, duration and value are compared as exact floats, while Unity's Vector3 inequality
        // uses its own approximate comparison; the target hash is not compared.
        if(anim.m_delay != m_delay || anim.m_duration != m_duration || anim.m_value != m_value || anim.m_axisLocal != m_axisLocal)
        {
            return false;
        }
        return true;
    }

    public override void InverseAnimation(float totalDuration)
    {
        // Mirrors the time window inside the step, e.g. total 10, duration 2, delay 3 (runs 3 to
        // 5) becomes delay 5 (runs 5 to 7).
        m_delay = totalDuration - m_duration - m_delay;
        m_value = - m_value;
    }

    public void SetTransformGameObject()
    {
        (m_animation as LocalTranslateAnimation).AnimateDiretObject(m_axisLocal, false);
    }

    public new static ModelScene3DTranslateAnimation ParseXml(XmlReader reader)
    {
        ModelScene3DTranslateAnimation anim = new ModelScene3DTranslateAnimation();

        // Reads past the opening element until the reader moves into its children, then consumes
        // nodes until it climbs back to this depth.
        int iCurrentDepth = reader.Depth;

        while (reader.Depth == iCurrentDepth)
        {
            reader.Read();
        }

        while (reader.Depth > iCurrentDepth)
        {
            // Only non-empty elements carry values; unknown names are logged and skipped.
            if ((reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement))
            {
                switch (reader.Name)
                {
                    case "TranslationAxis":
                        {
                            anim.m_axisLocal = ParseHelper.GetValueAsVector3(reader);
                            break;
                        }

                    case "Value":
                        {
                            anim.m_value = ParseHelper.GetValueAsFloat(reader);
                            break;
                        }

                    case "IdHashObject":
                        {
                            anim.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
                            break;
                        }

                    case "Delay":
                        {
                            anim.m_delay = ParseHelper.GetValueAsFloat(reader);
                            break;
                        }

                    case "Duration":
                        {
                            anim.m_duration = ParseHelper.GetValueAsFloat(reader);
                            break;
                        }
                    case "LastAnimationInStep":
                        {
                            anim.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }
        return anim;
    }


}
