/*
 * Routes the app's screens onto one window. The registration screen is mounted directly through
 * the navigation service. Every later screen gets a fresh view model from its factory and is
 * placed as content inside a single shell view model, which is created lazily. Each Show method
 * first calls EnsureShellMounted, which checks on the UI thread that the window still shows the
 * cached shell and remounts a new one if it does not. The method then sets the success banner and
 * queues the content swap on the dispatcher. The cached shell reference is the only state kept
 * between calls, and NavigateToRegistration drops it so the next post-registration screen builds a
 * new shell.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;

using System.Collections.Generic;
using System.Threading;

using Amazon.CalmeNix;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

using ILogger = Amazon.CalmeNix.ILogger;

/// <summary>
/// Concrete implementation of <see cref="IWorkSpacesMainRouter"/> routing screens against a
/// shared <see cref="PostRegistrationShellViewModel"/> shell.
///
/// All post-registration content (WorkSpace layout, SSO, WebView, Connection
/// Progress, Post Auth Error, Disconnected, Workspace Switching) renders inside
/// the shell. Pre-registration (<see cref="RegistrationViewModel"/>) mounts
/// standalone; the shell is created on the first transition out of registration.
/// </summary>
public class WorkSpacesMainRouter : IWorkSpacesMainRouter {
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Used for its dispatcher and to read which view the window currently displays.
    /// </summary>
    private readonly INavigationWindow _navigationWindow;
    private readonly ILogger _logger;
    private readonly Func<RegistrationViewModel> _createRegistrationViewModel;
    private readonly Func<SsoAuthViewModel> _createSsoAuthViewModel;
    private readonly Func<WebViewAuthViewModel> _createWebViewAuthViewModel;
    private readonly Func<ConnectionProgressViewModel> _createConnectionProgressViewModel;
    private readonly Func<PostAuthErrorViewModel> _createPostAuthErrorViewModel;
    private readonly Func<DisconnectedViewModel> _createDisconnectedViewModel;
    private readonly Func<WorkspaceSwitchingViewModel> _createWorkspaceSwitchingViewModel;
    private readonly Func<PostRegistrationShellViewModel> _createShellViewModel;
    /// <summary>
    /// Null until the first post-registration screen, and again after TeardownShell or a detected
    /// displacement. The Show methods dereference it with ! because EnsureShellMounted has set it
    /// on the line before.
    /// </summary>
    private PostRegistrationShellViewModel? _shellViewModel;

    /// <summary>
    /// A factory is taken per screen so every navigation gets a new view model instance. Every
    /// argument is null-checked before any field is assigned.
    /// </summary>
    public WorkSpacesMainRouter(
        INavigationService navigationService,
        INavigationWindow navigationWindow,
        ILogger logger,
        Func<RegistrationViewModel> createRegistrationViewModel,
        Func<SsoAuthViewModel> createSsoAuthViewModel,
        Func<WebViewAuthViewModel> createWebViewAuthViewModel,
        Func<ConnectionProgressViewModel> createConnectionProgressViewModel,
        Func<PostAuthErrorViewModel> createPostAuthErrorViewModel,
        Func<DisconnectedViewModel> createDisconnectedViewModel,
        Func<WorkspaceSwitchingViewModel> createWorkspaceSwitchingViewModel,
        Func<PostRegistrationShellViewModel> createShellViewModel) {
        ThrowIf.Argument.IsNull(navigationService, nameof(navigationService));
        ThrowIf.Argument.IsNull(navigationWindow, nameof(navigationWindow));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(createRegistrationViewModel, nameof(createRegistrationViewModel));
        ThrowIf.Argument.IsNull(createSsoAuthViewModel, nameof(createSsoAuthViewModel));
        ThrowIf.Argument.IsNull(createWebViewAuthViewModel, nameof(createWebViewAuthViewModel));
        ThrowIf.Argument.IsNull(createConnectionProgressViewModel, nameof(createConnectionProgressViewModel));
        ThrowIf.Argument.IsNull(createPostAuthErrorViewModel, nameof(createPostAuthErrorViewModel));
        ThrowIf.Argument.IsNull(createDisconnectedViewModel, nameof(createDisconnectedViewModel));
        ThrowIf.Argument.IsNull(createWorkspaceSwitchingViewModel, nameof(createWorkspaceSwitchingViewModel));
        ThrowIf.Argument.IsNull(createShellViewModel, nameof(createShellViewModel));

        this._navigationService = navigationService;
        this._navigationWindow = navigationWindow;
        this._logger = logger;
        this._createRegistrationViewModel = createRegistrationViewModel;
        this._createSsoAuthViewModel = createSsoAuthViewModel;
        this._createWebViewAuthViewModel = createWebViewAuthViewModel;
        this._createConnectionProgressViewModel = createConnectionProgressViewModel;
        this._createPostAuthErrorViewModel = createPostAuthErrorViewModel;
        this._createDisconnectedViewModel = createDisconnectedViewModel;
        this._createWorkspaceSwitchingViewModel = createWorkspaceSwitchingViewModel;
        this._createShellViewModel = createShellViewModel;
    }

    public void NavigateToRegistration(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        // The shell is dropped before navigating so that the next post-registration call sees no
        // shell and mounts a new one, rather than reusing one whose view registration has
        // replaced.
        this.TeardownShell();
        RegistrationViewModel viewModel = this._createRegistrationViewModel();
        this._navigationService.NavigateTo(viewModel, parameters);
    }

    public void NavigateToWorkSpaceLayout(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        // Mounts the shell or refreshes its chrome only; no content view model is set, and the
        // banner flag is left unchanged.
        this.EnsureShellMounted(parameters);
    }

    public void ShowWebViewAuth(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        this.EnsureShellMounted(parameters);

        // The banner is shown only when PostSsoAuth holds the boxed bool true. A missing key,
        // false, or a value of another type, such as the string "true", hides it.
        if (parameters.TryGetValue("PostSsoAuth", out var postSso) && postSso is true) {
            this._shellViewModel!.ShowSuccessBanner = true;
        } else {
            this._shellViewModel!.ShowSuccessBanner = false;
        }

        WebViewAuthViewModel viewModel = this._createWebViewAuthViewModel();
        this.SetShellContent(viewModel, parameters);
    }

    public void ShowSsoAuth(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        this.EnsureShellMounted(parameters);
        // Every Show method except web view auth forces the banner off, so it survives only while
        // the web view auth screen directly follows an SSO step.
        this._shellViewModel!.ShowSuccessBanner = false;

        SsoAuthViewModel viewModel = this._createSsoAuthViewModel();
        this.SetShellContent(viewModel, parameters);
    }

    /// <summary>
    /// Takes an optional token source instead of a parameter dictionary. The token source is passed
    /// under the Cts key only when supplied; otherwise the progress view model receives an empty
    /// dictionary. The shell chrome is refreshed with an empty dictionary as well.
    /// </summary>
    public void ShowConnectionProgress(CancellationTokenSource? cts = null) {
        this.EnsureShellMounted(new Dictionary<string, object>());
        this._shellViewModel!.ShowSuccessBanner = false;

        ConnectionProgressViewModel viewModel = this._createConnectionProgressViewModel();
        var parameters = new Dictionary<string, object>();
        if (cts != null) {
            parameters["Cts"] = cts;
        }

        this.SetShellContent(viewModel, parameters);
    }

    /// <summary>
    /// Same shape as the other Show methods: mount or refresh the shell, clear the banner, then
    /// queue a fresh error view model with the caller's parameters.
    /// </summary>
    public void ShowPostAuthError(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        this.EnsureShellMounted(parameters);
        this._shellViewModel!.ShowSuccessBanner = false;

        PostAuthErrorViewModel viewModel = this._createPostAuthErrorViewModel();
        this.SetShellContent(viewModel, parameters);
    }

    public void ShowDisconnected(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        this.EnsureShellMounted(parameters);
        this._shellViewModel!.ShowSuccessBanner = false;

        // The parameters go both to the shell chrome, if the shell is still shown, and to the new
        // disconnected view model's OnNavigatedTo.
        DisconnectedViewModel viewModel = this._createDisconnectedViewModel();
        this.SetShellContent(viewModel, parameters);
    }

    public void ShowWorkspaceSwitching(Dictionary<string, object> parameters, CancellationToken ct) {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        this.EnsureShellMounted(parameters);
        this._shellViewModel!.ShowSuccessBanner = false;

        // A new switching view model is created on every call, so no state carries over from an
        // earlier switch attempt.
        WorkspaceSwitchingViewModel viewModel = this._createWorkspaceSwitchingViewModel();
        this.SetShellContent(viewModel, parameters);
    }

    /// <summary>
    /// Needs a mounted shell but, unlike the Show methods, never mounts one. With no shell it logs
    /// a warning and returns. The overlay call is queued on the dispatcher and is not awaited.
    /// </summary>
    public void ShowWorkspaceSelectorForPolicyResolution() {
        if (this._shellViewModel == null) {
            this._logger.Warning("[WorkSpacesMainRouter] ShowWorkspaceSelectorForPolicyResolution called with no shell mounted; skipping.");
            return;
        }

        this._navigationWindow.Dispatcher.InvokeAsync(() => {
            this._shellViewModel.OverlayManager.ShowWorkspaceSelector(openedForPolicyResolution: true);
        });
    }

    /// <summary>
    /// Returns as soon as the swap is queued, before the new view model's OnNavigatedTo runs.
    /// Exceptions from NavigateToContent are logged by message only and are not rethrown to the
    /// caller.
    /// </summary>
    private void SetShellContent(NavigationViewModelBase viewModel, Dictionary<string, object> parameters) {
        // Always dispatch to UI thread to maintain OnNavigatedTo → Show ordering.
        _ = this._navigationWindow.Dispatcher.InvokeAsync(async () => {
            try {
                await this._shellViewModel!.NavigateToContent(viewModel, parameters).ConfigureAwait(true);
            } catch (Exception ex) {
                this._logger.Error("[WorkSpacesMainRouter] Shell content navigation failed: {ErrorMessage}", ex.Message);
            }
        });
    }

    /// <summary>
    /// Mounts the post-registration shell on first call; on subsequent calls, refreshes
    /// chrome parameters only when the shell is currently mounted as the window's
    /// visual content. If the shell has been displaced from the window's visual
    /// content, a new shell is created and mounted instead, so the new content
    /// is not dispatched into a shell that is no longer shown.
    /// </summary>
    private void EnsureShellMounted(Dictionary<string, object> parameters) {
        // With a cached shell, the check runs synchronously through Dispatcher.Invoke. Invoke
        // blocks the caller until the lambda finishes, so shellDisplaced is set before it is read
        // below.
        if (this._shellViewModel != null) {
            bool shellDisplaced = false;
            this._navigationWindow.Dispatcher.Invoke(() => {
                var current = this._navigationWindow.CurrentContent;
                // The shell counts as shown only when the window content's DataContext is this
                // exact instance. For example, after NavigationService has swapped in the
                // registration view, the DataContext is a RegistrationViewModel, so the shell is
                // remounted.
                if (current == null || !ReferenceEquals(current.DataContext, this._shellViewModel)) {
                    this._logger.Warning("[WorkSpacesMainRouter] EnsureShellMounted — shell was displaced from visual tree (currentContent: {ContentType}), remounting", current?.GetType().Name ?? "<null>");
                    shellDisplaced = true;
                } else {
                    // Only a shell that is still shown gets the new parameters; a displaced one is
                    // discarded below without being updated.
                    this._shellViewModel.UpdateChromeParameters(parameters);
                }
            });

            if (!shellDisplaced) {
                return;
            }

            // Clears the stale reference so that execution falls through to build a replacement.
            this._shellViewModel = null;
        }

        this._logger.Info("[WorkSpacesMainRouter] EnsureShellMounted — mounting new shell");
        // NavigationService queues the mount on the dispatcher. It runs the outgoing view model's
        // OnNavigatedFrom, then this shell's OnNavigatedTo with the parameters, and only then
        // makes the shell's view the window content.
        this._shellViewModel = this._createShellViewModel();
        this._navigationService.NavigateTo(this._shellViewModel, parameters);
    }

    /// <summary>
    /// Only forgets the reference, and the shell's view stays on screen. Its OnNavigatedFrom runs
    /// later through NavigationService, which still tracks the shell as current when the
    /// registration view replaces it.
    /// </summary>
    private void TeardownShell() {
        this._shellViewModel = null;
    }
}
