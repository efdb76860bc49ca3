/*
 * Turns broker ErrorCode values into a WorkflowError record stored in the workflow context under
 * the key "WorkflowError". ClassifyErrorCode maps each code to a WorkflowErrorCategory, and null
 * or unlisted codes fall through to Generic. WriteForBrokerFailure stores a classified error for
 * any code. WriteIfNetworkError stores one only for the three HTTP client codes that
 * IsNetworkError accepts. Both writers use the same key string, and any code reading the error
 * from the context must use it too.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>Typed error payload stored in the workflow context.</summary>
public sealed record WorkflowError
{
    /// <summary>
    /// Only the category is required; a caller that has just a category gets null for both the
    /// broker code and the message.
    /// </summary>
    public WorkflowError(WorkflowErrorCategory category, string? brokerErrorCode = null, string? message = null)
    {
        Category = category;
        BrokerErrorCode = brokerErrorCode;
        Message = message;
    }

    public WorkflowErrorCategory Category { get; }
    /// <summary>
    /// Holds the text form of the ErrorCode rather than the enum, so the code survives as a plain
    /// string beside the category.
    /// </summary>
    public string? BrokerErrorCode { get; }
    public string? Message { get; }
}

/// <summary>Helpers for looking up workflow errors in the context.</summary>
public static class WorkflowErrors
{
    /// <summary>Writes a broker error as a <see cref="WorkflowError"/> into the context.</summary>
    public static void WriteForBrokerFailure(IWorkflowContext context, ErrorCode? errorCode, string? errorMessage)
    {
        // For example, HttpClientTimeoutError classifies as Connectivity, and WorkspaceStopped as
        // WorkspaceUnavailable. A null code matches no listed case and becomes Generic.
        var category = ClassifyErrorCode(errorCode);
        // When errorCode is null, the null-conditional call leaves BrokerErrorCode null instead of
        // throwing, while the category is still Generic.
        context.Set("WorkflowError", new WorkflowError(category, errorCode?.ToString(), errorMessage));
    }

    /// <summary>Writes a network-related error only.</summary>
    public static void WriteIfNetworkError(IWorkflowContext context, ErrorCode? errorCode, string? errorMessage)
    {
        // A null code is not one of the three network codes, so IsNetworkError returns false and
        // the method exits here.
        if (!IsNetworkError(errorCode))
        {
            // For non-network codes the context is not written to, so the caller decides
            // separately whether to record the error some other way.
            return;
        }

        // The category is fixed to Connectivity, which matches what ClassifyErrorCode returns for
        // the same three codes.
        context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.Connectivity, errorCode?.ToString(), errorMessage));
    }

    /// <summary>Maps an <see cref="ErrorCode"/> to a <see cref="WorkflowErrorCategory"/>.</summary>
    public static WorkflowErrorCategory ClassifyErrorCode(ErrorCode? code) => code switch
    {
        ErrorCode.HttpClientSocketNetworkError or ErrorCode.HttpClientUnknownNetworkError
            or ErrorCode.HttpClientTimeoutError => WorkflowErrorCategory.Connectivity,

        ErrorCode.AuthInfoRegCodeInvalid or ErrorCode.RegistrationCodeExpired or ErrorCode.RegistrationCodeRequired
            or ErrorCode.RegCodeFormatInvalid
            or ErrorCode.MainSessionIsAlreadyKnown => WorkflowErrorCategory.InvalidRegistrationCode,

        ErrorCode.AuthInfoPlatformDenied => WorkflowErrorCategory.PlatformNotAuthorized,
        ErrorCode.AuthInfoServiceUnavailable => WorkflowErrorCategory.ServiceUnavailable,
        ErrorCode.CloudCredentialsExpiredNoRetry => WorkflowErrorCategory.AuthenticationFailed,

        ErrorCode.AuthAccessDenied or ErrorCode.AuthUnauthorizedRequest => WorkflowErrorCategory.AuthorizationFailed,

        ErrorCode.AuthDeviceAuthFailure or ErrorCode.AuthNoDeviceCertificateFound or ErrorCode.AuthDeviceCertificateChainCannotBeBuilt
            or ErrorCode.AuthDeviceCannotSignNonceWithCert or ErrorCode.AuthNoSigningCertificateFound => WorkflowErrorCategory.AuthorizationFailed,

        ErrorCode.AuthServiceUnavailable => WorkflowErrorCategory.ServiceUnavailable,

        ErrorCode.GetResourceUnavailableError or ErrorCode.WorkspaceStopped or ErrorCode.WorkspaceRestoreFailed =>
            WorkflowErrorCategory.WorkspaceUnavailable,

        ErrorCode.GetResourceUnhealthyError => WorkflowErrorCategory.UnresponsiveWorkspace,

        ErrorCode.ClampConnectionTimedout or ErrorCode.GtwTimedOut => WorkflowErrorCategory.WorkspaceMaintenance,

        ErrorCode.ConnectionToWorkspaceTimedout => WorkflowErrorCategory.WorkspaceMaintenance,

        ErrorCode.AdapterNotSupported => WorkflowErrorCategory.UnsupportedProtocol,

        ErrorCode.IncompatibleContractVersions or
        ErrorCode.AllocateResourceOldClientVersion or
        ErrorCode.DeprecatedClientVersion => WorkflowErrorCategory.VersionMismatch,

        ErrorCode.LimitExceeded or ErrorCode.ServiceIsNotPresent => WorkflowErrorCategory.ServiceUnavailable,

        _ =>
            WorkflowErrorCategory.Generic
    };

    /// <summary>Returns true when an ErrorCode refers to a network level error.</summary>
    public static bool IsNetworkError(ErrorCode? code) => code is
        ErrorCode.HttpClientSocketNetworkError
        or ErrorCode.HttpClientUnknownNetworkError
        or ErrorCode.HttpClientTimeoutError;
}
