/*
 * Holds the client's per-region endpoint table, built from literals during type initialisation of
 * Regions; the using directive supplies ImmutableDictionary and the ToImmutableDictionary
 * extension. String constants name shared hosts, files and ids, and Region and IpFallbackEndpoint
 * objects combine them per region, with the two-argument IpFallbackEndpoint giving a primary and
 * an alternate host for one service. Beta, BetaPl, Gamma and GammaPl are built first and then
 * inserted into All under their own Name, ahead of the inline entries, so declaration order
 * matters. All maps each region name, ignoring case, to its Region, while DefaultRegion and the
 * three isolated update-URL maps stand beside it.
 */
using System.Collections.Immutable;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

/// <summary>
/// Static catalogue of per-region endpoints. It holds no state beyond read-only data built once
/// during type initialization. The Region and IpFallbackEndpoint constructors come in two shapes
/// here. The long one takes branding, properties, connectivity, css, legal, download, terms,
/// configuration, help, marketplace, crash report, service terms, flag, customisation, log help and
/// log upload values. The short one takes name, broker, drp, stage, region code, telemetry,
/// service, marketplace, customisation and log upload only. IpFallbackEndpoint is given either one
/// address or a primary and an alternate address.
/// </summary>
public static class Regions
{
    /// <summary>
    /// The trailing slash is part of the value so that asset paths can be appended directly; keep
    /// it if this is changed.
    /// </summary>
    public const string DefaultBrandingCloudFrontEndpoint = "https://d1cbg795sa4g1u.cloudfront.net/";
    /// <summary>
    /// Telemetry endpoint default. The Beta fields pass the same literal inline rather than this
    /// constant, so editing this does not change them.
    /// </summary>
    public const string DefaultMetricsEndpoint = "https://telemetry-staging.example";
    /// <summary>
    /// Base for DefaultWspGAFlagUrl; its trailing slash is required by that concatenation.
    /// </summary>
    public const string DefaultWsPropertiesCloudFrontEndpoint = "https://d21ui22avrxoh6.cloudfront.net/";
    /// <summary>
    /// Connectivity check base passed only by Beta, BetaPl, Gamma and GammaPl. The dca, apa and lck
    /// entries pass their own plain-http S3 website hosts in this position. wszhy passes an
    /// awsapps.cn host with no trailing slash, so code that appends to this value cannot assume
    /// every region's value ends in a slash. Short-constructor entries take no connectivity
    /// argument at all. Like every public const here, its value is copied into each assembly that
    /// reads it at compile time, so those assemblies must be rebuilt to see a change.
    /// </summary>
    public const string DefaultInternetIndicatorEndpoint = "https://connectivity.amazonworkspaces.com/";
    /// <summary>
    /// Single update feed for the zhy region. Unlike the isolated regions it is a plain constant
    /// rather than a name-keyed map.
    /// </summary>
    public const string ZHY_UPDATE_URL = "https://workspaces-client-updates.s3.cn-northwest-1.amazonaws.com.cn/";

    /// <summary>
    /// A complete stylesheet address rather than a base, so it ends in the file name and has no
    /// trailing slash. Beta, BetaPl, Gamma and GammaPl pass it. wszhy passes its own v3 stylesheet
    /// on a cn-northwest-1 S3 host, and the isolated entries use the regional constants that
    /// follow. Changing the host here does not move DefaultLegalTextViewerEndpoint, which repeats
    /// the host as a separate literal.
    /// </summary>
    public const string DefaultLoginPageCssEndpoint =
        "https://d3s98kk2h6f4oh.cloudfront.net/workspaces_v3.css";

    /// <summary>
    /// Prod dca stylesheet, passed by wsdca and FRdca. With the file name removed it is exactly
    /// DcaLegalTextViewerEndpoint. The two are separate literals, so moving the bucket means
    /// editing both. The gamma dca entries use DcaGammaLoginPageCssEndpoint instead, so a change
    /// made only here leaves wsgammadca and FRgammadca on their own sheet.
    /// </summary>
    public const string DcaLoginPageCssEndpoint =
        "https://workspaces-clients-css-dca.s3.us-iso-east-1.c2s.ic.gov/workspaces_v3.css";

    /// <summary>
    /// Gamma dca stylesheet, passed by wsgammadca and FRgammadca. It differs from the prod dca
    /// value only in the bucket name, which carries the gamma- prefix, and its folder equals
    /// DcaGammaLegalTextViewerEndpoint. Both gamma entries still share the prod
    /// DcaClientDownloadUrl, DcaHighDpiHelpUrl and DcaClientTermsAndConditionsEndpoint, because
    /// those have no gamma variant.
    /// </summary>
    public const string DcaGammaLoginPageCssEndpoint =
        "https://workspaces-clients-css-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/workspaces_v3.css";

    /// <summary>
    /// Prod apa stylesheet on the us-iso-west-1 bucket, passed by wsapa and FRapa, and its folder
    /// equals ApaLegalTextViewerEndpoint. Apart from the west region segment and the apa bucket
    /// suffix it mirrors DcaLoginPageCssEndpoint on us-iso-east-1.
    /// </summary>
    public const string ApaLoginPageCssEndpoint =
        "https://workspaces-clients-css-apa.s3.us-iso-west-1.c2s.ic.gov/workspaces_v3.css";

    /// <summary>
    /// Gamma apa stylesheet, passed by wsgammaapa and FRgammaapa, and its folder equals
    /// ApaGammaLegalTextViewerEndpoint. The FR gamma entry reuses the same stylesheet and legal
    /// hosts as the non-FR gamma entry, while its broker and customisation addresses carry a fips
    /// segment. A stylesheet change here therefore reaches both names at once.
    /// </summary>
    public const string ApaGammaLoginPageCssEndpoint =
        "https://workspaces-clients-css-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/workspaces_v3.css";

    /// <summary>
    /// Lck uses the v2 stylesheet while every other region loads v3; bumping one version does not
    /// bump the others.
    /// </summary>
    public const string LckLoginPageCssEndpoint =
        "https://workspaces-clients-css-lck.s3.us-isob-east-1.sc2s.sgov.gov/workspaces_v2.css";

    /// <summary>
    /// Gamma lck also uses v2, matching LckLoginPageCssEndpoint.
    /// </summary>
    public const string LckGammaLoginPageCssEndpoint =
        "https://workspaces-clients-css-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/workspaces_v2.css";

    /// <summary>
    /// The legal text viewer endpoint is the same host as DefaultLoginPageCssEndpoint without the
    /// file name, and it keeps the trailing slash. Paths appended to it depend on that slash.
    /// </summary>
    public const string DefaultLegalTextViewerEndpoint = "https://d3s98kk2h6f4oh.cloudfront.net/";

    /// <summary>
    /// Legal viewer base for wsdca and FRdca. It is DcaLoginPageCssEndpoint with the file name
    /// dropped and the trailing slash kept, the same shape as the default pair. It is written out
    /// rather than derived from the CSS constant, so the two must be kept on the same bucket by
    /// hand.
    /// </summary>
    public const string DcaLegalTextViewerEndpoint =
        "https://workspaces-clients-css-dca.s3.us-iso-east-1.c2s.ic.gov/";

