/*
 * Builds the Windows client's Autofac container by overriding BaseBootstrap.InitializeContainer,
 * which maps Windows implementations, routers and view models onto the services the shared code
 * asks for. The main window is passed in by the caller and registered through a lambda, so every
 * component that depends on it gets that same window. Lifetimes differ per registration:
 * SingleInstance gives one shared object per container, ExternallyOwned stops the container from
 * disposing what it creates, and the default makes a new object per resolve. The Get methods
 * resolve from the inherited _container field, so they rely on the base class having built it
 * first.
 */
using Autofac;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.ClientExperiencePolicyUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonInteractors;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.ExternalSettingsUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.UseCases.SwitchBackSurveyUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using WorkSpacesClient.Common.Helpers;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Common.UseCases.ProxyUseCase;
using WorkSpacesClient.Common.Services.LauncherHomeRegion;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Windows.InSession.Pcoip;
using WorkSpacesClient.Windows.ipc;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.Infrastructure.Diagnostics;
using WorkSpacesClient.Windows.Services.LauncherHomeRegion;
using WorkSpacesClient.Windows.UI.WebControl.WebViewRunningProperties;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase.Theme;
using WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.Authenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.UseCases.ClientExperiencePolicyUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.UseCases.HelperUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.UseCases.PcoipSessionProvisionUseCase;
using WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Windows.UseCases.ProxyUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;
using WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase;
using WorkSpacesClient.Windows.UseCases.HelperUseCase.Export;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase.Confirmation;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase.HighlanderHome;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase.Transition;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase.Devices;
using WorkSpacesClient.Windows.UseCases.ClientExperiencePolicyUseCase;
using Module = Autofac.Module;
using WindowsThinClient = WorkSpacesClient.WindowsCommon.CommonInteractors.WindowsThinClient;
using NavigationService = WorkSpacesClient.Windows.Infrastructure.NavigationService;
using WindowsDevice = WorkSpacesClient.WindowsCommon.Infrastructure.WindowsDevice;
using WorkSpacesClient.Windows.InSession.Idle;
using WorkSpacesClient.WindowsCommon.ExternalSettingsUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase.State;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase.Transfer;

namespace WorkSpacesClient.Windows
{
    using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
    using WorkSpacesClient.WindowsCommon.CommonInteractors;
    using WorkSpacesClient.WindowsCommon.InSession;
    using Infrastructure.Network;
    using WindowManager;
    using CommonInteractors;
    using UI.WebControl;
    using UseCases.ClientExperiencePolicyUseCase;
    using UseCases.HealthUseCase;
    using UseCases.SupportInformationUseCase;

    public class WindowsBootstrap : BaseBootstrap
    {
        /// <summary>
        /// Set once by the constructor and never replaced; it is the object the IMainWindow
        /// registrations hand out.
        /// </summary>
        private readonly IMainWindow _mainWindow;

        public WindowsBootstrap(IMainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }


