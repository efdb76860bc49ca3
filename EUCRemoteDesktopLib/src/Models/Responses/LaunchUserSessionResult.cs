/*
 * Holds the outcome of launching a user session: the session model in Response, or failure fields
 * set by ResponseBase.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class LaunchUserSessionResult : ResponseBase
    {
        public LaunchUserSessionResult() { }
        public LaunchUserSessionResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }
        
        public UserSessionModel Response { get; set; }
    }
}
