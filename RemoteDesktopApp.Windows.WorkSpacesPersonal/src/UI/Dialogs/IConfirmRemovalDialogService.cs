using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

/// <summary>
/// Asks for confirmation before a saved registration is removed.
/// </summary>
public interface IConfirmRemovalDialogService
{
    /// <summary>
    /// Shows the removal confirmation for the given saved registration.
    /// Returns true if the user confirmed the removal.
    /// </summary>
    bool ConfirmDelete(RegistrationCodePersistenceEntity entity);
}
