// The launch mode behind My3DplayerManager.FirstModeLaunch (None until a controller sets it), and the other names the code compares it under (ControlerPreview.LaunchMode is nested in ControlerPreview).
public enum FirstModeLaunch
{
    None,
    Started,
    ModelViewer,
    PUBLICATION,
    Generate3D,
    Edition,
    Globale
}

public static class FirstModLaunch
{
    public const FirstModeLaunch PUBLICATION = FirstModeLaunch.PUBLICATION;
}

public static class Fl3DMode
{
    public const FirstModeLaunch Started = FirstModeLaunch.Started;
}

public static class LaunchMode
{
    public const FirstModeLaunch Edition = FirstModeLaunch.Edition;
}
