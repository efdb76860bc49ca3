using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class AllocateResourceRequest : RequestBase
    {
        /// <summary>
        /// Identifier for the resource being allocated
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// Type of resource to be allocated
        /// </summary>
        public string ResourceType { get; set; }

        /// <summary>
        /// Protocol of resource to be allocated
        /// </summary>
        public Protocols Protocol { get; set; }



        /// <summary>
        /// OS Time on the device at the time of allocation
        /// </summary>
		public string Timezone { get; set; }

        /// <summary>
        /// For stateful auth (POOLS) this is a required field
        /// It is the authentication token generated when the client
        /// authenticated with the endpoint
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// AuthToken and Expiry are not included in the log parameters.
        /// </summary>
        public string AuthToken { get; set; }
        public string Expiry { get; set; }
        public string DeviceUUID { get; set; }

        public BrokerAuthenticationContext SessionContext { get; set; }

        /// <summary>
        /// A public field, invoked with an int progress value while allocation runs.
        /// </summary>
        public Action<int> NotifyProgressStatus;

        /// <summary>
        /// Only ResourceId is checked beyond the base checks; SessionId and SessionContext may be
        /// null.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(ResourceId, nameof(ResourceId));
        }
        public override Dictionary<string, string> GetLogParams()
        {
            // Nulls are written as "(null)" so every key is always present.
            return new Dictionary<string, string>(base.GetLogParams())
            {

                { nameof(SessionId), SessionId ?? "(null)" },
                { nameof(ResourceId), ResourceId ?? "(null)" },
                { nameof(ResourceType), ResourceType ?? "(null)" },

            };
        }
    }
}
