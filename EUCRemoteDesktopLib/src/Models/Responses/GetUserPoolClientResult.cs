/*
 * Holds user pool client settings: pool id, client id, region and account id. IsUserpoolV2 is kept
 * as a string, not a bool.
 */
using EUCRemoteDesktopLib.Models.Errors;
using System;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetUserPoolClientResult : ResponseBase
    {
        public string UserPoolId {  get; set; }
        public string ClientId { get; set; }
        public string Region { get; set; }
        public string BellatiaAccountId { get; set; }
        public string IsUserpoolV2 { get; set; }

        public GetUserPoolClientResult() { }

        public GetUserPoolClientResult(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }
    }
}
