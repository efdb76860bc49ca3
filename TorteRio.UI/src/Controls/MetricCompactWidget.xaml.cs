/*
 * Lists sixteen metric identifiers spanning network, service, streaming and system-resource
 * readings.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls;

public enum MetricLabel
{
    /// <summary>
    /// Being first, LocalNetwork is zero, the default for an unassigned label.
    /// </summary>
    LocalNetwork,
    WifiNetwork,
    WifiSignal,
    ServiceReachability,
    Latency,
    FrameRate,
    Transport,
    Bandwidth,
    PacketLoss,
    Network,
    Region,
    SystemLoad,
    CPU,
    Memory,
    Power,
    HardwareAcceleration,
}
