/*
 * Base exception for client failures, tying each one to an ErrorCode value. Public constructors
 * take either an ErrorCode or an integer that GetErrorStatus maps to one. They build the message
 * from GetMessage, optionally followed by " : " and extra text, and store the code. Protected
 * constructors take a raw message and leave ErrorCode to subclasses. GetErrorNum turns a code back
 * into its integer. WorkspacesClientNetworkException adds an IStatusCode and messages copied from
 * the inner exception.
 */
using EUCRemoteDesktopLib.Models.Errors;
using System;

namespace EUCRemoteDesktopLib.Internal.Exceptions;

internal class WorkspacesClientException : Exception
{
    /// <summary>
    /// Virtual so subclasses can supply their own value; after a protected constructor it stays the
    /// enum's zero default.
    /// </summary>
    public virtual ErrorCode ErrorCode { get; }
    /// <summary>
    /// Defaults to the enum member's name, not the longer text built by GetMessage.
    /// </summary>
    public virtual string ErrorMessage { get { return ErrorCode.ToString(); } }
    
    protected WorkspacesClientException() { }

    protected WorkspacesClientException(string message) : base(message)
    {
    }

    protected WorkspacesClientException(string message, Exception inner)
        : base(message, inner)
    {
    }


    /// <summary>
    /// Goes through GetErrorStatus first, so an undefined number below 10000 throws
    /// ArgumentOutOfRangeException before this exception is built.
    /// </summary>
    public WorkspacesClientException(Exception inner, int errorCodeNum)
        : this(inner, GetErrorStatus(errorCodeNum))
    { }

    public WorkspacesClientException(Exception inner, ErrorCode errorCode)
        : this(GetMessage(errorCode), inner)
    {
        ErrorCode = errorCode;
    }

    public WorkspacesClientException(ErrorCode errorCode)
        : this(GetMessage(errorCode))
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// For example, GetResourceServerFailure with "timeout" gives the message "GetResources call -
    /// ServerFailure : timeout".
    /// </summary>
    public WorkspacesClientException(ErrorCode errorCode, string message)
        : this(GetMessage(errorCode) + " : " + message)
    {
        ErrorCode = errorCode;
    }


    public WorkspacesClientException(int statusNum)
        : this(GetErrorStatus(statusNum))
    { }

    /// <summary>
    /// Maps ErrorCode to an integer value which can then be propagated via telemetry.
    /// </summary>
    public static int GetErrorNum(ErrorCode errorStatus)
    {
        return (int)errorStatus;
    }

    public static ErrorCode GetErrorStatus(int errorCodeNum)
    {
        // Every value of 10000 or more collapses to CustomCode, so the exact number is lost: 10042
        // and 12000 both give CustomCode.
        if (errorCodeNum >= 10000)
        {
            return ErrorCode.CustomCode;
        }
        else if (Enum.IsDefined(typeof(ErrorCode), errorCodeNum))
        {
            return (ErrorCode)errorCodeNum;
        }
        else
        {
            throw new ArgumentOutOfRangeException($"Input: {errorCodeNum} does not correspond to a ErrorCode");
        }
    }

    private static string GetMessage(ErrorCode code)
    {
        // Codes without an entry here fall back to the enum member's name.
        return code switch
        {
            ErrorCode.RegCodeFormatInvalid => "GetAuthInfo - CodeFormatInvalid",
            ErrorCode.AuthInfoNotFound => "GetAuthInfo - Auth info not found",
            ErrorCode.AuthInfoPlatformDenied => "GetAuthInfo - Platform Denied",
            ErrorCode.AuthInfoServerError => "GetAuthInfo - Server Error",
            ErrorCode.AuthInfoServiceUnavailable => "GetAuthInfo - ServiceUnavailable",
            ErrorCode.AuthInfoUnknown => "GetAuthInfo - Unknown",
            ErrorCode.NoAuthMethodsFound => "BeginPresession - No AuthMethods Found",
            ErrorCode.NoRegistrationFound => "BeginPresession - No Registration Found",
            ErrorCode.AuthServerFailure => "AuthCall - AuthServerFailure",
            ErrorCode.AuthUserAuthFailure => "AuthCall - AuthUserAuthFailure",
            ErrorCode.AuthDeviceAuthFailure => "AuthCall - AuthDeviceAuthFailure",
            ErrorCode.AuthServiceUnavailable => "AuthCall - AuthServiceUnavailable",
            ErrorCode.AuthAccessDenied => "AuthCall - AuthAccessDenied",
            ErrorCode.AuthUnknown => "AuthCall - AuthUnknown",
            ErrorCode.AuthNoSessionToContinue => "AuthCall - AuthNoSessionToContinue",

            ErrorCode.GetResourceServerFailure => "GetResources call - ServerFailure",

            ErrorCode.AllocateResourceServerFailure => "AllocateResourceCall - ServerFailure",
            ErrorCode.AllocateResourceTimeOut => "AllocateResourceCall - Timeout",

            ErrorCode.HttpClient3xxNetworkError => "HttpClient - 3xx Network error",
            ErrorCode.HttpClient4xxNetworkError => "HttpClient - 4xx Network error",
            ErrorCode.HttpClient5xxNetworkError => "HttpClient - 5xx Server error",
            ErrorCode.HttpClientUnknownNetworkError => "HttpClient - Unknown Network error",
            ErrorCode.HttpClientJsonSerializationError => "HttpClient - Json error",
            ErrorCode.HttpClientTimeoutError => "HttpClient - Timeout error",
            ErrorCode.HttpClientSocketNetworkError => "HttpClient - Socket network error",

            ErrorCode.MissingData => "MissingData",

            _ => code.ToString(),
        };
    }
}

/// <summary>
/// Client exception for network failures; it also records the HTTP or socket status and the text of
/// the wrapped exception.
/// </summary>
internal class WorkspacesClientNetworkException : WorkspacesClientException
{
    public virtual IStatusCode StatusCode { get; }
    public virtual string ExceptionMessage { get; }
    public virtual Exception InnerExceptionType { get; }
    public virtual string InnerExceptionMessage { get; }
    /// <summary>
    /// The protected constructors leave StatusCode and the copied exception fields null.
    /// </summary>
    protected WorkspacesClientNetworkException(string message) : base(message)
    {
    }

    protected WorkspacesClientNetworkException(string message, Exception innerException) : base(message,
        innerException)
    {
    }

    protected WorkspacesClientNetworkException() { }

    /// <summary>
    /// The inner exception may be null, and then all three copied fields stay null.
    /// InnerExceptionType holds the inner exception's own InnerException object, one level deeper
    /// than inner.
    /// </summary>
    public WorkspacesClientNetworkException(Exception? inner, ErrorCode errorCode, IStatusCode statusCode) : base(
        inner, errorCode)
    {
        StatusCode = statusCode;
        ExceptionMessage = inner?.Message;
        InnerExceptionType = inner?.InnerException;
        InnerExceptionMessage = inner?.InnerException?.Message;
    }
}
