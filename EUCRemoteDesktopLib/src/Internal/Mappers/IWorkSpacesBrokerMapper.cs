/*
 * Converts between public models and broker models in both directions. Auth details go from public
 * to broker form. Broker auth methods go to public BaseAuthenticationMethod subtypes, with one
 * method per concrete kind. It also maps contexts, operational states and allocate-resource
 * responses.
 */
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;
using EUCRemoteDesktopLib.Models.ClientCustomization;

namespace EUCRemoteDesktopLib.Internal.Mappers;

internal interface IWorkSpacesBrokerMapper
{
    /// <summary>
    /// Accepts the base details type, so the concrete subtype decides which broker shape is
    /// produced. The typed overloads below handle one kind each.
    /// </summary>
    WsBrokerAuthDetails MapToWsBrokerAuthDetails(
        BaseAuthenticationDetails dto);

    WsBrokerWarpDriveAuthenticationAuthDetails MapToWsBrokerWarpDriveAuthenticationAuthDetails(
        WarpDriveAuthenticationDetails warpDriveAuthenticationDetails);

    WsBrokerSSOAuthenticationAuthDetails MapToWsBrokerSSOAuthenticationAuthDetails(
        SSOAuthenticationDetails ssoAuthenticationDetails);

    WsBrokerReconnectAuthDetails MapToWsBrokerReconnectAuthDetails(
        ReconnectAuthenticationDetails reconnectAuthenticationDetails);

    WsBrokerReauthenticateAuthDetails MapToWsBrokerReauthenticateAuthDetails(
        ReauthenticateAuthenticationDetails reauthenticateAuthenticationDetails);

    WsBrokerDeviceAuthenticationAuthDetails MapToWsBrokerDeviceAuthenticationAuthDetails(DeviceAuthDetails deviceAuthDetails);

    /// <summary>
    /// The plural form takes any IEnumerable and returns a List. The single form returns the base
    /// type, so a caller checks the runtime subtype.
    /// </summary>
    List<BaseAuthenticationMethod> MapToAuthenticationMethods(
        IEnumerable<WsBrokerAuthMethod> foundAuthMethods
    );

    BaseAuthenticationMethod MapToAuthenticationMethod(
        WsBrokerAuthMethod foundAuthMethod
    );

    ReauthenticateAuthenticationMethod MapToReauthenticateAuthenticationMethod(
        WsBrokerReauthenticateAuthMethod wsBrokerReauthenticateAuthMethod
    );

    ReconnectAuthenticationMethod MapToReconnectAuthenticationMethod(
        WsBrokerReconnectAuthMethod wsBrokerReconnectAuthMethod);

    WarpDriveAuthenticationMethod MapToWarpDriveAuthenticationMethod(
        WsBrokerWarpDriveAuthMethod method);

    SSOAuthenticationMethod MapToSSOAuthenticationMethod(
        WsBrokerSSOAuthMethod method);
    DeviceAuthenticationMethod MapToDeviceAuthenticationMethod(
        WsBrokerDeviceAuthenticationAuthMethod method);

    /// <summary>
    /// Broker methods of an unrecognized kind still map to an object rather than being dropped
    /// here.
    /// </summary>
    UnknownAuthenticationMethod MapToUnknownAuthenticationMethod(
        WsBrokerUnknownAuthenticationMethod method);

    /// <summary>
    /// The input and output are the same type.
    /// </summary>
    BrokerAuthenticationContext MapToBrokerAuthenticationContext(
        BrokerAuthenticationContext sessionContext);

    /// <summary>
    /// Its result is a WorkspaceState value, and WORKSPACE_STATE_UNKNOWN is the zero member of that
    /// enum.
    /// </summary>
    WorkspaceState GetWorkspaceStateFromWsBrokerOperationalState(
        WsBrokerOperationState wsBrokerOperationalState);

    /// <summary>
    /// Besides the broker response, this needs resourceType as a separate string.
    /// </summary>
    DcvAllocatedResourceResponse MapToDcvAllocatedResourceResponse(
        WsBrokerAllocateResourceResponse response,
        string resourceType
    );
}
