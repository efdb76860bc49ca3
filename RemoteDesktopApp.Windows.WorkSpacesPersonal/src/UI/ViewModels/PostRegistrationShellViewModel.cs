/*
 * Hosts the pages shown after registration inside a shell. ActiveContent holds the current child
 * view model, and the shell reads its chrome flags from that child through IShellContentMetadata,
 * falling back to visible. The constructor builds a ShellChromeViewModel and a
 * WorkspaceOverlayManager and passes their property changes on to this view model's computed
 * properties. Closing an overlay refreshes the chrome from the registration store.
 * NavigateToContent runs the lifecycle transition, swaps ActiveContent and disposes the outgoing
 * child later on the dispatcher, while OnNavigatedFrom shuts down the current child at once.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using System.Windows;
using System.Windows.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public partial class PostRegistrationShellViewModel : NavigationViewModelBase
{
    private readonly ILogger _logger;
    private readonly IMetricsSink? _metricsSink;

    /// <summary>
    /// Every change raises notifications for the three visibility properties that read it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShellChromeVisible))]
    [NotifyPropertyChangedFor(nameof(IsHeroRowVisible))]
    [NotifyPropertyChangedFor(nameof(IsChangeWorkspaceLinkRowVisible))]
    private object? _activeContent;

    [ObservableProperty]
    private bool _showSuccessBanner;

    /// <summary>
    /// True when the active content wants the standard shell chrome. Reads the
    /// <see cref="IShellContentMetadata.ShowHero"/> flag off the active content
    /// when it implements it, otherwise defaults to true.
    /// </summary>
    public bool IsShellChromeVisible
    {
        get
        {
            // A child that does not implement the metadata interface gets the full chrome. For
            // example, PostAuthErrorViewModel returns false here, so the chrome is hidden on that
            // page.
            if (ActiveContent is IShellContentMetadata meta)
            {
                return meta.ShowHero;
            }

            return true;
        }
    }

    /// <summary>
    /// True when the hero row should be visible — either because the standard shell
    /// chrome is showing, or because a custom logo is available.
    /// </summary>
    public bool IsHeroRowVisible => IsShellChromeVisible || Chrome.HasCustomLogo;

    /// <summary>
    /// True when the quick-nav footer should be visible. Reads <see cref="IShellContentMetadata.ShowChangeWorkspaceRow"/>
    /// separately from <see cref="IShellContentMetadata.ShowHero"/> so error screens can hide the brand chrome while
    /// keeping the change-workspace escape route visible.
    /// </summary>
    public bool IsChangeWorkspaceLinkRowVisible
    {
        get
        {
            // PostAuthErrorViewModel returns true here while its ShowHero is false, so the error
            // page hides the hero but keeps the change-workspace row.
            if (ActiveContent is IShellContentMetadata meta)
            {
                return meta.ShowChangeWorkspaceRow;
            }

            return true;
        }
    }

    public ShellChromeViewModel Chrome { get; }

    public WorkspaceOverlayManager OverlayManager { get; }

    /// <summary>
    /// Passes the overlay manager's value through; the constructor raises the matching
    /// notifications when the manager reports a change.
    /// </summary>
    public bool IsOverlayActive => OverlayManager.IsOverlayActive;

    public bool IsOverlayInactive => OverlayManager.IsOverlayInactive;

    public IRelayCommand OpenWorkspaceSelectorCommand { get; }


    /// <summary>
    /// Passes DateTime.Now as the clock; the internal overload lets a caller supply a different
    /// time source.
    /// </summary>
    public PostRegistrationShellViewModel(
        ILocalizationManager localization,
        ILogger logger,
        IRegistrationStore registrationStore,
        Func<IWorkspaceOverlayHost, string, bool, WorkspaceSelectorViewModel> createWorkspaceSelector,
        Func<IWorkspaceOverlayHost, AddWorkspaceViewModel> createAddWorkspace,
        IMetricsSink? metricsSink = null)
        : this(localization, logger, registrationStore, createWorkspaceSelector, createAddWorkspace, () => DateTime.Now, metricsSink)
    {
    }

    internal PostRegistrationShellViewModel(
        ILocalizationManager localization,
        ILogger logger,
        IRegistrationStore registrationStore,
        Func<IWorkspaceOverlayHost, string, bool, WorkspaceSelectorViewModel> createWorkspaceSelector,
        Func<IWorkspaceOverlayHost, AddWorkspaceViewModel> createAddWorkspace,
        Func<DateTime> clock,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
        ThrowIf.Argument.IsNull(createWorkspaceSelector, nameof(createWorkspaceSelector));
        ThrowIf.Argument.IsNull(createAddWorkspace, nameof(createAddWorkspace));
        ThrowIf.Argument.IsNull(clock, nameof(clock));

        _logger = logger;
        _metricsSink = metricsSink;
        // Created before the overlay manager and the event handlers, which all read Chrome.
        Chrome = new ShellChromeViewModel(registrationStore, localization, logger, clock);

        // The registration code is read through a lambda each time it is needed, so the selector
        // gets the current code rather than the one known at construction.
        OverlayManager = new WorkspaceOverlayManager(createWorkspaceSelector, createAddWorkspace, () => Chrome.RegistrationCode);
        OverlayManager.OverlayClosed += () => Chrome.RefreshStoreDerivedProperties();
        Chrome.PropertyChanged += (_, e) =>
        {
            // Only logo changes are relevant here; the other half of IsHeroRowVisible is covered
            // by the notification that ActiveContent raises.
            if (e.PropertyName is nameof(Chrome.HasCustomLogo) or nameof(Chrome.CustomLogoSource))
            {
                OnPropertyChanged(nameof(IsHeroRowVisible));
            }
        };
        OverlayManager.PropertyChanged += (_, e) =>
        {
            // Both properties are raised when either one changes, so the view never sees the pair
            // out of step.
            if (e.PropertyName is nameof(WorkspaceOverlayManager.IsOverlayActive) or nameof(WorkspaceOverlayManager.IsOverlayInactive))
            {
                OnPropertyChanged(nameof(IsOverlayActive));
                OnPropertyChanged(nameof(IsOverlayInactive));
            }
        };

        OpenWorkspaceSelectorCommand = new RelayCommand(OpenWorkspaceSelector);
    }

    public override Task OnNavigatedTo(Dictionary<string, object>? parameters)
    {
        Chrome.UpdateFromParameters(parameters);

    _logger.Info("[PostRegistrationShell] Navigated to shell, OrgName={OrgName}, RegCode={RegCode}",
        Chrome.OrgName, Chrome.RegistrationCode);
    return Task.CompletedTask;
    }

    public override async Task OnNavigatedFrom()
    {
        // The child runs its OnNavigatedFrom before it is disposed. ConfigureAwait(false) means
        // the disposal may run off the UI thread, and ActiveContent still refers to the disposed
        // child afterwards.
        if (ActiveContent is NavigationViewModelBase navBase)
        {
            await navBase.OnNavigatedFrom().ConfigureAwait(false);
        }

        if (ActiveContent is IDisposable disposable)
        {
            // A failure during disposal is logged and not thrown, so leaving the shell still
            // completes.
            try
            {
                disposable.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Warning("[PostRegistrationShell] Disposal of active content failed: {Error}", ex.Message);
            }
        }
    }

    public void UpdateChromeParameters(Dictionary<string, object> parameters)
    {
        // Unlike OnNavigatedTo, this method rejects null parameters.
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        Chrome.UpdateFromParameters(parameters);
    }

    public async Task NavigateToContent(NavigationViewModelBase childViewModel, Dictionary<string, object>? parameters)
    {
        ThrowIf.Argument.IsNull(childViewModel, nameof(childViewModel));

        // Capture the outgoing content before transitioning so we can dispose it once the outgoing
        // layer is no longer rendered. Deferring disposal to DispatcherPriority.Background lets the
        // outgoing content leave the visual tree first.
        var outgoingDisposable = ActiveContent as IDisposable;

        // Awaited before ActiveContent is replaced, so the visibility flags switch only after the
        // transition finishes. Content that is not a NavigationViewModelBase, including the empty
        // slot on the first navigation, is passed as null.
        await ViewModelLifecycle.TransitionAsync(ActiveContent as NavigationViewModelBase, childViewModel, parameters);
        ActiveContent = childViewModel;
        _logger.Info("[PostRegistrationShell] Content set to {ViewModelType}", childViewModel.GetType().Name);

        if (outgoingDisposable is not null)
        {
            // Background priority lets the outgoing view leave the visual tree before its view
            // model is disposed; when Application.Current is null, the ?. skips the call and the
            // outgoing content is not disposed.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                try
                {
                    outgoingDisposable.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warning("[PostRegistrationShell] Disposal of outgoing content failed: {Error}", ex.Message);
                }
            });
        }
    }

    private void OpenWorkspaceSelector()
    {
        // A click while an overlay is already open does nothing and records no metric.
        if (OverlayManager.IsOverlayActive)
        {
            return;
        }

        MenuClickMetrics.Emit(_metricsSink, "ManageLogin");
        // False marks this as opened by the user from the header, not for policy resolution.
        OverlayManager.ShowWorkspaceSelector(openedForPolicyResolution: false);
    }

}
