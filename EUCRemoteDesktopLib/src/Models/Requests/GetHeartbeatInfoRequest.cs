/*
 * Heartbeat info request that needs the broker session context on top of the base request fields.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.WsBroker;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetHeartbeatInfoRequest : RequestBase
    {
        /// <summary>
        /// Session credentials from GetResources. Required.
        /// </summary>
        public BrokerAuthenticationContext SessionContext { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            // Only a null context is rejected; the fields inside it are not checked here.
            ThrowIf.Argument.IsNull(SessionContext, nameof(SessionContext));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // Logs the context's session ID under the key SessionId, or "(null)" when the context
            // or the ID is missing.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { "SessionId", SessionContext?.SessionId ?? "(null)" }
            };
        }
    }
}
