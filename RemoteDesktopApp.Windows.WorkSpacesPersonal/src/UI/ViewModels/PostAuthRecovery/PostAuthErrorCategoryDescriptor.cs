/*
 * Maps each workflow error category to the resource keys for an error page's title, its message
 * and up to two buttons, plus the recovery kind that each button triggers. The record holds one
 * such bundle. The static class builds a fixed dictionary of these bundles once, when the class is
 * initialized, and For looks a category up in it. Callers localize the keys themselves, and each
 * PostAuthRecoveryKind can go to the recovery-action resolver, which returns the action to
 * execute. Categories with no row fall back to the Generic entry, so For never returns null.
 */
using System.Collections.Generic;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Resource-key and action-verb bundle for a single
/// <see cref="WorkflowErrorCategory"/>. It carries resource keys and
/// <see cref="PostAuthRecoveryKind"/> verbs only — no user-visible language
/// of its own.
/// </summary>
public sealed record PostAuthErrorCategoryDescriptor(
    string TitleKey,
    string MessageKey,
    string PrimaryButtonKey,
    PostAuthRecoveryKind PrimaryAction,
    string? SecondaryButtonKey,
    PostAuthRecoveryKind SecondaryAction);

/// <summary>
/// Static lookup from <see cref="WorkflowErrorCategory"/> to the bundled
/// <see cref="PostAuthErrorCategoryDescriptor"/>. Only reads verbs / resource
/// keys — no localized text, no UI state, no service references.
/// </summary>
public static class PostAuthErrorCategoryDescriptors
{
    /// <summary>
    /// A category with no second button pairs a null SecondaryButtonKey with
    /// PostAuthRecoveryKind.None, so resolving its secondary verb yields the resolver's no-op
    /// action. InvalidRegistrationCode has no primary verb either: it pairs string.Empty with None.
    /// The same key can stand for different wording per row but share a verb. For example,
    /// POST_AUTH_ERROR_TRY_AGAIN maps to BackToSignIn for UnresponsiveWorkspace,
    /// SignInPageLoadFailed, PlatformNotAuthorized and ServiceUnavailable. UnsupportedProtocol and
    /// WorkspacePoolNotSupported both pair ReturnToClassic with a BackToSignIn secondary. The
    /// Generic row must stay, because For indexes it directly as the fallback.
    /// </summary>
    private static readonly IReadOnlyDictionary<WorkflowErrorCategory, PostAuthErrorCategoryDescriptor> _table =
        new Dictionary<WorkflowErrorCategory, PostAuthErrorCategoryDescriptor>
        {
            [WorkflowErrorCategory.UnsupportedProtocol] = new(
                "POST_AUTH_ERROR_UNSUPPORTED_PROTOCOL_TITLE",
                "POST_AUTH_ERROR_UNSUPPORTED_PROTOCOL_MESSAGE",
                "POST_AUTH_ERROR_RETURN_TO_CLASSIC",
                PostAuthRecoveryKind.ReturnToClassic,
                "POST_AUTH_ERROR_TRY_DIFFERENT_DCV",
                PostAuthRecoveryKind.BackToSignIn),
            [WorkflowErrorCategory.UnresponsiveWorkspace] = new(
                "POST_AUTH_ERROR_UNRESPONSIVE_TITLE",
                "POST_AUTH_ERROR_UNRESPONSIVE_MESSAGE",
                "POST_AUTH_ERROR_TRY_AGAIN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.SignInPageLoadFailed] = new(
                "POST_AUTH_ERROR_SIGNIN_LOAD_TITLE",
                "POST_AUTH_ERROR_SIGNIN_LOAD_MESSAGE",
                "POST_AUTH_ERROR_TRY_AGAIN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.Connectivity] = new(
                "POST_AUTH_ERROR_CONNECTIVITY_TITLE",
                "POST_AUTH_ERROR_CONNECTIVITY_MESSAGE",
                "POST_AUTH_ERROR_OPEN_CONNECTION_SETTINGS",
                PostAuthRecoveryKind.OpenConnectionSettings,
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn),
            [WorkflowErrorCategory.PlatformNotAuthorized] = new(
                "POST_AUTH_ERROR_PLATFORM_NOT_AUTHORIZED_TITLE",
                "POST_AUTH_ERROR_PLATFORM_NOT_AUTHORIZED_MESSAGE",
                "POST_AUTH_ERROR_TRY_AGAIN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.InvalidRegistrationCode] = new(
                "POST_AUTH_ERROR_INVALID_REGCODE_TITLE",
                "POST_AUTH_ERROR_INVALID_REGCODE_MESSAGE",
                string.Empty,
                PostAuthRecoveryKind.None,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.AuthenticationFailed] = new(
                "POST_AUTH_ERROR_AUTH_FAILED_TITLE",
                "POST_AUTH_ERROR_AUTH_FAILED_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.AuthorizationFailed] = new(
                "POST_AUTH_ERROR_AUTHORIZATION_FAILED_TITLE",
                "POST_AUTH_ERROR_AUTHORIZATION_FAILED_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.WorkspaceUnavailable] = new(
                "POST_AUTH_ERROR_WORKSPACE_UNAVAILABLE_TITLE",
                "POST_AUTH_ERROR_WORKSPACE_UNAVAILABLE_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.WorkspaceMaintenance] = new(
                "POST_AUTH_ERROR_MAINTENANCE_TITLE",
                "POST_AUTH_ERROR_MAINTENANCE_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.VersionMismatch] = new(
                "POST_AUTH_ERROR_VERSION_MISMATCH_TITLE",
                "POST_AUTH_ERROR_VERSION_MISMATCH_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.ServiceUnavailable] = new(
                "POST_AUTH_ERROR_SERVICE_UNAVAILABLE_TITLE",
                "POST_AUTH_ERROR_SERVICE_UNAVAILABLE_MESSAGE",
                "POST_AUTH_ERROR_TRY_AGAIN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
            [WorkflowErrorCategory.WorkspacePoolNotSupported] = new(
                "POST_AUTH_ERROR_POOL_NOT_SUPPORTED_TITLE",
                "POST_AUTH_ERROR_POOL_NOT_SUPPORTED_MESSAGE",
                "POST_AUTH_ERROR_RETURN_TO_CLASSIC",
                PostAuthRecoveryKind.ReturnToClassic,
                "POST_AUTH_ERROR_TRY_DIFFERENT_DCV",
                PostAuthRecoveryKind.BackToSignIn),
            [WorkflowErrorCategory.Generic] = new(
                "POST_AUTH_ERROR_GENERIC_TITLE",
                "POST_AUTH_ERROR_GENERIC_MESSAGE",
                "POST_AUTH_ERROR_BACK_TO_SIGN_IN",
                PostAuthRecoveryKind.BackToSignIn,
                null,
                PostAuthRecoveryKind.None),
        };

    /// <summary>
    /// Resolve the descriptor for <paramref name="category"/>. Falls back to
    /// <see cref="WorkflowErrorCategory.Generic"/> for unmapped categories.
    /// </summary>
    public static PostAuthErrorCategoryDescriptor For(WorkflowErrorCategory category)
    {
        // TryGetValue keeps an enum value that has no row here from throwing. For example, such a
        // category returns the Generic descriptor, whose primary verb is BackToSignIn. The
        // fallback indexer throws KeyNotFoundException only if the Generic row is removed from the
        // table.
        return _table.TryGetValue(category, out var descriptor)
            ? descriptor
            : _table[WorkflowErrorCategory.Generic];
    }
}
