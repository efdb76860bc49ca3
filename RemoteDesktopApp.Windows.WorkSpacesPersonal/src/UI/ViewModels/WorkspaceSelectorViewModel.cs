using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    /// <summary>
    /// Behavior contract for <see cref="WorkspaceSelectorViewModel"/>.
    ///
    /// LIST LIFECYCLE
    ///   ctor → snapshot registration store via BuildRows.
    ///   Any user-initiated rename/remove/set-default/set-color action
    ///     → mutate the store → ReloadWorkspaces rebuilds the snapshot.
    ///
    /// CAP BAND CONTRACT
    ///   IsAtCap / IsCounterVisible / CounterText / AtCapMessage are computed
    ///   only inside <see cref="RefreshCapBand"/>; the band is computed at
    ///   ctor and again on every reload.
    ///
    /// STORE-MUTATION FAILURE MODE
    ///   Rename, remove, set-default, and set-color catch and log via
    ///   <c>[WorkspaceSelector]</c>-prefixed Error; user stays on the
    ///   overlay (no close). Failures skip the reload.
    ///
    /// REMOVE CONFIRMATION CONTRACT
    ///   <c>OnRequestRemove</c> opens <see cref="UI.Dialogs.IConfirmRemovalDialogService"/>
    ///   before any store mutation. Cancel branch logs Info
    ///   <c>"[WorkspaceSelector] Remove cancelled for {RegCode}"</c> and
    ///   leaves the workspace intact. Row-missing guard precedes the
    ///   dialog; a null dialog service removes without confirmation.
    ///
    /// BACK BUTTON CONTRACT
    ///   When <c>sessionCurrentCode</c> is supplied and that registration is
    ///   no longer in the store, Back publishes
    ///   <see cref="WorkspaceSwitchedMessage"/> with the store's current
    ///   default (or a null target when none is left), then closes the
    ///   overlay. Otherwise Back is a pure close.
    ///
    /// MESSENGER CONTRACT
    ///   Row click publishes <see cref="WorkspaceSwitchedMessage"/> with the
    ///   restart target before closing the overlay. A null messenger skips
    ///   the publish but still closes the overlay.
    /// </summary>
    public partial class WorkspaceSelectorViewModel : ObservableObject
    {
        private readonly IRegistrationStore _store;
        private readonly IWorkspaceOverlayHost _host;
        private readonly IMessenger? _messenger;
        private readonly ILogger? _logger;
        private readonly IConfirmRemovalDialogService? _confirmRemoval;
        private readonly ILocalizationManager _localization;

        /// <summary>
        /// Reg code of the registration the webview is currently bound to.
        /// May be null or empty.
        /// </summary>
        private readonly string? _sessionCurrentCode;

        private readonly IMetricsSink? _metricsSink;

        private readonly bool _openedForPolicyResolution;

        [ObservableProperty]
        private ReadOnlyCollection<WorkspaceItemViewModel> _workspaces;

        /// <summary>Raised after a successful user-initiated default change.</summary>
        public event EventHandler? DefaultPromoted;

        // Cap-band fields. Recomputed by RefreshCapBand at ctor and after
        // every ReloadWorkspaces. IsCounterOnlyVisible is [NotifyPropertyChangedFor]-driven
        // from the other two flags so XAML bindings update without explicit raises.
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCounterOnlyVisible))]
        private bool _isCounterVisible;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(AddWorkspaceCommand))]
        [NotifyPropertyChangedFor(nameof(IsCounterOnlyVisible))]
        private bool _isAtCap;

        [ObservableProperty]
        private string _counterText = string.Empty;

        [ObservableProperty]
        private string _atCapMessage = string.Empty;

        /// <summary>Composite banner-visibility flag exposed for XAML
        /// bindings.</summary>
        public bool IsCounterOnlyVisible => IsCounterVisible && !IsAtCap;

        /// <summary>False when the picker was opened for policy
        /// re-resolution rather than via the user-facing flow.</summary>
        public bool IsBackButtonVisible => !_openedForPolicyResolution;

        public IRelayCommand BackCommand { get; }

        public IRelayCommand AddWorkspaceCommand { get; }

        public WorkspaceSelectorViewModel(
            IRegistrationStore store,
            IWorkspaceOverlayHost host,
            ILocalizationManager localization,
            IMetricsSink? metricsSink = null)
            : this(store, host, sessionCurrentCode: null, messenger: null, logger: null, localization: localization, confirmRemoval: null, metricsSink: metricsSink)
        {
        }

        /// <param name="logger">
        /// Optional logger. A null logger suppresses logging but does not
        /// otherwise alter VM behaviour.
        /// </param>
        /// <param name="metricsSink">
        /// Optional metrics sink for menu clicks. Null skips every emit.
        /// </param>
        public WorkspaceSelectorViewModel(
            IRegistrationStore store,
            IWorkspaceOverlayHost host,
            string? sessionCurrentCode,
            IMessenger? messenger,
            ILogger? logger,
            ILocalizationManager localization,
            IConfirmRemovalDialogService? confirmRemoval = null,
            IMetricsSink? metricsSink = null,
            bool openedForPolicyResolution = false)
        {
            ThrowIf.Argument.IsNull(store, nameof(store));
            ThrowIf.Argument.IsNull(host, nameof(host));
            ThrowIf.Argument.IsNull(localization, nameof(localization));

            _store = store;
            _host = host;
            _sessionCurrentCode = sessionCurrentCode;
            _messenger = messenger;
            _logger = logger;
            _confirmRemoval = confirmRemoval;
            _localization = localization;
            _metricsSink = metricsSink;
            _openedForPolicyResolution = openedForPolicyResolution;
            // Rows are built before the commands and the cap band. BuildRows only reads the store
            // and wires callbacks, so it needs no command state.
            _workspaces = BuildRows();
            BackCommand = new RelayCommand(OnBack);
            // The CanExecute predicate reads IsAtCap, which stays false until RefreshCapBand runs
            // below. This is why the command must exist before that call raises its change
            // notification.
            AddWorkspaceCommand = new RelayCommand(OnAddWorkspace, () => !IsAtCap);
            RefreshCapBand();
        }

        private void OnAddWorkspace()
        {
            MenuClickMetrics.Emit(_metricsSink, "NewRegistration");
            _host.ShowAddWorkspace();
        }

        private ReadOnlyCollection<WorkspaceItemViewModel> BuildRows()
        {
            string? currentCode = _store.GetCurrentRegistration()?.RegistrationCode;
            List<WorkspaceItemViewModel> rows = new();
            foreach (RegistrationCodePersistenceEntity entity in _store.GetRegistrationList())
            {
                bool isDefault = currentCode is not null &&
                    entity.RegistrationCode.Equals(currentCode, StringComparison.OrdinalIgnoreCase);

                rows.Add(new WorkspaceItemViewModel(
                    entity,
                    isDefault,
                    selectCallback: OnRowSelected,
                    renameCallback: OnRenameCommitted,
                    removeCallback: OnRequestRemove,
                    setDefaultCallback: OnRequestSetDefault,
                    pickColorCallback: OnPickColor,
                    metricsSink: _metricsSink));
            }

            // Default row first: OrderBy on !IsDefault puts false (the default) ahead of true. The
            // rest are sorted by display name, current culture, ignoring case. At most one row can
            // be default, since it is matched against a single current code.
            return rows
                .OrderBy(r => !r.IsDefault)
                .ThenBy(r => r.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList()
                .AsReadOnly();
        }

        private void ReloadWorkspaces()
        {
            Workspaces = BuildRows();
            RefreshCapBand();
        }

        /// <summary>
        /// Recomputes IsAtCap / IsCounterVisible / CounterText / AtCapMessage from the
        /// store's current registration count.
        /// </summary>
        private void RefreshCapBand()
        {
            // The count is read from the store, not from Workspaces, so the band reflects the
            // store even if a reload fails partway.
            int count = _store.GetRegistrationList().Count;
            int max = ApplicationConstants.MaxSavedRegistrations;
            // The counter appears from 47 registrations on, three below the cap of 50. For
            // example, 48 shows the counter text with 48 and 50, and 50 also sets the at-cap
            // message. The counter band stays visible at the cap; IsCounterOnlyVisible is what
            // hides it there.
            if (count >= ApplicationConstants.SavedRegistrationsCounterThreshold)
            {
                CounterText = FormatCounterText(count, max);
                IsCounterVisible = true;
            }
            else
            {
                CounterText = string.Empty;
                IsCounterVisible = false;
            }

            bool capped = count >= max;
            if (capped)
            {
                AtCapMessage = FormatAtCapMessage(max);
            }
            else
            {
                AtCapMessage = string.Empty;
            }

            // IsAtCap is assigned last, after the texts, so AddWorkspaceCommand's CanExecute
            // re-query and IsCounterOnlyVisible both see the final message and counter values.
            IsAtCap = capped;
        }

        private string FormatCounterText(int used, int max)
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                _localization.GetString("WORKSPACE_COUNTER_USED"),
                used,
                max);
        }

        private string FormatAtCapMessage(int max)
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                _localization.GetString("WORKSPACE_AT_CAP_MESSAGE"),
                max);
        }

        private void OnRowSelected(string regCode)
        {
            _logger?.Info("[WorkspaceSelector] Row click, restarting pre-session for {RegCode}", regCode);
            // The switch is published before the overlay closes, as the messenger contract
            // requires. With no messenger the row click only closes the overlay.
            _messenger?.Send(new WorkspaceSwitchedMessage(regCode));
            _host.CloseOverlay();
        }

        /// <summary>
        /// The async void handlers must keep their catch-all. An exception escaping one would
        /// surface on the synchronization context instead of being logged.
        /// </summary>
        private async void OnRenameCommitted(string regCode, string newName)
        {
            try
            {
                _logger?.Info("[WorkspaceSelector] Renaming {RegCode} to '{NewName}'", regCode, newName ?? "(cleared)");
                // ConfigureAwait(true) resumes on the captured context, so ReloadWorkspaces sets
                // the bound Workspaces and cap-band properties from there. A null newName is
                // passed to the store as-is and only logged as "(cleared)".
                await _store.RenameRegistrationAsync(regCode, newName).ConfigureAwait(true);
                ReloadWorkspaces();
            }
            catch (Exception ex)
            {
                // User stays on the overlay.
                _logger?.Error("[WorkspaceSelector] Rename failed for {RegCode}: {Message}", regCode, ex.Message);
            }
        }

        private async void OnRequestRemove(string regCode)
        {
            // Skip the store call when the row is no longer listed.
            WorkspaceItemViewModel? target = FindRowByCode(regCode);
            // The guard runs before the dialog, so a stale click never opens a confirmation for a
            // row that has already disappeared.
            if (target is null)
            {
                return;
            }

            try
            {
                // Resolve the full entity for the row so the confirm dialog
                // receives it. Without a dialog service the removal proceeds
                // without confirmation.
                if (_confirmRemoval is not null)
                {
                    RegistrationCodePersistenceEntity? entity = _store.GetRegistrationList()
                        .FirstOrDefault(e => e.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
                    // A code that is still listed as a row but missing from the store counts as
                    // cancelled and is logged as such. Nothing is removed in that case.
                    if (entity is null || !_confirmRemoval.ConfirmDelete(entity))
                    {
                        _logger?.Info("[WorkspaceSelector] Remove cancelled for {RegCode}", regCode);
                        return;
                    }
                }

                _logger?.Info("[WorkspaceSelector] Removing {RegCode}", regCode);
                await _store.RemoveRegistrationAsync(regCode).ConfigureAwait(true);
                ReloadWorkspaces();
            }
            catch (Exception ex)
            {
                // Remove failure — skip the reload so the row stays visible.
                _logger?.Error("[WorkspaceSelector] Remove failed for {RegCode}: {Message}", regCode, ex.Message);
            }
        }

        private async void OnRequestSetDefault(string regCode)
        {
            WorkspaceItemViewModel? target = FindRowByCode(regCode);

            // Promoting the existing default is a no-op. This means DefaultPromoted is never
            // raised for it and no store write happens.
            if (target is null || target.IsDefault)
            {
                return;
            }

            try
            {
                _logger?.Info("[WorkspaceSelector] Setting default to {RegCode}", regCode);
                await _store.SetDefaultRegistrationAsync(regCode).ConfigureAwait(true);
                // The reload runs before DefaultPromoted so handlers see the rebuilt list with the
                // new default first. If the store call throws, neither the reload nor the event
                // runs.
                ReloadWorkspaces();
                DefaultPromoted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger?.Error("[WorkspaceSelector] Set default failed for {RegCode}: {Message}", regCode, ex.Message);
            }
        }

        private async void OnPickColor(string regCode, string color)
        {
            try
            {
                _logger?.Info("[WorkspaceSelector] Setting color for {RegCode} to {Color}", regCode, color);
                await _store.SetColorAsync(regCode, color).ConfigureAwait(true);
                ReloadWorkspaces();
            }
            catch (Exception ex)
            {
                _logger?.Error("[WorkspaceSelector] Set color failed for {RegCode}: {Message}", regCode, ex.Message);
            }
        }

        private WorkspaceItemViewModel? FindRowByCode(string regCode)
        {
            // This searches the current snapshot, not the store. A row removed since the last
            // reload is still found until the next reload.
            foreach (WorkspaceItemViewModel row in Workspaces)
            {
                if (row.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase))
                {
                    return row;
                }
            }
            return null;
        }

        private void OnBack()
        {
            // The fallback applies only when a session code was supplied and is no longer in the
            // store. A present or empty session code makes Back a plain close.
            if (!string.IsNullOrEmpty(_sessionCurrentCode) && !IsSessionCurrentStillPresent())
            {
                // Session-current workspace was removed; switch to the store's
                // default instead, or to no target when none is left.
                string? fallbackCode = _store.GetCurrentRegistration()?.RegistrationCode;
                // An empty store default is treated the same as no default, so the message is sent
                // with a null target.
                if (!string.IsNullOrEmpty(fallbackCode))
                {
                    _logger?.Info(
                        "[WorkspaceSelector] Session-current workspace {RegCode} no longer in store; falling back to default {Default}",
                        _sessionCurrentCode, fallbackCode);
                    _messenger?.Send(new WorkspaceSwitchedMessage(fallbackCode));
                }
                else
                {
                    _logger?.Info(
                        "[WorkspaceSelector] Session-current workspace {RegCode} removed and no saved entries left; broadcasting null-target restart",
                        _sessionCurrentCode);
                    _messenger?.Send(new WorkspaceSwitchedMessage(null));
                }
            }
            else
            {
                _logger?.Info("[WorkspaceSelector] Back to underlying content");
            }
            // The overlay closes on every path, including when there is no messenger to publish
            // to.
            _host.CloseOverlay();
        }

        private bool IsSessionCurrentStillPresent()
        {
            // An empty session code counts as present, so OnBack never treats it as removed.
            if (string.IsNullOrEmpty(_sessionCurrentCode))
            {
                return true;
            }

            foreach (RegistrationCodePersistenceEntity entity in _store.GetRegistrationList())
            {
                // Codes are compared ordinally and ignoring case, the same as in BuildRows and
                // FindRowByCode, so all three agree on which registration a code refers to.
                if (entity.RegistrationCode.Equals(_sessionCurrentCode, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
