/*
 * Builds, shows and picks the edge lines of a loaded model. Edge data handed in through
 * AddEdgesCollection is converted over several frames by a coroutine. In that pass, polylines that
 * fit a circle are replaced, and arcs and ellipses are tessellated into point pairs that become
 * one line mesh per linked GameObject. Picking works on those same stored point pairs: a ray in
 * the selected object's local space is matched against each segment, and the nearest visible hit
 * becomes an EntityParameters (point, line, curve or circle) plus a temporary highlight. The
 * shared state is _edgesCollection, whose points are rewritten during drawing, and
 * _entityParameter, which each successful pick replaces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;


/// <summary>
/// A component that holds edge data, the renderers built from it and the current pick result. The
/// line and highlight materials are static, so they are loaded once and shared by every instance.
/// </summary>
public class EdgeModule : MonoBehaviour
{
    /// <summary>
    /// Set by AddEdgesCollection and shrunk by the conversion coroutine when an entry fails to
    /// convert. The drawing step rewrites its points in place, so picking reads the tessellated
    /// points rather than the raw ones.
    /// </summary>
    private List<EdgeDataGltf> _edgesCollection;
    /// <summary>
    /// Mirrors the visible state; ShowHideEdges flips it, and EdgeOnPosition only picks while it is
    /// true.
    /// </summary>
    bool _isShowEdge = false;
    static Material mat;
    static Material matHighlight;
    /// <summary>
    /// Null until the first draw; ShowHideEdges uses null to decide whether the meshes still have
    /// to be built.
    /// </summary>
    List<MeshRenderer> _edgesMeshRenderers;
    Ray _rayPrevious;
    public Ray RayPrevious { get { return _rayPrevious; } }
    /// <summary>
    /// Recomputed on every pick from the selected object's bounds and stored here, so
    /// EdgeIsBehindObjectSelected can divide the same value by 100 for its match tolerance.
    /// </summary>
    private float selectionThreshold = 1;
    private float selectionThresholdFactor = 1;
    public bool IsShowEdge { get { return _isShowEdge; } }

    EntityParameters _entityParameter;
    public EntityParameters EntityParameter { get { return _entityParameter; } set { _entityParameter = value; } }
    /// <summary>
    /// Last pick result for which a highlight was built; EdgeOnRayOver compares it with
    /// _entityParameter to decide whether to rebuild the highlight and store the ray.
    /// </summary>
    EntityParameters _previousEntityParameter;

    /// <summary>
    /// Highlight colors chosen by GetColorEntityWithCurrentSelectionType from the entity type and
    /// the selection mode; the non-selectable color marks a type that does not match the mode.
    /// </summary>
    private Color _defaultCircleColor = new Color(.5f, 1f, 1f);
    private Color _defaultLineColor = new Color(0, 1f, 0f);
    private Color _defaultCurveColor = new Color(0, 0f, 1f);
    private Color _defaultSelectionColor = new Color(0, 1f, 0f);
    private Color _nonSelectableColor = new Color(1f, 0f, 0f);

    /// <summary>
    /// Set by EdgeOnMouseOver and read only by the color lookup, so a later EdgeOnPosition call
    /// keeps the mode of the last mouse pick.
    /// </summary>
    EdgeSelectionType _selectionModeType = EdgeSelectionType.Default;

    /// <summary>
    /// Angle step in degrees for tessellating circles and ellipses; with 5, a full 360 degree
    /// circle gives 72 segments.
    /// </summary>
    private float _defaultTesselation = 5;

    /// <summary>
    /// Passed to each entry's conversion and also read by FlipX to decide whether X coordinates are
    /// mirrored; it is set together with the edges.
    /// </summary>
    private bool _isDatakitConvert = false;
    /// <summary>
    /// True only while a start-up build runs; builds started any other way leave it false.
    /// </summary>
    private bool _isLoadingEdges = false;
    public bool IsLoadingEdges { get { return _isLoadingEdges; } }

    /// <summary>
    /// Local position of the last vertex sphere, written when a point highlight is placed.
    /// </summary>
    private Vector3 _previousVertexPosition;
    /// <summary>
    /// The single live highlight object, either a LineRenderer object or a sphere; each new
    /// highlight destroys or reuses it.
    /// </summary>
    private GameObject goEdgeHighlight;
    /// <summary>
    /// Orientation handed to the next EntityParameters; kept from the previous pick when the
    /// orientation is locked.
    /// </summary>
    private Vector3 orientationtemp;
    /// <summary>
    /// Copies of highlights kept on screen after the live highlight moves on; emptied by
    /// DestroySelectedEdgesHighlightList.
    /// </summary>
    private List<GameObject> _selectedEdgesHighlightGOList = new List<GameObject>();

    /// <summary>
    /// Same test as IsModelHasEdge: true only when a collection is set and holds at least one
    /// entry.
    /// </summary>
    public bool HasModelEdges
    {
        get
        {
            return _edgesCollection != null && _edgesCollection.Count > 0;
        }
    }

    /// <summary>
    /// Stores the list by reference without building anything; meshes are built on the first
    /// ShowHideEdges or ShowHideEdgesForMeasureTool call. The flag must match the data, because it
    /// changes both the conversion and the X mirroring used when picking.
    /// </summary>
    public void AddEdgesCollection(List<EdgeDataGltf> edges, bool isDatakit)
    {
        _edgesCollection = edges;
        _isDatakitConvert = isDatakit;
    }

    /// <summary>
    /// Replaces the pick result with one that has an empty point list, a null second point list and
    /// radius 0.
    /// </summary>
    public void SetEntityParameter(GameObject gameobjectLinked, Vector3 positionToSet, Vector3 orientationToSet, EntityType typeToSet)
    {
        _entityParameter = new EntityParameters(gameobjectLinked, positionToSet, orientationToSet, typeToSet, new List<Vector3>(), null, 0);
    }

    /// <summary>
    /// Toggles only when the requested state differs from the current one, so repeating the same
    /// value has no further effect.
    /// </summary>
    public void ShowHideEdges(bool show, bool isStarting = false)
    {
        if (show != _isShowEdge)
        {
            ShowHideEdges(isStarting);
        }
    }

    /// <summary>
    /// Flips edge visibility. With no edge data it shows a warning popup, skipped during start-up,
    /// forces the global flag off and leaves the state hidden. The first call with data starts the
    /// build coroutine, which runs over later frames while the state flips here at once. Later
    /// calls toggle the existing renderers using the state before the flip. The manager's ShowEdge
    /// flag then sets the enabled flag of every renderer, and the new state is broadcast.
    /// </summary>
    public void ShowHideEdges(bool isStarting = false)
    {
        // Null and empty lists are handled the same way.
        if (_edgesCollection == null || (_edgesCollection != null && _edgesCollection.Count == 0))
        {
            if (!isStarting)
            {
                string stringMessage = Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_NoEdgesWarningMessage"), InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DocumentationLink"), "", "#0645AD");
                AbstractView.AbstractInstance.ShowMessagePopupSimpleButtonWithMessageString("INTERNALM3PSYSAZA_NoEdgesWarningTitle", stringMessage, null, "INTERNALM3PSYSAZA_Close");
            }
            My3DplayerManager.Instance.ShowEdge = false;
            _isShowEdge = false;
            return;
        }

        // Meshes are built once; every later call reuses them.
        if (_edgesMeshRenderers == null)
        {
            StartCoroutine(ConvertAndDrawDatakitEdge(isStarting));
        }
        else
        {
            Debug.Log("Change edgeRenderer " + _edgesMeshRenderers.Count.ToString());
            // Reads the value before the flip below: when edges were shown their objects are
            // deactivated, and the reverse.
            foreach (MeshRenderer edgeRender in _edgesMeshRenderers)
            {
                Debug.Log("Is Show Edge" + _isShowEdge.ToString());
                edgeRender.gameObject.SetActive(!_isShowEdge);
                edgeRender.enabled = !_isShowEdge;
            }
        }

        // Flipped only after the branch above, so the loop reads the old value.
        _isShowEdge = !_isShowEdge;
        // Runs after the flip and sets each renderer's enabled flag from the manager, whatever the
        // loop just set.
        ShowHideEdgesFromParentRender();
        Messenger.Broadcast<bool>("_ON_SHOW_HIDE_EDGE_", _isShowEdge);
    }

    /// <summary>
    /// Prepares edges for measuring without drawing them: it builds the meshes if needed, or
    /// activates the edge objects with their renderers off. Nothing happens when edges are already
    /// shown.
    /// </summary>
    public void ShowHideEdgesForMeasureTool()
    {
        if (_isShowEdge) return;

        if (_edgesMeshRenderers == null)
        {
            StartCoroutine(ConvertAndDrawDatakitEdge(false));
        }
        else
        {
            foreach (MeshRenderer edgeRender in _edgesMeshRenderers)
            {
                edgeRender.gameObject.SetActive(true);
                edgeRender.enabled = false;
            }
        }
    }

    public bool IsModelHasEdge()
    {
        return _edgesCollection != null && _edgesCollection.Count > 0;
    }

    /// <summary>
    /// Sets enabled on every built edge renderer to the manager's ShowEdge flag; does nothing
    /// before the first build.
    /// </summary>
    private void ShowHideEdgesFromParentRender()
    {
        if (_edgesMeshRenderers != null)
        {
            foreach (MeshRenderer edgeRender in _edgesMeshRenderers)
            {
                edgeRender.enabled = My3DplayerManager.Instance.ShowEdge;
            }
        }
    }

    /// <summary>
    /// Builds edges over several frames. A start-up call shows the full loading screen with
    /// progress text and sets _isLoadingEdges, while other calls use the light loading screen. Each
    /// entry is converted and entries that fail are removed. Polylines are then tested for circles
    /// and the meshes are drawn. Finally the loading screen is hidden and renderer visibility is
    /// synced to the manager.
    /// </summary>
    IEnumerator ConvertAndDrawDatakitEdge(bool isStarting = false)
    {
        if (isStarting)
        {
            AbstractView.AbstractInstance.ShowLoadingScreen("INTERNALM3PSYSAZA_LoadingEdges");
            _isLoadingEdges = true;
        }
        else
        {
            AbstractView.AbstractInstance.ShowLightLoadingScreen();
        }

        // Lets the loading screen render once before the conversion starts.
        yield return new WaitForEndOfFrame();
        bool outOfMemory = false;
        if (_edgesCollection != null)
        {
            int nbEdge = _edgesCollection.Count;
            AbstractView.AbstractInstance.SetLoadingScreenTopText("0/" + _edgesCollection.Count.ToString());
            // The index only advances on success; a failed entry is removed and the next one moves
            // into the same slot. Example: for 120 entries that all convert, the loop yields at i
            // = 50 and i = 100. The progress text divides by the starting count, not the shrinking
            // one.
            for (int i = 0; i < _edgesCollection.Count && !outOfMemory;)
            {
                if (!_edgesCollection[i].ConvertAndCleanEdgeXml(_isDatakitConvert))
                {

                    _edgesCollection.RemoveAt(i);
                }
                else
                {
                    i++;
                }

                // Yielding every 50 entries spreads the work across frames; this also triggers at
                // i = 0 when the first entry is removed.
                if (i % 50 == 0)
                {
                    if (isStarting)
                    {
                        AbstractView.AbstractInstance.SetLoadingScreenTopText(i.ToString() + "/" + nbEdge.ToString());
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
            if (isStarting)
            {
                AbstractView.AbstractInstance.ClearLoadingScreenTopText();
            }

            // A forced collection once conversion is done, before the meshes are allocated.
            System.GC.Collect();
        }

        // Must run before DrawEdges, which treats a circle built from a polyline differently from
        // a native circle.
        TryConvertPolylinesInCircle();

        if (!outOfMemory)
        {
            DrawEdges();
        }

        if (isStarting)
        {
            _isLoadingEdges = false;
            if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
            {
                Messenger.Broadcast("_ON_HIDE_LOADING_SCREEN_");
            }
            else
            {
                AbstractView.AbstractInstance.HideLoadingScreen();
            }
        }
        else
        {
            AbstractView.AbstractInstance.HideLightLoadingScreen();
        }
        
        ShowHideEdgesFromParentRender();

        CameraManager.Instance.FreezeCamRender();
        CameraManager.Instance.UnFreezeCamRender();
    }

    /// <summary>
    /// Each polyline of three or more points is handed to Utils.DefineIfPolylineIsACircle. When the
    /// result is not a polyline, it replaces the edge at the same list index, so drawing and
    /// picking then see a circle. Shorter polylines are left as they are.
    /// </summary>
    private void TryConvertPolylinesInCircle()
    {
        var dicoReplaceEdges = new Dictionary<System.Tuple<int, int>, EdgeGltf>();
        for (int i = 0; i < _edgesCollection.Count; i++)
        {
            if (_edgesCollection[i].EdgeGltf != null)
            {
                for (int j = 0; j < _edgesCollection[i].EdgeGltf.Count; j++)
                {
                    var edge = _edgesCollection[i].EdgeGltf[j];
                    if (edge._type == EdgeType.Polyline && edge._points.Count >= 3)
                    {
                        var replaceEdge = Utils.DefineIfPolylineIsACircle(edge);
                        if (replaceEdge._type != EdgeType.Polyline)
                        {
                            _edgesCollection[i].EdgeGltf[j] = replaceEdge;
                            if (replaceEdge._points != null)
                            {
                                dicoReplaceEdges.Add(new System.Tuple<int, int>(i, j), replaceEdge);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Create line (via Mesh)
    /// </summary>
    private void DrawEdges()
    {
        // The black line material is loaded once into the static field and its color set to black,
        // so every instance draws with it.
        if (mat == null)
        {
            mat = Resources.Load<Material>("Materials/Editor/BlackLineRenderer");
            mat.color = new Color(0, 0, 0);
        }

        // All segments of one entry are gathered into one list, and one mesh is built from it for
        // each GameObject linked to that entry. Circles and ellipses are tessellated here and
        // their points written back onto the edge, so later picking walks the same segments that
        // are drawn.
        _edgesMeshRenderers = new List<MeshRenderer>();
        if (_edgesCollection != null)
        {
            for (int k = 0; k < _edgesCollection.Count; k++)
            {
                EdgeDataGltf item = _edgesCollection[k];
                List<Vector3> vectorspositions = new List<Vector3>();
                List<EdgeGltf> polyLineCircles = new List<EdgeGltf>();
                if (item.EdgeGltf != null)
                {
                    foreach (EdgeGltf edge in item.EdgeGltf)
                    {
                        switch (edge._type)
                        {
                            case EdgeType.Line:
                            case EdgeType.CurveTft:
                                // Line and curve points are used as stored, already laid out in
                                // segment pairs.
                                if (edge._points != null && edge._points.Count > 0)
                                {
                                    vectorspositions.AddRange(edge._points);
                                }
                                break;

                            case EdgeType.Polyline:
                                if (edge._points != null)
                                {
                                    // Rewrites the edge's own point list into segment pairs, since
                                    // GetPointsFromPolyline changes the list it is given.
                                    vectorspositions.AddRange(GetPointsFromPolyline(edge._points));
                                }
                                break;

                            case EdgeType.Circle:
                                // A native circle is rebuilt from its center, radius and axes; a
                                // circle converted from a polyline keeps its original points,
                                // paired like a polyline.
                                if (!edge.isCircleFromPolyline)
                                {
                                    edge._points = GetPointsFromCirclePrameters(edge, _defaultTesselation);
                                    if (edge._points != null && edge._points.Count > 0)
                                    {
                                        vectorspositions.AddRange(edge._points);
                                    }
                                }
                                else
                                {
                                    if (edge._points != null)
                                    {
                                        vectorspositions.AddRange(GetPointsFromPolyline(edge._points));
                                        polyLineCircles.Add(edge);
                                    }
                                }

                                break;

                            case EdgeType.Ellipse:
                                edge._points = GetPointsFromEllipsePrameters(edge, _defaultTesselation);
                                if (edge._points != null && edge._points.Count > 0)
                                {
                                    vectorspositions.AddRange(edge._points);
                                }
                                break;

                            case EdgeType.Parabol:
                                break;

                            case EdgeType.None:
                                break;
                        }
                    }
                    
                    // Entries with nothing drawable produce no mesh.
                    if (vectorspositions.Count > 0)
                    {
                        foreach (GameObject go in item.LinkedgameObjects)
                        {
                            CreateEdge(go, vectorspositions);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one line mesh under the given node. Indices run 0 to n-1 with line topology, so
    /// points are read in pairs: 6 points give segments (0,1), (2,3) and (4,5). The edge sits at
    /// zero local position and unit scale, so it shares the node's local space with the point data.
    /// </summary>
    private void CreateEdge(GameObject goNodeGeometry, List<Vector3> vs)
    {
        Mesh curveMesh = new Mesh();
        curveMesh.SetVertices(vs);
        int[] indices = new int[vs.Count];
        for (int i = 0; i < vs.Count; i++)
        {
            indices[i] = i;
        }

        // The final true recalculates the mesh bounds from the vertices.
        curveMesh.SetIndices(indices, MeshTopology.Lines, 0, true);

        GameObject go = new GameObject("Edge")
        {
            tag = "Edge",
            transform =
            {
                parent = goNodeGeometry.transform,
                localPosition = new Vector3(0,0,0),
                localRotation = new Quaternion(0,0,0,0),
                localScale = Vector3.one,
            }
        };

        go.AddComponent<MeshFilter>().mesh = curveMesh;
        MeshRenderer linerender = go.AddComponent<MeshRenderer>();
        linerender.material = mat;
        linerender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // The edge starts hidden in three cases: the node has no enabled MeshRenderer, its
        // material alpha is 0, or a Collider found on the node or its parents is disabled. A node
        // with no collider at all counts as shown.
        bool isAnOtherVisible = goNodeGeometry.GetComponent<MeshRenderer>() != null && goNodeGeometry.GetComponent<MeshRenderer>().enabled && goNodeGeometry.GetComponent<Renderer>().material.color.a > 0;
        bool isGlobalDisplay =
            (goNodeGeometry.GetComponentInParent<Collider>() != null && goNodeGeometry.GetComponentInParent<Collider>().enabled)
            || goNodeGeometry.GetComponentInParent<Collider>() == null;
        if (!isAnOtherVisible || !isGlobalDisplay) linerender.enabled = false;

        // Registered so that show/hide and ShowHideEdgesFromParentRender can reach it.
        _edgesMeshRenderers.Add(linerender);
    }

    /// <summary>
    /// Builds a ray from the mouse through Camera.main, and stores the selection mode used later to
    /// color the highlight.
    /// </summary>
    public bool EdgeOnMouseOver(GameObject objectselected, bool changedorientation = false, EdgeSelectionType selectionModeType = EdgeSelectionType.Default)
    {
        _selectionModeType = selectionModeType;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        return EdgeOnRayOver(ray, objectselected, changedorientation);
    }

    /// <summary>
    /// Picks along the direction from start to end, but only while edges are shown; otherwise
    /// returns false without touching the pick state.
    /// </summary>
    public bool EdgeOnPosition(Vector3 startPosition, Vector3 endPosition, GameObject objectselected, bool changedorientation = false)
    {
        if (_isShowEdge)
        {
            Ray ray = new Ray(startPosition, (endPosition - startPosition).normalized);
            return EdgeOnRayOver(ray, objectselected, changedorientation);
        }

        return false;
    }

    /// <summary>
    /// Finds the edge segment closest to the ray on objectselected. Only entries linked to that
    /// object are searched, and the ray is moved into its local space, where the edge points live.
    /// A segment counts when it beats the current best, stays under selectionThreshold and
    /// deltaSeuilGaus, and is not hidden. The first entry with a hit ends the search and rebuilds
    /// the pick result; the highlight and stored ray are refreshed only when that result changed.
    /// </summary>
    public bool EdgeOnRayOver(Ray ray, GameObject objectselected, bool changedorientation = false)
    {
        if (_edgesCollection != null)
        {
            foreach (EdgeDataGltf item in _edgesCollection.FindAll(edgeData => edgeData.LinkedgameObjects.Contains(objectselected)))
            {
                float min_dist = Mathf.Infinity;
                Vector3 raytransoriginobjectselected = objectselected.transform.InverseTransformPoint(ray.origin);
                Vector3 raytransdirectionobjectselected = objectselected.transform.InverseTransformDirection(ray.direction);
                EdgeGltf nearestEdge = null;
                Vector3[] nearestLine = null;
                Vector3 closestLimpioPoint = new Vector3(0, 0, 0);

                // Example: a renderer whose bounds diagonal is 10, with factor 1, gives a
                // threshold of 2.
                selectionThreshold = objectselected.GetComponent<Renderer>().bounds.size.magnitude / 5f * selectionThresholdFactor;

                if (item.EdgeGltf != null)
                {
                    // A second limit, a quadratic in the diagonal of the whole model's bounding
                    // box, applied together with the per-object threshold.
                    float deltaSeuilGaus = -0.00000014467936f * Mathf.Pow(AbstractControler.AbstractInstance.GetCurrentModelLimits().GetSizeDiagonalBoundaryBox(), 2) +
                        0.00331356f * AbstractControler.AbstractInstance.GetCurrentModelLimits().GetSizeDiagonalBoundaryBox() - 0.0985262f;

                    foreach (EdgeGltf edge in item.EdgeGltf)
                    {
                        Vector3 closestrayPoint, closestlinePoint;
                        Vector3[] line = new Vector3[2];

                        if (edge._points != null)
                        {
                            // Steps by two, matching the pair layout of the drawn mesh; with an
                            // odd count the last point is not read.
                            for (int i = 0; i < edge._points.Count - 1; i += 2)
                            {
                                line[0] = edge._points[i];
                                line[1] = edge._points[i + 1];

                                // The ray and the segment are first treated as infinite lines; the
                                // closest ray point is then projected back onto the finite
                                // segment, and the gap between the two is the distance tested.
                                if (Utils.ClosestPointsOnTwoLinesBool(out closestrayPoint, out closestlinePoint, raytransoriginobjectselected, raytransdirectionobjectselected, line[0], line[1] - line[0]))
                                {
                                    Vector3 limpioPoint = Utils.ProjectPointOnLineSegment(line[0], line[1], closestrayPoint);
                                    float dist = (limpioPoint - closestrayPoint).magnitude;
                                    if (dist < min_dist && dist < selectionThreshold && dist <= deltaSeuilGaus)
                                    {
                                        // The visibility raycast runs only for candidates that
                                        // already pass the distance limits.
                                        if (!EdgeIsBehindObjectSelected(objectselected, limpioPoint))
                                        {
                                            min_dist = dist;
                                            nearestEdge = edge;
                                            nearestLine = line;
                                            closestLimpioPoint = limpioPoint;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Infinity means no segment of this entry passed, so the next linked entry is
                // tried.
                if (min_dist != Mathf.Infinity)
                {
                    if (!EdgeIsBehindObjectSelected(objectselected, closestLimpioPoint))
                    {
                        CalculEdgeParameters(objectselected, item, nearestEdge, nearestLine, closestLimpioPoint, changedorientation);
                        // Only a changed result rebuilds the highlight and updates RayPrevious.
                        if (_previousEntityParameter != _entityParameter)
                        {
                            _previousEntityParameter = _entityParameter;
                            CreateTemporyEdgeHighlight(objectselected);
                            _rayPrevious = ray;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Casts from the camera toward the candidate point in world space and converts the first hit
    /// back to local space. The point counts as visible only when that hit lies within a hundredth
    /// of selectionThreshold of it. When the ray hits nothing, the hit point keeps its default
    /// value, and that is what gets compared.
    /// </summary>
    private bool EdgeIsBehindObjectSelected(GameObject objectselected, Vector3 closestSelected)
    {
        var cameraUsed = CameraManager.Instance.GetMainCameraComponentCamera();
        Physics.Raycast(cameraUsed.transform.position, objectselected.transform.TransformPoint(closestSelected) - cameraUsed.transform.position, out RaycastHit hitCheck, Mathf.Infinity);
        Vector3 originalPosition = objectselected.transform.InverseTransformPoint(hitCheck.point);

        if (AlmostEqual(closestSelected, originalPosition, selectionThreshold / 100))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// True when the two points are no farther apart than precision; a distance exactly equal to
    /// precision still counts as equal.
    /// </summary>
    public static bool AlmostEqual(Vector3 v1, Vector3 v2, float precision)
    {
        bool equal = true;
        if ((v1 - v2).magnitude > precision)
        {
            equal = false;
        }
        return equal;
    }

    /// <summary>
    /// Calcul the edge info and create entity corresponding (point, line, circle)
    /// </summary>
    private void CalculEdgeParameters(GameObject objectselected, EdgeDataGltf edgesData, EdgeGltf Edge, Vector3[] line, Vector3 closestClickPoint, bool changedorientation = false)
    {
        // Endpoint snapping distance in the edge's local units: a pick within 2 of a line, curve
        // or polyline end becomes a Point entity at that end. The defaults below stay when no
        // branch applies, for instance when the ruler filter allows neither vertices nor edges: a
        // Line entity at the local origin with zero direction.
        float seuilVert = 2.0f;
        var center = Vector3.zero;
        var direction = Vector3.zero;
        var typeEntity = EntityType.Line;
        var totalPoints = new List<Vector3>();
        var totalPoints2 = new List<Vector3>();
        float radius = 0.01f;

        switch (Edge._type)
        {
            case EdgeType.Line:
                // A RulerFilter of 0 means no filter, so vertices and edges are both allowed. The
                // first endpoint is tested before the second, so it wins when both are in range.
                if (Vector3.Distance(Edge._points[0], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                {
                    center = FlipX(Edge._points[0]);
                    typeEntity = EntityType.Point;
                }
                else if (Vector3.Distance(Edge._points[1], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                {
                    center = FlipX(Edge._points[1]);
                    typeEntity = EntityType.Point;
                }
                else if ((RulerFilter.Edge & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0)
                {
                    center = closestClickPoint;
                    // The line direction comes from the picked segment, not from the whole edge.
                    direction = line[0] - line[1];
                    typeEntity = EntityType.Line;
                }

                break;

            case EdgeType.Circle:
                if (Edge.isCircleFromPolyline)
                {
                    if ((RulerFilter.Edge & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0)
                    {
                        center = Edge._center;
                        // The plane normal comes from the first, last and middle points; with 7
                        // points the middle index is (7 - 1) / 2 = 3. The center is taken as
                        // stored, while the native circle below mirrors it.
                        direction = Utils.NormaltoPlaneFrom3Points(FlipX(Edge._points[0]), FlipX(Edge._points[Edge._points.Count - 1]), FlipX(Edge._points[(Edge._points.Count - 1) / 2]));
                        typeEntity = EntityType.Circle;
                        radius = Edge._radiuses[0];
                    }
                }

                else
                {
                    center = FlipX(Edge._center);
                    direction = Utils.NormaltoPlaneFrom3Points(FlipX(Edge._points[0]), FlipX(Edge._points[1]), FlipX(Edge._points[(Edge._points.Count - 1) / 2]));
                    typeEntity = EntityType.Circle;
                    // Looks in the same entry for an arc with the same center and swapped start
                    // and end points. Its points, reversed, become totalPoints2, so the entity and
                    // highlight cover both halves of the circle. When several arcs match, the last
                    // one wins.
                    foreach (var edgeTemp in edgesData.EdgeGltf)
                    {
                        var center1 = edgeTemp._center;
                        if (edgeTemp._startEndPoints != null && edgeTemp._startEndPoints.Count > 1)
                        {
                            var center2 = Edge._center;
                            if (Edge._startEndPoints != null && Edge._startEndPoints.Count > 1
                            && edgeTemp._center == Edge._center
                            && edgeTemp._startEndPoints[0] == Edge._startEndPoints[1]
                            && edgeTemp._startEndPoints[1] == Edge._startEndPoints[0])
                            {
                                totalPoints2 = new List<Vector3>(edgeTemp._points);
                                totalPoints2.Reverse();
                            }
                        }
                    }
                }

                break;

            case EdgeType.Ellipse:
                center = FlipX(Edge._center);
                direction = Utils.NormaltoPlaneFrom3Points(FlipX(Edge._points[0]), FlipX(Edge._points[1]), FlipX(Edge._points[(Edge._points.Count - 1) / 2]));
                typeEntity = EntityType.Circle;
                break;

            case EdgeType.CurveTft:
                // Only non-Datakit curves are tested; a positive test also overwrites the edge's
                // center.
                if (!_isDatakitConvert && GLTFCurveIsCircle(Edge))
                {
                    center = Edge._center;
                    direction = Utils.NormaltoPlaneFrom3Points(FlipX(Edge._points[0]), FlipX(Edge._points[1]), FlipX(Edge._points[(Edge._points.Count - 1) / 2]));
                    typeEntity = EntityType.Circle;
                }
                else
                {
                    if (Vector3.Distance(Edge._points[0], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                    {
                        center = FlipX(Edge._points[0]);
                        typeEntity = EntityType.Point;
                    }
                    else if (Vector3.Distance(Edge._points[Edge._points.Count - 1], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                    {
                        center = FlipX(Edge._points[Edge._points.Count - 1]);
                        typeEntity = EntityType.Point;
                    }
                    else if ((RulerFilter.Edge & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0)
                    {
                        center = closestClickPoint;
                        direction = line[0] - line[1];
                        typeEntity = EntityType.Curve;
                    }
                }
                break;

            case EdgeType.Polyline:
                if (Vector3.Distance(Edge._points[0], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                {
                    center = FlipX(Edge._points[0]);
                    typeEntity = EntityType.Point;
                }
                else if (Vector3.Distance(Edge._points[Edge._points.Count - 1], closestClickPoint) < seuilVert && ((RulerFilter.Vertex & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0))
                {
                    center = FlipX(Edge._points[Edge._points.Count - 1]);
                    typeEntity = EntityType.Point;
                }
                else if ((RulerFilter.Edge & My3DplayerManager.Instance.RulerFilter) != 0 || My3DplayerManager.Instance.RulerFilter == 0)
                {
                    center = closestClickPoint;
                    direction = Utils.NormaltoPlaneFrom3Points(FlipX(Edge._points[0]), FlipX(Edge._points[Edge._points.Count - 1]), FlipX(Edge._points[(Edge._points.Count - 1) / 2]));
                    typeEntity = EntityType.Curve;
                }

                break;

            case EdgeType.Parabol:
                break;

            case EdgeType.None:
                break;
        }
        
        // The entity's points are the whole edge plus any matching partner arc, all in local
        // space.
        totalPoints = new List<Vector3>(Edge._points);
        totalPoints.AddRange(totalPoints2);

        // With the orientation locked and an existing result, the previous orientation is kept;
        // otherwise the negated direction is turned into world space.
        if (_entityParameter != null & changedorientation)
        {
            orientationtemp = _entityParameter.orientation;
        }
        else
        {
            orientationtemp = objectselected.transform.TransformDirection(-direction);
        }

        // The position is turned into world space here, while both point lists stay in the
        // object's local space.
        _entityParameter = new EntityParameters(objectselected,
            objectselected.transform.TransformPoint(center),
            orientationtemp,
            typeEntity, totalPoints, totalPoints2, radius);
    }

    /// <summary>
    /// Fits a circle through points i, i+1 and i+3 at every third index and drops fits with NaN or
    /// infinite coordinates. It accepts when one exact center repeats at least nbCheck / 2 times,
    /// using integer division. Example: 11 points give tries at i = 0 and 3, so nbCheck is 2 and a
    /// count of 1 passes. Fewer than 6 points give no tries and return false. On success the edge
    /// center is overwritten.
    /// </summary>
    private bool GLTFCurveIsCircle(EdgeGltf edges)
    {
        List<Vector3?> centers = new List<Vector3?>();
        int nbCheck = 0;
        for (int i = 0; i < edges._points.Count - 5; i += 3)
        {
            var centerTemp = Utils.GetCenterOfCercleByThreePoints(FlipX(edges._points[i]), FlipX(edges._points[i + 1]), FlipX(edges._points[i + 3]));
            if (centerTemp.HasValue
                && !float.IsNaN(centerTemp.Value.x)
                && !float.IsNaN(centerTemp.Value.y)
                && !float.IsNaN(centerTemp.Value.z)
                && !float.IsInfinity(centerTemp.Value.x)
                && !float.IsInfinity(centerTemp.Value.y)
                && !float.IsInfinity(centerTemp.Value.z))
            {
                centers.Add(centerTemp);
            }
            nbCheck++;
        }

        // Grouping uses exact equality of the centers, so nearly equal floats fall in separate
        // groups.
        var max = centers.GroupBy(obj => obj).Select(g => new { Name = g.Key, Duplicatecount = g.Count() }).Select(g => new { g.Name, g.Duplicatecount });
        foreach (var dupe in max)
        {
            if (dupe.Duplicatecount >= nbCheck / 2)
            {
                edges._center = FlipX(dupe.Name.Value);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Mirrors X for non-Datakit data and returns Datakit data unchanged; applying it twice gives
    /// back the input.
    /// </summary>
    private Vector3 FlipX(Vector3 vector3)
    {
        return _isDatakitConvert ? vector3 : new Vector3(-vector3.x, vector3.y, vector3.z);
    }

    /// <summary>
    /// create a new lineRenderer on the object with "ENTITY" Color emissive
    /// </summary>
    void CreateTemporyEdgeHighlight(GameObject goSelected)
    {
        // Line, curve and circle picks get no highlight when a nonzero ruler filter lacks the edge
        // flag.
        if (_entityParameter.type == EntityType.Line || _entityParameter.type == EntityType.Curve || _entityParameter.type == EntityType.Circle)
        {
            if (!(RulerFilter.Edge == (My3DplayerManager.Instance.RulerFilter & RulerFilter.Edge)) && My3DplayerManager.Instance.RulerFilter != 0)
            {
                return;
            }
        }

        // The highlight material is loaded once into the static field.
        if (matHighlight == null)
        {
            matHighlight = Resources.Load<Material>("Materials/Editor/HighlightLineRender");
        }

        if (_entityParameter.type == EntityType.Line || _entityParameter.type == EntityType.Circle || _entityParameter.type == EntityType.Curve)
        {
            if (goEdgeHighlight != null)
            {
                Destroy(goEdgeHighlight);
            }

            // Line-type highlights are rebuilt each time: the previous object is destroyed and a
            // new LineRenderer child is made that draws in local space, so the entity's local
            // points can be used directly.
            goEdgeHighlight = new GameObject();

            goEdgeHighlight.transform.parent = goSelected.transform;
            goEdgeHighlight.transform.localPosition = new Vector3(0, 0, 0);
            goEdgeHighlight.transform.localRotation = new Quaternion(0, 0, 0, 0);
            goEdgeHighlight.transform.localScale = Vector3.one;
            goEdgeHighlight.name = "EdgeHighlight";

            LineRenderer _lineRend = goEdgeHighlight.AddComponent<LineRenderer>();
            _lineRend.material = matHighlight;

            Color colorEntity = GetColorEntityWithCurrentSelectionType(_entityParameter.type);

            _lineRend.startColor = colorEntity;
            _lineRend.endColor = colorEntity;

            // Width scales with camera distance: an object 500 units away gives a width of 0.5.
            var distanceWithCamera = Utils.GetDistanceFromCamera(goSelected.transform.position) / 1000; ;

            _lineRend.startWidth = distanceWithCamera;
            _lineRend.endWidth = distanceWithCamera;
            _lineRend.useWorldSpace = false;

            _lineRend.positionCount = _entityParameter.points.Count;
            _lineRend.SetPositions(_entityParameter.points.ToArray());

            _lineRend.enabled = true;
        }
        else if (_entityParameter.type == EntityType.Point)
        {
            // A point highlight marks the entity point closest to the mouse hit; if the raycast
            // misses, index stays 0 and the first point is used. The comparison adds the local
            // point to the object's position only, without its rotation or scale.
            Ray ray = CameraManager.Instance.GetMainCameraComponentCamera().ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            var index = 0;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                var dist = 0f;
                for (int i = 0; i < _entityParameter.points.Count; i++)
                {
                    if (i == 0)
                    {
                        dist = Vector3.Distance(hit.point, goSelected.transform.position + _entityParameter.points[i]);
                    }
                    else
                    {
                        if (Vector3.Distance(hit.point, goSelected.transform.position + _entityParameter.points[i]) < dist)
                        {
                            dist = Vector3.Distance(hit.point, goSelected.transform.position + _entityParameter.points[i]);
                            index = i;
                        }
                    }
                }
            }

            // An existing sphere is reused; a LineRenderer highlight is destroyed and replaced by
            // a new sphere.
            if (goEdgeHighlight == null || goEdgeHighlight.GetComponent<LineRenderer>() != null)
            {
                if (goEdgeHighlight != null)
                {
                    Destroy(goEdgeHighlight);
                }
                goEdgeHighlight = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }

            var percentagevar = 1f;
            var distancevar = Vector3.Distance(CameraManager.Instance.GetMainCamera().transform.position, this.transform.position) / 2000;
            // Example: on a 1920 x 1080 screen the first factor is 15, and a camera 200 units from
            // this component's object gives 0.1, so the scale is 1.5.
            goEdgeHighlight.transform.localScale = Vector3.one * ((Screen.height + Screen.width) / 2f / 100f) * percentagevar * distancevar;
            if (!goEdgeHighlight.GetComponent<MeshRenderer>())
            {
                goEdgeHighlight.AddComponent<MeshRenderer>();
            }
            goEdgeHighlight.GetComponent<MeshRenderer>().material = matHighlight;
            // Reading material on the renderer gives it its own material instance, so the color
            // change leaves the shared highlight material as loaded.
            goEdgeHighlight.GetComponent<MeshRenderer>().material.color = Color.red;
            goEdgeHighlight.name = "Vertex";

            goEdgeHighlight.transform.parent = goSelected.transform;
            goEdgeHighlight.transform.localPosition = _entityParameter.points[index];

            _previousVertexPosition = _entityParameter.points[index];

            var resizeComponent = goEdgeHighlight.GetComponent<ResizeGameObjectOnMovingCamera>();
            if (resizeComponent == null)
            {
                resizeComponent = goEdgeHighlight.AddComponent<ResizeGameObjectOnMovingCamera>();
            }
            // Hands the screen percentage to the resize component, which is added once and kept
            // when the sphere is reused.
            resizeComponent.ChangeScreenPercentage(percentagevar);
        }
    }

    /// <summary>
    /// In Default mode each type gets its own color; a mode that matches the type gives the
    /// selection color. Any other combination, including Point, gives the non-selectable color.
    /// </summary>
    private Color GetColorEntityWithCurrentSelectionType(EntityType entityType)
    {
        switch (entityType)
        {
            case EntityType.Line:
                if (_selectionModeType == EdgeSelectionType.Default) return _defaultLineColor;
                else if (_selectionModeType == EdgeSelectionType.StraightLine) return _defaultSelectionColor;
                break;
            case EntityType.Circle:
                if (_selectionModeType == EdgeSelectionType.Default) return _defaultCircleColor;
                else if (_selectionModeType == EdgeSelectionType.Circle) return _defaultSelectionColor;
                break;
            case EntityType.Curve:
                if (_selectionModeType == EdgeSelectionType.Default) return _defaultCurveColor;
                else if (_selectionModeType == EdgeSelectionType.NonStraightLine) return _defaultSelectionColor;
                break;
            default:
                return _nonSelectableColor;
        }

        return _nonSelectableColor;
    }

    public void DestroyEdgeHighlight()
    {
        if (goEdgeHighlight != null)
        {
            Destroy(goEdgeHighlight);
        }
    }

    /// <summary>
    /// Keeps a copy of the current highlight at the same world position and rotation; the copy has
    /// no parent. Does nothing when no highlight exists.
    /// </summary>
    public void AddEdgeHighlightToSelectedEdgesHighlightList()
    {
        if (goEdgeHighlight == null)
        {
            return;
        }
        GameObject copiedEdgeHighlight = Instantiate(goEdgeHighlight);
        copiedEdgeHighlight.transform.position = goEdgeHighlight.transform.position;
        copiedEdgeHighlight.transform.rotation = goEdgeHighlight.transform.rotation;
        _selectedEdgesHighlightGOList.Add(copiedEdgeHighlight);
    }

    /// <summary>
    /// Destroys every kept copy and empties the list.
    /// </summary>
    public void DestroySelectedEdgesHighlightList()
    {
        if (_selectedEdgesHighlightGOList.Count > 0)
        {
            for (int i = 0; i < _selectedEdgesHighlightGOList.Count; i++)
            {
                Destroy(_selectedEdgesHighlightGOList[i]);
            }
            _selectedEdgesHighlightGOList.Clear();
        }
    }

    /// <summary>
    /// Tessellates a circle or arc into point pairs, using the edge's three direction axes as
    /// matrix columns. Without start and end points, the full 0 to 360 range is drawn. Otherwise
    /// both ends become signed angles measured from the 360 degree reference point. If stepping
    /// from 1 to 2 degrees runs negative in that plane, the ends are swapped and every angle is
    /// negated when placing points.
    /// </summary>
    static List<Vector3> GetPointsFromCirclePrameters(EdgeGltf item, float tesselation = 2)
    {
        var vectorspositions = new List<Vector3>();
        Matrix4x4 CircleCoord = new Matrix4x4(item._direction[0], item._direction[1], item._direction[2], Vector3.zero);

        bool invert = false;
        float start_angle = 0;
        float end_angle = 360;
        if (item._startEndPoints != null)
        {
            Vector3 pointStart = item._startEndPoints[0] - item._center;
            Vector3 pointEnd = item._startEndPoints[1] - item._center;
            Vector3 direct1 = Utils.MoveToAngleWithDirection(item._center, 1, item._radiuses[0], CircleCoord);
            Vector3 direct2 = Utils.MoveToAngleWithDirection(item._center, 2, item._radiuses[0], CircleCoord);
            Vector3 plane = Utils.NormaltoPlaneFrom3Points(item._center, item._startEndPoints[0], direct1);
            float resultangle2 = Utils.AngleSigned(direct1 - item._center, direct2 - item._center, plane);
            start_angle = Utils.SignedAngleBetweenVector3(Utils.MoveToAngleWithDirection(item._center, 360, item._radiuses[0], CircleCoord) - item._center, pointStart, plane);
            end_angle = Utils.SignedAngleBetweenVector3(Utils.MoveToAngleWithDirection(item._center, 360, item._radiuses[0], CircleCoord) - item._center, pointEnd, plane);

            if (resultangle2 < 0)
            {
                invert = true;
                var temp = start_angle;
                start_angle = end_angle;
                end_angle = temp;
            }
            else
            {
                invert = false;
            }
        }

        float distance = Mathf.Abs(end_angle - start_angle);
        // Example: a 90.5 degree sweep with tesselation 5 gives a step of 5 + 0.5 / 90.5, about
        // 5.0055; a whole-number sweep keeps the step at exactly 5.
        float val = tesselation + ((distance - (int)distance) / distance);
        // Sweeps under 4 degrees return an empty list; this also keeps a zero sweep, whose step is
        // NaN, out of the loops.
        if (IsEdgeException(start_angle, end_angle))
        {
            return vectorspositions;
        }

        // Each step adds both ends of one segment, matching the pair layout of the line indices.
        // When start is past end the arc wraps: from start to 360, then from 0 to end. Example:
        // 350 to 20 draws 350 to 360 and then 0 to 20.
        if (start_angle < end_angle)
        {
            for (float i = start_angle; i < end_angle; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * i, item._radiuses[0], CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * (i + val), item._radiuses[0], CircleCoord));
            }
        }
        else
        {
            for (float i = start_angle; i < 360; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * i, item._radiuses[0], CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * (i + val), item._radiuses[0], CircleCoord));
            }

            for (float i = 0; i < end_angle; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * i, item._radiuses[0], CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirection(item._center, (invert ? -1 : 1) * (i + val), item._radiuses[0], CircleCoord));
            }
        }

        return vectorspositions;
    }

    /// <summary>
    /// Turns a chain into segment pairs by duplicating each inner point in place on the given list,
    /// which is also returned. Example: A, B, C, D becomes A, B, B, C, C, D, giving segments AB, BC
    /// and CD.
    /// </summary>
    static List<Vector3> GetPointsFromPolyline(List<Vector3> polylinePoints)
    {
        for (int i = 1; i < polylinePoints.Count - 1; i += 2)
        {
            polylinePoints.Insert(i + 1, polylinePoints[i]);
        }
        return polylinePoints;
    }

    /// <summary>
    /// Same layout, direction swap and wrap rules as the circle version, using both radiuses. When
    /// start and end points exist, the point at the start angle must match one of them and the
    /// sweep must be at least 4 degrees; otherwise the result is empty.
    /// </summary>
    static List<Vector3> GetPointsFromEllipsePrameters(EdgeGltf item, float tesselation = 2)
    {

        var vectorspositions = new List<Vector3>();
        Matrix4x4 CircleCoord = new Matrix4x4(item._direction[0], item._direction[1], item._direction[2], Vector3.zero);

        bool invert = false;
        float start_angle = 0;
        float end_angle = 360;

        if (item._startEndPoints != null)
        {
            Vector3 pointStart = item._startEndPoints[0] - item._center;
            Vector3 pointEnd = item._startEndPoints[1] - item._center;

            start_angle = Utils.AngleBetweenVector3(item._center, item._startEndPoints[0]);
            end_angle = Utils.AngleBetweenVector3(item._center, item._startEndPoints[1]);

            Vector3 direct1 = Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, 1, item._radiuses, CircleCoord);
            Vector3 direct2 = Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, 2, item._radiuses, CircleCoord);
            Vector3 plane1 = Utils.NormaltoPlaneFrom3Points(item._center, item._startEndPoints[0], direct1);

            float resultangle2 = Utils.AngleSigned(direct1 - item._center, direct2 - item._center, plane1);
            start_angle = Utils.SignedAngleBetweenVector3(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, 360, item._radiuses, CircleCoord) - item._center, pointStart, plane1);
            end_angle = Utils.SignedAngleBetweenVector3(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, 360, item._radiuses, CircleCoord) - item._center, pointEnd, plane1);
            if (resultangle2 < 0)
            {
                invert = true;
                var temp = start_angle;
                start_angle = end_angle;
                end_angle = temp;
            }
            else
            {
                invert = false;
            }
        }

        float distance = Mathf.Abs(end_angle - start_angle);
        float val = tesselation + ((distance - (int)distance) / distance);

        var pointTest = Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * start_angle, item._radiuses, CircleCoord);
        if (item._startEndPoints != null)
        {
            if ((!(Utils.IsSamePoint(pointTest, item._startEndPoints[0]) || Utils.IsSamePoint(pointTest, item._startEndPoints[1]))) || IsEdgeException(start_angle, end_angle))
            {
                return vectorspositions;
            }
        }

        if (start_angle < end_angle)
        {
            for (float i = start_angle; i < end_angle; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * i, item._radiuses, CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * (i + val), item._radiuses, CircleCoord));
            }
        }
        else
        {
            for (float i = start_angle; i < 360; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * i, item._radiuses, CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * (i + val), item._radiuses, CircleCoord));
            }

            for (float i = 0; i < end_angle; i += val)
            {
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * i, item._radiuses, CircleCoord));
                vectorspositions.Add(Utils.MoveToAngleWithDirectionRadiusMinMax(item._center, (invert ? -1 : 1) * (i + val), item._radiuses, CircleCoord));
            }
        }

        return vectorspositions;
    }

    /// <summary>
    /// Measures the sweep from start to end, wrapping past 360 when start is larger, and flags
    /// sweeps under 4 degrees. Example: 358 to 1 gives 1 + 360 - 358 = 3, so it is flagged; 10 to
    /// 20 gives 10 and is not.
    /// </summary>
    public static bool IsEdgeException(float startAngle, float endAngle)
    {
        var diffAngle = Mathf.Abs(endAngle - startAngle);
        if (startAngle > endAngle)
        {
            diffAngle = Mathf.Abs((endAngle + 360) - startAngle);
        }
        if (diffAngle < 4)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
