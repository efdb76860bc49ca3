/*
 * Carries the input for an authentication call, the chosen method's details and the broker session
 * context. Validate runs the base checks, then rejects a null in either. GetLogParams adds session
 * id, auth provider, method type and auth type to the base log fields.
 */
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class AuthenticateRequest : RequestBase
    {
        public BaseAuthenticationDetails AuthenticationDetails { get; set; }
        public BrokerAuthenticationContext SessionContext { get; set; }

        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNull(AuthenticationDetails, nameof(AuthenticationDetails));
            ThrowIf.Argument.IsNull(SessionContext, nameof(SessionContext));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // The null-conditional reads let logging work even when Validate has not run, so each
            // missing value is logged as "(null)".
            return new Dictionary<string, string>(base.GetLogParams())
            {

                { nameof(SessionContext.SessionId), SessionContext?.SessionId ?? "(null)" },
                { nameof(SessionContext.AuthProvider), SessionContext?.AuthProvider ?? "(null)" },
                { nameof(AuthenticationDetails.MethodType), AuthenticationDetails?.MethodType ?? "(null)" },
                { nameof(AuthenticationDetails.AuthType), AuthenticationDetails?.AuthType ?? "(null)" }
            };
        }
    }
}
