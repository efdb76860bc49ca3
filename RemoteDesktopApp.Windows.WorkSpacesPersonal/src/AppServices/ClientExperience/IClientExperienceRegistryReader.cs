namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Reads the raw admin experience policy from the registry.
    /// </summary>
    public interface IClientExperienceRegistryReader
    {
        /// <summary>
        /// Raw value, unparsed; null when absent or unreadable.
        /// </summary>
        string? ReadAdminPolicyRaw();
    }
}
