/*
 * Holds the result of a logon certificate request: the certificate info, a status and a retry
 * delay in seconds, or failure fields set through ResponseBase.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetUserLogonCertificateResult : ResponseBase
    {
        public GetUserLogonCertificateResult() { }
        public GetUserLogonCertificateResult(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }
        
        public CertificateInfo CertificateInfo { get; set; }
        public int RetryTimeInSeconds { get; set; }
        public CertificateStatus Status { get; set; }
    }
}
