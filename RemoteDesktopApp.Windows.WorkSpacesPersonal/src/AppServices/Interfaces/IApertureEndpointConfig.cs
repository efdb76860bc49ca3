/*
 * Exposes the endpoint mode together with its ingestion and rendering URLs as plain strings.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IApertureEndpointConfig
{
    ApertureEndpointMode Mode { get; }
    string IngestionUrl { get; }
    string RenderingUrl { get; }
}
