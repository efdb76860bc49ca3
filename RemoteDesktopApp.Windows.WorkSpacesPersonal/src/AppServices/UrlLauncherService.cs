using System.Diagnostics;
using System.Linq;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Default <see cref="IUrlLauncherService"/>: opens an absolute URL whose scheme is allowed with
/// the shell's default handler.
/// </summary>
internal sealed class UrlLauncherService : IUrlLauncherService
{
    private readonly ILogger _logger;

    public UrlLauncherService(ILogger logger)
    {
        _logger = logger;
    }

    public bool TryOpenUrl(string url, params UrlScheme[] allowedSchemes)
    {
        // A call that names no scheme accepts https only.
        var schemes = allowedSchemes is { Length: > 0 } ? allowedSchemes : new[] { UrlScheme.Https };
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || !schemes.Any(s => s == UrlScheme.Any || string.Equals(uri.Scheme, s.ToUriString(), StringComparison.OrdinalIgnoreCase)))
        {
            _logger.Warning("[UrlLauncher] Refused URL with a scheme that is not allowed");
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error("[UrlLauncher] Failed to open URL: {Message}", ex.Message);
            return false;
        }
    }
}
