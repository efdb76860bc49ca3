using System;
using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Output of resolution. Joins two orthogonal decisions:
    /// *which* experience to launch and *whether* to show the switch link.
    /// </summary>
    public sealed record ExperienceResolutionResult(
        string Experience,
        bool ShowExperienceLink,
        string Source);

    /// <summary>
    /// Source labels reported in <see cref="ExperienceResolutionResult.Source"/>:
    /// which layer decided the experience.
    /// </summary>
    public static class ExperienceResolutionSources
    {
        public const string Centralized = "Centralized";
        public const string LocalAdmin = "LocalAdmin";
        public const string UserChoice = "UserChoice";
        public const string ClientDefault = "ClientDefault";
    }

    /// <summary>
    /// Resolves experience from centralized policy, local admin policy, user choice,
    /// and client default.
    /// </summary>
    public static class ExperienceResolver
    {
        public static ExperienceResolutionResult Resolve(
            string? centralizedPolicy,
            string? localAdminPolicy,
            string? userChoice,
            string clientDefault,
            ISet<string> clientSupported)
        {
            // Validates inputs first, so even a forced policy throws if clientDefault is not
            // supported.
            if (clientSupported is null || clientSupported.Count == 0 || !clientSupported.Contains(clientDefault))
                throw new ArgumentException("clientSupported must be non-empty and must include clientDefault.", nameof(clientSupported));

            // Centralized policy wins if present, else the local admin (HKLM) policy applies.
            string? adminPolicy = centralizedPolicy ?? localAdminPolicy;
            // Labelled LocalAdmin also when both policies are null; that label is never returned
            // on the fallthrough paths.
            string adminSource = centralizedPolicy is not null
                ? ExperienceResolutionSources.Centralized
                : ExperienceResolutionSources.LocalAdmin;

            // Link is only meaningful when both experiences are reachable.
            bool bothAvailable = clientSupported.Count > 1;

            // Forced policies always hide the switch link.
            if (adminPolicy == ClientExperiencePolicies.FORCE_CLASSIC
                || adminPolicy == ClientExperiencePolicies.FORCE_UI_2026)
            {
                string forcedExperience = adminPolicy == ClientExperiencePolicies.FORCE_CLASSIC
                    ? Experiences.CLASSIC
                    : Experiences.UI_2026;

                // The forced experience is not deployed in this build — launch the default
                // without forcing. The `false` link reads as "can't switch", not "forced off".
                if (!clientSupported.Contains(forcedExperience))
                    return new ExperienceResolutionResult(clientDefault, ShowExperienceLink: false, ExperienceResolutionSources.ClientDefault);

                return new ExperienceResolutionResult(forcedExperience, ShowExperienceLink: false, adminSource);
            }

            // USER_CHOICE shows the link only if more than one experience is supported; an
            // unsupported saved choice falls back to the default.
            if (adminPolicy == ClientExperiencePolicies.USER_CHOICE)
            {
                if (userChoice is not null && clientSupported.Contains(userChoice))
                    return new ExperienceResolutionResult(userChoice, bothAvailable, ExperienceResolutionSources.UserChoice);

                return new ExperienceResolutionResult(clientDefault, bothAvailable, ExperienceResolutionSources.ClientDefault);
            }

            // No admin policy (or an unrecognized value) — fall through to the user's
            // saved choice, then the client default. The link isn't policy-suppressed,
            // so it tracks whether both experiences are deployed.
            if (userChoice is not null && clientSupported.Contains(userChoice))
                return new ExperienceResolutionResult(userChoice, bothAvailable, ExperienceResolutionSources.UserChoice);

            return new ExperienceResolutionResult(clientDefault, bothAvailable, ExperienceResolutionSources.ClientDefault);
        }
    }
}
