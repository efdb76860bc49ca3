/*
 * Exception for errors the broker reports, carrying the BrokerError and a separate ErrorCode. The
 * broker's Code string becomes the exception message (with " : " and extra text in the third
 * constructor) and also ErrorMessage, in place of the base class's ErrorCode text.
 */
using EUCRemoteDesktopLib.Models.Errors;
using System;

namespace EUCRemoteDesktopLib.Internal.Exceptions;

internal class WorkspacesBrokerException : WorkspacesClientException
{
    public BrokerError Error { get; private set; }
    public override ErrorCode ErrorCode { get; }
    public override string ErrorMessage { get { return Error.Code; } }

    public WorkspacesBrokerException(BrokerError error, ErrorCode errorCode, Exception innerException) : base(error.Code, innerException)
    {
        Error = error;
        ErrorCode = errorCode;
    }

    public WorkspacesBrokerException(BrokerError error, ErrorCode errorCode) : base(error.Code)
    {
        Error = error;
        ErrorCode = errorCode;
    }

    public WorkspacesBrokerException(BrokerError error, ErrorCode errorCode, string message) : base(error.Code + " : " + message)
    {
        Error = error;
        ErrorCode = errorCode;
    }
}
