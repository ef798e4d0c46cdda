/*
 * Builds the floating annotation panel together with its line and the media elements attached to
 * it. Init forwards to the base setup, using the same object at both ends of the line. Each
 * InstantiateMedias overload first destroys earlier elements, then instantiates _mediaPrefab under
 * _mediaContainer for each media whose identifier is in the linked list. SetSizeCanvas sizes the
 * canvas from the widest media, measures how far the line runs past the model limit box, and
 * registers GetDistanceMaxBetweenModelLimitAndAnnotation with CommonCallbacks; OnDestroy repeats
 * that registration call with null. Pointer events report hovering to the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class AnnotationFacingFloatingPanel : AbstractFacingFloatingPanelAndLine, IPointerEnterHandler, IPointerExitHandler
{
    #region Editor

    [SerializeField]
    private Transform _mediaContainer;
    [SerializeField]
    private GameObject _mediaPrefab;

    #endregion

    #region Members

    /// <summary>
    /// Longest distance from the line's end to any crossing with a face of the model limit box that
    /// lies between the line's ends. It is 0 until a crossing is found and only ever grows; nothing
    /// resets it.
    /// </summary>
    private float _distanceMaxModelLimitAnnoation;

    /// <summary>
    /// Null until the first ClearMedias, which every InstantiateMedias call runs first.
    /// </summary>
    private List<MediaElementAnnotation> _medias;

    #endregion

    #region Methods

    #region Public

    /// <summary>
    /// Passing linkedGameObject twice ties both line ends to the same object.
    /// </summary>
    public void Init(GameObject linkedGameObject, Vector3 startLinePosition, Vector3 endLinePosition, string TextMessage, bool isTextId = false, Color? backgroundColor = null)
    {
        Init(linkedGameObject, startLinePosition, linkedGameObject, endLinePosition, TextMessage, isTextId, backgroundColor);

    }
    /// <summary>
    /// Matches on media._id and keeps the order of medias; every element gets index -1.
    /// </summary>
    public void InstantiateMedias(List<ModelScenePOIMedia> medias, List<string> linkedMedia)
    {
        ClearMedias();
        foreach (ModelScenePOIMedia media in medias)
        {
            if (linkedMedia.Contains(media._id))
            {
                MediaElementAnnotation med = Instantiate(_mediaPrefab, _mediaContainer.transform).GetComponent<MediaElementAnnotation>();
                med.InitMedia(-1, media._id, media._name, media._contentType, GetTextColorWithBackgroundLuminosity(), false, false);
                _medias.Add(med);
            }
        }
    }
    /// <summary>
    /// Matches on m_name. Media types other than the three listed leave the content type empty. i
    /// counts every marker, matched or not, so each index is the position in the full list: if only
    /// the third marker is linked, its element gets 2.
    /// </summary>
    public void InstantiateMedias(List<ModelSceneMediaMarker> medias, List<string> linkedMedia)
    {
        ClearMedias();
        if (medias != null)
        {
            int i = 0;
            foreach (ModelSceneMediaMarker media in medias)
            {
                if (linkedMedia.Contains(media.m_name))
                {
                    string contenttype = "";
                    switch (media.m_type)
                    {
                        case ModelSceneMediaMarker.MediaType.Picture:
                            contenttype = "image/png";
                            break;
                        case ModelSceneMediaMarker.MediaType.Movie:
                            contenttype = "video/mp4";
                            break;
                        case ModelSceneMediaMarker.MediaType.Document:
                            contenttype = "application/pdf";
                            break;
                    }
                    MediaElementAnnotation med = Instantiate(_mediaPrefab, _mediaContainer.transform).GetComponent<MediaElementAnnotation>();
                    med.InitMedia(i, media.m_name, media.m_realname, contenttype, GetTextColorWithBackgroundLuminosity(), false, false);
                    _medias.Add(med);
                }
                ++i;
            }
        }
    }

    #endregion

    #region Non Public

    /// <summary>
    /// The list is always replaced by a new empty one, which also creates it on first use.
    /// </summary>
    private void ClearMedias()
    {
        if (_medias != null && _medias.Count > 0)
        {
            foreach (MediaElementAnnotation media in _medias)
            {
                Destroy(media.gameObject);
            }
            _medias.Clear();
        }
        _medias = new List<MediaElementAnnotation>();
    }

    /// <summary>
    /// customSize is ignored. The width passed is the widest media plus 15, which is 14 when there
    /// are no medias, since GetMaxSizeMedias then returns -1. Each call also re-runs the
    /// intersection probe and the registration.
    /// </summary>
    protected override void SetSizeCanvas(float customSize=0f)
    {
        base.SetSizeCanvas(GetMaxSizeMedias() + 15f);
        CreatePointIntersection();
        
        CommonCallbacks.SubscribeActionReturnAnnotationSize(GetDistanceMaxBetweenModelLimitAndAnnotation, true, true);
    }

    /// <summary>
    /// Returns -1 when there are no medias.
    /// </summary>
    private float GetMaxSizeMedias()
    {
        float maxSize = -1;

        if (_medias != null && _medias.Count > 0)
        {
            float currentMaxSize = -1;
            foreach (MediaElementAnnotation media in _medias)
            {
                currentMaxSize = media.GetWidth();

                maxSize = maxSize < currentMaxSize ? currentMaxSize : maxSize;
            }
        }

        return maxSize;
    }

    /// <summary>
    /// Entry is reported only while the panel is visible; exit clears the editor flag whatever the
    /// visibility.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (IsVisible)
        {
            if (AbstractControler.IsEditorMode)
            {
                ViewEditor.Instance.SetInsideAnnotation(true);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (AbstractControler.IsEditorMode && ViewEditor.Instance.IsInsideAnnotation)
        {
            ViewEditor.Instance.SetInsideAnnotation(false);
        }
    }

    protected override void InitVR()
    {
        base.InitVR();
    }

    /// <summary>
    /// The line renderer's positions are set as local positions of spheres parented to this panel.
    /// The spheres are then unparented, keeping their world positions, which gives the line ends in
    /// world space. Only crossings between those ends count, measured to the end point, and both
    /// spheres are destroyed afterwards.
    /// </summary>
    private void CreatePointIntersection()
    {
        var startDistanceObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        startDistanceObject.name = "AnnotationSphereDistance";
        startDistanceObject.transform.SetParent(this.gameObject.transform);
        startDistanceObject.transform.localPosition = _lineRenderer.GetPosition(0);
        startDistanceObject.transform.localScale = Vector3.one * 0.1f;
        startDistanceObject.transform.SetParent(null);

        var endDistanceObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        endDistanceObject.name = "AnnotationSphereDistance";
        endDistanceObject.transform.SetParent(this.gameObject.transform);
        endDistanceObject.transform.localPosition = _lineRenderer.GetPosition(1);
        endDistanceObject.transform.localScale = Vector3.one * 0.1f;
        endDistanceObject.transform.SetParent(null);
        
        var listIntersection = AbstractControler.AbstractInstance.GetCurrentModelLimits().GetAllIntersectionWithAllBlueprintFacesOfParallelepipedWithLine(startDistanceObject.transform.position, endDistanceObject.transform.position);
        foreach (var intersectionPoint in listIntersection)
        {
            if (Utils.IsPointBetween(startDistanceObject.transform.position, endDistanceObject.transform.position, intersectionPoint))
            {
                var current = Vector3.Distance(intersectionPoint, endDistanceObject.transform.position);
                if (current > _distanceMaxModelLimitAnnoation)
                {
                    _distanceMaxModelLimitAnnoation = current;
                }
            }
        }

        Destroy(startDistanceObject);
        Destroy(endDistanceObject);
    }

    public float GetDistanceMaxBetweenModelLimitAndAnnotation()
    {
        return _distanceMaxModelLimitAnnoation;
    }

    public void OnDestroy()
    {
        CommonCallbacks.SubscribeActionReturnAnnotationSize(null, false, true);
    }
    #endregion

    #endregion
}
