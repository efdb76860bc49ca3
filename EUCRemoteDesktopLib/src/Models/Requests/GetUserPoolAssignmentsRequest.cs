/*
 * User pool assignment request that either authenticates with an ID token or selects a stack, and
 * selecting a stack also needs cookies.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetUserPoolAssignmentsRequest : RequestBase
    {
        public string IdToken { get; set; } = null!;
        public string StackName { get; set; } = null!;
        public List<WebCookie> Cookies { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            // Fails only when both are blank; both may be set together.
            if (string.IsNullOrWhiteSpace(IdToken) && string.IsNullOrWhiteSpace(StackName))
            {
                throw new ValidationException("Either IdToken (for authentication) or StackName (for stack selection) must be provided.");
            }

            // Example: StackName "s" with a null or empty cookie list throws, even when IdToken is
            // also set.
            if (!string.IsNullOrWhiteSpace(StackName))
            {
                if (Cookies == null || Cookies.Count == 0)
                {
                    throw new ValidationException("Cookies from the initial authentication call are required when selecting a stack.");
                }
            }
        }
    }
}
