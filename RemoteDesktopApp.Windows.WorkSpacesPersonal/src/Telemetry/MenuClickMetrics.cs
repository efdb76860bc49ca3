/*
 * Records menu-click telemetry under the "MenuClick" operation, counting each click as 1 and
 * optionally tagging it with a "Value" dimension; every call does nothing for a null sink and
 * swallows sink exceptions.
 */
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

internal static class MenuClickMetrics
{
    public static void Emit(IMetricsSink? sink, string metricName)
    {
        try { sink?.Record("MenuClick", metricName, 1); }
        catch { /* best-effort */ }
    }

    public static void EmitToggle(IMetricsSink? sink, string metricName, bool enabled)
    {
        // A toggle records Value "1" when enabled and "0" when disabled.
        EmitWithValue(sink, metricName, enabled ? "1" : "0");
    }

    public static void EmitWithValue(IMetricsSink? sink, string metricName, string value)
    {
        try
        {
            sink?.Record("MenuClick", metricName, 1,
                new Dictionary<string, string> { ["Value"] = value });
        }
        catch { /* best-effort */ }
    }
}
