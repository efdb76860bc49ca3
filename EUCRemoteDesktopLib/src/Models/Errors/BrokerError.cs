/*
 * Immutable error record with a type, a code and a message; the constructor takes them in the
 * order code, message, type.
 */
namespace EUCRemoteDesktopLib.Models.Errors
{
    public class BrokerError
    {
        public string Type { get; }
        public string Code { get; }
        public string Message { get; }

        public BrokerError(string errorCode, string message, string type)
        {
            Code = errorCode;
            Message = message;
            Type = type;
        }
    }
}
