/*
 * Asks for the client customization of an organization on one client platform, with an optional
 * result limit kept as a string.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetClientCustomizationRequest : RequestBase
    {
        public string OrgName { get; set; } = null!;
        public string ClientPlatform { get; set; } = null!;
        public string? MaxResults { get; set; }

        /// <summary>
        /// Organization and platform must not be blank; MaxResults is not checked.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(OrgName, nameof(OrgName));
            ThrowIf.Argument.IsNullOrWhitespace(ClientPlatform, nameof(ClientPlatform));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // All three values are logged, each shown as "(null)" when unset.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(OrgName), OrgName ?? "(null)" },
                { nameof(ClientPlatform), ClientPlatform ?? "(null)" },
                { nameof(MaxResults), MaxResults ?? "(null)" }
            };
        }
    }
}
