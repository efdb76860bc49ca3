/*
 * Form identity, endpoint URLs, and metadata keys and values for feedback submission.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

public static class FeedbackConstants
{
    /// <summary>
    /// Category, name and version match the first three parameters of
    /// IApertureClient.GetFormTemplateAsync; locale is not among them.
    /// </summary>
    public const string ApertureFormCategory = "Springboard";
    public const string ApertureFormName = "SpringboardUserFeedback";
    public const string ApertureFormVersion = "2.0.0";

    /// <summary>
    /// Prod and Beta each have an ingestion URL and a rendering URL, mirroring ApertureEndpointMode
    /// and IApertureEndpointConfig.
    /// </summary>
    public const string ApertureProdIngestionUrl = "https://ingestion.feedback.vendor.example/form";
    public const string ApertureProdRenderingUrl = "https://rendering.feedback.vendor.example/form/template";

    public const string ApertureBetaIngestionUrl = "https://ingestion.feedback-beta.vendor.example/form";
    public const string ApertureBetaRenderingUrl = "https://rendering.feedback-beta.vendor.example/form/template";

    public const string MetadataKeyClientVersion = "ClientVersion";
    public const string MetadataKeyPlatform = "Platform";
    public const string MetadataKeyService = "Service";
    public const string MetadataKeyRegion = "Region";
    public const string MetadataKeySessionId = "SessionId";

    /// <summary>
    /// The service values distinguish pre-session feedback from in-session feedback.
    /// </summary>
    public const string ServiceValuePreSession = "WSP-PreSession";
    public const string ServiceValueInSession = "WSP-InSession";
}
