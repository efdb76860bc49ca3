/*
 * Keeps a remembered username for each registration code on registration entities read from the
 * registration store, encrypting it through the protect-data service under a key built from the
 * entity's code. Every public method validates the code, then looks the entity up
 * case-insensitively in the store's list. Remember-me counts as enabled only when the entity's
 * admin setting is true, although IsRememberMeEnabled reports true when the entity or its setting
 * is missing. Saving a username checks that flag first, while clearing does not. Writes set the
 * value on the entity that was found, then push it to the store.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

using System.Security.Cryptography;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

public class RememberedUsernameService : IRememberedUsernameService
{
    private readonly ILogger _logger;
    private readonly IProtectDataService _protectedDataStoreService;
    private readonly IRegistrationStore _registrationStore;

    public RememberedUsernameService(ILogger logger, IProtectDataService protectedDataStoreService, IRegistrationStore registrationStore)
    {
        _logger = logger;
        _protectedDataStoreService = protectedDataStoreService;
        _registrationStore = registrationStore;
    }

    /// <summary>
    /// Only AdminSetting decides the result; LocalSetting, set by SetRememberMeLocalSetting, is
    /// never consulted here.
    /// </summary>
    public async Task<bool> IsRememberMeEnabled(string regCode)
    {
        ThrowIf.Argument.IsNullOrWhitespace(regCode, nameof(regCode));

        var registrationEntity = FindRegistrationEntity(regCode);

        if (registrationEntity?.RememberMeSetting == null)
        {
            // A missing entity counts as enabled, so SaveUserName goes on to StoreUserName, which
            // then throws KeyNotFoundException for that same missing entity.
            return true;
        }

        return IsRememberMeEnabledForEntity(registrationEntity);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the entity or its RememberMeSetting is missing. Otherwise
    /// the value is set on the entity before the store write, so the entity already holds it if
    /// that write throws.
    /// </summary>
    public async Task SetRememberMeLocalSetting(string regCode, bool value)
    {
        ThrowIf.Argument.IsNullOrWhitespace(regCode, nameof(regCode));

        var registrationEntity = FindRegistrationEntity(regCode);

        if (registrationEntity?.RememberMeSetting == null)
        {
            _logger.Error("RememberMe local settings cannot be set to {0} since registration entity with regCode:{1} could not be found from RegistrationStore", value, regCode);
            throw new KeyNotFoundException($"Registration entity for RegCode: {regCode} was not found");
        }

        registrationEntity.RememberMeSetting.LocalSetting = value;
        _logger.Info("RememberMe local setting updated to {0} for regCode:{1}", value, regCode);

        await _registrationStore.SetRememberMeLocalSettingAsync(regCode, value);
    }

    /// <summary>
    /// Throws when the entity or setting is missing. Returns null when the admin setting is off or
    /// no encrypted username is stored. Decryption failures are logged and rethrown.
    /// </summary>
    public async Task<string> GetUserName(string regCode)
    {
        ThrowIf.Argument.IsNullOrWhitespace(regCode, nameof(regCode));

        // Attempt to get the RegistrationEntity for regCode
        var registrationEntity = FindRegistrationEntity(regCode);

        if (registrationEntity?.RememberMeSetting == null)
        {
            _logger.Error("RememberMe settings cannot be found for regCode:{0}", regCode);
            throw new KeyNotFoundException($"Registration entity for RegCode: {regCode} was not found");
        }

        // Check RememberMe setting for this Registration code
        if (!IsRememberMeEnabledForEntity(registrationEntity))
        {
            _logger.Warning("RememberMe is disabled for regCode:{0}, GetUserName returns null.", regCode);
            return null;
        }

        // Retrieve and decrypt the username from RegistrationEntity
        if (!string.IsNullOrWhiteSpace(registrationEntity.EncryptedUsername))
        {
            try
            {
                // The key comes from the entity's stored code, not the argument. For example,
                // argument "abc" matching stored "ABC" gives "username.ABC", which is the same key
                // StoreUserName uses.
                var storageKey = CreateUsernameStorageKey(registrationEntity.RegistrationCode);
                var username = _protectedDataStoreService.Unprotect(storageKey, registrationEntity.EncryptedUsername);
                _logger.Info("Username retrieved successfully for regCode:{0}", regCode);

                return username;
            }
            catch (CryptographicException ex)
            {
                _logger.Error("Failed to decrypt username for regCode:{0}: {1}", regCode, ex.Message);
                throw;
            }
        }

        return null;
    }

    /// <summary>
    /// When remember-me is disabled this only logs a warning and returns normally, so the caller
    /// gets no error.
    /// </summary>
    public async Task SaveUserName(string regCode, string newUsername)
    {
        ThrowIf.Argument.IsNullOrWhitespace(regCode, nameof(regCode));
        ThrowIf.Argument.IsNullOrWhitespace(newUsername, nameof(newUsername));

        // Check if RememberMe is enabled before saving
        var isEnabled = await IsRememberMeEnabled(regCode);

        if (isEnabled)
        {
            await StoreUserName(regCode, newUsername);
        }
        else
        {
            _logger.Warning("RememberMe is disabled for regCode:{0}, SaveUserName was not called.", regCode);
        }
    }

    /// <summary>
    /// Skips the remember-me check, so a name can be cleared even when the admin setting is off. It
    /// still throws when no entity matches.
    /// </summary>
    public async Task ClearUsername(string regCode)
    {
        ThrowIf.Argument.IsNullOrWhitespace(regCode, nameof(regCode));

        await StoreUserName(regCode, null);
    }

    /// <summary>
    /// A null username clears the stored value, and any other value is encrypted first. The entity
    /// field is assigned before the store call, so a failed store write leaves the entity holding
    /// the new value. Store exceptions are logged and rethrown unchanged.
    /// </summary>
    private async Task StoreUserName(string regCode, string username)
    {
        // Attempt to get the RegistrationEntity for regCode
        var registrationEntity = FindRegistrationEntity(regCode);

        if (registrationEntity == null)
        {
            _logger.Error("Registration entity for RegCode: {0} was not found, as a result username cannot be saved", regCode);
            throw new KeyNotFoundException($"Registration entity for RegCode: {regCode} was not found");
        }

        // Encrypt and store username in RegistrationEntity
        var storageKey = CreateUsernameStorageKey(registrationEntity.RegistrationCode);

        if (username != null)
        {
            try
            {
                registrationEntity.EncryptedUsername = _protectedDataStoreService.Protect(storageKey, username);
                _logger.Info("Username encrypted and stored successfully for regCode:{0}", regCode);
            }
            catch (CryptographicException ex)
            {
                _logger.Error("Failed to encrypt username for regCode:{0}: {1}", regCode, ex.Message);
                throw;
            }
        }
        else
        {
            registrationEntity.EncryptedUsername = null;
            _logger.Info("Username cleared for regCode:{0}", regCode);
        }

        // Save updated RegistrationEntity to store
        try
        {
            await _registrationStore.SetEncryptedUsernameAsync(regCode, registrationEntity.EncryptedUsername);
        }
        catch (KeyNotFoundException ex)
        {
            _logger.Error("Registration entity not found during save for regCode:{0}: {1}", regCode, ex.Message);
            throw;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to save username into registration store for regCode:{0}: {1}", regCode, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// For example, registration code "ABC" gives the key "username.ABC". Protect and Unprotect
    /// must receive the same key.
    /// </summary>
    private static string CreateUsernameStorageKey(string registrationCode)
    {
        return $"username.{registrationCode}";
    }

    /// <summary>
    /// This is false when the entity or its setting is null, and otherwise equals AdminSetting.
    /// </summary>
    private bool IsRememberMeEnabledForEntity(RegistrationCodePersistenceEntity registrationEntity)
    {
        return registrationEntity?.RememberMeSetting != null && registrationEntity.RememberMeSetting.AdminSetting;
    }

    private RegistrationCodePersistenceEntity FindRegistrationEntity(string regCode)
    {
        // The full list is fetched and scanned on every lookup. A null list returns null, and the
        // comparison is ordinal and ignores case.
        var list = _registrationStore.GetRegistrationList();
        return list?.FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
    }
}
