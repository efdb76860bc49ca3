using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Responses
{
    /// <summary>
    /// Holds exactly one of the outcomes: further methods to try, a fallback, or success details.
    /// </summary>
    public class AuthenticateResult : ResponseBase
    {
        public AuthenticateResult() { }
        public AuthenticateResult(ErrorCode errorCode, System.Exception exp) : base(errorCode, exp) { }


        /// <summary>
        /// The authentication methods the server expects to be attempted next
        /// </summary>
        public List<BaseAuthenticationMethod> NextAuthenticationMethods { get; set; }
        
        /// <summary>
        /// If the previous authentication attempts failed, a valid WarpDrive app is available to fallback to, if one is returned it will be in this property
        /// </summary>
        public WarpDriveAuthenticationMethod FallbackAuthMethod { get; set; }

        /// <summary>
        /// If authentication succeeds, additional details will be 
        /// available to complete the sign in process
        /// </summary>
        public SuccessfulAuthentication SuccessDetails { get; set; }
    }
}
