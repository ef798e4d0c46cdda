/*
 * Describes one rotation of a scene object by an angle about an axis and pivot, and drives it at
 * run time through a PivotRotationAnimation component. CreateAnimation builds the component on the
 * object passed to InitAnim or SetAnimTo. After that the component is reused: InitAnim rewinds it
 * on later calls, StartAnim and Play run it or jump to a time, and PauseAnim, UnPauseAnim and Kill
 * forward to it. InverseAnimation mirrors the timing and sign of the rotation for reversed
 * playback. CompareAnimation checks the defining fields, and ParseXml reads the element names that
 * the XmlSerializer attributes declare.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
public class ModelScene3DRotateAnimation : ModelScene3DAnimation
{
    [XmlElement("Angle")]
    public float m_angle;
    [XmlElement("PivotPoint")]
    public Vector3 m_pivotVectorLocal;
    [XmlElement("OrientationAxisRef")]
    public OrientationAxisReference m_orientationAxisRef;
    [XmlElement("Orientation")]
    public Vector3 m_Orientation;
    [XmlElement("MultiLocalPivot")]
    public bool m_multiLocalPivot;
    [XmlElement("StartPosition")]
    public Vector3 m_StartPosition;
    [XmlElement("StartRotation")]
    public Vector3 m_StartRotation;
    /// <summary>
    /// A path under the SceneObjects root, or the marker {ROOT_OBJECT} for that root's first child.
    /// It is ignored when m_multiLocalPivot is true, and an empty path means no pivot object.
    /// </summary>
    [XmlElement("PivotObjectNamePath")]
    public string m_pivotGameObjectNamePath = string.Empty;

    /// <summary>
    /// Private, so XmlSerializer leaves it out; the copy constructor shares it by reference.
    /// </summary>
    private PivotRotationAnimation m_animation;

    public enum OrientationAxisReference
    {
        GlobalRef,
        LocalRef
    }

    public ModelScene3DRotateAnimation() { }

    /// <summary>
    /// Vector3 is a struct, so rebuilding each vector is a plain value copy. m_animation, by
    /// contrast, is shared, so the copy and the source drive the same component.
    /// </summary>
    public ModelScene3DRotateAnimation(ModelScene3DRotateAnimation toCopy)
    {
        m_duration = toCopy.m_duration;
        m_delay = toCopy.m_delay;
        m_hashNameObject = toCopy.m_hashNameObject;
        m_isLastAnimation = toCopy.m_isLastAnimation;

        m_angle = toCopy.m_angle;
        m_orientationAxisRef = toCopy.m_orientationAxisRef;
        m_pivotVectorLocal = new Vector3(toCopy.m_pivotVectorLocal.x, toCopy.m_pivotVectorLocal.y, toCopy.m_pivotVectorLocal.z);
        m_Orientation = new Vector3(toCopy.m_Orientation.x, toCopy.m_Orientation.y, toCopy.m_Orientation.z);
        m_StartPosition = new Vector3(toCopy.m_StartPosition.x, toCopy.m_StartPosition.y, toCopy.m_StartPosition.z);
        m_StartRotation = new Vector3(toCopy.m_StartRotation.x, toCopy.m_StartRotation.y, toCopy.m_StartRotation.z);
        m_animation = toCopy.m_animation;
        m_multiLocalPivot = toCopy.m_multiLocalPivot;
        m_pivotGameObjectNamePath = toCopy.m_pivotGameObjectNamePath;
    }

    public override ModelScene3DAnimation CreateCopy()
    {
        return new ModelScene3DRotateAnimation(this);
    }

    /// <summary>
    /// The first call builds the component; later calls rewind the existing one instead of adding
    /// another. Either way the parameterless Init runs afterwards.
    /// </summary>
    public override void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
    {
        if (m_animation == null)
        {
            CreateAnimation(obj);
        }
        else
        {
            Rewind();
        }
        m_animation.Init();
    }

    public override void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1.0f)
    {
        // Nothing happens when startAnim is false, and m_playMode then keeps its previous value.
        if (startAnim)
        {
            m_playMode = mode;
            Play(mode, endTime);
        }
    }

    public override void SetAnimTo(bool toStart, GameObject obj)
    {
        // A freshly created component is paused at once so that only the seek below moves it.
        // toStart rewinds to the beginning (Rewind also pauses); otherwise the component jumps to
        // its end state.
        if (m_animation == null)
        {
            CreateAnimation(obj);
            m_animation.Pause();
        }

        if (toStart)
        {
            Rewind();
        }
        else
        {
            m_animation.GotoEnd();
        }
    }

    public override void Kill()
    {
        if (m_animation != null)
        {
            m_animation.Kill();
        }
    }

    /// <summary>
    /// Pauses and then rewinds, leaving the animation at its start; does nothing before
    /// CreateAnimation has run.
    /// </summary>
    public void Rewind()
    {
        if (m_animation != null)
        {
            m_animation.Pause();
            m_animation.Rewind();
        }
    }

    public void Play(AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1.0f)
    {
        if (m_animation != null)
        {
            // In GoTo mode endTime is the target handed to Goto, with the default -1 passed
            // through unchanged; every other mode calls Play.
            if (mode == AnimationModeToPlay.GoTo)
            {
                m_animation.Goto(endTime, true);
            }
            else
            {
                m_animation.Play();
            }
        }
    }

    public override void PauseAnim()
    {
        if (m_animation != null)
        {
            m_animation.Pause();
        }
    }

    public override void UnPauseAnim()
    {
        if (m_animation != null)
        {
            m_animation.UnPause();
        }
    }

    /// <summary>
    /// Builds a new component each time it runs; an existing one is rewound and killed first.
    /// </summary>
    private void CreateAnimation(GameObject obj)
    {
        #region Check that animation was previously created
        if (m_animation != null)
        {
            Rewind();
            Kill();
        }
        #endregion

        GameObject multiLocalPivotObject = null;
        // A pivot object is looked up only for a single shared pivot (m_multiLocalPivot false)
        // with a non-empty path. Example: a path of Body/Arm resolves through
        // GameObject.Find("SceneObjects/Body/Arm"), while {ROOT_OBJECT} takes the first child of a
        // SceneObjects object, which must then exist.
        if (!m_multiLocalPivot && m_pivotGameObjectNamePath != string.Empty)
        {
            if (m_pivotGameObjectNamePath == "{ROOT_OBJECT}")
            {
                multiLocalPivotObject = GameObject.Find("SceneObjects").transform.GetChild(0).gameObject;
            }
            else
            {
                multiLocalPivotObject = GameObject.Find("SceneObjects/" + m_pivotGameObjectNamePath);
            }
        }

        // A null target gets the shared NullGameObject host, created on first need, so
        // AddComponent always has an object to attach to.
        if (obj == null)
        {
            if (ResourcesManager._nullGameObject == null)
            {
                ResourcesManager._nullGameObject = new GameObject("NullGameObject");
            }
            obj = ResourcesManager._nullGameObject;
        }

        m_animation = obj.AddComponent<PivotRotationAnimation>();
        // The timing, pivot, axis and angle fields are read here at creation; InitAnim on an
        // existing component calls the parameterless Init instead.
        m_animation.Init(m_delay, m_duration, multiLocalPivotObject, m_pivotVectorLocal, m_Orientation, m_orientationAxisRef, m_angle);

        // Only the last animation of a step reports completion, through the EndAnimation callback.
        if (m_isLastAnimation)
        {
            m_animation.OnComplete(new Callback(this.EndAnimation));
        }
    }

    /// <summary>
    /// Logs the host object, its Renderer and that Renderer's material between start and end
    /// markers; obj must have a Renderer for the material line.
    /// </summary>
    private void DebugLogParams(GameObject obj)
    {
        Debug.Log("______________START______________");
        Debug.Log("obj>" + obj);
        Debug.Log("obj.renderer>" + obj.GetComponent<Renderer>());
        Debug.Log("obj.renderer.material>" + obj.GetComponent<Renderer>().material);
        Debug.Log("______________END______________");
    }

    /// <summary>
    /// This function compares a PivotRotateAnimation component with another one passed as a parameter. 
    /// Returns true if they are exactly the same in all aspects, false if they differ in any aspect.
    /// </summary>
	/// <param name="objectToCompare"> PivotRotateAnimation which will be compared to the object performing the code. 
	/// <returns>
	/// Bool which will be true if the objects are equal or false if any aspect differs.
    public bool CompareAnimation(ModelScene3DRotateAnimation anim)
    {
        // Compares timing, angle, pivot settings and axis; m_StartPosition, m_StartRotation,
        // m_hashNameObject and m_isLastAnimation take no part. Vector3 != is Unity's approximate
        // test, so nearly equal vectors count as equal.
        if (anim.m_delay != m_delay
           || anim.m_duration != m_duration
           || anim.m_angle != m_angle
           || anim.m_multiLocalPivot != m_multiLocalPivot
           || anim.m_pivotGameObjectNamePath != m_pivotGameObjectNamePath
           || anim.m_pivotVectorLocal != m_pivotVectorLocal
           || anim.m_Orientation != m_Orientation
           || anim.m_orientationAxisRef != m_orientationAxisRef)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Invert the animation using the totalDuration as a parameter, with the delay, duration and the pivot angle.
    /// This is used because the visual video inverts the animation.
    /// </summary>
	/// <param name="totalDuration"> Total duration of the animation. 
    public override void InverseAnimation(float totalDuration)
    {
        // Mirrors the time window inside the total. Example: total 10, delay 2, duration 3 gives
        // delay 10 - 3 - 2 = 5, so the rotation spans 5 to 8 instead of 2 to 5. The angle flips
        // from 90 to -90 so the object turns the other way. Calling it twice with the same total
        // restores the original values.
        m_delay = totalDuration - m_duration - m_delay;
        m_angle = -m_angle;
    }
    #region PARSEXML
    /// <summary>
    /// Uses the same depth-driven walk as the other ParseXml methods: it starts on this element,
    /// steps inside, reads each non-empty child by name and stops on the end tag.
    /// </summary>
    public static ModelScene3DRotateAnimation ParseXml(XmlReader reader)
    {
        ModelScene3DRotateAnimation res = new ModelScene3DRotateAnimation();
        int baseDepth = reader.Depth;

        // Pose el lector XML en el elemento ModelScene3DRotateAnimation
        while (reader.Depth == baseDepth)
            reader.Read();

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "Angle":
                        res.m_angle = ParseHelper.GetValueAsFloat(reader);
                        break;

                    case "PivotObjectNamePath":
                        res.m_pivotGameObjectNamePath = ParseHelper.GetValueAsString(reader);
                        break;

                    case "PivotPoint":
                        res.m_pivotVectorLocal = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "OrientationAxisRef":
                        // Enum.Parse throws for text that names no member of
                        // OrientationAxisReference; the match is case-sensitive, so only GlobalRef
                        // or LocalRef are accepted.
                        res.m_orientationAxisRef = (OrientationAxisReference)Enum.Parse(typeof(OrientationAxisReference), ParseHelper.GetValueAsString(reader));
                        break;
                    case "Orientation":
                        res.m_Orientation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "MultiLocalPivot":
                        res.m_multiLocalPivot = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "StartPosition":
                        res.m_StartPosition = ParseHelper.GetValueAsVector3(reader);
                        break;
                    case "StartRotation":
                        res.m_StartRotation = ParseHelper.GetValueAsVector3(reader);
                        break;
                    // The base-class fields (object hash, delay, duration, last-in-step flag)
                    // share this switch with the rotation fields.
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
