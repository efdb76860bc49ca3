/*
 * Supplies device certificate authentication details: fixed DEVICE and CERTIFICATE strings, a
 * nonce, and a certificate list that starts empty.
 */
using System.Collections.Generic;

namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class DeviceAuthDetails : BaseAuthenticationDetails
    {
        public override string MethodType => "DEVICE";
        public override string AuthType => "CERTIFICATE";

        public string Nonce { get; set; }
        public List<string> Certificates { get; set; } = new List<string>();
    }
}
