/*
 * Holds a ping outcome: the HTTP status code and reason phrase. StatusCode is nullable and stays
 * null until set.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class PingResponse : ResponseBase
    {
        public PingResponse() { }
        public PingResponse(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }
        public System.Net.HttpStatusCode? StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
    }
}
