/*
 * Sends a reauthentication token under the fixed REAUTHENTICATE method and TOKEN auth type.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class ReauthenticateAuthenticationDetails : BaseAuthenticationDetails
    {
        public override string MethodType => "REAUTHENTICATE";
        public override string AuthType => "TOKEN";
        public string Token { get; set; }
    }
}