    /// <summary>
    /// Legal viewer base for wsgammadca and FRgammadca, matching the folder of
    /// DcaGammaLoginPageCssEndpoint and keeping its trailing slash. Each gamma isolated entry
    /// passes its gamma CSS and gamma legal constants in adjacent positions. Swapping one without
    /// the other would point the stylesheet and the legal text at different buckets.
    /// </summary>
    public const string DcaGammaLegalTextViewerEndpoint =
        "https://workspaces-clients-css-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/";

    /// <summary>
    /// Legal viewer base for wsapa and FRapa: the folder part of ApaLoginPageCssEndpoint, with the
    /// trailing slash kept. The apa entries pair it with the empty
    /// ApaClientTermsAndConditionsEndpoint, so for apa this base has a value while the terms value
    /// is absent.
    /// </summary>
    public const string ApaLegalTextViewerEndpoint =
        "https://workspaces-clients-css-apa.s3.us-iso-west-1.c2s.ic.gov/";

    /// <summary>
    /// Legal viewer base for wsgammaapa and FRgammaapa, equal to the folder of
    /// ApaGammaLoginPageCssEndpoint. As with the other isolated constants, prod and gamma differ
    /// only by the gamma- bucket prefix: workspaces-clients-css-apa against
    /// workspaces-clients-css-gamma-apa.
    /// </summary>
    public const string ApaGammaLegalTextViewerEndpoint =
        "https://workspaces-clients-css-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/";

    /// <summary>
    /// Legal viewer base for wslck and FRlck. It is on the us-isob-east-1 sc2s.sgov.gov host rather
    /// than the c2s.ic.gov hosts that dca and apa use. It is the folder of LckLoginPageCssEndpoint,
    /// which loads workspaces_v2.css from there. The legal base itself carries no version, so a
    /// stylesheet version change does not touch it.
    /// </summary>
    public const string LckLegalTextViewerEndpoint =
        "https://workspaces-clients-css-lck.s3.us-isob-east-1.sc2s.sgov.gov/";

    /// <summary>
    /// Legal viewer base for wsgammalck and FRgammalck: the folder of LckGammaLoginPageCssEndpoint,
    /// with the trailing slash kept. lck gamma shares its terms constant with lck prod, but this
    /// value has a gamma bucket of its own.
    /// </summary>
    public const string LckGammaLegalTextViewerEndpoint =
        "https://workspaces-clients-css-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/";

    /// <summary>
    /// Unlike the other base endpoints this has no trailing slash. The isolated regions pass
    /// documentation URLs in the same constructor position instead of a download host.
    /// </summary>
    public const string DefaultClientDownloadEndpoint = "https://clients.amazonworkspaces.com";

    /// <summary>
    /// Written out in full on the same host as DefaultClientDownloadEndpoint rather than built from
    /// it, so moving the download host leaves this address unchanged. Beta, BetaPl, Gamma and
    /// GammaPl pass it, and wszhy passes an app-terms.html page on its awsapps.cn host instead.
    /// Three forms appear in this position across the full-constructor entries: an html page, an
    /// empty string for dca and apa, and a plain-text file for lck.
    /// </summary>
    public const string DefaultClientTermsAndConditionsEndpoint =
        "https://clients.amazonworkspaces.com/app-terms.html";

    /// <summary>
    /// An empty string, not null, means no terms page is configured for dca; consumers must treat
    /// an empty value as absent.
    /// </summary>
    public const string DcaClientTermsAndConditionsEndpoint = "";

    /// <summary>
    /// As with dca, the apa terms endpoint is an empty string.
    /// </summary>
    public const string ApaClientTermsAndConditionsEndpoint = "";

    /// <summary>
    /// A plain-text terms file, unlike the html page used by the public entries. All four lck
    /// entries pass it: wslck, wsgammalck, FRlck and FRgammalck. The gamma entries therefore also
    /// read the bucket whose name says prod. It is the only non-empty terms value among the
    /// isolated regions, since dca and apa pass empty strings.
    /// </summary>
    public const string LckClientTermsAndConditionsEndpoint =
        "https://workspaces-prod-lck-terms-and-conditions.s3.us-isob-east-1.sc2s.sgov.gov/wsbroker.terms.and.conditions.txt";

    /// <summary>
    /// Passed into IpFallbackEndpoint by the Beta and Gamma fields. The entries in All wrap a
    /// literal "" for the same argument, so both forms mean no configuration endpoint.
    /// </summary>
    public const string DefaultConfigurationEndpoint = "";

    /// <summary>
    /// Passed by Beta, BetaPl, Gamma and GammaPl. wszhy, dca, apa and lck each pass their own copy
    /// of the same userguide path on a different documentation host. A path change must therefore
    /// be made in all five HighDpiHelpUrl constants. Short-constructor entries take no help URL.
    /// </summary>
    public const string DefaultHighDpiHelpUrl =
        "https://docs.bellatia.amazon.com/workspaces/latest/userguide/high_dpi_support.html";

    /// <summary>
    /// Help URL used only by zhy, on the docs.amazonaws.cn host.
    /// </summary>
    public const string ZhyHighDpiHelpUrl =
        "https://docs.amazonaws.cn/workspaces/latest/userguide/high_dpi_support.html";

    /// <summary>
    /// Passed by the four dca entries: wsdca, wsgammadca, FRdca and FRgammadca. Gamma and prod
    /// share it because no gamma variant exists. The path after the host matches
    /// DefaultHighDpiHelpUrl exactly; only the host, c2shome.ic.gov, differs.
    /// </summary>
    public const string DcaHighDpiHelpUrl =
        "https://docs.c2shome.ic.gov/workspaces/latest/userguide/high_dpi_support.html";

    /// <summary>
    /// Same value as DcaHighDpiHelpUrl, kept as a separate constant per region family.
    /// </summary>
    public const string ApaHighDpiHelpUrl =
        "https://docs.c2shome.ic.gov/workspaces/latest/userguide/high_dpi_support.html";

    /// <summary>
    /// Passed by all four lck entries, gamma and FR included, on the sc2shome.sgov.gov
    /// documentation host. LckClientDownloadUrl uses the same host, but each is a separate literal,
    /// so moving the host means editing both.
    /// </summary>
    public const string LckHighDpiHelpUrl =
        "https://docs.sc2shome.sgov.gov/workspaces/latest/userguide/high_dpi_support.html";

