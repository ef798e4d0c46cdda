/*
 * Computes and holds the axis-aligned box around the model in the scene, and derives from it the
 * camera's zoom limits, the box's corner points and a set of distance and visibility queries.
 * RecalculateLimits fills static state: the box, the zoom range, the shadow and clip-plane
 * settings and, on its first run, a barycentre object with per-axis extremes. Every instance's
 * getters therefore read the same values, and until that call they see a zero-sized box at the
 * origin. The corner getters name the eight box corners A to H, and the intersection, screen and
 * distance methods build on them or on per-object renderer bounds from ModelScene3D. The Debug
 * methods spawn primitives that show these results in the scene.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Only m_orbitLimitX and m_orbitLimitY belong to an instance. The copy constructor and ParseXml
/// carry just those two. Every other getter reads static fields that RecalculateLimits rewrites for
/// all instances at once.
/// </summary>
public class ModelLimits {
    /// <summary>
    /// Return the bounds of the model in ModelLimits
    /// </summary>
    /// <returns></returns>
    public Bounds GetBoundsLimits() {
        // Bounds is a struct, so the caller gets a copy, and changing it does not move the shared
        // box. Before the first RecalculateLimits it is default(Bounds), with centre and size both
        // zero.
        return _boundsModel;
    }

    /// <summary>
    /// Return the zoom limits
    /// </summary>
    /// <returns></returns>
    public Vector2 GetZoomLimits() {
        // x is the minimum and y the maximum orbit distance, held in a static pair.
        // RecalculateLimits sets them to 5 % of the largest box side and to the FOV-based
        // distance; until then both are 0.5.
        return m_orbitLimitZ;
    }

    /// <summary>
    /// Return the min Zoom Limit
    /// </summary>
    /// <returns></returns>
    public float GetMinZoom() {
        return m_orbitLimitZ.x;
    }

    /// <summary>
    /// Return the max Zoom Limit
    /// </summary>
    /// <returns></returns>
    public float GetMaxZoom() {
        return m_orbitLimitZ.y;
    }

    /// <summary>
    /// Return the minimum Pan X Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanXmin() {
        // The six pan getters return the box faces on each axis. For a box centred at the origin
        // with size (10,4,6), they give -5 and 5 on x, -2 and 2 on y, and -3 and 3 on z.
        return _boundsModel.min.x;
    }

    /// <summary>
    /// Return the maximum Pan X Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanXmax() {
        return _boundsModel.max.x;
    }

    /// <summary>
    /// Return the minimum Pan Y Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanYmin() {
        return _boundsModel.min.y;
    }

    /// <summary>
    /// Return the maximum Pan Y Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanYmax() {
        return _boundsModel.max.y;
    }

    /// <summary>
    /// Return the minimum Pan Z Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanZmin() {
        return _boundsModel.min.z;
    }

    /// <summary>
    /// Return the maximum Pan Z Limit
    /// </summary>
    /// <returns></returns>
    public float GetPanZmax() {
        return _boundsModel.max.z;
    }

    /// <summary>
    /// Get the BaryCenter of the model
    /// </summary>
    /// <returns></returns>
    public GameObject GetBaryCenterGameObject() {
        return _baryCenterGameObject;
    }

    /// <summary>
    /// Return the coordinate of the highest point on the right
    /// </summary>
    /// <returns></returns>
    public float GetHighestPointX() {
        // The six point getters return extremes that GetBarycenterByCalcul gathers from renderer
        // bounds below the first scene child, not from _boundsModel. They are filled only by the
        // RecalculateLimits call that creates the barycentre object.
        return _highestPointX;
    }

   
    /// <summary>
    /// Return the coordinate of the lowest point on the left
    /// </summary>
    /// <returns></returns>
    public float GetLowestPointX() {
        return _lowestPointX;
    }

    /// <summary>
    /// Return the coordinate of the highest point on the top
    /// </summary>
    /// <returns></returns>
    public float GetHighestPointY() {
        return _highestPointY;
    }

    /// <summary>
    /// Return the coordinate of the lowest point on the bottom
    /// </summary>
    /// <returns></returns>
    public float GetLowestPointY() {
        return _lowestPointY;
    }

    /// <summary>
    /// Return the coordinate of the highest point on the front
    /// </summary>
    /// <returns></returns>
    public float GetHighestPointZ() {
        return _highestPointZ;
    }

    /// <summary>
    /// Return the coordinate of the lowest point on the rear
    /// </summary>
    /// <returns></returns>
    public float GetLowestPointZ() {
        return _lowestPointZ;
    }

    /// <summary>
    /// Return the point A
    /// </summary>
    /// <returns></returns>
    public Vector3 GetAPoint() {
        // A to D form the bottom face (min y): min x and min z, then max x, then max z, then back
        // to min x. E to H sit straight above them in the same order, so A and G are opposite
        // corners. Every face test and intersection call below depends on this lettering.
        return new Vector3(_boundsModel.min.x, _boundsModel.min.y, _boundsModel.min.z);
    }

    /// <summary>
    /// Return the point B
    /// </summary>
    /// <returns></returns>
    public Vector3 GetBPoint() {
        return new Vector3(_boundsModel.max.x, _boundsModel.min.y, _boundsModel.min.z);
    }

    /// <summary>
    /// Return the point C
    /// </summary>
    /// <returns></returns>
    public Vector3 GetCPoint() {
        return new Vector3(_boundsModel.max.x, _boundsModel.min.y, _boundsModel.max.z);
    }

    /// <summary>
    /// Return the point D
    /// </summary>
    /// <returns></returns>
    public Vector3 GetDPoint() {
        return new Vector3(_boundsModel.min.x, _boundsModel.min.y, _boundsModel.max.z);
    }

    /// <summary>
    /// Return the point E
    /// </summary>
    /// <returns></returns>
    public Vector3 GetEPoint() {
        return new Vector3(_boundsModel.min.x, _boundsModel.max.y, _boundsModel.min.z);
    }

    /// <summary>
    /// Return the point F
    /// </summary>
    /// <returns></returns>
    public Vector3 GetFPoint() {
        return new Vector3(_boundsModel.max.x, _boundsModel.max.y, _boundsModel.min.z);
    }
    /// <summary>
    /// Return the point G
    /// </summary>
    /// <returns></returns>
    public Vector3 GetGPoint() {
        return new Vector3(_boundsModel.max.x, _boundsModel.max.y, _boundsModel.max.z);
    }


    /// <summary>
    /// Return the point H
    /// </summary>
    /// <returns></returns>
    public Vector3 GetHPoint() {
        return new Vector3(_boundsModel.min.x, _boundsModel.max.y, _boundsModel.max.z);
    }

    /// <summary>
    /// The order is A to H. GetMaxDistanceOnBoundsRegardingAxis compares every pair of these eight,
    /// so only the count matters to it.
    /// </summary>
    public List<Vector3> GetAllPoint() {
        return new List<Vector3>() {
            GetAPoint(),GetBPoint(),GetCPoint(),GetDPoint(),GetEPoint(),GetFPoint(),GetGPoint(),GetHPoint()
        };
    }

    /// <summary>
    /// Calculates the largest possible distance
    /// between two points of the boundsmodel orthogonal to the given axis.
    /// </summary>
    /// <param name="position">Position B.</param>
    /// <param name="axis">Axis.</param>
    public float GetMaxDistanceOnBoundsRegardingAxis(Vector3 position, Vector3 axis) {

        // Plane normalises the axis, so its length does not matter, and the plane passes through
        // position. ClosestPointOnPlane moves each corner along the axis onto that plane,
        // flattening the box into its outline as seen along the axis.
        var splittingPlaneCalculatedFromDirectionCameraAndRollerPosition = new Plane(axis, position);
        var allPointIntersectionWithBlueprintsParall = new List<Vector3>();
        var verticesList= GetAllPoint();
        for(int i = 0; i < verticesList.Count; i++) {
            allPointIntersectionWithBlueprintsParall.Add(splittingPlaneCalculatedFromDirectionCameraAndRollerPosition.ClosestPointOnPlane(verticesList[i]));
        }
        // All 28 pairs of the eight projected corners are compared, and the largest gap is kept.
        // For a unit cube and an upward axis the projections form a 1 by 1 square, so the result
        // is its diagonal, about 1.414. Starting at 0 means a box that flattens to a point returns
        // 0.
        float maxDist = 0f;
        for (int i = 0; i < allPointIntersectionWithBlueprintsParall.Count; i++) {
            for (int j = i + 1; j < allPointIntersectionWithBlueprintsParall.Count; j++) {
                float pointDist = Vector3.Distance(
                    allPointIntersectionWithBlueprintsParall[i],
                    allPointIntersectionWithBlueprintsParall[j]);
                if (pointDist > maxDist) maxDist = pointDist;
            }
        }

        return maxDist;
    }

    /// <summary>
    /// Getting the smallest point coordinates for the model limit
    /// </summary>
    /// <returns></returns>
    public Vector3 GetSmallestCoodinatePointModelLimit() {
        // Returns the midpoint of the barycentre extremes on each axis, negated. With a lowest X
        // of 0 and a highest X of 8, x is -4; GetHighestCoodinatePointModelLimit returns the same
        // midpoint, 4, without the sign.
        return new Vector3(-(_highestPointX + _lowestPointX) / 2,
            -(_highestPointY + _lowestPointY) / 2,
            -(_highestPointZ + _lowestPointZ) / 2);
    }
    /// <summary>
    /// Getting the highest point coordinates for the model limit
    /// </summary>
    /// <returns></returns>
    public Vector3 GetHighestCoodinatePointModelLimit() {
        return new Vector3((_highestPointX + _lowestPointX) / 2,
            (_highestPointY + _lowestPointY) / 2,
            (_highestPointZ + _lowestPointZ) / 2);
    }

    /// <summary>
    /// Getting the lenght of the boundary box
    /// </summary>
    /// <returns></returns>
    public float GetLenghtBoundaryBox() {
        // A and B differ only in x, so this is the box size on x. B to C differ only in z and A to
        // E only in y, so with size (10,4,6) the length is 10, the width 6 and the depth 4.
        return Vector3.Distance(GetAPoint(), GetBPoint());
    }

    /// <summary>
    /// Getting the width of the boundary box
    /// </summary>
    /// <returns></returns>
    public float GetWidthBoundaryBox() {
        return Vector3.Distance(GetBPoint(), GetCPoint());
    }

    /// <summary>
    /// Getting the depth of the boundary box
    /// </summary>
    /// <returns></returns>
    public float GetDepthBoundaryBox() {
        return Vector3.Distance(GetAPoint(), GetEPoint());
    }

    /// <summary>
    /// Getting the max distance diagonal boundary box
    /// </summary>
    /// <returns></returns>
    public float GetSizeDiagonalBoundaryBox() {
        // A and G are opposite corners, so this is the full space diagonal. For size (10,4,6) it
        // is sqrt(100+16+36), about 12.33.
        return Vector3.Distance(GetAPoint(), GetGPoint());
    }


    #region ModelLimits_Zoom/Pan

    /// <summary>
    /// Manage by ModelScene3D.cs.
    /// <para>
    /// Currently hardcoded to cover most cases.
    /// </para>
    /// </summary>
    public static float s_fov = 30;
   

    /// <summary>
    /// Multiplies the largest model side in the maximum-zoom formula of RecalculateLimits.
    /// </summary>
    private const float c_maxZoomFactor = 4f;
    //Handled by ModelScene3D.cs.
    public Vector2 m_orbitLimitX = new Vector2(-90, 90);


    /// <summary>
    /// A percentage: RecalculateLimits sets the minimum zoom to this share of the largest box side,
    /// so 5 gives 0.5 for a 10-unit model.
    /// </summary>
    static int m_factorLimitZoomMIn = 5;
    /// <summary>
    /// Handled by ModelScene3D.cs.
    /// </summary>
    [JsonIgnore]
    [XmlIgnore]
    public static Vector2 m_orbitLimitZ = new Vector2(.5f, .5f);

    /// <summary>
    /// Serialised under the element name LimitY, the same name ParseXml matches. It starts at zero
    /// and, like the X limit, later parameterless constructions copy it from defaultState.
    /// </summary>
    [XmlElement("LimitY")]
    public Vector2 m_orbitLimitY = Vector2.zero;
    #endregion

    #region BoundsModel
    /// <summary>
    /// Get a Bounds that correspond to the current model in the scene
    /// </summary>
    private static Bounds _boundsModel;

    //Récupération de l'objet bary center
    private static GameObject _baryCenterGameObject = null;
    //Mode calcul manuel bary
    private static Vector3 _vectorAdditionale;
    /// <summary>
    /// _vectorAdditionale sums renderer bounds centres and _numberTotalChild counts them.
    /// RecalculateLimits divides one by the other to place the barycentre, and both are only ever
    /// added to.
    /// </summary>
    private static int _numberTotalChild = 0;
    /// <summary>
    /// The six extremes start at 0 and are only widened, so each range always contains 0. Children
    /// spanning x 3 to 8 leave _lowestPointX at 0 and _highestPointX at 8.
    /// </summary>
    private static float _highestPointX = 0;
    private static float _lowestPointX = 0;
    private static float _highestPointY = 0;
    private static float _lowestPointY = 0;
    private static float _highestPointZ = 0;
    private static float _lowestPointZ = 0;

    /// <summary>
    /// Holds the first instance built while it is null. Later parameterless constructions copy its
    /// orbit limits, and ResetDefaultStates clears it.
    /// </summary>
    private static ModelLimits defaultState;
    #endregion

    /// <summary>
    /// The first instance made while defaultState is null registers itself and keeps the field
    /// initialisers, -90..90 on X and zero on Y. Any later instance copies the registered one's X
    /// and Y limits. defaultState refers to the object itself, so later changes to it, such as
    /// those ParseXml makes, reach instances created afterwards.
    /// </summary>
    public ModelLimits() {
        if (defaultState == null) {
            defaultState = this;
        } else {
            m_orbitLimitX = defaultState.m_orbitLimitX;
            m_orbitLimitY = defaultState.m_orbitLimitY;
        }
    }

    /// <summary>
    /// Copies only the two orbit limits, since everything else is static and already shared.
    /// Passing null throws a NullReferenceException on the first read.
    /// </summary>
    public ModelLimits(ModelLimits toCopy) {
        m_orbitLimitX = toCopy.m_orbitLimitX;
        m_orbitLimitY = toCopy.m_orbitLimitY;
    }


    /// <summary>
    /// Must run once the model is in the scene, before the getters are relied on. It rebuilds
    /// _boundsModel, derives the zoom range, then sets shadow distance, far plane and near plane on
    /// Camera.main in that order, each step reading the one before. Last, it creates the barycentre
    /// object if none exists yet.
    /// </summary>
    public static void RecalculateLimits() {
        //Valeur max du model de base
        var modelPointMax = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        //Valeur min du model de base
        var modelPointMin = Vector3.zero;

        //Protection contre les rendu inadapté ayant des valeur excessive
        var ekectionBoundsModel = new Bounds(Vector3.zero, new Vector3(1e6f, 1e6f, 1e6f));

        // Each candidate bounds is first tested with ContainBounds against ekectionBoundsModel, a
        // box 1e6 wide centred on the origin. isBoundsEmpty lets the first accepted bounds replace
        // this zero box rather than be encapsulated with it, which would pull the origin into the
        // result.
        _boundsModel = new Bounds();
        var isBoundsEmpty = true;
        // Only sources flagged m_isInBoundingBox that also have a source object contribute.
        foreach (ModelScene3DSource modelScene3DSource in ModelScene3D.GetSourcesInScene()) {
            if (modelScene3DSource.m_isInBoundingBox) {
                if (modelScene3DSource.GetSrcObj() != null) {

                    // Outside preview mode the box is built from colliders, in preview mode from
                    // renderers; apart from that the two branches do the same work.
                    if (!AbstractControler.IsPreviewMode){
                        var allModelCollider=modelScene3DSource.GetSrcObj().GetComponentsInChildren<Collider>();
                        foreach (Collider col in allModelCollider) {
                            // Bounds that fail the ContainBounds test are left out of the box, and
                            // their renderer has shadow casting and shadow receiving turned off.
                            if (ekectionBoundsModel.ContainBounds(col.bounds)) {
                                if (isBoundsEmpty) _boundsModel = col.bounds; else _boundsModel.Encapsulate(col.bounds);
                                isBoundsEmpty = false;
                            } else {
                                col.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                col.GetComponent<Renderer>().receiveShadows = false;
                            }
                        }
                    } else {
                        var allRenderers = modelScene3DSource.GetSrcObj().GetComponentsInChildren<Renderer>();
                        foreach (Renderer rend in allRenderers) {
                            if (ekectionBoundsModel.ContainBounds(rend.bounds)) {
                                if (isBoundsEmpty) _boundsModel = rend.bounds; else _boundsModel.Encapsulate(rend.bounds);
                                isBoundsEmpty = false;
                            } else {
                                rend.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                rend.GetComponent<Renderer>().receiveShadows = false;
                            }
                        }
                    }
                }
            }
        }

        //Get le max de LimitZ comparativement aux limit X & Y
        float sizeMaxModel = Mathf.Max(
            new float[] { _boundsModel.size.x, _boundsModel.size.z, _boundsModel.size.y });
        // As orbit cameras can zoom out infinitely, we use the vertical FOV and pitch limits
        // to calculate the maximum zoom such as the model will always fill the screen and have some form of padding.
        //Cela correspond à l'élargissement en z lié au yaw

        // Publique car est nécessaire pour calculer la nouvelle limite en z quand il y a un changement sur le fov
        m_orbitLimitZ.y = ((sizeMaxModel * c_maxZoomFactor) / 2.1f) /
                          Mathf.Tan((s_fov / 2) * Mathf.Deg2Rad);


        // Worked example for a largest side of 10 and s_fov 30: the maximum above is
        // (10*4/2.1)/tan(15°) = 19.05/0.268, about 71.1. This minimum is 10*5/100 = 0.5. If no
        // bounds were accepted the box has size zero, so both limits become 0.
        m_orbitLimitZ.x = sizeMaxModel * m_factorLimitZoomMIn / 100;

        // The shadow distance first takes three times the largest side (30 in the example). This
        // is an intermediate value; it is set again after the far plane.
        SetShadowDistance(sizeMaxModel * 3);
        QualitySettings.shadowCascades = 4; //Pour eviter les cercles qui determinent la distance des ombres.
        // The shadow bias goes to a Light found on Camera.main or its children, when there is one.
        if (Camera.main.GetComponentInChildren<Light>() != null) {
            Camera.main.GetComponentInChildren<Light>().shadowBias = 1.60f;
        }

        // In the example this first far plane is ceil(30*1.6667*2) = 100. The next line replaces
        // it, so the far plane that remains equals the maximum zoom, about 71.1, when
        // FarClipPlaneSettingHasBeenChanged is raised.
        Camera.main.farClipPlane = Mathf.Ceil(QualitySettings.shadowDistance * 1.6666666f * 2);
        Camera.main.farClipPlane = m_orbitLimitZ.y;

        // Raise an event to call functions which need to match changes to the Camera.main.farClipPlane value
        CommonCallbacks.FarClipPlaneSettingHasBeenChanged(Camera.main);

        // Need to set shadow distance again in case this is the first time a model has loaded
        SetShadowDistance(Camera.main.farClipPlane);

        // Nearplane should be a function of shadow distance, with limitations for specific cases
        float nearValue = QualitySettings.shadowDistance * 0.00045f;
        //Affectation des limite a afficher 
        if (nearValue >= 2) {
            // nearValue is 0.045 % of the final shadow distance, which now equals the far plane.
            // Below 2 it is used as is, so 71.1 gives about 0.032. From 2 up, which a shadow
            // distance near 4445 reaches, it is rounded up and 1 is added, so 4.5 becomes 6.
            Camera.main.nearClipPlane = Mathf.Ceil(nearValue) + 1;
        } else {
            Camera.main.nearClipPlane = nearValue;
        }
        // Keeps the far plane beyond the near plane. With no model both are 0, so far becomes
        // 0.01.
        if (Camera.main.farClipPlane <= Camera.main.nearClipPlane) {
            Camera.main.farClipPlane = Camera.main.nearClipPlane + 0.01f;
        }

        // The barycentre is computed once. While the object exists, later calls skip this block,
        // so the centre and the per-axis extremes keep the values from the call that created it.
        // The walk starts at the first child of ModelScene3D.SceneObjects. The position is the
        // mean of the summed centres: renderers centred at (0,0,0) and (4,2,0) give (2,1,0). With
        // none, it is the origin.
        if (_baryCenterGameObject == null) {
            _baryCenterGameObject = new GameObject("BaryCenterGameObjectCalculate");
            GetBarycenterByCalcul(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject.transform);
            _baryCenterGameObject.transform.position = _numberTotalChild == 0
                ? Vector3.zero
                : _vectorAdditionale / _numberTotalChild;
        }
    }

    /// <summary>
    /// Writes the global QualitySettings.shadowDistance, which applies to every camera, not only
    /// this model's.
    /// </summary>
    public static void SetShadowDistance(float distWanted) {
        QualitySettings.shadowDistance = distWanted;
    }

    /// <summary>
    /// An instance method that changes the static s_fov for all instances. The new value affects
    /// the zoom limit only on the next RecalculateLimits.
    /// </summary>
    public void SetCamFov(float fov) {
        s_fov = fov;
    }

    /// <summary>
    /// After this, the next parameterless construction, including the one inside ParseXml, becomes
    /// the new default.
    /// </summary>
    public static void ResetDefaultStates() {
        defaultState = null;
    }


    #region BaryCenter Calculation

    /// <summary>
    /// Calcul non optimisé de la position du BaryCenter
    /// </summary>
    /// <param name="baryCenterTransform"></param>
    private static void GetBarycenterByCalcul(Transform baryCenterTransform) {
        // Walks depth-first over the children of the given transform, not the transform itself.
        // Each child with a Renderer adds its bounds centre to the sum, raises the count and
        // widens the six extremes, and then its own children are visited. foreach over a Transform
        // lists every child whether active or not.
        foreach (Transform child in baryCenterTransform) {
            //Autre mode
            if (child.GetComponent<Renderer>()) {
                _vectorAdditionale += child.GetComponent<Renderer>().bounds.center;
                _numberTotalChild++;
                if (child.GetComponent<Renderer>()) {
                    SetLowestChildXByCalcul(child.GetComponent<Renderer>());
                    SetHighestChildXByCalcul(child.GetComponent<Renderer>());

                    SetLowestChildYByCalcul(child.GetComponent<Renderer>());
                    SetHighestChildYByCalcul(child.GetComponent<Renderer>());

                    SetLowestChildZByCalcul(child.GetComponent<Renderer>());
                    SetHighestChildZByCalcul(child.GetComponent<Renderer>());
                }
            }

            if (child.childCount > 0) {
                GetBarycenterByCalcul(child);
            }
        }
    }

    /// <summary>
    /// Get the lowest point on the x axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetLowestChildXByCalcul(Renderer childRender) {
        // Centre minus extents is the bounds minimum on x, and it replaces _lowestPointX only when
        // smaller. The y and z versions below follow the same rule.
        float childLowest = childRender.bounds.center.x - childRender.bounds.extents.x;
        if (_lowestPointX > childLowest) {
            _lowestPointX = childLowest;
        }
    }

    /// <summary>
    /// Get the highest point on the x axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetHighestChildXByCalcul(Renderer childRender) {
        // Centre plus extents is the bounds maximum on x, and it replaces _highestPointX only when
        // larger.
        float childLowest = childRender.bounds.center.x + childRender.bounds.extents.x;
        if (_highestPointX < childLowest) {
            _highestPointX = childLowest;
        }
    }

    /// <summary>
    /// Get the lowest point on the y axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetLowestChildYByCalcul(Renderer childRender) {
        float childLowest = childRender.bounds.center.y - childRender.bounds.extents.y;
        if (_lowestPointY > childLowest) {
            _lowestPointY = childLowest;
        }
    }

    /// <summary>
    /// Get the highest point on the y axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetHighestChildYByCalcul(Renderer childRender) {
        float childLowest = childRender.bounds.center.y + childRender.bounds.extents.y;
        if (_highestPointY < childLowest) {
            _highestPointY = childLowest;
        }
    }

    /// <summary>
    /// Get the lowest point on the z axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetLowestChildZByCalcul(Renderer childRender) {
        float childLowest = childRender.bounds.center.z - childRender.bounds.extents.z;
        if (_lowestPointZ > childLowest) {
            _lowestPointZ = childLowest;
        }
    }

    /// <summary>
    /// Get the highest point on the z axis for all child
    /// </summary>
    /// <param name="childRender"></param>
    private static void SetHighestChildZByCalcul(Renderer childRender) {
        float childLowest = childRender.bounds.center.z + childRender.bounds.extents.z;
        if (_highestPointZ < childLowest) {
            _highestPointZ = childLowest;
        }
    }
    #endregion

    /// <summary>
    /// Return all intersection point with the Box on the camera to center blueprint
    /// </summary>
    /// <param name="mainCamera"></param>
    /// <returns></returns>
    public List<Vector3> GetAllIntersectionWithAllBlueprintFacesOfParallelepipedCamToCenter(Vector3 mainCamera) {
        // Each call gets three corners lying on one face plane, followed by the line from the
        // camera position to the box centre. In order, the six calls take the min-x, max-x, max-y,
        // min-y, min-z and max-z faces, and the list holds one entry per call whatever Utils
        // returns.
        return new List<Vector3> {
            /*FGCB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetDPoint(),mainCamera,GetBoundsLimits().center),
            /*AEFB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetFPoint(), GetGPoint(), GetCPoint(),mainCamera,GetBoundsLimits().center),
            /*ADHE*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetFPoint(),mainCamera,GetBoundsLimits().center),
            /*HGCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetAPoint(), GetDPoint(), GetBPoint(),mainCamera,GetBoundsLimits().center),
            /*EFGH*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetFPoint(), GetAPoint(),mainCamera,GetBoundsLimits().center),
            /*ABCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetGPoint(), GetDPoint(), GetCPoint(),mainCamera,GetBoundsLimits().center)
        };
    }

    /// <summary>
    /// Builds the six candidate points for the camera-to-centre line and passes them, with all
    /// eight corners, to Utils.CheckAllPointBelongOnSurfaceOfAParallelepiped, whose list is
    /// returned unchanged. The optional red line stays for 5 seconds.
    /// </summary>
    public List<Vector3> GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepiped(GameObject mainCamera,bool isDebugRayCastActive=false) {
        if (isDebugRayCastActive)
            Debug.DrawLine(mainCamera.transform.position, GetBoundsLimits().center, Color.red, 5);

        return Utils.CheckAllPointBelongOnSurfaceOfAParallelepiped(
            GetAPoint(), GetBPoint(), GetCPoint(), GetDPoint(),
            GetEPoint(), GetFPoint(), GetGPoint(), GetHPoint(),
            GetAllIntersectionWithAllBlueprintFacesOfParallelepipedCamToCenter(mainCamera.transform.position));
    }

    public List<Vector3> GetAllIntersectionWithAllBlueprintFacesOfParallelepipedCamToCamDirection(Vector3 mainCamera, Vector3 dirWanted) {
        // Tests the same six faces as above, but the line runs from the given position to a point
        // 100 units along dirWanted, so dirWanted's length scales that second point.
        return new List<Vector3> {
            /*FGCB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetDPoint(),mainCamera,mainCamera+(dirWanted*100f)),
            /*AEFB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetFPoint(), GetGPoint(), GetCPoint(),mainCamera,mainCamera+(dirWanted*100f)),
            /*ADHE*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetFPoint(),mainCamera,mainCamera+(dirWanted*100f)),
            /*HGCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetAPoint(), GetDPoint(), GetBPoint(),mainCamera,mainCamera+(dirWanted*100f)),
            /*EFGH*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetFPoint(), GetAPoint(),mainCamera,mainCamera+(dirWanted*100f)),
            /*ABCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetGPoint(), GetDPoint(), GetCPoint(),mainCamera,mainCamera+(dirWanted*100f))
        };
    }

    /// <summary>
    /// The debug line is drawn 1000 units along dirWanted, ten times the line used for the
    /// intersections.
    /// </summary>
    public List<Vector3> GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepipedFromMainCameraToADirection(GameObject mainCamera,Vector3 dirWanted,bool isDebugRayCastActive = false) {
        if (isDebugRayCastActive)
            Debug.DrawLine(mainCamera.transform.position, mainCamera.transform.position+(dirWanted*1000f), Color.red, 5);

        return Utils.CheckAllPointBelongOnSurfaceOfAParallelepiped(
            GetAPoint(), GetBPoint(), GetCPoint(), GetDPoint(),
            GetEPoint(), GetFPoint(), GetGPoint(), GetHPoint(),
            GetAllIntersectionWithAllBlueprintFacesOfParallelepipedCamToCamDirection(mainCamera.transform.position,dirWanted));
    }
    public List<Vector3> GetAllIntersectionWithAllBlueprintFacesOfParallelepipedWithLine(Vector3 p, Vector3 q) {
        // Tests the same six faces against any line from p to q.
        return new List<Vector3> {
            /*FGCB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetDPoint(),p,q),
            /*AEFB*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetFPoint(), GetGPoint(), GetCPoint(),p,q),
            /*ADHE*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetHPoint(), GetFPoint(),p,q),
            /*HGCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetAPoint(), GetDPoint(), GetBPoint(),p,q),
            /*EFGH*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetEPoint(), GetFPoint(), GetAPoint(),p,q),
            /*ABCD*/Utils.CheckIntersectionBetweenBlueprintAndLine(GetGPoint(), GetDPoint(), GetCPoint(),p,q)
        };
    }

    /// <summary>
    /// Returns the screen positions of A to H in that order: x and y in pixels, z the distance in
    /// world units in front of the camera.
    /// </summary>
    public List<Vector3> TransformVertextWorldPositionIntoScreen(Camera mainCamera) {
        return new List<Vector3> {
                mainCamera.WorldToScreenPoint(GetAPoint()),
                mainCamera.WorldToScreenPoint(GetBPoint()),
                mainCamera.WorldToScreenPoint(GetCPoint()),
                mainCamera.WorldToScreenPoint(GetDPoint()),
                mainCamera.WorldToScreenPoint(GetEPoint()),
                mainCamera.WorldToScreenPoint(GetFPoint()),
                mainCamera.WorldToScreenPoint(GetGPoint()),
                mainCamera.WorldToScreenPoint(GetHPoint()),
        };
    }


    /// <summary>
    /// Return true for a completly inside the Camera and is not protected by the occlusion camera
    /// Return false for a completly inside the Camera and is protected by the occlusion camera
    /// </summary>
    /// <param name="isCompletlyInsideCheck"></param>
    /// <returns></returns>
    public bool IsCurrentModelInsideCamera(Camera mainCamera, bool isCompletlyInsideCheck = true, bool wantedPlaneDebug = false) {
        var isInside = true;

        // CalculateFrustumPlanes returns the six planes of the camera's view volume: left, right,
        // bottom, top, near and far.
        Plane[] frustrumPlane = GeometryUtility.CalculateFrustumPlanes(mainCamera);
        if (wantedPlaneDebug)
            for (int i = 0; i < frustrumPlane.Length; i++) {
                // Debug only. Each frustum plane gets a primitive plane 250 times the default
                // size, placed at -normal*distance and turned to face along the plane normal. It
                // is parented to the camera and removed after 5 seconds.
                GameObject pl = GameObject.CreatePrimitive(PrimitiveType.Plane);
                pl.name = "Plane " + i.ToString();
                pl.transform.parent = mainCamera.gameObject.transform;
                pl.transform.position = -frustrumPlane[i].normal * frustrumPlane[i].distance;
                pl.transform.rotation = Quaternion.FromToRotation(Vector3.up, frustrumPlane[i].normal);
                pl.transform.localScale = Vector3.one * 250;
                GameObject.Destroy(pl, 5f);
            }

        var currentPositionModelBoundsOnScreen = TransformVertextWorldPositionIntoScreen(mainCamera);

        // Full check: every corner must project within 0..Screen.width and 0..Screen.height, and
        // the loop stops at the first that does not, returning false. Partial check: the frustum
        // is tested against the whole _boundsModel, which gives true when any part of the box is
        // inside; each pass repeats that same test.
        foreach (Vector3 vertexPosition in currentPositionModelBoundsOnScreen) {
            if (isCompletlyInsideCheck) {
                // On check si le point est bien dans la limit du screen
                if (vertexPosition.x >= 0 && vertexPosition.y >= 0 && vertexPosition.x <= Screen.width &&
                    vertexPosition.y <= Screen.height) {
                    isInside = true;
                } else {
                    isInside = false;
                    break;
                }
            } else {
                //Portion du code ci dessous permet de déterminer si le l'objet se trouve en dehors de la camera partiellement ou totalement.
                // Pour passer "totalement" il faut mettre la valeur true, sinon false est recommendé quand tu veux connaitre si l'objet est visible partiellement (au moins un point) dans la camera.
                //On utilise le rendererOcclusion quipermet de vérifier si deux rendu ce touchent ou non.
                isInside = GeometryUtility.TestPlanesAABB(frustrumPlane, _boundsModel);
            }
        }
        return isInside;
    }

    /// <summary>
    /// Compares only the first and last filtered points and returns the one nearer the camera. On a
    /// tie the last is chosen, and with a single point both indices name it. An empty list throws
    /// on index 0.
    /// </summary>
    public Vector3 GetClosestPointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox(GameObject mainCameraGameObject) {
        //On crée la liste qui regoupe tous les points d'intersection
        var allIntersectionPointParallepipedBoundsCollider = new List<Vector3>();
        //On lui affecte la liste de tout les points sur les faces du parallelepipede
        allIntersectionPointParallepipedBoundsCollider = GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepiped(mainCameraGameObject);

        Vector3 PointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox;

        if (Vector3.Distance(allIntersectionPointParallepipedBoundsCollider[0], mainCameraGameObject.transform.position) < Vector3.Distance(allIntersectionPointParallepipedBoundsCollider[allIntersectionPointParallepipedBoundsCollider.Count - 1], mainCameraGameObject.transform.position))
            PointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox = allIntersectionPointParallepipedBoundsCollider[0];
        else
            PointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox = allIntersectionPointParallepipedBoundsCollider[allIntersectionPointParallepipedBoundsCollider.Count - 1];

        return PointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox;
    }

    /// <summary>
    /// Returns the bounds centre of the model object nearest the given point, counting only objects
    /// that have a Renderer. If AbstractControler.AbstractInstance tests false or no object
    /// qualifies, the input point is returned. The test is strict, so on equal distances the
    /// earlier object wins.
    /// </summary>
    public Vector3 GetClosestPointFromIntersectionBoxToModel(Vector3 intersectionPointBox) {
        float distanceToClosestChildObject = float.PositiveInfinity;
        var closestPointFromParallepipedBoundToCenterOfClosestObject = intersectionPointBox;

        //Permet de trouver le point le plus prés du centre du parallelepipe vers le modéle
        if (AbstractControler.AbstractInstance) {
            foreach (GameObject goParrentModel in ModelScene3D.GetAllGameObjectFromModel()) {
                if (goParrentModel.GetComponent<Renderer>()) {
                    if (Vector3.Distance(goParrentModel.GetComponent<Renderer>().bounds.center, intersectionPointBox) < distanceToClosestChildObject) {
                        distanceToClosestChildObject = Vector3.Distance(goParrentModel.GetComponent<Renderer>().bounds.center, intersectionPointBox);
                        closestPointFromParallepipedBoundToCenterOfClosestObject = goParrentModel.GetComponent<Renderer>().bounds.center;
                    }
                }
            }
        }
        return closestPointFromParallepipedBoundToCenterOfClosestObject;
    }


    /// <summary>
    /// Chains the two steps: first the box-surface point on the camera-to-centre line, then the
    /// object centre nearest to that point.
    /// </summary>
    public Vector3 GetClosestPointFromMainCameraToModel(GameObject mainCameraGameObject) {
        return GetClosestPointFromIntersectionBoxToModel(
            GetClosestPointIntersectionFromMainCameraToCenterObjectOnTheBoundaryBox(mainCameraGameObject));
    }

    public float GetDistanceFromMainCameraToVertexOnTheBoundaryBox(GameObject mainCameraGameObject,bool isMinDistWanted = true ,bool isDebugRayCastActive = false) {
        var verticesBoundsModel = new List<Vector3>() { GetAPoint(),GetBPoint(),GetCPoint(),GetDPoint(),GetEPoint(), GetFPoint(),GetGPoint(),GetHPoint()};
        var frustumPlanCameraForward = new Plane();
        frustumPlanCameraForward = new Plane(mainCameraGameObject.transform.forward, mainCameraGameObject.transform.position);

        // Distances are signed and measured along the camera's forward axis from the plane through
        // the camera; they are not straight-line distances. Corners behind the camera are
        // negative, so the minimum can be negative. For the maximum, the start value of 0 means a
        // box wholly behind the camera gives 0. Corners at forward depths 3, 5 and 9 give 3 or 9.
        float minDistFromCamToBoxWall = isMinDistWanted ? float.PositiveInfinity : 0;
        var closestPointVertex = Vector3.positiveInfinity;

        for (int i = 0; i < verticesBoundsModel.Count; i++) {
            //get distance from camera plane:
            var distanceFromCameraToVertisBoundsModel = frustumPlanCameraForward.GetDistanceToPoint(verticesBoundsModel[i]);

            //Get the shortest distance from camera to vertex of boundary box
            if (isMinDistWanted) {
                if (distanceFromCameraToVertisBoundsModel < minDistFromCamToBoxWall) {
                    minDistFromCamToBoxWall = distanceFromCameraToVertisBoundsModel;
                    closestPointVertex = verticesBoundsModel[i];
                }
            } else {//Get the farrest distance from camera to vertex of boundary box
                if (distanceFromCameraToVertisBoundsModel > minDistFromCamToBoxWall) {
                    minDistFromCamToBoxWall = distanceFromCameraToVertisBoundsModel;
                    closestPointVertex = verticesBoundsModel[i];
                }

            }

        }

        // If no corner beat the start value, closestPointVertex is still Vector3.positiveInfinity,
        // and the debug line aims there.
        if (isDebugRayCastActive) {
            Debug.DrawLine(mainCameraGameObject.transform.position, closestPointVertex, Color.red, 5);
        }

       
            return minDistFromCamToBoxWall;
    }

    public float GetMaxDistanceFromMainCameraToFaces(Vector3 dir, GameObject mainCameraGameObject, bool isDebugActive = false) {
        var pointClosestWithCamera = Vector3.zero;
        var farestDistPointsProfFromCamBBoxParal = float.NegativeInfinity;
        // Returns -1 when the filtered list is empty. Otherwise it returns the straight-line
        // distance from the camera to the farthest filtered point. The list is built again for the
        // loop, so debug lines are drawn twice.
        if (GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepipedFromMainCameraToADirection(mainCameraGameObject,dir,isDebugActive).Count <= 0) {
            return -1;
        }
        foreach (Vector3 pointFromCamToParalFaces in GetAllIntersectionWithSpecificAreaOfBlueprintFacesOfParallelepipedFromMainCameraToADirection(mainCameraGameObject,dir,isDebugActive)) {
            if (Vector3.Distance(mainCameraGameObject.transform.position, pointFromCamToParalFaces) > farestDistPointsProfFromCamBBoxParal) {
                pointClosestWithCamera = pointFromCamToParalFaces;
                farestDistPointsProfFromCamBBoxParal = Vector3.Distance(mainCameraGameObject.transform.position, pointFromCamToParalFaces);
            }
        }
        if(isDebugActive) {
            // The debug sphere marks the farthest point at 20 times the primitive's size and is
            // removed after 5 seconds.
            var g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            g.transform.position = pointClosestWithCamera;
            g.transform.localScale = Vector3.one * 20;
            GameObject.Destroy(g, 5f);
        }
        return farestDistPointsProfFromCamBBoxParal;
    }
    /// <summary>
    /// Checks all eight bounds corners of every model object with a Renderer and keeps the largest
    /// straight-line distance to the camera. It starts at 0, so with no renderers, or when
    /// AbstractControler.AbstractInstance tests false, the result is 0.
    /// </summary>
    public float GetFartherDistanceFromCameraToObjectFromModel(GameObject mainCameraGameObject, bool isDebugActive = false) {
        //on déjà 0m
        float distanceToFartherObject = 0;
        var cameraPosition = mainCameraGameObject.transform.position;
        var farestPointFromCameraInModel = Vector3.zero;

        //Permet de trouver le point le plus prés du centre du parallelepipe vers le modéle
        if (AbstractControler.AbstractInstance) {
            foreach (GameObject goParrentModel in ModelScene3D.GetAllGameObjectFromModel()) {
                if (!goParrentModel.GetComponent<Renderer>()) continue;
                var allVertexChildObject = GetVertexObjectChildModel(goParrentModel.GetComponent<Renderer>());
                foreach (Vector3 vertex in allVertexChildObject) {
                    if (Vector3.Distance(vertex, cameraPosition) > distanceToFartherObject) {
                        distanceToFartherObject = Vector3.Distance(vertex, cameraPosition);
                        farestPointFromCameraInModel = vertex;
                    }
                }
            }
            if (isDebugActive) {
                Debug.Log("The max distance is : " + distanceToFartherObject);
                Debug.DrawLine(cameraPosition, farestPointFromCameraInModel, Color.red, 5);
            }
        }
        return distanceToFartherObject;
    }
    public Vector3 GetFartherPointFromCameraToObjectFromModel(GameObject mainCameraGameObject, bool isDebugActive = false) {
        //on déjà 0m
        float distanceToFartherObject = 0;
        var cameraPosition = mainCameraGameObject.transform.position;
        var farestPointFromCameraInModel = Vector3.zero;

        //Permet de trouver le point le plus prés du centre du parallelepipe vers le modéle
        if (AbstractControler.AbstractInstance) {
            foreach (GameObject goParrentModel in ModelScene3D.GetAllGameObjectFromModel()) {
                // Logs the selection count once for each model object visited.
                Debug.Log(AbstractControler.AbstractInstance.GetSelectionGameObjectList(true).Count);

                // The test compares a corner's distance, but what is stored is the distance to
                // that renderer's bounds centre and the centre itself. Later corners are therefore
                // compared against a centre distance. Vector3.zero comes back when nothing was
                // stored.
                var allVertexChildObject = GetVertexObjectChildModel(goParrentModel.GetComponent<Renderer>());
                foreach (Vector3 vertex in allVertexChildObject) {
                    if (Vector3.Distance(vertex, cameraPosition) > distanceToFartherObject) {
                        distanceToFartherObject = Vector3.Distance(goParrentModel.GetComponent<Renderer>().bounds.center, cameraPosition);
                        farestPointFromCameraInModel = goParrentModel.GetComponent<Renderer>().bounds.center;
                    }
                }
            }
            if (isDebugActive) {
                Debug.Log("The max distance is : " + distanceToFartherObject);
                Debug.DrawLine(cameraPosition, farestPointFromCameraInModel, Color.red, 5);
            }
        }
        return farestPointFromCameraInModel;
    }
    /// <summary>
    /// Mirrors the farthest search: it keeps the smallest corner distance, starting at Infinity.
    /// Infinity is also the result when there is nothing to compare.
    /// </summary>
    public float GetClosestDistanceFromCameraToObjectFromModel(GameObject mainCameraGameObject, bool isDebugActive = false) {
        float distanceToclosestObject = Mathf.Infinity;
        var cameraPosition = mainCameraGameObject.transform.position;
        var closestPointFromCameraInModel = Vector3.positiveInfinity;

        //Permet de trouver le point le plus prés du centre du parallelepipe vers le modéle
        if (AbstractControler.AbstractInstance) {
            foreach (GameObject goParrentModel in ModelScene3D.GetAllGameObjectFromModel()) {
                if (!goParrentModel.GetComponent<Renderer>()) continue;
                var allVertexChildObject = GetVertexObjectChildModel(goParrentModel.GetComponent<Renderer>());
                foreach (Vector3 vertex in allVertexChildObject) {
                    if (Vector3.Distance(vertex, cameraPosition) < distanceToclosestObject) {
                        distanceToclosestObject = Vector3.Distance(vertex, cameraPosition);
                        closestPointFromCameraInModel = vertex;
                    }

                }
            }
            if (isDebugActive) {
                Debug.Log("The min distance is : " + distanceToclosestObject);
                Debug.DrawLine(cameraPosition, closestPointFromCameraInModel, Color.red, 5);
            }
        }
        return distanceToclosestObject;
    }
    /// <summary>
    /// Returns the nearest corner itself, or Vector3.positiveInfinity when none was found.
    /// </summary>
    public Vector3 GetClosestPointFromCameraToObjectFromModel(GameObject mainCameraGameObject, bool isDebugActive = false) {
        float distanceToclosestObject = Mathf.Infinity;
        var cameraPosition = mainCameraGameObject.transform.position;
        var closestPointFromCameraInModel = Vector3.positiveInfinity;

        //Permet de trouver le point le plus prés du centre du parallelepipe vers le modéle
        if (AbstractControler.AbstractInstance) {
            foreach (GameObject goParrentModel in ModelScene3D.GetAllGameObjectFromModel()) {
                var allVertexChildObject = GetVertexObjectChildModel(goParrentModel.GetComponent<Renderer>());
                foreach (Vector3 vertex in allVertexChildObject) {
                    if (Vector3.Distance(vertex, cameraPosition) < distanceToclosestObject) {
                        distanceToclosestObject = Vector3.Distance(vertex, cameraPosition);
                        closestPointFromCameraInModel = vertex;
                    }
                }
            }
            if (isDebugActive) {
                Debug.Log("The max distance is : " + distanceToclosestObject);
                Debug.DrawLine(cameraPosition, closestPointFromCameraInModel, Color.red, 5);
            }
        }
        return closestPointFromCameraInModel;
    }

    /// <summary>
    /// Returns the eight corners of one renderer's world-space bounds, in the same A to H order as
    /// the model-box getters.
    /// </summary>
    private List<Vector3> GetVertexObjectChildModel(Renderer childGameObjectRenderer) {
        List<Vector3> childVertex = new List<Vector3>();

        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.min.x,
            childGameObjectRenderer.bounds.min.y,
            childGameObjectRenderer.bounds.min.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.max.x,
            childGameObjectRenderer.bounds.min.y,
            childGameObjectRenderer.bounds.min.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.max.x,
            childGameObjectRenderer.bounds.min.y,
            childGameObjectRenderer.bounds.max.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.min.x,
            childGameObjectRenderer.bounds.min.y,
            childGameObjectRenderer.bounds.max.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.min.x,
            childGameObjectRenderer.bounds.max.y,
            childGameObjectRenderer.bounds.min.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.max.x,
            childGameObjectRenderer.bounds.max.y,
            childGameObjectRenderer.bounds.min.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.max.x,
            childGameObjectRenderer.bounds.max.y,
            childGameObjectRenderer.bounds.max.z
            ));
        childVertex.Add(new Vector3(
            childGameObjectRenderer.bounds.min.x,
            childGameObjectRenderer.bounds.max.y,
            childGameObjectRenderer.bounds.max.z
            ));
        return childVertex;
    }


    /// <summary>
    /// Draws six slabs, each 2 thick, on the box faces. Each sits at its face's min or max on its
    /// own axis and at 0 on the other two, and spans the box size on those two axes. Their
    /// BoxColliders are destroyed, so they take no part in physics, and the slabs themselves are
    /// not removed.
    /// </summary>
    public void DebugCreationBox() {
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube.GetComponent<BoxCollider>());
        cube.transform.position = new Vector3(_boundsModel.max.x, 0, 0);
        cube.transform.localScale = new Vector3(2, _boundsModel.max.y - _boundsModel.min.y,
            _boundsModel.max.z - _boundsModel.min.z);

        GameObject cube3 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube3.GetComponent<BoxCollider>());
        cube3.transform.position = new Vector3(_boundsModel.min.x, 0, 0);
        cube3.transform.localScale = new Vector3(2, _boundsModel.max.y - _boundsModel.min.y,
            _boundsModel.max.z - _boundsModel.min.z);


        GameObject cube2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube2.GetComponent<BoxCollider>());
        cube2.transform.position = new Vector3(0, _boundsModel.max.y, 0);
        cube2.transform.localScale = new Vector3(_boundsModel.max.x - _boundsModel.min.x, 2,
            _boundsModel.max.z - _boundsModel.min.z);


        GameObject cube4 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube4.GetComponent<BoxCollider>());
        cube4.transform.position = new Vector3(0, _boundsModel.min.y, 0);
        cube4.transform.localScale = new Vector3(_boundsModel.max.x - _boundsModel.min.x, 2,
            _boundsModel.max.z - _boundsModel.min.z);


        GameObject cube5 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube5.GetComponent<BoxCollider>());
        cube5.transform.position = new Vector3(0, 0, _boundsModel.max.z);
        cube5.transform.localScale = new Vector3(_boundsModel.max.x - _boundsModel.min.x,
            _boundsModel.max.y - _boundsModel.min.y, 2);

        GameObject cube6 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(cube6.GetComponent<BoxCollider>());
        cube6.transform.position = new Vector3(0, 0, _boundsModel.min.z);
        cube6.transform.localScale = new Vector3(_boundsModel.max.x - _boundsModel.min.x,
            _boundsModel.max.y - _boundsModel.min.y, 2);
    }

    /// <summary>
    /// Puts a sphere on each corner, named Point A to Point H, with one material per letter loaded
    /// from Resources. Positions match the corner getters, and the spheres stay unless
    /// isDestroyAfterTime is set.
    /// </summary>
    public void DebugInstanceBoundaryBoxVertextWithSphere(bool isDestroyAfterTime = false,float timeWanted=5f,float sphereSize = 1f) {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "Point H";
        sphere.transform.position = new Vector3(_boundsModel.min.x, _boundsModel.max.y, _boundsModel.max.z);
        sphere.transform.localScale = Vector3.one * sphereSize;
        sphere.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointHBleuCiel", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere, timeWanted); }

        GameObject sphere2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere2.name = "Point D";
        sphere2.transform.position = new Vector3(_boundsModel.min.x, _boundsModel.min.y, _boundsModel.max.z);
        sphere2.transform.localScale = Vector3.one * sphereSize;
        sphere2.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointDJaune", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere2, timeWanted);}

        GameObject sphere3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere3.name = "Point E";
        sphere3.transform.position = new Vector3(_boundsModel.min.x, _boundsModel.max.y, _boundsModel.min.z);
        sphere3.transform.localScale = Vector3.one * sphereSize;
        sphere3.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointEOrange", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere3, timeWanted); }

        GameObject sphere4 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere4.name = "Point A";
        sphere4.transform.position = new Vector3(_boundsModel.min.x, _boundsModel.min.y, _boundsModel.min.z);
        sphere4.transform.localScale = Vector3.one * sphereSize;
        sphere4.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointARouge", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere4, timeWanted); }

        GameObject sphere5 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere5.name = "Point G";
        sphere5.transform.position = new Vector3(_boundsModel.max.x, _boundsModel.max.y, _boundsModel.max.z);
        sphere5.transform.localScale = Vector3.one * sphereSize;
        sphere5.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointGVert", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere5, timeWanted); }

        GameObject sphere6 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere6.name = "Point C";
        sphere6.transform.position = new Vector3(_boundsModel.max.x, _boundsModel.min.y, _boundsModel.max.z);
        sphere6.transform.localScale = Vector3.one * sphereSize;
        sphere6.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointCMauve", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere6, timeWanted); }

        GameObject sphere7 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere7.name = "Point F";
        sphere7.transform.position = new Vector3(_boundsModel.max.x, _boundsModel.max.y, _boundsModel.min.z);
        sphere7.transform.localScale = Vector3.one * sphereSize;
        sphere7.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointFFuchia", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere7, timeWanted); }

        GameObject sphere8 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere8.name = "Point B";
        sphere8.transform.position = new Vector3(_boundsModel.max.x, _boundsModel.min.y, _boundsModel.min.z);
        sphere8.transform.localScale = Vector3.one * sphereSize;
        sphere8.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointBBleu", typeof(Material)) as Material);
        if (isDestroyAfterTime) { GameObject.Destroy(sphere8, timeWanted); }
    }



    /// <summary>
    /// Places spheres at the screen-space results of A to H, used directly as world positions, so x
    /// and y are pixels and z is the camera depth. By default they are removed after
    /// timeWantedDestroy.
    /// </summary>
    public void DebugTransformVertextWorldPositionIntoScreen(Camera mainCamera,float sizeSPhere = 1f,bool isDestroyAfterTime = true,float timeWantedDestroy=5f) {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "A on screen";
        sphere.transform.position = mainCamera.WorldToScreenPoint(GetAPoint());
        sphere.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointARouge", typeof(Material)) as Material);
        sphere.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere, timeWantedDestroy);
        }

        GameObject sphere2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere2.name = "B on screen";
        sphere2.transform.position = mainCamera.WorldToScreenPoint(GetBPoint());
        sphere2.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointBBleu", typeof(Material)) as Material);
        sphere2.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere2, timeWantedDestroy);
        }

        GameObject sphere3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere3.name = "C on screen";
        sphere3.transform.position = mainCamera.WorldToScreenPoint(GetCPoint());
        sphere3.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointCMauve", typeof(Material)) as Material);
        sphere3.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere3, timeWantedDestroy);
        }

        GameObject sphere4 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere4.name = "D on screen";
        sphere4.transform.position = mainCamera.WorldToScreenPoint(GetDPoint());
        sphere4.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointDJaune", typeof(Material)) as Material);
        sphere4.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere4, timeWantedDestroy);
        }

        GameObject sphere5 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere5.name = "E on screen";
        sphere5.transform.position = mainCamera.WorldToScreenPoint(GetEPoint());
        sphere5.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointEOrange", typeof(Material)) as Material);
        sphere5.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere5, timeWantedDestroy);
        }

        GameObject sphere6 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere6.name = "F on screen";
        sphere6.transform.position = mainCamera.WorldToScreenPoint(GetFPoint());
        sphere6.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointFFuchia", typeof(Material)) as Material);
        sphere6.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere6, timeWantedDestroy);
        }

        GameObject sphere7 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere7.name = "G on screen";
        sphere7.transform.position = mainCamera.WorldToScreenPoint(GetGPoint());
        sphere7.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointGVert", typeof(Material)) as Material);
        sphere7.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere7, timeWantedDestroy);
        }

        GameObject sphere8 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere8.name = "H on screen";
        sphere8.transform.position = mainCamera.WorldToScreenPoint(GetHPoint());
        sphere8.GetComponent<MeshRenderer>().material = (Resources.Load("Materials/Common/PointHBleuCiel", typeof(Material)) as Material);
        sphere8.transform.localScale = Vector3.one * sizeSPhere;
        if (isDestroyAfterTime) {
            GameObject.Destroy(sphere8, timeWantedDestroy);
        }
    }


    /// <summary>
    /// DebudRunTime
    /// </summary>
    /// <param name="mainCamera"></param>
    public void DebugInstance2DBoundaryBox(Camera mainCamera, float sizeSphere = 1f, bool isDestroyAfterTime = true, float timeWanted = 5f) {
        //Mode 1 uniforme Data
        var xBoundsArray = new List<Vector3>();
        var yBoundsArray = new List<Vector3>();

        //Tri des données de la bounding box 
        xBoundsArray = Utils.SortVectorByXValue(TransformVertextWorldPositionIntoScreen(mainCamera), true);
        // Both lists hold the eight screen-space corners, sorted by Utils on x and on y. The first
        // and last entries are taken as the extremes and give the four corners and the centre of
        // the box's screen rectangle. The corner spheres get z 0, and the centre takes z from the
        // last y entry.
        yBoundsArray = Utils.SortVectorByYValue(TransformVertextWorldPositionIntoScreen(mainCamera), true);

        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "XminYMin";
        sphere.transform.position = new Vector3(
            xBoundsArray[0].x,
            yBoundsArray[0].y
            );
        sphere.transform.localScale = Vector3.one * sizeSphere;
        if (isDestroyAfterTime) {GameObject.Destroy(sphere, 5f);}

        GameObject sphere2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere2.name = "XminYMax";
        sphere2.transform.position = new Vector3(
            xBoundsArray[0].x,
            yBoundsArray[yBoundsArray.Count - 1].y
            );
        sphere2.transform.localScale = Vector3.one * sizeSphere;
        if (isDestroyAfterTime) { GameObject.Destroy(sphere2, 5f); }


        GameObject sphere3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere3.name = "XMaxYMin";
        sphere3.transform.position = new Vector3(
            xBoundsArray[xBoundsArray.Count - 1].x,
            yBoundsArray[0].y
            );
        sphere3.transform.localScale = Vector3.one * sizeSphere;
        if (isDestroyAfterTime) { GameObject.Destroy(sphere3, 5f); }


        GameObject sphere4 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere4.name = "XMaxYMax";
        sphere4.transform.position = new Vector3(
            xBoundsArray[xBoundsArray.Count - 1].x,
            yBoundsArray[yBoundsArray.Count - 1].y
            );
        sphere4.transform.localScale = Vector3.one * sizeSphere;
        if (isDestroyAfterTime) { GameObject.Destroy(sphere4, 5f); }

        GameObject sphere5 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere5.name = "Center";
        sphere5.transform.position = new Vector3(
            (xBoundsArray[xBoundsArray.Count - 1].x + xBoundsArray[0].x) / 2,
            (yBoundsArray[yBoundsArray.Count - 1].y + yBoundsArray[0].y) / 2,
            yBoundsArray[yBoundsArray.Count - 1].z
            );
        sphere5.transform.localScale = Vector3.one * sizeSphere;
        if (isDestroyAfterTime) { GameObject.Destroy(sphere5, 5f); }
    }

    /// <summary>
    /// Check si le point appartient à la surface du parallelepipede (A,B,C,D,E,F,G,H)
    /// </summary>
    /// <param name="A"></param>
    /// <param name="B"></param>
    /// <param name="C"></param>
    /// <param name="D"></param>
    /// <param name="E"></param>
    /// <param name="F"></param>
    /// <param name="G"></param>
    /// <param name="H"></param>
    /// <param name="I"></param>
    /// <returns></returns>
    private FaceIntersetion CheckPointBelongOnSurfaceOfAParallelepipedAndReturnFaceIntersection(Vector3 A, Vector3 B, Vector3 C, Vector3 D, Vector3 E, Vector3 F, Vector3 G, Vector3 H, Vector3 I,float deltaError =1f) {
        //Check if surface FGCB
        FaceIntersetion areaPointIntersection = FaceIntersetion.NONE;

        if (I.x >= B.x - deltaError && I.x <= B.x + deltaError && I.y >= B.y && I.y <= F.y && I.z >= B.z && I.z <= C.z)
            areaPointIntersection = FaceIntersetion.FGCB;


        //Check if surface AEFB
        if (I.x >= A.x && I.x <= B.x && I.y >= A.y && I.y <= E.y && I.z >= A.z - deltaError && I.z <= A.z + deltaError)
            areaPointIntersection = FaceIntersetion.AEFB;

        //Check if surface A E H D
        if (I.x >= A.x - deltaError && I.x <= A.x + deltaError && I.y >= A.y && I.y <= E.y && I.z >= A.z && I.z <= D.z)
            areaPointIntersection = FaceIntersetion.AEHD;


        //Check if surface HGCD
        if (I.x >= D.x && I.x <= C.x && I.y >= D.y && I.y <= H.y && I.z >= D.z - deltaError && I.z <= D.z + deltaError)
            areaPointIntersection = FaceIntersetion.HGCD;

        //Check if surface FEHG
        if (I.x >= E.x && I.x <= F.x && I.y >= E.y - deltaError && I.y <= E.y + deltaError && I.z >= E.z && I.z <= H.z)
            areaPointIntersection = FaceIntersetion.FEHG;


        //Check if surface ADCB
        if (I.x >= A.x && I.x <= B.x && I.y >= A.y - deltaError && I.y <= A.y + deltaError && I.z >= A.z && I.z <= D.z)
            areaPointIntersection = FaceIntersetion.ADCB;

        return areaPointIntersection;
    }

      public Vector3 ReturnCenterFaceIntersection(FaceIntersetion faceIntersetion) {
        Vector3 residentFaceIntersection = Vector3.zero;

        // Maps a face to its centre on _boundsModel; the letters match the face tests above. NONE,
        // or any other value, gives Vector3.zero. Every call logs the face.
        switch (faceIntersetion) {
            case FaceIntersetion.AEFB:
                residentFaceIntersection = new Vector3(_boundsModel.center.x, _boundsModel.center.y, _boundsModel.min.z);
                break;
            case FaceIntersetion.ADCB:
                residentFaceIntersection = new Vector3(_boundsModel.center.x, _boundsModel.min.y, _boundsModel.center.z);
                break;
            case FaceIntersetion.AEHD:
                residentFaceIntersection = new Vector3(_boundsModel.min.x, _boundsModel.center.y, _boundsModel.center.z);
                break;
            case FaceIntersetion.FGCB:
                residentFaceIntersection = new Vector3(_boundsModel.max.x, _boundsModel.center.y, _boundsModel.center.z);
                break;
            case FaceIntersetion.FEHG:
                residentFaceIntersection = new Vector3(_boundsModel.center.x, _boundsModel.max.y, _boundsModel.center.z);
                break;
            case FaceIntersetion.HGCD:
                residentFaceIntersection = new Vector3(_boundsModel.center.x, _boundsModel.center.y, _boundsModel.max.z);
                break;
            case FaceIntersetion.NONE:
            default:
                residentFaceIntersection = Vector3.zero;
                break;
        }
        Debug.Log(faceIntersetion);
        return residentFaceIntersection;
    }

    public void DebugCenterFaceIntersection(Vector3 cameraTargetTransformPosition,bool isDestroyAfterTime = true) {
        GameObject sphere5 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere5.name = "myCenterPointFace";
        // Classifies the given position with the default tolerance of 1 and marks that face's
        // centre with a sphere 25 units across. A position on no face puts the sphere at the
        // origin.
        sphere5.transform.position = ReturnCenterFaceIntersection(
        CheckPointBelongOnSurfaceOfAParallelepipedAndReturnFaceIntersection(
        GetAPoint(), GetBPoint(), GetCPoint(), GetDPoint(), GetEPoint(), GetFPoint(), GetGPoint(), GetHPoint(), cameraTargetTransformPosition));
        sphere5.transform.localScale = Vector3.one * 25;
        if (isDestroyAfterTime) { GameObject.Destroy(sphere5, 5f); }
    }

    public static ModelLimits ParseXml(XmlReader reader) {
        // The new instance becomes defaultState if none is registered, so the values parsed below
        // then feed later parameterless constructions.
        var modelLimits = new ModelLimits();

        int startDepth = reader.Depth;
        // Move onto the first element inside the current xml level
        while (reader.Depth == startDepth) {
            // Reads until the reader is one level deeper than the container. The second loop then
            // handles every node inside and stops once the depth is back at startDepth, leaving
            // the reader on the container's closing tag.
            reader.Read();
        }
        // While on same indent level
        while (reader.Depth > startDepth) {
            // Read element
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                // Only non-empty elements are matched. Empty ones keep the defaults, and unknown
                // names are logged as warnings. ParseHelper.GetValueAsVector2 reads the value from
                // the current element.
                switch (reader.Name) {
                    case "m_orbitLimitX":
                        modelLimits.m_orbitLimitX = ParseHelper.GetValueAsVector2(reader);
                        break;
                    case "LimitY":
                        modelLimits.m_orbitLimitY = ParseHelper.GetValueAsVector2(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            // Advances after each node. How far GetValueAsVector2 has already moved the reader
            // decides which node is looked at next.
            reader.Read();
        }
        return modelLimits;
    }


    public Dictionary<GameObject, Vector4> GetAllGameObjectsAndLimitsOnScreen() {
        // Only objects with a MeshCollider get an entry, keyed by the object. Dictionary.Add
        // throws an ArgumentException if the same object is listed twice.
        var objectsArroundCamera = new Dictionary<GameObject, Vector4>();
        List<Vector2> _pointLimitsObject = new List<Vector2>();
        foreach (GameObject modelGameObject in ModelScene3D.GetAllGameObjectFromModel()) {
            if (modelGameObject.GetComponent<MeshCollider>()) {
                var current = modelGameObject.GetComponent<MeshCollider>().bounds;
                // The list is cleared and reused for each object.
                _pointLimitsObject.Clear();
                // WorldToScreenPoint returns a Vector3, and storing it in a Vector2 drops the
                // depth, keeping only the pixel x and y.
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.min.x, current.min.y, current.min.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.max.x, current.min.y, current.min.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.max.x, current.min.y, current.max.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.min.x, current.min.y, current.max.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.min.x, current.max.y, current.min.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.max.x, current.max.y, current.min.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.max.x, current.max.y, current.max.z)));
                _pointLimitsObject.Add(CameraManager.Instance.GetMainCameraComponentCamera().WorldToScreenPoint(new Vector3(current.min.x, current.max.y, current.max.z)));
                // Min and max start at the first corner, so no sentinel values are needed. For
                // corners at x 100, 340 and 220 the result is minX 100 and maxX 340.
                float minX = _pointLimitsObject[0].x, maxX = _pointLimitsObject[0].x, minY = _pointLimitsObject[0].y, maxY = _pointLimitsObject[0].y;
                for (int i = 0; i < _pointLimitsObject.Count; i++) {
                    minX = _pointLimitsObject[i].x < minX ? _pointLimitsObject[i].x : minX;
                    maxX = _pointLimitsObject[i].x > maxX ? _pointLimitsObject[i].x : maxX;
                    minY = _pointLimitsObject[i].y < minY ? _pointLimitsObject[i].y : minY;
                    maxY = _pointLimitsObject[i].y > maxY ? _pointLimitsObject[i].y : maxY;
                }
                // The Vector4 packs minX, maxX, minY and maxY in pixels, in that order, not as two
                // corner points.
                objectsArroundCamera.Add(modelGameObject, new Vector4(minX, maxX, minY, maxY));
            }
        }
        return objectsArroundCamera;
    }



}
