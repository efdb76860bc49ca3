using System.Collections.Generic;
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Recognized values for a ClientExperiencePolicy. Shared by the
    /// registration-code / admin-registry parsers and experience resolution.
    /// </summary>
    public static class ClientExperiencePolicies
    {
        public const string FORCE_CLASSIC = "FORCE_CLASSIC";
        public const string FORCE_UI_2026 = "FORCE_UI_2026";
        public const string USER_CHOICE = "USER_CHOICE";
        /// <summary>
        /// Kept in step with the constants and the checks in ExperienceParser.ParsePolicy.
        /// </summary>
        public static readonly ISet<string> All = new HashSet<string>
        {
            FORCE_CLASSIC,
            FORCE_UI_2026,
            USER_CHOICE,
        };
    }
}
