/*
 * Supplies the two fixed endpoint sets, Beta and Prod, each pairing a mode with an ingestion URL
 * and a rendering URL. ApertureClient reads these to address its POST and GET requests. Both sets
 * are created once as static singletons and exposed only through the interface.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     Immutable endpoint config record. Two factory instances: <see cref="Beta" /> and
///     <see cref="Prod" />.
/// </summary>
internal sealed record ApertureEndpointConfig : IApertureEndpointConfig
{
    /// <summary>
    ///     Beta endpoints.
    /// </summary>
    public static IApertureEndpointConfig Beta { get; } = new ApertureEndpointConfig(
        ApertureEndpointMode.Beta,
        "https://ingestion.aperture-beta.example/form",
        "https://rendering.aperture-beta.example/form/template");

    /// <summary>
    ///     Production endpoints.
    /// </summary>
    public static IApertureEndpointConfig Prod { get; } = new ApertureEndpointConfig(
        ApertureEndpointMode.Prod,
        "https://ingestion.aperture.example/form",
        "https://rendering.aperture.example/form/template");

    /// <summary>
    /// The private constructor means the Beta and Prod properties are the only ways to obtain an
    /// instance, so no arbitrary URLs can be configured.
    /// </summary>
    private ApertureEndpointConfig(ApertureEndpointMode mode, string ingestionUrl, string renderingUrl)
    {
        Mode = mode;
        IngestionUrl = ingestionUrl;
        RenderingUrl = renderingUrl;
    }
    public ApertureEndpointMode Mode { get; }
    public string IngestionUrl { get; }
    public string RenderingUrl { get; }
}
