/*
 * Returns an identifier string for the client user through a single synchronous call.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

public interface IClientUserIdentity
{
    string GetClientUserId();
}
