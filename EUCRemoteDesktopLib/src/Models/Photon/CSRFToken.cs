/*
 * Holds a CSRF token name and value; Clone returns a new instance with the same strings and keeps
 * null for any field that is null.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class CSRFToken : ICloneable
    {
        public string TokenName { get; set; } = null!;
        public string TokenValue { get; set; } = null!;

        public object Clone()
        {
            return new CSRFToken()
            {
                TokenName = (string)this.TokenName?.Clone()!,
                TokenValue = (string)this.TokenValue?.Clone()!,
            };
        }
    }
}
