/*
 * Checks internet reachability asynchronously for a given registration code and returns a
 * structured result.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

public interface IInternetReachabilityChecker
{
    Task<InternetReachabilityResult> CheckAsync(string registrationCode);
}