    /// <summary>
    /// Marketplace id shared by most entries. Entries such as wsyul, wsdub, wslhr and zhy pass
    /// their own literal instead, so changing this does not touch them.
    /// </summary>
    public const string DefaultMarketplaceId = "ATVPDKIKX0DER";
    /// <summary>
    /// Crash report endpoint for the public and staging entries. The isolated regions pass
    /// NoCrashReportServiceEndpoint in this position instead.
    /// </summary>
    public const string DefaultCrashReportServiceEndpoint = "https://crash-reports.example";
    /// <summary>
    /// A null crash report endpoint is passed by every isolated region entry. Code reading Region's
    /// crash report address must therefore accept null, not only an empty string.
    /// </summary>
    public const string NoCrashReportServiceEndpoint = null;
    /// <summary>
    /// Dca and Apa point at the same documentation page; the values are equal strings but separate
    /// constants, so each can change alone.
    /// </summary>
    public const string DcaClientDownloadUrl = "https://docs.c2shome.ic.gov/c2s/latest/userguide/workspaces.html#client-dwnld";
    /// <summary>
    /// Passed in the download-endpoint position by wsapa, wsgammaapa, FRapa and FRgammaapa. It is a
    /// full page address ending in a #client-dwnld fragment, not a bare host like
    /// DefaultClientDownloadEndpoint. Under URL syntax, anything joined onto it would become part
    /// of that fragment rather than of the path.
    /// </summary>
    public const string ApaClientDownloadUrl = "https://docs.c2shome.ic.gov/c2s/latest/userguide/workspaces.html#client-dwnld";
    /// <summary>
    /// Passed in the download-endpoint position by all four lck entries, gamma included. Like the
    /// dca and apa values it ends in the #client-dwnld fragment. It sits on the sc2shome.sgov.gov
    /// host under an sc2s path segment rather than c2s.
    /// </summary>
    public const string LckClientDownloadUrl = "https://docs.sc2shome.sgov.gov/sc2s/latest/userguide/workspaces.html#client-dwnld";

    /// <summary>
    /// The trailing slash is part of the value. Full-constructor entries pass this in the position
    /// after the crash report endpoint. Besides the marketplace id and the auto log upload help
    /// URL, it is one of the few defaults that the dca, apa and lck entries pass unchanged; most of
    /// their other values are region-specific constants. Short-constructor entries and
    /// DefaultRegion receive no service terms argument.
    /// </summary>
    public const string DefaultBellatiaServiceTermsUrl = "https://bellatia.amazon.com/service-terms/";
    /// <summary>
    /// Only the zhy entry uses this service terms URL; all others pass DefaultBellatiaServiceTermsUrl.
    /// </summary>
    public const string ZhyBellatiaServiceTermsUrl = "https://www.amazonaws.cn/serviceterms/ningxia/?nc1=h_ls";

    /// <summary>
    /// Passed by every full-constructor entry, including the dca, apa, lck and wszhy entries whose
    /// log upload flag is false. A help address being present therefore does not by itself mean
    /// upload is on; the flag and this address are independent values. Short-constructor entries
    /// receive the flag but no help URL.
    /// </summary>
    public const string DefaultAutoLogUploadHelpUrl =
        "https://docs.bellatia.amazon.com/workspaces/latest/userguide/amazon-workspaces-windows-client.html";

    /// <summary>
    /// No region in this file passes this help URL; every full-constructor entry uses
    /// DefaultAutoLogUploadHelpUrl.
    /// </summary>
    public const string MacOsAutoLogUploadHelpUrl =
        "https://docs.bellatia.amazon.com/workspaces/latest/userguide/amazon-workspaces-osx-client.html";
    /// <summary>
    /// Baseline for log upload. Every entry that should be off passes
    /// !(DefaultLogUploadEnabledStatus) instead of a literal false. This covers the isolated, pdt,
    /// osu and zhy entries. Flipping this constant therefore flips every region at once and keeps
    /// the on/off split inverted, rather than turning everything off.
    /// </summary>
    public const bool DefaultLogUploadEnabledStatus = true;
    /// <summary>
    /// File name appended to each non-null WspGA flag URL. Because it is private, only these
    /// constants can use it. Renaming it changes all four built URLs at once.
    /// </summary>
    private const string WspGAFlagFileName = "WspGA";
    /// <summary>
    /// This is a compile-time const because every part of it is const; the result is the properties
    /// endpoint, then "prod/", then the file name. Changing DefaultWsPropertiesCloudFrontEndpoint
    /// or its trailing slash changes this URL too. Without that slash the path would run into the
    /// host name.
    /// </summary>
    public const string DefaultWspGAFlagUrl =
        DefaultWsPropertiesCloudFrontEndpoint + "prod/" + WspGAFlagFileName;
    /// <summary>
    /// Same file name as the default flag URL, but under the zhy CloudFront host and its "prod/"
    /// folder.
    /// </summary>
    public const string ZhyWspGAFlagUrl = "https://d3kpn8q0jiwynt.cloudfront.cn/prod/" + WspGAFlagFileName;
    /// <summary>
    /// Beta flag file under the "beta/" folder; used by both Beta and BetaPl.
    /// </summary>
    public const string BetaWspGAFlagUrl = "https://d7lf8kl08bm7o.cloudfront.net/beta/" + WspGAFlagFileName;
    /// <summary>
    /// Gamma flag file under the "gamma/" folder; its host is the same one Gamma passes as its
    /// properties endpoint.
    /// </summary>
    public const string GammaWspGAFlagUrl = "https://d32d0fhydy8sir.cloudfront.net/gamma/" + WspGAFlagFileName;
    /// <summary>
    /// Null flag URLs for the isolated regions, passed by all of their gamma, prod and FR entries.
    /// Consumers must handle a null flag URL.
    /// </summary>
    public const string DcaWspGAFlagUrl = null;
    /// <summary>
    /// Passed by wsapa, wsgammaapa, FRapa and FRgammaapa. The apa entries use two markers for
    /// absent values: null here and for the crash report endpoint, but an empty string for the
    /// terms endpoint and for the wrapped configuration endpoint. A check for only one of the two
    /// misses the other, while string.IsNullOrEmpty covers both.
    /// </summary>
    public const string ApaWspGAFlagUrl = null;
    /// <summary>
    /// Passed by wslck, wsgammalck, FRlck and FRgammalck. The non-null flag URLs above are built as
    /// host, then folder, then WspGAFlagFileName. This one is a bare null, not built from that file
    /// name. C# allows a const string to hold null.
    /// </summary>
    public const string LckWspGAFlagUrl = null;

    /// <summary>
    /// Update feeds for the dca regions, keyed by region name. The keys match the names of the prod
    /// and gamma entries in All. This dictionary uses the default comparer, so unlike All it is
    /// case-sensitive: "WSDCA" will not match. The FR variants such as "FRdca" have no key here.
    /// </summary>
    public static ImmutableDictionary<string, string> DCA_UPDATE_URLS = new Dictionary<string, string>
    {
        { "wsdca", "https://workspaces-client-updates-dca.s3.us-iso-east-1.c2s.ic.gov/" },
        { "wsgammadca", "https://workspaces-client-updates-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/" }
    }.ToImmutableDictionary();

    /// <summary>
    /// Update feeds for the apa regions. The rules are the same as DCA_UPDATE_URLS: keys are
    /// case-sensitive region names, there is one prod and one gamma entry, and the FR variants have
    /// no key.
    /// </summary>
    public static ImmutableDictionary<string, string> APA_UPDATE_URLS = new Dictionary<string, string>
    {
        { "wsapa", "https://workspaces-client-updates-apa.s3.us-iso-west-1.c2s.ic.gov/" },
        { "wsgammaapa", "https://workspaces-client-updates-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/" }
    }.ToImmutableDictionary();

    /// <summary>
    /// Update feeds for the lck regions. The rules are the same as DCA_UPDATE_URLS: keys are
    /// case-sensitive region names, and only the "wslck" and "wsgammalck" names resolve.
    /// </summary>
    public static ImmutableDictionary<string, string> LCK_UPDATE_URLS = new Dictionary<string, string>
    {
        { "wslck", "https://workspaces-client-updates-lck.s3.us-isob-east-1.sc2s.sgov.gov/" },
        { "wsgammalck", "https://workspaces-client-updates-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/" }
    }.ToImmutableDictionary();

