// The launch mode behind My3DplayerManager.FirstModeLaunch (None until a controller sets it).
public enum FirstModeLaunch
{
    /// <summary>
    /// First value (0), so an unset field of this type reads None.
    /// </summary>
    None,
    Started,
    ModelViewer,
    PUBLICATION,
    Generate3D,
    Edition,
    Globale
}
