// RoutingMetrics.cs — HTTP metrics emitter for runtime routing events.
//
// Emits metrics for launcher start, launch outcome, fallback triggers, and
// SSO callback routing outcomes.
//
// Metrics are buffered in memory and posted via Flush().
//
// Metrics are fire-and-forget — a failed post never blocks the caller.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DeviceId;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// Buffers metric events in memory and posts them in batches. The Emit* methods append entries
    /// stamped with the current UTC time, and Flush drains the buffer into one HTTP POST on a new
    /// thread. Each public method swallows its own exceptions, so telemetry cannot fail the caller.
    /// </summary>
    internal static class RoutingMetrics
    {
        /// <summary>
        /// Sent as the "Program" dimension on every metric, while ApiVersion goes into the payload
        /// envelope.
        /// </summary>
        private const string AppName = "WorkSpacesWindowsLauncher";
        private const int ApiVersion = 1;

        // Thread-safe buffer for metrics accumulated during the session
        private static readonly object _lock = new object();
        /// <summary>
        /// Emit appends to this list and Flush removes everything from it. Both touch it only
        /// inside _lock.
        /// </summary>
        private static readonly List<BufferedMetric> _metricBuffer = new List<BufferedMetric>();

        /// <summary>
        /// Holds one recorded value. The dimensions shared by all metrics (region, device ID,
        /// version, OS) are added only at post time, so they are resolved once per flush rather
        /// than once per emit.
        /// </summary>
        private sealed class BufferedMetric
        {
            public string Operation;
            public string MetricName;
            public long Value;
            /// <summary>
            /// Per-metric pairs merged over the shared dimensions at post time. A key equal to a
            /// shared one, such as "Operation", overwrites it.
            /// </summary>
            public (string Key, string Value)[] ExtraDimensions;
            /// <summary>
            /// Unix epoch milliseconds taken at Emit time, so a late flush still reports when each
            /// event happened.
            /// </summary>
            public long RecordTimeMs;
        }

        // ---- Public API ----

        public static void EmitStarted()
        {
            // A value of 1 makes this a count. Only EmitTotalDuration carries a measured quantity.
            Emit("LauncherStart", "LauncherStarted", 1);
        }

        public static void EmitLaunchSuccess(string target)
        {
            Emit("LauncherLaunch", "TargetAppLaunchSuccess", 1,
                ("target", target));
        }

        public static void EmitLaunchFailed(string target, bool fallbackUsed)
        {
            // bool.ToString sends "True" or "False".
            Emit("LauncherLaunch", "TargetAppNotFound", 1,
                ("target", target), ("fallbackUsed", fallbackUsed.ToString()));
        }

        public static void EmitFallbackTriggered(string exceptionType)
        {
            Emit("LauncherError", "ClassicFallbackTriggered", 1,
                ("exceptionType", exceptionType));
        }

        public static void EmitPreferenceRead(bool useNewUI)
        {
            Emit("LauncherPreference", "PreferenceReadSuccess", 1,
                ("useNewUI", useNewUI.ToString()));
        }

        public static void EmitPreferenceMissing()
        {
            Emit("LauncherPreference", "PreferenceFileNotFound", 1);
        }

        public static void EmitPreferenceCorrupt()
        {
            Emit("LauncherPreference", "PreferenceFileCorrupt", 1);
        }

        public static void EmitSsoCallbackReceived()
        {
            Emit("LauncherSso", "SsoCallbackDetected", 1);
        }

        public static void EmitSsoCallbackRouted(string routedTo)
        {
            Emit("LauncherSso", "SsoCallbackRoutedToApp", 1,
                ("routedTo", routedTo));
        }

        public static void EmitSsoCallbackNoApp(bool useNewUI)
        {
            Emit("LauncherSso", "SsoCallbackNoRunningApp", 1,
                ("useNewUI", useNewUI.ToString()));
        }

        public static void EmitSsoCallbackRoutingError(string target, string errorMessage)
        {
            // Truncate to 256 chars to avoid oversized metric payloads.
            Emit("LauncherSso", "SsoCallbackRoutingFailed", 1,
                ("target", target),
                ("errorMessage", Truncate(errorMessage, 256)));
        }

        public static void EmitTotalDuration(long durationMs, string target)
        {
            // The duration itself is the metric value, for example 1834 becomes the string "1834"
            // in the posted metrics map.
            Emit("LauncherPerformance", "LauncherTotalDurationMs", durationMs,
                ("target", target));
        }

        /// <summary>Post all buffered metrics in a single batch on a separate thread.</summary>
        public static void Flush()
        {
            try
            {
                BufferedMetric[] snapshot;
                lock (_lock)
                {
                    // An empty buffer returns without starting a thread.
                    if (_metricBuffer.Count == 0) return;
                    // Snapshot and clear happen under one lock. Metrics emitted during the post go
                    // into the next batch, and no entry is sent twice.
                    snapshot = _metricBuffer.ToArray();
                    _metricBuffer.Clear();
                }

                // Separate thread so Flush() never blocks the caller.
                // The thread is a foreground thread, so the process stays alive until the post
                // finishes or its 5 second timeout expires.
                var thread = new Thread(() => PostMetrics(snapshot)) { IsBackground = false };
                // Each Flush starts its own thread, so overlapping flushes post disjoint snapshots
                // independently.
                thread.Start();
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Builds one JSON entry per buffered metric, with the shared and extra dimensions, and
        /// sends the whole batch in a single POST bounded by a 5 second timeout.
        /// </summary>
        private static void PostMetrics(BufferedMetric[] snapshot)
        {
            try
            {
                // These four values are computed once per batch and shared by every entry in it.
                var region = ResolveHomeRegion();
                string deviceId = GenerateDeviceId();
                string instance = GetVersion();
                string osVer = RuntimeInformation.OSDescription;

                var metricsList = new List<object>(snapshot.Length);
                foreach (var m in snapshot)
                {
                    var dims = new Dictionary<string, string>
                    {
                        { "Program", AppName },
                        { "Marketplace", region.Marketplace },
                        { "Instance", instance },
                        { "DeviceId", deviceId },
                        { "HostOS", "Windows" },
                        { "HostOSVersion", osVer },
                        { "Operation", m.Operation },
                        { "launcher_home_region", region.Name }
                    };
                    if (m.ExtraDimensions != null)
                    {
                        foreach (var (key, value) in m.ExtraDimensions)
                        {
                            // The indexer assignment lets an extra dimension replace a shared one.
                            // Add would throw on the duplicate key.
                            dims[key] = value;
                        }
                    }

                    // Each entry carries a single-metric map. For example, TargetAppLaunchSuccess
                    // with value 1 becomes {"TargetAppLaunchSuccess":"1"}, with the value as a
                    // string.
                    metricsList.Add(new Dictionary<string, object>
                    {
                        { "op", m.Operation },
                        { "metrics", new Dictionary<string, string> { { m.MetricName, m.Value.ToString() } } },
                        { "dimensions", dims },
                        { "recordTime", m.RecordTimeMs }
                    });
                }

                // The metrics list is serialized to a JSON string first. That string goes into the
                // payload, which is then serialized again, so the body holds the list as an
                // encoded string.
                var payload = new MetricsPayload<string, int>(JsonConvert.SerializeObject(metricsList), ApiVersion);
                var json = JsonConvert.SerializeObject(payload);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // The 5 second token caps how long this foreground thread can keep the process
                // alive.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var client = new HttpClient();
                // Blocking is acceptable because this runs on its own thread. A non-success status
                // does not throw and is only logged.
                var response = client.PostAsync(region.MetricsEndpoint, content, timeout.Token).GetAwaiter().GetResult();
                LauncherHandoff.RoutingLog($"Routing metrics: posted {snapshot.Length} metric(s) to {region.MetricsEndpoint} (region={region.Name}, status={(int)response.StatusCode})");
            }
            catch (Exception ex)
            {
                // The logging call is guarded too, because an exception escaping a thread's start
                // method would end the process.
                try { LauncherHandoff.RoutingLog($"Routing metrics: post failed ({ex.GetType().Name}: {ex.Message})"); } catch { }
            }
        }

        // ---- Internal ----

        private static void Emit(string operation, string metricName, long value, params (string Key, string Value)[] extraDimensions)
        {
            try
            {
                var entry = new BufferedMetric
                {
                    Operation = operation,
                    MetricName = metricName,
                    Value = value,
                    ExtraDimensions = extraDimensions ?? Array.Empty<(string, string)>(),
                    RecordTimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                lock (_lock)
                {
                    _metricBuffer.Add(entry);
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Returns LauncherRegionRegistry.Default when the preference file is missing, exceeds the
        /// reader's size limit, fails to parse, or raises any other error. Otherwise it passes the
        /// LauncherHomeRegion string to Resolve.
        /// </summary>
        private static LauncherRegionRegistry.RegionInfo ResolveHomeRegion()
        {
            try
            {
                var preferencePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Amazon Web Services", "Amazon WorkSpaces", "LauncherPreference.json");
                if (!File.Exists(preferencePath)) return LauncherRegionRegistry.Default;
                var fileInfo = new FileInfo(preferencePath);
                // The length check happens before reading, so an oversized file is never loaded
                // into memory.
                if (fileInfo.Length > WindowsLauncherPreferenceReader.MaxPreferenceFileSizeBytes) return LauncherRegionRegistry.Default;
                var json = File.ReadAllText(preferencePath);
                var obj = JObject.Parse(json);
                // A missing LauncherHomeRegion key yields null through the null-conditional,
                // rather than an exception.
                return LauncherRegionRegistry.Resolve(obj["LauncherHomeRegion"]?.Value<string>());
            }
            catch
            {
                return LauncherRegionRegistry.Default;
            }
        }

        /// <summary>
        /// Derive a stable device ID from hardware identifiers via the DeviceId package.
        /// </summary>
        private static string GenerateDeviceId()
        {
            try
            {
                // Combines machine name, processor ID, motherboard serial and system drive serial
                // into one identifier. If any lookup throws, the bare machine name is used
                // instead.
                return new DeviceIdBuilder()
                        .AddMachineName()
                        .AddProcessorId()
                        .AddMotherboardSerialNumber()
                        .AddSystemDriveSerialNumber()
                        .ToString();
            }
            catch
            {
                return Environment.MachineName;
            }
        }

        /// <summary>Read the launcher's file version, used as the Instance dimension
        /// on launcher metrics.</summary>
        private static string GetVersion()
        {
            try
            {
                var path = Process.GetCurrentProcess().MainModule?.FileName;
                // A null MainModule, a missing file version or any exception all give "unknown".
                if (string.IsNullOrEmpty(path)) return "unknown";
                var fvi = FileVersionInfo.GetVersionInfo(path);
                return fvi.FileVersion ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>Bound a string to maxLength chars to cap per-metric payload
        /// size.</summary>
        private static string Truncate(string value, int maxLength)
        {
            // Null becomes "" and an empty string is returned as is. Otherwise a 300-character
            // message, for example, keeps its first 256 characters.
            if (string.IsNullOrEmpty(value)) return value ?? "";
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
