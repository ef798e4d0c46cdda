/*
 * Keeps one persistent manager object that holds the player's settings, the scene it came from,
 * and the state of a player being created or updated. Scene changes and back-end steps are routed
 * through it. Settings live in private fields whose defaults come from the constants; Init loads
 * them from PlayerPrefs once, and most property setters write their own key straight back. Scene
 * openers record the active scene and user mode before loading, so the next scene can read
 * PreviousSceneName and the ComeFrom properties. Version checking, statistics, WebGL memory checks
 * and the new-player chain of back-end callbacks also run through this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Cf Documentation
/// </summary>
public class My3DplayerManager : MonoBehaviour
{
    // singleton
    private static My3DplayerManager instance = null;

    /// <summary>
    /// Resolves the single instance lazily: first a scene object named My3DplayerManager, otherwise
    /// a new object with that name and this component. Either way it is marked DontDestroyOnLoad
    /// and Init runs, once each time the field goes from null to set. This means settings are
    /// loaded from PlayerPrefs and the sceneLoaded handler is attached before any caller reads a
    /// value.
    /// </summary>
    public static My3DplayerManager Instance
    {
        get
        {
            // While the field is set, no lookup happens; once the instance is destroyed, Unity's
            // overloaded null comparison makes this true again, and the next access searches or
            // creates anew.
            if (instance == null)
            {
                // GameObject.Find only returns active objects, so an inactive object with this
                // name is not reused.
                GameObject gameObject = GameObject.Find("My3DplayerManager");

                if (gameObject != null)
                {
                    // The object found may lack the component, in which case instance stays null
                    // and the branch below creates a separate object.
                    instance = gameObject.GetComponent<My3DplayerManager>();
                }

                // Create a new one
                if (instance == null)
                {
                    GameObject my3dObj = new GameObject();
                    my3dObj.name = "My3DplayerManager";
                    // AddComponent runs Awake immediately, while instance is still null, so Awake
                    // keeps this new object instead of destroying it.
                    instance = my3dObj.AddComponent<My3DplayerManager>();


                }

                // Keeps the manager and every value it holds alive across the LoadScene calls made
                // further down.
                DontDestroyOnLoad(instance.gameObject);
                // Init must come after the assignment, because LoadPlayerPrefs inside it reads
                // IsGlobalVersion and, for the global version, calls into AbstractControler.
                instance.Init();
            }
            return instance;
        }
    }
    // version
    public enum My3DPlayerVersion
    {
        /// <summary>
        /// Global is the first member and therefore the value _currentVersion keeps when Init
        /// matches no mode, which makes IsGlobalVersion true.
        /// </summary>
        Global, Preview, UnityEditor, ExternalViewer
    }
    public enum CameraControlTypes
    {
        /// <summary>
        /// Persisted as its int value under the CameraControlType key, so reordering the members
        /// changes how stored values read back.
        /// </summary>
        my3Dviewer, SOLIDWORKS, ThreeDExperience
    }
    /// <summary>
    /// Set by Init and ForceChangeCurrentVersion; read by IsGlobalVersion, IsPreviewVersion and
    /// IsExternalViewerVersion.
    /// </summary>
    private My3DPlayerVersion _currentVersion;

    // Scene management
    public enum Definition { Low, Medium, High }

    // bool
    private bool _firstLoadDone = false;
    /// <summary>
    /// The flags from here to _recordCurrentSequence are session state only: none is written to
    /// PlayerPrefs, so each starts false on every launch.
    /// </summary>
    private bool _directFromSequencesList = false;
    /// <summary>
    /// Consumed by CheckInversion; OpenInversedSequencePopup sets it back to false once
    /// SequenceInverser reports the new sequence id.
    /// </summary>
    private bool _inverseCurrentSequence = false;
    private bool _openPublicationPage = false;
    /// <summary>
    /// True from LoadScene until Unity raises sceneLoaded, which OnSceneLoaded handles.
    /// </summary>
    private bool _isLoadingScene = false;
    private bool _recordCurrentSequence = false;
    /// <summary>
    /// Width, height and frame rate default to 1920 by 1080 at 60. Like _pathChoose, they are plain
    /// in-memory values with no PlayerPrefs key.
    /// </summary>
    private int _resolutionChooseWidth = 1920;
    private int _resolutionChooseHeight = 1080;
    private int _resolutionChooseFPS = 60;
    private string _pathChoose;

    // string
    string _previousScene = "";
    /// <summary>
    /// Empty until a caller sets it through PublicationId; the ids below follow the same pattern
    /// and only reset when the process restarts.
    /// </summary>
    private string _publicationId = string.Empty;
    private string _localPlayerId = string.Empty;
    private string _sequencePublicationId = string.Empty;
    private string _overrideServerUrl = string.Empty;
    /// <summary>
    /// Holds the document id saved by BackUpIdAssemblyPlayer; an empty string is what
    /// IsUpdateAssemblyPlayer reads as no update in progress.
    /// </summary>
    private string _idAssemblyBackUp = "";

    // Preview player info
    NewPlayerInfo _newPlayer;
    /// <summary>
    /// Passed along when CreateNewPlayerWithSavedPlayerInfo sends the player; cleared together with
    /// _newPlayer by OpenPreviewScene and OpenGlobalScene.
    /// </summary>
    ModelBackEndAttachments _newPlayerThumbnailAttachments;
    /// <summary>
    /// Captured before most scene loads, so the next scene can read the user mode that was active
    /// before it.
    /// </summary>
    private UserMode _previousMode;

    FirstModeLaunch _firstModeLaunch;

    private bool _hideTreeView = false;
    private bool _hideTools = false;
    private bool _isFaceToFaceModeActive = false;

    /// <summary>
    /// Relative image paths exposed read-only through the lowercase properties near the end of the
    /// properties region; nothing in this class changes them.
    /// </summary>
    private string _my3DviewerBackgroundImage = "Images/my3Dviewer-background.png";
    private string _myVRviewerBackgroundImage = "Images/myVRviewer-background.png";
    private string _my3DplayerBackgroundImage = "Images/my3Dplayer-background.png";

    /// <summary>
    /// Carries a sprite from one scene to the next, which works because the manager survives scene
    /// loads.
    /// </summary>
    private Sprite _thumbnailBetweenScene;

#region Constantes
    /// <summary>
    /// Each public constant below is the default for the private field next to it. The field
    /// initializers use these constants on a fresh launch before LoadPlayerPrefs overrides whatever
    /// keys exist, and the Restore methods reassign fields from them.
    /// </summary>
    public const bool EXTERNALVIEWERADVANCEDMODEDEFAULT = false;
    private bool _externalViewerAdvancedMode = EXTERNALVIEWERADVANCEDMODEDEFAULT;
    public const bool SHOWEDGEDEFAULT = false;
    private bool _showEdge = SHOWEDGEDEFAULT;
    public const bool PERFORMANCESETTINGSDEFAULT = false;
    private bool _performanceSettings = PERFORMANCESETTINGSDEFAULT;
    public const bool AUTODEMODEFAULT = false;
    private bool _autoDemo = AUTODEMODEFAULT;
    public const bool ANTIALIASINGSETTINGSDEFAULT = false;
    private bool _antialiasingSettings = ANTIALIASINGSETTINGSDEFAULT;
    public const int ANTIALIASINGLEVELDEFAULT = 2;
    /// <summary>
    /// Initialized from the literal 2, the same value as ANTIALIASINGLEVELDEFAULT.
    /// </summary>
    private int _antiAliasingLevel = 2;
    public const Definition MODELDEFINITIONSETTINGSDEFAULT = Definition.Low;
    /// <summary>
    /// LoadPlayerPrefs replaces this with Definition.Medium when no ModelDefinition key exists, so
    /// the Low constant only takes effect through ResetToDefaultValuePlayerPref.
    /// </summary>
    private Definition _modelDefinitionSettings = MODELDEFINITIONSETTINGSDEFAULT;
    public const int RULERDECIMALNUMBERDEFAULT = 2;
    private int _rulerDecimalNumber = RULERDECIMALNUMBERDEFAULT;
    public const MeasureUnit UNITMEASUREDEFAULT = MeasureUnit.mm;
    private MeasureUnit _unitMeasure = UNITMEASUREDEFAULT;
    public const RulerFilter RULERFILTERDEFAULT = RulerFilter.BoundingBox;
    private RulerFilter _rulerFilter = RULERFILTERDEFAULT;
    public const AngleUnit ANGLEUNITDEFAULT = AngleUnit.degrees;
    private AngleUnit _angleUnit = ANGLEUNITDEFAULT;
    public const RulerCircleDistance RULERCIRCLEDISTANCEDEFAULT = RulerCircleDistance.CenterToCenter;
    private RulerCircleDistance _rulerCircleDistance = RULERCIRCLEDISTANCEDEFAULT;
    public const MeasureUnit TRANSLATIONUNITDEFAULT = MeasureUnit.mm;
    private MeasureUnit _translationUnit = TRANSLATIONUNITDEFAULT;
    public const AngleUnit ROTATIONUNITDEFAULT = AngleUnit.degrees;
    private AngleUnit _rotationUnit = ROTATIONUNITDEFAULT;
    /// <summary>
    /// Default filter text for the tree view, persisted unchanged under the FilterTreeView key.
    /// </summary>
    public const string FILTERTREEVIEWDEFAULT = "#name#";
    private string _filterTreeView = FILTERTREEVIEWDEFAULT;
    public const string USERNAMEDEFAULT = "";
    private string _userName = USERNAMEDEFAULT;
    public const bool CONTEXTUALHELPDISPLAYDEFAULT = true;
    private bool _contextualHelpDisplay = CONTEXTUALHELPDISPLAYDEFAULT;
    /// <summary>
    /// Viewer and fat-client pagination each have a page size, filter, sort key and order. The
    /// viewer set defaults to 8 items, ALL, created and DESC, while the fat-client sort key and
    /// order start as null.
    /// </summary>
    private int _limitPerPagePaginationViewer = 8;
    private string _filterPaginationViewer = "ALL";
    private string _sortByPaginationViewer = "created";
    private string _orderPaginationViewer = "DESC";
    private int _limitPerPagePaginationFatclient = 8;
    private string _filterPaginationFatclient = "ALL";
    private string _sortByPaginationFatclient = null;
    private string _orderPaginationFatclient = null;
    public const string HIGHLIGHTCOLORDEFAULT = "#4896CD";
    private string _highlightColor = HIGHLIGHTCOLORDEFAULT;
    /// <summary>
    /// Two-character alpha suffix appended to the hex color by HightlightColorWithAlpha. It has no
    /// PlayerPrefs key, so it always starts from this constant.
    /// </summary>
    public const string HIGHLIGHTCOLORALPHADEFAULT = "62";
    private string _highlightColorAlpha = HIGHLIGHTCOLORALPHADEFAULT;
    /// <summary>
    /// Kept in memory only: its setter calls SavePlayerPrefs, but no key stores this flag itself.
    /// </summary>
    private bool _isForceFreemiumForEditorOnly = false;

    public const bool ISREVERSEZOOMDEFAULT = false;
    private bool _isReverseZoom = ISREVERSEZOOMDEFAULT;
    public const bool ISZOOMONCENTERDEFAULT = false;
    private bool _isZoomOnCenter = ISZOOMONCENTERDEFAULT;
    /// <summary>
    /// Default speeds are 1.0 for translation and rotation and 3.0 for zoom, each persisted with
    /// SetFloat under its own key.
    /// </summary>
    public const float TRANSLATIONSPEEDDEFAULT = 1.0f;
    private float _translationSpeed = TRANSLATIONSPEEDDEFAULT;
    public const float ROTATIONSPEEDDEFAULT = 1.0f;
    private float _rotationSpeed = ROTATIONSPEEDDEFAULT;
    public const float ZOOMSPEEDDEFAULT = 3.0f;
    private float _zoomSpeed = ZOOMSPEEDDEFAULT;
    public const CameraControlTypes CAMERACONTROLTYPEDEFAULT = CameraControlTypes.SOLIDWORKS;
    private CameraControlTypes _cameraControlType = CAMERACONTROLTYPEDEFAULT;
    /// <summary>
    /// The four styling defaults are enum values persisted as ints under the keys DisplayStyling,
    /// ShadowStyling, GroundStyling and ReflectionProbeStyling.
    /// </summary>
    public const DisplayStyling DISPLAYSTYLINGDEFAULT = DisplayStyling.RenderShadowOnly;
    public const ShadowStyling SHADOWSTYLINGDEFAULT = ShadowStyling.Off;
    public const GroundStyling GROUNDSTYLINGDEFAULT = GroundStyling.NoGround;
    public const ReflectionProbeStyling REFLECTIONPROBESTYLINGDEFAULT = ReflectionProbeStyling.ReflectionProbeNone;
    private DisplayStyling _displayStyling = DISPLAYSTYLINGDEFAULT;
    private ShadowStyling _shadowStyling = SHADOWSTYLINGDEFAULT;
    private GroundStyling _groundStyling = GROUNDSTYLINGDEFAULT;
    private ReflectionProbeStyling _reflectionProbeStyling = REFLECTIONPROBESTYLINGDEFAULT;

    public const bool PERSPECTIVEDEFAULT = true;
    private bool _perspective = PERSPECTIVEDEFAULT;

    public const bool ISDARKMODEACTIVATED = false;
    private bool _isDarkModeActivated = ISDARKMODEACTIVATED;
    /// <summary>
    /// Specific to webgl
    /// </summary>
    private bool _webglDegradeMode = false;

    public const bool ISFIXEDLIGHTDEFAULT = false;
    private bool _isFixedLight = ISFIXEDLIGHTDEFAULT;
    /// <summary>
    /// Light defaults are intensity 1.2, horizontal orientation 0 and vertical orientation
    /// 16.61912. All three are saved with SetFloat and restored by
    /// RestoreDisplayParametersExternalViewer.
    /// </summary>
    public const float LIGHTINTENSITYDEFAULT = 1.2f;
    private float _lightIntensity = LIGHTINTENSITYDEFAULT;
    public const float LIGHTHORIZONTALORIENTATIONDEFAULT = 0;
    private float _lightHorizontalOrientation = LIGHTHORIZONTALORIENTATIONDEFAULT;
    public const float LIGHTVERTICALORIENTATIONDEFAULT = 16.61912f;
    private float _lightVerticalOrientation = LIGHTVERTICALORIENTATIONDEFAULT;
    public const string LIGHTCOLORDEFAULT = "E5D0D0FF";   // stored without "#": its readers add it
    private string _lightColor = LIGHTCOLORDEFAULT;
    //Couleur degrade
    public static readonly Color DEFAULTMAINGRADIENTBACKGROUNDCOLOR = new Color(195.0f / 255.0f, 200.0f / 255.0f, 210.0f / 255.0f);
    /// <summary>
    /// The main default works out to roughly (0.765, 0.784, 0.824) in 0 to 1 channels, from 195,
    /// 200 and 210 divided by 255; the secondary default is white.
    /// </summary>
    public static readonly Color DEFAULTSECONDARYGRADIENTBACKGROUNDCOLOR = Color.white;
    public const bool ISGRADIENTBACKGROUNDCOLOR = true;
    /// <summary>
    /// Index 0 is the main color and index 1 the secondary. The setter and SavePlayerPrefs read
    /// both indexes, so any array assigned here needs at least two entries.
    /// </summary>
    private Color[] _gradientBackgroundColor = new Color[2] { DEFAULTMAINGRADIENTBACKGROUNDCOLOR, DEFAULTSECONDARYGRADIENTBACKGROUNDCOLOR };
    private bool _isGradientBackgroundColor = ISGRADIENTBACKGROUNDCOLOR;
    public const int TOOLBARCOLORDEFAULT = 0;
    /// <summary>
    /// Stored as a plain int under the ToolbarColor key; the default is 0.
    /// </summary>
    private int _toolbarColor = TOOLBARCOLORDEFAULT;

    //advanced mode manual read in double click
    private string _manualId = "";

    /// <summary>
    /// Parsed from the server JSON in GetVersionNumberFromServerJson, then asked for the download
    /// link by OpenNewVersion and GetDownloadLinkFromVersionControl.
    /// </summary>
    private VersionControl _serverVersionControl;
    /// <summary>
    /// The latest app version from the local resource file; its _timestamp is the baseline the
    /// server date is compared against.
    /// </summary>
    private AppVersion _currentVersionControl;

    //documentation
    private string _my3DviewerConversionQuestionsDocumentationFR = "https://help.product.example/my3dviewer/fr/my3Dviewer1.html";
    private string _my3DviewerConversionQuestionsDocumentationEN = "https://help.product.example/my3dviewer/en/my3Dviewer1.html";
    private string _my3DviewerDocumentationFR = "https://help.product.example/my3dviewer/fr/my3Dviewer1.html";
    private string _my3DviewerDocumentationEN = "https://help.product.example/my3dviewer/en/my3Dviewer1.html";
    private string _my3DviewerOptionQuestionsDocumentationFR = "https://help.product.example/my3dviewer/fr/my3Dviewer1.html";
    private string _my3DviewerOptionQuestionsDocumentationEN = "https://help.product.example/my3dviewer/en/my3Dviewer1.html";
    private string _my3DplayerDocumentationFR = "https://help.product.example/my3dviewer/fr/my3Dviewer1.html";
    private string _my3DplayerDocumentationEN = "https://help.product.example/my3dviewer/en/my3Dviewer1.html";
    private string _my3DplayerDocumentationFirstFootFR = "https://help.product.example/my3dviewer/fr/my3Dviewer1.html";
    private string _my3DplayerDocumentationFirstFootEN = "https://help.product.example/my3dviewer/en/my3Dviewer1.html";
    private string _myCADBySysazaMy3DviewerURLFR = "https://portal.product.example/my3Dviewer";
    private string _myCADBySysazaMy3DviewerURLEN = "https://portal.product.example/en/my3Dviewer";
    #endregion

    #region Anonymous Statistics
    /// <summary>
    /// Created on first use by SendStatistic, and only in the production server configuration.
    /// </summary>
    private StatisticSender _statisticSender;
    #endregion

    #region Properties

    //WebglMemory
    WebglMemoryChecker _memoryChecker;

    public string PreviousSceneName
    {
        // Set by LoadScene and the Open scene methods to the active scene name just before a load;
        // empty until the first such load.
        get { return _previousScene; }
    }

    public UserMode PreviousMode
    {
        get { return _previousMode; }
        set { _previousMode = value; }
    }

    public FirstModeLaunch FirstModeLaunch
    {
        get { return _firstModeLaunch; }
        set { _firstModeLaunch = value; }
    }

    public bool IsGlobalVersion
    {
        get { return _currentVersion == My3DPlayerVersion.Global; }
    }

    public bool IsPreviewVersion
    {
        get { return _currentVersion == My3DPlayerVersion.Preview; }
    }

    public bool IsExternalViewerVersion
    {
        get { return _currentVersion == My3DPlayerVersion.ExternalViewer; }
    }

    public bool FirstLoadDone
    {
        // Becomes true only through SetFirstLoadDone and is never reset while the manager lives.
        get { return _firstLoadDone; }
    }

    public bool DirectFromSequencesList
    {
        get { return _directFromSequencesList; }
        set { _directFromSequencesList = value; }
    }

    public bool OpenPublicationPage
    {
        get { return _openPublicationPage; }
        set { _openPublicationPage = value; }
    }

    public bool InverseCurrentSequence
    {
        get { return _inverseCurrentSequence; }
        set { _inverseCurrentSequence = value; }
    }

    public string PublicationId
    {
        get { return _publicationId; }
        set { _publicationId = value; }
    }

    public string LocalPlayerId
    {
        get { return _localPlayerId; }
        set { _localPlayerId = value; }
    }

    public string SequencePublicationId
    {
        get { return _sequencePublicationId; }
        set { _sequencePublicationId = value; }
    }

    public string OverrideServerUrl
    {
        get { return _overrideServerUrl; }
        set { _overrideServerUrl = value; }
    }

    public bool HideTreeView { get => _hideTreeView; set => _hideTreeView = value; }

    public bool HideTools { get => _hideTools; set => _hideTools = value; }

    public Sprite ThumbnailBetweenScene { get => _thumbnailBetweenScene; set => _thumbnailBetweenScene = value; }

    public bool ShowEdge
    {
        get { return _showEdge; }
        // Like most setters below, this writes its single key immediately. Booleans are stored as
        // 1 or 0 and read back by comparing to 1.
        set { _showEdge = value; PlayerPrefs.SetInt("ShowEdgeActive", _showEdge ? 1:0); }
    }

    public bool PerformanceSettings
    {
        get { return _performanceSettings; }
        set { _performanceSettings = value; PlayerPrefs.SetInt("PerformanceActive", _performanceSettings ? 1:0); }
    }

    public bool AntiAliasinSettings
    {
        get { return _antialiasingSettings; }
        set { _antialiasingSettings = value; PlayerPrefs.SetInt("AntiAliasingPC", _antialiasingSettings ? 1:0); }
    }

    public int AntiAliasingLevel
    {
        get { return _antiAliasingLevel; }
        set { _antiAliasingLevel = value; PlayerPrefs.SetInt("AntiAliasingLevel", _antiAliasingLevel); }
    }


    public bool AutoDemo
    {
        get { return _autoDemo; }
        set { _autoDemo = value; PlayerPrefs.SetInt("AutoDemoActive", _autoDemo ? 1:0); }
    }

    public Definition ModelDefinitionSettings
    {
        get { return _modelDefinitionSettings; }
        // Stored as the enum's int, so Low, Medium and High map to 0, 1 and 2.
        set { _modelDefinitionSettings = value; PlayerPrefs.SetInt("ModelDefinition", (int)_modelDefinitionSettings); }
    }

    public int RulerDecimalNumber
    {
        get { return _rulerDecimalNumber; }
        set { _rulerDecimalNumber = value; PlayerPrefs.SetInt("RulerDecimalNumber", _rulerDecimalNumber); }
    }

    public MeasureUnit UnitMeasure
    {
        get { return _unitMeasure; }
        set { _unitMeasure = value; PlayerPrefs.SetInt("UnitMeasure", (int)_unitMeasure); }
    }

    public RulerFilter RulerFilter
    {
        get { return _rulerFilter; }
        set { _rulerFilter = value; PlayerPrefs.SetInt("RulerFilter", (int)_rulerFilter); }
    }

    public AngleUnit AngleUnit
    {
        get { return _angleUnit; }
        set { _angleUnit = value; PlayerPrefs.SetInt("AngleUnit", (int)_angleUnit); }
    }

    public RulerCircleDistance RulerCircleDistance
    {
        get { return _rulerCircleDistance; }
        set { _rulerCircleDistance = value; PlayerPrefs.SetInt("RulerCircleDistance", (int)_rulerCircleDistance); }
    }

    public MeasureUnit TranslationUnit
    {
        get { return _translationUnit; }
        set { _translationUnit = value; PlayerPrefs.SetInt("TranslationUnit", (int)_translationUnit); }
    }

    public AngleUnit RotationUnit
    {
        get { return _rotationUnit; }
        set { _rotationUnit = value; PlayerPrefs.SetInt("RotationUnit", (int)_rotationUnit); }
    }

    public string FilterTreeView
    {
        get { return _filterTreeView; }
        set { _filterTreeView = value; PlayerPrefs.SetString("FilterTreeView", _filterTreeView); }
    }

    public string UserName
    {
        get { return _userName; }
        set { _userName = value; PlayerPrefs.SetString("UserName", _userName); }
    }

    public int LimitPerPagePaginationViewer
    {
        get { return _limitPerPagePaginationViewer; }
        // Only the page size key is written here. The viewer filter, sort and order setters below
        // also call SavePlayerPrefs, which rewrites every key.
        set { _limitPerPagePaginationViewer = value; PlayerPrefs.SetInt("LimitPerPage", _limitPerPagePaginationViewer); }
    }

        public string FilterPaginationViewer
        {
            get { return _filterPaginationViewer; }
            // SavePlayerPrefs rewrites every setting key from the current fields, not just this
            // one.
            set { _filterPaginationViewer = value; PlayerPrefs.SetString("Filter", _filterPaginationViewer); SavePlayerPrefs(); }
        }

        public string SortByPaginationViewer
        {
            get { return _sortByPaginationViewer; }
            set { _sortByPaginationViewer = value; PlayerPrefs.SetString("SortBy", _sortByPaginationViewer); SavePlayerPrefs(); }
        }

        public string OrderPaginationViewer
        {
            get { return _orderPaginationViewer; }
            set { _orderPaginationViewer = value; PlayerPrefs.SetString("Order", _orderPaginationViewer); SavePlayerPrefs(); }
        }

    public int LimitPerPagePaginationFatclient
    {
        get { return _limitPerPagePaginationFatclient; }
        set { _limitPerPagePaginationFatclient = value; PlayerPrefs.SetInt("LimitPerPageFatclient", _limitPerPagePaginationFatclient); }
    }

        public string FilterPaginationFatclient
        {
            get { return _filterPaginationFatclient; }
            // Unlike the viewer pagination setters, the fat-client setters write only their own
            // key.
            set { _filterPaginationFatclient = value; PlayerPrefs.SetString("FilterFatclient", _filterPaginationFatclient); }
        }
            public string SortByPaginationFatclient
            {
                get { return _sortByPaginationFatclient; }
                set { _sortByPaginationFatclient = value; PlayerPrefs.SetString("SortByFatclient", _sortByPaginationFatclient); }
            }

            public string OrderPaginationFatclient
            {
                get { return _orderPaginationFatclient; }
                set { _orderPaginationFatclient = value; PlayerPrefs.SetString("OrderFatclientr", _orderPaginationFatclient); }
            }

    public bool IsForceFreemiumForEditorOnly
    {
        get { return _isForceFreemiumForEditorOnly; }
        set { _isForceFreemiumForEditorOnly = value; SavePlayerPrefs(); }
    }

    public string HightlightColor
    {
        get { return _highlightColor; }
        set { _highlightColor = value; PlayerPrefs.SetString("HighlightColorExternalViewer", _highlightColor); }
    }

    public string HightlightColorWithAlpha
    {
        // Concatenates color and alpha, so the defaults give #4896CD62; the setter stores only the
        // color part under the external viewer key.
        get { return _highlightColor + _highlightColorAlpha; }
        set { _highlightColor = value; PlayerPrefs.SetString("HighlightColorExternalViewer", _highlightColor); }
    }

    public bool IsReverseZoom
    {
        get { return _isReverseZoom; }
        // Stored as the string True or False from bool.ToString, unlike the int-encoded flags.
        // LoadPlayerPrefs reads it back with Boolean.Parse, so both sides must keep the same
        // encoding.
        set { _isReverseZoom = value; PlayerPrefs.SetString("IsReverseZoom", _isReverseZoom.ToString()); }
    }

    public bool IsZoomOnCenter
    {
        get { return _isZoomOnCenter; }
        set { _isZoomOnCenter = value; PlayerPrefs.SetString("IsZoomOnCenter", _isZoomOnCenter.ToString()); }
    }

    public float TranslationSpeed
    {
        get { return _translationSpeed; }
        set { _translationSpeed = value; PlayerPrefs.SetFloat("TranslationSpeed", _translationSpeed); }
    }

    public float RotationSpeed
    {
        get { return _rotationSpeed; }
        set { _rotationSpeed = value; PlayerPrefs.SetFloat("RotationSpeed", _rotationSpeed); }
    }

    public float ZoomSpeed
    {
        get { return _zoomSpeed; }
        set { _zoomSpeed = value; PlayerPrefs.SetFloat("ZoomSpeed", _zoomSpeed); }
    }

    public CameraControlTypes CameraControlType
    {
        get { return CameraControlTypes.SOLIDWORKS; }
        set { _cameraControlType = value; PlayerPrefs.SetInt("CameraControlType", (int)_cameraControlType); }
    }

    public ShadowStyling ShadowStyling
    {
        get { return _shadowStyling; }
        set { _shadowStyling = value; PlayerPrefs.SetInt("ShadowStyling", (int)_shadowStyling); }
    }

    public GroundStyling GroundStyling
    {
        get { return _groundStyling; }
        set { _groundStyling = value; PlayerPrefs.SetInt("GroundStyling", (int)_groundStyling); }
    }

    public ReflectionProbeStyling ReflectionProbeStyling
    {
        get { return _reflectionProbeStyling; }
        set { _reflectionProbeStyling = value; PlayerPrefs.SetInt("ReflectionProbeStyling", (int)_reflectionProbeStyling); }
    }

    public DisplayStyling DisplayStyling
    {
        get { return _displayStyling; }
        set { _displayStyling = value; PlayerPrefs.SetInt("DisplayStyling", (int)_displayStyling); }
    }

    public bool IsDarkModeActivated
    {
        get { return _isDarkModeActivated; }
        set { _isDarkModeActivated = value; PlayerPrefs.SetInt("IsDarkModeActivated", _isDarkModeActivated ? 1 : 0); }
    }

    /// <summary>
    /// Specific to webgl
    /// </summary>
    public bool IsWebglDegradedMode
    {
        get { return _webglDegradeMode; }
        // Not persisted, so the flag lasts only for the current session.
        set { _webglDegradeMode = value; }
    }

    public bool IsFixedLight
    {
        get { return _isFixedLight; }
        set { _isFixedLight = value; PlayerPrefs.SetInt("IsFixedLight", _isFixedLight ? 1 : 0); }
    }

    public float LightIntensity
    {
        get { return _lightIntensity; }
        set { _lightIntensity = value; PlayerPrefs.SetFloat("LightIntensity", _lightIntensity); }
    }

    public float LightHorizontalOrientation
    {
        get { return _lightHorizontalOrientation; }
        set { _lightHorizontalOrientation = value; PlayerPrefs.SetFloat("LightHorizontalOrientation", _lightHorizontalOrientation); }
    }

    public float LightVerticalOrientation
    {
        get { return _lightVerticalOrientation; }
        set { _lightVerticalOrientation = value; PlayerPrefs.SetFloat("LightVerticalOrientation", _lightVerticalOrientation); }
    }

    public string LightColor
    {
        get { return _lightColor; }
        set
        {
            _lightColor = value;
            PlayerPrefs.SetString("LightColor", _lightColor);
        }
    }

    public Color[] GradientBackgroundColor
    {
        get { return _gradientBackgroundColor; }
        set
        {
            _gradientBackgroundColor = value;
            // Both indexes are read, so the assigned array must hold at least two colors; each
            // color goes through Utils.ColorToString before being stored.
            PlayerPrefs.SetString("MainGradientBackgroundColor", Utils.ColorToString(_gradientBackgroundColor[0]));
            PlayerPrefs.SetString("SecondaryGradientBackgroundColor", Utils.ColorToString(_gradientBackgroundColor[1]));
        }
    }

    public bool IsGradientBackgroundColor
    {
        get { return _isGradientBackgroundColor; }
        set { _isGradientBackgroundColor = value; PlayerPrefs.SetInt("IsGradientBackgroundColor", _isGradientBackgroundColor ? 1 : 0); }
    }

    public int ToolbarColor
    {
        get { return _toolbarColor; }
        set { _toolbarColor = value; PlayerPrefs.SetInt("ToolbarColor", _toolbarColor); }
    }

    public bool Perspective
    {
        get { return _perspective; }
        set { _perspective = value; PlayerPrefs.SetInt("Perspective", _perspective ? 1 : 0); }
    }

    public bool ContextualHelpDisplay
    {
        get { return _contextualHelpDisplay; }
        // LoadPlayerPrefs treats any nonzero value as true for this key, while most other flags
        // require exactly 1.
        set { _contextualHelpDisplay = value; PlayerPrefs.SetInt("ContextualHelpDisplay", _contextualHelpDisplay ? 1 : 0); }
    }

    public Color DefaultMainGradientBackgroundColor
    {
        get { return DEFAULTMAINGRADIENTBACKGROUNDCOLOR; }
    }

    public Color DefaultSecondaryGradientBackgroundColor
    {
        get { return DEFAULTSECONDARYGRADIENTBACKGROUNDCOLOR; }
    }

    public bool ExternalViewerAdvancedMode
    {
        get { return _externalViewerAdvancedMode; }
        set { _externalViewerAdvancedMode = value; PlayerPrefs.SetInt("ExternalViewerAdvancedMode", _externalViewerAdvancedMode ? 1 : 0); }
    }

    public bool ComeFromStepEditor
    {
        // The ComeFrom properties compare PreviousSceneName with exact scene names, so renaming a
        // scene means changing its string here and in the matching LoadScene call.
        get { return _previousScene == "my3DplayerStepsEditor"; }
    }

    public bool ComeFromModelViewer
    {
        get { return _previousScene == "my3DplayerModelViewer"; }
    }

    public bool ComeFromPreview
    {
        get { return _previousScene == "my3DplayerPreview"; }
    }

    public bool ComeFromPreviewVR
    {
        get { return _previousScene == "my3DplayerPreviewVR"; }
    }

    public bool ComeFromGlobal
    {
        get { return _previousScene == "my3DplayerGlobal"; }
    }

    public bool ComeFrom3DViewerFatclient
    {
        get { return _previousScene == "my3DviewerFatClient"; }
    }

    public bool ComeFromVRViewerFatclient
    {
        get { return _previousScene == "myVRviewerFatClient"; }
    }

    public bool ComeFromGenerate
    {
        get { return _previousScene == "myGenerate"; }
    }

    public bool ComeFrom3DPlayerExternalViewer
    {
        get { return _previousScene == "my3DplayerExternalViewer"; }
    }

    public bool ComeFrom3DPlayerContertTFT
    {
        get { return _previousScene == "my3DplayerConvertTFT"; }
    }

    public bool IsLoadingScene
    {
        get { return _isLoadingScene; }
    }

    public bool IsManual
    {
        get { return !string.IsNullOrEmpty(_manualId); } // return true is the player is in manual mode
    }

    public bool IsNewPlayer
    {
        // Info exists from SaveNewPlayerInfo or UpdateNewPlayerTitle until OpenPreviewScene or
        // OpenGlobalScene clears it.
        get { return _newPlayer != null; }
    }

    public ModelBackEndAttachments NewPlayerThumbnail
    {
        set { _newPlayerThumbnailAttachments = value; }
    }

    public string NewPlayerThumbnailId
    {
        // Returns an empty string when no thumbnail attachment has been given; otherwise the
        // attachment's storageId as text.
        get { return _newPlayerThumbnailAttachments == null ? "" : _newPlayerThumbnailAttachments.storageId.ToString(); }
    }

    public bool IsUpdateAssemblyPlayer
    {
        // True between BackUpIdAssemblyPlayer and either RollBackAssemblyPlayerChange or
        // ValidateAssemblyPlayerUpdate, both of which reset the backup to empty.
        get { return _idAssemblyBackUp != ""; }
    }

    public bool RecordCurrentSequence
    {
        get { return _recordCurrentSequence; }
        set { _recordCurrentSequence = value; }
    }

    public int ResolutionChooseWidth

    {
        get { return _resolutionChooseWidth; }
        set { _resolutionChooseWidth = value; }
    }

    public string PathChoose

    {
        get { return _pathChoose; }
        set { _pathChoose = value; }
    }

    public int ResolutionChooseHeight

    {
        get { return _resolutionChooseHeight; }
        set { _resolutionChooseHeight = value; }
    }

    public int ResolutionChooseFPS

    {
        get { return _resolutionChooseFPS; }
        set { _resolutionChooseFPS = value; }
    }

    public bool IsFaceToFaceModeActive { get => _isFaceToFaceModeActive; set => _isFaceToFaceModeActive = value; }

    public string my3DviewerBackgroundImage
    {
        get { return _my3DviewerBackgroundImage; }
    }

    public string myVRviewerBackgroundImage
    {
        get { return _myVRviewerBackgroundImage; }
    }

    public string my3DplayerBackgroundImage
    {
        get { return _my3DplayerBackgroundImage; }
    }

    public string my3DviewerConversionQuestionsDocumentation
    {
        // Language index 0 selects the French link and any other index the English one; the link
        // properties below follow the same rule.
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _my3DviewerConversionQuestionsDocumentationFR : _my3DviewerConversionQuestionsDocumentationEN; }
    }

    public string my3DviewerDocumentation
    {
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _my3DviewerDocumentationFR : _my3DviewerDocumentationEN; }
    }

    public string my3DviewerOptionQuestionsDocumentation
    {
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _my3DviewerOptionQuestionsDocumentationFR : _my3DviewerOptionQuestionsDocumentationEN; }
    }

    public string my3DplayerDocumentation
    {
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _my3DplayerDocumentationFR : _my3DplayerDocumentationEN; }
    }

    public string my3DplayerDocumentationFirstFoot
    {
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _my3DplayerDocumentationFirstFootFR : _my3DplayerDocumentationFirstFootEN; }
    }

    public string myCADBySysazaMy3DviewerURL
    {
        get { return InternalLangManager.Instance.GetCurrentLanguageIndex() == 0 ? _myCADBySysazaMy3DviewerURLFR : _myCADBySysazaMy3DviewerURLEN; }
    }

    #endregion

    private void Awake()
    {
        // Only a manager created after the singleton was set is destroyed here. The one built
        // inside the Instance getter runs Awake before the field is assigned, so it is kept.
        if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    private void Init()
    {
        // The three mode checks run in order and do not exclude each other. When several are true
        // the last match wins, so ExternalViewer takes precedence over UnityEditor, and
        // UnityEditor over Preview.
        if (AbstractControler.IsPreviewMode)
        {
            _currentVersion = My3DPlayerVersion.Preview;
        }

        if (AbstractControler.IsEditorMode)
        {
            _currentVersion = My3DPlayerVersion.UnityEditor;
        }

        if (AbstractControler.IsExternalViewerMode)
        {
            _currentVersion = My3DPlayerVersion.ExternalViewer;
            // In external viewer mode, a full-screen start is switched to a maximized window.
            if (Screen.fullScreen)
            {
                Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
            }
        }

        // Runs after the version is set, because LoadPlayerPrefs pushes the performance and
        // anti-aliasing settings to AbstractControler only for the global version.
        LoadPlayerPrefs();

        // Paired with the unsubscribe in OnDestroy; the handler clears _isLoadingScene after each
        // load.
        SceneManager.sceneLoaded += OnSceneLoaded;
        _previousMode = AbstractControler.Mode;
    }

    public void ForceChangeCurrentVersion(My3DPlayerVersion version)
    {
        // Records the mode before changing the version, as the scene openers do, so PreviousMode
        // reflects the state before the switch.
        _previousMode = AbstractControler.Mode;
        _currentVersion = version;
    }

    public void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void SetFirstLoadDone()
    {
        _firstLoadDone = true;
    }

    public void LoadAndCheckVersionNumberWithServer()
    {
        // The local version is loaded first so the server callback has a baseline. Without an
        // internet connection, only the local version is read and a warning is logged.
        LoadVersionNumberFromResources();
        if (ResourcesManager.Instance.IsInternetConnected())
        {
            // The server reply is handled asynchronously by GetVersionNumberFromServerJson.
            ResourcesManager.backendCommunicator.GetVersionNumber(GetVersionNumberFromServerJson);
        }
        else
        {
            Debug.LogWarning("Not connected, don't check the version and go on");
        }
    }

    protected void LoadVersionNumberFromResources()
    {
        // The resource name depends on platform and mode through VersionControl. A missing file
        // only logs an error and leaves _currentVersionControl unset, in which case
        // GetCurrentVersionControl returns an empty string.
        TextAsset versionFile = Resources.Load<TextAsset>(VersionControl.GetAppVersionNameForCurrentPlatformAndMode());
        if (versionFile != null)
        {
            VersionControl version = JsonUtility.FromJson<VersionControl>(versionFile.ToString());
            if (version != null)
            {
                _currentVersionControl = version.GetLastAppVersion();

                if (_currentVersionControl != null)
                {
                    // The timestamp string must parse as a long, or long.Parse throws. The value
                    // is read as a Windows file time, counted in 100-nanosecond intervals, and
                    // converted to local time.
                    DateTime date = DateTime.FromFileTime(long.Parse(_currentVersionControl._timestamp));
                    Debug.Log("Build date : " + date.ToLongDateString());
                }
            }
        }
        else
        {
            Debug.LogError("Version Number file not found in resources");
        }
    }

    private void GetVersionNumberFromServerJson(string jsonVersionServer)
    {
        // A reply beginning with Can't read is treated as no server file; anything else is parsed
        // as VersionControl JSON.
        if (!jsonVersionServer.StartsWith("Can't read"))
        {
            _serverVersionControl = JsonUtility.FromJson(jsonVersionServer, typeof(VersionControl)) as VersionControl;

            if (_serverVersionControl != null)
            {
                AppVersion serverAppVersion = _serverVersionControl.GetLastAppVersion();
                if (serverAppVersion != null)
                {
                    // Relies on _currentVersionControl being set by
                    // LoadVersionNumberFromResources, which LoadAndCheckVersionNumberWithServer
                    // calls before sending the request.
                    DateTime dateCurrent = DateTime.FromFileTime(long.Parse(_currentVersionControl._timestamp));
                    DateTime dateServer = DateTime.FromFileTime(long.Parse(serverAppVersion._timestamp));
                    Debug.Log("Build server date : " + dateServer.ToLongDateString());
                    // Only a strictly newer server build prompts the user; an equal timestamp
                    // counts as up to date.
                    if (dateServer > dateCurrent)
                    {
                        // HasForceUpdateToDo receives the local build date. A forced update shows
                        // a single Update button; otherwise the popup also offers Cancel. In both
                        // cases Update leads to OpenNewVersion.
                        if (_serverVersionControl.HasForceUpdateToDo(dateCurrent))
                        {
                            Debug.Log("Version not up to date, force update needed");
                            AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_UpdateVersionPopupTitle", "INTERNALM3PSYSAZA_ForceUpdateVersionPopupMessage", OpenNewVersion, "INTERNALM3PSYSAZA_Update");
                        }
                        else
                        {
                            Debug.Log("Version not up to date,no force update needed");
                            AbstractView.AbstractInstance.ShowMessagePopup("INTERNALM3PSYSAZA_UpdateVersionPopupTitle", "INTERNALM3PSYSAZA_UpdateVersionPopupMessage", OpenNewVersion, null, "INTERNALM3PSYSAZA_Cancel", "INTERNALM3PSYSAZA_Update");
                        }

                    }
                    else
                    {
                        Debug.Log("Version up to date, go on");
                    }
                }
            }
        }
        else
        {
            Debug.Log("Version file not found on server");
        }
    }

    public string GetCurrentVersionControl()
    {
        if(_currentVersionControl == null)
        {
            return "";
        }

        // Returns the raw timestamp string, not a formatted date.
        return _currentVersionControl._timestamp;
    }

    private void OpenNewVersion()
    {
        // Opens the download link and then quits the application. It needs _serverVersionControl,
        // which is only set once the server reply has been parsed.
        Application.OpenURL(_serverVersionControl.GetDownloadLink());
        Debug.Log("Open Url new version " + _serverVersionControl.GetDownloadLink() + " and quit");
        Application.Quit();
    }

    public string GetDownloadLinkFromVersionControl(AppVersionControl version)
    {
        return _serverVersionControl.GetDownloadLink(version);
    }

    public void SendStatistic(string myStat)
    {
        // Statistics go out only when the configured server is production; in any other
        // configuration this method does nothing.
        if (EditorConfigConst.SERVER == EditorConfigConst.ServerType.Prod)
        {
            if (_statisticSender == null)
            {
                _statisticSender = new StatisticSender();
            }
            _statisticSender.SendStatistic(myStat);
        }
    }

    #region WebglMemoryChecker

    private void InitWebglMemoryChecker()
    {
        if (_memoryChecker == null)
        {
            // Adds the checker to this same persistent object on first need, so it survives scene
            // loads with the manager. Each public WebGL method except GetLastMemoryWebglValue
            // calls this first.
            _memoryChecker = gameObject.AddComponent<WebglMemoryChecker>();
        }
    }

    /// <summary>
    /// Subscribe to All memory threshold event
    /// Call this method before calling the others methods in manager
    /// </summary>
    /// <param name="callback">Callback/T> method called when memory is too high to proceed without app crash or error</param>
    public void SubscribeOutOfMemoryWebgl(Callback callback)
    {
        InitWebglMemoryChecker();
        _memoryChecker.SubscribeOutOfMemoryEvent(callback);
    }

    /// <summary>
    /// Clear all subscribed outofmemory events
    /// </summary>
    public void UnsubscribeAllOutOfMemoryWebgl()
    {
        InitWebglMemoryChecker();
        _memoryChecker.ClearOutOfMemoryEvents();
    }

    public bool IsOutOfMemoryWebgl(int maxMemoryToCheck = -1)
    {
        InitWebglMemoryChecker();
        // The default of -1 is passed to the checker unchanged.
        return _memoryChecker.ForceCheckOutOfMemoryAndReturnValue(maxMemoryToCheck);
    }

    /// <summary>
    /// Display Out Of Memory Icon and Message
    /// </summary>
    public void DisplayOutOfMemoryMessageWebgl(bool isMDZipSizeIsSameThanSDZipSize = false)
    {
        InitWebglMemoryChecker();
        _memoryChecker.DisplayOutOfMemoryMessage(isMDZipSizeIsSameThanSDZipSize);
    }

    /// <summary>
    /// Add a connection to a memomory threshold reaching event (even if the memory threshold is never reached during player session).
    /// </summary>
    /// <param name="callback">Callback/T> method called when memory is too high to proceed without app crash or error</param>
    /// <param name="thresholdValue"></param>
    public void SubscribeThresholdMemoryReachedWebgl(Callback callback, uint thresholdValue = 1200)
    {
        InitWebglMemoryChecker();
        // The threshold, 1200 by default, is passed to the checker unchanged.
        _memoryChecker.SubscribeThresholdMemoryEvent(callback, thresholdValue);
    }

    public void UnsubscribeThresholdMemoryReachedyWebgl()
    {
        InitWebglMemoryChecker();
        _memoryChecker.ClearOutOfMemoryEvents();
    }

    public uint GetLastMemoryWebglValue()
    {
        // Does not call InitWebglMemoryChecker, so one of the methods above must already have
        // created the checker.
        return _memoryChecker.LastUsedMemorySizeChecked;
    }

    #endregion

    #region PlayerPrefManagement

    private void LoadPlayerPrefs()
    {
        // Each key overrides its field only when present, so fields without a saved key keep their
        // initializer default. There are two exceptions below: a missing AntiAliasingPC key
        // enables anti-aliasing, and a missing ModelDefinition key selects Medium. Enum keys are
        // cast directly from their stored ints.
        if (PlayerPrefs.HasKey("RulerDecimalNumber"))
        {
            _rulerDecimalNumber = PlayerPrefs.GetInt("RulerDecimalNumber");
        }

        if (PlayerPrefs.HasKey("UnitMeasure"))
        {
            _unitMeasure = (MeasureUnit)PlayerPrefs.GetInt("UnitMeasure");
        }

        if (PlayerPrefs.HasKey("RulerFilter"))
        {
            _rulerFilter = (RulerFilter)PlayerPrefs.GetInt("RulerFilter");
        }

        if (PlayerPrefs.HasKey("AngleUnit"))
        {
            _angleUnit = (AngleUnit)PlayerPrefs.GetInt("AngleUnit");
        }

        if (PlayerPrefs.HasKey("RulerCircleDistance"))
        {
            _rulerCircleDistance = (RulerCircleDistance)PlayerPrefs.GetInt("RulerCircleDistance");
        }

        if (PlayerPrefs.HasKey("TranslationUnit"))
        {
            _translationUnit = (MeasureUnit)PlayerPrefs.GetInt("TranslationUnit");
        }

        if (PlayerPrefs.HasKey("RotationUnit"))
        {
            _rotationUnit = (AngleUnit)PlayerPrefs.GetInt("RotationUnit");
        }

        if (PlayerPrefs.HasKey("ShowEdgeActive"))
        {
            _showEdge = PlayerPrefs.GetInt("ShowEdgeActive") == 1? true: false;
        }

        if (PlayerPrefs.HasKey("PerformanceActive"))
        {
            _performanceSettings = PlayerPrefs.GetInt("PerformanceActive") == 1 ? true : false;
            // Only the global version pushes the loaded performance setting into AbstractControler
            // right away; other versions just keep it in the field.
            if (IsGlobalVersion)
            {
                AbstractControler.AbstractInstance.SetPerformanceSetting(_performanceSettings);
            }
        }

        if (PlayerPrefs.HasKey("AutoDemoActive"))
        {
            _autoDemo = PlayerPrefs.GetInt("AutoDemoActive") == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey("AntiAliasingLevel"))
        {
            _antiAliasingLevel = PlayerPrefs.GetInt("AntiAliasingLevel");
        }

        if (PlayerPrefs.HasKey("AntiAliasingPC"))
        {
            _antialiasingSettings = PlayerPrefs.GetInt("AntiAliasingPC") == 1 ? true : false;
            if (IsGlobalVersion)
            {
                AbstractControler.AbstractInstance.SetAntiAliasingSetting(_antialiasingSettings);
            }
        }
        else
        {
            // With no saved key, anti-aliasing starts enabled even though
            // ANTIALIASINGSETTINGSDEFAULT is false.
            _antialiasingSettings = true;
            if (IsGlobalVersion)
            {
                AbstractControler.AbstractInstance.SetAntiAliasingSetting(_antialiasingSettings);
            }
        }

        if (PlayerPrefs.HasKey("ModelDefinition"))
        {
            _modelDefinitionSettings = (Definition)PlayerPrefs.GetInt("ModelDefinition");
        }
        else
        {
            _modelDefinitionSettings = Definition.Medium;
        }

        if (PlayerPrefs.HasKey("FilterTreeView"))
        {
            _filterTreeView = PlayerPrefs.GetString("FilterTreeView");
        }

        if (PlayerPrefs.HasKey("UserName"))
        {
            _userName = PlayerPrefs.GetString("UserName");
        }

        if (PlayerPrefs.HasKey("LimitPerPage"))
        {
            _limitPerPagePaginationViewer = PlayerPrefs.GetInt("LimitPerPage");
        }

        if (PlayerPrefs.HasKey("Filter"))
        {
            _filterPaginationViewer = PlayerPrefs.GetString("Filter");
        }

        if (PlayerPrefs.HasKey("SortBy"))
        {
            _sortByPaginationViewer = PlayerPrefs.GetString("SortBy");
        }

        if (PlayerPrefs.HasKey("Order"))
        {
            _orderPaginationViewer = PlayerPrefs.GetString("Order");
        }

        if (PlayerPrefs.HasKey("LimitPerPageFatclient"))
        {
            _limitPerPagePaginationFatclient = PlayerPrefs.GetInt("LimitPerPageFatclient");
        }

        if (PlayerPrefs.HasKey("FilterFatclient"))
        {
            _filterPaginationFatclient = PlayerPrefs.GetString("FilterFatclient");
        }

        if (PlayerPrefs.HasKey("SortByFatclient"))
        {
            _sortByPaginationFatclient = PlayerPrefs.GetString("SortByFatclient");
        }

        if (PlayerPrefs.HasKey("OrderFatclientr"))
        {
            _orderPaginationFatclient = PlayerPrefs.GetString("OrderFatclientr");
        }

        if (PlayerPrefs.HasKey("HighlightColorExternalViewer"))
        {
            _highlightColor = PlayerPrefs.GetString("HighlightColorExternalViewer");
        }

        if (PlayerPrefs.HasKey("IsReverseZoom"))
        {
            // Expects the True or False string written by the IsReverseZoom setter; Boolean.Parse
            // throws on any other text. The same applies to IsZoomOnCenter below.
            _isReverseZoom = Boolean.Parse(PlayerPrefs.GetString("IsReverseZoom"));
        }

        if (PlayerPrefs.HasKey("IsZoomOnCenter"))
        {
            _isZoomOnCenter = Boolean.Parse(PlayerPrefs.GetString("IsZoomOnCenter"));
        }

        if (PlayerPrefs.HasKey("TranslationSpeed"))
        {
            _translationSpeed = PlayerPrefs.GetFloat("TranslationSpeed");
        }

        if (PlayerPrefs.HasKey("RotationSpeed"))
        {
            _rotationSpeed = PlayerPrefs.GetFloat("RotationSpeed");
        }

        if (PlayerPrefs.HasKey("ZoomSpeed"))
        {
            _zoomSpeed = PlayerPrefs.GetFloat("ZoomSpeed");
        }

        if (PlayerPrefs.HasKey("CameraControlType"))
        {
            _cameraControlType =(CameraControlTypes) PlayerPrefs.GetInt("CameraControlType");
        }

        if (PlayerPrefs.HasKey("ShadowStyling"))
        {
            _shadowStyling = (ShadowStyling)PlayerPrefs.GetInt("ShadowStyling");
        }

        if (PlayerPrefs.HasKey("GroundStyling"))
        {
            _groundStyling = (GroundStyling)PlayerPrefs.GetInt("GroundStyling");
        }

        if (PlayerPrefs.HasKey("ReflectionProbeStyling"))
        {
            _reflectionProbeStyling = (ReflectionProbeStyling)PlayerPrefs.GetInt("ReflectionProbeStyling");
        }

        if (PlayerPrefs.HasKey("DisplayStyling"))
        {
            _displayStyling = (DisplayStyling)PlayerPrefs.GetInt("DisplayStyling");
        }

        if (PlayerPrefs.HasKey("MainGradientBackgroundColor"))
        {
            Color ref1;
            // The stored string is parsed as an HTML color and written into the existing array in
            // place, so the array object itself is kept.
            ColorUtility.TryParseHtmlString(PlayerPrefs.GetString("MainGradientBackgroundColor"), out ref1);
            _gradientBackgroundColor[0] = ref1;
        }

        if (PlayerPrefs.HasKey("SecondaryGradientBackgroundColor"))
        {
            Color ref2;
            ColorUtility.TryParseHtmlString(PlayerPrefs.GetString("SecondaryGradientBackgroundColor"), out ref2);
            _gradientBackgroundColor[1] = ref2;
        }

        if (PlayerPrefs.HasKey("IsGradientBackgroundColor"))
        {
            _isGradientBackgroundColor = PlayerPrefs.GetInt("IsGradientBackgroundColor") == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey("IsDarkModeActivated"))
        {
            _isDarkModeActivated = PlayerPrefs.GetInt("IsDarkModeActivated") == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey("ToolbarColor"))
        {
            _toolbarColor = PlayerPrefs.GetInt("ToolbarColor");
        }

        if (PlayerPrefs.HasKey("Perspective"))
        {
            _perspective = PlayerPrefs.GetInt("Perspective") == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey("IsFixedLight"))
        {
            _isFixedLight = PlayerPrefs.GetInt("IsFixedLight") == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey("LightIntensity"))
        {
            _lightIntensity = PlayerPrefs.GetFloat("LightIntensity");
        }

        if (PlayerPrefs.HasKey("LightHorizontalOrientation"))
        {
            _lightHorizontalOrientation = PlayerPrefs.GetFloat("LightHorizontalOrientation");
        }

        if (PlayerPrefs.HasKey("LightVerticalOrientation"))
        {
            _lightVerticalOrientation = PlayerPrefs.GetFloat("LightVerticalOrientation");
        }

        if (PlayerPrefs.HasKey("LightColor"))
        {
            _lightColor = PlayerPrefs.GetString("LightColor");
        }

        if (PlayerPrefs.HasKey("ContextualHelpDisplay"))
        {
            _contextualHelpDisplay = PlayerPrefs.GetInt("ContextualHelpDisplay") == 0 ? false : true;
        }

        if (PlayerPrefs.HasKey("ExternalViewerAdvancedMode"))
        {
            _externalViewerAdvancedMode = PlayerPrefs.GetInt("ExternalViewerAdvancedMode") == 1 ? true:false;
        }
    }

    public void SavePlayerPrefs()
    {
        // Writes every persisted field under the same keys LoadPlayerPrefs reads, so a new setting
        // needs a matching line in both methods. PlayerPrefs.Save is not called here.
        PlayerPrefs.SetInt("RulerDecimalNumber", _rulerDecimalNumber);
        PlayerPrefs.SetInt("UnitMeasure", (int)_unitMeasure);
        PlayerPrefs.SetInt("RulerFilter", (int)_rulerFilter);
        PlayerPrefs.SetInt("AngleUnit", (int)_angleUnit);
        PlayerPrefs.SetInt("RulerCircleDistance", (int)_rulerCircleDistance);
        PlayerPrefs.SetInt("TranslationUnit", (int)_translationUnit);
        PlayerPrefs.SetInt("RotationUnit", (int)_rotationUnit);
        PlayerPrefs.SetInt("ShowEdgeActive", _showEdge? 1:0);
        PlayerPrefs.SetInt("PerformanceActive", _performanceSettings ? 1 : 0);
        PlayerPrefs.SetInt("AutoDemoActive", _autoDemo ? 1 : 0);
        PlayerPrefs.SetString("FilterTreeView", _filterTreeView);
        PlayerPrefs.SetString("UserName", _userName);
        PlayerPrefs.SetInt("LimitPerPage", _limitPerPagePaginationViewer);
        PlayerPrefs.SetString("Filter", _filterPaginationViewer);
        PlayerPrefs.SetString("SortBy", _sortByPaginationViewer);
        PlayerPrefs.SetString("Order", _orderPaginationViewer);
        PlayerPrefs.SetInt("LimitPerPageFatclient", _limitPerPagePaginationFatclient);
        PlayerPrefs.SetString("FilterFatclient", _filterPaginationFatclient);
        PlayerPrefs.SetString("SortByFatclient", _sortByPaginationFatclient);
        PlayerPrefs.SetString("OrderFatclientr", _orderPaginationFatclient);
        PlayerPrefs.SetString("HighlightColorExternalViewer", _highlightColor);
        PlayerPrefs.SetString("IsReverseZoom", _isReverseZoom.ToString());
        PlayerPrefs.SetString("IsZoomOnCenter", _isZoomOnCenter.ToString());
        PlayerPrefs.SetFloat("TranslationSpeed", _translationSpeed);
        PlayerPrefs.SetFloat("RotationSpeed", _rotationSpeed);
        PlayerPrefs.SetFloat("ZoomSpeed", _zoomSpeed);
        PlayerPrefs.SetInt("CameraControlType", (int)_cameraControlType);
        PlayerPrefs.SetInt("ShadowStyling", (int)_shadowStyling);
        PlayerPrefs.SetInt("GroundStyling", (int)_groundStyling);
        PlayerPrefs.SetInt("ReflectionProbeStyling", (int)_reflectionProbeStyling);
        PlayerPrefs.SetInt("DisplayStyling", (int)_displayStyling);
        PlayerPrefs.SetInt("Perspective", _perspective?1:0);
        PlayerPrefs.SetString("MainGradientBackgroundColor", Utils.ColorToString(_gradientBackgroundColor[0]));
        PlayerPrefs.SetString("SecondaryGradientBackgroundColor", Utils.ColorToString(_gradientBackgroundColor[1]));
        PlayerPrefs.SetInt("IsGradientBackgroundColor", _isGradientBackgroundColor ? 1:0);
        PlayerPrefs.SetInt("IsDarkModeActivated", _isDarkModeActivated ? 1 : 0);
        PlayerPrefs.SetInt("ToolbarColor", _toolbarColor);
        PlayerPrefs.SetInt("IsFixedLight", _isFixedLight?1:0);
        PlayerPrefs.SetFloat("LightIntensity", _lightIntensity);
        PlayerPrefs.SetFloat("LightHorizontalOrientation", _lightHorizontalOrientation);
        PlayerPrefs.SetFloat("LightVerticalOrientation", _lightVerticalOrientation);
        PlayerPrefs.SetString("LightColor", _lightColor);
        PlayerPrefs.SetInt("ContextualHelpDisplay", _contextualHelpDisplay? 1: 0);
        PlayerPrefs.SetInt("ExternalViewerAdvancedMode", _externalViewerAdvancedMode?1:0);
        PlayerPrefs.SetInt("AntiAliasingLevel", _antiAliasingLevel);
        PlayerPrefs.SetInt("AntiAliasingPC", _antialiasingSettings ? 1 : 0);
        PlayerPrefs.SetInt("ModelDefinition", (int)_modelDefinitionSettings);
    }
    /// <summary>
    /// Set all settings to default value without clearing player prefs
    /// </summary>
    public void ResetToDefaultValuePlayerPref()
    {
        // Only fields change here; nothing is written until a setter or SavePlayerPrefs runs, so a
        // restart before that reloads the previously stored values.
        _showEdge = SHOWEDGEDEFAULT;
        _performanceSettings = PERFORMANCESETTINGSDEFAULT;
        _autoDemo = AUTODEMODEFAULT;
        _antialiasingSettings = ANTIALIASINGSETTINGSDEFAULT;
        _modelDefinitionSettings = MODELDEFINITIONSETTINGSDEFAULT;
        _rulerDecimalNumber = 1;
        _filterTreeView = FILTERTREEVIEWDEFAULT;
        _userName = USERNAMEDEFAULT;
        _contextualHelpDisplay = CONTEXTUALHELPDISPLAYDEFAULT;
        _limitPerPagePaginationViewer = 8;
        _filterPaginationViewer = "ALL";
        _sortByPaginationViewer = null;
        _orderPaginationViewer = null;
        _limitPerPagePaginationFatclient = 8;
        _filterPaginationFatclient = "ALL";
        _sortByPaginationFatclient = null;
        _orderPaginationFatclient = null;
        _highlightColor = HIGHLIGHTCOLORDEFAULT;
        _highlightColorAlpha = HIGHLIGHTCOLORALPHADEFAULT;
        _isReverseZoom = ISREVERSEZOOMDEFAULT;
        _isZoomOnCenter = ISZOOMONCENTERDEFAULT;
        _translationSpeed = TRANSLATIONSPEEDDEFAULT;
        _rotationSpeed = ROTATIONSPEEDDEFAULT;
        _zoomSpeed = 1.0f;
        _cameraControlType = CAMERACONTROLTYPEDEFAULT;
        _displayStyling = DISPLAYSTYLINGDEFAULT;
        _shadowStyling = ShadowStyling.On;
        _groundStyling = GROUNDSTYLINGDEFAULT;
        _reflectionProbeStyling = REFLECTIONPROBESTYLINGDEFAULT;
        _antiAliasingLevel = 0;
    }

    /// <summary>
    /// Resets the display settings (anti-aliasing level, background, dark mode, toolbar and light)
    /// to their constants, then persists every setting through SavePlayerPrefs.
    /// </summary>
    public void RestoreDisplayParametersExternalViewer()
    {
        Debug.Log("Restore playerPref");
        _antiAliasingLevel = ANTIALIASINGLEVELDEFAULT;
        _isGradientBackgroundColor = ISGRADIENTBACKGROUNDCOLOR;
        _isDarkModeActivated = ISDARKMODEACTIVATED;
        // A new array replaces the old one rather than editing it, so a caller still holding the
        // previous array keeps the old colors.
        _gradientBackgroundColor = new Color[2] { DEFAULTMAINGRADIENTBACKGROUNDCOLOR, DEFAULTSECONDARYGRADIENTBACKGROUNDCOLOR };
        _toolbarColor = TOOLBARCOLORDEFAULT;
        _isFixedLight = ISFIXEDLIGHTDEFAULT;
        _lightIntensity = LIGHTINTENSITYDEFAULT;
        _lightHorizontalOrientation = LIGHTHORIZONTALORIENTATIONDEFAULT;
        _lightVerticalOrientation = LIGHTVERTICALORIENTATIONDEFAULT;
        _lightColor = LIGHTCOLORDEFAULT;
        SavePlayerPrefs();
    }

    /// <summary>
    /// Resets units, ruler options, highlight color, camera control, zoom behavior and speeds to
    /// their constants, then persists all settings; the highlight alpha is not touched.
    /// </summary>
    public void RestorePersonalizationParametersExternalViewer()
    {
        _userName = USERNAMEDEFAULT;
        _filterTreeView = FILTERTREEVIEWDEFAULT;
        _unitMeasure = UNITMEASUREDEFAULT;
        _rulerDecimalNumber = RULERDECIMALNUMBERDEFAULT;
        _angleUnit = ANGLEUNITDEFAULT;
        _translationUnit = TRANSLATIONUNITDEFAULT;
        _rotationUnit = ROTATIONUNITDEFAULT;
        _rulerFilter = RULERFILTERDEFAULT;
        _rulerCircleDistance = RULERCIRCLEDISTANCEDEFAULT;
        _highlightColor = HIGHLIGHTCOLORDEFAULT;
        _cameraControlType = CAMERACONTROLTYPEDEFAULT;
        _isReverseZoom = ISREVERSEZOOMDEFAULT;
        _isZoomOnCenter = ISZOOMONCENTERDEFAULT;
        _translationSpeed = TRANSLATIONSPEEDDEFAULT;
        _rotationSpeed = ROTATIONSPEEDDEFAULT;
        _zoomSpeed = ZOOMSPEEDDEFAULT;
        SavePlayerPrefs();
    }

    #endregion

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Clears the flag set by LoadScene after any load, including loads started elsewhere
        // through SceneManager.
        _isLoadingScene = false;
    }

    public void OpenModelViewerScene(bool isNeedSetPreviousMode = true)
    {
        // With false, PreviousMode keeps whatever value it already had.
        if (isNeedSetPreviousMode)
        { 
            _previousMode = AbstractControler.Mode;
        }
        // LoadScene reads the same active scene name again, so this assignment and the one there
        // agree.
        _previousScene = SceneManager.GetActiveScene().name;
        LoadScene("my3DplayerModelViewer");
    }

    public void UpdateLocalAndOpenPreviewScene()
    {
        // Shows the loading screen and refreshes the user's player list. LocalProjectsManager then
        // checks the global mode before OpenPreviewScene runs as its callback.
        AbstractView.AbstractInstance.ShowLoadingScreen("");
        GlobalModelManager.Instance.GetAllPlayerForCurrentUser(delegate (ModelBackEndPlayers players)
        {
            LocalProjectsManager.Instance.CheckUpdateGlobalMode(OpenPreviewScene, true);
        });
    }

    public void OpenPreviewScene()
    {
        // Clears any pending new-player info and thumbnail, so the preview scene starts without
        // one.
        _newPlayer = null;
        _newPlayerThumbnailAttachments = null;
        _previousMode = AbstractControler.Mode;
        _previousScene = SceneManager.GetActiveScene().name;
        LoadScene("my3DplayerPreview");
    }

    public void OpenExternalViewerScene()
    {
        _previousMode = AbstractControler.Mode;
        _previousScene = SceneManager.GetActiveScene().name;
        LoadScene("my3DplayerExternalViewer");
    }

    public void OpenStepEditorScene()
    {
        _previousMode = AbstractControler.Mode;
        _previousScene = SceneManager.GetActiveScene().name;
        LoadScene("my3DplayerStepsEditor");
    }

    public void OpenGlobalScene()
    {
        // Switches to the Global version and records PreviousMode through
        // ForceChangeCurrentVersion before the load.
        ForceChangeCurrentVersion(My3DPlayerVersion.Global);
        _previousScene = SceneManager.GetActiveScene().name;
        _newPlayer = null;
        _newPlayerThumbnailAttachments = null;
        // Reinit manual to read after loading scene
        SetBackManuel();
        LoadScene("my3DplayerGlobal");
    }

    public void OpenGenerate3DVRScene()
    {
        _previousMode = AbstractControler.Mode;
        _previousScene = SceneManager.GetActiveScene().name;
        LoadScene("myGenerate");
    }

    private void LoadScene(string nameScene)
    {
        // Every scene opener goes through here. It records the outgoing scene, raises
        // _isLoadingScene until OnSceneLoaded runs, then loads in single mode, which replaces the
        // current scene while this manager survives.
        _previousScene = SceneManager.GetActiveScene().name;
        _isLoadingScene = true;
        SceneManager.LoadScene(nameScene);
    }

    // Preview Player Create New player

    // To create a new player, we need to :save info
    // then send new Assembly do get it id
    // then send the player info with the assembly id to get the player id

    public void SaveNewPlayerInfo(string name, string id)
    {
        // Existing info with a non-empty name is updated in place. For example, after
        // UpdateNewPlayerTitle with A, a call with B and 42 turns that same object into B and 42;
        // when the stored name is empty, a fresh object is built instead.
        if (_newPlayer != null && !String.IsNullOrEmpty(_newPlayer._name))
        {
            _newPlayer._id = id;
            _newPlayer._name = name;
        }
        else
        {
            _newPlayer = new NewPlayerInfo(name, id);
        }
    }

    public string GetNewPlayerModelId()
    {
        if (_newPlayer != null)
            return _newPlayer._id;
        else
        {
            // Logs an error and returns an empty string when no new player is pending;
            // GetNewPlayerName does the same for the name.
            Debug.LogError("Try to get the Tft id for a new player, but the new player is null");
            return "";
        }
    }

    public string GetNewPlayerName()
    {
        if (_newPlayer != null)
            return _newPlayer._name;
        else
        {
            Debug.LogError("Try to get the name for a new player, but the new player is null");
            return "";
        }
    }

    public void UpdateNewPlayerTitle(string title)
    {
        if (_newPlayer == null)
        {
            // Starts new info with an empty model id, which SaveNewPlayerInfo can fill in later.
            _newPlayer = new NewPlayerInfo(title, "");
        }
        else
        {
            _newPlayer._name = title;
        }
    }

    public void CreateNewPlayerWithSavedPlayerInfo()
    {
        // Starts the creation chain: SendNewPlayerWithParameters, AddNewPlayerCallback,
        // SendDefaultStateToBackEnd, CreateNewSequenceForNewPlayer, AddNewSequenceCallback and
        // finally ShowNewSequenceInStepEditor. Nothing happens without saved info.
        if (_newPlayer != null)
        {
            SendNewPlayerWithParameters(_newPlayer._name, _newPlayer._id, _newPlayerThumbnailAttachments);
        }
    }

    private void SendNewPlayerWithParameters(string name, string id, ModelBackEndAttachments thumbnailPlayer = null)
    {
        if (AbstractControler.Mode == UserMode.GenerateVR || AbstractControler.Mode == UserMode.Generate3D)
        {
            // The Generate modes use CreatePlayerSimple, which receives no callback here, so the
            // sequence and step-editor steps are not started from this branch.
            GlobalModelManager.Instance.CreatePlayerSimple(id, name);
        }
        else
        {
            GlobalModelManager.Instance.CreateNewPlayer(name, id, thumbnailPlayer, AddNewPlayerCallback);
        }
    }

    private void AddNewPlayerCallback(ModelBackEndPlayer newPlayer)
    {
        if (newPlayer != null)
        {
            // The null-conditional skips the add when no player list is loaded, but the player id
            // on the next line is still set.
            GlobalModelManager.Instance.CurrentUserPlayers?.players.Add(newPlayer);
            GlobalModelManager.Instance.SetPlayerId(newPlayer.id);
            // In the Generate modes the chain ends here, after the id is stored.
            if (AbstractControler.Mode != UserMode.Generate3D && AbstractControler.Mode != UserMode.GenerateVR)
            {
                ModelEditor.Instance.SendDefaultStateToBackEnd(CreateNewSequenceForNewPlayer);
            }
        }
        else
        {
            Debug.LogError("Receive a player null when try to create a new player");
        }
    }

    private void CreateNewSequenceForNewPlayer(string result)
    {
        // The new sequence is named with the localized sequence word followed by #1, for example
        // Sequence #1, and AddNewSequenceCallback receives the back end's reply.
        GlobalModelManager.Instance.CreateSequenceForCurrentPlayer(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Sequence") + " #" + 1, "", AddNewSequenceCallback);
    }

    private void AddNewSequenceCallback(ModelBackEndSequence newSequence)
    {
        if (newSequence != null)
        {
            // Assumes the new sequence has at least one step. The first step is renamed the same
            // way, for example Step #1, and saved before the step editor opens.
            GlobalModelManager.Instance.CurrentSequence.steps[0].name = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " #" + 1;
            GlobalModelManager.Instance.UpdateCurrentSequence(delegate (ModelBackEndSequence result)
            {
                LocalProjectsManager.Instance.CheckUpdateGlobalMode(ShowNewSequenceInStepEditor, true);
            });
        }
        else
        {
            Debug.LogError("Receive a ModelBackEndSequence null when try to create a new player");
        }
    }

    private void ShowNewSequenceInStepEditor()
    {
        OpenStepEditorScene();
        // The step editor scene load is requested before the loading screen is hidden.
        AbstractView.AbstractInstance.HideLoadingScreen();
    }

    // Update preview player

    public void BackUpIdAssemblyPlayer(string id)
    {
        _idAssemblyBackUp = id;
    }

    public void RollBackAssemblyPlayerChange()
    {
        // Puts the saved document id back on the current player and clears the backup. The global
        // scene opens once the back end confirms the update.
        GlobalModelManager.Instance.CurrentPlayer.documentId = _idAssemblyBackUp;
        _idAssemblyBackUp = "";
        GlobalModelManager.Instance.UpdateCurrentPlayer(delegate ()
        {
            OpenGlobalScene();
        });
    }

    public void ValidateAssemblyPlayerUpdate(string result)
    {
        // Accepts the new assembly: the backup is dropped without touching the player, and the
        // global scene opens.
        _idAssemblyBackUp = "";
        OpenGlobalScene();
    }

    public void CheckInversion()
    {
        if (_inverseCurrentSequence)
        {
            InverseSequence();
        }
    }

    private void InverseSequence()
    {
        SequenceInverser inverser = new SequenceInverser();
        // SequenceInverser calls OpenInversedSequencePopup with the new sequence id when it
        // finishes.
        inverser.InverseSequence(OpenInversedSequencePopup);
    }

    private void OpenInversedSequencePopup(int inverseSequenceId)
    {
        // The flag is cleared first, so a later CheckInversion does not start another inversion.
        // The editor is then reset and reloaded with the current player and the new sequence id.
        _inverseCurrentSequence = false;
        ViewEditor.Instance.ShowLoadingScreen("");
        ModelEditor.Instance.ResetAll(false);
        ModelEditor.Instance.SetBackToFirstTimeLoad();
        ModelEditor.Instance.LoadModels(ModelEditor.Instance.PlayerId.ToString(), inverseSequenceId.ToString());
    }

    public void SetManuel(string idManuel)
    {
        _manualId = idManuel;
    }

    private void SetBackManuel()
    {
        // Hands the manual id to GlobalModelManager with an empty sequence id, then clears it so
        // IsManual becomes false; OpenGlobalScene runs this before loading.
        if (IsManual)
        {
            GlobalModelManager.Instance.SetManuelId(_manualId);
            GlobalModelManager.Instance.SetSequenceId(string.Empty);
            _manualId = string.Empty;
        }
    }

    public string GetMeasureUnitEquivalent()
    {
        string textMeasure = "";
        // Inches map to in and Feet to ft; every other unit uses its enum name, so the default mm
        // gives mm.
        if (_unitMeasure == MeasureUnit.Inches)
        {
            textMeasure = "in";
        }
        else if (_unitMeasure == MeasureUnit.Feet)
        {
            textMeasure = "ft";
        }
        else
        {
            textMeasure = _unitMeasure.ToString();
        }
        return textMeasure;
    }
}
