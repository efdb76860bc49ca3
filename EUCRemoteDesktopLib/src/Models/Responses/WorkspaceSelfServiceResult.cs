/*
 * Holds the outcome of a self-service action on a workspace, tagged with its action type. Both
 * constructors demand that type, and the second also records a failure through ResponseBase.
 * ResultType is a free string set separately.
 */
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using System;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class WorkspaceSelfServiceResult : ResponseBase
    {
        public WorkspaceSelfServiceResult(PerformResourceActionType actionType)
        {
            ActionType = actionType;
        }

        public WorkspaceSelfServiceResult(PerformResourceActionType actionType, ErrorCode errorCode, Exception exp) : base(errorCode, exp)
        {
            ActionType = actionType;
        }

        public PerformResourceActionType ActionType { get; set; }
        public string ResultType { get; set; }
    }
}
