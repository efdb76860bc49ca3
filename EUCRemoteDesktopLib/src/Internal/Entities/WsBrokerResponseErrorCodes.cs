/*
 * Error code strings matched as exact, upper case values. Ordinary string equality would not treat
 * different casing as a match.
 */
namespace EUCRemoteDesktopLib.Internal.Entities;

internal static class WsBrokerResponseErrorCodes
{
    public const string InvalidInput = "INVALID_INPUT";
    public const string AccessDenied = "ACCESS_DENIED";
    public const string ServiceUnavailable = "SERVICE_UNAVAILABLE";
    public const string UserAuthFailure = "USER_AUTH_FAILURE";
    public const string DeviceAuthFailure = "DEVICE_AUTH_FAILURE";
    public const string WorkspaceInvalidState = "WORKSPACE_INVALID_STATE";
    public const string UnauthorizedRequest = "UNAUTHORIZED_REQUEST";
    public const string ResourceNotFound = "RESOURCE_NOT_FOUND";
    public const string OldClientVersion = "OLD_CLIENT_VERSION";
    public const string OldHostVersion = "OLD_HOST_VERSION";
    public const string FallbackLoginRequired = "FALLBACK_LOGIN_REQUIRED";
    public const string PoolInsufficientCapacityFailure = "POOL_INSUFFICIENT_CAPACITY_FAILURE";
    /// <summary>
    /// The member name has a Pool prefix that the value lacks. The string compared is
    /// SESSION_CLEANUP_INPROGRESS_FAILURE.
    /// </summary>
    public const string PoolSessionCleanupInprogressFailure = "SESSION_CLEANUP_INPROGRESS_FAILURE";
}
