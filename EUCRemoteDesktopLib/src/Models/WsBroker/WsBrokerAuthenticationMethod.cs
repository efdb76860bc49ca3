/*
 * Authentication payloads in which both subclasses report MethodType "USER" and AuthType "OAUTH";
 * they differ in their provider and in the fields they carry.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public abstract class BaseAuthenticationDetails
    {
        public abstract string MethodType { get; }
        public abstract string AuthType { get; }
    }

    public class WarpDriveAuthenticationDetails : BaseAuthenticationDetails
    {
        public override string MethodType => "USER";
        public override string AuthType => "OAUTH";
        
        /// <summary>
        /// The provider is fixed here, unlike SSOAuthenticationDetails, whose provider is settable.
        /// </summary>
        public string AuthProvider => "WARP_DRIVE";

        public string Token { get; set; }
    }

    public class SSOAuthenticationDetails : BaseAuthenticationDetails
    {
        public override string MethodType => "USER";
        public override string AuthType => "OAUTH";
        
        /// <summary>
        /// Defaults to "SSO" but can be replaced; State and PkceCodeVerifier travel alongside the
        /// token.
        /// </summary>
        public string AuthProvider { get; set; } = "SSO";

        public string Token { get; set; }
        public string State { get; set; }
        public string PkceCodeVerifier { get; set; }
    }
    
}
