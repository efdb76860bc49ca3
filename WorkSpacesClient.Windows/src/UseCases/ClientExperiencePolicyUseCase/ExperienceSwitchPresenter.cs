using System.Collections.Generic;
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.ClientExperiencePolicyUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;

namespace WorkSpacesClient.Windows.UseCases.ClientExperiencePolicyUseCase
{
    /// <summary>
    /// Presenter for the experience-switch link shown in the remote connection toolbar.
    /// Subscribes to <see cref="IClientExperienceEvent"/> so re-resolutions refresh the link
    /// without the presenter needing to know the specific trigger.
    /// </summary>
    public sealed class ExperienceSwitchPresenter : IExperienceSwitchPresenter
    {
        private const string RunningExperience = "CLASSIC";
        private const string TryNewExperienceText = "Try New WorkSpaces";

        private readonly IClientExperienceEvent _event;
        private readonly IMenuRouter _menuRouter;
        private readonly IStateManager _stateManager;
        private readonly IMainThread _mainThread;
        private readonly MenuInteractor _menuInteractor;

        private bool _showLink;
        private string _linkText = TryNewExperienceText;
        private bool _policyPromptShown;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExperienceSwitchPresenter(
            IClientExperienceEvent experienceEvent,
            IMenuRouter menuRouter,
            IStateManager stateManager,
            IMainThread mainThread,
            MenuInteractor menuInteractor)
        {
            _event = experienceEvent;
            _menuRouter = menuRouter;
            _stateManager = stateManager;
            _mainThread = mainThread;
            _menuInteractor = menuInteractor;

            _event.Resolved += OnExperienceResolved;
            _stateManager.StateChanged += OnStateChanged;
        }

        public bool ShowExperienceLink
        {
            get => _showLink;
            private set
            {
                if (_showLink == value)
                {
                    return;
                }
                _showLink = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowExperienceLink)));
                // Surface the gate on the menu registry as well so the menu item's visibility follows it.
                _menuInteractor?.UpdateMenuVisibility(MenuIdentifier.SwitchUiContextMenu, value);
            }
        }

        public string ExperienceLinkText
        {
            get => _linkText;
            private set
            {
                if (_linkText == value)
                {
                    return;
                }
                _linkText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExperienceLinkText)));
            }
        }

        /// <summary>
        /// Resets the per-session policy-prompt dedupe flag so the next resolution
        /// can trigger a fresh policy prompt.
        /// </summary>
        public void ResetPolicyPromptDedupe()
        {
            _policyPromptShown = false;
        }

        public void OnUserClickedSwitch()
        {
            _menuRouter.NavigateToSwitchToNewUI(silentSwitch: false);
        }

        private void OnExperienceResolved(object sender, ExperienceResolutionResult result)
        {
            // Resolver events can fire on any thread; marshal the ShowExperienceLink +
            // ExperienceLinkText mutations to main so WPF property listeners observe a
            // consistent UI thread.
            if (result == null)
            {
                return;
            }

            _mainThread.ExecuteOnMainThread(() =>
            {
                RefreshLinkState(result);

                // Policy-mandated mismatch while running CLASSIC: show the dialog once per session.
                bool linkHidden = !result.ShowExperienceLink;  // mutually exclusive with the link gate
                // Prompts once when the link is hidden and the resolver wants an experience other
                // than CLASSIC; later matching resolutions are ignored until the flag is reset.
                if (linkHidden &&
                    result.Experience != RunningExperience &&
                    !_policyPromptShown)
                {
                    _policyPromptShown = true;
                    Log.Info("[ClientExperience] policy-driven mismatch — resolver wants {0}; showing policy-mandated switch dialog.",
                        result.Experience);
                    Metric.Emit(Operation.ClientExperienceChanged, MetricName.ExperiencePolicyPromptShown, 1,
                        new KeyValuePair<Dimension, string>[]
                        {
                            new KeyValuePair<Dimension, string>(Dimension.ExperienceContext, result.Experience)
                        });
                    // silentSwitch true is the policy path; a user click on the link uses false.
                    _menuRouter.NavigateToSwitchToNewUI(silentSwitch: true);
                }
                else if (!linkHidden || result.Experience == RunningExperience)
                {
                    // Reset dedupe so a later resolution can re-prompt.
                    _policyPromptShown = false;
                }
            });
        }

        private void OnStateChanged(object sender, StateManagerArgs args)
        {
            // Re-evaluate on state changes so the toolbar visibility transitions
            // correctly on connect. We re-apply the last event's RefreshLinkState against the
            // current state — no need to re-run the full resolver.
            // MainThread-wrapped for the same reason as the Resolved marshal above.
            var latest = _event.Latest;
            // Before the first resolution there is nothing to re-apply, so state changes are
            // ignored.
            if (latest == null)
            {
                return;
            }

            _mainThread.ExecuteOnMainThread(() => RefreshLinkState(latest));
        }

        private void RefreshLinkState(ExperienceResolutionResult result)
        {
            // Connected means OPEN_SERVICE is present and true; a missing states map or a missing
            // key counts as not connected.
            bool isConnected = _stateManager.WorkspaceAppStates != null &&
                               _stateManager.WorkspaceAppStates.TryGetValue(WorkspaceAppState.OPEN_SERVICE, out var openSvc) &&
                               openSvc;
            // The link is hidden while connected, even if the resolver allows it.
            ShowExperienceLink = result.ShowExperienceLink && !isConnected;
            ExperienceLinkText = TryNewExperienceText;
        }
    }
}
