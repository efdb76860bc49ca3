/*
 * Launch request for a user session, which may target a named fleet.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class LaunchUserSessionRequest : PhotonRequestBase
    {
        public bool IsFleet { get; set; }
        public string? FleetName { get; set; }

        public override void Validate()
        {
            base.Validate();
            // A fleet name is required only when IsFleet is true; otherwise it may be null.
            if (IsFleet)
            {
                ThrowIf.Argument.IsNullOrWhitespace(FleetName, nameof(FleetName));
            }
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // Both values are logged, with a missing fleet name shown as "(null)".
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(FleetName), FleetName ?? "(null)" },
                { nameof(IsFleet), IsFleet.ToString() }
            };
        }
    }
}
