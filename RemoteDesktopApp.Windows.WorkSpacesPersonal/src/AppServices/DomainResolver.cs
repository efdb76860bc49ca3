/*
 * Looks up a connection alias in DNS and returns the region key stored in its TXT record, timing
 * each lookup through the metrics sink. The lookup client is created once per instance with a
 * fixed name-server order and reused for every query.
 */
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
            // Disables random choice of name server, so the configured servers are tried in order.
            _lookupClient = new LookupClient(new LookupClientOptions
            {
                UseRandomNameServer = false,
            });
        }

        /// <summary>
        /// Reads the alias's TXT record; its first non-blank text is the region key. Returns null
        /// when the record holds none. The lookup is timed, and a lookup that finds no key counts
        /// as an error.
        /// </summary>
        public async Task<string> ResolveRegionKeyAsync(string alias, CancellationToken cancellationToken)
        {
            ThrowIf.Argument.IsNullOrWhitespace(alias, nameof(alias));
            // Disposing at the end of the method closes the timing, including on an early return
            // or a rethrow.
            using var timed = _metricsSink.Time("ResolveConnectionAlias");
            try
            {
                var response = await _lookupClient.QueryAsync(alias, QueryType.TXT, QueryClass.IN, cancellationToken).ConfigureAwait(false);
                // Example: TXT strings "  " and " abc " trim to "" and "abc", so "abc" is
                // returned.
                var regionKey = response.Answers.TxtRecords()
                    .SelectMany(record => record.Text)
                    .Select(text => text.Trim())
                    .FirstOrDefault(text => text.Length > 0);
                if (regionKey is null)
                {
                    _logger.Warning("[DomainResolver] No TXT region key for {Alias} (DNS error: {Error})", alias, response.ErrorMessage);
                    timed.SetOutcome(MetricOutcome.Error);
                }
                return regionKey;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                timed.SetException(ex);
                throw;
            }
        }
    }
}
