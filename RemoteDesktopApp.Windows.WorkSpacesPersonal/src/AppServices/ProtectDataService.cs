/*
 * Encrypts and decrypts strings with Windows DPAPI for the current user, so only that Windows
 * account can read a value back. The key itself is never stored: its UTF-8 bytes are the extra
 * entropy, so Unprotect needs exactly the key given to Protect. Protected bytes travel as Base64
 * text. Each failure is logged with the key and then rethrown to the caller.
 */
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using System.Security.Cryptography;
using System.Text;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

public class ProtectDataService : IProtectDataService
{
    private readonly ILogger _logger;

    public ProtectDataService(ILogger logger)
    {
        ThrowIf.Argument.IsNull(logger);
        _logger = logger;
    }

    public string Protect(string key, string value)
    {
        _logger.Debug("Protect({0}) called", key);
        ThrowIf.Argument.IsNullOrWhitespace(key);

        try
        {
            // Entropy is case sensitive: data protected under "token" cannot be read back under
            // "Token".
            byte[] entropy = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(
                ProtectedData.Protect(
                Encoding.UTF8.GetBytes(value),
                entropy,
                DataProtectionScope.CurrentUser
            ));
        }
        catch (CryptographicException ex)
        {
            _logger.Error("Failed to encrypt data for key {0}: {1}. Exception: {2}", key, ex.Message, ex);
            throw;
        }
    }

    public string Unprotect(string key, string encryptedToken)
    {
        _logger.Debug("Unprotect({0}) called", key);
        ThrowIf.Argument.IsNullOrWhitespace(key);

        try
        {
            // This must be derived the same way as in Protect, or decryption fails.
            byte[] entropy = Encoding.UTF8.GetBytes(key);
            byte[] value = ProtectedData.Unprotect(
                Convert.FromBase64String(encryptedToken),
                entropy,
                DataProtectionScope.CurrentUser
            );
            return Encoding.UTF8.GetString(value);
        }
        catch (FormatException ex)
        {
            // Raised by FromBase64String before any decryption, when the stored token is not valid
            // Base64 text.
            _logger.Error("Invalid Base64 format for encrypted token: {0}. Exception: {1}", ex.Message, ex);
            throw;
        }
        catch (CryptographicException ex)
        {
            // A token protected under a different key or user, or with altered bytes, ends up
            // here.
            _logger.Error("Failed to decrypt data for key {0}: {1}. Exception: {2}", key, ex.Message, ex);
            throw;
        }

    }

}
