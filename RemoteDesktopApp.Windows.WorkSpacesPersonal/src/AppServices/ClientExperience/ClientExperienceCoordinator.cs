using System.Collections.Generic;
using System.Linq;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Resolves which experience (<see cref="Experiences.CLASSIC"/> or
    /// <see cref="Experiences.UI_2026"/>) this client launches, together with whether the
    /// experience switch link should be shown.
    /// </summary>
    public sealed class ClientExperienceCoordinator : IClientExperienceCoordinator
    {
        /// <summary>
        /// Must be a member of Experiences.All, or ExperienceResolver.Resolve throws.
        /// </summary>
        public static readonly string ClientDefault = Experiences.CLASSIC;

        private readonly IRegistrationStore _registrationStore;
        private readonly IClientExperienceRegistryReader _registryReader;
        private readonly ILauncherPreferenceService _launcherPreferenceService;
        private readonly ILogger _logger;
        private readonly IMetricsSink? _metricsSink;

        public ClientExperienceCoordinator(
            IRegistrationStore registrationStore,
            IClientExperienceRegistryReader registryReader,
            ILauncherPreferenceService launcherPreferenceService,
            ILogger logger,
            IMetricsSink? metricsSink = null)
        {
            _registrationStore = registrationStore;
            _registryReader = registryReader;
            _launcherPreferenceService = launcherPreferenceService;
            _logger = logger;
            _metricsSink = metricsSink;
        }

        /// <summary>
        /// Reads all three sources every call, then lets ExperienceResolver rank them; unrecognized
        /// values arrive as null.
        /// </summary>
        public ExperienceResolutionResult Resolve(string? regCode)
        {
            string? centralized = ReadCentralizedPolicy(regCode);
            string? localAdmin = ReadLocalAdminPolicy();
            string? currentChoice = ReadUserChoice();

            ExperienceResolutionResult result = ExperienceResolver.Resolve(
                centralized, localAdmin, currentChoice, ClientDefault, Experiences.All);

            _logger.Info("[ClientExperience] resolved={Experience} source={Source} link={Link} regCode={RegCode} (api={Api} hklm={Hklm} launcherPref={Pref} default={Default})",
                result.Experience, result.Source, result.ShowExperienceLink, regCode ?? "<null>",
                centralized ?? "<unset>", localAdmin ?? "<unset>", currentChoice ?? "<unset>", ClientDefault);

            // Metric failures are swallowed in EmitMetric, so telemetry cannot change the result
            // returned.
            EmitMetric("ExperiencePolicyResolved", 1d,
                new Dictionary<string, string> { ["ClientExperience"] = result.Experience, ["Reason"] = result.Source });
            return result;
        }

        /// <summary>
        /// Maps the persisted <see cref="RegistrationCodePersistenceEntity.ClientExperiencePolicy"/>
        /// on the matching <paramref name="regCode"/> row of the registration store
        /// into a recognized policy, or <c>null</c> if row / value is absent or unrecognized.
        /// </summary>
        private string? ReadCentralizedPolicy(string? regCode)
        {
            // Null or empty code means no centralized policy, without touching the store.
            if (string.IsNullOrEmpty(regCode)) return null;

            // Codes match case-insensitively; the first matching row wins if duplicates exist.
            RegistrationCodePersistenceEntity? row = _registrationStore.GetRegistrationList()
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, System.StringComparison.OrdinalIgnoreCase));

            return ParseSource(row?.ClientExperiencePolicy, ExperienceParser.ParsePolicy, "Centralized");
        }

        /// <summary>
        /// Maps the HKLM <c>ClientExperiencePolicy</c> value into a recognized policy, or
        /// <c>null</c> if it is absent or unrecognized.
        /// </summary>
        private string? ReadLocalAdminPolicy() =>
            ParseSource(_registryReader.ReadAdminPolicyRaw(), ExperienceParser.ParsePolicy, "LocalAdmin");

        /// <summary>
        /// Maps the launcher's persisted <c>UseNewUI</c> preference into
        /// <see cref="Experiences.CLASSIC"/> / <see cref="Experiences.UI_2026"/>, or
        /// <c>null</c> if the setting is absent.
        /// </summary>
        private string? ReadUserChoice()
        {
            // Absent preference returns null instead of a default, so the resolver can fall back
            // to ClientDefault.
            if (!_launcherPreferenceService.TryGetUseNewUI(out bool useNewUi))
            {
                return null;
            }
            return useNewUi ? Experiences.UI_2026 : Experiences.CLASSIC;
        }

        /// <summary>
        /// Normalizes an <see cref="ExperienceParser"/> result, logging a warning when the input
        /// is non-blank yet unrecognized.
        /// </summary>
        private string? ParseSource(string? raw, System.Func<string, string?> parser, string sourceName)
        {
            // Only null or empty skips the warning; whitespace reaches the parser, returns null
            // and is logged as unrecognized.
            if (string.IsNullOrEmpty(raw)) return null;

            string? parsed = parser(raw!);
            if (parsed is not null) return parsed;

            _logger.Warning("[ClientExperience] {Source} contained an unrecognized value '{Raw}' — ignoring.", sourceName, raw);
            EmitMetric("ExperiencePolicyInvalidValue", 1d,
                new Dictionary<string, string> { ["Reason"] = sourceName });
            return null;
        }

        // Best-effort observability: a failure to emit a metric must never affect experience
        // resolution. Absent sink (i.e. when DI leaves metricsSink unset) is treated as a no-op.
        private void EmitMetric(string name, double value, Dictionary<string, string> dimensions)
        {
            try
            {
                // Null sink makes this a no-op.
                _metricsSink?.Record("ExperienceSwitch", name, value, dimensions);
            }
            catch
            {
                // Swallow by design — metric emission is best-effort and never blocks resolution.
            }
        }
    }
}
