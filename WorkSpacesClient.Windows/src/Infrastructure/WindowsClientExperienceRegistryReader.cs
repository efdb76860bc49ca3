/*
 * Reads the administrator's client-experience policy as a raw string from a fixed HKLM key. It
 * returns null when the key or the value is absent, or when reading throws, so callers treat all
 * three cases as unset.
 */
using Microsoft.Win32;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public sealed class WindowsClientExperienceRegistryReader : IClientExperienceRegistryReader
    {
        internal const string HklmRegistryPath = @"SOFTWARE\Amazon\Amazon WorkSpaces Client";
        internal const string HklmPolicyValueName = "ClientExperiencePolicy";

        public string ReadAdminPolicyRaw()
        {
            return ReadStringValue(Registry.LocalMachine, HklmRegistryPath, HklmPolicyValueName);
        }

        private static string ReadStringValue(RegistryKey root, string subKeyPath, string valueName)
        {
            try
            {
                // The using declaration disposes the opened key when the method returns; a null
                // result means the subkey does not exist.
                using var key = root.OpenSubKey(subKeyPath);
                if (key == null)
                {
                    return null;
                }

                // ToString turns non-string registry data, such as a DWORD, into text, and a
                // missing value gives null.
                return key.GetValue(valueName)?.ToString();
            }
            catch (System.Exception e)
            {
                // Any exception, for example denied access, is logged with its message and becomes
                // null instead of propagating.
                Log.Warning("[ClientExperience] Failed to read registry value '{0}\\{1}': {2}", subKeyPath, valueName, e.Message);
                return null;
            }
        }
    }
}