    /// <summary>
    /// Beta and BetaPl are identical apart from the name string, and so are Gamma and GammaPl. When
    /// you change one endpoint in such a pair, change it in the other as well or the two names will
    /// behave differently. These four are separate static fields rather than inline entries so that
    /// All can reuse their Name. That is why they must be declared before All.
    /// </summary>
    public static readonly Region Beta = new Region(
        "SLbeta",
        new IpFallbackEndpoint("https://session-staging.example/"),
        new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-beta-workspaces.us-east-1.api.bellatia"),
        "beta",
        "iad",
        DefaultBrandingCloudFrontEndpoint,
        "https://workspaces-clients-properties-beta.s3.amazonaws.com/",
        new IpFallbackEndpoint(
            "https://telemetry-staging.example"),
        DefaultInternetIndicatorEndpoint,
        DefaultLoginPageCssEndpoint,
        DefaultLegalTextViewerEndpoint,
        DefaultClientDownloadEndpoint,
        DefaultClientTermsAndConditionsEndpoint,
        new IpFallbackEndpoint(DefaultConfigurationEndpoint),
        DefaultHighDpiHelpUrl,
        DefaultMarketplaceId,
        DefaultCrashReportServiceEndpoint,
        DefaultBellatiaServiceTermsUrl,
        BetaWspGAFlagUrl,
        new IpFallbackEndpoint("https://ws-client-service-beta.us-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
            "https://ws-client-service-beta.us-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
        DefaultAutoLogUploadHelpUrl,
        DefaultLogUploadEnabledStatus
    );

    /// <summary>
    /// Same values as Beta under the "SLbeta_pl" name; keep the two in step.
    /// </summary>
    public static readonly Region BetaPl = new Region(
        "SLbeta_pl",
        new IpFallbackEndpoint("https://session-staging.example/"),
        new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-beta-workspaces.us-east-1.api.bellatia"),
        "beta",
        "iad",
        DefaultBrandingCloudFrontEndpoint,
        "https://workspaces-clients-properties-beta.s3.amazonaws.com/",
        new IpFallbackEndpoint(
            "https://telemetry-staging.example"),
        DefaultInternetIndicatorEndpoint,
        DefaultLoginPageCssEndpoint,
        DefaultLegalTextViewerEndpoint,
        DefaultClientDownloadEndpoint,
        DefaultClientTermsAndConditionsEndpoint,
        new IpFallbackEndpoint(DefaultConfigurationEndpoint),
        DefaultHighDpiHelpUrl,
        DefaultMarketplaceId,
        DefaultCrashReportServiceEndpoint,
        DefaultBellatiaServiceTermsUrl,
        BetaWspGAFlagUrl,
        new IpFallbackEndpoint("https://ws-client-service-beta.us-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
            "https://ws-client-service-beta.us-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
        DefaultAutoLogUploadHelpUrl,
        DefaultLogUploadEnabledStatus
    );

    /// <summary>
    /// Gamma uses the full constructor with its own branding and properties hosts. Its properties
    /// host is the same CloudFront host that GammaWspGAFlagUrl builds on.
    /// </summary>
    public static readonly Region Gamma = new Region(
        "WSgamma",
        new IpFallbackEndpoint(
            "https://ws-broker-service-gamma.us-west-2.amazonaws.com/",
            "https://ws-broker-service-gamma.us-west-2.api.bellatia/"),
        new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-gamma-workspaces.us-west-2.api.bellatia"),
        "gamma",
        "pdx",
        "https://d32ynrsdxkdb3b.cloudfront.net/",
        "https://d32d0fhydy8sir.cloudfront.net/",
        new IpFallbackEndpoint(
            "https://skylight-client-ds-gamma.us-west-2.amazonaws.com",
            "https://skylight-client-ds-gamma.us-west-2.api.bellatia"),
        DefaultInternetIndicatorEndpoint,
        DefaultLoginPageCssEndpoint,
        DefaultLegalTextViewerEndpoint,
        DefaultClientDownloadEndpoint,
        DefaultClientTermsAndConditionsEndpoint,
        new IpFallbackEndpoint(DefaultConfigurationEndpoint),
        DefaultHighDpiHelpUrl,
        DefaultMarketplaceId,
        DefaultCrashReportServiceEndpoint,
        DefaultBellatiaServiceTermsUrl,
        GammaWspGAFlagUrl,
        new IpFallbackEndpoint(
            "https://ws-client-service-gamma.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
            "https://ws-client-service-gamma.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
        DefaultAutoLogUploadHelpUrl,
        DefaultLogUploadEnabledStatus
    );

    /// <summary>
    /// Same values as Gamma under the "WSgamma_pl" name; keep the two in step.
    /// </summary>
    public static readonly Region GammaPl = new Region(
        "WSgamma_pl",
        new IpFallbackEndpoint(
            "https://ws-broker-service-gamma.us-west-2.amazonaws.com/",
            "https://ws-broker-service-gamma.us-west-2.api.bellatia/"),
        new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-gamma-workspaces.us-west-2.api.bellatia"),
        "gamma",
        "pdx",
        "https://d32ynrsdxkdb3b.cloudfront.net/",
        "https://d32d0fhydy8sir.cloudfront.net/",
        new IpFallbackEndpoint(
            "https://skylight-client-ds-gamma.us-west-2.amazonaws.com",
            "https://skylight-client-ds-gamma.us-west-2.api.bellatia"),
        DefaultInternetIndicatorEndpoint,
        DefaultLoginPageCssEndpoint,
        DefaultLegalTextViewerEndpoint,
        DefaultClientDownloadEndpoint,
        DefaultClientTermsAndConditionsEndpoint,
        new IpFallbackEndpoint(DefaultConfigurationEndpoint),
        DefaultHighDpiHelpUrl,
        DefaultMarketplaceId,
        DefaultCrashReportServiceEndpoint,
        DefaultBellatiaServiceTermsUrl,
        GammaWspGAFlagUrl,
        new IpFallbackEndpoint(
            "https://ws-client-service-gamma.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
            "https://ws-client-service-gamma.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
        DefaultAutoLogUploadHelpUrl,
        DefaultLogUploadEnabledStatus
    );

    /// <summary>
    /// Fallback used when no named region applies. It uses the short Region constructor and has an
    /// empty name and empty sign-in and connection endpoints, so nothing here is reachable by name.
    /// It is not an entry in All, so looking up the empty string in All does not return it. Its log
    /// upload flag is DefaultLogUploadEnabledStatus, which is true.
    /// </summary>
    public static readonly Region DefaultRegion = new Region(
        "",
        new IpFallbackEndpoint(""),
        new IpFallbackEndpoint(""),
        "prod",
        "global",
        new IpFallbackEndpoint("https://skylight-client-ds.us-west-2.amazonaws.com"),
        new IpFallbackEndpoint(""),
        DefaultMarketplaceId,
        new IpFallbackEndpoint(""),
        DefaultLogUploadEnabledStatus
    );
    
    /// <summary>
    /// Master lookup of every selectable region, keyed by the same string passed as each Region's
    /// first argument; keep the key and that name identical or lookups and Region.Name will
    /// disagree. The inner Dictionary gets OrdinalIgnoreCase so "WSPDX" and "wspdx" find the same
    /// entry. ToImmutableDictionary is given the comparer again at the end because without it the
    /// immutable copy would use the default, case-sensitive comparer. Two keys differing only in
    /// case count as duplicates here. A duplicate key makes the collection initializer throw during
    /// static initialization, and then every member of Regions fails with a
    /// TypeInitializationException. This field must stay textually below Beta, BetaPl, Gamma and
    /// GammaPl: static fields initialise in declaration order, so moving it above them would read
    /// Beta.Name while Beta is still null and throw.
    /// </summary>
    public static readonly ImmutableDictionary<string, Region> All = new Dictionary<string, Region>(StringComparer.OrdinalIgnoreCase)
    {
        // SL gamma & beta
        { Beta.Name, Beta },
        { BetaPl.Name, BetaPl },
        { Gamma.Name, Gamma },
        { GammaPl.Name, GammaPl },
        {
            "SLtest", new Region(
                "SLtest",
                new IpFallbackEndpoint("https://session-preview.example/"),
                new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-gamma-workspaces.us-west-2.api.bellatia"),
                "test",
                "iad",
                new IpFallbackEndpoint("telemetry-staging.example"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint("https://ws-client-service-gamma.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/", "https://ws-client-service-gamma.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        // SL FIPS gamma & beta
        {
            "FRbeta", new Region(
                "FRbeta",
                new IpFallbackEndpoint("https://secure-session-staging.example/"),
                new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-gamma-workspaces.us-west-2.api.bellatia"),
                "beta",
                "iad",
                new IpFallbackEndpoint("telemetry-staging.example"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint("https://ws-client-service-beta.us-east-1.amazonaws.com/ClientCustomizations/ByOrgName/", "https://ws-client-service-beta.us-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        {
            "FRgamma", new Region(
                "FRgamma",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips-gamma.us-west-2.amazonaws.com/",
                    "https://ws-broker-service-fips-gamma.us-west-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-gamma.amazonworkspaces.com", "drp-gamma-workspaces.us-west-2.api.bellatia"),
                "gamma",
                "pdx",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds-gamma.us-west-2.amazonaws.com",
                    "https://skylight-client-ds-gamma.us-west-2.api.bellatia"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service-gamma.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service-gamma.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },

        //SL DCA
        {
            "wsgammadca", new Region(
                "wsgammadca",
                new IpFallbackEndpoint("https://ws-broker-service-gamma.us-iso-east-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-gamma-dca.amazonworkspaces.c2s.ic.gov"),
                "gamma",
                "dca",
                "https://workspaces-client-assets-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds-gamma.us-iso-east-1.c2s.ic.gov"),
                "http://connectivity-dca-gamma-amazonworkspaces.s3-website.us-iso-east-1.c2s.ic.gov/",
                DcaGammaLoginPageCssEndpoint,
                DcaGammaLegalTextViewerEndpoint,
                DcaClientDownloadUrl,
                DcaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                DcaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                DcaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-gamma.us-iso-east-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL APA
        {
            "wsgammaapa", new Region(
                "wsgammaapa",
                new IpFallbackEndpoint("https://ws-broker-service-gamma.us-iso-west-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-gamma-apa.amazonworkspaces.c2s.ic.gov"),
                "gamma",
                "apa",
                "https://workspaces-client-assets-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds-gamma.us-iso-west-1.c2s.ic.gov"),
                "http://connectivity-apa-gamma-amazonworkspaces.s3-website.us-iso-west-1.c2s.ic.gov/",
                ApaGammaLoginPageCssEndpoint,
                ApaGammaLegalTextViewerEndpoint,
                ApaClientDownloadUrl,
                ApaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                ApaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                ApaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-gamma.us-iso-west-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        // DCA
        {
            "wsdca", new Region(
                "wsdca",
                new IpFallbackEndpoint("https://ws-broker-service.us-iso-east-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-dca.amazonworkspaces.c2s.ic.gov"),
                "prod",
                "dca",
                "https://workspaces-client-assets-dca.s3.us-iso-east-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-dca.s3.us-iso-east-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-iso-east-1.c2s.ic.gov"),
                "http://connectivity-dca-amazonworkspaces.s3-website.us-iso-east-1.c2s.ic.gov/",
                DcaLoginPageCssEndpoint,
                DcaLegalTextViewerEndpoint,
                DcaClientDownloadUrl,
                DcaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                DcaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                DcaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-iso-east-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        // APA
        {
            "wsapa", new Region(
                "wsapa",
                new IpFallbackEndpoint("https://ws-broker-service.us-iso-west-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-apa.amazonworkspaces.c2s.ic.gov"),
                "prod",
                "apa",
                "https://workspaces-client-assets-apa.s3.us-iso-west-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-apa.s3.us-iso-west-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-iso-west-1.c2s.ic.gov"),
                "http://connectivity-apa-amazonworkspaces.s3-website.us-iso-west-1.c2s.ic.gov/",
                ApaLoginPageCssEndpoint,
                ApaLegalTextViewerEndpoint,
                ApaClientDownloadUrl,
                ApaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                ApaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                ApaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-iso-west-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL LCK
        {
            "wsgammalck", new Region(
                "wsgammalck",
                new IpFallbackEndpoint("https://ws-broker-service-gamma.us-isob-east-1.sc2s.sgov.gov/"),
                new IpFallbackEndpoint("drp-gamma-lck.amazonworkspaces.sc2s.sgov.gov"),
                "gamma",
                "lck",
                "https://workspaces-client-assets-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                "https://workspaces-clients-properties-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds-gamma.us-isob-east-1.sc2s.sgov.gov"),
                "http://connectivity-lck-gamma-amazonworkspaces.s3-website.us-isob-east-1.sc2s.sgov.gov/",
                LckGammaLoginPageCssEndpoint,
                LckGammaLegalTextViewerEndpoint,
                LckClientDownloadUrl,
                LckClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                LckHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                LckWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-gamma.us-isob-east-1.sc2s.sgov.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        // LCK
        {
            "wslck", new Region(
                "wslck",
                new IpFallbackEndpoint("https://ws-broker-service.us-isob-east-1.sc2s.sgov.gov/"),
                new IpFallbackEndpoint("drp-lck.amazonworkspaces.sc2s.sgov.gov"),
                "prod",
                "lck",
                "https://workspaces-client-assets-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                "https://workspaces-clients-properties-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-isob-east-1.sc2s.sgov.gov"),
                "http://connectivity-lck-amazonworkspaces.s3-website.us-isob-east-1.sc2s.sgov.gov/",
                LckLoginPageCssEndpoint,
                LckLegalTextViewerEndpoint,
                LckClientDownloadUrl,
                LckClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                LckHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                LckWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-isob-east-1.sc2s.sgov.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS DCA
        {
            "FRgammadca", new Region(
                "FRgammadca",
                new IpFallbackEndpoint("https://ws-broker-service-fips-gamma.us-iso-east-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-gamma-dca.amazonworkspaces.c2s.ic.gov"),
                "gamma",
                "dca",
                "https://workspaces-client-assets-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-gamma-dca.s3.us-iso-east-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds-gamma.us-iso-east-1.c2s.ic.gov"),
                "http://connectivity-dca-gamma-amazonworkspaces.s3-website.us-iso-east-1.c2s.ic.gov/",
                DcaGammaLoginPageCssEndpoint,
                DcaGammaLegalTextViewerEndpoint,
                DcaClientDownloadUrl,
                DcaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                DcaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                DcaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips-gamma.us-iso-east-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS APA
        {
            "FRgammaapa", new Region(
                "FRgammaapa",
                new IpFallbackEndpoint("https://ws-broker-service-fips-gamma.us-iso-west-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-gamma-apa.amazonworkspaces.c2s.ic.gov"),
                "gamma",
                "apa",
                "https://workspaces-client-assets-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-gamma-apa.s3.us-iso-west-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds-gamma.us-iso-west-1.c2s.ic.gov"),
                "http://connectivity-apa-gamma-amazonworkspaces.s3-website.us-iso-west-1.c2s.ic.gov/",
                ApaGammaLoginPageCssEndpoint,
                ApaGammaLegalTextViewerEndpoint,
                ApaClientDownloadUrl,
                ApaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                ApaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                ApaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips-gamma.us-iso-west-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS wsdca
        {
            "FRdca", new Region(
                "FRdca",
                new IpFallbackEndpoint("https://ws-broker-service-fips.us-iso-east-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-dca.amazonworkspaces.c2s.ic.gov"),
                "prod",
                "dca",
                "https://workspaces-client-assets-dca.s3.us-iso-east-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-dca.s3.us-iso-east-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-iso-east-1.c2s.ic.gov"),
                "http://connectivity-dca-amazonworkspaces.s3-website.us-iso-east-1.c2s.ic.gov/",
                DcaLoginPageCssEndpoint,
                DcaLegalTextViewerEndpoint,
                DcaClientDownloadUrl,
                DcaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                DcaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                DcaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips.us-iso-east-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS wsapa
        {
            "FRapa", new Region(
                "FRapa",
                new IpFallbackEndpoint("https://ws-broker-service-fips.us-iso-west-1.c2s.ic.gov/"),
                new IpFallbackEndpoint("drp-apa.amazonworkspaces.c2s.ic.gov"),
                "prod",
                "apa",
                "https://workspaces-client-assets-apa.s3.us-iso-west-1.c2s.ic.gov/",
                "https://workspaces-clients-properties-apa.s3.us-iso-west-1.c2s.ic.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-iso-west-1.c2s.ic.gov"),
                "http://connectivity-apa-amazonworkspaces.s3-website.us-iso-west-1.c2s.ic.gov/",
                ApaLoginPageCssEndpoint,
                ApaLegalTextViewerEndpoint,
                ApaClientDownloadUrl,
                ApaClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                ApaHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                ApaWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips.us-iso-west-1.c2s.ic.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS LCK
        {
            "FRgammalck", new Region(
                "FRgammalck",
                new IpFallbackEndpoint("https://ws-broker-service-fips-gamma.us-isob-east-1.sc2s.sgov.gov/"),
                new IpFallbackEndpoint("drp-gamma-lck.amazonworkspaces.sc2s.sgov.gov"),
                "gamma",
                "lck",
                "https://workspaces-client-assets-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                "https://workspaces-clients-properties-gamma-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds-gamma.us-isob-east-1.sc2s.sgov.gov"),
                "http://connectivity-lck-gamma-amazonworkspaces.s3-website.us-isob-east-1.sc2s.sgov.gov/",
                LckGammaLoginPageCssEndpoint,
                LckGammaLegalTextViewerEndpoint,
                LckClientDownloadUrl,
                LckClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                LckHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                LckWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips-gamma.us-isob-east-1.sc2s.sgov.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //SL FIPS LCK
        {
            "FRlck", new Region(
                "FRlck",
                new IpFallbackEndpoint("https://ws-broker-service-fips.us-isob-east-1.sc2s.sgov.gov/"),
                new IpFallbackEndpoint("drp-lck.amazonworkspaces.sc2s.sgov.gov"),
                "prod",
                "lck",
                "https://workspaces-client-assets-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                "https://workspaces-clients-properties-lck.s3.us-isob-east-1.sc2s.sgov.gov/",
                new IpFallbackEndpoint("https://skylight-client-ds.us-isob-east-1.sc2s.sgov.gov"),
                "http://connectivity-lck-amazonworkspaces.s3-website.us-isob-east-1.sc2s.sgov.gov/",
                LckLoginPageCssEndpoint,
                LckLegalTextViewerEndpoint,
                LckClientDownloadUrl,
                LckClientTermsAndConditionsEndpoint,
                new IpFallbackEndpoint(""),
                LckHighDpiHelpUrl,
                DefaultMarketplaceId,
                NoCrashReportServiceEndpoint,
                DefaultBellatiaServiceTermsUrl,
                LckWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service-fips.us-isob-east-1.sc2s.sgov.gov/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //PDT
        {
            "wspdt", new Region(
                "wspdt",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-gov-west-1.amazonaws.com/",
                    "https://ws-broker-service.us-gov-west-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-pdt.amazonworkspaces.com", "drp-workspaces.us-gov-west-1.api.bellatia"),
                "prod",
                "pdt",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-gov-west-1.amazonaws.com",
                    "https://skylight-client-ds.us-gov-west-1.api.bellatia"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-gov-west-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-gov-west-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //FIPS PDT
        {
            "FRpdt", new Region(
                "FRpdt",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips.us-gov-west-1.amazonaws.com/",
                    "https://ws-broker-service-fips.us-gov-west-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-pdt.amazonworkspaces.com", "drp-workspaces.us-gov-west-1.api.bellatia"),
                "prod",
                "pdt",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-gov-west-1.amazonaws.com",
                    "https://skylight-client-ds.us-gov-west-1.api.bellatia"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-gov-west-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-gov-west-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //OSU
        {
            "wsosu", new Region(
                "wsosu",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-gov-east-1.amazonaws.com/",
                    "https://ws-broker-service.us-gov-east-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-osu.amazonworkspaces.com", "drp-workspaces.us-gov-east-1.api.bellatia"),
                "prod",
                "osu",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-gov-east-1.amazonaws.com",
                    "https://skylight-client-ds.us-gov-east-1.api.bellatia"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-gov-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-gov-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //FIPS OSU
        {
            "FRosu", new Region(
                "FRosu",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips.us-gov-east-1.amazonaws.com/",
                    "https://ws-broker-service-fips.us-gov-east-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-osu.amazonworkspaces.com", "drp-workspaces.us-gov-east-1.api.bellatia"),
                "prod",
                "osu",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-gov-east-1.amazonaws.com",
                    "https://skylight-client-ds.us-gov-east-1.api.bellatia"),
                new IpFallbackEndpoint(""),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-gov-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-gov-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                !(DefaultLogUploadEnabledStatus)
            )
        },
        //PDX
        {
            "FRpdx", new Region(
                "FRpdx",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips.us-west-2.amazonaws.com/",
                    "https://ws-broker-service-fips.us-west-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-pdx.amazonworkspaces.com", "drp-workspaces.us-west-2.api.bellatia"),
                "prod",
                "pdx",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-west-2.amazonaws.com",
                    "https://skylight-client-ds.us-west-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-west-2.amazonaws.com/", "https://ws-client-service.us-west-2.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //FIPS IAD
        {
            "FRiad", new Region(
                "FRiad",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips.us-east-1.amazonaws.com/",
                    "https://ws-broker-service-fips.us-east-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-iad.amazonworkspaces.com", "drp-workspaces.us-east-1.api.bellatia"),
                "prod",
                "iad",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-east-1.amazonaws.com",
                    "https://skylight-client-ds.us-east-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-east-1.amazonaws.com/", "https://ws-client-service.us-east-1.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            ) 
        },
        //FIPS CMH
        {
            "FRcmh", new Region(
                "FRcmh",
                new IpFallbackEndpoint(
                    "https://ws-broker-service-fips.us-east-2.amazonaws.com/",
                    "https://ws-broker-service-fips.us-east-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-cmh.amazonworkspaces.com", "drp-workspaces.us-east-2.api.bellatia"),
                "prod",
                "cmh",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-east-2.amazonaws.com",
                    "https://skylight-client-ds.us-east-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-east-2.amazonaws.com/", "https://ws-client-service.us-east-2.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-east-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-east-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //PDX
        {
            "WSpdx", new Region(
                "WSpdx",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-west-2.amazonaws.com/",
                    "https://ws-broker-service.us-west-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-pdx.amazonworkspaces.com", "drp-workspaces.us-west-2.api.bellatia"),
                "prod",
                "pdx",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-west-2.amazonaws.com",
                    "https://skylight-client-ds.us-west-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-west-2.amazonaws.com/", "https://ws-client-service.us-west-2.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        {
            "WSpdx_pl", new Region(
                "WSpdx_pl",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-west-2.amazonaws.com/",
                    "https://ws-broker-service.us-west-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-pdx.amazonworkspaces.com", "drp-workspaces.us-west-2.api.bellatia"),
                "prod",
                "pdx",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-west-2.amazonaws.com",
                    "https://skylight-client-ds.us-west-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-west-2.amazonaws.com/", "https://ws-client-service.us-west-2.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //IAD
        {
            "SLiad", new Region(
                "SLiad",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-east-1.amazonaws.com/",
                    "https://ws-broker-service.us-east-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-iad.amazonworkspaces.com", "drp-workspaces.us-east-1.api.bellatia"),
                "prod",
                "iad",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-east-1.amazonaws.com",
                    "https://skylight-client-ds.us-east-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-east-1.amazonaws.com/", "https://ws-client-service.us-east-1.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //YUL
        {
            "wsyul", new Region(
                "wsyul",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ca-central-1.amazonaws.com/",
                    "https://ws-broker-service.ca-central-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-yul.amazonworkspaces.com", "drp-workspaces.ca-central-1.api.bellatia"),
                "prod",
                "yul",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ca-central-1.amazonaws.com",
                    "https://skylight-client-ds.ca-central-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ca-central-1.amazonaws.com/", "https://ws-client-service.ca-central-1.api.bellatia/"),
                "A2EUQ1WTGCTBG2",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ca-central-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ca-central-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //CMH
        {
            "wscmh", new Region(
                "wscmh",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.us-east-2.amazonaws.com/",
                    "https://ws-broker-service.us-east-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-cmh.amazonworkspaces.com", "drp-workspaces.us-east-2.api.bellatia"),
                "prod",
                "cmh",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.us-east-2.amazonaws.com",
                    "https://skylight-client-ds.us-east-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.us-east-2.amazonaws.com/", "https://ws-client-service.us-east-2.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.us-east-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.us-east-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //DUB
        {
            "wsdub", new Region(
                "wsdub",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.eu-west-1.amazonaws.com/",
                    "https://ws-broker-service.eu-west-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-dub.amazonworkspaces.com", "drp-workspaces.eu-west-1.api.bellatia"),
                "prod",
                "dub",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.eu-west-1.amazonaws.com",
                    "https://skylight-client-ds.eu-west-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.eu-west-1.amazonaws.com/", "https://ws-client-service.eu-west-1.api.bellatia/"),
                "A2NODRKZP88ZB9",
                new IpFallbackEndpoint(
                    "https://ws-client-service.eu-west-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.eu-west-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        {
            "wsdub_pl", new Region(
                "wsdub_pl",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.eu-west-1.amazonaws.com/",
                    "https://ws-broker-service.eu-west-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-dub.amazonworkspaces.com", "drp-workspaces.eu-west-1.api.bellatia"),
                "prod",
                "dub",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.eu-west-1.amazonaws.com",
                    "https://skylight-client-ds.eu-west-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.eu-west-1.amazonaws.com/", "https://ws-client-service.eu-west-1.api.bellatia/"),
                "A2NODRKZP88ZB9",
                new IpFallbackEndpoint(
                    "https://ws-client-service.eu-west-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.eu-west-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //LHR
        {
            "wslhr", new Region(
                "wslhr",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.eu-west-2.amazonaws.com/",
                    "https://ws-broker-service.eu-west-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-lhr.amazonworkspaces.com", "drp-workspaces.eu-west-2.api.bellatia"),
                "prod",
                "lhr",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.eu-west-2.amazonaws.com",
                    "https://skylight-client-ds.eu-west-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.eu-west-2.amazonaws.com/", "https://ws-client-service.eu-west-2.api.bellatia/"),
                "A1F83G8C2ARO7P",
                new IpFallbackEndpoint(
                    "https://ws-client-service.eu-west-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.eu-west-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //FRA
        {
            "wsfra", new Region(
                "wsfra",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.eu-central-1.amazonaws.com/",
                    "https://ws-broker-service.eu-central-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-fra.amazonworkspaces.com", "drp-workspaces.eu-central-1.api.bellatia"),
                "prod",
                "fra",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.eu-central-1.amazonaws.com",
                    "https://skylight-client-ds.eu-central-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.eu-central-1.amazonaws.com/", "https://ws-client-service.eu-central-1.api.bellatia/"),
                "A13V1IB3VIYZZH",
                new IpFallbackEndpoint(
                    "https://ws-client-service.eu-central-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.eu-central-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //CDG
        {
            "wscdg", new Region(
                "wscdg",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.eu-west-3.amazonaws.com/",
                    "https://ws-broker-service.eu-west-3.api.bellatia/"),
                new IpFallbackEndpoint("drp-cdg.amazonworkspaces.com", "drp-workspaces.eu-west-3.api.bellatia"),
                "prod",
                "cdg",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.eu-west-3.amazonaws.com",
                    "https://skylight-client-ds.eu-west-3.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.eu-west-3.amazonaws.com/", "https://ws-client-service.eu-west-3.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.eu-west-3.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.eu-west-3.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //GRU
        {
            "wsgru", new Region(
                "wsgru",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.sa-east-1.amazonaws.com/",
                    "https://ws-broker-service.sa-east-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-gru.amazonworkspaces.com", "drp-workspaces.sa-east-1.api.bellatia"),
                "prod",
                "gru",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.sa-east-1.amazonaws.com",
                    "https://skylight-client-ds.sa-east-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.sa-east-1.amazonaws.com/", "https://ws-client-service.sa-east-1.api.bellatia/"),
                "A2Q3Y263D00KWC",
                new IpFallbackEndpoint(
                    "https://ws-client-service.sa-east-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.sa-east-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //CPT
        {
            "wscpt", new Region(
                "wscpt",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.af-south-1.amazonaws.com/",
                    "https://ws-broker-service.af-south-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-cpt.amazonworkspaces.com", "drp-workspaces.af-south-1.api.bellatia"),
                "prod",
                "cpt",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.af-south-1.amazonaws.com",
                    "https://skylight-client-ds.af-south-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.af-south-1.amazonaws.com/", "https://ws-client-service.af-south-1.api.bellatia/"),
                "AE08WJ6YKNBMC",
                new IpFallbackEndpoint(
                    "https://ws-client-service.af-south-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.af-south-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //NRT
        {
            "wsnrt", new Region(
                "wsnrt",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-northeast-1.amazonaws.com/",
                    "https://ws-broker-service.ap-northeast-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-nrt.amazonworkspaces.com", "drp-workspaces.ap-northeast-1.api.bellatia"),
                "prod",
                "nrt",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-northeast-1.amazonaws.com",
                    "https://skylight-client-ds.ap-northeast-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-northeast-1.amazonaws.com/", "https://ws-client-service.ap-northeast-1.api.bellatia/"),
                "A1VC38T7YXB528",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-northeast-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-northeast-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            ) 
        },
        //ICN
        {
            "wsicn", new Region(
                "wsicn",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-northeast-2.amazonaws.com/",
                    "https://ws-broker-service.ap-northeast-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-icn.amazonworkspaces.com", "drp-workspaces.ap-northeast-2.api.bellatia"),
                "prod",
                "icn",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-northeast-2.amazonaws.com",
                    "https://skylight-client-ds.ap-northeast-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-northeast-2.amazonaws.com/", "https://ws-client-service.ap-northeast-2.api.bellatia/"),
                "A2D32KE73PNS33",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-northeast-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-northeast-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //SIN
        {
            "wssin", new Region(
                "wssin",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-southeast-1.amazonaws.com/",
                    "https://ws-broker-service.ap-southeast-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-sin.amazonworkspaces.com", "drp-workspaces.ap-southeast-1.api.bellatia"),
                "prod",
                "sin",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-southeast-1.amazonaws.com",
                    "https://skylight-client-ds.ap-southeast-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-southeast-1.amazonaws.com/", "https://ws-client-service.ap-southeast-1.api.bellatia/"),
                "A19VAU5U5O7RUS",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-southeast-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-southeast-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //SYD
        {
            "wssyd", new Region(
                "wssyd",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-southeast-2.amazonaws.com/",
                    "https://ws-broker-service.ap-southeast-2.api.bellatia/"),
                new IpFallbackEndpoint("drp-syd.amazonworkspaces.com", "drp-workspaces.ap-southeast-2.api.bellatia"),
                "prod",
                "syd",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-southeast-2.amazonaws.com",
                    "https://skylight-client-ds.ap-southeast-2.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-southeast-2.amazonaws.com/", "https://ws-client-service.ap-southeast-2.api.bellatia/"),
                "A39IBJ37TRP1C6",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-southeast-2.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-southeast-2.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //BOM
        {
            "wsbom", new Region(
                "wsbom",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-south-1.amazonaws.com/",
                    "https://ws-broker-service.ap-south-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-bom.amazonworkspaces.com", "drp-workspaces.ap-south-1.api.bellatia"),
                "prod",
                "bom",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-south-1.amazonaws.com",
                    "https://skylight-client-ds.ap-south-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-south-1.amazonaws.com/", "https://ws-client-service.ap-south-1.api.bellatia/"),
                "A21TJRUUN4KGV",
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-south-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-south-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            )
        },
        //KUL
        {
            "wskul", new Region(
                "wskul",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.ap-southeast-5.amazonaws.com/",
                    "https://ws-broker-service.ap-southeast-5.api.bellatia/"),
                new IpFallbackEndpoint("drp-kul.amazonworkspaces.com", "drp-workspaces.ap-southeast-5.api.bellatia"),
                "prod",
                "kul",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.ap-southeast-5.amazonaws.com",
                    "https://skylight-client-ds.ap-southeast-5.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.ap-southeast-5.amazonaws.com/", "https://ws-client-service.ap-southeast-5.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.ap-southeast-5.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.ap-southeast-5.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            ) 
        },
        //TLV
        {
            "wstlv", new Region(
                "wstlv",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.il-central-1.amazonaws.com/",
                    "https://ws-broker-service.il-central-1.api.bellatia/"),
                new IpFallbackEndpoint("drp-tlv.amazonworkspaces.com", "drp-workspaces.il-central-1.api.bellatia"),
                "prod",
                "tlv",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.il-central-1.amazonaws.com",
                    "https://skylight-client-ds.il-central-1.api.bellatia"),
                new IpFallbackEndpoint("https://ws-client-service.il-central-1.amazonaws.com/", "https://ws-client-service.il-central-1.api.bellatia/"),
                DefaultMarketplaceId,
                new IpFallbackEndpoint(
                    "https://ws-client-service.il-central-1.amazonaws.com/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.il-central-1.api.bellatia/ClientCustomizations/ByOrgName/"),
                DefaultLogUploadEnabledStatus
            ) 
        },
        //ZHY
        {
            "wszhy", new Region(
                "wszhy",
                new IpFallbackEndpoint(
                    "https://ws-broker-service.cn-northwest-1.amazonaws.com.cn/",
                    "https://ws-broker-service.cn-northwest-1.api.amazonwebservices.com.cn"),
                new IpFallbackEndpoint("drp-zhy.amazonworkspaces.com", "drp-workspaces.cn-northwest-1.api.amazonwebservices.com.cn"),
                "prod",
                "zhy",
                "https://workspaces-client-assets.s3.cn-northwest-1.amazonaws.com.cn/",
                "https://workspaces-clients-properties.s3.cn-northwest-1.amazonaws.com.cn/",
                new IpFallbackEndpoint(
                    "https://skylight-client-ds.cn-northwest-1.amazonaws.com.cn",
                    "https://skylight-client-ds.cn-northwest-1.api.amazonwebservices.com.cn"),
                "https://connectivity.amazonworkspaces.awsapps.cn",
                "https://workspaces-clients-css.s3.cn-northwest-1.amazonaws.com.cn/workspaces_v3.css",
                "https://workspaces-clients-css.s3.cn-northwest-1.amazonaws.com.cn/",
                "https://clients.amazonworkspaces.awsapps.cn",
                "https://clients.amazonworkspaces.awsapps.cn/app-terms.html",
                new IpFallbackEndpoint(""),
                ZhyHighDpiHelpUrl,
                "AAHKV2X7AFYLW",
                DefaultCrashReportServiceEndpoint,
                ZhyBellatiaServiceTermsUrl,
                ZhyWspGAFlagUrl,
                new IpFallbackEndpoint(
                    "https://ws-client-service.cn-northwest-1.amazonaws.com.cn/ClientCustomizations/ByOrgName/",
                    "https://ws-client-service.cn-northwest-1.api.amazonwebservices.com.cn/ClientCustomizations/ByOrgName/"),
                DefaultAutoLogUploadHelpUrl,
                !(DefaultLogUploadEnabledStatus)
            )
        }
    }.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);
}
