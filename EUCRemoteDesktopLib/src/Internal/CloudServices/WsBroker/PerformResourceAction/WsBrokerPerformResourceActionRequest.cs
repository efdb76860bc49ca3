/*
 * Defines two request shapes for performing an action on a resource.
 * WsBrokerPerformResourceActionRequest carries a WsBrokerAction with client and user input, plus
 * client metadata. PerformResourceActionRequest<T> carries a ResourceAction<T> whose
 * ActionUserInput is one of the single-field input classes below, such as a new running mode or
 * volume size. Both identify the target through WsBrokerPerformResourceActionResource.
 */
#nullable enable
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction
{
    internal class WsBrokerPerformResourceActionRequest
    {
        public string Version { get; set; }
        public BrokerAuthenticationContext? SessionContext { get; set; }
        public WsBrokerPerformResourceActionAuthToken AuthToken { get; set; }
        public WsBrokerPerformResourceActionResource Resource { get; set; }
        public WsBrokerAction Action { get; set; }
        /// <summary>
        /// System.Text.Json writes each pair as an object with Key and Value members, and the list
        /// starts empty.
        /// </summary>
        public List<KeyValuePair<string, string>> WSPClientMetadata { get; set; } = new();
    }

    internal class WsBrokerPerformResourceActionAuthToken
    {
        public string Value { get; set; }
        public string Expires { get; set; }
    }

    internal class WsBrokerPerformResourceActionResource
    {
        public string ResourceType { get; set; }
        public string ResourceId { get; set; }
    }

    internal class PerformResourceActionRequest<T> where T : class
    {
        public string Version { get; set; }
        public BrokerAuthenticationContext? SessionContext { get; set; }
        /// <summary>
        /// Uses the get-resources token type, which has the same Value and Expires fields as
        /// WsBrokerPerformResourceActionAuthToken.
        /// </summary>
        public EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetResources.WsBrokerGetResourcesAuthToken AuthToken { get; set; }
        public WsBrokerPerformResourceActionResource Resource { get; set; }
        public ResourceAction<T> Action { get; set; }
    }

    internal class ResourceAction<T> where T : class
    {
        public string ActionType { get; set; }
        public T ActionUserInput { get; set; }
    }

    internal class SwitchRunningModeUserInput
    {
        public string NewRunningMode { get; set; }
    }

    internal class IncreaseRootVolumeSizeUserInput
    {
        /// <summary>
        /// Sizes travel as strings, not numbers.
        /// </summary>
        public string NewRootVolume { get; set; }
    }

    internal class IncreaseUserVolumeSizeUserInput
    {
        public string NewUserVolume { get; set; }
    }

    internal class UpgradeComputeTypeUserInput
    {
        public string NewComputeUpgradeType { get; set; }
    }

    internal class DowngradeComputeTypeUserInput
    {
        public string NewComputeDowngradeType { get; set; }
    }
}
