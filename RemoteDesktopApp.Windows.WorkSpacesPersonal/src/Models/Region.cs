/*
 * Holds the service endpoints and URLs for one region, all fixed at construction. The long
 * constructor takes every value and rejects only a null name, broker endpoint or DRP endpoint. The
 * short constructor chains to it, supplying fixed defaults for the plain-string URLs and passing
 * configurationEndpoint in as ClientServiceEndpoint. The two springboard stylesheet URLs are not
 * stored; they are derived on every read from LoginPageCssEndpoint.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    public class Region
    {
        public Region(string name, IpFallbackEndpoint wsBrokerEndpoint, IpFallbackEndpoint drpEndpoint, string realm, string endpointRegion,
            string coBrandingCloudFrontEndpoint, string wsPropertiesEndpoint,
            IpFallbackEndpoint metricsEndpoint, string internetIndicatorEndpoint, string loginPageCssEndpoint,
            string legalTextViewerEndpoint, string clientDownloadEndpoint, string clientTermsAndConditionsEndpoint,
            IpFallbackEndpoint clientServiceEndpoint, string highDpiHelpUrl, string marketplaceId, string crashReportServiceEndpoint,
            string bellatiaServiceTermsUrl, string wspGAFlagUrl, IpFallbackEndpoint clientCustomizationEndpoint,
            string logUploaderHelpUrl, bool isLogUploadEnabled)
        {
            // Only these three arguments are checked; a null in any other argument is stored as
            // is.
            ThrowIf.Argument.IsNull(name, nameof(name));
            ThrowIf.Argument.IsNull(wsBrokerEndpoint, nameof(wsBrokerEndpoint));
            ThrowIf.Argument.IsNull(drpEndpoint, nameof(drpEndpoint));

            Name = name;
            WsBrokerEndpoint = wsBrokerEndpoint;
            DrpEndpoint = drpEndpoint;
            Realm = realm;
            EndpointRegion = endpointRegion;
            CoBrandingCloudFrontEndpoint = coBrandingCloudFrontEndpoint;
            // The parameter is named wsPropertiesEndpoint but fills
            // WsPropertiesCloudFrontEndpoint.
            WsPropertiesCloudFrontEndpoint = wsPropertiesEndpoint;
            MetricsEndpoint = metricsEndpoint;
            InternetIndicatorEndpoint = internetIndicatorEndpoint;
            LoginPageCssEndpoint = loginPageCssEndpoint;
            LegalTextViewerEndpoint = legalTextViewerEndpoint;
            ClientDownloadEndpoint = clientDownloadEndpoint;
            ClientTermsAndConditionsEndpoint = clientTermsAndConditionsEndpoint;
            // This comes from clientServiceEndpoint here, and from configurationEndpoint in the
            // shorter constructor.
            ClientServiceEndpoint = clientServiceEndpoint;
            HighDpiHelpUrl = highDpiHelpUrl;
            MarketplaceId = marketplaceId;
            CrashReportServiceEndpoint = crashReportServiceEndpoint;
            BellatiaServiceTermsUrl = bellatiaServiceTermsUrl;
            WspGAFlagUrl = wspGAFlagUrl;
            ClientCustomizationEndpoint = clientCustomizationEndpoint;
            LogUploaderHelpUrl = logUploaderHelpUrl;
            IsLogUploadEnabled = isLogUploadEnabled;
        }
        
        /// <summary>
        /// Takes only the region-specific values and fills each plain-string URL with a fixed
        /// default, so every region built this way shares them. The default login CSS ends in
        /// workspaces_v3.css, which the springboard derivation below rewrites.
        /// </summary>
        public Region(string name, IpFallbackEndpoint wsBrokerEndpoint, IpFallbackEndpoint drpEndpoint, string realm, string endpointRegion,
            IpFallbackEndpoint metricsEndpoint, IpFallbackEndpoint configurationEndpoint, string marketplaceId,
            IpFallbackEndpoint clientCustomizationEndpoint, bool isLogUploadEnabled) : 
            this(name, wsBrokerEndpoint, drpEndpoint, realm, endpointRegion, 
                "https://cobranding.example/", "https://wsproperties.example/",
                metricsEndpoint, "https://connectivity.example/", "https://logincss.example/workspaces_v3.css",
                "https://logincss.example/", "https://clients.example", "https://clients.example/app-terms.html",
                configurationEndpoint, "https://docs.example/workspaces/latest/userguide/high_dpi_support.html", marketplaceId,
                "https://crashreport.example", "https://docs.example/service-terms/", "https://wsproperties.example/prod/WspGA",
                clientCustomizationEndpoint, "https://docs.example/workspaces/latest/userguide/windows-client.html",
                isLogUploadEnabled)
        {
        }

        public string Name { get; }
        public IpFallbackEndpoint WsBrokerEndpoint { get; }
        public IpFallbackEndpoint DrpEndpoint { get; }
        public string Realm { get; }
        public string EndpointRegion { get; }
        public string CoBrandingCloudFrontEndpoint { get; }
        public string WsPropertiesCloudFrontEndpoint { get; }
        public IpFallbackEndpoint MetricsEndpoint { get; }
        public IpFallbackEndpoint ClientServiceEndpoint { get; }
        public string InternetIndicatorEndpoint { get; }
        public string LoginPageCssEndpoint { get; }
        /// <summary>
        /// Computed on each access, not cached. With the shorter constructor's default, this yields
        /// a URL ending in workspaces_springboard_light_v1.css.
        /// </summary>
        public string SpringboardLightCssEndpoint => DeriveSpringboardCssUrl(LoginPageCssEndpoint, isDark: false);
        public string SpringboardDarkCssEndpoint => DeriveSpringboardCssUrl(LoginPageCssEndpoint, isDark: true);

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it swaps the file name
        /// workspaces_v3.css or workspaces_v2.css for the theme file. For example,
        /// ".../workspaces_v2.css" with isDark true becomes
        /// ".../workspaces_springboard_dark_v1.css". If neither name appears, the URL comes back
        /// unchanged and still points at the login stylesheet.
        /// </summary>
        private static string? DeriveSpringboardCssUrl(string? loginPageCssUrl, bool isDark)
        {
            if (string.IsNullOrEmpty(loginPageCssUrl))
            {
                return loginPageCssUrl;
            }

            // String.Replace compares ordinally and case-sensitively, so an upper-case
            // "WORKSPACES_V3.CSS" would not be replaced.
            var theme = isDark ? "workspaces_springboard_dark_v1.css" : "workspaces_springboard_light_v1.css";

            // Replace any legacy login-page stylesheet name (v3 or prior v2).
            return loginPageCssUrl
                .Replace("workspaces_v3.css", theme)
                .Replace("workspaces_v2.css", theme);
        }

        public string LegalTextViewerEndpoint { get; }
        public string ClientDownloadEndpoint { get; }
        public string ClientTermsAndConditionsEndpoint { get; }
        public string HighDpiHelpUrl { get; }
        public string MarketplaceId { get; }
        public string CrashReportServiceEndpoint { get; }
        public string BellatiaServiceTermsUrl { get; }
        public string WspGAFlagUrl { get; }
        public IpFallbackEndpoint ClientCustomizationEndpoint { get; }
        public string LogUploaderHelpUrl { get; }
        public bool IsLogUploadEnabled { get; }
    }
}
