/*
 * Reports a health check outcome: whether the target is healthy and the round-trip time in
 * milliseconds.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class HealthCheckResult : ResponseBase
    {
        public HealthCheckResult() { }
        public HealthCheckResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }

        public bool IsHealthy { get; set; }
        public int RoundTripTimeMillis { get; set; }
    }
}
