using System.ComponentModel;
using System.Globalization;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Drives the Add Workspace form. Thin glue between the
/// onboarding UI and <see cref="IRegistrationValidator"/>: trims the code,
/// surfaces inline validation messages for each
/// <see cref="ValidateRegistrationError"/>, and hands a validated pair to
/// <see cref="IRegistrationStore.AddRegistrationAsync"/> before routing
/// back to the workspace selector.
/// </summary>
public partial class AddWorkspaceViewModel : ObservableObject
{
    private const int MaxSavedWorkspaces = ApplicationConstants.MaxSavedRegistrations;

    private readonly IRegistrationStore _store;
    private readonly IRegistrationValidator _validator;
    private readonly IWorkspaceOverlayHost _host;
    private readonly ILocalizationManager _localization;
    private readonly ILogger? _logger;
    private readonly IMetricsSink? _metricsSink;

    /// <summary>
    /// The LocalizationManager key for the error text currently being
    /// shown. When the manager swaps dictionaries at runtime,
    /// <see cref="OnLocalizationChanged"/> re-resolves the text here.
    /// Null when no error is showing.
    /// </summary>
    private string? _errorKey;

    /// <summary>
    /// Optional format arguments matching <see cref="_errorKey"/>. Re-applied
    /// on every re-localization so a parameterized error keeps rendering
    /// after a language change.
    /// </summary>
    private object[]? _errorFormatArgs;

    public AddWorkspaceViewModel(
        IRegistrationStore store,
        IRegistrationValidator validator,
        IWorkspaceOverlayHost host,
        ILocalizationManager? localization = null,
        ILogger? logger = null,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(store, nameof(store));
        ThrowIf.Argument.IsNull(validator, nameof(validator));
        ThrowIf.Argument.IsNull(host, nameof(host));
        _store = store;
        _validator = validator;
        _host = host;
        _localization = localization ?? LocalizationManager.Instance;
        _logger = logger;
        _metricsSink = metricsSink;

        SubmitCommand = new AsyncRelayCommand(
            OnSubmitAsync,
            () => !IsSubmitting && !string.IsNullOrWhiteSpace(RegistrationCodeInput));
        BackCommand = new RelayCommand(
            OnBack,
            () => !IsSubmitting);

        // Re-resolve the visible error against the new culture when the
        // LocalizationManager swaps dictionaries at runtime. We subscribe
        // through PropertyChangedEventManager rather than holding a strong
        // event reference so this VM is not kept alive by the singleton manager.
        PropertyChangedEventManager.AddHandler(
            _localization,
            OnLocalizationChanged,
            string.Empty);
    }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public IAsyncRelayCommand SubmitCommand { get; }

    public IRelayCommand BackCommand { get; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string _registrationCodeInput = string.Empty;

    [ObservableProperty]
    private string _nameInput = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    [NotifyCanExecuteChangedFor(nameof(BackCommand))]
    private bool _isSubmitting;

    private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Re-resolve the in-flight error against the freshly-swapped
        // dictionary. No-op when no error is showing.
        if (_errorKey != null)
        {
            ErrorMessage = ResolveError();
        }
    }

    /// <summary>
    /// Called by the host view on <c>TextBox.LostFocus</c>. Surfaces an
    /// inline error if the field is empty so the user knows input is
    /// required, without waiting for the Add button.
    /// </summary>
    public void ValidateRegistrationCodeOnBlur()
    {
        if (string.IsNullOrWhiteSpace(RegistrationCodeInput))
        {
            ShowError("REGISTRATION_CODE_REQUIRED");
        }
    }

