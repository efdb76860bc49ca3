/*
 * Shapes of an authorized action: its type, and per-field user inputs that each offer allowed
 * values and an availability time. WorkspaceSelfServiceImpl picks actions by ActionType and reads
 * the first value and the AvailableTime of these inputs.
 */
using System.Collections.Generic;

namespace EUCRemoteDesktopLib.Models.WsBroker;

// ReSharper disable once InconsistentNaming
public class ActionsAuthorized
{
    public string ActionDetails { get; set; }

    public string ActionType { get; set; }

    public List<string> ActionClientInput { get; set; } = new();

    public ActionUserInput ActionUserInput { get; set; }
    
    public string AvailableTime { get; set; }
}


// ReSharper disable once InconsistentNaming
public class ActionUserInput
{
    public ActionUserInputItem Protocols { get; set; }
    
    public ActionUserInputItem NewRootVolumeSizeInGib { get; set; }
    public ActionUserInputItem NewUserVolumeSizeInGib { get; set; }
    public ActionUserInputItem NewComputeUpgradeType { get; set; }
    public ActionUserInputItem NewComputeDowngradeType { get; set; }
    public ActionUserInputItem NewRunningMode { get; set; }
}

// ReSharper disable once InconsistentNaming
public class ActionUserInputItem
{
    public string Type { get; set; }
    
    /// <summary>
    /// Starts empty, yet the reader still checks Values for null before it takes Values[0].
    /// </summary>
    public List<string> Values { get; set; } = new();
    
    public string AvailableTime { get; set; }
}
