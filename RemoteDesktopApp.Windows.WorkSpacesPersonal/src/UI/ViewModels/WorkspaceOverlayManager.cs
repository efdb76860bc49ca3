/*
 * Holds at most one active overlay for the workspace UI and swaps it between a workspace selector
 * and an add-workspace view, both built by injected factories that receive this manager as their
 * host. ActiveOverlay is the single shared state, and its change also raises IsOverlayActive and
 * IsOverlayInactive for binding. Showing an overlay replaces any current one without raising
 * OverlayClosed, which fires only from CloseOverlay.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    public partial class WorkspaceOverlayManager : ObservableObject, IWorkspaceOverlayHost
    {
        private readonly Func<IWorkspaceOverlayHost, string, bool, WorkspaceSelectorViewModel>
            _createWorkspaceSelector;
        private readonly Func<IWorkspaceOverlayHost, AddWorkspaceViewModel> _createAddWorkspace;
        /// <summary>
        /// Called on every ShowWorkspaceSelector, so the selector gets the registration code
        /// current at that moment.
        /// </summary>
        private readonly Func<string> _registrationCodeSupplier;

        public WorkspaceOverlayManager(
            Func<IWorkspaceOverlayHost, string, bool, WorkspaceSelectorViewModel> createWorkspaceSelector,
            Func<IWorkspaceOverlayHost, AddWorkspaceViewModel> createAddWorkspace,
            Func<string> registrationCodeSupplier)
        {
            ThrowIf.Argument.IsNull(createWorkspaceSelector, nameof(createWorkspaceSelector));
            ThrowIf.Argument.IsNull(createAddWorkspace, nameof(createAddWorkspace));
            ThrowIf.Argument.IsNull(registrationCodeSupplier, nameof(registrationCodeSupplier));

            _createWorkspaceSelector = createWorkspaceSelector;
            _createAddWorkspace = createAddWorkspace;
            _registrationCodeSupplier = registrationCodeSupplier;
        }

        /// <summary>
        /// The toolkit generates the public ActiveOverlay property from this field, raising changes
        /// for it and the two derived flags.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOverlayActive))]
        [NotifyPropertyChangedFor(nameof(IsOverlayInactive))]
        private object? _activeOverlay;

        public bool IsOverlayActive => ActiveOverlay != null;
        public bool IsOverlayInactive => !IsOverlayActive;

        public event Action? OverlayClosed;

        public void ShowWorkspaceSelector(bool openedForPolicyResolution = false)
        {
            ActiveOverlay = _createWorkspaceSelector(this, _registrationCodeSupplier(), openedForPolicyResolution);
        }

        public void ShowAddWorkspace()
        {
            ActiveOverlay = _createAddWorkspace(this);
        }

        public void CloseOverlay()
        {
            // Cleared before OverlayClosed fires, so handlers already see IsOverlayActive as
            // false.
            ActiveOverlay = null;
            OverlayClosed?.Invoke();
        }
    }
}
