using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Authenticate;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetAuthInfo;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetResources;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;

/// <summary>
/// Deserialization object for the WsBroker REST responses
/// </summary>
internal class WsBrokerResponse
{
    /// <summary>
    /// Matched as a substring of an AllocateResource INVALID_INPUT message, so only part of the
    /// broker's wording is needed.
    /// </summary>
    public static readonly string PARTIAL_HOST_VERSION_MISMATCHED_MSG = "Incompatible hostVersion";
    public static readonly string INVALID_INPUT_CODE = "INVALID_INPUT";
    public string? __type { get; set; }
    public string? Message { get; set; }
    public string? Code { get; set; }

    /// <summary>
    /// Code takes precedence over __type, so a response carrying both is mapped by its Code. With
    /// neither set the method returns quietly.
    /// </summary>
    public void ThrowOnError()
    {
        if (this.Code != null)
        {
            // Determine which ErrorCode to use based on the response type and error code
            var errorCode = GetErrorCode(this);
            // The thrown error keeps the broker's raw code, message and __type next to the mapped
            // ErrorCode.
            throw new WorkspacesBrokerException(new(this.Code, this.Message, __type), errorCode);
        }
        // '__type' is populated when there is Validation Exception thrown from the broker 
        // Checking the same as we don't have 'code' to look out for in that case
        else if (__type == "com.amazon.coral.validate#ValidationException")
        {
            var errorCode = ErrorCode.InvalidInput;
            // A validation fault carries no Code, so the literal INVALID_INPUT is reported and the
            // mapping in GetErrorCode is skipped.
            throw new WorkspacesBrokerException(new("INVALID_INPUT", this.Message, __type), errorCode);
        }
    }

    /// <summary>
    /// Maps broker response error codes to ErrorCode based on the response type and error code.
    /// Different response types have different error code semantics, so we need to check 
    /// both the response type and the specific error code to determine the correct ErrorCode.
    /// </summary>
    private static ErrorCode GetErrorCode(WsBrokerResponse response)
    {
        // The pattern matches on the runtime subclass, so the same code string can map differently
        // per call, e.g. ACCESS_DENIED becomes AuthInfoPlatformDenied or AuthAccessDenied.
        return response switch
        {
            // GetAuthInfo responses: ACCESS_DENIED, INVALID_INPUT, SERVICE_UNAVAILABLE, INTERNAL_ERROR (default)
            WsBrokerGetAuthInfoResponse authInfoResponse => authInfoResponse.Code switch
            {
                "ACCESS_DENIED" => ErrorCode.AuthInfoPlatformDenied,
                "INVALID_INPUT" => ErrorCode.AuthInfoRegCodeInvalid,
                "SERVICE_UNAVAILABLE" => ErrorCode.AuthInfoServiceUnavailable,
                _ => ErrorCode.AuthInfoUnknown
            },

            // Authenticate responses: USER_AUTH_FAILURE, DEVICE_AUTH_FAILURE, SERVICE_UNAVAILABLE, ACCESS_DENIED
            WsBrokerAuthenticateResponse authResponse => authResponse.Code switch
            {
                "USER_AUTH_FAILURE" => ErrorCode.AuthUserAuthFailure,
                "DEVICE_AUTH_FAILURE" => ErrorCode.AuthDeviceAuthFailure,
                "SERVICE_UNAVAILABLE" => ErrorCode.AuthServiceUnavailable,
                "ACCESS_DENIED" => ErrorCode.AuthAccessDenied,
                // Not mentioned in Spec Doc, found is testing
                "UNAUTHORIZED_REQUEST" => ErrorCode.AuthUnauthorizedRequest,
                _ => ErrorCode.AuthUnknown
            },

            // GetResources responses only have 'INTERNAL_ERROR (default)'
            WsBrokerGetResourcesResponse => ErrorCode.GetResourceServerFailure,

            // AllocateResource responses: INVALID_INPUT, WORKSPACE_INVALID_STATE, RESOURCE_NOT_FOUND, OLD_CLIENT_VERSION,
            // OLD_HOST_VERSION, FALLBACK_LOGIN_REQUIRED, POOL_INSUFFICIENT_CAPACITY_FAILURE
            WsBrokerAllocateResourceResponse allocateResp => allocateResp.Code switch
            {
                // V1.2 INVALID_INPUT is a generic default error code that may coexist with other explicit error codes
                "INVALID_INPUT" => allocateResp.Message?.Contains(WsBrokerResponse.PARTIAL_HOST_VERSION_MISMATCHED_MSG) == true
                                ? ErrorCode.AllocateResourceHostVersionMismatched
                                : ErrorCode.AllocateResourceInvalidArgument,
                "WORKSPACE_INVALID_STATE" => ErrorCode.AllocateResourceInvalidState,
                "RESOURCE_NOT_FOUND" => ErrorCode.AllocateResourceInvalidState,
                "OLD_CLIENT_VERSION" => ErrorCode.AllocateResourceOldClientVersion,
                "OLD_HOST_VERSION" => ErrorCode.AllocateResourceOldHostVersion,
                "FALLBACK_LOGIN_REQUIRED" => ErrorCode.AllocateResourceFallbackLoginRequired,
                "POOL_INSUFFICIENT_CAPACITY_FAILURE" => ErrorCode.AllocateResourcePoolInsufficientCapacityFailure,
                "SESSION_CLEANUP_INPROGRESS_FAILURE" => ErrorCode.AllocateResourcePoolSessionCleanupInprogressFailure,
                _ => ErrorCode.AllocateResourceUnknown
            },

            // PerformResourceAction responses only have 'INTERNAL_ERROR (default)'
            WsBrokerPerformResourceActionResponse => ErrorCode.PerformResourceActionServerFailure,

            // Default fallback - shouldn't happen in practice
            _ => ErrorCode.PresessionGenericError
        };
    }
}
