/*
 * Validates a registration code asynchronously; the cancellation token defaults to none.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface IRegistrationValidator
    {
        Task<ValidateRegistrationResult> ValidateAsync(string registrationCode, CancellationToken cancellationToken = default);
    }
}
