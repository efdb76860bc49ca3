/*
 * Holds the deserialized customization reply; each part is nullable and is copied unchanged into
 * the result handed to callers.
 */
using EUCRemoteDesktopLib.Models.ClientCustomization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization.GetClientCustomization;

internal class GetClientCustomizationResponse
{
    public ClientBranding? Branding { get; set; }
    public ClientConfiguration? Configuration { get; set; }
    public List<ClientAddIn>? AddIns { get; set; }
}
