/*
 * Lets the user click two flat faces of mesh colliders and reports the angle between them or, when
 * they are parallel, their distance in the current unit. On each click, Update grows the clicked
 * triangle into a run of adjacent coplanar triangles that share one vertex normal. It then builds
 * an offset overlay mesh from that run. The first overlay is kept, the second triggers the
 * measurement, and a further click clears both and starts a new pair. While the button is up, the
 * same face search builds a temporary highlight overlay under the cursor. OnEnable resets the
 * selection, and OnDisable restores the camera freeze state and destroys the kept overlays.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CalculateFlatSurface : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _textToDisplay;

    /// <summary>
    /// Stays true until the first face of a pair is picked; the measurement branch runs only when
    /// it is false.
    /// </summary>
    private bool _firstSelection = true;

    /// <summary>
    /// Mesh-local vertex normal of the face run, taken from the hit triangle's third vertex. It is
    /// used to match neighbouring triangles and to offset overlays.
    /// </summary>
    private Vector3 _currentNormal = Vector3.zero;
    private Vector3 _previousNormal = Vector3.zero;

    /// <summary>
    /// World-space raycast hit normals; the parallel test, the angle and the distance use these
    /// rather than the mesh-local normals.
    /// </summary>
    private Vector3 _currentRealNormal = Vector3.zero;
    private Vector3 _previousRealNormal = Vector3.zero;

    private Vector3 _previousHitPoint = Vector3.zero;

    private Plane _currentPlane;
    private GameObject _previousHitObject;

    private GameObject _firstCreatedMesh;
    private GameObject _secondCreatedMesh;
    private GameObject _tempCreatedMesh;
    /// <summary>
    /// Triangle index of the first pick. It is compared against the next face's index range to
    /// detect a second click on the same face.
    /// </summary>
    private int _previousHitIndexIfSameHitGameObject;

    /// <summary>
    /// Bounds into the triangle index array for the current face run; a minimum of -1 and a maximum
    /// of 0 mean no run was found.
    /// </summary>
    private int _indexMin = 0;
    private int _indexMax = 0;

    /// <summary>
    /// Starts at infinity so the first hover pass always sees the mouse as having moved.
    /// </summary>
    private Vector3 _previousMousePositionHighlight = Vector2.positiveInfinity;

    private int _previousIndex;
    #region HighlightMesh
    private Material[] _materialsToApplyToCreatedMesh;
    private Material[] _materialsToApplyToHighlightMesh;
    #endregion

    private GameObject _previousHitGameObjectHighlight;

    private void Start()
    {
        #region Init materials
        Material maskMaterial = Instantiate(Resources.Load<Material>("Materials/OutlineMask"));
        Material outlineFillMaterial = Instantiate(Resources.Load<Material>("Materials/OutlineFill"));
        Material createdMeshMaterial = Resources.Load<Material>("Materials/Common/CreatedMeshMaterial");

        Color color_mou;
        ColorUtility.TryParseHtmlString("#f4661b", out color_mou);

        // One colour is applied to the base material and to copies of the mask and outline
        // materials, so the kept overlay and its outline match.
        createdMeshMaterial.color = color_mou;
        maskMaterial.color = color_mou;
        outlineFillMaterial.color = color_mou;
        outlineFillMaterial.SetColor("_OutlineColor", color_mou);

        // Extra materials beyond a mesh's single submesh redraw that submesh, which is how the
        // mask and outline passes stack on top of the fill.
        this._materialsToApplyToCreatedMesh = new Material[] { createdMeshMaterial, maskMaterial, outlineFillMaterial };
        #endregion

        #region Init materials which highlight reshape
        Material maskMaterial1 = Instantiate(Resources.Load<Material>("Materials/OutlineMask"));
        Material outlineFillMaterial1 = Instantiate(Resources.Load<Material>("Materials/OutlineFill"));
        Material createdTempMeshMaterial = Resources.Load<Material>("Materials/Common/TempCreatedMeshMaterial");

        // A second material set in its own colour, used for the hover highlight so it can be told
        // apart from kept faces.
        Color color_test;
        ColorUtility.TryParseHtmlString("#ffff00", out color_test);

        createdTempMeshMaterial.color = color_test;
        maskMaterial1.color = color_test;
        outlineFillMaterial1.color = color_test;
        outlineFillMaterial1.SetColor("_OutlineColor", color_test);
        this._materialsToApplyToHighlightMesh = new Material[] { createdTempMeshMaterial, maskMaterial1, outlineFillMaterial1 };
        #endregion
    }

    private void OnEnable()
    {
        // Captured so that OnDisable can put the camera freeze back as it was, because Update
        // unfreezes the camera whenever the button is up.
        _freezeCameraStateOnEnable = CameraManager.Instance.IsCamFreeze;

        // Set for the whole enabled period and cleared again in OnDisable.
        ControlerExternalViewer.Instance.IsFaceMeasurementActive = true;
        _previousHitPoint = Vector3.zero;
        this._previousHitPoint = Vector3.zero;
        this._previousHitObject = null;
        this._previousHitIndexIfSameHitGameObject = 0;
        // Each enable starts with the select-first-face prompt, zeroed bounds and no kept
        // overlays.
        this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelect");
        this._indexMin = 0;
        this._indexMax = 0;
        this._previousHitObject = null;
        this._firstCreatedMesh = null;
        this._secondCreatedMesh = null;
    }

    bool _freezeCameraStateOnEnable = false;
    private void OnDisable()
    {
        // Restores the freeze state recorded in OnEnable.
        if (_freezeCameraStateOnEnable)
        {
            CameraManager.Instance.FreezeCamRender();
        }
        else
        {
            CameraManager.Instance.UnFreezeCamRender();
        }
        ControlerExternalViewer.Instance.IsFaceMeasurementActive = false;

        if (this._firstCreatedMesh != null)
        {
            Destroy(this._firstCreatedMesh);
            this._firstCreatedMesh = null;
        }
        if (this._secondCreatedMesh != null)
        {
            Destroy(this._secondCreatedMesh);
            this._secondCreatedMesh = null;
        }
    }

    private void DestroyTempCreatedMesh()
    {
        if (this._tempCreatedMesh != null)
        {
            // The overlay's Mesh is created at runtime, so it is destroyed together with its
            // GameObject.
            Destroy(this._tempCreatedMesh.GetComponent<MeshFilter>().sharedMesh);
            Destroy(this._tempCreatedMesh);
        }
        this._tempCreatedMesh = null;
    }

    private void Update()
    {
        // Picking and hovering are skipped while the cursor is over a window, a popup is shown or
        // the camera is being rotated by hand.
        if (
                !AbstractView.AbstractInstance.IsInsideAnyWindow()
                && !AbstractView.AbstractInstance.IsPopupVisible()
                && !CameraManager.Instance.IsCameraManualyRotating()
            )
        {
            // A pick happens when the button is released.
            if (Input.GetMouseButtonUp(0))
            {
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1_000_000f, Camera.main.cullingMask))
                {
                    // A click after a complete pair clears both overlays and resets to a first
                    // selection. It then falls through, so this same click becomes the new first
                    // face.
                    if (this._firstCreatedMesh != null && this._secondCreatedMesh != null)
                    {
                        Destroy(this._firstCreatedMesh);
                        Destroy(this._secondCreatedMesh);
                        this._firstCreatedMesh = null;
                        this._secondCreatedMesh = null;
                        this._previousHitObject = null;
                        this._previousNormal = Vector3.zero;
                        this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelect");
                        this._firstSelection = true;
                    }
                    // Only a mesh collider provides the shared mesh and triangleIndex needed here;
                    // hits on other collider types are ignored.
                    MeshCollider mc = hit.collider as MeshCollider;
                    if (mc != null)
                    {
                        Mesh mesh = mc.sharedMesh;
                        int index = hit.triangleIndex;
                        int[] tri = mesh.triangles;
                        List<int> ltri = new List<int>();
                        Vector3[] normals = mesh.normals;
                        int maxIndex = tri.Length / 3;

                        // These values mark "not found" for the bounds check after the two walks.
                        this._indexMin = -1;
                        this._indexMax = 0;
                        this._currentRealNormal = hit.normal;

                        // Walks backwards from the hit triangle while each triangle's three vertex
                        // normals equal each other and the hit triangle's normal. It stops at the
                        // first triangle that differs, so only a run that is contiguous in index
                        // order is collected.
                        for (int i = index; i >= 0; --i)
                        {
                            Vector3 t1 = normals[tri[i * 3]];
                            Vector3 t2 = normals[tri[i * 3 + 1]];
                            Vector3 t3 = normals[tri[i * 3 + 2]];
                            // The hit triangle sets the reference normal and the plane through its
                            // first vertex.
                            if (i == index)
                            {
                                this._currentNormal = t3;
                                this._currentPlane = new Plane(t3, mesh.vertices[tri[i * 3]]);
                            }
                            // If the hit triangle's own vertex normals differ, as on smooth
                            // shading, the walk stops at once and nothing is selected.
                            if (t1 != t2 || t1 != t3 || t3 != this._currentNormal)
                            {
                                break;
                            }
                            else
                            {
                                // Within the run, a triangle counts only if its first vertex lies
                                // on the plane within Vector3.kEpsilon. The lowest such triangle
                                // sets the start; for example, triangle 8 gives 24.
                                if (Mathf.Abs(this._currentPlane.GetDistanceToPoint(mesh.vertices[tri[i * 3]])) < Vector3.kEpsilon)
                                {
                                    this._indexMin = i * 3;
                                }
                            }
                        }

                        // The same walk going forwards. The highest on-plane triangle sets the end
                        // to its last index; for example, triangle 12 gives 38.
                        for (int j = index; j < maxIndex; ++j)
                        {
                            Vector3 t4 = normals[tri[j * 3]];
                            Vector3 t5 = normals[tri[j * 3 + 1]];
                            Vector3 t6 = normals[tri[j * 3 + 2]];
                            if (t4 != t5 || t4 != t6 || t4 != this._currentNormal)
                            {
                                break;
                            }
                            else
                            {
                                if (Mathf.Abs(this._currentPlane.GetDistanceToPoint(mesh.vertices[tri[j * 3]])) < Vector3.kEpsilon)
                                {
                                    this._indexMax = j * 3 + 2;
                                }
                            }

                        }
                        // Both bounds are set whenever the hit triangle's vertex normals are
                        // equal, because its first vertex lies on its own plane.
                        if (this._indexMax != 0 && this._indexMin >= 0)
                        {
                            // Aligns the bounds to whole triangles. With 24 and 38, the minimum
                            // stays 24 and the maximum becomes 39, so indices 24 to 38 are copied:
                            // five triangles, numbers 8 to 12.
                            this._indexMin -= this._indexMin % 3;
                            this._indexMax += (3 - (this._indexMax % 3));

                            // The loop also stops before the array's last index. The count check
                            // below removes trailing indices that do not form a full triangle.
                            for (int i = this._indexMin; i < this._indexMax && i < tri.Length - 1; ++i)
                            {
                                ltri.Add(tri[i]);
                            }
                            // For example, 14 collected indices leave 2 over; both are removed,
                            // keeping 12.
                            int isLastCorrect = ltri.Count % 3;
                            if (isLastCorrect != 0)
                            {
                                for (int i = 0; i < isLastCorrect; ++i)
                                {
                                    ltri.RemoveAt(ltri.Count - 1);
                                }
                            }

                            // On the second face of a pair, the click is either a deselect or a
                            // measurement.
                            if (!_firstSelection)
                            {
                                // A click on the same face again (same object, with the first
                                // pick's triangle inside this run) removes the first overlay. It
                                // also resets the stored first-pick values and returns without
                                // building an overlay.
                                if (this._previousHitObject == hit.collider.gameObject && this._previousHitIndexIfSameHitGameObject * 3 >= this._indexMin && this._previousHitIndexIfSameHitGameObject * 3 < this._indexMax)
                                {
                                    Destroy(this._firstCreatedMesh);
                                    this._firstCreatedMesh = null;
                                    this._previousHitObject = null;
                                    this._previousNormal = Vector3.zero;
                                    this._previousRealNormal = Vector3.zero;
                                    this._previousHitIndexIfSameHitGameObject = 0;
                                    this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelect");
                                    return;
                                }
                                // Non-parallel faces show the angle between the two world hit
                                // normals, rounded to the ruler's decimal setting.
                                if (!Utils.CheckIfTwoNormalsAreParallels(this._currentRealNormal, this._previousRealNormal))
                                {
                                    this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceNotParallelAngle")
                                                                + " "
                                                                + System.Math.Round(Utils.CalculateAngleBetweenTwoVector3(this._currentRealNormal, this._previousRealNormal, true), My3DplayerManager.Instance.RulerDecimalNumber)
                                                                + "°\n"
                                                                + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelectNew");
                                }
                                else
                                {
                                    // Parallel faces show the gap between the planes through the
                                    // two hit points along the current normal. The gap is divided
                                    // by the unit factor, rounded, and followed by the unit
                                    // suffix.
                                    this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceParallelDistance")
                                                                + " "
                                                                + System.Math.Round(Utils.CalculateDistanceBetweenTwoFlatParallelSurfaces(_previousHitPoint, hit.point, this._currentRealNormal) / AbstractControler.AbstractInstance.GetFactorCurrentUnitMeasure(), My3DplayerManager.Instance.RulerDecimalNumber)
                                                                + AbstractControler.AbstractInstance.GetCurrentUnitMeasure()
                                                                + "\n"
                                                                + InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelectNew");
                                }
                            }

                            // The current face becomes the reference for the next click, even when
                            // it is the second face of a pair.
                            this._firstSelection = false;
                            this._previousNormal = this._currentNormal;
                            this._previousRealNormal = this._currentRealNormal;
                            this._previousHitPoint = hit.point;
                            this._previousHitIndexIfSameHitGameObject = index;

                            this._previousHitObject = hit.collider.gameObject;

                            // The overlay copies the collider object's world position, rotation
                            // and scale. It reuses all source vertices but only the run's
                            // triangles.
                            GameObject createdMesh = new GameObject("CreatedMesh");
                            createdMesh.transform.position = hit.collider.transform.position;
                            createdMesh.transform.rotation = hit.collider.transform.rotation;
                            createdMesh.transform.localScale = hit.collider.transform.localScale;
                            // Translate works in the object's own space, so the local face normal
                            // moves the overlay off the surface along the rotated face. It moves
                            // 0.15 here, further out than the 0.1 used for the hover overlay.
                            createdMesh.transform.Translate(this._previousNormal * 0.15f);
                            createdMesh.AddComponent<MeshFilter>();
                            createdMesh.AddComponent<MeshRenderer>();
                            createdMesh.GetComponent<MeshRenderer>().materials = this._materialsToApplyToCreatedMesh;
                            Mesh m = new Mesh();
                            createdMesh.GetComponent<MeshFilter>().mesh = m;
                            m.vertices = mesh.vertices;
                            m.triangles = ltri.ToArray();

                            // The first overlay of a pair changes the prompt to ask for the second
                            // face; the second overlay is kept without changing the measurement
                            // text.
                            if (this._firstCreatedMesh == null)
                            {
                                this._firstCreatedMesh = createdMesh;
                                this._textToDisplay.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_RulerFaceToFaceSelectSecond");
                            }
                            else if (this._secondCreatedMesh == null)
                            {
                                this._secondCreatedMesh = createdMesh;
                            }
                        }
                    }
                }
            }
            // Hovering runs only while the button is not held.
            if (!Input.GetMouseButton(0))
            {
                // Camera rendering is unfrozen whenever the button is up; the state saved in
                // OnEnable is restored only on disable.
                if (CameraManager.Instance.IsCamFreeze)
                {
                    CameraManager.Instance.UnFreezeCamRender();
                }
                // The search reruns only after the mouse has moved since the last highlight, so a
                // still cursor keeps the current overlay.
                if (Input.mousePosition != this._previousMousePositionHighlight)
                {
                    RaycastHit hit;

                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1_000_000f, Camera.main.cullingMask))
                    {
                        MeshCollider mc = hit.collider as MeshCollider;
                        if (mc != null)
                        {
                            Mesh mesh = mc.sharedMesh;
                            int index = hit.triangleIndex;
                            int[] tri = mesh.triangles;
                            List<int> ltri = new List<int>();
                            Vector3[] normals = mesh.normals;

                            int maxIndex = tri.Length / 3;
                            this._indexMin = -1;
                            this._indexMax = 0;

                            // The same coplanar run search as in the click path.
                            for (int i = index; i >= 0; --i)
                            {
                                Vector3 t1 = normals[tri[i * 3]];
                                Vector3 t2 = normals[tri[i * 3 + 1]];
                                Vector3 t3 = normals[tri[i * 3 + 2]];
                                if (i == index)
                                {
                                    this._currentNormal = t3;
                                    this._currentPlane = new Plane(t3, mesh.vertices[tri[i * 3]]);
                                }
                                if (t1 != t2 || t1 != t3 || t3 != this._currentNormal)
                                {
                                    break;
                                }
                                else
                                {
                                    if (Mathf.Abs(this._currentPlane.GetDistanceToPoint(mesh.vertices[tri[i * 3]])) < Vector3.kEpsilon)
                                    {
                                        this._indexMin = i * 3;
                                    }
                                }
                            }

                            for (int j = index; j < maxIndex; ++j)
                            {
                                Vector3 t4 = normals[tri[j * 3]];
                                Vector3 t5 = normals[tri[j * 3 + 1]];
                                Vector3 t6 = normals[tri[j * 3 + 2]];
                                if (t4 != t5 || t4 != t6 || t4 != this._currentNormal)
                                {
                                    break;
                                }
                                else
                                {
                                    if (Mathf.Abs(this._currentPlane.GetDistanceToPoint(mesh.vertices[tri[j * 3]])) < Vector3.kEpsilon)
                                    {
                                        this._indexMax = j * 3 + 2;
                                    }
                                }

                            }

                            // Builds the hover overlay when a run is found; otherwise the previous
                            // highlight is removed.
                            if (this._indexMax != 0 && this._indexMin >= 0)
                            {
                                this._indexMin -= this._indexMin % 3;
                                this._indexMax += (3 - (this._indexMax % 3));

                                for (int i = this._indexMin; i < this._indexMax && i < tri.Length - 1; ++i)
                                {
                                    ltri.Add(tri[i]);
                                }
                                int isLastCorrect = ltri.Count % 3;
                                if (isLastCorrect != 0)
                                {
                                    for (int i = 0; i < isLastCorrect; ++i)
                                    {
                                        ltri.RemoveAt(ltri.Count - 1);
                                    }
                                }

                                //create mesh
                                if (!(this._previousMousePositionHighlight == Input.mousePosition))
                                {
                                    // The old highlight is replaced each time the cursor lands on
                                    // a flat face.
                                    DestroyTempCreatedMesh();
                                    this._tempCreatedMesh = null;
                                    GameObject createdMesh = new GameObject("TempCreatedMesh");
                                    createdMesh.transform.position = hit.collider.transform.position;
                                    createdMesh.transform.rotation = hit.collider.transform.rotation;
                                    createdMesh.transform.localScale = hit.collider.transform.localScale;
                                    createdMesh.transform.Translate(this._currentNormal * 0.1f);
                                    createdMesh.AddComponent<MeshFilter>();
                                    createdMesh.AddComponent<MeshRenderer>();
                                    createdMesh.GetComponent<MeshRenderer>().materials = this._materialsToApplyToHighlightMesh;
                                    Mesh m = new Mesh();
                                    createdMesh.GetComponent<MeshFilter>().mesh = m;
                                    m.vertices = mesh.vertices;
                                    m.triangles = ltri.ToArray();
                                    this._tempCreatedMesh = createdMesh;
                                    this._previousHitGameObjectHighlight = hit.collider.gameObject;
                                    // The position is recorded only when an overlay is built, so
                                    // while the cursor rests on a non-flat face the search reruns
                                    // every frame.
                                    _previousMousePositionHighlight = Input.mousePosition;
                                    this._previousIndex = index;
                                }
                            }
                            else
                            {
                                DestroyTempCreatedMesh();
                                this._tempCreatedMesh = null;
                            }
                        }
                    }
                    else
                    {
                        // A ray that hits nothing clears the highlight and records the position,
                        // so the miss is not retried until the mouse moves.
                        DestroyTempCreatedMesh();
                        this._tempCreatedMesh = null;
                        _previousMousePositionHighlight = Input.mousePosition;
                        this._previousIndex = 0;
                    }
                }
            }
            // In external viewer mode, Escape turns the ruler off through the viewer.
            if (AbstractControler.IsExternalViewerMode && Input.GetKeyDown(KeyCode.Escape))
            {
                ViewExternalViewer.Instance.ForceToggleRulerToFalse();
            }
        }
    }
}
