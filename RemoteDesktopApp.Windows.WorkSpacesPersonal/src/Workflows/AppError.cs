using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Registration failures the GetAuthInfo step tells apart, each with the value of the library
/// error code that reports it.
/// </summary>
public enum AppError
{
    InvalidRequestArgument = ErrorCode.RegCodeFormatInvalid,
    InputValidationFailure = ErrorCode.InvalidInput,
    RegCodeNotFound = ErrorCode.AuthInfoRegCodeInvalid,
    ConnectionAliasNotFound = ErrorCode.AuthInfoNotFound,
    RegistrationRateLimitExceeded = ErrorCode.HttpClient4xxNetworkError,
    WorkforceStackNotReady = ErrorCode.AuthInfoServiceUnavailable,
    UnknownError = ErrorCode.AuthInfoUnknown,
    WorkflowStepFailure = ErrorCode.AuthInfoInvalidResponse,
    WorkflowTimeout = ErrorCode.AuthInfoServerError,
}
