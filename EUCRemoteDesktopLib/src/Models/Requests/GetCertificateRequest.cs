/*
 * Certificate request carrying a payload whose resource ARN must be set.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.Photon;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetCertificateRequest : PhotonRequestBase
    {
        public GetCertificateRequestPayload Payload { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            // Checked first so the next line can read Payload.ResourceArn without a null
            // reference.
            ThrowIf.Argument.IsNull(Payload, nameof(Payload));
            ThrowIf.Argument.IsNullOrWhitespace(Payload.ResourceArn, nameof(Payload.ResourceArn));
        }
    }
}
