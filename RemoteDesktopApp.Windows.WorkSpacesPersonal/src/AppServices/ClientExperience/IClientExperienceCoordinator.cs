/*
 * Contract for resolving the launch experience from a registration code.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    public interface IClientExperienceCoordinator
    {
        ExperienceResolutionResult Resolve(string? regCode);
    }
}
