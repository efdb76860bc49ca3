using System;
using System.Windows;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// The feedback survey window: hosts <see cref="FeedbackPopupViewModel"/>'s form.
/// </summary>
public partial class FeedbackPopupWindow : Window
{
    private bool _centerOnOwner;

    public FeedbackPopupWindow(FeedbackPopupViewModel viewModel)
    {
        ThrowIf.Argument.IsNull(viewModel, nameof(viewModel));

        InitializeComponent();
        DataContext = viewModel;

        // The form loads after the window opens and changes its height, so the window is
        // re-centred on its owner while that is asked for.
        SizeChanged += (_, _) => CenterOnOwner();
        // The view model listens to the localization manager; releasing it on close drops that
        // subscription.
        Closed += (_, _) => viewModel.Dispose();
    }

    /// <summary>
    /// Keeps the window centred on its <see cref="Window.Owner"/>, on open and as its size changes.
    /// </summary>
    public void EnableCenterOnOwner()
    {
        _centerOnOwner = true;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    private void CenterOnOwner()
    {
        if (!_centerOnOwner || Owner is not { } owner || !IsLoaded)
            return;

        Left = owner.Left + (owner.ActualWidth - ActualWidth) / 2;
        Top = owner.Top + (owner.ActualHeight - ActualHeight) / 2;
    }
}
