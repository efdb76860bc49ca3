/*
 * Carries the inputs of a customization lookup: OrgName becomes part of each endpoint path, the
 * rest become query parameters, and MaxResults is sent only when non-blank.
 */
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization.GetClientCustomization;

internal class GetClientCustomizationRequest
{
    public required string OrgName { get; set; }
    public required string ClientPlatform { get; set; }
    public required string ClientVersion { get; set; }
    public string MaxResults { get; set; }
}
