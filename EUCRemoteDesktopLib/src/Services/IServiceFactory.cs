using System.Collections.Generic;
using Amazon.CalmeNix;

namespace EUCRemoteDesktopLib.Services
{
    /// <summary>
    /// Factory interface for creating service instances with dependency injection
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Creates an AuthenticationService instance with optional logger
        /// </summary>
        AuthenticationService CreateAuthenticationService(ILogger? logger = null);

        /// <summary>
        /// Creates a ResourceConfigService instance with optional logger
        /// </summary>
        ResourceConfigService CreateResourceConfigService(ILogger? logger = null);

        /// <summary>
        /// Creates a UserSessionService instance with optional logger
        /// </summary>
        UserSessionService CreateUserSessionService(ILogger? logger = null);

        /// <summary>
        /// Creates a CustomizationService instance with optional logger
        /// </summary>
        CustomizationService CreateCustomizationService(ILogger? logger = null);

        /// <summary>
        /// Creates a HealthCheckService instance with optional logger
        /// </summary>
        HealthCheckService CreateHealthCheckService(ILogger? logger = null);

        /// <summary>
        /// Creates a WorkspaceSelfService instance with optional dependencies
        /// </summary>
        WorkspaceSelfService CreateWorkspaceSelfService(
            ILogger? logger = null,
            IDeviceIdentityProvider? deviceIdentityProvider = null,
            ISessionHistoryProvider? sessionHistoryProvider = null);
    }

    /// <summary>
    /// Signs device certificates for a given nonce.
    /// </summary>
    public interface IDeviceCertificateSigner
    {
        /// <summary>
        /// Signs the nonce with a device certificate whose chain matches one of the given PEM root
        /// certificates. The outcome is reported through the returned result, not by throwing.
        /// </summary>
        DeviceCertSignResult TrySign(string nonce, IEnumerable<string> targetRootCertificatesPem);
    }

    /// <summary>
    /// Source of the device UUID.
    /// </summary>
    public interface IDeviceIdentityProvider
    {
        /// <summary>
        /// Returns the device UUID. The factory accepts this provider as optional, so a self
        /// service may be built without one.
        /// </summary>
        string GetDeviceUUID();
    }
}
