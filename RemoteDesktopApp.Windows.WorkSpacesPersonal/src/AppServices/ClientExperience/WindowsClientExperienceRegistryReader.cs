/*
 * Reads the ClientExperiencePolicy value from a fixed HKLM key and hands back its raw text.
 * Parsing, and warning about unrecognized values, are left to the coordinator. A missing key or
 * value, or any read failure, comes back as null.
 */
using Amazon.CalmeNix;
using Microsoft.Win32;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Windows implementation of <see cref="IClientExperienceRegistryReader"/> reading
    /// the HKLM admin-policy registry value.
    /// </summary>
    public sealed class WindowsClientExperienceRegistryReader : IClientExperienceRegistryReader
    {
        internal const string HklmRegistryPath = @"SOFTWARE\Amazon\Amazon WorkSpaces Client";
        internal const string HklmPolicyValueName = "ClientExperiencePolicy";

        private readonly Amazon.CalmeNix.ILogger _logger;

        public WindowsClientExperienceRegistryReader(Amazon.CalmeNix.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// OpenSubKey without a writable flag opens the key read-only.
        /// </summary>
        public string? ReadAdminPolicyRaw() =>
            ReadStringValue(Registry.LocalMachine, HklmRegistryPath, HklmPolicyValueName);

        private string? ReadStringValue(RegistryKey root, string subKeyPath, string valueName)
        {
            try
            {
                using RegistryKey? key = root.OpenSubKey(subKeyPath);
                // A missing key or missing value both give null. A non-string value is turned into
                // text by ToString, so a DWORD of 1 becomes "1", which ParsePolicy then rejects.
                return key?.GetValue(valueName)?.ToString();
            }
            catch (System.Exception ex)
            {
                // Per-PC policy reads are best-effort — never block client startup on a registry hiccup.
                _logger.Warning("[ClientExperience] Failed to read registry value '{Path}\\{Value}': {Message}", subKeyPath, valueName, ex.Message);
                // Returning null makes a failed read look like an absent policy, so resolution
                // continues with the lower layers.
                return null;
            }
        }
    }
}
