/*
 * Wraps a PhotonStack response. On failure the error constructor sets the ResponseBase fields and
 * Response stays null.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetPhotonStackResult : ResponseBase
    {

        public GetPhotonStackResult() { }
        public GetPhotonStackResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }

        public PhotonStack Response { get; set; }
    }
}
