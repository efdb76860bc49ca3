/*
 * Looks up per-region settings (metrics endpoint, marketplace string and partition) by region
 * name, ignoring case. A fixed dictionary built at type initialisation holds every known name, and
 * several names share identical settings. Resolve is the only lookup entry point, and it never
 * returns null: it substitutes Default for blank or unknown names. The table is private and never
 * written after initialisation, so concurrent reads need no locking.
 */
using System;
using System.Collections.Generic;

namespace WorkSpacesClient.Windows.Infrastructure
{
    internal static class LauncherRegionRegistry
    {
        /// <summary>
        /// Carried on each RegionInfo for callers; Resolve itself never looks at it.
        /// </summary>
        public enum Partition { Commercial, Zhy, Iso }

        /// <summary>
        /// Immutable entry: all four properties are get-only and set only by the constructor, so
        /// one shared instance, Default included, can be handed to any number of callers.
        /// </summary>
        public sealed class RegionInfo
        {
            public string Name { get; }
            public string MetricsEndpoint { get; }
            public string Marketplace { get; }
            public Partition Partition { get; }

            /// <summary>
            /// Arguments are stored as given with no validation, so null strings are accepted.
            /// </summary>
            public RegionInfo(string name, string metricsEndpoint, string marketplace, Partition partition)
            {
                Name = name;
                MetricsEndpoint = metricsEndpoint;
                Marketplace = marketplace;
                Partition = partition;
            }
        }

