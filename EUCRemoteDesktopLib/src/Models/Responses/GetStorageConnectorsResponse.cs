/*
 * Holds the storage connectors returned by the service, each with a type, an association status
 * and its domains. Each domain carries a name and OAuth initiate and complete URLs.
 */
using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetStorageConnectorsResponse : ResponseBase
    {
        public GetStorageConnectorsResponse() { }
        public GetStorageConnectorsResponse(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }
        public List<StorageConnector> StorageConnectors { get; set; } = new List<StorageConnector>();
    }

    public class StorageConnector
    {
        public StorageConnectorType StorageConnectorType;
        /// <summary>
        /// This is a public field with no initializer, so it is null unless populated.
        /// </summary>
        public List<Domain> Domains;
        public AssociationStatus AssociationStatus;
    }

    public class Domain
    {
        public string Name;
        public string OAuthInitiateUrl;
        public string OAuthCompleteUrl;
    }

}
