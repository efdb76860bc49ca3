using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>Typed error payload stored in the workflow context.</summary>
public sealed record WorkflowError
{
    public WorkflowError(WorkflowErrorCategory category, string? brokerErrorCode = null, string? message = null)
    {
        Category = category;
        BrokerErrorCode = brokerErrorCode;
        Message = message;
    }

    public WorkflowErrorCategory Category { get; }
    public string? BrokerErrorCode { get; }
    public string? Message { get; }
}

/// <summary>Helpers for looking up workflow errors in the context.</summary>
public static class WorkflowErrors
{
    /// <summary>Writes a broker error as a <see cref="WorkflowError"/> into the context.</summary>
    public static void WriteForBrokerFailure(IWorkflowContext context, ErrorCode? errorCode, string? errorMessage)
    {
        var category = ClassifyErrorCode(errorCode);
        // A null code classifies as Generic, and the stored broker code is then null as well; each
        // write replaces any earlier "WorkflowError" entry.
        context.Set("WorkflowError", new WorkflowError(category, errorCode?.ToString(), errorMessage));
    }

    /// <summary>Writes a network-related error only.</summary>
    public static void WriteIfNetworkError(IWorkflowContext context, ErrorCode? errorCode, string? errorMessage)
    {
        // Non-network codes leave the context untouched, so an error written earlier survives.
        if (!IsNetworkError(errorCode))
        {
            // Null also returns here, because a null code matches none of the network cases.
            return;
        }

        // The category is fixed to Connectivity, which matches what ClassifyErrorCode returns for
        // the same six codes.
        context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.Connectivity, errorCode?.ToString(), errorMessage));
    }

    /// <summary>Maps an <see cref="ErrorCode"/> to a <see cref="WorkflowErrorCategory"/>.</summary>
    public static WorkflowErrorCategory ClassifyErrorCode(ErrorCode? code) => code switch
    {
        ErrorCode.HttpClientNetworkUnreachableError or ErrorCode.HttpClientCertificateValidationError or ErrorCode.HttpClientNotConnectedError
            or ErrorCode.HttpClientTimeoutError or ErrorCode.HttpClientHttpError or ErrorCode.HttpClientConnectionFailedError => WorkflowErrorCategory.Connectivity,

        ErrorCode.AuthInfoRegCodeInvalid or ErrorCode.AuthInfoRegCodeExpired or ErrorCode.AuthInfoRegCodeRequired
            or ErrorCode.RegCodeFormatInvalid
            or ErrorCode.AuthInfoMainSessionAlreadyKnown => WorkflowErrorCategory.InvalidRegistrationCode,

        ErrorCode.AuthInfoPlatformDenied => WorkflowErrorCategory.PlatformNotAuthorized,
        (ErrorCode)1005 => WorkflowErrorCategory.ServiceUnavailable,
        ErrorCode.AuthCloudCredentialsExpiredNoRetry => WorkflowErrorCategory.AuthenticationFailed,

        (ErrorCode)6004 or (ErrorCode)6012 => WorkflowErrorCategory.AuthorizationFailed,

        (ErrorCode)6002 or (ErrorCode)6007 or (ErrorCode)6008
            or (ErrorCode)6009 or (ErrorCode)6010 => WorkflowErrorCategory.AuthorizationFailed,

        (ErrorCode)6003 => WorkflowErrorCategory.ServiceUnavailable,

        ErrorCode.GetResourceUnavailableError or ErrorCode.GetResourceStoppedError or ErrorCode.GetResourceRestoreFailedError =>
            WorkflowErrorCategory.WorkspaceUnavailable,

        (ErrorCode)7004 => WorkflowErrorCategory.UnresponsiveWorkspace,

        ErrorCode.NotAuthenticated => WorkflowErrorCategory.WorkspaceMaintenance,

        ErrorCode.AllocateResourceTimeOut => WorkflowErrorCategory.WorkspaceMaintenance,

        ErrorCode.PCoIPNotSupported => WorkflowErrorCategory.UnsupportedProtocol,

        ErrorCode.AllocateResourceHostVersionMismatched or
        ErrorCode.AllocateResourceOldClientVersion or
        ErrorCode.AllocateResourceOldHostVersion => WorkflowErrorCategory.VersionMismatch,

        ErrorCode.AllocateResourcePoolInsufficientCapacityFailure or ErrorCode.AllocateResourceNoTargets => WorkflowErrorCategory.ServiceUnavailable,

        _ =>
            WorkflowErrorCategory.Generic
    };

    /// <summary>Returns true when an ErrorCode refers to a network level error.</summary>
    public static bool IsNetworkError(ErrorCode? code) => code is
        ErrorCode.HttpClientNetworkUnreachableError
        or ErrorCode.HttpClientCertificateValidationError
        or ErrorCode.HttpClientNotConnectedError
        or ErrorCode.HttpClientTimeoutError
        or ErrorCode.HttpClientHttpError
        or ErrorCode.HttpClientConnectionFailedError;
}
