/*
 * Carries reconnect data: a token, a username and a password, under the fixed USER method and
 * TOKEN auth type.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class ReconnectAuthenticationDetails : BaseAuthenticationDetails
    {
        public override string MethodType => "USER";
        public override string AuthType => "TOKEN";
        public string Token { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
