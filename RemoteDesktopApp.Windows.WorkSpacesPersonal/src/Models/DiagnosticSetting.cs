/*
 * AdminLocalSetting pairs an admin flag, true by default, with a nullable local value;
 * DiagnosticUploadSetting holds one such pair for automatic log upload.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    public class AdminLocalSetting<T>
    {
        public bool AdminSetting { get; set; } = true;
        public T? LocalSetting { get; set; }
    }

    public class DiagnosticUploadSetting
    {
        public AdminLocalSetting<bool> AutoLogUploadSetting { get; set; } = new();
    }
}
