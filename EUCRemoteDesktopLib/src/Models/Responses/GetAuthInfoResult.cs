/*
 * Holds what an auth-info call returns: session id, registration data, directory, organization,
 * PKCE verifier, the next authentication methods and the session context. It also picks an
 * SSO-capable auth provider from those methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetAuthInfoResult : ResponseBase
    {
        public string SessionId { get; set; }
        public BellatiaRegistrationData RegistrationCode { get; set; }
        public string DirectoryId { get; set; }
        public string OrgName { get; set; }
        public string PkceCodeVerifier { get; set; }
        public List<BaseAuthenticationMethod> NextAuthenticationMethods { get; set; } = new List<BaseAuthenticationMethod>();
        public BrokerAuthenticationContext SessionContext { get; set; }
        public GetAuthInfoResult() { }
        public GetAuthInfoResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }


        /// <summary>
        /// Returns an auth provider that works with SSO flows if available
        /// </summary>
        public string GetAuthProvider()
        {
            // A null or empty method list yields null instead of throwing.
            if (NextAuthenticationMethods == null || !NextAuthenticationMethods.Any())
            {
                return null;
            }

            // Only WarpDrive and SSO methods are considered, and the smallest Priority value comes
            // first; OrderBy is stable, so ties keep their list order.
            var firstPreferredAm = NextAuthenticationMethods.Where(am => am is WarpDriveAuthenticationMethod || am is SSOAuthenticationMethod).OrderBy(am => am.Priority).FirstOrDefault();
            // Only one of the two casts can succeed for the chosen method. If no method matched,
            // both sides are null and null is returned.
            return (firstPreferredAm as WarpDriveAuthenticationMethod)?.AuthProvider ?? (firstPreferredAm as SSOAuthenticationMethod)?.AuthProvider;
        }
    }
}