    private async Task OnSubmitAsync()
    {
        // The command's CanExecute already blocks a blank code, but ExecuteAsync can still be
        // invoked directly, so the guard is repeated here.
        if (string.IsNullOrWhiteSpace(RegistrationCodeInput))
        {
            return;
        }

        MenuClickMetrics.Emit(_metricsSink, "SubmitRegistration");

        // Trimming happens before the duplicate probe, so " ABC " and "abc" count as the same
        // saved code.
        var rawCode = RegistrationCodeInput.Trim();
        var rawName = string.IsNullOrWhiteSpace(NameInput) ? null : NameInput.Trim();

        // Reject duplicates before hitting the validator — no need to spend
        // a validation round-trip on a code we already hold. The existing
        // entry is left untouched.
        if (FindEntityByCode(rawCode) != null)
        {
            _logger?.Info(
                "[AddWorkspace] Code {RegCode} already exists; surfacing inline duplicate alert",
                rawCode);
            ShowError("WORKSPACE_ADD_ERROR_DUPLICATE");
            return;
        }

        // Cap the saved registration list at MaxSavedWorkspaces. Checked after
        // the duplicate probe and before the validator round-trip since the
        // cap is purely local state.
        if (_store.GetRegistrationList().Count >= MaxSavedWorkspaces)
        {
            _logger?.Info(
                "[AddWorkspace] Saved list at cap ({Cap}); refusing add of {RegCode}",
                MaxSavedWorkspaces,
                rawCode);
            // The cap is passed as a format argument, so the translated template is expected to
            // carry a {0} placeholder for 50.
            ShowError(
                "WORKSPACE_ADD_ERROR_AT_CAP",
                MaxSavedWorkspaces);
            return;
        }

        // Setting IsSubmitting disables both Submit and Back until the finally block resets it, so
        // a second submit cannot start while one is in flight.
        IsSubmitting = true;
        // Clearing after the local checks means a duplicate or cap message is replaced only once a
        // validator round-trip actually begins.
        ClearError();

        try
        {
            ValidateRegistrationResult result;
            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, since the error
                // text and IsSubmitting are bound to the view.
                result = await _validator.ValidateAsync(rawCode).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _logger?.Error("[AddWorkspace] Validator threw — {Message}", ex.Message);
                ShowValidationError(ValidateRegistrationError.Unknown);
                return;
            }

            if (!result.IsValid)
            {
                _logger?.Info(
                    "[AddWorkspace] Validation failed ({Error}, raw={Raw})",
                    result.Error,
                    result.RawErrorMessage ?? "(none)");
                ShowValidationError(result.Error);
                return;
            }

            try
            {
                _logger?.Info("[AddWorkspace] Storing {RegCode} (region={Region})",
                    rawCode, result.RegionKey);
                await _store.AddRegistrationAsync(
                        rawCode,
                        result.RegionKey ?? string.Empty,
                        result.OrgName,
                        rawName)
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _logger?.Error("[AddWorkspace] Store write failed — {Message}", ex.Message);
                ShowValidationError(ValidateRegistrationError.Unknown);
                return;
            }

            // Navigation happens only after a successful store write; every failure path returns
            // earlier and keeps the form open.
            _host.ShowWorkspaceSelector(false);
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    private void OnBack()
    {
        _host.ShowWorkspaceSelector(false);
    }

    /// <summary>
    /// Case-insensitive lookup against the saved local list.
    /// </summary>
    private RegistrationCodePersistenceEntity? FindEntityByCode(string regCode)
    {
        foreach (var entry in _store.GetRegistrationList())
        {
            if (string.Equals(entry.RegistrationCode, regCode, StringComparison.OrdinalIgnoreCase))
            {
                return entry;
            }
        }
        return null;
    }

    private void ShowValidationError(ValidateRegistrationError error)
    {
        // Network and platform-authorization failures get dedicated keys;
        // every other failure mode shares a generic "registration failed" key.
        var key = error switch
        {
            ValidateRegistrationError.NetworkError => "WORKSPACE_ADD_ERROR_NETWORK",
            ValidateRegistrationError.PlatformNotAuthorized => "PLATFORM_NOT_AUTHORIZED",
            _ => "REGISTER_GENERIC_ERROR",
        };
        ShowError(key);
    }

    private void ShowError(string key, params object[] formatArgs)
    {
        _errorKey = key;
        // An empty params array is normalized to null so ResolveError returns the template
        // unformatted instead of running string.Format over it.
        _errorFormatArgs = formatArgs.Length == 0 ? null : formatArgs;
        ErrorMessage = ResolveError();
    }

    private void ClearError()
    {
        _errorKey = null;
        _errorFormatArgs = null;
        ErrorMessage = string.Empty;
    }

    private string ResolveError()
    {
        if (_errorKey == null)
        {
            return string.Empty;
        }
        var template = _localization.GetString(_errorKey);
        // Formatting uses the current culture on every call, so a language switch also re-formats
        // numeric arguments such as the cap.
        return _errorFormatArgs == null
            ? template
            : string.Format(CultureInfo.CurrentCulture, template, _errorFormatArgs);
    }

    partial void OnRegistrationCodeInputChanged(string value)
    {
        // Any edit to the code dismisses the showing error, including one raised by the blur
        // check.
        if (HasError)
        {
            ClearError();
        }
    }
}