        /// <summary>
        /// Fallback returned by Resolve. It holds the same values as the WSpdx entry but is a
        /// separate object, so a reference comparison with the result of Resolve("WSpdx") is false.
        /// </summary>
        public static readonly RegionInfo Default = new(
            "WSpdx",
            "https://metrics.us-west-2.example/put-metrics",
            "prod.pdx",
            Partition.Commercial);

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "wspdx" and "WSPDX" both find the WSpdx entry.
        /// The initialiser uses indexer assignment, so a later key differing from an earlier one
        /// only by case silently replaces it instead of throwing. Keep each key equal to the Name
        /// passed to its RegionInfo, since callers see only the Name.
        /// </summary>
        private static readonly Dictionary<string, RegionInfo> _registry = new(StringComparer.OrdinalIgnoreCase)
        {
            // Commercial — keys match UlsConfig.ini region entries (case-insensitive).
            ["WSpdx"]    = new RegionInfo("WSpdx",    "https://metrics.us-west-2.example/put-metrics",      "prod.pdx", Partition.Commercial),
            ["WSpdx_pl"] = new RegionInfo("WSpdx_pl", "https://metrics.us-west-2.example/put-metrics",      "prod.pdx", Partition.Commercial),
            ["SLiad"]    = new RegionInfo("SLiad",    "https://metrics.us-east-1.example/put-metrics",      "prod.iad", Partition.Commercial),
            ["wscmh"]    = new RegionInfo("wscmh",    "https://metrics.us-east-2.example/put-metrics",      "prod.cmh", Partition.Commercial),
            ["wsdub"]    = new RegionInfo("wsdub",    "https://metrics.eu-west-1.example/put-metrics",      "prod.dub", Partition.Commercial),
            ["wsdub_pl"] = new RegionInfo("wsdub_pl", "https://metrics.eu-west-1.example/put-metrics",      "prod.dub", Partition.Commercial),
            ["wsfra"]    = new RegionInfo("wsfra",    "https://metrics.eu-central-1.example/put-metrics",   "prod.fra", Partition.Commercial),
            ["wslhr"]    = new RegionInfo("wslhr",    "https://metrics.eu-west-2.example/put-metrics",      "prod.lhr", Partition.Commercial),
            ["wscdg"]    = new RegionInfo("wscdg",    "https://metrics.eu-west-3.example/put-metrics",      "prod.cdg", Partition.Commercial),
            ["wsnrt"]    = new RegionInfo("wsnrt",    "https://metrics.ap-northeast-1.example/put-metrics", "prod.nrt", Partition.Commercial),
            ["wsicn"]    = new RegionInfo("wsicn",    "https://metrics.ap-northeast-2.example/put-metrics", "prod.icn", Partition.Commercial),
            ["wssin"]    = new RegionInfo("wssin",    "https://metrics.ap-southeast-1.example/put-metrics", "prod.sin", Partition.Commercial),
            ["wssyd"]    = new RegionInfo("wssyd",    "https://metrics.ap-southeast-2.example/put-metrics", "prod.syd", Partition.Commercial),
            ["wskul"]    = new RegionInfo("wskul",    "https://metrics.ap-southeast-5.example/put-metrics", "prod.kul", Partition.Commercial),
            ["wsbom"]    = new RegionInfo("wsbom",    "https://metrics.ap-south-1.example/put-metrics",     "prod.bom", Partition.Commercial),
            ["wsyul"]    = new RegionInfo("wsyul",    "https://metrics.ca-central-1.example/put-metrics",   "prod.yul", Partition.Commercial),
            ["wsgru"]    = new RegionInfo("wsgru",    "https://metrics.sa-east-1.example/put-metrics",      "prod.gru", Partition.Commercial),
            ["wstlv"]    = new RegionInfo("wstlv",    "https://metrics.il-central-1.example/put-metrics",   "prod.tlv", Partition.Commercial),
            ["wscpt"]    = new RegionInfo("wscpt",    "https://metrics.af-south-1.example/put-metrics",     "prod.cpt", Partition.Commercial),

            // Government — both case variants from UlsConfig.
            ["FRpdx"]    = new RegionInfo("FRpdx",    "https://metrics.us-west-2.example/put-metrics",      "prod.pdx", Partition.Commercial),
            ["FRiad"]    = new RegionInfo("FRiad",    "https://metrics.us-east-1.example/put-metrics",      "prod.iad", Partition.Commercial),
            ["FRcmh"]    = new RegionInfo("FRcmh",    "https://metrics.us-east-2.example/put-metrics",      "prod.cmh", Partition.Commercial),
            ["wspdt"]    = new RegionInfo("wspdt",    "https://metrics.us-gov-west-1.example/put-metrics",  "prod.pdt", Partition.Commercial),
            ["wsosu"]    = new RegionInfo("wsosu",    "https://metrics.us-gov-east-1.example/put-metrics",  "prod.osu", Partition.Commercial),
            ["FRpdt"]    = new RegionInfo("FRpdt",    "https://metrics.us-gov-west-1.example/put-metrics",  "prod.pdt", Partition.Commercial),
            ["FRosu"]    = new RegionInfo("FRosu",    "https://metrics.us-gov-east-1.example/put-metrics",  "prod.osu", Partition.Commercial),

            // Zhy (China).
            ["wszhy"]       = new RegionInfo("wszhy",       "https://metrics.cn-northwest-1.example/put-metrics", "prod.zhy", Partition.Zhy),

            // ISO — each region has a gamma variant.
            ["wsdca"]       = new RegionInfo("wsdca",       "https://metrics.us-iso-east-1.example/put-metrics",        "prod.dca",  Partition.Iso),
            ["wsapa"]       = new RegionInfo("wsapa",       "https://metrics.us-iso-west-1.example/put-metrics",        "prod.apa",  Partition.Iso),
            ["wslck"]       = new RegionInfo("wslck",       "https://metrics.us-isob-east-1.example/put-metrics",       "prod.lck",  Partition.Iso),
            ["wsgammadca"]  = new RegionInfo("wsgammadca",  "https://metrics-gamma.us-iso-east-1.example/put-metrics",  "gamma.dca", Partition.Iso),
            ["wsgammaapa"]  = new RegionInfo("wsgammaapa",  "https://metrics-gamma.us-iso-west-1.example/put-metrics",  "gamma.apa", Partition.Iso),
            ["wsgammalck"]  = new RegionInfo("wsgammalck",  "https://metrics-gamma.us-isob-east-1.example/put-metrics", "gamma.lck", Partition.Iso),
            // ISO case variants (matching Gov pattern; UlsConfig.ini has both FR* and ws* forms).
            ["FRdca"]       = new RegionInfo("FRdca",       "https://metrics.us-iso-east-1.example/put-metrics",        "prod.dca",  Partition.Iso),
            ["FRapa"]       = new RegionInfo("FRapa",       "https://metrics.us-iso-west-1.example/put-metrics",        "prod.apa",  Partition.Iso),
            ["FRlck"]       = new RegionInfo("FRlck",       "https://metrics.us-isob-east-1.example/put-metrics",       "prod.lck",  Partition.Iso),
            ["FRgammadca"]  = new RegionInfo("FRgammadca",  "https://metrics-gamma.us-iso-east-1.example/put-metrics",  "gamma.dca", Partition.Iso),
            ["FRgammaapa"]  = new RegionInfo("FRgammaapa",  "https://metrics-gamma.us-iso-west-1.example/put-metrics",  "gamma.apa", Partition.Iso),
            ["FRgammalck"]  = new RegionInfo("FRgammalck",  "https://metrics-gamma.us-isob-east-1.example/put-metrics", "gamma.lck", Partition.Iso),
        };

        /// <summary>
        /// Resolve("wsdub") and Resolve("WSDUB") return the same wsdub object, while
        /// Resolve("unknown") returns Default. A caller can only tell that a fallback happened by
        /// comparing the result with Default by reference.
        /// </summary>
        public static RegionInfo Resolve(string? regionName)
        {
            // Checked first because Dictionary lookup throws ArgumentNullException for a null key;
            // whitespace-only names also go straight to Default.
            if (string.IsNullOrWhiteSpace(regionName))
                return Default;
            // No trimming is done, so " wsdub" with a leading space is not found and falls back to
            // Default.
            return _registry.TryGetValue(regionName, out var info) ? info : Default;
        }
    }
}
