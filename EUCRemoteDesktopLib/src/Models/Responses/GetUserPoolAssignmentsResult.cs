/*
 * Holds user pool assignments and web cookies. Both lists start empty, so they can be enumerated
 * after a failure, and each assignment carries only a name.
 */
using EUCRemoteDesktopLib.Models.Errors;
using System;
using System.Collections.Generic;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetUserPoolAssignmentsResult : ResponseBase
    {
        public List<UserPoolAssignment> Assignments { get; set; } = new List<UserPoolAssignment>();
        public List<WebCookie> Cookies { get; set; } = new List<WebCookie>();

        public GetUserPoolAssignmentsResult() { }

        public GetUserPoolAssignmentsResult(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }
    }

    public class UserPoolAssignment
    {
        public string Name { get; set; }
    }
}
