/*
 * Builds the feedback context for the stage before a session starts. It stamps the client version
 * and fixed platform and service tags, takes the region key of the current registration and the
 * session id from the shared metrics session state. Both dependencies are null-checked when the
 * instance is built.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Feedback context provider for WSP desktops (registrations, no session metadata available yet).
/// </summary>
internal sealed class PreSessionFeedbackContextProvider(
    IRegistrationStore registrationStore,
    MetricsSessionState sessionState) : IFeedbackContextProvider
{
    private readonly IRegistrationStore _registrationStore = ThrowIf.Argument.IsNull(registrationStore);
    private readonly MetricsSessionState _sessionState = ThrowIf.Argument.IsNull(sessionState);

    /// <summary>
    /// A new context is built on each call, so the region stays null until a registration exists
    /// and later calls pick up a changed session id.
    /// </summary>
    public FeedbackContext BuildContext() => new()
    {
        ClientVersion = ClientVersionHelper.GetClientVersion(),
        Platform = "Windows",
        Service = "WSP-PreSession",
        Region = _registrationStore.GetCurrentRegistration()?.RegionKey,
        SessionId = _sessionState.SessionId,
    };
}
