/*
 * Holds the user sessions from a session listing. Response starts empty, so a result built with
 * the error constructor still carries an empty list.
 */
using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetSessionsResult : ResponseBase
    {
        public GetSessionsResult() { }
        public GetSessionsResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }
        
        public List<UserSessionModel> Response { get; set; } = new List<UserSessionModel>();
        
    }
}
