/*
 * Holds branding settings per client platform, such as logo, support contacts, password-reset link
 * and login messages, with every section and field nullable so absent values stay null after
 * deserialization.
 */
namespace EUCRemoteDesktopLib.Models.ClientCustomization
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    public class ClientBranding
    {
        public DefaultClientBrandingAttributes? DeviceTypeWindows { get; set; }

        public DefaultClientBrandingAttributes? DeviceTypeOsx { get; set; }

        public DefaultClientBrandingAttributes? DeviceTypeLinux { get; set; }

        public DefaultClientBrandingAttributes? DeviceTypeAndroid { get; set; }

        /// <summary>
        /// iOS alone uses its own attribute type, which adds 2x and 3x logo URLs beside the base
        /// one.
        /// </summary>
        public IosClientBrandingAttributes? DeviceTypeIos { get; set; }

        public DefaultClientBrandingAttributes? DeviceTypeWeb { get; set; }
    }

    /// <summary>
    /// Shared by every platform except iOS.
    /// </summary>
    public class DefaultClientBrandingAttributes
    {
        public string? LogoUrl { get; set; }

        public string? SupportEmail { get; set; }

        public string? SupportLink { get; set; }

        public string? ForgotPasswordLink { get; set; }

        public Dictionary<string, string>? LoginMessage { get; set; }
    }

    public class IosClientBrandingAttributes
    {
        public string? LogoUrl { get; set; }

        public string? Logo2xUrl { get; set; }

        public string? Logo3xUrl { get; set; }

        public string? SupportEmail { get; set; }

        public string? SupportLink { get; set; }

        public string? ForgotPasswordLink { get; set; }

        public Dictionary<string, string>? LoginMessage { get; set; }
    }
}
