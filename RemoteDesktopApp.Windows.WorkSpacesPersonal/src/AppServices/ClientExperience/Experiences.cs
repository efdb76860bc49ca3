using System.Collections.Generic;
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience
{
    /// <summary>
    /// Canonical experience names.
    /// <see cref="All"/> holds the experiences this client can launch.
    /// </summary>
    public static class Experiences
    {
        public const string CLASSIC = "CLASSIC";
        public const string UI_2026 = "UI_2026";
        /// <summary>
        /// Membership decides what a saved choice or forced policy can launch; its count above one
        /// enables the switch link.
        /// </summary>
        public static readonly ISet<string> All = new HashSet<string>
        {
            CLASSIC,
            UI_2026,
        };
    }
}
