/*
 * Argument guards that throw before any work starts: a null object or a null, empty or whitespace
 * string gives ArgumentNullException, and a false statement gives ArgumentException with the given
 * message.
 */
namespace EUCRemoteDesktopLib.Internal.Utils;

/// <summary>
/// A utility class for validating arguments and raising exceptions if certain conditions are not met.
/// </summary>
internal static class ThrowIf
{
    public static class Argument
    {
        /// <summary>
        /// When no message is passed, the exception's message is the literal "Default".
        /// </summary>
        public static void IsNull(object argument, string argumentName, string message = "Default")
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName, message);
            }
        }

        public static void IsNullOrWhitespace(string argument, string argumentName, string message = "Default")
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentNullException(argumentName, $"{argumentName} is null or whitespace");
            }
        }

        public static void IsFalse(bool statement, string message)
        {
            if (!statement)
            {
                throw new ArgumentException(message);
            }
        }
    }
}
