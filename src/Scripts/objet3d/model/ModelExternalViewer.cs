/*
 * Loads, edits and saves one model scene (m_scene) for the external viewer, created on demand as a
 * singleton component. Loading asks the GltfCommunicator for the stored text of a document id,
 * strips its JSON wrapper, unescapes it and deserializes it, or builds a default state when
 * nothing is stored, then starts the 3D scene. After loading, the class manages the scene's
 * ordered list of pages (POIs) and the current page's camera positions, animations, transform
 * setters, light and thumbnail. Camera selection is shared through the static
 * ModelSceneCamera.m_cameraPositionIndex. Saving copies the scene, cleans the copy, serializes it
 * to XML and sends it back through the same communicator.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class ModelExternalViewer : AbstractModel
{
    /// <summary>
    /// Holds the single component created lazily by Instance; ResetAll clears the scene data but
    /// leaves this reference set.
    /// </summary>
    protected static ModelExternalViewer instance;

    /// <summary>
    /// Returns null, after logging an error, whenever the application is not in external viewer
    /// mode. Otherwise the first call creates a GameObject, adds this component and runs
    /// InitInstance once, and later calls return that same component.
    /// </summary>
    public static ModelExternalViewer Instance
    {
        get
        {
            if (!AbstractControler.IsExternalViewerMode)
            {
                Debug.LogError("Pas d'appel du ModelPreview quand on est en mode step editor ou model viewer !");
                return null;
            }

            if (instance == null)
            {
                GameObject gameObject = new GameObject("ModelExternalViewer");
                instance = gameObject.AddComponent<ModelExternalViewer>();
                instance.InitInstance();
            }
            return instance;
        }
    }
    /// <summary>
    /// Shows the loading screen and gives the id to the communicator before starting the fetch for
    /// that id.
    /// </summary>
    public void LoadDatasAndModelSceneFromModelId(string id)
    {

        AbstractView.AbstractInstance.ShowLoadingScreen("");
        ResourcesManager.GltfCommunicator.SetDownloadId(id);
        LoadSceneFromDatakitServer(id);
    }

    public void LoadSceneFromDatakitServer(string id)
    {
        // The failure callback logs and shows a localized error popup. The success callback
        // receives the raw response text and turns it into m_scene before 3D initialization.
        ResourcesManager.GltfCommunicator.GetDatasForDocumentId(new Callback(() => { Debug.LogError("Datas from datakit for model error"); AbstractView.AbstractInstance.ShowOnlyMessagePopup("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedMissingFile", false); }), new Callback<string>((string data) =>
        {
            // An exact match with the null-value response means nothing is stored for this id. Any
            // other response, even one differing only in spacing, goes to the decoding branch.
            if (data.Equals("{\"value\":null}"))
            {
                Debug.Log("no data, we create a new default state ");
                this.CreateNewDefaultState(id);
            }
            else
            {
                Debug.Log("remove added characters at the beginning and at the end of the received string ");
                // The prefix is 10 characters long. For the response {"value":"abc"} (15
                // characters), removing 10 leaves abc"} (5 characters). Removing from index 5-2=3
                // then drops the closing quote and brace, leaving abc.
                string dataValue = "{\"value\":\"";
                data = data.Remove(0, dataValue.Length);
                int indexEndDataValue = data.Length - 2;
                data = data.Remove(indexEndDataValue);

                // Unescape runs first to turn escapes such as \" and \n back into characters.
                // HtmlDecode then turns entities such as &lt; back into markup, restoring the XML
                // text.
                data = System.Text.RegularExpressions.Regex.Unescape(data);
                data = WebUtility.HtmlDecode(data);

                m_scene = ModelScene.ManualLoadFromText(data);

                // A null result means deserialization failed, so the scene falls back to a default
                // state for the same id.
                if (m_scene == null)
                {
                    UnityEngine.Debug.LogError("Unable to deserialize Model scene !");
                    this.CreateNewDefaultState(id);
                }
            }
            // Runs on every success path, whichever branch filled m_scene, and applies the default
            // state to the 3D objects.
            m_scene.Init3DWithDefaultStateApply(true);
        }), "");
    }

    /// <summary>
    /// The special-character check runs on the live scene. CleanBeforeSend is applied to a new
    /// ModelScene built from it, not to m_scene itself. Only failure has a callback, which logs;
    /// success passes null.
    /// </summary>
    public void SendSerializedSceneOnDatakitServer()
    {
        CaracterSpecialCheck(m_scene);
        ModelScene sceneCleanForSave = new ModelScene(m_scene);
        sceneCleanForSave.CleanBeforeSend();

        ResourcesManager.GltfCommunicator.SendDatas(sceneCleanForSave.SerializeXML(), new Callback(() => { Debug.LogError("Datas send error"); }),null, "");
    }

    /// <summary>
    /// Makes sure at least one page exists before Init. On an empty list, AddNewPoi also gives that
    /// first page its default camera position. Animations and unit measure are set up only after
    /// Init.
    /// </summary>
    public void InitScene()
    {
        if (m_scene.m_poisModel.Count == 0)
        {
            AddNewPoi();
        }
        
        m_scene.Init(_sequenceName, false, false);
        m_scene.InitAnims();
        CheckUnitMeasure();
    }

    public void InitScene3DObjectsList()
    {
        FillObject3DList();
    }

    /// <summary>
    /// The true flag is passed when loading the default state's 3D data, false when loading the
    /// current page's in the next method.
    /// </summary>
    public void InitObject3DElementsParametersWithDefaultState()
    {
        this._scene3d.LoadPOIState(m_scene.m_defaultStateModel.m_scene3DModel, true);
    }

    public void InitObject3DElementsParametersWithCurrentPOI()
    {
        this._scene3d.LoadPOIState(m_scene.CurrentPOI.m_scene3DModel,false);
    }
    
    /// <summary>
    /// Renaming only changes m_id, the same field used as the page's display name in
    /// GetAllPOINames.
    /// </summary>
    public void UpdateNameCurrentPoi(string name)
    {
        m_scene.CurrentPOI.m_id = name;
    }

    /// <summary>
    /// Each new page is built from the default state, not from the current page. Its name is the
    /// localized page word plus the count before adding plus one; with two pages, the new one is
    /// named "&lt;Page&gt; 3".
    /// </summary>
    public void AddNewPoi()
    {
        ModelScenePOI newPoi = new ModelScenePOI(m_scene.m_defaultStateModel);
        newPoi.m_id = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Page") + " " + (m_scene.m_poisModel.Count + 1).ToString();
        m_scene.m_poisModel.Add(newPoi);

        // Only the first page ever added to an empty list gets the default camera position here.
        if (m_scene.m_poisModel.Count == 1)
        {
            Debug.Log("Add camera add new poi");
            SetDefaultCamera(newPoi);
        }
    }

    /// <summary>
    /// Copies the current page and appends the copy at the end of the list. The name number is the
    /// count before adding, so with three pages the copy gets "&lt;Snapshot&gt; 3".
    /// </summary>
    public void DuplicateCurrentPoi(bool withNewThumbnail = false, bool forceRestoreCurrent = false)
    {
        ModelScenePOI newPoi = new ModelScenePOI(m_scene.CurrentPOI);
        newPoi.m_id = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Snapshot") + " " + GetNumberPOI().ToString();

        // The thumbnail is captured from the screen at the current render size before any restore
        // below, so it shows the state being duplicated.
        if (withNewThumbnail)
        {
            newPoi.m_scene3DModel.m_thumbnail = Utils.ParseArrayByteToString(Utils.GetScreenshot(
       (int)ViewExternalViewer.Instance.CalculCurrentWidthCameraRender(),
       (int)ViewExternalViewer.Instance.CalculCurrentHeightCameraRender(), "thumbnail"));

            Debug.Log("newPOI.m_scene3DModel.m_thumbnail " + newPoi.m_scene3DModel.m_thumbnail);
        }


        // The copy already exists at this point, so restoring the current page from its backup
        // does not change what was duplicated.
        if (forceRestoreCurrent)
        {
            RestoreCurrentPOIKillAnimationOnly();
        }

        m_scene.m_poisModel.Add(newPoi);
    }
    
    /// <summary>
    /// Removes a page and then selects a neighbour. When the current page is deleted, its
    /// animations and clip plane are undone first so they do not stay on screen, and an empty list
    /// gets a fresh page.
    /// </summary>
    public void DeletePoi(int poiIndex)
    {
        bool deleteCurrentPoi = (Scene.GetCurrentPOIindex() == poiIndex);
        Debug.Log("deleteCurrentPoi " + deleteCurrentPoi);
        Debug.Log(" Scene.GetCurrentPOIindex() " + Scene.GetCurrentPOIindex());

        if (deleteCurrentPoi)
        {
            // on met à jour la page pour enlever les animations
            RevertCurrentPoi();
            m_scene.m_poisModel.RemoveAt(poiIndex);

            if (Scene.m_poisModel.Count == 0)
            {
                AddNewPoi();
            }

        }
        else
        {
            m_scene.m_poisModel.RemoveAt(poiIndex);
        }


        // The deleted index is clamped into the remaining range. Deleting index 3 of four pages
        // leaves three, clamp(3,0,2)=2. Deleting index 1 of four keeps 1, which now points at the
        // former index 2.
        int indexSelectedPoi = poiIndex;
        Debug.Log(" poiIndex " + poiIndex);
        indexSelectedPoi = Mathf.Clamp(indexSelectedPoi, 0, m_scene.m_poisModel.Count - 1);
        Debug.Log(" newPoiOndex " + indexSelectedPoi);


        // When the selection equals the stored current index, ChangePOIWithId is called with true,
        // so that page is applied even though the index did not change. Otherwise the second
        // argument is true only if the deleted page was the current one.
        if (Scene.GetCurrentPOIindex() == indexSelectedPoi)
        {
            ChangePOIWithId(indexSelectedPoi, true);
        }
        else
        {
            ChangePOIWithId(indexSelectedPoi, deleteCurrentPoi);
        }
    }
    
    /// <summary>
    /// Saves the current page's state as the backup that RestoreCurrentPoi and
    /// RestoreCurrentPOIKillAnimationOnly later load back.
    /// </summary>
    public void UpdateBackUpPoi()
    {
        this.m_scene.BackupCurrentPOI();
    }

    /// <summary>
    /// Opens the page at Count-1 and passes the camera, thumbnail and send flags through, with no
    /// end callback. An empty list gives index -1.
    /// </summary>
    public void OpenLastPoi(bool addDefaultCamera = false, bool addThumbnail =false, bool forceSendData=false)
    {

        Debug.Log("Scene.m_poisModel.Count - 1 " + (Scene.m_poisModel.Count - 1));
        this.m_scene.SetPOI(Scene.m_poisModel.Count - 1, false, addDefaultCamera, addThumbnail, forceSendData, null);
    }

    public List<string> GetAllPOINames()
    {
        List<string> names = new List<string>();

        foreach (ModelScenePOI poi in Scene.m_poisModel)
        {
            names.Add(poi.m_id);
        }

        return names;
    }

    public int GetNumberPOI()
    {
        return Scene.m_poisModel.Count;
    }

    /// <summary>
    /// Pairs each page name with its thumbnail sprite, in list order.
    /// </summary>
    public List<Tuple<string, Sprite>> GetAllPOIThumbnailAndName()
    {
        List<Tuple<string, Sprite>> tuples = new List<Tuple<string, Sprite>>();

        foreach (ModelScenePOI poi in Scene.m_poisModel)
        {
            tuples.Add(new Tuple<string, Sprite>(poi.m_id, poi.m_scene3DModel.GetThumbnailCurrentPOI()));
        }

        return tuples;
    }

    /// <summary>
    /// Only reorders the list. The current index is updated separately through
    /// UpdateCurrentIndexInstant.
    /// </summary>
    public void UpdatePlacementInstantInList(int oldIndex, int newIndex)
    {
        Utils.MoveItemInList<ModelScenePOI>(Scene.m_poisModel, oldIndex, newIndex);
    }

    public void UpdateCurrentIndexInstant(int index)
    {
        Scene.UpdateCurrentIndex(index);
    }

    /// <summary>
    /// Kills the current page's animations, turns off the global CLIP_PLANE shader keyword and
    /// resets the assembly without a page update. CLIP_TWO_PLANES is left as it is here.
    /// </summary>
    public void RevertCurrentPoi()
    {
        this.m_scene.KillAnimationsCurrentPoi();
        Shader.DisableKeyword("CLIP_PLANE");

        ControlerExternalViewer.Instance.ResetAssemblyNoPOIUpdate();

    }

    /// <summary>
    /// Unlike RevertCurrentPoi, deletes the animations, turns off both clip keywords and forwards
    /// isRulerStop to the assembly reset.
    /// </summary>
    public void DestroyAnimationCurrentPOI(bool isRulerStop = true)
    {
        this.m_scene.DeleteAnimationsCurrentPoi();
        Shader.DisableKeyword("CLIP_PLANE");
        Shader.DisableKeyword("CLIP_TWO_PLANES");

        ControlerExternalViewer.Instance.ResetAssemblyNoPOIUpdateWithParam(isRulerStop);
    }

    /// <summary>
    /// Order matters: the displayed effects are undone first, then the page data is reloaded from
    /// its backup, then the same index is applied again with true. endCallback is forwarded to
    /// ChangePOIWithId.
    /// </summary>
    public void RestoreCurrentPoi(Callback endCallback=null)
    {
        RevertCurrentPoi();
        this.m_scene.RestoreCurrentPOIFromBackUp();
        ChangePOIWithId(GetCurrentPOIindex(),true, endCallback);
    }

    /// <summary>
    /// Same restore as RestoreCurrentPoi but only kills animations, leaving the shader keywords and
    /// the assembly reset untouched.
    /// </summary>
    public void RestoreCurrentPOIKillAnimationOnly()
    {
        m_scene.KillAnimationsCurrentPoi();
        m_scene.RestoreCurrentPOIFromBackUp();
        ChangePOIWithId(GetCurrentPOIindex(),true);
    }

    /// <summary>
    /// Pushes exploded and cross-section values into the tool panels without firing change
    /// notifications. When several animations of one kind exist, the last one in the list sets the
    /// panel.
    /// </summary>
    public void UpdateToolPanelWithCurrentModelPOIValue(ModelScenePOI currentPoi)
    {
        //Update tool panel whith animations values
        bool specialExplodedCase = false;
        bool specialCrossSectionCase = false;

        foreach (ModelScene3DAnimation currentPoiAnim in currentPoi.m_scene3DModel.m_animations)
        {
            if (currentPoiAnim is ModelScene3DExplodedViewAnimation)
            {
                ViewExternalViewer.Instance.UpdateExplodedToolValueOnly(((ModelScene3DExplodedViewAnimation)currentPoiAnim).m_distance, ((ModelScene3DExplodedViewAnimation)currentPoiAnim).m_levelImpacted, ((ModelScene3DExplodedViewAnimation)currentPoiAnim).m_levelImpacted.ToString());
                specialExplodedCase = true;
            }

            if (currentPoiAnim is ModelScene3DCrossSectionAnimation )
            {
                ViewExternalViewer.Instance.UpdateValueCrossSectionPanelPart_1_WithoutNotify(((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_selectedPlan, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_isInversed, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_moveSection, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_orientationX, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_orientationY);
                ViewExternalViewer.Instance.UpdateValueCrossSectionPanelPart_2_WithoutNotify(((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_selectedPlan2, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_isInversed2, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_moveSection2, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_orientationX2, ((ModelScene3DCrossSectionAnimation)currentPoiAnim).m_orientationY2);
                specialCrossSectionCase = true;
   
            }
        }

        // A kind with no animation on this page falls back to the page's stored default values, so
        // the panel never keeps values from another page.
        if (!specialExplodedCase)
        {
            ViewExternalViewer.Instance.UpdateExplodedToolValueOnly(currentPoi.m_scene3DModel.m_default_value_exploded_animation.m_distance, currentPoi.m_scene3DModel.m_default_value_exploded_animation.m_levelImpacted, currentPoi.m_scene3DModel.m_default_value_exploded_animation.m_levelImpacted.ToString());
        }

        if (!specialCrossSectionCase)
        {
            ViewExternalViewer.Instance.UpdateValueCrossSectionPanelPart_1_WithoutNotify(currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_selectedPlan, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_isInversed, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_moveSection, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_orientationX, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_orientationY);
            ViewExternalViewer.Instance.UpdateValueCrossSectionPanelPart_2_WithoutNotify(currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_selectedPlan2, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_isInversed2, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_moveSection2, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_orientationX2, currentPoi.m_scene3DModel.m_default_value_cross_section_animation.m_orientationY2);
            specialCrossSectionCase = true;
        }

    }

    #region Cameras Positions

    /// <summary>
    /// Captures the live camera as a new position on the current page and selects it. The id is the
    /// count before adding, so with two positions the new id is "2". A missing list is created
    /// first.
    /// </summary>
    public void AddNewCameraPositionInCurrentPOI()
    {
        Debug.Log("Add new camera");
        ModelSceneCameraPosition newCameraPosition = new ModelSceneCameraPosition();

        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions == null)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions = new List<ModelSceneCameraPosition>();
        }

        newCameraPosition.m_id = m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count.ToString();
        newCameraPosition.m_lId = "None";

        newCameraPosition.m_cameraPosition = CameraManager.Instance.GetCamRelativePos();
        newCameraPosition.m_cameraZoom = CameraManager.Instance.GetCamRelativeZoom();
        newCameraPosition.m_ratio = Camera.main.aspect;
        newCameraPosition.m_targetPosition = CameraManager.Instance.GetTgtPos();

        m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Add(newCameraPosition);

        // The selection index is static on ModelSceneCamera, so it is shared by all pages, not
        // stored per page.
        ModelSceneCamera.m_cameraPositionIndex = m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count - 1;
    }

    /// <summary>
    /// Moves the selection by a relative step; from index 2, toAdd -1 selects 1. Out-of-range
    /// targets only log a warning and keep the current selection.
    /// </summary>
    public void SelectCameraPositionWithAddingInCurrentPOI(int toAdd)
    {
        int camIndex = ModelSceneCamera.m_cameraPositionIndex + toAdd;

        if (camIndex >= 0 && camIndex < m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count)
        {
            SelectCameraPositionWithIndexInCurrentPOI(camIndex);
        }
        else
        {
            Debug.LogWarning("Warning, try to open a camera positions with out of range index");
        }
    }

    public void SelectCameraPositionWithIndexInCurrentPOI(int indexCamera)
    {
        // When the list exists and the index is below its count, the shared selection is set
        // before CameraManager moves to that point of view.
        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > indexCamera)
        {
            ModelSceneCamera.m_cameraPositionIndex = indexCamera;
            CameraManager.Instance.SetPOV(indexCamera, true);
        }
        else
        {
            Debug.LogWarning("indexCamera out of range, please check !");
        }
    }

    /// <summary>
    /// After removal, the shared selection is shifted so it still points at a valid entry. With
    /// three positions and selection 2, removing 0 gives 1, and removing 2 makes it equal the new
    /// count 2, so it also becomes 1. Removing the only position at selection 0 leaves -1.
    /// </summary>
    public void RemoveCameraPositionWithIndexInCurrentPOI(int indexCamera)
    {
        if (m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > indexCamera)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.RemoveAt(indexCamera);

            if (ModelSceneCamera.m_cameraPositionIndex > indexCamera || ModelSceneCamera.m_cameraPositionIndex == m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count)
            {
                ModelSceneCamera.m_cameraPositionIndex--;
            }
        }
        else
        {
            Debug.LogWarning("indexCamera out of range, please check !");
        }
    }

    /// <summary>
    /// Writes the live camera position and target into the selected position. With no valid
    /// selection and forceCreateCam set, a new position is added; that sets the selection to it, so
    /// the update below targets it.
    /// </summary>
    public void UpdateCurrentCameraPositionInCurrentPOI(bool forceCreateCam=false)
    {
        if (ModelSceneCamera.m_cameraPositionIndex > -1 && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > ModelSceneCamera.m_cameraPositionIndex)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[ModelSceneCamera.m_cameraPositionIndex].UpdateWithCameraCurrentPositionAndTarget();
        }
        else
        {
            if (forceCreateCam)
            {
                Debug.LogWarning("The current poi don't have cam so we force to make one !");
                AddNewCameraPositionInCurrentPOI();
                m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[ModelSceneCamera.m_cameraPositionIndex].UpdateWithCameraCurrentPositionAndTarget();
            }
            else
            {
                Debug.LogWarning("indexCamera out of range, please check !");
            }
        }
    }

    /// <summary>
    /// Same selection check as above, but stores the camera's field of view and projection type
    /// instead of its position.
    /// </summary>
    public void UpdateCurrentCameraFovInCurrentPOI()
    {
        if (ModelSceneCamera.m_cameraPositionIndex > -1 && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions != null && m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions.Count > ModelSceneCamera.m_cameraPositionIndex)
        {
            m_scene.CurrentPOI.m_sceneCameraModel.m_cameraPositions[ModelSceneCamera.m_cameraPositionIndex].UpdateWithCameraCurrentFovAndProjectionType();
        }
        else
        {
            Debug.LogWarning("indexCamera out of range, please check !");
        }
    }

    /// <summary>
    /// Replaces the current page's camera with a new ModelSceneCamera built from the default
    /// state's camera, then applies it to CameraManager with false.
    /// </summary>
    public void ResetCameraCurrentPoi()
    {
        Scene.CurrentPOI.m_sceneCameraModel = new ModelSceneCamera(Scene.m_defaultStateModel.m_sceneCameraModel);
        CameraManager.Instance.SetModelSceneCamera(Scene.CurrentPOI.m_sceneCameraModel, false);
    }

    public ModelSceneCamera GetModelCameraInCurrentPoi()
    {
       return Scene.CurrentPOI.m_sceneCameraModel;
    }


    #endregion

    /// <summary>
    /// Applies the page's camera to CameraManager first, so the zoom and target read below come
    /// from that camera. The position itself is fixed at (0,45,0). Appending the position also
    /// moves the shared selection onto it.
    /// </summary>
    public void SetDefaultCamera(ModelScenePOI msPOI)
    {
        Debug.Log("Add default camera");
        ModelSceneCameraPosition defaultCamPos = new ModelSceneCameraPosition();

        if (msPOI.m_sceneCameraModel.m_cameraPositions == null)
        {
            msPOI.m_sceneCameraModel.m_cameraPositions = new List<ModelSceneCameraPosition>();
        }

        CameraManager.Instance.SetModelSceneCamera(msPOI.m_sceneCameraModel, false);

        defaultCamPos.m_id = msPOI.m_sceneCameraModel.m_cameraPositions.Count.ToString();
        defaultCamPos.m_lId = "None";

        defaultCamPos.m_cameraPosition = new Vector3(0, 45, 0);
        defaultCamPos.m_cameraZoom = CameraManager.Instance.GetCamRelativeZoom();
        defaultCamPos.m_ratio = Camera.main.aspect;
        defaultCamPos.m_targetPosition = CameraManager.Instance.GetTgtPos();

        msPOI.m_sceneCameraModel.m_cameraPositions.Add(defaultCamPos);

        ModelSceneCamera.m_cameraPositionIndex = msPOI.m_sceneCameraModel.m_cameraPositions.Count - 1;
    }

    #region Animations

    /// <summary>
    /// Appends the animation with index -1 and then plays to the end only the animations of its
    /// type, not the whole page.
    /// </summary>
    public void AddAnimationAndPlayCurrentPoi(ModelScene3DAnimation animToAdd, bool playCurrentAnimations=true)
    {

        AnimationType animType = GetAnimationTypeFromModelScene3DAnimation(animToAdd);

        m_scene.CurrentPOI.m_scene3DModel.AddAnimationsToCurrentAnimations(new List<ModelScene3DAnimation>() { animToAdd }, -1);

        if (playCurrentAnimations)
        {
            PlayToEndAllAnimationsOfTypeinCurrentPoi(animType);
        }
    }

    public void PlayToEndAllAnimationsOfTypeinCurrentPoi(AnimationType type)
    {
        m_scene.CurrentPOI.m_scene3DModel.PlayToEndAllAnimationsOfType(type);
    }

    /// <summary>
    /// With existing animations on the page, the animations of the same type are optionally
    /// reversed before the replacement. A page with none simply gets the animation appended.
    /// Playing again covers only that type.
    /// </summary>
    public void ReplaceAndPlayExistingAnimationInCurrentPoi(ModelScene3DAnimation animToReplaceWith, bool revertCurrentAnimations = true, bool playCurrentAnimations = true)
    {
        AnimationType newAnimationType= GetAnimationTypeFromModelScene3DAnimation(animToReplaceWith);

        if (m_scene.HasCurrentPoiAnimations())
        {
            if (revertCurrentAnimations)
            {
                ReverseAllAnimationsOfTypeInCurrentPoi(newAnimationType);
            }

            m_scene.CurrentPOI.m_scene3DModel.ReplaceExistingAnimation(animToReplaceWith);
        }
        else
        {
            m_scene.CurrentPOI.m_scene3DModel.AddAnimationsToCurrentAnimations(new List<ModelScene3DAnimation>() { animToReplaceWith }, -1);
        }

        if (playCurrentAnimations)
        {
            PlayToEndAllAnimationsOfTypeinCurrentPoi(newAnimationType);
        }
    }

    /// <summary>
    /// Removes the animation of the same type at the given index, reverting as asked but never
    /// playing in between, then adds the new one at that index. Animations are played only once, at
    /// the end.
    /// </summary>
    public void ReplaceAtIndexAndPlayExistingAnimationInCurrentPage(ModelScene3DAnimation animToReplaceWith, int indexAnimationToReplace, bool revertCurrentAnimations = true, bool playCurrentAnimations = true)
    {
        AnimationType newAnimationType = GetAnimationTypeFromModelScene3DAnimation(animToReplaceWith);

        RemoveAnimationOfTypeWithIndexInCurrentPoi(newAnimationType, indexAnimationToReplace, revertCurrentAnimations, false);
        m_scene.CurrentPOI.m_scene3DModel.AddAnimationsToCurrentAnimations(new List<ModelScene3DAnimation>() { animToReplaceWith }, indexAnimationToReplace);

        if (playCurrentAnimations)
        {
            PlayToEndAllAnimationsOfTypeinCurrentPoi(newAnimationType);
        }
    }

    /// <summary>
    /// The index counts only animations of the given type, not the whole list; with two such
    /// animations [a,b], index 1 removes b. An index past that count logs an error and changes
    /// nothing.
    /// </summary>
    public void RemoveAnimationOfTypeWithIndexInCurrentPoi(AnimationType type, int indexAnimToRemove, bool revertCurrentAnimations = true, bool playCurrentAnimations = true)
    {
        if (m_scene.HasCurrentPoiAnimations())
        {
            List<ModelScene3DAnimation> animRevert = GetAllAnimationsOfTypeInCurrentPoi(type);

            if (animRevert.Count > indexAnimToRemove)
            {
                if (m_scene.HasCurrentPoiAnimations())
                {
                    if (revertCurrentAnimations)
                    {
                        ReverseAllAnimationsOfTypeInCurrentPoi(type);
                    }

                    m_scene.CurrentPOI.m_scene3DModel.RemoveAnimation(animRevert[indexAnimToRemove]);
                }

                if (playCurrentAnimations)
                {
                    PlayToEndAllAnimationsOfTypeinCurrentPoi(type);
                }
            }
            else
            {
                Debug.LogError("Try to remove an animation of type " + type.ToString() + " index = " + indexAnimToRemove + " bu it exists only " + animRevert.Count + " anims of this type in current POI");
            }

        }
    }

    /// <summary>
    /// Exploded animations are replayed even when nothing was removed or the page had no
    /// animations, following the existing comment about the two panel parts.
    /// </summary>
    public void RemoveAllAnimationsOfTypeInCurrentPoi(AnimationType type, bool revertCurrentAnimations=true)
    {
        if (m_scene.HasCurrentPoiAnimations())
        {
            if (revertCurrentAnimations)
            {
                ReverseAllAnimationsOfTypeInCurrentPoi(type);
            }

            m_scene.CurrentPOI.m_scene3DModel.RemoveAllAnimationsOfType(type);
        }

        //if exploded specialcase : case of two panels part but never ran one
        if(type == AnimationType.Exploded)
        {
            PlayToEndAllAnimationsOfTypeinCurrentPoi(type);
        }

    }

    public void RemoveAllAnimationsInCurrentPoi()
    {
        if (m_scene.HasCurrentPoiAnimations())
        {
            m_scene.CurrentPOI.m_scene3DModel.RemoveAllAnimations();
        }
    }

    /// <summary>
    /// Returns an empty new list when the page has no animations, so callers can test Count without
    /// a null check.
    /// </summary>
    public List<ModelScene3DAnimation> GetAllAnimationsOfTypeInCurrentPoi(AnimationType type)
    {
        if (m_scene.HasCurrentPoiAnimations())
        {
            return m_scene.GetAllAnimationsOfTypeInCurrentPoi(type);
        }
        else
        {
            return new List<ModelScene3DAnimation>();
        }
    }

    public bool ExistsAnimationsOfTypeInCurrentPoi(AnimationType type)
    {
       return  m_scene.HasCurrentPoiAnimations() && m_scene.ExistsAnimationsOfTypeInCurrentPoi(type);
    }

    public void ReverseAllAnimationsOfTypeInCurrentPoi(AnimationType type)
    {
        if (m_scene.HasCurrentPoiAnimations())
        {
            m_scene.CurrentPOI.m_scene3DModel.ReverseAllAnimationsOfType(type);
        }
    }

    #endregion


    /// <summary>
    /// Uses exact type matches, so a subclass of any listed type maps to None. Basic animations are
    /// split by property: visibility gives Alpha, color gives BlinkColor, and any other property
    /// gives None.
    /// </summary>
    private AnimationType GetAnimationTypeFromModelScene3DAnimation(ModelScene3DAnimation anim)
    {
        if (anim.GetType() == typeof(ModelScene3DAnnotationAnimation))
        {
            return AnimationType.Annotation;
        }

        if (anim.GetType() == typeof(ModelScene3DCrossSectionAnimation))
        {
            return AnimationType.CrossSection;
        }

        if (anim.GetType() == typeof(ModelScene3DExplodedViewAnimation))
        {
            return AnimationType.Exploded;
        }

        if (anim.GetType() == typeof(ModelScene3DRulerAnimation))
        {
            return AnimationType.Ruler;
        }

        if (anim.GetType() == typeof(ModelScene3DMaterialAnimation))
        {
            return AnimationType.Material;
        }

        if (anim.GetType() == typeof(ModelScene3DBasicAnimation) && ((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.visibility)
        {
            return AnimationType.Alpha;
        }

        if (anim.GetType() == typeof(ModelScene3DBasicAnimation) && ((ModelScene3DBasicAnimation)anim).m_property == ModelScene3DBasicAnimation.BasicAnimProperty.color)
        {
            return AnimationType.BlinkColor;
        }

        return AnimationType.None;
    }

    /// <summary>
    /// Looks only at the first animation of the page. The checks use "is", so derived types match
    /// too, and the first matching branch wins. An empty list or an unlisted type returns 0.
    /// </summary>
    public int GetFirstAnimationTypeFindInPOI(ModelScenePOI currentPoi)
    {
        //Find first animation type return and change tool panel
        if (currentPoi.m_scene3DModel.m_animations.Count > 0)
        {
            ModelScene3DAnimation animFind = currentPoi.m_scene3DModel.m_animations[0];

            if(animFind is ModelScene3DAnnotationAnimation)
            {
                return 4;
            }
            else if (animFind is ModelScene3DRulerAnimation)
            {
                return 3;
            }
            else if (animFind is ModelScene3DCrossSectionAnimation)
            {
                return 1;
            }
            else if (animFind is ModelScene3DExplodedViewAnimation)
            {
                return 2;
            }
            else if (animFind is ModelScene3DTranslateAnimation)
            {
                return 5;
            }
            return 0;
        }
        else
        {
            return 0;
        }
    }

    #region Transform setters

    /// <summary>
    /// Adds a transform setter for the object, or updates the existing one for it, on the current
    /// page.
    /// </summary>
    public void SaveTransformSetterForGameobject(GameObject gameobjectElement)
    {
        Scene.CurrentPOI.m_scene3DModel.AddOrUpdateTransformSettersForGameObject(gameobjectElement);
    }

    /// <summary>
    /// With exploded animations on the page, they are reversed, the object list reloads its element
    /// transforms, and the animations are replayed. This rebuilds the exploded view on the
    /// transforms left once the setters are gone.
    /// </summary>
    public void RemoveAllTransformSettersInCurrentPoi()
    {
        Scene.CurrentPOI.m_scene3DModel.RemoveAllTransformSetters();
        //if there is exploded animations we remove it and refreh object3dlist
        if (GetAllAnimationsOfTypeInCurrentPoi(AnimationType.Exploded).Count>0)
        {
            ReverseAllAnimationsOfTypeInCurrentPoi(AnimationType.Exploded);
            this.GetObject3DList().LoadBackElementTransform();            
            PlayToEndAllAnimationsOfTypeinCurrentPoi(AnimationType.Exploded);
        }
    }

    public void RemoveTransformSetterForIndexInCurrentPoi(int index)
    {
        // The object is looked up before the setter is removed, because the index refers to the
        // setter list. Its element is cast to Object3DElementExternalViewer to load back its
        // transform.
        ModelScene3DObject modelObject = Scene.CurrentPOI.m_scene3DModel.GetModelScene3DObjectForTransformSetterAtIndex(index);

        if(modelObject != null)
        {
            ((Object3DElementExternalViewer)_scene3d.GetModelOf(modelObject.GetGameObject())).LoadBackTransform();
        }
        else
        {
            UnityEngine.Debug.LogError("ModelScene3DObject not found for Transform setter at index " + index);
        }

        Scene.CurrentPOI.m_scene3DModel.RemoveTransformSettersAtIndexPosition(index);

        //if there is exploded animations we remove it and refreh object3dlist
        if (GetAllAnimationsOfTypeInCurrentPoi(AnimationType.Exploded).Count > 0)
        {
            ReverseAllAnimationsOfTypeInCurrentPoi(AnimationType.Exploded);
            this.GetObject3DList().LoadBackElementTransform();
            PlayToEndAllAnimationsOfTypeinCurrentPoi(AnimationType.Exploded);
        }
        
    }

    /// <summary>
    /// Returns a new list without GlobalTransformSetter entries, so callers see only per-object
    /// setters.
    /// </summary>
    public List<TransformSetter> GetAllTransfromSettersInCurrentPoi()
    {
        return m_scene.CurrentPOI.m_scene3DModel.m_transformSetters.FindAll(setter => !(setter is GlobalTransformSetter));
    }

    #endregion

    #region Modelscenes3Dobject
    /// <summary>
    /// Clears the current page's 3D objects except the temporary ones, as the called method's name
    /// states.
    /// </summary>
    public void ResetAllModelScene3DObjects()
    {
        this.Scene.CurrentPOI.m_scene3DModel.RemoveAllObjectsButTemporarySw();
    }
    /// <summary>
    /// Stores the given position, orientation and scale as the current page's assembly transform.
    /// </summary>
    public void SetTransformAssemblyInCurrentPOI(Vector3 position, Vector3 orientation, Vector3 scale)
    {
        Scene.CurrentPOI.m_scene3DModel.SetTransformAssembly(position, orientation, scale);
    }
    #endregion

    #region Lights

    public ModelScene3DLight GetModelLightInCurrentPoi()
    {
        // Returns the first light among the page's 3D sources, or null when none is a
        // ModelScene3DLight.
        return (ModelScene3DLight)Scene.CurrentPOI.m_scene3DModel.m_models3Dsources.Find(o => o is ModelScene3DLight);
    }

    #endregion

    #region Thumbnails
    public void UpdateThumbnailCurrentPOI()
    {
        // Captures the screen at the current render size and stores it on the current page as a
        // string.
        m_scene.CurrentPOI.m_scene3DModel.m_thumbnail = Utils.ParseArrayByteToString(Utils.GetScreenshot(
            (int)ViewExternalViewer.Instance.CalculCurrentWidthCameraRender(),
            (int)ViewExternalViewer.Instance.CalculCurrentHeightCameraRender(), "thumbnail"));
    }

    public Sprite GetThumbnailCurrentPOI()
    {
        return m_scene.CurrentPOI.m_scene3DModel.GetThumbnailCurrentPOI();
    }
    #endregion

    /// <summary>
    /// Stops coroutines first so none runs on a scene being cleared. Animations are killed only
    /// when a scene and current page exist, then the scene is cleared before the base reset.
    /// </summary>
    public override void ResetAll(bool isOnDestroy = false)
    {
        StopAllCoroutines();

        if (m_scene != null && m_scene.CurrentPOI != null)
        {
            m_scene.KillAnimationsCurrentPoi();
        }

        ResetScene();
        base.ResetAll(isOnDestroy);
    }
    /// <summary>
    /// Drops the scene and the shared default states. The camera is reset only when a root object
    /// named CameraManager is found.
    /// </summary>
    public void ResetScene()
    {
        m_scene = null;
        ModelScenePOI.ResetDefaultStates();

        if (GameObject.Find("/CameraManager") != null)
            CameraManager.Instance.ResetCamera();
    }

    /// <summary>
    /// Casts the current page's editor objects to the external viewer's subtype.
    /// </summary>
    public ModelScene3DExternalViewerInstantAnimationInfo GetCurrentEditorAnimationInfo()
    {
        return (ModelScene3DExternalViewerInstantAnimationInfo)m_scene.CurrentPOI.m_scene3DModel.m_Editorobjects;
    }

}

/// <summary>
/// Adds no members; it gives the external viewer its own type of editor step info, which
/// GetCurrentEditorAnimationInfo casts to.
/// </summary>
public class ModelScene3DExternalViewerInstantAnimationInfo: ModelScene3DEditorStepInfo
{
}

/// <summary>
/// Adds no members to its base animation group.
/// </summary>
public class ModelScene3DExternalViewerInstantAnimGroup : ModelScene3DEditorAnimGroup
{
}
