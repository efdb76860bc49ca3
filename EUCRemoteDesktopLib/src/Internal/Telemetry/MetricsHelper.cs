/*
 * Copies the details of a failed operation's exception onto its timed metric as dimensions,
 * choosing which fields to record by the exception's concrete type.
 */
namespace EUCRemoteDesktopLib.Internal.Telemetry
{
    using System;
    using Amazon.CalmeNix.Metrics;
    using global::EUCRemoteDesktopLib.Internal.Exceptions;

    internal static class MetricsHelper
    {
        internal static void AddExceptionDimensions(ITimedOperation? op, Exception exp)
        {
            // A null operation, as when no metrics sink is set, records nothing.
            if (op == null)
            {
                return;
            }

            switch (exp)
            {
                // Cases are tried in order, so the network case has to stay ahead of the general
                // client case, which would also match it.
                case WorkspacesBrokerException brokerEx:
                    op.AddDimension("ErrorCode", brokerEx.ErrorCode.ToString());
                    op.AddDimension("Reason", brokerEx.ErrorMessage ?? brokerEx.Message);
                    break;

                case WorkspacesClientNetworkException networkEx:
                    op.AddDimension("Reason", networkEx.ErrorMessage ?? networkEx.Message);
                    // A status code, when present, takes the ErrorCode slot in place of the enum
                    // name, so HTTP and socket codes show up directly.
                    op.AddDimension("ErrorCode", networkEx.StatusCode?.ToString() ?? networkEx.ErrorCode.ToString());
                    if (networkEx.ExceptionMessage != null) op.AddDimension("ExceptionMessage", networkEx.ExceptionMessage);
                    if (networkEx.InnerExceptionType != null) op.AddDimension("InnerExceptionType", networkEx.InnerExceptionType.GetType().Name);
                    if (networkEx.InnerExceptionMessage != null) op.AddDimension("InnerExceptionMessage", networkEx.InnerExceptionMessage);
                    break;

                case WorkspacesClientException clientEx:
                    op.AddDimension("ErrorCode", clientEx.ErrorCode.ToString());
                    op.AddDimension("Reason", clientEx.ErrorMessage ?? clientEx.Message);
                    break;

                default:
                    // Other exceptions get only a Reason, their full type name, and no ErrorCode
                    // dimension.
                    op.AddDimension("Reason", exp.GetType().FullName ?? exp.GetType().Name);
                    break;
            }
        }
    }
}
