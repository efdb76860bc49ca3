/*
 * Defines four health states; Unknown is zero, so unset values default to it.
 */
using System.Windows;

namespace TorteRio.UI.Controls;

public enum MetricHealthStatus
{
    Unknown,
    Good,
    Degraded,
    Failed,
}
