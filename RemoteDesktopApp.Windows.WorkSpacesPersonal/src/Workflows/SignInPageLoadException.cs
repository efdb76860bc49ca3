using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Thrown when the sign-in web page fails to load.
/// </summary>
public sealed class SignInPageLoadException : Exception
{
    /// <summary>
    /// The message is passed unchanged to the base exception and is the only detail this type
    /// carries.
    /// </summary>
    public SignInPageLoadException(string message) : base(message)
    {
    }
}
