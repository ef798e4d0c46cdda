/*
 * Holds the timing and target data for one step animation of a 3D scene model, read from XML. The
 * base class keeps the shared fields (delay, duration, target hash, last-in-step flag), and its
 * lifecycle hooks are virtual and do nothing. The annotation subclass overrides these hooks to
 * create an annotation prefab under one static container, attach it to the target object and
 * remove it again. It also builds itself from an XmlReader and can mirror its timing when a step
 * is played backward. A completion callback is registered only on the animation flagged as last in
 * its step, and that callback broadcasts the step-ended message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using DG.Tweening;
using Newtonsoft.Json;


[Serializable]
public class ModelScene3DAnimation
{

	[XmlElement("Delay")]
	public float m_delay = 0;

	/// <summary>
	/// Stays -1 until SetHashIdAndSceneObjectFullName or parsing assigns a hash.
	/// </summary>
	[XmlElement("IdHashObject")]
	public int m_hashNameObject = -1;

	[XmlElement("Duration")]
	public float m_duration = 1;

	[XmlElement("LastAnimationInStep")]
	public bool m_isLastAnimation = false;

	/// <summary>
	/// Not serialized, so after loading only the hash identifies the target object.
	/// </summary>
	[XmlIgnore, JsonIgnore]
	public string m_fullNameGameObject = "";

	[XmlIgnore, JsonIgnore]
	public GameObject m_GameObject = null;

	/// <summary>
	/// EndAnimation reads this field and broadcasts only when it is normal.
	/// </summary>
	protected AnimationModeToPlay m_playMode = AnimationModeToPlay.normal;


	public enum AnimationModeToPlay
	{
		normal,
		GoTo
	}

	public ModelScene3DAnimation()
	{
	}

	/// <summary>
	/// Copies only the delay, full name and hash; the duration and last-in-step flag keep their
	/// initial values of 1 and false.
	/// </summary>
	public ModelScene3DAnimation(ModelScene3DAnimation toCopy)
	{
		m_delay = toCopy.m_delay;
		m_fullNameGameObject = toCopy.m_fullNameGameObject;
		m_hashNameObject = toCopy.m_hashNameObject;
	}

	public virtual ModelScene3DAnimation CreateCopy()
	{
		return new ModelScene3DAnimation(this);
	}

	public virtual void InitAnim(GameObject obj, AnimationModeToPlay mode = AnimationModeToPlay.normal)
	{
		return;
	}

	public virtual void StartAnim(GameObject obj, bool startAnim = true, AnimationModeToPlay mode = AnimationModeToPlay.normal, float endTime = -1f)
	{
		return;
	}

	public virtual void PauseAnim()
	{
		return;
	}
	public virtual void UnPauseAnim()
	{
		return;
	}

	public virtual void Kill()
	{
		return;
	}

	public virtual void DestroyAnimationContainer()
	{
	}

	public virtual void StopNonSeqAnims(GameObject obj)
	{
	}

	public virtual void SetAnimTo(bool toStart, GameObject obj)
	{
	}

	/// <summary>
	/// Runs as the completion callback of the last animation in a step. In normal mode it announces
	/// the step end and applies a slice when not in external viewer mode; in GoTo mode it does
	/// nothing.
	/// </summary>
	protected void EndAnimation()
	{
		if (m_playMode == AnimationModeToPlay.normal)
		{
			Messenger.Broadcast("_ANIMATION_STEP_ENDED");
			if (!AbstractControler.IsExternalViewerMode)
			{
				AbstractControler.AbstractInstance.CheckAndApplySliceIfNeeded();
			}
		}
	}

	/// <summary>
	/// The hash comes from Animator.StringToHash of the full name, so the same name always maps to
	/// the same id.
	/// </summary>
	public void SetHashIdAndSceneObjectFullName(string fullName)
	{
		m_fullNameGameObject = fullName;
		m_hashNameObject = Animator.StringToHash(fullName);
	}

	public virtual void InverseAnimation(float totalDuration)
	{
		return;
	}

	/// <summary>
	/// Returns one entry even when the hash is still -1.
	/// </summary>
	public virtual List<int> GetHashNameObjectsAnimation()
	{
		return new List<int>() { m_hashNameObject };
	}

	public virtual bool IsAnimation()
	{
		return true;
	}

	/// <summary>
	/// For example, a delay of 0.5 and a duration of 2 give 2.5.
	/// </summary>
	public virtual float GetTotalDuration()
	{
		return (m_delay + m_duration);
	}

}

[Serializable]
public class ModelScene3DAnnotationAnimation : ModelScene3DManualAbstractAnimation
{
	[XmlElement("LineStartPoint")]
	public Vector3 m_lineStartPoint = new Vector3();

	[XmlElement("LineEndPoint")]
	public Vector3 m_lineEndPoint = new Vector3();

	[XmlElement("Message")]
	public string m_message = "";

	[XmlElement("LastTheWholeStep")]
	public bool m_lastTheWholeStep = false;

	[XmlElement("BackgroundColor")]
	public Color m_backgroundColor;

	[XmlElement("Fade")]
	public bool m_fade = false;

	[XmlElement("LinkedMedias")]
	public List<string> m_linkedMedias;

	[XmlElement("CreationDate")]
	public double m_creationDate = 0;

	[XmlElement("CreatorName")]
	public string m_creatorName;

	[XmlElement("LastUpdateDate")]
	public double m_lastUpdateDate = 0;

	[XmlElement("LastUpdateName")]
	public string m_lastUpdateName;

	static GameObject m_AnnotationsContainer = null;    // this is a container to store all the annotations.

	public ModelScene3DAnnotationAnimation()
		: base()
	{
	}

	/// <summary>
	/// Copies every serialized field but not the full object name. m_linkedMedias is a reference
	/// assignment, so the copy and the source share the same list.
	/// </summary>
	public ModelScene3DAnnotationAnimation(ModelScene3DAnnotationAnimation toCopy)
	{
		m_duration = toCopy.m_duration;
		m_delay = toCopy.m_delay;
		m_hashNameObject = toCopy.m_hashNameObject;
		m_isLastAnimation = toCopy.m_isLastAnimation;
		m_lineStartPoint = toCopy.m_lineStartPoint;
		m_lineEndPoint = toCopy.m_lineEndPoint;
		m_message = toCopy.m_message;
		m_lastTheWholeStep = toCopy.m_lastTheWholeStep;
		m_backgroundColor = toCopy.m_backgroundColor;
		m_fade = toCopy.m_fade;
		m_linkedMedias = toCopy.m_linkedMedias;
		m_creationDate = toCopy.m_creationDate;
		m_creatorName = toCopy.m_creatorName;
		m_lastUpdateDate = toCopy.m_lastUpdateDate;
		m_lastUpdateName = toCopy.m_lastUpdateName;
	}

	public override ModelScene3DAnimation CreateCopy()
	{
		return new ModelScene3DAnnotationAnimation(this);
	}

	public override void SetAnimTo(bool toStart, GameObject obj)
	{
		// Both arguments are ignored, and any live annotation is simply removed.
		Kill();
	}

	public override void Kill()
	{
		if (m_animation != null)
		{
			m_animation.Kill();
			// Destroys the whole annotation GameObject, not just the component, so nothing stays
			// in the container.
			UnityEngine.Object.Destroy(m_animation.gameObject);
			m_animation = null;
		}
	}

	public override void DestroyAnimationContainer()
	{
		// The container is shared by every annotation, so this removes all of them. Unity's null
		// check then makes the next CreateAnimation build a new container.
		UnityEngine.Object.Destroy(m_AnnotationsContainer);
	}

	/// <summary>
	/// Any existing annotation is killed first, so each instance owns at most one live annotation
	/// at a time.
	/// </summary>
	protected override void CreateAnimation(GameObject obj)
	{
		if (m_animation != null)
		{
			Kill();
		}

		// A missing target falls back to one shared placeholder object. The annotation is then
		// positioned relative to that placeholder's position.
		if (obj == null)
		{
			if (ResourcesManager._nullGameObject == null)
			{
				ResourcesManager._nullGameObject = new GameObject("NullGameObject");
			}
			obj = ResourcesManager._nullGameObject;

		}

		// Created lazily at the origin with no rotation, so the annotations parented to it keep
		// their world positions.
		if (m_AnnotationsContainer == null)
		{
			m_AnnotationsContainer = new GameObject("AnnotationsContainer");
			m_AnnotationsContainer.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
		}

		// m_lineStartPoint is an offset from the target's position, for example target (1,0,0)
		// plus offset (0,2,0) spawns at (1,2,0).
		object tempobj = UnityEngine.Object.Instantiate(Resources.Load("Interface/Prefabs/Common/Annotation"), obj.transform.position + m_lineStartPoint, Quaternion.identity);
		m_animation = (tempobj as GameObject).GetComponent<AnnotationAnimation>();
		m_animation.transform.parent = m_AnnotationsContainer.transform;

		// Only the last animation of a step hooks EndAnimation, so the step-ended message is sent
		// once per step.
		if (m_isLastAnimation)
		{
			m_animation.OnComplete(new Callback(EndAnimation));
		}
		((AnnotationAnimation)m_animation).Init(this, obj);
	}

	/// <summary>
	/// Compares field by field; m_linkedMedias is compared by reference, so only the same list
	/// instance counts as equal.
	/// </summary>
	public bool CompareAnimation(ModelScene3DAnnotationAnimation anim)
	{
		if (anim.m_delay != m_delay ||
			anim.m_duration != m_duration ||
			anim.m_isLastAnimation != m_isLastAnimation ||
			anim.m_lineStartPoint != m_lineStartPoint ||
			anim.m_lineEndPoint != m_lineEndPoint ||
			anim.m_message != m_message ||
			anim.m_lastTheWholeStep != m_lastTheWholeStep ||
			anim.m_backgroundColor != m_backgroundColor ||
			anim.m_fade != m_fade ||
			anim.m_linkedMedias != m_linkedMedias ||
			anim.m_creationDate != m_creationDate ||
			anim.m_creatorName != m_creatorName ||
			anim.m_lastUpdateDate != m_lastUpdateDate ||
			anim.m_lastUpdateName != m_lastUpdateName)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Mirrors the start time inside the step. With a total of 10, a duration of 2 and a delay of
	/// 3, the new delay is 5, so the annotation now runs from 5 to 7 instead of 3 to 5. A
	/// whole-step annotation instead starts at 0.
	/// </summary>
	public override void InverseAnimation(float totalDuration)
	{
		if (m_lastTheWholeStep)
		{
			m_delay = 0;
		}
		else
		{
			m_delay = totalDuration - m_duration - m_delay;
		}
	}

	public override float GetTotalDuration()
	{
		if (m_lastTheWholeStep)
		{
			//user wants the annotation to stay until the end of step so the m_delay is all the duration
			return m_delay;
		}
		else
		{
			return (m_delay + m_duration);
		}

	}

	/// <summary>
	/// Starting on the wrapper element, it records that element's depth and reads each deeper node
	/// in turn. Non-empty elements are matched by name, empty elements are skipped, and unknown
	/// names only log a warning. The dates are read as floats and stored as doubles.
	/// </summary>
	static public ModelScene3DAnnotationAnimation ParseXml(XmlReader reader)
	{
		ModelScene3DAnnotationAnimation newInstance = new ModelScene3DAnnotationAnimation();
		int l_rootDepth = reader.Depth;
		// Steps past the wrapper element so the loop below starts inside its children.
		while (reader.Depth == l_rootDepth) { reader.Read(); }
		while (reader.Depth > l_rootDepth)
		{
			if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
			{
				switch (reader.Name)
				{
					case "LineStartPoint":
						newInstance.m_lineStartPoint = ParseHelper.GetValueAsVector3(reader);
						break;
					case "LineEndPoint":
						newInstance.m_lineEndPoint = ParseHelper.GetValueAsVector3(reader);
						break;
					case "Message":
						newInstance.m_message = Utils.SpecialCaracterHandle(ParseHelper.GetValueAsString(reader));
						break;
					case "LastTheWholeStep":
						newInstance.m_lastTheWholeStep = ParseHelper.GetValueAsBool(reader);
						break;
					case "BackgroundColor":
						newInstance.m_backgroundColor = ParseHelper.GetValueAsColor(reader);
						break;
					case "Fade":
						newInstance.m_fade = ParseHelper.GetValueAsBool(reader);
						break;
					case "LinkedMedias":
						newInstance.m_linkedMedias = ParseHelper.GetValueAsListString(reader);
						break;
					case "IdHashObject":
						newInstance.m_hashNameObject = ParseHelper.GetValueAsInt(reader);
						break;
					case "Delay":
						newInstance.m_delay = ParseHelper.GetValueAsFloat(reader);
						break;
					case "Duration":
						newInstance.m_duration = ParseHelper.GetValueAsFloat(reader);
						break;
					case "LastAnimationInStep":
						newInstance.m_isLastAnimation = ParseHelper.GetValueAsBool(reader);
						break;
					case "CreationDate":
						newInstance.m_creationDate = ParseHelper.GetValueAsFloat(reader);
						break;
					case "CreatorName":
						newInstance.m_creatorName = ParseHelper.GetValueAsString(reader);
						break;
					case "LastUpdateDate":
						newInstance.m_lastUpdateDate = ParseHelper.GetValueAsFloat(reader);
						break;
					case "LastUpdateName":
						newInstance.m_lastUpdateName = ParseHelper.GetValueAsString(reader);
						break;
					default:
						Debug.LogWarning("reader.Name not found " + reader.Name);
						break;
				}//end switch (reader.Name)

			}//end if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)

			reader.Read();
		}
		return newInstance;
	}
}
