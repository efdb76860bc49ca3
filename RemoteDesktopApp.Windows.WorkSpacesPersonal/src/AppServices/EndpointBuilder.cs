/*
 * Turns one of a region's fallback endpoints into an ordered list of GenericEndpoint entries for
 * the broker, client customization, DRP health check or metrics service. Each public method checks
 * the region for null and hands one endpoint to a shared helper. That helper drops empty hosts,
 * drops IPv6 hosts when dual-stack mode is off, and maps the rest to endpoint types.
 */
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public class EndpointBuilder : IEndpointBuilder
    {
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Only the service is stored here; its settings are read later, on each build call.
        /// </summary>
        public EndpointBuilder(ISettingsService settingsService)
        {
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers.ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            _settingsService = settingsService;
        }

        public List<GenericEndpoint> BuildWsBrokerEndpoints(Region region)
        {
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers.ThrowIf.Argument.IsNull(region, nameof(region));
            return BuildEndpointsFromFallback(region.WsBrokerEndpoint);
        }

        public List<GenericEndpoint> BuildClientCustomizationEndpoints(Region region)
        {
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers.ThrowIf.Argument.IsNull(region, nameof(region));
            return BuildEndpointsFromFallback(region.ClientCustomizationEndpoint);
        }

        public List<GenericEndpoint> BuildDrpHealthCheckEndpoints(Region region)
        {
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers.ThrowIf.Argument.IsNull(region, nameof(region));
            return BuildEndpointsFromFallback(region.DrpEndpoint);
        }

        public List<GenericEndpoint> BuildMetricsEndpoints(Region region)
        {
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers.ThrowIf.Argument.IsNull(region, nameof(region));
            return BuildEndpointsFromFallback(region.MetricsEndpoint);
        }

        /// <summary>
        /// For example, with ordered endpoints (a, DualStackIpv6) and (b, a non-IPv6 type), the
        /// result is [b LEGACY_IPV4] when dual-stack is off and [a DUAL_STACK_IPV6, b LEGACY_IPV4]
        /// when it is on.
        /// </summary>
        private List<GenericEndpoint> BuildEndpointsFromFallback(IpFallbackEndpoint fallbackEndpoint)
        {
            // The setting is read once per call, so every entry in one list follows the same
            // value, and a change takes effect on the next build.
            bool useDualStackIpv6 = _settingsService.Settings.UseDualStackIPv6;
            var urls = new List<GenericEndpoint>();

            // Endpoints keep the order from GetOrderedEndpoints, so their list position sets their
            // priority.
            foreach (var (host, type) in fallbackEndpoint.GetOrderedEndpoints())
            {
                // Empty hosts are skipped, so the result may be empty; it is never null.
                if (string.IsNullOrEmpty(host))
                {
                    continue;
                }

                // Skip IPv6 endpoints unless dual-stack mode is enabled.
                if (!useDualStackIpv6 && type == EndpointAddressType.DualStackIpv6)
                {
                    continue;
                }

                // Any type other than DualStackIpv6 is treated as IPv4.
                var endpointType = type == EndpointAddressType.DualStackIpv6
                    ? EndpointType.DUAL_STACK_IPV6
                    : EndpointType.LEGACY_IPV4;
                urls.Add(new GenericEndpoint(host, endpointType));
            }

            return urls;
        }
    }
}
