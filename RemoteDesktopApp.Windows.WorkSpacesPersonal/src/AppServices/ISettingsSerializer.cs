/*
 * Converts a SettingsModel to serialized text and back.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface ISettingsSerializer
    {
        string Serialize(SettingsModel model);

        SettingsModel Deserialize(string json);
    }
}
