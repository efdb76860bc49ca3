using System.Collections.Generic;
using EUCRemoteDesktopLib.Internal.Entities;

namespace EUCRemoteDesktopLib.Models.WsBroker
{
    /// <summary>
    /// Base authentication method that all other auth methods inherit from
    /// This is a structure passed from the WsBroker to this client that indicates
    /// an authentication method that should be attempted to authenticate a user
    /// </summary>
    public abstract class BaseAuthenticationMethod
    {

        /// <summary>
        /// A string representing the method to be used
        /// </summary>
        public abstract string Method { get; }
        /// <summary>
        /// A string representing the type of authentication it will be
        /// </summary>
        public abstract string AuthType { get; }

        /// <summary>
        /// The heirarchical priority of the authentication method as determined
        /// by the server. Higher priority methods will be tried first. If priority 
        /// is equal, the first encountered will be processed
        /// </summary>
        public abstract int Priority { get; }
    }

    /// <summary>
    /// Represents an authentication method in which the user is to attempt to populate
    /// using their normal username and password from the browser, or specifically using the
    /// WarpDrive endpoint if that is the workflow that is expected. 
    /// This method allows users to enter their own username and password, and cache and reuse
    /// it, as opposed to the SSO auth method which is a one-time login that can be refreshed 
    /// but no caching occurs on the client. Ideally this authentication method should be attempted
    /// after other methods have failed (hence its priority) as the user experience will be better for
    /// cached credentials
    /// </summary>
    public class WarpDriveAuthenticationMethod : BaseAuthenticationMethod
    {
        /// <summary>
        /// Sign-in page opened for the WarpDrive flow.
        /// </summary>
        public string Url { get; set; }
        public string Username { get; set; }
        public string AuthProvider { get; set; }

        public override string Method => "USER";
        public override string AuthType => "OAUTH";
        /// <summary>
        /// Under an ascending sort by Priority, as in GetAuthProvider, this sorts after SSO (3).
        /// </summary>
        public override int Priority => WsBrokerConstants.WarpDriveAuthenticationPriority;
        /// <summary>
        /// Defaults to true, so the entered username and password are captured unless this is
        /// turned off.
        /// </summary>
        public bool CaptureCreds { get; set; } = true;
    }

    /// <summary>
    /// Represents an authentication method where the client should open a browser for the InitiateURL field (RFC's)
    /// that will be used to authenticate to the remote system using SSO.
    /// Authentication method objects describe what steps the client should take to authenticate, and contains the following
    /// properties:
    /// initiateUrl – Where the client should go to authenticate
    /// state – Not used:
    /// Method – Whether this authentication method is for a user or a device.
    /// AuthType – The type of authentication method, either certificate, oauth or token depending on the 
    /// authentication mechanism used by the server
    /// </summary>
    public class SSOAuthenticationMethod : BaseAuthenticationMethod
    {
        public string Url { get; set; }
        public string State { get; set; }
        public string AuthProvider { get; set; }

        public override string Method => "USER";
        public override string AuthType => "OAUTH";
        /// <summary>
        /// Sorts ahead of WarpDrive (4) when methods are ordered by ascending Priority.
        /// </summary>
        public override int Priority => WsBrokerConstants.SSOAuthenticationPriority;
    }

    /// <summary>
    /// Represents an authentication method where the client should CSR signing using the local certificates for the device 
    /// that the broker provides, and the device is expected to have local certificates that it can use to authenticate devices.
    /// Authentication method objects describe what steps the client should take to authenticate, and contains the following 
    /// properties:
    /// Method – Whether this authentication method is for a user or a device.
    /// AuthType – The type of authentication method, either certificate, oauth or token depending on the authentication 
    /// mechanism used by the server
    /// certificates – A list of certificates that the broker believes have signed other endpoints. Each certificate can be 
    /// used as appropriate by the client to authenticate, typically by CSR signing
    /// nonce – A one time use value to authenticate, must be included in the authentication response
    /// </summary>
    public class DeviceAuthenticationMethod : BaseAuthenticationMethod
    {
        public string Nonce { get; set; }

        public override string Method => "DEVICE";
        public override string AuthType => "CERTIFICATE";
        /// <summary>
        /// Lowest value, so it comes first in any ascending Priority sort.
        /// </summary>
        public override int Priority => WsBrokerConstants.DeviceAuthenticationPriority;
        public List<string> Certificates { get; set; } = new List<string>();
    }

    /// <summary>
    /// Represents an authentication method where the client should attempt to refresh their authentication token
    /// Authentication method objects describe what steps the client should take to authenticate, and contains the following 
    /// properties:
    /// Method – Whether this authentication method is for a user or a device.
    /// AuthType – The type of authentication method, either certificate, oauth or token depending on the authentication 
    /// mechanism used by the server
    /// </summary>
    public class ReauthenticateAuthenticationMethod : BaseAuthenticationMethod
    {
        public override string Method => "REAUTHENTICATE";
        public override string AuthType => "TOKEN";
        /// <summary>
        /// Sorts between the user reconnect token (1) and SSO (3).
        /// </summary>
        public override int Priority => WsBrokerConstants.ReauthenticateAuthenticationPriority;
    }

    /// <summary>
    /// RFC 2.3 This is a user reconnect token. The local device is expected to have the user's existing token stored. 
    /// The authentication method object for this authentication request contains the following properties:
    /// Method
    /// Whether the authentication method is for a user or a device.
    /// AuthType
    /// The type of authentication supported, either certificate, oauth or token depending on the authentication 
    /// mechanism used by the server.
    /// </summary>
    public class ReconnectAuthenticationMethod : BaseAuthenticationMethod
    {
        /// <summary>
        /// This choice of naming to differentiate it from other Methods is admittedly weird
        /// For this class, it is used to distinguish between a reauthentication attempt using
        /// a token that was previously attained, i.e. this token may be expired (as the name suggests)
        /// Other classes have different methodologies for attaining tokens that are related, but
        /// may not be suitable for reauthentication
        /// </summary>
        public override string Method => "USER";
        /// <summary>
        /// Shares "USER" with SSO and WarpDrive, so only the concrete type or AuthType tells them
        /// apart.
        /// </summary>
        public override string AuthType => "TOKEN";
        /// <summary>
        /// Sorts after the device method (0) and before reauthenticate (2).
        /// </summary>
        public override int Priority => WsBrokerConstants.ReconnectAuthenticationPriority;
    }

    /// <summary>
    /// This authentication method is used to represent an authentication method that is not understood by the 
    /// client or my otherwise not be available for use
    /// </summary>
    public class UnknownAuthenticationMethod : BaseAuthenticationMethod
    {
        /// <summary>
        /// Holds a method the client cannot handle, keeping the raw JSON along with the method and
        /// auth type as given.
        /// </summary>
        public UnknownAuthenticationMethod(string json, string method, string authType)
        {
            Json = json;
            Method = method;
            AuthType = authType;
            // int.MaxValue puts it after every known method in an ascending Priority sort.
            Priority = int.MaxValue;
        }
        public string Json { get; }
        public override string Method { get; }
        public override string AuthType { get; }
        public override int Priority { get; }
    }
}
