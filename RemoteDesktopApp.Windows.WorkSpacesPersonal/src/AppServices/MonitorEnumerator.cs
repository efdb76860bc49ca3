using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Enumerates connected monitors and computes their scaled canvas layout.
///
/// Monitors are enumerated with EnumDisplayMonitors while the calling thread is
/// temporarily set to DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2, so the reported
/// bounds are physical pixel coordinates. The previous thread context is restored
/// immediately after enumeration.
///
/// If EnumDisplayMonitors fails or returns no monitors, WinForms Screen.AllScreens
/// is used as a fallback.
///
/// For monitor ID mapping, QueryDisplayConfig is used to resolve the Windows
/// display numbering. Falls back to sequential numbering if the API call fails.
/// </summary>
public class MonitorEnumerator : IMonitorEnumerator
{
    private static readonly ILogger _logger = TelemetryHelper.GetLauncherLogger();

    // -- EnumDisplayMonitors interop ------------------------------------------

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(
        nint hdc, nint lprcClip, MonitorEnumProc lpfnEnum, nint dwData);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFOEX lpmi);

    // -- DPI Awareness V2 interop ---------------------------------------------
    // SetThreadDpiAwarenessContext returns the PREVIOUS awareness context so
    // we can restore it after enumeration.
    //
    // This call is scoped to the CALLING thread only; SetProcessDpiAwarenessContext
    // would change the entire launcher process.
    [DllImport("user32.dll")]
    private static extern nint SetThreadDpiAwarenessContext(nint dpiContext);

    /// <summary>
    /// Pseudo-handle value the user32 API defines for per-monitor V2 awareness.
    /// </summary>
    private static readonly nint DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new(-4);

    // -- QueryDisplayConfig interop (for Windows display numbering) ----------
    // Uses QDC_ONLY_ACTIVE_PATHS. DisplayConfigGetDeviceInfo reads GDI device
    // names (e.g. "\\.\DISPLAY1") that we cross-reference with
    // EnumDisplayMonitors to build the map.

    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(
        int flags, out int numPathArrayElements, out int numModeInfoArrayElements);

    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(
        int flags, ref int numPathArrayElements,
        [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
        ref int numModeInfoArrayElements,
        [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
        nint currentTopologyId);

    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(
        ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

    // Upper and lower bounds for the widest rendered monitor box in pixels
    // on the 400x250 canvas.
    private const double MaxBoxWidth = 110.0;
    private const double MinBoxWidth = 70.0;

    private const double MaxCanvasWidth = 400.0;
    private const double MaxCanvasHeight = 250.0;

    private const int MONITORINFOF_PRIMARY = 0x00000001;
    private const int CCHDEVICENAME = 32;

    // QueryDisplayConfig flags
    private const int QDC_ONLY_ACTIVE_PATHS = 0x00000002;

    // DISPLAYCONFIG_DEVICE_INFO_TYPE
    private const int DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1;

    public IReadOnlyList<MonitorInfo> GetConnectedMonitors()
    {
        var rawScreens = EnumerateMonitorsWithDpiAwareness();

        // No monitors from either source gives an empty list, which also keeps Min and Max below
        // from throwing on an empty sequence.
        if (rawScreens.Count == 0)
        {
            return Array.Empty<MonitorInfo>();
        }

        // Sort left-to-right then top-to-bottom for consistent ordering
        rawScreens = rawScreens
            .OrderBy(s => s.Bounds.Left)
            .ThenBy(s => s.Bounds.Top)
            .ToList();

        var minX = rawScreens.Min(s => s.Bounds.Left);
        var minY = rawScreens.Min(s => s.Bounds.Top);
        var maxX = rawScreens.Max(s => s.Bounds.Right);
        var maxY = rawScreens.Max(s => s.Bounds.Bottom);

        // Extent of the whole virtual desktop in physical pixels; minX and minY may be negative
        // when a monitor sits left of or above the primary.
        var totalWidth = maxX - minX;
        var totalHeight = maxY - minY;

        // Guards the divisions below against zero.
        if (totalWidth <= 0) totalWidth = 1;
        if (totalHeight <= 0) totalHeight = 1;

        var scaleX = MaxCanvasWidth / totalWidth;
        var scaleY = MaxCanvasHeight / totalHeight;
        // The smaller scale makes the whole desktop fit 400x250 while keeping aspect ratio.
        // Example: two 1920x1080 side by side give 3840x1080, scaleX about 0.104, scaleY about
        // 0.231, scale about 0.104.
        var scale = Math.Min(scaleX, scaleY);

        // Clamp scale so the widest monitor's rendered box stays within
        // MinBoxWidth (70px) and MaxBoxWidth (110px).
        var maxMonitorWidth = rawScreens.Max(s => (double)s.Bounds.Width);
        // This clamp overrides the fit-to-canvas scale, so a wide multi-monitor layout can
        // overflow 400x250. In the example 1920 * 0.104 = 200 is above 110, so scale becomes
        // 110/1920, about 0.0573, and the total is about 220 px wide.
        var boxWidth = maxMonitorWidth * scale;
        if (boxWidth > MaxBoxWidth)
        {
            scale = MaxBoxWidth / maxMonitorWidth;
        }
        else if (boxWidth < MinBoxWidth)
        {
            scale = MinBoxWidth / maxMonitorWidth;
        }

        // -- Windows Display Numbering ----------------------------------------
        // Use QueryDisplayConfig to get the Windows display numbers.
        // Falls back to sequential numbering (1, 2, 3...) if the API fails.
        var displayNumberMap = GetWindowsDisplayNumbers();

        _logger.Info("[MonitorEnumerator] QueryDisplayConfig returned {0} display number mapping(s)", displayNumberMap.Count);

        var monitors = rawScreens.Select((screen, index) =>
        {
            var width = screen.Bounds.Width;
            var height = screen.Bounds.Height;

            // MinBoxWidth floors every box, so a small monitor beside a large one renders wider
            // than its true proportion and can overlap its neighbour's offset.
            var boxW = Math.Max(MinBoxWidth, width * scale);
            // Height follows the box width to keep the monitor's aspect ratio; 0.6 is used only
            // when height is not positive. A zero width with positive height would divide by zero
            // here.
            var boxH = height > 0 ? (boxW * height / width) : boxW * 0.6;

            // Offsets are relative to the top-left of the desktop bounding box, so the leftmost
            // and topmost monitors sit at 0.
            var offsetX = (screen.Bounds.Left - minX) * scale;
            var offsetY = (screen.Bounds.Top - minY) * scale;

            // Look up the Windows display number by GDI device name.
            // Falls back to sequential index (1-based) if the map doesn't have this device.
            var displayNumber = displayNumberMap.GetValueOrDefault(screen.DeviceName, index + 1);

            return new MonitorInfo
            {
                DeviceId = screen.DeviceName,
                DisplayIndex = displayNumber,
                Resolution = $"{width}x{height}",
                IsPrimary = screen.IsPrimary,
                BoxWidth = Math.Round(boxW),
                BoxHeight = Math.Round(boxH),
                OffsetX = Math.Round(offsetX),
                OffsetY = Math.Round(offsetY),
                BoundsX = screen.Bounds.Left,
                BoundsY = screen.Bounds.Top,
                BoundsWidth = width,
                BoundsHeight = height
            };
        }).ToList();

        _logger.Info("[MonitorEnumerator] Enumerated {0} monitor(s): {1}",
            monitors.Count,
            string.Join(", ", monitors.Select(m =>
                $"#{m.DisplayIndex} '{m.DeviceId}' {m.Resolution} @({m.BoundsX},{m.BoundsY}) primary={m.IsPrimary}")));
        return monitors;
}

    /// <summary>
    /// Enumerates monitors with Per-Monitor DPI Awareness V2 active.
    /// Returns DPI-aware RawScreenInfo list (physical pixel coordinates).
    /// </summary>
    private static List<RawScreenInfo> EnumerateMonitorsWithDpiAwareness()
    {
        var results = new List<RawScreenInfo>();

        // Set V2 DPI awareness for this thread before enumeration.
        nint previousContext = IntPtr.Zero;
        bool dpiContextChanged = false;

        try
        {
            // A zero return means the call failed, so there is nothing to restore afterwards.
            previousContext = SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
            dpiContextChanged = previousContext != IntPtr.Zero;
        }
        catch (EntryPointNotFoundException)
        {
            // SetThreadDpiAwarenessContext may not be available on older Windows
            // versions. In that case, enumerate without changing the context.
        }

        try
        {
            // The lambda captures results, so each monitor adds to the list while
            // EnumDisplayMonitors runs.
            if (!EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                new MonitorEnumProc((hMonitor, hdcMonitor, lprcMonitor, dwData) =>
                {
                    // cbSize must be set to the size of the extended struct so GetMonitorInfo
                    // fills szDevice.
                    var info = new MONITORINFOEX
                    {
                        cbSize = Marshal.SizeOf<MONITORINFOEX>()
                    };

                    if (GetMonitorInfo(hMonitor, ref info))
                    {
                        results.Add(new RawScreenInfo
                        {
                            DeviceName = info.szDevice,
                            Bounds = info.rcMonitor,
                            IsPrimary = (info.dwFlags & MONITORINFOF_PRIMARY) != 0
                        });
                    }

                    // Returning true continues enumeration; a monitor whose info call fails is
                    // skipped, not fatal.
                    return true;
                }), IntPtr.Zero) || results.Count == 0)
            {
                // EnumDisplayMonitors failed or returned nothing  fall back to WinForms.
                results = FallbackToWinForms();
            }
        }
        finally
        {
            // Restore the previous DPI awareness context for this thread.
            if (dpiContextChanged)
            {
                // Restored in finally so an exception or the fallback path never leaves this
                // thread in V2 awareness.
                SetThreadDpiAwarenessContext(previousContext);
            }
        }

        return results;
    }

    /// <summary>
    /// Falls back to WinForms Screen.AllScreens when EnumDisplayMonitors fails.
    /// Resets the WinForms cached screens first to ensure fresh data.
    /// </summary>
    private static List<RawScreenInfo> FallbackToWinForms()
    {
        // Reset WinForms cached screens so we get fresh data
        try
        {
            // Screen caches its list in a non-public static; the method and field names differ
            // across framework builds, so each is tried by reflection and missing ones are
            // skipped.
            var resetMethod = typeof(Screen).GetMethod("ResetAllScreens",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (resetMethod != null)
            {
                resetMethod.Invoke(null, null);
            }
            else
            {
                var screensField = typeof(Screen).GetField("screens",
                    BindingFlags.Static | BindingFlags.NonPublic) ?? typeof(Screen).GetField("_screens",
                    BindingFlags.Static | BindingFlags.NonPublic) ?? typeof(Screen).GetField("s_screens",
                    BindingFlags.Static | BindingFlags.NonPublic);
                screensField?.SetValue(null, null);
            }
        }
        catch
        {
            // Best effort
        }

        // Screen bounds follow the process's DPI awareness rather than the V2 context, so these
        // may be logical rather than physical pixels.
        return Screen.AllScreens.Select(s => new RawScreenInfo
        {
            DeviceName = s.DeviceName,
            Bounds = new RECT
            {
                Left = s.Bounds.Left,
                Top = s.Bounds.Top,
                Right = s.Bounds.Right,
                Bottom = s.Bounds.Bottom
            },
            IsPrimary = s.Primary
        }).ToList();
    }

    /// <summary>
    /// Maps GDI device names (e.g. "\\.\DISPLAY1") to their Windows display numbers (1, 2, 3).
    /// Uses QueryDisplayConfig with QDC_ONLY_ACTIVE_PATHS.
    /// Falls back to an empty map if the API call fails.
    /// </summary>
    private static Dictionary<string, int> GetWindowsDisplayNumbers()
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // Nonzero return codes are Win32 errors; an empty map makes every monitor use the
            // sequential fallback.
            if (GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS,
                out var numPaths, out var numModes) != 0)
            {
                return map;
            }

            var paths = new DISPLAYCONFIG_PATH_INFO[numPaths];
            var modes = new DISPLAYCONFIG_MODE_INFO[numModes];
            
            // numPaths is passed by ref and may shrink, so the loop uses the returned count, not
            // the array length.
            if (QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref numPaths, paths,
                ref numModes, modes, IntPtr.Zero) != 0)
            {
                return map;
            }

            // Numbers follow the order of active paths, deduplicated by device name, so clone
            // paths sharing a source get one number.
            int sequence = 1;

            for (int i = 0; i < numPaths; i++)
            {
                // The header size must be the full request struct so the API has room for the
                // device name.
                var requestPacket = new DISPLAYCONFIG_SOURCE_DEVICE_NAME
                {
                    header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
                    {
                        type = DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME,
                        size = Marshal.SizeOf<DISPLAYCONFIG_SOURCE_DEVICE_NAME>(),
                        adapterId = paths[i].sourceInfo.adapterId,
                        id = paths[i].sourceInfo.id
                    }
                };

                if (DisplayConfigGetDeviceInfo(ref requestPacket) == 0)
                {
                    var deviceName = requestPacket.viewGdiDeviceName;
                    if (!string.IsNullOrEmpty(deviceName) && !map.ContainsKey(deviceName))
                    {
                        map[deviceName] = sequence;
                        sequence++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("[MonitorEnumerator] GetWindowsDisplayNumbers failed: {0}. Falling back to sequential numbering.", ex.Message);
        }

        return map;
    }

    private delegate bool MonitorEnumProc(nint hMonitor, nint hdcMonitor, nint lprcMonitor, nint dwData);

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
        public int Width => Right - Left;
        public int Height => Bottom - Top;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MONITORINFOEX
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
        public string szDevice;
    }

    // -- QueryDisplayConfig structs (matching Win32 API) ----------------------

    private struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
    {
        public int type;
        public int size;
        public LUID adapterId;
        public uint id;
    }

    private struct DISPLAYCONFIG_RATIONAL
    {
        public uint Numerator;
        public uint Denominator;
    }

    private struct DISPLAYCONFIG_PATH_SOURCE_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        public uint statusFlags;
    }

    private struct DISPLAYCONFIG_PATH_TARGET_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        public uint outputTechnology;
        public uint rotation;
        public uint scaling;
        public DISPLAYCONFIG_RATIONAL refreshRate;
        public uint scanLineOrdering;
        /// <summary>
        /// Win32 BOOL is 4 bytes, which matches the default marshalling of bool in these sequential
        /// structs.
        /// </summary>
        public bool targetAvailable;
        public uint statusFlags;
    }

    private struct DISPLAYCONFIG_PATH_INFO
    {
        public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
        public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
        public uint flags;
    }

    private struct DISPLAYCONFIG_MODE_INFO
    {
        public uint infoType;
        public uint id;
        public LUID adapterId;
        /// <summary>
        /// Stands in for the 64-byte union of mode info so each array element has the native size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] modeUnion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
        public string viewGdiDeviceName;
    }

    /// <summary>
    /// Internal DTO: raw screen bounds and device info before layout is computed.
    /// </summary>
    private class RawScreenInfo
    {
        public string DeviceName { get; set; } = "";
        public RECT Bounds { get; set; }
        public bool IsPrimary { get; set; }
    }
}
