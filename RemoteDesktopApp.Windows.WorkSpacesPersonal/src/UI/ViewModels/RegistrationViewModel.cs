/*
 * Drives a registration form whose navigation parameters supply a TaskCompletionSource plus an
 * optional prefilled code, name, error and logo URL. Submitting completes that task with the
 * entered values rather than registering here. The inline alert shows one of two messages, the
 * code-required error or the general error. Editing the code clears both and re-checks whether the
 * register command can run. A RegistrationCompletedMessage received while the view is active marks
 * success, so leaving the view shows the registered state for a short pause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;
using System.Windows.Media;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public partial class RegistrationViewModel : NavigationViewModelBase
{
    /// <summary>
    /// Changes also notify InlineAlertMessage and HasInlineAlert; HasError is raised separately by
    /// OnErrorMessageChanged.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(InlineAlertMessage), nameof(HasInlineAlert))]
    [ObservableProperty]
    private string? _errorMessage;

    [NotifyPropertyChangedFor(nameof(InlineAlertMessage), nameof(HasInlineAlert))]
    [ObservableProperty]
    private string? _registrationCodeError;

    private const string RegistrationCodeRequiredKey = "REGISTRATION_CODE_REQUIRED";
    /// <summary>
    /// How long OnNavigatedFrom waits after a successful registration, keeping the registered state
    /// visible.
    /// </summary>
    private static readonly int SuccessDisplayMilliseconds = 1500;

    private readonly IMessenger _messenger;
    private readonly ILocalizationManager _localization;
    private readonly ILogger _logger;
    private readonly IMetricsSink? _metricsSink;
    /// <summary>
    /// Supplied under the "Tcs" navigation key; Register completes it, handing the entered values
    /// to whoever awaits the task.
    /// </summary>
    private TaskCompletionSource<RegistrationResult>? _tcs;
    /// <summary>
    /// Written by the messenger callback and read in OnNavigatedFrom; volatile so that write is
    /// seen by the later read.
    /// </summary>
    private volatile bool _registrationSucceeded;

    [ObservableProperty]
    private bool _isRegistering;

    [ObservableProperty]
    private bool _isRegistered;

    [ObservableProperty]
    private string _registrationCode = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    [NotifyPropertyChangedFor(nameof(HasCustomLogo))]
    [ObservableProperty]
    private ImageSource? _customLogoSource;

    public bool HasCustomLogo => CustomLogoSource is not null;

    /// <summary>
    /// Acts as RegisterCommand's CanExecute; it is computed, so the change handlers below call
    /// NotifyCanExecuteChanged whenever any of its three inputs changes.
    /// </summary>
    public bool CanRegister =>
        !string.IsNullOrWhiteSpace(RegistrationCode)
        && !IsRegistering
        && !IsRegistered;

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// The code-required error takes precedence: with both messages set, only RegistrationCodeError
    /// is shown.
    /// </summary>
    public string? InlineAlertMessage => string.IsNullOrEmpty(RegistrationCodeError) ? ErrorMessage : RegistrationCodeError;

    public bool HasInlineAlert => !string.IsNullOrEmpty(InlineAlertMessage);

    public RegistrationViewModel(
        IMessenger messenger,
        ILocalizationManager localization,
        ILogger logger,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _messenger = messenger;
        _localization = localization;
        _logger = logger;
        _metricsSink = metricsSink;
        // Weak subscription with an empty property name, so every change on the localization
        // manager runs OnLocalizationChanged without the manager keeping this instance alive.
        PropertyChangedEventManager.AddHandler(
            _localization,
            OnLocalizationChanged,
            string.Empty);
    }

    public override Task OnNavigatedTo(Dictionary<string, object?> parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        // "Tcs" is required: a missing key throws KeyNotFoundException and a value of another type
        // throws InvalidCastException.
        _tcs = (TaskCompletionSource<RegistrationResult>)parameters["Tcs"]!;
        ThrowIf.Argument.IsNull(_tcs, nameof(_tcs));

        if (parameters.TryGetValue("PrefillRegistrationCode", out var prefill)
            && prefill is string prefillCode)
        {
            RegistrationCode = prefillCode;
        }

        if (parameters.TryGetValue("PrefillName", out var prefillName)
            && prefillName is string prefillNameValue)
        {
            Name = prefillNameValue;
        }

        if (parameters.TryGetValue("Error", out var err))
        {
            if (err is string errMsg)
                ShowError(errMsg);
        }

        if (parameters.TryGetValue("LogoUrl", out var logoUrlObj)
            && logoUrlObj is string logoUrl && !string.IsNullOrWhiteSpace(logoUrl))
        {
            CustomLogoSource = BrandingLogoHelper.TryLoadFromUrl(logoUrl, _logger, "Registration");
        }

        // Static lambda receives the recipient as r instead of capturing this; the registration is
        // removed in OnNavigatedFrom.
        _messenger.Register<RegistrationCompletedMessage>(this, static (r, _) =>
        {
            ((RegistrationViewModel)r)._registrationSucceeded = true;
        });

        return Task.CompletedTask;
    }

    public override async Task OnNavigatedFrom()
    {
        // Unregistering first means no late completion message can change the flag after it is
        // read below.
        _messenger.UnregisterAll(this);

        if (_registrationSucceeded)
        {
            IsRegistering = false;
            IsRegistered = true;
            // Returning only after 1.5 seconds holds the success state on screen while a caller
            // awaits this method.
            await Task.Delay(SuccessDisplayMilliseconds);
        }
    }

    public void ValidateRegistrationCodeOnBlur()
    {
        if (string.IsNullOrWhiteSpace(RegistrationCode))
        {
            RegistrationCodeError = _localization.GetString(RegistrationCodeRequiredKey);
        }
    }

    /// <summary>
    /// Re-reads the code-required text in the new language only while a code error is showing, so a
    /// language switch alone never flags an empty field.
    /// </summary>
    private void OnLocalizationChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(RegistrationCodeError))
        {
            RegistrationCodeError = _localization.GetString(RegistrationCodeRequiredKey);
        }
    }

    /// <summary>
    /// Any edit clears both messages so a stale alert does not outlast the change.
    /// </summary>
    partial void OnRegistrationCodeChanged(string value)
    {
        RegistrationCodeError = null;
        ErrorMessage = null;
        OnPropertyChanged(nameof(HasError));
        RegisterCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsRegisteringChanged(bool value) => RegisterCommand.NotifyCanExecuteChanged();

    partial void OnIsRegisteredChanged(bool value) => RegisterCommand.NotifyCanExecuteChanged();

    partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasError));

    /// <summary>
    /// Also resets IsRegistering and IsRegistered, which re-enables the register command when a
    /// code is present.
    /// </summary>
    public void ShowError(string message)
    {
        ErrorMessage = message;
        IsRegistering = false;
        IsRegistered = false;
        OnPropertyChanged(nameof(HasError));
    }

    /// <summary>
    /// IsRegistering stays true after this runs until ShowError or OnNavigatedFrom changes it;
    /// TrySetResult makes a repeat submit on the same task do nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRegister))]
    private Task Register()
    {
        MenuClickMetrics.Emit(_metricsSink, "SubmitRegistration");
        ErrorMessage = null;
        IsRegistering = true;

        // A code of "  ABC12 " is passed as "ABC12", and a blank or whitespace name is passed as
        // null.
        var code = RegistrationCode.Trim();
        var name = string.IsNullOrWhiteSpace(Name) ? null : Name.Trim();
        _tcs!.TrySetResult(new RegistrationResult(code, name));
        return Task.CompletedTask;
    }
}
