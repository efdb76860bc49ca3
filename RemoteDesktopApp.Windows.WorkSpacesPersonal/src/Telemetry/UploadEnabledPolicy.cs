using Amazon.CalmeNix.LogUploader;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Platform implementation of IUploadEnabledChecker for WorkSpaces Personal.
/// Gates uploads by region telemetry config + admin policy + user setting.
/// </summary>
internal sealed class UploadEnabledPolicy : IUploadEnabledChecker
{
    private readonly ISettingsService _settingsService;
    private string _regionKey;
    private bool _adminEnabled;

    public UploadEnabledPolicy(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Sets the region and admin policy that will be used for upload decisions.
    /// </summary>
    public void SetSessionRegistration(string regionKey, bool adminEnabled)
    {
        _regionKey = regionKey;
        _adminEnabled = adminEnabled;
    }

    /// <summary>
    /// Returns true when all three conditions are satisfied:
    /// 1. The region has LogUploadEnabled = true
    /// 2. The admin policy allows upload
    /// 3. The user has AutoLogUpload enabled in settings
    /// </summary>
    public bool IsUploadEnabled()
    {
        // No region registered yet means uploads stay off.
        if (string.IsNullOrEmpty(_regionKey))
            return false;

        if (!Regions.All.TryGetValue(_regionKey, out var region))
            return false;

        // All three must be true. Non-short-circuit & still reads the user setting when an earlier
        // value is false.
        return region.IsLogUploadEnabled
            & _adminEnabled
            & _settingsService.Settings.AutoLogUpload;
    }
}
