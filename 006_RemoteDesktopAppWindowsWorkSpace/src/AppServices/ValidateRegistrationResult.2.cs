namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public enum ValidateRegistrationError
    {
        None,

        InvalidFormat,

        NoEndpoints,

        NotFound,

        NetworkError,

        PlatformNotAuthorized,

        Unknown,
    }

    public class ValidateRegistrationResult
    {
        public bool IsSuccess { get; init; }
        public ValidateRegistrationError Error { get; init; }
        /// <summary>
        /// Empty string unless validation resolved a region.
        /// </summary>
        public string RegionKey { get; init; } = "";
    }
}
