namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

/// <summary>
/// Context information for sending feedback about the application.
/// </summary>
public sealed record FeedbackContext
{
    /// <summary>
    /// The version of the client application. Required.
    /// </summary>
    public required string ClientVersion { get; init; }

    /// <summary>
    /// The platform/OS type the application is running on. Required.
    /// </summary>
    public required string Platform { get; init; }

    /// <summary>
    /// The name of the service to which to report feedback. Required.
    /// </summary>
    public required string Service { get; init; }

    /// <summary>
    /// The service's region the application is running in. Optional.
    /// </summary>
    public string? Region { get; init; }

    /// <summary>
    /// The identifier of the service session the application is running in. Optional.
    /// </summary>
    public string? SessionId { get; init; }
}
