/*
 * ExtractWorkspaceInfo works synchronously on a StreamableResource, while every other member is
 * asynchronous and returns a WorkspaceSelfServiceResult.
 * IServiceFactory.CreateWorkspaceSelfService can also supply optional device identity and session
 * history providers.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface WorkspaceSelfService
    {
        WorkspaceInfo ExtractWorkspaceInfo(StreamableResource resource);

        Task<WorkspaceSelfServiceResult> Reboot(WorkspaceRebootRequest rebootRequest);

        Task<WorkspaceSelfServiceResult> Rebuild(WorkspaceRebuildRequest request);

        Task<WorkspaceSelfServiceResult> SwitchRunningMode(WorkspaceSwitchRunningModeRequest request);

        /// <summary>
        /// DowngradeComputeType takes the same WorkspaceChangeComputeTypeRequest type, so one
        /// request object fits either call.
        /// </summary>
        Task<WorkspaceSelfServiceResult> UpgradeComputeType(WorkspaceChangeComputeTypeRequest request);

        Task<WorkspaceSelfServiceResult> DowngradeComputeType(WorkspaceChangeComputeTypeRequest request);

        /// <summary>
        /// IncreaseUserVolumeSize takes the same WorkspaceIncreaseVolumeSizeRequest type, so the
        /// method called, not the request type, tells the two apart.
        /// </summary>
        Task<WorkspaceSelfServiceResult> IncreaseRootVolumeSize(WorkspaceIncreaseVolumeSizeRequest request);

        Task<WorkspaceSelfServiceResult> IncreaseUserVolumeSize(WorkspaceIncreaseVolumeSizeRequest request);

    }

}
