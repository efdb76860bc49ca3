/*
 * Immutable view model for the removal dialog, filled once by ForDelete from a stored registration
 * entity and localized strings. The label and region are chosen by fallback chains so the bound
 * text has a value even when the entity lacks a description or organization name. The init-only
 * properties cannot change after construction, so the dialog shows a snapshot of the entity.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

public class ConfirmRemovalDialogViewModel
{
    public string Title { get; init; } = string.Empty;
    public string PrimaryButtonText { get; init; } = string.Empty;
    public string CancelButtonText { get; init; } = string.Empty;
    public string WorkspaceName { get; init; } = string.Empty;
    public string RegistrationCode { get; init; } = string.Empty;
    public string RegionDisplay { get; init; } = string.Empty;
    /// <summary>
    /// Registration-code color token.
    /// </summary>
    public string IconColor { get; init; } = string.Empty;

    public static ConfirmRemovalDialogViewModel ForDelete(RegistrationCodePersistenceEntity entity, ILocalizationManager localization)
    {
        ThrowIf.Argument.IsNull(entity, nameof(entity));
        ThrowIf.Argument.IsNull(localization, nameof(localization));

        return new ConfirmRemovalDialogViewModel
        {
            Title = localization.GetString("CONFIRM_REMOVE_TITLE"),
            PrimaryButtonText = localization.GetString("CONFIRM_REMOVE_PRIMARY_BUTTON"),
            CancelButtonText = localization.GetString("CONFIRM_REMOVAL_CANCEL_BUTTON"),
            WorkspaceName = ResolveDisplayName(entity),
            RegistrationCode = entity.RegistrationCode,
            RegionDisplay = ResolveRegion(entity),
            IconColor = entity.Color
        };
    }

    /// <summary>
    /// CustomDescription first, then OrgName, then the registration code itself.
    /// </summary>
    private static string ResolveDisplayName(RegistrationCodePersistenceEntity entity)
    {
        // IsNullOrWhiteSpace means a description of only spaces is skipped and the organization
        // name is tried next.
        if (!string.IsNullOrWhiteSpace(entity.CustomDescription))
        {
            return entity.CustomDescription;
        }

        if (!string.IsNullOrWhiteSpace(entity.OrgName))
        {
            return entity.OrgName;
        }

        // Last resort: with no usable description or organization name, the code itself labels the
        // workspace.
        return entity.RegistrationCode;
    }

    private static string ResolveRegion(RegistrationCodePersistenceEntity entity)
    {
        // Prefers the display region derived from the code; if the parser returns null, it falls
        // back to the region key, then to an empty string so the bound text is not null.
        return RegistrationCodeParser.DeriveDisplayRegion(entity.RegistrationCode)
            ?? RegistrationCodeParser.GetRegionKey(entity.RegistrationCode)
            ?? string.Empty;
    }
}
