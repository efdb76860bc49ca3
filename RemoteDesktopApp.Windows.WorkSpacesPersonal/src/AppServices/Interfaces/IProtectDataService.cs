/*
 * Protects a string value under a key; Unprotect takes that key and the token Protect returned.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IProtectDataService
{
    public string Protect(string key, string value);
    public string Unprotect(string key, string encryptedToken);
}
