/*
 * Asks the user to confirm removing a stored registration code. It builds the view model from the
 * entity and localized strings, opens the modal dialog and turns its nullable result into a bool.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

public class ConfirmRemovalDialogService : IConfirmRemovalDialogService
{
    private readonly ILocalizationManager _localization;

    public ConfirmRemovalDialogService(ILocalizationManager localization)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        _localization = localization;
    }

    /// <summary>
    /// Returns true when the user confirms removal, false otherwise.
    /// </summary>
    public bool ConfirmDelete(RegistrationCodePersistenceEntity entity)
    {
        ThrowIf.Argument.IsNull(entity, nameof(entity));

        var viewModel = ConfirmRemovalDialogViewModel.ForDelete(entity, _localization);
        // Owner ties the dialog to the main window; with no current application or main window,
        // Owner stays null and the dialog opens unowned.
        var dialog = new ConfirmRemovalDialog
        {
            DataContext = viewModel,
            Owner = System.Windows.Application.Current?.MainWindow
        };

        var result = dialog.ShowDialog();
        // A null result, such as a window closed without either button, counts as not confirmed.
        return result.GetValueOrDefault();
    }
}
