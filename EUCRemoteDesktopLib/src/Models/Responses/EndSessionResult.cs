/*
 * Holds the outcome of ending a session: Response carries the end-session model, or ResponseBase
 * records the failure.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class EndSessionResult : ResponseBase
    {
        public EndSessionResult() { }
        public EndSessionResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }

        public EndSessionModel Response { get; set; }
    }
}
