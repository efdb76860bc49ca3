/*
 * Maps each supported UrlScheme value to the matching scheme string from System.Uri and throws
 * ArgumentOutOfRangeException for any other value.
 */
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public static class UrlSchemeExtensions
    {
        public static string ToUriString(this UrlScheme scheme) => scheme switch
        {
            UrlScheme.Https   => Uri.UriSchemeHttps,
            UrlScheme.Http    => Uri.UriSchemeHttp,
            UrlScheme.Mailto  => Uri.UriSchemeMailto,
            _ => throw new ArgumentOutOfRangeException(nameof(scheme), scheme, "Unsupported URL scheme")
        };
    }
}
