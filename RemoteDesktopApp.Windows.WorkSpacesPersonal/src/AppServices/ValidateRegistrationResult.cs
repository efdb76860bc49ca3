/*
 * Holds the outcome of a registration check. Valid fills RegionKey and OrgName, while Invalid
 * fills an error category and an optional raw message, leaving the other fields null.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

public sealed record ValidateRegistrationResult
{
    public bool IsValid { get; init; }
    public string? RegionKey { get; init; }
    public string? OrgName { get; init; }
    /// <summary>
    /// Valid never sets this, so a successful result keeps None, the enum's default value.
    /// </summary>
    public ValidateRegistrationError Error { get; init; }
    public string? RawErrorMessage { get; init; }

    public static ValidateRegistrationResult Valid(string regionKey, string orgName) =>
        new() { IsValid = true, RegionKey = regionKey, OrgName = orgName };

    public static ValidateRegistrationResult Invalid(
            ValidateRegistrationError error,
            string? rawMessage = null) =>
        new() { IsValid = false, Error = error, RawErrorMessage = rawMessage };
}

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
