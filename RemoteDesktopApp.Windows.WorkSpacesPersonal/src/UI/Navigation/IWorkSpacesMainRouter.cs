/*
 * Each route takes a string-keyed parameter dictionary and a CancellationToken, except two:
 * ShowConnectionProgress takes an optional CancellationTokenSource, and
 * ShowWorkspaceSelectorForPolicyResolution takes nothing. Passing the source instead of a token
 * lets the progress surface request cancellation itself, not only observe it.
 */
using System.Collections.Generic;
using System.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;

/// <summary>
/// Routes the Springboard main window between its content surfaces —
/// callers must not construct or push ViewModels directly.
/// </summary>
public interface IWorkSpacesMainRouter
{
    void NavigateToRegistration(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void NavigateToWorkSpaceLayout(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowWebViewAuth(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowSsoAuth(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowConnectionProgress(
        CancellationTokenSource cts = null);

    void ShowPostAuthError(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowDisconnected(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowWorkspaceSwitching(
        Dictionary<string, object> parameters,
        CancellationToken ct);

    void ShowWorkspaceSelectorForPolicyResolution();
}
