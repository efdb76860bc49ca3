/*
 * Loads an optional custom branding logo as a frozen WPF image and returns null instead of
 * throwing when the URL is blank, malformed or unreachable. HTTP and HTTPS images are downloaded
 * fully into memory first, while other absolute URIs such as file paths are handed to WPF to read.
 * Logged URLs are cut down to scheme, host and path.
 */
using System.Windows.Media;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;

internal static class BrandingLogoHelper
{
    /// <summary>
    ///     Attempts to load an image from the given URL.
    ///     Returns null if loading fails.
    /// </summary>
    public static ImageSource? TryLoadFromUrl(string logoUrl, ILogger? logger = null, string? callerName = null)
    {
        if (string.IsNullOrWhiteSpace(logoUrl))
        {
            return null;
        }

        try
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            // UriKind.Absolute rejects relative paths; the resulting exception lands in the catch
            // and yields null.
            var uri = new Uri(logoUrl, UriKind.Absolute);
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                // Download synchronously so a failing server surfaces as an exception here.
                using var client = new System.Net.Http.HttpClient();
                // Blocks the calling thread until the whole response body has arrived.
                var bytes = client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                bitmap.StreamSource = new System.IO.MemoryStream(bytes);
            }
            else
            {
                bitmap.UriSource = uri;
            }
            // OnLoad decodes the image fully during EndInit, so decode errors surface inside the
            // try and the stream or file is not needed afterwards.
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            // Freeze for thread safety and performance
            if (bitmap.CanFreeze)
            {
                bitmap.Freeze();
            }

            logger?.Info("[{Caller}] Custom logo applied from URL: {LogoUrl}", callerName ?? "BrandingLogo", SanitizeUrl(logoUrl));
            return bitmap;
        }
        catch (Exception ex)
        {
            logger?.Warning("[{Caller}] Failed to load custom logo from URL: {LogoUrl}, Error: {Error}",
                callerName ?? "BrandingLogo", SanitizeUrl(logoUrl), ex.Message);
            return null;
        }
    }

    private static string SanitizeUrl(string url)
    {
        try
        {
            var uri = new Uri(url, UriKind.Absolute);
            // Drops query, fragment, port and user info, so tokens carried in the query string
            // never reach the log.
            return uri.Scheme + "://" + uri.Host + uri.AbsolutePath;
        }
        catch
        {
            return "(invalid URL)";
        }
    }
}
