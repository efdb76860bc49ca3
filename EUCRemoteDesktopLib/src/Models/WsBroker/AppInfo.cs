using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Models.WsBroker
{
    /// <summary>
    /// Defines the standardized login authentication types supported by the EUC system.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum LoginType
    {
        /// <summary>
        /// No authentication required.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "NONE")]
        None = 0,

        /// <summary>
        /// Username and password authentication.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "USERPASS")]
        Username = 1,

        /// <summary>
        /// Smart card authentication.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "SMARTCARD")]
        SmartCard = 2,

        /// <summary>
        /// Seamless authentication.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "SEAMLESS")]
        Seamless = 3,

        /// <summary>
        /// Token-based authentication.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "TOKEN")]
        Token = 4,

        /// <summary>
        /// ProxyAuthBlob authentication.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "PROXYAUTHBLOB")]
        ProxyAuthBlob = 5
    }

    /// <summary>
    /// Defines the type of DCV resource.
    /// </summary>
    public enum DcvResourceType
    {
        /// <summary>
        /// Define the DCV resource type as class WORKSPACE
        /// </summary>
        WORKSPACE = 0,
        /// <summary>
        /// Define the DCV resource type as class WORKSPACE_POOL
        /// </summary>
        WORKSPACE_POOL = 1,

        /// <summary>
        /// Define the DCV resource type as class AppStream
        /// </summary>
        AppStream = 2,

        /// <summary>
        /// Define the DCV resource type as class DCVExternal
        /// </summary>
        DCV_PublicExternal = 3,

        /// <summary>
        /// Placeholder until the resource type is detected; not tied to a class like the other
        /// members. Its value 4 is part of the contract, so reordering or inserting members would
        /// shift it and break stored or serialized numeric values, since this enum carries no
        /// string converter.
        /// </summary>
        PendingAutoDetect = 4,
    }
}
