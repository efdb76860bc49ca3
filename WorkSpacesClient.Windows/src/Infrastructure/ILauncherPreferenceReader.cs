namespace WorkSpacesClient.Common.UseCases.ClientExperiencePolicyUseCase
{
    /// <summary>
    /// The user's own experience choice; null when the user has made none.
    /// </summary>
    public interface ILauncherPreferenceReader
    {
        string? ReadCurrentExperience();
    }
}
