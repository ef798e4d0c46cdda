using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Gets monitor-specific properties of a display device having only a handle to a window.
/// </summary>
public class WindowsDPIScalingParameter
{
    /// <summary>
    /// Determines which DPI is measured using the method.
    /// </summary>
	public enum MONITOR_DPI_TYPE
	{
        /// <summary>
        /// Effective DPI.
        /// </summary>
        MDT_EFFECTIVE_DPI = 0,
        /// <summary>
        /// The angular DPI.
        /// </summary>
        MDT_ANGULAR_DPI,
        /// <summary>
        /// The raw DPI.
        /// </summary>
		MDT_RAW_DPI,
        /// <summary>
        /// Default (MDT_Effective_DPI is currently the only possible value for this enum)
        /// </summary>
		MDT_DEFAULT
	}

    private DPIScalingWindows _DPIScalingWindows;

    #region API
    /// <summary>
    /// Access to the size, in pixels, of a specified display parameter.
    /// </summary>
    /// <param name="nIndex">Display parameter to be retrieved</param>
    /// <returns>The return value is the requested system metric or configuration setting. The return value is a negative number if the nIndex parameter is not valid.</returns>
    [DllImport("user32.dll")]
	public static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// Access to the size, in pixels, of a specified display parameter based on the specified DPI value.
    /// </summary>
    /// <param name="nIndex">Display parameter to be retrieved</param>
    /// <param name="dpi">The DPI to be used in metrics calculations.</param>
    /// <returns>The return value is the requested system metric or configuration setting. The return value is a negative number if the nIndex parameter is not valid.</returns>
    [DllImport("user32.dll")]
    public static extern int GetSystemMetricsForDpi(int nIndex, uint dpi);

    /// <summary>
    /// The native call returns an HRESULT that is not read here; only the out DPI values are used.
    /// </summary>
    [DllImport("Shcore.dll")]
    private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll")]
	public static extern IntPtr MonitorFromWindow(long hWnd, uint nIndex);

    [DllImport("user32.dll")]
	public static extern long GetActiveWindow();
	#endregion // API
	/// <summary>
	/// Casts the horizontal effective DPI of the monitor under the active window straight to
	/// DPIScalingWindows, so each enum value has to equal its DPI number for the cast to land on a
	/// named member. The vertical DPI is read but not used.
	/// </summary>
	public static DPIScalingWindows GetDPIScalingWindowsType()
	{
		uint dpiX, dpiY;
		GetDpiForMonitor(MonitorFromWindow(GetActiveWindow(), 0), MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out dpiX, out dpiY);
		return ((DPIScalingWindows)dpiX);
	}

	public static Vector2 GetRealScreenResolution()
	{
		return new Vector2(GetSystemMetrics(61), GetSystemMetrics(62));
	}

	/// <summary>
	/// Unity's Screen.dpi is 0 when the DPI cannot be determined, so callers can receive 0.
	/// Fractional values are truncated by the uint cast.
	/// </summary>
	public static uint GetDPIScalingWindowsValue()
	{
    return (uint)Screen.dpi;
	}
}
