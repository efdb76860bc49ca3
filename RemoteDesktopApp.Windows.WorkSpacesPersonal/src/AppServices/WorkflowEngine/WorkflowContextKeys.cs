/*
 * Gives the sign-in workflow steps one place to name their shared context entries. Each key takes
 * its string from WorkflowConstants, so a step that reads through either class reaches the same
 * entry.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

/// <summary>
/// Context keys the sign-in steps use; each has the value the other readers of the entry use.
/// </summary>
public static class WorkflowContextKeys
{
    /// <summary>
    /// These are const, so each value is compiled into the code that uses it. Changing a
    /// WorkflowConstants value needs those callers rebuilt to match.
    /// </summary>
    public const string SelectedAuthMethodKey = WorkflowConstants.ContextKeySelectedAuthMethod;
    public const string GetAuthInfoResultKey = WorkflowConstants.ContextKeyGetAuthInfoResult;
    public const string AuthPageRefreshRequestedKey = WorkflowConstants.ContextKeyAuthPageRefreshRequested;
    public const string LastError = WorkflowConstants.ContextKeyLastError;
    public const string LatestAuthDetailsKey = WorkflowConstants.ContextKeyLatestAuthDetails;
    public const string IsSsoSessionKey = WorkflowConstants.ContextKeyIsSsoSession;
    public const string RegistrationCodeKey = WorkflowConstants.ContextKeyRegistrationCode;
    public const string ContextKeySavedUserName = WorkflowConstants.ContextKeySavedUserName;
    public const string SmartCardAuthKey = WorkflowConstants.ContextKeySmartCardAuth;
}
