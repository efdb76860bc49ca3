/*
 * Registration lookup request: the registration code is required, while the product, platform,
 * region and device details are optional.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetAuthInfoRequest : RequestBase
    {
        public string RegCode { get; set; } = null!;
        public RegistrationType RegType { get; set; }
        public string? PrepopulateUsername { get; set; }
        public string? ProductVersion { get; set; }
        public string? Platform { get; set; }
        public BellatiaRegion Region { get; set; }
        public string? VendorName { get; set; }
        public string? ModelNumber { get; set; }
        public string? DeviceUniqueId { get; set; }

        public override void Validate()
        {
            base.Validate();
            // Only the registration code is checked beyond the base rules; the other fields may be
            // empty.
            ThrowIf.Argument.IsNullOrWhitespace(RegCode, nameof(RegCode));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // Adds the registration code and type to the base parameters; the optional device and
            // product fields are not logged.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(RegCode), RegCode ?? "(null)" },
                { nameof(RegType), RegType.ToString() }
            };
        }
    }
}
