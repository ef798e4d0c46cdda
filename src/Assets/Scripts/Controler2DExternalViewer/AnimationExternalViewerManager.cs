/*
 * Builds cross-section, exploded-view, ruler, annotation and translate animations for the model
 * scene. It hands each one to ControlerExternalViewer to be added to, or replaced in, its current
 * page and played. It also reads the page's animations back into parameter objects for the panels.
 * Each GenerateAndPlay method builds its animation in a private Generate method and routes it
 * through AddNewAndPlayAnimations or ReplaceWhithIndAndPlayAnimations, which put the page change
 * between CameraManager's freeze and one-frame-delayed unfreeze. Cross-section generation and
 * read-back share cached extreme points for the last two axes used, recomputed when the requested
 * axes differ from the cached ones or on read-back. The last generated annotation is kept so
 * DestroyAllAnnotation can kill it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationExternalViewerManager
{
    /// <summary>
    /// Extreme points along the first cross-section axis from Utils.GetExtremePointsLimitFromAxis.
    /// Indices 0 and 1 are read as the two ends of the section range, so the list, empty at first,
    /// must be filled by UpdateModelLimitsAndExtremePointForAxis before any cross-section is built.
    /// </summary>
    private List<Vector3> _minMaxModelsLimitsForCrossectionAxis = new List<Vector3>();
    private List<Vector3> _minMaxModelsLimitsForCrossectionAxis2 = new List<Vector3>();
    /// <summary>
    /// Duration assigned to every animation this class builds.
    /// </summary>
    private float _defaultDuration = 1f;
    /// <summary>
    /// Axes the cached extreme points were computed for; GenerateCrossSectionAnimation recomputes
    /// only when the requested axes differ from these.
    /// </summary>
    private Vector3 _currentAxisModelLimitsCrossSection = Vector3.zero;
    private Vector3 _currentAxisModelLimitsCrossSection2 = Vector3.zero;

    /// <summary>
    /// Most recent annotation built by GenerateAndPlayAnnotationAnimation; it is the only animation
    /// DestroyAllAnnotation acts on.
    /// </summary>
    private ModelScene3DAnimation _modelScene3DAnimation;

    /// <summary>
    /// Setting both cached axes to zero makes the next GenerateCrossSectionAnimation with any
    /// non-zero axis recompute the extreme points.
    /// </summary>
    public void ResetCrossSectionLimits()
    {
        _currentAxisModelLimitsCrossSection = Vector3.zero;
        _currentAxisModelLimitsCrossSection2 = Vector3.zero;
    }

    /// <summary>
    /// Routes a built animation into the current page. With replaceExisitingAnimation it goes
    /// through ReplaceAndPlayExistingAnimationInCurrentPage, optionally reverting the current
    /// animations; otherwise it is appended and existing animations stay. The camera render is
    /// frozen before the change and unfrozen a frame later.
    /// </summary>
    private void AddNewAndPlayAnimations(ModelScene3DAnimation animation, bool replaceExisitingAnimation = true, bool revertCurrentAnimations = true)
    {
        CameraManager.Instance.FreezeCamRender();

        if (replaceExisitingAnimation)
        {
            ControlerExternalViewer.Instance.ReplaceAndPlayExistingAnimationInCurrentPage(animation, revertCurrentAnimations);
        }
        else
        {
            ControlerExternalViewer.Instance.AddAnimationsAndPlayCurrentPage(animation);
        }

        CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
    }
    /// <summary>
    /// Same freeze/unfreeze bracket as AddNewAndPlayAnimations, but replaces the page animation at
    /// the given index; the annotation editing path uses it.
    /// </summary>
    private void ReplaceWhithIndAndPlayAnimations(ModelScene3DAnimation animation, int indexAnimationToReplaceWith, bool revertCurrentAnimations = true)
    {
        CameraManager.Instance.FreezeCamRender();

        ControlerExternalViewer.Instance.ReplaceAtIndexAndPlayExistingAnimationInCurrentPage(animation, indexAnimationToReplaceWith, revertCurrentAnimations);
        
        CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
    }
    
    /// <summary>
    /// Public entry for cross-sections: optionally drops the cached axes, reverts any cross-section
    /// already on the page, then builds a new one and plays it as a replacement with
    /// revertCurrentAnimations false, the cross-section revert having already been done.
    /// </summary>
    public void GenerateAndPlayCrossSectionAnimation(bool secondAxis, Vector3 axis, float orientationX, float orientationY
        , Vector3 axis2, float orientationX2, float orientationY2
        , Vector3 positionFirstSection, Vector3 positionSecondSection, bool isInversed, bool isInversed2
        , Color? colorSection, bool sectionOnly, bool endSlicer, bool resetLimits = false
        , UtilsVariables.Plans selectedPlan = UtilsVariables.Plans.PlanXY, UtilsVariables.Plans selectedPlan2 = UtilsVariables.Plans.PlanXY
        , float moveSection = 0f, float moveSection2 = 0f)
    {
        // Clearing the cached axes forces GenerateCrossSectionAnimation to recompute the extreme
        // points even when the axes are unchanged.
        if (resetLimits)
        {
            ResetCrossSectionLimits();
        }

        CameraManager.Instance.FreezeCamRender();

        // Reverting existing cross-sections before adding the new one matches
        // GetCrossSectionParametersFromAnimation, which logs an error when more than one is on the
        // page.
        ControlerExternalViewer.Instance.RevertAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);

        ModelScene3DAnimation anim = GenerateCrossSectionAnimation(secondAxis, axis, orientationX, orientationY
            , axis2, orientationX2, orientationY2
            , positionFirstSection, positionSecondSection, isInversed, isInversed2
            , colorSection, sectionOnly, endSlicer, selectedPlan, selectedPlan2, moveSection, moveSection2);

        AddNewAndPlayAnimations(anim, true, false);
    }

    /// <summary>
    /// Builds a ModelScene3DCrossSectionAnimation from the panel values without playing it.
    /// </summary>
    private ModelScene3DAnimation GenerateCrossSectionAnimation(bool secondAxis, Vector3 axis, float orientationX, float orientationY
        , Vector3 axis2, float orientationX2, float orientationY2
        , Vector3 positionFirstSection, Vector3 positionSecondSection, bool isInversed, bool isInversed2
        , Color? colorSection, bool sectionOnly, bool endSlicer
        , UtilsVariables.Plans selectedPlan, UtilsVariables.Plans selectedPlan2
        , float moveSection, float moveSection2)
    {
        ModelScene3DCrossSectionAnimation anim = new ModelScene3DCrossSectionAnimation();
        anim.m_secondAxis = secondAxis;
        anim.m_delay = 0;
        anim.m_duration = _defaultDuration;
        // The forward axis is the negated axis unless inversed: axis (1,0,0) gives (-1,0,0), or
        // (1,0,0) when isInversed. GetCrossSectionParametersFromAnimation multiplies by the same
        // sign to get the axis back.
        anim.m_forwardAxis = (isInversed ? 1 : -1) * axis;
        anim.m_forwardAxis2 = (isInversed2 ? 1 : -1) * axis2;

        // Extreme points are recomputed only when either axis changed since the last computation,
        // so repeated calls on the same axes reuse the cached lists.
        if (_currentAxisModelLimitsCrossSection != axis || _currentAxisModelLimitsCrossSection2 != axis2)
        {
            UpdateModelLimitsAndExtremePointForAxis(axis, axis2);

            _currentAxisModelLimitsCrossSection = axis;
            _currentAxisModelLimitsCrossSection2 = axis2;
        }
        Vector3 finalPosition = positionFirstSection;
        Vector3 finalPosition2 = positionSecondSection;
        // Non-short-circuit & on two bools gives the same result as &&. When both endSlicer and
        // sectionOnly are set, the first start point comes from the opposite end to the other
        // branch, and m_startPosition2 keeps its default.
        if (endSlicer & sectionOnly)
        {
            anim.m_startPosition = isInversed ? _minMaxModelsLimitsForCrossectionAxis[0] : _minMaxModelsLimitsForCrossectionAxis[1];
        }
        else
        {
            // Start at index 0 for a normal section and at index 1 for an inversed one; the second
            // plane picks its end the same way from its own list.
            anim.m_startPosition = isInversed ? _minMaxModelsLimitsForCrossectionAxis[1] : _minMaxModelsLimitsForCrossectionAxis[0];
            anim.m_startPosition2 = isInversed2 ? _minMaxModelsLimitsForCrossectionAxis2[1] : _minMaxModelsLimitsForCrossectionAxis2[0];
        }
        anim.m_orientationX = orientationX;
        anim.m_orientationY = orientationY;
        anim.m_orientationX2 = orientationX2;
        anim.m_orientationY2 = orientationY2;
        // The positions passed in are stored as the animation's end points;
        // GetCrossSectionParametersFromAnimation maps them back into 0..1 slider values.
        anim.m_finalPosition = finalPosition;
        anim.m_isInversed = isInversed;
        anim.m_finalPosition2 = finalPosition2;
        anim.m_isInversed2 = isInversed2;
        // A null colour disables section colouring and stores black in m_sectionColor.
        anim.m_sectionColorEnable = colorSection != null;
        anim.m_sectionColor = colorSection != null ? colorSection.Value : Color.black;
        anim.m_sectionOnly = sectionOnly;
        anim.m_forceGenerateSliceAfterAnim = endSlicer;
        // Plans are stored as their int values.
        anim.m_selectedPlan = (int)selectedPlan;
        anim.m_selectedPlan2 = (int)selectedPlan2;
        anim.m_moveSection = moveSection;
        anim.m_moveSection2 = moveSection2;
        return anim;
    }

    /// <summary>
    /// Recalculates ModelLimits first, then replaces both cached lists with fresh ones from
    /// Utils.GetExtremePointsLimitFromAxis; it does not update the cached axes, which callers set.
    /// </summary>
    private void UpdateModelLimitsAndExtremePointForAxis(Vector3 axis, Vector3 axis2)
    {
        ModelLimits.RecalculateLimits();
        _minMaxModelsLimitsForCrossectionAxis = Utils.GetExtremePointsLimitFromAxis(axis);
        _minMaxModelsLimitsForCrossectionAxis2 = Utils.GetExtremePointsLimitFromAxis(axis2);
    }

    /// <summary>
    /// Reads the page's cross-section back for the panel. It returns null when there is none, and
    /// with several it logs an error and uses the first. The constructor sets sliders to 0.5; they
    /// are then overwritten with the stored final positions mapped into the current limits.
    /// </summary>
    public CrossSectionParameters GetCrossSectionParametersFromAnimation()
    {
        List<ModelScene3DAnimation> anims = ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.CrossSection);
        if (anims.Count == 0)
        {
            return null;
        }

        if (anims.Count > 1)
        {
            Debug.LogError("More than one cross section animation, should not happened !!!");
        }

        CrossSectionParameters crossSectionParam = new CrossSectionParameters((ModelScene3DCrossSectionAnimation)anims[0]);
        ModelScene3DCrossSectionAnimation crossAnim = (ModelScene3DCrossSectionAnimation)anims[0];
        // Multiplying m_forwardAxis by the same sign used when building restores the original
        // axis, as the sign squared is 1: forward (0,-1,0) with isInversed false gives back
        // (0,1,0).
        var posUpdated = GetUpdatedCurrentCrossSectionPositionWithUpdatedCurrentLimits(crossAnim.m_forwardAxis * (crossAnim.m_isInversed ? 1 : -1), crossAnim.m_forwardAxis2 * (crossAnim.m_isInversed2 ? 1 : -1), crossAnim.m_finalPosition, crossAnim.m_finalPosition2);
        crossSectionParam._positionSlider = posUpdated.Item1;
        crossSectionParam._positionSlider2 = posUpdated.Item2;
        return crossSectionParam;
    }

    /// <summary>
    /// Unlike GenerateCrossSectionAnimation this always recomputes the extreme points, then records
    /// the axes as cached, so a following generate call on the same axes skips recomputing.
    /// </summary>
    private Tuple<float, float> GetUpdatedCurrentCrossSectionPositionWithUpdatedCurrentLimits(Vector3 axisCrossSectionAnim, Vector3 axisCrossSectionAnim2, Vector3 positionCrossSection, Vector3 positionCrossSection2)
    {
        float posValueAxis2 = 0;
        UpdateModelLimitsAndExtremePointForAxis(axisCrossSectionAnim, axisCrossSectionAnim2);
        _currentAxisModelLimitsCrossSection = axisCrossSectionAnim;
        _currentAxisModelLimitsCrossSection2 = axisCrossSectionAnim2;

        // The value from Utils.InverseLerp between the two extreme points is clamped to 0..1, so a
        // position outside the current limits lands on an end, e.g. 1.3 becomes 1 and -0.2 becomes
        // 0.
        float posValueAxis1 = Mathf.Clamp(Utils.InverseLerp(_minMaxModelsLimitsForCrossectionAxis[0], _minMaxModelsLimitsForCrossectionAxis[1], positionCrossSection), 0f, 1f);

        // The second plane uses its own extreme points and is computed even when the animation has
        // no second axis.
        posValueAxis2 = Utils.InverseLerp(_minMaxModelsLimitsForCrossectionAxis2[0], _minMaxModelsLimitsForCrossectionAxis2[1], positionCrossSection2);
        posValueAxis2 = Mathf.Clamp(posValueAxis2, 0f, 1f);
        
        return new Tuple<float, float>(posValueAxis1, posValueAxis2);
    }
    
    /// <summary>
    /// Resets the assembly transforms before building, so the per-object offsets are measured from
    /// the positions after that reset. It then replaces the page's animation and recalculates
    /// ModelLimits once the animation is handed over.
    /// </summary>
    public void GenerateAndPlayExplodedViewAnimation(GameObject target, Vector3 axis, float factor, int level = -1, bool isUseCenterGravity = false)
    {
        CameraManager.Instance.FreezeCamRender();

        ControlerExternalViewer.Instance.ResetTransformAssembly();
        
        ModelScene3DAnimation anim = GenerateExplodedViewAnimation(target, axis, factor, level, isUseCenterGravity);
        AddNewAndPlayAnimations(anim, true, false);

        ModelLimits.RecalculateLimits();
    }

    /// <summary>
    /// Collects the target and its descendants carrying a MeshRenderer down to level (-1 for no
    /// limit). For each it records a direction and distance measured from either the model's
    /// barycenter object or the target's position.
    /// </summary>
    private ModelScene3DAnimation GenerateExplodedViewAnimation(GameObject target, Vector3 axis, float factor, int level = -1, bool isUseCenterGravity = false)
    {
        ModelScene3DExplodedViewAnimation anim = new ModelScene3DExplodedViewAnimation();
        anim.m_fullNameGameObject = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(target);
        anim.m_GameObject = target;
        anim.m_delay = 0;
        anim.m_duration = _defaultDuration;
        anim.m_distance = factor;
        anim.m_levelImpacted = level;

        List<GameObject> childObject = new List<GameObject>();
        GetChildrenGameObjectForMaxLevel(ref childObject, target.transform, level);
        foreach (GameObject g in childObject)
        {
            // With isUseCenterGravity every object is pushed away from the same barycenter object
            // rather than from the target's position.
            if (isUseCenterGravity)
            {
                SetExplodedAnimation(ref anim
                    , AbstractControler.AbstractInstance.GetCurrentModelLimits().GetBaryCenterGameObject().transform.position
                    , g
                    , factor
                    , axis);
            }
            else
            {
                SetExplodedAnimation(ref anim
                , target.transform.position
                , g
                , factor
                , axis);
            }
        }

        return anim;
    }

    /// <summary>
    /// Depth-first walk that adds the node when it has a MeshRenderer and is not tagged Edge or
    /// AnimationObject, then recurses into children not so tagged, skipping their whole subtree.
    /// levelMax counts remaining depth: 0 keeps only the node itself, 1 adds direct children, and
    /// -1 walks the whole hierarchy.
    /// </summary>
    private void GetChildrenGameObjectForMaxLevel(ref List<GameObject> results, Transform gameObject, int levelMax)
    {
        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        // A root tagged Edge or AnimationObject is not added, but its children are still visited.
        if (mr != null && !gameObject.CompareTag("Edge") && !gameObject.CompareTag("AnimationObject"))
        {
            results.Add(gameObject.gameObject);
        }

        if (levelMax > 0 || levelMax == -1)
        {
            int nbChild = gameObject.transform.childCount;
            if (nbChild > 0)
            {
                for (int i = 0; i < nbChild; i++)
                {
                    if (!gameObject.transform.GetChild(i).gameObject.CompareTag("Edge") && !gameObject.transform.GetChild(i).gameObject.CompareTag("AnimationObject"))
                    {
                        // -1 is passed unchanged so unlimited depth stays unlimited; any other
                        // level drops by one per step.
                        GetChildrenGameObjectForMaxLevel(ref results, gameObject.transform.GetChild(i), levelMax != -1 ? levelMax - 1 : levelMax);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends one entry to each of anim's four parallel lists, so index i in m_values,
    /// m_axisLocal, m_fullNameGameObjects and m_gameObjects refers to the same object.
    /// </summary>
    private void SetExplodedAnimation(ref ModelScene3DExplodedViewAnimation anim, Vector3 centerPosition, GameObject objToAnim, float factor, Vector3 axis)
    {
        Vector3 centerModel = centerPosition;

        // Bounds come from the object's own MeshRenderer when present, otherwise from
        // Utils.GetBoundsForGameobjectAndItChildren.
        Bounds objToAnimBounds = new Bounds();
        if (objToAnim.GetComponent<MeshRenderer>())
        {
            objToAnimBounds = objToAnim.GetComponent<MeshRenderer>().bounds;
        }
        else
        {
            objToAnimBounds = Utils.GetBoundsForGameobjectAndItChildren(objToAnim);
        }

        Vector3 posCenter = objToAnimBounds.center - centerModel;
        // Per component the offset is (center - modelCenter) * factor - (center - modelCenter),
        // the distance scaled by factor - 1. A part 2 units from the center with factor 3 moves 4
        // units further out, and factor 1 gives no move. A component counts only when axis is
        // exactly 1 there; 0, -1 or 0.5 give 0.
        Vector3 boundsDistToCenter = new Vector3(axis.x == 1 ? (objToAnimBounds.center.x - centerModel.x) * factor - posCenter.x : 0,
                                                            axis.y == 1 ? (objToAnimBounds.center.y - centerModel.y) * factor - posCenter.y : 0, 
                                                            axis.z == 1 ? (objToAnimBounds.center.z - centerModel.z) * factor - posCenter.z : 0);

        // Utils.RoundVector3 is given 0.00001 before the offset is split into length and
        // direction.
        Vector3 normalPoint = Utils.RoundVector3(boundsDistToCenter, 0.00001);

        anim.m_values.Add(normalPoint.magnitude);
        // The direction is stored in the object's local space through InverseTransformDirection,
        // which ignores scale; a zero offset normalizes to a zero vector, giving a zero axis with
        // value 0.
        anim.m_axisLocal.Add(objToAnim.transform.InverseTransformDirection(normalPoint.normalized));
        anim.m_fullNameGameObjects.Add(Utils.GetRecursiveNamePath(objToAnim));
        anim.m_gameObjects.Add(objToAnim.gameObject);
    }

    /// <summary>
    /// Same read-back pattern as the cross-section: null if none, and an error log plus the first
    /// one if there are several.
    /// </summary>
    public ExplodedViewParameters GetExplodedViewParametersFromAnimation()
    {
        List<ModelScene3DAnimation> anims = ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Exploded);
        if(anims.Count == 0)
        {
            return null;
        }

        if(anims.Count > 1)
        {
            Debug.LogError("More than one exploded view animation, should not happened !!!");
        }

        return new ExplodedViewParameters((ModelScene3DExplodedViewAnimation)anims[0]);
    }
    
    /// <summary>
    /// Rulers are appended, never replaced, so several rulers can coexist on a page.
    /// </summary>
    public void GenerateAndPlayRulerAnimation(GameObject firstObject, Vector3 firstObjectLocalPosition, GameObject secondObject, Vector3 secondObjectLocalPosition
        , Vector3? orientationLocal = null, RulerPreview.RulerType rulerType = RulerPreview.RulerType.BetweenPoints
        , float distance = -1f, Vector3? shiftGlobalPosition = null, List<Vector3> curvePointsLocalPosition = null)
    {
        ModelScene3DAnimation anim = GenerateRulerAnimation(firstObject, firstObjectLocalPosition, secondObject,
            secondObjectLocalPosition, orientationLocal, rulerType, distance, shiftGlobalPosition, curvePointsLocalPosition);
        AddNewAndPlayAnimations(anim, false, false);
    }

    /// <summary>
    /// Null orientation and shift become Vector3.zero; curve points are stored as given, null
    /// included.
    /// </summary>
    private ModelScene3DAnimation GenerateRulerAnimation(GameObject firstObject, Vector3 firstObjectLocalPosition, GameObject secondObject, Vector3 secondObjectLocalPosition
        , Vector3? orientationLocal = null, RulerPreview.RulerType rulerType = RulerPreview.RulerType.BetweenPoints
        , float distance = -1f, Vector3? shiftGlobalPosition = null, List<Vector3> curvePointsLocalPosition = null)
    {
        ModelScene3DRulerAnimation anim = new ModelScene3DRulerAnimation
        {
            m_delay = 0,
            m_duration = _defaultDuration,
            m_GameObject = firstObject,
            m_fullNameGameObject = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(firstObject),
            m_lineStartPoint = firstObjectLocalPosition,
            m_SecondGameObject = secondObject,
            m_fullNameSecondGameObject = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(secondObject),
            m_secondLineStartPoint = secondObjectLocalPosition,
            m_LocalOrientation = orientationLocal != null ? orientationLocal.Value : Vector3.zero,
            m_rulerType = rulerType,
            m_distance = distance,
            m_shift = shiftGlobalPosition != null ? shiftGlobalPosition.Value : Vector3.zero,
            m_curvePoints = curvePointsLocalPosition
        };
        return anim;
    }
    public List<RulerParameters> GetRulersParametersFromAnimations()
    {
        List<RulerParameters> rulersParameters = new List<RulerParameters>();

        // The foreach casts every Ruler-type animation to ModelScene3DRulerAnimation.
        foreach(ModelScene3DRulerAnimation a in ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Ruler))
        {
            // A second object name is kept only for BetweenPoints and BetweenPoints3Axis rulers
            // whose second object exists; otherwise it is null.
            if(a.m_rulerType == RulerPreview.RulerType.BetweenPoints || a.m_rulerType == RulerPreview.RulerType.BetweenPoints3Axis)
                rulersParameters.Add(new RulerParameters(a.m_GameObject.name, a.m_SecondGameObject != null ? a.m_SecondGameObject.name : null, a.m_rulerType));
            else
                rulersParameters.Add(new RulerParameters(a.m_GameObject.name, null, a.m_rulerType));
        }
        return rulersParameters;
    }




    /// <summary>
    /// With replaceExistingAnimationIndex -1 the annotation is appended, then selected at index
    /// Count - 1, where the appended annotation is expected to sit. Otherwise it replaces the
    /// animation at that index, reverting current animations. Either way it becomes the one
    /// DestroyAllAnnotation kills.
    /// </summary>
    public void GenerateAndPlayAnnotationAnimation(GameObject target, Vector3 startPoint, Vector3 endPoint, string message, Color backgroundColor, string creatorName, double creationTime, string updatorName = null, long updateTime = -1, int replaceExistingAnimationIndex = -1)
    {
        ModelScene3DAnimation anim = GenerateAnnotationAnimation(target, startPoint, endPoint, message, backgroundColor, creatorName, creationTime, updatorName, updateTime);
        _modelScene3DAnimation = anim;
        if (replaceExistingAnimationIndex == -1)
        {
            AddNewAndPlayAnimations(anim, false, false);
            ViewExternalViewer.Instance.ForceSelectAnnotationIndex(ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation).Count - 1);
            ViewExternalViewer.Instance.SelectAnnotationIndexForFooterAnnotation();
        }
        else
        {
            ReplaceWhithIndAndPlayAnimations(anim, replaceExistingAnimationIndex, true);
        }
    }

    /// <summary>
    /// updateTime -1 falls back to creationTime and a null updatorName to creatorName, so a new
    /// annotation created at time 100 with the defaults shows its creator and 100 as the last
    /// update.
    /// </summary>
    private ModelScene3DAnimation GenerateAnnotationAnimation(GameObject target, Vector3 startPoint, Vector3 endPoint, string message, Color backgroundColor, string creatorName, double creationTime, string updatorName = null, double updateTime = -1)
    {
        ModelScene3DAnnotationAnimation anim = new ModelScene3DAnnotationAnimation()
        {
            m_delay = 0,
            m_duration = _defaultDuration,
            m_backgroundColor = backgroundColor, 
            m_fullNameGameObject = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(target),
            m_GameObject = target,
            m_lineStartPoint = startPoint,
            m_lineEndPoint = endPoint,
            m_message = message,
            m_creationDate = creationTime,
            m_creatorName = creatorName,
            m_lastUpdateDate = updateTime == -1 ? creationTime : updateTime,
            m_lastUpdateName = updatorName == null ? creatorName : updatorName

        };
        return anim;
    }

    /// <summary>
    /// One two-item list per annotation: the target object's name, then the message.
    /// </summary>
    public List<List<string>> GetAnnotationsNameList()
    {
        List<List<string>> results = new List<List<string>>();
        foreach (ModelScene3DAnnotationAnimation a in ControlerExternalViewer.Instance.GetAllAnimationsOfTypeInCurrentPage(AnimationType.Annotation))
        {
            results.Add(new List<string>() { a.m_GameObject.name , a.m_message });
        }
        return results;
    }

    /// <summary>
    /// Kills only the annotation stored in _modelScene3DAnimation, not every annotation on the
    /// page; the field is not cleared afterwards.
    /// </summary>
    public void DestroyAllAnnotation()
    {
        if(_modelScene3DAnimation != null)
        {
            _modelScene3DAnimation.Kill();
        }
    }

    /// <summary>
    /// Unlike the other entry points, the add-and-play happens inside GenerateTranslateAnimation;
    /// limits are recalculated afterwards and the returned animation is not used here.
    /// </summary>
    public void GenerateAndPlayTranslateObjectAnimation(GameObject target, Vector3 axis)
    {
        CameraManager.Instance.FreezeCamRender();

        GenerateTranslateAnimation(target, axis);

        ModelLimits.RecalculateLimits();
    }

    /// <summary>
    /// Builds the translate animation with the axis stored as m_axisLocal and appends it to the
    /// page before returning it.
    /// </summary>
    private ModelScene3DAnimation GenerateTranslateAnimation(GameObject target, Vector3 axis)
    {
        ModelScene3DTranslateAnimation anim = new ModelScene3DTranslateAnimation();
        anim.m_fullNameGameObject = AbstractControler.AbstractInstance.GetObject3DElementRecursiveNameForGameObject(target);
        anim.m_GameObject = target;
        anim.m_delay = 0;
        anim.m_duration = _defaultDuration;
        anim.m_axisLocal = axis;

        AddNewAndPlayAnimations(anim, false, false);
        return anim;
   }

    /// <summary>
    /// Setters without a game object are logged and skipped, so the list can be shorter than the
    /// setter count.
    /// </summary>
    public List<string> GetTransformSettersNameList()
    {
        List<string> results = new List<string>();
        foreach (TransformSetter t in ControlerExternalViewer.Instance.GetAllTransfromSettersInCurrentPage())
        {
            if (t._gameobject != null)
            {
                results.Add(t._gameobject.name);
            }
            else
            {
                Debug.LogWarning("Setter with null gameobject, should not happened, check");
            }
        }
        return results;
    }
}

/// <summary>
/// Flat panel values for a cross-section, built from a page animation.
/// </summary>
public class CrossSectionParameters
{
    public bool _axisX;
    public bool _axisY;
    public bool _axisZ;

    public bool _planXY;
    public bool _planXZ;
    public bool _planYZ;

    public float _orientationX;
    public float _orientationY;

    public bool _secondCuttingPlan;

    public bool _planXY2;
    public bool _planXZ2;
    public bool _planYZ2;

    public float _orientationX2;
    public float _orientationY2;

    public float _positionSlider;
    public float _positionSlider2;

    public bool _isInversed;
    public bool _isInversed2;

    public Color? _colorSection;

    public bool _sectionOnly;

    public CrossSectionParameters(ModelScene3DCrossSectionAnimation anim)
    {
        // Axis flags ignore sign, so a normal and an inversed section on the same axis give the
        // same flags.
        _axisX = anim.m_forwardAxis.x != 0;
        _axisY = anim.m_forwardAxis.y != 0;
        _axisZ = anim.m_forwardAxis.z != 0;

        // Each plane flag is the plane normal to the axis: z gives XY, y gives XZ, x gives YZ,
        // e.g. forward (0,0,-1) sets _axisZ and _planXY.
        _planXY = anim.m_forwardAxis.z != 0;
        _planXZ = anim.m_forwardAxis.y != 0;
        _planYZ = anim.m_forwardAxis.x != 0;


        _orientationX = anim.m_orientationX;
        _orientationY = anim.m_orientationY;

        _secondCuttingPlan = anim.m_secondAxis;

        // The second plane gets only plane flags, derived the same way from m_forwardAxis2.
        _planXY2 = anim.m_forwardAxis2.z != 0;
        _planXZ2 = anim.m_forwardAxis2.y != 0;
        _planYZ2 = anim.m_forwardAxis2.x != 0;


        _orientationX2 = anim.m_orientationX2;
        _orientationY2 = anim.m_orientationY2;

        _isInversed = anim.m_isInversed;
        _isInversed2 = anim.m_isInversed2;

        // A disabled section colour comes back as null, matching the null passed in when colouring
        // is off.
        _colorSection = anim.m_sectionColorEnable ? anim.m_sectionColor : (Color?)null;
        _sectionOnly = anim.m_sectionOnly;

        // Neutral defaults; GetCrossSectionParametersFromAnimation replaces both with values
        // mapped from the stored final positions.
        _positionSlider = 0.5f;
        _positionSlider2 = 0.5f;
    }

}

/// <summary>
/// Carries the exploded view's distance factor and level depth (-1 for all levels) back to the
/// panel.
/// </summary>
public class ExplodedViewParameters
{
    public int _levelImpacted;
    public float _distance;

    public ExplodedViewParameters(ModelScene3DExplodedViewAnimation anim)
    {
        _distance = anim.m_distance;
        _levelImpacted = anim.m_levelImpacted;
    }
}

/// <summary>
/// Ruler summary by object names; _secondObjectName is null for rulers with no second object.
/// </summary>
public struct RulerParameters
{
    public string _firstObjectName;
    public string _secondObjectName;
    public RulerPreview.RulerType _type;

    public RulerParameters(string firstObjectName, string secondObjectName, RulerPreview.RulerType type)
    {
        _firstObjectName = firstObjectName;
        _secondObjectName = secondObjectName;
        _type = type;
    }
}
