/*
 * Holds the streamable resources from a resource listing. Response starts empty, so a result built
 * with the error constructor still carries an empty list.
 */
using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetResourcesResult : ResponseBase
    {
        public GetResourcesResult() { }
        public GetResourcesResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }  

        public List<StreamableResource> Response { get; set; } = new List<StreamableResource>();

    }
}
