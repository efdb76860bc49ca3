using System;
using System.Collections.Generic;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.ClientExperiencePolicyUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationCacheUseCase;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// Windows-side coordinator implementation. Reads the inputs the shared
    /// resolver needs (cached reg code payload, HKLM admin policy, and the
    /// launcher's LauncherPreference.json)
    /// and dispatches to <see cref="ExperienceResolver.Resolve"/>.
    /// </summary>
    public sealed class WindowsClientExperienceCoordinator : IClientExperienceCoordinator
    {
        /// <summary>
        /// Final fallback when neither the centralized payload nor any local
        /// source produces a value.
        /// </summary>
        public static readonly string ClientDefault = "CLASSIC";

        /// <summary>
        /// Source of the centralized policy, looked up by registration code.
        /// </summary>
        private readonly IRegistrationCacheInteractor _registrationCacheInteractor;
        private readonly IClientExperienceRegistryReader _registryReader;
        private readonly ILauncherPreferenceReader _launcherPreferenceReader;

        public WindowsClientExperienceCoordinator(
            IRegistrationCacheInteractor registrationCacheInteractor,
            IClientExperienceRegistryReader registryReader,
            ILauncherPreferenceReader launcherPreferenceReader)
        {
            _registrationCacheInteractor = registrationCacheInteractor;
            _registryReader = registryReader;
            _launcherPreferenceReader = launcherPreferenceReader;
        }

        /// <summary>
        /// Gathers all three inputs before resolving, so every source is read and logged even when
        /// a higher layer already decides the result.
        /// </summary>
        public ExperienceResolutionResult Resolve(string regCode)
        {
            // Null when there is no registration code, no cached entity, or an unrecognized value.
            var apiValue = ReadCentralizedPolicy(regCode);
            var hklmValue = ReadLocalAdminPolicy();
            var launcherPreferenceValue = ReadUserChoice();

            // Passes ClientDefault so the result is "CLASSIC" when all three sources are null.
            var result = ExperienceResolver.Resolve(
                apiValue,
                hklmValue,
                launcherPreferenceValue,
                ClientDefault,
                Experiences.All);

            // Logs each raw input with placeholders so a null source can be told apart in the log
            // from an empty one.
            Log.Info(
                "[ClientExperience] resolved={0} source={1} link={2} regCode={3} (api={4} hklm={5} launcherPref={6} default={7})",
                result.Experience,
                result.Source,
                result.ShowExperienceLink,
                regCode ?? "<null>",
                apiValue ?? "<unset>",
                hklmValue ?? "<unset>",
                launcherPreferenceValue ?? "<unset>",
                ClientDefault);

            // Emits one count per resolution, tagged with the chosen experience and which source
            // produced it.
            Metric.Emit(
                Operation.ClientExperience,
                MetricName.ExperienceResolved,
                1,
                new KeyValuePair<Dimension, string>(Dimension.Experience, result.Experience),
                new KeyValuePair<Dimension, string>(Dimension.ResolutionSource, result.Source));

            return result;
        }

        private string ReadCentralizedPolicy(string regCode)
        {
            // With no registration code there is nothing to look up, so the centralized layer is
            // skipped.
            if (string.IsNullOrEmpty(regCode))
            {
                return null;
            }

            var entity = _registrationCacheInteractor.GetRegistrationCodeEntity(regCode);
            // A null entity or a null policy on it both fall to null and skip the layer without a
            // warning.
            return ParseSource(entity?.ClientExperiencePolicy, ExperienceParser.ParsePolicy, "Centralized");
        }

        private string ReadLocalAdminPolicy()
        {
            return ParseSource(_registryReader.ReadAdminPolicyRaw(), ExperienceParser.ParsePolicy, "LocalAdmin");
        }

        private string ReadUserChoice()
        {
            // Not passed through ParseSource: the launcher reader already maps its boolean to a
            // known experience string.
            return _launcherPreferenceReader.ReadCurrentExperience();
        }

        /// <summary>
        /// Shared parse-and-warn path for source values that have already been
        /// read out (raw string in hand).
        ///
        /// Returns <c>null</c> for any value the parser doesn't recognize so
        /// the resolver layers below can apply; the misparse is logged and
        /// reported through the <see cref="MetricName.ExperiencePolicyInvalid"/> metric.
        /// </summary>
        private static string ParseSource(string raw, Func<string, string> parser, string sourceName)
        {
            // Empty or null means the source is unset, which is not treated as invalid and raises
            // no metric.
            if (string.IsNullOrEmpty(raw))
            {
                return null;
            }

            var parsed = parser(raw);
            if (parsed != null)
            {
                return parsed;
            }

            // Only a non-empty unrecognized value reaches here, so this warning and metric mark
            // misconfiguration rather than absence.
            Log.Warning("[ClientExperience] {0} source contained an unrecognized value '{1}' — ignoring.", sourceName, raw);
            Metric.Emit(
                Operation.ClientExperience,
                MetricName.ExperiencePolicyInvalid,
                1,
                new KeyValuePair<Dimension, string>(Dimension.ResolutionSource, sourceName));
            return null;
        }
    }
}
