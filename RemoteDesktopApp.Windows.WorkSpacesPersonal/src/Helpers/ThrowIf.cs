/*
 * Guard helpers that throw standard argument exceptions when a check fails. The parameter name
 * comes from the caller's argument expression through CallerArgumentExpression, so callers pass
 * only the value. IsNull returns its argument, which lets it sit inline in an assignment.
 */
using System;
using System.Runtime.CompilerServices;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers
{
    internal static class ThrowIf
    {
        public static class Argument
        {
            /// <summary>
            /// T is unconstrained, so for a non-nullable value type the null comparison is always
            /// false and the value comes back unchanged.
            /// </summary>
            public static T IsNull<T>(T? argument, [CallerArgumentExpression(nameof(argument))] string argumentName = "", string? message = null)
            {
                if (argument == null)
                {
                    throw message != null
                        ? new ArgumentNullException(argumentName, message)
                        : new ArgumentNullException(argumentName);
                }

                return argument;
            }

            public static void IsNullOrWhitespace(string? argument, [CallerArgumentExpression(nameof(argument))] string argumentName = "", string? message = null)
            {
                // Null throws ArgumentNullException without the custom message; only the
                // whitespace case uses it.
                if (argument == null)
                {
                    throw new ArgumentNullException(argumentName);
                }

                // Empty and all-whitespace strings throw ArgumentException.
                if (string.IsNullOrWhiteSpace(argument))
                {
                    // With no message, the text is built from the captured name, so an argument
                    // written as code gives "code is null or whitespace".
                    throw new ArgumentException(message ?? argumentName + " is null or whitespace", argumentName);
                }
            }

            /// <summary>
            /// Throws when the statement is false, with no parameter name.
            /// </summary>
            public static void IsFalse(bool statement, string message)
            {
                if (!statement)
                {
                    throw new ArgumentException(message);
                }
            }
        }
    }
}
