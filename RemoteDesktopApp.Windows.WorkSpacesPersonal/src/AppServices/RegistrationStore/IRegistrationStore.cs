/*
 * Persists saved registrations as RegistrationCodePersistenceEntity records keyed by registration
 * code. HasSavedCodes, GetCurrentRegistration and GetRegistrationList answer synchronously, while
 * LoadAsync, GetByCodeAsync and every write are asynchronous. Each write takes the registration
 * code as its first argument.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;

public interface IRegistrationStore
{
    bool HasSavedCodes { get; }

    RegistrationCodePersistenceEntity GetCurrentRegistration();
    IReadOnlyList<RegistrationCodePersistenceEntity> GetRegistrationList();

    Task LoadAsync();

    /// <summary>
    /// customDescription is null when omitted; SaveRegistrationCodeAsync and AddRegistrationAsync
    /// take identical arguments.
    /// </summary>
    Task SaveRegistrationCodeAsync(string regCode, string regionKey, string orgName, string? customDescription = null);

    Task AddRegistrationAsync(string regCode, string regionKey, string orgName, string? customDescription = null);
    Task RenameRegistrationAsync(string regCode, string newDescription);
    Task RemoveRegistrationAsync(string regCode);
    /// <summary>
    /// The nullable result leaves room for a code that has no saved entry.
    /// </summary>
    Task<RegistrationCodePersistenceEntity?> GetByCodeAsync(string regCode);
    Task SetEncryptedUsernameAsync(string regCode, string encryptedUsername);

    /// <summary>
    /// Remember-me has separate local and admin setters, while log upload has only an admin setter.
    /// </summary>
    Task SetRememberMeLocalSettingAsync(string regCode, bool enabled);
    Task SetRememberMeAdminSettingAsync(string regCode, bool enabled);
    Task SetLogUploadAdminSettingAsync(string regCode, bool adminEnabled);
    Task SetClientExperiencePolicyAsync(string regCode, string clientExperiencePolicy);
    Task TouchLastUsedAsync(string regCode);
    Task SetColorAsync(string regCode, string color);
    Task SetDefaultRegistrationAsync(string regCode);
}
