namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;

/// <summary>
/// Display forms of desktop details shown in the workspace information dialogs.
/// </summary>
public static class WorkspaceDisplayFormatters
{
    /// <summary>
    /// The compute type name without its description, as the change-compute dialog shows it:
    /// "PERFORMANCE-GRITTY" gives "PERFORMANCE"; a value with no '-' is shown whole.
    /// </summary>
    public static string FormatComputeType(string computeType)
    {
        if (string.IsNullOrEmpty(computeType))
        {
            return "";
        }

        var dashIndex = computeType.IndexOf('-');
        return dashIndex > 0 ? computeType[..dashIndex] : computeType;
    }
}
