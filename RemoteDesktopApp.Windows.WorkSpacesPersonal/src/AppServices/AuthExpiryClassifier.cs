using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     Pure classifier helpers for detecting token expiry and auth failures.
/// </summary>
internal static class AuthExpiryClassifier
{
    /// <summary>
    ///     Default clock skew in milliseconds applied to token expiry checks and to the
    ///     auto-sign-out interval.
    /// </summary>
    public const long DefaultSkewMs = 60_000L;

    /// <summary>
    ///     Classifies a stored <paramref name="expirationTimestampMs" /> against an injected
    ///     <paramref name="nowMs" /> clock. Expired means <c>expiration + skew &lt; now</c>.
    ///     Missing timestamps (<c>&lt;= 0</c>) are treated as not-expired.
    /// </summary>
    public static bool IsTokenExpired(long expirationTimestampMs, long nowMs, long skewMs) =>
        expirationTimestampMs > 0 && expirationTimestampMs + skewMs < nowMs;

    /// <summary>
    ///     Two-arg overload using the default 60-second skew.
    /// </summary>
    public static bool IsTokenExpired(long expirationTimestampMs, long nowMs) =>
        IsTokenExpired(expirationTimestampMs, nowMs, DefaultSkewMs);

    /// <summary>
    ///     Convenience overload that uses the current system clock (UTC) and the default skew.
    /// </summary>
    public static bool IsTokenExpired(long expirationTimestampMs) =>
        IsTokenExpired(expirationTimestampMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), DefaultSkewMs);

    /// <summary>
    ///     Returns true for error codes that imply the bearer token is invalid or expired rather
    ///     than a transport, protocol, or service-side fault.
    /// </summary>
    public static bool IsAuthFailure(ErrorCode? code) => code switch
    {
        ErrorCode.AuthenticationTokenInvalid => true,
        ErrorCode.AuthUnauthorizedRequest => true,
        ErrorCode.GrabAuthorizationTokenFailed => true,
        ErrorCode.AuthTokenExpired => true,
        ErrorCode.IdTokenExpired => true,
        _ => false
    };

    /// <summary>
    ///     Computes the auto-sign-out interval for an incoming transition message.
    ///     Returns <c>null</c> when <paramref name="parameters" /> is null. When
    ///     <paramref name="isAuthExpired" /> is set, returns 1ms. Otherwise, when the parameters
    ///     carry a positive <c>AuthExpiryTimestampMs</c>, returns the remaining window
    ///     (expiry + skew - now, at least 1ms); else <c>null</c>.
    /// </summary>
    public static TimeSpan? ResolveAutoSignOutInterval(
        IReadOnlyDictionary<string, object> parameters,
        bool isAuthExpired,
        long nowMs)
    {
        // Null parameters mean no timer at all, even if isAuthExpired is true.
        if (parameters == null)
        {
            return null;
        }

        if (isAuthExpired)
        {
            // 1ms instead of zero so the sign-out still fires promptly through the normal timer
            // path.
            return TimeSpan.FromMilliseconds(1);
        }

        // Only a boxed long matches; an int or a string timestamp is ignored and yields null.
        if (parameters.TryGetValue("AuthExpiryTimestampMs", out var timestampObj) && timestampObj is long expiryMs && expiryMs > 0)
        {
            // Same skew as IsTokenExpired, so the timer fires at the point the token counts as
            // expired; e.g. expiry 100_000, now 130_000 gives 30_000 + 60_000 = 90_000ms.
            var remainingMs = expiryMs + DefaultSkewMs - nowMs;
            // Past expiries are clamped to 1ms so the interval is never zero or negative.
            return TimeSpan.FromMilliseconds(remainingMs <= 0 ? 1 : remainingMs);
        }

        return null;
    }
}
