/*
 * Request for a user pool client, identified by a Ref value that must not be blank.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetUserPoolClientRequest : RequestBase
    {
        public string Ref { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(Ref, nameof(Ref));
        }
    }
}
