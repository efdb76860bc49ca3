/*
 * Reads this process's CPU and private memory, plus the machine-wide idle CPU, through Windows
 * performance counters. The constructor finds the counter instance name for the current process,
 * creates the counters once and primes the rate counters; the properties then sample them on each
 * access. A counter that could not be created stays null and reads as 0. A read that throws also
 * returns 0, so the properties do not throw. Dispose releases the counters.
 */
using Amazon.CalmeNix;
using System;
using System.Diagnostics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Real IProcessMetrics using PerformanceCounter with instance resolution.
/// Counters are cached and reused. ComputeCpu divides by ProcessorCount.
/// Logs read errors per counter up to a cap of 5.
/// </summary>
internal sealed class ProcessMetrics : IProcessMetrics, IDisposable
{
    private const int MbSize = 1048576;
    /// <summary>
    /// Per-counter cap on logged read failures; after five warnings, that counter keeps failing
    /// silently.
    /// </summary>
    private const int MaxErrorLogs = 5;
    private readonly ILogger _logger;
    private readonly PerformanceCounter _cpuCounter;
    private readonly PerformanceCounter _memCounter;
    private readonly PerformanceCounter _idleCpuCounter;
    /// <summary>
    /// Each counter has its own failure count, passed by ref to ReadCounter so the caps are
    /// separate.
    /// </summary>
    private int _cpuErrorCount;
    private int _memErrorCount;
    private int _idleCpuErrorCount;

    public ProcessMetrics(ILogger logger = null)
    {
        _logger = logger;
        try
        {
            var instance = ResolveInstanceName();
            if (instance == null)
            {
                _logger?.Warning("[ProcessMetrics] Could not resolve performance counter instance name");
                // Leaves all three counters null, including the idle counter that does not need
                // the instance, so every property returns 0.
                return;
            }
            _cpuCounter = CreateCounter("Process", "% Processor Time", instance);
            _memCounter = CreateCounter("Process", "Private Bytes", instance);
            _idleCpuCounter = CreateCounter("Processor", "% Idle Time", "_Total");
            // Rate counters report 0 on their first NextValue, so this first sample gives later
            // reads a baseline.
            _cpuCounter?.NextValue();
            _idleCpuCounter?.NextValue();
        }
        catch (Exception ex)
        {
            _logger?.Warning("[ProcessMetrics] Initialization failed: " + ex.Message);
        }
    }

    /// <summary>Process CPU normalised to 0–100 across all logical cores (divides by ProcessorCount).</summary>
    public float CpuPercent => ReadCounter(_cpuCounter, ref _cpuErrorCount,
        v => (float)Math.Round(v / Environment.ProcessorCount, 2));

    /// <summary>Private bytes in megabytes, rounded to one decimal place.</summary>
    public float MemoryMb => ReadCounter(_memCounter, ref _memErrorCount,
        v => (float)Math.Round(v / MbSize, 1));

    /// <summary>System-wide idle CPU percentage (0–100, higher = less load).</summary>
    public float IdleCpuPercent => ReadCounter(_idleCpuCounter, ref _idleCpuErrorCount);

    public void Dispose()
    {
        _cpuCounter?.Dispose();
        _memCounter?.Dispose();
        _idleCpuCounter?.Dispose();
    }

    private float ReadCounter(PerformanceCounter counter, ref int errorCount, Func<float, float> transform = null)
    {
        // Example transforms: a raw CPU of 200 on 8 cores gives 25.00, and 52428800 bytes gives
        // 50.0 MB.
        if (counter == null) return 0f;
        try
        {
            var value = counter.NextValue();
            return transform == null ? value : transform(value);
        }
        catch (Exception ex)
        {
            // Only the logging is capped; every failure still returns 0, so a 0 reading can mean a
            // failure as well as a real zero.
            if (errorCount < MaxErrorLogs)
            {
                _logger?.Warning("[ProcessMetrics] Counter read failed: " + ex.Message);
                errorCount++;
            }
            return 0f;
        }
    }

    private PerformanceCounter CreateCounter(string category, string counter, string instance)
    {
        try { return new PerformanceCounter(category, counter, instance, readOnly: true); }
        catch (Exception ex)
        {
            _logger?.Warning($"[ProcessMetrics] Failed to create counter {counter}: {ex.Message}");
            return null;
        }
    }

    private string ResolveInstanceName()
    {
        var process = Process.GetCurrentProcess();
        var name = process.ProcessName;
        var pid = process.Id;

        // Tried in order: the bare process name, then name_pid, then a scan of every Process
        // instance whose ID Process equals this pid. Returns null if none match.
        if (ValidateInstance(name))
            return name;

        var pidName = $"{name}_{pid}";
        if (ValidateInstance(pidName))
            return pidName;

        try
        {
            var category = new PerformanceCounterCategory("Process");
            foreach (var instance in category.GetInstanceNames())
            {
                try
                {
                    using var pidCounter = new PerformanceCounter("Process", "ID Process", instance, readOnly: true);
                    // Instances can vanish between enumeration and read, so a failure on one
                    // instance skips it rather than ending the scan.
                    if ((int)pidCounter.NextValue() == pid)
                        return instance;
                }
                catch { /* instance disappeared */ }
            }
        }
        catch (Exception ex)
        {
            _logger?.Debug("[ProcessMetrics] Instance enumeration failed: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// An instance counts as valid when a % Processor Time counter for it can be built and sampled
    /// without throwing.
    /// </summary>
    private static bool ValidateInstance(string instance)
    {
        try
        {
            using var counter = new PerformanceCounter("Process", "% Processor Time", instance, readOnly: true);
            counter.NextValue();
            return true;
        }
        catch { return false; }
    }
}