        /// <summary>
        /// Only records registrations; nothing is created here. When a type is registered more than
        /// once, Autofac serves the last registration by default, so the order of lines matters for
        /// the repeated view model registrations further down.
        /// </summary>
        protected override void InitializeContainer(ContainerBuilder builder)
        {
            // These core services are SingleInstance, so every consumer sees the same
            // configuration, device, navigation and time zone objects for the life of the
            // container.
            builder.RegisterType<WindowsAppConfig>().As<IAppConfig>().SingleInstance();
            builder.RegisterType<WindowsDevice>().As<IDevice>().SingleInstance();
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            builder.RegisterType<WindowsTimeZoneService>().As<ITimeZoneService>().SingleInstance();
            // ExternallyOwned without SingleInstance: each resolve builds a new router that the
            // container never disposes, so any cleanup it needs falls to the consumer.
            builder.RegisterType<StartupRouter>().As<IStartupRouter>().ExternallyOwned();

            builder.RegisterType<ShellRouter>().As<IShellRouter>();
            // Shared, while ShellRouter above is per-dependency, so repeated resolves of
            // ShellViewModel, including through GetShellViewModel, return one object.
            builder.RegisterType<ShellViewModel>().SingleInstance();

            // One shared WpfWindowManager answers for all of these interfaces, so the window
            // manager, main-thread access and each menu action named here act on the same instance
            // and its state; resolving any of them creates it if it does not yet exist.
            builder.RegisterType<WpfWindowManager>()
                .As<IWpfWindowManager>()
                .As<IWindowManager>()
                .As<IMainThread>()
                .As<IDisconnectWorkspaceMenuAction>()
                .As<ISendCtrlAltDeleteMenuAction>()
                .As<IToggleFullScreenMenuAction>()
                .As<IToggleFullScreenOnSelectedMonitorsMenuAction>()
                .As<IFocusEscapeSessionMenuAction>()
                .As<IMinimizedClientMenuAction>()
                .SingleInstance();

            // From here through the session-ended pair, most routers and their view models are
            // ExternallyOwned, so each resolve gives a fresh object whose disposal the container
            // leaves to the caller.
            builder.RegisterType<RegistrationRouter>().As<IRegistrationRouter>().ExternallyOwned();
            builder.RegisterType<RegistrationViewModel>().ExternallyOwned();
            builder.RegisterType<SmartCardPinRouter>().As<ISmartCardPinRouter>().ExternallyOwned();
            builder.RegisterType<SmartCardPinViewModel>().ExternallyOwned();
            builder.RegisterType<BeginPreSessionRouter>().As<IBeginPreSessionRouter>().ExternallyOwned();
            builder.RegisterType<BeginPreSessionViewModel>().ExternallyOwned();
            builder.RegisterType<BeginAuthenticatorViewModel>().ExternallyOwned();
            builder.RegisterType<WarpDriveAuthenticationWebViewModel>().ExternallyOwned();
            builder.RegisterType<SSOAuthenticationViewModel>().ExternallyOwned();
            builder.RegisterType<DeviceAuthenticationViewModel>().ExternallyOwned();
            // Unlike the neighbouring authentication view models, these use the default lifetime,
            // so the container tracks any disposable instance and disposes it with the scope that
            // resolved it.
            builder.RegisterType<ReconnectViewModel>();
            builder.RegisterType<ReauthenticateViewModel>();
            builder.RegisterType<AuthenticateRouter>().As<IAuthenticateRouter>();
            builder.RegisterType<DisplayWorkspaceStatusRouter>().As<IDisplayWorkspaceStatusRouter>().ExternallyOwned();
            builder.RegisterType<DisplayWorkspaceStatusViewModel>().ExternallyOwned();
            builder.RegisterType<HighlanderHomerunRouter>().As<IHighlanderHomerunRouter>();
            builder.RegisterType<HomerunViewModel>();
            builder.RegisterType<PrepareWorkspaceRouter>().As<IPrepareWorkspaceRouter>().ExternallyOwned();
            builder.RegisterType<PrepareWorkspaceViewModel>().ExternallyOwned();
            builder.RegisterType<SessionProvisionRouter>().As<ISessionProvisionRouter>().ExternallyOwned();
            builder.RegisterType<SessionProvisionViewModel>().ExternallyOwned();
            builder.RegisterType<SessionEndedRouter>().As<ISessionEndedRouter>().ExternallyOwned();
            builder.RegisterType<SessionEndedViewModel>().ExternallyOwned();
            builder.RegisterType<InSessionRouter>().As<IInSessionRouter>();
            // Per-dependency protocol adapters give a new adapter per resolve, while the
            // WindowsSessionFactory below is shared.
            builder.RegisterType<WindowsDcvProtocolAdapter>();
            builder.RegisterType<WindowsPcoipProtocolAdapter>();
            builder.RegisterType<WindowsSessionFactory>().SingleInstance();
            builder.RegisterType<MenuRouter>().As<IMenuRouter>();
            // Exposed only as IMenuPresenterOutput and shared, so everything writing menu output
            // reaches the same coordinator.
            builder.RegisterType<MenuCoordinator>().As<IMenuPresenterOutput>().SingleInstance();
            builder.RegisterType<DefaultCertStoreGateway>().As<ICertStoreGateway>();
            builder.RegisterType<ViewToViewModelMapper>();
            // AsSelf plus the interface on one SingleInstance registration means asking for
            // DialogService or IDialogService yields the same object.
            builder.RegisterType<DialogService>().AsSelf().As<IDialogService>().SingleInstance();

            // A singleton receives its constructor dependencies once, so the per-dependency
            // gateway and workers it takes are in effect kept for the life of the container.
            builder.RegisterType<DesktopUpdateInteractor>().As<IDesktopUpdateInteractor>().SingleInstance();
            builder.RegisterType<DesktopUpdateGateway>().As<IDesktopUpdateGateway>();
            builder.RegisterType<DesktopUpdateWorker>().As<IDesktopUpdateWorker>();
            builder.RegisterType<HelperManager>().As<IHelperManager>().SingleInstance();
            builder.RegisterType<DesktopUpdateNetworkWorker>().As<IDesktopUpdateNetworkWorker>();
            builder.RegisterType<DesktopUpdateInfoWorker>().As<IDesktopUpdateInfoWorker>();

            // Registered again as SingleInstance below; because Autofac serves the last
            // registration, a plain resolve of ProxyViewModel or HardwareAccelerationViewModel
            // returns the shared instance.
            builder.RegisterType<ProxyViewModel>();
            builder.RegisterType<HardwareAccelerationViewModel>();
            builder.RegisterType<ChangeComputeTypeViewModel>();

            builder.RegisterType<SwitchRunningModeRouter>().As<ISwitchRunningModeRouter>();
            builder.RegisterType<SwitchRunningModeViewModel>();
            builder.RegisterType<SwitchRunningModeTransitionViewModel>();

            builder.RegisterType<IncreaseVolumeSizeViewModel>();
            builder.RegisterType<IncreaseVolumeSizeRouter>().As<IIncreaseVolumeSizeRouter>();
            builder.RegisterType<ConfirmationPageViewModel>();

            builder.RegisterType<ProxyViewModel>().SingleInstance();
            builder.RegisterType<HardwareAccelerationViewModel>().SingleInstance();
            // ChangeLanguageViewModel is shared, so any state it holds is seen by every view that
            // resolves it.
            builder.RegisterType<ChangeLanguageViewModel>().SingleInstance();

            builder.RegisterType<DevicePopupViewModel>();

            // The lambda returns the same window on every resolve, so all consumers share it
            // without SingleInstance; the container never constructs it.
            builder.Register(context => _mainWindow)
                .As<IMainWindow>();

            builder.RegisterType<RegistrationManagementViewModel>();
            builder.RegisterType<AboutWorkspacesViewModel>();

            builder.RegisterType<DesktopDeviceRedirectionGateway>().As<IDesktopDeviceRedirectionGateway>();

            builder.RegisterType<ErrorViewModel>();
            builder.RegisterType<ErrorRouter>().As<IErrorRouter>();

            builder.RegisterType<HealthCheckViewModel>();

            builder.RegisterType<RebootViewModel>();
            builder.RegisterType<RebuildViewModel>();
            builder.RegisterType<EndPoolsSessionViewModel>();

            builder.RegisterType<WorkspaceInfoViewModel>();

            // One counter instance is shared across the container.
            builder.RegisterType<PerformanceCounter>().As<IPerformanceCounter>().SingleInstance();
            builder.RegisterType<StreamingSettingsViewModel>();
            builder.RegisterType<FileTransferViewModel>();
            // Shared and ExternallyOwned: a single watcher serves all consumers, and disposing the
            // container does not dispose it.
            builder.RegisterType<UsbDevicesWatcher>().As<IUsbDevicesWatcher>().SingleInstance().ExternallyOwned();
            builder.RegisterType<UsbNotificator>().SingleInstance();

            // The lambda's result type is inferred from the field as IMainWindow, so this adds a
            // second IMainWindow registration returning the same window as the one above.
            builder.Register(context => _mainWindow);
            builder.RegisterType<WindowsExternalSettingsGateway>().As<IExternalSettingsGateway>();

            // A closed generic registration covers only WebViewRunningPropertiesEntity, so
            // persisting another entity type needs its own line.
            builder.RegisterType<FileStorageProvider<WebViewRunningPropertiesEntity>>()
                .As<IPersistenceProvider<WebViewRunningPropertiesEntity>>();

            builder.RegisterType<CreditsViewerViewModel>();
            builder.RegisterType<AboutWorkSpacesRouter>();

            // Singletons for device and system queries, so each kind of lookup goes through one
            // shared object.
            builder.RegisterType<WmiInteractor>().As<IWmiInteractor>().SingleInstance();
            builder.RegisterType<WindowsDeviceInformationInteractor>().As<IDeviceInformationInteractor>()
                .SingleInstance();
            builder.RegisterType<WindowsThinClient>().As<IThinClient>().SingleInstance();

            builder.RegisterType<SSOAuthenticationClient>().SingleInstance();

            // Browser and add-in services are shared, while AddInRouter is per-dependency.
            builder.RegisterType<WindowsBrowser>().As<IBrowser>().SingleInstance();
            builder.RegisterType<AddInsManager>().As<IAddInsManager>().SingleInstance();
            builder.RegisterType<AddInRouter>().As<IAddInRouter>();
            builder.RegisterType<AddInsWindowManager>().As<IAddInsWindowManager>().SingleInstance();

            builder.RegisterType<ErrorDialogViewModel>();
            builder.RegisterType<TeamsFullscreenErrorDialogViewModel>();

            builder.RegisterType<SwitchBackFeedbackContextReader>().As<ISwitchBackFeedbackContextReader>()
                .SingleInstance();
            builder.RegisterType<SwitchBackSurveyViewModel>();
            builder.RegisterType<SwitchBackSurveyRouter>().As<ISwitchBackSurveyRouter>().SingleInstance();

            // The global:: prefix makes InSession bind to the root namespace instead of
            // WorkSpacesClient.Windows.InSession, which the enclosing namespace would otherwise
            // reach first.
            builder.RegisterType<global::InSession.WSE.WSEClientPropertiesFactory>().As<global::InSession.WSE.IWSEClientPropertiesFactory>()
                .SingleInstance();

            // Shared, unlike most view models here, so its state is kept between the times a view
            // resolves it.
            builder.RegisterType<AutoLogUploadViewModel>().SingleInstance();

            builder.RegisterType<IdleDisconnectTimeoutViewModel>();
            builder.RegisterType<WorkSpacesClient.Windows.Utils.SecureDataProtector>().As<ISecureDataProtector>().SingleInstance();

            builder.RegisterType<WindowsLauncherHomeRegionWriter>().As<ILauncherHomeRegionWriter>().SingleInstance();
            builder.RegisterType<WorkSpacesClient.Windows.Infrastructure.WindowsClientExperienceRegistryReader>().As<IClientExperienceRegistryReader>().SingleInstance();
            builder.RegisterType<WorkSpacesClient.Windows.Infrastructure.WindowsLauncherPreferenceReader>().As<ILauncherPreferenceReader>().SingleInstance();
            builder.RegisterType<WorkSpacesClient.Windows.Infrastructure.WindowsClientExperienceCoordinator>().As<IClientExperienceCoordinator>().SingleInstance();
            // All four are SingleInstance, so each registry reader, preference reader, coordinator
            // and presenter exists at most once per container.
            builder.RegisterType<ExperienceSwitchPresenter>().As<IExperienceSwitchPresenter>().SingleInstance();
        }

        public StartupPresenter GetStartupPresenter()
        {
            // Resolved from the container built by the base class; the object's lifetime follows
            // however StartupPresenter is registered, which this method does not control.
            return _container.Resolve<StartupPresenter>();
        }

        public ShellViewModel GetShellViewModel()
        {
            // ShellViewModel is SingleInstance, so every call returns the same view model.
            return _container.Resolve<ShellViewModel>();
        }

        public ShellPresenter GetShellPresenter()
        {
            return _container.Resolve<ShellPresenter>();
        }

        /// <summary>
        /// Returns the live root container, not a lifetime scope, so resolving from it uses root
        /// lifetimes and disposing it disposes every tracked component.
        /// </summary>
        public IContainer GetContainer()
        {
            return _container;
        }

        /// <summary>
        /// Like the other getters, resolves anew on each call from the shared container.
        /// </summary>
        public UriSchemeGateway GetUriSchemeGateway()
        {
            return _container.Resolve<UriSchemeGateway>();
        }

        public CliGateway GetCliGateway()
        {
            return _container.Resolve<CliGateway>();
        }
    }
}
