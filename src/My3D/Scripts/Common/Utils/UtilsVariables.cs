public class UtilsVariables
{

    public static bool DisplayReturnButtonInPreviewWebGl; // display return button in case of webgl

    public static bool DisplayReturnButtonInExternalViewerWebGl; // display return button in case of webgl

    public enum Plans
    {
        PlanXY,
        PlanXZ,
        PlanYZ,
        Custom,
        None
    }

    /// <summary>
    /// Underlying values follow declaration order, so inserting or reordering entries shifts the
    /// numbers of every later entry.
    /// </summary>
    public enum DownloadVersion
    {
        PCInstaller,
        VRInstaller,
        PCPortable,
        VRPortable,
        Android,
        IOS,
        PCEditorInstaller,
        PCEditorPortable,
        PCExternalViewInstaller,
        PCExternalViewerPortable, VRViewer, M3PViewer
    }

    public static bool IsCamFirstAnimInitDone;

    public static BreakPoint breakPoint;
}
