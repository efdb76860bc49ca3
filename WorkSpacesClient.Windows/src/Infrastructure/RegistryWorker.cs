/*
 * Reports whether a named value exists under a subkey of HKCU or HKLM, logging the result at debug
 * level.
 */
using System;
using Microsoft.Win32;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure
{
    internal class RegistryWorker
    {
        public static bool RegistryValueExists(RegistryRealm machineOrUser, string registryRoot, string valueName)
        {
            RegistryKey rk;
            if (machineOrUser == RegistryRealm.HKCU)
            {
                rk = Registry.CurrentUser.OpenSubKey(registryRoot);
            }
            else if (machineOrUser == RegistryRealm.HKLM)
            {
                rk = Registry.LocalMachine.OpenSubKey(registryRoot);
            }
            else
            {
                // Any realm other than the two handled above throws.
                throw new InvalidOperationException("parameter registryRoot must be either \"HKLM\" or \"HKCU\"");
            }
            
            // A missing subkey makes rk null, giving false rather than an exception. An existing
            // value counts as true whatever its data.
            var valueExists = rk?.GetValue(valueName) != null;
            Log.Debug("Registry value {0} {1}", registryRoot + valueName, valueExists ? "Exists" : "Does Not Exists");
            return valueExists;
        }
            
    }
}
