/*
 * Builds the public service objects, each wired to its own newly constructed gateways, HTTP worker
 * factories and fallback handlers. The metrics sink given to the constructor is kept for the
 * services that accept one. It is also assigned to the static Metric.Sink, which makes it
 * process-wide state set by the most recently constructed factory. Each Create method substitutes
 * LogManager's null logger when none is passed and hands that same logger to every object it
 * builds. The two small classes at the end are data holders with non-null defaults.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization;
using EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO;
using EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using EUCRemoteDesktopLib.Internal.Gateways.PhotonPortal;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Internal.Mappers;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Services.Impl;

namespace EUCRemoteDesktopLib.Services;

public class ServiceFactory : IServiceFactory
{
    private readonly IMetricsSink _metrics;

    /// <summary>
    /// The Metric.Sink assignment reaches all code that reads that static, including services made
    /// by other factories; passing null sets it to null.
    /// </summary>
    public ServiceFactory(IMetricsSink? metrics = null)
    {
        _metrics = metrics;
        Metric.Sink = metrics;
    }

    public AuthenticationService CreateAuthenticationService(ILogger? logger = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        // Gateways are built on every call, so two services from one factory share no broker
        // gateway, worker factory or fallback handler.
        var workSpacesBrokerGateway = CreateWorkSpacesBrokerGateway(actualLogger);
        var pkceCodeGenerator = new PkceCodeGenerator();

        return new AuthenticationServiceImpl(workSpacesBrokerGateway, pkceCodeGenerator, actualLogger, _metrics);
    }

    public ResourceConfigService CreateResourceConfigService(ILogger? logger = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        var workSpacesBrokerGateway = CreateWorkSpacesBrokerGateway(actualLogger);
        var photonPortalGateway = CreatePhotonPortalGateway(actualLogger);

        return new ResourceConfigServiceImpl(workSpacesBrokerGateway, photonPortalGateway, actualLogger, _metrics);
    }

    public UserSessionService CreateUserSessionService(ILogger? logger = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        var wsBrokerGateway = CreateWorkSpacesBrokerGateway(actualLogger);
        var photonPortalGateway = CreatePhotonPortalGateway(actualLogger);
        var eucSsoGateway = CreateEUCSSOGateway(actualLogger);

        return new UserSessionServiceImpl(wsBrokerGateway, photonPortalGateway, eucSsoGateway, actualLogger, _metrics);
    }

    public CustomizationService CreateCustomizationService(ILogger? logger = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        var customizationGateway = CreateClientCustomizationGateway(actualLogger);

        return new CustomizationServiceImpl(customizationGateway, actualLogger, _metrics);
    }

    public HealthCheckService CreateHealthCheckService(ILogger? logger = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        var wsBrokerGateway = CreateWorkSpacesBrokerGateway(actualLogger);
        var healthCheckGateway = CreateHealthCheckGateway(actualLogger);

        // HealthCheckServiceImpl takes no metrics sink, unlike the other services built here.
        return new HealthCheckServiceImpl(wsBrokerGateway, healthCheckGateway, actualLogger);
    }

    /// <summary>
    /// The device identity and session history providers are optional and passed through unchanged,
    /// so they may reach the service as null.
    /// </summary>
    public WorkspaceSelfService CreateWorkspaceSelfService(
        ILogger? logger = null,
        IDeviceIdentityProvider? deviceIdentityProvider = null,
        ISessionHistoryProvider? sessionHistoryProvider = null)
    {
        var actualLogger = logger ?? LogManager.GetNullLogger();
        var wsBrokerGateway = CreateWorkSpacesBrokerGateway(actualLogger);
        return new WorkspaceSelfServiceImpl(wsBrokerGateway, actualLogger, _metrics, deviceIdentityProvider, sessionHistoryProvider);
    }

    /// <summary>
    /// Each call creates a new worker factory, fallback handler and mapper; the broker gateway is
    /// the only gateway here that is given a mapper.
    /// </summary>
    private static IWorkSpacesBrokerGateway CreateWorkSpacesBrokerGateway(ILogger logger)
    {
        var workerFactory = new HttpClientWorkerFactory(logger);
        var httpFallbackHandler = new HttpFallbackHandler(logger);
        var mapper = new WorkSpacesBrokerMapper(logger);
        
        return new WorkSpacesBrokerGateway(workerFactory, httpFallbackHandler, mapper, logger);
    }

    /// <summary>
    /// The portal gateway gets a worker factory but no HttpFallbackHandler, unlike the broker, SSO
    /// and customization gateways.
    /// </summary>
    private static IPhotonPortalGateway CreatePhotonPortalGateway(ILogger logger)
    {
        return new PhotonPortalGateway(new HttpClientWorkerFactory(logger), logger);
    }

    private static IEUCSSOGateway CreateEUCSSOGateway(ILogger logger)
    {
        var workerFactory = new HttpClientWorkerFactory(logger);
        var httpFallbackHandler = new HttpFallbackHandler(logger);
        
        return new EUCSSOGateway(workerFactory, httpFallbackHandler, logger);
    }

    private static IClientCustomizationGateway CreateClientCustomizationGateway(ILogger logger)
    {
        var workerFactory = new HttpClientWorkerFactory(logger);
        var httpFallbackHandler = new HttpFallbackHandler(logger);
        
        return new ClientCustomizationGateway(workerFactory, httpFallbackHandler, logger);
    }

    /// <summary>
    /// The TCP and UDP workers are each wrapped in their fallback variants before the gateway
    /// receives them, while the HTTP worker factory is passed unwrapped.
    /// </summary>
    private static IHealthCheckGateway CreateHealthCheckGateway(ILogger logger)
    {
        var workerFactory = new HttpClientWorkerFactory(logger);
        var tcpClientWorker = new TcpClientWorker(logger);
        var udpClientWorker = new UdpClientWorker(logger);
        
        var tcpClientWorkerWithFallback = new TcpClientWorkerWithFallback(tcpClientWorker, logger);
        var udpClientWorkerWithFallback = new UdpClientWorkerWithFallback(udpClientWorker, logger);
        
        return new HealthCheckGateway(
            tcpClientWorkerWithFallback,
            udpClientWorkerWithFallback,
            workerFactory,
            logger
        );
    }
}

/// <summary>
/// Returns the result of signing a nonce with the device certificate, 
/// along with the PEM-encoded certificate chain.
/// </summary>
public class DeviceCertSignResult
{
    /// <summary>
    /// Defaults to an empty string and an empty list, so readers see null only if a caller assigns
    /// it.
    /// </summary>
    public string SignedNonce { get; set; } = string.Empty;
    public List<string> CertificateChainPem { get; set; } = new();
}

/// <summary>
/// A session history entry for the workspace self-service API.
/// </summary>
public class SessionHistoryEntry
{
    public string SessionId { get; set; } = string.Empty;
    /// <summary>
    /// Has no initializer, so an unset Timestamp is default(DateTime), which is DateTime.MinValue.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
