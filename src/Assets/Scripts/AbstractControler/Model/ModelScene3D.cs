/*
 * Holds one scene's 3D content: its sources, the objects it tracks by hash, its transform setters,
 * its animations and its in-memory annotations. It also loads and plays that content.
 * LoadAndPlayAnims either goes through LoadOrShowSrcObject, which subscribes
 * AsyncSequentialUpdateObjs to ResourcesManager.T3DResourcesLoadFinished so that UpdateObjs and
 * PlayAnims run once loading ends, or it calls UpdateObjs directly. Animations and setters store
 * only hashes and find their GameObjects through GetAnimationGameObject and GetGameObjectFromHash
 * in m_objects. Static fields hold the shared root GameObject, the sources already in the scene
 * and the pending async sources, and every instance shares them. The class writes XML with
 * XmlSerializer and reads it back with a hand-written ParseXml that uses the same element names.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using DG.Tweening;
using Newtonsoft.Json;
using System.Linq;

/// <summary>
/// Serialized as the root element Scene3D. The XmlArrayItem names below must match the case labels
/// in ParseXml, because reading does not go through XmlSerializer.
/// </summary>
[System.Serializable]
[XmlRootAttribute("Scene3D")]
public class ModelScene3D
{
    /// <summary>
    /// The element name picks the concrete source type. LoadOrShowSrcObject overwrites entries in
    /// place, turning a Json entry into a Glb or swapping in the instance already loaded for the
    /// same file name.
    /// </summary>
    [XmlArrayAttribute("Sources3D"),
    XmlArrayItemAttribute("Json", typeof(ModelScene3DJson)),
    XmlArrayItemAttribute("Glb", typeof(ModelScene3DGlb)),
    XmlArrayItemAttribute("Light", typeof(ModelScene3DLight))
    ]
    public List<ModelScene3DSource> m_models3Dsources;

    /// <summary>
    /// Lookup table for scene objects. Animations and transform setters resolve their targets here
    /// by m_hashName, and lookups that miss a hash return null.
    /// </summary>
    [XmlArrayAttribute("Objects3D"),
    XmlArrayItemAttribute("Object3D", typeof(ModelScene3DObject)),
    ]
    public List<ModelScene3DObject> m_objects;

    /// <summary>
    /// The constructors overwrite this initializer and set it to null outside editor mode.
    /// </summary>
    [XmlElement("EditorObject")]
    public ModelScene3DEditorStepInfo m_Editorobjects = new ModelScene3DEditorStepInfo();

    /// <summary>
    /// GlobalTransformSetter entries have no target object and are passed null in
    /// SetTransformSetters. GetModelScene3DObjectForTransformSetterAtIndex counts only the local
    /// setters, while RemoveTransformSettersAtIndexPosition indexes this full list.
    /// </summary>
    [XmlArrayAttribute("TransformSetters"),
    XmlArrayItemAttribute("TransformSetter", typeof(TransformSetter)),
    XmlArrayItemAttribute("GlobalTransformSetter", typeof(GlobalTransformSetter))
    ]
    public List<TransformSetter> m_transformSetters = new List<TransformSetter>();

    /// <summary>
    /// List order matters. PlayAnims and StartAnimation walk it forward, while StopAnimation and
    /// the backward branch of PlayAnims walk it from last to first.
    /// </summary>
    [XmlArrayAttribute("Animations"),
    XmlArrayItemAttribute("MaterialAnimation", typeof(ModelScene3DMaterialAnimation)),
    XmlArrayItemAttribute("BasicAnimation", typeof(ModelScene3DBasicAnimation)),
    XmlArrayItemAttribute("RotateAnimation", typeof(ModelScene3DRotateAnimation)),
    XmlArrayItemAttribute("TranslateAnimation", typeof(ModelScene3DTranslateAnimation)),
    XmlArrayItemAttribute("ExplodedViewAnimation", typeof(ModelScene3DExplodedViewAnimation)),
    XmlArrayItemAttribute("AnnotationAnimation", typeof(ModelScene3DAnnotationAnimation)),
    XmlArrayItemAttribute("RulerAnimation", typeof(ModelScene3DRulerAnimation)),
    XmlArrayItemAttribute("CrossSectionAnimation", typeof(ModelScene3DCrossSectionAnimation)),
    ]
    public List<ModelScene3DAnimation> m_animations = new List<ModelScene3DAnimation>();

    /// <summary>
    /// Stays at -1 when the XML has no VersionNumber element.
    /// </summary>
    [XmlElement("VersionNumber")]
    public float m_versionNumber = -1f;

    /// <summary>
    /// ParseXml reads this with Enum.Parse, so the text in the XML must be a MeasureUnit member
    /// name.
    /// </summary>
    [XmlElement("Unit")]
    public MeasureUnit m_unit = MeasureUnit.none;//Material unit default

    /// <summary>
    /// Turned into a Sprite by GetThumbnailCurrentPOI. An empty or null value yields no sprite.
    /// </summary>
    [XmlElement("Thumbnail")]
    public string m_thumbnail;

    /// <summary>
    /// Excluded from both XML and JSON, so annotations live only in memory. The copy constructor
    /// copies them one by one.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public List<ModelBackEndAnnotation> _annotations = new List<ModelBackEndAnnotation>();


    [XmlIgnore]
    [JsonIgnore]
    public ModelScene3DExplodedViewAnimation m_default_value_exploded_animation = new ModelScene3DExplodedViewAnimation();

    [XmlIgnore]
    [JsonIgnore]
    public ModelScene3DCrossSectionAnimation m_default_value_cross_section_animation = new ModelScene3DCrossSectionAnimation();

	/// <summary>
	/// Name given to the root GameObject by both SceneObjects and Reset3DScene.
	/// </summary>
	public const string ROOT_NAME = "SceneObjects";

	/// <summary>
	/// LoadAndPlayAnims, StartAnimation and UnPauseAnimation set Play. PauseAnimation sets Pause.
	/// StopAnimation, DoneAnimation, KillAllAnimations and KillAnnotationAndRulerAnimations set
	/// Done. WaitToStartPOI sets Wait, and the constructors set Init.
	/// </summary>
	public enum POIState
	{
		Init,
		Wait,
		Play,
		Pause,
		Done, Stop
	}

    ////

    private float m_timeStop = -1f;

    private List<ModelScene3DAnimation> _modelScene3DAnimationList = new List<ModelScene3DAnimation>();

	/// <summary>
	/// LoadAndPlayAnims stores these settings so that UpdateObjs can use them later, which may be
	/// inside the async load callback after the original call has returned.
	/// </summary>
	private POIState m_currentState;
	private bool m_isForward;
	private bool m_playAnims;
	private bool m_animsDone;
    private bool m_goToMode;

	/// <summary>
	/// Static, so every scene instance shares it. It holds sources that are already loaded, matched
	/// by file name, so a later scene reuses them instead of loading them again. Reset3DScene
	/// clears it.
	/// </summary>
	private static List<ModelScene3DSource> m_3DsrcInScene = null;
	/// <summary>
	/// Sources whose LoadObject reported a pending async load. AsyncSequentialUpdateObjs moves them
	/// into m_3DsrcInScene and then empties this list.
	/// </summary>
	private static List<ModelScene3DSource> m_asyncAdd = new List<ModelScene3DSource>();
    
	/*****All game objects in scene, not only gltf but also the pop or tamagoyaki UI element
     *So this functions not return only gltf  */
	public static GameObject SceneObjects
	{
        // Creates the root on first access with the identity transform, so a child's local pose
        // under the root equals its world pose.
        get
        {
            if (m_sceneObjects == null)
            {
                m_sceneObjects = new GameObject(ROOT_NAME);
                m_sceneObjects.transform.position = Vector3.zero;
                m_sceneObjects.transform.rotation = Quaternion.identity;
                m_sceneObjects.transform.localScale = Vector3.one;
            }
            return m_sceneObjects;
        }
	}
	
	/// <summary>
	/// Null until SceneObjects is first read or Reset3DScene recreates the root.
	/// </summary>
	private static GameObject m_sceneObjects = null;

    /// <summary>
    /// Get only gltf or glb in scene
    /// </summary>
    /// <returns></returns>
    public static List<GameObject> GetAllGameObjectFromModel()
    {
        // The cached list is reused only if it is non-empty and no entry compares equal to null.
        // Unity's overloaded comparison makes destroyed objects equal null, so a Reset3DScene
        // forces a rebuild.
        if (ListAllGameObjectFromModel.Count > 0)
        {
            if (ListAllGameObjectFromModel.All(s => s != null))
            {
                return ListAllGameObjectFromModel;
            }
        }

        // Rebuilds from the m_sceneObjects field directly rather than from the SceneObjects
        // property.
        ListAllGameObjectFromModel.Clear();
        RetrieveAllGameObjectFromModel(m_sceneObjects.transform);

        return ListAllGameObjectFromModel;
    }

    private static List<GameObject> ListAllGameObjectFromModel = new List<GameObject>();

    /// <summary>
    /// Depth-first walk that collects every descendant with a Renderer that is not tagged Edge. The
    /// walk descends into every child whether or not that child was collected, so a rendered node
    /// under an empty parent is still found.
    /// </summary>
    private static void RetrieveAllGameObjectFromModel(Transform transformGameObject)
    {
        foreach (Transform child in transformGameObject)
        {
            if (child.GetComponent<Renderer>() && !child.CompareTag("Edge"))
            {
                ListAllGameObjectFromModel.Add(child.gameObject);
            }

            if (child.childCount > 0)
            {
                RetrieveAllGameObjectFromModel(child);
            }
        }
    }

    /// <summary>
    /// Check if only scene have gltf or glb 
    /// </summary>
    /// <returns></returns>
    public static bool IsSceneModel()
    {
        // Looks for an InstantiatedGLTFObject component on the root itself, not on its children.
        // Any exception is treated as false.
        if (m_sceneObjects != null)
        {
            try
            {
                return m_sceneObjects.GetComponent<UnityGLTF.InstantiatedGLTFObject>() ? true : false;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    public POIState CurrentState { get { return m_currentState; } }

    /// <summary>
    /// Starts in Init with empty lists. Editor step info is created only in editor mode.
    /// </summary>
    public ModelScene3D()
	{
		m_currentState = POIState.Init;
		
		m_models3Dsources = new List<ModelScene3DSource>();
		m_objects = new List<ModelScene3DObject>();
		m_animations = new List<ModelScene3DAnimation>();
		m_transformSetters = new List<TransformSetter>();
        m_Editorobjects = AbstractControler.IsEditorMode ? new ModelScene3DEditorStepInfo() : null;
		_annotations = new List<ModelBackEndAnnotation>();
    }

    /// <summary>
    /// Deep copy. Sources, animations and setters are copied through CreateCopy, and objects and
    /// annotations through their copy constructors. State restarts at Init, and the playback fields
    /// keep their declared defaults instead of the source's values.
    /// </summary>
    public ModelScene3D(ModelScene3D toCopy)
    {
        m_models3Dsources = new List<ModelScene3DSource>();
        foreach(ModelScene3DSource bg in toCopy.m_models3Dsources)
        {
            m_models3Dsources.Add(bg.CreateCopy());
        }

        m_objects = new List<ModelScene3DObject>();
        foreach (ModelScene3DObject so in toCopy.m_objects)
        {
            m_objects.Add(new ModelScene3DObject(so));
        }

        m_animations = new List<ModelScene3DAnimation>();
        foreach (ModelScene3DAnimation ma in toCopy.m_animations)
        {
            m_animations.Add(ma.CreateCopy());
        }

        m_transformSetters = new List<TransformSetter>();
        foreach (TransformSetter ts in toCopy.m_transformSetters)
        {
            m_transformSetters.Add(ts.CreateCopy());
        }

        // Editor step info is copied only in editor mode and is null otherwise.
        m_Editorobjects = AbstractControler.IsEditorMode ? new ModelScene3DEditorStepInfo(toCopy.m_Editorobjects) : null;
        m_currentState = POIState.Init;
        m_versionNumber = toCopy.m_versionNumber;
        m_unit = toCopy.m_unit;
        m_thumbnail = toCopy.m_thumbnail;

        _annotations = new List<ModelBackEndAnnotation>();
        // A null annotation list on the source gives an empty list here.
        if (toCopy._annotations != null)
        {
            foreach (ModelBackEndAnnotation annot in toCopy._annotations)
            {
                _annotations.Add(new ModelBackEndAnnotation(annot));
            }
        }
    }
	
	/// <summary>
	/// Creates the shared static list on first call. Every instance gets the same list object.
	/// </summary>
	public static List<ModelScene3DSource> GetSourcesInScene()
	{
		if (m_3DsrcInScene == null)
		{
			m_3DsrcInScene = new List<ModelScene3DSource>();
		}
		return m_3DsrcInScene;
	}

    //Reset animation when again entering in POI
    public void WaitToStartPOI()
    {
        // Only changes the state. The animations themselves are not reset here.
        m_currentState = POIState.Wait;
    }

    /// <summary>
    /// Resolves and caches the GameObject of each animation ahead of time through
    /// GetAnimationGameObject, so that playback later skips the hash lookup.
    /// </summary>
    public void InitAnimations()
    {
        int count = m_animations.Count;
        for (int i = 0; i < count; i++)
        {
            GetAnimationGameObject(m_animations[i]);
        }
    }

	// Call by POI, to load object
	public void LoadAndPlayAnims(bool fwd, bool playAnims = true, bool isFirstLoad = true, bool islastAnim = false, bool isGoToMode = false, float timeToStop = -1f)
	{
        if (playAnims)
        {
            m_currentState = POIState.Play;

            if (AbstractControler.IsPreviewMode && ModelPreview.Instance.IsPausedScene())
            {
                m_currentState = POIState.Pause;
            }
        }

        m_timeStop = timeToStop;
        m_goToMode = isGoToMode;
		m_animsDone = false;
		m_isForward = fwd;
		m_playAnims = playAnims;

        if (isFirstLoad)
        {
            LoadOrShowSrcObject(true);
        }
        else
        {
            UpdateObjs(islastAnim);
        }
    }
		
	/// <summary>
	/// sendLoadFinished is true when called from AsyncSequentialUpdateObjs. m_animsDone turns true
	/// once the animations have been started, not once they have finished.
	/// </summary>
	private void UpdateObjs(bool sendLoadFinished = false)
	{
        if (sendLoadFinished)
        {
            CleanObjectsOldVersion();
        }

        PlayAnims(m_isForward, m_playAnims, m_currentState, m_goToMode, m_timeStop);
        m_animsDone = true;
        if (AbstractControler.IsEditorMode && sendLoadFinished)
        {
            Messenger.Broadcast("_LOADING_FINISHED_");
        }
	}

    /// <summary>
    /// Applies SetAnimTo(true), the same call the backward branch of PlayAnims uses, from last to
    /// first. When several animations touch one object, the earliest one's call therefore runs
    /// last.
    /// </summary>
    public void StopAnimation()
    {
        for (int i = m_animations.Count - 1; i >= 0; i--)
        {
            m_animations[i].SetAnimTo(true, GetAnimationGameObject(m_animations[i]));
        }

        m_currentState = POIState.Done;
    }

    /// <summary>
    /// Always plays forward, in normal mode and with no stop time. The state becomes Play only
    /// after PlayAnims returns.
    /// </summary>
    public void StartAnimation()
    {
        PlayAnims(true, true, m_currentState);
        m_currentState = POIState.Play;
    }

	/// <summary>
	/// Without playAnims, every animation jumps straight to a state through SetAnimTo. Going
	/// forward uses false in list order, and going backward uses true in reverse order. With
	/// playAnims, InitAnim runs on every animation before StartAnim runs on any of them, so each
	/// initial state is in place before playback begins. goToMode picks the GoTo mode over normal.
	/// </summary>
	private void PlayAnims(bool fwd, bool playAnims, POIState poiState, bool goToMode = false, float timeToStop = -1f)
	{
        // fermer le slicer module pour la cross section pour corriger de fixes une erreur d'affichage lors de l'update des anims
        AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();

        if (!playAnims)
        {
            if (fwd)
            {
                foreach (ModelScene3DAnimation sceneAnim in m_animations)
                {
                    sceneAnim.SetAnimTo(false, GetAnimationGameObject(sceneAnim));
                }
            }
            else
            {
                for (int i = m_animations.Count - 1; i >= 0; i--)
                {
                    m_animations[i].SetAnimTo(true, GetAnimationGameObject(m_animations[i]));
                }
            }
        }
        else
        {
            ModelScene3DAnimation.AnimationModeToPlay animModetoPlay = goToMode ? ModelScene3DAnimation.AnimationModeToPlay.GoTo : ModelScene3DAnimation.AnimationModeToPlay.normal;

            foreach (ModelScene3DAnimation sceneAnim in m_animations)
            {
                sceneAnim.InitAnim(GetAnimationGameObject(sceneAnim), animModetoPlay);
            }

            if (!AbstractControler.IsEditorMode)
            {
                // freeze camera during linking and skinning for external and preview modes
                // (there is a brutal warping to reach this step)
                CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
            }

            bool canPlay = true;
            if (AbstractControler.IsPreviewMode)
            {
                canPlay = !ModelPreview.Instance.IsPausedScene();
            }

            canPlay = true;
            if (canPlay)
            {
                for (int i = 0; i < m_animations.Count; i++)
                {
                    m_animations[i].StartAnim(GetAnimationGameObject(m_animations[i]), canPlay, animModetoPlay, timeToStop);
                }
            }
        }
	}

    /// <summary>
    /// Pauses every animation and sets the state to Pause, whatever the state was before.
    /// </summary>
    public void PauseAnimation()
    {
        foreach (ModelScene3DAnimation sceneAnim in m_animations)
        {
            sceneAnim.PauseAnim();
        }

        m_currentState = POIState.Pause;
    }

    /// <summary>
    /// From Done, playback restarts from the beginning through StartAnimation. From any other
    /// state, each animation is resumed where it stopped. Either way the state ends as Play.
    /// </summary>
    public void UnPauseAnimation()
    {
        if (m_currentState == POIState.Done)
        {
            StartAnimation();
        }
        else
        {
            foreach (ModelScene3DAnimation sceneAnim in m_animations)
            {
                sceneAnim.UnPauseAnim();
            }
        }
        m_currentState = POIState.Play;
    }

    public void DoneAnimation()
    {
        m_currentState = POIState.Done;
    }
	
	/// <summary>
	/// LoadAndPlayAnims resets this to false. UpdateObjs sets it to true, and in editor mode
	/// LoadOrShowSrcObject sets it to true at once on first load.
	/// </summary>
	public bool IsAnimationsDone()
	{
		return m_animsDone;
	}

	public bool HasAnimationsToPlay()
	{
		return m_animations.Count > 0;
	}

	/// <summary>
	/// True when at least one animation has m_duration &gt;= 0. An empty list, or a list where
	/// every duration is negative, gives false.
	/// </summary>
	public bool HasNotNeverEndingAnimationsToPlay()
	{
		return m_animations.Exists(anim => anim.m_duration >= 0f);
	}

    /// <summary>
    /// Picks basic visibility animations with zero delay and zero duration and applies the forward
    /// jump from PlayAnims to them, so their visibility takes effect at once without being played.
    /// </summary>
    public void PlayAllTransparencyAnimationWith0DelayAnd0Duration()
    {
        foreach (ModelScene3DAnimation it in m_animations.FindAll(anim => anim is ModelScene3DBasicAnimation && (anim as ModelScene3DBasicAnimation).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.visibility  && anim.m_duration == 0f && anim.m_delay == 0f))
        {
            it.SetAnimTo(false, GetAnimationGameObject(it));
        }
    }

    /// <summary>
    /// Replaces the whole list. The old animations are killed and cleared, the new ones get their
    /// object hashes resolved before being added, and the result is sorted.
    /// </summary>
    public void UpdateAnimation(List<ModelScene3DAnimation> anims)
    {
        DeleteAllAnimation();
        CheckModelScene3DForAnimations(anims);
        m_animations.AddRange(anims);
        SortAnimationsByDelayAndHierarchy();
    }

    // Getting the scene object from hashID, usefull when deserializing from the backend
    private void CheckModelScene3DForAnimations(List<ModelScene3DAnimation> anims)
    {
        foreach (ModelScene3DAnimation anim in anims)
        {
            if (!string.IsNullOrEmpty(anim.m_fullNameGameObject))
            {
                CheckModelScene3DObjectOrCreateIt(anim.m_fullNameGameObject);
                anim.SetHashIdAndSceneObjectFullName(anim.m_fullNameGameObject);
            }


            if (anim is ModelScene3DExplodedViewAnimation && (anim as ModelScene3DExplodedViewAnimation).m_hashNameObjects.Count == 0)
            {
                for (int i = 0; i < (anim as ModelScene3DExplodedViewAnimation).m_fullNameGameObjects.Count; i++)
                {
                    int hash = CheckModelScene3DObjectOrCreateIt((anim as ModelScene3DExplodedViewAnimation).m_fullNameGameObjects[i], (anim as ModelScene3DExplodedViewAnimation).m_gameObjects[i]).m_hashName;
                    (anim as ModelScene3DExplodedViewAnimation).m_hashNameObjects.Add(hash);
                }
            }
            else if (anim is ModelScene3DRulerAnimation && !string.IsNullOrEmpty((anim as ModelScene3DRulerAnimation).m_fullNameSecondGameObject))
            {
                CheckModelScene3DObjectOrCreateIt((anim as ModelScene3DRulerAnimation).m_fullNameSecondGameObject);
                (anim as ModelScene3DRulerAnimation).SetHashIdAndSceneSecondObjectFullName((anim as ModelScene3DRulerAnimation).m_fullNameSecondGameObject);
            }
        }
    }

    /// <summary>
    /// LINQ OrderBy is stable, so ties keep list order. For example, a (delay 1, "A"), b (delay 0,
    /// "A/B") and c (delay 0, "A") become c, b, a, which puts parents before children at the same
    /// delay. A new list replaces m_animations, so outside references to the old list do not see
    /// the new order.
    /// </summary>
    public void SortAnimationsByDelayAndHierarchy()
    {
        if(m_animations != null)
        m_animations = m_animations.OrderBy(anim => anim.m_delay).ThenBy(anim => anim.m_fullNameGameObject.Count(name => name == '/')).ToList();
    }

    /// <summary>
    /// Kills every animation, but calls DestroyAnimationContainer only once, on the last element,
    /// and not at all when the list is empty. After that the list is cleared.
    /// </summary>
    public void DeleteAllAnimation()
    {
        int count = m_animations.Count;
        for (int i = 0; i < count; i++)
        {
            m_animations[i].Kill();
            if (i == count - 1)
            {
                m_animations[i].DestroyAnimationContainer();
            }
        }
        m_animations.Clear();
    }

    /// <summary>
    /// Unlike DeleteAllAnimation, this keeps the animations in the list, so they can be started
    /// again.
    /// </summary>
    public void KillAllAnimations()
    {
        m_animations.ForEach(anim => { anim.Kill(); });
        m_currentState = POIState.Done;
    }

    /// <summary>
    /// Only the first ruler animation in list order is killed.
    /// </summary>
    public void KillRulerAnimation()
    {
        foreach (ModelScene3DAnimation it in m_animations)
        {
            if (it is ModelScene3DRulerAnimation)
            {
                it.Kill();
                break;
            }
        }
    }

    public void KillAnnotationAndRulerAnimations()
    {
        m_animations.ForEach(anim => { if (anim is ModelScene3DAnnotationAnimation || anim is ModelScene3DRulerAnimation) { anim.Kill(); } });
        m_currentState = POIState.Done;
    }

	/// <summary>
	/// Returns the largest GetTotalDuration, not a sum. For example, totals of 2, 5 and 3 give 5.
	/// With includeMaterial false, basic animations that target materials are skipped. An empty
	/// list, or one where every total is negative, gives 0.
	/// </summary>
	public float GetDuration(bool includeMaterial = true)
	{
		float duration = 0f;
		foreach (ModelScene3DAnimation anim in m_animations)
		{
			if (!(anim is ModelScene3DBasicAnimation) || anim is ModelScene3DBasicAnimation && (includeMaterial || (anim as ModelScene3DBasicAnimation).m_target != ModelScene3DBasicAnimation.BasicAnimTarget.material))
			{
				float animDuration = anim.GetTotalDuration();
				if (animDuration > duration)
					duration = animDuration;
			}
		}
		return duration;
	}

	/// <summary>
	/// True as soon as one entry reports IsAnimation. The type-based methods below use it as a
	/// guard, so they do nothing when no entry reports true, even if the list is not empty.
	/// </summary>
	public bool HasAnimations()
	{
        foreach (ModelScene3DAnimation anim in m_animations)
		{
            if (anim.IsAnimation())
                return true;
		}
		return false;
	}

	/// <summary>
	/// Passes the object resolved freshly from the hash, not the cached m_GameObject.
	/// </summary>
	public void RewindAllMaterialAnim()
	{
		foreach (ModelScene3DAnimation anim in m_animations)
		{
			if (anim is ModelScene3DMaterialAnimation)
			{
				(anim as ModelScene3DMaterialAnimation).Rewind(this.GetGameObjectFromHash(anim.m_hashNameObject));
			}
		}
	}

    /// <summary>
    /// With PoiContainsCurrentAnim set, the candidates are the other cross-section animations that
    /// end (delay + duration) no later than the current delay. Without it, every cross-section
    /// animation is a candidate. The one that ends latest is returned. For example, with a current
    /// delay of 5 and candidates ending at 2, 4 and 6, the one ending at 4 wins. Returns null when
    /// there is no candidate.
    /// </summary>
    public ModelScene3DCrossSectionAnimation FindPreviousCrossSectionAnimationForAnimation(ModelScene3DCrossSectionAnimation currentAnimation, bool PoiContainsCurrentAnim = false)
    {
        ModelScene3DAnimation previousCrossSectionAnimation = null;
        List<ModelScene3DAnimation> allCSAnimInPOIExceptCurrentAnim = new List<ModelScene3DAnimation>();

        if (PoiContainsCurrentAnim)
        {
            allCSAnimInPOIExceptCurrentAnim = m_animations.FindAll(anim => anim is ModelScene3DCrossSectionAnimation && anim != currentAnimation && (anim.m_delay + anim.m_duration) <= currentAnimation.m_delay).ToList();
        }
        else
        {
            allCSAnimInPOIExceptCurrentAnim = m_animations.FindAll(anim => anim is ModelScene3DCrossSectionAnimation).ToList();
        }

        if (allCSAnimInPOIExceptCurrentAnim.Count > 0)
        {
            if (allCSAnimInPOIExceptCurrentAnim.Count > 1)
            {
                allCSAnimInPOIExceptCurrentAnim = allCSAnimInPOIExceptCurrentAnim.OrderBy(anim => anim.m_delay + anim.m_duration).ToList();
                previousCrossSectionAnimation = allCSAnimInPOIExceptCurrentAnim[allCSAnimInPOIExceptCurrentAnim.Count - 1];
            }
            else
            {
                previousCrossSectionAnimation = allCSAnimInPOIExceptCurrentAnim[0];
            }
        }

        return (ModelScene3DCrossSectionAnimation)previousCrossSectionAnimation;
    }

    /// <summary>
    /// Same selection as above, measured against the group's delay. The group's own cross-section
    /// is also dropped, recognised by the same delay, the same duration and a forward axis equal to
    /// the group axis. That axis is m_LocalOrientation, negated when m_isInversedWay is set.
    /// </summary>
    public ModelScene3DCrossSectionAnimation FindPreviousCrossSectionAnimationForGroup(ModelScene3DEditorAnimGroup currentGroup, bool PoiContainsCurrentGroup = false)
    {
        ModelScene3DAnimation previousCrossSectionAnimation = null;
        List<ModelScene3DAnimation> allCSAnimInPOIExceptCurrentAnim = new List<ModelScene3DAnimation>();

        if (PoiContainsCurrentGroup)
        {
            allCSAnimInPOIExceptCurrentAnim = m_animations.FindAll(anim => anim is ModelScene3DCrossSectionAnimation && anim.m_delay + anim.m_duration <= currentGroup.m_delay ).ToList();
            Vector3 axisGroup = (currentGroup.m_editorsAxe.m_isInversedWay ? -1 : 1) * currentGroup.m_editorsAxe.m_LocalOrientation;
            allCSAnimInPOIExceptCurrentAnim.RemoveAll(anim => anim.m_delay == currentGroup.m_delay && anim.m_duration == currentGroup.m_duration && (anim as ModelScene3DCrossSectionAnimation).m_forwardAxis == axisGroup);
        }
        else
        {
            allCSAnimInPOIExceptCurrentAnim = m_animations.FindAll(anim => anim is ModelScene3DCrossSectionAnimation).ToList();
        }

        if (allCSAnimInPOIExceptCurrentAnim.Count > 0)
        {
            if (allCSAnimInPOIExceptCurrentAnim.Count > 1)
            {
                allCSAnimInPOIExceptCurrentAnim = allCSAnimInPOIExceptCurrentAnim.OrderBy(anim => anim.m_delay + anim.m_duration).ToList();
                previousCrossSectionAnimation = allCSAnimInPOIExceptCurrentAnim[allCSAnimInPOIExceptCurrentAnim.Count - 1];
            }
            else
            {
                previousCrossSectionAnimation = allCSAnimInPOIExceptCurrentAnim[0];
            }
        }

        return (ModelScene3DCrossSectionAnimation)previousCrossSectionAnimation;
    }

    /// <summary>
    /// Global setters are applied with a null target, and local ones with the object resolved from
    /// their hash. This path passes false as the second argument, while
    /// SetTransformAlphaOnGameObject passes true.
    /// </summary>
    public void SetTransformSetters()
    {
        if (m_transformSetters != null)
        {
            for (int i = 0; i < m_transformSetters.Count; i++)
            {
                bool isGlobalTransformSetter = m_transformSetters[i] is GlobalTransformSetter;
                m_transformSetters[i].SetTransform(isGlobalTransformSetter ? null : GetGameObjectFromHash(m_transformSetters[i]._hashNameObject), false);
            }
        }
    }

    public void AddOrUpdateTransformSettersForGameObjects(List<GameObject> gameobjectsToAdd)
    {
        foreach(GameObject go in gameobjectsToAdd)
        {
            AddOrUpdateTransformSettersForGameObject(go);
        }
    }

    /// <summary>
    /// Matches an existing setter by its stored _gameobject reference. When that reference is null,
    /// it matches by resolving the setter's hash instead. A match only has its position and
    /// rotation updated. Otherwise a new setter is added, and the object gets an m_objects entry
    /// with its temporary-material flag set to false.
    /// </summary>
    public void AddOrUpdateTransformSettersForGameObject(GameObject gameobjectToAdd)
    {
        if (m_transformSetters == null)
        {
            m_transformSetters = new List<TransformSetter>();
        }

        int indexTranformSetter = m_transformSetters.FindIndex(setter => (setter._gameobject != null && setter._gameobject == gameobjectToAdd) || (setter._gameobject == null && GetGameObjectFromHash(setter._hashNameObject) == gameobjectToAdd));

        if (indexTranformSetter > -1)
        {
            m_transformSetters[indexTranformSetter].UpdateTransformSetterPositionAndRotation(gameobjectToAdd);
        }
        else
        {
            m_transformSetters.Add(new TransformSetter(gameobjectToAdd));
            CheckModelScene3DObjectOrCreateIt(gameobjectToAdd).SetSolidworksMatTemporaryObject(false);
        }
    }

    public void RemoveAllTransformSetters()
    {
        if (m_transformSetters != null)
        {
            m_transformSetters.Clear();
        }
    }

    /// <summary>
    /// Compares GameObject.name, not the full path, so every local setter whose target has that
    /// short name is applied, whichever branch of the hierarchy it is in.
    /// </summary>
    public void SetTransformAlphaOnGameObject(string objectName)
    {
        if (m_transformSetters != null)
        {
            for (int i = 0; i < m_transformSetters.Count; i++)
            {
                if (!(m_transformSetters[i] is GlobalTransformSetter) && GetGameObjectFromHash(m_transformSetters[i]._hashNameObject) != null && GetGameObjectFromHash(m_transformSetters[i]._hashNameObject).name == objectName)
                {
                    m_transformSetters[i].SetTransform(GetGameObjectFromHash(m_transformSetters[i]._hashNameObject), true);
                }       
            }
        }
    }

    /// <summary>
    /// Returns copies of the objects, one per distinct hash. Global setters and hashes with no
    /// matching object are skipped.
    /// </summary>
    public List<ModelScene3DObject> GetAllScene3DObjectWithTransformSetter()
    {
        List<ModelScene3DObject> scene3DListObjectWithTransformSetter = new List<ModelScene3DObject>();

        if (m_transformSetters != null)
        {
            for (int i = 0; i < m_transformSetters.Count; i++)
            {
                if (!(m_transformSetters[i] is GlobalTransformSetter))
                {
                    if(!scene3DListObjectWithTransformSetter.Exists(o => o.m_hashName == m_transformSetters[i]._hashNameObject))
                    {
                        ModelScene3DObject objectToAdd = GetModelScene3DObjectFromHash(m_transformSetters[i]._hashNameObject);

                        if (objectToAdd != null)
                        {
                            scene3DListObjectWithTransformSetter.Add(new ModelScene3DObject(objectToAdd));
                        }
                    }
                }
            }
        }
        return scene3DListObjectWithTransformSetter;
    }

    /// <summary>
    /// index counts only the non-global setters. For example, with [Global, A, B], index 1 gives B.
    /// An index past the end gives null.
    /// </summary>
    public ModelScene3DObject GetModelScene3DObjectForTransformSetterAtIndex(int index)
    {
        if (m_transformSetters != null)
        {
            List<TransformSetter> listLocalSetter = m_transformSetters.FindAll(tr => !(tr is GlobalTransformSetter));

            if (listLocalSetter.Count > index)
            {
                return GetModelScene3DObjectFromHash(listLocalSetter[index]._hashNameObject);
            }       
        }

        return null;      
    }

    /// <summary>
    /// Unlike the method above, index counts over the full list, global setters included.
    /// </summary>
    public void RemoveTransformSettersAtIndexPosition(int index)
    {
        if (m_transformSetters != null && index < m_transformSetters.Count)
        {
            m_transformSetters.RemoveAt(index);
        }
    }

    /// <summary>
    /// Writes only to the first Json or Glb source, so light sources are never changed. Every
    /// vector is rounded with Utils.RoundVector3 at 1e-5 before it is stored.
    /// </summary>
    public void SetTransformAssembly(Vector3 position, Vector3 orientation, Vector3 scale)
    {
        if (m_models3Dsources.Count > 0)
        {
            ModelScene3DSource scene3DSource = m_models3Dsources.Find(src => src is ModelScene3DJson || src is ModelScene3DGlb);

            if (scene3DSource != null)
            {
                scene3DSource.m_position = Utils.RoundVector3(position, 1e-5);
                scene3DSource.m_rotation = Utils.RoundVector3(orientation, 1e-5);
                scene3DSource.m_scale = Utils.RoundVector3(scale, 1e-5);
            }
        }      
	}

    public void AddNewAnnotation(ModelBackEndAnnotation newAnnotation)
    {
        _annotations.Add(newAnnotation);
    }

    /// <summary>
    /// Annotation ids are compared through ToString against the string passed in, here and in the
    /// methods below.
    /// </summary>
    public void RemoveAnnotation(string annotationId)
    {
        _annotations.RemoveAll(annotation => annotation.id.ToString() == annotationId);
    }

    /// <summary>
    /// A missing id logs a warning and returns an empty string, not null.
    /// </summary>
    public string GetAnnotationTextForId(string id)
    {
        if (_annotations.Exists(ann => ann.id.ToString() == id))
        {
            return _annotations.Find(ann => ann.id.ToString() == id).name;
        }
        else
        {
            Debug.LogWarning("Annotation with the id " + id + " not found in POI");
            return "";
        }
    }

    public void UpdateMessageAnnotation(string id, string message)
    {
        if (_annotations.Exists(ann => ann.id.ToString() == id))
        {
            _annotations.Find(ann => ann.id.ToString() == id).name = message;
        }
        else
        {
            Debug.LogWarning("Annotation with id " + id + " not found in POI");
        }    
    }

    /// <summary>
    /// Hashes are resolved before the animations are inserted. An index of -1 appends them. Nothing
    /// is sorted here, so the caller decides the order, unlike in UpdateAnimation.
    /// </summary>
    public void AddAnimationsToCurrentAnimations(List<ModelScene3DAnimation> anims, int indexToInsert = -1)
    {
        CheckModelScene3DForAnimations(anims);

        if(indexToInsert == -1)
        {
            m_animations.AddRange(anims);
        }
        else
        {
            m_animations.InsertRange(indexToInsert, anims);
        }
    }

    /// <summary>
    /// Applies SetAnimTo(true) in list order, not in the reverse order used by StopAnimation.
    /// </summary>
    public void ReverseAllAnimationsOfType(AnimationType type)
    {
        if (HasAnimations())
        {
            List<ModelScene3DAnimation> animListOfType = GetAllAnimationsForAnAnimationType(type);

            if (animListOfType != null && animListOfType.Count > 0)
            {
                foreach (ModelScene3DAnimation sceneAnim in animListOfType)
                {
                    sceneAnim.SetAnimTo(true, GetAnimationGameObject(sceneAnim));
                }
            }
        }
    }

    /// <summary>
    /// Removes the animations from the list without calling Kill on them.
    /// </summary>
    public void RemoveAllAnimationsOfType(AnimationType type)
    {
        if (HasAnimations())
        {
            List<ModelScene3DAnimation> animListOfType = GetAllAnimationsForAnAnimationType(type);

            if (animListOfType != null && animListOfType.Count > 0)
            {
                foreach (ModelScene3DAnimation sceneAnim in animListOfType)
                {
                    m_animations.Remove(sceneAnim);
                }
            }
        }
    }

    /// <summary>
    /// Removes by reference and logs an error when the animation was not in the list. Nothing
    /// happens when HasAnimations is false.
    /// </summary>
    public void RemoveAnimation(ModelScene3DAnimation animToRemove)
    {
        if (HasAnimations())
        {
            if (!m_animations.Remove(animToRemove))
            {
                Debug.LogError("Anim not removed from list of animations, should not happened");
            }
        }
    }

    /// <summary>
    /// For cross-sections, the slicer is stopped first, as in PlayAnims. Each animation of the type
    /// is initialised and started in GoTo mode while camera rendering is frozen, and rendering
    /// resumes after one frame. For an exploded view, the transform setters are applied again
    /// afterwards.
    /// </summary>
    public void PlayToEndAllAnimationsOfType(AnimationType type)
    {
        if (type == AnimationType.CrossSection)
        {
            AbstractControler.AbstractInstance.StopSlicerModuleAndRemoveExistingSlicer();
        }

        if (HasAnimations())
        {
            List<ModelScene3DAnimation> animListOfType = GetAllAnimationsForAnAnimationType(type);

            if (animListOfType != null && animListOfType.Count > 0)
            {
                const ModelScene3DAnimation.AnimationModeToPlay animModetoPlay = ModelScene3DAnimation.AnimationModeToPlay.GoTo;
                CameraManager.Instance.FreezeCamRender();
                foreach (ModelScene3DAnimation sceneAnim in animListOfType)
                {
                    sceneAnim.InitAnim(GetAnimationGameObject(sceneAnim), animModetoPlay);
                    sceneAnim.StartAnim(GetAnimationGameObject(sceneAnim), true, animModetoPlay, -1f);
                }
                CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
            }
        }

        if (type == AnimationType.Exploded)
        {
            SetTransformSetters();
        }
    }

    /// <summary>
    /// Jumps every animation forward and then applies the transform setters, so the setters'
    /// transforms are the ones left in place.
    /// </summary>
    public void PlayAllAnimationsAndTransformExternalViewer()
    {
        if (HasAnimations())
        {
            foreach (ModelScene3DAnimation sceneAnim in m_animations)
            {
                sceneAnim.SetAnimTo(false, GetAnimationGameObject(sceneAnim));
            }
        }
        SetTransformSetters();

	}

    public void RemoveAllAnimations()
    {
        if (HasAnimations())
        {
            m_animations.Clear();
        }       
    }

	/// <summary>
	/// Compares the exact runtime type through GetType, so derived types are not returned.
	/// Translation means basic animations whose property is neither visibility nor color, and it
	/// does not include ModelScene3DTranslateAnimation instances. Any other type value returns
	/// null, which the callers check for.
	/// </summary>
	public List<ModelScene3DAnimation> GetAllAnimationsForAnAnimationType(AnimationType type)
	{
        switch (type)
		{
			case AnimationType.Alpha:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DBasicAnimation) && (anim as ModelScene3DBasicAnimation).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.visibility);
			case AnimationType.Exploded:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DExplodedViewAnimation));
			case AnimationType.CrossSection:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DCrossSectionAnimation));
			case AnimationType.Annotation:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DAnnotationAnimation));
            case AnimationType.Ruler:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DRulerAnimation));
            case AnimationType.Translation:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DBasicAnimation) && (anim as ModelScene3DBasicAnimation).m_property != ModelScene3DBasicAnimation.BasicAnimProperty.visibility && (anim as ModelScene3DBasicAnimation).m_property != ModelScene3DBasicAnimation.BasicAnimProperty.color);
            case AnimationType.Rotation:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DRotateAnimation));
            case AnimationType.BlinkColor:
                return m_animations.FindAll(anim => anim.GetType() == typeof(ModelScene3DBasicAnimation) && (anim as ModelScene3DBasicAnimation).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color);
            default:
                return null;
        }
    }

    /// <summary>
    /// Replaces the first animation with the same runtime type, whatever its target, so with two
    /// animations of that type only the first is replaced. When there is no match, the animation is
    /// appended.
    /// </summary>
    public void ReplaceExistingAnimation(ModelScene3DAnimation animationToReplaceWith)
    {
        int animIndex = m_animations.FindIndex(anim => anim.GetType() == animationToReplaceWith.GetType());

        if (animIndex != -1)
        {
            CheckModelScene3DForAnimations(new List<ModelScene3DAnimation> { animationToReplaceWith });
            m_animations[animIndex] = animationToReplaceWith;
        }
        else
        {
            AddAnimationsToCurrentAnimations(new List<ModelScene3DAnimation> { animationToReplaceWith }, -1);
        }       
    }

	/// <summary>
	/// Resolves the target lazily and caches it in m_GameObject, so later calls skip the search. A
	/// cross-section with no object returns null without a lookup. An exploded view fills
	/// m_gameObjects from its hashes only while that list is empty. A ruler resolves its second
	/// object only when its hash is not -1.
	/// </summary>
	public GameObject GetAnimationGameObject( ModelScene3DAnimation anim)
	{
		if (anim.m_GameObject == null)
		{
            if (anim is ModelScene3DCrossSectionAnimation)
            {
                return null;
            }
			else if(anim is ModelScene3DExplodedViewAnimation && (anim as ModelScene3DExplodedViewAnimation).m_gameObjects.Count == 0 )
			{
				for (int i = 0; i < (anim as ModelScene3DExplodedViewAnimation).m_hashNameObjects.Count; i++)
				{
					(anim as ModelScene3DExplodedViewAnimation).m_gameObjects.Add(GetGameObjectFromHash((anim as ModelScene3DExplodedViewAnimation).m_hashNameObjects[i]));
				}
			}
            else if (anim is ModelScene3DRulerAnimation)
            {
                if((anim as ModelScene3DRulerAnimation).m_hashNameSecondObject != -1)
                {
                    (anim as ModelScene3DRulerAnimation).m_SecondGameObject = GetGameObjectFromHash((anim as ModelScene3DRulerAnimation).m_hashNameSecondObject);
                }             
            }
			anim.m_GameObject = GetGameObjectFromHash(anim.m_hashNameObject);
		}
		return anim.m_GameObject;
	}

    /// <summary>
    /// A hash of -1 logs an error, but the search still runs. A miss logs an error and returns
    /// null.
    /// </summary>
    public GameObject GetGameObjectFromHash(int hash)
    {
        if (hash == -1)
        {
            Debug.LogError("Warning, HashValue is default value -1, this should never happened ...");
        }

        ModelScene3DObject sceneObject = m_objects.Find(ob => ob.m_hashName == hash);

        if (sceneObject != null)
        {
            return sceneObject.GetGameObject();
        }
        else
        {
            Debug.LogError("Object for hash " + hash + " not found in object list !");
            return null;
        }
    }

    /// <summary>
    /// Same lookup without resolving the GameObject. A miss returns null without logging.
    /// </summary>
    public ModelScene3DObject GetModelScene3DObjectFromHash(int hash)
    {
        if (hash == -1)
        {
            Debug.LogError("Warning, HashValue is default value -1, this should never happened ...");
        }

        return m_objects.Find(ob => ob.m_hashName == hash);
    }

    /// <summary>
    /// This function get the GLTF object in the scene gameObject hierarchy by a given path from SceneObjects root.
    /// The search result can't be null, as we create the object in the List of current POI if it doesn't exist
    /// </summary>
    /// <param name="nameToSearch"></param>
    /// <returns> the ModelScene3DObject, correponding to the gameObject</returns>
    private ModelScene3DObject CheckModelScene3DObjectOrCreateIt(string nameToSearch)
	{
        ModelScene3DObject scene3DObject = m_objects.Find(Obj => Obj.m_objectName == nameToSearch);

        if (scene3DObject == null)
        {
            scene3DObject = new ModelScene3DObject();
            scene3DObject.SetObjectFullNameAndHashName(nameToSearch);
            scene3DObject.GetGameObject();

            if(m_objects == null)
            {
                m_objects = new List<ModelScene3DObject>();
            }
            m_objects.Add(scene3DObject);
        }
     
        return scene3DObject;
	}

    /// <summary>
    /// Sames as previous function, but already get the gameObject
    /// </summary>
    /// <param name="nameToSearch"></param>
    /// <param name="gameObjectLinked"></param>
    /// <returns></returns>
    private ModelScene3DObject CheckModelScene3DObjectOrCreateIt(string nameToSearch, GameObject gameObjectLinked)
    {
        ModelScene3DObject scene3DObject = m_objects.Find(Obj => Obj.m_objectName == nameToSearch);

        if (scene3DObject == null)
        {
            scene3DObject = new ModelScene3DObject(gameObjectLinked, nameToSearch);

            if(m_objects == null)
            {
                m_objects = new List<ModelScene3DObject>();
            }
            m_objects.Add(scene3DObject);
        }

        return scene3DObject;
    }

    /// <summary>
    /// The path comes from Utils.GetRecursiveNamePath, so it has to use the same form as the stored
    /// m_objectName values for the lookup to match.
    /// </summary>
    public ModelScene3DObject CheckModelScene3DObjectOrCreateIt(GameObject gameobject)
    {
        return CheckModelScene3DObjectOrCreateIt(Utils.GetRecursiveNamePath(gameobject), gameobject);
    }

	public void UpdateDeleteObjects()
	{
		foreach (ModelScene3DObject obj in m_objects)
		{
			obj.CheckDelete();
		}
	}

    /// <summary>
    /// Keeps only the objects whose IsTemporarySwMaterialObject is true.
    /// </summary>
    public void RemoveAllObjectsButTemporarySw()
    {
        if(m_objects.Count > 0)
        {
            m_objects.RemoveAll(obj => obj.IsTemporarySwMaterialObject == false);
        }
    }

	/// <summary>
	/// In editor mode, the pending list itself is registered and the callback subscribed before the
	/// loop fills that list, and m_animsDone is set at once. A source whose file name is already in
	/// the shared list reuses that instance and is only activated. Other sources are loaded. Json
	/// sources are first converted to Glb, and Json and Glb sources are recorded as shared. Outside
	/// editor mode, the loading screen appears only if some load is pending, but the callback is
	/// subscribed in both cases.
	/// </summary>
	private void LoadOrShowSrcObject(bool loadWithDefaultState)
	{
        bool isAsyncMode = false;

		if (AbstractControler.IsEditorMode)
		{
            isAsyncMode = true;
            ResourcesManager.Instance.AddAsyncLoadModel(m_asyncAdd);
			ResourcesManager.T3DResourcesLoadFinished += AsyncSequentialUpdateObjs;
		}

		for (int i = 0; i < m_models3Dsources.Count; i++)
		{
			ModelScene3DSource srcInScene = GetSourcesInScene().Find(test => test.m_fileName == m_models3Dsources[i].m_fileName);
			if (srcInScene != null)
			{
				m_models3Dsources[i] = srcInScene;
				m_models3Dsources[i].SetSrcActive(true);
			}
			else
			{
				if (m_models3Dsources[i] is ModelScene3DJson)
				{
					if (m_3DsrcInScene == null)
					{
						m_3DsrcInScene = new List<ModelScene3DSource>();
					}
					m_models3Dsources[i] = new ModelScene3DGlb(m_models3Dsources[i] as ModelScene3DJson);
					m_3DsrcInScene.Add(m_models3Dsources[i]);
				}
				else if (m_models3Dsources[i] is ModelScene3DGlb)
				{
					if (m_3DsrcInScene == null)
					{
						m_3DsrcInScene = new List<ModelScene3DSource>();
					}
					m_3DsrcInScene.Add(m_models3Dsources[i]);
				}

                bool asyncLoadPending = m_models3Dsources[i].LoadObject();
                if (asyncLoadPending)
                {
                    m_asyncAdd.Add(m_models3Dsources[i]);
                }

                isAsyncMode |= asyncLoadPending;
            }
        }

		if (AbstractControler.IsEditorMode)
		{
            m_animsDone = true;
        }
		else
		{
            if (isAsyncMode)
            {
                ResourcesManager.Instance.AddAsyncLoadModel(m_asyncAdd);
                ResourcesManager.T3DResourcesLoadFinished += AsyncSequentialUpdateObjs;
                Messenger.Broadcast<string>("_ON_SHOW_LOADING_SCREEN_", "");
            }
            else
            {
                ResourcesManager.T3DResourcesLoadFinished += AsyncSequentialUpdateObjs;
            }
        }
	}

	/// <summary>
	/// Unsubscribes first, so each subscription runs this once. Loaded sources are then moved into
	/// the shared list and limits are recalculated, before UpdateObjs(true) plays the animations
	/// against the new geometry.
	/// </summary>
	private void AsyncSequentialUpdateObjs()
	{
        ResourcesManager.T3DResourcesLoadFinished -= AsyncSequentialUpdateObjs;

		foreach (ModelScene3DSource newsrc in m_asyncAdd)
		{
			GetSourcesInScene().Add(newsrc);
		}

		m_asyncAdd.Clear();

        ModelLimits.RecalculateLimits();
        UpdateObjs(true);

		Messenger.Broadcast("_LOADING_ASYNC_SEQUENTIAL_FINISHED_");

		if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
		{
			Messenger.Broadcast("_ON_HIDE_LOADING_SCREEN_");
		}
	}


	/// <summary>
	/// For each object after index 0 whose name contains "_inst", the name is cut at the first
	/// "_inst". The first object without "_inst" whose name contains that prefix as a substring is
	/// then marked for removal, once. For example, "Root/Part_inst2" gives the prefix "Root/Part",
	/// which removes "Root/Part".
	/// </summary>
	private void CleanObjectsOldVersion()
	{
		if (m_objects.Count > 0)
		{
			List<ModelScene3DObject> objectsToRemove = new List<ModelScene3DObject>();
			for (int i = 0; i < m_objects.Count; i++)
			{
				if (m_objects[i].m_objectName.Contains("_inst") && i > 0)
				{
					string nameWithoutinst = m_objects[i].m_objectName.Remove(m_objects[i].m_objectName.IndexOf("_inst"), m_objects[i].m_objectName.Length - m_objects[i].m_objectName.IndexOf("_inst"));
					int instanceWithoutIntFound = m_objects.FindIndex(o => !o.m_objectName.Contains("_inst") && o.m_objectName.Contains(nameWithoutinst));
					if (instanceWithoutIntFound != -1)
					{
						if (!objectsToRemove.Exists(p => p.m_objectName == m_objects[instanceWithoutIntFound].m_objectName))
						{
							objectsToRemove.Add(m_objects[instanceWithoutIntFound]);
						}
					}
				}
			}
			for (int j = 0; j < objectsToRemove.Count; j++)
			{
				Debug.Log("Remove object from old version (with _inst) " + objectsToRemove[j].m_objectName);
				m_objects.Remove(objectsToRemove[j]);
			}
		}
	}

    public void LoadObjectForLightAndSetTransformForAssemblyOnly()
    {
        foreach (ModelScene3DSource source in m_models3Dsources)
        {
            if (source is ModelScene3DLight)
            {
                source.LoadObject();
            }else if(source is ModelScene3DGlb) // To update assembly external front for a gltf file where the position/rotation/scale is stored in the json file not in the POI
            {
                (source as ModelScene3DGlb).ApplyTransform();
            }
        }
    }

    /// <summary>
    /// Destroys the shared root at once, which removes the objects of every scene, and clears the
    /// shared source list. The root is recreated unless isOnDestroy is set. The renderer cache is
    /// left as it is, but GetAllGameObjectFromModel rebuilds it once it sees destroyed entries.
    /// </summary>
    public static void Reset3DScene(bool isOnDestroy = false)
    {
        UnityEngine.Object.DestroyImmediate(m_sceneObjects);
        if (m_3DsrcInScene != null)
        {
            m_3DsrcInScene.Clear();
        }
        if (!isOnDestroy)
        {
            m_sceneObjects = new GameObject(ROOT_NAME);
            m_sceneObjects.transform.position = Vector3.zero;
            m_sceneObjects.transform.rotation = Quaternion.identity;
            m_sceneObjects.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Serializes with no namespace declarations and no XML declaration. The Scene3D tags are then
    /// stripped, leaving bare sibling elements that can be embedded in an enclosing document.
    /// </summary>
    public string GetXMLFrags()
    {
        //Serialize
        MemoryStream memStr = new MemoryStream();
        XmlSerializer serializer = new XmlSerializer(typeof(ModelScene3D));
        //without namespace
        XmlSerializerNamespaces xmlNamespace = new XmlSerializerNamespaces();
        xmlNamespace.Add("", "");
        //without xml declaration
        System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        settings.Encoding = System.Text.Encoding.UTF8;
        System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(memStr, settings);
        //serialize
        serializer.Serialize(xmlWriter, this, xmlNamespace);
        memStr.Position = 0;

        string xml = "";
        using (StreamReader sr = new StreamReader(memStr))
        {
            xml = sr.ReadToEnd();
        }
        return xml.Replace("<Scene3D>", "").Replace("</Scene3D>", "");
    }

    /// <summary>
    /// Expects the reader on the Scene3D element. Reading advances until the depth changes, then
    /// continues while it stays deeper. Container elements only fall through, so the next Read
    /// steps into their children. Each item element is handed to its type's ParseXml. Empty
    /// elements are skipped, and unknown names log a warning while their children are still
    /// visited.
    /// </summary>
    public static ModelScene3D ParseXml(XmlReader reader)
    {
        ModelScene3D model = new ModelScene3D();

        int sceneDepth = reader.Depth;
        while (reader.Depth == sceneDepth) reader.Read();

        while (reader.Depth > sceneDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "Sources3D":
                    case "Objects3D":
                    case "TransformSetters":
                    case "Animations":
                        break;

                    case "Json":
                        model.m_models3Dsources.Add(ModelScene3DJson.ParseXml(reader));
                        break;

                    case "Glb":
                        model.m_models3Dsources.Add(ModelScene3DGlb.ParseXml(reader));
                        break;
                    case "Light":
                        model.m_models3Dsources.Add(ModelScene3DLight.ParseXml(reader));
                        break;

                    case "Object3D":
                        model.m_objects.Add(ModelScene3DObject.ParseXml(reader));
                        break;

                    case "EditorObject":
                        model.m_Editorobjects = ModelScene3DEditorStepInfo.ParseXml(reader);
                        break;
                    case "TransformSetter":
                        model.m_transformSetters.Add(TransformSetter.ParseXml(reader));
                        break;
                    case "GlobalTransformSetter":
                        model.m_transformSetters.Add(GlobalTransformSetter.ParseXml(reader));
                        break;

                    case "MaterialAnimation":
                        model.m_animations.Add(ModelScene3DMaterialAnimation.ParseXml(reader));
                        break;
                    case "BasicAnimation":
                        model.m_animations.Add(ModelScene3DBasicAnimation.ParseXml(reader));
                        break;
                    case "RotateAnimation":
                        model.m_animations.Add(ModelScene3DRotateAnimation.ParseXml(reader));
                        break;
                    case "TranslateAnimation":
                        model.m_animations.Add(ModelScene3DTranslateAnimation.ParseXml(reader));
                        break;
                    case "ExplodedViewAnimation":
                        model.m_animations.Add(ModelScene3DExplodedViewAnimation.ParseXml(reader));
                        break;
                    case "AnnotationAnimation":
                        model.m_animations.Add(ModelScene3DAnnotationAnimation.ParseXml(reader));
                        break;
                    case "RulerAnimation":
                        model.m_animations.Add(ModelScene3DRulerAnimation.ParseXml(reader));
                        break;
                    case "CrossSectionAnimation":
                        model.m_animations.Add(ModelScene3DCrossSectionAnimation.ParseXml(reader));
                        break;

                    case "VersionNumber":
                        model.m_versionNumber = ParseHelper.GetValueAsFloat(reader);
                        break;
                    case "Unit":
                        // Enum.Parse throws when the text is not a MeasureUnit name.
                        model.m_unit = (MeasureUnit)System.Enum.Parse(typeof(MeasureUnit), ParseHelper.GetValueAsString(reader));
                        break;
                    case "Thumbnail":
                        model.m_thumbnail = ParseHelper.GetValueAsString(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

		return model;
	}

	/// <summary>
	/// The root is static, so this shows or hides the objects of every scene, and it creates the
	/// root if none exists yet.
	/// </summary>
	public void ShowSceneObjects()
	{
		SceneObjects.SetActive(true);
	}

	public void HideSceneObjects()
	{
		SceneObjects.SetActive(false);
	}

    /// <summary>
    /// Returns null when there is no thumbnail. Otherwise the string is converted to bytes, then to
    /// a Texture2D, then to a Sprite through Utils.
    /// </summary>
    public Sprite GetThumbnailCurrentPOI()
    {
        if (string.IsNullOrEmpty(m_thumbnail))
        {
            return null;
        }

        return Utils.CreateSpriteFromTexture2D(Utils.ParseArrayOfByteToTexture2D(Utils.ParseStringToArrayByte(m_thumbnail)));
    }
}
