/*
 * Maps each view-model type to the view type that displays it, so code holding a view model can
 * find which page to create. The table is filled once in the constructor and only read afterwards.
 * A lookup matches the exact type it is given and throws for any view model with no entry. Several
 * view models share one generic view, so the mapping is many-to-one: a view type alone cannot tell
 * you which view model it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout;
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
using WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;
using WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase;
using WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase.Pages.DomainSelection;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase.Pages.RunModeSelection;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// Takes no arguments; DialogService receives an instance of it through its constructor.
    /// </summary>
    public class ViewToViewModelMapper
    {
         /// <summary>
         /// Keys are view-model types and values are view types, so the direction is view model to
         /// view despite the class name.
         /// </summary>
         readonly Dictionary<Type, Type> _mappings;

        /// <summary>
        /// Builds the whole table up front, so every later GetPageTypeForViewModel call only reads
        /// from it.
        /// </summary>
        public ViewToViewModelMapper()
        {
            // The dictionary has to exist before PopulateViewToViewModelMapper runs, because that
            // method adds straight into it.
            _mappings = new Dictionary<Type, Type>();
            PopulateViewToViewModelMapper();
        }

        /// <summary>
        /// Registers one entry per view model. Dictionary.Add throws ArgumentException if a
        /// view-model type is listed twice, so a duplicate line here makes the constructor throw. A
        /// new view model with no line here will throw at lookup time.
        /// </summary>
        void PopulateViewToViewModelMapper()
        {
            _mappings.Add(typeof(RegistrationViewModel), typeof(RegistrationView));
            // BaseTransitionPage is shared: the BeginPreSession, Reconnect, Reauthenticate and
            // DeviceAuthentication view models all resolve to it, so one page type serves four
            // view models.
            _mappings.Add(typeof(BeginPreSessionViewModel), typeof(BaseTransitionPage));
            _mappings.Add(typeof(BeginAuthenticatorViewModel), typeof(BeginAuthenticatorView));
            _mappings.Add(typeof(SSOAuthenticationViewModel), typeof(SSOAuthenticationView));
            _mappings.Add(typeof(ReconnectViewModel), typeof(BaseTransitionPage));
            // BaseWorkspaceStatusView is shared by five view models: PrepareWorkspace, Error,
            // SessionEnded, DisplayWorkspaceStatus and SessionProvision.
            _mappings.Add(typeof(PrepareWorkspaceViewModel), typeof(BaseWorkspaceStatusView));
            _mappings.Add(typeof(ErrorViewModel), typeof(BaseWorkspaceStatusView));
            _mappings.Add(typeof(SessionEndedViewModel), typeof(BaseWorkspaceStatusView));
            _mappings.Add(typeof(HomerunViewModel), typeof(HomerunView));
            _mappings.Add(typeof(ReauthenticateViewModel), typeof(BaseTransitionPage));
            _mappings.Add(typeof(DeviceAuthenticationViewModel), typeof(BaseTransitionPage));
            _mappings.Add(typeof(ProxyViewModel), typeof(ProxyView));
            _mappings.Add(typeof(HardwareAccelerationViewModel), typeof(HardwareAccelerationView));
            _mappings.Add(typeof(ChangeLanguageViewModel), typeof(ChangeLanguageView));
            _mappings.Add(typeof(RegistrationManagementViewModel), typeof(RegistrationManagementView));
            _mappings.Add(typeof(ChangeComputeTypeViewModel), typeof(ChangeComputeTypeView));
            _mappings.Add(typeof(SwitchRunningModeViewModel), typeof(SwitchRunningModeView));
            _mappings.Add(typeof(IncreaseVolumeSizeViewModel), typeof(IncreaseVolumeSizeView));
            _mappings.Add(typeof(AboutWorkspacesViewModel), typeof (AboutWorkspacesView));
            _mappings.Add(typeof(DevicePopupViewModel), typeof(DevicePopupView));
            _mappings.Add(typeof(DisplayWorkspaceStatusViewModel), typeof(BaseWorkspaceStatusView));
            _mappings.Add(typeof(SessionProvisionViewModel), typeof(BaseWorkspaceStatusView));
            // Not every value is named as a View; HealthCheckPopupItem here, and CreditsViewer and
            // IdleDisconnectTimeout below, are returned just like the rest.
            _mappings.Add(typeof(HealthCheckViewModel), typeof(HealthCheckPopupItem));
            _mappings.Add(typeof(RebootViewModel), typeof(RebootView));
            _mappings.Add(typeof(RebuildViewModel), typeof(RebuildView));
            _mappings.Add(typeof(EndPoolsSessionViewModel), typeof(EndPoolsSessionView));
            _mappings.Add(typeof(WorkspaceInfoViewModel), typeof(WorkspaceInfoView));
            _mappings.Add(typeof(SwitchRunningModeTransitionViewModel), typeof(SwitchRunningModeTransitionView));
            _mappings.Add(typeof(ConfirmationPageViewModel), typeof(ConfirmationPageView));
            _mappings.Add(typeof(StreamingSettingsViewModel), typeof(StreamingSettingsView));
            _mappings.Add(typeof(WarpDriveAuthenticationWebViewModel), typeof(WarpDriveAuthenticationWebView));
            _mappings.Add(typeof(SmartCardPinViewModel), typeof(SmartCardPinView));
            _mappings.Add(typeof(CreditsViewerViewModel), typeof(CreditsViewer));
            _mappings.Add(typeof(ErrorDialogViewModel), typeof(ErrorDialogView));
            _mappings.Add(typeof(TeamsFullscreenErrorDialogViewModel), typeof(TeamsFullscreenErrorDialogView));
            _mappings.Add(typeof(SwitchBackSurveyViewModel), typeof(SwitchBackSurveyView));
            _mappings.Add(typeof(AutoLogUploadViewModel), typeof(AutoLogUploadView));
            _mappings.Add(typeof(FileTransferViewModel), typeof(FileTransferView));
            _mappings.Add(typeof(IdleDisconnectTimeoutViewModel), typeof(IdleDisconnectTimeout));
        }

        /// <summary>
        /// Returns the registered view type for exactly the type passed in. A subclass of a mapped
        /// view model is not matched, because Type keys are compared by equality, not inheritance.
        /// For example, typeof(ReconnectViewModel) returns typeof(BaseTransitionPage).
        /// </summary>
        public Type GetPageTypeForViewModel(Type viewModelType)
        {
            // An unmapped type throws KeyNotFoundException naming that type, so a missing
            // registration shows up at navigation time rather than as a null page type. A null
            // argument throws ArgumentNullException from ContainsKey instead.
            if (!_mappings.ContainsKey(viewModelType))
                throw new KeyNotFoundException($"No map for ${viewModelType} was found on navigation mappings");

            return _mappings[viewModelType];
        }
    }
}
