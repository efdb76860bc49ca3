using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class ReportHeartbeatResult : ResponseBase
    {
        public ReportHeartbeatResult() { }
        public ReportHeartbeatResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }

        /// <summary>
        /// The next reporting period, which can differ from the one in GetHeartbeatInfoResult.
        /// </summary>
        public int IntervalInSeconds { get; set; }

        /// <summary>
        /// Gets the ssoAuthToken if one exists on the server
        /// Is null otherwise
        /// Should only contain data if user POOL_V2 is invovled
        /// </summary>
        public string SsoAuthToken { get; set; }
    }
}
