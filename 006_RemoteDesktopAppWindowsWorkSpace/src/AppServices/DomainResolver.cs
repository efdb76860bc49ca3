using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using DnsClient;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public class DomainResolver : IDomainResolver
    {
        private readonly LookupClient _lookupClient;
        private readonly IMetricsSink _metricsSink;
        private readonly ILogger _logger;

        public DomainResolver(IMetricsSink metricsSink, ILogger logger)
        {
            ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            _metricsSink = metricsSink;
            _logger = logger;
            // Name servers are queried in their configured order rather than picked at random.
            _lookupClient = new LookupClient(new LookupClientOptions
            {
                UseRandomNameServer = false,
            });
        }
    }
}
