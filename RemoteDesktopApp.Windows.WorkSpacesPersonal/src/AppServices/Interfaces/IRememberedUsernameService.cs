/*
 * Handles remember-me per registration code: reads and sets the local remember-me flag, and gets,
 * saves or clears the remembered username, all asynchronously.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IRememberedUsernameService
{
    Task<bool> IsRememberMeEnabled(string registrationCode);
    Task SetRememberMeLocalSetting(string registrationCode, bool value);
    Task<string> GetUserName(string regCode);
    Task SaveUserName(string regCode, string username);
    /// <summary>
    /// Clears the remembered username for <paramref name="regCode"/>.
    /// </summary>
    Task ClearUsername(string regCode);
}
