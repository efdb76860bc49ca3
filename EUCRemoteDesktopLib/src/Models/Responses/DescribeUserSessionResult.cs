/*
 * Holds the outcome of describing a user session: the session model in Response, or failure fields
 * set through ResponseBase.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class DescribeUserSessionResult : ResponseBase
    {
        public DescribeUserSessionResult() { }
        public DescribeUserSessionResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }
        
        public UserSessionModel Response { get; set; }
    }
}
