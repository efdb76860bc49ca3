namespace EUCRemoteDesktopLib.Models.Errors
{
    public enum ErrorCode
    {
        // Default
        UnExpectedError = 1,

        //Registration Errors
        RegCodeFormatInvalid = 1000,

        //Client side errors from authInfo response
        AuthInfoNotFound = 1001,

        /// <summary>
        /// Codes 1001 to 1007 cover client-side failures of the auth info call; 1008 to 1011 other registration failures.
        /// </summary>
        AuthInfoServerError = 1002,

        AuthInfoUnknown = 1003,

        AuthInfoPlatformDenied = 1004,

        AuthInfoServiceUnavailable = 1005,

        AuthInfoRegCodeInvalid = 1006,

        AuthInfoInvalidResponse = 1007,

        RegistrationCodeExpired = 1008,

        RegistrationCodeRequired = 1009,

        RegistrationCodeAlreadyUsed = 1010,

        MainSessionIsAlreadyKnown = 1011,

        /// <summary>
        /// The thousands digit groups the codes; new codes should fall inside the matching block.
        /// </summary>
        NoRegistrationFound = 2000,

        NoAuthMethodsFound = 2001,

        /// <summary>
        /// Codes 3000 to 3006 classify HTTP failures by status class or cause.
        /// </summary>
        HttpClient3xxNetworkError = 3000,

        HttpClient4xxNetworkError = 3001,

        HttpClient5xxNetworkError = 3002,

        HttpClientUnknownNetworkError = 3003,

        HttpClientJsonSerializationError = 3004,

        HttpClientSocketNetworkError = 3005,

        HttpClientTimeoutError = 3006,

        //Presession handling errors from SSIG

        /// <summary>
        /// WorkspaceCoordinator cannot enable socket forwarding because Streaming client does not send authenticate(streaming, poll, ssign, heartbeat) request for 30sec after its socket is established
        /// </summary>
        NotAuthenticated = 5000,

        /// <summary>
        ///  Generic pre session setup error.
        /// </summary>
        PresessionGenericError = 5001,

        /// <summary>
        /// Denotes presession errors during smartcard authentication performwork call
        /// </summary>
        SmartcardAuthFailure = 5002,

        /// <summary>
        /// Denotes lack of PColP client on the protocol policy provided by DcvClientInfo
        /// </summary>
        PCoIPNotSupported = 5003,

        /// <summary>
        /// Denotes that the streaming gateway timed out
        /// </summary>
        GtwTimedOut = 5004,

        /// <summary>
        /// Denotes that the connection to the streaming host timed out
        /// </summary>
        ClampConnectionTimedout = 5005,

        /// <summary>
        /// Denotes that the connection to the workspace timed out
        /// </summary>
        ConnectionToWorkspaceTimedout = 5006,

        /// <summary>
        /// Denotes that the streaming adapter is not supported
        /// </summary>
        AdapterNotSupported = 5007,

        /// <summary>
        /// Denotes that client and host speak incompatible contract versions
        /// </summary>
        IncompatibleContractVersions = 5008,

        /// <summary>
        /// Denotes that a service limit was exceeded
        /// </summary>
        LimitExceeded = 5009,

        /// <summary>
        /// Denotes that a needed service is not present
        /// </summary>
        ServiceIsNotPresent = 5010,

        //Auth server client side errors
        /// <summary>
        /// Denotes generic errors for Auth client
        /// </summary>
        AuthServerFailure = 6000,

        /// <summary>
        /// Denotes auth server errors on user authentication
        /// </summary>
        AuthUserAuthFailure = 6001,

        /// <summary>
        /// Denotes auth server errors on device authentication
        /// </summary>
        AuthDeviceAuthFailure = 6002,

        /// <summary>
        /// Denotes auth server error regarding service availability
        /// </summary>
        AuthServiceUnavailable = 6003,

        /// <summary>
        /// Denotes auth server error because auth user does not have permission to access the resource
        /// </summary>
        AuthAccessDenied = 6004,

        /// <summary>
        /// Denotes auth service returned an unknown error message
        /// </summary>
        AuthUnknown = 6005,

        /// <summary>
        /// Denotes auth service returned with an empty session token
        /// </summary>
        AuthNoSessionToContinue = 6006,
        /// <summary>
        /// Denotes auth server could not find the provided device cert
        /// </summary>
        AuthNoDeviceCertificateFound = 6007,
        /// <summary>
        /// Denotes the device CA chain cannot be built on the client side
        /// </summary>
        AuthDeviceCertificateChainCannotBeBuilt = 6008,
        /// <summary>
        /// Denotes that the cert private key cannot be used to sign the nonc
        /// </summary>
        AuthDeviceCannotSignNonceWithCert = 6009,
        /// <summary>
        /// Denotes that the no signing certificate found on the device
        /// </summary>
        AuthNoSigningCertificateFound = 6010,
        /// <summary>
        /// Denotes that the auth token provided is expired
        /// </summary>
        AuthTokenExpired = 6011,
        /// <summary>
        /// Denotes that the authentication server says the request is unauthorized
        /// </summary>
        AuthUnauthorizedRequest = 6012,
        /// <summary>
        /// Denotes that the authentication server request waits for more than 60 seconds without response
        /// </summary>
        AuthWDPageTimeOut = 6013,
        /// <summary>
        /// Denotes that the authentication server fails for embeded web browser
        /// </summary>
        WebBrowserFailure = 6014,
        /// <summary>
        /// Denotes authServer return empty
        /// </summary>
        AuthNullResponse = 6015,
        /// <summary>
        /// Denotes authServer return empty Result
        /// </summary>
        AuthEmptyResultCode = 6016,
        /// <summary>
        /// Denotes that the SSO authentication method is not supported
        /// </summary>
        SSONotSupportedError = 6017,
        /// <summary>
        /// Denotes invalid warp drive url
        /// </summary>
        InvalidWarpDriveUrl = 6018,
        /// <summary>
        /// Denotes invalid user input to SDK
        /// </summary>
        InvalidInput = 6019,
        /// <summary>
        /// Denotes missing critical field and values
        /// </summary>
        AuthMissingCritialFieldInResponse = 6020,
        /// <summary>
        /// Denotes that the cloud credentials expired and signing in again is the only way on
        /// </summary>
        CloudCredentialsExpiredNoRetry = 6021,
        /// <summary>
        /// Denotes that the auth token was refused as invalid
        /// </summary>
        AuthenticationTokenInvalid = 6022,
        /// <summary>
        /// Denotes that no authorization token could be obtained
        /// </summary>
        GrabAuthorizationTokenFailed = 6023,
        /// <summary>
        /// Denotes that the id token provided is expired
        /// </summary>
        IdTokenExpired = 6024,

        //GetResources error codes
        /// <summary>
        /// Denotes generic GetResources error
        /// </summary>
        GetResourceServerFailure = 7000,

        /// <summary>
        ///Denotes that the broker GetResource didn't find a resource with that resource id
        /// </summary>
        GetResourceNoResourceFound = 7001,

        /// <summary>
        /// Denotes that the resource is now terminated
        /// </summary>
        GetResourceTerminatedError = 7002,

        /// <summary>
        /// Denotes that the vm is unavaiable currently
        /// </summary>
        GetResourceUnavailableError = 7003,

        /// <summary>
        /// Denotes that the resource health is not healthy
        /// </summary>
        GetResourceUnhealthyError = 7004,

        /// <summary>
        /// Denotes that the resource health is admin maintenance
        /// </summary>
        GetResourceAdminMaintenanceError = 7005,

        /// <summary>
        /// Denotes that the resource health is maintenance
        /// </summary>
        GetResourceMaintenanceError = 7006,

        /// <summary>
        /// Denotes that the resource health is imaging
        /// </summary>
        GetResourceImagingError = 7007,

        /// <summary>
        /// Denotes that the resource is stopped
        /// </summary>
        WorkspaceStopped = 7008,

        /// <summary>
        /// Denotes that the resource could not be restored
        /// </summary>
        WorkspaceRestoreFailed = 7009,

        /// <summary>
        /// Denotes that the resource is suspended by the administrator
        /// </summary>
        AdminSuspendedSession = 7010,

        /// <summary>
        /// Denotes that the resource is being terminated
        /// </summary>
        TerminatingSession = 7011,

        /// <summary>
        /// Denotes that the resource is rebooting at the user's request
        /// </summary>
        UserInitiatedRebootInProgress = 7012,

        /// <summary>
        /// Denotes a generic backend error of a single resource
        /// </summary>
        GenericBackendSingleResourceError = 7013,

        //AllocateResource error codes
        /// <summary>
        /// Denotes generic AllocateResource error
        /// </summary>
        AllocateResourceServerFailure = 8000,

        /// <summary>
        ///Denotes that the broker can not allocate resource in given timeout
        /// </summary>
        AllocateResourceTimeOut = 8001,

        /// <summary>
        /// Denotes that the protocol does not exist on host
        /// </summary>
        AllocateResourceHostVersionMismatched = 8002,

        /// <summary>
        /// Denotes that the broker can not find any applicable resource slots
        /// </summary>
        AllocateResourceNoTargets = 8003,

        /// <summary>
        /// Denotes that the broker encounters some unexpected issues when handling this request
        /// </summary>
        AllocateResourceUnknown = 8004,

        /// <summary>
        /// Denotes that the broker can not allocate resource because the resource state is invalid
        /// </summary>
        AllocateResourceInvalidState = 8005,

        /// <summary>
        /// Denotes that the broker can not allocate resource due to the invalid parameters
        /// </summary>
        AllocateResourceInvalidArgument = 8006,

        /// <summary>
        /// Denotes that the protocol does not support by the client version
        /// </summary>
        AllocateResourceOldClientVersion = 8007,

        /// <summary>
        /// Denotes that the protocol does not support by the workspace image version
        /// </summary>
        AllocateResourceOldHostVersion = 8008,

        /// <summary>
        /// Denotes that the end user need re-login with fallback login page because of a change of register code
        /// </summary>
        AllocateResourceFallbackLoginRequired = 8009,

        /// <summary>
        /// Denotes that the pool does not have enough capacity to be allocated by this user
        /// </summary>
        AllocateResourcePoolInsufficientCapacityFailure = 8010,

        /// <summary>
        /// Denotes that the pool session cleanup is in progress
        /// </summary>
        AllocateResourcePoolSessionCleanupInprogressFailure = 8011,

        /// <summary>
        /// Denotes that the client version is deprecated
        /// </summary>
        DeprecatedClientVersion = 8012,

        /// <summary>
        /// Denotes PerformResourceAction (Reboot, Rebuild, Terminate, ModifyRunningMode) is failed 
        /// </summary>
        PerformResourceActionServerFailure = 8100,

        /// <summary>
        /// Denotes that a mandatory field is missing in the request/response from web service
        /// </summary>
        MissingData = 9000,

        /// <summary>
        /// use it for your custom errors after increasing ErrorCode enum and errorCode message
        /// </summary>
        CustomCode = 100000
    }
}
