namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

using Amazon.CalmeNix;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

using ILogger = Amazon.CalmeNix.ILogger;

/// <summary>
/// Swaps the window's single content view, running the view model lifecycle in a fixed order on the
/// UI thread.
/// </summary>
public class NavigationService : INavigationService {
    private readonly INavigationWindow _navigationWindow;
    private readonly ViewModelViewMappings _mappings;
    private readonly ILogger _logger;

    public NavigationService(INavigationWindow navigationWindow, ViewModelViewMappings mappings,
        ILogger logger) {
        ThrowIf.Argument.IsNull(navigationWindow, nameof(navigationWindow));
        ThrowIf.Argument.IsNull(mappings, nameof(mappings));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        this._navigationWindow = navigationWindow;
        this._mappings = mappings;
        this._logger = logger;
    }

    private NavigationViewModelBase? _currentViewModel;

    // Runs queued navigations one at a time, in the order they were requested.
    private readonly SemaphoreSlim _navigationGate = new SemaphoreSlim(1, 1);

    public void NavigateTo(NavigationViewModelBase viewModel, Dictionary<string, object>? parameters = null, Action<NavigationViewModelBase>? onNavigated = null) {
        ThrowIf.Argument.IsNull(viewModel, nameof(viewModel));

        // Work is queued, so NavigateTo returns before the navigation happens, and failures appear
        // only in the log, never to the caller.
        _ = this._navigationWindow.Dispatcher.InvokeAsync(async () => {
            await this._navigationGate.WaitAsync().ConfigureAwait(true);
            try {
                var outgoingViewModel = this._currentViewModel;
                var navParams = parameters ?? new Dictionary<string, object>();

                // 1) Run the outgoing view model's FROM lifecycle to completion before
                //    admitting the new view to the UI thread. Done up front (instead of as
                //    a fire-and-forget part of the TO follow-up) so no onNavigated callbacks
                //    or TO work can run against a partially-torn-down old view.
                if (outgoingViewModel != null) {
                    await outgoingViewModel.OnNavigatedFrom().ConfigureAwait(true);
                }

                // Throws for a view model with no registered view; the catch below logs it and the
                // window keeps its previous content.
                var viewType = this._mappings.GetViewType(viewModel.GetType());
                var view = CreateView(viewType, viewModel);

                // 2) Let the caller pre-wire anything that must be in place BEFORE the view
                //    is admitted to the UI thread.
                onNavigated?.Invoke(viewModel);

                // 3) Run OnNavigatedTo before the view becomes the window's content.
                await viewModel.OnNavigatedTo(navParams).ConfigureAwait(true);

                // Recorded only after OnNavigatedTo succeeds, so a failed navigation leaves the
                // old view model as current and it will get OnNavigatedFrom again next time.
                this._currentViewModel = viewModel;

                // 4) Publish the new view as the window's visual content last.
                this._navigationWindow.NavigateTo(view);
            } catch (Exception ex) {
                this._logger.Error("Navigation failed: {ErrorMessage}", ex.Message);
                this._logger.Debug("Navigation exception details: {Exception}", ex);
            } finally {
                this._navigationGate.Release();
            }
        });
    }

    private static UserControl CreateView(Type viewType, NavigationViewModelBase viewModel) {
        // The view needs a public parameterless constructor; the view model is attached only
        // through DataContext.
        var instance = Activator.CreateInstance(viewType) as UserControl
            ?? throw new InvalidOperationException($"View type {viewType.Name} is not a UserControl.");
        instance.DataContext = viewModel;
        return instance;
    }
}
