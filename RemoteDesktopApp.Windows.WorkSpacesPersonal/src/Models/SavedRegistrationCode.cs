/*
 * Settings saved for a single registration code: the code, its region key and optional labels,
 * plus admin/local pairs for remember-me, log level and diagnostic upload.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    public class SavedRegistrationCode
    {
        public string RegistrationCode { get; set; } = "";
        public string RegionKey { get; set; } = "";
        public string? CustomDescription { get; set; }
        public string? OrgName { get; set; }
        /// <summary>
        /// Each AdminLocalSetting is created by default, so these are never null on a new instance.
        /// </summary>
        public AdminLocalSetting<bool> RememberMeSetting { get; set; } = new();
        public AdminLocalSetting<int> LogLevelSetting { get; set; } = new();
        public DiagnosticUploadSetting DiagnosticUploadSetting { get; set; } = new();
    }
}
