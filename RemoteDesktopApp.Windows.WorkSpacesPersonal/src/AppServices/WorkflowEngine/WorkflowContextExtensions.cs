/*
 * Read helpers over a workflow context that pull out the last error, the client customization
 * result's Windows branding and log-upload setting, and shell parameters from well-known keys.
 * Each helper treats a missing entry, an entry of the wrong type or blank text as absent. It then
 * returns null, or true for the log-upload flag, instead of throwing.
 */
using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Responses;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public static class WorkflowContextExtensions
{
    public static string ConsumeLastError(this IWorkflowContext context)
    {
        // A non-string value under LastError makes TryGet fail, so that value is left in place and
        // null is returned. A stored null is removed and returned as null.
        if (context.TryGet("LastError", out string ? value))
        {
            context.Remove("LastError");
            return value;
        }
        return null;
    }

    public static string GetBrandingLogoUrl(this IWorkflowContext context)
    {
        if (!context.TryGet("ClientCustomizationResult", out GetClientCustomizationResult ? result))
            return null;

        var url = result?.Branding?.DeviceTypeWindows?.LogoUrl;
        return string.IsNullOrWhiteSpace(url) ? null : url;
    }

    public static string GetBrandingForgotPasswordLink(this IWorkflowContext context)
    {
        if (!context.TryGet("ClientCustomizationResult", out GetClientCustomizationResult ? result))
            return null;

        var link = result?.Branding?.DeviceTypeWindows?.ForgotPasswordLink;
        return string.IsNullOrWhiteSpace(link) ? null : link;
    }

    public static Dictionary<string, string> GetBrandingLoginMessages(this IWorkflowContext context)
    {
        if (!context.TryGet("ClientCustomizationResult", out GetClientCustomizationResult ? result))
            return null;

        var messages = result?.Branding?.DeviceTypeWindows?.LoginMessage;
        if (messages == null || messages.Count == 0)
            return null;

        // Keeps only entries with non-blank text: {en: "Hi", fr: " "} becomes {en: "Hi"}. If
        // nothing survives, null is returned rather than an empty dictionary.
        var filtered = new Dictionary<string, string>(messages.Count);
        foreach (var kvp in messages)
        {
            if (!string.IsNullOrWhiteSpace(kvp.Value))
                filtered[kvp.Key] = kvp.Value;
        }

        return filtered.Count > 0 ? filtered : null;
    }

    public static bool ParseLogUploadAdminEnabled(this string value)
    {
        // Missing or blank text leaves log upload enabled, and so does any other value such as
        // "off" or "no".
        if (string.IsNullOrWhiteSpace(value))
            return true;
        // Only disable when the value is exactly "DISABLED" or "false" (case-insensitive).
        if (value.Equals("DISABLED", StringComparison.OrdinalIgnoreCase) || value.Equals("false", StringComparison.OrdinalIgnoreCase))
            return false;
        return true;
    }

    public static bool GetLogUploadAdminEnabled(this IWorkflowContext context)
    {
        // Without a customization result under its key, the flag defaults to enabled.
        if (!context.TryGet("ClientCustomizationResult", out GetClientCustomizationResult ? result))
            return true;

        return ParseLogUploadAdminEnabled(result?.Configuration?.LogUploadEnabled);
    }

    /// <summary>
    /// Only adds or overwrites keys whose values are present in the context. Entries the caller
    /// already placed stay untouched when the matching value is missing.
    /// </summary>
    public static void PopulateShellParameters(this IWorkflowContext context, Dictionary<string, object> parameters)
    {
        if (context.TryGet<string>("RegistrationCode", out var regCode))
            parameters["RegistrationCode"] = regCode;

        if (context.TryGet<GetAuthInfoResult>("GetAuthInfoResult", out var authInfo))
        {
            if (!string.IsNullOrWhiteSpace(authInfo?.OrgName))
                parameters["OrgName"] = authInfo.OrgName;
        }

        var logoUrl = context.GetBrandingLogoUrl();
        if (logoUrl != null)
            parameters["LogoUrl"] = logoUrl;

        var loginMessages = context.GetBrandingLoginMessages();
        if (loginMessages != null)
            parameters["LoginMessages"] = loginMessages;
    }
}
