using System;
using System.Collections.Generic;

using EUCRemoteDesktopLib.Services;

namespace EUCRemoteDesktopLib.Models;

/// <summary>
/// Display data for one desktop, filled by WorkspaceSelfServiceImpl.ExtractWorkspaceInfo.
/// </summary>
public class WorkspaceInfo
{
    public string ResourceType { get; set; }
    public Protocols Protocol { get; set; }
    public string WorkspaceId { get; set; }
    public string WorkspaceName { get; set; }
    public string IpAddress { get; set; }
    public string Ipv6Address { get; set; }
    public string CreationTime { get; set; }
    public string WorkSpaceOperatingSystemType { get; set; }
    public string WorkSpaceOperatingSystemName { get; set; }
    public string Status { get; set; }

    /// <summary>
    /// the unique device ID of the client 
    /// </summary>
    public string ClientDeviceId { get; set; }

    /// <summary>
    /// AlwaysOn, AutoStop: https://docs.bellatia.amazon.com/workspaces/latest/adminguide/manage-workspaces-workspace-types.html
    /// </summary>
    public string RunningMode { get; set; }

    /// <summary>
    /// storage size in GiB: https://docs.bellatia.amazon.com/workspaces/latest/adminguide/amazon-workspaces-fixed-sizes.html
    /// </summary>
    public string RootVolumeSizeInGib { get; set; }
    /// <summary>
    /// The first size offered for an increase, or null when none is offered.
    /// </summary>
    public string NewRootVolumeSizeInGib { get; set; }
    /// <summary>
    /// Null when no time is given or it cannot be parsed; otherwise UTC.
    /// </summary>
    public DateTime? IncreaseRootVolumeSizeAvailableUtcTime { get; set; }
    
    /// <summary>
    /// storage size in GiB
    /// </summary>
    public string UserVolumeSizeInGib { get; set; }
    public string NewUserVolumeSizeInGib { get; set; }
    public DateTime? IncreaseUserVolumeSizeAvailableUtcTime { get; set; }

    /// <summary>
    /// e.g., Standard-Linux
    /// </summary>
    public string ComputeType { get; set; }
    
    /// <summary>
    /// e.g., Standard
    /// </summary>
    public string ShortComputeType { get; set; }
    
    /// <summary>
    /// Empty, not null, when no change is offered.
    /// </summary>
    public List<string> NewComputeUpgradeTypes { get; set; } = new ();
    public DateTime? NewComputeUpgradeTypeAvailableUtcTime { get; set; }
    
    public List<string> NewComputeDowngradeTypes { get; set; } = new ();
    public DateTime? NewComputeDowngradeTypeAvailableUtcTime { get; set; }

    /// <summary>
    /// Recent session history for this workspace
    /// </summary>
    public List<SessionHistoryEntry>? RecentSessions { get; set; } = new ();
}
