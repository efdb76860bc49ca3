/*
 * Carries one ProxyValidationReason per check. Only Valid counts as valid, so Empty input is a
 * separate result that callers can tell apart from a malformed value.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Outcome of a proxy address or port validation.
/// </summary>
public readonly record struct ProxyValidationResult(ProxyValidationReason Reason)
{
    public static ProxyValidationResult Ok { get; } = new(ProxyValidationReason.Valid);

    public static ProxyValidationResult Empty { get; } = new(ProxyValidationReason.Empty);

    public bool IsValid => Reason == ProxyValidationReason.Valid;

    public static ProxyValidationResult Fail(ProxyValidationReason r) => new(r);
}
