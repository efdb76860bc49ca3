/*
 * Requests for self-service actions on a resource: reboot, rebuild, compute type change, volume
 * size increase and running mode switch. Each needs a resource ID and an auth token, and two
 * subtypes add one more required string.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class WorkspaceSelfServiceRequest : RequestBase
    {
        public string ResourceId { get; set; } = null!;
        public string AuthToken { get; set; } = null!;
        public string? Expiry { get; set; }

        /// <summary>
        /// Session credentials from GetResources.
        /// </summary>
        public BrokerAuthenticationContext SessionContext { get; set; } = null!;

        /// <summary>
        /// SessionContext and Expiry are not checked, and no log parameters are added beyond the
        /// base ones.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(ResourceId, nameof(ResourceId));
            ThrowIf.Argument.IsNullOrWhitespace(AuthToken, nameof(AuthToken));
        }
    }

    /// <summary>
    /// Reboot and rebuild add nothing to the shared fields or checks.
    /// </summary>
    public class WorkspaceRebootRequest : WorkspaceSelfServiceRequest
    {
    }

    public class WorkspaceRebuildRequest : WorkspaceSelfServiceRequest
    {
    }

    public class WorkspaceChangeComputeTypeRequest : WorkspaceSelfServiceRequest
    {
        public string NewComputeType { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(NewComputeType, nameof(NewComputeType));
        }
    }

    public class WorkspaceIncreaseVolumeSizeRequest : WorkspaceSelfServiceRequest
    {
        public string NewVolumeSize { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(NewVolumeSize, nameof(NewVolumeSize));
        }
    }

    public class WorkspaceSwitchRunningModeRequest : WorkspaceSelfServiceRequest
    {
        /// <summary>
        /// The running mode is not validated, so its default value passes.
        /// </summary>
        public RunningMode RunningMode { get; set; }
    }
}
