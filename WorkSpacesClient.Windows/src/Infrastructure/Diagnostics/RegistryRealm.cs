namespace WorkSpacesClient.Common.Infrastructure.Diagnostics
{
    /// <summary>
    /// The registry hive a lookup reads: the current user's or the local machine's.
    /// </summary>
    public enum RegistryRealm
    {
        HKCU,
        HKLM
    }
}
