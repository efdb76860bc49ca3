/*
 * Supplies the shell header: organization name, registration code, logo, login message and a
 * time-of-day greeting. The code, name, logo and message arrive through UpdateFromParameters.
 * Display name, default flag and icon color are read from the registration store on every get, so
 * store changes reach bindings only when RefreshStoreDerivedProperties is called. The greeting is
 * re-raised when the localization manager changes and by a dispatcher timer that fires at each
 * greeting boundary computed from the injected clock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System.Windows.Media;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public partial class ShellChromeViewModel : ObservableObject
{
    private readonly IRegistrationStore _registrationStore;
    private readonly ILocalizationManager _localization;
    private readonly ILogger _logger;
    /// <summary>
    /// Injected time source for both the greeting text and the timer intervals, so a substituted
    /// clock drives both.
    /// </summary>
    private readonly Func<DateTime> _clock;

    [NotifyPropertyChangedFor(nameof(WorkspaceDisplayName))]
    [ObservableProperty]
    private string _orgName = string.Empty;

    /// <summary>
    /// A code change raises all four dependents; RegionDisplay depends only on the code, which is
    /// why RefreshStoreDerivedProperties leaves it out.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(WorkspaceDisplayName), nameof(IsDefaultWorkspace), nameof(WorkspaceIconColor), nameof(RegionDisplay))]
    [ObservableProperty]
    private string _registrationCode = string.Empty;

    [NotifyPropertyChangedFor(nameof(HasCustomLogo))]
    [ObservableProperty]
    private ImageSource? _customLogoSource;

    [NotifyPropertyChangedFor(nameof(HasLoginMessage))]
    [ObservableProperty]
    private string? _loginMessage;

    /// <summary>
    /// Returns the custom workspace description from the registration store, or falls back to the OrgName if not set.
    /// </summary>
    public string WorkspaceDisplayName
    {
        get
        {
            // Order is the stored custom description, then OrgName, then the raw code; with no
            // stored entity and an empty OrgName the result is the code itself, possibly empty.
            var entity = FindEntityInStore(RegistrationCode);
            if (entity is not null && !string.IsNullOrWhiteSpace(entity.CustomDescription))
                return entity.CustomDescription;
            if (!string.IsNullOrWhiteSpace(OrgName))
                return OrgName;
            return RegistrationCode;
        }
    }

    /// <summary>
    /// Returns true if the given registration code matches the store's current (default) registration.
    /// </summary>
    public bool IsDefaultWorkspace
    {
        get
        {
            // Codes compare ignoring case, and an empty code on either side never counts as
            // default, so two empty codes do not match.
            var currentCode = _registrationStore.GetCurrentRegistration()?.RegistrationCode;
            return !string.IsNullOrEmpty(currentCode)
                && !string.IsNullOrEmpty(RegistrationCode)
                && RegistrationCode.Equals(currentCode, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Returns the workspace icon color for the given registration code from the store, or null if not found.
    /// </summary>
    public string? WorkspaceIconColor => FindEntityInStore(RegistrationCode)?.Color;

    /// <summary>
    /// Returns the display-friendly region for the current registration code,
    /// falling back to its region key, or an empty string.
    /// </summary>
    public string RegionDisplay =>
        RegistrationCodeParser.DeriveDisplayRegion(RegistrationCode) ?? RegistrationCodeParser.GetRegionKey(RegistrationCode) ?? string.Empty;

    /// <summary>
    /// Returns a localized context-aware greeting based on the current time of day.
    /// PropertyChanged is raised at time-of-day boundaries via an internal timer
    /// so bindings refresh without polling.
    /// </summary>
    public string Greeting => GreetingProvider.Get(_localization, _clock());

    public bool HasCustomLogo => CustomLogoSource is not null;

    public bool HasLoginMessage => !string.IsNullOrWhiteSpace(LoginMessage);

    /// <summary>
    /// The constructor starts the greeting timer, whose ticks run on the dispatcher of the thread
    /// that builds this instance.
    /// </summary>
    public ShellChromeViewModel(IRegistrationStore registrationStore, ILocalizationManager localization, ILogger logger, Func<DateTime> clock)
    {
        ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(clock, nameof(clock));
        _registrationStore = registrationStore;
        _localization = localization;
        _logger = logger;
        _clock = clock;
        // Weak subscription to every localization property change; re-raising Greeting makes it
        // re-read in the new language.
        PropertyChangedEventManager.AddHandler(
            _localization,
            OnLocalizationChanged,
            string.Empty);
        StartGreetingRefreshTimer();
    }

    private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Greeting));
    }

    private void StartGreetingRefreshTimer()
    {
        // The tick handler holds this instance only weakly, so the running timer does not keep it
        // alive; after it is collected the next tick stops the timer.
        var weakSelf = new WeakReference<ShellChromeViewModel>(this);
        // The first tick waits exactly the time left until the greeting would next change, not a
        // fixed period.
        var timer = new DispatcherTimer
        {
            Interval = GreetingProvider.TimeUntilNextChange(_clock())
        };
        timer.Tick += (_, _) =>
        {
            if (weakSelf.TryGetTarget(out var self))
            {
                self.OnPropertyChanged(nameof(self.Greeting));
                // Recomputing from the current time on each tick follows the next boundary and
                // absorbs any lateness of this tick.
                timer.Interval = GreetingProvider.TimeUntilNextChange(self._clock());
            }
            else
            {
                timer.Stop();
            }
        };
        timer.Start();
    }

    /// <summary>
    /// OrgName and RegistrationCode keep their old values when absent or not strings, but a missing
    /// or blank LogoUrl clears the logo and missing LoginMessages clears the message.
    /// </summary>
    public void UpdateFromParameters(System.Collections.Generic.Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue("OrgName", out var org) && org is string orgName)
            OrgName = orgName;

        if (parameters.TryGetValue("RegistrationCode", out var reg) && reg is string regCode)
            RegistrationCode = regCode;

        if (parameters.TryGetValue("LogoUrl", out var logoObj) && logoObj is string logoUrl && !string.IsNullOrWhiteSpace(logoUrl))
        {
            CustomLogoSource = BrandingLogoHelper.TryLoadFromUrl(logoUrl, _logger, "ShellChrome");
        }
        else
        {
            CustomLogoSource = null;
        }

        if (parameters.TryGetValue("LoginMessages", out var loginObj)
            && loginObj is IReadOnlyDictionary<string, string> loginMessages)
        {
            // The message is picked for the locale in effect at this call; a later language change
            // re-raises only Greeting, not this.
            LoginMessage = LoginMessageResolver.Resolve(loginMessages, _localization.Locale);
        }
        else
        {
            LoginMessage = null;
        }
    }

    /// <summary>
    /// Raises PropertyChanged for properties that depend on IRegistrationStore which do not trigger based on custom types
    /// </summary>
    public void RefreshStoreDerivedProperties()
    {
        // Call after the store's list or current registration changes; nothing else re-raises
        // these three, since they are computed only when read.
        OnPropertyChanged(nameof(WorkspaceDisplayName));
        OnPropertyChanged(nameof(IsDefaultWorkspace));
        OnPropertyChanged(nameof(WorkspaceIconColor));
    }

    private RegistrationCodePersistenceEntity? FindEntityInStore(string regCode)
    {
        // An empty code returns null without querying the store; otherwise the first stored entry
        // whose code matches ignoring case is returned.
        if (string.IsNullOrEmpty(regCode)) return null;
        var codes = _registrationStore.GetRegistrationList();
        return codes.FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
    }
}
