// The project's shared enums, with the values the code uses; where an int is cast to one, the order is the one the code relies on.
using System;

// The application mode a scene's controller runs in (serialized on the controllers as _mode).
public enum UserMode
{
    Global,
    Generate3D,
    GenerateVR,
    Preview,
    StepEditor,
    ModelViewer,
    ExternalViewer,
    PreviewSandBoxVR,
    My3DViewer,
    MyVRViewer
}

public enum ProjectType
{
    Player,
    Manuel,
    Studio = Player   // the player's older name (ModelPreview)
}

public enum GlobalPlayerState
{
    Loading,
    Menu,
    Scene3D,
    EditionMode,
    MeasureState
}

// AnimationPanelViewEditor.OnClickMode casts its button's int to this: None, then the tabs in the panel's order.
public enum AnimationType
{
    None,
    Translation,
    Rotation,
    Alpha,
    BlinkColor,
    Annotation,
    Exploded,
    CrossSection,
    Ruler,
    Material,
    Null
}

// Menus list Enum.GetValues and cast the chosen index back: the values are 0..n-1 in this order (also stored in PlayerPrefs as an int).
public enum MeasureUnit
{
    none,
    mm,
    cm,
    dm,
    m,
    Inches,
    Feet
}

public enum AngleUnit
{
    degrees,
    radians
}

// Which edge entities the ruler picks; combined with | and &~, tested with HasFlag.
[Flags]
public enum RulerFilter
{
    None = 0,
    Vertex = 1,
    Edge = 2,
    Face = 4,
    BoundingBox = 8,
    All = Vertex | Edge | Face | BoundingBox
}

public enum RulerCircleDistance
{
    CenterToCenter,
    MinimumDistance,
    MaximumDistance
}

public enum RulerToolMode
{
    None,
    Default,
    Radius,
    Diameter,
    Line,
    BetweenPoints,
    Curve,
    Angle,
    FaceToFace
}

public enum SandboxMode
{
    None,
    Transform,
    Ruler,
    ExplodedView,
    CrossSection,
    Annotation
}

// The render buttons' order: the first and the last show edges.
public enum DisplayStyling
{
    RenderShadowAndEdge,
    RenderShadowOnly,
    EdgeOnly
}

public enum ShadowStyling
{
    On,
    Off,
    ShadowOnly
}

// UIRenderPanelHeaderMenuExternalViewer picks its button with (int)value - 1: values run from 1 in the buttons' order.
public enum GroundStyling
{
    GroundVisible = 1,
    GroundInvisible,
    NoGround
}

public enum ReflectionProbeStyling
{
    ReflectionProbeOne = 1,
    ReflectionProbeTwo,
    ReflectionProbeThree,
    ReflectionProbeFour,
    ReflectionProbeFive,
    ReflectionProbeNone
}

// My3DplayerManager.ToolbarColor stores the int: 0 automatic, 1 black, 2 white (OptionsPopupView's dropdown).
public enum ToolbarColor
{
    backGroundAuto,
    black,
    white
}

// The builds whose version file (VersionControl<name>) and download link the code looks up.
public enum AppVersionControl
{
    PreviewPC,
    PreviewVR,
    PreviewAndroid,
    PreviewIOS,
    ExternalViewerPC,
    ExternalViewerAndroid,
    ExternalViewerIOS,
    EditorPC,
    My3DViewerPC,
    My3DViewerAndroid,
    My3DVieweriOS,
    MyVRViewerPC,
    WebGL
}

// What an edge snap found (EntityParameters.type).
public enum EntityType
{
    Point,
    Line,
    Circle,
    Curve,
    Face
}

public enum EdgeSelectionType
{
    Default,
    Circle,
    StraightLine,
    NonStraightLine,
    BetweenPoints
}

// An edge's kind in the assembly XML (Line, Circle, Ellipse, CurveTft, Polyline, Hyperbola, Parabola).
public enum EdgeType
{
    None,
    Line,
    Circle,
    Ellipse,
    CurveTft,
    Polyline,
    Hyperbola,
    Parabol
}

// The face of the model's box (corners A..H) that a point lies on.
public enum FaceIntersetion
{
    NONE,
    ADCB,
    AEFB,
    AEHD,
    FEHG,
    FGCB,
    HGCD
}

// The cross-section gizmo handle being dragged.
public enum SelectedObjects
{
    None,
    Arrow,
    ArcX,
    ArcY
}

public enum AttachPanelPoint
{
    LeftRightMiddle,
    TopBottomMiddle,
    LeftMiddle
}

public enum InstantType
{
    None,
    Instant,
    Animation,
    Instant_Animation
}

// The definition of a model's glb: the document's _sd, _md and _hd zips.
public enum ModelVersion
{
    SD,
    MD,
    HD
}

// Mouse buttons (Input.GetMouseButton takes the int).
public enum ChoiceKeyMouse
{
    RotationClicking = 0,
    TranslationClicking = 1,
    ZoomClicking = 2
}

// Windows' display scaling, as the monitor's effective DPI.
public enum DPIScalingWindows
{
    Scale100 = 96,
    Scale125 = 120,
    Scale150 = 144,
    Scale175 = 168,
    Scale200 = 192,
    Scale225 = 216,
    Scale250 = 240,
    Scale300 = 288,
    Scale350 = 336
}
