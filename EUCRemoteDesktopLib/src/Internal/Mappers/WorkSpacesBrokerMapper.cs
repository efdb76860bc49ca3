/*
 * Translates between the library's public models and the broker's wire models in both directions.
 * Outgoing credentials are dispatched by runtime type to per-kind builders, with unrecognized
 * kinds wrapped as serialized JSON. Incoming authentication methods are dispatched the same way,
 * and the broker's operational state is reduced to the library's smaller set of workspace states.
 * A resource-allocation response is turned into a DCV connection description by parsing each
 * endpoint URL into host, path and gateway token, and checking that the required fields are
 * present. The only shared state is the logger, which this class uses only to record missing data
 * and endpoint parse failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.Mappers
{
    internal class WorkSpacesBrokerMapper : IWorkSpacesBrokerMapper
    {
        /// <summary>
        /// Used only by the DCV allocation mapping, to log a missing field before throwing or an
        /// endpoint that failed to parse.
        /// </summary>
        private readonly ILogger _logger;

        public WorkSpacesBrokerMapper(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Picks the builder by testing the runtime type in a fixed order, so a subclass matching
        /// two of these tests goes to whichever is checked first. Null input yields null rather
        /// than throwing.
        /// </summary>
        public WsBrokerAuthDetails MapToWsBrokerAuthDetails(BaseAuthenticationDetails dto)
        {
            if (dto == null)
            {
                return null;
            }

            if (dto is DeviceAuthDetails deviceAuthDetails)
            {
                return MapToWsBrokerDeviceAuthenticationAuthDetails(deviceAuthDetails);
            }

            if (dto is ReauthenticateAuthenticationDetails reauthenticateAuthenticationDetails)
            {
                return MapToWsBrokerReauthenticateAuthDetails(reauthenticateAuthenticationDetails);
            }

            if (dto is ReconnectAuthenticationDetails reconnectAuthenticationDetails)
            {
                return MapToWsBrokerReconnectAuthDetails(reconnectAuthenticationDetails);
            }

            if (dto is WarpDriveAuthenticationDetails warpDriveAuthenticationDetails)
            {
                return MapToWsBrokerWarpDriveAuthenticationAuthDetails(warpDriveAuthenticationDetails);
            }

            if (dto is SSOAuthenticationDetails ssoAuthenticationDetails)
            {
                return MapToWsBrokerSSOAuthenticationAuthDetails(ssoAuthenticationDetails);
            }

            // Any other subtype is kept intact as JSON alongside its method and auth type, so the
            // broker request still carries its fields even though no specific wire model exists
            // for it.
            return new WsBrokerUnknownAuthenticationDetails()
            {
                Json = JsonConvert.Serialize(dto),
                MethodType = dto.MethodType,
                AuthType = dto.AuthType
            };
        }

        public WsBrokerWarpDriveAuthenticationAuthDetails MapToWsBrokerWarpDriveAuthenticationAuthDetails(WarpDriveAuthenticationDetails warpDriveAuthenticationDetails)
        {
            return new WsBrokerWarpDriveAuthenticationAuthDetails
            {
                AuthType = warpDriveAuthenticationDetails.AuthType,
                AuthProvider = warpDriveAuthenticationDetails.AuthProvider,
                MethodType = warpDriveAuthenticationDetails.MethodType,
                Token = warpDriveAuthenticationDetails.Token
            };
        }

        public WsBrokerSSOAuthenticationAuthDetails MapToWsBrokerSSOAuthenticationAuthDetails(SSOAuthenticationDetails ssoAuthenticationDetails)
        {
            return new WsBrokerSSOAuthenticationAuthDetails
            {
                AuthType = ssoAuthenticationDetails.AuthType,
                AuthProvider = ssoAuthenticationDetails.AuthProvider,
                MethodType = ssoAuthenticationDetails.MethodType,
                Token = ssoAuthenticationDetails.Token,
                State = ssoAuthenticationDetails.State,
                PKCECodeVerifier = ssoAuthenticationDetails.PkceCodeVerifier,
            };
        }

        public WsBrokerReconnectAuthDetails MapToWsBrokerReconnectAuthDetails(ReconnectAuthenticationDetails reconnectAuthenticationDetails)
        {
            return new WsBrokerReconnectAuthDetails
            {
                AuthType = reconnectAuthenticationDetails.AuthType,
                MethodType = reconnectAuthenticationDetails.MethodType,
                Password = reconnectAuthenticationDetails.Password,
                Username = reconnectAuthenticationDetails.Username,
                Token = reconnectAuthenticationDetails.Token
            };
        }

        public WsBrokerReauthenticateAuthDetails MapToWsBrokerReauthenticateAuthDetails(ReauthenticateAuthenticationDetails reauthenticateAuthenticationDetails)
        {
            return new WsBrokerReauthenticateAuthDetails
            {
                AuthType = reauthenticateAuthenticationDetails.AuthType,
                MethodType = reauthenticateAuthenticationDetails.MethodType,
                Token = reauthenticateAuthenticationDetails.Token,
            };
        }

        /// <summary>
        /// AuthProvider is set to null explicitly rather than copied, unlike the WarpDrive and SSO
        /// builders. Certificates is copied into a new list with ToList, so later changes to the
        /// source sequence do not reach the wire model.
        /// </summary>
        public WsBrokerDeviceAuthenticationAuthDetails MapToWsBrokerDeviceAuthenticationAuthDetails(DeviceAuthDetails deviceAuthDetails)
        {
            return new WsBrokerDeviceAuthenticationAuthDetails
            {
                AuthType = deviceAuthDetails.AuthType,
                MethodType = deviceAuthDetails.MethodType,
                AuthProvider = null,
                Certificates = deviceAuthDetails.Certificates.ToList(),
                Nonce = deviceAuthDetails.Nonce
            };
        }

        /// <summary>
        /// Returns an empty list, never null, when the input is null. Null entries are dropped
        /// because MapToAuthenticationMethod returns null for them, but an unrecognized subtype
        /// throws and aborts the whole conversion.
        /// </summary>
        public List<BaseAuthenticationMethod> MapToAuthenticationMethods(IEnumerable<WsBrokerAuthMethod> foundAuthMethods)
        {
            var returnValue = new List<BaseAuthenticationMethod>();
            if (foundAuthMethods == null)
            {
                return returnValue;
            }

            foreach (var foundAuthMethod in foundAuthMethods)
            {
                var authMethod = MapToAuthenticationMethod(foundAuthMethod);
                if (authMethod != null)
                {
                    returnValue.Add(authMethod);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Type tests run from SSO down to Unknown; a broker method of any other type reaches the
        /// NotImplementedException at the end.
        /// </summary>
        public BaseAuthenticationMethod MapToAuthenticationMethod(WsBrokerAuthMethod foundAuthMethod)
        {
            if (foundAuthMethod == null) { return null; }

            if (foundAuthMethod is WsBrokerSSOAuthMethod ssoAuthMethod)
            {
                return MapToSSOAuthenticationMethod(ssoAuthMethod);
            }
            else if (foundAuthMethod is WsBrokerWarpDriveAuthMethod warpDriveAuthMethod)
            {
                return MapToWarpDriveAuthenticationMethod(warpDriveAuthMethod);
            }
            else if (foundAuthMethod is WsBrokerDeviceAuthenticationAuthMethod  deviceAuthMethod)
            {
                return MapToDeviceAuthenticationMethod(deviceAuthMethod);
            }
            else if (foundAuthMethod is WsBrokerReconnectAuthMethod reconnectAuthMethod) 
            {
                return MapToReconnectAuthenticationMethod(reconnectAuthMethod);
            }
            else if(foundAuthMethod is WsBrokerReauthenticateAuthMethod reauthenticateAuthMethod)
            {
                return MapToReauthenticateAuthenticationMethod(reauthenticateAuthMethod);
            }
            else if (foundAuthMethod is WsBrokerUnknownAuthenticationMethod unknownMethod)
            {
                return MapToUnknownAuthenticationMethod(unknownMethod);
            }
            
            throw new NotImplementedException();
        }

        /// <summary>
        /// The broker model's contents are ignored; the result is an empty marker instance whose
        /// type alone identifies the method. The reconnect builder below works the same way.
        /// </summary>
        public ReauthenticateAuthenticationMethod MapToReauthenticateAuthenticationMethod(WsBrokerReauthenticateAuthMethod wsBrokerReauthenticateAuthMethod)
        {
            return new ReauthenticateAuthenticationMethod();
        }

        public ReconnectAuthenticationMethod MapToReconnectAuthenticationMethod(WsBrokerReconnectAuthMethod wsBrokerReconnectAuthMethod)
        {
            return new ReconnectAuthenticationMethod();
        }

        /// <summary>
        /// CaptureCreds is read through a method call on the broker model rather than a property.
        /// </summary>
        public WarpDriveAuthenticationMethod MapToWarpDriveAuthenticationMethod(WsBrokerWarpDriveAuthMethod method)
        {
            if (method == null) { return null; }
            return new WarpDriveAuthenticationMethod()
            {
                Url = method.Url,
                Username = method.Username,
                AuthProvider = method.AuthProvider,
                CaptureCreds = method.CaptureCreds(),
            };

        }
        
        /// <summary>
        /// Unlike the WarpDrive builder, this one has no null guard; MapToAuthenticationMethod only
        /// passes it non-null values.
        /// </summary>
        public SSOAuthenticationMethod MapToSSOAuthenticationMethod(WsBrokerSSOAuthMethod method)
        {
            return new SSOAuthenticationMethod()
            {
                Url = method.Url,
                State = method.State,
                AuthProvider = method.AuthProvider
            };
        }

        public DeviceAuthenticationMethod MapToDeviceAuthenticationMethod(WsBrokerDeviceAuthenticationAuthMethod method)
        {
            return new DeviceAuthenticationMethod()
            {
                Certificates = method.Certificates,
                Nonce = method.Nonce
            };
        }


        /// <summary>
        /// Hands the raw JSON and both type fields to the public model's constructor, so unknown
        /// methods reach callers without losing data.
        /// </summary>
        public UnknownAuthenticationMethod MapToUnknownAuthenticationMethod(WsBrokerUnknownAuthenticationMethod method)
        {
            return new UnknownAuthenticationMethod(method.Json,
                                                   method.MethodType,
                                                   method.AuthType);
        }

        /// <summary>
        /// Produces a fresh copy whose AuthToken is never null: when the source has no token, the
        /// copy gets one with a null Value and an ExpirationTimestamp of 0.
        /// </summary>
        public BrokerAuthenticationContext MapToBrokerAuthenticationContext(BrokerAuthenticationContext sessionContext)
        {
            if(sessionContext == null) return null;
            return new BrokerAuthenticationContext
            {
                SessionId = sessionContext.SessionId,
                AuthProvider = sessionContext.AuthProvider,
                AuthToken = new AuthToken
                {
                    ExpirationTimestamp = sessionContext.AuthToken?.ExpirationTimestamp ?? 0,
                    Value = sessionContext.AuthToken?.Value,
                }
            };
        }

        /// <summary>
        /// Starts from UNKNOWN, so any broker value not listed below, and ERROR explicitly, comes
        /// out as UNKNOWN. Several broker states collapse into one: IMPAIRED and UNHEALTHY both
        /// give UNHEALTHY, TERMINATING and TERMINATED both give TERMINATED, and STARTING and
        /// STOPPED both give RESUMING. UNDEFINED is reported as PENDING rather than UNKNOWN.
        /// </summary>
        public WorkspaceState GetWorkspaceStateFromWsBrokerOperationalState(WsBrokerOperationState wsBrokerOperationalState)
        {
            var state = WorkspaceState.WORKSPACE_STATE_UNKNOWN;

            if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_UNDEFINED)
            {
                state = WorkspaceState.WORKSPACE_STATE_PENDING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_AVAILABLE)
            {
                state = WorkspaceState.WORKSPACE_STATE_HEALTHY;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_IMPAIRED)
            {
                state = WorkspaceState.WORKSPACE_STATE_UNHEALTHY;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_UNHEALTHY)
            {
                state = WorkspaceState.WORKSPACE_STATE_UNHEALTHY;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_STARTING)
            {
                state = WorkspaceState.WORKSPACE_STATE_RESUMING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_REBUILDING)
            {
                state = WorkspaceState.WORKSPACE_STATE_REBUILDING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_MAINTENANCE)
            {
                state = WorkspaceState.WORKSPACE_STATE_MAINTENANCE;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_ADMIN_MAINTENANCE)
            {
                state = WorkspaceState.WORKSPACE_STATE_ADMIN_MAINTENANCE;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_TERMINATING)
            {
                state = WorkspaceState.WORKSPACE_STATE_TERMINATED;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_TERMINATED)
            {
                state = WorkspaceState.WORKSPACE_STATE_TERMINATED;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_SUSPENDED)
            {
                state = WorkspaceState.WORKSPACE_STATE_SUSPENDED;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_STOPPING)
            {
                state = WorkspaceState.WORKSPACE_STATE_SUSPENDING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_STOPPED)
            {
                state = WorkspaceState.WORKSPACE_STATE_RESUMING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_REBOOTING)
            {
                state = WorkspaceState.WORKSPACE_STATE_REBOOTING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_UPDATING)
            {
                state = WorkspaceState.WORKSPACE_STATE_UPDATING;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_UNAVAILABLE)
            {
                state = WorkspaceState.WORKSPACE_STATE_UNAVAILABLE;
            }
            else if (wsBrokerOperationalState == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_ERROR)
            {
                state = WorkspaceState.WORKSPACE_STATE_UNKNOWN;
            }

            return state;
        }

        /// <summary>
        /// Builds the connection description for a DCV session. The resource type string decides
        /// whether public key data is required, and it is compared to the enum name ignoring case,
        /// so "workspace_pool" counts as a pool.
        /// </summary>
        public DcvAllocatedResourceResponse MapToDcvAllocatedResourceResponse(WsBrokerAllocateResourceResponse response, 
                                                                              string resourceType)
        {
            var access = new DcvAllocatedResourceResponse();
            var dcvSessionId = response.ActionResult.ResultValues.SessionId;

            access.ResourceType = resourceType;
            access.ExtendedDCVEndpoints = response.ActionResult.ResultValues.ExtendedDCVEndpoints;

            var isWorkspacePoolResource = string.Equals(access.ResourceType, DcvResourceType.WORKSPACE_POOL.ToString(), StringComparison.OrdinalIgnoreCase);
            // Select is deferred: MapFromDCVEndpoint runs again each time the sequence is
            // enumerated, so each of the two Single calls below parses every endpoint anew, and a
            // bad endpoint is logged once per call.
            var gatewayConfigurations = response.ActionResult.ResultValues.DCVEndpoints.Select(x => MapFromDCVEndpoint(x));
            var publicKey = response.ActionResult.ResultValues.DestinationEncryptionPublicKey;
            var authBlobExpire = response.ActionResult.ResultValues.authBlobExpiryTime;

            if (gatewayConfigurations == null)
            {
                _logger.Error($"gatewayConfigurations is null");
                throw new WorkspacesClientException(ErrorCode.MissingData, "gatewayConfigurations");
            }

            access.DcvSessionId = dcvSessionId;
            // The protocol is fixed regardless of what the broker sends; the broker's own choice
            // is passed through separately as PreferredProtocol.
            access.Protocol = Protocols.Highlander;
            access.Expiry = authBlobExpire;
            access.PreferredProtocol = response.ActionResult.ResultValues.PreferredProtocol;

            // Single requires exactly one endpoint of each gateway type. For example, with one TCP
            // endpoint and two endpoints of any other transport, the QUIC lookup throws because
            // two items match.
            access.QuicGateway = gatewayConfigurations.Single(p => p.GatewayType == DcvGatewayType.QUIC);
            access.TcpGateway = gatewayConfigurations.Single(p => p.GatewayType == DcvGatewayType.TCP);

            // Non-pool resources must supply the destination public key, and both modulus and
            // exponent are checked in that order, so the exception names the first missing piece.
            // Pool resources skip these checks and leave Modulus and Exponent unset.
            if (!isWorkspacePoolResource)
            {
                if (publicKey == null)
                {
                    _logger.Error($"publicKey is null");
                    throw new WorkspacesClientException(ErrorCode.MissingData, "publicKey");
                }
                access.Modulus = publicKey.modulus;
                if (access.Modulus == null)
                {
                    _logger.Error($"Modulus is null");
                    throw new WorkspacesClientException(ErrorCode.MissingData, "Modulus");
                }
                access.Exponent = publicKey.exponent;
                if (access.Exponent == null)
                {
                    _logger.Error($"Exponent is null");
                    throw new WorkspacesClientException(ErrorCode.MissingData, "Exponent");
                }
            }

            // The broker value is trimmed but matched case-sensitively, so " TOKEN " maps to Token
            // while "token", null or any unlisted value leaves LoginType at None.
            access.LoginType = LoginType.None;
            switch (response.ActionResult.ResultValues.LoginType?.Trim())
            {
                case "VIRTUAL_SMART_CARD_CERTIFICATE":
                    access.LoginType = LoginType.Seamless;
                    break;
                case "FIXED_AUTHBLOB":
                    access.LoginType = LoginType.ProxyAuthBlob;
                    break;
                case "TOKEN":
                    access.LoginType = LoginType.Token;
                    break;
            }
            // AuthBlob is copied whatever the login type, including when it is None.
            access.AuthBlob = response.ActionResult.ResultValues.AuthBlob;

            return access;
        }

        /// <summary>
        /// Converts one broker endpoint into a gateway configuration, returning null instead of
        /// throwing when the URL cannot be parsed.
        /// </summary>
        private DcvGatewayConfiguration MapFromDCVEndpoint(WsBrokerDCVEndpoint endpoint)
        {
            DcvGatewayType gatewayType;
            // Only a transport equal to "tcp" in any letter case selects TCP; every other value,
            // including null or an empty string, selects QUIC.
            if(endpoint.transport?.ToLower() == "tcp")
            {
                gatewayType = DcvGatewayType.TCP;
            }
            else
            {
                gatewayType = DcvGatewayType.QUIC;
            }
            try
            {
                // The URL is expected without a scheme, as host, optional path and optional query.
                // Example: "h/a/b?gatewayToken=t" splits into "h/a/b" and "gatewayToken=t", the
                // host part splits at its first slash into "h" and "a/b", giving host "h", path
                // "/a/b" and token "t".
                string[] split = endpoint.url.Split('?');
                string[] address = split[0].Split('/', 2);

                var host = address[0];
                // With no slash after the host, the path defaults to "/" so callers always get a
                // rooted path.
                var urlPath = address.Length > 1 ? "/" + address[1] : "/";
                // Everything after the first "gatewayToken=" marker and up to any second marker is
                // taken as the token, so any query parameters that come after it stay in the
                // value. If a query is present but lacks the marker, the split yields a single
                // element, indexing [1] throws, and the catch below turns that into a null result.
                var gatewayToken = split.Length > 1 ? split[1].Split("gatewayToken=")[1] : null;                
                return new DcvGatewayConfiguration(gatewayType, host, endpoint.port, urlPath, gatewayToken);
            }
            catch (Exception e)
            {
                _logger.Error($"Exception while parsing DCV endpoints: {e}");
                return null;
            }
        }
    }
}
