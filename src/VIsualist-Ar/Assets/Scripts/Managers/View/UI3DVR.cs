// The VR menus of the preview: the current step's medias (with an image viewer, the description, and videos/documents opened by the system), the list of steps, and the VR options (saved in PlayerPrefs, read back by VRManager).
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI3DVR : MonoBehaviour
{
    #region Fields
    [Header("Menus")]
    [SerializeField] private GameObject _menuMedias;
    [SerializeField] private GameObject _menuPois;
    [SerializeField] private GameObject _menuOptions;

    [Header("Medias")]
    [SerializeField] private Transform _mediaContainer;
    [SerializeField] private GameObject _mediaPrefab;
    [SerializeField] private Image _imageViewer;
    [SerializeField] private GameObject _fileViewer;
    [SerializeField] private TextMeshProUGUI _fileViewerName;
    [SerializeField] private LanguageText _descriptionViewer;

    [Header("Pois")]
    [SerializeField] private Transform _poiListContainer;
    [SerializeField] private GameObject _poiPrefab;

    [Header("Options")]
    [SerializeField] private Toggle _leftHandToggle;
    [SerializeField] private List<Toggle> _moveModeToggles = new List<Toggle>();     // indexed by MoveMode
    [SerializeField] private Toggle _forceTeleportToggle;
    [SerializeField] private Toggle _rayLaserToggle;
    [SerializeField] private Toggle _collideToggle;

    /// <summary>
    /// Each InstantiateMedias destroys and clears the elements made for the previous step.
    /// </summary>
    private readonly List<MediaViewElement> _medias = new List<MediaViewElement>();
    private readonly List<PoiElementViewPreview> _poiList = new List<PoiElementViewPreview>();
    /// <summary>
    /// The step whose medias are listed. ShowDescriptionText reads its description from here.
    /// </summary>
    private ModelScenePOI _currentPoi;
    #endregion

    void Awake()
    {
        _leftHandToggle.onValueChanged.AddListener(OnChangeLeftHand);
        for (int i = 0; i < _moveModeToggles.Count; i++)
        {
            // The mode is copied to a local so each listener keeps its own value rather than the
            // loop counter. Only switching a toggle on triggers a change.
            MoveMode mode = (MoveMode)i;
            _moveModeToggles[i].onValueChanged.AddListener(on => { if (on) OnChangeMoveMode(mode); });
        }
        _forceTeleportToggle.onValueChanged.AddListener(OnChangeForceTeleport);
        _rayLaserToggle.onValueChanged.AddListener(OnChangeRayLaser);
        // The collision option is neither saved nor read back by UpdateOptionsFromPlayerPrefs.
        _collideToggle.onValueChanged.AddListener(OnChangeCollide);
    }

    #region Menus
    public void OpenCloseMenuMedias(bool open)
    {
        if (open)
        {
            CloseOtherMenus(_menuMedias);
        }
        else
        {
            // Closing the media menu also hides any open viewer.
            ShowViewer(null);
        }
        _menuMedias.SetActive(open);
    }

    public void OpenCloseMenuPois(bool open)
    {
        if (open)
        {
            CloseOtherMenus(_menuPois);
        }
        _menuPois.SetActive(open);
    }

    public void OpenCloseMenuOptions(bool open)
    {
        if (open)
        {
            CloseOtherMenus(_menuOptions);
            // The options menu reads the saved values again every time it opens.
            UpdateOptionsFromPlayerPrefs();
        }
        _menuOptions.SetActive(open);
    }

    private void CloseOtherMenus(GameObject menuToOpen)
    {
        // Only the close paths of the other menus run. Closing never calls CloseOtherMenus, so
        // this doesn't recurse.
        if (menuToOpen != _menuMedias) OpenCloseMenuMedias(false);
        if (menuToOpen != _menuPois) OpenCloseMenuPois(false);
        if (menuToOpen != _menuOptions) OpenCloseMenuOptions(false);
    }
    #endregion

    #region Medias
    // The description first (when the step has one), then the medias; a click opens them in the VR viewers
    public void InstantiateMedias(ModelScenePOI poi)
    {
        _currentPoi = poi;
        foreach (MediaViewElement media in _medias)
        {
            Destroy(media.gameObject);
        }
        _medias.Clear();
        ShowViewer(null);

        // Without a marker model the list stays empty, but _currentPoi still points to this step.
        if (poi.m_sceneMarkerModel == null)
            return;

        // The description entry is added only when its translated text is non-empty. It is added
        // first, so it heads the list.
        if (!string.IsNullOrEmpty(LangManager.Instance.GetString(poi.m_sceneMarkerModel.CheckPOIDescription())))
        {
            // The description entry uses type None, so its click sends an empty path.
            MediaViewElement description = AddMediaElement("", ModelSceneMediaMarker.MediaType.None);
            description.InitDescription();
        }
        foreach (ModelSceneMediaMarker media in poi.m_sceneMarkerModel.CheckPOIMedias())
        {
            AddMediaElement(media.m_name, media.m_type).Init(media);
        }
    }

    private MediaViewElement AddMediaElement(string name, ModelSceneMediaMarker.MediaType type)
    {
        MediaViewElement element = Instantiate(_mediaPrefab, _mediaContainer).GetComponent<MediaViewElement>();
        Button button = element.GetComponentInChildren<Button>();
        if (button != null)
        {
            // Each listener captures its own name and type. The path is built at click time.
            button.onClick.AddListener(() => ViewPreview.Instance.OpenVRMedia(type == ModelSceneMediaMarker.MediaType.None ? "" : GetMediaPath(name, type), type));
        }
        _medias.Add(element);
        return element;
    }

    // Where AbstractView.OpenMedia finds a preview's medias
    private string GetMediaPath(string name, ModelSceneMediaMarker.MediaType type)
    {
        // With name "pump" and type Picture, this gives <streaming
        // assets>/<project>/Interface/Medias/pump.png. Any other type keeps the bare path.
        string path = Utils.GetStreamingAssetPathForCurrentPlatform() + "/" + ModelPreview.Instance.ProjectName + "/Interface/Medias/" + name;
        switch (type)
        {
            case ModelSceneMediaMarker.MediaType.Picture:
                return path + ".png";
            case ModelSceneMediaMarker.MediaType.Movie:
                return path + ".mp4";
            case ModelSceneMediaMarker.MediaType.Document:
                return path + ".pdf";
            default:
                return path;
        }
    }

    public void OpenMediaImageVR(string path)
    {
        path = ToFilePath(path);
        if (!File.Exists(path))
        {
            Debug.LogWarning("UI3DVR: no image at " + path);
            return;
        }
        // Start with a 2x2 placeholder, since LoadImage resizes the texture to the image. If
        // decoding fails, the current viewer is left as it is.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            Debug.LogWarning("UI3DVR: can't read the image " + path);
            return;
        }
        // The pivot is centred, and preserveAspect keeps the image's proportions inside the
        // viewer.
        _imageViewer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        _imageViewer.preserveAspect = true;
        ShowViewer(_imageViewer.gameObject);
    }

    // Videos and documents play in the system's viewer; the VR panel names the file
    public void OpenMediaVideoVR(string path)
    {
        OpenFileWithSystem(path);
    }

    public void OpenPDFVR(string path)
    {
        OpenFileWithSystem(path);
    }

    private void OpenFileWithSystem(string path)
    {
        path = ToFilePath(path);
        _fileViewerName.text = Path.GetFileName(path);
        ShowViewer(_fileViewer);
        Application.OpenURL("file://" + path);
    }

    public void ShowDescriptionText()
    {
        if (_currentPoi == null || _currentPoi.m_sceneMarkerModel == null)
            return;
        _descriptionViewer.ChangeLanguageText(_currentPoi.m_sceneMarkerModel.CheckPOIDescription(), null);
        ShowViewer(_descriptionViewer.gameObject);
    }

    private void ShowViewer(GameObject viewer)
    {
        // At most one viewer is visible at a time, and null hides all three.
        _imageViewer.gameObject.SetActive(viewer == _imageViewer.gameObject);
        _fileViewer.SetActive(viewer == _fileViewer);
        _descriptionViewer.gameObject.SetActive(viewer == _descriptionViewer.gameObject);
    }

    private static string ToFilePath(string path)
    {
        return path.StartsWith("file://") ? path.Substring("file://".Length) : path;
    }
    #endregion

    #region Pois
    public void InitListPOI(List<ModelScenePOI> pois)
    {
        foreach (PoiElementViewPreview poi in _poiList)
        {
            Destroy(poi.gameObject);
        }
        _poiList.Clear();

        // A null list leaves the step list empty after the old entries are destroyed.
        if (pois == null)
            return;
        for (int i = 0; i < pois.Count; i++)
        {
            PoiElementViewPreview poi = Instantiate(_poiPrefab, _poiListContainer).GetComponent<PoiElementViewPreview>();
            // The second argument is true only for the first step, and the index is the step's
            // position in the list.
            poi.InitPoi(pois[i], i == 0, i);
            _poiList.Add(poi);
        }
    }

    public void SelectPoiInListAsCurrent(int indexPoi)
    {
        for (int i = 0; i < _poiList.Count; i++)
        {
            // Only the matching entry is selected. An index outside the list unselects them all.
            _poiList[i].SelectUnSelectPoi(i == indexPoi);
        }
    }
    #endregion

    #region Options
    // The toggles show the saved options (VRManager applies the same keys at start)
    private void UpdateOptionsFromPlayerPrefs()
    {
        AbstractVRController controller = VRManager.Instance.VrController;
        // A saved hand wins. Without one, the controller's current primary hand is used. With no
        // controller the toggle is off, meaning right hand.
        bool leftHand = PlayerPrefs.HasKey("PrimaryHandVR")
            ? (AbstractVRController.ControllerHand)PlayerPrefs.GetInt("PrimaryHandVR") == AbstractVRController.ControllerHand.Left
            : controller != null && controller.PrimaryHand == AbstractVRController.ControllerHand.Left;
        _leftHandToggle.SetIsOnWithoutNotify(leftHand);

        // Teleport is the default when nothing is saved. A saved value outside the toggle list
        // leaves every toggle off.
        int moveMode = PlayerPrefs.GetInt("MoveModeVR", (int)MoveMode.Teleport);
        for (int i = 0; i < _moveModeToggles.Count; i++)
        {
            _moveModeToggles[i].SetIsOnWithoutNotify(i == moveMode);
        }
        // Forced teleport defaults to on. The laser defaults to Parabol, so the ray toggle starts
        // off.
        _forceTeleportToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("ForceTeleportVR", 1) == 1);
        _rayLaserToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("LaserModeVR", (int)LaserPointerMode.Parabol) == (int)LaserPointerMode.Ray);
    }

    private void OnChangeLeftHand(bool left)
    {
        AbstractVRController.ControllerHand hand = left ? AbstractVRController.ControllerHand.Left : AbstractVRController.ControllerHand.Right;
        SaveOption("PrimaryHandVR", (int)hand);
        VRManager.Instance.OnChangePrimaryHand(hand);
    }

    private void OnChangeMoveMode(MoveMode mode)
    {
        // The clicked toggle is already on. The others are switched off without notification, so
        // their listeners don't run.
        for (int i = 0; i < _moveModeToggles.Count; i++)
        {
            if (i != (int)mode)
            {
                _moveModeToggles[i].SetIsOnWithoutNotify(false);
            }
        }
        SaveOption("MoveModeVR", (int)mode);
        VRManager.Instance.OnChangeDisplacementMode(mode);
    }

    private void OnChangeForceTeleport(bool force)
    {
        SaveOption("ForceTeleportVR", force ? 1 : 0);
        VRManager.Instance.OnChangeForcedTeleportation(force);
    }

    private void OnChangeRayLaser(bool ray)
    {
        LaserPointerMode mode = ray ? LaserPointerMode.Ray : LaserPointerMode.Parabol;
        SaveOption("LaserModeVR", (int)mode);
        VRManager.Instance.OnChangeRaycast(mode);
    }

    private void OnChangeCollide(bool collide)
    {
        VRManager.Instance.OnChangeCollision(collide ? TeleportCollisionMode.Collide : TeleportCollisionMode.Through);
    }

    private void SaveOption(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        // Save writes the preferences to disk right away rather than on quit.
        PlayerPrefs.Save();
    }
    #endregion
}
