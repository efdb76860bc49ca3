// Stand-in for the DeviceId package's Windows hardware components, which the served DeviceId
// package no longer holds: the three builder calls WorkSpacesClient.Windows's RoutingMetrics makes. Each adds a
// component whose value is read through WMI when the id is built; off Windows the read throws.
using System.Management;
using DeviceId.Components;

namespace DeviceId;

public static class WmiDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder) =>
        builder.AddComponent("ProcessorId", new DeviceIdComponent(() => Query("Win32_Processor", "ProcessorId")));

    public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder) =>
        builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(() => Query("Win32_BaseBoard", "SerialNumber")));

    /// <summary>
    /// The volume serial number of the drive Windows is installed on, such as C:.
    /// </summary>
    public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder) =>
        builder.AddComponent("SystemDriveSerialNumber", new DeviceIdComponent(() =>
            Query("Win32_LogicalDisk", "VolumeSerialNumber",
                $"DeviceID = '{Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\')}'")));

    /// <summary>
    /// The values of one property over every matching instance, joined by commas.
    /// </summary>
    private static string Query(string wmiClass, string property, string? where = null)
    {
        var query = $"SELECT {property} FROM {wmiClass}" + (where is null ? "" : " WHERE " + where);
        using var searcher = new ManagementObjectSearcher(query);
        using var results = searcher.Get();
        var values = new List<string>();
        foreach (var item in results)
        {
            using (item)
            {
                if (item[property]?.ToString() is { Length: > 0 } value)
                    values.Add(value);
            }
        }
        return string.Join(",", values);
    }
}
