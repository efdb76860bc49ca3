/*
 * Holds heartbeat setup data: a heartbeat session id, a primary and a dual-stack endpoint URI and
 * the interval in seconds, or failure fields set through ResponseBase.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetHeartbeatInfoResult : ResponseBase
    {
        public string HeartbeatSessionId { get; set; }
        public Uri EndpointUri { get; set; }
        public Uri EndpointDualStackUri { get; set; }
        public int IntervalInSeconds { get; set; }

        public GetHeartbeatInfoResult() { }

        public GetHeartbeatInfoResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp)
        {

        }
    }
}
