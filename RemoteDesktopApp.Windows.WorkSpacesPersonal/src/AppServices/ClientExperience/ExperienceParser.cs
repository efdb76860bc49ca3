/*
 * Maps raw policy or experience text to the matching constant, comparing case-insensitively. Each
 * method returns the constant itself rather than the input, so callers can compare results with
 * plain ordinal equality, as ExperienceResolver does. Blank or unmatched input yields null.
 */
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Parses experience-policy and persisted-experience strings into the canonical policy set
    /// (<see cref="ClientExperiencePolicies.All"/>) and experience set (<see cref="Experiences.All"/>).
    /// Matching is case-insensitive; unrecognized input returns <c>null</c>.
    /// </summary>
    public static class ExperienceParser
    {
        public static string? ParsePolicy(string? raw)
        {
            // Whitespace-only text counts as absent and returns null. The coordinator's
            // ParseSource only pre-checks for null or empty, so it still logs such a value as
            // unrecognized.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // Nothing is trimmed. "force_classic" returns FORCE_CLASSIC, but " FORCE_CLASSIC" with
            // a leading space falls through to null.
            if (string.Equals(raw, ClientExperiencePolicies.FORCE_CLASSIC, StringComparison.OrdinalIgnoreCase)) return ClientExperiencePolicies.FORCE_CLASSIC;
            if (string.Equals(raw, ClientExperiencePolicies.FORCE_UI_2026, StringComparison.OrdinalIgnoreCase)) return ClientExperiencePolicies.FORCE_UI_2026;
            if (string.Equals(raw, ClientExperiencePolicies.USER_CHOICE, StringComparison.OrdinalIgnoreCase)) return ClientExperiencePolicies.USER_CHOICE;
            return null;
        }

        public static string? ParseExperience(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            if (string.Equals(raw, Experiences.CLASSIC, StringComparison.OrdinalIgnoreCase)) return Experiences.CLASSIC;
            if (string.Equals(raw, Experiences.UI_2026, StringComparison.OrdinalIgnoreCase)) return Experiences.UI_2026;
            return null;
        }
    }
}
