/*
 * Assembles the auto-upload service's configuration from the caller's organization name, region
 * key and device identity, plus the app-data folder, then validates it before handing it back.
 * Build resolves the region key to an ordered list of diagnostics endpoints, takes the system
 * proxy setting through MapProxy, and registers three log folders under the app-data folder with
 * two log-type tags. MapProxy converts the launcher's proxy model into the SDK's own, and any
 * exception it throws escapes from Build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CalmeNix.LogUploader;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using EUCProxySettings = EUCRemoteDesktopLib.Models.ProxySettings;
using SdkProxySettings = Amazon.CalmeNix.LogUploader.LogUploaderProxySettings;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry
{
    /// <summary>
    /// Builds the <see cref="LogUploaderConfig"/> for the launcher's auto-upload service.
    /// Fills in the launcher-owned values (identity, endpoints, log directories, timing).
    /// <see cref="LogUploaderConfig.Validate"/> is called before return so a malformed config
    /// fails at construction time rather than producing an uploader that never fires.
    /// </summary>
    internal static class LogUploaderConfigFactory
    {
        private const string ClientLogTypeOverride = "client";
        /// <summary>
        /// The client's own logs get one type tag, while the dcv and WSP subfolders share this
        /// second tag, so files from either folder are classified alike.
        /// </summary>
        private const string DcvLogTypeOverride = "wsp";
        private const string SingleInstanceMutexName = "WorkSpacesPersonalDiagnosticLogUploaderMutex";
        private const int UploadIntervalMs = 300_000;             // 5 min
        /// <summary>
        /// Upper bound on the upload interval, six times the 300,000 ms base interval.
        /// </summary>
        private const int MaxUploadIntervalMs = 1_800_000;        // 30 min
        private const int MutexTimeoutMs = 3_000;
        private const int CircuitBreakerThreshold = 10;

        public static LogUploaderConfig Build(
            string registrationCode,
            string orgName,
            string? regionKey,
            IDeviceIdentity deviceIdentity,
            IAppDataPaths appDataPaths)
        {
            var appDataFolder = appDataPaths.AppDataFolder;

            // Stays empty when the region key is null, empty or not one of the known regions, so
            // the config then carries no diagnostics endpoints.
            IReadOnlyList<EndpointEntry> diagnosticsEndpoints = Array.Empty<EndpointEntry>();
            if (!string.IsNullOrEmpty(regionKey) && Regions.All.TryGetValue(regionKey, out Region? region))
            {
                // Endpoints keep the order GetOrderedEndpoints returns them in; only the
                // DualStackIpv6 address type becomes Ipv6DualStack, and every other type maps to
                // Ipv4.
                diagnosticsEndpoints = region.MetricsEndpoint.GetOrderedEndpoints()
                    .Select(e => new EndpointEntry
                    {
                        Url = e.Item1,
                        Type = e.Item2 == EndpointAddressType.DualStackIpv6
                            ? EndpointType.Ipv6DualStack
                            : EndpointType.Ipv4,
                    })
                    .ToList();
            }

            // A null device UUID or organization name becomes an empty string. The proxy always
            // comes from the launcher's system proxy setting, not from an argument. The base logs
            // folder is listed alongside its own dcv and WSP subfolders.
            var config = new LogUploaderConfig
            {
                Identity = new IdentityConfig
                {
                    DeviceId = deviceIdentity.GetDeviceUUID() ?? string.Empty,
                    OrganizationName = orgName ?? string.Empty,
                },
                Endpoints = new EndpointConfig
                {
                    DiagnosticsEndpoints = diagnosticsEndpoints,
                    Proxy = MapProxy(EUCProxySettings.SystemProxy),
                },
                FileSystem = new FileSystemConfig
                {
                    LogDirectories = new[]
                    {
                        new LogDirectoryConfig { Path = Path.Combine(appDataFolder, "logs"), LogTypeOverride = ClientLogTypeOverride },
                        new LogDirectoryConfig { Path = Path.Combine(appDataFolder, "logs", "dcv"), LogTypeOverride = DcvLogTypeOverride },
                        new LogDirectoryConfig { Path = Path.Combine(appDataFolder, "logs", "WSP"), LogTypeOverride = DcvLogTypeOverride },
                    },
                    UploadStoreDirectory = Path.Combine(appDataFolder, "uploadstore"),
                },
                Timing = new TimingConfig
                {
                    UploadIntervalMs = UploadIntervalMs,
                    MaxUploadIntervalMs = MaxUploadIntervalMs,
                    MutexName = SingleInstanceMutexName,
                    MutexTimeoutMs = MutexTimeoutMs,
                    CircuitBreakerThreshold = CircuitBreakerThreshold,
                    CircuitBreakerCooldownMs = 14_400_000, // 4 hrs.
                },
                LogTypeClassifier = new DefaultLogTypeClassifier(),
                UploadEnabledChecker = PlaceholderChecker.Instance,
            };

            // Surface config bugs at construction rather than as a silently-disabled uploader.
            config.Validate();

            return config;
        }

        // Upload-enabled checker that always reports uploads as disabled.
        private sealed class PlaceholderChecker : IUploadEnabledChecker
        {
            /// <summary>
            /// With the constructor private, Instance is the only object of this type, and every
            /// config Build returns shares it.
            /// </summary>
            private PlaceholderChecker() { }

            public bool IsUploadEnabled() => false;

            public static readonly PlaceholderChecker Instance = new PlaceholderChecker();
        }

        /// <summary>
        /// NoProxy and CustomProxy each build a new settings object, while SystemProxy returns the
        /// SDK's shared SystemProxy value; for CustomProxy the address and port are copied as they
        /// are, with no checks here.
        /// </summary>
        internal static SdkProxySettings MapProxy(EUCProxySettings src)
        {
            switch (src.ProxyType)
            {
                case EUCRemoteDesktopLib.Models.ProxyType.NoProxy:
                    return new SdkProxySettings { ProxyType = LogUploaderProxyType.NoProxy };
                case EUCRemoteDesktopLib.Models.ProxyType.SystemProxy:
                    return SdkProxySettings.SystemProxy;
                case EUCRemoteDesktopLib.Models.ProxyType.CustomProxy:
                    return new SdkProxySettings
                    {
                        ProxyType = LogUploaderProxyType.CustomProxy,
                        ProxyAddress = src.ProxyAddress,
                        ProxyPort = src.ProxyPort,
                    };
                // Any ProxyType value outside the three handled members throws; when called from
                // Build, this happens before Validate runs.
                default:
                    throw new ArgumentOutOfRangeException(nameof(src), $"Unsupported ProxySettings.ProxyType: {src.ProxyType}");
            }
        }
    }
}
