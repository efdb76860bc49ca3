/*
 * Carries out startup decisions. Four navigation methods open the registration, pre-session,
 * authenticator or homerun screen. Each passes its configuration into the new presenter through
 * the navigation initializer callback. The triple-streaming path asks the session factory to build
 * a session instead of navigating. PerformStartupActions does the launch setup in order: set the
 * metric region, count the launch, wire the menu presenter, register the menu coordinator with the
 * main window, start menu rendering, then start the health check.
 */
using Log = WorkSpacesClient.Common.Infrastructure.Diagnostics.Log;
using Metric = WorkSpacesClient.Common.Services.Metrics.Metric;
using MetricName = WorkSpacesClient.Common.Services.Metrics.MetricName;
using Operation = WorkSpacesClient.Common.Services.Metrics.Operation;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.CertificateAuthenticatorsUseCase;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.ProductUpdateUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.StartupUseCase;

public class StartupRouter : IStartupRouter
{
    private readonly INavigationService _navigationService;
    private readonly IMenuPresenterInput _menuPresenter;
    private readonly MenuInteractor _menuInteractor;
    private readonly IMainWindow _mainWindow;
    private readonly IMenuPresenterOutput _menuCoordinator;
    private readonly ISettingsInteractor _settingsInteractor;
    private readonly IHealthCheckInteractor _healthCheckInteractor;
    private readonly WindowsSessionFactory _windowsSessionFactory;

    /// <summary>
    /// The menu presenter and coordinator arrive as interfaces, but PerformStartupActions casts
    /// them to MenuPresenter and MenuCoordinator. The injected objects must be those concrete
    /// types, or the casts throw InvalidCastException.
    /// </summary>
    public StartupRouter(INavigationService navigationService,
        IMenuPresenterInput menuPresenter,
        MenuInteractor menuInteractor,
        IMainWindow mainWindow,
        IMenuPresenterOutput menuCoordinator,
        ISettingsInteractor settingsInteractor,
        IHealthCheckInteractor healthCheckInteractor,
        WindowsSessionFactory windowsSessionFactory)
    {
        _navigationService = navigationService;
        _menuPresenter = menuPresenter;
        _menuInteractor = menuInteractor;
        _menuCoordinator = menuCoordinator;
        _mainWindow = mainWindow;
        _settingsInteractor = settingsInteractor;
        _healthCheckInteractor = healthCheckInteractor;

        _windowsSessionFactory = windowsSessionFactory;
    }

    /// <summary>
    /// dto defaults to null, and the presenter then receives null as its startup config.
    /// </summary>
    public void NavigateToRegisterUseCase(StartUpConfigDto dto = null)
    {
        // The callback receives the view model and the presenter; only the presenter is touched,
        // to hand over the config.
        _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
            IRegistrationPresenterOutput>((vc, p) =>
        {
            p.StartUpConfigDto = dto;
        });
    }

    public void NavigateToBeginPreSessionUseCase(StartUpConfigDto dto = null)
    {
        _navigationService.NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter, IBeginPreSessionPresenterInput,
            IBeginPreSessionPresenterOutput>((vc, p) =>
        {
            p.StartUpConfigDto = dto;
        });
    }

    public void NavigateToBeginAuthenticatorUseCase(StartUpConfigDto dto)
    {
        _navigationService.NavigateTo<BeginAuthenticatorViewModel, BeginAuthenticatorPresenter,
            IBeginAuthenticatorPresenterInput, IBeginAuthenticatorPresenterOutput>((vc, p) =>
        {
            p.StartUpConfigDto = dto;
        });
    }

    /// <summary>
    /// Takes a HomerunConfig rather than a StartUpConfigDto, and assigns it to the presenter's
    /// lower-case startUpConfigDto member.
    /// </summary>
    public void NavigateToHighlanderHomerunConnection(HomerunConfig dto)
    {
        _navigationService.NavigateTo<HomerunViewModel, HighlanderHomerunPresenter,
            IHighlanderHomerunPresenterInput, IHighlanderHomerunPresenterOutput>((vc, p) =>
        {
            p.startUpConfigDto = dto;
        });
    }

    /// <summary>
    /// Does not use the navigation service; the session factory constructs the session directly.
    /// </summary>
    public void NavigateToHighlanderTripleStreaming()
    {
        _windowsSessionFactory.ConstructHighlanderSession();
    }

    public void PerformStartupActions(StartUpConfigDto dto)
    {
        // If _settingsInteractor is null, the null-conditional yields null and the default region
        // is used.
        var fallBackRegion = Regions.DefaultRegion;
        Metric.Region = _settingsInteractor?.GetCurrentRegion() ?? fallBackRegion;
        // Metric.Region is assigned above, before this launch count is emitted.
        Metric.Emit(Operation.Count, MetricName.AppLaunch);
        ((MenuPresenter)_menuPresenter).SetMenuInteractor(_menuInteractor);
        ((MenuPresenter)_menuPresenter).SetPresenterOutput(_menuCoordinator);
        // Registers the coordinator cast to its concrete MenuCoordinator type.
        _mainWindow.RegisterWindow((MenuCoordinator)_menuCoordinator);
        // Called after the presenter has been given its interactor and output by the two setter
        // calls above.
        _menuPresenter.InitMenuRendering();
        // Health checks start last, after the menu is wired and rendering.
        _healthCheckInteractor.Start();
    }
}
